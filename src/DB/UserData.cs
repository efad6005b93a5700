/*
 * Holds one player's profile as decoded from the server. Decode applies whichever keys a push
 * carries onto the flat fields, the Currency object, and the collections for settings, unlocked
 * portraits, auction holds and relocation. Computed properties derive display strings and states
 * from those fields, reading the server clock for the mute timer, the wonder title config for
 * title art and the alliance store for the tag. Set fills the core fields by hand when no server
 * row exists.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One player's profile as the server sends it in "user_info": name, portrait, alliance, kingdom,
	/// currencies and flags. The local player's row is also PlayerData.userData.
	/// </summary>
	public class UserData : BaseData
	{
		public struct Params
		{
			public const string KEY = "user_info";
			public const string UID = "uid";
			public const string NAME = "name";
			public const string PORTRAIT = "portrait";
			public const string ICON = "icon";
			public const string ICON_CD = "icon_cd";
			public const string ICON_STATUS = "icon_status";
			public const string LORD_TITLE = "lord_title";
			public const string TITLE = "title";
			public const string ALLIANCE_ID = "alliance_id";
			public const string CHANNEL_ID = "channel_id";
			public const string WORLD_ID = "world_id";
			public const string CURRENT_WORLD_ID = "current_world_id";
			public const string LAST_WORLD_ID = "last_world_id";
			public const string POWER = "power";
			public const string VIP_POINT = "vip_point";
			public const string VIP_JOB_ID = "vip_job_id";
			public const string LANGUAGE = "language";
			public const string GROUP_NAME = "group_name";
			public const string SIGNATURE = "signature";
			public const string LAST_LOGIN = "last_login";
			public const string CTIME = "ctime";
			public const string MONSTER_LEVEL = "monster_level";
			public const string TROOPS_KILLED = "troops_killed";
			public const string SKILL_POINT = "skill_point";
			public const string SKILL_POINT_RECOVER_TIME = "skill_point_recover_time";
			public const string DRAGON_POWER = "dragon_power";
			public const string DRAGON_COIN = "dragon_coin";
			public const string COPPER_COIN = "copper_coin";
			public const string MERLIN_COIN = "merlin_coin";
			public const string VALOR_COIN = "valor_coin";
			public const string EMBLEM_ESSENCE = "emblem_essence";
			public const string GOLD = "gold";
			public const string HONOR = "honor";
			public const string STEEL = "steel";
			public const string SHUT_UP_END_TIME = "shut_up_end_time";
			public const string SETTING = "setting";
			public const string UNLOCKED_PORTRAITS = "unlocked_portraits";
			public const string AUCTION_HOLD_GOLD = "auction_hold_gold";
			public const string RELOCATION = "relocation";
			public const string AC_GROUP_ID = "ac_group_id";
			public const string AC_ALLIANCE_ID = "ac_alliance_id";
			public const string AC_END_TIME = "ac_end_time";
		}

		/// <summary>
		/// The player's currencies: gold, alliance honor and steel.
		/// </summary>
		public class Currency
		{
			public long gold;
			public long honor;
			public long steel;
		}

		/// <summary>
		/// Portrait ids are appended to these prefixes to form resource paths; for example,
		/// portrait 5 gives PORTRAIT_PATH followed by "5".
		/// </summary>
		const string PORTRAIT_ICON_PATH = "Texture/Hero/Portrait_Icon/player_portrait_icon_";
		const string PORTRAIT_PATH = "Texture/Hero/player_portrait_";

		public long uid;
		public string userName = string.Empty;
		public long portrait;
		public string Icon = string.Empty;
		public long IconCd;
		public long IconStatus;
		public long LordTitle;
		public long Title;
		public long allianceId;
		public long channelId;
		public long world_id;
		public long current_world_id;
		public long LastWorldID;
		public long power;
		public long vipPoint;
		public long vipJobId;
		public string language = string.Empty;
		public string groupName = string.Empty;
		public string signature = string.Empty;
		public long lastLogin;
		/// <summary>
		/// Decode never writes online; it keeps whatever value it was given.
		/// </summary>
		public bool online;
		public long CTime;
		public long monster_level;
		public long troopsKilled;
		public long skillPoint;
		public long skillPointRecoverTime;
		public long dragon_power;
		public long dragon_coin;
		public long copper_coin;
		public long MerlinCoin;
		public long ValorCoin;
		public long EmblemEssence;
		public long shutUpEndTime;
		/// <summary>
		/// Gold, honor and steel are decoded straight into this object, so holders of the currency
		/// reference see new values without fetching it again.
		/// </summary>
		public Currency currency = new Currency();
		public long AcGroupId;
		public long AcAllianceId;
		public long AcEndTime;
		/// <summary>
		/// Stays null until a push contains the relocation key.
		/// </summary>
		public RelocationInfo RelocationInfo;
		/// <summary>
		/// Maps an auction id to the gold held for it. Decode rebuilds it whole and keeps only
		/// positive amounts.
		/// </summary>
		public Dictionary<long, long> AuctionHoldGoldDic = new Dictionary<long, long>();

		/// <summary>
		/// Setting ids are stored as strings because they come from Hashtable keys. Decode merges
		/// into this map and never drops a key.
		/// </summary>
		Dictionary<string, long> _settings = new Dictionary<string, long>();
		List<long> _unlockedPortraits = new List<long>();

		public static string GetPortraitIconPath(long portrait)
		{
			return PORTRAIT_ICON_PATH + portrait;
		}

		public static string BuildPortraitPath(long portrait)
		{
			return PORTRAIT_PATH + portrait;
		}

		public string PortraitIconPath
		{
			get { return GetPortraitIconPath(portrait); }
		}

		public string PortraitPath
		{
			get { return BuildPortraitPath(portrait); }
		}

		/// <summary>
		/// The player lives in another kingdom than the one whose map it is on now.
		/// </summary>
		public bool IsForeigner
		{
			// A current_world_id of 0 counts as not placed on any map, so the player is not
			// foreign. For example, world_id 12 on current 15 is foreign, while 12 on 12 is not.
			get { return current_world_id != 0 && world_id != current_world_id; }
		}

		/// <summary>
		/// The player is in a pit (event) kingdom.
		/// </summary>
		public bool IsPit
		{
			// Uses the same 0 guard as IsForeigner before the id is cast to int for MapUtils.
			get { return current_world_id != 0 && MapUtils.IsPitWorld((int)current_world_id); }
		}

		public bool IsKing
		{
			get { return Title == WonderTitleInfo.KING_ID; }
		}

		public long ShutUpLeftTime
		{
			get
			{
				// For example, an end of 1000 at server time 940 leaves 60. An end already passed
				// clamps to 0, so IsShutUp turns false on its own once the time runs out.
				long left = shutUpEndTime - NetServerTime.inst.ServerTimestamp;
				return left > 0 ? left : 0;
			}
		}

		public bool IsShutUp
		{
			get { return ShutUpLeftTime > 0; }
		}

		WonderTitleInfo TitleInfo
		{
			// Title 0 means no title and skips the config lookup; the config is keyed by the title
			// id as text.
			get { return Title == 0 ? null : ConfigManager.inst.DB_WonderTitle.Get(Title.ToString()); }
		}

		public string TitleIconPath
		{
			get
			{
				WonderTitleInfo info = TitleInfo;
				return info != null ? info.icon : string.Empty;
			}
		}

		public string TitleBgPath
		{
			get
			{
				WonderTitleInfo info = TitleInfo;
				// The background art uses the icon's name with "_bg" appended. Both paths are
				// empty when there is no title or no config row.
				return info != null ? info.icon + "_bg" : string.Empty;
			}
		}

		AllianceData Alliance
		{
			// Only positive alliance ids are looked up. A row not yet in the alliance store also
			// gives null, and the name then shows without a tag.
			get { return allianceId > 0 ? DBManager.inst.DB_Alliance.Get(allianceId) : null; }
		}

		/// <summary>
		/// "(TAG)Name" while in an alliance, else the name alone.
		/// </summary>
		public string userName_Alliance_Name
		{
			get
			{
				AllianceData alliance = Alliance;
				if (alliance != null && !string.IsNullOrEmpty(alliance.allianceAcronym))
					return "(" + alliance.allianceAcronym + ")" + userName;
				return userName;
			}
		}

		/// <summary>
		/// userName_Alliance_Name followed by ".k" and the home kingdom.
		/// </summary>
		public string userName_Kingdom_Alliance_Name
		{
			// For example, tag ABC, name Bob and world_id 12 give "(ABC)Bob.k12". The home kingdom
			// is used even while the player is on another map.
			get { return userName_Alliance_Name + ".k" + world_id; }
		}

		/// <summary>
		/// A setting switch as the server keeps it ("setting": {"1": 1, ...}); missing means off.
		/// </summary>
		public bool IsSettingOn(int settingId)
		{
			long value;
			// Any nonzero value counts as on, not only 1.
			return _settings.TryGetValue(settingId.ToString(), out value) && value != 0;
		}

		public bool IsPortraitUnlocked(int portraitId)
		{
			// The int id widens to long to match the stored ids.
			return _unlockedPortraits.Contains(portraitId);
		}

		/// <summary>
		/// Fills a profile that the server did not send, e.g. for a built-in character.
		/// </summary>
		public void Set(long uid, string userName, long allianceId, long portrait, long worldId)
		{
			this.uid = uid;
			this.userName = userName;
			this.allianceId = allianceId;
			this.portrait = portrait;
			this.world_id = worldId;
			// current_world_id is set to the home world too, so a profile built here is never
			// IsForeigner.
			this.current_world_id = worldId;
		}

		/// <summary>
		/// Applies the fields present in orgData; answers whether any changed. Data older than the
		/// last update is refused.
		/// </summary>
		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			// Every UpdateData call runs because |= evaluates its right side each time, and each
			// result is ORed into changed.
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref userName);
			changed |= DatabaseTools.UpdateData(data, Params.PORTRAIT, ref portrait);
			changed |= DatabaseTools.UpdateData(data, Params.ICON, ref Icon);
			changed |= DatabaseTools.UpdateData(data, Params.ICON_CD, ref IconCd);
			changed |= DatabaseTools.UpdateData(data, Params.ICON_STATUS, ref IconStatus);
			changed |= DatabaseTools.UpdateData(data, Params.LORD_TITLE, ref LordTitle);
			changed |= DatabaseTools.UpdateData(data, Params.TITLE, ref Title);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.CHANNEL_ID, ref channelId);
			changed |= DatabaseTools.UpdateData(data, Params.WORLD_ID, ref world_id);
			changed |= DatabaseTools.UpdateData(data, Params.CURRENT_WORLD_ID, ref current_world_id);
			changed |= DatabaseTools.UpdateData(data, Params.LAST_WORLD_ID, ref LastWorldID);
			changed |= DatabaseTools.UpdateData(data, Params.POWER, ref power);
			changed |= DatabaseTools.UpdateData(data, Params.VIP_POINT, ref vipPoint);
			changed |= DatabaseTools.UpdateData(data, Params.VIP_JOB_ID, ref vipJobId);
			changed |= DatabaseTools.UpdateData(data, Params.LANGUAGE, ref language);
			changed |= DatabaseTools.UpdateData(data, Params.GROUP_NAME, ref groupName);
			changed |= DatabaseTools.UpdateData(data, Params.SIGNATURE, ref signature);
			changed |= DatabaseTools.UpdateData(data, Params.LAST_LOGIN, ref lastLogin);
			changed |= DatabaseTools.UpdateData(data, Params.CTIME, ref CTime);
			changed |= DatabaseTools.UpdateData(data, Params.MONSTER_LEVEL, ref monster_level);
			changed |= DatabaseTools.UpdateData(data, Params.TROOPS_KILLED, ref troopsKilled);
			changed |= DatabaseTools.UpdateData(data, Params.SKILL_POINT, ref skillPoint);
			changed |= DatabaseTools.UpdateData(data, Params.SKILL_POINT_RECOVER_TIME, ref skillPointRecoverTime);
			changed |= DatabaseTools.UpdateData(data, Params.DRAGON_POWER, ref dragon_power);
			changed |= DatabaseTools.UpdateData(data, Params.DRAGON_COIN, ref dragon_coin);
			changed |= DatabaseTools.UpdateData(data, Params.COPPER_COIN, ref copper_coin);
			changed |= DatabaseTools.UpdateData(data, Params.MERLIN_COIN, ref MerlinCoin);
			changed |= DatabaseTools.UpdateData(data, Params.VALOR_COIN, ref ValorCoin);
			changed |= DatabaseTools.UpdateData(data, Params.EMBLEM_ESSENCE, ref EmblemEssence);
			changed |= DatabaseTools.UpdateData(data, Params.GOLD, ref currency.gold);
			changed |= DatabaseTools.UpdateData(data, Params.HONOR, ref currency.honor);
			changed |= DatabaseTools.UpdateData(data, Params.STEEL, ref currency.steel);
			changed |= DatabaseTools.UpdateData(data, Params.SHUT_UP_END_TIME, ref shutUpEndTime);
			changed |= DatabaseTools.UpdateData(data, Params.AC_GROUP_ID, ref AcGroupId);
			changed |= DatabaseTools.UpdateData(data, Params.AC_ALLIANCE_ID, ref AcAllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.AC_END_TIME, ref AcEndTime);

			// Settings are merged key by key. An entry marks the row changed only when its key is
			// new or its value differs, and keys missing from this push keep their old values.
			Hashtable settings = data[Params.SETTING] as Hashtable;
			if (settings != null)
			{
				foreach (DictionaryEntry entry in settings)
				{
					long value = 0;
					DatabaseTools.UpdateData(entry.Value, ref value);
					string key = entry.Key.ToString();
					long old;
					if (!_settings.TryGetValue(key, out old) || old != value)
					{
						_settings[key] = value;
						changed = true;
					}
				}
			}

			// Unlike settings, the portrait list is replaced whole. It is cleared and refilled,
			// and the row is reported changed even when the ids are the same as before.
			ArrayList portraits = data[Params.UNLOCKED_PORTRAITS] as ArrayList;
			if (portraits != null)
			{
				_unlockedPortraits.Clear();
				for (int i = 0; i < portraits.Count; ++i)
				{
					long id;
					// Entries for which UpdateData returns false are skipped rather than stored.
					if (DatabaseTools.UpdateData(portraits[i], out id))
						_unlockedPortraits.Add(id);
				}
				changed = true;
			}

			Hashtable holds = data[Params.AUCTION_HOLD_GOLD] as Hashtable;
			if (holds != null)
			{
				// Cleared first so that auctions absent from this push no longer count as holding
				// gold.
				AuctionHoldGoldDic.Clear();
				foreach (DictionaryEntry entry in holds)
				{
					long auctionId = 0;
					long gold = 0;
					DatabaseTools.UpdateData(entry.Key, ref auctionId);
					DatabaseTools.UpdateData(entry.Value, ref gold);
					// Zero or negative amounts are dropped, so an auction with no gold held leaves
					// no entry.
					if (gold > 0)
						AuctionHoldGoldDic[auctionId] = gold;
				}
				changed = true;
			}

			// The presence of the key, not its value, triggers the decode. The same RelocationInfo
			// object is reused across pushes, and the row always counts as changed.
			if (data.ContainsKey(Params.RELOCATION))
			{
				if (RelocationInfo == null)
					RelocationInfo = new RelocationInfo();
				RelocationInfo.Decode(data[Params.RELOCATION]);
				changed = true;
			}
			return changed;
		}
	}
}
