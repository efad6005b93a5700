/*
 * Runs the kingdom hospital dialog for the player's city. It lists wounded troop types from the
 * city's kingdom troop record, lets the player pick counts, and sends heal, instant heal, cancel
 * and gold speed-up requests. m_citydata, set in OnOpen, feeds every computed property, and
 * m_selectCounter maps each unit id to the picked count that heal requests send. Whether any
 * troops are healing picks one of two panels: selection with time and cost, or progress with
 * remaining time and finish cost. City changes, dismissals, completed jobs and cancels rebuild the
 * list, while the per-second tick and row edits refresh labels only.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using UI;

/// <summary>
/// Kingdom hospital dlg.
/// 
/// @pop.client.command.query city:healKingdomHospitalTroops
/// @pop.client.command.query city:cancelHealingKingdomHospitalTroops
/// @pop.client.command.query City:speedUpByGold
/// @pop.client.command.listen city:dismissKingdomHospitalTroops
/// @pop.client.command.listen job_complete
/// </summary>
public class KingdomHospitalDlg : Dialog {
	
	[SerializeField]
	protected AllianceHealItem m_healItemTemplate;
	
	[SerializeField]
	protected UIScrollView	m_healItemScrollView;

	[SerializeField]
	protected UIGrid m_healItemGrid;

	[SerializeField]
	protected UILabel m_capicityLabel;
	
	
	[SerializeField]
	protected GameObject m_rootEmptyTip;
	
	[SerializeField]
	protected UILabel m_selectedCountLabel;

	[SerializeField]
	protected GameObject m_rootNotUnderHealing;

	[SerializeField]
	protected UILabel m_instantHealCostLabel;

	[SerializeField]
	protected UILabel m_healTimeLabel;

	[SerializeField]
	protected UIButton m_healButton;
	
	[SerializeField]
	protected UIButton m_healAllianceBtn;

	[SerializeField]
	protected UIButton m_instantHealButton;
	
	/// <summary>
	/// widgets in healingState
	/// </summary>
	
	[SerializeField]
	protected UISlider m_healingSlider;

	[SerializeField]
	protected GameObject m_rootUnderHealing;
	
	[SerializeField]
	protected UILabel m_leftHealingTimeLabel;
	
	[SerializeField]
	protected UILabel m_instantFinishHealingCost;
	
	
	[SerializeField]
	protected UILabel m_allianceHealHint;
	
	[SerializeField]
	protected UILabel m_healAllianceSoldier;
	
	[SerializeField]
	protected UILabel m_healWounded;



	protected DB.CityData m_citydata;

	protected List<AllianceHealItem> m_allHealItems = new List<AllianceHealItem>();

	/// <summary>
	/// Unit id to picked count; it is refilled from each unit's healingCount on every rebuild, then
	/// updated by row edits, and only positive values go into heal requests.
	/// </summary>
	protected Dictionary<string, long> m_selectCounter = new Dictionary<string, long>();

	/// <summary>
	/// Starts true, so OnOpen's reset to false followed by a toggle ends with every row at its
	/// maximum.
	/// </summary>
	protected bool m_selectAll = true;
	

	protected bool UnderHealing
	{
		get{
			return (m_citydata.kingdomTroops.healingTroopsCount > 0);
		}

	}



	#region properties
	/// <summary>
	/// For each picked unit, the count times Heal_Time goes through the benefit calculator; the
	/// results are summed, then scaled by the healing speed rate from game config and rounded up.
	/// Example: 10 units at Heal_Time 30 give 300; if the calculator returns 300 and a second unit
	/// adds 200, the sum is 500, and a rate of 0.5 yields 250. Units without statistics are
	/// skipped, and an empty selection gives 0.
	/// </summary>
	protected int HealTimeCost{
		get{
			int sum = 0;
			
			foreach(var kvp in m_selectCounter)
			{
				Unit_StatisticsInfo unitStatisticsInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(kvp.Key);
				
				if(unitStatisticsInfo == null) continue;
				
				int time = ConfigManager.inst.DB_BenefitCalc.GetFinalData((int)kvp.Value * unitStatisticsInfo.Heal_Time, unitStatisticsInfo.HEAL_TIME_CAL_LEY);
				
				sum += time;
			}
			GameConfigInfo tmp = ConfigManager.inst.DB_GameConfig.GetData("alliance_warfare_healing_speed_rate");
			if(tmp != null)
			{
				sum = Mathf.CeilToInt((float)(sum * tmp.Value));
			}
			return sum;
		}
		
	}
	protected long SelectCount{
		get{
			long selectCount = 0;
			
			foreach(var kvp in m_selectCounter)
			{
				selectCount += kvp.Value;
			}
			return selectCount;
		}
	}
	
	/// <summary>
	/// Counts every troop in the hospital, healing or not, casting each total to int before adding.
	/// </summary>
	protected int TroopsInKingdomHospital{
		get{
			int sum = 0;
			foreach(var kvp in AllHealingData)
			{
				sum += (int)kvp.Value.totalCount;
			}
			return sum;
		}
	}


	/// <summary>
	/// Remaining time of the city's heal job, or 0 when there is no job id or JobManager no longer
	/// knows the job.
	/// </summary>
	protected long LeftHealingTime{
		get{
			if(m_citydata.kingdomHospitalHealJob != 0)
			{
				JobHandle job = JobManager.Instance.GetJob(m_citydata.kingdomHospitalHealJob);
				
				if(job != null)
				{
					return job.LeftTime();
				}
			}
			
			return 0;
		}
	}
	protected float HealingProgress{
		get{
			if(m_citydata.kingdomHospitalHealJob != 0)
			{
				JobHandle job = JobManager.Instance.GetJob(m_citydata.kingdomHospitalHealJob);
				
				if(job != null)
				{
					// One minus the remaining share of the duration, clamped to 0..1: 30 left of
					// 120 gives 0.75.
					return Mathf.Clamp((1.0f - job.LeftTime() / (float)job.Duration()), 0, 1);
				}
			}
			
			return 0;
		}
	}
	
	protected int InstantFinishHealingCost
	{
		get
		{			
			System.Collections.Hashtable effectHash = new System.Collections.Hashtable();
			// The price is derived from the remaining heal time under the
			// kingdom_hospital_heal_time key, so it shrinks as the job runs.
			effectHash.Add("kingdom_hospital_heal_time", (int)LeftHealingTime);
			
			int cost = ItemBag.CalculateCost(effectHash);
			
			return cost;
		}
		
	}
	
	protected int InstantHealCost
	{
		get
		{			
			System.Collections.Hashtable effectHash = new System.Collections.Hashtable();
			// Same key as the finish cost, but fed the heal time of the current selection.
			effectHash.Add("kingdom_hospital_heal_time", HealTimeCost);
			
			int cost = ItemBag.CalculateCost(effectHash);
			
			return cost;
		}
	}
	
	private Dictionary<string, DB.CityHealingTroopInfo> AllHealingData
	{
		get
		{
			// Returns a fresh empty dictionary when the city has none, so callers can iterate
			// without a null check.
			if(m_citydata.kingdomTroops.healingTroops != null)
				return m_citydata.kingdomTroops.healingTroops;

			Dictionary<string, DB.CityHealingTroopInfo> emptyDic = new Dictionary<string, DB.CityHealingTroopInfo>();
			
			return emptyDic;
		}
		
	}
	#endregion
	

	/// <summary>
	/// Must be paired with RemoveEventHandler; OnOpen and OnClose do that.
	/// </summary>
	public void AddEventHandler()
	{
		Oscillator.Instance.secondEvent += SecondTick;
		MessageHub.inst.GetPortByAction("job_complete").AddEvent(OnJobCompleted);
		
		MessageHub.inst.GetPortByAction("city:dismissKingdomHospitalTroops").AddEvent(OnDismissTroops);
		
		DB.DBManager.inst.DB_City.onDataChanged += OnCityDataChanged;
	}
	
	public void RemoveEventHandler()
	{
		// Oscillator may already be gone during teardown, so its Instance is reached only when
		// available.
		if (Oscillator.IsAvailable)
		{	
			Oscillator.Instance.secondEvent -= SecondTick;
		}	
		
		MessageHub.inst.GetPortByAction("job_complete").RemoveEvent(OnJobCompleted);
		MessageHub.inst.GetPortByAction("city:dismissKingdomHospitalTroops").RemoveEvent(OnDismissTroops);
		
		DB.DBManager.inst.DB_City.onDataChanged -= OnCityDataChanged;
	}
	
	void OnCityDataChanged (long cityID)
	{
		// Changes to other cities are ignored.
		if(cityID == PlayerData.inst.cityId)
		{			
			UpdateUI();
		}
	}
	
	protected void OnDismissTroops(object data)
	{
		UpdateUI();
	}
	
	protected void OnJobCompleted(object data)
	{
		UpdateUI();
	}
	
	protected void SecondTick(int delta)
	{
		// Refreshes labels, countdown and progress each second without rebuilding rows, since a
		// rebuild would reset the player's picks.
		UpdateUI(false);
	}









	public override void OnOpen(UIControler.UIParameter orgParam = null)
	{
		base.OnOpen(orgParam);
		AddEventHandler();

		// The template stays inactive; clones are activated when they are attached to the grid.
		m_healItemTemplate.gameObject.SetActive(false);
		// Must be set before UpdateUI, since every property reads it.
		m_citydata = PlayerData.inst.playerCityData;
		UpdateUI();
		// When idle, m_selectAll is forced false so the toggle turns it true and sets every row to
		// its maximum count.
		if(!UnderHealing)
		{
			m_selectAll = false;
			ToggleQuickSelect();
		}
	}


	
	public override void OnClose(UIControler.UIParameter orgParam = null)
	{
		base.OnClose(orgParam);
		RemoveEventHandler();
	}
	

	
	
	protected void ToggleQuickSelect()
	{
		// True sets each row to its MaxCount and false sets each to 0; the toggle acts only on
		// rows already built.
		m_selectAll = !m_selectAll;
		if(m_selectAll)
		{
			foreach(AllianceHealItem healItem in m_allHealItems)
			{
				healItem.CurrenCount = healItem.MaxCount;
			}
		}
		else
		{
			foreach(AllianceHealItem healItem in m_allHealItems)
			{
				healItem.CurrenCount = 0;
			}
		}
	}

	protected void UpdateUI(bool rebuildList = true)
	{
		// These labels read the counter as it stands before the rebuild at the end refills it.
		m_capicityLabel.text = Utils.XLAT("event_fire_kingdom_wounded_troops_amount") + TroopsInKingdomHospital;
		m_selectedCountLabel.text = SelectCount.ToString();
		
		m_rootUnderHealing.SetActive(UnderHealing);
		m_rootNotUnderHealing.SetActive(!UnderHealing);

		m_healWounded.text = string.Format("({0})", Utils.XLAT("event_fire_kingdom_wounded_troops_heal_description"));

		double healPercent = 0;
		GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("kingdom_hospital_healing_immediately_percent");
		if(data != null)
		{
			healPercent = data.Value;
		}
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Clear();
		// The config value is a fraction shown as a percent: 0.3 becomes "30".
		param.Add("0", (100 * healPercent).ToString());
		m_allianceHealHint.text = I2.Loc.ScriptLocalization.GetWithPara("kingdom_hosptial_alliance_heal_hint", param);

		m_healAllianceSoldier.text = Utils.XLAT("event_kingdom_hosptial_alliance_heal");
		
		if(!UnderHealing)
		{
			m_instantHealCostLabel.text = InstantHealCost.ToString();
			m_healTimeLabel.text = Utils.FormatTime(HealTimeCost, false, false, true);

			// Both heal buttons need at least one picked troop.
			m_healButton.isEnabled = (SelectCount > 0);

			m_instantHealButton.isEnabled = (SelectCount > 0);
		}
		else
		{
			//healing in process
			m_leftHealingTimeLabel.text = Utils.FormatTime(LeftHealingTime, false, false, true);
			m_healingSlider.value = HealingProgress;
			
			// The finish cost is recomputed on every tick from the remaining time.
			m_instantFinishHealingCost.text = InstantFinishHealingCost.ToString();
		}
		
		
		if(rebuildList)
			UpdateHealList();
	}
	

	#region custom methods
	//select count dict handling
	protected void SetSelectCounter(string unitId, long count)
	{
		// Inserts or overwrites the count for a unit id.
		if(m_selectCounter.ContainsKey(unitId))
		{
			m_selectCounter[unitId] = count;
		}
		else
		{
			m_selectCounter.Add(unitId, count);
		}
	}
	
	protected void ClearSelectCounter()
	{
		m_selectCounter.Clear();
	}
	
	
	protected void UpdateHealList()
	{
		// Clearing both before refilling drops entries for unit types no longer in the hospital.
		ClearSelectCounter();
		RemoveAllHealItems();

		if(AllHealingData == null || AllHealingData.Count <= 0)
		{
			m_rootEmptyTip.SetActive(true);
			return;
		}
		else
		{
			m_rootEmptyTip.SetActive(false);
		}
		
		foreach(var kvp in AllHealingData)
		{
			// Units with no troops get neither a row nor a counter entry.
			if(kvp.Value.totalCount <= 0)
				continue;

			AllianceHealItem healItem = CreateHealItem();
			// A row starts at the count already healing and allows up to the total wounded.
			healItem.SetData(kvp.Key, (int)kvp.Value.healingCount, (int)kvp.Value.totalCount, UnderHealing, DissmissHealTroopPopup.HospitalType.KingdomHospital);

			SetSelectCounter(kvp.Key, (int)kvp.Value.healingCount);

			healItem.OnValueChanged += OnValueChanged;
		}



		// Higher Troop_Tier comes first, then ascending Priority within a tier, and rows lacking
		// unit info compare as equal. Example: a tier 3 row precedes any tier 2 row, and within
		// tier 2, Priority 1 precedes Priority 4.
		m_allHealItems.Sort(delegate(AllianceHealItem a, AllianceHealItem b) {
			Unit_StatisticsInfo uniInfoA = a.UnitInfo;
			Unit_StatisticsInfo uniInfoB = b.UnitInfo;
			if (uniInfoA == null || uniInfoB == null)
			{
				return 0;
			}
				 
			if (uniInfoA.Troop_Tier == uniInfoB.Troop_Tier)
			{
			       return uniInfoA.Priority.CompareTo(uniInfoB.Priority);
			}
			else
			{
			       return uniInfoB.Troop_Tier.CompareTo(uniInfoA.Troop_Tier);
			}
		});

		// Rows are parented only after sorting, so they join the grid in sorted order.
		AttachAllHealItems();

		m_healItemGrid.repositionNow = true;
		m_healItemGrid.Reposition();
		// The scroll view is reset and its momentum zeroed, so the rebuilt list starts at rest
		// from the top.
		m_healItemScrollView.ResetPosition();
		m_healItemScrollView.currentMomentum = Vector3.zero;
	}
	
	protected void OnValueChanged(AllianceHealItem healItem)
	{
		SetSelectCounter(healItem.GetUnitId(), healItem.CurrenCount);
		// Refreshes labels only; a rebuild here would overwrite the edit with healingCount.
		UpdateUI(false);
	}
	
	//allHealItem Operation
	protected void RemoveAllHealItems()
	{
		foreach(AllianceHealItem healItem in m_allHealItems)
		{
			// Destroy is deferred, but the list is cleared at once so destroyed rows are never
			// reused.
			UnityEngine.Object.Destroy(healItem.gameObject);
		}
		
		m_allHealItems.Clear();
	}
	
	protected AllianceHealItem CreateHealItem()
	{
		GameObject go = UnityEngine.Object.Instantiate(m_healItemTemplate.gameObject);
		AllianceHealItem healItem = go.GetComponent<AllianceHealItem>();
		m_allHealItems.Add(healItem);
		
		return healItem;
	}
	
	protected void AttachAllHealItems()
	{
		foreach(AllianceHealItem healItem in m_allHealItems)
		{
			GameObject go = healItem.gameObject;
			go.SetActive(true);
			go.transform.SetParent(m_healItemGrid.transform);
			// Scale is reset after parenting because SetParent keeps the world transform by
			// default.
			go.transform.localScale = Vector3.one;
		}
	}
	#endregion


	
	#region event handler
	/// <summary>
	/// These methods are triggered by UIButton.
	/// </summary>
	public void OnQuickSelectClicked()
	{
		ToggleQuickSelect();
	}
	
	public void OnHealButtonClicked()
	{
		SendHealRequestMessage(0);
	}
	public void OnHealAllianceSoldierBtnClicked()
	{
		UIManager.inst.OpenPopup("TreatAllianceWoundedPopup", null);
	}

	public void SendHealRequestMessage(int gold)
	{
		System.Collections.Hashtable postData = new System.Collections.Hashtable();
		
		postData["city_id"] = CityManager.inst.GetCityID();
		
		System.Collections.Hashtable hospitalHash = new System.Collections.Hashtable();
		
		// Zero counts are left out of the payload.
		foreach(KeyValuePair<string, long> kvp in m_selectCounter)
		{
			if(kvp.Value > 0)		hospitalHash.Add(kvp.Key, kvp.Value);
		}
		
		postData["troops"] = hospitalHash;
		postData["gold"] = gold;
		postData["instant"] = false;
		
		MessageHub.inst.GetPortByAction("city:healKingdomHospitalTroops").SendRequest(postData, OnHealResultReceived, true);
	}
	
	public void OnHealResultReceived(bool result, object data)
	{
		if(result)
		{
			// The dialog closes only when the request succeeds.
			OnCloseButtonPress();
		}
	}
	
	public void OnInstantHealButtonClicked()
	{
		Dictionary<string, string> param = new Dictionary<string, string>();
		// The cost is computed at click time and shown in the confirmation popup.
		param.Add("num", InstantHealCost.ToString());
		string instaHealDesc = I2.Loc.ScriptLocalization.GetWithPara("confirm_gold_spend_heal_instant_desc", param);
		UIManager.inst.OpenPopup("GoldConsumePopup", 
		                         new GoldConsumePopup.Parameter
		                         {
			confirmButtonClickEvent = delegate() { OnConfirmedInstantHeal() ; },
			description = instaHealDesc,
			goldNum = InstantHealCost,
		});
	}
	
	protected void OnConfirmedInstantHeal()
	{
		System.Collections.Hashtable postData = new System.Collections.Hashtable();
		
		postData["city_id"] = CityManager.inst.GetCityID();
		
		System.Collections.Hashtable hospitalHash = new System.Collections.Hashtable();
		
		foreach(KeyValuePair<string, long> kvp in m_selectCounter)
		{
			// Builds the same troop payload as the normal heal, marked instant and without a gold
			// field.
			if(kvp.Value > 0)		hospitalHash.Add(kvp.Key, kvp.Value);
		}
		
		postData["troops"] = hospitalHash;
		postData["instant"] = true;

		MessageHub.inst.GetPortByAction("city:healKingdomHospitalTroops").SendRequest(postData, OnInstantHealReceived, true);
	}
	
	protected void OnInstantHealReceived(bool result, object data)
	{
		if(result)
		{
			UIManager.inst.ShowBasicToast("toast_heal_timer_complete");


			OnCloseButtonPress();
		}
	}
	
	public void OnCancelHealingButtonClicked()
	{
		MessageBoxWith2ButtonsPopup.Parameter msg = new MessageBoxWith2ButtonsPopup.Parameter();
		msg.titleString = Utils.XLAT("hospital_uppercase_heal");
		msg.contentString = I2.Loc.ScriptLocalization.Get("hospital_heal_troop_cancel");
		msg.leftLabelString = Utils.XLAT("id_uppercase_confirm");
		msg.rightLabelString = Utils.XLAT("id_uppercase_cancel");
		// Only the confirm button is given a handler that sends the cancel request.
		msg.onLeftBtnClick = delegate() { OnCancelHealConfirmed() ; };
		
		UIManager.inst.OpenPopup("MessageBoxWith2ButtonsPopup", msg);
	}
	
	public void OnCancelHealConfirmed()
	{
		System.Collections.Hashtable postData = new System.Collections.Hashtable();
		
		// Sent with an empty payload.
		MessageHub.inst.GetPortByAction("city:cancelHealingKingdomHospitalTroops").SendRequest(postData, OnCancelHealReceived, true);
	}
	
	protected void OnCancelHealReceived(bool result, object data)
	{
		if(result)
		{
			UpdateUI();
		}
	}
	
	public void OnInstantFinishHealingButtonClicked()
	{
		// Without a running heal job there is nothing to speed up.
		if(m_citydata.kingdomHospitalHealJob == 0)
			return;

		// Computed once, so the label text and the popup's gold amount match.
		int instantFinishHealingCost = InstantFinishHealingCost;
		GoldConsumePopup.Parameter popupParam = new GoldConsumePopup.Parameter();
		popupParam.confirmButtonClickEvent = OnConfirmInstantFinishHealing;
		popupParam.lefttime = LeftHealingTime;
		popupParam.goldNum = instantFinishHealingCost;
		popupParam.freetime = 0;
		popupParam.unitprice = ConfigManager.inst.DB_GameConfig.GetIntValue("time_per_gold_kingdom_hospital");
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("num", instantFinishHealingCost.ToString());
		popupParam.description = I2.Loc.ScriptLocalization.GetWithPara("confirm_gold_spend_cooldown_instant_desc", param);
		UIManager.inst.OpenPopup("GoldConsumePopup", popupParam);
	}
	
	protected void OnConfirmInstantFinishHealing()
	{		
		// Rechecked at confirm time because the job may have ended while the popup was open. A
		// zero cost stops the request, and so does too little gold, which also shows a toast.
		if(m_citydata.kingdomHospitalHealJob == 0)
			return;

		int cost = InstantFinishHealingCost;
		
		if(cost <= 0)
			return;
		
		if(cost > PlayerData.inst.hostPlayer.Currency)
		{
			UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("toast_insufficient_gold_tip"), null, 3f);
			return;
		}
		
		System.Collections.Hashtable postData = new System.Collections.Hashtable();
		
		postData.Add("job_id", m_citydata.kingdomHospitalHealJob);
		postData.Add("gold", cost);
		
		// Sent through RequestManager with the job id and the cost just computed.
		RequestManager.inst.SendRequest("City:speedUpByGold", postData, OnInstantFinishHealingReceived, true);
	}
	
	protected void OnInstantFinishHealingReceived(bool result, object data)
	{
		if(result)
		{
			UIManager.inst.ShowBasicToast("toast_heal_timer_complete");
			// After a successful speed-up the dialog stays open and redraws.
			UpdateUI();
		}
	}


	#endregion
}
