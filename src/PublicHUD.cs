using System;
using UnityEngine;
using UI;

/// <summary>
/// The main HUD: resources and gold, the lord portrait, the mini chat, the build queue, the group
/// quest button and the parts that belong to the city or to the world map (SwitchToPart). Its
/// handlers open the city screens: the building circle buttons (info, upgrade, train, research,
/// hospital, forge/armory/enhance, rally, reinforce, trade, watchtower, the dragon knight ones)
/// act on the building selected in the city (BuildingController.mSelectedBuildingItem), and the
/// HUD buttons open profile, alliance, mail, quests, bag, events and switch city and world.
/// </summary>
public class PublicHUD : Hud
{
    public HUDResource mFood;
    public HUDResource mWood;
    public HUDResource mOre;
    public HUDResource mSilver;
    public UILabel mGoldValue;

    public HeroMiniDlg heroMiniDlg;
    public TalentMiniDlg talentMiniDlg;
    public ChatMiniDlg chatMiniDlg;
    public HUDCityButtons mCityButtons;
    public GroupQuestBtn mGroupQuestBtn;
    public BuildQueueUI buildQueueUI;

    /// <summary>
    /// Spinner shown while the world map loads its tiles.
    /// </summary>
    public GameObject KingdomSpin;

    /// <summary>
    /// Parts shown by location: the city part, the world map part, the mini map part.
    /// </summary>
    public GameObject cityPart;
    public GameObject kingdomPart;
    public GameObject miniMapPart;

    /// <summary>
    /// The kingdom the world map looks at.
    /// </summary>
    public UILabel kingdomLabel;

    private GAME_LOCATION _location = GAME_LOCATION.CITY;

    public GAME_LOCATION CurrentLocation
    {
        get { return _location; }
    }

    #region show and parts

    public override void OnShow(UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        SwitchToPart(_location);
        RefreshResources(0);
        Oscillator.Instance.secondEvent -= RefreshResources;
        Oscillator.Instance.secondEvent += RefreshResources;
        mGroupQuestBtn.Init();
        Oscillator.Instance.secondEvent -= CheckVIPLapse;
        Oscillator.Instance.secondEvent += CheckVIPLapse;
        // Kept while the HUD hides: the "get more" buttons of the screens over it raise this too.
        GameEngine.Instance.events.onCityHUDResourceClicked -= OnCityHUDResourceClicked;
        GameEngine.Instance.events.onCityHUDResourceClicked += OnCityHUDResourceClicked;
    }

    /// <summary>
    /// A resource of the HUD (or a "get more" of a screen) was asked for: the resource items on
    /// that resource's tab, the gold store for gold.
    /// </summary>
    private void OnCityHUDResourceClicked(CityManager.ResourceTypes type)
    {
        if (type == CityManager.ResourceTypes.GOLD)
        {
            Utils.ShowIAPStore();
            return;
        }
        // The dialog's tabs: food, wood, ore, silver.
        int[] tabs = { 0, 1, 3, 2 };
        UIManager.inst.OpenDlg("UserOrBuyResourceItemsDlg", new UserOrBuyResourceItemsDlg.Parameter { selectedIndex = tabs[(int)type] }, true, true, true);
    }

