using System.Collections;

namespace DB
{
	/// <summary>
	/// The dragon that goes with a march or a battle: level, tendency and phantom state.
	/// </summary>
	public class DragonInfo
	{
		public struct Params
		{
			public const string LEVEL = "level";
			public const string TENDENCY = "tendency";
			public const string PHANTOM_END_TIME = "phantom_end_time";
			public const string IS_DRAGON_IN = "is_dragon_in";
		}

		public long level;
		public DragonData.Tendency tendency = DragonData.Tendency.normal;
		public long phantomEndTime;
		public bool isDragonIn;

		/// <summary>
		/// The dragon along is a phantom while its phantom time runs.
		/// </summary>
		public bool isPhantom
		{
			get { return phantomEndTime > NetServerTime.inst.ServerTimestamp; }
		}

		/// <summary>
		/// Reads the dragon table; a dragon that is sent is taken to be along unless the table says
		/// otherwise.
		/// </summary>
		public bool Decode(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return false;

			bool changed = false;
			if (!isDragonIn)
			{
				isDragonIn = true;
				changed = true;
			}
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref level);
			DragonData.Tendency newTendency;
			if (DatabaseTools.UpdateData(data, Params.TENDENCY, out newTendency) && newTendency != tendency)
			{
				tendency = newTendency;
				changed = true;
			}
			changed |= DatabaseTools.UpdateData(data, Params.PHANTOM_END_TIME, ref phantomEndTime);
			changed |= DatabaseTools.UpdateData(data, Params.IS_DRAGON_IN, ref isDragonIn);
			return changed;
		}
	}
}
