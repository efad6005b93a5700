/*
 * Entrance button: opens the first-anniversary login popup only while that activity may be shown,
 * and traces the click in both cases.
 */
using UnityEngine;
using UI;

public class FirstAnniversaryEntranceUI : MonoBehaviour
{
    public void OnEntranceClicked()
    {
        if(SuperLoginPayload.Instance.CanActivityShow("super_log_in_1_year_celebration"))
        {
            UIManager.inst.OpenPopup("SuperLogin/FirstAnniversaryPopup", null);
        }
        OperationTrace.TraceClick(ClickArea.FirstAnniversary);
    }
}
