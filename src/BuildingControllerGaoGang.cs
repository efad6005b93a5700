/*
 * Drives the GaoGang building in the city: selecting it opens one of four screens in priority
 * order, and a once-per-second tick toggles two marker objects and makes sure a looping effect
 * exists. InitBuilding subscribes the selection handler and Oscillator's secondEvent, and Dispose
 * removes both, checking Oscillator.IsAvailable first. The anniversary login, anniversary calendar
 * and peak battle result checks are shared by the click handler and the tick, so the markers track
 * the same conditions the click uses.
 */
using DB;
using UI;
using UnityEngine;

public class BuildingControllerGaoGang : BuildingControllerNew
{
    public Transform vfxRoot;
    public GameObject rewardPupple;
    public GameObject warPupple;

    private GameObject vfx;
    private bool shouldShowVfx;

    private const string CAN_NOT_TELEPORT = "toast_tower_mine_unable_to_go";
    private const string NOT_OPEN_TOAST = "toast_tower_stronghold_low";
    private const string VFX_PATH = "Prefab/VFX/fx_gao_gang";

    private void HandleOnDataChanged(long obj)
    {
        // Sets shouldShowVfx from whether the chapel troops of the player's city number above
        // zero.
        CityTroopsInfo info = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops;
        if (info.totalTroopsCount > 0)
        {
            shouldShowVfx = true;
        }
        else
        {
            shouldShowVfx = false;
        }
    }

    public override void InitBuilding()
    {
        base.InitBuilding();
        onBuildingSelected += OnBuildingSelected;
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;
    }

    public void OnBuildingSelected()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_kingdom_map_click_alliance_portal");

        // The order is: an unclaimed anniversary login reward, then the anniversary calendar, then
        // peak battle results inside their show window, and otherwise the kingdom leaderboard.
        if (SuperLoginPayload.Instance.CanActivityShow("super_log_in_anniversary_2")
            && !SuperLoginPayload.Instance.HasClaimedRewardToday())
        {
            UIManager.inst.OpenPopup("SuperLogin/SecondAnniversarySignPopup", null);
        }
        else if (AnniversaryEntrancePayload.Instance.IsAnniversaryCalendarExisting())
        {
            UIManager.inst.OpenDlg("Anniversary/ActivityCalendarDlg", null, true, true, true);
        }
        else if (IsWarResultShowTime())
        {
            PeakednessBattlePayload.Instance.ShowGroupBattleResult(RoundType.Finals, PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT, 1);

            // Stores the server time of this showing under the player's uid, and saves it right
            // away.
            PlayerPrefsEx.SetIntByUid("peakness_battle_show_time", NetServerTime.inst.ServerTimestamp);
            PlayerPrefsEx.Save();
        }
        else
        {
            var param = new RankBoardDlg.Parameter();
            param.LeaderBoardType = RankBoardDlg.LeaderBoardType.Kingdom;
            UIManager.inst.OpenDlg("LeaderBoard/LeaderRankBoardDlg", param, true, true, true);
        }
    }

    private void OnSecond(int time)
    {
        if (SuperLoginPayload.Instance.CanActivityShow("super_log_in_anniversary_2")
            && !SuperLoginPayload.Instance.HasClaimedRewardToday())
        {
            rewardPupple.SetActive(true);
        }
        else
        {
            rewardPupple.SetActive(false);
        }

        if (CanShowWarPupple())
        {
            warPupple.SetActive(true);
        }
        else
        {
            warPupple.SetActive(false);
        }

        // Called on every tick, but SetVFX loads only while no effect exists.
        SetVFX();
    }

    private bool CanShowWarPupple()
    {
        bool canShow = false;
        // The war marker needs no anniversary calendar, an open result window, and no tip shown
        // within the last day.
        if (!AnniversaryEntrancePayload.Instance.IsAnniversaryCalendarExisting()
            && IsWarResultShowTime()
            && !HasShownWarTipToday())
        {
            canShow = true;
        }

        return canShow;
    }

    private bool IsWarResultShowTime()
    {
        long startTime = ActivityManager.Intance.PeakednessBattle.EndTime;
        long endTime = ActivityManager.Intance.PeakednessBattle.CloseTime;
        // An inclusive window from the battle's EndTime to its CloseTime: with 1000 and 5000,
        // server times of both 1000 and 5000 count.
        return NetServerTime.inst.ServerTimestamp >= startTime && NetServerTime.inst.ServerTimestamp <= endTime;
    }

    private bool HasShownWarTipToday()
    {
        // A rolling 86400-second window rather than a calendar day: a tip shown at 10000 counts as
        // shown until server time 96399.
        return (NetServerTime.inst.ServerTimestamp - ActivityManager.Intance.loc_peaknessBattleShowTime) < 86400;
    }

    private void SetVFX()
    {
        if (null == vfx)
        {
            GameObject gob = AssetManager.Instance.HandyLoad(VFX_PATH, typeof(GameObject)) as GameObject;
            // If the prefab fails to load, vfx stays null and the load is tried again on the next
            // tick.
            if (gob)
            {
                vfx = GameObject.Instantiate(gob);
                vfx.transform.parent = vfxRoot;
                vfx.transform.localPosition = Vector3.zero;
                vfx.transform.localScale = Vector3.one;
            }
        }
    }

    private void DeleteVFX()
    {
        if (vfx != null)
        {
            GameObject.Destroy(vfx);
            vfx = null;
        }
    }
}
