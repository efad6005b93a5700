using UnityEngine;

/// <summary>
/// Shown when a destiny seal play turns up three identical cards ("Activity/DestinySeal/DestinySealAnnouncePopup"):
/// the player may announce the luck to the kingdom ("fateSeal:sendBroadcast") or just close.
/// </summary>
public class DestinySealAnnouncePopup : UI.Popup
{
	public UILabel labelTitle;
	public UILabel labelContent;
	public UIButton buttonAnnounce;

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		labelTitle.text = groupInfo != null ? Utils.XLAT(groupInfo.Title) : string.Empty;
		labelContent.text = Utils.XLAT("tavern_destiny_announce_description");
		buttonAnnounce.isEnabled = true;
	}

	/// <summary>
	/// The button stays off while the request runs; the popup closes once the server has sent the
	/// announcement.
	/// </summary>
	public void OnAnnounceClick()
	{
		buttonAnnounce.isEnabled = false;
		DestinySealManager.Instance.RequestBroadcast(() =>
		{
			if (this != null && IsShown)
			{
				UI.UIManager.inst.ClosePopup(ID);
			}
		});
	}

	public void OnCloseClick()
	{
		UI.UIManager.inst.ClosePopup(ID);
	}
}
