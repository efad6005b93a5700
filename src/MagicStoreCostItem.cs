/*
 * Shows one token item of the magic store: its icon, a quality background and how many the player
 * holds in the bag. SetData builds the textures, Refresh updates only the count, and Dispose
 * releases both textures.
 */
using UnityEngine;

public class MagicStoreCostItem : MonoBehaviour
{
    public UITexture background;
    public UITexture icon;
    public UILabel count;

    private long _itemId;

    private void SetUI(string iconPath, long itemCount, int quality = 0)
    {
        BuilderFactory.Instance.Build(icon, iconPath, null, true, false, true, string.Empty);
        BuilderFactory.Instance.Build(background, Utils.GetQualityImagePath(quality), null, true, false, true, string.Empty);
        count.text = itemCount.ToString();
    }

    public void Dispose()
    {
        BuilderFactory.Instance.Release(icon);
        BuilderFactory.Instance.Release(background);
    }

    public void SetData(long itemId)
    {
        // A repeated id returns at once, so it neither rebuilds textures nor updates the count;
        // Refresh handles count changes. An unknown item keeps its id but builds nothing.
        if (_itemId != itemId)
        {
            _itemId = itemId;
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
            if (item != null)
            {
                long itemCount = ItemBag.Instance.GetItemCount(_itemId);
                SetUI(item.ImagePath, itemCount, item.Quality);
            }
        }
    }

    public void Refresh()
    {
        long itemCount = ItemBag.Instance.GetItemCount(_itemId);
        count.text = itemCount.ToString();
    }
}
