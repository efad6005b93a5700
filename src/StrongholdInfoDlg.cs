/*
 * Builds the stronghold information dialog and switches between its pages. OnOpen calls Show,
 * which rebuilds the stronghold level table and the urban and rural building lists. Show also
 * fills the summary panels and the icon from config and city data, and subscribes OnCityRenamed.
 * The panel and button handlers then hide the details page and fill the combat or resource
 * sub-page on demand, with PropergateBuildingList rebuilding the rows for one building type.
 * OnClosePanelBtnPressed brings back the details page. Spawned rows are kept in items and
 * mResourcesSubPage.mBuildingItems so that the next rebuild can destroy them first.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class StrongholdInfoDlg : UI.Dialog
{
    /// <summary>
    /// Label groups wired in the Inspector: OnCombatPanelPressed writes the combat figures into the
    /// first group, and it clears the hospital rows and writes the wounded count in the second.
    /// </summary>
    public CombatBonuses mCombatBonuses = new CombatBonuses();
    public MyHospital mMyHospital = new MyHospital();

    public UILabel mRunesLabel;
    public UILabel mSilverLabel;

    /// <summary>
    /// Of these groups, only mDetailsCityPanel.mCityName is written by the methods here, through
    /// OnCityRenamed.
    /// </summary>
    public DetailsCityPanel mDetailsCityPanel = new DetailsCityPanel();
    public DetailsCombatPanel mDetailsCombatPanel = new DetailsCombatPanel();
    public DetailsResourcePanel mFoodResourcePanel = new DetailsResourcePanel();
    public DetailsResourcePanel mSilverResourcePanel = new DetailsResourcePanel();
    public DetailsResourcePanel mWoodResourcePanel = new DetailsResourcePanel();
    public DetailsResourcePanel mOreResourcePanel = new DetailsResourcePanel();

    /// <summary>
    /// mDetailsPage is the hub page: the combat, resource, overview and stats handlers hide it, and
    /// OnClosePanelBtnPressed restores it while hiding the rest.
    /// </summary>
    public GameObject mCombatPage;
    public GameObject mDetailsPage;
    public GameObject mOverviewPage;
    public GameObject mResourcesPage;
    public GameObject mBuildingsPage;

    public ResourcesSubPage mResourcesSubPage = new ResourcesSubPage();
    /// <summary>
    /// Template objects: each entry gets a clone, and the template stays where it is. A template's
    /// local y and its widget height set the first row's position and the step between rows.
    /// </summary>
    public GameObject mBuildingStatsItemPrefab;
    public GameObject mBuildingItemHeaderPrefab;
    public GameObject mBuildingItemPrefab;
    public GameObject mCityPanel;
    public GameObject mCombatPanel;
    public GameObject mFoodPanel;
    public GameObject mWoodPanel;
    public GameObject mSilverPanel;
    public GameObject mOrePanel;
    public UILabel mStrongholdLevel;
    public UILabel mOverviewStrongholdLevel;
    public UITexture mIcon;

    public GameObject mRenameCityPopup;

    /// <summary>
    /// Every row and the rural header spawned by Show go here, and the next Show destroys them
    /// before rebuilding, so repeated opens do not stack duplicate rows.
    /// </summary>
    private List<GameObject> items = new List<GameObject>();

    #region Logic

    public void Show()
    {
        // Show starts with the details page active and the buildings and overview pages hidden,
        // whichever of those was open before.
        mBuildingsPage.SetActive(false);
        mOverviewPage.SetActive(false);
        mDetailsPage.SetActive(true);

        // Rows are placed top-down: the first sits at the template's own y and each later one is
        // lower by the template's height. For example, y 0 and height 40 put levels 1, 2 and 3 at
        // 0, -40 and -80.
        float startPos = mBuildingStatsItemPrefab.transform.localPosition.y;
        float spacing = mBuildingStatsItemPrefab.GetComponent<UIWidget>().height;

        //Clear items
        foreach (GameObject item in items)
        {
            Destroy(item);
        }
        items.Clear();

        //Life / Attack benefit by level
        int maxLevel = ConfigManager.inst.DB_Building.GetMaxLevelByType("stronghold");
        // Adds one row per stronghold level from 1 to the config maximum, keyed as
        // "stronghold_<level>", for example "stronghold_3". A maximum below 1 adds no rows.
        for (int i = 1; i <= maxLevel; i++)
        {
            var buildingId = "stronghold" + "_" + i;
            var data = ConfigManager.inst.DB_Building.GetData(buildingId);
            var item = Utils.DuplicateGOB(mBuildingStatsItemPrefab);
            item.SetActive(true);
            Utils.SetLPY(item, startPos);
            startPos -= spacing;
            var infoItem = item.GetComponent<BuildInfoResourceStatItem>();
            // Benefit_Value_1 and Benefit_Value_2 are truncated to int and shown as life and
            // attack for that level.
            var life = (int)data.Benefit_Value_1;
            var attack = (int)data.Benefit_Value_2;
            infoItem.SetDetails(i.ToString(), life, attack);
            items.Add(item);
        }

        ArrayList urbanBuildings = new ArrayList();
        ArrayList ruralBuildings = new ArrayList();
        // GetBuildingLevelData fills the lists passed in and takes the rural list first and the
        // urban list second, so swapping the arguments would swap the two sections.
        CityManager.inst.GetBuildingLevelData(ruralBuildings, urbanBuildings);

        // The header template itself is relabelled and serves as the urban header, so it is not
        // added to items and survives the next clear. Only the rural header below is a clone.
        mBuildingItemHeaderPrefab.GetComponent<LabelBinder>().SetLabels(new System.Object[] { Utils.XLAT("id_strongholdinfo_uppercase_urban_buildings") });

        // Urban rows restart from the building template's y and use its height, independent of
        // where the level table ended.
        startPos = mBuildingItemPrefab.transform.localPosition.y;
        spacing = mBuildingItemPrefab.GetComponent<UIWidget>().height;
        foreach (BuildingLevelInfo urbanBuilding in urbanBuildings)
        {
            GameObject item = Utils.DuplicateGOB(mBuildingItemPrefab);
            Utils.SetLPY(item, startPos);
            startPos -= spacing;
            item.SetActive(true);
            StrongholdBuildingInfoItem infoItem = item.GetComponent<StrongholdBuildingInfoItem>();
            infoItem.SetDetails(Utils.XLAT(urbanBuilding.mName), urbanBuilding.mLevel);
            items.Add(item);
        }

        // Leaves a 100-unit gap between the last urban row and the rural header. For example,
        // template y -200, height 30 and two urban rows leave startPos at -260, so the header goes
        // at -360.
        startPos -= 100.0f;

        var ruralHeader = Utils.DuplicateGOB(mBuildingItemHeaderPrefab);
        ruralHeader.GetComponent<LabelBinder>().SetLabels(new System.Object[] { Utils.XLAT("id_strongholdinfo_uppercase_rural_buildings") });
        Utils.SetLPY(ruralHeader, startPos);
        // The header advances startPos by its own widget height rather than the row spacing before
        // the rural rows follow.
        startPos -= ruralHeader.GetComponent<UIWidget>().height;
        items.Add(ruralHeader);

        foreach (BuildingLevelInfo ruralBuilding in ruralBuildings)
        {
            GameObject item = Utils.DuplicateGOB(mBuildingItemPrefab);
            Utils.SetLPY(item, startPos);
            startPos -= spacing;
            item.SetActive(true);
            StrongholdBuildingInfoItem infoItem = item.GetComponent<StrongholdBuildingInfoItem>();
            infoItem.SetDetails(Utils.XLAT(ruralBuilding.mName), ruralBuilding.mLevel);
            items.Add(item);
        }

        // Inline colour tags give the K, X and Y captions one colour and their values another, all
        // within a single label string.
        var location = "[aaaaaa]K:[cc0000] " + CityManager.inst.Location.K + " [aaaaaa]X:[cc0000] " + CityManager.inst.Location.X + " [aaaaaa]Y:[cc0000] " + CityManager.inst.Location.Y;

        var cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);

        // The kingdom name is looked up in DB_KingdomDefinitions using the city's K value as a
        // string key, then translated.
        mCityPanel.GetComponent<StrongholdMainPanelItem>().SetDetails(Utils.XLAT("City Name") + ": [aaaaaa]" + CityManager.inst.GetName(), Utils.XLAT("Kingdom") + ": [aaaaaa]" + Utils.XLAT(ConfigManager.inst.DB_KingdomDefinitions[CityManager.inst.Location.K.ToString()].Name), Utils.XLAT("Location") + ": [aaaaaa]" + location);

        // Each entry of the reinforce target list is cast to int and summed. For example, [1200,
        // 300] gives 1500, and an empty list gives 0.
        var reinforcements = DBManager.inst.DB_March.GetTargetListByType(DB.MarchData.MarchType.reinforce);
        int reinforcementCount = 0;
        foreach (long count in reinforcements)
        {
            reinforcementCount += (int)count;
        }

        // Total counts troops, traps and reinforcements, while "You Own" leaves out the
        // reinforcements. For example, 5000 troops, 200 traps and 1500 reinforcing give 6700 and
        // 5200.
        var totalTroops = cityData.cityTroops.totalTroopsCount + cityData.cityTroops.totalTrapsCount + reinforcementCount;
        var ownedTroops = cityData.cityTroops.totalTroopsCount + cityData.cityTroops.totalTrapsCount;
        mCombatPanel.GetComponent<StrongholdMainPanelItem>().SetDetails("Total Troops: [aaaaaa]" + Utils.ConvertNumberToNormalString(totalTroops), "Upkeep: [cc0000]" + Utils.ConvertNumberToNormalString(cityData.resources.totalUpkeepsInSecond), "You Own: [aaaaaa]" + Utils.ConvertNumberToNormalString(ownedTroops));
        // The food upkeep shows the city's totalUpkeepsInSecond, the same value as the combat
        // upkeep. Wood, silver and ore show fixed upkeep text.
        mFoodPanel.GetComponent<StrongholdMainPanelItem>().SetDetails("Overall Income: [aaaaaa]" + Utils.FormatThousands(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.FOOD).ToString()), "Upkeep: [cc0000]" + Utils.FormatThousands(cityData.resources.totalUpkeepsInSecond.ToString()), "You Own: [aaaaaa]" + Utils.FormatThousands(cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD).ToString()));
        mWoodPanel.GetComponent<StrongholdMainPanelItem>().SetDetails("Overall Income: [aaaaaa]" + Utils.FormatThousands(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.WOOD).ToString()), "Upkeep: [cc0000]???", "You Own: [aaaaaa]" + Utils.FormatThousands(cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.WOOD).ToString()));
        mSilverPanel.GetComponent<StrongholdMainPanelItem>().SetDetails("Overall Income: [aaaaaa]" + Utils.FormatThousands(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.SILVER).ToString()), "Upkeep: [cc0000]???", "You Own: [aaaaaa]" + Utils.FormatThousands(cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.SILVER).ToString()));
        mOrePanel.GetComponent<StrongholdMainPanelItem>().SetDetails("Overall Income: [aaaaaa]" + Utils.FormatThousands(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.ORE).ToString()), "Upkeep: [cc0000]???", "You Own: [aaaaaa]" + Utils.FormatThousands(cityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.ORE).ToString()));

        // This uses the same city troop count that OnCombatPanelPressed shows on the combat label,
        // read fresh on every Show.
        mDetailsCombatPanel.mTotalTroops.text = "Total Troops: " + Utils.FormatThousands(cityData.cityTroops.totalTroopsCount.ToString());

        // The highest built stronghold level drives both level labels and the icon. The "/30" part
        // is fixed text and does not come from the config maximum used above.
        var iconLevel = CityManager.inst.GetHighestBuildingLevelFor("stronghold");
        mStrongholdLevel.text = string.Format("LV. {0}[aaaaaa]/30", iconLevel);
        mOverviewStrongholdLevel.text = string.Format("LV. {0}[aaaaaa]/30", iconLevel);

        // The building level is mapped to an icon tier that selects the texture. For example, tier
        // 2 loads Texture/Buildings/stronghold_l2.
        var buildingIconLevel = CityManager.inst.GetIconLevelFromBuildingLevel(iconLevel);
        var path = "stronghold_l" + buildingIconLevel;
        BuilderFactory.Instance.HandyBuild(mIcon, "Texture/Buildings/" + path, null, true, false, string.Empty);

        var iconWidth = 0;
        var iconHeight = 0;
        // The same path key looks up the icon's dimensions, which are then applied so that the
        // texture shows at its listed size rather than the widget's previous one.
        CityBuildingDims.Get(path, out iconWidth, out iconHeight);
        mIcon.width = iconWidth;
        mIcon.height = iconHeight;

        // The handler is subscribed in Show and removed only in OnCloseBtnPressed, so the city
        // name label follows renames while the dialog is open.
        GameEngine.Instance.events.OnCityRenamed += OnCityRenamed;

    }

    /// <summary>
    /// Index 0 shows the overview page and index 1 the details page, and both hide the resource and
    /// combat pages. Any other index leaves the pages unchanged, and neither case touches
    /// mBuildingsPage.
    /// </summary>
    private void OnTabSelected(int selectedTab)
    {
        switch (selectedTab)
        {
            case 0:
                mOverviewPage.SetActive(true);
                mDetailsPage.SetActive(false);
                mResourcesPage.SetActive(false);
                mCombatPage.SetActive(false);
                break;
            case 1:
                mDetailsPage.SetActive(true);
                mOverviewPage.SetActive(false);
                mCombatPage.SetActive(false);
                mResourcesPage.SetActive(false);
                break;
            default:
                break;
        }
    }

    public void OnChangeCityNameBtnPressed()
    {
    }

    #endregion

    /// <summary>
    /// Switches to the combat page and reads every figure fresh from the city record, and from
    /// config for the current stronghold and wall levels.
    /// </summary>
    public void OnCombatPanelPressed()
    {
        mDetailsPage.SetActive(false);
        mCombatPage.SetActive(true);

        DB.CityData cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);

        // Config rows are fetched by building type and the highest built level. For the
        // stronghold, Benefit_Value_2 fills the march count and Benefit_Value_1 fills troops per
        // march.
        int mainHallLevel = CityManager.inst.GetHighestBuildingLevelFor("stronghold");
        BuildingInfo mainHallInfo = ConfigManager.inst.DB_Building.GetData("stronghold", mainHallLevel);

        mCombatBonuses.mTotalTroops.text = Utils.FormatThousands(DBManager.inst.DB_City.Get(PlayerData.inst.cityId).cityTroops.totalTroopsCount.ToString());
        mCombatBonuses.mTroopMarches.text = mainHallInfo.Benefit_Value_2.ToString();
        mCombatBonuses.mTroopsPerMarch.text = mainHallInfo.Benefit_Value_1.ToString();

        int wallLevel = CityManager.inst.GetHighestBuildingLevelFor("walls");
        BuildingInfo wallInfo = ConfigManager.inst.DB_Building.GetData("walls", wallLevel);
        // For walls, Benefit_Value_1 is the trap capacity shown beside the current trap count.
        double wallCapacity = wallInfo.Benefit_Value_1;
        mCombatBonuses.mTraps.text = Utils.FormatThousands(DBManager.inst.DB_City.Get(PlayerData.inst.cityId).cityTroops.totalTrapsCount.ToString());
        mCombatBonuses.mWallTrapCapacity.text = Utils.FormatThousands(wallCapacity.ToString());
        mCombatBonuses.mUpKeep.text = Utils.FormatThousands(cityData.resources.totalUpkeepsInSecond.ToString());
        List<long> reinforcements = DBManager.inst.DB_March.GetTargetListByType(DB.MarchData.MarchType.reinforce);
        int reinforcementCount = 0;
        foreach(long count in reinforcements)
        {
            reinforcementCount += (int)count;
        }
        mCombatBonuses.mReinforcement.text = Utils.ConvertNumberToNormalString(reinforcementCount);

        //My Hospital
        foreach (GameObject troop in mMyHospital.mTroopInfo)
        {
            Destroy(troop);
        }
        mMyHospital.mTroopInfo.Clear();
        mMyHospital.mHospitalTable.Reposition();
        // The hospitalized and wounded labels both show the hospital's total troop count.
        mCombatBonuses.mHospitalized.text = Utils.FormatThousands(cityData.hospitalTroops.totalTroopsCount.ToString());
        mMyHospital.mWounded.text = Utils.FormatThousands(cityData.hospitalTroops.totalTroopsCount.ToString());
    }

    /// <summary>
    /// Rebuilds the resource sub-page list for one building type. It destroys the old rows, then
    /// clones one row per building from the template and stacks them down by the template's height,
    /// showing name, production rate and level. If the lookup adds nothing, the list stays empty.
    /// </summary>
    public void PropergateBuildingList(string buildingType)
    {
        foreach (GameObject item in mResourcesSubPage.mBuildingItems)
        {
            Destroy(item);
        }
        mResourcesSubPage.mBuildingItems.Clear();

        ArrayList buildings = new ArrayList();
        CityManager.inst.GetBuildingLevelDataOfType(buildingType, buildings);

        float startPos = mResourcesSubPage.mResourceBuildingPrefab.transform.localPosition.y;
        float spacing = mResourcesSubPage.mResourceBuildingPrefab.GetComponent<UIWidget>().height;
        foreach (BuildingLevelInfo infoItem in buildings)
        {
            var item = Utils.DuplicateGOB(mResourcesSubPage.mResourceBuildingPrefab);
            item.SetActive(true);
            Utils.SetLPY(item, startPos);
            startPos -= spacing;
            var resourceStatItem = item.GetComponent<BuildInfoResourceStatItem>();
            resourceStatItem.SetDetails(infoItem.mName, infoItem.mProductionRate, infoItem.mLevel);
            mResourcesSubPage.mBuildingItems.Add(item);
        }
    }

    #region Data

    /// <summary>
    /// Row data for one building: name, production rate and level. Show translates mName before
    /// display, whereas PropergateBuildingList passes it through unchanged.
    /// </summary>
    public class BuildingLevelInfo
    {
        public string mName = string.Empty;
        public int mProductionRate = -1;
        public long mLevel;
        public BuildingLevelInfo(string name, int productionRate, long level)
        {
            mName = name;
            mProductionRate = productionRate;
            mLevel = level;
        }
    }

    /// <summary>
    /// Serializable so that Unity shows these label references as a nested group in the dialog's
    /// Inspector.
    /// </summary>
    [System.Serializable]
    public class CombatBonuses
    {
        public UILabel mTotalTroops;
        public UILabel mTroopMarches;
        public UILabel mTroopsPerMarch;
        public UILabel mMaxResourceLoad;
        public UILabel mUpKeep;
        public UILabel mTraps;
        public UILabel mWallTrapCapacity;
        public UILabel mReinforcement;
        public UILabel mHospitalized;
    }

    /// <summary>
    /// Replaces the details page with the buildings page. OnStatsBtnPressed does the same for the
    /// overview page.
    /// </summary>
    public void OnOverviewBtnPressed()
    {
        mBuildingsPage.SetActive(true);
        mDetailsPage.SetActive(false);
    }

    public void OnStatsBtnPressed()
    {
        mOverviewPage.SetActive(true);
        mDetailsPage.SetActive(false);
    }

    [System.Serializable]
    public class MyHospital
    {
        public UILabel mWounded;
        public UITable mHospitalTable;
        public GameObject mTroopItemPrefab;

        /// <summary>
        /// Holds the hospital rows at runtime and is hidden from the Inspector.
        /// OnCombatPanelPressed destroys its entries and clears it.
        /// </summary>
        [HideInInspector]
        public ArrayList mTroopInfo = new ArrayList();
    }
    
    [System.Serializable]
    public class DetailsCityPanel
    {
        public UILabel mCityName;
        public UILabel mKingdom;
        public UILabel mLocation;
    }

    [System.Serializable]
    public class DetailsCombatPanel
    {
        public UILabel mTotalTroops;
        public UILabel mTotalMarches;
        public UILabel mTroopsPerMarch;
        public UILabel mMaxResourceLoad;
    }

    [System.Serializable]
    public class DetailsResourcePanel
    {
        public UILabel mOverallIncome;
        public UILabel mUpKeep;
        public UILabel mYouOwn;
        public UILabel mCityCapacity;
    }
    
    public void OnCityPanelPressed()
    {

    }

    /// <summary>
    /// Fills the shared resource sub-page for food: titles, icon, upkeep, income, capacity and then
    /// the farm rows. The wood, silver and ore handlers follow the same steps with their own keys
    /// and building types, and show an upkeep of "0".
    /// </summary>
    public void OnFoodPanelPressed()
    {
        mResourcesPage.SetActive(true);
        mDetailsPage.SetActive(false);

        mResourcesSubPage.mTitle.text = Utils.XLAT("id_strongholdinfo_food_bonuses");
        mResourcesSubPage.mSubTitle.text = Utils.XLAT("id_strongholdinfo_all_current_food_bonuses");
        mResourcesSubPage.mOwnedTitle.text = Utils.XLAT("id_strongholdinfo_farms_owned");
        mResourcesSubPage.mResourceIcon.spriteName = ConfigManager.inst.DB_Lookup.GetImage("food");

        // The food upkeep is the city's totalUpkeepsInSecond with a minus sign, wrapped in a
        // colour tag that [-] closes.
        mResourcesSubPage.mUpKeep.text = string.Format("[D00000]-{0}[-]", Utils.FormatThousands(DBManager.inst.DB_City.Get(PlayerData.inst.cityId).resources.totalUpkeepsInSecond.ToString()));
        mResourcesSubPage.mOverallIncome.text = Utils.FormatThousands(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.FOOD).ToString());
        mResourcesSubPage.mCityCapacity.text = Utils.FormatThousands(CityManager.inst.GetTotalCapacityForResourceOfType(CityManager.ResourceTypes.FOOD).ToString());
        mResourcesSubPage.mVIPResouceBonus.text = "???";
        mResourcesSubPage.mHeroResourceBonus.text = "???";
        mResourcesSubPage.mItemResourceBonus.text = "???";
        mResourcesSubPage.mResearchBonus.text = "???";
        mResourcesSubPage.mTotalBonus.text = "???";

        // The type string selects which buildings CityManager returns. Rows from the previously
        // shown resource are destroyed first.
        PropergateBuildingList("farm");
    }
    public void OnWoodPanelPressed()
    {
        mResourcesPage.SetActive(true);
        mDetailsPage.SetActive(false);

        mResourcesSubPage.mTitle.text = Utils.XLAT("id_strongholdinfo_wood_bonuses");
        mResourcesSubPage.mSubTitle.text = Utils.XLAT("id_strongholdinfo_all_current_wood_bonuses");
        mResourcesSubPage.mOwnedTitle.text = Utils.XLAT("id_strongholdinfo_lumber_mills_owned");
        mResourcesSubPage.mResourceIcon.spriteName = ConfigManager.inst.DB_Lookup.GetImage("wood");

        mResourcesSubPage.mOverallIncome.text = Utils.FormatThousands(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.WOOD).ToString());
        mResourcesSubPage.mCityCapacity.text = Utils.FormatThousands(CityManager.inst.GetTotalCapacityForResourceOfType(CityManager.ResourceTypes.WOOD).ToString());
        mResourcesSubPage.mUpKeep.text = "0";

        mResourcesSubPage.mVIPResouceBonus.text = "???";
        mResourcesSubPage.mHeroResourceBonus.text = "???";
        mResourcesSubPage.mItemResourceBonus.text = "???";
        mResourcesSubPage.mResearchBonus.text = "???";
        mResourcesSubPage.mTotalBonus.text = "???";

        PropergateBuildingList("lumber_mill");
    }
    public void OnSilverPanelPressed()
    {
        mResourcesPage.SetActive(true);
        mDetailsPage.SetActive(false);

        mResourcesSubPage.mTitle.text = Utils.XLAT("id_strongholdinfo_silver_bonuses");
        mResourcesSubPage.mSubTitle.text = Utils.XLAT("id_strongholdinfo_all_current_silver_bonuses");
        mResourcesSubPage.mOwnedTitle.text = Utils.XLAT("id_strongholdinfo_houses_owned");
        mResourcesSubPage.mResourceIcon.spriteName = ConfigManager.inst.DB_Lookup.GetImage("silver");

        mResourcesSubPage.mOverallIncome.text = Utils.FormatThousands(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.SILVER).ToString());
        mResourcesSubPage.mCityCapacity.text = Utils.FormatThousands(CityManager.inst.GetTotalCapacityForResourceOfType(CityManager.ResourceTypes.SILVER).ToString());
        mResourcesSubPage.mUpKeep.text = "0";

        mResourcesSubPage.mVIPResouceBonus.text = "???";
        mResourcesSubPage.mHeroResourceBonus.text = "???";
        mResourcesSubPage.mItemResourceBonus.text = "???";
        mResourcesSubPage.mResearchBonus.text = "???";
        mResourcesSubPage.mTotalBonus.text = "???";

        PropergateBuildingList("house");
    }
    public void OnOrePanelPressed()
    {
        mResourcesPage.SetActive(true);
        mDetailsPage.SetActive(false);

        mResourcesSubPage.mTitle.text = Utils.XLAT("id_strongholdinfo_ore_bonuses");
        mResourcesSubPage.mSubTitle.text = Utils.XLAT("id_strongholdinfo_all_current_ore_bonuses");
        mResourcesSubPage.mOwnedTitle.text = Utils.XLAT("id_strongholdinfo_mines_owned");
        mResourcesSubPage.mResourceIcon.spriteName = ConfigManager.inst.DB_Lookup.GetImage("ore");

        mResourcesSubPage.mOverallIncome.text = Utils.FormatThousands(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.ORE).ToString());
        mResourcesSubPage.mCityCapacity.text = Utils.FormatThousands(CityManager.inst.GetTotalCapacityForResourceOfType(CityManager.ResourceTypes.ORE).ToString());
        mResourcesSubPage.mUpKeep.text = "0";

        mResourcesSubPage.mVIPResouceBonus.text = "???";
        mResourcesSubPage.mHeroResourceBonus.text = "???";
        mResourcesSubPage.mItemResourceBonus.text = "???";
        mResourcesSubPage.mResearchBonus.text = "???";
        mResourcesSubPage.mTotalBonus.text = "???";

        PropergateBuildingList("mine");
    }
    /// <summary>
    /// All four resource handlers share this sub-page, so each one rewrites the titles, icon and
    /// figures. mBuildingItems keeps the spawned rows so that PropergateBuildingList can destroy
    /// them.
    /// </summary>
    [System.Serializable]
    public class ResourcesSubPage
    {
        public UISprite mResourceIcon;
        public UILabel mTitle;
        public UILabel mSubTitle;

        public UILabel mOverallIncome;
        public UILabel mYouOwn;
        public UILabel mCityCapacity;
        public UILabel mUpKeep;

        public UILabel mVIPResouceBonus;
        public UILabel mHeroResourceBonus;
        public UILabel mItemResourceBonus;
        public UILabel mResearchBonus;
        public UILabel mTotalBonus;

        public UILabel mOwnedTitle;

        public GameObject mResourceBuildingPrefab;
        public UIWidget mResourceBuildingContainer;

        [HideInInspector]
        public List<GameObject> mBuildingItems = new List<GameObject>();

    }
    #endregion

    /// <summary>
    /// Returns from any sub-page to the details page by hiding the resource, combat, overview and
    /// buildings pages.
    /// </summary>
    public void OnClosePanelBtnPressed()
    {
        mDetailsPage.SetActive(true);
        mResourcesPage.SetActive(false);
        mCombatPage.SetActive(false);
        mOverviewPage.SetActive(false);
        mBuildingsPage.SetActive(false);
    }

    /// <summary>
    /// Unsubscribes the rename handler before closing, so the closed dialog stops receiving rename
    /// events.
    /// </summary>
    public void OnCloseBtnPressed()
    {
        GameEngine.Instance.events.OnCityRenamed -= OnCityRenamed;
        UIManager.inst.CloseDlg(null);
    }

    /// <summary>
    /// Shows the rename popup and then has its RenameCity component fill in its own details.
    /// </summary>
    public void OnRenameCityBtnPressed()
    {
        mRenameCityPopup.SetActive(true);
        mRenameCityPopup.GetComponent<RenameCity>().SetDetails();
    }

    /// <summary>
    /// Rewrites only the city name label, using the same "City Name" prefix and colour tag that
    /// Show uses for the city panel.
    /// </summary>
    public void OnCityRenamed(string newName)
    {
        mDetailsCityPanel.mCityName.text = Utils.XLAT("City Name") + ": [aaaaaa]" + newName;
    }
    /// <summary>
    /// Runs the base open logic first and then Show, so every open rebuilds the lists and re-reads
    /// the city data.
    /// </summary>
    public override void OnOpen(UI.UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Show();
    }
}
