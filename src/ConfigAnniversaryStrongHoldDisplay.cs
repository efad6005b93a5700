/*
 * Holds the stronghold display config. BuildDB turns the table into two lookups, by the "level"
 * string and by internal id, and each lookup returns an entry with its image string, or null when
 * the key is absent.
 */
using System.Collections;
using System.Collections.Generic;

public class AnniversaryStrongHoldDisplayInfo
{
    public long internalId;

    /// <summary>
    /// The level is kept as a string key, so Get(string) takes the level as text, such as "25".
    /// </summary>
    [Config(Name = "level")]
    public string level;

    [Config(Name = "image")]
    public string image;

}

public class ConfigAnniversaryStrongHoldDisplay
{
    private Dictionary<string, AnniversaryStrongHoldDisplayInfo> m_DataByLevel;
    private Dictionary<long, AnniversaryStrongHoldDisplayInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<AnniversaryStrongHoldDisplayInfo, string>(result as Hashtable, "level", out m_DataByLevel, out m_DataByInternalID);
    }

    public AnniversaryStrongHoldDisplayInfo Get(string id)
    {
        AnniversaryStrongHoldDisplayInfo info = null;
        m_DataByLevel.TryGetValue(id, out info);
        return info;
    }

    public AnniversaryStrongHoldDisplayInfo Get(long internalId)
    {
        AnniversaryStrongHoldDisplayInfo info = null;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }

    /// <summary>
    /// Drops both lookups; BuildDB must run again before Get is used.
    /// </summary>
    public void Clear()
    {
        if (m_DataByLevel != null)
        {
            m_DataByLevel.Clear();
            m_DataByLevel = null;
        }

        if (m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
            m_DataByInternalID = null;
        }
    }
}
