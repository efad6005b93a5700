/*
 * Describes equipment gem rows. After ConfigParse fills the id and internal-id dictionaries,
 * BuildDB adds two more indexes: one gem per item id and a list of gems per slot type. GetData and
 * GetDataByItemId return null for a missing key but need BuildDB to have run. Clear sets every
 * dictionary to null, so BuildDB must run again before the next lookup. GetDatas and
 * GetDatasBySlotType return new lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



public class ConfigEquipmentGemInfo
{
	/// <summary>gem_type values the item use tells apart: the experience gem takes no bag space.</summary>
	public static class GemType { public const int GemTypeEffect = (int)GemConstant.GemType.EXP; }
	public long   internalId = 0;//缩小运行时同一引擎计算出来的
	[Config(Name="id")]
	public string ID;//配置表ID

	[Config(Name="item_id")]
	public long itemID;//道具id
	
	[Config(Name="select_priority")]
	public int selectPriority;//副本镶嵌优先级（数值越小，优先级越高）
	
	[Config(Name="slot_type")]
	public GemConstant.SlotType slotType;//适用部位

	[Config(Name="level")]
	public int level;//等级

	[Config(Name="gem_type")]
	public int gemType;//宝石类型 1-10

	[Config(Name="Benefits", CustomParse=true, CustomType=typeof(Benefits))]
	public Benefits benefits;//属性加成

	[Config(Name="exp_req_to_next")]
	public long expReqToNext;//升级所需经验

	[Config(Name="next_level_id")]
	public long nextLevelId;//吸收经验后变成宝石id

	[Config(Name="exp_contain")]
	public long expContain;//宝石自身携带经验
  [Config(Name = "handbook_id")]
  public long handbookId;             //图鉴Id

    /// <summary>
    /// Resolved through the item table on every read. An item id with no item row gives an empty
    /// string.
    /// </summary>
    public string IconPath
    {
        get
        {
            ItemStaticInfo eqItemInfo = ConfigManager.inst.DB_Items.GetItem(itemID);
            if (eqItemInfo != null)
            {
                return eqItemInfo.ImagePath;
            }
            return string.Empty;
        }
    }
}



public class ConfigEquipmentGem
{
	private Dictionary<string,ConfigEquipmentGemInfo> datas;
	private Dictionary<long,ConfigEquipmentGemInfo> dicByUniqueId;
    private Dictionary<long, ConfigEquipmentGemInfo> dicByItemId;
    private Dictionary<GemConstant.SlotType, List<ConfigEquipmentGemInfo>> dicBySlotType;

	/// <summary>
	/// One parser instance is kept and reused by every BuildDB call.
	/// </summary>
	private ConfigParse parse = new ConfigParse();


	
	public void BuildDB(object res)
	{
		parse.Parse<ConfigEquipmentGemInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
        dicByItemId = new Dictionary<long, ConfigEquipmentGemInfo>();
        dicBySlotType = new Dictionary<GemConstant.SlotType, List<ConfigEquipmentGemInfo>>();
        var iter = dicByUniqueId.GetEnumerator();
        while (iter.MoveNext())
        {
            long key = iter.Current.Value.itemID;
            // Add throws ArgumentException if two gem rows share an item id, so each item may map
            // to at most one gem.
            dicByItemId.Add(key, iter.Current.Value);
            GemConstant.SlotType type = iter.Current.Value.slotType;
            // A list is created the first time its slot type appears. The order inside each list
            // follows dictionary enumeration, which Dictionary does not guarantee.
            if (!dicBySlotType.ContainsKey(type))
            {
                dicBySlotType[type] = new List<ConfigEquipmentGemInfo>();
            }
            dicBySlotType[type].Add(iter.Current.Value);
        }
    }

    /// <summary>
    /// 获取配置数据
    /// </summary>
    public ConfigEquipmentGemInfo GetData(string id)
    {
		ConfigEquipmentGemInfo result = null;
		datas.TryGetValue(id,out result);
		return result;
    }

    /// <summary>
    /// 通过数据库ID取得配置数据
    /// </summary>
    public ConfigEquipmentGemInfo GetData(long internalId)
    {
		ConfigEquipmentGemInfo result = null;
		dicByUniqueId.TryGetValue(internalId,out result);
		return result;
    }

    public ConfigEquipmentGemInfo GetDataByItemId(long itemId)
    {
        ConfigEquipmentGemInfo result = null;
        dicByItemId.TryGetValue(itemId, out result);
        return result;
    }

    /// <summary>
    /// 根据宝石槽类型获取配置数据列表
    /// </summary>
    public List<ConfigEquipmentGemInfo> GetDatasBySlotType(GemConstant.SlotType slotType)
    {
        // Copies the matching slot's list into a new one, so callers may change the result freely.
        // A slot type with no gems gives an empty list. The loop stops at the first matching key,
        // and keys are unique, so there is never a second match.
        List<ConfigEquipmentGemInfo> result = new List<ConfigEquipmentGemInfo>();
        var iter = dicBySlotType.GetEnumerator();
        while (iter.MoveNext())
        {
            if (slotType == iter.Current.Key)
            {
               List<ConfigEquipmentGemInfo> gemInfoList = dicBySlotType[iter.Current.Key];
                for (int i = 0; i < gemInfoList.Count; ++i)
                {
                    result.Add(gemInfoList[i]);
                }
                break;
            }
        }
        return result;
    }

    public List<ConfigEquipmentGemInfo> GetDatas()
    {
        // Builds a new list of every row in the id dictionary, in dictionary enumeration order.
        List<ConfigEquipmentGemInfo> result = new List<ConfigEquipmentGemInfo>();
        var iter = datas.GetEnumerator();
        while (iter.MoveNext())
        {
            result.Add(iter.Current.Value);
        }
        return result;
    }

    public void Clear()
    {
        // Each dictionary is emptied and then dropped; BuildDB creates fresh ones.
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
        if (dicByItemId != null)
        {
            dicByItemId.Clear();
            dicByItemId = null;
        }
        if (dicBySlotType != null)
        {
            dicBySlotType.Clear();
            dicBySlotType = null;
        }
    }
}
