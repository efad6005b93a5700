/*
 * Keeps the client state of a multi-round anniversary activity in a singleton that is created on
 * first use. A getConf reply is decoded by DecodeAnniversary2Year into _activityData, keyed by
 * round id. Kings-list, worship, challenge and troop-save replies, and message-hub pushes, all go
 * through Parse. Parse applies them to the round whose id the sending method last stored in
 * _index, so each request method sets _index before it sends. A red-point counter is reset
 * whenever a kings list is rebuilt, raised by CheckWorkship and by a lost king seat, and lowered
 * after a worship. OnPointChange reports each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class Anniversary2YearKingsPayload
{
	/// <summary>
	/// Holds the player's own record for one round: per-slot worship and challenge timestamps,
	/// saved troops and the dragon flag. Only Decode fills it. IsEmpty turns false on the first
	/// Decode call with a non-null table, even if that table holds none of the known keys.
	/// </summary>
	public class AnniversaryDetailData //个人对天神决斗的相关信息
	{
		#region private fields
		private int _worshippedCount;
		private List<long> _workshipTimes = new List<long>(); //每天膜拜的时间
		private List<long> _challengeTimes = new List<long>(); //每天决斗的时间
		private Dictionary<string, int> _troops = new Dictionary<string, int>();
		/// <summary>
		/// Starts as true and stays so until a "dragon" key is decoded. From then on, any value
		/// other than 1, including one that cannot be parsed, makes it false.
		/// </summary>
		private bool _isWithDragon = true;
	    private bool _isEmpty = true;
		#endregion

		public bool IsWithDragon
		{
			get { return _isWithDragon; }
		}

		public Dictionary<string,int> GetTroops()
		{
		    return _troops;
		}

		#region public field
		/// <summary>
		/// Slots are 1-based, so slot 2 reads index 1. A slot of 0 or less, or one past the stored
		/// entries, returns 0. Example: slot 3 with two stored times gives pos 2, Count 2, so the
		/// result is 0. Callers compare the result with a day start, so 0 reads as "not yet today".
		/// </summary>
		public long GetWorkshipTime(long  slot)
		{
		    var pos = ((int) slot) - 1;
		    if (pos > - 1 && _workshipTimes.Count > pos)
		    {
		        return _workshipTimes[pos];
		    }
		    return 0;
		}
		/// <summary>
		/// Same 1-based lookup as GetWorkshipTime, over the challenge timestamps; a slot out of
		/// range gives 0.
		/// </summary>
		public long GetChallengeTime(long slot)
		{
            var pos = ((int)slot) - 1;
            if (pos > -1 && _challengeTimes.Count > pos)
            {
                return _challengeTimes[pos];
            }
            return 0;
		}


	    #endregion
	    public bool IsEmpty()
	    {
	        return _isEmpty;
	    }
		/// <summary>
		/// Returns true when worship times, challenge times, the worshipped count or a non-empty
		/// troops table were found; the dragon key alone does not count. Each section is replaced
		/// only when its key is present, so fields missing from a partial table keep their old
		/// values. UpdateKings relies on this when it merges into existing data.
		/// </summary>
		public bool Decode(Hashtable orgData)
		{
			if (orgData == null) return false;
		    _isEmpty = false;
			bool returnValue = false;
			// Only "wor_1" gates this block, so wor_2 and wor_3 are ignored without it. Missing or
			// unparsable entries are skipped rather than stored as 0, which shifts later times
			// down. Example: with no wor_2, the wor_3 time lands at index 1 and is returned for
			// slot 2.
			if ( orgData.ContainsKey("wor_1") && orgData["wor_1"] != null )
			{
                _workshipTimes.Clear();
                for (int i = 0; i < 3; i++)
                {
                    var key = "wor_" + (i + 1);
                    if (orgData.ContainsKey(key) && orgData[key] != null)
                    {
                        var workTime = orgData[key].ToString();
                        long t = 0;
                        if(long.TryParse(workTime,out t))
                        {
                            _workshipTimes.Add(t);
                        }
                    }
                }

				returnValue = true;
			}

            if (orgData.ContainsKey("cha_1") && orgData["cha_1"] != null)
            {
                _challengeTimes.Clear();
                for (int i = 0; i < 3; i++)
                {
                    var key = "cha_" + (i + 1);
                    if (orgData.ContainsKey(key) && orgData[key] != null)
                    {
                        var workTime = orgData[key].ToString();
                        long t = 0;
                        if (long.TryParse(workTime, out t))
                        {
                            _challengeTimes.Add(t);
                        }
                    }
                }
                returnValue = true;
            }

			if( orgData.ContainsKey("worshipped_count") && orgData["worshipped_count"] != null )
			{
				var count = orgData["worshipped_count"].ToString();
			    // A failed parse writes 0 into _worshippedCount.
			    int.TryParse(count, out _worshippedCount);
				returnValue = true;
			}

			if (orgData.ContainsKey("dragon") && orgData["dragon"] != null)
			{
			    var dragonValue = orgData["dragon"].ToString();
			    var dragonInt = -1;
			    // On a failed parse the out value becomes 0, not the -1 set above; either way
			    // _isWithDragon ends up false.
			    int.TryParse(dragonValue, out dragonInt);
				_isWithDragon = dragonInt == 1;
			}

			if( orgData.ContainsKey("troops") && orgData["troops"] != null )
			{
				var troops = orgData["troops"] as Hashtable;
				// An empty troops table leaves the previous troops untouched and does not make
				// Decode return true.
				if( troops != null && troops.Keys.Count > 0 )
				{
					_troops.Clear();
					foreach( var key in troops.Keys )
					{
						var troopName = key.ToString();
						var count =  troops[key].ToString();
					    var value = 0;
						// Non-numeric counts are dropped, and only the first entry of a repeated
						// troop name is kept.
						if( int.TryParse(count, out value) && !_troops.ContainsKey( troopName ) )
						{
							_troops.Add( troopName, value );
						}
					}
					returnValue = true;
				}
			}

			return returnValue;
		}
	}

	/// <summary>
	/// One round of the activity, extending ActivityBaseData. It adds a status that drives several
	/// lookups: -1 until decoded, IsOpen means 0 or above, CanChallenge and CurrentActivity need 1,
	/// and GetOverActivity keeps rounds with 2. slots maps slot numbers to their current king, and
	/// subData holds the player's own record.
	/// </summary>
	public class Anniversary2YearData : ActivityBaseData
	{
		public long id;                 // id         0         周年活动起期(领主周年庆)  1
		/// <summary>
		/// IsFinalRound reports true when this is above 0.
		/// </summary>
		public long subStatus;
		public long oldEndTime;
	    public Hashtable timeConf;
	    public bool oldTimeChange;
		public Hashtable data;
		public long showTime;            // 显示时间
		public long round;               // 轮别 
		
		public bool canWorkship;  //今天还可以进行膜拜？
	    /// <summary>
	    /// Stays -1 until a decoded "status" replaces it, so an undecoded round reports IsOpen as
	    /// false.
	    /// </summary>
	    public long status = -1;

        public bool IsFinalRound()
        {
            return subStatus > 0;
        }

        /// <summary>
        /// A slot number not present in slots is ignored.
        /// </summary>
        public void SetSlotEndTime(long slot, long endTime)
        {
            if( slots.ContainsKey(slot) )
            {
                var slotData = slots[slot];
                slotData.endTime = endTime;
            }
        }

        public bool IsOpen()
        {
            return status >= 0;
        }
	    public bool SlotDataEmpty()
	    {
	        return slots.Count == 0;
	    }

	    public bool CanChallenge()
	    {
	        return status == 1;
	    }

        /// <summary>
        /// Counts the slots the player can still worship today. A slot counts when the player does
        /// not hold it, its occupant uid is below 6000000000, and subData's worship time for it is
        /// before today's start. Below the stronghold level limit the count is 0. The limit comes
        /// from game config, or 6 when that entry is missing.
        /// </summary>
        public int GetWorkshipRemainCount()
        {
            var count = 0;
            var limit = 6;
            var temp = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_worship_city_level_limit");
            if (temp != null)
            {
                limit = temp.ValueInt;
            }
            if (PlayerData.inst.CityData.mStronghold.mLevel >= limit)
            {
                var enumerator = slots.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var key = enumerator.Current.Key;
                    var stamp = subData.GetWorkshipTime(key);
                    // Rounds down to a multiple of 86400 seconds. Example: server time 100000
                    // gives 86400, so a worship at 90000 blocks the slot and one at 80000 does
                    // not.
                    var theDayStamp = NetServerTime.inst.ServerTimestamp / 86400;
                    theDayStamp = theDayStamp * 86400;
                    var slotData = enumerator.Current.Value;
                    if (slotData.Uid == PlayerData.inst.uid)
                    {
                        continue;
                    }
                    if (stamp < theDayStamp && slotData.Uid < 6000000000)
                    {
                        ++count;
                    }
                }
            }
            return count;
        }

		/// <summary>
		/// Runs the base decode first, then reads this round's own keys.
		/// </summary>
		public override void Decode( Hashtable source )
		{
		    base.Decode(source);
			if (source != null)
			{
				DB.DatabaseTools.UpdateData(source, "id", ref id);
				DB.DatabaseTools.UpdateData(source, "show_time", ref showTime);
				DB.DatabaseTools.UpdateData(source, "round", ref round);
				DB.DatabaseTools.UpdateData(source, "status", ref status);
				DB.DatabaseTools.UpdateData(source, "sub_status", ref subStatus);
				DB.DatabaseTools.UpdateData(source, "old_end_time", ref oldEndTime);
                // Starts at -1, so canWorkship is true only when the decoded "claimed" value is
                // exactly 1.
                long result = -1;
                DB.DatabaseTools.UpdateData(source, "claimed", ref result);
                canWorkship = result == 1;
			}
		}

		/// <summary>
		/// Parse replaces this object whenever a reply carries "mine", while UpdateKings decodes
		/// into it in place.
		/// </summary>
		public AnniversaryDetailData subData = new AnniversaryDetailData();
		/// <summary>
		/// key是slot
		/// </summary>
		public Dictionary<long, AnniversaryManager.AnniversarySlotData> slots = new Dictionary<long, AnniversaryManager.AnniversarySlotData>();
	}

	#region Action
	/// <summary>
	/// Raised after a successful getConf decode, after every Parse of a table for a loaded round,
	/// and after UpdateKings.
	/// </summary>
	public event Action OnDataUpdate;
	/// <summary>
	/// Receives the red-point total after every AddPoint or RemovePoint that changes it, and once
	/// more at the end of CheckWorkship.
	/// </summary>
	public event Action<int> OnPointChange;
	public event Action OnFetchDataError;
	public event Action<bool> OnChallengeFinish;
	public event Action<bool> OnSaveTroopsFinish;
	#endregion


    /// <summary>
    /// Set by DecodeAnniversary2Year to true when any decoded round IsOpen; ChallengeIsOpening
    /// returns it.
    /// </summary>
    private bool _isOpen = false;
    /// <summary>
    /// Parse applies each reply to the round with this id. FetchKingsData, Workship, Challenge and
    /// SaveChallengeTroops write it before sending, so the id written last decides which round a
    /// reply updates.
    /// </summary>
    private long _index;					//活动相关的index,不是活动id
    /// <summary>
    /// Set by each successful getConf decode to the opposite of _isOpen.
    /// </summary>
    private bool _challengeIsOver;
    private long _slot;						//活动标志相关的slot
    /// <summary>
    /// Filled from "end_time" by Parse and UpdateKings. Text that is not numeric or falls outside
    /// the int range stores 0.
    /// </summary>
    private int _endTime = 0;		//活动结束时间,手动在request dispatcher 里面赋值
    private bool _isReady = false;
    /// <summary>
    /// The red-point total. Every rebuild of a kings list resets it to 0 before CheckWorkship adds
    /// to it again.
    /// </summary>
    private int _currentPoint = 0;
    private bool _kickOut;
    private HubPort _dataChangePort;
    /// <summary>
    /// Round id to round data. DecodeAnniversary2Year swaps in a new dictionary rather than
    /// clearing this one.
    /// </summary>
    private Dictionary<long, Anniversary2YearData> _activityData = new Dictionary<long, Anniversary2YearData>();


    /// <summary>
    ///获得指定期数信息
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
	private Anniversary2YearData GetAnniversary2YearData(long index)
	{
		// Uses the dictionary indexer, so an id that is not loaded throws KeyNotFoundException.
		// Every public helper built on it needs a loaded id, unlike Get2YearData, which returns
		// null.
		var activityData = _activityData[index];
		return activityData;
	}

    /// <summary>
    /// Rescans on every access and returns the first status-1 round in dictionary order, or null
    /// when none is running.
    /// </summary>
    public Anniversary2YearData CurrentActivity
    {
        get
        {
            foreach (var pair in _activityData)
            {
                if (pair.Value.status == 1)
                {
                    return pair.Value;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// 获取某期的司命膜拜的次数
    /// </summary>
    /// <param name="id">某一个司命的id,如果为-1则 返回全部司命的膜拜次数和</param>
    /// <returns>司命膜拜次数</returns>
    public int GetWorkshipCount(long id = -1)
    {
        int count = 0;
        // When the id is loaded, that round answers alone. A round with no kings yields 1 or 0
        // from canWorkship; a round with kings yields its per-slot remaining count.
        var activityData = Get2YearData(id);
        if (activityData != null)
        {
            if (activityData.SlotDataEmpty())
            {
                return activityData.canWorkship ? 1 : 0;
            }
            else
            {
                return activityData.GetWorkshipRemainCount();
            }
        }
        // When the id is not loaded, including the default -1, the counts of all rounds are
        // summed. The first round with no kings whose canWorkship is true adds 1 and ends the
        // loop. Example: enumerating A (2 left), B (no kings, claimable), C (1 left) returns 3,
        // and C is never counted.
        var enumerator = _activityData.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.Value != null)
            {
                if (enumerator.Current.Value.SlotDataEmpty())
                {
                    if (enumerator.Current.Value.canWorkship)
                    {
                        ++count;
                        break;
                    }
                }
                else
                {
                    count += enumerator.Current.Value.GetWorkshipRemainCount();
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Keeps only the first round met for each round number. If that first one is not status 2,
    /// later entries with the same number are skipped even when they are. The result is sorted by
    /// round number, ascending.
    /// </summary>
    public List<Anniversary2YearData> GetOverActivity()
    {
        var result = new List<Anniversary2YearData>();
        var gpDic = new Dictionary<long, bool>();
        var enumerator = _activityData.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (!gpDic.ContainsKey(enumerator.Current.Value.round))
            {
                gpDic.Add(enumerator.Current.Value.round, true);
                if (enumerator.Current.Value.status == 2)
                {
                    result.Add(enumerator.Current.Value);
                }
            }
        }
        result.Sort((x, y) => { return x.round.CompareTo(y.round); });
        return result;
    }

    /// <summary>
    /// Returns the stored dictionary itself, not a copy. The next getConf decode replaces it, so a
    /// held reference then no longer tracks new data.
    /// </summary>
    public Dictionary<long, Anniversary2YearData> GetTotalData()
    {
        return _activityData;
    }

    #region 单例
    static Anniversary2YearKingsPayload _instance = null;

    public static Anniversary2YearKingsPayload Instance
    {
        get
        {
            if( _instance == null )
                _instance = new Anniversary2YearKingsPayload();
            return _instance;
        }
    }
    #endregion


    /// <summary>
    /// The slot is 1-based and an unknown index throws; an empty or short time list yields 0.
    /// </summary>
    public long GetChallengeTime(long slot,long index)
    {
        var data = GetAnniversary2YearData(index);
        return data.subData.GetChallengeTime(slot);
    }
    public long GetWorkshipTime(long slot,long index)
    {
        var data = GetAnniversary2YearData(index);
        return data.subData.GetWorkshipTime(slot);
    }

    /// <summary>
    /// Returns the key of the first slot held by uid in enumeration order, or 0 when uid holds
    /// none. An unknown index throws.
    /// </summary>
    public long GetKingSlot(long uid,long index)
    {
        var data = GetAnniversary2YearData(index);
        var slots = data.slots;

        var enumerator = slots.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.Value.Uid == uid)
            {
                return enumerator.Current.Key;
            }
        }

        return 0;
    }

    /// <summary>
    /// The reply is decoded by DecodeAnniversary2Year, which reads it as a list of round tables.
    /// </summary>
    public void FetchDataFromRequest()
    {
        var param = Utils.Hash("uid", PlayerData.inst.uid, "id", -1);
        RequestManager.inst.SendRequest("AnniversaryActivity:getConf",param, DecodeAnniversary2Year, true);
    }

    /// <summary>
    /// Subscribes to server pushes for the kings data and then loads the rounds. Dispose removes
    /// the same subscription.
    /// </summary>
    public void Initialize()
    {
        _dataChangePort = MessageHub.inst.GetPortByAction("anniversary_kings_changed");
        _dataChangePort.AddEvent(OnServerDataChanged);
        FetchKingsDataFromLoader();
    }

    //获得当前在进行周年挑战活动
    public Dictionary<long, Anniversary2YearData> GetCurrentChallenge()
    {
        var tempData = new Dictionary<long, Anniversary2YearData>();
        if (_activityData != null && CurrentActivity != null)
        {
            tempData.Add(CurrentActivity.id, CurrentActivity);
        }
        return tempData;
    }

    /// <summary>
    /// Maps each round id to the catalog value whose number equals the round number. Rounds whose
    /// number is not defined in the enum are left out. Two ids with the same round number each get
    /// an entry.
    /// </summary>
    public Dictionary<long, AnniversaryCatalog.CatalogType> GetCatalogType()
    {
        var dataSource = new Dictionary<long, AnniversaryCatalog.CatalogType>();
        var values = Enum.GetValues(typeof (AnniversaryCatalog.CatalogType));
        foreach (var kv in _activityData)
        {
            if (Enum.IsDefined(typeof (AnniversaryCatalog.CatalogType), (int)kv.Value.round))
            {
                dataSource.Add(kv.Value.id, (AnniversaryCatalog.CatalogType) (int) (kv.Value.round));
            }
        }
        return dataSource;
    }

    /// <summary>
    /// Pushed data follows the same path as replies, so it too is applied to the round at _index.
    /// </summary>
    void OnServerDataChanged(object data)
    {
        Parse(data);
    }

    /// <summary>
    /// Adds the remaining worship count of every round to the red point, under the same level limit
    /// as GetWorkshipRemainCount. OnPointChange is raised at the end even when nothing was added,
    /// so it fires twice when the count is positive.
    /// </summary>
    void CheckWorkship()
    {
        var count = 0;
        var limit = 6;
        var gameConfig = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_worship_city_level_limit");
        if (gameConfig != null)
        {
            limit = gameConfig.ValueInt;
        }
        if (PlayerData.inst.CityData.mStronghold.mLevel >= limit)
        {
            Anniversary2YearData data = null;
            var enumerator = _activityData.GetEnumerator();
            while (enumerator.MoveNext())
            {
                data = enumerator.Current.Value;
                count += data.GetWorkshipRemainCount();
            }
        }
        if (count > 0)
        {
            AddPoint(count);
        }
        if (OnPointChange != null)
        {
            OnPointChange(_currentPoint);
        }
    }

    /// <summary>
    /// Drops every subscriber, resets the red point and unsubscribes from pushes. _activityData,
    /// _index and the singleton itself remain.
    /// </summary>
    public void Dispose()
    {
        OnDataUpdate = null;
        OnPointChange = null;
        OnFetchDataError = null;
        OnChallengeFinish = null;
        OnSaveTroopsFinish = null;
        _currentPoint = 0;
        if (_dataChangePort != null)
        {
            _dataChangePort.RemoveEvent(OnServerDataChanged);
            _dataChangePort = null;
        }
    }

    public bool KickOut
    {
        get { return _kickOut; }
        set { _kickOut = value; }
    }

    public int RedPoint
    {
        get { return _currentPoint; }
    }

    /// <summary>
    /// A count of zero or less changes nothing and raises no event.
    /// </summary>
    public void AddPoint(int count = 1)
    {
        if (count > 0)
        {
            _currentPoint += count;
            if (OnPointChange != null)
            {
                OnPointChange(_currentPoint);
            }
        }
    }

    /// <summary>
    /// Zero or negative counts are ignored, and nothing keeps the total from dropping below zero.
    /// </summary>
    public void RemovePoint(int count = 1)
    {
        if (count > 0)
        {
            _currentPoint -= count;
            if (OnPointChange != null)
            {
                OnPointChange(_currentPoint);
            }
        }
    }

    /// <summary>
    /// Delegates to the round's base data; an unknown index throws.
    /// </summary>
    public bool IsStart(long index)
    {
        var data = GetAnniversary2YearData(index);
        return data.IsStart();
    }

    /// <summary>
    /// True once the round's end time is at or before the current server time.
    /// </summary>
    public bool IsFinish(long index)
    {
        var time = GetEndTime(index);
        return time <= NetServerTime.inst.ServerTimestamp;
    }

    public long GetEndTime(long index)
    {
        var data = GetAnniversary2YearData(index);
        return data.EndTime;
    }

    public long GetStartTime(long index)
    {
        var data = GetAnniversary2YearData(index);
        return data.StartTime;
    }

    public long GetShowTime(long index)
    {
        var data = GetAnniversary2YearData(index);
        return data.showTime;
    }

    /// <summary>
    /// Returns null when the round is loaded but has no entry for that slot.
    /// </summary>
    public AnniversaryManager.AnniversarySlotData GetSlotData(long slot, long index)
    {
        var slotDic = GetSlotData(index);

        if (slotDic.ContainsKey(slot))
        {
            return slotDic[slot];
        }
        return null;
    }

    //判断是否是司命
    public bool IsKing()
    {
        var enumerator = _activityData.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.Value.status != 1)
                continue;
            var slots = enumerator.Current.Value.slots;
            if (slots != null)
            {
                var keyEnumerator = slots.Keys.GetEnumerator();
                while (keyEnumerator.MoveNext())
                {
                    if (slots[keyEnumerator.Current].Uid == PlayerData.inst.uid)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

	/// <summary>
	/// Returns null when the index is not loaded.
	/// </summary>
	Dictionary<long, AnniversaryManager.AnniversarySlotData> GetSlotData(long index)
	{
		var data = Get2YearData(index);
		if (data != null)
		{
			return data.slots;
		}
		return null;
	}

	/// <summary>
	/// Null-returning lookup; the private helpers and the per-index branch of GetWorkshipCount use
	/// it.
	/// </summary>
	Anniversary2YearData Get2YearData(long index)
	{
		if (_activityData.ContainsKey(index))
		{
			return _activityData[index];
		}
		return null;
	}

	/// <summary>
	/// Applies a server reply to the round at _index. It does nothing when that round is not
	/// loaded. A "mine" block replaces subData outright, while UpdateKings merges it
	/// into the existing data.
	/// </summary>
	void Parse(object orgData)
	{
		var _data = orgData as Hashtable;
		var data = Get2YearData(_index);
		if (_data != null && data != null)
		{            
		    // The whole reply is first decoded as round fields, so top-level keys such as status
		    // are updated as well as the nested blocks.
		    data.Decode(_data);
		    if (_data.ContainsKey("mine") && _data["mine"] != null)
		    {
		        var detailData = new AnniversaryDetailData();
		        detailData.Decode(_data["mine"] as Hashtable);
                data.subData = detailData;
		    }
		    if(_data.ContainsKey("end_time") && _data["end_time"] != null)
		    {
				var endTime = _data["end_time"].ToString();
		        int.TryParse(endTime,out _endTime);
		    }
		    if (_data.ContainsKey("old_end_time") && _data["old_end_time"] != null)
		    {
		        long result = 0;
                var oldEndTime =  _data["old_end_time"].ToString();
                long.TryParse(oldEndTime, out result);
		        data.oldEndTime = result;
		    }
		    if(_data.ContainsKey("conf") && _data["conf"] != null)
		    {
		        // A "conf" block is decoded into the same round, after the top-level keys, so its
		        // values win.
		        data.Decode(_data["conf"] as Hashtable);
		    }
		    if (_data.ContainsKey("kings") && _data["kings"] != null)
		    {
		        // The reset happens whenever "kings" is present, even if that table is empty. In
		        // that case CheckWorkship does not run and the red point stays at 0.
		        _currentPoint = 0;
		        // Captured before the slots are cleared, so it tells whether the player held a
		        // seat in any running round before this update.
		        var bf = IsKing();
		        var kings = _data["kings"] as Hashtable;
		        if (kings != null && kings.Count > 0)
		        {
		            data.slots.Clear();
		            var keys = kings.Keys.GetEnumerator();
		            while (keys.MoveNext())
		            {
		                var key = keys.Current.ToString();
		                int slotPos = 0;
		                // A slot key that is not numeric becomes slot 0. Entries whose slot data
		                // fails to decode are dropped, and a repeated slot keeps its first entry.
		                int.TryParse(key, out slotPos);
		                var slotObject = kings[keys.Current];
		                var slotData = new AnniversaryManager.AnniversarySlotData();
		                 if( slotData.Decode(slotObject as Hashtable) )
			            {
			                slotData.Slot = slotPos;
                            if (!data.slots.ContainsKey(slotPos))
                            {
                             data.slots.Add(slotPos, slotData);
                            }
			            }
		            }
		            // When the player has lost every seat, the kick-out flag is set and one point
		            // is added, unless the dialog at that path is already open.
		            if (bf && !IsKing())
		            {
		                if (!UIManager.inst.IsDlgExist("Anniversary/AnniversaryMainDlg"))
		                {
		                    _kickOut = true;
		                    AddPoint(1);
		                }
		            }
            		// Adds the remaining worships on top of any kick-out point just added.
            		CheckWorkship();
		        }
		    }
			// This point is reached only when the payload was a table and the round at _index is
			// loaded; otherwise Parse raises nothing.
			_isReady = true;
			if (OnDataUpdate != null)
			{
				OnDataUpdate();
			}
		}
	}

	/// <summary>
	/// Sends the same getConf request as FetchDataFromRequest, through the loader path.
	/// </summary>
	void FetchKingsDataFromLoader()
	{
        var param = Utils.Hash("uid", PlayerData.inst.uid, "id", -1);
        RequestManager.inst.SendLoader("AnniversaryActivity:getConf", param, DecodeAnniversary2Year, true, false);
	}

	/// <summary>
	/// True only when a round is running and its subData has been decoded from a non-null table.
	/// The _isReady field does not affect it.
	/// </summary>
	public bool IsReady()
	{
        if (CurrentActivity != null)
        {
            return CurrentActivity.subData != null && !CurrentActivity.subData.IsEmpty();//有历史记录才是已领取过活动物资
        }
        return false;
	}

	/// <summary>
	/// True as soon as any round is loaded, whatever its status.
	/// </summary>
	public bool IsRunning()
	{
        if (_activityData == null || _activityData.Count == 0)
        {
            return false;
        }
        return true;
	}

	public bool ChallengeIsOpening()
	{
		return _isOpen;
	}

	//完结状态
	public bool ChallengeIsOver()
	{
		return _challengeIsOver;
	}

	/// <summary>
	/// Lets already-fetched getConf data take the successful decode path.
	/// </summary>
	public void SetUp(object data)
	{
        if (data != null)
            DecodeAnniversary2Year(true, data);
	}

    /// <summary>
    /// Unlike Parse, this works on CurrentActivity instead of _index, and it does nothing when no
    /// round is running. It merges "mine" into the existing subData and does not decode top-level
    /// keys into the round. The red point is reset only when the kings table is non-empty.
    /// </summary>
    public void UpdateKings(object org)
    {
        var activity = CurrentActivity;
        if (activity == null)
        {
            return;
        }
        if (org != null)
        {
            var hashtable = org as Hashtable;
            // A payload that is not a Hashtable makes hashtable null here.
            if (hashtable.ContainsKey("end_time") && hashtable["end_time"] != null)
            {
				var endTime = hashtable["end_time"].ToString();
                int.TryParse(endTime, out _endTime);
            }
            if (hashtable.ContainsKey("old_end_time") && hashtable["old_end_time"] != null)
            {
                long result = 0;
                var oldEndTime = hashtable["old_end_time"].ToString();
                long.TryParse(oldEndTime, out result);
                activity.oldEndTime = result;
            }
            if (hashtable.ContainsKey("conf") && hashtable["conf"] != null)
            {
                activity.Decode(hashtable["conf"] as Hashtable);
            }
            if (hashtable.ContainsKey("mine") && hashtable["mine"] != null)
            {
                activity.subData.Decode(hashtable["mine"] as Hashtable);
            }
            if (hashtable.ContainsKey("kings") && hashtable["kings"] != null)
            {
                var kings = hashtable["kings"] as Hashtable;
                if (kings != null && kings.Count > 0)
                {
                    _currentPoint = 0;
                    var bf = IsKing();
                    activity.slots.Clear();
                    var keys = kings.Keys.GetEnumerator();
                    while (keys.MoveNext())
                    {
                        var key = keys.Current.ToString();
                        int slotPos = 0;
                        int.TryParse(key, out slotPos);
                        var slotObject = kings[keys.Current];
                        var slotData = new AnniversaryManager.AnniversarySlotData();
                        if (slotData.Decode(slotObject as Hashtable))
                        {
                            slotData.Slot = slotPos;
                            if (!activity.slots.ContainsKey(slotPos))
                            {
                                activity.slots.Add(slotPos, slotData);
                            }
                        }
                    }
                    // Same kick-out rule as Parse, checked against the dialog at this path.
                    if (bf && !IsKing())
                    {
                        if (!UIManager.inst.IsDlgExist("Anniversary/2ndAnniversaryMainDlg"))
                        {
                            _kickOut = true;
                            AddPoint(1);
                        }
                    }
                    CheckWorkship();
                }
            }
            if (OnDataUpdate != null)
            {
                OnDataUpdate();
            }
        }
    }

	/// <summary>
	/// On failure nothing changes and no event fires. Existing round objects are reused by id, so
	/// references to a round stay valid, while rounds absent from the new list are dropped. A
	/// payload that is not a list still resets the open flags and raises OnDataUpdate, but keeps
	/// the old rounds.
	/// </summary>
	void DecodeAnniversary2Year(bool success, object data)
	{
		if (success)
		{
			_isOpen = false;
			_challengeIsOver = true;
		    var list = data as ArrayList;
		    var tempDic = new Dictionary<long, Anniversary2YearData>();
		    if (list != null)
		    {
		        for (var index = 0; index < list.Count; index++)
		        {
		            var element = list[index];
		            var item = element as Hashtable;
		            Anniversary2YearData tempData = null;
		            long key = 0;
		            DB.DatabaseTools.UpdateData(item, "id", ref key);
                    if (_activityData.ContainsKey(key))
                    {
                        tempData = _activityData[key];
                    }
                    else
                    {
                        tempData = new Anniversary2YearData();
                    }
		            tempData.Decode(item);
					if (tempData.IsOpen())
					{
						_isOpen = true;
						_challengeIsOver = false;
					}
                    // A repeated id keeps the first decoded object.
                    if (!tempDic.ContainsKey(tempData.id))
                    {
                        tempDic.Add(tempData.id, tempData);
                    }
		        }
		        
                _activityData = tempDic;
		    }
		    if (OnDataUpdate != null)
		    {
		        OnDataUpdate();
		    }
		}
	}

    public void FetchKingsData(long id = -1)
    {
        // If no round is running, _index becomes -1 and Parse ignores the reply unless a round
        // with that id exists.
        var param = Utils.Hash("uid", PlayerData.inst.uid, "id", id);
        // Id -1 asks for the running round, so its reply is parsed into that round.
        _index = id == -1 && CurrentActivity != null ? CurrentActivity.id : id;
        RequestManager.inst.SendRequest("AnniversaryActivity:getKingsConflictList", param, OnFetchDataCallBack,true);
    }

	/// <summary>
	/// Failure only raises OnFetchDataError; the stored data is left as it was.
	/// </summary>
	void OnFetchDataCallBack(bool success, object payload)
	{
        if (success)
        {
            Parse(payload);
        }
        else
		{
            FireError();
		}
	}

	void FireError()
	{
		if (OnFetchDataError != null)
		{
			OnFetchDataError();
		}
	}

	/// <summary>
	/// The slot is kept so the callback can look up its reward configuration; the index is kept for
	/// Parse and IsFinish.
	/// </summary>
	public void Workship(long slot, long index)
	{
        _index = index;
        _slot = slot;//记录一份，后面好过去判断

        var param = Utils.Hash("uid", PlayerData.inst.uid, "slot", slot, "id", index);
        RequestManager.inst.SendRequest("AnniversaryActivity:worshipKing", param, OnWorkshipCallBack, true);
	}

	void OnWorkshipCallBack(bool success, object payload)
	{
	    if (success)
	    {
	        // The config is looked up by the slot number as a string, and no null check follows
	        // before it is used.
	        var slotInfo = ConfigManager.inst.DB_AnniversaryChampionMain.GetData(_slot + string.Empty);
	        var tips = ScriptLocalization.Get("toast_1_year_tournament_praise_success", true);
            UIManager.inst.toast.Show(tips);
			

	        long rewardId = 0;
	        // Before the round's end time the anniversary worship reward is shown; after it, the
	        // regular worship reward. An unknown index throws here.
	        if (!IsFinish(_index))
	        {
	            rewardId = slotInfo.AnnvWorshipRewardId;
	        }
	        else
	        {
	            rewardId = slotInfo.WorshipRewardId;
	        }
	        var reward = ConfigManager.inst.DB_AnniversaryChampionRewards.GetItem(rewardId);
	        if (reward != null)
	        {
	            // The animator's queue is cleared before this reward's items are added and played.
	            RewardsCollectionAnimator.Instance.Clear();
	            var rewards = reward.Rewards.GetRewards();
	            for (var i = 0; i < rewards.Count; i++)
	            {
	                var itemID = rewards[i].internalID;
	                var itemNum = rewards[i].value;
	                var staticInfo = ConfigManager.inst.DB_Items.GetItem(itemID);
	                var data = new ItemRewardInfo.Data();
	                data.count = itemNum;
	                data.icon = staticInfo.ImagePath;
	                RewardsCollectionAnimator.Instance.items.Add(data);
	            }
	            RewardsCollectionAnimator.Instance.CollectResource(false);
	            RewardsCollectionAnimator.Instance.CollectItems(false);
	        }

	        // The point is removed before Parse. If the reply carries a non-empty kings list,
	        // Parse resets the point and CheckWorkship recomputes it, replacing this decrement.
	        RemovePoint(1);
	        Parse(payload);
	    }
	    else
		{
            FireError();
		}
	}

    /// <summary>
    /// The request body is the caller's param, sent unchanged, and index only decides where Parse
    /// applies the reply. OnChallengeFinish and then callback run after the data is parsed or the
    /// error is raised, so both see the updated round.
    /// </summary>
    public void Challenge(Hashtable param, long uid, long slot,long index, System.Action<bool, object> callback)
	{
        AnniversaryManager.AnniversarySlotData currentSlotData = GetSlotData(slot, index);//解析数据前先将slot当前数据缓存住
        _index = index;
        RequestManager.inst.SendRequest("AnniversaryActivity:challengeKing", param
        , (success, data) =>
        {
            if (success)
            {
                Parse(data);
            }
            else
        		FireError();
            
        	if (OnChallengeFinish != null)
        		OnChallengeFinish(success);
			if (callback != null)
			{
                callback(success, data);
			}
        },true);
	}	

	/// <summary>
	/// Sends the troops table and dragon value unchanged, and the reply is parsed into the round at
	/// index. OnSaveTroopsFinish fires after either outcome.
	/// </summary>
	public void SaveChallengeTroops(System.Collections.Hashtable troops, int dragon, long index)
	{
        _index = index;
        var param = Utils.Hash("uid", PlayerData.inst.uid, "troops", troops, "id", index, "dragon", dragon);
        RequestManager.inst.SendRequest("AnniversaryActivity:saveKingsConflictTroops", param, OnSaveTroopsCallBack, true);
	}

	//slotData是否结束
	public bool SlotIsFinish(int slotId)
	{
		// IsReady guarantees a running round before its slots are read. Without one, or for an
		// unknown slot, the answer is false.
		var data = CurrentActivity;
		if (IsReady() && data.slots.ContainsKey(slotId))
		{
		    var slotData = data.slots[slotId];

            if (slotData != null)
            {
                return slotData.IsFinish();
            }
		}
		return false;
	}

    /// <summary>
    /// Asks for ranks 1 to 100 of the "final_round" board for one slot. The player's own entry,
    /// when present, joins the ranked entries, and the combined list is sorted by rank. The handler
    /// always receives the slot, with an empty list when the request fails.
    /// </summary>
    public void FetchFinalRoundLeaderBroad(long index,int slot,System.Action<int, List<MerlinTrialsPayload.RankData>> handler = null)
    {
        var param = new Hashtable();
        param.Add("name", "final_round");
        param.Add("from", 1);
        param.Add("id", index);
        param.Add("to", 100);
        param.Add("slot_id", slot);
        RequestManager.inst.SendRequest("AnniversaryActivity:getLeaderboard", param
            , (success, payload) =>
            {
                var results = new List<MerlinTrialsPayload.RankData>();
                if (success)
                {
                    var json = payload as Hashtable;
                    if (json != null)
                    {
                        if (json.ContainsKey("mine") && json["mine"] != null)
                        {
                           results.Add(new MerlinTrialsPayload.RankData(json["mine"] as Hashtable));
                        }

                        if (json.ContainsKey("ranks"))
                        {
                            var ranks = json["ranks"] as ArrayList;
                            if (ranks != null)
                            {
                                for (var i = 0; i < ranks.Count; i++)
                                {
                                    var jd = ranks[i] as Hashtable;
                                    if (jd != null)
                                    {
                                        results.Add(new MerlinTrialsPayload.RankData(jd));
                                    }
                                }
                            }
                        }
                    }
                }
                results.Sort(CompareItem);
                if (handler != null)
                {
                    handler(slot, results);
                }
            }, true);
    }

    /// <summary>
    /// Orders by ascending rank. Equal ranks compare as 0, and List.Sort is not stable, so ties may
    /// come out in any order.
    /// </summary>
    int CompareItem(MerlinTrialsPayload.RankData a, MerlinTrialsPayload.RankData b)
    {
        if (a.rank < b.rank)
        {
            return -1;
        }
        if (a.rank > b.rank)
        {
            return 1;
        }

        return 0;
    }

	/// <summary>
	/// Failure raises OnFetchDataError first, then OnSaveTroopsFinish reports the outcome either
	/// way.
	/// </summary>
	void OnSaveTroopsCallBack(bool success, object payload)
	{
		if (success)
		{
			Parse(payload);
		}
		else
		{
		    FireError();
		}

		if (OnSaveTroopsFinish != null)
			OnSaveTroopsFinish(success);
	}


}
