/*
 * A singleton holding the client's trial state from the server: the current day, the deadline,
 * each day's info, claimed chests per group, group completion and mystery shop data. Request
 * methods send MessageHub actions. Responses to getStatus and combat go through Decode, which
 * replaces the daily list, recomputes completion and raises onMerlinTrialsDataChanged. Responses
 * to getBattleStatus and chest claims go through UpdateChestData. The query methods combine this
 * state with config tables to give the next battle, monster status and chest status. Day indexes 0
 * to 6 map to groups through Day2Group and Group2Day.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DB;

public class MerlinTrialsHelper
{
    public const int MAX_DAY = 7;

    /// <summary>
    /// Raised only by SetGroupComplete. Decode sets completion flags without raising it.
    /// </summary>
    public event Action<long> onGroupComplete;
    public Action onMerlinTrialsDataChanged;

    /// <summary>
    /// The "shop" table from the last status response that included one.
    /// </summary>
    private Hashtable _mysteryShopInfo = null;
    /// <summary>
    /// One entry per day, in the order of the response's "daily" array. It is empty until the first
    /// decode.
    /// </summary>
    private List<MerlinDailyInfo> _dailyInfos = new List<MerlinDailyInfo>();
    /// <summary>
    /// Maps group id to its claimed battle ids. A group with no entry counts every ready chest as
    /// can_claim.
    /// </summary>
    private Dictionary<long, List<int>> _cliamedChestDic = new Dictionary<long, List<int>>();
    private Dictionary<long, bool> _groupCompleteDict = new Dictionary<long, bool>();

    private MerlinTrialsHelper() { }

    private static readonly MerlinTrialsHelper _instance = new MerlinTrialsHelper();
    public static MerlinTrialsHelper inst
    {
        get
        {
            return _instance;
        }
    }
    /// <summary>
    /// The server's current day index, set by Decode.
    /// </summary>
    public long Day
    {
        get; private set;
    }

    /// <summary>
    /// A server timestamp. The tile countdown subtracts the server time from it.
    /// </summary>
    public long Deadline
    {
        get; private set;
    }


    /// <summary>
    /// Stores the local date in the current culture's short date format for this user.
    /// IsTodayCheckedIn compares the same format, so the check works per local calendar day.
    /// </summary>
    public void CheckIn()
    {
        string checkingDate = System.DateTime.Now.ToString("d");
        PlayerPrefsEx.SetStringByUid("merlin_check_in", checkingDate);
    }

    public bool IsTodayCheckedIn()
    {
        string lastCheckingDate = PlayerPrefsEx.GetStringByUid("merlin_check_in");
        string currentDate = System.DateTime.Now.ToString("d");
        return lastCheckingDate.Equals(currentDate);
    }

    public long GetCompleteNumbers(int day)
    {
        // An out-of-range day gives 0, so every day reads 0 before the first decode.
        if (_dailyInfos == null || day >= _dailyInfos.Count || day < 0)
        {
            return 0;
        }
        return _dailyInfos[day].number;
    }

    public long GetCompleteRank(int day)
    {
        // Gives 0 for an out-of-range day and -1 when the server omitted the rank.
        if (_dailyInfos == null || day >= _dailyInfos.Count || day < 0)
        {
            return 0;
        }
        return _dailyInfos[day].rank;
    }

    public bool IsGroupComplete(long groupId)
    {
        if (_groupCompleteDict.ContainsKey(groupId))
        {
            return _groupCompleteDict[groupId];
        }

        return false;
    }

    public void SetGroupComplete(long groupId)
    {
        _groupCompleteDict[groupId] = true;
        if (onGroupComplete != null)
        {
            onGroupComplete(groupId);
        }
    }

    /// <summary>
    /// Decode uses this count to decide whether a group is complete.
    /// </summary>
    public int GetTotalBattleCount(long groupId)
    {
        List<MerlinTrialsMainInfo> battleInfos = ConfigManager.inst.DB_MerlinTrialsMain.GetAllByGroup(groupId);
        if (battleInfos == null)
        {
            return 0;
        }
        return battleInfos.Count;
    }

    /// <summary>
    /// Tells whether the battle is the last entry of its layer's list in config order.
    /// </summary>
    public bool IsLastBattleOfLevel(long battleId)
    {
        MerlinTrialsMainInfo curBattleInfo = ConfigManager.inst.DB_MerlinTrialsMain.Get(battleId);
        List<MerlinTrialsMainInfo> battelInfoList = ConfigManager.inst.DB_MerlinTrialsMain.GetAllByLayerId(curBattleInfo.trialId, curBattleInfo.layerId);
        return battelInfoList[battelInfoList.Count - 1].internalId == battleId;
    }

    public bool IsLastBattleOfGroup(long battleId)
    {
        MerlinTrialsMainInfo curBattleInfo = ConfigManager.inst.DB_MerlinTrialsMain.Get(battleId);
        List<MerlinTrialsMainInfo> battelInfoList = ConfigManager.inst.DB_MerlinTrialsMain.GetAllByGroup(curBattleInfo.trialId);
        return battelInfoList[battelInfoList.Count - 1].internalId == battleId;
    }

    /// <summary>
    /// The clear count is used as the index of the next battle and is clamped to the list. With 10
    /// battles, 0 cleared gives entry 0, 3 cleared gives entry 3, and 10 or more gives entry 9.
    /// </summary>
    public MerlinTrialsMainInfo LatestAvaliableTrialConfig(long group)
    {
        int day = ConfigManager.inst.DB_MerlinTrialsGroup.Group2Day(group);
        long curBattleNumber = GetCompleteNumbers(day);

        List<MerlinTrialsMainInfo> battleInfoList = ConfigManager.inst.DB_MerlinTrialsMain.GetAllByGroup(group);
        if (battleInfoList == null || battleInfoList.Count == 0)
        {
            D.error("MerlinTrials cannot find MerlinTrialsMain by groupId {0}", group);
            return null;
        }

        if (curBattleNumber <= 0)
        {
            return battleInfoList[0];
        }

        if (curBattleNumber >= battleInfoList.Count)
        {
            return battleInfoList[battleInfoList.Count - 1];
        }
      
        return battleInfoList[(int)curBattleNumber];
    }

    /// <summary>
    /// Returns the lower of the layer's last battle and the latest available battle, compared by
    /// number. With a layer ending at 20 and the latest at 14 it returns the latest. With a layer
    /// ending at 8 it returns the layer's last battle.
    /// </summary>
    public MerlinTrialsMainInfo MaxAvaliableTrialConfig(long group, int level)
    {
        long layerId = ConfigManager.inst.DB_MerlinTrialsLayer.GetLayerId(group, level);
        List<MerlinTrialsMainInfo> battleInfoList = ConfigManager.inst.DB_MerlinTrialsMain.GetAllByLayerId(group, layerId);
        MerlinTrialsMainInfo latestBattleInfo = LatestAvaliableTrialConfig(group);
        if (battleInfoList[battleInfoList.Count - 1].number > latestBattleInfo.number)
        {
            return latestBattleInfo;
        }

        return battleInfoList[battleInfoList.Count - 1];
    }

    public MerlinTrialsLayerInfo LatestLevelConfig(long group)
    {
        MerlinTrialsMainInfo latestBattleInfo = LatestAvaliableTrialConfig(group);
        return ConfigManager.inst.DB_MerlinTrialsLayer.Get(latestBattleInfo.layerId);
    }

    /// <summary>
    /// Raises the clear count of the group's first open day to this battle's number, and never
    /// lowers it.
    /// </summary>
    public void UpdateLastNumber(long battleId)
    {
        MerlinTrialsMainInfo info = ConfigManager.inst.DB_MerlinTrialsMain.Get(battleId);
        if (info == null)
        {
            return;
        }
        MerlinTrialsGroupInfo groupInfo = ConfigManager.inst.DB_MerlinTrialsGroup.Get(info.trialId);
        if (groupInfo == null)
        {
            return;
        }

        int index = groupInfo.OpenDays[0];
        if (_dailyInfos == null || index >= _dailyInfos.Count || index < 0)
        {
            return;
        }
        if (info.number > _dailyInfos[index].number)
        {
            _dailyInfos[index].number = info.number;
        }
    }

    public bool IsRewardable(int day)
    {
        if (_dailyInfos == null || day >= _dailyInfos.Count || day < 0)
        {
            return false;
        }
        // Any nonzero value counts as rewardable.
        return _dailyInfos[day].rewardable != 0;
    }

    /// <summary>
    /// Tells whether the battle belongs to the group scheduled for the server's current day.
    /// </summary>
    public bool IsOpenDay(long battleId)
    {
        MerlinTrialsMainInfo info = ConfigManager.inst.DB_MerlinTrialsMain.Get(battleId);
        if (info == null)
        {
            return false;
        }
        long groupId = ConfigManager.inst.DB_MerlinTrialsGroup.Day2Group(Day);
        return info.trialId == groupId;
    }

    /// <summary>
    /// Days 1 to 6 are Monday to Saturday, and 0 or any other value is Sunday.
    /// </summary>
    public string GetDayString(int day)
    {
        switch (day)
        {
            case 1:
                return Utils.XLAT("id_monday");
            case 2:
                return Utils.XLAT("id_tuesday");
            case 3:
                return Utils.XLAT("id_wednesday");
            case 4:
                return Utils.XLAT("id_thursday");
            case 5:
                return Utils.XLAT("id_friday");
            case 6:
                return Utils.XLAT("id_saturday");
            default:
                return Utils.XLAT("id_sunday");
        }
    }

    /// <summary>
    /// A battle numbered below the latest available one is defeated and one above it is locked. One
    /// equal to it can be attacked unless the whole group is complete.
    /// </summary>
    public MerlinMonsterStatus GetMonsterStatus(long battleId)
    {
        MerlinTrialsMainInfo info = ConfigManager.inst.DB_MerlinTrialsMain.Get(battleId);
        MerlinTrialsMainInfo latestAvaliableInfo = LatestAvaliableTrialConfig(info.trialId);

        if (info.number < latestAvaliableInfo.number)
        {
            return MerlinMonsterStatus.defeated;
        }
        if (info.number > latestAvaliableInfo.number)
        {
            return MerlinMonsterStatus.locked;
        }

        // 已经通过所有后置关卡 进入下一个日程之前怪物都不可攻击
        if (IsGroupComplete(info.trialId))
        {
            return MerlinMonsterStatus.defeated;
        }

        return MerlinMonsterStatus.can_attack;
    }

    /// <summary>
    /// True if any battle in the group's layer at this level has a chest that can be claimed.
    /// </summary>
    public bool HasUnclaimedChest(long groupId, int level)
    {
        long layerId = ConfigManager.inst.DB_MerlinTrialsLayer.GetLayerId(groupId, level);
        List<MerlinTrialsMainInfo> _mainInfos = ConfigManager.inst.DB_MerlinTrialsMain.GetAllByLayerId(groupId, layerId);
        if (_mainInfos == null)
        {
            return false;
        }
        foreach (var info in _mainInfos)
        {
            if (GetChestStatus(info.internalId) == MerlinChestStatus.can_claim)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The range is inclusive and the search stops at the first hit. A range where fromLevel is
    /// greater than toLevel gives false.
    /// </summary>
    public bool HasUnclaimedChest(long groupId, int fromLevel, int toLevel)
    {
        bool hasUnclaimed = false;
        for(int i = fromLevel; i <= toLevel; i++)
        {
            hasUnclaimed |= HasUnclaimedChest(groupId, i);
            if (hasUnclaimed)
            {
                break;
            }
        }
        return hasUnclaimed;
    }

    /// <summary>
    /// A battle numbered above the day's clear count is not_ready. With 5 cleared, battle 6 is not
    /// ready and battle 5 is. A ready chest is claimed if its id is in the group's claimed list,
    /// and can_claim otherwise.
    /// </summary>
    public MerlinChestStatus GetChestStatus(long battleId)
    {
        MerlinTrialsMainInfo info = ConfigManager.inst.DB_MerlinTrialsMain.Get(battleId);
        long groupId = info.trialId;
        int day = ConfigManager.inst.DB_MerlinTrialsGroup.Group2Day(groupId);
        long curBattleNumber = GetCompleteNumbers(day);
        if (info.number > curBattleNumber)
        {
            return MerlinChestStatus.not_ready;
        }

        if (!_cliamedChestDic.ContainsKey(groupId))
        {
            return MerlinChestStatus.can_claim;
        }

        List<int> claimedBattles = _cliamedChestDic[groupId];
        for(int i = 0, imax = claimedBattles.Count; i < imax; i++)
        {
            if (battleId == claimedBattles[i])
            {
                return MerlinChestStatus.claimed;
            }
        }
        return MerlinChestStatus.can_claim;
    }

    /// <summary>
    /// Without a callback the loader variant is used and only Decode runs. With one, the callback
    /// runs after Decode. On failure neither runs.
    /// </summary>
    public void RequestMerlinStatus(Action callback)
    {
        if (callback == null)
        {
            MessageHub.inst.GetPortByAction("Merlin:getStatus").SendLoader(null, delegate (bool result, object response) {
                if (!result)
                {
                    return;
                }

                Decode(response as Hashtable);
            }, true, false);
            return;
        }

        MessageHub.inst.GetPortByAction("Merlin:getStatus").SendRequest(null, delegate (bool result, object response) {
            if (!result)
            {
                return;
            }

            Decode(response as Hashtable);
            callback();
        }, true);
    }

    /// <summary>
    /// Only the "benefits" value reaches the callback. A failure, or a response without that key,
    /// never calls it.
    /// </summary>
    public void RequestBenefits(int day, Action<object> callback)
    {
        MessageHub.inst.GetPortByAction("Merlin:getBenefit").SendRequest(Utils.Hash(
            "uid", PlayerData.inst.uid,
            "day", day
            ), delegate (bool result, object response) {
            if (!result)
            {
                return;
            }

            Hashtable info = response as Hashtable;
            if (!info.ContainsKey("benefits")) 
            {
                return;
            }
            if (callback != null)
            {
                callback(info["benefits"]);
            }
        }, true);
    }

    /// <summary>
    /// Passes the raw response on and does not change any stored state.
    /// </summary>
    public void RequestCapacityInfo(long battleId, Action<object> callback)
    {
        MessageHub.inst.GetPortByAction("Merlin:getCapacity").SendRequest(Utils.Hash(
            "battleId", battleId,
            "uid", PlayerData.inst.uid
        ), delegate (bool ret, object response) {
            if (!ret)
            {
                return;
            }
            if (callback != null)
            {
                callback(response);
            }
        }, true);
    }

    /// <summary>
    /// The combat response is decoded as well, so the day and daily data are refreshed before the
    /// callback.
    /// </summary>
    public void RequestCombat(long battleId, Action<object> callback)
    {
        MessageHub.inst.GetPortByAction("Merlin:combat").SendRequest(Utils.Hash(
           "battleId", battleId,
           "uid", PlayerData.inst.uid
           ), delegate (bool ret, object resposne) {
               if (!ret)
               {
                   return;
               }
               Decode(resposne as Hashtable);
               if (callback != null)
               {
                   callback(resposne);
               }
           }, true);
    }

    /// <summary>
    /// The claimed list is updated before the callback runs.
    /// </summary>
    public void RequestBattleStatus(long groupId, Action<object> callback)
    {
        MessageHub.inst.GetPortByAction("Merlin:getBattleStatus").SendRequest(Utils.Hash(
            "groupId", groupId
            ), delegate (bool ret, object resposne)
            {
                if (!ret)
                {
                    return;
                }

                UpdateChestData(groupId, resposne as Hashtable);
                if (callback != null)
                {
                    callback(resposne);
                }
            }, true
        );
    }

    /// <summary>
    /// When "rewardedBattles" is present, it replaces the group's list as a whole. Each entry is
    /// parsed from its string form, and an unparsable entry becomes 0. A response without the key
    /// leaves the list as it was.
    /// </summary>
    public void UpdateChestData(long groupId, Hashtable data)
    {
        if (data == null)
        {
            return;
        }
        if (data.ContainsKey("rewardedBattles"))
        {
            if (!_cliamedChestDic.ContainsKey(groupId))
            {
                _cliamedChestDic.Add(groupId, new List<int>());
            }
            _cliamedChestDic[groupId].Clear();
            ArrayList rewardedIds = data["rewardedBattles"] as ArrayList;
            IEnumerator itr = rewardedIds.GetEnumerator();
            while (itr.MoveNext())
            {
                int id = 0;
                int.TryParse(itr.Current.ToString(), out id);
                _cliamedChestDic[groupId].Add(id);
            }
        }
    }

    /// <summary>
    /// A collected day gets 0 and an uncollected one gets 1. The change event fires even when the
    /// day is out of range.
    /// </summary>
    public void UpdateDailyData(int day, bool collected)
    {
        if(day >= 0 && day < _dailyInfos.Count)
        {
            _dailyInfos[day].rewardable = collected ? 0 : 1;
        }
        if (onMerlinTrialsDataChanged != null)
        {
            onMerlinTrialsDataChanged();
        }
    }

    //MysteryShop
    public int GetMysteryShopEndTime()
    {
        if (_mysteryShopInfo != null)
        {
            int endTime = 0;
            if (_mysteryShopInfo.ContainsKey("expires"))
            {
                int.TryParse(_mysteryShopInfo["expires"].ToString(), out endTime);
            }
            return endTime;
        }
        return 0;
    }

    public int GetMysteryShopBattleId()
    {
        if (_mysteryShopInfo != null)
        {
            int battleId = 0;
            if (_mysteryShopInfo.ContainsKey("battleId"))
            {
                int.TryParse(_mysteryShopInfo["battleId"].ToString(), out battleId);
            }
            return battleId;
        }
        return 0;
    }

    /// <summary>
    /// The shop is shown only when its battle has at least one positive IAP id and the expiry is
    /// later than the server's current time.
    /// </summary>
    public bool ShouldShowMysteryShop()
    {
        bool hasMerlinIap = false;
        MerlinTrialsMainInfo battleInfo = ConfigManager.inst.DB_MerlinTrialsMain.Get(GetMysteryShopBattleId());
        if (battleInfo != null)
        {
            for (int i = 0; i < battleInfo.IapIdArray.Length; i++)
            {
                hasMerlinIap |= battleInfo.IapIdArray[i] > 0;
            }
        }
        int endTime = GetMysteryShopEndTime();
        return hasMerlinIap && endTime > NetServerTime.inst.ServerTimestamp;
    }

    public bool IsMysteryShopExist(int battleId)
    {
        return GetMysteryShopBattleId() == battleId;
    }

    /// <summary>
    /// True when any day's rewardable value equals 1.
    /// </summary>
    public bool HasDailyReward
    {
        get
        {
            if(_dailyInfos != null)
            {
                foreach(var daily in _dailyInfos)
                {
                    if(daily.rewardable == 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// "day" and "deadline" are assigned only when the response holds them. A "daily" array
    /// replaces the whole list, and position i is day i. A group counts as complete when its clear
    /// count equals its battle count, such as 10 of 10. Any non-null response raises
    /// onMerlinTrialsDataChanged at the end.
    /// </summary>
    private void Decode(Hashtable orgData)
    {
        if (orgData == null)
        {
            return;
        }

        long day = 0;
        if(DatabaseTools.UpdateData(orgData, "day", ref day))
        {
            Day = day;
        }

        long deadLine = 0;
        if(DatabaseTools.UpdateData(orgData, "deadline", ref deadLine))
        {
            Deadline = deadLine;
        }

        if (orgData.ContainsKey("shop"))
        {
            _mysteryShopInfo = orgData["shop"] as Hashtable;
        }

        if (orgData.ContainsKey("daily"))
        {
            ArrayList dailyArray = orgData["daily"] as ArrayList;
            _dailyInfos.Clear();
            for (int i = 0, imax = dailyArray.Count; i < imax; i++)
            {
                Hashtable info = dailyArray[i] as Hashtable;
                MerlinDailyInfo dailyInfo = new MerlinDailyInfo();
                DatabaseTools.UpdateData(info, "number", ref dailyInfo.number);
                DatabaseTools.UpdateData(info, "rewardable", ref dailyInfo.rewardable); 

                long group = ConfigManager.inst.DB_MerlinTrialsGroup.Day2Group(i);

                DatabaseTools.UpdateData(info, "rank", ref dailyInfo.rank);
                _groupCompleteDict[group] = (dailyInfo.number == GetTotalBattleCount(group));
                _dailyInfos.Add(dailyInfo);
            }
        }
        if (onMerlinTrialsDataChanged != null)
        {
            onMerlinTrialsDataChanged();
        }
    }
}
