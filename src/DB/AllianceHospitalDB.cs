/*
 * Caches alliance hospital rows from server pushes and notifies subscribers through three events.
 * UpdateDatas and RemoveDatas split incoming lists into single Update or Remove calls, and Update
 * refreshes a known row or passes a new one to Add. A new row raises only onDataChanged. An update
 * raises onDataUpdate, then onDataChanged. A removal raises onDataRemove, then onDataChanged,
 * while the row is still stored. The lookups scan all rows and return the first match in
 * enumeration order, or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance hospitals the server reports ("alliance_hospital"), keyed by building id.
	/// </summary>
	public class AllianceHospitalDB
	{
		Dictionary<long, AllianceHospitalData> _datas = new Dictionary<long, AllianceHospitalData>();

		/// <summary>
		/// Handlers receive the row itself, not its key; BuildingID tells rows apart.
		/// </summary>
		public event Action<AllianceHospitalData> onDataChanged;
		public event Action<AllianceHospitalData> onDataUpdate;
		public event Action<AllianceHospitalData> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceHospitalData), _datas.Count);
		}

		void Publish_OnDataChanged(long buildingId, AllianceHospitalData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long buildingId, AllianceHospitalData data)
		{
			Publish_OnDataChanged(buildingId, data);
		}

		void Publish_OnDataUpdate(long buildingId, AllianceHospitalData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(buildingId, data);
		}

		void Publish_OnDataRemove(long buildingId, AllianceHospitalData data)
		{
			if (onDataRemove != null)
				onDataRemove(data);
			Publish_OnDataChanged(buildingId, data);
		}

		void Publish_OnDataRemoved(long buildingId, AllianceHospitalData data)
		{
		}

		/// <summary>
		/// Decodes into a fresh object and re-reads BuildingID from it. A zero id, or one already
		/// stored, rejects the row without raising any event.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			AllianceHospitalData tmpData = new AllianceHospitalData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long buildingId = tmpData.BuildingID;
			if (buildingId == default(long) || _datas.ContainsKey(buildingId))
				return false;
			_datas.Add(buildingId, tmpData);
			Publish_OnDataCreate(buildingId, tmpData);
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

			long buildingId = AllianceHospitalData.GetKey(properties);
			if (buildingId == default(long))
				return false;

			AllianceHospitalData data;
			if (!_datas.TryGetValue(buildingId, out data))
				return Add(properties, updateTime);
			// A row whose Decode returns false raises no events.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(buildingId, data);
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

		public bool Remove(long buildingId, long updateTime)
		{
			AllianceHospitalData data;
			if (buildingId == default(long) || !_datas.TryGetValue(buildingId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Removal events fire before _datas.Remove, so handlers can still find the row through
			// Get.
			Publish_OnDataRemove(buildingId, data);
			_datas.Remove(buildingId);
			Publish_OnDataRemoved(buildingId, data);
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
				Remove(AllianceHospitalData.GetKey(list[i]), updateTime);
		}

		public AllianceHospitalData Get(long buildingId)
		{
			AllianceHospitalData data;
			_datas.TryGetValue(buildingId, out data);
			return data;
		}

		public AllianceHospitalData GetDataByCoordinate(Coordinate location)
		{
			// Matches with Coordinate.Equals, while Get(x, y) below compares the X and Y fields
			// directly.
			foreach (AllianceHospitalData data in _datas.Values)
			{
				if (data.Location.Equals(location))
					return data;
			}
			return null;
		}

		public AllianceHospitalData GetMyHospitalData()
		{
			foreach (AllianceHospitalData data in _datas.Values)
			{
				// The nonzero test stops a player whose allianceId is 0 from matching a hospital
				// whose AllianceID is also 0.
				if (data.AllianceID != 0 && data.AllianceID == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}

		public AllianceHospitalData GetMyHospitalDataByBuildingConfigId(long configId)
		{
			foreach (AllianceHospitalData data in _datas.Values)
			{
				// Works like GetMyHospitalData, but the row's ConfigId must also equal configId.
				if (data.ConfigId == configId && data.AllianceID != 0 && data.AllianceID == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}
	

		/// <summary>
		/// The building standing at map tile (x, y), or null.
		/// </summary>
		public AllianceHospitalData Get(long x, long y)
		{
			foreach (AllianceHospitalData data in _datas.Values)
			{
				if (data.Location.X == x && data.Location.Y == y)
					return data;
			}
			return null;
		}
	}
}
