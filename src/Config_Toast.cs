/*
 * Loads toast messages (id, icon, title, text) from a header-plus-rows hashtable and stores them
 * by their string id column, the only key GetData uses. BuildDB reads each column position once
 * and builds a ToastData for each numeric row key. It hands each one to PushData, which also
 * registers the record with ConfigManager.inst under its internal id.
 */
using System.Collections;
using System.Collections.Generic;

public class ToastData
{
    public long internalId;
    public string id;
    public string icon;
    public string title;
    public string content;
}

public class ConfigToast
{
    private Dictionary<string, ToastData> _toasts = new Dictionary<string, ToastData>();

    public ConfigToast()
    {
    }

    public void BuildDB(object res)
    {
        Hashtable resValue = res as Hashtable;

        if (resValue == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }

        ArrayList headers = resValue["headers"] as ArrayList;

        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", this.GetType());
            return;
        }
        int id_idx = ConfigManager.GetIndex(headers, "id");
        int image_idx = ConfigManager.GetIndex(headers, "image");
        // The "text" column becomes content and the "image" column becomes icon.
        int text_idx = ConfigManager.GetIndex(headers, "text");
        int title_idx = ConfigManager.GetIndex(headers, "title");

        resValue.Remove("headers");

        foreach (object key in resValue.Keys)
        {
            ToastData info = new ToastData();
            if (!long.TryParse(key.ToString(), out info.internalId)) continue;

            ArrayList data = resValue[key] as ArrayList;

            if (data == null) continue;

            info.id = ConfigManager.GetString(data, id_idx);
            info.icon = ConfigManager.GetString(data, image_idx);
            info.title = ConfigManager.GetString(data, title_idx);
            info.content = ConfigManager.GetString(data, text_idx);

            PushData(info.id, info);
        }

    }

    /// <summary>
    /// The first record for a given string id wins, and a later duplicate is neither stored nor
    /// registered with ConfigManager.
    /// </summary>
    public void PushData(string id, ToastData data)
    {
        if (!_toasts.ContainsKey(id))
        {
            _toasts.Add(id, data);
            ConfigManager.inst.AddData(data.internalId, data);
        }
    }

    public void Clear()
    {
        if (_toasts != null)
        {
            _toasts.Clear();
        }
    }

    /// <summary>
    /// Returns null for an unknown type string.
    /// </summary>
    public ToastData GetData(string type)
    {
        ToastData result = null;
        _toasts.TryGetValue(type, out result);
        return result;
    }
}
