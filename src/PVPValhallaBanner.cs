/*
 * Shows a Valhalla building banner. The name is the alliance acronym plus the building's custom
 * name, or its configured local name when unnamed. A status line shows its state.
 */
using UnityEngine;

public class PVPValhallaBanner : SpriteBanner
{
    public TextMesh m_Status;

    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);

        string nameText = string.Empty;
        string statusText = string.Empty;

        DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(tile.AllianceID);
        if (allianceData != null)
        {
            nameText += string.Format("({0})", allianceData.allianceAcronym);
        }

        DB.AllianceValhallaData valhallaData = tile.ValhallaData;
        if (valhallaData != null)
        {
            AllianceBuildingStaticInfo valhallaInfo = ConfigManager.inst.DB_AllianceBuildings.Get(valhallaData.ConfigId);
            // The config lookup by ConfigId supplies LocalName, which is used only for an unnamed
            // building.
            nameText += !string.IsNullOrEmpty(valhallaData.Name) ? valhallaData.Name : valhallaInfo.LocalName;
        }

        this.Name = nameText;

        // Called even without Valhalla data, which yields an empty status.
        this.m_Status.text = GetStateString(valhallaData);
    }

    /// <summary>
    /// Only the unfinished and under-construction states produce a parenthesized label; every other
    /// state clears the status.
    /// </summary>
    private static string GetStateString(DB.AllianceValhallaData valhalla)
    {
        if (valhalla == null)
        {
            return string.Empty;
        }

        switch (valhalla.CurrentState)
        {
            case DB.AllianceValhallaData.State.UNCOMPLETE:
                return string.Format("({0})", Utils.XLAT("alliance_fort_status_unfinished"));
            case DB.AllianceValhallaData.State.BUILDING:
                return string.Format("({0})", Utils.XLAT("alliance_fort_status_under_construction"));
            default:
                return string.Empty;
        }
    }
}
