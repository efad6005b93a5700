/*
 * Toggles construction props on an alliance super mine tile. Scaffold, workers and dust are active
 * only while its state is BUILDING. UpdateUI does nothing when the tile lacks super mine data.
 * Both Reset and the war-list view switch all three off, so a pooled instance starts with no props
 * shown.
 */
using UnityEngine;
using DB;

public class AllianceSuperMineController : MonoBehaviour, IConstructionController
{
    public GameObject m_Scaffold;
    public GameObject m_Workers;
    public GameObject m_Dust;

    public void UpdateUI(TileData tile)
    {
        // Read once and passed to each helper, so all three props are decided from the same state
        // value.
        AllianceSuperMineData superMineData = tile.SuperMineData;
        
        if(superMineData != null )
        {
            UpdateScaffold(superMineData);
            UpdateWorkers(superMineData);
            UpdateDust(superMineData);
        }
    }

    public void UpdateForWarList(AllianceSuperMineData superMineData)
    {
        m_Scaffold.SetActive(false);
        m_Workers.SetActive(false);
        m_Dust.SetActive(false);
    }

    public void Reset()
    {
        m_Scaffold.SetActive(false);
        m_Workers.SetActive(false);
        m_Dust.SetActive(false);
    }

    void UpdateScaffold(AllianceSuperMineData superMineData)
    {
        bool visible = false;
        // Only BUILDING sets visible; every other state leaves the default false.
        switch (superMineData.CurrentState)
        {
            case AllianceSuperMineData.State.BUILDING:
                visible = true;
                break;
        }
        m_Scaffold.SetActive(visible);
    }

    void UpdateWorkers(AllianceSuperMineData superMineData)
    {
        bool visible = false;
        switch (superMineData.CurrentState)
        {
            case AllianceSuperMineData.State.BUILDING:
                visible = true;
                break;
        }
        m_Workers.SetActive(visible);
    }

    void UpdateDust(AllianceSuperMineData superMineData)
    {
        bool visible = false;
        switch (superMineData.CurrentState)
        {
            case AllianceSuperMineData.State.BUILDING:
                visible = true;
                break;
        }
        m_Dust.SetActive(visible);
    }

    /// <summary>
    /// The body is empty, so the props keep the sorting layer set on their objects.
    /// </summary>
    public void SetSortingLayerID(int sortingLayerID)
    {
    }
}
