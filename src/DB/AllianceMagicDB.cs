using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance temple spells the server reports ("magic"), keyed by magic id.
	/// </summary>
	public class AllianceMagicDB
	{
		Dictionary<long, AllianceMagicData> _datas = new Dictionary<long, AllianceMagicData>();

		public event Action<AllianceMagicData> onDataChanged;
		public event Action<AllianceMagicData> onDataCreate;
		public event Action<AllianceMagicData> onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceMagicData), _datas.Count);
		}

		void Publish_OnDataChanged(long magicId, AllianceMagicData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long magicId, AllianceMagicData data)
		{
			if (onDataCreate != null)
				onDataCreate(data);
			Publish_OnDataChanged(magicId, data);
		}

		void Publish_OnDataUpdate(long magicId, AllianceMagicData data)
		{
			Publish_OnDataChanged(magicId, data);
		}

		void Publish_OnDataRemove(long magicId, AllianceMagicData data)
		{
			Publish_OnDataChanged(magicId, data);
		}

		void Publish_OnDataRemoved(long magicId, AllianceMagicData data)
		{
			if (onDataRemoved != null)
				onDataRemoved(data);
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceMagicData tmpData = new AllianceMagicData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long magicId = tmpData.MagicId;
			if (magicId == default(long) || _datas.ContainsKey(magicId))
				return false;
			_datas.Add(magicId, tmpData);
			Publish_OnDataCreate(magicId, tmpData);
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

			long magicId = AllianceMagicData.GetKey(properties);
			if (magicId == default(long))
				return false;

			AllianceMagicData data;
			if (!_datas.TryGetValue(magicId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(magicId, data);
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

		public bool Remove(long magicId, long updateTime)
		{
			AllianceMagicData data;
			if (magicId == default(long) || !_datas.TryGetValue(magicId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(magicId, data);
			_datas.Remove(magicId);
			Publish_OnDataRemoved(magicId, data);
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
				Remove(AllianceMagicData.GetKey(list[i]), updateTime);
		}

		public AllianceMagicData Get(long magicId)
		{
			AllianceMagicData data;
			_datas.TryGetValue(magicId, out data);
			return data;
		}

		const string STATE_CHARGING = "charging";
		const string STATE_RELEASING = "releasing";

		/// <summary>
		/// The local player's alliance's spell of the given skill, or null.
		/// </summary>
		public AllianceMagicData GetBySkillConfigId(long configId)
		{
			foreach (AllianceMagicData data in _datas.Values)
			{
				if (data.ConfigId == configId && data.AllianceId == PlayerData.inst.allianceId)
					return data;
			}
			return null;
		}

		/// <summary>
		/// A spell being cast on the local player's side whose skill has the given type, or null.
		/// </summary>
		public AllianceMagicData GetBySkillType(string skillType)
		{
			foreach (AllianceMagicData data in _datas.Values)
			{
				TempleSkillInfo info = data.SkillInfo;
				if (info != null && info.Type == skillType && data.CurrentState == STATE_RELEASING)
					return data;
			}
			return null;
		}

		/// <summary>
		/// The spell the local player's alliance is charging, or null.
		/// </summary>
		public AllianceMagicData GetCurrentPowerUpSkill()
		{
			return GetCurrentPowerUpSkillByAllianceId(PlayerData.inst.allianceId);
		}

		public AllianceMagicData GetCurrentPowerUpSkillByAllianceId(long allianceId)
		{
			foreach (AllianceMagicData data in _datas.Values)
			{
				if (data.AllianceId == allianceId && data.CurrentState == STATE_CHARGING)
					return data;
			}
			return null;
		}

		/// <summary>
		/// A spell of the alliance that was interrupted and not yet shown, or null.
		/// </summary>
		public AllianceMagicData GetCurrentInterruptedSkillByAllianceId(long allianceId)
		{
			foreach (AllianceMagicData data in _datas.Values)
			{
				if (data.AllianceId == allianceId && data.Interrupt)
					return data;
			}
			return null;
		}

		/// <summary>
		/// Seconds until the alliance may cast the skill again; 0 or less when it may now.
		/// </summary>
		public int GetSkillCdTime(long allianceId, long configId)
		{
			long cdEnd = 0;
			foreach (AllianceMagicData data in _datas.Values)
			{
				if (data.AllianceId == allianceId && data.ConfigId == configId && data.CdTime > cdEnd)
					cdEnd = data.CdTime;
			}
			return (int)(cdEnd - NetServerTime.inst.ServerTimestamp);
		}
	}
}
