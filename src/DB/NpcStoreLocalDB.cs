/*
 * Stores NPC store offers by slot id, fed by server payloads through UpdateDatas and RemoveDatas.
 * Update decodes into an existing offer or creates one through Add, and each offer's timestamp
 * check decides whether a payload applies. The publish hooks form a chain that ends in an empty
 * handler, and the class exposes no events, so changes are not announced outside it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the offers of the player's NPC store ("user_npc_store"), keyed by slot.
	/// </summary>
	public class NpcStoreLocalDB
	{
		Dictionary<long, NpcStoreData> _datas = new Dictionary<long, NpcStoreData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(NpcStoreData), _datas.Count);
		}

		void Publish_OnDataChanged(long slotId, NpcStoreData data)
		{
		}


		void Publish_OnDataCreate(long slotId, NpcStoreData data)
		{
			Publish_OnDataChanged(slotId, data);
		}

		void Publish_OnDataUpdate(long slotId, NpcStoreData data)
		{
			Publish_OnDataChanged(slotId, data);
		}

		void Publish_OnDataRemove(long slotId, NpcStoreData data)
		{
			Publish_OnDataChanged(slotId, data);
		}

		void Publish_OnDataRemoved(long slotId, NpcStoreData data)
		{
		}

		/// <summary>
		/// The offer is decoded first to learn its slot; slot 0 or a slot already stored means the
		/// new offer is dropped.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			NpcStoreData tmpData = new NpcStoreData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long slotId = tmpData.SlotId;
			if (slotId == default(long) || _datas.ContainsKey(slotId))
				return false;
			_datas.Add(slotId, tmpData);
			Publish_OnDataCreate(slotId, tmpData);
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

			long slotId = NpcStoreData.GetKey(properties);
			// Slot 0 marks a payload without a usable key.
			if (slotId == default(long))
				return false;

			NpcStoreData data;
			// An unknown slot goes to Add, so the result then tells whether the new offer was
			// stored.
			if (!_datas.TryGetValue(slotId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(slotId, data);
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

		public bool Remove(long slotId, long updateTime)
		{
			NpcStoreData data;
			// Fails for slot 0, an unknown slot, or when the offer's timestamp check rejects
			// updateTime; the offer then stays.
			if (slotId == default(long) || !_datas.TryGetValue(slotId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(slotId, data);
			_datas.Remove(slotId);
			Publish_OnDataRemoved(slotId, data);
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
			// Each element is turned into a slot id by the shared key helper; one yielding 0 is
			// skipped by Remove.
			for (int i = 0, count = list.Count; i < count; ++i)
				Remove(NpcStoreData.GetKey(list[i]), updateTime);
		}

		/// <summary>
		/// Returns null when the slot holds no offer.
		/// </summary>
		public NpcStoreData Get(long slotId)
		{
			NpcStoreData data;
			_datas.TryGetValue(slotId, out data);
			return data;
		}
	}
}
