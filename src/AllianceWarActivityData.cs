/*
 * Holds the alliance war event's schedule and groups, filled by Decode from a server reply and
 * reset by Clear. Decode applies only the keys present in the reply. It takes the match time from
 * the registration end and the close time from the base end time when those keys are missing. A
 * group list is rebuilt only when its key is present, and each list is sorted by score.
 * GetAllianceWarState, IsStart and RemainTime work out the phase from server time and these fields
 * on every call, so nothing needs refreshing between calls.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Alliance war event: its phase times, the alliance's registration and the alliances of its
/// group, decoded from the "AC:getActivityInfo" reply. The phase follows from server time:
/// registration, matching until the groups are made, preparing until the fight starts, the fight,
/// then the results until the close time.
/// </summary>
public class AllianceWarActivityData : ActivityBaseData
{
    public enum AllianceWarState
    {
        NotOpen,
        Registering,
        RegisterFail,
        Matching,
        Preparing,
        Opened,
        Completed,
        Closed,
    }

    public long RegisterStartTime;
    public long RegisterEndTime;
    public long MatchStartTime;
    public long FightStartTime;
    public long FightEndTime;
    public long CloseTime;
    public long RegisterCDTime;
    public long AllianceRank;
    public bool IsRegistered;

    public List<AllianceGroupData> GroupDataList = new List<AllianceGroupData>();
    public List<AllianceGroupData> HistoryGroupDataList = new List<AllianceGroupData>();

    public override ActivityType Type
    {
        get { return ActivityType.AllianceWar; }
    }

    public override void Decode(Hashtable source)
    {
        if (source == null)
            return;
        // Runs before the fallbacks below, one of which reads EndTime from the base class.
        base.Decode(source);

        DB.DatabaseTools.UpdateData(source, "register_start_time", ref RegisterStartTime);
        DB.DatabaseTools.UpdateData(source, "register_end_time", ref RegisterEndTime);
        // UpdateData's result tells whether the key was present; when it is absent, matching is
        // taken to start at the registration end.
        if (!DB.DatabaseTools.UpdateData(source, "match_start_time", ref MatchStartTime))
            MatchStartTime = RegisterEndTime;
        DB.DatabaseTools.UpdateData(source, "fight_start_time", ref FightStartTime);
        DB.DatabaseTools.UpdateData(source, "fight_end_time", ref FightEndTime);
        if (!DB.DatabaseTools.UpdateData(source, "close_time", ref CloseTime))
            CloseTime = EndTime;
        DB.DatabaseTools.UpdateData(source, "register_cd_time", ref RegisterCDTime);
        DB.DatabaseTools.UpdateData(source, "alliance_rank", ref AllianceRank);
        DB.DatabaseTools.UpdateData(source, "is_registered", ref IsRegistered);

        // A reply without group_list keeps the old groups; a group_list that is not an array
        // empties them.
        if (source.ContainsKey("group_list"))
            DecodeGroups(source["group_list"] as ArrayList, GroupDataList);
        if (source.ContainsKey("history_group_list"))
            DecodeGroups(source["history_group_list"] as ArrayList, HistoryGroupDataList);
    }

    static void DecodeGroups(ArrayList list, List<AllianceGroupData> target)
    {
        target.Clear();
        if (list == null)
            return;
        foreach (object entry in list)
        {
            Hashtable table = entry as Hashtable;
            if (table == null)
                continue;
            AllianceGroupData group = new AllianceGroupData();
            group.Decode(table);
            target.Add(group);
        }
        // Highest score first, e.g. scores 40, 90, 70 end up as 90, 70, 40.
        target.Sort((a, b) => b.score.CompareTo(a.score));
    }

    public override void Clear()
    {
        base.Clear();
        RegisterStartTime = RegisterEndTime = MatchStartTime = 0;
        FightStartTime = FightEndTime = CloseTime = 0;
        RegisterCDTime = AllianceRank = 0;
        IsRegistered = false;
        GroupDataList.Clear();
        HistoryGroupDataList.Clear();
    }

    public override bool IsStart()
    {
        long now = NetServerTime.inst.ServerTimestamp;
        // Example: registration start 100 and close 500 make times 100 through 499 count as
        // started.
        return now >= RegisterStartTime && now < CloseTime;
    }

    /// <summary>
    /// Seconds to the end of the current phase; negative once the event is closed.
    /// </summary>
    public override long RemainTime
    {
        get
        {
            long now = NetServerTime.inst.ServerTimestamp;
            switch (GetAllianceWarState())
            {
                case AllianceWarState.NotOpen:
                    return RegisterStartTime - now;
                case AllianceWarState.Registering:
                    return RegisterEndTime - now;
                case AllianceWarState.Matching:
                case AllianceWarState.Preparing:
                    // Gives -1 once the fight start has passed, and while matching leaves
                    // FightStartTime at zero.
                    return FightStartTime > now ? FightStartTime - now : -1;
                case AllianceWarState.Opened:
                    return FightEndTime - now;
                case AllianceWarState.RegisterFail:
                case AllianceWarState.Completed:
                    return CloseTime - now;
                default:
                    return -1;
            }
        }
    }

    public AllianceWarState GetAllianceWarState()
    {
        long now = NetServerTime.inst.ServerTimestamp;
        if (now < RegisterStartTime)
            return AllianceWarState.NotOpen;
        if (now < RegisterEndTime)
            return AllianceWarState.Registering;
        // Checked ahead of the registration and fight fields, so from the close time on every
        // alliance reads Closed.
        if (now >= CloseTime)
            return AllianceWarState.Closed;
        if (!IsRegistered)
            return AllianceWarState.RegisterFail;
        // Grouping has not given the alliance its fight window yet.
        if (FightStartTime <= 0)
            return AllianceWarState.Matching;
        if (now < FightStartTime)
            return AllianceWarState.Preparing;
        // Example: a fight from 1000 to 2000 reads Opened at 1500, then Completed from 2000 until
        // the close time.
        if (now < FightEndTime)
            return AllianceWarState.Opened;
        return AllianceWarState.Completed;
    }
}
