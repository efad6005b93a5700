/*
 * Shows one alliance timer quest as a table row: name, icon, duration, reward slots, start, claim
 * and speed-up buttons and a progress bar. SetData clears the row and rebuilds it from the local
 * timer-quest store and the alliance quest config; reward slots come from a pool set up on first
 * use. While bound, the row reacts to store updates for its own quest, to alliance quest start and
 * end notices from the quest manager, and, only while the quest is active, to the per-second tick.
 * Clear must run before the row is reused so those subscriptions and slots are dropped.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DB;
using UI;

public class AllianceQuestItemRenderer : MonoBehaviour {

    public QuestIconRenderer render;

    public UILabel questName;

    public UITable rewardContainer;

    public UIButton start;

    public UIButton claim;

    public UIButton speedUp;

    public UIProgressBar progressBar;

    public UILabel remainTime;

    public UILabel totalTime;

    public QuestRewardSlotEmpire rewardItemPrefab;

    private long questId;

    public GameObject normalContent;

    public GameObject openCopntent;

    private int _selectedIndex;

    public UIScrollView scroll;

    public UITable tabel;

    public GameObject itemRoot;

    bool init = false;
    GameObjectPool pool = new GameObjectPool();

    List<QuestRewardSlotEmpire> rewards = new List<QuestRewardSlotEmpire>();


    /// <summary>
    /// Zero shows the normal content and any other value the expanded content; ResetView runs only
    /// when the value actually changes.
    /// </summary>
    public int SelectedIndex
    {
        get
        {
            return this._selectedIndex;
        }
        set
        {
            if (this._selectedIndex != value)
            {
                this._selectedIndex = value;
                this.ResetView();
            }
        }
    }


    /// <summary>
    /// Clear runs before the rebuild, so binding the row to another quest drops the previous
    /// quest's reward slots and event handlers.
    /// </summary>
    public void SetData(long questId)
    {
        this.questId = questId;
        this.Clear();
        UpdateUI();
    }

    private void ResetView()
    {
        NGUITools.SetActive(this.normalContent, false);
        NGUITools.SetActive(this.openCopntent, false);
        if (SelectedIndex == 0)
        {
            NGUITools.SetActive(this.normalContent, true);
        }
        else
        {
            NGUITools.SetActive(this.openCopntent, true);
        }
    }

    private void UpdateUI()
    {
        if (!init)
        {
            init = true;
            pool.Initialize(rewardItemPrefab.gameObject, itemRoot);
        }
        UpdateUIState();

        RefreshNormal();

        AddEventHandler();
        // Fills the time label and bar at once instead of waiting for the next tick.
        this.RefreshProgressBar(0);
    }

    private void UpdateUIState()
    {

        var quest = DBManager.inst.DB_Local_TimerQuest.Get(questId);
        // The cast expects the quest's present to be an AllianceQuestUIPresent; its Refresh runs
        // before NeedUpgardeBar is read below.
        AllianceQuestUIPresent present = quest.Present as AllianceQuestUIPresent;
        present.Refresh();

        TimerQuestData.QuestStatus questStatus = quest.status;
        // A collected quest hides every action button, the total time and the bar.
        if (questStatus == TimerQuestData.QuestStatus.STATUS_COLLECTED)
        {
            NGUITools.SetActive(this.start.gameObject, false);
            NGUITools.SetActive(this.speedUp.gameObject, false);
            NGUITools.SetActive(this.totalTime.gameObject, false);
            NGUITools.SetActive(this.progressBar.gameObject, false);
            NGUITools.SetActive(this.claim.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(this.start.gameObject, !present.NeedUpgardeBar);
            NGUITools.SetActive(this.speedUp.gameObject, present.NeedUpgardeBar);
            NGUITools.SetActive(this.progressBar.gameObject, present.NeedUpgardeBar);
            NGUITools.SetActive(this.claim.gameObject, quest.status == TimerQuestData.QuestStatus.STATUS_COMPLETED);
            // This later SetActive on the start button is the one that takes effect, so it shows
            // only for an inactive quest; the total time follows the same rule.
            NGUITools.SetActive(this.start.gameObject, (quest.status == TimerQuestData.QuestStatus.STATUS_INACTIVE));
            NGUITools.SetActive(this.totalTime.gameObject, (quest.status == TimerQuestData.QuestStatus.STATUS_INACTIVE));
        }

        // Removing before adding keeps at most one tick subscription, since this method runs again
        // on each store update for the quest; a quest that is no longer active stops receiving
        // ticks.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= new System.Action<int>(RefreshProgressBar);
        }
        if (questStatus == TimerQuestData.QuestStatus.STATUS_ACTIVE)
        {
            Oscillator.Instance.secondEvent += new System.Action<int>(RefreshProgressBar);
        }
        ResetStartButton(PlayerData.inst.QuestManager.GetStartingAllianceQuest());
    }

    /// <summary>
    /// -1 means no alliance quest is being started, so every row's start button is enabled;
    /// otherwise only that quest's row stays enabled. For example, if quest 12 is starting, row 12
    /// is enabled and row 15 is disabled.
    /// </summary>
    private void ResetStartButton(long startQuestId)
    {
        if(startQuestId == -1)
        {
            this.start.isEnabled = true;
            return;
        }
        if (startQuestId == this.questId)
        {
            this.start.isEnabled = true;
        }
        else
        {
            this.start.isEnabled = false;
        }
    }

    private void RefreshNormal()
    {
        var quest = DBManager.inst.DB_Local_TimerQuest.Get(questId);
        // Name and duration come from the alliance quest config, looked up by the quest's
        // internalId.
        var info = ConfigManager.inst.DB_AllianceQuest.Get(quest.internalId);

        QuestRewardAgent questRewardAgent = quest.RewardAgent;

        this.questName.text = info.Name;
        this.render.SetData(questId);
        this.totalTime.text =Utils.FormatTime(info.Duration_Time, false, false, true);
        CreateRewardItems();
    }




    /// <summary>
    /// Slots are kept in rewards so Clear can return each one to the pool; the container is laid
    /// out and the scroll reset after all are added.
    /// </summary>
    private void CreateRewardItems()
    {
        var rewardAgent = Utils.GetRewardAgent(questId);
        for (int i = 0; i < rewardAgent.Rewards.Count; i++)
        {
            QuestReward item = rewardAgent.Rewards[i];
            GameObject child = pool.AddChild(rewardContainer.gameObject);
            child.SetActive(true);
            QuestRewardSlotEmpire quickRewardSlot = child.GetComponent<QuestRewardSlotEmpire>();
            quickRewardSlot.Setup(item);
            this.rewards.Add(quickRewardSlot);
        }
        this.rewardContainer.repositionNow = true;
        this.rewardContainer.Reposition();
        this.scroll.ResetPosition();
    }
    /// <summary>
    /// Flips between 0 and 1, then lays out the reward container at once and flags the outer table
    /// to reposition.
    /// </summary>
    public void OpenOrCloseItem()
    {
        int index = 0;
        if (SelectedIndex == 0)
        {
            index = 1;
        }
        else
        {
            index = 0;
        }
        SelectedIndex = index;
        rewardContainer.Reposition();
        tabel.repositionNow = true;
    }

    public void StartQuest()
    {
        MessageHub.inst.GetPortByAction("Quest:startTimerQuest").SendRequest(Utils.Hash(
                  "quest_id", this.questId
                ), StartCallBack, true);

    }

    /// <summary>
    /// Only a successful reply tells the quest manager the quest has started; on failure nothing
    /// changes locally.
    /// </summary>
    private void StartCallBack(bool success, object result)
    {
        if (success)
        {
            PlayerData.inst.QuestManager.Public_StartAllianceQuest(questId);
        }
    }

    public void ClaimQuest()
    {
        PlayerData.inst.QuestManager.ClaimQuest(questId);
    }

    /// <summary>
    /// The popup works on the quest's job id, not the quest id.
    /// </summary>
    public void SpeedUpQuest()
    {
        var quest = DBManager.inst.DB_Local_TimerQuest.Get(questId);
        UIManager.inst.OpenPopup("SpeedUpPopup", new SpeedUpPopUp.Parameter
        {
            jobId = quest.jobId,
            speedupType = ItemBag.ItemType.speedup
        });
    }





    private void AddEventHandler ()
	{
        DBManager.inst.DB_Local_TimerQuest.onDataUpdated += new System.Action<long>(UpdateHandler);
        PlayerData.inst.QuestManager.OnAllianceQuestStart += ResetStartButton;
        PlayerData.inst.QuestManager.OnAllianceQuestEnd += ResetStartButton;
    }

    /// <summary>
    /// Updates for other quests are ignored; only the state and buttons are refreshed, not the name
    /// or reward slots.
    /// </summary>
    private void UpdateHandler(long questId)
    {
        if(questId == this.questId)
        {
            UpdateUIState();
        }
    }

    /// <summary>
    /// The quest can be null once it has left the store; then the labels keep their last values.
    /// </summary>
    private void RefreshProgressBar(int time)
    {
        var quest = DBManager.inst.DB_Local_TimerQuest.Get(questId);
        if (quest != null)
        {
            AllianceQuestUIPresent present = quest.Present as AllianceQuestUIPresent;
            present.Refresh();
            remainTime.text = present.GetProgressContent();
            progressBar.value = present.GetProgressBarValue();
        }
    }

	private void RemoveEventHandler ()
	{
		if (Oscillator.IsAvailable)
		{
            Oscillator.Instance.secondEvent -= new System.Action<int>(RefreshProgressBar);
		}
        DBManager.inst.DB_Local_TimerQuest.onDataUpdated -= new System.Action<long>(UpdateHandler);
        PlayerData.inst.QuestManager.OnAllianceQuestStart -= ResetStartButton;
        PlayerData.inst.QuestManager.OnAllianceQuestEnd -= ResetStartButton;
    }


	/// <summary>
	/// AllianceQuestDlg calls this before returning the row to its pool.
	/// </summary>
	public void Clear()
	{

		foreach(var reward in rewards)
		{
			pool.Release(reward.gameObject);
		}
        rewards.Clear();
        render.Clear();

        RemoveEventHandler();
        
	}
}
