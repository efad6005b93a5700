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

	private string mContentTemplate = null;

	public void SetDetails(string icon, string name, System.Action yes, System.Action no)
	{
		mAllianceIcon.spriteName = icon;
		mAllianceName.text		 = name;

		if (mContentTemplate == null)
			mContentTemplate = mContent.text;
		var str = mContentTemplate;
		// Replaces every "..." in the label's original text, kept from the first call,
		// so each call shows its own name.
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
