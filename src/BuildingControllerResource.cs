/**************************************************
 * 
 * 建筑控制器:资源建筑
 * 
 * 
 * **************************************************/

using UnityEngine;
using UI;
using System.Collections;
using System.Collections.Generic;
using System;
using DB;
using I2.Loc;

public class BuildingControllerResource : BuildingControllerNew
{
    /// <summary>
    /// The four resource kinds; rt picks per kind the config keys, HUD counter, icon, boost item,
    /// sound and effect used throughout.
    /// </summary>
    public enum ResType
    {
        Wood = 0,
        Ore = 1,
        Food = 2,
        Silver = 3,
    }
    public ResType rt;
    /// <summary>
    /// Angle in degrees between neighbouring effect bullets in the collection fan.
    /// </summary>
    public float angle = 10f;
    /// <summary>
    /// Reused rotation matrix that turns the base flight direction for each bullet.
    /// </summary>
    Matrix4x4 _offsetMatrix = new Matrix4x4();
    /// <summary>
    /// Amount a building must hold before its collect button in the circle menu becomes enabled;
    /// UpdateUI uses the same 1.0 as a literal.
    /// </summary>
    private const double collectInCircle = 1d;
    public const string speedupCollectionEffect = "fx_res_speedup_buff";
    public const string speedupCollectionEffect2 = "fx_res_speedup_buff_top";
    private const float flyTime = 1f;

    #region property
    /// <summary>
    /// Request port for the gold-paid generation boost, fetched in InitBuilding and used by the
    /// gold boost button.
    /// </summary>
    HubPort mBoostGenerationObject;
    double curRes;
    /// <summary>
    /// Per-second output: base speed scaled by the summed config and alliance percentage and by
    /// gen_boost, plus a flat config bonus. E.g. base 1, perc 0.5, gen_boost 1, value 0 gives 1 ×
    /// 1.5 × 2 = 3 per second. An unknown rt leaves perc and value at 0; the result is also cached
    /// in generateSpeed.
    /// </summary>
    public double GenerateSpeed
    {
        get
        {
            float perc = 0;
            float value = 0;
            switch (rt)
            {
                case ResType.Food:
                    perc = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage("calc_food_generation") + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_generation_percent");
                    value = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitValue("calc_food_generation");
                    break;
                case ResType.Wood:
                    perc = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage("calc_wood_generation") + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_generation_percent");
                    value = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitValue("calc_wood_generation");
                    break;
                case ResType.Ore:
                    perc = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage("calc_ore_generation") + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_generation_percent");
                    value = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitValue("calc_ore_generation");
                    break;
                case ResType.Silver:
                    perc = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage("calc_silver_generation") + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_generation_percent");
                    value = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitValue("calc_silver_generation");
                    break;
            }
            generateSpeed = baseGenSpeed * (1f + perc) * (1.0 + gen_boost) + value;
            return generateSpeed;
        }
    }
    double generateSpeed;
    /// <summary>
    /// Capacity worked out like GenerateSpeed, from baseStorage, the storage percentages,
    /// store_boost and a flat config bonus; also cached in storageMaxValue.
    /// </summary>
    public double StorageMaxValue
    {
        get
        {
            float perc = 0;
            float value = 0;
            switch (rt)
            {
                case ResType.Food:
                    perc = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage("calc_food_storage") + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_storage_percent");
                    value = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitValue("calc_food_storage");
                    break;
                case ResType.Wood:
                    perc = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage("calc_wood_storage") + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_storage_percent");
                    value = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitValue("calc_wood_storage");
                    break;
                case ResType.Ore:
                    perc = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage("calc_ore_storage") + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_storage_percent");
                    value = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitValue("calc_ore_storage");
                    break;
                case ResType.Silver:
                    perc = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitPercentage("calc_silver_storage") + AllianceBuildUtils.GetMyAllianceBenefit("prop_resource_storage_percent");
                    value = (float)ConfigManager.inst.DB_BenefitCalc.GetBenefitValue("calc_silver_storage");
                    break;
            }
            storageMaxValue = baseStorage * (1f + perc) * (1.0 + store_boost) + value;
            return storageMaxValue;
        }
    }
    double storageMaxValue;

