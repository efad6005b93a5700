/*
 * One row in the list of players who can be called back. SetData stores the entry, sets the
 * portrait and full name, and shows the offline state with the time since LoginTime measured
 * against server time. Clicking the row opens the chat menu popup for that player, with the
 * entry's name, icon, uid and portrait.
 */
using UnityEngine;

public class GloryCallbackUserRenderer : MonoBehaviour
{
    public UITexture m_MemberPortrait;
    public UITexture m_MemberCrown;
    public UISprite m_MemberFlag;
    public UILabel m_MemberName;

    public UILabel m_OnlinePower;
    public UILabel m_OfflinePower;

    public UILabel m_Online;
    public UILabel m_Offline;

    private DB.AllianceData m_AllianceData;
    private DB.UserData m_UserData;
    private int m_Title;

    GloryCallbackActivityPayload.GloryNeedToCallbackUserData _data;

    public void OnItemClick()
    {
        // The popup is always opened with a mute-admin value of 0 and personal channel 0.
        var personMuteAdmin = 0;

        UI.UIManager.inst.OpenPopup("Chat/ChatMenuPopup", new ChatMenuPopup.Paramer()
        {
            personalChannelId = 0,
            personalName = _data.Name,
            senderCustomIcon = _data.Icon,
            personalUid = _data.Uid,
            personMuteAdmin = personMuteAdmin,
            personIcon = _data.Portrait,
            content = string.Empty,
        });

    }

    public void Dispose()
    {

    }
    public void SetData(GloryCallbackActivityPayload.GloryNeedToCallbackUserData data)
    {
        _data = data;



        SetCurrentUser(data.FullName, data.PortraitPath);
        // isOnline is always false here, so rows from SetData always take the offline branch and
        // show UnderCallUserName in the offline label.
        SetUserStatus(false,data.LoginTime, data.UnderCallUserName);
    }

    void SetCurrentUser(string userName, string portraitPath)
    {
        Utils.SetPortrait(m_MemberPortrait, portraitPath);
        m_MemberName.text = userName;
    }

    void SetUserStatus(bool isOnline, long lastLoginTime, string otherName)
    {
        // Online uses white tints for the crown and flag; offline uses blue.
        if (isOnline)
        {
            m_MemberCrown.color = Color.white;
            m_MemberFlag.color = Color.white;
            m_Online.gameObject.SetActive(true);
            m_Offline.gameObject.SetActive(false);
            m_OnlinePower.text = otherName;
        }
        else
        {
            m_MemberCrown.color = Color.blue;
            m_MemberFlag.color = Color.blue;
            m_Online.gameObject.SetActive(false);
            m_Offline.gameObject.SetActive(true);
            m_OfflinePower.text = otherName;
            // Example: a server timestamp of 1000 and a LoginTime of 400 pass a difference of 600
            // to FormatOfflineTime.
            long offlineTime = NetServerTime.inst.ServerTimestamp - lastLoginTime;
            m_Offline.text = Utils.FormatOfflineTime(offlineTime);
        }
    }
}
