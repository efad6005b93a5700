/*
 * Rebuilds one bar per friend uid each time the list is shown and destroys them when it is hidden;
 * taps are passed up as the friend's uid.
 */
using System;
using System.Collections.Generic;
using DB;
using UnityEngine;

/// <summary>The contact list beside private chat: one ChatContactBar per friend (DB_Contacts); tapping one tells onContactBarClick.</summary>
public class ChatContactList : MonoBehaviour
{
    public UITable table;
    public UIScrollView scrollView;
    public ChatContactBar barTemplate;

    public Action<long> onContactBarClick;

    private readonly List<ChatContactBar> _bars = new List<ChatContactBar>();

    public void Show()
    {
        gameObject.SetActive(true);
        Build();
    }

    public void Hide()
    {
        Clear();
        gameObject.SetActive(false);
    }

    void Build()
    {
        Clear();
        if (barTemplate == null || table == null)
            return;
        // The template is hidden so that only its copies show.
        barTemplate.gameObject.SetActive(false);
        foreach (long uid in DBManager.inst.DB_Contacts.friends)
        {
            GameObject go = Utils.DuplicateGOB(barTemplate.gameObject, table.transform);
            ChatContactBar bar = go.GetComponent<ChatContactBar>();
            // Online state is read once at build time and is not refreshed while the list is open.
            bar.Setup(uid, PlayerData.inst.onlineFriendsManager.IsOnline(uid));
            bar.onBarClick = OnBarClick;
            _bars.Add(bar);
        }
        table.Reposition();
        if (scrollView != null)
            scrollView.ResetPosition();
    }

    void OnBarClick(long uid)
    {
        if (onContactBarClick != null)
            onContactBarClick(uid);
    }

    void Clear()
    {
        foreach (ChatContactBar bar in _bars)
            if (bar != null)
                Destroy(bar.gameObject);
        // Destroy is deferred to the end of the frame, but the list is emptied at once so the next
        // build starts clean.
        _bars.Clear();
    }
}
