/*
 * Mirrors the server's achievement rows in a dictionary and tells listeners, by key, when a row
 * appears, changes or goes away. Payloads enter through UpdateDatas, which hands each Hashtable
 * row to Update. Update refreshes a known row in place or passes the payload to Add, and
 * RemoveDatas feeds each key to Remove. Every Publish_ helper ends in onDataChanged, so a listener
 * on that event alone sees creates, updates and removals alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's achievements ("user_achievement"), keyed by achievement id.
	/// </summary>
	public class AchievementDB
	{
		/// <summary>
		/// Holds only rows with a non-zero id, because Add and Update both reject default(long), so
		/// Get(0) always returns null.
		/// </summary>
		Dictionary<long, AchievementData> _datas = new Dictionary<long, AchievementData>();

		public event Action<long> onDataChanged;
		public event Action<long> onDataCreated;
		public event Action<long> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AchievementData), _datas.Count);
		}

		void Publish_OnDataChanged(long achievementId, AchievementData data)
		{
			if (onDataChanged != null)
				onDataChanged(achievementId);
		}


		void Publish_OnDataCreate(long achievementId, AchievementData data)
		{
			if (onDataCreated != null)
				onDataCreated(achievementId);
			Publish_OnDataChanged(achievementId, data);
		}

		void Publish_OnDataUpdate(long achievementId, AchievementData data)
		{
			Publish_OnDataChanged(achievementId, data);
		}

		/// <summary>
		/// Remove calls this while the row is still in the dictionary, so handlers can still read
		/// it through Get.
		/// </summary>
		void Publish_OnDataRemove(long achievementId, AchievementData data)
		{
			if (onDataRemove != null)
				onDataRemove(achievementId);
			Publish_OnDataChanged(achievementId, data);
		}

		void Publish_OnDataRemoved(long achievementId, AchievementData data)
		{
		}

		/// <summary>
		/// The row is decoded into a fresh object and stored only if Decode succeeds and its id is
		/// non-zero and new, so a failed decode leaves the dictionary unchanged.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			AchievementData tmpData = new AchievementData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long achievementId = tmpData.AchievementId;
			if (achievementId == default(long) || _datas.ContainsKey(achievementId))
				return false;
			_datas.Add(achievementId, tmpData);
			Publish_OnDataCreate(achievementId, tmpData);
			return true;
		}

		/// <summary>
		/// Refreshes the row the payload names, or adds it when it is new.
		/// </summary>
		public bool Update(object orgData, long updateTime)
		{
			Hashtable properties = orgData as Hashtable;
			if (properties == null)
				return false;

			long achievementId = AchievementData.GetKey(properties);
			if (achievementId == default(long))
				return false;

			AchievementData data;
			if (!_datas.TryGetValue(achievementId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(achievementId, data);
			return true;
		}

		public void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
			{
				// A single row may come without its list.
				if (orgDatas is Hashtable)
					Update(orgDatas, updateTime);
				return;
			}
			// Each element goes through Update on its own, so a bad row is skipped without
			// stopping the rest. With rows for ids 5 (stored) and 7 (new), 5 is refreshed and 7 is
			// added.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long achievementId, long updateTime)
		{
			AchievementData data;
			// Because of short-circuit order, CheckUpdateTime runs only on a row that exists. A
			// zero id, an unknown id or a refused time returns false and raises no event.
			if (achievementId == default(long) || !_datas.TryGetValue(achievementId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(achievementId, data);
			_datas.Remove(achievementId);
			Publish_OnDataRemoved(achievementId, data);
			return true;
		}

		/// <summary>
		/// The "del" list holds keys, or rows holding their key.
		/// </summary>
		public void RemoveDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0, count = list.Count; i < count; ++i)
				Remove(AchievementData.GetKey(list[i]), updateTime);
		}

		public AchievementData Get(long achievementId)
		{
			AchievementData data;
			_datas.TryGetValue(achievementId, out data);
			return data;
		}

		public List<AchievementData> GetTotalDatas()
		{
			// Copies the values into a new list, so callers may change the list without touching
			// the store.
			return new List<AchievementData>(_datas.Values);
		}

		/// <summary>
		/// Achievements completed or claimed.
		/// </summary>
		public int GetCompleteCount()
		{
			int count = 0;
			foreach (AchievementData data in _datas.Values)
			{
				// Every state except STATE_PROGRESS counts, so with three rows of which one is in
				// progress the result is 2.
				if (data.State != AchievementData.STATE_PROGRESS)
					++count;
			}
			return count;
		}
	}
}
