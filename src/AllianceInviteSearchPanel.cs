/*
 * Shows one player found by the alliance invite search, with name, power, level and portrait, and
 * lets the user send an alliance invite or open the player's profile. SetDetails must run first,
 * because both buttons send m_MemberID, which stays -1 until then.
 */
using System;
using System.Collections;
using UI;
using UnityEngine;

public class AllianceInviteSearchPanel : MonoBehaviour 
{
    public UITexture mIcon;
    public UILabel mName;
    public UILabel mPower;
    public UILabel mLevel;

    private long m_MemberID = -1;

    public Action onInviteSucceed;
    public void SetDetails(long memberID, string name, long power, long level, long portrait)
    {
        m_MemberID = memberID;
        mName.text = name;
        mPower.text = power.ToString();
        mLevel.text = level.ToString();
        var spritePath = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + portrait;
        BuilderFactory.Instance.HandyBuild(mIcon, spritePath, null, true);
    }

    public void OnInviteBtnPressed()
    {
        var param = new Hashtable();
        param.Add("alliance_id", PlayerData.inst.allianceId);
        param.Add("invite_uid", m_MemberID);
        MessageHub.inst.GetPortByAction("Alliance:allianceSendInvite").SendRequest(param, AllianceInvitedMemberCallback,true);   
    }

    public void OnInfoBtnPressed()
    {
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter() { uid = m_MemberID }, true, true, true);
    }

    /// <summary>
    /// Calls onInviteSucceed only when the server reports success and a handler is set.
    /// </summary>
    void AllianceInvitedMemberCallback(bool ret, object data)
    {
        if (ret)
        {
            if (onInviteSucceed != null)
                onInviteSucceed();
        }
    }
}
