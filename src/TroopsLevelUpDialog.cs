/*
 * Shows a dialog that upgrades owned troops of one tier to the next tier of the same line, letting
 * the player pick a count with a slider, a text input or hold-to-repeat buttons. OnOpen resolves
 * the current and target unit records, and OnShow reads owned counts, derives an affordable
 * default count and draws everything. Each count change runs UpdateCostUI, which fills the cost
 * labels in a fixed order because the gold step reads the time computed just before it. Buttons
 * send a City:upgradeTroop request that either pays gold at once or spends resources, and OnHide
 * drops listeners, cached cost data and the portrait-cycling coroutine.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DataBuilder = BuilderFactory;
using UI;
using DB;

public class TroopsLevelUpDialog : Dialog
{
	/// <summary>
	/// Seconds each portrait stays fully visible between its fade-in and its fade-out.
	/// </summary>
	private const float UNIT_IMAGE_SHOWN_TIME = 2f;

	[SerializeField]
	private UILabel _labelCurrentLevelCount;

	[SerializeField]
	private UILabel _labelNextLevelCount;

	[SerializeField]
	private UILabel _titleLabel;

	[SerializeField]
	private UILabel _subTitleLabel;

	[SerializeField]
	private UILabel _unitDescription;

	[SerializeField]
	private UnitRender _currentUnit;

	[SerializeField]
	private UnitRender _targetUnit;

	[SerializeField]
	private BarracksResourcesComponent _resourceCostComponent;

	[SerializeField]
	private UILabel _labelInstantCost;

	[SerializeField]
	private UILabel _labelTimeCost;

	[SerializeField]
	private UILabel _labelTop;

	[SerializeField]
	private UILabel _inputLabel;

	[SerializeField]
	private UILabel _trianLabel;

	[SerializeField]
	private UILabel _instanceTrianLabel;

	[SerializeField]
	private UIButton _buttonInstant;

	[SerializeField]
	private UIButton _buttonTrain;

	[SerializeField]
	private UIInput _inputSelectCount;

	[SerializeField]
	private UISlider trainSlider;

	[SerializeField]
	private UITexture _unitTexture;

	private TroopsLevelUpDialog.Parameter _parameter;

    private Unit_StatisticsInfo _targetUnitStaticsInfo;

	private Unit_StatisticsInfo _currentUnitStaticsInfo;

	private float _fadeInTime = 0.5f;

	private float _fadeOutTime = 0.5f;

	private long _currentLevelCount;

	private long _nextLevelCount;

	/// <summary>
	/// Largest count the player's resources can pay for; UpdateMaxTrainNum recomputes it from
	/// scratch each time, starting at int.MaxValue.
	/// </summary>
	private int MAX_TRAIN_NUM = 2147483647;

	/// <summary>
	/// The count being upgraded; every cost, label and request reads it, and the input and slider
	/// handlers keep it within 0..MaxSelectCount.
	/// </summary>
	private long _troopCount;

	/// <summary>
	/// Gold that covers only the resource shortfall, handed to the shortage popup.
	/// </summary>
	private int _resourceGold;

	/// <summary>
	/// Gold for the instant path, which also covers the training time.
	/// </summary>
	private int _instTrainCost;

	/// <summary>
	/// Upgrade time in seconds after benefits, set by UpdateTimeCostUI and read by
	/// UpdateGoldCostUI.
	/// </summary>
	private float _fullTime;

	/// <summary>
	/// Request table given to ItemBag: a "time" entry and a "resources" table of per-resource
	/// upgrade deltas.
	/// </summary>
	private Hashtable _itemHT = new Hashtable();

	/// <summary>
	/// Shortage maps refilled by UpdateGoldCostUI from ItemBag; if either is non-empty, the train
	/// button goes through the shortage popup.
	/// </summary>
	private Dictionary<string, long> _lackitem = new Dictionary<string, long>(1);

	private Dictionary<string, long> _lackRes = new Dictionary<string, long>(4);

	/// <summary>
	/// Set by the instant button; UpdateTroopsCount consumes and clears it on the next cost
	/// refresh.
	/// </summary>
	private bool _instantTrain;

	private long _buildingID;

    private BuildingInfo _buildingInfo;

	private ProgressBarTweenProxy proxy = new ProgressBarTweenProxy();

	/// <summary>
	/// Colour of the instant-cost label when the player's gold covers it; red is used otherwise.
	/// </summary>
	private Color _normalColor = new Color (229f / 255f , 183f / 255f , 8f / 255f);

	/// <summary>
	/// Handle of the running portrait loop; null means none runs, which lets UpdateUnitTexture
	/// start one.
	/// </summary>
	private Coroutine _unitSwitchCoroutine;

	/// <summary>
	/// Holds the current portrait, then the target portrait; filled on show and cleared on hide.
	/// </summary>
	private List<string> _unitTextureList = new List<string>();

	/// <summary>
	/// When true, a typed count also moves the slider; a slider change clears it, and drag end or
	/// button release sets it again.
	/// </summary>
	private bool autoFix = true;

	public override void OnOpen (UIControler.UIParameter param)
	{
		base.OnOpen (param);

		_parameter = param as TroopsLevelUpDialog.Parameter;

		_currentUnitStaticsInfo = _parameter.UnitInfo;

		_buildingInfo = _parameter.buildingInfo;

		_buildingID = _parameter.BuildingId;

		// The target is the same line's record at the current tier plus one, looked up by line
		// name and level.
		int level = _currentUnitStaticsInfo.Troop_Tier + 1;

		// The unit's line is its id less the tier ("infantry_t1" gives "infantry"): the type column
		// holds the unit kind ("basic") that Unit reads.
		string unitType = _currentUnitStaticsInfo.ID.Substring(0, _currentUnitStaticsInfo.ID.LastIndexOf("_t"));

		_targetUnitStaticsInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(unitType,level);
	}

	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		// Order matters: UpdateUnitDetails sets _currentLevelCount, which MaxSelectCount inside
		// UpdateMaxTrainNum needs before the default count is chosen, and UpdateUI then draws with
		// that count.
		AddEventListener();
		InitUnitTextureList();
		UpdateUnitDetails ();
		UpdateMaxTrainNum ();
		UpdateUI ();
	}

	private void AddEventListener()
	{
		// RemoveEventListener builds a delegate with the same target and method, so its -= still
		// matches this subscription.
		trainSlider.onDragFinished += new UIProgressBar.OnDragFinished(OnSliderDragFinish);

		// City data changes refresh owned counts and the max label, not the costs.
		DBManager.inst.DB_City.onDataChanged += RefreshTroop;
		DBManager.inst.DB_City.onDataRemoved += RefreshTroop;
	}

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
		RemoveEventListener ();
		// Clearing the texture list keeps repeated shows from adding more than two portraits.
		ClearData();

		// Dropping the handle lets the next show start a new portrait loop.
		StopTextureSwitchCoroutine();

	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);
	}

	private void ClearData()
	{
		_unitTextureList.Clear();
		_itemHT.Clear ();
		_lackitem.Clear ();
		_lackRes.Clear ();
	}

	private void RemoveEventListener()
	{
		trainSlider.onDragFinished -= new UIProgressBar.OnDragFinished(OnSliderDragFinish);

		DBManager.inst.DB_City.onDataChanged -= RefreshTroop;
		DBManager.inst.DB_City.onDataRemoved -= RefreshTroop;
	}

	/// <summary>
	/// Most troops selectable: owned current-tier troops capped by the unit's train limit, e.g. 500
	/// owned with a limit of 200 gives 200.
	/// </summary>
	private long MaxSelectCount
	{
		get{
			long limit = _currentUnitStaticsInfo.GetTrainLimit();

			return Math.Min (_currentLevelCount, limit);
		}
	}

	/// <summary>
	/// The two overloads let city data events of either signature share the same refresh.
	/// </summary>
	private void RefreshTroop(long cityID)
	{
		UpdateUnitDetails ();
		UpdateMaxCount ();
	}

	private void RefreshTroop()
	{
		UpdateUnitDetails ();
		UpdateMaxCount ();
	}
	
	protected void UpdateUI()
	{
		UpdateUnitDetails ();
		UpdateUnitTexture ();
		UpdateTitleTexts();
		UpdateMaxCount ();
		UpdateCostUI();
	}

	private void UpdateUnitDetails()
	{
		// The current tier is counted in cityTroops, but the target tier below is counted in
		// totalTroops.
		_currentLevelCount =  DBManager.inst.DB_City.Get(PlayerData.inst.cityId).cityTroops.GetTroopsCount(_currentUnitStaticsInfo.ID);

		_labelCurrentLevelCount.text = Utils.XLAT("id_stronghold_requirements") + Utils.FormatThousands(_currentLevelCount.ToString ());

		_currentUnit.UpdateUI(_currentUnitStaticsInfo , _parameter.BuildingId, null, null);

		// When no higher-tier record was found, only the target side is skipped.
		if (_targetUnitStaticsInfo != null)
		{
			_nextLevelCount =  DBManager.inst.DB_City.Get(PlayerData.inst.cityId).totalTroops.GetTroopsCount(_targetUnitStaticsInfo.ID);

			_labelNextLevelCount.text = Utils.XLAT("barracks_own") + ":  " + Utils.FormatThousands(_nextLevelCount.ToString ());

			_targetUnit.UpdateUI (_targetUnitStaticsInfo , _parameter.BuildingId, null, null);
		}
	}

	void InitUnitTextureList()
	{
		_unitTextureList.Add (_currentUnitStaticsInfo.Troop_IMAGE);
		_unitTextureList.Add (_targetUnitStaticsInfo.Troop_IMAGE);
	}

	protected void OnSelectChanged()
	{
		UpdateCostUI();
	}

	/// <summary>
	/// Starts the alternating portrait loop once; later UpdateUI calls leave a running loop alone.
	/// </summary>
	private void UpdateUnitTexture()
	{
		if (_unitSwitchCoroutine == null)
		{
			_unitSwitchCoroutine = StartCoroutine (TextureSwitchCoroutine ());
		}
		
	}

	/// <summary>
	/// Loops until stopped: show one portrait, fade it in over 0.5 s, hold it 2 s, fade it out over
	/// 0.5 s, hide it, then switch between index 0 and 1, so showing both takes 6 s. It needs both
	/// entries from InitUnitTextureList.
	/// </summary>
	IEnumerator TextureSwitchCoroutine()
	{
		int unitIndex = 0;

		while (true) 
		{
			Utils.SetPortrait (_unitTexture, _unitTextureList[unitIndex]);

			_unitTexture.gameObject.SetActive(true);

			TweenAlpha.Begin (_unitTexture.gameObject,_fadeInTime,1,0);

			yield return new WaitForSeconds(_fadeInTime + UNIT_IMAGE_SHOWN_TIME);

			TweenAlpha.Begin (_unitTexture.gameObject,_fadeOutTime,0,0);

			yield return new WaitForSeconds(_fadeOutTime);

			_unitTexture.gameObject.SetActive(false);

			if(unitIndex == 0)
			{
				unitIndex = 1;
			}
			else
			{
				unitIndex = 0;
			}
		}
	}

	private void StopTextureSwitchCoroutine()
	{
		if (_unitSwitchCoroutine != null)
		{
			Utils.StopCoroutine(_unitSwitchCoroutine);

			_unitSwitchCoroutine = null;
		}
		
	}

	/// <summary>
	/// Picks the default count: for each resource whose per-troop delta between target and current
	/// cost is positive, the stock divided by that delta, floored, caps the limit. E.g. 1000 food
	/// with a food delta of 30 gives 33, and if silver allows only 12, the limit is 12.
	/// </summary>
	private void UpdateMaxTrainNum()
	{
		var cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);

		MAX_TRAIN_NUM = Int32.MaxValue;

		long resourceNum_Wood = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.WOOD);

		long resourceNum_Silver = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER);

		long resourceNum_Food = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD);

		long resourceNum_Ore = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.ORE);

		float costFood = 	UpgradeCostFood(_targetUnitStaticsInfo,1) - UpgradeCostFood(_currentUnitStaticsInfo,1);

		float costSilver = 	UpgradeCostSilver(_targetUnitStaticsInfo,1) - UpgradeCostSilver(_currentUnitStaticsInfo,1);

		float costWood = 	UpgradeCostWood(_targetUnitStaticsInfo,1) - UpgradeCostWood(_currentUnitStaticsInfo,1);

		float costOre = 	UpgradeCostOre(_targetUnitStaticsInfo,1) - UpgradeCostOre(_currentUnitStaticsInfo,1);

		float targetUnitFoodLimit = costFood > 0 ? resourceNum_Food/costFood : 0;

		float targetUnitSilverLimit = costSilver > 0 ? resourceNum_Silver/costSilver : 0;

		float targetUnitWoodLimit = costWood > 0 ? resourceNum_Wood/costWood : 0;

		float targetUnitOreLimit = costOre > 0 ? resourceNum_Ore/costOre : 0;

		if (costFood > 0 && targetUnitFoodLimit < MAX_TRAIN_NUM)
		{
			MAX_TRAIN_NUM = Mathf.FloorToInt(targetUnitFoodLimit);
		}

		if (costSilver > 0 && targetUnitSilverLimit < MAX_TRAIN_NUM)
		{
			MAX_TRAIN_NUM = Mathf.FloorToInt(targetUnitSilverLimit);
		}

		if (costWood > 0 && targetUnitWoodLimit < MAX_TRAIN_NUM)
		{
			MAX_TRAIN_NUM = Mathf.FloorToInt(targetUnitWoodLimit);
		}

		if ( costOre > 0 && targetUnitOreLimit < MAX_TRAIN_NUM)
		{
			MAX_TRAIN_NUM = Mathf.FloorToInt(targetUnitOreLimit);
		}

		if (MAX_TRAIN_NUM < 1)
		{
			MAX_TRAIN_NUM = 0;
		}

		// Whatever the resources allow, the limit ends at least 1, and the count takes the smaller
		// of it and MaxSelectCount, so the count is 0 when MaxSelectCount is 0.
		MAX_TRAIN_NUM = Mathf.Max(MAX_TRAIN_NUM , 1);

		if (MAX_TRAIN_NUM > MaxSelectCount)
		{
			_troopCount = MaxSelectCount;
		}
		else
		{
			_troopCount = MAX_TRAIN_NUM;
		}
	}

	protected void UpdateTitleTexts()
	{
		_titleLabel.text = Utils.XLAT (_buildingInfo.Building_LOC_ID);

		_subTitleLabel.text = Utils.XLAT ("barracks_upgrade_troop_level");

		_unitDescription.text = Utils.XLAT ("barracks_upgrade_troop_description");
	}

	/// <summary>
	/// The count is settled first, the time step then stores _fullTime, and the gold step reads it.
	/// </summary>
	protected void UpdateCostUI()
	{
		UpdateTroopsCount();

		UpdataSliderTexts();

		UpdateResourceCostUI();

		UpdateTimeCostUI();

		UpdateGoldCostUI();
		
		UpdateButtonLabels();

		UpdateButtonState();
	}

	/// <summary>
	/// Shows, per resource, the cost of _troopCount target units minus that of current units,
	/// raised to 0 when negative; e.g. wood 50 for the target and 20 for the current shows 30.
	/// </summary>
	protected void UpdateResourceCostUI()
	{
		float woodCost_current = UpgradeCostWood(_currentUnitStaticsInfo, _troopCount);

		float silverCost_current = UpgradeCostSilver(_currentUnitStaticsInfo, _troopCount);

		float foodCost_current = UpgradeCostFood(_currentUnitStaticsInfo, _troopCount);

		float oreCost_current = UpgradeCostOre(_currentUnitStaticsInfo, _troopCount);

		float woodCost_target = UpgradeCostWood(_targetUnitStaticsInfo, _troopCount);

		float silverCost_target = UpgradeCostSilver(_targetUnitStaticsInfo, _troopCount);

		float foodCost_target = UpgradeCostFood(_targetUnitStaticsInfo, _troopCount);

		float oreCost_target = UpgradeCostOre(_targetUnitStaticsInfo, _troopCount);

		float silverCost = silverCost_target - silverCost_current;

		float woodCost = woodCost_target - woodCost_current;

		float foodCost = foodCost_target - foodCost_current;

		float oreCost = oreCost_target - oreCost_current;

		if (silverCost < 0)
		{
			silverCost = 0;
		}

		if (woodCost < 0)
		{
			woodCost = 0;
		}

		if (foodCost < 0)
		{
			foodCost = 0;
		}

		if (oreCost < 0)
		{
			oreCost = 0;
		}

		_resourceCostComponent.UpdateCostResources(woodCost , silverCost , foodCost , oreCost, true);
	}

	float UpgradeCostWood(Unit_StatisticsInfo Unit, long count)
	{
		return Unit.BenefitCostWood(count);
	}

	float UpgradeCostSilver(Unit_StatisticsInfo Unit, long count)
	{
		return Unit.BenefitCostSilver(count);
	}

	float UpgradeCostFood(Unit_StatisticsInfo Unit, long count)
	{
		return Unit.BenefitCostFood(count);
	}

	float UpgradeCostOre(Unit_StatisticsInfo Unit, long count)
	{
		return Unit.BenefitCostOre(count);
	}

	/// <summary>
	/// The per-troop training time difference times the count, floored at 0, then adjusted by the
	/// benefit key; e.g. 25 s against 10 s for 40 troops gives 600 s before benefits.
	/// </summary>
	protected void UpdateTimeCostUI()
	{
		int time_current = _currentUnitStaticsInfo.Training_Time;

		int time_target = _targetUnitStaticsInfo.Training_Time;

		int time = time_target - time_current;

		float costTime = _troopCount * time;

		if (costTime < 0)
		{
			costTime = 0;
		}

		costTime = ConfigManager.inst.DB_BenefitCalc.GetFinalData (costTime , _currentUnitStaticsInfo.TRAIN_TIME_CAL_KEY);

		_fullTime = costTime;

		_labelTimeCost.text = Utils.ConvertSecsToString((int)costTime);
	}

	/// <summary>
	/// Asks ItemBag for shortages and gold prices using the stored time and the raw resource
	/// deltas, which are not floored at 0 here.
	/// </summary>
	protected void UpdateGoldCostUI()
	{
		_itemHT.Clear();

		_itemHT.Add("time", (int)_fullTime);

		Hashtable itemHT = new Hashtable();

		long performFood_Current = (long)_currentUnitStaticsInfo.BenefitCostFood(_troopCount);

		long performWood_Current = (long)_currentUnitStaticsInfo.BenefitCostWood(_troopCount);

		long performSilver_Current = (long)_currentUnitStaticsInfo.BenefitCostSilver(_troopCount);

		long performOre_Current = (long)_currentUnitStaticsInfo.BenefitCostOre(_troopCount);

		long performFood_Target = (long)_targetUnitStaticsInfo.BenefitCostFood(_troopCount);

		long performWood_Target = (long)_targetUnitStaticsInfo.BenefitCostWood(_troopCount);

		long performSilver_Target = (long)_targetUnitStaticsInfo.BenefitCostSilver(_troopCount);

		long performOre_Target = (long)_targetUnitStaticsInfo.BenefitCostOre(_troopCount);

		itemHT.Add(ItemBag.ItemType.food , performFood_Target - performFood_Current);
		
		itemHT.Add(ItemBag.ItemType.wood , performWood_Target - performWood_Current);
		
		itemHT.Add(ItemBag.ItemType.silver , performSilver_Target - performSilver_Current);
		
		itemHT.Add(ItemBag.ItemType.ore , performOre_Target - performOre_Current);

		_itemHT.Add("resources", itemHT);

		_lackRes = ItemBag.CalculateLackResources(_itemHT);

		_lackitem = ItemBag.CalculateLackItems(_itemHT);

		// Priced with the time entry for the instant path; removing that entry next leaves a price
		// for the resources alone.
		_instTrainCost = ItemBag.CalculateCost(_itemHT);

		_itemHT.Remove("time");
		
		_resourceGold = ItemBag.CalculateCost(_itemHT);

		_labelInstantCost.text = Utils.FormatThousands(_instTrainCost.ToString());

		if (GameEngine.Instance.PlayerData.hostPlayer.Currency >= _instTrainCost)
		{
			_labelInstantCost.color = _normalColor;
		}
		else
		{
			_labelInstantCost.color = Color.red;
		}
	}

	private void UpdateButtonLabels()
	{
		_trianLabel.text = Utils.XLAT("id_uppercase_level_up");
		
		_instanceTrianLabel.text = Utils.XLAT("id_uppercase_instant_train");
	}
	
	protected void UpdateButtonState()
	{
		if (_troopCount == 0)
		{
			_buttonInstant.isEnabled = false;

			_buttonTrain.isEnabled = false;
		}
		else
		{
			_buttonInstant.isEnabled = true;
			
			_buttonTrain.isEnabled = true;
		}
	}
	
	/// <summary>
	/// Acts only on the first cost refresh after the instant button, for instance the UpdateUI
	/// after a successful request: it clamps the count to the troops now owned, or otherwise
	/// realigns the slider to the kept count.
	/// </summary>
	private void UpdateTroopsCount()
	{
		if (_instantTrain)
		{
			if (_troopCount > _currentLevelCount)
			{
				_troopCount = _currentLevelCount;

				autoFix = true;
			}
			else
			{
				if(MaxSelectCount == 0)
				{
					trainSlider.value = 0;
				}
				else
				{
					// The slider position is the count's share of the maximum, e.g. 30 of 120
					// gives 0.25.
					trainSlider.value = _troopCount / (float)MaxSelectCount;
				}

				autoFix = false;
			}
			
			_instantTrain = false;
		}
	}
	
	protected void UpdataSliderTexts()
	{
		_inputLabel.text = _troopCount.ToString();
		
		_inputSelectCount.value = _troopCount.ToString();

		// With no current-tier troops, the slider's colliders are turned off so it can't be
		// dragged.
		if (_currentLevelCount == 0)
		{
			DisableSlider();
		}
		else
		{
			EnableSlider();
		}
	}

	protected void UpdateMaxCount()
	{
		_labelTop.text = string.Format("/{0}", MaxSelectCount.ToString());
	}

	public void OnButtonInstantClicked()
	{
		// The flag is set before the gold check, so even a refused click makes the next refresh
		// take the instant path in UpdateTroopsCount.
		_instantTrain = true;

		if (PlayerData.inst.hostPlayer.Currency < _instTrainCost)
		{
			OperationTrace.TraceClickGetMoreButton(name);

			Utils.ShowNotEnoughGoldTip();
			
			return;
		}

		AudioManager.Instance.PlaySound("sfx_troop_training_start", false);

		// Stays disabled until the refresh after the response; UpdateButtonState re-enables it
		// when a count remains.
		_buttonInstant.isEnabled = false;

		MessageHub.inst.GetPortByAction("City:upgradeTroop").
			SendRequest(Utils.Hash("building_id", _buildingID, "class", _currentUnitStaticsInfo.ID, "count", _troopCount, "instant", _instantTrain, "gold",_instTrainCost), delegate(bool bSuccess, object data)
			{
				if(bSuccess)
				{
					// After success, the building is collected and the dialog redraws with the new
					// troop counts.
					BarracksManager.Instance.CollectBuilding(_buildingID,
					                                         () => 
					                                         {
						UpdateUI();
					});
				}
			}, true);
	}

	/// <summary>
	/// Missing resources open the shortage popup, which can call SendTrainRequest with the gold it
	/// charges; otherwise the request goes out with 0 gold.
	/// </summary>
	public void OnButtonTrainClicked()
	{
		_instantTrain = false;

		AudioManager.Instance.PlaySound("sfx_troop_training_start", false);

		if (_lackRes.Count > 0 || _lackitem.Count > 0 )
		{
			UIManager.inst.OpenPopup("BuildingResPopUp", new BuildingResPopUp.Parameter()
			                         { lackItem = _lackitem,
				lackRes = _lackRes,
				requireRes = _itemHT,
				action = ScriptLocalization.Get("id_uppercase_level_up", true),
				gold = _resourceGold,
				buyResourCallBack = SendTrainRequest,
				title = ScriptLocalization.Get("train_notenoughresource_title", true),
				content = ScriptLocalization.Get("upgrade_notenoughresource_description", true)
			});		
		}
		else
		{
			SendTrainRequest();
		}
	}

	/// <summary>
	/// Checks gold against the popup's charge; on success the dialog is closed rather than
	/// refreshed.
	/// </summary>
	private void SendTrainRequest(long gold = 0)
	{
		if (PlayerData.inst.hostPlayer.Currency < gold)
		{
			OperationTrace.TraceClickGetMoreButton(name);
			
			Utils.ShowNotEnoughGoldTip();
			
			return;
		}

		MessageHub.inst.GetPortByAction("City:upgradeTroop").
			SendRequest(Utils.Hash("building_id", _buildingID, "class", _currentUnitStaticsInfo.ID, "count", _troopCount, "instant", _instantTrain, "gold",gold), delegate(bool bSuccess, object data)
			{
				if(bSuccess)
				{
					UIManager.inst.CloseDlg(null);
				}
			}, true);
	}

	public void OnButtonCurrentUnitDetailClicked()
	{
		if (_currentUnitStaticsInfo != null)
		{
			BarracksMoreInfoPopup.Parameter param = new BarracksMoreInfoPopup.Parameter ();

			param.TSC = _currentUnitStaticsInfo;

			param.buildingID = _parameter.BuildingId;

			param.onClose = OnBarracksMoreInfoPopuoClose;

			UIManager.inst.OpenPopup("BarracksMoreInfoPopup",param);
		}
	}

	public void OnButtonTargetUnitDetailClicked()
	{
		if (_targetUnitStaticsInfo != null)
		{
			BarracksMoreInfoPopup.Parameter param = new BarracksMoreInfoPopup.Parameter ();

			param.TSC = _targetUnitStaticsInfo;

			param.buildingID = _parameter.BuildingId;

			param.onClose = OnBarracksMoreInfoPopuoClose;

			UIManager.inst.OpenPopup("BarracksMoreInfoPopup",param);
		}
	}

	/// <summary>
	/// Redraws after a unit detail popup closes.
	/// </summary>
	protected void OnBarracksMoreInfoPopuoClose()
	{
		UpdateUI (); 
	}
	
	/// <summary>
	/// Parses the typed count: non-numeric text gives 0 and a number beyond int range gives the
	/// maximum. The result is clamped to 0..MaxSelectCount and written back, so "900" with a
	/// maximum of 200 shows 200.
	/// </summary>
	public void OnTroopCountInputChange()
	{
		long inputTroopCount = 0;
		
		try
		{
			inputTroopCount = Convert.ToInt32(_inputSelectCount.value);
		}
		catch(FormatException) 
		{ 
			inputTroopCount = 0;
		}
		catch(OverflowException)
		{
			inputTroopCount = MaxSelectCount;
		}
		finally
		{
			_troopCount = (long)Mathf.Clamp(inputTroopCount, 0, MaxSelectCount);
			
			_inputSelectCount.value = _troopCount.ToString();

			if(autoFix)
			{
				if(MaxSelectCount == 0)
				{
					trainSlider.value = 0;
				}
				else
				{
					trainSlider.value = _troopCount / (float)MaxSelectCount;
				}
			}

			UpdateCostUI();
		}
	}

	private void OnSliderDragFinish()
	{
		autoFix = true;
	}

	/// <summary>
	/// Maps the slider to a count by rounding maximum times position, e.g. 0.5 of 120 gives 60, and
	/// refreshes costs only when that count changes. Clearing autoFix keeps the input echo from
	/// moving the slider back.
	/// </summary>
	public void OnSliderValueChanged()
	{
		if (Mathf.RoundToInt(MaxSelectCount * trainSlider.value) != _troopCount)
		{
			int trainCount = Mathf.RoundToInt(MaxSelectCount * trainSlider.value);
			
			_troopCount = (long)Mathf.Clamp(trainCount, 0, MaxSelectCount);
			
			if(autoFix)
			{
				autoFix = !autoFix;
			}

			UpdateCostUI();
		}
	}

	/// <summary>
	/// While the button is held, the proxy moves the slider down within MaxSelectCount; autoFix
	/// stays off until release.
	/// </summary>
	public void OnSliderSubtractBtnDown()
	{
		autoFix = false;

		proxy.MaxSize = MaxSelectCount;
		
		proxy.Slider = trainSlider;
		
		proxy.Play(-1, -1);
	}
	
	public void OnSliderSubtractBtnUp()
	{
		autoFix = true;

		proxy.Stop();
	}
	
	public void OnSliderPlusBtnDown()
	{
		// Ignored when no troops are owned, matching the disabled slider.
		if (_currentLevelCount == 0)
		{
			return;
		}

		autoFix = false;

		proxy.MaxSize = MaxSelectCount;
		
		proxy.Slider = trainSlider;
		
		proxy.Play(1, -1);
	}
	
	public void OnSliderPlusBtnUp()
	{
		if (_currentLevelCount == 0)
		{
			return;
		}

		autoFix = true;

		proxy.Stop();
	}

	private void DisableSlider()
	{
		Collider[] cols = trainSlider.GetComponentsInChildren<Collider>();
		
		foreach (Collider col in cols)
		{
			col.enabled = false;
		}
		trainSlider.GetComponent<UIButton>().enabled = false;
	}

	private void EnableSlider()
	{
		Collider[] cols = trainSlider.GetComponentsInChildren<Collider>();
		
		foreach (Collider col in cols)
		{
			col.enabled = true;
		}
		UIButton button = trainSlider.GetComponent<UIButton>();
		if (button != null)
			button.enabled = true;
	}

	/// <summary>
	/// Passed to OnOpen: the barracks building id and record, and the current-tier unit to upgrade.
	/// </summary>
	public class Parameter : DialogParameter
	{
		public long BuildingId;

        public BuildingInfo buildingInfo;

		public Unit_StatisticsInfo UnitInfo;
	}

}
