/*
 * Mirrors vault rows in memory, keyed by uid, and gives quick access to the current player's own
 * vault. UpdateDatas and RemoveDatas pass payload entries to Update and Remove. Update refreshes
 * the stored TreasuryData in place or lets Add store a new one. onDataUpdate fires with the row
 * itself after a create or an update, and never on removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the vaults ("user_bank"), keyed by uid.
	/// </summary>
	public class TreasuryDB
	{
		Dictionary<long, TreasuryData> _datas = new Dictionary<long, TreasuryData>();

		/// <summary>
		/// Raised only after the row is stored and decoded, so listeners see the new values.
		/// </summary>
		public event Action<TreasuryData> onDataUpdate;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(TreasuryData), _datas.Count);
		}

		void Publish_OnDataChanged(long uid, TreasuryData data)
		{
		}


		void Publish_OnDataCreate(long uid, TreasuryData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataUpdate(long uid, TreasuryData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemove(long uid, TreasuryData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemoved(long uid, TreasuryData data)
		{
		}

		/// <summary>
		/// The uid is read from the freshly decoded object. A uid of 0, or one already stored,
		/// stores nothing and raises no event.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			TreasuryData tmpData = new TreasuryData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long uid = tmpData.Uid;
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

			long uid = TreasuryData.GetKey(properties);
			if (uid == default(long))
				return false;

			TreasuryData data;
			if (!_datas.TryGetValue(uid, out data))
				return Add(properties, updateTime);
			// When Decode reports no change, onDataUpdate is not raised.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(uid, data);
			return true;
		}

		public void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			// A single Hashtable is also applied; other input that is not a list is dropped.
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
			TreasuryData data;
			// Removal needs a non-zero uid, a stored row, and the row's acceptance of updateTime.
			// Listeners are not told of it.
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
				Remove(TreasuryData.GetKey(list[i]), updateTime);
		}

		public TreasuryData Get(long uid)
		{
			TreasuryData data;
			_datas.TryGetValue(uid, out data);
			return data;
		}

		public TreasuryData GetTreasuryData()
		{
			// Looks up the row keyed by PlayerData.inst.uid, so it returns null until that row has
			// arrived.
			return Get(PlayerData.inst.uid);
		}
	}
}
