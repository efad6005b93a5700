/*
 * Popup with one handler, which closes it through UIManager.
 */
using UI;
using UnityEngine;



public class AllianceRankPrivilegePopup : Popup
{
    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
