using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the dragon knights of the local player and of the players fought ("dragon_knight"), keyed
	/// by uid.
	/// </summary>
	public class DragonKnightDB
	{
		Dictionary<long, DragonKnightData> _datas = new Dictionary<long, DragonKnightData>();

		public event Action<DragonKnightData> onDataChanged;
		public event Action<DragonKnightData> onDataUpdate;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(DragonKnightData), _datas.Count);
		}

		void Publish_OnDataChanged(long uid, DragonKnightData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long uid, DragonKnightData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataUpdate(long uid, DragonKnightData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemove(long uid, DragonKnightData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemoved(long uid, DragonKnightData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			DragonKnightData tmpData = new DragonKnightData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long uid = tmpData.UserId;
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

			long uid = DragonKnightData.GetKey(properties);
			if (uid == default(long))
				return false;

			DragonKnightData data;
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
			DragonKnightData data;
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
				Remove(DragonKnightData.GetKey(list[i]), updateTime);
		}

		public DragonKnightData Get(long uid)
		{
			DragonKnightData data;
			_datas.TryGetValue(uid, out data);
			return data;
		}

		/// <summary>
		/// The knight of the player uid; 0 stands for the local player.
		/// </summary>
		public DragonKnightData GetDragonKnightData(long uid)
		{
			return Get(uid == 0 ? PlayerData.inst.uid : uid);
		}

		/// <summary>
		/// Takes spirit from the knight ahead of the server; false when it has too little.
		/// </summary>
		public bool CostSpirit(long uid, long spirit)
		{
			DragonKnightData data = GetDragonKnightData(uid);
			if (data == null || data.Spirit < spirit)
				return false;
			data.Spirit -= spirit;
			Publish_OnDataUpdate(data.UserId, data);
			return true;
		}
	}
}
