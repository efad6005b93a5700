/*
 * Shows a title and detail text passed in at open, and closes itself through the UI manager when
 * its button is pressed.
 */
using UnityEngine;
using UI;

/// <summary>
/// Popup that shows a title and a detail text (skill descriptions and the like).
/// </summary>
public class CommonDetailDlg : Popup
{
    public class Parameter : PopupParameter
    {
        public string title;
        public string detail;
    }

    public UILabel titleLabel;
    public UILabel detailLabel;
    public UIButton closeButton;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        // Clearing first keeps a repeated OnCreate from stacking a second close handler.
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnClosePressed);
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        Parameter param = orgParam as Parameter;
        // Any other parameter type, or none, leaves both labels unchanged.
        if (param != null)
        {
            titleLabel.text = param.title;
            detailLabel.text = param.detail;
        }
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
