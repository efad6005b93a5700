/*
 * Reward slot that shows an icon and a count, and opens a tip when it is pressed or clicked. The
 * SetData overloads store a type string along with the visuals. The press, release and click
 * handlers switch on that string: real items pass the event on to the icon renderer, while the two
 * sacrifice currencies build a custom tip from localized name and description keys.
 */
using UnityEngine;

public class ValhallaCelebrationRewardSlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIcon;
    [SerializeField]
    private UILabel _labelItemCount;
    /// <summary>
    /// Decides which branch the press and click handlers take; any value other than the three
    /// handled strings makes them do nothing.
    /// </summary>
    private string _itemType;

    /// <summary>
    /// Both id-based overloads fix the type to "item", so input is passed on to the icon's own
    /// handlers.
    /// </summary>
    public void SetData(long itemId, int itemCount)
    {
        _itemIcon.SetData(itemId, string.Empty, true);
        _labelItemCount.text = itemCount.ToString();
        _itemType = "item";
    }

    public void SetData(long itemId, string itemCountText)
    {
        _itemIcon.SetData(itemId, string.Empty, true);
        _labelItemCount.text = itemCountText;
        _itemType = "item";
    }

    /// <summary>
    /// The caller supplies the type string, which is how the sacrifice prestige and sacrifice
    /// crystal slots get their custom tips.
    /// </summary>
    public void SetData(string itemImage, string itemCountText, string frameTexturePath, string itemType)
    {
        _itemIcon.SetData(itemImage, frameTexturePath);
        _labelItemCount.text = itemCountText;
        _itemType = itemType;
    }

    /// <summary>
    /// A press starts a delayed tip anchored on this slot, and OnItemRelease stops it, so a short
    /// tap does not leave a tip open.
    /// </summary>
    public void OnItemPress()
    {
        switch(_itemType)
        {
            case "item":
                {
                    _itemIcon.OnPressHandler();
                    break;
                }
            case "sacrifice_prestige":
                {
                    // The custom tip takes the image from ValhallaPayload and always uses the same
                    // frame texture.
                    var data = new ItemTipCustomInfo.ItemTipData(string.Empty,
                                                                 Utils.XLAT("item_alliance_hero_honor_name"),
                                                                 Utils.XLAT("item_alliance_hero_honor_description"),
                                                                 ValhallaPayload.Instance.SacrificePrestigeImagePath,
                                                                 "Texture/Equipment/frame_equipment_5");
                    Utils.DelayShowCustomTip(data, this.transform);
                    break;
                }
            case "sacrifice_crystal":
                {
                    var data = new ItemTipCustomInfo.ItemTipData(string.Empty,
                                                                 Utils.XLAT("item_alliance_hero_hall_crystals_name"),
                                                                 Utils.XLAT("item_alliance_hero_hall_crystals_description"),
                                                                 ValhallaPayload.Instance.SacrificeCrystalImagePath,
                                                                 "Texture/Equipment/frame_equipment_5");
                    Utils.DelayShowCustomTip(data, this.transform);
                    break;
                }
        }
    }

    /// <summary>
    /// Stops any tip for all types, including an item tip started by the icon.
    /// </summary>
    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }

    /// <summary>
    /// Same branches as OnItemPress, but the custom tip is shown at once instead of after a delay.
    /// </summary>
    public void OnItemClick()
    {
        switch(_itemType)
        {
            case "item":
                {
                    _itemIcon.OnClickHandler();
                    break;
                }
            case "sacrifice_prestige":
                {
                    var data = new ItemTipCustomInfo.ItemTipData(string.Empty,
                                                                 Utils.XLAT("item_alliance_hero_honor_name"),
                                                                 Utils.XLAT("item_alliance_hero_honor_description"),
                                                                 ValhallaPayload.Instance.SacrificePrestigeImagePath,
                                                                 "Texture/Equipment/frame_equipment_5");
                    Utils.ShowCustomItemTip(data, this.transform);
                    break;
                }
            case "sacrifice_crystal":
                {
                    var data = new ItemTipCustomInfo.ItemTipData(string.Empty,
                                                                 Utils.XLAT("item_alliance_hero_hall_crystals_name"),
                                                                 Utils.XLAT("item_alliance_hero_hall_crystals_description"),
                                                                 ValhallaPayload.Instance.SacrificeCrystalImagePath,
                                                                 "Texture/Equipment/frame_equipment_5");
                    Utils.ShowCustomItemTip(data, this.transform);
                    break;
                }
        }
    }
}
