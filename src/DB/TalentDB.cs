/*
 * Mirrors the lord's learned talents in memory, keyed by talent id, and answers counting questions
 * over them. UpdateDatas and RemoveDatas pass payload entries to Update and Remove. Update
 * refreshes the stored TalentData in place or lets Add store a new one. onDataChanged fires on
 * create, on update and just before a removal; onDataRemoved fires once the row is gone, so one
 * removal raises both.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the lord's learned talents ("hero_skill"), keyed by talent id.
	/// </summary>
	public class TalentDB
	{
		Dictionary<long, TalentData> _datas = new Dictionary<long, TalentData>();

		public event Action<long> onDataChanged;
		/// <summary>
		/// Carries only the id, and by the time it fires, Get no longer finds the row.
		/// </summary>
		public event Action<long> onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(TalentData), _datas.Count);
		}

		void Publish_OnDataChanged(long talentId, TalentData data)
		{
			if (onDataChanged != null)
				onDataChanged(talentId);
		}


		void Publish_OnDataCreate(long talentId, TalentData data)
		{
			Publish_OnDataChanged(talentId, data);
		}

		void Publish_OnDataUpdate(long talentId, TalentData data)
		{
			Publish_OnDataChanged(talentId, data);
		}

		void Publish_OnDataRemove(long talentId, TalentData data)
		{
			Publish_OnDataChanged(talentId, data);
		}

		void Publish_OnDataRemoved(long talentId, TalentData data)
		{
			if (onDataRemoved != null)
				onDataRemoved(talentId);
		}

		/// <summary>
		/// Decodes into a fresh object and takes the id from it. An id of 0, or one already stored,
		/// rejects the row.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			TalentData tmpData = new TalentData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long talentId = tmpData.talentId;
			if (talentId == default(long) || _datas.ContainsKey(talentId))
				return false;
			_datas.Add(talentId, tmpData);
			Publish_OnDataCreate(talentId, tmpData);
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

			long talentId = TalentData.GetKey(properties);
			if (talentId == default(long))
				return false;

			TalentData data;
			if (!_datas.TryGetValue(talentId, out data))
				return Add(properties, updateTime);
			// No event fires when Decode reports that nothing changed.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(talentId, data);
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
			// Each entry is updated on its own, and failures are ignored.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long talentId, long updateTime)
		{
			TalentData data;
			if (talentId == default(long) || !_datas.TryGetValue(talentId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// onDataChanged runs while the row is still stored; onDataRemoved follows after the
			// row is removed.
			Publish_OnDataRemove(talentId, data);
			_datas.Remove(talentId);
			Publish_OnDataRemoved(talentId, data);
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
				Remove(TalentData.GetKey(list[i]), updateTime);
		}

		public TalentData Get(long talentId)
		{
			TalentData data;
			_datas.TryGetValue(talentId, out data);
			return data;
		}

		/// <summary>
		/// True whenever a row with this id is stored, whatever its level.
		/// </summary>
		public bool IsTalentOwned(long talentId)
		{
			return _datas.ContainsKey(talentId);
		}

		/// <summary>
		/// Talents learned in the tree (1, 2, 3).
		/// </summary>
		public int GetTalentTreeTalentCount(int tree)
		{
			// Adds up levels rather than rows: talents of tree 1 at levels 3 and 2 give 5. A tree
			// with no rows gives 0.
			int count = 0;
			foreach (TalentData data in _datas.Values)
			{
				if (data.tree == tree)
					count += (int)data.level;
			}
			return count;
		}

		/// <summary>
		/// Whether there is anything to reset.
		/// </summary>
		public bool CanReset()
		{
			return _datas.Count > 0;
		}
	}
}
