/*
 * Decodes one alliance store stock row from a server hashtable. The row's identity is the trio of
 * alliance id, item id and type. GetKey reads it from a payload, and dataKey rebuilds it from the
 * stored fields, so both can be matched in the DB's dictionary.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An item the alliance keeps in stock in its store ("alliance_store"): which shop item, of which
	/// store, how many.
	/// </summary>
	public class AllianceStoreData : BaseData
	{
		public struct Params
		{
			public const string ALLIANCE_ID = "alliance_id";
			public const string ITEM_ID = "item_id";
			public const string QUANTITY = "quantity";
			public const string TYPE = "type";
		}

		long _allianceId;
		long _itemId;
		public long quantity;
		string _type = string.Empty;

		public AllianceStoreDataKey dataKey
		{
			// Builds a new key from the current fields on every read, so the key changes after a
			// decode that changes any of them.
			get { return new AllianceStoreDataKey(_allianceId, _itemId, _type); }
		}

		public static AllianceStoreDataKey GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			long allianceId = 0;
			long itemId = 0;
			DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			string type = string.Empty;
			DatabaseTools.UpdateData(data, Params.ITEM_ID, ref itemId);
			DatabaseTools.UpdateData(data, Params.TYPE, ref type);
			return new AllianceStoreDataKey(allianceId, itemId, type);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// Rejects the payload before any field changes if it is not a Hashtable or if
			// CheckAndResetUpdateTime refuses this updateTime.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref _allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.ITEM_ID, ref _itemId);
			changed |= DatabaseTools.UpdateData(data, Params.QUANTITY, ref quantity);
			changed |= DatabaseTools.UpdateData(data, Params.TYPE, ref _type);
			// Returns true when any field changed. Each |= runs its call, so all four fields are
			// read.
			return changed;
		}
	}
}
