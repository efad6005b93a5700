/*
 * Shows the alliance buildings of one category tab and lets the player jump to a placed building
 * or start placing one on the world map. AllianceCityDlg collects the building config ids for the
 * tab selected in buttonBar and takes row views from a pool under gridTab2. It binds each row with
 * SetData, passing the dialog's Parameter along. Each AllianceBuildingItem fills its labels from
 * AllianceBuildUtils and, once placed, redraws itself on every Oscillator second tick. The dialog
 * rebuilds the whole list on a tab change, on removal of fortress or super mine records, and on a
 * "delFortress" message; UpdateUI is deferred until Start has run.
 */
using I2.Loc;
using DB;

using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// One row of the dialog's list, bound to one building config id; SetData must run before any click
/// handler, because every handler reads buildingConfigId.
/// </summary>
public class AllianceBuildingItem : MonoBehaviour
{
    public Icon icon;
    public UILabel stateLabel;
    public UILabel lockLabel;
    public UIButton button;
    public UILabel coordinatesLabel;
    public UILabel durability;
    public GameObject iconContainer;
    public UILabel fortressName;
    public GameObject durabilityRoot;
    public GameObject descRoot;
    public UILabel descLabel;
    public UILabel buttonLabel;

    /// <summary>
    /// Makes the icon load only once per binding; Clear resets it, so a pooled row reused for
    /// another building loads a new icon.
    /// </summary>
    private bool isInit = false;
    private long buildingConfigId;

    /// <summary>
    /// When non-null, its targetLocation is where placement starts and the last placement argument
    /// is false; when null, PlaceLocation is used and that argument is true.
    /// </summary>
    private AllianceCityDlg.Parameter m_Parameter;

    /// <summary>
    /// Uses the city location unless the player has alliance data whose fortress area does not
    /// contain the city and a main fortress exists; then the main fortress location is used.
    /// Example: with no alliance data the city location is returned even if a fortress exists.
    /// </summary>
    public Coordinate PlaceLocation
    {
        get
        {
            if (PlayerData.inst.allianceData != null && !PlayerData.inst.allianceData.FortressContainsCoordinate(PlayerData.inst.CityData.Location))
            {
                AllianceFortressData data = DBManager.inst.DB_AllianceFortress.GetMyMainFortress();
                if (data != null)
                {
                    return data.Location;
                }
            }

            return PlayerData.inst.CityData.Location;
        }
    }

    public long BuildingConfigId { get { return buildingConfigId; } }


    /// <summary>
    /// Draws the row at once, but only placed buildings subscribe to the per-second tick, so
    /// unplaced rows are drawn just this once. Each call on a placed building adds one more
    /// subscription, so Clear must run before the row is bound again.
    /// </summary>
    public void SetData(long buildingConfigId, AllianceCityDlg.Parameter parameter)
    {
        this.buildingConfigId = buildingConfigId;
        m_Parameter = parameter;
        Refresh();

        if (AllianceBuildUtils.CheckBuildIsPlace(buildingConfigId))
        {
            AddEventHandler();
        }
    }

    /// <summary>
    /// The dialog calls this before returning the row to its pool, so the released row holds no
    /// icon and no tick subscription.
    /// </summary>
    public void Clear()
    {
        icon.Dispose();
        isInit = false;

        RemoveEventHandler();
    }

