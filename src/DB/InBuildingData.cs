using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Something a building holds or produces, e.g. {"type": "gen_boost", "value": ...} or the troops a
	/// barracks trains.
	/// </summary>
	public class InBuildingData
	{
		public struct Params
		{
			public const string TYPE = "type";
			public const string VALUE = "value";
		}

		public string type = string.Empty;
		public string value = string.Empty;

		internal bool Decode(Hashtable data)
		{
			if (data == null)
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.TYPE, ref type);
			changed |= DatabaseTools.UpdateData(data, Params.VALUE, ref value);
			return changed;
		}
	}
}
