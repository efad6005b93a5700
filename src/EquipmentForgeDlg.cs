/*
 * Shows the forge list of equipment scrolls for either the hero or the dragon knight bag, split
 * into tabs. OnShow copies the dialog parameter into fields. Init then selects a tab, builds and
 * sorts that tab's scroll list, hands it to the content panel and subscribes to item, user, and
 * hero or dragon knight data events. Each of those events rebuilds the list for the current tab
 * and re-initialises the content with no preselected scroll. OnHide stores the content's selection
 * and unsubscribes, so a later show without a parameter returns to the last tab and selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DB;
using UI;



public class EquipmentForgeDlg : Dialog
{
	/// <summary>
	/// Values read by OnShow. index picks the opening tab, and -1 falls back to tab 0.
	/// </summary>
	public class Parameter : DialogParameter
	{
		public long currentSelectInfoID;
		public BagType bagType;
		//默认打开的页页.
		public int index = -1;
	}

	public EquipmentForgeTabBar tabBar;
	public EquipmentForgeContent content;
	public GameObject empty;

    /// <summary>
    /// Scroll list for the selected tab. Each rebuild replaces it with a new list rather than
    /// editing it.
    /// </summary>
    private List<ConfigEquipmentScrollInfo> currentList;

    private enum SORT_TYPE
    {
        TYPE0,
        TYPE1,
    }

    /// <summary>
    /// Scroll to preselect, where 0 means none. OnHide refreshes it from the content panel.
    /// </summary>
    private long currentSelectInfoID = 0;
	private BagType bagType;
	//默认打开的页页.
	private int index = -1;
    /// <summary>
    /// Must run after OnShow has set bagType, because both the list and the choice of event source
    /// depend on it.
    /// </summary>
    private void Init()
    {
		if(index != -1){
			tabBar.SelectedIndex = index;
		}else{
        	tabBar.SelectedIndex = 0;
		}
        // The dialog's tab handler is only attached afterwards in AddEventHandler, so the first
        // list is built by this direct call.
        HandleTabSelected(tabBar.SelectedIndex);  
        AddEventHandler();
    }

    public void Dispose()
    {
        RemoveEventHandler();
		content.Dispose();
    }

    /// <summary>
    /// Tab 0 lists the scrolls the player holds: each consumable scroll item in the bag is mapped
    /// to its scroll config. Other tabs list every configured scroll for the equipment type that
    /// HeroItemUtils maps the tab index to. The index is stored at the end so a show without a
    /// parameter restores this tab.
    /// </summary>
    private void HandleTabSelected(int index)
    {
        if (tabBar.SelectedIndex == 0)
        {
            List<ConsumableItemData> itemList = ItemBag.Instance.GetConsumableScrollItems(bagType);
            currentList = new List<ConfigEquipmentScrollInfo>();
            for (int i = 0; i < itemList.Count; i++)
            {
                ConfigEquipmentScrollInfo info = ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByItemID(itemList[i].internalId);
                currentList.Add(info);
            }
            Sort(currentList);
        }
        else
        {
            currentList = ConfigManager.inst.GetEquipmentScroll(bagType).GetScrollListByEquipmentType((HeroItemUtils.GetItemTypeByIndex(tabBar.SelectedIndex,bagType)), bagType);
            Sort(currentList);
        }
		// The empty placeholder is toggled only here, not in the data-change handlers.
		empty.SetActive(currentList.Count == 0);

        // The third argument is true only when no scroll was preselected.
        content.Init(bagType, currentList, currentSelectInfoID == 0, currentSelectInfoID);
		this.index = index;
    }

    

    /// <summary>
    /// Each subscription is removed before it is added, so a repeated call cannot register a
    /// handler twice. Only one of the hero and dragon knight sources is watched, and bagType
    /// chooses which.
    /// </summary>
    private void AddEventHandler()
    {
        tabBar.OnSelectedHandler = HandleTabSelected;
        DBManager.inst.DB_Item.onDataChanged -= OnConsumableCountChanged;
        DBManager.inst.DB_Item.onDataChanged += OnConsumableCountChanged;
		DBManager.inst.DB_Item.onDataRemoved -= OnConsumableCountChanged;
		DBManager.inst.DB_Item.onDataRemoved += OnConsumableCountChanged;
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
        if (bagType == BagType.Hero)
        {
            DBManager.inst.DB_hero.onDataChanged -= OnHeroDataChanged;
            DBManager.inst.DB_hero.onDataChanged += OnHeroDataChanged;
        }
        else
        {
            DBManager.inst.DB_DragonKnight.onDataChanged -= OnDragonKinightDataChanged;
            DBManager.inst.DB_DragonKnight.onDataChanged += OnDragonKinightDataChanged;
        }
    }

    /// <summary>
    /// Relies on bagType being unchanged since AddEventHandler, so that the same hero or dragon
    /// knight handler is removed.
    /// </summary>
    private void RemoveEventHandler()
    {
        tabBar.OnSelectedHandler = null;
        DBManager.inst.DB_Item.onDataChanged -= OnConsumableCountChanged;
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
		DBManager.inst.DB_Item.onDataRemoved -= OnConsumableCountChanged;

        if (bagType == BagType.Hero)
            DBManager.inst.DB_hero.onDataChanged -= OnHeroDataChanged;
        else
            DBManager.inst.DB_DragonKnight.onDataChanged -= OnDragonKinightDataChanged;
    }

    private void OnHeroDataChanged(long uid)
    {
        OnUserDataChanged(uid);
    }

    private void OnDragonKinightDataChanged(DragonKnightData dragonKnightData)
    {
        OnUserDataChanged(dragonKnightData.UserId);
    }

	/// <summary>
	/// Ignores changes for other users. For the local player it rebuilds and sorts the current
	/// tab's list and re-initialises the content with no preselected scroll.
	/// </summary>
	private void OnUserDataChanged(long uid)
	{
		if (uid != PlayerData.inst.uid)
		{
			return;
		}

        if (tabBar.SelectedIndex == 0)
        {
            List<ConsumableItemData> itemList = ItemBag.Instance.GetConsumableScrollItems(bagType);
            currentList = new List<ConfigEquipmentScrollInfo>();
            for (int i = 0; i < itemList.Count; i++)
            {
                ConfigEquipmentScrollInfo info = ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByItemID(itemList[i].internalId);
                currentList.Add(info);
            }
        }
        else
        {
            currentList = ConfigManager.inst.GetEquipmentScroll(bagType).GetScrollListByEquipmentType(HeroItemUtils.GetItemTypeByIndex(tabBar.SelectedIndex,bagType), bagType);
        }
        Sort(currentList);  //添加排序

        content.Init(bagType, currentList, false, 0);
	}

	/// <summary>
	/// Runs on every item change or removal, whatever the item id. It rebuilds the current tab's
	/// list and resets the content selection.
	/// </summary>
	private void OnConsumableCountChanged(long itemId)
	{
        if (tabBar.SelectedIndex == 0)
        {

            List<ConsumableItemData> itemList = ItemBag.Instance.GetConsumableScrollItems(bagType);
            currentList = new List<ConfigEquipmentScrollInfo>();
            for (int i = 0; i < itemList.Count; i++)
            {
                ConfigEquipmentScrollInfo info = ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByItemID(itemList[i].internalId);
                currentList.Add(info);
            }
            Sort(currentList);
        }
        else
        {
            currentList = ConfigManager.inst.GetEquipmentScroll(bagType).GetScrollListByEquipmentType((HeroItemUtils.GetItemTypeByIndex(tabBar.SelectedIndex,bagType)), bagType);
        }
		content.Init(bagType, currentList, false, 0);
	}

    /// <summary>
    /// Orders scrolls by their equipment's main config: type ascending, then quality descending,
    /// then minimum hero level descending, then tendency ascending. For example, two scrolls of the
    /// same type with qualities 3 and 5 put the quality 5 scroll first.
    /// </summary>
    private void Sort(List<ConfigEquipmentScrollInfo> list)
    {
        list.Sort((ConfigEquipmentScrollInfo x, ConfigEquipmentScrollInfo y) =>
        {
            ConfigEquipmentMainInfo xInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(x.equipmenID);
            ConfigEquipmentMainInfo yInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(y.equipmenID);
            if (xInfo.type == yInfo.type)
            {
                if (xInfo.quality == yInfo.quality)
                {
                    if (xInfo.heroLevelMin == yInfo.heroLevelMin)
                        return xInfo.tendency.CompareTo(yInfo.tendency) ;
                    else
                        return yInfo.heroLevelMin.CompareTo(xInfo.heroLevelMin);
                }
                else
                {
                    return yInfo.quality.CompareTo(xInfo.quality);
                }
            }
            else
                return xInfo.type.CompareTo(yInfo.type);
        });
    }
    /// <summary>
    /// Opens the treasury dialog that matches the bag and passes the bag type on.
    /// </summary>
    public void OnGotoClick()
    {
        EquipmentTreasuryDlg.Parameter param = new EquipmentTreasuryDlg.Parameter();
        param.bagType = bagType;
        UIManager.inst.OpenDlg(bagType == BagType.Hero ? "Equipment/EquipmentTreasuryDlg" : "Equipment/DragonKnightEquipmentTreasuryDialog", param);
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Without a parameter, the fields keep their earlier values.
        if (orgParam != null)
        {
            currentSelectInfoID = (orgParam as Parameter).currentSelectInfoID;
			index = (orgParam as Parameter).index;

            bagType = (orgParam as Parameter).bagType;
        }
        Init();
    }

    /// <summary>
    /// Saves the content's selection before Dispose tears the content down, so the next show can
    /// preselect it.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        if (content != null)
            currentSelectInfoID = content.currentSelectInfoID;
        Dispose();

        base.OnHide(orgParam);
    }

    public void OnGetMoreBtnClicked()
    {
        // Logs the click under this object's name, then opens the in-app store.
        OperationTrace.TraceClickGetMoreButton(this.name);
        Utils.ShowIAPStore(null);
    }
}
