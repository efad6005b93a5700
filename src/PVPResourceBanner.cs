/*
 * Shows a resource tile's banner, rewriting the level text only when the tile's level changes.
 */
using UnityEngine;

public class PVPResourceBanner : SpriteBanner
{
    private long m_Level;

    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);

        long level = tile.Level;

        if (m_Level != level)
        {
            m_Level = level;
            this.Level = m_Level.ToString();
        }
    }
}
