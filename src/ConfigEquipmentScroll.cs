/*
 * Loads the equipment scroll table and indexes each scroll by internal id, by its item id and by
 * its equipment id. Scroll rows find their equipment row in the equipment table chosen by bag type
 * to build icon paths. The grouping by equipment type is built lazily on the first query. It is
 * rebuilt when the bag type changes, because the type comes from that bag's equipment table.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 图纸表
/// </summary>
public class ConfigEquipmentScrollInfo
{
    public long internalId;
    [Config(Name = "id")]
    //ID
    public string ID;
    [Config(Name = "item_id")]
    //道具 ID
    public long itemID;
    [Config(Name = "equipment_id")]
    //装备 ID
    public long equipmenID;
    [Config(Name = "level")]
    //装备等级
    public int level;
    [Config(Name = "quality")]
    //装备品质
    public int quality;
    [Config(Name = "tendency")]
    //装备倾向
    public int tendency;
    [Config(Name = "sell_wood")]
    //回收时得到的 wood 数量
    public int sellWood;
    [Config(Name = "forge_duration")]
    //打造所需时间（制造时间）
    public int forgeDuration;
    [Config(Name = "Materials", CustomParse = true, CustomType = typeof(Materials))]
    public Materials Materials;


    /// <summary>
    /// 关联装备配表，武器类型
    /// </summary>
    /// <returns>The iaco path.</returns>
    public string EquipmentTypeImagePath(BagType type)
    {
        // equipmenID is a long, so this calls the internal-id overload of GetData, and it must
        // resolve to a row in the bag type's table. Example: equipment type 4 gives
        // "Texture/Equipment/icon_equipment_4".
        ConfigEquipmentMainInfo itemStaticInfo = ConfigManager.inst.GetEquipmentMain(type).GetData(equipmenID);
        return ConfigEquipmentMainInfo.CATEGORY_PATH_PREFIX + itemStaticInfo.type;
    }

    public string ImagePath(BagType type)
    {
        ConfigEquipmentMainInfo itemStaticInfo = ConfigManager.inst.GetEquipmentMain(type).GetData(equipmenID);
        return itemStaticInfo.ImagePath;
    }

    public string QualityImagePath
    {
        get
        {
            // Example: quality 1 gives "Texture/Equipment/frame_equipment_1".
            return ConfigEquipmentMainInfo.FRAME_PATH_PREFIX + quality;
        }
    }
}

public class ConfigEquipmentScroll
{
    private Dictionary<string, ConfigEquipmentScrollInfo> datas;
    private Dictionary<long, ConfigEquipmentScrollInfo> dicByUniqueId;
    private Dictionary<int, List<ConfigEquipmentScrollInfo>> dicByEquipmentType;
    /// <summary>
    /// The bag type whose equipment table dicByEquipmentType was built from.
    /// </summary>
    private BagType dicByEquipmentTypeBagType;
    private Dictionary<long, ConfigEquipmentScrollInfo> dicByEquipmentId;
    //碎片道具对应的 图纸的配置表
    private Dictionary<long, ConfigEquipmentScrollInfo> dicByItemId;

    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        this.parse.Parse<ConfigEquipmentScrollInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);

        dicByItemId = new Dictionary<long, ConfigEquipmentScrollInfo>();
        dicByEquipmentId = new Dictionary<long, ConfigEquipmentScrollInfo>();
        var itor = dicByUniqueId.GetEnumerator();
        while (itor.MoveNext())
        {
            // Dictionary.Add throws ArgumentException if two scrolls share an item id or an
            // equipment id, so both must be unique across the table.
            dicByItemId.Add(itor.Current.Value.itemID, itor.Current.Value);
            dicByEquipmentId.Add(itor.Current.Value.equipmenID, itor.Current.Value);
        }
    }

    public ConfigEquipmentScrollInfo GetData(long internalID)
    {
        ConfigEquipmentScrollInfo info = null;
        this.dicByUniqueId.TryGetValue(internalID, out info);
        return info;
    }

    //碎片道具对应的 图纸的配置表
    public ConfigEquipmentScrollInfo GetDataByItemID(long itemID)
    {
        ConfigEquipmentScrollInfo info = null;
        dicByItemId.TryGetValue(itemID, out info);

        return info;
    }

    public ConfigEquipmentScrollInfo GetDataByEquipmentID(long equipmentID)
    {
        ConfigEquipmentScrollInfo info = null;
        dicByEquipmentId.TryGetValue(equipmentID, out info);

        return info;
    }


    /// <summary>
    /// 获得特定装备分类的图纸链表
    /// </summary>
    /// <returns>The scroll list by equipment type.</returns>
    /// <param name="type">Type.</param>
    public List<ConfigEquipmentScrollInfo> GetScrollListByEquipmentType(int type, BagType bagType)
    {
        // Built on the first call and cached. The cache is rebuilt when a call passes a different
        // bagType from the one it was built with.
        if (dicByEquipmentType == null || dicByEquipmentTypeBagType != bagType)
        {
            dicByEquipmentTypeBagType = bagType;
            dicByEquipmentType = new Dictionary<int, List<ConfigEquipmentScrollInfo>>();
            // Each scroll is placed under the type of its equipment row in the given bag's table,
            // so every scroll needs a matching equipment row there.
            var itor = dicByUniqueId.GetEnumerator();
            while (itor.MoveNext())
            {
                ConfigEquipmentMainInfo equipmentMainInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(itor.Current.Value.equipmenID);
                if (!dicByEquipmentType.ContainsKey(equipmentMainInfo.type))
                {
                    dicByEquipmentType.Add(equipmentMainInfo.type, new List<ConfigEquipmentScrollInfo>());
                }

                dicByEquipmentType[equipmentMainInfo.type].Add(itor.Current.Value);
            }
        }

        if (dicByEquipmentType.ContainsKey(type))
        {
            return dicByEquipmentType[type];
        }
        // An unknown type gets a new empty list that is not cached; a known type returns the
        // stored list.
        return new List<ConfigEquipmentScrollInfo>();
    }

    /// <summary>
    /// The type cache is reset too, so it is built again from the next load.
    /// </summary>
    public void Clear()
    {
        if (this.datas != null)
        {
            this.datas.Clear();
            this.datas = null;
        }

        if (dicByUniqueId != null)
        {
            this.dicByUniqueId.Clear();
            this.dicByUniqueId = null;
        }

        dicByEquipmentType = null;
    }
}
