/*
 * Mirrors the alliance's achievement rows, keyed by achievement id, with the same flow as the
 * player's achievement store. UpdateDatas feeds rows to Update, which refreshes a known row or
 * hands the payload to Add, and RemoveDatas feeds keys to Remove. The class declares no events, so
 * readers learn of changes only by querying Get or GetAchievementDatas.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's alliance's achievements ("alliance_achievement"), keyed by achievement id.
	/// </summary>
	public class AllianceAchievementDB
	{
		/// <summary>
		/// Only non-zero ids are ever stored, because Add and Update both refuse default(long).
		/// </summary>
		Dictionary<long, AllianceAchievementData> _datas = new Dictionary<long, AllianceAchievementData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceAchievementData), _datas.Count);
		}

		void Publish_OnDataChanged(long achievementId, AllianceAchievementData data)
		{
		}


		void Publish_OnDataCreate(long achievementId, AllianceAchievementData data)
		{
			Publish_OnDataChanged(achievementId, data);
		}

		void Publish_OnDataUpdate(long achievementId, AllianceAchievementData data)
		{
			Publish_OnDataChanged(achievementId, data);
		}

		void Publish_OnDataRemove(long achievementId, AllianceAchievementData data)
		{
			Publish_OnDataChanged(achievementId, data);
		}

		void Publish_OnDataRemoved(long achievementId, AllianceAchievementData data)
		{
		}

		/// <summary>
		/// Decodes into a new object and stores it only if Decode succeeds and the decoded id is
		/// non-zero and not present yet.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			AllianceAchievementData tmpData = new AllianceAchievementData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long achievementId = tmpData.achievementId;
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

			long achievementId = AllianceAchievementData.GetKey(properties);
			if (achievementId == default(long))
				return false;

			AllianceAchievementData data;
			// An unknown id counts as a creation, so the whole payload goes to Add instead of
			// being merged into an existing row.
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
			// Rows are applied one at a time. A row that is not a Hashtable or has no key is
			// skipped, and the loop goes on.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long achievementId, long updateTime)
		{
			AllianceAchievementData data;
			// A zero id, an id not stored, or an update time the row's CheckUpdateTime refuses
			// returns false and leaves the row in place.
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
				Remove(AllianceAchievementData.GetKey(list[i]), updateTime);
		}

		public AllianceAchievementData Get(long achievementId)
		{
			AllianceAchievementData data;
			_datas.TryGetValue(achievementId, out data);
			return data;
		}

		public List<AllianceAchievementData> GetAchievementDatas()
		{
			// Returns a fresh copy of the values in dictionary enumeration order, so changing the
			// list does not change the store.
			return new List<AllianceAchievementData>(_datas.Values);
		}
	}
}
