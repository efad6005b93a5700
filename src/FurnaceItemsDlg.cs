/*
 * Lists the disband items of the tab selected in the button bar, with one FurnaceItem slot per
 * item id, and feeds the counts the player picks into the rewards panel. Slots are cached in
 * totals across tab switches, so a switch hides the slots that are not on the new tab and reuses
 * the rest. Events from the rewards panel reset the slots, and item database events refresh a
 * slot's count or hide it. Handlers are added in OnOpen and removed in OnClose, which also
 * releases the slot and reward textures.
 */
using System.Collections.Generic;
using DB;
using UI;

public class FurnaceItemsDlg : Dialog
{
    public UILabel title;
    public UnityEngine.GameObject empty;
    public UIGrid[] contents;
    public UIScrollView[] scrolls;
    public UIButtonBar bar;
    public FurnaceItem itemPrefab;
    public FurnaceRewards rewards;
    /// <summary>
    /// Maps each item id to its slot; slots stay here while hidden and are dropped only in OnClose.
    /// </summary>
    Dictionary<long, FurnaceItem> totals = new Dictionary<long, FurnaceItem>();

    UIGrid Content {
        get { return contents[0]; }
    }
    UIScrollView Scroll {
        get { return scrolls[0]; }
    }

    void OnViewChange(int index) {
        NGUITools.SetActive(Scroll.gameObject, true);
        List<ItemStaticInfo> disbands = GetData();
        NGUITools.SetActive(empty, disbands.Count == 0);
        UpdateUI();
    }

    public override void OnOpen(UIControler.UIParameter orgParam = null) {
        base.OnOpen(orgParam);
        AddEventHandler();
    }

    public override void OnShow(UIControler.UIParameter orgParam = null) {
        base.OnShow(orgParam);
        // GetData reads bar.SelectedIndex, so this value decides which disband list UpdateUI
        // builds.
        bar.SelectedIndex = 0; 
    }

    public override void OnClose(UIControler.UIParameter orgParam = null) {
        base.OnClose(orgParam);
        RemoveEventHandler();
        // Only the textures each slot built are released here; emptying totals makes GetItem
        // create new slots on the next build.
        foreach (FurnaceItem item in totals.Values) {
            if (item != null) {
                item.Dispose();
            }
        }
        rewards.Dispose();
        totals.Clear();
    }


    void RefreshLeftArea() {

    }

    List<ItemStaticInfo> FilterData(List<ItemStaticInfo> sources, ItemBag.ItemType type) {
        List<ItemStaticInfo> datas = new List<ItemStaticInfo>();
        for (int i = 0; i < sources.Count; i++) {
            // Keeps only the entries of the given type that the bag still holds at least one of.
            if (sources[i].Type == type && ItemBag.Instance.GetItemCount(sources[i].internalId) > 0) {
                datas.Add(sources[i]);
            }
        }
        return datas;
    }

    List<ItemStaticInfo> GetData() {
        List<ItemStaticInfo> items = ConfigManager.inst.DB_MagicSelter.GetAllDisbandItems(bar.SelectedIndex);
        return items;
    }

    void UpdateUI() {
        List<ItemStaticInfo> items = GetData();
        NGUITools.SetActive(empty, items.Count == 0);
        Dictionary<long, bool> cans = new Dictionary<long, bool>();
        for (int i = 0; i < items.Count; i++) {
            FurnaceItem fitem = GetItem(items[i].internalId);
            fitem.OnItemSelected = OnItemSelectedHandler;
            // Dictionary.Add throws if GetData lists the same id twice, so the list must hold each
            // id once.
            cans.Add(items[i].internalId, true);
            fitem.SetData(items[i].internalId);
        }

        // Cached slots from other tabs stay in totals but are hidden.
        foreach (long itemId in totals.Keys) {
            if (!cans.ContainsKey(itemId)) {
                NGUITools.SetActive(totals[itemId].gameObject, false);
            }
        }
        Content.Reposition();
        Scroll.ResetPosition();
    }

