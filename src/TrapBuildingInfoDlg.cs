/*
 * Extends the building info dialog with an upgrade hint and two capacity rows for the trap
 * building. The hint names the first trainable unit whose required level is above the building's
 * current level. When no such unit remains, it shows a completion message instead. The rows show
 * trap capacity and trap training capacity, each as a local base value followed by the
 * calculator's bonus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

public class TrapBuildingInfoDlg : BuildingInfoBaseDlg
{
	public UILabel contentLabel;

    public UITexture texture1;
    public UILabel nameLabel1;
    public UILabel valueLabel1;

    public UITexture texture2;
    public UILabel nameLabel2;
    public UILabel valueLabel2;

	protected override void UpdateUI()
	{
		base.UpdateUI();

        // These are the units this building type can train, checked in list order.
        List<Unit_StatisticsInfo> units = BarracksManager.Instance.GetAllUnitsCanTrain(buildingInfo.Type);

		Unit_StatisticsInfo info = null;
		for (int i = 0; i < units.Count; i++)
		{
			// The loop stops at the first unit that needs more than the current level. At level 5,
			// with units requiring 1, 6 and 9, it picks the unit needing 6.
			if (units[i].Requirement_Value_1 > buildingInfo.Building_Lvl)
			{
				info = units[i];
				break;
			}
		}

		if (info != null)
		{
			// Placeholder keys '1' and '2' carry the required level and the localized unit name
			// into the description text.
			Dictionary<string, string> para = new Dictionary<string, string>();
			para["2"] = Utils.XLAT(info.Troop_Name_LOC_ID);
			para["1"] = info.Requirement_Value_1.ToString();

			contentLabel.text = I2.Loc.ScriptLocalization.GetWithPara("barracks_building_info_upgrade_bonuses_description", para);
		}
		else
		{
            contentLabel.text = Utils.XLAT("trap_factory_building_info_upgrade_bonuses_complete");
		}

        long benefitInternalID = 0;
        DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_1, ref benefitInternalID);
        PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
        nameLabel1.text = def.Name;
        BuilderFactory.Instance.HandyBuild(texture1, def.ImagePath, null, true, false, string.Empty);

        float baseValue = DBManager.inst.DB_Local_Benefit.Get("prop_trap_capacity_base_value").total;
        string calcID = "calc_trap_capacity";
        // Final capacity is truncated to int before the sign and difference are taken.
        int finalValue = (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, calcID);
        string prefix = finalValue >= baseValue ? "+" : "-";
        valueLabel1.text = "[B4B4B4]" + Utils.ConvertNumberToNormalString((long)baseValue) + "[-]"
            + "[54AE07]" + prefix + Utils.ConvertNumberToNormalString((long)Math.Abs(finalValue - baseValue)) + "[-]";

        benefitInternalID = 0;
        DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_2, ref benefitInternalID);
        def = ConfigManager.inst.DB_Properties[benefitInternalID];
        nameLabel2.text = def.Name;
        BuilderFactory.Instance.HandyBuild(texture2, def.ImagePath, null, true, false, string.Empty);
        // Training capacity repeats the same pattern with its own base key and calc ID, reusing
        // def and the ID variable from the first row.
        float trainbaseValue = DBManager.inst.DB_Local_Benefit.Get("prop_trap_training_capacity_base_value").total;
        string traincalcID = "calc_trap_training_capacity";
        int trainfinalValue = (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(trainbaseValue, traincalcID);
        string trainprefix = trainfinalValue >= trainbaseValue ? "+" : "-";
        valueLabel2.text = "[B4B4B4]" + Utils.ConvertNumberToNormalString((long)trainbaseValue) + "[-]"
            + "[54AE07]" + trainprefix + Utils.ConvertNumberToNormalString((long)Math.Abs(trainfinalValue - trainbaseValue)) + "[-]";
	}

    public override void OnClose(UIControler.UIParameter orgParam = null)
	{
		BuilderFactory.Instance.Release(texture1);
		
		base.OnClose (orgParam);
	}
}
