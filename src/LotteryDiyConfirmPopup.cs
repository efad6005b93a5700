/*
 * Shows a one-button confirmation whose texts and two callbacks come from its Parameter. The
 * parameter is kept in OnOpen and applied in OnShow. Each of the two handlers closes the popup and
 * then runs its own callback.
 */
using System;
using UI;

/// <summary>
/// The DIY lottery's plain confirmation: title, text and one button; both the button and closing
/// run their callbacks.
/// </summary>
public class LotteryDiyConfirmPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public string title;
        public string content;
        public string buttonText;
        public Action onOkayButtonPressed;
        public Action onCloseButtonPressed;
    }

    public UILabel title;
    public UILabel content;
    public UILabel buttonText;

    private Parameter _param;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // A parameter of any other type leaves _param null. OnShow then writes no text, and both
        // buttons close the popup without a callback.
        _param = orgParam as Parameter;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (_param == null)
            return;
        if (title != null)
            title.text = _param.title;
        if (content != null)
            content.text = _param.content;
        if (buttonText != null)
            buttonText.text = _param.buttonText;
    }

    public void OnOkayButtonPressed()
    {
        // The callback is read before the popup is closed and run after it, so anything it opens
        // appears once this popup is already gone.
        Action callback = _param != null ? _param.onOkayButtonPressed : null;
        UIManager.inst.ClosePopup(ID);
        if (callback != null)
            callback();
    }

    public void OnCloseButtonPressed()
    {
        Action callback = _param != null ? _param.onCloseButtonPressed : null;
        UIManager.inst.ClosePopup(ID);
        if (callback != null)
            callback();
    }
}
