/*
 * Runs the troop-allocation screen shown before a march is sent. It copies the open parameters
 * into a Data state object and builds one slider for each non-trap troop type the player's city
 * holds. It keeps the selected troops within a cap that comes from march-capacity benefits, the
 * dragon choice and any limit set by the target. On open it checks march slots and shows the
 * rally, reinforce or add-troop popup that fits the march type; their callbacks feed back a rally
 * duration, a super-rally flag or a desired troop count, and these reshape the cap. Slider edits,
 * dragon toggles, stored march setups and the quick-fill buttons all rewrite slider counts and
 * then redraw the totals through FreshTroopData. The march button runs kingdom and shield checks,
 * then sends the selected troop table through the march-system call that matches the march type.
 */
using UnityEngine;
using UI;
using System.Collections;
using System.Collections.Generic;
using System;
using DB;
using I2.Loc;
using System.Runtime.CompilerServices;

/// <summary>
/// The dialog owns two things: the _data state and the slider objects in panel.list. Every refresh
/// path reads the current counts back from the sliders themselves, so the sliders are the source of
/// truth for what will be sent.
/// </summary>
public class MarchAllocDlg : UI.Dialog {
    /// <summary>
    /// Holds the per-open state: the target, the march type, the caps, and counts that must survive
    /// a rebuild of the slider list.
    /// </summary>
    protected class Data {
        public class TroopData {
            public string troopId;
            public long troopCount;
        }
        /// <summary>
        /// Starts true, and OnOpen sets it to false at its end. The next FreshPanel therefore
        /// rebuilds the sliders once and calls PreCheck, which sets it back to true, so later
        /// refreshes reuse the same sliders.
        /// </summary>
        public bool isInited = true;
        public bool isRally;
        public bool isAcMarch;
        public int rallyTimerIndex;
        public long maxTroopCount;
        public long targetUid;
        public long targetCityId;
        public Coordinate targetLocation;
        public long tileOwnerId;
        public long rallyId;
        public long bossIndex;
        public int energyCost;

        /// <summary>
        /// Both values start at -1, but OnOpen always overwrites them with either the requested
        /// count or int.MaxValue. CalcTroopLimitCount treats a negative or oversized request as
        /// "use the full capacity".
        /// </summary>
        public long orgDesTroopCount = -1;
        public long desTroopCount = -1;

        public MarchType marchType;
        /// <summary>
        /// This is the load the player wants to fill, in load units. For a gather march it is tile
        /// value times resourceSize. For every other march it is int.MaxValue, so the load test in
        /// OnDefaultSuggestSelect never limits the selection.
        /// </summary>
        public long orgDesLoadCount;

        public TileType tileType;

        public bool isDragonIn = false;

        /// <summary>
        /// Maps each troop id to the count last chosen for it. InitTroopList copies slider counts
        /// in here before it destroys the sliders, and FreshTroopList copies them back, so a
        /// rebuild keeps the player's choices.
        /// </summary>
        public Dictionary<string, TroopData> troops = new Dictionary<string, TroopData>();


