/*
 * Draws an item icon as three stacked textures named in the item's config entry, then sizes and
 * layers them over the parent's UITexture. SetItemData loads the images and calls Adjust; Release
 * hands the three textures back to BuilderFactory.
 */
using UnityEngine;

public class AdvancedItemIcon : MonoBehaviour
{

    public UITexture layer1;
    public UITexture layer2;
    public UITexture layer3;

    public void SetItemData (string itemid, System.Action<bool> callBack = null, bool needtempicon = true, bool useWidgetSetting = false)
    {

        ItemStaticInfo _iteminfo = ConfigManager.inst.DB_Items.GetItem(itemid);

        // Only the base layer reports completion to callBack and may show a temporary icon; the
        // other two layers load without either.
        BuilderFactory.Instance.Build(layer1, "Texture/ItemIcons/"+ _iteminfo.Image, callBack == null ? null : ((w, ok) => callBack(ok)), needtempicon, useWidgetSetting);
        BuilderFactory.Instance.Build(layer2, "Texture/ItemIcons/" + _iteminfo.image_central, null, false, useWidgetSetting);
        BuilderFactory.Instance.Build(layer3, "Texture/ItemIcons/" + _iteminfo.image_chip, null, false, useWidgetSetting);
        Adjust (itemid);
    }

    void Adjust (string itemid)
    {
        // The parent object must carry a UITexture; every layer copies its size and sits one to
        // three depths above it.
        UITexture _texture = this.transform.parent.GetComponent<UITexture>();
        layer1.width = _texture.width;
        layer2.width = _texture.width;
        layer3.width = _texture.width;

        layer1.height = _texture.height;
        layer2.height = _texture.height;
        layer3.height = _texture.height;

        layer1.depth = _texture.depth+1;
        layer2.depth = _texture.depth + 2;
        layer3.depth = _texture.depth + 3;

        ItemStaticInfo _iteminfo = ConfigManager.inst.DB_Items.GetItem(itemid);
        // Scaling comes after the copy: a parent 100 wide with base_image_scaling 0.8 gives layer1
        // a width of 80. Layer3 keeps the parent size.
        layer1.width = (int)(layer1.width * _iteminfo.base_image_scaling);
        layer1.height = (int)(layer1.height * _iteminfo.base_image_scaling);

        layer2.width = (int)(layer2.width* _iteminfo.image_central_scaling);
        layer2.height = (int)(layer2.height * _iteminfo.image_central_scaling);
    }
    	
	public void Release()
	{
		BuilderFactory.Instance.Release(layer1);
		BuilderFactory.Instance.Release(layer2);
		BuilderFactory.Instance.Release(layer3);
	}

}
