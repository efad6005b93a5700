using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One unit's wounded troops of a member in the alliance hospital: how many lie there and how many
	/// are healing.
	/// </summary>
	public class AllianceHospitalHealingData
	{
		public struct Params
		{
			public const string TOTAL = "total";
			public const string HEALING = "healing";
		}

		public long total;
		public long healing;

		public bool Decode(Hashtable data)
		{
			if (data == null)
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.TOTAL, ref total);
			changed |= DatabaseTools.UpdateData(data, Params.HEALING, ref healing);
			return changed;
		}
	}
}
