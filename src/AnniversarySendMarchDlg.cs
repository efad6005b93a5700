/*
 * Runs the troop-picking dialog for an anniversary event: the player sets how many of each troop
 * type to send, and whether the dragon goes, under a march capacity. OnShow builds one TroopSlider
 * per non-trap unit type the city owns, applies a default fill, then any lineup saved in the
 * current activity. Every slider change re-clamps the total to maxTroopCount and refreshes the
 * free counts, the labels and the buttons. Save stores the lineup, and SendMarch issues a
 * challenge. A nonnegative _index routes both through Anniversary2YearKingsPayload; otherwise they
 * go through AnniversaryManager and RequestManager. A challenge reply is decoded into attacker and
 * defender roles, an attack animation plays, and a result popup follows when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnniversarySendMarchDlg : UI.Dialog
{
	/// <summary>
	/// Per-type count kept apart from the sliders, so a selection survives when InitTroopList
	/// destroys and rebuilds them.
	/// </summary>
	public class TroopData
	{
		public string troopId;

		public long troopCount;
	}

	/// <summary>
	/// Opening options: isChangellen picks challenge mode (send buttons) over lineup-saving mode,
	/// slotIndex names the target slot, and index stays -1 unless the two-year event path is
	/// wanted.
	/// </summary>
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

	/// <summary>
	/// Capacity computed by CalcTroopLimitCount; the slider total is clamped to it everywhere.
	/// </summary>
	private long maxTroopCount;

	public GameObject normal;

	public GameObject hasSlot;

	public UILabel marchTime;

	public UILabel marchTime2;

	/// <summary>
	/// Keyed by unit ID; filled by InitTroopList and read back by FreshTroopList, and cleared in
	/// OnHide, so counts do not carry over to the next opening.
	/// </summary>
	public Dictionary<string, TroopData> troops = new Dictionary<string, TroopData>();

	/// <summary>
	/// Sliders in the same tier/priority order FreshTroopList sorts by, so list[i] lines up with
	/// its units[i].
	/// </summary>
	public List<TroopSlider> list = new List<TroopSlider>();

	private bool _isChangellen;

	/// <summary>
	/// Divisor for the displayed load; at 1 the load is shown unchanged.
	/// </summary>
	private int resourceSize = 1;

	private int _slotIndex = 1;

	/// <summary>
	/// -1 selects the AnniversaryManager and RequestManager path; any larger value selects the
	/// Anniversary2YearKingsPayload path in Save, SendMarch and OnChallengeCallBack.
	/// </summary>
	private long _index = -1L;

	private bool isInited;

	private bool isDragonIn;

	/// <summary>
	/// Both roles are filled by ParseBattleResult from the challenge reply and passed on to the
	/// result popup.
	/// </summary>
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
		// The cast assumes callers always pass this dialog's Parameter type.
		Parameter parameter = orgParam as Parameter;
		_isChangellen = parameter.isChangellen;
		_slotIndex = parameter.slotIndex;
		_index = parameter.index;
		// Every action button starts hidden; the branch below re-shows only the pair for the
		// current mode, button/button1 for saving and sendBt/sendBt1 for challenging.
		HideButtons();
		string titleKey = string.Empty;
		if (!_isChangellen)
		{
			titleKey = "id_uppercase_march";
			NGUITools.SetActive(button.gameObject, true);
			NGUITools.SetActive(button1.gameObject, true);
		}
		else
		{
			titleKey = "id_uppercase_march";
			NGUITools.SetActive(sendBt.gameObject, true);
			NGUITools.SetActive(sendBt1.gameObject, true);
		}
		// Challenge mode shows a march time of 3 seconds and lineup mode shows 0, on both labels.
		int seconds = (_isChangellen ? 3 : 0);
		string marchTimeText = Utils.FormatTime(seconds, false, false, true);
		marchTime2.text = marchTimeText;
		marchTime.text = marchTimeText;
		label.text = I2.Loc.ScriptLocalization.Get(titleKey, true);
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
		// Handlers added here are removed in OnHide, so each show/hide pair leaves no duplicate
		// subscription.
		dragonSlider.onDragonSelectedChanged += OnDragonSelectedChanged;
		marchBar.OnSelectedHandler += OnSlockSelectedIndex;
		FreshPanel();
		// RefreshData runs after FreshPanel's default suggestion, so a lineup saved in the
		// activity overrides that suggestion.
		RefreshData();
	}

	public void FreshPanel()
	{
		// InitTroopList runs while isInited is false, rebuilding every slider from the city's
		// current troops.
		if (!isInited)
		{
			InitTroopList();
		}
		// Order matters: capacity must be known before free counts are spread and before sliders
		// get their counts; the default suggestion then zeroes and refills them.
		FreshDragonData();
		CalcTroopLimitCount();
		FreshLeftTroopCount();
		FreshTroopList();
		FreshTroopData();
		FreshButtons();
		OnDefaultSuggestSelect();
		FreshTroopData();
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		// Detached here as well as in OnSaveCallback2Year, so a save reply arriving after the
		// dialog hides does not reach it.
		Anniversary2YearKingsPayload.Instance.OnSaveTroopsFinish -= OnSaveCallback2Year;
		dragonSlider.onDragonSelectedChanged -= OnDragonSelectedChanged;
		marchBar.OnSelectedHandler -= OnSlockSelectedIndex;
		troops.Clear();
	}

	public void InitTroopList()
	{
		// Before the old sliders are destroyed, their counts are copied into troops so the rebuilt
		// sliders can start from them.
		if (list.Count > 0)
		{
			for (int i = 0; i < list.Count; i++)
			{
				string troopId = list[i].troopInfo.ID;
				if (troops.ContainsKey(troopId))
				{
					troops[troopId].troopCount = list[i].troopCount;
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
				string unitId = enumerator.Current;
				Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(unitId);
				// Traps are excluded, as are IDs with no unit config.
				if (data != null && data.Type != "trap")
				{
					units.Add(data);
				}
			}
		}
		// Higher tier first, then lower Priority first; e.g. tier 5 comes before tier 4, and two
		// tier 4 units with priorities 1 and 2 come in that order.
		units.Sort(delegate(Unit_StatisticsInfo a, Unit_StatisticsInfo b)
		{
			return (a.Troop_Tier != b.Troop_Tier) ? b.Troop_Tier.CompareTo(a.Troop_Tier) : a.Priority.CompareTo(b.Priority);
		});
		for (int j = 0; j < units.Count; j++)
		{
			GameObject sliderObject = NGUITools.AddChild(this.listParent.gameObject, this.troopItem.gameObject);
			sliderObject.name = "troop_" + (100 + j);
			// Stacked 250 units apart downward (-250, -500, ...), and hidden until FreshTroopList
			// activates the types the city actually owns.
			sliderObject.transform.localPosition = new Vector3(0f, -250 * (j + 1), 0f);
			if (!troops.ContainsKey(units[j].ID))
			{
				// A new type starts with troopCount 0.
				troops.Add(units[j].ID, new TroopData
				{
					troopId = units[j].ID
				});
			}
			TroopSlider slider = sliderObject.GetComponent<TroopSlider>();
			slider.onValueChange += OnTroopCountChanged;
			this.list.Add(slider);
			sliderObject.SetActive(false);
		}
		// The no-troops text shows only when no unit type qualified.
		noTroosText.gameObject.SetActive(list.Count == 0);
		CalcTroopLimitCount();
		FreshTroopList();
	}

	private void RefreshData()
	{
		Anniversary2YearKingsPayload.Anniversary2YearData currentActivity = Anniversary2YearKingsPayload.Instance.CurrentActivity;
		// Skipped in challenge mode or when no activity is loaded, so only lineup mode restores a
		// saved selection.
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
		// The saved dragon choice is kept only while the dragon exists, is not on a march (MarchId
		// 0) and the game is not in DragonKnight mode; otherwise it is forced off.
		if (PlayerData.inst.dragonData != null && PlayerData.inst.dragonData.MarchId == 0L && GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.DragonKnight)
		{
			dragonSlider.isSelected = (this.isDragonIn = dragonSlider.isSelected);
		}
		else
		{
			dragonSlider.isSelected = (isDragonIn = false);
		}
		// The dragon choice changes capacity, so the limit is recomputed before free counts and
		// labels are refreshed.
		CalcTroopLimitCount();
		FreshLeftTroopCount();
		FreshTroopData();
	}

	/// <summary>
	/// Receives every slider change; troopId names the slider that moved.
	/// </summary>
	public void OnTroopCountChanged(string troopId, long count)
	{
		long total = 0L;
		for (int i = 0; i < list.Count; i++)
		{
			total += list[i].troopCount;
		}
		// Only the slider that moved absorbs the excess. Example: capacity 1,000, other sliders at
		// 700 and this one moved to 500; the total of 1,200 gives an excess of 200, so this slider
		// drops to 300.
		if (total > maxTroopCount)
		{
			long excess = total - maxTroopCount;
			for (int j = list.Count - 1; j >= 0; j--)
			{
				if (list[j].troopInfo.ID == troopId)
				{
					list[j].troopCount -= excess;
					break;
				}
			}
			total = maxTroopCount;
		}
		FreshLeftTroopCount();
		FreshTroopData();
		FreshButtons();
	}

	/// <summary>
	/// Toggling the dragon changes the calc option, and so the capacity.
	/// </summary>
	public void OnDragonSelectedChanged(bool isSelected)
	{
		isDragonIn = isSelected;
		CalcTroopLimitCount();
		long total = 0L;
		for (int i = 0; i < list.Count; i++)
		{
			total += list[i].troopCount;
		}
		// If the new capacity is below the current total, OnQuickQueueClick runs; with a non-zero
		// total that clears every slider rather than trimming them.
		if (total > maxTroopCount)
		{
			OnQuickQueueClick();
		}
		FreshDragonData();
		FreshTroopData();
		FreshLeftTroopCount();
	}

	public void OnCityDataChanged(long cityId)
	{
		// Ignored for other cities and while the tutorial runs; otherwise the sliders are rebuilt
		// from the new troop totals.
		if (cityId == PlayerData.inst.cityId && !TutorialManager.Instance.IsRunning)
		{
			InitTroopList();
			FreshTroopData();
			FreshButtons();
		}
	}

	public void OnDragonDataChanged(long dragonId)
	{
		// The dragon is looked up by the player's uid, matching DB_Dragon.Get(PlayerData.inst.uid)
		// in FreshTroopData; re-running the selection handler recomputes capacity for the changed
		// dragon.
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
		// The base capacity benefit, minus its artifact part, is passed through the march capacity
		// formula; with the dragon in, the assembleDragonEquip option is used instead of assemble.
		DB.BenefitInfo benefitInfo = DB.DBManager.inst.DB_Local_Benefit.Get("prop_march_capacity_base_value");
		maxTroopCount = (long)(benefitInfo.total - benefitInfo.artifact.value);
		maxTroopCount = (long)ConfigManager.inst.DB_BenefitCalc.GetFinalData(maxTroopCount, "calc_march_capacity", GetCalcOption());
	}

	public void FreshTroopData()
	{
		long internalID = ConfigManager.inst.DB_Properties["prop_army_load_percent"].InternalID;
		DB.BenefitInfo benefitInfo = DB.DBManager.inst.DB_Local_Benefit.Get(internalID);
		// The load multiplier starts at 1 and adds the player's load-percent benefit, plus the
		// dragon's own when the dragon goes.
		float loadRate = 1f;
		if (benefitInfo != null)
		{
			loadRate += benefitInfo.total;
		}
		if (isDragonIn)
		{
			DB.DragonData dragonData = DB.DBManager.inst.DB_Dragon.Get(PlayerData.inst.uid);
			if (dragonData != null)
			{
				loadRate += dragonData.benefits.GetBenefit(internalID);
			}
		}
		long totalCount = 0L;
		int totalLoad = 0;
		long totalPower = 0L;
		// Load per type is rounded separately. Example: GatherCapacity 10, count 100 and rate 1.25
		// add 1,250.
		for (int i = 0; i < list.Count; i++)
		{
			ConfigBenefitCalc.UnitFinalStruct unitFinalData = ConfigManager.inst.DB_BenefitCalc.GetUnitFinalData(list[i].troopInfo.ID, ConfigBenefitCalc.UnitCalcType.gatherCapacity, ConfigBenefitCalc.CalcOption.none);
			totalCount += list[i].troopCount;
			totalLoad += Mathf.RoundToInt(list[i].troopInfo.GatherCapacity * (float)list[i].troopCount * loadRate);
			totalPower += list[i].troopInfo.Power * list[i].troopCount;
		}
		// Shown as "selected / capacity", with thousands separators.
		troopsCount.text = $"{Utils.FormatThousands(totalCount.ToString())} / {Utils.FormatThousands(maxTroopCount.ToString())}";
		troopLoads.text = Utils.FormatThousands((totalLoad / resourceSize).ToString());
		troopPower.text = Utils.FormatThousands(totalPower.ToString());
		// Button state follows every data refresh, so callers that refresh data get it up to date
		// too.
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
		List<Unit_StatisticsInfo> units = new List<Unit_StatisticsInfo>();
		// Same filter and order as InitTroopList, so index i addresses the matching slider.
		foreach (string key in totalTroops.troops.Keys)
		{
			Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(key);
			if (data != null && data.Type != "trap")
			{
				units.Add(data);
			}
		}
		units.Sort(delegate(Unit_StatisticsInfo a, Unit_StatisticsInfo b)
		{
			return (a.Troop_Tier != b.Troop_Tier) ? b.Troop_Tier.CompareTo(a.Troop_Tier) : a.Priority.CompareTo(b.Priority);
		});
		for (int i = 0; i < units.Count; i++)
		{
			// Only types with a positive city count are activated; a slider is never deactivated
			// here.
			if (totalTroops.troops[units[i].ID] > 0)
			{
				this.list[i].gameObject.SetActive(true);
			}
			this.list[i].troopInfo = units[i];
			this.list[i].troopMaxCount = totalTroops.troops[units[i].ID];
			// Reads the count kept in troops, so this needs InitTroopList to have added an entry
			// for every listed type.
			this.list[i].troopCount = troops[units[i].ID].troopCount;
		}
	}

	private void FreshLeftTroopCount()
	{
		long total = 0L;
		for (int i = 0; i < list.Count; i++)
		{
			total += list[i].troopCount;
		}
		// Each slider's target is its own count plus the remaining capacity. Example: capacity
		// 1,000 and a total of 600 gives a slider holding 200 a target of 600.
		long freeCount = maxTroopCount - total;
		for (int j = 0; j < list.Count; j++)
		{
			list[j].targetCount = list[j].troopCount + freeCount;
		}
	}

	public void FreshButtons()
	{
		// One positive slider enables all four action buttons; with none, all four are disabled.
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
		Hashtable troopsTable = new Hashtable();
		for (int i = 0; i < list.Count; i++)
		{
			// Types with zero count are left out of the saved table.
			if (list[i].troopCount > 0)
			{
				troopsTable.Add(list[i].troopInfo.ID, list[i].troopCount);
			}
		}
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		postData.Add("dragon", isDragonIn ? 1 : 0);
		postData.Add("troops", troopsTable);
		// The two-year path reports back through an event, subscribed just before the call and
		// removed in OnSaveCallback2Year; postData is used only by the direct request.
		if (_index > -1)
		{
			Anniversary2YearKingsPayload.Instance.OnSaveTroopsFinish += OnSaveCallback2Year;
			Anniversary2YearKingsPayload.Instance.SaveChallengeTroops(troopsTable, isDragonIn ? 1 : 0, _index);
		}
		else
		{
			RequestManager.inst.SendRequest("anniversary:saveKingsConflictTroops", postData, OnSaveCallBack, true);
		}
	}

	/// <summary>
	/// Unsubscribes first so one save gets one reply. On success it shows the notice and returns to
	/// the previous dialog; on failure the dialog stays open.
	/// </summary>
	private void OnSaveCallback2Year(bool success)
	{
		Anniversary2YearKingsPayload.Instance.OnSaveTroopsFinish -= OnSaveCallback2Year;
		if (success)
		{
			string content = I2.Loc.ScriptLocalization.Get("event_1_year_tournament_benefits_description", true);
			string title = I2.Loc.ScriptLocalization.Get("id_uppercase_notice", true);
			string cancelText = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel", true);
			string confirmText = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm", true);
			UI.UIManager.inst.ShowConfirmationBox(title, content, confirmText, confirmText, ChooseConfirmationBox.ButtonState.OK_CENTER, null, null, null);
			UI.UIManager.inst.BackToPreDlg(null, null);
		}
	}

	/// <summary>
	/// Same as OnSaveCallback2Year, but also hands the server result to AnniversaryManager.SetUp
	/// before closing; failure leaves the dialog open.
	/// </summary>
	private void OnSaveCallBack(bool success, object result)
	{
		if (success)
		{
			string content = I2.Loc.ScriptLocalization.Get("event_1_year_tournament_benefits_description", true);
			string title = I2.Loc.ScriptLocalization.Get("id_uppercase_notice", true);
			string cancelText = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel", true);
			string confirmText = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm", true);
			UI.UIManager.inst.ShowConfirmationBox(title, content, confirmText, confirmText, ChooseConfirmationBox.ButtonState.OK_CENTER, null, null, null);
			AnniversaryManager.Instance.SetUp(result);
			UI.UIManager.inst.BackToPreDlg(null, null);
		}
	}

	public void SendMarch()
	{
		Hashtable troopsTable = new Hashtable();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].troopCount > 0)
			{
				troopsTable.Add(list[i].troopInfo.ID, list[i].troopCount);
			}
		}
		AnniversaryManager.AnniversarySlotData anniversarySlotData = null;
		// The slot data comes from the two-year payload when _index is set, otherwise from
		// AnniversaryManager.
		anniversarySlotData = ((_index <= -1) ? AnniversaryManager.Instance.GetSlotData(_slotIndex) : Anniversary2YearKingsPayload.Instance.GetSlotData(_slotIndex, _index));
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		postData.Add("slot", _slotIndex);
		if (anniversarySlotData != null)
		{
			// updated_at is sent only when slot data exists.
			postData.Add("updated_at", anniversarySlotData.UpdateTime);
		}
		if (anniversarySlotData != null)
		{
			postData.Add("kuid", anniversarySlotData.Uid);
		}
		else
		{
			// Without slot data the kuid is built from the slot index, e.g. slot 2 gives
			// 6000000002; ShowAnimation compares defender uids against the same base.
			long kingUid = 6000000000L;
			kingUid += _slotIndex;
			postData.Add("kuid", kingUid);
		}
		postData.Add("dragon", isDragonIn ? 1 : 0);
		postData.Add("troops", troopsTable);
		if (_index > -1)
		{
			// Only the two-year request carries the event index as "id".
			postData.Add("id", _index);
			Anniversary2YearKingsPayload.Instance.Challenge(postData, PlayerData.inst.uid, _slotIndex, _index, OnChallengeCallBack);
		}
		else
		{
			RequestManager.inst.SendRequest("anniversary:challengeKing", postData, OnChallengeCallBack, true);
		}
	}

	private void OnChallengeCallBack(bool success, object result)
	{
		// The event state is updated from the reply before success is checked, so the manager sees
		// failed replies too.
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
			// A reply without a non-null "battle" table returns here, leaving the dialog open.
			if (!(result is Hashtable) || !((Hashtable)result).ContainsKey("battle") || ((Hashtable)result)["battle"] == null)
			{
				return;
			}
			Hashtable battle = ((Hashtable)result)["battle"] as Hashtable;
			if (battle == null)
			{
				return;
			}
			_battle = battle;
			ParseBattleResult();
			AnniversaryManager.AnniversarySlotData anniversarySlotData = null;
			anniversarySlotData = ((_index != -1) ? Anniversary2YearKingsPayload.Instance.GetSlotData(_slotIndex, _index) : AnniversaryManager.Instance.GetSlotData(_slotIndex));
			attakcer.worldId = PlayerData.inst.userData.world_id;
			defender.worldId = anniversarySlotData.WorldId;
			// A missing or nonpositive defender world falls back to the attacker's world.
			if (defender.worldId <= 0)
			{
				defender.worldId = attakcer.worldId;
			}
			// ShowAnimation closes this dialog and plays the attack; ShowResult follows when it
			// ends.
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
		// A missing or unparsable winner_uid leaves 0; the player wins only when the winner equals
		// the decoded attacker uid.
		long winnerUid = 0L;
		if (_battle.ContainsKey("winner_uid") && _battle["winner_uid"] != null)
		{
			string winnerUidText = _battle["winner_uid"].ToString();
			long.TryParse(winnerUidText, out winnerUid);
		}
		_isWin = winnerUid == attakcer.uid;
		AnniversaryChampionMainInfo data = ConfigManager.inst.DB_AnniversaryChampionMain.GetData(_slotIndex + string.Empty);
		string slotName = string.Empty;
		if (data != null)
		{
			slotName = data.LocalName;
		}
		// Without a troop detail, attackTroops keeps its previous table.
		if (_battle.ContainsKey("attacker_troop_detail") && _battle["attacker_troop_detail"] != null)
		{
			attackTroops = GetTroops(_battle["attacker_troop_detail"]);
		}
		attakcer.troopPower = GetTroopPower(attackTroops);
		defender.troopPower = GetTroopPower(GetTroops(_battle["defender_troop_detail"]));
	}

	/// <summary>
	/// Returns the start_troops table of the first entry that has one; a non-list input or a list
	/// without such an entry gives an empty table.
	/// </summary>
	private Hashtable GetTroops(object orgData)
	{
		ArrayList details = orgData as ArrayList;
		Hashtable result = new Hashtable();
		if (details != null)
		{
			for (int i = 0; i < details.Count; i++)
			{
				Hashtable detail = details[i] as Hashtable;
				if (detail != null && detail.ContainsKey("start_troops") && detail["start_troops"] != null)
				{
					Hashtable startTroops = detail["start_troops"] as Hashtable;
					return startTroops;
				}
			}
		}
		return result;
	}

	private void ShowResult()
	{
		// Unsubscribes itself, so the result popup opens once per animation.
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

	private int GetTroopPower(Hashtable troops)
	{
		// Starts from 1, so an empty or null table gives a power of 1. Example: {unit: 10} with
		// Power 5 gives 51; values that do not parse as int are skipped.
		int power = 1;
		if (troops != null)
		{
			IEnumerator enumerator = troops.Keys.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string typeId = enumerator.Current.ToString();
				string value = troops[enumerator.Current].ToString();
				int count = 0;
				if (int.TryParse(value, out count))
				{
					Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(typeId);
					if (data != null)
					{
						power += data.Power * count;
					}
				}
			}
		}
		return power;
	}

	private void ShowAnimation()
	{
		// This dialog is closed before the animation popup opens.
		UI.UIManager.inst.BackToPreDlg(null, null);
		AttackShowPara attackShowPara = new AttackShowPara();
		int symbolCode = defender.symbolCode;
		// Defenders with a uid above the kuid base used in SendMarch get symbol code -1.
		if (defender.uid > 6000000000L)
		{
			symbolCode = -1;
		}
		attackShowPara.dragon = attakcer.dragon;
		attackShowPara.targetAllianceCode = symbolCode;
		attackShowPara.targetLevel = defender.city_level;
		attackShowPara.targetName = defender.Name;
		attackShowPara.troops = attackTroops;
		// Remove-then-add keeps ShowResult subscribed only once, even if ShowAnimation runs twice.
		AttackShowManager.Instance.onAttackShowTerminate -= ShowResult;
		AttackShowManager.Instance.onAttackShowTerminate += ShowResult;
		UI.UIManager.inst.OpenPopup("Report/AnniversaryAttackShowPopup", new AnniversaryAttackShowPopup.Parameter
		{
			para = attackShowPara
		});
	}

	private void CheckSlot()
	{
		int slotCount = PlayerData.inst.playerCityData.GetSetMarchSlot();
		// With no preset slots, only the normal panel shows and the preset bar setup is skipped.
		if (slotCount == 0)
		{
			NGUITools.SetActive(normal, true);
			NGUITools.SetActive(hasSlot, false);
			return;
		}
		bool hasSetData = false;
		// The preset bar shows if any of slots 1..slotCount holds data; otherwise the empty-preset
		// view shows.
		for (int i = 0; i < slotCount; i++)
		{
			DB.CityData.MarchSetData marchSetData = PlayerData.inst.playerCityData.GetMarchSetData(i + 1);
			if (marchSetData != null)
			{
				hasSetData = true;
				break;
			}
		}
		NGUITools.SetActive(marchBar.gameObject, hasSetData);
		NGUITools.SetActive(emptyMarchData.gameObject, !hasSetData);
		if (emptyBt != null)
		{
			emptyBt.isEnabled = false;
		}
		// Slots beyond slotCount are disabled and greyed; e.g. slotCount 2 with three slots greys
		// the third.
		for (int j = 0; j < slots.Length; j++)
		{
			if (j + 1 <= slotCount)
			{
				continue;
			}
			slotBts[j].isEnabled = false;
			GreyUtility.Grey(slots[j]);
		}
	}

	/// <summary>
	/// The bar reports zero-based indices, while slots are numbered from 1.
	/// </summary>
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
		int slotCount = PlayerData.inst.playerCityData.GetSetMarchSlot();
		// Clicks on slots beyond the unlocked count are ignored.
		if (slotCount < index)
		{
			return;
		}
		DB.CityData.MarchSetData marchSetData = PlayerData.inst.playerCityData.GetMarchSetData(index);
		if (marchSetData != null)
		{
			DB.DragonData dragonData = PlayerData.inst.dragonData;
			// The preset's dragon choice is applied only when the player has a dragon and it is
			// not on a march; capacity is recomputed either way.
			if (dragonData != null && dragonData.MarchId <= 0)
			{
				dragonSlider.isSelected = marchSetData.isDragonIn;
				isDragonIn = marchSetData.isDragonIn;
			}
			CalcTroopLimitCount();
			long freeCount = maxTroopCount;
			Dictionary<string, int> troops = marchSetData.troops;
			DB.CityData playerCityData = PlayerData.inst.playerCityData;
			DB.CityTroopsInfo cityTroops = playerCityData.cityTroops;
			for (int i = 0; i < list.Count; i++)
			{
				if (troops.ContainsKey(list[i].troopInfo.ID))
				{
					long count = troops[list[i].troopInfo.ID];
					if (cityTroops.troops.ContainsKey(list[i].troopInfo.ID))
					{
						// The preset is clamped to the troops currently in the city, then to the
						// remaining capacity freeCount. Example: freeCount 1,000 and a preset of
						// 1,500 gives 1,000, after which freeCount becomes 0.
						count = Math.Min(count, cityTroops.troops[list[i].troopInfo.ID]);
					}
					// Once the preset exceeds the remaining capacity, this slider takes only what
					// is left and later types in list order get 0.
					long left = freeCount - count;
					if (left <= 0)
					{
						count = freeCount;
						left = 0L;
					}
					freeCount = left;
					list[i].troopCount = count;
				}
				else
				{
					// Types absent from the preset are cleared.
					list[i].troopCount = 0L;
				}
			}
		}
		FreshTroopData();
		FreshButtons();
	}

	/// <summary>
	/// Works as a toggle: any current selection is cleared; an empty one is filled in list order,
	/// highest tier first.
	/// </summary>
	public void OnQuickQueueClick()
	{
		long freeCount = 0L;
		long total = 0L;
		// Clears the preset bar's selection, since the counts no longer match a preset.
		marchBar.SelectedIndex = -1;
		for (int i = 0; i < list.Count; i++)
		{
			total += list[i].troopCount;
		}
		if (total != 0)
		{
			for (int j = 0; j < list.Count; j++)
			{
				list[j].Zero();
			}
		}
		else
		{
			freeCount = maxTroopCount - total;
			for (int k = 0; k < list.Count; k++)
			{
				if (freeCount == 0)
				{
					break;
				}
				// Each slider is filled to its max while the remaining capacity is larger; the
				// slider where it runs out takes the rest. Example: capacity 1,000 with maxima 600
				// and 800 gives 600 and 400.
				if (list[k].troopMaxCount - list[k].troopCount != 0)
				{
					if (list[k].troopMaxCount - list[k].troopCount < freeCount)
					{
						freeCount -= list[k].troopMaxCount - list[k].troopCount;
						list[k].Max();
						continue;
					}
					list[k].troopCount += freeCount;
					freeCount = 0L;
					break;
				}
			}
		}
		FreshTroopData();
	}

	/// <summary>
	/// Spreads capacity over all types in proportion to what the city has.
	/// </summary>
	public void OnBoostButtonClick()
	{
		int divisor = 1;
		marchBar.SelectedIndex = -1;
		if (divisor != 0)
		{
			long total = 0L;
			for (int i = 0; i < list.Count; i++)
			{
				total += list[i].troopMaxCount;
			}
			// With a divisor of 1 the target is the whole available total, capped at capacity.
			long targetCount = Mathf.CeilToInt(total / (float)divisor);
			if (targetCount > maxTroopCount)
			{
				targetCount = maxTroopCount;
			}
			float ratio = targetCount / (float)total;
			total = 0L;
			for (int j = 0; j < list.Count; j++)
			{
				// Shares are rounded up, so the slider where the running total would reach
				// capacity takes only the remainder. Example: capacity 1,000 with 1,500 and 500
				// available gives ratio 0.5, so 750 and then 1,000 - 750 = 250.
				long share = Mathf.CeilToInt(ratio * list[j].troopMaxCount);
				if (total + share < maxTroopCount)
				{
					list[j].troopCount = share;
					total += share;
				}
				else
				{
					list[j].troopCount = maxTroopCount - total;
					break;
				}
			}
		}
		FreshTroopData();
	}

	private void OnDefaultSuggestSelect()
	{
		// By default the dragon goes when it is available, using the same test as RefreshData.
		if (PlayerData.inst.dragonData != null && PlayerData.inst.dragonData.MarchId == 0L && GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.DragonKnight)
		{
			dragonSlider.isSelected = (isDragonIn = true);
		}
		else
		{
			dragonSlider.isSelected = (isDragonIn = false);
		}
		CalcTroopLimitCount();
		// All sliders are zeroed first so OnQuickQueueClick sees a total of 0 and fills rather
		// than clears.
		for (int i = 0; i < list.Count; i++)
		{
			list[i].Zero();
		}
		OnQuickQueueClick();
	}
}
