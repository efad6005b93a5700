/*
 * Keeps the client-side state of the DIY lottery in a singleton that is created on first access.
 * That state is the decoded LotteryDiyBaseData, the rewards picked for the current round, and a
 * one-more-time flag. Initialize loads data in the background and subscribes to the open and close
 * pushes. Pushes and request replies both pass through Decode, which refills the data or drops it
 * when the payload is null. ShowFirstLotteryScene refreshes from the server, then opens the pick
 * dialog if the previous round is finished, or the play dialog if it is not.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using I2.Loc;
using Newtonsoft.Json;
using UI;

public class LotteryDiyPayload
{
    private static LotteryDiyPayload _instance;
    private LotteryDiyBaseData _lotteryData;
    private List<LotteryDiyBaseData.RewardData> rewards = new List<LotteryDiyBaseData.RewardData>();
    /// <summary>
    /// When true, the next pick dialog opened by ShowFirstLotteryScene receives the current Rewards
    /// as its preselection. The flag is then cleared and Rewards is emptied.
    /// </summary>
    private bool _isOneMoreTime;

    //Singleton instance
    public static LotteryDiyPayload Instance
    {
        get
        {
            if (_instance == null)
                _instance = new LotteryDiyPayload();
            return _instance;
        }
    }		
	
    //Lottery data
    public LotteryDiyBaseData LotteryData
    {
        get
        {
            // The getter creates an empty instance when the field is null, so callers never get
            // null here. CanLotteryShow and RequestServerData read the field directly, so they
            // still see null after Dispose or after a null decode.
            if (_lotteryData == null)
                _lotteryData = new LotteryDiyBaseData();
            return _lotteryData;
        }
    }

    public bool IsOneMoreTime
    {
        get
        {
            return _isOneMoreTime;
        }
        set
        {
            _isOneMoreTime = value;
        }
    }

    //The rewards to be shown in the end of Lottery
    public List<LotteryDiyBaseData.RewardData> Rewards
    {
        get
        {
            return rewards;
        }
    }
    
    //Judge the lottery is shown or not
    public bool CanLotteryShow()
    {
        if (_lotteryData != null)
        {
            // The window is half-open: the lottery shows from StartTime and hides from EndTime
            // onward. With no data loaded it never shows.
            return (NetServerTime.inst.ServerTimestamp >= _lotteryData.StartTime && NetServerTime.inst.ServerTimestamp < _lotteryData.EndTime);
        }
        return false;
    }

    //Calculate the props count needed to next play
    public int NeedPropsCount2Play
    {
        get
        {
            return GetPropsCountByStep(GetNextStepNumber());
        }
    }
    
    //Get the next step number
    public int GetNextStepNumber()
    {
        // Counting starts at 1 and adds one for each previous item already opened. For example,
        // two opened items give step 3.
        int step = 1;
        if (LotteryData.LotteryPrevItemDict != null)
        {
            foreach (LotteryDiyBaseData.RewardData rewardData in LotteryData.LotteryPrevItemDict.Values)
            {
                if (rewardData.isOpen)
                    step++;
            }
        }
        return step;
    }
    
    //Get the props count by step
    public int GetPropsCountByStep(int step)
    {
        if (LotteryData != null && LotteryData.LotterySpendNumber != null)
        {
            // Returns 0 when the step has no spend entry, for example a step past the last
            // configured one.
            if (LotteryData.LotterySpendNumber.ContainsKey(step))
                return LotteryData.LotterySpendNumber[step];
        }
        return 0;
    }
    
    //Show the first lottery scene
    public void ShowFirstLotteryScene()
    {
        RequestServerData(delegate (bool ret, object data)
        {
            if (ret)
            {
                if (LotteryData.IsPrevLotteryFinished)
                {
                    LotteryDiyPickDlg.Parameter parameter = new LotteryDiyPickDlg.Parameter();
                    parameter.preSelectedRewards = new List<LotteryDiyBaseData.RewardData>();
                    if (_isOneMoreTime)
                    {
                        // The picks are copied into the new list before Rewards is cleared, so the
                        // dialog keeps them while the payload starts empty.
                        parameter.preSelectedRewards.AddRange(rewards);
                        rewards.Clear();
                        _isOneMoreTime = false;
                    }
                    UIManager.inst.OpenDlg("LotteryDiy/LotteryDiyPickDlg", parameter, true, true, true);
                }
                else
                {
                    UIManager.inst.OpenDlg("LotteryDiy/LotteryDiyPlayDlg", null, true, true, true);
                }
            }
        });
    }
    
    //Request the latest data from server
    public void RequestServerData(Action<bool, object> callback = null)
    {
        if (callback != null)
        {
            string requestAction = string.Empty;
            // The optional list is requested only when data exists but holds no rewards yet. Null
            // data, or data that already has rewards, asks for the DIY info instead.
            if (_lotteryData != null && _lotteryData.LotteryRewards.Count <= 0)
            {
                requestAction = "casino:getOptionalList";
            }
            else
            {
                requestAction = "casino:getDiyInfo";
            }
            MessageHub.inst.GetPortByAction(requestAction).SendRequest(null, delegate (bool ret, object data)
            {
                if (ret)
                {
                    Decode(data as Hashtable);
                }
                // The callback runs on failure too, with ret false. On success it runs after
                // Decode, so it sees the refreshed data.
                callback(ret, data);
            }, true);
        }
        else
        {
            // Without a callback the loader variant is used and the reply is only decoded.
            MessageHub.inst.GetPortByAction("casino:getDiyInfo").SendLoader(null, delegate (
                bool ret, object data)
            {
                if (ret)
                {
                    Decode(data as Hashtable);
                }
            });
        }
    }
    
    #region Init

    public void Initialize()
    {
        // Request the latest data
        RequestServerData();
        
        // Register handler for lottery diy open/close
        MessageHub.inst.GetPortByAction("open_diy_casino").AddEvent(LotteryDiyPush);
        // Both pushes share one handler. Decode works out the new state from the payload itself.
        MessageHub.inst.GetPortByAction("close_diy_casino").AddEvent(LotteryDiyPush);
    }

    public void Dispose()
    {
        // After the field is cleared, the next LotteryData access creates a fresh empty instance.
        _lotteryData = null;
        MessageHub.inst.GetPortByAction("open_diy_casino").RemoveEvent(LotteryDiyPush);
        MessageHub.inst.GetPortByAction("close_diy_casino").RemoveEvent(LotteryDiyPush);
        ClearData();
    }
    
    private void ClearData()
    {
        if (rewards != null)
            rewards.Clear();
    }
    
    #endregion
    
    private void LotteryDiyPush(object data)
    {
        Decode(data as Hashtable);
    }
    
    //Decode the server data
    private void Decode(Hashtable data)
    {
        // A null payload, including one that is not a Hashtable after the "as" cast, discards the
        // data entirely. The fresh instance created just above is thrown away in that case.
        if (_lotteryData == null)
            _lotteryData = new LotteryDiyBaseData();
        if (data != null)
        {
            _lotteryData.Decode(data);
        }
        else
        {
            _lotteryData = null;
        }
    }
    
    public class LotteryDiyItemInfo
    {
        public int id;
        public int itemId;
        public long itemCount;
    }
    
    /// <summary>
    /// Tells the pick dialog which pool, table and renderer dictionary to use, and where to place
    /// item tips.
    /// </summary>
    public enum LotteryArea
    {
        LEFT,
        RIGHT
    }
}
