using System.Collections;
using System.Collections.Generic;
using DB;
using UnityEngine;

/// <summary>
/// The chat-room tab: the rooms the player is in, from the reply to the Chat:getInitChatRooms the
/// chat screen sends as it opens the tab, one row each (a template with a label and a button);
/// tapping a room opens its channel in the chat screen. The room tab's badge shows while a room
/// has unread messages.
/// </summary>
public class ChatRoomViewController : MonoBehaviour
{
    public UITable table;
    public UIScrollView scrollView;
    public GameObject roomTemplate;
    public GameObject roomTabSymbol;

    private Chat.ChatManager _chatManager;
    private Chat.ChatDlg _dlg;
    private readonly List<long> _roomChannels = new List<long>();
    private readonly List<GameObject> _rows = new List<GameObject>();

    public void Show(Chat.ChatManager chatManager, ChatChannel current, Chat.ChatDlg dlg)
    {
        _chatManager = chatManager;
        _dlg = dlg;
        gameObject.SetActive(true);
        MessageHub.inst.GetPortByAction(PortType.CHAT_INIT_ROOM).AddEvent(OnRoomsLoaded);
    }

    public void Hide()
    {
        MessageHub.inst.GetPortByAction(PortType.CHAT_INIT_ROOM).RemoveEvent(OnRoomsLoaded);
        Clear();
        gameObject.SetActive(false);
    }

    void OnRoomsLoaded(object data)
    {
        if (this == null)
        {
            MessageHub.inst.GetPortByAction(PortType.CHAT_INIT_ROOM).RemoveEvent(OnRoomsLoaded);
            return;
        }
        Build(data);
    }

    /// <summary>Shows the room tab's badge while any room has unread messages.</summary>
    public void UpdateRoomTabSymbol()
    {
        bool unread = false;
        if (_chatManager != null)
            foreach (long channelId in _roomChannels)
                unread |= _chatManager.GetChatChannel(channelId).UnreadCount > 0;
        Utils.SetActive(roomTabSymbol, unread);
    }

    /// <summary>The reply is the room records, as a list or under "rooms".</summary>
    void Build(object data)
    {
        Clear();
        ArrayList rooms = data as ArrayList;
        if (rooms == null && data is Hashtable)
            rooms = ((Hashtable)data)["rooms"] as ArrayList;
        if (rooms == null || roomTemplate == null || table == null)
            return;
        roomTemplate.SetActive(false);
        foreach (object entry in rooms)
        {
            Hashtable room = entry as Hashtable;
            if (room == null)
                continue;
            long channelId = Utils.TryParseLong(room, ChatRoomData.Params.CHANNEL_ID);
            if (channelId == 0)
                continue;
            _roomChannels.Add(channelId);
            GameObject row = Utils.DuplicateGOB(roomTemplate, table.transform);
            UILabel label = row.GetComponentInChildren<UILabel>();
            if (label != null)
                label.text = System.Convert.ToString(room[ChatRoomData.Params.NAME]);
            UIButton button = row.GetComponentInChildren<UIButton>();
            if (button != null)
                button.onClick.Add(new EventDelegate(() => OpenRoom(channelId)));
            _rows.Add(row);
        }
        table.Reposition();
        if (scrollView != null)
            scrollView.ResetPosition();
        UpdateRoomTabSymbol();
    }

    void OpenRoom(long channelId)
    {
        if (_dlg == null)
            return;
        Hide();
        _dlg.SelectChannel(channelId);
    }

    void Clear()
    {
        foreach (GameObject row in _rows)
            if (row != null)
                Destroy(row);
        _rows.Clear();
        _roomChannels.Clear();
    }
}
