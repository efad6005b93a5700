/*
 * Describes dungeon monster group rows, each with three monster ids, a drop chest id and a random
 * weight, and indexes them by table id and by internal id. Until BuildDB runs, both GetData
 * overloads return null. The class has no Clear method, so rows stay until a later BuildDB assigns
 * new dictionaries.
 */
using Config;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// dungeon_monster_group.tab对应静态数据
/// </summary>
public class DungeonMonsterGroupStaticInfo
{
    public long internalId = 0;  //缩小运行时同一引擎计算出来的
    [Config(Name = "id")]
    public string ID;//配置表ID
    [Config(Name = "level")]
    public int Level;//关卡
    [Config(Name = "monster_1")]
    public long MonsterID1;
    [Config(Name = "monster_2")]
    public long MonsterID2;
    [Config(Name = "monster_3")]
    public long MonsterID3;
    [Config(Name = "drop_chest")]
    public long DropChestId;//掉落宝箱
    [Config(Name = "weight")]
    public int RandomWeight;//随机权重
}

public class ConfigDungeonMonsterGroup
{
    private Dictionary<string, DungeonMonsterGroupStaticInfo> datas;
    private Dictionary<long, DungeonMonsterGroupStaticInfo> dicByUniqueId;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        // Both dictionaries are out arguments, so each call replaces them instead of adding to
        // rows loaded earlier.
        parse.Parse<DungeonMonsterGroupStaticInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// 取得一条静态数据
    /// </summary>
    /// <param name="internalId">数据的unsigned long id</param>
    /// <returns>纪录数据对象，找不到返回null</returns>
    public DungeonMonsterGroupStaticInfo GetData(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public DungeonMonsterGroupStaticInfo GetData(string id)
    {
        if (datas != null && datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
}
