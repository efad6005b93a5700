using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the kings of the hall of kings ("hall_of_king"), keyed by id.
	/// </summary>
	public class HallOfKingDB
	{
		Dictionary<long, HallOfKingData> _datas = new Dictionary<long, HallOfKingData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(HallOfKingData), _datas.Count);
		}

		void Publish_OnDataChanged(long id, HallOfKingData data)
		{
		}


		void Publish_OnDataCreate(long id, HallOfKingData data)
		{
			Publish_OnDataChanged(id, data);
		}

		void Publish_OnDataUpdate(long id, HallOfKingData data)
		{
			Publish_OnDataChanged(id, data);
		}

		void Publish_OnDataRemove(long id, HallOfKingData data)
		{
			Publish_OnDataChanged(id, data);
		}

		void Publish_OnDataRemoved(long id, HallOfKingData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			HallOfKingData tmpData = new HallOfKingData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long id = tmpData.Id;
			if (id == default(long) || _datas.ContainsKey(id))
				return false;
			_datas.Add(id, tmpData);
			Publish_OnDataCreate(id, tmpData);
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

			long id = HallOfKingData.GetKey(properties);
			if (id == default(long))
				return false;

			HallOfKingData data;
			if (!_datas.TryGetValue(id, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(id, data);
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

		public bool Remove(long id, long updateTime)
		{
			HallOfKingData data;
			if (id == default(long) || !_datas.TryGetValue(id, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(id, data);
			_datas.Remove(id);
			Publish_OnDataRemoved(id, data);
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
				Remove(HallOfKingData.GetKey(list[i]), updateTime);
		}

		/// <summary>
		/// Every king of the hall, keyed by id (the hall of kings lists them).
		/// </summary>
		public Dictionary<long, HallOfKingData> Datas
		{
			get { return _datas; }
		}

		public HallOfKingData Get(long id)
		{
			HallOfKingData data;
			_datas.TryGetValue(id, out data);
			return data;
		}
	}
}
