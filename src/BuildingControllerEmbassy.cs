/*
 * Keeps an alliance help bubble on the embassy in step with pending help requests, and builds the
 * embassy's action buttons. InitBuilding marks the controller as started, refreshes once and
 * subscribes to AllianceManager.onHelpChanged. OnEnable refreshes again, but only after that
 * start, so re-enabling picks up changes missed while inactive. The bubble is a CollectionRes
 * CollectionUI under this transform: it opens when the player is in an alliance with a positive
 * valid help count and closes otherwise, and pressing it sends HelpAll and shows a success toast.
 */
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class BuildingControllerEmbassy : BuildingControllerNew
{
    /// <summary>
    /// False until InitBuilding runs, so OnEnable does not refresh before the building is set up.
    /// </summary>
    private bool m_Start = false;

    private void OnEnable()
    {
        if (m_Start)
        {
            OnHelpChanged();
        }
    }

    public override void InitBuilding()
    {
        base.InitBuilding();
        m_Start = true;
        OnHelpChanged();

        AllianceManager.Instance.onHelpChanged += OnHelpChanged;
    }

    public override void Dispose()
    {
        base.Dispose();
        AllianceManager.Instance.onHelpChanged -= OnHelpChanged;
    }

    private void OnHelpChanged()
    {
        // The child CollectionUI components serve as the state; no field holds the bubble.
        var collections = GetComponentsInChildren<CollectionUI>();

        if (PlayerData.inst.allianceId > 0)
        {
            int count = PlayerData.inst.allianceData.helps.GetValidHelpCount();
            if (count > 0)
            {
                // An existing child CollectionUI of any type prevents a new bubble from opening.
                if (collections.Length == 0)
                {
                    var ccbp = new CityCircleBtnPara(AtlasType.Gui_2, "icon_alliance_help", "id_train"
                        , new EventDelegate(() =>
                        {
                            AllianceManager.Instance.HelpAll(
                                (a, b) =>
                                {
                                    AudioManager.Instance.StopAndPlaySound("sfx_alliance_help_request");
                                    string text = ScriptLocalization.Get("toast_help_success");
                                    UIManager.inst.toast.Show(text, null, 3f, false);
                                });
                        }));
                    CollectionUIManager.Instance.OpenCollectionUI(transform, ccbp, CollectionUI.CollectionType.CollectionRes);
                }
            }
            else
            {
                // Only CollectionRes bubbles are closed; other collection types stay.
                foreach (var item in collections)
                {
                    if (item.CT == CollectionUI.CollectionType.CollectionRes)
                    {
                        item.Close();
                    }
                }
            }
        }
        else // 没有联盟直接隐藏
        {
            foreach (var item in collections)
            {
                if (item.CT == CollectionUI.CollectionType.CollectionRes)
                {
                    item.Close();
                }
            }
        }
    }

    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        base.AddActionButton(ref ftl);
        ftl.Add(CCBPair["buildingreinforce"]);
        CityCircleBtnPara actionHelp = new CityCircleBtnPara(AtlasType.Gui_2, "icon_alliance_help", "id_help"
                        , new EventDelegate(() =>
                        {
                            // Players in an alliance open the help requests dialog with a back
                            // button; players without one go to the public HUD's reinforce
                            // handler.
                            if (PlayerData.inst.allianceId > 0)
                            {
                                var param = new AllianceHelpRequestDlg.Parameter()
                                {
                                    showBack = true,
                                };

                                UIManager.inst.OpenDlg("Alliance/AllianceHelpRequestsDlg", param);
                            }
                            else
                            {
                                UIManager.inst.publicHUD.OnReinforceBtnPressed();
                            }
                        }));
        ftl.Add(actionHelp);

        // 国王殿堂是否解锁
        DB.WorldMapData mapData = DBManager.inst.DB_WorldMap.Get(PlayerData.inst.playerCityData.cityLocation.K);
        // The kings chamber button is added only when the world map record for the city's K value
        // exists and its State is not "unOpen".
        if (mapData != null && mapData.State != "unOpen")
        {
            CityCircleBtnPara ccbp = new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_hall", "id_kings_chamber", new EventDelegate(() =>
            {
                UIManager.inst.OpenDlg("HallOfKing/HallOfKingDlg",
                    null,
                    true,
                    true,
                    true);
            }));
            ftl.Add(ccbp);
        }
    }
}
