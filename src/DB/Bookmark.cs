using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A map tile the player bookmarked ("user_bookmark"): where, under which name and type (0
	/// location, 1 favourite, 2 camp), and when.
	/// </summary>
	public class Bookmark : BaseData
	{
		public struct Params
		{
			public const string LOCATION = "location";
			public const string NAME = "name";
			public const string TYPE = "type";
			public const string CTIME = "ctime";
		}

		public Coordinate coordinate;
		public string markName = string.Empty;
		public int type;
		public long ctime;

		/// <summary>
		/// Bookmarks are keyed by their tile.
		/// </summary>
		public static string GetKey(Coordinate location)
		{
			return location.K + ":" + location.X + ":" + location.Y;
		}

		public static string GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return null;
			Coordinate location = new Coordinate();
			return location.Decode(data[Params.LOCATION]) ? GetKey(location) : null;
		}

		/// <summary>
		/// The bookmark as the server takes it.
		/// </summary>
		public Hashtable Encode()
		{
			Hashtable data = new Hashtable();
			Hashtable location = new Hashtable();
			location[Coordinate.Params.LOCATION_K] = coordinate.K;
			location[Coordinate.Params.LOCATION_X] = coordinate.X;
			location[Coordinate.Params.LOCATION_Y] = coordinate.Y;
			data[Params.LOCATION] = location;
			data[Params.NAME] = markName;
			data[Params.TYPE] = type;
			return data;
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= coordinate.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref markName);
			changed |= DatabaseTools.UpdateData(data, Params.TYPE, ref type);
			changed |= DatabaseTools.UpdateData(data, Params.CTIME, ref ctime);
			return changed;
		}
	}
}
