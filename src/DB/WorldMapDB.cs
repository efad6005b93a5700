/*
 * Caches world map rows by kingdom id. Update decodes a payload into the cached row or adds it,
 * and Remove drops a row once CheckUpdateTime accepts the update time. No event is raised outside
 * the class; every Publish_ helper ends in the empty Publish_OnDataChanged. Callers read rows
 * through Get.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the kingdoms of the world map ("world_map"), keyed by kingdom id.
	/// </summary>
	public class WorldMapDB
	{
		Dictionary<long, WorldMapData> _datas = new Dictionary<long, WorldMapData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(WorldMapData), _datas.Count);
		}

		void Publish_OnDataChanged(long worldId, WorldMapData data)
		{
		}


		void Publish_OnDataCreate(long worldId, WorldMapData data)
		{
			Publish_OnDataChanged(worldId, data);
		}

		void Publish_OnDataUpdate(long worldId, WorldMapData data)
		{
			Publish_OnDataChanged(worldId, data);
		}

		void Publish_OnDataRemove(long worldId, WorldMapData data)
		{
			Publish_OnDataChanged(worldId, data);
		}

		void Publish_OnDataRemoved(long worldId, WorldMapData data)
		{
		}

		/// <summary>
		/// The row is decoded first; a zero WorldId or one already present rejects it and returns
		/// false.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			WorldMapData tmpData = new WorldMapData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long worldId = tmpData.WorldId;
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

			long worldId = WorldMapData.GetKey(properties);
			if (worldId == default(long))
				return false;

			WorldMapData data;
			// Unknown ids are added; known ones are decoded in place and false is returned when
			// Decode refuses.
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
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long worldId, long updateTime)
		{
			WorldMapData data;
			// A zero id, an uncached id or an update time CheckUpdateTime refuses leaves the row
			// and returns false.
			if (worldId == default(long) || !_datas.TryGetValue(worldId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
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
			// Each entry is turned into a kingdom id by WorldMapData.GetKey before removal.
			for (int i = 0, count = list.Count; i < count; ++i)
				Remove(WorldMapData.GetKey(list[i]), updateTime);
		}

		public WorldMapData Get(long worldId)
		{
			WorldMapData data;
			_datas.TryGetValue(worldId, out data);
			return data;
		}
	}
}
