/*
 * Shows items on sale in category tabs, and each tab has its own scroll view and UIWrapContent.
 * CreateDatas splits the sorted items of the selected tab into rows of two shop internal ids keyed
 * by row number. The wrap content recycles a few group renderers, and InitGroup fills each
 * recycled group from datas. Selecting an item swaps the hint label for a detail icon and removes
 * highlights from the other groups.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;
using System;
using System.Linq;

public class ShopDlg : MonoBehaviour
{
    public UIButtonBar buttonBar;

    /// <summary>
    /// Tab 0 is "all" and is queried with an empty category string.
    /// </summary>
    private string[] SHOPITEM_CATEGORIES = new string[] { "all", "general", "resources", "speed up", "combat", "chest" };
    /// <summary>
    /// Records tabs whose wrap content has already been set up, so InitGroup is subscribed once per
    /// tab.
    /// </summary>
    private Dictionary<int, bool> isInits = new Dictionary<int, bool>();
    /// <summary>
    /// Row number to up to two shop internal ids for the current tab, rebuilt on every UpdateUI.
    /// </summary>
    private Dictionary<int, List<long>> datas = new Dictionary<int, List<long>>();
    private List<ShopItemGroupRenderer> groupList = new List<ShopItemGroupRenderer>();
    GameObjectPool pools = new GameObjectPool();

    /// <summary>
    /// realIndex arrives negative because minIndex is negative, so -3 maps to row 3. A recycled
    /// group that was highlighted clears its highlight and hides the detail; a row missing from
    /// datas hides all of the group's renderers.
    /// </summary>
    void InitGroup(GameObject go, int index, int realIndex)
    {
        realIndex = Mathf.Abs(realIndex);
        ShopItemGroupRenderer group = go.GetComponent<ShopItemGroupRenderer>();

        if (group.Selected)
        {
            group.HideHightLight();
            NGUITools.SetActive(shopItemDetail.gameObject, false);
            NGUITools.SetActive(normalTip.gameObject, true);
        }

        if (datas.ContainsKey(realIndex))
        {
            List<long> datas = this.datas[realIndex];
            group.SetData(datas.ToArray());
        }
        else
        {
            group.SetData();
        }
    }

    /// <summary>
    /// Both properties index by the button bar selection, so they need a valid tab index.
    /// </summary>
    UIScrollView ScrollView => scrollViews[buttonBar.SelectedIndex];

    UIWrapContent Content => contents[buttonBar.SelectedIndex];

    public IconGroup group;
    public UIScrollView[] scrollViews;
    public UIWrapContent[] contents;
    public ShopItemGroupRenderer groupPrefab;
    public Icon shopItemDetail;
    public UILabel normalTip;


    int SelectedIndex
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

    /// <summary>
    /// Reset by Dispose, so the next Refresh or Start sets up the handler and pool again.
    /// </summary>
    bool init = false;

    void Start()
    {
        Init();
    }

    void Init()
    {
        if (!init)
        {
            init = true;
            buttonBar.OnSelectedHandler = OnSelectedHandler;
            pools.Initialize(groupPrefab.gameObject, gameObject);

        }
    }

    public void Dispose()
    {
        group.Dispose();
        shopItemDetail.Dispose();
        init = false;
        pools.Clear();
    }

    void OnSelectedHandler(int index)
    {
        UpdateUI();
    }

    void Clear()
    {
        for (int i = 0; i < groupList.Count; i++)
        {
            groupList[i].Dispose();
        }
        groupList.Clear();
    }

    /// <summary>
    /// Only assigns tab 0 when nothing is selected.
    /// </summary>
    public void Refresh()
    {
        Init();

        if (SelectedIndex == -1)
        {
            SelectedIndex = 0;
        }
    }

    void SetView()
    {
        for (int i = 0; i < scrollViews.Length; i++)
        {
            NGUITools.SetActive(scrollViews[i].gameObject, false);
        }
        NGUITools.SetActive(ScrollView.gameObject, true);
    }

    /// <summary>
    /// minIndex spans the rows from the top: 5 rows give -4 to 0, and 0 or 1 row gives -1 to 0.
    /// </summary>
    void UpdateUI()
    {
        NGUITools.SetActive(shopItemDetail.gameObject, false);

        NGUITools.SetActive(normalTip.gameObject, true);

        CreateDatas();
        SetView();

        if (datas.Count > 1)
        {
            Content.minIndex = -(datas.Count - 1);
            Content.maxIndex = 0;
        }
        else
        {
            Content.minIndex = -1;
            Content.maxIndex = 0;
        }

        // On a tab's first visit, groups are created, InitGroup is subscribed, the wrap content is
        // enabled and the scroll is reset again after a short delay; later visits only re-sort and
        // re-wrap.
        if (!isInits.ContainsKey(buttonBar.SelectedIndex))
        {
            isInits.Add(buttonBar.SelectedIndex, true);

            // Icon group

            for (int i = 0; i < datas.Count; i++)
            {
                if (datas.ContainsKey(i))
                {
                    ShopItemGroupRenderer group = GetGroup();
                    InitGroup(group.gameObject, 0, i);
                }
                // Stops after i reaches 4, so at most five groups are created.
                if (i == 4)
                {
                    break;
                }
            }

            Content.onInitializeItem += InitGroup;
            Content.enabled = true;

            Content.SortBasedOnScrollMovement();
            Content.WrapContent();

            Utils.ExecuteInSecs(0.001f, () =>
            {
                ScrollView.ResetPosition();
            });
        }
        else
        {
            Content.SortBasedOnScrollMovement();
            Content.WrapContent();
        }

        ScrollView.ResetPosition();
    }

    /// <summary>
    /// Groups are added under the current tab's content and tracked in groupList for Clear and
    /// highlight resets.
    /// </summary>
    ShopItemGroupRenderer GetGroup()
    {
        GameObject go = NGUITools.AddChild(Content.gameObject, groupPrefab.gameObject);
        ShopItemGroupRenderer group = go.GetComponent<ShopItemGroupRenderer>();
        group.OnSelectedHandler = OnViewShopItemDetail;
        groupList.Add(group);
        NGUITools.SetActive(go, true);
        return group;
    }

    /// <summary>
    /// Deselects every icon in the icon group except the selected one; an icon that is not a
    /// ShopItemRenderer causes an exception when deselected.
    /// </summary>
    void OnSelectedHandler(ShopItemRenderer selected)
    {
        for (int i = 0; i < group.TotalIcons.Count; i++)
        {
            ShopItemRenderer r = group.TotalIcons[i] as ShopItemRenderer;

            if (selected != r)
            {
                r.Selected = false;
            }
        }
    }

    /// <summary>
    /// The detail is fed even when view is false; groups that do not hold shopId lose their
    /// highlight, so only the chosen item stays marked.
    /// </summary>
    void OnViewShopItemDetail(bool view, long shopId)
    {
        NGUITools.SetActive(shopItemDetail.gameObject, view);
        NGUITools.SetActive(normalTip.gameObject, !view);

        shopItemDetail.FeedData(GetIconData(shopId));

        for (int i = 0; i < groupList.Count; i++)
        {
            if (!groupList[i].Contains(shopId))
            {
                groupList[i].HideHightLight();
            }
        }
    }

    void OnIconClick(Icon icon)
    {
        // Data holds a boxed long item internal id from GetIconData; another boxed type would make
        // the cast throw.
        IconData iconData = icon.data as IconData;
        if (iconData != null && iconData.Data != null)
        {
            long id = (long)iconData.Data;
            Utils.ShowItemTip(id, icon.mBorder);
        }
    }
    void OnIconPress(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null && iconData.Data != null)
        {
            long id = (long)iconData.Data;
            Utils.DelayShowTip(id, icon.mBorder);
        }
    }

    void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    /// <summary>
    /// Stores the item internal id in Data, where ShopItemGroupRenderer stores the shop id.
    /// </summary>
    IconData GetIconData(long shopId)
    {
        ShopStaticInfo data = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopId);
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(data.Item_InternalId);

        IconData iconData = new IconData();
        iconData.image = info.ImagePath;
        iconData.Data = data.Item_InternalId;
        iconData.contents = new string[2];
        iconData.contents[0] = info.LocName;
        iconData.contents[1] = info.LocDescription;

        return iconData;
    }

    /// <summary>
    /// Five sorted items a to e give rows 0:[a,b] and 1:[c,d], then the odd remainder adds row
    /// 2:[e]; an empty sale list leaves datas empty.
    /// </summary>
    void CreateDatas()
    {
        datas.Clear();
        string selectedCategory = SHOPITEM_CATEGORIES[SelectedIndex];

        if (SelectedIndex == 0)
        {
            selectedCategory = string.Empty;
        }

        List<ShopStaticInfo> shopItems = ItemBag.Instance.GetCurrentSaleShopItems("shop", selectedCategory);
        shopItems.Sort(this.CompareShopItem);
        List<long> ids = new List<long>();
        int index = 0;

        for (int i = 0; i < shopItems.Count; i++)
        {
            if (ids.Count < 2)
            {
                ids.Add(shopItems[i].internalId);

                if (ids.Count == 2)
                {
                    datas.Add(index, ids);
                    index++;
                    ids = new List<long>();
                }
            }
        }

        if (shopItems.Count % 2 > 0)
        {
            datas.Add(index, ids);
        }
    }

    /// <summary>
    /// Flat, priority-sorted icon data for the selected tab, built like CreateDatas but without
    /// pairing.
    /// </summary>
    List<IconData> GetIconDatas()
    {
        string selectedCategory = SHOPITEM_CATEGORIES[SelectedIndex];

        if (SelectedIndex == 0)
        {
            selectedCategory = string.Empty;
        }

        List<ShopStaticInfo> shopItems = ItemBag.Instance.GetCurrentSaleShopItems("shop", selectedCategory);
        shopItems.Sort(this.CompareShopItem);
        List<IconData> datas = new List<IconData>();
        for (int i = 0; i < shopItems.Count; i++)
        {
            datas.Add(GetIconData(shopItems[i].internalId));
        }

        return datas;
    }


    /// <summary>
    /// Ascending Priority, so lower values appear first.
    /// </summary>
    private int CompareShopItem(ShopStaticInfo a, ShopStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }
}
