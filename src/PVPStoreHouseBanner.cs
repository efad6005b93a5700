/*
 * Shows an alliance storehouse banner. The name is the owning alliance's acronym in parentheses,
 * followed by the storehouse's own name or the default storehouse title when it has none. A
 * separate status line holds its state.
 */
using UnityEngine;

public class PVPStoreHouseBanner : SpriteBanner
{
    public TextMesh  m_Status;
    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);

        DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(tile.AllianceID);
        DB.AllianceWareHouseData storeData = tile.WareHouseData;

        string nameText = string.Empty;
        string statusText = string.Empty;;

        if (allianceData != null)
        {
            nameText += string.Format("({0})", allianceData.allianceAcronym);
        }
        if (storeData != null)
        {
            nameText += !string.IsNullOrEmpty(storeData.Name) ? storeData.Name : Utils.XLAT("alliance_storehouse_title");
            // The parentheses are added even when GetStateString returns empty for an unlisted
            // state.
            statusText = string.Format("({0})", GetStateString(storeData.CurrentState));
        }

        this.Name = nameText;
        this.m_Status.text = statusText;
    }


    /// <summary>
    /// Maps each storehouse state to a localized label; the unfinished and under-construction keys
    /// are the same ones the other alliance buildings use.
    /// </summary>
    public static string GetStateString(DB.AllianceWareHouseData.State state)
    {
        switch (state)
        {
            case DB.AllianceWareHouseData.State.UnComplete:
                return Utils.XLAT("alliance_fort_status_unfinished");
            case DB.AllianceWareHouseData.State.Building:
                return Utils.XLAT("alliance_fort_status_under_construction");
            case DB.AllianceWareHouseData.State.Complete:
                return Utils.XLAT("alliance_storehouse_status_storing");
            case DB.AllianceWareHouseData.State.Freeze:
                return Utils.XLAT("alliance_storehouse_status_frozen");
            default:
                return string.Empty;
        }
    }
}
