/*
 * Lists the shop entries that pass a filter given to UpdateData, one pooled ShopItemUI row per
 * entry, and shows the player's gold. OnOpen initializes the pool, subscribes to item and user
 * data events and fills the gold label. UpdateData rebuilds the rows, OnHide returns them to the
 * pool and OnClose unsubscribes. Rows are indexed by item internal id so an item change refreshes
 * only the rows that sell that item, and clicking a row opens the buy-and-use popup for its shop
 * entry.
 */
using DB;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class GetMoreDialog : UI.Dialog
{
    /// <summary>
    /// Filter that decides whether a shop entry gets a row; extra is passed through unchanged from
    /// UpdateData.
    /// </summary>
    protected delegate bool CompareMethod(ShopStaticInfo shopInfo, object extra);

    [SerializeField]
    private UILabel m_Gold;
    [SerializeField]
    private UIScrollView m_ScrollView;
    [SerializeField]
    private UIGrid m_Grid;
    [SerializeField]
    private GameObject m_ItemRoot;
    [SerializeField]
    private GameObject m_Renderer;

    private GameObjectPool m_ItemPool = new GameObjectPool();

    /// <summary>
    /// Maps an item internal id to every row showing it; a list is needed because several shop
    /// entries can sell the same item. ClearData empties it and OnItemDataUpdated reads it.
    /// </summary>
    private Dictionary<long, List<ShopItemUI>> m_ItemDict = new Dictionary<long, List<ShopItemUI>>();

    /// <summary>
    /// When this returns true, each row's SwitchLocation flag follows the owned count; when false,
    /// every row gets true.
    /// </summary>
    public virtual bool CanBuyAndUse()
    {
        return true;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
    }

    public void OnAddGoldClicked()
    {
        Utils.PopUpCommingSoon();
    }

    public void OnCloseClicked()
    {
        UIManager.inst.BackToPreDlg(null, null);
    }

    protected void UpdateData(CompareMethod compare, object extra)
    {
        // Returns the previous rows to the pool first, so calling UpdateData again never leaves
        // duplicate rows.
        ClearData();
        CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
        List<ShopStaticInfo> items = ItemBag.Instance.GetCurrentSaleShopItems("shop", string.Empty);
        foreach (var item in items)
        {
            if (compare(item, extra))
            {
                GameObject child = m_ItemPool.AddChild(m_Grid.gameObject);
                child.SetActive(true);
                ShopItemUI shopItemUI = child.GetComponent<ShopItemUI>();
                shopItemUI.SetShopStaticInfo(item);
                if (CanBuyAndUse())
                {
                    long count = ItemBag.Instance.GetItemCount(item.Item_InternalId);
                    // Example: owning 3 of the item passes false; owning none passes true.
                    shopItemUI.SwitchLocation(count == 0);
                }
                else
                {
                    shopItemUI.SwitchLocation(true);
                }

                shopItemUI.onItemClicked = OnItemClicked;

                List<ShopItemUI> itemUIList = null;
                // TryGetValue leaves itemUIList null only when the id has no list yet, so exactly
                // one of the two branches adds the row. Two entries selling item 5 end up in one
                // list of two rows.
                if (m_ItemDict.TryGetValue(item.Item_InternalId, out itemUIList))
                {
                    itemUIList.Add(shopItemUI);
                }

                if (itemUIList == null)
                {
                    itemUIList = new List<ShopItemUI>();
                    m_ItemDict.Add(item.Item_InternalId, itemUIList);
                    itemUIList.Add(shopItemUI);
                }
            }
        }

        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
        // Turning the scroll view off and on after the reset leaves it active whatever its earlier
        // state, and makes Unity run its components' disable and enable callbacks again.
        m_ScrollView.gameObject.SetActive(false);
        m_ScrollView.gameObject.SetActive(true);
    }

    private void ClearData()
    {
        foreach (var itemUIList in m_ItemDict.Values)
        {
            foreach (var shopItemUI in itemUIList)
            {
                shopItemUI.gameObject.SetActive(false);
                shopItemUI.Clear();
                m_ItemPool.Release(shopItemUI.gameObject);
            }
        }

        m_ItemDict.Clear();
    }

    /// <summary>
    /// Subscribed to both item change and item removal. Ids with no rows are ignored. Otherwise
    /// each matching row reloads its shop entry from config and recomputes its SwitchLocation flag.
    /// </summary>
    private void OnItemDataUpdated(long itemId)
    {
        List<ShopItemUI> shopItemUIList = null;
        m_ItemDict.TryGetValue(itemId, out shopItemUIList);
        if (shopItemUIList != null)
        {
            foreach (var shopItemUI in shopItemUIList)
            {
                // Looks the entry up again by its ID field rather than by the item id.
                ShopStaticInfo shopStaticInfo = ConfigManager.inst.DB_Shop.GetShopData(shopItemUI.ShopStaticInfo.ID);
                shopItemUI.SetShopStaticInfo(shopStaticInfo);
                if (CanBuyAndUse())
                {
                    long count = ItemBag.Instance.GetItemCount(shopStaticInfo.Item_InternalId);
                    shopItemUI.SwitchLocation(count == 0);
                }
                else
                {
                    shopItemUI.SwitchLocation(true);
                }
            }
        }
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Rows go back to the pool here, but the data handlers stay subscribed until OnClose.
        ClearData();
    }

    private void OnItemClicked(ShopItemUI shopItemUI)
    {
        StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer param = new StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer();
        param.shopStaticInfo = shopItemUI.ShopStaticInfo;
        UIManager.inst.OpenPopup("BuyAndUsePopup", param);
    }

    private void OnUserDataUpdate(long uid)
    {
        // Updates from other users are ignored; only the player's own gold is shown, with
        // thousands separators.
        if (uid == PlayerData.inst.uid)
        {
            UserData userData = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
            m_Gold.text = Utils.FormatThousands(userData.currency.gold.ToString());
        }
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // Must run before UpdateData, which takes its rows from this pool.
        m_ItemPool.Initialize(m_Renderer, m_ItemRoot);
        DBManager.inst.DB_Item.onDataChanged += OnItemDataUpdated;
        DBManager.inst.DB_Item.onDataRemoved += OnItemDataUpdated;
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
        // Called directly so the gold label is filled at once, without waiting for a user data
        // event.
        OnUserDataUpdate(PlayerData.inst.uid);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Removes exactly the three handlers added in OnOpen.
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataUpdated;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataUpdated;
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
    }
}
