/*
 * Shows the reward items of one raid chest as selectable slots and lets the player move the
 * selected item into the dungeon bag. OnShow stores the Parameter, shows the embedded inventory,
 * builds one slot per entry of the chest's reward dictionary and subscribes to dungeon data
 * changes. OnHide undoes that subscription, so the two calls stay paired. On each dungeon change
 * the room at the stored floor and x, y is looked up again, and slots are updated or removed to
 * match its first raid chest. Selecting a slot decides whether the bag-full tip or the put-in-bag
 * button is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class DungeonMopupInventoryPopup : Popup
{
    public DragonKnightDungeonInventoryPopup _inventory;
    public UIScrollView _scrollView;
    public UIGrid _grid;
    public GameObject _itemPrefab;
    public GameObject _bagFullTip;
    public GameObject _putBagButton;
    
    private DungeonMopupItemSlotRenderer _selectedItemRenderer;
    private List<DungeonMopupItemSlotRenderer> _items = new List<DungeonMopupItemSlotRenderer>();
    /// <summary>
    /// Set in OnShow and read by UpdateUI and OnDungeonChanged; floor, x and y locate the room
    /// whose chest is read again after each dungeon change.
    /// </summary>
    private Parameter _param;

    public class Parameter : Popup.PopupParameter
    {
        public RoomRaidChest raidChest;
        public long floor;
        public int x;
        public int y;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        // Stored before UpdateUI runs, because UpdateUI reads the reward list from
        // _param.raidChest.
        _param = orgParam as Parameter;
        base.OnShow(orgParam);

        _inventory.OnShow(orgParam);
        UpdateUI();

        // Subscribed only after the slots exist, so OnDungeonChanged has the built list to compare
        // against; the matching unsubscribe is in OnHide.
        DB.DBManager.inst.DB_DragonKnightDungeon.onDataChanged += OnDungeonChanged;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        _inventory.OnHide(orgParam);

        DB.DBManager.inst.DB_DragonKnightDungeon.onDataChanged -= OnDungeonChanged;
    }

    public void OnPutIntoBagClick()
    {
        DB.DragonKnightData kngihtData = PlayerData.inst.dragonKnightData;
        DB.DragonKnightDungeonData dungeonData = DragonKnightUtils.GetDungeonData();

        DungeonMopupChooseAmountPopup.Parameter p = new DungeonMopupChooseAmountPopup.Parameter();
        p.itemId = _selectedItemRenderer.ItemInfo.internalId;
        p.quantity = _selectedItemRenderer.ItemCount;
        // The amount popup receives the free weight left in the bag: knight capacity minus the
        // current bag load, e.g. 100 - 70 = 30.
        p.maxWeight = kngihtData.Capacity - dungeonData.CurrentBagCapacity;
        UIManager.inst.OpenPopup("DragonKnight/DungeonMopupChooseAmountPopup", p);
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void OnDungeonChanged(DB.DragonKnightDungeonData dungeon)
    {
        // A new RoomManager is given the changed dungeon data, so the room found at the stored
        // floor and position reflects the change.
        RoomManager roomManager = new RoomManager();
        roomManager.SetMazeData(dungeon);
        Room rm = roomManager.GetRoomByPosition(_param.floor, _param.x, _param.y);
        List<DungeonMopupItemSlotRenderer> needRemove = new List<DungeonMopupItemSlotRenderer>();
        // Only the room's first raid chest is compared. A slot whose item id is still in that
        // chest's reward gets the new count, and any other slot is removed. When no chest is left,
        // every slot is removed.
        if(rm.AllRaidChest.Count > 0)
        {
            var reward = rm.AllRaidChest[0].reward;
            for(int i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                int count;
                if(reward.TryGetValue(item.ItemInfo.internalId, out count))
                {
                    item.SetData(item.ItemInfo.internalId, count, OnItemSelected);
                }
                else
                {
                    needRemove.Add(item);
                }
            }
        }
        else
        {
            for(int i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                needRemove.Add(item);
            }
        }
        // Removal runs after the scan so _items is not changed while it is being indexed. Destroy
        // takes effect only at the end of the frame, so each object is deactivated and detached
        // first; that keeps it out of the grid reposition below.
        for(int i = 0; i < needRemove.Count; i++)
        {
            var item = needRemove[i];
            item.gameObject.SetActive(false);
            item.transform.parent = null;
            Destroy(item.gameObject);
            _items.Remove(item);
        }
        _grid.Reposition();
        // When four or fewer slots are left, the scroll view is moved back to its start position.
        if(_items.Count <= 4)
        {
            _scrollView.ResetPosition();
        }
        // This refreshes the bag tip for the first remaining renderer, or hides the bag controls
        // when no slot is left.
        if(_items.Count > 0)
        {
            _items[0].Selected = true;
            OnItemSelected(_items[0]);
        }
        else
        {
            _selectedItemRenderer = null;
            _bagFullTip.SetActive(false);
            _putBagButton.SetActive(false);
        }
    }

    private void OnItemSelected(DungeonMopupItemSlotRenderer renderer)
    {
        // Capacity and bag load are read again on each call, so the tip and the button reflect the
        // bag at the moment of selection.
        _selectedItemRenderer = renderer;

        DB.DragonKnightData kngihtData = PlayerData.inst.dragonKnightData;
        DB.DragonKnightDungeonData dungeonData = DragonKnightUtils.GetDungeonData();
        // Putting is allowed only when the bag has a slot for this item id and the free weight
        // fits one unit of it. For example, capacity 100, load 95 and unit weight 10 gives 5 < 10,
        // so the tip is shown instead of the button.
        bool canPut = dungeonData.HasSlotFor(_selectedItemRenderer.ItemInfo.internalId) &&
            (kngihtData.Capacity - dungeonData.CurrentBagCapacity >= _selectedItemRenderer.ItemInfo.DungeonWeight);
        _bagFullTip.SetActive(!canPut);
        _putBagButton.SetActive(canPut);
    }

    /// <summary>
    /// Builds one slot per reward entry and preselects only the first. Being called only from
    /// OnShow, it first destroys any slots left from an earlier show.
    /// </summary>
    void UpdateUI()
    {
        for(int i = 0; i < _items.Count; i++)
        {
            var oldItem = _items[i];
            oldItem.gameObject.SetActive(false);
            oldItem.transform.parent = null;
            Destroy(oldItem.gameObject);
        }
        _items.Clear();
        _selectedItemRenderer = null;
        var reward = _param.raidChest.reward;
        foreach(KeyValuePair<long, int> kvp in reward)
        {
            GameObject itemGO = Utils.DuplicateGOB(_itemPrefab, _grid.transform);
            itemGO.SetActive(true);
            DungeonMopupItemSlotRenderer itemR = itemGO.GetComponent<DungeonMopupItemSlotRenderer>();
            itemR.SetData(kvp.Key, kvp.Value, OnItemSelected);
            if(_items.Count == 0)
            {
                itemR.Selected = true;
            }
            _items.Add(itemR);
        }
        _grid.Reposition();
        _scrollView.ResetPosition();
    }
}
