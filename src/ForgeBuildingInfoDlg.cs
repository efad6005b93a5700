/*
 * Extends the building info dialog with a crafting time row and a steel cost row, each shown only
 * when its benefit ID is non-empty. Both rows use the building's benefit value as the base. They
 * compare that base with the benefit percentage the calculator returns for their calc ID, and load
 * the property icon into their texture.
 */
using System;
using UI;

public class ForgeBuildingInfoDlg : BuildingInfoBaseDlg
{
    public UITexture texture1;
    public UILabel nameLabel1;
    public UILabel valueLabel1;

    public UITexture texture2;
    public UILabel nameLabel2;
    public UILabel valueLabel2;

    protected override void UpdateUI()
    {
        base.UpdateUI();

        if (buildingInfo.Benefit_ID_1.Length > 0)
        {
            long benefitInternalID = 0;
            DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_1, ref benefitInternalID);
            // Benefit_Value_1 is passed both as the benefit value and as the base value.
            DrawBenefit(buildingInfo.Benefit_Value_1, nameLabel1, valueLabel1, benefitInternalID, buildingInfo.Benefit_Value_1, "calc_crafting_time", texture1);
        }

        if (buildingInfo.Benefit_ID_2.Length > 0)
        {
            long benefitInternalID = 0;
            DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_2, ref benefitInternalID);
            DrawBenefit(buildingInfo.Benefit_Value_2, nameLabel2, valueLabel2, benefitInternalID, buildingInfo.Benefit_Value_2, "calc_crafting_steel_cost", texture2);
        }
    }

    private void DrawBenefit(double benifitValue, UILabel nameLabel, UILabel valueLabel, long benefitInternalID, double baseValue, string caclID, UITexture texture = null)
    {
        PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
        nameLabel.text = def.Name;
        if (texture != null)
        {
            BuilderFactory.Instance.HandyBuild(texture, def.ImagePath, null, true, false, string.Empty);
        }
        // Unlike GetFinalData, this takes only the calc ID, so the displayed difference is the
        // calculated percentage minus the building's own value.
        float finalBenefit = ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage(caclID);
        // The sign comes from the base value alone: '+' when positive, '-' when zero or negative.
        string prefix = (baseValue > 0) ? "+" : "-";
        if (def.Format == PropertyDefinition.FormatType.Percent)
        {
            // Percent properties use the variant without a leading string, and pass whether the
            // base is positive as the last flag.
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix + def.ConvertToDisplayStringWithoutPreString(Math.Abs((finalBenefit - baseValue)), true, true, (baseValue > 0));
        }
        else
        {
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix + def.ConvertToDisplayString(Math.Abs((finalBenefit - baseValue)), true, true);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {       
        base.OnClose(orgParam);
    }
}
