/*
 * Parses a group listing response into totalGroupCount, taken from group_limit, and the alliances
 * in the group, then looks alliances up by world and alliance id. Each alliances entry is parsed
 * by PeakednessBattleGroupAllianceData. Entries whose alliance name comes out null or empty are
 * left out of the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DB;

public class PeakednessBattleGroupData
{
    public long totalGroupCount;
    public List<PeakednessBattleGroupAllianceData> allianceDataList;

    public PeakednessBattleGroupData(object data)
    {
        allianceDataList = new List<PeakednessBattleGroupAllianceData>();
        var hash = data as System.Collections.Hashtable;
        if (hash != null)
        {
            DatabaseTools.UpdateData(hash, "group_limit", ref totalGroupCount);
            if (hash.ContainsKey("alliances"))
            {
                var allianceDatas = hash["alliances"] as System.Collections.ArrayList;
                if (allianceDatas != null)
                {
                    for (var i = 0; i < allianceDatas.Count; i++)
                    {
                        PeakednessBattleGroupAllianceData battleAllianceData = new PeakednessBattleGroupAllianceData(allianceDatas[i]);
                        // This also drops entries that are not Hashtables, because those leave
                        // allianceName at its default null.
                        if (!String.IsNullOrEmpty(battleAllianceData.allianceName))
                        {
                            allianceDataList.Add(battleAllianceData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first entry matching both worldId and allianceId, or null
    /// when none does.
    /// </summary>
    public PeakednessBattleGroupAllianceData FindGroupAllianceData(long worldId, long allianceId)
    {
        if (allianceDataList != null)
        {
            for (int index = 0; index < allianceDataList.Count; ++index)
            {
                if (allianceDataList[index].worldId == worldId && allianceDataList[index].allianceId == allianceId)
                {
                    return allianceDataList[index];
                }
            }
        }
        return null;
    }
}
