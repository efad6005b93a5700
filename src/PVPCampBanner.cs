/*
 * Shows the base sprite banner for a tile but always blanks its name.
 */
using UnityEngine;

public class PVPCampBanner : SpriteBanner {

    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);
        Name = string.Empty;
    }
}
