using UnityEngine;

/// <summary>
/// Shown when every chosen reward of the destiny seal board has been won ("Activity/DestinySeal/DestinySealEndPopup").
/// The board starts over through "fateSeal:reset": either with the same reward picks, or back to
/// the selection to adjust them.
/// </summary>
public class DestinySealEndPopup : UI.Popup
{
	public UILabel labelTitle;
	public UILabel labelContent;
	public UIButton buttonReset;
	public UIButton buttonAdjust;

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		labelTitle.text = groupInfo != null ? Utils.XLAT(groupInfo.Title) : string.Empty;
		labelContent.text = Utils.XLAT("tavern_destiny_end_description");
		SetButtonsEnabled(true);
	}

	public void OnResetClick()
	{
		DoReset(false);
	}

	public void OnAdjustClick()
	{
		DoReset(true);
	}

	public void OnCloseClick()
	{
		UI.UIManager.inst.ClosePopup(ID);
	}

	/// <summary>
	/// The manager raises its data-reset event on success, which redraws the main dialog.
	/// </summary>
	private void DoReset(bool adjust)
	{
		SetButtonsEnabled(false);
		DestinySealManager.Instance.RequestReset(adjust, () =>
		{
			if (this != null && IsShown)
			{
				UI.UIManager.inst.ClosePopup(ID);
			}
		});
	}

	private void SetButtonsEnabled(bool enabled)
	{
		buttonReset.isEnabled = enabled;
		buttonAdjust.isEnabled = enabled;
	}
}
