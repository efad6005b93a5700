/*
 * Each load destroys the old rows and makes one label row per chest from the reply. The rows are
 * keyed by their GameObject so a click finds its Entry. The list shape and the chest names come
 * from AllianceChestPage helpers. The owner calls OnSecondTick each second, which rewrites every
 * label from the stored end time and the server time, so no state changes per tick. Sending a
 * chest reloads the list on success.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The chest library tab: the chests the alliance earned, stored until they expire
/// ("TreasuryVault:getTreasuryVaultList" with type "library"), each with its time left; a tap on
/// one hands it out to the members ("TreasuryVault:sendAllianceTreasury").
/// </summary>
public class ChestLibraryPage : MonoBehaviour
{
    /// <summary>
    /// What a row needs to redraw itself and to send its chest: the chest id, name, end time and
    /// the label it writes to.
    /// </summary>
    private class Entry
    {
        public long chestId;
        public string name;
        public long endTime;
        public UILabel label;
    }

    public UIScrollView scrollView;
    public UIGrid grid;

    /// <summary>
    /// Row template: the chest and its time left; a tap sends it.
    /// </summary>
    public UILabel rowTemplate;
    public UILabel emptyTip;

    private readonly Dictionary<GameObject, Entry> _rows = new Dictionary<GameObject, Entry>();

    public void NotifyUpdate()
    {
        // An inactive page does not load; it needs another NotifyUpdate after it becomes active.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        MessageHub.inst.GetPortByAction("TreasuryVault:getTreasuryVaultList").SendRequest(
            Utils.Hash("alliance_id", PlayerData.inst.allianceId, "type", "library"), OnListLoaded, false);
    }

    private void OnListLoaded(bool ret, object data)
    {
        // The page may be destroyed before the reply arrives, and Unity's null check catches that.
        if (this == null)
        {
            return;
        }
        ClearRows();
        ArrayList list = AllianceChestPage.ChestList(data);
        for (int i = 0; list != null && i < list.Count; i++)
        {
            Hashtable table = list[i] as Hashtable;
            if (table == null)
            {
                continue;
            }
            Entry entry = new Entry();
            // A chest id of 0 makes the row ignore clicks.
            entry.chestId = Utils.TryParseLong(table, "chest_id");
            entry.endTime = Utils.TryParseLong(table, "end_time");
            entry.name = AllianceChestPage.ChestName(table, Utils.TryParseLong(table, "config_id"));
            GameObject row = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
            row.SetActive(true);
            entry.label = row.GetComponent<UILabel>();
            UIEventListener.Get(row).onClick = OnRowClick;
            _rows.Add(row, entry);
            Refresh(entry);
        }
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

    /// <summary>
    /// Counts the rows' time down.
    /// </summary>
    public void OnSecondTick(int delta)
    {
        foreach (Entry entry in _rows.Values)
        {
            Refresh(entry);
        }
    }

    private static void Refresh(Entry entry)
    {
        if (entry.label == null)
        {
            return;
        }
        long left = entry.endTime - NetServerTime.inst.ServerTimestamp;
        // Example: endTime 5000 at server time 4700 shows the name and 300 seconds; at 5000 or
        // later it shows the expired text; endTime 0 shows the name alone.
        entry.label.text = entry.endTime > 0
            ? string.Format("{0}  {1}", entry.name, left > 0 ? Utils.FormatTime((int)left, false, false, true) : ScriptLocalization.Get("id_expired", true))
            : entry.name;
    }

    private void OnRowClick(GameObject row)
    {
        Entry entry;
        // Clicks on unknown rows, or on rows whose chest id is 0, are ignored.
        if (!_rows.TryGetValue(row, out entry) || entry.chestId == 0)
        {
            return;
        }
        MessageHub.inst.GetPortByAction("TreasuryVault:sendAllianceTreasury").SendRequest(
            Utils.Hash("chest_id", entry.chestId, "alliance_id", PlayerData.inst.allianceId), (ret, data) =>
            {
                if (ret && this != null)
                {
                    NotifyUpdate();
                }
            }, true);
    }

    private void ClearRows()
    {
        // Hides the template so that only its copies show.
        rowTemplate.gameObject.SetActive(false);
        foreach (GameObject row in _rows.Keys)
        {
            if (row != null)
            {
                // Detached before the deferred Destroy so that grid.Reposition later in the same
                // load does not count the old rows.
                row.transform.parent = null;
                Destroy(row);
            }
        }
        _rows.Clear();
    }
}
