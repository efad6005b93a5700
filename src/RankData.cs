/*
 * Base leaderboard entry plus a static factory. Parse picks the entry type from the keys in the
 * server hashtable, checking alliance_id, then dragon_level, then lord_level, and falls back to a
 * player entry. It fills each type's own fields, then the common ones. Name, OrginName and
 * FullName all read and write one stored name: Name adds the tag, and FullName also adds the
 * kingdom.
 */
using FunplusSDK;
using SimpleJson;
using System.Collections;

public class RankData {

	private string _name;
    private int _KingdomId;

    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    private string _AllianceName = string.Empty;

	public long Rank { get; set; }
	public long Score { get; set; }
	public virtual string Image { get; set; }
	/// <summary>
	/// Returns the stored name without the tag prefix.
	/// </summary>
	public string OrginName
	{
		get
		{
			return _name;
		}
		set
		{
			_name=value;
		}
	}
    /// <summary>
    /// Setting stores the raw name; getting prefixes a non-empty tag, so tag ABC and name Bob give
    /// [ABC]Bob.
    /// </summary>
    public string Name
    {
        get
        {
			if (!string.IsNullOrEmpty(Tag))
			{
				return "[" + Tag + "]" + _name;
			}
            return _name;
        }
		set
		{
			_name=value;
		}
    }

    /// <summary>
    /// Tag prefix as in Name, then .K and the kingdom when it is above 0. Tag ABC, name Bob and
    /// kingdom 12 give [ABC]Bob.K12, while kingdom 0 gives [ABC]Bob. The setter writes the same
    /// stored name as Name and OrginName.
    /// </summary>
    public string FullName
    {
        get
        {
            string fullName = string.Empty;
            if (!string.IsNullOrEmpty(Tag))
            {
                fullName = "[" + Tag + "]" + _name;
            }
            else
            {
                fullName = _name;
            }

            if (KingdomId > 0)
            {
                fullName = fullName + ".K" + KingdomId;
            }
            return fullName;
        }

        set
        {
            _name = value;
        }
    }
    

    public int KingdomId
    {
        get { return _KingdomId; }
        set { _KingdomId = value; }
    }

    public string AllianceName
    {
        get { return _AllianceName; }
        set { _AllianceName = value; }
    }

    public string UID { get; set; }    

    public string Tag { get; set; }

    public long Symbol { get; set; }

    /// <summary>
    /// Returns null for a null source.
    /// </summary>
    public static RankData Parse(Hashtable source)
    {
        if (null == source)
        {
            return null;
        }

        RankData rankData = null;
        // The checks run in this order, so a source holding both alliance_id and dragon_level
        // becomes an alliance entry.
        if (IsAllianceData(source))
        {
             rankData = new AllianceRankData {
                AllianceId = Utils.TryParseLong(source, "alliance_id"),
                Lang = source["lang"].ToString(),
                Member = Utils.TryParseLong(source, "member"),
                Rank = Utils.TryParseLong(source,"rank")
            };
        }  
        else if(IsDragonData(source))
        {
            DragonLevelRankData dragonLevelRankData = new DragonLevelRankData();
            dragonLevelRankData.DragonLevel = Utils.TryParseLong(source, "dragon_level");
            dragonLevelRankData.DragonExp = Utils.TryParseLong(source, "dragon_exp");
            // Optional fields are read only when present and non-null; otherwise they keep their
            // defaults, null for the icon and 0 for the numbers.
            if (source.ContainsKey("icon") && source["icon"] != null)
            {
                dragonLevelRankData.CustomIconUrl = source["icon"].ToString();
            }
            if (source.ContainsKey("portrait") && source["portrait"]!=null)
            {
                dragonLevelRankData.Portrait = Utils.TryParseLong(source, "portrait");
            }
            if (source.ContainsKey("lord_title") && source["lord_title"] != null)
            {
                dragonLevelRankData.LordTitleId = Utils.TryParseLong(source, "lord_title");
            }
            if (source.ContainsKey("power") && source["power"] != null)
            {
                dragonLevelRankData.Power = Utils.TryParseLong(source, "power");
            }
            rankData = dragonLevelRankData;
        }else if (IsLordData(source))
        {
            LordLevelRankData lordLevelRankData = new LordLevelRankData();
            lordLevelRankData.LordLevel = Utils.TryParseLong(source, "lord_level");
            lordLevelRankData.LordExp = Utils.TryParseLong(source, "lord_exp");
            if (source.ContainsKey("icon") && source["icon"] != null)
            {
                lordLevelRankData.CustomIconUrl = source["icon"].ToString();
            }
            if (source.ContainsKey("portrait") && source["portrait"] != null)
            {
                lordLevelRankData.Portrait = Utils.TryParseLong(source, "portrait");
            }
            if (source.ContainsKey("lord_title") && source["lord_title"] != null)
            {
                lordLevelRankData.LordTitleId = Utils.TryParseLong(source, "lord_title");
            }
            if (source.ContainsKey("power") && source["power"] != null)
            {
                lordLevelRankData.Power = Utils.TryParseLong(source, "power");
            }
            rankData = lordLevelRankData;
        }
        else
        {
			PlayerRankData pData = new PlayerRankData ();
			if (source.ContainsKey ("portrait") && source ["portrait"] != null) {
				pData.Portrait = Utils.TryParseLong(source, "portrait");
			}
			if (source.ContainsKey ("lord_title") && source ["lord_title"] != null) {
				pData.LordTitleId = Utils.TryParseLong(source, "lord_title");
			}
			if (source.ContainsKey ("power") && source ["power"] != null) {
				pData.Power = Utils.TryParseLong(source, "power");
			}
            if (source.ContainsKey("icon") && source["icon"] != null)
            {
                pData.CustomIconUrl = source["icon"].ToString();
            }
            rankData = pData;
        }


		// Name is skipped when absent or null, leaving the stored name null.
		if (source.ContainsKey ("name") && source["name"]!=null) {
			rankData.Name = source["name"].ToString();
		}
        rankData.Score = Utils.TryParseLong(source, "score");
        rankData.Rank = Utils.TryParseLong(source, "rank");
        if (source.ContainsKey("uid"))
        {
            rankData.UID = source["uid"].ToString();
        }
        // The symbol code is read only together with a tag.
        if (source.ContainsKey("tag"))
        {
            rankData.Tag = source["tag"].ToString();
            rankData.Symbol = Utils.TryParseLong(source, "symbol_code");
        }

        if (source.ContainsKey("alliance_name"))
        {
            // Writes the backing field directly, which Parse can do as a member of RankData.
            rankData._AllianceName=source["alliance_name"].ToString();
        }

        if (source.ContainsKey("world_id"))
        {
            // int.TryParse writes 0 on failure, so an unparsable world_id leaves KingdomId at 0
            // and FullName without a kingdom suffix.
            int.TryParse(source["world_id"].ToString(), out rankData._KingdomId);
        }

        return rankData;
	}
    /// <summary>
    /// These three key tests decide the entry type in Parse.
    /// </summary>
    private static bool IsAllianceData(Hashtable source)
    {
        return source.ContainsKey("alliance_id");
    }
    private static bool IsDragonData(Hashtable source)
    {
        return source.ContainsKey("dragon_level");
    }
    private static bool IsLordData(Hashtable source)
    {
        return source.ContainsKey("lord_level");
    }
}
