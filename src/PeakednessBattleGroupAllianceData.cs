/*
 * Holds one alliance's state in the peakedness battle event, parsed from a server Hashtable, and
 * derives display values from it. The constructor copies scalar fields with
 * DatabaseTools.UpdateData and keeps the raw battle_result table and history_ranks list. It also
 * expands history ranks and event logs into typed lists. Later queries read only this stored
 * state. GetBattleResultType looks up a phase's result code in battleResult and falls back to
 * earlier rounds in the order of the activity's AllRoundType. GetGroupIdByPhase prefers the
 * current group over the history list. AllianceBuildingLocation parses the colon-separated
 * location string on demand and caches it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DB;

/// <summary>
/// One entry of an alliance's history_ranks list: the rank it reached in a phase and the group it
/// was in for that phase.
/// </summary>
public class PeakednessBattleAllianceHistoryRankData
{
    public long groupId;
    public string phase;
    public long rank;
}

public class PeakednessBattleGroupAllianceData
{    
    public long worldId;
    public long score;
    public long cheerupCount;
    public long cheerupMemberCount;
    public long alliancePower;
    public long allianceMemberCount;
    public long allianceTotalMemberCount;
    public long allianceSymbolCode;
    public long allianceId;
    public long rank;
    /// <summary>
    /// Raw is_bet_before value, read through IsCheerupBefore, which treats any positive value as
    /// true.
    /// </summary>
    public long isCheerupBefore;
    /// <summary>
    /// Group id from the top-level group_id key; when it is positive, GetGroupIdByPhase returns it
    /// for every phase.
    /// </summary>
    public long currentGroup;
    public long currentOreAmount;

    public string allianceLeaderName;
    public string allianceName;
    public string allianceTag;
    public string allianceLanguage;
    public string kingName;
    public long worldPortrait;
    public string worldFlag;

    /// <summary>
    /// Raw history_ranks list as received, kept alongside the typed historyRankList built from it.
    /// </summary>
    public System.Collections.ArrayList historyRank;
    /// <summary>
    /// Raw battle_result table keyed by phase string; GetBattleResultType treats a value of 0 as a
    /// lost phase.
    /// </summary>
    public Hashtable battleResult;
    /// <summary>
    /// One parsed entry of event_logs, filled from the opp_alliance_id, opp_alliance_name, ore,
    /// left_ore, event and event_time keys.
    /// </summary>
    public class EventLogsData {
        public long oppAllianceId;
        public string oppAllianceName;
        public long oreAmount;
        public long oreLeftAmount;
        public long eventTime;
        public string eventType;
    }
    /// <summary>
    /// Stays null unless event_logs holds an ArrayList, so readers must check for null.
    /// </summary>
    public List<EventLogsData> eventLogsDataList;
    /// <summary>
    /// Location string in k:x:y form, parsed by AllianceBuildingLocation.
    /// </summary>
    public string allianceBuildingLocation;
    public List<PeakednessBattleAllianceHistoryRankData> historyRankList;
    /// <summary>
    /// Cache for AllianceBuildingLocation; a K above zero marks it as already parsed.
    /// </summary>
    Coordinate _allianceBuildingLocation;
    
    public PeakednessBattleGroupAllianceData(object data)
    {
        var allianceData = data as System.Collections.Hashtable;
        if (allianceData != null)
        {
            DatabaseTools.UpdateData(allianceData, "world_id", ref worldId);
            DatabaseTools.UpdateData(allianceData, "score", ref score);
            DatabaseTools.UpdateData(allianceData, "bet_number", ref cheerupCount);
            DatabaseTools.UpdateData(allianceData, "bet_member_number", ref cheerupMemberCount);
            DatabaseTools.UpdateData(allianceData, "is_bet_before", ref isCheerupBefore);
            DatabaseTools.UpdateData(allianceData, "power", ref alliancePower);
            DatabaseTools.UpdateData(allianceData, "member_count", ref allianceMemberCount);
            DatabaseTools.UpdateData(allianceData, "total_member_count", ref allianceTotalMemberCount);
            DatabaseTools.UpdateData(allianceData, "symbol_code", ref allianceSymbolCode);
            DatabaseTools.UpdateData(allianceData, "alliance_id", ref allianceId);
            DatabaseTools.UpdateData(allianceData, "rank", ref rank);
            DatabaseTools.UpdateData(allianceData, "alliance_leader_name", ref allianceLeaderName);
            DatabaseTools.UpdateData(allianceData, "alliance_name", ref allianceName);
            DatabaseTools.UpdateData(allianceData, "alliance_tag", ref allianceTag);
            DatabaseTools.UpdateData(allianceData, "alliance_language", ref allianceLanguage);
            DatabaseTools.UpdateData(allianceData, "king_name", ref kingName);
            DatabaseTools.UpdateData(allianceData, "world_portrait", ref worldPortrait);
            DatabaseTools.UpdateData(allianceData, "world_flag", ref worldFlag);

            // If the value is not a Hashtable, the as-cast leaves battleResult null, and
            // GetBattleResultType then returns -1.
            if(allianceData.ContainsKey("battle_result") && allianceData["battle_result"] != null)
            {
                battleResult = allianceData["battle_result"] as System.Collections.Hashtable;
            }
            if (allianceData.ContainsKey("history_ranks") && allianceData["history_ranks"] != null)
            {
                historyRank = allianceData["history_ranks"] as System.Collections.ArrayList;
                
                // Created whenever history_ranks is non-null, even if it is not an ArrayList, so
                // the list can be empty rather than null. Entries that are not Hashtables are
                // skipped.
                historyRankList = new List<PeakednessBattleAllianceHistoryRankData>();
                if (historyRank != null)
                {
                    for (int i = 0; i < historyRank.Count; i++)
                    {
                        var item = historyRank[i] as System.Collections.Hashtable;
                        if (item != null)
                        {
                            long iRank = 0;
                            // Starts at 1, the same fallback GetGroupIdByPhase returns when
                            // nothing matches.
                            long iGroupId = 1;
                            string iPhase = string.Empty;
                            DatabaseTools.UpdateData(item, "rank", ref iRank);
                            DatabaseTools.UpdateData(item, "group_id", ref iGroupId);
                            DatabaseTools.UpdateData(item, "phase", ref iPhase);
                            PeakednessBattleAllianceHistoryRankData iData = new PeakednessBattleAllianceHistoryRankData();
                            iData.rank = iRank;
                            iData.groupId = iGroupId;
                            iData.phase = iPhase;
                            historyRankList.Add(iData);
                        }
                    }
                }
            }
            
            if(allianceData.ContainsKey("event_logs") && allianceData["event_logs"] != null)
            {
                var eventsData = allianceData["event_logs"] as System.Collections.ArrayList;
                
                if (eventsData != null)
                {
                    // Created only when event_logs is an ArrayList; entries that are not
                    // Hashtables are skipped.
                    eventLogsDataList = new List<EventLogsData>();
                    for (int i = 0; i < eventsData.Count; i++)
                    {
                        var edata = eventsData[i] as System.Collections.Hashtable;
                        if (edata != null)
                        {
                            long opp_alliance_id = 0;
                            string opp_alliance_name = string.Empty;
                            long ore_amount = 0;
                            long ore_left = 0;
                            long event_time = 0;
                            string event_type = string.Empty;
                            DatabaseTools.UpdateData(edata, "opp_alliance_id", ref opp_alliance_id);
                            DatabaseTools.UpdateData(edata, "opp_alliance_name", ref opp_alliance_name);
                            DatabaseTools.UpdateData(edata, "ore", ref ore_amount);
                            DatabaseTools.UpdateData(edata, "left_ore", ref ore_left);
                            DatabaseTools.UpdateData(edata, "event", ref event_type);
                            DatabaseTools.UpdateData(edata, "event_time", ref event_time);
                            EventLogsData evdata = new EventLogsData();
                            evdata.oppAllianceId = opp_alliance_id;
                            evdata.oppAllianceName = opp_alliance_name;
                            evdata.oreAmount = ore_amount;
                            evdata.oreLeftAmount = ore_left;
                            evdata.eventType = event_type;
                            evdata.eventTime = event_time;
                            eventLogsDataList.Add(evdata);
                        }
                    }
                }
            }
            
            DatabaseTools.UpdateData(allianceData, "event_location", ref allianceBuildingLocation);
            DatabaseTools.UpdateData(allianceData, "group_id", ref currentGroup);
            // This ore key is read from the alliance table itself, apart from the per-event ore
            // values above.
            DatabaseTools.UpdateData(allianceData, "ore", ref currentOreAmount);
        }
    }

    public Coordinate AllianceBuildingLocation
    {
        get
        {
            // Return the cached value once a positive K has been parsed.
            if (_allianceBuildingLocation.K > 0)
                return _allianceBuildingLocation;

            if (!string.IsNullOrEmpty(allianceBuildingLocation))
            {
                string[] aryLocation = allianceBuildingLocation.Split(':');
                // Input without exactly three parts, such as "12:300", leaves the cache untouched,
                // so parsing is tried again on the next read.
                if (aryLocation != null && aryLocation.Length == 3)
                {
                    long k = 0;
                    long x = 0;
                    long y = 0;
                    // A part that fails to parse stays 0: "5:120:abc" gives K=5, X=120, Y=0. A
                    // parsed K of 0 is not treated as cached, so the string is parsed again on
                    // each read.
                    long.TryParse(aryLocation[0], out k);
                    long.TryParse(aryLocation[1], out x);
                    long.TryParse(aryLocation[2], out y);
                    _allianceBuildingLocation.K = k;
                    _allianceBuildingLocation.X = x;
                    _allianceBuildingLocation.Y = y;
                }
            }
            
            return _allianceBuildingLocation;
        }
    }

    public bool IsBattleFinished
    {
        get
        {
            // A positive rank is read as the battle having finished for this alliance.
            return rank > 0;
        }
    }

    public bool IsCheerupBefore
    {
        get
        {
            return isCheerupBefore > 0;
        }
    }

    public string AllianceNameWithTag
    {
        get
        {
            return string.Format("({0}){1}", allianceTag, allianceName);
        }
    }

    public string WorldPortraitPath
    {
        get
        {
            // A portrait of 0 or less falls back to texture 1, while 3 gives
            // Texture/WorldMap/worldmap_stronghold_3.
            return "Texture/WorldMap/worldmap_stronghold_" + (worldPortrait > 0 ? worldPortrait.ToString() : "1");
        }
    }

    public string WorldFlagName
    {
        get
        {
            return "icon_flag_" + worldFlag;
        }
    }

    public string AllianceLanguage
    {
        get
        {
            return Language.Instance.GetLanguageName(allianceLanguage);
        }
    }

    /// <summary>
    /// Returns the stored result for phase, or -1 when battleResult is null or gives nothing
    /// usable. battleLostPhase is cleared on every call. When phase has no entry, it walks
    /// backwards through the rounds before phase's round. At the latest earlier round stored as 0
    /// it returns 0 and writes that round's phase string to battleLostPhase.
    /// </summary>
    public int GetBattleResultType(string phase, ref string battleLostPhase)
    {
        long result = -1;
        battleLostPhase = string.Empty;
        if (battleResult != null)
        {
            if (battleResult.ContainsKey(phase))
            {
                DatabaseTools.UpdateData(battleResult, phase, ref result);
            }
            else
            {
                RoundType[] roundTypes = ActivityManager.Intance.PeakednessBattle.AllRoundType;
                RoundType type = PeakednessBattlePayload.Instance.GetRoundTypeByPhase(phase);
                // The loop leaves indexOf at the matching round's position, or at the last index
                // if no round matches.
                int indexOf = 0;
                for (int p=0; p<roundTypes.Length; ++p)
                {
                    indexOf = p;
                    if (type == roundTypes[p])
                        break;
                }
                // Search starts one round earlier. With four rounds and the phase at index 2, it
                // checks indices 1 and then 0. A phase at index 0, or an empty round array, gives
                // -1, and the backward loop does not run.
                indexOf--;
                for (int i = indexOf; i >= 0; --i)
                {
                    string strPhase = PeakednessBattlePayload.Instance.GetPhaseByRoundType(roundTypes[i]);
                    long iRet = -1;
                    if (battleResult.ContainsKey(strPhase))
                    {
                        DatabaseTools.UpdateData(battleResult, strPhase, ref iRet);
                        // Only a stored 0 ends the search. Any other value is ignored, and the
                        // result stays -1 if no earlier loss is found.
                        if (iRet == 0)
                        {
                            result = 0;
                            battleLostPhase = strPhase;
                            break;
                        }
                    }
                }
            }
        }
        return (int)result;
    }

    /// <summary>
    /// Returns currentGroup when positive, otherwise the group id of the first history entry whose
    /// phase equals phase, otherwise 1.
    /// </summary>
    public long GetGroupIdByPhase(string phase)
    {        
        if (currentGroup > 0)
            return currentGroup;
        if(historyRankList != null)
        {
            for (int i = 0; i < historyRankList.Count; i++)
            {
                if (historyRankList[i].phase == phase)
                {
                    return historyRankList[i].groupId;
                }
            }
        }
        return 1;
    }
}
