/*
 * Shows one of several event announcement mails and turns its action button into a shortcut for
 * that mail type. The mail type chooses the header texture, the button label, whether the button
 * is enabled and which click handler is attached. Tournament timing comes from
 * Anniversary2YearKingsPayload compared with the server time. A world boss mail carries map
 * coordinates that the handler uses to jump to the world map. OnShow keeps the mail as a
 * SystemMessage for that coordinate lookup and then builds the UI in one pass.
 */
using System.Collections;
using Pathfinding.Serialization.JsonFx;
using UI;

public class AnnKingArenaOpenCloseMailPopup : BaseReportPopup
{
    private const string HEAD_PATH = "Texture/GUI_Textures/mail_report_winner";
    private const string BOSS_BANNER_PATH = "Texture/AllianceBoss/world_boss";
    public UITable contentTable;
    public UILabel actionBtnLabel;
    public UILabel messageLabel;
    public UIButton actionButton;

    private SystemMessage systemMessage;

    #region UI
    void UpdateUI()
    {
        LoadHeader();
        UpdateMessage();
        UpdateButtonDisplay();
        RegistEventHandler();
        RepositionContentTable();
    }

    /// <summary>
    /// Only the world boss start mail uses the boss banner; every other type gets the default
    /// header.
    /// </summary>
    void LoadHeader()
    {
        string path = HEAD_PATH;
        if (maildata.type == MailType.MAIL_TYPE_WORLD_BOSS_START)
        {
            path = BOSS_BANNER_PATH;
        }

        BuilderFactory.Instance.HandyBuild(headerTexture, path);
    }

    void UpdateMessage()
    {
        messageLabel.text = maildata.GetBodyString();
    }

    /// <summary>
    /// The button is enabled first, so mail types with no case here keep an enabled button with no
    /// label change. The click handler for the type is attached separately, in RegistEventHandler.
    /// </summary>
    void UpdateButtonDisplay()
    {
        actionButton.isEnabled = true;
        switch (maildata.type) {
            case MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_KINGS_START:
                {
                    actionBtnLabel.text = Utils.XLAT("event_1_year_celebration_1_year_tournament_name");
                    actionButton.isEnabled = IsStart();
                }
                break;
            case MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_START:
                {
                    actionBtnLabel.text = Utils.XLAT("id_view_details");
                    actionButton.isEnabled = IsStart();
                }
                break;
            case MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_END:
                {
                    // While the tournament is running, the end mail links back to the tournament
                    // and the button stays enabled. Afterwards it links to the hall of champions
                    // and is enabled only if the payload reports IsRunning.
                    if (IsStart())
                    {
                        actionBtnLabel.text = Utils.XLAT("event_1_year_celebration_1_year_tournament_name");
                    }
                    else
                    { 
                        actionBtnLabel.text = Utils.XLAT("event_1_year_tournament_hall_of_champions_name");
                        UpdateButtonState();
                    }
                }
                break;
            case MailType.MAIL_TYPE_WORLD_BOSS_START:
                {
                    actionBtnLabel.text = Utils.XLAT("pve_monster_uppercase_attack");
                }
                break;
        }
    }

    /// <summary>
    /// True only when a current activity exists and its end time is still later than the server
    /// timestamp.
    /// </summary>
    bool IsStart()
    {
        return Anniversary2YearKingsPayload.Instance.CurrentActivity != null && Anniversary2YearKingsPayload.Instance.CurrentActivity.EndTime > NetServerTime.inst.ServerTimestamp;
    }

    void UpdateButtonState()
    {
        actionButton.isEnabled = Anniversary2YearKingsPayload.Instance.IsRunning();
    }

    void RepositionContentTable()
    {
        contentTable.repositionNow = true;
    }

    void OnKingArenaBtnClicked()
    {
        CloseCurrentPopup();
        UIManager.inst.CloseDlg(null);
        UIManager.inst.OpenDlg("Anniversary/2ndAnniversaryMainDlg");
    }

