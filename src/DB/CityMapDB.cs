/*
 * Holds the visible cities' buildings in one dictionary keyed by CityMapKey (owner, city,
 * building) and raises events as rows appear, change or go. Server rows enter through UpdateDatas,
 * which passes each one to Update. Update reads the key from the raw row, then either decodes into
 * the stored entry or hands the row to Add. RemoveDatas and Remove drop a row only when
 * CheckUpdateTime accepts the update time. Creates, updates and removals all reach onDataChanged,
 * and updates and removals fire their own event first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the buildings of the cities the player sees ("city_map"), keyed by owner, city and
	/// building.
	/// </summary>
	public class CityMapDB
	{
		/// <summary>
		/// Keyed by the whole struct, so the same building id under another owner or city is a
		/// separate row.
		/// </summary>
		Dictionary<CityMapKey, CityMapData> _datas = new Dictionary<CityMapKey, CityMapData>();

		/// <summary>
		/// There is no separate create event, so new rows are announced only here.
		/// </summary>
		public event Action<CityMapData> onDataChanged;
		public event Action<CityMapData> onDataUpdated;
		public event Action<CityMapData> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(CityMapData), _datas.Count);
		}

		void Publish_OnDataChanged(CityMapKey key, CityMapData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(CityMapKey key, CityMapData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(CityMapKey key, CityMapData data)
		{
			if (onDataUpdated != null)
				onDataUpdated(data);
			Publish_OnDataChanged(key, data);
		}

		/// <summary>
		/// Runs while the row is still in the dictionary, so handlers can still find it with Get.
		/// </summary>
		void Publish_OnDataRemove(CityMapKey key, CityMapData data)
		{
			if (onDataRemove != null)
				onDataRemove(data);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(CityMapKey key, CityMapData data)
		{
		}

		/// <summary>
		/// Decodes before checking the key. A row whose building id is 0 or already stored is
		/// dropped without any event.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			CityMapData tmpData = new CityMapData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			CityMapKey key = tmpData.key;
			if (key.buildingId == 0 || _datas.ContainsKey(key))
				return false;
			_datas.Add(key, tmpData);
			Publish_OnDataCreate(key, tmpData);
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

			// The key is read before any object is built, so the lookup needs no decoding.
			// Building id 0 means the row has no usable key.
			CityMapKey key = CityMapData.GetKey(properties);
			if (key.buildingId == 0)
				return false;

			CityMapData data;
			if (!_datas.TryGetValue(key, out data))
				return Add(properties, updateTime);
			// No update event when CheckAndResetUpdateTime refuses the time or no field reported a
			// change.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(key, data);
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

		public bool Remove(CityMapKey key, long updateTime)
		{
			CityMapData data;
			// Removal goes through the same update-time check as decoding, so the row stays when
			// CheckUpdateTime refuses the time.
			if (key.buildingId == 0 || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(key, data);
			_datas.Remove(key);
			Publish_OnDataRemoved(key, data);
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
				Remove(CityMapData.GetKey(list[i]), updateTime);
		}

		public CityMapData Get(CityMapKey key)
		{
			CityMapData data;
			// Returns null when the key is absent.
			_datas.TryGetValue(key, out data);
			return data;
		}

		const string HOSPITAL = "hospital";

		public List<CityMapData> GetByUid_CityId(long uid, long cityId)
		{
			List<CityMapData> result = new List<CityMapData>();
			// Scans every stored building, so the cost grows with the rows held.
			foreach (CityMapData data in _datas.Values)
			{
				if (data.uid == uid && data.cityId == cityId)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// The hospitals of the local player's city.
		/// </summary>
		public List<CityMapData> GetCityHospitalDatas()
		{
			List<CityMapData> result = new List<CityMapData>();
			foreach (CityMapData data in GetByUid_CityId(PlayerData.inst.uid, PlayerData.inst.cityId))
			{
				// Matches on the type string alone; level and status are not checked.
				if (data.type == HOSPITAL)
					result.Add(data);
			}
			return result;
		}
	}
}
