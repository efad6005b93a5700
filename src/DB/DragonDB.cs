/*
 * Holds DragonData rows by owner uid and applies server payloads to them. UpdateDatas and
 * RemoveDatas walk a list and pass each entry to Update or Remove. Update decodes into the stored
 * row, or builds a new one through Add when the key is unknown. A key of 0 is refused everywhere.
 * Every create, update and remove raises onDataChanged with the uid.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the dragons of the local player and of the players looked at ("user_dragon"), keyed by
	/// owner uid.
	/// </summary>
	public class DragonDB
	{
		Dictionary<long, DragonData> _datas = new Dictionary<long, DragonData>();

		public event Action<long> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(DragonData), _datas.Count);
		}

		void Publish_OnDataChanged(long uid, DragonData data)
		{
			if (onDataChanged != null)
				onDataChanged(uid);
		}


		void Publish_OnDataCreate(long uid, DragonData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataUpdate(long uid, DragonData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemove(long uid, DragonData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemoved(long uid, DragonData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			DragonData tmpData = new DragonData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long uid = tmpData.Uid;
			// The key is read again from the decoded row, so a row whose Decode leaves Uid at 0 is
			// dropped, and a duplicate never replaces a stored row.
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

			long uid = DragonData.GetKey(properties);
			if (uid == default(long))
				return false;

			DragonData data;
			// Unknown keys go to Add, which decodes a fresh row; known rows decode in place.
			if (!_datas.TryGetValue(uid, out data))
				return Add(properties, updateTime);
			// When Decode returns false, no update event fires.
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
			DragonData data;
			// A row is dropped only when its CheckUpdateTime accepts the given time.
			if (uid == default(long) || !_datas.TryGetValue(uid, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Listeners hear of the removal while Get still returns the row.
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
				Remove(DragonData.GetKey(list[i]), updateTime);
		}

		public DragonData Get(long uid)
		{
			DragonData data;
			// A missing uid leaves data at its default.
			_datas.TryGetValue(uid, out data);
			return data;
		}

		public Dictionary<long, DragonData> Datas
		{
			// The stored dictionary itself is handed out, so changes made through it raise no
			// events.
			get { return _datas; }
		}
	}
}
