using UnityEngine;

/// <summary>
/// Base of the world-map tile banners (name and level plate over a tile). The subclasses fill Name
/// and Level from the tile in UpdateUI; the banner's renderers take the tile's sorting layer.
/// Banners are pooled by the prefab spawner, which calls OnInitialize and OnFinalize.
/// </summary>
public class SpriteBanner : MonoBehaviour, IRecycle
{
    public TextMesh m_NameLabel;
    public TextMesh m_LevelLabel;
    public Renderer m_NameRenderer;
    public GameObject m_LevelRoot;
    /// <summary>
    /// Plate behind the name.
    /// </summary>
    public SpriteRenderer m_Background;
    /// <summary>
    /// Optional parts of a banner: the alliance war line, the king skill and the temple skill
    /// marks. Each shows the tile the banner shows.
    /// </summary>
    public PVPAllianceWarBannerPart m_AllianceWarBannerPart;
    public PVPKingSkillBannerPart m_KingSkillBannerPart;
    public PVPTempleSkillBannerPart m_TempleSkillBannerPart;

    string m_NameText = string.Empty;
    string m_LevelText = string.Empty;
    TileData m_Tile;

    /// <summary>
    /// Name line of the banner.
    /// </summary>
    public string Name
    {
        get { return m_NameText; }
        set
        {
            m_NameText = value ?? string.Empty;
            if (m_NameLabel != null)
            {
                m_NameLabel.text = m_NameText;
            }
        }
    }

    /// <summary>
    /// Level plate; an empty level hides the plate.
    /// </summary>
    public string Level
    {
        get { return m_LevelText; }
        set
        {
            m_LevelText = value ?? string.Empty;
            if (m_LevelLabel != null)
            {
                m_LevelLabel.text = m_LevelText;
            }
            if (m_LevelRoot != null)
            {
                m_LevelRoot.SetActive(!string.IsNullOrEmpty(m_LevelText));
            }
        }
    }

    /// <summary>
    /// Tile types that show a banner.
    /// </summary>
    public static bool CanHaveBanner(TileType type)
    {
        switch (type)
        {
            case TileType.City:
            case TileType.Camp:
            case TileType.Resource1:
            case TileType.Resource2:
            case TileType.Resource3:
            case TileType.Resource4:
            case TileType.PitMine:
            case TileType.Encounter:
            case TileType.GveCamp:
            case TileType.EventVisitNPC:
            case TileType.Digsite:
            case TileType.AllianceFortress:
            case TileType.AllianceWarehouse:
            case TileType.AllianceSuperMine:
            case TileType.AlliancePortal:
            case TileType.AllianceHospital:
            case TileType.AllianceValhalla:
            case TileType.AllianceTemple:
            case TileType.KingdomBoss:
            case TileType.WorldBoss:
            case TileType.Wonder:
            case TileType.WonderTower:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The tile the banner was last updated for.
    /// </summary>
    public TileData CurrentTile
    {
        get { return m_Tile; }
    }

    /// <summary>
    /// The base remembers the tile and hands it to the banner's parts; subclasses fill the name,
    /// the level and their own parts.
    /// </summary>
    public virtual void UpdateUI(TileData tile)
    {
        m_Tile = tile;
        if (tile == null)
        {
            return;
        }
        if (m_AllianceWarBannerPart)
        {
            m_AllianceWarBannerPart.SetTileData(tile, m_NameLabel, m_NameRenderer);
        }
        if (m_KingSkillBannerPart)
        {
            m_KingSkillBannerPart.SetTileData(tile);
        }
        if (m_TempleSkillBannerPart)
        {
            m_TempleSkillBannerPart.SetTileData(tile);
        }
    }

    public void SetSortingLayerID(ISortingLayerCalculator calculator)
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
    }

    public virtual void OnInitialize()
    {
    }

    /// <summary>
    /// Back in the pool: the texts are cleared so the next tile starts blank.
    /// </summary>
    public virtual void OnFinalize()
    {
        m_Tile = null;
        Name = string.Empty;
        Level = string.Empty;
    }
}
