/*
 * Holds one player's entry in an alliance donation ranking and fills it from a server Hashtable in
 * Decode, using the key names in Params. Donation, alliance experience and honor are taken from
 * one period only: day keys win, then week keys, then history keys. Whether a period wins is
 * decided only by the presence of that period's donation key. Any field whose key is missing keeps
 * its previous value, so Decode can update an existing object.
 */
using System.Collections;

public class AllianceDonateRankItemData
{
    public struct Params
    {
        public const string UID = "uid";
        public const string PLAYER_NAME = "name";
        public const string RANK = "rank";
        public const string DAY_DONATION = "day_donation";
        public const string DAY_XP = "day_alliance_exp";
        public const string DAY_HONOR = "day_honor";
        public const string PORTRAIT = "portrait";
        public const string WEEK_DONATION = "week_donation";
        public const string WEEK_XP = "week_alliance_exp";
        public const string WEEK_HONOR = "week_honor";
        public const string HISTORY_DONATION = "history_donation";
        public const string HISTORY_XP = "history_alliance_exp";
        public const string HISTORY_HONOR = "history_honor";
        public const string PLAYER_ICON = "icon";
        public const string PLAYE_LORD_TITLE = "lord_title";
    }
    /// <summary>
    /// These three use explicit backing fields because Decode passes them by ref to
    /// DB.DatabaseTools.UpdateData, which an auto-property cannot be.
    /// </summary>
    private long _uid;
    private int _portrait;
    private int _lordTitle;
    
    public long uid
    {
        get
        {
            return _uid;
        }
        set
        {
            _uid = value;
        }
    }

    /// <summary>
    /// Decode never sets Image.
    /// </summary>
    public string Image
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }
    public long Honor
    {
        get;
        set;
    }

    public long Donation
    {
        get;
        set;
    }

    public int Portrait
    {
        get
        {
            return _portrait;
        }
        set
        {
            _portrait = value;
        }
    }

    public long Alliance_EXP
    {
        get;
        set;
    }

    public long Rank
    {
        get;
        set;
    }
    
    public string Icon
    {
        get;
        set;
    }
    
    public int LordTitle
    {
        get{ return _lordTitle; }
        set{ _lordTitle = value; }
    }

    public void Decode(object orgData)
    {
        Hashtable data = orgData as Hashtable;
        // A payload that is not a Hashtable, including null, is ignored and every value stays as
        // it was.
        if (data == null) return;

        // hasSet records that a donation value was found for the current period, and stops the
        // later periods from overwriting it.
        bool hasSet = false;
        if (data.ContainsKey(Params.UID))
        {
            object val = data[Params.UID];
            DB.DatabaseTools.UpdateData(val.ToString(), ref _uid);
        }
        if (data.ContainsKey(Params.PLAYER_NAME))
        {
            object val = data[Params.PLAYER_NAME];
            Name = val.ToString();
        }
        if (data.ContainsKey(Params.PLAYER_ICON))
        {
            object val = data[Params.PLAYER_ICON];
            this.Icon = val.ToString();
        }
        if (data.ContainsKey(Params.PLAYE_LORD_TITLE))
        {
            object val = data[Params.PLAYE_LORD_TITLE];            
            DB.DatabaseTools.UpdateData(val.ToString(), ref _lordTitle);
        }
        if (data.ContainsKey(Params.RANK))
        {
            // Rank is parsed by Utils.TryParseLong rather than by UpdateData, and is assigned
            // whenever the key exists.
            Rank = Utils.TryParseLong(data, Params.RANK);
        }
        if (data.ContainsKey(Params.PORTRAIT))
        {
            object val = data[Params.PORTRAIT];
            DB.DatabaseTools.UpdateData(val.ToString(), ref _portrait);
        }
        
        // Only day_donation selects the day period. If it is present, the method returns after
        // this block even when day_alliance_exp or day_honor are absent, and those fields keep
        // their old values. Example: {day_donation: 5, week_honor: 9} gives Donation 5 and leaves
        // Honor unchanged.
        if (data.ContainsKey(Params.DAY_DONATION))
        {
            Donation = Utils.TryParseLong(data, Params.DAY_DONATION);
            hasSet = true;
        }
        if (data.ContainsKey(Params.DAY_XP))
        {
            Alliance_EXP = Utils.TryParseLong(data, Params.DAY_XP);
        }
        if(data.ContainsKey(Params.DAY_HONOR))
        {
            Honor = Utils.TryParseLong(data, Params.DAY_HONOR);
        }
        if (hasSet) return;

        // This block is reached only without day_donation. Any day_alliance_exp or day_honor
        // already read stay unless a week key replaces them.
        if (data.ContainsKey(Params.WEEK_DONATION))
        {
            Donation = Utils.TryParseLong(data, Params.WEEK_DONATION);
            hasSet = true;
        }
        if (data.ContainsKey(Params.WEEK_XP))
        {
            Alliance_EXP = Utils.TryParseLong(data, Params.WEEK_XP);
        }
        if (data.ContainsKey(Params.WEEK_HONOR))
        {
            Honor = Utils.TryParseLong(data, Params.WEEK_HONOR);
        }
        if (hasSet) return;

        // History values apply only when neither day_donation nor week_donation was present. No
        // period comes after this one.
        if (data.ContainsKey(Params.HISTORY_DONATION))
        {
            Donation = Utils.TryParseLong(data, Params.HISTORY_DONATION);
        }
        if (data.ContainsKey(Params.HISTORY_XP))
        {
            Alliance_EXP = Utils.TryParseLong(data, Params.HISTORY_XP);
        }
        if (data.ContainsKey(Params.HISTORY_HONOR))
        {
            Honor = Utils.TryParseLong(data, Params.HISTORY_HONOR);
        }
        
    }
}
