/*
 * Shows the dragon knight cave's state in the city: a looping effect while the current dungeon is
 * still active, a raid timer bar while a dungeon raid job exists, and a toast when the dungeon
 * cooldown ends. OnEnable subscribes to dragon knight data changes, job created and removed
 * events, building selection and the "dragon_knight_dungeon_time_out" message port. It then pulls
 * the current state once, so the building is correct without waiting for an event, and OnDisable
 * removes the same handlers. The effect handle and the timer object are the only state, and each
 * doubles as a "created" marker so repeated events do not duplicate them.
 */
using System;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

//>> 神龙骑士-巢穴
public class BuildingControllerDragonKnightCave : BuildingControllerNew
{
    private const string TIMER_BAR_PATH = "Prefab/City/DKMopupTimerBar";
    private const string OPEN_VFX = "Prefab/VFX/fx_dragon_rider";
    /// <summary>
    /// Handle returned by VfxManager.CreateAndPlay; zero means no effect is playing, and the Delete
    /// branch resets it to zero.
    /// </summary>
    private long _vfxhandle;
    /// <summary>
    /// Instance of the raid timer bar prefab, parented to this building; null while no raid timer
    /// is shown.
    /// </summary>
    private GameObject _raidTimer;

    private void OnEnable()
    {
        AddEventHandler();

        // Syncs once on enable, because events fired while disabled were not received; the handler
        // ignores its argument.
        OnDragonKnightChanged(null);
        // Checks for an already running raid job by its known id; OnJobCreated does nothing when
        // GetJob returns null for that id.
        OnJobCreated(DragonKnightUtils.DungeonRaidJobId);
    }

    private void OnDisable()
    {
        RemoveEventHandler();
    }

    public override void InitBuilding()
    {
        base.InitBuilding();
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    private void OnDragonKnightChanged(DragonKnightData obj)
    {
        // Always reads the record at index 0, whatever changed object was passed in; with no
        // record, neither branch runs and any effect keeps its current state.
        DragonKnightData dragonKnightData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
        if (dragonKnightData != null)
        {
            // Out of time only when the end time is already past and also falls on the current day
            // according to IsToday; an end time that passed on an earlier day gives false, so the
            // effect is shown.
            bool isOutOfTime = dragonKnightData.CurrentDungeonEndTime < NetServerTime.inst.ServerTimestamp
                               && NetServerTime.inst.IsToday(dragonKnightData.CurrentDungeonEndTime);
            if (!isOutOfTime)
            {
                // The zero check keeps repeated data changes from stacking several effects.
                if (_vfxhandle == 0)
                {
                    _vfxhandle = VfxManager.Instance.CreateAndPlay(OPEN_VFX, transform);
                }
            }
            else
            {
                if (_vfxhandle != 0)
                {
                    VfxManager.Instance.Delete(_vfxhandle);
                    _vfxhandle = 0;
                }
            }
        }
    }

    private void OnBuildingSelected()
    {
        EnterDragonKightCave();
    }

    private void EnterDragonKightCave()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_city_click_dragon_knight_cave");

        // 如果还没有还没召唤
        var dkData = DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
        // A null record means no dragon knight has been summoned, so a toast is shown and the
        // dragon knight building, if found under the city building root, gets a hint marker
        // instead of the dungeon opening.
        if (dkData == null)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_dragon_knight_not_summoned_yet"));

            var dkObj = CitadelSystem.inst.BuildingRoot.GetComponentInChildren<BuildingControllerDragonKnight>();
            if (null != dkObj)
            {
                LinkerHub.Instance.MountHint(dkObj.transform);
            }
        }
        else
        {
            DragonKnightUtils.ShowDungeonScene();
        }
    }

    private void OnDragonKnightDungeonReset(object data)
    {
        var dkData = DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
        // Toasts only when the end time is at or before server time, so a time-out message that
        // arrives early shows nothing.
        if (dkData != null && dkData.CurrentDungeonEndTime <= NetServerTime.inst.ServerTimestamp)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_dragon_knight_dungeon_cooldown_complete"));
        }
    }

    private void OnJobCreated(long jobId)
    {
        JobHandle handle = JobManager.Instance.GetJob(jobId);
        if (handle != null)
        {
            JobEvent je = handle.GetJobEvent();
            switch (je)
            {
                case JobEvent.JOB_DRAGON_KNIGHT_DUNGEON_RAID:
                {
                    // Timer
                    if (!_raidTimer)
                    {
                        UnityEngine.Object p = AssetManager.Instance.Load(TIMER_BAR_PATH);
                        _raidTimer = p as GameObject;
                        // The loaded prefab is duplicated under this transform, and then the asset
                        // reference is released.
                        _raidTimer = Utils.DuplicateGOB(_raidTimer, this.transform);
                        AssetManager.Instance.UnLoadAsset(TIMER_BAR_PATH);

                        // Bind Events
                        DKMopupTimerBar[] bars = _raidTimer.GetComponentsInChildren<DKMopupTimerBar>(true);
                        // Only the first DKMopupTimerBar found, inactive ones included, is bound
                        // to the job.
                        if (bars.Length > 0)
                        {
                            bars[0].SetJob(handle);
                        }
                    }
                }
                    break;
            }
        }
    }

    private void OnJobRemove(long jobId)
    {
        // If GetJob returns null for the removed id, the event type cannot be checked and the
        // timer bar is left in place.
        JobHandle handle = JobManager.Instance.GetJob(jobId);
        if (handle != null)
        {
            JobEvent je = handle.GetJobEvent();
            switch (je)
            {
                case JobEvent.JOB_DRAGON_KNIGHT_DUNGEON_RAID:
                {
                    if (_raidTimer)
                    {
                        GameObject.Destroy(_raidTimer);
                        _raidTimer = null;
                    }
                }
                    break;
            }
        }
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_DragonKnight.onDataChanged += OnDragonKnightChanged;
        JobManager.Instance.OnJobCreated += OnJobCreated;
        JobManager.Instance.OnJobRemove += OnJobRemove;
        this.onBuildingSelected += this.OnBuildingSelected;

        MessageHub.inst.GetPortByAction("dragon_knight_dungeon_time_out").AddEvent(OnDragonKnightDungeonReset);
    }

    private void RemoveEventHandler()
    {
        // Unsubscribing from data changes is skipped when DBManager is not initialized; the other
        // handlers are always removed.
        if (DBManager.inst.Initialized)
        {
            DBManager.inst.DB_DragonKnight.onDataChanged -= OnDragonKnightChanged;
        }

        JobManager.Instance.OnJobCreated -= OnJobCreated;
        JobManager.Instance.OnJobRemove -= OnJobRemove;
        this.onBuildingSelected -= this.OnBuildingSelected;

        MessageHub.inst.GetPortByAction("dragon_knight_dungeon_time_out").RemoveEvent(OnDragonKnightDungeonReset);
    }
}
