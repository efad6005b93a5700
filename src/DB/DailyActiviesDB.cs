using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's daily activities ("daily_quest"): rows of activity progress, and a summary
	/// row {"point", "opened", "cb_opened"} with the points earned and the chests opened.
	/// </summary>
	public class DailyActiviesDB
	{
		Dictionary<long, DailyActivyData> _datas = new Dictionary<long, DailyActivyData>();
		int _point;
		List<long> _opened = new List<long>();
		List<long> _callbackOpened = new List<long>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(DailyActivyData), _datas.Count);
		}

		void Publish_OnDataChanged(long activyId, DailyActivyData data)
		{
		}


		void Publish_OnDataCreate(long activyId, DailyActivyData data)
		{
			Publish_OnDataChanged(activyId, data);
		}

		void Publish_OnDataUpdate(long activyId, DailyActivyData data)
		{
			Publish_OnDataChanged(activyId, data);
		}

		void Publish_OnDataRemove(long activyId, DailyActivyData data)
		{
			Publish_OnDataChanged(activyId, data);
		}

		void Publish_OnDataRemoved(long activyId, DailyActivyData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			DailyActivyData tmpData = new DailyActivyData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long activyId = tmpData.activyId;
			if (activyId == default(long) || _datas.ContainsKey(activyId))
				return false;
			_datas.Add(activyId, tmpData);
			Publish_OnDataCreate(activyId, tmpData);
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
			if (DecodeSummary(properties))
				return true;

			long activyId = DailyActivyData.GetKey(properties);
			if (activyId == default(long))
				return false;

			DailyActivyData data;
			if (!_datas.TryGetValue(activyId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(activyId, data);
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

		public bool Remove(long activyId, long updateTime)
		{
			DailyActivyData data;
			if (activyId == default(long) || !_datas.TryGetValue(activyId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(activyId, data);
			_datas.Remove(activyId);
			Publish_OnDataRemoved(activyId, data);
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
				Remove(DailyActivyData.GetKey(list[i]), updateTime);
		}

		public DailyActivyData Get(long activyId)
		{
			DailyActivyData data;
			_datas.TryGetValue(activyId, out data);
			return data;
		}

		const string POINT = "point";
		const string OPENED = "opened";
		const string CB_OPENED = "cb_opened";

		/// <summary>The points or the opened chests changed.</summary>
		public event Action onPointChanged;

		public int CurrentPoint
		{
			get { return _point; }
		}

		/// <summary>
		/// Whether the reward chest was opened today.
		/// </summary>
		public bool IsHadOpen(long rewardId)
		{
			return _opened.Contains(rewardId);
		}

		/// <summary>
		/// Whether the returning-player reward chest was opened.
		/// </summary>
		public bool IsCBHadOpen(long rewardId)
		{
			return _callbackOpened.Contains(rewardId);
		}

		/// <summary>
		/// Whether a chest the points reach is still closed.
		/// </summary>
		public bool HadReadyOpenChest()
		{
			foreach (DailyActiveRewardInfo info in ConfigManager.inst.DB_DailyActivies.GetTotalRewardList())
			{
				if (info.RequrieScore <= _point && !_opened.Contains(info.internalId))
					return true;
			}
			return false;
		}

		bool DecodeSummary(Hashtable data)
		{
			if (data == null || !(data.ContainsKey(POINT) || data.ContainsKey(OPENED) || data.ContainsKey(CB_OPENED)))
				return false;
			bool changed = DatabaseTools.UpdateData(data, POINT, ref _point);
			changed |= DatabaseTools.UpdateList(data, OPENED, _opened);
			changed |= DatabaseTools.UpdateList(data, CB_OPENED, _callbackOpened);
			if (changed && onPointChanged != null)
				onPointChanged();
			return true;
		}
	}
}
