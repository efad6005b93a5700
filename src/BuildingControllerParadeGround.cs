/*
 * Opens the parade ground dialog and plays its click sound when the building is selected;
 * InitBuilding adds that handler and Dispose removes it.
 */
using DB;
using I2.Loc;
using UI;

public class BuildingControllerParadeGround : BuildingControllerNew
{
    public override void InitBuilding()
    {
        base.InitBuilding();
        onBuildingSelected += OnBuildingSelected;
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;
    }

    private void OnBuildingSelected()
    {
        UIManager.inst.OpenDlg("ParadeGroundDlg", null, true, true, true);
        AudioManager.Instance.PlaySound("sfx_city_click_parade_ground", false);
    }
}
