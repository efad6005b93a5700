/*
 * Turns a quest or achievement entry into what an icon or row shows: icon path, count, upgrade
 * arrow, and a progress value with a "done/target" label. Create maps a category string to a
 * subclass and sets its ids, but the caller must assign Data afterwards because nearly every
 * getter reads it. Refresh fills ProgressValue and ProgressContent, which GetProgressBarValue and
 * GetProgressContent only return, so Refresh must run before they are read. Subclasses override
 * Refresh to measure progress from player stats, alliance stats, hero level or city blocks.
 */
using UnityEngine;

public class BasePresent
{
    public const int ICON_UISPRITE = 0;
    public const int ICON_UITEXTURE = 1;
    public const int ICON_GAMEOBJECT = 2;

    /// <summary>
    /// Icon type used when a subclass does not override IconType.
    /// </summary>
    int _questIconType = ICON_UITEXTURE;

    /// <summary>
    /// Source entry for most getters. It is null until assigned, so reading Image, Count, Formula,
    /// TexturePath or IsFinish before then throws a NullReferenceException.
    /// </summary>
    public PresentData Data { get; set; }
    protected float ProgressValue { get; set; }
    protected string ProgressContent { get; set; }

    public long ConfigID { get; set; }

    public long DataID { get; set; }

    virtual public int IconType
    {
        get
        {
            return _questIconType;
        }
    }
    public string IconPath
    {
        get
        {
            string result = string.Empty;
            // Sprite icons and unknown types give an empty path. For ICON_GAMEOBJECT with Image
            // "castle", the result is "Prefab/UI/BuildingPrefab/ui_castle".
            switch (IconType)
            {
                case ICON_UITEXTURE:
                    result = TexturePath + Image;
                    break;
                case ICON_GAMEOBJECT:
                    result = BuildIconPath + Image;
                    break;
                default:
                    break;
            }
            return result;
        }
    }

    public string Image
    {
        get
        {
            return Data.Image;
        }
    }

    virtual public string TexturePath
    {
        get
        {
            return Data.ImageParentPath;
        }

    }

    public string BuildIconPath
    {
        get
        {
            return "Prefab/UI/BuildingPrefab/ui_";
        }
    }

    bool _upgrade = false;
    /// <summary>
    /// Drives the upgrade arrow in QuestIconRenderer; false unless overridden.
    /// </summary>
    virtual public bool IsUpgarde
    {
        get
        {
            return _upgrade;
        }
    }

    public long Count
    {
        get
        {
            return Data.Count;
        }
    }

    bool _needDisplayCount = false;
    /// <summary>
    /// Controls whether the count container is shown; false unless overridden.
    /// </summary>
    virtual public bool NeedDisplayCount
    {
        get
        {
            return _needDisplayCount;
        }
    }

    public string GetRewardIcon()
    {
        string result = string.Empty;
        return Data.RewardIcon;
    }

    public float GetProgressBarValue()
    {
        return ProgressValue;
    }

    /// <summary>
    /// Default progress is all-or-nothing: 0 with "0/1", or 1 with "1/1" once PresentDataFactory
    /// reports the entry finished.
    /// </summary>
    public virtual void Refresh()
    {
        ProgressContent = "0/1";
        ProgressValue = 0;
        if (IsFinish)
        {
            ProgressValue = 1;
            ProgressContent = "1/1";
        }
    }

    public bool IsFinish
    {
        get
        {
            return PresentDataFactory.Instance.IsFinish(Data);
        }
    }

    public virtual string Formula
    {
        get
        {
            return Data.Formula;
        }
    }

    /// <summary>
    /// Shared by several subclasses. It reads the player stat keyed by the formula, treats a
    /// missing stat as 0 and caps the value at Count. With Count 5 and a stat of 8, the bar is 1.0
    /// and the label "5/5"; with a stat of 2, it is 0.4 and "2/5".
    /// </summary>
    protected void UseStats()
    {
        string formula = Formula;
        DB.StatsData stats = DB.DBManager.inst.DB_Stats.Get(formula);
        long target = Count;

        long process = 0;
        if (stats != null)
        {
            process = stats.count;
        }
        if (process > target)
        {
            process = target;
        }

        // Casting target to float keeps the ratio fractional, since long division would turn 2/5
        // into 0.
        ProgressValue = process / (float)target;
        ProgressContent = process + "/" + target;
    }

