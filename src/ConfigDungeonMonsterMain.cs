/*
 * Holds dungeon monster rows with their combat stats and serves them by internal id or by table
 * id. BuildDB fills the two dictionaries through ConfigParse. The GetData overloads return null
 * when BuildDB has not run or the key is absent. LocalName turns the stored Name into display text
 * through the I2 localization library.
 */
using Config;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;


/// <summary>
/// dungeon_monster_main.tab对应静态数据
/// </summary>
public class DungeonMonsterMainStaticInfo
{
    public long internalId = 0;//缩小运行时同一引擎计算出来的
    [Config(Name = "id")]
    public string ID;           //配置表ID
    [Config(Name = "name")]
    public string Name;        //怪物名称
    [Config(Name = "image")]
    public string Image;        //怪物图标
    [Config(Name = "attack")]
    public int Attack;        //攻击力
    [Config(Name = "defence")]
    public int Defence;        //防御力
    [Config(Name = "health")]
    public int Health;        //生命值
    [Config(Name = "speed")]
    public int Speed;         //速度
    [Config(Name = "rebound")]
    public int Rebound;//反弹数值

    public string LocalName
    {
        get
        {
            // Calls ScriptLocalization.Get on every read instead of caching the result, so a
            // language change shows up on the next read. Name serves as the term key, and true is
            // passed as the second argument.
            return ScriptLocalization.Get(Name, true);
        }
    }
}

public class ConfigDungeonMonsterMain
{
    private Dictionary<string, DungeonMonsterMainStaticInfo> datas;
    private Dictionary<long, DungeonMonsterMainStaticInfo> dicByUniqueId;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<DungeonMonsterMainStaticInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }
    /// <summary>
    /// 取得一条静态数据
    /// </summary>
    /// <param name="internalId">数据的unsigned long id</param>
    /// <returns>纪录数据对象，找不到返回null</returns>
    public DungeonMonsterMainStaticInfo GetData(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }
    public DungeonMonsterMainStaticInfo GetData(string id)
    {
        if (datas != null && datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
}
