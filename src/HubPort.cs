using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One server action ("Module:method") or push name as seen by the game. SendRequest and
/// SendLoader send the action through RequestManager; AddEvent handlers hear every reply to the
/// action (and every push of that name) with its payload, whoever sent it.
/// </summary>
public class HubPort
{
    private readonly string _action;
    private readonly List<Action<object>> _handlers = new List<Action<object>>();

    public HubPort(string action)
    {
        _action = action;
    }

    public void SendRequest(Hashtable postData, Action<bool, object> callback = null, bool blockScreen = true)
    {
        RequestManager.inst.SendRequest(_action, postData, callback, blockScreen);
    }

    /// <summary>
    /// Sends the action without parameters.
    /// </summary>
    public void SendRequest(Action<bool, object> callback)
    {
        RequestManager.inst.SendRequest(_action, null, callback, true);
    }

    public void SendLoader(Hashtable postData, Action<bool, object> callback = null, bool autoRetry = true, bool useStack = false)
    {
        RequestManager.inst.SendLoader(_action, postData, callback, autoRetry, useStack);
    }

    /// <summary>
    /// Adding the same handler twice keeps one entry.
    /// </summary>
    public void AddEvent(Action<object> handler)
    {
        if (handler != null && !_handlers.Contains(handler))
        {
            _handlers.Add(handler);
        }
    }

    public void RemoveEvent(Action<object> handler)
    {
        _handlers.Remove(handler);
    }

    /// <summary>
    /// Calls the handlers in the order they were added, on a copy, so a handler may remove itself.
    /// </summary>
    public void Dispatch(object payload)
    {
        if (_handlers.Count == 0)
        {
            return;
        }
        Action<object>[] handlers = _handlers.ToArray();
        for (int i = 0; i < handlers.Length; i++)
        {
            handlers[i](payload);
        }
    }

    public void ClearEvents()
    {
        _handlers.Clear();
    }
}
