/*
 * Keeps the player's chat rooms, one ChatRoomData per nonzero room id, and applies roster rows to
 * each room's members. Rooms come in through Update and UpdateDatas, which add new ids and
 * re-decode stored ones. Roster rows are matched to a stored room by "room_id", so they only take
 * effect after that room is present. Unlike the other DBs, no events are published.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's chat rooms ("chat_room"), keyed by room id, and their rosters
	/// ("chat_room_roster": rows of room id, uid and status).
	/// </summary>
	public class ChatRoomDB
	{
		/// <summary>
		/// Rooms keyed by the decoded roomId; 0 is never stored.
		/// </summary>
		Dictionary<long, ChatRoomData> _datas = new Dictionary<long, ChatRoomData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(ChatRoomData), _datas.Count);
		}

		void Publish_OnDataChanged(long roomId, ChatRoomData data)
		{
		}


		void Publish_OnDataCreate(long roomId, ChatRoomData data)
		{
			Publish_OnDataChanged(roomId, data);
		}

		void Publish_OnDataUpdate(long roomId, ChatRoomData data)
		{
			Publish_OnDataChanged(roomId, data);
		}

		void Publish_OnDataRemove(long roomId, ChatRoomData data)
		{
			Publish_OnDataChanged(roomId, data);
		}

		void Publish_OnDataRemoved(long roomId, ChatRoomData data)
		{
		}

		/// <summary>
		/// Decoding first means a failed or keyless payload never reaches the dictionary.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			ChatRoomData tmpData = new ChatRoomData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long roomId = tmpData.roomId;
			if (roomId == default(long) || _datas.ContainsKey(roomId))
				return false;
			_datas.Add(roomId, tmpData);
			Publish_OnDataCreate(roomId, tmpData);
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

			long roomId = ChatRoomData.GetKey(properties);
			if (roomId == default(long))
				return false;

			ChatRoomData data;
			if (!_datas.TryGetValue(roomId, out data))
				return Add(properties, updateTime);
			// A false Decode means a rejected update time or no change; the stored room stays as
			// it was.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(roomId, data);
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

		public bool Remove(long roomId, long updateTime)
		{
			ChatRoomData data;
			// A removal the room's CheckUpdateTime rejects is ignored.
			if (roomId == default(long) || !_datas.TryGetValue(roomId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(roomId, data);
			_datas.Remove(roomId);
			Publish_OnDataRemoved(roomId, data);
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
				Remove(ChatRoomData.GetKey(list[i]), updateTime);
		}

		public ChatRoomData Get(long roomId)
		{
			ChatRoomData data;
			_datas.TryGetValue(roomId, out data);
			return data;
		}

		/// <summary>
		/// Roster row keys; the room id is read through ChatRoomData.GetKey.
		/// </summary>
		const string MEMBER_UID = "uid";
		const string MEMBER_STATUS = "status";

		public ChatRoomData GetRoomByChannelId(long channelId)
		{
			// Linear scan; returns the first room with that channel in dictionary order, or null.
			foreach (ChatRoomData data in _datas.Values)
			{
				if (data.channelId == channelId)
					return data;
			}
			return null;
		}

		public void UpdateMembers(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				// Roster rows for rooms that are not stored are skipped, so rooms must be applied
				// before their roster.
				ChatRoomData room = Get(ChatRoomData.GetKey(row));
				long uid = DatabaseTools.GetKey(row, MEMBER_UID);
				if (room == null || uid == 0)
					continue;
				ChatRoomMember member;
				// A uid seen for the first time gets a new member entry before its status is read.
				if (!room.members.TryGetValue(uid, out member))
				{
					member = new ChatRoomMember();
					room.members[uid] = member;
				}
				ChatRoomMember.Status status;
				// Status is only overwritten when the row carries a value it can read, so a row
				// without "status" keeps the old one.
				if (DatabaseTools.UpdateData(row, MEMBER_STATUS, out status))
					member.status = status;
			}
		}

		/// <summary>
		/// The "del" list holds {"room_id", "uid"} rows.
		/// </summary>
		public void RemoveMemebers(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				// Rows naming a room that is not stored are ignored.
				ChatRoomData room = Get(ChatRoomData.GetKey(row));
				if (room != null)
					room.members.Remove(DatabaseTools.GetKey(row, MEMBER_UID));
			}
		}
	}
}
