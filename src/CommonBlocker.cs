using System;
using UnityEngine;
using UI;

/// <summary>
/// Blocking message box shown above everything by UIManager.ShowSystemBlocker("CommonBlocker"):
/// title, text and one button. The button hides the blocker and then runs buttonEvent.
/// </summary>
public class CommonBlocker : SystemBlocker
{
    public enum CommonBlockerType
    {
        confirmation
    }

    /// <summary>
    /// Display types (Parameter.displayType). All boxes the code shows use the confirmation layout
    /// with the text centred over one button, which every name below stands for.
    /// </summary>
    public static class TypeOfDisplay
    {
        public const int TYPE_CONFIRMATION_BOTH = 11;
    }

    public static class StandardBlocker_TextDisplayType
    {
        public const int EXPIRE = TypeOfDisplay.TYPE_CONFIRMATION_BOTH;
    }

    public static class CommonBlockerDisplayType
    {
        public const int CENTER_ALIGNED = TypeOfDisplay.TYPE_CONFIRMATION_BOTH;
    }

    public class Parameter : UIControler.UIParameter
    {
        public CommonBlockerType type = CommonBlockerType.confirmation;
        public int displayType = TypeOfDisplay.TYPE_CONFIRMATION_BOTH;
        public string title;
        public string descriptionText;
        public string buttonEventText;
        public Action buttonEvent;
    }

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UILabel buttonLabel;
    public UIButton button;

    private Parameter _param;

    public override void OnCreate(UIControler.UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        button.onClick.Clear();
        EventDelegate.Add(button.onClick, OnButtonPressed);
    }

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        if (_param == null)
        {
            _param = new Parameter();
        }
        titleLabel.text = _param.title;
        descriptionLabel.text = _param.descriptionText;
        buttonLabel.text = _param.buttonEventText;
    }

    public void OnButtonPressed()
    {
        Action callback = _param != null ? _param.buttonEvent : null;
        HideSelf();
        if (callback != null)
        {
            callback();
        }
    }
}
