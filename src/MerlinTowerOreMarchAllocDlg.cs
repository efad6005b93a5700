/*
 * A troop-allocation dialog for a march on a Merlin Tower target. It lets the player pick unit
 * counts and a dragon option, then returns the choice to the caller. OnOpen copies the caller's
 * Parameter into the private Data, takes the troop cap from the tower user's capacity, and sets up
 * the preset-slot bar. OnShow subscribes to slider, popup and database events and calls
 * FreshPanel. The first FreshPanel after OnOpen builds one TroopSlider per city unit type and runs
 * the rally or reinforce pre-checks. Slider edits, dragon toggles, presets and quick-fill all
 * funnel into FreshLeftTroopCount, FreshTroopData and FreshButtons, which keep every slider within
 * Data.maxTroopCount and redraw the labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using March;
using UI;
using UnityEngine;
using I2.Loc;
using Newtonsoft.Json;

/// <summary>
/// Dialog that keeps the working state in _data and the caller's input in _parameter. Both are set
/// in OnOpen, which must run before OnShow triggers FreshPanel.
/// </summary>
public class MerlinTowerOreMarchAllocDlg : Dialog
{
    /// <summary>
    /// Input supplied by whoever opens the dialog; OnOpen copies most fields into Data, so later
    /// edits to this object do not reach the dialog.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        /// <summary>
        /// Invoked by OnMarchButtonClick with a Hashtable mapping unit id to a positive long count,
        /// plus whether the dragon goes along; the dialog closes right after.
        /// </summary>
        public System.Action<Hashtable, bool> confirmCallback;
        public Coordinate location;

        public MarchAllocDlg.MarchType marchType;
        /// <summary>
        /// 是否是行军
        /// </summary>
        public bool isRally;
        /// <summary>
        /// 集结Id
        /// </summary>
        public long rallyId;
        public long targetUid;
        public long targetCityId;

        public int remainTime;
        public int maxTime;
        public int speed;

        public int bossIndex;
        public int energyCost;

        /// <summary>
        /// -1 means no explicit troop cap. OnOpen overwrites this with the tower capacity before
        /// reading it.
        /// </summary>
        public long desTroopCount = -1;
        public int desLoadCount = -1;
    }

    /// <summary>
    /// Per-dialog mutable state. Slider objects are destroyed and rebuilt, but the counts stored
    /// here survive that, so a rebuild can restore the player's choices.
    /// </summary>
    protected class Data
    {
        /// <summary>
        /// Remembered selection for one unit type, keyed in Data.troops by troopId.
        /// </summary>
        public class TroopData
        {
            public string troopId;
            public long troopCount;
        }

        /// <summary>
        /// Starts true and is set to false by OnOpen. PreCheck sets it back to true, so
        /// InitTroopList, PreCheck and PrePopup run only on the first FreshPanel after each open.
        /// </summary>
        public bool isInited = true;
        /// <summary>
        /// 是否是行军
        /// </summary>
        public bool isRally = false;
        public int rallyTimerIndex = 0;
        /// <summary>
        /// 部队数量限制：包括武器厂制造和箱子带兵
        /// </summary>
        public long maxTroopCount = 0;
        /// <summary>
        /// 目标Uid
        /// </summary>
        public long targetUid;
        /// <summary>
        /// 目标cityid
        /// </summary>
        public long targetCityId;
        /// <summary>
        /// 目标坐标
        /// </summary>
        public Coordinate targetLocation;
        /// <summary>
        /// 目标Owner
        /// </summary>
        public long tileOwnerId;
        /// <summary>
        /// 集结Id
        /// </summary>
        public long rallyId;

        public int bossIndex;
        public int energyCost;

        public int remainTime;
        public int maxTime;
        public int speed;

        public MarchAllocDlg.MarchType marchType;

        /// <summary>
        /// 目标方需要采集的资源量 超过这个数量就发送不过去了
        /// 需要从tile上面取
        /// </summary>
        public long orgDesLoadCount;
        /// <summary>
        /// Both troop-limit fields are set together in OnOpen and OnReinforceCheckCallback.
        /// CalcTroopLimitCount copies desTroopCount into maxTroopCount, so the two stay equal after
        /// each recalculation.
        /// </summary>
        public long orgDesTroopCount = -1;
        public long desTroopCount = -1;

        /// <summary>
        /// 目标方类型
        /// </summary>
        public TileType tileType;

        /// <summary>
        /// Filled by InitTroopList with an entry for every displayed unit type. Entries are never
        /// removed, so a count chosen before a city refresh is restored when the slider list is
        /// rebuilt.
        /// </summary>
        public Dictionary<string, TroopData> troops = new Dictionary<string, TroopData>();
        /// <summary>
        /// Whether the dragon joins the march. It decides whether dragon benefits apply in
        /// FreshTroopData and is passed on in the confirm callback and in SendMarch.
        /// </summary>
        public bool isDragonIn = false;

        /// <summary>
        /// 每单位资源量
        /// </summary>
        public int resourceSize
        {
            // Per-unit multiplier for the tile's resource value. Plain resource tiles and PitMine
            // read a named game-config entry and fall back to a fixed default when it is missing
            // (1, 1, 5, 20, 1). For example, ore with no config entry gives 5.
            get
            {
                switch (tileType)
                {
                    case TileType.Resource1:
                        GameConfigInfo data1 = ConfigManager.inst.DB_GameConfig.GetData("food_load");
                        return data1 != null ? data1.ValueInt : 1;
                    case TileType.Resource2:
                        GameConfigInfo data2 = ConfigManager.inst.DB_GameConfig.GetData("wood_load");
                        return data2 != null ? data2.ValueInt : 1;
                    case TileType.Resource3:
                        GameConfigInfo data3 = ConfigManager.inst.DB_GameConfig.GetData("ore_load");
                        return data3 != null ? data3.ValueInt : 5;
                    case TileType.Resource4:
                        GameConfigInfo data4 = ConfigManager.inst.DB_GameConfig.GetData("silver_load");
                        return data4 != null ? data4.ValueInt : 20;
                    case TileType.PitMine:
                        GameConfigInfo data5 = ConfigManager.inst.DB_GameConfig.GetData("abyss_load");
                        return data5 != null ? data5.ValueInt : 1;
                    // An alliance super mine has no fixed type, so it is found by coordinate and
                    // its building config's ResourceType string picks the config key. An unknown
                    // type or a missing mine or config gives 1.
                    case TileType.AllianceSuperMine:
                        AllianceSuperMineData asm = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(targetLocation);
                        if(asm == null)
                        {
                            return 1;
                        }
                        // In this branch the ValueInt of the config entry is read directly, with
                        // no fallback default.
                        AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(asm.ConfigId);
                        if(staticInfo != null)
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
                                default:
                                    return 1;
                            }
                        }
                        return 1;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Icon for the load label, chosen by the same tile-type and super-mine lookup as
        /// resourceSize. Every unmatched case falls back to "trading_icon", which is also what the
        /// default TileType.None set in OnOpen produces.
        /// </summary>
        public string marchLoadSpriteName
        {
            get
            {
                switch (tileType)
                {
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
                        AllianceSuperMineData asm = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(targetLocation);
                        if(asm == null)
                        {
                            return "trading_icon";
                        }

                        AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(asm.ConfigId);
                        if(staticInfo != null)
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
                                default:
                                    return "trading_icon";
                            }
                        }

                        return "trading_icon";
                    default:
                        return "trading_icon";
                }
            }
        }

        /// <summary>
        /// Fixed at "attack", so calcType always resolves to dragonAttack and benefits always reads
        /// the "attack" entry.
        /// </summary>
        public string dragonType
        {
            get
            {
                return "attack";
            }
        }
        /// <summary>
        /// Maps the dragon type string to the benefit-calculation option used for the speed and
        /// load formulas in FreshTroopData; any string not listed gives none.
        /// </summary>
        public ConfigBenefitCalc.CalcOption calcType
        {
            get
            {
                switch (dragonType)
                {
                    case "gather":
                        return ConfigBenefitCalc.CalcOption.dragonGather;
                    case "attack":
                        return ConfigBenefitCalc.CalcOption.dragonAttack;
                    case "attack_monster":
                        return ConfigBenefitCalc.CalcOption.dragonAttackMonster;
                    case "defend":
                        return ConfigBenefitCalc.CalcOption.dragonDefense;
                    default:
                        return ConfigBenefitCalc.CalcOption.none;
                }
            }
        }

        /// <summary>
        /// Returns the dragon's benefit table for dragonType, keyed by property id. If any link in
        /// the player dragon data is null or the type is absent, it returns a new empty dictionary
        /// instead, so callers can test keys without null checks.
        /// </summary>
        public Dictionary<long, float> benefits
        {
            get
            {
                if (PlayerData.inst.dragonData != null && PlayerData.inst.dragonData.benefits != null &&
                    PlayerData.inst.dragonData.benefits.datas != null && PlayerData.inst.dragonData.benefits.datas.ContainsKey(dragonType))
                {
                    return PlayerData.inst.dragonData.benefits.datas[dragonType];
                }
                return new Dictionary<long, float>();
            }
        }
    }

    public enum MarchType
    {
        startRally = 0,
        joinRally = 1,
        startGveRally = 2,
        joinGveRally = 3,
        startRabRally = 4,
        joinRabRally = 5,

        reinforce = 6,
        cityAttack = 7,
        encampAttack = 8,
        gatherAttack = 9,

        fortressReinforce = 10,
        fortressAttack = 11,

        wonderAttack = 12,
        wonderReinforce = 13,
        wonderOccupy = 14,

        templeReinforce = 15,
        templeAttack = 16,

        allianceCityBuild = 17,
        gather = 18,
        encamp = 19,
        monsterAttack = 20,
        worldBossAttack = 21,

        miniWonderAttack = 22,
        dig = 23,
        digAttack = 24,
        merlinTrialsAttack = 25,
    }

    /// <summary>
    /// Serializable so Unity can wire the scene widgets into the panel field from the inspector.
    /// </summary>
    [Serializable]
    protected class Panel
    {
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
        public Transform listParent;
        public Transform NoTroosText;
        public List<TroopSlider> list = new List<TroopSlider>();
        public UIButtonBar marchBar;
        public GameObject emptyMarchData;

        public RallyAllocTimePopup POPUP_RallyTimerSet;
        public ReinforceAllocPopup POPUP_ReinforceCheck;

        public GameObject normal;
        public GameObject hasSlot;
        /// <summary>
        /// Linear search that returns the first slider whose unit id matches, or null when none
        /// does.
        /// </summary>
        public TroopSlider GetTroopSliderById(string troopId)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].troopInfo.ID == troopId)
                {
                    return list[i];
                }
            }
            return null;
        }
    }
    [SerializeField]
    private Panel panel;
    /// <summary>
    /// Created with the dialog and reused across opens; OnOpen overwrites its fields but keeps the
    /// troops dictionary.
    /// </summary>
    private Data _data = new Data();
    private Parameter _parameter;

    /// <summary>
    /// Rally waiting times in seconds, indexed by Data.rallyTimerIndex in SendMarch. For example,
    /// index 2 gives 1800 seconds, which is 30 minutes.
    /// </summary>
    public static int[] setTimeSecond = new int[] { 300, 900, 1800, 3600, 7200, 14400 };


    /// <summary>
    /// Copies the parameters into Data and works out the load and troop ceilings. It then marks the
    /// dialog uninitialised so the first FreshPanel builds the slider list, and ends by configuring
    /// the preset slots.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter tempParam = orgParam as Parameter;
        // The caller's desTroopCount is replaced by the tower user's capacity, truncated to int.
        // This value then becomes the troop cap through the branch below.
        tempParam.desTroopCount = (int)MerlinTowerPayload.Instance.UserData.capacity;
        _parameter = tempParam;

        _data.targetUid = tempParam.targetUid;
        _data.targetCityId = tempParam.targetCityId;
        _data.targetLocation = tempParam.location;
        _data.marchType = tempParam.marchType;
        _data.rallyId = tempParam.rallyId;
        _data.bossIndex = tempParam.bossIndex;
        // Reset on every open, so a non-gather march keeps TileType.None and the default icon and
        // multiplier.
        _data.tileType = TileType.None;

        _data.energyCost = tempParam.energyCost;
        _data.remainTime = tempParam.remainTime;
        _data.speed = tempParam.speed;
        _data.maxTime = tempParam.maxTime;

        // Provisional value; OnDefaultSuggestSelect decides the real dragon state during
        // FreshPanel.
        _data.isDragonIn = true;

        // Only gather marches have a load ceiling taken from the tile. For example, a tile value
        // of 100 at a multiplier of 5 gives orgDesLoadCount 500.
        if (_data.marchType == MarchAllocDlg.MarchType.gather)
        {
            TileData tileData = null;
            // The tile is read from whichever map the game is in, pit map or normal map. If no
            // tile exists at the location, the type stays None and the ceiling is left unchanged.
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode)
            {
                tileData = PitMapData.MapData.GetReferenceAt(tempParam.location);
            }
            else
            {
                tileData = PVPMapData.MapData.GetReferenceAt(tempParam.location);
            }
            if (tileData != null)
            {
                _data.tileType = tileData.TileType;
                _data.orgDesLoadCount = tileData.Value * _data.resourceSize;
            }
        }
        else
        {
            _data.orgDesLoadCount = int.MaxValue; //不是采集类型都不判断这个承载量
        }

        // A non-negative capacity becomes the troop cap directly; a negative one leaves the cap at
        // int.MaxValue, which means unlimited.
        if (tempParam.desTroopCount >= 0)
        {
            //如果传入了desTroopCount参数，则不需要再计算了，优先级最高
            _data.orgDesTroopCount = _data.desTroopCount = tempParam.desTroopCount;
        }
        else
        {
            _data.orgDesTroopCount = _data.desTroopCount = int.MaxValue;
        }

        // Must come after the fields above are set, because FreshPanel uses this flag to decide
        // whether to build the slider list.
        _data.isInited = false;

        // Presets depend on the city's slot count, not on the troop list, so they are set up once
        // per open.
        CheckSlot();
    }
    /// <summary>
    /// Subscribes every handler before FreshPanel, so changes raised during the refresh are already
    /// handled. OnHide removes the same five subscriptions.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        panel.dragonSlider.onDragonSelectedChanged += OnDragonSelectedChanged;
        panel.POPUP_RallyTimerSet.onSetTime += SetRallyTimerIndex;
        DBManager.inst.DB_City.onDataChanged += OnCityDataChanged;
        DBManager.inst.DB_Dragon.onDataChanged += OnDragonDataChanged;
        panel.marchBar.OnSelectedHandler += OnSlockSelectedIndex;
        FreshPanel();
    }
    /// <summary>
    /// Unsubscribes exactly what OnShow added, so a hidden dialog does not react to city, dragon,
    /// slider or preset events.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        panel.dragonSlider.onDragonSelectedChanged -= OnDragonSelectedChanged;
        panel.POPUP_RallyTimerSet.onSetTime -= SetRallyTimerIndex;
        panel.marchBar.OnSelectedHandler -= OnSlockSelectedIndex;
        DBManager.inst.DB_City.onDataChanged -= OnCityDataChanged;
        DBManager.inst.DB_Dragon.onDataChanged -= OnDragonDataChanged;
    }

    /// <summary>
    /// Full redraw. On the first pass after OnOpen it also builds the sliders and runs the
    /// pre-checks, then recomputes the cap, remaining counts and labels, and applies the default
    /// suggestion.
    /// </summary>
    public void FreshPanel()
    {
        // InitTroopList must run before PreCheck, because PreCheck flips isInited and later
        // refreshes would then skip the build.
        if (!_data.isInited)
        {
            InitTroopList();
            PreCheck();
            PrePopup();
        }
        FreshDragonData();
        CalcTroopLimitCount();
        FreshLeftTroopCount();
        FreshTroopList();
        FreshTroopData();
        FreshButtons();
        // Resets the selection to a fresh quick-fill, so it runs after the sliders and cap are
        // current. The FreshTroopData call that follows redraws the labels for the suggested
        // counts.
        OnDefaultSuggestSelect();
        FreshTroopData();
    }

    /// <summary>
    /// Rebuilds one hidden TroopSlider per non-trap unit type in the city, in display order. Counts
    /// from any previous sliders are saved into Data.troops first, so FreshTroopList can restore
    /// them.
    /// </summary>
    public void InitTroopList()
    {
        // Old sliders are unhooked before being destroyed, so OnTroopCountChanged is not called on
        // destroyed objects.
        if (panel.list.Count > 0)
        {
            for (int i = 0; i < panel.list.Count; i++)
            {
                string troopId = panel.list[i].troopInfo.ID;
                if (_data.troops.ContainsKey(troopId))
                {
                    _data.troops[troopId].troopCount = panel.list[i].troopCount;
                }
                panel.list[i].onValueChange -= OnTroopCountChanged;
                UnityEngine.Object.Destroy(panel.list[i].gameObject);
            }
            panel.list.Clear();
        }

        // The troop source holds only positive counts, so unit types the city has none of get no
        // slider.
        CityTroopsInfo cityTroop = GetNoInhospiCityTroopsInfo();
        if (cityTroop.troops == null)
        {
            return;
        }

        List<Unit_StatisticsInfo> troopInfoList = new List<Unit_StatisticsInfo>();
        foreach (string key in cityTroop.troops.Keys)
        {
            Unit_StatisticsInfo info = ConfigManager.inst.DB_Unit_Statistics.GetData(key);
            //陷阱不予显示
            if (info != null && info.Type != "trap")
            {
                troopInfoList.Add(info);
            }
        }
        // Higher tier first; within a tier, lower Priority first. For example, tier 3 priority 1,
        // tier 3 priority 2, then tier 1. FreshTroopList sorts the same way and pairs by index, so
        // both sorts must match.
        troopInfoList.Sort((Unit_StatisticsInfo a, Unit_StatisticsInfo b) =>
        {
            return (a.Troop_Tier == b.Troop_Tier) ? a.Priority.CompareTo(b.Priority) : b.Troop_Tier.CompareTo(a.Troop_Tier);
        });

        for (int i = 0; i < troopInfoList.Count; i++)
        {
            GameObject go = NGUITools.AddChild(panel.listParent.gameObject, panel.orgTroopSlider.gameObject);
            // Names start at troop_100 and each slider sits 250 units below the previous one.
            go.name = "troop_" + (100 + i).ToString();
            go.transform.localPosition = new Vector3(0, -250 * (i + 1), 0);
            // A new unit type gets a zero-count entry; an existing entry keeps its remembered
            // count.
            if (!_data.troops.ContainsKey(troopInfoList[i].ID))
            {
                _data.troops.Add(troopInfoList[i].ID, new Data.TroopData() {troopId = troopInfoList[i].ID});
            }
            TroopSlider component = go.GetComponent<TroopSlider>();
            component.onValueChange += OnTroopCountChanged;
            panel.list.Add(component);
            // Sliders start hidden; FreshTroopList shows and fills those whose unit the city still
            // has.
            go.SetActive(false);
        }

        // The "no troops" hint is shown only when no slider was created.
        panel.NoTroosText.gameObject.SetActive(panel.list.Count == 0);

        CalcTroopLimitCount();
        FreshTroopList();
    }

    /// <summary>
    /// 刷新部队容量
    /// </summary>
    private void CalcTroopLimitCount()
    {
        // 最大部队 = 期望值（带上限）
        _data.maxTroopCount = _data.desTroopCount;
    }

    /// <summary>
    /// Recomputes the selected count, power and travel time, and the tower gather amount shown as
    /// load, from the current slider counts. It ends by refreshing the march buttons.
    /// </summary>
    public void FreshTroopData()
    {
        long pid = ConfigManager.inst.DB_Properties["prop_army_load_percent"].InternalID;
        BenefitInfo benefit = DBManager.inst.DB_Local_Benefit.Get(pid);

        float load_percent = 1f;
        if (benefit != null)
        {
            load_percent += benefit.total;
        }

        if (_data.isDragonIn && _data.benefits != null && _data.benefits.ContainsKey(pid))
        {
            load_percent += _data.benefits[pid];
        }

        long unitCount = 0;
        long unitLoad = 0;
        long unitPower = 0;
        // Starts at float.MaxValue so the first valid unit speed replaces it. The march speed is
        // that of the slowest selected unit.
        float speed = float.MaxValue;
        // PvE targets (monster, world boss, GvE rally) apply the extra calc_pve_speed benefit to
        // each unit's speed.
        bool useSpeed = _data.marchType == MarchAllocDlg.MarchType.monsterAttack || _data.marchType == MarchAllocDlg.MarchType.worldBossAttack ||
                        _data.marchType == MarchAllocDlg.MarchType.startGveRally || _data.marchType == MarchAllocDlg.MarchType.joinGveRally;
        for (int i = 0; i < panel.list.Count; i++)
        {
            ConfigBenefitCalc.UnitFinalStruct unitData2 = ConfigManager.inst.DB_BenefitCalc.GetUnitFinalData(panel.list[i].troopInfo.ID, ConfigBenefitCalc.UnitCalcType.Marching, ConfigBenefitCalc.CalcOption.none);
            float load_one = unitData2.load;
            var statistics = ConfigManager.inst.DB_Unit_Statistics.GetData(panel.list[i].troopInfo.ID);

            // Count and power add up count times per-unit value over all sliders, including those
            // at zero.
            unitCount += panel.list[i].troopCount;
            string calcLoadType = string.Format("{0}_load", panel.list[i].troopInfo.Troop_Class_ID.Replace("class_", "calc_"));
            long capcity = (panel.list[i].troopInfo.GatherCapacity * panel.list[i].troopCount);
            unitLoad += Mathf.FloorToInt(ConfigManager.inst.DB_BenefitCalc.GetFinalData(capcity, calcLoadType, _data.isDragonIn ? _data.calcType : ConfigBenefitCalc.CalcOption.none));
            unitPower += panel.list[i].troopInfo.Power * panel.list[i].troopCount;

            float speed_one = ConfigManager.inst.DB_BenefitCalc.GetFinalData(statistics.Speed,
                string.Format("{0}_speed", panel.list[i].troopInfo.Troop_Class_ID.Replace("class_", "calc_")), _data.isDragonIn ? _data.calcType : ConfigBenefitCalc.CalcOption.none);
            if(useSpeed)
            {
                speed_one = ConfigManager.inst.DB_BenefitCalc.GetFinalData(speed_one, "calc_pve_speed", _data.isDragonIn ? _data.calcType : ConfigBenefitCalc.CalcOption.none);
            }
            // A unit counts toward the minimum only if some of it is selected and its speed is
            // non-zero. For example, speeds 30 and 20 with both selected give 20.
            if (panel.list[i].troopCount != 0 && speed_one < speed && speed_one != 0)
            {
                speed = speed_one;
            }
        }

        //先获取急速的值
        bool isCalcRespeed = false;
        // These march types pass true to CalcMarchTime as its final argument.
        if (_data.marchType == MarchAllocDlg.MarchType.cityAttack || _data.marchType == MarchAllocDlg.MarchType.startRabRally
            || _data.marchType == MarchAllocDlg.MarchType.startGveRally || _data.marchType == MarchAllocDlg.MarchType.startRally || _data.marchType == MarchAllocDlg.MarchType.reinforce)
        {
            isCalcRespeed = true;
        }

        // A world boss attack multiplies the speed by an integer config value. If the product is
        // zero or negative, the unscaled speed is kept.
        if(_data.marchType == MarchAllocDlg.MarchType.worldBossAttack)
        {
            GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("attack_worldboss_marchspeed");
            if(info != null)
            {
                float orgSpeed = speed;
                speed = info.ValueInt * speed;
                if(speed <= 0)
                {
                    speed = orgSpeed;
                }
            }
        }

        //基于此处获取任意两个的时间
        int marchTime = DB.MarchData.CalcMarchTime(PlayerData.inst.CityData.Location, _data.targetLocation, speed, isCalcRespeed);
        marchTime = 3;
        // The load label does not use unit capacity. It shows what the tower gathers, computed
        // from the tower payload.
        UserMerlinTowerData towerUserData = MerlinTowerPayload.Instance.UserData;
        MagicTowerMainInfo towerMainInfo = towerUserData.CurrentTowerMainInfo;
        MerlinKingdomData kingdomData = MerlinTowerPayload.Instance.KingdomData;
        long gatherSeconds = kingdomData.LeftTime;
        int gatherSpeed = towerMainInfo.Speed;
        int gatherTime = towerMainInfo.GratherTime;
        // Gathering lasts the shorter of the kingdom's remaining time and the tower's gather time.
        // For example, 600 s left and a 300 s gather time at speed 10 give 3000.
        gatherSeconds = System.Math.Min(gatherSeconds, gatherTime);
        // Shows the selected total against the cap as "selected / max", with thousands formatting.
        panel.troopCount.text = string.Format("{0} / {1}", Utils.FormatThousands(unitCount.ToString()), Utils.FormatThousands(_data.maxTroopCount.ToString()));
        long gatherAmount = gatherSeconds * gatherSpeed;
        panel.troopLoad.text = Utils.FormatThousands(gatherAmount.ToString());
        panel.troopLoadIcon.spriteName = _data.marchLoadSpriteName;
        panel.troopPower.text = Utils.FormatThousands(unitPower.ToString());
        string timeStr = Utils.FormatTime(marchTime, false, false, true);
        panel.marchTime.text = panel.marchTime2.text = timeStr;
        FreshButtons();
    }


    public void FreshDragonData()
    {
        panel.dragonSlider.JustShow(_data.dragonType);
    }

    /// <summary>
    /// Shows and fills the sliders for the city's current troops. It rebuilds the same sorted list
    /// as InitTroopList and pairs entries with sliders by index.
    /// </summary>
    public void FreshTroopList()
    {
        // The troop source is rebuilt from city data on every call, so maximum counts follow any
        // change in the city.
        var cityTroop = GetNoInhospiCityTroopsInfo();
        if (cityTroop.troops == null)
        {
            return;
        }
        List<Unit_StatisticsInfo> troopInfoList = new List<Unit_StatisticsInfo>();
        foreach (string key in cityTroop.troops.Keys)
        {
            Unit_StatisticsInfo info = ConfigManager.inst.DB_Unit_Statistics.GetData(key);
            //陷阱不予显示
            if (info != null && info.Type != "trap")
            {
                troopInfoList.Add(info);
            }
        }
        troopInfoList.Sort((Unit_StatisticsInfo a, Unit_StatisticsInfo b) =>
        {
            return (a.Troop_Tier == b.Troop_Tier) ? a.Priority.CompareTo(b.Priority) : b.Troop_Tier.CompareTo(a.Troop_Tier);
        });
        for (int i = 0; i < troopInfoList.Count; i++)
        {
            // The panel.list.Count check keeps the index in range when the city now has more unit
            // types than there are sliders. Missing ones appear after the next InitTroopList.
            if (cityTroop.troops[troopInfoList[i].ID] > 0 && panel.list.Count > i)
            {
                panel.list[i].gameObject.SetActive(true);
                var c = panel.list[i];
                c.troopInfo = troopInfoList[i];
                c.troopMaxCount = cityTroop.troops[troopInfoList[i].ID];
                // Restores the remembered count kept in Data.troops, which InitTroopList saved
                // before the rebuild.
                c.troopCount = _data.troops[troopInfoList[i].ID].troopCount;
            }
        }
    }

    /// <summary>
    /// 重刷剩余部队量
    /// </summary>
    private void FreshLeftTroopCount()
    {
        // Each slider's targetCount is its own count plus the unused cap. For example, with a cap
        // of 1000 and sliders at 300 and 200, 500 remain, so the targets are 800 and 700.
        long addedCount = 0;
        for (int j = 0; j < panel.list.Count; j++)
        {
            addedCount += panel.list[j].troopCount;
        }
        long leftCount = _data.maxTroopCount - addedCount;

        for (int j = 0; j < panel.list.Count; j++)
        {
            panel.list[j].targetCount = panel.list[j].troopCount + leftCount;
        }
    }

    /// <summary>
    /// The march buttons are enabled as soon as any slider is above zero, and disabled when every
    /// slider is zero or there are none.
    /// </summary>
    public void FreshButtons()
    {
        for (int i = 0; i < panel.list.Count; i++)
        {
            if (panel.list[i].troopCount > 0)
            {
                panel.BT_march.isEnabled = true;
                panel.BT_march2.isEnabled = true;
                return;
            }
        }
        panel.BT_march.isEnabled = false;
        panel.BT_march2.isEnabled = false;
    }

    /// <summary>
    /// Called by a slider after its value changes. If the new total exceeds the cap, the changed
    /// slider is pulled back by the excess. The call then updates the other sliders' targets and
    /// the labels.
    /// </summary>
    public void OnTroopCountChanged(string troopId, long count)
    {
        long total = 0;
        for (int i = 0; i < panel.list.Count; i++)
        {
            total += panel.list[i].troopCount;
        }

        if (total > _data.maxTroopCount)
        {
            // desTroopCount equals maxTroopCount after CalcTroopLimitCount, so this is the excess.
            // For example, with a cap of 1000, A at 600 and B raised to 500, the excess is 100 and
            // B drops to 400.
            var reduceCount = total - _data.desTroopCount;

            for (int i = panel.list.Count - 1; i >= 0; i--)
            {
                if (panel.list[i].troopInfo.ID == troopId)
                {
                    panel.list[i].troopCount -= reduceCount;
                    break;
                }
            }

            total = _data.maxTroopCount;
        }

        FreshLeftTroopCount();
        FreshTroopData();
        FreshButtons();
    }

    /// <summary>
    /// Handles the dragon toggle. It recomputes the cap and redraws with or without dragon
    /// benefits. If the current total is over the cap, it calls OnQuickQueueClick, which with a
    /// non-zero total clears every slider.
    /// </summary>
    public void OnDragonSelectedChanged(bool isSelected)
    {
        _data.isDragonIn = isSelected;
        CalcTroopLimitCount();
        long total = 0;
        for (int i = 0; i < panel.list.Count; i++)
        {
            total += panel.list[i].troopCount;
        }

        if (total > _data.maxTroopCount)
        {
            OnQuickQueueClick();
        }
        FreshDragonData();
        FreshTroopData();
        FreshLeftTroopCount();
    }

    /// <summary>
    /// Rebuilds the sliders only for the player's own city and not while the tutorial runs. Counts
    /// are preserved through Data.troops.
    /// </summary>
    public void OnCityDataChanged(long cityId)
    {
        if (cityId == PlayerData.inst.cityId && !TutorialManager.Instance.IsRunning)
        {
            InitTroopList();
            FreshTroopData();
            FreshButtons();
        }
    }

    /// <summary>
    /// The preset bar reports a 0-based index, while slots are numbered from 1.
    /// </summary>
    public void OnSlockSelectedIndex(int index)
    {
        OnSlotClick(index+1);
    }

    /// <summary>
    /// Closes the dialog and sends a link request whose JSON has classname LPFocusConstantBuilding
    /// and, as content, an escaped JSON string naming the parade ground building type.
    /// </summary>
    public void OnGotoParadeGround()
    {
        UIManager.inst.CloseDlg(null);
        // The doubled braces are literal braces in string.Format, so the template yields a JSON
        // object with two string fields.
        const string fmt = "{{\"classname\":\"{0}\",\"content\":\"{1}\"}}";
        const string LPFocusConstantBuilding = "LPFocusConstantBuilding";
        var content = "{\\\"buildingType\\\":\\\"PARADEGROUND\\\"}";
        string jsonStr = string.Format(fmt, LPFocusConstantBuilding, content);
        LinkerHub.Instance.Distribute(jsonStr);
    }

    /// <summary>
    /// Reacts only to the player's own dragon, identified by the player uid. It reapplies the
    /// current dragon choice, which recomputes the cap and redraws.
    /// </summary>
    public void OnDragonDataChanged(long dragonId)
    {
        if(dragonId == PlayerData.inst.uid)
        {
            OnDragonSelectedChanged(_data.isDragonIn);
            FreshDragonData();
        }
    }


    /// <summary>
    /// Marks one-time setup as done, so later FreshPanel calls skip the slider build and
    /// pre-popups.
    /// </summary>
    private void PreCheck()
    {
        _data.isInited = true;
    }

    /// <summary>
    /// Runs once per open. Rally and reinforce marches are checked with the march system. A failed
    /// check shows a warning whose buttons return to the previous dialog; a passing check opens the
    /// rally-timer popup or the reinforce-count popup.
    /// </summary>
    private void PrePopup()
    {
        if (_data.marchType == MarchAllocDlg.MarchType.startRally)
        {
            March.MarchSystem.LocalMarchCheckType checkResult = GameEngine.Instance.marchSystem.CanRally(_data.targetLocation, false);
            // Any result other than positive is treated as a failure, and its message text comes
            // from the march system.
            if (checkResult != March.MarchSystem.LocalMarchCheckType.positive)
            {
                UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(checkResult),
                    buttonClickEvent = delegate ()
                    {
                        UIManager.inst.BackToPreDlg();
                    },
                    closeButtonCallbackEvent = delegate ()
                    {
                        UIManager.inst.BackToPreDlg();
                    }
                });
            }
            else
            {
                // A successful rally check opens the timer popup. Its onSetTime event, subscribed
                // in OnShow, stores the chosen index used by SendMarch.
                panel.POPUP_RallyTimerSet.ShowPopup(0, 4);
            }
        }
        else if (_data.marchType == MarchAllocDlg.MarchType.startGveRally)
        {
            March.MarchSystem.LocalMarchCheckType checkResult = GameEngine.Instance.marchSystem.CanRally(_data.targetLocation, false);
            if (checkResult != March.MarchSystem.LocalMarchCheckType.positive)
            {
                // GvE rallies show a dedicated message when the player is already in a rally;
                // other failures use the generic message.
                if (checkResult == March.MarchSystem.LocalMarchCheckType.already_in_rally)
                {
                    UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                    {
                        title = Utils.XLAT("id_uppercase_warning"),
                        description = Utils.XLAT("march_already_in_rally_warning"),
                        buttonClickEvent = delegate ()
                        {
                            UIManager.inst.BackToPreDlg();
                        },
                        closeButtonCallbackEvent = delegate ()
                        {
                            UIManager.inst.BackToPreDlg();
                        }
                    });
                }
                else
                {
                    UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                    {
                        title = Utils.XLAT("id_uppercase_warning"),
                        description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(checkResult),
                        buttonClickEvent = delegate ()
                        {
                            UIManager.inst.BackToPreDlg();
                        },
                        closeButtonCallbackEvent = delegate ()
                        {
                            UIManager.inst.BackToPreDlg();
                        }
                    });
                }
            }
            else
            {
                panel.POPUP_RallyTimerSet.ShowPopup(0, 4);
            }
        }
        else if (_data.marchType == MarchAllocDlg.MarchType.startRabRally)
        {
            March.MarchSystem.LocalMarchCheckType checkResult = GameEngine.Instance.marchSystem.CanRally(_data.targetLocation, false);
            if (checkResult != March.MarchSystem.LocalMarchCheckType.positive)
            {
                if (checkResult == March.MarchSystem.LocalMarchCheckType.already_in_rally)
                {
                    UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                    {
                        title = Utils.XLAT("id_uppercase_warning"),
                        description = Utils.XLAT("alliance_portal_one_battle_at_a_time_warning"),
                        buttonClickEvent = delegate ()
                        {
                            UIManager.inst.BackToPreDlg();
                        },
                        closeButtonCallbackEvent = delegate ()
                        {
                            UIManager.inst.BackToPreDlg();
                        }
                    });
                }
                else
                {
                    UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                    {
                        title = Utils.XLAT("id_uppercase_warning"),
                        description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(checkResult),
                        buttonClickEvent = delegate ()
                        {
                            UIManager.inst.BackToPreDlg();
                        },
                        closeButtonCallbackEvent = delegate ()
                        {
                            UIManager.inst.BackToPreDlg();
                        }
                    });
                }
            }
            else
            {
                panel.POPUP_RallyTimerSet.ShowPopup(0, 2);
            }
        }
        else if (_data.marchType == MarchAllocDlg.MarchType.reinforce || _data.marchType == MarchAllocDlg.MarchType.wonderReinforce)
        {
            March.MarchSystem.LocalMarchCheckType checkResult = GameEngine.Instance.marchSystem.CanReinforce(_data.targetLocation, false);
            if (checkResult != March.MarchSystem.LocalMarchCheckType.positive)
            {
                UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(checkResult),
                    buttonClickEvent = delegate ()
                    {
                        UIManager.inst.BackToPreDlg();
                    },
                    closeButtonCallbackEvent = delegate ()
                    {
                        UIManager.inst.BackToPreDlg();
                    }
                });
            }
            else
            {
                // The popup gets the target data from Data and calls OnReinforceCheckCallback with
                // the allowed troop count.
                panel.POPUP_ReinforceCheck.Show(new ReinforceAllocPopup.Data()
                {
                    targetUid = _data.targetUid,
                    targetLocation = _data.targetLocation,
                    targetCityId = _data.targetCityId,
                    tileOwnerId = _data.tileOwnerId,
                    OnPopupCallback = OnReinforceCheckCallback
                });
            }
        }
    }

    private bool _isRallyReinforce()
    {
        return false;
    }

    /// <summary>
    /// Applies the reinforce capacity as the new troop cap, lifts the load ceiling, and re-runs the
    /// default suggestion so the selection fits the new cap.
    /// </summary>
    private void OnReinforceCheckCallback(long desReinforceCount)
    {
        _data.orgDesLoadCount = int.MaxValue;
        _data.orgDesTroopCount = _data.desTroopCount = desReinforceCount;

        CalcTroopLimitCount();
        OnDefaultSuggestSelect();

        FreshTroopData();
    }

    /// <summary>
    /// Default selection: the dragon is selected whenever dragon data exists and the game is not in
    /// DragonKnight mode. Every slider is then zeroed so that OnQuickQueueClick sees a zero total
    /// and fills up to the cap.
    /// </summary>
    private void OnDefaultSuggestSelect()
    {
        if (PlayerData.inst.dragonData != null && GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.DragonKnight)
        {
            panel.dragonSlider.isSelected = _data.isDragonIn = true;
        }
        else
        {
            panel.dragonSlider.isSelected = _data.isDragonIn = false;
        }

        CalcTroopLimitCount();

        // Zeroing first matters: OnQuickQueueClick clears instead of filling when any slider is
        // above zero.
        for (int i = 0; i < panel.list.Count; i++)
        {
            panel.list[i].Zero();
        }

        OnQuickQueueClick();
        FreshTroopData();
    }

    /// <summary>
    /// Stores the index chosen in the rally-timer popup; SendMarch looks it up in setTimeSecond.
    /// </summary>
    public void SetRallyTimerIndex(int timerIndex)
    {
        _data.rallyTimerIndex = timerIndex;
    }


    public void OnCloseBtPress()
    {
        UIManager.inst.BackToPreDlg(null);
    }

    /// <summary>
    /// Collects every positive slider count into a Hashtable keyed by unit id and gives it, with
    /// the dragon flag, to the caller's callback. The dialog closes whether or not a callback was
    /// set.
    /// </summary>
    public void OnMarchButtonClick()
    {
        Hashtable troops = new Hashtable();
        for (int i = 0; i < panel.list.Count; i++)
        {
            if (panel.list[i].troopCount > 0)
            {
                troops.Add(panel.list[i].troopInfo.ID, panel.list[i].troopCount);
            }
        }
        bool isDragonIn = _data.isDragonIn;
        if (_parameter.confirmCallback != null)
        {
            _parameter.confirmCallback(troops, isDragonIn);
        }

        UIManager.inst.CloseDlg(null);
    }


    /// <summary>
    /// 实际发送行军指令
    /// </summary>
    public void DoMarch()
    {
        // Sends the march itself, without the confirm callback. It first stops if the target is in
        // another kingdom, then adds a peace-shield warning step for hostile march types before
        // SendMarch.
        CityData city = PlayerData.inst.playerCityData;
        Coordinate cityPos;
        cityPos.K = city.cityLocation.K;
        cityPos.X = city.cityLocation.X;
        cityPos.Y = city.cityLocation.Y;
        // 如果同服不允许一基地外玩家互相行军
        if (cityPos.K != _data.targetLocation.K)
        {
            // On a kingdom mismatch the dialog closes and a confirmation blocker shows the
            // localized exception; no march is sent.
            UIManager.inst.CloseDlg(null);
            UIManager.inst.ShowSystemBlocker(typeof(CommonBlocker).Name, new CommonBlocker.Parameter()
            {
                type = CommonBlocker.CommonBlockerType.confirmation,
                displayType = CommonBlocker.TypeOfDisplay.TYPE_CONFIRMATION_BOTH,
                title = Utils.XLAT("exception_title"),
                buttonEventText = Utils.XLAT("exception_button"),
                descriptionText = ScriptLocalization.Get("exception_1200200", true),
                buttonEvent = null
            });
            return;
        }

        // Only units with a positive count are included, so the request never lists zero entries.
        Hashtable troops = new Hashtable();
        for (int i = 0; i < panel.list.Count; i++)
        {
            if (panel.list[i].troopCount > 0)
            {
                troops.Add(panel.list[i].troopInfo.ID, panel.list[i].troopCount);
            }
        }

        // These types can break the player's peace shield. For them, SendMarch runs only through
        // the continuation given to ShowPeaceShieldWarning.
        bool showPeaceWar = false;
        switch (_data.marchType)
        {
            case MarchAllocDlg.MarchType.cityAttack:
            case MarchAllocDlg.MarchType.encampAttack:
            case MarchAllocDlg.MarchType.gatherAttack:
            case MarchAllocDlg.MarchType.fortressAttack:
            case MarchAllocDlg.MarchType.wonderAttack:
            case MarchAllocDlg.MarchType.wonderReinforce:
            case MarchAllocDlg.MarchType.wonderOccupy:
            case MarchAllocDlg.MarchType.templeAttack:
            case MarchAllocDlg.MarchType.miniWonderAttack:
            case MarchAllocDlg.MarchType.digAttack:
            case MarchAllocDlg.MarchType.startRally:
            case MarchAllocDlg.MarchType.joinRally:
                showPeaceWar = true;
                break;
            default:
                break;
        }


        if (showPeaceWar)
        {
            BoostManager.Instance.ShowPeaceShieldWarning(delegate ()
            {
                SendMarch(troops);
            });
        }
        else
        {
            SendMarch(troops);
        }
    }

    /// <summary>
    /// With no preset slots the plain layout is shown. Otherwise the preset bar is shown if at
    /// least one slot holds saved data, and slot buttons beyond the city's slot count are disabled
    /// and greyed.
    /// </summary>
    private void CheckSlot()
    {
        int maxCount = PlayerData.inst.playerCityData.GetSetMarchSlot();
        if(maxCount == 0)
        {
            NGUITools.SetActive(panel.normal, true);
            NGUITools.SetActive(panel.hasSlot, false);
        }
        else
        {
            // This flag is true when at least one saved preset exists. That case
            // shows the bar, and the empty hint is shown only when no preset exists.
            bool hasData = false;
            for(int i = 0; i < maxCount; ++i)
            {
                var data = PlayerData.inst.playerCityData.GetMarchSetData(i + 1);
                if (data != null)
                {
                    hasData = true;
                    break;
                }
             }

            NGUITools.SetActive(panel.marchBar.gameObject, hasData);
            NGUITools.SetActive(panel.emptyMarchData.gameObject, !hasData);
            // For example, with 3 slot buttons and 2 unlocked slots, only the third is disabled
            // and greyed.
            for(int i = 0; i < panel.slots.Length; ++i)
            {
                if (i + 1 > maxCount)
                {
                    panel.slotBts[i].isEnabled = false;
                    GreyUtility.Grey(panel.slots[i]);

                }
            }

            
        }

    }

    public void OnSlot1Click()
    {
        OnSlotClick(1);
    }
    public void OnSlot2Click()
    {
        OnSlotClick(2);
    }
    public void OnSlot3Click()
    {
        OnSlotClick(3);
    }
    /// <summary>
    /// Applies saved preset number index (1-based). Each saved count is limited to what the city
    /// holds and then to the cap still left, in slider order. Units not in the preset are set to
    /// zero.
    /// </summary>
    public void OnSlotClick(int index)
    {
        var slotCount = PlayerData.inst.playerCityData.GetSetMarchSlot();
        // Indexes above the unlocked slot count are ignored, but labels and buttons are still
        // refreshed below.
        if (slotCount < index)
        {
            return;
        }

        var data = PlayerData.inst.playerCityData.GetMarchSetData(index);
        if (data != null)
        {
            var dragonData = PlayerData.inst.dragonData;
            // The preset's dragon choice is applied only when the player has a dragon and its
            // MarchId is not positive; otherwise the current dragon choice stays.
            if(dragonData != null && dragonData.MarchId <= 0)
            {
                panel.dragonSlider.isSelected = data.isDragonIn;
                _data.isDragonIn = data.isDragonIn;
            }

            CalcTroopLimitCount();
            long maxCount = _data.maxTroopCount;

            Dictionary<string, int> troops = data.troops;
            var cityTroops = GetNoInhospiCityTroopsInfo();
            for (int i = 0; i < panel.list.Count; ++i)
            {
                if (troops.ContainsKey(panel.list[i].troopInfo.ID))
                {
                    long count = troops[panel.list[i].troopInfo.ID];
                    if (cityTroops.troops.ContainsKey(panel.list[i].troopInfo.ID))
                    {
                        count = Math.Min(count, cityTroops.troops[panel.list[i].troopInfo.ID]);
                    }

                    // Runs the remaining cap down slider by slider. For example, with a cap of
                    // 1000 and presets A 700 and B 500, A gets 700 with 300 left, and B is cut to
                    // 300.
                    var subCount = maxCount - count;
                    if (subCount <= 0)
                    {
                        count = maxCount;
                    }

                    maxCount = subCount;
                    panel.list[i].troopCount = count;
                }
                else
                {
                    panel.list[i].troopCount = 0;
                }
            }
        }

        FreshTroopData();
        FreshButtons();
    }

    /// <summary>
    /// Copies the city's total troops into a new CityTroopsInfo that keeps only positive counts.
    /// Callers get a fresh dictionary they can read without touching city data, and its troops
    /// field is never null.
    /// </summary>
    public CityTroopsInfo GetNoInhospiCityTroopsInfo()
    {
        var city = PlayerData.inst.playerCityData;
        var oCityTroops = city.totalTroops;
        var newCityTroops = new CityTroopsInfo();

        newCityTroops.troops = new Dictionary<string, long>();
        List<string> removeKeys = new List<string>();
        foreach (string key in oCityTroops.troops.Keys)
        {
            var count = oCityTroops.troops[key];
            long healTroopCount = count;
            // Zero or negative counts are skipped, so every entry in the result is above zero.
            // FreshTroopList relies on this.
            if (healTroopCount <= 0)
            {
                continue;
            }

            if (!newCityTroops.troops.ContainsKey(key))
            {
                newCityTroops.troops.Add(key, healTroopCount);
            }
            else
            {
                newCityTroops.troops[key] += healTroopCount;
            }
        }
        return newCityTroops;
    }

    /// <summary>
    /// Sends the request that matches the march type; each request reports back to
    /// OnStartMarchCallback or, for GvE rallies, OnStartGveRallyCallback.
    /// </summary>
    private void SendMarch(Hashtable troops)
    {
        switch (_data.marchType)
        {
            case MarchAllocDlg.MarchType.reinforce:
                GameEngine.Instance.marchSystem.StartReinforce(_data.targetLocation, troops, _data.isDragonIn, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.fortressReinforce:
                GameEngine.Instance.marchSystem.StartJoinFortress(_data.targetLocation, troops, _data.isDragonIn, false, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.wonderReinforce:
            case MarchAllocDlg.MarchType.wonderOccupy:
                GameEngine.Instance.marchSystem.StartJoinWonder(_data.targetLocation, troops, _data.isDragonIn, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.templeReinforce:
                GameEngine.Instance.marchSystem.StartJoinTemple(_data.targetLocation, troops, _data.isDragonIn, false, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.joinRally:
            case MarchAllocDlg.MarchType.joinGveRally:
            case MarchAllocDlg.MarchType.joinRabRally:
                GameEngine.Instance.marchSystem.JoinRally(_data.rallyId, troops, _data.isDragonIn, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.startRally:
            case MarchAllocDlg.MarchType.startGveRally:
                // Sends a GvE rally with the boss index and chosen wait time when bossIndex is
                // positive.
                if (_data.bossIndex > 0)
                {
                    GameEngine.Instance.marchSystem.StartGvERally(_data.targetLocation, _data.bossIndex, troops, setTimeSecond[_data.rallyTimerIndex], _data.isDragonIn, OnStartGveRallyCallback);
                }
                break;
            case MarchAllocDlg.MarchType.startRabRally:
                // The rally wait time is setTimeSecond at the stored timer index. For example,
                // index 0 gives 300 seconds.
                GameEngine.Instance.marchSystem.StartRabRally(_data.targetLocation, troops, setTimeSecond[_data.rallyTimerIndex], _data.isDragonIn, OnStartMarchCallback);
                break;
            default:
                GameEngine.Instance.marchSystem.StartMarch(_data.marchType, _data.targetLocation, troops, _data.isDragonIn, false, OnStartMarchCallback);
                break;
        }
    }

    private void ShowAnimation()
    {
        UIManager.inst.BackToPreDlg(null);
    }

    private void ShowResult()
    {
    }


    /// <summary>
    /// Fills every slider in proportion to its maximum, scaled so the total fits the cap. The last
    /// slider that would reach the cap gets only the remainder.
    /// </summary>
    public void OnBoostButtonClick()
    {
        int half = 1;
        long total = 0;
        for (int i = 0; i < panel.list.Count; i++)
        {
            total += panel.list[i].troopMaxCount;
        }
        // With half at 1, the target is the total of all available troops, capped at
        // maxTroopCount.
        long subTroopCount = Mathf.CeilToInt(total / (float)half);
        if (subTroopCount > _data.maxTroopCount)
        {
            subTroopCount = _data.maxTroopCount;
        }
        float progress = subTroopCount / (float)total;

        total = 0;
        for (int i = 0; i < panel.list.Count; i++)
        {
            // Each share is rounded up. For example, maximums of 600 and 400 with a cap of 500
            // give progress 0.5; A gets 300, and B's 200 would reach 500, so B takes the remainder
            // of 200.
            int l = Mathf.CeilToInt(progress * panel.list[i].troopMaxCount);
            if (total + l < _data.maxTroopCount)
            {
                panel.list[i].troopCount = l;
                total += l;
            }
            else
            {
                panel.list[i].troopCount = _data.maxTroopCount - total;
                break;
            }
        }
        FreshTroopData();
    }

    /// <summary>
    /// Toggle: if anything is selected it clears every slider; otherwise it fills sliders in
    /// display order, highest tier first, until the cap is used.
    /// </summary>
    public void OnQuickQueueClick()
    {
        long maxAdd = 0;
        long total = 0;
        // Any quick action clears the preset-bar highlight, since the selection no longer matches
        // a saved preset.
        panel.marchBar.SelectedIndex = -1;
        for (int i = 0; i < panel.list.Count; i++)
        {
            total += panel.list[i].troopCount;
        }
        //再次点击清零
        if (total != 0)
        {
            // A second press clears the selection; the early return skips the fill loop.
            for (int i = 0; i < panel.list.Count; i++)
            {
                panel.list[i].Zero();
            }
            FreshTroopData();
            return;
        }
        else
        {
            maxAdd = _data.maxTroopCount - total;
        }

        // Each slider is maxed while the room left exceeds its gap; the first slider whose gap
        // covers the rest gets the remainder. For example, a cap of 1000 with maximums 600 and 700
        // gives 600 and 400.
        for (int i = 0; i < panel.list.Count; i++)
        {
            if (maxAdd == 0)
            {
                break;
            }

            // Sliders already at their maximum are skipped without using any of the remaining
            // room.
            if (panel.list[i].troopMaxCount - panel.list[i].troopCount == 0)
            {
                continue;
            }
            if (panel.list[i].troopMaxCount - panel.list[i].troopCount < maxAdd)
            {
                maxAdd -= panel.list[i].troopMaxCount - panel.list[i].troopCount;
                panel.list[i].Max();
            }
            else
            {
                panel.list[i].troopCount += maxAdd;
                maxAdd = 0;
                break;
            }
        }
        FreshTroopData();
    }


    #region 回调消息
    /// <summary>
    /// Result handler for march requests. On success it may ask the player to confirm and resend
    /// the request with forced set, routing the reply back here. On failure it refreshes the target
    /// tile for one error code. Every path that does not wait on a popup closes the dialog.
    /// </summary>
    public void OnStartMarchCallback(bool result, object orgData)
    {
        if (result)
        {
            // Monster attacks show the energy cost as a negative change in the spirit HUD.
            if (_data.marchType == MarchAllocDlg.MarchType.monsterAttack)
            {
                SpiritDecreaseController controller = UIManager.inst.publicHUD.heroMiniDlg.spiritController;
                controller.Add((-_data.energyCost).ToString());
            }

            Hashtable data;
            DatabaseTools.CheckAndParseOrgData(orgData, out data);

            // Adds or overwrites forced=1 so the request can be resent unchanged if the player
            // confirms.
            if (data.ContainsKey("forced"))
            {
                data["forced"] = 1;
            }
            else
            {
                data.Add("forced", 1);
            }

            // A "confirm" key means the server wants approval. Cancel closes the dialog, and
            // continue resends the request to the same handler.
            if (data.ContainsKey("confirm"))
            {
                UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter()
                {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = ScriptLocalization.Get("kingdom_occupy_warning_description", true),
                    leftButtonText = ScriptLocalization.Get("id_uppercase_cancel", true),
                    rightButtonText = ScriptLocalization.Get("id_uppercase_continue", true),
                    leftButtonClickEvent = delegate ()
                    {
                        UIManager.inst.CloseDlg(null);
                    },
                    setType = DoubleButtonPopup.SetType.SetAll,
                    rightButtonClickEvent = delegate ()
                    {
                        // The resent reply comes back through this same method. It closes the
                        // dialog unless the server asks for confirmation again.
                        MessageHub.inst.GetPortByAction("PVP:startMarch").SendRequest(data,
                                new System.Action<bool, object>(OnStartMarchCallback), true);
                    }
                });
            }
            else
            {
                UIManager.inst.CloseDlg(null);
            }
        }
        else
        {
            // errno may arrive in any form that prints as a number; a value that does not parse
            // stays 0 and matches no case.
            Hashtable retData = orgData as Hashtable;
            if (retData != null && retData.ContainsKey("errno"))
            {
                int errno = 0;
                int.TryParse(retData["errno"].ToString(), out errno);

                switch (errno)
                {
                    // Refreshes the target tile so the map matches the server's state before the
                    // dialog closes.
                    case 1200080: // 对象不存在
                        Utils.RefreshBlock(_data.targetLocation);
                        break;
                }
            }

            UIManager.inst.CloseDlg(null);
        }
    }

    /// <summary>
    /// Result handler for GvE rally requests. On success it shows the energy cost. If the server
    /// asks for confirmation, it sets force=1 and offers a resend that routes back here; otherwise
    /// the dialog closes.
    /// </summary>
    public void OnStartGveRallyCallback(bool result, object orgData)
    {
        if (result)
        {
            SpiritDecreaseController controller = UIManager.inst.publicHUD.heroMiniDlg.spiritController;
            controller.Add((-_data.energyCost).ToString());

            Hashtable data;
            DatabaseTools.CheckAndParseOrgData(orgData, out data);
            // Unlike the march handler, the parsed data is checked for null before the confirm key
            // is looked up.
            if (data != null && data.ContainsKey("confirm"))
            {
                data["force"] = 1;
                UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter()
                {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = ScriptLocalization.Get("march_gve_already_rallied_warning", true),
                    leftButtonClickEvent = delegate ()
                    {
                        UIManager.inst.CloseDlg(null);
                    },
                    rightButtonClickEvent = delegate ()
                    {
                        MessageHub.inst.GetPortByAction("Rally:startGveRally").SendRequest(data,
                            new System.Action<bool, object>(OnStartGveRallyCallback), true);
                    }
                });
            }
            else
            {
                UIManager.inst.CloseDlg(null);
            }
        }
        else
        {
            UIManager.inst.CloseDlg(null);
        }
    }

    #endregion


}
