/*
 * Runs the dialog where the player picks a unit from a scrolling list for one training building,
 * chooses a count, and then trains, instantly trains, speeds up or cancels through server
 * requests. OnOpen stores the Parameter and destroys old list entries. OnShow resolves the
 * building, unit list and selected unit, subscribes listeners, computes the count limits and
 * builds the UI. Clicks, drags and centring change the shared selection in TSC, currentUnitID and
 * currentRender, then call UpdateUI to redraw everything. While shown, resource, city-data,
 * per-second and job-complete events refresh parts of the dialog, and OnHide removes those
 * listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Priveza;
using DB;
using UI;
using I2.Loc;
using Pathfinding.Serialization.JsonFx;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// The chosen count lives in _troopCount, and the slider always holds it as a fraction of
/// TRAIN_LIMIT, so every path that changes one of them writes the other back.
/// </summary>
public class TrainTroopDlg : Dialog {
    private const string UNIT_RENDER_PATH = "Prefab/UI/Dialogs/Barracks/Unit_Render";

    #region inspector变量
    public UITexture troopClassIcon;

    public UILabel titleLabel;

    public Puppet2DRender puppet2DRender;

    public BarracksResourcesComponent topResources;

    public BarracksResourcesComponent costResources;

    public UIScrollView bottomScrollView;

    public UICenterOnChild uiCenterOnChild;

    public UILabel trainNumLabel;
    public UIInput trainNumInput;
    public UISlider trainSlider;
    public UILabel trainTimeLabel;
    public UILabel goldCostLable;
    public UIBuildingButton trainBtn;
    public UIBuildingButton instantBtn;
    public UIBuildingButton upgradeTroopsBtn;
    public UILabel unitNameLabel;
    public UILabel unitDescriptionLabel;
    public UILabel ownedNumberLabel;
    public UILabel upgradeTroopsBtnLabel;

    public GameObject rightBottomUnlockedGameObject;
    public GameObject rightBottomLockedGameObject;
    public GameObject rightBottomBusyGameOject;

    public UILabel lockedDescriptionLabel;
    public UILabel gotoUpgradeLabel;
    public TimerHUDUIItem timerHUDUIItem;
    public UILabel busyDescriptionLabel;
    public UITexture unitImageTexture;
    public GameObject leftImage;

    public UIInputOnGUI trainCountInput;
    public UIButton moreInfoBtn;
    public GameObject grid;

    public GameObject barrackOwn;
    public GameObject trapOwn;
    public UILabel trapLabelOwn;
    public UILabel trapLabelMax;
    public UISprite unitTrainningSprite;
    public UISprite trapTrainningSprite;

    //建造或者招募
    public UILabel trianLabel;
    public UILabel instanceTrianLabel;

    public UIButton gotoBtn;
    public UIButton closeBtn;
    public UIButton minusBtn;
    public UIButton plusBtn;
    public GameObject thumb;

    public GameObject renderTemplate;
    #endregion

    #region 私有变量
    /// <summary>
    /// Largest count the current city resources can pay for, capped at TRAIN_LIMIT and raised to at
    /// least 1 by UpdateMaxTrainNum. InitMaxTrainNumAndTroopCount copies it into _troopCount as the
    /// default count.
    /// </summary>
    private long MAX_TRAIN_NUM_1 = long.MaxValue;

    //显示相关
    private long buildingID;
    private string buildingType;
    /// <summary>
    /// Kept apart from TSC: some paths change TSC first, and Refresh copies the centred unit into
    /// this field only when the two differ.
    /// </summary>
    private string currentUnitID;
    /// <summary>
    /// The unit currently shown. Costs, limits, labels, the portrait and every train request read
    /// this value.
    /// </summary>
    private Unit_StatisticsInfo TSC;
    /// <summary>
    /// Count to train. It is kept between 0 and TRAIN_LIMIT by the slider, input and +/- handlers.
    /// </summary>
    private long _troopCount;
    private BuildingInfo buildingInfo;
    private CancelTrainPopup messageBox;
    private BarracksMoreInfoPopup barracksMoreInfoPopup;

    //由DB数据获取
    private List<Unit_StatisticsInfo> units;

    private List<UnitRender> unitRenders = new List<UnitRender>();
    /// <summary>
    /// Missing items for the current cost. UpdateRightBottonUnlockedState rebuilds it, and a
    /// non-empty result makes OnTrainBtnPressed open the purchase popup instead of sending the
    /// request.
    /// </summary>
    private Dictionary<string, long> m_lackitem = new Dictionary<string, long>(1);
    /// <summary>
    /// Missing resources for the current cost, rebuilt together with m_lackitem.
    /// </summary>
    private Dictionary<string, long> m_lackRes = new Dictionary<string, long>(4);
    private UnitRender currentRender;
    private UISprite trainningSprite;
    private Parameter data;

    /// <summary>
    /// Cost description for the current count. It holds "resources" and, only while instTrainCost
    /// is computed, "time". The purchase popup receives it as the required resources.
    /// </summary>
    private Hashtable itemHT = new Hashtable();
    /// <summary>
    /// Set when an entry is clicked and cleared by Refresh once centring finishes, so a second
    /// click during centring is ignored.
    /// </summary>
    private bool isScrollMoving;
    /// <summary>
    /// Per-unit train limit from TSC.GetTrainLimit. It is the slider's denominator and the upper
    /// clamp for every count.
    /// </summary>
    private long TRAIN_LIMIT = long.MaxValue;
    /// <summary>
    /// Steps the slider repeatedly while a +/- button is held down. It is given the current limit
    /// and slider on each press.
    /// </summary>
    private ProgressBarTweenProxy proxy = new ProgressBarTweenProxy();
    /// <summary>
    /// Last portrait loaded, so the same image is not loaded again. OnHide clears it so the next
    /// show loads the portrait afresh.
    /// </summary>
    private string _lastUnitImage = string.Empty;
    /// <summary>
    /// False while a +/- button is held, so input changes made during the proxy's stepping do not
    /// write the slider value back.
    /// </summary>
    private bool autoFix = true;

    #endregion

    #region NGUI回调

    /// <summary>
    /// While the list is dragged, each frame re-checks which entry sits at the centre.
    /// </summary>
    private void Update() {
        if (bottomScrollView.isDragging) {
            Focus();
        }
    }

    private void OnScrollMoving() {
        Focus();
    }

    /// <summary>
    /// Converts the panel's centre (midpoint of world corners 0 and 2) and each entry into
    /// panel-local space. Any entry within 150 units horizontally whose unit differs from TSC
    /// becomes the selection. Example: centre x 1000 and an entry at 1100 gives a distance of 100,
    /// so it is selected. Because TSC changes on each match, when several entries are in range the
    /// last one wins. currentUnitID is left for Refresh to sync.
    /// </summary>
    void Focus() {
        foreach (UnitRender render in unitRenders) {
            Transform trans = bottomScrollView.panel.cachedTransform;
            Vector3[] corners = bottomScrollView.panel.worldCorners;
            Vector3 center = (corners[2] + corners[0]) * 0.5f;
            Vector3 local = trans.InverseTransformPoint(render.transform.position);
            Vector3 newLocal = trans.InverseTransformPoint(center);
            if (Mathf.Abs((local - newLocal).x) < 150 && TSC.ID != render.Unit.ID) {
                TSC = render.Unit;
                onDragStarted();
                currentRender = render;
                UpdateUI();
            }

        }
    }

    /// <summary>
    /// Keeps the parameter for OnShow and destroys entries left from a previous opening, so the
    /// list is rebuilt for the new building.
    /// </summary>
    public override void OnOpen(UIParameter param) {
        base.OnOpen(param);
        data = param as Parameter;
        for (int i = 0; i < unitRenders.Count; i++) {
            GameObject.Destroy(unitRenders[i].gameObject);
        }

        unitRenders.Clear();
    }

    /// <summary>
    /// Order matters here: TSC must be set before InitMaxTrainNumAndTroopCount, because its unit
    /// costs drive the limits. InitUI then builds the list around that unit.
    /// </summary>
    public override void OnShow(UIParameter param) {
        base.OnShow(param);
        // Cleared so that InitMaxTrainNumAndTroopCount resets the count to the affordable maximum.
        instantTrain = false;

        // A non-empty UnitID takes priority over BuildingID and BuildingType. An unknown ID leaves
        // the building fields as they were.
        if (!string.IsNullOrEmpty(data.UnitID)) {
            Unit_StatisticsInfo tempTSC = ConfigManager.inst.DB_Unit_Statistics.GetData(data.UnitID);
            if (tempTSC != null) {
                currentUnitID = data.UnitID;
                // The list covers every trainable unit of the building type that produces the
                // requested unit.
                units = BarracksManager.Instance.GetAllUnitsCanTrain(tempTSC.FromBuildingType);

                //如果此时有多个相同类型的TroopsTrain建筑， 显示最高级建筑的TroopsList
                int highestlvl = CityManager.inst.GetHighestBuildingLevelFor(tempTSC.FromBuildingType);
                // Config entry for that type at the highest level the city has.
                buildingInfo = ConfigManager.inst.DB_Building.GetData(tempTSC.FromBuildingType, highestlvl);

                //缓存最高级建筑的ID， 防止之后打开不同的Troops建筑显示不同的TroopsList.
                buildingID = CitadelSystem.inst.GetBuildControllerFromBuildingInfo(buildingInfo).mBuildingID;
                buildingType = tempTSC.FromBuildingType;
            }
        }
        else {
            // Building path: the selected unit is the highest one this building type can train.
            buildingID = data.BuildingID;
            buildingType = data.BuildingType;
            currentUnitID = BarracksManager.Instance.HighestUnitIDCanTrainOfBuildingType(buildingType);
            units = BarracksManager.Instance.GetAllUnitsCanTrain(buildingType);
            // The building's config type is read from the player's city-map record for this
            // building ID.
            CityMapData buildData = DB.DBManager.inst.DB_CityMap.Get(new CityMapKey() { uid = PlayerData.inst.uid, cityId = PlayerData.inst.cityId, buildingId = buildingID });
            this.buildingInfo = ConfigManager.inst.DB_Building.GetData(buildData.typeId);
        }

        AddEvtListeners();
        TSC = ConfigManager.inst.DB_Unit_Statistics.GetData(currentUnitID);
        InitMaxTrainNumAndTroopCount();
        InitUI();

        TryLoadBenefitDetailAndUpdateUI();
    }

    /// <summary>
    /// Acts only when the "after_war_training" king skill exists and its kingdom buff appears in
    /// the active buff list. It then refreshes the user benefit parameters from the server and
    /// redraws once the callback arrives, whatever the result.
    /// </summary>
    void TryLoadBenefitDetailAndUpdateUI() {
        KingSkillInfo kingSkillInfo = ConfigManager.inst.DB_KingSkill.GetByType("after_war_training");
        if (kingSkillInfo != null) {
            bool hasBuff = false;
            if (KingdomBuffPayload.Instance.KingdomBuffDataList != null) {
                foreach (KingdomBuffPayload.KingdomBuffData data in KingdomBuffPayload.Instance.KingdomBuffDataList) {
                    if (data != null && data.buffId == kingSkillInfo.KingdomBuffId) {
                        hasBuff = true;
                        break;
                    }
                }
            }

            if (hasBuff) {
                DB.DBManager.inst.DB_UserBenefitParam.TryUpdateFromServer((result, data) => {
                    UpdateUI();
                });
            }
        }
    }

    /// <summary>
    /// Cancels a pending delayed centre call so it cannot run after the dialog is hidden.
    /// </summary>
    public override void OnHide(UIParameter param) {
        CancelInvoke("LateCenterOn");
        RemoveEvtListeners();
        _lastUnitImage = string.Empty;
        base.OnHide(param);

    }

    //公共事件监听
    public void OnBackBtnClick() {
        UIManager.inst.BackToPreDlg();
    }


    public void OnGotoUpgradeBtnClick() {
        UIManager.inst.CloseDlg();
    }

    /// <summary>
    /// Toggles the shared display state in BarracksManager, then redraws the name, description and
    /// icon.
    /// </summary>
    public void OnDisplayStateChangeBtnClick() {
        BarracksManager.Instance.ChangeDisplayState();
        UpdateDisplayState();
    }

    /// <summary>
    /// A touch with screen x below 100 calls OnScrollViewRightClick, which steps to the previous
    /// entry. Any other x calls OnScrollViewLeftClick, which steps to the next entry.
    /// </summary>
    public void OnScrollViewClick() {
        if (UICamera.currentTouch.pos.x < 100) {
            OnScrollViewRightClick();
        }
        else {
            OnScrollViewLeftClick();
        }
    }

    /// <summary>
    /// Lowers the count by one, never below 0, and syncs the slider. Example: limit 200 and count
    /// 51 gives 50 and a slider value of 0.25.
    /// </summary>
    public void OnSliderSubtractBtnClick() {
        _troopCount = Math.Max(0, _troopCount - 1);
        trainSlider.value = _troopCount / (float)TRAIN_LIMIT;
        UpdateRightBottom();
    }

    /// <summary>
    /// Holding the minus button hands the slider to the proxy, which steps it down. autoFix stays
    /// false until the button is released.
    /// </summary>
    public void OnSliderSubtractBtnDown() {
        autoFix = false;
        proxy.MaxSize = TRAIN_LIMIT;
        proxy.Slider = trainSlider;
        proxy.Play(-1);
    }

    public void OnSliderSubtractBtnUp() {
        autoFix = true;
        proxy.Stop();
    }

    /// <summary>
    /// Parses the typed text as an int. Non-numeric text gives 0, and a number too large for an int
    /// falls back to the affordable maximum. The result is clamped to 0..TRAIN_LIMIT and written
    /// back as text. Example: "300" with a limit of 200 becomes "200" and a slider value of 1.
    /// </summary>
    public void OnTroopCountInputChange() {
        long inputCount = 0;
        try {
            inputCount = Convert.ToInt32(trainNumInput.value);
        }
        catch (FormatException ex) {
            inputCount = 0;
        }
        catch (OverflowException ex) {
            inputCount = MAX_TRAIN_NUM_1;
        }
        finally {
            _troopCount = (long)Mathf.Clamp(inputCount, 0, TRAIN_LIMIT);
            trainNumInput.value = _troopCount.ToString();
            if (autoFix) {
                trainSlider.value = _troopCount / (float)TRAIN_LIMIT;
            }

            UpdateRightBottom();
        }
    }

    public void OnSliderPlusBtnClick() {
        _troopCount = Math.Min(TRAIN_LIMIT, _troopCount + 1);
        trainSlider.value = _troopCount / (float)TRAIN_LIMIT;
        UpdateRightBottom();
    }

    public void OnSliderPlusBtnDown() {
        autoFix = false;
        proxy.MaxSize = TRAIN_LIMIT;
        proxy.Slider = trainSlider;
        proxy.Play(1);
    }

    public void OnSliderPlusBtnUp() {
        autoFix = true;
        proxy.Stop();
    }

    /// <summary>
    /// Speeding up asks for no confirmation and calls ConFirmCallBack directly.
    /// </summary>
    public void OnTimerSpeedUpBtnPressed() {
        ConFirmCallBack();
    }

    /// <summary>
    /// Prices the unfinished job's remaining time with ItemBag. If gold is short it shows a toast
    /// and stops. Otherwise it sends speedUpByGold with the job ID and that cost, and on success
    /// collects the building and redraws. When the building has no unfinished job, nothing happens.
    /// </summary>
    private void ConFirmCallBack() {
        long jobId = CityManager.inst.GetBuildingFromID(buildingID).mTrainingJobID;
        JobHandle tempJob = JobManager.Instance.GetUnfinishedJob(jobId);
        if (tempJob != null) {
            Hashtable time = new Hashtable();
            time.Add("time", tempJob.LeftTime());
            int cost = ItemBag.CalculateCost(time);
            if (PlayerData.inst.hostPlayer.Currency < cost)//资源不足
            {
                string content = ScriptLocalization.Get("toast_gold_not_enough_train", true);
                UIManager.inst.toast.Show(content);
                return;
            }

            Hashtable postData = new Hashtable();
            postData.Add("job_id", jobId);
            postData.Add("gold", cost);
            RequestManager.inst.SendRequest("City:speedUpByGold", postData, (bool result, object orgData) => {
                if (result) {
                    BarracksManager.Instance.CollectBuilding(buildingID, () => { UpdateUI(); });
                }
            }, true);
        }
    }

    /// <summary>
    /// Popup texts say "building" for fortress and "training" otherwise. Only Yes acts, through
    /// OnCancelYesPressed.
    /// </summary>
    public void OnCancelTimerBtnPressed() {
        messageBox = PopupManager.Instance.Open<CancelTrainPopup>("CancelTrainConfirmPopup");
        string titleId = buildingInfo.Type == "fortress" ? "barracks_uppercase_cancel_building" : "barracks_uppercase_cancel_training";
        string descId = buildingInfo.Type == "fortress" ? "barracks_cancel_building_description" : "barracks_cancel_training_description";
        string warningId = buildingInfo.Type == "fortress" ? "barracks_cancel_building_warning" : "barracks_cancel_training_warning";
        messageBox.Initialize(titleId, descId,
            warningId, "id_uppercase_yes", "id_uppercase_no", OnCancelYesPressed, OnCancelNoPressed, buildingID);
    }

    /// <summary>
    /// Setting instantTrain makes the next InitMaxTrainNumAndTroopCount keep the chosen count
    /// instead of resetting it. instTrainCost was computed for that count by
    /// UpdateRightBottonUnlockedState.
    /// </summary>
    public void OnInstantTrainBtnPressed() {
        instantTrain = true;
        //本地已判断过
        if (PlayerData.inst.hostPlayer.Currency < instTrainCost) {
            OperationTrace.TraceClickGetMoreButton(this.name);
            Utils.ShowNotEnoughGoldTip();
            return;
        }

        AudioManager.Instance.PlaySound("sfx_troop_training_start", false);
        // Disabled until the following redraw re-evaluates it, so repeated taps do not send more
        // requests.
        instantBtn.isEnabled = false;

        MessageHub.inst.GetPortByAction("City:trainTroop").SendRequest(
            Utils.Hash(new object[] { "city_id", CityManager.inst.GetCityID(), "building_id", buildingID, "class", TSC.ID, "count", _troopCount, "instant", true }),
            (bool bSuccess, object data) => {
                if (bSuccess) {
                    BarracksManager.Instance.CollectBuilding(buildingID, () => { UpdateUI(); });
                }
            });


    }

    /// <summary>
    /// 兵种转换
    /// </summary>
    public void OnUpgradeTroopsBtnPressed() {
        //首先判断部队是否存在
        long troopsIdel = DB.DBManager.inst.DB_City.Get(PlayerData.inst.cityId).cityTroops.GetTroopsCount(TSC.ID);
        // Checks idle troops in cityTroops. Only with at least one idle troop is the conversion
        // dialog opened.
        if (troopsIdel == 0) {
            UIManager.inst.toast.Show(Utils.XLAT("toast_troops_level_up_nothing_in_castle"));
        }
        else {
            //打开兵种转换UI
            TroopsLevelUpDialog.Parameter param = new TroopsLevelUpDialog.Parameter();
            param.BuildingId = buildingID;
            param.buildingInfo = buildingInfo;
            param.UnitInfo = TSC;
            // Remembered so that InitUI reselects this unit when the dialog is shown again after
            // the conversion dialog. OnClose clears it.
            unitToBeUpgraded = TSC;

            UIManager.inst.OpenDlg("Barracks/TrainTroopConvertDlg", param, true, true, true);
        }
    }

    /// <summary>
    /// With anything missing, the purchase popup opens with SendTrainRequest as its callback, which
    /// receives the gold to spend. With nothing missing, the request goes out with gold 0.
    /// </summary>
    public void OnTrainBtnPressed() {
        instantTrain = false;
        AudioManager.Instance.PlaySound("sfx_troop_training_start", false);

        if (m_lackRes.Count > 0 || m_lackitem.Count > 0) {
            UIManager.inst.OpenPopup("BuildingResPopUp", new BuildingResPopUp.Parameter() {
                lackItem = m_lackitem,
                lackRes = m_lackRes,
                requireRes = itemHT,
                action = buildingType == "fortress" ? ScriptLocalization.Get("id_uppercase_build", true) : ScriptLocalization.Get("train_buy_confirm", true),
                gold = gold,
                buyResourCallBack = SendTrainRequest,
                title = ScriptLocalization.Get("train_notenoughresource_title", true),
                content = buildingType == "fortress" ? ScriptLocalization.Get("traps_notenoughresource_description", true) : ScriptLocalization.Get("train_notenoughresource_description", true)
            });
        }
        else {
            SendTrainRequest();
        }
    }

    /// <summary>
    /// The gold check runs before sending. The request is non-instant and carries the gold for the
    /// bought resources, and on success the dialog closes.
    /// </summary>
    void SendTrainRequest(long gold = 0) {
        if (PlayerData.inst.hostPlayer.Currency < gold) {
            OperationTrace.TraceClickGetMoreButton(this.name);
            Utils.ShowNotEnoughGoldTip();
            return;
        }
        //发送训练请求

        MessageHub.inst.GetPortByAction("City:trainTroop").SendRequest(
            Utils.Hash(new object[] { "city_id", CityManager.inst.GetCityID(), "building_id", buildingID, "class", TSC.ID, "count", _troopCount, "instant", false, "gold", gold }),
            (bool bSuccess, object data) => {
                if (bSuccess) {
                    UIManager.inst.CloseDlg();
                }
            }
        );

    }

    /// <summary>
    /// Cancels the building's current training job and closes the dialog on success.
    /// </summary>
    void OnCancelYesPressed() {
        long jobId = CityManager.inst.GetBuildingFromID(buildingID).mTrainingJobID;
        MessageHub.inst.GetPortByAction("City:cancelTrain").SendRequest(
            Utils.Hash(new object[] { "city_id", CityManager.inst.GetCityID(), "building_id", buildingID, "job_id", jobId }),
            (bool bSuccess, object data) => {
                if (bSuccess) {
                    UIManager.inst.CloseDlg();
                }
            }
        );
    }

    void OnCancelNoPressed() {

    }


    /// <summary>
    /// Returns true only when troop conversion is enabled, the building is not fortress, the unit
    /// is not its line's highest, the next level is unlocked, the building is neither training nor
    /// upgrading, and the city's total troops of this unit are above 0. Unlike
    /// OnUpgradeTroopsBtnPressed, which counts idle cityTroops, this check counts totalTroops.
    /// </summary>
    public bool ShouldShowUpgradeTroopsBtn() {
        //判断是否可以兵种转换

        //1.当前兵种不是最高等级兵种
        //但是这个判断得找到这个兵种线的最高等级兵种才能判断，不是整个兵种列表中的最高等级兵种
        bool hasUpgradeBtn = false;

        if (BarracksManager.Instance.IsUpgradeTroopOpen) {
            if (buildingType != "fortress")//基地一开始还没有？
            {
                Unit_StatisticsInfo MaxLevelUnit = BarracksManager.Instance.GetMaxLevelUnitCanTrain(buildingType);
                Unit_StatisticsInfo nextLevelUnit = BarracksManager.Instance.GetNextLevelUnitCanTrain(buildingType, TSC.internalId);

                //2.城内有此类部队数量大于0
                long troopsCount = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).totalTroops.GetTroopsCount(TSC.ID);

                //3.下个等级兵种已经解锁??? 
                bool nextLevelUnlocked = false;

                //4.当前兵种是否为此兵种类型下的最高兵种
                //现在条件是现用这两个兵种类型下的最高兵种，如果此等级兵种等于此兵种类型下的最高兵种，则不显示兵种转换按钮;如果不等于，则显示兵种转换按钮


                //这里缩小了遍历范围
                bool curLevelIsHighest = false;
                if (MaxLevelUnit != null && MaxLevelUnit.internalId == TSC.internalId) {
                    curLevelIsHighest = true;
                }

                if (nextLevelUnit != null) {
                    nextLevelUnlocked = BarracksManager.Instance.IsUnitUnlocked(nextLevelUnit.internalId);
                }

                //5.判断建筑是否正在训练/处于升级
                bool buildingIsTraining = false;
                Unit_StatisticsInfo trainingUnitTSC = BarracksManager.Instance.GetCurrentTrainningUnit(buildingID);
                if ((BarracksManager.Instance.IsUnitTraining(buildingID) && trainingUnitTSC != null)) {
                    buildingIsTraining = true;
                }
                //新添加建筑正在升级的判断
                bool buildingIsUpgrading = false;
                if (BarracksManager.Instance.IsBuildingUpgrading(buildingID)) {
                    buildingIsUpgrading = true;
                }

                //最终判断
                //当前，不是最高级兵种，并且现有此等级兵种 同时 下个等级兵种已经解锁 同时 建筑不处于训练中，同时,建筑不处于升级中 才显示 兵种转换按钮
                if (curLevelIsHighest || !nextLevelUnlocked || buildingIsTraining || buildingIsUpgrading || troopsCount == 0)//如果当前是最高等级兵种，或者下级兵种未解锁，或者建筑在训练中，或者建筑在升级中  则不显示
                {
                    hasUpgradeBtn = false;
                }
                else {
                    hasUpgradeBtn = true;
                }
            }
        }
        else {
            hasUpgradeBtn = false;
        }

        return hasUpgradeBtn;

    }

    #endregion

    #region 事件处理
    /// <summary>
    /// Paired with RemoveEvtListeners, which OnHide calls. The per-second timer event is not added
    /// here: UpdateRightBottom adds it, and it is removed there too.
    /// </summary>
    private void AddEvtListeners() {
        GameEngine.Instance.events.OnResourceCapacityChanged += OnResourceChanged;
        bottomScrollView.onDragStarted += onDragStarted;
        trainSlider.onDragFinished += OnSliderDragFinish;
        uiCenterOnChild.onFinished += Refresh;
        bottomScrollView.onMomentumMove += OnScrollMoving;

        //监听城市数据的变化
        DB.DBManager.inst.DB_City.onDataChanged += RefreshTroop;
        DB.DBManager.inst.DB_City.onDataRemoved += RefreshTroop;
        MessageHub.inst.GetPortByAction("job_complete").AddEvent(OnJobCompleted);
    }

    private void RemoveEvtListeners() {
        GameEngine.Instance.events.OnResourceCapacityChanged -= OnResourceChanged;
        bottomScrollView.onDragStarted -= onDragStarted;
        trainSlider.onDragFinished -= OnSliderDragFinish;
        uiCenterOnChild.onFinished -= Refresh;
        bottomScrollView.onMomentumMove -= OnScrollMoving;

        //监听城市数据的变化
        DBManager.inst.DB_City.onDataChanged -= RefreshTroop;
        DBManager.inst.DB_City.onDataRemoved -= RefreshTroop;

        // Releases the class icon that UpdateDisplayState builds with HandyBuild.
        BuilderFactory.Instance.Release(troopClassIcon);


        MessageHub.inst.GetPortByAction("job_complete").RemoveEvent(OnJobCompleted);
        Oscillator.Instance.secondEvent -= OnSecondHandler;
    }

    #endregion
    #region 初始化
    /// <summary>
    /// Resets the right-bottom panel to an empty unlocked state with both train buttons disabled,
    /// and sets button captions to build or train. It then picks the unit to show and builds the
    /// list. Centring and the full UpdateUI come later, from LateCenterOn.
    /// </summary>
    private void InitUI() {
        rightBottomUnlockedGameObject.SetActive(true);
        rightBottomBusyGameOject.SetActive(false);
        rightBottomLockedGameObject.SetActive(false);

        moreInfoBtn.isEnabled = true;
        trainNumLabel.text = string.Empty;
        costResources.UpdateCostResources(0, 0, 0, 0);
        goldCostLable.text = string.Empty;
        ownedNumberLabel.text = string.Empty;
        trapOwn.SetActive(false);
        barrackOwn.SetActive(false);
        instantBtn.isEnabled = false;
        trainBtn.isEnabled = false;

        if (buildingInfo.Type == "fortress") {
            trianLabel.text = Utils.XLAT("id_uppercase_build");
            instanceTrianLabel.text = Utils.XLAT("id_uppercase_instant_build");
        }
        else {
            trianLabel.text = Utils.XLAT("id_uppercase_train");
            instanceTrianLabel.text = Utils.XLAT("id_uppercase_instant_train");
        }



        long trianingJobId = CityManager.inst.GetBuildingFromID(buildingID).mTrainingJobID;
        // When the building is running a troop-upgrade job, that job's unit is shown instead of
        // the default.
        if (trianingJobId != 0) {
            JobHandle tempJob = JobManager.Instance.GetJob(trianingJobId);
            JobEvent jobEvt = tempJob.GetJobEvent();
            if (jobEvt == JobEvent.JOB_UPGRADE_TROOPS) {
                TSC = BarracksManager.Instance.GetCurrentTrainningUnit(buildingID);
                currentUnitID = TSC.ID;
            }
        }

        //兵种类型转换之后再进界面
        if (unitToBeUpgraded != null) {
            TSC = unitToBeUpgraded;
            currentUnitID = TSC.ID;
        }


        UpdateUnitRender();
        UpdateDisplayState();
        PositionScrollView();
    }


    /// <summary>
    /// Central redraw after any selection or data change. It closes an open cancel popup,
    /// recomputes limits and the default count, and refreshes every panel. The selected entry is
    /// highlighted last, after UpdateDisplayState.
    /// </summary>
    private void UpdateUI() {

        if (messageBox != null && messageBox.gameObject.activeSelf) {
            messageBox.Close();
        }

        // Resets the count to the affordable maximum on each call unless instant training was just
        // started.
        InitMaxTrainNumAndTroopCount();
        UpdateRightBottom();
        UpdateMoreInfo();
        UpdateTopResource();
        UpdateOwnedLabel();
        UpdateUpgradeTroopsBtn();
        UpdateImageTexture();
        UpdateDisplayState();

        if (currentRender != null) {
            currentRender.HighLight();
        }

        if (titleLabel != null) {
            titleLabel.text = Utils.XLAT(buildingInfo.Building_LOC_ID);
        }

    }
    #endregion



    #region 逻辑控制

    /// <summary>
    /// Portrait buildings (range, stables, barracks) get a texture that is greyed while the unit is
    /// locked. Other types rebuild the puppet render on every call, passing the locked state to it.
    /// </summary>
    private void UpdateImageTexture() {
        if (buildingType == "range" || buildingType == "stables" || buildingType == "barracks") {
            if (_lastUnitImage != TSC.Troop_IMAGE) {
                Utils.SetPortrait(unitImageTexture, TSC.Troop_IMAGE);
                _lastUnitImage = TSC.Troop_IMAGE;
            }

            if (!BarracksManager.Instance.IsUnitUnlocked(TSC.internalId)) {
                GreyUtility.Grey(unitImageTexture.gameObject);
            }
            else {
                GreyUtility.Normal(unitImageTexture.gameObject);
            }
        }
        else {
            puppet2DRender.Release();
            puppet2DRender.Build(TSC.Troop_IMAGE, TSC.Puppet2DAnimPath, !BarracksManager.Instance.IsUnitUnlocked(TSC.internalId));
        }
    }

    /// <summary>
    /// Centres on the selected unit 0.05 seconds later instead of immediately. OnHide cancels the
    /// pending call.
    /// </summary>
    private void PositionScrollView() {
        Invoke("LateCenterOn", 0.05f);
    }

    void LateCenterOn() {
        // The this == null check uses Unity's equality for destroyed objects, so a call that fires
        // after destruction does nothing.
        if (null == unitRenders || this == null) {
            return;
        }

        // Finds the entry for currentUnitID, centres it, makes it current and redraws. If no entry
        // matches, nothing changes.
        foreach (UnitRender render in unitRenders) {
            if (render.Unit.ID == currentUnitID) {
                uiCenterOnChild.CenterOn(render.transform);
                currentRender = render;
                UpdateUI();
                break;
            }
        }
    }

    /// <summary>
    /// Steps to the next entry, capped at the last unit. Example: with 5 units and entry 4 centred,
    /// the index stays at 4. An unlisted centred object gives IndexOf -1, so the index becomes 0.
    /// </summary>
    private void OnScrollViewLeftClick() {
        if (uiCenterOnChild.centeredObject != null) {
            UnitRender curRender = uiCenterOnChild.centeredObject.GetComponent<UnitRender>();
            int index = Mathf.Min(units.Count - 1, unitRenders.IndexOf(curRender) + 1);

            onDragStarted();
            TSC = unitRenders[index].Unit;
            currentUnitID = unitRenders[index].Unit.ID;
            currentRender = unitRenders[index];
            UpdateUI();
            uiCenterOnChild.CenterOn(unitRenders[index].transform);
        }
    }

    /// <summary>
    /// Steps to the previous entry, never below 0. An unlisted centred object gives -2, which is
    /// raised to 0.
    /// </summary>
    private void OnScrollViewRightClick() {
        if (uiCenterOnChild.centeredObject != null) {
            UnitRender curRender = uiCenterOnChild.centeredObject.GetComponent<UnitRender>();
            int index = Mathf.Max(0, unitRenders.IndexOf(curRender) - 1);

            onDragStarted();
            TSC = unitRenders[index].Unit;
            currentUnitID = unitRenders[index].Unit.ID;
            currentRender = unitRenders[index];
            UpdateUI();
            uiCenterOnChild.CenterOn(unitRenders[index].transform);
        }
    }
    /// <summary>
    /// Disables the info button and unhighlights all visible entries while the selection moves.
    /// Refresh re-enables the button and highlights again.
    /// </summary>
    void onDragStarted() {
        moreInfoBtn.isEnabled = false;
        foreach (UnitRender render in unitRenders) {
            if (render.gameObject.activeSelf) {
                render.UnHighLight();
            }
        }
    }
    void Refresh() {
        // Applies the centred unit only when it differs from the current one. It always re-enables
        // scrolling and the info button, which a click or drag disabled during centring.
        if (uiCenterOnChild.centeredObject != null && TSC.ID != currentUnitID) {
            UnitRender centerRender = uiCenterOnChild.centeredObject.GetComponent<UnitRender>();

            TSC = centerRender.Unit;
            currentUnitID = TSC.ID;
            bottomScrollView.enabled = true;
            currentRender = centerRender;
        }

        isScrollMoving = false;
        moreInfoBtn.isEnabled = true;
        bottomScrollView.enabled = true;
        if (currentRender != null) {
            currentRender.HighLight();
        }
    }

    /// <summary>
    /// Both overloads do the same refresh. The delegate type of each city event decides which one
    /// gets bound.
    /// </summary>
    void RefreshTroop(long cityID) {
        UpdateOwnedLabel();
        UpdateRightBottom();
        UpdateUpgradeTroopsBtn();
    }
    void RefreshTroop() {
        UpdateOwnedLabel();
        UpdateRightBottom();
        UpdateUpgradeTroopsBtn();
    }

    /// <summary>
    /// Fortress shows this trap type's count in the city, and the total of all traps against this
    /// unit's build capacity. At or above capacity, the full display locks the count controls.
    /// Other buildings show total troops of the unit and always clear the full display.
    /// </summary>
    private void UpdateOwnedLabel() {
        if (buildingType == "fortress") {
            trapOwn.SetActive(true);
            barrackOwn.SetActive(false);

            long troopCount = DB.DBManager.inst.DB_City.Get(PlayerData.inst.cityId).cityTroops.GetTroopsCount(TSC.ID);
            trapLabelOwn.text = Utils.XLAT("barracks_own") + ":" + Utils.FormatThousands(troopCount.ToString());
            int maxTrapCount = TSC.GetTapBuildCapacity();
            trapLabelMax.text = Utils.XLAT("id_total") + ":" + Utils.FormatThousands(BarracksManager.Instance.GetTotalTrapNum().ToString()) + "/" + Utils.FormatThousands(maxTrapCount.ToString());
            if (BarracksManager.Instance.GetTotalTrapNum() >= maxTrapCount) {
                SetFortressFullDisplay(true);
            }
            else {
                SetFortressFullDisplay(false);
            }
        }
        else {
            SetFortressFullDisplay(false);
            trapOwn.SetActive(false);
            barrackOwn.SetActive(true);

            long troopCount = DB.DBManager.inst.DB_City.Get(PlayerData.inst.cityId).totalTroops.GetTroopsCount(TSC.ID);
            ownedNumberLabel.text = Utils.XLAT("barracks_own") + ":" + Utils.FormatThousands(troopCount.ToString());
        }
    }


    /// <summary>
    /// Full state adds or reuses a ping-pong white-to-red tween on the max label, and disables the
    /// slider, the +/- buttons and the thumb collider. Leaving that state stops the tween and
    /// restores white.
    /// </summary>
    void SetFortressFullDisplay(bool enabled) {
        if (enabled) {
            TweenColor tc = trapLabelMax.gameObject.GetComponent<TweenColor>();
            if (null == tc) {
                tc = trapLabelMax.gameObject.AddComponent<TweenColor>();
            }

            tc.from = Color.white;
            tc.to = Color.red;
            tc.style = UITweener.Style.PingPong;
            tc.duration = 1.0f;
            tc.enabled = true;
        }
        else {
            TweenColor tc = trapLabelMax.gameObject.GetComponent<TweenColor>();

            if (null != tc) {
                tc.enabled = false;
            }

            trapLabelMax.color = Color.white;
        }

        trainSlider.enabled = !enabled;

        if (null != minusBtn) {
            minusBtn.enabled = !enabled;
            minusBtn.GetComponent<BoxCollider>().enabled = !enabled;
        }

        if (null != plusBtn) {
            plusBtn.enabled = !enabled;
            plusBtn.GetComponent<BoxCollider>().enabled = !enabled;
        }

        if (null != thumb) {
            thumb.GetComponent<BoxCollider>().enabled = !enabled;
        }
    }

    /// <summary>
    /// The button's visibility follows ShouldShowUpgradeTroopsBtn on every redraw.
    /// </summary>
    private void UpdateUpgradeTroopsBtn() {
        if (ShouldShowUpgradeTroopsBtn()) {
            upgradeTroopsBtn.gameObject.SetActive(true);
            upgradeTroopsBtnLabel.text = Utils.XLAT("barracks_upgrade_troop_level");
        }
        else {
            upgradeTroopsBtn.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Recomputes limits and sets the default count.
    /// </summary>
    void InitMaxTrainNumAndTroopCount() {
        UpdateMaxTrainNum();
        //重新进入时缓存或者没有可训练的兵则设为1
        if (!instantTrain) {
            _troopCount = MAX_TRAIN_NUM_1;
        }

        // MAX_TRAIN_NUM_1 is at least 1 even when TRAIN_LIMIT is 0, so fortress applies the limit
        // again. Example: no traps left to build gives a limit of 0, a maximum of 1, and a count
        // of 0.
        if (buildingType == "fortress") {
            _troopCount = Math.Min(_troopCount, TRAIN_LIMIT);
        }

        // The slider holds the fraction of TRAIN_LIMIT. Example: 50 of 200 gives 0.25. A limit of
        // 0 leaves the bar empty.
        trainSlider.value = TRAIN_LIMIT > 0 ? _troopCount / (float)TRAIN_LIMIT : 0;
    }

    private void UpdateTopResource() {
        topResources.UpdateOwnedResources();
    }

    private void UpdateMoreInfo() {
        if (barracksMoreInfoPopup != null && barracksMoreInfoPopup.gameObject.activeSelf) {
            barracksMoreInfoPopup.Close(null);
        }
    }




    /// <summary>
    /// The name comes from the key TSC.ID + "_name", in upper case. The description and the class
    /// icon come from the unit's config entries.
    /// </summary>
    private void UpdateDisplayState() {
        BarracksDisplayState displayState = BarracksManager.Instance.CurrentDisplayState;

        unitNameLabel.text = ScriptLocalization.Get(TSC.ID + "_name", true).ToUpper();
        unitDescriptionLabel.text = ScriptLocalization.Get(TSC.Troop_Class_DES_LOC, true);

        BuilderFactory.Instance.HandyBuild(troopClassIcon, TSC.Troop_Class_ICON_PATH, null, true, false);
    }

    /// <summary>
    /// Rebuilds the list. Old entries are destroyed, one entry per unit is made from renderTemplate
    /// under grid, and the selected unit's entry is highlighted. The grid is then repositioned, and
    /// the scroll position is reset at the end of the frame.
    /// </summary>
    void UpdateUnitRender() {
        foreach (UnitRender render in unitRenders) {
            render.Hide();
        }
        ClearUnitRender();
        for (int i = 0; i < units.Count; i++) {
            if (i < unitRenders.Count) {
                unitRenders[i].Show();
                unitRenders[i].UpdateUI(units[i], buildingID, OnUnitRenderClick, bottomScrollView);
            }
            else {
                GameObject go = NGUITools.AddChild(grid, renderTemplate);
                go.SetActive(true);
                UnitRender render = go.GetComponent<UnitRender>();
                render.UpdateUI(units[i], buildingID, OnUnitRenderClick, bottomScrollView);
                unitRenders.Add(render);
            }

            if (units[i].ID == TSC.ID) {
                unitRenders[i].HighLight();
            }
        }

        grid.GetComponent<UIGrid>().Reposition();
        Utils.ExecuteAtTheEndOfFrame(() => {
            bottomScrollView.ResetPosition();
        });
    }

    /// <summary>
    /// Deactivates each entry before destroying it, because Unity's Destroy only takes effect at
    /// the end of the frame.
    /// </summary>
    void ClearUnitRender() {
        if (unitRenders != null) {
            for (int i = 0; i < unitRenders.Count; i++) {
                NGUITools.SetActive(unitRenders[i].gameObject, false);
                GameObject.Destroy(unitRenders[i].gameObject);
            }
            unitRenders.Clear();
        }
    }

    /// <summary>
    /// Ignored while an earlier click is still centring. Scrolling is disabled until
    /// uiCenterOnChild finishes and Refresh turns it back on.
    /// </summary>
    void OnUnitRenderClick(UnitRender render) {
        if (!isScrollMoving) {
            onDragStarted();
            TSC = render.Unit;
            currentRender = render;
            UpdateUI();
            uiCenterOnChild.CenterOn(render.transform);
            isScrollMoving = true;
            bottomScrollView.enabled = false;
        }
    }

    /// <summary>
    /// The popup gets the unit, the building and a close callback. Fortress uses the trap popup and
    /// every other type uses the barracks popup.
    /// </summary>
    void OnMoreInfoBtnClick() {
        BarracksMoreInfoPopup.Parameter data = new BarracksMoreInfoPopup.Parameter();
        data.TSC = TSC;
        data.buildingID = buildingID;
        data.onClose = OnBarracksMoreInfoPopuoClose;
        if (buildingInfo.Type == "fortress") {
            UIManager.inst.OpenPopup("TrapMoreInfoPopup", data);
        }
        else {
            UIManager.inst.OpenPopup("BarracksMoreInfoPopup", data);
        }
    }

    /// <summary>
    /// Re-enables the count input and restores the list state through Refresh.
    /// </summary>
    void OnBarracksMoreInfoPopuoClose() {
        trainCountInput.enabled = true;
        Refresh();
    }

    //纯用户事件 通过后台消息驱动
    void OnResourceChanged(string resourceType, int delta) {
        topResources.UpdateOwnedResources();
        UpdateRightBottom();
    }

    /// <summary>
    /// For each resource with a positive one-unit cost, the amount owned divided by that cost caps
    /// the count. Example: wood 1000 at 40 gives 25, and food 600 at 30 gives 20, so the cap is 20;
    /// a train limit of 15 then lowers it to 15. With no positive costs the cap starts at
    /// int.MaxValue and only the limit applies. A result below 1 becomes 0 but is then raised to 1.
    /// </summary>
    void UpdateMaxTrainNum() {
        DB.CityData cityData = DB.DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        MAX_TRAIN_NUM_1 = int.MaxValue;
        long woodcount = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.WOOD);


        long silvercount = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.SILVER);


        long foodcount = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD);

        long orecount = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.ORE);

        float foodnum = TSC.BenefitCostFood(1) > 0 ? foodcount / TSC.BenefitCostFood(1) : 0;
        float silvernum = TSC.BenefitCostSilver(1) > 0 ? silvercount / TSC.BenefitCostSilver(1) : 0;
        float woodnum = TSC.BenefitCostWood(1) > 0 ? woodcount / TSC.BenefitCostWood(1) : 0;
        float orenum = TSC.BenefitCostOre(1) > 0 ? orecount / TSC.BenefitCostOre(1) : 0;

        if (TSC.BenefitCostFood(1) > 0 && (float)foodnum < MAX_TRAIN_NUM_1) {
            MAX_TRAIN_NUM_1 = Mathf.FloorToInt(foodnum);
        }

        if (TSC.BenefitCostWood(1) > 0 && (float)woodnum < MAX_TRAIN_NUM_1) {
            MAX_TRAIN_NUM_1 = Mathf.FloorToInt(woodnum);
        }

        if (TSC.BenefitCostSilver(1) > 0 && (float)silvernum < MAX_TRAIN_NUM_1) {
            MAX_TRAIN_NUM_1 = Mathf.FloorToInt(silvernum);
        }

        if (TSC.BenefitCostOre(1) > 0 && (float)orenum < MAX_TRAIN_NUM_1) {
            MAX_TRAIN_NUM_1 = Mathf.FloorToInt(orenum);
        }

        if (MAX_TRAIN_NUM_1 < 1) {
            MAX_TRAIN_NUM_1 = 0;
        }

        TRAIN_LIMIT = TSC.GetTrainLimit();
        if (MAX_TRAIN_NUM_1 > TRAIN_LIMIT) {
            MAX_TRAIN_NUM_1 = TRAIN_LIMIT;
        }

        MAX_TRAIN_NUM_1 = Math.Max(MAX_TRAIN_NUM_1, 1);
        trainSlider.enabled = true;
        trainSlider.GetComponent<Collider>().enabled = true;
        // When fortress has no capacity left, the slider shows empty and cannot be dragged.
        if (buildingType == "fortress" && TRAIN_LIMIT <= 0)//如果当前已经建完同类别陷阱只能显示空条
        {
            trainSlider.value = 0;
            trainSlider.GetComponent<Collider>().enabled = false;
        }
    }

    /// <summary>
    /// Chooses one of four states, in priority order: a training job on the building, an upgrading
    /// building, an unlocked unit, or a locked unit. Only the unlocked state recomputes limits and
    /// costs.
    /// </summary>
    void UpdateRightBottom() {
        Unit_StatisticsInfo tempParentTSC = BarracksManager.Instance.GetCurrentTrainningUnit(buildingID);

        //最开始显示正在训练
        if ((BarracksManager.Instance.IsUnitTraining(buildingID) && tempParentTSC != null)) {
            rightBottomUnlockedGameObject.SetActive(false);
            rightBottomUnlockedGameObject.SetActive(false);

            unitTrainningSprite.gameObject.SetActive(false);
            trapTrainningSprite.gameObject.SetActive(false);
            // Walls show the trap sprite while busy, and every other type shows the unit sprite.
            if (buildingType == "walls") {
                trapTrainningSprite.gameObject.SetActive(true);
            }
            else {
                unitTrainningSprite.gameObject.SetActive(true);
            }

            rightBottomBusyGameOject.SetActive(true);

            // The troop name is wrapped in an NGUI colour tag so it shows in orange inside the
            // sentence.
            string troopName = string.Format("[{0}]", "ffaa00") + ScriptLocalization.Get(tempParentTSC.Troop_Name_LOC_ID, true) + "[-]";
            Dictionary<string, string> param = new Dictionary<string, string>() {
				{"troop_name", troopName}
			};
            long jobId = CityManager.inst.GetBuildingFromID(buildingID).mTrainingJobID;
            JobHandle tempJob = JobManager.Instance.GetJob(jobId);

            JobEvent jobEvt = tempJob.GetJobEvent();
            if (jobEvt == JobEvent.JOB_UPGRADE_TROOPS) {
                busyDescriptionLabel.text = ScriptLocalization.GetWithPara("barracks_upgrading_troops", param, true);
            }
            else {
                busyDescriptionLabel.text = ScriptLocalization.GetWithPara("barracks_on_training_troops", param, true);
            }

            double leftSecs = tempJob == null ? 0 : tempJob.LeftTime();
            double duration = tempJob == null ? 0 : tempJob.Duration();
            double freeTimeSecs = 0;
            timerHUDUIItem.mJobID = jobId;
            timerHUDUIItem.mFreeTimeSecs = freeTimeSecs;
            if (buildingInfo.Type == "fortress") {
                timerHUDUIItem.SetDetails("time_bar_building", string.Empty, TimerType.TIMER_TRAP_BUILD, leftSecs, duration);
            }
            else {
                // A troop-upgrade job gets the upgrade timer text and type, and its close button
                // is hidden.
                string timetype = (jobEvt == JobEvent.JOB_UPGRADE_TROOPS) ? "id_upgrading" : "time_bar_training";
                TimerType type = (jobEvt == JobEvent.JOB_UPGRADE_TROOPS) ? TimerType.TIMER_TRAP_UPGRADE_TROOPS : TimerType.TIMER_TRAP_TIMER_TRIANLING;
                closeBtn.gameObject.SetActive(!(jobEvt == JobEvent.JOB_UPGRADE_TROOPS));
                timerHUDUIItem.SetDetails(timetype, string.Empty, type, leftSecs, duration);
            }

            timerHUDUIItem.gameObject.SetActive(true);
            // Removes the handler before adding it, so repeated redraws leave a single
            // subscription. The immediate call fills the gold label without waiting a second.
            Oscillator.Instance.secondEvent -= OnSecondHandler;
            Oscillator.Instance.secondEvent += OnSecondHandler;
            OnSecondHandler(0);
        }
        else if (BarracksManager.Instance.IsBuildingUpgrading(buildingID)) {
            rightBottomUnlockedGameObject.SetActive(false);
            rightBottomUnlockedGameObject.SetActive(false);
            rightBottomBusyGameOject.SetActive(true);
            timerHUDUIItem.gameObject.SetActive(false);
            CityManager.BuildingItem item = CityManager.inst.GetBuildingFromID(buildingID);
            BuildingInfo ResbuildingInfo = ConfigManager.inst.DB_Building.GetData(item.mType, item.mLevel);
            string buildName = string.Format("[{0}]", "ffaa00") + ScriptLocalization.Get(ResbuildingInfo.Building_LOC_ID, true) + "[-] ";
            Dictionary<string, string> param = new Dictionary<string, string>() {
				{"building_name", buildName}
			};
            busyDescriptionLabel.text = ScriptLocalization.GetWithPara("barracks_on_building", param, true);
        }
        else if (BarracksManager.Instance.IsUnitUnlocked(TSC.internalId)) {
            rightBottomBusyGameOject.SetActive(false);
            rightBottomLockedGameObject.SetActive(false);
            rightBottomUnlockedGameObject.SetActive(true);

            UpdateMaxTrainNum();
            UpdateRightBottonUnlockedState();
        }
        else {
            rightBottomBusyGameOject.SetActive(false);
            rightBottomUnlockedGameObject.SetActive(false);
            rightBottomLockedGameObject.SetActive(true);
            UpdateRightBottonLockedState();
        }
    }
    #region GOLD TOP LACKRES&ITEMS
    /// <summary>
    /// Each second it advances the timer and prices the remaining job time in gold, with negative
    /// costs raised to 0. The label turns red when the player's currency is below that price.
    /// </summary>
    void OnSecondHandler(int timeStamp) {
        timerHUDUIItem.OnUpdate(timeStamp);
        long jobId = CityManager.inst.GetBuildingFromID(buildingID).mTrainingJobID;
        JobHandle tempJob = JobManager.Instance.GetJob(jobId);
        long secs = tempJob == null ? 0 : tempJob.LeftTime();
        long cost = ItemBag.CalculateCost(secs);
        if (cost < 0) {
            cost = 0;
        }


        goldLabel.text = Utils.FormatThousands(cost.ToString());
        if (GameEngine.Instance.PlayerData.hostPlayer.Currency >= cost) {
            goldLabel.color = normalColor;
        }
        else {
            goldLabel.color = Color.red;
        }
    }

    /// <summary>
    /// Shows the resource costs and time for _troopCount units. Time is count times the unit's
    /// training time, then adjusted by benefits. Example: 10 units at 30 seconds gives 300 before
    /// benefits. The same cost table yields the lacking resources and items.
    /// </summary>
    private void UpdateRightBottonUnlockedState() {
        costResources.UpdateCostResources(
            TSC.BenefitCostWood(_troopCount), TSC.BenefitCostSilver(_troopCount), TSC.BenefitCostFood(_troopCount), TSC.BenefitCostOre(_troopCount), true);
        float time = _troopCount * TSC.Training_Time;
        if (time < 0) {
            time = 0;
        }
        time = ConfigManager.inst.DB_BenefitCalc.GetFinalData(time, TSC.TRAIN_TIME_CAL_KEY);
        trainTimeLabel.text = Utils.ConvertSecsToString((int)time);
        trainNumLabel.text = _troopCount.ToString();
        trainNumInput.value = _troopCount.ToString();

        m_lackRes.Clear();
        m_lackitem.Clear();
        itemHT.Clear();
        itemHT.Add("time", (int)time);
        Hashtable res = new Hashtable();
        res.Add(ItemBag.ItemType.food, (long)TSC.BenefitCostFood(_troopCount));
        res.Add(ItemBag.ItemType.wood, (long)TSC.BenefitCostWood(_troopCount));
        res.Add(ItemBag.ItemType.silver, (long)TSC.BenefitCostSilver(_troopCount));
        res.Add(ItemBag.ItemType.ore, (long)TSC.BenefitCostOre(_troopCount));
        itemHT.Add("resources", res);
        m_lackRes = ItemBag.CalculateLackResources(itemHT);
        m_lackitem = ItemBag.CalculateLackItems(itemHT);
        // Instant cost is priced while "time" is still in the table, so it covers both resources
        // and time.
        instTrainCost = ItemBag.CalculateCost(itemHT);

        itemHT.Remove("time");
        // With "time" removed, gold covers only buying the missing resources. It is the amount the
        // purchase popup passes to SendTrainRequest.
        gold = ItemBag.CalculateCost(itemHT);
        goldCostLable.text = Utils.FormatThousands(instTrainCost.ToString());
        if (GameEngine.Instance.PlayerData.hostPlayer.Currency >= instTrainCost) {
            goldCostLable.color = normalColor;
        }
        else {
            goldCostLable.color = Color.red;
        }

        UpdateBtnState();
    }

    /// <summary>
    /// Only building and research locks fill the description. Any other blocked type leaves the
    /// locked panel's text unchanged.
    /// </summary>
    private void UpdateRightBottonLockedState() {
        switch (BarracksManager.Instance.GetBlockedType(TSC.internalId)) {
            case BarracksManager.BlockedType.BUILDING:
                UpdateBuildingLockState();
                break;
            case BarracksManager.BlockedType.RESEARCH:
                UpdateResearchLockState();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Names the required building and level in the description. Go closes the dialog and sends an
    /// LPFocusBuilding link, serialised to JSON. The link targets this dialog's building type, not
    /// the required building.
    /// </summary>
    private void UpdateBuildingLockState() {
        string troopName = "\"" + ScriptLocalization.Get(TSC.Troop_Name_LOC_ID, true) + "\"";

        BuildingInfo bi = BarracksManager.Instance.GetRequireBuildingInfo(TSC);
        string requireBuildingName = "\"" + ScriptLocalization.Get(bi.Building_LOC_ID, true) + "\"";
        string requireBuildingLevel = bi.Building_Lvl.ToString();
        Dictionary<string, string> param = new Dictionary<string, string> {
			{"troop_name", troopName},
			{"building_name", requireBuildingName},
			{"NO.", requireBuildingLevel}
		};
        lockedDescriptionLabel.text = ScriptLocalization.GetWithPara("barracks_unlock_troops_description", param, true);
        gotoUpgradeLabel.text = ScriptLocalization.Get("barracks_uppercase_gotoupgrade", true);
        gotoBtn.onClick.Clear();
        gotoBtn.onClick.Add(new EventDelegate(() => {
            UIManager.inst.cityCamera.UseBoundary = true;
            UIManager.inst.CloseDlg();

            LPFocusBuilding focus = new LPFocusBuilding();
            focus.buildingType = buildingInfo.Type;
            string focusStr = JsonWriter.Serialize(focus);
            LinkerPara para = new LinkerPara();
            para.classname = "LPFocusBuilding";
            para.content = focusStr;
            string paraStr = JsonWriter.Serialize(para);
            LinkerHub.Instance.Distribute(paraStr);
        }));

    }

    /// <summary>
    /// Requirement_ID_2 is parsed into a tech ID, whose name fills the message. Go focuses the city
    /// camera on the university.
    /// </summary>
    private void UpdateResearchLockState() {
        string traintName = "\"" + ScriptLocalization.Get(TSC.Troop_Name_LOC_ID, true) + "\"";
        long outval = 0;
        DatabaseTools.UpdateData(TSC.Requirement_ID_2, ref outval);
        TechLevel baseTechLevel = ResearchManager.inst.GetTechLevel(outval);
        string researchName = baseTechLevel.Name;
        Dictionary<string, string> param = new Dictionary<string, string> {
			{"troop_name", traintName},
			{"research name", researchName}
		};
        lockedDescriptionLabel.text = ScriptLocalization.GetWithPara("walls_unlock_traps_description", param, true);
        gotoUpgradeLabel.text = ScriptLocalization.Get("walls_uppercase_gotoresearch", true);
        gotoBtn.onClick.Clear();
        gotoBtn.onClick.Add(new EventDelegate(() => {
            UIManager.inst.cityCamera.UseBoundary = true;
            UIManager.inst.CloseDlg();

            LPFocusBuilding focus = new LPFocusBuilding();
            focus.buildingType = "university";
            string focusStr = JsonWriter.Serialize(focus);
            LinkerPara para = new LinkerPara();
            para.classname = "LPFocusBuilding";
            para.content = focusStr;
            string paraStr = JsonWriter.Serialize(para);
            LinkerHub.Instance.Distribute(paraStr);
        }));
    }


    /// <summary>
    /// Rounds limit times the slider value to get the count. Example: limit 200 and value 0.333
    /// gives 66.6, which rounds to 67. The panel redraws only when the count actually changes.
    /// </summary>
    void OnSliderDragFinish() {
        if (Mathf.RoundToInt(TRAIN_LIMIT * trainSlider.value) != _troopCount) {
            _troopCount = Mathf.RoundToInt(TRAIN_LIMIT * trainSlider.value);
            UpdateRightBottom();
        }
    }

    /// <summary>
    /// Same conversion as at drag end, clamped to 0..TRAIN_LIMIT so slider noise cannot leave that
    /// range.
    /// </summary>
    public void OnSliderValueChanged() {
        if (Mathf.RoundToInt(TRAIN_LIMIT * trainSlider.value) != _troopCount) {
            int sliderCount = Mathf.RoundToInt(TRAIN_LIMIT * trainSlider.value);
            _troopCount = (long)Mathf.Clamp(sliderCount, 0, TRAIN_LIMIT);
            UpdateRightBottom();
        }
    }

    /// <summary>
    /// Both buttons are enabled only for a count above 0. For fortress, the instant button also
    /// needs the count to be within TRAIN_LIMIT.
    /// </summary>
    private void UpdateBtnState() {
        if (_troopCount == 0) {
            trainBtn.isEnabled = false;
        }
        else {
            trainBtn.isEnabled = true;
        }
        if (_troopCount == 0) {
            instantBtn.isEnabled = false;
        }
        else {
            instantBtn.isEnabled = true;
        }

        if (buildingType == "fortress") {
            if (_troopCount > TRAIN_LIMIT || _troopCount == 0) {
                instantBtn.isEnabled = false;
            }
            else {
                instantBtn.isEnabled = true;
            }
        }
    }


    #endregion

    #region Normal



    /// <summary>
    /// Acts only on messages whose building_id text equals this dialog's building. A cancelled
    /// build refreshes the list state, and a finished training plays a sound and closes the dialog.
    /// </summary>
    private void OnJobCompleted(object result) {

        Hashtable data = result as Hashtable;
        int eventType = 0;
        if (data != null && data.ContainsKey("event_type") && int.TryParse(data["event_type"].ToString(), out eventType) &&
            data.ContainsKey("building_id") && data["building_id"].ToString() == buildingID.ToString()) {
            if (eventType == (int)JobEvent.JOB_CITY_BUILD_CANCELED) {
                Refresh();
            }
            else if (eventType == (int)JobEvent.JOB_CITY_TROOP_TRAIN_COMPLETED || eventType == (int)JobEvent.JOB_CITY_TROOP_TRAIN_COMPLETED_ONTIME) {
                AudioManager.Instance.PlaySound("sfx_troop_training_complete", false);
                UIManager.inst.CloseDlg();
            }
        }
    }
    #endregion


    /// <summary>
    /// Gold label in the busy panel, updated once per second by OnSecondHandler.
    /// </summary>
    public UILabel goldLabel;
    /// <summary>
    /// Colour for gold amounts the player can afford. Red is used otherwise.
    /// </summary>
    public Color normalColor;
    /// <summary>
    /// Gold needed to buy only the missing resources. The purchase popup receives it.
    /// </summary>
    int gold = 0;
    /// <summary>
    /// Gold for instant training, covering both resources and time. It is checked in
    /// OnInstantTrainBtnPressed.
    /// </summary>
    int instTrainCost = 0;
    /// <summary>
    /// True after the instant button is pressed, so a redraw keeps the count the player chose.
    /// </summary>
    bool instantTrain;
    /// <summary>
    /// Survives hide and show so InitUI can reselect the converted unit. It is cleared only in
    /// OnClose.
    /// </summary>
    Unit_StatisticsInfo unitToBeUpgraded;
    #endregion

    /// <summary>
    /// Clears the pending conversion unit and releases the puppet render and the class icon built
    /// for this dialog.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam) {
        base.OnClose(orgParam);

        unitToBeUpgraded = null;

        puppet2DRender.Release();
        BuilderFactory.Instance.Release(troopClassIcon);

    }

    #region 数据处理
    /// <summary>
    /// Pass either UnitID, which picks the highest-level building of that unit's type, or
    /// BuildingID with BuildingType. UnitID defaults to empty, which selects the building path.
    /// </summary>
    public class Parameter : DialogParameter {
        private long buildingID;
        private string buildingType;
        private string unitID = string.Empty;

        public Parameter() {
        }

        public string UnitID {
            get { return unitID; }
            set { unitID = value; }
        }

        public long BuildingID {
            get { return buildingID; }
            set { buildingID = value; }
        }
        public string BuildingType {
            get { return this.buildingType; }
            set { this.buildingType = value; }
        }
    }

    #endregion
}
