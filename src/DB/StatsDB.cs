/*
 * Mirrors the player's counter rows in memory, keyed by counter name. Server payloads enter
 * through UpdateDatas and RemoveDatas. Each row goes through Update, which either refreshes the
 * stored StatsData in place or hands off to Add to build a new one. Every create, every update and
 * every pending removal raises onDataChanged with the name; nothing is raised after the row is
 * gone.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's counters ("user_stats"), keyed by counter name.
	/// </summary>
	public class StatsDB
	{
		Dictionary<string, StatsData> _datas = new Dictionary<string, StatsData>();

		/// <summary>
		/// Carries only the counter name, so listeners read the current row back through Get.
		/// </summary>
		public event Action<string> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(StatsData), _datas.Count);
		}

		void Publish_OnDataChanged(string name, StatsData data)
		{
			if (onDataChanged != null)
				onDataChanged(name);
		}


		void Publish_OnDataCreate(string name, StatsData data)
		{
			Publish_OnDataChanged(name, data);
		}

		void Publish_OnDataUpdate(string name, StatsData data)
		{
			Publish_OnDataChanged(name, data);
		}

		void Publish_OnDataRemove(string name, StatsData data)
		{
			Publish_OnDataChanged(name, data);
		}

		void Publish_OnDataRemoved(string name, StatsData data)
		{
		}

		/// <summary>
		/// Builds the row in a fresh object and reads the name from the decoded fields. A null
		/// name, or one already stored, rejects the row, so no existing entry is overwritten.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			StatsData tmpData = new StatsData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			string name = tmpData.name;
			if (name == default(string) || _datas.ContainsKey(name))
				return false;
			_datas.Add(name, tmpData);
			Publish_OnDataCreate(name, tmpData);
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

			string name = StatsData.GetKey(properties);
			if (name == default(string))
				return false;

			StatsData data;
			if (!_datas.TryGetValue(name, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(name, data);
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

		public bool Remove(string name, long updateTime)
		{
			StatsData data;
			// The stored row's own update-time check must accept updateTime, or the row stays.
			if (name == default(string) || !_datas.TryGetValue(name, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Raised before the entry leaves the dictionary, so a listener calling Get still finds
			// it.
			Publish_OnDataRemove(name, data);
			_datas.Remove(name);
			Publish_OnDataRemoved(name, data);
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
				Remove(StatsData.GetKey(list[i]), updateTime);
		}

		public StatsData Get(string name)
		{
			StatsData data;
			// Dictionary lookups throw on a null key, so a null name is answered here with null.
			if (name == null)
				return null;
			_datas.TryGetValue(name, out data);
			return data;
		}
	}
}
