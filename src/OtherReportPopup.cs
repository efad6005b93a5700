/*
 * Shows plain-text report mails and, for some mail types, a bottom button that leads to a related
 * screen. Init picks the header texture by mail type, falling back to the gather report header. It
 * fills the body from the mail and shows and labels the button per type. OnBottomButtonClicked
 * branches on the same types to close popups and open the alliance war, anniversary battle,
 * celebration or dragon phantom screens.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using System.Collections;

public class OtherReportPopup : BaseReportPopup
{
    public UILabel contentLabel;
    public UILabel bottomButtonLabel;
    public UIButton bottomButton;

    private WarMessage message;

    private List<GameObject> resourcesList = new List<GameObject>();

    /// <summary>
    /// Only the scouted report has its own header; every other type uses the default set in Init.
    /// </summary>
    Dictionary<MailType, string> texturePath = new Dictionary<MailType, string>()
    {
        { MailType.MAIL_TYPE_PVP_BE_SCOUTED_REPORT, "Texture/GUI_Textures/mail_report_scoute"}
    };

    void Init()
    {
        string defaultTexturePath = "Texture/GUI_Textures/gather_report_header";
        if (texturePath.ContainsKey(maildata.type))
        {
            defaultTexturePath = texturePath[maildata.type];
        }
        BuilderFactory.Instance.HandyBuild(headerTexture, defaultTexturePath, null, false);
        contentLabel.text = maildata.GetBodyString();

        // The button starts hidden, and only the three listed types can show it.
        bottomButton.gameObject.SetActive(false);
        switch (maildata.type)
        {
            case MailType.MAIL_TYPE_ALLIANCE_AC_NOTICE:     //联盟战中大多数mail类型走这里
                bottomButtonLabel.text = Utils.XLAT(maildata.IsInAnniversary2() ? "event_kingdom_conquest_title" : "event_center_name");
                // Alliance war notice mails show the button only when the title key is one of the
                // four warfare keys or the mail is in the anniversary period; the label switches
                // on the same period check.
                bottomButton.gameObject.SetActive(IsAllianceWarSpecialMail || maildata.IsInAnniversary2());     //控制联盟战中特殊Mail按钮显示
                break;
            case MailType.MAIL_TYPE_VALHALLA_ALLIANCE_CELEBRATION:
                bottomButtonLabel.text = Utils.XLAT("alliance_celebration_title");
                bottomButton.gameObject.SetActive(true);
                break;
            case MailType.MAIL_TYPE_DRAGON_PHANTOM_EXPIRED:
                bottomButtonLabel.text = Utils.XLAT("dragon_summon_shadow_name");
                bottomButton.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }

    #region UI Event

    public void OnBottomButtonClicked()
    {
        switch(maildata.type)
        {
            case MailType.MAIL_TYPE_ALLIANCE_AC_NOTICE:
                UIManager.inst.CloseAllPopup();

                // The condition groups as (anniversary and battle empty) or alliance war empty, so
                // an empty alliance war opens the activity screen even during the anniversary.
                if (maildata.IsInAnniversary2() && ActivityManager.Intance.PeakednessBattle.IsEmpty() ||
                    ActivityManager.Intance.allianceWar.IsEmpty())
                {
                    // show activity
                    UIManager.inst.publicHUD.OnActivityBtPressed();
                }
                else if (maildata.IsInAnniversary2() && NetServerTime.inst.ServerTimestamp >= ActivityManager.Intance.PeakednessBattle.RegistStartTime && 
                        NetServerTime.inst.ServerTimestamp < ActivityManager.Intance.PeakednessBattle.EndTime)
                {
                    // Inside the anniversary battle window, from registration start up to the end
                    // time, a player without an alliance gets a toast and nothing opens.
                    if (PlayerData.inst.allianceData == null)
                    {
                        UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_no_alliance"));
                        return;
                    }
                      
                    // Activity info is requested first, and the battle dialog opens only if the
                    // request succeeds.
                    MessageHub.inst.GetPortByAction("AC:getActivityInfo").SendRequest(null, (bool ret, object d) =>
                    {
                        if (ret)
                        {
                            UIManager.inst.OpenDlg("PeakednessBattle/PeakednessMainDlg",null,true,true,true);
                        }
                    }, true);  
                }  
                else if (PlayerData.inst.allianceData == null)
                {
                    UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_no_alliance"));
                    return;
                }
                else
                {
                    MessageHub.inst.GetPortByAction("AC:getActivityInfo").SendRequest(null, (bool ret, object d) =>
                   {
                       if (ret)
                       {
                           // The response is decoded into the shared alliance war data before that
                           // data is passed to the dialog.
                           ActivityManager.Intance.allianceWar.Decode(d as Hashtable);
                           AllianceWarMainDlg.Parameter para = new AllianceWarMainDlg.Parameter();
                           para.allianceWarData = ActivityManager.Intance.allianceWar;
                           UIManager.inst.OpenDlg("Alliance/AllianceWarDlg", para, true, true, true);
                       }
                   }, true);
                }
                break;
            case MailType.MAIL_TYPE_VALHALLA_ALLIANCE_CELEBRATION:
                // This popup is closed before the celebration screen opens.
                UIManager.inst.ClosePopup(ID);
                ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaAllianceCelebrationDlg");
                break;
            case MailType.MAIL_TYPE_DRAGON_PHANTOM_EXPIRED:
                // The click is traced before this popup closes and the phantom list opens.
                OperationTrace.TraceClick(ClickArea.SummonDragonPhantom_Mail);
                UIManager.inst.ClosePopup(ID);
                UIManager.inst.OpenDlg("Dragon/DragonPhantomListDlg");
                break;
        }
    }

        public void OnCloseBtnClick()
        {
            UIManager.inst.ClosePopup(ID);
        }
        #endregion

        public override void OnShow(UIControler.UIParameter orgParam)
        {
            base.OnShow(orgParam);
            Init();
        }

        /// <summary>
        /// True only for the four alliance warfare title keys; a missing title, key or value gives
        /// an empty key and therefore false.
        /// </summary>
        private bool IsAllianceWarSpecialMail
        {
            get
            {
                string mailTitleKey = string.Empty;
                if (maildata.HtTitle != null && maildata.HtTitle.ContainsKey("key") && maildata.HtTitle["key"] != null)
                {
                    mailTitleKey = maildata.HtTitle["key"].ToString();
                }

                if (mailTitleKey == "mail_title_alliance_warfare_registered" || mailTitleKey == "mail_title_alliance_warfare_begun" ||
                    mailTitleKey == "mail_title_alliance_warfare_opponents" || mailTitleKey == "mail_title_alliance_warfare_finished")
                {
                    return true;
                }

                return false;
            }
        }
    }
