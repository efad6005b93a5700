/*
 * Loads gem handbook entries from a parsed config Hashtable into two lookups, one keyed by the
 * "id" column and one by internal id, and answers lookups from them. BuildDB must run before
 * either Get. After Clear both dictionaries are null, so Get throws until BuildDB runs again.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigEquipmentGemHandbook
{
    private Dictionary<string, EquipmentGemHandbookInfo> m_DataByID;
    private Dictionary<long, EquipmentGemHandbookInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<EquipmentGemHandbookInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public EquipmentGemHandbookInfo Get(string id)
    {
        EquipmentGemHandbookInfo info;
        // A missing key leaves info at its default, so the caller gets null rather than an
        // exception.
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public EquipmentGemHandbookInfo Get(long internalId)
    {
        EquipmentGemHandbookInfo info;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }

    public void Clear()
    {
        if (m_DataByID != null)
        {
            m_DataByID.Clear();
            m_DataByID = null;
        }
        if (m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
            m_DataByInternalID = null;
        }
    }
}
