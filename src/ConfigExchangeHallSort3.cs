/*
 * Defines the row type for third-level exchange hall sorts and a store that loads those rows from
 * a Hashtable resource. The store indexes rows by string id and by long internal id and also keeps
 * a list ordered by priority. BuildDB has ConfigParse fill both dictionaries, then lists each
 * non-null row with a non-empty id and sorts the list ascending by priority. The Get methods and
 * the list getter must run after BuildDB, because until then the dictionaries are null.
 */
using System.Collections;
using System.Collections.Generic;

public class ExchangeHallSort3Info
{
    public long internalId;
    [Config(Name = "id")]
    public string id;
    [Config(Name = "priority")]
    public int priority;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "parent_id")]
    public long parentSortId;
    [Config(Name = "icon")]
    public string icon;

    public string Name
    {
        get
        {
            // Each read passes the raw name through Utils.XLAT again; the result is not cached.
            return Utils.XLAT(name);
        }
    }

    public string SpriteName
    {
        get
        {
            return icon;
        }
    }

}

public class ConfigExchangeHallSort3
{
	private Dictionary<string, ExchangeHallSort3Info> _datas;
	private Dictionary<long, ExchangeHallSort3Info> _dicByUniqueId;
	List<ExchangeHallSort3Info> _exchangeHallSort3InfoList = new List<ExchangeHallSort3Info>();

	public ConfigExchangeHallSort3()
	{
	}

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<ExchangeHallSort3Info, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        Dictionary<string, ExchangeHallSort3Info>.ValueCollection.Enumerator ano = _datas.Values.GetEnumerator();
        while (ano.MoveNext())
        {
            if (ano.Current == null)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(ano.Current.id))
            {
                _exchangeHallSort3InfoList.Add(ano.Current);
            }
        }

        _exchangeHallSort3InfoList.Sort(delegate (ExchangeHallSort3Info a, ExchangeHallSort3Info b)
        {
            return a.priority.CompareTo(b.priority);
        });
    }

    public ExchangeHallSort3Info Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }
        return null;
    }

    public ExchangeHallSort3Info Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }

    /// <summary>
    /// Returns the shared list itself, so a caller that reorders or edits it changes what every
    /// later caller sees.
    /// </summary>
    public List<ExchangeHallSort3Info> GetExchangeHallSort3InfoList()
    {
        return _exchangeHallSort3InfoList;
    }
}
