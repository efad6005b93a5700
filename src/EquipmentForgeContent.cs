/*
 * Lists forge scrolls in a grid, keeps one of them selected and shows the selection's details in
 * an EquipmentForgeInfo. Init rebuilds every row from the given list and restores the selection by
 * internal id, falling back to the first row. It then scrolls the selection into view and sets the
 * go-to button text. Inventory changes for the bag type rerun Init with the same list and
 * selection, so the rows follow item gains and losses. Dispose removes those handlers and disposes
 * the info panel.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;

public class EquipmentForgeContent : MonoBehaviour
{
    public GameObject      template;
    public UIGrid          grid;
    public UIScrollView    scrollView;
    public EquipmentForgeInfo    info;
    public UILabel         gotoBtnLabel;

    /// <summary>
    /// Internal id of the selected scroll, where 0 means none; it is kept across rebuilds so the
    /// same row is selected again.
    /// </summary>
    public long currentSelectInfoID;

    public EquipmentScrollComponent current;
    List<EquipmentScrollComponent> contentList;

    List<ConfigEquipmentScrollInfo> infos;

    private BagType _bagType = BagType.Hero;

    public void Init(BagType bagType, List<ConfigEquipmentScrollInfo> infos, bool clear = false, long targetSelectInfoID = 0)
    {
        _bagType = bagType;
        this.infos = infos;

        // A nonzero target replaces the stored selection, but clear then resets it to 0, so clear
        // wins when both are given.
        if (targetSelectInfoID != 0)
        {
            currentSelectInfoID = targetSelectInfoID;
        }

        current = null;
        if (clear)
        {
            currentSelectInfoID = 0;
        }
        ClearGrid();
        contentList = new List<EquipmentScrollComponent>();
        for (int i = 0; i < infos.Count; i++)
        {
			GameObject target = NGUITools.AddChild(grid.gameObject,this.template);
			target.SetActive(true);
			EquipmentScrollComponent targetComp = target.GetComponent<EquipmentScrollComponent>();
			targetComp.OnSelectedHandler = this.OnSelectedHandler;
            contentList.Add(targetComp);
			targetComp.FeedData(new EquipmentScrollComponetData(infos[i],_bagType));
            // Each row is matched against the stored id; when nothing matches, the first row is
            // chosen below.
            if (targetComp.scrollInfo.internalId == currentSelectInfoID)
            {
                current = targetComp;
                current.Select = true;
            }
        }
        if (contentList.Count > 0)
        {
            if (current == null)
            {
                current = contentList[0];
                current.Select = true;
                currentSelectInfoID = current.scrollInfo.internalId;
            }
            info.Init(_bagType, current.scrollInfo.internalId);
        }
        else
        {
            // With an empty list, the info panel is initialized with id 0.
            info.Init(_bagType, 0);
        }

        grid.Reposition();
        this.scrollView.ResetPosition();
        if (current != null)
        {
            CenterOn(current.transform);
        }
        ConfigGotBtn();
        // Each event handler is removed before it is added, so only one stays subscribed even
        // though Init reruns on every inventory change.
        DBManager.inst.GetInventory(_bagType).onDataRemoved -= OnInventoryChanged;
        DBManager.inst.GetInventory(_bagType).onDataRemoved += OnInventoryChanged;

        DBManager.inst.GetInventory(_bagType).onDataChanged -= OnInventoryChanged;
        DBManager.inst.GetInventory(_bagType).onDataChanged += OnInventoryChanged;
    }

    void ConfigGotBtn()
    {
        if (this.gotoBtnLabel == null || current == null)
        {
            return;
        }
        // The label points to enhancing when the player already owns the selected scroll's
        // equipment, and to forging otherwise.
        if (DBManager.inst.GetInventory(this._bagType).HasMyEquipment(current.scrollInfo.equipmenID))
        {
            this.gotoBtnLabel.text = Utils.XLAT("forge_uppercase_go_to_enhance_button");
        }
        else
        {
            this.gotoBtnLabel.text = Utils.XLAT("forge_uppercase_go_to_forge_button");
        }
    }

    void OnInventoryChanged(long uid, long itemId)
    {
        Init(_bagType, infos, false, currentSelectInfoID);
    }

    public void Dispose()
    {
        DBManager.inst.GetInventory(this._bagType).onDataRemoved -= OnInventoryChanged;
        DBManager.inst.GetInventory(this._bagType).onDataChanged -= OnInventoryChanged;

        info.Dispose();
    }

	/// <summary>
	/// Does nothing when no row is current or the same row is clicked again; otherwise it moves the
	/// highlight, records the id and refreshes the info panel and the button label.
	/// </summary>
	void OnSelectedHandler(EquipmentScrollComponent selected)
	{
		if (current != null && current.scrollInfo.internalId != selected.scrollInfo.internalId) {
            currentSelectInfoID = selected.scrollInfo.internalId;
			current.Select = false;
			current = selected;
			current.Select = true;
			info.Init(_bagType, current.scrollInfo.internalId);
			ConfigGotBtn();
		}
	}

	void ClearGrid()
	{
        UIUtils.CleanGrid(grid);
	}

    public void CenterOn(Transform target)
    {
        if (scrollView != null && scrollView.panel != null)
        {
            // The anchor is the midpoint of world corners 1 and 2, which is the top edge in NGUI's
            // corner order.
            Vector3[] corners = this.scrollView.panel.worldCorners;
            Vector3 panelBottom = (corners [1] + corners [2]) * 0.5f;
            CenterOn(target, panelBottom);
        }
    }

    void CenterOn(Transform target, Vector3 panelBottom)
    {
        // Skipped while the scroll view still has momentum.
        if (target != null && scrollView != null && scrollView.panel != null && scrollView.currentMomentum == Vector3.zero)
        {
            Transform panelTrans = this.scrollView.panel.cachedTransform;
            var cur = panelTrans.InverseTransformPoint(target.position);
            var pos = panelTrans.InverseTransformPoint(panelBottom);
            // Offset from the anchor to the target in panel space; axes the view cannot scroll are
            // zeroed, and half a cell is added to y (a cellHeight of 100 adds 50).
            var offset = cur - pos;
            if (!scrollView.canMoveHorizontally) offset.x = 0f;
            if (!scrollView.canMoveVertically) offset.y = 0f;
            offset.z = 0f;
            offset.y += this.grid.cellHeight / 2;
            // Moving the panel while shifting clipOffset by the same amount scrolls the content in
            // NGUI; RestrictWithinBounds then pulls it back inside the scroll limits.
            panelTrans.localPosition -= offset;
            Vector4 co = scrollView.panel.clipOffset;
            co.x += offset.x;
            co.y += offset.y;
            this.scrollView.panel.clipOffset = co;

            this.scrollView.RestrictWithinBounds(true);
        }
    }
}
