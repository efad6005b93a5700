/*
 * Holds the player's consumable stacks in a dictionary keyed by item config id and notifies
 * listeners by item id. Rows enter through UpdateDatas, which passes each one to Update. Update
 * reads item_id before decoding, then either decodes into the stored stack or builds a new one
 * through Add. RemoveDatas and Remove drop stacks whose update time passes CheckUpdateTime.
 * Creation has its own event, and onDataRemoved fires after the stack has left the dictionary.
 * GetQuantity and GetCooldownQuantity read the stored stacks, and the cooldown count is checked
 * against the server clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the consumable items the player owns ("user_consumable"), keyed by the item's config id.
	/// </summary>
	public class ConsumableItemsDB
	{
		Dictionary<long, ConsumableItemData> _datas = new Dictionary<long, ConsumableItemData>();

		/// <summary>
		/// Follows each create, update and pre-removal event, but not onDataRemoved.
		/// </summary>
		public event Action<long> onDataChanged;
		public event Action<long> onDataCreated;
		public event Action<long> onDataUpdated;
		public event Action<long> onDataRemove;
		/// <summary>
		/// Fires after the stack is gone, so Get returns null inside its handlers.
		/// </summary>
		public event Action<long> onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(ConsumableItemData), _datas.Count);
		}

		void Publish_OnDataChanged(long itemId, ConsumableItemData data)
		{
			if (onDataChanged != null)
				onDataChanged(itemId);
		}


		void Publish_OnDataCreate(long itemId, ConsumableItemData data)
		{
			if (onDataCreated != null)
				onDataCreated(itemId);
			Publish_OnDataChanged(itemId, data);
		}

		void Publish_OnDataUpdate(long itemId, ConsumableItemData data)
		{
			if (onDataUpdated != null)
				onDataUpdated(itemId);
			Publish_OnDataChanged(itemId, data);
		}

		void Publish_OnDataRemove(long itemId, ConsumableItemData data)
		{
			if (onDataRemove != null)
				onDataRemove(itemId);
			Publish_OnDataChanged(itemId, data);
		}

		void Publish_OnDataRemoved(long itemId, ConsumableItemData data)
		{
			if (onDataRemoved != null)
				onDataRemoved(itemId);
		}

		bool Add(Hashtable properties, long updateTime)
		{
			ConsumableItemData tmpData = new ConsumableItemData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long itemId = tmpData.internalId;
			// Item id 0 marks a row without a key. A duplicate id is refused, so Add never
			// overwrites a stored stack.
			if (itemId == default(long) || _datas.ContainsKey(itemId))
				return false;
			_datas.Add(itemId, tmpData);
			Publish_OnDataCreate(itemId, tmpData);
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

			// Read before decoding, so rows without a usable item id are ignored and build
			// nothing.
			long itemId = ConsumableItemData.GetKey(properties);
			if (itemId == default(long))
				return false;

			ConsumableItemData data;
			if (!_datas.TryGetValue(itemId, out data))
				return Add(properties, updateTime);
			// No update event when the time check refuses the row or no field reported a change.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(itemId, data);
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

		public bool Remove(long itemId, long updateTime)
		{
			ConsumableItemData data;
			// Uses the same update-time check as decoding, so a refused time leaves the stack in
			// place.
			if (itemId == default(long) || !_datas.TryGetValue(itemId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Fired while the stack is still stored, so handlers can read its last quantity.
			Publish_OnDataRemove(itemId, data);
			_datas.Remove(itemId);
			Publish_OnDataRemoved(itemId, data);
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
				Remove(ConsumableItemData.GetKey(list[i]), updateTime);
		}

		public ConsumableItemData Get(long itemId)
		{
			ConsumableItemData data;
			_datas.TryGetValue(itemId, out data);
			return data;
		}

		/// <summary>
		/// This is the live dictionary, so callers that change it bypass the events.
		/// </summary>
		public Dictionary<long, ConsumableItemData> Datas
		{
			get { return _datas; }
		}

		/// <summary>
		/// How many of the item the player owns.
		/// </summary>
		public long GetQuantity(long itemId)
		{
			ConsumableItemData data = Get(itemId);
			// An item with no stored stack counts as 0.
			return data != null ? data.quantity : 0;
		}

		/// <summary>
		/// How many of the item are still in their trading-hall sell cooldown.
		/// </summary>
		public long GetCooldownQuantity(long itemId)
		{
			ConsumableItemData data = Get(itemId);
			if (data == null)
				return 0;
			long count = 0;
			// Batches whose end time is now or later still count. For example, at time 1000,
			// batches {999: 2, 1000: 3, 1500: 4} give 3 + 4 = 7.
			long now = NetServerTime.inst.ServerTimestamp;
			for (int i = 0; i < data.SellCooldownTimeList.Count; ++i)
			{
				// Each entry is checked, although the list is sorted by end time at decoding.
				if (data.SellCooldownTimeList[i].Key >= now)
					count += data.SellCooldownTimeList[i].Value;
			}
			return count;
		}
	}
}
