/*
 * Detail dialog for one quest, opened with a Parameter carrying the quest id. OnOpen looks the
 * quest up, and Setup fills the texts and icon. It shows the claim button for a completed quest or
 * the go-to button when a link exists, splits the rewards into two tables by type, and updates the
 * progress bar from the quest's presenter. A completion subscription redraws the dialog for this
 * quest, while closing, hiding or going back unsubscribes and destroys the spawned rewards.
 * Claiming sends the claim, marks the record claimed and returns to the previous dialog.
 */
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;
using DB;
using UI;

public class QuestEmpireDetailsDlg : Dialog
{
	public class Parameter : DialogParameter
	{
		public long questId;
	}
	
	public UILabel dialogTitle;
	public UILabel questInstructionsTitle;
	public UILabel questInstructions;
	public UITable rewardsTable;
	public UIButton claimRewardButton;
	public UILabel timerBarDescription;
	public UIProgressBar progress;
	public UIButton goToButton;
	
	public GameObject normalRewardPrefab;
	public GameObject itemRewardPrefab;

    public QuestRewardSlotEmpire rewardPrefab;
    
    public UITable itemRewardContainer;
    
    public UITable normalRewardContainer;
    
    public QuestIconRenderer iconRenderer;
    
	QuestData2 questData;
	
	private bool addedHandler = false;
	
	private bool needToReset = false;

    private List<QuestRewardSlotEmpire> _items = new List<QuestRewardSlotEmpire>();
    
	/// <summary>
	/// Formats seconds as zero-padded hours, minutes and seconds. For example, 3725 gives 1 hour, 2
	/// minutes and 5 seconds, printed as "01:02:05". Hours are not capped, so 100 hours prints as
	/// "100".
	/// </summary>
	public  string GetFormattedTime(int inSeconds)
	{
		int h = inSeconds / 3600;
		int mm = (inSeconds % 3600) / 60;
		int ss = (inSeconds % 60);                
		return string.Format("{0}:{1}:{2}", h < 10 ? "0" + h : h.ToString(), mm < 10 ? "0" + mm : mm.ToString(), ss < 10 ? "0" + ss : ss.ToString());                
	}
	
	private void OnSecondEvent(int serverTime)
	{
		this.RefreshTimeText ();
		this.RefreshProgressBar ();
	}

	/// <summary>
	/// Relies on questData having been set by OnOpen. It sends the claim request, marks the local
	/// record claimed, then returns to the previous dialog.
	/// </summary>
	public void OnClaimClick() {
		PlayerData.inst.QuestManager.ClaimQuest(questData.QuestID);
        questData.Claim();
        BackToQuest(true);
    }

	/// <summary>
	/// Destroys the spawned reward objects under their containers and forgets the slot references.
	/// </summary>
	private void DestroyRewards()
	{
		if (_items.Count > 0)
		{
			for (int i = 0; i < _items.Count; i++)
			{
				if (_items[i] == null)
				{
					continue;
				}
				Transform t = _items[i].transform;
				// A reward prefab may nest its slot below its root, since Setup finds slots with
				// GetComponentInChildren. This loop climbs to the object directly under either
				// table so the whole spawned object is destroyed.
				while (t.parent != null && t.parent != normalRewardContainer.transform && t.parent != itemRewardContainer.transform)
				{
					t = t.parent;
				}
				NGUITools.Destroy(t.gameObject);
			}
			_items.Clear();
		}
	}

    public void OnGotoBtnClickHandler()
    {
        // Acts only when the quest's link id resolves to a link HUD entry.
        QuestLinkHUDInfo info = ConfigManager.inst.DB_QuestLinkHud.GetQuestLinkHudInfo(questData.Info.LinkHudId);
        if (info != null)
        {
            LinkerHub.Instance.Distribute(info.Param);
        }
    }

    private void RefreshUIState()
    {
    }
	
