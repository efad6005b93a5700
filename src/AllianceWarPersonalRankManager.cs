/*
 * Lazily created single instance that fetches alliance war personal rankings from the server and
 * keeps the latest results. RequestRankBoard fills a map from ranking type to that ranking's
 * leader. RequestRank fills a list of entries for one type, plus the player's own rank and value.
 * Both replace their stored results and call the completion callback only when the request
 * succeeds, so a failed request keeps the old data and never calls back.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 管理同盟賽個人天梯
/// </summary>
public class AllianceWarPersonalRankManager
{
    public const string TYPE_KILL = "kill";                                 // 殺敵
    public const string TYPE_SINGLE_KILL = "single_kill";                   // 單次殺敵
    public const string TYPE_SCORE = "score";                               // 積分
    public const string TYPE_REVIVED = "relived";                           // 復活

    private static AllianceWarPersonalRankManager instance;
    public static AllianceWarPersonalRankManager Instance
    {
        get
        {
            if (instance == null)
                instance = new AllianceWarPersonalRankManager();
            return instance;
        }
    }

    private Dictionary<string, AllianceWarPersonalRankData> leaderDataDic = new Dictionary<string, AllianceWarPersonalRankData>();
    private List<AllianceWarPersonalRankData> rankDataList = new List<AllianceWarPersonalRankData>();

    public long MyRank;
    public long MyValue;

    public void RequestRankBoard(Action complete)
    {
        RequestManager.inst.SendRequest("anniversary2:getPersonalRankBoard", null, (ret, obj) =>
        {
            if (ret)
            {
                // Cleared only after success, so the dialog keeps showing the previous leaders if
                // the request fails.
                leaderDataDic.Clear();

                Hashtable d = obj as Hashtable;
                if (d != null)
                {
                    // Each top-level key of the reply is a ranking type, and its value is the
                    // leader entry for it. Keys are unique in a Hashtable, so Add cannot hit a
                    // duplicate.
                    foreach (var key in d.Keys)
                    {
                        string type = key as string;
                        object value = d[key];

                        AllianceWarPersonalRankData data = new AllianceWarPersonalRankData();
                        data.Decode(type, value as Hashtable);
                        leaderDataDic.Add(type, data);
                    }
                }

                if (complete != null)
                    complete();
            }
        }, true);
    }

    public void RequestRank(long uid, string type, Action complete)
    {
        // The request names the player by uid and the ranking by type.
        Hashtable param = Utils.Hash(
            "uid", uid,
            "type", type
        );

        RequestManager.inst.SendRequest("anniversary2:getPersonalRanks", param, (ret, obj) =>
        {
            if (ret)
            {
                rankDataList.Clear();

                Hashtable d = obj as Hashtable;
                if (d != null)
                {
                    DB.DatabaseTools.UpdateData(d, "my_rank", ref MyRank);
                    DB.DatabaseTools.UpdateData(d, "my_value", ref MyValue);

                    // A missing or non-list ranks value leaves the list empty, since it was
                    // cleared above.
                    ArrayList ranks = d["ranks"] as ArrayList;
                    if (ranks != null)
                    {
                        for (int i = 0; i < ranks.Count; ++i)
                        {
                            object rankData = ranks[i];

                            AllianceWarPersonalRankData data = new AllianceWarPersonalRankData();
                            // Each entry is decoded with the type that was requested.
                            data.Decode(type, rankData as Hashtable);
                            rankDataList.Add(data);
                        }
                    }
                }

                if (complete != null)
                    complete();
            }
        }, true);
    }

    public Dictionary<string, AllianceWarPersonalRankData> LeaderDataDic { get { return leaderDataDic; } }

    public List<AllianceWarPersonalRankData> RankDataList { get { return rankDataList; } }
}
