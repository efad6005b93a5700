/*
 * Shows one star slot whose light child marks it lit; Show activates the slot unlit, TakeOn lights
 * it and TakeOff dims it.
 */
using UnityEngine;

public class StartSlotItem : MonoBehaviour
{
    public GameObject normal;
    public GameObject light;

    public void TakeOff()
    {
        NGUITools.SetActive(light, false);
    }


    public void TakeOn()
    {
        NGUITools.SetActive(light, true);
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
        TakeOff();
    }
}
