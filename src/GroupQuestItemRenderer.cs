/*
 * Row for one group quest. UpdateUI binds the quest and its present, fills the name and hero XP
 * reward, and shows one state: claimed, claim button or go-to. It also subscribes to quest data
 * changes, so the row refreshes when its own quest changes. Dispose unsubscribes and drops both
 * references. The claim and go-to handlers depend on the bound quest, so they must run between
 * UpdateUI and Dispose.
 */
using System;
using UnityEngine;

public class GroupQuestItemRenderer : MonoBehaviour {

    public GameObject checkedGo;
    public UILabel questName;
    public UILabel progress;
    public UILabel rewardValue;
    public UIButton claimButton;
    public UIButton gotoButton;
    public GameObject claimGo;

    QuestData2 quest;

    BasePresent present;

    public AnimationCurve curve;

    public void UpdateUI(QuestData2 quest)
    {
        this.quest = quest;
        this.present = quest.Present;

        rewardValue.text = quest.Info.Hero_XP.ToString();
        questName.text = Utils.XLAT(quest.Info.Loc_Name);

        // The status is drawn before subscribing, so the row is correct even if no change event
        // ever arrives.
        UpdateStatue();
        AddEventHandler();
    }

    void UpdateStatue()
    {
        // Refreshes the present first, because every progress read below depends on it.
        present.Refresh();
        
        // All four state objects are hidden first. Then a claimed quest shows the check and
        // claimed marker, a complete one shows the claim button, and any other status shows go-to.
        Utils.SetActive(claimButton.gameObject, false);
        Utils.SetActive(gotoButton.gameObject, false);
        Utils.SetActive(checkedGo, false);
        Utils.SetActive(claimGo, false);
        if (quest.Status == QuestData2.QUEST_CLAIM)
        {
            Utils.SetActive(claimGo, true);
            Utils.SetActive(checkedGo, true);
        }
        else if (quest.Status == QuestData2.QUEST_COMPLETE)
        {
            Utils.SetActive(claimButton.gameObject, true);
        }else{
            Utils.SetActive(gotoButton.gameObject, true);
        }

		progress.text = present.GetProgressContent();
		string progressStr = present.GetProgressContent ();
		// Only in-progress quests get the total colored: "3/10" becomes "3/[FFD664FF]10[-]", shown
		// as "(3/[FFD664FF]10[-])". An empty progress string ends up as "()".
		if (!string.IsNullOrEmpty (progressStr)) {
			string[] array = present.GetProgressContent ().Split (new char[]{ '/' });
			if (array != null && array.Length > 1 && quest.Status == QuestData2.QUEST_PROGRESS) {
				progressStr = array [0] + "/[FFD664FF]" + array [1] + "[-]";
			}
		}
		progressStr = "(" + progressStr + ")";
		progress.text =progressStr;

        // Debug test mode shows the claim button in every state and hides go-to.
        if (Utils.IsDebugTest) {
            Utils.SetActive(this.claimButton.gameObject, true);
            Utils.SetActive(this.gotoButton.gameObject, false);
        }

    }

    void AddEventHandler()
    {
        // Removing first keeps a reused row from stacking handlers across repeated UpdateUI calls.
        RemoveEventHandler();
        DB.DBManager.inst.DB_Quest.onDataChanged += OnDataChange;
    }

    void OnDataChange(long questId)
    {
        // The event fires for every quest; only the bound one triggers a redraw.
        if (quest.QuestID == questId)
        {
            UpdateStatue();
        }
    }

    void RemoveEventHandler()
    {
        DB.DBManager.inst.DB_Quest.onDataChanged -= OnDataChange;
    }

    public void Dispose()
    {
        RemoveEventHandler();
        quest = null;
        present = null;
    }

    public void OnClaimHandler()
    {
        // ShowEffect is handed to the quest manager as the callback for this claim.
        PlayerData.inst.QuestManager.ClaimGroupItemQuest(quest.QuestID, ShowEffect);
    }

    void ShowEffect()
    {
       
    }

    public void OnGotoClick()
    {
        // A missing link config skips routing, but all popups still close.
        QuestLinkHUDInfo link = ConfigManager.inst.DB_QuestLinkHud.GetQuestLinkHudInfo(quest.Info.LinkHudId);
        if (link != null)
        {
            LinkerHub.Instance.Distribute(link.Param);
        }
        UI.UIManager.inst.CloseAllPopup();
        UI.UIManager.inst.publicHUD.mGroupQuestBtn.ShowTip(quest);
    }
}
