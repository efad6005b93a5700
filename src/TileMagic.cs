/*
 * Keeps the effects of a tile's spells in step with the tile. UpdateVFX compares the tile's
 * MagicIds with the effects it tracks, deleting effects whose spell left and creating effects for
 * new spells. A spell's effect name comes from its alliance magic record through the temple skill
 * config. The stored sorting layer is given to each new effect and to all of them by
 * SetSortingLayerID, so it may be set before or after the effects exist.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;

/// <summary>
/// The alliance temple spells lying on a tile (TileData.MagicIds): one effect per spell, played
/// under the tile's view and drawn in its sorting layer.
/// </summary>
public class TileMagic
{
    const string VFX_PATH = "Prefab/VFX/";

    readonly TileData m_Tile;
    /// <summary>
    /// Spell id to the guid VfxManager returned for its effect; only spells that got an effect are
    /// present.
    /// </summary>
    readonly Dictionary<long, long> m_Effects = new Dictionary<long, long>();
    int m_SortingLayerID;

    public TileMagic(TileData tile)
    {
        m_Tile = tile;
    }

    public int Count
    {
        get { return m_Effects.Count; }
    }

    /// <summary>
    /// Plays the effect of every spell on the tile that is not playing yet and stops those of
    /// spells that are gone.
    /// </summary>
    public void UpdateVFX(Transform parent)
    {
        // Removals are gathered first because the dictionary cannot change while its keys are
        // enumerated.
        List<long> gone = new List<long>();
        foreach (long magicId in m_Effects.Keys)
        {
            if (!m_Tile.MagicIds.Contains(magicId))
            {
                gone.Add(magicId);
            }
        }
        for (int i = 0; i < gone.Count; i++)
        {
            VfxManager.Instance.Delete(m_Effects[gone[i]]);
            m_Effects.Remove(gone[i]);
        }

        for (int i = 0; i < m_Tile.MagicIds.size; i++)
        {
            long magicId = m_Tile.MagicIds[i];
            if (m_Effects.ContainsKey(magicId))
            {
                continue;
            }
            string effect = GetEffect(magicId);
            // A spell with no record, no skill or an empty effect name gets no entry, so it is
            // looked up again on every update.
            if (string.IsNullOrEmpty(effect))
            {
                continue;
            }
            long guid = VfxManager.Instance.CreateAndPlay(VFX_PATH + effect, parent);
            m_Effects[magicId] = guid;
            // Applied at creation so a new effect joins the current layer without waiting for
            // SetSortingLayerID.
            ApplySortingLayer(guid);
        }
    }

    public void SetSortingLayerID(int sortingLayerID)
    {
        m_SortingLayerID = sortingLayerID;
        foreach (long guid in m_Effects.Values)
        {
            ApplySortingLayer(guid);
        }
    }

    public void Hide()
    {
        foreach (long guid in m_Effects.Values)
        {
            VfxManager.Instance.Delete(guid);
        }
        // After clearing, the next UpdateVFX recreates an effect for every spell still on the
        // tile.
        m_Effects.Clear();
    }

    public void Reset()
    {
        Hide();
        // The layer returns to 0, which later effects get until SetSortingLayerID is called again.
        m_SortingLayerID = 0;
    }

    void ApplySortingLayer(long guid)
    {
        IVfx vfx = VfxManager.Instance.GetVfxByGuid(guid);
        if (vfx == null || vfx.gameObject == null)
        {
            return;
        }
        // Includes inactive children, so renderers switched on later already carry the layer.
        Renderer[] renderers = vfx.gameObject.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerID = m_SortingLayerID;
        }
    }

    static string GetEffect(long magicId)
    {
        AllianceMagicData magic = DBManager.inst.DB_AllianceMagic.Get(magicId);
        if (magic == null)
        {
            return null;
        }
        TempleSkillInfo skill = ConfigManager.inst.DB_TempleSkill.GetById(magic.ConfigId);
        return skill != null ? skill.DisplayEffect : null;
    }
}
