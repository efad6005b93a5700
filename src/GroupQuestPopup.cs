/*
 * Popup that shows either the completed or the uncompleted group panel. It picks one on show and
 * again after a group claim finishes, based on whether every group quest is complete.
 */
using System;
using UnityEngine;

public class GroupQuestPopup : UI.Popup {

    public GroupQuestComplete completeStatus;
    public GroupQuestUncomplete unCompleteStatus;
    
	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		UpdateUI();
	}

	public void UpdateUI()
	{
		// Close is requested, but execution still continues into the branch below.
		if (DB.DBManager.inst.DB_Quest.GroupQuests.Count < 1)
			UI.UIManager.inst.ClosePopup(ID);
        
		if (DB.DBManager.inst.DB_Quest.IsGroupQuestsComplete())
		{
			completeStatus.gameObject.SetActive(true);
			unCompleteStatus.gameObject.SetActive(false);
			completeStatus.UpdateUI();
		}else
		{
			completeStatus.gameObject.SetActive(false);
			unCompleteStatus.gameObject.SetActive(true);
			unCompleteStatus.UpdateUI();
		}
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
	}

	public void OnClaimBtnClick(){
		// The refresh runs in the claim callback, so the panel switches only once the claim has
		// finished.
		PlayerData.inst.QuestManager.ClaimGroupQuest (()=>{
			UpdateUI();
		});
	}
	
	public class Parameter : UI.Popup.PopupParameter {

	}
}
