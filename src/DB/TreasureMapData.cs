/*
 * Holds one treasure-map row, with its config id and target tile, and refreshes it from a
 * Hashtable payload.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A treasure map the player owns ("treasure_map"): its config and the tile it leads to.
	/// </summary>
	public class TreasureMapData : BaseData
	{
		public struct Params
		{
			public const string MAP_ID = "map_id";
			public const string CONFIG_ID = "config_id";
			public const string LOCATION = "location";
		}

		public long MapId;
		public long ConfigId;
		public Coordinate Location;

		/// <summary>
		/// MapX and MapY read straight through to Location, so they follow each decode.
		/// </summary>
		public long MapX
		{
			get { return Location.X; }
		}

		public long MapY
		{
			get { return Location.Y; }
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.MAP_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.MAP_ID, ref MapId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			// The location value is handed whole to Coordinate.Decode. A missing "location" key
			// reaches it as null, because the Hashtable indexer returns null for absent keys.
			changed |= Location.Decode(data[Params.LOCATION]);
			return changed;
		}
	}
}
