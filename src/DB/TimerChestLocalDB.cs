/*
 * Mirrors the player's timed chests in memory, keyed by chest id. UpdateDatas and RemoveDatas
 * unpack payload lists and pass each entry to Update or Remove. Update refreshes the stored
 * TimerChestData in place or lets Add decode and store a new one. All publish hooks end in empty
 * methods, so changes reach no listener and callers read state through Get.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's timed chests ("user_timer_chest"), keyed by chest id.
	/// </summary>
	public class TimerChestLocalDB
	{
		Dictionary<long, TimerChestData> _datas = new Dictionary<long, TimerChestData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(TimerChestData), _datas.Count);
		}

		void Publish_OnDataChanged(long chestId, TimerChestData data)
		{
		}


		void Publish_OnDataCreate(long chestId, TimerChestData data)
		{
			Publish_OnDataChanged(chestId, data);
		}

		void Publish_OnDataUpdate(long chestId, TimerChestData data)
		{
			Publish_OnDataChanged(chestId, data);
		}

		void Publish_OnDataRemove(long chestId, TimerChestData data)
		{
			Publish_OnDataChanged(chestId, data);
		}

		void Publish_OnDataRemoved(long chestId, TimerChestData data)
		{
		}

		/// <summary>
		/// The id comes from the decoded object, not from the payload. An id of 0, or one already
		/// stored, leaves the dictionary unchanged.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			TimerChestData tmpData = new TimerChestData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long chestId = tmpData.ChestId;
			if (chestId == default(long) || _datas.ContainsKey(chestId))
				return false;
			_datas.Add(chestId, tmpData);
			Publish_OnDataCreate(chestId, tmpData);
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

			// An id of 0 is treated as missing, so such rows are never stored.
			long chestId = TimerChestData.GetKey(properties);
			if (chestId == default(long))
				return false;

			TimerChestData data;
			if (!_datas.TryGetValue(chestId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(chestId, data);
			return true;
		}

		public void UpdateDatas(object orgDatas, long updateTime)
		{
			// A lone Hashtable is also accepted; anything else that is not an ArrayList is
			// ignored.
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

		public bool Remove(long chestId, long updateTime)
		{
			TimerChestData data;
			// A removal is refused for id 0, for an unknown id, or when the stored row's
			// update-time check rejects updateTime.
			if (chestId == default(long) || !_datas.TryGetValue(chestId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(chestId, data);
			_datas.Remove(chestId);
			Publish_OnDataRemoved(chestId, data);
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
				Remove(TimerChestData.GetKey(list[i]), updateTime);
		}

		public TimerChestData Get(long chestId)
		{
			TimerChestData data;
			// Returns null for an unknown id.
			_datas.TryGetValue(chestId, out data);
			return data;
		}
	}
}