    void OnItemSelectedHandler(long itemId, long count) {
        ItemStaticInfo info = ConfigManager.inst.DB_MagicSelter.GetRewardItem(itemId);
        // A disband item with no reward item in the config never reaches the rewards panel.
        if (info != null) {
            rewards.Add(info.internalId, itemId, count);
        }
    }

    FurnaceItem GetItem(long itemId) {
        if (totals.ContainsKey(itemId)) {
            NGUITools.SetActive(totals[itemId].gameObject, true);
            return totals[itemId];
        }
        UnityEngine.GameObject go = NGUITools.AddChild(Content.gameObject, itemPrefab.gameObject);
        FurnaceItem fitem = go.GetComponent<FurnaceItem>();
        // A new slot records the tab it was created for; a reused slot keeps the tab of its first
        // creation.
        fitem.containIndex = bar.SelectedIndex;
        NGUITools.SetActive(go, true);
        totals.Add(itemId, fitem);
        return fitem;
    }


    void AddEventHandler() {
        bar.OnSelectedHandler += OnViewChange;
        rewards.OnSelterDelegate += OnSelterHandler;
        rewards.OnItemUnSelected += OnUnSelectedItemFromReward;
        DBManager.inst.DB_Item.onDataRemove += OnItemDataRemove;
        DBManager.inst.DB_Item.onDataUpdated += OnItemDataUpdate;
    }

    private void OnUnSelectedItemFromReward(long rewardId) {
        List<long> disbands = ConfigManager.inst.DB_MagicSelter.GetDisbandItemFromRewardItem(rewardId);
        for (int i = 0; i < disbands.Count; i++) {
            if(totals.ContainsKey(disbands[i])) {
                // Each disband item that yields this reward and has a slot is reset, and its count
                // is reported to the rewards panel as 0.
                totals[disbands[i]].Clear();
                rewards.Add(rewardId, disbands[i], 0);
            }
        }
    }

    void OnSelterHandler() {
        bool reposition = false;
        foreach (FurnaceItem fitem in totals.Values) {
            // Clear returns false when the bag no longer holds the item and the slot has hidden
            // itself, so the grid is repositioned once after the loop, and only if at least one
            // slot was hidden.
            if (fitem != null && !fitem.Clear()) {
                reposition = true;
            }
        }

        if (reposition) {
            Content.Reposition();
        }
    }

    void RemoveEventHandler() {
        rewards.OnSelterDelegate -= OnSelterHandler;
        rewards.OnItemUnSelected -= OnUnSelectedItemFromReward;
        bar.OnSelectedHandler -= OnViewChange;
        // Setting the delegate to null drops every subscriber, not only this dialog's handler.
        rewards.OnItemUnSelected = null;
        DBManager.inst.DB_Item.onDataRemove -= OnItemDataRemove;
        DBManager.inst.DB_Item.onDataUpdated -= OnItemDataUpdate;
    }

    void OnInventoryDataRemove(long uid, long itemId) {
        if (uid.Equals(PlayerData.inst.uid)) {

        }
    }

    void OnInventoryDataUpdate(long uid, long itemId) {
        if (uid.Equals(PlayerData.inst.uid)) {
        }
    }

    void OnItemDataRemove(long itemId) {
        RemoveItem(itemId);
    }

    void OnItemDataUpdate(long itemId) {
        RefreshItem(itemId);
    }

    void RefreshItem(long itemId) {
        if (totals.ContainsKey(itemId)) {
            FurnaceItem fitem = totals[itemId];
            fitem.Refresh();
        }
    }

    void RemoveItem(long itemId) {
        if (totals.ContainsKey(itemId)) {
            FurnaceItem fitem = totals[itemId];
            NGUITools.SetActive(fitem.gameObject, false);
            // The empty marker is decided from the configured list, not from the slots that are
            // still visible.
            List<ItemStaticInfo> disbands = GetData();
            NGUITools.SetActive(empty, disbands.Count == 0);
            Content.Reposition();
        }
    }
}
