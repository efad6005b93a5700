/*
 * Caches WonderTowerData rows under one long key built from kingdom and tower ids. It uses the
 * same Update/Add/Remove flow as the other caches: incoming Hashtable rows are decoded in place or
 * added, removals check updateTime, and only updates of existing rows raise onDataUpdate. Add
 * stores a row under GetKey(TOWER_ID, WORLD_ID). Update and RemoveDatas look rows up by
 * WonderTowerData.GetKey of the payload, so the two keys must agree for a tower to be found again.
 * Callers can reach towers by that key or by the id pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the wonder towers ("wonder_tower"), keyed by kingdom and tower.
	/// </summary>
	public class WonderTowerDB
	{
		Dictionary<long, WonderTowerData> _datas = new Dictionary<long, WonderTowerData>();

		public event Action<WonderTowerData> onDataUpdate;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(WonderTowerData), _datas.Count);
		}

		void Publish_OnDataChanged(long key, WonderTowerData data)
		{
		}


		void Publish_OnDataCreate(long key, WonderTowerData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(long key, WonderTowerData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemove(long key, WonderTowerData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(long key, WonderTowerData data)
		{
		}

		/// <summary>
		/// A decoded row with key zero, or a key already cached, is discarded and false returned.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			WonderTowerData tmpData = new WonderTowerData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long key = GetKey(tmpData.TOWER_ID, tmpData.WORLD_ID);
			if (key == default(long) || _datas.ContainsKey(key))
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

			// The lookup key comes from the payload before any decoding; a zero key is refused.
			long key = WonderTowerData.GetKey(properties);
			if (key == default(long))
				return false;

			WonderTowerData data;
			if (!_datas.TryGetValue(key, out data))
				return Add(properties, updateTime);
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

		public bool Remove(long key, long updateTime)
		{
			WonderTowerData data;
			// Nothing is removed unless the key is non-zero, cached, and CheckUpdateTime accepts
			// updateTime.
			if (key == default(long) || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Subscribers see the row still cached at Publish_OnDataRemove and gone at
			// Publish_OnDataRemoved.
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
				Remove(WonderTowerData.GetKey(list[i]), updateTime);
		}

		public WonderTowerData Get(long key)
		{
			WonderTowerData data;
			_datas.TryGetValue(key, out data);
			return data;
		}

		/// <summary>
		/// Packs the pair as worldId * 1000 + towerId; for example kingdom 12, tower 3 gives 12003.
		/// Keys stay distinct only while towerId is from 0 to 999. Kingdom 0 with tower 0 gives 0,
		/// which every method treats as no key.
		/// </summary>
		internal static long GetKey(long towerId, long worldId)
		{
			return worldId * 1000 + towerId;
		}

		public long GetWonderTowerTableKey(long towerId, long worldId)
		{
			return GetKey(towerId, worldId);
		}

		/// <summary>
		/// The marches holding the tower.
		/// </summary>
		public List<MarchData> GetMarchsByWonderTowerKey(long key)
		{
			List<MarchData> result = new List<MarchData>();
			WonderTowerData data = Get(key);
			if (data == null)
				return result;
			// Troops values are march ids resolved in DB_March; missing marches are skipped, and
			// an unknown key yields an empty list.
			foreach (long marchId in data.Troops.Values)
			{
				MarchData march = DBManager.inst.DB_March.Get(marchId);
				if (march != null)
					result.Add(march);
			}
			return result;
		}
	

		public WonderTowerData Get(long towerId, long worldId)
		{
			return Get(GetKey(towerId, worldId));
		}
	}
}
