/*
 * Lists store items for the tab picked in buttonBar, four to a row. UpdateUI collects InStore
 * items of the tab's category (tab 0 takes all), subtracts frozen quantities and sorts by
 * Priority. It hands each chunk to an ItemGroupRenderer taken from pools or created from
 * groupPrefab. When a group opens an item, OnOpenHandler closes the other groups and scrolls the
 * open one into view, keeping the shift in moveDistance so it can be undone. Item create and
 * remove events rebuild at once when the dialog is current and active, otherwise on the next
 * OnEnable.
 */
using System;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// 道具商店方案2界面
/// </summary>
public class ItemStoreDlg : MonoBehaviour
{
    /// <summary>
    /// Order matches the tab order of buttonBar, since SelectedIndex indexes this array; "all" at 0
    /// matches every category.
    /// </summary>
    private string[] SHOPITEM_CATEGORIES = new string[]
    {
        "all",
        "general",
        "resources",
        "grow",
        "chest",
        "other",
    };
    public UIButtonBar buttonBar;
    private bool init;
    public UIScrollView scrollView;
    public UITable table;
    public ItemGroupRenderer groupPrefab;
    /// <summary>
    /// Inactive group objects kept for reuse by CreateItemGroup.
    /// </summary>
    private Stack<GameObject> pools = new Stack<GameObject>();
    private List<ItemGroupRenderer> list = new List<ItemGroupRenderer>();
    private int completeCount;

    public GameObject dragGO;
    /// <summary>
    /// False until the first delayed layout step after a tab change, which scrolls to the top;
    /// later rebuilds only clamp the view within its bounds.
    /// </summary>
    private bool positionReset = false;

    public UILabel empty;

    private bool needRefresh = false;

