/*
 * Declares a catalogue of public string constants that give code-side names to identifier strings,
 * with no methods and no state. Most values have a "Prefix:action" shape with exactly one colon,
 * but the letter case of a prefix varies even within one feature. A second family, gathered mostly
 * in the PUSH region, uses colon-free words, mostly snake_case. Every member is a const, so it is
 * implicitly static, is read as PortType.NAME without an instance, and is fixed at compile time.
 * Several names share one value, so anything keyed on these strings cannot tell those names apart.
 */
using System;

/// <summary>
/// Port type.
/// </summary>
public class PortType
{
    /// <summary>
    /// Because these are const fields, the compiler copies each value into every assembly that
    /// references it. Changing a value here only reaches another assembly once that assembly is
    /// rebuilt too.
    /// </summary>
    public const string DEBUG_SET_TIMER = "Debug:setTimer";
    /// <summary>
    /// Holds exactly the same string as PLAYER_GET_PACKAGE further down. A C# switch cannot list
    /// both as case labels, since duplicate constant labels are a compile error, and a dictionary
    /// keyed by value would treat them as one key.
    /// </summary>
    public const string PAYMENT_GET_PACKAGE = "Player:getIapPackage";
    /// <summary>
    /// Uses a lowercase "player:" prefix while the line above uses "Player:". String equality in C#
    /// (== and string.Equals) is ordinal and case-sensitive by default, so the two prefixes are
    /// different text. A new constant must copy the exact casing of the value it is meant to match.
    /// </summary>
    public const string PAYMENT_REBATE_PACKAGE = "player:paymentPackage";
    public const string PAYMENT_VALIDATE_ORDER = "player:validateAndCreateOrder";
    /// <summary>
    /// Both values here use the "Activity:" prefix with a capital A. The ACTIVITY_* constants
    /// further down use lowercase "activity:", so the two groups do not share a prefix string.
    /// </summary>
    public const string GET_SUPER_LOGIN_STATE = "Activity:getSuperLoginState";
    public const string RECEIVE_SUPER_LOGIN_REWARD = "Activity:receiveSuperLoginReward";

    /// <summary>
    /// This block starts the "casino:" prefix. Lottery, lucky marksman and dice constants all share
    /// it, and so do the CASINO_* constants much further down. The prefix alone therefore does not
    /// tell which feature a value belongs to; only the part after the colon does.
    /// </summary>
    public const string LOAD_DIY_LOTTERY_DATA = "casino:getDiyInfo";
    public const string LOAD_REWARD_LOTTERY_DATA = "casino:getOptionalList";
    /// <summary>
    /// LOTTERY_SAVE ends in "saveLottery". DESTINY_SEAL_SAVE_LOTTERY further down has the same
    /// action word under a "fateSeal:" prefix, so only the prefix keeps the two apart.
    /// </summary>
    public const string LOTTERY_SAVE = "casino:saveLottery";
    /// <summary>
    /// The action words "open" and "claim" also appear after the "fateSeal:" prefix in the
    /// DESTINY_SEAL_* block. A search for ":open" or ":claim" alone matches both groups.
    /// </summary>
    public const string LOTTERY_CARD_OPEN = "casino:open";
    public const string LOTTERY_REWARD_CLAIM = "casino:claim";

    /// <summary>
    /// Each lucky marksman value starts its action with "lucky". That shared word is what separates
    /// these five from the other "casino:" values.
    /// </summary>
    public const string LOAD_LUCKY_MARKSMAN_INFO = "casino:getLuckyInfo";
    public const string START_LUCKY_MARKSMAN = "casino:luckyStart";
    public const string OPEN_LUCKY_MARKSMAN = "casino:luckyOpen";
    public const string REFRESH_LUCKY_MARKSMAN = "casino:luckyRefresh";
    /// <summary>
    /// The batch variant is a separate value, "luckyBatchOpen", not a flag on OPEN_LUCKY_MARKSMAN.
    /// Each of the two strings has to be handled on its own.
    /// </summary>
    public const string OPEN_BATCH_LUCKY_MARKSMAN = "casino:luckyBatchOpen";

    /// <summary>
    /// The dice constants carry "Craps" or "crap" in their action part, not "dice". A search by
    /// value should use those words.
    /// </summary>
    public const string DICE_GET_CRAPS_INFO = "casino:getCrapsInfo";
    public const string DICE_REFRESH_CRAPS = "casino:refreshCraps";
    /// <summary>
    /// The value is "casino:crap", which is also the leading text of every other craps value here.
    /// A prefix test such as StartsWith("casino:crap") matches all five dice constants, while an
    /// exact equality test matches only this one.
    /// </summary>
    public const string DICE_CRAP = "casino:crap";
    public const string DICE_EXCHANGE_CRAPS_REWARD = "casino:exchangeCrapsReward";
    public const string DICE_CRAPS_CLAIM = "casino:crapsClaim";

    /// <summary>
    /// Both lord title values use lowercase "player:". The CB_CLAIM_CALLBACK_USER_LORD_TITLE value
    /// further down names a lord title action under "CB:" instead, so it is a distinct string.
    /// </summary>
    public const string GET_LORD_TITLES = "player:getLordTitles";
    public const string ACTIVATE_LORD_TITLE = "player:activeLordTitle";

    /// <summary>
    /// The "City:" block runs to BUILDING_GLORY_UPGRADE. A run in the middle switches to lowercase
    /// "city:", so the constants named CITY_* do not all share one prefix string.
    /// </summary>
    public const string CITY_ADD_OBJECT = "City:addObject";
    public const string CITY_DECONSTRUCT_OBJECT = "City:deconstructObject";
    public const string CITY_UPGRADE_OBJECT = "City:upgradeObject";
    public const string CITY_CANCEL_BUILD = "City:cancelBuild";
    public const string CITY_TRAIN_TROOP = "City:trainTroop";
    /// <summary>
    /// The value "City:collectTroop" differs from COLLECT_DRAGON, "city:collectTroop", only in the
    /// first letter. Under the default ordinal comparison they are two separate strings.
    /// </summary>
    public const string CITY_COLLECT_TROOP = "City:collectTroop";
    public const string CITY_UPGRADE_TROOP = "City:upgradeTroop";
    public const string CITY_CANCEL_TRAIN = "City:cancelTrain";
    public const string CITY_DISMISS_TROOPS = "City:dismissTroops";
    /// <summary>
    /// The three hospital values here have the same action words as ALLIANCE_HEAL,
    /// ALLIANCE_CANCEL_HEALING and ALLIANCE_DISMISS_TROOP. Those use the "Alliance:" prefix, so the
    /// prefix is what tells city and alliance hospital actions apart.
    /// </summary>
    public const string CITY_HEAL_TROOPS = "City:healTroops";
    public const string CITY_CANCEL_HEALING = "City:cancelHealing";
    public const string CITY_DISMISS_HOSPITAL_TROOPS = "City:dismissHospitalTroops";
    public const string CITY_FREE_SPEEDUP = "City:freeSpeedup";
    public const string CITY_CHECK_CITYNAME_AVAILABLE = "City:checkCityNameAvailable";
    public const string CITY_GET_EMBASSY_TROOPSINFO = "City:getEmbassyTroopsInfo";
    public const string CITY_SEND_EMBASSY_TROOPSBACK = "City:sendEmbassyTroopsBack";
    public const string CITY_SEND_EMBASSY_ALLTROOPSBACK = "City:sendEmbassyAllTroopsBack";
    public const string CITY_ADD_CITY_DEFENSE_VALUE = "City:addCityDefenseValue";
    public const string CITY_OUTFIRE = "City:outfire";
    /// <summary>
    /// The identifier says COLLECTION_OBJECT but the value's action is "collectResource". Anything
    /// that reads or compares the string sees only the value, so a search should use
    /// "collectResource".
    /// </summary>
    public const string CITY_COLLECTION_OBJECT = "City:collectResource";
    public const string CITY_IDLE_BUILDING_REWARDS = "City:idleBuildingRewards";
    /// <summary>
    /// Identifier and value wording differ here as well. The value is "boostResourceBuilding", and
    /// that string is what appears wherever the constant is used.
    /// </summary>
    public const string CITY_BOOSTRES_OBJECT = "City:boostResourceBuilding";
    public const string CITY_BLOCK_UNLOCK = "City:blockUnlock";
    public const string CITY_REPLACE = "City:replace";
    public const string CITY_BUILDING_MOVE = "City:moveObject";
    public const string CITY_GET_DEFENSE_INFO = "City:getCityDefenseInfo";
    public const string CITY_ADVANCED_PLOT_UNLOCK = "City:advancedPlotUnlock";
    /// <summary>
    /// From here through CITY_CHAPEL_TEST the prefix is lowercase "city:". CITY_CHAPEL_TEST's value
    /// ends in "chapelCurrentBlessing", not a word containing "test".
    /// </summary>
    public const string CITY_SET_MARCH = "city:setTroopMarshalling";
    public const string CITY_RESET_DECORATION = "city:restoreDecoration";
    public const string CITY_PLACE_IN_TARGET_KINGDOM = "city:placeInTargetKingdom";
    public const string CITY_CHAPEL_RELIVE_SPIRIT = "city:chapelReliveSpirit";
    public const string CITY_CHAPEL_DISMISS_SPIRIT = "city:chapelDismissSpirit";
    public const string CITY_CHAPEL_TEST = "city:chapelCurrentBlessing";
    /// <summary>
    /// Sits with the CITY_* constants but is named BUILDING_*. Its value returns to the capitalised
    /// "City:" prefix.
    /// </summary>
    public const string BUILDING_GLORY_UPGRADE = "City:upgradeGlory";

    //consumable item use
    public const string ITEM_LOAD_CONSUMABLE_ITEM = "Item:loadConsumableItem";
    public const string ITEM_BUY_CONSUMABLE_ITEM = "Item:buyConsumableItem";
    public const string ITEM_USE_CONSUMABLE_ITEM = "Item:useConsumableItem";
    public const string ITEM_BUYANDUSE_CONSUMABLE_ITEM = "Item:buyAndUseConsumableItem";
    public const string ITEM_LOAD_INVENTORY_ITEM = "Item:loadInventoryItem";
    public const string ITEM_BUY_CONSUMABLE_ITEMASGIFT = "Item:buyConsumableItemAsGift";
    public const string ITEM_SET_INVENTORY_ITEM = "Item:setInventoryItem";
    /// <summary>
    /// The shop constants use the action word "Goods" where the constants above use "Item".
    /// ITEM_BUY_SHOP_ITEM and ITEM_BUY_CONSUMABLE_ITEM are therefore distinct values.
    /// </summary>
    public const string ITEM_BUY_SHOP_ITEM = "Item:buyConsumableGoods";
    public const string ITEM_BUY_AND_USE_SHOP_ITEM = "Item:buyAndUseConsumableGoods";
    public const string ITEM_BUY_ALLIANCE_GIFT = "Item:buyConsumableGoodsAsGift";
    public const string ITEM_USE_MULTI_ITEM = "Item:useMultiConsumableItem";
    /// <summary>
    /// Shares the "Blacksmith:" prefix with BLACKSMITH_SELL_EQUIPMENT. The two differ only after
    /// the colon, sellItem against sellEquipment.
    /// </summary>
    public const string ITEM_SELL_ITEM = "Blacksmith:sellItem";
    public const string ITEM_COMPOSE = "Item:compose";

    // Common Shop
    public const string ITEM_BUY_COMMON_SHOP_GOODS = "Item:buyCommonShopGoods";
    public const string ITEM_GET_COMMON_SHOP_STATUS = "item:getCommonShopStatus";
    public const string ITEM_COMMON_SHOP_BUY = "CommonShop:buy";

