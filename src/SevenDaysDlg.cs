/*
 * Runs the seven-day event dialog: a day tab bar picks _day, and a content tab bar switches
 * between the store view and the quest view for that day. Beside them, labels show the player's
 * currency and a countdown. UpdateUI is the single refresh path: it passes _day to whichever
 * detail view is active, rebuilds the per-day badge flags and redraws the timer. OnOpen calls
 * UpdateUI before it subscribes to data, user, per-second and tab events, and OnClose unsubscribes
 * and disposes both detail views.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class SevenDaysDlg : Dialog
{
    public UIButtonBar daysBar;
    public UIButtonBar contentBar;
    public SevenDaysQuestDetail quests;
    public SevenDaysStoreDetail stores;
    public GameObject[] btStatus;
    public GameObject[] viewStatus;
    public UILabel curreny;
    public UILabel title;
    public UILabel timeLabel;
    /// <summary>
    /// Keyed by 1-based day number. Each list holds two flags: index 0 from DB_SevenDays.IsFinih
    /// and index 1 from DB_SevenQuests.IsFinish. A day with both flags false gets no entry.
    /// </summary>
    Dictionary<long, List<bool>> _daysbtStatus = new Dictionary<long, List<bool>>();
    /// <summary>
    /// -1 means no day has been chosen yet, so UpdateUI takes the server's current day. Nothing
    /// sets it back to -1, so a reopened dialog keeps the last selected day.
    /// </summary>
    long _day = -1;

    void OnDaysChange(int index)
    {
        // Tab indexes are 0-based and days are 1-based, so index 2 means day 3; selecting the day
        // already held does nothing.
        if (_day == index + 1)
        {
            return;
        }
        _day = index + 1;
        UpdateUI();
    }

    public void OnIAPClick()
    {
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowNotEnoughGoldTip();
    }

    void ResetBtStatus()
    {
        _daysbtStatus.Clear();
        int totoalDay = DBManager.inst.DB_SevenDays.TotalDays;
        int day = 1;
        for (int i = 0; i < totoalDay; i++)
        {
            bool activeStatus = false;
            activeStatus = DBManager.inst.DB_SevenDays.IsFinih(day);
            List<bool> statusInfo = new List<bool>();
            statusInfo.Add(activeStatus);
            bool questStatus = DBManager.inst.DB_SevenQuests.IsFinish(day);
            statusInfo.Add(questStatus);
            if (activeStatus || questStatus)
            {
                _daysbtStatus.Add(day, statusInfo);
            }
            day++;
        }
        // Badge i belongs to day i + 1 and shows when that day has any finished flag.
        for (int i = 0; i < btStatus.Length; i++)
        {
            bool status = _daysbtStatus.ContainsKey(i + 1);
            NGUITools.SetActive(btStatus[i], status);
        }
        // viewStatus[i] reads flag i of the selected day, so entry 0 follows the store flag and
        // entry 1 the quest flag, and the array must not hold more than two entries. When the day
        // has no entry, every view badge is hidden.
        for (int i = 0; i < viewStatus.Length; i++)
        {
            bool hasData = _daysbtStatus.ContainsKey(_day);
            if (!hasData)
            {
                NGUITools.SetActive(viewStatus[i], hasData);
                continue;
            }
            List<bool> val = _daysbtStatus[_day];
            NGUITools.SetActive(viewStatus[i], val[i]);
        }
    }

    void OnViewChange(int index)
    {
        // Index 0 is the store view and index 1 the quest view; only the view being shown gets
        // SetData.
        NGUITools.SetActive(quests.gameObject, index == 1);
        NGUITools.SetActive(stores.gameObject, index == 0);
        if (index == 1)
        {
            quests.SetData(_day);
        }
        if (index == 0)
        {
            stores.SetData(_day);
        }
    }

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        title.text = ScriptLocalization.Get("event_7_days_title", true);
        UpdateUI();
        AddEventHandler();
    }

    void UpdateUI()
    {
        if (_day == -1)
        {
            _day = DBManager.inst.DB_SevenDays.GetCurrentDay();
            // Converts the 1-based day back to the bar's 0-based index. On first open this runs
            // before AddEventHandler, so OnDaysChange is not subscribed yet.
            daysBar.SelectedIndex = (int) _day - 1;
        }
        // The detail views ignore SetData for the day they already hold, so calling it on every
        // update only rebuilds them when the day changes.
        if (quests.gameObject.activeSelf)
        {
            quests.SetData(_day);
        }
        if (stores.gameObject.activeSelf)
        {
            stores.SetData(_day);
        }
        ResetBtStatus();
        curreny.text = Utils.FormatThousands(PlayerData.inst.hostPlayer.Currency.ToString());
        ResetTime();
    }

    void ResetTime()
    {
        long currentDay = DBManager.inst.DB_SevenDays.GetCurrentDay();
        DB.SevenDaysData currentSevenData = DBManager.inst.DB_SevenDays.GetSevenDaysData(currentDay);
        int seconds = 0;
        if (currentSevenData != null)
        {
            seconds = currentSevenData.RemainTime;
        }

        long remainTime = 0;
        // The colour is red for the current day and for expired days; only a future day switches
        // it to green.
        Color color = Color.red;
        if (_day == currentDay)
        {
            remainTime = seconds;
        }
        else
        {
            // A later day starts (_day - currentDay - 1) whole days after the current day ends.
            // With currentDay 3, 3600 seconds left and _day 5, that is 1 * 86400 + 3600 = 90000
            // seconds. For _day 2 it is -2 * 86400 + 3600, which is negative, so the label reads
            // expired.
            remainTime = (_day - currentDay - 1) * 24 * 3600 + seconds;
        }

        Dictionary<string, string> dicParam = new Dictionary<string, string>();
        string key = string.Empty;
        if (remainTime < 0)
        {
            key = "event_reward_expired";
        }
        else if (_day == currentDay)
        {
            key = "event_7_days_finishes_in_num";
            dicParam.Add("0", Utils.FormatTime(remainTime));
        }
        else
        {
            color = Color.green;
            key = "event_7_days_starts_in_num";
            dicParam.Add("0", Utils.FormatTime(remainTime));
        }

        string _timeMessage = ScriptLocalization.GetWithPara(key, dicParam, true);
        timeLabel.color = color;
        timeLabel.text = _timeMessage;
    }

    void OnProcess(int time)
    {
        ResetTime();
    }

    void AddEventHandler()
    {
        DBManager.inst.DB_SevenDays.onDataChanged += OnDataChange;
        DBManager.inst.DB_SevenQuests.onDataChanged += OnDataChange;
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
        Oscillator.Instance.secondEvent += OnProcess;
        daysBar.OnSelectedHandler += OnDaysChange;
        contentBar.OnSelectedHandler += OnViewChange;
    }

    void OnUserDataUpdate(long uid)
    {
        if (uid == PlayerData.inst.uid)
        {
            UpdateUI();
        }
    }

    void OnDataChange(long day)
    {
        UpdateUI();
    }

    void RemoveEventHandler()
    {
        DBManager.inst.DB_SevenDays.onDataChanged -= OnDataChange;
        DBManager.inst.DB_SevenQuests.onDataChanged -= OnDataChange;
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnProcess;
        }
        daysBar.OnSelectedHandler -= OnDaysChange;
        contentBar.OnSelectedHandler -= OnViewChange;
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        RemoveEventHandler();
        // Disposing resets each view's held day, so the next open rebuilds their rows.
        quests.Dispose();
        stores.Dispose();
    }
}
