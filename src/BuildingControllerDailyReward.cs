/*
 * Runs the tavern building. It shows at most one of three markers over the building: a ready daily
 * chest, a free casino spin, or a free marksman refresh, in that priority. The markers are
 * refreshed on the current player's user data changes, on stat changes named with "casino_play",
 * and on marksman updates. AddActionButton builds the touch circle with daily reward, casino,
 * level-gated jackpot, artifact and marksman buttons. OnIconClickHandler uses the same priority to
 * pick which feature to open.
 */
using System.Collections;
using UI;
using DB;
using System.Collections.Generic;

public class BuildingControllerDailyReward : BuildingControllerNew
{
    /// <summary>
    /// Marker for a daily activity chest that is ready to open.
    /// </summary>
    public UnityEngine.GameObject chest;
    /// <summary>
    /// Marker for a free casino roulette spin.
    /// </summary>
    public UnityEngine.GameObject freeCasino;
    /// <summary>
    /// Marker for a free marksman refresh.
    /// </summary>
    public UnityEngine.GameObject freeMarksman;

    public override void InitBuilding()
    {
        base.InitBuilding();
        onBuildingSelected += OnBuildingSelected;
        DBManager.inst.DB_User.onDataChanged += OnUserDataChange;
        DBManager.inst.DB_Stats.onDataChanged += OnUserStatusDataChange;

        MarksmanPayload.Instance.onMarksmanDataUpdated += OnMarksmanDataUpdated;

        // Markers are set once here so they are correct before any change event fires.
        ShowBuildingTipInfo();
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChange;
        DBManager.inst.DB_Stats.onDataChanged -= OnUserStatusDataChange;

        // Every subscription made in InitBuilding is removed here to match.
        MarksmanPayload.Instance.onMarksmanDataUpdated -= OnMarksmanDataUpdated;
    }

    /// <summary>
    /// Each branch sets all three markers, so exactly one or none is visible. The chest wins, then
    /// the free spin, then the free marksman refresh. For example, with no ready chest, a free spin
    /// available and a free marksman refresh, only freeCasino shows.
    /// </summary>
    private void ShowBuildingTipInfo()
    {
        if (DBManager.inst.DB_DailyActives.HadReadyOpenChest())
        {
            NGUITools.SetActive(chest, true);
            NGUITools.SetActive(freeCasino, false);
            NGUITools.SetActive(freeMarksman, false);
        } else if (!DBManager.inst.DB_DailyActives.HadReadyOpenChest() && CasinoFunHelper.Instance.isFreeSpinRoulette())
        {
            NGUITools.SetActive(chest, false);
            NGUITools.SetActive(freeCasino, true);
            NGUITools.SetActive(freeMarksman, false);
        }
        else if (MarksmanPayload.Instance.IsRefreshFree)
        {
            NGUITools.SetActive(chest, false);
            NGUITools.SetActive(freeCasino, false);
            NGUITools.SetActive(freeMarksman, true);
        } else
        {
            NGUITools.SetActive(chest, false);
            NGUITools.SetActive(freeCasino, false);
            NGUITools.SetActive(freeMarksman, false);
        }
    }

    private void OnUserStatusDataChange(string statsName)
    {
        // This is a substring match, so any stat whose name contains "casino_play" triggers a
        // refresh and other stats are ignored.
        if (statsName.Contains("casino_play"))
        {
            ShowBuildingTipInfo();
        }
    }

    private void OnUserDataChange(long uid)
    {
        // User changes for other players are ignored.
        if (uid == PlayerData.inst.uid)
        {
            ShowBuildingTipInfo();
        }
    }

    private void OnMarksmanDataUpdated()
    {
        ShowBuildingTipInfo();
    }

    /// <summary>
    /// Buttons are shown in the order they are added to ftl.
    /// </summary>
    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        AudioManager.Instance.PlaySound("sfx_city_click_tavern", false);
        var para = new CityCircleBtnPara(
            AtlasType.Gui_2,
            "icon_dally_rewards",
            "id_daily_reward",
            new EventDelegate(()=> 
            {
                OnDailyRewardClickHandler();
            }),
            true);

        ftl.Add(para);

