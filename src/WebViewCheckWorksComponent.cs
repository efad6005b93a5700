// this class contain the click event of check others works button

using UnityEngine;

/// <summary>
/// Opens the gallery page matching the client language. Languages other than zh-CN and ru get
/// urlOther.
/// </summary>
public class WebViewCheckWorksComponent : MonoBehaviour
{
	public string urlChinese = string.Empty;
	public string urlRU = string.Empty;
	public string urlOther = string.Empty;
	
	public void OnClick()
	{
		if (QuadaNo.Localization.Instance.CurrentLanguage == "zh-CN") {
			WebviewSystem.Instance.Start (urlChinese);
		} else if(QuadaNo.Localization.Instance.CurrentLanguage == "ru")
		{
			WebviewSystem.Instance.Start (urlRU);
		}
		else {
			WebviewSystem.Instance.Start (urlOther);
		}
	}
}
