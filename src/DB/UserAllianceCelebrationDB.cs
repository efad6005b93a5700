/*
 * Mirrors each player's share in alliance celebrations, keyed by a string made from uid and
 * alliance id. UpdateDatas and RemoveDatas pass payload entries to Update and Remove. Update
 * refreshes the stored row in place or lets Add store a new one. onDataChanged passes the row
 * itself on create, on update and just before removal. Lookups go through Get, either by the built
 * key or by uid and alliance id.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the players' shares in alliance celebrations ("user_alliance_celebration"), keyed by
	/// player and alliance.
	/// </summary>
	public class UserAllianceCelebrationDB
	{
		Dictionary<string, UserAllianceCelebrationData> _datas = new Dictionary<string, UserAllianceCelebrationData>();

		public event Action<UserAllianceCelebrationData> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(UserAllianceCelebrationData), _datas.Count);
		}

		void Publish_OnDataChanged(string key, UserAllianceCelebrationData data)
		{
			if (onDataChanged != null)
				onDataChanged(data);
		}


		void Publish_OnDataCreate(string key, UserAllianceCelebrationData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(string key, UserAllianceCelebrationData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemove(string key, UserAllianceCelebrationData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(string key, UserAllianceCelebrationData data)
		{
		}

		/// <summary>
		/// The key is rebuilt from the decoded Uid and AllianceId, and a key already stored rejects
		/// the row.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			UserAllianceCelebrationData tmpData = new UserAllianceCelebrationData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			string key = UserAllianceCelebrationData.GetKey(tmpData.Uid, tmpData.AllianceId);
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

			// GetKey returns null when the row's uid is 0, which ends the update here.
			string key = UserAllianceCelebrationData.GetKey(properties);
			if (key == default(string))
				return false;

			UserAllianceCelebrationData data;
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
			UserAllianceCelebrationData data;
			if (key == default(string) || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Listeners get the row while it is still stored; nothing is raised after removal.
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
			// Each entry is turned into a key from its uid and alliance_id.
			for (int i = 0, count = list.Count; i < count; ++i)
				Remove(UserAllianceCelebrationData.GetKey(list[i]), updateTime);
		}

		public UserAllianceCelebrationData Get(string key)
		{
			UserAllianceCelebrationData data;
			// A null key, such as the one GetKey returns for uid 0, would make the dictionary
			// throw, so it is answered with null.
			if (key == null)
				return null;
			_datas.TryGetValue(key, out data);
			return data;
		}

		public UserAllianceCelebrationData Get(long uid, long allianceId)
		{
			// Builds the same uid_allianceId key that Add stores under, so both sides must go
			// through GetKey.
			return Get(UserAllianceCelebrationData.GetKey(uid, allianceId));
		}
	}
}
