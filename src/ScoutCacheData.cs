using System.Collections;
using DB;

/// <summary>
/// What the server keeps on a tile about the player's scouting of it ("scout_info"): the last
/// report and until when it counts as fresh.
/// </summary>
public class ScoutCacheData
{
    public long ScoutUid;
    public long MailId;
    public long ScoutTime;
    public long ExpireTime;

    /// <summary>
    /// A report exists and has not expired (an expiry of 0 means it does not expire).
    /// </summary>
    public bool HasAvailableScoutReport
    {
        get
        {
            if (MailId == 0 && ScoutTime == 0)
            {
                return false;
            }
            return ExpireTime == 0 || ExpireTime > NetServerTime.inst.ServerTimestamp;
        }
    }

    public bool Decode(Hashtable data)
    {
        if (data == null)
        {
            return false;
        }
        bool changed = false;
        changed |= DatabaseTools.UpdateData(data, "uid", ref ScoutUid);
        changed |= DatabaseTools.UpdateData(data, "mail_id", ref MailId);
        changed |= DatabaseTools.UpdateData(data, "scout_time", ref ScoutTime);
        changed |= DatabaseTools.UpdateData(data, "expire_time", ref ExpireTime);
        return changed;
    }
}
