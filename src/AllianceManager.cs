using System;
using System.Collections;
using DB;

/// <summary>
/// The player's alliance: it sends the alliance actions (create, join, apply, leave, disband,
/// invitations and applications, ranks, kick, leadership, settings, help) and tells the game when
/// the player joins or leaves an alliance and when the server pushes an alliance change. The
/// alliance data itself lives in DBManager (the user's alliance_id, the alliance and its members),
/// filled from the server replies.
/// </summary>
public class AllianceManager
{
    /// <summary>
    /// Member titles, R1 lowest, R5 the high lord (title 6; AllianceRank has the same numbers).
    /// </summary>
    public enum Rank
    {
        R1 = 1,
        R2 = 2,
        R3 = 3,
        R4 = 4,
        R5 = 6,
    }

    /// <summary>
    /// A/B group of the alliance recommendation ("join_alliance_abtest"): 0 the plain game, 1 the
    /// server recommends an alliance to players without one.
    /// </summary>
    public enum AllianceActiveRecommendationType
    {
        Normal = 0,
        Server = 1,
    }

    /// <summary>
    /// The values of AllianceActiveRecommendationType.
    /// </summary>
    public static class ActiveRecommendationTypes
    {
        public const AllianceActiveRecommendationType Normal = AllianceActiveRecommendationType.Normal;
        public const AllianceActiveRecommendationType Server = AllianceActiveRecommendationType.Server;
    }

    private static AllianceManager _instance;

    private bool _initialized;
    private long _knownAllianceId;

    public AllianceActiveRecommendationType ActiveRecommendationType = AllianceActiveRecommendationType.Normal;

    /// <summary>
    /// The player joined an alliance.
    /// </summary>
    public event Action onJoin;

    /// <summary>
    /// The player left (or lost) their alliance.
    /// </summary>
    public event Action onLeave;

    /// <summary>
    /// The alliance's help requests changed.
    /// </summary>
    public event Action onHelpChanged;

    /// <summary>
    /// The player's invitations or applications changed.
    /// </summary>
    public event Action onInviteChanged;

    // Server pushes, with their payload.
    public event Action<object> onPushJoin;
    public event Action<object> onPushLeave;
    public event Action<object> onPushDisban;
    public event Action<object> onPushModify;
    public event Action<object> onPushSetRank;
    public event Action<object> onPushTransferHighlord;
    public event Action<object> onPushLevelUpgrade;
    public event Action<object> onPushHelpRequest;
    public event Action<object> onPushHelpResponse;
    public event Action<object> onPushHelpComplete;
    public event Action<object> onPushEmpowerTempHighlord;
    public event Action<object> onPushRevokeTempHighlord;
    public event Action<object> onPushTempHighlordTimeup;
    public event Action<object> onPushDenyApplication;

