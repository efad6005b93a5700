/*
 * Lists the shop entries of one ItemBag.ItemType, sorted by ascending Priority, in rows of two.
 * SetData or Refresh leads to UpdateUI, where CreateDatas splits the entries' shop internal ids
 * into datas by row index. One ShopItemGroupRenderer per row is then filled, reusing rows in
 * groupList, creating missing ones with GetGroup and hiding the surplus. Viewing an entry shows
 * shopItemDetail, reports its item id through OnItemSelected and clears highlights in other rows.
 * Buying goes through OnBuyHandler, which may ask for confirmation before BuyAndUse sends the
 * purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;
using I2.Loc;

public class ItemsForShop : MonoBehaviour
{
    /// <summary>
    /// Makes Init run its setup once; Dispose clears it so the next Init sets up again.
    /// </summary>
    private bool init;

    public IconGroup group;
    public UIScrollView scrollView;
    public UIGrid content;
    public ShopItemGroupRenderer groupPrefab;
    /// <summary>
    /// Receives the item internal id of the viewed entry, not its shop id.
    /// </summary>
    public Action<long> OnItemSelected;

    public Icon shopItemDetail;

    private ItemBag.ItemType type;
    /// <summary>
    /// Shop entry awaiting purchase; OnBuyHandler stores it and BuyAndUse reads it, possibly later
    /// from the confirmation box.
    /// </summary>
    private long shopId;

    private int itemId;

    /// <summary>
    /// Keyed by 0 only; set on the first refresh. Later refreshes refill existing rows, create any
    /// missing ones and hide surplus ones.
    /// </summary>
    private Dictionary<int, bool> isInits = new Dictionary<int, bool>();
    /// <summary>
    /// Row index to up to two shop internal ids, rebuilt by CreateDatas with contiguous keys from
    /// 0.
    /// </summary>
    private Dictionary<int, List<long>> datas = new Dictionary<int, List<long>>();
    /// <summary>
    /// Row renderers in creation order; row i shows datas[i].
    /// </summary>
    private List<ShopItemGroupRenderer> groupList = new List<ShopItemGroupRenderer>();

    private GameObjectPool pools = new GameObjectPool();

    private void InitGroup(GameObject go, int realIndex)
    {
        // A negative index is folded to its absolute value before the lookup.
        realIndex = Mathf.Abs(realIndex);

        ShopItemGroupRenderer group = go.GetComponent<ShopItemGroupRenderer>();
        group.OnCustomBuy = OnBuyHandler;

        // A row that is still selected loses its highlight and the detail panel hides, because the
        // row's contents are about to be replaced.
        if (group.Selected)
        {
            group.HideHightLight();
            NGUITools.SetActive(shopItemDetail.gameObject, false);
        }

        // A row index with no data keeps whatever the row showed before.
        if (datas.ContainsKey(realIndex))
        {
            List<long> sources = datas[realIndex];
            group.SetData(sources.ToArray());
        }
    }

    /// <summary>
    /// If the item has no Param1, it is bought at once. If it has one and the player has no
    /// decoration, the appearance1 warning is shown. If the decoration differs from Param1, the
    /// appearance warning is shown. If they are equal, it is bought at once. Example: decoration
    /// "a" with Param1 "b" opens the warning.
    /// </summary>
    private void OnBuyHandler(long shopId)
    {
        string decoration = PlayerData.inst.playerCityData.decoration;
        // Stored before the lookups, so it changes even when the entry is not found and nothing
        // else happens.
        this.shopId = shopId;
        ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopId);
        if (shopInfo != null)
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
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
                    ShowWarn(content);
                }
                else
                {
                    BuyAndUse();
                }
            }
        }
    }

    private void ShowWarn(string content)
    {
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = ScriptLocalization.Get("id_uppercase_warning", true);
        param.content = content;
        param.yes = ScriptLocalization.Get("id_uppercase_confirm", true);
        param.no = ScriptLocalization.Get("id_uppercase_cancel", true);
        // Confirming runs BuyAndUse, which reads shopId at that moment.
        param.yesCallback = BuyAndUse;
        param.noCallback = null;
        UI.UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    private void BuyAndUse()
    {
        // Only success shows a toast; a failed purchase shows nothing here.
        ItemBag.Instance.BuyAndUseShopItem(shopId, (ret, data) =>
        {
            if (ret)
            {
                string str = ScriptLocalization.Get("toast_stronghold_appearance_buy_success", true);
                UI.UIManager.inst.toast.Show(str, null, 3f, false);
            }
        });
    }

    void Start()
    {
        Init();
    }

    private void Init()
    {
        if (!init)
        {
            init = true;
            // The pool clones the row prefab under this object.
            pools.Initialize(groupPrefab.gameObject, gameObject);
        }
    }

    /// <summary>
    /// Resetting init lets a later Refresh initialize the pool again.
    /// </summary>
    public void Dispose()
    {
        group.Dispose();
        shopItemDetail.Dispose();
        init = false;
        pools.Clear();
    }

    private void OnSelectedHandler(int index)
    {
        UpdateUI();
    }

    private void Clear()
    {
        // Disposes the renderers and forgets them; their GameObjects are not destroyed here.
        for (int i = 0; i < groupList.Count; i++)
        {
            groupList[i].Dispose();
        }
        groupList.Clear();
    }

    public void SetData(ItemBag.ItemType type)
    {
        this.type = type;
        Refresh();
    }

    public void Refresh()
    {
        // Init runs first so the pool exists even if Start has not run yet; the index argument is
        // ignored.
        Init();
        OnSelectedHandler(0);
    }
    private void SetView()
    {
        NGUITools.SetActive(scrollView.gameObject, true);
    }

    private void UpdateUI()
    {
        NGUITools.SetActive(shopItemDetail.gameObject, false);
        CreateDatas();
        SetView();

        // Existing rows are reused and refilled; missing rows are created and surplus rows hidden.
        if (!isInits.ContainsKey(0))
        {
            isInits.Add(0, true);
        }

        // Example: 5 entries give 3 rows. If groupList holds 4, rows 0 to 2 are refilled and row 3
        // is hidden by the next loop. With 4 entries and 2 rows, two more are created.
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas.ContainsKey(i))
            {
                ShopItemGroupRenderer group = i < groupList.Count ? groupList[i] : GetGroup();
                NGUITools.SetActive(group.gameObject, true);
                InitGroup(group.gameObject, i);
            }
        }
        for (int i = datas.Count; i < groupList.Count; i++)
        {
            NGUITools.SetActive(groupList[i].gameObject, false);
        }
        
        content.Reposition();
        scrollView.ResetPosition();
        // The reset runs again 0.01 s later, against whatever bounds are in place by then.
        Utils.ExecuteInSecs(0.01f, ()=> 
        {
            scrollView.ResetPosition();
        });
    }

    private ShopItemGroupRenderer GetGroup()
    {
        GameObject go = NGUITools.AddChild(content.gameObject, groupPrefab.gameObject);
        ShopItemGroupRenderer group = go.GetComponent<ShopItemGroupRenderer>();
        // Only the view handler is wired here; OnCustomBuy is set by InitGroup on every fill.
        group.OnSelectedHandler = OnViewShopItemDetail;

        groupList.Add(group);

        NGUITools.SetActive(go, true);
        return group;
    }

    /// <summary>
    /// Deselects every icon in group.TotalIcons except the chosen one; the icons are cast to
    /// ShopItemRenderer.
    /// </summary>
    private void OnSelectedHandler(ShopItemRenderer selected)
    {
        for (int i = 0; i < group.TotalIcons.Count; i++)
        {
            ShopItemRenderer item = group.TotalIcons[i] as ShopItemRenderer;
            if (selected != item)
            {
                item.Selected = false;
            }
        }
    }

    /// <summary>
    /// Fires OnItemSelected only when the shop entry exists. The detail panel gets the entry's data
    /// even when view is false, and rows that do not contain this shop id lose their highlight.
    /// </summary>
    private void OnViewShopItemDetail(bool view, long shopId)
    {
        if (OnItemSelected != null)
        {
            ShopStaticInfo itemInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopId);
            if (itemInfo != null)
            {
                OnItemSelected(itemInfo.Item_InternalId);
            }
        }

        NGUITools.SetActive(shopItemDetail.gameObject, view);
        shopItemDetail.FeedData(GetIconData(shopId));

        for (int i = 0; i < groupList.Count; i++)
        {
            if (!groupList[i].Contains(shopId))
            {
                groupList[i].HideHightLight();
            }
        }
    }

    /// <summary>
    /// Assumes both config lookups succeed; contents holds the localized name followed by the
    /// description.
    /// </summary>
    private IconData GetIconData(long shopId)
    {
        ShopStaticInfo shopItemInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopId);
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(shopItemInfo.Item_InternalId);

        IconData iconData = new IconData();
        iconData.image = itemInfo.ImagePath;
        iconData.Data = shopId;
        iconData.contents = new string[2];
        iconData.contents[0] = itemInfo.LocName;
        iconData.contents[1] = itemInfo.LocDescription;
        return iconData;
    }

    /// <summary>
    /// Entries are paired in sorted order. Example: five entries a to e give rows 0:[a,b], 1:[c,d]
    /// and, because the count is odd, 2:[e]. The inner list is replaced whenever it reaches two, so
    /// the size check always passes.
    /// </summary>
    private void CreateDatas()
    {
        datas.Clear();
        List<ShopStaticInfo> items = ItemBag.Instance.GetCurrentSaleShopItems("shop", type);
        items.Sort(CompareShopItem);
        List<long> rowShopIds = new List<long>();
        int index = 0;
        for (int i = 0; i < items.Count; i++)
        {
            if (rowShopIds.Count < 2)
            {
                rowShopIds.Add(items[i].internalId);
                if (rowShopIds.Count == 2)
                {
                    datas.Add(index, rowShopIds);
                    index++;
                    rowShopIds = new List<long>();
                }
            }
        }
        if (items.Count % 2 > 0)
        {
            datas.Add(index, rowShopIds);
        }
    }

    /// <summary>
    /// Builds one IconData per entry of the current type, in the same Priority order as
    /// CreateDatas.
    /// </summary>
    private List<IconData> GetIconDatas()
    {
        List<ShopStaticInfo> items = ItemBag.Instance.GetCurrentSaleShopItems("shop", type);
        items.Sort(CompareShopItem);
        List<IconData> iconDatas = new List<IconData>();
        for (int i = 0; i < items.Count; i++)
        {
            iconDatas.Add(GetIconData(items[i].internalId));
        }
        return iconDatas;
    }

    /// <summary>
    /// Ascending Priority; List.Sort is not stable, so entries with equal Priority may come in any
    /// order.
    /// </summary>
    private int CompareShopItem(ShopStaticInfo a, ShopStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }
}
