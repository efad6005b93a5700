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

    /// <summary>
    /// Set by the first Update, when every script of the asset has started: the building views
    /// (whose Start finds what they re-layer) are told the sorting layer from then on.
    /// </summary>
    bool m_Started;

    /// <summary>The sorting layer given before the views started, told them at the first Update.</summary>
    int? m_PendingSortingLayerID;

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
        if (m_Started)
        {
            TellControllers(sortingLayerID);
        }
        else
        {
            m_PendingSortingLayerID = sortingLayerID;
        }
    }

    void Update()
    {
        if (!m_Started)
        {
            m_Started = true;
            if (m_PendingSortingLayerID.HasValue)
            {
                TellControllers(m_PendingSortingLayerID.Value);
            }
        }
    }

    void TellControllers(int sortingLayerID)
    {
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
