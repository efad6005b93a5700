/*
 * Popup for an item a quest needs. OnOpen stores the shop id from its Parameter, and OnShow looks
 * up the shop entry and its item, then shows the name, owned count, image and price. With none
 * owned only the buy-and-use button appears, otherwise only the use button. Either action closes
 * the popup in its callback, and closing releases the item image.
 */
using UnityEngine;
using static Events;
using UI;


public class QuestRefreshDlg : Popup
{
    public class Parameter : PopupParameter
    {
        public string titleText;
        public string itemNeed;
    }

    public UILabel     itemName;
	public UILabel     ownedCount;
	public UILabel		buyButtonCost;
    public UITexture   itemImage;
	public UIButton    getAndUseButton;
	public UIButton    useButton;
	private string     itemNeeded;
	public ItemStaticInfo	itemInfo;
	public ShopStaticInfo   shopInfo;

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);
		// OnShow relies on itemNeeded set here. If the parameter is of another type, itemNeeded
		// keeps any earlier value.
		QuestRefreshDlg.Parameter parameter = orgParam as QuestRefreshDlg.Parameter;
		if (parameter == null)
			return;
		itemNeeded = parameter.itemNeed;
	}
	
	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);
		long ItemCount = 0;
		shopInfo = ConfigManager.inst.DB_Shop.GetShopData(itemNeeded);	
		
		itemInfo = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);


		ItemCount = ItemBag.Instance.GetItemCount(itemInfo.ID);
		itemName.text = I2.Loc.ScriptLocalization.Get(itemInfo.Loc_Name_Id);
		ownedCount.text = "Owned: " + ItemCount;
		BuilderFactory.Instance.HandyBuild(itemImage, itemInfo.ImagePath, null, true);

		buyButtonCost.text = ItemBag.Instance.GetShopItemPrice(shopInfo.ID).ToString();

		if (ItemCount == 0)
		{
			getAndUseButton.gameObject.SetActive(true);
			useButton.gameObject.SetActive(false);
		}
		else
		{
			getAndUseButton.gameObject.SetActive(false);
			useButton.gameObject.SetActive(true);
		}
	}

	void Clear()
	{
		BuilderFactory.Instance.Release(itemImage);
	}
	
	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);
		Clear ();
	}

	public void OnCloseClick()

    {
        UIManager.inst.ClosePopup(ID);
    }

    public void RenderInfo()
    {
       
    }

	void ItemUsedCallback(bool ret, object data)
	{
		UIManager.inst.ClosePopup(ID);
	}

	/// <summary>
	/// Buys the shop entry and uses it in one call; the popup closes when the callback fires.
	/// </summary>
	public void OnGetAndUseClick()
	{
		ItemBag.Instance.BuyAndUseShopItem(shopInfo.internalId, ItemUsedCallback, null);
	}

	public void OnUseClick()
	{
		// Uses exactly one owned item, looked up by its internal id.
		ItemBag.Instance.UseItem(itemInfo.internalId, 1, null, ItemUsedCallback);
	}
    void OnPlayerStateChanged(PlayerStatChangedArgs obj)
    {
        RenderInfo();
    }

}
