/*
 * Loads parliament positions, each with an unlock level, name, image and priority. BuildDB parses
 * rows into maps keyed by id string and by internal id. It then collects rows with a non-empty id
 * into a list sorted by priority. GetParliamentInfoList returns that list, and the Get overloads
 * read the maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ParliamentInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string id;

    [Config(Name = "unlock_level")]
    public int unlockLevel;

    [Config(Name="name")]
    public string name;

    [Config(Name="priority")]
    public int priority;

    [Config(Name="image")]
    public string image;

    [Config(Name = "position_type")]
    public int positionType;





    public string Name
    {
        get
        {
            return Utils.XLAT(name);
        }
    }

    public string ImagePath
    {
        get
        {
            return string.Format("Texture/HeroCard/{0}", image);
        }
    }

    //position
    public int GetPosition()
    {
        // The id is read as the position number, so "3" gives 3 and a non-numeric id gives 0.
        int pos = 0;
        int.TryParse(id, out pos);
        return pos;
    }

}

public class ConfigParliament
{
    Dictionary<string, ParliamentInfo> _datas;
    Dictionary<long, ParliamentInfo> _dicByUniqueId;

    List<ParliamentInfo> _parliamentInfoList = new List<ParliamentInfo>();


    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<ParliamentInfo, string>(res as Hashtable, CONFIG_NAME.id, out _datas, out _dicByUniqueId);

        var etor = _datas.Values.GetEnumerator();
        while (etor.MoveNext())
        {
            if (etor.Current == null)
                continue;
            if (string.IsNullOrEmpty(etor.Current.id))
                continue;
            _parliamentInfoList.Add(etor.Current);
        }

        // Sorts by ascending priority, so lower values come first. List.Sort is unstable, so rows
        // with equal priority have no fixed order.
        _parliamentInfoList.Sort((ParliamentInfo a, ParliamentInfo b) =>
        {
            return a.priority.CompareTo(b.priority);
        }
        );
    }

    /// <summary>
    /// need don't change it 
    /// </summary>
    /// <returns></returns>
    public List<ParliamentInfo> GetParliamentInfoList()
    {
        // This is the sorted list itself, shared with every caller.
        return _parliamentInfoList;
    }

    public ParliamentInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }

    public ParliamentInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }
}
