/*
 * Parses talent rows and places each one into a three-dimensional array indexed by tree, tier and
 * row. Each dimension is one larger than the highest value of that coordinate found in the table.
 * Lookups work by grid position, by long key, by string id, or by collecting a whole tree. Clear
 * resets the counts to zero so that the next BuildDB measures the grid again from scratch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TalentTreeInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;//天赋树上每个天赋的 ID

    [ConfigAttribute(Name = "tree")]
    public int tree;//树

    [ConfigAttribute(Name = "tier")]
    public int tier;//层

    [ConfigAttribute(Name = "row")]
    public int row;//行

    /// <summary>
    /// Builds a multi-line text of the fields. internalId appears under the label "id" and the
    /// config ID under the label "ID".
    /// </summary>
    public string ShowInfo()
    {
        string str = string.Empty;
        str += "id : " + internalId + "\n";
        str += "ID : " + ID + "\n";
        str += "tree : " + tree + "\n";
        str += "tier : " + tier + "\n";
        str += "row : " + row + "\n";
        return str;
    }
}

public class ConfigTalentTree
{
    Dictionary<string, TalentTreeInfo> datas;
    Dictionary<long, TalentTreeInfo> dicByUniqueId;
    TalentTreeInfo[,,] _talentTrees = null;

    ConfigParse parse = new ConfigParse();

    public TalentTreeInfo[,,] talentTrees
    {
        get
        {
            return _talentTrees;
        }
    }

    public int treeCount
    {
        get;
        private set;
    }

    public int tierCount
    {
        get;
        private set;
    }

    public int rowCount
    {
        get;
        private set;
    }

    public void BuildDB(object res)
    {
        parse.Parse<TalentTreeInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

        // Finds the highest tree, tier and row values. The counts start from their current values,
        // which are zero on a new instance or after Clear.
        foreach (var info in datas.Values)
        {
            if (info.tree > treeCount)
                treeCount = info.tree;

            if (info.tier > tierCount)
                tierCount = info.tier;

            if (info.row > rowCount)
                rowCount = info.row;
        }

        // Turns the highest index into an array length. For example, tiers 0 to 4 give a maximum
        // of 4, so tierCount is 5.
        treeCount++;
        tierCount++;
        rowCount++;

        // Positions with no entry stay null. When two rows share the same coordinates, the one
        // enumerated later fills the cell. Every coordinate must be zero or more to fit the array.
        _talentTrees = new TalentTreeInfo[treeCount, tierCount, rowCount];
        foreach (var info in datas.Values)
        {
            _talentTrees[info.tree, info.tier, info.row] = info;
        }
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
        _talentTrees = null;
        treeCount = 0;
        tierCount = 0;
        rowCount = 0;
    }

    /// <summary>
    /// Any index outside 0 to count-1 returns null instead of throwing.
    /// </summary>
    public TalentTreeInfo GetTalentTreeInfoByPosition(int treeIndex, int tierIndex, int rowIndex)
    {
        if (treeIndex < 0 || treeIndex >= treeCount || tierIndex < 0 || tierIndex >= tierCount || rowIndex < 0 || rowIndex >= rowCount)
        {
            return null;
        }
        return _talentTrees[treeIndex, tierIndex, rowIndex];
    }

    public TalentTreeInfo GetTalentTreeInfo(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public TalentTreeInfo GetTalentTreeInfo(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    /// <summary>
    /// Returns null when treeIndex is at or above treeCount. Otherwise it returns the non-null
    /// cells, tier by tier and then row by row within each tier.
    /// </summary>
    public List<TalentTreeInfo> GetTalentsByTreeIndex(int treeIndex)
    {
        List<TalentTreeInfo> talentings = null;
        if (treeIndex < treeCount)
        {
            talentings = new List<TalentTreeInfo>();
            for (int index1 = 0; index1 < tierCount; index1++)
            {
                for (int index2 = 0; index2 < rowCount; index2++)
                {
                    var v = _talentTrees[treeIndex, index1, index2];
                    if (v != null)
                    {
                        talentings.Add(v);
                    }
                }
            }
        }
        return talentings;
    }
};
