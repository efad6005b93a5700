/*
 * Shows an alliance super mine banner with the owning alliance's acronym, the mine's name and its
 * state in parentheses. When the mine has no custom name, the title comes from the type of the
 * building config found by the mine's ConfigId.
 */
using UnityEngine;

public class PVPSuperMineBanner : SpriteBanner
{
    public TextMesh m_Status;
    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);

        DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(tile.AllianceID);
        DB.AllianceSuperMineData superMineData = tile.SuperMineData;

        string nameText = string.Empty;
        string statusText = string.Empty;

        if (allianceData != null)
        {
            nameText += string.Format("({0})", allianceData.allianceAcronym);
        }

        if (superMineData != null)
        {
            var buildingInfo = ConfigManager.inst.DB_AllianceBuildings.Get(superMineData.ConfigId);
            var typeLocalString = string.Empty;
            // Types 3 to 6 pick the food, wood, ore or silver title. Any other type leaves the
            // fallback empty, so an unnamed mine then shows only the acronym.
            switch (buildingInfo.type)
            {
                case 3:
                    typeLocalString = Utils.XLAT("alliance_resource_building_food_title");
                    break;
                case 4:
                    typeLocalString = Utils.XLAT("alliance_resource_building_wood_title");
                    break;
                case 5:
                    typeLocalString = Utils.XLAT("alliance_resource_building_ore_title");
                    break;
                case 6:
                    typeLocalString = Utils.XLAT("alliance_resource_building_silver_title");
                    break;
            }
            nameText += !string.IsNullOrEmpty(superMineData.Name) ? superMineData.Name : typeLocalString;
            // Without mine data the status stays empty and the name holds only the acronym, if
            // any.
            statusText = string.Format("({0})", GetStateString(superMineData.CurrentState));
        }

        this.Name = nameText;
        this.m_Status.text = statusText;
    }

    /// <summary>
    /// COMPLETE reads as gathering and FREEZE reuses the storehouse frozen key; unlisted states
    /// yield an empty label inside the parentheses.
    /// </summary>
    public static string GetStateString(DB.AllianceSuperMineData.State state)
    {
        switch (state)
        {
            case DB.AllianceSuperMineData.State.UNCOMPLETE:
                return Utils.XLAT("alliance_fort_status_unfinished");
            case DB.AllianceSuperMineData.State.BUILDING:
                return Utils.XLAT("alliance_fort_status_under_construction");
            case DB.AllianceSuperMineData.State.COMPLETE:
                return Utils.XLAT("alliance_resource_building_status_gathering");
            case DB.AllianceSuperMineData.State.FREEZE:
                return Utils.XLAT("alliance_storehouse_status_frozen");
            default:
                return string.Empty;
        }
    }
}
