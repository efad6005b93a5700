/*
 * Dialog for using or buying resource items, with a tab bar for food, wood, ore and silver and
 * labels showing the city's current resources. Opening subscribes to item events, the tab bar and
 * city resource updates, then fills the resource labels and selects the requested tab. A tab
 * change, or an item being created or removed, rebuilds the list. The rebuild lists the held items
 * of the selected type first, then shop offers for items not already listed, with offers for owned
 * items ahead of the rest, each group sorted by priority, and creates one pooled
 * ShortCutItemRenderer per entry. Closing disposes the rows, clears the pool and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

public class UserOrBuyResourceItemsDlg : Dialog
{
	public class Parameter : Dialog.DialogParameter
	{
		/// <summary>
		/// Index into SHOPITEM_TYPE: 0 food, 1 wood, 2 ore, 3 silver.
		/// </summary>
		public int selectedIndex = 0;
	}

	//1.食物 2.木材 3.水晶 4.银币

	public int SelectedIndex
	{
		get { return bar.SelectedIndex; }
		set { bar.SelectedIndex = value; }
	}

    public UILabel gold;
	public UIButtonBar bar;
	/// <summary>
	/// The order of this array decides which tab shows which resource type.
	/// </summary>
	private ItemBag.ItemType[] SHOPITEM_TYPE = new ItemBag.ItemType[] { ItemBag.ItemType.food, ItemBag.ItemType.wood, ItemBag.ItemType.ore, ItemBag.ItemType.silver};
	private List<ShortCutItemRenderer> lists = new List<ShortCutItemRenderer>();
	public UIScrollView scroll;
    public GameObject itemRoot;
    public UIGrid grid;
    private bool init = false;
    public ShortCutItemRenderer itemPrefab;
    public UILabel food;
    public UILabel food1;

    public UILabel wood;
    public UILabel wood1;
    public UILabel silver;
    public UILabel silver1;
    public UILabel ore;
    public UILabel ore1;

    /// <summary>
    /// Pool of row objects built from itemPrefab under itemRoot; GetItem takes rows from it and
    /// Clear returns them.
    /// </summary>
    GameObjectPool pools = new GameObjectPool();

    List<ShopStaticInfo> datas = new List<ShopStaticInfo>();
    List<long> items = new List<long>();
    public override void OnOpen(UIControler.UIParameter orgParam)
	{
        base.OnOpen(orgParam);
        Init();
        Parameter p = orgParam as Parameter;
        DB.CityData playerCityData = PlayerData.inst.playerCityData;
        // Fills the labels at once instead of waiting for the first resource update.
        OnResourcesUpdated((long)playerCityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD), (long)playerCityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.WOOD), (long)playerCityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.SILVER), (long)playerCityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.ORE), PlayerData.inst.userData.currency.gold);
        // The tab is selected after Init has subscribed to the tab bar.
        SelectedIndex = p.selectedIndex;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        Clear();
        // Rows go back to the pool before the pool itself is cleared.
        pools.Clear();
        RemoveEventHandler();
    }

    private void Init()
    {
        // Guards the one-time pool setup and subscriptions; RemoveEventHandler resets the flag, so
        // reopening sets them up again.
        if (init == false)
        {
            init = true;
            pools.Initialize(itemPrefab.gameObject, itemRoot);
            AddEventHandler();
        }
    }

    //界面被选中改变事件
    private void OnButtonBarSelected(int index)
	{
        UpdateUI();
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataCreated += OnDataChangeHandler;
        DBManager.inst.DB_Item.onDataRemoved += OnDataChangeHandler;
        bar.OnSelectedHandler += OnButtonBarSelected;
        CityManager mgr = CityManager.inst;
        // When the city manager is absent, resource updates are not followed.
        if (mgr != null)
            mgr.onResourcesUpdated += OnResourcesUpdated;
    }

    private void OnResourcesUpdated(long food, long wood, long silver, long ore, long gold)
    {
        
        SetFood(food);
        SetWood(wood);
        SetSilver(silver);
        SetOre(ore);
    }


    private void SetFood(long food)
    {
       
        this.food.text = Utils.FormatShortThousandsLong(food);
        food1.text = Utils.FormatShortThousandsLong(food);
    }

    private void SetWood(long food)
    {
     
        this.wood.text = Utils.FormatShortThousandsLong(food);
        this.wood1.text = Utils.FormatShortThousandsLong(food);
    }
    private void SetSilver(long food)
    {
      
        this.silver.text = Utils.FormatShortThousandsLong(food);
        this.silver1.text = Utils.FormatShortThousandsLong(food);
    }
    private void SetOre(long food)
    {
     
        this.ore.text = Utils.FormatShortThousandsLong(food);
        this.ore1.text = Utils.FormatShortThousandsLong(food);
    }


    /// <summary>
    /// Each row unsubscribes its own data events in Dispose before its object goes back to the
    /// pool.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < lists.Count; i++)
        {
            lists[i].Dispose();
            pools.Release(lists[i].gameObject);
        }
        lists.Clear();
    }

    private void RemoveEventHandler()
    {
        init = false;
        DBManager.inst.DB_Item.onDataCreated -= OnDataChangeHandler;
        DBManager.inst.DB_Item.onDataRemoved -= OnDataChangeHandler;
        bar.OnSelectedHandler -= OnButtonBarSelected;
        CityManager mgr = CityManager.inst;
        if (mgr != null)
            mgr.onResourcesUpdated -= OnResourcesUpdated;
    }

    private void OnDataChangeHandler(long id)
    {
        UpdateUI(); 
    }

    private void UpdateUI()
    {
        gold.text = PlayerData.inst.hostPlayer.Currency.ToString();
        // Rows are rebuilt from scratch on every update: held items first, then shop offers, in
        // the order CreateData leaves them.
        Clear();
        CreateData();
        // The scroll view is hidden while rows are built and the grid is repositioned, then shown
        // again and reset to its start after a short delay.
        this.scroll.gameObject.SetActive(false);
        for (int i = 0; i < items.Count; i++) {
            ShortCutItemRenderer item = GetItem();
            item.SetItemData(items[i]);
        }

        for (int i = 0; i < datas.Count; i++)
        {
            ShortCutItemRenderer item = GetItem();
            item.SetShopItemData(datas[i].internalId);
        }
        
        grid.repositionNow = true;
        grid.Reposition();
       
        Utils.ExecuteInSecs(0.001f, () => {
            scroll.gameObject.SetActive(true);
            scroll.ResetPosition();
        });

    }

    private ShortCutItemRenderer GetItem() { 
        GameObject go = pools.AddChild(grid.gameObject);
        ShortCutItemRenderer item = go.GetComponent<ShortCutItemRenderer>();
        NGUITools.SetActive(go, true);
        lists.Add(item);
        return item;
    }

    /// <summary>
    /// Fills a wrapped row from datas. Negative realIndex values are made positive, and an index
    /// past the end of the list leaves the row unchanged.
    /// </summary>
    private void InitGameObject(GameObject go, int wrapIndex, int realIndex)
	{
		ShortCutItemRenderer item = go.GetComponent<ShortCutItemRenderer>();
		realIndex = Mathf.Abs(realIndex);
		if (realIndex < datas.Count)
		{
			item.SetShopItemData(datas[realIndex].internalId);
		}
	}

	private void CreateData()
	{
        datas.Clear();
        string section = "resources";
        // SelectedIndex must be between 0 and 3 to index SHOPITEM_TYPE.
        ItemBag.ItemType itemType = SHOPITEM_TYPE[this.SelectedIndex];
        List<ShopStaticInfo> shopList = ItemBag.Instance.GetCurrentSaleShopItems("shop", section);
        List<ShopStaticInfo> hasItemsList = new List<ShopStaticInfo>();
        List<ShopStaticInfo> noItemsList = new List<ShopStaticInfo>();

        List<ItemStaticInfo> HasList = new List<ItemStaticInfo>();
        // Every item in the player's data whose static type matches the tab is listed, sorted by
        // priority.
        foreach (var item in DBManager.inst.DB_Item.Datas.Values) 
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item.internalId);
            if (info != null && info.Type == itemType)
            {
                HasList.Add(info);
            }
        }

        HasList.Sort(CompareItem);
        items.Clear();
        for (int i = 0; i < HasList.Count; i++) { 
            items.Add(HasList[i].internalId);
        }

        foreach (var item in shopList)
        {
            if (item != null)
            {
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item.Item_InternalId);
                // A shop offer is skipped when its item is already listed as held.
                if (items.IndexOf(info.internalId) > -1)
                {
                    continue;
                }
                if (info.Type == itemType)
                {
                    // Example: an offer with a count of 2 goes to hasItemsList and one with a
                    // count of 0 goes to noItemsList; each list is sorted by priority and appended
                    // to datas in that order.
                    long count = ItemBag.Instance.GetItemCount(info.internalId);
                    if (count > 0)
                    {
                        hasItemsList.Add(item);
                    }
                    else
                    {
                        noItemsList.Add(item);
                    }
                }
            }
        }
        hasItemsList.Sort(CompareShopItem);
        noItemsList.Sort(CompareShopItem);

        for (int i = 0; i < hasItemsList.Count; i++)
        {
            datas.Add(hasItemsList[i]);
        }
        for (int i = 0; i < noItemsList.Count; i++)
        {
            datas.Add(noItemsList[i]);
        }
    }

	public void OnAddGoldHandler()
	{
        OperationTrace.TraceClickGetMoreButton(this.name);
        Utils.ShowIAPStore(null);
	}

    /// <summary>
    /// Sorts ascending by Priority. List.Sort is unstable, so items with equal priority may come
    /// out in any order.
    /// </summary>
    private int CompareItem(ItemStaticInfo a, ItemStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    private int CompareShopItem(ShopStaticInfo a, ShopStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }
}
