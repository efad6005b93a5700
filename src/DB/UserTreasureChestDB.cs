/*
 * Stores treasure chest rows in a dictionary keyed by chest id and keeps it in step with server
 * pushes. UpdateDatas and Update create or refresh rows, RemoveDatas and Remove drop them, and Get
 * and GetAllCanSendUserChest read them. Chests of several owners can sit here together, told apart
 * by their Uid. Every create, update and remove raises onDataChanged with the row itself, so a
 * handler receives a removed chest's data as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the players' treasure chests ("user_treasure_chest"), keyed by chest id.
	/// </summary>
	public class UserTreasureChestDB
	{
		Dictionary<long, UserTreasureChestData> _datas = new Dictionary<long, UserTreasureChestData>();

		/// <summary>
		/// Carries the row rather than the key, so handlers need no lookup.
		/// </summary>
		public event Action<UserTreasureChestData> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(UserTreasureChestData), _datas.Count);
		}

		void Publish_OnDataChanged(long chestId, UserTreasureChestData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long chestId, UserTreasureChestData data)
		{
			Publish_OnDataChanged(chestId, data);
		}

		void Publish_OnDataUpdate(long chestId, UserTreasureChestData data)
		{
			Publish_OnDataChanged(chestId, data);
		}

		void Publish_OnDataRemove(long chestId, UserTreasureChestData data)
		{
			Publish_OnDataChanged(chestId, data);
		}

		void Publish_OnDataRemoved(long chestId, UserTreasureChestData data)
		{
		}

		/// <summary>
		/// A payload that decodes to chest id 0, or to an id already stored, is dropped without an
		/// event.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			UserTreasureChestData tmpData = new UserTreasureChestData();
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

			long chestId = UserTreasureChestData.GetKey(properties);
			if (chestId == default(long))
				return false;

			UserTreasureChestData data;
			if (!_datas.TryGetValue(chestId, out data))
				return Add(properties, updateTime);
			// No event is raised when Decode reports no change or rejects the updateTime.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(chestId, data);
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

		public bool Remove(long chestId, long updateTime)
		{
			UserTreasureChestData data;
			if (chestId == default(long) || !_datas.TryGetValue(chestId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Raised before removal, so Get still returns the chest during the handler.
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
				Remove(UserTreasureChestData.GetKey(list[i]), updateTime);
		}

		public UserTreasureChestData Get(long chestId)
		{
			UserTreasureChestData data;
			_datas.TryGetValue(chestId, out data);
			return data;
		}

		/// <summary>
		/// How many of the player's chests can still be sent to the alliance.
		/// </summary>
		public int GetAllCanSendUserChest(long uid)
		{
			// Counts rather than lists. For example, three chests of that uid with one Sent gives
			// 2; Opened is not considered.
			int count = 0;
			foreach (UserTreasureChestData data in _datas.Values)
			{
				if (data.Uid == uid && !data.Sent)
					++count;
			}
			return count;
		}
	}
}
