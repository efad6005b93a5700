/*
 * Keeps the price in _gold and, for a timed cost, an end time equal to server time plus lefttime.
 * OnSecond is hooked in OnShow and unhooked in OnHide; each second it prices the remaining time
 * again and closes the popup when the time is up. Refresh redraws the price and the time left.
 * Confirm and close both close the popup before running their callbacks.
 */
using System;
using UnityEngine;
using UI;

/// <summary>
/// Asks before spending gold, mostly to finish a timer at once. With lefttime set it counts the
/// time down every second and prices the rest again (ItemBag.CalculateCost with unitprice, less
/// freetime). Confirm runs confirmButtonClickEvent when the player has the gold, otherwise
/// confirmButtonGoldNotEnoughClickEvent (or the not-enough-gold tip); close runs
/// closeButtonCallbackEvent.
/// </summary>
public class GoldConsumePopup : Popup
{
    public class Parameter : PopupParameter
    {
        public string description;
        public long goldNum;
        public long lefttime;
        public long freetime;
        public int unitprice;
        public Action confirmButtonClickEvent;
        public Action confirmButtonGoldNotEnoughClickEvent;
        public Action closeButtonCallbackEvent;
    }

    public UILabel descriptionLabel;
    public UILabel goldLabel;
    public UILabel timeLabel;
    public UIButton confirmButton;
    public UIButton closeButton;

    private Parameter _param;

    /// <summary>
    /// Server timestamp at which the timer ends; it is used only when lefttime is above zero.
    /// </summary>
    private long _endTime;

    /// <summary>
    /// The price the confirm check uses; it starts at goldNum and, for a timed cost, is replaced
    /// each second.
    /// </summary>
    private long _gold;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        // Cleared before adding, so each button ends up with exactly this one handler.
        confirmButton.onClick.Clear();
        EventDelegate.Add(confirmButton.onClick, OnConfirmPressed);
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnClosePressed);
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        if (_param == null)
        {
            _param = new Parameter();
        }
        descriptionLabel.text = _param.description;
        _gold = _param.goldNum;
        _endTime = NetServerTime.inst.ServerTimestamp + _param.lefttime;
        NGUITools.SetActive(timeLabel.gameObject, _param.lefttime > 0);
        Refresh();
    }

    public override void OnShow(UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        // Removed before adding, so showing the popup twice does not make OnSecond run twice a
        // second.
        Oscillator.Instance.secondEvent -= OnSecond;
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void OnHide(UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    private void OnSecond(int serverTime)
    {
        // An untimed popup keeps goldNum as its price.
        if (_param.lefttime <= 0)
        {
            return;
        }
        long left = _endTime - NetServerTime.inst.ServerTimestamp;
        if (left <= 0)
        {
            // The timer ran out: nothing is left to pay for.
            UIManager.inst.ClosePopup(ID, null);
            return;
        }
        // Only time beyond freetime is charged: with 600 seconds left and freetime 300, the cost
        // of 300 seconds at unitprice is charged, and with 200 seconds left the charged time is 0.
        _gold = ItemBag.CalculateCost(Math.Max(0, left - _param.freetime), _param.unitprice);
        Refresh();
    }

    private void Refresh()
    {
        goldLabel.text = Utils.FormatThousands(_gold.ToString());
        if (_param.lefttime > 0)
        {
            // Clamped to 0 so a late tick never shows a negative time.
            long left = Math.Max(0, _endTime - NetServerTime.inst.ServerTimestamp);
            timeLabel.text = Utils.FormatTime((int)left, false, false, true);
        }
    }

    public void OnConfirmPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
        // Compared with the latest recomputed price, not with the goldNum the popup opened with.
        if (PlayerData.inst.userData.currency.gold < _gold)
        {
            if (_param.confirmButtonGoldNotEnoughClickEvent != null)
            {
                _param.confirmButtonGoldNotEnoughClickEvent();
            }
            else
            {
                Utils.ShowNotEnoughGoldTip();
            }
            return;
        }
        if (_param.confirmButtonClickEvent != null)
        {
            _param.confirmButtonClickEvent();
        }
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
        // This callback runs only from the close button; the automatic close when the timer runs
        // out runs no callback.
        if (_param.closeButtonCallbackEvent != null)
        {
            _param.closeButtonCallbackEvent();
        }
    }
}
