/*
 * Loads the equipment enhancement table, one row per equipment and enhance level. It groups the
 * rows by equipID so that a row can be found for a given equipment and level. Every lookup except
 * the internal-id one depends on datas or dicByEquipID. BuildDB fills these maps and Clear drops
 * them.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigEquipmentPropertyInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;

    [Config(Name = "equip_id")]
    //装备ID
    public long equipID;

    [Config(Name = "enhance_level")]
    //	强化等级
    public int enhanceLevel;

    [Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    //	加成值
    public Benefits benefits;

    [Config(Name = "scroll_id")]
    //	升级消耗ScrollID
    public long scrollID;

    [Config(Name = "steel_value")]
    //	升级消耗的 force_steel 数量
    public long steelValue;

    [Config(Name = "scroll_value")]
    //	升级消耗的 ScrollID 数量
    public long scrollValue;

    [Config(Name = "Materials", CustomParse = true, CustomType = typeof(Materials))]
    public Materials Materials;
}

public class ConfigEquipmentProperty
{
    private Dictionary<string, ConfigEquipmentPropertyInfo> datas;
    private Dictionary<long, ConfigEquipmentPropertyInfo> dicByUniqueId;

    //根据装备ID区分属性
    private Dictionary<long, List<ConfigEquipmentPropertyInfo>> dicByEquipID;

    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        this.parse.Parse<ConfigEquipmentPropertyInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);

        dicByEquipID = new Dictionary<long, List<ConfigEquipmentPropertyInfo>>();
        var itor = dicByUniqueId.GetEnumerator();
        while (itor.MoveNext())
        {
            if (!dicByEquipID.ContainsKey(itor.Current.Value.equipID))
            {
                dicByEquipID.Add(itor.Current.Value.equipID, new List<ConfigEquipmentPropertyInfo>());
            }

            // Rows within a group follow the enumeration order of dicByUniqueId, not enhanceLevel
            // order.
            dicByEquipID[itor.Current.Value.equipID].Add(itor.Current.Value);
        }
    }

    public ConfigEquipmentPropertyInfo GetData(long internalID)
    {
        ConfigEquipmentPropertyInfo info = null;
        this.dicByUniqueId.TryGetValue(internalID, out info);
        return info;
    }

    public ConfigEquipmentPropertyInfo GetData(string equipmentId)
    {
        // Walks every key and compares with ==, which gives the same result as a direct key lookup
        // in datas: the matching row or null.
        var keyGo = datas.Keys.GetEnumerator();
        while (keyGo.MoveNext())
        {
            if (keyGo.Current == equipmentId)
            {
                return datas[keyGo.Current];
            }
        }
        return null;
    }

    /// <summary>
    /// 获得装备ID和强化等级
    /// </summary>
    /// <returns>The data by equip I.</returns>
    /// <param name="equipID">Equip I.</param>
    /// <param name="enhanceLevel">Enhance level.</param>
    public ConfigEquipmentPropertyInfo GetDataByEquipIDAndEnhanceLevel(long equipID, long enhanceLevel)
    {
        if (dicByEquipID.ContainsKey(equipID) == false)
        {
            return null;
        }

        // A linear scan of the equipment's rows. The first row whose enhanceLevel equals the
        // argument is returned, and no match gives null.
        for (int i = 0; i < dicByEquipID[equipID].Count; ++i)
        {
            if (dicByEquipID[equipID][i].enhanceLevel == enhanceLevel)
            {
                return dicByEquipID[equipID][i];
            }
        }

        return null;
    }

    /// <summary>
    /// 获得最大强化等级，也就是个数（强化等级表里存等级和ID是 1对1， 等级数=等级+1）
    /// </summary>
    /// <returns>The max level uisng equip I.</returns>
    /// <param name="equipID">Equip I.</param>
    public int GetMaxEnhanceLevel(long equipID)
    {
        // Counts rows rather than reading enhanceLevel, so it relies on one row per level starting
        // at 0. Example: rows for levels 0 to 5 give 6 - 1 = 5. An equipID with no rows throws
        // KeyNotFoundException.
        return dicByEquipID[equipID].Count - 1;
    }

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

        if (dicByEquipID != null)
        {
            this.dicByEquipID.Clear();
            this.dicByEquipID = null;
        }
    }
}
