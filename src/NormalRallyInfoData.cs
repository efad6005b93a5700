/*
 * Rally info backed by a rally record, either attack or defense, made by
 * RallyInfoData.CreateByRallyId. Prepare needs up to three passes through Refresh. The first pass
 * starts loading war detail data, and its callback calls Refresh. The second pass creates building
 * data for the rally and, if there is any, waits for its Ready callback. The final pass resolves
 * leader, type, target, march list, troop counts, reinforcement march type and location. It then
 * sets IsInit, so Refresh goes on to Process. Process turns the rally state into progress value
 * and text, and into the join and call-back flags.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;

public class NormalRallyInfoData : RallyInfoData
{
    /// <summary>
    /// Set once each wait has been started, so later Refresh calls skip that step. Reset in the
    /// base class does not clear them.
    /// </summary>
    private bool isReady = false;
    private RallyBuildingData buildData;
    private bool buildReady = false;

    public NormalRallyInfoData()
    {

    }

    /// <summary>
    /// Ignores the rally id and reruns Refresh to continue Prepare.
    /// </summary>
    private void LoadDataCallBack(long rallyId)
    {
        Refresh();
    }

    public RallyBuildingData BuildData
    {
        get { return buildData; }
    }

    protected override void Prepare()
    {
        DB.RallyData rally = DBManager.inst.DB_Rally.Get(DataID);

        if ( null == rally )
        {
            DispatchPrepareFail();
            return;
        }

        IsDefense = rally.IsDefense();
        OwerID = rally.ownerUid;
        // Only a TYPE_RALLY_SUPER subtype maps to SuperPVP; every other subtype maps to None.
        SubType = rally.subtype == DB.RallyData.RallySubType.TYPE_RALLY_SUPER ? RallyDataSubType.SuperPVP : RallyDataSubType.None;

        // Fetched on every pass, but its capacities are read only on the final pass, so the war
        // data must be loaded by then.
        AllianceWarManager.WarData warData = PlayerData.inst.allianceWarManager.GetData(DataID);

        if (!isReady)
        {
            isReady = true;
            PlayerData.inst.allianceWarManager.LoadWarDetalData(DataID, rally.ownerAllianceId, LoadDataCallBack);
            return;
        }

        // Stays null when the rally has no building, and creation is then tried again on each
        // pass.
        if(buildData == null)
        {
            buildData = RallyBuildingData.Create(rally.rallyId);
        }

        if (buildData != null && !buildReady)
        {
            buildReady = true;
            buildData.Ready(Refresh);
            return;
        }

        DB.AllianceData allianceData = null;
        DB.CityData cityData = DBManager.inst.DB_City.Get(rally.targetCityId);
        DB.UserData leaderData = null;
        long maxCount = 0;
        // For defense the leader is the target user. If that user is unknown, the building owner
        // is used and the target is marked as an alliance building; with no building the lookup
        // uses id 0.
        if (IsDefense)
        {
            leaderData = DBManager.inst.DB_User.Get(rally.targetUid);
            if(leaderData == null)
            {
                long lead_id = 0;
                if(buildData != null)
                {
                    lead_id = buildData.OwnerID;
                    TargetIsAllianceBuild = true;
                }
                leaderData = DBManager.inst.DB_User.Get(lead_id);
            }

            allianceData = DBManager.inst.DB_Alliance.Get(rally.targetAllianceId);
            // The defense capacity caps the troops here; an attack uses the rally capacity
            // instead.
            maxCount = warData.defenseCapacity;
        }
        else
        {

            leaderData = DBManager.inst.DB_User.Get(rally.ownerUid);
            allianceData = DBManager.inst.DB_Alliance.Get(rally.ownerAllianceId);
            maxCount = warData.rallyCapacity;

        }

        // For PVP the target is the target user, or the fortress id when one is set. A building
        // switches the type to Building but keeps that TargetID. GVE and any other rally type use
        // the rally id.
        if (rally.type == RallyData.RallyType.TYPE_RALLY_PVP)
        {
            TargetID = rally.targetUid;
            Type = RallyDataType.PVP;

            if (rally.fortressId > 0)
            {
                TargetID = rally.fortressId;
            }

            if(buildData != null)
            {
                TargetIsAllianceBuild = true;
                Type = RallyDataType.Building;
            }
        }
        else if (rally.type == RallyData.RallyType.TYPE_RALLY_GVE)
        {
            TargetID = rally.rallyId;

            Type = RallyDataType.GVE;
        }
        else
        {
            TargetID = rally.rallyId;
            Type = RallyDataType.RAB;
        }
        

        // If neither a leader nor a building is found, LeaderName keeps its previous value.
        if (leaderData != null)
        {
            
            if (allianceData != null)
            {
                LeaderName = "[" + allianceData.allianceAcronym + "] " + leaderData.userName;
            }
            else
            {
                LeaderName = leaderData.userName;
            }
        }
        else if( buildData != null)
        {
            if (allianceData != null)
            {
                LeaderName = "[" + allianceData.allianceAcronym + "] " + buildData.BuildName;
            }
            else
            {
                LeaderName = buildData.BuildName;
            }
        }
        // After IsInit is set, the next Refresh skips Prepare and goes straight to Process, until
        // Reset clears it.
        IsPrepare = true;

        IsInit = true;

        // Must follow the type mapping, because SetMarchList branches on IsDefense and Type.
        SetMarchList();

        long curCount = 0;

        // The owner's own march is left out of the count. Example: owner 5000, joiners 2000 and
        // 3000, rally capacity 10000 give curCount 5000, TroopsInfo built with FormatThousands
        // from 5000 and 10000, and RemainCount 5000.
        for (int i = 0; i < MarchList.Count; i++)
        {
            DB.MarchData march = MarchList[i];
            if (march != null && march.ownerUid != OwerID)
            {
                curCount += march.troopsInfo.totalCount;
            }
        }
        JoinNum = MarchList.Count.ToString();
        this.TroopsInfo = Utils.FormatThousands(curCount.ToString()) + "/" + Utils.FormatThousands(maxCount.ToString());
        TargetCityID = rally.targetCityId;
        if (cityData != null)
            ReinforceLocation = cityData.cityLocation;

        // Attack rallies start from joinRally; defense, GVE and RAB replace it below.
        ReinforceMarchType = MarchAllocDlg.MarchType.joinRally;

        if (IsDefense)
        {
            ReinforceMarchType = MarchAllocDlg.MarchType.reinforce;
            IsJoined = rally.targetUid == PlayerData.inst.uid;

            if (buildData != null)
            {
                ReinforceMarchType = buildData.ReinforceMarchType;
                ReinforceLocation = buildData.Location;
                // Room left at the building, clamped so it never goes below -1. Example: capacity
                // 1000 with 1500 present gives -500, which becomes -1.
                DesTroopCount = maxCount - curCount;
                if(DesTroopCount < -1)
                {
                    DesTroopCount = -1;
                }
            }
            // A location still at (0,0) counts as unset and falls back to the rally's own
            // location.
            if (ReinforceLocation.X == 0 && ReinforceLocation.Y == 0)
                ReinforceLocation = rally.location;

            EmptySlot = 0;
        }
        else
        {            
            // For an attack, reinforcements go to the rally owner's city.
            cityData = DBManager.inst.DB_City.Get(rally.ownerCityId);            
            IsJoined = rally.isJoined;
            // Example: 5 unlocked slots and 3 marches give 2 empty slots.
            EmptySlot = (long)rally.unlockSlotNumber - MarchList.Count;

            if (cityData != null)
                ReinforceLocation = cityData.cityLocation;

            if(Type == RallyDataType.GVE)
            {
                ReinforceMarchType = MarchAllocDlg.MarchType.joinGveRally;
            }
            else if (Type == RallyDataType.RAB)
            {
                ReinforceMarchType = MarchAllocDlg.MarchType.joinRabRally;
            }
        }


        // Not clamped, so this is negative when troops exceed capacity.
        RemainCount = maxCount - curCount;
    }

    private int CompareMarch(DB.MarchData a, DB.MarchData b)
    {
        return a.marchId.CompareTo(b.marchId);
    }

    private void SetMarchList()
    {
        DB.RallyData rally = DBManager.inst.DB_Rally.Get(DataID);
        if (!IsDefense)
        {
            List<DB.MarchData> temp = new List<DB.MarchData>();
            // Collects the marches in joined slots. It skips slots with no march id, marches
            // missing from the table and duplicates.
            foreach (var slot in rally.slotsInfo_joined.Values)
            {
                if (slot.marchId > 0)
                {
                    DB.MarchData curMarch = DBManager.inst.DB_March.Get(slot.marchId);

                    if (curMarch != null && !temp.Contains(curMarch))
                    {
                        temp.Add(curMarch);
                    }
                }
            }
            MarchList = temp;
        }
        else
        {
            // Defense uses reinforcements to the target user, or the building's list for Building.
            // Any other type leaves the list as it was.
            switch(this.Type)
            {
                case RallyDataType.PVP:
                case RallyDataType.GVE:
                case RallyDataType.RAB:
                    MarchList = DBManager.inst.DB_March.GetReinforceByUid(rally.targetUid);
                    break;
                case RallyDataType.Building:
                    MarchList = buildData.MarchList;
                    break;
                default:
                    break;
            }
        }

        // Sorts the list in place by ascending marchId.
        MarchList.Sort(CompareMarch);
    }

    protected override void Process()
    {
        DB.RallyData rally = DBManager.inst.DB_Rally.Get(DataID);

        CanJoin = false;

        // Joining is open only while rallying. IsCallBack is set in the waiting-to-attack and
        // attacking states and is not set back to false here.
        switch (rally.state)
        {
            case RallyData.RallyState.waitRallying:
                CanJoin = true;

                // Remaining wait, clamped at 0. Example: if oneOverTimeDuration is 1/300 and 120
                // seconds remain, the value is 1 - 0.4 = 0.6, rising toward 1.
                long duration = rally.waitTimeDuration.endTime - Oscillator.Instance.ServerTime.ServerTimestamp;
                if (duration < 0)
                {
                    duration = 0;
                }

                ProgressValue = 1f - duration * rally.waitTimeDuration.oneOverTimeDuration;

                string content = string.Empty;
                // Super rallies use a separate label key.
                if(rally.IsSuperRally())
                {
                    content = "march_mega_rallying_name";
                }
                else
                {
                    content = "war_rally_rallying";
                }
                ProgressContent = ScriptLocalization.Get(content, true) + " " + Utils.FormatTime(duration, false, false, true);
                break;
            case RallyData.RallyState.waitAttacking:
                ProgressValue = 1f;
                ProgressContent = ScriptLocalization.Get("war_rally_uppercase_rallied", true);
                IsCallBack = true;
                break;
            case RallyData.RallyState.attacking:
                // Progress of the rally's own march, falling from 1 as it advances; a missing
                // march leaves the values unchanged.
                DB.MarchData marchData = DBManager.inst.DB_March.Get(rally.rallyMarchId);
                IsCallBack = true;
                if (marchData != null)
                {
                    JobHandle job = JobManager.Instance.GetJob(marchData.jobId);
                    long _maxTime = marchData.endTime - marchData.startTime;
                    long _startTime = NetServerTime.inst.ServerTimestamp - marchData.startTime;
                    float v = _startTime / ((float)_maxTime);
                    v = 1f - v;
                    long remainTime = _maxTime - _startTime;

                    if (v < 1.0f)
                    {
                        ProgressValue = v;
                        ProgressContent = ScriptLocalization.Get("war_rally_marching", true) + " " + Utils.FormatTime(remainTime, false, false, true);
                    }
                    else
                    {
                        ProgressValue = 1.0f;
                        ProgressContent = ScriptLocalization.Get("war_rally_uppercase_rallied", true);
                    }
                }
                break;
            case RallyData.RallyState.done:
                ProgressValue = 1f;
                ProgressContent = ScriptLocalization.Get("war_rally_uppercase_rallied", true);
                break;
        }
    }
}
