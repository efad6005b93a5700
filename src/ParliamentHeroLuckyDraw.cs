/*
 * Shows one reward item: its icon is built from the item's image path, its localized name is
 * coloured by item quality, and its count is shown as given.
 */
using UnityEngine;

public class ParliamentHeroLuckyDraw : MonoBehaviour {

    public UITexture m_ItemIcon;
    public UILabel m_ItemName;
    public UILabel m_ItemCount;

    public void SetData(ItemStaticInfo itemStaticInfo,long count)
    {
        BuilderFactory.Instance.HandyBuild(m_ItemIcon, itemStaticInfo.ImagePath,null);
        m_ItemName.text = itemStaticInfo.LocName;
        EquipmentManager.Instance.ConfigQualityLabelWithColor(m_ItemName, itemStaticInfo.Quality);
        m_ItemCount.text = count.ToString();
    }
}
