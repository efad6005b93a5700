using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's researches ("research"), keyed by research id.
	/// </summary>
	public class ResearchDB
	{
		Dictionary<long, ResearchData> _datas = new Dictionary<long, ResearchData>();

		public event Action<long> onDataChanged;
		public event Action<long> onDataRemove;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(ResearchData), _datas.Count);
		}

		void Publish_OnDataChanged(long researchId, ResearchData data)
		{
			if (onDataChanged != null)
				onDataChanged(researchId);
		}


		void Publish_OnDataCreate(long researchId, ResearchData data)
		{
			Publish_OnDataChanged(researchId, data);
		}

		void Publish_OnDataUpdate(long researchId, ResearchData data)
		{
			Publish_OnDataChanged(researchId, data);
		}

		void Publish_OnDataRemove(long researchId, ResearchData data)
		{
			if (onDataRemove != null)
				onDataRemove(researchId);
		}

		void Publish_OnDataRemoved(long researchId, ResearchData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			ResearchData tmpData = new ResearchData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long researchId = tmpData.researchId;
			if (researchId == default(long) || _datas.ContainsKey(researchId))
				return false;
			_datas.Add(researchId, tmpData);
			Publish_OnDataCreate(researchId, tmpData);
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

			long researchId = ResearchData.GetKey(properties);
			if (researchId == default(long))
				return false;

			ResearchData data;
			if (!_datas.TryGetValue(researchId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(researchId, data);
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

		public bool Remove(long researchId, long updateTime)
		{
			ResearchData data;
			if (researchId == default(long) || !_datas.TryGetValue(researchId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(researchId, data);
			_datas.Remove(researchId);
			// The change is told once the row is gone: ResearchManager reads the row to tell a
			// running research from a finished one.
			Publish_OnDataChanged(researchId, data);
			Publish_OnDataRemoved(researchId, data);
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
				Remove(ResearchData.GetKey(list[i]), updateTime);
		}

		public ResearchData Get(long researchId)
		{
			ResearchData data;
			_datas.TryGetValue(researchId, out data);
			return data;
		}

		public Dictionary<long, ResearchData> Datas
		{
			get { return _datas; }
		}
	}
}
