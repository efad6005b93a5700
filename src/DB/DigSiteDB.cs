using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the dig sites the server reports ("dig_site"), keyed by dig site id.
	/// </summary>
	public class DigSiteDB
	{
		Dictionary<long, DigSiteData> _datas = new Dictionary<long, DigSiteData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(DigSiteData), _datas.Count);
		}

		void Publish_OnDataChanged(long digSiteId, DigSiteData data)
		{
		}


		void Publish_OnDataCreate(long digSiteId, DigSiteData data)
		{
			Publish_OnDataChanged(digSiteId, data);
		}

		void Publish_OnDataUpdate(long digSiteId, DigSiteData data)
		{
			Publish_OnDataChanged(digSiteId, data);
		}

		void Publish_OnDataRemove(long digSiteId, DigSiteData data)
		{
			Publish_OnDataChanged(digSiteId, data);
		}

		void Publish_OnDataRemoved(long digSiteId, DigSiteData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			DigSiteData tmpData = new DigSiteData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long digSiteId = tmpData.DigSiteId;
			if (digSiteId == default(long) || _datas.ContainsKey(digSiteId))
				return false;
			_datas.Add(digSiteId, tmpData);
			Publish_OnDataCreate(digSiteId, tmpData);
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

			long digSiteId = DigSiteData.GetKey(properties);
			if (digSiteId == default(long))
				return false;

			DigSiteData data;
			if (!_datas.TryGetValue(digSiteId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(digSiteId, data);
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

		public bool Remove(long digSiteId, long updateTime)
		{
			DigSiteData data;
			if (digSiteId == default(long) || !_datas.TryGetValue(digSiteId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(digSiteId, data);
			_datas.Remove(digSiteId);
			Publish_OnDataRemoved(digSiteId, data);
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
				Remove(DigSiteData.GetKey(list[i]), updateTime);
		}

		public DigSiteData Get(long digSiteId)
		{
			DigSiteData data;
			_datas.TryGetValue(digSiteId, out data);
			return data;
		}
	}
}
