/*
 * Shows fixed cancel-healing texts. The caller hands the cancel action in through Init; yes closes
 * the popup and then runs that action, while no only closes.
 */
using System;
using UI;

/// <summary>
/// Asks whether to cancel the running healing; yes runs the caller's cancel.
/// </summary>
public class CancelHealConfirmPopup : Popup
{
    public UILabel m_Title;
    public UILabel m_Content;
    public UIButton m_YesButton;
    public UIButton m_NoButton;

    private Action _onConfirmed;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        if (m_YesButton != null)
        {
            // Buttons are wired once at creation, not on each show, so the handlers do not pile
            // up.
            EventDelegate.Add(m_YesButton.onClick, OnYesPressed);
        }
        if (m_NoButton != null)
        {
            EventDelegate.Add(m_NoButton.onClick, OnNoPressed);
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (m_Title != null)
        {
            m_Title.text = Utils.XLAT("hospital_uppercase_cancel_healing");
        }
        if (m_Content != null)
        {
            m_Content.text = Utils.XLAT("hospital_cancel_healing_description");
        }
    }

    public void Init(Action onConfirmed)
    {
        // Must be called for yes to do anything; with a null action, yes only closes.
        _onConfirmed = onConfirmed;
    }

    public void OnYesPressed()
    {
        // Kept in a local before Close, so the action still runs after the popup is gone.
        Action confirmed = _onConfirmed;
        Close();
        if (confirmed != null)
        {
            confirmed();
        }
    }

    public void OnNoPressed()
    {
        Close();
    }
}
