/*
 * Dialog hosting the four tabs of the return event: activation, lord title, gifts and boss. OnOpen
 * subscribes to payload, login-reward, daily-point and per-second events, pairs each toggle with
 * its view, chooses the starting tab, calls Show on every view and refreshes time, tips and the
 * visible tab. OnClose undoes those subscriptions, hides the views and empties the map. The
 * countdown label updates each second, while tip badges and the waiting notice update on data,
 * point or claim events and on tab changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using DB;

public class PrestigeReturnDlg : Dialog
{
    [SerializeField]
    protected PrestigeActiveView _prestigeActiveView;
    [SerializeField]
    protected PrestigeReturnView _prestigeReturnView;
    [SerializeField]
    protected PrestigeReturnGiftView _prestigeReturnGiftView;
    [SerializeField]
    protected PrestigeReturnBossView _prestigeReturnBossView;

    [SerializeField]
    protected UILabel _labelLeftTime;

    [SerializeField]
    protected UIToggle[] _allToggle;

    /// <summary>
    /// Maps each toggle to its view. It is emptied in OnClose so the Add calls on the next open do
    /// not hit duplicate keys, which Dictionary.Add rejects with an exception.
    /// </summary>
    protected Dictionary<UIToggle, IContentView> _contents = new Dictionary<UIToggle, IContentView>();

    [SerializeField]
    protected GameObject _rootTipLordTitle;
    [SerializeField]
    protected GameObject _rootTipGift;

    [SerializeField]
    protected GameObject _rootLeftTime;
    [SerializeField]
    protected GameObject _rootActivedTip;

    [SerializeField]
    protected UILabel _labelActivityTime;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        GloryCallbackActivityPayload.Instance.OnActivityDataChanged += OnActivityDataChanged;
        MessageHub.inst.GetPortByAction("CB:claimCumulativeLoginReward").AddEvent(OnClaimLoginReward);
        DBManager.inst.DB_DailyActives.onPointChanged += OnPointChanged;
        // Needs at least four toggles, in the order activation, lord title, gifts, boss.
        _contents.Add(_allToggle[0], _prestigeActiveView);
        _contents.Add(_allToggle[1], _prestigeReturnView);
        _contents.Add(_allToggle[2], _prestigeReturnGiftView);
        _contents.Add(_allToggle[3], _prestigeReturnBossView);
        // When activation can be skipped, the first tab is hidden and the lord title tab starts
        // selected.
        if(!GloryCallbackActivityPayload.Instance.Activity.CanSkipActiveState)
        {
            _allToggle[0].gameObject.SetActive(true);
            _allToggle[0].value = true;
        }
        else
        {
            _allToggle[0].gameObject.SetActive(false);
            _allToggle[1].value = true;
        }


        Oscillator.Instance.secondEvent += OnSecondTick;

        // Every view's Show runs, even for tabs that are not selected, so all content is built at
        // open.
        foreach(var content in _contents)
        {
            content.Value.Show();
        }
        UpdateTime();
        UpdateTip();
        OnToggleChanged();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        GloryCallbackActivityPayload.Instance.OnActivityDataChanged -= OnActivityDataChanged;
        MessageHub.inst.GetPortByAction("CB:claimCumulativeLoginReward").RemoveEvent(OnClaimLoginReward);
        DBManager.inst.DB_DailyActives.onPointChanged -= OnPointChanged;
        foreach(var content in _contents.Values)
        {
            content.Hide();
        }
        _contents.Clear();

        Oscillator.Instance.secondEvent -= OnSecondTick;
    }

	protected void UpdateTime()
    {
        long time = 0;
        // Nothing changes while activity or user data is missing.
        if(GloryCallbackActivityPayload.Instance.Activity == null)
        {
            return;
        }
        GloryCallbackActivityPayload.GloryCallbackUserData userData = GloryCallbackActivityPayload.Instance.CallbackUser;
        if(userData == null)
        {
            return;
        }

        // Activated players see the activity's remaining time; everyone else sees how long is left
        // to activate.
        if(userData.HaveActived())
        {
            time = GloryCallbackActivityPayload.Instance.Activity.RemainTime;

            Dictionary<string, string> parma = new Dictionary<string, string>()
            {
                { "0", Utils.FormatTime(time, true, false, true)},
            };
            _labelLeftTime.text = I2.Loc.ScriptLocalization.GetWithPara("event_begins_in_status", parma);
        }
        else
        {
            time = GloryCallbackActivityPayload.Instance.Activity.CallbackRemainTime;
            Dictionary<string, string> parma = new Dictionary<string, string>()
            {
                { "0", Utils.FormatTime(time, true, false, true)},
            };
            _labelLeftTime.text = I2.Loc.ScriptLocalization.GetWithPara("event_active_time_subtitle", parma);
        }
    }
    protected void UpdateTip()
    {
        _rootTipGift.SetActive(false);
        _rootTipLordTitle.SetActive(false);
        GloryCallbackActivityPayload.GloryCallbackActivity activity = GloryCallbackActivityPayload.Instance.Activity;
        if(activity == null)
        {
            return;
        }
        GloryCallbackActivityPayload.GloryCallbackUserData userData = GloryCallbackActivityPayload.Instance.CallbackUser;
        if(userData == null)
        {
            return;
        }
        // Badges depend only on user data, not on which tab is selected.
        _rootTipLordTitle.SetActive(userData.NeedShowLordTitleTip());
        _rootTipGift.SetActive(userData.NeedShowGiftTip());
        bool havedActived = userData.HaveActived();
        // The activation tab, when visible and selected, always shows the countdown.
        if (_allToggle[0].gameObject.activeSelf && _allToggle[0].value)
        {
            _rootLeftTime.SetActive(true);
            _rootActivedTip.SetActive(false);
        }
        else
        {
            if (havedActived)
            {
                _rootLeftTime.SetActive(true);
                _rootActivedTip.SetActive(false);
            }
            else
            {
                _rootLeftTime.SetActive(false);
                _rootActivedTip.SetActive(true);

                // 86400 is the number of seconds in a day. For example, AcitityTime 1,255,000 and
                // CallDays 7 give 1,255,000 − 604,800 = 650,200, and 650,200 / 86400 ≈ 7.53, shown
                // as 8 days.
                long time = activity.AcitityTime - activity.CallDays * 86400;
                int days = Mathf.RoundToInt(time / 86400f);
                Dictionary<string, string> parma = new Dictionary<string, string>()
                {
                    { "0", days.ToString()},
                };
                _labelActivityTime.text = I2.Loc.ScriptLocalization.GetWithPara("event_return_waiting_description", parma);
            }
        }
    }

    protected void OnActivityDataChanged()
    {
        // When the event stops, the dialog closes with a notice instead of refreshing.
        if(!GloryCallbackActivityPayload.Instance.IsRunning())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_event_return_prestige_closed"), null, 3f, false);
            UIManager.inst.CloseDlg();
            return;
        }
        UpdateTip();
    }

    protected void OnPointChanged()
    {
        UpdateTip();
    }

    protected void OnClaimLoginReward(object data)
    {
        UpdateTip();
    }

    protected void OnSecondTick(int time)
    {
        UpdateTime();
    }

    public void OnToggleChanged()
    {
        // All four content views are MonoBehaviours. Each is hidden first, then only the one whose
        // toggle is on and visible is shown again.
        foreach(var content in _contents.Values)
        {
            MonoBehaviour mb = content as MonoBehaviour;
            (mb).gameObject.SetActive(false);
        }
        foreach(var pair in _contents)
        {
            if(pair.Key.value && (pair.Key).gameObject.activeSelf)
            {
                MonoBehaviour mb = pair.Value as MonoBehaviour;
                (mb).gameObject.SetActive(true);
            }
        }
        UpdateTip();
    }
}