    public string GetProgressContent()
    {
        return ProgressContent;
    }
    

    /// <summary>
    /// Picks a subclass by category, and several categories share one. Any unlisted category gets a
    /// plain BasePresent with the all-or-nothing Refresh. Data is not set here.
    /// </summary>
    static public BasePresent Create(string category, long configId, long questId)
    {
        BasePresent present = null;
        switch (category)
        {
            case "build":
                present = new QuestBuildPresent();
                break;
            case "train":
                present = new QuestTrainPresent();
                break;
            case "pve":
                present = new QuestPVEPresent();
                break;
            case "pvp":
                present = new QuestPVPPresent();
                break;
            case "research":
                present = new QuestResearchPresent();
                break;
            case "alliance_join":
            case "alliance_help":
                present = new QuestAllaincePresent();
                break;
            case "resource_collect":
            case "resource_rate":
            case "resource":
                present = new QuestResourcePresent();
                break;
            case "legend_recruit":
            case "legend_skill_up":
            case "legend_xp_item":
                present = new QuestLegendPresent();
                break;
            case "legend_quest":
                present = new AllianceQuestUIPresent();
                break;
            case "dragon":
                present = new DragonBasePresent();
                break;
            case "place":
                present = new PlaceBasePresent();
                break;
            case "wish_well":
            case "wish":
                present = new WishBasePresent();
                break;
            case "lord":
                present = new LordBasePresent();
                break;
            case "equip":
                present = new EquipBasePresent();
                break;
            case "cure_wounded":
                present = new QuestHealPresent();
                break;
            case "tele":
            case "reward":
            case "wounded":
                present = new UseStatsPresent();
                break;
            case "dragon_knight_arena":
                present = new DragonKnightPresent();
                break;
            case "donate":
                present = new DonatePresent();
                break;
			case "portal":
				present = new PortalPresent();
				break;
            default:
                present = new BasePresent();
                break;
        }

        if (present != null)
        {
            present.ConfigID = configId;
            present.DataID = questId;
        }

        return present;
    }
}

/// <summary>
/// Progress comes from the player's alliance stat keyed by the formula, capped at Count, and only
/// for alliance achievements. For other data types Refresh sets nothing, so the earlier values
/// (initially 0 and null) stay.
/// </summary>
public class DonatePresent : BasePresent
{
    public override void Refresh()
    {
        if (Data.Type == PresentData.DataType.AllianceAchievement)
        {
            string formula = Formula;
            long target = Count;
            long process = 0;
            DB.AllianceInfoStatsData stats = DB.DBManager.inst.DB_AllianceStats.Get(PlayerData.inst.allianceId, formula);
            if (stats != null)
            {
                process = stats.value;
            }
            if (process > target)
            {
                process = target;
            }

            ProgressValue = process / (float)target;
            ProgressContent = process + "/" + target;
        }
    }
}

public class DragonBasePresent :BasePresent
{
    public override void Refresh()
    {
        UseStats();
    }

    public override int IconType
    {
        get
        {
            return ICON_UITEXTURE;
        }
    }
}

/// <summary>
/// For the "rank" formula, the dk_rank_achievement stat is read as a rank: any nonzero value up to
/// Count fills the bar, and anything else empties it. With Count 10, rank 3 gives "10/10" while
/// rank 12 or 0 gives "0/10". Other formulas use UseStats.
/// </summary>
public class DragonKnightPresent : BasePresent
{
    public override void Refresh()
    {
        string formula = Formula;
        if (formula == "rank")
        {
            DB.StatsData stats = DB.DBManager.inst.DB_Stats.Get("dk_rank_achievement");
            long target = Count;
            long process  = 0;
            if (stats != null)
            {
                process = stats.count;
            }
            if (process <= target && process != 0)
            {
                process = target;
            }else
            {
                process = 0;
            }

            ProgressValue = process / (float)target;
            ProgressContent = process + "/" + target;
        }
        else
        {
            UseStats();
        }
    }
}

