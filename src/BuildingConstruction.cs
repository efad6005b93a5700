/*
 * Runs the dialog for building something new on a plot or upgrading an existing building. It shows
 * the target and current level, the build time, the instant-build gold cost, the unmet
 * requirements and the rewards gained. OnOpen stores the building id, target level and plot.
 * OnShow subscribes to city-map, job and benefit changes and calls Init, which recomputes costs
 * from the building config and rebuilds the requirement and reward rows through AddRequirement and
 * AddRewards. Those rows are clones of template widgets, stacked downward by AdjustHeight from a
 * running Y that ResetData restores, and tracked in _requirements so the next rebuild destroys
 * them. The Build, instant-build, speed-up and get-more handlers read the state Init leaves behind
 * (speedTime, gold, the lack tables, itemLackCannotBuy) to open popups or start construction, and
 * OnHide removes the preview and each handler OnShow added.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using I2.Loc;
using UI;
using DB;

public class BuildingConstruction : UI.Dialog
{
    /// <summary>
    /// Zoom distance passed to FocusConstructionBuilding when upgrading any building whose type is
    /// not "stronghold".
    /// </summary>
    [UnityEngine.TooltipAttribute("The build zoom distance")]
    public float zoomFocusDis = 0.8f;

    /// <summary>
    /// Zoom distance used in place of zoomFocusDis when the selected building's type is
    /// "stronghold".
    /// </summary>
    public float strongholdZoomFocusDis = 0.8f;

    /// <summary>
    /// Picks which template row AddRequirement clones and how it formats the amount/need text and
    /// the satisfied state.
    /// </summary>
    public enum Requirement
    {
        NONE = 0,
        FOOD,
        WOOD,
        SILVER,
        ORE,
        BUILDING,
        ITEM,
        QUEUE,
        LIMIT
    }

    /// <summary>
    /// Picks the reward template AddRewards clones: HERO_XP and POWER show a plus-prefixed gain,
    /// and DEFAULT shows a property's previous value and its change.
    /// </summary>
    public enum Rewards
    {
        NONE = 0,
        HERO_XP,
        POWER,
        DEFAULT
    }

    /// <summary>
    /// Read by OnOpen: buildingid and tarLevel select the BuildingInfo row to build, and targetPlot
    /// supplies the slot for a new building and the position of its preview.
    /// </summary>
    public class Parameter : UI.Dialog.DialogParameter
    {
        public string buildingid;
        public long tarLevel;
        public GameObject targetPlot;
    }

    public UITexture mBuildingIcon;
    public UILabel mTargetLevel;
    public UILabel mCurLevel;
    public UILabel mConstructionTimeBoost;
    public UILabel mInstantBuildValue;
    public UILabel mDialogTitle;
    public UILabel msmallTitle;

    /// <summary>
    /// Template rows that AddRequirement and AddRewards clone under each template's own parent;
    /// each clone is activated and positioned, and the template is only read.
    /// </summary>
    public GameObject mQueueFullReqBtn;
    public GameObject mBuildingReqBtn;
    public GameObject mWoodReqBtn;
    public GameObject mFoodReqBtn;
    public GameObject mSilverReqBtn;
    public GameObject mOreReqBtn;
    public GameObject mItemReqBtn;
    public GameObject mBuildLimitReqBtn;
    public GameObject mRewardHeader;
    public GameObject mRewardHeroXP;
    public GameObject mRewardPower;
    public GameObject mRewardDefault;

    public UIButton mBuildBtn;
    public UIButton mInstBuidBtn;
    public UILabel mBuildLabel;
    public UILabel mInstBuildLabel;

    /// <summary>
    /// SetDetails shows the priced instant button for a positive cost and this free variant
    /// otherwise, so only one of the pair is active at a time.
    /// </summary>
    public UILabel mInstBuildFreeLabel;
    public UILabel mInstBuildFreeValueLabel;
    public UIButton mInstBuildFreeBt;

    /// <summary>
    /// Init sets this background's width and alpha depending on whether the target plot sits under
    /// a SuperPlotController.
    /// </summary>
    public UIWidget dynaBG;

    /// <summary>
    /// Hidden by OnQueueSpeedUpClosed, which OnQueueSpeedUpConfirmed calls before acting.
    /// </summary>
    public GameObject mQueueSpeedupPopup;

    /// <summary>
    /// Scrolled back to its start position on every Init that finds the target config.
    /// </summary>
    public UIScrollView sv;

    /// <summary>
    /// Given the target BuildingInfo, a reward row and a changed-benefit flag after each shown
    /// benefit and once more at the end of Init.
    /// </summary>
    public ConstructionInfoComponent consructionInfo;

    /// <summary>
    /// Every row cloned by AddRequirement and AddRewards, so that ResetData can destroy them before
    /// the next rebuild.
    /// </summary>
    List<GameObject> _requirements = new List<GameObject>();

    string _buildingClass = string.Empty;

    GameObject _targetPlot;
    Action _onFinished;

    /// <summary>
    /// Local Y of the next row's top edge. AdjustHeight lowers it by each placed row's height,
    /// ResetData resets it to the queue template's top, and Init moves it to the default reward
    /// template before adding property rows.
    /// </summary>
    float _requirementsY;
    float _rewardsY;
    /// <summary>
    /// Instant cost copied in SetDetails and compared with the player's currency by
    /// InstantSpendGold.
    /// </summary>
    int _instBuildAmount;

    /// <summary>
    /// Cleared by SetDetails and set by SetQueueFull, which Init calls after SetDetails once the
    /// queue row is added.
    /// </summary>
    bool bQueueIsFull = false;

    CityManager.BuildingItem _buildingItem;

    /// <summary>
    /// Shortfall tables handed to BuildingResPopUp and cleared at each Init. m_lackRes is keyed by
    /// icon path and receives both resource and item shortfalls; Dictionary.Add throws if one
    /// rebuild records the same icon twice.
    /// </summary>
    Dictionary<string, long> m_lackitem = new Dictionary<string, long>(1);

    Dictionary<string, long> m_lackRes = new Dictionary<string, long>(4);
    /// <summary>
    /// Build time in seconds after benefits, set by Init. It is tested against and used to extend
    /// the build queue, and it is passed to UpgradeBuilding and CreateBuilding.
    /// </summary>
    private double speedTime;
    /// <summary>
    /// Gold price of the resources and items alone, without time, computed by Init for
    /// BuildingResPopUp.
    /// </summary>
    private int gold;
    /// <summary>
    /// Last BuildingResPopUp opened, kept so that OnBenefitChange can close it and reopen it with
    /// fresh figures.
    /// </summary>
    UI.Popup resPopUp;

    /// <summary>
    /// Cost table filled by Init with time, resources and items entries. The time entry is removed
    /// once the instant cost is priced, so BuildingResPopUp receives resources and items only.
    /// </summary>
    System.Collections.Hashtable requireHT = new System.Collections.Hashtable();

    /// <summary>
    /// Non-shop item the player lacks, set by BuildItemRequirement and cleared by ResetData. While
    /// it is non-null, Build and instant build open UseItemCannotGoldPopup instead of building, and
    /// only the last such item is kept.
    /// </summary>
    private ItemStaticInfo itemLackCannotBuy = null;
    private int itemLackNeedValue = 0;
    /// <summary>
    /// Instant cost including the remaining time, set by Init and shown by OnInstBuildPressed in
    /// the gold prompt.
    /// </summary>
    int instBuildAmount = 0; 
    /// <summary>
    /// Set by Init or BuildItemRequirement when any resource or item falls short, which sends
    /// OnBuildPressed through BuildingResPopUp before building.
    /// </summary>
    private bool bshowPopup;
    /// <summary>
    /// Building id and target level stored by OnOpen; Init looks up config for _level and, on
    /// upgrades, for _level - 1.
    /// </summary>
    private string _buildingid;
    private long _level;
    /// <summary>
    /// Filled by GetWillUnlockedHero.
    /// </summary>
    private List<LegendInfo> unlockLegends = new List<LegendInfo>();

    /// <summary>
    /// Fills the header labels and the instant-build buttons, stores the context the build handlers
    /// use, and then calls ResetData. Because ResetData destroys existing rows and resets the
    /// layout Y, rows must be added only after this call. The current level is shown as target
    /// minus one: a target of 5 shows 4, and a new building at level 1 shows 0.
    /// </summary>
    public void SetDetails(CityManager.BuildingItem buildingItem, string iconStr, long buildingLevel, double normalSeconds, double boostSeconds, int instBuildAmount, string buildingName, GameObject targetPlot, int iLevel, string buildingClass, Action onFinished)
    {
        _buildingItem = buildingItem;
        _targetPlot = targetPlot;
        _buildingClass = buildingClass;
        _onFinished = onFinished;
        _instBuildAmount = instBuildAmount;
        bQueueIsFull = false;

        mTargetLevel.text = buildingLevel.ToString();
        mCurLevel.text = (buildingLevel - 1).ToString();
        mConstructionTimeBoost.text = Utils.ConvertSecsToString(boostSeconds);
        // The two activations are complementary: a cost of 0 or below shows only the free button.
        NGUITools.SetActive(mInstBuidBtn.gameObject, instBuildAmount > 0);
        NGUITools.SetActive(mInstBuildFreeBt.gameObject, instBuildAmount <= 0);
        mInstantBuildValue.text = Utils.FormatThousands(instBuildAmount.ToString());
        mInstBuildFreeValueLabel.text = Utils.XLAT("id_uppercase_free");
        mDialogTitle.text = ScriptLocalization.Get(buildingName, true);
        msmallTitle.text = mDialogTitle.text;

        // Clearing last leaves the header text in place and starts row layout from the templates'
        // top.
        ResetData();
    }

    /// <summary>
    /// Only flags the state; the queue row itself is added by AddRequirement.
    /// </summary>
    public void SetQueueFull()
    {
        bQueueIsFull = true;
    }

    /// <summary>
    /// Clones the template for the requirement kind, places it with AdjustHeight, and wires its
    /// get-more button to ed alone. It then formats the row per kind and registers it in
    /// _requirements. Resource, building and item rows are satisfied when amount reaches need.
    /// Queue and limit rows are satisfied while amount is still below need, so 2 of 2 queues in use
    /// shows as full.
    /// </summary>
    public GameObject AddRequirement(Requirement requirement, string icon, string name, double amount, double need, 
                                    EventDelegate ed = null, double originNeed = 0)
    {
        GameObject prefab = null;
        switch (requirement)
        {
            case Requirement.FOOD:      prefab = NGUITools.AddChild(mFoodReqBtn.transform.parent.gameObject, mFoodReqBtn);                      break;
            case Requirement.WOOD:      prefab = NGUITools.AddChild(mWoodReqBtn.transform.parent.gameObject, mWoodReqBtn);                      break;
            case Requirement.SILVER:    prefab = NGUITools.AddChild(mSilverReqBtn.transform.parent.gameObject, mSilverReqBtn);                  break;
            case Requirement.ORE:       prefab = NGUITools.AddChild(mOreReqBtn.transform.parent.gameObject, mOreReqBtn);                        break;
            case Requirement.QUEUE:     prefab = NGUITools.AddChild(mQueueFullReqBtn.transform.parent.gameObject, mQueueFullReqBtn);            break;
            case Requirement.LIMIT:     prefab = NGUITools.AddChild(mBuildLimitReqBtn.transform.parent.gameObject, mBuildLimitReqBtn);               break;
            case Requirement.BUILDING:  prefab = NGUITools.AddChild(mBuildingReqBtn.transform.parent.gameObject, mBuildingReqBtn);                break;
            case Requirement.ITEM:      prefab = NGUITools.AddChild(mItemReqBtn.transform.parent.gameObject, mItemReqBtn);                      break;
        }

        prefab.SetActive(true);
        AdjustHeight(ref prefab);
        ConstructionRequirementBtn det = prefab.GetComponent<ConstructionRequirementBtn>();
        UIButton btn = det.mGetMoreBtn.GetComponent<UIButton>();
        // Drops any handlers the clone brought over from the template, so a press runs only ed.
        btn.onClick.Clear();
        if (ed != null)
        {
            btn.onClick.Add(ed);
        }

        switch (requirement)
        {
            case Requirement.FOOD:
            case Requirement.WOOD:
            case Requirement.SILVER:
            case Requirement.ORE:
                // originNeed is the base cost, so DecurateString can color need by whether
                // benefits lowered or raised it.
                det.SetDetails(icon, DecurateString(amount, need, originNeed), null, amount >= need, true);
                break;

            case Requirement.QUEUE:
                // Shows used/allowed queues. The state text reads QUEUE while a slot is free and
                // the localized queue-full text otherwise, and the button label follows
                // GetQueueRequireLabelString.
                det.SetDetails(icon, Utils.ConvertNumberToNormalString((long)amount) + "/" + Utils.ConvertNumberToNormalString((long)need), amount < need ? "QUEUE" : ScriptLocalization.Get("id_uppercase_queue_full", true), amount < need, true);
                det.SetLabel(GetQueueRequireLabelString());
                break;

            case Requirement.LIMIT:
                det.SetDetails(icon, Utils.ConvertNumberToNormalString((long)amount) + "/" + Utils.ConvertNumberToNormalString((long)need), amount < need ? "LIMIT" : "LIMIT FULL", amount < need, false);
                break;

            case Requirement.BUILDING:
                // amount is the player's highest level of that building; Init passes -1 when none
                // exists, which is below any positive need.
                det.SetDetails(icon, "LV." + need.ToString(), name, amount >= need, true);
                det.SetLabel(ScriptLocalization.Get("construction_requirements_go_to", true));
                break;
            case Requirement.ITEM:                
                long shopid = 0;
                // name carries the requirement id string, which UpdateData resolves into shopid.
                // That id is tried as a shop entry first and otherwise used directly as an item
                // id.
                DatabaseTools.UpdateData(name, ref shopid);
                ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopid);
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(shopInfo == null ? shopid : shopInfo.Item_InternalId);
                det.SetDetails(icon, amount.ToString() + "/" + need.ToString(),  Utils.XLAT(itemInfo.Loc_Name_Id), amount >= need, true);
                det.SetShopInfo(shopInfo);
                det.SetItemInfo(itemInfo);
                det.SetRequirement(amount, need);
                // The get-more label appears only when the player is short.
                if (amount < need)
                {
                    det.SetLabel(ScriptLocalization.Get("construction_requirements_get_more", true));
                }
                break;
        }

        _requirements.Add(prefab);
        return prefab;
    }

    /// <summary>
    /// Builds amount/need text with NGUI color tags, numbers formatted by
    /// ConvertNumberToNormalString. amount is red when below need, and need is green when below
    /// originNedd, red when above it and uncolored when equal. For example, amount 500, need 800
    /// and originNedd 1000 give a red 500 and a green 800. With originNedd left at 0, any positive
    /// need is red.
    /// </summary>
    string DecurateString(double amount, double need, double originNedd = 0)
    {
        string red = "[e71200]";
        string def = "[-]";
        string green = "[00ff00]";
        string needStr = "{0}{1}{2}/{3}{4}";

        string start1 = amount < need ? red : string.Empty;
        string str1 = Utils.ConvertNumberToNormalString((long)amount);
        string end1 = amount < need ? def : string.Empty;

        string start2 = string.Empty;
        if (need < originNedd)
        {
            start2 = green;
        }
        else if (need > originNedd)
        {
            start2 = red;
        }

        string str2 = Utils.ConvertNumberToNormalString((long)need);
        return string.Format(needStr, start1, str1, end1, start2, str2);
    }

    /// <summary>
    /// Centers the row half its height below the running Y, then lowers Y by the other half, so
    /// rows stack edge to edge. For example, Y 100 and height 60 put the row's center at 70 and the
    /// next top at 40. The height is an int, so an odd height of 61 moves Y by 30 twice.
    /// </summary>
    void AdjustHeight(ref GameObject prefab)
    {
        _requirementsY -= prefab.GetComponent<UIWidget>().height / 2;
        Utils.SetLPY(prefab, _requirementsY);
        _requirementsY -= prefab.GetComponent<UIWidget>().height / 2;
    }

    /// <summary>
    /// HERO_XP and POWER clone their templates and show "+" and the value of now. DEFAULT resolves
    /// name into a property id and shows before in grey, then the signed difference in green,
    /// either as an integer or as a percent of the value times 100. For example, before 0.25 and
    /// now 0.5 with Percent give 25% followed by +25%. When the property lookup yields null, no row
    /// is cloned and null is returned.
    /// </summary>
    public GameObject AddRewards(Rewards reward, string icon, string name, double now, double before)
    {
        GameObject prefab = null;

        switch (reward)
        {
            case Rewards.HERO_XP:
                prefab = NGUITools.AddChild(mRewardHeroXP.transform.parent.gameObject, mRewardHeroXP);
                prefab.SetActive(true);
                AdjustHeight(ref prefab);
                ConstructionRewardBtn det1 = prefab.GetComponent<ConstructionRewardBtn>();
                det1.SetDetails(null, "+" + Utils.ConvertNumberToNormalString((long)now), null);
                break;

            case Rewards.POWER:
                prefab = NGUITools.AddChild(mRewardPower.transform.parent.gameObject, mRewardPower);
                prefab.SetActive(true);
                AdjustHeight(ref prefab);
                ConstructionRewardBtn det2 = prefab.GetComponent<ConstructionRewardBtn>();
                det2.SetDetails(null, "+" + Utils.ConvertNumberToNormalString((long)now), null);
                break;

            case Rewards.DEFAULT:
                long id = 0;
                DatabaseTools.UpdateData(name, ref id);
                PropertyDefinition def = ConfigManager.inst.DB_Properties[id];
                if (def != null)
                {
                    prefab = NGUITools.AddChild(mRewardDefault.transform.parent.gameObject, mRewardDefault);
                    prefab.transform.localPosition = mRewardDefault.transform.localPosition;                    
                    prefab.SetActive(true);
                    AdjustHeight(ref prefab);
                    ConstructionRewardBtn det3 = prefab.GetComponent<ConstructionRewardBtn>();
                    // A drop shows "-" with the absolute difference, so the sign always comes from
                    // the comparison.
                    string cluster = now >= before ? "+" : "-";
                    if (def.Format == PropertyDefinition.FormatType.Integer)
                    {
                        det3.SetDetails(null,
                            "[B4B4B4]" + Utils.ConvertNumberToNormalString((long)before) + "[-]" +
                              "[54AE07]" + cluster + Utils.ConvertNumberToNormalString((long)Math.Abs(now - before)) + "[-]",
                             def.Name);
                    }
                    else if (def.Format == PropertyDefinition.FormatType.Percent)
                    {
                        det3.SetDetails(null,
                            "[B4B4B4]" + Utils.ConvertNumberToNormalString3(before * 100) + "%[-]" +
                              "[54AE07]" + cluster + Utils.ConvertNumberToNormalString3(Math.Abs(now - before) * 100) + "%[-]",
                             def.Name
                            );
                    }
                }
                break;
        }

        _requirements.Add(prefab);
        return prefab;
    }

    /// <summary>
    /// Destroys every tracked row, forgets the unbuyable item so that Init can detect it again, and
    /// resets the layout Y to the top edge of the queue template, where the first row is placed.
    /// </summary>
    public void ResetData()
    {
        itemLackCannotBuy = null;
        for (int i = _requirements.Count - 1; i >= 0; i--)
        {
            Destroy(_requirements[i]);
        }
        _requirements.Clear();

        _requirementsY = mQueueFullReqBtn.transform.localPosition.y + mQueueFullReqBtn.GetComponent<UIWidget>().height / 2;

        _rewardsY = mRewardHeroXP.transform.localPosition.y;
    }

    #region UI Callbacks

    /// <summary>
    /// Rows are destroyed before closing. The build paths also call this before they start
    /// construction.
    /// </summary>
    public void OnCloseBtnPressed()
    {
        ResetData();
        UIManager.inst.CloseDlg();
    }

    public void OnBackBtnPressed()
    {
        ResetData();
        UIManager.inst.BackToPreDlg();
    }

    /// <summary>
    /// Each get-more resource handler publishes the same event as clicking that resource on the
    /// city HUD.
    /// </summary>
    public void OnGetMoreFoodBtnPressed()
    {
        GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.FOOD);
    }

    public void OnGetMoreWoodBtnPressed()
    {
        GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.WOOD);
    }

    public void OnGetMoreSilverBtnPressed()
    {
        GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.SILVER);
    }

    public void OnGetMoreOreBtnPressed()
    {
        GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.ORE);
    }

    /// <summary>
    /// Finds the clicked row through the selected button's parent, so the get-more button must be a
    /// direct child of the ConstructionRequirementBtn object. Shop items open a buy popup whose
    /// success reruns Init. Other items open UseItemCannotGoldPopup with the needed count.
    /// </summary>
    public void GetMoreOfItemPressed()
    {
        ConstructionRequirementBtn det = UICamera.selectedObject.transform.parent.GetComponent<ConstructionRequirementBtn>();
        if (det.GetShopInfo() != null)
        {
            ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
            param.shop_id = det.GetShopInfo().internalId;
            param.type = ItemUseOrBuyPopup.Parameter.Type.BuyItem;
            param.onUseOrBuyCallBack = OnBuyCallBack;
            UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
        }
        else
        {
            UseItemCannotGoldPopup.Parameter param = new UseItemCannotGoldPopup.Parameter();
            ItemStaticInfo itemInfo = det.GetItemInfo();
            param.itemStaticInfo = itemInfo;
            param.btnText = Utils.XLAT("id_uppercase_get_more");
            param.needvalue = Convert.ToInt32(det.GetNeeded());
            param.contentText = itemInfo.LocDescription;
            param.titleText = Utils.XLAT("id_uppercase_insufficient_items");
            UIManager.inst.OpenPopup("UseItemCannotGoldPopup", param);
        }
    }

    /// <summary>
    /// Init rebuilds the rows, so the bought item's new count and the button states update.
    /// </summary>
    void OnBuyCallBack(bool success, object data)
    {
        if (success)
        {
            Init();
        }
    }

    private event Action gotobtnDelegate;
    public void OnGotoBtnPressed()
    {
        if(null!=gotobtnDelegate)
        {
            gotobtnDelegate();
        }
    }

    /// <summary>
    /// Wired to the queue row. When something is building, it prices only the time beyond the free
    /// speed-up allowance: 600 s left with 300 s free prices 300 s. If the allowance covers all of
    /// it, the timer bar's free button is pressed shortly afterwards instead. When nothing is
    /// building, it offers more queue time, buying the ceiling of the shortfall against speedTime
    /// divided by the item's Value, with a minimum of 1.
    /// </summary>
    public void OnSpeedUpBtnPressed()
    {
        if (CityManager.inst.GetBuildingsInFlux() >= 1)
        {
            CityManager.BuildingItem building = CityManager.inst.FindFreeBuildQueueFluxBuilding();
            GoldConsumePopup.Parameter data = new GoldConsumePopup.Parameter();
            Hashtable ccCostHT = new Hashtable();
            JobHandle job = JobManager.Instance.GetUnfinishedJob(building.mBuildingJobID);
            long leftTime = job.LeftTime();
            int freeTime = CityManager.inst.GetFreeSpeedUpTime();
            long needTime = leftTime - freeTime;

            if (needTime <= 0)
            {
                BuildingController ctl = CitadelSystem.inst.GetBuildControllerFromBuildingItem(building);
                CityTimerbar timerbar = ctl.transform.GetComponentInChildren<CityTimerbar>();

                if (null != timerbar)
                {
                    Utils.ExecuteInSecs(0.01f, () => { timerbar.OnFreeBtnPressed(); });
                }

                return;
            }

            ccCostHT.Add("time", needTime);
            int tgold = ItemBag.CalculateCost(ccCostHT);
            // The confirmation recomputes the price from the job's time at that moment rather than
            // reusing tgold.
            data.confirmButtonClickEvent = ConFirmCallBack;
            data.lefttime = leftTime;
            data.goldNum = tgold;
            data.freetime = freeTime;

            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("num", tgold.ToString());
            data.description = ScriptLocalization.GetWithPara("confirm_gold_spend_cooldown_instant_desc", para, true);
            UIManager.inst.OpenPopup("GoldConsumePopup", data);
        }
        else //get more build queue
        {
            ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData("shopitem_build_queue_middle");
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
            BuildQueueManager.Instance.GetMoreQueueTime(new BuildQueuePopup.Parameter()
            {
                showLimit = true,
                needTimeString = Utils.FormatTime((int)speedTime, false, false, true),
                remainTimeString = Utils.FormatTime(BuildQueueManager.Instance.GetRemainQueueTime(), false, false, true),
                buyCount = Mathf.Max(1, Mathf.CeilToInt(((int)speedTime - BuildQueueManager.Instance.GetRemainQueueTime()) / item.Value))
            });
        }
    }


    /// <summary>
    /// Takes the job of the building from FindFreeBuildQueueFluxBuilding, reprices its remaining
    /// time minus the free allowance and sends City:speedUpByGold. The request uses the job's
    /// server id, or the local job id when the server id is not positive. The reply needs no
    /// handling here. With no unfinished job, the building's timer bar free button is pressed
    /// instead.
    /// </summary>
    private void ConFirmCallBack()
    {
        CityManager.BuildingItem building = CityManager.inst.FindFreeBuildQueueFluxBuilding();

        if (null != building)
        {
            BuildingController ctl = CitadelSystem.inst.GetBuildControllerFromBuildingItem(building);

            JobHandle job = JobManager.Instance.GetUnfinishedJob(building.mBuildingJobID);

            if (job != null)
            {
                Hashtable goldTempHT = new Hashtable();
                long leftAmount = job.LeftTime();
                int freeTime = CityManager.inst.GetFreeSpeedUpTime();


                leftAmount -= freeTime;
                goldTempHT.Add("time", leftAmount);
                int gold = ItemBag.CalculateCost(goldTempHT);
                Hashtable hash = new Hashtable();
                long jobServerID = job.ServerJobID;
                if (jobServerID <= 0)
                {
                    jobServerID = building.mBuildingJobID;
                }
                hash.Add("job_id", jobServerID);
                hash.Add("gold", gold);
                RequestManager.inst.SendRequest("City:speedUpByGold", hash, new System.Action<bool, object>((ret, data) =>
                {
                    if (ret)
                    {

                    }
                }), true);

            }
            else
            {
                CityTimerbar timerbar = ctl.transform.transform.GetComponentInChildren<CityTimerbar>();
                if (null != timerbar)
                {
                    timerbar.OnFreeBtnPressed();
                }
            }
        }
        else
        {
            D.warn("No construction happening.");
        }
    }

    /// <summary>
    /// Follows the same branches as OnSpeedUpBtnPressed, so the label matches the action. It reads
    /// speed up when time remains after the free allowance, free when it does not, and get more
    /// when nothing is building.
    /// </summary>
    private string GetQueueRequireLabelString()
    {
        if (CityManager.inst.GetBuildingsInFlux() >= 1)
        {
            CityManager.BuildingItem building = CityManager.inst.FindFreeBuildQueueFluxBuilding();

            JobHandle job = JobManager.Instance.GetJob(building.mBuildingJobID);

            long leftTime = job.LeftTime();
            int freeTime = CityManager.inst.GetFreeSpeedUpTime();
            if (leftTime - freeTime > 0)
            {
                return ScriptLocalization.Get("id_uppercase_speedup", true);
            }
            else
            {
                return Utils.XLAT("id_uppercase_free");
            }
        }
        else
        {
            return Utils.XLAT("id_uppercase_get_more");
        }
    }

    /// <summary>
    /// Hides the panel, then presses the speed-up button on the timer bar of the building returned
    /// by FindShortestFluxBuilding.
    /// </summary>
    public void OnQueueSpeedUpConfirmed()
    {
        OnQueueSpeedUpClosed();

        CityManager.BuildingItem building = CityManager.inst.FindShortestFluxBuilding();

        if (null != building)
        {
            BuildingController ctl = CitadelSystem.inst.GetBuildControllerFromBuildingItem(building);
            CityTimerbar timerbar = ctl.transform.transform.GetComponentInChildren<CityTimerbar>();
            if (null != timerbar)
            {
                timerbar.OnSpeedUpBtnPressed();
            }
        }
        else
        {
            D.warn("No construction happening.");
        }
    }

    public void OnQueueSpeedUpClosed()
    {
        mQueueSpeedupPopup.SetActive(false);
    }

    /// <summary>
    /// Checks in a fixed order. A missing unbuyable item opens UseItemCannotGoldPopup. A queue that
    /// cannot fit speedTime opens the queue purchase. Any shortfall opens BuildingResPopUp, whose
    /// buy callback is NormalBuild. Only when all of these pass does NormalBuild(0) build directly.
    /// </summary>
    public void OnBuildPressed()
    {
        if (itemLackCannotBuy != null)
        {
            UseItemCannotGoldPopup.Parameter param = new UseItemCannotGoldPopup.Parameter();
            param.itemStaticInfo = itemLackCannotBuy;
            param.btnText = Utils.XLAT("id_uppercase_get_more");
            param.needvalue = itemLackNeedValue;
            param.contentText = itemLackCannotBuy.LocDescription;
            param.titleText = Utils.XLAT("id_uppercase_insufficient_items");
            UIManager.inst.OpenPopup("UseItemCannotGoldPopup", param);
        }
        else if (BuildQueueManager.Instance.IsBuildQueueFull(speedTime))
        {
            ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData("shopitem_build_queue_middle");
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
            BuildQueueManager.Instance.GetMoreQueueTime(new BuildQueuePopup.Parameter()
            {
                showLimit = true,
                needTimeString = Utils.FormatTime((int)speedTime, false, false, true),
                remainTimeString = Utils.FormatTime(BuildQueueManager.Instance.GetRemainQueueTime(), false, false, true),
                buyCount = Mathf.Max(1, Mathf.CeilToInt(((int)speedTime - BuildQueueManager.Instance.GetRemainQueueTime()) / item.Value))
            });
        }
        else
        {
            if (bshowPopup)
            {
                resPopUp = UIManager.inst.OpenPopup("BuildingResPopUp", new BuildingResPopUp.Parameter()
                {
                    lackItem = m_lackitem,
                    lackRes = m_lackRes,
                    action = mBuildLabel.text,
                    requireRes = requireHT,
                    gold = gold,
                    buyResourCallBack = NormalBuild,
                    title = ScriptLocalization.Get("construction_build_notenoughresource", true),
                    content = ScriptLocalization.Get("construction_build_notenoughresource_description", true)
                });
            }
            else
            {
                NormalBuild(0);
            }
        }      
    }

    /// <summary>
    /// gold is the extra gold the resource popup spends. If it exceeds the player's currency, the
    /// not-enough-gold tip is shown and nothing is built. Otherwise the dialog closes and either
    /// _buildingItem is upgraded or _buildingid is created on the plot's slot, with speedTime and
    /// gold passed along.
    /// </summary>
    private void NormalBuild(long gold = 0)
    {
        if(gold > PlayerData.inst.hostPlayer.Currency)
        {
            OperationTrace.TraceClickGetMoreButton(this.name);
            Utils.ShowNotEnoughGoldTip();
        }else
        {
            if ( _buildingItem != null)
            {
                OnCloseBtnPressed();
                CityManager.inst.UpgradeBuilding(_buildingItem.mID, false, speedTime,gold);
                Utils.FindClass<CitadelSystem>().OnCityMapClicked();
            }
            else
            {
                OnCloseBtnPressed();
                CityManager.inst.CreateBuilding(_buildingid, _targetPlot.GetComponent<CityPlotController>().SlotId, 0, false, speedTime,gold);
                Utils.FindClass<CitadelSystem>().OnCityMapClicked();
            }
        }
        

        // Plays on both branches, including when the gold check fails.
        AudioManager.Instance.PlaySound("sfx_building_begin", false);
    }
    
    /// <summary>
    /// A zero or negative instant cost skips the confirmation and builds instantly at once when no
    /// unbuyable item is missing.
    /// Otherwise the player confirms the gold spend, unless an unbuyable item is missing.
    /// </summary>
    public void OnInstBuildPressed()
    {
        if (instBuildAmount <= 0 && itemLackCannotBuy == null)
        {
            InstantSpendGold();
            return;
        }

        // instBuildAmount here is the field Init computed, including the time beyond the free
        // allowance.
        Dictionary<string, string> para = new Dictionary<string, string>()
        {
            { "num", instBuildAmount.ToString() },
        };
        string message = ScriptLocalization.GetWithPara("confirm_gold_spend_upgrade_instant_desc", para, true);

        if (itemLackCannotBuy != null)
        {
            UseItemCannotGoldPopup.Parameter param = new UseItemCannotGoldPopup.Parameter();
            param.itemStaticInfo = itemLackCannotBuy;
            param.btnText = Utils.XLAT("id_uppercase_get_more");
            param.needvalue = itemLackNeedValue;
            param.contentText = itemLackCannotBuy.LocDescription;
            param.titleText = Utils.XLAT("id_uppercase_insufficient_items");
            UIManager.inst.OpenPopup("UseItemCannotGoldPopup", param);
        }
        else
        {
            UIManager.inst.OpenPopup("GoldConsumePopup", new GoldConsumePopup.Parameter()
            {
                confirmButtonClickEvent = () =>
                {
                    // The confirmed action upgrades when SetDetails received a building item and
                    // otherwise creates the building on the target plot, in both cases with the
                    // instant flag set.
                    if (_buildingItem != null)
                    {
                        OnCloseBtnPressed();
                        CityManager.inst.UpgradeBuilding(_buildingItem.mID, true, 0);
                        Utils.FindClass<CitadelSystem>().OnCityMapClicked();
                    }
                    else
                    {
                        OnCloseBtnPressed();
                        CityManager.inst.CreateBuilding(_buildingid, _targetPlot.GetComponent<CityPlotController>().SlotId, 0, true, 0);
                        Utils.FindClass<CitadelSystem>().OnCityMapClicked();
                    }
                },
                description = message,
                goldNum = instBuildAmount
            });
        }
    }

    /// <summary>
    /// Reached from OnInstBuildPressed only when the cost is 0 or below. It compares the currency
    /// with _instBuildAmount and, when the player is short, publishes the gold HUD click instead of
    /// building.
    /// </summary>
    public void InstantSpendGold()
    {
        if (GameEngine.Instance.PlayerData.hostPlayer.Currency >= _instBuildAmount)
        {
            if (_buildingItem != null)
            {
                OnCloseBtnPressed();
                CityManager.inst.UpgradeBuilding(_buildingItem.mID, true, 0);
                Utils.FindClass<CitadelSystem>().OnCityMapClicked();
            }
            else
            {
                OnCloseBtnPressed();
                CityManager.inst.CreateBuilding(_buildingid, _targetPlot.GetComponent<CityPlotController>().SlotId, 0, true, 0);
                Utils.FindClass<CitadelSystem>().OnCityMapClicked();
            }
        }
        else
        {
            GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.GOLD);
        }
    }

    #endregion

    #region internal process

    /// <summary>
    /// Recomputes everything from config for _buildingid at _level and rebuilds all rows. It runs
    /// on show, after a purchase, and on city-map, benefit and job changes. It returns early,
    /// leaving the previous content, when the target config is missing or, for an upgrade, when the
    /// previous level's config or the selected building is missing.
    /// </summary>
    void Init()
    {
        if (null != this._targetPlot)
        {
            SuperPlotController spc = this._targetPlot.GetComponentInParent<SuperPlotController>();
            if (null != spc)
            {
                // Plots under a SuperPlotController get a narrower, opaque background; the others
                // get a wider, translucent one.
                dynaBG.width = 1712;
                dynaBG.alpha = 1;
            }
            else 
            {
                dynaBG.width = 3136;
                dynaBG.alpha = 146.0f / 255;
            }
        }

        BuildingInfo tarInfo = ConfigManager.inst.DB_Building.GetData(_buildingid, _level);

        if (null == tarInfo)
        {
            return;
        }

        sv.ResetPosition();

        BuildingInfo curInfo = null;
        string iconStr = tarInfo.Building_ImagePath;
        string iconLevelStr = "_l";
        // The icon level comes from _level + 1, and the name is built as path, "_l", level.
        int iconLevel = CityManager.inst.GetIconLevelFromBuildingLevel(_level + 1);
        string iconName = iconStr + iconLevelStr + iconLevel.ToString();

        // A level above 1 is treated as an upgrade, which needs the previous level's config for
        // the reward deltas and focuses the camera on the selected building.
        if (_level > 1)
        {
            mBuildLabel.text = Utils.XLAT("id_uppercase_upgrade");
            mInstBuildLabel.text = mInstBuildFreeLabel.text = Utils.XLAT("id_uppercase_instant_upgrade");
            curInfo = ConfigManager.inst.DB_Building.GetData(_buildingid, _level - 1);
            if (null == curInfo)
            {
                return;
            }
            if( null == BuildingController.mSelectedBuildingItem|| null == BuildingController.mSelectedBuildingController)
            {
                return ;
            }

            if ("stronghold" == BuildingController.mSelectedBuildingItem.mType)
            {
                CitadelSystem.inst.FocusConstructionBuilding(BuildingController.mSelectedBuildingController.gameObject, 
                                                             mBuildingIcon, this.strongholdZoomFocusDis);
            }
            else {
                CitadelSystem.inst.FocusConstructionBuilding(BuildingController.mSelectedBuildingController.gameObject, 
                                                             mBuildingIcon, this.zoomFocusDis);
            }
            mBuildingIcon.gameObject.SetActive(false);
        }
        else {            
            mBuildLabel.text =  Utils.XLAT("id_uppercase_build");
            mInstBuildFreeLabel.text = mInstBuildLabel.text = Utils.XLAT("id_uppercase_instant_build");
            mBuildingIcon.gameObject.SetActive(false);
        }
        

        // The tables are cleared before refilling, because BuildItemRequirement and the resource
        // checks only add to them.
        m_lackRes.Clear();
        m_lackitem.Clear();
        requireHT.Clear();

        int buildingQueue = CityManager.inst.GetBuildingsInFlux();
        System.Collections.Hashtable resourceHT = new System.Collections.Hashtable();
        // Costs use the benefit-adjusted Benefit values, while the base Food, Wood, Silver and Ore
        // values are kept for coloring only.
        resourceHT[ItemBag.ItemType.food] = tarInfo.BenefitFood;
        resourceHT[ItemBag.ItemType.wood] = tarInfo.BenefitWood;
        resourceHT[ItemBag.ItemType.silver] = tarInfo.BenefitSilver;
        resourceHT[ItemBag.ItemType.ore] = tarInfo.BenefitOre;
        System.Collections.Hashtable itemReqHT = new System.Collections.Hashtable();

        // Keyed by requirement id, so slots with the same id share one entry and the later value
        // wins.
        itemReqHT[tarInfo.Requirement_ID_1] = tarInfo.Requirement_Value_1;
        itemReqHT[tarInfo.Requirement_ID_2] = tarInfo.Requirement_Value_2;
        itemReqHT[tarInfo.Requirement_ID_3] = tarInfo.Requirement_Value_3;
        itemReqHT[tarInfo.Requirement_ID_4] = tarInfo.Requirement_Value_4;
        itemReqHT[tarInfo.Requirement_ID_5] = tarInfo.Requirement_Value_5;
        double buildTime = tarInfo.Build_Time;

        speedTime = ConfigManager.inst.DB_BenefitCalc.GetFinalData((int)buildTime, "calc_construction_time");

        //time the free speed up 
        int timeFreeTime = CityManager.inst.GetFreeSpeedUpTime();

        // The free speed-up allowance is deducted before pricing and the result floored at 0. For
        // example, speedTime 240 with 300 free prices no time at all.
        double leftSpeedTime = speedTime - timeFreeTime;
        if (leftSpeedTime <= 0)
        {
            leftSpeedTime = 0;
        }

        requireHT["time"] = leftSpeedTime;
        requireHT["resources"] = resourceHT;
        requireHT["items"] = itemReqHT;
        // The instant cost includes time. Removing time and pricing again gives the
        // resource-and-item gold used by the shortfall popup.
        instBuildAmount = ItemBag.CalculateCost(requireHT);

        //time the gold need 
        requireHT.Remove("time");
        gold = ItemBag.CalculateCost(requireHT);

        // SetDetails runs ResetData, so every row below is added to a cleared layout.
        SetDetails(BuildingController.mSelectedBuildingItem, iconName, 
                _level, buildTime, speedTime, instBuildAmount,
            tarInfo.Building_LOC_ID, _targetPlot, tarInfo.Building_Lvl, _buildingid, null);

        int maxQueue = BuildQueueManager.Instance.AllowedBuildQueue();

        bool bResOK = true;
        bool bReqOK = true;
        bshowPopup = false;

        GameObject prefab = null;

        bool bResourceEmpty = false;

        // The queue row appears once the number of buildings in progress reaches the allowed queue
        // count.
        if (buildingQueue >= maxQueue)
        {          
            prefab = AddRequirement(Requirement.QUEUE,
                "Texture/BuildingConstruction/item_speed_ups", null,
                       buildingQueue, maxQueue, new EventDelegate(OnSpeedUpBtnPressed), 0);

            SetQueueFull();
        }

        // Reaching PossibleMaxQueue disables Build and free instant build, but not the priced
        // instant button.
        if (buildingQueue >= BuildQueueManager.Instance.PossibleMaxQueue)
        {
            bResOK = false;
        }

        // Only a building-level shortfall returns false, so item shortfalls leave the buttons
        // enabled and raise bshowPopup instead. Slots 4 and 5 still add rows and record
        // shortfalls.
        if (BuildItemRequirement(tarInfo.Requirement_ID_1, tarInfo.Requirement_Value_1, ref bResourceEmpty) == false)
        {
            bResOK = false;
            bReqOK = false;
        }

        if (BuildItemRequirement(tarInfo.Requirement_ID_2, tarInfo.Requirement_Value_2, ref bResourceEmpty) == false)
        {
            bResOK = false;
            bReqOK = false;
        }

        if (BuildItemRequirement(tarInfo.Requirement_ID_3, tarInfo.Requirement_Value_3, ref bResourceEmpty) == false)
        {
            bResOK = false;
            bReqOK = false;
        }

        BuildItemRequirement(tarInfo.Requirement_ID_4, tarInfo.Requirement_Value_4, ref bResourceEmpty);

        BuildItemRequirement(tarInfo.Requirement_ID_5, tarInfo.Requirement_Value_5, ref bResourceEmpty);

        //res check
        DB.CityData pcd = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
        // A resource row appears only for a positive base cost. Shortfalls go into m_lackRes,
        // converted with Convert.ToInt32, which rounds.
        if (tarInfo.Food > 0)
        {
            string icon = "Texture/BuildingConstruction/food_icon";
            double amount = pcd.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD);
            prefab = AddRequirement(Requirement.FOOD, icon, null,
                amount, tarInfo.BenefitFood, new EventDelegate(OnGetMoreFoodBtnPressed), tarInfo.Food);

            if (amount < tarInfo.BenefitFood)
            {
                bshowPopup = true;
                m_lackRes.Add(icon, Convert.ToInt32(tarInfo.BenefitFood - amount));
            }
        }

        if (tarInfo.Wood > 0)
        {
            string icon = "Texture/BuildingConstruction/wood_icon";
            double amount = pcd.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.WOOD);
            prefab = AddRequirement(Requirement.WOOD, icon, null,
                amount, tarInfo.BenefitWood, new EventDelegate(OnGetMoreWoodBtnPressed), tarInfo.Wood);
            if (amount < tarInfo.BenefitWood)
            {
                bshowPopup = true;
                m_lackRes.Add(icon, Convert.ToInt32(tarInfo.BenefitWood - amount));
            }
        }

        if (tarInfo.Silver > 0)
        {
            string icon = "Texture/BuildingConstruction/silver_icon";
            double amount = pcd.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.SILVER);
            prefab = AddRequirement(Requirement.SILVER, icon, null,
                amount, tarInfo.BenefitSilver, new EventDelegate(OnGetMoreSilverBtnPressed), tarInfo.Silver);
            if (amount < tarInfo.BenefitSilver)
            {
                m_lackRes.Add(icon, Convert.ToInt32(tarInfo.BenefitSilver - amount));
                bshowPopup = true;
            }
        }

        if (tarInfo.Ore > 0)
        {
            string icon = "Texture/BuildingConstruction/ore_icon";
            double amount = pcd.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.ORE);
            prefab = AddRequirement(Requirement.ORE, icon, null,
                amount, tarInfo.BenefitOre, new EventDelegate(OnGetMoreOreBtnPressed), tarInfo.Ore);
            if (amount < tarInfo.BenefitOre)
            {
                m_lackRes.Add(icon, Convert.ToInt32(tarInfo.BenefitOre - amount));
                bshowPopup = true;
            }
        }

        //set button state
        mBuildBtn.isEnabled = bResOK;
        mInstBuildFreeBt.isEnabled = bResOK;
        mInstBuidBtn.isEnabled = bReqOK;

        //set rewards
        AdjustHeight(ref mRewardHeader);
        // For a new building at level 1, the previous values are 0, so the full amount is shown as
        // the gain.
        prefab = AddRewards(Rewards.HERO_XP, null, null, tarInfo.Hero_XP, _level > 1 ? curInfo.Hero_XP : 0);
        prefab = AddRewards(Rewards.POWER, null, null, tarInfo.Power, _level > 1 ? curInfo.Power : 0);
        // Property rows start at the default reward template's top, wherever the hero XP and power
        // rows ended.
        _requirementsY = mRewardDefault.transform.localPosition.y + mRewardDefault.GetComponent<UIWidget>().height / 2;

        // Records whether any shown benefit changes between levels; FeedContent gets the running
        // flag after each benefit.
        bool isDescPromoted  = false;
        if (tarInfo.Benefit_ID_1.Length > 0 && tarInfo.Benefit_Display_1)
        {
            var before = tarInfo.Benefit_Value_1;
            var now = _level > 1 ? curInfo.Benefit_Value_1 : 0;
            isDescPromoted |= (before != now);
            // Passed by position, the local before (target value) fills AddRewards's now and the
            // local now (current value) fills its before. The row therefore shows the current
            // value and the gain up to the target.
            prefab = AddRewards(Rewards.DEFAULT, null, tarInfo.Benefit_ID_1, before, now);
            consructionInfo.FeedContent(tarInfo, prefab,isDescPromoted);
        }
        if (tarInfo.Benefit_ID_2.Length > 0 && tarInfo.Benefit_Display_2)
        {
            var before = tarInfo.Benefit_Value_2;
            var now = _level > 1 ? curInfo.Benefit_Value_2 : 0;
            isDescPromoted |= (before != now);
            prefab = AddRewards(Rewards.DEFAULT, null, tarInfo.Benefit_ID_2, before, now);
            consructionInfo.FeedContent(tarInfo, prefab,isDescPromoted);
        }
        if (tarInfo.Benefit_ID_3.Length > 0 && tarInfo.Benefit_Display_3)
        {
            var before = tarInfo.Benefit_Value_3;
            var now = _level > 1 ? curInfo.Benefit_Value_3 : 0;
            isDescPromoted |= (before != now);
            prefab = AddRewards(Rewards.DEFAULT, null, tarInfo.Benefit_ID_3, before, now);
            consructionInfo.FeedContent(tarInfo, prefab,isDescPromoted);
        }
        if (tarInfo.Benefit_ID_4.Length > 0 && tarInfo.Benefit_Display_4)
        {
            var before = tarInfo.Benefit_Value_4;
            var now = _level > 1 ? curInfo.Benefit_Value_4 : 0;
            isDescPromoted |= (before != now);
            prefab = AddRewards(Rewards.DEFAULT, null, tarInfo.Benefit_ID_4, before, now);
            consructionInfo.FeedContent(tarInfo, prefab,isDescPromoted);
        }
        // The final call passes the last row made, which is the power row when no benefit is
        // displayed.
        consructionInfo.FeedContent(tarInfo, prefab,isDescPromoted);
    }

    /// <summary>
    /// Handles one requirement slot and does nothing when reqValue is not positive. idStr is parsed
    /// as a number and tried as a shop entry, then as an item id; if it is neither, it is a
    /// building requirement. Item shortfalls are recorded but keep the result true. Only a building
    /// below the required level returns false.
    /// </summary>
    private bool BuildItemRequirement(string idStr, int reqValue, ref bool bResourceEmpty)
    {
        bool bResult = true;
        if (reqValue > 0)
        {
            long shopid = -1;
            // TryParse sets shopid to 0 when parsing fails, replacing the -1.
            long.TryParse(idStr, out shopid);

            //shop item
            if (ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopid) != null)
            {
                ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopid);
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
                long itemOwned = ItemBag.Instance.GetItemCount(shopInfo.Item_InternalId);
                int itemReg = reqValue;

                string icon = string.Format("Texture/ItemIcons/{0}", shopInfo.Image);
                GameObject prefab = AddRequirement(Requirement.ITEM, icon, idStr,
                                                    itemOwned, itemReg,
                                                    new EventDelegate(GetMoreOfItemPressed), 0);
                if (itemOwned < itemReg)
                {
                    bshowPopup = true;
                    // Shop items can be bought, so their shortfall goes only to the popup table
                    // and not to itemLackCannotBuy.
                    m_lackRes.Add(icon, itemReg - itemOwned);
                }
            }
            //item
            else if (ConfigManager.inst.DB_Items.GetItem(shopid) != null)
            {
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(shopid);
                long itemOwned = ItemBag.Instance.GetItemCount(itemInfo.internalId);
                int itemReg = reqValue;

                string icon = string.Format("Texture/ItemIcons/{0}", itemInfo.Image);
                GameObject prefab = AddRequirement(Requirement.ITEM, icon, idStr,
                                                    itemOwned, itemReg,
                                                    new EventDelegate(GetMoreOfItemPressed), 0);
                if (itemOwned < itemReg)
                {
                    if (itemLackCannotBuy != null)
                    {
                        D.warn("more than one item cannot buy lack");
                    }
                    // A later unbuyable shortfall replaces an earlier one, so only the last is
                    // offered in the get-more popup.
                    itemLackCannotBuy = itemInfo;
                    itemLackNeedValue = reqValue;

                    bshowPopup = true;
                    m_lackRes.Add(icon, itemReg - itemOwned);
                }
            }
            else
            {
                // Resolves idStr to a building config index and takes its type. It then loads the
                // row for the required level by the key type, "_", level, so reqValue 5 looks up
                // "<type>_5".
                string buildinClass = string.Empty;
                long data_index = 0;
                DatabaseTools.UpdateData(idStr, ref data_index);
                if (idStr != string.Empty && ConfigManager.inst.DB_Building.GetData(data_index) != null)
                    buildinClass = ConfigManager.inst.DB_Building.GetData(data_index).Type;
                
                BuildingInfo curInfo = ConfigManager.inst.DB_Building.GetData(buildinClass + "_" + reqValue.ToString());

                int curLevel = CityManager.inst.GetHighestBuildingLevelFor(buildinClass);
                int reqLevel = reqValue;
                
                GameObject prefab;

                string url = "Prefab/UI/BuildingPrefab/ui_"+curInfo.Building_ImagePath+"_l1";
                // When the player already has this building, the get-more link focuses it.
                // Otherwise it focuses a plot in zone "1" for a rural building or "2" for any
                // other. Both close the dialog, enable the camera boundary and hand serialized
                // JSON to LinkerHub.
                if (curLevel != -1)
                {
                    prefab = AddRequirement(Requirement.BUILDING, url, Utils.XLAT(curInfo.Building_LOC_ID)
                                                           , curLevel, reqLevel, new EventDelegate(() =>
                                                           {
                                                               UIManager.inst.cityCamera.UseBoundary = true;
                                                               OnCloseBtnPressed();

                                                               LPFocusBuilding content = new LPFocusBuilding();
                                                               // Replace strips every "_name" from the localization
                                                               // id, turning "x_name" into "x".
                                                               content.buildingType = curInfo.Building_LOC_ID.Replace("_name", string.Empty);

                                                               var strContent = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(content);

                                                               LinkerPara cp = new LinkerPara();
                                                               cp.classname = "LPFocusBuilding";
                                                               cp.content = strContent;

                                                               var str = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(cp);
                                                               LinkerHub.Instance.Distribute(str);
                                                           }), 0);
                }
                else
                {
                    prefab = AddRequirement(Requirement.BUILDING, url, Utils.XLAT(curInfo.Building_LOC_ID)
                                                           , curLevel, reqLevel, new EventDelegate(() =>
                                                           {
                                                               UIManager.inst.cityCamera.UseBoundary = true;
                                                               OnCloseBtnPressed();

                                                               LPFocusPlot content = new LPFocusPlot();
                                                               content.zone = "rural" == curInfo.City_Zone ? "1" : "2";
                                                               content.buildingType = curInfo.Type;

                                                               var strContent = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(content);

                                                               LinkerPara cp = new LinkerPara();
                                                               cp.classname = "LPFocusPlot";
                                                               cp.content = strContent;

                                                               var str = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(cp);
                                                               LinkerHub.Instance.Distribute(str);
                                                           }), 0);
                }

                if (curLevel < reqLevel)
                {
                    bResult = false;
                }
            }
        }
        return bResult;
    }

    /// <summary>
    /// Appends each legend whose first required building's config level equals _level. The list is
    /// not cleared first, so repeated calls add the same matches again.
    /// </summary>
    private void GetWillUnlockedHero()
    {
        List<LegendInfo> legends = ConfigManager.inst.DB_Legend.Legends;
        for (int i = 0; i < legends.Count; i++)
        {
            LegendInfo info = legends[i];
            BuildingInfo binfo = ConfigManager.inst.DB_Building.GetData(info.require.RequireBuildings()[0].internalID);
            if (binfo.Building_Lvl == this._level)
            {
                unlockLegends.Add(info);
            }
        }
    }

    /// <summary>
    /// Only a job that adds a build queue triggers a rebuild, since the queue count changes the
    /// queue row and the button states.
    /// </summary>
    void OnJobCreate(long jobID)
    {
        JobHandle handle = JobManager.Instance.GetJob(jobID);
        if (handle.GetJobEvent() == JobEvent.JOB_ONE_MORE_BUILD_QUEUE)
        {
            Init();
        }
    }
    #endregion

    #region override    
    /// <summary>
    /// Only stores the parameters; the content is built later by Init from OnShow.
    /// </summary>
    public override void OnOpen(UI.UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter param = orgParam as Parameter;
        _buildingid = param.buildingid;
        _level = param.tarLevel;
        _targetPlot = param.targetPlot;
    }

    /// <summary>
    /// Subscribes before building, so changes during display trigger Init. Each handler is removed
    /// in OnHide. A new building on a plot also gets a preview there before Init runs.
    /// </summary>
    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        DBManager.inst.DB_CityMap.onDataChanged += OnCityDataChange;
        CityManager.inst.onResourcesUpdated += OnResourcesUpdated;
        JobManager.Instance.OnJobCreated += OnJobCreate;
        JobManager.Instance.OnJobRemove += OnJobRemove;
        DBManager.inst.DB_Local_Benefit.onDataChanged += OnBenefitChange;


        if (null != _targetPlot)
        {
            CitadelSystem.inst.CreateBuildingPreview(_buildingid, _targetPlot.GetComponent<CityPlotController>().SlotId);
        }

        Init();
    }

    /// <summary>
    /// Rebuilds with the new benefits. If a resource popup was opened, it is closed and reopened
    /// with the recomputed tables and gold.
    /// </summary>
    void OnBenefitChange(string key)
    {
        Init();
        if(resPopUp!=null)
        {
            resPopUp.Close();

            resPopUp=UIManager.inst.OpenPopup("BuildingResPopUp", new BuildingResPopUp.Parameter()
            {
                lackItem = m_lackitem,
                lackRes = m_lackRes,
                action = mBuildLabel.text,
                requireRes = requireHT,
                gold = gold,
                buyResourCallBack = NormalBuild,
                title = ScriptLocalization.Get("construction_build_notenoughresource", true),
                content = ScriptLocalization.Get("construction_build_notenoughresource_description", true)
            });
        }
    }

    void OnResourcesUpdated(long food, long wood, long silver, long ore, long gold)
    {
    }

    /// <summary>
    /// Any city-map change rebuilds the dialog, since levels, queues and requirements may have
    /// moved.
    /// </summary>
    void OnCityDataChange(CityMapData obj)
    {
        Init();
    }

    /// <summary>
    /// Init is deferred to the end of the frame instead of running inside the removal callback.
    /// </summary>
    void OnJobRemove(long jobID)
    {
        Utils.ExecuteAtTheEndOfFrame(Init);
    }

    /// <summary>
    /// Removes the building preview and unsubscribes every handler OnShow added, so the hidden
    /// dialog no longer rebuilds.
    /// </summary>
    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        CitadelSystem.inst.DeleteBuildingPreview();
        DBManager.inst.DB_CityMap.onDataChanged -= OnCityDataChange;
        CityManager.inst.onResourcesUpdated -= OnResourcesUpdated;
        JobManager.Instance.OnJobCreated -= OnJobCreate;
        JobManager.Instance.OnJobRemove -= OnJobRemove;
        DBManager.inst.DB_Local_Benefit.onDataChanged -= OnBenefitChange;
    }

    #endregion
}
