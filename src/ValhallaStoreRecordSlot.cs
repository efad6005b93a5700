/*
 * Formats one store history row from a server Hashtable into a single label. SetData reads the
 * time, item id, buyer name, amount and cost, then looks up the item. It fills the label with the
 * elapsed time followed by the localized sentence.
 */
using UnityEngine;
using System.Collections;
using Logger = DP.Logger;
using DG.Tweening;
using Zaldania;
using UI;

public class ValhallaStoreRecordSlot : MonoBehaviour
{
    [SerializeField]
    UILabel _record;

    public void SetData(ValhallaStoreType type, Hashtable itemData)
    {
        var text = type == ValhallaStoreType.ValorCoin ? Utils.XLAT("alliance_hero_hall_store_history_bought_item") : Utils.XLAT("alliance_hero_hall_log_bought_item"); 
        // Starting from the current server time means a missing ctime gives a difference of zero.
        var currentTime = NetServerTime.inst.ServerTimestamp;
        DB.DatabaseTools.UpdateData(itemData, "ctime", ref currentTime);
        var diffTimeStamp = NetServerTime.inst.ServerTimestamp - currentTime;
        long itemId = 0;
        DB.DatabaseTools.UpdateData(itemData, "item_id", ref itemId);
        var itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        string name = string.Empty;
        DB.DatabaseTools.UpdateData(itemData, "name", ref name);
        long amount = 0;
        DB.DatabaseTools.UpdateData(itemData, "amount", ref amount);
        long cost = 0;
        DB.DatabaseTools.UpdateData(itemData, "cost", ref cost);
        if (itemInfo != null)
        {
            // The localized text takes name, cost, item name and amount as placeholders {0} to
            // {3}; the label is left unchanged when the item is not found.
            _record.text = string.Format (Utils.FormatOfflineTime (diffTimeStamp) + " " + text, name, cost, itemInfo.LocName, amount);
        }
    }
}
