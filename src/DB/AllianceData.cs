/*
 * Holds one alliance's state as decoded from the server, plus the sub-containers for its members,
 * relations, help requests and trades. Decode copies each known field from the payload Hashtable
 * and replaces the custom rank names when the payload carries them. The containers are filled by
 * their own code; for example, AllianceDiplomacyContainer finds this object through DBManager and
 * writes into diplomacy. GetTitleName and FortressContainsCoordinate answer questions against this
 * state, and the latter queries the zone border store on every call.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One alliance as the server sends it in "alliance": its name and symbol, level, funds and
	/// prestige, its requirements and messages, and its roster, relations and help requests.
	/// </summary>
	public class AllianceData : BaseData
	{
		public struct Params
		{
			public const string KEY = "alliance";
			public const string ALLIANCE_ID = "alliance_id";
			public const string NAME = "name";
			public const string ACRONYM = "acronym";
			public const string SYMBOL_CODE = "symbol_code";
			public const string LEVEL = "level";
			public const string XP = "xp";
			public const string FUND = "fund";
			public const string GIFT_POINTS = "gift_points";
			public const string POWER = "power";
			public const string MEMBER_COUNT = "member_count";
			public const string MEMBER_MAX = "member_max";
			public const string LANGUAGE = "language";
			public const string ANNOUNCEMENT = "announcement";
			public const string PUBLIC_MESSAGE = "public_message";
			public const string IS_PRIVATE = "is_private";
			public const string LEVEL_LIMIT = "level_limit";
			public const string POWER_LIMIT = "power_limit";
			public const string CREATOR_ID = "creator_id";
			public const string WORLD_ID = "world_id";
			public const string TECH_MARK = "tech_mark";
			public const string MANA_POINT = "mana_point";
			public const string ELIXIR_LIMIT = "elixir_limit";
			public const string SACRIFICE_CRYSTAL = "sacrifice_crystal";
			public const string WEEKLY_SACRIFICE_CRYSTAL = "weekly_sacrifice_crystal";
			public const string CURRENT_PRESTIGE = "current_prestige";
			public const string WEEKLY_PRESTIGE = "weekly_prestige";
			public const string ACHIEVEMENT_PRESTIGE = "achievement_prestige";
			public const string SACRIFICE_PRESTIGE = "sacrifice_prestige";
			public const string CELEBRATION_PRESTIGE = "celebration_prestige";
			public const string CELEBRATION_POINT = "celebration_point";
			public const string SERVANT_ID = "servant_id";
			public const string TITLE_NAMES = "title_names";
			public const string AC_GROUP_ID = "ac_group_id";
			public const string AC_REGISTER_TIME = "ac_register_time";
		}

		public long allianceId;
		/// <summary>
		/// String fields start as empty strings, so reading them before the first Decode gives ""
		/// rather than null.
		/// </summary>
		public string allianceName = string.Empty;
		public string allianceAcronym = string.Empty;
		public long allianceSymbolCode;
		public long allianceLevel;
		public long xp;
		public long allianceFund;
		public long giftPoints;
		public long power;
		public long memberCount;
		public long memberMax;
		public string language = string.Empty;
		public string announcement = string.Empty;
		public string publicMessage = string.Empty;
		public bool isPirvate;
		public long levelLimit;
		public long powerLimit;
		public long creatorId;
		public long worldId;
		public long techMark;
		public long manaPoint;
		public long elixirLimit;
		public long SacrificeCrystal;
		public long weeklySacrificeCrystal;
		public long currentPrestige;
		public long weeklyPrestige;
		public long achievementPrestige;
		public long sacrificePrestige;
		public long celebrationPrestige;
		public long celebrationPoint;
		public long servantId;
		public long AcGroupId;
		public long AcRegisterTime;

		/// <summary>
		/// Decode never replaces these containers, so references taken to them stay valid across
		/// updates.
		/// </summary>
		public AllianceMembersContainer members = new AllianceMembersContainer();
		public AllianceDiplomacyContainer diplomacy = new AllianceDiplomacyContainer();
		public AllianceHelpContainer helps = new AllianceHelpContainer();
		internal AllianceTradeContainer trades = new AllianceTradeContainer();

		/// <summary>
		/// Maps a rank number to the name the alliance chose, and is filled only from the
		/// "title_names" table in Decode.
		/// </summary>
		Dictionary<int, string> _titleNames = new Dictionary<int, string>();

		/// <summary>
		/// "(TAG) Name".
		/// </summary>
		public string allianceFullName
		{
			// For acronym "ABC" and name "Knights" this gives "(ABC) Knights". With both empty it
			// gives "() ".
			get { return string.Format("({0}) {1}", allianceAcronym, allianceName); }
		}

		/// <summary>
		/// The name the alliance gave a rank, else the game's name for it.
		/// </summary>
		public string GetTitleName(int title)
		{
			string name;
			// An entry that exists but is empty falls back as well, so title 3 with no custom name
			// yields the text for key "alliance_title_name_3".
			if (_titleNames.TryGetValue(title, out name) && !string.IsNullOrEmpty(name))
				return name;
			return Utils.XLAT("alliance_title_name_" + title);
		}

		/// <summary>
		/// Whether a tile lies inside the territory of one of the alliance's fortresses.
		/// </summary>
		public bool FortressContainsCoordinate(Coordinate location)
		{
			// The border list is fetched from DB_ZoneBorder on every call and scanned linearly, so
			// an alliance with no borders returns false.
			List<ZoneBorderData> borders = DBManager.inst.DB_ZoneBorder.GetZoneBordersByAllianceID(allianceId);
			for (int i = 0; i < borders.Count; ++i)
			{
				if (borders[i].Contains(location))
					return true;
			}
			return false;
		}

		public static long GetKey(object orgData)
		{
			// Reads the alliance id from the payload as the row's key.
			return DatabaseTools.GetKey(orgData, Params.ALLIANCE_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// Nothing is read when the payload is not a Hashtable or the update time is refused,
			// so the old values stay.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// Each field update is folded in with |=, which keeps reading every field after the
			// first change. The result is true if any field changed.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref allianceName);
			changed |= DatabaseTools.UpdateData(data, Params.ACRONYM, ref allianceAcronym);
			changed |= DatabaseTools.UpdateData(data, Params.SYMBOL_CODE, ref allianceSymbolCode);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref allianceLevel);
			changed |= DatabaseTools.UpdateData(data, Params.XP, ref xp);
			changed |= DatabaseTools.UpdateData(data, Params.FUND, ref allianceFund);
			changed |= DatabaseTools.UpdateData(data, Params.GIFT_POINTS, ref giftPoints);
			changed |= DatabaseTools.UpdateData(data, Params.POWER, ref power);
			changed |= DatabaseTools.UpdateData(data, Params.MEMBER_COUNT, ref memberCount);
			changed |= DatabaseTools.UpdateData(data, Params.MEMBER_MAX, ref memberMax);
			changed |= DatabaseTools.UpdateData(data, Params.LANGUAGE, ref language);
			changed |= DatabaseTools.UpdateData(data, Params.ANNOUNCEMENT, ref announcement);
			changed |= DatabaseTools.UpdateData(data, Params.PUBLIC_MESSAGE, ref publicMessage);
			changed |= DatabaseTools.UpdateData(data, Params.IS_PRIVATE, ref isPirvate);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL_LIMIT, ref levelLimit);
			changed |= DatabaseTools.UpdateData(data, Params.POWER_LIMIT, ref powerLimit);
			changed |= DatabaseTools.UpdateData(data, Params.CREATOR_ID, ref creatorId);
			changed |= DatabaseTools.UpdateData(data, Params.WORLD_ID, ref worldId);
			changed |= DatabaseTools.UpdateData(data, Params.TECH_MARK, ref techMark);
			changed |= DatabaseTools.UpdateData(data, Params.MANA_POINT, ref manaPoint);
			changed |= DatabaseTools.UpdateData(data, Params.ELIXIR_LIMIT, ref elixirLimit);
			changed |= DatabaseTools.UpdateData(data, Params.SACRIFICE_CRYSTAL, ref SacrificeCrystal);
			changed |= DatabaseTools.UpdateData(data, Params.WEEKLY_SACRIFICE_CRYSTAL, ref weeklySacrificeCrystal);
			changed |= DatabaseTools.UpdateData(data, Params.CURRENT_PRESTIGE, ref currentPrestige);
			changed |= DatabaseTools.UpdateData(data, Params.WEEKLY_PRESTIGE, ref weeklyPrestige);
			changed |= DatabaseTools.UpdateData(data, Params.ACHIEVEMENT_PRESTIGE, ref achievementPrestige);
			changed |= DatabaseTools.UpdateData(data, Params.SACRIFICE_PRESTIGE, ref sacrificePrestige);
			changed |= DatabaseTools.UpdateData(data, Params.CELEBRATION_PRESTIGE, ref celebrationPrestige);
			changed |= DatabaseTools.UpdateData(data, Params.CELEBRATION_POINT, ref celebrationPoint);
			changed |= DatabaseTools.UpdateData(data, Params.SERVANT_ID, ref servantId);
			changed |= DatabaseTools.UpdateData(data, Params.AC_GROUP_ID, ref AcGroupId);
			changed |= DatabaseTools.UpdateData(data, Params.AC_REGISTER_TIME, ref AcRegisterTime);
			// Title names are handled apart from the other fields because they arrive as a nested
			// table rather than a single value.
			Hashtable titles = data[Params.TITLE_NAMES] as Hashtable;
			if (titles != null)
			{
				// The map is cleared first, so a payload's title list replaces the old one whole,
				// and a rank missing from it goes back to the default name.
				_titleNames.Clear();
				foreach (DictionaryEntry entry in titles)
				{
					int title;
					// An entry is kept only when its key converts to an int and its value is not
					// null. The value is stored as its ToString text.
					if (DatabaseTools.UpdateData(entry.Key, out title) && entry.Value != null)
						_titleNames[title] = entry.Value.ToString();
				}
				// Any payload that carries a title table counts as a change, even when the names
				// match the ones already held.
				changed = true;
			}
			return changed;
		}
	}
}
