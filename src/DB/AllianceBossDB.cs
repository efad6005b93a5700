/*
 * Mirrors the bosses that alliances have summoned, one row per alliance id. Rows arrive through
 * UpdateDatas and RemoveDatas, which route each element to Update or Remove. Creation, refresh and
 * removal all end in onDataChanged, which hands listeners the row object itself rather than its
 * key. GetAllianceBossData narrows the store to the local player's alliance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the alliance bosses summoned ("alliance_boss"), keyed by alliance id.
	/// </summary>
	public class AllianceBossDB
	{
		/// <summary>
		/// Keyed by the alliance id decoded from the row, so the store holds at most one boss per
		/// alliance, and Add refuses a second create for the same id.
		/// </summary>
		Dictionary<long, AllianceBossData> _datas = new Dictionary<long, AllianceBossData>();

		/// <summary>
		/// Listeners get the row itself. On removal the event is raised before the row leaves the
		/// dictionary.
		/// </summary>
		public event Action<AllianceBossData> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceBossData), _datas.Count);
		}

		void Publish_OnDataChanged(long allianceId, AllianceBossData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(long allianceId, AllianceBossData data)
		{
			Publish_OnDataChanged(allianceId, data);
		}

		void Publish_OnDataUpdate(long allianceId, AllianceBossData data)
		{
			Publish_OnDataChanged(allianceId, data);
		}

		void Publish_OnDataRemove(long allianceId, AllianceBossData data)
		{
			Publish_OnDataChanged(allianceId, data);
		}

		void Publish_OnDataRemoved(long allianceId, AllianceBossData data)
		{
		}

		/// <summary>
		/// Stores the decoded row only when Decode succeeds and the alliance id is non-zero and not
		/// yet present.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			AllianceBossData tmpData = new AllianceBossData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long allianceId = tmpData.AllianceId;
			if (allianceId == default(long) || _datas.ContainsKey(allianceId))
				return false;
			_datas.Add(allianceId, tmpData);
			Publish_OnDataCreate(allianceId, tmpData);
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

			long allianceId = AllianceBossData.GetKey(properties);
			if (allianceId == default(long))
				return false;

			AllianceBossData data;
			if (!_datas.TryGetValue(allianceId, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(allianceId, data);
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
			// With rows for alliances 4 (stored) and 9 (not stored), 4 is refreshed in place and 9
			// goes to Add.
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long allianceId, long updateTime)
		{
			AllianceBossData data;
			// Returns false and raises no event for a zero id, an id not stored, or a time that
			// CheckUpdateTime refuses.
			if (allianceId == default(long) || !_datas.TryGetValue(allianceId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(allianceId, data);
			_datas.Remove(allianceId);
			Publish_OnDataRemoved(allianceId, data);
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
				Remove(AllianceBossData.GetKey(list[i]), updateTime);
		}

		public AllianceBossData Get(long allianceId)
		{
			AllianceBossData data;
			_datas.TryGetValue(allianceId, out data);
			return data;
		}

		/// <summary>
		/// The boss the player's alliance summoned, or null.
		/// </summary>
		public AllianceBossData GetAllianceBossData()
		{
			// If PlayerData.inst.allianceId is 0, the result is null, because no row is ever
			// stored under 0.
			return Get(PlayerData.inst.allianceId);
		}
	}
}
