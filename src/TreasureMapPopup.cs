/*
 * Shows the treasure maps a player holds, one at a time, with arrows to page between them, the
 * map's coordinates and a grid of possible rewards. _currentMapIndex picks an entry of the item's
 * properties list, and that entry is a map id looked up in the treasure table. UpdateUI first asks
 * the server to open a map when the index is past the known map ids. In the reply, or at once when
 * no request is needed, it reads the map and redraws the title, location, arrows and reward grid.
 * Discard and Goto act on the map currently stored in _mapData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UI;

public class TreasureMapPopup : Popup
{
    public GameObject m_ItemPrefab;

    public UIButton m_ArrowLeft;
    public UIButton m_ArrowRight;
    public UILabel m_Location;
    public UILabel m_Title;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;
    public UITexture m_Banner;

    /// <summary>
    /// This is a zero-based position among the held maps, which the paging and discard handlers
    /// keep within 0 to quantity - 1.
    /// </summary>
    private long _currentMapIndex = 0;
    private ItemStaticInfo _itemInfo;
    /// <summary>
    /// Supplies quantity and the properties list of map ids, and both are read again on every
    /// redraw.
    /// </summary>
    private DB.ConsumableItemData _itemData;
    private DB.TreasureMapData _mapData;

    private List<TreasureItemRenderer> _itemList = new List<TreasureItemRenderer>();

    public class Paramenter : Popup.PopupParameter
    {
        public ItemStaticInfo itemInfo;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        var param = orgParam as Paramenter;
        _itemInfo = param.itemInfo;
        // Needs param to be a Paramenter with a non-null itemInfo.
        _itemData = DB.DBManager.inst.DB_Item.Get(_itemInfo.internalId);
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnDiscardPressed()
    {
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = I2.Loc.ScriptLocalization.Get("id_uppercase_warning", true);
        param.content = I2.Loc.ScriptLocalization.Get("kingdom_treasure_map_discard_confirm_description", true);
        param.yes = I2.Loc.ScriptLocalization.Get("id_uppercase_yes", true);
        param.no = I2.Loc.ScriptLocalization.Get("id_uppercase_no", true);
        param.yesCallback = () =>
        {
            var hashParam = new Hashtable();
            hashParam["item_id"] = _itemInfo.internalId;
            // _mapData is read only when Yes is pressed, so the map discarded is the one shown at
            // that moment.
            hashParam["map_id"] = _mapData.MapId;
            MessageHub.inst.GetPortByAction("TreasureMap:discardTreasureMap").SendRequest(hashParam, (ret, data) =>
            {
                if (ret)
                {
                    // Clamps the index back into range before redrawing. For example, index 2 with
                    // quantity 2 becomes 1.
                    _currentMapIndex = _currentMapIndex < 0 ? 0 : _currentMapIndex;
                    _currentMapIndex = _currentMapIndex >= _itemData.quantity ? _itemData.quantity - 1 : _currentMapIndex;
                    UpdateUI();
                }
            }, true);
        };
        param.noCallback = () =>
        {
        };
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    public void OnGotoPressed()
    {
        TreasureMapInfo treasureMapInfo = ConfigManager.inst.DB_TreasureMap.Get(_mapData.ConfigId);
        // The kingdom-task sealed map also turns on the kingdom task marker before the jump.
        if (treasureMapInfo.id == "treasure_map_kingdom_task_sealed_map")
        {
            PVPMap.EnableKingdomTaskMarker();
        }

        LPTile tile = new LPTile();
        // The target tile uses the kingdom of the player's own city together with the map's X and
        // Y.
        tile.k = PlayerData.inst.playerCityData.cityLocation.K;
        tile.x = _mapData.MapX;
        tile.y = _mapData.MapY;
        tile.circle = true;
        LinkerHub.Instance.LHGotoTile(tile);
        OnClosePressed();
    }

    public void OnNextPressed()
    {
        _currentMapIndex++;
        // Stops at the last map. For example, with quantity 3, index 2 goes to 3 and is clamped
        // back to 2.
        _currentMapIndex = _currentMapIndex >= _itemData.quantity ? _itemData.quantity - 1 : _currentMapIndex;
        UpdateUI();
    }

    public void OnPrevPressed()
    {
        _currentMapIndex--;
        _currentMapIndex = _currentMapIndex < 0 ? 0 : _currentMapIndex;
        UpdateUI();
    }

    private void UpdateUI()
    {        
        BuilderFactory.Instance.HandyBuild(m_Banner, "Texture/GUI_Textures/treasure_map_image", null, true, true, string.Empty);
        RequestCurrentMap(() =>
        {
            var itemCount = ItemBag.Instance.GetItemCount(_itemData.internalId);
            // When the bag holds none of this item, the popup closes instead of drawing.
            if (itemCount == 0)
            {
                OnClosePressed();
                return;
            }
            // This runs only after RequestCurrentMap has finished, which includes a successful
            // server reply when the index was beyond the properties list.
            var mapId = _itemData.properties[(int)_currentMapIndex];
            _mapData = DB.DBManager.inst.DB_Treasure.Get(mapId);
            UpdateMapUI();
        });
       
    }

    private void UpdateMapUI()
    {
        var mapInfo = ConfigManager.inst.DB_TreasureMap.Get(_mapData.ConfigId);
        if (mapInfo.id == "treasure_map_kingdom_task_sealed_map")
        {
            // The sealed map uses a localized title that takes the 1-based position and the
            // quantity as substitutions. Other maps show, for example, "(2/5)" after the title for
            // index 1 of 5.
            m_Title.text = Utils.XLAT("event_kingdom_task_seal_map_title", "0", (_currentMapIndex + 1), "1", _itemData.quantity);
        }
        else
        {
            var uppercaseTreasureMap = Utils.XLAT("kingdom_uppercase_treasure_map");
            m_Title.text = string.Format("{0} ({1}/{2})", uppercaseTreasureMap, _currentMapIndex + 1, _itemData.quantity);
        }    
        m_Location.text = string.Format("X:{0} Y:{1}", _mapData.MapX, _mapData.MapY);
        // The left arrow hides at index 0, and the right arrow hides at index quantity - 1.
        m_ArrowLeft.gameObject.SetActive(_currentMapIndex > 0L);
        m_ArrowRight.gameObject.SetActive(_currentMapIndex < _itemData.quantity - 1L);
        UpdateList();
    }

    private void ClearList()
    {
        foreach (var item in _itemList)
        {
            item.gameObject.SetActive(false);
            // Detaching the cell before Destroy takes it out of the grid at once, because Unity
            // destroys objects only later in the frame.
            item.transform.parent = null;
            UnityEngine.Object.Destroy(item.gameObject);
        }
        _itemList.Clear();
    }

    private void UpdateList()
    {
        ClearList();
        // Rewards come from the map type named by the item's Param1 and not from the shown map's
        // ConfigId, so every map of one item lists the same rewards.
        var treasureMapInfo = ConfigManager.inst.DB_TreasureMap.Get(_itemInfo.Param1);
        var group = ConfigManager.inst.DB_DropMain.GetDropMainDataListByDropGroupId(treasureMapInfo.drop_id);
        for (int i = 0; i < group.Count; i++)
        {
            var item = group[i];
            var itemInfo = ConfigManager.inst.DB_Items.GetItem(item.ItemId);
            var go = Utils.DuplicateGOB(m_ItemPrefab, m_Grid.transform);
            go.SetActive(true);
            // Resets position and scale so that the grid's Reposition alone lays the cells out.
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            var itemRenderer = go.GetComponent<TreasureItemRenderer>();
            itemRenderer.SetData(item);
            _itemList.Add(itemRenderer);
        }
        // Sorts by ascending Priority. For example, priorities 5 and 2 give 3, which puts the cell
        // with priority 2 first.
        m_Grid.sorting = UIGrid.Sorting.Custom;
        m_Grid.onCustomSort = OnCustomSort;
        m_Grid.Reposition();
        // Scrolls back to the start after the grid is rebuilt.
        m_ScrollView.ResetPosition();
    }

    private int OnCustomSort(Transform x, Transform y)
    {
        var xRenderer = x.GetComponent<TreasureItemRenderer>();
        var yRenderer = y.GetComponent<TreasureItemRenderer>();
        return xRenderer.ItemInfo.Priority - yRenderer.ItemInfo.Priority;
    }

    private void RequestCurrentMap(System.Action callback)
    {
        // Asks the server to open a map when the index is past the map ids known locally. The
        // callback runs only on success, so a failed request leaves the UI unchanged.
        if (_currentMapIndex >= _itemData.properties.Count)
        {
            var hashParam = new Hashtable();
            hashParam["item_id"] = _itemInfo.internalId;
            MessageHub.inst.GetPortByAction("TreasureMap:openTreasureMap").SendRequest(hashParam, (ret, data) =>
           {
               if (ret && callback != null)
               {
                   callback();
               }
           }, true);
        }
        else if (callback != null)
        {
            // Otherwise the callback runs at once.
            callback();
        }
    }
}
