/*
 * Popup listing rewards with a caller-supplied title and description, all taken from the Parameter
 * given on open. Reward slots are cloned from a template under the reward grid. The OK button runs
 * onClaimHandler and then requests close, while OnClose runs onCloseHandler. Each handler path
 * clears _param after running, so a later path finds nothing to run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroupQuestRewardsPopup : UI.Popup
{
    public QuestRewardSlotEmpire rewardIcon;
    public UIGrid rewardTabel;
    public UIScrollView scrollView;
    public UIButton claimButton;

    public UILabel title;
    public UILabel tip;

    Parameter _param;

    void UpdateUI()
    {
        CreateRewards(_param.rewards);
        title.text = _param.title;
        tip.text = _param.desc;
    }

    public override void OnOpen(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        // Other parameter types give null here, and UpdateUI needs rewards, title and desc from
        // it.
        _param = orgParam as Parameter;
        UpdateUI();
    }

    public override void OnClose(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        InvokeCloseHandler();
    }

    void InvokeCloseHandler()
    {
        // _param is cleared only when a close handler actually ran.
        if(_param != null && _param.onCloseHandler != null)
        {
            _param.onCloseHandler();
            _param = null;
        }
    }

    public void OnOkButtonPress()
    {
        if (_param != null && _param.onClaimHandler != null)
        {
            // Clearing _param before the close request keeps OnClose from also firing
            // onCloseHandler in the same open.
            _param.onClaimHandler();
            _param = null;
        }
        // Requests close even when no claim handler was set, in which case the close handler can
        // still run.
        OnCloseHandler();
    }

    public void OnCloseHandler()
    {
        UI.UIManager.inst.ClosePopup(ID);
    }

    QuestRewardSlotEmpire GetRewardItem()
    {
        GameObject template = Utils.DuplicateGOB(rewardIcon.gameObject, rewardTabel.transform);
        QuestRewardSlotEmpire item = template.GetComponent<QuestRewardSlotEmpire>();
        Utils.SetActive(template, true);
        return item;
    }

    /// <summary>
    /// Appends slots without clearing earlier ones.
    /// </summary>
    void CreateRewards(List<QuestReward> rewards)
    {
        for (int i = 0; i < rewards.Count; i++)
        {
            QuestReward q = rewards[i];
            QuestRewardSlotEmpire item = GetRewardItem();
            item.Setup(q);
        }
    }

    /// <summary>
    /// Title and desc default to empty strings so the labels never get null; rewards must be set by
    /// the caller.
    /// </summary>
    public class Parameter : UI.Popup.PopupParameter
    {
        public List<QuestReward> rewards;
        public Action onCloseHandler;
        public Action onClaimHandler;
        public string title = string.Empty;
        public string desc = string.Empty;
    }
}
