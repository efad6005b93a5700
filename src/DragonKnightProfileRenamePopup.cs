/*
 * Fills the popup in OnShow: FindItem picks the rename item and its first shop entry, then the
 * icon, owned count and price are set. Only the Use button shows when an item is owned, and only
 * Get-and-Use shows when none is owned but a shop entry exists. The input starts as the current
 * name. OnInputChanged enables or disables both buttons, and each click disables its own button
 * until OnRenamed closes the popup or runs the check again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// Renames the dragon knight with a dragon knight rename item ("DragonKnight/DragonKnightProfileRenamePopup",
/// opened when that item is used): an owned item is used with the new name; without one, the
/// item's shop entry is bought and used in one step for gold. A name counts 3 to 15 UTF-8 bytes
/// and differs from the current one.
/// </summary>
public class DragonKnightProfileRenamePopup : Popup
{
    /// <summary>
    /// The limits count UTF-8 bytes, not characters: "Ann" is 3 bytes and passes, while five 3-byte
    /// characters make exactly 15.
    /// </summary>
    private const int MIN_BYTES = 3;
    private const int MAX_BYTES = 15;

    public UITexture icon;
    public UIInput nameInput;
    public UILabel charsLabel;
    public UILabel ownedLabel;
    public UILabel priceLabel;
    public UIButton useButton;
    public UIButton getAndUseButton;

    private long _itemId;
    private ShopStaticInfo _shopInfo;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        FindItem();
        // _itemId stays 0 when no rename item type is configured, and the owned count is then 0.
        long owned = _itemId > 0 ? ItemBag.Instance.GetItemCount(_itemId) : 0;
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(_itemId);
        if (itemInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(icon, itemInfo.ImagePath, null, true, false, string.Empty);
        }
        ownedLabel.text = owned.ToString();
        priceLabel.text = _shopInfo != null ? Utils.FormatThousands(ItemBag.Instance.GetShopItemPrice(_shopInfo.internalId).ToString()) : string.Empty;
        NGUITools.SetActive(useButton.gameObject, owned > 0);
        NGUITools.SetActive(getAndUseButton.gameObject, owned <= 0 && _shopInfo != null);
        nameInput.value = PlayerData.inst.dragonKnightData != null ? PlayerData.inst.dragonKnightData.Name : string.Empty;
        // Running the check once here leaves both buttons disabled at first, because the prefilled
        // name equals the current one.
        OnInputChanged();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        BuilderFactory.Instance.Release(icon);
    }

    /// <summary>
    /// The owned rename item if any, else the first one; its shop entry for buying.
    /// </summary>
    private void FindItem()
    {
        _itemId = 0;
        _shopInfo = null;
        List<ItemStaticInfo> items = ConfigManager.inst.DB_Items.GetItemListByType(ItemBag.ItemType.dragon_knight_rename);
        for (int i = 0; i < items.Count; i++)
        {
            if (ItemBag.Instance.GetItemCount(items[i].internalId) > 0)
            {
                _itemId = items[i].internalId;
                break;
            }
        }
        // With nothing owned, the first configured item is still chosen so that its shop entry can
        // be looked up for buying.
        if (_itemId == 0 && items.Count > 0)
        {
            _itemId = items[0].internalId;
        }
        if (_itemId > 0)
        {
            List<ShopStaticInfo> shopItems = ItemBag.Instance.GetCurrentSaleShopItemsByItem_InternalId(_itemId);
            _shopInfo = shopItems != null && shopItems.Count > 0 ? shopItems[0] : null;
        }
    }

    public void OnInputChanged()
    {
        int bytes = System.Text.Encoding.UTF8.GetByteCount(nameInput.value);
        charsLabel.text = string.Format("{0}/{1}", bytes, MAX_BYTES);
        string current = PlayerData.inst.dragonKnightData != null ? PlayerData.inst.dragonKnightData.Name : string.Empty;
        // A null knight name is replaced by an empty string, so any 3 to 15 byte input differs
        // from it.
        bool valid = bytes >= MIN_BYTES && bytes <= MAX_BYTES && nameInput.value != current;
        useButton.isEnabled = valid;
        getAndUseButton.isEnabled = valid;
    }

    public void OnUseClick()
    {
        if (IllegalWordsUtils.WarningIllegalWords(nameInput.value))
            return;
        // The button stays disabled while the request is pending, which blocks a second use; a
        // failed reply enables it again through OnInputChanged.
        useButton.isEnabled = false;
        ItemBag.Instance.UseItem(_itemId, 1, Utils.Hash("buy", false, "name", nameInput.value), OnRenamed);
    }

    public void OnGetAndUseClick()
    {
        if (_shopInfo == null || IllegalWordsUtils.WarningIllegalWords(nameInput.value))
            return;
        // Too little gold shows the top-up tip instead of a request.
        if (ItemBag.Instance.GetShopItemPrice(_shopInfo.internalId) > PlayerData.inst.hostPlayer.Currency)
        {
            Utils.ShowNotEnoughGoldTip();
            OnCloseClick();
            return;
        }
        getAndUseButton.isEnabled = false;
        ItemBag.Instance.BuyAndUseShopItem(_shopInfo.internalId, OnRenamed, Utils.Hash("buy", true, "name", nameInput.value));
    }

    private void OnRenamed(bool ret, object data)
    {
        // The reply can arrive after the popup has been destroyed or hidden; Unity's overloaded
        // null check catches the destroyed case.
        if (this == null || !IsShown)
            return;
        if (ret)
        {
            OnCloseClick();
        }
        else
        {
            OnInputChanged();
        }
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
