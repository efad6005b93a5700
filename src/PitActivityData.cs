/*
 * Holds the client-side activity state decoded from server Hashtables, plus a popup that lists the
 * configured rank rewards. PitActivityData.Decode reads an optional "config" table into the
 * schedule fields and passes an optional "reg_info" table to the nested SignupData. It also
 * rebuilds the score and the claimed-reward list from "step_rewards" on every call.
 * GetCanClaimScoreRewardCount checks that score and list against the collect-reward config table.
 * PitAllRewardPopup picks a reward config table by the FuncType in its parameter, clones a hidden
 * template row for each entry into a UITable, and wires the icon callbacks to item tips.
 */
using DB;
using UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 深渊活动数据解析类
/// </summary>
public class PitActivityData
{
    /// <summary>
    /// Keys into the server tables: the schedule keys are read from the "config" sub-table, while
    /// TOTAL_SCORE and CLAIMED are read from the "step_rewards" sub-table.
    /// </summary>
    public class Params
    {
        public const string START_TIME = "start_time";
        public const string END_TIME = "end_time";
        public const string REG_START_TIME = "reg_start_time";
        public const string REG_END_TIME = "reg_end_time";
        public const string ROUND = "round";
        public const string DURATION = "duration";
        public const string INTERVAL = "interval";
        public const string STATUS = "status";
        public const string REOPEN_TIME = "reopen_time";
        public const string CTIME = "ctime";

        public const string STEP_REWARDS = "step_rewards";
        public const string TOTAL_SCORE = "total_score";
        public const string CLAIMED = "claimed";
    }

    /// <summary>
    /// The player's registration record, filled from the "reg_info" table. Every field is stored as
    /// a raw long, and Entered treats any nonzero value as true.
    /// </summary>
    public class SignupData
    {
        public class Params
        {
            public const string REG_TIME = "reg_time";
            public const string START_TIME = "start_time";
            public const string END_TIME = "end_time";
            public const string ROUND = "round";
            public const string ENTERED = "entered";
        }

        private long _signupTime;
        public long SignupTime { get { return _signupTime; } }

        private long _signupRound;
        public long SignupRound { get { return _signupRound; } }

        private long _startTime;
        public long StartTime { get { return _startTime; } }

        private long _endTime;
        public long EndTime { get { return _endTime; } }

        private long _entered;
        public bool Entered { get { return _entered != 0; } }

        /// <summary>
        /// 数据解析
        /// </summary>
        public void Decode(Hashtable data)
        {
            // A null table resets the record instead of leaving stale values. This also covers a
            // "reg_info" value that is not a Hashtable, because the caller casts it with as.
            if (null == data)
            {
                Clear();
                return;
            }

            DatabaseTools.UpdateData(data, Params.REG_TIME, ref _signupTime);
            DatabaseTools.UpdateData(data, Params.ROUND, ref _signupRound);
            DatabaseTools.UpdateData(data, Params.START_TIME, ref _startTime);
            DatabaseTools.UpdateData(data, Params.END_TIME, ref _endTime);
            DatabaseTools.UpdateData(data, Params.ENTERED, ref _entered);
        }

        /// <summary>
        /// Only the signup time and round are reset; start, end and entered keep their earlier
        /// values. CurrentActivitySigned compares SignupTime with the registration window, so a
        /// cleared record reads as not signed whenever RegStartTime is above zero.
        /// </summary>
        public void Clear()
        {
            _signupTime = 0;
            _signupRound = 0;
        }
    }

    private long _startTime;
    public long StartTime { get { return _startTime; } }

    private long _endTime;
    public long EndTime { get { return _endTime; } }

    private long _regStartTime;
    public long RegStartTime { get { return _regStartTime; } }

    private long _regEndTime;
    public long RegEndTime { get { return _regEndTime; } }

    private long _round;
    public long Round { get { return _round; } }

    private long _duration;
    public long Duration { get { return _duration; } }

    private long _interval;
    public long Interval { get { return _interval; } }

