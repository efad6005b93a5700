/*
 * Shows the crossing item the move needs, how many the player owns and the shop price, and offers
 * either use or buy-and-use. Both paths close the popup first and pass the stored request to
 * ItemBag. The result reaches OnResult, which hands it to the opener's onConfirm.
 */
using System;
using System.Collections;
using UI;
using UnityEngine;

/// <summary>
/// Confirms moving the city into another kingdom (the "invade" circle on a foreign kingdom's
/// tile). It shows the target and the crossing item the move spends; using it, or buying and using
/// it, places the city with the opener's request (kingdom_id, map_x, map_y), and the opener's
/// callback gets the answer.
/// </summary>
public class ForceTeleportPopup : Popup
{
    /// <summary>
    /// This bag item is spent when one is owned; SHOP_ITEM_ID is the shop entry bought in its
    /// place.
    /// </summary>
    public const string ITEM_ID = "item_excalibur_war_tele";
    public const string SHOP_ITEM_ID = "shopitem_excalibur_war_tele";

    public class Parameter : Popup.PopupParameter
    {
        public Hashtable request;
        public Action<bool, object> onConfirm;
    }

    public UILabel titleLabel;
    public UILabel contentLabel;
    public UILabel targetLabel;
    public UILabel ownCountLabel;
    public UILabel priceLabel;
    public UIButton useButton;
    public UIButton buyAndUseButton;

    Parameter m_Parameter;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // A missing or foreign parameter becomes an empty one, and request is never null after
        // this, so Value and the ItemBag calls always get a table.
        m_Parameter = orgParam as Parameter ?? new Parameter();
        if (m_Parameter.request == null)
        {
            m_Parameter.request = new Hashtable();
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
    }

    void UpdateUI()
    {
        if (titleLabel != null)
        {
            titleLabel.text = Utils.XLAT("id_uppercase_teleport");
        }
        if (contentLabel != null)
        {
            contentLabel.text = Utils.XLAT("teleport_adv_confirm");
        }
        if (targetLabel != null)
        {
            // Keys missing from the request read as empty strings here.
            targetLabel.text = MapUtils.GetCoordinateString(Value("kingdom_id"), Value("map_x"), Value("map_y"));
        }
        long owned = ItemBag.Instance.GetItemCount(ITEM_ID);
        if (ownCountLabel != null)
        {
            ownCountLabel.text = owned.ToString();
        }
        if (priceLabel != null)
        {
            priceLabel.text = ItemBag.Instance.GetShopItemPrice(SHOP_ITEM_ID).ToString();
        }
        if (useButton != null)
        {
            // Exactly one button shows: use when at least one item is owned, buy-and-use when none
            // are.
            useButton.gameObject.SetActive(owned > 0);
        }
        if (buyAndUseButton != null)
        {
            buyAndUseButton.gameObject.SetActive(owned <= 0);
        }
    }

    string Value(string key)
    {
        return m_Parameter != null && m_Parameter.request.ContainsKey(key) && m_Parameter.request[key] != null
            ? m_Parameter.request[key].ToString() : string.Empty;
    }

    public void OnUseClicked()
    {
        // Held in a local so the result goes to this open's onConfirm even if a later OnOpen
        // replaces m_Parameter.
        Parameter parameter = m_Parameter;
        Close();
        ItemBag.Instance.UseItem(ITEM_ID, parameter.request, (ret, data) => OnResult(parameter, ret, data));
    }

    public void OnBuyAndUseClicked()
    {
        // When the purchase check fails, the popup stays open and nothing is sent.
        if (!ItemBag.Instance.CheckCanBuyShopItem(SHOP_ITEM_ID, true))
        {
            return;
        }
        Parameter parameter = m_Parameter;
        Close();
        ItemBag.Instance.BuyAndUseShopItem(SHOP_ITEM_ID, parameter.request, (ret, data) => OnResult(parameter, ret, data));
    }

    public void OnCloseClicked()
    {
        Close();
    }

    /// <summary>
    /// Static and given the parameter directly, so it needs nothing from the closed popup; with no
    /// onConfirm, the result is dropped.
    /// </summary>
    static void OnResult(Parameter parameter, bool ret, object data)
    {
        if (parameter.onConfirm != null)
        {
            parameter.onConfirm(ret, data);
        }
    }
}