        para = new CityCircleBtnPara(
                AtlasType.Gui_2,
                "icon_casino",
                "id_fortune_teller",
                new EventDelegate(() =>
                {
                    CasinoFunHelper.Instance.ShowFirstCasinoScene();
                }),
                true);
        ftl.Add(para);

        para = new CityCircleBtnPara(
                     AtlasType.Gui_2,
                     "icon_jackpot",
                     "id_crystal_ball",
                     new EventDelegate(() =>
                     {
                         CasinoFunHelper.Instance.ShowJackpotScene();
                     }),
                     true);

        GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("jackpot_min_level");
        // The jackpot button is built first but added only when the config has no
        // "jackpot_min_level" entry or the stronghold level reaches its value. For example, a
        // value of 10 with level 9 omits it.
        if ( gameConfigInfo == null || (CityManager.inst.mStronghold.mLevel >= gameConfigInfo.ValueInt))
        {
            ftl.Add(para);
        }


        para = new CityCircleBtnPara(
                     AtlasType.Gui_2,
                     "icon_artifact",
                     "id_artifact_map",
                     new EventDelegate(() =>
                     {
                         OnArtifactBoardClickHandler();
                     }),
                     true);
        ftl.Add(para);

        para = new CityCircleBtnPara(
                     AtlasType.Gui_2,
                     "icon_marksman",
                     "id_lucky_archer",
                     new EventDelegate(() =>
                     {
                         MarksmanPayload.Instance.ShowFirstMarksmanScene();
                     }),
                     true);
        ftl.Add(para);


        // The title is set after the buttons are collected.
        CityTouchCircle.Instance.Title = I2.Loc.ScriptLocalization.Get("tavern_name", true);
    }

    public void OnDailyRewardClickHandler()
    {
        // The popup opens only once the server answers the quest refresh, and the callback ignores
        // its success flag.
        RequestManager.inst.SendRequest("Quest:refreshDailyQuest", null, (b, resultData) =>
        {
            UIManager.inst.OpenPopup("DailyActivy/DailyActiviesPopup", null);
        });
    }

    public void OnArtifactBoardClickHandler()
    {
        Hashtable card_info = new Hashtable();
        card_info.Add("world_id", PlayerData.inst.userData.world_id);
        // The request is scoped to the player's world. The dialog opens only on success, and the
        // response goes in as an ArrayList, which is null if the data is any other type.
        RequestManager.inst.SendRequest("Artifact:loadArtifact", card_info, (ret, data) =>
        {
            if (ret)
            {
                ArtifactDlg.Parameter alchemyDlgData = new ArtifactDlg.Parameter();
                alchemyDlgData.artifactData = data as ArrayList;
                UIManager.inst.OpenDlg("Artifact/ArtifactDlg",alchemyDlgData, true, true, true);
            }
        }
        );
    }

    /// <summary>
    /// Follows the same priority as ShowBuildingTipInfo and also records which marker area was
    /// clicked. When none of the three applies, only the sound plays.
    /// </summary>
    public void OnIconClickHandler()
    {
        AudioManager.Instance.PlaySound("sfx_city_click_tavern", false);

        if (DBManager.inst.DB_DailyActives.HadReadyOpenChest())
        {
            RequestManager.inst.SendRequest("Quest:refreshDailyQuest", null, (b, resultData) =>
            {
                UIManager.inst.OpenPopup("DailyActivy/DailyActiviesPopup", null);
            });
            OperationTrace.TraceClick(ClickArea.DailyRewardOutSide);

        } 
        else if (!DBManager.inst.DB_DailyActives.HadReadyOpenChest() && CasinoFunHelper.Instance.isFreeSpinRoulette())
        {
            CasinoFunHelper.Instance.ShowFirstCasinoScene();
            OperationTrace.TraceClick(ClickArea.FortuneTellerOutSide);
        } else if (MarksmanPayload.Instance.IsRefreshFree)
        {
            MarksmanPayload.Instance.ShowFirstMarksmanScene();
            OperationTrace.TraceClick(ClickArea.FirstMarksmanOutSide);
        }
    }

    private void OnBuildingSelected()
    {
        CitadelSystem.inst.OpenTouchCircle();
    }
}
