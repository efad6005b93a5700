/*
 * Extends the building info dialog with two rows. The first shows the tent's second benefit as a
 * whole number under its property name. The second shows total troop training capacity as a local
 * base value followed by the calculated bonus.
 */
using System;
using DB;
using UI;

public class MilitaryTentBuildingInfoDlg : BuildingInfoBaseDlg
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
        // Row one is driven by benefit slot 2, both for its name and for its truncated value.
        int critValue = (int)buildingInfo.Benefit_Value_2;
        long benefitInternalID = 0;
        DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_2, ref benefitInternalID);
        PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
        nameLabel1.text = def.Name;
        valueLabel1.text = critValue.ToString();

        nameLabel2.text = Utils.XLAT("military_tent_total_capacity");
        float baseValue = DBManager.inst.DB_Local_Benefit.Get("prop_army_training_capacity_base_value").total;
        string calcID = "calc_training_capacity";
        // Truncation happens before the comparison. Base 500 with final 499.6 gives 499, so the
        // row prints '-' with a difference of 1.
        int finalValue = (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, calcID);
        string prefix = (finalValue >= baseValue) ? "+" : "-";
        valueLabel2.text = "[B4B4B4]" + Utils.ConvertNumberToNormalString((long)baseValue) + "[-]"
            + "[54AE07]" + prefix + Utils.ConvertNumberToNormalString((long)Math.Abs((finalValue - baseValue))) + "[-]";
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {       
        base.OnClose(orgParam);
    }
}
