/*
 * Shows one research level, with its current and next-rank bonus, resource, building and
 * prerequisite-research requirements, rewards and a countdown while it runs, and lets the player
 * start it, finish it instantly, speed it up or cancel it. OnOpen resolves the TechLevel from the
 * passed id, and UpdateUI rebuilds the view and then calls UpdateResourceAndBtnStat. That method
 * recomputes the gold prices and the table that the not-enough-resources popup reads later. While
 * shown, the dialog follows research, resource and benefit changes, and a per-second tick
 * refreshes the timer and the speed-up price. Start and cancel requests go through the message
 * hub, and their callbacks either refresh or close the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using I2.Loc;

/// <summary>
/// Public fields are set on the dialog object. Private fields hold the selected tech level and the
/// prices and shortfalls from the latest refresh, which the button handlers and popups read later.
/// </summary>
public class ResearchDetailDlg : UI.Dialog {
    public class Parameter : UI.Dialog.DialogParameter {
        /// <summary>
        /// Id handed to ResearchManager.GetTechLevel in OnOpen to pick the level this dialog shows.
        /// </summary>
        public long techLevelInternalID;
    }

    /// <summary>
    /// Compared with the current research count, which is only ever 0 or 1, so any running research
    /// marks the queue full.
    /// </summary>
    private const int ALLOWED_QUEUE = 1;

    public UILabel mCurrentGold;
    public GameObject mBuildingInfoDlg;
    public UITexture researchIcon;
    public GameObject mCancelBuildPopup;
    public UILabel concelPanelContent;

    public UILabel currentBonus;
    public UILabel nextRank;
    public GameObject nextRankGameObject;
    public GameObject currentRankGameObject;
    public TimerHUDUIItem timerHUDUIItem;
    public GameObject timerGameObject;
    public UILabel speedUpGoldLabel;
    public UIScrollView requireScrollView;
    public UIScrollView rewardScrollView;
    private string _refName;
    private string _buildingName;
    private string _buildingIcon;
    private int _level;
    private TechLevel techLevel;
    /// <summary>
    /// Gold price to finish instantly. It is ItemBag.CalculateCost over the benefit-adjusted time
    /// and resources, recomputed on each UpdateResourceAndBtnStat.
    /// </summary>
    int instBuildAmount = 0;
    JobHandle currentJobHandle = null;
    public Vector3 nextRankGameObjectNormalPosition;

    public UILabel researchTimeTitle;
    public UILabel mGoldValue;
    /// <summary>
    /// Same calculation as instBuildAmount but without the time entry, so it prices only the
    /// resources. The resource popup offers it for a normal start.
    /// </summary>
    private int gold;
    private UI.Popup resPopUp;
    /// <summary>
    /// Set by StartResearch and read afterwards by GetResearchParam, StartResearchCallback and
    /// OnBenefitChange, so it always reflects the latest start attempt.
    /// </summary>
    private bool instant;
    /// <summary>
    /// After UpdateResourceAndBtnStat this holds only the "resources" entry, because "time" is
    /// removed. It is passed to the resource popup as requireRes.
    /// </summary>
    Hashtable itemHT = new Hashtable();

    private Dictionary<string, long> m_lackitem = new Dictionary<string, long>(1);
    /// <summary>
    /// Maps a resource icon path to the amount missing. It is refilled by UpdateUI, with an initial
    /// capacity of one slot per handled resource type.
    /// </summary>
    private Dictionary<string, long> m_lackRes = new Dictionary<string, long>(4);

    /// <summary>
    /// The cast gives null for any parameter that is not a ResearchDetailDlg.Parameter, and the
    /// next line reads it without a check.
    /// </summary>
    public override void OnOpen(UI.UIControler.UIParameter orgParam = null) {
        ResearchDetailDlg.Parameter prams = orgParam as ResearchDetailDlg.Parameter;
        this.techLevel = ResearchManager.inst.GetTechLevel(prams.techLevelInternalID);

        UpdateUI();
    }

    public override void OnShow(UI.UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);
        // Without a university the dialog closes with a toast before any handler is subscribed, so
        // nothing has to be undone in that case.
        if (CityManager.inst.GetBuildingsByType("university").Count < 1)
        {
            UI.UIManager.inst.CloseDlg();
            UI.UIManager.inst.toast.Show(Utils.XLAT("vip_tip_build_university_description"));
            return;
        }
        UpdateUI();
        // These subscriptions are removed in both OnHide and OnClose, keeping each show paired
        // with one set of handlers.
        DBManager.inst.DB_Research.onDataChanged += OnDataChange;
        CityManager.inst.onResourcesUpdated += OnResourcesUpdated;
        DBManager.inst.DB_Local_Benefit.onDataChanged += OnBenefitChange;
    }

    public override void OnClose(UI.UIControler.UIParameter orgParam) {
        base.OnClose(orgParam);
        // Stops the countdown coroutines and drops the per-second tick that UpdateUI may have
        // added, so no timer work runs while closed.
        timerHUDUIItem.StopAllCoroutines();
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        DBManager.inst.DB_Research.onDataChanged -= OnDataChange;
        CityManager.inst.onResourcesUpdated -= OnResourcesUpdated;
        DBManager.inst.DB_Local_Benefit.onDataChanged -= OnBenefitChange;
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        // Same teardown as OnClose, because a hidden dialog is not refreshed until OnShow
        // subscribes again.
        timerHUDUIItem.StopAllCoroutines();
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        DBManager.inst.DB_Research.onDataChanged -= OnDataChange;
        CityManager.inst.onResourcesUpdated -= OnResourcesUpdated;
        DBManager.inst.DB_Local_Benefit.onDataChanged -= OnBenefitChange;
    }

    public void OnCloseBtnClicked() {
        UI.UIManager.inst.CloseDlg();
    }

    public void OnBackBtnClicked() {
        UI.UIManager.inst.BackToPreDlg();
    }

    public void OnBuyGoldBtnPressed() {
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore();
    }

    private void OnResourcesUpdated(long food, long wood, long silver, long ore, long gold) {
        // Passes false so a live resource change does not scroll the requirement and reward lists
        // back to the top.
        UpdateResourceAndBtnStat(false);
    }

    /// <summary>
    /// Benefits change adjusted costs and research time, so prices are recomputed. If the resource
    /// popup is open, it is closed and reopened with the new numbers.
    /// </summary>
    private void OnBenefitChange(string key) {
        UpdateResourceAndBtnStat(false);
        if (resPopUp != null) {
            resPopUp.Close();
            // The price offered follows the last StartResearch call: the instant price if it was
            // instant, otherwise the resource-only price.
            int gold = instBuildAmount;
            if (!instant)
                gold = this.gold;
            resPopUp = UI.UIManager.inst.OpenPopup("BuildingResPopUp", new BuildingResPopUp.Parameter() {
                lackItem = m_lackitem,
                lackRes = m_lackRes,
                requireRes = itemHT,
                action = ScriptLocalization.Get("research_notenoughresource_tip"),
                gold = gold,
                buyResourCallBack = SendRequest,
                title = ScriptLocalization.Get("research_build_notenoughresource"),
                content = ScriptLocalization.Get("research_build_notenoughresource_description")
            });
        }
    }

    /// <summary>
    /// A change to another research id sends the player back to the previous dialog. A change to
    /// the shown level refreshes it, advancing to the next level of the same tech once it
    /// completes, or goes back if there is no next level.
    /// </summary>
    private void OnDataChange(long itemID) {
        if (techLevel != null && techLevel.InternalID == itemID) {
            if (techLevel.IsCompleted) {
                techLevel = ResearchManager.inst.NextTechLevelOfSameTech(techLevel);
            }
            if (techLevel != null) {
                timerHUDUIItem.StopAllCoroutines();
                if (Oscillator.IsAvailable)
                    Oscillator.Instance.secondEvent -= OnSecondHandler;
                // Stops the old timer, then uses Unity's Invoke to call UpdateUI by name half a
                // second later. UpdateUI subscribes the tick again if the job is still running.
                Invoke("UpdateUI", 0.5f);
            } else {
                UI.UIManager.inst.BackToPreDlg();
            }
        } else {
            UI.UIManager.inst.BackToPreDlg();
        }
    }

    /// <summary>
    /// Formats one effect value by its property type. For example, Percent 0.125 gives about 12.5%
    /// (spacing depends on culture), Seconds 30 gives "30s", Boolean gives "True" only above zero,
    /// and any other type rounds to a whole number, so 2.6 gives "3".
    /// </summary>
    public string FormattedModifier(PropertyDefinition.FormatType format, float Modifier) {
        if (format == PropertyDefinition.FormatType.Percent) {
            return string.Format("{0:P1}", Modifier);
        } else if (format == PropertyDefinition.FormatType.Seconds) {
            return string.Format("{0}s", Modifier);
        } else if (format == PropertyDefinition.FormatType.Boolean) {
            return string.Format("{0}", (Modifier > 0.0 ? true : false));
        } else {
            return string.Format("{0:0}", Modifier);
        }
    }

    public void UpdateUI() {
        // Guards the delayed Invoke from OnDataChange, which can arrive after the dialog has been
        // hidden.
        if (!this.gameObject.activeSelf)
            return;
        // A completed level is replaced by the next level of the same tech. When there is none,
        // the dialog closes.
        if (techLevel.IsCompleted) {
            techLevel = ResearchManager.inst.NextTechLevelOfSameTech(techLevel);
        }
        if (techLevel == null) {
            UI.UIManager.inst.CloseDlg();
            return;
        }
        mGoldValue.text = Utils.FormatThousands(GameEngine.Instance.PlayerData.hostPlayer.Currency.ToString());
        currentRankGameObject.SetActive(true);
        nextRankGameObject.SetActive(true);
        BuilderFactory.Instance.HandyBuild(researchIcon, techLevel.Tech.IconPath);
        // Only the first effect feeds the bonus labels. With no effects the labels keep their
        // previous text, and the current-rank block is hidden below.
        if (techLevel.Effects.Count > 0) {
            currentBonus.text = FormattedModifier(techLevel.Effects[0].Property.Format, ResearchManager.inst.CurrentBonus(techLevel));
            nextRank.text = FormattedModifier(techLevel.Effects[0].Property.Format, ResearchManager.inst.NextRank(techLevel));

        }

        researchTimeTitle.text = Utils.XLAT("prop_research_time_percent_name");
        if (techLevel.Effects.Count > 0)
            currentRankGameObject.SetActive(true);
        else
            currentRankGameObject.SetActive(false);

        // Cleared before refilling because Dictionary.Add throws on a duplicate icon key on the
        // next refresh.
        m_lackRes.Clear();
        m_lackitem.Clear();
        itemHT.Clear();
        int buildinginflux = CityManager.inst.GetBuildingsInFlux();
        System.Collections.Hashtable res = new System.Collections.Hashtable();
        DB.CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
        long currentRes = 0;
        int cost = 0;
        // Cost types other than food, wood, ore and silver are skipped. A shortfall is recorded
        // only when stored resources are below the benefit-adjusted cost.
        for (int i = 0; i < techLevel.Costs.Count; ++i) {
            switch (techLevel.Costs[i].Key) {
                case DB.CityResourceInfo.ResourceType.FOOD:
                    res[ItemBag.ItemType.food] = techLevel.Costs[i].Value;
                    string foodIcon = "Texture/BuildingConstruction/food_icon";
                    // currentRes holds the amount the city currently has, not the shortfall. The
                    // shortfall, cost - currentRes, is what goes into m_lackRes. For example, a
                    // cost of 1200 after benefits with 800 stored records a lack of 400.
                    currentRes = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD);
                    cost = techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value);
                    if (currentRes < cost) {
                        m_lackRes.Add(foodIcon, Convert.ToInt32(cost - currentRes));
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.WOOD:
                    res[ItemBag.ItemType.wood] = techLevel.Costs[i].Value;
                    string woodIcon = "Texture/BuildingConstruction/wood_icon";
                    currentRes = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.WOOD);
                    cost = techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value);
                    if (currentRes < cost) {
                        m_lackRes.Add(woodIcon, Convert.ToInt32(cost - currentRes));
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.ORE:
                    res[ItemBag.ItemType.ore] = techLevel.Costs[i].Value;
                    string oreIcon = "Texture/BuildingConstruction/ore_icon";
                    currentRes = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.ORE);
                    cost = techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value);
                    if (currentRes < cost) {
                        m_lackRes.Add(oreIcon, Convert.ToInt32(cost - currentRes));
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.SILVER:
                    res[ItemBag.ItemType.silver] = techLevel.Costs[i].Value;
                    string silverIcon = "Texture/BuildingConstruction/silver_icon";
                    currentRes = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.SILVER);
                    cost = techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value);
                    if (currentRes < cost) {
                        m_lackRes.Add(silverIcon, Convert.ToInt32(cost - currentRes));
                    }
                    break;
            }
        }

        Hashtable itemRequirement = new Hashtable();
        itemRequirement["resources"] = res;

        mCurrentGold.text = Utils.FormatThousands(PlayerData.inst.userData.currency.gold.ToString());

        // True resets both scroll views, because the requirement and reward rows are rebuilt.
        UpdateResourceAndBtnStat(true);

        // The countdown appears only for an InProgress level whose job JobManager still finds.
        // Otherwise the timer stays in its previous state.
        if (techLevel.State == TechLevel.ResearchState.InProgress) {

            long jobId = ResearchManager.inst.GetJobId(techLevel);
            currentJobHandle = JobManager.Instance.GetJob(jobId);
            if (currentJobHandle != null) {
                double time = currentJobHandle.LeftTime();
                double total = currentJobHandle.Duration();
                // No free time is offered, so the timer treats the whole remaining time as
                // payable.
                double free = 0;
                timerGameObject.SetActive(true);

                timerHUDUIItem.mJobID = jobId;
                timerHUDUIItem.mFreeTimeSecs = free;
                timerHUDUIItem.SetDetails("time_bar_researching", string.Empty,
                TimerType.TIMER_RESEARCH, time, total, 1, null, null);
                // Draws the timer once right away, instead of leaving it blank until the first
                // tick.
                timerHUDUIItem.OnUpdate(0);
                // Removing before adding keeps exactly one subscription across repeated UpdateUI
                // calls. Removing a handler that is not attached is a no-op for C# events.
                Oscillator.Instance.secondEvent -= OnSecondHandler;
                Oscillator.Instance.secondEvent += OnSecondHandler;
            }

        }
        else
            timerGameObject.SetActive(false);

        // Any refresh also closes the cancel confirmation panel.
        mCancelBuildPopup.SetActive(false);
    }

    /// <summary>
    /// Builds the benefit-adjusted cost table, skipping zero costs. It then derives both gold
    /// prices, fills the stats panel with requirement and reward rows, and sets the start buttons.
    /// Pass resetPosition false for live updates that should keep the scroll position.
    /// </summary>
    private void UpdateResourceAndBtnStat(bool resetPosition = true) {
        Hashtable res = new Hashtable();
        if (techLevel == null)
            return;
        for (int i = 0; i < techLevel.Costs.Count; ++i) {
            // add only if it's non zero.
            switch (techLevel.Costs[i].Key) {
                case DB.CityResourceInfo.ResourceType.FOOD:
                    if (techLevel.Costs[i].Value > 0) {
                        res.Add(ItemBag.ItemType.food, techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value)); ;
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.WOOD:
                    if (techLevel.Costs[i].Value > 0) {
                        res.Add(ItemBag.ItemType.wood, techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value));
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.SILVER:
                    if (techLevel.Costs[i].Value > 0) {
                        res.Add(ItemBag.ItemType.silver, techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value));
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.ORE:
                    if (techLevel.Costs[i].Value > 0) {
                        res.Add(ItemBag.ItemType.ore, techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value));
                    }
                    break;
            }
        }
        int time = techLevel.Time;
        // Raw time runs through the "calc_research_time" benefit calculation. The panel is given
        // both values, so a 600 raw time can show beside a shorter final time.
        int finaltime = ConfigManager.inst.DB_BenefitCalc.GetFinalData(time, "calc_research_time");
        itemHT.Clear();
        // Order matters. The instant price is computed with time and resources, then "time" is
        // removed and the same table prices resources alone, which leaves itemHT holding only
        // resources for the popup.
        itemHT.Add("time", finaltime);
        itemHT.Add("resources", res);
        instBuildAmount = ItemBag.CalculateCost(itemHT);
        itemHT.Remove("time");
        gold = ItemBag.CalculateCost(itemHT);

        mBuildingInfoDlg.SetActive(true);
        ConstructionResearchDetailStats CBS = mBuildingInfoDlg.GetComponent<ConstructionResearchDetailStats>();
        // The progress text counts completed ranks. For example, level 3 of a tech with 10 steps
        // shows "2/10".
        CBS.SetDetails(
            techLevel.Tech.Image,
            (techLevel.Level - 1) + "/" + ResearchManager.inst.GetTechSteps(techLevel.Tech),
            time, finaltime, instBuildAmount, techLevel.Name, techLevel.Level, techLevel.ID,
            () => { mBuildingInfoDlg.SetActive(false); UI.UIManager.inst.CloseDlg(null); }//close call back
        );

        ArrayList buttons = new ArrayList();
        ArrayList rewardButtons = new ArrayList();
        GameObject g = null;
        bool queueFull = false;
        bool requirementsMet = true;

        // Counts only ResearchManager.CurrentResearch, so a running research of any tech fills the
        // single slot. For example, 1 >= 1 adds a queue row and marks the panel full.
        var researchCount = ResearchManager.inst.CurrentResearch == null ? 0 : 1;
        var buildingCount = researchCount;
        if (buildingCount >= ALLOWED_QUEUE) {
            g = CBS.AddRequirement(ConstructionResearchDetailStats.Requirement.QUEUE,
                                   null,
                                   null,
                                   buildingCount, ALLOWED_QUEUE, 0);
            buttons.Add(g);
            queueFull = true;
            CBS.SetQueueFull();
        }

        // Each required building adds a row, whether or not it is met.
        for (int i = 0; i < techLevel.RequiredBuildings.Count; ++i) {
            if (!BuildItemRequirement(techLevel.RequiredBuildings[i], buttons, CBS))
                requirementsMet = false;
        }

        for (int i = 0; i < techLevel.RequiredTechs.Count; ++i) {
            var techLvl = ResearchManager.inst.GetTechLevel(techLevel.RequiredTechs[i]);
            // An earlier level of the same tech is skipped here. The && short-circuits, so no row
            // is added for it.
            if (!(ResearchManager.inst.IsTheSameTech(techLvl, techLevel)) && !BuildResearchrequirement(techLevel.RequiredTechs[i], buttons, CBS))
                requirementsMet = false;
        }

        DB.CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
        // Each non-zero cost adds a row with the stored amount, the benefit-adjusted cost and the
        // raw cost.
        for (int i = 0; i < techLevel.Costs.Count; ++i) {
            long currentRes = 0;
            switch (techLevel.Costs[i].Key) {
                case DB.CityResourceInfo.ResourceType.FOOD:
                    // add only if it's non zero.
                    if (techLevel.Costs[i].Value > 0) {
                        currentRes = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD);
                        g = CBS.AddRequirement(ConstructionResearchDetailStats.Requirement.FOOD,
                            null,
                            null,
                            currentRes, techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value), techLevel.Costs[i].Value);
                        buttons.Add(g);
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.WOOD:
                    // add only if it's non zero.
                    if (techLevel.Costs[i].Value > 0) {
                        currentRes = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.WOOD);
                        g = CBS.AddRequirement(ConstructionResearchDetailStats.Requirement.WOOD,
                            null,
                            null,
                            currentRes, techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value), techLevel.Costs[i].Value);
                        buttons.Add(g);
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.SILVER:
                    // add only if it's non zero.
                    if (techLevel.Costs[i].Value > 0) {
                        currentRes = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.SILVER);
                        g = CBS.AddRequirement(ConstructionResearchDetailStats.Requirement.SILVER,
                            null,
                            null,
                            currentRes, techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value), techLevel.Costs[i].Value);
                        buttons.Add(g);
                    }
                    break;
                case DB.CityResourceInfo.ResourceType.ORE:
                    // add only if it's non zero.
                    if (techLevel.Costs[i].Value > 0) {
                        currentRes = (long)cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.ORE);
                        g = CBS.AddRequirement(ConstructionResearchDetailStats.Requirement.ORE,
                            null,
                            null,
                            currentRes, techLevel.BenefitCost(techLevel.Costs[i].Key, techLevel.Costs[i].Value), techLevel.Costs[i].Value);
                        buttons.Add(g);
                    }
                    break;
            }
        }

        int power = ResearchManager.inst.GetPowerAdded(techLevel);
        // The power reward row shows techLevel.Power.
        g = CBS.AddRewards(ConstructionResearchDetailStats.Rewards.POWER,
                  null,
                  null,
                  techLevel.Power.ToString());
        rewardButtons.Add(g);

        // The bound i < 1 limits the rewards to at most the first effect.
        for (int i = 0; i < 1 && i < techLevel.Effects.Count; i++) {
            var eff = techLevel.Effects[i];
            string numberText;
            // Scout research shows a per-level localized text instead of the numeric modifier. For
            // example, level 2 reads "research_troop_scout_2_description".
            if (techLevel.Tech.ID.Equals("research_troop_scout"))
                numberText = Utils.XLAT($"research_troop_scout_{techLevel.Level.ToString()}_description");
            else
                numberText = eff.FormattedModifier;
            g = CBS.AddRewards(ConstructionResearchDetailStats.Rewards.DEFAULT, null, eff.Property.InternalID.ToString(), numberText);
            rewardButtons.Add(g);
        }

        // A normal start needs the building and tech prerequisites and a free queue. Missing
        // resources do not disable it, because StartResearch handles them through a popup. Instant
        // start ignores the queue but not the prerequisites.
        CBS.mBuildBtn.isEnabled = techLevel.PlayerHasReqBuildingLevel && techLevel.PlayerHasReqTechLevels && !queueFull;
        CBS.mInstBuidBtn.isEnabled = techLevel.State != TechLevel.ResearchState.InProgress
                                        && techLevel.PlayerHasReqBuildingLevel && techLevel.PlayerHasReqTechLevels;

        // A level already in progress cannot be started again normally.
        if (techLevel.State == TechLevel.ResearchState.InProgress) {
            CBS.mBuildBtn.isEnabled = false;
        }

        if (resetPosition) {
            requireScrollView.ResetPosition();
            rewardScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Looks up the building config, compares the highest owned level of that type with the
    /// required level, and adds a row either way. For example, owning level 4 against a requirement
    /// of 5 shows 4/5 and returns false.
    /// </summary>
    private bool BuildItemRequirement(int internaoId, ArrayList buttons, ConstructionResearchDetailStats CBS) {
        bool isSatisfying = true;
        BuildingInfo parent = ConfigManager.inst.DB_Building.GetData(internaoId);
        int available = CityManager.inst.GetHighestBuildingLevelFor(parent.Type);
        if (available < parent.Building_Lvl) {
            isSatisfying = false;
        }
        // Row icons always use the level-1 prefab of the building image.
        string iconpath = "Prefab/UI/BuildingPrefab/ui_" + parent.Building_ImagePath + "_l1";
        GameObject g = CBS.AddRequirement(ConstructionResearchDetailStats.Requirement.BUILDING, iconpath, Utils.XLAT(parent.Building_LOC_ID), available, parent.Building_Lvl, 0);
        buttons.Add(g);
        return isSatisfying;
    }

    /// <summary>
    /// Adds a row comparing the tech's current rank with the required level, and returns whether it
    /// is met. For example, rank 2 against level 3 returns false.
    /// </summary>
    private bool BuildResearchrequirement(int internalID, ArrayList buttons, ConstructionResearchDetailStats CBS) {
        var researchLevel = ResearchManager.inst.GetTechLevel(internalID);
        var icon = researchLevel.Tech.IconPath;
        var avaliableLevel = ResearchManager.inst.Rank(researchLevel.Tech);
        GameObject g = CBS.AddRequirement(ConstructionResearchDetailStats.Requirement.TECH,
            icon,
            researchLevel.Name,
            avaliableLevel, researchLevel.Level, 0);
        buttons.Add(g);
        return avaliableLevel >= researchLevel.Level;
    }

    /// <summary>
    /// Each second this advances the countdown and reprices the speed-up from the job's remaining
    /// time. It expects the job for this level to exist.
    /// </summary>
    private void OnSecondHandler(int timeStamp) {
        timerHUDUIItem.OnUpdate(timeStamp);
        if (techLevel != null) {
            long jobid = ResearchManager.inst.GetJobId(techLevel);
            Hashtable timeData = new Hashtable();
            var job = JobManager.Instance.GetJob(jobid);
            long time = job.LeftTime();
            long val = time;
            timeData.Add("time", val);
            int finalGold = ItemBag.CalculateCost(timeData);
            speedUpGoldLabel.text = finalGold.ToString();
        }
    }

    /// <summary>
    /// Opens the gold confirmation with the price at press time. ConFirmCallBack recomputes it when
    /// the player confirms.
    /// </summary>
    public void OnTimerSpeedUpBtnPressed() {
        long jobid = ResearchManager.inst.GetJobId(techLevel);
        GoldConsumePopup.Parameter param = new GoldConsumePopup.Parameter();
        Hashtable timeData = new Hashtable();
        var job = JobManager.Instance.GetJob(jobid);
        long time = job.LeftTime();
        long val = time;
        timeData.Add("time", val);
        int finalGold = ItemBag.CalculateCost(timeData);
        param.confirmButtonClickEvent = ConFirmCallBack;
        param.lefttime = time;
        param.goldNum = finalGold;
        param.freetime = 0;
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("num", finalGold.ToString());
        param.description = ScriptLocalization.GetWithPara("confirm_gold_spend_cooldown_instant_desc", para);
        UI.UIManager.inst.OpenPopup("GoldConsumePopup", param);
    }

    /// <summary>
    /// Stops the tick, then reprices from the time left at confirmation, since time has passed
    /// since the popup opened. The request is sent only if time remains, and success runs UpdateUI,
    /// which subscribes the tick again if the job is still running.
    /// </summary>
    void ConFirmCallBack() {
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        long jobid = ResearchManager.inst.GetJobId(techLevel);
        JobHandle jobHandle = JobManager.Instance.GetJob(jobid);
        long time = jobHandle.LeftTime();
        Hashtable timeData = new Hashtable();
        long val = time;
        long freetime = 0;
        val -= freetime;
        if (val > 0) {
            timeData.Add("time", val);
            int finalGold = ItemBag.CalculateCost(timeData);
            Hashtable postData = new Hashtable();
            postData.Add("job_id", jobid);
            postData.Add("gold", finalGold);
            RequestManager.inst.SendRequest("City:speedUpByGold", postData, (bool ret, object data) => {
                if (ret)
                    UpdateUI();
            }, true);
        }
    }

    /// <summary>
    /// Fills the confirmation text. {0} is the tech name and {1} its level, and the second
    /// localized line is colored red by the [ff0000] tag.
    /// </summary>
    public void OnCancelTimerBtnPressed() {
        mCancelBuildPopup.SetActive(true);
        concelPanelContent.text = string.Format(
            Utils.XLAT("research_cancel_research_description")
            + "\n [ff0000]"
            + Utils.XLAT("half_resource_return"),
            techLevel.Name, techLevel.Level);
    }

    /// <summary>
    /// Hides the panel before sending, so it is gone whatever the server answers.
    /// </summary>
    public void OnCancelYesPressed() {
        mCancelBuildPopup.SetActive(false);
        CancelResearch();
    }

    public void OnCancelNoPressed() {
        mCancelBuildPopup.SetActive(false);
    }

    public void OnCancelClosePressed() {
        mCancelBuildPopup.SetActive(false);
    }

    public void OnBuildPressed() {
        StartResearch(false);
    }

    /// <summary>
    /// StartResearch(true) runs only after the player confirms the instant price in the gold popup.
    /// </summary>
    public void OnInstBuildPressed() {
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("num", instBuildAmount.ToString());
        string desc = ScriptLocalization.GetWithPara("confirm_gold_spend_research_instant_desc", para);
        UI.UIManager.inst.OpenPopup("GoldConsumePopup", new GoldConsumePopup.Parameter() {
            confirmButtonClickEvent = () => {
                StartResearch(true);
            }, description = desc, goldNum = instBuildAmount
        });
    }

    /// <summary>
    /// Deactivates this dialog first, then reopens the tree this tech belongs to at its last scroll
    /// position.
    /// </summary>
    public void OnBackBtnPressed() {
        this.gameObject.SetActive(false);
        UI.UIManager.inst.OpenDlg("Research/ResearchTreeDlg", new ResearchTreeDlg.Parameter() { tree = techLevel.Tech.tree, keepLastPositon = true }, true, true, true);
    }

    public void OnInfoBtnPressed() {
        ResearchDetailInfoPopup.UIParam param = new ResearchDetailInfoPopup.UIParam();
        param.techLevel = techLevel;
        UI.UIManager.inst.OpenPopup("ResearchDetailInfoPopup", param);
    }

    /// <summary>
    /// Checks run in order. A missing building level gives a toast. Missing resources on an instant
    /// start send at once with the instant price, since gold covers everything, while on a normal
    /// start they open the popup. Met costs send with zero gold.
    /// </summary>
    public void StartResearch(bool instant) {
        this.instant = instant;
        if (!techLevel.PlayerHasReqBuildingLevel) {
            string action = ScriptLocalization.Get("research_require_level_tip");
            UI.UIManager.inst.toast.Show(action);
            return;
        }
        if (!techLevel.PlayerHasReqCosts) {
            if (instant) {
                SendRequest(instBuildAmount);
                return;
            }
            // Instant has already returned above, so gold here is always the resource-only price.
            int gold = instBuildAmount;
            if (!instant)
                gold = this.gold;
            // Kept in resPopUp so OnBenefitChange can reopen it with updated numbers. The popup's
            // buy callback calls SendRequest with the gold amount.
            resPopUp = UI.UIManager.inst.OpenPopup("BuildingResPopUp", new BuildingResPopUp.Parameter() {
                lackItem = m_lackitem,
                lackRes = m_lackRes,
                requireRes = itemHT,
                action = ScriptLocalization.Get("research_notenoughresource_tip"),
                gold = gold,
                buyResourCallBack = SendRequest,
                title = ScriptLocalization.Get("research_build_notenoughresource"),
                content = ScriptLocalization.Get("research_build_notenoughresource_description")
            });
        } else {
            SendRequest();
        }
    }

   /// <summary>
   /// Research in tree 5 requires PlayerData.dragonKnightData, and without it the error code is
   /// shown. The gold check uses hostPlayer.Currency before the request is posted.
   /// </summary>
   private void SendRequest(long gold = 0)
    {
        if (techLevel.Tech.tree == 5 && PlayerData.inst.dragonKnightData == null)
        {
            Utils.ShowException(2041010);
            return;
        }
        if (PlayerData.inst.hostPlayer.Currency < gold) {
			OperationTrace.TraceClickGetMoreButton(name);
			Utils.ShowNotEnoughGoldTip();
            return;
        }
        Hashtable postData = GetResearchParam(gold);
        HubPort port = MessageHub.inst.GetPortByAction("Research:startResearch");
        port.SendRequest(postData, StartResearchCallback, true);
    }

    /// <summary>
    /// Builds the start request from the player, the city, the research id, the instant flag from
    /// the last StartResearch and the gold offered.
    /// </summary>
    private Hashtable GetResearchParam(long gold = 0)
    {
        DB.CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("city_id", cityData.cityId);
        postData.Add("research_id", techLevel.InternalID);
        postData.Add("instant", instant);
        postData.Add("gold", gold);
        return postData;
    }
        


    /// <summary>
    /// Sends the cancel request for the shown level in the player's city. The callback closes the
    /// dialog.
    /// </summary>
    private void CancelResearch() {
        DB.CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("city_id", cityData.cityId);
        postData.Add("research_id", techLevel.InternalID);
        HubPort port = MessageHub.inst.GetPortByAction("Research:cancelResearch");
        port.SendRequest(postData, CancelResearchCallback, true);
    }

    /// <summary>
    /// On success an instant start refreshes the dialog, which moves to the next level, while a
    /// normal start closes it. On failure the dialog stays open.
    /// </summary>
    private void StartResearchCallback(bool ret, object orgData) {
        if (ret) {
            if (instant) {
                UpdateUI();
            } else {
                UI.UIManager.inst.CloseDlg();
            }
        }
    }

    /// <summary>
    /// Closes the dialog whether or not the cancel succeeded.
    /// </summary>
    private void CancelResearchCallback(bool ret, object data) {
        UI.UIManager.inst.CloseDlg();
    }
}
