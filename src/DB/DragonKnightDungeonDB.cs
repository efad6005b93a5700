/*
 * Keeps dragon knight dungeon rows in memory, keyed by the user id decoded from each row, and
 * tells listeners when rows arrive, change or leave. UpdateDatas and RemoveDatas take raw payloads
 * and hand each row to Update or Remove. Update decodes into the existing row, or else builds a
 * new one through Add. Each path fires its specific event first and onDataChanged after it.
 * Removal consults the row's CheckUpdateTime, so an older update time cannot drop a row.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the dragon knights' dungeon runs ("dragon_knight_dungeon"), keyed by uid.
	/// </summary>
	public class DragonKnightDungeonDB
	{
		Dictionary<long, DragonKnightDungeonData> _datas = new Dictionary<long, DragonKnightDungeonData>();

		/// <summary>
		/// Fires for creates, updates and removes alike, after any specific event.
		/// </summary>
		public event Action<DragonKnightDungeonData> onDataChanged;
		public event Action<DragonKnightDungeonData> onDataUpdate;
		public event Action<DragonKnightDungeonData> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(DragonKnightDungeonData), _datas.Count);
		}

		void Publish_OnDataChanged(long uid, DragonKnightDungeonData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long uid, DragonKnightDungeonData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataUpdate(long uid, DragonKnightDungeonData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemove(long uid, DragonKnightDungeonData data)
		{
			if (onDataRemove != null)
				onDataRemove(data);
			Publish_OnDataChanged(uid, data);
		}

		/// <summary>
		/// Runs after the row has left _datas and raises nothing here.
		/// </summary>
		void Publish_OnDataRemoved(long uid, DragonKnightDungeonData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			DragonKnightDungeonData tmpData = new DragonKnightDungeonData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long uid = tmpData.UserId;
			// The key is re-read from the decoded row; 0 or one already stored rejects the add.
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

			long uid = DragonKnightDungeonData.GetKey(properties);
			if (uid == default(long))
				return false;

			DragonKnightDungeonData data;
			if (!_datas.TryGetValue(uid, out data))
				return Add(properties, updateTime);
			// When Decode returns false nothing is published and the row keeps its old values.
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
			// The count is taken once before the loop; a non-table entry is skipped by Update.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long uid, long updateTime)
		{
			DragonKnightDungeonData data;
			// Unknown keys and rows whose CheckUpdateTime refuses the time stay put.
			if (uid == default(long) || !_datas.TryGetValue(uid, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Listeners run while the row is still in _datas, so Get still finds it.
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
				Remove(DragonKnightDungeonData.GetKey(list[i]), updateTime);
		}

		public DragonKnightDungeonData Get(long uid)
		{
			DragonKnightDungeonData data;
			_datas.TryGetValue(uid, out data);
			return data;
		}

		/// <summary>
		/// The run of the player uid; 0 stands for the local player.
		/// </summary>
		public DragonKnightDungeonData GetDragonKnightDungeonData(long uid = 0)
		{
			// 0 stands for PlayerData's local uid; any other value is looked up as given.
			return Get(uid == 0 ? PlayerData.inst.uid : uid);
		}
	}
}
