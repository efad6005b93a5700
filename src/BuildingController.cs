/*
 * Keeps one city building's scene state in step with its data. Update polls once per second to
 * toggle the can-upgrade icon, the working and idle effects, and the stronghold decoration. Taps
 * go through OnClick into three static selection fields that every instance shares and that
 * UnselectBuilding clears together. AddActionButton and AddAdditionActionButton then fill the
 * touch-circle button list from job, research and glory state. RefreshStats and UpgradeFinished
 * copy the level from mBuildingItem, load the next level's config into _info and call the virtual
 * SetLevel. SwapBuilding swaps slots with another controller once the server replies with success.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UI;
using I2.Loc;

/// <summary>
/// Building controler.cs
/// </summary>

public class BuildingController : MonoBehaviour
{
    #region Builinding Effect Alive
    /// <summary>
    /// Name passed to Utils.FindChild in ShowWorkingEffect; the object found there is only switched
    /// on and off, never spawned by this class.
    /// </summary>
    public const string workingEffect = "fx_decoration_light";
    #endregion

    public const string updateFinishEffectNormal = "fx_jianzhushengji_small";
    public const string updateFinishEffectBig = "fx_jianzhushengji_big";

	public GameObject mLevelNr;
    /// <summary>
    /// 基础功能支持开关
    /// </summary>
    public bool CanMove = true;
    public bool CanDeconstruct = true;
    public bool CanUpgrade = true;
    public bool CanPVEFight;
    public bool CanResearch;
    public bool CanHospital;
    public bool CanRally;
    public bool CanReinforce;
    public bool CanTrade;
    /// <summary>
    /// In AddActionButton only the first true flag among CanTrainTroops, CanRally, CanTrade,
    /// CanWatchtower and CanHero adds buttons, checked in that order, and only when the building is
    /// not a stronghold.
    /// </summary>
    public bool CanTrainTroops = true;
    public bool CanHero;
    public bool CanDefense;
    public bool CanWatchtower;

    public CityPlotController.PLOT_TYPE mZone;

    public GameObject mUpgradeAnim;
    public GameObject mWachtowerWarningAnim;
    public GameObject mCanUpgradeIcon;

    /// <summary>
    /// Sent as building_id in the SwapBuilding request; IsID compares against mBuildingItem.mID
    /// instead, not this field.
    /// </summary>
    [HideInInspector]
    public long mBuildingID = -1;
    [HideInInspector]
    public CityManager.BuildingItem mBuildingItem;

    /// <summary>
    /// Local copy of the level, reloaded from mBuildingItem.mLevel in RefreshStats and
    /// UpgradeFinished; IncLevel and DecLevel change only this copy before calling SetLevel.
    /// </summary>
    protected long _level = 1;
    
    private bool mPressed = false;
    private bool mValidPosition = true;
    /// <summary>
    /// Seconds accumulated since the last poll in Update; subtracting 1 keeps the remainder, so a
    /// frame ending at 1.02 leaves 0.02 toward the next poll.
    /// </summary>
    private float _upgradeCheck = 0;
    //subject of data
    private long slotID;

    /// <summary>
    /// Config for level mBuildingItem.mLevel + 1, loaded in RefreshStats and UpgradeFinished; while
    /// it is null, Update leaves both upgrade checks false and hides the can-upgrade icon.
    /// </summary>
    private BuildingInfo _info;
    #region "Interfaces"
    public delegate void OnBuildingSelected();
    // 建筑被被点击调用接口
    public event OnBuildingSelected onBuildingSelected;
    public delegate void OnRefreshCollider();
    public event OnRefreshCollider onRefreshCollider;

    public long SlotID
    {
        get { return slotID; }
    }
    #endregion

    /// <summary>
    /// Static, so one selection is shared by every BuildingController; the three selection
    /// properties are always set together and cleared together by UnselectBuilding.
    /// </summary>
    private static GameObject _mSelectedBuilding = null;
    [HideInInspector]
    public static GameObject mSelectedBuilding
    {
        get
        {
            return _mSelectedBuilding;
        }

        set
        {
            _mSelectedBuilding = value;
        }
    }

    static CityManager.BuildingItem _mSelectedBuildingItem;
    [HideInInspector]
    public static CityManager.BuildingItem mSelectedBuildingItem
    {
        get
        {
            return _mSelectedBuildingItem;
        }

        set
        {
            _mSelectedBuildingItem = value;
        }
    }

    static BuildingController _mSelectedBuildingController;
    [HideInInspector]
    public static BuildingController mSelectedBuildingController
    {
        get
        {
            return _mSelectedBuildingController;
        }

        set
        {
            _mSelectedBuildingController = value;
        }

    }

    [HideInInspector]
    public static IEnumerator mGlowCR;

    #region private helpers
    /// <summary>
    /// Idle effect spawned by Update when a work building has nothing to do, and destroyed there
    /// once it starts working or building.
    /// </summary>
    private GameObject idleEffect;
    #endregion

    /// <summary>
    /// True only when the glory feature is open for the player and the glory config has at least
    /// one entry for this building type; false without a building item.
    /// </summary>
    public bool IsBuildingGloryMenuShow
    {
        get
        {
            if (mBuildingItem == null)
            {
                return false;
            }
            List<BuildingGloryMainInfo> gloryList = ConfigManager.inst.DB_BuildingGloryMain.GetBuildingGloryMainInfoList();
            gloryList = gloryList.FindAll(x => x.BuildingType == mBuildingItem.mType);
            if (gloryList != null && gloryList.Count > 0 && PlayerData.inst.BuildingGloryOpen)
            {
                return true;
            }
            return false;

        }
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {
		// Update does nothing, and does not advance the timer, until the engine is available.
		if (!GameEngine.IsAvailable) return;
        // The timer still advances while mBuildingItem is null, so after a long null stretch the
        // block runs on consecutive frames until the surplus drops below one second.
        if ((_upgradeCheck += Time.deltaTime) > 1.0f && mBuildingItem != null)
        {
            _upgradeCheck -= 1.0f;
            // update can upgrade icon
            bool enoughResources = false;
            bool buildQueueOk = false;
            if (_info != null)
            {
                // The base build time is passed through the construction-time benefit before the
                // queue check, so the check uses the boosted duration rather than the raw config
                // value.
                double baseCostTime = _info.Build_Time;
                double calcedCostTime = ConfigManager.inst.DB_BenefitCalc.GetFinalData((int)baseCostTime, "calc_construction_time");
                buildQueueOk = !BuildQueueManager.Instance.IsBuildQueueFull(calcedCostTime);
                enoughResources = BuildDlg.IsRequirementsOk(_info);
            }


            if (CanShowDecoration())
            {
                ShowDecoration();
            }

            if (null != mCanUpgradeIcon)
            {
                // The icon shows only when both the requirements and the build queue allow the
                // next level.
                Utils.SetActive(mCanUpgradeIcon, enoughResources && buildQueueOk);
            }

            if (IsWorkBuilding())
            {
                if (IsWorking())
                {// 正在工作中
                    ShowWorkingEffect(true);
                    // The idle effect is found by child name; it is destroyed only when that child
                    // exists and this instance still holds the spawned object.
                    Transform trans = this.transform.FindChild("fx_jianzhukongxian");
                    if (null != trans && null != idleEffect)
                    {
                        PrefabManagerEx.Instance.Destroy(idleEffect);
                    }
                }
                else if (IsBuilding())
                {// 正在建筑等级更新
                    ShowWorkingEffect(false);
                    Transform trans = this.transform.FindChild("fx_jianzhukongxian");
                    if (null != trans && null != idleEffect)
                    {
                        PrefabManagerEx.Instance.Destroy(idleEffect);
                    }
                }
                else
                {// 没事可做
                    ShowWorkingEffect(false);
                    Transform trans = this.transform.FindChild("fx_jianzhukongxian");
                    // A new idle effect is spawned only when no child with that name exists, so
                    // later polls do not stack copies; fortresses never get one.
                    if (null == trans && mBuildingItem.mType != "fortress")
                    {
                        // create idle effect
                        idleEffect = PrefabManagerEx.Instance.Spawn(CitadelSystem.inst.idleEffectGOB, transform);
                    }
                }
            }
           
        }
    }



    private GameObject goWorkingEffect;
    // 显示工作的Effect效果
    private void ShowWorkingEffect(bool show)
    {
        // The lookup repeats on each call until a child is found, after which the cached reference
        // is reused.
        if (goWorkingEffect == null)
        {
            goWorkingEffect = Utils.FindChild(this.gameObject, workingEffect);
        }
        if (goWorkingEffect != null)
        {
            Utils.SetActive(goWorkingEffect, show);
        }
    }

    public BuildingDecoration mbuildingDecoration;
    bool CanShowDecoration()
    {
        // Only the stronghold shows decoration, so Update refreshes the decoration for no other
        // type.
        if (this.mBuildingItem.mType == "stronghold")
        {
            return true;
        }
        return false;
    }

    void ShowDecoration()
    {
        if (mbuildingDecoration != null && GameEngine.IsReady())
        {
            // Needs both an assigned decoration component and a ready engine; otherwise the
            // refresh is skipped until the next poll.
            this.mbuildingDecoration.UpdateUI(PlayerData.inst.playerCityData.decoration, 1f);
        }
    }

    public void OnClick()
    {
        // Returns early only when building interaction is locked and the engine is unavailable at
        // the same time.
        if (GameDataManager.inst.IsBuildingLocked() && !GameEngine.IsAvailable) return;  

        // Clearing first closes any open touch circle before this building becomes the static
        // selection.
        UnselectBuilding();
        mSelectedBuilding = this.gameObject; 
        mSelectedBuildingItem = mBuildingItem;
        mSelectedBuildingController = this; 
        if (onBuildingSelected != null)
            onBuildingSelected();
        LinkerHub.Instance.DisposeHint(transform);
        if (mSelectedBuilding)
        {
            OperationTrace.TraceClickCityBuilding(mSelectedBuilding.name);
        }

    }

    protected Dictionary<string, CityCircleBtnPara> CCBPair;
    /// <summary>
    /// Fills ftl with the touch-circle buttons. Info comes first, then speed-up or upgrade buttons
    /// depending on active jobs, then the type-specific buttons. It assigns CCBPair, which
    /// overriding subclasses read after calling this base method.
    /// </summary>
    public virtual void AddActionButton(ref System.Collections.Generic.List<CityCircleBtnPara> ftl)
    {
        int MAX_LEVEL = ConfigManager.inst._DB_Building.GetMaxLevelByType(mBuildingItem.mType);
        bool canUpgradeBuild = mBuildingItem.mLevel < MAX_LEVEL;
        // Level 0 counts as not yet built; an active deconstruction job also clears this below,
        // and most type-specific buttons require it.
        bool canDeconstructBuild = mBuildingItem.mLevel > 0;
        bool traning = false;
        long buildTime = mBuildingItem.mBuildingJobID;
        long leftTime = 0;

        if (buildTime > 0)
        {
            JobHandle job_build = JobManager.Instance.GetUnfinishedJob(buildTime);
            if (job_build != null)
            {
                // Free speed-up time is subtracted from the build job's remaining time, e.g. 600 s
                // left minus 300 s free gives 300 s; a negative result adds only the generic
                // speed-up button, not the gold one.
                leftTime = job_build.LeftTime() - CityManager.inst.GetFreeSpeedUpTime();
                traning = true;                
                JobEvent ev = job_build.GetJobEvent();
                if(ev == JobEvent.JOB_BUILDING_DECONSTRUCTION)
                {
                    canDeconstructBuild = false;
                }
            }
        }
        // A running training job replaces leftTime with its own remaining time, without the free
        // speed-up deduction.
        bool isWorking = IsTraining();
        if (isWorking)
        {
            long trainTime = mBuildingItem.mTrainingJobID;
            if (trainTime > 0)
            {
                JobHandle job_train = JobManager.Instance.GetUnfinishedJob(trainTime);
                if (job_train != null)
                {
                    leftTime = job_train.LeftTime();
                }
            }
        }

        long cost = ItemBag.CalculateCost(leftTime, 0);

        // Research is tracked globally, so any university reports researching while a research
        // runs; its job time overrides every earlier value.
        bool researching = ResearchManager.inst.CurrentResearch!=null&&mBuildingItem.mType == "university";
        if (researching)
        {
            long jobId = ResearchManager.inst.GetJobId(ResearchManager.inst.CurrentResearch);
            JobHandle job = JobManager.Instance.GetJob(jobId);
            leftTime = job == null ? 0 : job.LeftTime();

        }

        bool isInAction = traning || isWorking || researching;
        CCBPair = CityCircleBtnCollection.Instance.CircleBtnPair;
        // The info button is always added and always marked active.
        ftl.Add(CCBPair["buildinginfo"]);
        CCBPair["buildinginfo"].isActive = true;
        if (isInAction)
        {
            // A dragon lair takes the generic speed-up path only once dragon data exists; without
            // it, only a building job offers speed-up, and the upgrade button is considered again.
            if (mBuildingItem.mType == "dragon_lair")
            {
                if (PlayerData.inst.dragonData != null)
                {
                    GameObject attachment = AssetManager.Instance.HandyLoad("Prefab/City/GoldBoostResAttachment", null) as GameObject;
                    GoldBoostResAttachment.GBRAData gbrad = new GoldBoostResAttachment.GBRAData();
                    gbrad.remainTime = leftTime;

                    CityCircleBtnPara speedUp = new CityCircleBtnPara(AtlasType.Gui_2, "gold_speed_up", "id_gold_speedup",
                        new EventDelegate(CityTouchCircle.Instance, "OnUseGoldSpeedUpBtnClicked"), true,
                        null, attachment, gbrad);
                    // Add speed up button anyway
                    ftl.Add(CCBPair["actionSpeedup"]);
                    if (leftTime > 0)
                    {
                        ftl.Add(speedUp);
                    }
                }
                else
                {
                    long buildTimeD = mBuildingItem.mBuildingJobID;
                    if (buildTimeD > 0)
                    {
                        JobHandle job_buildD = JobManager.Instance.GetUnfinishedJob(buildTimeD);
                        if (job_buildD != null)
                        {
                            // An unfinished building job blocks the upgrade button for the dragon
                            // lair.
                            canUpgradeBuild = false;
                            GameObject attachment = AssetManager.Instance.HandyLoad("Prefab/City/GoldBoostResAttachment", null) as GameObject;
                            GoldBoostResAttachment.GBRAData gbrad = new GoldBoostResAttachment.GBRAData();
                            gbrad.remainTime = leftTime;

                            CityCircleBtnPara speedUp = new CityCircleBtnPara(AtlasType.Gui_2, "gold_speed_up", "id_gold_speedup",
                                new EventDelegate(CityTouchCircle.Instance, "OnUseGoldSpeedUpBtnClicked"), true,
                                null, attachment, gbrad);
                            // Add speed up button anyway
                            ftl.Add(CCBPair["actionSpeedup"]);
                            if (leftTime > 0)
                            {
                                ftl.Add(speedUp);
                            }
                        }
                    }

                    if (canUpgradeBuild)
                    {
                        ftl.Add(CCBPair["buildingupgrade"]);
                        CCBPair["buildingupgrade"].isActive = true;
                    }
                }
            }
            else
            {
                GameObject attachment = AssetManager.Instance.HandyLoad("Prefab/City/GoldBoostResAttachment", null) as GameObject;
                GoldBoostResAttachment.GBRAData gbrad = new GoldBoostResAttachment.GBRAData();
                gbrad.remainTime = leftTime;

                CityCircleBtnPara speedUp = new CityCircleBtnPara(AtlasType.Gui_2, "gold_speed_up", "id_gold_speedup",
                    new EventDelegate(CityTouchCircle.Instance, "OnUseGoldSpeedUpBtnClicked"), true,
                    null, attachment, gbrad);
                // Add speed up button anyway
                ftl.Add(CCBPair["actionSpeedup"]);
                if (leftTime > 0)
                {
                    ftl.Add(speedUp);
                }
            }
        }
        else
        {
            if (canUpgradeBuild)
            {
                ftl.Add(CCBPair["buildingupgrade"]);
                CCBPair["buildingupgrade"].isActive = true;
            }
        }

        // An else-if chain: the stronghold gets its three fixed buttons and no others, and every
        // other building gets at most one group.
        if ("stronghold" == mBuildingItem.mType)
        {
            ftl.Add(CCBPair["cityinfo"]);
            ftl.Add(CCBPair["decoration"]);
            ftl.Add(CCBPair["cityBoost"]);
        }
        else if (CanTrainTroops)
        {
            if (canDeconstructBuild)
            {
                if ("fortress" == mBuildingItem.mType)
                {
                    ftl.Add(CCBPair["buildTraps"]);
                }
                else
                {
                    ftl.Add(CCBPair["trainTroops"]);
                }
            }
        }
        else if (CanRally)
        {
            if (canDeconstructBuild)
            {
                ftl.Add(CCBPair["buildingrally"]);
            }
        }
        else if (CanTrade)
        {
            if (canDeconstructBuild)
            {
                ftl.Add(CCBPair["buildingtrade"]);
                ftl.Add(CCBPair["goodstrade"]);
            }
        }
        else if (CanWatchtower)
        {
            if(canDeconstructBuild)
            ftl.Add(CCBPair["watchtower"]);
        }
        else if (CanHero)
        {
            // The hero buttons are not gated on canDeconstructBuild, unlike the groups above.
            ftl.Add(CCBPair["recruitLegend"]);
            ftl.Add(CCBPair["ownedLegend"]);
        }
    }

    public virtual void AddAdditionActionButton(ref System.Collections.Generic.List<CityCircleBtnPara> ftl)
    {
        if (mBuildingItem == null)
        {
            return;
        }

        // Reads the same filtered config list as IsBuildingGloryMenuShow, so the glory button
        // appears exactly when that property is true.
        List<BuildingGloryMainInfo> mainInfoList = ConfigManager.inst.DB_BuildingGloryMain.GetBuildingGloryMainInfoList();
        mainInfoList = mainInfoList.FindAll(x => x.BuildingType == mBuildingItem.mType);

        if (mainInfoList != null && mainInfoList.Count > 0 && PlayerData.inst.BuildingGloryOpen)
        {
            // 根据配置读表中的到的最高等级建筑光耀，该光耀小于建筑等级且该光耀满足光耀升级数据，设置为可升级状态下
            // 如果满足升级的条件则显示升级图标

            mainInfoList.Sort(delegate(BuildingGloryMainInfo a, BuildingGloryMainInfo b)
            {
                return a.level.CompareTo(b.level);
            });


            bool isCanUpGrade = false;
            // mGloryLevel is used as a list index. With entries at levels 0, 1 and 2 and
            // mGloryLevel 1, entry [1] is read, and its next entry's minimum building level
            // decides the hint.
            if (mBuildingItem.mGloryLevel >= 0 && mBuildingItem.mGloryLevel < mainInfoList.Count && mainInfoList[(int)mBuildingItem.mGloryLevel].NextBuildingGloryMainInfo != null)
            {
                // The per-user pref key joins building id and level, e.g.
                // "building_glory_upgrade_42_10"; a stored 1 suppresses the hint for that building
                // at that level only.
                isCanUpGrade = (mBuildingItem.mLevel >= mainInfoList[(int)mBuildingItem.mGloryLevel].NextBuildingGloryMainInfo.ReqBuildingMinLevel && PlayerPrefsEx.GetIntByUid("building_glory_upgrade_" + mBuildingItem.mBuildingId + "_" + mBuildingItem.mLevel, 0) != 1);
            }

            CityCircleBtnPara gloryUpLvButton = new CityCircleBtnPara(AtlasType.Gui_2, "icon_glory_upgrade", "id_prestige_level", new EventDelegate(() =>
            {
                // The click is blocked with a toast naming the lowest entry's required level, e.g.
                // 20, while the building is below it.
                if (this.mBuildingItem.mLevel < mainInfoList[0].ReqBuildingMinLevel)
                {
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para.Add("0", mainInfoList[0].ReqBuildingMinLevel.ToString());
                    UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_prestige_insufficient_level", para, true), null, 3f, true);
                    return;
                }
                this.OnUpgradeGloryClicked();
            }), true, null, null, null, isCanUpGrade);
            ftl.Add(gloryUpLvButton);
        }

    }

    internal void OnUpgradeGloryClicked()
    {
        // Passes the live mBuildingItem to the dialog instead of a copy.
        UIManager.inst.OpenDlg("BuildingGlory/BuildingGloryUpgradeDlg", new BuildingGloryUpgradeDlg.Parameter()
        {
            buildingItem = mBuildingItem

        }, true, true, true);
    }

    /// <summary>
    /// Same selection change as OnClick, but it raises no event, disposes no hint and records no
    /// trace.
    /// </summary>
    public void SelectBuilding()
    {
        UnselectBuilding();
        mSelectedBuilding = this.gameObject;
        mSelectedBuildingItem = mBuildingItem;
        mSelectedBuildingController = this;
    }

    /// <summary>
    /// Static, so one call clears the selection for every instance and closes the touch circle.
    /// </summary>
    public static void UnselectBuilding()
    {
        UIManager.inst.CloseCityTouchCircle();
        mSelectedBuilding = null;
        mSelectedBuildingController = null;
        mSelectedBuildingItem = null;
    }

    public void IncLevel()
    {
        _level++;
        SetLevel(_level);
    }

    public void DecLevel()
    {
        // The level never drops below 0, yet SetLevel still runs at 0.
        if (_level > 0)
            _level--;
        SetLevel(_level);
    }

    /// <summary>
    /// Empty here; RefreshStats, UpgradeFinished, IncLevel and DecLevel all route through it so
    /// subclasses can redraw.
    /// </summary>
    public virtual void SetLevel(long value, bool loadanim = true)
    {
    }

    public void SetMapLocation(long slotid)
    {
        mLastValidSlotId = slotID = slotid;

        // Hides the plot marker for the slot the building now occupies.
        CityPlotController.SetVisible(slotid, false);
        Vector3 pos = CityPlotController.GetPlotPos(slotid);
        // A zero vector from GetPlotPos is treated as no position, leaving the building where it
        // was.
        if (Vector3.zero != pos)
        {
            transform.position = pos;
        }

        // Depth follows height: local y 300 gives z 300 − 2000 = −1700.
        pos = transform.localPosition;
        pos.z = pos.y;
        pos.z -= 2000;
        transform.localPosition = pos;
    }

    private long mLastValidSlotId;

    public bool IsID(long ID)
    {
        if (mBuildingItem != null)
        {
            // False when no building item is attached, whatever the ID.
            return mBuildingItem.mID == ID;
        }

        return false;
    }

    /*
    * base setLevel method to refresh level and animation show/hide status
    * reload the level text
    * Hide the upgrade visual effect
    * */
    public virtual void RefreshStats()
    {

        if (mBuildingItem != null)
        {
            if (null != mUpgradeAnim)
            {
                // A job ID of 0 means no building job; otherwise the upgrade animation shows only
                // while that job exists and is unfinished.
                if (mBuildingItem.mBuildingJobID == 0)
                {
                    mUpgradeAnim.SetActive(false);
                }
                else
                {
                    JobHandle job = JobManager.Instance.GetJob(mBuildingItem.mBuildingJobID);
                    if (job != null && !job.IsFinished())
                    {
                        mUpgradeAnim.SetActive(true);
                    }
                    else
                    {
                        mUpgradeAnim.SetActive(false);
                    }
                }
            }
            _level = mBuildingItem.mLevel;
            // Loads the next level's config, which Update uses for its queue and requirement
            // checks.
            _info = ConfigManager.inst.DB_Building.GetData(mBuildingItem.mType, mBuildingItem.mLevel + 1);
            SetLevel(_level);
        }

    }

    #region Unused Building Stage Code
    [System.Serializable]
    public class BuildingStage
    {
        public UITexture mObject;
        public float mScale = 1.2f;
    }

    #endregion

    // show upgrade Anim
    public void ShowUpgradeAnim()
    {
        if (mUpgradeAnim != null)
        {
            mUpgradeAnim.SetActive(true);
        }
    }

    // hide upgrade Anim
    internal void HideUpgradeAnim()
    {
        //隐藏动画
        if (mUpgradeAnim != null)
        {
            mUpgradeAnim.SetActive(false);
        }
    }

    /// <summary>
    /// 显示城墙警告动画
    /// </summary>
    public void ShowWatchTowerWarningAnim()
    {
        if (mWachtowerWarningAnim != null)
        {
            mWachtowerWarningAnim.SetActive(true);
        }
    }

    /// <summary>
    /// Reloads level and config even when isUpgrade is false; sound, effects, tracking and tutorial
    /// checks run only for a real upgrade.
    /// </summary>
    public void UpgradeFinished(bool isUpgrade)
    {
        //隐藏动画
        if (mUpgradeAnim != null)
        {
            mUpgradeAnim.SetActive(false);
        }
        if (mBuildingItem != null)
        {
            _level = mBuildingItem.mLevel;
            _info = ConfigManager.inst.DB_Building.GetData(mBuildingItem.mType, mBuildingItem.mLevel + 1);
            SetLevel(_level);
        }
        if (isUpgrade)
        {
            AudioManager.Instance.PlaySound("sfx_building_complete", false);
            if ("stronghold" == mBuildingItem.mType)
            {
                // The stronghold plays the large effect, and every other building the small one.
                VfxManager.Instance.CreateAndPlay("Prefab/VFX/fx_jianzhushengji_big", transform);
                // Separate tracking events fire when the stronghold reaches levels 4, 5, 10 and
                // 15, on two different tracking types; the generic level event fires at every
                // level.
                if (_level == 15)
                {
                    TrackEvent.Instance.Trace("stronghold_level_15", TrackEvent.Type.Facebook);
                }
                if (_level == 10)
                {
                    TrackEvent.Instance.Trace("stronghold_level_10", TrackEvent.Type.Adjust);
                }
                if (_level == 4)
                {
                    TrackEvent.Instance.Trace("stronghold_level_4", TrackEvent.Type.Adjust);
                }
                if (_level == 5)
                {
                    TrackEvent.Instance.Trace("stronghold_level_5", TrackEvent.Type.Adjust);
                }
                TrackEvent.Instance.TraceEventToFB("Stronghold Level", "level", _level.ToString());

                AccountManager.Instance.ShowRecommendReview();
            }
            else
            {
                VfxManager.Instance.CreateAndPlay("Prefab/VFX/fx_jianzhushengji_small", transform);
            }

            NewTutorial.Instance.CheckTrigger(this);

            // Walls reaching level 5 trigger the account-binding pop-up.
            if ("walls" == mBuildingItem.mType)
            {
                if (_level == 5)
                {
                    AccountManager.Instance.ShowBindPop();
                }
            }
        }


    }

    public bool IsWorking()
    {
        if (mBuildingItem == null)
        {
            return false;
        }



        // Counts as working when training, or when the building is a university and any research
        // is active.
        bool bTraining = IsTraining();
        //for university there is nothing showing on the building in new version so use research job

        bool bResearching = ResearchManager.inst.CurrentResearch != null && mBuildingItem.mType == "university";
        bool isWorking = bTraining || bResearching;


        return isWorking;
    }

    public bool IsWorkBuilding()
    {
        if (mBuildingItem == null)
        {
            return false;
        }

        // Only these eight types get the working or idle effects in Update.
        if ("barracks" == mBuildingItem.mType ||
            "sanctum" == mBuildingItem.mType ||
            "range" == mBuildingItem.mType ||
            "stables" == mBuildingItem.mType ||
            "workshop" == mBuildingItem.mType ||
            "university" == mBuildingItem.mType ||
            "forge" == mBuildingItem.mType ||
            "fortress" == mBuildingItem.mType)
            return true;
        return false;
    }



    public bool IsTraining()
    {
        if (this.mBuildingItem == null) return false;
        // Resource building controllers never report training, whatever job ID they hold.
        if (this is BuildingControllerResource)
            return false;

        bool training = false;
        long trainTime = this.mBuildingItem.mTrainingJobID;
        // Job IDs of 0 or below mean no job; a positive ID counts only while JobManager still has
        // it as unfinished.
        if (trainTime > 0)
        {
            JobHandle job_train = JobManager.Instance.GetUnfinishedJob(trainTime);
            if (job_train != null)
            {
                training = true;
            }
        }
        return training;
    }
    public bool IsBuilding()
    {
        if (mBuildingItem == null)
        {
            return false;
        }
        bool training = false;
        // Same test as IsTraining, but on the building (upgrade or deconstruction) job.
        long trainTime = mBuildingItem.mBuildingJobID;
        if (trainTime > 0)
        {
            JobHandle job_train = JobManager.Instance.GetUnfinishedJob(trainTime);
            if (job_train != null)
            {
                training = true;
            }
        }
        return training;
    }

    public virtual void OnChanged()
    {
    }

    public void SwapBuilding(BuildingController bc)
    {

        // Positions swap only in the server's reply callback, and only when the server reports
        // success.
        Hashtable data = Utils.Hash("building_id", mBuildingID, "slot_id", bc.slotID);
        // Only this building's ID and the target slot are sent; the other building's new slot is
        // implied by the swap.
        MessageHub.inst.GetPortByAction("City:moveObject").SendRequest(data, (bool ret, object result) =>
        {
            if (!ret)
            {
                return;
            }
            // The own slot is captured first because SetMapLocation overwrites slotID before the
            // other controller is moved.
            long selfSlotId = slotID;
            SetMapLocation(bc.slotID);
            bc.SetMapLocation(selfSlotId);
            VfxManager.Instance.CreateAndPlay("Prefab/VFX/fx_jianzhushengji_small", transform);
            VfxManager.Instance.CreateAndPlay("Prefab/VFX/fx_jianzhushengji_small", bc.transform);
        }, true);
    }
}
