/*
 * Opens the community upload page. The base URL is OperationURL when set, otherwise globalURL. A
 * suffix with placeholders is appended, and string.Format fills them with the URL-escaped token,
 * kingdom id and user name, so base B becomes B/#/?token=T&kingdom=12&lordname=N.
 */
using UnityEngine;

public class WebViewUploadComponent : MonoBehaviour
{
	public string globalURL = string.Empty;

	public void OnClick()
	{
		string token = AnniversaryEntrancePayload.Instance.AnniversaryToken;
		string kingdomId = PlayerData.inst.userData.world_id.ToString ();
		string userName = PlayerData.inst.userData.userName;

		string url = string.IsNullOrEmpty (AnniversaryEntrancePayload.Instance.OperationURL) ? globalURL : AnniversaryEntrancePayload.Instance.OperationURL;

		string urlSufix = "/#/?token={0}&kingdom={1}&lordname={2}";
		url += urlSufix;
		url = string.Format (url, 
		                     WWW.EscapeURL(token),
		                     WWW.EscapeURL(kingdomId),
		                     WWW.EscapeURL(userName));
		Application.OpenURL (url);

	}
}
