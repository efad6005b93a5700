/*
 * Keeps client-side state for the alliance Valhalla feature in one lazily created instance: the
 * celebration reset time and five per-feature on/off switches read from the loadAllianceHallValor
 * response, the celebration rank list, and a running tally of smelted resources per item. Feature
 * screens go through OpenValhallaFunction, which checks those switches and either opens the screen
 * or shows a "temporarily closed" toast. Most celebration step queries resolve the same config row
 * (the alliance's servantId when it is above zero, otherwise "celebration_default") and compare
 * alliance or personal points against its step score tables. State changes only after a successful
 * request, and Decode raises the sacrifice count event every time it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UI;

public class ValhallaPayload
{
	/// <summary>
	/// Created on the first read of Instance and never cleared, so every caller shares the same
	/// switches, rank list and smelter tally.
	/// </summary>
	private static ValhallaPayload _instance;
	/// <summary>
	/// Seconds-style value taken as-is from "cele_refresh_time"; stays 0 until Decode reads it and
	/// goes back to 0 after Dispose.
	/// </summary>
	private int _valhallaCelebrationResetTime;
	/// <summary>
	/// Feature switches start false because that is the bool default, so until Decode has run,
	/// OpenValhallaFunction treats the store, ceremony, achievement and celebration screens as
	/// closed.
	/// </summary>
	private bool _function_on_off_sacrifice;
	private bool _function_on_off_celebration;
	private bool _function_on_off_achievement;
	private bool _function_on_off_shop;
	private bool _function_on_off_leaderboard;

    /// <summary>
    /// Replaced wholesale by DecodeCelebrationRank after each successful rank request; the list
    /// object itself is kept and only cleared and refilled.
    /// </summary>
    private List<CelebrationRankData> celebrationDataList = new List<CelebrationRankData>();

	// 用于存储已在祭坛熔炉熔炼的资源ID和数量，实际已经在服务器扣除了；
	// 放在玩家身上，而不是祭坛身上是因为玩家退出到大世界，祭坛对象将会被释放
	private Dictionary<long, long> _smelterItemDict = new Dictionary<long, long>();

	/// <summary>
	/// A public delegate field rather than an event, so any caller that assigns to it replaces all
	/// existing listeners; PushSmelterDataChange is what invokes it.
	/// </summary>
	public System.Action<AllianceHeroHallSmelterInfo> OnSmelterDataChanged;

	/// <summary>
	/// Raised by Decode after every load, and by callers through FireSacrificeCountChangedEvent.
	/// </summary>
	public event System.Action OnSacrificeCountChangeEvent;

	public static ValhallaPayload Instance
	{
        get
        {
            if (_instance == null)
            {
                _instance = new ValhallaPayload();
            }
            return _instance;
        }
	}

	public int ValhallaCelebrationResetTime
	{
		get
		{
			return _valhallaCelebrationResetTime;
		}
	}

	public string SacrificePrestigeName
	{
		get
		{
			return Utils.XLAT("alliance_hero_hall_honor_name");
		}
	}

	public string SacrificeCrystalName
	{
		get
		{
			return Utils.XLAT("item_alliance_hero_hall_crystals_name");
		}
	}

	public string ValorCoinName
	{
		get
		{
			return Utils.XLAT("item_alliance_hero_coin_name");
		}
	}


	/// <summary>
	/// Texture paths consumed by the store dialog and buy slots through BuilderFactory.HandyBuild.
	/// </summary>
	public string ValorCoinImagePath
	{
		get
		{
			return "Texture/Valhalla/icon_hero_coin";
		}
	}

	public string SacrificeCrystalImagePath
	{
		get
		{
			return "Texture/Valhalla/icon_hero_hall_crystals";
		}
	}

	public string SacrificePrestigeImagePath
	{
		get
		{
			return "Texture/Valhalla/icon_hero_honor";
		}
	}

	/// <summary>
	/// Returns false when the player's alliance has no Valhalla record or it is marked ClearAway ==
	/// 1. A COMPLETE building only needs InvalidDurability; any other state needs full
	/// MaxDurability. Example with MaxDurability 1000 and InvalidDurability 200: a complete hall at
	/// 300 opens, an unfinished one at 300 does not.
	/// </summary>
	public bool CanOpenValhalla()
	{
		AllianceBuildingStaticInfo staticInfoByConfigID = ConfigManager.inst.DB_AllianceBuildings.Get(ConfigManager.inst.DB_AllianceBuildings.AllianceValhallaConfigId);
		DB.AllianceValhallaData myValhallaDataByBuildingConfigId = DB.DBManager.inst.DB_AllianceValhalla.GetMyValhallaDataByBuildingConfigId(ConfigManager.inst.DB_AllianceBuildings.AllianceValhallaConfigId);
		if (myValhallaDataByBuildingConfigId == null || myValhallaDataByBuildingConfigId.ClearAway == 1)
		{
			return false;
		}
		if (myValhallaDataByBuildingConfigId.CurrentState == DB.AllianceValhallaData.State.COMPLETE)
		{
			return myValhallaDataByBuildingConfigId.Durability >= staticInfoByConfigID.InvalidDurability;
		}
		return myValhallaDataByBuildingConfigId.Durability >= staticInfoByConfigID.MaxDurability;
	}



	/// <summary>
	/// Sends the same load action as RequestValhallaData but through SendLoader, and offers no
	/// callback; state changes only when the request succeeds.
	/// </summary>
	public void Initialize()
	{
		RequestManager.inst.SendLoader("AllianceHallvalor:loadAllianceHallValor", null, delegate(bool ret, object data)
		{
			if (ret)
			{
				Decode(data);
			}
		}, true, false);
	}

	public void FireSacrificeCountChangedEvent()
	{
		if (OnSacrificeCountChangeEvent != null)
		{
			OnSacrificeCountChangeEvent();
		}
	}

	/// <summary>
	/// Unlike the rank request, the caller's callback runs on failure as well, with ret false and
	/// state left unchanged.
	/// </summary>
	public void RequestValhallaData(System.Action<bool, object> callback)
	{
		RequestManager.inst.SendRequest("AllianceHallvalor:loadAllianceHallValor", null, delegate(bool ret, object data)
		{
			if (ret)
			{
				Decode(data);
			}
			if (callback != null)
			{
				callback(ret, data);
			}
		}, true);
	}

	/// <summary>
	/// Fields absent from the response keep their previous values, so a partial payload only
	/// overwrites what it carries.
	/// </summary>
	private void Decode(object data)
	{
		Hashtable hashtable = data as Hashtable;
		if (hashtable != null && hashtable.ContainsKey("cele_refresh_time"))
		{
			// On a parse failure int.TryParse writes 0, so a malformed value resets the reset time
			// instead of keeping the old one.
			int.TryParse(hashtable["cele_refresh_time"].ToString(), out _valhallaCelebrationResetTime);
		}
		if (hashtable != null && hashtable.ContainsKey("switch") && hashtable["switch"] != null)
		{
			Hashtable switches = hashtable["switch"] as Hashtable;
			if (switches != null)
			{
				// Each switch is passed by ref so UpdateData can overwrite the stored flag from
				// the "switch" table.
				DB.DatabaseTools.UpdateData(switches, "hallavlor_sacrifice", ref _function_on_off_sacrifice);
				DB.DatabaseTools.UpdateData(switches, "hallavlor_celebration", ref _function_on_off_celebration);
				DB.DatabaseTools.UpdateData(switches, "hallavlor_achievement", ref _function_on_off_achievement);
				DB.DatabaseTools.UpdateData(switches, "hallavlor_shop", ref _function_on_off_shop);
				DB.DatabaseTools.UpdateData(switches, "hallavlor_leaderboard", ref _function_on_off_leaderboard);
			}
		}
		// Fires even when the payload was not a Hashtable, so listeners refresh after any
		// successful load.
		FireSacrificeCountChangedEvent();
	}

	public void OpenValhallaMainUI()
	{
		Hashtable hashtable = new Hashtable();
		hashtable["alliance_id"] = PlayerData.inst.allianceId;
		// The main dialog opens only after the alliance member info request succeeds; on failure
		// nothing is shown.
		MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(hashtable, delegate(bool ret, object data)
		{
			if (ret)
			{
				UIManager.inst.OpenDlg("Valhalla/ValhallaMainDlg", null, true, true, true);
			}
		}, true);
	}

	public void Dispose()
	{
		// Only the reset time is cleared; switches, the rank list and the smelter tally survive.
		_valhallaCelebrationResetTime = 0;
	}

	/// <summary>
	/// Screens not listed in the switch open without any check, because isOpen starts as true. The
	/// leaderboard shares the celebration switch.
	/// </summary>
	public void OpenValhallaFunction(string dialogType, UI.Dialog.DialogParameter param = null)
	{
		bool isOpen = true;
		switch (dialogType)
		{
		case "Valhalla/ValhallaStoreDlg":
			isOpen = _function_on_off_shop;
			break;
		case "Valhalla/ValhallaCeremonyDlg":
			isOpen = _function_on_off_sacrifice;
			break;
		case "Valhalla/ValhallaAchievementDlg":
			isOpen = _function_on_off_achievement;
			break;
		case "Valhalla/ValhallaAllianceCelebrationDlg":
			isOpen = _function_on_off_celebration;
			break;
		case "LeaderBoard/LeaderRankBoardDlg":
			isOpen = _function_on_off_celebration;
			break;
		// This screen is a popup, so it is opened here with OpenPopup and returns early to skip
		// the dialog path below; param is not forwarded.
		case "Valhalla/ValhallaAllianceCelebrationRankPopup":
			isOpen = _function_on_off_celebration;
			if (isOpen)
			{
				UIManager.inst.OpenPopup(dialogType, null);
			}
			else
			{
				UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_temporary_closed"), null, 3f, false);
			}
			return;
		}
		if (isOpen)
		{
			UIManager.inst.OpenDlg(dialogType, param, true, true, true);
		}
		else
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_temporary_closed"), null, 3f, false);
		}
	}

	/// <summary>
	/// 联盟荣耀排名列表
	/// </summary>
	public List<CelebrationRankData> CelebrationDataList
	{
		get
		{
			return celebrationDataList;
		}
	}

	/// <summary>
	/// 个人荣耀庆典贡献上限值
	/// </summary>
	public int MaxPersonalCelebrationContribution
	{
		get
		{
			GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("alliance_celebration_individual_score_max");
			if (data != null)
			{
				return data.ValueInt;
			}

			return 0;
		}
	}

	/// <summary>
	/// Clears any pending collection animation first so only this one item plays, then plays the
	/// resource sound.
	/// </summary>
	public void ShowCollectEffect(string itemImage, long count)
	{
		RewardsCollectionAnimator.Instance.Clear();
		Item2RewardInfo.Data data = new Item2RewardInfo.Data();
		data.count = count;
		data.image = itemImage;
		RewardsCollectionAnimator.Instance.itemsTL.Add(data);
		RewardsCollectionAnimator.Instance.CollectItemsTL(false);
		AudioManager.Instance.StopAndPlaySound("sfx_rural_resource_boost");
	}

	/// <summary>
	/// 获得联盟荣耀庆典奖励id
	/// </summary>
	public long GetCelebrationStepRewardId(int rewardIndex)
	{
		// The alliance's servantId row is used when servantId > 0; with no alliance or servantId 0
		// the "celebration_default" row is used instead.
		ValhallaAllianceCelebrationMainInfo valhallaAllianceCelebrationMainInfo = null;

		if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
		}
		else
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get("celebration_default");
		}

		if (valhallaAllianceCelebrationMainInfo != null && valhallaAllianceCelebrationMainInfo.StepRewardDict.ContainsKey(rewardIndex))
		{
			return valhallaAllianceCelebrationMainInfo.StepRewardDict[rewardIndex];
		}

		// -1 means no reward is configured for this step or no config row was found;
		// GetCelebrationStepRewardInfo passes it straight into the reward lookup.
		return -1;
	}

	/// <summary>
	/// 获得联盟荣耀庆典奖励信息
	/// </summary>
	public ValhallaAllianceCelebrationRewardInfo GetCelebrationStepRewardInfo(int rewardIndex)
	{
		long celebrationStepRewardId = GetCelebrationStepRewardId(rewardIndex);

		return ConfigManager.inst.DB_AllianceCelebrationReward.Get(celebrationStepRewardId);
	}

	/// <summary>
	/// 可领取的联盟阶段奖励数
	/// </summary>
	public int GetAllianceCelebrationCollectableCount()
	{
		// Counts steps 1 through StepScoreDict.Count that IsCelebrationRewardCollectable accepts,
		// so step keys are assumed to run from 1 without gaps.
		int collectableCount = 0;
		ValhallaAllianceCelebrationMainInfo valhallaAllianceCelebrationMainInfo = null;
		if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
		}
		else
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get("celebration_default");
		}

		if (valhallaAllianceCelebrationMainInfo != null)
		{
			for (int i = 1; i <= valhallaAllianceCelebrationMainInfo.StepScoreDict.Count; i++)
			{
				if (IsCelebrationRewardCollectable(i))
				{
					collectableCount++;
				}
			}
		}
		return collectableCount;
	}


	/// <summary>
	/// 获得庆典最大阶段
	/// </summary>
	/// <param name="rewardIndex"> 奖励阶段</param>
	/// <returns></returns>
	public int GetCelebrationMaxStep(int rewardIndex)
	{
		ValhallaAllianceCelebrationMainInfo valhallaAllianceCelebrationMainInfo = null;
		if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
		}
		else
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get("celebration_default");
		}
		if (valhallaAllianceCelebrationMainInfo != null)
		{
			return valhallaAllianceCelebrationMainInfo.StepScoreDict.Count;
		}

		return 0;
	}

	/// <summary>
	/// 获得当前荣耀庆典的阶段
	/// </summary>
	/// <returns></returns>
	public int GetCelebrationCurrentStep(long currentPoint)
	{
        // Scans from the highest step down and returns the first step whose alliance score
        // threshold is met. With thresholds {1:100, 2:300, 3:600} and 400 points it checks step 3
        // (600, not met), then step 2 (300, met) and returns 2; with 50 points it returns 0.
        ValhallaAllianceCelebrationMainInfo valhallaAllianceCelebrationMainInfo = null;
		int index = 0;
		if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
		}
		else
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get("celebration_default");
		}
		if (valhallaAllianceCelebrationMainInfo != null)
		{
			for (int i = valhallaAllianceCelebrationMainInfo.StepScoreDict.Count; i >= 1; --i)
			{
				if (valhallaAllianceCelebrationMainInfo.StepScoreDict.ContainsKey(i) && currentPoint >= valhallaAllianceCelebrationMainInfo.StepScoreDict[i])
				{
					return i;
				}
			}
		}
        return 0;
	}

	/// <summary>
	/// 获得当前荣耀庆典的百分比
	/// </summary>
	/// <returns></returns>
	public float GetCelebrationCurrentPercent(long currentPoint)
	{
		ValhallaAllianceCelebrationMainInfo valhallaAllianceCelebrationMainInfo = null;
		if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
		}
		else
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get("celebration_default");
		}
		// Progress is measured from the threshold of the reached step to the threshold of the next
		// one; step 0 has no key, so its lower bound stays 0.
		int currentStep = GetCelebrationCurrentStep(currentPoint);
		if (valhallaAllianceCelebrationMainInfo != null)
		{
			long lastStepPoint = 0;
			long currentStepPoint = 0;
			if (valhallaAllianceCelebrationMainInfo.StepScoreDict.ContainsKey(currentStep))
			{
				lastStepPoint = valhallaAllianceCelebrationMainInfo.StepScoreDict[currentStep];
			}
			if (valhallaAllianceCelebrationMainInfo.StepScoreDict.ContainsKey(currentStep + 1))
			{
				currentStepPoint = valhallaAllianceCelebrationMainInfo.StepScoreDict[currentStep + 1];
			}
			// No next step means the last step is reached, so the result is 0, not 1.
			if (currentStepPoint <= 0)
			{
				return 0;
			}
			// With thresholds {1:100, 2:300, 3:600}: 400 points gives (400-300)/(600-300) ≈ 0.33;
			// 50 points gives (50-0)/(100-0) = 0.5; 700 points is at step 3 and returns 0 through
			// the check above.
			return (currentPoint - lastStepPoint) / (float)(currentStepPoint - lastStepPoint);
		}
		return 0;
	}

	/// <summary>
	/// 获得联盟荣耀庆典奖励阶段所需联盟积分
	/// </summary>
	/// <param name="rewardIndex"> 奖励阶段</param>
	/// <returns></returns>
	public int GetCelebrationStepScore(int rewardIndex)
	{
		ValhallaAllianceCelebrationMainInfo valhallaAllianceCelebrationMainInfo = null;
		if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
		}
		else
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get("celebration_default");
		}
		if (valhallaAllianceCelebrationMainInfo != null && valhallaAllianceCelebrationMainInfo.StepScoreDict.ContainsKey(rewardIndex))
		{
			return valhallaAllianceCelebrationMainInfo.StepScoreDict[rewardIndex];
		}

		return -1;
	}

	/// <summary>
	/// 获得联盟荣耀庆典奖励阶段所需个人积分
	/// </summary>
	/// <param name="rewardIndex"> 奖励阶段</param>
	/// <returns></returns>
	public int GetCelebrationIndividualStepScore(int rewardIndex)
	{
		ValhallaAllianceCelebrationMainInfo valhallaAllianceCelebrationMainInfo = null;
		if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
		}
		else
		{
			valhallaAllianceCelebrationMainInfo = ConfigManager.inst.DB_AllianceCelebrationMain.Get("celebration_default");
		}
		if (valhallaAllianceCelebrationMainInfo != null && valhallaAllianceCelebrationMainInfo.IndividualStepScoreDict.ContainsKey(rewardIndex))
		{
			return valhallaAllianceCelebrationMainInfo.IndividualStepScoreDict[rewardIndex];
		}

		return -1;
	}

	/// <summary>
	/// 阶段奖励是否可领取
	/// </summary>
	/// <param name="rewardIndex"> 阶段奖励索引</param>
	/// <returns></returns>
	public bool IsCelebrationRewardCollectable(int rewardIndex)
	{
		// Three conditions must all hold: the alliance has reached the step, this player has not
		// claimed it, and the player's own points reach the step's individual threshold.
		if (IsCelebrationRewardUnlocked(rewardIndex) && !IsCelebrationRewardCollected(rewardIndex))
		{
			DB.UserAllianceCelebrationData celebrationData = DB.DBManager.inst.DB_UserAllianceCelebration.Get(PlayerData.inst.uid, PlayerData.inst.allianceId);
			// This lookup uses servantId directly, without the "celebration_default" fallback used
			// by the step score methods.
			ValhallaAllianceCelebrationMainInfo info = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
			if (celebrationData != null && info != null && info.IndividualStepScoreDict.ContainsKey(rewardIndex) && celebrationData.Point >= info.IndividualStepScoreDict[rewardIndex])
			{
				return true;
			}
		}


		return false;
	}

	/// <summary>
	/// 阶段奖励是否可达成
	/// </summary>
	/// <param name="rewardIndex"> 阶段奖励索引</param>
	/// <returns></returns>
	public bool IsCelebrationRewardUnlocked(int rewardIndex)
	{
		if (PlayerData.inst.allianceData != null)
		{
			ValhallaAllianceCelebrationMainInfo info = ConfigManager.inst.DB_AllianceCelebrationMain.Get(PlayerData.inst.allianceData.servantId);
			if (info != null)
			{
				if (info.StepScoreDict.ContainsKey(rewardIndex) && PlayerData.inst.allianceData.celebrationPoint >= info.StepScoreDict[rewardIndex])
				{
					return true;
				}
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// 阶段奖励是否已领取
	/// </summary>
	/// <param name="rewardIndex"> 阶段奖励索引</param>
	/// <returns></returns>
	public bool IsCelebrationRewardCollected(int rewardIndex)
	{
		// A step counts as claimed when its index is in the player's ClaimedChest list for the
		// current alliance; missing records count as not claimed.
		DB.UserAllianceCelebrationData celebrationData = DB.DBManager.inst.DB_UserAllianceCelebration.Get(PlayerData.inst.uid, PlayerData.inst.allianceId);
		if (celebrationData != null && celebrationData.ClaimedChest != null && celebrationData.ClaimedChest.Contains(rewardIndex))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// 是否拥有商店选择权限
	/// </summary>
	public bool HasValhallaStorePickPermission()
	{
		if (PlayerData.inst.allianceData == null)
		{
			return false;
		}

		// Access depends on the player's own member record in the alliance; players without a
		// record get false.
		DB.AllianceMemberData member = PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid);

		return member != null && member.HasAllianceStoreAccess();
	}

	public void PushSmelterDataChange(AllianceHeroHallSmelterInfo smelterInfo)
	{
		if (OnSmelterDataChanged != null)
			OnSmelterDataChanged(smelterInfo);
	}

	public Dictionary<long, long> SmelterItemDict
	{
		get
		{
			return _smelterItemDict;
		}
	}

	/// <summary>
	/// （联盟战争大厅熔炉）获取已挑选的资源数量
	/// </summary>
	public long GetSmelterPickedCount(long itemId)
	{
		if (SmelterItemDict.ContainsKey(itemId))
		{
			return SmelterItemDict[itemId];
		}

		return 0;
	}

	/// <summary>
	/// （联盟战争大厅熔炉）熔炼成功后调用，记录挑选操作的资源数量信息
	/// </summary>
	public void AddSmelterPickedCount(long itemId, long itemCount)
	{
		// Amounts accumulate per item: adding 10 and then 5 for item 7 leaves 15, which
		// GetSmelterPickedCount then returns.
		if (!SmelterItemDict.ContainsKey(itemId))
		{
			SmelterItemDict.Add(itemId, itemCount);
		}
		else
		{
			SmelterItemDict[itemId] += itemCount;
		}
	}

	private void DecodeCelebrationRank(object data)
	{
		if (data == null)
		{
			return;
		}
		// The list is cleared before parsing, so a response without "rank" leaves it empty instead
		// of keeping old entries.
		celebrationDataList.Clear();

		Hashtable hashtable = data as Hashtable;

		if (hashtable.ContainsKey("rank") && hashtable["rank"] != null)
		{
			ArrayList arrayList = hashtable["rank"] as ArrayList;

			for (int i = 0; i < arrayList.Count; i++)
			{
				// Each rank entry is decoded by CelebrationRankData itself and appended in the
				// server's order.
				Hashtable item = arrayList[i] as Hashtable;
				CelebrationRankData rankData=new CelebrationRankData();
				rankData.Decode(item);
				celebrationDataList.Add(rankData);
			}
		}
	}

	/// <summary>
	/// True only when at least one banner is configured and prestige reaches every banner's
	/// threshold. With banners at 100 and 500, prestige 300 gives false and 500 gives true; an
	/// empty banner list gives false.
	/// </summary>
	public bool AreAllBannersUnlocked(long prestige)
	{
		bool result = true;

		var unlockedBanners = ConfigManager.inst.DB_AllianceBanner.GetInfoList();
		if (unlockedBanners.Count > 0)
		{
			for (int i = 0; i < unlockedBanners.Count; ++i)
			{
				if (prestige < unlockedBanners[i].prestige)
				{
					result = false;
				}
			}
		}
		else {
			result = false;
		}

		return result;
	}

	public void SendHeroSummonRequest(System.Action<bool, object> callback, long servantId)
	{
		Hashtable postData = new Hashtable();
		postData["servant_id"] = servantId;
		// The caller's callback receives the raw result; nothing in this class changes on success.
		MessageHub.inst.GetPortByAction("AllianceHallvalor:summonServant").SendRequest(postData, callback, true);
	}

	public void SendGetCelebrationRankRequest(System.Action<bool, object> callback, int type)
	{
		Hashtable postData = new Hashtable();
		postData["type"] = type;
		MessageHub.inst.GetPortByAction("AllianceHallvalor:getCelebrationRank").SendRequest(postData, delegate(bool ret, object data)
		{
			if (ret)
			{
				DecodeCelebrationRank(data);
			}
			// Unlike RequestValhallaData, the callback runs only on success, after the rank list
			// has been rebuilt.
			if (ret && callback != null)
			{
				callback(ret, data);
			}
		}, true);
	}
}