        /// <summary>
        /// Gives the number of load units that one unit of the tile's resource takes up; troop load
        /// is divided by this to show a resource amount. It switches on tileType, so tileType must
        /// be set before this is read. If the config entry is missing, the fallbacks are 1 for
        /// food, wood and the pit mine, 5 for ore and 20 for silver. A super mine is resolved
        /// through its building config's resource type, and an unknown type gives 1.
        /// </summary>
        public int resourceSize{
            get{
                switch (tileType) {
                    case TileType.Resource1:
                        GameConfigInfo foodData = ConfigManager.inst.DB_GameConfig.GetData("food_load");
                        if (foodData != null) {
                            return foodData.ValueInt;
                        }
                        return 1;
                    case TileType.Resource2:
                        GameConfigInfo woodData = ConfigManager.inst.DB_GameConfig.GetData("wood_load");
                        if (woodData != null) {
                            return woodData.ValueInt;
                        }
                        return 1;
                    case TileType.Resource3:
                        GameConfigInfo oreData = ConfigManager.inst.DB_GameConfig.GetData("ore_load");
                        if (oreData != null) {
                            return oreData.ValueInt;
                        }
                        return 5;
                    case TileType.Resource4:
                        GameConfigInfo silverData = ConfigManager.inst.DB_GameConfig.GetData("silver_load");
                        if (silverData != null) {
                            return silverData.ValueInt;
                        }
                        return 20;
                    case TileType.PitMine:
                        GameConfigInfo mineData = ConfigManager.inst.DB_GameConfig.GetData("abyss_load");
                        if(mineData != null){
                            return mineData.ValueInt;
                        }
                        return 1;
                    case TileType.AllianceSuperMine:
                        AllianceSuperMineData allianceMine = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(targetLocation);
                        if (allianceMine == null)
                        {
                            return 1;
                        }
                        AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(allianceMine.ConfigId);
                        if (staticInfo != null)
                        {
                            switch (staticInfo.ResourceType)
                            {
                                case "food":
                                    return ConfigManager.inst.DB_GameConfig.GetData("food_load").ValueInt;
                                case "wood":
                                    return ConfigManager.inst.DB_GameConfig.GetData("wood_load").ValueInt;
                                case "ore":
                                    return ConfigManager.inst.DB_GameConfig.GetData("ore_load").ValueInt;
                                case "silver":
                                    return ConfigManager.inst.DB_GameConfig.GetData("silver_load").ValueInt;
                            }
                        }
                        return 1;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Maps the march type to the key used both for the dragon benefit table and for the dragon
        /// slider display. Any type not listed, such as the two portal reinforce values, falls to
        /// "attack". For example, wonderReinforce gives "defend" and worldBossAttack gives
        /// "attack_monster".
        /// </summary>
        public string dragonType{
            get{
                switch (marchType)
                {
                    case MarchType.gather:
                        return "gather";
                    case MarchType.startRally:
                    case MarchType.joinRally:
                    case MarchType.cityAttack:
                    case MarchType.encampAttack:
                    case MarchType.gatherAttack:
                    case MarchType.fortressAttack:
                    case MarchType.wonderAttack:
                    case MarchType.wonderOccupy:
                    case MarchType.templeAttack:
                    case MarchType.encamp:
					case MarchType.miniWonderAttack:
					case MarchType.dig:
					case MarchType.digAttack:
					case MarchType.merlinTrialsAttack:
                        return "attack";
                    case MarchType.startGveRally:
                    case MarchType.joinGveRally:
                    case MarchType.startRabRally:
                    case MarchType.joinRabRally:
                    case MarchType.monsterAttack:
                    case MarchType.worldBossAttack:
                        return "attack_monster";
                    case MarchType.reinforce:
                    case MarchType.fortressReinforce:
                    case MarchType.wonderReinforce:
                    case MarchType.templeReinforce:
                    case MarchType.allianceCityBuild:
                    case MarchType.wonderAddTroop:
                    case MarchType.wonderTowerAddTroop:
                    case MarchType.allianceFortressAddTroop:
                    case MarchType.allianceTempleAddTroop:
                    case MarchType.allianceWareHouseAddTroop:
                    case MarchType.allianceSuperMineAddTroop:
                    case MarchType.alliancePortalAddTroop:
                    case MarchType.allianceHospitalAddTroop:
                    case MarchType.allianceValhallaAddTroop:
                        return "defend";
                    default:
                        return "attack";
                }
            }
        }

        /// <summary>
        /// Chooses the icon next to the load figure, using the same tile and super-mine resolution
        /// as resourceSize. Non-resource targets show the trading icon.
        /// </summary>
        public string marchLoadSpriteName{
            get{
                switch (tileType) {
                    case TileType.Resource1:
                        return "food_icon";
                    case TileType.Resource2:
                        return "wood_icon";
                    case TileType.Resource3:
                        return "ore_icon";
                    case TileType.Resource4:
                        return "silver_icon";
                    case TileType.PitMine:
                        return "dragon_fossil_icon";
                    case TileType.AllianceSuperMine:
                        AllianceSuperMineData allianceMine = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(targetLocation);
                        if (allianceMine == null)
                        {
                            return "trading_icon";
                        }
                        AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(allianceMine.ConfigId);
                        if (staticInfo != null)
                        {
                            switch (staticInfo.ResourceType)
                            {
                                case "food":
                                    return "food_icon";
                                case "wood":
                                    return "wood_icon";
                                case "ore":
                                    return "ore_icon";
                                case "silver":
                                    return "silver_icon";
                            }
                        }
                        return "trading_icon";
                    default:
                        return "trading_icon";
                }
            }
        }

        /// <summary>
        /// Turns dragonType into the benefit-calculation option. It is passed to the capacity, load
        /// and speed formulas only while the dragon is selected.
        /// </summary>
        public ConfigBenefitCalc.CalcOption calcType {
            get {
                switch (dragonType) {
                    case "gather":
                        return ConfigBenefitCalc.CalcOption.dragonGather;
                    case "attack":
                        return ConfigBenefitCalc.CalcOption.dragonAttack;
                    case "defend":
                        return ConfigBenefitCalc.CalcOption.dragonDefense;
					case "attack_monster":
						return ConfigBenefitCalc.CalcOption.dragonAttackMonster;
                    default:
                        return ConfigBenefitCalc.CalcOption.none;
                }
            }
        }

        /// <summary>
        /// Returns the player's dragon benefit table for the current dragonType, keyed by property
        /// internal id. If any link in the chain is null or the key is absent, it returns a fresh
        /// empty dictionary, so callers can use ContainsKey without their own null checks.
        /// </summary>
        public Dictionary<long, float> benefits{
            get{
                if(PlayerData.inst.dragonData != null
                    && PlayerData.inst.dragonData.benefits != null && PlayerData.inst.dragonData.benefits.datas != null
                    && PlayerData.inst.dragonData.benefits.datas.ContainsKey(dragonType)){
                    return PlayerData.inst.dragonData.benefits.datas[dragonType];
                }
                else{
                    return new Dictionary<long, float>();
                }
            }
        }
    }
    /// <summary>
    /// Holds the values the caller passes when it opens the dialog. OnOpen copies them into _data
    /// and does not keep the object.
    /// </summary>
    public class Parameter : UI.Dialog.DialogParameter {
        public Coordinate location;
        public MarchType marchType;
        public bool isAcMarch;
        public bool isRally;
        public long rallyId;
        public long targetUid;
        public long targetCityId;
        public long bossIndex;
        public int energyCost;

        /// <summary>
        /// A value of -1, or any negative value, means no requested count, and OnOpen then uses
        /// int.MaxValue in its place. A value of 0 or more becomes the original desired troop
        /// count.
        /// </summary>
        public long desTroopCount = -1;
        public int desLoadCount = -1;
    }
    /// <summary>
    /// These references are wired in the inspector, and Reset can rebind part of them through fixed
    /// hierarchy paths.
    /// </summary>
    [System.Serializable]
    protected class Panel {
        public UILabel troopCount;
        public UILabel troopLoad;
        public UILabel troopPower;
        public UISprite troopLoadIcon;
        public GameObject[] slots;
        public UIButton[] slotBts;
        public UILabel marchTime;
        public UILabel marchTime2;
        public UIButton BT_boost;
        public UIButton BT_quickQueue;
        public UIButton BT_march;
        public UIButton BT_march2;

        public DragonSlider dragonSlider;
        public TroopSlider orgTroopSlider;

        /// <summary>
        /// Holds one slider per listed troop type, in the order InitTroopList sorts them.
        /// FreshTroopList matches sliders to troop types by index, so the two must sort the same
        /// way.
        /// </summary>
        public List<TroopSlider> list = new List<TroopSlider>();
        public Transform listParent;

        public GameObject GO_superRally;
        public UILabel superRallyPrice;
        public UIButton superRally;
        public UISprite superRallySelected;

        public Transform NoTroosText;
        public UIButtonBar marchBar;
		public GameObject emptyMarchData;

        public RallyAllocTimePopup POPUP_SuperRallyTimerSet;
        public RallyAllocTimePopupWithoutSuperRally POPUP_RallyTimerSet;
        public ReinforceAllocPopup POPUP_ReinforceCheck;
        public AddTroopPopup POPUP_AddTroop;

        public GameObject normal;
        public GameObject hasSlot;

        /// <summary>
        /// Scans the list in order and returns the first slider whose troop id matches, or null if
        /// none does.
        /// </summary>
        public TroopSlider GetTroopSliderById(string troopId){
            for (int i = 0; i < list.Count; i++) {
                if (list[i].troopInfo.ID == troopId) {
                    return list[i];
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Set in OnOpen for the nine add-troop march types. When true, CalcTroopLimitCount caps the
    /// selection with maxAddingTroopCount.
    /// </summary>
    private bool isAddingTroopMarch = false;
    /// <summary>
    /// Stays 0 until PostPopup runs from the capacity-load callback. Until then an add-troop march
    /// is capped at Min(0, capacity), which is 0.
    /// </summary>
    private long maxAddingTroopCount = 0;
    /// <summary>
    /// Set in PrePopup to the free troop space of the player's wonder or wonder tower target,
    /// clamped to zero or more. Only the wonderReinforce march type reads it.
    /// </summary>
    private long maxWonderReinforceCount = 0;
    /// <summary>
    /// Created in OnOpen for add-troop marches and filled by
    /// AllianceBuildUtils.LoadAddTroopCapacity and then PostPopup. It is the input for
    /// CalMaxAddTroopCount.
    /// </summary>
    private AddTroopPopup.Parameter addTroopParam = null;

    /// <summary>
    /// The march type decides the dragon benefit key, the default selection, the popups shown on
    /// open, whether capacity is capped by a requested count, and which march-system call sends the
    /// troops.
    /// </summary>
    public enum MarchType{
        startRally,//发起集结
        joinRally,//加入集结
        startGveRally,//发起GVE集结
        joinGveRally,//加入GVE集结
        startRabRally,//发起RAB集结
        joinRabRally,//加入RAB集结
        reinforce,//增援
        cityAttack,//攻击城市
        encampAttack,//攻击营地
        gatherAttack,//攻击资源城
        fortressReinforce,//要塞增援
        fortressAttack,//攻击要塞
        wonderAttack,//攻击神迹
        wonderReinforce,//神迹增援
        wonderOccupy,//占领神迹
        templeReinforce,//圣殿增援
        templeAttack,//攻击圣殿
        allianceCityBuild,//联盟城市建造
        gather,//采集
        encamp,//驻扎
        monsterAttack,//攻击部落
        worldBossAttack,//world boss 攻击
        miniWonderAttack,//小神迹攻击
		dig,//挖掘
		digAttack,//攻击挖掘
		merlinTrialsAttack,//梅林试炼攻击
        wonderAddTroop,//神迹加兵
        wonderTowerAddTroop,//神迹塔加兵
        allianceFortressAddTroop,//联盟要塞加兵
        allianceTempleAddTroop,//英灵殿塔加兵
        allianceWareHouseAddTroop,//联盟仓库加兵
        allianceSuperMineAddTroop,//联盟超级矿加兵
        alliancePortalAddTroop,//联盟传送加兵
        allianceHospitalAddTroop,//联盟医疗加兵
        allianceValhallaAddTroop,//联盟英灵殿加兵
        alliancePortalReinforceBuild,
        alliancePortalReinforceStatue,
    }

    private Data _data = new Data();

    [SerializeField]
    private Panel panel;

    /// <summary>
    /// Toggled by OnSuperRallyCheck and by the rally timer popup. In ConfirmMarch it adds a gold
    /// confirmation step, and StartRally receives it as 1 or 0.
    /// </summary>
    private bool _superRallyCheck = false;

	/// <summary>
	/// Rally waiting times in seconds, indexed by _data.rallyTimerIndex: 300, 900, 1800, 3600, 7200
	/// and 14400. The index defaults to 0, so a rally whose timer popup never set an index waits
	/// 300 seconds.
	/// </summary>
	public static int[] setTimeSecond = new int[] {
		5 * 60,
		15 * 60,
		30 * 60,
		60 * 60,
		2 * 60 * 60,
		4 * 60 * 60

	};

    /// <summary>
    /// Copies the parameters, works out the load target and the troop target, sets up add-troop
    /// mode, runs the popup checks and marks the data for a rebuild. It builds no sliders itself;
    /// the first FreshPanel from OnShow does that, because isInited is false.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam) {
        base.OnOpen(orgParam);
        Parameter curParam = orgParam as Parameter;
        _data.targetUid = curParam.targetUid;
        _data.targetCityId = curParam.targetCityId;
        _data.targetLocation = curParam.location;
        _data.marchType = curParam.marchType;
        _data.rallyId = curParam.rallyId;
        _data.bossIndex = curParam.bossIndex;
        _data.tileType = TileType.None;
        _data.energyCost = curParam.energyCost;
        _data.isAcMarch = curParam.isAcMarch;

        // The tile is read from the pit map or the world map, depending on the game mode. tileType
        // is assigned before resourceSize is read, because resourceSize switches on it. For
        // example, an ore tile with value 1000 and no ore_load config gives 1000 * 5 = 5000 load
        // units.
        if(_data.marchType == MarchType.gather){
            TileData tileData = null;
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode) {
                tileData = PitMapData.MapData.GetReferenceAt(curParam.location);
            } else {
                tileData = PVPMapData.MapData.GetReferenceAt(curParam.location);
            }
            if (tileData != null) {
                _data.tileType = tileData.TileType;
                _data.orgDesLoadCount = tileData.Value * _data.resourceSize;
            }
        }
        else{
            _data.orgDesLoadCount = int.MaxValue;
        }

        // A requested count of 0 is kept as 0, while a negative count turns into int.MaxValue,
        // meaning "as many as capacity allows". Both the original and the working copy are set,
        // because CalcTroopLimitCount rebuilds the working copy from the original.
        if (curParam.desTroopCount >= 0) {
            _data.orgDesTroopCount = _data.desTroopCount = curParam.desTroopCount;
        }
        else{
            _data.orgDesTroopCount = _data.desTroopCount = int.MaxValue;
        }

        // For add-troop marches, the capacity data loads asynchronously. Its callback first runs
        // PostPopup, which sets maxAddingTroopCount, and then FreshPanel, which recomputes the cap
        // with it. The this != null test skips both if the dialog object was destroyed before the
        // callback arrived.
        switch (_data.marchType) {
            case MarchType.wonderTowerAddTroop:
            case MarchType.wonderAddTroop:
            case MarchType.allianceFortressAddTroop:
            case MarchType.allianceTempleAddTroop:
            case MarchType.allianceHospitalAddTroop:
            case MarchType.alliancePortalAddTroop:
            case MarchType.allianceSuperMineAddTroop:
            case MarchType.allianceValhallaAddTroop:
            case MarchType.allianceWareHouseAddTroop:
                isAddingTroopMarch = true;

                addTroopParam = new AddTroopPopup.Parameter();

                TileData tile = PVPMapData.MapData.GetReferenceAt(_data.targetLocation);

                //处理部队负重加点信息
                AllianceBuildUtils.LoadAddTroopCapacity(tile, addTroopParam,_data.isAcMarch ,() => {
                    //刷新加兵面板
                    if (this != null) {
                        this.PostPopup();
                        this.FreshPanel();
                    }
                });
                break;
            default:
                isAddingTroopMarch = false;
                break;
        }

        // PrePopup runs before isInited is reset and before any slider exists. It may leave the
        // dialog or open a rally or reinforce popup on top of it.
        PrePopup();

        _data.isInited = false;

        // Sets up the stored-setup bar and greys out the slots that are not unlocked.
        CheckSlot();
    }

    /// <summary>
    /// Subscribes to the dragon toggle, both rally timer popups, the city and dragon data changes
    /// and the setup bar. OnHide removes exactly the same handlers, so a hidden dialog stops
    /// reacting.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);

        panel.dragonSlider.onDragonSelectedChanged += OnDragonSelectedChanged;
		panel.POPUP_SuperRallyTimerSet.onNewSetTime += SetSuperRallyTimerIndex;
		panel.POPUP_RallyTimerSet.onSetTime += SetRallyTimerIndex;
        DBManager.inst.DB_City.onDataChanged += OnCityDataChanged;
        DBManager.inst.DB_Dragon.onDataChanged += OnDragonDataChanged;

        panel.marchBar.OnSelectedHandler += OnSlockSelectedIndex;
        FreshPanel();
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        panel.dragonSlider.onDragonSelectedChanged -= OnDragonSelectedChanged;
        panel.POPUP_SuperRallyTimerSet.onNewSetTime -= SetSuperRallyTimerIndex;
        panel.POPUP_RallyTimerSet.onSetTime -= SetRallyTimerIndex;
        panel.marchBar.OnSelectedHandler -= OnSlockSelectedIndex;
        DBManager.inst.DB_City.onDataChanged -= OnCityDataChanged;
        DBManager.inst.DB_Dragon.onDataChanged -= OnDragonDataChanged;
    }
        
    /// <summary>
    /// This is the full refresh, and its order matters. The cap must be computed before slider
    /// headroom, headroom before the slider display, and the default selection last. FreshTroopData
    /// runs a second time at the end because OnDefaultSuggestSelect can return early without
    /// redrawing the totals.
    /// </summary>
    public void FreshPanel(){
        // This is true only on the first refresh after OnOpen. PreCheck then marks the data as
        // initialised, so the add-troop callback and later calls do not rebuild the sliders again.
        if (!_data.isInited) {
            InitTroopList();
            PreCheck();
        }

        FreshDragonData();

        CalcTroopLimitCount();

        FreshLeftTroopCount();

        FreshTroopList();

        FreshTroopData();

        FreshButtons();

        OnDefaultSuggestSelect();

        FreshTroopData();
    }

    /// <summary>
    /// Rebuilds the sliders from the city's troop table. First it saves each old slider's count
    /// into _data.troops, then it unsubscribes and destroys the old slider. Troop types whose
    /// config type is "trap" or which have no config are skipped. The list is sorted by tier from
    /// high to low, and within the same tier by Priority from low to high. For example, a tier-3
    /// unit comes before any tier-2 unit, and two tier-2 units with priorities 1 and 4 appear in
    /// that order.
    /// </summary>
    public void InitTroopList(){
        if (panel.list.Count > 0) {
            for (int i = 0; i < panel.list.Count; i++) {
                string s = panel.list[i].troopInfo.ID;
                if(_data.troops.ContainsKey(s)){
                    _data.troops[s].troopCount = panel.list[i].troopCount;
                }
                panel.list[i].onValueChange -= OnTroopCountChanged;
                GameObject.Destroy(panel.list[i].gameObject);
            }
            panel.list.Clear();
        }

        // If the city has no troop table, the method returns with the old sliders already cleared,
        // leaving an empty list.
        var orgTroops = PlayerData.inst.playerCityData.cityTroops;
        if (orgTroops.troops == null)
        {
            return;
        }
        List<Unit_StatisticsInfo> troopList = new List<Unit_StatisticsInfo>();
        var enumerator = orgTroops.troops.Keys.GetEnumerator();
        while (enumerator.MoveNext())
        {
            //去掉箭塔按钮
            Unit_StatisticsInfo troop = ConfigManager.inst.DB_Unit_Statistics.GetData(enumerator.Current);
            if (troop != null && troop.Type != "trap")
            {
                troopList.Add(troop);
            }
        }

        troopList.Sort(delegate (Unit_StatisticsInfo a, Unit_StatisticsInfo b) {
            if (a.Troop_Tier == b.Troop_Tier) {
                return a.Priority.CompareTo(b.Priority);
            }
            return b.Troop_Tier.CompareTo(a.Troop_Tier);
        });

        for (int i = 0; i < troopList.Count; i++) {
            // Each clone of the template slider is named troop_100, troop_101 and so on, and
            // placed at y = -250, -500 and so on under the list parent.
            GameObject go = NGUITools.AddChild(panel.listParent.gameObject, panel.orgTroopSlider.gameObject);
            go.name = "troop_" + (100 + i);
            go.transform.localPosition = new Vector3(0, -250 * (i + 1f), 0);
            // An existing entry is kept, so a count chosen before a city-data rebuild survives it.
            if (!_data.troops.ContainsKey(troopList[i].ID))
            {
                _data.troops.Add(troopList[i].ID, new Data.TroopData()
                {
                    troopId = troopList[i].ID,
                });
            }
            TroopSlider slider = go.GetComponent<TroopSlider>();
            slider.onValueChange += OnTroopCountChanged;
            panel.list.Add(slider);

            // Each new slider starts hidden. FreshTroopList shows only the ones for troop types
            // the city still has more than zero of.
            go.SetActive(false);
        }
        //当对象克隆完成,没有兵时提示没有兵
        panel.NoTroosText.gameObject.SetActive(panel.list.Count == 0);

        CalcTroopLimitCount();
        FreshTroopList();
    }

    /// <summary>
    /// Works out the troop cap. It takes the benefit-based capacity, then applies the add-troop
    /// room or the wonder reinforce room where they apply. If the original request is negative or
    /// larger than that result, the working request becomes the result; otherwise it becomes the
    /// original request. For example, with capacity 50000, a request of int.MaxValue gives 50000,
    /// and a request of 20000 gives 20000.
    /// </summary>
    void CalcTroopLimitCount(){
        var maxCount = GetMaxTroopCount(_data.isDragonIn, _data.calcType);

        if(isAddingTroopMarch){
            _data.maxTroopCount = System.Math.Min(maxAddingTroopCount, maxCount);
        }
        else if(_data.marchType == MarchType.wonderReinforce){
            _data.maxTroopCount = System.Math.Min(maxWonderReinforceCount, maxCount);
        }
        else{
            _data.maxTroopCount = maxCount;
        }

        if(_data.orgDesTroopCount < 0 || _data.orgDesTroopCount > _data.maxTroopCount){
            _data.desTroopCount = _data.maxTroopCount;
        }
        else{
            _data.desTroopCount = _data.orgDesTroopCount;
        }

        // The cap is overwritten with the working request, so maxTroopCount and desTroopCount are
        // equal after every call. Slider headroom and the "selected / max" label follow the
        // requested count, not the raw capacity.
        _data.maxTroopCount = _data.desTroopCount;
    }

    /// <summary>
    /// Starts from the base capacity benefit total and runs it through the "calc_march_capacity"
    /// formula. The dragon calc option is added only when withDragon is true.
    /// </summary>
    long GetMaxTroopCount(bool withDragon, ConfigBenefitCalc.CalcOption calcType){
        long ret = (long)DBManager.inst.DB_Local_Benefit.Get("prop_march_capacity_base_value").total;
        if (withDragon) {
            ret = (long)ConfigManager.inst.DB_BenefitCalc.GetFinalData(ret, "calc_march_capacity", calcType);
        }
        else{
            ret = (long)ConfigManager.inst.DB_BenefitCalc.GetFinalData(ret, "calc_march_capacity");
        }
        // For reinforce and rally marches, the capacity is also capped by the original requested
        // count. For other march types, a negative original cannot pull the capacity down here.
        if (_data.marchType == MarchType.reinforce
            || _data.marchType == MarchType.fortressReinforce
            || _data.marchType == MarchType.templeReinforce
            || _data.marchType == MarchType.startRally
            || _data.marchType == MarchType.joinRally
            || _data.marchType == MarchType.startGveRally
            || _data.marchType == MarchType.joinGveRally
            || _data.marchType == MarchType.startRabRally
            || _data.marchType == MarchType.joinRabRally
            || _data.marchType == MarchType.wonderReinforce){
            ret = Math.Min(ret, _data.orgDesTroopCount);
        }
        return ret;
    }

    /// <summary>
    /// Redraws the summary figures from the current slider counts: the total troops, the total
    /// load, the total power, and the march time set by the slowest selected troop.
    /// </summary>
    public void FreshTroopData(){
        //货仓
        long loadPerBase = ConfigManager.inst.DB_Properties["prop_army_load_percent"].InternalID;
        var benef = DBManager.inst.DB_Local_Benefit.Get(loadPerBase);
        float loadPer = 1;
        if (benef != null) {
            loadPer += benef.total;
        }
        if (_data.isDragonIn) {
            if(_data.benefits != null && _data.benefits.ContainsKey(loadPerBase)) {
                loadPer += _data.benefits[loadPerBase];
            }
        }

        long allTroopCount = 0;
        int totalTrueLoad = 0;
        long totalPower = 0;
        float minSpeed = float.MaxValue;
        float thisSpeed;
        bool pve = _data.marchType == MarchType.monsterAttack
            || _data.marchType == MarchType.worldBossAttack
            || _data.marchType == MarchType.startGveRally
            || _data.marchType == MarchType.joinGveRally;
        for (int i = 0; i < panel.list.Count; i++) {
            var troopDetail = ConfigManager.inst.DB_BenefitCalc.GetUnitFinalData(panel.list[i].troopInfo.ID, ConfigBenefitCalc.UnitCalcType.load | ConfigBenefitCalc.UnitCalcType.speed, ConfigBenefitCalc.CalcOption.none);
            float load = troopDetail.load;
            var unit = ConfigManager.inst.DB_Unit_Statistics.GetData(panel.list[i].troopInfo.ID);
            allTroopCount += panel.list[i].troopCount;
            //货仓
            string key = string.Format("{0}_load", panel.list[i].troopInfo.Troop_Class_ID.Replace("class_", "calc_"));
            long orgLoad = panel.list[i].troopInfo.GatherCapacity * panel.list[i].troopCount;
            totalTrueLoad += Mathf.FloorToInt(ConfigManager.inst.DB_BenefitCalc.GetFinalData(orgLoad, key, _data.isDragonIn ? _data.calcType : ConfigBenefitCalc.CalcOption.none) );
            totalPower += panel.list[i].troopInfo.Power * panel.list[i].troopCount;

            //行军时间计算
            thisSpeed = ConfigManager.inst.DB_BenefitCalc.GetFinalData(unit.Speed,
                string.Format("{0}_speed", panel.list[i].troopInfo.Troop_Class_ID.Replace("class_", "calc_")),
                _data.isDragonIn ? _data.calcType : ConfigBenefitCalc.CalcOption.none);
            if (pve) {
                thisSpeed = ConfigManager.inst.DB_BenefitCalc.GetFinalData(thisSpeed,
                    "calc_pve_speed",
                    _data.isDragonIn ? _data.calcType : ConfigBenefitCalc.CalcOption.none);
            }

            // minSpeed keeps the lowest non-zero speed among selected troops,
            // because a march moves at its slowest unit. If nothing is selected it stays at
            // float.MaxValue.
            if (panel.list[i].troopCount != 0 && thisSpeed < minSpeed && thisSpeed != 0) {
                minSpeed = thisSpeed;
            }

        }

        //行军时间
        bool targetBottom = false;
        if(_data.marchType == MarchType.cityAttack
            || _data.marchType == MarchType.startRabRally
            || _data.marchType == MarchType.startGveRally
            || _data.marchType == MarchType.startRally
            || _data.marchType == MarchType.reinforce){
            targetBottom = true;
        }

        //世界bos行军速度调整
        if (_data.marchType == MarchType.worldBossAttack) {
            GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("attack_worldboss_marchspeed");
            if (gameConfigInfo != null) {
                float tempSpeed = minSpeed;
                minSpeed = gameConfigInfo.ValueInt * minSpeed;
                if (minSpeed <= 0)
                    minSpeed = tempSpeed;
            }
        }

        // The march time is measured from the player's city location to the target, at the slowest
        // speed found above.
        int marchTime = MarchData.CalcMarchTime(PlayerData.inst.CityData.Location,
            _data.targetLocation,
            minSpeed, targetBottom);

        panel.troopCount.text = string.Format("{0} / {1}", Utils.FormatThousands(allTroopCount.ToString()), Utils.FormatThousands(_data.maxTroopCount.ToString()));
        // Load is shown in resource units by integer division. For example, 5000 load units on an
        // ore tile with size 5 shows 1000.
        panel.troopLoad.text = Utils.FormatThousands((totalTrueLoad / _data.resourceSize).ToString());
        panel.troopLoadIcon.spriteName = _data.marchLoadSpriteName;
        panel.troopPower.text = Utils.FormatThousands(totalPower.ToString());
        panel.marchTime.text = panel.marchTime2.text = Utils.FormatTime(marchTime);

        FreshButtons();
    }

    public void FreshDragonData(){
        panel.dragonSlider.Refresh(_data.dragonType);
    }

    /// <summary>
    /// Applies the city troop counts and the saved choices to the sliders that already exist. It
    /// rebuilds and re-sorts the same troop list as InitTroopList, so index i refers to the same
    /// troop type. Only troop types with more than zero units are shown and updated. The
    /// _data.troops lookup relies on InitTroopList having added every listed id.
    /// </summary>
    public void FreshTroopList(){
        var orgTroops = PlayerData.inst.playerCityData.cityTroops;
        if (orgTroops.troops == null)
        {
            return;
        }
        List<Unit_StatisticsInfo> troopList = new List<Unit_StatisticsInfo>();
        var enumerator = orgTroops.troops.Keys.GetEnumerator();
        while (enumerator.MoveNext())
        {
            Unit_StatisticsInfo troop = ConfigManager.inst.DB_Unit_Statistics.GetData(enumerator.Current);
            if (troop != null && troop.Type != "trap") {
                troopList.Add(troop);
            }
        }

        troopList.Sort(delegate (Unit_StatisticsInfo a, Unit_StatisticsInfo b) {
            if (a.Troop_Tier == b.Troop_Tier) {
                return a.Priority.CompareTo(b.Priority);
            }
            return b.Troop_Tier.CompareTo(a.Troop_Tier);
        });
        for (int i = 0; i < troopList.Count; i++) {
            if (orgTroops.troops[troopList[i].ID] > 0 && panel.list.Count > i) {
                panel.list[i].gameObject.SetActive(true);
                var slider = panel.list[i];
                slider.troopInfo = troopList[i];
                slider.troopMaxCount = orgTroops.troops[troopList[i].ID];
                slider.troopCount = _data.troops[troopList[i].ID].troopCount;
            }
        }
    }

    /// <summary>
    /// Gives each slider a target equal to its own count plus the cap's unused room. For example,
    /// with a cap of 1000 and sliders at 300 and 200, 500 is left, so the targets are 800 and 700.
    /// </summary>
    void FreshLeftTroopCount(){
        long cur = 0;
        for (int i = 0; i < panel.list.Count; i++) {
            cur += panel.list[i].troopCount;
        }

        var totalLeft = _data.maxTroopCount - cur;

        for (int i = 0; i < panel.list.Count; i++) {
            panel.list[i].targetCount = panel.list[i].troopCount + totalLeft;
        }
    }

    /// <summary>
    /// Enables both march buttons as soon as one slider holds a positive count, and disables them
    /// when every slider is at zero.
    /// </summary>
    public void FreshButtons(){
        for (int i = 0; i < panel.list.Count; i++) {
            if (panel.list[i].troopCount > 0) {
                panel.BT_march.isEnabled = panel.BT_march2.isEnabled = true;
                return;
            }
        }
        panel.BT_march.isEnabled = panel.BT_march2.isEnabled = false;
    }

    /// <summary>
    /// Runs after a slider moves. If the new total goes over the cap, the moved slider is reduced
    /// by the excess; because desTroopCount equals maxTroopCount, this brings the total back to the
    /// cap. For example, with a cap of 1000, other sliders at 600 and this one raised to 500, the
    /// total is 1100 and this slider drops to 400. After that, the headroom, the totals and the
    /// buttons are redrawn.
    /// </summary>
    public void OnTroopCountChanged(string troopId, long count) {
        //自动调整所选兵别
        long total = 0;
        for (int i = 0; i < panel.list.Count; i++) {
            total += panel.list[i].troopCount;
        }
        if(total > _data.maxTroopCount){
            long delta = total - _data.desTroopCount;
            for (int i = panel.list.Count - 1; i >= 0; i--) {
                if(panel.list[i].troopInfo.ID == troopId){
                    panel.list[i].troopCount -= delta;
                    break;
                }
            }
            total = _data.maxTroopCount;
        }
        
        //刷新剩余空余量
        FreshLeftTroopCount();
        //刷新部队、负重、战力、行军时间
        FreshTroopData();
        //刷新按钮是否可用
        FreshButtons();
    }

    /// <summary>
    /// Taking the dragon in or out changes capacity through the dragon calc option, so the cap is
    /// recomputed. If the selection no longer fits, OnQuickQueueClick runs; because the total is
    /// not zero, this clears every slider rather than trimming it.
    /// </summary>
    public void OnDragonSelectedChanged(bool isSelected) {
        _data.isDragonIn = isSelected;
        CalcTroopLimitCount();
        long total = 0;
        for (int i = 0; i < panel.list.Count; i++) {
            total += panel.list[i].troopCount;
        }
        if (total > _data.maxTroopCount) {
            OnQuickQueueClick();
        }
        FreshDragonData();
        FreshTroopData();
        FreshLeftTroopCount();
    }

    /// <summary>
    /// Reacts only to the player's own city, and not while the tutorial is running. It rebuilds the
    /// sliders, and the saved counts in _data.troops carry the current choices across the rebuild.
    /// </summary>
    public void OnCityDataChanged(long cityId) {
        if (cityId == PlayerData.inst.cityId && !TutorialManager.Instance.IsRunning) {
            InitTroopList();
            FreshTroopData();
            FreshButtons();
        }
    }

    /// <summary>
    /// The setup bar reports a zero-based index, while setup slots are numbered from 1.
    /// </summary>
    public void OnSlockSelectedIndex(int index){
        OnSlotClick(index + 1);
    }

    /// <summary>
    /// Closes the dialog and hands a linker message to LinkerHub, which asks it to focus the parade
    /// ground building.
    /// </summary>
    public void OnGotoParadeGround() {
        UIManager.inst.CloseDlg(null);
        string json = "{\"classname\":\"LPFocusConstantBuilding\",\"content\":\"{\\\"buildingType\\\":\\\"PARADEGROUND\\\"}\"}";
        LinkerHub.Instance.Distribute(json);
    }

    /// <summary>
    /// Dragon records are matched against the player's uid here. Re-running the toggle handler with
    /// the current choice recomputes the cap for the new dragon stats. An active dragon phantom
    /// then forces the dragon slot to appear selected.
    /// </summary>
    public void OnDragonDataChanged(long dragonId) {
        if (dragonId == PlayerData.inst.uid) {
            OnDragonSelectedChanged(_data.isDragonIn);
            FreshDragonData();
            //巨龙附体
            if (DragonPhantomUtils.GetPhantomLeftTime() > 0) {
                panel.dragonSlider.isSelected = true;
            }
        }
    }

    private void PreCheck() {
        _data.isInited = true;
    }

    /// <summary>
    /// Only starting a normal rally offers super rally. The displayed gold price comes from config,
    /// or is int.MaxValue if the entry is missing.
    /// </summary>
    private void RallyPreSet() {
        if (_data.marchType == MarchType.startRally) {
            panel.POPUP_SuperRallyTimerSet.ShowSuperRally(true);
            panel.GO_superRally.SetActive(true);
            GameConfigInfo rallyCost = ConfigManager.inst.DB_GameConfig.GetData("super_rally_gold_cost");
            int cost = int.MaxValue;
            if (rallyCost != null) {
                cost = rallyCost.ValueInt;
            }
            panel.superRallyPrice.text = cost.ToString();
        }
    }
    /// <summary>
    /// Runs once from OnOpen. If all march slots for this march kind are in use, it shows the
    /// slot-full message and returns, so no rally or reinforce popup opens. Otherwise it offers the
    /// super-rally option where it applies and then shows the popup for the march type.
    /// </summary>
    private void PrePopup() {
        //第一步检查集结部队槽位, 如果已满，不弹出集结预设备
        long usedSlot = DBManager.inst.DB_March.GetUsedMarchSlotCount(_data.isAcMarch);
        int totalAmount = PlayerData.inst.playerCityData.marchSlot;

        if (usedSlot >= totalAmount) {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }

        RallyPreSet();

        if (_data.marchType == MarchType.startRally) {
            // If the rally check fails, a single-button warning opens, and both its button and its
            // close action return to the previous dialog.
            var result = GameEngine.Instance.marchSystem.CanRally(_data.targetLocation, false);
            if (result != March.MarchSystem.LocalMarchCheckType.ok) {
                UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter() {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(result),
                    buttonClickEvent = () => { UIManager.inst.BackToPreDlg(); },
                    closeButtonCallbackEvent = () => { UIManager.inst.BackToPreDlg(); }
                });
            } else {
                //打开弹窗
                //收入联盟mini神迹采集, 显示倒计时的UI(5分， 15分等...)
                TileData target = PVPMapData.MapData.GetReferenceAt(_data.targetLocation);
                if (target != null) {
                    // If the target is a wonder or wonder tower that the player's own alliance
                    // owns, the timer popup without super rally is used and the super rally panel
                    // is hidden. Any other target gets the super-rally timer popup.
                    bool iswonderTile = target.TileType == TileType.Wonder;
                    bool isWonderTowerTile = target.TileType == TileType.WonderTower;
                    if ((target.WonderData != null && target.WonderData.OWNER_ALLIANCE_ID == PlayerData.inst.allianceId && iswonderTile)
                        || (target.WonderTowerData != null && target.WonderTowerData.OWNER_ALLIANCE_ID == PlayerData.inst.allianceId && isWonderTowerTile)) {
                        panel.POPUP_RallyTimerSet.ShowPopup(0, 4);
                        panel.GO_superRally.SetActive(false);
                    } else {
                        panel.POPUP_SuperRallyTimerSet.ShowPopup(0, 4);
                    }
                }
            }
        }
        //gve发起集结时加判断，如果已经在集结部队中则直接关闭弹窗，并弹出文本
        else if (_data.marchType == MarchType.startGveRally) {
            var result = GameEngine.Instance.marchSystem.CanRally(_data.targetLocation, false);
            if (result != March.MarchSystem.LocalMarchCheckType.ok) {
                // When the player is already in a rally, a specific warning text replaces the
                // generic check message.
                if (result == March.MarchSystem.LocalMarchCheckType.already_in_rally) {
                    UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter() {
                        title = Utils.XLAT("id_uppercase_warning"),
                        description = Utils.XLAT("march_already_in_rally_warning"),
                        buttonClickEvent = () => { UIManager.inst.BackToPreDlg(); },
                        closeButtonCallbackEvent = () => { UIManager.inst.BackToPreDlg(); }
                    });
                } else {
                    UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter() {
                        title = Utils.XLAT("id_uppercase_warning"),
                        description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(result),
                        buttonClickEvent = () => { UIManager.inst.BackToPreDlg(); },
                        closeButtonCallbackEvent = () => { UIManager.inst.BackToPreDlg(); }
                    });
                }
            } else {
                //打开弹窗
                panel.POPUP_RallyTimerSet.ShowPopup(0, 4);
            }
        }
        //rab发起集结时判断当前是否是联盟排锤
        else if (_data.marchType == MarchType.startRabRally) {
            var result = GameEngine.Instance.marchSystem.CanRally(_data.targetLocation, false);
            if (result != March.MarchSystem.LocalMarchCheckType.ok) {
                // The RAB rally uses its own text for the already-in-rally case and a different
                // argument to its timer popup.
                if (result == March.MarchSystem.LocalMarchCheckType.already_in_rally) {
                    UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter() {
                        title = Utils.XLAT("id_uppercase_warning"),
                        description = Utils.XLAT("alliance_portal_one_battle_at_a_time_warning"),
                        buttonClickEvent = () => { UIManager.inst.BackToPreDlg(); },
                        closeButtonCallbackEvent = () => { UIManager.inst.BackToPreDlg(); }
                    });
                } else {
                    UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter() {
                        title = Utils.XLAT("id_uppercase_warning"),
                        description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(result),
                        buttonClickEvent = () => { UIManager.inst.BackToPreDlg(); },
                        closeButtonCallbackEvent = () => { UIManager.inst.BackToPreDlg(); }
                    });
                }
            } else {
                //打开弹窗
                panel.POPUP_RallyTimerSet.ShowPopup(0, 2);
            }

        } else if(_data.marchType == MarchType.reinforce || _data.marchType == MarchType.wonderReinforce){
            // If the reinforce check passes, the free space on a wonder or wonder tower is
            // computed as its maximum troops minus its current troops excluding the leader. For
            // example, 200000 minus 150000 gives 50000. The reinforce popup then reports a chosen
            // count through OnReinforceCheckCallback.
            var result = GameEngine.Instance.marchSystem.CanReinforce(_data.targetLocation, false);
            if(result != March.MarchSystem.LocalMarchCheckType.ok){
                UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter() {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(result),
                    buttonClickEvent = () => { UIManager.inst.BackToPreDlg(); },
                    closeButtonCallbackEvent = () => { UIManager.inst.BackToPreDlg(); }
                });
            }
            else{
                TileData target = PVPMapData.MapData.GetReferenceAt(_data.targetLocation);
                if (WonderUtils.IsWonder(_data.targetLocation)) {
                    maxWonderReinforceCount = target.WonderData.MaxTroopsCount - target.WonderData.CurrentTroopsCountExcludeLeader;
                }
                else if (WonderUtils.IsWonderTower(_data.targetLocation)) {
                    maxWonderReinforceCount = target.WonderTowerData.MaxTroopsCount - target.WonderTowerData.CurrentTroopsCountExcludeLeader;
                }
                // A full or overfilled building gives a negative difference, and clamping it to 0
                // blocks any reinforcement.
                maxWonderReinforceCount = Math.Max(maxWonderReinforceCount, 0);

                panel.POPUP_ReinforceCheck.Show(new ReinforceAllocPopup.Data(){
                    targetUid = _data.targetUid,
                    targetLocation = _data.targetLocation,
                    targetCityId = _data.targetCityId,
                    tileOwnerId = _data.tileOwnerId,
                    OnPopupCallback = OnReinforceCheckCallback
                });
            }
        }
    }

    /// <summary>
    /// Runs only for add-troop marches, after their capacity data has loaded. From the target
    /// building it reads the player's own entry, which is a march id keyed by the player's uid,
    /// along with the building owner's uid and the troops there excluding the leader. Fortresses
    /// and temples read either their AC or their normal fields, depending on isAcMarch.
    /// </summary>
    private void PostPopup(){
        switch (_data.marchType) {
    	case MarchType.wonderTowerAddTroop:
    	case MarchType.wonderAddTroop:
    	case MarchType.allianceFortressAddTroop:
    	case MarchType.allianceTempleAddTroop:
    	case MarchType.allianceHospitalAddTroop:
    	case MarchType.alliancePortalAddTroop:
    	case MarchType.allianceSuperMineAddTroop:
    	case MarchType.allianceValhallaAddTroop:
    	case MarchType.allianceWareHouseAddTroop:

                TileData target = PVPMapData.MapData.GetReferenceAt(_data.targetLocation);

                long troopID = 0;
                long ownerUID = 0;
                long ownerTroopCount = 0;
                // A missing uid key or a missing building record throws here, and the empty catch
                // swallows it. troopID, ownerUID and ownerTroopCount then keep whatever values
                // were set before the failure, which are 0 if it failed on the first read.
                try
                {
                switch(_data.marchType)
                {
					case MarchType.allianceFortressAddTroop:
						if(_data.isAcMarch){
							troopID = target.FortressData.AcTroops[PlayerData.inst.uid];
							ownerUID = target.FortressData.AcOwnerUid;
							ownerTroopCount = target.FortressData.CurrentACTroopsCountExcludeLeader;
						}else{
							troopID = target.FortressData.Troops[PlayerData.inst.uid];
							ownerUID = target.FortressData.OwnerUid;
							ownerTroopCount = target.FortressData.CurrentTroopsCountExcludeLeader;
						}
						break;
					case MarchType.allianceTempleAddTroop:
						if(_data.isAcMarch){
							troopID = target.TempleData.AcTroops[PlayerData.inst.uid];
							ownerUID = target.TempleData.AcOwnerUid;
							ownerTroopCount = target.TempleData.CurrentACTroopsCountExcludeLeader;
						}else{
							troopID = target.TempleData.Troops[PlayerData.inst.uid];
							ownerUID = target.TempleData.OwnerUid;
							ownerTroopCount = target.TempleData.CurrentTroopsCountExcludeLeader;
						}
						break;
					case MarchType.allianceHospitalAddTroop:
	                    troopID = target.HospitalData.Troops[PlayerData.inst.uid];
	                    ownerUID = target.HospitalData.OwnerUid;
	                    ownerTroopCount = target.HospitalData.CurrentTroopsCountExcludeLeader;
	                    break;
					case MarchType.alliancePortalAddTroop:
						troopID = target.PortalData.Troops[PlayerData.inst.uid];
						ownerUID = target.PortalData.OwnerUid;
						ownerTroopCount = target.PortalData.CurrentTroopsCountExcludeLeader;
						break;
					case MarchType.allianceSuperMineAddTroop:
						troopID = target.SuperMineData.Troops[PlayerData.inst.uid];
						ownerUID = target.SuperMineData.OwnerUid;
						ownerTroopCount = target.SuperMineData.CurrentTroopsCountExcludeLeader;
						break;
					case MarchType.allianceValhallaAddTroop:
						troopID = target.ValhallaData.Troops[PlayerData.inst.uid];
						ownerUID = target.ValhallaData.OwnerUID;
						ownerTroopCount = target.ValhallaData.CurrentTroopsCountExcludeLeader;
						break;
					case MarchType.allianceWareHouseAddTroop:
						troopID = target.WareHouseData.Troops[PlayerData.inst.uid];
						ownerUID = target.WareHouseData.OwnerUid;
						ownerTroopCount = target.WareHouseData.CurrentTroopsCountExcludeLeader;
						break;
					case MarchType.wonderAddTroop:
						troopID = target.WonderData.Troops[PlayerData.inst.uid];
						ownerUID = target.WonderData.OWNER_UID;
						ownerTroopCount = target.WonderData.CurrentTroopsCountExcludeLeader;
						break;
					case MarchType.wonderTowerAddTroop:
						troopID = target.WonderTowerData.Troops[PlayerData.inst.uid];
						ownerUID = target.WonderTowerData.OWNER_UID;
						ownerTroopCount = target.WonderTowerData.CurrentTroopsCountExcludeLeader;
						break;
                }
                }
                catch
                {
                }

                long myTroopCapacity = 0;
                bool withDragon = false;

                // The player's capacity is known only if the march record exists. It is then
                // computed with that march's dragon flag and the defense option; otherwise it
                // stays 0. The add-troop march types are not in GetMaxTroopCount's list of
                // reinforce and rally types, so the original requested count does not cap it here.
                DB.MarchData marchData = DBManager.inst.DB_March.Get(troopID);
                if(marchData != null)
                {
                    withDragon = marchData.withDragon;
                    myTroopCapacity = GetMaxTroopCount(withDragon, ConfigBenefitCalc.CalcOption.dragonDefense);
                }

                bool isLeader = ownerUID == PlayerData.inst.userData.uid;
                addTroopParam.isLeader = isLeader;
                addTroopParam.leaderUID = ownerUID;
                addTroopParam.myTroopCapacity = myTroopCapacity;
                addTroopParam.targetOwnedTroopCount = ownerTroopCount;

                // The room left is the allowed maximum minus what the player already has there,
                // never below zero. For example, a maximum of 10000 with 3000 already present
                // allows 7000 more.
                long currentCount = addTroopParam.myCurrentTroopCount;
                long maxCount = CalMaxAddTroopCount(addTroopParam);
                maxAddingTroopCount = maxCount - currentCount;
                maxAddingTroopCount =  System.Math.Max(maxAddingTroopCount, 0);

                panel.POPUP_AddTroop.ShowPopup(currentCount, maxCount);
    		break;
        }
    }
    /// <summary>
    /// A leader may hold up to their own capacity. Anyone else is limited to the smaller of their
    /// capacity and the owner's rally capacity minus the owned troops plus their current troops,
    /// and currentCount is added back on that second bound. For example, capacity 10000, rally
    /// capacity 50000, owned 45000 and current 2000 give min(10000, 7000) = 7000.
    /// </summary>
    private long CalMaxAddTroopCount(AddTroopPopup.Parameter parameter) {
        long maxCount = 0;
        long currentCount = parameter.myCurrentTroopCount;
        long liaderCapiticy = parameter.myTroopCapacity;
        long targetOwnedTroopCount = parameter.targetOwnedTroopCount;
        long ownerRallyCapacity = parameter.ownerRallyCapacity;


        if (parameter.isLeader) {
            maxCount = liaderCapiticy;
        }
        else {
            maxCount = System.Math.Min(liaderCapiticy, ownerRallyCapacity - targetOwnedTroopCount + currentCount);
        }
        maxCount = System.Math.Max(maxCount, 0);

        return maxCount;
    }

    private bool _isRallyReinforce() {
        return false;
    }

    /// <summary>
    /// The reinforce popup's chosen count becomes both the original and the working request, and
    /// the load target is lifted. The cap and the default selection are then rebuilt;
    /// OnDefaultSuggestSelect also resets the dragon choice.
    /// </summary>
    private void OnReinforceCheckCallback(long desReinforceCount) {
        _data.orgDesLoadCount = int.MaxValue;
        _data.orgDesTroopCount = _data.desTroopCount = desReinforceCount;
        CalcTroopLimitCount();
        OnDefaultSuggestSelect();
        FreshTroopData();
    }
    public void OnSuperRallyCheck() {
        SetSuperRally(!_superRallyCheck);
    }

    /// <summary>
    /// Keeps the flag and the tick mark showing whether super rally is selected in step.
    /// </summary>
    private void SetSuperRally(bool value){
        _superRallyCheck = value;
        panel.superRallySelected.gameObject.SetActive(_superRallyCheck);
    }

    /// <summary>
    /// Compares the super-rally gold price with the player's currency. If the config entry is
    /// missing, the price is int.MaxValue, so the check fails unless the currency reaches that
    /// value; on failure it shows a toast and returns false.
    /// </summary>
    bool RallyPriceCheck() {
		GameConfigInfo rallyCost = ConfigManager.inst.DB_GameConfig.GetData("super_rally_gold_cost");
		int cost = int.MaxValue;
		if (rallyCost != null) {
			cost = rallyCost.ValueInt;
		}
        if (cost > PlayerData.inst.hostPlayer.Currency) {
            string toast = Utils.XLAT("toast_not_enough_gold");
            UIManager.inst.toast.Show(toast);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds the starting selection. The dragon is preselected when a dragon exists and either it
    /// is not on a march and the game is not in DragonKnight mode, or a phantom is active. Every
    /// slider is then zeroed. Gather, reinforce and join-rally marches fill the troop types in list
    /// order, highest tier first, until either the troop request or the load target is met. All
    /// other march types use OnQuickQueueClick, which fills up to the cap because every slider is
    /// now zero.
    /// </summary>
    void OnDefaultSuggestSelect() {
        var draonData = PlayerData.inst.dragonData;
        if (draonData != null && ((draonData.MarchId == 0 && GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.DragonKnight) 
            || DragonPhantomUtils.GetPhantomLeftTime() > 0)) {
            panel.dragonSlider.isSelected = _data.isDragonIn = true;
        }
        else{
            panel.dragonSlider.isSelected = _data.isDragonIn = false;
        }

        CalcTroopLimitCount();

        for (int i = 0; i < panel.list.Count; i++) {
            panel.list[i].Zero();
        }

        if (_data.marchType == MarchType.gather || _data.marchType == MarchType.reinforce || _data.marchType == MarchType.joinRally || _data.marchType == MarchType.joinGveRally) {
            var orgBenefit = _data.benefits;
            long calcCount = 0;
            long desCount = 0;
            long loadPerBase = ConfigManager.inst.DB_Properties["prop_army_load_percent"].InternalID;
            var benef = DBManager.inst.DB_Local_Benefit.Get(loadPerBase);
            float loadPer = 1;
            if (benef != null) {
                loadPer += benef.total;
            }
            if (_data.isDragonIn) {
                if (_data.benefits != null && _data.benefits.ContainsKey(loadPerBase)) {
                    loadPer += _data.benefits[loadPerBase];
                }
            }

            for (int i = 0; i < panel.list.Count; i++) {
                // The test compares the load still needed with an estimate of this troop type's
                // whole stock: GatherCapacity times the available count times loadPer, rounded. If
                // more is still needed, the slider is maxed out, or set to the remaining troop
                // budget and the fill stops.
                if ((_data.orgDesLoadCount - calcCount) > Mathf.RoundToInt(panel.list[i].troopInfo.GatherCapacity * panel.list[i].troopMaxCount * loadPer)) {
                    if ((_data.desTroopCount - desCount) > panel.list[i].troopMaxCount) {
                        panel.list[i].Max();

                        // After a troop type is maxed out, its benefit-adjusted load is added to
                        // calcCount, using the same formula as FreshTroopData. This way the next
                        // troop type only covers the load that is still missing.
                        desCount += panel.list[i].troopCount;
                        //货仓
                        string key = string.Format("{0}_load", panel.list[i].troopInfo.Troop_Class_ID.Replace("class_", "calc_"));
                        long orgLoad = panel.list[i].troopInfo.GatherCapacity * panel.list[i].troopCount;
                        calcCount += Mathf.FloorToInt(ConfigManager.inst.DB_BenefitCalc.GetFinalData(orgLoad, key, _data.isDragonIn ? _data.calcType : ConfigBenefitCalc.CalcOption.none));
                    }
                    else {
                        panel.list[i].troopCount = _data.desTroopCount - desCount;
                        return;
                    }
                } else {
                    // When this troop type alone can cover the rest, the number of troops needed
                    // is ceil(remaining load / (loadPer * GatherCapacity)). For example, 5000 load
                    // remaining with capacity 10 and loadPer 1.25 needs 400 troops. The troop
                    // budget still limits the count, and the method returns without redrawing,
                    // which is why its callers redraw afterwards.
                    long countForLoad = (long)Mathf.Ceil((_data.orgDesLoadCount - calcCount) / (loadPer * panel.list[i].troopInfo.GatherCapacity));
                    if ((_data.desTroopCount - desCount) > countForLoad) {
                        panel.list[i].troopCount = countForLoad;
                        return;
                    }
                    panel.list[i].troopCount = _data.desTroopCount - desCount;
                    return;
                }
            }
        }
        else {
            OnQuickQueueClick();
            return;
        }
        FreshTroopData();
    }

	/// <summary>
	/// Called by the super-rally timer popup with the chosen duration index and the rally type.
	/// Only the super type turns super rally on; any other type turns it off.
	/// </summary>
	public void SetSuperRallyTimerIndex(int timerIndex, int type) {
		_data.rallyTimerIndex = timerIndex;
        SetSuperRally(type == RallyAllocTimePopup.RALLY_TYPE_SUPER);
	}

	public void SetRallyTimerIndex(int timerIndex) {
		_data.rallyTimerIndex = timerIndex;
	}

    public void OnMarchButtonClick() {
        DoMarch();
    }

    /// <summary>
    /// Only starting a rally needs a price check, and it goes through RallyPriceCheck; every other
    /// march type passes.
    /// </summary>
    bool  MarchCheck()  {
        if (_data.marchType == MarchType.startRally) {
            return RallyPriceCheck();
        }
        return true;
    }

	/// <summary>
	/// Decides whether the peace-shield warning comes before sending. For a normal rally start, a
	/// city attack or joining a rally, the alert-shield warning on the target is shown first.
	/// Continuing from it leads to the peace-shield step and then ConfirmMarch, while cancelling
	/// closes the dialog. AC marches always get the peace-shield warning.
	/// </summary>
	void ComfirmMarch() {
		//除了采集和侦查，其他的都会判断目标方是否在罩子中
        bool showWarning = false;
        switch (_data.marchType) {
            case MarchType.cityAttack:
            case MarchType.encampAttack:
            case MarchType.gatherAttack:
            case MarchType.fortressAttack:
            case MarchType.wonderAttack:
            case MarchType.wonderReinforce:
            case MarchType.wonderOccupy:
            case MarchType.templeAttack:
    		case MarchType.miniWonderAttack:
            case MarchType.digAttack:
            case MarchType.startRally:
            case MarchType.joinRally:
                showWarning = true;
                break;
        }

        if (_data.isAcMarch) {
            showWarning = true;
        }

		if (_data.marchType == MarchType.startRally || _data.marchType == MarchType.cityAttack || _data.marchType == MarchType.joinRally) {
			BoostManager.Instance.ShowAlertShieldWarning(_data.targetLocation,
				() => {
					if(showWarning){
                        BoostManager.Instance.ShowPeaceShieldWarning(ConfirmMarch);
                    }
                    else{
                        ConfirmMarch();
                    }
				},
				() => {
					UIManager.inst.CloseDlg();
				});
		} else {
            if(showWarning){
                BoostManager.Instance.ShowPeaceShieldWarning(ConfirmMarch);
            }
            else{
                ConfirmMarch();
            }
		}
	}

	/// <summary>
	/// Builds the request table of troop id to count, leaving out any slider at zero.
	/// </summary>
	void SendMarch() {
		Hashtable troops = new Hashtable();
		for (int i = 0; i < panel.list.Count; i++) {
			if (panel.list[i].troopCount > 0) {
				troops.Add(panel.list[i].troopInfo.ID, panel.list[i].troopCount);
			}
		}
		SendMarch(troops);
	}

	/// <summary>
	/// A normal rally with super rally selected first opens a gold confirmation whose yes button
	/// sends the march; cancelling sends nothing. All other cases send at once.
	/// </summary>
	void ConfirmMarch () {
		if (_data.marchType == MarchType.startRally) {
			if (_superRallyCheck) {
				int cost = int.MaxValue;
				GameConfigInfo rallyCost = ConfigManager.inst.DB_GameConfig.GetData ("super_rally_gold_cost");
				if (rallyCost != null) {
					cost = rallyCost.ValueInt;
				}

				SuperDoubleButtonPopup.Parameter popupPar = new SuperDoubleButtonPopup.Parameter ();
				popupPar.title = Utils.XLAT ("march_mega_rally_name");
				popupPar.content = Utils.XLAT ("march_mega_rally_spend_description", 0, cost);
				popupPar.yes = Utils.XLAT ("id_uppercase_confirm");
				popupPar.no = Utils.XLAT ("id_uppercase_cancel");
				popupPar.showCoin = true;
				popupPar.showTime = false;
				popupPar.coinCount = cost;
				popupPar.yesCallback = SendMarch;
				popupPar.noCallback = null;
				UIManager.inst.OpenPopup ("SuperDoubleButtonPopup", popupPar);
			}
			else {
				SendMarch ();
			}
		}
		else {
			SendMarch ();
		}
	}

    /// <summary>
    /// Marching is only possible inside the player's own kingdom, which is compared through the K
    /// coordinate. If the target is in a different kingdom, the dialog closes and a blocker
    /// explains why; otherwise the shield and confirmation chain runs.
    /// </summary>
    public void DoMarch() {
        Coordinate cityLocation = PlayerData.inst.playerCityData.cityLocation;
        if (cityLocation.K != _data.targetLocation.K) {
            UIManager.inst.CloseDlg();
            UIManager.inst.ShowSystemBlocker("CommonBlocker", new CommonBlocker.Parameter() {
                type = CommonBlocker.CommonBlockerType.confirmation,
                displayType = CommonBlocker.CommonBlockerDisplayType.CENTER_ALIGNED,
                title = Utils.XLAT("exception_title"),
                buttonEventText = Utils.XLAT("exception_button"),
                descriptionText = ScriptLocalization.Get("exception_1200200",true),
                buttonEvent = null
            });
            return;
        }
        ComfirmMarch();
    }

    /// <summary>
    /// Reads how many stored march setups are unlocked. With none, only the normal view is shown.
    /// Otherwise the setup bar is shown if at least one unlocked slot holds data, and an empty hint
    /// is shown if none does. Slot buttons past the unlocked count are disabled and greyed; for
    /// example, with 2 unlocked slots out of 3, only the third is greyed.
    /// </summary>
    private void CheckSlot()
    {
        int index = PlayerData.inst.playerCityData.GetSetMarchSlot();
        if (index == 0) {
            NGUITools.SetActive(panel.normal, true);
            NGUITools.SetActive(panel.hasSlot, false);
        }
        else {
            bool hasData = false;
            for(int i = 0; i < index;i++){
                var data = PlayerData.inst.playerCityData.GetMarchSetData(i + 1);
                if(data != null){
					hasData = true;
					break;
                }
            }

            NGUITools.SetActive(panel.marchBar.gameObject, hasData);
			NGUITools.SetActive(panel.emptyMarchData.gameObject,!hasData);

            for(int i = 0;i < panel.slots.Length;i++){
                if(i + 1 > index){
                    panel.slotBts[i].isEnabled = false;
                    GreyUtility.Grey(panel.slots[i]);
                }
            }
        }
    }
    public void OnSlot1Click(){
        OnSlotClick(1);
    }
    public void OnSlot2Click(){
        OnSlotClick(2);
    }
    public void OnSlot3Click(){
        OnSlotClick(3);
    }
    /// <summary>
    /// Applies a stored setup and does nothing for a slot beyond the unlocked count. The stored
    /// dragon choice is used only if the dragon is free or a phantom is active, and the cap is
    /// recomputed from it. Each troop type in list order then receives its stored count, limited to
    /// what the city owns and to the cap that is left. For example, with a cap of 1000 and stored
    /// counts A 700 and B 500, A gets 700 and B gets 300.
    /// </summary>
    public void OnSlotClick(int index) {
        int maxIndex = PlayerData.inst.playerCityData.GetSetMarchSlot();
        if(maxIndex < index){
            return;
        }
        var data = PlayerData.inst.playerCityData.GetMarchSetData(index);
        if(data != null)
        {
            var draonData = PlayerData.inst.dragonData;
            if (draonData != null) {
                if (draonData.MarchId <= 0 || DragonPhantomUtils.GetPhantomLeftTime() > 0) {
                    panel.dragonSlider.isSelected = data.isDragonIn;
                    _data.isDragonIn = data.isDragonIn;
                }
            }

            CalcTroopLimitCount();

            long comCount = _data.maxTroopCount;

            var command = data.troops;
            var orgCity = PlayerData.inst.playerCityData;
            var orgTroops = orgCity.cityTroops;
            for(int i = 0;i < panel.list.Count;i++){
                string id = panel.list[i].troopInfo.ID;
                if (command.ContainsKey(id))
                {
                    long count = command[id];

                    if (orgTroops.troops.ContainsKey(id))
                    {
                        //部队数量不够,以现有部队数量为准
                        count = Math.Min(count, orgTroops.troops[id]);
                    }

                    var left = comCount - count;
                    if(left <= 0)
                    {
                        count = comCount;
                    }
                    comCount = left;
                    panel.list[i].troopCount = count;
                }
                else
                {
                    // Troop types that the setup does not mention are cleared, so the setup
                    // replaces the whole selection rather than adding to it.
                    panel.list[i].troopCount = 0;
                }
            }
        }
        FreshTroopData();
        FreshButtons();
    }

    /// <summary>
    /// Sends the troop table through the march-system call for the march type. Every path passes
    /// the current dragon choice and registers a callback.
    /// </summary>
    void SendMarch(Hashtable troops) {
        switch (_data.marchType) {
            case MarchType.reinforce:
                GameEngine.Instance.marchSystem.StartReinforce(_data.targetLocation, troops, _data.isDragonIn,
                    OnStartMarchCallback);
                break;
            // Adding troops to a fortress or temple joins it only when the building belongs to the
            // player's alliance; otherwise the same troops are sent as a fortress or temple
            // attack.
            case MarchType.allianceFortressAddTroop:
					AllianceFortressData fortressData = DBManager.inst.DB_AllianceFortress.Get(_data.targetLocation.X,_data.targetLocation.Y);
					if(fortressData != null)
					{
						if(fortressData.allianceId == PlayerData.inst.allianceId)
						{
							GameEngine.Instance.marchSystem.StartJoinFortress(_data.targetLocation, troops, _data.isDragonIn,_data.isAcMarch, OnStartMarchCallback);
						}else{
							GameEngine.Instance.marchSystem.StartMarch(MarchType.fortressAttack, _data.targetLocation, troops, _data.isDragonIn,_data.isAcMarch, OnStartMarchCallback);
						}
					}
                break;
			case MarchType.fortressReinforce:
				GameEngine.Instance.marchSystem.StartJoinFortress(_data.targetLocation, troops, _data.isDragonIn,_data.isAcMarch, OnStartMarchCallback);
				break;
			case MarchType.wonderReinforce:
            case MarchType.wonderOccupy:
            case MarchType.wonderAddTroop:
            case MarchType.wonderTowerAddTroop:
				GameEngine.Instance.marchSystem.StartJoinWonder(_data.targetLocation, troops, _data.isDragonIn, OnStartMarchCallback);
				break;
			case MarchType.allianceTempleAddTroop:
					AllianceTempleData templeData = DBManager.inst.DB_AllianceTemple.Get(_data.targetLocation.X,_data.targetLocation.Y);
					if(templeData != null)
					{
						if(templeData.allianceId == PlayerData.inst.allianceId)
						{
							GameEngine.Instance.marchSystem.StartJoinTemple(_data.targetLocation, troops, _data.isDragonIn,_data.isAcMarch, OnStartMarchCallback);
						}
						else
						{
							GameEngine.Instance.marchSystem.StartMarch(MarchType.templeAttack, _data.targetLocation, troops, _data.isDragonIn,_data.isAcMarch, OnStartMarchCallback);
						}
					}
				break;
			case MarchType.templeReinforce:
				GameEngine.Instance.marchSystem.StartJoinTemple(_data.targetLocation, troops, _data.isDragonIn,_data.isAcMarch, OnStartMarchCallback);
				break;
		        case MarchType.joinRally:
		        case MarchType.joinGveRally:
		        case MarchType.joinRabRally:
				GameEngine.Instance.marchSystem.JoinRally(_data.rallyId, troops, _data.isDragonIn, OnStartMarchCallback);
                break;
		        // A positive bossIndex sends a GvE boss rally with its own callback. Otherwise a
		        // normal rally is sent with the chosen duration and the super-rally flag as 1 or
		        // 0.
		        case MarchType.startRally:
		        case MarchType.startGveRally:
	                //boss rally, start GvE rally, else start rally.
	                if (_data.bossIndex > 0)
						GameEngine.Instance.marchSystem.StartGvERally(_data.targetLocation, _data.bossIndex, troops, setTimeSecond[_data.rallyTimerIndex], _data.isDragonIn, OnStartGveRallyCallback);
					else
						GameEngine.Instance.marchSystem.StartRally(_data.targetLocation, troops, setTimeSecond[_data.rallyTimerIndex], _data.isDragonIn, _superRallyCheck ? 1 : 0,_data.isAcMarch, OnStartMarchCallback);
				break;
		        case MarchType.startRabRally:
					GameEngine.Instance.marchSystem.StartRabRally(_data.targetLocation, troops, setTimeSecond[_data.rallyTimerIndex], _data.isDragonIn, OnStartMarchCallback);
				break;
			default:
				GameEngine.Instance.marchSystem.StartMarch(_data.marchType, _data.targetLocation, troops, _data.isDragonIn,_data.isAcMarch, OnStartMarchCallback);
				break;
		}
	}

    /// <summary>
    /// Spreads all owned troops evenly over the free march slots. It clears the setup bar selection
    /// and does nothing when no slot is free. For example, with 8000 troops in total and 2 free
    /// slots, this march takes 4000, which is also capped at maxTroopCount. The ratio 0.5 then
    /// gives sliders holding 6000 and 2000 counts of 3000 and 1000.
    /// </summary>
    public void OnBoostButtonClick(){
		//防止黑屏
		int availableIndex = PlayerData.inst.playerCityData.marchSlot - DBManager.inst.DB_March.GetUsedMarchSlotCount(_data.isAcMarch);
        panel.marchBar.SelectedIndex = -1;
		if (availableIndex == 0) {
			return;
		}

        long totalTroopCount = 0;
        for (int i = 0; i < panel.list.Count; i++){
            totalTroopCount += panel.list[i].troopMaxCount;
        }

        long curTroopCount = Mathf.CeilToInt((float)totalTroopCount / availableIndex);
        if(curTroopCount > _data.maxTroopCount){
            curTroopCount = _data.maxTroopCount;
        }

        float per = curTroopCount / (float)totalTroopCount;

        totalTroopCount = 0;
        int curCount;
        for (int i = 0; i < panel.list.Count; i++) {
            curCount = Mathf.CeilToInt(per * panel.list[i].troopMaxCount);
            // Once adding a slider's share would reach the cap, that slider receives only the rest
            // of the cap and the loop stops.
            if (totalTroopCount + curCount < _data.maxTroopCount) {
                panel.list[i].troopCount = curCount;
                totalTroopCount += curCount;
            }
            else {
                panel.list[i].troopCount = _data.maxTroopCount - totalTroopCount;
                break;
            }
        }
        FreshTroopData();       
    }

    /// <summary>
    /// Works as a toggle. If anything is selected, every slider is cleared; otherwise the cap is
    /// filled in list order, each slider is maxed until the remainder fits into one slider. For
    /// example, with a cap of 1000 and sliders holding 600 and 800, the result is 600 and 400. It
    /// also clears the setup bar selection.
    /// </summary>
    public void OnQuickQueueClick()
    {
        long count = 0;
        long total = 0;
        panel.marchBar.SelectedIndex = -1;

        for (int i = 0; i < panel.list.Count; i++) {
            total += panel.list[i].troopCount;
        }
        if (total != 0) {
            for (int i = 0; i < panel.list.Count; i++) {
                panel.list[i].Zero();
            }
        } else {
            count = _data.maxTroopCount - total;
            for (int i = 0; i < panel.list.Count; i++) {
                if (count == 0)
                    break;

                if (panel.list[i].troopMaxCount - panel.list[i].troopCount == 0)
                    continue;

                if (panel.list[i].troopMaxCount - panel.list[i].troopCount < count) {
                    count -= panel.list[i].troopMaxCount - panel.list[i].troopCount;
                    panel.list[i].Max();
                } else {
                    panel.list[i].troopCount += count;
                    count = 0;
                    break;
                }
            }
        }
        FreshTroopData();
    }

    /// <summary>
    /// Handles the server reply to a march request. On success, a monster attack subtracts its
    /// energy cost from the HUD display. The reply is marked forced, and if it asks for
    /// confirmation the player can resend it through the PVP start-march port; the reply to that
    /// resend comes back to this same handler. A failure with that specific error code refreshes
    /// the target's map block, and every failure closes the dialog.
    /// </summary>
    public void OnStartMarchCallback(bool result, object orgData) {
        if (result) {
        	if (_data.marchType == MarchType.monsterAttack) {
        		UIManager.inst.publicHUD.heroMiniDlg.spiritController.Add((-_data.energyCost).ToString());
        	}
            Hashtable data;
            DatabaseTools.CheckAndParseOrgData(orgData, out data);
            if (data.ContainsKey("forced")) {
                data["forced"] = 1;
            } else {
                data.Add("forced", 1);
            }
            if (data.ContainsKey("confirm")) {
				UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter() {
					title = Utils.XLAT("id_uppercase_warning"),
					description = ScriptLocalization.Get("kingdom_occupy_warning_description",true),
					leftButtonText = ScriptLocalization.Get("id_uppercase_cancel",true),
					rightButtonText = ScriptLocalization.Get("id_uppercase_continue",true),
					leftButtonClickEvent = () => {
						UIManager.inst.CloseDlg();
					},
					setType = DoubleButtonPopup.SetType.DarkBgNoCloseSetting,
					rightButtonClickEvent = () => {
						MessageHub.inst.GetPortByAction("PVP:startMarch").SendRequest(data, OnStartMarchCallback, true);
					}
				});
            } else {
                UIManager.inst.CloseDlg();
            }
        }else {
            var dict = orgData as Hashtable;
            int errorCode;
            if (dict != null && dict.ContainsKey("errno")) {
                int.TryParse(dict["errno"].ToString(), out errorCode);
                switch (errorCode) {
                case 1200080:
                    Utils.RefreshBlock(_data.targetLocation);
                    break;
                default:
                    break;
                }
            }

            UIManager.inst.CloseDlg();
        }
    }

    /// <summary>
    /// Handles the reply to a GvE boss rally. On success the energy cost is shown as spent. If the
    /// server asks for confirmation, the reply is marked with force and can be resent to the GvE
    /// rally port, and that reply comes back to this handler. Without a confirmation request, and
    /// on any failure, the dialog closes.
    /// </summary>
    public void OnStartGveRallyCallback(bool result, object orgData){
        if (result) {
            UIManager.inst.publicHUD.heroMiniDlg.spiritController.Add((-_data.energyCost).ToString());
            Hashtable data;
            DatabaseTools.CheckAndParseOrgData(orgData, out data);
            if(data != null && data.ContainsKey("confirm")){
                data["force"] = 1;
                UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter() {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = ScriptLocalization.Get("march_gve_already_rallied_warning",true),
                    leftButtonClickEvent = () => {
                        UIManager.inst.CloseDlg();
                    },
                    rightButtonClickEvent = () => {
                        //再次发起集结
                        MessageHub.inst.GetPortByAction("Rally:startGveRally").SendRequest(data, OnStartGveRallyCallback, true);
                    }
                });
            }
            else{
                UIManager.inst.CloseDlg();
            }

        }
        else{
            UIManager.inst.CloseDlg();
        }
    }

    /// <summary>
    /// Rebinds the back and close buttons and a set of panel references from fixed child paths
    /// under this transform. If any of these paths is not found, Find returns null and reading its
    /// gameObject throws. Two child components also run their own Reset.
    /// </summary>
    public void Reset()
    {
        GameObject cachedGo = transform.Find("CommonFrame/Full_Screen_Title/Btn_Full_Screen_Back").gameObject;
        this.uiManagerPanel.BT_Back = cachedGo.GetComponent<UIButton>();
        cachedGo = transform.Find("CommonFrame/Full_Screen_Title/Btn_Full_Screen_Close").gameObject;
        this.uiManagerPanel.BT_Close = cachedGo.GetComponent<UIButton>();
        cachedGo = transform.Find("MarchContainer/RightPanel/TroopCountContainer/Value").gameObject;
        this.panel.troopCount = cachedGo.GetComponent<UILabel>();
        cachedGo = transform.Find("MarchContainer/RightPanel/TroopLoadContainer/Value").gameObject;
        this.panel.troopLoad = cachedGo.GetComponent<UILabel>();
        cachedGo = transform.Find("MarchContainer/RightPanel/TroopPowerContainer/Value").gameObject;
        this.panel.troopPower = cachedGo.GetComponent<UILabel>();
        cachedGo = transform.Find("MarchContainer/RightPanel/TroopLoadContainer/Icon").gameObject;
        this.panel.troopLoadIcon = cachedGo.GetComponent<UISprite>();
        cachedGo = transform.Find("MarchContainer/RightPanel/btn_march/MarchTime").gameObject;
        this.panel.marchTime = cachedGo.GetComponent<UILabel>();
        cachedGo = transform.Find("MarchContainer/RightPanel/btn_boost").gameObject;
        this.panel.BT_boost = cachedGo.GetComponent<UIButton>();
        cachedGo = transform.Find("MarchContainer/RightPanel/btn_quick_queue").gameObject;
        this.panel.BT_quickQueue = cachedGo.GetComponent<UIButton>();
        cachedGo = transform.Find("MarchContainer/RightPanel/btn_march").gameObject;
        this.panel.BT_march = cachedGo.GetComponent<UIButton>();
        cachedGo = transform.Find("MarchContainer/LeftPanel/List/DragonSlot").gameObject;
        this.panel.dragonSlider = cachedGo.GetComponent<DragonSlider>();
        this.panel.dragonSlider.Reset();
        cachedGo = transform.Find("MarchContainer/LeftPanel/TroopSlotOrg").gameObject;
        this.panel.orgTroopSlider = cachedGo.GetComponent<TroopSlider>();
        cachedGo = transform.Find("MarchContainer/LeftPanel/List").gameObject;
        this.panel.listParent = cachedGo.transform;
        cachedGo = transform.Find("MarchContainer/LeftPanel/NoTroops").gameObject;
        this.panel.NoTroosText = cachedGo.transform;
        cachedGo = transform.Find("Popups/PopupSuperRallySetTimeDlg").gameObject;
        this.panel.POPUP_SuperRallyTimerSet = cachedGo.GetComponent<RallyAllocTimePopup>();
        cachedGo = transform.Find("Popups/PopupRallySetTimeDlg").gameObject;
        this.panel.POPUP_RallyTimerSet = cachedGo.GetComponent<RallyAllocTimePopupWithoutSuperRally>();
        cachedGo = transform.Find("Popups/PopupReinforcement").gameObject;
        this.panel.POPUP_ReinforceCheck = cachedGo.GetComponent<ReinforceAllocPopup>();
        this.panel.POPUP_ReinforceCheck.Reset();
    }
}
