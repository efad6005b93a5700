using UnityEngine;

/// <summary>
/// The asset drawn for a world-map tile (terrain, resource, city, building, monster camp). It
/// knows its footprint in tiles, hands the tile's state to the building views on it
/// (IConstructionController) and puts its renderers into the sorting layer of its row.
/// </summary>
public class PVETile : MonoBehaviour
{
    /// <summary>
    /// Footprint in tiles.
    /// </summary>
    public int xSize = 1;
    public int ySize = 1;

    /// <summary>
    /// Whether the asset is drawn from the footprint's centre tile rather than its top tile.
    /// </summary>
    public bool IsCenter;

    /// <summary>
    /// What the asset stands for; None takes the type of the tile it is shown for.
    /// </summary>
    public TileType tileType = TileType.None;

    TileType m_ShownType = TileType.None;

    public TileType GetTileType()
    {
        return tileType != TileType.None ? tileType : m_ShownType;
    }

    public virtual void UpdateUI(TileData tile)
    {
        if (tile == null)
        {
            return;
        }
        m_ShownType = tile.TileType;
        MonoBehaviour[] behaviours = GetComponentsInChildren<MonoBehaviour>(true);
        for (int i = 0; i < behaviours.Length; i++)
        {
            IConstructionController controller = behaviours[i] as IConstructionController;
            if (controller != null)
            {
                controller.UpdateUI(tile);
            }
        }
    }

    public virtual void SetSortingLayerID(ISortingLayerCalculator calculator)
    {
        if (calculator == null)
        {
            return;
        }
        int sortingLayerID = calculator.GetSortingLayerID();
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerID = sortingLayerID;
        }
        MonoBehaviour[] behaviours = GetComponentsInChildren<MonoBehaviour>(true);
        for (int i = 0; i < behaviours.Length; i++)
        {
            IConstructionController controller = behaviours[i] as IConstructionController;
            if (controller != null)
            {
                controller.SetSortingLayerID(sortingLayerID);
            }
        }
    }
}
