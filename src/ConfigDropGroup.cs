/*
 * Loads the drop group table into two dictionaries, one keyed by long internal id and one by
 * string ID. Both getters use TryGetValue, so an unknown id returns null instead of throwing; they
 * need BuildDB to have run first.
 */
using System.Collections;
using System.Collections.Generic;

// 掉落组
public class DropGroupData
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;                                       // ID			备注
    [Config(Name = "type")]
    public int Type;                                        // type		掉落类型	1	掉落类型（1-必出 2-1选1 3-多选一 4-多选多）
};

public class ConfigDropGroup
{
    private Dictionary<long, DropGroupData> m_DropGroupDataDictByInternalId;
    private Dictionary<string, DropGroupData> m_DropGroupDataDictByUniqueId;


    public void BuildDB(object result)
    {
        ConfigParse parser = new ConfigParse();
        // The string-keyed dictionary is passed first and the internal-id one second, matching the
        // other Parse calls in these files.
        parser.Parse(result as Hashtable, "ID", out m_DropGroupDataDictByUniqueId, out m_DropGroupDataDictByInternalId);
    }

    public DropGroupData GetByInternalId(long internalId)
    {
        DropGroupData itemData;
        this.m_DropGroupDataDictByInternalId.TryGetValue(internalId, out itemData);
        return itemData;
    }

    public DropGroupData GetByUniqueId(string uniqueId)
    {
        DropGroupData itemData;
        this.m_DropGroupDataDictByUniqueId.TryGetValue(uniqueId, out itemData);
        return itemData;
    }
}
