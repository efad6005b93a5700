/*
 * Loads lord title definitions, with their benefits and decoration textures. It serves them by
 * string id, by internal id, as a full list or by sort group. BuildDB parses rows keyed on the
 * lowercase "id" field and appends each row with a non-empty id to a list, in table enumeration
 * order. Because BuildDB never empties that list, Clear must run between builds to avoid repeated
 * titles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public class LordTitleMainInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string id;
    [ConfigAttribute(Name = "sort_id")]
    public long sortId;
    [ConfigAttribute(Name = "icon")]
    public string icon;
    [ConfigAttribute(Name = "name")]
    public string name;
    [ConfigAttribute(Name = "desc")]
    public string description;
    [ConfigAttribute(Name = "link")]
    public string link;
    [ConfigAttribute(Name = "quality")]
    public int quality;
    [ConfigAttribute(Name = "item_id")]
    public long itemId;
    [ConfigAttribute(Name = "priority")]
    public int priority;
    [ConfigAttribute(Name = "avatar_box")]
    public string avatarBox;
    [ConfigAttribute(Name = "name_board")]
    public string nameBoard;
    [ConfigAttribute(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits benefits;
    [ConfigAttribute(Name = "is_visible")]
    public int display;

    public string LocName
    {
        get
        {
            return Utils.XLAT(name);
        }
    }

    public string LocDescription
    {
        get
        {
            return Utils.XLAT(description);
        }
    }

    /// <summary>
    /// Both paths prefix the raw field with "Texture/LordTitle/", so avatarBox "box_gold" gives
    /// "Texture/LordTitle/box_gold".
    /// </summary>
    public string AvatorIconPath
    {
        get
        {
            return "Texture/LordTitle/" + AvatarIcon;
        }
    }

    public string BoardIconPath
    {
        get
        {
            return "Texture/LordTitle/" + NameBoardIcon;
        }
    }

    public string AvatarIcon
    {
        get 
        {
            return avatarBox;
        }
    }

    public string NameBoardIcon
    {
        get
        {
            return nameBoard;
        }
    }
}

public class ConfigLordTitleMain
{
    private Dictionary<string, LordTitleMainInfo> _datas;
    private Dictionary<long, LordTitleMainInfo> _dicByUniqueId;
    /// <summary>
    /// Created here so GetInfoList and GetInfoListBySortId return an empty list before BuildDB.
    /// </summary>
    private List<LordTitleMainInfo> _lordTitleMainInfoList = new List<LordTitleMainInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<LordTitleMainInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        foreach (LordTitleMainInfo item in _datas.Values)
        {
            if (null == item || string.IsNullOrEmpty(item.id))
                continue;

            _lordTitleMainInfoList.Add(item);
        }
    }

    /// <summary>
    /// The tables stay allocated after Clear, so both Get overloads return null rather than
    /// throwing until the next BuildDB.
    /// </summary>
    public void Clear()
    {
        if (null != _datas)
        {
            _datas.Clear();
        }

        if (null != _dicByUniqueId)
        {
            _dicByUniqueId.Clear();
        }

        if (_lordTitleMainInfoList != null)
        {
            _lordTitleMainInfoList.Clear();
        }
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by a caller show up in later calls.
    /// </summary>
    public List<LordTitleMainInfo> GetInfoList()
    {
        return _lordTitleMainInfoList;
    }

    /// <summary>
    /// Returns a new list on each call, holding the titles whose sortId equals the argument, in
    /// stored order. An unmatched sortId gives an empty list.
    /// </summary>
    public List<LordTitleMainInfo> GetInfoListBySortId(long sortId)
    {
        return _lordTitleMainInfoList.FindAll((LordTitleMainInfo x) => {
            return x.sortId == sortId;
        });
    } 

    public LordTitleMainInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public LordTitleMainInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];

        return null;
    }
}