    private long _status;
    /// <summary>
    /// A status of 1 means opened; any other value, including the default 0 before any decode,
    /// reads as closed. IsActivityShouldOpen only checks that a positive start time has been
    /// received.
    /// </summary>
    public bool IsActivityOpened { get { return _status == 1; } }
    public bool IsActivityShouldOpen { get { return _startTime > 0; } }

    private long _reopenTime;
    public long ReopenTime { get { return _reopenTime; } }

    /// <summary>
    /// Created once and updated in place by Decode, so a reference taken through CurSignupData
    /// reflects later refreshes.
    /// </summary>
    private SignupData _curSignupData = new SignupData();
    public SignupData CurSignupData { get { return _curSignupData; } }

    private long _currentScore;
    public long CurrentScore { get { return _currentScore; } }

    /// <summary>
    /// IDs of score rewards already claimed, rebuilt on each Decode. The same list object is
    /// returned to callers, so they see it change.
    /// </summary>
    private List<long> _allClaimedScoreReward = new List<long>();
    public List<long> AllClaimedScoreReward { get { return _allClaimedScoreReward; } }

    /// <summary>
    /// Counts config entries whose NumReq the score has reached and whose internalId is not yet in
    /// the claimed list. Example: score 500, thresholds 100, 300 and 800, with 100 already claimed,
    /// leaves only the 300 entry, so the result is 1. The detail dialog shows this count on its
    /// red-dot tip.
    /// </summary>
    public int GetCanClaimScoreRewardCount()
    {
        int count = 0;
        List<AbyssCollectRewardInfo> abyssCollectRewards = ConfigManager.inst.DB_AbyssCollectReward.AllCollectRewardInfo;
        for (int i = 0; i < abyssCollectRewards.Count; i++)
        {
            if (CurrentScore >= abyssCollectRewards[i].NumReq && !AllClaimedScoreReward.Contains(abyssCollectRewards[i].internalId))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// 数据解析
    /// </summary>
    public void Decode(Hashtable data)
    {
        // A null table leaves every field unchanged, unlike SignupData.Decode, which clears its
        // record.
        if (null == data)
            return;

        // The config block is optional; when it is absent, the schedule fields keep the values
        // from the previous Decode.
        if (data.ContainsKey("config"))
        {
            Hashtable configData = data["config"] as Hashtable;
            if (configData != null)
            {
                DatabaseTools.UpdateData(configData, Params.START_TIME, ref _startTime);
                DatabaseTools.UpdateData(configData, Params.END_TIME, ref _endTime);
                DatabaseTools.UpdateData(configData, Params.REG_START_TIME, ref _regStartTime);
                DatabaseTools.UpdateData(configData, Params.REG_END_TIME, ref _regEndTime);
                DatabaseTools.UpdateData(configData, Params.ROUND, ref _round);
                DatabaseTools.UpdateData(configData, Params.DURATION, ref _duration);
                DatabaseTools.UpdateData(configData, Params.INTERVAL, ref _interval);
                DatabaseTools.UpdateData(configData, Params.STATUS, ref _status);
                DatabaseTools.UpdateData(configData, Params.REOPEN_TIME, ref _reopenTime);
            }
        }

        // The signup record is touched only when the key exists. A key whose value is not a
        // Hashtable clears the record through SignupData.Decode(null).
        if (data.ContainsKey("reg_info"))
        {
            _curSignupData.Decode(data["reg_info"] as Hashtable);
        }

        // Unlike the config fields, score and claimed list are reset before parsing, so a response
        // without step_rewards reports zero score and nothing claimed.
        _currentScore = 0;
        _allClaimedScoreReward.Clear();
        if(data.Contains("step_rewards"))
        {
            Hashtable allClaimedRewards = data["step_rewards"] as Hashtable;
            if(null != allClaimedRewards)
            {
               DatabaseTools.UpdateData(allClaimedRewards, Params.TOTAL_SCORE, ref _currentScore);
                if(allClaimedRewards.ContainsKey(Params.CLAIMED))
                {
                    // Each entry goes through ToString and TryParse, so both numeric and string
                    // IDs are accepted and entries that cannot be parsed are skipped.
                    ArrayList claimedRewards = allClaimedRewards[Params.CLAIMED] as ArrayList;
                    if(null != claimedRewards)
                    {
                        long reward = 0;
                        foreach(var rewardString in claimedRewards)
                        {
                            if(long.TryParse(rewardString.ToString(), out reward))
                            {
                                _allClaimedScoreReward.Add(reward);
                            }
                        }
                    }
                }
            }
        }
    }
}

public class PitAllRewardPopup : UI.Popup 
{
	/// <summary>
	/// funcType selects the reward config table. Only KingdomBoss and Pit produce rows; any other
	/// value leaves the table empty.
	/// </summary>
	public class Parameter : UI.Popup.PopupParameter 
	{
        public FuncType funcType;
    }

    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UITable _tableContainer;
    [SerializeField]
    private PitRewardItem _rewardItemTemplate;
    
    private Parameter param;

    public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);

        // OnShow expects a Parameter instance, since UpdateUI reads param.funcType without a null
        // check.
        param = orgParam as Parameter;
        // The template stays hidden so it never shows as an extra row; each clone is activated on
        // its own in CreatePitRewardItem.
        _rewardItemTemplate.gameObject.SetActive(false);
        UpdateUI();
    }

