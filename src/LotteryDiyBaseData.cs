/*
 * Holds the state of a lottery event decoded from server hashtables: timing, theme, spend item,
 * the gold and daily free-draw counters, the reward pool per rank, and the records of the previous
 * draw. Decode copies known keys into fields and reports whether anything changed; the getters and
 * derived properties then read those fields. Each rank's pool is a LotteryDiyReward with its own
 * Decode and a list of RewardData.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class LotteryDiyBaseData
{
    /// <summary>
    /// Ranks run from 1 to this count, so Decode reads the keys rank1 through rank3.
    /// </summary>
    public const int LOTTERY_RANK_COUNT = 3;

    /// <summary>
    /// Keys that Decode reads from the event hashtable. REWARD_RANK is a prefix that takes the rank
    /// number.
    /// </summary>
    public struct Params
    {
        public const string START_TIME = "start_time";
        public const string END_TIME = "end_time";
        public const string TITLE = "title";
        public const string THEME = "theme";
        public const string REWARD_RANK = "rank";
        public const string SPEND_ITEM = "spend_item";
        public const string GET_ITEM_GOLD = "get_item_gold";
        public const string GET_ITEM_GOLD_NUMBER = "get_item_gold_number";
        public const string CURRENT_GOLD = "current_gold";
        public const string GOLD_CLAIM_NUMBER = "gold_claim_number";
        public const string GET_ITEM_DAILY_SCORE = "get_item_daily_score";
        public const string GET_ITEM_DAILY_NUMBER = "get_item_daily_number";
        public const string CURRENT_DAILY_SCORE = "current_daily_score";
        public const string DAILY_IS_CLAIM = "daily_is_claim";
        public const string SPEND_NUMBER = "spend_number";
        public const string ITEM_LIST = "item_list";
    }

    /// <summary>
    /// One reward entry. Entries built from a rank pool keep the defaults, step -1 and isOpen
    /// false; previous-draw records set both.
    /// </summary>
    public class RewardData
    {
        public long id;
        public long itemId;
        public long number;
        public bool isOpen;
        public long step;

        public RewardData(long id, long itemId, long number, long step = -1, bool isOpen = false)
        {
            this.id = id;
            this.itemId = itemId;
            this.number = number;
            this.step = step;
            this.isOpen = isOpen;
        }
    }

    public class LotteryDiyReward
    {
        public struct Params
        {
            public const string LIMIT = "limit";
            public const string ITEM_LIST = "item_list";
        }

        private long _limitCount;
        private ArrayList _itemList = new ArrayList();
        private List<RewardData> _rewardData = new List<RewardData>();
        public long LimitCount
        {
            get { return _limitCount; }
        }

        /// <summary>
        /// Sorts the stored list by id, in place, on every read and returns that same list, so
        /// callers see and can change the stored entries.
        /// </summary>
        public List<RewardData> RewardData
        {
            get
            {
                _rewardData.Sort((RewardData a, RewardData b) => { return a.id.CompareTo(b.id); });
                return _rewardData;
            }
        }

        /// <summary>
        /// Reads limit and item_list. Each Hashtable in the list is appended as a RewardData with
        /// id, item_id and number; other entries are skipped. The result reflects only the limit
        /// and the list parse, not the appended rewards.
        /// </summary>
        public bool Decode(Hashtable data)
        {
            bool dirty = false;

            if (data == null)
            {
                return false;
            }

            dirty |= DB.DatabaseTools.UpdateData(data, Params.LIMIT, ref _limitCount);
            if (data[Params.ITEM_LIST] != null)
            {
                dirty |= DB.DatabaseTools.CheckAndParseOrgData(data[Params.ITEM_LIST] as ArrayList,
                                                              out _itemList);
                if (_itemList != null)
                {
                    for (int i = 0; i < _itemList.Count; i++)
                    {
                        Hashtable item = _itemList[i] as Hashtable;
                        if (item != null)
                        {
                            long id = 0;
                            long item_id = 0;
                            long number = 0;
                            DB.DatabaseTools.UpdateData(item, "id", ref id);
                            DB.DatabaseTools.UpdateData(item, "item_id", ref item_id);
                            DB.DatabaseTools.UpdateData(item, "number", ref number);
                            _rewardData.Add(new RewardData(id, item_id, number));
                        }
                    }
                }
            }

            return dirty;
        }
    }

    protected long _startTime;
    protected long _endTime;
    protected string _title;
    protected long _theme;
    protected long _spendItem;
    protected long _getItemGold;
    protected long _getItemGoldNumber;
    protected long _currentGold;
    protected long _goldClaimNumber;

    protected long _getItemDailyScore;
    protected long _getItemDailyNumber;
    protected long _currentDailyScore;
    protected bool _dailyIsClaim;

    /// <summary>
    /// Maps a rank (1..LOTTERY_RANK_COUNT) to that rank's reward pool.
    /// </summary>
    protected Dictionary<int, LotteryDiyReward> _lotteryRewards = new Dictionary<int, LotteryDiyReward>();

    /// <summary>
    /// Spend counts from spend_number, keyed by the parsed int key.
    /// </summary>
    protected Dictionary<int, int> _lotterySpendNumber = new Dictionary<int, int>();

    /// <summary>
    /// Previous draw records from item_list, keyed by the parsed int slot key.
    /// </summary>
    protected Dictionary<int, RewardData> _lotteryPrevItemDict = new Dictionary<int, RewardData>();

    public virtual long StartTime
    {
        get { return _startTime; }
    }

    public virtual long EndTime
    {
        get { return _endTime; }
    }

    public virtual string Title
    {
        get { return _title; }
    }

    public virtual long Theme
    {
        get { return _theme; }
    }

    public virtual string ThemeSprite
    {
        get
        {
            // The name is built by appending the theme number: theme 2 gives icon_diy_lottery_2.
            return "icon_diy_lottery_" + _theme;
        }
    }

    public virtual string ThemeEffect
    {
        get
        {
            return "diy_lottery_theme_" + _theme;
        }
    }

    public virtual long SpendItem
    {
        get { return _spendItem; }
    }

    public string SpendItemName
    {
        get
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(_spendItem);
            if (info != null)
            {
                return info.LocName;
            }
            return string.Empty;
        }
    }

    public virtual long SpendItemCount
    {
        get
        {
            // Live bag count of the spend item, or 0 when the player holds none.
            DB.ConsumableItemData data = DB.DBManager.inst.DB_Item.Get(_spendItem);
            if (data != null)
            {
                return data.quantity;
            }
            return 0;
        }
    }

    public virtual long GetItemGold
    {
        get { return _getItemGold; }
    }

    public virtual long GetItemGoldNumber
    {
        get { return _getItemGoldNumber; }
    }

    public virtual long CurrentGold
    {
        get { return _currentGold; }
    }

    public virtual long GoldClaimNumber
    {
        get { return _goldClaimNumber; }
    }

    public virtual long GetItemDailyScore
    {
        get { return _getItemDailyScore; }
    }

    public virtual long GetItemDailyNumber
    {
        get { return _getItemDailyNumber; }
    }

    public virtual long CurrentDailyScore
    {
        get { return _currentDailyScore; }
    }

    public virtual bool DailyIsClaim
    {
        get { return _dailyIsClaim; }
    }

    public virtual Dictionary<int, LotteryDiyReward> LotteryRewards
    {
        get { return _lotteryRewards; }
    }

    public virtual Dictionary<int, int> LotterySpendNumber
    {
        get { return _lotterySpendNumber; }
    }

    public virtual Dictionary<int, RewardData> LotteryPrevItemDict
    {
        get { return _lotteryPrevItemDict; }
    }

    public bool IsPrevLotteryFinished
    {
        get
        {
            // True when there are no previous records or every record is open; a single closed
            // record makes it false.
            if (_lotteryPrevItemDict.Count == 0)
            {
                return true;
            }
            bool ret = true;
            var itr = _lotteryPrevItemDict.Values.GetEnumerator();
            while (itr.MoveNext())
            {
                ret &= itr.Current.isOpen;
            }
            return ret;
        }
    }

    /// <summary>
    /// Counts free gold draws still claimable: each full _getItemGold of current gold grants
    /// _getItemGoldNumber draws, minus those already claimed. For example, 250 gold, 100 per grant,
    /// 2 draws each and 3 claimed gives 250 / 100 = 2, 2 * 2 = 4, 4 - 3 = 1. A zero step returns 0
    /// instead of dividing.
    /// </summary>
    public long RemainedGoldClaim
    {
        get
        {
            long ret = 0;
            if (_getItemGold != 0)
            {
                ret = _currentGold / _getItemGold * _getItemGoldNumber - _goldClaimNumber;
            }
            return ret;
        }
    }

    public bool HasFreeReward
    {
        get
        {
            bool ret = true;
            // True when the daily reward is unclaimed and the daily score has reached its target;
            // the next line also makes it true when any gold draw remains.
            ret &= !_dailyIsClaim && !(_currentDailyScore < _getItemDailyScore);
            ret |= (RemainedGoldClaim > 0);
            return ret;
        }
    }

    public RewardData GetRewardDataByIndex(int index)
    {
        if (_lotteryPrevItemDict != null && _lotteryPrevItemDict.ContainsKey(index))
        {
            return _lotteryPrevItemDict[index];
        }
        return null;
    }

    public int GetSpendNumberByIndex(int index)
    {
        if (_lotterySpendNumber != null && _lotterySpendNumber.ContainsKey(index))
        {
            return _lotterySpendNumber[index];
        }
        return 0;
    }

    /// <summary>
    /// Returns the number of rewards in the rank's pool; reading it also sorts that pool by id.
    /// </summary>
    public int GetRewardNumByRank(int rank)
    {
        if (_lotteryRewards != null && _lotteryRewards.ContainsKey(rank))
        {
            return _lotteryRewards[rank].RewardData.Count;
        }
        return 0;
    }

    /// <summary>
    /// Returns the rank's limit value, or 0 for an unknown rank.
    /// </summary>
    public long GetSelectableNumByRank(int rank)
    {
        if (_lotteryRewards != null && _lotteryRewards.ContainsKey(rank) && _lotteryRewards[rank] != null)
        {
            return _lotteryRewards[rank].LimitCount;
        }
        return 0;
    }

    /// <summary>
    /// Returns true if any scalar field reported a change. It also returns true whenever a rank,
    /// spend_number or item_list section is present, because those sections set the result through
    /// the constant.
    /// </summary>
    public bool Decode(Hashtable data)
    {
        const bool dirty = true;
        bool ret = false;

        if (data == null)
        {
            return false;
        }

        ret |= DB.DatabaseTools.UpdateData(data, Params.START_TIME, ref _startTime);
        ret |= DB.DatabaseTools.UpdateData(data, Params.END_TIME, ref _endTime);
        ret |= DB.DatabaseTools.UpdateData(data, Params.TITLE, ref _title);
        ret |= DB.DatabaseTools.UpdateData(data, Params.THEME, ref _theme);
        ret |= DB.DatabaseTools.UpdateData(data, Params.SPEND_ITEM, ref _spendItem);

        ret |= DB.DatabaseTools.UpdateData(data, Params.GET_ITEM_GOLD, ref _getItemGold);
        ret |= DB.DatabaseTools.UpdateData(data, Params.GET_ITEM_GOLD_NUMBER, ref _getItemGoldNumber);
        ret |= DB.DatabaseTools.UpdateData(data, Params.CURRENT_GOLD, ref _currentGold);
        ret |= DB.DatabaseTools.UpdateData(data, Params.GOLD_CLAIM_NUMBER, ref _goldClaimNumber);

        ret |= DB.DatabaseTools.UpdateData(data, Params.GET_ITEM_DAILY_SCORE, ref _getItemDailyScore);
        ret |= DB.DatabaseTools.UpdateData(data, Params.GET_ITEM_DAILY_NUMBER, ref _getItemDailyNumber);
        ret |= DB.DatabaseTools.UpdateData(data, Params.CURRENT_DAILY_SCORE, ref _currentDailyScore);
        ret |= DB.DatabaseTools.UpdateData(data, Params.DAILY_IS_CLAIM, ref _dailyIsClaim);

        // reward info
        for (int i = 1; i <= LOTTERY_RANK_COUNT; ++i)
        {
            // A present rank replaces its old pool with a freshly decoded one; ranks absent from
            // data keep their previous pool.
            if (data[Params.REWARD_RANK + i.ToString()] != null)
            {
                LotteryDiyReward reward = new LotteryDiyReward();
                reward.Decode(data[Params.REWARD_RANK + i.ToString()] as Hashtable);
                _lotteryRewards.Remove(i);
                _lotteryRewards.Add(i, reward);
                ret |= dirty;
            }
        }

        // spend number
        if (data[Params.SPEND_NUMBER] != null)
        {
            Hashtable spendNumber = data[Params.SPEND_NUMBER] as Hashtable;
            if (spendNumber != null)
            {
                IEnumerator keys = spendNumber.Keys.GetEnumerator();
                while (keys.MoveNext())
                {
                    int id = 0;
                    int spend = 0;
                    // Keys or values that fail to parse become 0. Each key in the reply overwrites
                    // its entry, and keys missing from the reply are kept.
                    int.TryParse(keys.Current.ToString(), out id);
                    int.TryParse(spendNumber[keys.Current.ToString()].ToString(), out spend);
                    if (_lotterySpendNumber.ContainsKey(id))
                    {
                        _lotterySpendNumber.Remove(id);
                    }
                    _lotterySpendNumber.Add(id, spend);
                }
            }
            ret |= dirty;
        }

        // item list
        if (data[Params.ITEM_LIST] != null)
        {
            Hashtable records = data[Params.ITEM_LIST] as Hashtable;
            if (records != null)
            {
                IEnumerator records_keys = records.Keys.GetEnumerator();
                while (records_keys.MoveNext())
                {
                    int id = 0;
                    int.TryParse(records_keys.Current.ToString(), out id);
                    long record_id = 0;
                    long item_id = 0;
                    long number = 0;
                    long is_open = 0;
                    long step = 0;

                    // A record that is not a table still adds an entry with all zeros. is_open is
                    // stored as true only for the value 1.
                    Hashtable record_detail = records[records_keys.Current.ToString()] as Hashtable;
                    if (record_detail != null)
                    {
                        DB.DatabaseTools.UpdateData(record_detail, "id", ref record_id);
                        DB.DatabaseTools.UpdateData(record_detail, "item_id", ref item_id);
                        DB.DatabaseTools.UpdateData(record_detail, "number", ref number);
                        DB.DatabaseTools.UpdateData(record_detail, "is_open", ref is_open);
                        DB.DatabaseTools.UpdateData(record_detail, "step", ref step);
                    }
                    if (_lotteryPrevItemDict.ContainsKey(id))
                    {
                        _lotteryPrevItemDict.Remove(id);
                    }
                    _lotteryPrevItemDict.Add(id, new RewardData(record_id, item_id, number, step, is_open == 1));
                }
            }
            else
            {
                // When item_list is present but not a table, all previous records are cleared.
                _lotteryPrevItemDict.Clear();
            }
            ret |= dirty;
        }

        return ret;
    }
}
