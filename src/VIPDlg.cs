/*
 * Rebuilds the VIP level entries from config on every Show, then selects a level through
 * OnClickLevelEntry, which highlights the matching entry and rebuilds its bonus rows. _levels and
 * _infos are kept parallel by index, both filled in Show, and OnClickLevelEntry relies on that
 * pairing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The VIP levels panel: one VIPLevelUIEntry per level (active up to the player's level) and the
/// bonuses of the level picked, one VIPStatEntry each.
/// </summary>
public class VIPDlg : MonoBehaviour
{
    public UIGrid levelGrid;
    public VIPLevelUIEntry levelTemplate;
    public UITable statTable;
    public VIPStatEntry statTemplate;
    public UILabel selectedLevelLabel;

    private readonly List<VIPLevelUIEntry> _levels = new List<VIPLevelUIEntry>();
    private readonly List<VIPStatEntry> _stats = new List<VIPStatEntry>();
    private List<VIP_Level_Info> _infos = new List<VIP_Level_Info>();

    /// <summary>Lists the levels and shows the bonuses of the given one.</summary>
    public void Show(int selectedLevel)
    {
        // Ordering comes from VIP_Level_Info's own comparison and fixes the order of the entries.
        _infos = new List<VIP_Level_Info>(ConfigManager.inst.DB_VIP_Level.Values);
        _infos.Sort();
        // Entries from an earlier Show are destroyed first, so repeated calls do not stack
        // duplicate rows.
        foreach (VIPLevelUIEntry entry in _levels)
            if (entry != null)
                Destroy(entry.gameObject);
        _levels.Clear();
        if (levelTemplate != null && levelGrid != null)
        {
            levelTemplate.gameObject.SetActive(false);
            int current = PlayerData.inst.hostPlayer.VIPLevel;
            foreach (VIP_Level_Info info in _infos)
            {
                VIPLevelUIEntry entry = Utils.DuplicateGOB(levelTemplate.gameObject, levelGrid.transform).GetComponent<VIPLevelUIEntry>();
                entry.parentDlg = this;
                entry.SetLevel(info.Level);
                // With the player at level 3, levels 1 to 3 show active and higher ones inactive.
                entry.SetActiveState(info.Level <= current);
                _levels.Add(entry);
            }
            levelGrid.Reposition();
        }
        // Runs even without a template or grid, so the bonuses are still listed.
        OnClickLevelEntry(selectedLevel);
    }

    /// <summary>A level was tapped: it is highlighted and its bonuses are listed.</summary>
    public void OnClickLevelEntry(int level)
    {
        // Bounded by both counts because _levels stays empty when the level template or grid is
        // missing.
        for (int i = 0; i < _levels.Count && i < _infos.Count; i++)
            _levels[i].SetHighlighted(_infos[i].Level == level);
        if (selectedLevelLabel != null)
            selectedLevelLabel.text = "VIP " + level;
        foreach (VIPStatEntry stat in _stats)
            if (stat != null)
                Destroy(stat.gameObject);
        _stats.Clear();
        // For a level not in config, the label still updates and the old rows are cleared, but no
        // rows are added.
        VIP_Level_Info selected = _infos.Find(i => i.Level == level);
        if (selected == null || statTemplate == null || statTable == null)
            return;
        statTemplate.gameObject.SetActive(false);
        foreach (Effect effect in selected.Effects)
        {
            VIPStatEntry stat = Utils.DuplicateGOB(statTemplate.gameObject, statTable.transform).GetComponent<VIPStatEntry>();
            stat.SetData(effect);
            _stats.Add(stat);
        }
        statTable.Reposition();
    }
}
