/*
 * Holds the first-level exchange hall categories. BuildDB fills the two dictionaries, then copies
 * every non-null row that has an id into a list sorted by ascending priority.
 * GetExchangeHallSort1InfoList returns that list itself, not a copy. Both Get overloads need
 * BuildDB to have run, since neither checks its dictionary for null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Config;
using I2.Loc;

public class ExchangeHallSort1Info
{
    public long internalId = 0;//缩小运行时同一引擎计算出来的
    [Config(Name = "id")]
    public string id;
    
    [Config(Name = "priority")]
    public int priority;
    
    [Config(Name = "name")]
    public string name;
    
    [Config(Name = "icon")]
    public string icon;

    public string Name
    {
        get
        {
            // Passes the stored name through Utils.XLAT on every read, whereas SpriteName returns
            // icon unchanged.
            return Utils.XLAT(name);
        }
    }

    public string SpriteName
    {
        get
        {
            return icon;
        }
    }
}

public class ConfigExchangeHallSort1
{
    private Dictionary<string, ExchangeHallSort1Info> _datas;
    private Dictionary<long, ExchangeHallSort1Info> _dicByUniqueId;
    
    /// <summary>
    /// 交易行1级分类信息
    /// </summary>
    private List<ExchangeHallSort1Info> _exchangeHallSort1InfoList = new List<ExchangeHallSort1Info>();
    
    /// <param name="res">hashtable</param>
    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<ExchangeHallSort1Info, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);
        var item = _datas.Values;
        var vator = item.GetEnumerator();
        while (vator.MoveNext())
        {
            if (vator.Current == null) continue;
            
            if (!string.IsNullOrEmpty(vator.Current.id))
            {
                _exchangeHallSort1InfoList.Add(vator.Current);
            }
        }
        
        // For example, priorities 5, 1, 3 come out as 1, 3, 5. List.Sort is not stable, so equal
        // priorities may end up in any order.
        _exchangeHallSort1InfoList.Sort((ExchangeHallSort1Info a, ExchangeHallSort1Info b)=>
        {
            return a.priority.CompareTo(b.priority);
        });
    }

    public ExchangeHallSort1Info Get(long interalId)
    {
        // Returns null for an unknown internal id.
        if(_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }
        
        return null;
    }
    
    public ExchangeHallSort1Info Get(string id)
    {
        if(_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        
        return null;
    }

    /// <summary>
    /// 获取交易行可选择显示的1级分类信息数据列表
    /// </summary>
    public List<ExchangeHallSort1Info> GetExchangeHallSort1InfoList()
    {
        return _exchangeHallSort1InfoList;
    }
}
