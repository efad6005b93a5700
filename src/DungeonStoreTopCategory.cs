/*
 * A top tab for one shop group. Clicking it turns off every active sibling tab under the same
 * parent, turns itself on and reports its group through OnStoreTopCategoryClick. Its sprite pair
 * depends on where its group sits in the configured group list: left for the first group, right
 * for the last and middle for the rest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DungeonStoreTopCategory : MonoBehaviour
{
	public const string TAB_NAV_BAR_LEFT_ON = "tab_nav_bar_left_on";
	public const string TAB_NAV_BAR_LEFT_OFF = "tab_nav_bar_left_off";
	public const string TAB_NAV_BAR_RIGHT_ON = "tab_nav_bar_right_on";
	public const string TAB_NAV_BAR_RIGHT_OFF = "tab_nav_bar_right_off";
	public const string TAB_NAV_BAR_MIDDLE_ON = "tab_nav_bar_middle_on";
	public const string TAB_NAV_BAR_MIDDLE_OFF = "tab_nav_bar_middle_off";

	[SerializeField]
	private UISprite _spritePressed,
		_spriteUnpressed;

	[SerializeField]
	private UILabel _labelPressed,
		_labelUnpressed;

	public Action<ShopCommonGroup> OnStoreTopCategoryClick;

	private ShopCommonGroup _shopCommonGroupInfo;
	/// <summary>
	/// Whether the pressed sprite is shown; set by SetData and by EnableCategory.
	/// </summary>
	private bool _isPicked;

	public ShopCommonGroup ShopCommonGroupInfo
	{
		get { return _shopCommonGroupInfo; }
	}

	public void SetData(ShopCommonGroup shopCommonGroupInfo, bool isPicked = false)
	{
		_shopCommonGroupInfo = shopCommonGroupInfo;
		_isPicked = isPicked;
		UpdateUI();
	}

	public void OnCategoryClick()
	{
		if (null == _shopCommonGroupInfo)
		{
			return;
		}

		// Disable all.
		DisableAllCategory();

		// Enable current only.
		EnableCategory(true);

		if (null != OnStoreTopCategoryClick)
		{
			OnStoreTopCategoryClick(_shopCommonGroupInfo);
		}
	}

	public void DisableAllCategory()
	{
		// Tabs are found through the parent, so the list includes this tab itself; inactive tabs
		// are skipped.
		DungeonStoreTopCategory[] dungeonStoreTopCategories = transform.parent.GetComponentsInChildren<DungeonStoreTopCategory>();

		if (null != dungeonStoreTopCategories)
		{
			for (int idx = 0; idx < dungeonStoreTopCategories.Length; ++idx)
			{
				if (dungeonStoreTopCategories[idx].gameObject.activeInHierarchy)
				{
					dungeonStoreTopCategories[idx].EnableCategory(false);
				}
			}
		}
	}

	/// <summary>
	/// Only the pressed sprite is toggled; the unpressed sprite is left as it is.
	/// </summary>
	public void EnableCategory(bool enable)
	{
		_isPicked = enable;
		_spritePressed.gameObject.SetActive(enable);
	}

	#region UI
	private bool IsFirstCategory()
	{
		if (null != _shopCommonGroupInfo)
		{
			List<ShopCommonGroup> arrGroupInfo = ConfigManager.inst.DB_ShopCommonGroup.GetInfoList();

			if (0 < arrGroupInfo.Count && arrGroupInfo[0].internalId == _shopCommonGroupInfo.internalId)
			{
				return true;
			}
		}

		return false;
	}

	private bool IsLastCategory()
	{
		if (null != _shopCommonGroupInfo)
		{
			List<ShopCommonGroup> arrGroupInfo = ConfigManager.inst.DB_ShopCommonGroup.GetInfoList();

			// Requires at least two groups, so a single group counts as first and not as last.
			if (1 < arrGroupInfo.Count && arrGroupInfo[arrGroupInfo.Count-1].internalId == _shopCommonGroupInfo.internalId)
			{
				return true;
			}
		}

		return false;
	}

	private void UpdateUI()
	{
		if (null == _shopCommonGroupInfo)
		{
			return;
		}

		// The first-group check comes before the last-group check. With groups A, B and C, tab A
		// gets the left sprites, C the right sprites and B the middle ones.
		if (IsFirstCategory())
		{
			_spritePressed.spriteName = TAB_NAV_BAR_LEFT_ON;
			_spriteUnpressed.spriteName = TAB_NAV_BAR_LEFT_OFF;
		}
		else if (IsLastCategory())
		{
			_spritePressed.spriteName = TAB_NAV_BAR_RIGHT_ON;
			_spriteUnpressed.spriteName = TAB_NAV_BAR_RIGHT_OFF;
		}
		else
		{
			_spritePressed.spriteName = TAB_NAV_BAR_MIDDLE_ON;
			_spriteUnpressed.spriteName = TAB_NAV_BAR_MIDDLE_OFF;
		}

		// The group's name is used as the translation key for both labels.
		_labelPressed.text = _labelUnpressed.text = Utils.XLAT(_shopCommonGroupInfo.name);
		_spritePressed.gameObject.SetActive(_isPicked);
	}
	#endregion
}
