/*
 * Indexes fake price rows, each carrying price, cny and krw amounts, by string id and by internal
 * id. Both Get overloads return null for a missing key and need BuildDB first. Clear nulls the
 * indexes.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigIAPFakePriceInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "price")]
    public double price;

    [Config(Name = "cny")]
    public double cny;

    [Config(Name = "krw")]
    public double krw;
}

public class ConfigIAP_FakePrice
{
    private Dictionary<string, ConfigIAPFakePriceInfo> m_DataByID; //数据字段  
    private Dictionary<long, ConfigIAPFakePriceInfo> m_DataByInternalID;

    /// <summary>
    /// The result must be a Hashtable, because the as cast passes any other type to Parse as null.
    /// </summary>
    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<ConfigIAPFakePriceInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public ConfigIAPFakePriceInfo Get(string id)
    {
        ConfigIAPFakePriceInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public ConfigIAPFakePriceInfo Get(long internalId)
    {
        ConfigIAPFakePriceInfo info;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }

    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
