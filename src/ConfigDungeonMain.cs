/*
 * Holds dungeon main table rows as DungeonMainStaticInfo and serves them by internal id or by
 * table id. BuildDB fills both dictionaries through ConfigParse. Get returns null before BuildDB
 * or for an unknown key. Clear empties the dictionaries but keeps them, so later lookups also
 * return null until BuildDB runs again.
 */
using Config;
using System.Collections;
using System.Collections.Generic;

public class DungeonMainStaticInfo
{
    public long internalId = 0;  //缩小运行时同一引擎计算出来的
    [Config(Name = "id")]
    public string ID;//配置表ID
    [Config(Name = "level")]
    public int Level;//等级
    [Config(Name = "room_background")]
    public string RoomBackground;//房间背景图

    public string RoomBackgroundPath
    {
        get
        {
            // Built on every read by placing RoomBackground in a fixed resource folder, e.g.
            // "room_01" gives "Prefab/DragonKnight/Objects/Room/room_01". A null RoomBackground
            // formats as empty, leaving the path ending in the slash.
            return string.Format("Prefab/DragonKnight/Objects/Room/{0}",RoomBackground);
        }
    }
}

public class ConfigDungeonMain
{
    private Dictionary<string, DungeonMainStaticInfo> _datas;
    private Dictionary<long, DungeonMainStaticInfo> _dicByUniqueId;

    public ConfigDungeonMain() { }

    /// <param name="res">hashtable</param>
    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<DungeonMainStaticInfo, string>(res as Hashtable, "ID", out _datas, out _dicByUniqueId);
    }

    /// <summary>
    /// 取得一条静态数据
    /// </summary>
    /// <param name="internalId">数据的unsigned long id</param>
    /// <returns>纪录数据对象，找不到返回null</returns>
    public DungeonMainStaticInfo Get(long internalId)
    {
        if (_dicByUniqueId != null && _dicByUniqueId.ContainsKey(internalId))
        {
            return _dicByUniqueId[internalId];
        }

        return null;
    }

    public DungeonMainStaticInfo Get(string id)
    {
        if (_datas != null && _datas.ContainsKey(id))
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
        if (_datas != null)
        {
            _datas.Clear();
        }
        if (_dicByUniqueId != null)
        {
            _dicByUniqueId.Clear();
        }
    }
}
