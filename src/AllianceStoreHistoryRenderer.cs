/*
 * Turns one store history record into a label. It fills the localized fund or honor template with
 * how long ago the purchase was made, the buyer's name, the item's localized name and the amount.
 */
using UnityEngine;
using System.Collections;

public class AllianceStoreHistoryRenderer : MonoBehaviour
{
    public UILabel m_History;
    public void SetData(AllianceStoreType type, Hashtable itemData)
    {
        string format = type == AllianceStoreType.Fund ? Utils.XLAT("alliance_store_fund_history_description") : Utils.XLAT("alliance_store_honor_history_description");
        // The timestamp defaults to the current server time, so a record without ctime shows zero
        // elapsed time. Example: a ctime 100 seconds before server time gives offline 100.
        long timestamp = NetServerTime.inst.ServerTimestamp;
        DB.DatabaseTools.UpdateData(itemData, "ctime", ref timestamp);
        long offline = NetServerTime.inst.ServerTimestamp - timestamp;
        long itemId = 0;
        DB.DatabaseTools.UpdateData(itemData, "item_id", ref itemId);
        // item_id is looked up in the item config to get the localized name.
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
        string name = string.Empty;
        DB.DatabaseTools.UpdateData(itemData, "name", ref name);
        long quantity = 0;
        DB.DatabaseTools.UpdateData(itemData, "amount", ref quantity);
        m_History.text = string.Format(format, Utils.FormatOfflineTime(offline), name, item.LocName, quantity);
    }
}
