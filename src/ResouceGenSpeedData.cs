/*
 * Computes a resource building's hourly output and storage. SetData looks up the level's
 * BuildingInfo, maps the building type to a resource name and reads the building's own boosts from
 * its inBuildingData entries. It then combines these with benefit percentages and flat values
 * looked up under calc_<resource>_generation and calc_<resource>_storage.
 */
using DB;

/// <summary>
/// Production per hour and storage of one resource building after its benefits, worked out as
/// BuildingControllerResource does: the level's base times (1 + percent bonus, with the alliance's)
/// times (1 + the building's boost), plus the flat bonus.
/// </summary>
public class ResouceGenSpeedData
{
    public double GenerateSpeedInHour;

    public double Storage;

    public string BuildingType = string.Empty;

    public long Level;

    public void SetData(CityManager.BuildingItem building)
    {
        // Both results start at zero, so any early return leaves them at zero.
        GenerateSpeedInHour = 0;
        Storage = 0;
        if (building == null)
        {
            return;
        }
        // Type and level are kept even when the config row or the resource name is missing below.
        BuildingType = building.mType;
        Level = building.mLevel;
        BuildingInfo info = ConfigManager.inst.DB_Building.GetData(building.mType, building.mLevel);
        string resource = ResourceName(building.mType);
        if (info == null || resource == null)
        {
            return;
        }

        double genBoost = 0;
        double storeBoost = 0;
        // If an entry type appears twice, the later value wins.
        foreach (InBuildingData entry in building.inBuildingData)
        {
            double value = 0;
            DatabaseTools.UpdateData(entry.value, ref value);
            if (entry.type == "gen_boost")
            {
                genBoost = value;
            }
            else if (entry.type == "store_boost")
            {
                storeBoost = value;
            }
        }

        string genCalc = "calc_" + resource + "_generation";
        double genPercent = ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage(genCalc) + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_generation_percent");
        double genValue = ConfigManager.inst.DB_BenefitCalc.GetBenefitValue(genCalc);
        // The flat generation value is multiplied by 3600 before it is added to the hourly figure.
        // Example: base 1000, percent 0.2, boost 0.5 and flat 1 give 1000 × 1.2 × 1.5 + 3600 =
        // 5400.
        GenerateSpeedInHour = info.GenerateInHour * (1.0 + genPercent) * (1.0 + genBoost) + genValue * 3600.0;

        string storeCalc = "calc_" + resource + "_storage";
        double storePercent = ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage(storeCalc) + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_storage_percent");
        double storeValue = ConfigManager.inst.DB_BenefitCalc.GetBenefitValue(storeCalc);
        // Unlike generation, the flat storage value is added as it is.
        Storage = info.Storage * (1.0 + storePercent) * (1.0 + storeBoost) + storeValue;
    }

    private static string ResourceName(string buildingType)
    {
        switch (buildingType)
        {
            case "farm":
                return "food";
            case "lumber_mill":
                return "wood";
            case "mine":
                return "ore";
            case "house":
                return "silver";
            // Other building types get no resource name, so SetData leaves both values at zero.
            default:
                return null;
        }
    }
}
