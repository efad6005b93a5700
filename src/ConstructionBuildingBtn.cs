/*
 * Fills one building button. It stores the code and icon name, loads and sizes the icon, and then
 * shows either the translated brief text or a not-available label, depending on whether
 * requirements are met.
 */
using UnityEngine;

public class ConstructionBuildingBtn : MonoBehaviour
{
	public UITexture mBuildingIcon;

	public UILabel mBuildingName;

	public UILabel mRequirementsLabel;

	public UILabel mIntroduction;

	public string mBuildingIconStr = string.Empty;

	public string mBuildingCodeStr = string.Empty;

	public void SetDetails(string buildingCode, string iconName, string buildingName, string briefName, bool bRequirementsOk)
	{
		mBuildingIconStr = iconName;
		mBuildingCodeStr = buildingCode;
		BuilderFactory.Instance.HandyBuild(mBuildingIcon, iconName, null);
		Utils.SnapAndScale(mBuildingIcon, 1f);
		// The icon is snapped at scale 1, then rescaled so that its larger ratio to a 330x218 box
		// becomes 1.4. For example, 660x218 gives ratios 2 and 1, so the second call uses 1.4/2 =
		// 0.7.
		float widthRatio = mBuildingIcon.width / 330f;
		float heightRatio = mBuildingIcon.height / 218f;
		float maxRatio = (!(widthRatio > heightRatio)) ? heightRatio : widthRatio;
		Utils.SnapAndScale(mBuildingIcon, 1.4f / maxRatio);
		// The displayed name comes from the key buildingName plus "_name".
		mBuildingName.text = Utils.XLAT(buildingName + "_name");
		if (bRequirementsOk)
		{
			mIntroduction.gameObject.SetActive(true);
			mRequirementsLabel.gameObject.SetActive(false);
			mIntroduction.text = Utils.XLAT(briefName);
		}
		else
		{
			mIntroduction.gameObject.SetActive(false);
			mRequirementsLabel.gameObject.SetActive(true);
			mRequirementsLabel.text = Utils.XLAT("Not Available");
		}
	}
}
