using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the researches of the player's alliance ("alliance_tech"), keyed by research id, and which
	/// one is researching or ready to.
	/// </summary>
	public class AllianceTechDB
	{
		Dictionary<long, AllianceTechData> _datas = new Dictionary<long, AllianceTechData>();

		public event Action<long> onDataChanged;
		public event Action<long> onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceTechData), _datas.Count);
		}

		void Publish_OnDataChanged(long researchId, AllianceTechData data)
		{
			if (onDataChanged != null)
				onDataChanged(researchId);
		}


		void Publish_OnDataCreate(long researchId, AllianceTechData data)
		{
			Publish_OnDataChanged(researchId, data);
		}

		void Publish_OnDataUpdate(long researchId, AllianceTechData data)
		{
			Publish_OnDataChanged(researchId, data);
		}

		void Publish_OnDataRemove(long researchId, AllianceTechData data)
		{
			Publish_OnDataChanged(researchId, data);
		}

		void Publish_OnDataRemoved(long researchId, AllianceTechData data)
		{
			if (onDataRemoved != null)
				onDataRemoved(researchId);
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceTechData tmpData = new AllianceTechData();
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

			long researchId = AllianceTechData.GetKey(properties);
			if (researchId == default(long))
				return false;

			AllianceTechData data;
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
			AllianceTechData data;
			if (researchId == default(long) || !_datas.TryGetValue(researchId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(researchId, data);
			_datas.Remove(researchId);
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
				Remove(AllianceTechData.GetKey(list[i]), updateTime);
		}

		public AllianceTechData Get(long researchId)
		{
			AllianceTechData data;
			_datas.TryGetValue(researchId, out data);
			return data;
		}

		/// <summary>
		/// The research being researched, or 0.
		/// </summary>
		public long researchingId
		{
			get
			{
				foreach (AllianceTechData data in _datas.Values)
				{
					if (data.jobId != 0)
						return data.researchId;
				}
				return 0;
			}
		}

		public long researchingJobId
		{
			get
			{
				AllianceTechData data = Get(researchingId);
				return data != null ? data.jobId : 0;
			}
		}

		/// <summary>
		/// A research whose donations are complete and that waits to be started, or 0.
		/// </summary>
		public long readyResearchId
		{
			get
			{
				foreach (AllianceTechData data in _datas.Values)
				{
					AllianceTechInfo info = data.info;
					if (data.jobId == 0 && info != null && info.TotalExp <= data.donation)
						return data.researchId;
				}
				return 0;
			}
		}

		/// <summary>
		/// The alliance's current research of the type (its highest level held: a finished research's
		/// next level comes before its own row goes), or null.
		/// </summary>
		public AllianceTechData GetCurAllicenTechByType(string type)
		{
			AllianceTechData current = null;
			foreach (AllianceTechData data in _datas.Values)
			{
				AllianceTechInfo info = data.info;
				if (info != null && info.ResearchType == type && (current == null || info.Level > current.info.Level))
					current = data;
			}
			return current;
		}

		/// <summary>
		/// For each research of the tier, the alliance's current level of it, or its first level.
		/// </summary>
		public List<long> GetAllianceTechIdListByTier(int tier)
		{
			List<AllianceTechInfo> infos = ConfigManager.inst.DB_AllianceTech.GetTechTypeByTier(tier);
			if (infos == null)
				return null;
			List<long> result = new List<long>();
			for (int i = 0; i < infos.Count; ++i)
			{
				AllianceTechData current = GetCurAllicenTechByType(infos[i].ResearchType);
				result.Add(current != null ? current.researchId : infos[i].internalId);
			}
			return result;
		}

		/// <summary>
		/// Forgets the researches, e.g. on leaving the alliance.
		/// </summary>
		public void Clear()
		{
			_datas.Clear();
		}
	}
}
