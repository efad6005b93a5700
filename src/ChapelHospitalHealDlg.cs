/*
 * Lets the player choose how many of each troop kind held in the chapel to revive, paying in
 * blessing or, when blessing falls short, in gold. OnOpen subscribes to the per-second tick and
 * chapel events, then runs InitData, InitDataList, InitSlotItems and UpdateUI in that order; a
 * hospital capacity change, a stronghold level change or a dismissed troop destroys the rows and
 * runs the same chain again. Blessing is simulated locally: each tick the updating value grows by
 * a speed derived from its distance to the soft limit, and the displayed value catches up every 60
 * ticks. RefreshRightPart totals the cost of the selection and picks the blessing or gold revive
 * path.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using UI;
using DB;
using I2.Loc;


public class ChapelHospitalHealDlg : Dialog
{
    private const string TITLE = "sanctum_title";
    private const string RESURGENCE = "sanctum_resurrect_button";
    private const string RESURGENCE_DES = "sanctum_revive_troops_description";
    private const string CONSUME = "id_cost";
    private const string BLESS_NOT_ENOUGH = "sanctum_revive_not_enough_material_description";
    private const string USE_DSE = "sanctum_blessing_use_description";
    private const string GOLD_RESURGENCE = "sanctum_gold_revive_title";
    
    private const string SOLDIER_IMAGE = "Texture/ItemIcons/item_sanctuary_ghost";
    private const string BLESSING_IMAGE = "Texture/ItemIcons/item_sanctuary_blessing";
    
    private List<ChapelTroopInfo> dataList = new List<ChapelTroopInfo>();
    private List<ChapelUnitRender> renderList = new List<ChapelUnitRender>();

    public UILabel title;
    public UILabel resurgenceDes;
    public UILabel soldierSoulValue;
    public UILabel selectedCount;

    public UILabel blessValue;
    public UILabel consumeCount;
    public UILabel goldResurgence;
    public UILabel resurgence;
    public UILabel goldPrice;
    public UITexture soldierSoulImage;
    public UITexture blessImage;
    public UISlider soldierSlider;

    public GameObject slotPrefab;
    public UIScrollView scrollView;
    public UIGrid grid;
    public UILabel noTroops;

    public UIButton goldReliveBtn;
    public UIButton reliveBtn;
    public UIButton quickSelectBtn;
    public Transform helpBtn;
    
    public UILabel des;
    public UILabel speed;
        
    /// <summary>
    /// Cap for the locally simulated blessing; updatingBlessing is pulled back to it whenever it
    /// goes past.
    /// </summary>
    private long softLimit;
    /// <summary>
    /// Blessing value shown and used for pre-selection and cost checks; it advances only at each
    /// 60-tick sync or when clamped.
    /// </summary>
    private double displayingBlessing;
    /// <summary>
    /// Blessing grown every tick by the current speed; used for the time-to-revive estimates.
    /// </summary>
    private double updatingBlessing;
    private double displayingSpeed;
    private double updatingSpeed;
    /// <summary>
    /// Ticks since the last sync, reset to 0 on each 60th.
    /// </summary>
    private int timeCount;
    /// <summary>
    /// Gold needed for the shortfall found by the last RefreshRightPart.
    /// </summary>
    private long goldValue;
    /// <summary>
    /// Toggles OnQueueAllBtnPressed between select-all and the blessing-limited pre-selection.
    /// </summary>
    private bool quickSelect = false; 
    
    /// <summary>
    /// Default colour of the gold price label, restored when the player can afford the price.
    /// </summary>
    private Color originalColor;
    /// <summary>
    /// Set by RefreshRightPart; decides whether the revive button sends the request at once or
    /// opens the gold confirmation.
    /// </summary>
    private bool isBlessingEnough;

    /// <summary>
    /// Blessing cost of the current selection, rounded up; OnInstantHealPressed reuses it for the
    /// gold price.
    /// </summary>
    long consumeTotal;

    private bool hasHospital = true;

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        Oscillator.Instance.secondEvent += SecondUpdate;
        ChapelPayload.Instance.AllHospitalDemolishedEvent += OnAllHospitalDemolishedHandler;
        ChapelPayload.Instance.HospitalCapacityChangeEvent += OnRefreshDataHandler;
        ChapelPayload.Instance.StrongholdLevelChangedEvent += OnRefreshDataHandler;
        
        // Captured before UpdateUI, which may turn the label red.
        originalColor = goldPrice.color;
        
        BuilderFactory.Instance.HandyBuild(blessImage, BLESSING_IMAGE, null);
        
        InitData();
        InitDataList();
        InitSlotItems();
        UpdateUI();
    }

    #region Data Methods Region

    private void InitData()
    {
        // Both blessing copies and both speeds restart from the chapel's current values, so the
        // simulation starts fresh after every refresh.
        softLimit = ChapelPayload.Instance.BlessingSoftLimit; 
        displayingBlessing = updatingBlessing = ChapelPayload.Instance.CurrentBlessing;
        // The section number comes from the distance still left to the soft limit, and the speed
        // from that section.
        int sectionNum = ChapelPayload.Instance.CalSectionNum(softLimit - displayingBlessing);
        double speed = ChapelPayload.Instance.CalVelocity(sectionNum);
        updatingSpeed = displayingSpeed = speed;
    }
    
    private void InitDataList()
    {
        dataList.Clear();
        // Each troop kind in the city's chapel becomes one entry with 0 selected; the list stays
        // empty when the total count is 0.
        DB.CityTroopsInfo troops = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops;
        if (troops.totalTroopsCount > 0)
        {
            var enumerator = troops.troops.GetEnumerator();
            while (enumerator.MoveNext())
            {
                dataList.Add(new ChapelTroopInfo(enumerator.Current.Key, enumerator.Current.Value, 0));
            }
            
            // Higher tiers first, then ascending Priority within a tier. Example: (tier 3,
            // priority 5), (tier 3, priority 2), (tier 4) sort as tier 4, then tier 3 priority 2,
            // then priority 5.
            dataList.Sort(delegate(ChapelTroopInfo x, ChapelTroopInfo y)
            {
                var dataX = ConfigManager.inst.DB_Unit_Statistics.GetData(x.ID);
                var dataY = ConfigManager.inst.DB_Unit_Statistics.GetData(y.ID);
                if (dataX.Troop_Tier == dataY.Troop_Tier)
                {
                    return dataX.Priority.CompareTo(dataY.Priority);
                }
                else
                {
                    return dataY.Troop_Tier.CompareTo(dataX.Troop_Tier);
                }
            });
            // Runs after sorting, so the available blessing is spent on higher-tier troops first.
            PreSelect();
        }
    }
    
    private void InitSlotItems()
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            // Each entry gets a fresh instance under the grid; ClearData later unsubscribes and
            // destroys these.
            GameObject slot = GameObject.Instantiate(slotPrefab);
            slot.transform.parent = grid.transform;
            slot.transform.localPosition = Vector3.zero;
            slot.transform.localScale = Vector3.one;
            slot.SetActive(true);

            ChapelUnitRender render = slot.GetComponent<ChapelUnitRender>();
            render.onValueChanged += OnUnitRenderCountChanged;
            render.onTroopDismissed += OnTroopDismissedHandler;
            render.Init(dataList[i]);

            renderList.Add(render);
        }
        // The grid repositions on its next update and the scroll view returns to its start.
        grid.repositionNow = true;
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Pushes changed selection counts back to the existing rows; relies on renderList and dataList
    /// matching in order and length, as InitSlotItems builds them.
    /// </summary>
    private void UpdateSlotItems()
    {
        for (int i = 0; i < renderList.Count; i++)
        {
            renderList[i].Init(dataList[i]);
        }
    }

    private void OnTroopDismissedHandler(ChapelUnitRender render)
    {
        // A dismissal changes what the chapel holds, so the whole dialog is rebuilt before the
        // event is passed on.
        ClearData();
        InitData();
        InitDataList();    
        InitSlotItems();
        UpdateUI();
        ChapelPayload.Instance.TriggerDismissTroopEvent();
    }

    private void OnUnitRenderCountChanged(ChapelUnitRender render)
    {
        // Only the cost and button state depend on a row's count, so nothing else is rebuilt.
        RefreshRightPart();
    }

    #endregion
    #region FuncExecution & UI Displaying

    private void SecondUpdate(int time)
    {
        // Runs once a second while open; only the blessing label is refreshed here, not the cost.
        UpdateBlessingValue();
        UpdateBlessingInfo();
    }

    /// <summary>
    /// On 59 of every 60 ticks updatingBlessing grows by one speed step while it is at or below
    /// softLimit; on the 60th it is clamped and copied, with its speed, into the displayed values.
    /// Example: starting at 100 with speed staying 2, updatingBlessing reaches 218 after 59 steps
    /// and the display jumps from 100 to 218 on the 60th tick.
    /// </summary>
    private void UpdateBlessingValue()
    {
        timeCount ++;
        if (timeCount % 60 == 0)
        {
            if (updatingBlessing > softLimit)
                updatingBlessing = softLimit;
            displayingBlessing = updatingBlessing;
            displayingSpeed = updatingSpeed;
            timeCount = 0;
        } 
        else
        {
            if (updatingBlessing <= softLimit)
            {
                int sectionNum = ChapelPayload.Instance.CalSectionNum(softLimit - updatingBlessing);
                double iterator = ChapelPayload.Instance.CalVelocity(sectionNum);
                updatingBlessing += iterator; 
                updatingSpeed = iterator;
            }
            else
            {
                // Past the limit, the displayed value is snapped at once instead of waiting for
                // the next sync.
                displayingBlessing = updatingBlessing = softLimit;
            }
        }
    }
    
    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        ClearData();
        ChapelPayload.Instance.AllHospitalDemolishedEvent -= OnAllHospitalDemolishedHandler;
        ChapelPayload.Instance.HospitalCapacityChangeEvent -= OnRefreshDataHandler;
        ChapelPayload.Instance.StrongholdLevelChangedEvent -= OnRefreshDataHandler;
        // The tick source is unsubscribed only while IsAvailable reports it still exists.
        if(Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= SecondUpdate;
    }
    
    private void OnRefreshDataHandler()
    {
        ClearData();
        InitData();
        InitDataList();    
        InitSlotItems();
        UpdateUI();
    }

    /// <summary>
    /// Rows are detached, hidden and unsubscribed before Destroy, which Unity defers to the end of
    /// the frame, so the grid and handlers stop seeing them at once.
    /// </summary>
    private void ClearData()
    {
        for (int i = 0; i < renderList.Count; i++)
        {
            renderList[i].transform.parent = null;
            renderList[i].gameObject.SetActive(false);
            renderList[i].onValueChanged -= OnUnitRenderCountChanged;
            renderList[i].onTroopDismissed -= OnTroopDismissedHandler;
            
            Destroy(renderList[i].gameObject);
        }
        renderList.Clear();
    }

    private void UpdateUI()
    {
        UpdateStaticUI();
        UpdateSoldierSoulProgress();
        UpdateBlessingInfo();
        RefreshRightPart();
    }
    
    private void UpdateSoldierSoulProgress()
    {
        long count = ChapelPayload.Instance.CurrentChapelCount;
        long capacity = ChapelPayload.Instance.ChapelCapacity;
        resurgenceDes.text = Utils.XLAT(RESURGENCE_DES);
        soldierSoulValue.text = string.Format("{0}/{1}", count.ToString(), capacity.ToString());
        // The slider is left unchanged when capacity is 0, avoiding a division by zero.
        if (capacity != 0)
        {
            soldierSlider.value = count / ((float) capacity);
        }
        BuilderFactory.Instance.HandyBuild(soldierSoulImage, SOLDIER_IMAGE, null);
    }
    
    private void UpdateBlessingInfo()
    {
        // The shown blessing is floored, e.g. 57.9 displays as 57.
        long curBless = Utils.FloorToLong(displayingBlessing);
        long maxBless = softLimit;
        blessValue.text = string.Format("{0}/{1}", curBless.ToString(), maxBless.ToString());
    }

    /// <summary>
    /// Cost is the sum of selected count times each unit's Blessing, skipping units without
    /// statistics, rounded up. Example: 3 units at 1.5 and 2 units at 4 give ceil(12.5) = 13.
    /// </summary>
    private void RefreshRightPart()
    {
        float iBless = 0f;
        long quantity = 0;
        long trops = 0; 

        Unit_StatisticsInfo troopStatsData;

        for (int i = 0; i < dataList.Count; i++)
        {
            troopStatsData = ConfigManager.inst.DB_Unit_Statistics.GetData(dataList[i].ID);

            if (troopStatsData != null)
            {
                iBless += dataList[i].current * troopStatsData.Blessing;
                quantity += dataList[i].current;
            }
        }

        selectedCount.text = quantity.ToString();

        consumeTotal = Mathf.CeilToInt(iBless);
        consumeCount.text = Utils.XLAT(CONSUME) +": " + consumeTotal.ToString();

        int sectionNum = ChapelPayload.Instance.CalSectionNum(softLimit - displayingBlessing);
        double velocity = ChapelPayload.Instance.CalVelocity(sectionNum);
        Dictionary<string ,string> m_Dic = new Dictionary<string, string>();
        // Rate shown per hour: per-second velocity times 3600, floored; 0 when the soft limit
        // exceeds the hard limit.
        string per =
            ChapelPayload.Instance.SoftLimitBiggerThanHardLimit ?  
                "0": 
                Utils.FloorToLong(velocity * 3600).ToString();
        m_Dic.Add("0", per);
        speed.text = Utils.XLAT("sanctum_grace_collected_status") + ScriptLocalization.GetWithPara("sanctum_minutes_counter_status", m_Dic, true);
        // When the cost exceeds the floored blessing, the gold price is the time needed to reach
        // the cost times gold per second, rounded up. Example: 1800 s at 120 gold per hour costs
        // 60. The price turns red when the player's gold is short.
        if (consumeTotal > Utils.FloorToLong(displayingBlessing))
        {
            consumeCount.color = Color.red;
            double reliveTime = ChapelPayload.Instance.CalReliveNeedTime(consumeTotal, updatingBlessing);
            float goldHour = ChapelPayload.Instance.GoldToResurgencePerHour / 3600f;
            long need = Utils.CeilToLong(reliveTime * goldHour);
            goldValue = need;
            goldPrice.text = need.ToString();
            if (PlayerData.inst.hostPlayer.Currency >= need)
                goldPrice.color = originalColor;
            else
                goldPrice.color = Color.red;
            goldReliveBtn.isEnabled = true;
            isBlessingEnough = false;
        }
        else
        {
            consumeCount.color = Color.white;
            goldPrice.text = "0";
            goldReliveBtn.isEnabled = false;
            isBlessingEnough = true;
        }

        // Revive stays disabled while nothing is selected.
        if (quantity == 0)
        {
            reliveBtn.isEnabled = false;
        }
        else
        {
            reliveBtn.isEnabled = true;
        }
    }

    private void UpdateStaticUI()
    {
        title.text = Utils.XLAT(TITLE);
        goldResurgence.text = Utils.XLAT(GOLD_RESURGENCE);
        resurgence.text = Utils.XLAT(RESURGENCE);
        des.text = Utils.XLAT(USE_DSE);
    }
    
    #endregion
    #region Events
    
    public void OnHelpBtnClicked()
    {
        ChapelTipDetailPopup.Parameter popParam = new ChapelTipDetailPopup.Parameter();
        // Values for the tip popup: base speed times 60 and the chapel speed for the current
        // section, each floored.
        popParam.totalSpeed = Utils.FloorToLong(ChapelPayload.Instance.CalBaseSpeed()*60);
        int index = ChapelPayload.Instance.CalSectionNum(softLimit - displayingBlessing);
        popParam.chapelSpeed = Utils.FloorToLong(ChapelPayload.Instance.CalChapelBaseSpeed(index));
        popParam.hospitalSpeed = Utils.FloorToLong(ChapelPayload.Instance.CalHospitalAffectedSpeed());
        popParam.focus = helpBtn;
        UIManager.inst.OpenPopup("Chapel/ChapelTipDetailPopup", popParam);
    }
    
    public void OnQueueAllBtnPressed()
    {
        // With no troops in the chapel, the button is only disabled; otherwise the selection flips
        // and rows and cost are refreshed.
        if (ChapelPayload.Instance.CurrentChapelCount > 0)
        {
            quickSelectBtn.isEnabled = true;
            if (!quickSelect)
            {
                SelectAll();
                quickSelect = true;
            }
            else
            {
                PreSelect();
                quickSelect = false;
            }
            UpdateSlotItems();
            RefreshRightPart();
        }
        else
        {
            quickSelectBtn.isEnabled = false;
        }
    }

    private void SelectAll()
    {
        for(int i = 0; i < dataList.Count; i++)
        {
            dataList[i].current = dataList[i].total;
        }
    }

    /// <summary>
    /// Greedy fill in list order: each unit takes as many as the remaining floored blessing pays
    /// for, capped at its total, then their rounded-up cost is subtracted. Example: blessing 10 and
    /// cost 3 with total 5 takes 3, leaving 1; a next unit costing 2 takes 0. Units without
    /// statistics keep their count.
    /// </summary>
    private void PreSelect()
    {
        long iHp = Utils.FloorToLong(displayingBlessing);
        Unit_StatisticsInfo dataStats;
        for (int i = 0; i < dataList.Count; i++)
        {
            dataStats = ConfigManager.inst.DB_Unit_Statistics.GetData(dataList[i].ID);

            if(dataStats != null && iHp >= 0)
            {
                long iCount = UnityEngine.Mathf.FloorToInt(iHp / dataStats.Blessing);
                if(iCount <= dataList[i].total)
                {
                    dataList[i].current = iCount;
                    iHp -= UnityEngine.Mathf.CeilToInt(dataStats.Blessing * iCount);
                }
                else
                {
                    dataList[i].current = dataList[i].total;
                    iHp -= UnityEngine.Mathf.CeilToInt(dataStats.Blessing * dataList[i].total);
                }
            }
        }
    }
    
    public void OnReliveBtnClicked()
    {
        // Sends at once when blessing covers the cost; otherwise asks for gold confirmation first.
        if (isBlessingEnough)
        {
            ExecuteReliveRequest();
        }
        else
        {
            OnInstantHealPressed();
        }
    }

    private void ExecuteReliveRequest()
    {
        // Sends every entry's selected count keyed by unit ID, zeros included; the callback closes
        // the dialog 0.1 s after any reply without checking success.
        MessageHub.inst.GetPortByAction("city:chapelReliveSpirit")
                .SendRequest (Utils.Hash(
                    "troops", CollectQueuedTroops()
                ), delegate(bool bSuccess, object data) {
                    Utils.ExecuteInSecs(0.1f, ()=>
                    {
                        UIManager.inst.CloseDlg();
                    });
                }, true);
    }

    void OnAllHospitalDemolishedHandler()
    {
        hasHospital = false;
    }
    
    /// <summary>
    /// Refuses with a toast when the soft limit exceeds the hard limit; otherwise recomputes the
    /// gold price as RefreshRightPart does and opens a confirmation whose confirm button sends the
    /// revive request.
    /// </summary>
    public void OnInstantHealPressed()
    {
        int blessingHardLimit = ChapelPayload.Instance.BlessingHardLimit;
        int blessingSoftLimit = ChapelPayload.Instance.BlessingSoftLimit;
        if (blessingSoftLimit > blessingHardLimit)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_no_hospital_no_revive"), null, 3f);
            return;
        }
        double fillTime = ChapelPayload.Instance.CalReliveNeedTime(consumeTotal, updatingBlessing);
        float goldSecond = ChapelPayload.Instance.GoldToResurgencePerHour / 3600f;
        long needGold = Utils.CeilToLong(fillTime * goldSecond);
        Dictionary<string, string> param = new Dictionary<string, string>(){{"0", needGold.ToString()}};
        string m_Description = ScriptLocalization.GetWithPara(BLESS_NOT_ENOUGH, param, true);
        UIManager.inst.OpenPopup("GoldConsumePopup", new GoldConsumePopup.Parameter()
        {
            confirmButtonClickEvent = () => {  HealInstan(); },
            description = m_Description,
            goldNum = needGold
        });
    }

    private void HealInstan()
    {
        ExecuteReliveRequest();
    }
    
    private System.Collections.Hashtable CollectQueuedTroops ()
    {
        Hashtable troops = new Hashtable();
        foreach (ChapelTroopInfo iterator in dataList) {
            troops[iterator.ID] = iterator.current;
        }

        return troops;
    }
    #endregion
    
}
