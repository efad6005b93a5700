/// <summary>
/// Holds the string ids used as click areas in BI tracking. Members ending in Prefix or with a
/// trailing underscore are joined to a caller key; OperationTrace does this for building, circle
/// menu and GetMore clicks. The other members are complete ids that a caller passes to TraceClick
/// as they are. Fields are static readonly strings and are read at run time. Changing a value
/// changes what appears in the traced JSON, not just a name in code.
/// </summary>
public static class ClickArea
{
	/// <summary>
	/// OperationTrace joins this prefix to a key. For example, building type Farm gives the area id
	/// CityBuilding_Farm, and the trailing underscore is what separates the prefix from the key.
	/// </summary>
	public static readonly string ClickBuildingPrefix = "CityBuilding_";
	public static readonly string ClickCircleMenuPrefix = "CircleMenu_";
	public static readonly string ShopItemDetailPrefix = "ShopItemDetail_";
	public static readonly string ClickGetMoreButtonPrefix = "GetMoreButton_";
	/// <summary>
	/// A value need not match its member name; here the string ends in Rank. Anything reading the
	/// traced data sees only the string.
	/// </summary>
	public static readonly string TavernWheelRewardPicked = "TavernWheelRewardPickedRank";
	public static readonly string Ann2SignUpRewardPicked = "Ann2SignUpRewardPicked";
	public static readonly string MonthCardOutSide = "MonthCardOutSide";
	public static readonly string MonthCardTimerCheast = "MonthCardTimerCheast";
	public static readonly string FortuneTellerOutSide = "FortuneTellerOutSide";
	public static readonly string FirstMarksmanOutSide = "FirstMarksmanOutSide";
	public static readonly string DailyRewardOutSide = "DailyRewardOutSide";
	public static readonly string Iap_OpenMonthCard = "Iap_OpenMonthCard";

	/// <summary>
	/// From here on, members are whole area ids rather than prefixes, and the string value is what
	/// ends up under area_id in the JSON.
	/// </summary>
	public static readonly string Vip = "vip";
	public static readonly string Resource = "Resource";
	public static readonly string ActivityCenter = "ActivityCenter";
	public static readonly string PackageShop = "PackageShop";
	public static readonly string Item = "Item";
	public static readonly string MonthCardInFarm = "MonthCardInFarm";
	public static readonly string PlayerInformation = "PlayerInformation";
	public static readonly string SwichToKingdomMap = "SwichToKingdomMap";
	public static readonly string SwichToCity = "SwichToCity";
	public static readonly string MiniMap = "MiniMap";
	public static readonly string TempleSkill = "TempleSkill";
	public static readonly string HallOfKing = "HallOfKing";
	public static readonly string PitRank = "PitRank";
	public static readonly string PitGoBack = "PitGoBack";
	public static readonly string ChestLibrary = "ChestLibrary";
	public static readonly string PersonalChest = "PersonalChest";
	public static readonly string AllianceWarBrife = "AllianceWarBrife";
	public static readonly string PrestigeReturn = "PrestigeReturn";
	public static readonly string PrestigeCallback = "PrestigeCallback";
	public static readonly string Quest = "Quest";
	public static readonly string Alliance = "Alliance";
	public static readonly string Mail = "Mail";
	public static readonly string Talent = "Talent";

	public static readonly string IAPRecommendPackagePrefix = "IAPRecommendPackage_";
	public static readonly string IAPStoreCityAdd = "IAPStore_CityAdd";
	public static readonly string IAPDailyRecharge = "IAPDailyRecharge";
	public static readonly string IAPAnniversary = "IAPAnniversary";
	public static readonly string IapRebate = "IapRebate";
	public static readonly string AnniversaryTournament = "AnniversaryTournament";
	public static readonly string Rebate = "Rebate";
	public static readonly string Dice = "Dice";
	public static readonly string Lottery = "Lottery";
	public static readonly string FirstAnniversary = "FirstAnniversary";
	public static readonly string KingdomBuff = "KingdomBuff";
	public static readonly string Roulette = "Roulette";
	public static readonly string RebateByRecharge = "RebateByRecharge";
	public static readonly string GroupQuest = "GroupQuest";
	public static readonly string TwoYears = "TwoYears";
	public static readonly string QuickSearchMonster = "QuickSearchMonster";
	public static readonly string SearchCoordinate = "QuickSearchMonster";
	public static readonly string SummonDragonPhantom_Lair = "SummonDragonPhantom_Lair";
	public static readonly string SummonDragonPhantom_March = "SummonDragonPhantom_March";
	public static readonly string SummonDragonPhantom_Mail = "SummonDragonPhantom_Mail";

	public static readonly string PeaknessBattle = "PeaknessBattle";
	public static readonly string DestinySeal = "DestinySeal";
	public static readonly string KingsBattle = "KingsBattle";
	public static readonly string OperationActivity = "OperationActivity";

	/// <summary>
	/// These two values differ only by Play in the middle. If they were given the same string, the
	/// two clicks would merge in the traced data.
	/// </summary>
	public static readonly string DestinySealGetMoreFromIap = "DestinySealGetMoreFromIap";
	public static readonly string DestinySealPlayGetMoreFromIap = "DestinySealPlayGetMoreFromIap";

}
