/*
 * Builds the scrolling list of march rows for an alliance building and drives the super-defense
 * panel above it. SetData(tileData, isAcMarch) and ShowSuperDefend must run before
 * SetData(marchIds), which reads the stored tile, AC flag and panel flag. Each list build clears
 * old rows, clones one row per march from the hidden prefab and may append an empty row.
 * SuperDefendPayload's refresh handler and the Oscillator per-second tick both update the
 * remaining time and make every row recheck its leader flag.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AllianceBuildingConstructSlotContainer : MonoBehaviour
{
    public AllianceBuildingConstructSlotItem itemPrefab;

    public UIScrollView scroll;

    public UITable tabel;

    public GameObject superDefense;

    public GameObject defenseNotActive;

    public GameObject defenseActive;

    public GameObject leaderBtn;

    public UILabel remainTime;

    private List<AllianceBuildingConstructSlotItem> items = new List<AllianceBuildingConstructSlotItem>();

    private TileData _tileData;

    private bool _isAcMarch;

    /// <summary>
    /// Set only by ShowSuperDefend; without it SetData skips the panel.
    /// </summary>
    private bool _showSuperDefend;

    /// <summary>
    /// Set in OnDestroy so a later payload refresh does nothing on a destroyed object.
    /// </summary>
    private bool _destroy;

    public void SetData(TileData tileData, bool isAcMarch = false)
    {
        _tileData = tileData;
        _isAcMarch = isAcMarch;
    }

    public void ShowSuperDefend()
    {
        _showSuperDefend = true;
    }

    public void SetData(List<long> marchIds, bool showEmptyItem = true)
    {
        // The prefab itself stays inactive; only its clones are shown.
        NGUITools.SetActive(itemPrefab.gameObject, false);
        Clear();
        if (_showSuperDefend)
        {
            // With time remaining, the tick is registered only when the player's alliance owns the
            // tile (AC owner for AC marches), otherwise both states hide. With no time left, a
            // foreign tile hides both states, while an owned tile keeps the not-active state
            // RefreshDefenseTime set.
            int timestamp = 0;
            if (_tileData != null)
            {
                NGUITools.SetActive(superDefense, true);
                SuperDefendPayload.Instance.SetData(marchIds, _tileData, _isAcMarch);
                SuperDefendPayload.Instance.OnRefreshHandler = Refresh;
                timestamp = SuperDefendPayload.Instance.GetRemainTime(_tileData, _isAcMarch);
                RefreshDefenseTime();
                if (timestamp > 0)
                {
                    if ((!_isAcMarch && GetOwnerAllianceId(_tileData) == PlayerData.inst.allianceId) || (_isAcMarch && GetAcOwnerAllianceId(_tileData) == PlayerData.inst.allianceId))
                    {
                        // Removing before adding keeps a single subscription when SetData or
                        // Refresh runs more than once.
                        Oscillator.Instance.secondEvent -= OnProcess;
                        Oscillator.Instance.secondEvent += OnProcess;
                    }
                    else
                    {
                        defenseNotActive.gameObject.SetActive(false);
                        defenseActive.gameObject.SetActive(false);
                    }
                }
                else if ((!_isAcMarch && GetOwnerAllianceId(_tileData) != PlayerData.inst.allianceId) || (_isAcMarch && GetAcOwnerAllianceId(_tileData) != PlayerData.inst.allianceId))
                {
                    defenseNotActive.gameObject.SetActive(false);
                    defenseActive.gameObject.SetActive(false);
                }
            }
        }
        // Rows are numbered from 1: three marches get rows 1 to 3 and the empty row, if requested,
        // gets 4.
        int rowNumber = 0;
        for (int i = 0; i < marchIds.Count; i++)
        {
            rowNumber++;
            AllianceBuildingConstructSlotItem item = GetItem();
            // Assigned before SetData because the row copies it to its joined item at that moment.
            item.OnOpenCallBackDelegate = OnOpenHandler;
            item.SetData(rowNumber, marchIds[i], _isAcMarch);
            items.Add(item);
        }
        if (showEmptyItem)
        {
            rowNumber++;
            AllianceBuildingConstructSlotItem emptyItem = GetItem();
            emptyItem.Empty(rowNumber, 0L);
            emptyItem.emtpyItem.isAcMarch = _isAcMarch;
            items.Add(emptyItem);
        }
        tabel.Reposition();
        // Reset after a short delay so the scroll view measures the repositioned table.
        Utils.ExecuteInSecs(0.01f, delegate
        {
            scroll.ResetPosition();
        });
    }

    /// <summary>
    /// With time remaining, shows the active state, the leader button only when the player is not
    /// the current owner, and the formatted time; at zero, stops the tick, shows the not-active
    /// state and has each row recheck its leader flag.
    /// </summary>
    private void RefreshDefenseTime()
    {
        int remainTime = SuperDefendPayload.Instance.GetRemainTime(_tileData, _isAcMarch);
        if (remainTime > 0)
        {
            defenseNotActive.gameObject.SetActive(false);
            defenseActive.gameObject.SetActive(true);
            if (SuperDefendPayload.Instance.OwnerId == PlayerData.inst.uid)
            {
                if (null != leaderBtn)
                {
                    leaderBtn.SetActive(false);
                }
            }
            else
            {
                if (null != leaderBtn)
                {
                    leaderBtn.SetActive(true);
                }
            }

            this.remainTime.text = Utils.XLAT("march_mega_rally_time_remaining_status", new object[] { 0, Utils.FormatTime(remainTime, false, false, true) });
        }
        else
        {
            Oscillator.Instance.secondEvent -= OnProcess;
            defenseNotActive.gameObject.SetActive(true);
            defenseActive.gameObject.SetActive(false);
            for (int i = 0; i < items.Count; i++)
            {
                AllianceBuildingConstructSlotItem item = items[i];
                item.CheckLeader();
            }
        }
    }

    private void OnProcess(int timeStamp)
    {
        RefreshDefenseTime();
    }

    private void OnDestroy()
    {
        _destroy = true;
        Oscillator.Instance.secondEvent -= OnProcess;
    }

    /// <summary>
    /// Same panel logic as SetData without reloading the payload; hides the panel when no tile is
    /// set, then every row rechecks its leader flag.
    /// </summary>
    private void Refresh()
    {
        if (_destroy)
        {
            return;
        }
        int timestamp = 0;
        if (_tileData != null)
        {
            NGUITools.SetActive(superDefense, true);
            timestamp = SuperDefendPayload.Instance.GetRemainTime(_tileData, _isAcMarch);
            RefreshDefenseTime();
            if (timestamp > 0)
            {
                if ((!_isAcMarch && GetOwnerAllianceId(_tileData) == PlayerData.inst.allianceId) || (_isAcMarch && GetAcOwnerAllianceId(_tileData) == PlayerData.inst.allianceId))
                {
                    Oscillator.Instance.secondEvent -= OnProcess;
                    Oscillator.Instance.secondEvent += OnProcess;
                }
                else
                {
                    defenseNotActive.gameObject.SetActive(false);
                    defenseActive.gameObject.SetActive(false);
                }
            }
            else if ((!_isAcMarch && GetOwnerAllianceId(_tileData) != PlayerData.inst.allianceId) || (_isAcMarch && GetAcOwnerAllianceId(_tileData) != PlayerData.inst.allianceId))
            {
                defenseNotActive.gameObject.SetActive(false);
                defenseActive.gameObject.SetActive(false);
            }
        }
        else
        {
            NGUITools.SetActive(superDefense, false);
        }

        for (int i = 0; i < items.Count; i++)
        {
            AllianceBuildingConstructSlotItem item = items[i];
            item.CheckLeader();
        }
    }

    /// <summary>
    /// Fortress reads FortressData.AcOwnerAllianceID, temple reads TempleData.OwnerAllianceID; a
    /// null tile or other type gives 0, which matches only a player whose alliance id is 0.
    /// </summary>
    private long GetOwnerAllianceId(TileData tileData)
    {
        long buildAlliance = 0;
        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.AllianceFortress:
                    buildAlliance = tileData.FortressData.AcOwnerAllianceID;
                    break;
                case TileType.AllianceTemple:
                    buildAlliance = tileData.TempleData.OwnerAllianceID;
                    break;
            }
        }

        return buildAlliance;
    }

    /// <summary>
    /// Like GetOwnerAllianceId except a temple reads its AcOwnerAllianceID; used for AC marches.
    /// </summary>
    private long GetAcOwnerAllianceId(TileData tileData)
    {
        long buildAlliance = 0;
        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.AllianceFortress:
                    buildAlliance = tileData.FortressData.AcOwnerAllianceID;
                    break;
                case TileType.AllianceTemple:
                    buildAlliance = tileData.TempleData.AcOwnerAllianceID;
                    break;
            }
        }

        return buildAlliance;
    }

    public void StartSuperDefense()
    {
        SuperDefendPayload.Instance.StartDefense(_isAcMarch, null);
    }

    public void ReplaceDefenseLeader()
    {
        SuperDefendPayload.Instance.ReplaceDefenseLeader(_isAcMarch, null);
    }

    public void IncreaseDefenseTime()
    {
        SuperDefendPayload.Instance.IncreaseDefenseTime(_isAcMarch, null);
    }

    private void OnOpenHandler()
    {
        tabel.repositionNow = true;
        tabel.Reposition();
    }

    /// <summary>
    /// Clones the prefab under the table so the table lays it out, then activates the clone.
    /// </summary>
    private AllianceBuildingConstructSlotItem GetItem()
    {
        GameObject itemObject = Utils.DuplicateGOB(itemPrefab.gameObject, tabel.transform);
        AllianceBuildingConstructSlotItem item = itemObject.GetComponent<AllianceBuildingConstructSlotItem>();
        NGUITools.SetActive(itemObject, true);
        return item;
    }

    /// <summary>
    /// Each row drops its callbacks, is deactivated and moved out of the table under this container
    /// before Destroy is called on it; the list is then emptied.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].Clear();
            NGUITools.SetActive(items[i].gameObject, false);
            items[i].transform.parent = transform;
            UnityEngine.Object.Destroy(items[i]);
        }
        items.Clear();
    }

    /// <summary>
    /// Non-AC marches return true. For AC marches it sets the panel's visibility and returns false:
    /// on the player's alliance tile the panel shows unless IsSomeAllianceTroop is true for 0 and
    /// false for the player's alliance; on another alliance's tile it shows only when
    /// IsSomeAllianceTroop is true for the player's alliance.
    /// </summary>
    private bool ShouldShowSuperDefense()
    {
        if (!_isAcMarch)
        {
            return true;//normal calltroop always enable super defend button
        }

        if (_tileData != null)
        {
            if (_tileData.AllianceID == PlayerData.inst.allianceId)
            {
                NGUITools.SetActive(superDefense, !AllianceBuildUtils.IsSomeAllianceTroop(_tileData, 0L)
                                            || AllianceBuildUtils.IsSomeAllianceTroop(_tileData, PlayerData.inst.allianceId));
            }
            else
            {
                NGUITools.SetActive(superDefense, AllianceBuildUtils.IsSomeAllianceTroop(_tileData, PlayerData.inst.allianceId));
            }
        }

        return false;
    }
}
