/*
 * Shows one quest's name, description, icon and a grid of reward slots spawned from a prefab.
 * SetData looks the quest up. Setup then rebuilds the slots, repositions the grid, resets the
 * scroll view and re-subscribes to quest completion, so the panel redraws when this quest
 * completes. Clear destroys the slots and drops the subscription.
 */
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;
using DB;

public class QuestDetail : MonoBehaviour {

	public UILabel questInstructionsTitle;
	public UILabel questInstructions;

	public QuestRewardSlotEmpire rewardPrefab;
	public UIGrid rewardContainer;
	
	public QuestIconRenderer iconRenderer;

	public UIScrollView scrollView;

	QuestData2 questData;

	/// <summary>
	/// Prevents double subscription: AddEventHandler and RemoveEventHandlr each act only when this
	/// flag says they need to.
	/// </summary>
	bool addedHandler = false;

	bool needToReset = false;

	private List<QuestRewardSlotEmpire> _items = new List<QuestRewardSlotEmpire>();

	private void OnSecondEvent(int serverTime)
	{
		
	}

	private void DestroyRewards()
	{
		if (_items.Count > 0)
		{
			for(int i = 0 , count = _items.Count ; i < count ; i++)
			{
				QuestRewardSlotEmpire item = _items[i];
				item.Clear();
				NGUITools.SetActive(item.gameObject, false);
				// Moved out of the grid first because Object.Destroy only takes effect at the end
				// of the frame. Without this, the child would still sit under the grid when
				// Reposition runs later in Setup.
				item.transform.parent = transform;
				GameObject.Destroy(item.gameObject);
			}
			_items.Clear();
		}
	}

	private void Setup()
	{
		questInstructionsTitle.text = ScriptLocalization.Get(questData.Info.Loc_Name,true);
		questInstructions.text = ScriptLocalization.Get(questData.Info.Loc_Desc,true);
		iconRenderer.SetData (questData.QuestID);

		DestroyRewards();
		for (int i = 0; i < questData.Rewards.Count; i++) {
			QuestReward reward = questData.Rewards [i];
			GameObject parent = rewardContainer.gameObject;
			GameObject prefab = rewardPrefab.gameObject;
			GameObject item = NGUITools.AddChild(parent,prefab);
			QuestRewardSlotEmpire slot = item.GetComponent<QuestRewardSlotEmpire>();
			item.SetActive(true);
			slot.Setup(questData.Rewards[i]);
			_items.Add(slot);
		}

		rewardContainer.repositionNow = true;
		rewardContainer.Reposition ();
		scrollView.ResetPosition ();
		RemoveEventHandlr ();
		AddEventHandler();
	}

	private void AddEventHandler()
	{
		if (!addedHandler) {
			addedHandler = true;
			PlayerData.inst.QuestManager.OnQuestCompleted += Refresh;
		}
	}

	private void Refresh(long questId)
	{
		if (questData != null && questId == questData.QuestID) {
			Setup();
		}
		needToReset = true;
	}

	public void SetData(long questId)
	{
		questData = DBManager.inst.DB_Quest.Get (questId);
		// An unknown id leaves the previous content and subscription in place.
		if (questData != null) {
			this.Setup();
		}
	}

	private void RemoveEventHandlr()
	{
		if (addedHandler) {
			addedHandler = false;
			PlayerData.inst.QuestManager.OnQuestCompleted -= Refresh;
		}
	}

	public void Clear()
	{
		DestroyRewards ();
		RemoveEventHandlr ();
	}
}
