/*
 * Lazily created singleton that holds the client side of the alliance war. It reacts to server
 * pushes, expires the player's war membership on a per-second tick, wraps the AC: server requests,
 * and stores a few per-user values in PlayerPrefsEx. Initialize subscribes the three message-port
 * handlers and the Oscillator second event, and Dispose removes the same ones, so the two must be
 * paired. Group id, war alliance id and end time live on PlayerData's user and alliance records.
 * Each path that changes the user record publishes DB_User's data-changed event so listeners
 * refresh. GotoTarget sets a teleport flag that each tick checks against the fight end time, and
 * once the fight is over the map's teleport is cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;

public class AllianceWarPayload
{
    /// <summary>ShowAllianceQuitConfirm types (1 is the player leaving).</summary>
    public static class AllianceActionType { public const int KickOut = 2; }
    /// <summary>
    /// Keys for per-uid PlayerPrefsEx entries. The ore and tutorial keys hold an int flag where 1
    /// means the hint or tutorial has been dismissed.
    /// </summary>
    private const string ALLIANCE_WAR_ORE_SHOW_PREFIX = "ac_ore_show";

    private const string ALLIANCE_WAR_TUTORIAL_PREFIX = "ac_tutorail_individual_war_space";

    /// <summary>
    /// Stores the id as a string. GetTrackedAllianceId parses it back into a number.
    /// </summary>
    private const string ALLIANCE_WAR_TRACKED_ALLIANCE_ID = "alliance_war_tracked_alliance_id";

    /// <summary>
    /// Set by GetInvadePosition before its request goes out, so it holds the last opponent asked
    /// about even when that request fails.
    /// </summary>
    private long _curOppAllianceId;
    private long _userScore;
    /// <summary>
    /// Set by GotoTarget and cleared by Initialize. While it is true, each tick checks whether the
    /// fight window has ended.
    /// </summary>
    private bool _isInAllianceWarTeleport;

    private static AllianceWarPayload _instance;
    /// <summary>
    /// Raised after LoadUserScoreRewardInfo has stored a successful response, before that call's
    /// own callback runs.
    /// </summary>
    public event Action OnUserScoreReady;

    /// <summary>
    /// Created on first access, with no locking.
    /// </summary>
    public static AllianceWarPayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AllianceWarPayload();
            }
            return _instance;
        }
    }

    public long CurOppAllianceId
    {
        get
        {
            return _curOppAllianceId;
        }
    }

    /// <summary>
    /// Minimum stronghold level for teleporting into the war, read from config on each access.
    /// Returns 1 when the entry is missing. CheckTeleport compares against it and also shows it in
    /// its toast.
    /// </summary>
    public int AllianceWarEntryLevel
    {
        get 
        {
            GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("alliance_warfare_stronghold_lvl_min");
            if (info != null)
            {
                return info.ValueInt;
            }
            return 1;
        }
    }

    private AllianceWarTrackData _trackData;
    /// <summary>
    /// Created on first use, then decoded in place by each successful LoadTrack or StartTrack. It
    /// therefore reflects the most recent opponent that was requested.
    /// </summary>
    public AllianceWarTrackData TrackData
    {
        get
        {
            if (_trackData == null)
            {
                _trackData = new AllianceWarTrackData();
            }
            return _trackData;
        }
    }

    public long UserScore
    {
        get
        {
            return _userScore;
        }
    }

    /// <summary>
    /// Cleared and refilled by LoadUserScoreRewardInfo when the response carries "received". The
    /// property returns this same list, so holders of it see later reloads.
    /// </summary>
    private List<string> _claimedRewardList = new List<string>();
    public List<string> CliamedRewardList
    {
        get
        {
            return _claimedRewardList;
        }
    }

    /// <summary>
    /// Registers the push handlers and the tick, and clears the teleport flag. A second call
    /// without Dispose in between subscribes OnSecondTick twice.
    /// </summary>
    public void Initialize()
    {
        MessageHub.inst.GetPortByAction("alliance_warfare_over").AddEvent(OnAllianceWarOverPush);
        MessageHub.inst.GetPortByAction("ac_grouping_finished").AddEvent(OnAllianceWarGroupingFinished);

        MessageHub.inst.GetPortByAction("alliance_warfare_force_close").AddEvent(OnAllianceWarForceClosed);
        Oscillator.Instance.secondEvent += OnSecondTick;
        IsInAllianceWarTeleport = false;
    }

    public void Dispose()
    {
        MessageHub.inst.GetPortByAction("alliance_warfare_over").RemoveEvent(OnAllianceWarOverPush);
        MessageHub.inst.GetPortByAction("ac_grouping_finished").RemoveEvent(OnAllianceWarGroupingFinished);

        MessageHub.inst.GetPortByAction("alliance_warfare_force_close").RemoveEvent(OnAllianceWarForceClosed);
        Oscillator.Instance.secondEvent -= OnSecondTick;
    }
    
    /// <summary>
    /// The war-over push does not patch local state. It marks the game for a restart in Lite load
    /// mode.
    /// </summary>
    private void OnAllianceWarOverPush(object data)
    {
        
        GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
        
    }

    /// <summary>
    /// Handles a server-forced shutdown. It clears group, war alliance and end time on the user and
    /// on the alliance, then zeroes the activity's fight window. With FightEndTime at 0,
    /// IsFightStateEnd reads true for any non-negative server time, so the teleport cancel below
    /// can fire. Nothing happens when user data is null, not even the alliance reset.
    /// </summary>
    private void OnAllianceWarForceClosed(object data)
    {
        DB.UserData userData = PlayerData.inst.userData;
        if (userData != null)
        {
            userData.AcGroupId = 0;
            userData.AcAllianceId = 0;
            userData.AcEndTime = 0;

            ActivityManager.Intance.allianceWar.FightStartTime = 0;
            ActivityManager.Intance.allianceWar.FightEndTime = 0;
            DB.DBManager.inst.DB_User.Publish_OnDataChanged(userData.uid);

            DB.AllianceData allianceData = PlayerData.inst.allianceData;
            if (allianceData != null)
            {
                allianceData.AcGroupId = 0;
                allianceData.AcRegisterTime = 0;
                DB.DBManager.inst.DB_Alliance.Publish_OnDataChanged(allianceData.allianceId);
            }

            Check2CancelTeleportHighlight();
        }
    }

    /// <summary>
    /// Acts only when all three keys are present. A value that fails to parse becomes 0 through
    /// TryParse. The war alliance id is copied from the player's current alliance at the moment of
    /// grouping.
    /// </summary>
    private void OnAllianceWarGroupingFinished(object data)
    {
        Hashtable source = data as Hashtable;
        if (source != null && source.ContainsKey("fight_start_time") && source.ContainsKey("fight_end_time") && source.ContainsKey("ac_group_id"))
        {
            long fightStartTime;
            long.TryParse(source["fight_start_time"].ToString(), out fightStartTime);

            long fightEndTime;
            long.TryParse(source["fight_end_time"].ToString(), out fightEndTime);

            long acGroupId;
            long.TryParse(source["ac_group_id"].ToString(), out acGroupId);

            DB.UserData userData = PlayerData.inst.userData;
            if (userData != null)
            {
                userData.AcGroupId = acGroupId;
                userData.AcAllianceId = PlayerData.inst.userData.allianceId;
                userData.AcEndTime = fightEndTime;

                DB.AllianceData allianceData = PlayerData.inst.allianceData;
                if (allianceData != null)
                {
                    allianceData.AcGroupId = userData.AcGroupId;
                }

                // The fight window goes on the shared activity object, which IsAllianceWarStarted,
                // IsFightStateEnd and GetInvadePosition read.
                ActivityManager.Intance.allianceWar.FightStartTime = fightStartTime;
                ActivityManager.Intance.allianceWar.FightEndTime = fightEndTime;
                DB.DBManager.inst.DB_User.Publish_OnDataChanged(userData.uid);
            }
        }
    }

    /// <summary>
    /// Each second, while the player has a group, expires the membership once AcEndTime is reached.
    /// For example, AcEndTime 1000 at server time 1000 gives remainTime 0, and the membership is
    /// cleared. The activity's fight window is left unchanged. The teleport check runs on every
    /// tick, whether or not the player is grouped.
    /// </summary>
    protected void OnSecondTick(int delta)
    {
        if (PlayerData.inst.userData != null && PlayerData.inst.userData.AcGroupId != 0)
        {
            long remainTime = PlayerData.inst.userData.AcEndTime - NetServerTime.inst.ServerTimestamp;
            if (remainTime <= 0)
            {
                DB.AllianceData allianceData = PlayerData.inst.allianceData;
                if (allianceData != null)
                {
                    allianceData.AcGroupId = 0;
                }

                DB.UserData userData = PlayerData.inst.userData;
                userData.AcGroupId = 0;
                userData.AcAllianceId = 0;
                userData.AcEndTime = 0;

                DB.DBManager.inst.DB_User.Publish_OnDataChanged(userData.uid);
            }
        }
        Check2CancelTeleportHighlight();
    }

    /// <summary>
    /// Cancels only when the teleport flag is set and the fight window is over.
    /// </summary>
    private void Check2CancelTeleportHighlight()
    {
        if (IsInAllianceWarTeleport && IsFightStateEnd)
        {
            PVPSystem.Instance.Map.CancelAllianceWarTeleport();
        }
    }

    public void SetTrackedAlliance(long allianceId)
    {
        PlayerPrefsEx.SetStringByUid(ALLIANCE_WAR_TRACKED_ALLIANCE_ID, allianceId.ToString());
    }

    /// <summary>
    /// Returns 0 when nothing is stored or the stored text is not a number, because TryParse leaves
    /// 0 on failure.
    /// </summary>
    public long GetTrackedAllianceId()
    {
        string data = PlayerPrefsEx.GetStringByUid(ALLIANCE_WAR_TRACKED_ALLIANCE_ID, string.Empty);
        long tempId = 0;
        long.TryParse(data, out tempId);
        return tempId;
    }

    /// <summary>
    /// True once server time reaches FightStartTime. After a forced close sets it to 0, this reads
    /// true.
    /// </summary>
    public bool IsAllianceWarStarted
    {
        get
        {
            return NetServerTime.inst.ServerTimestamp >= ActivityManager.Intance.allianceWar.FightStartTime;
        }
    }

    /// <summary>
    /// Type 1 is the alliance-level refusal and type 2 the player-level one. Any other value shows
    /// nothing.
    /// </summary>
    public void ShowAllianceJoinToast(int type)
    {
        string content = string.Empty;
        switch (type)
        {
            case 1:
                content = Utils.XLAT("toast_alliance_warfare_alliance_cannot_join");
                break;
            case 2:
                content = Utils.XLAT("toast_alliance_warfare_player_cannot_join");
                break;
        }
        if (!string.IsNullOrEmpty(content))
        {
            UIManager.inst.toast.Show(content);
        }
    }

    /// <summary>
    /// Any type other than 1 or KickOut leaves the content unset, but the dialog still opens.
    /// </summary>
    public void ShowAllianceQuitConfirm(int type, Action noCallback = null, Action yesCallback = null)
    {
        MessageBoxWith2Buttons.Parameter parameter = new MessageBoxWith2Buttons.Parameter();
        parameter.title = Utils.XLAT("id_uppercase_confirm");
        parameter.yes = Utils.XLAT("id_uppercase_okay");
        parameter.no = Utils.XLAT("id_uppercase_cancel");
        switch (type)
        {
            case 1:
                parameter.content = Utils.XLAT("alliance_warfare_leave__alliance_description");
                break;
            case AllianceActionType.KickOut:
                parameter.content = Utils.XLAT("alliance_warfare_kick_alliance_description");
                break;
        }
        parameter.noCallback = noCallback;
        parameter.yesCallback = yesCallback;
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", parameter);
    }

    /// <summary>
    /// Opens the popup only after LoadTrack succeeds, so the popup finds TrackData already decoded
    /// for this opponent.
    /// </summary>
    public void ShowAllianceTrack(long oppAllianceId)
    {
        LoadTrack(oppAllianceId, (ret, data) =>
        {
            if (ret)
            {
                AllianceWarTrackPopup.Parameter tempParam = new AllianceWarTrackPopup.Parameter();
                tempParam.oppAllianceId = oppAllianceId;
                UIManager.inst.OpenPopup("AllianceWar/AllianceWarTrackPopup", tempParam);
            }
        });
    }

    /// <summary>
    /// A missing or null key keeps the previous score or claimed list. On a failed request or a
    /// reply that is not a hashtable, neither OnUserScoreReady nor the callback fires.
    /// </summary>
    public void LoadUserScoreRewardInfo(Action callback = null)
    {
        MessageHub.inst.GetPortByAction("AC:getUserScoreRewardInfo").SendLoader(null, (ret, data) =>
        {
            if (!ret)
                return;

            Hashtable source = data as Hashtable;
            if (source == null)
                return;

            if (source.ContainsKey("score") && source["score"] != null)
            {
                long.TryParse(source["score"].ToString(), out _userScore);
            }

            if (source.ContainsKey("received") && source["received"] != null)
            {
                ArrayList recList = source["received"] as ArrayList;
                _claimedRewardList.Clear();
                foreach (var item in recList)
                {
                    _claimedRewardList.Add(item.ToString());
                }
            }

            if (OnUserScoreReady != null)
            {
                OnUserScoreReady();
            }

            if (callback != null)
            {
                callback();
            }
        }, true, false);
    }

    /// <summary>
    /// Parses each entry to a long and drops duplicates while keeping first-seen order. Entries
    /// that cannot be parsed become 0. The callback still runs on failure, and then gets an empty
    /// list.
    /// </summary>
    public void LoadTrackedAlliance(Action<List<long>> callback = null)
    {
        Hashtable tempParam = new Hashtable();
        tempParam.Add("uid", PlayerData.inst.uid);

        List<long> tmpTrackedAllianceIdList = new List<long>();
        MessageHub.inst.GetPortByAction("AC:loadTrackedAlliance").SendRequest(tempParam, (ret, data) =>
        {
            if (ret && data != null)
            {
                Hashtable source = data as Hashtable;
                if (source != null && source.ContainsKey("track_alliance_id"))
                {
                    ArrayList trackedAllianceIdList = source["track_alliance_id"] as ArrayList;
                    if (trackedAllianceIdList != null)
                    {
                        for (int i = 0; i < trackedAllianceIdList.Count; i++)
                        {
                            long tmpAllianceId = 0;
                            long.TryParse(trackedAllianceIdList[i].ToString(), out tmpAllianceId);

                            if (!tmpTrackedAllianceIdList.Contains(tmpAllianceId))
                            {
                                tmpTrackedAllianceIdList.Add(tmpAllianceId);
                            }
                        }
                    }
                }
            }
            if (callback != null)
            {
                callback(tmpTrackedAllianceIdList);
            }
        }, true);
    }

    /// <summary>
    /// Decodes into the shared TrackData before passing the raw result on, so the callback can read
    /// TrackData directly.
    /// </summary>
    public void LoadTrack(long oppAllianceId, Action<bool, object> callback = null)
    {
        Hashtable tempParam = new Hashtable();
        tempParam.Add("uid", PlayerData.inst.uid);
        tempParam.Add("opp_alliance_id", oppAllianceId);

        MessageHub.inst.GetPortByAction("AC:loadTrack").SendRequest(tempParam, (ret, data) =>
        {
            if (ret)
            {
                TrackData.Decode(data as Hashtable);
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// Differs from LoadTrack only in the action name. A successful response is decoded into
    /// TrackData in the same way.
    /// </summary>
    public void StartTrack(long oppAllianceId, Action<bool, object> callback = null)
    {
        Hashtable tempParam = new Hashtable();
        tempParam.Add("uid", PlayerData.inst.uid);
        tempParam.Add("opp_alliance_id", oppAllianceId);

        MessageHub.inst.GetPortByAction("AC:startTrack").SendRequest(tempParam, (ret, data) =>
        {
            if (ret)
            {
                TrackData.Decode(data as Hashtable);
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    public bool IsForeigner()
    {
        return PlayerData.inst.userData.IsForeigner;
    }

    /// <summary>
    /// With uid 0 or less, checks the local player. Otherwise it looks up that user's cached record
    /// and returns false when the user is not cached or has no alliance. Joined means a positive
    /// group id and a server time earlier than AcEndTime.
    /// </summary>
    public bool IsPlayerCurrentJoined(long uid = 0)
    {
        if (uid <= 0)
        {
            if (PlayerData.inst.allianceId <= 0)
                return false;
            return PlayerData.inst.userData.AcGroupId > 0 && NetServerTime.inst.ServerTimestamp < PlayerData.inst.userData.AcEndTime;
        }
        else
        {
            DB.UserData userData = DB.DBManager.inst.DB_User.Get(uid);
            if (userData != null)
            {
                if (userData.allianceId <= 0)
                    return false;
                return userData.AcGroupId > 0 && NetServerTime.inst.ServerTimestamp < PlayerData.inst.userData.AcEndTime;
            }
        }
        return false;
    }

    /// <summary>
    /// With no id, uses the player's own alliance when it is loaded. Otherwise it looks the id up,
    /// and an alliance that is not cached counts as not joined.
    /// </summary>
    public bool IsAllianceCurrentJoined(long allianceId = 0)
    {
        if (allianceId <= 0 && PlayerData.inst.allianceData != null)
        {
            return PlayerData.inst.allianceData.AcGroupId > 0;
        }

        DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(allianceId);
        if (allianceData != null)
            return allianceData.AcGroupId > 0;
        return false;
    }

    /// <summary>
    /// Any equal group ids count as the same group, including two alliances that both have 0. If
    /// either record is missing, the result is false.
    /// </summary>
    public bool IsAllianceInSameGroup(long allianceId1, long allianceId2)
    {
        DB.AllianceData allianceData1 = DB.DBManager.inst.DB_Alliance.Get(allianceId1);
        DB.AllianceData allianceData2 = DB.DBManager.inst.DB_Alliance.Get(allianceId2);

        if (allianceData1 != null && allianceData2 != null && allianceData1.AcGroupId == allianceData2.AcGroupId)
            return true;
        return false;
    }

    /// <summary>
    /// Compares the kingdom (K) of the two city locations. Returns false when either city is not
    /// cached.
    /// </summary>
    public bool IsPlayerInSameKingdom(long uid1, long uid2)
    {
        DB.CityData cityData1 = DB.DBManager.inst.DB_City.Get(uid1);
        DB.CityData cityData2 = DB.DBManager.inst.DB_City.Get(uid2);

        if (cityData1 != null && cityData2 != null)
        {
            if (cityData1.cityLocation.K == cityData2.cityLocation.K)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsInAllianceWarTeleport
    {
        get
        {
            return _isInAllianceWarTeleport;
        }
        set
        {
            _isInAllianceWarTeleport = value;
        }
    }

    /// <summary>
    /// Sets the teleport flag and moves to the tile. Half a second later it refreshes that block
    /// and runs the controller's teleport, setting up the PVP system first if it has no controller.
    /// Auto zoom starts and the HUD and 2D touch are turned off immediately, before the delayed
    /// step.
    /// </summary>
    public void GotoTarget(Coordinate location)
    {
        IsInAllianceWarTeleport = true;

        LPTile lptile = new LPTile();
        lptile.k = location.K;
        lptile.x = location.X;
        lptile.y = location.Y;
        LinkerHub.Instance.LHGotoTile(lptile);

        Utils.ExecuteInSecs(0.5f, () =>
        {
            Utils.RefreshBlock(location, (ret, data) =>
            {
                if (ret)
                {
                    if (PVPSystem.Instance.Controller == null)
                    {
                        PVPMapData.Initialize();
                        PVPSystem.Instance.Setup(PVPMapData.MapData);
                    }

                    PVPSystem.Instance.Controller.AllianceWarTeleport(location);
                    
                }
            });
        });

        UIManager.inst.tileCamera.StartAutoZoom();
        UIManager.inst.publicHUD.HideHUD();
        UIManager.inst.DisableUI2DTouchAndMouse();
    }

    /// <summary>
    /// Runs the back teleport only when CheckTeleport passes. A failing check has already shown its
    /// own toast.
    /// </summary>
    public void GotoBack()
    {
        if (CheckTeleport())
        {
            if (PVPSystem.Instance.Controller == null)
            {
                PVPMapData.Initialize();
                PVPSystem.Instance.Setup(PVPMapData.MapData);
            }

            PVPSystem.Instance.Controller.AllianceWarBackTeleport();
        }
    }

    /// <summary>
    /// Stops with a toast when the fight window is over. The callback gets the coordinate only when
    /// the reply has a positive world id and CheckTeleport passes. A failed request leaves world at
    /// -1, and only the no-opponents toast shows. A positive world that fails CheckTeleport shows
    /// only CheckTeleport's toast, and the callback never fires.
    /// </summary>
    public void GetInvadePosition(long uid, long oppAllianceId, Action<bool, Coordinate> callback)
    {
        if (IsFightStateEnd)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_kingdom_no_opponents"));
            return;
        }

        _curOppAllianceId = oppAllianceId;

        Hashtable tempParam = new Hashtable();
        tempParam.Add("uid", uid);
        tempParam.Add("opp_alliance_id", oppAllianceId);

        MessageHub.inst.GetPortByAction("AC:getPositionForInvade").SendRequest(tempParam, (ret, data) =>
        {
            long x = -1, y = -1, world = -1;
            if (ret)
            {
                Hashtable result = data as Hashtable;
                if (result != null)
                {
                    DB.DatabaseTools.UpdateData(result, "world_id", ref world);
                    DB.DatabaseTools.UpdateData(result, "map_x", ref x);
                    DB.DatabaseTools.UpdateData(result, "map_y", ref y);

                    if (world > 0 && CheckTeleport())
                    {
                        if (callback != null)
                        {
                            callback(ret, new Coordinate(world, x, y));
                        }
                    }
                }
            }
            if (world <= 0)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_kingdom_no_opponents"));
            }
        }, true);
    }

    /// <summary>
    /// Tests the conditions in this order and shows the toast for the first one that fails:
    /// stronghold below the entry level, an incoming attack, a march in the current kingdom, then
    /// reinforcements in the embassy. Returns true only when none of them apply.
    /// </summary>
    public bool CheckTeleport()
    {
        if (PlayerData.inst.CityData.mStronghold.mLevel < AllianceWarEntryLevel)
        {
            Dictionary<string, string> tempData = new Dictionary<string, string>();
            tempData.Add("0", AllianceWarEntryLevel.ToString());

            string toast_string = I2.Loc.ScriptLocalization.GetWithPara("toast_alliance_level_kingdom_teleport", tempData);
            UIManager.inst.toast.Show(toast_string);
        }
        else if (Utils.IsSomeoneAttackMe())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_fortress_marching"));
        }
        else if (Utils.IsMarchInCurrentKingdom())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_troops_kingdom"));
        }
        else if (Utils.IsHelpedMarchInEmbassy())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_embassy_reinforcements"));
        }   
        else
        {
            return true;
        }
        return false;
    }

    public void Enter(long uid, long oppAllianceId, long x, long y, Action<bool, object> callback = null)
    {
        Hashtable tempParam = new Hashtable();
        tempParam.Add("uid", uid);
        tempParam.Add("opp_alliance_id", oppAllianceId);
        tempParam.Add("x", x);
        tempParam.Add("y", y);

        MessageHub.inst.GetPortByAction("AC:enter").SendRequest(tempParam, (ret, data) =>
        {
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// Hands the callback straight to the port, unlike Enter and PlaceCity, which wrap it in a null
    /// check.
    /// </summary>
    public void Back(Action<bool, object> callback = null)
    {
        MessageHub.inst.GetPortByAction("AC:back").SendRequest(null, callback, true);
    }

    public void PlaceCity(long uid, long x, long y, Action<bool, object> callback = null)
    {
        Hashtable tempParam = new Hashtable();
        tempParam.Add("uid", uid);
        tempParam.Add("x", x);
        tempParam.Add("y", y);

        MessageHub.inst.GetPortByAction("AC:place").SendRequest(tempParam, (ret, data) =>
        {
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// The tile must be in the player's current world and the player must be grouped. City, camp
    /// and resource tiles qualify when their owner is in another war alliance, is currently joined
    /// and shares the player's group. Fortress and temple tiles go through IsAllianceWarEnemy.
    /// Every other tile type returns false.
    /// </summary>
    public bool CanAttackTargetTile(TileData tileData)
    {
        if (tileData.Location.K != PlayerData.inst.userData.current_world_id || PlayerData.inst.userData.AcGroupId == 0)
            return false;

        switch (tileData.TileType)
        {
            case TileType.City:
            case TileType.Camp:
            case TileType.Resource1:
            case TileType.Resource2:
            case TileType.Resource3:
            case TileType.Resource4:
                DB.UserData userData = tileData.UserData;
                if (userData != null && userData.AcAllianceId != PlayerData.inst.userData.AcAllianceId && Instance.IsPlayerCurrentJoined(userData.uid) && userData.AcGroupId == PlayerData.inst.userData.AcGroupId)
                    return true;
                break;
            case TileType.AllianceFortress:
            case TileType.AllianceTemple:
                if (IsAllianceWarEnemy(tileData))
                    return true;
                break;
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// The group check uses BuildingAllianceID for any tile that is not a city, while the
    /// not-own-alliance check reads tileData.AllianceID. The player's alliance must also be joined.
    /// </summary>
    public bool IsAllianceWarEnemy(TileData tileData)
    {
        long allianceId = tileData.AllianceID;
        if (tileData.TileType != TileType.City)
        {
            allianceId = tileData.BuildingAllianceID;
        }
        bool isEnemy = Instance.IsAllianceCurrentJoined() && tileData.AllianceID != PlayerData.inst.allianceId && Instance.IsAllianceInSameGroup(allianceId, PlayerData.inst.userData.AcAllianceId);
        return isEnemy;
    }

    public void SetNoOreInfoHint(long allianceId, long buildingId)
    {
        PlayerPrefsEx.SetIntByUid(ALLIANCE_WAR_ORE_SHOW_PREFIX, 1);
    }

    /// <summary>
    /// Returns true until SetNoOreInfoHint has stored 1 for this user.
    /// </summary>
    public bool IsOreInfoHintShow(long allianceId, long buildingId)
    {
        int buildingNoOreShow = PlayerPrefsEx.GetIntByUid(ALLIANCE_WAR_ORE_SHOW_PREFIX, 0);
        return buildingNoOreShow == 0;
    }

    public void IgnoreAllianceWarTutorial()
    {
        string tmpKey = string.Format("{0}", ALLIANCE_WAR_TUTORIAL_PREFIX);
        PlayerPrefsEx.SetIntByUid(tmpKey, 1);
    }

    /// <summary>
    /// Returns true until IgnoreAllianceWarTutorial stores 1. The key is the prefix unchanged.
    /// </summary>
    public bool IsShowAllianceWarTutorial()
    {
        string tmpKey = string.Format("{0}", ALLIANCE_WAR_TUTORIAL_PREFIX);
        int isIgnore = PlayerPrefsEx.GetIntByUid(tmpKey, 0);
        return isIgnore == 0;
    }

    /// <summary>
    /// True once server time reaches FightEndTime, and also after a forced close sets it to 0.
    /// </summary>
    public bool IsFightStateEnd
    {
        get
        {
            return NetServerTime.inst.ServerTimestamp >= ActivityManager.Intance.allianceWar.FightEndTime;
        }
    }

    /// <summary>
    /// Shows or hides the child named "Icon_ore" under root. Does nothing when that child is
    /// missing.
    /// </summary>
    public void SetAcFlag(UnityEngine.Transform root, bool isAC)
    {
        UnityEngine.Transform childTF = root.Find("Icon_ore");
        if (childTF)
            NGUITools.SetActive(childTF.gameObject, isAC);
    }

    /// <summary>
    /// The response is only logged, and the callback runs whether or not the request succeeded.
    /// </summary>
    public void RequestGroupOreInfo(long allianceID, Action callback)
    {
        Hashtable result = Utils.Hash("alliance_id", allianceID);
        RequestManager.inst.SendRequest("AC:loadGroupOreInfo", result, (bool successful, object orgData) =>
        {
            UnityEngine.Debug.LogError(Utils.Object2Json(orgData));
            if (callback != null)
            {
                callback();
            }
        }, true);
    }
}
