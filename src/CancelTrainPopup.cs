/*
 * Fills five labels from localization keys and keeps the yes and no actions and a building id,
 * which the caller can read back through BuildingID. Initialize may run again on the same
 * instance. The buttons are wired only on the first call, so later calls just swap the texts and
 * actions. Both buttons close through PopupManager before running their action.
 */
using System;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Asks whether to cancel the training (or trap building) of a building: title, description and
/// warning texts, and yes/no that run the caller's handlers and close. Opened through PopupManager
/// ("CancelTrainConfirmPopup").
/// </summary>
public class CancelTrainPopup : MonoBehaviour
{
    public UILabel m_Title;
    public UILabel m_Description;
    public UILabel m_Warning;
    public UILabel m_YesLabel;
    public UILabel m_NoLabel;
    public UIButton m_YesButton;
    public UIButton m_NoButton;

    private Action _onYes;
    private Action _onNo;
    private long _buildingId;
    private bool _wired;

    public long BuildingID
    {
        get { return _buildingId; }
    }

    public void Initialize(string titleId, string descriptionId, string warningId, string yesId, string noId, Action onYes, Action onNo, long buildingId)
    {
        _onYes = onYes;
        _onNo = onNo;
        _buildingId = buildingId;
        SetText(m_Title, titleId);
        SetText(m_Description, descriptionId);
        SetText(m_Warning, warningId);
        SetText(m_YesLabel, yesId);
        SetText(m_NoLabel, noId);
        // _wired stops a second Initialize from adding the handlers twice, which would run each
        // action twice per click.
        if (!_wired)
        {
            _wired = true;
            if (m_YesButton != null)
            {
                EventDelegate.Add(m_YesButton.onClick, OnYesPressed);
            }
            if (m_NoButton != null)
            {
                EventDelegate.Add(m_NoButton.onClick, OnNoPressed);
            }
        }
    }

    private static void SetText(UILabel label, string id)
    {
        if (label != null)
        {
            // A null or empty key gives an empty label without a lookup.
            label.text = string.IsNullOrEmpty(id) ? string.Empty : ScriptLocalization.Get(id, true);
        }
    }

    public void OnYesPressed()
    {
        // Copied first because Close runs before the action.
        Action onYes = _onYes;
        Close();
        if (onYes != null)
        {
            onYes();
        }
    }

    public void OnNoPressed()
    {
        Action onNo = _onNo;
        Close();
        if (onNo != null)
        {
            onNo();
        }
    }

    public void Close()
    {
        PopupManager.Instance.Close(this);
    }
}
