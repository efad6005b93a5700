/*
 * Lets the player choose which legend defends the altar. OnShow rebuilds the list: the first
 * legend from GetCurrentLegend(2) is shown as current and checked, followed by the
 * GetCurrentLegend(0) legends. The Data struct tracks the current and selected ids; clicks and
 * cancel change only the selected id, and Confirm is enabled while the two differ. Confirm sends
 * "Legend:defendAltar", and the callback re-reads the current id from the DB.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;

public class LegendTowerDlg : UI.Dialog
{
    #region Nested types
    /// <summary>
    /// Held by value in the data field and updated in place through it; isDataChanged is true when
    /// the ids differ, e.g. current 0 and selected 5.
    /// </summary>
    private struct Data
    {
        public long currentLegendID;
        public long selectedLegendID;

        public bool isDataChanged
        {
            get
            {
                return currentLegendID != selectedLegendID;
            }
        }
    }

    [Serializable]
    protected class Panel
    {
        public LegendTowerDenfeseSlot defenseSlot;
        public LegendSlot legendSlotOrg;
        public UIScrollView legendsScrollView;
        public UITable legendsTable;
        public UIButton BT_Confirm;

        [HideInInspector]
        public Dictionary<long, LegendSlot> legendSlots = new Dictionary<long, LegendSlot>();
    }
    #endregion

    /// <summary>
    /// Resolved once, when the dialog object is constructed, by the field initializer.
    /// </summary>
    private HubPort defendAltarPort = MessageHub.inst.GetPortByAction("Legend:defendAltar");

    private Data data;
    [SerializeField]
    private Panel panel;

    #region Activation logics
    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        List<DB.LegendData> standbyLegends = DBManager.inst.DB_Legend.GetCurrentLegend(2);
        List<DB.LegendData> backupLegends = DBManager.inst.DB_Legend.GetCurrentLegend(0);

        // Old slot objects are destroyed first, since AddLegendSlot keys the dictionary by
        // legendId and Dictionary.Add throws on a duplicate key.
        ClearLegendSlots();

        // Both ids start at 0, meaning no defender, so Confirm stays disabled until the selection
        // changes.
        data.currentLegendID = data.selectedLegendID = 0;

        if (standbyLegends.Count > 0)
        {
            long legendId = standbyLegends[0].LegendID;
            LegendSlot slot = AddLegendSlot(legendId);
            slot.isChecked = true;

            data.currentLegendID = data.selectedLegendID = legendId;
        }

        // Assigned rather than added, so repeated shows do not stack handlers.
        panel.defenseSlot.onCancelButtonClick = OnDefenseLegendCancelClick;
        panel.defenseSlot.legendId = data.currentLegendID;

        for (int i = 0; i < backupLegends.Count; i++)
        {
            LegendSlot slot = AddLegendSlot(backupLegends[i].LegendID);
            slot.isChecked = false;
        }

        UIPanel scrollViewPanel = panel.legendsScrollView.gameObject.GetComponent<UIPanel>();
        // Clears the clip offset and x position so the list opens at its start; repositionNow asks
        // the table to lay out the new slots.
        scrollViewPanel.clipOffset = Vector2.zero;

        scrollViewPanel.transform.localPosition = new Vector3(0f,
            scrollViewPanel.transform.localPosition.y, 0f);

        panel.legendsTable.repositionNow = true;

        panel.BT_Confirm.isEnabled = data.isDataChanged;
    }

    private void ClearLegendSlots()
    {
        if (panel.legendSlots != null)
        {
            Dictionary<long, LegendSlot>.ValueCollection.Enumerator enumerator = panel.legendSlots.Values.GetEnumerator();
            while (enumerator.MoveNext())
            {
                GameObject.Destroy(enumerator.Current.gameObject);
            }
            panel.legendSlots.Clear();
        }
    }

    /// <summary>
    /// Clones legendSlotOrg under the table, names the clone Legend_&lt;id&gt;, registers it by id
    /// and routes its clicks to OnLegendClick.
    /// </summary>
    private LegendSlot AddLegendSlot(long legendId)
    {
        GameObject itemGO = NGUITools.AddChild(panel.legendsTable.gameObject, panel.legendSlotOrg.gameObject);
        itemGO.name = string.Format("Legend_{0}", legendId);
        itemGO.SetActive(true);

        LegendSlot slotItem = itemGO.GetComponent<LegendSlot>();
        slotItem.legendId = legendId;
        slotItem.isChecked = false;
        slotItem.onSlotClick += OnLegendClick;

        panel.legendSlots.Add(legendId, slotItem);

        return slotItem;
    }

    #endregion

    #region Event handlers
    /// <summary>
    /// Unchecks the selected slot and sets the selection to 0, so the defense slot shows empty;
    /// with a nonzero current id, Confirm becomes enabled to remove it.
    /// </summary>
    public void OnDefenseLegendCancelClick()
    {
        if (data.selectedLegendID != 0L)
        {
            panel.legendSlots[data.selectedLegendID].isChecked = false;
        }

        panel.defenseSlot.legendId = data.selectedLegendID = 0;

        panel.BT_Confirm.isEnabled = data.isDataChanged;
    }

    /// <summary>
    /// legendId must be a key in legendSlots; the previous selection is unchecked first so that one
    /// slot stays checked.
    /// </summary>
    public void OnLegendClick(long legendId)
    {
        if (data.selectedLegendID != 0L)
        {
            panel.legendSlots[data.selectedLegendID].isChecked = false;
        }

        panel.defenseSlot.legendId = data.selectedLegendID = legendId;

        if (data.selectedLegendID != 0L)
        {
            panel.legendSlots[data.selectedLegendID].isChecked = true;
        }

        panel.legendSlots[legendId].isChecked = true;

        panel.BT_Confirm.isEnabled = data.isDataChanged;
    }

    public void OnConfirmClick()
    {
        if (data.isDataChanged)
        {
            // Sends the selected id as legend and the last confirmed id as off_legend; 0 in either
            // stands for no legend.
            defendAltarPort.SendRequest(
                Utils.Hash("uid", PlayerData.inst.uid,
                "legend", data.selectedLegendID,
                "off_legend", data.currentLegendID),
                OnConfirmCallback, true);
        }
    }

    /// <summary>
    /// The result flag is not checked; the current id is re-read from the DB either way, and
    /// Confirm turns off once it matches the selection.
    /// </summary>
    private void OnConfirmCallback(bool result, object res)
    {
        List<DB.LegendData> standbyLegends = DBManager.inst.DB_Legend.GetCurrentLegend(2);

        if (standbyLegends.Count > 0)
        {
            data.currentLegendID = standbyLegends[0].LegendID;
        }
        else
        {
            data.currentLegendID = 0;
        }

        panel.BT_Confirm.isEnabled = data.isDataChanged;
    }
    #endregion
}
