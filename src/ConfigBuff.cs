/*
 * Defines kingdom buff rows and looks them up by string id or by internal id. BuildDB parses the
 * table into two dictionaries using a fresh ConfigParse.
 */
using System.Collections.Generic;
using System.Collections;

public class BuffInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "loc_name_id")]
    public string name;

    /// <summary>
    /// Translated through Utils.XLAT on every access; the result is not cached.
    /// </summary>
    public string LocName { get { return Utils.XLAT(name); } }

    [ConfigAttribute(Name = "loc_description_id")]
    public string des;

    public string LocDes { get { return Utils.XLAT(des); } }

    [ConfigAttribute(Name = "type")]
    public string type;

    [ConfigAttribute(Name = "priority")]
    public int priority;

    [ConfigAttribute(Name = "benefit_id_1")]
    public long benefitId1;

    [ConfigAttribute(Name = "benefit_value_1")]
    public float benefitValue1;

    [ConfigAttribute(Name = "visible")]
    public float visible;

    [ConfigAttribute(Name = "icon")]
    public string image;

    public string ImagePath
    {
        get
        {
            // The icon path is built under Texture/KingdomBuffIcons/ from the configured icon
            // name.
            return "Texture/KingdomBuffIcons/" + image;
        }
    }
}

public class ConfigBuff
{
    private Dictionary<string, BuffInfo> m_DataByID;
    private Dictionary<long, BuffInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<BuffInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public BuffInfo Get(string id)
    {
        BuffInfo data;
        // TryGetValue leaves data null for unknown ids, so callers get null instead of an
        // exception.
        m_DataByID.TryGetValue(id, out data);
        return data;
    }

    public BuffInfo Get(long internalID)
    {
        BuffInfo data;
        m_DataByInternalID.TryGetValue(internalID, out data);
        return data;
    }

    public void Clear()
    {
        // Drops both dictionaries, so Get calls before the next BuildDB throw
        // NullReferenceException.
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
