using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the gems of the local player and of the players looked at ("user_gem"), keyed by gem id.
	/// </summary>
	public class GemDB
	{
		Dictionary<long, GemData> _datas = new Dictionary<long, GemData>();

		public event Action<long, long> onDataChanged;
		public event Action<long, long> onDataRemove;
		public event Action<long, long> onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(GemData), _datas.Count);
		}

		void Publish_OnDataChanged(long gemId, GemData data)
		{
			if (onDataChanged != null)
				onDataChanged(data.uid, data.ID);
		}


		void Publish_OnDataCreate(long gemId, GemData data)
		{
			Publish_OnDataChanged(gemId, data);
		}

		void Publish_OnDataUpdate(long gemId, GemData data)
		{
			Publish_OnDataChanged(gemId, data);
		}

		void Publish_OnDataRemove(long gemId, GemData data)
		{
			if (onDataRemove != null)
				onDataRemove(data.uid, data.ID);
			Publish_OnDataChanged(gemId, data);
		}

		void Publish_OnDataRemoved(long gemId, GemData data)
		{
			if (onDataRemoved != null)
				onDataRemoved(data.uid, data.ID);
		}

		bool Add(Hashtable properties, long updateTime)
		{
			GemData tmpData = new GemData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long gemId = tmpData.ID;
			if (gemId == default(long) || _datas.ContainsKey(gemId))
				return false;
			_datas.Add(gemId, tmpData);
			Publish_OnDataCreate(gemId, tmpData);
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

			long gemId = GemData.GetKey(properties);
			if (gemId == default(long))
				return false;

			GemData data;
			if (!_datas.TryGetValue(gemId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(gemId, data);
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

		public bool Remove(long gemId, long updateTime)
		{
			GemData data;
			if (gemId == default(long) || !_datas.TryGetValue(gemId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(gemId, data);
			_datas.Remove(gemId);
			Publish_OnDataRemoved(gemId, data);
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
				Remove(GemData.GetKey(list[i]), updateTime);
		}

		public GemData Get(long gemId)
		{
			GemData data;
			_datas.TryGetValue(gemId, out data);
			return data;
		}

		/// <summary>
		/// One of the local player's gems, or null.
		/// </summary>
		public GemData GetGemData(long gemId)
		{
			GemData data = Get(gemId);
			return data != null && data.uid == PlayerData.inst.uid ? data : null;
		}

		/// <summary>
		/// The local player's gems that fit the slot type.
		/// </summary>
		public List<GemData> GetGemsBySlotType(GemConstant.SlotType slotType)
		{
			List<GemData> result = new List<GemData>();
			long uid = PlayerData.inst.uid;
			foreach (GemData data in _datas.Values)
			{
				if (data.uid == uid && data.SlotType == slotType)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// The local player's loose gems of the slot type, leaving out the gem excludeGemId.
		/// </summary>
		public List<GemData> GetNotInlaidGemList(GemConstant.SlotType slotType, long excludeGemId)
		{
			List<GemData> result = new List<GemData>();
			List<GemData> gems = GetGemsBySlotType(slotType);
			for (int i = 0; i < gems.Count; ++i)
			{
				if (!gems[i].Inlaid && gems[i].ID != excludeGemId)
					result.Add(gems[i]);
			}
			return result;
		}

		/// <summary>
		/// Loose gems another gem can absorb: the same as GetNotInlaidGemList.
		/// </summary>
		public List<GemData> GetEdibleGems(GemConstant.SlotType slotType, long excludeGemId)
		{
			return GetNotInlaidGemList(slotType, excludeGemId);
		}

		/// <summary>
		/// The local player's loose experience gems of the slot type.
		/// </summary>
		public List<GemData> GetAllExpGems(GemConstant.SlotType slotType)
		{
			List<GemData> result = new List<GemData>();
			List<GemData> gems = GetNotInlaidGemList(slotType, -1);
			for (int i = 0; i < gems.Count; ++i)
			{
				if (gems[i].GemType == GemConstant.GemType.EXP)
					result.Add(gems[i]);
			}
			return result;
		}

		/// <summary>
		/// Loose gem stacks of the slot type, each taking a place in the gem bag.
		/// </summary>
		public int GetSocketableGemCount(GemConstant.SlotType slotType)
		{
			return GetNotInlaidGemList(slotType, -1).Count;
		}

		/// <summary>
		/// Picks count loose gems of the given config from the local player's stacks: gem id to how many
		/// are taken from that stack.
		/// </summary>
		public List<KeyValuePair<long, long>> GetSomeExpGems(ConfigEquipmentGemInfo config, long count)
		{
			List<KeyValuePair<long, long>> result = new List<KeyValuePair<long, long>>();
			if (config == null)
				return result;
			long uid = PlayerData.inst.uid;
			foreach (GemData data in _datas.Values)
			{
				if (count <= 0)
					break;
				if (data.uid != uid || data.Inlaid || data.ConfigId != config.internalId || data.Quantity <= 0)
					continue;
				long take = data.Quantity < count ? data.Quantity : count;
				result.Add(new KeyValuePair<long, long>(data.ID, take));
				count -= take;
			}
			return result;
		}

		/// <summary>
		/// Drops the gems of other players, e.g. after leaving an arena view.
		/// </summary>
		public void ClearThirdPartyInventory()
		{
			List<GemData> others = new List<GemData>();
			long uid = PlayerData.inst.uid;
			foreach (GemData data in _datas.Values)
			{
				if (data.uid != uid)
					others.Add(data);
			}
			for (int i = 0; i < others.Count; ++i)
				Remove(others[i].ID, others[i].UpdateTime);
		}
	}
}
