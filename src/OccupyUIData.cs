/*
 * Holds the occupant of a wonder or tower for display: player name, portrait, icon, lord title,
 * and alliance name and symbol. StateUIBaseData.Occupyer fills it through the setters from local
 * user and alliance records. Decode reads the same kind of data from a server Hashtable.
 */
using System.Collections;
using UnityEngine;
using DB;


public class OccupyUIData
{
    private string _allianceName;
    private string _tag;
    private long _portrait;
    private long _symbol;
    private string _userName;
    private long _uid;
    private long _lordTitleId;

    public OccupyUIData()
    {

    }
    
    public long Symbol
    {
        get { return _symbol; }
        set { _symbol = value; }
    }
    
    public string UserName
    {
        get { return _userName; }
        set { _userName = value; }
    }

    public string Icon { get; set; }

    public long Portrait
    {
        get { return _portrait; }
        set { _portrait = value; }
    }
    public long LordTitleId
    {
        get { return _lordTitleId; }
        set { _lordTitleId = value; }
    }
    
    /// <summary>
    /// A player counts as being in an alliance exactly when the alliance name is non-empty.
    /// </summary>
    public bool IsJoinAlliance
    {
        get { return !string.IsNullOrEmpty(_allianceName); }
    }

    public string AllianceName
    {
        get
        {
            // This never returns null: an unset name reads as an empty string.
            if (string.IsNullOrEmpty(_allianceName))
            {
                return string.Empty;
            }
            return _allianceName; 
        }
        set { _allianceName = value; }
    }

    public bool Decode(object source)
    {
        // Returns false only when source is not a Hashtable. A missing or null key leaves its
        // field unchanged.
        Hashtable occupyData = source as Hashtable;
        if (occupyData == null)
        {
            return false;
        }
        string str = string.Empty;
        if (occupyData.ContainsKey("uid") && (occupyData["uid"] != null))
        {
            str = occupyData["uid"].ToString();
            // A value that does not parse as a number sets the field to 0, because TryParse writes
            // 0 on failure.
            long.TryParse(str, out _uid);
        }

        if (occupyData.ContainsKey("tag") && (occupyData["tag"] != null))
        {
            _tag = occupyData["tag"].ToString();
        }

        if (occupyData.ContainsKey("user_name") && (occupyData["user_name"] != null))
        {
            _userName = occupyData["user_name"].ToString();
        }

        if (occupyData.ContainsKey("symbol") && (occupyData["symbol"] != null))
        {
            str = occupyData["symbol"].ToString();
            long.TryParse(str, out _symbol);
        }

        if (occupyData.ContainsKey("portrait") && (occupyData["portrait"] != null))
        {
            str = occupyData["portrait"].ToString();
            long.TryParse(str, out _portrait);
        }

        if (occupyData.ContainsKey("alliance_name") && (occupyData["alliance_name"] != null))
        {
            _allianceName = occupyData["alliance_name"].ToString();
        }

        return true;
    }
}
