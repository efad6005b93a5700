/*
 * Models a tournament activity with a registration window followed by four rounds, and works out
 * its current phase from the server clock. Decode fills the overall and registration times from
 * the server table. It then creates or reuses one RoundData per round, in AllRoundType order, and
 * chains them through PreviousRound. After that it applies history ranks and support counts, then
 * raises OnActivityDataChanged. CurrentState derives the phase on every read and stores the time
 * left as a side effect. CurrentStateRemainTime is therefore only current right after CurrentState
 * is read, and StatusDescription reads them in that order. CurrentRound and CurrentRoundData are
 * both derived from CurrentState.
 */
using System.Collections.Generic;
using System.Collections;
using System;

public class PeakednessBattleActivityData : ActivityBaseData
{
    /// <summary>
    /// Each round has four phases in a fixed order: Match, Prepare, Battle, Reward. CurrentState
    /// returns Closed both before StartTime and from EndTime onward.
    /// </summary>
    public enum State
    {
        Unknown,
        UnOpend,
        Register,
        PreliminariesMatch,
        PreliminariesPrepare,
        PreliminariesBattle,
        PreliminariesReward,
        QuarterFinalsMatch,
        QuarterFinalsPrepare,
        QuarterFinalsBattle,
        QuarterFinalsReward,
        SemiFinalsMatch,
        SemiFinalsPrepare,
        SemiFinalsBattle,
        SemiFinalsReward,
        FinalsMatch,
        FinalsPrepare,
        FinalsBattle,
        FinalsReward,
        Finished,
        Closed,
    }

    /// <summary>
    /// Overwritten by every CurrentState read: it is reset to 0 and then set to the seconds until
    /// the current phase boundary. It stays 0 for Unknown and for Closed after EndTime.
    /// </summary>
    private long _currentStateRemainTime = 0;

    /// <summary>
    /// Filled by Decode, which creates missing entries and reuses existing ones.
    /// GetRoundData(RoundType) returns null for a round that is absent here.
    /// </summary>
    public Dictionary<RoundType, RoundData> AllRoundData = new Dictionary<RoundType, RoundData>();
    public long StartTime;
    public long EndTime;
    public long CloseTime;
    public long RegistStartTime;
    public long RegistEndTime;
    public string CurrentStep;
    /// <summary>
    /// The order matters: Decode walks this array to link each round's PreviousRound to the entry
    /// before it, so Preliminaries has none and Finals points to SemiFinals.
    /// </summary>
    public RoundType[] AllRoundType = new RoundType[] { RoundType.Preliminaries, RoundType.QuarterFinals, RoundType.SemiFinals, RoundType.Finals };

    public string NextPhase = string.Empty;

    public SignUpInformation SignUpInformation = new SignUpInformation();
    /// <summary>
    /// Decode resets this to false each time. It becomes true only when history_ranks holds a
    /// "register" entry with rank 1.
    /// </summary>
    public bool SignUpSucessed;

    /// <summary>
    /// Filled from support_number key "0" by Decode. GetSupportCount returns it for Preliminaries
    /// and QuarterFinals, and returns _finalSupportCount for every other round type.
    /// </summary>
    protected long _preliminarySupportCount = 0;
    protected long _finalSupportCount = 0;
    /// <summary>
    /// Set when Decode receives a null source, or when stopped_type is direct_stopped or
    /// halfway_stopped. While set, IsOpend is false, so CurrentRoundData returns null.
    /// </summary>
    public bool ForceClosed;

    /// <summary>
    /// Holds the value computed by the most recent CurrentState read, so read CurrentState first to
    /// get a figure that matches the present time.
    /// </summary>
    public long CurrentStateRemainTime
    {
        get
        {
            return _currentStateRemainTime;
        }
    }

    public RoundData CurrentRoundData
    {
        get
        {
            // Returns null outside the open window, during registration, Finished, Closed or
            // Unknown, or when the round has no entry in AllRoundData.
            if (IsOpend && CurrentRound != RoundType.None)
            {
                return GetRoundData(CurrentRound);
            }
            return null;
        }
    }

