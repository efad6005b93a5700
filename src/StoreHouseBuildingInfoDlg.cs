/*
 * Extends the building info dialog with protected-storage rows for wood, food, ore and silver.
 * UpdateUI reads each resource's unlock level from game config, falling back to built-in defaults,
 * and compares it with the player's stronghold level. Unlocked resources are drawn by
 * DrawStoreage, and locked ones have their row object deactivated. Every row is scaled from the
 * same building benefit and protection calculation, divided by a per-resource load factor from
 * config.
 */
using System;
using UnityEngine;
using DB;
using UI;

public class StoreHouseBuildingInfoDlg : BuildingInfoBaseDlg
{
    public GameObject wood;
    public GameObject food;
    public GameObject ore;
    public GameObject silver;

    public UITexture texture1;
    public UILabel nameLabel1;
    public UILabel valueLabel1;
    public UITexture texture2;
    public UILabel nameLabel2;
    public UILabel valueLabel2;

    public UITexture texture3;
    public UILabel nameLabel3;
    public UILabel valueLabel3;
    public UITexture texture4;
    public UILabel nameLabel4;
    public UILabel valueLabel4;

    protected override void UpdateUI()
    {
        base.UpdateUI();
        int foodLevel = 0;
        int woodLevel = 0;
        // These defaults apply when a config entry is missing: food and wood unlock at level 0,
        // ore at stronghold 10 and silver at 15.
        int oreLevel = 10;
        int silverLeve = 15;
        long unlockLevel = PlayerData.inst.CityData.mStronghold.mLevel;
        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_food");
        if (config != null) foodLevel = config.ValueInt;
        config = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_wood");
        if (config != null) woodLevel = config.ValueInt;
        config = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_ore");
        if (config != null) oreLevel = config.ValueInt;
        config = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_silver");
        if (config != null) silverLeve = config.ValueInt;

        // Wood fills the first label pair and food the second, in a different order from the one
        // the levels are read in.
        if (unlockLevel >= woodLevel)
            DrawStoreage("wood_load", nameLabel1, Utils.XLAT("id_wood"), valueLabel1);
        else
            wood.SetActive(false);
        if (unlockLevel >= foodLevel)
            DrawStoreage("food_load", nameLabel2, Utils.XLAT("id_food"), valueLabel2);
        else
            food.SetActive(false);
        if (unlockLevel >= oreLevel)
            DrawStoreage("ore_load", nameLabel3, Utils.XLAT("id_ore"), valueLabel3);
        else
            ore.SetActive(false);
        if (unlockLevel >= silverLeve)
            DrawStoreage("silver_load", nameLabel4, Utils.XLAT("id_silver"), valueLabel4);
        else
            silver.SetActive(false);
    }

    private void DrawStoreage(string loadSetting, UILabel nameLabel, string nameLabelString, UILabel valueLabel)
    {
        nameLabel.text = nameLabelString;
        long benefitInternalID = 0;
        // All four rows take their property and display format from benefit slot 1, whichever
        // resource they show.
        DB.DatabaseTools.UpdateData(buildingInfo.Benefit_ID_1, ref benefitInternalID);
        PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitInternalID];

        // This is the resource's load factor, and every figure on the row is divided by it. A
        // factor of 0 makes the float division yield infinity rather than throw.
        int factor = ConfigManager.inst.DB_GameConfig.GetData(loadSetting).ValueInt;
        float baseLine = (float)buildingInfo.Benefit_Value_1;//基准线
        // The calculator starts from the local protect base value, while the displayed difference
        // is measured from the building's baseline.
        float baseValue = DBManager.inst.DB_Local_Benefit.Get("prop_storage_protect_base_value").total;
        float finalValue = ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, "calc_storage_protect");
        string prefix = finalValue >= baseLine ? string.Empty : "-";
        if (def.Format == PropertyDefinition.FormatType.Percent)
        {
            // Example: baseline 10000, final 12000 and factor 4 show 2500 then 500. The prefix is
            // '-' only when the final value is below the baseline.
            valueLabel.text = def.ConvertToDisplayString((baseLine / factor)) + prefix + def.ConvertToDisplayString(Math.Abs((finalValue - baseLine) / factor), true, true);
        }
        else
        {
            valueLabel.text = def.ConvertToDisplayString((baseLine / factor)) + prefix + def.ConvertToDisplayString(Math.Abs((finalValue - baseLine) / factor), true, true);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        BuilderFactory.Instance.Release(texture1);
        base.OnClose(orgParam);
    }
}
