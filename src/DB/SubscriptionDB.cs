/*
 * Mirrors the player's subscription rows in memory, keyed by subscription id. UpdateDatas and
 * RemoveDatas take payload lists and pass each entry to Update or Remove. Update refreshes an
 * existing SubscriptionData in place or lets Add build and store a new one. The publish hooks mark
 * where create, update and removal happen, but all of them end in empty methods, so no listener is
 * told.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's subscriptions ("subscription"), keyed by subscription id.
	/// </summary>
	public class SubscriptionDB
	{
		Dictionary<long, SubscriptionData> _datas = new Dictionary<long, SubscriptionData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(SubscriptionData), _datas.Count);
		}

		void Publish_OnDataChanged(long subscriptionId, SubscriptionData data)
		{
		}


		void Publish_OnDataCreate(long subscriptionId, SubscriptionData data)
		{
			Publish_OnDataChanged(subscriptionId, data);
		}

		void Publish_OnDataUpdate(long subscriptionId, SubscriptionData data)
		{
			Publish_OnDataChanged(subscriptionId, data);
		}

		void Publish_OnDataRemove(long subscriptionId, SubscriptionData data)
		{
			Publish_OnDataChanged(subscriptionId, data);
		}

		void Publish_OnDataRemoved(long subscriptionId, SubscriptionData data)
		{
		}

		/// <summary>
		/// Decodes into a fresh object first and takes the id from its decoded fields. An id of 0,
		/// or one already stored, rejects the row.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			SubscriptionData tmpData = new SubscriptionData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long subscriptionId = tmpData.SubscriptionId;
			if (subscriptionId == default(long) || _datas.ContainsKey(subscriptionId))
				return false;
			_datas.Add(subscriptionId, tmpData);
			Publish_OnDataCreate(subscriptionId, tmpData);
			return true;
		}

		/// <summary>
		/// Refreshes the row the payload names, or adds it when it is new.
		/// </summary>
		public bool Update(object orgData, long updateTime)
		{
			// Entries that are not Hashtables are skipped, and so are rows whose id reads as 0.
			Hashtable properties = orgData as Hashtable;
			if (properties == null)
				return false;

			long subscriptionId = SubscriptionData.GetKey(properties);
			if (subscriptionId == default(long))
				return false;

			SubscriptionData data;
			if (!_datas.TryGetValue(subscriptionId, out data))
				return Add(properties, updateTime);
			// When Decode reports no change or refuses the update time, the row is left as it is
			// and false is returned.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(subscriptionId, data);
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
			// Each entry is handled on its own, so a refused entry does not stop the rest.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long subscriptionId, long updateTime)
		{
			SubscriptionData data;
			// Removal needs a non-zero id, a stored row, and the row's acceptance of updateTime.
			if (subscriptionId == default(long) || !_datas.TryGetValue(subscriptionId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(subscriptionId, data);
			_datas.Remove(subscriptionId);
			Publish_OnDataRemoved(subscriptionId, data);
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
				Remove(SubscriptionData.GetKey(list[i]), updateTime);
		}

		public SubscriptionData Get(long subscriptionId)
		{
			SubscriptionData data;
			_datas.TryGetValue(subscriptionId, out data);
			return data;
		}
	}
}
