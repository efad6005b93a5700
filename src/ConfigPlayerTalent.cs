/*
 * Serves talent rows, one per tree level, grouped by talent tree. BuildDB loads the rows into
 * ConfigParseEx, indexes the tree_id column and resets the per-tree cache. GetTalentListByTreeId
 * builds each tree's list on first use, sorted from highest to lowest level, and the max, current
 * and requirement lookups pick positions in that list. The benefit methods read a row's first
 * benefit pair, either for that level alone or summed over levels 1 to the row's level.
 */
using System.Collections.Generic;

public class PlayerTalentInfo
{
    public long internalId;

    [Config(Name = "id")]  public string ID;
    [Config(Name = "tree_id")]  public int talentTreeInternalId;
    [Config(Name = "level")]  public int level;

    /// <summary>
    /// Not a config column; it is set to the tree's row count when the tree's list is built.
    /// </summary>
    public int maxLevel;

    [Config(Name = "power")]  public int power;
    [Config(Name = "image")]  public string image;
    [Config(Name = "tier")]  public int tier;
    [Config(Name = "Requirements", CustomParse = true, CustomType = typeof(Requirements))]  public Requirements require;
    [Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]  public Benefits benefit;

    [Config(Name = "active_time")]  public int activeTime;
    [Config(Name = "active_value")]  public string activeValue;
    [Config(Name = "cd_time")]  public int cdTime;
    [Config(Name = "type")] public int type;

    public string imagePath
    {
        get
        {
            return string.Format("Texture/Talent/Icon/{0}",image);
        }
    }

    /// <summary>
    /// Divides by 60 and truncates, so 150 gives 2; CdTimeInHour divides by 3600, so 5400 gives 1.
    /// </summary>
    public int ActiveTimeInMinutes
    {
        get { return (int)(activeTime / 60f); }
    }

    public int CdTimeInHour
    {
        get { return (int)(cdTime / 3600f); }
    }
	
	/// <summary>
	/// The name and description keys come from the tree's ID, not the row's, so every level of a
	/// tree shares them; description returns the raw key while Loc_description localizes it.
	/// </summary>
	public string Loc_name
	{
		get 
		{
			TalentTreeInfo talentTreeInfo = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(talentTreeInternalId);
			return I2.Loc.ScriptLocalization.Get(string.Format("{0}_name", talentTreeInfo.ID), true);
		}
	}
	
	public string description
	{
		get 
		{
			TalentTreeInfo talentTreeInfo = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(talentTreeInternalId);
			return string.Format("{0}_description", talentTreeInfo.ID);
		}
	}

    public string Loc_description
    {
        get{
            TalentTreeInfo talentTreeInfo = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(talentTreeInternalId);
            return I2.Loc.ScriptLocalization.Get(string.Format("{0}_description", talentTreeInfo.ID),true);
        }
    }
	
	/// <summary>
	/// Unlike the tree-based keys above, the title key uses this row's own ID.
	/// </summary>
	public string Title_name
	{
		get
		{
            return I2.Loc.ScriptLocalization.Get(string.Format("{0}_title", ID), true);
		}
	}
}

public class ConfigPlayerTalent
{
	private ConfigParseEx<PlayerTalentInfo> _parse = new ConfigParseEx<PlayerTalentInfo>();
    private ConfigFieldCache<int> _treeIdCache = new ConfigFieldCache<int>();
	private Dictionary<long, List<PlayerTalentInfo>> _treeCache;

	public void BuildDB(object res)
	{
		_parse.Initialize(res as System.Collections.Hashtable);
        _treeIdCache.Initialize(_parse, "tree_id");
        _treeCache = new Dictionary<long, List<PlayerTalentInfo>>();
	}

	/// <summary>
	/// Scans every parsed row once per tree and caches the result; a row without a tree_id reads as
	/// 0. Sorting by level in descending order puts the highest level at index 0 and the lowest
	/// last, which the lookups below rely on.
	/// </summary>
	private List<PlayerTalentInfo> GetTalentListByTreeId(long talentTreeId)
	{
		List<PlayerTalentInfo> result;
        if (!_treeCache.TryGetValue(talentTreeId, out result))
		{
            result = new List<PlayerTalentInfo>();
			List<int> internalIds = _parse.InternalIds;
			for (int i = 0; i < internalIds.Count; i++)
			{
				int internalId = internalIds[i];
                int treeId = _treeIdCache.Get(internalId, 0);
				if (treeId == talentTreeId)
				{
					PlayerTalentInfo info = GetPlayerTalentInfo(internalId);
					result.Add(info);
				}
			}
            result.Sort((PlayerTalentInfo x, PlayerTalentInfo y) => y.level.CompareTo(x.level));
            for (int i = 0; i < result.Count; i++)
            {
                // maxLevel is the row count, so it equals the top level only when a tree's levels
                // run from 1 to n with none missing.
                result[i].maxLevel = result.Count;
            }
            
			_treeCache.Add(talentTreeId, result);
		}
		return result;
	}

	public PlayerTalentInfo GetMaxLevelTalentByTalentTreeId(long talentTreeId)
	{
		List<PlayerTalentInfo> talentList = GetTalentListByTreeId(talentTreeId);
		if (talentList.Count > 0)
		{
			return talentList[0];
		}
		return null;
	}

