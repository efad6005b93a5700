using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnniversarySendMarchDlg : UI.Dialog
{
	public class TroopData
	{
		public string troopId;

		public long troopCount;
	}

	public class Parameter : DialogParameter
	{
		public bool isChangellen;

		public int slotIndex = -1;

		public long index = -1L;
	}

	public UILabel label;

	public UILabel troopsCount;

	public UILabel troopLoads;

	public UILabel troopPower;

	public UIButton button;

	public UIButton sendBt;

	public UIButton button1;

	public UIButton sendBt1;

	public UIButton emptyBt;

	public TroopSlider troopItem;

	public UIScrollView view;

	public DragonSlider dragonSlider;

	public UILabel noTroosText;

	public UIGrid listParent;

	private long maxTroopCount;

	public GameObject normal;

	public GameObject hasSlot;

	public UILabel marchTime;

	public UILabel marchTime2;

	public Dictionary<string, TroopData> troops = new Dictionary<string, TroopData>();

	public List<TroopSlider> list = new List<TroopSlider>();

	private bool _isChangellen;

	private int resourceSize = 1;

	private int _slotIndex = 1;

	private long _index = -1L;

	private bool isInited;

	private bool isDragonIn;

	private AnniversaryBattleRole attakcer = new AnniversaryBattleRole();

	private AnniversaryBattleRole defender = new AnniversaryBattleRole();

	private Hashtable _battle;

	private bool _isWin;

	private Hashtable attackTroops = new Hashtable();

	public GameObject[] slots;

	public UIButton[] slotBts;

	public UIButtonBar marchBar;

	public GameObject emptyMarchData;

	private int desTroopCount = -1;

	private int desLoadCount = -1;

	private int orgDesLoadCount = -1;

	public override void OnOpen(UI.UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		Parameter parameter = orgParam as Parameter;
		_isChangellen = parameter.isChangellen;
		_slotIndex = parameter.slotIndex;
		_index = parameter.index;
		HideButtons();
		string text = string.Empty;
		if (!_isChangellen)
		{
			text = "id_uppercase_march";
			NGUITools.SetActive(button.gameObject, true);
			NGUITools.SetActive(button1.gameObject, true);
		}
		else
		{
			text = "id_uppercase_march";
			NGUITools.SetActive(sendBt.gameObject, true);
			NGUITools.SetActive(sendBt1.gameObject, true);
		}
		int seconds = (_isChangellen ? 3 : 0);
		string text2 = Utils.FormatTime(seconds, false, false, true);
		marchTime2.text = text2;
		marchTime.text = text2;
		label.text = I2.Loc.ScriptLocalization.Get(text, true);
		CheckSlot();
	}

	private void HideButtons()
	{
		NGUITools.SetActive(button.gameObject, false);
		NGUITools.SetActive(sendBt.gameObject, false);
		NGUITools.SetActive(button1.gameObject, false);
		NGUITools.SetActive(sendBt1.gameObject, false);
	}

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		dragonSlider.onDragonSelectedChanged += OnDragonSelectedChanged;
		marchBar.OnSelectedHandler += OnSlockSelectedIndex;
		FreshPanel();
		RefreshData();
	}

	public void FreshPanel()
	{
		// The slider list is built once per dialog instance. Later opens reuse it and only refresh
		// the values.
		if (!isInited)
		{
			InitTroopList();
		}
		FreshDragonData();
		CalcTroopLimitCount();
		FreshLeftTroopCount();
		FreshTroopList();
		FreshTroopData();
		FreshButtons();
		// The default suggestion overwrites the slider counts. Troop data is refreshed again after
		// it so the labels match the final lineup.
		OnDefaultSuggestSelect();
		FreshTroopData();
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		Anniversary2YearKingsPayload.Instance.OnSaveTroopsFinish -= OnSaveCallback2Year;
		dragonSlider.onDragonSelectedChanged -= OnDragonSelectedChanged;
		marchBar.OnSelectedHandler -= OnSlockSelectedIndex;
		troops.Clear();
	}

	public void InitTroopList()
	{
		// Before rebuilding, each slider's count is copied back into the troops dictionary. The
		// new sliders can then restore it in FreshTroopList.
		if (list.Count > 0)
		{
			for (int i = 0; i < list.Count; i++)
			{
				string iD = list[i].troopInfo.ID;
				if (troops.ContainsKey(iD))
				{
					troops[iD].troopCount = list[i].troopCount;
				}
				list[i].onValueChange -= OnTroopCountChanged;
				UnityEngine.Object.Destroy(list[i].gameObject);
			}
			list.Clear();
		}
		DB.CityTroopsInfo totalTroops = PlayerData.inst.playerCityData.totalTroops;
		if (totalTroops.troops == null)
		{
			return;
		}
		List<Unit_StatisticsInfo> units = new List<Unit_StatisticsInfo>();
		using (Dictionary<string, long>.KeyCollection.Enumerator enumerator = totalTroops.troops.Keys.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string current = enumerator.Current;
				Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(current);
				if (data != null && data.Type != "trap")
				{
					units.Add(data);
				}
			}
		}
		// Sorted by highest tier first, then by ascending Priority. FreshTroopList applies the
		// same filter and order, so slider i lines up with sorted unit i.
		units.Sort(delegate(Unit_StatisticsInfo a, Unit_StatisticsInfo b)
		{
			return (a.Troop_Tier != b.Troop_Tier) ? b.Troop_Tier.CompareTo(a.Troop_Tier) : a.Priority.CompareTo(b.Priority);
		});
		for (int j = 0; j < units.Count; j++)
		{
			GameObject gameObject = NGUITools.AddChild(this.listParent.gameObject, this.troopItem.gameObject);
			gameObject.name = "troop_" + (100 + j);
			gameObject.transform.localPosition = new Vector3(0f, -250 * (j + 1), 0f);
			if (!troops.ContainsKey(units[j].ID))
			{
				troops.Add(units[j].ID, new TroopData
				{
					troopId = units[j].ID
				});
			}
			TroopSlider component = gameObject.GetComponent<TroopSlider>();
			component.onValueChange += OnTroopCountChanged;
			this.list.Add(component);
			// Sliders start hidden. FreshTroopList shows only the ones whose city count is above
			// zero.
			gameObject.SetActive(false);
		}
		noTroosText.gameObject.SetActive(list.Count == 0);
		CalcTroopLimitCount();
		FreshTroopList();
	}

	private void RefreshData()
	{
		Anniversary2YearKingsPayload.Anniversary2YearData currentActivity = Anniversary2YearKingsPayload.Instance.CurrentActivity;
		// A challenge does not preload the saved defence lineup; only the defence path restores
		// troops and the dragon.
		if (currentActivity == null || _isChangellen)
		{
			return;
		}
		isDragonIn = currentActivity.subData.IsWithDragon;
		Dictionary<string, int> troops = currentActivity.subData.GetTroops();
		// Types missing from a saved lineup are cleared; with no saved lineup the default
		// suggestion stays.
		for (int i = 0; i < list.Count; i++)
		{
			if (troops.ContainsKey(list[i].troopInfo.ID))
			{
				list[i].troopCount = troops[list[i].troopInfo.ID];
			}
			else if (troops.Count > 0)
			{
				list[i].troopCount = 0L;
			}
		}
		dragonSlider.isSelected = isDragonIn;
		// The saved dragon choice is kept only when the dragon is not on a march and the game is
		// not in DragonKnight mode; otherwise it is cleared.
		if (PlayerData.inst.dragonData != null && PlayerData.inst.dragonData.MarchId == 0L && GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.DragonKnight)
		{
			dragonSlider.isSelected = (this.isDragonIn = dragonSlider.isSelected);
		}
		else
		{
			dragonSlider.isSelected = (isDragonIn = false);
		}
		CalcTroopLimitCount();
		FreshLeftTroopCount();
		FreshTroopData();
	}

	public void OnTroopCountChanged(string troopId, long count)
	{
		long num = 0L;
		for (int i = 0; i < list.Count; i++)
		{
			num += list[i].troopCount;
		}
		// Capacity is enforced here by trimming only the slider that just changed. Example:
		// capacity 10,000, total 10,400, so the slider for troopId loses 400.
		if (num > maxTroopCount)
		{
			long num2 = num - maxTroopCount;
			// Searches from the end of the list. Each troop ID gets one slider, so only the one
			// for troopId is trimmed.
			for (int num3 = list.Count - 1; num3 >= 0; num3--)
			{
				if (list[num3].troopInfo.ID == troopId)
				{
					list[num3].troopCount -= num2;
					break;
				}
			}
			num = maxTroopCount;
		}
		FreshLeftTroopCount();
		FreshTroopData();
		FreshButtons();
	}

	public void OnDragonSelectedChanged(bool isSelected)
	{
		isDragonIn = isSelected;
		CalcTroopLimitCount();
		long num = 0L;
		for (int i = 0; i < list.Count; i++)
		{
			num += list[i].troopCount;
		}
		// When the dragon is dropped, the capacity can shrink below the current pick. The
		// quick-queue toggle then runs and clears the whole selection, because the total is
		// nonzero.
		if (num > maxTroopCount)
		{
			OnQuickQueueClick();
		}
		FreshDragonData();
		FreshTroopData();
		FreshLeftTroopCount();
	}

	public void OnCityDataChanged(long cityId)
	{
		if (cityId == PlayerData.inst.cityId && !TutorialManager.Instance.IsRunning)
		{
			InitTroopList();
			FreshTroopData();
			FreshButtons();
		}
	}

	public void OnDragonDataChanged(long dragonId)
	{
		if (dragonId == PlayerData.inst.uid)
		{
			OnDragonSelectedChanged(isDragonIn);
			FreshDragonData();
		}
	}

	private ConfigBenefitCalc.CalcOption GetCalcOption()
	{
		if (isDragonIn)
		{
			return ConfigBenefitCalc.CalcOption.assembleDragonEquip;
		}
		return ConfigBenefitCalc.CalcOption.assemble;
	}

	private void CalcTroopLimitCount()
	{
		DB.BenefitInfo benefitInfo = DB.DBManager.inst.DB_Local_Benefit.Get("prop_march_capacity_base_value");
		// The artifact part of the base capacity is taken out before the benefit calculation is
		// applied for the assemble option.
		maxTroopCount = (long)(benefitInfo.total - benefitInfo.artifact.value);
		maxTroopCount = (long)ConfigManager.inst.DB_BenefitCalc.GetFinalData(maxTroopCount, "calc_march_capacity", GetCalcOption());
	}

	public void FreshTroopData()
	{
		long internalID = ConfigManager.inst.DB_Properties["prop_army_load_percent"].InternalID;
		DB.BenefitInfo benefitInfo = DB.DBManager.inst.DB_Local_Benefit.Get(internalID);
		// The load multiplier starts at 1 and adds benefit percentages. Example: a 0.25 benefit
		// and a 0.10 dragon benefit give 1.35.
		float num = 1f;
		if (benefitInfo != null)
		{
			num += benefitInfo.total;
		}
		if (isDragonIn)
		{
			DB.DragonData dragonData = DB.DBManager.inst.DB_Dragon.Get(PlayerData.inst.uid);
			if (dragonData != null)
			{
				num += dragonData.benefits.GetBenefit(internalID);
			}
		}
		long num2 = 0L;
		int num3 = 0;
		long num4 = 0L;
		for (int i = 0; i < list.Count; i++)
		{
			ConfigBenefitCalc.UnitFinalStruct unitFinalData = ConfigManager.inst.DB_BenefitCalc.GetUnitFinalData(list[i].troopInfo.ID, ConfigBenefitCalc.UnitCalcType.gatherCapacity, ConfigBenefitCalc.CalcOption.none);
			num2 += list[i].troopCount;
			// Summed as an int, so very large loads can overflow.
			num3 += Mathf.RoundToInt(list[i].troopInfo.GatherCapacity * (float)list[i].troopCount * num);
			num4 += list[i].troopInfo.Power * list[i].troopCount;
		}
		troopsCount.text = $"{Utils.FormatThousands(num2.ToString())} / {Utils.FormatThousands(maxTroopCount.ToString())}";
		// resourceSize is 1, so the displayed load equals the summed load.
		troopLoads.text = Utils.FormatThousands((num3 / resourceSize).ToString());
		troopPower.text = Utils.FormatThousands(num4.ToString());
		FreshButtons();
	}

	public void FreshDragonData()
	{
		dragonSlider.Refresh("attack", true);
	}

	public void FreshTroopList()
	{
		DB.CityTroopsInfo totalTroops = PlayerData.inst.playerCityData.totalTroops;
		if (totalTroops.troops == null)
		{
			return;
		}
		List<Unit_StatisticsInfo> list = new List<Unit_StatisticsInfo>();
		foreach (string key in totalTroops.troops.Keys)
		{
			Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(key);
			if (data != null && data.Type != "trap")
			{
				list.Add(data);
			}
		}
		list.Sort(delegate(Unit_StatisticsInfo a, Unit_StatisticsInfo b)
		{
			return (a.Troop_Tier != b.Troop_Tier) ? b.Troop_Tier.CompareTo(a.Troop_Tier) : a.Priority.CompareTo(b.Priority);
		});
		// Indexes this.list by the same position. It relies on InitTroopList having built one
		// slider per filtered unit in the same sorted order.
		for (int i = 0; i < list.Count; i++)
		{
			if (totalTroops.troops[list[i].ID] > 0)
			{
				this.list[i].gameObject.SetActive(true);
			}
			this.list[i].troopInfo = list[i];
			this.list[i].troopMaxCount = totalTroops.troops[list[i].ID];
			// Restores the count saved by InitTroopList. It throws if a unit ID is missing from
			// troops, for example after OnHide has cleared it.
			this.list[i].troopCount = troops[list[i].ID].troopCount;
		}
	}

	private void FreshLeftTroopCount()
	{
		long num = 0L;
		// Total troops currently picked across all sliders; a slider's target is its own count
		// plus the capacity still free.
		for (int i = 0; i < list.Count; i++)
		{
			num += list[i].troopCount;
		}
		// Free capacity left in the march. Example: capacity 10,000 with 7,000 picked gives 3,000,
		// so a slider holding 2,000 can reach 5,000.
		long num2 = maxTroopCount - num;
		for (int j = 0; j < list.Count; j++)
		{
			list[j].targetCount = list[j].troopCount + num2;
		}
	}

	public void FreshButtons()
	{
		// Every action button is enabled as soon as any slider has at least one troop, and
		// disabled only when all are zero.
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].troopCount > 0)
			{
				sendBt.isEnabled = true;
				sendBt1.isEnabled = true;
				button.isEnabled = true;
				button1.isEnabled = true;
				return;
			}
		}
		sendBt.isEnabled = false;
		sendBt1.isEnabled = false;
		button.isEnabled = false;
		button1.isEnabled = false;
	}

	public void Save()
	{
		Hashtable hashtable = new Hashtable();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].troopCount > 0)
			{
				hashtable.Add(list[i].troopInfo.ID, list[i].troopCount);
			}
		}
		Hashtable hashtable2 = new Hashtable();
		hashtable2.Add("uid", PlayerData.inst.uid);
		hashtable2.Add("dragon", isDragonIn ? 1 : 0);
		hashtable2.Add("troops", hashtable);
		// A non-negative _index selects the two-year payload path. It subscribes for a single
		// callback, and the handler unsubscribes itself.
		if (_index > -1)
		{
			Anniversary2YearKingsPayload.Instance.OnSaveTroopsFinish += OnSaveCallback2Year;
			Anniversary2YearKingsPayload.Instance.SaveChallengeTroops(hashtable, isDragonIn ? 1 : 0, _index);
		}
		else
		{
			RequestManager.inst.SendRequest("anniversary:saveKingsConflictTroops", hashtable2, OnSaveCallBack, true);
		}
	}

	private void OnSaveCallback2Year(bool success)
	{
		Anniversary2YearKingsPayload.Instance.OnSaveTroopsFinish -= OnSaveCallback2Year;
		if (success)
		{
			string text = I2.Loc.ScriptLocalization.Get("event_1_year_tournament_benefits_description", true);
			string text2 = I2.Loc.ScriptLocalization.Get("id_uppercase_notice", true);
			string text3 = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel", true);
			string text4 = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm", true);
			UI.UIManager.inst.ShowConfirmationBox(text2, text, text4, text4, ChooseConfirmationBox.ButtonState.OK_CENTER, null, null, null);
			UI.UIManager.inst.BackToPreDlg(null, null);
		}
	}

	private void OnSaveCallBack(bool success, object result)
	{
		if (success)
		{
			string text = I2.Loc.ScriptLocalization.Get("event_1_year_tournament_benefits_description", true);
			string text2 = I2.Loc.ScriptLocalization.Get("id_uppercase_notice", true);
			string text3 = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel", true);
			string text4 = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm", true);
			UI.UIManager.inst.ShowConfirmationBox(text2, text, text4, text4, ChooseConfirmationBox.ButtonState.OK_CENTER, null, null, null);
			AnniversaryManager.Instance.SetUp(result);
			UI.UIManager.inst.BackToPreDlg(null, null);
		}
	}

	public void SendMarch()
	{
		Hashtable hashtable = new Hashtable();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].troopCount > 0)
			{
				hashtable.Add(list[i].troopInfo.ID, list[i].troopCount);
			}
		}
		AnniversaryManager.AnniversarySlotData anniversarySlotData = null;
		// The slot data source is chosen by _index in the same way as the request path below.
		anniversarySlotData = ((_index <= -1) ? AnniversaryManager.Instance.GetSlotData(_slotIndex) : Anniversary2YearKingsPayload.Instance.GetSlotData(_slotIndex, _index));
		Hashtable hashtable2 = new Hashtable();
		hashtable2.Add("uid", PlayerData.inst.uid);
		hashtable2.Add("slot", _slotIndex);
		if (anniversarySlotData != null)
		{
			// updated_at is sent only when slot data exists, so the server can compare it with the
			// slot's current state.
			hashtable2.Add("updated_at", anniversarySlotData.UpdateTime);
		}
		if (anniversarySlotData != null)
		{
			hashtable2.Add("kuid", anniversarySlotData.Uid);
		}
		else
		{
			// With no known king, kuid is formed as 6000000000 plus the slot index. Example: slot
			// 2 gives 6000000002.
			long num = 6000000000L;
			num += _slotIndex;
			hashtable2.Add("kuid", num);
		}
		hashtable2.Add("dragon", isDragonIn ? 1 : 0);
		hashtable2.Add("troops", hashtable);
		if (_index > -1)
		{
			hashtable2.Add("id", _index);
			Anniversary2YearKingsPayload.Instance.Challenge(hashtable2, PlayerData.inst.uid, _slotIndex, _index, OnChallengeCallBack);
		}
		else
		{
			RequestManager.inst.SendRequest("anniversary:challengeKing", hashtable2, OnChallengeCallBack, true);
		}
	}

	private void OnChallengeCallBack(bool success, object result)
	{
		// The activity state is updated from the result before success is checked, so it happens
		// even on failure.
		if (_index == -1)
		{
			AnniversaryManager.Instance.SetUp(result);
		}
		else
		{
			Anniversary2YearKingsPayload.Instance.UpdateKings(result);
		}
		if (success)
		{
			if (!(result is Hashtable) || !((Hashtable)result).ContainsKey("battle") || ((Hashtable)result)["battle"] == null)
			{
				return;
			}
			Hashtable hashtable = ((Hashtable)result)["battle"] as Hashtable;
			if (hashtable == null)
			{
				return;
			}
			_battle = hashtable;
			ParseBattleResult();
			AnniversaryManager.AnniversarySlotData anniversarySlotData = null;
			anniversarySlotData = ((_index != -1) ? Anniversary2YearKingsPayload.Instance.GetSlotData(_slotIndex, _index) : AnniversaryManager.Instance.GetSlotData(_slotIndex));
			attakcer.worldId = PlayerData.inst.userData.world_id;
			// Assumes slot data exists here. A missing slot would throw.
			defender.worldId = anniversarySlotData.WorldId;
			// A non-positive world id from the defender falls back to the attacker's world.
			if (defender.worldId <= 0)
			{
				defender.worldId = attakcer.worldId;
			}
			ShowAnimation();
		}
		else
		{
			UI.UIManager.inst.BackToPreDlg(null, null);
		}
	}

	private void ParseBattleResult()
	{
		if (_battle.ContainsKey("attacker") && _battle["attacker"] != null)
		{
			attakcer.Decode(_battle["attacker"]);
		}
		if (_battle.ContainsKey("defender") && _battle["defender"] != null)
		{
			defender.Decode(_battle["defender"]);
		}
		long result = 0L;
		if (_battle.ContainsKey("winner_uid") && _battle["winner_uid"] != null)
		{
			string s = _battle["winner_uid"].ToString();
			long.TryParse(s, out result);
		}
		// A missing or unparsable winner_uid leaves 0, which counts as a loss unless the attacker
		// uid is 0.
		_isWin = result == attakcer.uid;
		AnniversaryChampionMainInfo data = ConfigManager.inst.DB_AnniversaryChampionMain.GetData(_slotIndex + string.Empty);
		string text = string.Empty;
		if (data != null)
		{
			text = data.LocalName;
		}
		if (_battle.ContainsKey("attacker_troop_detail") && _battle["attacker_troop_detail"] != null)
		{
			attackTroops = GetTroops(_battle["attacker_troop_detail"]);
		}
		attakcer.troopPower = GetTroopPower(attackTroops);
		// defender_troop_detail is read without a key check. GetTroops returns an empty table for
		// a missing entry.
		defender.troopPower = GetTroopPower(GetTroops(_battle["defender_troop_detail"]));
	}

	/// <summary>
	/// Returns the first start_troops table in the list. Later entries are ignored, and an empty
	/// table is returned if none is found.
	/// </summary>
	private Hashtable GetTroops(object orgData)
	{
		ArrayList arrayList = orgData as ArrayList;
		Hashtable result = new Hashtable();
		if (arrayList != null)
		{
			for (int i = 0; i < arrayList.Count; i++)
			{
				Hashtable hashtable = arrayList[i] as Hashtable;
				if (hashtable != null && hashtable.ContainsKey("start_troops") && hashtable["start_troops"] != null)
				{
					Hashtable result2 = hashtable["start_troops"] as Hashtable;
					return result2;
				}
			}
		}
		return result;
	}

	private void ShowResult()
	{
		AttackShowManager.Instance.onAttackShowTerminate -= ShowResult;
		AnniversaryChampionMainInfo data = ConfigManager.inst.DB_AnniversaryChampionMain.GetData(_slotIndex + string.Empty);
		string slotName = string.Empty;
		if (data != null)
		{
			slotName = data.LocalName;
		}
		AnniversaryBattleResultPopup.Parameter parameter = new AnniversaryBattleResultPopup.Parameter();
		parameter.isVictory = _isWin;
		parameter.selfBattleRole = attakcer;
		parameter.otherBattleRole = defender;
		parameter.slotName = slotName;
		UI.UIManager.inst.OpenPopup("Report/BattleResultPopup", parameter);
	}

	/// <summary>
	/// Power starts at 1, not 0. Counts that do not parse as int are skipped.
	/// </summary>
	private int GetTroopPower(Hashtable troops)
	{
		int num = 1;
		if (troops != null)
		{
			IEnumerator enumerator = troops.Keys.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string typeId = enumerator.Current.ToString();
				string value = troops[enumerator.Current].ToString();
				int result = 0;
				if (int.TryParse(value, out result))
				{
					Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(typeId);
					if (data != null)
					{
						num += data.Power * result;
					}
				}
			}
		}
		return num;
	}

	private void ShowAnimation()
	{
		UI.UIManager.inst.BackToPreDlg(null, null);
		AttackShowPara attackShowPara = new AttackShowPara();
		int symbolCode = defender.symbolCode;
		// Uids above 6000000000 are the generated slot kings from SendMarch, which show no
		// alliance symbol (-1).
		if (defender.uid > 6000000000L)
		{
			symbolCode = -1;
		}
		attackShowPara.dragon = attakcer.dragon;
		attackShowPara.targetAllianceCode = symbolCode;
		attackShowPara.targetLevel = defender.city_level;
		attackShowPara.targetName = defender.Name;
		attackShowPara.troops = attackTroops;
		// Removing the handler before adding it keeps ShowResult from being registered twice.
		// ShowResult also removes itself when it runs.
		AttackShowManager.Instance.onAttackShowTerminate -= ShowResult;
		AttackShowManager.Instance.onAttackShowTerminate += ShowResult;
		UI.UIManager.inst.OpenPopup("Report/AnniversaryAttackShowPopup", new AnniversaryAttackShowPopup.Parameter
		{
			para = attackShowPara
		});
	}

	private void CheckSlot()
	{
		// When no preset march slots exist, the plain layout is shown and the slot UI is left
		// untouched.
		int num = PlayerData.inst.playerCityData.GetSetMarchSlot();
		if (num == 0)
		{
			NGUITools.SetActive(normal, true);
			NGUITools.SetActive(hasSlot, false);
			return;
		}
		bool flag = false;
		for (int i = 0; i < num; i++)
		{
			DB.CityData.MarchSetData marchSetData = PlayerData.inst.playerCityData.GetMarchSetData(i + 1);
			if (marchSetData != null)
			{
				flag = true;
				break;
			}
		}
		NGUITools.SetActive(marchBar.gameObject, flag);
		NGUITools.SetActive(emptyMarchData.gameObject, !flag);
		if (emptyBt != null)
		{
			emptyBt.isEnabled = false;
		}
		// Slot buttons beyond the unlocked count are disabled and greyed out. Slot j is number
		// j+1.
		for (int j = 0; j < slots.Length; j++)
		{
			if (j + 1 <= num)
			{
				continue;
			}
			slotBts[j].isEnabled = false;
			GreyUtility.Grey(slots[j]);
		}
	}

	public void OnSlockSelectedIndex(int index)
	{
		OnSlotClick(index + 1);
	}

	public void OnSlot1Click()
	{
		OnSlotClick(1);
	}

	public void OnSlot2Click()
	{
		OnSlotClick(2);
	}

	public void OnSlot3Click()
	{
		OnSlotClick(3);
	}

	public void OnSlotClick(int index)
	{
		int num = PlayerData.inst.playerCityData.GetSetMarchSlot();
		// Slots are numbered from 1. A slot above the unlocked count is ignored.
		if (num < index)
		{
			return;
		}
		DB.CityData.MarchSetData marchSetData = PlayerData.inst.playerCityData.GetMarchSetData(index);
		if (marchSetData != null)
		{
			DB.DragonData dragonData = PlayerData.inst.dragonData;
			// The preset's dragon choice is applied only while the dragon is not marching.
			if (dragonData != null && dragonData.MarchId <= 0)
			{
				dragonSlider.isSelected = marchSetData.isDragonIn;
				isDragonIn = marchSetData.isDragonIn;
			}
			CalcTroopLimitCount();
			long b = maxTroopCount;
			Dictionary<string, int> troops = marchSetData.troops;
			DB.CityData playerCityData = PlayerData.inst.playerCityData;
			DB.CityTroopsInfo cityTroops = playerCityData.cityTroops;
			for (int i = 0; i < list.Count; i++)
			{
				if (troops.ContainsKey(list[i].troopInfo.ID))
				{
					long val = troops[list[i].troopInfo.ID];
					if (cityTroops.troops.ContainsKey(list[i].troopInfo.ID))
					{
						// The preset is clamped to the troops currently in the city, then to the
						// remaining capacity b. Example: b 1,000 and a preset of 1,500 gives
						// 1,000, after which b becomes 0.
						val = Math.Min(val, cityTroops.troops[list[i].troopInfo.ID]);
					}
					long num2 = b - val;
					if (num2 <= 0)
					{
						val = b;
						num2 = 0L;
					}
					b = num2;
					list[i].troopCount = val;
				}
				else
				{
					list[i].troopCount = 0L;
				}
			}
		}
		FreshTroopData();
		FreshButtons();
	}

	public void OnQuickQueueClick()
	{
		long num = 0L;
		long num2 = 0L;
		marchBar.SelectedIndex = -1;
		for (int i = 0; i < list.Count; i++)
		{
			num2 += list[i].troopCount;
		}
		// Acts as a toggle: any current pick is cleared, and only an empty pick is filled up to
		// capacity.
		if (num2 != 0)
		{
			for (int j = 0; j < list.Count; j++)
			{
				list[j].Zero();
			}
		}
		else
		{
			num = maxTroopCount - num2;
			for (int k = 0; k < list.Count; k++)
			{
				if (num == 0)
				{
					break;
				}
				// The fill goes in list order, highest tier first. Each slider is maxed until the
				// remaining capacity fits into the next one.
				if (list[k].troopMaxCount - list[k].troopCount != 0)
				{
					if (list[k].troopMaxCount - list[k].troopCount < num)
					{
						num -= list[k].troopMaxCount - list[k].troopCount;
						list[k].Max();
						continue;
					}
					list[k].troopCount += num;
					num = 0L;
					break;
				}
			}
		}
		FreshTroopData();
	}

	public void OnBoostButtonClick()
	{
		// The divisor is fixed at 1, so the target equals the total available troops, capped at
		// capacity.
		int num = 1;
		marchBar.SelectedIndex = -1;
		if (num != 0)
		{
			long num2 = 0L;
			for (int i = 0; i < list.Count; i++)
			{
				num2 += list[i].troopMaxCount;
			}
			long num3 = Mathf.CeilToInt(num2 / (float)num);
			if (num3 > maxTroopCount)
			{
				num3 = maxTroopCount;
			}
			// Each slider gets the same share of its maximum, rounded up. The last slider that
			// reaches capacity takes the remainder, and the loop stops there.
			float num4 = num3 / (float)num2;
			num2 = 0L;
			for (int j = 0; j < list.Count; j++)
			{
				long num6 = Mathf.CeilToInt(num4 * list[j].troopMaxCount);
				if (num2 + num6 < maxTroopCount)
				{
					list[j].troopCount = num6;
					num2 += num6;
				}
				else
				{
					list[j].troopCount = maxTroopCount - num2;
					break;
				}
			}
		}
		FreshTroopData();
	}

	private void OnDefaultSuggestSelect()
	{
		// The dragon is suggested whenever it is free. All sliders are zeroed, so the quick-queue
		// call below always takes its fill branch.
		if (PlayerData.inst.dragonData != null && PlayerData.inst.dragonData.MarchId == 0L && GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.DragonKnight)
		{
			dragonSlider.isSelected = (isDragonIn = true);
		}
		else
		{
			dragonSlider.isSelected = (isDragonIn = false);
		}
		CalcTroopLimitCount();
		for (int i = 0; i < list.Count; i++)
		{
			list[i].Zero();
		}
		OnQuickQueueClick();
	}
}
