/*
 * Holds chest reward rows. BuildDB has ConfigParse fill two indexes: datas keyed by the string id
 * column and dicByUniqueId keyed by internal id. Lookups return null for unknown keys. Clear nulls
 * both indexes, so any lookup made after Clear and before the next BuildDB throws.
 */
using System.Collections.Generic;
using System.Collections;

public class BigTimerChestInfo
{
    public long internalId;
    /// <summary>
    /// 抽奖ID
    /// </summary>
    [ConfigAttribute(Name = "id")]
    public string id;

    /// <summary>
    /// 抽的是什么奖品的id
    /// </summary>
    [ConfigAttribute(Name = "reward_id")]
    public long reward_id;

    /// <summary>
    /// 奖品的数量
    /// </summary>
    [ConfigAttribute(Name = "reward_value")]
    public int reward_value;

}
/// <summary>
/// 大计时器 爆出来的道具用的config
/// </summary>
public class ConfigBigTimerChest
{
    private Dictionary<string, BigTimerChestInfo> datas;
    /// <summary>
    /// Keyed by internal id; GetData(long) reads this one.
    /// </summary>
    private Dictionary<long, BigTimerChestInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// 加载数据
    /// </summary>
    public void BuildDB(object res)
    {
        parse.Parse<BigTimerChestInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// 根据ID查找BigTimerChestInfo
    /// </summary>
    /// <param name="internalId"></param>
    /// <returns></returns>
    public BigTimerChestInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public BigTimerChestInfo GetData(string ID)
    {
        if (datas.ContainsKey(ID))
        {
            return datas[ID];
        }
        return null;
    }

    /// <summary>
    /// 清除数据
    /// </summary>
    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            // Setting the field to null rather than only clearing it means ContainsKey in GetData
            // throws until BuildDB runs again.
            datas = null;
        }

        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }


}
