/*
 * Labels encounter, festival-visit NPC and GVE camp tiles with a level and a localized name, and
 * places a circle graphic just left of the name. UpdateUI rewrites the texts only when the tile
 * type, resource id or level changes, then flags the circle for repositioning in the next Update.
 * That Update also lowers GVE camp banners once. OnFinalize undoes that lowering and clears the
 * cached keys, so a reused banner starts fresh.
 */
using I2.Loc;
using UnityEngine;

public class PVPEncounterBanner : SpriteBanner
{
    public UISpriteMesh m_Circle;

    private TileType m_TileType;

    private long m_ResourceId;

    private long m_Level;

    private bool m_UpdateAnchor;

    private bool m_Lowered;

    public override void OnFinalize()
    {
        base.OnFinalize();
        if (this.m_Lowered)
        {
            Vector3 position = base.transform.localPosition;
            // Adds back the 80 units taken off for GVE camps, so the position is restored before
            // the banner is reused.
            position.y += 80f;
            base.transform.localPosition = position;
            this.m_Lowered = false;
        }
        this.m_TileType = TileType.None;
        this.m_ResourceId = 0L;
        this.m_Level = 0L;
        this.m_UpdateAnchor = false;
    }

    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);
        // Comparing the cached keys skips the config lookups when the same tile is redrawn. Other
        // tile types keep the previous texts but still get the anchor refresh.
        if (this.m_TileType != tile.TileType || this.m_ResourceId != tile.ResourceId || this.m_Level != tile.Level)
        {
            this.m_TileType = tile.TileType;
            this.m_ResourceId = tile.ResourceId;
            this.m_Level = tile.Level;
            if (tile.TileType == TileType.Encounter)
            {
                WorldEncounterData data = ConfigManager.inst.DB_WorldEncount.GetData(tile.ResourceId);
                if (data != null)
                {
                    Level = data.level;
                    Name = ScriptLocalization.Get(data.Name, false);
                }
                else
                {
                    D.error("Bad world encounter data! " + tile.Location, new object[0]);
                }
            }
            else if (tile.TileType == TileType.EventVisitNPC)
            {
                FestivalVisitInfo data3 = ConfigManager.inst.DB_FestivalVisit.GetData(tile.ResourceId);
                if (data3 != null)
                {
                    Level = 1.ToString();
                    Name = data3.LOC_Name;
                }
            }
            else if (tile.TileType == TileType.GveCamp)
            {
                Level = tile.Level.ToString();
                Name = ScriptLocalization.Get("gve_tile_name", true);
            }
            this.m_UpdateAnchor = true;
        }
    }

    private void Update()
    {
        if (this.m_UpdateAnchor)
        {
            this.m_UpdateAnchor = false;
            // The circle is placed at the name's left edge and vertical center, converted into the
            // name label's local space, then moved left by half its own width.
            if (this.m_NameRenderer)
            {
                Bounds bounds = this.m_NameRenderer.bounds;
                Vector3 vector = new Vector3(bounds.min.x, bounds.center.y, bounds.center.z);
                vector = this.m_NameLabel.transform.InverseTransformPoint(vector);
                vector.x -= 0.5f * m_Circle.width;
                this.m_Circle.transform.localPosition = vector;
            }
            if (this.m_TileType == TileType.GveCamp && !this.m_Lowered)
            {
                Vector3 localPosition = base.transform.localPosition;
                // GveCamp banners are moved 80 units lower, once until the banner is finalized.
                localPosition.y -= 80f;
                base.transform.localPosition = localPosition;
                this.m_Lowered = true;
            }
        }
    }
}
