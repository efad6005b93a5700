/*
 * Shows one row of consumable items, up to as many as itemRenderers holds, with a shared detail
 * panel for the selected item. SetData binds each item to a renderer and records it in dict (keyed
 * by id) and in indexs (by position). Open later uses these, with _itemDataList, to find a clicked
 * item's background sprite and freeze state. A click in an ItemRenderer toggles that renderer's
 * selection, then calls OnItemClickHandler, which deselects the others and runs Open to fill in
 * the text and buttons. Item data change events are queued in refreshList and applied in Update,
 * and an outside per-second UpdateItemCd call keeps cooldowns current.
 */
using System;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class ItemGroupRenderer : MonoBehaviour
{

    public UISprite[]       bgs;
    public ItemRenderer[]   itemRenderers;
    public UIButton         useBt;
    public UIButton         composeBt;
    public UILabel          itemName;
    public UILabel           itemDesc;
    public GameObject       detailContent;
    public UILabel          require;
    public UILabel          normalTip;
    public UILabel          useMethod;

    public UITable          tableInfoContainer;

    /// <summary>
    /// Maps an item id to its renderer; the keys come from ItemRenderer.ItemID, so an id can appear
    /// only once per group.
    /// </summary>
    private Dictionary<long, ItemRenderer> dict = new Dictionary<long, ItemRenderer>();

    public Action<long> OnItemUseHandler;
    public Action<ItemGroupRenderer> OnOpenHandler;
    public Action OnRepositionComplete;

    /// <summary>
    /// Item ids in display order; an id's position here picks its bg sprite and its entry in
    /// _itemDataList.
    /// </summary>
    private List<long> indexs = new List<long>();     

    /// <summary>
    /// Ids whose bag data changed; Update applies them and clears the list, rather than the event
    /// callback doing the work.
    /// </summary>
    private List<long> refreshList = new List<long>();

    private List<ConsumableItemData> _itemDataList;

    /// <summary>
    /// The last item passed to Open; Close does not reset it, so UpdateItemCd keeps refreshing that
    /// item's cooldown text.
    /// </summary>
    private long itemId;

    public bool Contains(int item_id)
    {
        // item_id widens from int to long for the lookup.
        return dict.ContainsKey(item_id);
    }

    /// <summary>
    /// items must have no more entries than itemRenderers, because each index picks a renderer. An
    /// item id repeated in items makes dict.Add throw. Renderers past the last item are hidden.
    /// </summary>
    public void SetData(List<ConsumableItemData> items)
    {
        //the index for selection
        int count = 0;

        dict.Clear();
        indexs.Clear();

        for (int i = 0; i < items.Count; i++)
        {
            ItemRenderer ren = itemRenderers[i];
            count++;
            NGUITools.SetActive(ren.gameObject, true);
            ren.StopAutoFillName();
            ren.FeedData(GetIconData(items[i].internalId));
            ren.OnSelectedItemDelegate = OnItemClickHandler;
            dict.Add(ren.ItemID, ren);
            indexs.Add(ren.ItemID);
        }

        for (int i = count; i < itemRenderers.Length; i++)
        {
            ItemRenderer ren = itemRenderers[i];
            NGUITools.SetActive(ren.gameObject, false);
        }

        // Kept in the same order as indexs, so Open can read freeze data with the same index.
        _itemDataList = items;
    }

    /// <summary>
    /// Close runs before dict is emptied, so every renderer is deselected. ItemStoreDlg calls this
    /// before pooling the group and sets OnOpenHandler again when it reuses the group.
    /// </summary>
    public void Clear()
    {
		OnOpenHandler = null;
		OnRepositionComplete = null;
        Close();
        dict.Clear();
        indexs.Clear();
        RemoveEventHandler();
    }

    public void Dispose()
    {
        Clear();
    }
    /// <summary>
    /// Raises the item click handler event.
    /// 否定掉没有点击的对象
    /// </summary>
    private void OnItemClickHandler(long item_id)
    {
        // ItemRenderer.OnItemClickHandler has already toggled the clicked renderer, so only the
        // others are reset here; Open then reads the clicked renderer's new state.
        foreach (var item in dict.Keys)
        {
            if (item != item_id)
            {
                dict[item].Selected = false;
            }
        }
        Open(item_id);
    }

    private long _selectedItemId;
    public long SelectedItemId
    {
        get
        {
            return _selectedItemId;
        }
    }

    /// <summary>
    /// Raises the use event.
    /// </summary>
    public void OnUseItem()
    {
        // _selectedItemId is -1 when nothing is selected. Without an OnItemUseHandler, the item is
        // used directly through ItemBaseUse.
        if (_selectedItemId > 0)
        {
            if (OnItemUseHandler != null)
            {
                OnItemUseHandler(_selectedItemId);
            }
            else
            {
				ItemBaseUse item_use = ItemBaseUse.Create(_selectedItemId, false);
				item_use.UseItem (null);
            }
        }

    }

    public void OnComposeItem()
    {
        if (_selectedItemId > 0)
        {
            // The item's Param1 is the key into the compose table; the popup receives that compose
            // entry's id.
            var itemInfo = ConfigManager.inst.DB_Items.GetItem(_selectedItemId);
            var composeInfo = ConfigManager.inst.DB_ItemCompose.GetItemComposeInfo(itemInfo.Param1);
            var id = composeInfo.internalId;
            UIManager.inst.OpenPopup("ItemComposePopup", 
				new ItemComposePopup.Parameter() { itemcomposeid = id});
        }
    }

    void OnEnable()
    {
        if (GameEngine.IsAvailable)
        {
            // Removing first stops repeated enables from subscribing the handler more than once.
            RemoveEventHandler();
            AddEventHandler();
        }
    }

    void Update()
    {
        // Only ids found in dict reach refreshList; a duplicate entry just feeds the same icon
        // again.
        if (dict.Count > 0)
        {
            if (refreshList.Count > 0)
            {
                for (int i = 0; i < refreshList.Count; i++)
                {
					long id = refreshList[i];
					if (dict.ContainsKey(id))
						dict [id].FeedData(GetIconData(id));
                }
                refreshList.Clear();
            }
        }
    }

    void OnDisable()
    {

    }

    /// <summary>
    /// Switch item's renderer
    /// </summary>
    private void Open(long item_id)
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(item_id);
        itemId = item_id;
        Utils.SetItemName(itemName, item.internalId);
        itemDesc.text = item.LocDescription;

        // The use button is first shown when the bag allows use. For such items the block below
        // replaces that state with the dragon checks, and the last SetActive call wins. The
        // enabled state follows the remaining cooldown.
        NGUITools.SetActive(useBt.gameObject, ItemBag.CanUseInItemBag(item_id));
        useBt.isEnabled = ItemBag.GetItemLeftCdTime(item_id) <= 0;

        if (ItemBag.CanUseInItemBag(item_id))
        {
            // Both dragon checks must pass; the button is then shown only if CheckCanUse also
            // passes.
            bool isSpecialUse = ItemBag.IsDragonItemUse(item_id) && ItemBag.IsDragonKnightItemUse(item_id);
            NGUITools.SetActive(useBt.gameObject, isSpecialUse);
            if (isSpecialUse)
            {
                NGUITools.SetActive(useBt.gameObject, ItemBag.Instance.CheckCanUse(item_id));
            }
        }

        //Bg调整
        int index = indexs.IndexOf(item_id);
        // index is the item's position in indexs, so bgs needs at least as many entries as the
        // group has items. Only the clicked item's bg is shown, and only while it is selected.
        ItemRenderer renderer = dict[item_id];
        for (int i = 0; i < bgs.Length; i++)
        {
            NGUITools.SetActive(bgs[i].gameObject, false);
        }
        NGUITools.SetActive(bgs[index].gameObject, renderer.Selected);

        // All three hint labels are hidden first, so only the case chosen below shows one.
        if (normalTip != null)
            NGUITools.SetActive(normalTip.gameObject, false);
        if (require != null)
            NGUITools.SetActive(require.gameObject, false);
        if (useMethod != null)
            NGUITools.SetActive(useMethod.gameObject, false);

        //限制条件.不满足使用条件，给出提示
        if (!ItemBag.Instance.CheckCanUse(item_id))
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("num", item.RequireLev.ToString());
            if (require != null)
            {
                require.text = ScriptLocalization.GetWithPara("item_requirement_description", p, true);
                NGUITools.SetActive(require.gameObject, true);
            }
        }
        else
        {
            // Items in a cooldown group show the full cooldown under param "0" (CDTime 36 gives
            // "1d12H"). While RemainTime is above zero they show the remaining time under param
            // "1" with a different key.
            if (!string.IsNullOrEmpty (item.CDGroup))
            {
                string key = "item_use_cooldown_num_description";
                Dictionary<string, string> p = new Dictionary<string, string> ();
                p.Add ("0", GetItemCDStr ((long)item.CDTime));
                if (item.RemainTime > 0) 
                {
                    p.Clear ();
                    p.Add ("1", Utils.FormatTime (item.RemainTime, true, false, true));
                    key = "item_use_cooldown_num";
                } 
                if (require != null) 
                {
                    NGUITools.SetActive (require.gameObject, true);
                    require.text = ScriptLocalization.GetWithPara (key, p, true);
                }
            }
            else if (!ItemBag.IsDragonItemUse (item_id) || !ItemBag.IsDragonKnightItemUse (item_id))
            {
                // Reached when either dragon check fails.
                if (require != null)
                {
                    NGUITools.SetActive (require.gameObject, true);
                    require.text = ScriptLocalization.Get ("item_cannot_use_yet_description", true);
                }
            } 
            else if (!ItemBag.CanUseInItemBag (item_id) && !string.IsNullOrEmpty (item.UseMethod)) 
            {
                // Reached when both dragon checks pass but the bag does not allow use; the item's
                // UseMethod key is localized into its own label.
                if (useMethod != null)
                {
                    NGUITools.SetActive (useMethod.gameObject, true);
                    useMethod.text = ScriptLocalization.Get (item.UseMethod, true);
                }
            }

            //冻结
            if (_itemDataList != null && index < _itemDataList.Count && _itemDataList[index].IsFreeze)
            {
                // A frozen item gets its FreezeHint added to the description in red markup; index
                // is checked against _itemDataList.Count before the read.
                itemDesc.text = item.LocDescription + "\n[FF0000]" + _itemDataList[index].FreezeHint + "[-]";
            }
        }

        // A second click on the same item toggles it off, which records -1 and hides the detail
        // panel.
        if (renderer.Selected)
            _selectedItemId = item_id;
        else
            _selectedItemId = -1;

        //勾选状态调整
        NGUITools.SetActive(detailContent, renderer.Selected);

        bool isBuildable = item.CanBuild;
        if (composeBt != null)
            NGUITools.SetActive(composeBt.gameObject, isBuildable);

        // ItemStoreDlg uses this callback to close the other groups and scroll this one into view.
        if (OnOpenHandler != null)
            OnOpenHandler(this);

        // Showing or hiding detailContent and the hint labels alters the layout, hence the dirty
        // mark and the table reposition.
        NGUITools.SetDirty(gameObject);
        if(tableInfoContainer)
        {
            tableInfoContainer.Reposition();
        }
    }

    /// <summary>
    /// Called once a second by ItemStoreDlg. Hidden renderers are skipped, and the selected
    /// renderer's remaining time enables or disables the use button. The cooldown text below
    /// repeats Open's logic for itemId.
    /// </summary>
    public void UpdateItemCd(int delta)
    {
        ItemRenderer[] renderers = itemRenderers;
        foreach (var renderer in renderers)
        {
            if (renderer.gameObject.activeInHierarchy)
            {
                var leftTime = renderer.UpdateLeftCdTime();
                if (_selectedItemId == renderer.ItemID)
                {
                    useBt.isEnabled = (leftTime <= 0);
                }
            }
        }

        // itemId is 0 until Open runs; item is null-checked before use.
        var item = ConfigManager.inst.DB_Items.GetItem(itemId);
        if(item != null && !string.IsNullOrEmpty ( item.CDGroup))
        {
            string key = "item_use_cooldown_num_description";
            Dictionary<string, string> p = new Dictionary<string, string> ();
            p.Add ("0", GetItemCDStr ((long)item.CDTime));
            if (item.RemainTime > 0) 
            {
                p.Clear ();
                p.Add ("1", Utils.FormatTime (item.RemainTime, true, false, true));
                key = "item_use_cooldown_num";
            } 
            if (require != null) 
            {
                NGUITools.SetActive (require.gameObject, true);
                require.text = ScriptLocalization.GetWithPara (key, p, true);
            }
        }
    }

    /// <summary>
    /// Splits cdTime by 24: 48 gives "2d" and 36 gives "1d12H". Since the test is strictly above
    /// 24, a value of 24 stays "24H".
    /// </summary>
    private string GetItemCDStr(long cdTime)
    {
        if (cdTime > 24)
        {
            if (cdTime % 24 == 0)
                return (cdTime / 24).ToString() + "d";
            else
                return string.Format("{0}d{1}H", cdTime / 24, cdTime % 24);
        }
        else
        {
            return cdTime.ToString() + "H";
        }
    }

    /// <summary>
    /// ItemStoreDlg calls this on every other group when one group opens an item.
    /// </summary>
    public void Close()
    {
        NGUITools.SetActive(detailContent, false);
        foreach (var r in dict.Values)
        {
            r.Selected = false;
        }
        _selectedItemId = -1;
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataUpdated += OnItemDataChange;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataUpdated -= OnItemDataChange;
    }

    /// <summary>
    /// Only queues the id; the icon is rebuilt in the next Update.
    /// </summary>
    private void OnItemDataChange(long item_id)
    {
        if (dict.ContainsKey(item_id))
        {
           refreshList.Add(item_id);
        }
    }

    /// <summary>
    /// contents[0] is the bag count and contents[1] the localized level requirement;
    /// ItemRenderer.SetData hides its second label once the city level reaches RequireLev. Data
    /// holds the id that ItemRenderer.ItemID reads back.
    /// </summary>
    private IconData GetIconData(long item_id)
    {
		long count = ItemBag.Instance.GetItemCount (item_id);
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);
        IconData data = new IconData();
        data.image = info.ImagePath;
        data.Data = item_id;
        data.contents = new string[2];
        data.contents[0] = count.ToString();
        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("num", info.RequireLev.ToString());
        data.contents[1] = ScriptLocalization.GetWithPara("item_requirement_name", p, true);
        return data;
    }
}
