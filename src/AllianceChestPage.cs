/*
 * NotifyUpdate loads the alliance's chest list, but only while the page is active. OnListLoaded
 * rebuilds one label row per chest and maps each row to its chest id. Claimed chests map to 0, are
 * drawn grey and get no click handler. A successful claim calls NotifyUpdate again, so the list
 * reloads with the chest now claimed. The static helpers read the list and the chest name from the
 * reply.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The alliance chest tab: the chests members sent to the alliance ("TreasuryVault:getTreasuryVaultList"
/// with type "alliance"), each with its sender; a tap on an unclaimed one claims it
/// ("TreasuryVault:claimTreasury").
/// </summary>
public class AllianceChestPage : MonoBehaviour
{
    public UIScrollView scrollView;
    public UIGrid grid;

    /// <summary>
    /// Row template: the chest and its sender; a tap claims it.
    /// </summary>
    public UILabel rowTemplate;
    public UILabel emptyTip;

    /// <summary>
    /// The value 0 marks a claimed chest; OnRowClick ignores such rows.
    /// </summary>
    private readonly Dictionary<GameObject, long> _rows = new Dictionary<GameObject, long>();

    public void NotifyUpdate()
    {
        // An inactive page sends no request; the list refreshes only on a later call.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        MessageHub.inst.GetPortByAction("TreasuryVault:getTreasuryVaultList").SendRequest(
            Utils.Hash("alliance_id", PlayerData.inst.allianceId, "type", "alliance"), OnListLoaded, false);
    }

    private void OnListLoaded(bool ret, object data)
    {
        // The page may be destroyed before the reply arrives.
        if (this == null)
        {
            return;
        }
        // Rows are always cleared first. A reply that is neither a list nor a table with "list"
        // leaves the page empty, with the empty tip shown.
        ClearRows();
        ArrayList list = ChestList(data);
        for (int i = 0; list != null && i < list.Count; i++)
        {
            Hashtable entry = list[i] as Hashtable;
            if (entry == null)
            {
                continue;
            }
            AllianceChestHistoryData chest = new AllianceChestHistoryData();
            chest.Decode(entry);
            long chestId = Utils.TryParseLong(entry, "chest_id");
            bool claimed = Utils.TryParseLong(entry, "claimed") != 0;
            string text = string.Format("{0}  {1}", ChestName(entry, chest.configId), chest.senderName);
            if (claimed)
            {
                // NGUI colour markup: the text between "[888888]" and "[-]" is drawn grey.
                text = "[888888]" + text + "[-]";
            }
            GameObject row = AddRow(text);
            _rows.Add(row, claimed ? 0 : chestId);
            if (!claimed)
            {
                UIEventListener.Get(row).onClick = OnRowClick;
            }
        }
        Reposition();
    }

    private void OnRowClick(GameObject row)
    {
        long chestId;
        if (!_rows.TryGetValue(row, out chestId) || chestId == 0)
        {
            return;
        }
        MessageHub.inst.GetPortByAction("TreasuryVault:claimTreasury").SendRequest(Utils.Hash("chest_id", chestId), (ret, data) =>
        {
            if (ret && this != null)
            {
                NotifyUpdate();
            }
        }, true);
    }

    internal static ArrayList ChestList(object data)
    {
        ArrayList list = data as ArrayList;
        // The reply may be a bare list or a table holding the list under "list".
        if (list == null && data is Hashtable)
        {
            list = (data as Hashtable)["list"] as ArrayList;
        }
        return list;
    }

    internal static string ChestName(Hashtable entry, long configId)
    {
        // A missing or empty "name" falls back to the generic chest name plus the config id, e.g.
        // config 3 gives that name followed by " 3".
        object name = entry["name"];
        if (name != null && name.ToString().Length > 0)
        {
            return ScriptLocalization.Get(name.ToString(), true);
        }
        return ScriptLocalization.Get("alliance_chest_name", true) + " " + configId;
    }

    private GameObject AddRow(string text)
    {
        GameObject row = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
        row.SetActive(true);
        row.GetComponent<UILabel>().text = text;
        return row;
    }

    private void Reposition()
    {
        if (emptyTip != null)
        {
            emptyTip.gameObject.SetActive(_rows.Count == 0);
        }
        grid.Reposition();
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
    }

    private void ClearRows()
    {
        // The template is hidden on every rebuild so it never shows among the rows.
        rowTemplate.gameObject.SetActive(false);
        foreach (GameObject row in _rows.Keys)
        {
            if (row != null)
            {
                // The row is unparented because Destroy is deferred; the grid's Reposition in the
                // same frame then no longer counts it.
                row.transform.parent = null;
                Destroy(row);
            }
        }
        _rows.Clear();
    }
}
