using System.Collections;

/// <summary>
/// One round (phase) of the cross-kingdom alliance tournament: its times from the configured
/// phases and its grouping/battle progress, decoded by PeakednessBattleActivityData.
/// Timeline: WaitStart until the previous round (or the registration) is over, Grouping until
/// MatchTime, Prepare until StartTime, InBattle until EndTime, Reward until RewardTime, then
/// Finished.
/// </summary>
public class RoundData
{
    public enum State
    {
        UnOpen,
        WaitStart,
        Grouping,
        Prepare,
        InBattle,
        Reward,
        Finished,
    }

    public RoundType RoundType;
    public RoundData PreviousRound;

    public long MatchTime;
    public long StartTime;
    public long EndTime;
    public long RewardTime;

    public long GroupLimit;
    public bool BattleCompleted;
    public bool GroupCompleted;
    public bool BattleWin;
    public long GroupId;

    /// <summary>
    /// The phase key the server uses for this round ("preliminaries", "quarter_finals", ...).
    /// </summary>
    public string Key
    {
        get { return PeakednessBattlePayload.Instance.GetPhaseByRoundType(RoundType); }
    }

    public string RoundName
    {
        get { return PeakednessBattlePayload.Instance.GetRoundName(RoundType); }
    }

    public string ParentRoundName
    {
        get { return PeakednessBattlePayload.Instance.GetRoundParentName(RoundType); }
    }

    /// <summary>
    /// A round with no groups configured is skipped by the tournament.
    /// </summary>
    public bool Valid
    {
        get { return GroupLimit > 0; }
    }

    /// <summary>
    /// The player's alliance plays this round: the first valid round needs a successful sign-up,
    /// a later one a win in the last valid round before it.
    /// </summary>
    public bool HaveJoined
    {
        get
        {
            if (GroupId > 0)
                return true;
            RoundData pre = PreviousRound;
            while (pre != null && !pre.Valid)
                pre = pre.PreviousRound;
            if (pre == null)
                return ActivityManager.Intance.PeakednessBattle.SignUpSucessed;
            return pre.HaveJoined && pre.BattleCompleted && pre.BattleWin;
        }
    }

    /// <summary>
    /// Time from which this round's grouping runs: the end of the previous round's rewards, or the
    /// end of the registration for the first round.
    /// </summary>
    protected long GroupingStartTime
    {
        get
        {
            RoundData pre = PreviousRound;
            while (pre != null && !pre.Valid)
                pre = pre.PreviousRound;
            if (pre != null)
                return pre.RewardTime;
            return ActivityManager.Intance.PeakednessBattle.RegistEndTime;
        }
    }

    public State CurrentState
    {
        get
        {
            if (!Valid)
                return State.UnOpen;
            long now = NetServerTime.inst.ServerTimestamp;
            if (now < GroupingStartTime)
                return State.WaitStart;
            if (now < MatchTime)
                return State.Grouping;
            if (now < StartTime)
                return State.Prepare;
            if (now < EndTime)
                return State.InBattle;
            if (now < RewardTime)
                return State.Reward;
            return State.Finished;
        }
    }

    /// <summary>
    /// Seconds to the end of the current state (0 once finished or not open).
    /// </summary>
    public long RemainTime
    {
        get
        {
            long now = NetServerTime.inst.ServerTimestamp;
            long end = 0;
            switch (CurrentState)
            {
                case State.WaitStart:
                    end = GroupingStartTime;
                    break;
                case State.Grouping:
                    end = MatchTime;
                    break;
                case State.Prepare:
                    end = StartTime;
                    break;
                case State.InBattle:
                    end = EndTime;
                    break;
                case State.Reward:
                    end = RewardTime;
                    break;
            }
            return end > now ? end - now : 0;
        }
    }

    /// <summary>
    /// phases[Key] holds the round's "match_date", "start_date", "end_date" and "reward_date"; the
    /// three tables map phase keys to the round's group count, battle-ended flag and
    /// grouping-ended flag.
    /// </summary>
    public void Decode(Hashtable phases, Hashtable phaseGroupLimits, Hashtable phaseBattleEndings, Hashtable phaseGroupingEndings)
    {
        string key = Key;
        if (phases != null && phases.ContainsKey(key))
        {
            Hashtable phase = phases[key] as Hashtable;
            if (phase != null)
            {
                DB.DatabaseTools.UpdateData(phase, "match_date", ref MatchTime);
                DB.DatabaseTools.UpdateData(phase, "start_date", ref StartTime);
                DB.DatabaseTools.UpdateData(phase, "end_date", ref EndTime);
                DB.DatabaseTools.UpdateData(phase, "reward_date", ref RewardTime);
            }
        }

        GroupLimit = 0;
        if (phaseGroupLimits != null)
            DB.DatabaseTools.UpdateData(phaseGroupLimits, key, ref GroupLimit);

        BattleCompleted = ReadFlag(phaseBattleEndings, key);
        GroupCompleted = ReadFlag(phaseGroupingEndings, key);
    }

    static bool ReadFlag(Hashtable table, string key)
    {
        if (table == null || !table.ContainsKey(key) || table[key] == null)
            return false;
        string text = table[key].ToString();
        long value;
        if (long.TryParse(text, out value))
            return value != 0;
        bool flag;
        return bool.TryParse(text, out flag) && flag;
    }
}
