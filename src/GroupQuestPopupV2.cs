/*
 * Popup for the current quest group. On open it fills title, name and description from the first
 * quest's group config, builds the reward slots once, binds one pooled row per quest and listens
 * for quest data changes. Closing unsubscribes, disposes the rows and clears the pooled lists.
 * Claiming the group closes this popup and opens a rewards popup whose claim and close handlers
 * both call ClaimGroupQuestV2.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupQuestPopupV2 : UI.Popup {

    public UILabel title;
    public UILabel questName;
    public UILabel questDesc;
    public QuestRewardSlotEmpire rewardIcon;
    public UIGrid rewardTabel;
    public UIScrollView scrollView;
    public UIButton claimButton;
    public GroupQuestItemRenderer itemPrefab;
    public UITable itemGrid;
    public UIScrollView itemsScrollView;

    /// <summary>
    /// Rows are reused by index across refreshes, and disposed and cleared on close.
    /// </summary>
    List< GroupQuestItemRenderer > _items = new List<GroupQuestItemRenderer>();
    List<QuestRewardSlotEmpire> _rewardItems = new List<QuestRewardSlotEmpire>();
    long groupId;
    /// <summary>
    /// Set by the first CreateRewards call and not cleared in OnClose, so reward slots are built
    /// once per instance.
    /// </summary>
    bool isInit = false;
	/// <summary>
	/// Read by the delayed reposition so it does nothing once the popup is destroyed.
	/// </summary>
	bool _isDestroy = false;

	void OnDestroy()
	{
		_isDestroy = true;
	}

    public void OnCloseHandler()
    {
        UI.UIManager.inst.ClosePopup(ID);
    }

    public override void OnOpen(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        UpdateUI();
        DB.DBManager.inst.DB_Quest.onDataChanged += OnDataChange;
    }

    public override void OnClose(UI.UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        DB.DBManager.inst.DB_Quest.onDataChanged -= OnDataChange;
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i].Dispose();
        }
        _items.Clear();

        for (int i = 0; i < _rewardItems.Count; i++)
        {
            _rewardItems[i].Clear();
        }
        _rewardItems.Clear();
    }

    void OnDataChange(long quest)
    {
        // Set here regardless of debug mode, unlike in UpdateUI.
        claimButton.isEnabled =  DB.DBManager.inst.DB_Quest.IsGroupQuestsComplete();
        UpdateUI();
    }
    
    void UpdateUI()
    {
        // In debug test mode the button keeps whatever enabled state it already has.
        if (!Utils.IsDebugTest)
            claimButton.isEnabled = DB.DBManager.inst.DB_Quest.IsGroupQuestsComplete();

        List<QuestData2> quests = DB.DBManager.inst.DB_Quest.GroupQuests;
        if (quests != null && quests.Count > 0)
        {
            QuestInfo questInfo = ConfigManager.inst.DB_Quest.GetData(quests[0].QuestID);
            // Cached for OnClaimGroupHandler, which reads the group config again by this id.
            groupId = questInfo.groupId;
            QuestGroupInfo questGroupInfo = ConfigManager.inst.DB_QuestGroup.GetData(questInfo.groupId);
            title.text = questGroupInfo.RankDesc;
            questName.text = questGroupInfo.LocalName;
            questDesc.text = questGroupInfo.LocalDesc;

            CreateRewards(questGroupInfo.GetRewards());
            for (int i = 0; i < quests.Count; i++)
            {
                QuestData2 data =  quests[i];
                GroupQuestItemRenderer item = GetItem(i);
                item.UpdateUI(data);
            }

			// Deferred so both grids lay out the rows and slots activated this frame; skipped once
			// destroyed.
			Utils.ExecuteInSecs (0.01f, () => {
				if(_isDestroy)
					return;
				rewardTabel.Reposition();
				itemGrid.Reposition ();
			});
        }
    }
    
    public void OnClaimGroupHandler()
    {
        QuestGroupInfo questGroupInfo = ConfigManager.inst.DB_QuestGroup.GetData(groupId);
        GroupQuestRewardsPopup.Parameter param = new GroupQuestRewardsPopup.Parameter();
        param.title =  Utils.XLAT("id_uppercase_congrats");
        param.desc =  Utils.XLAT("quest_first_badge_rewards_description", 0, Utils.GetRomaNumeralsBelowTen((int)questGroupInfo .Rank));
        param.rewards = questGroupInfo.GetRewards();
        // Both handlers point to OnConfirm, so the group is claimed whether the player confirms or
        // closes. GroupQuestRewardsPopup clears its parameter after the claim handler runs, so
        // that path does not claim twice.
        param.onClaimHandler = OnConfirm;
        param.onCloseHandler = OnConfirm;
        // Closes before opening so the rewards popup replaces this one.
        UI.UIManager.inst.ClosePopup(ID);
        UI.UIManager.inst.OpenPopup("GroupQuest/GroupQuestRewardItemDetailPopup", param);
    }

    void OnConfirm()
    {
        PlayerData.inst.QuestManager.ClaimGroupQuestV2();
    }

    /// <summary>
    /// Returns the pooled row at index when one exists. Otherwise it clones the prefab under
    /// itemGrid, appends it and activates it. Example: with 3 pooled rows, index 3 creates a
    /// fourth, and the default -1 always creates a new row.
    /// </summary>
    GroupQuestItemRenderer GetItem(int index = -1)
    {
        if (index > -1 && _items.Count > index)
        {
            return _items[index];
        }

        GameObject template = Utils.DuplicateGOB(itemPrefab.gameObject, itemGrid.transform);
        GroupQuestItemRenderer item = template.GetComponent<GroupQuestItemRenderer>();
        _items.Add(item);
        Utils.SetActive(template, true);
        return item;
    }

    /// <summary>
    /// Clones the reward slot template under the reward grid and activates it.
    /// </summary>
    QuestRewardSlotEmpire GetRewardItem()
    {
        GameObject template = Utils.DuplicateGOB(rewardIcon.gameObject, rewardTabel.transform);
        QuestRewardSlotEmpire item = template.GetComponent<QuestRewardSlotEmpire>();
        Utils.SetActive(template, true);
        return item;
    }

    void CreateRewards(List<QuestReward> rewards)
    {
        if (!isInit)
        {
            isInit = true;

            for (int i = 0; i < rewards.Count; i++)
            {
                QuestReward q = rewards[i];
                QuestRewardSlotEmpire item = GetRewardItem();
                item.Setup(q);
            }
        }
    }

    public class Parameter : UI.Popup.PopupParameter
    {
    }
}
