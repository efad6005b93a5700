/*
 * Caches festival boss rows by boss id as the server reports them. Rows are decoded in place or
 * added through Update, and dropped through Remove once CheckUpdateTime accepts the update time.
 * The only outside signal is onDataRemoved, raised with no arguments after a boss has left the
 * cache. Creation and updates go only to the empty Publish_OnDataChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the festival bosses the server reports ("festival_boss"), keyed by boss id.
	/// </summary>
	public class WorldBossDB
	{
		Dictionary<long, WorldBossData> _datas = new Dictionary<long, WorldBossData>();

		/// <summary>
		/// Carries no boss, so listeners must query the cache again to learn what is left.
		/// </summary>
		public event Action onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(WorldBossData), _datas.Count);
		}

		void Publish_OnDataChanged(long bossId, WorldBossData data)
		{
		}


		void Publish_OnDataCreate(long bossId, WorldBossData data)
		{
			Publish_OnDataChanged(bossId, data);
		}

		void Publish_OnDataUpdate(long bossId, WorldBossData data)
		{
			Publish_OnDataChanged(bossId, data);
		}

		void Publish_OnDataRemove(long bossId, WorldBossData data)
		{
			Publish_OnDataChanged(bossId, data);
		}

		void Publish_OnDataRemoved(long bossId, WorldBossData data)
		{
			if (onDataRemoved != null)
				onDataRemoved();
		}

		/// <summary>
		/// A row decoding to boss id zero, or to an id already cached, is dropped and false
		/// returned.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			WorldBossData tmpData = new WorldBossData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long bossId = tmpData.bossId;
			if (bossId == default(long) || _datas.ContainsKey(bossId))
				return false;
			_datas.Add(bossId, tmpData);
			Publish_OnDataCreate(bossId, tmpData);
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

			// The key comes from the payload, so a known boss is decoded into its cached object.
			long bossId = WorldBossData.GetKey(properties);
			if (bossId == default(long))
				return false;

			WorldBossData data;
			if (!_datas.TryGetValue(bossId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(bossId, data);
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

		public bool Remove(long bossId, long updateTime)
		{
			WorldBossData data;
			// Requires a non-zero, cached id and CheckUpdateTime accepting updateTime; otherwise
			// false and no event.
			if (bossId == default(long) || !_datas.TryGetValue(bossId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(bossId, data);
			// The row leaves the cache before Publish_OnDataRemoved fires onDataRemoved, so
			// listeners no longer find it.
			_datas.Remove(bossId);
			Publish_OnDataRemoved(bossId, data);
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
				Remove(WorldBossData.GetKey(list[i]), updateTime);
		}

		public WorldBossData Get(long bossId)
		{
			WorldBossData data;
			_datas.TryGetValue(bossId, out data);
			return data;
		}
	}
}