    //map
    public const string MAP_ENTER_KINGDOMBLOCK = "Map:enterKingdomBlock";
    public const string MAP_KINGDOMTILE = "Map:kingdomTile";
    public const string MAP_LOAD_WORLDMAP = "Map:loadWorldMap";
    public const string MAP_LOAD_GVE_CAMP_INFO = "Map:loadGveCampInfo";
    /// <summary>
    /// The identifier is spelled with "Map_" in mixed case. C# identifiers are case-sensitive, so
    /// references must use exactly this spelling; MAP_PLACE_ALLIANCE_FORTRESS would not compile
    /// against it.
    /// </summary>
    public const string Map_PLACE_ALLIANCE_FORTRESS = "Map:placeAllianceFortress";
    public const string MAP_TAKE_BACK_ALLIANCE_FORTRESS = "Map:takeBackAllianceFortress";
    public const string MAP_FIND_NEARBY_MONSTER = "map:findNearbyMonster";
    public const string MAP_PLACE_ALLIANCE_BUILDING = "map:placeAllianceBuilding";
    //城建建筑放置联盟领地
    public const string MAP_PLACE_ALLIANCE_TEMPLE = "map:placeAllianceTemple";
    public const string MAP_TAKE_BACK_ALLIANCE_BUILDING = "Map:takeBackAllianceBuilding";
    public const string MAP_GET_USER_STORE_LIMIT_INFO = "map:getUserAllianceWarehouseStoreLimitInfo";
    public const string MAP_TAKE_BACK_ALLIANCE_TEMPLE = "Map:takeBackAllianceTemple";
    public const string MAP_PLACE_FESTIVAL_BOSS = "Map:placeFestivalBoss";
    /// <summary>
    /// This value's action part is a single long camelCase word. It is matched as a whole string,
    /// so it cannot be built by joining shorter values.
    /// </summary>
    public const string MAP_FIND_NEARBY_MAX_LEVEL_MONSTER_USER_CAN_FIGHT = "map:findNearbyMaxLevelMonsterUserCanFight";
    public const string MAP_REMOVE_ALLIANCE_BUILDING = "map:removeAllianceBuilding";
    public const string MAP_REPLACE_ALLIANCE_BUILDING = "map:replaceAllianceBuilding";

    /// <summary>
    /// PVP_START_RALLY ("PVP:startRally") and RALLY_START_RALLY ("Rally:startRally") share the
    /// action word but not the prefix, so they are different values.
    /// </summary>
    public const string PVP_START_SCOUT = "PVP:startScout";
    public const string PVP_RECALL_SCOUT = "PVP:recallScout";
    public const string PVP_START_RALLY = "PVP:startRally";
    public const string PVP_START_MARCH = "PVP:startMarch";
    public const string PVP_START_VISIT = "PVP:startVisitNpc";
    public const string PVP_LOAD_MARCH = "PVP:loadMarch";
    public const string PVP_RECALL_MARCH = "PVP:recallMarch";
    public const string PVP_GET_WATCH_TOWER = "PVP:getWatchTowerEvents";
    public const string PVP_GET_INCOMING_MARCHLIST = "PVP:getIncomingMarchList";
    public const string PVP_GET_INCOMING_MARCHDETAIL = "PVP:getIncomingMarchDetail";
    public const string PVP_START_REINFORCE = "PVP:startReinforce";
    /// <summary>
    /// The three reinforce variants for fortress, wonder and temple use "startJoin…" action words
    /// rather than "startReinforce…". Each is a separate string to match.
    /// </summary>
    public const string PVP_START_REINFORCE_FORTRESS = "PVP:startJoinFortress";
    public const string PVP_START_REINFORCE_WONDER = "PVP:startJoinWonder";
    public const string PVP_START_REINFORCE_TEMPLE = "PVP:startJoinTemple";
    public const string PVP_GET_REINFORCE_LIST = "PVP:getReinforceList";
    /// <summary>
    /// The identifier begins PVE_ but the value begins "PVP:". Comparisons see only the value.
    /// </summary>
    public const string PVE_GET_INCOMING_MARCH_OWNER_DEFAUL_TINFO = "PVP:getIncomingMarchOwnerDefaultInfo";
    public const string PVP_SEND_INCOMING_REINFORC_EBACK = "PVP:sendIncomingReinforceBack";
    public const string PVP_START_TRADE_FETCH_WAREHOUSE = "PVP:startTradeWarehouse";
    public const string PVP_START_SUPER_DEFEND = "PVP:startSuperDefend";
    public const string PVP_INCREATE_SUPER_DEFEND_TIME = "PVP:increaseSuperDefendTime";
    public const string PVP_EXCHANGE_SUPER_DEFEND_OWNER = "PVP:exchangeSuperDefendOwner";
    /// <summary>
    /// The bookmark constants follow the PVP block in position but use "Player:". Position in the
    /// class has no effect on a value.
    /// </summary>
    public const string PLAYER_GET_ALL_BOOKMARK = "Player:getAllBookmark";
    public const string PLAYER_DELETE_BOOKMARK = "Player:deleteBookmark";
    public const string PLAYER_DELETE_MULTI_BOOKMARK = "Player:deleteMultiBookmarks";
    public const string PLAYER_MODIFY_BOOKMARK = "Player:modifyBookmark";
    public const string PLAYER_ADD_BOOKMARK = "Player:addBookmark";
    /// <summary>
    /// The value names a lookup by username. It is unrelated to PLAYER_PROFILE_LOAD, which has a
    /// different prefix case and a different action.
    /// </summary>
    public const string PLAYER_GET_USER_INFO = "Player:getUserInfoByUsername";
    public const string PLAYER_GET_CONTACTS = "Player:fetchContacts";
    /// <summary>
    /// Lowercase "player:" again, next to values that use "Player:". Each value keeps its own
    /// casing.
    /// </summary>
    public const string PLAYER_UN_SUBTOPICS = "player:unSubTopics";

    /// <summary>
    /// Mute and unmute are two values rather than one toggle, so each needs its own handling.
    /// </summary>
    public const string PLAYER_MUTE_USER = "Player:mute";
    public const string PLAYER_UN_MUTE_USER = "Player:unmute";
    public const string PLAYER_REPORT_ADMIN = "Player:reportAdmin";
    public const string PLAYER_GET_ANNOUNCEMENT_LOGIN = "Player:getAnnouncementLogin";

    //Player
    public const string PLAYER_PING = "Player:ping";
    public const string PLAYER_LOAD_USER_BASICINFO = "Player:loadUserBasicInfo";
    public const string PLAYER_SIGN_IN = "Player:signIn";
    public const string PLAYER_SET_LANGUAGE = "Player:setLanguage";
    /// <summary>
    /// The identifier starts with mixed-case "Player_". As with Map_PLACE_ALLIANCE_FORTRESS,
    /// references must match this spelling exactly.
    /// </summary>
    public const string Player_MONTHCARD_REWARDS = "Player:monthCardRewards";
    public const string PLAYER_LOAD_CONTACT = "Player:loadContacts";
    public const string PLAYER_SET_SETTINGS = "Player:setSetting";
    /// <summary>
    /// Same value as PAYMENT_GET_PACKAGE. Renaming or changing one of them leaves the other as it
    /// is, because the two consts are independent declarations.
    /// </summary>
    public const string PLAYER_GET_PACKAGE = "Player:getIapPackage";
    public const string PLAYER_REPORT_ICON = "Player:reportIcon";
    public const string PLAYER_PAYMENT_LEVEL = "Player:getPaymentLevel";
    public const string PLAYER_RECORD_EARLY_GOAL = "Player:recordEarlyGoalTutorial";
    public const string PLAYER_SUBSCRIPTION_REQ = "player:getSubscriptionState";
    public const string PLAYER_SUBSCRIPTION_REWARDS = "player:subscriptionRewards";

    /// <summary>
    /// PLAYER_MOD and PLAYER_UN_MOD pair like mute/unmute. The unmod action is written "unMod" with
    /// a capital M, while unmute is "unmute", so the two pairs do not follow one casing pattern.
    /// </summary>
    public const string PLAYER_MOD = "Player:mod";
    public const string PLAYER_UN_MOD = "Player:unMod";
    public const string PLAYER_CHECK_CLIENT = "Player:checkClient";

    //Artifact for rise
    public const string ARTIFACT_EQUIP = "Artifact:equip";
    public const string ARTIFACT_REPLACE = "Artifact:replaceArtifact";
    public const string ARTIFACT_UNEQUIP = "Artifact:unequip";

    public const string ARTIFACT_LOAD_SALE = "Artifact:loadArtifactSale";
    /// <summary>
    /// The identifier ends in LIMIT but the value is "Artifact:buyArtifact", with no "Limit" in it.
    /// A search by value needs the action word as written.
    /// </summary>
    public const string ARTIFACT_BUY_LIMIT = "Artifact:buyArtifact";
    public const string ARTIFACT_EQUIP_LIMIT = "Artifact:equipLimit";
    public const string ARTIFACT_UNEQUIP_LIMIT = "Artifact:unequipLimit";
    public const string ARTIFACT_REPLACE_LIMIT = "Artifact:replaceLimit";

    //exchange hall
    public const string EXCHANGE_HALL_GET_LIST = "exchange:getList";
    public const string EXCHANGE_BUY_GOOD = "exchange:buy";
    public const string EXCHANGE_SELL_GOOD = "exchange:sell";
    public const string EXCHANGE_RETRIEVE_GOOD = "exchange:retrieveGoods";
    public const string EXCHANGE_GET_SELL_GOODS = "exchange:getSellGoods";

    /// <summary>
    /// Anniversary constants use three prefixes: "anniversary:", "anniversary2:" and
    /// "AnniversaryActivity:". Several action words repeat across them, so the prefix decides which
    /// value is meant.
    /// </summary>
    public const string ANNV_GET_PACKAGE_INFO = "anniversary:getPackageInfo";
    public const string ANNV_EXCHANGE_PACKAGE = "anniversary:exchangePackage";
    public const string ANNV_CLAIM = "anniversary:claim";

    /// <summary>
    /// ANN2_GET_SCHEDULE is the first "anniversary2:" value. The ANNIVERSARY2_* constants below and
    /// the legend activity block further down share this prefix.
    /// </summary>
    public const string ANN2_GET_SCHEDULE = "anniversary2:getSchedule";

    //2 years anniversary
    public const string ANNV_2_YEAR_GET_CONFIG = "AnniversaryActivity:getConf";
    public const string ANNV_2_YEAR_KINGS_LIST = "AnniversaryActivity:getKingsConflictList";
    public const string ANNV_2_YEAR_CHALLENGE_KING = "AnniversaryActivity:challengeKing";
    public const string ANNV_2_YEAR_SAVE_TROOPS = "AnniversaryActivity:saveKingsConflictTroops";
    public const string ANNV_2_YEAR_GET_HISTORY = "AnniversaryActivity:getChallengeHistory";
    public const string ANNV_2_YEAR_LEADERBOARD = "AnniversaryActivity:getLeaderboard";
    /// <summary>
    /// The value's action is "worshipKing", as in ANNV_WORKSHIP_KING below. The two differ only in
    /// prefix.
    /// </summary>
    public const string ANNV_2_YEAR_WORKSHIP_KING = "AnniversaryActivity:worshipKing";

    //Legend Anni
    public const string ANNIVERSARY2_GETINFO = "anniversary2:getInfo";
    public const string ANNIVERSARY2_REGISTER = "anniversary2:register";
    public const string ANNIVERSARY2_UNREGISTER = "anniversary2:unregister";
    public const string ANNIVERSARY2_SEARCH_WORLD_ALLIANCE = "anniversary2:searchWorldAlliance";
    public const string ANNIVERSARY2_GET_KINGDOM_RANKS = "anniversary2:getKingdomRanks";

