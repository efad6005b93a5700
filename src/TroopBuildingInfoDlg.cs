/*
 * Extends the building info dialog with an upgrade hint. The hint gives the localized name and
 * required level of the first trainable unit that needs a higher building level, or a completion
 * message once none remains. The search stops at the first match in list order, so the hint
 * depends on the order BarracksManager returns.
 */
using System;
using System.Collections.Generic;

public class TroopBuildingInfoDlg : BuildingInfoBaseDlg
{
	public UILabel contentLabel;

	protected override void UpdateUI()
	{
		base.UpdateUI();

        List<Unit_StatisticsInfo> units = BarracksManager.Instance.GetAllUnitsCanTrain(buildingInfo.Type);
		
		Unit_StatisticsInfo info = null;
		for (int i = 0; i < units.Count; i++)
		{
			if (units[i].Requirement_Value_1 > buildingInfo.Building_Lvl)
			{
				info = units[i];
				break;
			}
		}
		
		if (info != null)
		{
			// Key '1' takes the required level and key '2' the localized unit name.
			Dictionary<string, string> para = new Dictionary<string, string>();
			para["2"] = Utils.XLAT(info.Troop_Name_LOC_ID);
			para["1"] = info.Requirement_Value_1.ToString();
			
			contentLabel.text = I2.Loc.ScriptLocalization.GetWithPara("barracks_building_info_upgrade_bonuses_description", para);
		}
		else
		{
            contentLabel.text = Utils.XLAT("barracks_building_info_upgrade_bonuses_complete");
		}
	}
}
