using System.Collections;
using System.Collections.Generic;
using DB;

/// <summary>
/// Builds the benefit comparisons of a scout report: for each stat of a category, the player's
/// value from one source (research, equipment, talents, buildings, alliance city) against the
/// scouted player's. Nothing the callers pass carries the scouted player's values, so that side
/// reads 0.
/// </summary>
public static class BenefitComparisonHelper
{
    public static bool IsSelfBenefitEmpty(List<BenefitComparisonElement> elements)
    {
        return elements.TrueForAll(e => e.value1 == 0f);
    }

    public static bool IsOtherBenefitEmpty(List<BenefitComparisonElement> elements)
    {
        return elements.TrueForAll(e => e.value2 == 0f);
    }

    public static Dictionary<string, BenefitComparisonElement> SetupResearchBenefits(string category)
    {
        return Setup(category, info => info.research.value);
    }

    public static Dictionary<string, BenefitComparisonElement> SetupBuildingBenefits(string category)
    {
        return Setup(category, info => info.building.value);
    }

    /// <summary>Talents and the lord's own share ("hero" in the benefit record).</summary>
    public static Dictionary<string, BenefitComparisonElement> SetupTalentBenefits(string category)
    {
        return Setup(category, info => info.hero.value);
    }

    /// <summary>What the player's equipped hero equipment gives.</summary>
    public static Dictionary<string, BenefitComparisonElement> SetupEquipmentBenefits(string category)
    {
        Dictionary<long, float> own = new Dictionary<long, float>();
        List<InventoryItemData> equipped = Utils.GetAllEquipedItemData(BagType.Hero);
        foreach (InventoryItemData item in equipped)
        {
            ConfigEquipmentPropertyInfo info = ConfigManager.inst.GetEquipmentProperty(BagType.Hero).GetDataByEquipIDAndEnhanceLevel(item.internalId, item.enhanced);
            if (info == null || info.benefits == null)
                continue;
            foreach (Benefits.BenefitValuePair pair in info.benefits.GetBenefitsPairs())
            {
                float sum;
                own.TryGetValue(pair.internalID, out sum);
                own[pair.internalID] = sum + pair.value;
            }
        }
        Dictionary<string, BenefitComparisonElement> result = new Dictionary<string, BenefitComparisonElement>();
        foreach (PropertyDefinition def in ConfigManager.inst.DB_Properties.Values)
        {
            if (def.Category != category)
                continue;
            float self;
            own.TryGetValue(def.InternalID, out self);
            Add(result, def, self, 0f);
        }
        return result;
    }

    /// <summary>The alliance city's share, the player's only while they own the city; the ore rate is its own row.</summary>
    public static Dictionary<string, BenefitComparisonElement> SetupAcBenefits(string category, float oreRate, bool selfNotOwner, bool otherNotOwner)
    {
        Dictionary<string, BenefitComparisonElement> result = Setup(category, info => selfNotOwner ? 0f : info.alliance.value);
        PropertyDefinition ore = ConfigManager.inst.DB_Properties["prop_alliance_city_ore_rate"];
        if (ore != null && oreRate != 0f)
            result[ore.ID] = new BenefitComparisonElement(ore.ID, selfNotOwner ? 0f : oreRate, 0f);
        return result;
    }

    static Dictionary<string, BenefitComparisonElement> Setup(string category, System.Func<BenefitInfo, float> share)
    {
        Dictionary<string, BenefitComparisonElement> result = new Dictionary<string, BenefitComparisonElement>();
        foreach (PropertyDefinition def in ConfigManager.inst.DB_Properties.Values)
        {
            if (def.Category != category)
                continue;
            BenefitInfo info = DBManager.inst.DB_Local_Benefit.Get(def.ID);
            Add(result, def, info != null ? share(info) : 0f, 0f);
        }
        return result;
    }

    /// <summary>Stats neither side has are left out.</summary>
    static void Add(Dictionary<string, BenefitComparisonElement> result, PropertyDefinition def, float self, float other)
    {
        if (self != 0f || other != 0f)
            result[def.ID] = new BenefitComparisonElement(def.ID, self, other);
    }
}
