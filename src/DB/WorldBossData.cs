using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A festival boss on the world map ("festival_boss"): which boss, its health and when it was
	/// placed.
	/// </summary>
	public class WorldBossData : BaseData
	{
		public struct Params
		{
			public const string BOSS_ID = "boss_id";
			public const string CONFIG_ID = "config_id";
			public const string HP = "hp";
			public const string PLACE_TIME = "place_time";
			public const string LOCATION = "location";
		}

		public long bossId;
		public long configId;
		/// <summary>
		/// Health left, in percent.
		/// </summary>
		public long HP;
		public long placeTime;
		public Coordinate Location;

		/// <summary>
		/// Health left, from 0 to 1.
		/// </summary>
		public float Progress
		{
			get { return HP / 100f; }
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.BOSS_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.BOSS_ID, ref bossId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref configId);
			changed |= DatabaseTools.UpdateData(data, Params.HP, ref HP);
			changed |= DatabaseTools.UpdateData(data, Params.PLACE_TIME, ref placeTime);
			changed |= Location.Decode(data[Params.LOCATION]);
			return changed;
		}
	}
}
