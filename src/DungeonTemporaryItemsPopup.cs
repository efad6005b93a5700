/*
 * Rebuilds every row from the dungeon bag on open and again on each dungeon data change or
 * removal. The handlers are subscribed in OnShow and unsubscribed in OnHide, so a hidden popup
 * stops rebuilding. Rows are clones of the hidden template placed under the grid, and each rebuild
 * destroys the earlier clones first.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// The items picked up in the current dragon knight dungeon run ("DungeonTemporaryItemsPopup"),
/// held in the dungeon bag until the run ends: one row per item with its name and count, kept up
/// to date while the popup is open.
/// </summary>
public class DungeonTemporaryItemsPopup : Popup
{
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>Item row template: "name xN".</summary>
    public UILabel rowTemplate;
    public UILabel emptyTip;

    private readonly List<GameObject> _rows = new List<GameObject>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The template stays hidden so that only its clones show as rows; each clone is activated
        // on its own.
        rowTemplate.gameObject.SetActive(false);
        UpdateUI();
        DBManager.inst.DB_DragonKnightDungeon.onDataChanged += OnDungeonChanged;
        DBManager.inst.DB_DragonKnightDungeon.onDataRemove += OnDungeonChanged;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        DBManager.inst.DB_DragonKnightDungeon.onDataChanged -= OnDungeonChanged;
        DBManager.inst.DB_DragonKnightDungeon.onDataRemove -= OnDungeonChanged;
        ClearRows();
    }

    private void OnDungeonChanged(DragonKnightDungeonData dungeonData)
    {
        // The record passed in is ignored, because UpdateUI reads the dungeon data again itself.
        UpdateUI();
    }

    private void UpdateUI()
    {
        ClearRows();
        DragonKnightDungeonData dungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0);
        if (dungeonData != null)
        {
            foreach (DragonKnightDungeonData.BagInfo bag in dungeonData.BagData.Values)
            {
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(bag.itemId);
                // Entries whose item has no config, or whose count is zero or less, make no row.
                // They therefore also leave the empty tip on.
                if (itemInfo == null || bag.count <= 0)
                    continue;
                GameObject go = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
                go.SetActive(true);
                go.GetComponent<UILabel>().text = string.Format("{0} x{1}", itemInfo.LocName, Utils.FormatThousands(bag.count.ToString()));
                _rows.Add(go);
            }
        }
        // The tip shows when no row was made: there is no dungeon data, the bag is empty, or every
        // entry was skipped.
        emptyTip.gameObject.SetActive(_rows.Count == 0);
        grid.Reposition();
        scrollView.ResetPosition();
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            // Deactivated first so the row hides at once, because Destroy only removes it at the
            // end of the frame.
            _rows[i].SetActive(false);
            Object.Destroy(_rows[i]);
        }
        _rows.Clear();
    }
}
