using UnityEngine;

/// <summary>
/// A sprite of a UI atlas drawn as a mesh in the world (alliance symbols, banner frames, bars on
/// the map). It keeps the sprite name, the size in pixels and how the sprite fills it; the mesh is
/// rebuilt when any of them changes.
/// </summary>
public class UISpriteMesh : MonoBehaviour
{
    public enum FillType
    {
        Simple,
        Sliced,
        Tiled,
        Filled
    }

    [SerializeField]
    protected UIAtlas m_Atlas;
    [SerializeField]
    protected string m_SpriteName = string.Empty;
    [SerializeField]
    protected int m_Width = 100;
    [SerializeField]
    protected int m_Height = 100;
    [SerializeField]
    protected FillType m_FillType = FillType.Simple;
    [SerializeField]
    protected Color m_Color = Color.white;

    Mesh m_Mesh;
    bool m_Dirty = true;

    public UIAtlas atlas
    {
        get { return m_Atlas; }
        set { if (m_Atlas != value) { m_Atlas = value; m_Dirty = true; } }
    }

    public string spriteName
    {
        get { return m_SpriteName; }
        set { if (m_SpriteName != value) { m_SpriteName = value ?? string.Empty; m_Dirty = true; } }
    }

    public int width
    {
        get { return m_Width; }
        set { if (m_Width != value) { m_Width = Mathf.Max(0, value); m_Dirty = true; } }
    }

    public int height
    {
        get { return m_Height; }
        set { if (m_Height != value) { m_Height = Mathf.Max(0, value); m_Dirty = true; } }
    }

    public FillType fillType
    {
        get { return m_FillType; }
        set { if (m_FillType != value) { m_FillType = value; m_Dirty = true; } }
    }

    public Color color
    {
        get { return m_Color; }
        set { if (m_Color != value) { m_Color = value; m_Dirty = true; } }
    }

    public Mesh mesh
    {
        get
        {
            if (m_Dirty)
            {
                Rebuild();
            }
            return m_Mesh;
        }
    }

    void LateUpdate()
    {
        if (m_Dirty)
        {
            Rebuild();
        }
    }

    /// <summary>
    /// A quad of width x height centred on the object (a sliced sprite keeps the same outline;
    /// its borders only change how the texture is spread).
    /// </summary>
    void Rebuild()
    {
        m_Dirty = false;
        if (m_Mesh == null)
        {
            m_Mesh = new Mesh();
        }
        float hw = 0.5f * m_Width;
        float hh = 0.5f * m_Height;
        m_Mesh.vertices = new Vector3[]
        {
            new Vector3(-hw, -hh, 0f), new Vector3(-hw, hh, 0f), new Vector3(hw, hh, 0f), new Vector3(hw, -hh, 0f)
        };
        m_Mesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };
        m_Mesh.colors = new Color[] { m_Color, m_Color, m_Color, m_Color };
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter != null)
        {
            filter.mesh = m_Mesh;
        }
    }
}
