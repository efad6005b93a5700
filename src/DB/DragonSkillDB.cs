using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the dragon skills the player learned ("dragon_skill"), keyed by skill id.
	/// </summary>
	public class DragonSkillDB
	{
		Dictionary<long, DragonSkillData> _datas = new Dictionary<long, DragonSkillData>();

		public event Action<long> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(DragonSkillData), _datas.Count);
		}

		void Publish_OnDataChanged(long skillId, DragonSkillData data)
		{
			if (onDataChanged != null)
				onDataChanged(skillId);
		}


		void Publish_OnDataCreate(long skillId, DragonSkillData data)
		{
			Publish_OnDataChanged(skillId, data);
		}

		void Publish_OnDataUpdate(long skillId, DragonSkillData data)
		{
			Publish_OnDataChanged(skillId, data);
		}

		void Publish_OnDataRemove(long skillId, DragonSkillData data)
		{
			Publish_OnDataChanged(skillId, data);
		}

		void Publish_OnDataRemoved(long skillId, DragonSkillData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			DragonSkillData tmpData = new DragonSkillData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long skillId = tmpData.skillId;
			if (skillId == default(long) || _datas.ContainsKey(skillId))
				return false;
			_datas.Add(skillId, tmpData);
			Publish_OnDataCreate(skillId, tmpData);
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

			long skillId = DragonSkillData.GetKey(properties);
			if (skillId == default(long))
				return false;

			DragonSkillData data;
			if (!_datas.TryGetValue(skillId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(skillId, data);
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

		public bool Remove(long skillId, long updateTime)
		{
			DragonSkillData data;
			if (skillId == default(long) || !_datas.TryGetValue(skillId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(skillId, data);
			_datas.Remove(skillId);
			Publish_OnDataRemoved(skillId, data);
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
				Remove(DragonSkillData.GetKey(list[i]), updateTime);
		}

		public DragonSkillData Get(long skillId)
		{
			DragonSkillData data;
			_datas.TryGetValue(skillId, out data);
			return data;
		}

		/// <summary>
		/// The learned skills of the group.
		/// </summary>
		public List<long> GetSkillDataByGroupId(long groupId)
		{
			List<long> result = new List<long>();
			foreach (DragonSkillData data in _datas.Values)
			{
				if (data.GroupId == groupId)
					result.Add(data.skillId);
			}
			return result;
		}

		/// <summary>
		/// The learned skill groups of the type ("light", "dark") usable as usability.
		/// </summary>
		public List<ConfigDragonSkillGroupInfo> GetLearnedDragonSkillGroupsByTypeAndUsability(string type, string usability)
		{
			List<ConfigDragonSkillGroupInfo> result = new List<ConfigDragonSkillGroupInfo>();
			foreach (DragonSkillData data in _datas.Values)
			{
				ConfigDragonSkillGroupInfo info = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(data.GroupId);
				if (info != null && info.type == type && info.CanBeUsedAs(usability) && !result.Contains(info))
					result.Add(info);
			}
			return result;
		}

		/// <summary>
		/// Whether there is a learned skill to reset.
		/// </summary>
		public bool CanResetAllSKill()
		{
			return _datas.Count > 0;
		}
	}
}
