/*
 * Action popup for one alliance member, opened with the viewer's and the target's user data and
 * titles. UpdateUI shows only the buttons allowed by the AllianceUtilities permission checks and a
 * few direct title comparisons. Each button handler either opens a follow-up popup or dialog, or
 * sends a request directly. The promote, demote and transfer flows pass callbacks that write the
 * new title back into m_Parameter, redraw, and play a crown effect, so this popup stays open and
 * reflects the change. OnShow must run first because every handler reads m_Parameter.
 */
using UnityEngine;
using System;
using System.Collections;
using DB;
using I2.Loc;
using UI;

public class AllianceMemberOptionPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public UserData yourUserData;
        public long yourTitle;
        public UserData targetUserData;
        public long targetTitle;
    }
    
    public UITexture m_Portrait;
    public UITexture m_Crown;
    public UIButton m_Application;
    public UIButton m_TransferLeadership;
    public UIButton m_InviteTeleport;
    public UIButton m_Promote;
    public UIButton m_Demote;
    public UIButton m_Kick;
    public UIButton m_Reinforce;
    public UIButton m_Trade;
    public UIButton m_Refuse;
    public UIButton m_Approve;
    public UIButton m_Mail;
    public UIButton m_Detail;
    public UILabel m_PlayerName;
    public RoundTable m_Left;
    public RoundTable m_Right;

    /// <summary>
    /// Effect prefab paths for PlayParticle, which attaches the instance under the crown.
    /// </summary>
    private const string PROMOTE_EFFECT = "Prefab/VFX/fx_Alliance_up";
    private const string DEMOTE_EFFECT = "Prefab/VFX/fx_Alliance_falling";
    
    private Parameter m_Parameter = null;
    /// <summary>
    /// Holds at most one live effect instance; PlayParticle destroys the previous one before
    /// creating another.
    /// </summary>
    private GameObject m_Particle = null;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;

        UpdateUI();
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnApplication()
    {
        // Reads the stored application record to show its comment. UpdateUI enables this button
        // only when that record exists and has a non-empty comment.
        DB.AllianceInvitedApplyData ad = DBManager.inst.DB_AllianceInviteApply.Get(PlayerData.inst.allianceId, m_Parameter.targetUserData.uid);
        MessageBoxWith1Button.Parameter p = new MessageBoxWith1Button.Parameter();
        p.Title = ScriptLocalization.Get("alliance_application_message_title", true);
        p.Content = ad.comment;
        p.Okay = ScriptLocalization.Get("id_uppercase_okay", true);
        p.OkayCallback = null;
        UIManager.inst.OpenPopup("MessageBoxWith1Button", p);
    }

    public void OnTransferLeadership()
    {
        AllianceTransferPopup.Parameter p = new AllianceTransferPopup.Parameter();
        p.targetUid = m_Parameter.targetUserData.uid;
        // On success, announces the transfer in chat, sets the viewer's title to the literal 3 and
        // the target's to Highlord, then redraws so the buttons match the new roles.
        p.callback = new System.Action<bool, object>((bool ret, object result) =>
        {
            if (ret)
            {
                ChatMessageManager.SendAllianceMessage(ChatMessageManager.AllianceMessageType.transferLeadership, m_Parameter.targetUserData.userName);
                m_Parameter.yourTitle = 3;
                m_Parameter.targetTitle = AllianceTitle.Highlord;
                UpdateUI();
                PlayParticle(PROMOTE_EFFECT);
            }
        });
        UIManager.inst.OpenPopup("Alliance/AllianceTransferPopup", p);
    }

    public void OnInviteTeleport()
    {
        // This popup closes before the invite confirmation opens, so no title update comes back
        // here.
        OnClosePressed();
        AllianceInviteTeleportPopup.Parameter p = new AllianceInviteTeleportPopup.Parameter();
        p.userData = m_Parameter.targetUserData;
        UIManager.inst.OpenPopup("Alliance/AllianceInviteTeleportPopup", p);
    }

    public void OnPromote()
    {
        AlliancePromotePopup.Parameter p = new AlliancePromotePopup.Parameter();
        p.uid = m_Parameter.targetUserData.uid;
        p.oldTitle = m_Parameter.targetTitle;
        // The next title is the current one plus 1, for example 2 → 3. onsuccess copies p.title
        // back into m_Parameter, so a second promote starts from 3.
        p.title = m_Parameter.targetTitle + 1;
        p.name = m_Parameter.targetUserData.userName;
        p.onsuccess = delegate()
        {
            m_Parameter.targetTitle = p.title;
            UpdateUI();
            PlayParticle(PROMOTE_EFFECT);
        };
        UIManager.inst.OpenPopup("Alliance/AlliancePromotePopup", p);
    }

    public void OnDemote()
    {
        AllianceDemotePopup.Parameter p = new AllianceDemotePopup.Parameter();
        p.uid = m_Parameter.targetUserData.uid;
        p.oldTitle = m_Parameter.targetTitle;
        // Mirror of OnPromote with title minus 1, for example 3 → 2, followed by the falling
        // effect.
        p.title = m_Parameter.targetTitle - 1;
        p.name = m_Parameter.targetUserData.userName;
        p.onsuccess = delegate()
        {
            m_Parameter.targetTitle = p.title;
            UpdateUI();
            PlayParticle(DEMOTE_EFFECT);
        };
        UIManager.inst.OpenPopup("Alliance/AllianceDemotePopup", p);
    }

    private void PlayParticle(string path)
    {
        if (m_Particle)
        {
            Destroy(m_Particle);
            m_Particle = null;
        }
        // The loaded prefab is instantiated under the crown at zero offset and unit scale. The
        // asset is then unloaded whether or not the load produced an object.
        GameObject go = AssetManager.Instance.Load(path) as GameObject;
        if (go)
        {
            m_Particle = GameObject.Instantiate<GameObject>(go);
            m_Particle.transform.parent = m_Crown.transform;
            m_Particle.transform.localPosition = Vector3.zero;
            m_Particle.transform.localScale = Vector3.one;
        }
        AssetManager.Instance.UnLoadAsset(path);
    }

    public void OnKick()
    {
        // Members with troops in an alliance construct cannot be kicked and only get a toast. If
        // the alliance is in a joined war, a quit confirmation must be accepted before KickMember
        // runs.
        if (AllianceBuildUtils.HasAcTroop(m_Parameter.targetUserData.uid))
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_quit_alliance"), null, 3, true);
            return;
        }

        if (AllianceWarPayload.Instance.IsAllianceCurrentJoined())
        {
            AllianceWarPayload.Instance.ShowAllianceQuitConfirm(AllianceWarPayload.AllianceActionType.KickOut, null, () =>
            {
                KickMember();
            });
        }else
        {
            KickMember();
        }
    }

    private void KickMember()
    {
        // Closes this popup first. If the target has healing data in the alliance hospital, a
        // Yes/No warning appears; Yes continues to the kick confirmation and No stops.
        OnClosePressed();

        bool hasHealingTroops = false;
        AllianceHospitalData ahd = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
        if (ahd != null)
        {
            var healingData = ahd.GetHealingData(m_Parameter.targetUserData.uid);
            if (healingData != null)
            {
                hasHealingTroops = true;
            }
        }

        if (hasHealingTroops)
        {
            MessageBoxWith2Buttons.Parameter p = new MessageBoxWith2Buttons.Parameter();
            p.title = ScriptLocalization.Get("id_uppercase_warning", true);
            p.content = ScriptLocalization.Get("alliance_kick_member_hospital_troops_warning", true);
            p.yes = ScriptLocalization.Get("id_uppercase_yes", true);
            p.no = ScriptLocalization.Get("id_uppercase_no", true);

            p.yesCallback = delegate () {
                ShowKickPopup();
            };

            p.noCallback = delegate () {
            };

            UIManager.inst.OpenPopup("MessageBoxWith2Buttons", p);
        }
        else
        {
            ShowKickPopup();
        }
    }

    private void ShowKickPopup()
    {
        // Hands uid and name to the kick confirmation popup, which sends the request and the chat
        // notice.
        AllianceKickPopup.Parameter p2 = new AllianceKickPopup.Parameter();
        p2.uid = m_Parameter.targetUserData.uid;
        p2.name = m_Parameter.targetUserData.userName;
        UIManager.inst.OpenPopup("Alliance/AllianceKickPopup", p2);
    }

    public void OnReinforce()
    {
        OnClosePressed();

        // The march dialog targets the member's city location and id from the local city cache.
        CityData cityData = DBManager.inst.DB_City.GetByUid(m_Parameter.targetUserData.uid);

        MarchAllocDlg.Parameter p = new MarchAllocDlg.Parameter();
        p.marchType = MarchAllocDlg.MarchType.reinforce;
        p.location = cityData.cityLocation;
        p.targetUid = m_Parameter.targetUserData.uid;
        p.targetCityId = cityData.cityId;
        UIManager.inst.OpenDlg("MarchAllocDlg", p, true, true, true);
    }

    public void OnTrade()
    {
        OnClosePressed();
        bool hasMarketPlace = false;
        // Trading needs a marketplace of level 1 or higher. Otherwise NoMarketplaceDlg opens
        // instead.
        int highestLevel = CityManager.inst.GetHighestBuildingLevelFor("marketplace");
        if (highestLevel > 0)
            hasMarketPlace = true;

        if (hasMarketPlace)
        {
            AllianceSendResources.Parameter p = new AllianceSendResources.Parameter();
            p.Uid = m_Parameter.targetUserData.uid;
            BuildingInfo binfo = ConfigManager.inst.DB_Building.GetData("marketplace", highestLevel);
            float tradeTax = ConfigManager.inst.DB_BenefitCalc.GetFinalData(0f, "calc_tradetax");
            // Tax is rounded to two decimals, for example 0.1234 → 0.12. Capacity feeds the
            // marketplace level's Benefit_Value_1 through calc_trade_capacity.
            p.TaxPercent = System.Math.Round(tradeTax, 2);
            p.MaxResourceLoad = ConfigManager.inst.DB_BenefitCalc.GetFinalData((int)binfo.Benefit_Value_1, "calc_trade_capacity");

            CityData cityData = DBManager.inst.DB_City.GetByUid(m_Parameter.targetUserData.uid);
            p.TargetLocation = cityData.cityLocation;

            UIManager.inst.OpenPopup("AllianceSendTradePopup", p);
        }
        else
        {
            UIManager.inst.OpenDlg("NoMarketplaceDlg", null, true, true, true);
        }
    }

    public void OnRefuse()
    {
        OnClosePressed();
        // The last argument selects deny (false) here and accept (true) in OnApprove.
        AllianceManager.Instance.AcceptOrDenyApplication(PlayerData.inst.allianceId, m_Parameter.targetUserData.uid, false);
    }

    public void OnApprove()
    {
        OnClosePressed();
        AllianceManager.Instance.AcceptOrDenyApplication(PlayerData.inst.allianceId, m_Parameter.targetUserData.uid, true);
    }

    public void OnMail()
    {
        OnClosePressed(); 
        Hashtable alliance = new Hashtable();
        alliance["alliance_id"] = PlayerData.inst.allianceId;
        // Opens the mail composer with the target's user name as the single recipient.
        var ncond = new System.Collections.Generic.List<string>();
        ncond.Add(m_Parameter.targetUserData.userName);
        PlayerData.inst.mail.ComposeMail(ncond);
    }

    public void OnDetail()
    {
        OnClosePressed(); 
        // Opens the full profile dialog for the target uid.
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter()
        {
            uid = m_Parameter.targetUserData.uid
        });
    }
    
    private void UpdateUI()
    {
        UserData ud = m_Parameter.targetUserData;
        UserData yud = m_Parameter.yourUserData;
        long title = m_Parameter.targetTitle;
        long ytitle = m_Parameter.yourTitle;
        AllianceInvitedApplyData ad = DBManager.inst.DB_AllianceInviteApply.Get(PlayerData.inst.allianceId, ud.uid);
        // Application, Refuse and Approve share one visibility rule from CanHandleApplication.
        // Application is additionally disabled when there is no comment to show.
        m_Application.isEnabled = ad != null && !string.IsNullOrEmpty(ad.comment);
        m_Application.gameObject.SetActive(AllianceUtilities.CanHandleApplication(ytitle, title));
        m_Refuse.gameObject.SetActive(AllianceUtilities.CanHandleApplication(ytitle, title));
        m_Approve.gameObject.SetActive(AllianceUtilities.CanHandleApplication(ytitle, title));
        m_InviteTeleport.gameObject.SetActive(AllianceUtilities.CanInviteTeleport(yud.uid, ytitle, ud.uid, title));
        m_TransferLeadership.gameObject.SetActive(AllianceUtilities.CanTransfer(yud.uid, ytitle, ud.uid, title));
        m_Promote.gameObject.SetActive(AllianceUtilities.CanPromote(yud.uid, ytitle, ud.uid, title));
        m_Demote.gameObject.SetActive(AllianceUtilities.CanDemote(yud.uid, ytitle, ud.uid, title));
        m_Kick.gameObject.SetActive(AllianceUtilities.CanKick(yud.uid, ytitle, ud.uid, title));
        // Reinforce and Trade need both sides above Commoner and a target other than the viewer.
        m_Reinforce.gameObject.SetActive(title != AllianceTitle.Commoner && yud.uid != ud.uid && ytitle != AllianceTitle.Commoner);
        m_Trade.gameObject.SetActive(title != AllianceTitle.Commoner && yud.uid != ud.uid && ytitle != AllianceTitle.Commoner);
        // Mail and Detail are hidden on the viewer's own entry.
        m_Mail.gameObject.SetActive(yud.uid != ud.uid);
        m_Detail.gameObject.SetActive(yud.uid != ud.uid);


        Utils.SetPortrait(m_Portrait, ud.PortraitPath);
        BuilderFactory.Instance.HandyBuild(m_Crown, AllianceUtilities.GetCrownIconPath(title), null, false, false, string.Empty);
        // The crown icon is built for every title but is hidden for Commoner.
        m_Crown.gameObject.SetActive(title != AllianceTitle.Commoner);
        m_PlayerName.text = ud.userName;

        // Both button columns are re-laid out after the visibility changes above.
        m_Left.Reposition();
        m_Right.Reposition();
    }
}
