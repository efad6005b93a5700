/*
 * Keeps one table of dungeon chest rows: BuildDB fills a string-keyed and a long-keyed dictionary
 * through ConfigParse, the two GetData overloads read them, and Clear empties them. Lookups return
 * null both before BuildDB has run and for absent keys.
 */
using System.Collections;
using System.Collections.Generic;
using Config;

/// <summary>
/// 副本宝箱配置表
/// </summary>
public class ConfigDungeonChest
{
    private Dictionary<string, DungeonChestStaticInfo> _datas;
    private Dictionary<long, DungeonChestStaticInfo> _dicByUniqueId;
    
    public ConfigDungeonChest() { }
    
    /// <param name="res">hashtable</param>
    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        // A res that is not a Hashtable reaches Parse as null through the as cast. Both out
        // dictionaries are reassigned on every call rather than merged with earlier data.
        parse.Parse<DungeonChestStaticInfo, string>(res as Hashtable, "ID", out _datas, out _dicByUniqueId);
    }

    /// <summary>
    /// 取得一条静态数据
    /// </summary>
    /// <param name="internalId">数据的unsigned long id</param>
    /// <returns>纪录数据对象，找不到返回null</returns>
    public DungeonChestStaticInfo GetData(long internalId)
    {
        if(_dicByUniqueId != null && _dicByUniqueId.ContainsKey(internalId))
        {
            return _dicByUniqueId[internalId];
        }
        return null;
    }
    
    public DungeonChestStaticInfo GetData(string id)
    {
        if(_datas != null && _datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }

    /// <summary>
    /// 清除缓存的数据
    /// </summary>
    public void Clear()
    {
        if(_datas != null)
        {
            _datas.Clear();
        }
        if(_dicByUniqueId != null)
        {
            _dicByUniqueId.Clear();
        }
    }
}
