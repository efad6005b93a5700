/*
 * Decodes one quick search hit from a server hashtable; unlike the stored rows it carries no
 * timestamp, so every Decode call applies.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One tile a quick map search found: its location and resource.
	/// </summary>
	public class QuickSearchResultDB
	{
		public struct Params
		{
			public const string LOCATION = "location";
			public const string RESOURCE_ID = "resource_id";
			public const string RESOURCE_TYPE = "resource_type";
			public const string RESOURCE_LEVEL = "resource_level";
		}

		public Coordinate location;
		public long resource_id;
		public int resource_type;
		public int resource_level;

		public bool Decode(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return false;

			bool changed = false;
			// The location value is handed to Coordinate's own Decode, whose result is OR-ed in
			// like the helper calls.
			changed |= location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateData(data, Params.RESOURCE_ID, ref resource_id);
			changed |= DatabaseTools.UpdateData(data, Params.RESOURCE_TYPE, ref resource_type);
			changed |= DatabaseTools.UpdateData(data, Params.RESOURCE_LEVEL, ref resource_level);
			// True when any of the four parts reported a change; a non-hashtable input returns
			// false.
			return changed;
		}
	}
}
