/*
 * Tile effect whose only live behaviour is converting a sorting layer ID to its name and
 * forwarding it to a ParticleSortingOrderModifier found at Start; the other interface members do
 * nothing.
 */
using UnityEngine;

public class StaticTileVFX : MonoBehaviour, IConstructionController
{
    ParticleSortingOrderModifier m_Modifier = null;

    void Start()
    {
        m_Modifier = GetComponent<ParticleSortingOrderModifier>();
    }

    public void UpdateUI(TileData tile)
    {
    }
    public void Reset()
    {

    }

    public void SetSortingLayerID(int sortingLayerID)
    {
        // A call before Start, or on an object without the modifier, does nothing.
        if (m_Modifier != null)
        {
            m_Modifier.SortingLayerName = SortingLayer.IDToName(sortingLayerID);
        }
    }
    
}
