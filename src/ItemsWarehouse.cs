/*
 * Shows the player's items of one ItemBag.ItemType that are marked InStore, four per
 * ItemGroupRenderer row in a UITable, sorted by ascending Priority. Released rows go to a stack
 * and are reused. SetData, item create or remove events and Refresh all rebuild through UpdateUI,
 * which is put off through needRefresh while the object is inactive and run from OnEnable. A
 * per-second event updates cooldowns. Opening a row closes the others and scrolls it into view,
 * and moveDistance records the scroll so that closing can undo it. Using an item may first ask for
 * confirmation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using I2.Loc;
using UI;

public class ItemsWarehouse : MonoBehaviour
{
    private bool init;

    public UIScrollView scrollView;
    public UITable table;
    public ItemGroupRenderer groupPrefab;
    public Action<long> OnItemSelected;

    /// <summary>
    /// Inactive row objects released by Clear; CreateItemGroup pops from here before instantiating
    /// a new one.
    /// </summary>
    private Stack<GameObject> pools = new Stack<GameObject>();
    private int completeCount;

    private List<ItemGroupRenderer> groups = new List<ItemGroupRenderer>();
    public GameObject dragGO;

    /// <summary>
    /// False makes the next delayed callback fully reset the scroll; once true, later rebuilds only
    /// pull the view back inside its bounds. Refresh sets it to false.
    /// </summary>
    private bool scrollReset;

    private ItemBag.ItemType type;

    public UILabel empty;
    /// <summary>
    /// Set when a rebuild is requested while inactive; OnEnable runs the rebuild and UpdateUI
    /// clears the flag.
    /// </summary>
    private bool needRefresh;

    /// <summary>
    /// Vertical scroll offset added by OnOpenHandler, undone when the selection closes. A drag
    /// start or a rebuild resets it to 0.
    /// </summary>
    float moveDistance = 0.0f;

    /// <summary>
    /// Item awaiting use between OnUseItemHandler and UseItem, which may run later from the
    /// confirmation box.
    /// </summary>
    private long itemId;

    void Start()
    {
        Init();
    }

    public void SetData(ItemBag.ItemType type)
    {
        this.type = type;

        // Uses activeSelf, so an object that is active but has an inactive parent still rebuilds
        // at once.
        if (gameObject.activeSelf)
        {
            UpdateUI();
        }
        else
        {
            needRefresh = true;
        }
    }

    private void Init()
    {
        if (!init)
        {
            init = true;
            // Subscriptions are made once, guarded by init.
            AddEventHandler();
        }
    }

    void OnEnable()
    {
        if (needRefresh)
        {
            UpdateUI();
        }
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataRemoved += OnItemDataChangeHandler;
        DBManager.inst.DB_Item.onDataCreated += OnItemDataChangeHandler;
        // A drag start resets moveDistance, so a later close does not move the view back over a
        // scroll the user made by hand.
        scrollView.onDragStarted += OnDragFinish;
        Oscillator.Instance.secondEvent += UpdateItemCd;
    }

    void OnDragFinish()
    {
        moveDistance = 0;
    }

    private void OnItemDataChangeHandler(long item_id)
    {
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(item_id);
        int index = -1;
        // Only changes to items of the shown type trigger a rebuild; the config entry is assumed
        // to exist.
        if (type == itemInfo.Type)
        {
            if (gameObject.activeSelf)
            {
                UpdateUI();
            }
            else
            {
                needRefresh = true;
            }
        }
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChangeHandler;
        DBManager.inst.DB_Item.onDataCreated -= OnItemDataChangeHandler;
        scrollView.onDragStarted -= OnDragFinish;
        // The Oscillator instance is touched only while IsAvailable reports true.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= UpdateItemCd;
        }
    }
    protected void UpdateItemCd(int delta)
    {
        foreach (ItemGroupRenderer item in groups)
        {
            // Unity's implicit bool check skips renderers that have been destroyed.
            if (item)
                item.UpdateItemCd(delta);
        }
    }

    public void Dispose()
    {
        RemoveEventHandler();
        for (int i = 0; i < groups.Count; i++)
        {
            groups[i].Dispose();
        }
        pools.Clear();
        groups.Clear();
    }

    public void Refresh()
    {
        Init();
        OnSelectedHandler(0);
    }

    void OnSelectedHandler(int index)
    {
        scrollReset = false;
        UpdateUI();
    }

    public void Clear()
    {
        for (int i = 0; i < groups.Count; i++)
        {
            // Rows are reparented under the scroll view and pushed to the stack, so the table no
            // longer lays them out.
            groups[i].Clear();
            groups[i].gameObject.SetActive(false);
            groups[i].transform.parent = scrollView.transform;
            pools.Push(groups[i].gameObject);
        }
        groups.Clear();
    }

    void UpdateUI()
    {
        Init();
        moveDistance = 0;
        Clear();
        List<ConsumableItemData> valiableItems = new List<ConsumableItemData>();

        foreach (var item in DBManager.inst.DB_Item.Datas.Values)
        {
            // Keeps only owned item records whose config exists, matches the type and is marked
            // InStore.
            var info = ConfigManager.inst.DB_Items.GetItem(item.internalId);
            if (info != null && info.Type == type && info.InStore)
            {
                valiableItems.Add(item);
            }
        }

        valiableItems.Sort(CompareShopItem);

        int count = 4;

        List<ConsumableItemData> temp = new List<ConsumableItemData>();
        completeCount = 0;

        // The empty label shows exactly when no items qualify; in that case no rows are created.
        NGUITools.SetActive(empty.gameObject, valiableItems.Count == 0);

        // Example: 9 items give rows of 4, 4 and 1; the last partial row is created after the
        // loop.
        for (int i = 0; i < valiableItems.Count; i++)
        {
            if (temp.Count < count)
            {
                temp.Add(valiableItems[i]);

            }
            else
            {
                CreateItemGroup(temp);
                temp = new List<ConsumableItemData>();
                temp.Add(valiableItems[i]);
            }
        }
        
        if (temp.Count != 0)
        {
            CreateItemGroup(temp);
        }

        table.Reposition();

        //restrict for drag bounds
        Utils.ExecuteInSecs(0.001f, () =>
        {
            try
            {
                // The first rebuild after Refresh resets the scroll fully. Later rebuilds, such as
                // those from item events, only nudge the view back within bounds so the current
                // position is kept. Exceptions in this delayed callback are discarded.
                if (!scrollReset)
                {
                    scrollReset = true;
                    scrollView.ResetPosition();
                }
                else
                {
                    //restrict for drag bounds
                    Bounds bounds = scrollView.bounds;
                    Vector3 reset = scrollView.panel.CalculateConstrainOffset(bounds.min, bounds.max);
                    scrollView.MoveRelative(reset);
                }
            }
            catch {}
            
        });
        // Cleared here so OnEnable does not rebuild again.
        needRefresh = false;
    }


    private void CreateItemGroup(List<ConsumableItemData> datas)
    {
        GameObject go = null;

        // A pooled row is moved back under the table; otherwise a new one is cloned from the
        // prefab.
        if (pools.Count > 0)
        {
            go = pools.Pop();
            go.transform.parent = table.transform;
        }
        if (go == null)
        {
            go = NGUITools.AddChild(table.gameObject, groupPrefab.gameObject);
        }

        ItemGroupRenderer group = go.GetComponent<ItemGroupRenderer>();
        group.OnOpenHandler = OnOpenHandler;
        group.OnItemUseHandler = OnUseItemHandler;
        groups.Add(group);

        group.SetData(datas);

        NGUITools.SetActive(go, true);
    }

    private void OnOpenHandler(ItemGroupRenderer item)
    {
        // Only one row stays open; the table is laid out at once so the bounds read below are
        // current.
        for (int i = 0; i < groups.Count; i++)
        {
            if (groups[i] != item)
            {
                groups[i].Close();
            }
        }

        table.repositionNow = true;
        table.Reposition();

        //计算须要移动的位置
        if (item.SelectedItemId > 0)
        {
            // The viewport height is rounded and made even, then halved, and soft clipping's y
            // softness is subtracted. Example: height 601 becomes 600, giving 300, and softness 10
            // leaves 290. The target is the row's top minus 537 (784 − 247). With top 200 the
            // target is −337, below −145, so m is 192: the view moves 192 − moveDistance and
            // moveDistance becomes that same difference.
            Vector4 clQua = scrollView.panel.finalClipRegion;
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(dragGO.transform, item.transform);

            int intViewport = Mathf.RoundToInt(clQua.w);
            if ((intViewport & 1) != 0) intViewport--;

            float mHalf = intViewport * 0.5f;
            mHalf = Mathf.Round(mHalf);

            if (scrollView.panel.clipping == UIDrawCall.Clipping.SoftClip)
                mHalf -= scrollView.panel.clipSoftness.y;

            float vSize = mHalf * 2;
            float mFactor = 784f - 247f;
            float target = bounds.max.y - mFactor;

            if (target < -mHalf * 0.5f)
            {
                float m = -mHalf * 0.5f - target;
                scrollView.MoveRelative(new Vector3(0, m - moveDistance, 0));
                moveDistance = m - moveDistance;
            }
        }
        // A negative id means the selection closed, so the recorded scroll is undone. Id 0 matches
        // neither branch and does not move the view.
        if (item.SelectedItemId < 0)
        {
            scrollView.MoveRelative(new Vector3(0, -moveDistance, 0));
            moveDistance = 0;
        }

        if (OnItemSelected != null)
        {
            // The id is passed as is, including negative values.
            OnItemSelected(item.SelectedItemId);
        }
    }

    /// <summary>
    /// Removes itself from the table's onReposition, so each subscription resets and restricts the
    /// scroll only once.
    /// </summary>
    private void OnReposistion()
    {
        table.onReposition -= OnReposistion;

        scrollView.ResetPosition();
        scrollView.RestrictWithinBounds(true);
    }

    /// <summary>
    /// Ascending config Priority; UpdateUI passes only items whose config exists, so both lookups
    /// succeed there.
    /// </summary>
    private int CompareShopItem(ConsumableItemData a, ConsumableItemData b)
    {
        ItemStaticInfo itemA = ConfigManager.inst.DB_Items.GetItem(a.internalId);
        ItemStaticInfo itemB = ConfigManager.inst.DB_Items.GetItem(b.internalId);
        return itemA.Priority.CompareTo(itemB.Priority);
    }

    /// <summary>
    /// Same decision as a shop purchase. No Param1 or a matching decoration uses the item at once;
    /// an empty or different decoration asks first.
    /// </summary>
    private void OnUseItemHandler(long itemId)
    {
        
        string decoration = PlayerData.inst.playerCityData.decoration;
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        this.itemId = itemId;
        if (itemInfo != null)
        {
            bool pop = false;
            string message = "stronghold_appearance_confirm_description";
            if (!string.IsNullOrEmpty(itemInfo.Param1))
            {
                if (!string.IsNullOrEmpty(decoration))
                {
                    if (decoration != itemInfo.Param1)
                        pop = true;
                }
                else
                {
                    message = "stronghold_appearance1_confirm_description";
                    pop = true;
                }
            }

            if (pop)
            {
                string content = ScriptLocalization.Get(message, true);
                ShowWarning();
            }
            else
            {
                UseItem();
            }
        }
    }

    /// <summary>
    /// The box always shows the stronghold_appearance_confirm_description text, whichever message
    /// the caller chose.
    /// </summary>
    private void ShowWarning()
    {
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = ScriptLocalization.Get("id_uppercase_warning", true);
        param.content = ScriptLocalization.Get("stronghold_appearance_confirm_description", true);
        param.yes = ScriptLocalization.Get("id_uppercase_confirm", true);
        param.no = ScriptLocalization.Get("id_uppercase_cancel", true);
        param.yesCallback = UseItem;
        param.noCallback = null;
        UI.UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    private void UseItem()
    {
        // Uses one unit of the stored item; only success shows a toast.
        ItemBag.Instance.UseItem(itemId, 1, null, (bool ret, object data) =>
        {
            if (ret)
            {
                string str = ScriptLocalization.Get("toast_stronghold_appearance_use_success", true);
                UI.UIManager.inst.toast.Show(str, null, 3f, false);
            }
        });
    }
}