    /// <summary>
    /// The identifier says GET_DATA, but the value's action is getKingsConflictList, the same
    /// action used by ANNV_2_YEAR_KINGS_LIST under another prefix.
    /// </summary>
    public const string ANNV_GET_DATA = "anniversary:getKingsConflictList";
    public const string ANNV_WORKSHIP_KING = "anniversary:worshipKing";
    public const string ANNV_CHALLENGE_KING = "anniversary:challengeKing";
    public const string ANNV_LEADERBOARD = "anniversary:getLeaderboard";
    public const string ANNV_SAVE_TROOPS = "anniversary:saveKingsConflictTroops";
    public const string ANNV_GET_HISTORY = "anniversary:getChallengeHistory";

    /// <summary>
    /// These two "Player:" values sit apart from the other player blocks. Grouping in the file
    /// carries no meaning to the compiler.
    /// </summary>
    public const string PLAYER_RESET_ICON = "Player:resetIcon";
    public const string PLAYER_TUTORIAL = "Player:setTutorial";

    /// <summary>
    /// The "Rally:" block holds rally values with a capital R. ALLIANCE_WAR_REPATRIATE further down
    /// uses lowercase "rally:" instead.
    /// </summary>
    public const string RALLY_START_RALLY = "Rally:startRally";
    public const string RALLY_CANCEL_RALLY = "Rally:cancelRally";
    public const string RALLY_GET_RALLYLIST = "Rally:getRallyList";
    public const string RALLY_GET_RALLYINFO = "Rally:getRallyInfo";
    public const string RALLY_JOIN_RALLY = "Rally:joinRally";
    public const string RALLY_CANCEL_JOINRALLY = "Rally:cancelJoinRally";
    public const string RALLY_UNLOCK_SLOT = "Rally:unlockSlot";
    /// <summary>
    /// The GVE and alliance boss variants have their own action words, startGveRally and
    /// startAllianceBossRally, rather than a parameter on startRally.
    /// </summary>
    public const string RALLY_START_GVE_RALLY = "Rally:startGveRally";

    public const string RALLY_START_RAB_RALLY = "Rally:startAllianceBossRally";
    public const string RALLY_GET_LIMIT = "Rally:getRallyLimit";

    //gift
    public const string GIFT_GET_ALLIANCE_GIFT = "Gift:getAllianceGift";
    public const string GIFT_OPEN_ALLIANCE_GIFT = "Gift:openAllianceGift";
    public const string GIFT_OPEN_TIMER_CHEST = "Gift:openTimerChest";
    public const string GIFT_GET_TIMER_CHEST_INFO = "Gift:getTimerChestInfo";
    public const string GIFT_DELIVERY_FREE_PACKAGE = "player:getCdkeyReward";
    public const string GIFT_GET_BIG_TIMER_CHEST = "gift:getBigTimeChest";
    public const string GIFT_OPEN_BIG_TIMER_CHEST = "gift:openBigTimerChest";
    /// <summary>
    /// The identifier says RECOMMEND_REWARDS but the value's action is "commentReward". Matching
    /// goes by the value.
    /// </summary>
    public const string GIFT_GET_RECOMMEND_REWARDS = "gift:commentReward";
    public const string GIFT_PLAYER_EXCHANGE_CODE = "player:exchangeCode";

    //Alliance
    public const string ALLIANCE_CREATE_ALLAINCE = "Alliance:createAlliance";
    public const string ALLIANCE_DISBAN_ALLIANCE = "Alliance:disbandAlliance";
    public const string ALLIANCE_JOIN_ALLIANCE = "Alliance:joinAlliance";
    public const string ALLIANCE_LEAVE_ALLIANCE = "Alliance:leaveAlliance";
    public const string ALLIANCE_RECOMMEND_ALLIANCE_LIST = "Alliance:recommendAllianceList";
    public const string ALLIANCE_RECOMMEND_ONE_ALLIANCE = "Alliance:recommendOneAlliance";
    public const string ALLIANCE_SEARCH_ALLIANCE_BY_USER = "Alliance:searchAllianceByUser";
    public const string ALLIANCE_CHECK_ALLIANCE_NAME_AVAILABLE = "Alliance:checkAllianceNameAvailable";
    public const string ALLIANCE_CHECK_ALLIANCE_ACRONYM_AVAILABLE = "Alliance:checkAllianceAcronymAvailable";
    public const string ALLIANCE_SET_MEMBER_RANK = "Alliance:setMemberRank";
    public const string ALLIANCE_SETUP_ALLIANCE = "Alliance:setupAlliance";
    public const string ALLIANCE_TRANSFER_HIGH_LORD = "Alliance:transferHighlord";
    public const string ALLIANCE_APPLY_ALLIANCE = "Alliance:applyAlliance";
    public const string ALLIANCE_GET_ALLIANCE_DETAIL_INFO = "Alliance:getAllianceDetailInfo";
    public const string ALLIANCE_GET_ALLIANCE_INFO = "Alliance:getAllianceInfo";
    public const string ALLIANCE_SEARCH_USER_BY_ALLIANCE = "Alliance:searchUserByAlliance";
    /// <summary>
    /// The action here starts with a capital A ("AcceptOrDenyApplyByAlliance"), unlike the
    /// camelCase actions around it. It must be matched with that capital.
    /// </summary>
    public const string ALLIANCE_ACCEPT_OR_DENY_APPLY_BY_ALLIANCE = "Alliance:AcceptOrDenyApplyByAlliance";
    public const string ALLIANCE_KICK_USER_FROM_ALLIANCE = "Alliance:kickUserFromAlliance";
    public const string ALLIANCE_REVOKE_APPLY_BY_USER = "Alliance:revokeApplyByUser";
    public const string ALLIANCE_SEND_INVITE = "Alliance:allianceSendInvite";
    public const string ALLIANCE_REVOKE_INVITE_BY_ALLIANCE = "Alliance:revokeInviteByAlliance";
    public const string ALLIANCE_DENY_OR_ACCEPT_INVITE_BY_USER = "Alliance:denyOrAcceptInviteByUser";
    public const string ALLIANCE_BAN_BY_ADMIN = "Alliance:banByAdmin";
    public const string ALLIANCE_SET_DIPLOMACY_RELATIONSHIP = "Alliance:setDiplomacyRelationship";
    public const string ALLIANCE_MANAGE_DIPLOMACY_INVITE = "Alliance:manageDiplomacyInvite";
    public const string ALLIANCE_ASK_FOR_TRADE_HELP = "Alliance:askForTradeHelp";
    public const string ALLIANCE_OFFER_TRADE_HELP = "Alliance:offerTradeHelp";
    public const string ALLIANCE_CANCEL_TRADE_HELP = "Alliance:cancelTradeHelp";
    public const string ALLIANCE_UPGRADE_LEVEL = "Alliance:upgradeLevel";
    public const string ALLIANCE_ASK_FOR_HELP = "Alliance:askForHelp";
    /// <summary>
    /// The identifier says HELP_RESPONSE_ALL while the value's action is "helpMembers". The value
    /// is what comparisons see.
    /// </summary>
    public const string ALLIANCE_HELP_RESPONSE_ALL = "Alliance:helpMembers";
    public const string ALLIANCE_RECOMMEND_TAG = "Alliance:recommendTag";
    public const string ALLIANCE_EMPOWER_TEMP_HIGH_LORD = "Alliance:empowerTempHighlord";
    public const string ALLIANCE_REVOKE_TEMP_HIGH_LORD = "Alliance:revokeTempHighlord";
    public const string ALLIANCE_GET_ALLIANCE_MEMBER_INFO = "Alliance:getAllianceMemberInfo";
    public const string ALLIANCE_LOAD_WAR_LIST = "Alliance:loadWarList";
    public const string ALLIANCE_LOAD_WAR_DETAIL_DATA = "Alliance:loadWarDetail";
    public const string ALLIANCE_LOAD_DYNAMIC_BY_CATEGORY = "Alliance:loadAllianceDynamicByCategory";
    public const string ALLIANCE_LOAD_WAR_LOG = "Alliance:loadWarLog";
    public const string ALLIANCE_APPLY_COMMENT = "Alliance:applyComment";
    public const string ALLIANCE_INVITE_TELEPORT = "Alliance:inviteTeleport";
    public const string ALLIANCE_LOAD_COMMENTS = "Alliance:loadComments";
    public const string ALLIANCE_ADD_COMMENT = "Alliance:addComment";
    public const string ALLIANCE_EDIT_ALLIANCE_NAME = "Alliance:editAllianceName";
    /// <summary>
    /// The value's action ends in "Acronym" although the identifier says TAG, matching the wording
    /// of ALLIANCE_CHECK_ALLIANCE_ACRONYM_AVAILABLE.
    /// </summary>
    public const string ALLIANCE_EDIT_ALLIANCE_TAG = "Alliance:editAllianceAcronym";
    public const string ALLIANCE_SET_JOIN_LIMIT = "Alliance:setAllianceJoinLimit";
    public const string ALLIANCE_SET_ROSTER_NAME = "Alliance:setRosterName";
    public const string ALLIANCE_APPLY_FOR_HIGHLORD = "Alliance:applyForHighlord";
    public const string ALLIANCE_SETUP_ALLIANCE_INFO = "Alliance:setupAllianceInfo";
    public const string ALLIANCE_SEND_FORTRESS_TROOPS_BACK = "Alliance:sendFortressTroopsBack";
    public const string ALLIANCE_SEND_ALLIANCE_BUILDING_TROOPS_BACK = "Alliance:sendAllianceBuildingTroopsBack";
    public const string ALLIANCE_GET_BUILDING_INFO = "Alliance:getAllianceBuildingInfo";
    /// <summary>
    /// The identifier says JOINED_BEFORE while the value's action is "checkFirstJoinAlliance".
    /// </summary>
    public const string ALLIANCE_CHECK_JOINED_BEFORE = "Alliance:checkFirstJoinAlliance";
    /// <summary>
    /// These three alliance hospital values repeat the action words of CITY_HEAL_TROOPS,
    /// CITY_CANCEL_HEALING and CITY_DISMISS_HOSPITAL_TROOPS under "Alliance:", so the prefix is
    /// what separates them.
    /// </summary>
    public const string ALLIANCE_HEAL = "Alliance:healTroops";
    public const string ALLIANCE_CANCEL_HEALING = "Alliance:cancelHealing";
    public const string ALLIANCE_DISMISS_TROOP = "Alliance:dismissHospitalTroops";

    //乡野怪预征集
    public const string KINGDOM_HOSPITAL_HEAL = "city:healKingdomHospitalTroops";
    public const string KINGDOM_HOSPITAL_CANCEL_HEALING = "city:cancelHealingKingdomHospitalTroops";
    public const string KINGDOM_HOSPITAL_DISMISS_TROOP = "city:dismissKingdomHospitalTroops";

    //召唤联盟BOSSP
    public const string ALLIANCE_SUMMONBOSS = "Alliance:summonBoss";

    //战争
    public const string ALLIANCE_WAR_REPATRIATE = "rally:repatriate";

    //英雄殿
    public const string ALLIANCE_SACRIFICE_START = "AllianceHallvalor:startSacrifice"; //鲜花
    public const string ALLIANCE_SACRIFICE_DONATE = "AllianceHallvalor:sacrificeDonate"; //捐献
    public const string ALLIANCE_SACRIFICE_LOG = "AllianceHallvalor:getSacrificeLog";//鲜花获取历史
    public const string ALLIANCE_SACRIFICE_STARTTIME = "AllianceHallvalor:getSacrificeCdTime";//开启鲜花开始时间

