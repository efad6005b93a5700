// Stand-in for the real-time chat service (the message service the client joins at boot with its chat
// token): it keeps which listeners joined which channel and hands each message sent to a channel (its
// text form) to that channel's listeners, the sender's own connection included. It keeps no history.
using System;
using System.Collections.Generic;

public class ChatService
{
    private static readonly ChatService _instance = new ChatService();

    private readonly Dictionary<long, List<Action<string>>> _listeners = new Dictionary<long, List<Action<string>>>();

    public static ChatService Instance
    {
        get { return _instance; }
    }

    public void Join(long channelId, Action<string> listener)
    {
        lock (_listeners)
        {
            List<Action<string>> list;
            if (!_listeners.TryGetValue(channelId, out list))
            {
                list = new List<Action<string>>();
                _listeners[channelId] = list;
            }
            if (!list.Contains(listener))
            {
                list.Add(listener);
            }
        }
    }

    public void Leave(long channelId, Action<string> listener)
    {
        lock (_listeners)
        {
            List<Action<string>> list;
            if (_listeners.TryGetValue(channelId, out list))
            {
                list.Remove(listener);
            }
        }
    }

    /// <summary>Hands the message to every listener of the channel.</summary>
    public void Send(long channelId, string message)
    {
        List<Action<string>> listeners;
        lock (_listeners)
        {
            List<Action<string>> list;
            listeners = _listeners.TryGetValue(channelId, out list) ? new List<Action<string>>(list) : new List<Action<string>>();
        }
        foreach (Action<string> listener in listeners)
        {
            listener(message);
        }
    }
}
