using UnityEngine;

/// <summary>
/// Confirmation popup for setting an alliance to neutral; the caller supplies what Yes and No do.
/// </summary>
public class AllianceDiplomacyNeutralPopup : MonoBehaviour
{
	public UISprite mAllianceIcon;
	public UILabel  mAllianceName;
	public UILabel  mContent;
	
	public System.Action onYes = null;
	public System.Action onNo = null;

	public void SetDetails(string icon, string name, System.Action yes, System.Action no)
	{
		mAllianceIcon.spriteName = icon;
		mAllianceName.text		 = name;

		var str = mContent.text;
		// Replaces every "..." in the label's current text, so a second call finds no placeholder
		// and keeps the first name.
		mContent.text = str.Replace("...", name);
		onYes = yes;
		onNo  = no;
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
}
