/*
 * Entrance button for a sign-in activity. Once per second it shows itself only while
 * SuperLoginPayload reports that activityId is within its time window, and a click opens the popup
 * for that group.
 */
using UnityEngine;
using UI;

public class SuperLoginEntranceUI : MonoBehaviour 
{
    public string activityId;
    // Use this for initialization
    void Start () 
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent += OnSecondEvent;
        }
    }

    void OnDestroy()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }

    void OnSecondEvent(int time)
    {
        NGUITools.SetActive(gameObject, SuperLoginPayload.Instance.CanActivityShow(activityId));
    }

    public void OnEntranceClicked()
    {
        switch (activityId)
        {
            // Only the Christmas and first-anniversary ids open a popup; any other id, including
            // the second anniversary, does nothing.
            case SuperLoginBaseData.SuperLoginGroup.CHRISTMAS_EVE:
                UIManager.inst.OpenPopup("SuperLogin/SuperLoginChristmasEvePopup", null);
                break;
            case SuperLoginBaseData.SuperLoginGroup.FIRST_ANNIVERSARY:
                UIManager.inst.OpenPopup("SuperLogin/FirstAnniversaryPopup", null);
                break;
        }
    }
}
