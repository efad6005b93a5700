/*
 * Wires its three buttons once in OnCreate, clearing any handlers already on them. In OnOpen it
 * takes the parameter, setting labels only for non-null texts so others keep their prefab text.
 * The parameter is also read for which flags hide the close button. Only RightButtonClickCloseAll,
 * LonelyButton_PopupProtection and DarkBgNoCloseSetting change behaviour; the text and callback
 * bits are never tested.
 */
using System;
using UnityEngine;
using UI;

/// <summary>
/// Common popup with a title, a description, a left and a right button and a close button. Every
/// text and callback the parameter carries is shown and wired; setType adds the special
/// behaviours: RightButtonClickCloseAll closes every popup on the right button, and
/// LonelyButton_PopupProtection / DarkBgNoCloseSetting hide the close button so one of the two
/// buttons must be chosen. A button closes the popup and then runs its callback.
/// </summary>
public class DoubleButtonPopup : Popup
{
    [Flags]
    public enum SetType
    {
        None = 0,
        Title = 1 << 0,
        Description = 1 << 1,
        ButtonLeftText = 1 << 2,
        ButtonRightText = 1 << 3,
        ButtonLeftCallback = 1 << 4,
        ButtonRightCallback = 1 << 5,
        RightButtonClickCloseAll = 1 << 6,
        LonelyButton_PopupProtection = 1 << 7,
        DarkBgNoCloseSetting = 1 << 8,
        DescriptionChangeToAccount = 1 << 9,

        /// <summary>
        /// The remaining names only combine the bits above. For example, LEFT_RIGHT_BUTTON is 4 | 8
        /// | 16 | 32 = 60 and SetAll is 63.
        /// </summary>
        TitleText = Title,
        SetTitle = Title,
        SetDescription = Description,
        SetLeftButtonText = ButtonLeftText,
        SetRightButtonText = ButtonRightText,
        LeftButtonClickEvent = ButtonLeftCallback,
        RightButtonClickEvent = ButtonRightCallback,
        LeftButton = ButtonLeftText | ButtonLeftCallback,
        RightButton = ButtonRightText | ButtonRightCallback,
        LEFT_RIGHT_BUTTON = LeftButton | RightButton,
        SetAll = Title | Description | LEFT_RIGHT_BUTTON
    }

    public class Parameter : PopupParameter
    {
        /// <summary>
        /// With the default SetAll no behaviour flag is set, so the close button shows and the
        /// right button closes only this popup.
        /// </summary>
        public SetType setType = SetType.SetAll;
        public string title;
        public string description;
        public string leftButtonText;
        public string rightButtonText;
        public Action leftButtonClickEvent;
        public Action rightButtonClickEvent;
        public Action closeButtonCallbackEvent;
    }

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UIButton leftButton;
    public UILabel leftButtonLabel;
    public UIButton rightButton;
    public UILabel rightButtonLabel;
    public UIButton closeButton;

    private Parameter _param;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        // Clearing first leaves exactly one handler per button, whatever the prefab carried.
        leftButton.onClick.Clear();
        EventDelegate.Add(leftButton.onClick, OnLeftButtonPressed);
        rightButton.onClick.Clear();
        EventDelegate.Add(rightButton.onClick, OnRightButtonPressed);
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnCloseButtonPressed);
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        if (_param == null)
        {
            // A missing parameter becomes an empty one, so labels keep their prefab text and
            // buttons only close.
            _param = new Parameter();
        }
        if (_param.title != null)
        {
            titleLabel.text = _param.title;
        }
        if (_param.description != null)
        {
            descriptionLabel.text = _param.description;
        }
        if (_param.leftButtonText != null)
        {
            leftButtonLabel.text = _param.leftButtonText;
        }
        if (_param.rightButtonText != null)
        {
            rightButtonLabel.text = _param.rightButtonText;
        }
        // For example, setType SetAll | DarkBgNoCloseSetting is 319, and 319 & 384 is 256, which
        // is non-zero, so the close button is hidden.
        bool mustChoose = (_param.setType & (SetType.LonelyButton_PopupProtection | SetType.DarkBgNoCloseSetting)) != 0;
        NGUITools.SetActive(closeButton.gameObject, !mustChoose);
    }

    public void OnLeftButtonPressed()
    {
        // The popup is closed before the callback runs, so a callback that opens another popup is
        // not closed with this one.
        UIManager.inst.ClosePopup(ID, null);
        if (_param.leftButtonClickEvent != null)
        {
            _param.leftButtonClickEvent();
        }
    }

    public void OnRightButtonPressed()
    {
        // With the flag every open popup is closed, not just this one, before the right callback
        // runs.
        if ((_param.setType & SetType.RightButtonClickCloseAll) != 0)
        {
            UIManager.inst.CloseAllPopup(null);
        }
        else
        {
            UIManager.inst.ClosePopup(ID, null);
        }
        if (_param.rightButtonClickEvent != null)
        {
            _param.rightButtonClickEvent();
        }
    }

    public void OnCloseButtonPressed()
    {
        // Runs closeButtonCallbackEvent after closing; only the close button uses this callback.
        UIManager.inst.ClosePopup(ID, null);
        if (_param.closeButtonCallbackEvent != null)
        {
            _param.closeButtonCallbackEvent();
        }
    }
}
