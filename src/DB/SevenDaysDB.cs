using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the days of the seven-day event ("seven_days"), keyed by day (1 to 7).
	/// </summary>
	public class SevenDaysDB
	{
		Dictionary<long, SevenDaysData> _datas = new Dictionary<long, SevenDaysData>();

		public event Action<long> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(SevenDaysData), _datas.Count);
		}

		void Publish_OnDataChanged(long day, SevenDaysData data)
		{
			if (onDataChanged != null)
				onDataChanged(day);
		}


		void Publish_OnDataCreate(long day, SevenDaysData data)
		{
			Publish_OnDataChanged(day, data);
		}

		void Publish_OnDataUpdate(long day, SevenDaysData data)
		{
			Publish_OnDataChanged(day, data);
		}

		void Publish_OnDataRemove(long day, SevenDaysData data)
		{
			Publish_OnDataChanged(day, data);
		}

		void Publish_OnDataRemoved(long day, SevenDaysData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			SevenDaysData tmpData = new SevenDaysData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long day = tmpData.day;
			if (day == default(long) || _datas.ContainsKey(day))
				return false;
			_datas.Add(day, tmpData);
			Publish_OnDataCreate(day, tmpData);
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

			long day = SevenDaysData.GetKey(properties);
			if (day == default(long))
				return false;

			SevenDaysData data;
			if (!_datas.TryGetValue(day, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(day, data);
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

		public bool Remove(long day, long updateTime)
		{
			SevenDaysData data;
			if (day == default(long) || !_datas.TryGetValue(day, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(day, data);
			_datas.Remove(day);
			Publish_OnDataRemoved(day, data);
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
				Remove(SevenDaysData.GetKey(list[i]), updateTime);
		}

		public SevenDaysData Get(long day)
		{
			SevenDaysData data;
			_datas.TryGetValue(day, out data);
			return data;
		}

		public int TotalDays
		{
			get { return _datas.Count; }
		}

		public SevenDaysData GetSevenDaysData(long day)
		{
			return Get(day);
		}

		/// <summary>
		/// The day running now; the last day once the event is over, 0 before it starts.
		/// </summary>
		public int GetCurrentDay()
		{
			int current = 0;
			foreach (SevenDaysData data in _datas.Values)
			{
				if (data.IsStart && data.day > current)
					current = data.day;
			}
			return current;
		}

		public bool IsFinih(long day)
		{
			SevenDaysData data = Get(day);
			return data != null && data.IsFinish;
		}

		/// <summary>
		/// How many of the store item can still be bought on the day.
		/// </summary>
		public long GetSaleItemDataRemain(long day, long itemId, long maxCount)
		{
			SevenDaysData data = Get(day);
			long remain = maxCount - (data != null ? data.GetBought(itemId) : 0);
			return remain > 0 ? remain : 0;
		}
	}
}
