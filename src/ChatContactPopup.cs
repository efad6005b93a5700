/*
 * The parameter picks one of two lists, both built from DB_Contacts into the same table from
 * different templates. _bars holds either kind as MonoBehaviour, so one Clear removes them all.
 * Lists are built on show and destroyed on hide, so each opening reflects the current contacts.
 * Tapping a friend closes this popup and opens the chat dialog on a personal channel with that
 * uid.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// The player's contacts (friends, DB_Contacts), one ChatContactBar each, tapping one opens a
/// private chat with them; or, when asked, the invitations waiting for an answer, one
/// ContactPendingBar each (accept, ignore, profile).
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
    public ContactPendingBar pendingTemplate;

    private readonly List<MonoBehaviour> _bars = new List<MonoBehaviour>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Without a parameter, the friends list shows.
        Parameter param = orgParam as Parameter ?? new Parameter();
        if (titleLabel != null)
            titleLabel.text = Utils.XLAT(param.lshowPendingInvited ? "chat_contacts_pending_title" : "chat_contacts_title");
        if (param.lshowPendingInvited)
            BuildPending(DB.DBManager.inst.DB_Contacts.invited);
        else
            Build(DB.DBManager.inst.DB_Contacts.friends);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
    }

    void Build(List<long> players)
    {
        Clear();
        // A missing template, table or list leaves the table empty after the clear.
        if (barTemplate == null || table == null || players == null)
            return;
        barTemplate.gameObject.SetActive(false);
        foreach (long uid in players)
        {
            GameObject go = Utils.DuplicateGOB(barTemplate.gameObject, table.transform);
            ChatContactBar bar = go.GetComponent<ChatContactBar>();
            // Online state is read once per build.
            bar.Setup(uid, PlayerData.inst.onlineFriendsManager.IsOnline(uid));
            bar.onBarClick = OnContactClick;
            _bars.Add(bar);
        }
        table.Reposition();
        if (scrollView != null)
            scrollView.ResetPosition();
    }

    void BuildPending(List<long> players)
    {
        Clear();
        if (pendingTemplate == null || table == null)
            return;
        pendingTemplate.gameObject.SetActive(false);
        foreach (long uid in players)
        {
            // No click handler is set on pending bars here.
            ContactPendingBar bar = Utils.DuplicateGOB(pendingTemplate.gameObject, table.transform).GetComponent<ContactPendingBar>();
            bar.Setup(uid);
            _bars.Add(bar);
        }
        table.Reposition();
        if (scrollView != null)
            scrollView.ResetPosition();
    }

    void Clear()
    {
        foreach (MonoBehaviour bar in _bars)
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
