/*
 * Loads the scroll chip table and indexes each chip by its item id. The lookup by item id uses the
 * indexer, so it throws KeyNotFoundException for an item with no chip row. BuildDB must have run
 * before that lookup.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigEquipmentScrollChipInfo
{
    public long internalId;
    [Config(Name = "id")]
    //ID
    public string ID;
    [Config(Name = "item_id")]
    //道具ID
    public long itemID;
    [Config(Name = "level")]
    //等级
    public int level;
    [Config(Name = "quality")]
    //品质
    public int quality;
    [Config(Name = "combine_req_value")]
    //碎片属性要求值
    public int combineReqValue;
    [Config(Name = "sell_wood")]
    //回收时得到的wood数量
    public int sellWood;

    public string QualityImagePath
    {
        get
        {
            // Uses frame 0 for every chip, whatever its quality, so the path is always
            // "Texture/Equipment/frame_equipment_0".
            return ConfigEquipmentMainInfo.FRAME_PATH_PREFIX + 0;
        }
    }
}

/// <summary>
/// 碎片表
/// </summary>
public class ConfigEquipmentScrollChip
{
    private Dictionary<string, ConfigEquipmentScrollChipInfo> datas;
    private Dictionary<int, ConfigEquipmentScrollChipInfo> dicByUniqueId;
    //根据数量属性区分
    private Dictionary<long, ConfigEquipmentScrollChipInfo> dicByItemId;

    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        this.parse.Parse<ConfigEquipmentScrollChipInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);

        dicByItemId = new Dictionary<long, ConfigEquipmentScrollChipInfo>();
        var itor = dicByUniqueId.GetEnumerator();
        while (itor.MoveNext())
        {
            // Add throws ArgumentException when two chips share an item id.
            dicByItemId.Add(itor.Current.Value.itemID, itor.Current.Value);
        }
    }

    public ConfigEquipmentScrollChipInfo GetDataByItemID(long itemID)
    {
        return dicByItemId[itemID];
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

        if (dicByItemId != null)
        {
            this.dicByItemId.Clear();
            this.dicByItemId = null;
        }
    }
}
