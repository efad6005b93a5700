using System;
using System.Collections.Generic;

/// <summary>
/// One chat channel (kingdom, alliance, a chat room, or the player's own channel that carries all
/// private conversations): its messages in arrival order, the unread count, and the screen's
/// callbacks.
/// </summary>
public class ChatChannel
{
    /// <summary>Messages kept per channel; older ones are dropped.</summary>
    public const int MAX_MESSAGES = 200;

    public long channelId;

    /// <summary>The player's own message went out.</summary>
    public Action<ChatMessage> onMessageSended;
    /// <summary>A message arrived from someone else.</summary>
    public Action<ChatMessage> onMessageReceived;
    /// <summary>History of the channel (its id) arrived.</summary>
    public Action<long> onHistoryLoaded;

    private readonly List<ChatMessage> _messages = new List<ChatMessage>();
    private readonly Chat.ChatManager _manager;
    private readonly List<ChatMessage> _unread = new List<ChatMessage>();

    public ChatChannel(Chat.ChatManager manager, long id)
    {
        _manager = manager;
        channelId = id;
    }

    public List<ChatMessage> Messages
    {
        get { return _messages; }
    }

    public bool IsPersonal
    {
        get { return channelId == _manager.userChannelId; }
    }

    public int UnreadCount
    {
        get { return _unread.Count; }
    }

    /// <summary>Unread private messages from (or to) one contact's channel.</summary>
    public int GetUnreadCount(long contactChannelId)
    {
        return _unread.FindAll(m => m.senderChannelId == contactChannelId || m.receiveChannelId == contactChannelId).Count;
    }

    /// <summary>Takes a message in; its callback tells an open screen.</summary>
    public void AddMessage(ChatMessage message, bool ownMessage)
    {
        _messages.Add(message);
        if (_messages.Count > MAX_MESSAGES)
            _messages.RemoveAt(0);
        if (ownMessage)
        {
            if (onMessageSended != null)
                onMessageSended(message);
        }
        else
        {
            _unread.Add(message);
            if (onMessageReceived != null)
                onMessageReceived(message);
        }
        _manager.OnChannelUnreadChanged(this);
    }

    /// <summary>Everything in the channel counts as read (it is on screen).</summary>
    public void ReadMessages()
    {
        if (_unread.Count == 0)
            return;
        _unread.Clear();
        _manager.OnChannelUnreadChanged(this);
    }

    /// <summary>
    /// The channel's history is what it holds: the chat service keeps no older messages to ask for,
    /// so the screen hears at once that it is loaded.
    /// </summary>
    public void LoadGroupMessage()
    {
        if (onHistoryLoaded != null)
            onHistoryLoaded(channelId);
    }

    /// <summary>As LoadGroupMessage, for the player's own channel of private messages.</summary>
    public void LoadPersonalHistory()
    {
        LoadGroupMessage();
    }
}
