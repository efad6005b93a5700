/*
 * Holds static item definitions behind ConfigParseEx. Lookups by string id and by internal id both
 * funnel into GetItem(long), and GetItemListByType scans every internal id the parser holds.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigItem
{
    private ConfigParseEx<ItemStaticInfo> _parse = new ConfigParseEx<ItemStaticInfo>();

    public void BuildDB(object raw)
    {
        _parse.Initialize(raw as Hashtable);
    }

    public List<ItemStaticInfo> GetItemListByType(ItemBag.ItemType type)
    {
        List<ItemStaticInfo> list = new List<ItemStaticInfo>();
        // Walks InternalIds in their stored order, so the returned list keeps that order; an empty
        // table gives an empty list.
        List<int> internalIds = this._parse.InternalIds;
        for (int i = 0; i < internalIds.Count; i++)
        {
            ItemStaticInfo item = GetItem(internalIds[i]);
            if (item.Type == type)
            {
                list.Add(item);
            }
        }
        return list;
    }

    public void Clear()
    {
    }

    public bool Contains(string id)
    {
        return this._parse.Contains(id);
    }

    public bool Contains(int internalIds)
    {
        return this._parse.Contains(internalIds);
    }

    public ItemStaticInfo GetItem(long internalId)
    {
        ItemStaticInfo item = this._parse.Get(internalId);
        if (item != null)
        {
            // Writes the lookup key onto the returned info object, so an item fetched by string id
            // still carries its internal id.
            item.internalId = internalId;
        }
        return item;
    }

    public ItemStaticInfo GetItem(string id)
    {
        // The int from s2i is passed on as the internal id for the long overload.
        int internalIds = this._parse.s2i(id);
        return GetItem(internalIds);
    }
}
