/*
 * Stores month card rows by uid, fed by server payloads through UpdateDatas and RemoveDatas.
 * Update decodes into an existing row or creates one via Add, and each row's timestamp check
 * decides whether a payload applies. Only the refresh of an existing row is announced outward,
 * through onDataUpdated; the other publish hooks end in an empty handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the month cards ("user_card"), keyed by uid.
	/// </summary>
	public class MonthCardDB
	{
		Dictionary<long, MonthCardData> _datas = new Dictionary<long, MonthCardData>();

		/// <summary>
		/// Raised only when an existing card is refreshed; creating or removing a card does not
		/// raise it.
		/// </summary>
		public event Action<long> onDataUpdated;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(MonthCardData), _datas.Count);
		}

		void Publish_OnDataChanged(long uid, MonthCardData data)
		{
		}


		void Publish_OnDataCreate(long uid, MonthCardData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataUpdate(long uid, MonthCardData data)
		{
			if (onDataUpdated != null)
				onDataUpdated(uid);
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemove(long uid, MonthCardData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemoved(long uid, MonthCardData data)
		{
		}

		/// <summary>
		/// Decoding comes first to learn the uid; a uid of 0 or one already stored drops the new
		/// card.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			MonthCardData tmpData = new MonthCardData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long uid = tmpData.uid;
			if (uid == default(long) || _datas.ContainsKey(uid))
				return false;
			_datas.Add(uid, tmpData);
			Publish_OnDataCreate(uid, tmpData);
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

			long uid = MonthCardData.GetKey(properties);
			// default(long) is 0, the value meaning the payload carries no uid.
			if (uid == default(long))
				return false;

			MonthCardData data;
			if (!_datas.TryGetValue(uid, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(uid, data);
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

		public bool Remove(long uid, long updateTime)
		{
			MonthCardData data;
			// Fails when the uid is 0, unknown, or the card's timestamp check rejects updateTime;
			// the card is then kept.
			if (uid == default(long) || !_datas.TryGetValue(uid, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(uid, data);
			_datas.Remove(uid);
			Publish_OnDataRemoved(uid, data);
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
				Remove(MonthCardData.GetKey(list[i]), updateTime);
		}

		/// <summary>
		/// Returns null when no card is stored for the uid.
		/// </summary>
		public MonthCardData Get(long uid)
		{
			MonthCardData data;
			_datas.TryGetValue(uid, out data);
			return data;
		}
	}
}