    /// <summary>
    /// Amount waiting to be collected: seconds since lastcollectiontime times the current rate,
    /// capped at capacity. E.g. 100 s at 3 per second gives 300, cut to 250 when capacity is 250.
    /// The current rate is applied to the whole interval, so a rate change also changes the past
    /// output shown.
    /// </summary>
    public double CurRes
    {
        get
        {
            double dt = NetServerTime.inst.UpdateTime - lastcollectiontime;
            curRes = dt * GenerateSpeed;
            var m = StorageMaxValue;
            if (curRes > m)
            {
                curRes = m;
            }
            return curRes;
        }
        
    }
    double collectMin;
    #endregion

    #region Unity
    /// <summary>
    /// True once the floating collect icon is shown; ResetResource clears it, and while it is set
    /// IsIdleState reports not idle and UpdateUI schedules no new icon.
    /// </summary>
    bool hasCollectionUI = false;
    /// <summary>
    /// Becomes true once at least collectInCircle has accumulated; it is the enabled flag of the
    /// collect button built in AddActionButton.
    /// </summary>
    bool hasCollectionBtnInCircle = false;
    #endregion

    /// <summary>
    /// This and the absorb values below are handed unchanged to each Shooter in Shoot.
    /// </summary>
    public float speedFactorBCR = 20;
    public float reductionTimeBCR = 1f;

    /// <summary>
    /// Seconds between successive bullets in PlayCollectionEffect.
    /// </summary>
    public float timeInterval = 0.5f;
    public float absorbBaseSpeedBCR;
    public float absorbAccelerationBCR;

    /// <summary>
    /// Uniform scale applied to every spawned bullet effect.
    /// </summary>
    public float animScale = 1.3f;

    public override void RefreshStats()
    {
        base.RefreshStats();
        UpdateStatus();
    }

    /// <summary>
    /// Skipped while the object is inactive in the hierarchy, because Unity cannot start coroutines
    /// on an inactive object and UpdateUI starts several.
    /// </summary>
    public void UpdateStatus()
    {
        if (gameObject.activeInHierarchy)
        {
            UpdateData();
            UpdateUI();
        }
    }

    /// <summary>
    /// Values below are filled by UpdateData from the building config for the current type and
    /// level, and from the building's inBuildingData.
    /// </summary>
    double baseGenSpeed;
    double baseStorage;
    double collectionMin;
    int speedupCost;
    double lastcollectiontime;
    double gen_boost = 0;
    double store_boost = 0;
    public override void InitBuilding()
    {
        base.InitBuilding();
        // Without a building item nothing is subscribed and no status is computed.
        if (null == mBuildingItem)
        {
            return;
        }

        // Every city map update is routed through OnUpgradeBuilding, which refreshes only when the
        // update is for this building.
        DBManager.inst.DB_CityMap.onDataUpdated += OnUpgradeBuilding;
        mBoostGenerationObject = MessageHub.inst.GetPortByAction("City:boostResourceBuilding");
        UpdateStatus();
    }
    public override void Dispose()
    {
        base.Dispose();
        DBManager.inst.DB_CityMap.onDataUpdated -= OnUpgradeBuilding;
    }

