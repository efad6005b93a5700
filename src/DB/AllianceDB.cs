using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliances the server reports ("alliance"), the player's own and the others it has
	/// seen, keyed by alliance id.
	/// </summary>
	public class AllianceDB
	{
		Dictionary<long, AllianceData> _datas = new Dictionary<long, AllianceData>();

		public event Action<long> onDataChanged;
		public event Action<long> onDataUpdate;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceData), _datas.Count);
		}

		void Publish_OnDataChanged(long allianceId, AllianceData data)
		{
			if (onDataChanged != null)
				onDataChanged(allianceId);
		}

		/// <summary>
		/// Tells the screens that a row changed on the client side.
		/// </summary>
		public void Publish_OnDataChanged(long allianceId)
		{
			Publish_OnDataChanged(allianceId, Get(allianceId));
		}


		void Publish_OnDataCreate(long allianceId, AllianceData data)
		{
			Publish_OnDataChanged(allianceId, data);
		}

		void Publish_OnDataUpdate(long allianceId, AllianceData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(allianceId);
			Publish_OnDataChanged(allianceId, data);
		}

		void Publish_OnDataRemove(long allianceId, AllianceData data)
		{
			Publish_OnDataChanged(allianceId, data);
		}

		void Publish_OnDataRemoved(long allianceId, AllianceData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceData tmpData = new AllianceData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long allianceId = tmpData.allianceId;
			if (allianceId == default(long) || _datas.ContainsKey(allianceId))
				return false;
			_datas.Add(allianceId, tmpData);
			Publish_OnDataCreate(allianceId, tmpData);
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

			long allianceId = AllianceData.GetKey(properties);
			if (allianceId == default(long))
				return false;

			AllianceData data;
			if (!_datas.TryGetValue(allianceId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(allianceId, data);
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

		public bool Remove(long allianceId, long updateTime)
		{
			AllianceData data;
			if (allianceId == default(long) || !_datas.TryGetValue(allianceId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(allianceId, data);
			_datas.Remove(allianceId);
			Publish_OnDataRemoved(allianceId, data);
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
				Remove(AllianceData.GetKey(list[i]), updateTime);
		}

		public AllianceData Get(long allianceId)
		{
			AllianceData data;
			_datas.TryGetValue(allianceId, out data);
			return data;
		}
	}
}
