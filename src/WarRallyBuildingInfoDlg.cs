/*
 * Extends the building info dialog with a rally capacity row, drawn only when the first benefit ID
 * is non-empty. The benefit value is truncated to an int and used as the base for the rally
 * calculation. DrawBenefit then prints that base followed by the calculated gain, and loads the
 * property icon into texture1.
 */
using System;
using UI;

public class WarRallyBuildingInfoDlg : BuildingInfoBaseDlg
{
    public UITexture texture1;
    public UILabel nameLabel1;
    public UILabel valueLabel1;

    protected override void UpdateUI()
    {
        base.UpdateUI();

        if (buildingInfo.Benefit_ID_1.Length > 0)
        {
            // The truncated base turns 1500.8 into 1500.
            int baseInt = (int)buildingInfo.Benefit_Value_1;
            long benefitInternalID = 0;
            DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_1, ref benefitInternalID);
            DrawBenefit(buildingInfo.Benefit_Value_1, nameLabel1, valueLabel1, benefitInternalID, baseInt, "calc_rally_capacity", texture1);
        }
    }

    private void DrawBenefit(double benifitValue, UILabel nameLabel, UILabel valueLabel, long benefitInternalID, int baseValue, string caclID, UITexture texture = null)
	{
		PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
		nameLabel.text = def.Name;
		if (texture != null)
		{
            BuilderFactory.Instance.HandyBuild(texture, def.ImagePath, null, true, false, string.Empty);
		}
        // Example: base 1500 and final 1800 give a label of 1500 followed by 300. The prefix is
        // '-' only when the base is zero or below.
        float finalBenefit = ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, caclID);
        string prefix = baseValue > 0 ? string.Empty : "-";
        if (def.Format == PropertyDefinition.FormatType.Percent)
		{
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix +def.ConvertToDisplayString(Math.Abs((finalBenefit - baseValue)), true, true);
		}
		else
		{
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix + def.ConvertToDisplayString(Math.Abs((finalBenefit - baseValue)), true, true);
		}
	}

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        BuilderFactory.Instance.Release(texture1);

        base.OnClose(orgParam);
    }
}
