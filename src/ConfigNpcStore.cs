/*
 * Loads NPC store items into two maps, one keyed by id string and one by internal id. Each item
 * pairs an item and a quantity with a cost type and a price. The GetData overloads read those
 * maps, and Clear empties and drops both, so lookups need BuildDB to run again afterwards.
 */
using System.Collections;
using System.Collections.Generic;

public class NpcStoreInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;

    //item_type -> inner_resource type
    [Config(Name = "item_type")]
    public string itemType;

    //item_id -> inner_resource id
    [Config(Name = "item_id")]
    public long itemId;

    //item_value -> how many 
    [Config(Name = "item_value")]
    public int itemValue;

    //cost_type -> "Gold", "Wood", "Ore", "Food", "Gem"
    [Config(Name = "cost_type")]
    public string costType;

    //defaut price
    [Config(Name = "init_cost_value")]
    public int costInitValue;

    //current cost after start server
    [Config(Name = "current_cost_value")]
    public int costCurrentValue;

    [Config(Name = "image")]
    public string image;

    [Config(Name = "description")]
    public string description;

    //discount_level -> vip level limitation
    [Config(Name = "discount_level")]
    public int descountLevel;

    /// <summary>
    /// The image column holds only the file name; the icon folder prefix is added here.
    /// </summary>
    public string imagePath { get { return string.Format("Texture/ItemIcons/{0}", image); } }
}

public class ConfigNpcStore
{
    Dictionary<string, NpcStoreInfo> datas;
    Dictionary<long, NpcStoreInfo> dicByUniqueId;
    ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        // CONFIG_NAME.ID names the key column for the string-keyed map; the internal-id map is
        // filled in the same pass.
        parse.Parse<NpcStoreInfo, string>(res as Hashtable, CONFIG_NAME.ID, out datas, out dicByUniqueId);
    }

    public NpcStoreInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }

        return null;
    }

    public NpcStoreInfo GetData(string ID)
    {
        if (datas.ContainsKey(ID))
        {
            return datas[ID];
        }

        return null;
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
