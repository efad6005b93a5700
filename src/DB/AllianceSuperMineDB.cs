/*
 * Mirrors the alliance super mines in a dictionary keyed by mine id. UpdateDatas and RemoveDatas
 * route server rows to Update and Remove, and Update chooses between refreshing a stored mine and
 * Add. Only refreshes and removals reach subscribers, through onDataUpdate and onDataRemove;
 * adding a mine raises no event. The getters scan all values by coordinate, by tile, or by config
 * id within the player's alliance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance super mines the server reports ("alliance_super_ore"), keyed by mine id.
	/// </summary>
	public class AllianceSuperMineDB
	{
		Dictionary<long, AllianceSuperMineData> _datas = new Dictionary<long, AllianceSuperMineData>();

		public event Action<AllianceSuperMineData> onDataUpdate;
		public event Action<AllianceSuperMineData> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceSuperMineData), _datas.Count);
		}

		void Publish_OnDataChanged(long superMineId, AllianceSuperMineData data)
		{
		}


		void Publish_OnDataCreate(long superMineId, AllianceSuperMineData data)
		{
			Publish_OnDataChanged(superMineId, data);
		}

		void Publish_OnDataUpdate(long superMineId, AllianceSuperMineData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(superMineId, data);
		}

		void Publish_OnDataRemove(long superMineId, AllianceSuperMineData data)
		{
			if (onDataRemove != null)
				onDataRemove(data);
			Publish_OnDataChanged(superMineId, data);
		}

		void Publish_OnDataRemoved(long superMineId, AllianceSuperMineData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceSuperMineData tmpData = new AllianceSuperMineData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long superMineId = tmpData.SuperMineId;
			// Dropped when the decoded id is 0 or already stored, so Add never overwrites an
			// existing mine.
			if (superMineId == default(long) || _datas.ContainsKey(superMineId))
				return false;
			_datas.Add(superMineId, tmpData);
			Publish_OnDataCreate(superMineId, tmpData);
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

			// Reads the id from the payload before decoding, so a stored mine is refreshed in
			// place.
			long superMineId = AllianceSuperMineData.GetKey(properties);
			if (superMineId == default(long))
				return false;

			AllianceSuperMineData data;
			if (!_datas.TryGetValue(superMineId, out data))
				return Add(properties, updateTime);
			// A refused or unchanged row raises no onDataUpdate.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(superMineId, data);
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

		public bool Remove(long superMineId, long updateTime)
		{
			AllianceSuperMineData data;
			if (superMineId == default(long) || !_datas.TryGetValue(superMineId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// onDataRemove fires while the mine is still in _datas, so handlers can still look it
			// up.
			Publish_OnDataRemove(superMineId, data);
			_datas.Remove(superMineId);
			Publish_OnDataRemoved(superMineId, data);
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
				Remove(AllianceSuperMineData.GetKey(list[i]), updateTime);
		}

		public AllianceSuperMineData Get(long superMineId)
		{
			AllianceSuperMineData data;
			_datas.TryGetValue(superMineId, out data);
			return data;
		}

		public AllianceSuperMineData GetDataByCoordinate(Coordinate location)
		{
			foreach (AllianceSuperMineData data in _datas.Values)
			{
				if (data.Location.Equals(location))
					return data;
			}
			return null;
		}

		public AllianceSuperMineData GetSuperMineDataByBuildingConfigId(long configId)
		{
			foreach (AllianceSuperMineData data in _datas.Values)
			{
				// Matches only mines of the player's alliance, and never when the alliance id is
				// 0. When several match, the first one the enumeration reaches is returned.
				if (data.ConfigId == configId && data.AllianceId != 0 && data.AllianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}
	

		/// <summary>
		/// The building standing at map tile (x, y), or null.
		/// </summary>
		public AllianceSuperMineData Get(long x, long y)
		{
			// Scans every mine and compares both coordinates.
			foreach (AllianceSuperMineData data in _datas.Values)
			{
				if (data.Location.X == x && data.Location.Y == y)
					return data;
			}
			return null;
		}
	}
}
