using System;
using System.Collections;
using System.Collections.Generic;
using DB;

/// <summary>
/// Where server replies land. For each reply RequestManager hands over, the hub keeps the server
/// clock in step, gives the "data" section ("set"/"del") to DBManager, calls the sender's callback
/// with the "payload", tells the action's HubPort subscribers, and then delivers the pushes the
/// reply carries. Pushes travel inside "data" as a "push" list of {"cmd": push name, "payload":
/// ...}; their own table changes are in the same "set"/"del" sections, applied first.
/// </summary>
public class MessageHub
{
    public const string DATA_PUSH = "push";
    public const string PUSH_CMD = "cmd";
    public const string PUSH_PAYLOAD = "payload";

    private static MessageHub _inst;

    private readonly Dictionary<string, HubPort> _ports = new Dictionary<string, HubPort>();
    private readonly Stack<MessageInfo> _pool = new Stack<MessageInfo>();

    public static MessageHub inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new MessageHub();
            }
            return _inst;
        }
    }

    /// <summary>
    /// Keeps the ports: objects made before Init (GameEngine starts PlayerData first) may already
    /// listen on them. Dispose drops them at the end of a session.
    /// </summary>
    public void Init()
    {
        _pool.Clear();
    }

    /// <summary>
    /// Drops every port with its subscribers, so nothing of the ended session hears later replies.
    /// </summary>
    public void Dispose()
    {
        foreach (HubPort port in _ports.Values)
        {
            port.ClearEvents();
        }
        _ports.Clear();
        _pool.Clear();
    }

    /// <summary>
    /// The one port of this action or push name, made on first use.
    /// </summary>
    public HubPort GetPortByAction(string action)
    {
        HubPort port;
        if (!_ports.TryGetValue(action, out port))
        {
            port = new HubPort(action);
            _ports.Add(action, port);
        }
        return port;
    }

    public MessageInfo PopMsgInfo()
    {
        if (_pool.Count > 0)
        {
            return _pool.Pop();
        }
        return new MessageInfo();
    }

    public void OnMessage(MessageInfo info)
    {
        if (info == null)
        {
            return;
        }
        try
        {
            if (info.TimeStamp > 0)
            {
                NetServerTime.inst.OnServerTime(info.TimeStamp);
            }
            if (info.Data != null)
            {
                DBManager.inst.ReciveDatas(info.Data, info.TimeStamp);
            }
            if (info.Callback != null)
            {
                info.Callback(info.Ret, info.Payload);
            }
            // A reply that never arrived (no payload, not ok) is the sender's business only.
            if (info.Ret || info.Payload != null)
            {
                HubPort port;
                if (!string.IsNullOrEmpty(info.Action) && _ports.TryGetValue(info.Action, out port))
                {
                    port.Dispatch(info.Payload);
                }
            }
            DeliverPushes(info.Data as Hashtable);
        }
        finally
        {
            info.Reset();
            _pool.Push(info);
        }
    }

    private void DeliverPushes(Hashtable data)
    {
        if (data == null)
        {
            return;
        }
        ArrayList pushes = data[DATA_PUSH] as ArrayList;
        if (pushes == null)
        {
            return;
        }
        for (int i = 0; i < pushes.Count; i++)
        {
            Hashtable push = pushes[i] as Hashtable;
            if (push == null || push[PUSH_CMD] == null)
            {
                continue;
            }
            HubPort port;
            if (_ports.TryGetValue(push[PUSH_CMD].ToString(), out port))
            {
                port.Dispatch(push[PUSH_PAYLOAD]);
            }
        }
    }

    /// <summary>
    /// Reports a call that could not be sent or that the server refused.
    /// </summary>
    public void OnError(string action, string errmsg)
    {
        D.error("[MessageHub] {0}: {1}", action, errmsg);
    }
}
