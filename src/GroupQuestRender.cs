/*
 * Checklist entry for one group quest. It shows the localized name and ticks the toggle when the
 * quest is complete. For an incomplete quest it enables a click trigger that routes to the linked
 * HUD target, closes all popups and passes the quest to the HUD group button.
 */
using UnityEngine;

public class GroupQuestRender : MonoBehaviour {

	public UIToggle toggle;
	public UILabel  contentLabel;
	public UIEventTrigger trigger;

	private QuestData2 quest;
	private BasePresent present;

	public void UpdateUI(QuestData2 quest)
	{
		this.quest = quest;

		// This local shadows the present field, so the field is left untouched.
		BasePresent present = quest.Present;
		present.Refresh ();

		contentLabel.text = Utils.XLAT (quest.Info.Loc_Name);
        
		toggle.Set (quest.Status == QuestData2.QUEST_COMPLETE);

		if (quest.Status == QuestData2.QUEST_COMPLETE) {
			trigger.enabled = false;
		} else {
			trigger.enabled = true;
			// Each call adds another delegate; GroupQuestUncomplete creates a fresh instance on
			// every refresh.
			trigger.onClick.Add (new EventDelegate(OnClick));
		}
	}

	public void OnClick()
	{
		// Without a link config, only the popup closing and the HUD call happen.
		QuestLinkHUDInfo link = ConfigManager.inst.DB_QuestLinkHud.GetQuestLinkHudInfo (quest.Info.LinkHudId);
		if(link != null)
        {
            LinkerHub.Instance.Distribute(link.Param);
        }
		UI.UIManager.inst.CloseAllPopup ();
		UI.UIManager.inst.publicHUD.mGroupQuestBtn.ShowTip (quest);
	}
}
