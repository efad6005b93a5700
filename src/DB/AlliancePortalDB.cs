/*
 * Mirrors the server's alliance portals in a dictionary keyed by portal id and tells subscribers
 * when one is created, refreshed or removed. UpdateDatas and RemoveDatas route each server row to
 * Update or Remove. Update chooses between refreshing a stored object and Add. The Publish_
 * helpers fix the event order: onDataChanged fires for every create, update and remove, after the
 * more specific event. The remaining getters scan all values, and several of them match on the
 * player's alliance id.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance portals the server reports ("alliance_portal"), keyed by portal id.
	/// </summary>
	public class AlliancePortalDB
	{
		Dictionary<long, AlliancePortalData> _datas = new Dictionary<long, AlliancePortalData>();

		public event Action<AlliancePortalData> onDataChanged;
		public event Action<AlliancePortalData> onDataUpdate;
		public event Action<AlliancePortalData> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AlliancePortalData), _datas.Count);
		}

		void Publish_OnDataChanged(long portalId, AlliancePortalData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long portalId, AlliancePortalData data)
		{
			Publish_OnDataChanged(portalId, data);
		}

		void Publish_OnDataUpdate(long portalId, AlliancePortalData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(portalId, data);
		}

		void Publish_OnDataRemove(long portalId, AlliancePortalData data)
		{
			if (onDataRemove != null)
				onDataRemove(data);
			Publish_OnDataChanged(portalId, data);
		}

		void Publish_OnDataRemoved(long portalId, AlliancePortalData data)
		{
		}

		/// <summary>
		/// Decodes into a fresh object before the key is known. A row whose id decodes to 0, or
		/// that is already stored, is then discarded instead of being added twice.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			AlliancePortalData tmpData = new AlliancePortalData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long portalId = tmpData.PortalId;
			if (portalId == default(long) || _datas.ContainsKey(portalId))
				return false;
			_datas.Add(portalId, tmpData);
			Publish_OnDataCreate(portalId, tmpData);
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

			// Reads the id from the payload before decoding, so a stored portal is refreshed in
			// place instead of being replaced.
			long portalId = AlliancePortalData.GetKey(properties);
			if (portalId == default(long))
				return false;

			AlliancePortalData data;
			if (!_datas.TryGetValue(portalId, out data))
				return Add(properties, updateTime);
			// No update event fires when Decode refuses the row or reports that nothing changed.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(portalId, data);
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
			// The count is read once. Entries that are not Hashtables are turned away by Update.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long portalId, long updateTime)
		{
			AlliancePortalData data;
			if (portalId == default(long) || !_datas.TryGetValue(portalId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Subscribers are told before the entry leaves _datas, so a Get on the same id inside
			// an onDataRemove handler still returns the portal.
			Publish_OnDataRemove(portalId, data);
			_datas.Remove(portalId);
			Publish_OnDataRemoved(portalId, data);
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
				Remove(AlliancePortalData.GetKey(list[i]), updateTime);
		}

		public AlliancePortalData Get(long portalId)
		{
			AlliancePortalData data;
			_datas.TryGetValue(portalId, out data);
			return data;
		}

		public AlliancePortalData GetDataByCoordinate(Coordinate location)
		{
			foreach (AlliancePortalData data in _datas.Values)
			{
				if (data.Location.Equals(location))
					return data;
			}
			return null;
		}

		public AlliancePortalData GetAlliancePortalData()
		{
			foreach (AlliancePortalData data in _datas.Values)
			{
				// The non-zero check keeps a player whose alliance id is 0 from matching portals
				// with no alliance. When several portals match, the first one the enumeration
				// reaches is returned.
				if (data.AllianceId != 0 && data.AllianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}

		public AlliancePortalData GetAlliancePortalDataByBuildingConfigId(long configId)
		{
			foreach (AlliancePortalData data in _datas.Values)
			{
				if (data.ConfigId == configId && data.AllianceId != 0 && data.AllianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}
	

		/// <summary>
		/// The building standing at map tile (x, y), or null.
		/// </summary>
		public AlliancePortalData Get(long x, long y)
		{
			// Scans every portal and compares both coordinates.
			foreach (AlliancePortalData data in _datas.Values)
			{
				if (data.Location.X == x && data.Location.Y == y)
					return data;
			}
			return null;
		}
	}
}
