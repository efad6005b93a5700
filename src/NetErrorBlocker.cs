/*
 * Fills a full-screen error box from a Parameter and turns each button into hiding the box,
 * followed by one callback. OnCreate wires the four buttons once. OnOpen reads the parameter and
 * shows either the centre button alone or the left and right pair. All presses go through Finish,
 * which hides the box first and then runs the chosen callback, so whatever the callback does
 * happens after the box is hidden.
 */
using System;
using UnityEngine;
using UI;

/// <summary>
/// Network error box shown above everything by UIManager.ShowNetErrorBox: title, text and one
/// centred button (OK_CENTER) or a left and a right button. A button hides the blocker and runs
/// its callback; the close button runs closeCallback.
/// </summary>
public class NetErrorBlocker : SystemBlocker
{
    public enum ButtonState
    {
        OK_CENTER,
        LEFT_AND_RIGHT
    }

    public class Parameter : UIControler.UIParameter
    {
        public string title;
        public string content;
        public string leftButtonText;
        public string rightButtonText;
        /// <summary>
        /// Defaults to the single centred button; only LEFT_AND_RIGHT shows the pair.
        /// </summary>
        public ButtonState buttonState = ButtonState.OK_CENTER;
        public Action leftCallback;
        public Action rightCallback;
        public Action closeCallback;
    }

    public UILabel titleLabel;
    public UILabel contentLabel;
    public UIButton centerButton;
    public UILabel centerButtonLabel;
    public UIButton leftButton;
    public UILabel leftButtonLabel;
    public UIButton rightButton;
    public UILabel rightButtonLabel;
    public UIButton closeButton;

    private Parameter _param;

    public override void OnCreate(UIControler.UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        centerButton.onClick.Clear();
        // The centre button shares the left handler, so in OK_CENTER mode it runs leftCallback.
        EventDelegate.Add(centerButton.onClick, OnLeftPressed);
        leftButton.onClick.Clear();
        EventDelegate.Add(leftButton.onClick, OnLeftPressed);
        rightButton.onClick.Clear();
        EventDelegate.Add(rightButton.onClick, OnRightPressed);
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnClosePressed);
    }

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        // A null or foreign parameter becomes an empty one, which keeps _param non-null for the
        // press handlers.
        _param = orgParam as Parameter;
        if (_param == null)
        {
            _param = new Parameter();
        }
        titleLabel.text = _param.title;
        contentLabel.text = _param.content;
        // Exactly one layout is active: the centre button alone when single, the left and right
        // pair when not.
        bool single = _param.buttonState == ButtonState.OK_CENTER;
        NGUITools.SetActive(centerButton.gameObject, single);
        NGUITools.SetActive(leftButton.gameObject, !single);
        NGUITools.SetActive(rightButton.gameObject, !single);
        // The centre label reuses leftButtonText, matching its use of leftCallback. All three
        // labels are set, whichever layout is visible.
        centerButtonLabel.text = _param.leftButtonText;
        leftButtonLabel.text = _param.leftButtonText;
        rightButtonLabel.text = _param.rightButtonText;
    }

    public void OnLeftPressed()
    {
        Finish(_param.leftCallback);
    }

    public void OnRightPressed()
    {
        Finish(_param.rightCallback);
    }

    public void OnClosePressed()
    {
        Finish(_param.closeCallback);
    }

    /// <summary>
    /// Hides the blocker, then runs the callback if one was given; a null callback only hides.
    /// </summary>
    private void Finish(Action callback)
    {
        HideSelf();
        if (callback != null)
        {
            callback();
        }
    }
}
