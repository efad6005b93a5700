/*
 * Shows a popup that lists reward icons with a title and a reason. The claim button is enabled
 * only when the reason is empty. Claiming invokes the caller's callback and then closes the popup.
 * Icon objects come from a pool that is created once and reused on each show.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UI;

/// <summary>
/// CONFIRM内容奖励统一预览弹出框(只相应新手引导)
/// 目前用于在显示新手宝箱的时候进行预览
/// </summary>
public class RewardPreviewPopup : Popup {
	/// <summary>
	/// 全部奖励数据集合
	/// </summary>
	public class Parameter : PopupParameter {
		public List<Reward.RewardsValuePair> AllReward;
		/// <summary>
		/// Invoked before the popup closes when claim is clicked. It may be null.
		/// </summary>
		public System.Action ClaimCallbackHandler;
		public string Title = string.Empty;
		/// <summary>
		/// Any non-empty text here disables the claim button.
		/// </summary>
		public string Reason = string.Empty;
	}

	[SerializeField] UILabel _labelTitle;
	[SerializeField] UIGrid _gridContainer;
	[SerializeField] ItemIconRenderer _itemIcon;
	[SerializeField] UILabel _labelReason;
	[SerializeField] UIButton _buttonClaim;
	private Parameter _parameter;

	/// <summary>
	/// Created on the first UpdateUI, with _itemIcon as the template and the grid as the parent.
	/// </summary>
	private GameObjectPool _itemIconPool;
	private List<ItemIconRenderer> _allItemIcon = new List<ItemIconRenderer>();

	public override void OnShow(UIControler.UIParameter orgParam) {
		base.OnShow(orgParam);

		// Expects a Parameter instance, since UpdateUI reads its fields.
		_parameter = orgParam as Parameter;

		// Hides the template so only pooled copies appear in the grid.
		_itemIcon.gameObject.SetActive(false);
		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam) {
		base.OnHide(orgParam);
	}

	protected void UpdateUI() {
		_labelTitle.text = _parameter.Title;
		if (_itemIconPool == null) {
			_itemIconPool = new GameObjectPool();
			_itemIconPool.Initialize(_itemIcon.gameObject, _gridContainer.gameObject);
		}
		// Returns the previous show's icons to the pool before rebuilding the list.
		foreach (var itemIcon in _allItemIcon) {
			_itemIconPool.Release(itemIcon.gameObject);
		}
		_allItemIcon.Clear();
		List<Reward.RewardsValuePair> allReward = _parameter.AllReward;
		if (allReward != null) {
			foreach (var item in allReward) {
				var iconObject = _itemIconPool.AddChild(_gridContainer.gameObject);
				iconObject.SetActive(true);
				var itemIcon = iconObject.GetComponent<ItemIconRenderer>();
				itemIcon.SetData(item.internalID, string.Empty, false, item.value);
				_allItemIcon.Add(itemIcon);
			}
		}
		// Lays out the newly added icons in the grid.
		_gridContainer.Reposition();
		_labelReason.text = _parameter.Reason;
		_buttonClaim.isEnabled = string.IsNullOrEmpty(_parameter.Reason);
	}

	public void OnButtonClaimClicked() {
		if (_parameter.ClaimCallbackHandler != null) {
			_parameter.ClaimCallbackHandler();
		}
		UIManager.inst.ClosePopup(ID);
	}

	public void OnButtonCloseClicked() {
		UIManager.inst.ClosePopup(ID);
	}
}
