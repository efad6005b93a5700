/*
 * Lazily created singleton that keeps the latest sign-in activity data from the server, keyed by
 * group id. RequestServerData and ReceiveDailyReward both pass a successful reply to Decode, which
 * rebuilds the whole dictionary from scratch. The other members read that dictionary: time-window
 * checks, the day number counted from a group's start, and whether today's second-anniversary
 * reward has been claimed. StartTime and EndTime look up the public AnniversaryGroupType field,
 * which callers set beforehand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SuperLoginPayload
{
    #region internal data
    public enum DailyRewardState
    {
        EXPIRED = -1,   //Expired
        CAN_GET = 0,    //Received all previous days reward, today we can claim the reward
        HAS_GOT = 1,    //Received all previous days reward, today we HAVE claimed the reward
        CANT_GET = 2,   //Missed some day reward
        INVALID = 3,
    }
    #endregion

    private static SuperLoginPayload instance;

    private Dictionary<string, SuperLoginBaseData> _superLoginDataDict = new Dictionary<string, SuperLoginBaseData>();
    /// <summary>
    /// Group id used by StartTime, by EndTime and by the reward popup's claim request. It must be
    /// non-null before StartTime or EndTime is read, because Dictionary.ContainsKey throws on a
    /// null key.
    /// </summary>
    public string AnniversaryGroupType;

    public DailyRewardState todayRewardState;

    public static SuperLoginPayload Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SuperLoginPayload();
            }
            return instance;
        }
    }

    public Dictionary<string, SuperLoginBaseData> SuperLoginDataDict { get { return  _superLoginDataDict; } }

    public void RequestServerData(System.Action<bool, object> callback = null, bool blockScreen = true)
    {
        // With a callback, the request goes through SendRequest and honours blockScreen; without
        // one, it uses SendLoader and blockScreen has no effect. In both cases the data is decoded
        // only on success.
        if (callback != null)
        {
            MessageHub.inst.GetPortByAction("Activity:getSuperLoginState").SendRequest(null, delegate (bool ret, object data) {
                if (ret)
                {
                    Decode(data as Hashtable);
                }
                if (callback != null)
                {
                    callback(ret, data);
                }
            }, blockScreen);
        }
        else 
        {
            MessageHub.inst.GetPortByAction("Activity:getSuperLoginState").SendLoader(null, delegate (bool ret, object data) {
                if (ret)
                {
                    Decode(data as Hashtable);
                }
            },false,false);
        }
    }

    public void ReceiveDailyReward(int whichDay, string activityId, System.Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("day", whichDay);
        postData.Add("activity_id", activityId);
        // On failure nothing is decoded and the callback is not called, so callers only ever hear
        // about successful claims.
        MessageHub.inst.GetPortByAction("Activity:receiveSuperLoginReward").SendRequest(postData, delegate (bool ret, object data)
        {
            if (ret)
            {
                Decode(data as Hashtable);
                if (callback != null)
                {
                    callback(ret, data);
                }
            }
        }, true);
    }

    public long StartTime
    {
        get
        {
            if (Instance.SuperLoginDataDict.ContainsKey(AnniversaryGroupType))
            {
                var data = Instance.SuperLoginDataDict[AnniversaryGroupType];
                if (data != null)
                {
                    return data.StartTime;
                }
            }
            return 0;
        }
    }

    public long EndTime
    {
        get
        {
            if (Instance.SuperLoginDataDict.ContainsKey(AnniversaryGroupType))
            {
                var data = Instance.SuperLoginDataDict[AnniversaryGroupType];
                if (data != null)
                {
                    return data.EndTime;
                }
            }
            return 0;
        }
    }

    public bool CanActivityShow(string activityId)
    {
        if (Instance.SuperLoginDataDict.ContainsKey(activityId))
        {
            var data = Instance.SuperLoginDataDict[activityId];
            if (data != null)
            {
                // The window is half-open: the activity shows from StartTime up to, but not
                // including, EndTime. A missing or null entry hides it.
                return NetServerTime.inst.ServerTimestamp >= data.StartTime
                    && NetServerTime.inst.ServerTimestamp < data.EndTime;
            }
        }

        return false;
    }

    //Which day has come according to current time
    public int CurrentDay
    {
        get
        {
            // This day count starts from the first-anniversary config date, not from server data.
            var groupInfo = ConfigManager.inst.DB_SuperLoginGroup.Get(SuperLoginBaseData.SuperLoginGroup.FIRST_ANNIVERSARY);
            if (groupInfo != null)
            {
                string str = string.Format("{0}-{1}-{2}", groupInfo.startYear, groupInfo.startMonth, groupInfo.startDate);
                int startTime = (int)Utils.DateTime2ServerTime(str, "-");
                // Counts elapsed days, rounded up: 3600 s after the start gives 1, 86400 s gives
                // 1, and 90000 s gives 2. The start moment itself gives 0, and times before the
                // start give 0 or negative values.
                int currentDay = Mathf.CeilToInt((NetServerTime.inst.ServerTimestamp - startTime) / 86400f);
                return currentDay;
            }
            return 0;
        }
    }

    public int Current2AnniDay
    {
        get
        {
            var groupType = SuperLoginBaseData.SuperLoginGroup.SECOND_ANNIVERSARY;
            if (Instance.SuperLoginDataDict.ContainsKey(groupType))
            {
                var aniData = Instance.SuperLoginDataDict[groupType];
                if (aniData != null)
                {
                    // Uses the same rounding as CurrentDay, but measures from the
                    // second-anniversary StartTime sent by the server; it returns 0 when that
                    // group is absent.
                    int currentDay = Mathf.CeilToInt((NetServerTime.inst.ServerTimestamp - aniData.StartTime) / 86400f);
                    return currentDay;
                }
            }
            return 0;
        }
    }

    public bool IsSignUpExpired
    {
        get
        {
            // Expired from day 8 on, that is, once more than 7 × 86400 seconds have passed since
            // StartTime.
            return Current2AnniDay > 7;
        }
    }

    public bool HasClaimedRewardToday()
    {
        bool state = false;        
        List<SuperLoginMainInfo> sortedList = ConfigManager.inst.DB_SuperLoginMain.GetSuperLoginMainInfoListByGroup(SuperLoginBaseData.SuperLoginGroup.SECOND_ANNIVERSARY);
        if (sortedList != null)
        {
            // Sorts the list returned by config in place, ordering entries by day so that index
            // day-1 matches the current day.
            sortedList.Sort(delegate (SuperLoginMainInfo x, SuperLoginMainInfo y)
            {
                return (x.day.CompareTo(y.day));
            });
        }

        // Day 3 reads sortedList[2]. A day of 0 or less, or one past the end of the list, leaves
        // the result false.
        if (sortedList != null && Current2AnniDay > 0 && Current2AnniDay <= sortedList.Count)
        {
            var aniRewardInfo = sortedList[Current2AnniDay - 1];
            if (aniRewardInfo.RewardState == DailyRewardState.HAS_GOT)
            {
                state = true;
            }
        }        
        return state;
    }

    public void Initialize()
    {        
        RequestServerData();
    }

    public void Dispose()
    {
        _superLoginDataDict.Clear();
    }

    public void Decode(Hashtable data)
    {
        // Old entries are dropped first, so a group missing from the reply disappears and a null
        // reply empties everything.
        _superLoginDataDict.Clear();
        if (data != null)
        {
            IDictionaryEnumerator dataEn = data.GetEnumerator();
            while (dataEn.MoveNext())
            {
                string key = dataEn.Key.ToString();
                SuperLoginBaseData superLoginData = null;
                // Christmas Eve gets its own subclass, both anniversary groups use the base class,
                // and any other key is skipped.
                switch (key)
                {
                    case SuperLoginBaseData.SuperLoginGroup.CHRISTMAS_EVE:
                        superLoginData = new SuperLoginChristmasEveData();
                        break;
                    case SuperLoginBaseData.SuperLoginGroup.FIRST_ANNIVERSARY:
                        superLoginData = new SuperLoginBaseData();
                        break;
                    case SuperLoginBaseData.SuperLoginGroup.SECOND_ANNIVERSARY:
                        superLoginData = new SuperLoginBaseData();
                        break;
                }

                if (superLoginData == null)
                {
                    continue;
                }
                // The return value of Decode is ignored, so the entry is added even when none of
                // its fields were updated.
                superLoginData.Decode(dataEn.Value as Hashtable);
                if (!_superLoginDataDict.ContainsKey(key))
                {
                    _superLoginDataDict.Add(key, superLoginData);
                }
            }
        }
    }
}
