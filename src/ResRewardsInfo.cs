/*
 * Shows a resource reward as a "+count" label and a sprite picked by resource type. GetEnumType
 * maps a city resource type to the local enum, which SeedData then turns into a sprite name.
 */
using UnityEngine;

public class ResRewardsInfo : MonoBehaviour {

    public enum ResType
    {
        Wood,
        Food,
        Ore,
        Silver,
        Coin,
        Steel
    }

    public class Data
    {
        public ResType rt;
        public int count;
    }

    public UISprite icon;
    public UILabel enhance;

    public static ResType GetEnumType(CityManager.ResourceTypes type)
    {
        // Only food, wood, ore and silver have a case. Every other resource type falls back to
        // Coin, so Steel is never returned here.
        var rt = ResType.Coin;
        switch (type)
        {
            case CityManager.ResourceTypes.FOOD:
                rt = ResType.Food;
                break;
            case CityManager.ResourceTypes.WOOD:
                rt = ResType.Wood;
                break;
            case CityManager.ResourceTypes.ORE:
                rt = ResType.Ore;
                break;
            case CityManager.ResourceTypes.SILVER:
                rt = ResType.Silver;
                break;
        }
        return rt;
    }

	public void SeedData(Data d)
    {
	    if(null != enhance)
        {
            enhance.text = "+" + d.count;
        }
	    // ic stays null only for a value outside the six named members, which then clears the
	    // sprite name.
	    string ic = null;
        switch (d.rt)
        {
            case ResType.Food:
                ic = "food_icon";
                break;
            case ResType.Wood:
                ic = "wood_icon";
                break;
            case ResType.Ore:
                ic = "ore_icon";
                break;
            case ResType.Silver:
                ic = "silver_icon";
                break;
            case ResType.Coin:
                ic = "icon_currency_premium";
                break;
            case ResType.Steel:
                ic = "steel_icon";
                break;
        }
        icon.spriteName = ic;
	}
}
