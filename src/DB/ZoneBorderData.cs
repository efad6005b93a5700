/*
 * Holds one alliance territory row: its id, owning alliance, centre tile and radius, decoded from
 * a server Hashtable. Contains tests a tile against the square this row describes.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The territory of an alliance fortress ("zone_border"): the square of tiles within radius of its
	/// location.
	/// </summary>
	public class ZoneBorderData : BaseData
	{
		public struct Params
		{
			public const string BORDER_ID = "border_id";
			public const string ALLIANCE_ID = "alliance_id";
			public const string LOCATION = "location";
			public const string RADIUS = "radius";
		}

		public long BorderId;
		public long AllianceID;
		public Coordinate Location;
		public long Radius;

		/// <summary>
		/// Whether the tile lies in the territory.
		/// </summary>
		public bool Contains(Coordinate location)
		{
			// Tiles in another kingdom (different K) are never inside.
			if (location.K != Location.K)
				return false;
			long dx = location.X - Location.X;
			long dy = location.Y - Location.Y;
			// The test is inclusive on every side, so the area is (2 * Radius + 1) squared tiles.
			// For example, centre (100, 200) with Radius 2 covers x 98 to 102 and y 198 to 202,
			// which is 25 tiles. Radius 0 covers only the centre, and a negative radius covers
			// nothing.
			return dx >= -Radius && dx <= Radius && dy >= -Radius && dy <= Radius;
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.BORDER_ID);
		}

		/// <summary>
		/// Returns false when the row is not a Hashtable or CheckAndResetUpdateTime refuses
		/// updateTime. Every field, the location included, is still read because |= always
		/// evaluates its right side.
		/// </summary>
		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.BORDER_ID, ref BorderId);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceID);
			changed |= Location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateData(data, Params.RADIUS, ref Radius);
			return changed;
		}
	}
}
