/*
 * Caches WonderData rows by WORLD_ID as the server sends them. UpdateDatas and Update decode each
 * Hashtable row into the cached object, or add a new one. RemoveDatas and Remove drop rows, and
 * updateTime gates every change through Decode or CheckUpdateTime. Every change passes through the
 * Publish_ helpers, but only an update of an existing row raises onDataUpdate; creation and
 * removal raise nothing. GetMarchsByWonderID joins a wonder's troop entries to the march cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the kingdoms' wonders ("wonder"), keyed by kingdom id.
	/// </summary>
	public class WonderDB
	{
		Dictionary<long, WonderData> _datas = new Dictionary<long, WonderData>();

		/// <summary>
		/// Raised only when an existing row is decoded again, never when one is added or removed.
		/// </summary>
		public event Action<WonderData> onDataUpdate;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(WonderData), _datas.Count);
		}

		void Publish_OnDataChanged(long worldId, WonderData data)
		{
		}


		void Publish_OnDataCreate(long worldId, WonderData data)
		{
			Publish_OnDataChanged(worldId, data);
		}

		void Publish_OnDataUpdate(long worldId, WonderData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(worldId, data);
		}

		void Publish_OnDataRemove(long worldId, WonderData data)
		{
			Publish_OnDataChanged(worldId, data);
		}

		void Publish_OnDataRemoved(long worldId, WonderData data)
		{
		}

		/// <summary>
		/// Decodes into a fresh object before looking at the key. A row with a zero WORLD_ID, or
		/// one already cached, is thrown away and false is returned, so an entry is never replaced
		/// by Add.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			WonderData tmpData = new WonderData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long worldId = tmpData.WORLD_ID;
			if (worldId == default(long) || _datas.ContainsKey(worldId))
				return false;
			_datas.Add(worldId, tmpData);
			Publish_OnDataCreate(worldId, tmpData);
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

			// The key is read from the raw payload first, so a known row is decoded in place and
			// subscribers keep the same object.
			long worldId = WonderData.GetKey(properties);
			if (worldId == default(long))
				return false;

			WonderData data;
			// An unknown key goes to Add; a refused decode of a known row returns false without
			// publishing.
			if (!_datas.TryGetValue(worldId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(worldId, data);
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
			// Rows are applied in list order; a failed row does not stop the rest.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long worldId, long updateTime)
		{
			WonderData data;
			// Removal needs a non-zero key, a cached row and CheckUpdateTime accepting updateTime;
			// otherwise nothing changes.
			if (worldId == default(long) || !_datas.TryGetValue(worldId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Publish_OnDataRemove runs while the row is still cached and Publish_OnDataRemoved
			// after, so that order must be kept.
			Publish_OnDataRemove(worldId, data);
			_datas.Remove(worldId);
			Publish_OnDataRemoved(worldId, data);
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
				Remove(WonderData.GetKey(list[i]), updateTime);
		}

		public WonderData Get(long worldId)
		{
			WonderData data;
			// Returns null when the kingdom has no cached wonder.
			_datas.TryGetValue(worldId, out data);
			return data;
		}

		/// <summary>
		/// The marches holding the kingdom's wonder.
		/// </summary>
		public List<MarchData> GetMarchsByWonderID(long worldId)
		{
			List<MarchData> result = new List<MarchData>();
			WonderData data = Get(worldId);
			if (data == null)
				return result;
			// Each Troops value is a march id looked up in DB_March. Ids with no cached march are
			// skipped, so the list can be shorter than Troops or empty.
			foreach (long marchId in data.Troops.Values)
			{
				MarchData march = DBManager.inst.DB_March.Get(marchId);
				if (march != null)
					result.Add(march);
			}
			return result;
		}
	}
}
