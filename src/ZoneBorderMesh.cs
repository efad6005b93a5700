using UnityEngine;
using DB;

/// <summary>
/// Outline of an alliance fortress's zone on the map: a band along the edge of the diamond of
/// tiles within the zone's radius around the fortress, built into this object's mesh in map
/// pixels, in the colour SetColor gives (own alliance or foreign).
/// </summary>
public class ZoneBorderMesh : MonoBehaviour
{
    public float Thickness = 20f;

    Mesh m_Mesh;
    Color m_Color = Color.white;
    Vector3[] m_Corners = new Vector3[0];

    public Vector3[] Corners
    {
        get { return m_Corners; }
    }

    public Color CurrentColor
    {
        get { return m_Color; }
    }

    public void BuildMesh(ZoneBorderData borderData)
    {
        if (borderData == null)
        {
            return;
        }
        DynamicMapData mapData = MapUtils.IsPitWorld(borderData.Location.K) ? PitMapData.MapData : PVPMapData.MapData;
        Vector3 center = mapData.ConvertTileKXYToPixelPosition(borderData.Location);
        // A zone of radius r reaches r whole tiles out in each direction; one tile is two
        // quarter-tile steps.
        float rx = (borderData.Radius + 0.5f) * mapData.PixelsPerTile.x;
        float ry = (borderData.Radius + 0.5f) * mapData.PixelsPerTile.y;
        m_Corners = new Vector3[]
        {
            center + new Vector3(0f, ry, 0f),
            center + new Vector3(rx, 0f, 0f),
            center + new Vector3(0f, -ry, 0f),
            center + new Vector3(-rx, 0f, 0f),
        };

        Vector3[] vertices = new Vector3[8];
        float innerScale = rx > Thickness ? (rx - Thickness) / rx : 0f;
        for (int i = 0; i < 4; i++)
        {
            vertices[i] = m_Corners[i];
            vertices[i + 4] = center + (m_Corners[i] - center) * innerScale;
        }
        int[] triangles = new int[24];
        for (int i = 0; i < 4; i++)
        {
            int next = (i + 1) % 4;
            int t = i * 6;
            triangles[t] = i;
            triangles[t + 1] = next;
            triangles[t + 2] = i + 4;
            triangles[t + 3] = next;
            triangles[t + 4] = next + 4;
            triangles[t + 5] = i + 4;
        }

        if (m_Mesh == null)
        {
            m_Mesh = new Mesh();
        }
        m_Mesh.vertices = vertices;
        m_Mesh.triangles = triangles;
        ApplyColor();

        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = gameObject.AddComponent<MeshFilter>();
        }
        filter.mesh = m_Mesh;
    }

    public void SetColor(Color color)
    {
        m_Color = color;
        ApplyColor();
    }

    void ApplyColor()
    {
        if (m_Mesh != null)
        {
            Color[] colors = new Color[m_Mesh.vertices.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = m_Color;
            }
            m_Mesh.colors = colors;
        }
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null && meshRenderer.sharedMaterial != null)
        {
            meshRenderer.sharedMaterial.color = m_Color;
        }
    }
}
