/*
 * Loads the VIP level table into VIP_Level_Info objects, each carrying its benefits and privileges
 * as Effect entries. It answers which VIP level matches a point total, a benefit, a benefit target
 * or a privilege. ConfigVIP_Level.BuildDB turns the numbered benefit and vip_right columns of each
 * row into Effects. Add stores each new level in datas by internal ID and in levelDatas by the
 * level number parsed from its ID. VIPInfoForPoints sorts levels by required points using
 * CompareTo and keeps that list until Clear, while the other queries sort or scan levelDatas on
 * each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;

/// <summary>
/// Identity comes from the constructor; Effects is filled afterwards by ConfigVIP_Level.BuildDB.
/// </summary>
public class VIP_Level_Info : IGameData, IComparable<VIP_Level_Info>
{
    private long _internalID;
    private string _id;
    private int _level;

    public List<Effect> Effects = new List<Effect>();
    public string req_id_1;
    public int req_value_1;

    public VIP_Level_Info(long internalID, string id, string req_id, int req_value)
    {
        _internalID = internalID;
        _id = id;
        this.req_id_1 = req_id;
        this.req_value_1 = req_value;
    }

    private static readonly string levelIdPrefix = "vip_level_";

    #region IGameData implementation
    public long InternalID { get { return _internalID; } }
    public string ID { get { return _id; } }
    public string Name { get { return _id; } }
    /// <summary>
    /// Takes the text after vip_level_, such as 5 from vip_level_5, and passes it to
    /// DB.DatabaseTools.UpdateData to fill val; the ID must be at least as long as the prefix or
    /// Substring throws. A result of 0 is not cached, so the lookup repeats on each read.
    /// </summary>
    public int Level
    {
        get
        {
            if (_level == 0)
            {
                int val = 0;
                DB.DatabaseTools.UpdateData(_id.Substring(levelIdPrefix.Length), ref val);
                _level = val;
            }
            return _level;
        }
    }
    #endregion

    #region IComparable implementation
    /// <summary>
	/// Compares itself with another .
	/// Returns negative behind other.
	/// Returns positive infront of other.
	/// Returns 0 if same.
	/// </summary>
	/// <param name="other">Other.</param>
	public int CompareTo (VIP_Level_Info other)
	{
		// Orders levels by required points (req_value_1); any instance sorts after null.
		if (other == null) {
			return 1 ;
		}
        else return this.req_value_1.CompareTo(other.req_value_1);
	}
    #endregion

    /// <summary>
    /// 检查 VIP等级是否包含某项特权.
    /// </summary>
    public bool ContainsPrivilege(string id)
    {
        for(int i = 0; i < Effects.Count; ++i)
        {
            // Effects without a privilege, such as benefit effects, are skipped.
            var privi = Effects[i].Privilege;
            if (privi != null && privi.id == id)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first effect if found, null otherwise.
    /// </summary>
    /// <returns>The same effect.</returns>
    public Effect GetSameEffect(Effect other)
    {
        for (int ri = 0; ri < Effects.Count; ++ri)
        {
            // For each effect the checks run in order: same property ID, then same privilege ID,
            // then same privilege type; zero IDs and empty types never match, and the first effect
            // passing any check is returned.
            if (Effects[ri].PropertyInternalID == other.PropertyInternalID && other.PropertyInternalID != 0)
            {
                return Effects[ri];
            }
            else if (Effects[ri].PrivilegeInternalID == other.PrivilegeInternalID && other.PrivilegeInternalID != 0)
            {
                return Effects[ri];
            }
            else if (Effects[ri].Privilege != null && other.Privilege != null && !string.IsNullOrEmpty(other.Privilege.type) && Effects[ri].Privilege.type == other.Privilege.type)
            {
                return Effects[ri];
            }
        }
        return null;
    }
}

/// <summary>
/// vip_level.tsv.
/// </summary>
public class ConfigVIP_Level
{
    /// <summary>
    /// BuildDB reads benefit_id_1 to benefit_id_24 with their values and vip_right_1 to
    /// vip_right_10; columns beyond these counts are ignored.
    /// </summary>
    const int benefitCount = 24;
    const int privilegeCount = 10;

    public Dictionary<long, VIP_Level_Info> datas = new Dictionary<long, VIP_Level_Info>();
    /// <summary>
    /// Keyed by the Level parsed from each ID, so two rows with the same level make Dictionary.Add
    /// throw in Add.
    /// </summary>
    public Dictionary<int, VIP_Level_Info> levelDatas = new Dictionary<int, VIP_Level_Info>();

    public ConfigVIP_Level()
    {
    }

    private List<VIP_Level_Info> _vipLevels;

    public void BuildDB(object res)
    {
        Hashtable table = res as Hashtable;
        if (table == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exist", this.GetType());
            return;
        }

        ArrayList header = table["headers"] as ArrayList;
        if (header == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exist", this.GetType());
            return;
        }

        // DescriptionIndex and VersionIndex hold the req_id_1 and req_value_1 columns, which
        // become the constructor's requirement arguments.
        int InternalIndex = ConfigManager.GetIndex(header, "id");
        int DescriptionIndex = ConfigManager.GetIndex(header, "req_id_1");
        int VersionIndex = ConfigManager.GetIndex(header, "req_value_1");
        var buffIndex = new int[benefitCount];
        var buffValueIndex = new int[benefitCount];
        for (int i = 0; i < benefitCount; i++)
        {
            buffIndex[i] = ConfigManager.GetIndex(header, string.Format("benefit_id_{0}", i + 1));
            buffValueIndex[i] = ConfigManager.GetIndex(header, string.Format("benefit_value_{0}", i + 1));
        }
        var privilegeIndex = new int[privilegeCount];
        for (int i = 0; i < privilegeCount; i++)
        {
            privilegeIndex[i] = ConfigManager.GetIndex(header, string.Format("vip_right_{0}", i + 1));
        }

        table.Remove("headers");
        foreach (object key in table.Keys)
        {
            long internalID = 0L;
            if (!long.TryParse(key.ToString(), out internalID)) continue;
            ArrayList data = table[key] as ArrayList;
            if (data == null) continue;

            VIP_Level_Info newInfo = new VIP_Level_Info(internalID, ConfigManager.GetString(data, InternalIndex)
                , ConfigManager.GetString(data, DescriptionIndex), ConfigManager.GetInt(data, VersionIndex));
            for (int i = 0; i < benefitCount; i++)
            {
                int benefitIndex = ConfigManager.GetInt(data, buffIndex[i]);
                float value = ConfigManager.GetFloat(data, buffValueIndex[i]);
                // Benefit slots with an ID of zero or below are empty; each filled slot becomes an
                // Effect with its table value as modifier.
                if (benefitIndex > 0)
                {
                    newInfo.Effects.Add(new Effect(benefitIndex, 0, value, Effect.SourceType.VIP, newInfo.InternalID));
                }
            }
            for (int i = 0; i < privilegeCount; i++)
            {
                int privilegeIdx = ConfigManager.GetInt(data, privilegeIndex[i]);
                if (privilegeIdx > 0)
                {
                    // Privileges have no value column, so each gets a fixed modifier of 1.
                    newInfo.Effects.Add(new Effect(0, privilegeIdx, 1f, Effect.SourceType.VIP, newInfo.InternalID));
                }
            }
            Add(newInfo);
        }
    }

    public Dictionary<long, VIP_Level_Info>.ValueCollection Values
    {
        get { return datas.Values; }
    }

    private void Add(VIP_Level_Info data)
    {
        // Only the first row per internal ID is stored; reading data.Level here triggers the ID
        // parse and caches the level.
        if (!datas.ContainsKey(data.InternalID))
        {
            datas.Add(data.InternalID, data);
            ConfigManager.inst.AddData(data.InternalID, data);
            levelDatas.Add(data.Level, data);
        }
    }

    /// <summary>
    /// _vipLevels is reset here, so VIPInfoForPoints sorts the levels again on its next call.
    /// </summary>
    public void Clear()
    {
        levelDatas.Clear();
        datas.Clear();
        _vipLevels = null;
    }

    public VIP_Level_Info GetData(int internalId)
    {
        // The int argument widens to the long key of datas.
        if (datas.ContainsKey(internalId))
            return datas[internalId];
        return null;
    }

    public VIP_Level_Info VIPInfoForPoints(int vipPoints)
    {
        // The sorted list is built on first use after a Clear, so levels added without a Clear are not seen.
        if (_vipLevels == null)
        {
            _vipLevels = new List<VIP_Level_Info>(datas.Values);
            _vipLevels.Sort();
        }
        if (_vipLevels.Count == 0)
        {
            return null;
        }
        // Walks up the list sorted by req_value_1 and stops at the first level that needs more
        // points; with thresholds 0, 100 and 500, 250 points return the 100 level. Points below
        // every threshold after the first still return the first level.
        var ret = _vipLevels[0];
        for (int i = 1; i < _vipLevels.Count; ++i)
        {
            if (vipPoints < _vipLevels[i].req_value_1)
                break;
            ret = _vipLevels[i];
        }
        return ret;
    }

    /// <summary>
    /// Searches among VIP levels for the lowest level that holds given benefit.
    /// </summary>
    /// <returns>The vip level by buff identifier or -1 if none found.</returns>
    /// <param name="benefitId">Benefit identifier.</param>
    public int GetVipLevelByBenefitId(string benefitId)
    {
        // A fresh copy is sorted on each call; a match needs Property.ID equal to benefitId and a
        // positive Modifier, so an effect with modifier 0 does not count.
        var list = new List<VIP_Level_Info>(levelDatas.Values);
        // Sorting list by ascending level
        list.Sort((tbl1, tbl2) => tbl1.Level.CompareTo(tbl2.Level));

        // Finding the first element in the list that has the given benefit (with value greater than 0)
        for (int i = 0; i < list.Count; i++)
        {
            var vipInfo = list[i];

            var effects = vipInfo.Effects;
            if (effects == null)
                continue;

            var effect = effects.Find(x => x.Property != null && x.Property.ID == benefitId);
            if (effect != null && effect.Modifier > 0f)
            {
                return vipInfo.Level;
            }
        }

        return -1;
    }

    /// <summary>
    /// Finds VIP level that grants the given benefits by the given amount.
    /// </summary>
    /// <returns>The vip level by benefit need or current VIP level if not found.</returns>
    /// <param name="baseBenefit">Benefit identifier.</param>
    /// <param name="saveBenefit">Benefit identifier.</param>
    /// <param name="targetValue">Target amount of the benefit.</param>
    public int GetVipLevelByBenefitNeed(string baseBenefit, string saveBenefit, float targetValue)
    {
        // The current value is the base benefit total passed through the saveBenefit calc; if it
        // already meets targetValue, the player's current VIP level is returned.
        float baseValue = DB.DBManager.inst.DB_Local_Benefit.Get(baseBenefit).total;
        float currVal = ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, saveBenefit);
        int currVipLevel = PlayerData.inst.hostPlayer.VIPLevel;

        if (currVal >= targetValue)
        {
            return currVipLevel;
        }

        var list = new List<VIP_Level_Info>(levelDatas.Values);
        // Sorting list by ascending level
        list.Sort((tbl1, tbl2) => tbl1.Level.CompareTo(tbl2.Level));

        for (int i = 0; i < list.Count; i++)
        {
            var vipInfo = list[i];

            var effects = vipInfo.Effects;
            if (effects == null)
                continue;
            
            var effect = effects.Find(x => x.Property != null && x.Property.ID == baseBenefit);
            if (effect != null)
            {
                // Modifiers accumulate across levels in ascending order, starting from the lowest
                // level rather than the current one: starting at 10 toward a target of 20, adds of
                // 5 then 6 reach 15 then 21, so the second level is returned.
                currVal += effect.Modifier;
            }
            effect = effects.Find(x => x.Property != null && x.Property.ID == saveBenefit);
            if (effect != null)
            {
                currVal += effect.Modifier;
            }

            if (currVal >= targetValue)
            {
                return vipInfo.Level;
            }
        }

        return currVipLevel;
    }

    /// <summary>
    /// Searches among VIP levels for the lowest level that holds given privilege.
    /// </summary>
    /// <returns>The vip level info or null if none found.</returns>
    /// <param name="privilege">Privilege identifier.</param>    
    public VIP_Level_Info GetMinLevelLimitForPrivilege(string privilege)
    {
        // Scans every level in levelDatas without sorting and keeps the smallest Level whose
        // Effects hold a privilege with this id.
        var minLevelLimit = int.MaxValue;
        VIP_Level_Info minLevelOutput = null;
        foreach (var pair in levelDatas)
        {
            var vipInfo = pair.Value;

            if (vipInfo.ContainsPrivilege(privilege) && vipInfo.Level < minLevelLimit)
            {
                minLevelLimit = vipInfo.Level;
                minLevelOutput = vipInfo;
            }
        }
            
        return minLevelOutput;
    }
}
