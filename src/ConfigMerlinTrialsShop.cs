/*
 * Loads the trial shop table of items with price, priority and category. BuildDB fills
 * dictionaries by string id and by internalId, plus a list of rows with a non-empty id. Get looks
 * rows up by either key, and GetCategoryList derives the category list from that list. BuildDB
 * must run before Get, and Clear empties all three collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MerlinTrialsShopInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "itemid")]
    public long itemId;
    [Config(Name = "priority")]
    public int priority;
    [Config(Name = "price")]
    public int price;
    [Config(Name = "category")]
    public string category;
}

public class ConfigMerlinTrialsShop
{

    private Dictionary<string, MerlinTrialsShopInfo> _datas;
    private Dictionary<long, MerlinTrialsShopInfo> _dicByUniqueId;
    private List<MerlinTrialsShopInfo> _merlinTrialsShopInfoList = new List<MerlinTrialsShopInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<MerlinTrialsShopInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        var enumerator = _datas.Values.GetEnumerator();

        while (enumerator.MoveNext())
        {
            if (enumerator.Current == null)
                continue;

            if (!string.IsNullOrEmpty(enumerator.Current.id))
            {
                _merlinTrialsShopInfoList.Add(enumerator.Current);
            }
        }
    }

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
        if (_merlinTrialsShopInfoList != null)
        {
            _merlinTrialsShopInfoList.Clear();
        }
    }

    public List<MerlinTrialsShopInfo> GetInfoList()
    {
        return _merlinTrialsShopInfoList;
    }

    public MerlinTrialsShopInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public MerlinTrialsShopInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }

    public List<string> GetCategoryList()
    {
        List<string> result = new List<string>();
        // "all" always comes first, and the Contains check keeps a row whose category is "all"
        // from adding it a second time.
        result.Add("all");
        // Distinct categories follow in the order they first appear in the list, e.g. rows "gear",
        // "food", "gear" give ["all", "gear", "food"].
        for (int i = 0; i < _merlinTrialsShopInfoList.Count; i++)
        {
            if (!result.Contains(_merlinTrialsShopInfoList[i].category))
            {
                result.Add(_merlinTrialsShopInfoList[i].category);
            }
        }
        return result;
    }
}
