using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the cities the server reports ("city", "user_city"), keyed by city id, and finds a
	/// player's city by uid. onCityTroopChanged tells when the troops inside a city change.
	/// </summary>
	public class CityDB
	{
		Dictionary<long, CityData> _datas = new Dictionary<long, CityData>();
		public event Action<long> onCityTroopChanged;

		public event Action<long> onDataChanged;
		public event Action<long> onDataUpdate;
		public event Action<long> onDataRemove;
		public event Action onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(CityData), _datas.Count);
		}

		void Publish_OnDataChanged(long cityId, CityData data)
		{
			if (onDataChanged != null)
				onDataChanged(cityId);
		}


		void Publish_OnDataCreate(long cityId, CityData data)
		{
			Publish_OnDataChanged(cityId, data);
		}

		void Publish_OnDataUpdate(long cityId, CityData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(cityId);
			Publish_OnDataChanged(cityId, data);
		}

		void Publish_OnDataRemove(long cityId, CityData data)
		{
			if (onDataRemove != null)
				onDataRemove(cityId);
			Publish_OnDataChanged(cityId, data);
		}

		void Publish_OnDataRemoved(long cityId, CityData data)
		{
			if (onDataRemoved != null)
				onDataRemoved();
		}

		bool Add(Hashtable properties, long updateTime)
		{
			CityData tmpData = new CityData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long cityId = tmpData.cityId;
			if (cityId == default(long) || _datas.ContainsKey(cityId))
				return false;
			_datas.Add(cityId, tmpData);
			if (onCityTroopChanged != null)
				onCityTroopChanged(cityId);
			Publish_OnDataCreate(cityId, tmpData);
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

			long cityId = CityData.GetKey(properties);
			if (cityId == default(long))
				return false;

			CityData data;
			if (!_datas.TryGetValue(cityId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			if (data.TroopsChanged && onCityTroopChanged != null)
				onCityTroopChanged(cityId);
			Publish_OnDataUpdate(cityId, data);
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

		public bool Remove(long cityId, long updateTime)
		{
			CityData data;
			if (cityId == default(long) || !_datas.TryGetValue(cityId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(cityId, data);
			_datas.Remove(cityId);
			Publish_OnDataRemoved(cityId, data);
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
				Remove(CityData.GetKey(list[i]), updateTime);
		}

		public CityData Get(long cityId)
		{
			CityData data;
			_datas.TryGetValue(cityId, out data);
			return data;
		}

		/// <summary>
		/// The city of the player uid, or null.
		/// </summary>
		public CityData GetByUid(long uid)
		{
			foreach (CityData data in _datas.Values)
			{
				if (data.uid == uid)
					return data;
			}
			return null;
		}
	

		/// <summary>
		/// The city standing at the tile, or null.
		/// </summary>
		public CityData Get(Coordinate location)
		{
			foreach (CityData data in _datas.Values)
			{
				if (data.cityLocation.Equals(location))
					return data;
			}
			return null;
		}
	}
}
