/*
 * Loads dragon-knight skills, sorts them by their sort column and derives each skill's stage
 * number and lock state. It takes these from the skill-stage table and the knight's current level.
 * DragonKnightSkillInfo computes CurrentStage, CurrentStageMaxLevel and CurrentState on every
 * read, so each access queries other tables instead of caching. ConfigDragonKnightSkill builds the
 * sorted list in BuildDB. Its stage helpers filter that list by CurrentStage and test whether
 * every skill in a stage shares one state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

using DB;

public class DragonKnightSkillInfo
{
    public enum SkillState
    {
        MASTERED = 0,
        UNLOCKED = 1,
        LOCKED = 2,
    }
	
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	[Config(Name = "stage")]
	public int stage;
	[Config(Name = "unlock_level")]
	public int unlockLevel;
	[Config(Name = "sort")]
	public int sort;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "description")]
    public string description;
    [Config(Name = "image")]
    public string image;	
	[Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
	public Benefits benefits;
	
	
	
	/// <summary>
	/// Returns null rather than an empty list when benefits was not set.
	/// </summary>
	public List<Benefits.BenefitValuePair> GetSkillBenefits()
    {
        if (benefits != null)
        {
            List<Benefits.BenefitValuePair> bs = benefits.GetBenefitsPairs();
            return bs;
        }
        return null;
    }

    public string Name
    {
        get
        {
            return Utils.XLAT(name);
        }
    }
    public string Description
    {
        get
        {
            return Utils.XLAT(description);
        }
    }
    public string ImagePath
    {
        get
        {
            return "Texture/DragonKnight/SkillIcons/" + image;
        }
    }
    public int CurrentStage
    {
        get
        {
            int tmp = -1;
            // stage is used as an internal id into the skill-stage table, not as a stage number.
            DragonKnightSkillStageInfo dkssi = ConfigManager.inst.DB_DragonKnightSkillStage.Get(stage);
            if (dkssi != null)
            {
                // The stage number is the numeric suffix of the stage row's id, so
                // "dragon_knight_skill_stage_3" gives 3. A missing row keeps -1, but a suffix that
                // fails to parse gives 0, because TryParse writes 0 on failure.
                int.TryParse(dkssi.id.Replace("dragon_knight_skill_stage_", string.Empty), out tmp);
            }
            return tmp;
        }
    }
    public int CurrentStageMaxLevel
    {
        get
        {
            DragonKnightSkillStageInfo dkssi = ConfigManager.inst.DB_DragonKnightSkillStage.Get(stage);
            if (dkssi != null)
            {
                return dkssi.maxLevel;
            }
            return 0;
        }
    }
    public SkillState CurrentState
    {
        get
        {
            DragonKnightData dkdata = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
            if (dkdata != null)
            {
                // Mastered needs the level to reach both unlockLevel and the stage cap. With
                // unlockLevel 10 and cap 30, level 5 is LOCKED, 15 is UNLOCKED and 30 is MASTERED.
                // A missing stage row makes the cap 0, so reaching unlockLevel alone masters the
                // skill.
                if (dkdata.Level >= unlockLevel && dkdata.Level >= CurrentStageMaxLevel)
                    return SkillState.MASTERED;
                else if (dkdata.Level < unlockLevel)
                    return SkillState.LOCKED;
                else
                    return SkillState.UNLOCKED;
            }
            // Without knight data, every skill reports LOCKED.
            return SkillState.LOCKED;
        }
    }
    public string CurrentStateDesc
    {
        get
        {
            DragonKnightData dkdata = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
            switch (CurrentState)
            {
                case SkillState.MASTERED:
                    // The bracketed prefix and "[-]" wrap the localized word in a colour tag.
                    return "[3FC526]" + Utils.XLAT("id_mastered") + "[-]";
                case SkillState.UNLOCKED:
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    // The knight's level fills placeholder "0"; unlockLevel is only a fallback for
                    // when the knight data is missing.
                    para.Add("0", dkdata!=null ? dkdata.Level.ToString() : unlockLevel.ToString());
                    return ScriptLocalization.GetWithPara("id_lv_num", para, true);
                case SkillState.LOCKED:
                    return "[FF0000]" + Utils.XLAT("id_locked") + "[-]";
                default:
                    return string.Empty;
            }
        }
    }
}

public class ConfigDragonKnightSkill
{
	private Dictionary<string, DragonKnightSkillInfo> datas;
    private Dictionary<long, DragonKnightSkillInfo> dicByUniqueId;
    private List<DragonKnightSkillInfo> dragonKnightSkillInfoList = new List<DragonKnightSkillInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<DragonKnightSkillInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

        foreach(var item in datas.Values)
        {
            if (item == null)
                continue;

            if (!string.IsNullOrEmpty(item.id))    
                dragonKnightSkillInfoList.Add(item);
        }

        // Sorts ascending by sort; List.Sort is unstable, so rows with equal sort values have no
        // fixed order.
        dragonKnightSkillInfoList.Sort((DragonKnightSkillInfo a, DragonKnightSkillInfo b) =>
        {
            return a.sort.CompareTo(b.sort);
        });
    }

    public List<DragonKnightSkillInfo> GetDragonKnightSkillInfoList()
    {
        return dragonKnightSkillInfoList;
    }

    public List<DragonKnightSkillInfo> GetDragonKnightSkillInfoListByStage(int skillStage)
    {
        if (dragonKnightSkillInfoList != null)
        {
            // FindAll returns a new list, so the sort below leaves the shared list untouched.
            // CurrentStage is recomputed for each skill, with one table lookup each.
            List<DragonKnightSkillInfo> filterList = dragonKnightSkillInfoList.FindAll(x => x.CurrentStage == skillStage);

            if (filterList != null)
            {
                filterList.Sort((DragonKnightSkillInfo a, DragonKnightSkillInfo b) =>
                {
                    return a.sort.CompareTo(b.sort);
                });
                return filterList;
            }
        }
        return null;
    }

    public Dictionary<int, List<DragonKnightSkillInfo>> GetDragonKnightAllStageInfo()
    {
        Dictionary<int, List<DragonKnightSkillInfo>> dics = new Dictionary<int, List<DragonKnightSkillInfo>>();
        if (dragonKnightSkillInfoList != null)
        {
            for (int i = 0; i < dragonKnightSkillInfoList.Count; i++)
            {
                DragonKnightSkillInfo item = dragonKnightSkillInfoList[i];
                // Each distinct stage is filtered once; skills whose stage row is missing gather
                // under key -1.
                if (!dics.ContainsKey(item.CurrentStage))
                {
                    dics.Add(item.CurrentStage, GetDragonKnightSkillInfoListByStage(item.CurrentStage));
                }
            }
        }
        return dics;
    }

    /// <summary>
    /// An empty stage counts as locked, since zero matches equal zero skills; IsStageSkillsMastered
    /// behaves the same way.
    /// </summary>
    public bool IsStageSkillsLocked(int stage)
    {
        List<DragonKnightSkillInfo> l = GetDragonKnightSkillInfoListByStage(stage);
        if (l != null)
        {
            List<DragonKnightSkillInfo> lFilter = l.FindAll(x => x.CurrentState == DragonKnightSkillInfo.SkillState.LOCKED);
            if (lFilter != null && lFilter.Count == l.Count)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsStageSkillsMastered(int stage)
    {
        List<DragonKnightSkillInfo> l = GetDragonKnightSkillInfoListByStage(stage);
        if (l != null)
        {
            List<DragonKnightSkillInfo> lFilter = l.FindAll(x => x.CurrentState == DragonKnightSkillInfo.SkillState.MASTERED);
            if (lFilter != null && lFilter.Count == l.Count)
            {
                return true;
            }
        }
        return false;
    }

    public DragonKnightSkillInfo Get(long interalId)
    {
        if (dicByUniqueId.ContainsKey(interalId))
            return dicByUniqueId[interalId];
        return null;
    }

    public DragonKnightSkillInfo Get(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }
}
