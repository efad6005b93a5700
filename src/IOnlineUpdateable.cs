using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An alliance member row or rank header that shows which members are online; it is refreshed
/// with the uids of the members online now.
/// </summary>
public interface IOnlineUpdateable
{
    GameObject gameObject { get; }

    void UpdateOnlineStatus(List<long> onlineStatus);
}