    private int SelectedIndex
    {
        get
        {
            return buttonBar.SelectedIndex;
        }
        set
        {
            buttonBar.SelectedIndex = value;
        }
    }

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        // Prevents a second subscription; Dispose resets the flag so the next Init subscribes
        // again.
        if (!init)
        {
            init = true;
            buttonBar.OnSelectedHandler = OnSelectedHandler;
            AddEventHandler();
        }
    }

    private void OnEnable()
    {
        if (needRefresh)
        {
            UpdateUI();
        }
    }

    private void AddEventHandler()
    {
        DB.DBManager.inst.DB_Item.onDataRemoved += OnItemDataChangeHandler;
        DB.DBManager.inst.DB_Item.onDataCreated += OnItemDataChangeHandler;
        // Starting a drag resets moveDistance, so a manual scroll is not undone when the open item
        // closes.
        scrollView.onDragStarted += OnDragFinish;
        Oscillator.Instance.secondEvent += UpdateItemCd;
    }

    /// <summary>
    /// How far OnOpenHandler last scrolled to show an opened item; the scroll is reversed when the
    /// item closes.
    /// </summary>
    private float moveDistance = 0;
    private void OnDragFinish()
    {
        moveDistance = 0;
    }

    private void OnItemDataChangeHandler(long item_id)
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);
        
        int index = -1;
        for (int i = 0; i < SHOPITEM_CATEGORIES.Length; i++)
        {
            if(SHOPITEM_CATEGORIES[i] == info.Category)
            {
                index = i;
                break;
            }
        }
        // Rebuilds when the item's category is one of the tabs or the all tab is showing. With the
        // dialog hidden or not current, the rebuild waits for OnEnable.
        if(index > -1 || buttonBar.SelectedIndex == 0)
        {
            if(UIManager.inst.IsTheCurrentDialog("ItemStore/ItemStoreDlg") && this.gameObject.activeSelf)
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
        DB.DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChangeHandler;
        DB.DBManager.inst.DB_Item.onDataCreated -= OnItemDataChangeHandler;
        scrollView.onDragStarted -= OnDragFinish;
        // Oscillator.Instance is touched only while IsAvailable.
        if(Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= UpdateItemCd;
        }
    }

    protected void UpdateItemCd(int delta)
    {
        // Destroyed groups test false under Unity object comparison and are skipped.
        foreach(var item in list)
        {
            if(item)
            {
                item.UpdateItemCd(delta);
            }
        }
    }

    /// <summary>
    /// The dialog is kept for its next opening: the groups go back to the pool and the tab sets
    /// itself up and rebuilds when it is shown again.
    /// </summary>
    public void Dispose()
    {
        RemoveEventHandler();
        Clear();
        init = false;
        needRefresh = true;
    }

    /// <summary>
    /// Refresh
    /// </summary>
    public void Refresh()
    {
        Init();
        // With no tab chosen, the first (all) tab is selected.
        if (SelectedIndex == -1)
            SelectedIndex = 0;
    }

    /// <summary>
    /// Raises the selected handler event.
    /// </summary>
    /// <param name="index">Index.</param>
    private void OnSelectedHandler(int index)
    {
        // A tab change resets positionReset, so the next rebuild scrolls back to the top.
        positionReset = false;
        UpdateUI();
    }

    public void Clear()
    {
        // Each group drops its handlers and selection, is hidden and is moved from the table to
        // the scroll view before going to the pool.
        for (int i = 0; i < list.Count; i++)
        {
            list[i].Clear();
            list[i].gameObject.SetActive(false);
            list[i].transform.parent = scrollView.transform;
            pools.Push(list[i].gameObject);
        }
        list.Clear();
    }

    /// <summary>
    /// Rebuilds the item groups for the selected category.
    /// </summary>
    private void UpdateUI()
    {
        Init();
        moveDistance = 0;
        Clear();
        List<ConsumableItemData> shopitems = new List<ConsumableItemData>();

        string category = SHOPITEM_CATEGORIES[SelectedIndex];
        foreach (var item in DB.DBManager.inst.DB_Item.Datas.Values)
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item.internalId);
            if (info != null)
            {
                if (info.Category == category || SelectedIndex == 0)
                {
                    if (info.InStore)
                    {
                        var data = new ConsumableItemData(item.internalId);
                        // Frozen units are subtracted from the shown quantity.
                        data.quantity -= data.FreezeQuantity;
                        shopitems.Add(data);
                    }
                }
            }
        }

        //按照ItemStaticInfo 的Priority 进行排序
        shopitems.Sort(CompareShopItem);

        // Chunks the items into groups of at most four: 9 items give groups of 4, 4 and 1, the
        // last one made after the loop.
        int maxCount = 4;
        List<ConsumableItemData> groupDatas = new List<ConsumableItemData>();
        completeCount = 0;
        // The empty label shows only when no item matched.
        NGUITools.SetActive(empty.gameObject, shopitems.Count == 0);
        for (int i = 0; i < shopitems.Count; i++)
        {
            if (groupDatas.Count < maxCount)
            {
                groupDatas.Add(shopitems[i]);
            }
            else
            {
                CreateItemGroup(groupDatas);
                groupDatas = new List<ConsumableItemData>();
                groupDatas.Add(shopitems[i]);
            }
        }

        if (groupDatas.Count != 0)
        {
            CreateItemGroup(groupDatas);
        }
        table.Reposition();
        // The scroll adjustment runs after a brief delay following Reposition; any exception it
        // throws is discarded.
        Utils.ExecuteInSecs(0.001f, new System.Action(() =>
        {
            try
            {
                if (!positionReset)
                {
                    positionReset = true;
                    scrollView.ResetPosition();
                }
                else
                {
                    var bounds = scrollView.bounds;
                    Vector3 myConstraint = scrollView.panel.CalculateConstrainOffset(bounds.min, bounds.max);
                    scrollView.MoveRelative(myConstraint);
                }
            }
            catch
            {
            }
        }));
        needRefresh = false;
    }

    private void CreateItemGroup(List<ConsumableItemData> datas)
    {
        GameObject go = null;
        // A pooled group is moved back under the table; with the pool empty, a new one is
        // instantiated from groupPrefab.
        if (pools.Count > 0)
        {
            go = pools.Pop();
            go.transform.parent = this.table.transform;
        }

        if (go == null)
        {
            go = NGUITools.AddChild(table.gameObject, groupPrefab.gameObject);
        }

        var renderer = go.GetComponent<ItemGroupRenderer>();
        // Set again on each use, since the group's Clear removes it before pooling.
        renderer.OnOpenHandler = OnOpenHandler;
        this.list.Add(renderer);
        renderer.SetData(datas);
        NGUITools.SetActive(go, true);
    }

    private void OnOpenHandler(ItemGroupRenderer item)
    {
        // Only one group shows its detail panel at a time.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != item)
            {
                list[i].Close();
            }
        }
        //调整滚动列表
        table.repositionNow = true;
        table.Reposition();
        
        // For a selected item, halfViewable is half the clip height, rounded down to an even
        // value, less the soft clip margin: height 801 becomes 800, half is 400, and softness 4
        // leaves 396.
        if(item.SelectedItemId > 0)
        {
            var block = scrollView.panel.finalClipRegion;
            var bounds = NGUIMath.CalculateRelativeWidgetBounds(dragGO.transform, item.transform);

            int viewableArea = Mathf.RoundToInt(block.w);
            if ((viewableArea & 1) != 0) --viewableArea;    // Keep it even
            float halfViewable = viewableArea * 0.5f;
            halfViewable = Mathf.Round(halfViewable);
            if (scrollView.panel.clipping == UIDrawCall.Clipping.SoftClip)
                halfViewable -= scrollView.panel.clipSoftness.y;

            var viewArea = halfViewable * 2;
            //如果内容比显示框大.从显示物体的底部开始计算，底部移动到中间的距离.
            if (bounds.max.y - 537 < -halfViewable * 0.5f)
            {
                // Scrolls when the group's top, minus the constant 537, lies below
                // -halfViewable/2. With halfViewable 400 and an offset top of -350, divDistance is
                // 150; the view moves by 150 minus moveDistance, and that move is stored.
                var divDistance = -halfViewable * 0.5f - (bounds.max.y - 537);
                Vector3 moveVec = new Vector3();
                moveVec.y = divDistance - moveDistance;
                scrollView.MoveRelative(moveVec);
                
                moveDistance = (divDistance - moveDistance);
            }
        }

        // A deselected item moves the view back by the stored distance and zeroes it.
        if (item.SelectedItemId < 0)
        {
            Vector3 moveVec = new Vector3();
            moveVec.y = 0-moveDistance;
            scrollView.MoveRelative(moveVec);
            moveDistance = 0;
        }
    }

    /// <summary>
    /// A one-shot handler: it unsubscribes itself, then resets and clamps the scroll view.
    /// </summary>
    private void OnReposistion()
    {
        table.onReposition -= OnReposistion;
        scrollView.ResetPosition();
        scrollView.RestrictWithinBounds(true);
    }

    /// <summary>
    /// 优化思路如下:本地化内容不统一导致该排序方式不能兼容其他语言.改为通过读取Item 表的priority字段来进行样式顺序调整
    /// </summary>
    private int CompareShopItem(ConsumableItemData a, ConsumableItemData b)
    {
        ItemStaticInfo infoA = ConfigManager.inst.DB_Items.GetItem(a.internalId);
        ItemStaticInfo infoB = ConfigManager.inst.DB_Items.GetItem(b.internalId);

        // Lower Priority sorts first; List.Sort is unstable, so items with equal priorities have
        // no fixed order.
        return infoA.Priority.CompareTo(infoB.Priority);
    }
}
