using UnityEngine;

/// <summary>
/// One reward row of the daily activity and chest reward lists: icon, name and amount of a
/// resource, lord experience, dragon experience or an item.
/// </summary>
public class DailyActivyRewardItem : MonoBehaviour
{
    public UITexture icon;
    public UILabel itemName;
    public UILabel count;

    private string _iconPath;

    /// <summary>
    /// key is the resource name in lower case ("food", "wood", "ore", "silver").
    /// </summary>
    public void SetResource(string key, long value)
    {
        Show("Texture/BuildingConstruction/" + key + "_icon", Utils.XLAT("id_" + key), value);
    }

    public void SetLordEXP(long value)
    {
        Show("Texture/ItemIcons/player_profile_xp", Utils.XLAT("id_lord_xp"), value);
    }

    public void SetDragonEXP(long value)
    {
        Show("Texture/ItemIcons/item_dragon_exp", Utils.XLAT("id_dragon_xp"), value);
    }

    public void SetItem(long itemId, long value)
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (info == null)
            return;
        Show(info.ImagePath, info.LocName, value);
    }

    private void Show(string path, string text, long value)
    {
        _iconPath = path;
        if (icon != null)
            BuilderFactory.Instance.HandyBuild(icon, path, null, true, false);
        if (itemName != null)
            itemName.text = text;
        if (count != null)
            count.text = "X" + Utils.FormatThousands(value.ToString());
    }

    public void Clear()
    {
        if (icon != null && !string.IsNullOrEmpty(_iconPath))
            BuilderFactory.Instance.Release(icon);
        _iconPath = null;
        if (itemName != null)
            itemName.text = string.Empty;
        if (count != null)
            count.text = string.Empty;
    }
}
