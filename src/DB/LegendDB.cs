using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the local player's legends, keyed by legend config id, and the number of legend slots the
	/// player has. Fed from the login's "user_legend" section and the legend list reply
	/// ({"legends": [rows], "slot_num": n}), and from the rows of later replies.
	/// </summary>
	public class LegendDB
	{
		Dictionary<long, LegendData> _datas = new Dictionary<long, LegendData>();
		int _slotNum;

		public event Action<long> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(LegendData), _datas.Count);
		}

		void Publish_OnDataChanged(long legendId, LegendData data)
		{
			if (onDataChanged != null)
				onDataChanged(legendId);
		}


		void Publish_OnDataCreate(long legendId, LegendData data)
		{
			Publish_OnDataChanged(legendId, data);
		}

		void Publish_OnDataUpdate(long legendId, LegendData data)
		{
			Publish_OnDataChanged(legendId, data);
		}

		void Publish_OnDataRemove(long legendId, LegendData data)
		{
			Publish_OnDataChanged(legendId, data);
		}

		void Publish_OnDataRemoved(long legendId, LegendData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			LegendData tmpData = new LegendData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long legendId = tmpData.LegendID;
			if (legendId == default(long) || _datas.ContainsKey(legendId))
				return false;
			_datas.Add(legendId, tmpData);
			Publish_OnDataCreate(legendId, tmpData);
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

			long legendId = LegendData.GetKey(properties);
			if (legendId == default(long))
				return false;

			LegendData data;
			if (!_datas.TryGetValue(legendId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(legendId, data);
			return true;
		}

		public void UpdateDatas(object orgDatas, long updateTime)
		{
			Hashtable reply = orgDatas as Hashtable;
			if (reply != null && reply.ContainsKey(LEGENDS))
			{
				DatabaseTools.UpdateData(reply, SLOT_NUM, ref _slotNum);
				orgDatas = reply[LEGENDS];
			}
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

		public bool Remove(long legendId, long updateTime)
		{
			LegendData data;
			if (legendId == default(long) || !_datas.TryGetValue(legendId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(legendId, data);
			_datas.Remove(legendId);
			Publish_OnDataRemoved(legendId, data);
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
				Remove(LegendData.GetKey(list[i]), updateTime);
		}

		public LegendData Get(long legendId)
		{
			LegendData data;
			_datas.TryGetValue(legendId, out data);
			return data;
		}

		const string LEGENDS = "legends";
		const string SLOT_NUM = "slot_num";

		public Dictionary<long, LegendData> Datas
		{
			get { return _datas; }
		}

		public LegendData GetLegend(long legendId)
		{
			return Get(legendId);
		}

		public LegendData GetLegendDataByLegendID(long legendId)
		{
			return Get(legendId);
		}

		/// <summary>
		/// Legend slots the player has.
		/// </summary>
		public int GetSlotNum()
		{
			return _slotNum;
		}

		public List<LegendData> GetTotalUnderRecruitLegends()
		{
			return new List<LegendData>(_datas.Values);
		}

		/// <summary>
		/// The legends in the given status: 0 idle, 1 marching, 2 standing guard.
		/// </summary>
		public List<LegendData> GetCurrentLegend(int status)
		{
			List<LegendData> result = new List<LegendData>();
			foreach (LegendData data in _datas.Values)
			{
				if (data.Status == status)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// The player has recruited the legend.
		/// </summary>
		public bool CheckLegendIsUnderRecruit(long legendId)
		{
			return _datas.ContainsKey(legendId);
		}

		public bool CheckLegendIsMarching(long legendId)
		{
			LegendData data = Get(legendId);
			return data != null && data.Status == 1;
		}

		/// <summary>
		/// The legend is recruited and idle, so it may be dismissed.
		/// </summary>
		public bool CheckLegendIsAviable(long legendId)
		{
			LegendData data = Get(legendId);
			return data != null && data.Status == 0;
		}

		/// <summary>
		/// Every slot holds a legend.
		/// </summary>
		public bool IsMaxLegendCount()
		{
			return _datas.Count >= _slotNum;
		}

		/// <summary>
		/// No more slots can be bought.
		/// </summary>
		public bool IsMaxSlot()
		{
			return _slotNum >= ConfigManager.inst.DB_LegendSlots.GetTotalNum();
		}
	}
}
