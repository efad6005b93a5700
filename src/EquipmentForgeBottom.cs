/*
 * Drives the bottom panel of the forge dialog, which shows one of three states: a notice while the
 * forge building is under construction, a timer with its speed-up price while a forge job runs, or
 * the cost and buttons to forge the chosen scroll. Init picks the state and subscribes to job
 * creation and removal, which either rerun Init or close the dialog. ClearEvent runs at the start
 * of Init and in Dispose, so handlers are never added twice. ConfigBtns computes the requirements
 * once and caches both gold prices and the shortfalls that the button handlers use later.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class EquipmentForgeBottom : MonoBehaviour
{
    public GameObject forging;
    public GameObject normal;
    public GameObject hasEquipment;

    public TimerHUDUIItem timerHUDUIItem;

    public UIButton instantBtn;
    public UIButton normalBtn;
    public UILabel timeCost;
    public UILabel goldSpeedupLabel;
    public UILabel instantGoldLabel;
    public UILabel constructingLabel;
    public UILabel desLabel;
    public UITexture equipemntTextue;

    /// <summary>
    /// Shortfalls filled by ConfigBtns and handed to the resource popup; when both are empty, the
    /// normal forge is sent directly.
    /// </summary>
    private Dictionary<string, long> m_lackitem = new Dictionary<string, long>(1);
    private Dictionary<string, long> m_lackRes = new Dictionary<string, long> (4);
    /// <summary>
    /// Request description with "time", "resources" and "items" keys, shared by both price
    /// calculations and passed to the popup as the required resources.
    /// </summary>
    private Hashtable requireHT = new Hashtable();

    private long scrollID;
    private ConfigEquipmentScrollInfo scrollInfo;

    /// <summary>
    /// instantGold includes the forge time, while normalGold covers resources and items only; both
    /// are set in ConfigBtns.
    /// </summary>
    private int instantGold;
    private int normalGold;
  
    private BagType bagType;

    public void Dispose()
    {
        ClearEvent();
        BuilderFactory.Instance.Release(equipemntTextue);
    }

    void ClearEvent()
    {
        JobManager.Instance.OnJobCreated -= OnJobCreate;
        JobManager.Instance.OnJobRemove -= OnJobRemove;
        // The second-tick handler is only removed while the Oscillator is available.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= this.OnSecondHandler;
    }

    /// <summary>
    /// Hero and dragon knight bags use separate timer types; any other bag type falls through to
    /// TIMER_NONE.
    /// </summary>
    TimerType GetTimerType()
    {
        if (this.bagType == BagType.Hero)
        {
            return TimerType.TIMER_FORGE;
        }
        else if (this.bagType == BagType.DragonKnight)
        {
            return TimerType.TIMER_DK_FORGE;
        }
        return TimerType.TIMER_NONE;
    }

    /// <summary>
    /// Same mapping as GetTimerType, but for the job event used to find and match the forge job.
    /// </summary>
    JobEvent GetJobEvent()
    {
        if (this.bagType == BagType.Hero)
        {
            return JobEvent.JOB_FORGE;
        }
        else if (this.bagType == BagType.DragonKnight)
        {
            return JobEvent.JOB_DK_FORGE;
        }

        return JobEvent.JOB_UNKNOWN;
    }

    public void Init(BagType bagType, long scrollID)
    {
        // Removing the old handlers first keeps the later += from subscribing twice when job
        // events rerun Init.
        ClearEvent();
        this.scrollInfo = null;
        this.bagType = bagType;
        this.scrollID = scrollID;

        JobHandle forge = JobManager.Instance.GetSingleJobByClass(GetJobEvent());

        constructingLabel.gameObject.SetActive(false);
        // The construction check wins over a running forge job: while the building is being built,
        // all three panels are hidden and only the notice shows.
        if (EquipmentManager.Instance.IsForgeConstructing(this.bagType))
        {
            forging.SetActive(false);
            normal.SetActive(false);
            hasEquipment.SetActive(false);
            constructingLabel.gameObject.SetActive(true);
            constructingLabel.text = Utils.XLAT("forge_building_upgrade_tip");
        }
        else if (forge != null)
        {
            forging.SetActive(true);
            normal.SetActive(false);
            hasEquipment.SetActive(false);
            double leftTime = forge == null ? 0 : forge.LeftTime();
            double totalTime = forge == null ? 0 : forge.Duration();
            // Passed to the timer as mFreeTimeSecs; it is always zero here.
            double cost = 0;
           
            timerHUDUIItem.mJobID = forge.GetJobID();
            timerHUDUIItem.mFreeTimeSecs = cost;
            timerHUDUIItem.SetDetails("time_bar_forging", string.Empty, GetTimerType(), leftTime, totalTime, 1);
            // Clearing before adding keeps a single speed-up handler across repeated Init calls.
            timerHUDUIItem.speedUpBt.onClick.Clear();

            timerHUDUIItem.speedUpBt.onClick.Add(new EventDelegate(this.OnTimerSpeedUpBtnPressed));

            Oscillator.Instance.secondEvent += this.OnSecondHandler;
            // Called once directly so the price label is filled before the first tick arrives.
            OnSecondHandler(0);
            long equipmentID = 0;
            // The job payload carries the equipment id under "item_property_id"; it is parsed and
            // used to look up the name, quality color and image of the item being forged.
            DatabaseTools.UpdateData((forge.Data as Hashtable)["item_property_id"].ToString(), ref equipmentID);
            ConfigEquipmentMainInfo info = ConfigManager.inst.GetEquipmentMain(bagType).GetData(equipmentID);
            string name = Utils.GetColoredString(info.LocName, EquipmentConst.QULITY_COLOR_MAP[info.quality]);
            desLabel.text = string.Format(Utils.XLAT("forge_in_process_notice"), name);
            BuilderFactory.Instance.Build(equipemntTextue, info.ImagePath, null, true, false, true, string.Empty);
        }
        else
        {
            forging.SetActive(false);
            // A scrollID of 0 leaves scrollInfo null, which hides both the normal and the
            // has-equipment panels.
            if (this.scrollID !=0)
                this.scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetData(this.scrollID);

            if (this.scrollInfo == null)
            {
                hasEquipment.SetActive(false);
                normal.SetActive(false);
            }
            else
            {
                hasEquipment.SetActive(false);
                normal.SetActive(true);

                this.normalBtn.onClick.Clear();
                this.instantBtn.onClick.Clear();

                normalBtn.onClick.Add(new EventDelegate(this.OnNormalBtnClick));
                instantBtn.onClick.Add(new EventDelegate(this.OnInstBuildPressed));
                ConfigBtns();
            }
        }
        JobManager.Instance.OnJobCreated += OnJobCreate;
        JobManager.Instance.OnJobRemove += OnJobRemove;
    }

    /// <summary>
    /// When this bag's forge job is removed, the dialog closes; when a building construction job is
    /// removed, Init reruns so the construction check is evaluated again.
    /// </summary>
    void OnJobRemove(long jobId)
    {
        JobHandle job =  JobManager.Instance.GetJob(jobId);
        if (job.GetJobEvent() == GetJobEvent())
        {
            UIManager.inst.CloseDlg(null);
        }
        else if (job.GetJobEvent() == JobEvent.JOB_BUILDING_CONSTRUCTION)
        {
            Init(bagType, scrollID);
        }
    }

    void ConfigBtns()
    {
        this.requireHT.Clear();
        Hashtable resourceHt = new Hashtable();
        ConfigEquipmentPropertyInfo equipmentPropertyInfo = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(this.scrollInfo.equipmenID, 0);
        // Steel comes from the property row at enhance level 0, passed through the crafting steel
        // benefit and rounded up; for example, a final value of 120.2 becomes 121.
        int steelNum = Mathf.CeilToInt(ConfigManager.inst.DB_BenefitCalc.GetFinalData(equipmentPropertyInfo.steelValue, "calc_crafting_steel_cost"));
        resourceHt[ItemBag.ItemType.steel] = steelNum;
        Hashtable itemTable = new Hashtable();
        List<Materials.MaterialElement> listMaterials = this.scrollInfo.Materials.GetMaterials();

        for (int i = 0; i < listMaterials.Count; ++i)
        {
            ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(listMaterials[i].internalID);
            // Materials with no shop entry are left out of the item requirements, so they add
            // nothing to either price.
            if (shopInfo == null) continue;
            itemTable[shopInfo.internalId.ToString()] = listMaterials[i].amount;
        }
        float time = ConfigManager.inst.DB_BenefitCalc.GetFinalData(this.scrollInfo.forgeDuration, "calc_crafting_time");
        requireHT["time"] = time;
        requireHT["resources"] = resourceHt;
        requireHT["items"] = itemTable;
        // The instant price is computed with "time" still present. Removing it afterwards makes
        // normalGold and both shortfall checks cover only resources and items. Swapping this order
        // would drop the time cost from instantGold.
        instantGold = ItemBag.CalculateCost(requireHT);
        Utils.SetPriceToLabel(this.instantGoldLabel, instantGold);
        requireHT.Remove("time");
        normalGold = ItemBag.CalculateCost(requireHT);
        this.m_lackRes = ItemBag.CalculateLackResources(requireHT);
        this.m_lackitem = ItemBag.CalculateLackItems(requireHT);
        timeCost.text = Utils.FormatTime((int)time, false, false, true);

        // Both buttons are enabled and shown only while the player holds at least one of the
        // scroll item.
        instantBtn.isEnabled =  normalBtn.isEnabled = ItemBag.Instance.GetItemCount(scrollInfo.itemID) > 0;

        instantBtn.gameObject.SetActive(ItemBag.Instance.GetItemCount(scrollInfo.itemID) > 0);
        normalBtn.gameObject.SetActive(ItemBag.Instance.GetItemCount(scrollInfo.itemID) > 0);
    }

    /// <summary>
    /// On each tick the timer advances and the remaining time is repriced. A negative price is
    /// clamped to 0, and the label is yellow when the player's currency covers the price and red
    /// otherwise.
    /// </summary>
    void OnSecondHandler(int timeStamp)
    {
        timerHUDUIItem.OnUpdate (timeStamp);

        JobHandle job = JobManager.Instance.GetSingleJobByClass(GetJobEvent());

        long leftTime = job == null ? 0 : job.LeftTime();

        long price = ItemBag.CalculateCost(leftTime, 0);
        if (price < 0) price = 0;
        this.goldSpeedupLabel.text = Utils.FormatThousands(price.ToString());

        if (GameEngine.Instance.PlayerData.hostPlayer.Currency >= price)
            goldSpeedupLabel.color = Color.yellow;
        else
            goldSpeedupLabel.color = Color.red;
    }

    void OnNormalBtnClick()
    {
        // With any shortfall, the popup offers to buy it for normalGold and calls SendForgeRequest
        // with its result; otherwise the forge is sent with zero gold.
        if (m_lackRes.Count > 0 || m_lackitem.Count > 0)
        {
            UIManager.inst.OpenPopup("BuildingResPopUp",
                       new BuildingResPopUp.Parameter()
                       {
                           lackItem = m_lackitem,
                           lackRes = m_lackRes,
                           requireRes = requireHT,
                           action = Utils.XLAT("id_uppercase_forge"),
                           gold = normalGold,
                           buyResourCallBack = SendForgeRequest,
                           title = ScriptLocalization.Get("id_uppercase_not_enough_resources"),
                           content = ScriptLocalization.Get("forge_not_enough_resources_description")
                       });
        }
        else
        {
            SendForgeRequest(0);
        }
    }

    void SendForgeRequest(long result = 0)
    {
        // result is the gold to spend; if it exceeds the player's currency, the not-enough-gold
        // tip shows and no request is sent.
        if (result > GameEngine.Instance.PlayerData.hostPlayer.Currency)
        {
            OperationTrace.TraceClickGetMoreButton(name);
            Utils.ShowNotEnoughGoldTip();
            return;
        }
        // The false here, against true in OnInstantBtnClick, separates the normal request from the
        // instant one; on success the dialog closes.
        EquipmentManager.Instance.ForgeEquipment(bagType, this.scrollID, false, result, (bool ret, object data) =>
           {
               if (ret)
               {
                   UIManager.inst.CloseDlg(null);
               }
           });
    }

    /// <summary>
    /// Called from the confirmation popup opened by OnInstBuildPressed. On success, "equip_id" from
    /// the response selects the name and quality for the chat message, and "item_id" goes to the
    /// success popup.
    /// </summary>
    void OnInstantBtnClick()
    {
        EquipmentManager.Instance.ForgeEquipment(bagType, this.scrollID, true, instantGold, (bool ret, object data) =>
            {
                if (ret)
                {
                    Hashtable hashtable = data as Hashtable;
                    long equipmentID = Utils.TryParseLong(hashtable, "equip_id");
                    ConfigEquipmentMainInfo info = ConfigManager.inst.GetEquipmentMain(bagType).GetData(equipmentID);
                    // Hero and dragon knight forges post different chat messages.
                    if (bagType == BagType.Hero)
                        ChatMessageManager.SendForgeSuccessMessage(info.LocNameId, info.quality, equipmentID);
                    else
                        ChatMessageManager.SendForgeDKSuccessMessage(info.LocNameId, info.quality, equipmentID);
				UIManager.inst.OpenPopup("Equipment/EquipmentForgeSuccessfullyPopup", new EquipmentForgeSuccessfullyPopup.Parameter()
				                         {
					bagType = bagType,
					equipmenItemID = Utils.TryParseLong(hashtable,"item_id")
						});
                }
            });
         
    }

    void OnInstBuildPressed()
    {
        // instantGold is substituted for the "num" parameter of the confirmation text.
        Dictionary<string, string> param = new Dictionary<string, string>() { { "num", instantGold.ToString() } };
        string description = ScriptLocalization.GetWithPara("confirm_gold_spend_forge_instant_desc", param);

        UIManager.inst.OpenPopup("GoldConsumePopup",
            new GoldConsumePopup.Parameter { confirmButtonClickEvent = ()=>{ OnInstantBtnClick(); }, 
                description = description, 
                goldNum = instantGold });
    }

    /// <summary>
    /// Prices only the remaining time, looked up again at press time, and checks the player's
    /// currency before sending the speed-up request; success closes the dialog.
    /// </summary>
    void OnTimerSpeedUpBtnPressed()
    {
        JobHandle forge = JobManager.Instance.GetSingleJobByClass(GetJobEvent());
        if (forge != null)
        {
            Hashtable tb = new Hashtable();
            tb.Add("time", forge.LeftTime());
            int price = ItemBag.CalculateCost(tb);

            if (PlayerData.inst.hostPlayer.Currency < price)
            {
                string _msg = ScriptLocalization.Get("toast_gold_not_enough_speed_up");
                UIManager.inst.toast.Show(_msg);
                return;
            }

            Hashtable postData = new Hashtable();
            postData.Add("job_id", forge.GetJobID());
            postData.Add("gold", price);
            RequestManager.inst.SendRequest("City:speedUpByGold", postData, (bool ret, object data) =>
                {
                    if (ret)
                    {
                        UIManager.inst.CloseDlg(null);
                    }
                }, true);
        }
    }

    /// <summary>
    /// Any newly created job rebuilds the panel, so starting a forge switches it to the timer
    /// state.
    /// </summary>
    void OnJobCreate(long jobId)
    {
        Init(bagType, scrollID);
    }
}
