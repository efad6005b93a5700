/*
 * Loads hero config rows from a Hashtable through ConfigParse into a dictionary keyed by the "id"
 * text and a second dictionary looked up by Get(long). It then derives three collections: a list
 * of rows with a non-empty id, lists grouped by heroSuitGroup, and a copy of the list ordered by
 * quality and priority. BuildDB must run before any getter, because both dictionaries stay null
 * until Parse assigns them. SortById ranks heroes by the current player's card and item data, so
 * orders built with it depend on when they were built. The getters hand out the internal lists
 * themselves, so changing a returned list changes this object's state.
 */
using System.Collections.Generic;
using DB;

public class ConfigParliamentHero
{
    private Dictionary<string, ParliamentHeroInfo> _datas;
    private Dictionary<long, ParliamentHeroInfo> _dicByUniqueId;
    private List<ParliamentHeroInfo> _parliamentHeroInfoList = new List<ParliamentHeroInfo>();
    /// <summary>
    /// Every non-null row is grouped here, including rows with an empty id that the main list
    /// skips; entries follow _datas enumeration order.
    /// </summary>
    private Dictionary<int, List<ParliamentHeroInfo>> _parliamentHerosBySuit = new Dictionary<int, List<ParliamentHeroInfo>>();


    /// <summary>
    /// Sorted once in BuildDB and never re-sorted, so unlike GetParliamentHeroInfoList it does not
    /// follow later changes in player state.
    /// </summary>
    private List<ParliamentHeroInfo> _allParliamentHeroInfoOrderByQuality =
       new List<ParliamentHeroInfo>();


    /// <summary>
    /// The lists are only appended to and never cleared, so this is expected to run once per
    /// instance.
    /// </summary>
    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();

        parse.Parse<ParliamentHeroInfo, string>(res as System.Collections.Hashtable, "id", out _datas, out _dicByUniqueId);
        foreach (var data in _datas.Values)
        {
            if (data == null)
                continue;

            if (!string.IsNullOrEmpty(data.id))
                _parliamentHeroInfoList.Add(data);


            // The first row of a suit group creates its list, and later rows of that group are
            // appended to it.
            if (!_parliamentHerosBySuit.ContainsKey(data.heroSuitGroup))
            {
                var list = new List<ParliamentHeroInfo>();
                list.Add(data);
                _parliamentHerosBySuit.Add(data.heroSuitGroup, list);
            }
            else
            {
                _parliamentHerosBySuit[data.heroSuitGroup].Add(data);
            }
        }

        // The player's card and item data is read at this moment, so the stored order reflects
        // state at load time.
        _parliamentHeroInfoList.Sort(SortById);


