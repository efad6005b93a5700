/*
 * Holds one king in a wonder's king list for display: name with alliance tag, portrait, icon, lord
 * title and position, decoded from a server Hashtable. IsCurrentKing and Time are set by the
 * caller, not by Decode.
 */
using System.Collections;
using UnityEngine;
using DB;

public class WonderKingUIData
{
    private string _tag;
    private int _portrait;
    private string _userName;
    private int _rank;
    private string _icon;
    private int _lordTitleId;

    public WonderKingUIData()
    {

    }
    
    public bool IsCurrentKing { get; set; }

    public long Time { get; set; }

    public int Rank
    {
        get { return _rank; }
        set { _rank = value; }
    }

    public string UserName
    {
        get
        {
            // With tag ABC and name Knight, this returns "[ABC]Knight". Without a tag it returns
            // the plain name.
            if (string.IsNullOrEmpty(_tag))
            {
                return _userName;
            }
            return "[" + _tag +"]" +_userName;
        }
        set { _userName = value; }
    }

    public int Portrait
    {
        get { return _portrait; }
        set { _portrait = value; }
    }
    
    public bool IsJoinAlliance
    {
        // The king counts as being in an alliance exactly when a tag was decoded.
        get { return !string.IsNullOrEmpty(_tag); }
    }

    public string Icon
    {
        get { return _icon; }
    }
    
    public int LordTitleId
    {
        get { return _lordTitleId; }
    }

    public bool Decode(object source)
    {
        // Returns false only when source is not a Hashtable. Absent keys keep their previous
        // values, and unparsable numbers become 0. The "king_index" field fills Rank.
        Hashtable recodeData = source as Hashtable;
        if (recodeData == null)
        {
            return false;
        }
        string str = string.Empty;

        if (recodeData.ContainsKey("king_alliance_tag") && (recodeData["king_alliance_tag"] != null))
        {
            _tag = recodeData["king_alliance_tag"].ToString();
        }

        if (recodeData.ContainsKey("king_name") && (recodeData["king_name"] != null))
        {
            _userName = recodeData["king_name"].ToString();
        }
        
        if (recodeData.ContainsKey("icon") && (recodeData["icon"] != null))
        {
            _icon = recodeData["icon"].ToString();
        }

        if (recodeData.ContainsKey("king_portrait") && (recodeData["king_portrait"] != null))
        {
            str = recodeData["king_portrait"].ToString();
            int.TryParse(str, out _portrait);
        }

        if (recodeData.ContainsKey("king_lord_title") && (recodeData["king_lord_title"] != null))
        {
            str = recodeData["king_lord_title"].ToString();
            int.TryParse(str, out _lordTitleId);
        }

        if (recodeData.ContainsKey("king_index") && (recodeData["king_index"] != null))
        {
            str = recodeData["king_index"].ToString();
            int.TryParse(str, out _rank);
        }

        return true;
    }
}
