using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One legend (hero) of the legend altar: its config id, level and experience, power, skills and
	/// whether it is marching (Status 1) or standing guard (Status 2).
	/// </summary>
	public class LegendData : BaseData
	{
		public struct Params
		{
			public const string LEGEND_ID = "legend_id";
			public const string LEVEL = "level";
			public const string XP = "xp";
			public const string POWER = "power";
			public const string STATUS = "status";
			public const string SKILLS = "skills";
		}

		public long LegendID;
		public long Level;
		public long Xp;
		public long Power;
		public int Status;

		/// <summary>
		/// The legend's skill ids.
		/// </summary>
		public int[] Skills;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.LEGEND_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.LEGEND_ID, ref LegendID);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref Level);
			changed |= DatabaseTools.UpdateData(data, Params.XP, ref Xp);
			changed |= DatabaseTools.UpdateData(data, Params.POWER, ref Power);
			changed |= DatabaseTools.UpdateData(data, Params.STATUS, ref Status);
			ArrayList skills = data[Params.SKILLS] as ArrayList;
			if (skills != null)
			{
				List<int> ids = new List<int>();
				DatabaseTools.UpdateList(data, Params.SKILLS, ids);
				Skills = ids.ToArray();
				changed = true;
			}
			return changed;
		}
	}
}
