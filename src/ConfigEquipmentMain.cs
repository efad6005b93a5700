/*
 * Loads the equipment table and indexes its rows by string ID, internal id, item id and suit
 * group. Each row carries its own icon, frame and name lookups. Most of these go through the item
 * table in ConfigManager by itemID. Each row also has a gem slot rule list, parsed lazily from
 * gemSlotParam. BuildDB must run before any lookup. Suit lists are sorted by equipment type once,
 * at load time, and are returned as stored.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class ConfigEquipmentMainInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    /// <summary>
    /// itemID is the item table key used by ImagePath, LocNameId and LocName, and the key of
    /// dicByItemIds.
    /// </summary>
    [Config(Name = "item_id")]
    //道具配表
    public long itemID;
    //装备类型
    [Config(Name = "type")]
    public int type;
    [Config(Name = "quality")]
    public int quality;
    [Config(Name = "hero_level_min")]
    public int heroLevelMin;
    [Config(Name = "tendency")]
    public int tendency;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "image")]
    public string image;
    [Config(Name = "suit_group")]
    public long suitGroup;   // 装备套装组
    [Config(Name = "gem_slot_param")]
    public string gemSlotParam;

    private GemSlotConditions gemSlotConditions;

    public GemSlotConditions GemSlotConditions
    {
        get
        {
            // Parsed on the first read and then cached; later changes to gemSlotParam are not
            // re-parsed.
            if ( gemSlotConditions == null )
            {
                gemSlotConditions = new GemSlotConditions();
                gemSlotConditions.Parse(gemSlotParam);
            }

            return gemSlotConditions;
        }
    }

    public const string ICON_PATH_PREFIX = "Texture/ItemIcons/";
    public const string FRAME_PATH_PREFIX = "Texture/Equipment/frame_equipment_";
    public const string CATEGORY_PATH_PREFIX = "Texture/Equipment/icon_equipment_";

    public static string GetCategoryPath(HeroItemType itemType, BagType bagType)
    {
        // A ring in the DragonKnight bag uses icon 9. Every other case appends the numeric item
        // type, so a type value of 3 gives "Texture/Equipment/icon_equipment_3".
        if (bagType == BagType.DragonKnight && itemType == HeroItemType.RING)
        {
            return "Texture/Equipment/icon_equipment_9";
        }
        else
        {
            return CATEGORY_PATH_PREFIX + (int)itemType;
        }
    }

    /// <summary>
    /// 关联道具配表
    /// </summary>
    /// <returns>The iaco path.</returns>
    public string ImagePath
    {
        get
        {
            // Requires itemID to have a row in the item table, because the result is dereferenced
            // directly; the same holds for LocNameId and LocName.
            ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemID);
            return itemStaticInfo.ImagePath;
        }
    }

    public string QualityImagePath
    {
        get
        {
            // Example: quality 2 gives "Texture/Equipment/frame_equipment_2".
            return FRAME_PATH_PREFIX + quality;
        }
    }

    /// <summary>
    /// 关联道具名称语言表
    /// </summary>
    /// <returns>The name localized.</returns>
    public string LocNameId
    {
        get
        {
            ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemID);
            return itemStaticInfo.Loc_Name_Id;
        }
    }

    public string LocName
    {
        get
        {
            ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemID);
            return itemStaticInfo.LocName;
        }
    }

    public string GetQualityImagePathByPrefix(string prefix)
    {
        // The prefix goes between the folder and the frame name: prefix "big_" with quality 2
        // gives "Texture/Equipment/big_frame_equipment_2".
        return "Texture/Equipment/" + prefix + "frame_equipment_" + quality;
    }
}
public class ConfigEquipmentMain
{
    private Dictionary<string, ConfigEquipmentMainInfo> datas;
    private Dictionary<long, ConfigEquipmentMainInfo> dicByUniqueId;
    private Dictionary<int, ConfigEquipmentMainInfo> dicByLevel;
    /// <summary>
    /// Maps an item id to the first equipment row, in datas order, that uses it.
    /// </summary>
    private Dictionary<long, ConfigEquipmentMainInfo> dicByItemIds;
    // 根据套装ID将所有元素存入链表
    private Dictionary<long, List<ConfigEquipmentMainInfo>> allEquipmentSuit;

    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        this.parse.Parse<ConfigEquipmentMainInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);
        allEquipmentSuit = new Dictionary<long, List<ConfigEquipmentMainInfo>>();
        dicByItemIds = new Dictionary<long, ConfigEquipmentMainInfo>();

        foreach (var data in datas.Values)
        {
            // Keeps only the first row per item id instead of throwing on duplicates.
            if(!dicByItemIds.ContainsKey(data.itemID))
            {
                dicByItemIds.Add(data.itemID, data);
            }

            // 如果不为0   说明此Item为套装物品
            if (data.suitGroup == 0)
            {
                continue;
            }
            if (!allEquipmentSuit.ContainsKey(data.suitGroup))
            {
                allEquipmentSuit.Add(data.suitGroup, new List<ConfigEquipmentMainInfo>());
            }
            allEquipmentSuit[data.suitGroup].Add(data);
        }

        // 默认需求规则： 套装按照装备分类分类排序
        foreach (var item in allEquipmentSuit)
        {
            // List.Sort is not stable, so pieces of the same type may end up in any order within a
            // suit.
            item.Value.Sort(
                delegate( ConfigEquipmentMainInfo x, ConfigEquipmentMainInfo y )
                {
                    return x.type.CompareTo(y.type);
                });
        }
    }

    public ConfigEquipmentMainInfo GetData(long internalID)
    {
        // Both GetData overloads and GetDataByItemInternalId return null for unknown keys, but
        // BuildDB must have run.
        if (this.dicByUniqueId.ContainsKey(internalID))
        {
            return this.dicByUniqueId[internalID];
        }

        return null;
    }

    public ConfigEquipmentMainInfo GetData(string id)
    {
        if (this.datas.ContainsKey(id))
        {
            return this.datas[id];
        }
        return null;
    }

    public ConfigEquipmentMainInfo GetDataByItemInternalId(long itemId)
    {
        if (dicByItemIds.ContainsKey(itemId))
        {
            return dicByItemIds[itemId];
        }

        return null;
    }

    /// <summary>
    /// 获取所有装备套装
    /// </summary>
    /// <param name="equipmentSuitGroupId">Equipment suit group identifier.</param>
    public List<ConfigEquipmentMainInfo> GetAllInEquipmentSuit(long equipmentSuitGroupId)
    {
        // Returns the stored list, not a copy. The result is null for suit 0, for unknown groups,
        // and before BuildDB.
        if (allEquipmentSuit != null && allEquipmentSuit.ContainsKey(equipmentSuitGroupId))
        {
            return allEquipmentSuit[equipmentSuitGroupId];
        }

        return null;
    }

    public void Clear()
    {
        if (this.datas != null)
        {
            this.datas.Clear();
            this.datas = null;
        }

        if (this.dicByUniqueId != null)
        {
            this.dicByUniqueId.Clear();
            this.dicByUniqueId = null;
        }
        if (this.allEquipmentSuit != null)
        {
            this.allEquipmentSuit.Clear();
            this.allEquipmentSuit = null;
        }
    }
}
