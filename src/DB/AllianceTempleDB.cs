/*
 * Mirrors alliance temples in a dictionary keyed by temple id. UpdateDatas and RemoveDatas route
 * server rows to Update and Remove, and Update chooses between refreshing a stored temple and Add.
 * onDataChanged fires on create, update and remove, and on refresh onDataUpdate comes before it.
 * onDataRemoved comes only after the temple has left the dictionary. Lookups scan the values by
 * coordinate, tile, config id or alliance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance temples the server reports ("alliance_temple"), keyed by temple id.
	/// </summary>
	public class AllianceTempleDB
	{
		Dictionary<long, AllianceTempleData> _datas = new Dictionary<long, AllianceTempleData>();

		public event Action<AllianceTempleData> onDataChanged;
		public event Action<AllianceTempleData> onDataUpdate;
		public event Action<AllianceTempleData> onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceTempleData), _datas.Count);
		}

		void Publish_OnDataChanged(long templeId, AllianceTempleData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long templeId, AllianceTempleData data)
		{
			Publish_OnDataChanged(templeId, data);
		}

		void Publish_OnDataUpdate(long templeId, AllianceTempleData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(templeId, data);
		}

		void Publish_OnDataRemove(long templeId, AllianceTempleData data)
		{
			Publish_OnDataChanged(templeId, data);
		}

		void Publish_OnDataRemoved(long templeId, AllianceTempleData data)
		{
			if (onDataRemoved != null)
				onDataRemoved(data);
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceTempleData tmpData = new AllianceTempleData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long templeId = tmpData.templeId;
			// Dropped when the decoded id is 0 or already stored, so an existing temple is never
			// replaced.
			if (templeId == default(long) || _datas.ContainsKey(templeId))
				return false;
			_datas.Add(templeId, tmpData);
			Publish_OnDataCreate(templeId, tmpData);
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

			// Reads the id before decoding, so a known temple is refreshed in place.
			long templeId = AllianceTempleData.GetKey(properties);
			if (templeId == default(long))
				return false;

			AllianceTempleData data;
			if (!_datas.TryGetValue(templeId, out data))
				return Add(properties, updateTime);
			// A refused or unchanged row raises no event.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(templeId, data);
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

		public bool Remove(long templeId, long updateTime)
		{
			AllianceTempleData data;
			if (templeId == default(long) || !_datas.TryGetValue(templeId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// onDataChanged fires while the temple is still stored. onDataRemoved fires after it
			// is gone, so Get returns null inside those handlers.
			Publish_OnDataRemove(templeId, data);
			_datas.Remove(templeId);
			Publish_OnDataRemoved(templeId, data);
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
				Remove(AllianceTempleData.GetKey(list[i]), updateTime);
		}

		public AllianceTempleData Get(long templeId)
		{
			AllianceTempleData data;
			_datas.TryGetValue(templeId, out data);
			return data;
		}

		public AllianceTempleData GetDataByCoordinate(Coordinate location)
		{
			foreach (AllianceTempleData data in _datas.Values)
			{
				if (data.Location.Equals(location))
					return data;
			}
			return null;
		}

		public AllianceTempleData GetAllianceTempleData(long configId, long allianceId)
		{
			foreach (AllianceTempleData data in _datas.Values)
			{
				// Accepts any alliance id, including 0. The first match the enumeration reaches is
				// returned.
				if (data.ConfigId == configId && data.allianceId == allianceId)
					return data;
			}
			return null;
		}

		public AllianceTempleData GetAllianceTempleDataByBuildingConfigId(long configId)
		{
			foreach (AllianceTempleData data in _datas.Values)
			{
				// Adds a config id filter to the player's alliance lookup. An alliance id of 0
				// never matches.
				if (data.ConfigId == configId && data.allianceId != 0 && data.allianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}

		public AllianceTempleData GetMyAllianceTempleData()
		{
			foreach (AllianceTempleData data in _datas.Values)
			{
				// A player whose alliance id is 0 gets null, not a temple that has no alliance.
				if (data.allianceId != 0 && data.allianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}

		public AllianceTempleData GetByAllianceID(long allianceId)
		{
			foreach (AllianceTempleData data in _datas.Values)
			{
				// Does not exclude 0, so passing 0 returns a temple whose alliance id is 0, if one
				// is stored.
				if (data.allianceId == allianceId)
					return data;
			}
			return null;
		}
	

		/// <summary>
		/// The building standing at map tile (x, y), or null.
		/// </summary>
		public AllianceTempleData Get(long x, long y)
		{
			foreach (AllianceTempleData data in _datas.Values)
			{
				// Scans every temple and compares both coordinates.
				if (data.Location.X == x && data.Location.Y == y)
					return data;
			}
			return null;
		}
	}
}