    /// <summary>
    /// Reads every label from AllianceBuildUtils and does nothing when the config id has no static
    /// info. It runs on bind and, for placed buildings, every second, so the durability number
    /// keeps following the current value.
    /// </summary>
    private void Refresh()
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (info != null)
        {
            bool isLocked = false;

            // GetBuildStateDesc fills isLocked, which sends the text to lockLabel or stateLabel;
            // exactly one of the two labels is shown.
            string desc = AllianceBuildUtils.GetBuildStateDesc(buildingConfigId, ref isLocked);

            NGUITools.SetActive(lockLabel.gameObject, isLocked);
            NGUITools.SetActive(stateLabel.gameObject, !isLocked);
            if (isLocked)
            {
                lockLabel.text = desc;
            }
            else
            {
                stateLabel.text = desc;
            }

            coordinatesLabel.text = AllianceBuildUtils.GetBuildCoordinatesDesc(buildingConfigId);

            NGUITools.SetActive(coordinatesLabel.gameObject, AllianceBuildUtils.CheckBuildIsPlace(buildingConfigId));

            NGUITools.SetActive(button.gameObject, AllianceBuildUtils.CheckBuildCanBuild(buildingConfigId));
            // The button's visibility comes from CheckBuildCanBuild above, and its text comes from
            // CheckIsClearAwway: relocate when true, place when false.
            buttonLabel.text = AllianceBuildUtils.CheckIsClearAwway(buildingConfigId) ? Utils.XLAT("alliance_building_uppercase_relocate") : Utils.XLAT("id_uppercase_place");
            
            string buildDesc = AllianceBuildUtils.GetBuildDesc(buildingConfigId);

            // A non-empty building description takes the durability row's place; descRoot and
            // durabilityRoot are never both active after this branch.
            if (!string.IsNullOrEmpty(buildDesc))
            {
                descRoot.SetActive(true);
                durabilityRoot.SetActive(false);
                descLabel.text = buildDesc;
            }
            else
            {
                descRoot.SetActive(false);
                durabilityRoot.SetActive(true);
                durability.text = AllianceBuildUtils.CalcMyAllianceBuildingDurability(buildingConfigId).ToString();
            }

            // The icon is set only on the first Refresh after binding, so the per-second redraw
            // does not reload it.
            if(!isInit)
            {
                isInit = true;
                icon.SetData(false, AllianceBuildUtils.GetIconPathByAllianceBuildingType(info.type), new string[] { AllianceBuildUtils.GetBuildName(buildingConfigId) });
            }

            fortressName.text = AllianceBuildUtils.GetBuildName(buildingConfigId);

            // Locked or frozen buildings get a grey icon. The else branch matters for pooled rows,
            // which may still be grey from an earlier building.
            if (AllianceBuildUtils.CheckBuildIsLock(buildingConfigId) || AllianceBuildUtils.CheckBuildingIsFreeze(buildingConfigId))
            {
                GreyUtility.Grey(iconContainer);
            }
            else
            {
                GreyUtility.Normal(iconContainer);
            }
        }
    }

    /// <summary>
    /// Only placed buildings navigate: the dialog closes, the building's coordinate is copied field
    /// by field into an LPTile, and LinkerHub goes to that tile. Unplaced rows ignore the click.
    /// </summary>
    public void OnGotoClick()
    {
        if (AllianceBuildUtils.CheckBuildIsPlace(buildingConfigId))
        {
            Coordinate co = AllianceBuildUtils.GetBuildCoordinate(buildingConfigId);
            UIManager.inst.CloseDlg(null);

            LPTile lpos = new LPTile();
            lpos.k = co.K;
            lpos.x = co.X;
            lpos.y = co.Y;

            LinkerHub.Instance.LHGotoTile(lpos);
        }
    }

    /// <summary>
    /// Only config type 7 reacts, and it opens the activity dialog only while ActivityManager
    /// reports a portal; every other type returns without effect.
    /// </summary>
    public void OnBuildingTexturePressed()
    {
        var data = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (data == null) return;
        var type = data.type;

        switch (type)
        {
            case 7:
                if (ActivityManager.Intance.isPortalExist)
                    UIManager.inst.OpenDlg("Activity/ActivityMainDlg", null, true, true, true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Checks rank first, then the world, then dispatches on the config type and closes this
    /// dialog. Types 0, 1, 8 and 10 need R5, and all other types need R4 or R5; for type 7 a
    /// different toast text is shown. Any failed check shows a 3-second toast and returns without
    /// closing.
    /// </summary>
    public void OnBuildBtPressHandler()
    {
        var data = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (data == null) return;

        if (data.type == 0 || data.type == 1
            || data.type == 8 || data.type == 10)
        {
            if (!Utils.IsR5Member())
            {
                string content = ScriptLocalization.Get("toast_alliance_fort_only_leader_can_place", true);
                UIManager.inst.toast.Show(content, null, 3.0f);
                return;
            }
        }
        else
        {
            if (!Utils.IsR5Member() && !Utils.IsR4Member())
            {
                string content = ScriptLocalization.Get("toast_alliance_building_place_rank_not_enough", true);
                if (data.type == 7)
                {
                    content = ScriptLocalization.Get("toast_alliance_building_place_leader_only", true);
                }

                UIManager.inst.toast.Show(content, null, 3.0f);
                return;
            }
        }

        // Placement is refused while the player's city is in a world that MapUtils.IsPitWorld
        // accepts, even after the rank check has passed.
        if (MapUtils.IsPitWorld(PlayerData.inst.CityData.Location.K))
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("exception_1008010", true), null, 3.0f);
            return;
        }

        // Types 3 to 6 share PlaceSuperMine. A type with no case places nothing, but the dialog
        // still closes below.
        switch (data.type)
        {
            case 0:
                PlaceFortress();
                break;
            case 1:
                PlaceTurret();
                break;
            case 2:
                PlaceWareHouse();
                break;
            case 3:
            case 4:
            case 5:
            case 6:
                PlaceSuperMine(data.type);
                break;
            case 7:
                PlaceAlliancePortal();
                break;
            case 9:
                PlaceAllianceAltar();
                break;
            case 8:
                PlaceHospital();
                break;
            case 10:
                PlaceAllianceValhalla();
                break;
        }

        UIManager.inst.CloseDlg(null);
    }

    /// <summary>
    /// Every Place method follows this pattern: outside PVP mode, the mode switch and the placement
    /// call both run inside the CoverCloud callback, so the map is in PVP mode before placement
    /// starts. Already in PVP mode, placement is entered at once.
    /// </summary>
    private void PlaceFortress()
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_FORTRESS, buildingConfigId, (m_Parameter == null));
            });
        }
        else
        {
            PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_FORTRESS, buildingConfigId, (m_Parameter == null));
        }
    }

    /// <summary>
    /// Same flow as PlaceFortress, but it calls the map's turret placement entry, which takes no
    /// TeleportMode.
    /// </summary>
    private void PlaceTurret()
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.EnterPlaceTurretMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, buildingConfigId, (m_Parameter == null));
            });
        }
        else
        {
            PVPSystem.Instance.Map.EnterPlaceTurretMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, buildingConfigId, (m_Parameter == null));
        }
    }

    private void PlaceWareHouse()
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_WAREHOUSE, buildingConfigId, (m_Parameter == null));
            });
        }
        else
        {
            PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_WAREHOUSE, buildingConfigId, (m_Parameter == null));
        }
    }

    private void PlaceSuperMine(int type)
    {
        // PLACE_FARM is the fallback, so any type outside 3 to 6 would also place in farm mode;
        // the dispatcher only sends 3 to 6.
        TeleportMode mode = TeleportMode.PLACE_FARM;

        switch (type)
        {
            case 3:
                mode = TeleportMode.PLACE_FARM;
                break;
            case 4:
                mode = TeleportMode.PLACE_SAWMILL;
                break;
            case 5:
                mode = TeleportMode.PLACE_MINE;
                break;
            case 6:
                mode = TeleportMode.PLACE_HOUSE;
                break;
        }

        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, mode, buildingConfigId, (m_Parameter == null));
            });
        }
        else
        {
            PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, mode, buildingConfigId, (m_Parameter == null));
        }
    }

    /// <summary>
    /// Config type 9 reaches this method and uses the dragon altar teleport mode.
    /// </summary>
    private void PlaceAllianceAltar()
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_DRAGON_ALTAR, buildingConfigId, (m_Parameter == null));
            });
        }
        else
        {
            PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_DRAGON_ALTAR, buildingConfigId, (m_Parameter == null));
        }
    }

    private void PlaceAlliancePortal()
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_PORTAL, buildingConfigId, (m_Parameter == null));
            });
        }
        else
        {
            PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_PORTAL, buildingConfigId, (m_Parameter == null));
        }
    }

    private void PlaceHospital()
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_HOSPITAL, buildingConfigId, (m_Parameter == null));
            });
        }
        else
        {
            PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_HOSPITAL, buildingConfigId, (m_Parameter == null));
        }
    }

    /// <summary>
    /// Config type 10 reaches this method; like fortress and turret placement, it is only allowed
    /// for R5.
    /// </summary>
    private void PlaceAllianceValhalla()
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_VALHALLA, buildingConfigId, (m_Parameter == null));
            });
        }
        else
        {
            PVPSystem.Instance.Map.EnterTeleportMode((m_Parameter != null) ? m_Parameter.targetLocation : PlaceLocation, TeleportMode.PLACE_VALHALLA, buildingConfigId, (m_Parameter == null));
        }
    }

    /// <summary>
    /// The handler runs once per Oscillator second and simply calls Refresh; the int argument is
    /// ignored.
    /// </summary>
    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += UpdateDurability;
    }

    private void UpdateDurability(int time)
    {
        Refresh();
    }

    /// <summary>
    /// Checks IsAvailable first, so Clear can still run when the Oscillator instance is no longer
    /// available.
    /// </summary>
    private void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= UpdateDurability;
        }
    }
}