/// <summary>
/// Quests go straight to UseStats. For other types whose formula contains "quality", the text after
/// the first '=' becomes the quality in the key "level=-1&amp;quality=...", so "quality=3" reads
/// the stat "level=-1&amp;quality=3". With no '=', index is -1 and the whole formula would be
/// taken.
/// </summary>
public class EquipBasePresent :BasePresent
{
    public override void Refresh()
    {
        if (Data.Type == PresentData.DataType.Quest)
        {
            UseStats();
        }else
        {
            int index = -1;
            if (Formula.IndexOf("quality") > -1)
            {
                long target = Count;
                index = Formula.IndexOf('=');
                string quality = Formula.Substring(index + 1, Formula.Length - (index + 1));
                
                int temp = -1;
                int.TryParse(quality, out temp);
                string targetFormula = "level=-1&quality=" + quality;
                DB.StatsData stats = DB.DBManager.inst.DB_Stats.Get(targetFormula);
                long process = 0;
                if (stats != null)
                {
                    process = stats.count;
                }
                if (process > target)
                {
                    process = target;
                }
                ProgressValue = process / (float)target;
                ProgressContent = process + "/" + target;
            }
            else
            {
                UseStats();
            }
        }
    }
}

/// <summary>
/// Progress is the player's hero level against Count, capped, so Count 10 and level 7 give "7/10".
/// </summary>
public class LordBasePresent : BasePresent
{
    public override void Refresh()
    {
        long target = Count;

        DB.HeroData data = DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        long process = data.level;
        if (process > target)
        {
            process = target;
        }

        ProgressValue = process / (float)target;
        ProgressContent = process + "/" + target;
    }

    /// <summary>
    /// True only when the level is strictly above Count: level 11 against 10 shows the arrow, level
    /// 10 does not.
    /// </summary>
    public override bool IsUpgarde
    {
        get
        {
            long target = Count;
            DB.HeroData data = DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
            return (target < data.level);
        }
    }

    public override int IconType
    {
        get
        {
            return ICON_UITEXTURE;
        }
    }
}

/// <summary>
/// All-or-nothing. A stronghold level is read from the formula and mapped to a rural block, and the
/// entry counts as done when the city's blockInfo holds "1" under that block's internal id.
/// </summary>
public class PlaceBasePresent :BasePresent
{
    public override void Refresh()
    {
        int count = 0;
       string data =  this.Formula;
        // Only formulas containing '&' supply a level: the text after the last '=' is passed to
        // DatabaseTools.UpdateData with count by reference. Without '&', count stays 0 and the
        // block lookup uses level 0.
        int signalIndex = data.IndexOf('&');
        int lastIndex = data.LastIndexOf('=');
         if (signalIndex > -1)
         {
             string strong = data.Substring(lastIndex + 1);
             DB.DatabaseTools.UpdateData(strong, ref count);
         }

         var info = ConfigManager.inst.DB_RuralBlock.GetDataByStrongholdLev(count);
         if (info != null)
         {
             var cityData = DB.DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
             var key = info.internalId.ToString();
             // A missing blockInfo, a missing key or any value other than "1" leaves progress at
             // 0/1.
             if (cityData.blockInfo != null && cityData.blockInfo.ContainsKey(key) && "1"== cityData.blockInfo[key].ToString())
             {
                 ProgressValue = 1.0f;
                 ProgressContent = "1/1";
             }else
             {
                 ProgressValue = 0;
                 ProgressContent = "0/1";
             }
         }else
         {
             ProgressValue = 0;
             ProgressContent = "0/1";
         }
    }

    public override int IconType
    {
        get
        {
            return ICON_UITEXTURE;
        }
    }
}

/// <summary>
/// Same alliance-stat progress as DonatePresent, with the same no-op for other data types.
/// </summary>
public class PortalPresent : BasePresent
{
	public override void Refresh ()
	{
        if (Data.Type == PresentData.DataType.AllianceAchievement)
        {
            string formula = Formula;
            long target = Count;
            long process = 0;
            DB.AllianceInfoStatsData stats = DB.DBManager.inst.DB_AllianceStats.Get(PlayerData.inst.allianceId, formula);
            if (stats != null)
            {
                process = stats.value;
            }

            if (process > target)
            {
                process = target;
            }

            ProgressValue = process / (float)target;
            ProgressContent = process + "/" + target;
        }
	}
}
