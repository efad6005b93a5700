/*
 * Loads hero profiles through ConfigParse, keyed by the "id" member and by internal id. BuildDB
 * also builds a list of the profiles that have a non-empty id, sorted by internal id, for display
 * order. Clear sets both dictionaries to null but leaves that list as it is, so
 * GetHeroProfileInfoList still returns the last build's rows afterward. The Get methods require a
 * built table.
 */
using System;
using System.Collections;
using System.Collections.Generic;


public class ConfigHeroProfile
{
    private Dictionary<string, HeroProfileInfo>  _datas;
    private Dictionary<long, HeroProfileInfo>    _dicByUniqueId;
    /// <summary>
    /// The list is emptied at the start of each build, so building again does not repeat rows.
    /// </summary>
    private List<HeroProfileInfo>                _heroProfileInfoList =	new List<HeroProfileInfo>();

    public void BuildDB(object res)
    {
        var parse = new ConfigParse();
        parse.Parse<HeroProfileInfo, string>(res as Hashtable,
            "id",
            out _datas,
            out _dicByUniqueId);
        
        _heroProfileInfoList.Clear();
        foreach( var item in _datas.Values)
        {
            if (item == null)
            {
                continue;
            }
            // A profile with an empty id stays in both dictionaries but is left out of the list.
            if (string.IsNullOrEmpty(item.id))
            {
                continue;
            }
            _heroProfileInfoList.Add(item);
        }
        
        // Sorts by internalId so the list order does not depend on dictionary enumeration.
        _heroProfileInfoList.Sort(delegate(HeroProfileInfo a, HeroProfileInfo b)
        {
            return a.internalId.CompareTo(b.internalId);
        });
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
            _datas = null;
        }
        if (_dicByUniqueId != null)
        {
            _dicByUniqueId.Clear();
            _dicByUniqueId = null;
        }
    }

	/// <summary>
	/// Returns the shared list itself, so any change a caller makes shows in later calls.
	/// </summary>
	public List<HeroProfileInfo> GetHeroProfileInfoList()
	{
		return _heroProfileInfoList;
	}

    public HeroProfileInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }

    public HeroProfileInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }

    /// <summary>
    /// Does a linear scan and returns the first profile in dictionary order with that image index,
    /// or null.
    /// </summary>
    public HeroProfileInfo GetByImageIndex(int index)
    {
        foreach (var hero in _datas.Values)
        {
            if (index == hero.imageIndex)
            {
                return hero;
            }
        }

        return null;
    }
}
