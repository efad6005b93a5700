/*
 * Caches alliance territory rows by border id. Server rows are decoded into the cached
 * ZoneBorderData or added, and removals happen once CheckUpdateTime accepts the update time. New
 * rows raise onCreated and re-decoded rows raise onUpdated; removal raises neither.
 * GetZoneBordersByAllianceID scans all cached borders for one alliance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance territories the server reports ("zone_border"), keyed by border id.
	/// </summary>
	public class ZoneBorderDB
	{
		Dictionary<long, ZoneBorderData> _datas = new Dictionary<long, ZoneBorderData>();

		/// <summary>
		/// Raised from Add after the row is cached, so handlers can already Get it.
		/// </summary>
		public event Action<ZoneBorderData> onCreated;
		/// <summary>
		/// Raised only when Decode of an existing row succeeds.
		/// </summary>
		public event Action<ZoneBorderData> onUpdated;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(ZoneBorderData), _datas.Count);
		}

		void Publish_OnDataChanged(long borderId, ZoneBorderData data)
		{
		}


		void Publish_OnDataCreate(long borderId, ZoneBorderData data)
		{
			if (onCreated != null)
				onCreated(data);
			Publish_OnDataChanged(borderId, data);
		}

		void Publish_OnDataUpdate(long borderId, ZoneBorderData data)
		{
			if (onUpdated != null)
				onUpdated(data);
			Publish_OnDataChanged(borderId, data);
		}

		void Publish_OnDataRemove(long borderId, ZoneBorderData data)
		{
			Publish_OnDataChanged(borderId, data);
		}

		void Publish_OnDataRemoved(long borderId, ZoneBorderData data)
		{
		}

		/// <summary>
		/// A zero BorderId or an id already cached discards the decoded row and returns false.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			ZoneBorderData tmpData = new ZoneBorderData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long borderId = tmpData.BorderId;
			if (borderId == default(long) || _datas.ContainsKey(borderId))
				return false;
			_datas.Add(borderId, tmpData);
			Publish_OnDataCreate(borderId, tmpData);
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

			// The key is taken from the payload, so a known border is updated in place.
			long borderId = ZoneBorderData.GetKey(properties);
			if (borderId == default(long))
				return false;

			ZoneBorderData data;
			if (!_datas.TryGetValue(borderId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(borderId, data);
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

		public bool Remove(long borderId, long updateTime)
		{
			ZoneBorderData data;
			// Requires a non-zero cached id and CheckUpdateTime accepting updateTime.
			if (borderId == default(long) || !_datas.TryGetValue(borderId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Subscribers see the row cached at Publish_OnDataRemove and removed at
			// Publish_OnDataRemoved.
			Publish_OnDataRemove(borderId, data);
			_datas.Remove(borderId);
			Publish_OnDataRemoved(borderId, data);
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
				Remove(ZoneBorderData.GetKey(list[i]), updateTime);
		}

		public ZoneBorderData Get(long borderId)
		{
			ZoneBorderData data;
			_datas.TryGetValue(borderId, out data);
			return data;
		}

		public List<ZoneBorderData> GetZoneBordersByAllianceID(long allianceId)
		{
			List<ZoneBorderData> result = new List<ZoneBorderData>();
			// Walks every cached border, so the cost grows with the cache. An allianceId of 0
			// always yields an empty list, even if rows carry AllianceID 0.
			foreach (ZoneBorderData data in _datas.Values)
			{
				if (allianceId != 0 && data.AllianceID == allianceId)
					result.Add(data);
			}
			return result;
		}
	}
}
