/*
 * Lists the shop entries of one ItemBag.ItemType as a flat list of ShopItemRenderer items, sorted
 * by ascending Priority. SetData or Refresh leads to UpdateUI, which rebuilds datas and then
 * destroys and recreates every renderer so each shows current data. Selecting a renderer deselects
 * the others and reports its item id through OnItemSelected. Buying always goes through a
 * two-button confirmation whose text depends on the item's Param1 and the player's decoration, and
 * confirming sends the purchase through BuyAndUse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;
using I2.Loc;

public class ItemsForShopNew : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned once per shop entry by GetGroup.
    /// </summary>
    public ShopItemRenderer ItemPrefab;

    private bool init;

    public UIScrollView scrollView;
    public UIGrid content;
    public Action<long> OnItemSelected;

    private ItemBag.ItemType type;
    private long shopId;

    /// <summary>
    /// Only key 0 is used; Clear empties it, so UpdateUI's guarded build runs on every call.
    /// </summary>
    private Dictionary<int, bool> isInits = new Dictionary<int, bool>();
    /// <summary>
    /// Shop internal ids in display order, one per renderer.
    /// </summary>
    private List<long> datas = new List<long>();
    private List<ShopItemRenderer> groupList = new List<ShopItemRenderer>();

    private GameObjectPool pools = new GameObjectPool();

    private void InitGroup(GameObject go, int realIndex)
    {
        realIndex = Mathf.Abs(realIndex);

        ShopItemRenderer group = go.GetComponent<ShopItemRenderer>();
    }

    //购买商品回调
    private void OnBuyHandler(long shopId)
    {
        string decoration = PlayerData.inst.playerCityData.decoration;
        // Remembered for BuyAndUse, which runs only if the player confirms.
        this.shopId = shopId;
        ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopId);
        if (shopInfo != null)
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
            if (itemInfo != null)
            {
                bool pop = false;
                // Every purchase is confirmed through ShowWarn. The text switches to the
                // appearance warning only when the item has a Param1, the player has a decoration,
                // and the two differ. Example: decoration "x" with Param1 "y" uses the appearance
                // text; an empty decoration keeps the default text.
                string message = "item_confirm_buy_&_use_description";
                if (!string.IsNullOrEmpty(itemInfo.Param1))
                {
                    if (!string.IsNullOrEmpty(decoration) && decoration != itemInfo.Param1)
                    {
                        message = "stronghold_appearance_confirm_description";
                        pop = true;
                    }
                }

                string content = ScriptLocalization.Get(message, true);
                ShowWarn(content);
            }
        }
    }

    private void ShowWarn(string content, string title = "")
    {
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        // An omitted or empty title falls back to the localized warning title.
        if (string.IsNullOrEmpty(title))
            title = ScriptLocalization.Get("id_uppercase_warning", true);
        param.title = title;
        param.content = content;
        param.yes = ScriptLocalization.Get("id_uppercase_confirm", true);
        param.no = ScriptLocalization.Get("id_uppercase_cancel", true);
        param.yesCallback = BuyAndUse;
        param.noCallback = null;
        UI.UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    private void BuyAndUse()
    {
        // Only success shows a toast; a failure shows nothing here.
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
            // The pool clones the item prefab under this object.
            pools.Initialize(ItemPrefab.gameObject, gameObject);
        }
    }

    public void Dispose()
    {
        // Only resets the pool; renderers already in groupList are left in place.
        init = false;
        pools.Clear();
    }

    private void OnSelectedHandler(int index)
    {
        UpdateUI();
    }

    private void Clear()
    {
        // Each renderer is disposed and its GameObject destroyed, so UpdateUI always builds from
        // an empty grid.
        for (int i = 0; i < groupList.Count; i++)
        {
            groupList[i].Dispose();
            NGUITools.Destroy(groupList[i].gameObject);
        }
        groupList.Clear();
        isInits.Clear();
    }

    public void SetData(ItemBag.ItemType type)
    {
        this.type = type;
        Refresh();
    }

    public void Refresh()
    {
        Init();
        // The index argument is ignored.
        OnSelectedHandler(0);
    }
    private void SetView()
    {
        NGUITools.SetActive(scrollView.gameObject, true);
    }

    private void UpdateUI()
    {
        CreateDatas();
        SetView();

        // Renderers are rebuilt on every call so they always show the current data.
        Clear();
        if (!isInits.ContainsKey(0))
        {
            isInits.Add(0, true);

            for (int i = 0; i < datas.Count; i++)
            {
                ShopItemRenderer group = GetGroup();
                // Each renderer gets its buy and select callbacks and its icon data from the
                // matching shop id.
                group.OnCustomBuy = OnBuyHandler;
                group.OnSelectedHandler = OnSelectedHandler;
                group.FeedData(GetIconData(datas[i]));
            }
        }

        content.Reposition();
        scrollView.ResetPosition();
        Utils.ExecuteInSecs(0.01f, () =>
        {
            scrollView.ResetPosition();
        });
    }

    private ShopItemRenderer GetGroup()
    {
        GameObject go = NGUITools.AddChild(content.gameObject, ItemPrefab.gameObject);
        ShopItemRenderer group = go.GetComponent<ShopItemRenderer>();

        groupList.Add(group);

        NGUITools.SetActive(go, true);
        return group;
    }

    /// <summary>
    /// Every other renderer is deselected, then the selected entry's item id is reported. The
    /// lookup by Shop_ID is assumed to succeed.
    /// </summary>
    private void OnSelectedHandler(ShopItemRenderer selected)
    {
        for (int i = 0; i < groupList.Count; i++)
        {
            ShopItemRenderer item = groupList[i];
            if (selected != item)
            {
                item.Selected = false;
            }
        }

        ShopStaticInfo itemInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(selected.Shop_ID);
        if (OnItemSelected != null)
        {
            OnItemSelected(itemInfo.Item_InternalId);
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

    private void CreateDatas()
    {
        datas.Clear();
        // Fetches the current type's sale entries and keeps their ids in ascending Priority order.
        List<ShopStaticInfo> items = ItemBag.Instance.GetCurrentSaleShopItems("shop", type);
        items.Sort(CompareShopItem);
        int index = 0;
        for (int i = 0; i < items.Count; i++)
        {
            datas.Add(items[i].internalId);
        }
    }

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
