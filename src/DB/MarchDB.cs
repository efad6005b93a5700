using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the marches the server reports ("march"), keyed by march id, with the lists of the local
	/// player's own marches and of other players' marches aimed at the player.
	/// </summary>
	public class MarchDB
	{
		Dictionary<long, MarchData> _datas = new Dictionary<long, MarchData>();
		public List<long> marchOwner = new List<long>();
		public List<long> othersMarch = new List<long>();

		public event Action<long> onDataChanged;
		public event Action<long> onDataCreate;
		public event Action<long> onDataUpdate;
		public event Action<long> onDataRemove;
		public event Action onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(MarchData), _datas.Count);
		}

		void Publish_OnDataChanged(long marchId, MarchData data)
		{
			if (onDataChanged != null)
				onDataChanged(marchId);
		}


		void Publish_OnDataCreate(long marchId, MarchData data)
		{
			if (onDataCreate != null)
				onDataCreate(marchId);
			Publish_OnDataChanged(marchId, data);
		}

		void Publish_OnDataUpdate(long marchId, MarchData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(marchId);
			Publish_OnDataChanged(marchId, data);
		}

		void Publish_OnDataRemove(long marchId, MarchData data)
		{
			if (onDataRemove != null)
				onDataRemove(marchId);
			Publish_OnDataChanged(marchId, data);
		}

		void Publish_OnDataRemoved(long marchId, MarchData data)
		{
			if (onDataRemoved != null)
				onDataRemoved();
		}

		bool Add(Hashtable properties, long updateTime)
		{
			MarchData tmpData = new MarchData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long marchId = tmpData.marchId;
			if (marchId == default(long) || _datas.ContainsKey(marchId))
				return false;
			_datas.Add(marchId, tmpData);
			if (tmpData.ownerUid == PlayerData.inst.uid)
				marchOwner.Add(marchId);
			else if (tmpData.targetUid == PlayerData.inst.uid)
				othersMarch.Add(marchId);
			Publish_OnDataCreate(marchId, tmpData);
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

			long marchId = MarchData.GetKey(properties);
			if (marchId == default(long))
				return false;

			MarchData data;
			if (!_datas.TryGetValue(marchId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(marchId, data);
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

		public bool Remove(long marchId, long updateTime)
		{
			MarchData data;
			if (marchId == default(long) || !_datas.TryGetValue(marchId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(marchId, data);
			_datas.Remove(marchId);
			marchOwner.Remove(marchId);
			othersMarch.Remove(marchId);
			Publish_OnDataRemoved(marchId, data);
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
				Remove(MarchData.GetKey(list[i]), updateTime);
		}

		/// <summary>
		/// A march job's trace names its march ("march_id"); the march timers read the march itself
		/// from the job ("marchId", "marchData"), so the job rows get them before their jobs are made.
		/// </summary>
		public void LinkJobs(object jobRows)
		{
			ArrayList list = jobRows as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				Hashtable trace = row != null ? row["trace"] as Hashtable : null;
				long marchId = 0;
				if (trace == null || !trace.ContainsKey("march_id") || !long.TryParse(trace["march_id"].ToString(), out marchId))
					continue;
				MarchData march = Get(marchId);
				if (march != null)
				{
					trace["marchId"] = marchId;
					trace["marchData"] = march;
				}
			}
		}

		public MarchData Get(long marchId)
		{
			MarchData data;
			_datas.TryGetValue(marchId, out data);
			return data;
		}

		/// <summary>
		/// Starts empty; DBManager calls this once after creating the table.
		/// </summary>
		public void Init()
		{
			_datas.Clear();
			marchOwner.Clear();
			othersMarch.Clear();
		}

		public List<MarchData> GetMarchListByUserId(long uid, bool isAcMarch = false)
		{
			List<MarchData> result = new List<MarchData>();
			foreach (MarchData data in _datas.Values)
			{
				if (data.ownerUid == uid && data.IsAcMarch == isAcMarch)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// The local player's marches of the given type.
		/// </summary>
		public List<long> GetOwnerListByType(MarchData.MarchType type)
		{
			List<long> result = new List<long>();
			for (int i = 0; i < marchOwner.Count; ++i)
			{
				MarchData data = Get(marchOwner[i]);
				if (data != null && data.type == type)
					result.Add(data.marchId);
			}
			return result;
		}

		/// <summary>
		/// Marches of the given type aimed at the local player.
		/// </summary>
		public List<long> GetTargetListByType(MarchData.MarchType type)
		{
			List<long> result = new List<long>();
			foreach (MarchData data in _datas.Values)
			{
				if (data.targetUid == PlayerData.inst.uid && data.ownerUid != PlayerData.inst.uid && data.type == type)
					result.Add(data.marchId);
			}
			return result;
		}

		/// <summary>
		/// Reinforcements sent to the player uid.
		/// </summary>
		public List<MarchData> GetReinforceByUid(long uid)
		{
			List<MarchData> result = new List<MarchData>();
			foreach (MarchData data in _datas.Values)
			{
				if (data.type == MarchData.MarchType.reinforce && data.targetUid == uid)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// March slots the local player's marches take, counting alliance-war marches apart.
		/// </summary>
		public int GetUsedMarchSlotCount(bool isAcMarch = false)
		{
			int count = 0;
			for (int i = 0; i < marchOwner.Count; ++i)
			{
				MarchData data = Get(marchOwner[i]);
				if (data != null && data.IsAcMarch == isAcMarch)
					++count;
			}
			return count;
		}

		public bool HasMarchTowardTargetLocation(Coordinate location)
		{
			for (int i = 0; i < marchOwner.Count; ++i)
			{
				MarchData data = Get(marchOwner[i]);
				if (data != null && !data.IsReturn && data.targetLocation.Equals(location))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Whether one of the local player's marches is out against another player.
		/// </summary>
		public bool HasPVPMarch()
		{
			for (int i = 0; i < marchOwner.Count; ++i)
			{
				MarchData data = Get(marchOwner[i]);
				if (data == null || data.IsReturn)
					continue;
				switch (data.type)
				{
					case MarchData.MarchType.attack:
					case MarchData.MarchType.city_attack:
					case MarchData.MarchType.encamp_attack:
					case MarchData.MarchType.gather_attack:
					case MarchData.MarchType.scout:
					case MarchData.MarchType.rally:
					case MarchData.MarchType.rally_attack:
					case MarchData.MarchType.fortress_attack:
					case MarchData.MarchType.temple_attack:
					case MarchData.MarchType.wonder_attack:
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Drops the marches that neither come from nor go to the local player or the player's alliance,
		/// e.g. when leaving a map view.
		/// </summary>
		public void ClearThirdPartMarch()
		{
			long uid = PlayerData.inst.uid;
			long allianceId = PlayerData.inst.allianceId;
			List<long> thirdParty = new List<long>();
			foreach (MarchData data in _datas.Values)
			{
				bool mine = data.ownerUid == uid || data.targetUid == uid;
				bool alliance = allianceId != 0 && (data.ownerAllianceId == allianceId || data.targetAllianceId == allianceId);
				if (!mine && !alliance)
					thirdParty.Add(data.marchId);
			}
			for (int i = 0; i < thirdParty.Count; ++i)
			{
				MarchData data = _datas[thirdParty[i]];
				Remove(thirdParty[i], data.UpdateTime);
			}
		}
	}
}
