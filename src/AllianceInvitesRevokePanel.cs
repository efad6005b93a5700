/*
 * Row for one invitation the alliance has sent. SetDetails fills it from the user and city
 * databases. The profile button opens that player's profile, and the revoke button sends a revoke
 * request and then raises onRevoke.
 */
using System;
using System.Collections;
using UnityEngine;
using DB;
using UI;

public class AllianceInvitesRevokePanel : MonoBehaviour
{
    public UITexture mIcon;
    public UILabel mName;
    public UILabel mPower;
    public UILabel mLevel;

    private AllianceInvitedApplyData m_Candidate;

    private DB.UserData m_UserData;

    private DB.CityData m_CityData;

    public Action onRevoke;

    /// <summary>
    /// Looks up user and city data by the candidate's uid and fills name, power, city level and
    /// portrait.
    /// </summary>
    public void SetDetails(AllianceInvitedApplyData candidate)
    {
        m_Candidate = candidate;
        m_UserData = DBManager.inst.DB_User.Get(candidate.uid);
        m_CityData = DBManager.inst.DB_City.GetByUid(candidate.uid);

        mName.text = m_UserData.userName;
        mPower.text = m_UserData.power.ToString();
        mLevel.text = m_CityData.level.ToString();
        CustomIconLoader.Instance.requestCustomIcon(mIcon, m_UserData.PortraitIconPath, m_UserData.Icon);
        LordTitlePayload.Instance.ApplyUserAvator(mIcon, m_UserData.LordTitle);
    }

    public void OnProfilePressed()
    {
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail",
            new PlayerProfileDlgDetail.Parameter()
            {
                uid = m_Candidate.uid
            }, true, true, true);
    }

    /// <summary>
    /// Sends the player's alliance id and the invited uid to the revoke action; the response goes
    /// to OnRevoke.
    /// </summary>
    public void OnRevokeBtnPressed()
    {
        Hashtable postData = new Hashtable();
        postData.Add("alliance_id", PlayerData.inst.allianceId);
        postData.Add("invite_uid", m_Candidate.uid);
        MessageHub.inst.GetPortByAction("Alliance:revokeInviteByAlliance").SendRequest(postData, OnRevoke);
    }

    /// <summary>
    /// Raises onRevoke whenever a response arrives, whatever ret holds, so the owner rebuilds its
    /// list.
    /// </summary>
    private void OnRevoke(bool ret, object data)
    {
        if (onRevoke != null)
        {
            onRevoke();
        }
    }
}