	private void Setup()
	{
		dialogTitle.text = ScriptLocalization.Get ("id_uppercase_quest_detail",true);
		questInstructionsTitle.text = ScriptLocalization.Get(questData.Info.Loc_Name,true);
		questInstructions.text = ScriptLocalization.Get(questData.Info.Loc_Desc,true);
		// The go-to button starts hidden and is shown only for an unfinished quest with a positive
		// link id.
		goToButton.gameObject.SetActive (false);
        iconRenderer.SetData(questData.QuestID);

        if (questData.Status == (long)QuestStatus.COMPLETED)
        {
            claimRewardButton.gameObject.SetActive(true);
            goToButton.gameObject.SetActive(false);
        }
        else
        {
            claimRewardButton.gameObject.SetActive(false);
            if (questData.Info.LinkHudId > 0)
            {
                goToButton.gameObject.SetActive(true);
            }
        }

        DestroyRewards();
        for (int i = 0; i < questData.Rewards.Count; i++)
        {
            QuestReward reward = questData.Rewards[i];
            GameObject parent = normalRewardContainer.gameObject;
            GameObject prefab = normalRewardPrefab;
            // Consumable and experience rewards go to the item table with the item prefab; every
            // other reward uses the normal table.
            if ((reward is ConsumableReward) || (reward is ExperienceReward))
            {
                parent = itemRewardContainer.gameObject;
                prefab = itemRewardPrefab;
				}
				GameObject item = NGUITools.AddChild(parent, prefab);
				QuestRewardSlotEmpire slot = item.GetComponentInChildren<QuestRewardSlotEmpire>();
				item.SetActive(true);
				slot.Setup(questData.Rewards[i]);
				_items.Add(slot);
			}
			
			// repositionNow defers the layout to the tables' next update, after the new children
			// exist.
			normalRewardContainer.repositionNow = true;
			itemRewardContainer.repositionNow = true;
			this.RefreshProgressBar ();
			// Removing and then adding keeps exactly one completion subscription across repeated
			// Setup calls.
			RemoveEventHandlr ();
			AddEventHandler();
	}
	
	private void RefreshTimeText()
	{
	}

    public void OnSpeedUpBtnPress()
    {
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
		// The handler is only subscribed by Setup, which already dereferences questData.
		if (questId == questData.QuestID) {
			Setup();
		}
		needToReset = true;
	}
	
	private void RemoveEventHandlr()
	{
		if (addedHandler) {
			addedHandler = false;
			PlayerData.inst.QuestManager.OnQuestCompleted -= Refresh;
		}
	}

	private void Reset()
	{
    }
	
	private void RefreshProgressBar()
	{
		// Without a presenter, the bar and its text keep their previous values.
		if (questData == null) {
			return;
		}
		Reset ();
		BasePresent presenter = questData.Present;
		if(presenter != null)
		{
			presenter.Refresh();
            progress.gameObject.SetActive(true);
            progress.value = presenter.GetProgressBarValue();
			timerBarDescription.text = presenter.GetProgressContent();
		}
	}
	
	public void CloseDlg()
	{
        UIManager.inst.CloseDlg(null);
    }

    protected override void OnBackHandler()
    {
        RemoveEventHandlr();
        DestroyRewards();
    }

    private void BackToQuest(bool resetScrollView = false)
    {
        UIManager.inst.BackToPreDlg();
    }

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		QuestEmpireDetailsDlg.Parameter param = orgParam as QuestEmpireDetailsDlg.Parameter;
		// A null argument or one of another type leaves the dialog unset.
		if (param != null) {
			questData = DBManager.inst.DB_Quest.Get (param.questId);
			this.gameObject.SetActive (true);
			needToReset = false;
			this.Setup ();
		}
	}

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        RemoveEventHandlr();
        DestroyRewards();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        // Hiding tears down the same state as closing.
        base.OnHide(orgParam);
        RemoveEventHandlr();
        DestroyRewards();
    }
}
