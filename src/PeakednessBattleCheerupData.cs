/*
 * Parses a server Hashtable into the alliances open for cheering up and the current phase string.
 * Each entry of support_alliance_list goes to the PeakednessBattleGroupAllianceData constructor,
 * which reads its own fields. If the input is not a Hashtable, the list stays empty and
 * currentPhase keeps its default null.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class PeakednessBattleCheerupData
{
    public List<PeakednessBattleGroupAllianceData> allianceDataList;
    public string currentPhase;

    public PeakednessBattleCheerupData(object data)
    {
        // The list is created before the type check, so callers can iterate it even when nothing
        // was parsed.
        allianceDataList = new List<PeakednessBattleGroupAllianceData>();
        var hash = data as System.Collections.Hashtable;
        if (hash != null)
        {
            if (hash.ContainsKey("support_alliance_list"))
            {
                var allianceDatas = hash["support_alliance_list"] as System.Collections.ArrayList;
                if (allianceDatas != null)
                {
                    for (var i = 0; i < allianceDatas.Count; i++)
                    {
                        PeakednessBattleGroupAllianceData battleAllianceData = new PeakednessBattleGroupAllianceData(allianceDatas[i]);
                        allianceDataList.Add(battleAllianceData);
                    }
                }
            }

            if (hash != null)
            {
                DatabaseTools.UpdateData(hash, "current_phase", ref currentPhase);
            }
        }
    }
}
