/*
 * Extends the building info dialog with a trade capacity row and a trade tax row, each drawn only
 * when its benefit ID is non-empty. Capacity goes through DrawBenefit, which compares the
 * building's value with the calculator's final value. Tax is formatted inline as percentages.
 */
using System;
using UI;

public class MarketBuildingInfoDlg : BuildingInfoBaseDlg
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
            DrawBenefit(buildingInfo.Benefit_Value_1, nameLabel1, valueLabel1, benefitInternalID, buildingInfo.Benefit_Value_1, "calc_trade_capacity", texture1);
        }

        if (buildingInfo.Benefit_ID_2.Length > 0)
        {
            long benefitInternalID = 0;
            DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_2, ref benefitInternalID);
            PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
            // Running the tax calc on a base of 0 gives only the bonus part, which is then
            // subtracted from the building's tax rate.
            float baseline = ConfigManager.inst.DB_BenefitCalc.GetFinalData(0, "calc_tradetax");
            float finalBenefit = (float)buildingInfo.Benefit_Value_2 - baseline;
            nameLabel2.text = def.Name;
            // Both numbers are scaled by 100 and rounded to two decimals. A rate of 0.2 with a
            // baseline of 0.05 shows 20% followed by -15% in the tag colour.
            valueLabel2.text = Math.Round(buildingInfo.Benefit_Value_2 * 100, 2) + "%" + "[00FF00]-" + Math.Round(finalBenefit * 100,2) + "%[-]";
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
        // The calculator is applied to the building's own value, so the label shows that value and
        // what it gains. The prefix is '-' only when the final value is zero or below.
        float finalBenefit = ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)baseValue, caclID);
        string prefix = finalBenefit > 0 ? string.Empty : "-";
        if (def.Format == PropertyDefinition.FormatType.Percent)
        {
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix + def.ConvertToDisplayString(Math.Abs((finalBenefit - baseValue)), true, true);
        }
        else
        {
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix + def.ConvertToDisplayString(Math.Abs((finalBenefit - baseValue)), true, true);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        BuilderFactory.Instance.Release(texture1);
        BuilderFactory.Instance.Release(texture2);
        base.OnClose(orgParam);
    }
}
