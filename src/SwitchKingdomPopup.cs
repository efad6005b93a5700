/*
 * Confirmation popup for entering a kingdom: OnOpen shows the localized message with the kingdom
 * id, and exactly one of the onOkay or onNo callbacks is meant to run per click. A static flag
 * reports whether such a popup is open, and closing without a button click counts as declining.
 */
using System;

using UnityEngine;

public class SwitchKingdomPopup : UI.Popup 
{
    #region Single Instance
    /// <summary>
    /// Shared by all popups of this type; set in OnOpen and cleared in OnClose.
    /// </summary>
    private static bool m_IsOneShowing = false;
    public static bool IsOneShowing
    {
        get
        {
            return m_IsOneShowing;
        }
    }
    #endregion

    public UILabel m_Content;

    public class Parameter : PopupParameter
    {
        public long kingdomID;
        public Action onOkay;
        public Action onNo;
    }

    private Parameter m_Parameter;

    public override void OnOpen(UI.UIControler.UIParameter orgParam)
    {
        m_IsOneShowing = true;

        m_Parameter = orgParam as Parameter;
        m_Content.text = string.Format(I2.Loc.ScriptLocalization.Get("kingdom_enter_confirm_description"), m_Parameter.kingdomID);
    }

    /// <summary>
    /// Tells OnClose whether a button already handled the result.
    /// </summary>
    private bool m_Clicked = false;
    public override void OnClose(UI.UIControler.UIParameter orgParam)
    {
        m_IsOneShowing = false;

        // Closing without either button counts as declining.
        if (!m_Clicked && m_Parameter.onNo != null)
            m_Parameter.onNo();
    }

    public void OnOkay()
    {
        // Setting m_Clicked first means OnClose, whenever it runs, will not call onNo as well.
        m_Clicked = true;
        UI.UIManager.inst.ClosePopup(ID, null);
        if (m_Parameter.onOkay != null)
        {
            m_Parameter.onOkay();
        }
    }

    public void OnNo()
    {
        m_Clicked = true;
        UI.UIManager.inst.ClosePopup(ID, null);
        if (m_Parameter.onNo != null)
        {
            m_Parameter.onNo();
        }
    }
}
