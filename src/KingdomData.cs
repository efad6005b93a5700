using UnityEngine;

/// <summary>
/// One kingdom of the 3x3 set KingdomAgent keeps around the camera: its place in the kingdom grid,
/// its pixel rectangle and, while any of it is in view, the ground object that stands for it under
/// the map root. Drawing is the engine's; this only keeps the object and its state.
/// </summary>
public class KingdomData
{
    private int m_KingdomX;
    private int m_KingdomY;
    private DynamicMapData m_MapData;
    private Rect m_Dimension;
    private GameObject m_Ground;
    private bool m_Valid;

    public int KingdomX
    {
        get { return m_KingdomX; }
    }

    public int KingdomY
    {
        get { return m_KingdomY; }
    }

    /// <summary>
    /// The kingdom's id, or 0 when no active kingdom sits at this place of the grid.
    /// </summary>
    public long WorldID
    {
        get
        {
            if (m_MapData == null)
            {
                return 0;
            }
            ActiveKingdom kingdom = m_MapData.FindKingdomByLocation(m_KingdomX, m_KingdomY);
            return kingdom != null ? kingdom.WorldID : 0;
        }
    }

    public bool IsActive
    {
        get { return WorldID != 0; }
    }

    /// <summary>
    /// Pixel rectangle of the kingdom: x/y is its top-left corner, and the height is negative
    /// because pixel Y falls as tile Y grows.
    /// </summary>
    public Rect Dimension
    {
        get { return m_Dimension; }
    }

    public void Reset(int kingdomX, int kingdomY, DynamicMapData mapData)
    {
        Dispose();
        m_KingdomX = kingdomX;
        m_KingdomY = kingdomY;
        m_MapData = mapData;
        Vector2 origin = mapData.CalculateKingdomPixelOrigin(kingdomX, kingdomY);
        m_Dimension = new Rect(origin.x, origin.y, mapData.PixelsPerKingdom.x, -mapData.PixelsPerKingdom.y);
        m_Valid = true;
    }

    /// <summary>
    /// The ground object exists while the kingdom is active and overlaps the viewport.
    /// </summary>
    public void CullAndShow(Rect viewport, Transform parent)
    {
        if (!m_Valid)
        {
            return;
        }

        bool visible = IsActive && viewport.Overlaps(m_Dimension, true);
        if (visible)
        {
            if (m_Ground == null && parent != null)
            {
                m_Ground = new GameObject(string.Format("Kingdom_{0}_{1}", m_KingdomX, m_KingdomY));
                m_Ground.transform.SetParent(parent, false);
                m_Ground.transform.localPosition = new Vector3(m_Dimension.x, m_Dimension.y, 0f);
                m_Ground.transform.localScale = Vector3.one;
            }
        }
        else if (m_Ground != null)
        {
            Object.Destroy(m_Ground);
            m_Ground = null;
        }
    }

    /// <summary>
    /// Debug outline of every block of the kingdom.
    /// </summary>
    public void DrawBlockBorders(Color color)
    {
        if (!m_Valid || m_MapData == null)
        {
            return;
        }
        int blocksX = (int)m_MapData.BlocksPerKingdom.x;
        int blocksY = (int)m_MapData.BlocksPerKingdom.y;
        float width = m_MapData.PixelsPerBlock.x;
        float height = m_MapData.PixelsPerBlock.y;
        for (int i = 0; i <= blocksX; i++)
        {
            Vector3 top = new Vector3(m_Dimension.x + i * width, m_Dimension.y, 0f);
            Vector3 bottom = new Vector3(top.x, m_Dimension.y - blocksY * height, 0f);
            Debug.DrawLine(top, bottom, color);
        }
        for (int j = 0; j <= blocksY; j++)
        {
            Vector3 left = new Vector3(m_Dimension.x, m_Dimension.y - j * height, 0f);
            Vector3 right = new Vector3(m_Dimension.x + blocksX * width, left.y, 0f);
            Debug.DrawLine(left, right, color);
        }
    }

    public void Dispose()
    {
        if (m_Ground != null)
        {
            Object.Destroy(m_Ground);
            m_Ground = null;
        }
        m_Valid = false;
    }
}
