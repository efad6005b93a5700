/*
 * Mirrors the alliance sacrifices, keyed by their string sacrifice key, and tells subscribers of
 * changes. UpdateDatas and RemoveDatas route server rows to Update and Remove. Add both stores a
 * new sacrifice and raises SacrificeCount. OnDataCreate and OnDataRemove fire first and
 * OnDataChanged follows; OnDataChanged alone covers plain refreshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the sacrifices of the player's alliance ("alliance_sacrifice",
	/// "alliance_sacrifice_create"), keyed by sacrifice key.
	/// </summary>
	public class AllianceSacrificeDB
	{
		Dictionary<string, AllianceSacrificeData> _datas = new Dictionary<string, AllianceSacrificeData>();

		public event Action<AllianceSacrificeData> OnDataChanged;
		public event Action<AllianceSacrificeData> OnDataCreate;
		public event Action<AllianceSacrificeData> OnDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceSacrificeData), _datas.Count);
		}

		void Publish_OnDataChanged(string key, AllianceSacrificeData data)
		{
			if (OnDataChanged != null)
				OnDataChanged(data);
		}


		void Publish_OnDataCreate(string key, AllianceSacrificeData data)
		{
			if (OnDataCreate != null)
				OnDataCreate(data);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(string key, AllianceSacrificeData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemove(string key, AllianceSacrificeData data)
		{
			if (OnDataRemove != null)
				OnDataRemove(data);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(string key, AllianceSacrificeData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceSacrificeData tmpData = new AllianceSacrificeData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			string key = tmpData.SacrificeKey;
			// A row without a sacrifice key, or with a key already stored, is discarded before the
			// count or any event is touched.
			if (key == default(string) || _datas.ContainsKey(key))
				return false;
			_datas.Add(key, tmpData);
			// Grows only for newly added rows; refreshes of known sacrifices through Update leave
			// it alone.
			++SacrificeCount;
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

			// A null key means the payload named no sacrifice, so the row is ignored.
			string key = AllianceSacrificeData.GetKey(properties);
			if (key == default(string))
				return false;

			AllianceSacrificeData data;
			if (!_datas.TryGetValue(key, out data))
				return Add(properties, updateTime);
			// A refused or unchanged row raises no OnDataChanged.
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

		public bool Remove(string key, long updateTime)
		{
			AllianceSacrificeData data;
			if (key == default(string) || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// OnDataRemove and OnDataChanged both run while the row is still in _datas.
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
				Remove(AllianceSacrificeData.GetKey(list[i]), updateTime);
		}

		public AllianceSacrificeData Get(string key)
		{
			AllianceSacrificeData data;
			// Guards the lookup, because Dictionary.TryGetValue throws on a null key.
			if (key == null)
				return null;
			_datas.TryGetValue(key, out data);
			return data;
		}

		/// <summary>
		/// Sacrifices started since the ceremony screen was last opened; that screen sets it to 0.
		/// </summary>
		public int SacrificeCount;

		public List<AllianceSacrificeData> GetAll()
		{
			// Returns a new list, so callers can sort or edit it without touching _datas. The data
			// objects themselves are shared, not copied.
			return new List<AllianceSacrificeData>(_datas.Values);
		}
	}
}
