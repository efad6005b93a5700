/*
 * Holds the decoded reply of the score rank request: the event start time, the player's own score
 * and the alliance rows. Decode fills the object in place, and the dialog reads it through the
 * properties. AllRankItemData hands out the live list, not a copy.
 */
using System.Collections.Generic;
using System.Collections;

public class AllianceWarRankData
{
    private long _startTime;
    public long StartTime { get { return _startTime; } }

    private long _score;
    public long Score { get { return _score; } }

    private List<AllianceWarRankItemData> _allRankItem = new List<AllianceWarRankItemData>();
    public List<AllianceWarRankItemData> AllRankItemData { get { return _allRankItem; } }

    public void Decode(object data)
    {
        // The list is cleared first, so a null or non-Hashtable reply leaves no rows, while
        // StartTime and Score keep their earlier values.
        _allRankItem.Clear();
        Hashtable result = data as Hashtable;
        if (result != null)
        {
            DB.DatabaseTools.UpdateData(result, "start_time", ref _startTime);
            DB.DatabaseTools.UpdateData(result, "score", ref _score);

            ArrayList rankList = result["rank"] as ArrayList;
            if (rankList != null)
            {
                // Ranks follow array order starting at one and are counted only for Hashtable
                // entries. For example, [A, 5, B] gives A rank 1 and B rank 2.
                int rank = 1;
                foreach(var item in rankList)
                {
                    Hashtable itemData = item as Hashtable;
                    if (itemData != null)
                    {
                        AllianceWarRankItemData rankItem = new AllianceWarRankItemData();
                        rankItem.Decode(itemData);
                        rankItem.Rank = rank;
                        ++rank;
                        _allRankItem.Add(rankItem);
                    }
                }
            }
        }
    }
}
