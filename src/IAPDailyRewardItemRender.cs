/*
 * Fills one reward slot from an item's static info and a count. Release unloads the two textures
 * it loaded.
 */
using UnityEngine;

/// <summary>One reward item: icon, quality frame, name and count.</summary>
public class IAPDailyRewardItemRender : MonoBehaviour
{
    public UITexture icon;
    public UITexture background;
    public UILabel nameLabel;
    public UILabel countLabel;

    public void SetData(ItemStaticInfo info, long count)
    {
        // A null item leaves the slot as it was, labels included.
        if (info == null)
            return;
        if (icon != null)
            BuilderFactory.Instance.HandyBuild(icon, info.ImagePath, null);
        if (background != null)
            Utils.SetItemBackground(background, info.internalId);
        if (nameLabel != null)
            Utils.SetItemName(nameLabel, info.internalId);
        if (countLabel != null)
            countLabel.text = "x" + Utils.FormatThousands(count.ToString());
    }

    public void Release()
    {
        if (icon != null)
            BuilderFactory.Instance.Release(icon);
        if (background != null)
            BuilderFactory.Instance.Release(background);
    }
}
