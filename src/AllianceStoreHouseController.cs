/*
 * Shows construction props on an alliance warehouse tile. Scaffold, workers and dust are shown
 * together only while the state is Building, and are hidden otherwise. When the tile has no
 * warehouse data, UpdateUI changes nothing; Reset and UpdateForWarList hide all three.
 */
using UnityEngine;
using DB;

public class AllianceStoreHouseController : MonoBehaviour, IConstructionController
{
    public GameObject m_Scaffold;
    public GameObject m_Workers;
    public GameObject m_Dust;

    public void UpdateUI(TileData tile)
    {
        // Null means the tile holds no warehouse data, and the props keep whatever state they last
        // had.
        AllianceWareHouseData wareHouseData = tile.WareHouseData;

        if (wareHouseData != null)
        {
            UpdateScaffold(wareHouseData);
            UpdateWorkers(wareHouseData);
            UpdateDust(wareHouseData);
        }
    }

    public void UpdateForWarList(AllianceWareHouseData wareHouseData)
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

    /// <summary>
    /// Any state other than Building falls through with visible still false, so the scaffold is
    /// hidden.
    /// </summary>
    void UpdateScaffold(AllianceWareHouseData wareHouseData)
    {
        bool visible = false;
        switch (wareHouseData.CurrentState)
        {
            case AllianceWareHouseData.State.Building:
                visible = true;
                break;
        }
        m_Scaffold.SetActive(visible);
    }

    void UpdateWorkers(AllianceWareHouseData wareHouseData)
    {
        bool visible = false;
        switch (wareHouseData.CurrentState)
        {
            case AllianceWareHouseData.State.Building:
                visible = true;
                break;
        }
        m_Workers.SetActive(visible);
    }

    void UpdateDust(AllianceWareHouseData wareHouseData)
    {
        bool visible = false;
        switch (wareHouseData.CurrentState)
        {
            case AllianceWareHouseData.State.Building:
                visible = true;
                break;
        }
        m_Dust.SetActive(visible);
    }

    /// <summary>
    /// The body is empty, so sorting layers are left unchanged.
    /// </summary>
    public void SetSortingLayerID(int sortingLayerID)
    {
    }
}
