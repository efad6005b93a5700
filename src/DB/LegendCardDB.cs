/*
 * Keeps hero cards keyed by a string that LegendCardData builds from the owner uid and hero id.
 * One store therefore holds several players' cards side by side. Update reads the key from the
 * payload, while Add rebuilds it from the decoded row. The two must agree, or a card is added
 * again instead of updated. Listeners get the row: updates raise onDataUpdate then onDataChanged,
 * and creates and removes raise onDataChanged. Queries scan all cards, filtering by owner or by
 * the council seat in the parliament hero config.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the hero cards of the local player and of the players looked at ("legend"), keyed by owner
	/// and hero.
	/// </summary>
	public class LegendCardDB
	{
		/// <summary>
		/// Composite key from LegendCardData.GetKey(uid, legendId).
		/// </summary>
		Dictionary<string, LegendCardData> _datas = new Dictionary<string, LegendCardData>();

		public event Action<LegendCardData> onDataChanged;
		public event Action<LegendCardData> onDataUpdate;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(LegendCardData), _datas.Count);
		}

		void Publish_OnDataChanged(string key, LegendCardData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(string key, LegendCardData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(string key, LegendCardData data)
		{
			if (onDataUpdate != null)
				onDataUpdate(data);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemove(string key, LegendCardData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(string key, LegendCardData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			LegendCardData tmpData = new LegendCardData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			// The key comes from the decoded Uid and LegendId; a null key or one already held
			// rejects the add.
			string key = LegendCardData.GetKey(tmpData.Uid, tmpData.LegendId);
			if (key == default(string) || _datas.ContainsKey(key))
				return false;
			_datas.Add(key, tmpData);
			Publish_OnDataCreate(key, tmpData);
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

			string key = LegendCardData.GetKey(properties);
			// A payload whose key can't be built gives null and is rejected.
			if (key == default(string))
				return false;

			LegendCardData data;
			if (!_datas.TryGetValue(key, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(key, data);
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

		public bool Remove(string key, long updateTime)
		{
			LegendCardData data;
			// The null test comes first, because a null key in TryGetValue would throw.
			if (key == default(string) || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// onDataChanged fires while the card is still in the store.
			Publish_OnDataRemove(key, data);
			_datas.Remove(key);
			Publish_OnDataRemoved(key, data);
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
				Remove(LegendCardData.GetKey(list[i]), updateTime);
		}

		public LegendCardData Get(string key)
		{
			LegendCardData data;
			// Guards the dictionary, which would throw on a null key.
			if (key == null)
				return null;
			_datas.TryGetValue(key, out data);
			return data;
		}

		public LegendCardData Get(long uid, long legendId)
		{
			return Get(LegendCardData.GetKey(uid, legendId));
		}

		public LegendCardData GetLegendCardData(long uid, long legendId)
		{
			return Get(uid, legendId);
		}

		public List<LegendCardData> GetLegendCardDataListByUid(long uid)
		{
			// Scans every card; an owner without cards gets an empty list, never null.
			List<LegendCardData> result = new List<LegendCardData>();
			foreach (LegendCardData data in _datas.Values)
			{
				if (data.Uid == uid)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// The local player's heroes that fit the council seat.
		/// </summary>
		public List<LegendCardData> GetLegendListByPosition(int position)
		{
			List<LegendCardData> result = new List<LegendCardData>();
			// Only the local player's cards are considered, even though others' are also held.
			long uid = PlayerData.inst.uid;
			foreach (LegendCardData data in _datas.Values)
			{
				if (data.Uid != uid)
					continue;
				ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(data.LegendId);
				// Cards with no parliament hero config entry are skipped.
				if (info != null && info.parliamentPosition == position)
					result.Add(data);
			}
			return result;
		}
	}
}
