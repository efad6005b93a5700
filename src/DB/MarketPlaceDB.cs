/*
 * Stores market place rows in a dictionary keyed by member uid and group id, fed by server
 * payloads through UpdateDatas and RemoveDatas. Update either decodes into the existing row or
 * builds a new one through Add. Every stored change is announced: creates and removals raise
 * onDataChanged, while refreshes raise onDataUpdate before onDataChanged. Each row's own timestamp
 * check, run inside Decode and CheckUpdateTime, decides whether a payload is applied or a removal
 * happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance members' mutual-aid requests ("user_marketplace"), keyed by member and goods
	/// group.
	/// </summary>
	public class MarketPlaceDB
	{
		Dictionary<MarketPlaceDataKey, MarketPlaceData> _datas = new Dictionary<MarketPlaceDataKey, MarketPlaceData>();

		/// <summary>
		/// onDataChanged fires on create, update and remove; onDataUpdate fires only when an
		/// existing row is refreshed.
		/// </summary>
		public event Action<MarketPlaceDataKey> onDataChanged;
		public event Action<MarketPlaceDataKey> onDataUpdate;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(MarketPlaceData), _datas.Count);
		}

		void Publish_OnDataChanged(MarketPlaceDataKey dataKey, MarketPlaceData data)
		{
			if (onDataChanged != null)
				onDataChanged(dataKey);
		}


		void Publish_OnDataCreate(MarketPlaceDataKey dataKey, MarketPlaceData data)
		{
			Publish_OnDataChanged(dataKey, data);
		}

		void Publish_OnDataUpdate(MarketPlaceDataKey dataKey, MarketPlaceData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(dataKey);
			Publish_OnDataChanged(dataKey, data);
		}

		void Publish_OnDataRemove(MarketPlaceDataKey dataKey, MarketPlaceData data)
		{
			Publish_OnDataChanged(dataKey, data);
		}

		void Publish_OnDataRemoved(MarketPlaceDataKey dataKey, MarketPlaceData data)
		{
		}

		/// <summary>
		/// The row is decoded before its key is known, so a payload with uid 0 or a key already
		/// stored is dropped without being kept or announced.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			MarketPlaceData tmpData = new MarketPlaceData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			MarketPlaceDataKey dataKey = tmpData.DataKey;
			if (dataKey.Uid == 0 || _datas.ContainsKey(dataKey))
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

			MarketPlaceDataKey dataKey = MarketPlaceData.GetKey(properties);
			// A uid of 0 means the payload names no member, so it is neither added nor updated.
			if (dataKey.Uid == 0)
				return false;

			MarketPlaceData data;
			if (!_datas.TryGetValue(dataKey, out data))
				return Add(properties, updateTime);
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

		public bool Remove(MarketPlaceDataKey dataKey, long updateTime)
		{
			MarketPlaceData data;
			// Fails for uid 0, an unknown key, or when the row's timestamp check rejects
			// updateTime; the row then stays.
			if (dataKey.Uid == 0 || !_datas.TryGetValue(dataKey, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// The remove event fires while the row is still in the dictionary, so handlers calling
			// Get can still read it.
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
				Remove(MarketPlaceData.GetKey(list[i]), updateTime);
		}

		/// <summary>
		/// Returns null when the key is absent.
		/// </summary>
		public MarketPlaceData Get(MarketPlaceDataKey dataKey)
		{
			MarketPlaceData data;
			_datas.TryGetValue(dataKey, out data);
			return data;
		}

		public MarketPlaceData GetMarketPlaceData(long uid, long groupId)
		{
			return Get(new MarketPlaceDataKey(uid, groupId));
		}

		public List<MarketPlaceData> GetMarketPlaceDatas(long uid)
		{
			// Scans every row, so cost grows with the whole store; the list is new on each call
			// and empty when the member has no rows.
			List<MarketPlaceData> result = new List<MarketPlaceData>();
			foreach (MarketPlaceData data in _datas.Values)
			{
				if (data.DataKey.Uid == uid)
					result.Add(data);
			}
			return result;
		}
	}
}
