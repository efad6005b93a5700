/*
 * One reward cell: SetData fills the icon, background, name and count from the item info and keeps
 * the item id, which the press, click and release handlers use to show, delay or stop the item
 * tooltip anchored at the border texture.
 */
using UnityEngine;

public class IAPStoreContentRenderer : MonoBehaviour
{
    public UITexture m_ItemIcon;
    public UILabel m_ItemName;
    public UILabel m_ItemCount;
    public UITexture border;

    private long itemId = 0;

    public void SetData(ItemStaticInfo itemStaticInfo, int itemCount)
    {

        itemId = itemStaticInfo.internalId;
        BuilderFactory.Instance.HandyBuild(m_ItemIcon, itemStaticInfo.ImagePath, null, true, false, string.Empty);
        Utils.SetItemBackground(border, itemStaticInfo.internalId);
        Utils.SetItemName(m_ItemName, itemStaticInfo.internalId);
        m_ItemCount.text = itemCount.ToString();
    }

    public void OnClickHandler()
    {
        Utils.ShowItemTip(itemId, border.transform, 0L, 0L, 0);
    }

    public void OnReleaseHandler()
    {
        Utils.StopShowItemTip();
    }

    public void OnPressHandler()
    {
        // A press schedules a delayed tip; release stops it.
        Utils.DelayShowTip(itemId, border.transform, 0L, 0L, 0);
    }
}