        _allParliamentHeroInfoOrderByQuality.AddRange(_parliamentHeroInfoList);
        // Higher quality comes first, and lower priority wins within one quality; for example,
        // (quality 5, priority 2) comes before (5, 3), which comes before (4, 1).
        _allParliamentHeroInfoOrderByQuality.Sort(
            (x, y) =>
            {

                if (x.quality != y.quality)
                    return y.quality.CompareTo(x.quality);

                return x.priority.CompareTo(y.priority);

            });
    }

    public List<ParliamentHeroInfo> GetParliamentHeroInfoListOrderByQuality()
    {
        return _allParliamentHeroInfoOrderByQuality;
    }

    /// <summary>
    /// Re-sorted on every call, so the returned shared list reflects the player's current card and
    /// chip state.
    /// </summary>
    public List<ParliamentHeroInfo> GetParliamentHeroInfoList()
    {
        _parliamentHeroInfoList.Sort(
            (ParliamentHeroInfo a, ParliamentHeroInfo b) =>
            {
                return a.internalId.CompareTo(b.internalId);
            });
        _parliamentHeroInfoList.Sort(SortById);
        return _parliamentHeroInfoList;
    }


    /// <summary>
    /// 通过卡片id返回议会英雄数据
    /// </summary>
    public ParliamentHeroInfo GetByChipId(long chipId)
    {
        // This is a linear scan that returns the first match in dictionary enumeration order, or
        // null when no row uses this chip item.
        foreach (var data in _datas.Values)
        {
            if (data.chipItem == chipId)
            {
                return data;
            }
        }

        return null;
    }

    public ParliamentHeroInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }
    public ParliamentHeroInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }

    /// <summary>
    /// Returns the shared group list itself, or null for an unknown group rather than an empty
    /// list.
    /// </summary>
    public List<ParliamentHeroInfo> GetParliamentHerosBySuit(int suitGroupId)
    {
        if (_parliamentHerosBySuit.ContainsKey(suitGroupId))
        {
            return _parliamentHerosBySuit[suitGroupId];
        }

        return null;
    }

    /// <summary>
    /// This is a comparison delegate where a negative result puts heroInfo1 first. The order is a
    /// higher PositionAssigned value first, then owned (LegendId &gt; 0) before unowned. Among
    /// unowned heroes, those with ChipCount at or above their quality's summonChipsReq come first:
    /// 30 chips against a requirement of 20 ranks ahead of 10 against 20. After that comes higher
    /// quality, Level and Star, then higher internalId.
    /// </summary>
    private int SortById(ParliamentHeroInfo heroInfo1, ParliamentHeroInfo heroInfo2)
    {
        LegendCardData hero1 = DBManager.inst.DB_LegendCard.Get(PlayerData.inst.uid, heroInfo1.internalId);
        LegendCardData hero2 = DBManager.inst.DB_LegendCard.Get(PlayerData.inst.uid, heroInfo2.internalId);

        ParliamentHeroQualityInfo hero1Q = ConfigManager.inst.DB_ParliamentHeroQuality.Get(heroInfo1.quality.ToString());
        ParliamentHeroQualityInfo hero2Q = ConfigManager.inst.DB_ParliamentHeroQuality.Get(heroInfo2.quality.ToString());


        // A hero without a card record is compared using a default LegendCardData, so it counts as
        // unassigned and unowned.
        if (hero1 == null)
            hero1 = new LegendCardData();

        if (hero2 == null)
            hero2 = new LegendCardData();

        if (hero2.PositionAssigned.CompareTo(hero1.PositionAssigned) != 0)
        {
            return hero2.PositionAssigned.CompareTo(hero1.PositionAssigned);
        }


        if ((hero2.LegendId > 0).CompareTo(hero1.LegendId > 0) != 0)
        {
            return (hero2.LegendId > 0).CompareTo(hero1.LegendId > 0);
        }

        // The chip check applies only when neither hero is owned and both quality rows exist;
        // otherwise comparison moves straight to quality.
        if (hero1.LegendId <= 0
            && hero2.LegendId <= 0
            && null != hero1Q
            && null != hero2Q
            )
        {
            if ((heroInfo2.ChipCount >= hero2Q.summonChipsReq).CompareTo(heroInfo1.ChipCount >= hero1Q.summonChipsReq) != 0)
            {
                return (heroInfo2.ChipCount >= hero2Q.summonChipsReq).CompareTo(heroInfo1.ChipCount >= hero1Q.summonChipsReq);
            }
        }

        //比较英雄的品阶和星级来排序
        if (null != heroInfo1 && null != heroInfo2)
        {
            //品质
            if (heroInfo2.quality.CompareTo(heroInfo1.quality) != 0)
                return heroInfo2.quality.CompareTo(heroInfo1.quality);

            //等级
            if (hero2.Level.CompareTo(hero1.Level) != 0)
                return hero2.Level.CompareTo(hero1.Level);

            //星级
            if (hero2.Star.CompareTo(hero1.Star) != 0)
                return hero2.Star.CompareTo(hero1.Star);


            // This last tie-break on internalId, descending, keeps the order deterministic for
            // heroes whose other keys are equal.
            return heroInfo2.internalId.CompareTo(heroInfo1.internalId);
        }

        return 1;
    }
}
