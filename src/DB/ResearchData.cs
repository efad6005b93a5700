/*
 * Decodes one research row from a server hashtable, keyed by research id, applying it only when
 * the base timestamp check accepts updateTime.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One research of the player ("research"): its level's config id and the job researching it.
	/// </summary>
	public class ResearchData : BaseData
	{
		public struct Params
		{
			public const string RESEARCH_ID = "research_id";
			public const string LEVEL = "level";
			public const string JOB_ID = "job_id";
		}

		public long researchId;
		public long level;
		public long jobId;

		/// <summary>
		/// Reads the research id from a row through the shared key helper.
		/// </summary>
		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.RESEARCH_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// True when research id, level or job id reported a change.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.RESEARCH_ID, ref researchId);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref level);
			changed |= DatabaseTools.UpdateData(data, Params.JOB_ID, ref jobId);
			return changed;
		}
	}
}
