using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A member's request for help with a job ("alliance_help"): who asked, for which job, how many
	/// helps are still open and who has helped so far.
	/// </summary>
	public class AllianceHelpData : BaseData
	{
		public struct Params
		{
			public const string ALLIANCE_ID = "alliance_id";
			public const string UID = "uid";
			public const string JOB_ID = "job_id";
			public const string HELP_AVAILABLE = "help_available";
			public const string TRACE = "trace";
			public const string LOG = "log";
		}

		/// <summary>
		/// What names a request: the alliance, the member and the job.
		/// </summary>
		public struct Identifier
		{
			public long allianceId;
			public long uid;
			public long jobId;

			public Identifier(long allianceId, long uid, long jobId)
			{
				this.allianceId = allianceId;
				this.uid = uid;
				this.jobId = jobId;
			}

			public override string ToString()
			{
				return string.Format("alliance {0} uid {1} job {2}", allianceId, uid, jobId);
			}
		}

		public Identifier identifier;
		public long helpAvailable;
		/// <summary>
		/// What the job is, e.g. {"event_type": ..., ...}.
		/// </summary>
		public Hashtable trace;
		List<long> _helpers = new List<long>();

		public int GetLogCount()
		{
			return _helpers.Count;
		}

		/// <summary>
		/// Whether the player uid has already helped.
		/// </summary>
		public bool FindMyLog(long uid)
		{
			return _helpers.Contains(uid);
		}

		public static Identifier GetIdentifier(Hashtable data)
		{
			Identifier id = new Identifier();
			DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref id.allianceId);
			DatabaseTools.UpdateData(data, Params.UID, ref id.uid);
			DatabaseTools.UpdateData(data, Params.JOB_ID, ref id.jobId);
			return id;
		}

		public bool Decode(Hashtable data, long updateTime)
		{
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref identifier.allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref identifier.uid);
			changed |= DatabaseTools.UpdateData(data, Params.JOB_ID, ref identifier.jobId);
			changed |= DatabaseTools.UpdateData(data, Params.HELP_AVAILABLE, ref helpAvailable);
			changed |= DatabaseTools.UpdateData(data, Params.TRACE, ref trace);
			ArrayList log = data[Params.LOG] as ArrayList;
			if (log != null)
			{
				_helpers.Clear();
				for (int i = 0; i < log.Count; ++i)
				{
					long helper;
					if (DatabaseTools.UpdateData(log[i], out helper))
						_helpers.Add(helper);
				}
				changed = true;
			}
			return changed;
		}
	}
}
