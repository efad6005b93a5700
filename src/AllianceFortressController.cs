/*
 * Shows an alliance fortress on the map: the owning alliance's symbol and acronym, a broken or
 * intact sprite, and construction props, all chosen from the fortress state string on the tile.
 * UpdateUI turns the symbol and name on before it reads the tile, so they are visible even when
 * the tile is null. Reset and UpdateForWarList hide them again. The name's Renderer is cached in
 * Start, and SetSortingLayerID changes only that renderer.
 */
using DB;
using UnityEngine;

public class AllianceFortressController : MonoBehaviour, IConstructionController
{
    public SpriteRenderer m_Renderer;
    public Sprite m_Broken;
    public Sprite m_Intact;
    public GameObject m_Scaffold;
    public GameObject m_Workers;
    public GameObject m_Dust;

    public PVPAllianceSymbol m_AllianceSymbol;
    public TextMesh m_AllianceName;
    /// <summary>
    /// Cached from m_AllianceName in Start; it stays null when there is no name mesh.
    /// </summary>
    private Renderer m_NameRenderer;

    private void Start()
    {
        if (m_AllianceName)
        {
            m_NameRenderer = m_AllianceName.GetComponent<Renderer>();
        }
    }

    public void UpdateUI(TileData tile)
    {
        if (m_AllianceSymbol != null)
        {
            NGUITools.SetActive(m_AllianceSymbol.gameObject, true);
        }

        if (m_AllianceName != null)
        {
            NGUITools.SetActive(m_AllianceName.gameObject, true);
        }

        // A null tile returns here, after the symbol and name have been switched on, so they keep
        // their previous content.
        if (tile == null)
            return;

        // Looked up by the tile's alliance id. When nothing is found, the symbol and name keep
        // whatever they showed before.
        AllianceData allinanceData = DBManager.inst.DB_Alliance.Get(tile.AllianceID);
        AllianceFortressData allianceFortressData = tile.FortressData;

        if (allinanceData != null)
        {
            m_AllianceSymbol.SetSymbols(allinanceData.allianceSymbolCode);
            m_AllianceName.text = allinanceData.allianceAcronym;
        }

        if(allianceFortressData != null)
        {
            UpdateSprite(allianceFortressData);
            UpdateScaffold(allianceFortressData);
            UpdateWorkers(allianceFortressData);
            UpdateDust(allianceFortressData);
        }
    }

    /// <summary>
    /// Gives the same visible result as Reset: symbol and name hidden, intact sprite, and no
    /// construction props.
    /// </summary>
    public void UpdateForWarList(AllianceFortressData fortressData)
    {
        m_AllianceSymbol.gameObject.SetActive(false);
        m_AllianceName.gameObject.SetActive(false);

        m_Renderer.sprite = m_Intact;

        m_Scaffold.SetActive(false);
        m_Workers.SetActive(false);
        m_Dust.SetActive(false);
    }

    public void Reset()
    {
        m_Renderer.sprite = m_Intact;

        m_Scaffold.SetActive(false);
        m_Workers.SetActive(false);
        m_Dust.SetActive(false);
        m_AllianceSymbol.gameObject.SetActive(false);
        m_AllianceName.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each listed state, from unComplete to broken, maps to the broken sprite; any other string
    /// falls to default and gets the intact sprite.
    /// </summary>
    void UpdateSprite(AllianceFortressData fortressData)
    {
        switch (fortressData.State)
        {
            case "unComplete":
            case "building":
            case "repairing":
            case "demolishing":
            case "broken":
                m_Renderer.sprite = m_Broken;
                break;

            default:
                m_Renderer.sprite = m_Intact;
                break;
        }
    }

    /// <summary>
    /// The scaffold shows only while building or repairing. Demolishing shows workers and dust but
    /// no scaffold.
    /// </summary>
    void UpdateScaffold(AllianceFortressData fortressData)
    {
        bool visible = false;
        switch (fortressData.State)
        {
            case "building":
            case "repairing":
                visible = true;
                break;
        }
        m_Scaffold.SetActive(visible);
    }

    void UpdateWorkers(AllianceFortressData fortressData)
    {
        bool visible = false;
        switch (fortressData.State)
        {
            case "building":
            case "repairing":
            case "demolishing":
                visible = true;
                break;
        }
        m_Workers.SetActive(visible);
    }

    void UpdateDust(AllianceFortressData fortressData)
    {
        bool visible = false;
        switch (fortressData.State)
        {
            case "building":
            case "repairing":
            case "demolishing":
                visible = true;
                break;
        }
        m_Dust.SetActive(visible);
    }

    /// <summary>
    /// Only the acronym's renderer gets the new layer; the symbol is left on its own layer.
    /// </summary>
    public void SetSortingLayerID(int sortingLayerID)
    {
        m_NameRenderer.sortingLayerID = sortingLayerID;
    }
}
