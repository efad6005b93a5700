using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Must Bind contact before interacting
/// </summary>
public class ChatContactBar : MonoBehaviour
{
    /// <summary>
    /// Scene-bound widget references; all are expected to be assigned in the inspector.
    /// </summary>
    [SerializeField] private Panel panel;

    private DB.UserData userData;

    public long uid { get; private set; }
    private bool _isOnline;

    public bool isOnline
    {
        get { return _isOnline; }
        set
        {
            _isOnline = value;
            if (_isOnline)
            {
                panel.onlineState.color = panel.onlineColor;
            }
            else
            {
                panel.onlineState.color = panel.offlineColor;
            }
        }
    }

    public string userName
    {
        set
        {
            panel.playerName.text = value;
        }
    }

    private int _unreadMsg;

    public int unreadMsg
    {
        get { return _unreadMsg; }
        set
        {
            // Badge hides only at exactly zero; a negative count would still show.
            panel.unreadMsgContainer.gameObject.SetActive(value != 0);
            panel.unreadMsgCount.text = value.ToString();
            _unreadMsg = value;
        }
    }

    public void Setup(long inUid, bool onlineStatus)
    {
        uid = inUid;
        // Unknown users leave name, icon and state as they were, and later online updates are
        // ignored.
        userData = DB.DBManager.inst.DB_User.Get(uid);
        if (userData != null)
        {
            userName = userData.userName_Kingdom_Alliance_Name;
            isOnline = onlineStatus;
            // Cleared first so the badge hides if the channel count lookup throws.
            unreadMsg = 0;
            CustomIconLoader.Instance.requestCustomIcon(panel.playerIcon, userData.PortraitIconPath, userData.Icon);
            LordTitlePayload.Instance.ApplyUserAvator(panel.playerIcon, userData.LordTitle, 1);
            unreadMsg = GameEngine.Instance.ChatManager.GetChannelUnreadCount(userData.channelId);
            isMute = userData.IsShutUp;
        }
    }

    public Action<long> onBarClick;

    public void OnBarClick()
    {
        if (onBarClick != null)
        {
            onBarClick(uid);
        }
    }

    public void UpdateOnlineStatus(List<long> onlineStatus)
    {
        if (userData != null)
        {
            // Online state is matched by the user's channel id, not by uid.
            isOnline = onlineStatus.Contains(userData.channelId);
        }
    }

    public bool isMute
    {
        set { panel.muteIcon.gameObject.SetActive(value); }
    }

    [Serializable]
    protected class Panel
    {
        public Transform unreadMsgContainer;
        public UILabel unreadMsgCount;
        public UISprite onlineState;
        public Color onlineColor;
        public Color offlineColor;
        public UITexture playerIcon;
        public UILabel playerName;
        public UISprite muteIcon;
    }
}
