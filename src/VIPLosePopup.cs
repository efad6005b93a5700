/*
 * Popup that shows the VIP level matching the player's VIP points, together with that level's
 * non-zero effects. OnShow wires the buttons, looks up the level from the user record's points and
 * rebuilds the effect grid; OnHide removes the button listeners. "Not now" closes only this popup.
 * The activate button closes all popups and opens the VIP base dialog.
 */
using UnityEngine;
using UI;
using DB;

public class VIPLosePopup : UI.Popup {
	public UIGrid entriesGrid;
	public VIPEntryRender templateBright;
	public UIButton notNowBtn;
	public UIButton activeBtn;
	public UILabel levelLabe;
	private VIP_Level_Info levelInfo;

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);
		AddEvtListener();
		var data = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
		// The user's VIP points are cast to int before the level lookup.
		levelInfo = ConfigManager.inst.DB_VIP_Level.VIPInfoForPoints((int)data.vipPoint);
		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		RemoveEvtListener();
		base.OnHide(orgParam);
	}
 
	public void OnCloseBtnClose()
	{
		UIManager.inst.ClosePopup(ID, null);
	}

	private void AddEvtListener()
	{
		notNowBtn.onClick.Add(new EventDelegate(OnNotNowClicked));
		activeBtn.onClick.Add(new EventDelegate(OnActiveBtnClicked));
	}	

	private void RemoveEvtListener()
	{
		// Clear removes every handler on the button, so each show ends up with exactly one handler
		// per button.
		notNowBtn.onClick.Clear();
		activeBtn.onClick.Clear();
	}

	public void UpdateUI()
	{
		ClearGrid();
		levelLabe.text = levelInfo.Level.ToString();
		for(int i = 0; i < levelInfo.Effects.Count; ++i)
		{
			var effect = levelInfo.Effects[i];
			// Effects whose modifier is zero are skipped; negative modifiers are still listed.
			if(Mathf.Abs(effect.Modifier) > 0)
			{
				var avaEffect = levelInfo.Effects[i];
				if (Mathf.Abs(effect.Modifier) > 0) 
				{
					// Entries are added on every show after the grid is cleared above, so each show
					// lists one set.
					var uiEntry = NGUITools.AddChild(entriesGrid.gameObject, templateBright.gameObject);
					uiEntry.SetActive(true);
					uiEntry.GetComponent<VIPEntryRender>().Init(avaEffect, true);
				}
			}	
		}
		// The grid lays out the new entries on its next update.
		entriesGrid.repositionNow = true;
	}
	
	
	private void ClearGrid()
	{
		UIUtils.CleanGrid(entriesGrid);
	}

	private void OnNotNowClicked()
	{
		UIManager.inst.ClosePopup(ID, null);
	}

	private void OnActiveBtnClicked()
	{
		UIManager.inst.CloseAllPopup(null);
		UIManager.inst.OpenDlg("VIP/VipBaseDlg", null, true, true, true);
	}
}
