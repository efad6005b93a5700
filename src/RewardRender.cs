/*
 * Draws one reward row with icon, name, formatted amount and quality styling, and shows an item
 * tip on press or click. Each Feed overload fills the same widgets from a different reward kind.
 * Only the item overload sets _itemId, which the tip handlers pass to Utils.
 */
using UnityEngine;

public class RewardRender : MonoBehaviour
{
    public UITexture texture;
    public UILabel description;
    public UILabel amount;
    public UISprite spriteIcon;
    public Transform border;
    public UITexture background;

    /// <summary>
    /// Item id used for tips; it stays 0 unless the item Feed overload found the item in config.
    /// </summary>
    private long _itemId = 0;

    public void Feed(SystemMessage.ResourceReward reward)
    {
        // The icon path is built from the resource name, so a reward named food loads
        // Texture/BuildingConstruction/food_icon.
        string textureStr = "Texture/BuildingConstruction/" + reward.resourceName + "_icon";
        BuilderFactory.Instance.HandyBuild(texture, textureStr, null);
        description.text = reward.amount + " " + Utils.XLAT(reward.resourceName);
        amount.text = Utils.FormatShortThousands(reward.amount);
        Utils.SetItemNormalName(description);
        Utils.SetItemNormalBackground(background);
    }

    public void OnClickHandler()
    {
        Utils.ShowItemTip(_itemId, border);
    }

    /// <summary>
    /// Press starts a delayed tip and release stops it; click shows the tip at once, anchored to
    /// border.
    /// </summary>
    public void OnPressHandler()
    {
        Utils.DelayShowTip(_itemId, border);
    }

    public void OnReleaseHandler()
    {
        Utils.StopShowItemTip();
    }

    public void Feed(SystemMessage.ItemReward reward)
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(reward.internalID);
        if (item != null)
        {
            _itemId = reward.internalID;
            BuilderFactory.Instance.HandyBuild(texture, item.ImagePath, null);
            description.text = Utils.XLAT(item.Loc_Name_Id);
            Utils.SetItemNormalName(description,item.Quality);
            Utils.SetItemNormalBackground(background,item.Quality);
        }
        // An internalID missing from the item config shows only the amount.
        amount.text = Utils.FormatShortThousands(reward.amount);
    }

    public void Feed(SystemMessage.GoldReward reward)
    {
        string textureStr = "Texture/BuildingConstruction/gold_coin";
        BuilderFactory.Instance.HandyBuild(texture, textureStr, null);
        description.text = "Gold";
        amount.text = Utils.FormatShortThousands(reward.amount);
        Utils.SetItemNormalName(description);
        Utils.SetItemNormalBackground(background);
    }

    /// <summary>
    /// Generic overload for rows without a config entry, such as alliance fund and honor.
    /// </summary>
    public void Feed(string texturePath, string desc, long count)
    {
        BuilderFactory.Instance.HandyBuild(texture, texturePath, null);
        description.text = desc;
        amount.text = Utils.FormatShortThousands(count);
        Utils.SetItemNormalName(description);
        Utils.SetItemNormalBackground(background);
    }
}
