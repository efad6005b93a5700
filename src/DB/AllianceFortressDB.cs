/*
 * Mirrors the alliance fortresses the server reports and answers lookups over them by id, map
 * location, building config and alliance. Payloads reach Update and Remove through UpdateDatas and
 * RemoveDatas, and Update refreshes a stored row or passes new ones to Add. Listeners get the row
 * object through three events whose timing differs by path. Every lookup except Get by id scans
 * all rows and returns the first match in dictionary order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance fortresses (and watch towers) the server reports ("alliance_fortress"), keyed
	/// by fortress id.
	/// </summary>
	public class AllianceFortressDB
	{
		Dictionary<long, AllianceFortressData> _datas = new Dictionary<long, AllianceFortressData>();

		/// <summary>
		/// onDataChanged fires on every create, update and remove. onDataUpdate fires only when an
		/// existing row is refreshed, just before onDataChanged. onDataRemoved fires only after the
		/// row has left the dictionary, so Get no longer finds it there.
		/// </summary>
		public event Action<AllianceFortressData> onDataChanged;
		public event Action<AllianceFortressData> onDataUpdate;
		public event Action<AllianceFortressData> onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceFortressData), _datas.Count);
		}

		void Publish_OnDataChanged(long fortressId, AllianceFortressData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long fortressId, AllianceFortressData data)
		{
			Publish_OnDataChanged(fortressId, data);
		}

		void Publish_OnDataUpdate(long fortressId, AllianceFortressData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(fortressId, data);
		}

		void Publish_OnDataRemove(long fortressId, AllianceFortressData data)
		{
			Publish_OnDataChanged(fortressId, data);
		}

		void Publish_OnDataRemoved(long fortressId, AllianceFortressData data)
		{
			if (onDataRemoved != null)
				onDataRemoved(data);
		}

		/// <summary>
		/// Stores the decoded row only when Decode succeeds and its id is non-zero and new. A
		/// creation raises onDataChanged alone.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			AllianceFortressData tmpData = new AllianceFortressData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long fortressId = tmpData.fortressId;
			if (fortressId == default(long) || _datas.ContainsKey(fortressId))
				return false;
			_datas.Add(fortressId, tmpData);
			Publish_OnDataCreate(fortressId, tmpData);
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

			long fortressId = AllianceFortressData.GetKey(properties);
			if (fortressId == default(long))
				return false;

			AllianceFortressData data;
			if (!_datas.TryGetValue(fortressId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(fortressId, data);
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

		public bool Remove(long fortressId, long updateTime)
		{
			AllianceFortressData data;
			// A zero id, an unknown id or a time that CheckUpdateTime refuses returns false and
			// raises nothing.
			if (fortressId == default(long) || !_datas.TryGetValue(fortressId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// The removal is announced in two steps around the dictionary removal: onDataChanged
			// while Get still finds the row, and onDataRemoved after it is gone.
			Publish_OnDataRemove(fortressId, data);
			_datas.Remove(fortressId);
			Publish_OnDataRemoved(fortressId, data);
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
				Remove(AllianceFortressData.GetKey(list[i]), updateTime);
		}

		public AllianceFortressData Get(long fortressId)
		{
			AllianceFortressData data;
			_datas.TryGetValue(fortressId, out data);
			return data;
		}

		public AllianceFortressData GetDataByCoordinate(Coordinate location)
		{
			foreach (AllianceFortressData data in _datas.Values)
			{
				// Compares with Location.Equals, whereas Get(x, y) compares only X and Y.
				if (data.Location.Equals(location))
					return data;
			}
			return null;
		}

		public AllianceFortressData GetFortressDataByBuildingConfigId(long configId, long allianceId)
		{
			foreach (AllianceFortressData data in _datas.Values)
			{
				if (data.ConfigId == configId && data.allianceId == allianceId)
					return data;
			}
			return null;
		}

		public AllianceFortressData GetMyFortressDataByBuildingConfigId(long configId)
		{
			foreach (AllianceFortressData data in _datas.Values)
			{
				// Because of the non-zero test, a player whose allianceId is 0 gets null even if
				// rows with allianceId 0 exist.
				if (data.ConfigId == configId && data.allianceId != 0 && data.allianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}

		public List<AllianceFortressData> GetByAllianceId(long allianceId)
		{
			// Always returns a new list, which is empty when the alliance owns nothing.
			List<AllianceFortressData> result = new List<AllianceFortressData>();
			foreach (AllianceFortressData data in _datas.Values)
			{
				if (data.allianceId == allianceId)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// The local player's alliance's fortress proper (config type 0), or null.
		/// </summary>
		public AllianceFortressData GetMyMainFortress()
		{
			foreach (AllianceFortressData data in _datas.Values)
			{
				if (data.allianceId == 0 || data.allianceId != PlayerData.inst.allianceId)
					continue;
				// Rows whose config id is not in DB_AllianceBuildings are skipped, and the first
				// owned row of config type 0 wins.
				AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(data.ConfigId);
				if (info != null && info.type == 0)
					return data;
			}
			return null;
		}

		/// <summary>
		/// Drops a fortress of the local player's alliance that the client learned was removed.
		/// </summary>
		public void DelMyFortressData(long fortressId)
		{
			AllianceFortressData data = Get(fortressId);
			// Only rows owned by the local player's alliance are dropped. Remove is given the
			// row's own UpdateTime rather than a server time, and on success it raises both
			// removal events.
			if (data != null && data.allianceId == PlayerData.inst.allianceId)
				Remove(fortressId, data.UpdateTime);
		}
	

		/// <summary>
		/// The building standing at map tile (x, y), or null.
		/// </summary>
		public AllianceFortressData Get(long x, long y)
		{
			foreach (AllianceFortressData data in _datas.Values)
			{
				// Returns the first match in dictionary order, and null for an empty map tile.
				if (data.Location.X == x && data.Location.Y == y)
					return data;
			}
			return null;
		}
	}
}
