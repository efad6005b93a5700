/*
 * Displays one item row, driven either by a shop entry (info) or by an owned consumable
 * (itemData). SetNormal fills the name, owned count and price, and shows Use when the item is
 * owned and Buy-and-Use when it is not. SetFree switches the row to a free speed-up mode. The
 * button methods forward to callbacks, and Clear resets those callbacks and both data references.
 */
using UnityEngine;
using I2.Loc;
using DB;
using System;

public class TypedShopItemUI : MonoBehaviour
{
    public UILabel labelName;
    public UILabel labelOwnNum;
    public UIButton btnFree;
    public UIButton btnUse;
    public UIButton btnBuyAndUse;
    public UILabel labelDesc;
    public UILabel labelPrice;
    public UI2DSprite iconTexture;

    public Action onFreePressed;
    public Action<TypedShopItemUI> onUsePressed;
    public Action<TypedShopItemUI> onBuyAndUsePressed;


    public ShopStaticInfo info;

    public DB.ConsumableItemData itemData;

    public void Clear()
    {
        onFreePressed = null;
        onUsePressed = null;
        onBuyAndUsePressed = null;
        info = null;
        itemData = null;
    }

    /// <summary>
    /// The shop entry wins when both are set; with both null, the itemData access throws.
    /// </summary>
    public long Item_ID
    {
        get
        {
            if (info != null)
            {
                return info.Item_InternalId;
            }
            else
            {
                return itemData.internalId;
            }
        }
    }

    /// <summary>
    /// Any exception from SetNormal is swallowed, leaving the row as it was.
    /// </summary>
    public void Refresh()
    {
        try
        {
            SetNormal();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Filled from the item's static Value each time SetNormal runs.
    /// </summary>
    public float ItemValue
    {
        get;
        private set;
    }

    /// <summary>
    /// Does nothing until info or itemData is set, and always hides the free button first.
    /// </summary>
    public void SetNormal()
    {
        if (info == null && itemData == null)
            return;
        btnFree.gameObject.SetActive(false);

        long itemId = 0;
        if (info != null)
        {
            itemId = info.Item_InternalId;
        }
        else
        {
            itemId = itemData.internalId;
        }
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
        ItemValue = item.Value;
        long ownedCount = ItemBag.Instance.GetItemCount(itemId);

        labelOwnNum.text = ownedCount.ToString();

        labelName.text = ScriptLocalization.Get(item.Loc_Name_Id, true);

        if (info != null)
        {
            // Price is looked up by shop ID; rows without a shop entry show no price.
            labelPrice.text = ItemBag.Instance.GetShopItemPrice(info.ID) + string.Empty;
        }
        else
        {
            labelPrice.text = string.Empty;
        }

        // Exactly one of Use and Buy-and-Use is visible: Use when at least one is owned, otherwise
        // Buy-and-Use.
        if (ownedCount > 0)
        {
            
            labelOwnNum.color = Color.white;
            btnBuyAndUse.gameObject.SetActive(false);
            btnUse.gameObject.SetActive(true);
        }
        else
        {
            labelOwnNum.color = Color.gray;
            btnUse.gameObject.SetActive(false);
            btnBuyAndUse.gameObject.SetActive(true);
        }

        BuilderFactory.Instance.HandyBuild(iconTexture, item.ImagePath, null);
    }

    /// <summary>
    /// Minutes come from integer division, so 119 seconds shows 1 minute; labelDesc may be absent,
    /// and all three action buttons except Free are hidden.
    /// </summary>
    public void SetFree(int seconds)
    {
        int minutes = seconds / 60;

        if (labelDesc != null)
            labelDesc.text = string.Format("free speed up under {0} min", minutes);
        btnFree.gameObject.SetActive(true);
        btnUse.gameObject.SetActive(false);
        btnBuyAndUse.gameObject.SetActive(false);

        BuilderFactory.Instance.HandyBuild(iconTexture, "Texture/ItemIcons/item_free_speedup", null);
    }

    public void UseFree()
    {
        if (onFreePressed != null)
        {
            onFreePressed();
        }
    }

    public void UseItem()
    {
        if (onUsePressed != null)
        {
            onUsePressed(this);
        }
    }

    public void BuyAndUseItem()
    {
        if (onBuyAndUsePressed != null)
        {
            onBuyAndUsePressed(this);
        }
    }
}
