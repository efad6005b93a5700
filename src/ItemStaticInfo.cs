/*
 * Static definition of one item, with fields filled from the config columns named in its Config
 * attributes. Derived properties build localization keys and icon paths from ID and read the
 * Usable code. Others compute cooldowns from live player, stats and server-time data, or tooltips
 * from the gem and dragon emblem managers. ConfigItem.GetItem writes internalId, which the gem and
 * dragon emblem tooltips use.
 */
using System;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UnityEngine;

public class ItemStaticInfo
{
    /// <summary>Tavern wheel reward grades (TavernWheelGradeInfo.grade, 1-3): above Rare is the top grade.</summary>
    public enum Grade { Normal = 1, Rare = 2 }
    private static int NOMRAL = 0;
    /// <summary>
    /// Usable codes: CanUse checks for 1 and CanBuild checks for 2.
    /// </summary>
    private static int USE = 1;
    private static int BUILD = 2;
    public long internalId;
    [Config(Name = "id")] public string ID;

    [Config(Name = "type")] public ItemBag.ItemType Type;

    [Config(Name = "priority")] public int Priority;

    [Config(Name = "value")] public float Value;

    [Config(Name = "image")] public string Image;

    [Config(Name = "usable")] public int Usable;

    [Config(Name = "buff")] public string Buff_Id;

    [Config(Name = "loc_toast_id")] public string Loc_Toast_Id;

    [Config(Name = "category")] public string Category;

    [Config(Name = "usable_level")] public int RequireLev;

    [Config(Name = "use_method")] public string UseMethod;

    [Config(Name = "para1")] public string Param1;

    [Config(Name = "para2")] public string Param2;

    [Config(Name = "para3")] public string Param3;

    [Config(Name = "max_use_number")] public int UseMaxCount;

    [Config(Name = "dungeon_weight")] public int DungeonWeight;

    [Config(Name = "is_post")] public int isPost;

    [Config(Name = "quality")] public int Quality;

    [Config(Name = "image_central")] public string image_central;

    [Config(Name = "image_central_scaling")]
    public float image_central_scaling;

    [Config(Name = "base_image_scaling")] public float base_image_scaling;

    [Config(Name = "image_chip")] public string image_chip;

    [Config(Name = "cd_group")] public string CDGroup;
    [Config(Name = "cd_time")] public float CDTime;
    
    [Config(Name = "goto_buy")] public int gotoBuy;

    // 名字id
    public string Loc_Name_Id
    {
        // Key built from ID; for example, ID "speed_1" gives "speed_1_name", which LocName then
        // looks up.
        get { return this.ID + "_name"; }
    }

    // 描述id
    public string Loc_Description_Id
    {
        get { return this.ID + "_description"; }
    }

    // 是否可使用
    public bool CanUse
    {
        get { return this.Usable == USE; }
    }

    /// <summary>
    /// 剩余的cooling时间
    /// </summary>
    public long RemainTime
    {
        get
        {
            // Peace shield and alert items read their cooldown from the player's city data instead
            // of from a cooldown group.
            if (Type == ItemBag.ItemType.peaceshield)
            {
                return
                    PlayerData.inst.playerCityData.LeftPeaceShieldCdTime;
            }
            else if(Type == ItemBag.ItemType.alert)
            {
                return
                    PlayerData.inst.playerCityData.LeftPeaceShieldAlertCdTime;
            }
            else
            {
                
                // Other items have a cooldown only when CDGroup is set and CDTime is positive;
                // otherwise, or when no stats entry exists, the result is 0.
                if(!string.IsNullOrEmpty(CDGroup) && CDTime > 0)
                {
                    var groupId = "item_cd_group_" + CDGroup;
                    DB.StatsData data = DBManager.inst.DB_Stats.Get(groupId);

                    if (data != null)
                    {
                        // The stats count is taken as a timestamp, so a count of 1000 with server
                        // time 940 gives 60; once that moment has passed, the value is negative.
                        var time = data.count - NetServerTime.inst.ServerTimestamp;
                        return time;
                    }
                }
            }
            return 0;
        }
    }

    // 提示里需要的描述
    public string LocDescription
    {
        get
        {
            // Equipment scrolls show their name as the description.
            if (this.Type == ItemBag.ItemType.equipment_scroll)
            {
                return LocName;
            }
            else if (this.Type == ItemBag.ItemType.equipment_gem)
            {
                ConfigEquipmentGemInfo equipmentGemInfo =
                    ConfigManager.inst.DB_EquipmentGem.GetDataByItemId(this.internalId);
                // Gems with no config row, or with gemType None, fall through to the plain
                // description at the end.
                if (equipmentGemInfo != null && equipmentGemInfo.gemType != (int)GemConstant.GemType.None)
                {
                    // The benefit text, prefixed with a newline, fills parameter "1" of the item's
                    // description key.
                    string benefitStr =
                        string.Format("\n{0}", GemManager.Instance.GetGemBenefitsDescription(equipmentGemInfo.benefits));
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para.Add("1", benefitStr);
                    return ScriptLocalization.GetWithPara(Loc_Description_Id, para, true);
                }
            }
            else if (this.Type == ItemBag.ItemType.dragon_emblem)
            {
                // Dragon emblem tips come entirely from DragonEmblemManager, keyed by internalId.
                return DragonEmblemManager.Instance.GetItemTip(this.internalId);
            }

            return ScriptLocalization.Get(Loc_Description_Id, true);
        }
    }

    /// <summary>
    /// 是否能使用,或者是兵
    /// </summary>
    public bool CanBuild
    {
        get
        {
            return this.Usable == BUILD;
        }
    }

    public string ImagePath
    {
        // For example, ID "speed_1" gives "Texture/ItemIcons/speed_1".
        get { return string.Format("Texture/ItemIcons/{0}", this.ID); }
    }

    public string LocName
    {
        get
        {
            return ScriptLocalization.Get(Loc_Name_Id, true);
        }
    }

    /// <summary>
    /// Wether item can be found in bronze store
    /// </summary>
    public bool InStore
    {
        get
        {
            // Equipment, DK equipment, parliament hero and dragon emblem types are listed as not
            // in store; every other type, including any not named here, counts as in store.
            switch (Type)
            {
                case ItemBag.ItemType.equipment:
                case ItemBag.ItemType.equipment_scroll_chip:
                case ItemBag.ItemType.equipment_material:
                case ItemBag.ItemType.equipment_scroll:
                case ItemBag.ItemType.dk_equipment:
                case ItemBag.ItemType.dk_equipment_scroll_chip:
                case ItemBag.ItemType.dk_equipment_scroll:
                case ItemBag.ItemType.dk_equipment_material:
                case ItemBag.ItemType.parliament_hero_exp:
                case ItemBag.ItemType.parliament_hero_card_chip:
                case ItemBag.ItemType.dragon_emblem:
                    return false;
                default:
                    return true;
            }
        }

    }
}
