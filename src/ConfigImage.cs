/*
 * Looks up image metadata by string ID. BuildDB passes the raw Hashtable to ConfigParse with "ID"
 * as the key column, and the three lookups read the resulting dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConfigImage
{
    private Dictionary<string, ImageInfo> _datas;

    private ConfigParse parse = new ConfigParse();
    public ConfigImage()
    {
    }

    public void BuildDB(object sources)
    {
        parse.Parse<ImageInfo, string>(sources as Hashtable, "ID", out _datas);
       
    }

    public ImageInfo GetData(string id)
    {
        if (_datas == null) return null;
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }

    public bool IsUITexure(string imageName)
    {
        // True when no atlas name is found, so an unknown id, a call before BuildDB, or a row with
        // an empty AltasName all count as a UI texture.
        return string.IsNullOrEmpty(GetAltasName(imageName));
    }

    public string GetAltasName(string id)
    {
        ImageInfo r = GetData(id);
        if (r != null)
        {
            return r.AltasName;
        }

        return string.Empty;
    }
}
