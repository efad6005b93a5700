/*
 * Holds the jackpot state decoded from the server in a lazily created singleton: the jackpot, base
 * and reward amounts, the current and previous winner lists, and the raw data of the last decode.
 * Decode parses a server hashtable, measures how much the jackpot grew since the previous decode
 * and then raises onJackpotDataUpdated, which JackpotDlg listens to. ShowCurrentJackpot and
 * ShowJackpotRollDown animate a UILabel from the shared jackpotCounter through one interval
 * coroutine. Each stops the running counter before starting its own, so a new animation replaces
 * the old one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using DB;
using System.Linq;

public class JackpotPayload
{
    public Action<Hashtable> onJackpotDataUpdated;

    private Coroutine coroutine;
    private Coroutine jackpotCounterCoroutine;

    /// <summary>
    /// The value currently shown on the meter. It trails currentJackpot while a count-up is
    /// running.
    /// </summary>
    private long jackpotCounter;
    /// <summary>
    /// Server timestamp of the last decode. Zero means there has been no decode yet.
    /// </summary>
    private int updateTime;

    private int intervalUpdateTime;
    /// <summary>
    /// The jackpot value at the last decode, used to measure growth between decodes.
    /// </summary>
    private long updateJackpot;
    private long intervalUpdateJackpot;

    private long currentJackpot;
    private long baseJackpot;
    private long rewardJackpot;

    // 10min
    private float intervalRequestTime = 600f;

    /// <summary>
    /// Divides the time between server updates so that a count-up finishes in a twentieth of that
    /// time.
    /// </summary>
    private float delayTimeFactor = 20f;
    /// <summary>
    /// The roll-down lasts 4.5 s in steps of 0.1 s, which gives 45 steps.
    /// </summary>
    private float rollingDownUpdateTime = 4.5f;
    private float rollingDownUpdateRate = 0.1f;

    /// <summary>
    /// Keeps the last decoded hashtable so that UpdateDataByCache can decode it again later.
    /// </summary>
    private Hashtable cacheJackpotData = new Hashtable();
    private List<JackpotRankInfo> jackpotRankInfoList = new List<JackpotRankInfo>();
    private List<JackpotRankInfo> lastJackpotRankInfoList = new List<JackpotRankInfo>();

    private static JackpotPayload instance;
    public float IntervalRequestTime { get { return intervalRequestTime; } }
    public int IntervalUpdateTime { get { return intervalUpdateTime; } }
    public long IntervalUpdateJackpot { get { return intervalUpdateJackpot; } }

    public long CurrentJackpot { get { return currentJackpot; } set { currentJackpot = value; } }
    public long BaseJackpot { get { return baseJackpot; } set { baseJackpot = value; } }
    public long RewardJackpot { get { return rewardJackpot; } set { rewardJackpot = value; } }

    public List<JackpotRankInfo> JackpotRankInfoList { 
        get {
            // Each read sorts the stored list in place, newest winTime first, so the callers and
            // the list itself share that order.
            jackpotRankInfoList.Sort((a, b) => {
                return b.winTime.CompareTo(a.winTime);
            });
            return jackpotRankInfoList;
        } 
    }
    public List<JackpotRankInfo> LastJackpotRankInfoList { get { return lastJackpotRankInfoList; } set { lastJackpotRankInfoList = value; } }

    /// <summary>
    /// Check the latest top winner whether in the last winner list or not.
    /// If NO, the ranking list will be refreshed.
    /// </summary>
    public bool NeedRefreshRankContent
    {
        get
        {
            if (HasJackpotRankInfo && lastJackpotRankInfoList != null)
            {
                for (int i = 0; i < jackpotRankInfoList.Count; ++i)
                {
                    // A current entry counts as known only when both its winnerUid and its winTime
                    // match a previous entry. Any unmatched entry makes the result true.
                    var jri = lastJackpotRankInfoList.Find((x) => { return x.winnerUid == jackpotRankInfoList[i].winnerUid && x.winTime == jackpotRankInfoList[i].winTime; });
                    if (jri == null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public bool HasJackpotRankInfo {
        get {
            if (jackpotRankInfoList != null && jackpotRankInfoList.Count > 0)
            {
                return true;
            }
            return false;
        }
    }

    public ItemStaticInfo BaseRewardInfo
    {
        get {
            GameConfigInfo jackpotBaseRewardItemId = ConfigManager.inst.DB_GameConfig.GetData("jackpot_base_reward_id");
            if (jackpotBaseRewardItemId != null)
            {
                var item = ConfigManager.inst.DB_Items.GetItem(jackpotBaseRewardItemId.ValueString);
                return item;
            }
            return null;
        }
    }

    public int BaseRewardCount
    {
        get {
            GameConfigInfo jackpotBaseRewardCount = ConfigManager.inst.DB_GameConfig.GetData("jackpot_base_reward_value");
            if (jackpotBaseRewardCount != null)
            {
                return jackpotBaseRewardCount.ValueInt;
            }
            return 0;
        }
    }

    /// <summary>
    /// Created on first access and shared afterwards; it has no other constructor call site here.
    /// </summary>
    public static JackpotPayload Instance { 
        get {
            if(instance == null)
            {
                instance = new JackpotPayload();
            }
            return instance;
        }
    }

    public void Decode(Hashtable data)
    {
        if (data == null)
        {
            return;
        }

        // The raw data is kept even when fields are missing, so UpdateDataByCache works on exactly
        // what was last received.
        cacheJackpotData = data;

        if (data["base_gold"] != null)
        {
            DatabaseTools.UpdateData(data, "base_gold", ref baseJackpot);
        }

        if (data["jackpot_gold"] != null)
        {
            DatabaseTools.UpdateData(data, "jackpot_gold", ref currentJackpot);
        }

        if (data["reward_gold"] != null)
        {
            DatabaseTools.UpdateData(data, "reward_gold", ref rewardJackpot);
        }
        else
        {
            // A missing reward resets the value to 0, so ShowJackpotRollDown skips straight to its
            // callback for ordinary updates.
            rewardJackpot = 0;
        }

        long winType = -1;
        if (data["type"] != null)
        {
            DatabaseTools.UpdateData(data, "type", ref winType);
            if (winType == CasinoFunHelper.WinType.JACKPOT_WIN)
            {
                // On a jackpot win, the meter shows the won amount instead of the pool value.
                currentJackpot = rewardJackpot;
            }
        }
        
        // process top list
        lastJackpotRankInfoList = new List<JackpotRankInfo>(jackpotRankInfoList.ToArray());
        jackpotRankInfoList.Clear();

        ArrayList tempList = new ArrayList();
        if (data["top1_list"] != null && winType != CasinoFunHelper.WinType.JACKPOT_WIN)
        {
            DatabaseTools.CheckAndParseOrgData(data["top1_list"], out tempList);

            if (tempList != null && tempList.Count > 0)
            {
                for (int i = 0; i < tempList.Count; ++i)
                {
                    Hashtable jackpotData = tempList[i] as Hashtable;
                    if (jackpotData != null)
                    {
                        string winner = string.Empty;
                        string winnerAllianceAcronym = string.Empty;
                        // The portrait defaults to "0" when the entry has no portrait field, and
                        // the other fields default to empty or zero.
                        string winnerPortrait = "0";
                        string winnerImage = string.Empty;
                        long winnerLordTitleId = 0;
                        long winnerUid = 0;
                        long winnerKingdom = 0;
                        long gold = 0;
                        long winTime = 0;

                        DatabaseTools.UpdateData(jackpotData, "name", ref winner);
                        DatabaseTools.UpdateData(jackpotData, "acronym", ref winnerAllianceAcronym);
                        DatabaseTools.UpdateData(jackpotData, "portrait", ref winnerPortrait);
                        DatabaseTools.UpdateData(jackpotData, "icon", ref winnerImage);
                        DatabaseTools.UpdateData(jackpotData, "lord_title", ref winnerLordTitleId);
                        DatabaseTools.UpdateData(jackpotData, "uid", ref winnerUid);

                        DatabaseTools.UpdateData(jackpotData, "world_id", ref winnerKingdom);
                        DatabaseTools.UpdateData(jackpotData, "gold", ref gold);
                        DatabaseTools.UpdateData(jackpotData, "jackpot_time", ref winTime);

                        var jri = new JackpotRankInfo();
                        jri.winner = winner;
                        jri.winnerAllianceAcronym = winnerAllianceAcronym;
                        jri.winnerPortrait = winnerPortrait;
                        jri.winnerLordTitleId = winnerLordTitleId;
                        jri.winnerImage = winnerImage;
                        jri.winnerUid = winnerUid;
                        jri.winnerKingdom = winnerKingdom;
                        jri.winGoldAmount = gold;
                        jri.winTime = winTime;
                        jackpotRankInfoList.Add(jri);
                    }
                }
            }
        }

        // The first decode assumes the full 600 s request interval. Later decodes use the seconds
        // elapsed since the previous decode.
        intervalUpdateTime = updateTime == 0 ? (int)intervalRequestTime : NetServerTime.inst.ServerTimestamp - updateTime;
        // The first decode reports no growth. Later decodes report the difference, for example
        // 1300 - 1000 = 300, and a drop is clamped to 0.
        intervalUpdateJackpot = updateJackpot == 0 ? updateJackpot : (currentJackpot - updateJackpot);

        if (intervalUpdateJackpot < 0)
        {
            intervalUpdateJackpot = 0;
        }

        updateTime = NetServerTime.inst.ServerTimestamp;
        updateJackpot = currentJackpot;

        // Listeners receive the raw hashtable after all fields have been stored.
        if (onJackpotDataUpdated != null)
        {
            onJackpotDataUpdated(data);
        }
    }

    public void Initialize()
    {
        RequestServerData(null);
        StopCoroutine(coroutine);
    }

    public void Dispose()
    {
        StopCoroutine(coroutine);
        StopCoroutine(jackpotCounterCoroutine);
    }

    public void RequestServerData(Action<bool, object> callback)
    {
        // With a callback, the request goes through SendRequest and the result is forwarded.
        // Without one, it goes through SendLoader. Both decode only on success.
        if (callback != null)
        {
            MessageHub.inst.GetPortByAction("jackpot:getJackpotInfo").SendRequest(null, (ret, data) =>
            {
                if (ret)
                {
                    Decode(data as Hashtable);
                }
                if (callback != null)
                {
                    callback(ret, data);
                }
            }, true);
        }
        else
        {
            MessageHub.inst.GetPortByAction("jackpot:getJackpotInfo").SendLoader(null, (ret, data) =>
            {
                if (ret)
                {
                    Decode(data as Hashtable);
                }
            }, false, false);
        }
    }

    public void ShowCurrentJackpot(UILabel jackpotText, bool slam = true, float rollupTime = 0f)
    {
        float deltaJackpot = currentJackpot - jackpotCounter;
        // The label jumps straight to the value when slam is set, when the jackpot did not grow or
        // when no interval is known.
        if (intervalUpdateTime <= 0 || deltaJackpot <= 0 || slam)
        {
            jackpotCounter = currentJackpot;
            jackpotText.text = currentJackpot.ToString();
        }
        else if (intervalUpdateTime > 0)
        {
            // The default count-up adds 1 per tick and spreads the growth over a twentieth of the
            // update interval. For example, 600 s and +300 give 600/20/300 = 0.1 s per tick, which
            // finishes in 30 s.
            float intervalTime = intervalUpdateTime / delayTimeFactor / deltaJackpot;
            int deltaJackpotInt = 1;
            // With a rollup time, ticks are 0.1 s and the step is floor(delta / (rollupTime /
            // 0.1)). For example, +900 over 4.5 s gives floor(900/45) = 20 per tick.
            if (rollupTime > 0)
            {
                intervalTime = rollingDownUpdateRate;
                deltaJackpotInt = (int)Mathf.Floor(deltaJackpot / (rollupTime / intervalTime));
            }

            jackpotText.text = jackpotCounter.ToString();
            StopCoroutine(jackpotCounterCoroutine);
            jackpotCounterCoroutine = Utils.ExecuteInIntervalTime(intervalTime, () => {
                jackpotCounter += deltaJackpotInt;
                // The counter is clamped so the last step never shows more than the target value.
                if (jackpotCounter > currentJackpot)
                {
                    jackpotCounter = currentJackpot;
                }
                if (jackpotText != null)
                {
                    jackpotText.text = jackpotCounter.ToString();
                }
            });
        }
    }

    public void ShowJackpotRollDown(UILabel jackpotText, Action onFinished)
    {
        if (rewardJackpot <= 0)
        {
            if (onFinished != null)
            {
                onFinished();
            }
            return;
        }

        jackpotCounter = rewardJackpot;
        jackpotText.text = jackpotCounter.ToString();
        float deltaJackpot = rewardJackpot;

        // The step splits the reward over 45 ticks. For example, 90000 gives 2000 per 0.1 s,
        // reaching 0 after 4.5 s.
        int deltaJackpotInt = (int)(deltaJackpot / (rollingDownUpdateTime / rollingDownUpdateRate));

        StopCoroutine(jackpotCounterCoroutine);
        jackpotCounterCoroutine = Utils.ExecuteInIntervalTime(rollingDownUpdateRate, () => {
            jackpotCounter -= deltaJackpotInt;
            // On reaching zero, the counter stops its own coroutine, shows 0 and runs the
            // completion callback once.
            if (jackpotCounter <= 0)
            {
                jackpotCounter = 0;
                StopCoroutine(jackpotCounterCoroutine);
                if (jackpotText != null)
                {
                    jackpotText.text = jackpotCounter.ToString();
                }
                if (onFinished != null)
                {
                    onFinished();
                }
                return;
            }
            if (jackpotText != null)
            {
                jackpotText.text = jackpotCounter.ToString();
            }
        });
    }

    public void UpdateDataByCache()
    {
        long winType = -1;
        if (cacheJackpotData != null)
        {
            DatabaseTools.UpdateData(cacheJackpotData, "type", ref winType);
            // Only cached data from a jackpot win is decoded again. With the type set to -1,
            // Decode parses the top list and shows jackpot_gold instead of the reward.
            if (winType == CasinoFunHelper.WinType.JACKPOT_WIN)
            {
                cacheJackpotData["type"] = -1;
                Decode(cacheJackpotData);
            }
        }
    }

    public void StopUpdateJackpotMeter()
    {
        StopCoroutine(jackpotCounterCoroutine);
    }

    private void StopCoroutine(Coroutine cor)
    {
        // A null handle, meaning nothing is running, is skipped before the call to
        // Utils.StopCoroutine.
        if (cor != null)
        {
            Utils.StopCoroutine(cor);
            cor = null;
        }
    }
}
