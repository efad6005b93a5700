/*
 * Extends the building info dialog with a city defense row, drawn only when the first benefit ID
 * is non-empty, and releases its texture on close.
 */
using UI;

public class WallBuildingInfoDlg : BuildingInfoBaseDlg
{
    public UITexture texture1;
    public UILabel nameLabel1;
    public UILabel valueLabel1;

    protected override void UpdateUI()
    {
        base.UpdateUI();

        if (buildingInfo.Benefit_ID_1.Length > 0)
        {
            long benefitInternalID = 0;
            DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_1, ref benefitInternalID);
            // This DrawBenefit call takes the key of the defense base value and the calc ID
            // instead of numeric values, plus texture1 for the property icon.
            DrawBenefit(buildingInfo.Benefit_Value_1, nameLabel1, valueLabel1, benefitInternalID, "prop_city_defense_base_value", "calc_city_defense", texture1);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        BuilderFactory.Instance.Release(texture1);

        base.OnClose(orgParam);
    }
}
