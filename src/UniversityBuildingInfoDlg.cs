/// <summary>
/// Extends the building info dialog with one text line: an upgrade-bonus description below building
/// level 30, and a completion message from level 30 upward.
/// </summary>
public class UniversityBuildingInfoDlg : BuildingInfoBaseDlg
{
	public UILabel contentLabel;

	protected override void UpdateUI()
	{
		base.UpdateUI();

        if (buildingInfo.Building_Lvl < 30)
		{
			contentLabel.text = Utils.XLAT("university_building_info_upgrade_bonuses_description");
		}
		else
		{
            contentLabel.text = Utils.XLAT("university_building_info_upgrade_bonuses_complete");
		}
	}
}
