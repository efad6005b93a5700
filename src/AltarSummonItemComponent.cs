/*
 * Renders one orbit slot: Init takes the reward id from the fed data and looks up its reward
 * config. A found config shows the reward's icon, count and background; a missing one hides the
 * content and releases the icon. Clicks go out through onItemClick, which the orbit controller
 * assigns.
 */
using System;
using UnityEngine;
using UI;

public class AltarSummonItemComponent : ComponentRenderBase
{	
	[SerializeField] private UITexture _icon;
	[SerializeField] private UILabel _itemCount;
	[SerializeField] private GameObject _content;
	[SerializeField] private UITexture _iconBackground;

	/// <summary>
	/// Slot index set by the orbit controller and used as the key into its depth table.
	/// </summary>
	[HideInInspector]
	public int id;
	public Action onItemClick;
	private long rewardId;

	public void OnClick()
	{
		if (onItemClick != null)
		{
			onItemClick();
		}
	}

	public override void Init()
	{		
		base.Init();
		// Data of another type leaves the slot unchanged.
		AltarSummonItemComponentData itemData = data as AltarSummonItemComponentData;
		if (itemData == null)
		{
			return;
		}
		rewardId = itemData.rewardId;
		ConfigAltarSummonRewardInfo rewardConfig = ConfigManager.inst.DB_ConfigAltarSummonRewardMain.GetData(rewardId);
		// Reward id 0, which every slot is fed before a choice, shows empty when no config has
		// that id.
		if (rewardConfig == null) 
		{
			ShowEmpty();
			return;
		}
		ShowItem(rewardConfig);
	}

	private void ShowEmpty()
	{
		_content.SetActive(false);
		BuilderFactory.Instance.Release(_icon);
		if (_iconBackground != null)
		{
			Utils.SetItemNormalBackground(_iconBackground);
		}
	}

	private void ShowItem(ConfigAltarSummonRewardInfo rewardConfig)
	{
		_content.SetActive(true);
		ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(rewardConfig.itemId);
		BuilderFactory.Instance.HandyBuild(_icon, info.ImagePath, null, true, false, string.Empty);
		_itemCount.text = rewardConfig.itemCount.ToString();
		if (_iconBackground != null)
		{
			Utils.SetItemBackground(_iconBackground, rewardConfig.itemId);
		}
		AdjustLocalEulerAnges();
	}

	/// <summary>
	/// Zeroes the local rotation of each direct child of the icon.
	/// </summary>
	private void AdjustLocalEulerAnges()
	{ 
		//manual set localEulerAngles
		Transform iconTransform = _icon.transform;
		for(int i=0; i<iconTransform.childCount; ++i)
		{
			Transform child = iconTransform.GetChild(i);
			child.localEulerAngles = Vector3.zero;
		}
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
