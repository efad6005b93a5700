/*
 * Lets the player pick how many of each troop type to send on a march. The available troops do not
 * come from the city garrison but from a pool built out of tower configuration and the caller's
 * troop budget. OnOpen copies the caller's Parameter into the shared Data object and marks it
 * uninitialised. OnShow then calls FreshPanel, which on its first pass clones one TroopSlider per
 * pool troop type, sorted by tier, and fills them with a default selection. Every later change (a
 * dragon toggle, a saved preset slot or a quick-fill button) rewrites slider counts and then calls
 * FreshTroopData to redraw the totals and the march button state. OnMarchButtonClick hands the
 * chosen troop table and dragon flag back through the caller's callback, while DoMarch and
 * SendMarch send the march request themselves and finish in OnStartMarchCallback or
 * OnStartGveRallyCallback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using I2.Loc;

using DB;
using UI;
using Merge.Event;

public class MerlinTowerMarchAllocDlg : Dialog
{
    /// <summary>
    /// Caller-supplied settings, read once in OnOpen and copied into Data. A desTroopCount below
    /// zero means no budget was given and becomes int.MaxValue.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        /// <summary>
        /// Target tile. For gather marches it is also looked up in the current map to find the
        /// resource tile.
        /// </summary>
        public Coordinate location;
        /// <summary>
        /// Decides which checks PrePopup runs, whether DoMarch shows the peace shield warning and
        /// which march system call SendMarch makes.
        /// </summary>
        public MarchAllocDlg.MarchType marchType;
        public System.Action<Hashtable, bool> confirmCallback;
        public bool isRally = false;
        public long rallyId = 0;
        public long targetUid;
        public long targetCityId;
        public int remainTime;
        public int maxTime;
        public int speed;
        public long towerId;
        public int bossIndex;
        /// <summary>
        /// Spirit cost subtracted from the HUD spirit display after a successful monster attack or
        /// GvE rally start.
        /// </summary>
        public int energyCost;

        /// <summary>
        /// Troop budget for this march. It sizes both the troop pool built by
        /// GetNoInhospiCityTroopsInfo and the selection limit. A negative value turns into
        /// int.MaxValue in OnOpen.
        /// </summary>
        public long desTroopCount = -1;
        public int desLoadCount = -1;
    }

    /// <summary>
    /// Mutable state shared by every refresh and event handler of the dialog, filled from Parameter
    /// in OnOpen.
    /// </summary>
    protected class Data
    {
        public bool isRally = false;
        /// <summary>
        /// Index into setTimeSecond that picks the rally wait time, so it must stay within 0 to 5.
        /// </summary>
        public int rallyTimerIndex = 0;
        /// <summary>
        /// Starts true, but OnOpen sets it false, so the first FreshPanel builds the slider list;
        /// PreCheck then sets it back to true.
        /// </summary>
        public bool isInited = true;

        /// <summary>
        /// Upper limit on the summed slider counts. CalcTroopLimitCount copies it from
        /// desTroopCount before each use.
        /// </summary>
        public long maxTroopCount;

        public long targetUid;
        public long targetCityId;
        public Coordinate targetLocation;
        public long tileOwnerId = 0;
        public long rallyId = 0;
        public int bossIndex;
        public int energyCost;
        public int remainTime;
        public int maxTime;
        public int speed;
        public long towerId;
        public MarchAllocDlg.MarchType marchType;

        /// <summary>
        /// Budget as it was on open, kept next to desTroopCount; the limit is taken from
        /// desTroopCount.
        /// </summary>
        public long orgDesTroopCount = -1;
        /// <summary>
        /// For gather marches this is the tile resource amount times resourceSize; for every other
        /// march type it is int.MaxValue.
        /// </summary>
        public long orgDesLoadCount;
        public long desTroopCount = -1;
        public TileType tileType;

        /// <summary>
        /// Per-unit load factor for the target tile's resource, read from game config with a
        /// per-type fallback when the key is missing. For an alliance super mine it follows the
        /// mine's building config to its resource type. A missing mine, a missing building config
        /// or an unknown type yields 1. Example: an ore tile holding 1000 with no ore_load entry
        /// gives orgDesLoadCount 1000 × 5 = 5000.
        /// </summary>
        public int resourceSize 
        { 
            get 
            {
                switch (this.tileType)
                {
                    case TileType.Resource1:
                    {
                        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("food_load");
                        return config != null ? config.ValueInt : 1;
                    }
                    case TileType.Resource2:
                    {
                        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("wood_load");
                        return config != null ? config.ValueInt : 1;
                    }
                    case TileType.Resource3:
                    {
                        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("ore_load");
                        return config != null ? config.ValueInt : 5;
                    }
                    case TileType.Resource4:
                    {
                        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("silver_load");
                        return config != null ? config.ValueInt : 20;
                    }
                    case TileType.PitMine:            
                    {
                        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("abyss_load");
                        return config != null ? config.ValueInt : 1;
                    }
                    case TileType.AllianceSuperMine:
                    {
                        var data = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(targetLocation);
                        if (data == null) return 1;
                        var config = ConfigManager.inst.DB_AllianceBuildings.Get(data.ConfigId);
                        if (config != null)
                        {
                            switch (config.ResourceType)
                            {
                                case "food":
                                    // These lookups read ValueInt from the config entry directly,
                                    // unlike the tile cases above, so they rely on the load keys
                                    // being present.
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
                    }
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Icon name that follows the same resource choice as resourceSize, including the super
        /// mine lookup. Any other tile, or a mine that can't be resolved, falls back to
        /// trading_icon.
        /// </summary>
        public string marchLoadSpriteName
        {
            get
            {
                switch (this.tileType)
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
                    {
                        var data = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(targetLocation);
                        if (data == null) return "trading_icon";
                        var config = ConfigManager.inst.DB_AllianceBuildings.Get(data.ConfigId);
                        if (config != null)
                        {
                            switch (config.ResourceType)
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
                    }
                    default:
                        return "trading_icon";
                }                   
            }
        }

        /// <summary>
        /// Fixed to attack, so calcType always resolves to dragonAttack and benefits always reads
        /// the attack entry.
        /// </summary>
        public string dragonType
        {
            get
            {
                return "attack";
            }
        }
        public ConfigBenefitCalc.CalcOption calcType
        {
            get
            {
                switch (this.dragonType)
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
        /// Dragon benefit values for dragonType, keyed by property internal ID. When any level of
        /// the dragon data is missing it returns a new empty dictionary, so callers only need
        /// ContainsKey before indexing.
        /// </summary>
        public Dictionary<long, float> benefits
        {
            get
            {
                if (PlayerData.inst.dragonData != null 
                    && PlayerData.inst.dragonData.benefits != null 
                    && PlayerData.inst.dragonData.benefits.datas != null 
                    && PlayerData.inst.dragonData.benefits.datas.ContainsKey(this.dragonType))
                {
                    return PlayerData.inst.dragonData.benefits.datas[this.dragonType];
                }
                return new Dictionary<long, float>();
            }
        }
        /// <summary>
        /// Whether the dragon joins the march. It switches the benefit calculations to calcType and
        /// is sent along with the troops.
        /// </summary>
        public bool isDragonIn = false;

        /// <summary>
        /// Remembered count per troop ID. It is kept across slider rebuilds in InitTroopList and is
        /// the fixed value OnTroopCountChanged restores.
        /// </summary>
        public class TroopData
        {
            public string troopId;
            public long troopCount;
        }
        public Dictionary<string, TroopData> troops = new Dictionary<string, TroopData>();
    }

    /// <summary>
    /// Inspector-wired widgets. list holds the sliders cloned from orgTroopSlider, in the same
    /// sorted order as the troop pool.
    /// </summary>
    [System.Serializable]
    protected class Panel
    {
        public UILabel troopCount;
        public UILabel troopPower;
        public UILabel marchTime;

        public UIButton BT_march;
        public DragonSlider dragonSlider;
        public TroopSlider orgTroopSlider;
        public Transform listParent;

        public List<TroopSlider> list = new List<TroopSlider>();

        /// <summary>
        /// Linear search by troop ID; returns null when no slider carries that ID.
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

    [SerializeField]
    Panel panel;
    System.Action<Hashtable, bool> confirmCallback;
    Data _data = new Data();

    /// <summary>
    /// Rally wait durations in seconds (5, 15, 30, 60, 120 and 240 minutes), indexed by
    /// rallyTimerIndex when a GvE or Rab rally is started.
    /// </summary>
    public static int[] setTimeSecond = new int[] { 5 * 60, 15 * 60, 30 * 60, 60 * 60, 120 * 60, 240 * 60 };

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // The cast result is dereferenced right away, so the dialog must be opened with this
        // Parameter type.
        Parameter param = orgParam as Parameter;

        this.confirmCallback = param.confirmCallback;

        this._data.targetUid = param.targetUid;
        this._data.targetCityId = param.targetCityId;
        this._data.targetLocation = param.location;
        this._data.marchType = param.marchType;
        this._data.rallyId = param.rallyId;
        this._data.bossIndex = param.bossIndex;
        this._data.tileType = TileType.None;
        this._data.energyCost = param.energyCost;
        this._data.remainTime = param.remainTime;
        this._data.speed = param.speed;
        this._data.maxTime = param.maxTime;
        this._data.towerId = param.towerId;

        // Only gather marches look at the tile, and the map source depends on whether the game is
        // in pit mode. When a tile is found, its type drives resourceSize and the load cap. If no
        // tile exists there, tileType stays None and orgDesLoadCount is left unchanged.
        if (this._data.marchType == MarchAllocDlg.MarchType.gather)
        {
            TileData tileData = null;
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode)
            {
                tileData = PitMapData.MapData.GetReferenceAt(param.location);
            }
            else
            {
                tileData = PVPMapData.MapData.GetReferenceAt(param.location);
            }
            if (tileData != null)
            {
                this._data.tileType = tileData.TileType;
                // Example: a silver tile holding 1000 with no silver_load config gives a load cap
                // of 1000 × 20 = 20000.
                this._data.orgDesLoadCount = tileData.Value * this._data.resourceSize;
            }
        }
        else
        {
            this._data.orgDesLoadCount = int.MaxValue;
        }

        // A given budget is used as is. A negative one means unlimited and becomes int.MaxValue,
        // which CalcTroopLimitCount then also copies into maxTroopCount.
        if (param.desTroopCount >= 0)
        {
            this._data.orgDesTroopCount = this._data.desTroopCount = param.desTroopCount;
        }
        else
        {
            this._data.orgDesTroopCount = this._data.desTroopCount = int.MaxValue;
        }

        // Makes the next FreshPanel rebuild the slider list and run the opening warnings.
        this._data.isInited = false;
        this.CheckSlot();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The slider's dragon toggle drives OnDragonSelectedChanged, which re-applies the limit
        // and redraws the selection.
        panel.dragonSlider.onDragonSelectedChanged += OnDragonSelectedChanged;
        this.FreshPanel();
    }
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    /// <summary>
    /// Redraws the whole dialog. On the first call after OnOpen it also builds the sliders, marks
    /// the data initialised and shows any blocking rally or reinforce warning.
    /// OnDefaultSuggestSelect then zeroes and refills every slider, so after any FreshPanel the
    /// sliders show the default fill rather than the counts restored a moment earlier.
    /// </summary>
    public void FreshPanel()
    {
        if (!this._data.isInited)
        {
            this.InitTroopList();
            this.PreCheck();
            this.PrePopup();
        }

        this.FreshDragonData();
        this.CalcTroopLimitCount();
        this.FreshLeftTroopCount();
        this.FreshTroopList();
        this.FreshTroopData();
        this.FreshButtons();

        this.OnDefaultSuggestSelect();

        this.FreshTroopData();
    }

    /// <summary>
    /// Rebuilds the slider list from the troop pool. Before destroying the old sliders it saves
    /// their counts into Data.troops, so troop IDs that still exist keep their remembered counts.
    /// New sliders start inactive; FreshTroopList activates them and loads their troop info and
    /// counts.
    /// </summary>
    public void InitTroopList()
    {
        if (panel.list.Count > 0)
        {
            for (int i = 0; i < panel.list.Count; ++i)
            {
                string troopID = panel.list[i].troopInfo.ID;
                if (this._data.troops.ContainsKey(troopID))
                {
                    // Only IDs already present in Data.troops get their count saved; a slider
                    // whose ID is missing there is destroyed without saving.
                    this._data.troops[troopID].troopCount = panel.list[i].troopCount;
                }
                UnityEngine.Object.Destroy(panel.list[i].gameObject);
            }
            panel.list.Clear();
        }
        // The pool is computed from tower configuration and desTroopCount, not from the city's
        // actual troops.
        DB.CityTroopsInfo cityTroopsInfo = GetNoInhospiCityTroopsInfo();

        if (cityTroopsInfo.troops == null)
            return;

        List<Unit_StatisticsInfo> troopInfoList = new List<Unit_StatisticsInfo>();
        foreach (var id in cityTroopsInfo.troops.Keys)
        {
            Unit_StatisticsInfo tempInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
            // Trap units are left out, and IDs without a statistics config entry are skipped.
            if (tempInfo != null && tempInfo.Type != "trap")
                troopInfoList.Add(tempInfo);
        }
        // Higher tiers come first, and within a tier lower Priority comes first. FreshTroopList
        // sorts with the same comparer, so slider i and pool entry i match.
        troopInfoList.Sort((Unit_StatisticsInfo a, Unit_StatisticsInfo b) =>
        {
            if (a.Troop_Tier == b.Troop_Tier)
                return a.Priority.CompareTo(b.Priority);
            else
                return b.Troop_Tier.CompareTo(a.Troop_Tier);
        });

        for (int i = 0; i < troopInfoList.Count; i++)
        {
            // Clones the template slider under listParent and stacks each one 250 units below the
            // previous. Names run troop_100, troop_101 and so on.
            GameObject obj = NGUITools.AddChild(panel.listParent.gameObject, panel.orgTroopSlider.gameObject);
            obj.name = "troop_" + (100 + i);
            obj.transform.localPosition = new Vector3(0, -250 * (i + 1), 0);

            // Only missing IDs get a new entry with count 0, so remembered counts survive a
            // rebuild.
            if (!this._data.troops.ContainsKey(troopInfoList[i].ID))
            {
                this._data.troops.Add(troopInfoList[i].ID, new Data.TroopData() { troopId = troopInfoList[i].ID });
            }
            TroopSlider ts = obj.GetComponent<TroopSlider>();
            panel.list.Add(ts);            
            obj.SetActive(false);
        }

        this.CalcTroopLimitCount();

        this.FreshTroopList();
    }

    /// <summary>
    /// The limit ignores the dragon and load capacity and is simply the troop budget.
    /// </summary>
    private void CalcTroopLimitCount()
    {
        this._data.maxTroopCount = this._data.desTroopCount;
    }

    /// <summary>
    /// Recomputes totals from the current slider counts and writes the troop count, power and march
    /// time labels, then updates the march button. Speed is taken per troop type through the
    /// benefit calculator, and the dragon's attack option is applied only when the dragon is in.
    /// </summary>
    public void FreshTroopData()
    {
        long load_percent_id = ConfigManager.inst.DB_Properties["prop_army_load_percent"].InternalID;

        DB.BenefitInfo benefit = DBManager.inst.DB_Local_Benefit.Get(load_percent_id);
        float benefitValue = 1;
        if (benefit != null)
        {
            benefitValue += benefit.total;
        }

        if (this._data.isDragonIn)
        {
            if (this._data.benefits != null && this._data.benefits.ContainsKey(load_percent_id))
            {
                benefitValue += this._data.benefits[load_percent_id];
            }
        }

        long totalTroopCount = 0;
        int totalLoadCount = 0;
        long totalPower = 0;
        float minSpeed = float.MaxValue;

        // PvE targets (monsters, the world boss and GvE rallies) get an extra calc_pve_speed pass
        // on top of the class speed.
        bool marchTargetEnableCache = this._data.marchType == MarchAllocDlg.MarchType.monsterAttack
                || this._data.marchType == MarchAllocDlg.MarchType.worldBossAttack
                || this._data.marchType == MarchAllocDlg.MarchType.startGveRally
                || this._data.marchType == MarchAllocDlg.MarchType.joinGveRally;

        for (int i = 0; i < panel.list.Count; i++)
        {
            ConfigBenefitCalc.UnitFinalStruct unitStruct = ConfigManager.inst.DB_BenefitCalc.GetUnitFinalData(panel.list[i].troopInfo.ID, ConfigBenefitCalc.UnitCalcType.Speed | ConfigBenefitCalc.UnitCalcType.Loads, ConfigBenefitCalc.CalcOption.none);
            float load = unitStruct.load;

            Unit_StatisticsInfo infoInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(panel.list[i].troopInfo.ID);

            totalTroopCount += panel.list[i].troopCount;

            // The benefit key is derived from the troop class ID by swapping the class_ prefix for
            // calc_ and appending _load, so class_x becomes calc_x_load.
            string benefitId = string.Format("{0}_load", panel.list[i].troopInfo.Troop_Class_ID.Replace("class_", "calc_"));
            long gatherCapacity = panel.list[i].troopInfo.GatherCapacity * panel.list[i].troopCount;
            totalLoadCount += Mathf.FloorToInt(ConfigManager.inst.DB_BenefitCalc.GetFinalData(gatherCapacity, benefitId, this._data.isDragonIn ? this._data.calcType : ConfigBenefitCalc.CalcOption.none));

            // Power is the sum of unit power times selected count across all sliders.
            totalPower = totalPower + panel.list[i].troopInfo.Power * panel.list[i].troopCount;

            float speed = ConfigManager.inst.DB_BenefitCalc.GetFinalData(infoInfo.Speed, string.Format("{0}_speed", panel.list[i].troopInfo.Troop_Class_ID.Replace("class_", "calc_")), this._data.isDragonIn ? this._data.calcType : ConfigBenefitCalc.CalcOption.none);
            if (marchTargetEnableCache)
            {
                speed = ConfigManager.inst.DB_BenefitCalc.GetFinalData(speed, "calc_pve_speed", this._data.isDragonIn ? this._data.calcType : ConfigBenefitCalc.CalcOption.none);
            }
            // The march moves at the speed of its slowest selected troop type. Types with a zero
            // count or zero speed are ignored, so with nothing selected minSpeed stays at
            // float.MaxValue.
            if (panel.list[i].troopCount != 0 && speed < minSpeed && speed != 0f)
            {
                minSpeed = speed;
            }
        }

        // CalcMarchTime is told to use a straight-line route for city attacks, rally starts and
        // reinforcements.
        bool isStraight = false;
        switch (_data.marchType)
        {
            case MarchAllocDlg.MarchType.cityAttack:
            case MarchAllocDlg.MarchType.startRabRally:
            case MarchAllocDlg.MarchType.startGveRally:
            case MarchAllocDlg.MarchType.startRally:
            case MarchAllocDlg.MarchType.reinforce:
                isStraight = true;
                break;
        }

        // World boss attacks scale the speed by an integer config factor. A result of zero or
        // below falls back to the unscaled speed.
        if(_data.marchType == MarchAllocDlg.MarchType.worldBossAttack)
        {
            var data = ConfigManager.inst.DB_GameConfig.GetData("attack_worldboss_marchspeed");
            if(data != null)
            {
                float temp = minSpeed;
                minSpeed = data.ValueInt * minSpeed;
                if (minSpeed <= 0)
                    minSpeed = temp;
            }
        }

        int time = DB.MarchData.CalcMarchTime(PlayerData.inst.CityData.Location, this._data.targetLocation, minSpeed, isStraight);
        time = 3;

        // Shows the selected total over the limit, each with thousands grouping; for example 1200
        // selected against a 5000 limit shows both numbers separated by a slash.
        panel.troopCount.text = string.Format("{0} / {1}", Utils.FormatThousands(totalTroopCount.ToString()), Utils.FormatThousands(this._data.maxTroopCount.ToString()));
        panel.troopPower.text = Utils.FormatThousands(totalPower.ToString());
        panel.marchTime.text = Utils.FormatTime(time, false, false, true);

        this.FreshButtons();
    }

    /// <summary>
    /// Shows the dragon slider in the fixed attack mode.
    /// </summary>
    public void FreshDragonData()
    {
        panel.dragonSlider.JustShow(this._data.dragonType);
    }

    // background function

    public void FreshTroopList()
    {
        // Fills the sliders built by InitTroopList with troop info, the pool amount as their
        // maximum and the remembered count from Data.troops. It relies on the same sort as
        // InitTroopList and on panel.list already holding one slider per pool entry. Pool entries
        // beyond the slider count are skipped.
        DB.CityTroopsInfo cityTroopsInfo = GetNoInhospiCityTroopsInfo();
        if (cityTroopsInfo.troops == null)
            return;

        List<Unit_StatisticsInfo> troopInfoList = new List<Unit_StatisticsInfo>();
        foreach (var id in cityTroopsInfo.troops.Keys)
        {
            Unit_StatisticsInfo tempInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
            if(tempInfo != null && tempInfo.Type != "trap")
                troopInfoList.Add(tempInfo);
        }
        troopInfoList.Sort((Unit_StatisticsInfo a, Unit_StatisticsInfo b) =>
        {
            if (a.Troop_Tier == b.Troop_Tier)
                return a.Priority.CompareTo(b.Priority);
            else
                return b.Troop_Tier.CompareTo(a.Troop_Tier);
        });
        for (int i = 0; i < troopInfoList.Count; i++)
        {
            // Every pool entry is positive, because GetNoInhospiCityTroopsInfo only adds counts
            // above zero, so each slider with a matching index is activated.
            if (cityTroopsInfo.troops[troopInfoList[i].ID] > 0 && panel.list.Count > i)
            {
                panel.list[i].gameObject.SetActive(true);

                TroopSlider ts = panel.list[i];
                ts.troopInfo = troopInfoList[i];
                ts.troopMaxCount = cityTroopsInfo.troops[troopInfoList[i].ID];
                ts.troopCount = this._data.troops[troopInfoList[i].ID].troopCount;
            }
        }
    }

    /// <summary>
    /// Gives each slider a target of its own count plus the unused part of the limit. Example: a
    /// limit of 1000 with sliders at 300 and 200 leaves 500 unused, so the targets are 800 and 700.
    /// </summary>
    private void FreshLeftTroopCount()
    {
        long allTroopCount = 0;
        for (int i = 0; i < panel.list.Count; i++)
        {
            allTroopCount += panel.list[i].troopCount;
        }
        long leftTroopCount = this._data.maxTroopCount - allTroopCount;

        for (int i = 0; i < panel.list.Count; i++)
        {
            panel.list[i].targetCount = panel.list[i].troopCount + leftTroopCount;
        }
    }

    /// <summary>
    /// The march button is enabled as soon as any slider holds troops and disabled when all are
    /// zero.
    /// </summary>
    public void FreshButtons()
    {
        for (int i = 0; i < panel.list.Count; i++)
        {
            if (panel.list[i].troopCount > 0)
            {
                panel.BT_march.isEnabled = true;
                return;
            }
        }
        panel.BT_march.isEnabled = false;
    }

    // on events

    public void OnTroopCountChanged(string troopId, int count)
    {

        // Holds slider counts at the value remembered in Data.troops. Any change to a different
        // count is pushed back onto the matching slider and a toast is shown. IDs not in
        // Data.troops are ignored. The search runs from the end and stops at the first slider with
        // that ID.
        if (this._data.troops.ContainsKey(troopId))
        {
            for (int i = panel.list.Count - 1; i >= 0; i--)
            {
                if (panel.list[i].troopInfo.ID == troopId)
                {
                    if (this._data.troops[troopId].troopCount != count)
                    {
                        panel.list[i].troopCount = this._data.troops[troopId].troopCount;
                        string precontent = Utils.XLAT("toast_tower_no_troop_number_change");
                        UIManager.inst.toast.Show(precontent);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the limit after the dragon flag flips. If the current selection exceeds the
    /// limit, OnQuickQueueClick runs, which zeroes every slider when any are selected rather than
    /// trimming them. Labels and slider targets are redrawn afterwards.
    /// </summary>
    public void OnDragonSelectedChanged(bool isSelected)
    {
        this._data.isDragonIn = isSelected;

        this.CalcTroopLimitCount();

        long allTroopCount = 0;
        for (int i = 0; i < panel.list.Count; i++)
        {
            allTroopCount += panel.list[i].troopCount;
        }

        if (allTroopCount > this._data.maxTroopCount)
        {
            this.OnQuickQueueClick();
        }

        this.FreshDragonData();
        this.FreshTroopData();
        this.FreshLeftTroopCount();
    }

    public void OnCityDataChanged(long cityId)
    {
        // Only the player's own city triggers a rebuild, and only while no tutorial is running.
        // The rebuild re-reads the pool and keeps the remembered counts.
        if (cityId == PlayerData.inst.cityId && !TutorialManager.Instance.IsRunning)
        {
            this.InitTroopList();
            this.FreshTroopData();
            this.FreshButtons();
        }
    }

    public void OnSlockSelectedIndex(int index)
    {
        // Converts a 0-based selection index to the 1-based slot number that OnSlotClick expects.
        this.OnSlotClick(index + 1);
    }

    public void OnGotoParadeGround()
    {
        // Closes the current dialog before dispatching the JSON action, which LinkerHub routes to
        // the parade ground building.
        UIManager.inst.CloseDlg(null);

        string action = "{\"classname\":\"LPFocusConstantBuilding\",\"content\":\"{\\\"buildingType\\\":\\\"PARADEGROUND\\\"}\"}";
        LinkerHub.Instance.Distribute(action);
    }

    public void OnDragonDataChanged(long dragonId)
    {
        // Only reacts to the player's own dragon (the ID equals the player uid). It re-applies the
        // current dragon flag so limits and labels follow the changed dragon data.
        if (dragonId == PlayerData.inst.uid)
        {
            OnDragonSelectedChanged(this._data.isDragonIn);
            this.FreshDragonData();
        }
    }

    /// <summary>
    /// Marks setup as done, so later FreshPanel calls skip the slider rebuild and the warning
    /// popups.
    /// </summary>
    private void PreCheck()
    {
        this._data.isInited = true;
    }

    /// <summary>
    /// For rally starts and reinforcements, asks the march system whether the target allows the
    /// action. On any result other than can, a single-button warning opens, and both its button and
    /// its close action go back to the previous dialog. GvE and Rab rallies show their own message
    /// when the player is already in a rally; every other result uses the march system's message.
    /// </summary>
    private void PrePopup()
    {
        switch (this._data.marchType)
        {
            case MarchAllocDlg.MarchType.startRally:
                {
                    March.MarchSystem.LocalMarchCheckType result = GameEngine.Instance.marchSystem.CanRally(this._data.targetLocation);
                    if (result != March.MarchSystem.LocalMarchCheckType.can)
                    {
                        UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                        {
                            title = Utils.XLAT("id_uppercase_warning"),
                            description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(result),
                            buttonClickEvent = () =>
                            {
                                UIManager.inst.BackToPreDlg();
                            },
                            closeButtonCallbackEvent = () =>
                            {
                                UIManager.inst.BackToPreDlg();
                            }
                        });
                    }
                }
                break;
            case MarchAllocDlg.MarchType.startGveRally:
                {
                    March.MarchSystem.LocalMarchCheckType result = GameEngine.Instance.marchSystem.CanRally(this._data.targetLocation);
                    if (result != March.MarchSystem.LocalMarchCheckType.can)
                    {
                        if (result == March.MarchSystem.LocalMarchCheckType.already_in_rally)
                        {
                            UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                            {
                                title = Utils.XLAT("id_uppercase_warning"),
                                description = Utils.XLAT("march_already_in_rally_warning"),
                                buttonClickEvent = () =>
                                {
                                    UIManager.inst.BackToPreDlg();
                                },
                                closeButtonCallbackEvent = () =>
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
                                description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(result),
                                buttonClickEvent = () =>
                                {
                                    UIManager.inst.BackToPreDlg();
                                },
                                closeButtonCallbackEvent = () =>
                                {
                                    UIManager.inst.BackToPreDlg();
                                }
                            });
                        }                        
                    }
                }
                break;
            case MarchAllocDlg.MarchType.startRabRally:
                {
                    March.MarchSystem.LocalMarchCheckType result = GameEngine.Instance.marchSystem.CanRally(this._data.targetLocation);
                    if (result != March.MarchSystem.LocalMarchCheckType.can)
                    {
                        if (result == March.MarchSystem.LocalMarchCheckType.already_in_rally)
                        {
                            UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                            {
                                title = Utils.XLAT("id_uppercase_warning"),
                                description = Utils.XLAT("alliance_portal_one_battle_at_a_time_warning"),
                                buttonClickEvent = () =>
                                {
                                    UIManager.inst.BackToPreDlg();
                                },
                                closeButtonCallbackEvent = () =>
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
                                description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(result),
                                buttonClickEvent = () =>
                                {
                                    UIManager.inst.BackToPreDlg();
                                },
                                closeButtonCallbackEvent = () =>
                                {
                                    UIManager.inst.BackToPreDlg();
                                }
                            });
                        }
                    }
                }
                break;
            case MarchAllocDlg.MarchType.reinforce:
            case MarchAllocDlg.MarchType.wonderReinforce:
                {
                    March.MarchSystem.LocalMarchCheckType result = GameEngine.Instance.marchSystem.CanReinforce(this._data.targetLocation);
                    if (result != March.MarchSystem.LocalMarchCheckType.can)
                    {
                        UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                        {
                            title = Utils.XLAT("id_uppercase_warning"),
                            description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(result),
                            buttonClickEvent = () =>
                            {
                                UIManager.inst.BackToPreDlg();
                            },
                            closeButtonCallbackEvent = () =>
                            {
                                UIManager.inst.BackToPreDlg();
                            }
                        });
                    }
                }
                break;
        }
    }

    private bool _isRallyReinforce()
    {
        return false;
    }

    /// <summary>
    /// Resets the limits to a reinforcement capacity: the load cap is removed and both budget
    /// fields are set to desReinforceCount. The selection is then cleared and refilled up to the
    /// new limit.
    /// </summary>
    private void OnReinforceCheckCallback(int desReinforceCount)
    {
        this._data.orgDesLoadCount = int.MaxValue;
        this._data.orgDesTroopCount = this._data.desTroopCount = desReinforceCount;

        this.CalcTroopLimitCount();
        OnDefaultSuggestSelect();
        this.FreshTroopData();
    }

    /// <summary>
    /// Default selection: clears every slider, then lets OnQuickQueueClick fill from the first
    /// slider (the highest tier) until the limit or the pool runs out.
    /// </summary>
    private void OnDefaultSuggestSelect()
    {
        this.CalcTroopLimitCount();

        for (int index = 0; index < panel.list.Count; index++)
        {
            panel.list[index].Zero();
        }

        this.OnQuickQueueClick();

        this.FreshTroopData();
    }

    // button callbacks

    public void SetRallyTimerIndex(int timerIndex)
    {
        // SendMarch reads setTimeSecond at this index for GvE and Rab rallies, so the index must
        // stay within its six entries.
        this._data.rallyTimerIndex = timerIndex;
    }

    public void OnCloseBtPress()
    {
        UIManager.inst.BackToPreDlg();
    }

    /// <summary>
    /// OnStart March
    /// </summary>
    public void OnMarchButtonClick()
    {
        // Collects every slider with a positive count as a troop ID to count entry; zero counts
        // are left out.
        Hashtable result = new Hashtable();
        for (int i = 0; i < panel.list.Count; i++)
        {
            if (panel.list[i].troopCount > 0)
            {
                result.Add(panel.list[i].troopInfo.ID, panel.list[i].troopCount);
            }
        }

        bool isDragonIn = this._data.isDragonIn;

        // The dialog does not send the march here. The caller's callback receives the troops and
        // the dragon flag, and the dialog closes whether or not a callback was set.
        if (this.confirmCallback != null)
        {
            this.confirmCallback(result, isDragonIn);
        }
        UIManager.inst.CloseDlg();
    }

    /// <summary>
    /// Sends the march directly from this dialog instead of going through the callback. A target in
    /// another kingdom (a different K) closes the dialog and shows an error blocker without
    /// sending.
    /// </summary>
    public void DoMarch()
    {
        Coordinate myLocation = PlayerData.inst.playerCityData.cityLocation;
        if (myLocation.K != _data.targetLocation.K)
        {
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

        Hashtable troops = new Hashtable();
        int i;
        for (i = 0; i < panel.list.Count; i++)
        {
            if (panel.list[i].troopCount > 0)
            {
                troops.Add(panel.list[i].troopInfo.ID, panel.list[i].troopCount);
            }
        }

        // Attacks, rally starts and joins, and wonder actions go through the peace shield warning
        // first, with SendMarch passed as its continuation. Every other march type is sent at
        // once.
        bool needCheck = false;
        switch (this._data.marchType)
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
                needCheck = true;
                break;
        }
        if (needCheck)
        {
            BoostManager.Instance.ShowPeaceShieldWarning(() => {
                SendMarch(troops);
            });
        }
        else
        {
            SendMarch(troops);
        }
    }

    /// <summary>
    /// Reads the number of march preset slots and scans slots 1 to slotCount for saved data,
    /// stopping at the first filled one. It returns at once when there are no slots.
    /// </summary>
    private void CheckSlot()
    {
        int slotCount = PlayerData.inst.playerCityData.GetSetMarchSlot();
        if (slotCount == 0)
        {
            return;
        }

        bool isHaveOldData = false;
        for (int i = 0; i < slotCount; ++i)
        {
            DB.CityData.MarchSetData data = PlayerData.inst.playerCityData.GetMarchSetData(i + 1);
            if (data != null)
            {
                isHaveOldData = true;
                break;
            }
        }
    }

    public void OnSlot1Click()
    {
        this.OnSlotClick(1);
    }

    public void OnSlot2Click()
    {
        this.OnSlotClick(2);
    }

    public void OnSlot3Click()
    {
        this.OnSlotClick(3);
    }

    /// <summary>
    /// Applies a saved preset. Slot numbers start at 1, and slots above the unlocked count are
    /// ignored. An empty slot leaves the sliders as they are, but the labels and button are still
    /// redrawn.
    /// </summary>
    public void OnSlotClick(int index)
    {
        int slotCount = PlayerData.inst.playerCityData.GetSetMarchSlot();
        if (slotCount < index)
        {
            return;
        }

        CityData.MarchSetData data = PlayerData.inst.playerCityData.GetMarchSetData(index);
        if (data != null)
        {
            // update isdragon
            DB.DragonData dragonData = PlayerData.inst.dragonData;
            // The preset's dragon flag is applied only when the dragon is not already on a march
            // (MarchId of zero or less).
            if (dragonData != null && dragonData.MarchId <= 0)
            {
                panel.dragonSlider.isSelected = data.isDragonIn;
                this._data.isDragonIn = data.isDragonIn;
            }
            this.CalcTroopLimitCount();
            long maxTroopCount = this._data.maxTroopCount;
            Dictionary<string, int> cacheData = data.troops;
            DB.CityTroopsInfo cityTroopsInfo = GetNoInhospiCityTroopsInfo();
            // Walks the sliders in order, clamping each preset count to the pool amount and then
            // to the remaining limit; troop types absent from the preset are set to 0. Example:
            // with a limit of 1000 and a preset of 600 then 700, the first slider gets 600,
            // leaving 400. The second would overflow the limit, so it gets the remaining 400.
            for (int i = 0; i < panel.list.Count; i++)
            {
                if (cacheData.ContainsKey(panel.list[i].troopInfo.ID))
                {
                    long cache = cacheData[panel.list[i].troopInfo.ID];
                    if (cityTroopsInfo.troops.ContainsKey(panel.list[i].troopInfo.ID))
                    {
                        cache = Math.Min(cache, cityTroopsInfo.troops[panel.list[i].troopInfo.ID]);
                    }
                    long temp = maxTroopCount - cache;
                    //overflow
                    if (temp <= 0)
                    {
                        cache = maxTroopCount;
                    }
                    maxTroopCount = temp;
                    panel.list[i].troopCount = cache;
                }
                else
                {
                    panel.list[i].troopCount = 0;
                }
            }
        }
        this.FreshTroopData();
        this.FreshButtons();
    }

    /// <summary>
    /// Builds the troop pool from the tower's player unit config instead of the city garrison, so
    /// the tower and its player unit entry must exist in config. The budget desTroopCount is split
    /// over the configured unit records by each record's share of the summed values, rounding up,
    /// and duplicate unit IDs are added together. Example: a budget of 1000 with three equal
    /// records gives ceil(333.33) = 334 each, 1002 in total. The pool can therefore slightly exceed
    /// the budget, while maxTroopCount still caps the selection at 1000.
    /// </summary>
    public DB.CityTroopsInfo GetNoInhospiCityTroopsInfo()
    {
        long towerId = _data.towerId;
        long troopCount = _data.desTroopCount;
        DB.CityTroopsInfo troopInfo = new DB.CityTroopsInfo();
        troopInfo.troops = new Dictionary<string, long>();
        MagicTowerMainInfo towerInfo = ConfigManager.inst.DB_MagicTowerMain.GetData(towerId);
        MagicTowerPlayerUnitInfo playerUnitInfo = ConfigManager.inst.DB_MagicTowerPlayerUnit.GetData(towerInfo.PlayerUnitId);
        if (playerUnitInfo.Units != null)
        {
            List<UnitGroup.UnitRecord> uList = playerUnitInfo.Units.GetUnitList();
            float totalValue = 0;
            for (int i = 0; i < uList.Count; i++)
            {
                var record = uList[i];
                totalValue += record.value;
            }
            for (int i = 0; i < uList.Count; i++)
            {
                var record = uList[i];
                Unit_StatisticsInfo unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(record.internalId);
                float percent = record.value / totalValue;
                // Because the count is rounded up, any record with a positive share gets at least
                // one troop when the budget is positive.
                int count = Mathf.CeilToInt(troopCount * percent);
                if (count > 0)
                {
                    if (!troopInfo.troops.ContainsKey(unitInfo.ID))
                        troopInfo.troops.Add(unitInfo.ID, count);
                    else
                        troopInfo.troops[unitInfo.ID] += count;
                }
            }
        }
        return troopInfo;
    }

    /// <summary>
    /// Routes the troop table to the march system call that matches the march type. Every call
    /// passes OnStartMarchCallback except the GvE rally branch. Rally starts use setTimeSecond at
    /// rallyTimerIndex as the wait time.
    /// </summary>
    private void SendMarch(Hashtable troops)
    {
        switch (this._data.marchType)
        {
            case MarchAllocDlg.MarchType.reinforce:
                GameEngine.Instance.marchSystem.StartReinforce(this._data.targetLocation, troops, this._data.isDragonIn, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.fortressReinforce:
                GameEngine.Instance.marchSystem.StartJoinFortress(this._data.targetLocation, troops, this._data.isDragonIn, false, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.wonderReinforce:
            case MarchAllocDlg.MarchType.wonderOccupy:
                GameEngine.Instance.marchSystem.StartJoinWonder(this._data.targetLocation, troops, this._data.isDragonIn, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.templeReinforce:
                GameEngine.Instance.marchSystem.StartJoinTemple(this._data.targetLocation, troops, this._data.isDragonIn, false, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.joinRally:
            case MarchAllocDlg.MarchType.joinGveRally:
            case MarchAllocDlg.MarchType.joinRabRally:
                GameEngine.Instance.marchSystem.JoinRally(this._data.rallyId, troops, this._data.isDragonIn, OnStartMarchCallback);
                break;
            case MarchAllocDlg.MarchType.startRally:
            case MarchAllocDlg.MarchType.startGveRally:
                // Both rally start types send only when a boss index is set, and then always as a
                // GvE rally; with bossIndex 0 nothing is sent.
                if (this._data.bossIndex > 0)
                {
                    GameEngine.Instance.marchSystem.StartGvERally(this._data.targetLocation, this._data.bossIndex, troops, setTimeSecond[this._data.rallyTimerIndex], this._data.isDragonIn, OnStartGveRallyCallback);
                }
                break;
            case MarchAllocDlg.MarchType.startRabRally:
                GameEngine.Instance.marchSystem.StartRabRally(this._data.targetLocation, troops, setTimeSecond[this._data.rallyTimerIndex], this._data.isDragonIn, OnStartMarchCallback);
                break;
            default:
                GameEngine.Instance.marchSystem.StartMarch(this._data.marchType, this._data.targetLocation, troops, this._data.isDragonIn, false, OnStartMarchCallback);
                break;
        }
    }

    /// <summary>
    /// Spreads the limit over troop types in proportion to each slider's maximum. With one slot,
    /// the squad size is the whole pool, capped at the limit. Example: maxima of 600 and 400 with a
    /// limit of 500 give a rate of 0.5. The first slider gets 300. The second would reach the
    /// limit, so it gets the remaining 200 and the loop stops, leaving any later sliders untouched.
    /// </summary>
    public void OnBoostButtonClick()
    {
        int slot = 1;
        long maxTroopCount = 0;
        for (int i = 0; i < panel.list.Count; i++)
        {
            maxTroopCount += panel.list[i].troopMaxCount;
        }

        long squadValue = Mathf.CeilToInt(maxTroopCount / (float)slot);
        if (squadValue > _data.maxTroopCount)
        {
            squadValue = _data.maxTroopCount;
        }

        float avgRate = squadValue / (float)maxTroopCount;
        maxTroopCount = 0;
        for (int i = 0; i < panel.list.Count; ++i)
        {
            int count = Mathf.CeilToInt(avgRate * panel.list[i].troopMaxCount);
            if (maxTroopCount + count < _data.maxTroopCount)
            {
                panel.list[i].troopCount = count;
                maxTroopCount += count;
            }
            else
            {
                panel.list[i].troopCount = _data.maxTroopCount - maxTroopCount;
                break;
            }
        }

        this.FreshTroopData();
    }

    /// <summary>
    /// Toggle behind the quick-fill button. With nothing selected, it fills sliders in list order,
    /// each up to its maximum, until the remaining limit is no larger than a slider's free room;
    /// that slider then takes exactly the rest. With anything selected, it clears all sliders.
    /// Example: a limit of 1000 with maxima of 600 and 700 maxes the first slider, leaving 400, and
    /// the second gets 400.
    /// </summary>
    public void OnQuickQueueClick()
    {
        long tempValue = 0;
        long allTroopCount = 0;
        for (int i = 0; i < panel.list.Count; i++)
        {
            allTroopCount += panel.list[i].troopCount;
        }

        if (allTroopCount == 0)
        {
            tempValue = this._data.maxTroopCount - allTroopCount;

            for (int i = 0; i < panel.list.Count; i++)
            {
                if (tempValue == 0)
                {
                    break;
                }

                if (panel.list[i].troopMaxCount - panel.list[i].troopCount != 0)
                {
                    if (panel.list[i].troopMaxCount - panel.list[i].troopCount < tempValue)
                    {
                        tempValue -= panel.list[i].troopMaxCount - panel.list[i].troopCount;
                        panel.list[i].Max();
                    }
                    else
                    {
                        panel.list[i].troopCount = panel.list[i].troopCount + tempValue;
                        tempValue = 0;
                        break;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < panel.list.Count; i++)
            {
                panel.list[i].Zero();
            }
        }

        this.FreshTroopData();
    }

    /// <summary>
    /// Handles the march system's reply. On success, monster attacks subtract energyCost from the
    /// HUD spirit display, and the reply data is copied with forced set to 1. When the reply
    /// carries confirm, a warning popup offers cancel, which closes the dialog, or continue, which
    /// resends the copied data through PVP:startMarch with this same callback. Without confirm, the
    /// dialog simply closes.
    /// </summary>
    public void OnStartMarchCallback(bool result, object orgData)
    {
        if (result)
        {
            if (this._data.marchType == MarchAllocDlg.MarchType.monsterAttack)
            {
                SpiritDecreaseController spiritController = UIManager.inst.publicHUD.heroMiniDlg.spiritController;
                spiritController.Add((-this._data.energyCost).ToString());
            }

            Hashtable copyData;
            DatabaseTools.CheckAndParseOrgData(orgData, out copyData);
            if (copyData.ContainsKey("forced"))
            {
                copyData["forced"] = 1;
            }
            else
            {
                copyData.Add("forced", 1);
            }
            if (copyData.ContainsKey("confirm"))
            {
                UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter()
                {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = ScriptLocalization.Get("kingdom_occupy_warning_description", true),
                    leftButtonText = ScriptLocalization.Get("id_uppercase_cancel", true),
                    rightButtonText = ScriptLocalization.Get("id_uppercase_continue", true),
                    leftButtonClickEvent = () =>
                    {
                        UIManager.inst.CloseDlg();
                    },
                    setType = DoubleButtonPopup.SetType.LonelyButton_PopupProtection,
                    rightButtonClickEvent = () =>
                    {
                        // copyData already carries forced = 1 from the step above, so the resend
                        // goes out with the reply's data plus the forced flag.
                        MessageHub.inst.GetPortByAction("PVP:startMarch").SendRequest(copyData, OnStartMarchCallback, true);
                    }
                });
            }
            else
            {
                UIManager.inst.CloseDlg();
            }
        }
        else
        {
            // On failure the dialog always closes. One specific errno also triggers a map block
            // refresh at the target location, and an errno that fails to parse counts as 0.
            var orgDataHashtable = orgData as Hashtable;
            if (orgDataHashtable != null)
            {
                if (orgDataHashtable.ContainsKey("errno"))
                {
                    int errno = 0;
                    int.TryParse(orgDataHashtable["errno"].ToString(), out errno);
                    switch (errno)
                    {
                        case 1200080:
                            Utils.RefreshBlock(this._data.targetLocation);
                            break;
                    }
                }
            }

            UIManager.inst.CloseDlg();
        }
    }

    /// <summary>
    /// Handles a GvE rally reply. On success, energyCost is always subtracted. If the reply carries
    /// confirm, force is set to 1 and the continue button resends through Rally:startGveRally with
    /// this callback. Otherwise, and on failure, the dialog closes.
    /// </summary>
    public void OnStartGveRallyCallback(bool result, object orgData)
    {
        if (result)
        {
            SpiritDecreaseController spiritController = UIManager.inst.publicHUD.heroMiniDlg.spiritController;
            spiritController.Add((-this._data.energyCost).ToString());

            Hashtable copyData;
            DatabaseTools.CheckAndParseOrgData(orgData, out copyData);
            if (copyData != null && copyData.ContainsKey("confirm"))
            {
                copyData["force"] = 1;
                UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter()
                {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = I2.Loc.ScriptLocalization.Get("march_gve_already_rallied_warning", true),
                    leftButtonClickEvent = () =>
                    {
                        UIManager.inst.CloseDlg();
                    },
                    rightButtonClickEvent = () =>
                    {
                        MessageHub.inst.GetPortByAction("Rally:startGveRally").SendRequest(copyData, OnStartGveRallyCallback, true);
                    }
                });
            }
            else
            {
                UIManager.inst.CloseDlg();
            }
        }
        else
        {
            UIManager.inst.CloseDlg();
        }
    }
}
