/*
 * Settings popup shown inside the dungeon. It opens the skill-setting popup, lets the player step
 * out to city mode, and closes itself whenever DragonKnightSystem stops being ready. The skill
 * button is disabled while the room's current event is a battle, PVP or arena event. Stepping out
 * stops the battle first, then either leaves at once or passes the leave action to
 * SyncSearchPathToServer.
 */
using System;
using UI;
using I2.Loc;

public class DragonKnightDungeonSettingPopup : Popup
{
	public UIButton m_SkillButton;
	
	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);

		bool isInEvent = false;
		isInEvent |= DragonKnightSystem.Instance.RoomManager.GetCurrentProcessingEventType() == RoomEventType.BattleEvent;
		isInEvent |= DragonKnightSystem.Instance.RoomManager.GetCurrentProcessingEventType() == RoomEventType.PVPEvent;
		isInEvent |= DragonKnightSystem.Instance.RoomManager.GetCurrentProcessingEventType() == RoomEventType.ArenaEvent;
		
		m_SkillButton.isEnabled = !isInEvent;
	}
	
	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID, null);
	}
	
	public void OnSkillSettingBtnPressed()
	{
		UIManager.inst.ClosePopup(ID, null);
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightSkillSettingPopup", null);
	}
	
	public void OnStepOutBtnPressed()
	{
		BattleManager.Instance.Stop();
		// Closes this popup, then switches the game to city mode under the cloud cover.
		Action stepOutAction = delegate
        {
            UIManager.inst.ClosePopup(ID, null);
			UIManager.inst.Cloud.CoverCloud(() =>
            {
				GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
			});
		};

		// True means leave at once without syncing: when there is no dungeon
		// data, or when the force-quit job is missing or has no time left.
		bool leaveWithoutSync = false;
		var data = DB.DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0);
		if (data != null)
		{
			var job = JobManager.Instance.GetJob(data.ForceQuitJobId);
			if (job == null || job.LeftTime() <= 0)
			{
				leaveWithoutSync = true;
			}
		}
		else
		{
			leaveWithoutSync = true;
		}

		if (leaveWithoutSync)
		{
			stepOutAction.Invoke();
		}
		else
		{
			DragonKnightSystem.Instance.RoomManager.SyncSearchPathToServer(stepOutAction, null);
		}
	}
	
	void Update()
	{
		// This check runs every frame, so the popup closes as soon as the system is no longer
		// ready.
		if (!DragonKnightSystem.Instance.IsReady)
		{
			UIManager.inst.ClosePopup(ID, null);
		}
	}
}
