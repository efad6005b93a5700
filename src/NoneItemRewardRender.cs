/*
 * Shows one reward that is not an inventory item as an icon, a name and a count, chosen by its
 * ValhallaRewardType. While the reward is pressed, it shows an item tip with a description.
 * FeedData stores the values and draws them; press and release show and hide the tip.
 */
using UnityEngine;

public class NoneItemRewardRender : MonoBehaviour {

	public UITexture rewardImage;
	public UILabel rewardCount;
	public UILabel rewardDes;
	
	private long count;
	private ValhallaRewardType type;
	
	public void FeedData(long count,ValhallaRewardType type)
	{
		this.count = count;
		this.type = type;
		UpdateUI();
	}
	private void UpdateUI()
	{
		string imgPath = string.Empty;
		string des = string.Empty;
		// Images and names come from ValhallaPayload, except Blessing, which uses a fixed icon and
		// a localized name. Any other type leaves both empty.
		switch(type)
		{
		case ValhallaRewardType.Prestige:
			imgPath = ValhallaPayload.Instance.SacrificePrestigeImagePath;
			des = ValhallaPayload.Instance.SacrificePrestigeName;
			break;
		case ValhallaRewardType.Crystal:
			imgPath = ValhallaPayload.Instance.SacrificeCrystalImagePath;
			des = ValhallaPayload.Instance.SacrificeCrystalName;	
			break;
		case ValhallaRewardType.ValorCoin:
			imgPath = ValhallaPayload.Instance.ValorCoinImagePath;
			des = ValhallaPayload.Instance.ValorCoinName;	
			break;
		case ValhallaRewardType.Blessing:
			imgPath = "Texture/ItemIcons/item_sanctuary_blessing";
			des = Utils.XLAT("sanctum_blessing_value_name");
			break;
		}
		rewardDes.text = des;
		BuilderFactory.Instance.HandyBuild(rewardImage, imgPath, null);
		rewardCount.text = count.ToString();
	}
	public void OnRewardItemPress()
	{
		string name = string.Empty;
        string imgPath = string.Empty;
		string description = string.Empty;
		Transform rewardImagepos = rewardImage.transform;
		// Blessing has no case here, so for Blessing and any other unlisted type the name, image
		// and description stay empty.
		switch(type)
		{
		case ValhallaRewardType.Prestige:
			imgPath = ValhallaPayload.Instance.SacrificePrestigeImagePath;
			name = ValhallaPayload.Instance.SacrificePrestigeName;
			description = Utils.XLAT("item_alliance_hero_honor_description");
			break;
		case ValhallaRewardType.Crystal:
			imgPath = ValhallaPayload.Instance.SacrificeCrystalImagePath;
			name = ValhallaPayload.Instance.SacrificeCrystalName;
			description = Utils.XLAT("item_alliance_hero_hall_crystals_description");
			break;
		case ValhallaRewardType.ValorCoin:
			imgPath = ValhallaPayload.Instance.ValorCoinImagePath;
			name = ValhallaPayload.Instance.ValorCoinName;
			description = Utils.XLAT("item_alliance_hero_coin_description");		
			break;
		}
		// The tip uses a fixed equipment frame and is anchored at the reward image.
		Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData("", name, description, imgPath, "Texture/Equipment/frame_equipment_5"), rewardImagepos);
	}
	public void OnRewardItemRelease()
	{
		Utils.StopShowItemTip();
	}
}
