using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's benefits ("user_benefit") and the alliance's ("alliance_benefit"), keyed by
	/// property id. Rows are {"uid" or "alliance_id": ..., short property key: shares, ...}; a user
	/// share is a table of sources, an alliance share a plain value.
	/// </summary>
	public class BenefitLocalDB
	{
		const string UID = "uid";
		const string ALLIANCE_ID = "alliance_id";

		Dictionary<string, BenefitInfo> _datas = new Dictionary<string, BenefitInfo>();
		static readonly BenefitInfo EMPTY = new BenefitInfo();

		public event Action<string> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(BenefitInfo), _datas.Count);
		}

		/// <summary>
		/// The property id a short key (as the server sends it) stands for; the key itself when it is
		/// not a short key.
		/// </summary>
		public string GetLongID(string key)
		{
			string id = ConfigManager.inst.DB_Properties.GetIDByShortKey(key);
			return string.IsNullOrEmpty(id) ? key : id;
		}

		/// <summary>
		/// The benefit with its shares; an empty one when the player has none of it.
		/// </summary>
		public BenefitInfo Get(string propertyId)
		{
			BenefitInfo info;
			if (propertyId != null && _datas.TryGetValue(propertyId, out info))
				return info;
			return EMPTY;
		}

		BenefitInfo GetOrAdd(string propertyId)
		{
			BenefitInfo info;
			if (!_datas.TryGetValue(propertyId, out info))
			{
				info = new BenefitInfo();
				_datas.Add(propertyId, info);
			}
			return info;
		}

		public bool Update(object orgData, long updateTime, bool isAlliance)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return false;
			foreach (DictionaryEntry entry in data)
			{
				string key = entry.Key.ToString();
				if (key == UID || key == ALLIANCE_ID)
					continue;
				string id = GetLongID(key);
				BenefitInfo info = GetOrAdd(id);
				if (isAlliance)
					info.DecodeAlliance(entry.Value);
				else
					info.DecodeUser(entry.Value as Hashtable);
				if (onDataChanged != null)
					onDataChanged(id);
			}
			return true;
		}

		public void UpdateDatas(object orgDatas, long updateTime, bool isAlliance)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
			{
				Update(orgDatas, updateTime, isAlliance);
				return;
			}
			for (int i = 0; i < list.Count; ++i)
				Update(list[i], updateTime, isAlliance);
		}

		/// <summary>
		/// The "del" list holds property keys (short or long) whose shares are gone.
		/// </summary>
		public void RemoveDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				if (list[i] == null)
					continue;
				string id = GetLongID(list[i].ToString());
				if (_datas.Remove(id) && onDataChanged != null)
					onDataChanged(id);
			}
		}

		/// <summary>
		/// Drops the alliance's shares, e.g. on leaving the alliance.
		/// </summary>
		public void ClearAllianceData()
		{
			foreach (KeyValuePair<string, BenefitInfo> pair in _datas)
				pair.Value.DecodeAlliance(0);
		}
	

		/// <summary>
		/// The benefit of the property with the given internal id.
		/// </summary>
		public BenefitInfo Get(long propertyInternalId)
		{
			PropertyDefinition property = ConfigManager.inst.DB_Properties[propertyInternalId];
			return property != null ? Get(property.ID) : EMPTY;
		}
	}
}