    public override void OnHide(UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= RefreshResources;
            mGroupQuestBtn.Dispose();
            Oscillator.Instance.secondEvent -= CheckVIPLapse;
        }
    }

    private bool _vipActive;

    /// <summary>
    /// VIP time that runs out while the player plays brings up the notice of what it gave.
    /// </summary>
    private void CheckVIPLapse(int serverTime)
    {
        if (PlayerData.inst == null || PlayerData.inst.hostPlayer == null || PlayerData.inst.userData == null)
        {
            return;
        }
        bool active = PlayerData.inst.hostPlayer.VIPActive;
        if (_vipActive && !active)
        {
            UIManager.inst.OpenPopup("VIP/VIPLosePopup");
        }
        _vipActive = active;
    }

    public void ShowHUD()
    {
        Show(null);
    }

    public void HideHUD()
    {
        Hide(null);
    }

    /// <summary>
    /// Shows the parts that belong to the location: the city part in the city, the world part on
    /// the world map, the mini map part on the mini map; the tower has HUDs of its own, so only
    /// the common bar stays there.
    /// </summary>
    public void SwitchToPart(GAME_LOCATION location)
    {
        _location = location;
        bool city = location == GAME_LOCATION.CITY;
        bool map = location == GAME_LOCATION.WORLD || location == GAME_LOCATION.KINGDOM;
        bool miniMap = location == GAME_LOCATION.MINI_MAP;
        NGUITools.SetActive(cityPart, city);
        NGUITools.SetActive(kingdomPart, map);
        NGUITools.SetActive(miniMapPart, miniMap);
        if (!map)
        {
            NGUITools.SetActive(KingdomSpin, false);
        }
    }

    public void SetKingdomInfo(ActiveKingdom kingdom)
    {
        if (kingdom == null)
        {
            return;
        }
        kingdomLabel.text = string.Format("{0} #{1}", Utils.XLAT("id_kingdom"), kingdom.WorldID);
    }

    private void RefreshResources(int serverTime)
    {
        if (PlayerData.inst == null || PlayerData.inst.playerCityData == null || PlayerData.inst.userData == null)
        {
            return;
        }
        DB.CityResourceInfo resources = PlayerData.inst.playerCityData.resources;
        mFood.SetLevels((long)resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD), 0);
        mWood.SetLevels((long)resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.WOOD), 0);
        mOre.SetLevels((long)resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.ORE), 0);
        mSilver.SetLevels((long)resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.SILVER), 0);
        mGoldValue.text = Utils.FormatThousands(PlayerData.inst.userData.currency.gold.ToString());
    }

    #endregion

    #region building circle buttons

    private static CityManager.BuildingItem SelectedBuilding
    {
        get { return BuildingController.mSelectedBuildingItem; }
    }

    /// <summary>
    /// Information on the selected building, in the dialog of its kind.
    /// </summary>
    public void OnInfoBtnPressed()
    {
        CityManager.BuildingItem building = SelectedBuilding;
        if (building == null)
        {
            return;
        }
        string dlg = GetBuildingInfoDlg(building.mType);
        if (dlg != null)
        {
            UIManager.inst.OpenDlg(dlg, null, true, true, true);
        }
    }

    /// <summary>
    /// The information dialog of a building type.
    /// </summary>
    public static string GetBuildingInfoDlg(string buildingType)
    {
        switch (buildingType)
        {
            case "stronghold":
                return "BuildingInfo/StrongholdInfoDlg";
            case "farm":
            case "lumber_mill":
            case "mine":
            case "house":
                return "BuildingInfo/ResourceBuildingInfoDlg";
            case "storehouse":
                return "BuildingInfo/StoreHouseBuildingInfoDlg";
            case "barracks":
            case "stables":
            case "range":
            case "sanctum":
            case "workshop":
                return "BuildingInfo/TroopBuildingInfoDlg";
            case "fortress":
                return "BuildingInfo/TrapBuildingInfoDlg";
            case "military_tent":
                return "BuildingInfo/MilitaryTentBuildingInfoDlg";
            case "forge":
                return "BuildingInfo/ForgeBuildingInfoDlg";
            case "marketplace":
                return "BuildingInfo/MarketBuildingInfoDlg";
            case "embassy":
                return "BuildingInfo/EmbassyBuildingInfoDlg";
            case "war_rally":
                return "BuildingInfo/WarRallyBuildingInfoDlg";
            case "watchtower":
                return "BuildingInfo/WatchTowerBuildingInfoDlg";
            case "walls":
                return "BuildingInfo/WallBuildingInfoDlg";
            case "hospital":
                return "BuildingInfo/HospitalBuildingInfoDlg";
            case "university":
                return "BuildingInfo/UniversityBuildingInfoDlg";
            case "wish_well":
                return "BuildingInfo/WishWellBuildingInfoDlg";
            default:
                return null;
        }
    }

    /// <summary>
    /// Upgrade of the selected building to its next level.
    /// </summary>
    public void OnUpgradeBtnPressed()
    {
        CityManager.BuildingItem building = SelectedBuilding;
        if (building == null)
        {
            return;
        }
        // No target plot: the dialog upgrades the selected building (a plot is for a new one).
        UIManager.inst.OpenDlg("BuildingConstruction", new BuildingConstruction.Parameter
        {
            buildingid = building.mType,
            tarLevel = building.mLevel + 1
        }, true, true, true);
    }

    /// <summary>
    /// Troop training (or trap building, for the fortress) in the selected building.
    /// </summary>
    public void OnTrainBtnPressed()
    {
        CityManager.BuildingItem building = SelectedBuilding;
        if (building == null)
        {
            return;
        }
        TrainTroopDlg.Parameter param = new TrainTroopDlg.Parameter();
        param.BuildingID = building.mBuildingId;
        param.BuildingType = building.mType;
        UIManager.inst.OpenDlg("Barracks/TrainTroopDlg", param, true, true, true);
    }

    /// <summary>
    /// The research screen, listing the research trees.
    /// </summary>
    public void OnResearchBtnPressed()
    {
        UIManager.inst.OpenDlg("Research/ResearchDlg", null, true, true, true);
    }

    public void OnHospitalBtnPressed()
    {
        UIManager.inst.OpenDlg("Hospital/HospitalHealDlg", new HospitalHealDlg.Parameter(), true, true, true);
    }

    public void OnBlacksmithBtnPressed()
    {
        UIManager.inst.OpenDlg("Equipment/EquipmentForgeDlg", new EquipmentForgeDlg.Parameter { bagType = BagType.Hero }, true, true, true);
    }

    /// <summary>
    /// The armory: the lord's equipment store.
    /// </summary>
    public void OnGamblingBtnPressed()
    {
        UIManager.inst.OpenDlg("Equipment/EquipmentTreasuryDlg", new EquipmentTreasuryDlg.Parameter { bagType = BagType.Hero }, true, true, true);
    }

    public void OnEnhanceBtnPressed()
    {
        UIManager.inst.OpenDlg("Equipment/EquipmentEnhanceDlg", new EquipmentEnhanceDlg.Parameter { bagType = BagType.Hero }, true, true, true);
    }

    public void OnDKDetailPressed()
    {
        UIManager.inst.OpenDlg("DragonKnight/DragonKnightProfileDlg", null, true, true, true);
    }

    public void OnDKBlacksmithPressed()
    {
        UIManager.inst.OpenDlg("Equipment/DragonKnightEquipmentForgeDialog", new EquipmentForgeDlg.Parameter { bagType = BagType.DragonKnight }, true, true, true);
    }

    public void OnDKArmoryPressed()
    {
        UIManager.inst.OpenDlg("Equipment/DragonKnightEquipmentTreasuryDialog", new EquipmentTreasuryDlg.Parameter { bagType = BagType.DragonKnight }, true, true, true);
    }

    public void OnDKEnhancePressed()
    {
        UIManager.inst.OpenDlg("Equipment/DragonKnightEquipmentEnhanceDialog", new EquipmentEnhanceDlg.Parameter { bagType = BagType.DragonKnight }, true, true, true);
    }

    /// <summary>
    /// The alliance's war (war rally building), as the alliance home's war button opens it: the war's
    /// info loaded, then its dialog; without an alliance the join screen.
    /// </summary>
    public void OnRallyBtnPressed()
    {
        if (!InAlliance())
        {
            return;
        }
        new AllianceWarActivityUIData { Data = ActivityManager.Intance.allianceWar }.DisplayActivityDetail();
    }

    /// <summary>
    /// The reinforcements in the city (embassy); without an alliance the join screen.
    /// </summary>
    public void OnReinforceBtnPressed()
    {
        if (!InAlliance())
        {
            return;
        }
        UIManager.inst.OpenDlg("EmbassyDlg", null, true, true, true);
    }

    /// <summary>
    /// The alliance's resource help (marketplace): the members' requests, to send to, and the
    /// player's own requests; without an alliance the join screen.
    /// </summary>
    public void OnTradeBtnPressed()
    {
        if (!InAlliance())
        {
            return;
        }
        UIManager.inst.OpenDlg("Alliance/AllianceTradeDlg", null, true, true, true);
    }

    /// <summary>
    /// The item trading hall (trading post).
    /// </summary>
    public void OnGoodsTradeBtnPressed()
    {
        TradingHallPayload.Instance.ShowFirstScene(0);
    }

    /// <summary>
    /// The marches coming at the city (watchtower).
    /// </summary>
    public void OnWatchtowerBtnPressed()
    {
        UIManager.inst.OpenDlg("Watchtower/WatchtowerDlg", null, true, true, true);
    }

    /// <summary>
    /// True in an alliance; otherwise opens the join screen and returns false.
    /// </summary>
    private static bool InAlliance()
    {
        if (PlayerData.inst.allianceId > 0)
        {
            return true;
        }
        UIManager.inst.OpenDlg("Alliance/AllianceJoinDlg", null, true, true, true);
        return false;
    }

    #endregion

    #region HUD buttons

    public void OnActivityBtPressed()
    {
        UIManager.inst.OpenDlg("Activity/ActivityMainDlg", null, true, true, true);
    }

    /// <summary>
    /// The recall event's entrance: once the player's own data is fresh, the recaller's screen, or the
    /// returning player's (user type 1).
    /// </summary>
    public void OnGloryCallbackBtnPressed()
    {
        GloryCallbackActivityPayload payload = GloryCallbackActivityPayload.Instance;
        if (!payload.CanOpen(true))
        {
            return;
        }
        bool returning = payload.Activity.UserType == 1;
        OperationTrace.TraceClick(returning ? ClickArea.PrestigeReturn : ClickArea.PrestigeCallback);
        payload.FetchUserData(() => UIManager.inst.OpenDlg(returning ? "GloryCallback/PrestigeReturnDlg" : "GloryCallback/GloryCallbackMainDlg", null, true, true, true));
    }

    public void OnAvatarBtnPressed()
    {
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlg", null, true, true, true);
    }

    public void OnAllianceBtnPressed()
    {
        if (!InAlliance())
        {
            return;
        }
        UIManager.inst.OpenDlg("Alliance/AllianceDlg", new AllianceDlg.Parameter(), true, true, true);
    }

    public void OnMailBtnPressed()
    {
        UIManager.inst.OpenDlg("Mail/MailMainDlg", new MailMainDlg.Parameter(), true, true, true);
    }

    public void OnQuestBtnPressed()
    {
        UIManager.inst.OpenDlg("QuestDlg", null, true, true, true);
    }

    public void OnBagBtnPressed()
    {
        UIManager.inst.OpenDlg("ItemStore/ItemStoreDlg", null, true, true, true);
    }

    private bool _talentBarBuilt;

    /// <summary>
    /// The bar of the lord's active talents: its slots built the first time, then shown; pressed
    /// again while it shows, it hides.
    /// </summary>
    public void OnTalentBtnPressed()
    {
        if (!_talentBarBuilt)
        {
            talentMiniDlg.Init();
            _talentBarBuilt = true;
        }
        if (talentMiniDlg.gameObject.activeSelf)
        {
            talentMiniDlg.Hide();
        }
        else
        {
            talentMiniDlg.Show();
        }
    }

    /// <summary>
    /// Switches between the city and the world map under the cloud cover; a city in the abyss goes
    /// to the abyss's map (the abyss's own way there), and on the abyss's map it offers the way home.
    /// </summary>
    public void OnWorldBtnPressed()
    {
        if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode)
        {
            PitExplorePayload.Instance.LeavePitExplore();
            return;
        }
        if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && PlayerData.inst.IsInPit)
        {
            PitExplorePayload.Instance.EnterPitExplore();
            return;
        }
        GameEngine.GameMode target = GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode
            ? GameEngine.GameMode.PVPMode
            : GameEngine.GameMode.CityMode;
        UIManager.inst.CloseDlg(null);
        UIManager.inst.Cloud.CoverCloud(delegate
        {
            GameEngine.Instance.CurrentGameMode = target;
        });
    }

    #endregion

    #region world map and mini map parts

    /// <summary>
    /// The coordinate search of the world map.
    /// </summary>
    public void OnSearchBtnPressed()
    {
        UIManager.inst.OpenDlg("PopupSearchCoordinates", null, true, true, true);
    }

    /// <summary>
    /// The monsters near the city.
    /// </summary>
    public void OnQuickSearchBtnPressed()
    {
        UIManager.inst.OpenPopup("QuickSearchPopup");
    }

    /// <summary>
    /// The bookmarked tiles.
    /// </summary>
    public void OnBookmarkBtnPressed()
    {
        UIManager.inst.OpenPopup("Bookmark/BookmarkPopup");
    }

    /// <summary>
    /// The mini map of the kingdom the map looks at; the kingdom map hides behind it until the mini
    /// map is clicked or left.
    /// </summary>
    public void OnMiniMapBtnPressed()
    {
        MiniMapSystem.Init();
        PVPSystem.Instance.Hide();
        MiniMapSystem.Instance.Open();
    }

    /// <summary>
    /// Back from the mini map to the kingdom map where it was.
    /// </summary>
    public void OnMiniMapBackBtnPressed()
    {
        MiniMapSystem.Instance.OnMiniCameraClicked(PVPSystem.Instance.Map.CurrentKXY);
    }

    /// <summary>
    /// The mini map's toggles: resource tiles and alliance members shown or not.
    /// </summary>
    public void OnMiniMapResourceToggled()
    {
        if (UIToggle.current.value)
            MiniMapSystem.Instance.ShowResources();
        else
            MiniMapSystem.Instance.HideResources();
    }

    public void OnMiniMapAllianceToggled()
    {
        if (UIToggle.current.value)
            MiniMapSystem.Instance.ShowAlliance();
        else
            MiniMapSystem.Instance.HideAlliance();
    }

    /// <summary>
    /// The world: every kingdom, listed and on the world view, as the relocation shows it.
    /// </summary>
    public void OnWorldListBtnPressed()
    {
        PVPMapData.Initialize();
        UIManager.inst.tileCamera.SetXYPlane(new Plane(Vector3.back, Vector3.zero));
        WorldSystem.Create().EnterWorldSystem(WorldSystem.State.List);
    }

    #endregion
}
