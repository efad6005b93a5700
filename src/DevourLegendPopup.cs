using System;
using UI;

/// <summary>
/// Asks before heroes are devoured (they are gone afterwards): the okay button runs OkayCallback,
/// which sends the devour, and closes; cancel only closes.
/// </summary>
public class DevourLegendPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public Action OkayCallback;
    }

    public UIButton okayButton;
    public UIButton cancelButton;

    private Parameter _param;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        if (okayButton != null)
        {
            okayButton.onClick.Clear();
            EventDelegate.Add(okayButton.onClick, OnOkayPressed);
        }
        if (cancelButton != null)
        {
            cancelButton.onClick.Clear();
            EventDelegate.Add(cancelButton.onClick, OnClosePressed);
        }
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
    }

    public void OnOkayPressed()
    {
        if (_param != null && _param.OkayCallback != null)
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
