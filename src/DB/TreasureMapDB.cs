/*
 * Mirrors the player's treasure maps in memory, keyed by map id. Payloads arrive as lists through
 * UpdateDatas and RemoveDatas and are applied one entry at a time. Update either decodes into the
 * stored TreasureMapData or lets Add create one. The publish hooks run in the same order as in the
 * other stores but end in empty methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's treasure maps ("treasure_map"), keyed by map id.
	/// </summary>
	public class TreasureMapDB
	{
		Dictionary<long, TreasureMapData> _datas = new Dictionary<long, TreasureMapData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(TreasureMapData), _datas.Count);
		}

		void Publish_OnDataChanged(long mapId, TreasureMapData data)
		{
		}


		void Publish_OnDataCreate(long mapId, TreasureMapData data)
		{
			Publish_OnDataChanged(mapId, data);
		}

		void Publish_OnDataUpdate(long mapId, TreasureMapData data)
		{
			Publish_OnDataChanged(mapId, data);
		}

		void Publish_OnDataRemove(long mapId, TreasureMapData data)
		{
			Publish_OnDataChanged(mapId, data);
		}

		void Publish_OnDataRemoved(long mapId, TreasureMapData data)
		{
		}

		/// <summary>
		/// Builds and decodes a new row first, then checks the decoded id. A failed decode, an id
		/// of 0, or an id already present stores nothing.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			TreasureMapData tmpData = new TreasureMapData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long mapId = tmpData.MapId;
			if (mapId == default(long) || _datas.ContainsKey(mapId))
				return false;
			_datas.Add(mapId, tmpData);
			Publish_OnDataCreate(mapId, tmpData);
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

			long mapId = TreasureMapData.GetKey(properties);
			if (mapId == default(long))
				return false;

			TreasureMapData data;
			if (!_datas.TryGetValue(mapId, out data))
				return Add(properties, updateTime);
			// A stored row that reports no change is left as it is and counts as a failed update.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(mapId, data);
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
			// The count is read once. Each entry is applied independently and its result is
			// dropped.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long mapId, long updateTime)
		{
			TreasureMapData data;
			if (mapId == default(long) || !_datas.TryGetValue(mapId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Runs before the entry is removed, so the row can still be reached through Get at
			// that point.
			Publish_OnDataRemove(mapId, data);
			_datas.Remove(mapId);
			Publish_OnDataRemoved(mapId, data);
			return true;
		}

		/// <summary>
		/// The "del" list holds keys, or rows holding their key.
		/// </summary>
		public void RemoveDatas(object orgDatas, long updateTime)
		{
			// Anything but an ArrayList is ignored here, whereas UpdateDatas also takes a single
			// Hashtable.
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0, count = list.Count; i < count; ++i)
				Remove(TreasureMapData.GetKey(list[i]), updateTime);
		}

		public TreasureMapData Get(long mapId)
		{
			TreasureMapData data;
			_datas.TryGetValue(mapId, out data);
			return data;
		}
	}
}
