/*
 * Parses rank reward rows into AllianceRewardsInfo, keyed by the lowercase "id" column.
 * GetWithRank finds the row whose rank range covers a rank; GetDatas returns one round's rows
 * sorted by rank_min. Clear nulls both dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ConfigAnniversary2RankRewards
{
    Dictionary<string, AllianceRewardsInfo> m_DataByID;
    Dictionary<long, AllianceRewardsInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<AllianceRewardsInfo, string>(result as Hashtable, "id",
            out m_DataByID, out m_DataByInternalID);
    }

    public AllianceRewardsInfo Get(string id)
    {
        AllianceRewardsInfo res = null;
        m_DataByID.TryGetValue(id, out res);
        return res;
    }

    public AllianceRewardsInfo Get(long internalId)
    {
        AllianceRewardsInfo res = null;
        m_DataByInternalID.TryGetValue(internalId, out res);
        return res;
    }

    /// <summary>
    /// rank_min and rank_max are both inclusive, so rank 5 matches a row with 4..10. Round is not
    /// checked, and with overlapping ranges enumeration order picks the row. Null means no range
    /// matched.
    /// </summary>
    public AllianceRewardsInfo GetWithRank(int rank)
    {
        AllianceRewardsInfo res = null;
        var itr = m_DataByID.GetEnumerator();
        while (itr.MoveNext())
        {
            int start = itr.Current.Value.rank_min;
            int end = itr.Current.Value.rank_max;
            if (rank >= start && rank <= end)
            {
                res = itr.Current.Value;
                break;
            }
        }

        return res;
    }

    /// <summary>
    /// Returns a new list on each call; an unknown round gives an empty list.
    /// </summary>
    public List<AllianceRewardsInfo> GetDatas(int round)
    {
        List<AllianceRewardsInfo> res = new List<AllianceRewardsInfo>();
        var itr = m_DataByID.GetEnumerator();
        while (itr.MoveNext())
        {
            if (itr.Current.Value.round == round)
            {
                res.Add(itr.Current.Value);
            }
        }
        res.Sort(Compare);
        return res;
    }

    private int Compare(AllianceRewardsInfo dataL, AllianceRewardsInfo dataR)
    {
        // Ascending by rank_min; rank_min values 1 and 11 give -1, so the row starting at 1 comes
        // first.
        return Math.Sign(dataL.rank_min - dataR.rank_min);
    }

    public void Clear()
    {
        if (m_DataByID != null)
        {
            m_DataByID.Clear();
            m_DataByID = null;
        }
        if(m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
            m_DataByInternalID = null;
        }
    }
}
