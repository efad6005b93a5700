using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance rallies the server reports ("rally"), keyed by rally id. Rallies aimed at the
	/// local player's side also raise onRallyTargetDataRemove when they end.
	/// </summary>
	public class RallyDB
	{
		Dictionary<long, RallyData> _datas = new Dictionary<long, RallyData>();
		public event Action<long> onRallyTargetDataRemove;

		public event Action<long> onRallyDataChanged;
		public event Action<long> onRallyDataCreated;
		public event Action<long> onRallyDataRemove;
		public event Action onRallyDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(RallyData), _datas.Count);
		}

		void Publish_OnDataChanged(long rallyId, RallyData data)
		{
			if (onRallyDataChanged != null)
				onRallyDataChanged(rallyId);
		}


		void Publish_OnDataCreate(long rallyId, RallyData data)
		{
			if (onRallyDataCreated != null)
				onRallyDataCreated(rallyId);
			Publish_OnDataChanged(rallyId, data);
		}

		void Publish_OnDataUpdate(long rallyId, RallyData data)
		{
			Publish_OnDataChanged(rallyId, data);
		}

		void Publish_OnDataRemove(long rallyId, RallyData data)
		{
			if (onRallyDataRemove != null)
				onRallyDataRemove(rallyId);
			Publish_OnDataChanged(rallyId, data);
		}

		void Publish_OnDataRemoved(long rallyId, RallyData data)
		{
			if (onRallyDataRemoved != null)
				onRallyDataRemoved();
		}

		bool Add(Hashtable properties, long updateTime)
		{
			RallyData tmpData = new RallyData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long rallyId = tmpData.rallyId;
			if (rallyId == default(long) || _datas.ContainsKey(rallyId))
				return false;
			_datas.Add(rallyId, tmpData);
			Publish_OnDataCreate(rallyId, tmpData);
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

			long rallyId = RallyData.GetKey(properties);
			if (rallyId == default(long))
				return false;

			RallyData data;
			if (!_datas.TryGetValue(rallyId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(rallyId, data);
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

		public bool Remove(long rallyId, long updateTime)
		{
			RallyData data;
			if (rallyId == default(long) || !_datas.TryGetValue(rallyId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(rallyId, data);
			_datas.Remove(rallyId);
			if (data.IsDefense() && onRallyTargetDataRemove != null)
				onRallyTargetDataRemove(rallyId);
			Publish_OnDataRemoved(rallyId, data);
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
				Remove(RallyData.GetKey(list[i]), updateTime);
		}

		public RallyData Get(long rallyId)
		{
			RallyData data;
			_datas.TryGetValue(rallyId, out data);
			return data;
		}

		/// <summary>
		/// Starts empty; DBManager calls this once after creating the table.
		/// </summary>
		public void Init()
		{
			_datas.Clear();
		}

		public List<RallyData> GetAllRallyes(bool isAcRally)
		{
			List<RallyData> result = new List<RallyData>();
			foreach (RallyData data in _datas.Values)
			{
				if (data.IsAcRally == isAcRally)
					result.Add(data);
			}
			return result;
		}
	}
}
