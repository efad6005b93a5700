using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// The player's contacts (friends) and, when asked, the pending invitations: one ChatContactBar
/// each; tapping a contact opens a private chat with them.
/// </summary>
public class ChatContactPopup : Popup
{
    public class Parameter : PopupParameter
    {
        /// <summary>Show the invitations waiting for an answer instead of the friends.</summary>
        public bool lshowPendingInvited;
    }

    public UILabel titleLabel;
    public UITable table;
    public UIScrollView scrollView;
    public ChatContactBar barTemplate;

    private readonly List<ChatContactBar> _bars = new List<ChatContactBar>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter ?? new Parameter();
        if (titleLabel != null)
            titleLabel.text = Utils.XLAT(param.lshowPendingInvited ? "chat_contacts_pending_title" : "chat_contacts_title");
        Build(param.lshowPendingInvited ? PlayerData.inst.contacts.inviteds : PlayerData.inst.contacts.friends);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
    }

    void Build(Dictionary<long, PlayerInfo> players)
    {
        Clear();
        if (barTemplate == null || table == null || players == null)
            return;
        barTemplate.gameObject.SetActive(false);
        foreach (long uid in players.Keys)
        {
            GameObject go = Utils.DuplicateGOB(barTemplate.gameObject, table.transform);
            ChatContactBar bar = go.GetComponent<ChatContactBar>();
            bar.Setup(uid, PlayerData.inst.onlineFriendsManager.IsOnline(uid));
            bar.onBarClick = OnContactClick;
            _bars.Add(bar);
        }
        table.Reposition();
        if (scrollView != null)
            scrollView.ResetPosition();
    }

    void Clear()
    {
        foreach (ChatContactBar bar in _bars)
            if (bar != null)
                Destroy(bar.gameObject);
        _bars.Clear();
    }

    void OnContactClick(long uid)
    {
        Close();
        UIManager.inst.OpenDlg("Chat/ChatDlg", new Chat.ChatDlg.Parameter
        {
            channelType = Chat.ChatDlg.Parameter.ChannelType.personal,
            privateUid = uid
        }, true, true, true);
    }

    public void OnCloseClick()
    {
        Close();
    }
}
