/*
 * Holds one chest history entry (config id, sender name, sender uid and gold), filled by Decode
 * from a hashtable keyed config_id, sender_uid, sender_uname and gold.
 */
using UnityEngine;
using System.Collections;
using DB;

public class AllianceChestHistoryData {

    public long configId;
    public string senderName = string.Empty;
    public long senderUid;
    public long gold;

    public void Decode(Hashtable hashtable)
    {
        DatabaseTools.UpdateData(hashtable, "config_id", ref configId);
        DatabaseTools.UpdateData(hashtable, "sender_uid", ref senderUid);
        DatabaseTools.UpdateData(hashtable, "sender_uname", ref senderName);
        DatabaseTools.UpdateData(hashtable, "gold", ref gold);
    }
}