    // Collecting Info
    Coroutine btnCoroutine;
    Coroutine uiCoroutine;
    /// <summary>
    /// Button order: the item boost (only if such an item is owned and no boost runs), then either
    /// the running boost status or the gold boost, then the base buttons, then the collect button.
    /// </summary>
    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        //check if any item to use
        string itemname = GetBoostItemName();
        long itemcount = ItemBag.Instance.GetItemCount(itemname);
        // A nonzero mTrainingJobID is read as a running boost, which hides the item button.
        if (itemcount > 0 && mBuildingItem.mTrainingJobID == 0)
        {
            GameObject container = AssetManager.Instance.HandyLoad("Prefab/City/ItemBoostResAttachment", null) as GameObject;
            ItemBoostResAttachment.IBRAData data = new ItemBoostResAttachment.IBRAData();
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("num", itemcount.ToString());
            data.content = "[fdf691]" + ScriptLocalization.GetWithPara("item_resource_boost_own", para, true) + "[-]";
            data.typename = GetIconName();
            string leftTime = ScriptLocalization.Get("id_resource_boost", true) + "\n[24fa24]" + 1 + " " + ScriptLocalization.Get("id_day", true) + "[-]";
            CityCircleBtnPara ccbp = new CityCircleBtnPara(
                AtlasType.Gui_2,
                "",
                leftTime,
                new EventDelegate(new EventDelegate.Callback(() =>
                {
                    AudioManager.Instance.PlaySound("sfx_rural_resource_boost", false);
                    Hashtable itemuseParam = new Hashtable();
                    itemuseParam.Add("building_id", mBuildingItem.mID);
                    // Uses one boost item on this building and refreshes status when the reply
                    // comes, whatever its result.
                    ItemBag.Instance.UseItem(itemname, itemuseParam, (bool ret, object obj) =>
                    {
                        UpdateStatus();
                    }, 1);
                }))
                , true
                , null
                , container
                , data
                );
            ccbp.traceEventName = "id_resource_boost";
            ftl.Add(ccbp);
        }

        //push boost button
        if (mBuildingItem.mTrainingJobID > 0)
        {
            //正在BOOST
            string content = string.Empty;
            // With no job or a finished job, content stays empty and the label shows no time.
            JobHandle job = JobManager.Instance.GetJob(mBuildingItem.mTrainingJobID);
            if (job != null && !job.IsFinished())
            {
                long leftTime = job.LeftTime();
                // The time is rounded up for display: 5400 s gives hour 1, shown as 2 hours; 300 s
                // gives hour 0 and minute 5, shown as 6 minutes.
                long hour = leftTime / 3600;
                long minute = leftTime / 60;
                if (hour == 0)
                    content = (minute + 1) + " " + ScriptLocalization.Get("id_minute", true);
                else
                    content = (hour + 1) + " " + ScriptLocalization.Get("id_hour", true);
            }
            string leftT1 = ScriptLocalization.Get("item_resource_boost_remaining", true) + "\n[24fa24]" + content.ToString() + "[-]";
            CityCircleBtnPara ccbp = new CityCircleBtnPara(
                AtlasType.Gui_2,
                "icon_time_boost",
                leftT1
                );
            ccbp.traceEventName = "item_resource_boost_remaining";
            ftl.Add(ccbp);
        }
        else
        {
            //没有BOOST
            GameObject container = AssetManager.Instance.HandyLoad("Prefab/City/GoldBoostResAttachment", null) as GameObject;
            GoldBoostResAttachment.GBRAData data = new GoldBoostResAttachment.GBRAData();
            // The gold cost is shown in red when the player holds less gold than speedupCost.
            if (PlayerData.inst.hostPlayer.Currency >= speedupCost)
            {
                data.content = "[fdf691]" + speedupCost.ToString() + "[-]";
            }
            else
            {
                data.content = "[ff0000]" + speedupCost.ToString() + "[-]";
            }
            string leftTime = ScriptLocalization.Get("id_resource_boost", true) + "\n[24fa24]" + 1 + " " + ScriptLocalization.Get("id_day", true) + "[-]";

            // The confirm text names this building's localized type and the gold cost.
            string id = ConfigManager.inst.DB_Building.GetData(mBuildingItem.mType, mBuildingItem.mLevel).Building_LOC_ID;
            string building = ScriptLocalization.Get(id, true);
            Dictionary<string, string> param = new Dictionary<string, string> { { "num", speedupCost.ToString() }, { "resource_tile_name", building } };
            string confirm = ScriptLocalization.GetWithPara("confirm_gold_spend_resource_boost_desc", param, true);
            CityCircleBtnPara ccbp = new CityCircleBtnPara(
                AtlasType.Gui_2,
                "icon_time_boost",
                leftTime,
                new EventDelegate(new EventDelegate.Callback(() =>
                {
                    UIManager.inst.OpenPopup("GoldConsumePopup", new GoldConsumePopup.Parameter()
                    {
                        confirmButtonClickEvent = () =>
                        {
                            Hashtable resultPara = new Hashtable();
                            resultPara.Add("building_id", mBuildingItem.mID);
                            // Sent only after the player confirms in the gold popup; sound and
                            // refresh follow the reply whatever its result.
                            mBoostGenerationObject.SendRequest(resultPara, (bool ret, object obj) =>
                            {
                                AudioManager.Instance.PlaySound("sfx_rural_resource_boost", false);
                                UpdateStatus();
                            }, false);
                        },
                        description = confirm,
                        goldNum = speedupCost
                    });
                })) //boost on click event
                , true
                , null
                , container
                , data
                );
            ccbp.traceEventName = "id_resource_boost";
            ftl.Add(ccbp);
        }

