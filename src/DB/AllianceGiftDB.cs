/*
 * Caches the player's alliance gifts from server pushes and looks them up by gift id. UpdateDatas
 * and RemoveDatas take raw lists and route each entry through Update or Remove. Update either
 * refreshes an existing row through Decode or hands a new row to Add. Every change passes through
 * the Publish_ hooks, whose bodies here are empty, so other code sees the data only through Get
 * and Values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance gifts waiting for the player ("alliance_gift"), keyed by gift id.
	/// </summary>
	public class AllianceGiftDB
	{
		Dictionary<long, AllianceGiftData> _datas = new Dictionary<long, AllianceGiftData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceGiftData), _datas.Count);
		}

		void Publish_OnDataChanged(long giftId, AllianceGiftData data)
		{
		}


		void Publish_OnDataCreate(long giftId, AllianceGiftData data)
		{
			Publish_OnDataChanged(giftId, data);
		}

		void Publish_OnDataUpdate(long giftId, AllianceGiftData data)
		{
			Publish_OnDataChanged(giftId, data);
		}

		void Publish_OnDataRemove(long giftId, AllianceGiftData data)
		{
			Publish_OnDataChanged(giftId, data);
		}

		void Publish_OnDataRemoved(long giftId, AllianceGiftData data)
		{
		}

		/// <summary>
		/// Decodes into a fresh object first and re-reads the id from the decoded fields. A zero
		/// id, or one already stored, rejects the row, so a duplicate never replaces an existing
		/// gift.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			AllianceGiftData tmpData = new AllianceGiftData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long giftId = tmpData.GiftId;
			if (giftId == default(long) || _datas.ContainsKey(giftId))
				return false;
			_datas.Add(giftId, tmpData);
			Publish_OnDataCreate(giftId, tmpData);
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

			long giftId = AllianceGiftData.GetKey(properties);
			if (giftId == default(long))
				return false;

			AllianceGiftData data;
			// Unknown ids go to Add; known ids publish an update only when Decode returns true.
			if (!_datas.TryGetValue(giftId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(giftId, data);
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

		public bool Remove(long giftId, long updateTime)
		{
			AllianceGiftData data;
			// The stored row's CheckUpdateTime must accept updateTime; otherwise the row stays and
			// the method returns false.
			if (giftId == default(long) || !_datas.TryGetValue(giftId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// The remove hook runs while the row is still in _datas, and the removed hook runs
			// after it is gone.
			Publish_OnDataRemove(giftId, data);
			_datas.Remove(giftId);
			Publish_OnDataRemoved(giftId, data);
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
				Remove(AllianceGiftData.GetKey(list[i]), updateTime);
		}

		public AllianceGiftData Get(long giftId)
		{
			AllianceGiftData data;
			_datas.TryGetValue(giftId, out data);
			return data;
		}

		public List<AllianceGiftData> Values
		{
			// Returns a new list, so callers may sort or trim it without touching the store.
			get { return new List<AllianceGiftData>(_datas.Values); }
		}
	}
}
