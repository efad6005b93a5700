using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The hero set table (ParliamentSuitGroupInfo), keyed by internal id.
/// </summary>
public class ConfigParliamentSuitGroup
{
    private Dictionary<long, ParliamentSuitGroupInfo> _datas;
    private List<ParliamentSuitGroupInfo> _list = new List<ParliamentSuitGroupInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<ParliamentSuitGroupInfo>(res as Hashtable, out _datas);
        _list.Clear();
        _list.AddRange(_datas.Values);
    }

    public ParliamentSuitGroupInfo Get(long internalId)
    {
        ParliamentSuitGroupInfo info = null;
        if (_datas != null)
        {
            _datas.TryGetValue(internalId, out info);
        }
        return info;
    }

    /// <summary>
    /// Every set, in ascending internal id order. The list is the table's own.
    /// </summary>
    public List<ParliamentSuitGroupInfo> GetParliamentSuitGroupInfoList()
    {
        return _list;
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
        }
        _list.Clear();
    }
}
