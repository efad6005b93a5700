/*
 * Fills a building-upgrade dialog from the building config table and decides whether upgrading is
 * allowed. Show loads the rows for the current level, the next level and two higher levels. It
 * draws storage and production bars, build times and the instant cost, then checks required
 * building levels, resource costs and buildings already in progress. Failed checks disable the
 * buttons, and each requirement is listed in a slot through HideAllRequirements and
 * AddRequirement. The button handlers call CityManager.UpgradeBuilding, then run the finish
 * callback and destroy the dialog.
 */
using System;
using UnityEngine;
using I2.Loc;

public class UpgradeBldngDlg : MonoBehaviour
{
	[Serializable]
	public class RequirementClass
	{
		public UISprite mIcon;
		public UILabel mDesc;
		public UISprite mTickCross;
	}
	
	[Serializable]
	public class RewardClass
	{
		public UISprite mIcon;
		public UILabel mDesc;
	}
	
	public UILabel				mTitle;
	public UILabel				mBuildingTitle;		// e.g. Hosue
	public UILabel				mBuildingLevel;
	public UILabel				mStorageStats;
	public UISprite 			mStorageCurrent;
	public UISprite 			mStorageProjected;
	public UILabel				mProductionStats;
	public UISprite 			mProductionCurrent;
	public UISprite 			mProductionProjected;
	public UILabel				mActualBuildTime;
	public UILabel				mStandardBuildTime;
	public UILabel				mInstBuildCost;
	public UISprite				mBuildingIcon;
	public UIButton				mUpgradeBtn;
	public UIButton				mInstUpgradeBtn;
	/// <summary>
	/// There are six slots, but AddRequirement and AddLimitRequirement stop at index 5, so at most
	/// five are filled. HideAllRequirements clears all six and reads every element, so all six must
	/// be assigned.
	/// </summary>
	public RequirementClass[]	mRequirements = new RequirementClass[6];
	public RewardClass[]		mRewards = new RewardClass[6];					// allow for 6 normal rewards
	public UIAtlas				mRural1Atlas;
	public UIAtlas				mUrban1Atlas;
	/// <summary>
	/// Index of the next free requirement slot, reset to 0 by HideAllRequirements.
	/// </summary>
	public int					_reqIndex;

	/// <summary>
	/// Called once when the dialog closes through any of the three button handlers; it must be
	/// non-null.
	/// </summary>
	System.Action 				_OnFinished;
	
	CityManager.BuildingItem	_building;
	BuildingInfo				_info;

