/*
 * Mirrors alliance store stock in a dictionary keyed by the composite of alliance id, item id and
 * type. UpdateDatas and RemoveDatas route server rows to Update and Remove, and Add stores rows
 * not seen before. Its events carry the key, not the data, so handlers look the item up with Get
 * when they need it. Clear empties the stock without raising any event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the stock of alliance stores ("alliance_store"), keyed by alliance and shop item.
	/// </summary>
	public class AllianceStoreDB
	{
		Dictionary<AllianceStoreDataKey, AllianceStoreData> _datas = new Dictionary<AllianceStoreDataKey, AllianceStoreData>();

		public event Action<AllianceStoreDataKey> onDataChanged;
		public event Action<AllianceStoreDataKey> onDataCreate;
		public event Action<AllianceStoreDataKey> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceStoreData), _datas.Count);
		}

		void Publish_OnDataChanged(AllianceStoreDataKey dataKey, AllianceStoreData data)
		{
			if (onDataChanged != null)
				onDataChanged(dataKey);
		}


		void Publish_OnDataCreate(AllianceStoreDataKey dataKey, AllianceStoreData data)
		{
			if (onDataCreate != null)
				onDataCreate(dataKey);
			Publish_OnDataChanged(dataKey, data);
		}

		void Publish_OnDataUpdate(AllianceStoreDataKey dataKey, AllianceStoreData data)
		{
			Publish_OnDataChanged(dataKey, data);
		}

		void Publish_OnDataRemove(AllianceStoreDataKey dataKey, AllianceStoreData data)
		{
			if (onDataRemove != null)
				onDataRemove(dataKey);
			Publish_OnDataChanged(dataKey, data);
		}

		void Publish_OnDataRemoved(AllianceStoreDataKey dataKey, AllianceStoreData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceStoreData tmpData = new AllianceStoreData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			AllianceStoreDataKey dataKey = tmpData.dataKey;
			// An item id of 0 marks a row that named no item. Such rows, like duplicates, are
			// dropped.
			if (dataKey.itemId == 0 || _datas.ContainsKey(dataKey))
				return false;
			_datas.Add(dataKey, tmpData);
			Publish_OnDataCreate(dataKey, tmpData);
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

			// Rebuilds the key from the payload's alliance id, item id and type. A change in any
			// of the three makes it a different entry, which then goes to Add.
			AllianceStoreDataKey dataKey = AllianceStoreData.GetKey(properties);
			if (dataKey.itemId == 0)
				return false;

			AllianceStoreData data;
			if (!_datas.TryGetValue(dataKey, out data))
				return Add(properties, updateTime);
			// A refused or unchanged row raises no event.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(dataKey, data);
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

		public bool Remove(AllianceStoreDataKey dataKey, long updateTime)
		{
			AllianceStoreData data;
			if (dataKey.itemId == 0 || !_datas.TryGetValue(dataKey, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Handlers receive the key while the entry is still stored, so Get still finds it.
			Publish_OnDataRemove(dataKey, data);
			_datas.Remove(dataKey);
			Publish_OnDataRemoved(dataKey, data);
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
				Remove(AllianceStoreData.GetKey(list[i]), updateTime);
		}

		public AllianceStoreData Get(AllianceStoreDataKey dataKey)
		{
			AllianceStoreData data;
			_datas.TryGetValue(dataKey, out data);
			return data;
		}

		public List<AllianceStoreData> GetMyAllianceStoreDataList()
		{
			List<AllianceStoreData> result = new List<AllianceStoreData>();
			foreach (AllianceStoreData data in _datas.Values)
			{
				// Compares against the player's current alliance id, so stock of any other
				// alliance held here is left out.
				if (data.dataKey.allianceId == PlayerData.inst.allianceId)
					result.Add(data);
			}
			return result;
		}

		public List<AllianceStoreData> GetMyAllianceStoreDataListByType(string type)
		{
			List<AllianceStoreData> result = new List<AllianceStoreData>();
			// Filters the player's alliance stock again by store type, comparing the strings
			// ordinally.
			foreach (AllianceStoreData data in GetMyAllianceStoreDataList())
			{
				if (data.dataKey.type == type)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// Forgets all stock, before the store is loaded again.
		/// </summary>
		public void Clear()
		{
			// Drops every entry and notifies no subscriber.
			_datas.Clear();
		}
	}
}