	/// <summary>
	/// Walks from the highest level down, so the first owned row is the highest level the player
	/// owns; gives null when none is owned. The ownership check reads internalId, which
	/// GetPlayerTalentInfo sets.
	/// </summary>
	public PlayerTalentInfo GetCurrentLevelTalentByTalentTreeId(long talentTreeId)
	{
		List<PlayerTalentInfo> talentList = GetTalentListByTreeId(talentTreeId);
		for (int i = 0; i < talentList.Count; i++)
		{
            if (DB.DBManager.inst.DB_Talent.IsTalentOwned(talentList[i].internalId))
			{
				return talentList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The last entry is the lowest level, so a tree's requirements are those of its first level; a
	/// tree with no rows makes the index -1 and throws.
	/// </summary>
	public Requirements GetRequirementsByTalentTreeId(long talentTreeId)
	{
		List<PlayerTalentInfo> talentList = GetTalentListByTreeId(talentTreeId);
		return talentList[talentList.Count - 1].require;
	}

	public string GetBenefitByInternalId(long internalid)
	{
		PlayerTalentInfo playerTalentInfo = GetPlayerTalentInfo(internalid);
		return GetBenefitByStringId(playerTalentInfo.ID);
	}

    /// <summary>
    /// Sums the first benefit value of the rows named treeID_1 through treeID_level, so row IDs
    /// must follow that pattern. Percent totals round to three decimals: 0.0375 gives (int)(37.5 +
    /// 0.5) / 1000 = 0.038. Integer values are truncated one by one before summing. A row with no
    /// benefit pairs gives 0, and any other format gives null.
    /// </summary>
    public string GetBenefitByStringId(string id)
    {
        string result = null;
        PlayerTalentInfo info = GetPlayerTalentInfo(id);
        string treeID = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(info.talentTreeInternalId).ID;
        if (info.benefit.GetBenefitsPairs(false).Count < 1)
        {
            return "0";
        }
        Benefits.BenefitValuePair bvp = info.benefit.GetBenefitsPairs(false)[0];
        PropertyDefinition.FormatType temp = bvp.type;
        switch (temp)
        {
            case PropertyDefinition.FormatType.Percent:
                {
                    float value = 0f;
                    for (int i = 1; i <= info.level; i++)
                    {
                        PlayerTalentInfo tinfo = GetPlayerTalentInfo(treeID + "_" + i);
                        value += tinfo.benefit.GetBenefitsPairs(false)[0].value;
                    }

                    value = (int)(value * 1000f + 0.5f) / 1000f;
                    result = value.ToString();
                    break;
                }
            case PropertyDefinition.FormatType.Integer:
                {
                    int v = 0;
                    for (int i = 1; i <= info.level; i++)
                    {
                        PlayerTalentInfo tinfo = GetPlayerTalentInfo(treeID + "_" + i);
                        v += (int)tinfo.benefit.GetBenefitsPairs(false)[0].value;
                    }
                    result = v.ToString();
                    break;
                }
            default:
                break;
        }
        return result;
    }

    public PropertyDefinition.FormatType GetBenefitTypeByStringId(string id)
    {
        PlayerTalentInfo curInfo = GetPlayerTalentInfo(id);
        string treeID = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(curInfo.talentTreeInternalId).ID;
        if (curInfo.benefit.GetBenefitsPairs(false).Count < 1)
        {
            return PropertyDefinition.FormatType.Invalid;
        }
        Benefits.BenefitValuePair bvp = curInfo.benefit.GetBenefitsPairs(false)[0];
        return bvp.type;
    }

    public string GetIncreaseBenefitByInternalId(long internalid)
    {
        PlayerTalentInfo playerTalentInfo = GetPlayerTalentInfo(internalid);
        return GetIncreaseBenefitByStringId(playerTalentInfo.ID);
    }

    /// <summary>
    /// Unlike GetBenefitByStringId, reports only this row's own first benefit value, not a sum over
    /// earlier levels.
    /// </summary>
    public string GetIncreaseBenefitByStringId(string id)
    {
        string result = null;
        PlayerTalentInfo info = GetPlayerTalentInfo(id);
        if (info.benefit.GetBenefitsPairs(false).Count < 1)
        {
            return "0";
        }
        Benefits.BenefitValuePair bvp = info.benefit.GetBenefitsPairs(false)[0];
        PropertyDefinition.FormatType temp = bvp.type;
        switch (temp)
        {
            case PropertyDefinition.FormatType.Percent:
                {
                    float value = bvp.value;
                    result = value.ToString();
                    break;
                }
            case PropertyDefinition.FormatType.Integer:
                {
                    result = ((int)bvp.value).ToString();
                    break;
                }
            default:
                break;
        }
        return result;
    }

    public void Clear()
    {

    }

    public PlayerTalentInfo GetPlayerTalentInfo(string id)
    {
        int internalId = _parse.s2i(id);
        return GetPlayerTalentInfo(internalId);
    }

    /// <summary>
    /// Writes internalId onto the row because it is not a config column; code that reads
    /// info.internalId, such as the ownership checks, depends on it.
    /// </summary>
    public PlayerTalentInfo GetPlayerTalentInfo(long internalId)
    {
        PlayerTalentInfo info = _parse.Get(internalId);
        if (info != null)
        {
            info.internalId = internalId;
        }
        return info;
    }

    /// <summary>
    /// Checks the lowest level's requirements. No requirements means they are met; otherwise any
    /// one required key that converts to an owned talent ID is enough, not all of them.
    /// </summary>
    public bool IsTalentTreeRequirementsComplete(long talentTreeId)
	{
		Requirements require = GetRequirementsByTalentTreeId(talentTreeId);
		if (require == null || require.requires == null || require.requires.Count == 0)
		{
			return true;
		}
		for (var enumerator = require.requires.Keys.GetEnumerator(); enumerator.MoveNext(); )
		{
            long talentID = 0;
            DB.DatabaseTools.UpdateData(enumerator.Current, ref talentID);
            if (DB.DBManager.inst.DB_Talent.IsTalentOwned(talentID))
            {
                return true;
            }    
		}
		return false;
	}
}
