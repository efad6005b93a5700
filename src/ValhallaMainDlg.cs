/*
 * Drives the alliance hero hall main screen. It shows prestige totals by source, three statues,
 * the valor coin balance, count badges for sacrifices and collectable celebration rewards, and a
 * list of alliance banners unlocked by prestige that the player can browse. OnOpen subscribes to
 * alliance, sacrifice, celebration and user data changes, copies the prestige values from the
 * alliance data and refreshes everything; OnClose unsubscribes. The banner list puts unlocked
 * banners before locked ones, and the arrows step currentIndex through it. Buttons open the other
 * hero hall screens through ValhallaPayload.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;
using I2.Loc;
using DB;
using SimpleJSON;

public class ValhallaMainDlg : Dialog
{
	private const string HERO_HALL = "alliance_hero_hall_title";
	private const string HALL_OFFERING_TITLE = "alliance_hero_hall_offering_title";
	private const string HALL_CHEST_NAME = "alliance_celebration_title";
	private const string HALL_ACHIEVEMENT_NAME = "alliance_hero_hall_accomplishments_name";
	private const string GIVE_HONOR_STATUS = "alliance_hero_hall_give_honor_status";
	private const string CURRENT_HONOR_STATUS = "alliance_hero_hall_current_honor_status";
	private const string HONOR_REACHED_STATUS = "alliance_hero_hall_honor_reached_status";
	private const string UNFINISHED_STATUS = "alliance_fort_status_unfinished";
	private const string FINISHED_STATUS = "id_already_completed";
	private const string GET_BADGES_NAME = "alliance_hero_hall_get_badges_name";
	private const string KINGDOM_RANK_NAME = "alliance_hero_hall_kingdom_rankings_name";
	private const string HALL_RANK = "leaderboards_uppercase_title";
	private const string TOP_LIMIT = "alliance_herp_hall_limit_reached_name";
	private const string CURRENT_RANK = "alliance_hero_hall_kingdom_rankings_name";
	private const string CURRENT_LEVEL = "tavern_chance_slot_number";
	private const string STORE = "alliance_hero_hall_store_title";

	private const string HERO_PATH_L = "Texture/Valhalla/Valhalla_Statue_3";
	private const string HERO_PATH_M = "Texture/Valhalla/Valhalla_Statue_2";
	private const string HERO_PATH_R = "Texture/Valhalla/Valhalla_Statue_1";

	public UILabel title;
	public UILabel offeringTitle;
	public UILabel chestTitle;
	public UILabel achievementTitle;
	public UILabel giveHonorDesL;
	public UILabel giveHonorDesM;
	public UILabel giveHonorDesR;
	public UILabel currentHonorDes;
	public UILabel honorReachedDes;
	public UILabel currentRank;
	public UILabel heroRank;
	public UISprite allianceIcon;
	public UISprite arrowL;
	public UISprite arrowR;
	public GameObject sacrificeTip;
	public UILabel sacrificeTipLabel;
	public UILabel badgeName;
	public UITexture prestigeIcon;
	public UITexture hero1;
	public UITexture hero2;
	public UITexture hero3;
	public UILabel state;
	public UILabel level;
	public UILabel currentCoin;
	public UITexture coinImage;
	public UILabel storeLabel;
	public GameObject celebrationRewardTip;
	public UILabel celebrationRewardTipCount;

	/// <summary>
	/// Copies of the alliance prestige totals made by InitPrestige. They keep their previous values
	/// when the player has no alliance data.
	/// </summary>
	private long currentPrestige;
	private long sacrifcePrestige;
	private long celebrationPrestige;
	private long achievementPrestige;
	/// <summary>
	/// Position in banners of the banner on show. The arrows keep it between 0 and banners.Count -
	/// 1.
	/// </summary>
	private int currentIndex;

	private List<AllianceBannerInfo> unlockedBanners;
	private List<AllianceBannerInfo> lockedBanners;

	private int bannerType = 1;
	/// <summary>
	/// Unlocked banners followed by locked ones, rebuilt by UpdatePrestigeReward. currentIndex and
	/// the arrow limits refer to this list.
	/// </summary>
	private List<AllianceBannerInfo> banners = new List<AllianceBannerInfo> ();

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		// Handlers are added before the first refresh, and each one added here is removed again in
		// RemoveEventHandler when the dialog closes.
		AddEventHandler ();
		InitData ();
		UpdateUI ();
	}

	void InitData ()
	{
		if (PlayerData.inst.allianceData != null)
			InitPrestige ();
	}

	void InitPrestige ()
	{
		currentPrestige = PlayerData.inst.allianceData.currentPrestige;
		sacrifcePrestige = PlayerData.inst.allianceData.sacrificePrestige;
		celebrationPrestige = PlayerData.inst.allianceData.celebrationPrestige;
		achievementPrestige = PlayerData.inst.allianceData.achievementPrestige;
	}

	void AddEventHandler ()
	{
		DBManager.inst.DB_Alliance.onDataUpdate += OnAllianceDateUpdate;
		DBManager.inst.DB_AllianceSacrifice.OnDataChanged += OnSacrificeUpdated;
		DBManager.inst.DB_UserAllianceCelebration.onDataChanged += OnUserAllianceCelebrationDataChanged;
		DBManager.inst.DB_User.onDataChanged += UpdateHeroCoin;
	}

	void RemoveEventHandler ()
	{		
		DBManager.inst.DB_Alliance.onDataUpdate -= OnAllianceDateUpdate;
		DBManager.inst.DB_AllianceSacrifice.OnDataChanged -= OnSacrificeUpdated;
		DBManager.inst.DB_UserAllianceCelebration.onDataChanged -= OnUserAllianceCelebrationDataChanged;
		DBManager.inst.DB_User.onDataChanged -= UpdateHeroCoin;
	}

	void UpdateUI ()
	{
		// UpdateHeroCoin ignores its long argument because it must match the user data event, so 0
		// is passed only to run it.
		UpdateHeroCoin (0);
		UpdateHeroIcon ();
		UpdateSacrificeTip ();
		UpdateCelebrationTip ();
		UpdateStaticLabels ();
		UpdatePrestige ();
		UpdatePrestigeReward ();
	}

	void UpdateHeroIcon ()
	{
		BuilderFactory.Instance.HandyBuild (hero1, HERO_PATH_L, null);
		BuilderFactory.Instance.HandyBuild (hero2, HERO_PATH_M, null);
		BuilderFactory.Instance.HandyBuild (hero3, HERO_PATH_R, null);
	}

	void UpdateHeroCoin (long value)
	{
		storeLabel.text = Utils.XLAT (STORE);
		BuilderFactory.Instance.HandyBuild (coinImage, ValhallaPayload.Instance.ValorCoinImagePath, null, true, true, string.Empty);
		// The balance is read straight from user data, so any user data change refreshes it, not
		// only a change of coins.
		currentCoin.text = Utils.FormatThousands (PlayerData.inst.userData.ValorCoin.ToString ());
	}

	void UpdateStaticLabels ()
	{
		title.text = ScriptLocalization.Get (HERO_HALL, true);
		offeringTitle.text = ScriptLocalization.Get (HALL_OFFERING_TITLE, true);
		chestTitle.text = ScriptLocalization.Get (HALL_CHEST_NAME, true);
		achievementTitle.text = ScriptLocalization.Get (HALL_ACHIEVEMENT_NAME, true);
		heroRank.text = ScriptLocalization.Get (HALL_RANK, true);
		currentRank.text = ScriptLocalization.Get (KINGDOM_RANK_NAME, true);
	}

	private void OnAllianceDateUpdate (long allianceId)
	{
		// Updates for other alliances are ignored. For the player's own alliance, the prestige
		// copies and the whole screen are refreshed, which also resets the banner view to its
		// default banner.
		if (allianceId == PlayerData.inst.allianceId) {
			InitPrestige ();
			UpdateUI ();
		}
	}

	private void OnSacrificeUpdated (AllianceSacrificeData data)
	{
		UpdateSacrificeTip ();
	}

	void UpdateSacrificeTip ()
	{
		// A count above zero shows the badge with that number; zero hides it.
		if (DBManager.inst.DB_AllianceSacrifice.SacrificeCount > 0) {
			sacrificeTip.SetActive (true);
			sacrificeTipLabel.text = DBManager.inst.DB_AllianceSacrifice.SacrificeCount.ToString ();
		} else {
			sacrificeTip.SetActive (false);
		}
	}
	private void OnUserAllianceCelebrationDataChanged(UserAllianceCelebrationData celebrationData){
		UpdateCelebrationTip ();
	}
	void UpdateCelebrationTip() {
		// The badge shows only for a count above zero, but the label text is set in every case.
		int collectableRewardsCount = ValhallaPayload.Instance.GetAllianceCelebrationCollectableCount();
		NGUITools.SetActive(celebrationRewardTip, collectableRewardsCount > 0);
		celebrationRewardTipCount.text = collectableRewardsCount.ToString();
	}

	void UpdatePrestige ()
	{
		// One dictionary is reused for every label. It is cleared before each Add because adding
		// an existing "0" key would throw.
		Dictionary<string, string> dictParams = new Dictionary<string, string> ();
		dictParams.Add ("0", sacrifcePrestige.ToString ());
		giveHonorDesL.text = ScriptLocalization.GetWithPara (GIVE_HONOR_STATUS, dictParams, true);
		dictParams.Clear ();
		dictParams.Add ("0", celebrationPrestige.ToString ());
		giveHonorDesM.text = ScriptLocalization.GetWithPara (GIVE_HONOR_STATUS, dictParams, true);
		dictParams.Clear ();
		dictParams.Add ("0", achievementPrestige.ToString ());
		giveHonorDesR.text = ScriptLocalization.GetWithPara (GIVE_HONOR_STATUS, dictParams, true);
		dictParams.Clear ();
		dictParams.Add ("0", currentPrestige.ToString ());
		currentHonorDes.text = ScriptLocalization.GetWithPara (CURRENT_HONOR_STATUS, dictParams, true);
		BuilderFactory.Instance.HandyBuild(prestigeIcon, ValhallaPayload.Instance.SacrificePrestigeImagePath, null);
	}

	void UpdatePrestigeReward ()
	{
		// Both lists come from the banner config split at currentPrestige, and together they form
		// banners with the unlocked ones first.
		lockedBanners = ConfigManager.inst.DB_AllianceBanner.GetLockedAllianceBanners (currentPrestige);
		unlockedBanners = ConfigManager.inst.DB_AllianceBanner.GetUnlockedAllianceBanners (currentPrestige);
		banners.Clear ();
		banners.AddRange (unlockedBanners);
		banners.AddRange (lockedBanners);
		// Example: unlocked [A,B] and locked [C,D] give banners [A,B,C,D], and C, the next goal,
		// is shown at index 2. When all banners are unlocked, the last unlocked one is shown
		// instead. If neither branch applies, the display and currentIndex stay as they were.
		if (ValhallaPayload.Instance.AreAllBannersUnlocked (currentPrestige)) {
			AllianceBannerInfo data = unlockedBanners [unlockedBanners.Count - 1];
			currentIndex = banners.IndexOf (data);
			UpdateArrowDisplay (currentIndex);
			UpdateBannerAreaDisplay (data);
		} else {
			if (lockedBanners.Count > 0) {
				AllianceBannerInfo data = lockedBanners [0];
				currentIndex = banners.IndexOf (data);
				UpdateArrowDisplay (currentIndex);
				UpdateBannerAreaDisplay (data);
			}
		}
	}

	void UpdateBannerAreaDisplay (AllianceBannerInfo bannerInfo)
	{
		Dictionary<string, string> dictParams = new Dictionary<string, string> ();
		dictParams.Add ("0", bannerInfo.prestige.ToString ());
		string desReach = ScriptLocalization.GetWithPara (HONOR_REACHED_STATUS, dictParams, true);
		string reachState = string.Empty;
		// Rule: a banner in the locked list shows the unfinished text and any other banner the
		// completed text, each wrapped in an NGUI color tag. When no banner is locked, every
		// banner shows the limit-reached text.
		if (lockedBanners.Count > 0) {
			if (lockedBanners.IndexOf (bannerInfo) != -1) {
				reachState = string.Format("[ff0000]{0}[-]", ScriptLocalization.Get (UNFINISHED_STATUS, true));
			} else {
				reachState = string.Format("[00ff60]{0}[-]", ScriptLocalization.Get (FINISHED_STATUS, true));
			}
		} else {
			reachState = string.Format("[00ff60]{0}[-]", ScriptLocalization.Get (TOP_LIMIT, true));
		}
		dictParams.Clear();
		dictParams.Add("0", bannerInfo.level.ToString());
		level.text = ScriptLocalization.GetWithPara (CURRENT_LEVEL, dictParams, true);
		string stateInfo = string.Format("{0}", reachState);
		string badgeInfo = ScriptLocalization.Get (GET_BADGES_NAME, true);

		honorReachedDes.text = desReach;
		state.text = stateInfo;
		badgeName.text = badgeInfo;
		// The banner's icon string is used directly as the sprite name.
		allianceIcon.spriteName = bannerInfo.icon;
	}

	public void OnOfferingBtnClicked ()
	{
		ValhallaPayload.Instance.OpenValhallaFunction ("Valhalla/ValhallaCeremonyDlg");
		// The sacrifice badge is hidden at once. The next sacrifice change or full refresh sets it
		// again from the count.
		sacrificeTip.SetActive (false);
	}

	public void OnChestBtnClicked ()
	{
		ValhallaPayload.Instance.OpenValhallaFunction ("Valhalla/ValhallaAllianceCelebrationDlg");
	}

	public void OnPrestigeRankBtnClicked ()
	{
		RankBoardDlg.Parameter param = new RankBoardDlg.Parameter ();
		// The leaderboard opens on the kingdom board.
		param.LeaderBoardType = RankBoardDlg.LeaderBoardType.Kingdom;
		ValhallaPayload.Instance.OpenValhallaFunction ("LeaderBoard/LeaderRankBoardDlg", param);
	}
	public void OnAchievementBtnClicked(){
		ValhallaPayload.Instance.OpenValhallaFunction ("Valhalla/ValhallaAchievementDlg");
	}
	public void OnLeftArrowClicked ()
	{
		// Stepping stops at the first banner; UpdateArrowDisplay then hides the left arrow.
		if (currentIndex > 0) {
			currentIndex--;
			UpdateBannerAreaDisplay (banners [currentIndex]);
			UpdateArrowDisplay (currentIndex);
		}
	}

	public void OnRightArrowClicked ()
	{
		// Stepping stops at the last banner, where the right arrow is hidden.
		if (currentIndex < banners.Count - 1) {
			currentIndex++;
			UpdateBannerAreaDisplay (banners [currentIndex]);
			UpdateArrowDisplay (currentIndex);
		}
	}

	void UpdateArrowDisplay (int index)
	{
		// Example: with 4 banners, index 0 hides the left arrow, index 3 hides the right one, and
		// indexes 1 and 2 show both; a single banner hides both.
		if (index == 0) {
			arrowL.gameObject.SetActive (false);
		} else {
			arrowL.gameObject.SetActive (true);
		}
		if (index == banners.Count - 1) {
			arrowR.gameObject.SetActive (false);
		} else {
			arrowR.gameObject.SetActive (true);
		}
	}

	public void OnOpenPlotBtnClicked ()
	{
		UIManager.inst.OpenPopup ("Valhalla/ValhallaPlotPopup",null);
	}

	public void OpenHeroStore ()
	{
		ValhallaPayload.Instance.OpenValhallaFunction ("Valhalla/ValhallaStoreDlg");
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		// Removing the handlers stops the database events from calling into this dialog after it
		// closes.
		RemoveEventHandler ();
	}
}
