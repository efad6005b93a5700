/*
 * Shows an alliance Valhalla tile. Scaffold, workers and dust appear while the state is BUILDING,
 * and a fire object appears only in the COMPLETE state. UpdateUI leaves everything unchanged when
 * the tile has no Valhalla data. Reset hides all four objects, while the war-list view hides the
 * three construction props and leaves the fire as it was.
 */
using UnityEngine;
using DB;

public class AllianceValhallaController : MonoBehaviour, IConstructionController
{
	public GameObject m_Scaffold;
	public GameObject m_Workers;
	public GameObject m_Dust;
    /// <summary>
    /// Kept apart from the construction props because it is shown for COMPLETE rather than
    /// BUILDING.
    /// </summary>
    public GameObject m_Fire;

    public void UpdateUI(TileData tile)
    {
        AllianceValhallaData valhallaData = tile.ValhallaData;

        if (valhallaData != null)
        {
            UpdateScaffold(valhallaData);
            UpdateWorkers(valhallaData);
            UpdateDust(valhallaData);
            UpdateFire(valhallaData);
        }
    }

    /// <summary>
    /// The fire is not touched here, so if it was on, a completed Valhalla keeps its fire in this
    /// view.
    /// </summary>
    public void UpdateForWarList(AllianceValhallaData valhalla)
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
        m_Fire.SetActive(false);
    }

    void UpdateScaffold(AllianceValhallaData valhalla)
    {
        bool visible = false;
        switch (valhalla.CurrentState)
        {
            case AllianceValhallaData.State.BUILDING:
                visible = true;
                break;
        }
        m_Scaffold.SetActive(visible);
    }

    void UpdateWorkers(AllianceValhallaData valhalla)
    {
        bool visible = false;
        switch (valhalla.CurrentState)
        {
            case AllianceValhallaData.State.BUILDING:
                visible = true;
                break;
        }
        m_Workers.SetActive(visible);
    }

    void UpdateDust(AllianceValhallaData valhalla)
    {
        bool visible = false;
        switch (valhalla.CurrentState)
        {
            case AllianceValhallaData.State.BUILDING:
                visible = true;
                break;
        }
        m_Dust.SetActive(visible);
    }

    /// <summary>
    /// Example: BUILDING turns scaffold, workers and dust on and the fire off; COMPLETE turns the
    /// fire on and the three props off.
    /// </summary>
    void UpdateFire(AllianceValhallaData valhalla)
    {
        bool visible = false;
        switch (valhalla.CurrentState)
        {
            case AllianceValhallaData.State.COMPLETE:
                visible = true;
                break;
        }
        m_Fire.SetActive(visible);
    }

	public void SetSortingLayerID(int sortingLayerID)
	{
	}
}
