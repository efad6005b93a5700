/*
 * Shows one reward item's icon and count; if the item id is not found in the item config, neither
 * the icon nor the label is changed.
 */
using UnityEngine;

public class DungeonMopupRewardRenderer : MonoBehaviour
{
    public UITexture _itemIcon;
    public UILabel _itemCount;

    public void SetData(long itemId, int count)
    {
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        if(itemInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(_itemIcon, itemInfo.ImagePath, null, true, false, string.Empty);
            _itemCount.text = count.ToString();
        }
    }

}