        // Base buttons go between the boost buttons and the collect button.
        base.AddActionButton(ref ftl);
        //collect button
        CityCircleBtnPara ccb = new CityCircleBtnPara(
            AtlasType.Gui_2,
            GetIconName(),
            "resource_collect",
            new EventDelegate(new EventDelegate.Callback(() =>
            {
                CollectResource();
            })),
            hasCollectionBtnInCircle
            );
        double remain = CurRes;
        // Seconds until collectInCircle is reached, 0 if already there. E.g. 0.4 held at 0.2 per
        // second gives (1 − 0.4) / 0.2 = 3 s; the disabled button then carries an enabled copy and
        // that delay.
        float shortTime = (float)((collectInCircle > remain ? collectInCircle - remain : 0) / GenerateSpeed);
        if (shortTime > 0)
        {
            CityCircleBtnPara ccb2 = new CityCircleBtnPara(
            AtlasType.Gui_2,
            GetIconName(),
            "resource_collect",
            new EventDelegate(new EventDelegate.Callback(() =>
            {
                CollectResource();
            })), true);
            ccb.refreshTime = shortTime;
            ccb.refreshPara = ccb2;
        }
        ftl.Add(ccb);
    }

    /// <summary>
    /// Item name for the 24h boost of this resource kind; null for an unknown rt.
    /// </summary>
    private string GetBoostItemName()
    {
        switch (rt)
        {
            case ResType.Food:
                return "item_boost_foodboost_24h";
            case ResType.Wood:
                return "item_boost_woodboost_24h";
            case ResType.Ore:
                return "item_boost_oreboost_24h";
            case ResType.Silver:
                return "item_boost_silverboost_24h";
            default:
                return null;
        }
    }

    private string GetIconName()
    {
        switch (rt)
        {
            case ResType.Food:
                return "food_icon";
            case ResType.Wood:
                return "wood_icon";
            case ResType.Ore:
                return "ore_icon";
            case ResType.Silver:
                return "silver_icon";
            default:
                return null;
        }
    }

    /// <summary>
    /// Called for every city map change; IsID filters to this building.
    /// </summary>
    public void OnUpgradeBuilding(CityMapData cmd)
    {
        if (IsID(cmd.buildingId))
        {
            UpdateStatus();
        }
    }

    /// <summary>
    /// Reads base speed, storage, the minimum for the floating icon and the gold boost cost from
    /// the config row for the building's type and level, then takes boosts and the last collection
    /// time from inBuildingData.
    /// </summary>
    void UpdateData()
    {
        if (null == mBuildingItem)
        {
            return;
        }

        BuildingInfo id = ConfigManager.inst.DB_Building.GetData(mBuildingItem.mType, mBuildingItem.mLevel);
        // Config gives output per hour; dividing by 3600 gives per second, e.g. 7200 per hour
        // becomes 2.
        baseGenSpeed = id.GenerateInHour / 3600f;
        baseStorage = id.Storage;
        collectionMin = id.CollectionMin;
        speedupCost = id.SpeedupGold;

        // A boost entry missing from the data leaves the earlier gen_boost or store_boost value in
        // place.
        foreach (InBuildingData id1 in mBuildingItem.inBuildingData)
        {
            double tempV = 0;
            DatabaseTools.UpdateData(id1.value, ref tempV);
            if ("gen_boost" == id1.type)
            {
                gen_boost = tempV;
            }
            if ("store_boost" == id1.type)
            {
                store_boost = tempV;
            }
            // A collection made here and not answered yet stays: the building's data is older.
            if ("update_time" == id1.type)
            {
                lastcollectiontime = Math.Max(lastcollectiontime, tempV);
            }
        }
    }

    /// <summary>
    /// Handles of the two boost effects; 0 means no effect is playing, and UpdateUI starts new ones
    /// only then.
    /// </summary>
    Coroutine speedupEffectCoroutine;
    long speedupHandle;
    long speedupHandle2;

    /// <summary>
    /// Stops pending timers and plans new ones from the current amount; the boost effect coroutine
    /// is stopped only when no effect plays, so a running effect is still deleted on time.
    /// </summary>
    void UpdateUI()
    {
        //cancel before coroutine
        if (btnCoroutine != null)
            StopCoroutine(btnCoroutine);
        if (uiCoroutine != null)
            StopCoroutine(uiCoroutine);
        if (speedupEffectCoroutine != null && speedupHandle == 0 && speedupHandle2 == 0)
            StopCoroutine(speedupEffectCoroutine);

        // A zero lastcollectiontime means no collection time is known yet, so nothing is
        // scheduled.
        if (lastcollectiontime == 0)
        {
            return;
        }
        // Despite the name, dt holds the current amount, not a time.
        double dt = CurRes;
        if (dt == 0)
        {
            return;
        }
        double gen = GenerateSpeed;
        // Seconds until 1 unit is held, e.g. 0.25 held at 0.5 per second gives 1.5 s; 0 means the
        // button can be enabled now.
        double clearTime = (1.0 - dt > 0 ? 1.0 - dt : 0) / gen;

        if (clearTime == 0)
        {
            hasCollectionBtnInCircle = true;
        }
        else
        {
            btnCoroutine = StartCoroutine(SetCBtnInCircle(clearTime));
        }

        if (!hasCollectionUI)
        {
            // Delay until collectionMin is reached, e.g. minimum 100, holding 40 at 2 per second
            // gives 30 s; until then the building shows its production state.
            double showUITime = (collectionMin - dt > 0 ? collectionMin - dt : 0) / gen;
            uiCoroutine = StartCoroutine(SetCUI(showUITime));
            ShiftBuildingStates(false);
        }

        // BOOST效果
        if (mBuildingItem.mTrainingJobID > 0)
        {
            // Boost effects start only for an unfinished job and when none are playing, and are
            // removed after the job's remaining time.
            JobHandle job = JobManager.Instance.GetJob(mBuildingItem.mTrainingJobID);
            if (job != null && !job.IsFinished() && speedupHandle == 0 && speedupHandle2 == 0)
            {
                long time = job.LeftTime();
                speedupHandle = VfxManager.Instance.CreateAndPlay("Prefab/VFX/" + speedupCollectionEffect, transform);
                speedupHandle2 = VfxManager.Instance.CreateAndPlay("Prefab/VFX/" + speedupCollectionEffect2, transform);
                speedupEffectCoroutine = StartCoroutine(DestorySpeedupEffect(time));
            }
        }
    }

    /// <summary>
    /// Effects and the blessing run first because they read CurRes; FEUpdateData then resets the
    /// collection time so CurRes starts again from zero, and the floating icon and flags are
    /// cleared last.
    /// </summary>
    void CollectResource()
    {
        BroadcastCollectionEffect();
        BroadCastCollectBlessingEffect();
        BroadcastCollectionSFX();
        // Adds this building's id to the citadel's collection list.
        CitadelSystem.inst.CollectionList.Add(mBuildingItem.mID);
        FEUpdateData();
        UpdateStatus();
        ResetResource();
    }

    /// <summary>
    /// Local collection time; UpdateData keeps it via Math.Max when the server's update_time is
    /// still older.
    /// </summary>
    void FEUpdateData()
    {
        lastcollectiontime = NetServerTime.inst.UpdateTime;

    }

    void ResetResource()
    {
        hasCollectionBtnInCircle = false;
        hasCollectionUI = false;
        // The floating collect icon is found by its clone name under this building.
        Transform t = transform.FindChild("CollectionResUI(Clone)");
        if (null != t)
        {
            GameObject.Destroy(t.gameObject);
        }
        ShiftBuildingStates(false);
    }

    /// <summary>
    /// Switches the "production" and "harvest" child objects; nothing changes unless both exist.
    /// </summary>
    void ShiftBuildingStates(bool canharvest)
    {
        GameObject production = Utils.FindChild(gameObject, "production");
        GameObject harvest = Utils.FindChild(gameObject, "harvest");
        if (null != production && null != harvest)
        {
            production.SetActive(!canharvest);
            harvest.SetActive(canharvest);
        }

    }

    /// <summary>
    /// Enables the collect button in the circle after the given delay.
    /// </summary>
    IEnumerator SetCBtnInCircle(double time)
    {
        yield return new WaitForSeconds((float)time);
        hasCollectionBtnInCircle = true;
    }

    /// <summary>
    /// After the delay, opens the floating collect icon, switches to the harvest look and marks the
    /// icon as shown; tapping it collects.
    /// </summary>
    IEnumerator SetCUI(double time)
    {
        yield return new WaitForSeconds((float)time);
        CityCircleBtnPara para = new CityCircleBtnPara(
            AtlasType.Gui_2,
            GetIconName(),
            null,
            new EventDelegate(new EventDelegate.Callback(() =>
            {
                CollectResource();

            })), 
            true
            );
        CollectionUIManager.Instance.OpenCollectionUI(transform, para, CollectionUI.CollectionType.CollectionRes);
        ShiftBuildingStates(true);
        hasCollectionUI = true;
    }

    /// <summary>
    /// Deletes both boost effects when the boost ends and zeroes the handles so UpdateUI may start
    /// new ones.
    /// </summary>
    IEnumerator DestorySpeedupEffect(double time)
    {
        yield return new WaitForSeconds((float)time);
        VfxManager.Instance.Delete(speedupHandle);
        VfxManager.Instance.Delete(speedupHandle2);
        speedupHandle = 0;
        speedupHandle2 = 0;
    }

    /// <summary>
    /// Picks the bullet prefab and HUD counter for rt, plays the increase animation on the HUD
    /// (offset 170 down) and at the building with the amount truncated to a whole number, and fires
    /// the bullet fan on the HUD object.
    /// </summary>
    void BroadcastCollectionEffect()
    {
        GameObject go = null;
        HUDResource hr = null;
        switch (rt)
        {
            case ResType.Food:
                go = CitadelSystem.inst.foodCollectionGOB;
                hr = CitadelSystem.inst.mPublicHUD.mFood;
                break;
            case ResType.Wood:
                go = CitadelSystem.inst.woodCollectionGOB;
                hr = CitadelSystem.inst.mPublicHUD.mWood;
                break;
            case ResType.Ore:
                go = CitadelSystem.inst.oreCollectionGOB;
                hr = CitadelSystem.inst.mPublicHUD.mOre;
                break;
            case ResType.Silver:
                go = CitadelSystem.inst.silverCollectionGOB;
                hr = CitadelSystem.inst.mPublicHUD.mSilver;
                break;
            default:
                break;
        }
        long c = (long)CurRes;
        hr.PlayIncreaseAnimaition(hr.transform, new Vector3(0, -170, 0), c, false);
        hr.StartCoroutine(PlayCollectionEffect(go, hr.mResouceIcon.transform));

        hr.PlayIncreaseAnimaition(transform, Vector3.zero, c, false);
    }

    /// <summary>
    /// Blessing gain is the floor of a config rate times the amount, 0 when the config row is
    /// missing. E.g. rate 0.1 on 1234 gives 123; with 950 blessing and a soft limit of 1000 only 50
    /// is awarded, and nothing once the limit is reached.
    /// </summary>
    void BroadCastCollectBlessingEffect() {
        HUDResource hr = null;
        double t = CurRes;
        long c = 0;
        double r = 0;
        string resName = String.Empty;
        switch (rt)
        {
            case ResType.Food:
                hr = CitadelSystem.inst.mPublicHUD.mFood;
                resName = "food_generation_output_blessing_rate";
                break;
            case ResType.Wood:
                hr = CitadelSystem.inst.mPublicHUD.mWood;
                resName = "wood_generation_output_blessing_rate";
                break;
            case ResType.Ore:
                hr = CitadelSystem.inst.mPublicHUD.mOre;
                resName = "ore_generation_output_blessing_rate";
                break;
            case ResType.Silver:
                hr = CitadelSystem.inst.mPublicHUD.mSilver;
                resName = "silver_generation_output_blessing_rate";
                break;
            default:
                break;
        }
        // 計算
        GameConfigInfo gci = ConfigManager.inst.DB_GameConfig.GetData(resName);
        if (null != gci) {
            r = gci.Value;
        }
        c = Utils.FloorToLong(r * t);
        long blessingcurrent = Utils.FloorToLong(ChapelPayload.Instance.CurrentBlessing);
        if (0 < c && blessingcurrent < ChapelPayload.Instance.BlessingSoftLimit)
        {
            //補正
            long x = System.Math.Min(c, ChapelPayload.Instance.BlessingSoftLimit - blessingcurrent);
            RewardsCollectionAnimator.Instance.CollectBlessing(x, false);
        }
    }

    /// <summary>
    /// Fires GetBulletCount bullets from the building's screen spot toward the HUD icon, one per
    /// timeInterval, fanned out on alternating sides. With angle 10: bullet 0 at −5°, 1 at +5°, 2
    /// at −15°, 3 at +15°.
    /// </summary>
    IEnumerator PlayCollectionEffect(GameObject go, Transform gt)
    {
        Vector3 beginpos = GetBeginPosition(gt.parent);
        int count = GetBulletCount();
        float shift = (count - 1) * angle / 2;
        Vector3 direction = gt.localPosition - beginpos;
        int i = 0;
        while (i < count)
        {
            float shift1 = i / 2 * angle;
            float shiftangle1;
            if (i % 2 == 0)
            {
                shiftangle1 = -(angle / 2 + shift1);
            }
            else
            {
                shiftangle1 = angle / 2 + shift1;
            }
            float initangle = i * angle;
            float shiftangle = initangle - shift;

            _offsetMatrix.SetTRS(Vector3.zero, Quaternion.Euler(0, 0, shiftangle1), Vector3.one);

            Vector3 finaldir = _offsetMatrix.MultiplyVector(direction);

            Shoot(beginpos, finaldir, go, gt);
            yield return new WaitForSeconds(timeInterval);
            i++;
        }
    }

    /// <summary>
    /// Each bullet gets its own Shooter on the HUD icon; when it lands, the effect is despawned,
    /// the icon's Animation plays and that Shooter is removed.
    /// </summary>
    void Shoot(Vector3 beginpos, Vector3 finaldir, GameObject go, Transform gt)
    {
        var effect = PrefabManagerEx.Instance.Spawn(go, gt.parent);
        effect.transform.localScale = new Vector3(animScale, animScale, animScale);
        effect.transform.localPosition = beginpos;
        Shooter st = gt.gameObject.AddComponent<Shooter>();
        Shooter.ShooterPara p = new Shooter.ShooterPara();
        p.go = effect;
        p.begin = beginpos;
        p.end = gt.transform.localPosition;
        p.initspeed = finaldir.normalized;
        p.onFinished = () =>
        {
            PrefabManagerEx.Instance.Destroy(effect);
            gt.GetComponent<Animation>().Play();
            UnityEngine.Object.Destroy(st);
        };
        p.absorbBaseSpeed = absorbBaseSpeedBCR;
        p.absorbAcceleration = absorbAccelerationBCR;
        p.speedFactor = speedFactorBCR;
        p.reductionTime = reductionTimeBCR;
        st.Shoot(p, 0);
    }

    void BroadcastCollectionSFX()
    {
        switch (rt)
        {
            case ResType.Food:
                AudioManager.Instance.PlaySound("sfx_rural_collect_farm", false);
                break;
            case ResType.Wood:
                AudioManager.Instance.PlaySound("sfx_rural_collect_sawmill", false);
                break;
            case ResType.Ore:
                AudioManager.Instance.PlaySound("sfx_rural_collect_mine", false);
                break;
            case ResType.Silver:
                AudioManager.Instance.PlaySound("sfx_rural_collect_house", false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Maps the building's position through the city camera's viewport into the 2D UI camera's
    /// world, then into target's local space, with z set to -1.
    /// </summary>
    Vector3 GetBeginPosition(Transform target)
    {
        Camera c1 = UI.UIManager.inst.cityCamera.GetComponent<Camera>();
        Camera c2 = UI.UIManager.inst.ui2DCamera;
        Vector3 vp = c1.WorldToViewportPoint(transform.position);
        Vector3 wp = c2.ViewportToWorldPoint(vp);
        Vector3 cp = target.transform.InverseTransformPoint(wp);
        cp.z = -1;
        return cp;
    }

    Vector3 GetTargetPosition(Transform target)
    {
        Camera c1 = UI.UIManager.inst.cityCamera.GetComponent<Camera>();
        Camera c2 = UI.UIManager.inst.ui2DCamera;
        Vector3 vp = c2.WorldToViewportPoint(target.position);
        Vector3 wp = c1.ViewportToWorldPoint(vp);
        Vector3 cp = transform.InverseTransformPoint(wp);        
        return cp;
    }

    /// <summary>
    /// Bullet count grows with the fill fraction in steps of 0.2, e.g. 450 of 1000 is 0.45, which
    /// gives 6.
    /// </summary>
    int GetBulletCount()
    {
        int count = 0;
        double p = CurRes / StorageMaxValue;
        if (p < 0.2)
        {
            count = 2;
        }
        else if (p >= 0.2 && p < 0.4)
        {
            count = 4;
        }
        else if (p >= 0.4 && p < 0.6)
        {
            count = 6;
        }
        else if (p >= 0.6 && p < 0.8)
        {
            count = 8;
        }
        else if (p >= 0.8)
        {
            count = 10;
        }

        return count;
    }

    /// <summary>
    /// Seconds until storage is full, 0 when already full. E.g. capacity 1000, holding 400, 2 per
    /// second gives 300 s.
    /// </summary>
    internal float GetFullLeftTime()
    {
        double currentres = CurRes;
        double max = StorageMaxValue;
        if (currentres >= max)
        {
            return 0;
        }
        return (float)((max-currentres) / GenerateSpeed);
    }

    /// <summary>
    /// Unlike the other checks, this ignores the base idle state: the building is idle when no
    /// floating collect icon is shown and it is not upgrading.
    /// </summary>
    public override bool IsIdleState()
    {
        return !hasCollectionUI && !BarracksManager.Instance.IsBuildingUpgrading(mBuildingID);
    }
}
