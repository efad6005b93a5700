/*
 * Runs the dialog for healing the player's troops in the alliance hospital. It reads hospital
 * state from DBManager and unit settings from ConfigManager. For each unit type with troops it
 * builds an AllianceHealItem row and keeps that row's chosen count in m_selectCounter; the cost
 * and time properties are summed from that dictionary. UpdateUI switches between a selection view
 * with heal costs and a healing view with remaining time, progress and finish-now price. The
 * per-second tick only refreshes labels, while opening, job completion, dismissal and cancel
 * rebuild the list. Heal, instant heal, cancel and speed-up each send a server request and close
 * or refresh the dialog on success.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UI;
using UnityEngine;
using DB;
using I2.Loc;

public class AllianceHospitalHealDlg : Dialog
{
    [SerializeField]
    protected AllianceHealItem m_healItemTemplate;
    [SerializeField]
    protected UIScrollView m_healItemScrollView;
    [SerializeField]
    protected UIGrid m_healItemGrid;

    [SerializeField]
    protected UILabel m_capicityLabel;
    [SerializeField]
    protected UISlider m_capicitySlider;

    [SerializeField]
    protected GameObject m_rootEmptyTip;

    [SerializeField]
    protected UILabel m_honorLabel;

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
    protected UIButton m_instantHealButton;
    [SerializeField]
    protected UISlider m_healingSlider;

    [SerializeField]
    protected GameObject m_rootUnderHealing;
    [SerializeField]
    protected UILabel m_leftHealingTimeLabel;
    [SerializeField]
    protected UILabel m_instantFinishHealingCost;

    [SerializeField]
    protected UILabel m_warning;

    [SerializeField] protected UITexture m_honorIcon;

    /// <summary>
    /// Row instances this dialog instantiates and owns; RemoveAllHealItems destroys them all before
    /// each rebuild, and the list order after sorting is the order rows are parented and
    /// quick-selected in.
    /// </summary>
    protected List<AllianceHealItem> m_allHealItems = new List<AllianceHealItem>();
    /// <summary>
    /// Unit id to chosen heal count, the single source for every cost property and for the troop
    /// payload of heal requests. A rebuild clears it and reseeds each unit with its healing amount,
    /// and row edits overwrite entries through OnValueChanged.
    /// </summary>
    protected Dictionary<string, long> m_selectCounter = new Dictionary<string, long>();

    /// <summary>
    /// Starts true so the first ToggleQuickSelect, called from OnOpen, flips it to false and picks
    /// the honor-limited amounts rather than every troop.
    /// </summary>
    protected bool m_selectAll = true;

    /// <summary>
    /// Healing is in progress when hospital data exists and has a nonzero job id; missing data
    /// counts as not healing.
    /// </summary>
    protected bool UnderHealing
    {
        get
        {
            AllianceHospitalData data = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
            if (data == null)
                return false;

            return data.MyJobId != 0;
        }
    }

    /// <summary>
    /// For each chosen unit, count times Heal_Time goes through the unit's own benefit key, is
    /// truncated to int, then goes through the alliance hospital healing-time benefit, and the
    /// results are summed. Units with no config add nothing; for example 10 troops with Heal_Time 3
    /// start from 30 seconds before benefits.
    /// </summary>
    protected int HealTimeCost
    {
        get
        {
            int totalTime = 0;
            foreach(KeyValuePair<string, long> item in m_selectCounter)
            {
                Unit_StatisticsInfo unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(item.Key);
                if (unitInfo != null)
                {
                    int timeCost = (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(item.Value * unitInfo.Heal_Time, unitInfo.HEAL_TIME_CAL_LEY);
                    totalTime += ConfigManager.inst.DB_BenefitCalc.GetFinalData(timeCost, "calc_alliance_hospital_healing_time");
                }          
            }
            return totalTime;
        }
    }

    /// <summary>
    /// Rounds up per unit type, not on the total: two types each costing 1.5 honor give 2 + 2 = 4,
    /// not 3.
    /// </summary>
    protected int HonorCost
    {
        get
        {
            int cost = 0;
            foreach(KeyValuePair<string, long> item in m_selectCounter)
            {
                Unit_StatisticsInfo unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(item.Key);
                if (unitInfo != null)
                    cost += Mathf.CeilToInt(item.Value * unitInfo.Heal_Honor_Benifit);
            }
            return cost;
        }
    }

    protected long TotalHonor
    {
        get
        {
            return PlayerData.inst.userData.currency.honor;
        }
    }

    /// <summary>
    /// Counts every entry, so units set to zero add nothing.
    /// </summary>
    protected long SelectCount
    {
        get
        {
            long count = 0;
            foreach(KeyValuePair<string, long> item in m_selectCounter)
            {
                count += item.Value;
            }
            return count;
        }
    }

    /// <summary>
    /// Capacity is the alliance hospital building's Param1 run through the capacity benefit, or 0
    /// when that building config is absent.
    /// </summary>
    protected int TroopsCapicityInAllianceHospital
    {
        get
        {
            AllianceBuildingStaticInfo data = ConfigManager.inst.DB_AllianceBuildings.Get(ConfigManager.inst.DB_AllianceBuildings.AllianceHospitalConfigId);
            if (data == null)
                return 0;
            return ConfigManager.inst.DB_BenefitCalc.GetFinalData((int)data.Param1, "calc_alliance_hospital_capacity");
        }
    }

    /// <summary>
    /// Sums the total of every healing entry, whether or not it is being healed.
    /// </summary>
    protected int TroopsInAllianceHospital
    {
        get
        {
            AllianceHospitalData myHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
            if (myHospitalData == null)
                return 0;
            Dictionary<string, AllianceHospitalHealingData> healingData = myHospitalData.GetMyHealingData();
            if (healingData == null)
                return 0;
            int total = 0;
            foreach (var kvp in healingData)
            {
                total += (int)kvp.Value.total;
            }
            return total;
        }
    }

    /// <summary>
    /// Seconds left on the healing job, or 0 when there is no data, no job id, or JobManager does
    /// not return the job.
    /// </summary>
    protected long LeftHealingTime
    {
        get
        {
            AllianceHospitalData myHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
            if (myHospitalData != null)
            {
                if(myHospitalData.MyJobId != 0)
                {
                    var job = JobManager.Instance.GetJob(myHospitalData.MyJobId);
                    if(job != null)
                    {
                        return job.LeftTime();
                    }
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Fraction done is 1 minus left over duration, clamped to 0..1; 30 seconds left of 120 gives
    /// 0.75.
    /// </summary>
    protected float HealingProgress
    {
        get
        {
            AllianceHospitalData myHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
            if (myHospitalData != null)
            {
                if (myHospitalData.MyJobId != 0)
                {
                    var job = JobManager.Instance.GetJob(myHospitalData.MyJobId);
                    if (job != null)
                    {
                        return Mathf.Clamp(1 - job.LeftTime() / (float)job.Duration(), 0, 1);
                    }
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Gold to finish now, from ItemBag.CalculateCost with the remaining seconds passed as "time".
    /// </summary>
    protected int InstantFinishHealingCost
    {
        get
        {
            Hashtable param = new Hashtable();
            param.Add("time", (int)LeftHealingTime);
            int cost = ItemBag.CalculateCost(param);

            return cost;
        }
    }

    /// <summary>
    /// Gold for an instant heal: the price of skipping the whole heal time plus the gold that
    /// covers any honor shortfall.
    /// </summary>
    protected long InstantHealCost
    {
        get
        {
            Hashtable param = new Hashtable();
            param.Add("time", HealTimeCost);
            int timeCost = ItemBag.CalculateCost(param);
            return HealCostForHonor + timeCost;
        }
    }

    /// <summary>
    /// Shortfall is max(0, HonorCost - TotalHonor) divided by the honor_per_gold setting and
    /// rounded up; a shortfall of 250 at 100 honor per gold costs 3 gold, and having enough honor
    /// costs 0.
    /// </summary>
    protected long HealCostForHonor
    {
        get
        {
            long honorNeeded = Math.Max(0, HonorCost - TotalHonor);
            long cost = (long)Mathf.Ceil(honorNeeded / (float)ConfigManager.inst.DB_GameConfig.GetData("honor_per_gold").ValueInt);
            return cost;
        }
    }

    /// <summary>
    /// Subscribes to the one-second tick and to the job-complete and troop-dismissal messages;
    /// OnDisable removes the same three handlers.
    /// </summary>
    public void OnEnable()
    {
        Oscillator.Instance.secondEvent += SecondTick;
        MessageHub.inst.GetPortByAction("job_complete").AddEvent(OnJobCompleted);
        MessageHub.inst.GetPortByAction("Alliance:dismissHospitalTroops").AddEvent(OnDismissTroops);
    }

    public void OnDisable()
    {
        // Unsubscribes from the tick only when the oscillator is available, so OnDisable does not
        // reach Oscillator.Instance otherwise.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= SecondTick;
        }
        MessageHub.inst.GetPortByAction("job_complete").RemoveEvent(OnJobCompleted);
        MessageHub.inst.GetPortByAction("Alliance:dismissHospitalTroops").RemoveEvent(OnDismissTroops);
    }

    protected void OnDismissTroops(object data)
    {
        UpdateUI();
    }

    protected void OnJobCompleted(object data)
    {
        UpdateUI();
    }

    /// <summary>
    /// Refreshes labels without rebuilding, because a rebuild would reset the player's chosen
    /// counts to the healing amounts every second.
    /// </summary>
    protected void SecondTick(int delta)
    {
        UpdateUI(false);
    }

    /// <summary>
    /// Builds the UI first so the rows exist, then, when nothing is healing, applies the quick
    /// selection to those rows.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        UpdateUI();

        if(!UnderHealing)
        {
            ToggleQuickSelect();
        }
    }

    /// <summary>
    /// Refreshes all labels and buttons from current data; rebuildList also recreates the rows and
    /// resets the selection, so callers pass false when the selection must survive.
    /// </summary>
    protected void UpdateUI(bool rebuildList = true)
    {
        AllianceHospitalData myHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
        if(myHospitalData == null)
        {
            D.error("there is no hospital data");
            return;
        }

        // The warning shows whenever the hospital data's ClearAway value is nonzero.
        m_warning.gameObject.SetActive(myHospitalData.ClearAway != 0);

        m_selectedCountLabel.text = SelectCount.ToString();

        m_rootUnderHealing.SetActive(UnderHealing);
        m_rootNotUnderHealing.SetActive(!UnderHealing);

        m_capicityLabel.text = string.Format("{0}/{1}", TroopsInAllianceHospital, TroopsCapicityInAllianceHospital);
        // The bar is capped at full, so troops over capacity still show 1.
        m_capicitySlider.value = Mathf.Min(TroopsInAllianceHospital / (float)TroopsCapicityInAllianceHospital, 1);


        BuilderFactory.Instance.HandyBuild(m_honorIcon,
            "Texture/Alliance/alliance_honor", null, true);

        if (!UnderHealing)
        {
            // The honor figure is wrapped in a red color tag when the selection costs more honor
            // than the player holds.
            string honorFormat = HonorCost > TotalHonor ? "[ff0000]{0}[-]/{1}" : "{0}/{1}";
            m_honorLabel.text = string.Format(honorFormat, HonorCost, TotalHonor);

            m_instantHealCostLabel.text = InstantHealCost.ToString();
            m_healTimeLabel.text = global::Utils.FormatTime(HealTimeCost, false, false, true);
            // Both heal buttons stay disabled until at least one troop is chosen.
            m_healButton.isEnabled = SelectCount > 0;
            m_instantHealButton.isEnabled = SelectCount > 0;
        }
        else
        {
            m_leftHealingTimeLabel.text = global::Utils.FormatTime(LeftHealingTime, false, false, true);
            m_healingSlider.value = HealingProgress;
            m_instantFinishHealingCost.text = InstantFinishHealingCost.ToString();
        }

        if (rebuildList)
            UpdateHealList();
    }

    /// <summary>
    /// Inserts or overwrites, so each unit id has one entry.
    /// </summary>
    protected void SetSelectCounter(string unitId, long count)
    {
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

    /// <summary>
    /// Clears the selection and rows before reading data, so missing data leaves an empty list.
    /// Only entries with troops get a row; each row and its selection entry start at the unit's
    /// healing amount, and the row's change event is wired to OnValueChanged.
    /// </summary>
    protected void UpdateHealList()
    {
        ClearSelectCounter();
        RemoveAllHealItems();

        AllianceHospitalData myHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
        if(myHospitalData == null)
        {
            return;
        }

        Dictionary<string, AllianceHospitalHealingData> healingData = myHospitalData.GetMyHealingData();
        // The empty tip shows when there is no healing data at all; entries whose totals are all
        // zero hide it yet produce no rows.
        if (healingData == null || healingData.Count <= 0)
        {
            m_rootEmptyTip.SetActive(true);
            return;
        }

        m_rootEmptyTip.SetActive(false);
        foreach (var kvp in healingData)
        {
            if (kvp.Value.total <= 0)
                continue;

            AllianceHealItem newItem = CreateHealItem();
            newItem.SetData(kvp.Key, (int)kvp.Value.healing, (int)kvp.Value.total, UnderHealing, DissmissHealTroopPopup.HospitalType.AllianceHospital);
            SetSelectCounter(kvp.Key, (int)kvp.Value.healing);
            newItem.OnValueChanged += OnValueChanged;
        }

        // Higher tier first, then ascending Priority within a tier; a row without unit info
        // compares as equal.
        m_allHealItems.Sort((AllianceHealItem a, AllianceHealItem b) =>
        {
            Unit_StatisticsInfo infoA = a.UnitInfo;
            Unit_StatisticsInfo infoB = b.UnitInfo;
            if(infoA == null || infoB == null)
            {
                return 0;
            }

            if (infoA.Troop_Tier == infoB.Troop_Tier)
            {
                return infoA.Priority.CompareTo(infoB.Priority);
            }
                

            return infoB.Troop_Tier.CompareTo(infoA.Troop_Tier);
        });

        // Rows are parented only after sorting, then the grid is repositioned at once and the
        // scroll view is reset with its momentum cleared.
        AttachAllHealItems();
        m_healItemGrid.repositionNow = true;
        m_healItemGrid.Reposition();

        m_healItemScrollView.ResetPosition();
        m_healItemScrollView.currentMomentum = Vector3.zero;
    }

    /// <summary>
    /// Records the row's new count and refreshes labels without rebuilding, since a rebuild would
    /// destroy this row and reset every count.
    /// </summary>
    protected void OnValueChanged(AllianceHealItem healItem)
    {
        SetSelectCounter(healItem.GetUnitId(), healItem.CurrenCount);
        UpdateUI(false);
    }

    protected void RemoveAllHealItems()
    {
        foreach (var item in m_allHealItems)
        {
            UnityEngine.Object.Destroy(item.gameObject);
        }

        m_allHealItems.Clear();
    }

    /// <summary>
    /// The clone is registered but left unparented until AttachAllHealItems.
    /// </summary>
    protected AllianceHealItem CreateHealItem()
    {
        GameObject newGO = UnityEngine.Object.Instantiate(m_healItemTemplate.gameObject);
        AllianceHealItem newItem = newGO.GetComponent<AllianceHealItem>();
        m_allHealItems.Add(newItem);
        return newItem;
    }

    protected void AttachAllHealItems()
    {
        foreach (var item in m_allHealItems)
        {
            GameObject itemGO = item.gameObject;
            itemGO.SetActive(true);
            // Scale is reset to one after reparenting under the grid.
            itemGO.transform.SetParent(m_healItemGrid.transform);
            itemGO.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Flips between choosing every troop and a greedy fill that spends the player's honor down the
    /// sorted rows. For example with 100 honor, a row of 50 troops at 1.5 honor each takes min(50,
    /// 66) = 50 and spends 75; the next row at 2 honor takes at most 12 and leaves 1.
    /// </summary>
    protected void ToggleQuickSelect()
    {
        m_selectAll = !m_selectAll;

        if(m_selectAll)
        {
            foreach (var item in m_allHealItems)
            {
                item.CurrenCount = item.MaxCount;
            }
        }
        else
        {
            long honorRemain = TotalHonor;
            foreach (var item in m_allHealItems)
            {
                long count = Math.Min(item.MaxCount, (long)(honorRemain / ConfigManager.inst.DB_Unit_Statistics.GetData(item.GetUnitId()).Heal_Honor_Benifit));
                honorRemain -= Mathf.CeilToInt(count * ConfigManager.inst.DB_Unit_Statistics.GetData(item.GetUnitId()).Heal_Honor_Benifit);
                item.CurrenCount = count;
            }
        }
    }

    public void OnQuickSelectClicked()
    {
        ToggleQuickSelect();
    }

    /// <summary>
    /// With an honor shortfall, opens the resource popup showing the missing honor and the gold to
    /// cover it, and sends the heal from its buy callback; otherwise sends at once with no gold.
    /// </summary>
    public void OnHealButtonClicked()
    {
        if (HealCostForHonor > 0)
        {
            Dictionary<string, long> lackRes = new Dictionary<string, long>();
            lackRes.Add("Texture/Alliance/alliance_honor", HonorCost - TotalHonor);
            var parameter = new BuildingResPopUp.Parameter();
            parameter.lackItem = new Dictionary<string, long>();
            parameter.lackRes = lackRes;
            parameter.requireRes = new Hashtable();
            parameter.action = global::Utils.XLAT("id_uppercase_instant_heal");
            parameter.gold = HealCostForHonor;
            parameter.buyResourCallBack = SendHealRequestMessage;
            parameter.title = ScriptLocalization.Get("heal_notenoughresource_title", true);
            parameter.content = ScriptLocalization.Get("heal_notenoughresource_description", true);
            UIManager.inst.OpenPopup("BuildingResPopUp", parameter);
        }
        else
        {
            SendHealRequestMessage(0);
        }
    }
    /// <summary>
    /// Sends a timed, non-instant heal of every unit with a positive count, along with the gold
    /// offered for missing honor; success closes the dialog.
    /// </summary>
    public void SendHealRequestMessage(long gold)
    {
        Hashtable postData = new Hashtable();
        postData["city_id"] = CityManager.inst.GetCityID();

        Hashtable troopsRequest = new Hashtable();
        foreach (var item in m_selectCounter)
        {
            if (item.Value > 0)
            {
                troopsRequest.Add(item.Key, item.Value);
            }
        }
        postData["troops"] = troopsRequest;
        postData["gold"] = gold;
        postData["instant"] = false;
        postData["alliance_id"] = PlayerData.inst.allianceId;
        MessageHub.inst.GetPortByAction("Alliance:healTroops").SendRequest(postData, OnHealResultReceived, true);
    }

    public void OnHealResultReceived(bool result, object data)
    {
        if(result)
        {
            OnCloseButtonPress();
        }
    }

    /// <summary>
    /// Asks for confirmation with the full instant-heal gold price before sending anything.
    /// </summary>
    public void OnInstantHealButtonClicked()
    {
        //confirm
        string description = I2.Loc.ScriptLocalization.GetWithPara("confirm_gold_spend_heal_instant_desc", new Dictionary<string, string>() { { "num", InstantHealCost.ToString() } });
        UIManager.inst.OpenPopup("GoldConsumePopup", new GoldConsumePopup.Parameter()
        {
            confirmButtonClickEvent = () => { OnConfirmedInstantHeal(); },
            description = description,
            goldNum = InstantHealCost,
        });
    }

    /// <summary>
    /// Same troop payload as SendHealRequestMessage but instant and with no gold field; success
    /// shows a toast and closes the dialog.
    /// </summary>
    protected void OnConfirmedInstantHeal()
    {
        Hashtable postData = new Hashtable();
        postData["city_id"] = CityManager.inst.GetCityID();

        Hashtable troopsRequest = new Hashtable();
        foreach (var item in m_selectCounter)
        {
            if (item.Value > 0)
            {
                troopsRequest.Add(item.Key, item.Value);
            }
        }
        postData["troops"] = troopsRequest;
        postData["instant"] = true;
        postData["alliance_id"] = PlayerData.inst.allianceId;

        MessageHub.inst.GetPortByAction("Alliance:healTroops").SendRequest(postData, OnInstantHealReceived, true);
    }

    protected void OnInstantHealReceived(bool result, object data)
    {
        if (result)
        {
            UIManager.inst.ShowBasicToast("toast_heal_timer_complete");
            OnCloseButtonPress();
        }
    }

    /// <summary>
    /// Opens the cancel confirmation and hands it OnCancelHealConfirmed to run on confirm.
    /// </summary>
    public void OnCancelHealingButtonClicked()
    {
       CancelHealConfirmPopup popup = UIManager.inst.OpenPopup("CancelHealConfirmPopup", null) as CancelHealConfirmPopup;
       popup.Init(OnCancelHealConfirmed);
    }

    public void OnCancelHealConfirmed()
    {
        Hashtable postData = new Hashtable();
        postData["alliance_id"] = PlayerData.inst.allianceId;
        MessageHub.inst.GetPortByAction("Alliance:cancelHealing").SendRequest(postData, OnCancelHealReceived, true);
    }

    /// <summary>
    /// A successful cancel rebuilds the dialog so it returns to the selection view.
    /// </summary>
    protected void OnCancelHealReceived(bool result, object data)
    {
        if(result)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Does nothing without a healing job; otherwise shows the gold price and remaining time for
    /// confirmation.
    /// </summary>
    public void OnInstantFinishHealingButtonClicked()
    {
        AllianceHospitalData myHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
        if (myHospitalData == null)
        {
            return;
        }
        if (myHospitalData.MyJobId == 0)
        {
            return;
        }

        int cost = InstantFinishHealingCost;
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("num", cost.ToString());
        string description = ScriptLocalization.GetWithPara("confirm_gold_spend_cooldown_instant_desc", param, true);
        GoldConsumePopup.Parameter parameter = new GoldConsumePopup.Parameter();
        parameter.confirmButtonClickEvent = OnConfirmInstantFinishHealing;
        parameter.lefttime = LeftHealingTime;
        parameter.goldNum = cost;
        parameter.freetime = 0;
        parameter.description = description;
        UIManager.inst.OpenPopup("GoldConsumePopup", parameter);
    }

    /// <summary>
    /// Rechecks the job and price, since they can change while the popup is open. A zero price
    /// sends nothing, and too little gold shows a toast instead of sending the speed-up.
    /// </summary>
    protected void OnConfirmInstantFinishHealing()
    {
        AllianceHospitalData myHospitalData = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
        if (myHospitalData == null)
        {
            return;
        }
        if (myHospitalData.MyJobId == 0)
        {
            return;
        }

        int cost = InstantFinishHealingCost;
        if (cost <= 0)
        {
            return;
        }

        if (cost > PlayerData.inst.hostPlayer.Currency)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_insufficient_gold_tip", true), null, 3);
            return;
        }

        Hashtable postData = new Hashtable();
        postData.Add("job_id", myHospitalData.MyJobId);
        postData.Add("gold", cost);
        RequestManager.inst.SendRequest("City:speedUpByGold", postData, OnInstantFinishHealingReceived, true);
    }

    /// <summary>
    /// A successful speed-up shows a toast and fully refreshes the dialog.
    /// </summary>
    protected void OnInstantFinishHealingReceived(bool result, object data)
    {
        if(result)
        {
            UIManager.inst.ShowBasicToast("toast_heal_timer_complete");
            UpdateUI();
        }
    }
}
