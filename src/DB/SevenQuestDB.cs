/*
 * Stores seven-day quest rows by quest id, fed by server payloads through UpdateDatas and
 * RemoveDatas, and answers whether all of a day's quests are done. Update decodes into an existing
 * row or creates one through Add, each row's timestamp check deciding whether a payload applies.
 * Create, update and remove all raise onDataChanged with the quest id, so one subscription follows
 * every stored change.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the tasks of the seven-day event ("seven_days_quest"), keyed by quest id.
	/// </summary>
	public class SevenQuestDB
	{
		Dictionary<long, SevenQuestData> _datas = new Dictionary<long, SevenQuestData>();

		/// <summary>
		/// Raised with the quest id on create, update and removal; on removal it fires while the
		/// row is still stored.
		/// </summary>
		public event Action<long> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(SevenQuestData), _datas.Count);
		}

		void Publish_OnDataChanged(long questId, SevenQuestData data)
		{
			if (onDataChanged != null)
				onDataChanged(questId);
		}


		void Publish_OnDataCreate(long questId, SevenQuestData data)
		{
			Publish_OnDataChanged(questId, data);
		}

		void Publish_OnDataUpdate(long questId, SevenQuestData data)
		{
			Publish_OnDataChanged(questId, data);
		}

		void Publish_OnDataRemove(long questId, SevenQuestData data)
		{
			Publish_OnDataChanged(questId, data);
		}

		void Publish_OnDataRemoved(long questId, SevenQuestData data)
		{
		}

		/// <summary>
		/// Decoded first to learn the quest id; id 0 or one already present drops the row
		/// unannounced.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			SevenQuestData tmpData = new SevenQuestData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long questId = tmpData.questId;
			if (questId == default(long) || _datas.ContainsKey(questId))
				return false;
			_datas.Add(questId, tmpData);
			Publish_OnDataCreate(questId, tmpData);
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

			long questId = SevenQuestData.GetKey(properties);
			// default(long) is 0, the value meaning the payload names no quest.
			if (questId == default(long))
				return false;

			SevenQuestData data;
			// An unknown quest id goes to Add, so the result then tells whether the row was
			// stored.
			if (!_datas.TryGetValue(questId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(questId, data);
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
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long questId, long updateTime)
		{
			SevenQuestData data;
			// Fails when the id is 0, unknown, or the row's timestamp check rejects updateTime;
			// the row then stays.
			if (questId == default(long) || !_datas.TryGetValue(questId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(questId, data);
			_datas.Remove(questId);
			Publish_OnDataRemoved(questId, data);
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
				Remove(SevenQuestData.GetKey(list[i]), updateTime);
		}

		public SevenQuestData Get(long questId)
		{
			SevenQuestData data;
			_datas.TryGetValue(questId, out data);
			return data;
		}

		/// <summary>
		/// Same lookup as Get: null when the quest id is absent.
		/// </summary>
		public SevenQuestData GetSevenQuestData(long questId)
		{
			return Get(questId);
		}

		/// <summary>
		/// Whether all of the day's tasks are finished.
		/// </summary>
		public bool IsFinish(int day)
		{
			// any stays false when the day has no quests, so an empty day counts as unfinished.
			// Example: day 3 with quest A done and B not returns false at B; with both done it
			// returns true; with no day-3 quests it returns false.
			bool any = false;
			foreach (SevenQuestData data in _datas.Values)
			{
				if (data.day != day)
					continue;
				any = true;
				if (!data.IsFinish)
					return false;
			}
			return any;
		}
	}
}
