/*
 * Defers alliance magic effect updates. UpdateUI only stores the tile and marks it dirty; the next
 * Update then calls the tile's Magic.UpdateVFX under this transform once and clears the flag.
 */
using UnityEngine;

public class AllianceTempleSkillVFX : MonoBehaviour, IConstructionController
{
    private TileData m_TileData;
    private bool m_dirty;

    // Used to recycle, do not just remove the function.
    public void Reset()
    {
        m_dirty = false;
    }

    public void UpdateUI(TileData tile)
    {
        m_TileData = tile;
        m_dirty = true;
    }

    public void SetSortingLayerID(int sortingLayerID)
    {
        m_TileData.Magic.SetSortingLayerID(sortingLayerID);
    }

    public void Update()
    {
        if (m_dirty && m_TileData != null)
        {
            m_dirty = false;
            m_TileData.Magic.UpdateVFX(transform);
        }
    }
}
