/*
 * Popup for tracking one enemy alliance, whose id arrives in its Parameter. On show it remembers
 * the cost label's colour, subscribes to the per-second oscillator and draws everything from the
 * payload's shared TrackData. Hiding unsubscribes and returns the member slots to the pool. The
 * member list, alliance header and last-refresh text are redrawn on show and after a successful
 * refresh or track start. The track and tracked panels, countdowns and refresh button are updated
 * every second. Starting a track goes through the payload, or opens the store when gold is short.
 */
using UI;
using UnityEngine;
using System;
using System.Collections.Generic;

public class AllianceWarTrackPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long oppAllianceId;
    }

    [SerializeField]
    private AllianceSymbol _allianceSymbol;
    [SerializeField]
    private UILabel _labelAllianceName;
    [SerializeField]
    private UILabel _labelLeaderName;
    [SerializeField]
    private UILabel _labelAllianceMemberCount;
    [SerializeField]
    private GameObject _objTrack;
    [SerializeField]
    private GameObject _objTracked;
    [SerializeField]
    private UILabel _labelTrackDescription;
    [SerializeField]
    private UILabel _labelTrackCost;
    [SerializeField]
    private UILabel _labelTrackingDescription1;
    [SerializeField]
    private UILabel _labelTrackingDescription2;
    [SerializeField]
    private UILabel _labelTrackingDescription3;
    [SerializeField]
    private UILabel _labelTrackingRefresh;
    [SerializeField]
    private UIButton _buttonTrackingRefresh;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UIGrid _grid;
    [SerializeField]
    private GameObject _itemPrefab;
    private Dictionary<int, AllianceWarTrackSlot> _itemDict = new Dictionary<int, AllianceWarTrackSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();
    private long _oppAllianceId;
    private Color _trackCostOriginColor;
    /// <summary>
    /// Scratch parameters for localized strings, shared by several methods; each use clears it
    /// first.
    /// </summary>
    private Dictionary<string, string> keyParam = new Dictionary<string, string>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter parameter = orgParam as Parameter;
        if (parameter != null)
        {
            // When the parameter is not of this type, the id keeps its previous value.
            _oppAllianceId = parameter.oppAllianceId;
        }

        // Captured before any update can turn the label red, so the colour can be restored when
        // gold is enough again.
        _trackCostOriginColor = _labelTrackCost.color;
        AddEventHandler();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
        ClearData();
    }

    public void OnCloseClicked()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnRefreshClicked()
    {
        // The popup is redrawn only when the load succeeds.
        AllianceWarPayload.Instance.LoadTrack(_oppAllianceId, (bool ret, object data) => { 
            if (ret)
            {
                UpdateUI();
            }
        });
    }

    public void OnTrackClicked()
    {
        // Gold is checked before the war state, so a player short of gold is sent to the store
        // even before the war has started.
        if (!AllianceWarPayload.Instance.TrackData.IsGoldEnough2Track)
        {
            OperationTrace.TraceClickGetMoreButton(name);
            OnCloseClicked();
            Utils.ShowIAPStore(null);
            return;
        }
        if (!AllianceWarPayload.Instance.IsAllianceWarStarted)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_trace_not_ready")); 
            return;
        }

        AllianceWarPayload.Instance.StartTrack(_oppAllianceId, (bool ret, object data) => {
            if (ret)
            {
                UpdateUI();
            }
        });
    }

    private void ClearData()
    {
        foreach(var item in _itemDict)
        {
            GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }

        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        _grid.repositionNow = true;
        _grid.Reposition();
        _scrollView.ResetPosition();
    }

    private AllianceWarTrackSlot GenerateSlot()
    {
        _itemPool.Initialize(_itemPrefab, _grid.gameObject);
        _itemPrefab.SetActive(false);
        GameObject go = _itemPool.AddChild(_grid.gameObject);
        // Each slot is drawn at 0.88 times the scale it comes out of the pool with.
        go.transform.localScale = go.transform.localScale * 0.88f;
        go.SetActive(true);
        AllianceWarTrackSlot obj = go.GetComponent<AllianceWarTrackSlot>();
        return obj;
    }

    private void UpdateUI()
    {
        ShowMemberContent();
        ShowMainContent();
        UpdateBottomContent();
        // The last-refresh text is set only here, not on the per-second tick.
        UpdateBottomContentOnce();
    }

    private void ShowMemberContent()
    {
        ClearData();
        
        List<AllianceWarTrackData.TrackMemberData> memberList = AllianceWarPayload.Instance.TrackData.MemberDataList;
        if (memberList != null)
        {
            // Sorts the payload's shared member list in place, highest power first, so the slots
            // are added in that order.
            memberList.Sort(delegate(AllianceWarTrackData.TrackMemberData dataA, AllianceWarTrackData.TrackMemberData dataB)
            {
                return dataB.Power.CompareTo(dataA.Power);
            });
            for (int i = 0; i < memberList.Count; i++)
            {
                AllianceWarTrackSlot slot = GenerateSlot();
                slot.SetData(memberList[i]);
                _itemDict.Add(i, slot);
            }
        }

        Reposition();
    }

    private void ShowMainContent()
    {
        DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(_oppAllianceId);
        if (allianceData != null)
        {
            _allianceSymbol.SetSymbols(allianceData.allianceSymbolCode);
            _labelAllianceName.text = allianceData.allianceFullName;
            // The leader's name comes from the tracked members, matched by the alliance creator's
            // uid. It is empty when the leader is not among them.
            _labelLeaderName.text = AllianceWarPayload.Instance.TrackData.GetByTrackingName(allianceData.creatorId);
            _labelAllianceMemberCount.text = allianceData.memberCount.ToString();
        }
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    private void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }

    private void OnSecondEvent(int time)
    {
        UpdateBottomContent();
    }

    private void UpdateBottomContentOnce()
    {
        // Shows the largest whole unit since the last refresh. For example, 90061 s is 25 hours,
        // so 1 day; 7300 s is 2 hours; 30 s gives 0 minutes and is shown as 1 minute.
        long timeDiff = NetServerTime.inst.ServerTimestamp - AllianceWarPayload.Instance.TrackData.LastRefreshTime;
        long day = (timeDiff / 3600) / 24;
        long hour = (timeDiff / 3600) % 24;
        long min = (timeDiff % 3600) / 60;
        keyParam.Clear();
        if (day > 0)
        {
            keyParam.Add("0", day.ToString() + Utils.XLAT("chat_time_day"));
        }
        else if (hour > 0)
        {
            keyParam.Add("0", hour.ToString() + Utils.XLAT("chat_time_hour"));
        }
        else
        {
            keyParam.Add("0", (min > 0 ? min.ToString() : "1") + Utils.XLAT("chat_time_min"));
        }
        _labelTrackingDescription1.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_warfare_tracking_time_cd", keyParam);
    }

    private void UpdateBottomContent()
    {
        // Exactly one of the two panels is visible, chosen by whether tracking is active.
        NGUITools.SetActive(_objTrack, !AllianceWarPayload.Instance.TrackData.IsTracking);
        NGUITools.SetActive(_objTracked, AllianceWarPayload.Instance.TrackData.IsTracking);
        if (!AllianceWarPayload.Instance.TrackData.IsTracking)
        {
            keyParam.Clear();
            keyParam.Add("0", AllianceWarPayload.Instance.TrackData.TrackingDuration.ToString());
            _labelTrackDescription.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_warfare_view_position_description", keyParam);
            _labelTrackCost.text = AllianceWarPayload.Instance.TrackData.TrackCost.ToString();
            _labelTrackingRefresh.text = Utils.XLAT("id_uppercase_refresh");
        }
        else
        {
            _labelTrackingDescription2.text = Utils.XLAT("alliance_warfare_position_see_description");
            keyParam.Clear();
            keyParam.Add("0", AllianceWarPayload.Instance.TrackData.StartTracker);
            // The second parameter is the remaining tracking time, from end time minus server
            // time.
            keyParam.Add("1", Utils.FormatTime((AllianceWarPayload.Instance.TrackData.TrackEndTime - NetServerTime.inst.ServerTimestamp), true, false, true));
            _labelTrackingDescription3.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_warfare_tracking_notice", keyParam);
            // While the refresh cooldown runs, the refresh text is followed by the seconds left,
            // such as "(42)".
            long timeDiff = AllianceWarPayload.Instance.TrackData.NextRefreshTime - NetServerTime.inst.ServerTimestamp;
            if (timeDiff > 0)
            {
                _labelTrackingRefresh.text = string.Format("{0}({1})", Utils.XLAT("id_uppercase_refresh"), timeDiff);
            }
            else
            {
                _labelTrackingRefresh.text = Utils.XLAT("id_uppercase_refresh");
            }
        }

        // The button is enabled once server time reaches the next refresh time, so a next refresh
        // time of 0 leaves it enabled.
        _buttonTrackingRefresh.isEnabled = NetServerTime.inst.ServerTimestamp >= AllianceWarPayload.Instance.TrackData.NextRefreshTime;

        // The cost turns red when gold is below the cost, and otherwise gets back the colour saved
        // in OnShow.
        if (!AllianceWarPayload.Instance.TrackData.IsGoldEnough2Track)
        {
            _labelTrackCost.color = Color.red;
        }
        else
        {
            _labelTrackCost.color = _trackCostOriginColor;
        }
    }
}