    //荣耀神殿
    public const string ALLIANCE_TEMPLE_CASTSPELL = "AllianceTemple:castSpell";
    public const string ALLIANCE_TEMPLE_LOAD_HISTORY = "AllianceTemple:loadHistory";
    public const string ALLIANCE_TEMPLE_LOAD_MAGIC = "AllianceTemple:loadMagic";
    public const string ALLIANCE_TEMPLE_LOAD_MAGIC_BENEFIT = "AllianceTemple:loadMagicBenefit";
    public const string ALLIANCE_TEMPLE_LOAD_TEMPLEINFO = "AllianceTemple:loadTempleInfo";

    //联盟仓库
    public const string ALLIANCE_STORE_ADD_ITEM_TO_SHOP = "AllianceStore:addItemToStore";
    public const string ALLIANCE_STORE_GET_STORE_ITEMS = "AllianceStore:getAllianceStoreItems";
    public const string ALLIANCE_STORE_BUY_STORE_ITEM = "AllianceStore:buyAllianceStoreItem";
    /// <summary>
    /// Has the same action word as MAGIC_SELTER_ITEMS ("smeltingGoods") under a different prefix,
    /// so the two are distinct values.
    /// </summary>
    public const string ALLIANCE_STORE_SMELTING_GOODS = "AllianceStore:smeltingGoods";


    //Alliance War Activity
    public const string AC_GET_POSITION_FOR_INVADE = "AC:getPositionForInvade";
    public const string AC_ENTER = "AC:enter";
    public const string AC_BACK = "AC:back";
    public const string AC_PLACE = "AC:place";
    public const string AC_REGISTER = "AC:register";
    public const string AC_UNREGISTER = "AC:cancelRegister"; //AllianceWarUnregister
    public const string AC_GET_ACTIVITY_INFO = "AC:getActivityInfo";
    public const string AC_GET_SCORE_RANK = "AC:getScoreRank";
    public const string AC_GET_ALLIANCE_AWARD = "AC:getAllianceReward";
    /// <summary>
    /// The identifier spells DISTRUIBUTE while the value's action is "assignAllianceReward". The
    /// identifier must be referenced as spelled.
    /// </summary>
    public const string AC_DISTRUIBUTE_AWARD = "AC:assignAllianceReward";
    public const string AC_START_TRACK = "AC:startTrack";
    public const string AC_LOAD_TRACK = "AC:loadTrack";
    public const string AC_LOAD_TRACKED_ALLIANCE = "AC:loadTrackedAlliance";
    public const string AC_GET_USER_SCORE_REWARD_INFO = "AC:getUserScoreRewardInfo";
    public const string AC_GAIN_SCORE_REWARD = "AC:gainScoreReward";
    public const string AC_LOAD_GROUP_ORE_INFO = "AC:loadGroupOreInfo";

    //**** legend activity
    public const string ANNIVERSARY2_GET_PHASE_ALLIANCE_REWARD_INFO = "anniversary2:getPhaseAllianceRewardInfo";
    public const string ANNIVERSARY2_GET_PHASE_USER_REWARD_INFO = "anniversary2:getPhaseUserRewardInfo";
    public const string ANNIVERSARY2_RECEIVE_PHASE_SCORE_REWARD = "anniversary2:receivePhaseScoreReward";
    public const string ANNIVERSARY2_ASSIGN_PHASE_ALLIANCE_REWARD = "anniversary2:assignPhaseAllianceReward";
    public const string ANNIVERSARY2_GET_PHASE_INFO = "anniversary2:getPhaseInfo";
    public const string ANNIVERSARY2_GET_SUPPORT_ALLIANCE = "anniversary2:getSupportAlliance";
    public const string ANNIVERSARY2_SELECT_SUPPORT_ALLIANCE = "anniversary2:selectSupportAlliance";
    public const string ANNIVERSARY2_BET_ALLIANCE_BY_INDEX = "anniversary2:betAllianceByIndex";
    public const string ANNIVERSARY2_RANK_BOARD = "anniversary2:getPersonalRankBoard";
    /// <summary>
    /// ANNIVERSARY2_RANK and ANNIVERSARY2_RANK_BOARD differ only in their action words,
    /// getPersonalRanks against getPersonalRankBoard, so they are separate values.
    /// </summary>
    public const string ANNIVERSARY2_RANK = "anniversary2:getPersonalRanks";

    // Blacksmith: For Player
    public const string BLACKSMITH_SELL_EQUIPMENT = "Blacksmith:sellEquipment";
    public const string BLACKSMITH_ENHANCE = "Blacksmith:enhance";
    public const string BLACKSMITH_FORGE = "Blacksmith:forge";
    public const string BLACKSMITH_COMBIN_SCROLL = "Blacksmith:combineScroll";
    public const string BLACKSMITH_DISASSEMBLE = "Blacksmith:disassemble";
    public const string BLACKSMITH_COLLECT = "Blacksmith:collect";

    // Blacksmith:For Dk
    public const string DK_BLACKSMITH_SELL_EQUIPMENT = "dragonKnight:sellEquipment";
    public const string DK_BLACKSMITH_ENHANCE = "dragonKnight:enhanceEquip";
    public const string DK_BLACKSMITH_FORGE = "dragonKnight:forge";
    public const string DK_BLACKSMITH_COMBIN_SCROLL = "dragonKnight:combineScroll";
    public const string DK_BLACKSMITH_DISASSEMBLE = "dragonKnight:disassambleEquip";
    public const string DK_BLACKSMITH_COLLECT = "dragonKnight:collectEquip";
    public const string DK_BLACKSMITH_EQUIP = "dragonKnight:equip";
    public const string DK_BLACKSMITH_UNEQUIP = "dragonKnight:unequip";
    public const string DK_BLACKSMITH_REPLACE_EQUIPMENT = "dragonKnight:replaceEquipment";

    /// <summary>
    /// The identifiers spell AREAN. The values use "dragonKnight:" actions; only DK_AREAN_GET_DATA
    /// and DK_AREAN_GET_DUNGEON_INFO mention "Arena" in the value.
    /// </summary>
    public const string DK_AREAN_MATCH = "dragonKnight:match";
    public const string DK_AREAN_GET_DATA = "dragonKnight:getDkArenaInfo";
    public const string DK_AREAN_GET_DUNGEON_INFO = "dragonKnight:getArenaDungeonInfo";
    public const string DK_AREAN_CLAIM_REWARD = "dragonKnight:receiveTitleRewards";

    // Hero
    public const string HERO_EQUIP = "Hero:equip";
    public const string HERO_UNEQUIP = "Hero:unequip";
    public const string HERO_REPLACE = "Hero:replaceEquipment";
    public const string HERO_LEVELUP = "Hero:notifyLastLevel";
    public const string HERO_PLAY_SKILL = "Hero:playSkill";

    // Inventory
    public const string ITEM_DISCARD = "Item:removeInventoryItem";

    // Hero Equip Set
    public const string HERO_EQUIP_SWITCH = "Hero:changeOutfit";

    //Hero Talent Set
    public const string HERO_TALENT_SWITCH = "Hero:changeSkillGroup";

    // Dragon Knight
    public const string DRAGON_KNIGHT_GET_DUNGEON_BUFF = "DragonKnight:getDungeonBuff";
    public const string DRAGON_KNIGHT_GO = "DragonKnight:dungeonGo";
    public const string DRAGON_KNIGHT_TO_NEXT_LEVEL = "DragonKnight:toDungeonNextLevel";
    public const string DRAGON_KNIGHT_SUMMON = "DragonKnight:summon";
    public const string DRAGON_KNIGHT_ACTIVE_TALENT = "DragonKnight:activeTalent";
    public const string DRAGON_KNIGHT_PLAY_TALENT = "DragonKnight:playTalent";
    public const string DRAGON_KNIGHT_ENTER_NEW_DUNGEON = "DragonKnight:enterNewDungeon";
    public const string DRAGON_KNIGHT_GET_DUNGEON_INFO = "DragonKnight:getDungeonInfo";
    public const string DRAGON_KNIGHT_SET_SKILL = "dragonKnight:setSkill";
    public const string DRAGON_KNIGHT_BATTLE = "dragonKnight:battle";
    public const string DRAGON_KNIGHT_COMPARE_OTHER = "dragonKnight:getDkCompareInfo";
    public const string DRAGON_KNIGHT_ARENA_BATTLE = "dragonKnight:arenaBattle";
    public const string DRAGON_KNIGHT_OPEN_CHEST = "dragonKnight:openDungeonChest";
    public const string DRAGON_KNIGHT_DISCARD_BAG_ITEM = "dragonKnight:discardBagItem";
    public const string DRAGON_KNIGHT_USE_DK_ITEM = "dragonKnight:useDkItem";
    public const string DRAGON_KNIGHT_GET_PVP_COMPARE_INFO = "dragonKnight:getPvpCompareInfo";
    public const string DRAGON_KNIGHT_BATTLE_LOG = "dragonKnight:battleLog";
    public const string DRAGON_KNIGHT_DUNGEON_RAID = "DragonKnight:dungeonRaid";
    public const string DRAGON_KNIGHT_GET_RAID_CHEST_ITEM = "DragonKnight:getRaidChestItem";
    public const string DRAGON_KNIGHT_GEN_PVP_USER = "DragonKnight:genPvpUser";
    public const string DRAGON_KNIGHT_CANCEL_RAID = "DragonKnight:cancelRaid";
    public const string DRAGON_KNIGHT_TAG_READ_RAID_INFO = "DragonKnight:tagReadRaidInfo";

    // Mail
    public const string MAIL_GET_LIST = "Mail:getList";
    public const string MAIL_DELETE_MAIL = "Mail:deleteMail";
    public const string MAIL_SEND_MAIL = "Mail:sendMail";
    public const string MAIL_SEND_ALLIANCE_MAIL = "Mail:sendAllianceMail";
    public const string MAIL_VALIDATE_RECIPENT = "Mail:validateRecipient";
    public const string MAIL_GAIN_ATTACHMENT = "Mail:gainAttachment";
    public const string MAIL_BATCH_GAIN_ATTACHMENT = "Mail:batchGainAttachment";
    public const string MAIL_BATCH_UNTAG_FAVORITE = "Mail:batchUnTagFavorite";
    public const string MAIL_TAG_READ = "Mail:tagRead";
    /// <summary>
    /// The identifier starts with MIAL. It must be referenced exactly as spelled to compile.
    /// </summary>
    public const string MIAL_TAG_FAVORITE = "Mail:tagFavorite";
    public const string MAIL_GET_UNREAD_COUNT = "Mail:getUnReadCount";
    public const string MAIL_GET_SHARED_MAIL = "Mail:getSharedMail";
    public const string MAIL_GET_MAIL = "mail:getMail";
    public const string MAIL_SEND_MODS = "Mail:sendModMail";

    //QUEST
    public const string QUEST_CLAIM_EMPIRE = "Quest:collectEmpireQuestReward";
    public const string QUEST_CLAIM_TIMED = "Quest:collectTimerQuestReward";
    public const string QUEST_CLAIM_SPECIAL = "Quest:collectSpecialQuestReward";
    public const string QUEST_OPEN_DAILY_CHEST = "Quest:openDailyChest";
    public const string QUEST_FINISH_EMPIRE_QUEST = "Quest:finishEmpireQuest";
    public const string QUEST_START_TIMER_QUEST = "Quest:startTimerQuest";
    public const string QUEST_LOAD_ALLIANCE_QUESTS = "Quest:loadAllianceQuest";
    public const string QUEST_LOAD_DAILY_QUESTS = "Quest:loadDailyQuest";
    public const string QUEST_CLAIM_GROUP_QUEST = "Quest:collectGroupQuestReward";
    public const string QUEST_CLAIM_GROUP_ITEM_QUEST = "Quest:collectGroupQuestMainReward";
    public const string QUEST_REFRESH_DAILY_QUEST = "Quest:refreshDailyQuest";

    /// <summary>
    /// The value is a single "Quest:" action and does not share its action word with any other
    /// constant here.
    /// </summary>
    public const string QUEST_JUMP_TO_FB = "Quest:jumpToFacebook";

