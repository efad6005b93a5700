/*
 * Confirmation popup for handing alliance leadership to targetUid. Yes closes the popup and passes
 * the caller's callback straight to AllianceManager.TransferLeadership, so the caller sees the
 * result; No only closes the popup.
 */
using System;

using UI;
using UnityEngine;

public class AllianceTransferPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long targetUid;
        public Action<bool, object> callback;
    }

    Parameter m_Parameter;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;
    }

    public void OnNo()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnYes()
    {
        OnNo();

        AllianceManager.Instance.TransferLeadership(m_Parameter.targetUid, m_Parameter.callback);
    }
}
