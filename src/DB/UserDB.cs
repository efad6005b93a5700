/*
 * Keeps UserData records keyed by uid and raises events whenever they change. Server payloads
 * reach it through UpdateDatas and Update: each table is either decoded into an existing record or
 * stored as a new one. RemoveDatas drops records by id. Every change fires its own event plus
 * onDataChanged. Get checks the NPC config before the stored records.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DB;

namespace DB
{
	public class UserDB
	{
		/// <summary>
		/// Sorted by uid; uid 0 is never stored because Add rejects it.
		/// </summary>
		SortedDictionary<long, UserData> _datas = new SortedDictionary<long, UserData>();

		public event Action<long> onDataChanged;
		public event Action<long> onDataUpdate;
		public event Action<long> onDataRemove;
		public event Action<long> onDataCreate;

		public UserDB()
		{ }

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(UserData), _datas.Count);
		}

		public void Publish_OnDataChanged(long uid)
		{
			if (onDataChanged != null)
				onDataChanged(uid);
		}

		void Publish_OnDataCreate(long uid)
		{
			if (onDataCreate != null)
				onDataCreate(uid);
			Publish_OnDataChanged(uid);
		}

		void Publish_OnDataUpdate(long uid)
		{
			if (onDataUpdate != null)
				onDataUpdate(uid);

			Publish_OnDataChanged(uid);
		}

		/// <summary>
		/// Unlike create and update, onDataChanged fires before the specific event here; the entry
		/// is already gone from the dictionary when either fires.
		/// </summary>
		void Publish_OnDataRemove(long uid)
		{
			Publish_OnDataChanged(uid);

			if (onDataRemove != null)
				onDataRemove(uid);
		}

		/// <summary>
		/// Decodes into a fresh UserData and stores it only if decoding succeeds, the uid is
		/// nonzero and not already present. A duplicate uid returns false and keeps the existing
		/// record.
		/// </summary>
		bool Add(object orgData, long updateTime)
		{
			if (orgData == null)
				return false;

			Hashtable properties = orgData as Hashtable;

			if (properties == null)
				return false;

			UserData tmpData = new UserData();
			if (tmpData.Decode(properties, updateTime) == true && tmpData.uid != 0 && !_datas.ContainsKey(tmpData.uid))
			{
				_datas.Add(tmpData.uid, tmpData);
				Publish_OnDataCreate(tmpData.uid);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Acts as an upsert keyed by the table's uid. A known uid is decoded in place, and
		/// Decode's result decides whether onDataUpdate fires. An unknown uid goes to Add; for
		/// example, a table with uid 42 not yet stored is added and raises onDataCreate then
		/// onDataChanged.
		/// </summary>
		public bool Update(object orgData, long updateTime)
		{
			if (orgData == null)
				return false;

			Hashtable properties = orgData as Hashtable;

			if (properties == null)
				return false;

			long tmpUid = CheckKeyFromData(properties);
			if (tmpUid == 0)
				return false;

			if (_datas.ContainsKey(tmpUid))
			{
				if (_datas[tmpUid].Decode(properties, updateTime) == true)
				{
					Publish_OnDataUpdate(tmpUid);

					return true;
				}
				else
					return false;
			}
			else
			{
				return Add(orgData, updateTime);
			}
		}

		/// <summary>
		/// Results of the individual updates are ignored; a non-ArrayList input does nothing.
		/// </summary>
		public void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList ary = orgDatas as ArrayList;

			if (ary == null)
				return;

			for (int i = 0, count = ary.Count; i < count; ++i)
			{
				Update(ary[i], updateTime);
			}
		}

		/// <summary>
		/// Removes only when the stored record accepts updateTime via CheckUpdateTime and the id is
		/// not the local player's uid, so the player's own record is never dropped here.
		/// </summary>
		bool Remove(long id, long updateTime)
		{
			// 딕셔너리에 있는지 확인.
			if (_datas.ContainsKey(id) && _datas[id].CheckUpdateTime(updateTime) && id != PlayerData.inst.uid)
			{
				// Listeners are told of this removal once the entry is gone.
				_datas.Remove(id);
				Publish_OnDataRemove(id);

				return true;
			}

			return false;
		}

		public void RemoveDatas(object orgDatas, long updateTime)
		{
			// 조회
			ArrayList ary = orgDatas as ArrayList;

			if (ary == null)
				return;

			for (int i = 0, count = ary.Count; i < count; ++i)
			{
				// Starts at 0 for each element; since uid 0 is never stored, an id left at 0
				// removes nothing.
				long tmpData = 0;
				DatabaseTools.UpdateData(ary[i].ToString(), ref tmpData);

				Remove(tmpData, updateTime);
			}
		}

		// 유저 id로 유저 가져옴.
		public UserData Get(long id)
		{
			// NPC ids take priority over stored users. Each call builds a new UserData, so changes
			// made to it are not kept in _datas.
			if (ConfigManager.inst.DB_NPC != null)
			{
				NPC_Info npc = ConfigManager.inst.DB_NPC.GetDataByUid(id);
				if (npc != null)
				{
					UserData user = new UserData();
					user.Set(id, npc.LOC_Name, 0, npc.iconIndex, 0);
					return user;
				}
			}

			if (_datas.ContainsKey(id))
				return _datas[id];
			else
				return null;
		}

		public UserData GetUserByChannelId(long channelId)
		{
			// Linear scan in uid order that returns the first match, so if several users share a
			// channelId the lowest uid wins.
			var ed = _datas.Values.GetEnumerator();
			while (ed.MoveNext())
			{
				if (ed.Current.channelId == channelId)
					return ed.Current;
			}
			return null;
		}

		// 유저 정보 보여주기 : Debug
		public void ShowInfo()
		{
			string sinfo = "<color=blue>User Database Info </color>\n";
			sinfo += "User count : " + _datas.Count + "\n";

			foreach (long ukey in _datas.Keys)
			{
				sinfo += string.Empty + ukey + "\n";
			}
		}

		// 데이터에서 Key 값 알아오기
		long CheckKeyFromData(object orgData)
		{
			if (orgData == null)
				return 0;

			Hashtable properties = orgData as Hashtable;

			// A boxed long is taken as the uid itself.
			if (orgData is long)
			{
				long tmp = 0;
				DatabaseTools.UpdateData(orgData.ToString(), ref tmp);
				return tmp;
			}
			else if (properties == null)
				return 0;

			// TryParse works on the string form, so any numeric boxed type is accepted; a missing
			// or unparsable uid gives 0, which Update rejects.
			long uid = 0;
			// A table with no "uid" entry yields 0.
			if (properties["uid"] != null && long.TryParse(properties["uid"].ToString(), out uid))
				return uid;
			else
				return 0;
		}
	} // End of UserDB();
} // End of DB Namespace
