/*
 * A yes/no popup driven by the Parameter passed on open: its texts fill the labels, and its flags
 * show or hide the coin and time sections. Handlers wired once on create route button presses to
 * the caller's callbacks. Every button closes the popup first. Yes checks the player's gold
 * against coinCount only when showCoin is set. OnOpen must run before any press, since the
 * handlers read _param.
 */
using System;
using UnityEngine;
using UI;

/// <summary>
/// Two-button confirmation that can show a gold price (showCoin, coinCount). Yes closes the popup
/// and runs yesCallback when the player has the gold; without the gold it runs
/// notEnoughGoldCallBack, or shows the not-enough-gold tip. No runs noCallback.
/// </summary>
public class SuperDoubleButtonPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public string title;
        public string content;
        public string yes;
        public string no;
        public bool showCoin;
        /// <summary>
        /// Only toggles timeRoot; no time value is carried or shown.
        /// </summary>
        public bool showTime;
        public long coinCount;
        public Action yesCallback;
        public Action noCallback;
        public Action notEnoughGoldCallBack;
    }

    public UILabel titleLabel;
    public UILabel contentLabel;
    public UILabel yesLabel;
    public UILabel noLabel;
    public UIButton yesButton;
    public UIButton noButton;
    public UIButton closeButton;
    public GameObject coinRoot;
    public UILabel coinLabel;
    public GameObject timeRoot;

    private Parameter _param;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        // Clearing before adding keeps one handler per button even if OnCreate runs again on the
        // same instance.
        yesButton.onClick.Clear();
        EventDelegate.Add(yesButton.onClick, OnYesPressed);
        noButton.onClick.Clear();
        EventDelegate.Add(noButton.onClick, OnNoPressed);
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnClosePressed);
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        if (_param == null)
        {
            // A missing or other-typed parameter becomes an empty one: labels get null text, both
            // sections hide, and Yes and No only close.
            _param = new Parameter();
        }
        titleLabel.text = _param.title;
        contentLabel.text = _param.content;
        yesLabel.text = _param.yes;
        noLabel.text = _param.no;
        NGUITools.SetActive(coinRoot, _param.showCoin);
        NGUITools.SetActive(timeRoot, _param.showTime);
        // The price label is filled even when coinRoot is hidden.
        coinLabel.text = Utils.FormatThousands(_param.coinCount.ToString());
    }

    public void OnYesPressed()
    {
        // Closed before the gold check and callbacks, so whatever a callback opens appears after
        // this popup is gone.
        UIManager.inst.ClosePopup(ID, null);
        // With showCoin false the price is ignored and yesCallback always runs. Example: gold 90,
        // coinCount 100 and showCoin true take the not-enough-gold branch.
        if (_param.showCoin && PlayerData.inst.userData.currency.gold < _param.coinCount)
        {
            if (_param.notEnoughGoldCallBack != null)
            {
                _param.notEnoughGoldCallBack();
            }
            else
            {
                Utils.ShowNotEnoughGoldTip();
            }
            return;
        }
        if (_param.yesCallback != null)
        {
            _param.yesCallback();
        }
    }

    public void OnNoPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
        if (_param.noCallback != null)
        {
            _param.noCallback();
        }
    }

    public void OnClosePressed()
    {
        // The close button runs no callback, unlike No.
        UIManager.inst.ClosePopup(ID, null);
    }
}
