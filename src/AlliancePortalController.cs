/*
 * Shows an alliance portal tile. Construction props appear while its state is BUILDING. A particle
 * effect appears when the boss summon is activated or activated to rally and the portal belongs to
 * the player's own alliance. The effect field is the sorting modifier itself, so the same
 * reference is used both to toggle the effect and to set its sorting layer.
 */
using DB;
using UnityEngine;

public class AlliancePortalController : MonoBehaviour, IConstructionController
{
    public ParticleSortingOrderModifier m_VFX;
    public GameObject m_Scaffold;
    public GameObject m_Workers;
    public GameObject m_Dust;

    public void Reset()
    {
        m_VFX.gameObject.SetActive(false);
        m_Scaffold.SetActive(false);
        m_Workers.SetActive(false);
        m_Dust.SetActive(false);
    }

    public void UpdateUI(TileData tile)
    {
        AlliancePortalData hospitalData = tile.PortalData;

        if (hospitalData != null)
        {
            // The summon state comes from AllianceBuildUtils with no reference to this tile, so
            // only the alliance id check below ties the effect to this portal.
            AlliancePortalData.BossSummonState summonState = AllianceBuildUtils.GetAlliancePortalBossSummonState();

            var show = (summonState == AlliancePortalData.BossSummonState.ACTIVATED ||
                        summonState == AlliancePortalData.BossSummonState.ACTIVATED_TO_RALLY);

            // Example: with the summon ACTIVATED but a portal AllianceId that differs from the
            // player's, this is false and the effect is hidden.
            m_VFX.gameObject.SetActive(show && hospitalData.AllianceId == PlayerData.inst.allianceId);

            UpdateScaffold(hospitalData);
            UpdateWorkers(hospitalData);
            UpdateDust(hospitalData);
        }
    }

    public void SetSortingLayerID(int sortingLayerID)
    {
        m_VFX.SortingLayerName = SortingLayer.IDToName(sortingLayerID);
    }

    void UpdateScaffold(AlliancePortalData hospitalData)
    {
        bool visible = false;
        switch (hospitalData.CurrentState)
        {
            case AlliancePortalData.State.BUILDING:
                visible = true;
                break;
        }
        m_Scaffold.SetActive(visible);
    }

    void UpdateWorkers(AlliancePortalData hospitalData)
    {
        bool visible = false;
        switch (hospitalData.CurrentState)
        {
            case AlliancePortalData.State.BUILDING:
                visible = true;
                break;
        }
        m_Workers.SetActive(visible);
    }

    void UpdateDust(AlliancePortalData hospitalData)
    {
        bool visible = false;
        switch (hospitalData.CurrentState)
        {
            case AlliancePortalData.State.BUILDING:
                visible = true;
                break;
        }
        m_Dust.SetActive(visible);
    }
}
