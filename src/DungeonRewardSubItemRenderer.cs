/*
 * One reward item cell: SetData stores the item, count and index, then shows the icon, the
 * localized name and the formatted count.
 */
using UnityEngine;

public class DungeonRewardSubItemRenderer : MonoBehaviour
{
    public UITexture itemTexture;
    public UILabel itemName;
    public UILabel itemCount;
    public UISprite itemFrame1;
    public UISprite itemFrame2;

    private ItemStaticInfo _itemInfo;
    private int _itemCount;
    private int _itemIndex;

    public void SetData(ItemStaticInfo itemInfo, int itemCount, int itemIndex)
    {
        _itemInfo = itemInfo;
        _itemCount = itemCount;
        _itemIndex = itemIndex;

        UpdateUI();
    }

    private void UpdateUI()
    {
        // Without item info the texture and labels keep their earlier content, but the frame is
        // still set.
        if (_itemInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(itemTexture, _itemInfo.ImagePath, null);
            itemName.text = _itemInfo.LocName;
            itemCount.text = Utils.FormatThousands(_itemCount.ToString());
        }

        // Update Item Image Frame
        NGUITools.SetActive(itemFrame1.gameObject, (_itemIndex % 2 == 0));
        // Frames alternate by index: even indices show itemFrame1 and odd ones itemFrame2, so
        // indices 0, 1, 2 give frames 1, 2, 1.
        NGUITools.SetActive(itemFrame2.gameObject, (_itemIndex % 2 == 1));
    }
}