/// <summary>
/// Dialog that lists alliance buildings by category tab. It keeps the bound rows in items, recycles
/// their objects through pools, and uses flags to hold back the first rebuild until Start.
/// </summary>
public class AllianceCityDlg : Dialog {

    public UILabel title;
    public UIButtonBar buttonBar;
    public UIGrid grid;
    public AllianceBuildingItem itemPrefab;
    public UIScrollView scrollView;
    public GameObject itemRoot;
    public UIGrid gridTab2;
    public UIScrollView scrollViewTab2;

    public GameObject content;
    public GameObject contentTab2;
    public UILabel hintLabel;
    //                                                  防御建筑                                                   资源建筑                        资源仓库                        联盟建筑
    private List<int>[] BUILDING_CATEGORIES = new List<int>[] { new List<int>() { 0, 1 }, new List<int>() { 3, 4, 5, 6 }, new List<int>() { 2, 8 }, new List<int>() { 7, 9, 10 }, new List<int>() { int.MaxValue } };
    /// <summary>
    /// Indexed by buttonBar.SelectedIndex, like BUILDING_CATEGORIES: tab 0 shows the first key, and
    /// tab 3 shows the fourth.
    /// </summary>
    private List<string> HINT_TEXT_KEYS = new List<string> { "alliance_city_fort_brief_description", "alliance_city_resources_brief_description", "alliance_storehouse_resources_tip", "alliance_city_other_brief_description" };

