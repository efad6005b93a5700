/*
 * Loads exchange hall sort entries from a Hashtable resource and serves them by string id, by long
 * internal id, or as one list ordered by priority. BuildDB must run before anything else: it has
 * ConfigParse fill both dictionaries, then copies each non-null entry with a non-empty id into the
 * list. The list is only ever appended to, so each call of BuildDB adds its entries again. The Get
 * methods read the dictionaries and return null on a miss.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigExchangeHallSort2
{
	private Dictionary<string, ExchangeHallSort2Info> _datas;
	private Dictionary<long, ExchangeHallSort2Info> _dicByUniqueId;
	List<ExchangeHallSort2Info> _exchangeHallSort2InfoList = new List<ExchangeHallSort2Info>();

	public ConfigExchangeHallSort2()
	{
	}

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<ExchangeHallSort2Info, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        Dictionary<string, ExchangeHallSort2Info>.ValueCollection.Enumerator ano = _datas.Values.GetEnumerator();
        while (ano.MoveNext())
        {
            if (ano.Current == null)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(ano.Current.id))
            {
                _exchangeHallSort2InfoList.Add(ano.Current);
            }
        }

        // Sorts by ascending priority. List.Sort is not stable, so entries with equal priority may
        // come out in any order.
        _exchangeHallSort2InfoList.Sort(delegate (ExchangeHallSort2Info a, ExchangeHallSort2Info b)
        {
            return a.priority.CompareTo(b.priority);
        });
    }

    public ExchangeHallSort2Info Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }
        return null;
    }

    public ExchangeHallSort2Info Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }

    public List<ExchangeHallSort2Info> GetExchangeHallSort2InfoList()
    {
        return _exchangeHallSort2InfoList;
    }
}
