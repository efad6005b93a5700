/*
 * Extends the base item tip with a lord title avatar picked through the item's Param1 and exposes
 * that title's benefits.
 */
using DB;

public class ItemTipLordTitleInfo : ItemTipBaseInfo
{
	public UISprite lordTitleIcon;

	public override void SetData(long itemId)
	{
		base.SetData(itemId);

		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
		// Param1 is used as the lord title key; a missing title leaves the sprite unchanged.
		LordTitleMainInfo lordTitleInfo = ConfigManager.inst.DB_LordTitleMain.Get(itemInfo.Param1);
		if (lordTitleInfo != null)
		{
			lordTitleIcon.spriteName = lordTitleInfo.AvatarIcon;
		}
	}

	public override void Dispose()
	{
		base.Dispose();
		// Base cleanup runs first, then the title sprite is released.
		BuilderFactory.Instance.Release(lordTitleIcon);
	}

	public Benefits GetBenefit()
	{
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(_itemId);
		LordTitleMainInfo lordTitle = ConfigManager.inst.DB_LordTitleMain.Get(itemInfo.Param1);
		return lordTitle.benefits;
	}
}
