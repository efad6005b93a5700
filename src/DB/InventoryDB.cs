using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the equipment of one bag (the lord's or the dragon knight's) for the local player and the
	/// players looked at, keyed by the piece's id.
	/// </summary>
	public class InventoryDB
	{
		Dictionary<long, InventoryItemData> _datas = new Dictionary<long, InventoryItemData>();
		BagType _bagType;

		public event Action<long, long> onDataChanged;
		public event Action<long, long> onDataUpdated;
		public event Action<long, long> onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(InventoryItemData), _datas.Count);
		}

		void Publish_OnDataChanged(long itemId, InventoryItemData data)
		{
			if (onDataChanged != null)
				onDataChanged(data.uid, data.itemId);
		}


		void Publish_OnDataCreate(long itemId, InventoryItemData data)
		{
			Publish_OnDataChanged(itemId, data);
		}

		void Publish_OnDataUpdate(long itemId, InventoryItemData data)
		{
			if (onDataUpdated != null)
				onDataUpdated(data.uid, data.itemId);
			Publish_OnDataChanged(itemId, data);
		}

		void Publish_OnDataRemove(long itemId, InventoryItemData data)
		{
			Publish_OnDataChanged(itemId, data);
		}

		void Publish_OnDataRemoved(long itemId, InventoryItemData data)
		{
			if (onDataRemoved != null)
				onDataRemoved(data.uid, data.itemId);
		}

		bool Add(Hashtable properties, long updateTime)
		{
			InventoryItemData tmpData = new InventoryItemData { bagType = _bagType };
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long itemId = tmpData.itemId;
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

			long itemId = InventoryItemData.GetKey(properties);
			if (itemId == default(long))
				return false;

			InventoryItemData data;
			if (!_datas.TryGetValue(itemId, out data))
				return Add(properties, updateTime);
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
			InventoryItemData data;
			if (itemId == default(long) || !_datas.TryGetValue(itemId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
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
				Remove(InventoryItemData.GetKey(list[i]), updateTime);
		}

		public InventoryItemData Get(long itemId)
		{
			InventoryItemData data;
			_datas.TryGetValue(itemId, out data);
			return data;
		}

		public InventoryDB(BagType bagType)
		{
			_bagType = bagType;
		}

		public InventoryItemData GetByItemID(long uid, long itemId)
		{
			InventoryItemData data = Get(itemId);
			return data != null && data.uid == uid ? data : null;
		}

		public InventoryItemData GetMyItemByItemID(long itemId)
		{
			return GetByItemID(PlayerData.inst.uid, itemId);
		}

		/// <summary>
		/// The local player's first piece of the given equipment config, or null.
		/// </summary>
		public InventoryItemData GetMyItemByInternalID(long internalId)
		{
			long uid = PlayerData.inst.uid;
			foreach (InventoryItemData data in _datas.Values)
			{
				if (data.uid == uid && data.internalId == internalId)
					return data;
			}
			return null;
		}

		public bool HasMyEquipment(long internalId)
		{
			return GetMyItemByInternalID(internalId) != null;
		}

		public List<InventoryItemData> GetMyItemList()
		{
			List<InventoryItemData> result = new List<InventoryItemData>();
			long uid = PlayerData.inst.uid;
			foreach (InventoryItemData data in _datas.Values)
			{
				if (data.uid == uid)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// What the player uid wears.
		/// </summary>
		public List<InventoryItemData> GetEquippedItemsByID(long uid)
		{
			List<InventoryItemData> result = new List<InventoryItemData>();
			foreach (InventoryItemData data in _datas.Values)
			{
				if (data.uid == uid && data.isEquipped)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// The piece the player uid wears in the slot of the given equipment type, or null.
		/// </summary>
		public InventoryItemData GetEquippedItemByType(long uid, int equipmentType)
		{
			foreach (InventoryItemData data in _datas.Values)
			{
				if (data.uid != uid || !data.isEquipped)
					continue;
				ConfigEquipmentMainInfo info = data.equipment;
				if (info != null && info.type == equipmentType)
					return data;
			}
			return null;
		}
	

		/// <summary>
		/// Drops the pieces of other players, e.g. after leaving a view of another player.
		/// </summary>
		public void ClearThirdPartyInventory()
		{
			List<InventoryItemData> others = new List<InventoryItemData>();
			long uid = PlayerData.inst.uid;
			foreach (InventoryItemData data in _datas.Values)
			{
				if (data.uid != uid)
					others.Add(data);
			}
			for (int i = 0; i < others.Count; ++i)
				Remove(others[i].itemId, others[i].UpdateTime);
		}
	}
}
