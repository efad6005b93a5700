/*
 * Shows one sellable stack on the trading hall shelf: its icon, count, enhancement and cooldown
 * marker. Pressing it checks the stack in order, by cooldown, shelf capacity, and for hero or
 * dragon knight gear whether it is equipped or holds gems. Each failed check shows its own toast
 * and stops. It then opens TradingHallSellPopup, whose success callback is forwarded to
 * OnShelfGoodSuccess for the owning view.
 */
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
///Trading hall shelf item unit
/// </summary>
public class TradingHallShelfGoodSlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIconRenderer;
    [SerializeField]
    private UILabel _labelItemCount;
    [SerializeField]
    private UILabel _labelEquipmentEnhanced;
    [SerializeField]
    private GameObject _objCooldown;
    private TradingHallData.SellGoodData _sellGoodData = null;

    public System.Action OnShelfGoodSuccess;

    public void SetData(TradingHallData.SellGoodData sellGoodData)
    {
        _sellGoodData = sellGoodData;
        UpdateUI();
    }

    public void OnShelfGoodPressed()
    {
        if(_sellGoodData == null)
        {
            return;
        }
        //Cooling commodities cannot be put on the shelves
        if(_sellGoodData.IsCooldown)
        {
            var para = new System.Collections.Generic.Dictionary<string, string>();
            // The remaining cooldown is the stack's CooldownTime minus the current server
            // timestamp, converted to days and inserted as text parameter "0".
            para.Add("0", TradingHallPayload.Instance.HowManyDays(_sellGoodData.CooldownTime - NetServerTime.inst.ServerTimestamp).ToString());
            UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("exchange_hall_item_frozen_description", para));
            return;
        }
        //Determine the number of items on the shelf
        if(TradingHallPayload.Instance.CurrentShelfCount >= TradingHallPayload.Instance.MaxShelfCount)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_exchange_hall_listed_items_limit"));
            return;
        }

        //Determine whether a piece of equipment is equipped or embedded with a gem
        BagType bagType = TradingHallPayload.Instance.GetBagType(_sellGoodData.ExchangeId);
        if (bagType == BagType.Hero || bagType == BagType.DragonKnight)
        {
            var equipmentData = DB.DBManager.inst.GetInventory(bagType).GetMyItemByItemID(_sellGoodData.EquipmentId);
            if (equipmentData != null)
            {
                if (equipmentData.isEquipped)
                {
                    UIManager.inst.toast.Show(Utils.XLAT("toast_exchange_hall_cannot_sell_equipped"));
                    return;
                }
                if (equipmentData.inlaidGems.GetAllGemData().Count > 0)
                {
                    UIManager.inst.toast.Show(Utils.XLAT("toast_exchange_hall_cannot_sell_embedded"));
                    return;
                }
            }
        }

        // isResell is left false, so the popup lets the player choose an amount from the stack.
        UIManager.inst.OpenPopup("TradingHall/TradingHallSellPopup", new TradingHallSellPopup.Parameter()
        {
            sellGoodData = _sellGoodData,
            onSellSuccess = () =>
            {
                if(OnShelfGoodSuccess != null)
                {
                    OnShelfGoodSuccess();
                }
            }
        });
    }

    /// <summary>
    /// A press starts a delayed item tip, and OnItemRelease stops it, so only a held press shows
    /// it; OnItemClick shows the tip at once.
    /// </summary>
    public void OnItemPress()
    {
        if (_sellGoodData == null)
        {
            return;
        }
        int equipmentEnhanced = _sellGoodData.EquipmentEnhanced;
        Utils.DelayShowTip(_sellGoodData.ItemId, transform, _sellGoodData.EquipmentId,0, equipmentEnhanced);
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }

    public void OnItemClick()
    {
        if (_sellGoodData == null)
        {
            return;
        }
        int equipmentEnhanced = _sellGoodData.EquipmentEnhanced;
        Utils.ShowItemTip(_sellGoodData.ItemId, transform, _sellGoodData.EquipmentId, 0,equipmentEnhanced);
    }

    private void UpdateUI()
    {
        if(_sellGoodData == null)
        {
            return;
        }
        _itemIconRenderer.SetData(_sellGoodData.ItemId, string.Empty, true);
        _labelItemCount.text = _sellGoodData.Amount.ToString();
        if(_sellGoodData.EquipmentEnhanced > 0)
        {
            _labelEquipmentEnhanced.text = "+" + _sellGoodData.EquipmentEnhanced.ToString();
        }
        else
        {
            _labelEquipmentEnhanced.text = string.Empty;
        }

        // The cooldown marker follows IsCooldown on each SetData call.
        NGUITools.SetActive(_objCooldown, _sellGoodData.IsCooldown);
    }
}
