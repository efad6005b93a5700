/*
 * Loads kingdom buffs into dictionaries by string id and by internal id, and collects every
 * non-null row with a non-empty id into _kingdomBuffInfoList. Both Get overloads read the
 * dictionaries directly, so BuildDB must run first.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigKingdomBuff
{
    private Dictionary<string, KingdomBuffInfo> _datas;
    private Dictionary<long, KingdomBuffInfo> _dicByUniqueId;
    /// <summary>
    /// Created once with the object and only appended to, so each repeated BuildDB call adds the
    /// rows again.
    /// </summary>
    private List<KingdomBuffInfo> _kingdomBuffInfoList = new List<KingdomBuffInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<KingdomBuffInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);
        var enumerator = _datas.Values.GetEnumerator();
        while (enumerator.MoveNext())
        {
            // Skips null values and rows whose id is null or empty; those rows stay reachable
            // through the dictionaries.
            if (enumerator.Current == null)
                continue;
            if (string.IsNullOrEmpty(enumerator.Current.id))
                continue;
            _kingdomBuffInfoList.Add(enumerator.Current);
        }
    }


    /// <summary>
    /// Get the KingdomBuffInfo item by using internalId as key.
    /// </summary>
    public KingdomBuffInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }

    /// <summary>
    /// Get the KingdomBuffInfo item by using id( string type) as the key
    /// </summary>
    public KingdomBuffInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }
}
