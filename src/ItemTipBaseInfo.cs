/*
 * Fills an item tooltip from the item config: name, description, quality-coloured name, icon and
 * quality background. Dispose releases the two textures SetData built, so each SetData should be
 * paired with a Dispose. Subclasses can override both.
 */
using UnityEngine;

public class ItemTipBaseInfo : MonoBehaviour {

	public UITexture icon;
	public UITexture background;
	public UILabel itemName;
	public UILabel itemDesc;
	/// <summary>
	/// Assigned here and left for subclasses to read.
	/// </summary>
	protected long _itemId;

	public virtual void SetData(long itemId)
	{
        _itemId = itemId;
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        itemName.text = itemInfo.LocName;
        itemDesc.text = itemInfo.LocDescription;

		EquipmentManager.Instance.ConfigQualityLabelWithColor(itemName,itemInfo.Quality);

        BuilderFactory.Instance.Build(icon, itemInfo.ImagePath, null, true, false, true, string.Empty);
        BuilderFactory.Instance.Build(background, Utils.GetQualityImagePath(itemInfo.Quality), null, true, false, true, string.Empty);
	}

	public virtual void Dispose()
	{
		BuilderFactory.Instance.Release (icon);
		BuilderFactory.Instance.Release (background);
	}
}
