/*
 * Decodes a player's world relocation state from Hashtable data. RelocationInfo reads its go-back
 * and punishment end times, then fills a history list by decoding each entry of the "history"
 * ArrayList into a RelocationHistoryInfo. RelocationInfo.Decode clears first, so each call
 * replaces the previous contents rather than appending to them.
 */
using System.Collections.Generic;
using System.Collections;
using System;
namespace DB
{
    public class RelocationHistoryInfo
    {
        public long WorldID;
        public long Level;
        public long Time;       // relocated time
        public long PowerRank;  // power rank in the world when relocated.

        public RelocationHistoryInfo() { }

        /// <summary>
        /// Unlike RelocationInfo.Decode, this does not reset fields, so on a new instance null or
        /// non-table input keeps every field at 0.
        /// </summary>
        public void Decode(System.Object orgData)
        {
            if (orgData == null) return;

            Hashtable properties = orgData as Hashtable;
            if (properties == null) return;

            #region Read Db data
            DatabaseTools.UpdateData(properties, "kingdom_id", ref WorldID);
            DatabaseTools.UpdateData(properties, "level", ref Level);
            DatabaseTools.UpdateData(properties, "leave_time", ref Time);
            DatabaseTools.UpdateData(properties, "power_rank", ref PowerRank);
            #endregion
        }
    }

    public class RelocationInfo
    {
        public long goBackTime;
        public long punishEndTime;
        public List<RelocationHistoryInfo> relocationHistory = new List<RelocationHistoryInfo>();
        

        public RelocationInfo() { }

        public void Decode(System.Object orgData)
        {
            Clear();
            if (orgData == null) return;

            Hashtable properties = orgData as Hashtable;
            if (properties == null) return;

            #region Read Db data
            DatabaseTools.UpdateData(properties, "go_back_time", ref goBackTime);
            DatabaseTools.UpdateData(properties, "punish_end_time", ref punishEndTime);
            // A missing history key or a non-ArrayList value leaves the list empty after Clear.
            if (properties.ContainsKey("history"))
            {
                ArrayList ary = properties["history"] as ArrayList;
                if(ary != null)
                {
                    for(int i=0;i<ary.Count;i++)
                    {
                        RelocationHistoryInfo info = new RelocationHistoryInfo();
                        // Entries that are not tables are still added, with all fields at 0.
                        info.Decode(ary[i]);
                        relocationHistory.Add(info);
                    }
                    // Sorts ascending by WorldID using the difference cast to int; for example,
                    // WorldIDs 5 and 3 give 2, so the entry with 3 comes first. Entries with equal
                    // WorldID keep no guaranteed order, since List.Sort is unstable.
                    relocationHistory.Sort((a, b) => { return (int)(a.WorldID - b.WorldID); });
                }
            }
            #endregion
        }

        public void Clear()
        {
            goBackTime = 0;
            punishEndTime = 0;
            relocationHistory.Clear();
        }
    }
}
