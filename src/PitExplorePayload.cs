/*
 * Lazily created singleton holding the activity's client state: the decoded PitActivityData plus
 * counters synced while inside the scene. Time-based properties derive the current round,
 * countdowns and signup eligibility from server time and the schedule fields. Public entry points
 * send requests through MessageHub ports and, on success, decode the data or open dialogs and
 * popups with the parsed results. Cost and limit properties read GameConfig entries by key and
 * fall back to fixed defaults when an entry is missing.
 */
using DB;
using UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PitExplorePayload
{
    /// <summary>
    /// Margin used by CanSignup: signup is offered only while more than this many seconds remain
    /// before the next round starts.
    /// </summary>
    private const int PRE_START_LIMIT_TIME = 60; // 提前进入活动场景的时间 单位秒

    // 每个主城内一个深渊玩法的数据是比较通用的,所以数据这块单独拿出来
    #region event相关
    public class PitRankData
    {
        /// <summary>
        /// Keys of one ranking entry in the rank-history response; PitRankData decodes one such
        /// entry.
        /// </summary>
        private class Params
        {
            public const string WORLD_ID = "world_id";
            public const string NAME = "name";
            public const string ACRONYM = "acronym";
            public const string SCORE = "score";
        }

        private long _worldId;
        public long WorldId { get { return _worldId; } }

        private string _name;
        public string Name { get { return _name; } }

        private string _acronym;
        public string Acronym { get { return _acronym; } }

        private float _score;
        /// <summary>
        /// Score is stored as a float and floored on read, so 123.9 reads as 123.
        /// </summary>
        public float Score { get { return Mathf.Floor(_score); } }

        public void Decode(Hashtable data)
        {
            // A null entry keeps the defaults: zero ID and score, null name and acronym.
            if (null == data)
                return;
            
            DatabaseTools.UpdateData(data, Params.WORLD_ID, ref _worldId);
            DatabaseTools.UpdateData(data, Params.NAME, ref _name);
            DatabaseTools.UpdateData(data, Params.ACRONYM, ref _acronym);
            DatabaseTools.UpdateData(data, Params.SCORE, ref _score);
        }
    }

    /// <summary>
    /// Pairs a rank entry with the start and end of its round; ShowPitRankHistory copies the same
    /// two times into every entry of a round.
    /// </summary>
    public class PitRankDataWithTime
    {
        public int startTime;
        public int endTime;
        public PitRankData pitRankData;
        public PitRankDataWithTime(int startTime, int endTime, PitRankData pitRankData)
        {
            this.startTime = startTime;
            this.endTime = endTime;
            this.pitRankData = pitRankData;
        }
    }

    private static PitExplorePayload _instance;

    #endregion
    private PitActivityData _activityData = new PitActivityData();

    /// <summary>
    /// Created on first access without locking; every caller shares this one instance.
    /// </summary>
    public static PitExplorePayload Instance
    {
        get
        {
            if (null == _instance)
                _instance = new PitExplorePayload();

            return _instance;
        }
    }

    private long _freeBackCount;       // 免费返回次数
    public long FreeBackCount
    {
        get { return _freeBackCount; }
        set { _freeBackCount = value; }
    }

    /// <summary>
    /// Returns 0 when the config entry is missing.
    /// </summary>
    public int MaxFreeBackCount
    {
        get
        {
            int val = 0;
            GameConfigInfo conifg = ConfigManager.inst.DB_GameConfig.GetData("abyss_backhome_free_times");
            if (conifg != null)
            {
                val = conifg.ValueInt;
            }
            return val;
        }
    }

    /// <summary>
    /// Leaving is free while free returns remain; otherwise the gold cost comes from config, or 0
    /// if the entry is missing. Example: FreeBackCount 1 returns 0 whatever the config holds.
    /// </summary>
    public int GetLeavePitCost()
    {
        if (FreeBackCount > 0)
            return 0;

        int goldAmout = 0;
        GameConfigInfo conifg = ConfigManager.inst.DB_GameConfig.GetData("abyss_backhome_cost_gold");
        if (conifg != null)
        {
            goldAmout = conifg.ValueInt;
        }
        return goldAmout;
    }

    private long _pitEndTime;          // 这次进入探险战役活动期间，结束时间
    public long PitEndTime
    {
        get { return _pitEndTime; }
        set { _pitEndTime = value; }
    }

    private long _pitTeleportTimes;        // 瞬移次数
    public long PitTeleportTimes
    {
        get { return _pitTeleportTimes; }
        set { _pitTeleportTimes = value; }
    }

    public int PitTeleportMaxTimes
    {
        get
        {
            // Falls back to 99999 when the config entry is missing.
            int val = 99999;
            GameConfigInfo conifg = ConfigManager.inst.DB_GameConfig.GetData("abyss_city_teleport_max_times");
            if (conifg != null)
            {
                val = conifg.ValueInt;
            }
            return val;
        }
    }

    public long PitTeleportCost
    {
        get
        {
            // Cost of the next teleport: the table is queried with the used count plus one, so
            // after 2 teleports the third one's cost is returned.
            return ConfigManager.inst.DB_AbyssTeleport.GetCost(PitTeleportTimes + 1);
        }
    }

    public long PitSpeedUpCost
    {
        get
        {
            // Same rule as the teleport cost, using the speed-up count plus one.
            return ConfigManager.inst.DB_AbyssSpeedUp.GetCost(PitSpeedUpTimes + 1);
        }
    }

    private long _pitSpeedUpTimes;       // 急行军次数
    public long PitSpeedUpTimes
    {
        get { return _pitSpeedUpTimes; }
        set { _pitSpeedUpTimes = value; }
    }

    public int PitSpeedUpMaxTimes
    {
        get
        {
            // Falls back to 99999 when the config entry is missing.
            int val = 99999;
            GameConfigInfo conifg = ConfigManager.inst.DB_GameConfig.GetData("abyss_march_speedup_max_times");
            if (conifg != null)
            {
                val = conifg.ValueInt;
            }
            return val;
        }
    }

    public double PitSpeedUpPercent
    {
        get
        {
            double val = 0;
            GameConfigInfo conifg = ConfigManager.inst.DB_GameConfig.GetData("abyss_march_speedup_percent");
            if (conifg != null)
            {
                val = conifg.Value;
            }
            return val;
        }
    }

    public PitActivityData ActivityData
    {
        get { return _activityData; }
    }

    public long CurrentActivityRound
    {
        get
        {
            // 这里用的是绝对时间而不是服务端发过来的round
            if(_activityData.Duration > 0 && _activityData.StartTime > 0 && NetServerTime.inst.ServerTimestamp >= _activityData.StartTime && NetServerTime.inst.ServerTimestamp < _activityData.EndTime)
            {
                // Example: StartTime 1000, Duration 3600 and server time 8300 give (8300 - 1000) /
                // 3600 = 2 by integer division, plus 1, so round 3. Outside [StartTime, EndTime),
                // or without a positive duration or start, the result is 0.
                return (NetServerTime.inst.ServerTimestamp - _activityData.StartTime) / _activityData.Duration + 1;
            }
            return 0;
        }
    }

    public bool CanSignup
    {
        get
        {
            // No signup during the last round. Otherwise registration must have started and more
            // than PRE_START_LIMIT_TIME seconds must remain before the next round; 61 seconds left
            // passes, 60 does not.
            if (IsLastRound)
                return false;

            return NetServerTime.inst.ServerTimestamp >= _activityData.RegStartTime &&
                   NextRoundStartTime - PRE_START_LIMIT_TIME > 0;
        }
    }

    public bool IsLastRound
    {
        // True only while a round is running and its number equals the configured round count.
        get { return CurrentActivityRound > 0 && CurrentActivityRound == _activityData.Round; }
    }

    public bool CurrentActivitySigned
    {
        get
        {
            // Signed means the signup timestamp lies in [RegStartTime, RegEndTime). A record from
            // an earlier window, or a cleared one with time 0, fails once the window starts above
            // that time.
            return _activityData.CurSignupData.SignupTime >= _activityData.RegStartTime &&
                _activityData.CurSignupData.SignupTime < _activityData.RegEndTime;
        }
    }

    public long CurrentRoundEndTime
    {
        get
        {
            // Seconds until the current round ends, since round N ends at StartTime + N *
            // Duration. In the round-3 example this is 11800 - 8300 = 3500. With no round running
            // the round is 0, so the result is StartTime minus now.
            return CurrentActivityRound * _activityData.Duration
                + _activityData.StartTime - NetServerTime.inst.ServerTimestamp;
        }
    }

    public long NextRoundStartTime
    {
        get 
        {
            // In the last round the countdown targets StartTime + Interval instead of the end of
            // the current round.
            if (IsLastRound)
                return _activityData.StartTime + _activityData.Interval - NetServerTime.inst.ServerTimestamp;
            
            return CurrentRoundEndTime;
        }
    }

    // 跟报名相关的策划需要的是总金额
    public int NeedGoldAmount2Signup
    {
        get
        {
            GameConfigInfo conifg = ConfigManager.inst.DB_GameConfig.GetData("abyss_sign_up_cost");
            if (conifg != null)
            {
                // The total sign-up cost from config, or 0 if the entry is missing.
                return conifg.ValueInt;
            }
            return 0;
        }
    }

    public int SignupMaxMembers
    {
        get
        {
            GameConfigInfo conifg = ConfigManager.inst.DB_GameConfig.GetData("abyss_players_num_max");
            if (conifg != null)
            {
                // Returns 0 when the config entry is missing.
                return conifg.ValueInt;
            }
            return 0;
        }
    }

    private void RequestServerData(Action<bool, object> callback = null)
    {
        // With a callback, SendRequest is used and the callback receives the raw result after
        // decoding. Without one, SendLoader only decodes on success.
        if(null != callback)
        {
            MessageHub.inst.GetPortByAction("Abyss:getActivityInfo").SendRequest(null, (bool ret, object data) =>
            {
                if (ret)
                {
                    // A failed request leaves the previously decoded data in place.
                    Decode(data as Hashtable);
                }

                if (null != callback)
                    callback(ret, data);
            }, true);
        }
        else
        {
            MessageHub.inst.GetPortByAction("Abyss:getActivityInfo").SendLoader(null, (bool ret, object data) =>
            {
                if (ret)
                {
                    Decode(data as Hashtable);
                }
            }, false, false);
        }
    }

    public void Decode(Hashtable data)
    {
        if (null == data)
            return;

        _activityData.Decode(data);
    }

    #region 公共入口
    public void ShowPitActivityScene()
    {
        // The detail dialog opens only after fresh activity info has been decoded, so it draws
        // current data.
        RequestServerData((bool ret, object data) =>
        {
            if(ret)
            {
                UIManager.inst.OpenDlg("Pit/PitExploreDetailsDlg", null, true, true, true);
            }
        });
    }

    public void ShowPitSignupScene(Action<bool, object> callback = null)
    {
        // Reads the registration count and alliance member list, then opens the signup popup. The
        // caller's callback is handed to the popup rather than called here.
        MessageHub.inst.GetPortByAction("Abyss:getRegInfo").SendRequest(null, (bool ret, object data) => 
        {
            if(ret)
            {
                Hashtable orgData = data as Hashtable;
                if(null != orgData)
                {
                    long alliacneSignupCount = 0;
                    ArrayList alliances = new ArrayList();
                    List<long> alliancesList = new List<long>();
                    DatabaseTools.UpdateData(orgData, "reg_num", ref alliacneSignupCount);
                    if (orgData.ContainsKey("alliance_users"))
                    {
                        DatabaseTools.CheckAndParseOrgData(orgData["alliance_users"], out alliances);
                    }

                    if(null != alliances && alliances.Count > 0)
                    {
                        for(int i = 0; i < alliances.Count; i++)
                        {
                            long worldId = 0;
                            // Each entry is parsed as a long world ID and duplicates are skipped.
                            // An entry that cannot be parsed becomes 0, because TryParse sets its
                            // out value to 0 on failure.
                            long.TryParse(alliances[i].ToString(), out worldId);
                            if(!alliancesList.Contains(worldId))
                            {
                                alliancesList.Add(worldId);
                            }
                        }
                    }
                    
                    UIManager.inst.OpenPopup("Pit/PitExploreSignUpPopup", new PitExploreSignUpPopup.Parameter()
                    {
                        signupCount = alliacneSignupCount,
                        signupAllianceMembers = alliancesList,
                        signedCallback = callback
                    });
                }
            }
        }, true);
    }

    public void ShowPitRankHistory()
    {
        // Groups rank entries by historical round, keyed by the round's start time. Rounds with an
        // empty or missing list are dropped, and the popup opens even when none remain.
        MessageHub.inst.GetPortByAction("Abyss:getRankHistory").SendRequest(null, (bool ret, object data) =>
        {
            if(ret)
            {
                ArrayList returnData = data as ArrayList;
                List<KeyValuePair<int, List<PitRankDataWithTime>>> rankDatas = new List<KeyValuePair<int, List<PitRankDataWithTime>>>();
                if(null != returnData)
                {
                    for(int i = 0; i < returnData.Count; i++)
                    {
                        Hashtable hashData = returnData[i] as Hashtable;
                        if(null != hashData)
                        {
                            int startTime = 0;
                            int endTime = 0;
                            if (hashData.ContainsKey("start_time"))
                            {
                                // A missing or unparseable start or end time stays 0.
                                int.TryParse(hashData["start_time"].ToString(), out startTime);
                            }

                            if (hashData.ContainsKey("end_time"))
                            {
                                int.TryParse(hashData["end_time"].ToString(), out endTime);
                            }

                            // Hashtable's indexer returns null for a missing key, so a round
                            // without "list" is skipped.
                            ArrayList allRankData = hashData["list"] as ArrayList;
                            if(allRankData != null && allRankData.Count > 0)
                            {
                                List<PitRankDataWithTime> myDatas = new List<PitRankDataWithTime>();
                                for(int j = 0; j < allRankData.Count; j++)
                                {
                                    // An entry that is not a Hashtable still adds a PitRankData
                                    // with default values, because its Decode ignores null.
                                    Hashtable perRank = allRankData[j] as Hashtable;
                                    PitRankData pdata = new PitRankData();
                                    pdata.Decode(perRank);
                                    myDatas.Add(new PitRankDataWithTime(startTime, endTime, pdata));
                                }

                                rankDatas.Add(new KeyValuePair<int, List<PitRankDataWithTime>>(startTime, myDatas));
                            }
                        }
                    }
                }
                UIManager.inst.OpenPopup("Pit/PitExploreViewRankPopup", new PitExploreViewRankPopup.Parameter() { rankDataList = rankDatas } );
            }
        }, true);
    }
    #endregion

    #region PVE相关

    public void EnterPitExplore()
    {
        // 对于超出战役的主城是不允许进入的,因为场景要求一个主城一个战役场景
        if(PlayerData.inst.IsInPit)
        {
            // Already in the scene: under cloud cover the game mode switches, then the map moves
            // to the player's city once the cloud clears. The current dialog closes at once
            // without waiting for either step.
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PitMode;
                UIManager.inst.Cloud.PokeCloud(() =>
                {
                    PVPSystem.Instance.Map.GotoLocation(PlayerData.inst.playerCityData.cityLocation, false);
                });
            });
            UIManager.inst.CloseDlg();
        }
        else
        {
            // Entry is refused with a toast when the player's world ID differs from the K
            // coordinate of the city location.
            if(PlayerData.inst.userData.world_id != PlayerData.inst.CityData.Location.K)
            {
                UIManager.inst.toast.Show(Utils.XLAT("exception_2300160"), null, 3f, false);
                return;
            }
            MessageHub.inst.GetPortByAction("Abyss:enter").SendRequest(null, (bool ret, object data) =>
            {
                if(ret)
                {
                    // A successful enter restarts the game in Lite load mode rather than switching
                    // the scene in place.
                    GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
                }
            }, true);
        }
    }
    #endregion

    #region 深渊战役内玩法
    public void LeavePitExplore()
    {
        // Does nothing outside the scene; the leave flow runs inside the go-home popup.
        if (!PlayerData.inst.IsInPit)
            return;

        // 退出事件需要单独打开
        UIManager.inst.OpenPopup("Pit/PitGoHomePopup", null);
    }

    // 同步深渊数据
    public void SyncAbyssInfo()
    {
        if (!PlayerData.inst.IsInPit)
            return;

        // Each counter is overwritten only when its key is present, so a partial response keeps
        // the other counters. Writes go through Instance, which is this same singleton.
        MessageHub.inst.GetPortByAction("Abyss:getAbyssInfo").SendLoader(null, (bool ret, object data) =>
        {
            if (ret)
            {
                Hashtable orgData = data as Hashtable;
                if (null != orgData)
                {
                    if (orgData.ContainsKey("free_leave"))
                        PitExplorePayload.Instance.FreeBackCount = Utils.TryParseLong(orgData, "free_leave");
                    if (orgData.ContainsKey("march_speedup"))
                        PitExplorePayload.Instance.PitSpeedUpTimes = Utils.TryParseLong(orgData, "march_speedup");
                    if (orgData.ContainsKey("teleport"))
                        PitExplorePayload.Instance.PitTeleportTimes = Utils.TryParseLong(orgData, "teleport");
                    if (orgData.ContainsKey("end_time"))
                        PitExplorePayload.Instance.PitEndTime = Utils.TryParseLong(orgData, "end_time");
                }
            }
        }, true, false);
    }

    #endregion
}
