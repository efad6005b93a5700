/*
 * Keeps the alliance warehouses the server sends, one AllianceWareHouseData per nonzero warehouse
 * id. Update adds a row when its id is new and otherwise re-decodes the stored object in place.
 * onDataUpdate fires only for changed rows that were already stored, and onDataRemove fires before
 * the row leaves the dictionary. Lookups by coordinate, by alliance or by tile scan every stored
 * row.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance warehouses the server reports ("alliance_warehouse"), keyed by warehouse id.
	/// </summary>
	public class AllianceWarehouseDB
	{
		/// <summary>
		/// The key is the decoded WarehouseId; 0 is never stored.
		/// </summary>
		Dictionary<long, AllianceWareHouseData> _datas = new Dictionary<long, AllianceWareHouseData>();

		/// <summary>
		/// New rows added through Add do not raise this; only changed re-decodes of stored rows do.
		/// </summary>
		public event Action<AllianceWareHouseData> onDataUpdate;
		public event Action<AllianceWareHouseData> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceWareHouseData), _datas.Count);
		}

		void Publish_OnDataChanged(long warehouseId, AllianceWareHouseData data)
		{
		}


		void Publish_OnDataCreate(long warehouseId, AllianceWareHouseData data)
		{
			Publish_OnDataChanged(warehouseId, data);
		}

		void Publish_OnDataUpdate(long warehouseId, AllianceWareHouseData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(warehouseId, data);
		}

		void Publish_OnDataRemove(long warehouseId, AllianceWareHouseData data)
		{
			if (onDataRemove != null)
				onDataRemove(data);
			Publish_OnDataChanged(warehouseId, data);
		}

		void Publish_OnDataRemoved(long warehouseId, AllianceWareHouseData data)
		{
		}

		/// <summary>
		/// Decoding comes first, so a payload that fails Decode or has key 0 or a duplicate key
		/// leaves the dictionary as it was.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			AllianceWareHouseData tmpData = new AllianceWareHouseData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long warehouseId = tmpData.WarehouseId;
			if (warehouseId == default(long) || _datas.ContainsKey(warehouseId))
				return false;
			_datas.Add(warehouseId, tmpData);
			Publish_OnDataCreate(warehouseId, tmpData);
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

			// A payload missing "warehouse_id"-style key data yields 0 and is refused here.
			long warehouseId = AllianceWareHouseData.GetKey(properties);
			if (warehouseId == default(long))
				return false;

			AllianceWareHouseData data;
			if (!_datas.TryGetValue(warehouseId, out data))
				return Add(properties, updateTime);
			// Decode returns false on a rejected update time and also when nothing changed; either
			// way no event fires.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(warehouseId, data);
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
			// Per-row results are ignored, so one bad row does not stop the others.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long warehouseId, long updateTime)
		{
			AllianceWareHouseData data;
			// The row's CheckUpdateTime must accept updateTime, or the removal is skipped and
			// false is returned.
			if (warehouseId == default(long) || !_datas.TryGetValue(warehouseId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Listeners see the row while Get can still return it; it is removed only afterwards.
			Publish_OnDataRemove(warehouseId, data);
			_datas.Remove(warehouseId);
			Publish_OnDataRemoved(warehouseId, data);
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
				Remove(AllianceWareHouseData.GetKey(list[i]), updateTime);
		}

		public AllianceWareHouseData Get(long warehouseId)
		{
			AllianceWareHouseData data;
			_datas.TryGetValue(warehouseId, out data);
			return data;
		}

		public AllianceWareHouseData GetWarehouseDataByCoordinate(Coordinate location)
		{
			foreach (AllianceWareHouseData data in _datas.Values)
			{
				// First match in dictionary order, or null.
				if (data.Location.Equals(location))
					return data;
			}
			return null;
		}

		public AllianceWareHouseData GetMyWarehouseData()
		{
			foreach (AllianceWareHouseData data in _datas.Values)
			{
				// Rows with AllianceId 0 never match, even for a player whose allianceId is also
				// 0.
				if (data.AllianceId != 0 && data.AllianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}

		public AllianceWareHouseData GetMyWarehouseDataByBuildingConfigId(long configId)
		{
			foreach (AllianceWareHouseData data in _datas.Values)
			{
				// Narrows GetMyWarehouseData to the given config id.
				if (data.ConfigId == configId && data.AllianceId != 0 && data.AllianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}
	

		/// <summary>
		/// The building standing at map tile (x, y), or null.
		/// </summary>
		public AllianceWareHouseData Get(long x, long y)
		{
			foreach (AllianceWareHouseData data in _datas.Values)
			{
				// Compares only X and Y of the location.
				if (data.Location.X == x && data.Location.Y == y)
					return data;
			}
			return null;
		}
	}
}