    // Chat
    public const string CHAT_CREATE_ROOM = "Chat:createRoom";
    public const string CHAT_JOIN_ROOM = "Chat:joinRoom";
    public const string CHAT_LEAVE_ROOM = "Chat:leaveRoom";
    public const string CHAT_DELETE_ROOM = "Chat:deleteRoom";
    public const string CHAT_SETUP_ROOM = "Chat:setupRoom";
    public const string CHAT_GET_RECOM_ROOM = "Chat:getRecomChatRooms";
    public const string CHAT_SEARCH_ROOM = "Chat:searchRoom";
    public const string CHAT_INIT_ROOM = "Chat:getInitChatRooms";
    public const string CHAT_CHECK_ROOM_NAME = "Chat:checkRoomName";
    public const string CHAT_SILENCE_USER = "Chat:silenceUser";
    public const string CHAT_KICK_USER = "Chat:kickUser";
    public const string CHAT_BAN_USER = "Chat:banUser";
    public const string CHAT_PROMOTE = "Chat:promote";
    /// <summary>
    /// The identifier says CANCEL_CMD while the value's action is "unUserChat".
    /// </summary>
    public const string CHAT_CANCEL_CMD = "Chat:unUserChat";
    public const string CHAT_IGNORE_APPLICANT = "Chat:acceptOrDenyApply";
    public const string CHAT_APPLY_APPLICANT = "Chat:acceptOrDenyApply";
    public const string CHAT_INVITE_JOIN_ROOM = "Chat:inviteJoinRoom";
    public const string CHAT_ACCEPT_OR_DENY_INVITE = "Chat:acceptOrDenyInvite";
    public const string CHAT_CANCEL_APPLY = "Chat:cancelApply";

    //Player
    public const string PLAYER_PROFILE_LOAD = "player:loadUserProfile";
    public const string PLAYER_BENEFIT_LOAD = "player:loadUserBenefits";
    public const string PLAYER_UNLOCK_PORTRAIT = "Player:unlockPortrait";

    // Research
    public const string RESEARCH_START = "Research:startResearch";
    public const string RESEARCH_CANCEL = "Research:cancelResearch";

    // Contact
    public const string CONTACT_ADD_OR_REMOVE_CONTACTS = "Player:addOrRemoveContacts";
    public const string CONTACT_ACCEPT_OR_DENY_CONTACTS_INVITE = "Player:acceptOrDenyContactsInvite";
    public const string CONTACT_BLOCK_OR_UNBLOCK_CONTACTS = "Player:blockOrUnblockContacts";
    public const string CONTACT_SEARCH_USER = "Player:searchUser";
    public const string CONTACT_GET_FRIENDS_ONLINE_STATUES = "Player:getFriendsOnlineStatus";
    public const string CONTACT_LOGOFF = "Player:bye";

    public const string UPDATE_SIGNATURE = "player:updateSignature"; //ChatRoom->UpdateChatRoomSignal

    // 7 days
    public const string SEVEN_DAYDS_GET_REWARD = "sevenDays:welfare"; //SevenDaysBuyMonthCardSignal
    public const string SEVEN_DAYDS_BUY_ITEMS = "sevenDays:buyItems"; //SevenDaysBuyItemSignal
    public const string SEVEN_DAYDS_CLAIM_QUEST = "sevenDays:collectReward"; //SevenDaysClaimQuestRewardSignal
    public const string SEVEN_DAYDS_LOAD_DATA = "sevenDays:loadSevenDays"; //SevenDaysLoaderSignal

    // Wonder
    public const string WONDER_APPOINT_TITLE = "wonder:appointTitle";//WonderAppointTitleSingal
    public const string WONDER_LOAD_TITLE_INFO = "wonder:loadTitleInfo";//LoadWonderTitleInfoSignal
    public const string WONDER_LOAD_DATA = "wonder:loadWonderData";//LoadWonderDataSignal
    public const string WONDER_LOAD_TOWER_DATA = "wonder:loadWonderTowerData";//LoadWonderTowerDataSignal
    public const string WONDER_GET_CAPACITY = "wonder:getWonderCapacity";//GetWonderCapacitySignal
    public const string WONDER_SEND_TROOPS_BACK = "Wonder:sendWonderTroopsBack";//alliance command handles this.
    public const string WONDER_LOAD_HISTORY = "wonder:loadKingHistory";//SendLoadKingHistorySignal
    public const string WONDER_LOAD_WAR_LOG = "wonder:loadWonderLog";//LoadWonderLogSignal
    public const string WONDER_LOAD_TOWER_WAR_LOG = "wonder:loadWonderTowerLog";//LoadWonderTowerLogSignal
    public const string WONDER_LOAD_WONDER_MAP_DATA = "wonder:loadWonderMapData";//LoadWonderMapDataSignal

    //king gift
    public const string WONDER_GET_KING_GIFT_SEND_AMOUNT = "wonder:getKingGiftSentAmount";//GetKingGiftSendAmountSignal
    public const string WONDER_LOAD_KING_GIFT_LOG = "wonder:loadKingGiftLog"; //LoadKingGiftLogSignal
    public const string WONDER_SEND_KING_GIFT_PACKAGE = "wonder:sendKingGiftPackage"; //SendKingGiftPackageSignal

    // treasury
    public const string WONDER_LOAD_KINGDOM_TREASURY_DATA = "king:loadTreasuryHouseData";//WonderLoadKingdomTreasuryDataSignal
    public const string WONDER_LOAD_USER_TREASURY_ASSIGN_DATA = "king:getUserTreasuryResourceAssignInfo";//WonderLoadUserTreasuryAssignDataSignal
    public const string WONDER_ASSIGN_RESOURCES_TO_USER = "king:assignTreasuryResource";//WonderAssignResourcesToUserSignal

    //Legend
    public const string LEGEND_UPGRADE_SKILL = "Legend:upgradeSkill";
    public const string LEGEND_DISBAND = "Legend:disband";
    public const string LEGEND_LIST = "Legend:loadLegends"; //LegendLoadLegendsSignal
    public const string LEGEND_ADD_SKILL_POINT = "Legend:assignSkillPoint";
    public const string LEGEND_RECRUIT = "Legend:recruit";
    public const string LEGEND_DEFEND_ALTAR = "Legend:defendAltar";
    public const string LEGEND_DEVOUR = "Legend:devour";
    public const string LEGEND_UNLOCK_SLOT = "Legend:unlockTavernSlot";

    /// <summary>
    /// The roulette identifiers map to "tavernWheel:" values. The identifier word ROULETTE does not
    /// appear in any value.
    /// </summary>
    public const string ROULETTE_GET_USER_DATA = "tavernWheel:getUserData";
    public const string ROULETTE_CLIAM_TOKEN = "tavernWheel:claimTokenItem";
    public const string ROULETTE_SET_REWARD = "tavernWheel:setRewards";
    public const string ROULETTE_DRAW = "tavernWheel:draw";

    // Talent
    public const string TALENT_ACTIVE_SKILL = "Hero:activeSkill";

    // Store
    public const string NPC_STORE_LOAD = "npcstore:loadGoods";
    public const string NPC_STORE_REFRESH = "npcstore:refreshGoods";
    public const string NPC_STORE_BUY = "npcstore:buyGoods";

    //Magic Store
    public const string MAGIC_STORE_LOAD = "magicStore:loadGoods";
    public const string MAGIC_STORE_REFRESH = "magicStore:refreshGoods";
    public const string MAGIC_STORE_BUY = "magicStore:buyGoods";
    /// <summary>
    /// MAGIC_SELTER_ITEMS maps to the action "smeltingGoods", the same action as
    /// ALLIANCE_STORE_SMELTING_GOODS under another prefix.
    /// </summary>
    public const string MAGIC_SELTER_ITEMS = "magicStore:smeltingGoods";

    // LeaderBoard
    public const string LEADER_BORAD_USER_INFO = "Player:loadUserLeaderboard";
    public const string LEADER_BOARD_ALL_RANK_LEADER = "player:loadAllLeaderboard";
    public const string LEADER_BOARD_ALL_RANK_LEADER_ForGlobal = "player:loadAllLeaderboardForGlobal";
    public const string LEADER_BORAD_ALLIANCE_INFO = "Alliance:loadAllianceLeaderboard";

    // AllianceTech
    public const string ALLIANCE_TECH_DONATE = "AllianceTech:donate";//donate resource to alliance
    public const string ALLIANCE_TECH_RESEARCH = "AllianceTech:research";//start research alliance tech
    public const string ALLIANCE_TECH_MARK = "AllianceTech:mark";//mark research tech
    public const string ALLIANCE_TECH_GET_INFO = "AllianceTech:getResearches";
    public const string ALLIANCE_TECH_CLEAR_CD = "AllianceTech:clearCdTime";//clear tech Cd
    public const string ALLIANCE_TECH_SPEED_UP = "AllianceTech:speedUp";//speed up tech research
    public const string ALLIANCE_DEVOTE_REWARD_COLLECT = "AllianceTech:devoteRewardCollect";//collect reward for most resource donate.
    public const string ALLIANCE_TECH_DONATE_RANK = "Alliance:getRank";//get Alliance member donate rank

    //Alliance Building
    public const string ALLIANCE_CHANGE_BUILDING_NAME = "Alliance:changeAllianceBuildingName"; //ChangeAllianceBuildingNameSignal
    public const string ALLIANCE_GET_FORTRESS_CAPACITY = "Alliance:getFortressCapacity"; //AllianceGetFortressCapacitySignal
    public const string ALLIANCE_GET_BUILDING_CAPACITY = "Alliance:getAllianceBuildingCapacity"; //AllianceGetAllianceBuildingCapacitySignal
    public const string GET_ALLIANCE_KINGDOM_HOSPITAL_TROOP_COUNT = "alliance:getAllianceTotalKingdomHospitalTroopsAmount";

    //Alliance boss
    public const string ALLIANCE_BOSS_DONATE = "alliance:donateAllianceBoss";//AllianceBossDonateSignal
    public const string ALLIANCE_BOSS_CLEAR_DONATE_CD = "alliance:clearDonateBossCdTime";//AllianceBossDonateSignal
    public const string ALLIANCE_BOSS_LOAD_CD = "alliance:loadBossCdTime";//AllianceBossLoaderCdSignal
    public const string ALLIANCE_BOSS_LOAD = "alliance:loadBoss";//AllianceBossLoaderSignal
    public const string ALLIANCE_BOSS_LOAD_DAMAGE_RANK = "alliance:loadBossDamageRank";
    public const string ALLIANCE_BOSS_LOAD_HISTORY = "alliance:loadAllianceBossHistory";//联盟BOSS历史记录

    // Chat
    public const string LOAD_ALLIANCE_DYNAMIC = "Alliance:loadAllianceDynamic";
    public const string UPDATE_ANNOUNCEMENT = "Alliance:updateAnnouncement";

    /// <summary>
    /// Lowercase "player:" with a "Config" action, although the identifier says SETTING.
    /// </summary>
    public const string SAVE_NOTIFIFACTION_SETTING = "player:setNotificationConfig";

    //Account
    public const string LOAD_ACCOUNT_BIND_INFO = "player:syncAccounts";

    // Migrate
    public const string PLAYER_GENERATE_MIGRATE_CODE = "Player:generateMigrateCode";
    public const string PLAYER_GET_MIGRATE_ACCOUNT_INFO = "Player:getMigrateAccountInfo";
    public const string PLAYER_ACCOUNT_MIGRATE = "Player:migrate";