    public static AllianceManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AllianceManager();
            }
            return _instance;
        }
    }

    private static long MyAllianceId
    {
        get { return PlayerData.inst != null ? PlayerData.inst.allianceId : 0; }
    }

    #region life cycle

    /// <summary>
    /// Listens to the alliance pushes and to the player's alliance id.
    /// </summary>
    public void Initialize()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        _knownAllianceId = MyAllianceId;
        AddPush("join_alliance", OnPushJoin);
        AddPush("leave_alliance", OnPushLeave);
        AddPush("alliance_disband", OnPushDisband);
        AddPush("alliance_modify", OnPushModify);
        AddPush("alliance_set_rank", OnPushSetRank);
        AddPush("transfer_highlord", OnPushTransferHighlord);
        AddPush("alliance_level_upgrade", OnPushLevelUpgrade);
        AddPush("alliance_help_request", OnPushHelpRequest);
        AddPush("alliance_help_response", OnPushHelpResponse);
        AddPush("alliance_help_complete", OnPushHelpComplete);
        AddPush("empower_temp_highlord", OnPushEmpowerTempHighlord);
        AddPush("revoke_temp_highlord", OnPushRevokeTempHighlord);
        AddPush("temp_highlord_timeup", OnPushTempHighlordTimeup);
        AddPush("deny_apply_alliance", OnPushDenyApplication);
        AddPush("accept_apply_alliance", OnPushInviteChanged);
        AddPush("alliance_invite", OnPushInviteChanged);
        AddPush("alliance_revoke_invite", OnPushInviteChanged);
        AddPush("apply_alliance", OnPushInviteChanged);
        AddPush("revoke_apply_alliance", OnPushInviteChanged);
        DBManager.inst.DB_User.onDataChanged += OnUserChanged;
    }

    /// <summary>
    /// Stops listening and forgets the listeners (the game is torn down).
    /// </summary>
    public void Dispose()
    {
        if (_initialized && DBManager.inst != null && DBManager.inst.DB_User != null)
        {
            DBManager.inst.DB_User.onDataChanged -= OnUserChanged;
        }
        _initialized = false;
        _knownAllianceId = 0;
        onJoin = null;
        onLeave = null;
        onHelpChanged = null;
        onInviteChanged = null;
        onPushJoin = null;
        onPushLeave = null;
        onPushDisban = null;
        onPushModify = null;
        onPushSetRank = null;
        onPushTransferHighlord = null;
        onPushLevelUpgrade = null;
        onPushHelpRequest = null;
        onPushHelpResponse = null;
        onPushHelpComplete = null;
        onPushEmpowerTempHighlord = null;
        onPushRevokeTempHighlord = null;
        onPushTempHighlordTimeup = null;
        onPushDenyApplication = null;
        _instance = null;
    }

    /// <summary>
    /// Once the game is in: loads the player's alliance (its data and members) when there is one.
    /// </summary>
    public void OnGameModeReady()
    {
        _knownAllianceId = MyAllianceId;
        if (_knownAllianceId > 0)
        {
            MessageHub.inst.GetPortByAction("Alliance:getAllianceInfo").SendLoader(Utils.Hash("alliance_id", _knownAllianceId), null, true, false);
        }
    }

    private static void AddPush(string push, Action<object> handler)
    {
        MessageHub.inst.GetPortByAction(push).AddEvent(handler);
    }

    #endregion

    #region joining and leaving

    /// <summary>
    /// Founds an alliance with the player as its high lord ("Alliance:createAlliance").
    /// </summary>
    public void CreateAlliance(string name, string acronym, string publicMessage, string language, long powerLimit, bool isPrivate, string symbolCode, Action<bool, object> callback)
    {
        Hashtable postData = new Hashtable();
        postData["name"] = name ?? string.Empty;
        postData["acronym"] = acronym ?? string.Empty;
        postData["public_message"] = publicMessage ?? string.Empty;
        postData["language"] = language ?? string.Empty;
        postData["power_limit"] = powerLimit;
        postData["is_private"] = isPrivate;
        postData["symbol_code"] = symbolCode ?? "0";
        Send("Alliance:createAlliance", postData, callback);
    }

    /// <summary>
    /// Joins an open alliance ("Alliance:joinAlliance"); a private one gets an application
    /// ("Alliance:applyAlliance") instead.
    /// </summary>
    public void JoinAlliance(long allianceId, Action<bool, object> callback)
    {
        AllianceData alliance = DBManager.inst.DB_Alliance.Get(allianceId);
        string action = alliance != null && alliance.isPirvate ? "Alliance:applyAlliance" : "Alliance:joinAlliance";
        Send(action, Utils.Hash("alliance_id", allianceId), callback);
    }

    /// <summary>
    /// Applies to an alliance with a message ("Alliance:applyComment").
    /// </summary>
    public void ApplyComment(long allianceId, string comment, Action<bool, object> callback = null)
    {
        Send("Alliance:applyComment", Utils.Hash("alliance_id", allianceId, "comment", comment ?? string.Empty), (ret, data) =>
        {
            if (ret)
            {
                FireInviteChanged();
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        });
    }

    /// <summary>
    /// Takes back an application ("Alliance:revokeApplyByUser").
    /// </summary>
    public void RevokeApplication(long allianceId, Action<bool, object> callback)
    {
        SendAndNotifyInvites("Alliance:revokeApplyByUser", Utils.Hash("alliance_id", allianceId), callback);
    }

    /// <summary>
    /// Accepts an alliance's invitation ("Alliance:denyOrAcceptInviteByUser").
    /// </summary>
    public void AcceptInvitation(long allianceId, Action<bool, object> callback)
    {
        SendAndNotifyInvites("Alliance:denyOrAcceptInviteByUser", Utils.Hash("alliance_id", allianceId, "accept", true), callback);
    }

    /// <summary>
    /// Turns down an alliance's invitation ("Alliance:denyOrAcceptInviteByUser").
    /// </summary>
    public void DenyInvitation(long allianceId, Action<bool, object> callback)
    {
        SendAndNotifyInvites("Alliance:denyOrAcceptInviteByUser", Utils.Hash("alliance_id", allianceId, "accept", false), callback);
    }

    public void LeaveAlliance(long allianceId, Action<bool, object> callback)
    {
        Send("Alliance:leaveAlliance", Utils.Hash("alliance_id", allianceId), callback);
    }

    public void DisbanAlliance(long allianceId, Action<bool, object> callback)
    {
        Send("Alliance:disbandAlliance", Utils.Hash("alliance_id", allianceId), callback);
    }

    #endregion

    #region members

    /// <summary>
    /// Invites a player to the alliance ("Alliance:allianceSendInvite").
    /// </summary>
    public void SendInvite(long uid, Action<bool, object> callback)
    {
        Send("Alliance:allianceSendInvite", Utils.Hash("alliance_id", MyAllianceId, "uid", uid), callback);
    }

    /// <summary>
    /// Lets an applicant in or turns them down ("Alliance:AcceptOrDenyApplyByAlliance").
    /// </summary>
    public void AcceptOrDenyApplication(long allianceId, long uid, bool accept, Action<bool, object> callback = null)
    {
        SendAndNotifyInvites("Alliance:AcceptOrDenyApplyByAlliance", Utils.Hash("alliance_id", allianceId, "uid", uid, "accept", accept), callback);
    }

    /// <summary>
    /// Gives a member a new title ("Alliance:setMemberRank").
    /// </summary>
    public void PromoteOrDemote(long uid, long title, Action<bool, object> callback)
    {
        Send("Alliance:setMemberRank", Utils.Hash("alliance_id", MyAllianceId, "uid", uid, "title", title), callback);
    }

    public void Kick(long uid, Action<bool, object> callback = null)
    {
        Send("Alliance:kickUserFromAlliance", Utils.Hash("alliance_id", MyAllianceId, "uid", uid), callback);
    }

    /// <summary>
    /// Hands the high lord title to a member ("Alliance:transferHighlord").
    /// </summary>
    public void TransferLeadership(long uid, Action<bool, object> callback)
    {
        Send("Alliance:transferHighlord", Utils.Hash("alliance_id", MyAllianceId, "uid", uid), callback);
    }

    #endregion

    #region settings

    /// <summary>
    /// Name, tag, banner, language, public message, power limit and privacy at once
    /// ("Alliance:setupAlliance").
    /// </summary>
    public void Customize(string name, string acronym, long symbolCode, string language, string publicMessage, long powerLimit, bool isPrivate, Action<bool, object> callback)
    {
        Hashtable postData = new Hashtable();
        postData["alliance_id"] = MyAllianceId;
        postData["name"] = name ?? string.Empty;
        postData["acronym"] = acronym ?? string.Empty;
        postData["symbol_code"] = symbolCode;
        postData["language"] = language ?? string.Empty;
        postData["public_message"] = publicMessage ?? string.Empty;
        postData["power_limit"] = powerLimit;
        postData["is_private"] = isPrivate;
        Send("Alliance:setupAlliance", postData, callback);
    }

    /// <summary>
    /// Language, public message and privacy ("Alliance:setupAllianceInfo").
    /// </summary>
    public void SetupAllianceInfo(string language, string publicMessage, bool isPrivate, Action<bool, object> callback)
    {
        Send("Alliance:setupAllianceInfo", Utils.Hash("alliance_id", MyAllianceId, "language", language ?? string.Empty,
            "public_message", publicMessage ?? string.Empty, "is_private", isPrivate), callback);
    }

    /// <summary>
    /// The city level and power a player needs to join ("Alliance:setAllianceJoinLimit").
    /// </summary>
    public void ChangeJoinLimits(long levelLimit, long powerLimit, Action<bool, object> callback)
    {
        Send("Alliance:setAllianceJoinLimit", Utils.Hash("alliance_id", MyAllianceId, "level_limit", levelLimit, "power_limit", powerLimit), callback);
    }

    public void ChangeAllianceTag(string acronym, Action<bool, object> callback)
    {
        Send("Alliance:editAllianceAcronym", Utils.Hash("alliance_id", MyAllianceId, "acronym", acronym ?? string.Empty), callback);
    }

    #endregion

    #region help

    /// <summary>
    /// Helps every member's open request ("Alliance:helpMembers").
    /// </summary>
    public void HelpAll(Action<bool, object> callback)
    {
        Send("Alliance:helpMembers", Utils.Hash("alliance_id", MyAllianceId), (ret, data) =>
        {
            if (ret)
            {
                FireHelpChanged();
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        });
    }

    /// <summary>
    /// Asks the alliance to help a timer ("Alliance:askForHelp").
    /// </summary>
    public void AskHelp(long jobId, Action<bool, object> callback)
    {
        Send("Alliance:askForHelp", Utils.Hash("alliance_id", MyAllianceId, "job_id", jobId), (ret, data) =>
        {
            if (ret)
            {
                FireHelpChanged();
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        });
    }

    #endregion

    #region sending

    private void Send(string action, Hashtable postData, Action<bool, object> callback)
    {
        MessageHub.inst.GetPortByAction(action).SendRequest(postData, (ret, data) =>
        {
            CheckAllianceChange();
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    private void SendAndNotifyInvites(string action, Hashtable postData, Action<bool, object> callback)
    {
        Send(action, postData, (ret, data) =>
        {
            if (ret)
            {
                FireInviteChanged();
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        });
    }

    #endregion

    #region changes

    private void OnUserChanged(long uid)
    {
        if (PlayerData.inst != null && uid == PlayerData.inst.uid)
        {
            CheckAllianceChange();
        }
    }

    /// <summary>
    /// Tells of a change of the player's alliance id: leaving the old alliance, then joining the
    /// new one.
    /// </summary>
    private void CheckAllianceChange()
    {
        long current = MyAllianceId;
        if (current == _knownAllianceId)
        {
            return;
        }
        long previous = _knownAllianceId;
        _knownAllianceId = current;
        if (previous > 0 && onLeave != null)
        {
            onLeave();
        }
        if (current > 0 && onJoin != null)
        {
            onJoin();
        }
    }

    private void FireHelpChanged()
    {
        if (onHelpChanged != null)
        {
            onHelpChanged();
        }
    }

    private void FireInviteChanged()
    {
        if (onInviteChanged != null)
        {
            onInviteChanged();
        }
    }

    private static void Fire(Action<object> handler, object payload)
    {
        if (handler != null)
        {
            handler(payload);
        }
    }

    private void OnPushJoin(object payload)
    {
        CheckAllianceChange();
        Fire(onPushJoin, payload);
    }

    private void OnPushLeave(object payload)
    {
        CheckAllianceChange();
        Fire(onPushLeave, payload);
    }

    private void OnPushDisband(object payload)
    {
        CheckAllianceChange();
        Fire(onPushDisban, payload);
    }

    private void OnPushModify(object payload)
    {
        Fire(onPushModify, payload);
    }

    private void OnPushSetRank(object payload)
    {
        Fire(onPushSetRank, payload);
    }

    private void OnPushTransferHighlord(object payload)
    {
        Fire(onPushTransferHighlord, payload);
    }

    private void OnPushLevelUpgrade(object payload)
    {
        Fire(onPushLevelUpgrade, payload);
    }

    private void OnPushHelpRequest(object payload)
    {
        Fire(onPushHelpRequest, payload);
        FireHelpChanged();
    }

    private void OnPushHelpResponse(object payload)
    {
        Fire(onPushHelpResponse, payload);
        FireHelpChanged();
    }

    private void OnPushHelpComplete(object payload)
    {
        Fire(onPushHelpComplete, payload);
        FireHelpChanged();
    }

    private void OnPushEmpowerTempHighlord(object payload)
    {
        Fire(onPushEmpowerTempHighlord, payload);
    }

    private void OnPushRevokeTempHighlord(object payload)
    {
        Fire(onPushRevokeTempHighlord, payload);
    }

    private void OnPushTempHighlordTimeup(object payload)
    {
        Fire(onPushTempHighlordTimeup, payload);
    }

    private void OnPushDenyApplication(object payload)
    {
        Fire(onPushDenyApplication, payload);
        FireInviteChanged();
    }

    private void OnPushInviteChanged(object payload)
    {
        CheckAllianceChange();
        FireInviteChanged();
    }

    #endregion
}
