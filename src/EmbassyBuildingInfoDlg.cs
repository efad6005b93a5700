/*
 * Extends the building info dialog with up to three benefit rows, each drawn only when its benefit
 * ID string is non-empty. Each row turns the benefit ID into an internal property ID with
 * DatabaseTools.UpdateData, then writes the property name and a base-plus-bonus value into its
 * label pair. The first row is given the key of a base-value property and a calc ID. The other two
 * rows start from game-config base values and go through DrawBenefit2. OnClose releases all three
 * textures before the base close.
 */
using System;
using UI;

public class EmbassyBuildingInfoDlg : BuildingInfoBaseDlg
{
	public UITexture texture1;
	public UILabel nameLabel1;
	public UILabel valueLabel1;

	public UITexture texture2;
	public UILabel nameLabel2;
	public UILabel valueLabel2;

	public UITexture texture3;
	public UILabel nameLabel3;
	public UILabel valueLabel3;

	protected override void UpdateUI()
	{
		base.UpdateUI();

        if (buildingInfo.Benefit_ID_1.Length > 0)
        {
            // The variable must be assigned before the call because it is passed by ref;
            // UpdateData writes the internal ID into it.
            long benefitInternalID = 0;
            DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_1, ref benefitInternalID);
            DrawBenefit(buildingInfo.Benefit_Value_1, nameLabel1, valueLabel1, benefitInternalID,
                "prop_city_reinforcement_capacity_base_value", "calc_city_reinforcement_capacity");
        }

        if (buildingInfo.Benefit_ID_2.Length > 0)
        {
            // The help-time base comes from game config. The third row differs from this one only
            // in its config key, benefit slot and calc ID.
            int baseValue = ConfigManager.inst.DB_GameConfig.GetData("alliance_help_time_base").ValueInt;
            long benefitInternalID = 0;
            DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_2, ref benefitInternalID);
            DrawBenefit2(buildingInfo.Benefit_Value_2, nameLabel2, valueLabel2, benefitInternalID, baseValue, "calc_alliance_help");
        }

        if (buildingInfo.Benefit_ID_3.Length > 0)
        {
            int baseValue = ConfigManager.inst.DB_GameConfig.GetData("alliance_help_max_times_base").ValueInt;
            long benefitInternalID = 0;
            DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_3, ref benefitInternalID);
            DrawBenefit2(buildingInfo.Benefit_Value_3, nameLabel3, valueLabel3, benefitInternalID, baseValue, "calc_alliance_help_max");
        }
	}

    private void DrawBenefit(double benifitValue, UILabel nameLabel, UILabel valueLabel, int benefitInternalID, int baseValue, string caclID, UITexture texture = null)
	{
		// Looks up the property for its name, icon and format, and loads the property image when a
		// texture is given.
		PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
		nameLabel.text = def.Name;
		if (texture != null)
		{
            BuilderFactory.Instance.HandyBuild(texture, def.ImagePath, null, true, false, string.Empty);
		}
        // The label shows the base followed by the distance from base to the calculated final
        // value. The prefix is '-' only when the final value is zero or below, because the
        // distance itself is always unsigned.
        float finalBenefit = ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, caclID);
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

	private void DrawBenefit2(double benifitValue, UILabel nameLabel, UILabel valueLabel, long benefitInternalID, int baseValue, string caclID, UITexture texture = null)
	{
		PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];
		nameLabel.text = def.Name;
		if (texture != null)
		{
            BuilderFactory.Instance.HandyBuild(texture, def.ImagePath, null, true, false, string.Empty);
		}
        // The final value is computed from the config base alone, before the building's own
        // benefit value is added below.
        float finalBenefit = ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, caclID);
        // Example: config base 60, benefit value 20 and final 90 give baseValue 80, and a label of
        // 80 followed by 10.
        baseValue += (int)benifitValue;
        // The sign is tested on the summed base, not the final value, so '-' appears only when
        // base plus benefit is zero or less.
        string prefix = baseValue > 0 ? string.Empty : "-";
        if (def.Format == PropertyDefinition.FormatType.Percent)
        {
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix + def.ConvertToDisplayString(Math.Abs((finalBenefit - baseValue)), true, true);
        }
        else
        {
            valueLabel.text = def.ConvertToDisplayString(baseValue) + prefix + def.ConvertToDisplayString(Math.Abs((finalBenefit - baseValue)), true, true);
        }
	}

	public override void OnClose( UIControler.UIParameter orgParam = null )
	{
		BuilderFactory.Instance.Release (texture1);
		BuilderFactory.Instance.Release (texture2);
		BuilderFactory.Instance.Release (texture3);

		base.OnClose (orgParam);
	}
}