    public RoundType CurrentRound
    {
        get
        {
            // Each read recomputes CurrentState, which also overwrites _currentStateRemainTime.
            switch (CurrentState)
            {
                case State.PreliminariesMatch:
                case State.PreliminariesPrepare:
                case State.PreliminariesBattle:
                case State.PreliminariesReward:
                    return RoundType.Preliminaries;
                case State.QuarterFinalsMatch:
                case State.QuarterFinalsPrepare:
                case State.QuarterFinalsBattle:
                case State.QuarterFinalsReward:
                    return RoundType.QuarterFinals;
                case State.SemiFinalsMatch:
                case State.SemiFinalsPrepare:
                case State.SemiFinalsBattle:
                case State.SemiFinalsReward:
                    return RoundType.SemiFinals;
                case State.FinalsMatch:
                case State.FinalsPrepare:
                case State.FinalsBattle:
                case State.FinalsReward:
                    return RoundType.Finals;
                default:
                    return RoundType.None;
            }
        }
    }

    public State CurrentState
    {
        get
        {
            // The int timestamp is compared against long fields, so all the boundaries below are
            // in the same unit as the server timestamp.
            int timeStamp = NetServerTime.inst.ServerTimestamp;
            // Reset first so that the branches that set no remaining time (Closed after EndTime,
            // Unknown) report 0 rather than a stale value.
            _currentStateRemainTime = 0;

            //未开始
            if (timeStamp < StartTime)
            {
                _currentStateRemainTime = StartTime - timeStamp;
                // This Closed branch reports the time until StartTime. The Closed branch after
                // EndTime leaves the remaining time at 0.
                return State.Closed;
            }
            else if (timeStamp < RegistStartTime)
            {
                _currentStateRemainTime = RegistStartTime - timeStamp;
                return State.UnOpend;
            }
            //报名
            else if (timeStamp < RegistEndTime)
            {
                _currentStateRemainTime = RegistEndTime - timeStamp;
                return State.Register;
            }

            // Past this point every round entry is dereferenced, so all four rounds must already
            // exist in AllRoundData; Decode creates them when conf.phases is present.
            RoundData PreliminariesData = GetRoundData(RoundType.Preliminaries);
            // A round is examined only while it is Valid and not BattleCompleted. Otherwise
            // control falls through to the next round, so a completed round never reports its
            // Reward phase. Example: registration ends at 1000 and MatchTime is 1500. At timestamp
            // 1200 this returns PreliminariesMatch with 300 remaining.
            if (PreliminariesData.Valid && !PreliminariesData.BattleCompleted)
            {
                //匹配
                if (timeStamp < PreliminariesData.MatchTime)
                {
                    _currentStateRemainTime = PreliminariesData.MatchTime - timeStamp;
                    return State.PreliminariesMatch;
                }
                //预备
                else if (timeStamp < PreliminariesData.StartTime)
                {
                    _currentStateRemainTime = PreliminariesData.StartTime - timeStamp;
                    return State.PreliminariesPrepare;
                }
                //战斗
                else if (timeStamp < PreliminariesData.EndTime)
                {
                    _currentStateRemainTime = PreliminariesData.EndTime - timeStamp;
                    return State.PreliminariesBattle;
                }
                //奖励
                else if (timeStamp < PreliminariesData.RewardTime)
                {
                    _currentStateRemainTime = PreliminariesData.RewardTime - timeStamp;
                    return State.PreliminariesReward;
                }
            }

            // A gap between the previous round's RewardTime and this round's MatchTime is reported
            // as this round's Match phase, because the first test here catches it.
            RoundData QuarterFinalsData = GetRoundData(RoundType.QuarterFinals);
            if (QuarterFinalsData.Valid && !QuarterFinalsData.BattleCompleted)
            {
                //匹配
                if (timeStamp < QuarterFinalsData.MatchTime)
                {
                    _currentStateRemainTime = QuarterFinalsData.MatchTime - timeStamp;
                    return State.QuarterFinalsMatch;
                }
                //预备
                else if (timeStamp < QuarterFinalsData.StartTime)
                {
                    _currentStateRemainTime = QuarterFinalsData.StartTime - timeStamp;
                    return State.QuarterFinalsPrepare;
                }
                //战斗
                else if (timeStamp < QuarterFinalsData.EndTime)
                {
                    _currentStateRemainTime = QuarterFinalsData.EndTime - timeStamp;
                    return State.QuarterFinalsBattle;
                }
                //奖励
                else if (timeStamp < QuarterFinalsData.RewardTime)
                {
                    _currentStateRemainTime = QuarterFinalsData.RewardTime - timeStamp;
                    return State.QuarterFinalsReward;
                }
            }

            RoundData SemiFinalsData = GetRoundData(RoundType.SemiFinals);
            if (SemiFinalsData.Valid && !SemiFinalsData.BattleCompleted)
            {
                //匹配
                if (timeStamp < SemiFinalsData.MatchTime)
                {
                    _currentStateRemainTime = SemiFinalsData.MatchTime - timeStamp;
                    return State.SemiFinalsMatch;
                }
                //预备
                else if (timeStamp < SemiFinalsData.StartTime)
                {
                    _currentStateRemainTime = SemiFinalsData.StartTime - timeStamp;
                    return State.SemiFinalsPrepare;
                }
                //战斗
                else if (timeStamp < SemiFinalsData.EndTime)
                {
                    _currentStateRemainTime = SemiFinalsData.EndTime - timeStamp;
                    return State.SemiFinalsBattle;
                }
                //奖励
                else if (timeStamp < SemiFinalsData.RewardTime)
                {
                    _currentStateRemainTime = SemiFinalsData.RewardTime - timeStamp;
                    return State.SemiFinalsReward;
                }
            }

            RoundData FinalsData = GetRoundData(RoundType.Finals);
            if (FinalsData.Valid && !FinalsData.BattleCompleted)
            {
                //匹配
                if (timeStamp < FinalsData.MatchTime)
                {
                    _currentStateRemainTime = FinalsData.MatchTime - timeStamp;
                    return State.FinalsMatch;
                }
                //预备
                else if (timeStamp < FinalsData.StartTime)
                {
                    _currentStateRemainTime = FinalsData.StartTime - timeStamp;
                    return State.FinalsPrepare;
                }
                //战斗
                else if (timeStamp < FinalsData.EndTime)
                {
                    _currentStateRemainTime = FinalsData.EndTime - timeStamp;
                    return State.FinalsBattle;
                }
                //奖励
                else if (timeStamp < FinalsData.RewardTime)
                {
                    _currentStateRemainTime = FinalsData.RewardTime - timeStamp;
                    return State.FinalsReward;
                }
            }

            // The test is strictly greater. At exactly FinalsData.RewardTime this branch and the
            // Finals branch are both skipped, and the result is Unknown when that moment is before
            // EndTime.
            if (timeStamp > FinalsData.RewardTime && timeStamp < EndTime)
            {
                _currentStateRemainTime = EndTime - timeStamp;
                return State.Finished;
            }

            // Closed after the end leaves the remaining time at 0, which StatusDescription then
            // shows as a formatted zero.
            if (timeStamp >= EndTime)
            {
                return State.Closed;
            }

            // Reached when no round window and no end window match, for example when the rounds
            // are invalid or completed but FinalsData.RewardTime has not yet passed.
            return State.Unknown;
        }
    }