	public void Show(CityManager.BuildingItem building, PlayerResourceData playerData, System.Action onFinished)
	{
		// _info is the row for the level being upgraded to, one above the building's current
		// level.
		_OnFinished = onFinished;
		_building = building;
		// get the db data
		_info = ConfigManager.inst.DB_Building.GetData(building.mType, building.mLevel+1);

		BuildingInfo srcInfo = _info;
		// For example, upgrading level 4 to level 5 gives Building_Lvl 5, so the storage cap row
		// is level 8 and the production cap row below is level 9.
		int nextRequiredLevel = srcInfo.Building_Lvl+1 + 2;
		BuildingInfo maxCapInfo = ConfigManager.inst.DB_Building.GetData(srcInfo.Type, nextRequiredLevel);

		int nextRequiredLevel2 = srcInfo.Building_Lvl+2 + 2;
		BuildingInfo maxCapInfo2 = ConfigManager.inst.DB_Building.GetData(srcInfo.Type, nextRequiredLevel2);

		BuildingInfo currentInfo = ConfigManager.inst.DB_Building.GetData(srcInfo.Type, srcInfo.Building_Lvl-1);
		// currentInfo is the present level and projectedInfo the target. Each bar is 1196 * value
		// / cap in integer arithmetic, with the cap floored at 1 so a zero cap never divides. For
		// example, current 2000, projected 3000 and cap 6000 give widths 398 and 598.
		BuildingInfo projectedInfo = ConfigManager.inst.DB_Building.GetData(srcInfo.Type, srcInfo.Building_Lvl);

		// update the title
		mTitle.text = ScriptLocalization.Get("UPGRADE_TO_LEVEL", true) + " " + srcInfo.Building_Lvl;
		
		// picture
		CreateBuildingIcon(srcInfo.Type, mBuildingIcon);
		
		// update the building type
		mBuildingTitle.text = ScriptLocalization.Get(srcInfo.Type, true);
		
		// level description
		mBuildingLevel.text = string.Format("Lvl {0} - {1}", srcInfo.Building_Lvl-1, srcInfo.Building_Lvl);
		
		// projected storage bar
		mStorageProjected.width = 1196 * (int)projectedInfo.Benefit_Value_1 / Mathf.Max(1, (int)maxCapInfo.Benefit_Value_1);
		
		// current storage bar
		mStorageCurrent.width = 1196 * (int)currentInfo.Benefit_Value_1 / Mathf.Max(1, (int)maxCapInfo.Benefit_Value_1);

		// storage stats
		string storageCount = string.Format("{0} + {1}", Utils.FormatThousands(currentInfo.Benefit_Value_1.ToString()),
		                                    Utils.FormatThousands((projectedInfo.Benefit_Value_1-currentInfo.Benefit_Value_1).ToString()));
		
		// The text shows the current value plus the gain, for example "2000 + 1000" before
		// thousands formatting, after the localised benefit name.
		mStorageStats.text = ScriptLocalization.Get(srcInfo.Benefit_ID_1, true) + ":   " + storageCount;
		
		// projected production bar
		mProductionProjected.width = 1196 * (int)projectedInfo.Benefit_Value_2 / Mathf.Max(1, (int)maxCapInfo2.Benefit_Value_2);
		// current production bar
		mProductionCurrent.width = 1196 * (int)currentInfo.Benefit_Value_2 / Mathf.Max(1, (int)maxCapInfo2.Benefit_Value_2);

		// production stats
		string productionCount = string.Format("{0} + {1} {2}", Utils.FormatThousands(currentInfo.Benefit_Value_2.ToString()),
		                                       Utils.FormatThousands((projectedInfo.Benefit_Value_2-currentInfo.Benefit_Value_2).ToString()),
		                                       ScriptLocalization.Get("PER_HOUR", true));
		// Same layout as storage, using the second benefit, with a localised per-hour suffix.
		mProductionStats.text = ScriptLocalization.Get(srcInfo.Benefit_ID_2, true) + ":   " + productionCount;

		// build times
		double buildTime = srcInfo.Build_Time;
		// Standard time is set equal to the actual build time, so both labels show the same text.
		double standardBuildTime = buildTime;
		mActualBuildTime.text = Utils.ConvertSecsToString(buildTime);
		mStandardBuildTime.text = Utils.ConvertSecsToString(standardBuildTime);
		mInstBuildCost.text = "999";

		// The instant button is disabled and passed to Utils.ColorFamily with 0.6 when the
		// player's Currency is below the fixed cost of 999.
		if (999 > PlayerData.inst.hostPlayer.Currency)
		{
			mInstUpgradeBtn.isEnabled = false;
			Utils.ColorFamily(mInstUpgradeBtn.gameObject, 0.6f);
		}

		// test if we can upgrade it
		CityManager cityManager = CityManager.inst;
		// Starts true, and each failed check below clears it. Buttons are only ever disabled here,
		// never re-enabled.
		bool canUpgrade = true;

		string reqType1 = string.Empty;
		string reqType2 = string.Empty;
		long reqId1 = 0L;
		long reqId2 = 0L;
		// Fills reqId1 and reqId2 from the requirement ID strings so the required building rows
		// can be looked up.
		DB.DatabaseTools.UpdateData(srcInfo.Requirement_ID_1, ref reqId1);
		DB.DatabaseTools.UpdateData(srcInfo.Requirement_ID_2, ref reqId2);

		// With an empty ID the type stays empty, so the ITEM checks and level lookups below get an
		// empty string.
		if (srcInfo.Requirement_ID_1 != string.Empty)
		{
			reqType1 = ConfigManager.inst.DB_Building.GetData(reqId1).Type;
		}
		if (srcInfo.Requirement_ID_2 != string.Empty)
		{
			reqType2 = ConfigManager.inst.DB_Building.GetData(reqId2).Type;
		}

		// check requirements for items
		if (reqType1.IndexOf("ITEM") > -1)
			srcInfo.Requirement_Value_1 = 0;

		// Requirements whose type contains "ITEM" have their value set to 0 on srcInfo, which
		// removes them from both the level check and the displayed list.
		if (reqType2.IndexOf("ITEM") > -1)
			srcInfo.Requirement_Value_2 = 0;

		// Each required level is compared with the highest level the city has for that building
		// type; a value of 0 means no requirement.
		if (srcInfo.Requirement_Value_1 > 0 && srcInfo.Requirement_Value_1 > cityManager.GetHighestBuildingLevelFor(reqType1))
			canUpgrade = false;
		if (srcInfo.Requirement_Value_2 > 0 && srcInfo.Requirement_Value_2 > cityManager.GetHighestBuildingLevelFor(reqType2))
			canUpgrade = false;
		
		// A resource cost of 0 skips its check; otherwise the cost must not exceed what the player
		// holds.
		if (srcInfo.Silver > 0 && srcInfo.Silver > playerData.mSilver)
			canUpgrade = false;
		if (srcInfo.Food > 0 && srcInfo.Food > playerData.mFood)
			canUpgrade = false;
		if (srcInfo.Wood > 0 && srcInfo.Wood > playerData.mWood)
			canUpgrade = false;
		if (srcInfo.Ore > 0 && srcInfo.Ore > playerData.mOre)
			canUpgrade = false;

		// Any building already counted as in progress blocks this upgrade.
		if (CityManager.inst.GetBuildingsInFlux() > 0)
			canUpgrade = false;

		if (canUpgrade == false)
		{
			mUpgradeBtn.isEnabled = false;
			mInstUpgradeBtn.isEnabled = false;
		}
		
		// and update the step by step data
		HideAllRequirements();
		
		// Slots fill in order: building requirements first, then silver, food, wood and ore. Costs
		// are cast to int for display.
		if (srcInfo.Requirement_Value_1 > 0)
			AddRequirement("EmpireIcon", reqType1, srcInfo.Requirement_Value_1, cityManager.GetHighestBuildingLevelFor(reqType1));
		if (srcInfo.Requirement_Value_2 > 0)
			AddRequirement("EmpireIcon", reqType2, srcInfo.Requirement_Value_2, cityManager.GetHighestBuildingLevelFor(reqType2));

		if (srcInfo.Silver > 0)
			AddRequirement("SilverIcon", string.Empty, (int)srcInfo.Silver, (int)playerData.mSilver);
		if (srcInfo.Food > 0)
			AddRequirement("FoodIcon", string.Empty, (int)srcInfo.Food, (int)playerData.mFood);
		if (srcInfo.Wood > 0)
			AddRequirement("WoodIcon", string.Empty, (int)srcInfo.Wood, (int)playerData.mWood);
		if (srcInfo.Ore > 0)
			AddRequirement("OreIcon", string.Empty, (int)srcInfo.Ore, (int)playerData.mOre);
	}
	
