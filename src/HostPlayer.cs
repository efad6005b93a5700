/*
 * Gold, VIP level and VIP state are read live from the user database on every access and are not
 * cached. SetUid hooks OnUserChanged to user-record changes and saves the current gold as a
 * baseline. OnUserChanged compares that baseline with the new gold and publishes only when they
 * differ. Until Init or SetUid runs, the uid is -1 and no listener is attached.
 */
using System.Collections;
using DB;

/// <summary>
/// The local player (PlayerData.hostPlayer): uid, gold and VIP state, read from the player's user
/// record. Gold changes are published as Events.onPlayerStatChanged.
/// </summary>
public class HostPlayer
{
    private long _uid = -1;
    private long _lastCurrency;

    public long ConsecutiveLoginDays;

    public long uid
    {
        get { return _uid; }
    }

    public void SetUid(long uid)
    {
        if (_uid == uid)
            return;
        // Detaches the handler added for the earlier uid before attaching one for the new uid.
        if (_uid > 0)
            DBManager.inst.DB_User.onDataChanged -= OnUserChanged;
        _uid = uid;
        DBManager.inst.DB_User.onDataChanged += OnUserChanged;
        // The baseline makes the first change report from the gold held at switch time, e.g. 500
        // becoming 650 publishes 500 to 650.
        _lastCurrency = Currency;
    }

    /// <summary>Takes the player from the login's user record (its "uid").</summary>
    public void Init(object userData)
    {
        Hashtable user = userData as Hashtable;
        if (user != null && user.ContainsKey("uid"))
            SetUid(Utils.TryParseLong(user, "uid"));
    }

    private UserData User
    {
        get { return DBManager.inst.DB_User.Get(_uid); }
    }

    /// <summary>The player's gold.</summary>
    public long Currency
    {
        get
        {
            UserData user = User;
            return user != null ? user.currency.gold : 0;
        }
    }

    public VIP_Level_Info VIPLevelInfo
    {
        get
        {
            UserData user = User;
            // With no user record, the VIP info is looked up for 0 points.
            return ConfigManager.inst.DB_VIP_Level.VIPInfoForPoints(user != null ? (int)user.vipPoint : 0);
        }
    }

    public int VIPLevel
    {
        get
        {
            VIP_Level_Info info = VIPLevelInfo;
            return info != null ? info.Level : 0;
        }
    }

    /// <summary>Whether the VIP time is running (its job not finished).</summary>
    public bool VIPActive
    {
        get
        {
            UserData user = User;
            if (user == null || user.vipJobId == 0)
                return false;
            JobHandle job = JobManager.Instance.GetJob(user.vipJobId);
            return job != null && !job.IsFinished();
        }
    }

    private void OnUserChanged(long changedUid)
    {
        // The handler hears changes to every user record, so other players' records are skipped.
        if (changedUid != _uid)
            return;
        long now = Currency;
        if (now == _lastCurrency)
            return;
        Events.PlayerStatChangedArgs args = new Events.PlayerStatChangedArgs(Events.PlayerStat.Currency, _lastCurrency, now);
        // The baseline moves even when no GameEngine exists, so the next change reports from the
        // latest gold.
        _lastCurrency = now;
        if (GameEngine.Instance != null)
            GameEngine.Instance.events.Publish_onPlayerStatChanged(args);
    }
}
