using System;
using UnityEngine;
using UI;

/// <summary>
/// Common popup with a title, a description, one button and a close button. The button closes the
/// popup and runs buttonClickEvent; the close button runs closeButtonCallbackEvent.
/// </summary>
public class SingleButtonPopup : Popup
{
    [Flags]
    public enum SetType
    {
        None = 0,
        /// <summary>
        /// A notice about the target of an action: no close button, the player acknowledges it
        /// with the button.
        /// </summary>
        SheDuiTarget = 1 << 0
    }

    public class Parameter : PopupParameter
    {
        public SetType setType = SetType.None;
        public string title;
        public string description;
        public string buttonText;
        public Action buttonClickEvent;
        public Action closeButtonCallbackEvent;
    }

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UIButton button;
    public UILabel buttonLabel;
    public UIButton closeButton;

    private Parameter _param;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        button.onClick.Clear();
        EventDelegate.Add(button.onClick, OnButtonPressed);
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnCloseButtonPressed);
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        if (_param == null)
        {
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
        if (_param.buttonText != null)
        {
            buttonLabel.text = _param.buttonText;
        }
        NGUITools.SetActive(closeButton.gameObject, (_param.setType & SetType.SheDuiTarget) == 0);
    }

    public void OnButtonPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
        if (_param.buttonClickEvent != null)
        {
            _param.buttonClickEvent();
        }
    }

    public void OnCloseButtonPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
        if (_param.closeButtonCallbackEvent != null)
        {
            _param.closeButtonCallbackEvent();
        }
    }
}
