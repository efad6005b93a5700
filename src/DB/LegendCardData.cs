using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One hero card of the hero council ("legend"): which hero, its level and experience, stars and
	/// score, and the council seat it holds.
	/// </summary>
	public class LegendCardData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string LEGEND_ID = "legend_id";
			public const string LEVEL = "level";
			public const string XP = "xp";
			public const string CURRENT_LEVEL_XP = "current_level_xp";
			public const string STAR = "star";
			public const string SCORE = "score";
			public const string POSITION = "position";
		}

		public long Uid;
		public long LegendId;
		public long Level;
		public long XP;
		public long CurrentLevelXP;
		public int Star;
		public long Score;
		/// <summary>
		/// The council seat the hero is appointed to ("position"), 0 for none.
		/// </summary>
		int _seat;

		/// <summary>
		/// The council seat the hero belongs to: its title's position (config "parliament_position"),
		/// whether or not it is appointed there.
		/// </summary>
		public int OriginPosition
		{
			get
			{
				ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(LegendId);
				return info != null ? info.parliamentPosition : _seat;
			}
		}

		public int Position
		{
			get { return OriginPosition; }
		}

		/// <summary>
		/// The hero holds its council seat.
		/// </summary>
		public bool PositionAssigned
		{
			get { return _seat > 0; }
		}

		public bool IsMaxLevel
		{
			get { return Level >= HeroCardUtils.GetHeroMaxLevel(LegendId); }
		}

		public string HeroName
		{
			get
			{
				ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(LegendId);
				return info != null ? info.Name : string.Empty;
			}
		}

		/// <summary>
		/// The name of the item the hero's fragments are.
		/// </summary>
		public string HeroFragmentName
		{
			get
			{
				ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(LegendId);
				ItemStaticInfo item = info != null ? ConfigManager.inst.DB_Items.GetItem(info.chipItem) : null;
				return item != null ? Utils.XLAT(item.Loc_Name_Id) : string.Empty;
			}
		}

		public static string GetKey(long uid, long legendId)
		{
			return uid + "_" + legendId;
		}

		public static string GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			long uid = 0;
			long legendId = 0;
			DatabaseTools.UpdateData(data, Params.UID, ref uid);
			DatabaseTools.UpdateData(data, Params.LEGEND_ID, ref legendId);
			return legendId == 0 ? null : GetKey(uid, legendId);
		}

		/// <summary>
		/// Reads a card sent outside the table, e.g. another player's council.
		/// </summary>
		public bool Decode(object orgData)
		{
			return Decode(orgData, _updateTime);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.LEGEND_ID, ref LegendId);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref Level);
			changed |= DatabaseTools.UpdateData(data, Params.XP, ref XP);
			changed |= DatabaseTools.UpdateData(data, Params.CURRENT_LEVEL_XP, ref CurrentLevelXP);
			changed |= DatabaseTools.UpdateData(data, Params.STAR, ref Star);
			changed |= DatabaseTools.UpdateData(data, Params.SCORE, ref Score);
			changed |= DatabaseTools.UpdateData(data, Params.POSITION, ref _seat);
			return changed;
		}
	}
}
