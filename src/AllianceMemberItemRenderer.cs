/*
 * Draws one alliance member row: crown for the title, portrait, name, power, and an online or
 * offline label. SetData stores the alliance, user and title and redraws. UpdateOnlineStatus later
 * refreshes only the status part from a list of online channel ids. Clicking the row opens the
 * member option popup with the stored data.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using UI;

/// <summary>
/// Row contract for member lists. SetData fills a row, and online refreshes arrive through
/// IOnlineUpdateable.
/// </summary>
public interface IMemberItemRenderer : IOnlineUpdateable
{
    void SetData(AllianceData allianceData, UserData userData, int title);
    void SetNominate(bool nominate);
}

public class AllianceMemberItemRenderer : MonoBehaviour, IMemberItemRenderer, IOnlineUpdateable
{
    public UITexture m_MemberPortrait;
    public UITexture m_MemberCrown;
    public UISprite m_MemberFlag;
    public UILabel m_MemberName;
    public UILabel m_OnlinePower;
    public UILabel m_OfflinePower;
    public UILabel m_Online;
    public UILabel m_Offline;

    private AllianceData m_AllianceData = null;
    private UserData m_UserData = null;
    private int m_Title = 0; /* 0 - 6 */

    public void SetData(AllianceData allianceData, UserData userData, int title)
    {
        m_AllianceData = allianceData;
        m_UserData = userData;
        m_Title = title;

        // The local player's own row is forced online. This writes to the shared UserData object,
        // not a copy.
        if (m_UserData.uid == PlayerData.inst.uid)
        {
            m_UserData.online = true;
        }

        UpdateUI();
    }
    
    public void SetNominate(bool nominate)
    {
    }

    public void OnItemClick()
    {
        AllianceMemberOptionPopup.Parameter parameter = new AllianceMemberOptionPopup.Parameter();
        parameter.targetUserData = m_UserData;
        parameter.targetTitle = m_Title;

        // The viewer's title falls back to 0 when the viewer is not found in this alliance's
        // member list.
        AllianceMemberData amd = m_AllianceData.members.Get(PlayerData.inst.uid);
        if (amd != null)
        {
            parameter.yourTitle = amd.title;
        }
        else
        {
            parameter.yourTitle = 0;
        }
        parameter.yourUserData = PlayerData.inst.userData;

        UIManager.inst.OpenPopup("Alliance/AllianceMemberOptionPopup", parameter);
    }

    /// <summary>
    /// Matching is by channelId, not uid. The row goes online only if its user's channelId is in
    /// the list, and lastLogin is then set to the current server time. Offline duration is
    /// therefore measured from the last poll that saw the user online.
    /// </summary>
    public void UpdateOnlineStatus(List<long> onlineStatus)
    {
        m_UserData.online = false;
        for (int i = 0; i < onlineStatus.Count; ++i)
        {
            if (onlineStatus[i] == m_UserData.channelId)
            {
                m_UserData.online = true;
                m_UserData.lastLogin = NetServerTime.inst.ServerTimestamp;
                break;
            }
        }

        UpdateStatus();
    }

    private void UpdateUI()
    {
        // The crown is hidden for title 0, but its icon is still built from the title.
        m_MemberCrown.gameObject.SetActive(m_Title != 0);
        string crownIconPath = AllianceUtilities.GetCrownIconPath(m_Title);
        BuilderFactory.Instance.HandyBuild(m_MemberCrown, crownIconPath, null, true, false, string.Empty);

        Utils.SetPortrait(m_MemberPortrait, m_UserData.PortraitPath);
        m_MemberName.text = m_UserData.userName;
        UpdateStatus();
    }

    private void UpdateStatus()
    {
        // Online rows are tinted white; offline rows are tinted blue and show elapsed time. For
        // example, lastLogin 3600 seconds before server time passes 3600 to FormatOfflineTime.
        if (m_UserData.online)
        {
            m_MemberCrown.color = Color.white;
            m_MemberFlag.color = Color.white;

            m_Online.gameObject.SetActive(true);
            m_Offline.gameObject.SetActive(false);

            m_OnlinePower.text = Utils.FormatThousands(m_UserData.power.ToString());
        }
        else
        {
            m_MemberCrown.color = Color.blue;
            m_MemberFlag.color = Color.blue;

            m_Online.gameObject.SetActive(false);
            m_Offline.gameObject.SetActive(true);

            m_OfflinePower.text = Utils.FormatThousands(m_UserData.power.ToString());

            long diff = NetServerTime.inst.ServerTimestamp - m_UserData.lastLogin;
            m_Offline.text = Utils.FormatOfflineTime(diff);
        }
    }

    /// <summary>
    /// Explicit interface member that returns this component's own GameObject.
    /// </summary>
    GameObject IOnlineUpdateable.gameObject
    {
        get { return gameObject; }
    }
}