    public string StatusDescription
    {
        get
        {
            // CurrentState must be read before CurrentStateRemainTime, because that getter is what
            // fills in the remaining time used for the text.
            State state = CurrentState;
            string remainTime = Utils.FormatTime(CurrentStateRemainTime, true, false, true);
            switch (state)
            {
                case State.UnOpend:
                    // UnOpend fills placeholder "1" with the remaining time. Register, Finished
                    // and Closed use placeholder "0".
                    return I2.Loc.ScriptLocalization.GetWithPara("event_starts_num", new Dictionary<string, string> { { "1", remainTime } }, true);
                case State.Register:
                    return I2.Loc.ScriptLocalization.GetWithPara("alliance_warfare_enrollment_status", new Dictionary<string, string> { { "0", remainTime } }, true);
                case State.PreliminariesMatch:
                    // The sixteen round states share four templates: matching, starts-in, ends-in
                    // and auditing. Placeholder "0" takes the localized group name of the round
                    // and "1" takes the remaining time.
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_matching_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_small_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.PreliminariesPrepare:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_starts_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_small_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.PreliminariesBattle:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_ends_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_small_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.PreliminariesReward:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_aduting_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_small_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.QuarterFinalsMatch:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_matching_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_elimination_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.QuarterFinalsPrepare:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_starts_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_elimination_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.QuarterFinalsBattle:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_ends_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_elimination_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.QuarterFinalsReward:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_aduting_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_elimination_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.SemiFinalsMatch:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_matching_status", new Dictionary<string, string> {
                        { "0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_semifinal_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.SemiFinalsPrepare:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_starts_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_semifinal_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.SemiFinalsBattle:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_ends_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_semifinal_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.SemiFinalsReward:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_aduting_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_semifinal_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.FinalsMatch:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_matching_status", new Dictionary<string, string> {
                        { "0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_final_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.FinalsPrepare:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_starts_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_final_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.FinalsBattle:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_ends_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_final_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.FinalsReward:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_aduting_in_status", new Dictionary<string, string> {
                        {"0", I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_final_group_name",true) },
                        { "1", remainTime }
                    }, true);
                case State.Finished:
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_ended_results_description", new Dictionary<string, string> { {"0", remainTime } }, true);
                case State.Closed:
                    // Closed has no meaningful countdown, so a formatted zero is passed instead of
                    // remainTime.
                    return I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_ended_results_description", new Dictionary<string, string> { { "0", Utils.FormatTime(0, true, false, true) } }, true);
                case State.Unknown:
                    return I2.Loc.ScriptLocalization.Get("event_kingdom_conquest_qualifing_status", true);
                // Every State member has its own case above, so this branch only returns empty
                // text for a value outside the enum.
                default:
                    return string.Empty;
            }
        }

    }

    /// <summary>
    /// Returns the first round, in tournament order, whose RewardTime is still after serverTime,
    /// and returns Finals once all earlier RewardTimes have passed. Unlike CurrentState, it ignores
    /// Valid and BattleCompleted. Example: with Preliminaries RewardTime 2000 and QuarterFinals
    /// RewardTime 3000, time 2500 gives QuarterFinals. All four rounds must be present.
    /// </summary>
    public RoundData GetRoundDataByTime(long serverTime)
    {
        RoundData PreliminariesData = GetRoundData(RoundType.Preliminaries);
        RoundData QuarterFinalsData = GetRoundData(RoundType.QuarterFinals);
        RoundData SemiFinalsData = GetRoundData(RoundType.SemiFinals);
        RoundData FinalsData = GetRoundData(RoundType.Finals);

        if (serverTime < PreliminariesData.RewardTime)
        {
            return PreliminariesData;
        }

        if (serverTime < QuarterFinalsData.RewardTime)
        {
            return QuarterFinalsData;
        }

        if (serverTime < SemiFinalsData.RewardTime)
        {
            return SemiFinalsData;
        }

        return FinalsData;
    }

    public override ActivityType Type
    {
        get { return ActivityType.PeakednessBattle; }
    }

    public override bool IsEmpty()
    {
        // True until Decode has stored positive start and end dates from conf.phases.all.
        return StartTime <= 0 || EndTime <= 0;
    }

    public long GetSupportCount(RoundType roundType)
    {
        // Example: QuarterFinals shares the preliminary count, while SemiFinals, Finals and
        // RoundType.None all return the final count.
        switch (roundType)
        {
            case RoundType.Preliminaries:
            case RoundType.QuarterFinals:
                return _preliminarySupportCount;

            default:
                return _finalSupportCount;
        }
    }

    public bool IsInRegisterTime
    {
        get
        {
            int now = NetServerTime.inst.ServerTimestamp;

            // Both ends are inclusive. At exactly RegistEndTime this is true, but CurrentState,
            // which treats that boundary as exclusive, has already moved past Register.
            return now >= RegistStartTime && now <= RegistEndTime;
        }
    }

    public bool IsRegisterFinished
    {
        get
        {
            // Comes from the sign-up flag that SignUpInformation.Decode reads from the same source
            // table.
            return SignUpInformation.RegisterEnd;
        }
    }

    /**
    * 是否进行中
    */
    public bool IsOpend
    {
        get
        {
            if (ForceClosed)
            {
                return false;
            }

            int now = NetServerTime.inst.ServerTimestamp;

            // Both StartTime and EndTime count as open. When ForceClosed is set, the result is
            // false regardless of time.
            return now >= StartTime && now <= EndTime;
        }
    }

    /// <summary>
    /// Searches the rounds linearly by their string Key and returns the first match, or null when
    /// no round has that key. Decode uses it to map history_ranks phase names to rounds.
    /// </summary>
    public RoundData GetRoundData(string roundKey)
    {
        foreach (var roundData in AllRoundData)
        {
            if (roundData.Value.Key == roundKey)
            {
                return roundData.Value;
            }
        }

        return null;
    }

    /**
    * 获取指定轮次数据
    */
    public RoundData GetRoundData(RoundType roundType)
    {
        // TryGetValue leaves data null when the round type is absent, so callers receive null
        // rather than an exception.
        RoundData data = null;
        if (!AllRoundData.TryGetValue(roundType, out data))
        {
        }

        return data;
    }

    /// <summary>
    /// Raised at the end of each Decode with a non-null source. A null source only sets ForceClosed
    /// and does not raise it.
    /// </summary>
    public Action OnActivityDataChanged;

    public override void Decode(Hashtable source)
    {
        if (source == null)
        {
            // Returning early keeps all previously decoded times, rounds and counts as they were.
            ForceClosed = true;
            return;
        }
        // These are cleared on each decode so that a source without stopped_type or a register
        // history entry reopens the activity and clears sign-up success.
        ForceClosed = false;
        SignUpSucessed = false;
        if (source.ContainsKey("stopped_type") && source["stopped_type"] != null)
        {
            string stoppedType = source["stopped_type"].ToString();
            if (!string.IsNullOrEmpty(stoppedType))
            {
                // Any other non-empty stop type leaves the activity not force-closed.
                ForceClosed = stoppedType == "direct_stopped" || stoppedType == "halfway_stopped";
            }
        }
        // Any of these three tables may be null when its key is missing. They are passed unchanged
        // to every RoundData.Decode call.
        Hashtable phaseGroupLimits = source["phase_group_limits"] as Hashtable;
        Hashtable phaseBattleEndings = source["phase_battle_endings"] as Hashtable;
        Hashtable phaseGroupingEndings = source["phase_grouping_endings"] as Hashtable;

        SignUpInformation signUpInfo = SignUpInformation;
        signUpInfo.Decode(source);

        if (source.ContainsKey("conf"))
        {
            Hashtable conf = source["conf"] as Hashtable;
            if (conf != null && conf.ContainsKey("phases"))
            {
                Hashtable phases = conf["phases"] as Hashtable;
                if (phases != null)
                {
                    Hashtable hash = phases["all"] as Hashtable;
                    if (hash != null)
                    {
                        DB.DatabaseTools.UpdateData(hash, "start_date", ref StartTime);
                        DB.DatabaseTools.UpdateData(hash, "end_date", ref EndTime);
                        DB.DatabaseTools.UpdateData(hash, "close_date", ref CloseTime);
                    }

                    if (phases.ContainsKey("register"))
                    {
                        hash = phases["register"] as Hashtable;
                        if (hash != null)
                        {
                            DB.DatabaseTools.UpdateData(hash, "start_date", ref RegistStartTime);
                            DB.DatabaseTools.UpdateData(hash, "end_date", ref RegistEndTime);
                        }
                    }

                    RoundData preRoundData = null;

                    // Existing RoundData objects are reused, so references already held to a round
                    // see the new values. PreviousRound is relinked on each pass.
                    foreach (RoundType type in AllRoundType)
                    {
                        RoundData roundData = GetRoundData(type);
                        if (roundData == null)
                        {
                            roundData = new RoundData();
                            AllRoundData.Add(type, roundData);
                        }
                        roundData.RoundType = type;
                        roundData.Decode(phases, phaseGroupLimits, phaseBattleEndings, phaseGroupingEndings);
                        roundData.PreviousRound = preRoundData;
                        preRoundData = roundData;
                    }
                }
            }
        }

        RoundData preliminaryRound = GetRoundData(RoundType.Preliminaries);
        RoundData quarterFinalRound = GetRoundData(RoundType.QuarterFinals);
        RoundData semiFinalRound = GetRoundData(RoundType.SemiFinals);
        RoundData finalRound = GetRoundData(RoundType.Finals);
        // When the preliminary round is not valid but the quarter-final round is, the
        // quarter-final takes the preliminary MatchTime. The same rule below lets Finals take the
        // SemiFinals MatchTime. Example: preliminaries invalid with MatchTime 5000 means
        // QuarterFinals.MatchTime becomes 5000.
        if (preliminaryRound != null && quarterFinalRound != null && !preliminaryRound.Valid && quarterFinalRound.Valid)
        {
            quarterFinalRound.MatchTime = preliminaryRound.MatchTime;
        }
        if (semiFinalRound != null && finalRound != null && !semiFinalRound.Valid && finalRound.Valid)
        {
            finalRound.MatchTime = semiFinalRound.MatchTime;
        }

        if (source.ContainsKey("history_ranks"))
        {
            ArrayList list = source["history_ranks"] as ArrayList;
            if (list != null)
            {
                foreach (object objHistory in list)
                {
                    Hashtable history = objHistory as Hashtable;
                    if (history != null)
                    {
                        string phase = string.Empty;
                        if (DB.DatabaseTools.UpdateData(history, "phase", ref phase))
                        {
                            long rank = 0;
                            DB.DatabaseTools.UpdateData(history, "rank", ref rank);
                            // The round is looked up on the instance held by
                            // ActivityManager.Intance.PeakednessBattle rather than on this object,
                            // so updates land on that instance's rounds.
                            var roundData = ActivityManager.Intance.PeakednessBattle.GetRoundData(phase);
                            if (roundData != null)
                            {
                                // Only rank 1 counts as a win. group_id is read only for entries
                                // whose phase names a known round.
                                roundData.BattleWin = rank == 1;
                                DB.DatabaseTools.UpdateData(history, "group_id", ref roundData.GroupId);
                            }
                            else if (phase == "register")
                            {
                                // The registration entry has no round, so its rank 1 marks a
                                // successful sign-up instead.
                                SignUpSucessed = rank == 1;
                            }
                        }
                    }
                }
            }
        }

        // Both counts are zeroed first, so a source without support_number leaves GetSupportCount
        // at 0.
        _preliminarySupportCount = _finalSupportCount = 0;
        if (source.ContainsKey("support_number"))
        {
            Hashtable supportNumber = source["support_number"] as Hashtable;
            if (supportNumber != null)
            {
                DB.DatabaseTools.UpdateData(supportNumber, "0", ref _preliminarySupportCount);
                DB.DatabaseTools.UpdateData(supportNumber, "1", ref _finalSupportCount);
            }
        }

        // Raised only after every field has been updated, so listeners see the complete new state.
        if (OnActivityDataChanged != null)
        {
            OnActivityDataChanged();
        }

    }
}
