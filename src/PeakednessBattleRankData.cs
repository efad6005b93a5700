/*
 * Collects pages of kingdom rank rows. Decode with page 1 clears the list and later pages append
 * to it. The count and limit values from the response drive HaveMore.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class PeakednessBattleRankData
{
    public long Count;
    public long CountPerPage;
    public int CurrentPage;
    public List<PeakednessBattleKingdomData> AllKingdomData = new List<PeakednessBattleKingdomData>();

    public bool HaveMore
    {
        get
        {
            // With a limit of 20, page 2 and a count of 45, 40 < 45, so more rows remain. A limit
            // of 0 makes this true whenever count is positive.
            return CountPerPage * CurrentPage < Count;
        }
    }

    public void Decode(object data, int pageIndex = 1)
    {
        CurrentPage = pageIndex;
        if (pageIndex == 1)
            AllKingdomData.Clear();
        var hash = data as System.Collections.Hashtable;
        if (hash != null)
        {
            if (hash.ContainsKey("ranks"))
            {
                var ranks = hash["ranks"] as System.Collections.ArrayList;
                if (ranks != null)
                {
                    for (int index=0; index<ranks.Count; ++index)
                    {
                        var item = ranks[index] as System.Collections.Hashtable;
                        if (item != null)
                        {
                            PeakednessBattleKingdomData battleData = new PeakednessBattleKingdomData();
                            battleData.Decode(item);
                            AllKingdomData.Add(battleData);
                        }
                    }
                }
            }

            // Count and CountPerPage are read on every page, after the rows, from the same
            // response.
            DatabaseTools.UpdateData(hash, "count", ref Count);
            DatabaseTools.UpdateData(hash, "limit", ref CountPerPage);
        }
    }
}
