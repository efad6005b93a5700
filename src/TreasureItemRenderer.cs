/*
 * A grid cell for one reward item. SetData looks up the item's static info by id and then fills
 * the icon, name, count and background from it. The cached info also drives the click and press
 * tip handlers, which do nothing until SetData has found an item.
 */
using UnityEngine;

public class TreasureItemRenderer : MonoBehaviour
{
    public UITexture m_ItemIcon;
    public UILabel m_ItemName;
    public UILabel m_ItemCount;
    public Transform border;
    public UITexture background;

    private ItemStaticInfo m_ItemInfo;


    public void SetData(DropMainData dropMainData)
    {
        // Only the drop's minimum value is shown as the count.
        SetData(dropMainData.ItemId, dropMainData.MinValue);
    }
    public void SetData(long itemId, int count)
    {
        m_ItemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        SetItemData(m_ItemInfo, count);
    }

    public void OnItemClick()
    {
        if (m_ItemInfo != null)
        {
            Utils.ShowItemTip(m_ItemInfo.internalId, border, 0, 0);
        }
    }
    public void OnItemPress()
    {
        if (m_ItemInfo != null)
        {
            Utils.DelayShowTip(m_ItemInfo.internalId, border, 0, 0);
        }
    }
    public void OnItemRelease()
    {
        // Stops a pending or shown tip even when no item is set.
        Utils.StopShowItemTip();
    }
    public ItemStaticInfo ItemInfo { get { return m_ItemInfo; } }
    private void SetItemData(ItemStaticInfo itemInfo, int count)
    {
        BuilderFactory.Instance.HandyBuild(m_ItemIcon, itemInfo.ImagePath, null, true, false, string.Empty);
        Utils.SetItemName(m_ItemName, itemInfo.internalId);
        // A count of 3 is shown as "x 3".
        m_ItemCount.text = "x " + count.ToString();
        Utils.SetItemBackground(background, itemInfo.internalId);
    }
}
