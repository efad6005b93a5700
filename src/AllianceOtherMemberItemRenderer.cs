/*
 * Row for one alliance member that shows the crown for the title, the portrait, the name and the
 * power, and opens an action on click. SetData stores the alliance, user and title and redraws the
 * row. SetNominate switches the click between appointing this user as king and opening the member
 * options popup.
 */
using System.Collections;
using System.Collections.Generic;

using I2.Loc;
using UI;
using UnityEngine;


/** 
 *  @class  AllianceOtherMemberItemRenderer
 */
public class AllianceOtherMemberItemRenderer : MonoBehaviour, IMemberItemRenderer, IOnlineUpdateable
{
    public UITexture m_MemberPortrait;
    public UITexture m_MemberCrown;
    public UILabel m_MemberName;
    public UILabel m_MemberPower;

    public void SetData(DB.AllianceData allianceData, DB.UserData userData, int title)
    {
        m_AllianceData = allianceData;
        m_UserData = userData;
        m_Title = title;
        UpdateUI();
    }

    public void SetNominate(bool nominate)
    {
        m_Nominate = nominate;
    }

    //
    // Mono.
    //

    public void OnItemClick()
    {
        if (m_Nominate)
        {
            // In nominate mode a confirm popup appears, and only its right button sends
            // wonder:appointKing with this user's uid.
            UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter()
            {
                title = ScriptLocalization.Get("id_uppercase_confirm", true),
                description = ScriptLocalization.Get("throne_king_appoint_confirm", true),
                leftButtonClickEvent = null,
                rightButtonClickEvent = () =>
                {
                    Hashtable postData = new Hashtable();
                    postData.Add("target_uid", m_UserData.uid);
                    RequestManager.inst.SendRequest("wonder:appointKing", postData, null, true);
                }
            });
        }
        else
        {
            var param = new AllianceMemberOptionPopup.Parameter();
            param.targetUserData = m_UserData;
            param.targetTitle = m_Title;

            // The viewer's own title comes from the alliance member table; if the viewer is not
            // found there, 0 is passed.
            var member = m_AllianceData.members.Get(PlayerData.inst.uid);
            param.yourTitle = member != null ? member.title : 0;
            param.yourUserData = PlayerData.inst.userData;
            UIManager.inst.OpenPopup("Alliance/AllianceMemberOptionPopup", param);
        }
    }

    public void UpdateOnlineStatus(List<long> onlineStatus)
    {
    }

    void UpdateUI()
    {
        // The crown icon depends only on the title, so all rows under one header share it.
        var iconPath = AllianceUtilities.GetCrownIconPath(m_Title);
        BuilderFactory.Instance.HandyBuild(m_MemberCrown, iconPath, null, true);
        BuilderFactory.Instance.HandyBuild(m_MemberPortrait, m_UserData.PortraitPath, null, true);
        m_MemberName.text = m_UserData.userName;
        m_MemberPower.text = Utils.FormatThousands(m_UserData.power.ToString());
    }

    //
    // Members.
    //

    DB.AllianceData m_AllianceData;
    DB.UserData m_UserData;
    int m_Title;
    bool m_Nominate;

    GameObject IOnlineUpdateable.gameObject
    {
        get
        {
            return gameObject;
        }
    }
}
