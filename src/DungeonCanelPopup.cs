/*
 * A popup shown while a dungeon raid job is running. Each second it shows the time the raid has
 * left, and a second label names the lowest VIP level with the instant-complete privilege. When
 * the raid job is removed, the popup closes, reloads the maze data into the room view and opens
 * the completion popup if the raid produced results. Cancel asks for confirmation, sends
 * cancelRaid and, on success, resets the room view the same way. Close and Leave both return to
 * city mode behind a cloud transition.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;

public class DungeonCanelPopup : Popup
{
    public UILabel _content1;
    public UILabel _content2;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Oscillator.Instance.secondEvent += OnSecondEvent;
        JobManager.Instance.OnJobRemove += OnJobRemove;
        // Fills the countdown at once instead of waiting for the first tick; the timestamp
        // argument is not used.
        OnSecondEvent();

        VIP_Level_Info vipLevel = ConfigManager.inst.DB_VIP_Level.GetMinLevelLimitForPrivilege("dk_dungeon_layer_complete_2");
        _content2.text = ScriptLocalization.GetWithPara("dragon_knight_raid_vip_instant_description",
            new Dictionary<string, string>() { { "0", vipLevel.Level.ToString() } }, true);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // The oscillator's availability is checked before unsubscribing, for the case where it is
        // already gone.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
        JobManager.Instance.OnJobRemove -= OnJobRemove;
    }

    private void OnJobRemove(long jobId)
    {
        JobHandle handle = JobManager.Instance.GetJob(jobId);
        // Only removals of a dragon knight raid job act; every other job removal is ignored.
        if (handle != null && handle.GetJobEvent() == JobEvent.JOB_DRAGON_KNIGHT_DUNGEON_RAID)
        {
            UIManager.inst.ClosePopup(ID);
            DragonKnightDungeonData data = DragonKnightUtils.GetDungeonData();
            DragonKnightSystem.Instance.Controller.BattleHud.HideSpeedAndQuickBattle();
            DragonKnightSystem.Instance.Controller.RoomHud.HideAll();

            // The maze data is reloaded and the room search restarted before the tag is placed on
            // the room that is current after the reload.
            DragonKnightSystem.Instance.RoomManager.SetMazeData(data);
            DragonKnightSystem.Instance.RoomManager.StartSearch();
            DragonKnightSystem.Instance.Controller.RoomHud.SetTagPosition(DragonKnightSystem.Instance.RoomManager.CurrentRoom);

            // The completion popup opens only if the raid left at least one result entry.
            if (data.RaidInfoList.Count > 0)
            {
                UIManager.inst.OpenPopup("DragonKnight/DungeonMopupCompletePopup", null);
            }
        }
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
        // The game mode switches inside the cloud callback, so the change happens once the cloud
        // cover is shown.
        UIManager.inst.Cloud.CoverCloud(() =>
        {
            GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
        });
    }

    public void OnLeaveClick()
    {
        OnCloseClick();
    }

    public void OnCancelClick()
    {
        MessageBoxWith2Buttons.Parameter msgParam = new MessageBoxWith2Buttons.Parameter();
        msgParam.title = Utils.XLAT("dragon_knight_raid_stop_button");
        msgParam.content = Utils.XLAT("dragon_knight_raid_stop_description");
        msgParam.no = Utils.XLAT("id_uppercase_cancel");
        msgParam.yes = Utils.XLAT("id_uppercase_confirm");
        msgParam.yesCallback = () =>
        {
            // If the request fails, nothing happens and this popup stays open.
            MessageHub.inst.GetPortByAction("DragonKnight:cancelRaid").SendRequest(null, (bool ret, object data) =>
            {
                if (ret)
                {
                    UIManager.inst.ClosePopup(ID);
                    DragonKnightDungeonData dungeon = DragonKnightUtils.GetDungeonData();
                    DragonKnightSystem.Instance.Controller.BattleHud.HideSpeedAndQuickBattle();
                    DragonKnightSystem.Instance.Controller.RoomHud.HideAll();
                    DragonKnightSystem.Instance.RoomManager.SetMazeData(dungeon);
                    DragonKnightSystem.Instance.RoomManager.StartSearch();
                    DragonKnightSystem.Instance.Controller.RoomHud.SetTagPosition(DragonKnightSystem.Instance.RoomManager.CurrentRoom);
                }
            }, true);
        };
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", msgParam);
    }

    /// <summary>
    /// The raid's remaining time is truncated to whole seconds before formatting.
    /// </summary>
    private void OnSecondEvent(int timestamp = 0)
    {
        _content1.text = ScriptLocalization.GetWithPara("dragon_knight_raid_finish_after_subtitle",
            new Dictionary<string, string>() { { "0", Utils.FormatTime((int)DragonKnightUtils.DungeonRaidJobLeftTime, false, false, true) } }, true);
    }
}
