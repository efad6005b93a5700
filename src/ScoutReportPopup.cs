/*
 * Builds a scrollable scout report from the mail's hashtable and collects the data that a separate
 * benefit comparison popup will need. OnShow first fills the comparison dictionaries and the
 * per-category status flags, then UpdateUI adds subtitle, container and component prefabs to
 * contentTable, one section for each report key that is present, and repositions the table. A
 * failed scout gets a reason label instead of the compare button, and its share icon is hidden.
 * The enemy header drawn by DrawEnemyOverView also stores the enemyBaseInfo that
 * OnCompareButtonClicked later passes on with the five element dictionaries and typeStatus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using I2.Loc;
using UI;

public class ScoutReportPopup : BaseReportPopup
{
    /// <summary>
    /// Category filter passed to every BenefitComparisonHelper setup call, so all five dictionaries
    /// are built for the same category.
    /// </summary>
    private const string FILTER_CATEGORY = "battle";
    public UITexture titleImage;
    public UITable contentTable;
    public GameObject container;

    //dictionary for comparison ui
    private Dictionary<string, BenefitComparisonElement> acElements = null;
    /// <summary>
    /// Each element's value2 receives the value read from the report in
    /// UpdateBenefitComparisonDatas; elements created there start with 0 as their other value.
    /// </summary>
    private Dictionary<string, BenefitComparisonElement> researchElements = null;
    private Dictionary<string, BenefitComparisonElement> equipmentElements = null;
    private Dictionary<string, BenefitComparisonElement> talentElements = null;
    private Dictionary<string, BenefitComparisonElement> buildingElements = null;

    #region Config
    public GameObject subTitle;
    public GameObject enemy;
    public GameObject resource;
    public GameObject troopCount;
    public GameObject tier;
    public GameObject reinforceTroop;
    public GameObject research;
    public GameObject equipment;
    public GameObject building;
    public GameObject talent;
    public GameObject oneButton;

    /// <summary>
    /// Stays null unless DrawEnemyOverView finds a "default" section and the player component
    /// exposes PlayerData; the comparison popup receives whatever is here.
    /// </summary>
    private ScoutBenefitComparisonPopup.EnemyBaseInfo enemyBaseInfo;
    /// <summary>
    /// Rebuilt on every show; a category flag equal to 1 stops that category's non-empty dictionary
    /// alone from enabling the compare button.
    /// </summary>
    private ScoutBenefitComparisonPopup.TypeStatus typeStatus;
    public GameObject oneLabel;
    #endregion

    /// <summary>
    /// fromType and isSlef are read only by CanShowBenefitsComparison; a shared report that isSlef
    /// marks as someone else's disables comparison.
    /// </summary>
    public class Parameter : BaseReportPopup.Parameter
    {
        public FromType fromType;
        public bool isSlef;
    }

    /// <summary>
    /// The cast result is dereferenced without a check, so the logging assumes the popup is always
    /// opened with this Parameter type.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        Parameter data = orgParam as Parameter;
        Debug.Log(Utils.Object2Json(data.hashtable));
        Debug.Log(Utils.Object2Json(data.mail.data));
        base.OnOpen(orgParam);
    }

    /// <summary>
    /// Comparison data must exist before UpdateUI, because DrawAc iterates acElements and
    /// AddCompareButton reads typeStatus and the dictionaries.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        SetupComparisonDatas();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        // Frees the title texture that UpdateUI built with HandyBuild.
        BuilderFactory.Instance.Release(titleImage);
    }

    public override void OnShareBtnClicked()
    {
        base.OnShareBtnClicked();
        if (canShare)
        {
            Hashtable defaultHashtable = param.hashtable["default"] as Hashtable;
            string acroymn = null;
            if (defaultHashtable.Contains("acronym"))
            {
                acroymn = "[" + defaultHashtable["acronym"].ToString() + "]";
            }
            // String concatenation treats a null acronym as empty, so a player without an alliance
            // shares just the user name, e.g. "[AB]" plus "Neo" gives "[AB]Neo".
            string playerName = acroymn;
            if (defaultHashtable.Contains("user_name"))
            {
                playerName += defaultHashtable["user_name"].ToString();
            }
            ChatMessageManager.SendWarReport_Scout(maildata.mailID, PlayerData.inst.uid, playerName);
        }
    }

    bool ShouldShowAcElements()
    {
        // Presence of the key alone decides; a null or non-hashtable value still counts as
        // present.
        if (param.hashtable != null && param.hashtable.ContainsKey("ac_benefits"))
        {
            return true;
        }
        return false;
    }

    Dictionary<string, BenefitComparisonElement> SetupAcComparisonDatas()
    {
        // An empty dictionary, never null, is returned when the report has no "ac_benefits"
        // section.
        Dictionary<string, BenefitComparisonElement> elements = new Dictionary<string, BenefitComparisonElement>();
        if (ShouldShowAcElements())
        {
            float oreRate = 0;
            bool isAcOwner = false;
            bool oppIsAcOwner = false;
            Hashtable hashMessage = param.hashtable["ac_benefits"] as Hashtable;
            if (hashMessage != null)
            {
                // Values left unset by missing keys stay at their defaults: 0 ore rate and both
                // owner flags false.
                DB.DatabaseTools.UpdateData(hashMessage, "ore_rate", ref oreRate);
                DB.DatabaseTools.UpdateData(hashMessage, "is_ac_owner", ref isAcOwner);
                DB.DatabaseTools.UpdateData(hashMessage, "opp_is_ac_owner", ref oppIsAcOwner);
            }
            // The owner flags are passed negated, so a false "is_ac_owner" becomes true here.
            elements = BenefitComparisonHelper.SetupAcBenefits(FILTER_CATEGORY, oreRate, !isAcOwner, !oppIsAcOwner);
        }
        return elements;
    }

    void SetupComparisonDatas()
    {
        acElements = SetupAcComparisonDatas();
        researchElements = BenefitComparisonHelper.SetupResearchBenefits(FILTER_CATEGORY);
        equipmentElements = BenefitComparisonHelper.SetupEquipmentBenefits(FILTER_CATEGORY);
        talentElements = BenefitComparisonHelper.SetupTalentBenefits(FILTER_CATEGORY);
        buildingElements = BenefitComparisonHelper.SetupBuildingBenefits(FILTER_CATEGORY);
        // Created fresh before parsing, so any status key missing from the report leaves its field
        // at 0.
        typeStatus = new ScoutBenefitComparisonPopup.TypeStatus();
        if (param.hashtable != null && param.hashtable.ContainsKey("type_status"))
        {
            Hashtable hashMessage = param.hashtable["type_status"] as Hashtable;
            if (hashMessage != null)
            {
                if (hashMessage.ContainsKey("lord_benefits"))
                {
                    // The "as string" cast yields null for non-string values; int.TryParse then
                    // fails and writes 0 into the out field, the same as a missing key.
                    int.TryParse(hashMessage["lord_benefits"] as string, out typeStatus.talentStatus);
                }
                if (hashMessage.ContainsKey("equipment_benefits"))
                {
                    int.TryParse(hashMessage["equipment_benefits"] as string, out typeStatus.equipmentStatus);
                }
                if (hashMessage.ContainsKey("research_benefits"))
                {
                    int.TryParse(hashMessage["research_benefits"] as string, out typeStatus.researchStatus);
                }
                if (hashMessage.ContainsKey("building_benefits"))
                {
                    int.TryParse(hashMessage["building_benefits"] as string, out typeStatus.buildingStatus);
                }
                if (hashMessage.ContainsKey("ac_benefits"))
                {
                    int.TryParse(hashMessage["ac_benefits"] as string, out typeStatus.acStatus);
                }
            }
        }
    }

    private void UpdateUI()
    {
        // The sections below are appended to contentTable in call order, which is the order they
        // appear on screen; each Draw method returns early when its key is absent.
        BuilderFactory.Instance.HandyBuild(titleImage, "Texture/GUI_Textures/mail_report_scoute", null, true, false, string.Empty);
        //enemy status
        DrawEnemyOverView();
        //resource status
        DrawResource();
        //battle status
        DrawTroops();
        //acStatus
        DrawAc();
        //research status
        DrawResearch();
        //talen status
        DrawTalent();
        //equipment status
        DrawEquipment();
        //building status
        DrawBuilding();
        //failure
        if (!DrawFailure())
        {
            //compareButton
            AddCompareButton();
        }
        // Runs once after every child has been added so the table lays out all sections in one
        // pass.
        contentTable.Reposition();

        // A failed scout cannot be shared, so its share icon is hidden here and again in
        // UpdateIconState.
        if (param.hashtable.ContainsKey("fail") && null != shareIcon)
        {
            shareIcon.SetActive(false);
        }
    }

    protected override void UpdateIconState()
    {
        // Reapplies the hide after the base refresh, so a failed report keeps the share icon off
        // whatever the base sets.
        base.UpdateIconState();
        
        if (param.hashtable.ContainsKey("fail") && null != shareIcon)
        {
            shareIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Requires the "default" section; without it neither the enemy header nor enemyBaseInfo is
    /// produced.
    /// </summary>
    private void DrawEnemyOverView()
    {
        if (!param.hashtable.ContainsKey("default")) return;

        AddSubtitle("mail_scout_report_uppercase_enemy_overview_subtitle");

        Hashtable enemyData = param.hashtable["default"] as Hashtable;
        GameObject con1 = NGUITools.AddChild(contentTable.gameObject, container);
        GameObject g = NGUITools.AddChild(con1, enemy);
        bool superDefend = false;
        if (enemyData.ContainsKey("super_defend"))
        {
            // bool.TryParse accepts "True" or "true" in any case; any other text leaves
            // superDefend false.
            bool.TryParse(enemyData["super_defend"].ToString(), out superDefend);
        }
        //enemy default
        DefaultPlayerComponent d = g.transform.Find("enemyUser").GetComponent<DefaultPlayerComponent>();
        if (param.hashtable.ContainsKey("lord"))
        {
            // Assumes the "lord" value is a hashtable containing "level"; e.g. level 25 shows as
            // "Lv.25".
            d.lv = "Lv." + (param.hashtable["lord"] as Hashtable)["level"].ToString();
        }
        if (enemyData.ContainsKey("city_defense"))
        {
            d.cityDefence = Utils.XLAT("id_city_defense") + ": " + enemyData["city_defense"].ToString();
        }
        else
        {
            d.cityDefence = string.Empty;
        }
        // Fed after lv and cityDefence are assigned, and before PlayerData is read further down.
        d.FeedData<DefaultPlayerComponentData>(param.hashtable["default"] as Hashtable);
        //enemy dragon
        if (param.hashtable.ContainsKey("dragon"))
        {
            DragonWithSkillComponent dragon = g.transform.Find("enmeyDragon").GetComponent<DragonWithSkillComponent>();
            dragon.FeedData<DragonWithSkillComponentData>(param.hashtable["dragon"] as Hashtable);
        }
        else
        {
            g.transform.Find("enmeyDragon").gameObject.SetActive(false);
        }
        con1.GetComponent<TableContainer>().ResetPosition();

        string worldId = string.Empty;
        // Both a missing key and a null value leave worldId empty, which skips the world suffix
        // below.
        if (enemyData.ContainsKey("world_id") && enemyData["world_id"] != null)
        {
            worldId = enemyData["world_id"].ToString();
        }

        var playerData = d.PlayerData;
        if (playerData != null)
        {
            enemyBaseInfo = new ScoutBenefitComparisonPopup.EnemyBaseInfo();
            enemyBaseInfo.portrait = playerData.portrait;
            enemyBaseInfo.icon = playerData.icon;
            enemyBaseInfo.lordTitleId = playerData.lordTitleId;
            // The acronym is wrapped in parentheses only when present, e.g. acronym "AB" and name
            // "Neo" give "(AB)Neo".
            enemyBaseInfo.name = string.Format("{0}{1}", string.IsNullOrEmpty(playerData.acronym) ? string.Empty : "(" + playerData.acronym + ")", playerData.user_name);

            // Appends a colored translated mega defense notice directly after the name.
            if (superDefend)
            {
                enemyBaseInfo.name += string.Format("[fff242]{0}[-]", Utils.XLAT("march_mega_defense_in_progress_name"));
            }

            // Only in an alliance war with a known world id, e.g. "(AB)Neo" and world 12 become
            // "(AB)Neo.k12"; the final name overrides the label the component set.
            if (maildata.IsInAllianceWar() && !string.IsNullOrEmpty(worldId))
            {
                enemyBaseInfo.name = string.Format("{0}.k{1}", enemyBaseInfo.name, worldId);
            }

            d.playerLabel.text = enemyBaseInfo.name;
        }
    }

    private void DrawResource()
    {
        if (!param.hashtable.ContainsKey("resource")) return;
        AddSubtitle("mail_scout_report_resources_subtitle");

        GameObject con = NGUITools.AddChild(contentTable.gameObject, container);
        GameObject g = NGUITools.AddChild(con, resource);
        g.GetComponentInChildren<ResourceWithUnCollectComponent>().FeedData<ResourceWithUnCollectComponentData>(param.hashtable["resource"] as Hashtable);
        con.GetComponent<TableContainer>().ResetPosition();
    }

    private void DrawTroops()
    {
        if (!param.hashtable.ContainsKey("troops")) return;
        // Defenders, reinforcements and traps are drawn in that order, each one skipped when its
        // own key is missing.
        DrawDefendingTroop(param.hashtable["troops"] as Hashtable);
        DrawReinforceTroop(param.hashtable["troops"] as Hashtable);
        DrawTrap(param.hashtable["troops"] as Hashtable);
    }

    /// <summary>
    /// Shows the total defender count followed by one row per tier, highest tier first.
    /// </summary>
    private void DrawDefendingTroop(Hashtable troopData)
    {
        if (!troopData.ContainsKey("defending_troops")) return;

        AddSubtitle("id_uppercase_troops");

        Hashtable defenders = troopData["defending_troops"] as Hashtable;
        // The total line is a direct child of the table, placed above the tier container rather
        // than inside it.
        AddUnitCount(contentTable.gameObject, defenders["amount"].ToString(), Utils.XLAT("id_total_troops"));

        GameObject con = NGUITools.AddChild(contentTable.gameObject, container);
        Hashtable tierList = defenders["tier"] as Hashtable;
        if (tierList != null)
        {
            ArrayList keys = new ArrayList(tierList.Keys);
            List<string> keyLists = new List<string>((string[])keys.ToArray(typeof(string)));
            // Sorts keys by the number after their first character, e.g. "x1", "x10", "x2" compare
            // as 1, 10, 2 and become x1, x2, x10, which avoids the plain string order x1, x10, x2.
            keyLists.Sort(delegate (string x, string y)
                          {
                              int xi = 0;
                              int yi = 0;
                              DB.DatabaseTools.UpdateData(x.Substring(1), ref xi);
                              DB.DatabaseTools.UpdateData(y.Substring(1), ref yi);
                              return xi.CompareTo(yi);
                          });
            // Walks the ascending list backwards, so the rows come out x10, x2, x1.
            for (int i = (keyLists.Count - 1); i >= 0; i--)
            {
                GameObject g = NGUITools.AddChild(con, tier);
                g.GetComponent<TierListComponent>().FeedData(new TierComponentData(keyLists[i].ToString(), tierList[keyLists[i]] as Hashtable));
            }
        }
        con.GetComponent<TableContainer>().ResetPosition();
    }

    /// <summary>
    /// Uses the same tier sorting and reverse drawing as the defenders, but the total line goes
    /// inside the container.
    /// </summary>
    private void DrawTrap(Hashtable troopData)
    {
        if (!troopData.ContainsKey("traps")) return;

        AddSubtitle("mail_scout_report_uppercase_traps_subtitle");

        Hashtable traps = troopData["traps"] as Hashtable;
        GameObject con = NGUITools.AddChild(contentTable.gameObject, container);
        AddUnitCount(con, traps["amount"].ToString(), Utils.XLAT("mail_scout_report_total_traps"));

        Hashtable tierList = traps["tier"] as Hashtable;
        if (tierList != null)
        {
            ArrayList keys = new ArrayList(tierList.Keys);
            List<string> keyLists = new List<string>((string[])keys.ToArray(typeof(string)));
            keyLists.Sort(delegate (string x, string y)
                          {
                              int xi = 0;
                              int yi = 0;
                              DB.DatabaseTools.UpdateData(x.Substring(1), ref xi);
                              DB.DatabaseTools.UpdateData(y.Substring(1), ref yi);
                              return xi.CompareTo(yi);
                          });
            for (int i = (keyLists.Count - 1); i >= 0; i--)
            {
                GameObject g = NGUITools.AddChild(con, tier);
                g.GetComponent<TierListComponent>().FeedData(new TierComponentData(keyLists[i].ToString(), tierList[keyLists[i]] as Hashtable));
            }
        }
        con.GetComponent<TableContainer>().ResetPosition();
    }

    /// <summary>
    /// Every entry of "reinforcing_troops" except "amount" is treated as one reinforcing player's
    /// hashtable.
    /// </summary>
    private void DrawReinforceTroop(Hashtable troopData)
    {
        if (!troopData.ContainsKey("reinforcing_troops")) return;

        AddSubtitle(Utils.XLAT("mail_scout_report_uppercase_reinforcements_subtitle"));

        Hashtable reinforcements = troopData["reinforcing_troops"] as Hashtable;
        GameObject con = NGUITools.AddChild(contentTable.gameObject, container);
        AddUnitCount(con, reinforcements["amount"].ToString(), Utils.XLAT("mail_scout_report_total_troops"));
        foreach (DictionaryEntry e in reinforcements)
        {
            if (e.Key.ToString() != "amount")
            {
                // Entries without a "troops" section get no row at all.
                if ((e.Value as Hashtable).ContainsKey("troops"))
                {
                    Hashtable tierList = ((e.Value as Hashtable)["troops"] as Hashtable)["tier"] as Hashtable;
                    List<TierComponentData> tierComponentDataList = new List<TierComponentData>();
                    if (tierList != null)
                    {
                        ArrayList keys = new ArrayList(tierList.Keys);
                        List<string> keyLists = new List<string>((string[])keys.ToArray(typeof(string)));
                        keyLists.Sort(delegate (string x, string y)
                                      {
                                          int xi = 0;
                                          int yi = 0;
                                          DB.DatabaseTools.UpdateData(x.Substring(1), ref xi);
                                          DB.DatabaseTools.UpdateData(y.Substring(1), ref yi);
                                          return xi.CompareTo(yi);
                                      });
                        for (int i = (keyLists.Count - 1); i >= 0; i--)
                        {
                            // Tier data is gathered highest first, using the same numeric key sort
                            // as the other troop sections.
                            TierComponentData cData = new TierComponentData(keyLists[i], tierList[keyLists[i]] as Hashtable);
                            tierComponentDataList.Add(cData);
                        }
                    }

                    // Each player's row is added to the table, and the shared container is handed
                    // to it through r.parent.
                    GameObject g = NGUITools.AddChild(contentTable.gameObject, reinforceTroop);
                    ReinforcePlayerWithTierComponent r = g.GetComponent<ReinforcePlayerWithTierComponent>();
                    r.parent = con;
                    r.FeedData(new ReinforcePlayerWithTierComponentData(tierComponentDataList, e.Value as Hashtable));
                }
            }
        }
        con.GetComponent<TableContainer>().ResetPosition();
    }

    /// <summary>
    /// Turns the AC comparison elements into a property short-key table and shows it with the
    /// research prefab and ResearchComponent.
    /// </summary>
    void DrawAc()
    {
            if (!ShouldShowAcElements())
            {
                return;
            }

            AddSubtitle("alliance_warfare_name");

            Hashtable acBenefits = new Hashtable();
            foreach (KeyValuePair<string, BenefitComparisonElement> item in acElements)
            {
                // Elements whose ID lookup gives null are skipped; Hashtable.Add throws if two
                // elements map to the same ShortKey.
                PropertyDefinition pd = ConfigManager.inst.DB_Properties[item.Value.ID];
                if (pd != null)
                {
                    // value2 of each element is the number that gets displayed.
                    acBenefits.Add(pd.ShortKey, item.Value.value2);
                }
            }

            GameObject obj = NGUITools.AddChild(contentTable.gameObject, research);
            ResearchComponent c = obj.GetComponent<ResearchComponent>();
            c.parent = contentTable.gameObject;
            c.FeedData(new ResearchComponentData(acBenefits));
    }

    /// <summary>
    /// The research, equipment, building and talent sections all follow this pattern: subtitle, a
    /// prefab on the table, parent set to the table, then the report hashtable is fed in.
    /// </summary>
    private void DrawResearch()
    {
        if (!param.hashtable.ContainsKey("research_benefits")) return;

        AddSubtitle("id_uppercase_research");

        Hashtable researchBenefits = param.hashtable["research_benefits"] as Hashtable;
        GameObject g = NGUITools.AddChild(contentTable.gameObject, research);
        ResearchComponent r = g.GetComponent<ResearchComponent>();
        r.parent = contentTable.gameObject;
        r.FeedData(new ResearchComponentData(researchBenefits));
    }

    private void DrawEquipment()
    {
        if (!param.hashtable.ContainsKey("equipment_benefits")) return;

        AddSubtitle("id_uppercase_equipment");

        Hashtable equipmentBenefits = param.hashtable["equipment_benefits"] as Hashtable;
        GameObject g = NGUITools.AddChild(contentTable.gameObject, equipment);
        ScoutMailEquipmentComponent e = g.GetComponent<ScoutMailEquipmentComponent>();
        e.parent = contentTable.gameObject;
        e.FeedData(new ScoutMailEquipmentComponentData(equipmentBenefits));
    }

    private void DrawBuilding()
    {
        if (!param.hashtable.ContainsKey("building_benefits")) return;

        AddSubtitle("mail_scout_report_uppercase_buildings_subtitle");

        Hashtable buildingBenefits = param.hashtable["building_benefits"] as Hashtable;
        GameObject g = NGUITools.AddChild(contentTable.gameObject, building);
        BuildingComponent bdc = g.GetComponent<BuildingComponent>();
        bdc.parent = contentTable.gameObject;
        bdc.FeedData(new BuildingComponentData(buildingBenefits));
    }

    private void DrawTalent()
    {
        // The talent section reads the "lord_benefits" report key.
        if (!param.hashtable.ContainsKey("lord_benefits")) return;

        AddSubtitle("id_uppercase_lord_talents");

        Hashtable talentBenefits = param.hashtable["lord_benefits"] as Hashtable;
        GameObject g = NGUITools.AddChild(contentTable.gameObject, talent);
        TalentComponent t = g.GetComponent<TalentComponent>();
        t.parent = contentTable.gameObject;
        t.FeedData(new TalentComponentData(talentBenefits));
    }

    /// <summary>
    /// Called only when DrawFailure added nothing. The click handler is attached in either case,
    /// and the comparison data is merged only when the button starts enabled.
    /// </summary>
    private void AddCompareButton()
    {
        GameObject g = NGUITools.AddChild(contentTable.gameObject, oneButton);
        UIButton b = g.GetComponentInChildren<UIButton>();
        EventDelegate.Add(b.onClick, OnCompareButtonClicked);
        if (CanShowBenefitsComparison())
        {
            b.isEnabled = true;
            UpdateBenefitComparisonDatas();
        }
        else
        {
            b.isEnabled = false;
        }
    }

    /// <summary>
    /// Updates the benefit comparison datas.
    /// </summary>
    private void UpdateBenefitComparisonDatas()
    {
        // Rebuilds the AC dictionary from the report, then merges the report values of the other
        // four categories into their dictionaries.
        if (ShouldShowAcElements())
        {
            acElements = SetupAcComparisonDatas();
        }
        UpdateBenefitComparisonDatas(researchElements, "research_benefits");
        UpdateBenefitComparisonDatas(equipmentElements, "equipment_benefits");
        UpdateBenefitComparisonDatas(talentElements, "lord_benefits");
        UpdateBenefitComparisonDatas(buildingElements, "building_benefits");
    }

    /// <summary>
    /// Updates the benefit comparison datas.
    /// </summary>
    /// <param name="dict">Dict.</param>
    /// <param name="keyName">Key name.</param>
    private void UpdateBenefitComparisonDatas(Dictionary<string, BenefitComparisonElement> dict, string keyName)
    {
        // Nothing is written into a category whose report key is missing or whose value is not a
        // hashtable.
        if (dict == null)
        {
            dict = new Dictionary<string, BenefitComparisonElement>();
        }
        if (param.hashtable.ContainsKey(keyName))
        {
            Hashtable benefits = param.hashtable[keyName] as Hashtable;
            if (benefits == null)
            {
                return;
            }
            foreach (DictionaryEntry item in benefits)
            {
                string key = item.Key.ToString();
                // Report keys are short keys, so each is converted to a long benefit id before it
                // is matched against the dictionary.
                string id = DB.DBManager.inst.DB_Local_Benefit.GetLongID(key);

                float value = 0;
                // value starts at 0, e.g. an entry "12.5" gives 12.5.
                DB.DatabaseTools.UpdateData(item.Value.ToString(), ref value);

                // An existing element only has value2 overwritten; otherwise a new element is
                // built with the long id, 0 and the report value, and added to dict.
                if (dict.ContainsKey(id))
                {
                    dict[id].value2 = value;
                }
                else
                {
                    BenefitComparisonElement bce = new BenefitComparisonElement(id, 0, value);
                    dict.Add(key, bce);
                }
            }
        }
    }

    /// <summary>
    /// Determines whether this instance can show benefits comparison.
    /// </summary>
    /// <returns><c>true</c> if this instance can show benefits comparison; otherwise, <c>false</c>.</returns>
    private bool CanShowBenefitsComparison()
    {
        Parameter data = param as Parameter;
        // Shared reports that belong to another player can never be compared.
        if (data.fromType == FromType.Share && !data.isSlef)
        {
            return false;
        }
        // "&&" binds tighter than "||", so each category returns true either when its dictionary
        // is non-empty and its status is not 1, or when the report holds that category's key.
        if (acElements != null && acElements.Count > 0 && typeStatus.acStatus != 1 || param.hashtable.ContainsKey("ac_benefits"))
        {
            return true;
        }
        if (researchElements != null && researchElements.Count > 0 && typeStatus.researchStatus != 1 || param.hashtable.ContainsKey("research_benefits"))
        {
            return true;
        }
        if (equipmentElements != null && equipmentElements.Count > 0 && typeStatus.equipmentStatus != 1 || param.hashtable.ContainsKey("equipment_benefits"))
        {
            return true;
        }
        if (talentElements != null && talentElements.Count > 0 && typeStatus.talentStatus != 1 || param.hashtable.ContainsKey("lord_benefits"))
        {
            return true;
        }
        if (buildingElements != null && buildingElements.Count > 0 && typeStatus.buildingStatus != 1 || param.hashtable.ContainsKey("building_benefits"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Raises the compare button clicked event.
    /// </summary>
    public void OnCompareButtonClicked()
    {
        // The popup receives the same dictionary and status instances held by this report, so it
        // sees the values merged in AddCompareButton.
        ScoutBenefitComparisonPopup.Parameter parameter = new ScoutBenefitComparisonPopup.Parameter();

        parameter.typeStatus = typeStatus;
        parameter.enemyBaseInfo = enemyBaseInfo;

        parameter.reseachElements = researchElements;
        parameter.equipmentElements = equipmentElements;
        parameter.talentElements = talentElements;

        parameter.acElements = acElements;
        parameter.buildingElements = buildingElements;

        UIManager.inst.OpenPopup("ScoutBenefitComparisonPopup", parameter);
    }

    private bool DrawFailure()
    {
        // Returns true when the scout failed, which makes UpdateUI skip the compare button.
        if (!param.hashtable.ContainsKey("fail")) return false;

        GameObject con = NGUITools.AddChild(contentTable.gameObject, container);
        GameObject g = NGUITools.AddChild(con, oneLabel);
        // The fail value becomes part of a localization key, e.g. a value of 3 looks up
        // "scout_fail_reason_3".
        g.GetComponentInChildren<UILabel>().text = Utils.XLAT("scout_fail_reason_" + param.hashtable["fail"].ToString());
        con.GetComponent<TableContainer>().ResetPosition();
        return true;
    }



    #region Private
    /// <summary>
    /// Takes an untranslated key and translates it before displaying it.
    /// </summary>
    private void AddSubtitle(string titleKey)
    {
        GameObject g = NGUITools.AddChild(contentTable.gameObject, subTitle);
        g.GetComponentInChildren<UILabel>().text = Utils.XLAT(titleKey);
    }

    /// <summary>
    /// The troopCount prefab must contain children named "valueLabel" and "nameLabel".
    /// </summary>
    private void AddUnitCount(GameObject parent, string count, string name)
    {
        GameObject g = NGUITools.AddChild(parent, troopCount);
        g.transform.Find("valueLabel").GetComponent<UILabel>().text = count;
        g.transform.Find("nameLabel").GetComponent<UILabel>().text = name;
    }
    #endregion
}
