/*
 * Lets the player fill each grade's booth of rewards. OnOpen requests the pool. OnPoolLoaded
 * groups the candidates by grade, hands each grade (lowest first) to the next render with its slot
 * count, and hides the spare renders. Each time a booth fills, RefreshConfirm re-checks all shown
 * renders. OnConfirmClick gathers their picks in render order and posts them; on success it closes
 * the popup and passes the list to SelectionCompleteHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// The tavern wheel's reward picker: one tab per reward grade of the current wheel group, each
/// filling a fixed number of booth slots from the grade's candidates. The candidate pool and slot
/// counts come from "tavernWheel:getUserData" ("pool": main ids, "grade_slots": {grade: count});
/// confirming saves the picks with "tavernWheel:setRewards" and hands them to the opener.
/// </summary>
public class SelectRewardsPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public List<long> rewards;
        public Action<List<long>> SelectionCompleteHandler;
    }

    const int DEFAULT_SLOTS = 4;

    public RewardSelectionRender[] gradeRenders;
    public UIButton confirmButton;

    private Parameter _param;
    private List<RewardSelectionRender> _shown = new List<RewardSelectionRender>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        // Confirm stays off until the pool has loaded and every booth is full.
        if (confirmButton != null)
            confirmButton.isEnabled = false;
        MessageHub.inst.GetPortByAction("tavernWheel:getUserData").SendRequest(null, OnPoolLoaded, true);
    }

    private void OnPoolLoaded(bool ret, object data)
    {
        // Unity's == reports a destroyed popup as null, so a reply that arrives after the popup is
        // gone is ignored.
        if (!ret || this == null)
            return;
        Hashtable table = data as Hashtable;
        ArrayList pool = table != null ? table["pool"] as ArrayList : null;
        Hashtable slots = table != null ? table["grade_slots"] as Hashtable : null;
        if (pool == null || gradeRenders == null)
            return;

        // Candidates grouped by grade number.
        SortedDictionary<int, List<MainRewardMap>> byGrade = new SortedDictionary<int, List<MainRewardMap>>();
        foreach (object entry in pool)
        {
            long mainId = 0;
            if (!DB.DatabaseTools.UpdateData(entry, ref mainId))
                continue;
            TavernWheelMainInfo main = ConfigManager.inst.DB_TavernWheelMain.Get(mainId);
            if (main == null || main.rewards == null)
                continue;
            TavernWheelGradeInfo grade = ConfigManager.inst.DB_TavernWheelGrade.Get(main.gradeId);
            // Main entries whose grade is not found are grouped under grade 0.
            int gradeNumber = grade != null ? grade.grade : 0;
            if (!byGrade.ContainsKey(gradeNumber))
                byGrade.Add(gradeNumber, new List<MainRewardMap>());
            byGrade[gradeNumber].Add(new MainRewardMap { mainId = mainId, rewards = main.rewards });
        }

        int index = 0;
        // SortedDictionary yields the grades in ascending order. Grades beyond the number of
        // renders are not shown.
        foreach (KeyValuePair<int, List<MainRewardMap>> pair in byGrade)
        {
            if (index >= gradeRenders.Length)
                break;
            RewardSelectionRender render = gradeRenders[index++];
            List<Reward> rewardList = new List<Reward>();
            foreach (MainRewardMap map in pair.Value)
                rewardList.Add(map.rewards);
            // Slots default to 4 and are overridden by grade_slots, keyed by the grade as text;
            // for example, {"3": 2} gives grade 3 two slots.
            long count = DEFAULT_SLOTS;
            if (slots != null)
                DB.DatabaseTools.UpdateData(slots, pair.Key.ToString(), ref count);
            render.OnBoothFullHandler = OnBoothFull;
            if (_param != null && _param.rewards != null)
                render.Show(_param.rewards, rewardList, pair.Value, (int)count, pair.Key);
            else
                render.Show(rewardList, pair.Value, (int)count, pair.Key);
            _shown.Add(render);
        }
        for (; index < gradeRenders.Length; index++)
            gradeRenders[index].Hide();
        RefreshConfirm();
    }

    private void OnBoothFull(RewardSelectionRender render)
    {
        RefreshConfirm();
    }

    private void RefreshConfirm()
    {
        if (confirmButton == null)
            return;
        // With no grade shown the button stays off; otherwise every booth must be full.
        bool full = _shown.Count > 0;
        foreach (RewardSelectionRender render in _shown)
            full &= render.isBoothPanelFull();
        confirmButton.isEnabled = full;
    }

    public void OnConfirmClick()
    {
        List<long> selected = new List<long>();
        foreach (RewardSelectionRender render in _shown)
        {
            // Fullness is checked again at click time; an unfilled booth shows a toast and nothing
            // is sent.
            if (!render.isBoothPanelFull())
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_tavern_wheel_reward_select"));
                return;
            }
            selected.AddRange(render.SelectedItems);
        }
        Hashtable postData = new Hashtable();
        postData["rewards"] = new ArrayList(selected);
        MessageHub.inst.GetPortByAction("tavernWheel:setRewards").SendRequest(postData, (ret, data) =>
        {
            if (!ret)
                return;
            // The handler is read before the popup closes and called after it closes.
            Action<List<long>> handler = _param != null ? _param.SelectionCompleteHandler : null;
            UIManager.inst.ClosePopup(ID);
            if (handler != null)
                handler(selected);
        }, true);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        foreach (RewardSelectionRender render in _shown)
        {
            // The handler is removed before release so that a released render no longer calls back
            // into this popup.
            render.OnBoothFullHandler = null;
            render.Release();
        }
        _shown.Clear();
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
