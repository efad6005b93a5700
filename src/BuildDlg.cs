using DB;

/// <summary>
/// Checks of the build screens.
/// </summary>
public static class BuildDlg
{
    /// <summary>
    /// Whether the player can build the config row's level now: every required building (or item)
    /// is there and the city holds the food, wood, ore and silver it costs after the construction
    /// cost benefits (BuildingInfo.BenefitFood and the others).
    /// </summary>
    public static bool IsRequirementsOk(BuildingInfo info)
    {
        if (info == null || CityManager.inst == null)
        {
            return false;
        }
        if (!CheckRequirement(info.Requirement_ID_1, info.Requirement_Value_1)
            || !CheckRequirement(info.Requirement_ID_2, info.Requirement_Value_2)
            || !CheckRequirement(info.Requirement_ID_3, info.Requirement_Value_3)
            || !CheckRequirement(info.Requirement_ID_4, info.Requirement_Value_4)
            || !CheckRequirement(info.Requirement_ID_5, info.Requirement_Value_5))
        {
            return false;
        }
        CityData city = CityManager.inst.MyCityData;
        if (city == null)
        {
            return false;
        }
        return city.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD) >= info.BenefitFood
            && city.resources.GetCurrentResource(CityResourceInfo.ResourceType.WOOD) >= info.BenefitWood
            && city.resources.GetCurrentResource(CityResourceInfo.ResourceType.ORE) >= info.BenefitOre
            && city.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER) >= info.BenefitSilver;
    }

    /// <summary>
    /// A requirement (an item or building id and a value): met when its value is below 1, the
    /// player owns the item, or the highest building of the id's type has at least that level.
    /// </summary>
    private static bool CheckRequirement(string idStr, int reqValue)
    {
        if (reqValue < 1 || string.IsNullOrEmpty(idStr))
        {
            return true;
        }
        int id = 0;
        int.TryParse(idStr, out id);
        if (id != 0 && ItemBag.Instance.GetItemCount(id) > 0)
        {
            return true;
        }
        BuildingInfo required = ConfigManager.inst.DB_Building.GetData(id);
        if (required == null)
        {
            required = ConfigManager.inst.DB_Building.GetData(idStr);
        }
        if (required == null)
        {
            return false;
        }
        return CityManager.inst.GetHighestBuildingLevelFor(required.Type) >= reqValue;
    }
}