    /// <summary>
    /// Each UpdateUI re-creates this pool from itemPrefab under gridTab2 in Init.
    /// </summary>
    private GameObjectPool pools = new GameObjectPool();
    private List<AllianceBuildingItem> items = new List<AllianceBuildingItem>();
    private bool init = false;
    /// <summary>
    /// UpdateUI sets this when called before Start, and Start replays the rebuild once.
    /// </summary>
    private bool needRefresh = false;
    private bool isStart = false;
    /// <summary>
    /// Port for "delFortress" messages; OnMarchCollitionHandler is hooked to it while the dialog is
    /// open.
    /// </summary>
    private HubPort cancelRall = MessageHub.inst.GetPortByAction("delFortress");

    private Parameter m_Parameter;

    /// <summary>
    /// Parameter is null when the dialog opens without one; rows then start placement from their
    /// PlaceLocation.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        m_Parameter = orgParam as Parameter;

        UpdateUI();

        addEventHandler();
    }

    /// <summary>
    /// Rows are released into the pool first and then the pool itself is emptied; the handlers are
    /// unhooked last.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        Clear();

        pools.Clear();

        removeEventHandler();
    }

    void Start()
    {
        isStart = true;
        if (needRefresh)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Rebuilds the list for the current tab: reset the pool and release old rows, collect static
    /// info for every config type in the tab's category, bind one pooled row per building, apply
    /// the super mine rule, then reposition. Example: tab 1 gathers types 3, 4, 5 and 6, in that
    /// order.
    /// </summary>
    private void UpdateUI()
    {
        if(!isStart)
        {
            needRefresh = true;
            return;
        }
        title.text = ScriptLocalization.Get("alliance_city_uppercase_title", true);
        needRefresh = false;
        // Init resets the pool before Clear releases the old rows into it, so the released rows go
        // into the freshly initialized pool.
        Init();
        Clear();
        List<AllianceBuildingStaticInfo> buildingInfos = new List<AllianceBuildingStaticInfo>();
        foreach (var c in BUILDING_CATEGORIES[buttonBar.SelectedIndex])
        {
            buildingInfos.AddRange(ConfigManager.inst.DB_AllianceBuildings.GetTotalBuildings(c));
        }

        for (int i = 0; i < buildingInfos.Count; i++)
        {
            AllianceBuildingItem item = GetItem();
    
            item.SetData(buildingInfos[i].internalId, m_Parameter);
            items.Add(item);
        }

        hintLabel.text = I2.Loc.ScriptLocalization.Get(HINT_TEXT_KEYS[buttonBar.SelectedIndex], true);

        UpdateSuperMineUI(buildingInfos);

        grid.repositionNow = true;
        grid.Reposition();

        // Movement is Unrestricted only around ResetPosition and is then set back to Vertical; the
        // same is done for the second scroll view.
        scrollView.movement = UIScrollView.Movement.Unrestricted;
        scrollView.ResetPosition();
        scrollView.movement = UIScrollView.Movement.Vertical;

        gridTab2.repositionNow = true;
        gridTab2.Reposition();

        scrollViewTab2.movement = UIScrollView.Movement.Unrestricted;
        scrollViewTab2.ResetPosition();
        scrollViewTab2.movement = UIScrollView.Movement.Vertical;
    }

    /// <summary>
    /// Applies only on tab 1. If any listed building is placed, every other building that is
    /// neither placed nor locked has its row overridden: button and durability hidden, cannot-place
    /// texts shown and icon greyed. Example: with type 3 placed, an unlocked, unplaced type 4 row
    /// is greyed, while a locked row keeps its normal look.
    /// </summary>
    private void UpdateSuperMineUI(List<AllianceBuildingStaticInfo> infos)
    {
        if (buttonBar.SelectedIndex != 1)
        {
            return;
        }
        var placedInfo = infos.Find(x => AllianceBuildUtils.CheckBuildIsPlace(x.internalId));

        if (placedInfo != null)
        {
            for (int i = 0; i < infos.Count; i++)
            {
                var info = infos[i];
                if (info.internalId != placedInfo.internalId)
                {
                    if (!AllianceBuildUtils.CheckBuildIsPlace(info.internalId))
                    {
                        var item = items.Find(x => x.BuildingConfigId == info.internalId);
                        if (item != null && !AllianceBuildUtils.CheckBuildIsLock(info.internalId))
                        {
                            NGUITools.SetActive(item.button.gameObject, false);
                            NGUITools.SetActive(item.durabilityRoot, false);
                            NGUITools.SetActive(item.descRoot.gameObject, true);
                            item.stateLabel.text = Utils.XLAT("alliance_resource_building_cannot_place");
                            item.descLabel.text = Utils.XLAT("alliance_resource_building_cannot_place_description");
                            GreyUtility.Grey(item.iconContainer);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Payloads that are not a Hashtable or lack "fortress_id" are ignored. Otherwise the id is
    /// parsed with DatabaseTools.UpdateData, that fortress is deleted from DB_AllianceFortress, and
    /// the list is rebuilt.
    /// </summary>
    private void OnMarchCollitionHandler(object orgSrc)
    {
        Hashtable src = orgSrc as Hashtable;
        if (src == null) return;

        if (src.ContainsKey("fortress_id"))
        {
            string fortressString = src["fortress_id"].ToString();
            long fortressID = 0;
            DatabaseTools.UpdateData(fortressString, out fortressID);
            DBManager.inst.DB_AllianceFortress.DelMyFortressData(fortressID);
            UpdateUI();
        }
    }

    //打开界面后设定。之后将不再改变
    private void Init()
    {
        // The first tab and the selection handler are set only on the first Init. Because init is
        // never reset in this class, later rebuilds, and a reopen of the same instance, keep the
        // tab the user picked.
        if (!init)
        {
            init = true;
            buttonBar.SelectedIndex = 0;
            buttonBar.OnSelectedHandler = OnSelectedHandler;
        }
        pools.Clear();
        pools.Initialize(itemPrefab.gameObject, gridTab2.gameObject);

        // Rows are created under gridTab2, so contentTab2 is shown and content is hidden.
        content.SetActive(false);
        contentTab2.SetActive(true);
    }

    /// <summary>
    /// Each subscription here must be undone in removeEventHandler; OnClose does that, so these
    /// handlers do not fire after the dialog closes.
    /// </summary>
    private void addEventHandler()
    {
        DBManager.inst.DB_AllianceFortress.onDataRemoved += OnRemove;
        DBManager.inst.DB_AllianceSuperMine.onDataRemove += OnSuperMineDataRemove;
        cancelRall.AddEvent(OnMarchCollitionHandler);
    }

    private void OnRemove(AllianceFortressData data)
    {
        UpdateUI();
    }

    /// <summary>
    /// Mirrors addEventHandler one for one.
    /// </summary>
    private void removeEventHandler()
    {
        DBManager.inst.DB_AllianceFortress.onDataRemoved -= OnRemove;
        DBManager.inst.DB_AllianceSuperMine.onDataRemove -= OnSuperMineDataRemove;
        cancelRall.RemoveEvent(OnMarchCollitionHandler);
    }

    private void OnSelectedHandler(int index)
    {
        UpdateUI();
    }

    private void OnSuperMineDataRemove(AllianceSuperMineData data)
    {
        UpdateUI();
    }

    /// <summary>
    /// Each row drops its icon and tick subscription before it is released, so a pooled row never
    /// keeps redrawing its old building.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].Clear();
            pools.Release(items[i].gameObject);
        }

        items.Clear();
    }

    /// <summary>
    /// Takes a row from the pool under gridTab2 and activates it; the caller binds it with SetData
    /// and adds it to items so Clear can release it later.
    /// </summary>
    private AllianceBuildingItem GetItem()
    {
        GameObject go = pools.AddChild(gridTab2.gameObject);
        AllianceBuildingItem item = go.GetComponent<AllianceBuildingItem>();
        NGUITools.SetActive(go, true);
        
        return item;
    }

    /// <summary>
    /// Given to OnOpen and passed to every row; when set, targetLocation is where placement starts
    /// instead of the row's PlaceLocation.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        public Coordinate targetLocation;
    }
}
