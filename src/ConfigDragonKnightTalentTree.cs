/*
 * Loads the talent tree layout table and places each node in a three-dimensional grid indexed by
 * tree, tier and row. BuildDB scans all rows for the largest value of each index, makes the grid
 * one larger in each dimension, and drops every node into its cell; empty cells stay null.
 * Position and per-tree queries read the grid, while id lookups use the parsed dictionaries. Clear
 * resets the grid and the three counts to zero, which BuildDB depends on because it only raises
 * them.
 */
using System.Collections;
using System.Collections.Generic;

public class DragonKnightTalentTreeInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;                   // ID		当前阶级天赋ID		id 规则 ：技能系_阶级_父级
    [Config(Name = "tree")]
    public int tree;                    // tree		天赋树索引	-	技能系设定
    [Config(Name = "tier")]
    public int tier;                    // tier		阶层索引	-	阶层位置设定
    [Config(Name = "row")]
    public int row;                     // row		父级索引	-	从左到右递增数量表示父级同阶数量

    /// <summary>
    /// Builds a multi-line text dump of the node's fields, one "name : value" line each.
    /// </summary>
    public string ShowInfo()
    {
        string info = string.Empty;
        info += "id : " + this.internalId + "\n";
        info += "ID : " + this.ID + "\n";
        info += "tree : " + tree + "\n";
        info += "tier : " + tier + "\n";
        info += "row : " + row + "\n";
        return info;
    }
}

public class ConfigDragonKnightTalentTree
{
    private Dictionary<string, DragonKnightTalentTreeInfo> datas;
    private Dictionary<long, DragonKnightTalentTreeInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();
    /// <summary>
    /// 龙骑士天赋系信息
    /// </summary>
    private DragonKnightTalentTreeInfo[,,] _talentTrees;
    /// <summary>
    /// 龙骑士天赋系信息
    /// </summary>
    public DragonKnightTalentTreeInfo[,,] talentTrees
    {
        get
        {
            return _talentTrees;
        }
    }

    /// <summary>
    /// 树根数目
    /// </summary>
    public int treeCount
    {
        get;
        private set;
    }
    /// <summary>
    /// 每列阶级数目
    /// </summary>
    public int tierCount
    {
        get;
        private set;
    }
    /// <summary>
    /// 每阶级父级数目
    /// </summary>
    public int rowCount
    {
        get;
        private set;
    }

    public void BuildDB(object res)
    {
        parse.Parse<DragonKnightTalentTreeInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

        // The counts start from their current values, so they are only correct when they are zero
        // on entry, as after Clear or on a new instance.
        foreach (var current in datas.Values)
        {
            if (current.tree > this.treeCount)
            {
                this.treeCount = current.tree;
            }
            if (current.tier > this.tierCount)
            {
                this.tierCount = current.tier;
            }
            if (current.row > this.rowCount)
            {
                this.rowCount = current.row;
            }
        }

        // Turns the highest index into a size: rows with tiers 0 to 4 give a tierCount of 5.
        treeCount++;
        tierCount++;
        rowCount++;

        this._talentTrees = new DragonKnightTalentTreeInfo[this.treeCount, this.tierCount, this.rowCount];

        foreach (var current in datas.Values)
        {
            // A second node at the same tree, tier and row replaces the first.
            this._talentTrees[current.tree, current.tier, current.row] = current;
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
        this.treeCount = 0;
        this.tierCount = 0;
        this.rowCount = 0;
    }
    
    public DragonKnightTalentTreeInfo GetTalentTreeInfoByPosition(int treeIndex, int tierIndex, int rowIndex)
    {
        // Checks every index against the grid size and returns null instead of throwing for
        // out-of-range positions; empty cells also yield null.
        if (treeIndex >= 0 && treeIndex < this.treeCount && tierIndex >= 0 && tierIndex < this.tierCount 
            && rowIndex >= 0 && rowIndex < this.rowCount)
        {
            return this._talentTrees[treeIndex, tierIndex, rowIndex];
        }
        return null;
    }

    public DragonKnightTalentTreeInfo GetTalentTreeInfo(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }

        return null;
    }

    public DragonKnightTalentTreeInfo GetTalentTreeInfo(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }

        return null;
    }

    /// <summary>
    /// 通过指定索引得到一个系别的天赋树
    /// </summary>
    /// <param name="treeIndex"></param>
    /// <returns></returns>
    public List<DragonKnightTalentTreeInfo> GetTalentsByTreeIndex(int treeIndex)
    {
        // Returns null when treeIndex is at or past treeCount; otherwise returns the non-empty
        // cells of that tree, ordered by tier and then by row.
        List<DragonKnightTalentTreeInfo> list = null;
        if (treeIndex < this.treeCount)
        {
            list = new List<DragonKnightTalentTreeInfo>();
            for (int tier = 0; tier < this.tierCount; ++tier)
            {
                for (int row = 0; row < this.rowCount; ++row)
                {
                    if (this._talentTrees[treeIndex, tier, row] != null)
                    {
                        list.Add(this._talentTrees[treeIndex, tier, row]);
                    }
                }
            }
        }
        return list;
    }
}
