/*
 * Shows a job's progress bar over a city building, along with a free-speedup button and an
 * alliance-help button. SetDetails looks up the job by id and stores it in m_JobHandle. It then
 * picks the icon and detail text for the timer type and runs OnUpdate once so the bar is filled at
 * once. Each OnUpdate call resizes the bar, rewrites the remaining time and decides whether the
 * free button, the help button or neither is shown. The button handlers and OnFinalize share the
 * same bound job and timer type, and OnFinalize clears the job, so later updates and clicks do
 * nothing until SetDetails binds a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using I2.Loc;

public class CityTimerbar : SceneUI, IRecycle
{
    public UILabel mTimeLabel;

    public UILabel mDescription;

    public UILabel mDetail;

    public UISprite mIcon;

    public UISprite mTimerBar;

    public GameObject mTopBtn;

    public GameObject mHelpBtn;

    public GameObject mFreeBtn;

    public GameObject mHealingIcon;

    /// <summary>
    /// Width of the bar at 100 percent; OnUpdate sets mTimerBar.width to this times the elapsed
    /// fraction and never goes above it.
    /// </summary>
    public float totalProgressWidth = 370.0f;

    /// <summary>
    /// Job the bar tracks; it is null until SetDetails finds the job and again after OnFinalize,
    /// and every update and handler checks it first.
    /// </summary>
    private JobHandle m_JobHandle;

    private static Dictionary<string, int> brs;

    /// <summary>
    /// Stays at TIMER_CONSTRUCT until a successful SetDetails call; FreeEndBuild and the speed-up
    /// popup read it.
    /// </summary>
    private TimerType m_TimerType = TimerType.TIMER_CONSTRUCT;

    /// <summary>
    /// ChangeFreeState tints the bar with PURPLE_COLOR while the free speedup is offered and with
    /// BLUE_COLOR otherwise.
    /// </summary>
    private static readonly Color32 BLUE_COLOR = new Color32(41, 202, 255, 255);
    private static readonly Color32 PURPLE_COLOR = new Color32(116, 94, 255, 255);

    public TimerType timerType
    {
        get
        {
            return m_TimerType;
        }
    }

    /// <summary>
    /// Always true, so the sync checks in CanFree, CanHelp and OnHelpBtnPressed never stop them.
    /// </summary>
    public bool sync
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// CityTouchCircle reads this to skip dragon-hatching bars when it looks for the bar to speed
    /// up.
    /// </summary>
    public bool IsDragonHatching
    {
        get
        {
            return Utils.IsDragonHatchingJob(m_JobHandle);
        }
    }

    /// <summary>
    /// Binds the bar to job jobId and fills its labels; the optional detail argument is not read
    /// here.
    /// </summary>
    public void SetDetails(long jobId, string targetName, TimerType timerType, string detail = null)
    {
        m_JobHandle = JobManager.Instance.GetJob(jobId);
        // An unknown job id leaves the bar, its labels and m_TimerType exactly as they were.
        if (m_JobHandle == null)
        {
            return;
        }
        m_TimerType = timerType;

        // Cleared before the switch so that types which set no detail, such as construct, upgrade
        // or the default case, do not keep the previous job's text.
        mDescription.text = string.Empty;
        mDetail.text = string.Empty;

        switch (timerType)
        {
            case TimerType.TIMER_CONSTRUCT:
                mIcon.spriteName = "icon_city_building";
                break;
            case TimerType.TIMER_UPGRADE:
                mIcon.spriteName = "icon_city_upgrade";
                break;
            case TimerType.TIMER_DESTRUCT:
                mIcon.spriteName = "icon_city_building";
                break;
            case TimerType.TIMER_TRAIN:
            case TimerType.TIMER_TRAP_BUILD:
                mIcon.spriteName = "icon_city_training";
                string troopClass = null;
                string troopCount = null;
                // The troop class and count are optional keys in the job's data table; a missing
                // key leaves the value null.
                Hashtable data = m_JobHandle.Data as Hashtable;
                if (data.ContainsKey("troop_class"))
                {
                    troopClass = data["troop_class"].ToString();
                }
                if (data.ContainsKey("troop_count"))
                {
                    troopCount = data["troop_count"].ToString();
                }
                // No unit config means the class is not a troop, so the job is shown with the
                // dragon-hatching icon and no detail.
                Unit_StatisticsInfo unitinfo = ConfigManager.inst.DB_Unit_Statistics.GetData(troopClass);
                JobEvent jobevent = m_JobHandle.GetJobEvent();
                if (unitinfo != null)
                {
                    if (jobevent == JobEvent.JOB_UPGRADE_TROOPS)
                    {
                        Dictionary<string, string> param = new Dictionary<string, string>();
                        param.Add("0", Utils.XLAT(unitinfo.Troop_Name_LOC_ID));
                        // A missing count becomes an empty string, so the localized template still
                        // receives both parameters 0 and 1.
                        param.Add("1", troopCount ?? string.Empty);
                        mDetail.text = ScriptLocalization.GetWithPara("barracks_on_upgrade_amount", param, true);
                    }
                    else
                    {
                        // Plain training shows the localized troop name, a space and the count,
                        // for example the troop name followed by " 50".
                        mDetail.text = Utils.XLAT(unitinfo.Troop_Name_LOC_ID) + " " + troopCount;
                    }
                }
                //train dragon
                else
                {
                    mIcon.spriteName = "icon_dragon_hatching";
                }
                break;
            case TimerType.TIMER_HEAL:
                mIcon.spriteName = "icon_research_progress";
                //healing troops in hospital
                DB.CityData cdata = PlayerData.inst.playerCityData;
                // The healing count comes from the player's hospital data, not from the job's own
                // data.
                string count = cdata.hospitalTroops.healingTroopsCount.ToString();
                Dictionary<string, string> healParam = new Dictionary<string, string>();
                healParam.Add("0", count);
                mDetail.text = ScriptLocalization.GetWithPara("timer_healing_quantity", healParam, true);
                break;
            case TimerType.TIMER_RESEARCH:
                mIcon.spriteName = "icon_research_progress";
                if (ResearchManager.inst.CurrentResearch != null)
                {
                    mDetail.text = ResearchManager.inst.CurrentResearch.Name;
                }
                break;
            case TimerType.TIMER_FORGE:
                long forgeid = 0;
                Hashtable forgeData = m_JobHandle.Data as Hashtable;
                string unikeyofprefocc = forgeData["item_property_id"].ToString();
                // Parses the item_property_id string into forgeid through the ref parameter; this
                // id then selects the hero equipment config whose quality picks the name colour.
                DatabaseTools.UpdateData(unikeyofprefocc, ref forgeid);
                long forgePropertyId = forgeid;
                ConfigEquipmentMainInfo forgeinfo = ConfigManager.inst.GetEquipmentMain(BagType.Hero).GetData(forgePropertyId);
                //换成锻造等级对应品质的颜色
                string name_forge = Utils.GetColoredString(forgeinfo.LocName,
                    (Color32)EquipmentConst.QULITY_COLOR_MAP[forgeinfo.quality]);
                mDetail.text = name_forge;
                break;
            case TimerType.TIMER_DK_FORGE:
                long dkforgeid = 0;
                Hashtable dkforgeData = m_JobHandle.Data as Hashtable;
                string dkunikeyofprefocc = dkforgeData["item_property_id"].ToString();
                DatabaseTools.UpdateData(dkunikeyofprefocc, ref dkforgeid);
                long dkforgePropertyId = dkforgeid;
                // Same path as TIMER_FORGE, but the id is looked up in the DragonKnight equipment
                // table.
                ConfigEquipmentMainInfo dkforgeinfo = ConfigManager.inst.GetEquipmentMain(BagType.DragonKnight).GetData(dkforgePropertyId);
                //换成锻造等级对应品质的颜色
                string name_dkforge = Utils.GetColoredString(dkforgeinfo.LocName,
                    (Color32)EquipmentConst.QULITY_COLOR_MAP[dkforgeinfo.quality]);
                mDetail.text = name_dkforge;
                break;
            default:
                break;
        }

        // The bar and time label are reset before the first OnUpdate, so a job that is already
        // null leaves them empty instead of showing the previous job's values.
        mTimerBar.width = 0;
        mTimeLabel.text = string.Empty;
        OnUpdate(NetServerTime.inst.ServerTimestamp);
    }

    public void OnInitialize()
    {

    }
    /// <summary>
    /// Shows or hides the free button and sets the bar colour to match.
    /// </summary>
    private void ChangeFreeState(bool b)
    {
        mFreeBtn.SetActive(b);
        mTimerBar.color = b ? PURPLE_COLOR : BLUE_COLOR;
    }


    /// <summary>
    /// Hides both buttons, turns the parent collider back on, clears the detail text and unbinds
    /// the job. After this, OnUpdate and CanFree do nothing.
    /// </summary>
    public void OnFinalize()
    {
        if (null == this)
        {
            return;
        }

        ShiftBoxCollider(false);

        ChangeFreeState(false);
        mHelpBtn.SetActive(false);

        mDetail.text = string.Empty;

        m_JobHandle = null;
    }
    /// <summary>
    /// The dt argument is not read; timing comes entirely from the bound job.
    /// </summary>
    public void OnUpdate(double dt)
    {
        if (m_JobHandle == null || m_JobHandle.IsNull())
        {
            return;
        }
        // Elapsed share of the job times the full width. For example, with Duration() 60000 and
        // LeftTimeInMillisecond() 15000, the width is 370 × 45000 / 60000 = 277.5, truncated to
        // 277.
        int progressWidth = (int)((totalProgressWidth * (m_JobHandle.Duration() - m_JobHandle.LeftTimeInMillisecond())) / (m_JobHandle.Duration()));
        // Clamp for a negative remaining time, which would otherwise give a width past the full
        // bar.
        if (progressWidth > totalProgressWidth)
        {
            progressWidth = (int)totalProgressWidth;
        }
        mTimerBar.width = progressWidth;

        mTimeLabel.text = Utils.ConvertSecsToString(m_JobHandle.LeftTime());

        // Once time is up, the buttons keep their last state. Only during a running tutorial does
        // the bar finish the job itself, and only if a BuildingController sits above it.
        if (m_JobHandle.LeftTime() <= 0)
        {
            if (TutorialManager.Instance.IsRunning)
            {
                BuildingController bc = transform.GetComponentInParent<BuildingController>();
                if (null != bc)
                {
                    // The job is removed first, then the city map and benefit data are written,
                    // then the building is told its upgrade finished.
                    JobManager.Instance.RemoveJob(m_JobHandle.GetJobID());
                    UpdateFakeBuildingDB(bc);
                    bc.UpgradeFinished(true);
                }
            }
        }
        else if (CanFree())
        {
            ChangeFreeState(true);

            mHelpBtn.SetActive(false);
            ShiftBoxCollider(true);
        }
        else
        {
            ChangeFreeState(false);

            if (CanHelp())
            {
                mHelpBtn.SetActive(true);
                ShiftBoxCollider(true);
            }
            else
            {
                mHelpBtn.SetActive(false);
                ShiftBoxCollider(false);
            }
        }

    }

    /// <summary>
    /// Writes local city-map data for the tutorial building without a server round trip. The
    /// building row is set to level 1 with job_id 0, and a barracks also gets a local benefit
    /// entry. Both writes use the same millisecond timestamp.
    /// </summary>
    private void UpdateFakeBuildingDB(BuildingController bc)
    {
        // Server update time in seconds, converted to milliseconds; for example, 1.5 becomes 1500.
        long timestamp_now_ms = (long)(NetServerTime.inst.UpdateTime * 1000);

        int building_status = 0;
        int building_level = 0;

        switch (bc.mBuildingItem.mType)
        {
            case "lumber_mill":
                building_status = 7;
                building_level = 10;
                break;
            case "barracks":
                building_status = 99;
                building_level = 144;

                Hashtable param = new Hashtable();
                param["building"] = 20;
                Hashtable payload = new Hashtable();
                payload["trn8"] = param;
                payload["uid"] = PlayerData.inst.uid;
                DBManager.inst.DB_Local_Benefit.Update(payload, timestamp_now_ms, false);
                break;
            case "farm":
                building_status = 7;
                building_level = 10;
                break;
        }

        Hashtable table = new Hashtable();
        table["uid"] = PlayerData.inst.uid;
        table["city_id"] = CityManager.inst.GetCityID();
        table["type_id"] = bc.mBuildingItem.mType;
        table["level"] = 1;
        table["building_id"] = bc.mBuildingItem.mID;
        table["job_id"] = 0;

        DBManager.inst.DB_CityMap.Update(table, timestamp_now_ms);
    }

    /// <summary>
    /// Turns the parent's BoxCollider off when b is true and on when b is false. The collider is
    /// off while a free or help button is shown. The value is written only when it actually
    /// changes.
    /// </summary>
    private void ShiftBoxCollider(bool b)
    {
        // close CityTimerbar's Boxcollider
        BoxCollider boxcollider = transform.parent.GetComponent<BoxCollider>();
        if (null != boxcollider && boxcollider.enabled == b)
        {
            boxcollider.enabled = !b;
        }
    }

    /// <summary>
    /// True only when the job type allows free speedups and the remaining time is strictly below
    /// the free threshold. For example, with a threshold of 300, a remaining time of 299 qualifies
    /// but 300 does not.
    /// </summary>
    private bool CanFree()
    {
        if (m_JobHandle == null)
        {
            return false;
        }

        if (!AllowFree())
        {
            return false;
        }

        if (!sync)
        {
            return false;
        }

        double freeSecs = EstablishFreeTimeSecs();
        return m_JobHandle.LeftTime() < freeSecs;
    }

    /// <summary>
    /// Training, research, healing, both forge types and troop upgrades never get a free speedup;
    /// every other job event does.
    /// </summary>
    private bool AllowFree()
    {
        JobEvent jevent = m_JobHandle.GetJobEvent();

        switch (jevent)
        {
            case JobEvent.JOB_TRAIN_TROOP:
            case JobEvent.JOB_RESEARCH:
            case JobEvent.JOB_HEALING_TROOPS:
            case JobEvent.JOB_FORGE:
            case JobEvent.JOB_DK_FORGE:
            case JobEvent.JOB_UPGRADE_TROOPS:
                return false;
        }

        return true;
    }

    /// <summary>
    /// Help is offered only for an allowed job type that has not been helped yet. The player must
    /// also be in an alliance whose help list is accessible and holds no entry for this alliance,
    /// player and job.
    /// </summary>
    private bool CanHelp()
    {
        if (m_JobHandle == null || m_JobHandle.IsHelped())
        {
            return false;
        }
        if (!AllowHelp())
        {
            return false;
        }
        if (!sync)
        {
            return false;
        }

        if (m_JobHandle.IsHelped())
        {
            return false;
        }

        AllianceData adata = PlayerData.inst.allianceData;
        if (adata != null && adata.helps.accessible)
        {
            long aid = adata.allianceId;
            long uid = PlayerData.inst.uid;
            // Real jobs are known to the server by ServerJobID and local ones by their local id;
            // OnHelpBtnPressed sends help requests with the same choice, so this lookup matches
            // those requests.
            long jobId = m_JobHandle.IsRealJob ? m_JobHandle.ServerJobID : m_JobHandle.GetJobID();
            AllianceHelpData help = adata.helps.Get(aid, uid, jobId);
            return help == null;
        }
        return false;
    }

    /// <summary>
    /// Construction, deconstruction, research, healing and both forge jobs can ask for help;
    /// training, troop upgrades and every other event cannot.
    /// </summary>
    private bool AllowHelp()
    {
        JobEvent jevent = m_JobHandle.GetJobEvent();

        switch (jevent)
        {
            case JobEvent.JOB_BUILDING_CONSTRUCTION:
            case JobEvent.JOB_BUILDING_DECONSTRUCTION:
            case JobEvent.JOB_RESEARCH:
            case JobEvent.JOB_HEALING_TROOPS:
            case JobEvent.JOB_FORGE:
            case JobEvent.JOB_DK_FORGE:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Opens the speed-up popup for the bound job, passing the timer type and the
    /// BuildingController above the bar.
    /// </summary>
    public void OnSpeedUpBtnPressed()
    {
        UIManager.inst.OpenPopup("SpeedUpPopup", new SpeedUpPopUp.Parameter()
        {
            jobId = m_JobHandle.GetJobID(),
            speedupType = ItemBag.ItemType.speedup,
            timerType = m_TimerType,
            tarBC = GetComponentInParent<BuildingController>(),
        });
    }

    /// <summary>
    /// Asks for the free speedup on the id from FreeEndBuild and unbinds the bar only when the
    /// request reports success; a result of 0 sends nothing.
    /// </summary>
    public void OnFreeBtnPressed()
    {
        long _jobId = FreeEndBuild();
        if (_jobId == 0)
        {
            return;
        }

        ItemBag.Instance.UseFreeSpeedup(_jobId, (bool ret, object obj) =>
        {
            if (ret)
            {
                OnFinalize();
            }
        });
    }

    /// <summary>
    /// Returns the id to use for a free speedup. Construct and upgrade jobs use the server job id,
    /// falling back to the local id when the job is gone or has server id 0. Every other timer type
    /// uses the local id, and with no bound job the result is 0.
    /// </summary>
    public long FreeEndBuild()
    {
        if (m_JobHandle == null)
        {
            return 0;
        }

        long jobId = m_JobHandle.GetJobID();
        if (m_TimerType != TimerType.TIMER_CONSTRUCT && m_TimerType != TimerType.TIMER_UPGRADE)
        {
            return jobId;
        }

        JobHandle job = JobManager.Instance.GetJob(jobId);
        long _jobId = job == null ? 0 : job.ServerJobID;
        if (_jobId == 0)
        {
            _jobId = jobId;
        }
        return _jobId;
    }

    public void OnHelpBtnPressed()
    {
        if (m_JobHandle == null)
        {
            return;
        }

        if (!sync)
        {
            return;
        }

        // Finished jobs are not sent, even if the help button is still visible.
        if (AllowHelp() && !m_JobHandle.IsFinished())
        {
            long jobId = m_JobHandle.IsRealJob ? m_JobHandle.ServerJobID : m_JobHandle.GetJobID();
            AllianceManager.Instance.AskHelp(jobId, HelpRequestCallback);
        }
    }

    /// <summary>
    /// On success the help button is hidden, the parent collider is turned back on, and a toast and
    /// a sound confirm the request; on failure only a toast is shown.
    /// </summary>
    private void HelpRequestCallback(bool ret, object data)
    {
        if (ret)
        {
            mHelpBtn.SetActive(false);
            ShiftBoxCollider(false);
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_action_help_request_sent", true));
            AudioManager.Instance.StopAndPlaySound("sfx_alliance_help_request");
        }
        else
        {
            UIManager.inst.toast.Show("Help request failed.");
        }
    }

    /// <summary>
    /// The config value "default_free_speedup_time_value" is read as an integer and passed to the
    /// benefit calculator under "calc_speedup_time"; the calculator's result is the free-speedup
    /// threshold in the units LeftTime uses.
    /// </summary>
    private double EstablishFreeTimeSecs()
    {
        int free_secs_id = ConfigManager.inst.DB_GameConfig.GetData("default_free_speedup_time_value").ValueInt;
        return ConfigManager.inst.DB_BenefitCalc.GetFinalData(free_secs_id, "calc_speedup_time");
    }


    void Update()
    {
        //定点摄像机
        ScaleInCity();
    }

    /// <summary>
    /// After the base class opens the bar, it is moved one unit along negative z; CityTouchCircle
    /// moves itself ten units in the same direction.
    /// </summary>
    public override void Open(Transform parent)
    {
        base.Open(parent);
        Vector3 CityTimerbarPos = base.transform.localPosition;
        CityTimerbarPos.z += -1.0f;
        base.transform.localPosition = CityTimerbarPos;
    }
}
