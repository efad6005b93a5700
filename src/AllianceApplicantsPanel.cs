/*
 * Shows one alliance applicant's name, power, city level and portrait, taken from the local user
 * and city tables. Accept and deny send a request for that applicant to the player's current
 * alliance, then invoke onAccept or onDeny so the owner can react. SetDetails must run before any
 * button handler, because they all read m_Candidate.
 */
using UnityEngine;
using System;

public class AllianceApplicantsPanel : MonoBehaviour
{
    public UITexture mIcon;
    public UILabel mName;
    public UILabel mPower;
    public UILabel mLevel;
    public Action onAccept;
    public Action onDeny;

    DB.AllianceInvitedApplyData m_Candidate;
    DB.UserData m_UserData;
    DB.CityData m_CityData;

    public void SetDetails(DB.AllianceInvitedApplyData candidate)
    {
        m_Candidate = candidate;
        // User and city records are both looked up by the applicant's uid.
        m_UserData = DB.DBManager.inst.DB_User.Get(candidate.uid);
        m_CityData = DB.DBManager.inst.DB_City.GetByUid(candidate.uid);
        mName.text = m_UserData.userName;
        mPower.text = m_UserData.power.ToString();
        mLevel.text = m_CityData.level.ToString();
        CustomIconLoader.Instance.requestCustomIcon(mIcon, m_UserData.PortraitIconPath, m_UserData.Icon);
        // Applied after the custom icon request, on the same texture, using the user's LordTitle.
        LordTitlePayload.Instance.ApplyUserAvator(mIcon, m_UserData.LordTitle);
    }

    public void OnAcceptBtnPressed()
    {
        AllianceManager.Instance.AcceptOrDenyApplication(PlayerData.inst.allianceId, m_Candidate.uid, true, OnAccept);
    }

    /// <summary>
    /// ret is not inspected, so onAccept runs on every response that reaches this callback.
    /// </summary>
    void OnAccept(bool ret, object data)
    {
        if (onAccept != null)
        {
            onAccept();
        }
    }

    public void OnDenyBtnPressed()
    {
        AllianceManager.Instance.AcceptOrDenyApplication(PlayerData.inst.allianceId, m_Candidate.uid, false, OnDeny);
    }

    public void OnProfileBtnPressed()
    {
        UI.UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter()
        {
            uid = m_Candidate.uid,
        }, true, true, true);
    }

    /// <summary>
    /// Like OnAccept, this ignores ret and invokes onDeny whenever it is set.
    /// </summary>
    void OnDeny(bool ret, object data)
    {
        if (onDeny != null)
        {
            onDeny();
        }
    }
}
