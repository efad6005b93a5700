/*
 * Drives the alliance altar's map visuals. Scaffold, workers and dust follow the temple state
 * string, while a charging or an interrupt effect follows alliance magic data. Each UpdateUI call
 * moves the current effect flags into the last flags, recomputes the current ones, and acts only
 * where the two differ, so an effect that stays on is not recreated on every refresh. OnFinalize
 * stops both effects and clears all flags, so the next use starts with nothing playing.
 */
using DB;
using UnityEngine;

public class AllianceDragonAltarController : MonoBehaviour, IRecycle, IConstructionController
{
    public GameObject m_Scaffold;
    public GameObject m_Workers;
    public GameObject m_Dust;

    /// <summary>
    /// Slot index into the handle, path and flag arrays. COUNT sizes only the flag arrays, so a new
    /// slot also needs entries in m_VFXHandles and m_VFXPaths.
    /// </summary>
    private enum VisualEffect
    {
        CHARGING,
        INTERRUPT,
        COUNT
    }

    /// <summary>
    /// Holds one VfxManager handle per slot, and -1 when the slot has no live effect.
    /// </summary>
    private long[] m_VFXHandles = { -1L, -1L };

    private static string[] m_VFXPaths =
        {"Prefab/VFX/Altar/fx_altar_charging", "Prefab/VFX/Altar/fx_altar_interrupt"};

    private bool[] m_LastVFX = new bool[(int) VisualEffect.COUNT];
    private bool[] m_CurrentVFX = new bool[(int) VisualEffect.COUNT];

    public void OnInitialize()
    {

    }

    public void OnFinalize()
    {
        StopCurrentEffect(VisualEffect.CHARGING);
        StopCurrentEffect(VisualEffect.INTERRUPT);

        for (int i = 0; i < (int)VisualEffect.COUNT; ++i)
        {
            m_LastVFX[i] = false;
            m_CurrentVFX[i] = false;
        }
    }

    /// <summary>
    /// The checks run in order, so an interrupted skill overrides a charging one. Example: when
    /// both are found, CHARGING is false and INTERRUPT is true; when neither is found, both are
    /// false.
    /// </summary>
    private void FigureOut(TileData tile)
    {
        for (int i = 0; i < (int) VisualEffect.COUNT; ++i)
        {
            m_LastVFX[i] = m_CurrentVFX[i];
            m_CurrentVFX[i] = false;
        }

        var power = DBManager.inst.DB_AllianceMagic.GetCurrentPowerUpSkillByAllianceId(tile.AllianceID);

        if (power != null)
        {
            m_CurrentVFX[(int)VisualEffect.CHARGING] = true;
            m_CurrentVFX[(int) VisualEffect.INTERRUPT] = false;
        }

        var interupted = DBManager.inst.DB_AllianceMagic.GetCurrentInterruptedSkillByAllianceId(tile.AllianceID);

        if (interupted != null)
        {
            // Reset once. It will show only once. So that if a new player enters into this city later, the vfx won't be shown.
            interupted.Interrupt = false;
            m_CurrentVFX[(int) VisualEffect.CHARGING] = false;
            m_CurrentVFX[(int) VisualEffect.INTERRUPT] = true;
        }

    }

    public void UpdateUI(TileData tile)
    {
        AllianceTempleData allianceTempleData = tile.TempleData;

        if (allianceTempleData != null)
        {
            UpdateScaffold(allianceTempleData);
            UpdateWorkers(allianceTempleData);
            UpdateDust(allianceTempleData);
        }

        FigureOut(tile);

        // For each slot, true then false stops the effect and false then true plays it; true twice
        // leaves the running effect as it is.
        for (int i = 0; i < (int) VisualEffect.COUNT; ++i)
        {
            if (m_LastVFX[i] && m_CurrentVFX[i] == false)
            {
                StopCurrentEffect((VisualEffect)i);
            }

            if (m_LastVFX[i] == false && m_CurrentVFX[i])
            {
                PlayEffect((VisualEffect)i, transform);
            }
        }

    }

    public void UpdateForWarList(AllianceTempleData templeData)
    {
        this.m_Scaffold.SetActive(false);
        this.m_Workers.SetActive(false);
        this.m_Dust.SetActive(false);
    }

    public void Reset()
    {
        this.m_Scaffold.SetActive(false);
        this.m_Workers.SetActive(false);
        this.m_Dust.SetActive(false);
    }

    void UpdateScaffold(AllianceTempleData templeData)
    {
        bool visible = false;
        // Only "building" shows the scaffold. Workers and dust also show for "demolishing", and
        // any other string hides all three.
        switch (templeData.State)
        {
            case "building":
                visible = true;
                break;
        }
        this.m_Scaffold.SetActive(visible);
    }

    void UpdateWorkers(AllianceTempleData templeData)
    {
        bool visible = false;
        switch (templeData.State)
        {
            case "building":
            case "demolishing":
                visible = true;
                break;
        }
        this.m_Workers.SetActive(visible);
    }

    void UpdateDust(AllianceTempleData templeData)
    {
        bool visible = false;
        switch (templeData.State)
        {
            case "building":
            case "demolishing":
                visible = true;
                break;
        }
        this.m_Dust.SetActive(visible);
    }

    /// <summary>
    /// A slot is skipped when its handle finds no effect or when the effect has no sorting
    /// modifier.
    /// </summary>
    public void SetSortingLayerID(int sortingLayerID)
    {
        for (int i = 0; i < m_VFXHandles.Length; ++i)
        {
            IVfx vfx = VfxManager.Instance.GetVfxByGuid(m_VFXHandles[i]);

            if (vfx != null)
            {
                var modifier = vfx.gameObject.GetComponent<ParticleSortingOrderModifier>();

                if (modifier != null)
                {
                    modifier.SortingLayerName = SortingLayer.IDToName(sortingLayerID);
                }
            }
        }
    }

    /// <summary>
    /// Stopping first keeps an older handle in this slot from being overwritten while its effect
    /// still plays.
    /// </summary>
    void PlayEffect(VisualEffect slot, Transform parent)
    {
        StopCurrentEffect(slot);
        m_VFXHandles[(int)slot] = VfxManager.Instance.CreateAndPlay(m_VFXPaths[(int)slot], parent);
    }

    void StopCurrentEffect(VisualEffect effect)
    {
        if (m_VFXHandles[(int)effect] != -1L)
        {
            VfxManager.Instance.Delete(m_VFXHandles[(int)effect]);
            m_VFXHandles[(int)effect] = -1L;
        }
    }

}
