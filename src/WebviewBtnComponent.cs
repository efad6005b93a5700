using UnityEngine;

public class WebviewBtnComponent : MonoBehaviour {
    public string urlChinese = string.Empty;
    public string urlOther = string.Empty;


    /// <summary>
    /// IxnelixID is preferred, falling back to AccountId when it is empty. The url fields are
    /// format strings whose {0} receives that id.
    /// </summary>
    public void OnClick() {
        string playerPlayerId = AccountManager.Instance.IxnelixID;
        if (string.IsNullOrEmpty(playerPlayerId))
        {
            playerPlayerId = AccountManager.Instance.AccountId;
        }
        // Only zh-TW and zh-CN use urlChinese.
        if (QuadaNo.Localization.Instance.CurrentLanguage == "zh-TW" || QuadaNo.Localization.Instance.CurrentLanguage == "zh-CN")
        {
            urlChinese = string.Format(urlChinese, playerPlayerId);
            WebviewSystem.Instance.Start(urlChinese);
        }
        else
        {
            urlOther = string.Format(urlOther, playerPlayerId);
            WebviewSystem.Instance.Start(urlOther);
        }
    }
}
