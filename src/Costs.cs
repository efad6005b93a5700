using System.Collections.Generic;
using DB;

/// <summary>
/// A cost column in city resources. The cell is an object keyed by resource name, for example
/// {"silver": 5000, "food": 1000}; resources it leaves out cost nothing.
/// </summary>
public class Costs : ICustomParse
{
    public int food;
    public int wood;
    public int ore;
    public int silver;

    public void Parse(object content)
    {
        food = wood = ore = silver = 0;
        foreach (KeyValuePair<string, object> entry in Reward.CellEntries(content))
        {
            int amount = (int)ConfigParse.ToLong(entry.Value);
            switch (entry.Key.ToLowerInvariant())
            {
                case "food":
                    food = amount;
                    break;
                case "wood":
                    wood = amount;
                    break;
                case "ore":
                    ore = amount;
                    break;
                case "silver":
                    silver = amount;
                    break;
            }
        }
    }

    /// <summary>
    /// Whether the player's city holds at least the silver this costs.
    /// </summary>
    public bool IsSilverEnough()
    {
        if (silver <= 0)
        {
            return true;
        }
        CityData city = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        if (city == null)
        {
            return false;
        }
        return city.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER) >= silver;
    }
}
