/*
 * Holds one chat room row; Decode fills the room fields from the payload and reports a change.
 * Members are not decoded here: ChatRoomDB fills them from roster rows, so re-decoding a room
 * keeps its members.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A chat room the player belongs to ("chat_room"): its channel and name, and its members from the
	/// "chat_room_roster" rows.
	/// </summary>
	public class ChatRoomData : BaseData
	{
		public struct Params
		{
			public const string ROOM_ID = "room_id";
			public const string CHANNEL_ID = "channel_id";
			public const string NAME = "name";
			public const string OWNER_UID = "owner_uid";
		}

		public long roomId;
		public long channelId;
		public string name = string.Empty;
		public long ownerUid;

		/// <summary>
		/// Member uid to member, written only by ChatRoomDB's roster methods.
		/// </summary>
		public Dictionary<long, ChatRoomMember> members = new Dictionary<long, ChatRoomMember>();

		public static long GetKey(object orgData)
		{
			// A payload without "room_id" gives 0, which ChatRoomDB treats as no key.
			return DatabaseTools.GetKey(orgData, Params.ROOM_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// A rejected update time or a non-Hashtable payload leaves all fields untouched.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ROOM_ID, ref roomId);
			changed |= DatabaseTools.UpdateData(data, Params.CHANNEL_ID, ref channelId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref name);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref ownerUid);
			return changed;
		}
	}
}
