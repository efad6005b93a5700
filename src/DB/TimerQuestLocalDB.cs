using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance quest board's timed quests ("timer_quest"), keyed by quest id; the client
	/// adds stand-in quests of its own while the board loads.
	/// </summary>
	public class TimerQuestLocalDB
	{
		Dictionary<long, TimerQuestData> _datas = new Dictionary<long, TimerQuestData>();

		public event Action<long> onDataCreated;
		public event Action<long> onDataUpdated;
		public event Action onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(TimerQuestData), _datas.Count);
		}

		void Publish_OnDataChanged(long questId, TimerQuestData data)
		{
		}


		void Publish_OnDataCreate(long questId, TimerQuestData data)
		{
			if (onDataCreated != null)
				onDataCreated(questId);
			Publish_OnDataChanged(questId, data);
		}

		void Publish_OnDataUpdate(long questId, TimerQuestData data)
		{
			if (onDataUpdated != null)
				onDataUpdated(questId);
			Publish_OnDataChanged(questId, data);
		}

		void Publish_OnDataRemove(long questId, TimerQuestData data)
		{
			Publish_OnDataChanged(questId, data);
		}

		void Publish_OnDataRemoved(long questId, TimerQuestData data)
		{
			if (onDataRemoved != null)
				onDataRemoved();
		}

		bool Add(Hashtable properties, long updateTime)
		{
			TimerQuestData tmpData = new TimerQuestData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long questId = tmpData.internalId;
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

			long questId = TimerQuestData.GetKey(properties);
			if (questId == default(long))
				return false;

			TimerQuestData data;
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
			TimerQuestData data;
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
				Remove(TimerQuestData.GetKey(list[i]), updateTime);
		}

		public TimerQuestData Get(long questId)
		{
			TimerQuestData data;
			_datas.TryGetValue(questId, out data);
			return data;
		}

		/// <summary>
		/// Adds a client-side quest (with a client id) in the given status.
		/// </summary>
		public void CreateFakeData(long questId, TimerQuestData.QuestStatus status)
		{
			if (_datas.ContainsKey(questId))
				return;
			TimerQuestData data = new TimerQuestData();
			data.internalId = questId;
			data.status = status;
			_datas.Add(questId, data);
			Publish_OnDataCreate(questId, data);
		}

		public List<long> GetTotalQuests()
		{
			return new List<long>(_datas.Keys);
		}

		/// <summary>
		/// Quests completed and waiting to be collected.
		/// </summary>
		public int GetCompleteCount()
		{
			int count = 0;
			foreach (TimerQuestData data in _datas.Values)
			{
				if (data.status == TimerQuestData.QuestStatus.STATUS_COMPLETED)
					++count;
			}
			return count;
		}
	}
}
