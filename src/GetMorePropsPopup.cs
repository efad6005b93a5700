/*
 * Tells the player they lack an item and offers a route to the in-app store. OnShow stores the
 * item id from its Parameter. UpdateUI then looks the item up in the item config to fill the
 * localized texts and draws its icon.
 */
using System.Collections.Generic;

using UI;

using UnityEngine;

using I2.Loc;

public class GetMorePropsPopup : Popup
{
	private int _itemId;

	[SerializeField]
	private UILabel panelTitle;
	[SerializeField]
	private UILabel panelContent;
	[SerializeField]
	private ItemIconRenderer itemIconRenderer;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		var orgData = orgParam as GetMorePropsPopup.Parameter;
		if (orgData != null)
		{
			_itemId = orgData.itemId;
		}

		UpdateUI();
	}

	public void OnCloseButtonClicked()
	{
		UIManager.inst.ClosePopup(ID);
	}

	public void OnGetMoreButtonClicked()
	{
		OperationTrace.TraceClickGetMoreButton(name);

		// The popup closes first, and the store opens after that.
		OnCloseButtonClicked();
        Utils.ShowIAPStore ();
	}

	private void UpdateUI()
	{
		var item = ConfigManager.inst.DB_Items.GetItem(_itemId);
		if (item != null)
		{
			var parameters = new Dictionary<string, string>();
			parameters.Add("0", item.LocName);
			// The item's localized name fills placeholder "0" in both strings. If the item is not
			// found, the labels keep their previous text, but the icon is still set for the id.
			panelTitle.text = ScriptLocalization.GetWithPara("tavern_lucky_archer_not_enough_coins_title", parameters, true);
			panelContent.text = ScriptLocalization.GetWithPara("tavern_lucky_archer_not_enough_coins_description", parameters, true);
		}

		itemIconRenderer.SetData(_itemId, string.Empty, false);
	}

	public class Parameter : PopupParameter
	{
		public int itemId;
	}
}
