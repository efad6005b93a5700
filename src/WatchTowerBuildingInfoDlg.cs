/// <summary>
/// Extends the building info dialog with a single fixed, localized upgrade-bonus description.
/// </summary>
public class WatchTowerBuildingInfoDlg : BuildingInfoBaseDlg
{
	public UILabel contentLabel;

	protected override void UpdateUI()
	{
		base.UpdateUI();

        contentLabel.text = Utils.XLAT("watchtower_building_info_upgrade_bonuses_description");

	}
}
