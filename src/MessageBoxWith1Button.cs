using System;
using UnityEngine;
using UI;

/// <summary>
/// Message box with a title, a text and one button. The button runs OkayCallback and closes the
/// box; OnCloseCallback runs whenever the box closes, by the button or by the close button.
/// </summary>
public class MessageBoxWith1Button : Popup
{
    public class Parameter : PopupParameter
    {
        public string Title;
        public string Content;
        public string Okay;
        public Action OkayCallback;
        public Action OnCloseCallback;
    }

    public UILabel titleLabel;
    public UILabel contentLabel;
    public UILabel okayLabel;
    public UIButton okayButton;
    public UIButton closeButton;

    private Parameter _param;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        okayButton.onClick.Clear();
        EventDelegate.Add(okayButton.onClick, OnOkayPressed);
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
        titleLabel.text = _param.Title;
        contentLabel.text = _param.Content;
        okayLabel.text = _param.Okay;
    }

    public override void OnClose(UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        if (_param != null && _param.OnCloseCallback != null)
        {
            _param.OnCloseCallback();
        }
    }

    public void OnOkayPressed()
    {
        if (_param.OkayCallback != null)
        {
            _param.OkayCallback();
        }
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