    // Dragon
    public const string COLLECT_DRAGON = "city:collectTroop";
    public const string DRAGON_RENAME = "dragon:rename";
    public const string DRAGON_UPGRADE_SKILL = "dragon:upgradeSkill";
    /// <summary>
    /// DRAGON_UPGRADE_SKILLCOLUMN and DRAGON_UPDATE_SKILL_COLUMN both hold
    /// "dragon:updateSkillColumn". The compiler treats them as equal constants, so a switch cannot
    /// list both.
    /// </summary>
    public const string DRAGON_UPGRADE_SKILLCOLUMN = "dragon:updateSkillColumn";
    public const string DRAGON_RESET_SKILL = "dragon:resetSkill";
    public const string DRAGON_CLAIM_LEVELUP = "dragon:updateNotifyLastLevel";
    public const string DRAGON_UPDATE_SKILL_COLUMN = "dragon:updateSkillColumn";

    //newdragon
    public const string DRAGON_UPGRADE_SKILL_STAR = "Dragon:upgradeSkillStar";
    public const string DRAGON_CHANGE_TENDENCY = "Dragon:changeTendency";

    /// <summary>
    /// These casino values share "casino:" with the lottery, lucky and dice blocks at the top of
    /// the class.
    /// </summary>
    public const string CASINO_GET_CHEST = "casino:getChest";
    public const string CASINO_PLAY_ROULETTE = "casino:play";
    public const string CASINO_OPEN_CELL = "casino:openCell";
    public const string CASINO_CLOSE_CHEST = "casino:closeChest";

    // Ncard
    public const string CASINO_CARD_SHARE = "casino:share";
    public const string CASINO_CARD_SHUFFLE = "casino:shuffle";

    // Jackpot
    public const string CASINO_GET_JACKPOT = "jackpot:getJackpotInfo";
    public const string CASINO_START_JACKPOT = "jackpot:gamble";

    //Gold Vault
    public const string VAULT_LOAD_USER_BANK = "player:loadUserBank";
    public const string VAULT_SAVE_GOLD = "player:saveGold";
    public const string VAULT_DRAW_GOLD = "player:drawGold";

    //Hallvalor
    public const string ALLIANCE_HALLVALOR_SUMMON = "AllianceHallvalor:summonServant";
    public const string ALLIANCE_HALLVALOR_CELEBRATION_RANK = "AllianceHallvalor:getCelebrationRank";
    public const string ALLIANCE_HALLVALOR_CLAIM_CHEST = "AllianceHallvalor:claimAllianceChest";
    public const string ALLIANCE_HALLVALOR_LOADER = "AllianceHallvalor:loadAllianceHallValor";

    //Norse Treasure Hunt
    public const string AUCTION_GET_ITEM_DATA = "auction:getAuction";
    public const string AUCTION_GET_HISTORY_DATA = "auction:getHistory";
    public const string AUCTION_BIDDING_GOLD = "auction:bid";
    public const string AUCTION_GET_RETURN_GOLD = "auction:returnGold";
    public const string AUCTION_GET_TODAY_RECORD = "auction:getTodayAuction";

    public const string WISHING_LOAD_DATA = "Wishing:loadData";
    public const string WISHING_WISH = "Wishing:wish";

    //加速接口
    public const string SPEED_UP_BY_GOLD = "City:speedUpByGold";

    /// <summary>
    /// A lone lowercase "player:" value whose action is "patch".
    /// </summary>
    public const string NEED_PLAYER_PATCH = "player:patch";

    // Activity Data
    public const string ACTIVITY_LOAD_DATA = "activity:getIntegralActivityState";
    public const string ACTIVITY_LOAD_STEP_RANK = "activity:getStepRank";
    public const string ACTIVITY_LOAD_TOTAL_RANK = "activity:getTotalRank";
    public const string ACTIVITY_LOAD_ALLIANCE_STEP_RANK = "activity:getAllianceStepRank";
    public const string ACTIVITY_LOAD_ALLIANCE_TOTAL_RANK = "activity:getAllianceTotalRank";
    public const string ACTIVITY_LOAD_ALLIANCE_PLAYER_SCORE = "activity:getAllianceMemberScore";

    // festival Activity Data
    public const string ACTIVITY_FESTIVAL_REFRESH = "activity:refresh";
    public const string ACTIVITY_FESTIVAL_LOAD_ITEM_LIST = "activity:loadItems";
    public const string ACTIVITY_FESTIVAL_BUY_ITEM = "activity:exchange";

    // Personal activity
    public const string ACTIVITY_PERSONAL_RANK_DATA = "activity:getSingleRank";
    /// <summary>
    /// The value's action is "loginCheckSingleActivityState", while the identifier says
    /// CHECK_PERSONAL_STATE.
    /// </summary>
    public const string ACTIVITY_CHECK_PERSONAL_STATE = "activity:loginCheckSingleActivityState";

    // Knight Attack
    public const string ACTIVITY_START_KNIGHT_ATTACK = "alliance:startKnightAttack";

    //bind account
    public const string BIND_ACCOUNT_SUCCESS = "player:bindAccount";
    public const string UN_BIND_ACCOUNT = "player:unbindAccount";

    // King Task Receive Reward
    public const string ACTIVITY_RECEIVE_KINGDOM_TASK_REWARD = "activity:receiveKingdomTaskReward";

    // achievenment
    public const string ACHIEVENMENT_CLAIM = "Achievement:collectReward";
    public const string ACHIEVEMENT_LODA_DATA = "Player:loadUserAchievement";

    // king command
    public const string WONDER_APPOINT_KING = "wonder:appointKing";
    public const string WONDER_CHANGE_KINGDOM_NAME = "wonder:changeKingdomName";
    public const string WONDER_CHANGE_KINGDOM_FLAG = "wonder:changeKingdomFlag";
    public const string WONDER_CHANGE_KINGDOM_PORTRAIT = "wonder:changeKingdomPortrait";

    //payment return
    public const string GET_PAYMENT_RETURN_INFO = "PaymentReturn:getPaymentReturnInfo"; //GetRebateInfoSignal
    public const string GAIN_PAYMENT_RETURN_REWARDS = "PaymentReturn:gainPaymentReturnRewards"; //RebateSignal

    // daily package
    public const string GET_DAILY_RECHARGE_PACKAGES = "DailyPackage:getDailyPackages"; //GetDailyRechargePackagesSignal
    public const string GET_DAILY_PACKAGE_STATUS = "DailyPackage:getStatusOfToday"; //GetDailyPackageStatusSignal

    //artifict
    public const string ARTIFACT_LOAD_INFO = "Artifact:loadArtifact"; //LoadArtifactInfoSignal
    public const string ARTIFACT_CAST_SKILL = "Artifact:castSkill"; //CastArtifactSkillSignal

    //Kingdom_Buff
    public const string KINGDOM_BUFF_DATA_LOAD = "Wonder:getKingdomBuffList";

    //Alliance Store
    public const string ALLIANCE_STORE_GET_STORE_HISTORY = "allianceStore:getStoreHistory";

    //King Skill
    public const string KING_LOAD_HALL_OF_KING_DATA = "king:loadHallOfKingData"; //LoadHallOfKingDataSignal
    public const string KING_CAST_KING_SKILL = "king:castKingSkill";//CastKingSkillSignal
    public const string KING_SET_HALL_OF_KING_MESSAGE = "king:setHallOfKingMessage";//SetHallOfKingMessageSignal
    public const string KING_LOAD_KING_SKILL_LOG = "king:loadKingSkillLog";//LoadKingSkillLogSignal

    //NewKing Buff
    public const string KING_GET_TRAIN_TROOP_BUFF_DETAIL = "king:getTrainTroopBuffDetail";

    //找藏宝图系列请求
    public const string TREASURE_LOAD_TREASURE_MAP = "TreasureMap:loadTreasureMap";//加载所有已收集的藏宝图碎片信息
    public const string TREASURE_OPEN_TREASURE_MAP = "TreasureMap:openTreasureMap";//打开藏宝图 合成宝箱
    public const string TREASURE_DISCARD_TREASURE_MAP = "TreasureMap:discardTreasureMap";//丢弃碎片

    //NewBag
    public const string GEM_UPDRAGE = "UserGem:upgradeMainGem";
    public const string USER_GEM_INLAY = "UserGem:inlayGem";
    public const string USER_GEM_DESTROY_GEM = "UserGem:destroyGem";

    //temple
    public const string LEGEND_GET_TEMPLE_INFO = "Legend:getTempleInfo";
    public const string LEGEND_TEMPLE_SUMMON = "Legend:templeSummon";
    public const string LEGEND_CHIP_SUMMON = "Legend:chipSummon";
    public const string LEGEND_UPGRADE_STAR = "Legend:upgradeStar";
    public const string LEGEND_LOAD_HERO_DATA = "legend:getHeroList";
    public const string LEGEND_APPOINT_POSITION = "Legend:appointLegend";//任命
    public const string LEGEND_RESIGN_POSITION = "Legend:resignLegend"; //卸任
    public const string LEGEND_OPEN_HERO_CARD = "Legend:openHeroCard";//开启英雄卡

    //Abyss
    public const string PIT_GET_ACTIVITY_INFO = "Abyss:getActivityInfo";//system command
    public const string PIT_GET_SIGNUP_INFO = "Abyss:getRegInfo";
    public const string PIT_SIGNUP = "Abyss:register";
    public const string PIT_GET_RANK_HISTORY = "Abyss:getRankHistory";
    public const string PIT_GET_SCORE_RANK = "Abyss:getRankInfo";
    public const string PIT_ENTER = "Abyss:enter";
    public const string PIT_LEAVE = "Abyss:leave";
    public const string PIT_GET_INFO = "Abyss:getAbyssInfo";//IAP
    public const string PLACE_FOR_PIT = "city:placeForAbyss";
    public const string PIT_TELEPORT = "Abyss:teleport";
    public const string PIT_SPEEDUP = "Abyss:marchSpeedUp";
    public const string PIT_CLAIM_REWARDS = "Abyss:claimRewards";

    //Iap check
    public const string IAP_CHECK_PAY = "player:checkShieldingPay";

    // KINGDOM BOSS Action
    public const string KINGDOM_BOSS_GET_DATA = "WorldBoss:getTimes";//IKingdomBossService->LoadKingdomBossSignal
    public const string KINGDOM_BOSS_GET_RANK_DATA = "WorldBoss:getRank";
    public const string WORLD_BOSS_GET_INFO = "worldBoss:loadBossInfo";
    public const string WORLD_BOSS_LOAD_ACTIVITY = "WorldBoss:loadActivity";//LoadActivitySignal

    //宝库
    public const string TREASURY_VAULT_SEND_ALLIANCE_TREASURY = "TreasuryVault:sendAllianceTreasury";//发送联盟宝库
    public const string TREASURY_VAULT_SEND_USER_TREASURY = "TreasuryVault:sendUserTreasury"; //发送个人宝库
    public const string TREASURY_VAULT_GET_TREASURY_LIST = "TreasuryVault:getTreasuryVaultList";//宝库房间列表
    public const string TREASURY_VAULT_CLAIM_TREASURY = "TreasuryVault:claimTreasury";//拿宝
    public const string TREASURY_VAULT_GET_USER_TREASURY_HISTORY = "TreasuryVault:getUserTreasuryHistory";//获取个人宝库发送历史
    public const string TREASURY_VAULT_GET_USER_TREASURE_CHEST_INFO = "TreasuryVault:getUserTreasureChestInfo";//宝库积分宝箱状态列表
    public const string ALLIANCE_GET_ALLIANCE_TREASURY_POINT = "Alliance:getAllianceTreasuryPoint";//获取联盟宝库积分历史记录

    //实名认证
    public const string USER_IDENTITY_IS_REQUIRED = "UserIdentity:isRequired";
    public const string USER_IDENTITY_SEND_CODE = "UserIdentity:sentCertCode";
    public const string USER_IDENTITY_IDENTIFY = "UserIdentity:identify";

