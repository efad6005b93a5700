/*
 * Confirmation popup for going down a floor: OnOpen keeps the Parameter passed by the opener, the
 * confirm button runs its ConfirmCallback, if any, and then closes, and the close button only
 * closes.
 */
using System;

public class EnterNextFloorConfirmPopup : UI.Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public Action ConfirmCallback;
    }

    private Parameter _parameter;

    public override void OnOpen(UI.UIControler.UIParameter orgParam)
	{
        base.OnOpen(orgParam);
        _parameter = orgParam as Parameter;
    }

    public void OnButtonConfirmClicked()
    {
        if (_parameter != null && _parameter.ConfirmCallback != null)
        {
            _parameter.ConfirmCallback();
        }
        UI.UIManager.inst.ClosePopup(ID);
    }

    public void OnButtonCloseClicked()
    {
        UI.UIManager.inst.ClosePopup(ID);
    }
}