    /// <summary>
    /// When the tournament is over, the result dialog opens only after fresh data arrives. The
    /// handler is subscribed before the fetch, so an update raised during FetchDataFromRequest is
    /// not missed.
    /// </summary>
    void OnFinalKingBtnClicked()
    {
        CloseCurrentPopup();
        UIManager.inst.CloseDlg(null);
        
        if (IsStart())
        {
            UIManager.inst.OpenDlg("Anniversary/2ndAnniversaryMainDlg");
        }
        else
        {
            Anniversary2YearKingsPayload.Instance.OnDataUpdate += OnDataFinish;
            Anniversary2YearKingsPayload.Instance.FetchDataFromRequest();
        }
    }

    /// <summary>
    /// Removes itself first, so later data updates do not open the dialog again.
    /// </summary>
    void OnDataFinish()
    {
        Anniversary2YearKingsPayload.Instance.OnDataUpdate -= OnDataFinish;
        UIManager.inst.OpenDlg("Anniversary/2ndAnniversaryOverDlg");
    }

    /// <summary>
    /// The popup closes whether or not the coordinates are usable.
    /// </summary>
    void OnGotoViewBoss()
    {
        CloseCurrentPopup();
        if (systemMessage != null && systemMessage.HtBody != null && systemMessage.HtBody.ContainsKey("data") && systemMessage.HtBody["data"] != null)
        {
            // Both coordinates start at -1, so a missing x or y fails the check below. A present
            // value that does not parse is set to 0 by long.TryParse and passes it, for example
            // "x":"abc" gives x = 0.
            long x = -1;
            long y = -1;
            var mailDetailData = systemMessage.HtBody["data"] as Hashtable;
            if (mailDetailData != null && mailDetailData.ContainsKey("x") && mailDetailData["x"] != null)
            { 
                string xStr = mailDetailData["x"].ToString();
                long.TryParse(xStr, out x);
            }
            if (mailDetailData != null && mailDetailData.ContainsKey("y") && mailDetailData["y"] != null)
            {
                string yStr = mailDetailData["y"].ToString();
                long.TryParse(yStr, out y);
            }

            if (x > -1 && y > -1)
            {
                if (!MapUtils.CanGotoTarget(PlayerData.inst.userData.world_id))
                {
                    UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3f, true);
                    return;
                }
                // The pending request is stored before the world map loads, so the map can move to
                // the target once it is shown; when already in PVP mode no load is started.
                PVPMap.PendingGotoRequest = new Coordinate(PlayerData.inst.userData.world_id, x, y);
                if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
                {
                    CitadelSystem.inst.OnLoadWorldMap();
                }
                UIManager.inst.CloseDlg(null);
            }
        }
    }

    /// <summary>
    /// Opens the anniversary dialog on its IAP package catalog. No shown mail type attaches this
    /// handler.
    /// </summary>
    void OnCheckDetailBtnClicked()
    {
        CloseCurrentPopup();
        UIManager.inst.OpenDlg("Anniversary/AnniversaryMainDlg",
         new AnniversaryMainDlg.Parameter()
         {
             catalogType = AnniversaryCatalog.CatalogType.IAP_PACKAGE
         });
    }
    #endregion

    #region Action

    void CloseCurrentPopup()
    {
        UIManager.inst.ClosePopup(ID);
    }


    #endregion


    #region Eventhandlers
    void RegistEventHandler()
    {
        // Clearing first stops handlers from piling up when the popup is shown again. Mail types
        // with no case end up with no click handler.
        actionButton.onClick.Clear();
        switch (maildata.type)
        {
            case MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_KINGS_START:
            case MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_START:
                EventDelegate.Add(actionButton.onClick, OnKingArenaBtnClicked);
                break;
            case MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_END:
                EventDelegate.Add(actionButton.onClick, OnFinalKingBtnClicked);
                break;
            case MailType.MAIL_TYPE_WORLD_BOSS_START:
                EventDelegate.Add(actionButton.onClick, OnGotoViewBoss);
                break;
        }
    }

    #endregion

    #region Overrides
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        BaseReportPopup.Parameter parameter = orgParam as BaseReportPopup.Parameter;
        if(parameter != null)
        {
            // If the parameter is of another type, systemMessage keeps its earlier value, which is
            // null on the first show.
            systemMessage = parameter.mail as SystemMessage;
        }
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);

        CancelInvoke();
    }
    #endregion
}
