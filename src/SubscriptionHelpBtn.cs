/*
 * With default handling on, a click opens HelpPopup with iosID on iPhone and with androidID on
 * Android and every other platform. With it off, the click does nothing here.
 */
using UnityEngine;
using UI;

public class SubscriptionHelpBtn : MonoBehaviour
{
    public string iosID = "Default";
    public string androidID = "Default";
    public bool useDefaultClickHandle = true;
    private string ID = string.Empty;
    public void OnClick()
    {
        if (useDefaultClickHandle)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    ID = androidID;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    ID = iosID;
                    break;
                default:
                    ID = androidID;
                    break;
            }

            UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter() { id = ID });
        }
    }
}
