/*
 * Tracks quest completion and claiming on the client side. Init subscribes UpdateHandler to the
 * quest store's change event. Each change runs through NoticeQuestFinish, which raises the
 * completion events for quests at status 1 and refreshes the recommended quest id. The Claim
 * methods send single, timer and group quest rewards to the server; on a successful reply they
 * play the claim sound and fill and run the reward collection animation. A separate string-to-long
 * table is reached through GetValue and SetValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DB;
using UI;

public class QuestManager
{
	/// <summary>
	/// Key-value table: GetValue inserts a missing key with 0, and SetValue only overwrites keys
	/// already present.
	/// </summary>
	public Dictionary<string, long> datas;

	/// <summary>
	/// Every raiser in this class checks for null before invoking, so raising with no subscribers
	/// does nothing.
	/// </summary>
	public event Action<long> OnQuestCompleted;
	public event Action<long> OnRecommendQuestChanged;
	public event Action<int> OnQuestCompletedCountChanged;
	public event Action<QuestRewardAgent> OnQuestClaimed;

	public event Action<long> OnAllianceQuestStart;
	public event Action<long> OnAllianceQuestEnd;

	public Dictionary<string, long>.KeyCollection keys
	{
		get
		{
			return datas.Keys;
		}
	}

	/// <summary>
	/// -1 means no recommended quest; only ResetRecommendedQuest assigns it.
	/// </summary>
	long _recommendQuest = -1;

	/// <summary>
	/// if value = -1, not have avabile quest
	/// </summary>
	/// <value>The recommend quest ID.</value>
	public long RecommendQuestID
	{
		get
		{
			return _recommendQuest;
		}
	}

	/// <summary>
	/// Scans every local timer quest and keeps overwriting the result, so it returns the last
	/// active id in list order, or -1 when none is active.
	/// </summary>
	public long GetStartingAllianceQuest()
	{
		List<long> totalQuest = DBManager.inst.DB_Local_TimerQuest.GetTotalQuests();
		long activeQuestId = -1;
		foreach(var questID in totalQuest)
		{
			var questData = DBManager.inst.DB_Local_TimerQuest.Get(questID);
			if(questData.status == TimerQuestData.QuestStatus.STATUS_ACTIVE)
			{
				activeQuestId = questID;
			}
		}
		return activeQuestId;
	}

	/// <summary>
	/// Only forwards the id to subscribers; the manager keeps no alliance quest state of its own.
	/// </summary>
	public void Public_StartAllianceQuest( long questId)
	{
		if (OnAllianceQuestStart != null)
		{
			OnAllianceQuestStart (questId);
		}
	}

	public void Public_AllianceQuestEnd(long questId)
	{
		if( OnAllianceQuestEnd != null)
		{
			OnAllianceQuestEnd(questId);
		}
	}

	/// <summary>
	/// Removing before adding leaves exactly one subscription when Init runs more than once,
	/// because removing a handler that isn't attached has no effect.
	/// </summary>
	public void Init()
	{
		RemoveEventHandler();
		DBManager.inst.DB_Quest.onDataChanged += UpdateHandler;
	}

	void AddEventHandler()
	{
		DBManager.inst.DB_Quest.onDataChanged += UpdateHandler;
	}

	/// <summary>
	/// Forwards every change; NoticeQuestFinish then ignores quests whose status is not 1.
	/// </summary>
	void UpdateHandler(long questId)
	{
		QuestData2 quest = DBManager.inst.DB_Quest.Get(questId);

		NoticeQuestFinish(quest);
	}

	void RemoveEventHandler()
	{
		DBManager.inst.DB_Quest.onDataChanged -= UpdateHandler;
	}

	public void LoadData(object data)
	{
	}

	/// <summary>
	/// Gets its result from DB_Quest.RecommendQuest: that quest's id, or -1 when the store has
	/// none. It raises OnRecommendQuestChanged on every call, even when the id is unchanged.
	/// </summary>
	void ResetRecommendedQuest()
	{
		QuestData2 newQuest = DBManager.inst.DB_Quest.RecommendQuest;
		_recommendQuest = -1;

		if(newQuest != null && _recommendQuest != newQuest.QuestID)
		{
			_recommendQuest = newQuest.QuestID;
		}

		if(OnRecommendQuestChanged != null)
		{
			OnRecommendQuestChanged(_recommendQuest);
		}
	}

	/// <summary>
	/// Chooses the server action by where the id is found. An empire quest of type 1 or 2 uses the
	/// empire action, and its local Claim runs before the request is sent. An id missing from
	/// DB_Quest but present in the local timer store uses the timer action.
	/// </summary>
	public void ClaimQuest(long questId)
	{
		// A known quest that is not at status 1 stops here. An id unknown to DB_Quest continues to
		// the timer lookup.
		QuestData2 quest = DBManager.inst.DB_Quest.Get(questId);

		//valid status
		if (quest != null && quest.Status != 1)
			return;

		string actionName = string.Empty;

		//Find out the quest data is empire or timer
		TimerQuestData time = DBManager.inst.DB_Local_TimerQuest.Get(questId);
		if (quest != null)
		{
			switch(quest.Type)
			{
			case 1:
			case 2:
				actionName = "Quest:collectEmpireQuestReward";
				break;
			}

			//optimism fast update?
			quest.Claim();
		}
		else if (time != null)
		{
			actionName = "Quest:collectTimerQuestReward";
		}

		// The request carries the quest id and the player's city id; all reward handling below
		// runs only when ret is true.
		MessageHub.inst.GetPortByAction(actionName).SendRequest(Utils.Hash(
			"quest_id",questId,
			"city_id", PlayerData.inst.cityId), delegate (bool ret, object data) {

				if (ret)
				{
					// Prefers the empire quest's reward agent, then the timer quest's; stays null
					// when the id is in neither store.
					QuestRewardAgent rewardAgent = null;
					if (quest != null)
					{
						rewardAgent = quest.RewardAgent;
					}
					else if (time != null)
					{
						rewardAgent = time.RewardAgent;
					}

					// Claim listeners are raised first, then the completed count is re-read, then
					// the recommendation is recomputed in case the claimed quest was the
					// recommended one.
					SendClaimEventHandler(rewardAgent);

					//update quest count
					if (OnQuestCompletedCountChanged != null)
					{
						OnQuestCompletedCountChanged(GetCompleteQuestsNumber());
					}

					//if the claim is a recommended quest, need remove it.
					ResetRecommendedQuest();

					AudioManager.Instance.PlaySound("sfx_claim",false);
					RewardsCollectionAnimator.Instance.Clear();
					// The animation is built from quest config rather than server data: up to two
					// item rewards with non-zero ids, and up to five resource payouts with
					// positive amounts. Example: Food_Payout 500 with every other field 0 adds one
					// Food entry of 500 and no items.
					QuestInfo config = ConfigManager.inst.DB_Quest.GetData(questId);
					if(config.Reward_ID_1 != 0)
					{
						long key1 = config.Reward_ID_1;
						int value1 = config.Reward_Value_1;
						var item1 = ConfigManager.inst.DB_Items.GetItem(key1);
						ItemRewardInfo.Data data1 = new ItemRewardInfo.Data();
						data1.count = value1;
						data1.icon = item1.ImagePath;
						RewardsCollectionAnimator.Instance.items.Add(data1);
					}

					if(config.Reward_ID_2 != 0)
					{
						int key2 = config.Reward_ID_2;
						int value2 = config.Reward_Value_2;
						var item2 = ConfigManager.inst.DB_Items.GetItem(key2);
						ItemRewardInfo.Data data2 = new ItemRewardInfo.Data();
						data2.count = value2;
						data2.icon = item2.ImagePath;
						RewardsCollectionAnimator.Instance.items.Add(data2);
					}

					if(config.Food_Payout > 0)
					{
						ResRewardsInfo.Data foodData = new ResRewardsInfo.Data();
						foodData.count = config.Food_Payout;
						foodData.rt = ResRewardsInfo.ResType.Food;
						RewardsCollectionAnimator.Instance.Ress.Add( foodData );
					}
					if(config.Silver_Payout > 0)
					{
						ResRewardsInfo.Data silverData = new ResRewardsInfo.Data();
						silverData.count = config.Silver_Payout;
						silverData.rt = ResRewardsInfo.ResType.Silver;
						RewardsCollectionAnimator.Instance.Ress.Add( silverData );
					}
					if(config.Ore_Payout > 0)
					{
						ResRewardsInfo.Data OreData = new ResRewardsInfo.Data();
						OreData.count = config.Ore_Payout;
						OreData.rt = ResRewardsInfo.ResType.Ore;
						RewardsCollectionAnimator.Instance.Ress.Add( OreData );
					}
					if(config.Wood_Payout > 0)
					{
						ResRewardsInfo.Data woodData = new ResRewardsInfo.Data();
						woodData.count = config.Wood_Payout;
						woodData.rt = ResRewardsInfo.ResType.Wood;
						RewardsCollectionAnimator.Instance.Ress.Add( woodData );
					}
					if(config.Gold_PayOut > 0)
					{
						ResRewardsInfo.Data coinData = new ResRewardsInfo.Data();
						coinData.count = config.Gold_PayOut;
						coinData.rt = ResRewardsInfo.ResType.Coin;
						RewardsCollectionAnimator.Instance.Ress.Add( coinData );
					}

					RewardsCollectionAnimator.Instance.CollectResource();
					RewardsCollectionAnimator.Instance.CollectItems();
				}

			}, true);

	}


	/// <summary>
	/// Opens the NPC dialog popup with the handler as its close handler. With a null or empty list,
	/// the handler runs at once, so the caller's next step is not skipped.
	/// </summary>
	void OpenNpcDialog(List<long> dialgos, Action handler = null)
	{
		if(null != dialgos && dialgos.Count > 0)
		{
			NpcDialogPopup.Parameter data = new NpcDialogPopup.Parameter();
			data.dialogIds = dialgos;
			data.onCloseHandler = handler;
			UIManager.inst.OpenPopup("GroupQuest/NpcDialogPopup", data);
		}
		else
		{
			if(null != handler)
			{
				handler();
			}
		}
	}

	/// <summary>
	/// Sorts each reward into one of two groups. Texture-backed consumables go to the item list.
	/// Resource rewards go to the resource list, with their type mapped through
	/// ResRewardsInfo.GetEnumType. Any other reward kind is not shown.
	/// </summary>
	void DisplayReward(List<QuestReward> rewards)
	{
		AudioManager.Instance.PlaySound("sfx_claim",false);
		RewardsCollectionAnimator.Instance.Clear();

		for (int i = 0; i < rewards.Count; ++i)
		{
			QuestReward reward = rewards[i];
			if(reward.IsTexture && reward is ConsumableReward)
			{
				var item = new ItemRewardInfo.Data();
				item.count = reward.GetValue();
				item.icon = reward.GetRewardIconName();
				RewardsCollectionAnimator.Instance.items.Add( item );
			}
			else if(reward is ResourceReward)
			{
				var resource = reward as ResourceReward;
				ResRewardsInfo.Data resourceData = new ResRewardsInfo.Data();
				resourceData.count = reward.GetValue();
				resourceData.rt = ResRewardsInfo.GetEnumType(resource.type);
				RewardsCollectionAnimator.Instance.Ress.Add( resourceData );
			}
		}

		RewardsCollectionAnimator.Instance.CollectResource();
		RewardsCollectionAnimator.Instance.CollectItems();
	}

	/// <summary>
	/// Shows the quest's own Rewards list, then its dialogues, then runs handler. In debug test
	/// mode this happens without contacting the server; otherwise it happens only after a
	/// successful reply.
	/// </summary>
	public void ClaimGroupItemQuest(long questId, Action handler)
	{
		QuestData2 questData = DBManager.inst.DB_Quest.Get(questId);
		var rewards = QuestGroupReward.CreateReward(questId);

		if(Utils.IsDebugTest)
		{
			DisplayReward(questData.Rewards);
			OpenNpcDialog(questData.Info.GetDialogues() , handler);
		}
		else
		{
			string actionName = "Quest:collectGroupQuestMainReward";
			MessageHub.inst.GetPortByAction (actionName).SendRequest (Utils.Hash (
				"quest_id", questId), delegate (bool ret,	object data) {

					if(ret)
					{
						DisplayReward(questData.Rewards);
						OpenNpcDialog(questData.Info.GetDialogues() , handler);
					}

				},true);
		}
	}

	public void ClaimGroupQuestV2()
	{
		// Any one child quest is enough to find the parent group config, so the first entry is
		// used; an empty list returns before any lookup.
		List<QuestData2> questDatas = DBManager.inst.DB_Quest.GroupQuests;

		if(questDatas.Count < 1)
			return;

		// 使用任意一个子任务就可以读取主任务数据
		QuestGroupInfo questData = ConfigManager.inst.DB_QuestGroup.GetData( questDatas[0].Info.groupId );
		var rewards = QuestGroupReward.CreateReward(questDatas[0].QuestID);

		if(Utils.IsDebugTest)
		{
			DisplayReward(questData.GetRewards());
			OpenNpcDialog(questData.GetDialogues() , OpenGroupQuest);
		}
		else
		{
			// The completion check applies only to the server path; the debug branch displays
			// rewards even for an unfinished group.
			if(! DBManager.inst.DB_Quest.IsGroupQuestsComplete())
				return;

			string actionName = "Quest:collectGroupQuestReward";
			MessageHub.inst.GetPortByAction (actionName).SendRequest (Utils.Hash (
				"group_id", DBManager.inst.DB_Quest.CurrentGroupQuestID), delegate (bool ret,	object data) {

					if(ret)
					{
						DisplayReward(questData.GetRewards());
						OpenNpcDialog(questData.GetDialogues() , OpenGroupQuest);
					}

				},true);
		}
	}

	/// <summary>
	/// Opens the group quest popup only while at least one group quest exists; ClaimGroupQuestV2
	/// passes it as the close handler of the NPC dialog.
	/// </summary>
	public void OpenGroupQuest()
	{
		List<QuestData2> questDatas = DBManager.inst.DB_Quest.GroupQuests;

		if(questDatas.Count < 1)
			return;

		UIManager.inst.OpenPopup ("GroupQuest/GroupQuestPopupV2", null);
	}

	public void ClaimGroupQuest(Action onSuccess)
	{
		List<QuestData2> questDatas = DBManager.inst.DB_Quest.GroupQuests;

		if(questDatas.Count < 1)
			return;

		// Rewards are built before the request from the first child quest's id; in the reply each
		// one is cast to ConsumableReward and shown as an item looked up by its internal id.
		var rewards = QuestGroupReward.CreateReward(questDatas[0].QuestID);

		if(! DBManager.inst.DB_Quest.IsGroupQuestsComplete())
			return;

		string actionName = "Quest:collectGroupQuestReward";
		MessageHub.inst.GetPortByAction (actionName).SendRequest (Utils.Hash (
			"group_id", DBManager.inst.DB_Quest.CurrentGroupQuestID
		), delegate (bool ret,	object data) {

			if(ret)
			{
				AudioManager.Instance.PlaySound("sfx_claim",false);
				RewardsCollectionAnimator.Instance.Clear();

				for (int i = 0; i < rewards.Count; ++i)
				{
					var item = new ItemRewardInfo.Data();
					var reward = rewards[i]  as ConsumableReward;
					long itemId = reward.consumableItem.internalId;
					int count = reward.value;
					var itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
					item.count = count;
					item.icon = itemInfo.ImagePath;
					RewardsCollectionAnimator.Instance.items.Add( item );
				}

				RewardsCollectionAnimator.Instance.CollectResource();
				RewardsCollectionAnimator.Instance.CollectItems();

				if(onSuccess != null)
				{
					onSuccess();
				}
			}

		},true);
	}

	public void SendClaimEventHandler(QuestRewardAgent agent)
	{
		if (OnQuestClaimed != null)
		{
			OnQuestClaimed(agent);
		}
	}

	public void PlayEffect(int questId, Transform target, bool playMax = true)
	{
	}

	public void RemoveQuestFromObserver(QuestData2 quest)
	{
	}

	/// <summary>
	/// A null key gets long.MinValue as a sentinel. A missing key is inserted with 0, so a later
	/// SetValue on it succeeds. Example: GetValue("x") on an empty table returns 0, and
	/// SetValue("x", 5) then returns true.
	/// </summary>
	public long GetValue(string key)
	{
		if (key == null)
			return long.MinValue;

		if (datas.ContainsKey(key))
			return datas[key];

		datas.Add(key, 0);
		return 0;
	}

	/// <summary>
	/// Returns false and changes nothing for a key that was never read through GetValue.
	/// </summary>
	public bool SetValue(string key, long value)
	{

		if (datas.ContainsKey(key))
		{
			datas[key] = value;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Gets the complete quests number.
	/// </summary>
	/// <returns>The complete quests number.</returns>
	public int GetCompleteQuestsNumber()
	{
		return DBManager.inst.DB_Quest.CompletedCount;
	}

	/// <summary>
	/// Acts only on quests at status 1. It raises OnQuestCompleted, then the new completed count,
	/// and recomputes the recommendation only when the finished quest was the recommended one.
	/// </summary>
	public void NoticeQuestFinish(QuestData2 quest)
	{	
		// quest change to status==1
		if (quest.Status != 1)
			return;
		
		Hashtable extra = new Hashtable {
			{ "quest_id" , quest.QuestID}
		};

		if (OnQuestCompleted != null)
		{
			OnQuestCompleted(quest.QuestID);
		}

		// update quest count
		if (OnQuestCompletedCountChanged != null)
		{
			OnQuestCompletedCountChanged(GetCompleteQuestsNumber());
		}
		
		if (quest.QuestID == _recommendQuest)
		{
			ResetRecommendedQuest();
		}
	}


	/// <summary>
	/// Looks the id up in the quest config first and falls back to the group-main quest config; the
	/// result is null when neither has it.
	/// </summary>
	public QuestInfo GetData(int internalId)
	{
		QuestInfo data = ConfigManager.inst.DB_Quest.GetData (internalId);
		if (data == null)
			data = ConfigManager.inst.DB_QuestGroupMain.GetData (internalId);
		return data;	
	}
}
