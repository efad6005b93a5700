/*
 * Popup for one shop item that lets the player buy one copy, buy Count copies at once, or use an
 * owned copy. OnOpen stores the shop entry and the use callback, fills the UI, and subscribes to
 * item data events so the owned count and Use button follow the bag. OnClose unsubscribes and
 * releases the icon. When IsShowWarning is set, using asks for confirmation first.
 */
using UnityEngine;
using System.Collections;
using UI;
using DB;
using I2.Loc;
using System;

public class StoreBuyAndUseDialog : Popup
{    
    public class StoreBuyAndUseDialogParamer : PopupParameter
    {
        public ShopStaticInfo shopStaticInfo;
        public System.Action<bool, object> onUsecallBackFun;
    }

	public UILabel m_ItemName;
	public UILabel m_Description;	
	public UILabel m_Price;
	public UILabel m_OwnCount;
    public UIButton m_UseButton;
	public UITexture m_Icon;
    public Texture2D m_MissingIcon;
    public UILabel m_totalPrice;
    /// <summary>
    /// These are not serialized, so they start false and empty on each instance and have to be set
    /// in code before OnUse.
    /// </summary>
    [NonSerialized]
    public bool IsShowWarning = false;
	[NonSerialized]
	public string WarningContent = string.Empty;
	public System.Action<bool, object> onUsecallBackFun = null;
    private Color32 GOLD_COLOR = new Color32(246,203,1,255);
    
	private ShopStaticInfo info = null;

	/// <summary>
	/// Quantity bought by OnBuy5, and the multiplier for the total price label.
	/// </summary>
	private int Count = 5;

    public void OnShowPopup()
    {
        // Both change and removal events refresh the UI, so the owned count also updates when the
        // last copy leaves the bag.
        DBManager.inst.DB_Item.onDataChanged += OnConsumableCountChanged;
        DBManager.inst.DB_Item.onDataRemoved += OnConsumableCountChanged;
    }

    public void OnClosePopup()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnConsumableCountChanged;
        DBManager.inst.DB_Item.onDataRemoved -= OnConsumableCountChanged;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // Expects a StoreBuyAndUseDialogParamer. info must be set before UpdateNewUI runs.
        StoreBuyAndUseDialogParamer p = orgParam as StoreBuyAndUseDialogParamer;

        info = p.shopStaticInfo;
        onUsecallBackFun = p.onUsecallBackFun;

        UpdateNewUI();
        OnShowPopup();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        OnClosePopup();
        BuilderFactory.Instance.Release(m_Icon);
    }

    void OnConsumableCountChanged(long itemId)
    {
        UpdateNewUI();
    }

	#region UI callback

	public void OnCloseBtnPress()
	{
        UIManager.inst.ClosePopup(ID, null);
	}

	public void OnBuy5()
	{		
        DB.UserData user = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
        if (ItemBag.Instance.CheckCanBuyShopItem(info.ID, true))
        {
			// Buys Count copies without a callback; the owned count refreshes through the item
			// data events instead.
			ItemBag.Instance.BuyShopItem(info.internalId, Count, null, null);
		}
	}

	public void OnBuy()
	{		
		     
        DB.UserData user = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
        if (ItemBag.Instance.CheckCanBuyShopItem(info.ID, true))
		{
			ItemBag.Instance.BuyShopItem(info.internalId, 1, null, null);
		}
	}

	public void OnUse()
	{	
        // Without a warning, one copy is used and the callback from the parameter runs. With a
        // warning, a confirm popup shows WarningContent, and its right button uses the item
        // through BackConfirm.
        if (!IsShowWarning)
        {
            ItemBag.Instance.UseItem(info.Item_InternalId, 1, null, onUsecallBackFun);
        }
        else
        {

            string positive = ScriptLocalization.Get("shop_buy_yesbtlabel", true);
            string nagitive = ScriptLocalization.Get("shop_buy_nobtlabel", true);
            string title = ScriptLocalization.Get("boost_replace_title", true);
			UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter()
			{
				setType = DoubleButtonPopup.SetType.Title | DoubleButtonPopup.SetType.LeftButton | DoubleButtonPopup.SetType.RightButton | DoubleButtonPopup.SetType.Description,
				title = title,
				leftButtonText = nagitive,
				leftButtonClickEvent = null,
				rightButtonText = positive,
				rightButtonClickEvent = BackConfirm,
				description = WarningContent
			});
        }
	}

    /// <summary>
    /// A confirmed use passes no callback, so onUsecallBackFun isn't called on this path.
    /// </summary>
    private void BackConfirm()
    {
		ItemBag.Instance.UseItem(info.Item_InternalId, 1, null, null);
    }

    private void UpdateNewUI()
    {
        ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);

        string path = string.Format("Texture/ItemIcons/{0}", info.Image);
        BuilderFactory.Instance.HandyBuild(m_Icon, path, null, true, false, string.Empty);
        m_ItemName.text = ScriptLocalization.Get(staticInfo.Loc_Name_Id, true);
        m_Description.text = ScriptLocalization.Get(staticInfo.Loc_Description_Id, true);

        // The price label shows the unit price; the total label, when present, shows it times
        // Count. A price of 20 shows 20 and 100.
        m_Price.text = ItemBag.Instance.GetShopItemPrice(info.ID) + "";

        if (m_totalPrice != null)
        {
            m_totalPrice.text = (ItemBag.Instance.GetShopItemPrice(info.ID) * Count) + "";
        }

        uint color = Utils.GetRGBFromColor32(GOLD_COLOR);
        long count = ItemBag.Instance.GetShopStaticQuanlity(info.ID);
        // The owned count is wrapped in an NGUI colour tag built from GOLD_COLOR's hex value.
        m_OwnCount.text = string.Format("Own: [{0}]{1}[-]", color.ToString("X2"), count);

        if (m_UseButton != null)
        {
            // Use is enabled only when at least one copy is owned and the item can be used in the
            // store.
            if (count > 0 && ItemBag.CanShopItemBeUsedInStore(info))
            {
                m_UseButton.isEnabled = true;
            }
            else
            {
                m_UseButton.isEnabled = false;
            }
        }
    }
	#endregion
}
