/*
 * Gift tab listing login-day rewards and daily-point rewards. Show hides the two templates,
 * subscribes to payload, claim, point and per-second events, and builds the UI; Hide unsubscribes.
 * Event handlers only set _dirty, so any number of events within one frame lead to a single
 * rebuild in Update. Each rebuild releases the previous rows to their pools and spawns one row per
 * config entry. The per-second tick refreshes only the countdown to the next daily reset.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class PrestigeReturnGiftView : MonoBehaviour, IContentView
{
    [SerializeField]
    protected PrestigeLoginRewardItem _loginRewardItem;
    [SerializeField]
    protected UIGrid _loginRewrdItemContainer;
    [SerializeField]
    protected PrestigeScoreRewardItem _scoreRewardItem;
    [SerializeField]
    protected UIGrid _scoreRewardItemContainer;
    [SerializeField]
    protected UILabel _labelRereshTime;
    [SerializeField]
    protected GameObject _rootRefreshTime;
    [SerializeField]
    protected UILabel _labelLoginDays;

    /// <summary>
    /// Created on the first build with the template and container, and reused for every rebuild
    /// after that.
    /// </summary>
    protected GameObjectPool _loginRewardItemPool;
    protected GameObjectPool _scoreRewardItemPool;

    /// <summary>
    /// Rows currently spawned; they are released back to the pool before the next build.
    /// </summary>
    protected List<GameObject> _allDayRewardItem = new List<GameObject>();
    protected List<GameObject> _allScoreRewardItem = new List<GameObject>();


    protected bool _dirty;

    public void Show()
    {
        _loginRewardItem.gameObject.SetActive(false);
        _scoreRewardItem.gameObject.SetActive(false);

        GloryCallbackActivityPayload.Instance.OnActivityDataChanged += OnActivityDataChanged;
        MessageHub.inst.GetPortByAction("CB:claimCumulativeLoginReward").AddEvent(OnClaimLoginReward);
        DBManager.inst.DB_DailyActives.onPointChanged += OnPointChanged;
        Oscillator.Instance.secondEvent += OnSecondTick;

        UpdateUI();
    }

    public void Hide()
    {
        GloryCallbackActivityPayload.Instance.OnActivityDataChanged -= OnActivityDataChanged;
        MessageHub.inst.GetPortByAction("CB:claimCumulativeLoginReward").RemoveEvent(OnClaimLoginReward);
        DBManager.inst.DB_DailyActives.onPointChanged -= OnPointChanged;
        Oscillator.Instance.secondEvent -= OnSecondTick;
    }

    protected void OnClaimLoginReward(object data)
    {
        _dirty = true;
    }
    protected void OnActivityDataChanged()
    {
        _dirty = true;
    }
    public void Clear()
    {
    }

    public void Dispose()
    {
    }
    protected void Update()
    {
        if(_dirty)
        {
            _dirty = false;
            UpdateUI();
        }
    }
    protected void UpdateUI()
    {
        UpdateLoginRewardItem();
        UdpateScoreRewardItem();
        UpdateLeftTime();
        UpdateLoginDays();
    }

    protected void UpdateLoginDays()
    {
        GloryCallbackActivityPayload.GloryCallbackActivity activity = GloryCallbackActivityPayload.Instance.Activity;
        GloryCallbackActivityPayload.GloryCallbackUserData userData = GloryCallbackActivityPayload.Instance.CallbackUser;
        if(activity == null || userData == null)
        {
            return;
        }
        // Shows login days over the highest required day in the config, for example "3/7".
        _labelLoginDays.text = string.Format("{0}/{1}", userData.LoginDays, ConfigManager.inst.DB_ReturnLoginRewards.MaxRequiredDay);
    }

    protected void OnPointChanged()
    {
        _dirty = true;
    }

    protected void UpdateLoginRewardItem()
    {        
        if(_loginRewardItemPool == null)
        {
            _loginRewardItemPool = new GameObjectPool();
            _loginRewardItemPool.Initialize(_loginRewardItem.gameObject, _loginRewrdItemContainer.gameObject);
        }

        // Releasing first keeps the row count equal to the config row count instead of growing
        // with each rebuild.
        foreach(var item in _allDayRewardItem)
        {
            _loginRewardItemPool.Release(item);
        }
        _allDayRewardItem.Clear();
        var datas = ConfigManager.inst.DB_ReturnLoginRewards.GetAllData();
        foreach(var info in datas)
        {
            GameObject go = _loginRewardItemPool.AddChild(_loginRewrdItemContainer.gameObject);
            _allDayRewardItem.Add(go);
            go.SetActive(true);
            PrestigeLoginRewardItem script = go.GetComponent<PrestigeLoginRewardItem>();
            GloryCallbackActivityPayload.GloryCallbackUserData userData = GloryCallbackActivityPayload.Instance.CallbackUser;
            script.SetData(info);
        }
        // Pooled rows are re-added as children, so the grid has to be laid out again.
        _loginRewrdItemContainer.Reposition();
    }

    protected void UdpateScoreRewardItem()
    {
        if(_scoreRewardItemPool == null)
        {
            _scoreRewardItemPool = new GameObjectPool();
            _scoreRewardItemPool.Initialize(_scoreRewardItem.gameObject, _scoreRewardItemContainer.gameObject);
        }
        foreach(var item in _allScoreRewardItem)
        {
            _scoreRewardItemPool.Release(item);
        }
        _allScoreRewardItem.Clear();

        var datas = ConfigManager.inst.DB_ReturnDailyActiveRewards.GetAllData();
        foreach(var info in datas)
        {
            GameObject go = _scoreRewardItemPool.AddChild(_scoreRewardItemContainer.gameObject);
            _allScoreRewardItem.Add(go);
            go.SetActive(true);
            PrestigeScoreRewardItem script = go.GetComponent<PrestigeScoreRewardItem>();
            script.SetData(info);
        }
        _scoreRewardItemContainer.Reposition();
    }

    protected void OnSecondTick(int delta)
    {
        UpdateLeftTime();
    }

    protected void UpdateLeftTime()
    {
        GloryCallbackActivityPayload.GloryCallbackUserData user = GloryCallbackActivityPayload.Instance.CallbackUser;
        // A missing user still shows the countdown; only a user who has not activated hides it.
        if(user != null && !user.HaveActived())
        {
            _rootRefreshTime.SetActive(false);
            return;
        }
        _rootRefreshTime.SetActive(true);
        long day = 24 * 3600;
        // Seconds to the next multiple of one day on the server clock. For example, timestamp
        // 90,000 gives 90,000 % 86,400 = 3,600, so 82,800 seconds remain.
        long lefttime = day - NetServerTime.inst.ServerTimestamp % day;
        _labelRereshTime.text = Utils.FormatTime(lefttime, false, false, true);
    }
}
