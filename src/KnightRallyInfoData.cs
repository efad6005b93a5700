/*
 * Rally info for an NPC march, made by RallyInfoData.CreateByMarchId and shown as a defensive
 * Knight rally against the march's target. Prepare runs in two passes. The first pass only starts
 * loading, either alliance building data or a server reinforce-list request, and both callbacks
 * call Refresh. Because IsInit is still false, Refresh runs Prepare again. If neither source
 * exists, the second pass waits for the next outside Refresh. The second pass fills target, leader
 * name, reinforcement march list, troop totals and flags, then sets IsInit. Process then reports
 * march progress.
 */
using System.Collections;
using DB;
using I2.Loc;

public class KnightRallyInfoData : RallyInfoData
{
    /// <summary>
    /// Set when the first pass starts loading; it does not record that loading finished.
    /// </summary>
    private bool isReady = false;
    private RallyBuildingData buildData;

    public KnightRallyInfoData()
    {
    }

    /// <summary>
    /// Server callback for the reinforce list. On failure or missing keys, capacity and troop
    /// amount stay 0, so MaxCount and RemainCount become 0. Example: capacity 500000 and
    /// troops_amount 120000 give RemainCount 380000. The final Refresh runs the second Prepare
    /// pass.
    /// </summary>
    public void OnReinforceDataFresh( bool result , object orgData)
    {
        long troopAmount = 0;
        long capacity = 0;
        long armyAmount = 0;
        if(result)
        {
            Hashtable data = orgData as Hashtable;
            if(data.ContainsKey("capacity_info"))
            {
                data = data["capacity_info"] as Hashtable;

                if(data != null)
                {
                    if (data.ContainsKey("troops_amount"))
                    {
                        troopAmount = Utils.TryParseLong(data, "troops_amount");
                    }
                    if(data.ContainsKey("capacity"))
                    {
                        capacity = Utils.TryParseLong(data, "capacity");
                    }
                }
            }
        }

        // This server capacity is shown in TroopsInfo unless building data replaces it further
        // down.
        MaxCount = capacity;
        RemainCount = capacity - troopAmount;

        Refresh();
    }

    public RallyBuildingData BuildData
    {
        get { return buildData; }
    }

    private long MaxCount { get; set; }

    protected override void Prepare()
    {
        DB.MarchData marchData = DBManager.inst.DB_March.Get(DataID);

        if (marchData == null)
        {
            DispatchPrepareFail();
            return;
        }

        DB.UserData leaderData = DBManager.inst.DB_User.Get(marchData.targetUid);

        DB.AllianceData allianceData = DBManager.inst.DB_Alliance.Get(marchData.targetAllianceId);

        DB.CityData cityData = DBManager.inst.DB_City.Get(marchData.targetCityId);

        // Recreated from the march end location on every Prepare call; the null checks below treat
        // a null result as "no alliance building there".
        buildData = RallyBuildingData.Create(marchData.endLocation.X, marchData.endLocation.Y);

        if(!isReady)
        {
            isReady = true;
            if (buildData != null)
            {
                TargetIsAllianceBuild = true;
                // The building calls Refresh when it is ready, which runs the second pass.
                buildData.Ready(Refresh);
            }
            else if (leaderData != null)
            {
                Hashtable postData = new Hashtable();
                postData["uid"] = PlayerData.inst.uid;
                postData["opp_uid"] = marchData.targetUid;
                MessageHub.inst.GetPortByAction("PVP:getReinforceList").SendRequest(postData, OnReinforceDataFresh, true);
            }
            return;
        }

        // The target's city is the default reinforcement spot; building data replaces it below.
        if(cityData != null)
            ReinforceLocation = cityData.cityLocation;

        TargetID = marchData.targetUid;
        Type = RallyDataType.Knight;
        TargetCityID = marchData.targetCityId;
        ReinforceMarchType = MarchAllocDlg.MarchType.reinforce;
        // By default the list holds the reinforcements already sent to the target user.
        MarchList = DBManager.inst.DB_March.GetReinforceByUid(marchData.targetUid);

        // When the target is an alliance building, its march type, location, march list and
        // capacity replace the defaults.
        if(buildData != null)
        {
            ReinforceMarchType = buildData.ReinforceMarchType;
            ReinforceLocation = buildData.Location;
            MarchList = buildData.MarchList;
            MaxCount = buildData.MaxCount;
        }

        // The leader name is "[acronym] name" when the alliance is known, else the bare name. A
        // building's name is used only when no target user is found.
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
        else if (buildData != null)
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

        // Adds up the troops of every listed march. Example: marches of 1000, 2000 and 500 against
        // MaxCount 5000 give "3500/5000", without the thousands formatting that
        // NormalRallyInfoData uses.
        long curCount = 0;
        for (int i = 0; i < MarchList.Count; i++)
        {
            DB.MarchData march = MarchList[i];
            curCount += march.troopsInfo.totalCount;
        }

        TroopsInfo = curCount + "/" + MaxCount;

        // IsJoined is true when the player is the march's target.
        IsJoined = marchData.targetUid == PlayerData.inst.uid;

        CanJoin = true;

        IsCallBack = false;

        JoinNum = MarchList.Count.ToString();
        // Defense has no rally slots, so EmptySlot is 0.
        EmptySlot = 0;

        IsDefense = true;

        IsInit = true;
    }

    /// <summary>
    /// Runs only after Prepare has set IsInit. Joining is closed and call-back is flagged. If the
    /// march record is gone, the progress values are left as they were.
    /// </summary>
    protected override void Process()
    {
        DB.MarchData marchData = DBManager.inst.DB_March.Get(DataID);

        CanJoin = false;
        IsCallBack = true;

        if (marchData != null)
        {
            // Example: start 100, end 200, server time 150 gives a total of 100 and 50 elapsed. v
            // is then 1 - 0.5 = 0.5 with 50 remaining. At zero elapsed v is exactly 1, and the
            // rallied text is shown.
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
        
    }

}
