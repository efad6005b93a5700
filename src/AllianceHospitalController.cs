/*
 * Shows construction props on an alliance hospital tile. Scaffold, workers and dust appear
 * together only while the hospital's state enum is BUILDING, and are hidden in every other state.
 * UpdateUI leaves them as they were when the tile has no hospital data; Reset and the war-list
 * view hide all three.
 */
using UnityEngine;
using DB;

public class AllianceHospitalController : MonoBehaviour, IConstructionController
{
    public GameObject m_Scaffold;
    public GameObject m_Workers;
    public GameObject m_Dust;

    public void UpdateUI(TileData tile)
    {
        AllianceHospitalData hospitalData = tile.HospitalData;

        if (hospitalData != null)
        {
            UpdateScaffold(hospitalData);
            UpdateWorkers(hospitalData);
            UpdateDust(hospitalData);
        }
    }

    public void UpdateForWarList(AllianceHospitalData hospital)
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
    /// Because visible defaults to false, any state other than BUILDING hides the scaffold; the
    /// worker and dust methods follow the same rule.
    /// </summary>
    void UpdateScaffold(AllianceHospitalData hospital)
    {
        bool visible = false;
        switch (hospital.CurrentState)
        {
            case AllianceHospitalData.State.BUILDING:
                visible = true;
                break;
        }
        m_Scaffold.SetActive(visible);
    }

    void UpdateWorkers(AllianceHospitalData hospital)
    {
        bool visible = false;
        switch (hospital.CurrentState)
        {
            case AllianceHospitalData.State.BUILDING:
                visible = true;
                break;
        }
        m_Workers.SetActive(visible);
    }

    void UpdateDust(AllianceHospitalData hospital)
    {
        bool visible = false;
        switch (hospital.CurrentState)
        {
            case AllianceHospitalData.State.BUILDING:
                visible = true;
                break;
        }
        m_Dust.SetActive(visible);
    }

    /// <summary>
    /// The body is empty, so no sorting layer is changed for these objects.
    /// </summary>
    public void SetSortingLayerID(int sortingLayerID)
    {
    }
}
