/*
 * Drives the hospital building, which shows an indicator VFX on mHealingIcon while any injured
 * troops are waiting and a working VFX at effectroot while healing jobs run. The indicator is
 * refreshed on city and alliance hospital data changes and after animated level changes. The
 * working effect is polled once a second through CheckState. The building also forwards blessing
 * amounts from the "increment_blessing" message to the rewards animator, and builds the touch
 * circle buttons from level, job and alliance hospital state. VFX handles are longs where 0 means
 * no effect exists.
 */
using DB;
using Elements;
using M;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingControllerHospital : BuildingControllerNew
{
    public GameObject mHealingIcon;

    /// <summary>
    /// Prefab path for the indicator VFX created by ShowCanHealingIcon.
    /// </summary>
    private const string canhealingvfx = "Prefab/VFX/fx_yiyuanzhiliao_01";

    public const string hospitalworkingEffect = "Prefab/VFX/fx_yiyuanzhiliao_02"; //医院治疗中vfx

    /// <summary>
    /// Handle of the indicator VFX, 0 when none; this lets ShowCanHealingIcon create at most one
    /// instance.
    /// </summary>
    private long vfxhandle;
    /// <summary>
    /// Tracks whether the working effect is on, so CheckState acts only when the healing state
    /// flips.
    /// </summary>
    private bool haseffect = false;
    public Transform effectroot;
    /// <summary>
    /// Handle of the working VFX, 0 when none.
    /// </summary>
    private long workingvfxhandle;

    public override void InitBuilding()
    {
        base.InitBuilding();

        // Healing jobs are checked by polling JobManager every second rather than through a job
        // event.
        Oscillator.Instance.secondEvent += CheckState;
        DBManager.inst.DB_City.onDataChanged += HandleOnDataChanged;
        DBManager.inst.DB_AllianceHospital.onDataChanged += OnAllianceHospitalDataChanged;

        // Registered by action name; Dispose removes the same handler from the same port.
        MessageHub.inst.GetPortByAction("increment_blessing").AddEvent(OnHealTroopGetBless);
    }

    public override void Dispose()
    {
        base.Dispose();

        // Unsubscribes only while the Oscillator reports itself available, so teardown does not
        // touch its Instance otherwise.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= CheckState;
        }
        DBManager.inst.DB_City.onDataChanged -= HandleOnDataChanged;
        DBManager.inst.DB_AllianceHospital.onDataChanged -= OnAllianceHospitalDataChanged;

        MessageHub.inst.GetPortByAction("increment_blessing").RemoveEvent(OnHealTroopGetBless);
    }

    private void OnHealTroopGetBless(object data)
    {
        if (data != null)
        {
            Hashtable inData = data as Hashtable;
            if (inData.ContainsKey("blessing"))
            {
                // Passes the parsed "blessing" value from the message table to the blessing
                // collection animation.
                long blessing = Utils.TryParseLong(inData, "blessing");
                RewardsCollectionAnimator.Instance.CollectBlessing(blessing);
            }
        }
    }

    /// <summary>
    /// The city id is ignored, so a change to any city refreshes the indicator.
    /// </summary>
    void HandleOnDataChanged(long obj)
    {
        UpdateHealingIcon();
    }

    private void OnAllianceHospitalDataChanged(AllianceHospitalData allianceHospitalData)
    {
        UpdateHealingIcon();
    }

    /// <summary>
    /// The indicator shows if any of three sources has troops. For example, 0 in the hospital and 3
    /// in the kingdom hospital still shows it. A missing alliance hospital record counts as none.
    /// </summary>
    void UpdateHealingIcon()
    {
        bool show_icon = false;

        CityData cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);

        CityHealingTroopsInfo hospitalTroop = cityData.hospitalTroops;
        if (hospitalTroop.totalTroopsCount > 0)
            show_icon = true;

        CityHealingTroopsInfo kingdomTroop = cityData.kingdomTroops;
        if (kingdomTroop.totalTroopsCount > 0)
            show_icon = true;

        AllianceHospitalData allianceHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
        if (allianceHospitalData != null && allianceHospitalData.GetMyInjuredTroopCount() > 0)
        {
            show_icon = true;
        }

        ShowCanHealingIcon(show_icon);
    }

    /// <summary>
    /// Idempotent: repeated true calls keep the existing handle, and hiding deletes the effect and
    /// resets the handle to 0 so a later show can create it again.
    /// </summary>
    void ShowCanHealingIcon(bool show)
    {
        if (show)
        {
            if (vfxhandle == 0)
            {
                vfxhandle = VfxManager.Instance.CreateAndPlay(canhealingvfx, mHealingIcon.transform);
            }
        }
        else
        {
            if (vfxhandle != 0)
            {
                VfxManager.Instance.Delete(vfxhandle);
                vfxhandle = 0;
            }
        }
    }

    /// <summary>
    /// The tick value is ignored; the VFX is created or deleted only on a change of isHealing.
    /// </summary>
    void CheckState(int obj)
    {
        bool ishealing = this.isHealing();

        if (ishealing)
        {
            if (!haseffect)
            {
                haseffect = true;
                if (workingvfxhandle == 0)
                {
                    workingvfxhandle = VfxManager.Instance.CreateAndPlay(hospitalworkingEffect, effectroot);
                }
            }
        }
        else
        {
            if (haseffect)
            {
                haseffect = false;
                if (workingvfxhandle != 0)
                {
                    VfxManager.Instance.Delete(workingvfxhandle);
                    workingvfxhandle = 0;
                }
            }
        }
    }

    public override void SetLevel(long value, bool loadanim = true)
    {
        base.SetLevel(value, loadanim);

        // The indicator is refreshed only on animated level changes; the base call swaps the
        // models in both cases.
        if (loadanim)
            UpdateHealingIcon();
    }

    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        // Shared lookup of prebuilt circle buttons, keyed by the names used below.
        CCBPair = CityCircleBtnCollection.Instance.CircleBtnPair;

        ftl.Add(CCBPair["buildinginfo"]);

        bool can_upgrade = mBuildingItem.mLevel < ConfigManager.inst.DB_Building.GetMaxLevelByType("hospital");
        // A level 0 hospital counts as offline, which hides the hospital and alliance hospital
        // entries.
        bool hospital_online = mBuildingItem.mLevel > 0;
        bool building_busy = false;
        long job_left_time = 0;
        long jobid = mBuildingItem.mBuildingJobID;
        if (jobid > 0)
        {
            JobHandle job = JobManager.Instance.GetUnfinishedJob(jobid);
            if (job != null)
            {
                building_busy = true;
                job_left_time = job.LeftTime();
                // Free speed-up time is subtracted: 600 seconds left with 300 free gives 300. At 0
                // or below, no gold speed-up button is added unless a healing job sets the time.
                job_left_time -= CityManager.inst.GetFreeSpeedUpTime();

                JobEvent tmp_event = job.GetJobEvent();
                if (tmp_event == JobEvent.JOB_BUILDING_DECONSTRUCTION)
                {
                    // A deconstruction job takes the hospital offline even when its level is above
                    // 0.
                    hospital_online = false;
                }
            }
        }

        // Upgrade is offered only when the level is below the hospital maximum and no healing or
        // building job runs.
        if (can_upgrade && !isHealing() && !building_busy)
        {
            ftl.Add(CCBPair["buildingupgrade"]);
        }

        if (isHealing() || building_busy)
        {
            ftl.Add(CCBPair["actionSpeedup"]);

            // A running troop healing job replaces the building job time, without the free
            // speed-up deduction; kingdom healing jobs are not looked up here.
            JobHandle current_job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_HEALING_TROOPS);
            if (current_job != null)
            {
                job_left_time = current_job.LeftTime();
            }
            if (job_left_time > 0)
            {
                // The attachment prefab and data carry the remaining time into the gold speed-up
                // button.
                GameObject attachment_prefab = AssetManager.Instance.HandyLoad("Prefab/City/GoldBoostResAttachment", null) as GameObject;
                GoldBoostResAttachment.GBRAData res_data = new GoldBoostResAttachment.GBRAData();
                res_data.remainTime = job_left_time;
                CityCircleBtnPara gold_speed_up_btn = new CityCircleBtnPara(AtlasType.Gui_2, "gold_speed_up", "id_gold_speedup",
                    new EventDelegate(CityTouchCircle.Instance, "OnUseGoldSpeedUpBtnClicked"), true, null, attachment_prefab, res_data);
                ftl.Add(gold_speed_up_btn);
            }
        }

        if (hospital_online)
        {
            ftl.Add(CCBPair["hospital"]);
        }
        AllianceHospitalData allianceHospital = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
        // The alliance hospital entry needs the hospital online and the player's alliance hospital
        // in the COMPLETE state.
        if (hospital_online && allianceHospital != null && allianceHospital.CurrentState == AllianceHospitalData.State.COMPLETE)
        {
            ftl.Add(CCBPair["alliance_hospital"]);
        }

        // The kingdom hospital entry is added in every case, even while offline.
        ftl.Add(CCBPair["kingdom_hospital"]);
    }

    /// <summary>
    /// Returns true when any troop healing job exists; the kingdom healing job dictionary is
    /// consulted only when the first one is null or empty.
    /// </summary>
    bool isHealing()
    {
        Dictionary<long, JobHandle> job_dic = JobManager.Instance.GetJobDictByClass(JobEvent.JOB_HEALING_TROOPS);
        if (job_dic == null || job_dic.Count <= 0)
        {
            job_dic = JobManager.Instance.GetJobDictByClass(JobEvent.JOB_KINGDOM_HEALING_TROOPS);
        }

        if (job_dic != null && job_dic.Count > 0) { return true; }
        return false;
    }

    public override bool IsIdleState()
    {
        // 如果医院正在治疗中，就不认为是IdleState
        return isHealing() == false && base.IsIdleState();
    }
}
