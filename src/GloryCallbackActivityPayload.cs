/*
 * Client-side state for a recall-and-return event, kept in one lazily created singleton that
 * fetches activity info and the local player's record from the server. Initialize must run first:
 * it calls Init to load the activity and the player's own record, and subscribes to the
 * purchase-rebate and close-event pushes and to city data changes. Dispose removes those handlers.
 * The player's record is decoded as a type-0 online user first and as a type-1 callback user only
 * if that fails, so at most one of the two is set. Claim requests re-decode the record the server
 * returns and raise OnActivityDataChanged. Recharge-rebate tiers are decoded into
 * CallbackRebateByRechargeData, both from a pull request and from a push, and the nested classes
 * reach shared state back through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class GloryCallbackActivityPayload
{
    /// <summary>
    /// A key/value pair for PushBi; the "loading_step" default is always overwritten there, because
    /// PushBi sets key from its arguments.
    /// </summary>
    public class BIStep
    {
        public string key = "loading_step";
        public string value;
    }

    /// <summary>
    /// Up to three pairs serialized by PushBi; slots stay null when fewer argument pairs are
    /// passed.
    /// </summary>
    public class BIDataFormat{
        public BIStep d_c1;
        public BIStep d_c2;
        public BIStep d_c3;
    }

    /// <summary>
    /// 活动数据
    /// </summary>
    public class GloryCallbackActivity
    {
        /// <summary>
        /// Built by Init and filled by Decode; if Decode fails, Init drops the instance and
        /// Activity stays null.
        /// </summary>
        public GloryCallbackActivity() { }

        /// <summary>
        /// Server user type, -1 until decoded. IsRunning branches on 0, 1 and everything else, and
        /// CanOpen opens the UI only for values above -1. CanOpen and OnDataChanged treat -1 and -2
        /// as stronghold-level-too-low cases.
        /// </summary>
        private long _type = -1;
        /// <summary>
        /// Only compared with zero, both in CallbackButtonLabel and in IsRunning's type-0 branch.
        /// </summary>
        private long _callNumber;

        /// <summary>
        /// _callDays is the call phase length in days counted from _startTime; _backDays is the
        /// return phase length in days counted from the callback user's BackTime.
        /// </summary>
        private long _callDays;
        private long _backDays;

        /// <summary>
        /// Server timestamps in seconds, compared directly with NetServerTime.inst.ServerTimestamp.
        /// </summary>
        private long _startTime;
        private long _endTime;

        private string _code = string.Empty;
        /// <summary>
        /// Read by CanCall and inverted by CanSkipActiveState; true only until the first successful
        /// Decode sets it from the payload.
        /// </summary>
        private bool _callSwitch = true;
        private bool _paused = false;

        private long _dailyRewardEndTime = 0;

        /// <summary>
        /// call_switch and paused default to false when the key is absent because state is reset to
        /// -1 and only values above 0 count as on; the other fields keep their previous values if
        /// absent.
        /// </summary>
        public bool Decode(Hashtable org)
        {
            // A null table returns false and leaves every field as it was.
            if (org != null)
            {
                DatabaseTools.UpdateData(org, "start_time", ref _startTime);
                DatabaseTools.UpdateData(org, "end_time", ref _endTime);
                // The temporary is reset to -1 before each read, so a call_switch value cannot
                // carry over into paused when the paused key is absent.
                long state = -1;
                DatabaseTools.UpdateData(org, "call_switch", ref state);
                _callSwitch = state > 0;
                state = -1;
                DatabaseTools.UpdateData(org, "paused", ref state);
                _paused = state > 0;
                DatabaseTools.UpdateData(org, "type", ref _type);
                DatabaseTools.UpdateData(org, "call_number", ref _callNumber);
                DatabaseTools.UpdateData(org, "call_days", ref _callDays);
                DatabaseTools.UpdateData(org, "back_days", ref _backDays);
                return true;
            }
            return false;
        }

        /// <summary>
        /// While this is true, IsRunning returns false before any time check.
        /// </summary>
        public bool Pasuse
        {
            get
            {
                return _paused;
            }
        }

        public long CallDays
        {
            get
            {
                return _callDays;
            }
        }

        public long BackDays
        {
            get
            {
                return _backDays;
            }
        }

        public long CallNumber
        {
            get
            {
                return _callNumber;
            }
        }

        public long UserType
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// For type 1 with an activated callback user, the return phase ends BackDays after
        /// BackTime, and this value is not clamped, so it can go negative. Example: BackDays 7 and
        /// now one day past BackTime gives 604800 - 86400 = 518400. Every other case counts down to
        /// _endTime and is clamped at zero.
        /// </summary>
        public long RemainTime
        {
            get
            {
                if (UserType == 1)
                {
                    // This is null when the player's record was decoded as an online user or not
                    // decoded at all, and then the end-time branch is used.
                    GloryCallbackUserData instance = GloryCallbackActivityPayload.Instance.CallbackUser;
                    if(instance != null && instance.HaveActived())
                    {
                        return BackDays * 24 * 3600 + instance.BackTime - NetServerTime.inst.ServerTimestamp;
                    }
                }
                long time = _endTime - NetServerTime.inst.ServerTimestamp;
                if (time < 0)
                    time = 0;
                return time;
            }
        }

        //召回界面 结束时间
        public long CallbackRemainTime
        {
            // Seconds left in the call phase, clamped at zero. Example: CallDays 3 with the start
            // two days ago gives 259200 - 172800 = 86400.
            get
            {
                long fullTime = 24 * 3600 * CallDays;

                long curTime = NetServerTime.inst.ServerTimestamp - _startTime;

                long remainTime = fullTime - curTime;
                if (remainTime < 0)
                    remainTime = 0;

                return remainTime;
            }
        }

        /// <summary>
        /// Both branches return the same icon name, so the result does not depend on the call
        /// count.
        /// </summary>
        public string CallbackButtonIcon
        {
            get
            {
                if (_callNumber > 0)
                {
                    return "icon_glory_summon";
                }
                else
                {
                    return "icon_glory_summon";
                }
            }
        }

        /// <summary>
        /// After at least one successful call the label counts down the whole event through
        /// RemainTime; before that it counts down only the call phase.
        /// </summary>
        public string CallbackButtonLabel
        {
            get
            {
                if (_callNumber > 0)
                {
                    return Utils.FormatTime(RemainTime, true, false, true);
                }
                else
                {
                    return Utils.FormatTime(CallbackRemainTime, true, false, true);
                }
            }
        }

        /// <summary>
        /// Time to _endTime less one day, clamped at zero. Example: 90000 s to the end gives 3600.
        /// </summary>
        public long DailyRewardRemainTime
        {
            get
            {
                long time = _endTime - NetServerTime.inst.ServerTimestamp;
                time -= 86400;
                if (time < 0)
                    time = 0;
                return time;
            }
        }

        /// <summary>
        /// The full configured span from start to end; it does not depend on the current time and
        /// is not clamped.
        /// </summary>
        public long AcitityTime
        {
            get
            {
                return _endTime - _startTime;
            }
        }

        public bool CanCall
        {
            get
            {
                return _callSwitch;
            }
        }

        /// <summary>
        /// When the call switch is off, HaveActived counts every callback user as activated without
        /// checking for a call uid.
        /// </summary>
        public bool CanSkipActiveState
        {
            get
            {
                return !_callSwitch;
            }
        }

        /// <summary>
        /// Sets a window that started one day ago and ends 37 days after the start; every other
        /// field is left untouched.
        /// </summary>
        public void FakeData()
        {
            _startTime = NetServerTime.inst.ServerTimestamp - 24*3600;
            _endTime = _startTime + 24 * 3600 * 37;
        }

        public string CallbackPackageGroupId{
            get{ return "iap_package_event_return"; }
        }
    }

    /// <summary>
    /// The player's record when the server reports type 0. It holds the recall code, the number of
    /// players called, and the reward ids already claimed from the call-count and active-score
    /// tables.
    /// </summary>
    public class GloryOnlineUserData
    {
        public GloryOnlineUserData() { }

        /// <summary>
        /// The type Decode expects; a payload with any other type, or with no type (read as -1), is
        /// rejected.
        /// </summary>
        private int _type = 0;
        private string _code = string.Empty;
        private long _callNumber;
        /// <summary>
        /// Both claim lists are null before the first successful Decode and are replaced wholesale
        /// on each decode, because GetReward returns a new list.
        /// </summary>
        private List<long> _claimCallbackRewards;
        private long _activeValue;
        private List<long> _claimActiveRewards;

        public void FakeData()
        {
            _code = "DSSDDD";
            _activeValue = 100;
        }

        /// <summary>
        /// The id is checked against both claim lists, and a null list counts as empty.
        /// </summary>
        public bool HasClaim(long internalId)
        {
            if( _claimCallbackRewards != null && _claimCallbackRewards.Contains(internalId))
            {
                return true;
            }
            if (_claimActiveRewards != null && _claimActiveRewards.Contains(internalId))
            {
                return true;
            }
            return false;
        }

        public string Code
        {
            get { return _code; }
        }

        public long ActiveValue
        {
            get
            {
                return _activeValue;
            }
        }

        public long CallNumber
        {
            get
            {
                return _callNumber;
            }
        }

        /// <summary>
        /// Rejects anything that is not a non-empty Hashtable of type 0, and leaves the fields
        /// unchanged when it does. DecodeUserData relies on this rejection to fall through to
        /// GloryCallbackUserData.
        /// </summary>
        public bool Decode(object org)
        {
            Hashtable orgData = org as Hashtable;
            if (orgData == null || orgData.Count == 0)
                return false;

            long type = -1;
            DatabaseTools.UpdateData(orgData, "type", ref type);
            if (type != _type)
                return false;

            DatabaseTools.UpdateData(orgData, "code", ref _code);
            DatabaseTools.UpdateData(orgData, "call_number", ref _callNumber);
            _claimCallbackRewards = GloryCallbackActivityPayload.Instance.GetReward(orgData, "call_number_reward");
            DatabaseTools.UpdateData(orgData, "active_value", ref _activeValue);
            _claimActiveRewards = GloryCallbackActivityPayload.Instance.GetReward(orgData, "active_reward");
            return true;
        }

        /// <summary>
        /// Counts config entries whose Number threshold has been reached and whose id is unclaimed;
        /// only whether the count is above zero matters. Example: CallNumber 3, thresholds 1, 3 and
        /// 5, with the first already claimed, leaves one entry, so the result is true.
        /// </summary>
        public bool NeedShowCallNumTip()
        {
            long tipCount = 0;
            List<GloryCallbackNumerRewardInfo> reward = ConfigManager.inst.DB_CallbackNumberReward.GetTotalData();
            for (int i = 0; i < reward.Count; ++i)
            {
                GloryCallbackNumerRewardInfo info = reward[i];
                if (CallNumber >= info.Number && !HasClaim(info.internalId))
                    tipCount++;
            }
            return tipCount > 0;
        }

        /// <summary>
        /// Uses the same counting as NeedShowCallNumTip, but with ActiveValue against ActiveScore,
        /// and returns false while no activity is loaded.
        /// </summary>
        public bool NeedShowGiftTip()
        {
            if (Instance.Activity == null)
                return false;
            long tipCount = 0;
            List<GloryCallbackActiveRewardInfo> reward = ConfigManager.inst.DB_CallbackActiveReward.GetTotalData();
            for (int i = 0; i < reward.Count; ++i)
            {
                GloryCallbackActiveRewardInfo info = reward[i];
                if (ActiveValue >= info.ActiveScore && !HasClaim(info.internalId))
                    tipCount++;
            }
            return tipCount > 0;
        }
    }

    /// <summary>
    /// The player's record when the server reports type 1, covering the returning player's
    /// activation, login count, lord title and claimed login rewards.
    /// </summary>
    public class GloryCallbackUserData
    {
        public GloryCallbackUserData() { }

        private int _type = 1;
        private long _callUid;
        private long _cumulativeLogins;
        private long _backTime;
        /// <summary>
        /// Stays -1 until decoded; HaveClaimedLordTitle counts only values above zero as claimed.
        /// </summary>
        private long _cliamLordTitle = -1;
        private List<long> _claimLoginRewards;

        public long BackTime
        {
            get
            {
                return _backTime;
            }
        }

        public long LoginDays
        {
            get
            {
                return _cumulativeLogins;
            }
        }

        /// <summary>
        /// Follows the same rejection rules as GloryOnlineUserData.Decode, but expects type 1.
        /// </summary>
        public bool Decode(object org)
        {
            Hashtable orgData = org as Hashtable;
            if (orgData == null || orgData.Count == 0)
                return false;

            long type = -1;
            DatabaseTools.UpdateData(orgData, "type", ref type);
            if (type != _type)
                return false;

            DatabaseTools.UpdateData(orgData, "call_uid", ref _callUid);
            DatabaseTools.UpdateData(orgData, "claim_lord_title", ref _cliamLordTitle);
            DatabaseTools.UpdateData(orgData, "back_time", ref _backTime);
            DatabaseTools.UpdateData(orgData, "cumulative_login", ref _cumulativeLogins);
            //login
            _claimLoginRewards = GloryCallbackActivityPayload.Instance.GetReward(orgData, "cumulative_login_reward");
            return true;
        }

        /// <summary>
        /// A reward is reachable once its day is at or below the cumulative login count. Example:
        /// the day-3 reward with 3 logins gives true.
        /// </summary>
        public bool CanClaimLoginReward(ReturnLoginRewardInfo rewardInfo)
        {
            return rewardInfo.day <= _cumulativeLogins;
        }

        public bool HaveClaimedLoginReward(ReturnLoginRewardInfo rewardInfo)
        {
            return _claimLoginRewards != null && _claimLoginRewards.Contains(rewardInfo.internalId);
        }

        /// <summary>
        /// Daily-active points are forced to zero when an activity is loaded and the player is not
        /// activated; with no activity loaded, the raw points are returned.
        /// </summary>
        public long Score
        {
            get
            {
                long tmpScore = DBManager.inst.DB_DailyActives.CurrentPoint;
                GloryCallbackActivity activity = GloryCallbackActivityPayload.Instance.Activity;
                if (activity != null)
                {
                    if (!HaveActived())
                    {
                        tmpScore = 0;
                    }
                }

                return tmpScore;
            }
        }

        public bool CanClaimScoreReward(ReturnDailyActiveRewardInfo rewardInfo)
        {
            return Score >= rewardInfo.score;
        }

        /// <summary>
        /// Claim state for score rewards is read from DB_DailyActives, not from this record.
        /// </summary>
        public bool HaveClaimedScoreReward(ReturnDailyActiveRewardInfo rewardInfo)
        {
            return DBManager.inst.DB_DailyActives.IsCBHadOpen(rewardInfo.internalId);
        }

        public bool CanClaimLordTitle()
        {
            return HaveActived();
        }

        public bool HaveClaimedLordTitle()
        {
            return _cliamLordTitle > 0;
        }

        /// <summary>
        /// With an activity loaded and its call switch off, activation is assumed. In every other
        /// case, including no activity, only a positive call uid counts.
        /// </summary>
        public bool HaveActived()
        {
            GloryCallbackActivity activity = GloryCallbackActivityPayload.Instance.Activity;
            if (activity != null)
            {
                //如果不需要主动激活 判断一下activity里面的信息
                if (activity.CanSkipActiveState)
                {
                    return true;
                }
            }
            return _callUid > 0;
        }

        public bool NeedShowLordTitleTip()
        {
            return CanClaimLordTitle() && !HaveClaimedLordTitle();
        }

        /// <summary>
        /// 活动中礼包要有小红点
        /// </summary>
        /// <returns></returns>
        public bool NeedShowGiftTip()
        {
            // No red dot without an activity or before activation. After that, the first reachable
            // unclaimed login reward, then the first reachable unclaimed score reward, returns
            // true early.
            if (Instance.Activity == null)
                return false;
            if (!HaveActived())
                return false;
            //判断回归玩家的登录可领取奖励 是否已领取
            //判断回归玩家的累积可领取奖励 是否已领取
            List<ReturnLoginRewardInfo> tmpLoginInfos = ConfigManager.inst.DB_ReturnLoginRewards.GetAllData();
            foreach (ReturnLoginRewardInfo t in tmpLoginInfos)
            {
                bool hasClaim = HaveClaimedLoginReward(t);
                if (!hasClaim && CanClaimLoginReward(t))
                {
                    return true;
                }
            }
            List<ReturnDailyActiveRewardInfo> tmpActiveInfos = ConfigManager.inst.DB_ReturnDailyActiveRewards.GetAllData();
            foreach (ReturnDailyActiveRewardInfo t in tmpActiveInfos)
            {
                bool hasClaim = false;
                hasClaim = HaveClaimedScoreReward(t);
                if (!hasClaim && CanClaimScoreReward(t))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Profile fields common to the recall list and feedback entries. Subclasses add their own
    /// fields only after this Decode succeeds.
    /// </summary>
    public class GloryUserBaseData
    {
        public GloryUserBaseData() { }

        private long _uid;
        private long _portrait;
        private long _lordTitle;
        private string _name = string.Empty;
        private string _icon = string.Empty;
        private string _tag = string.Empty;
        private string _allianceName = string.Empty;

        public Int64 Portrait { get { return _portrait; } }
        /// <summary>
        /// Example: portrait 12 gives "Texture/Hero/player_portrait_12".
        /// </summary>
        public string PortraitPath
        {
            get
            {
                return "Texture/Hero/player_portrait_" + _portrait;
            }
        }

        public string Name { get { return _name; } }
        /// <summary>
        /// Example: tag "T1" with name "N" gives "[T1]N"; an empty tag gives the name alone.
        /// </summary>
        public string FullName
        {
            get
            {
                string fullName = string.Empty;
                if (!string.IsNullOrEmpty(_tag))
                    fullName = "[" + _tag + "]";
                fullName += _name;
                return fullName;
            }
        }

        public Int64 LordTitle { get { return _lordTitle; } }

        public string Icon { get { return _icon; } }

        public long Uid { get { return _uid; } }

        /// <summary>
        /// Unlike the player records, there is no type check here; any non-empty Hashtable is
        /// accepted.
        /// </summary>
        public virtual bool Decode(object org)
        {
            Hashtable orgData = org as Hashtable;
            if (orgData == null || orgData.Count == 0)
                return false;

            DatabaseTools.UpdateData(orgData, "uid", ref _uid);
            DatabaseTools.UpdateData(orgData, "name", ref _name);
            DatabaseTools.UpdateData(orgData, "icon", ref _icon);
            DatabaseTools.UpdateData(orgData, "portrait", ref _portrait);
            DatabaseTools.UpdateData(orgData, "lord_title", ref _lordTitle);
            DatabaseTools.UpdateData(orgData, "tag", ref _tag);
            DatabaseTools.UpdateData(orgData, "alliance_name", ref _allianceName);
            return true;
        }
    }

    /// <summary>
    /// An entry in the list fetched by FetchNeedToCallbackUserList.
    /// </summary>
    public class GloryNeedToCallbackUserData : GloryUserBaseData
    {
        public GloryNeedToCallbackUserData() { }

        public long LoginTime { get { return _lastLoginTime; } }
        /// <summary>
        /// Returns empty whenever the alliance tag is empty, even when a name is set; otherwise
        /// returns "[tag]name".
        /// </summary>
        public string UnderCallUserName
        {
            get
            {
                if (string.IsNullOrEmpty(_underCallAllianceTag))
                    return string.Empty;

                string fullName = string.Empty;
                if (!string.IsNullOrEmpty(_underCallAllianceTag))
                    fullName = "[" + _underCallAllianceTag + "]";
                fullName += _underCallUserName;
                return fullName;
            }
        }

        private long _lastLoginTime;
        private string _underCallUserName = string.Empty;
        private string _underCallAllianceTag = string.Empty;

        public override bool Decode(object org)
        {
            if (base.Decode(org))
            {
                // Base Decode succeeded, so org is known to be a non-empty Hashtable here.
                DatabaseTools.UpdateData(org as Hashtable, "last_login_time", ref _lastLoginTime);
                DatabaseTools.UpdateData(org as Hashtable, "call_name", ref _underCallUserName);
                DatabaseTools.UpdateData(org as Hashtable, "call_alliance_tag", ref _underCallAllianceTag);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// An entry in the feedback list fetched by FecthCallbackUserFeedbackActiveList.
    /// </summary>
    public class GloryCallbackUserFeedbackData : GloryUserBaseData
    {
        public GloryCallbackUserFeedbackData() { }

        private long _activeValue;
        private long _activeTime;
        private long _activeTotalValue;

        public long ActiveValue { get { return _activeValue; } }

        public long ActiveTotalValue { get { return _activeTotalValue; } }

        public override bool Decode(object org)
        {
            if (base.Decode(org))
            {
                DatabaseTools.UpdateData(org as Hashtable, "active_value", ref _activeValue);
                DatabaseTools.UpdateData(org as Hashtable, "active_time", ref _activeTime);
                DatabaseTools.UpdateData(org as Hashtable, "active_total_value", ref _activeTotalValue);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Recharge-rebate state: tiers keyed by an integer Step, each with a target amount and reward
    /// items, plus the player's total recharge and which tiers were collected.
    /// </summary>
    public class CallbackRebateByRechargeData
    {
        private long startTime;
        private long endTime;
        private long callDays;
        private long rechargedAmount;

        /// <summary>
        /// Holds at most one tier per Step, because AddRebateReward replaces any entry with the
        /// same Step.
        /// </summary>
        private List<RebateByRechargeRewards> rebateRewardsList = new List<RebateByRechargeRewards>();

        // 在线时间-活动开始时间
        public long StartTime
        {
            get
            {
                return startTime;
            }
        }
        // 在线时间-活动结束时间
        public long EndTime
        {
            get
            {
                return endTime;
            }
        }
        
        /// <summary>
        /// Example: start 1000 with callDays 2 gives 1000 + 172800 = 173800.
        /// </summary>
        public long CloseTime{
            get{ return startTime + callDays * 24 * 3600;}
        }

        // 已经充值金额
        public long RechargedAmount
        {
            get
            {
                return rechargedAmount;
            }
        }

        /// <summary>
        /// Inclusive at both ends and bounded by CloseTime, whereas CanShowRebateHUD uses endTime
        /// with an exclusive end.
        /// </summary>
        public bool IsStart(){
            return NetServerTime.inst.ServerTimestamp >= startTime && NetServerTime.inst.ServerTimestamp <= CloseTime;
        }

        // 返利奖励对象列表
        public List<RebateByRechargeRewards> RebateRewardsList
        {
            // Sorts the live list in place on every read and returns that same list, not a copy.
            get
            {
                rebateRewardsList.Sort(SortByStep);
                return rebateRewardsList;
            }
        }

        // 数据初始化
        private void AddRebateReward(RebateByRechargeRewards rrr)
        {
            // The replacement is appended at the end, so order holds only after the sort in
            // RebateRewardsList; UpdateRewardsData re-adds the same object this way.
            RebateByRechargeRewards tmp = rebateRewardsList.Find(x => x.Step == rrr.Step);
            if (tmp != null)
                rebateRewardsList.Remove(tmp);
            rebateRewardsList.Add(rrr);
        }

        // 可领取的返利总条数
        public int CanCollectTotalCount
        {
            // Walks the list in its current order. Example: recharged 300, targets 100, 300 and
            // 500, with 100 already rebated, gives 1.
            get
            {
                int canCollectCount = 0;
                for (int i = 0; i < rebateRewardsList.Count; i++)
                {
                    RebateByRechargeRewards info = rebateRewardsList[i];
                    if (rechargedAmount >= info.TargetRechargeAmount && !info.Rebated)
                    {
                        canCollectCount++;
                    }
                }
                return canCollectCount;
            }
        }

        public bool CanShowRebateHUD
        {
            get
            {
                return NetServerTime.inst.ServerTimestamp >= startTime && NetServerTime.inst.ServerTimestamp < endTime;
            }
        }

        // 解析服务器数据
        public void Decode(Hashtable data)
        {
            // Runs in this order: mark missing data, reset the per-player state, read tiers, then
            // apply the player's totals and collected steps.
            Hashtable paymentInfoHashTable = new Hashtable();
            Hashtable userPaymentInfoHashTable = new Hashtable();
            Hashtable paymentInfo = new Hashtable();
            ArrayList collectedRewards = new ArrayList();

            // With no data, or with neither "ret" nor "user_payment_return_info", endTime becomes
            // -1 and CanShowRebateHUD turns false, unless payment_return_info below sets end_time
            // again.
            if (data == null || (data["ret"] == null && data["user_payment_return_info"] == null))
            {
                endTime = -1;
            }

            // Tiers already in the list are kept, so a tier missing from this payload stays
            // visible with Rebated cleared.
            ResetRewardsData();

            if (data != null && data.ContainsKey("payment_return_info"))
            {
                DatabaseTools.CheckAndParseOrgData(data["payment_return_info"], out paymentInfo);

                if (paymentInfo != null)
                {
                    DatabaseTools.UpdateData(paymentInfo, "start_time", ref startTime);
                    DatabaseTools.UpdateData(paymentInfo, "end_time", ref endTime);
                    DatabaseTools.UpdateData(paymentInfo, "call_days", ref callDays);
                    
                    // The nested "rewards" table maps step keys to tier tables.
                    DatabaseTools.CheckAndParseOrgData(paymentInfo["rewards"], out paymentInfoHashTable);

                    if (paymentInfoHashTable != null && paymentInfoHashTable.Count > 0)
                    {
                        Hashtable paymentRewardInfo = new Hashtable();
                        ArrayList paymentRewardList = new ArrayList();
                        // These are declared once outside the loop and passed by ref, so whatever
                        // UpdateData leaves in them carries into the next tier or item.
                        long targetAmount = 0;
                        int key;
                        long itemCount = 0;
                        long shine = 0;
                        string itemId = string.Empty;
                        foreach (object step in paymentInfoHashTable.Keys)
                        {
                            if (paymentRewardInfo != null) paymentRewardInfo.Clear();
                            // Looks up by the string form of the key, as the enumerated keys are
                            // used elsewhere.
                            DatabaseTools.CheckAndParseOrgData(paymentInfoHashTable[step.ToString()], out paymentRewardInfo);
                            if (paymentRewardInfo != null && paymentRewardInfo.Count > 0)
                            {
                                if (paymentRewardList != null) paymentRewardList.Clear();
                                DatabaseTools.UpdateData(paymentRewardInfo, "payment_amount", ref targetAmount);
                                DatabaseTools.CheckAndParseOrgData(paymentRewardInfo["rewards"], out paymentRewardList);
                                RebateByRechargeRewards rbrr = new RebateByRechargeRewards();
                                // A negative amount is not copied, leaving the value the new
                                // object was built with.
                                if (targetAmount >= 0)
                                {
                                    rbrr.TargetRechargeAmount = targetAmount;
                                }
                                // A key that does not parse as an int gives Step 0.
                                int.TryParse(step.ToString(), out key);
                                rbrr.Step = key;
                                if (paymentRewardList != null)
                                {
                                    for (int i = 0; i < paymentRewardList.Count; i++)
                                    {
                                        Hashtable itemHashTable = paymentRewardList[i] as Hashtable;
                                        if (itemHashTable != null)
                                        {
                                            // Each reward entry maps item id strings to tables
                                            // holding item_amount and shine; a shine of 1 sets
                                            // hasSpecialEffect.
                                            foreach (string itemIdStr in itemHashTable.Keys)
                                            {
                                                RebateByRechargeRewards.RewardItemInfo rewardItemInfo =
                                                    new RebateByRechargeRewards.RewardItemInfo();
                                                itemId = itemIdStr;
                                                DatabaseTools.UpdateData(itemHashTable[itemId] as Hashtable, "item_amount", ref itemCount);
                                                DatabaseTools.UpdateData(itemHashTable[itemId] as Hashtable, "shine", ref shine);
                                                rewardItemInfo.rewardItemId = itemId;
                                                rewardItemInfo.rewardItemCount = itemCount;
                                                rewardItemInfo.hasSpecialEffect = shine == 1;
                                                rbrr.rewardItemInfoList.Add(rewardItemInfo);
                                            }
                                        }
                                    }
                                }
                                // A step seen again in this payload replaces the earlier tier
                                // object.
                                AddRebateReward(rbrr);
                            }
                        }
                    }
                }
            }

            // 刷新玩家累计充值金额和领取过的档位返利信息
            if (data != null && data.ContainsKey("user_payment_return_info"))
            {
                DatabaseTools.CheckAndParseOrgData(data["user_payment_return_info"], out userPaymentInfoHashTable);
                if (userPaymentInfoHashTable != null)
                {
                    DatabaseTools.UpdateData(userPaymentInfoHashTable, "total_payment", ref rechargedAmount);

                    // "has_gain_rewards" lists the steps already collected.
                    DatabaseTools.CheckAndParseOrgData(userPaymentInfoHashTable["has_gain_rewards"], out collectedRewards);

                    UpdateRewardsData(collectedRewards);
                }
            }
        }

        /// <summary>
        /// 标记玩家已领取哪些返利档位
        /// </summary>
        /// <param name="collectedRewards"></param>
        private void UpdateRewardsData(ArrayList collectedRewards)
        {
            // Steps that do not parse become 0, and steps missing from the tier list are ignored,
            // so tiers must already be in the list for their Rebated flag to be set.
            if (collectedRewards != null)
            {
                for (int i = 0; i < collectedRewards.Count; i++)
                {
                    int step = 0;
                    int.TryParse(collectedRewards[i].ToString(), out step);
                    RebateByRechargeRewards targetStepRewardInfo = rebateRewardsList.Find(x => x.Step == step);
                    if (targetStepRewardInfo != null)
                    {
                        targetStepRewardInfo.Rebated = true;
                        AddRebateReward(targetStepRewardInfo);
                    }
                }
            }
        }

        /// <summary>
        /// 重置充值返利数据
        /// </summary>
        private void ResetRewardsData()
        {
            // Tiers themselves are kept; only the amount and the collected flags are cleared
            // before a fresh read.
            rechargedAmount = 0;

            if (rebateRewardsList != null)
            {
                for (int i = 0; i < rebateRewardsList.Count; i++)
                {
                    rebateRewardsList[i].Rebated = false;
                }
            }
        }

        /// <summary>
        /// 按充值对象从低到高排序(以限时活动类型进行分活动)
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public int SortByStep(RebateByRechargeRewards a, RebateByRechargeRewards b)
        {
            // Ascending by Step, so lower tiers come first.
            return a.Step.CompareTo(b.Step);
        }
    }

    /// <summary>
    /// _activity is written only by Init and is null while a request is pending or after a failed
    /// decode. The user records are set by DecodeUserData, _rechargeData is created lazily, and
    /// _isClose is set by Close and cleared only by Dispose.
    /// </summary>
    private GloryCallbackActivity _activity;
    /// <summary>
    /// 玩家可回召账号信息
    /// </summary>
    private GloryOnlineUserData _onlineUserData;
    /// <summary>
    /// 回召账号信息
    /// </summary>
    private GloryCallbackUserData _callbackUserData;
    /// <summary>
    /// 玩家回召时充值返利信息
    /// </summary>
    private CallbackRebateByRechargeData _rechargeData;

    /// <summary>
    /// 本次登陆内不进行刷新
    /// </summary>
    private bool _isClose;

    /// <summary>
    /// 等待被召唤的玩家
    /// </summary>
    private List<GloryNeedToCallbackUserData> _waittingForCallbackList;
    /// <summary>
    /// 回召玩家的反馈列表
    /// </summary>
    private List<GloryCallbackUserFeedbackData> _feedbackData;

    /// <summary>
    /// Created on first access to Instance; the nested classes read shared state through it.
    /// </summary>
    private static GloryCallbackActivityPayload _instance = null;
    public GloryCallbackActivityPayload() { }

    /// <summary>
    /// A public delegate field rather than an event, so Dispose can null it. It is raised after
    /// activity or user decodes and by Close.
    /// </summary>
    public Action OnActivityDataChanged;

    /// <summary>
    /// Raised only by the rebate push, not after RequestGetPaymentReturnData.
    /// </summary>
    public event Action OnRebateRechargeDataChanged;

    /// <summary>
    /// Parses each entry's string form as a long, skipping entries that do not parse and
    /// duplicates. Example: [3, "3", "x", 5] gives [3, 5]. A missing, null or non-ArrayList value
    /// gives an empty list, but sources itself must not be null.
    /// </summary>
    public List<long> GetReward(Hashtable sources, string key)
    {
        List<long> rewards = new List<long>();
        if (sources.ContainsKey(key))
        {
            if (sources[key] != null)
            {
                ArrayList rewardArray = sources[key] as ArrayList;
                if (rewardArray != null)
                {
                    for (int i = 0, imax = rewardArray.Count; i < imax; ++i)
                    {
                        string tmpStr = rewardArray[i].ToString();
                        long tmpLong = -1;
                        if (long.TryParse(tmpStr, out tmpLong))
                        {
                            if (!rewards.Contains(tmpLong))
                            {
                                rewards.Add(tmpLong);
                            }
                        }
                    }
                }
            }
        }
        return rewards;
    }

    /// <summary>
    /// Both paths return the same icon name.
    /// </summary>
    public string ReturnButtonIcon
    {
        get
        {
            if (_callbackUserData != null && _callbackUserData.HaveActived())
            {
                return "icon_glory_regression";
            }
            return "icon_glory_regression";
        }
    }

    /// <summary>
    /// Empty without an activity. An activated callback user sees the return-phase countdown;
    /// everyone else sees the call-phase countdown.
    /// </summary>
    public string ReturnButtonLabel
    {
        get
        {
            if (Activity != null)
            {
                if (_callbackUserData != null && _callbackUserData.HaveActived())
                {
                    return Utils.FormatTime(Activity.RemainTime, true, false, true);
                }
                else
                {
                    return Utils.FormatTime(Activity.CallbackRemainTime, true, false, true);
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 单利
    /// </summary>
    public static GloryCallbackActivityPayload Instance
    {
        // Lazily creates the single instance that every other member and nested class shares.
        get
        {
            if (_instance == null)
            {
                _instance = new GloryCallbackActivityPayload();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 主动关闭活动
    /// </summary>
    private void Close()
    {
        // IsRunning stays false for the rest of the session, until Dispose clears the flag.
        _isClose = true;
        if(OnActivityDataChanged != null)
        {
            OnActivityDataChanged();
        }
    }

    public GloryCallbackActivityPayload.CallbackRebateByRechargeData RechargeCallbackData
    {
        get
        {
            if (_rechargeData == null)
                _rechargeData = new CallbackRebateByRechargeData();
            return _rechargeData;
        }
    }

    public GloryCallbackUserData CallbackUser
    {
        get
        {
            return _callbackUserData;
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Initialize()
    {
        // Starts the asynchronous fetch before subscribing; Dispose removes the same three
        // handlers.
        Init();
        //充值成功
        MessageHub.inst.GetPortByAction("call_back_payment_return").AddEvent(OnPushRebateSuccess);

        MessageHub.inst.GetPortByAction("close_call_back_activity").AddEvent(OnPushCloseActivity);

        DBManager.inst.DB_City.onDataChanged += OnDataChanged;
    }

    /// <summary>
    /// 玩家大本发生变化的时候重新初始化一下本地信息
    /// </summary>
    /// <param name="id"></param>
    private void OnDataChanged(long id)
    {
        // CanOpen(false) is false while running only when UserType is -1 or lower. Example: a
        // config minimum of 10 and a stronghold at level 10 triggers a full Init refetch, so the
        // server can reclassify the player.
        if(IsRunning() && !CanOpen(false))
        {
            //召回玩家大本小于指定大本等级
            bool needReInitialize = false;
            if (_activity.UserType == -1)
            {
                GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("call_back_player_sh_lvl_min");
                if (info != null && info.ValueInt <= PlayerData.inst.CityData.mStronghold.mLevel)
                {
                    needReInitialize = true;
                }
            }
            //老玩家大本小于指定大本等级
            if (_activity.UserType == -2)
            {
                GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("return_player_sh_lvl_min");
                if (info != null && info.ValueInt <= PlayerData.inst.CityData.mStronghold.mLevel)
                {
                    needReInitialize = true;
                }
            }
            if(needReInitialize)
            {
                Init();
            }
        }
    }

    public void Dispose()
    {
        // Unsubscribes and clears the close flag and the listener, but the cached activity and
        // user records stay in place.
        MessageHub.inst.GetPortByAction("call_back_payment_return").RemoveEvent(OnPushRebateSuccess);
        MessageHub.inst.GetPortByAction("close_call_back_activity").RemoveEvent(OnPushCloseActivity);
        DBManager.inst.DB_City.onDataChanged -= OnDataChanged;
        _isClose = false;
        OnActivityDataChanged = null;
    }

    public GloryOnlineUserData OnlineUser
    {
        get
        {
            return _onlineUserData;
        }
    }

    public GloryCallbackActivity Activity
    {
        get
        {
            return _activity;
        }
    }

    //切出活动期，并且相关时间确定
    public bool CanCallback()
    {
        // False while no activity is loaded.
        if(_activity != null)
        {
            return _activity.CanCall;
        }
        return false;
    }

    public bool IsRunning()
    {
        // Checks run in order: closed, paused, a type-specific call-phase rule, then the overall
        // remaining time.
        if (_isClose)
            return false;
        if (_activity != null)
        {
            if (_activity.Pasuse)
                return false;
            //还没开启召回功能
            if (_activity.UserType == 0)
            {
                if (!_activity.CanCall)
                    return false;
                long callEndTime = _activity.CallbackRemainTime;
                //召回结束 但是还有部分玩家没有召回成功
                if (callEndTime <= 0 && _activity.CallNumber == 0)
                    return false;
            }
            //回召玩家 在结束之后 判断是否登录过
            else if (_activity.UserType == 1)
            {
                // Type 1 stops after the call phase only when a callback record exists and is not
                // activated; a null record does not stop it here.
                long callEndTime = _activity.CallbackRemainTime;
                //召回结束 但是还有部分玩家没有召回成功
                if (callEndTime <= 0 && _callbackUserData != null && !_callbackUserData.HaveActived())
                    return false;
            }
            else
            {
                // Every other type, including -1 and -2, stops once the call phase has ended.
                long callEndTime = _activity.CallbackRemainTime;
                //召回结束 但是还有部分玩家没有召回成功
                if (callEndTime <= 0)
                    return false;
            }
            return _activity.RemainTime > 0;
        }
        return false;
    }

    //切入活动期，并且相关时间没有和大本等级没有确认
    public bool CanOpen(bool needToast = true)
    {
        // Returns true only when running with UserType above -1. For -1 and -2 it can show a toast
        // with the configured minimum level, but it still returns false.
        if (IsRunning())
        {
            if(_activity != null)
            {
                //召回玩家 回归玩家
                if (_activity.UserType > -1)
                    return true;
                //召回玩家大本小于指定大本等级
                if (_activity.UserType == -1)
                {
                    GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("call_back_player_sh_lvl_min");
                    if (info != null && needToast)
                    {
                        string toastMsg = Utils.XLAT("toast_join_event_stronghold_low", 0, info.ValueInt);
                        UIManager.inst.toast.Show(toastMsg, null, 3f, false);
                    }
                }
                //老玩家大本小于指定大本等级
                if (_activity.UserType == -2)
                {
                    GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("return_player_sh_lvl_min");
                    if (info != null && needToast)
                    {
                        string toastMsg = Utils.XLAT("toast_join_event_stronghold_low", 0, info.ValueInt);
                        UIManager.inst.toast.Show(toastMsg, null, 3f, false);
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 活动期间是否是活动期回召的玩家(老玩家)
    /// </summary>
    /// <returns></returns>
    public bool IsCallbackUser()
    {
        // IsRunning true implies a loaded activity, so the unparenthesized condition means type 1
        // or -2.
        if (IsRunning())
        {
            if (Activity != null && Activity.UserType == 1 || Activity.UserType == -2)
            {
                return true;
            }
        }
        return false;
    }

    public bool CanClaimReturnRewards
    {
        get{
            // Requires a loaded activity, a callback-user record and activation; online users
            // always get false.
            GloryCallbackActivity act = Instance.Activity;
            if (act == null)
                return false;
            GloryCallbackUserData callBack = Instance.CallbackUser;
            if (callBack == null)
                return false;
            if (!callBack.HaveActived())
                return false;
            return true;
        }
    }

    /// <summary>
    /// 获取在线玩家活动信息
    /// </summary>
    private void Init()
    {
        // Clearing first makes Activity null while the request is pending. On a failed request it
        // stays null and no change event fires.
        _activity = null;
        RequestManager.inst.SendLoader("CB:getActivityInfo", null, delegate (bool ret, object data) {
            if (ret)
            {
                _activity = new GloryCallbackActivity();
                if (!_activity.Decode(data as Hashtable))
                {
                    _activity = null;
                }

                Hashtable result = data as Hashtable;
                if (result != null && result.Contains("my_info"))
                {
                    //同时刷新本地玩家自己的信息
                    DecodeUserData(result["my_info"]);
                }

                // Only type-1 players that are still running also pull rebate data.
                if (Activity != null && Activity.UserType == 1)
                {
                    if (IsRunning())
                        RequestGetPaymentReturnData(null);
                }

                // Listeners can be called twice per Init, once inside DecodeUserData and once
                // here.
                if (OnActivityDataChanged != null && _activity != null)
                {
                    OnActivityDataChanged();
                }
            }
        }, true, false);
    }

    public void FetchUserData(Action callback)
    {
        RequestManager.inst.SendLoader("CB:getMyInfo", null, delegate (bool ret, object data) {
            if (ret)
            {
                // Cleared only on success; on a failed request the old records stay and callback
                // is never called.
                _onlineUserData = null;
                _callbackUserData = null;
                DecodeUserData(data, callback);
            }
        }, true, false);
    }

    /// <summary>
    /// 解析并赋值当前玩家的自身信息
    /// </summary>
    /// <param name="data"></param>
    /// <param name="callback"></param>
    void DecodeUserData(object data, Action callback = null)
    {
        // Tries the online-user record first and then the callback-user record. If both reject the
        // data, both stay null and neither callback nor event fires.
        _callbackUserData = null;
        _onlineUserData = new GloryOnlineUserData();
        if (_onlineUserData.Decode(data))
        {
            if (callback != null)
            {
                callback();
            }
            if (OnActivityDataChanged != null)
            {
                OnActivityDataChanged();
            }
            return;
        }

        _onlineUserData = null;
        _callbackUserData = new GloryCallbackUserData();
        if (_callbackUserData.Decode(data))
        {
            if (callback != null)
            {
                callback();
            }
            if (OnActivityDataChanged != null)
            {
                OnActivityDataChanged();
            }
            return;
        }
        _callbackUserData = null;
    }

    public List<GloryNeedToCallbackUserData> WaittingForCallbackList
    {
        get
        {
            return _waittingForCallbackList;
        }
    }

    /// <summary>
    /// 获取可被回归的玩家列表
    /// </summary>
    /// <param name="handler"></param>
    public void FetchNeedToCallbackUserList(Action handler)
    {
        // Replaced before the request, so WaittingForCallbackList is empty while waiting. Entries
        // that fail to decode are skipped, and handler runs on failure too.
        _waittingForCallbackList = new List<GloryNeedToCallbackUserData>();
        RequestManager.inst.SendRequest("CB:getBackUser", null, delegate (bool ret, object data) {
            if (ret)
            {
                ArrayList users = data as ArrayList;
                if (users != null && users.Count > 0)
                {
                    for (int i = 0; i < users.Count; ++i)
                    {
                        GloryNeedToCallbackUserData user = new GloryNeedToCallbackUserData();
                        if (user.Decode(users[i]))
                        {
                            _waittingForCallbackList.Add(user);
                        }
                    }
                }
            }
            if (handler != null)
            {
                handler();
            }
        }, true);
    }

    /// <summary>
    /// 解析并赋值当前玩家的自身信息
    /// </summary>
    /// <param name="source"></param>
    void DecodeCurrentUserData(object source)
    {
        // Updates whichever record already exists and raises the event even when the decode
        // rejects the data; with no record, nothing happens.
        if (_onlineUserData != null)
        {
            _onlineUserData.Decode(source);
            if (OnActivityDataChanged != null)
            {
                OnActivityDataChanged();
            }
        }
        else if (_callbackUserData != null)
        {
            _callbackUserData.Decode(source);
            if (OnActivityDataChanged != null)
            {
                OnActivityDataChanged();
            }
        }
    }

    /// <summary>
    /// 领取召回玩家累计召回人数奖励   我要领取召回玩家累计召回人数奖励
    /// </summary>
    /// <param name="callNumber"></param>
    /// <param name="handler"></param>
    public void ClaimCallbackUserNumberRewards(long callNumber, Action handler)
    {
        // Like the other claim calls, handler runs whether or not the request succeeded.
        RequestManager.inst.SendRequest("CB:claimCallNumberReward", Utils.Hash("call_number", callNumber), delegate (bool ret, object data) {
            if (ret)
            {
                DecodeCurrentUserData(data);
            }
            if (handler != null)
            {
                handler();
            }
        }, true);
    }

    /// <summary>
    /// 激活召回码
    /// </summary>
    /// <param name="code"></param>
    /// <param name="handler"></param>
    public void ActiveCallballCode(string code, Action handler)
    {
        // On success the returned record is re-decoded, which can flip HaveActived through a new
        // call uid, before the toast shows.
        RequestManager.inst.SendRequest("CB:active", Utils.Hash("code", code), delegate (bool ret, object data) {
            if (ret)
            {
                DecodeCurrentUserData(data);
                UIManager.inst.toast.Show(ScriptLocalization.Get("toast_event_return_activate_success", true), null, 3f, true);
            }
            if (handler != null)
            {
                handler();
            }
        }, true);
    }

    /// <summary>
    /// 领取Lord 称号
    /// </summary>
    /// <param name="handler"></param>
    public void ClaimCallballUserLordTitle(Action handler)
    {
        RequestManager.inst.SendRequest("CB:claimLordTitle", null, delegate (bool ret, object data) {
            if (ret)
            {
                DecodeCurrentUserData(data);
                UIManager.inst.toast.Show(ScriptLocalization.Get("toast_claim_success_title", true), null, 3f, true);
            }
            if (handler != null)
            {
                handler();
            }
        }, true);
    }

    /// <summary>
    /// 领取某日的登陆奖励
    /// </summary>
    /// <param name="rewardInternalId"></param>
    /// <param name="handler"></param>
    public void ClaimCallballUserLoginReward(long rewardInternalId, Action handler)
    {
        RequestManager.inst.SendRequest("CB:claimCumulativeLoginReward", Utils.Hash("reward_id", rewardInternalId), delegate (bool ret, object data) {
            if (ret)
            {
                DecodeCurrentUserData(data);
            }
            if (handler != null)
            {
                handler();
            }
        }, true);
    }

    /// <summary>
    /// 回召玩家的Feedback列表
    /// </summary>
    public List<GloryCallbackUserFeedbackData> FeedbackData
    {
        get
        {
            return _feedbackData;
        }
    }

    /// <summary>
    /// Returns the cached list unless forced; an empty cached list is refetched on every call. The
    /// list is replaced before the request goes out.
    /// </summary>
    public void FecthCallbackUserFeedbackActiveList(Action handler, bool isForce = false)
    {
        if(!isForce && _feedbackData != null && _feedbackData.Count > 0)
        {
            if (handler != null)
            {
                handler();
            }
            return;
        }
        _feedbackData = new List<GloryCallbackUserFeedbackData>();
        RequestManager.inst.SendRequest("CB:getCallUserActiveList", null, delegate (bool ret, object data) {
            if (ret)
            {
                ArrayList feedbacks = data as ArrayList;
                if (feedbacks != null && feedbacks.Count > 0)
                {
                    for (int i = 0; i < feedbacks.Count; ++i)
                    {
                        GloryCallbackUserFeedbackData feedback = new GloryCallbackUserFeedbackData();
                        if (feedback.Decode(feedbacks[i]))
                        {
                            _feedbackData.Add(feedback);
                        }
                    }
                }
            }
            if (handler != null)
            {
                handler();
            }
        }, true);
    }

    /// <summary>
    /// 领奖召回玩家的Feedback奖励
    /// </summary>
    /// <param name="rewardInternalId"></param>
    /// <param name="handler"></param>
    public void ClaimCallbackUserFeedbackActiveReward(long rewardInternalId, Action handler)
    {
        // The id is sent under the "step_value" key.
        RequestManager.inst.SendRequest("CB:claimCallActiveReward", Utils.Hash("step_value", rewardInternalId), delegate (bool ret, object data) {
            if (ret)
            {
                DecodeCurrentUserData(data);
            }
            if (handler != null)
            {
                handler();
            }
        }, true);
    }

    /// <summary>
    /// 召回玩家领取可领取奖励的感谢礼包
    /// </summary>
    /// <param name="rewardInternalId"></param>
    /// <param name="handler"></param>
    public void ClaimActiveReward(long rewardInternalId, Action handler)
    {
        // The id is sent under the "chest_id" key.
        RequestManager.inst.SendRequest("CB:claimActiveReward", Utils.Hash("chest_id", rewardInternalId), delegate (bool ret, object data)
        {
            if (ret)
            {
                DecodeCurrentUserData(data);
            }
            if (handler != null)
            {
                handler();
            }
        }, true);
    }

    /// <summary>
    /// 拉取回归返利数据
    /// </summary>
    /// <param name="callback"></param>
    public void RequestGetPaymentReturnData(Action<bool, object> callback)
    {
        // Goes through a MessageHub port rather than RequestManager. It decodes on success, does
        // not raise OnRebateRechargeDataChanged, and passes the raw result to callback.
        MessageHub.inst.GetPortByAction("CB:getPaymentReturnInfo").SendLoader(null, delegate (bool ret, object data) {
            if (ret)
            {
                // 解析数据返利后
                RechargeCallbackData.Decode(data as Hashtable);
            }
            if (callback != null)
                callback.Invoke(ret, data);
        }, false, false);
    }
    
    /// <summary>
    /// 活动结束推送
    /// </summary>
    /// <param name="result"></param>
    void OnPushCloseActivity(object result)
    {
        // The push payload is ignored.
        Close();
    }

    /// <summary>
    /// A push without "ret" or "user_payment_return_info" sets endTime to -1 through Decode, which
    /// hides the rebate HUD.
    /// </summary>
    void OnPushRebateSuccess(object result)
    {
        // 充值返利成功刷新界面
        RechargeCallbackData.Decode(result as Hashtable);
        if (OnRebateRechargeDataChanged != null)
            OnRebateRechargeDataChanged();
    }

    /// <summary>
    /// BI 统计
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="data"></param>
    public void PushBi(string eventName, params object[] data)
    {
        // An odd argument count is rejected, and zero arguments send all three slots null. Pairs
        // past the third are ignored. Example: ("a", 1, "b", 2) fills d_c1 and d_c2 and leaves
        // d_c3 null.
        if (data.Length > 0 && data.Length % 2 != 0)
        {
            D.warn("Push Bi data format is error !");
            return;
        }

        BIDataFormat bi = new BIDataFormat();
        if (data.Length > 1)
        {
            BIStep step = new BIStep();
            step.key = data[0].ToString();
            step.value = data[1].ToString();
            bi.d_c1 = step;
        }
        if (data.Length > 3)
        {
            BIStep step = new BIStep();
            step.key = data[2].ToString();
            step.value = data[3].ToString();
            bi.d_c2 = step;
        }
        if (data.Length > 5)
        {
            BIStep step = new BIStep();
            step.key = data[4].ToString();
            step.value = data[5].ToString();
            bi.d_c3 = step;
        }

        string json = Utils.Object2Json(bi);
        NetWorkDetector.Instance.PushBI(eventName, json);
    }
}
