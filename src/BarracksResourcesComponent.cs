/*
 * Writes wood, silver, food and ore figures into four labels, either as the city's stock alone or
 * as "owned/cost" pairs. The current city's data is looked up once on first use and the cached
 * reference is reused afterwards. In cost mode, any resource whose cost exceeds the stock has its
 * owned figure wrapped in NGUI color markup to show it in red.
 */
using UnityEngine;
using DB;

public class BarracksResourcesComponent : MonoBehaviour
{
    public UILabel wood;
    public UILabel silver;
    public UILabel food;
    public UILabel ore;
    private CityData cityData;

    /// <summary>
    /// Shows only the owned amounts, each truncated to long and shortened for display.
    /// </summary>
    public void UpdateOwnedResources()
    {
        if (cityData == null)
        {
            cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        }
        long ownedWood = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.WOOD);
        long ownedSilver = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER);
        long ownedFood = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD);
        long ownedOre = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.ORE);

        string ownedWoodString = Utils.FormatShortThousandsLong(ownedWood);
        string ownedSilverString = Utils.FormatShortThousandsLong(ownedSilver);
        string ownedFoodString = Utils.FormatShortThousandsLong(ownedFood);
        string ownedOreString = Utils.FormatShortThousandsLong(ownedOre);

        wood.text = ownedWoodString;
        silver.text = ownedSilverString; ;
        food.text = ownedFoodString; ;
        ore.text = ownedOreString;
    }

    /// <summary>
    /// Costs arrive as floats and are truncated to long before comparison with the owned amount.
    /// </summary>
    public void UpdateCostResources(float wood, float silver, float food, float ore, bool updateColor = true)
    {
        if (cityData == null)
        {
            cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        }
        long ownedWood = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.WOOD);
        long ownedSilver = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER);
        long ownedFood = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD);
        long ownedOre = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.ORE);
        this.wood.text = BuildLabelString((long)wood, ownedWood);
        this.silver.text = BuildLabelString((long)silver, ownedSilver);
        this.food.text = BuildLabelString((long)food, ownedFood);
        this.ore.text = BuildLabelString((long)ore, ownedOre);
    }

    /// <summary>
    /// For example, cost 1500 with 1000 owned yields "[FF0000]" + the owned text + "[-]/" + the
    /// cost text. When cost is equal or lower, the plain "owned/cost" text is returned.
    /// </summary>
    private string BuildLabelString(long cost, long own)
    {
        return cost > own ? "[FF0000]" + Utils.FormatShortThousandsLong(own) + "[-]/" + Utils.FormatShortThousands(cost) : Utils.FormatShortThousandsLong(own) + "/" + Utils.FormatShortThousands(cost);
    }
}
