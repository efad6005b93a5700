using System;
using System.Collections.Generic;

/// <summary>
/// The client's side of the push connection: who of a list of players (by chat channel) is online.
/// Without a push connection the only player known to be online is the local one.
/// </summary>
public class PushManager
{
    private static PushManager _inst;

    private readonly List<long> _online = new List<long>();

    public static PushManager inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new PushManager();
            }
            return _inst;
        }
    }

    /// <summary>
    /// Answers with the channels of channelIds that are online.
    /// </summary>
    public void GetOnlineUsers(List<long> channelIds, Action<List<long>> callback)
    {
        _online.Clear();
        if (channelIds != null && PlayerData.inst != null && PlayerData.inst.userData != null)
        {
            long own = PlayerData.inst.userData.channelId;
            if (channelIds.Contains(own))
            {
                _online.Add(own);
            }
        }
        if (callback != null)
        {
            callback(new List<long>(_online));
        }
    }

    public void Dispose()
    {
        _online.Clear();
    }
}
