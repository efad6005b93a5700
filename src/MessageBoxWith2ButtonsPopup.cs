/*
 * Shows a two-button message box from the Parameter passed when it opens, and routes each button
 * to that parameter's callbacks. OnCreate wires the three buttons once and records where the two
 * buttons sit. OnOpen then reads the parameter, fills the labels and places the buttons from those
 * recorded positions. Both button handlers close the popup through UIManager before they invoke
 * their callback; the close button only closes it.
 */
using System;
using UnityEngine;
using UI;

/// <summary>
/// Two-button message box: title, text, a left and a right button. The left button runs
/// onLeftBtnClick and the right one onRightBtnClick, each after closing the popup.
/// inverseButtonPosition swaps the two buttons on screen.
/// </summary>
public class MessageBoxWith2ButtonsPopup : Popup
{
    /// <summary>
    /// Settings for one showing. A field left unset gives an empty label, or a button that only
    /// closes.
    /// </summary>
    public class Parameter : PopupParameter
    {
        public string titleString;
        public string contentString;
        public string leftLabelString;
        public string rightLabelString;
        public Action onLeftBtnClick;
        public Action onRightBtnClick;
        public bool inverseButtonPosition;
    }

    public UILabel titleLabel;
    public UILabel contentLabel;
    public UIButton leftButton;
    public UILabel leftLabel;
    public UIButton rightButton;
    public UILabel rightLabel;
    public UIButton closeButton;

    protected Parameter m_Param;

    private Vector3 _leftPosition;

    private Vector3 _rightPosition;

    /// <summary>
    /// Clear before Add keeps each button with exactly one handler, even if OnCreate runs again on
    /// the same object.
    /// </summary>
    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        leftButton.onClick.Clear();
        EventDelegate.Add(leftButton.onClick, OnLeftBtnClick);
        rightButton.onClick.Clear();
        EventDelegate.Add(rightButton.onClick, OnRightBtnClick);
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnCloseBtnClick);
        // The positions are captured here, before any OnOpen moves the buttons, so every later
        // swap starts from this layout and not from a previous showing's swap.
        _leftPosition = leftButton.transform.localPosition;
        _rightPosition = rightButton.transform.localPosition;
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        // A missing or wrong-typed parameter falls back to a blank Parameter, so m_Param is never
        // null after OnOpen and the click handlers can read it.
        m_Param = orgParam as Parameter;
        if (m_Param == null)
        {
            m_Param = new Parameter();
        }
        titleLabel.text = m_Param.titleString;
        contentLabel.text = m_Param.contentString;
        leftLabel.text = m_Param.leftLabelString;
        rightLabel.text = m_Param.rightLabelString;
        // With inverseButtonPosition true, the buttons exchange places but keep their own labels
        // and callbacks. With false, each returns to its recorded position.
        leftButton.transform.localPosition = m_Param.inverseButtonPosition ? _rightPosition : _leftPosition;
        rightButton.transform.localPosition = m_Param.inverseButtonPosition ? _leftPosition : _rightPosition;
    }

    public virtual void OnLeftBtnClick()
    {
        // The popup is closed first, so the callback runs after this popup has already been
        // closed.
        UIManager.inst.ClosePopup(ID, null);
        if (m_Param.onLeftBtnClick != null)
        {
            m_Param.onLeftBtnClick();
        }
    }

    public virtual void OnRightBtnClick()
    {
        UIManager.inst.ClosePopup(ID, null);
        if (m_Param.onRightBtnClick != null)
        {
            m_Param.onRightBtnClick();
        }
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
