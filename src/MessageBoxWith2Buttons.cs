/*
 * OnCreate wires the three buttons once, clearing earlier handlers first so that each button runs
 * only this popup's method. OnOpen stores the parameter, falling back to an empty one so later
 * presses never read a null field, then fills the labels and button colours. Yes and no both go
 * through CloseAndRun, which closes the popup and then runs the chosen callback. The close button
 * only closes and runs neither callback.
 */
using System;
using UnityEngine;
using UI;

/// <summary>
/// Message box with a title, a text and a yes and a no button, coloured by Style (first colour on
/// the yes button, second on the no button). Either button closes the box and runs its callback.
/// </summary>
public class MessageBoxWith2Buttons : Popup
{
    public enum Style
    {
        BlueRed,
        BlueGreen,
        RedBlue
    }

    public class Parameter : PopupParameter
    {
        public string title;
        public string content;
        public string yes;
        public string no;
        public Action yesCallback;
        public Action noCallback;
        /// <summary>
        /// A caller who sets no style gets blue yes and red no.
        /// </summary>
        public Style style = Style.BlueRed;
    }

    private static readonly Color Blue = new Color(0.25f, 0.5f, 0.9f, 1f);
    private static readonly Color Red = new Color(0.85f, 0.25f, 0.2f, 1f);
    private static readonly Color Green = new Color(0.3f, 0.75f, 0.3f, 1f);

    public UILabel titleLabel;
    public UILabel contentLabel;
    public UILabel yesLabel;
    public UILabel noLabel;
    public UIButton yesButton;
    public UIButton noButton;
    public UIButton closeButton;

    protected Parameter m_Parameter;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        // Clear runs before each Add, so a handler set on the button elsewhere does not also fire.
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
        m_Parameter = orgParam as Parameter;
        if (m_Parameter == null)
        {
            // This fallback has null texts and callbacks, so pressing yes or no just closes the
            // popup.
            m_Parameter = new Parameter();
        }
        titleLabel.text = m_Parameter.title;
        contentLabel.text = m_Parameter.content;
        yesLabel.text = m_Parameter.yes;
        noLabel.text = m_Parameter.no;
        switch (m_Parameter.style)
        {
            case Style.BlueGreen:
                yesButton.defaultColor = Blue;
                noButton.defaultColor = Green;
                break;
            case Style.RedBlue:
                yesButton.defaultColor = Red;
                noButton.defaultColor = Blue;
                break;
            // BlueRed lands here, and so does any integer cast to Style outside the named values.
            default:
                yesButton.defaultColor = Blue;
                noButton.defaultColor = Red;
                break;
        }
    }

    public void OnYesPressed()
    {
        CloseAndRun(m_Parameter.yesCallback);
    }

    public void OnNoPressed()
    {
        CloseAndRun(m_Parameter.noCallback);
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void CloseAndRun(Action callback)
    {
        // The popup is closed first, so a callback that opens another popup runs after this one is
        // already gone.
        UIManager.inst.ClosePopup(ID, null);
        if (callback != null)
        {
            callback();
        }
    }
}