	/// <summary>
	/// Must run before AddRequirement so slots left from an earlier show are hidden and filling
	/// restarts at slot 0.
	/// </summary>
	public void HideAllRequirements()
	{
		for (int i = 0; i < 6; ++i)
		{
			mRequirements[i].mIcon.enabled = false;
			mRequirements[i].mDesc.enabled = false;
			mRequirements[i].mTickCross.enabled = false;
		}
		_reqIndex = 0;
	}
	
	/// <summary>
	/// Fills the slot at _reqIndex and moves to the next one. Building requirements read as
	/// "&lt;type&gt; &lt;level word&gt; &lt;amount&gt;", and resources show only the amount. A red
	/// cross and red text appear when the requirement exceeds the owned amount; for example,
	/// requiring 5 while owning 4 shows a cross.
	/// </summary>
	public void AddRequirement(string iconName, string description, int amountRequired, int ownedAmount)
	{
		// Once the index reaches 5, further calls do nothing.
		if (_reqIndex >= 5)
			return;
			
		// add an element to the UI tab
		RequirementClass req = mRequirements[_reqIndex];

		req.mIcon.enabled = true;
		req.mDesc.enabled = true;
		req.mTickCross.enabled = true;
		
		// icon
		req.mIcon.spriteName = iconName;

		// MakePixelPerfect sets the sprite to its native size before it is scaled to 85%.
		req.mIcon.MakePixelPerfect();
		req.mIcon.transform.localScale = new Vector3(0.85f, 0.85f, 1f);

		// description
		if (description.Length > 0)
			req.mDesc.text = string.Format("{0} {1} {2}", ScriptLocalization.Get(description, true), ScriptLocalization.Get("UPGRADE_LEVEL", true), Utils.FormatThousands(amountRequired.ToString()));	// e.g. Marketplace Lvl 10
		else
			req.mDesc.text = Utils.FormatThousands(amountRequired.ToString());

		
		// ticks / crosses
		 req.mTickCross.spriteName = amountRequired > ownedAmount? "RedCross" : "GreenTick";
		
		// description colouring
		if (amountRequired > ownedAmount)
			req.mDesc.color = Utils.GetColorFromHex(0xD70605u);
		else
			req.mDesc.color = Color.white;
		
		++_reqIndex;
	}

