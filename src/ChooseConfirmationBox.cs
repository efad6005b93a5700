using System;
using UnityEngine;
using UI;

/// <summary>
/// Common confirmation box (UIManager.ShowConfirmationBox, or opened by name with a Parameter):
/// title, message and either one centred button (ButtonState.OK_CENTER) or a left and a right
/// button. A button closes the box and then runs its handler; the close button runs closeHandler.
/// </summary>
public class ChooseConfirmationBox : Popup
{
    /// <summary>
    /// Button layout. OK_CENTER shows one centred button with the left text and handler; every
    /// other state shows the left and the right button.
    /// </summary>
    public enum ButtonState
    {
        OK_CENTER,
        Normal,
        Two,
        both,
        bothBtn,
        Shown,
        Right,
        YesNo,
        YESNO_BTN_IN_GROUP,
        OKCancelButton,
        OKCANCEL_BUTTON,
        OKAndCANCEL,
        CNACEL_AND_OK,
        BS_Always
    }

    public class Parameter : PopupParameter
    {
        public string title;
        public string message;
        public string yesOrOklabel_left;
        public string nolabel_right;
        public ButtonState buttonState = ButtonState.OK_CENTER;
        public Action yesOrOkHandler_left;
        public Action yesOrOkHandler_right;
        public Action closeHandler;
    }

    public UILabel titleLabel;
    public UILabel messageLabel;
    public UIButton centerButton;
    public UILabel centerButtonLabel;
    public UIButton leftButton;
    public UILabel leftButtonLabel;
    public UIButton rightButton;
    public UILabel rightButtonLabel;
    public UIButton closeButton;

    private Parameter _param;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        centerButton.onClick.Clear();
        EventDelegate.Add(centerButton.onClick, OnLeftButtonPressed);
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
            _param = new Parameter();
        }
        titleLabel.text = _param.title;
        messageLabel.text = _param.message;
        bool single = _param.buttonState == ButtonState.OK_CENTER;
        NGUITools.SetActive(centerButton.gameObject, single);
        NGUITools.SetActive(leftButton.gameObject, !single);
        NGUITools.SetActive(rightButton.gameObject, !single);
        centerButtonLabel.text = _param.yesOrOklabel_left;
        leftButtonLabel.text = _param.yesOrOklabel_left;
        rightButtonLabel.text = _param.nolabel_right;
    }

    public void OnLeftButtonPressed()
    {
        CloseAndRun(_param.yesOrOkHandler_left);
    }

    public void OnRightButtonPressed()
    {
        CloseAndRun(_param.yesOrOkHandler_right);
    }

    public void OnCloseButtonPressed()
    {
        CloseAndRun(_param.closeHandler);
    }

    /// <summary>
    /// The box closes before the handler runs, so the handler can open the next screen on top.
    /// </summary>
    private void CloseAndRun(Action handler)
    {
        UIManager.inst.ClosePopup(ID, null);
        if (handler != null)
        {
            handler();
        }
    }
}