    //MERLIN
    public const string MERLIN_GET_STATUS = "Merlin:getStatus";
    public const string MERLIN_GET_BENEFIT = "Merlin:getBenefit";
    public const string MERLIN_GET_CAPACITY = "Merlin:getCapacity";

    public const string MERLIN_COMBAT = "Merlin:combat";
    public const string MERLIN_BATTLE_STATUS = "Merlin:getBattleStatus";
    public const string MERLIN_GET_LEADER_BOARD = "Merlin:getLeaderBoard";
    public const string MERLIN_CLAIM_BATTLE_REWARD = "Merlin:claimBattleReward";
    public const string MERLIN_CLAIM_DAILY_REWARD = "Merlin:claimDailyReward";
    public const string MERLIN_GET_LOGS = "Merlin:getLogs";
    public const string MERLIN_GET_ONE_LOG = "Merlin:getOneLog";
    /// <summary>
    /// The identifier says EXCHANGE_ITEM while the value is "Merlin:buy".
    /// </summary>
    public const string MERLIN_EXCHANGE_ITEM = "Merlin:buy";

    //MERLIN TOWER
    public const string MERLIN_TOWER_CHALLENGE_TOWER = "magicTower:challengeTower"; //咆哮之塔 挑战巨龙
    public const string MERLIN_TOWER_ENTER_MINE_FIELD = "magicTower:enterMineField";//温顺矿洞 
    public const string MERLIN_TOWER_GET_USER_INFO = "magicTower:getInfo";//获取能量塔信息
    public const string MERLIN_TOWER_GET_LEADERBOARD = "magicTower:getLeaderboard";//排行
    public const string MERLIN_TOWER_BUY_BENEFIT = "magicTower:buyItem";//灵气增幅
    public const string MERLIN_TOWER_CLIMB_TOWER = "magicTower:climbTower"; //攀登能量塔
    public const string MERLIN_TOWER_GATHER = "magicTower:gather";//采集
    public const string MERLIN_TOWER_PVP_BATTLE = "magicTower:pvpBattle";//开启pvp
    public const string MERLIN_TOWER_FIND_FREE_MINE = "magicTower:findFreeMine";//寻找雷克塔
    public const string MERLIN_TOWER_RESET = "magicTower:reset";//重置积分
    public const string MERLIN_TOWER_BATTLE_LOG = "magicTower:getBattleLog";
    public const string MERLIN_TOWER_REVENGE = "magicTower:revenge";//复仇
    public const string MERLIN_TOWER_CLEAR_CD_TIME = "magicTower:clearCdTime";
    public const string MERLIN_TOWER_DELETE_REVENGE = "magicTower:deleteLogByIndex";

    /// <summary>
    /// The emblem values use lowercase "dragon:", shared with the older dragon block.
    /// </summary>
    public const string EMBLEM_ENHANCE = "dragon:emblemStrengthen";
    public const string EMBLEM_EMBED_OR_REMOVE = "dragon:emblemEmbed";
    public const string EMBLEM_SMELT = "dragon:emblemMelting";
    /// <summary>
    /// The identifier's words do not appear in the value, "legend:showoffLegend", which uses
    /// lowercase "legend:".
    /// </summary>
    public const string REQUIRE_SHOW_GREAT_CARD = "legend:showoffLegend";

    //命运印章
    public const string DESTINY_SEAL_GET_INFO = "fateSeal:getFateSealInfo";
    public const string DESTINY_SEAL_GET_MY_INFO = "fateSeal:getMyInfo";
    public const string DESTINY_SEAL_SAVE_LOTTERY = "fateSeal:saveLottery";
    public const string DESTINY_SEAL_PLAY = "fateSeal:open";
    public const string DESTINY_SEAL_CLAIM_ITEM = "fateSeal:claim";
    public const string DESTINY_SEAL_RESET = "fateSeal:reset";
    public const string DESTINY_SEAL_BROADCAST = "fateSeal:sendBroadcast";

    //集市
    public const string ALLIANCE_REQUEST_MARKET_PLACE = "alliance:requestMarketplace";
    public const string ALLIANCE_SEND_MARKET_PLACE = "alliance:sendMarketplace";
    public const string ALLIANCE_CANCEL_MARKET_PLACE = "alliance:cancelMarketplace";

    //迁服
    public const string RELOCATION_GO_BACK = "kingdomMigrate:goBack";
    public const string RELOCATION_QUICK_USE_ITEM = "kingdomMigrate:quickUseItem";
    public const string RELOCATION_GET_QUICK_ITEM_IDS = "kingdomMigrate:getQuickItemIds";
    public const string RELOCATION_GET_KINGDOM_HISTORY = "kingdomMigrate:getKingdomHistory";

    #region PUSH
    /// <summary>
    /// The push values in this region are colon-free words, and most are snake_case. The
    /// anniversary pushes carry the "anniversary2" word without the colon.
    /// </summary>
    public const string PUSH_ANNIVERSARY2_STOP = "stop_anniversary2_activity";
    public const string PUSH_ANNIVERSARY2_NO_FIGHT = "anniversary2_no_fight";
    public const string PUSH_ANNIVERSARY2_REGISTER_END = "anniversary2_register_end";//AnniV2RegisterEndSignal
    public const string PUSH_ANNIVERSARY2_BATTLE_END = "anniversary2_battle_end";//AnniV2BattleEndSignal

    /// <summary>
    /// PUSH_JOB_COMPLETE and PUSH_ALLIANCE_GIFT are plain snake_case words with no prefix
    /// separator.
    /// </summary>
    public const string PUSH_JOB_COMPLETE = "job_complete"; //JobCompleteSignal
    public const string PUSH_ALLIANCE_GIFT = "alliance_gift";//AllianceGiftSignal

    // Alliance
    public const string PUSH_ALLIANCE_LEAVE = "leave_alliance";//AllianceLeaveSignal
    public const string PUSH_ALLIANCE_DISBAND = "alliance_disband"; //AllianceDisbandSignal
    public const string PUSH_ALLIANCE_MODIFY = "alliance_modify"; //AllianceModifySignal
    public const string PUSH_ALLIANCE_JOIN = "join_alliance"; //AllianceJoinSignal
    public const string PUSH_ALLIANCE_TRANSFER_HIGHLORD = "transfer_highlord";//BeTransferHighlordSignal 
    public const string PUSH_ALLIANCE_APPLY = "apply_alliance";//AllianceApplyFromUserSignal
    public const string PUSH_ALLIANCE_ACCEPT_APPLY = "accept_apply_alliance";//BeAcceptApplyAllianceSignal
    public const string PUSH_ALLIANCE_DENY_APPLY = "deny_apply_alliance";//BeDenyApplyAllianceSignal
    public const string PUSH_ALLIANCE_REVOKE_APPLY_ALLIANCE = "revoke_apply_alliance";//BeRevokeApplyAllianceSignal
    public const string PUSH_ALLIANCE_INVITE = "alliance_invite";//BeApplyAllianceSignal
    public const string PUSH_ALLIANCE_ACCEPT_ALLIANCE_INVITE = "accept_alliance_invite";//BeAcceptAllianceInviteSignal
    public const string PUSH_ALLIANCE_DENY_ALLIANCE_INVITE = "deny_alliance_invite";//BeDenyAllianceInviteSignal
    public const string PUSH_ALLIANCE_REVOKE_INVITE = "alliance_revoke_invite";//BeRevokeAllianceInviteSignal
    public const string PUSH_ALLIANCE_SET_RANK = "alliance_set_rank";//BeSetRankSignal
    /// <summary>
    /// PUSH_ALLIANCE_BE_ENEMY and PUSH_ALLIANCE_ADD_ENEMY hold different strings.
    /// </summary>
    public const string PUSH_ALLIANCE_BE_ENEMY = "be_alliance_enemy";//BeAddEnemySignal
    public const string PUSH_ALLIANCE_NEUTRALIZE = "neutralize_alliance";//BeNeutralizeAllianceSignal
    public const string PUSH_ALLIANCE_FRIEND_INVITE = "alliance_friend_invite";//BeApplyAlliancefriendSignal
    public const string PUSH_ALLIANCE_ADD_ENEMY = "add_alliance_enemy";//BeAddEnemySignal
    public const string PUSH_ALLIANCE_REVOKE_FRIEND_INVITE = "revoke_friend_invite";//BeRevokeAllianceFriendSignal
    public const string PUSH_ALLIANCE_ACCEPT_FRIEND_INVITE = "accept_friend_invite";//BeAcceptAllianceFriendSignal
    public const string PUSH_ALLIANCE_DENY_FRIEND_INVITE = "deny_friend_invite";//BeDenyAllianceFriendSignal
    public const string PUSH_ALLIANCE_TRADE_HELP_REQUEST = "alliance_trade_help_request";//AllianceReceiveTradeHelpRequestToChatSignal
    public const string PUSH_ALLIANCE_TRADE_HELP_CANCEL = "alliance_trade_help_cancel";//AllianceReceiveTradeHelpCancellToChatSignal
    public const string PUSH_ALLIANCE_TRADE_ARRIVED = "trade_arrived";//BeTransferResourceSignal
    public const string PUSH_ALLIANCE_LEVEL_UPGRADE = "alliance_level_upgrade";//AllianceLevelUpgradeSignal
    public const string PUSH_ALLIANCE_HELP_REQUEST = "alliance_help_request";//BeAllianceHelpSignal
    public const string PUSH_ALLIANCE_HELP_RESPONSE = "alliance_help_response";//AllianceReceiveHelpResponseToChatSignal
    public const string PUSH_ALLIANCE_HELP_COMPLETE = "alliance_help_complete";//AllianceReceiveHelpCompleteToChatSignal
    public const string PUSH_ALLIANCE_EMPOWER_TEMP_HIGHLORD = "empower_temp_highlord";//SetTempHighlordSignal
    public const string PUSH_ALLIANCE_REVOKE_TEMP_HIGHLORD = "revoke_temp_highlord";//BeRevokeTempHighlordSignal
    /// <summary>
    /// The identifier says TEMP_HIGHT_LORD_TIMEUP and the value is "temp_highlord_timeup". The
    /// identifier must be referenced as spelled.
    /// </summary>
    public const string PUSH_ALLIANCE_TEMP_HIGHT_LORD_TIMEUP = "temp_highlord_timeup";//BeRevokeTempHighlordSignal
    public const string PUSH_ALLIANCE_LEAVE_IN_MAP = "leave_alliance_in_map";//AllianceLeaveInMapSignal
    public const string PUSH_ALLIANCE_JOINED_IN_MAP = "join_alliance_in_map";//AllianceJoinInMapSignal 
    public const string PUSH_ALLIANCE_DELETE_DIPLOMACY = "del_alliance_diplomacy";//AllianceDeleteDiplomacySignal
    public const string PUSH_ALLIANCE_TECH_UPDATE = "alliance_tech_updated"; //BeAllianceTechUpdatedSignal
    public const string PUSH_ALLIANCE_SACRIFICE_CREATE = "alliance_sacrifice_create";//UpdateAllianceFlowersSignal

    // Chat
    public const string PUSH_CHAT_MESSAGE = "chat_message";//ReceiveMessageSignal
    public const string PUSH_CHAT_CHANNEL_MENAGER = "chat_channel_cmd";//BeChatOpSignal

