/*
 * Caches application and invitation rows between players and alliances, keyed by a string built
 * from player uid and alliance id. Update refreshes a known row or passes a new one to Add, and
 * Remove needs the stored row's CheckUpdateTime to accept the time. The events pass the row's uid
 * and alliance id rather than the row. A new row raises onDataCreate, then onDataChanged, and an
 * update raises only onDataChanged. A removal raises onDataRemove and onDataChanged while the row
 * is stored, then onDataRemoved after it is gone. The query helpers scan every row.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the applications and invitations between players and alliances ("alliance_invite_apply"),
	/// keyed by player and alliance.
	/// </summary>
	public class AllianceInvitedApplyDB
	{
		Dictionary<string, AllianceInvitedApplyData> _datas = new Dictionary<string, AllianceInvitedApplyData>();

		public event Action<long, long> onDataChanged;
		public event Action<long, long> onDataCreate;
		public event Action<long, long> onDataRemove;
		/// <summary>
		/// Takes no arguments and fires after the row has left _datas.
		/// </summary>
		public event Action onDataRemoved;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(AllianceInvitedApplyData), _datas.Count);
		}

		void Publish_OnDataChanged(string key, AllianceInvitedApplyData data)
		{
			if (onDataChanged != null)
				onDataChanged(data.uid, data.allianceId);
		}


		void Publish_OnDataCreate(string key, AllianceInvitedApplyData data)
		{
			if (onDataCreate != null)
				onDataCreate(data.uid, data.allianceId);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(string key, AllianceInvitedApplyData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemove(string key, AllianceInvitedApplyData data)
		{
			if (onDataRemove != null)
				onDataRemove(data.uid, data.allianceId);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(string key, AllianceInvitedApplyData data)
		{
			if (onDataRemoved != null)
				onDataRemoved();
		}

		bool Add(Hashtable properties, long updateTime)
		{
			AllianceInvitedApplyData tmpData = new AllianceInvitedApplyData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			// The key is rebuilt from the decoded uid and alliance id; a null key, or one already
			// stored, rejects the row.
			string key = AllianceInvitedApplyData.GetKey(tmpData.uid, tmpData.allianceId);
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

			string key = AllianceInvitedApplyData.GetKey(properties);
			if (key == default(string))
				return false;

			AllianceInvitedApplyData data;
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
			AllianceInvitedApplyData data;
			if (key == default(string) || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Handlers of onDataRemove can still read the row through Get, because onDataRemoved
			// fires only after _datas.Remove.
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
				Remove(AllianceInvitedApplyData.GetKey(list[i]), updateTime);
		}

		public AllianceInvitedApplyData Get(string key)
		{
			AllianceInvitedApplyData data;
			// A null key returns null before TryGetValue, which would throw on it.
			if (key == null)
				return null;
			_datas.TryGetValue(key, out data);
			return data;
		}

		public AllianceInvitedApplyData Get(long allianceId, long uid)
		{
			// GetKey takes uid first, as in Add, so the argument order differs from this method's
			// parameters.
			return Get(AllianceInvitedApplyData.GetKey(uid, allianceId));
		}

		public List<AllianceInvitedApplyData> GetDataByAllianceId(long allianceId)
		{
			// Returns a new list, which is empty when no row matches.
			List<AllianceInvitedApplyData> result = new List<AllianceInvitedApplyData>();
			foreach (AllianceInvitedApplyData data in _datas.Values)
			{
				if (data.allianceId == allianceId)
					result.Add(data);
			}
			return result;
		}

		public List<AllianceInvitedApplyData> GetDataByUid(long uid)
		{
			List<AllianceInvitedApplyData> result = new List<AllianceInvitedApplyData>();
			foreach (AllianceInvitedApplyData data in _datas.Values)
			{
				if (data.uid == uid)
					result.Add(data);
			}
			return result;
		}

		/// <summary>
		/// Whether a player asks to join the alliance.
		/// </summary>
		public bool IsApplied(long allianceId)
		{
			foreach (AllianceInvitedApplyData data in _datas.Values)
			{
				// Only rows whose status is asking count; rows for the same alliance in any other
				// status do not.
				if (data.allianceId == allianceId && data.status == AllianceInvitedApplyData.Status.asking)
					return true;
			}
			return false;
		}
	}
}
