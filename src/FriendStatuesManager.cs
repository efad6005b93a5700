using System.Collections;
using System.Collections.Generic;
using DB;

/// <summary>
/// Which contacts are online (PlayerData.onlineFriendsManager), by their chat channel ids: the
/// login's "friends_online_status" list (channel ids, or a table of channel id to 1/0).
/// </summary>
public class FriendStatuesManager
{
    private readonly List<long> _onlineChannels = new List<long>();

    public void Init(object data)
    {
        _onlineChannels.Clear();
        ArrayList list = data as ArrayList;
        if (list != null)
        {
            foreach (object entry in list)
            {
                long channel;
                if (entry != null && long.TryParse(entry.ToString(), out channel))
                    _onlineChannels.Add(channel);
            }
            return;
        }
        Hashtable table = data as Hashtable;
        if (table == null)
            return;
        foreach (DictionaryEntry entry in table)
        {
            long channel;
            if (long.TryParse(entry.Key.ToString(), out channel) && Utils.TryParseLong(table, entry.Key.ToString()) != 0)
                _onlineChannels.Add(channel);
        }
    }

    public bool IsOnline(long uid)
    {
        UserData user = DBManager.inst.DB_User.Get(uid);
        return user != null && _onlineChannels.Contains(user.channelId);
    }

    /// <summary>The player logs off: nobody counts as online any more.</summary>
    public void Logoff()
    {
        _onlineChannels.Clear();
    }
}
