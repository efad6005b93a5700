/*
 * Shows one item that a player with the right permission can move into the alliance store, paying
 * in alliance sacrifice crystals. SetData stores the shop entry and redraws the slot. UpdateUI and
 * the click handler both use IsLocked and CanBuy, which compare the entry with the player's
 * alliance level and crystal balance. A click opens the purchase popup in pick mode only once the
 * level, balance and permission checks all pass; otherwise a toast names the first check that
 * failed.
 */
using UnityEngine;
using System.Collections.Generic;
using Logger = DP.Logger;
using DG.Tweening;
using Zaldania;
using UI;
using I2.Loc;

public class ValhallaStorePickSlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIcon;
    [SerializeField]
    private UILabel _labelItemName;
    [SerializeField]
    private UITexture _textureItemNeed;
    [SerializeField]
    private UILabel _labelItemNeed;
    [SerializeField]
    private UILabel _labelCondition;
    [SerializeField]
    private UIButton _buttonPick;
    [SerializeField]
    private UISprite _spriteLock;

    /// <summary>
    /// Entry set by SetData; until then it is null, so UpdateUI does nothing and IsLocked reports
    /// the slot as locked.
    /// </summary>
    private AllianceHeroHallShopInfo _shopInfo;
    private Color _buttonCoinOriginColor;
    private bool _buttonCoinOriginColorCaptured;

    public void SetData(AllianceHeroHallShopInfo shopInfo)
    {
        _shopInfo = shopInfo;
        // The original label colour is captured on the first SetData, before UpdateUI may turn it red.
        if (!_buttonCoinOriginColorCaptured)
        {
            _buttonCoinOriginColor = _labelItemNeed.color;
            _buttonCoinOriginColorCaptured = true;
        }
        UpdateUI();
    }

    /// <summary>
    /// The checks run in a fixed order (level, then crystals, then permission), so only the first
    /// failing reason is shown.
    /// </summary>
    public void OnPickItemClick()
    {
        if (IsLocked())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_store_insufficient_level"), null, 3f, false);
        }
        else if(!CanBuy())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_store_not_enough"), null, 3f, false);
        }
        else if(!ValhallaPayload.Instance.HasValhallaStorePickPermission())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_store_insufficient_permission"), null, 3f, false);
        }
        else
        {
            // maxCount keeps its default because the pick path of the purchase popup sizes its
            // range from the crystal balance alone.
            UIManager.inst.OpenPopup("Valhalla/ValhallaStorePurchasePopup", new ValhallaStorePurchasePopup.Parameter()
            {
                isPick2Store = true,                               
                shopInfo = _shopInfo,
            });
        }
    }

    private void UpdateUI()
    {
        if (_shopInfo == null)
            return;

        _itemIcon.SetData(_shopInfo.itemId, string.Empty, true, 0);
        var itemInfo = ConfigManager.inst.DB_Items.GetItem(_shopInfo.itemId);
        if (itemInfo != null)
        {
            _labelItemName.text = itemInfo.LocName;
            EquipmentManager.Instance.ConfigQualityLabelWithColor(_labelItemName, itemInfo.Quality); 
        }

        BuilderFactory.Instance.HandyBuild(_textureItemNeed, ValhallaPayload.Instance.SacrificeCrystalImagePath, null);
        _labelItemNeed.text = Utils.FormatThousands(_shopInfo.sacrificeCrystalPrice.ToString());
        var paramDict = new Dictionary<string, string>();
        paramDict["num"] = _shopInfo.allianceLv.ToString();
        _labelCondition.text = ScriptLocalization.GetWithPara("item_alliance_store_requirement_description", paramDict, true);

        // All three toggled objects are hidden first, so a slot reused with a new entry never
        // keeps the widgets of its previous state.
        NGUITools.SetActive(_buttonPick.gameObject, false);
        NGUITools.SetActive(_labelCondition.gameObject, false);
        NGUITools.SetActive(_spriteLock.gameObject, false);
        if (IsLocked())
        {
            NGUITools.SetActive(_labelCondition.gameObject, true);
            NGUITools.SetActive(_spriteLock.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(_buttonPick.gameObject, true);
            // Red marks a price above the current crystal balance; otherwise the colour captured
            // in SetData is restored.
            _labelItemNeed.color = CanBuy() ? _buttonCoinOriginColor : Color.red;
        }
    }

    private bool CanBuy()
    {
        if (_shopInfo != null)
        {
            // A balance equal to the price counts as affordable, e.g. price 200 with 200 crystals
            // returns true.
            return _shopInfo.sacrificeCrystalPrice <= PlayerData.inst.allianceData.SacrificeCrystal;
        }

        return false;
    }

    private bool IsLocked()
    {
        if (_shopInfo != null && PlayerData.inst.allianceData != null)
        {
            return _shopInfo.allianceLv > PlayerData.inst.allianceData.allianceLevel;
        }

        // Without an entry or alliance data the slot is treated as locked.
        return true;
    }
}
