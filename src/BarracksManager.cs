/*
 * Holds one lazily created shared manager for barracks-type buildings (barracks, range, stables,
 * sanctum, workshop, fortress). It answers what their units need: unlock state from building-level
 * and research requirements, which unit tiers can be trained, and the state of training or upgrade
 * jobs. It also runs the collect flow, which reads the finished batch from the city map, plays the
 * troop and blessing animations and then asks the server to collect. Unit lists are always sorted
 * by Priority through GetAllUnitsCanTrain, so "highest", "max" and "next" all mean later in that
 * ordering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

public partial class BarracksManager
{
    public enum BlockedType
    {
        NONE,
        RESEARCH,
        BUILDING,
        ALL
    }

    /// <summary>
    /// Created on first access to Instance and kept for the rest of the run.
    /// </summary>
    private static BarracksManager inst = null;

    public static BarracksManager Instance
    {
        get
        {
            if (inst == null)
            {
                inst = new BarracksManager();
            }
            return inst;
        }
    }

    /// <summary>
    /// Toggled by ChangeDisplayState and read by the barracks UI through CurrentDisplayState.
    /// </summary>
    private BarracksDisplayState currentDisplayState;
    /// <summary>
    /// Effect object that OnPowerSfxComplete clears and hides, so it must be assigned before that
    /// callback fires.
    /// </summary>
    private GameObject flySfx = null;
    private bool isUpgradeTroopOpen = false;

    public BarracksDisplayState CurrentDisplayState
    {
        get
        {
            return currentDisplayState;
        }

        set
        {
            currentDisplayState = value;
        }
    }

    public bool IsUpgradeTroopOpen
    {
        get
        {
            return isUpgradeTroopOpen;
        }

        set
        {
            isUpgradeTroopOpen = value;
        }
    }

    public event Action<Unit_StatisticsInfo, long> collectBlessingEvent;

    public BarracksManager()
    {
    }

    /// <summary>
    /// Flips between ZERO and ONE. Any other state goes to ZERO.
    /// </summary>
    public void ChangeDisplayState()
    {
        if (currentDisplayState == BarracksDisplayState.ZERO)
        {
            currentDisplayState = BarracksDisplayState.ONE;
        }
        else
        {
            currentDisplayState = BarracksDisplayState.ZERO;
        }

    }

    /// <summary>
    /// A unit is unlocked when neither requirement blocks it: isBuildBlocked
    /// and isResearchBlocked are true when the requirement is NOT met. An empty Requirement_ID
    /// string means that requirement is skipped.
    /// </summary>
    public bool IsUnitUnlocked(long internalID)
    {
        // Requirement_ID_1 names a building row and Requirement_Value_1 the level needed.
        // Requirement_ID_2 names a tech-level row whose Level the player's rank in that tech must
        // reach. For example, Requirement_Value_1 = 5 with the highest building of that type at
        // level 4 blocks the unit.
        Unit_StatisticsInfo tsc = ConfigManager.inst.DB_Unit_Statistics.GetData(internalID);
        bool isResearchBlocked = false;
        bool isBuildBlocked = false;
        if (tsc.Requirement_ID_1.Length > 0)
        {
            long buildingId = 0;
            // Parses the requirement string into a numeric building ID. Only that row's Type is
            // used, so any building of the same type counts.
            DatabaseTools.UpdateData(tsc.Requirement_ID_1, ref buildingId);
            string buildingType = ConfigManager.inst.DB_Building.GetData(buildingId).Type;
            if (CityManager.inst.GetHighestBuildingLevelFor(buildingType) < tsc.Requirement_Value_1)
            {
                isBuildBlocked = true;
            }
        }
        if (tsc.Requirement_ID_2.Length > 0)
        {
            long techLevelId = 0;
            DatabaseTools.UpdateData(tsc.Requirement_ID_2, ref techLevelId);
            TechLevel techLevel = ResearchManager.inst.GetTechLevel(techLevelId);
            // Compares the player's current rank in the tech against the level the requirement row
            // asks for.
            int research_rank = ResearchManager.inst.Rank(techLevel.Tech);
            if (research_rank < techLevel.Level)
            {
                isResearchBlocked = true;
            }
        }
        return !isBuildBlocked && !isResearchBlocked;
    }

    /// <summary>
    /// Runs the same two checks as IsUnitUnlocked but says which one fails. ALL takes precedence,
    /// then RESEARCH, then BUILDING, and NONE means unlocked.
    /// </summary>
    public BlockedType GetBlockedType(long internalID)
    {
        Unit_StatisticsInfo tsc = ConfigManager.inst.DB_Unit_Statistics.GetData(internalID);
        bool isResearchBlocked = false;
        bool isBuildBlocked = false;
        if (tsc.Requirement_ID_1.Length > 0)
        {
            long buildingId = 0;
            DatabaseTools.UpdateData(tsc.Requirement_ID_1, ref buildingId);
            string buildingType = ConfigManager.inst.DB_Building.GetData(buildingId).Type;
            if (CityManager.inst.GetHighestBuildingLevelFor(buildingType) < tsc.Requirement_Value_1)
            {
                isBuildBlocked = true;
            }
        }
        if (tsc.Requirement_ID_2.Length > 0)
        {
            long techLevelId = 0;
            DatabaseTools.UpdateData(tsc.Requirement_ID_2, ref techLevelId);
            TechLevel techLevel = ResearchManager.inst.GetTechLevel(techLevelId);
            int research_rank = ResearchManager.inst.Rank(techLevel.Tech);
            if (research_rank < techLevel.Level)
            {
                isResearchBlocked = true;
            }
        }
        if (isResearchBlocked && isBuildBlocked)
        {
            return BlockedType.ALL;
        }
        if (isResearchBlocked)
        {
            return BlockedType.RESEARCH;
        }
        if (isBuildBlocked)
        {
            return BlockedType.BUILDING;
        }
        return BlockedType.NONE;
    }

    /// <summary>
    /// True while the building's training job ID still resolves to a job in JobManager.
    /// </summary>
    public bool IsUnitTraining(long buildingID)
    {
        JobHandle jobHandle = GetJobHandle(buildingID);
        if (jobHandle != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the building item's mInBuilding flag, which marks a finished batch waiting to be
    /// collected.
    /// </summary>
    public bool IsWaitingCollection(long buildingID)
    {
        CityManager.BuildingItem buildingItem = CityManager.inst.GetBuildingFromID(buildingID);
        return buildingItem.mInBuilding;
    }

    /// <summary>
    /// Uses the building job ID, not the training job ID, so this reports construction or upgrade
    /// work only.
    /// </summary>
    public bool IsBuildingUpgrading(long buildingID)
    {
        CityManager.BuildingItem buildingItem = CityManager.inst.GetBuildingFromID(buildingID);
        JobHandle upgradeJobHandle = JobManager.Instance.GetJob(buildingItem.mBuildingJobID);
        if (upgradeJobHandle != null)
        {
            return true;
        }
        return false;
    }

    public JobHandle GetJobHandle(long buildingID)
    {
        CityManager.BuildingItem buildingItem = CityManager.inst.GetBuildingFromID(buildingID);
        JobHandle unfinishedJobHandle = JobManager.Instance.GetJob(buildingItem.mTrainingJobID);
        if (unfinishedJobHandle != null)
        {
            return unfinishedJobHandle;
        }
        return null;

    }

    /// <summary>
    /// Looks the job up with GetUnfinishedJob and reads "troop_class" from its Hashtable data as a
    /// unit ID. Returns null when there is no job or the job has no data.
    /// </summary>
    public Unit_StatisticsInfo GetCurrentTrainningUnit(long buildingID)
    {

        CityManager.BuildingItem buildingItem = CityManager.inst.GetBuildingFromID(buildingID);
        JobHandle unfinishedJobHandle = JobManager.Instance.GetUnfinishedJob(buildingItem.mTrainingJobID);
        if (unfinishedJobHandle != null && unfinishedJobHandle.Data != null)
        {
          Hashtable unfinishedData = unfinishedJobHandle.Data as Hashtable;
          string unitType = unfinishedData["troop_class"].ToString();
          return ConfigManager.inst.DB_Unit_Statistics.GetData(unitType);
        }
        return null;
    }

    /// <summary>
    /// Tries IDs built as unitType + "_t1" through "_t10" and keeps the last one that exists and is
    /// unlocked. If none is unlocked, it still returns the "_t1" ID.
    /// </summary>
    public string HighestUnitIDCanTrainOfUnitType(string unitType)
    {
        string highestUnitID = unitType + "_t1";
        for (int i = 1; i <= 10; i++)
        {
            string unitID = unitType + "_t" + i;
            Unit_StatisticsInfo tsc = ConfigManager.inst.DB_Unit_Statistics.GetData(unitID);
            if (tsc != null && IsUnitUnlocked(tsc.internalId))
            {
                highestUnitID = unitID;
            }
        }
        return highestUnitID;
    }

    public string HighestUnitIDCanTrainOfBuildingType(string buildingType)
    {
        List<Unit_StatisticsInfo> units = GetAllUnitsCanTrain(buildingType);
        //backward
        for (int i = units.Count - 1; i > 0; i--)
        {
            if (IsUnitUnlocked(units[i].internalId))
            {
                return units[i].ID;
            }
        }
        return units[0].ID;
    }

    /// <summary>
    /// Returns the last unit in Priority order, whether or not it is unlocked, or null when the
    /// building type trains nothing.
    /// </summary>
    public Unit_StatisticsInfo GetMaxLevelUnitCanTrain(string buildingType)
    {
        Unit_StatisticsInfo unit = null;
        List<Unit_StatisticsInfo> allUnits = GetAllUnitsCanTrain(buildingType);

        if (allUnits.Count > 0)
        {
            unit = allUnits[allUnits.Count - 1];
        }

        return unit;
    }

    /// <summary>
    /// Returns the unit one step after internalId in Priority order. Returns null when internalId
    /// is last or is not in the list.
    /// </summary>
    public Unit_StatisticsInfo GetNextLevelUnitCanTrain(string buildingType, long internalId)
    {
        Unit_StatisticsInfo unit = null;
        List<Unit_StatisticsInfo> allUnits = GetAllUnitsCanTrain(buildingType);
        for (int i = 0; i < allUnits.Count; ++i)
        {
            if (allUnits[i].internalId == internalId)
            {
                if (i < allUnits.Count - 1)
                {
                    unit = allUnits[i + 1];
                }
                break;
            }
        }

        return unit;
    }

    /// <summary>
    /// Returns the row for the building requirement only. Returns null when Requirement_ID_1 is
    /// empty.
    /// </summary>
    public BuildingInfo GetRequireBuildingInfo(Unit_StatisticsInfo TSC)
    {
        if (TSC.Requirement_ID_1.Length > 0)
        {
            long buildingId = 0;
            DatabaseTools.UpdateData(TSC.Requirement_ID_1, ref buildingId);
            return ConfigManager.inst.DB_Building.GetData(buildingId);
        }
        return null;
    }

    /// <summary>
    /// Reads the first in-building entry for the count and unit type. For non-fortress buildings it
    /// sends the troop walk animation, and it queues the blessing reward, all before the server
    /// replies. For troop buildings it then plays a harvest sound and sends City:collectTroop. On
    /// success it fires Shoot, shows a trap or troop toast and invokes callBack. Failure does
    /// nothing.
    /// </summary>
    public void CollectBuilding(long buildingID, Action callBack = null)
    {
        CityMapData buildIDData = DBManager.inst.DB_CityMap.Get(new CityMapKey(){uid = PlayerData.inst.uid, cityId = PlayerData.inst.cityId, buildingId = buildingID});
        int troopCount = 0;
        DatabaseTools.UpdateData(buildIDData.inBuildingData[0].value, ref troopCount);
        // A local copy of the count is what the response delegate below captures.
        int tmpTroopCount = troopCount;
        string unitType = buildIDData.inBuildingData[0].type;
        Unit_StatisticsInfo unit = ConfigManager.inst.DB_Unit_Statistics.GetData(unitType);

        CityManager.BuildingItem itemData = CityManager.inst.GetBuildingFromID(buildingID);
        BuildingInfo buildingInfo = ConfigManager.inst.DB_Building.GetData(itemData.mType, itemData.mLevel);
        BuildingController buildingControler = CitadelSystem.inst.GetBuildControllerFromBuildingItem(itemData);
        Vector3 startPosition = buildingControler.transform.position;
        if (buildingInfo.Type != "fortress")
        {
            CitadelSystem.inst.cityTroopAnimManager.SendTroops(CitadelSystem.inst.cityTroopAnimManager.cityPath
                , startPosition
                , CitadelSystem.inst.cityTroopAnimManager.endPoint.position
                , new CityTroopsAnimControler.Parameter()
                {
                    troopType = GetTroopTypeByBuildingType(buildingInfo.Type),
                    troopsCount = tmpTroopCount
                });
        }

        // Gain is floor(Training_Soldier_Return_Blessing × Blessing × count). For example, 0.5 × 2
        // × 100 = 100.
        long blessingGain =  Mathf.FloorToInt(unit.Training_Soldier_Return_Blessing * unit.Blessing*tmpTroopCount);
        long currBlessing = Utils.FloorToLong(ChapelPayload.Instance.CurrentBlessing);

        // Grants only up to the soft limit. With current 950 and limit 1000, a gain of 100 is cut
        // to 50. At or above the limit, no blessing is shown.
        if (blessingGain > 0 && currBlessing < ChapelPayload.Instance.BlessingSoftLimit)
        {
            long allowedAmount = Math.Min(blessingGain, ChapelPayload.Instance.BlessingSoftLimit - currBlessing);
            RewardsCollectionAnimator.Instance.CollectBlessing(allowedAmount);
        }

        // Building types outside the switch below stop here, with no sound or server request.
        if (!IsTroopBuilding(buildingInfo.Type))
        {
            return;
        }
        AudioManager.Instance.PlaySound("sfx_harvest_" + buildingInfo.Type, false);

        MessageHub.inst.GetPortByAction("City:collectTroop").SendRequest(Utils.Hash(
                "city_id", CityManager.inst.GetCityID(),
                "building_id", buildingID
            ),
            delegate (bool bSuccess, object data)
            {
                if (bSuccess)
                {
                    // Fires Shoot from the building to the VIP power value in the HUD, which is
                    // found by scene path at response time.
                    Shoot(buildingControler.transform, GameObject.Find("CityPower_VIP/Value").transform);
                    if (buildingInfo.Type == "fortress")
                    {
                        Dictionary<string, string> para = new Dictionary<string, string>();
                        para.Add("trap_name", Utils.XLAT(unit.Troop_Name_LOC_ID));
                        para.Add("num", tmpTroopCount.ToString());
                        UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.GetWithPara("toast_trap_training_complete", para));
                    }
                    else
                    {
                        Dictionary<string, string> para = new Dictionary<string, string>();
                        para.Add("troop_name", Utils.XLAT(unit.Troop_Name_LOC_ID));
                        para.Add("num", tmpTroopCount.ToString());
                        UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.GetWithPara("toast_troop_training_complete", para));
                    }

                    if (callBack != null)
                    {
                        callBack();
                    }
                }
                else
                {

                }
            }, true);
    }
    /// <summary>
    /// A type counts as a troop building when it maps to any TroopType other than invalid.
    /// </summary>
    private bool IsTroopBuilding(string buildingType)
    {
        return GetTroopTypeByBuildingType(buildingType) != TroopType.invalid;
    }
    public TroopType GetTroopTypeByBuildingType(string buildingType)
    {
        switch (buildingType)
        {
            case "barracks":
                return TroopType.class_infantry;
            case "range":
                return TroopType.class_ranged;
            case "stables":
                return TroopType.class_cavalry;
            case "sanctum":
                return TroopType.class_artyclose;
            case "workshop":
                return TroopType.class_artyfar;
            case "fortress":
                return TroopType.class_trap;
            default:
                return TroopType.invalid;
        }
    }

    /// <summary>
    /// Sorts the config list ascending by Priority. Every tier helper above relies on this order.
    /// </summary>
    public List<Unit_StatisticsInfo> GetAllUnitsCanTrain(string buildingType)
    {
        List<Unit_StatisticsInfo> allUnits = ConfigManager.inst.DB_Unit_Statistics.GetAllUnitStaticsticsInfosByBuildingType(buildingType);

        allUnits.Sort((Unit_StatisticsInfo x, Unit_StatisticsInfo y) => { return x.Priority.CompareTo(y.Priority); });

        return allUnits;
    }

    /// <summary>
    /// Sums the current city's troop counts over every unit the fortress builds.
    /// </summary>
    public long GetTotalTrapNum()
    {
        List<Unit_StatisticsInfo> allTrap = ConfigManager.inst.DB_Unit_Statistics.GetAllUnitStaticsticsInfosByBuildingType("fortress");
        long trapCount = 0;
        foreach (Unit_StatisticsInfo info in allTrap)
        {
            trapCount += DBManager.inst.DB_City.Get(PlayerData.inst.cityId).cityTroops.GetTroopsCount(info.ID);
        }
        return trapCount;
    }


    /// <summary>
    /// Projects a city-world position to the screen through the city camera and drops z. It then
    /// maps that point into the UI camera's local space so a UI effect can start over the building.
    /// </summary>
    private Vector3 GetBeginPosition(Transform origin)
    {
        Camera ui2dCamera = UI.UIManager.inst.ui2DCamera;
        Camera cityCamera = UI.UIManager.inst.cityCamera.GetComponent<Camera>();
        Vector3 worldPos = cityCamera.WorldToScreenPoint(origin.position);
        worldPos.z = 0;
        return ui2dCamera.transform.InverseTransformPoint(ui2dCamera.ScreenToWorldPoint(worldPos));
    }

    /// <summary>
    /// Plays the hero mini dialog animation, then clears all child particle systems before hiding
    /// flySfx so no particles remain when it is next shown.
    /// </summary>
    private void OnPowerSfxComplete()
    {
        UI.UIManager.inst.publicHUD.heroMiniDlg.PlayAnimation();
        ParticleSystem[] particleSystems = flySfx.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particleSystems.Length; i++)
            particleSystems[i].Clear(true);
        flySfx.SetActive(false);
    }

    /// <summary>
    /// Returns the localized name of the first unit, in the order the config returns them, whose
    /// building requirement level equals buildingLevel. Returns an empty string when no unit
    /// matches.
    /// </summary>
    public string GetBuildingUnlockUnitName(string buildingType, int buildingLevel)
    {
        List<Unit_StatisticsInfo> allUnits = ConfigManager.inst.DB_Unit_Statistics.GetAllUnitStaticsticsInfosByBuildingType(buildingType);
        for (int i = 0; i < allUnits.Count; i++)
        {
            if (allUnits[i].Requirement_Value_1 == buildingLevel)
            {
                return Utils.XLAT(allUnits[i].Troop_Name_LOC_ID);
            }
        }
        return string.Empty;
    }
}
