/*
 * Prices and launches the healing of the troops queued in a list that the hospital dialog owns and
 * keeps changing. Init stores that list and a queue-all callback, then SwitchStatus picks one of
 * two views. If the hospital has an action timer, the busy panel is shown; otherwise CalculateCost
 * sums resources, time and gold from each entry's healing count. CalculateCost also fills itemHT,
 * gold and the two shortage dictionaries that OnHealPressed hands to the shortage popup. Both heal
 * paths send "City:healTroops" with the ID-to-count table from CollectQueuedTroops; only the
 * instant one sets "instant" to true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Daydreamer.Utility.Trigger;
using I2.Loc;
using UI;
using UnityEngine;

public class HealActionPanel : MonoBehaviour
{
    public UILabel mFoodValue;
    public UILabel mWoodValue;
    public UILabel mOreValue;
    public UILabel mSilverValue;
    public UILabel selectedCount;

    public GameObject healingGameobject;
    public GameObject toHealGameobject;
    public HealBusyPanel busyPanel;

    public UIButton queueBtn;
    public UIButton instantBtn;
    public UIButton normalBtn;

    public UILabel instantLabel;
    public UILabel normalLabel;

    /// <summary>
    /// The same list object the dialog and each row hold, so every sum here reads the current
    /// healing counts. It stays null until Init runs.
    /// </summary>
    private List<HealTroopInfo> healList;

    private Action OnQueueAllPressed;
    /// <summary>
    /// Set by CalculateCost: missing items, missing resources, the resource-only request table and
    /// its gold price. OnHealPressed passes all four to the shortage popup.
    /// </summary>
    Dictionary<string, long> m_lackitem = new Dictionary<string, long>(1);
    Dictionary<string, long> m_lackRes = new Dictionary<string, long>(4);
    Hashtable itemHT = new Hashtable();
    int gold = 0;
    /// <summary>
    /// Call Init again after any count change, since nothing here recalculates by itself.
    /// </summary>
    public void Init(List<HealTroopInfo> healList, Action OnQueueAllPressed)
    {
        this.healList = healList;
        this.OnQueueAllPressed = OnQueueAllPressed;

        SwitchStatus();
    }

    /// <summary>
    /// A non-null building means a heal is already running, so the busy panel replaces the cost
    /// view. The selected-count label is refreshed in both cases.
    /// </summary>
    private void SwitchStatus()
    {
        CityManager.BuildingItem BI = CityManager.inst.GetBuildingWithActionTimer("hospital");
        toHealGameobject.SetActive(BI == null);
        healingGameobject.SetActive(BI != null);

        if (BI != null)
        {
            busyPanel.Init();
        }
        else
        {
            CalculateCost();
        }

        selectedCount.text = CalcTotalQueuedTroops().ToString();
    }

    private void CalculateCost()
    {
        // calc and show resources
        double food = CalcTotalResourceCost(CityManager.ResourceTypes.FOOD);
        double wood = CalcTotalResourceCost(CityManager.ResourceTypes.WOOD);
        double silver = CalcTotalResourceCost(CityManager.ResourceTypes.SILVER);
        double ore = CalcTotalResourceCost(CityManager.ResourceTypes.ORE);

        UIUtils.FormatResourceRequireLabel(mFoodValue, food, DB.CityResourceInfo.ResourceType.FOOD);
        UIUtils.FormatResourceRequireLabel(mWoodValue, wood, DB.CityResourceInfo.ResourceType.WOOD);
        UIUtils.FormatResourceRequireLabel(mSilverValue, silver, DB.CityResourceInfo.ResourceType.SILVER);
        UIUtils.FormatResourceRequireLabel(mOreValue, ore, DB.CityResourceInfo.ResourceType.ORE);

        // calc and show heal time
        double time = CalcHealTime();

        // Heal time is summed in seconds and shown as a formatted duration.
        normalLabel.text = Utils.ConvertSecsToString(time);

        // check if this button could press
        instantBtn.isEnabled = normalBtn.isEnabled = (CalcTotalQueuedTroops() > 0);
        queueBtn.isEnabled = healList.Count > 0;

        itemHT.Clear();
        // The (int) casts drop fractions, so 12.9 seconds of heal time is priced as 12.
        itemHT.Add("time", (int)time);

        Hashtable resHT = new Hashtable();
        resHT.Add(ItemBag.ItemType.food, (int)food);
        resHT.Add(ItemBag.ItemType.wood, (int)wood);
        resHT.Add(ItemBag.ItemType.silver, (int)silver);
        resHT.Add(ItemBag.ItemType.ore, (int)ore);

        itemHT.Add("resources", resHT);

        // Gold price for skipping both time and resources. Its text is the number that
        // OnInstantHealPressed later reads back.
        int max_gold = ItemBag.CalculateCost(itemHT);
        instantLabel.text = max_gold.ToString();

        // With "time" removed, gold becomes the price of the missing resources alone. The lack
        // lists come from the same table, and itemHT keeps only the resources as requireRes.
        itemHT.Remove("time");
        gold = ItemBag.CalculateCost(itemHT);
        m_lackRes = ItemBag.CalculateLackResources(itemHT);
        m_lackitem = ItemBag.CalculateLackItems(itemHT);
    }

    public void OnQueueAllBtnPressed()
    {
        if (OnQueueAllPressed != null)
            OnQueueAllPressed();
    }

    /// <summary>
    /// The gold figure is parsed from instantLabel rather than recomputed, so CalculateCost must
    /// have run for the current list. The heal itself runs only from the popup's confirm button.
    /// </summary>
    public void OnInstantHealPressed()
    {
        int goldNum = 0;
        DB.DatabaseTools.UpdateData(instantLabel.text, ref goldNum);
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("num", goldNum.ToString());
        string description = ScriptLocalization.GetWithPara("confirm_gold_spend_heal_instant_desc", para, true);
        UIManager.inst.OpenPopup("GoldConsumePopup", new GoldConsumePopup.Parameter() { confirmButtonClickEvent = () => { HealInstan(); }, description = description, goldNum = goldNum });
        
    }

    /// <summary>
    /// The building ID comes from the currently selected building, while SendHealRequire looks the
    /// hospital up by type.
    /// </summary>
    private void HealInstan()
    {
        long buildingId = BuildingController.mSelectedBuildingItem.mID;

        MessageHub.inst.GetPortByAction("City:healTroops").SendRequest(Utils.Hash(
            "city_id", CityManager.inst.GetCityID(),
            "building_id", buildingId.ToString(),
            "troops", CollectQueuedTroops(),
            "instant", true
            ), (bool bSuccess, object data) =>
            {
                if (bSuccess)
                {
                    UIManager.inst.ShowBasicToast("toast_heal_timer_complete");
                }
                // The dialog closes 0.1 s after the reply whether or not it succeeded. The toast
                // appears only on success.
                Utils.ExecuteInSecs(0.1f, () => {
                    UIManager.inst.CloseDlg();
                });
            });
    }

    /// <summary>
    /// Maps each troop ID to its healing count, including zero counts. Because it uses the indexer,
    /// a repeated ID keeps its last count.
    /// </summary>
    private Hashtable CollectQueuedTroops()
    {
        Hashtable troops = new Hashtable();
        foreach (HealTroopInfo info in healList)
        {
            troops[info.ID] = info.healing;
        }
        return troops;
    }

    /// <summary>
    /// Costs are recalculated first so the shortage check matches the current counts. When
    /// resources or items are short, the popup can buy them with gold and then calls
    /// SendHealRequire with that amount.
    /// </summary>
    public void OnHealPressed()
    {
        CalculateCost();
        if((m_lackRes.Count > 0 || m_lackitem.Count > 0))
        {
            UIManager.inst.OpenPopup("BuildingResPopUp",new BuildingResPopUp.Parameter()
            {
                lackItem = m_lackitem,
                lackRes = m_lackRes,
                requireRes = itemHT,
                action = Utils.XLAT("id_uppercase_instant_heal"),
                gold = gold,
                buyResourCallBack = SendHealRequire,
                title = ScriptLocalization.Get("heal_notenoughresource_title",true),
                content = ScriptLocalization.Get("heal_notenoughresource_description",true)
            }); 
        }
        else
        {
            SendHealRequire();
        }

        
    }

    /// <summary>
    /// gold is the amount the shortage popup charges for missing resources, and 0 on the direct
    /// path. The request is refused with a toast when the player's currency is below it.
    /// </summary>
    private void SendHealRequire(long gold = 0)
    {
        if (PlayerData.inst.hostPlayer.Currency < gold)
        {
            string content = ScriptLocalization.Get("toast_gold_not_enough", true);
            UIManager.inst.toast.Show(content, null, 3);
            return;
        }
        long buildingId = CityManager.inst.GetBuildingFromType("hospital").mID;

        MessageHub.inst.GetPortByAction("City:healTroops").SendRequest(Utils.Hash(
             "city_id", CityManager.inst.GetCityID(),
             "building_id", buildingId.ToString(),
             "troops", CollectQueuedTroops(),
             "gold", gold,
             "instant", false
             ), (bool bSuccess, object data) =>
             {
                 // Only a failure closes here. On success the dialog closes when HospitalHealDlg
                 // sees the new healing job.
                 if (!bSuccess)
                 {
                     UIManager.inst.CloseDlg();
                 }
             });
    }

    /// <summary>
    /// Each troop type adds healing × Heal_Time, adjusted by the benefit rules under
    /// HEAL_TIME_CAL_LEY. For example, 10 troops at 30 s give 300 s before benefits.
    /// </summary>
    private double CalcHealTime()
    {
        double time = 0;
        foreach (HealTroopInfo info in healList)
        {
            Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID);
            time += ConfigManager.inst.DB_BenefitCalc.GetFinalData(info.healing * data.Heal_Time, data.HEAL_TIME_CAL_LEY);
        }
        return time;
    }

    private long CalcTotalQueuedTroops()
    {
        long total = 0;
        foreach (HealTroopInfo info in healList)
        {
            total += info.healing;
        }
        return total;
    }

    /// <summary>
    /// Troop types with no statistics record are skipped. For example, 3 troops with return 0.5 and
    /// blessing 2 add 3.0, and the total is floored.
    /// </summary>
    private long CalcBlessing()
    {
        float blessing = 0;
        foreach (HealTroopInfo info in healList)
        {
            Unit_StatisticsInfo troopInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID);
            if (troopInfo != null)
            {
                blessing += troopInfo.Healing_Return_Blessing * troopInfo.Blessing * info.healing;
            }
        }
        return Mathf.FloorToInt(blessing);
    }

    /// <summary>
    /// Multiplies each entry's healing count by its per-unit cost for the requested resource; a
    /// resource type not listed in the switch gives 0. For example, 20 troops at 1.5 food give 30
    /// food.
    /// </summary>
    private double CalcTotalResourceCost(CityManager.ResourceTypes resType, string excludeTroop = null)
    {
        double res = 0;

        foreach (HealTroopInfo info in healList)
        {
            switch (resType)
            {
                case CityManager.ResourceTypes.FOOD:
                    res += info.healing * ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID).Heal_Food_Benifit;
                    break;
                case CityManager.ResourceTypes.WOOD:
                    res += info.healing * ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID).Heal_Wood_Benifit;
                    break;
                case CityManager.ResourceTypes.SILVER:
                    res += info.healing * ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID).Heal_Silver_Benifit;
                    break;
                case CityManager.ResourceTypes.ORE:
                    res += info.healing * ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID).Heal_Ore_Benifit;
                    break;
            }
        }

        return res;
    }
}
