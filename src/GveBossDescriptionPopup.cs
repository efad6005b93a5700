/*
 * Popup whose only action closes itself through UIManager by its ID.
 */
using UnityEngine;
using UI;

public class GveBossDescriptionPopup : Popup
{
    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
