/*
 * Caches alliance counter rows from server pushes under a composite string key built from alliance
 * id and counter name. Lists go through UpdateDatas and RemoveDatas one entry at a time. Update
 * refreshes a known row or hands a new one to Add, and Remove drops a row when its CheckUpdateTime
 * accepts the time. The publish hooks have empty bodies, so callers read values back through Get.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance counters ("alliance_info_stats"), keyed by alliance and counter name.
	/// </summary>
	public class AllianceInfoStatsDB
	{
		Dictionary<string, AllianceInfoStatsData> _datas = new Dictionary<string, AllianceInfoStatsData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceInfoStatsData), _datas.Count);
		}

		void Publish_OnDataChanged(string key, AllianceInfoStatsData data)
		{
		}


		void Publish_OnDataCreate(string key, AllianceInfoStatsData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(string key, AllianceInfoStatsData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemove(string key, AllianceInfoStatsData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(string key, AllianceInfoStatsData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceInfoStatsData tmpData = new AllianceInfoStatsData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			// The key is rebuilt from the decoded fields, so it takes the same form as
			// GetKey(object) gives for a payload carrying both alliance_id and name.
			string key = AllianceInfoStatsData.GetKey(tmpData.allianceId, tmpData.name);
			if (key == default(string) || _datas.ContainsKey(key))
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

			// A payload without a name yields a null key and is rejected here.
			string key = AllianceInfoStatsData.GetKey(properties);
			if (key == default(string))
				return false;

			AllianceInfoStatsData data;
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

		public bool Remove(string key, long updateTime)
		{
			AllianceInfoStatsData data;
			// A null key, an unknown key, or a time the stored row's CheckUpdateTime rejects all
			// leave the store unchanged and return false.
			if (key == default(string) || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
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
				Remove(AllianceInfoStatsData.GetKey(list[i]), updateTime);
		}

		public AllianceInfoStatsData Get(string key)
		{
			AllianceInfoStatsData data;
			// Dictionary lookups throw on a null key, so a null key is answered with null first.
			if (key == null)
				return null;
			_datas.TryGetValue(key, out data);
			return data;
		}

		public AllianceInfoStatsData Get(long allianceId, string name)
		{
			// Builds the key in the same allianceId_name form the stored rows were added under.
			return Get(AllianceInfoStatsData.GetKey(allianceId, name));
		}
	}
}
