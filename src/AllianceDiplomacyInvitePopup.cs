/*
 * Confirmation popup that shows an alliance's icon and name with Yes, No and a second No button,
 * each running the action last given to SetDetails, or nothing when that action is null.
 */
using UnityEngine;

public class AllianceDiplomacyInvitePopup : MonoBehaviour
{
	public UISprite mAllianceIcon;
	public UILabel  mAllianceName;

	public System.Action onYes = null;
	public System.Action onNo = null;
	public System.Action onNo2 = null;

	public void SetDetails(string icon, string name, System.Action yes, System.Action no, System.Action no2)
	{
		mAllianceIcon.spriteName = icon;
		mAllianceName.text		 = name;

		onYes = yes;
		onNo  = no;
		onNo2 = no2;
	}

	public void OnYesBtnPressed()
	{
		if (onYes != null)
			onYes();
	}
	
	public void OnNoBtnPressed()
	{
		if (onNo != null)
			onNo();
	}

	public void OnNo2BtnPressed()
	{
		if (onNo2 != null)
			onNo2();
	}
}
