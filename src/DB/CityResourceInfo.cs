using System.Collections;

namespace DB
{
	/// <summary>
	/// A city's resources as of its last update: amounts, production per second, storage limits and
	/// the troops' food upkeep. The current amount grows from that point with the server clock.
	/// </summary>
	public class CityResourceInfo
	{
		public struct Params
		{
			public const string UTIME = "utime";
			public const string UPKEEP = "upkeep";
			public const string SPEED_SUFFIX = "_speed";
			public const string LIMIT_SUFFIX = "_limit";
		}

		public enum ResourceType
		{
			FOOD,
			WOOD,
			ORE,
			SILVER
		}

		static readonly string[] NAMES = { "food", "wood", "ore", "silver" };

		double[] _amounts = new double[NAMES.Length];
		double[] _speeds = new double[NAMES.Length];
		double[] _limits = new double[NAMES.Length];
		long _utime;

		/// <summary>
		/// Food the city's troops eat per second.
		/// </summary>
		public double totalUpkeepsInSecond;

		/// <summary>
		/// The amount now: the stored amount plus what was produced since the update, where
		/// production stops at the storage limit and food falls by the upkeep, never below zero.
		/// </summary>
		public double GetCurrentResource(ResourceType type)
		{
			int i = (int)type;
			if (i < 0 || i >= NAMES.Length)
				return 0;
			double amount = _amounts[i];
			long elapsed = NetServerTime.inst.ServerTimestamp - _utime;
			if (elapsed <= 0 || _utime == 0)
				return amount;
			double gain = _speeds[i] * elapsed;
			if (gain > 0 && _limits[i] > 0)
			{
				if (amount >= _limits[i])
					gain = 0;
				else if (amount + gain > _limits[i])
					gain = _limits[i] - amount;
			}
			amount += gain;
			if (type == ResourceType.FOOD)
				amount -= totalUpkeepsInSecond * elapsed;
			return amount > 0 ? amount : 0;
		}

		/// <summary>
		/// Reads {"food": amount, "food_speed": per second, "food_limit": storage, ..., "upkeep": food
		/// per second, "utime": server time of the amounts}.
		/// </summary>
		public bool Decode(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return false;

			bool changed = false;
			for (int i = 0; i < NAMES.Length; ++i)
			{
				changed |= DatabaseTools.UpdateData(data, NAMES[i], ref _amounts[i]);
				changed |= DatabaseTools.UpdateData(data, NAMES[i] + Params.SPEED_SUFFIX, ref _speeds[i]);
				changed |= DatabaseTools.UpdateData(data, NAMES[i] + Params.LIMIT_SUFFIX, ref _limits[i]);
			}
			changed |= DatabaseTools.UpdateData(data, Params.UPKEEP, ref totalUpkeepsInSecond);
			changed |= DatabaseTools.UpdateData(data, Params.UTIME, ref _utime);
			return changed;
		}
	}
}
