/*
 * Asks the player to confirm deconstructing a building, either over time or instantly with a torch
 * shop item. OnShow passes the building info and two callbacks to InitUI. InitUI shows the torches
 * owned, the torch price and half the build time, and wires the buttons. Each confirm button runs
 * its callback and then closes the popup.
 */
using UI;
using System;
using UnityEngine;

public class DestroyConfirmPopup : Popup {

	public UIButton closeBtn;

	public UILabel mInstDestroyAmount;
	public UILabel mDestroyTime;
	public GameObject mInstBuyAndUseBtn;
	public GameObject mInstUseBtn;
	public UILabel mTorchesValue;

	public UIButton instBuyAndUseBtn;
	public UIButton instUseBtn;
	public UIButton normalUseBtn;
	
	/// <summary>
	/// Callbacks stored by InitUI and run by the matching confirm handler.
	/// </summary>
	private Action normalConfirm;
	private Action instanceConfirm;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		var param = orgParam as Parameter;
		base.OnShow(orgParam);

		InitUI(param.info, param.normalConfirm, param.instanceConfirm);
	}

	void InitUI(BuildingInfo info, Action normalConfirm, Action instanceConfirm)
	{
		closeBtn.onClick.Add(new EventDelegate(OnCloseBtnClicked));

		string torchId = "shopitem_building_deconstruct";

		long itemsAvailable = ItemBag.Instance.GetItemCountByShopID(torchId);
		mTorchesValue.text = Utils.XLAT ("id_uppercase_own") + ": [ff0000]" + itemsAvailable.ToString ();

		int torchPrice = ItemBag.Instance.GetShopItemPrice (torchId);
		mInstDestroyAmount.text = torchPrice.ToString();
		
		// Normal deconstruction time is half the building's build time, e.g. 600 seconds shows as
		// 300.
		double destroyTime = info.Build_Time / 2;
		mDestroyTime.text = Utils.ConvertSecsToString(destroyTime);
		
		// Only one instant button shows: buy-and-use when no torches are owned, use when any are
		// owned.
		mInstBuyAndUseBtn.SetActive(itemsAvailable == 0);
		mInstUseBtn.SetActive(itemsAvailable > 0);

		this.normalConfirm = normalConfirm;
		this.instanceConfirm = instanceConfirm;

		// Both instant buttons lead to the same instant callback; only the visible one can be
		// pressed.
		instBuyAndUseBtn.onClick.Add(new EventDelegate(OnInstanceConfirm));
		instUseBtn.onClick.Add(new EventDelegate(OnInstanceConfirm));
		normalUseBtn.onClick.Add(new EventDelegate(OnNormalConfirm));
        
        // The normal button is enabled only while GetBuildingsInFlux reports fewer than two, e.g.
        // 1 enables it and 2 disables it.
        normalUseBtn.isEnabled = CityManager.inst.GetBuildingsInFlux() < 2;
	}

	public void OnCloseBtnClicked()
	{
		UIManager.inst.ClosePopup(ID);
	}

	void OnInstanceConfirm()
	{
		// The callback runs before the popup closes.
		this.instanceConfirm();
		UIManager.inst.ClosePopup(ID);
	}

	void OnNormalConfirm()
	{
        this.normalConfirm();
		UIManager.inst.ClosePopup(ID);
	}

	public class Parameter : Popup.PopupParameter {
		public BuildingInfo info;
		public Action normalConfirm;
		public Action instanceConfirm;
	}
}