    private void UpdateUI()
    {
        switch(param.funcType)
        {
            case FuncType.KingdomBoss:
                List<KingdomBossRewardInfo> kingdomBossRewards = ConfigManager.inst.DB_KingdomBossReward.AllRankReward;
                for (int i = 0; i < kingdomBossRewards.Count; i++)
                {
                    PitRewardItem item = CreatePitRewardItem();
                    item.SetData(kingdomBossRewards[i], OnIconClick, OnIconPress, OnIconRelease);
                }
                break;
            case FuncType.Pit:
                List<AbyssRankRewardInfo> pitActivityRewards = ConfigManager.inst.DB_AbyssRankReward.AllRankReward;
                for (int i = 0; i < pitActivityRewards.Count; i++)
                {
                    PitRewardItem item = CreatePitRewardItem();
                    item.SetData(pitActivityRewards[i], OnIconClick, OnIconPress, OnIconRelease);
                }
                break;
            default:
                break;
        }
        // Reposition lays out the newly parented rows and ResetPosition scrolls back to the start.
        // Both run after every row has been added.
        _tableContainer.Reposition();
        _scrollView.ResetPosition();
    }

    private void OnIconClick(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null)
        {
            // The icon payload is cast to long and used as the item ID for the tip anchored on the
            // icon border.
            long data = (long)iconData.Data;
            Utils.ShowItemTip(data, icon.mBorder);
        }
    }

    /// <summary>
    /// Press schedules a delayed tip and release cancels it through StopShowItemTip, giving a
    /// hold-to-view tip next to the immediate tip on click.
    /// </summary>
    private void OnIconPress(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null)
        {
            long data = (long)iconData.Data;
            Utils.DelayShowTip(data, icon.mBorder);
        }
    }

    private void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    private PitRewardItem CreatePitRewardItem()
    {
        // Clones the template under the table and resets local position and scale so the
        // reparented row keeps no offset. The caller fills the returned component with SetData.
        GameObject counstruct = UnityEngine.GameObject.Instantiate(_rewardItemTemplate.gameObject);
        counstruct.SetActive(true);
        counstruct.transform.SetParent(_tableContainer.transform);
        counstruct.transform.localPosition = UnityEngine.Vector3.zero;
        counstruct.transform.localScale = UnityEngine.Vector3.one;

        return counstruct.GetComponent<PitRewardItem>();
    }
    #region 事件响应

    public void OnButtonCloseClicked()
    {
        // Closes this popup by its own ID through the UI manager.
        UIManager.inst.ClosePopup(ID);
    }
    #endregion
}
