/*
 * Holds one artifact row: which artifact it is, its kingdom, its holder, and two end times. The
 * remaining-time properties compare those end times with the current server timestamp on every
 * read and clamp the result at 0. GetKey combines kingdom and artifact id into one long so that
 * rows from several kingdoms can share one key space.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One artifact of a kingdom ("artifact"): which artifact, who holds it, and when its protection
	/// and cooldown end.
	/// </summary>
	public class ArtifactData : BaseData
	{
		/// <summary>
		/// Payload keys read by Decode and GetKey.
		/// </summary>
		public struct Params
		{
			public const string ARTIFACT_ID = "artifact_id";
			public const string WORLD_ID = "world_id";
			public const string OWNER_UID = "owner_uid";
			public const string CD_END_TIME = "cd_end_time";
			public const string PROTECTED_END_TIME = "protected_end_time";
		}

		public int ArtifactId;
		public long WorldId;
		public long OwnerUid;
		/// <summary>
		/// End times are kept private; callers read them through the remaining-time properties.
		/// </summary>
		long _cdEndTime;
		long _protectedEndTime;

		public long CooldownLeftTime
		{
			get
			{
				// The result is in ServerTimestamp's units and never negative: with an end time of
				// 1000 and a current time of 1200 it returns 0, and with 1300 it returns 100.
				long left = _cdEndTime - NetServerTime.inst.ServerTimestamp;
				return left > 0 ? left : 0;
			}
		}

		public bool IsCooldown
		{
			// Recomputed against the server clock on every read, so it turns false by itself once
			// the cooldown ends.
			get { return CooldownLeftTime > 0; }
		}

		public long ProtectedLeftTime
		{
			get
			{
				// Clamped at 0 in the same way as CooldownLeftTime.
				long left = _protectedEndTime - NetServerTime.inst.ServerTimestamp;
				return left > 0 ? left : 0;
			}
		}

		/// <summary>
		/// Artifacts are keyed by kingdom and artifact id.
		/// </summary>
		public static long GetKey(long worldId, long artifactId)
		{
			// For world 3 and artifact 12 the key is 300012; keys stay distinct only while
			// artifact ids are below 100000.
			return worldId * 100000 + artifactId;
		}

		public static long GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			long worldId = 0;
			long artifactId = 0;
			DatabaseTools.UpdateData(data, Params.WORLD_ID, ref worldId);
			DatabaseTools.UpdateData(data, Params.ARTIFACT_ID, ref artifactId);
			// A row without "artifact_id" gives 0, which callers treat as no key; a missing
			// "world_id" leaves the world part at 0.
			return artifactId == 0 ? 0 : GetKey(worldId, artifactId);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// A rejected update time or a non-Hashtable payload leaves all fields untouched.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ARTIFACT_ID, ref ArtifactId);
			changed |= DatabaseTools.UpdateData(data, Params.WORLD_ID, ref WorldId);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OwnerUid);
			changed |= DatabaseTools.UpdateData(data, Params.CD_END_TIME, ref _cdEndTime);
			changed |= DatabaseTools.UpdateData(data, Params.PROTECTED_END_TIME, ref _protectedEndTime);
			// True when any field, including the private end times, changed.
			return changed;
		}
	}
}
