/*
 * Decodes one market place row from a server hashtable, guarded by the base timestamp check, and
 * exposes member uid plus group id as the composite key MarketPlaceDB files it under.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A member's mutual-aid request for goods ("user_marketplace"): which item, how many asked and
	/// received, and the weights sent and requested.
	/// </summary>
	public class MarketPlaceData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string GROUP_ID = "group_id";
			public const string ITEM_ID = "item_id";
			public const string ITEM_NUM = "item_num";
			public const string RECEIVE_NUM = "receive_num";
			public const string REQUESTING = "requesting";
			public const string REQUEST_WEIGHT = "request_weight";
			public const string SEND_WEIGHT = "send_weight";
		}

		long _uid;
		long _groupId;
		public long ItemId;
		public long ItemNum;
		public long ReceiveNum;
		public bool IsRequesting;
		public long RequestWeigth;
		public long SendWeigth;

		/// <summary>
		/// Built fresh on each read from the two private fields, so it follows any uid or group id
		/// Decode writes.
		/// </summary>
		public MarketPlaceDataKey DataKey
		{
			get { return new MarketPlaceDataKey(_uid, _groupId); }
		}

		public static MarketPlaceDataKey GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			// Both start at 0, so a field the helper leaves unset yields 0, and MarketPlaceDB
			// treats uid 0 as no key.
			long uid = 0;
			long groupId = 0;
			DatabaseTools.UpdateData(data, Params.UID, ref uid);
			DatabaseTools.UpdateData(data, Params.GROUP_ID, ref groupId);
			return new MarketPlaceDataKey(uid, groupId);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// When the base check rejects updateTime, no field is read and false is returned.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// Results are OR-ed, so true means at least one field reported a change.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref _uid);
			changed |= DatabaseTools.UpdateData(data, Params.GROUP_ID, ref _groupId);
			changed |= DatabaseTools.UpdateData(data, Params.ITEM_ID, ref ItemId);
			changed |= DatabaseTools.UpdateData(data, Params.ITEM_NUM, ref ItemNum);
			changed |= DatabaseTools.UpdateData(data, Params.RECEIVE_NUM, ref ReceiveNum);
			changed |= DatabaseTools.UpdateData(data, Params.REQUESTING, ref IsRequesting);
			changed |= DatabaseTools.UpdateData(data, Params.REQUEST_WEIGHT, ref RequestWeigth);
			changed |= DatabaseTools.UpdateData(data, Params.SEND_WEIGHT, ref SendWeigth);
			return changed;
		}
	}
}
