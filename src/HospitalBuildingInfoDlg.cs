/*
 * Extends the building info dialog with two rows. The first shows the building's first benefit as
 * a whole number under its property name. The second shows total wounded capacity as a local base
 * value followed by the calculated bonus.
 */
using System;
using DB;
using UI;

public class HospitalBuildingInfoDlg : BuildingInfoBaseDlg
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
        // The cast truncates the benefit value, so 12.9 is shown as 12.
        int baseInt = (int)buildingInfo.Benefit_Value_1;
        long benefitInternalID = 0;
        DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_1, ref benefitInternalID);
        PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
        nameLabel1.text = def.Name;
        valueLabel1.text = baseInt.ToString();

        nameLabel2.text = Utils.XLAT("hospital_total_wounded_capacity");
        float baseValue = DBManager.inst.DB_Local_Benefit.Get("prop_healing_capacity_base_value").total;
        string calcID = "calc_healing_capacity";
        // The final value is truncated to int before the comparison and subtraction. With base
        // 1000 and final 1250.7, the label reads 1000 then +250.
        int finalValue = (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, calcID);
        string prefix = (finalValue >= baseValue) ? "+" : "-";
        // NGUI colour tags wrap the base and the signed difference separately, and each [-] closes
        // the preceding colour.
        valueLabel2.text = "[B4B4B4]" + Utils.ConvertNumberToNormalString((long)baseValue) + "[-]"
            + "[54AE07]" + prefix + Utils.ConvertNumberToNormalString((long)Math.Abs((finalValue - baseValue))) + "[-]";
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        BuilderFactory.Instance.Release(texture1);
        BuilderFactory.Instance.Release(texture2);

        base.OnClose(orgParam);
    }
}
