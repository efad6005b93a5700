/*
 * Shows one item by id from the item config: the icon texture is built through BuilderFactory and
 * the label shows the localized name. Click and press show the item tip anchored at the border,
 * and release stops it. Release frees the built texture.
 */
using UI;
using UnityEngine;

public class ActivityFestivalItemSlot : MonoBehaviour
{
    [System.Serializable]
    protected class Panel
    {
        public UITexture itemIcon;
        public UILabel itemName;
        public UISprite border;
    }

    private long _itemId;
    [SerializeField]
    private Panel panel;
    public void Setup(long itemId)
    {
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        // An unknown id changes nothing, so the old icon, name and _itemId stay.
        if(itemInfo != null)
        {
            _itemId = itemId;
            BuilderFactory.Instance.Build(panel.itemIcon, itemInfo.ImagePath, null, true, false, true, string.Empty);
            panel.itemName.text = itemInfo.LocName;
        }
    }

    public void Release()
    {
        BuilderFactory.Instance.Release(panel.itemIcon);
    }

    public void OnIconClick()
    {
        Utils.ShowItemTip(_itemId, panel.border.transform);
    }

    public void OnIconPress()
    {
        Utils.DelayShowTip(_itemId, panel.border.transform);
    }


    public void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    void Reset()
    {
        // Reset fills only the icon and name. The border is not set here.
        Transform trans = this.transform.FindChild("icon");
        panel.itemIcon = trans.GetComponent<UITexture>();

        trans = this.transform.FindChild("name");
        panel.itemName = trans.GetComponent<UILabel>();
    }
}
