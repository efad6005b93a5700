/*
 * Lists the city's wounded troops, with a row each, and lets the player choose counts and start
 * healing. Init rebuilds healList from city data. If no heal is running, Init replaces the counts
 * with what current resources can pay for. FeedData then redraws the rows, re-inits the action
 * panel with the same list, locks rows during a heal and draws the hospital capacity. OnShow
 * subscribes to job, city, city map and resource events that re-run these steps, and OnHide
 * removes them all. The queue-all button toggles between healing every wounded troop and healing
 * the affordable amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using DB;
using Tacticsoft;
using Daydreamer.Utility.Trigger;

public class HospitalHealDlg : Dialog
{
    public HealUnitRender renderTemplate;
    public UIScrollView scrollView;
    public UIGrid grid;
    public HealActionPanel actionPanel;
    public UILabel capacityLabel;
    public UISlider capacitySlider;
    public GameObject emptyMessage;
    /// <summary>
    /// Rebuilt as a new list on every Init. The same instance goes to each row and to the action
    /// panel, which all change or read its healing counts.
    /// </summary>
    private List<HealTroopInfo> healList;
    private List<HealUnitRender> renders;
    /// <summary>
    /// True means every entry is set to its full total. Init clears it whenever it switches to
    /// affordable amounts, so the next queue-all press selects everything.
    /// </summary>
    private bool isInQueueAllState = true;

    public class Parameter : DialogParameter
    {
    }

    /// <summary>
    /// All these subscriptions are removed in Dispose when the dialog hides.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Init();
        MessageHub.inst.GetPortByAction("job_complete").AddEvent(OnJobCompleted);
        DBManager.inst.DB_CityMap.onDataChanged += OnCityMapDataChange;
        DBManager.inst.DB_City.onDataChanged += OnCityDataChanged;
        JobManager.Instance.OnJobRemove += JobManager_Instance_OnJobRemove;
        JobManager.Instance.OnJobCreated += JobManager_Instance_OnJobCreated;
        CityManager.inst.onResourcesUpdated += OnResourcesUpdated;
    }

    /// <summary>
    /// A resource change only recomputes costs. Counts already chosen are not re-fitted to the new
    /// resources.
    /// </summary>
    private void OnResourcesUpdated(long food, long wood, long silver, long ore, long gold)
    {
        actionPanel.Init(healList, OnQueueAllPressed);
    }

    private void OnCityDataChanged(long cityId)
    {
        if (cityId == PlayerData.inst.cityId)
        {
            Init();
        }
    }

    /// <summary>
    /// A new healing job means a heal request succeeded, so the dialog closes here.
    /// </summary>
    private void JobManager_Instance_OnJobCreated(long jobId)
    {
        JobHandle job = JobManager.Instance.GetJob(jobId);
        if (job)
        {
            JobEvent jobEvent = job.GetJobEvent();
            if (jobEvent == JobEvent.JOB_HEALING_TROOPS)
            {
                UIManager.inst.CloseDlg();
            }
        }
    }

    /// <summary>
    /// The job is looked up after removal and must still resolve for the list to rebuild.
    /// </summary>
    private void JobManager_Instance_OnJobRemove(long jobId)
    {
        JobHandle job = JobManager.Instance.GetJob(jobId);
        if (job)
        {
            JobEvent jobEvent = job.GetJobEvent();
            if (jobEvent == JobEvent.JOB_HEALING_TROOPS)
            {
                Init();
            }
        }
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        Dispose();
        base.OnHide(orgParam);
    }

    /// <summary>
    /// With a heal running, the counts stay as the server's healing counts. Otherwise they become
    /// the greedy affordable amounts from CalcCanHealAmount.
    /// </summary>
    void Init()
    {
        InitHealList();
        CityManager.BuildingItem BI = CityManager.inst.GetBuildingWithActionTimer("hospital");
        if (BI == null)
        {
            CalcCanHealAmount();
            isInQueueAllState = false;
        }
        FeedData();
    }


    /// <summary>
    /// A city map change redraws from the current list without rebuilding it, so chosen counts
    /// survive.
    /// </summary>
    private void OnCityMapDataChange(CityMapData obj)
    {
        FeedData();
    }
    /// <summary>
    /// event_type is parsed from its text form. Any event other than the healing one, or a missing
    /// key, is ignored.
    /// </summary>
    private void OnJobCompleted(System.Object result)
    {
        Hashtable decodedList = result as Hashtable;
        int eventType = 0;
        if (decodedList != null && decodedList.ContainsKey("event_type"))
        {
            if (int.TryParse(decodedList["event_type"].ToString(), out eventType) && eventType == (int)JobEvent.JOB_HEALING_TROOPS)
            {
                Init();
            }
        }
    }

    private void Dispose()
    {
        MessageHub.inst.GetPortByAction("job_complete").RemoveEvent(OnJobCompleted);
        DBManager.inst.DB_CityMap.onDataChanged -= OnCityMapDataChange;
        JobManager.Instance.OnJobRemove -= JobManager_Instance_OnJobRemove;
        JobManager.Instance.OnJobCreated -= JobManager_Instance_OnJobCreated;
        DBManager.inst.DB_City.onDataChanged -= OnCityDataChanged;
        CityManager.inst.onResourcesUpdated -= OnResourcesUpdated;
    }

    /// <summary>
    /// Order matters: DrawHealRenders creates the renders list that SwitchStatus then disables.
    /// </summary>
    private void FeedData()
    {
        DrawHealRenders();
        actionPanel.Init(healList, OnQueueAllPressed);
        SwitchStatus();
        DrawDapcity();
    }

    /// <summary>
    /// Current count is clamped to capacity. For example, 1200 wounded with a capacity of 1000 show
    /// "1000/1000" and a full slider.
    /// </summary>
    private void DrawDapcity()
    {
        CityData data = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        long curNum = data.hospitalTroops.totalTroopsCount;
        // Init slider
        int max_num = (int)DBManager.inst.DB_Local_Benefit.Get("prop_healing_capacity_base_value").total;
        long maxHealCapacity = ConfigManager.inst.DB_BenefitCalc.GetFinalData(max_num, "calc_healing_capacity");
        if (curNum > maxHealCapacity)
            curNum = maxHealCapacity;
        capacityLabel.text = string.Format("{0}/{1}", curNum, maxHealCapacity);
        capacitySlider.value = curNum / (float)maxHealCapacity;
    }

    /// <summary>
    /// Troop types with a total of 0 are left out. Sorting puts the highest tier first and, within
    /// a tier, lower Priority first; for example, tier 3 comes before tier 1.
    /// </summary>
    private void InitHealList()
    {
        healList = new List<HealTroopInfo>();

        CityData data = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        foreach (KeyValuePair<string, CityHealingTroopInfo> kvp in data.hospitalTroops.healingTroops)
        {
            if ((int)kvp.Value.totalCount > 0)
            {
                healList.Add(new HealTroopInfo(kvp.Key, (int)kvp.Value.totalCount, (int)kvp.Value.healingCount));
            }
        }

        healList.Sort(delegate (HealTroopInfo x, HealTroopInfo y)
        {
            var troop_x = ConfigManager.inst.DB_Unit_Statistics.GetData(x.ID);
            var troop_y =ConfigManager.inst.DB_Unit_Statistics.GetData(y.ID);
            if (troop_x.Troop_Tier == troop_y.Troop_Tier)
            {
                return troop_x.Priority.CompareTo(troop_y.Priority);
            }
            else
            {
                return troop_y.Troop_Tier.CompareTo(troop_x.Troop_Tier);
            }

        });
    }

    /// <summary>
    /// Old rows are destroyed and one row is created per entry. The grid repositions at the end of
    /// the frame, after the new children exist.
    /// </summary>
    private void DrawHealRenders()
    {
        UIUtils.CleanGrid(grid);
        renders = new List<HealUnitRender>();
        scrollView.ResetPosition();

        for (int i = 0; i < healList.Count; i++)
        {
            GameObject newRender = NGUITools.AddChild(grid.gameObject, renderTemplate.gameObject);
            newRender.SetActive(true);
            HealUnitRender render = newRender.GetComponent<HealUnitRender>();
            render.onValueChanged += OnUnitRenderCountChanged;
            render.Init(healList[i]);
            renders.Add(render);
        }
        Utils.ExecuteAtTheEndOfFrame(() =>
        {
            if (grid != null)
            {
                grid.Reposition();
            }
        });
        emptyMessage.SetActive(healList.Count == 0);
    }

    /// <summary>
    /// Rows are only ever disabled here. Re-enabling comes from FeedData rebuilding them as fresh
    /// rows.
    /// </summary>
    private void SwitchStatus()
    {
        CityManager.BuildingItem BI = CityManager.inst.GetBuildingWithActionTimer("hospital");
        if (BI != null)
        {
            foreach (HealUnitRender render in renders)
            {
                render.IsEnable = false;
            }
        }
    }

    private void OnUnitRenderCountChanged(HealUnitRender render)
    {
        actionPanel.Init(healList, OnQueueAllPressed);
    }

    #region action panel btns

    /// <summary>
    /// Toggles between full totals and affordable amounts, then redraws everything with the new
    /// counts.
    /// </summary>
    public void OnQueueAllPressed()
    {
        if (!isInQueueAllState)
        {
            CalcTotalHealAmount();
            isInQueueAllState = true;
        }
        else
        {
            CalcCanHealAmount();
            isInQueueAllState = false;
        }
        
        FeedData();
    }

    private void CalcTotalHealAmount()
    {
        for (int i = 0; i < healList.Count; i++)
        {
            healList[i].healing = healList[i].total;
        }
    }
    /// <summary>
    /// Returns the smallest of the five values.
    /// </summary>
    private long Min(long a, long b, long c, long d, long e)
    {
        long tmp = a;
        tmp = Math.Min(tmp, b);
        tmp = Math.Min(tmp, c);
        tmp = Math.Min(tmp, d);
        tmp = Math.Min(tmp, e);
        return tmp;
    }
    /// <summary>
    /// Greedy in list order, so higher tiers take resources first. Each type's count is capped by
    /// every resource it costs, and its cost is then deducted. For example, with 1000 food, a type
    /// costing 2 food with 300 wounded takes 300 and leaves 400. The next type, costing 5 with 200
    /// wounded, gets 80. A resource with zero cost never limits a type.
    /// </summary>
    private void CalcCanHealAmount()
    {
        CityData cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        // calculate resource exhausted amount
        long playerFood = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD);
        long playerWood = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.WOOD);
        long playerIron = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.ORE);
        long playerSilver = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER);
        // calculate troop exhausted amount
        for (int i = 0; i < healList.Count; i++)
        {
            string unitID = healList[i].ID;

            float food = ConfigManager.inst.DB_Unit_Statistics.GetData(unitID).Heal_Food_Benifit;
            float wood =ConfigManager.inst.DB_Unit_Statistics.GetData(unitID).Heal_Wood_Benifit;
            float iron =ConfigManager.inst.DB_Unit_Statistics.GetData(unitID).Heal_Ore_Benifit;
            float silver = ConfigManager.inst.DB_Unit_Statistics.GetData(unitID).Heal_Silver_Benifit;

            long healCount =  cityData.hospitalTroops.GetTotalCount(healList[i].ID);

            if (food > 0) healCount = Math.Min(healCount, (long)(playerFood / food));

            if (wood > 0) healCount = Math.Min(healCount, (long)(playerWood / wood));

            if (iron > 0) healCount = Math.Min(healCount, (long)(playerIron / iron));

            if (silver > 0) healCount = Math.Min(healCount, (long)(playerSilver / silver));

            playerFood -= (long)(healCount * ConfigManager.inst.DB_Unit_Statistics.GetData(unitID).Heal_Food_Benifit);
            playerWood -= (long)(healCount * ConfigManager.inst.DB_Unit_Statistics.GetData(unitID).Heal_Wood_Benifit);
            playerIron -= (long)(healCount * ConfigManager.inst.DB_Unit_Statistics.GetData(unitID).Heal_Ore_Benifit);
            playerSilver -= (long)(healCount * ConfigManager.inst.DB_Unit_Statistics.GetData(unitID).Heal_Silver_Benifit);

            healList[i].healing = (int)healCount;
        }
    }
    #endregion
}