	/// <summary>
	/// Shows a "Built owned / allowed" slot. It is marked red once the owned count reaches the
	/// allowed count; for example, 3 / 3 gets a cross because no more can be built.
	/// </summary>
	public void AddLimitRequirement(int ownedAmount, int allowedAmount)
	{
		if (_reqIndex >= 5)
			return;
		
		// add an element to the UI tab
		RequirementClass req = mRequirements[_reqIndex];
		
		req.mIcon.enabled = true;
		req.mDesc.enabled = true;
		req.mTickCross.enabled = true;
		
		// icon
		req.mIcon.spriteName = "EmpireIcon";
		
		req.mIcon.MakePixelPerfect();
		req.mIcon.transform.localScale = new Vector3(0.85f, 0.85f, 1f);

		// description
		req.mDesc.text = "Built " + ownedAmount.ToString() + " / " + allowedAmount.ToString();

		// ticks / crosses
		req.mTickCross.spriteName = ownedAmount >= allowedAmount? "RedCross" : "GreenTick";
		
		// description colouring
		if (ownedAmount >= allowedAmount)
			req.mDesc.color = Utils.GetColorFromHex(0xD70605u);
		else
			req.mDesc.color = Color.white;
		
		++_reqIndex;
	}
	
	/// <summary>
	/// Farm, mine and lumber mill icons come from the rural atlas, the other listed types from the
	/// urban atlas. An unlisted type leaves the icon's atlas and sprite unchanged.
	/// </summary>
	void CreateBuildingIcon(string buildingName, UISprite icon)
	{
		switch (buildingName)
		{
			// rural 1 pack
			case "farm":
				icon.atlas = mRural1Atlas;
				icon.spriteName = "Building_3x3_Farm";
				break;
			case "mine":
				icon.atlas = mRural1Atlas;
				icon.spriteName = "Building_3x3_Mine";
				break;
			case "lumber_mill":
				icon.atlas = mRural1Atlas;
				icon.spriteName = "Building_3x3_Wood";
				break;
				
			// urban 1 pack
			case "house":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_3x3_House";
				break;
			case "marketplace":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_4x4_Marketplace";
				break;
			case "healers_tent":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_2x2_HealerTent";
				break;
			case "storehouse":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_4x4_Storehouse";
				break;
			case "prison":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_4x4_Prison";
				break;
			case "hero_tower":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_3x3_HeroTower";
				break;
			case "forge":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_4x4_Forge";
				break;
			case "knights_hall":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_4x4_KnightsHall";
				break;
			case "troop_camp":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_2x2_TroopCamp";
				break;
			case "university":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_Academy";
				break;
			case "hospital":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_4x4_Temple";
				break;
			case "barracks":
				icon.atlas = mUrban1Atlas;
				icon.spriteName = "Building_4x4_TrainingGround";
				break;
		}
	}
	
	public void OnCancelBtnPressed()
	{
		// Runs the caller's callback before destroying the dialog, so the callback still sees this
		// object alive.
		_OnFinished();
		Destroy(gameObject);
	}
	
	public void OnInstUpgradePressed()
	{
		// Requests an instant upgrade, then closes through OnCancelBtnPressed so the finish
		// callback also runs.
		CityManager.inst.UpgradeBuilding(_building.mID, true, 0d, 0L);
		OnCancelBtnPressed();
	}
	
	public void OnUpgradePressed()
	{
		// Requests a normal timed upgrade, then closes the same way as cancel.
		CityManager.inst.UpgradeBuilding(_building.mID, false, 0d, 0L);
		OnCancelBtnPressed();
	}
}
