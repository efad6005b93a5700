using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One research of the player's alliance ("alliance_tech"): the research (its config id, by level),
	/// the donations towards it and the job researching it.
	/// </summary>
	public class AllianceTechData : BaseData
	{
		public struct Params
		{
			public const string RESEARCH_ID = "research_id";
			public const string DONATION = "donation";
			public const string JOB_ID = "job_id";
		}

		public long researchId;
		public long donation;
		public long jobId;

		/// <summary>
		/// The research's config row.
		/// </summary>
		public AllianceTechInfo info
		{
			get { return ConfigManager.inst.DB_AllianceTech.GetItem(researchId); }
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.RESEARCH_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.RESEARCH_ID, ref researchId);
			changed |= DatabaseTools.UpdateData(data, Params.DONATION, ref donation);
			changed |= DatabaseTools.UpdateData(data, Params.JOB_ID, ref jobId);
			return changed;
		}
	}
}