    //Map related
    public const string PUSH_DEL_FORTRESS = "delFortress";//RemoveFortressSignal
    public const string PUSH_OTHERS_MARCH = "startMarch";//AddMarchSignal
    public const string PUSH_RECALL_MARCH = "recall"; //UpdateMarchSignal
    public const string PUSH_DELETE_MARCH = "marchDisappear";//RemoveMarchSignal
    /// <summary>
    /// Holds "cancel_rally", the same string as PUSH_CANCLE_RALLY in the rally block. The two names
    /// cannot both be case labels in one switch.
    /// </summary>
    public const string PUSH_RALL_CANCEL = "cancel_rally";//UpdateMarchSignal
    public const string PUSH_MARCH = "march"; //UpdateMarchSignal
    public const string PUSH_TELEPORT = "teleport";//UserCityRemoveSignal
    public const string PUSH_NEW_CITY = "newCity";//UserCityAddSignal
    public const string PUSH_CITY_STATE = "cityState";//UserCityUpdateSignal

    //Alliance Mail
    public const string PUSH_MAIL = "mail";
    public const string PUSH_MAIL_CHAT = "mail_chat";
    public const string PUSH_MARCH_COLLITION = "marchCollision";

    // Rally
    public const string PUSH_START_RALLY = "start_rally";//BeStartRallySignal
    public const string PUSH_START_RALLY_ATTACK = "start_rally_attack";//BeStartRallySignal
    public const string PUSH_CANCLE_RALLY = "cancel_rally";//BeCancelRallySignal
    public const string PUSH_SUPER_DEFEND = "super_defend";//BeRevokeTempHighlordSignal
    public const string PUSH_CANCLE_RALLY_ATTACK = "cancel_rally_attack";//BeCancelRallySignal
    public const string PUSH_JOIN_RALLY = "join_rally";//BeJoinRallySignal
    public const string PUSH_UNLOCK_RALLY_SLOT = "unlock_slot";//BeJoinRallySignal
    public const string PUSH_BE_RALLY = "be_rally";//BeMarching
    public const string PUSH_BE_RALLY_ATTACK = "be_rally_attack";//BeMarching
    public const string PUSH_END_RALLY = "end_rally";//BeMarching

    // Player
    public const string PUSH_ONLINE_STATE_ONLINE = "online";
    public const string PUSH_ONLINE_STATE_BYE = "bye";
    public const string PUSH_PAYMENT_SUCCESS = "payment_success";//VIPInfoSignal
    public const string PUSH_SYSTEM_ANNOUCEMENT = "announcement";//TikcerSignal
    /// <summary>
    /// PUSH_SYSTEM_MEGAPHONE is "system_megaphone", while PUSH_SYSTEM_MEGAHONE further down is
    /// "megaphone". The two are different values despite the similar names.
    /// </summary>
    public const string PUSH_SYSTEM_MEGAPHONE = "system_megaphone";

    // Anni
    public const string PUSH_ANNI_DATA_CHANGE = "anniversary_kings_changed";

    //PaymentRebate
    public const string PUSH_REBATE_SUCCESS = "payment_return";
    public const string PUSH_IAP_REBATE_SUCCESS = "open_payment_return"; //StartRebateSignal

    //knight attack
    public const string PUSH_KNIGHT_START = "knight_start";//KnightStartPushSignal
    public const string PUSH_KNIGHT_MARCH_START = "knight_start_march";//KnightStartFetchPushSignal
    public const string PUSH_KNIGHT_FINISH = "knight_finish";//KnightEndPushSignal

    //rabbit battle
    public const string PUSH_SYSTEM_MEGAHONE = "megaphone";//RabbitBattleSignal

    //big timer chest
    public const string PUSH_BIG_TIMER_CHEST = "big_timer_chest"; //GetBigTimerChestSignal

    //wonder
    public const string PUSH_WONDER_TOWER_ATTACK = "wonder_tower_attack"; //WonderTowerAttackSignal

    //auction
    public const string PUSH_AUCTION_UPDATE = "auction_update"; //AuctionUpdateSignal
    public const string PUSH_WORLD_AUCTION_UPDATE = "world_auction_update";//WorldAuctionUpdateSignal
    public const string PUSH_WORLD_AUCTION_EXCEEDED = "world_auction_exceeded";//WorldAuctionExceedSignal

    //wonder
    public const string PUSH_KINGDOM_BUFF = "kingdom_buff_update"; //KingdomBuffUpdateSignal
    /// <summary>
    /// The value is the single word "shutup", with no underscore.
    /// </summary>
    public const string PUSH_SHUT_UP = "shutup"; //ShutUpPushSignal

    //Treasure Hunt
    public const string PUSH_DIG_SITE_CREATE = "dig_site_create"; //DigSiteCreateSignal

    //activity
    public const string PUSH_NEW_ACTIVITY = "activity_notice"; //NewActivityPushSignal

    //casino
    public const string PUSH_LOTTERY_DIY_OPEN = "open_diy_casino"; //OpenDIYCasinoSignal
    public const string PUSH_LOTTERY_DIY_CLOSE = "close_diy_casino";//CloseDIYCasinoSignal
    /// <summary>
    /// The dice push values use the word "craps", like the dice request values.
    /// </summary>
    public const string PUSH_DICE_OPEN = "open_craps";
    public const string PUSH_DICE_CLOSE = "close_craps";

    //交易市场
    public const string PUSH_EXCHANGE_SELL_SUCCESS = "exchange_sell";//ExchangeHallCSellGoodSignal

    //dragon knight
    public const string PUSH_DRAGON_KNIGHT_DUNGEON_RESET = "dragon_knight_dungeon_time_out"; //RefreshOutsideDKDungeonSignal
    public const string PUSH_ANNV_PACKAGE = "anniversary_package";

    // alliance war
    public const string PUSH_ALLIANCE_WAR_OVER = "alliance_warfare_over";//AllianceWarOverSignal
    public const string PUSH_ALLIANCE_WAR_GROUPING_FINISHED = "ac_grouping_finished";//AllianceWarGroupingFinishSignal

    //merlin

    public const string PUSH_MERLIN_TRIALS_PACKAGE = "merlin_pay_success";//MerlinTowerPayPacketPushSignal

    //Abyss
    public const string PUSH_ABYSS_OVER = "abyss_over";//PitOverSignal

    // kingdom boss 
    public const string PUSH_KINGDOM_BOSS_OVER = "world_boss_end";//KingdomBossOverSignal

    //mail
    public const string SEARCH_MODERATOR = "Player:searchModerator"; //MailSearchModSignal

    /// <summary>
    /// SAVE_PUSH_TOKEN is also a "Player:" request value inside the push region.
    /// ALLIANCE_TREASURY_VAULT_COUNT has no PUSH_ prefix, yet its value is push-style snake_case.
    /// </summary>
    public const string SAVE_PUSH_TOKEN = "Player:setPushToken";
    public const string ALLIANCE_TREASURY_VAULT_COUNT = "alliance_treasury_vault_count";
    /// <summary>
    /// The value is the bare word "moderator".
    /// </summary>
    public const string PUSH_MODERATORCHANGE = "moderator";

    //mail
    public const string PUSH_CHAT_MAIL_CONSTRAINT = "mail_limit";//ChatPushMailConstraintSignal

    //tavern wheel
    public const string PUSH_OPEN_TAVERN_WHEEL = "open_tavern_wheel";
    public const string PUSH_CLOSE_TAVERN_WHEEL = "close_tavern_wheel";
    public const string PUSH_PAUSED_TAVERN_WHEEL = "paused_tavern_wheel";
    public const string PUSH_RESUME_TAVERN_WHEEL = "resume_tavern_wheel";
    /// <summary>
    /// Same value as PUSH_ALLIANCE_WAR_GROUPING_FINISHED. A value-keyed lookup cannot tell which of
    /// the two names produced it.
    /// </summary>
    public const string PUSH_GROUPING_COMPLETE = "ac_grouping_finished";

    //alliance_war

    public const string PUSH_ALLIANCE_WAREFARE_FORCE_CLOSE = "alliance_warfare_force_close";

    //Merlin tower
    public const string PUSH_MERLIN_TOWER_GATHER_DONE = "magic_tower_gather_done";
    public const string PUSH_MERLIN_TOWER_OVER = "magic_tower_over";
    public const string PUSH_MERLIN_TOWER_COMBAT_FAILURE = "magic_tower_combat_failure";
    /// <summary>
    /// The value is "dragon_phantom_pay_success", close in shape to the Merlin pay push value
    /// "merlin_pay_success".
    /// </summary>
    public const string PUSH_DRAGON_PHANTOM_PACKAGE = "dragon_phantom_pay_success";
    #endregion

    // suspect
    public const string CHECK_OFFLINE_ANSWER = "suspect:checkOfflineAnswer";
    public const string SEND_CERT_CODE = "suspect:sentCertCode";
    public const string REFRESH_OFFLINE_QUESTION = "suspect:refreshQuestion";
    /// <summary>
    /// A push-style value, "suspect_check", declared after the push region has closed.
    /// </summary>
    public const string PUSH_SUSPECT_CHECK = "suspect_check";

    //Call Back Port Type

    public const string CB_GET_BASE_INFO = "CB:getActivityInfo";//召回老玩家活动基础状态 60159		CallBackBaseInfoSignal
    public const string CB_GET_BACK_USER = "CB:getBackUser";//找回老玩家65534	 		CallBackUserInfoSignal
    public const string CB_GET_MY_INFO = "CB:getMyInfo";//召回老玩家我的信息 60160		CallBackUserInfoSignal
    public const string CB_GET_USER_ACTIVE = "CB:getCallUserActiveList";//获取召回玩家活跃度300 60161		CallBackActiveRewardDataSignal
    public const string CB_CLAIM_USER_ACTIVE_REWARD = "CB:claimCallActiveReward"; //领取召回玩家活跃度300 60162		CallBackActiveClaimRewardSignal
    public const string CB_CLAIM_CALLBACK_USER_REWARD = "CB:claimCallNumberReward";// 领取被召回玩家奖励 60163		CallBackUserRewardclaimSignal 
    public const string CB_GET_PAYMENT_RETURN_INFO = "CB:getPaymentReturnInfo";//获取充值返利信息 60164		PaymentReturnInfoSignal	 
    public const string CB_GAIN_PAYMENT_RETURN_REWARDS = "CB:gainPaymentReturnRewards";//充值返利领取奖励 60165		PaymentRebateRewardSignal	 

    /// <summary>
    /// Two push-style values inside the CB group. Both are colon-free snake_case.
    /// </summary>
    public const string CALL_BACK_PAYMENT_RETURN_PUSH = "call_back_payment_return"; //92002 7006 93 充值返利
    public const string CALL_BACK_CLOSE_ACTIVITY_PUSH = "close_call_back_activity"; //结束push

    /// <summary>
    /// The value is the shortest CB action, "CB:active".
    /// </summary>
    public const string CB_ACTIVE_CALLBACK_CODE = "CB:active";//提交一个召回码 60104

    /// <summary>
    /// These three claim values share the "CB:claim" start. Each is a distinct string.
    /// </summary>
    public const string CB_CLAIM_CALLBACK_USER_LORD_TITLE = "CB:claimLordTitle";
    public const string CB_CLAIM_CALLBACK_USER_LOGIN_REWARD = "CB:claimCumulativeLoginReward";//领取登陆奖励
    public const string CB_CLAIM_CALLBACK_USER_ACTIVE_REWARD = "CB:claimActiveReward";//领取活跃度

    //blessing
    public const string PUSH_INCREASE_BLESSING = "increment_blessing";//ChapelIncreaseBlessingSignal

    //policy system
    public const string POLICY_STATE = "player:setPolicyStats";

    /// <summary>
    /// These four push values end in "_fate_seal", the snake_case form of the "fateSeal:" request
    /// prefix, and differ in their first word.
    /// </summary>
    public const string PUSH_DESTINY_SEAL_OPEN = "open_fate_seal";
    public const string PUSH_DESTINY_SEAL_REOPEN = "reopen_fate_seal";
    public const string PUSH_DESTINY_SEAL_CLOSE = "close_fate_seal";
    public const string PUSH_DESTINY_SEAL_PAUSE = "pause_fate_seal";
}
