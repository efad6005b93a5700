/*
 * Holds one alliance achievement row from the server: GetKey reads the achievement id so a store
 * can find the row, Decode copies the payload's fields in, and present builds a display object for
 * that id.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One achievement of the player's alliance in the hall of valor ("alliance_achievement"): its
	/// config and status.
	/// </summary>
	public class AllianceAchievementData : BaseData
	{
		public struct Params
		{
			public const string ACHIEVEMENT_ID = "achievement_id";
			public const string ALLIANCE_ID = "alliance_id";
			public const string STATUS = "status";
		}

		public long achievementId;
		public long allianceId;
		public long status;

		BasePresent _present;

		/// <summary>
		/// Shows the achievement's progress; built on first use.
		/// </summary>
		public BasePresent present
		{
			get
			{
				if (_present == null)
				{
					_present = BasePresent.Create(string.Empty, achievementId, achievementId);
					// The achievement id fills both id slots of the present and of its data.
					_present.Data = PresentDataFactory.Instance.CreateData(PresentData.DataType.AllianceAchievement, achievementId, achievementId);
				}
				return _present;
			}
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.ACHIEVEMENT_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// When the payload is not a Hashtable or CheckAndResetUpdateTime rejects updateTime,
			// no field is touched and false is returned.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			// Since |= does not short-circuit, every field is read, and the result is true if any
			// one changed.
			changed |= DatabaseTools.UpdateData(data, Params.ACHIEVEMENT_ID, ref achievementId);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.STATUS, ref status);
			return changed;
		}
	}
}
