/*
 * Drives the kingdom map screen and turns taps on map tiles into march, rally, teleport, scout and
 * recall requests. Setup registers data-change listeners, builds troop views and hands the map
 * data to the map. Shutdown reverses this, so a lifetime runs Setup, then paired Show/Hide calls,
 * then Shutdown. While the screen is shown, block-request and block-enter events drive a loading
 * spinner and the ready flag. Most tile actions read Map.SelectedTile, check free march slots,
 * existing marches or rallies, or the relocation repent state, and then open MarchAllocDlg with a
 * march type chosen from the tile type. Database change events are routed to the affected tile so
 * it refreshes its UI, effects or border mesh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class PVPController : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key that records that the kingdom info popup has already been shown once;
    /// OnEnterKingdomBlock checks only whether the key exists, not its stored value.
    /// </summary>
    public const string SHOW_KINGDOM_INFO = "KingdomInfo";
    public PVPMap Map;
    /// <summary>
    /// Map data passed to Setup; Show, Hide, the tile refresh handlers and the teleport checks all
    /// read it, so Setup must run before any of them, and Shutdown sets it back to null.
    /// </summary>
    DynamicMapData m_MapData;
    /// <summary>
    /// Pool created with the controller; its views are only instantiated in Setup, parented under
    /// this object's transform.
    /// </summary>
    Troops.TroopViewPool m_TroopViewPool = new Troops.TroopViewPool();

    public Troops.TroopViewPool troopViewManager
    {
        get { return this.m_TroopViewPool; }
    }

    /// <summary>
    /// Becomes true only when a kingdom block has been entered after Show; Hide and Shutdown both
    /// clear it, so it reflects the current visit and not a previous one.
    /// </summary>
    bool m_Ready = false;
    public bool IsReady { get { return m_Ready;} }

    /// <summary>
    /// Listeners are registered before the map is set up, and the troop views are created before
    /// the map so they exist once the map starts drawing; the map data is stored last.
    /// </summary>
    public void Setup(DynamicMapData mapData)
    {
        RegisterListeners();
        m_TroopViewPool.CreateTroopViews(transform);
        Map.Setup(mapData);
        m_MapData = mapData;
    }

    /// <summary>
    /// Undoes Setup: unhooks every database listener that RegisterListeners added, shuts the map
    /// down and drops the map data, so calling Show afterwards needs a fresh Setup.
    /// </summary>
    public void Shutdown()
    {
        UnregisterListeners();
        Map.Shutdown();
        m_MapData = null;
        m_Ready = false;
    }

    /// <summary>
    /// Switches the HUD, camera and music to the kingdom and subscribes to the map data's block
    /// events. Each Show must be followed by Hide before the next Show, since adding the same
    /// handlers to a C# event twice makes each of them run twice.
    /// </summary>
    public void Show(bool focusOnMyCity)
    {
        UIManager.inst.publicHUD.SwitchToPart(GAME_LOCATION.KINGDOM);
        UIManager.inst.tileCamera.ActiveKingdomOnly = true;
        AudioManager.Instance.PlayBGM("bgm_kingdom2");
        UIManager.inst.tileCamera.gameObject.SetActive(true);

        m_MapData.OnRequestKingdomBlock += OnRequestKingdomBlock;
        m_MapData.OnEnterKingdomBlock += OnEnterKingdomBlock;

        // Resetting the current kingdom coordinate and setting ForceUpdate makes the map treat the
        // next update as a fresh position, so the visible tiles are rebuilt even if the camera has
        // not moved.
        Map.CurrentKXY = default(Coordinate);
        Map.ForceUpdate = true;
        // Focus jumps to the player's city only when asked to and when the city's kingdom is not a
        // pit world; in every other case no GotoLocation call is made here.
        if (focusOnMyCity && !MapUtils.IsPitWorld(PlayerData.inst.CityData.Location.K))
        {
            Map.GotoLocation(PlayerData.inst.CityData.Location);
        }
    }

    /// <summary>
    /// Mirror of Show: disables the tile camera, removes the two block handlers added by Show,
    /// clears the ready flag and closes any open touch circle on the map.
    /// </summary>
    public void Hide()
    {
        UIManager.inst.tileCamera.gameObject.SetActive(false);
        m_MapData.OnRequestKingdomBlock -= OnRequestKingdomBlock;
        m_MapData.OnEnterKingdomBlock -= OnEnterKingdomBlock;
        m_Ready = false;

        UIManager.inst.CloseKingdomTouchCircle();
    }

    /// <summary>
    /// Subscribes to change events from eight database tables; each handler looks up the affected
    /// tile in m_MapData and refreshes it. UnregisterListeners must remove exactly the same set, so
    /// any handler added here has to be removed there too.
    /// </summary>
    void RegisterListeners()
    {
        DBManager.inst.DB_City.onDataChanged += OnCityDataChanged;
        DBManager.inst.DB_ZoneBorder.onCreated += OnFortressBorderUpdated;
        DBManager.inst.DB_ZoneBorder.onUpdated += OnFortressBorderUpdated;
        DBManager.inst.DB_AllianceFortress.onDataRemoved += OnFortressDataRemoved;
        DBManager.inst.DB_AllianceFortress.onDataUpdate += OnFortressUpdated;
        DBManager.inst.DB_AllianceHospital.onDataChanged += OnHospitalDataChanged;
        DBManager.inst.DB_AllianceBoss.onDataChanged += OnBossDataChanged;
        DBManager.inst.DB_AllianceTemple.onDataChanged += OnTempleDataChanged;
      }

    void UnregisterListeners()
    {
        DBManager.inst.DB_City.onDataChanged -= OnCityDataChanged;
        DBManager.inst.DB_ZoneBorder.onCreated -= OnFortressBorderUpdated;
        DBManager.inst.DB_ZoneBorder.onUpdated -= OnFortressBorderUpdated;
        DBManager.inst.DB_AllianceFortress.onDataRemoved -= OnFortressDataRemoved;
        DBManager.inst.DB_AllianceFortress.onDataUpdate -= OnFortressUpdated;
        DBManager.inst.DB_AllianceHospital.onDataChanged -= OnHospitalDataChanged;
        DBManager.inst.DB_AllianceBoss.onDataChanged -= OnBossDataChanged;
        DBManager.inst.DB_AllianceTemple.onDataChanged -= OnTempleDataChanged;
    }
    /// <summary>
    /// Refreshes the UI of the tile at the temple's location; a null temple record or a location
    /// with no loaded tile is ignored.
    /// </summary>
    void OnTempleDataChanged(AllianceTempleData templeData)
    {
       if(null != templeData)
        {
            var tile = m_MapData.GetTileAt(templeData.Location);
            if (null != tile)
            {
                tile.UpdateUI();
            }
        }
    }

    /// <summary>
    /// Receives only a city id, so the city record is fetched from the database first and its
    /// location is used to find the PVP tile; both the visual effects and the UI of that tile are
    /// refreshed.
    /// </summary>
    void OnCityDataChanged(long cityid)
    {
        var cityData = DBManager.inst.DB_City.Get(cityid);
        var tileData = m_MapData.GetPVPTile(cityData.cityLocation);
        if (tileData != null)
        {
            tileData.UpdateVFX();
            tileData.UpdateUI();
        }
    }

    /// <summary>
    /// Handles both the creation and the update of a zone border, rebuilding the border mesh on the
    /// tile at the border's location; tiles that are not loaded are skipped.
    /// </summary>
    void OnFortressBorderUpdated(ZoneBorderData borderData)
    {
        var tileData = m_MapData.GetTileAt(borderData.Location);
        if (tileData != null)
        {
            tileData.BuildZoneBorderMesh(borderData);
        }
    }

    /// <summary>
    /// Refreshes the tile UI for an updated fortress; removal goes through OnFortressDataRemoved
    /// instead.
    /// </summary>
    void OnFortressUpdated(AllianceFortressData fortressData)
    {
        var tileData = m_MapData.GetTileAt(fortressData.Location);
        if (tileData != null)
        {
            tileData.UpdateUI();
        }
    }

    /// <summary>
    /// Refreshes the hospital's tile UI; nothing happens when no tile is loaded at that location.
    /// </summary>
    void OnHospitalDataChanged(AllianceHospitalData hospitalData)
    {
        var tileData = m_MapData.GetTileAt(hospitalData.Location);
        if (tileData != null)
        {
            tileData.UpdateUI();
        }
    }

    /// <summary>
    /// The changed boss record itself is not read; the refresh is aimed at the tile at the alliance
    /// portal's location, and nothing happens when the player's alliance has no portal record or
    /// that tile is not loaded.
    /// </summary>
    void OnBossDataChanged(AllianceBossData bossData)
    {
        var portalData = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        if (portalData != null)
        {
            var tileData = m_MapData.GetTileAt(portalData.Location);
            if (tileData != null)
            {
                tileData.UpdateUI();
            }
        }
    }

    /// <summary>
    /// On fortress removal the tile is told to tear the fortress down rather than only refresh its
    /// UI.
    /// </summary>
    void OnFortressDataRemoved(AllianceFortressData fortressData)
    {
        var tileData = m_MapData.GetTileAt(fortressData.Location);
        if (tileData != null)
        {
            tileData.OnDestroyFortress();
        }
    }

    /// <summary>
    /// Records a march id as attacking the tile at the location; a location with no tile reference
    /// is ignored.
    /// </summary>
    public void AddAttacker(long marchId, Coordinate location)
    {
        var tileData = m_MapData.GetReferenceAt(location);
        if (tileData != null)
            tileData.AddAttacker(marchId);
    }

    /// <summary>
    /// Counterpart of AddAttacker, removing the march id from the tile at the location; missing
    /// tiles are ignored.
    /// </summary>
    public void RemoveAttacker(long marchId, Coordinate location)
    {
        var tileData = m_MapData.GetReferenceAt(location);
        if (tileData != null)
            tileData.RemoveAttacker(marchId);
    }

#region kingdom
    /// <summary>
    /// Shows the kingdom loading spinner while a map block is being requested; OnEnterKingdomBlock
    /// hides it again.
    /// </summary>
    void OnRequestKingdomBlock()
    {
        UIManager.inst.publicHUD.KingdomSpin.SetActive(true);
    }

    /// <summary>
    /// Runs when a map block has been entered: loads the march scene, hides the spinner after a
    /// delay, marks the controller ready and may show the first-visit popup.
    /// </summary>
    void OnEnterKingdomBlock()
    {
        GameEngine.Instance.marchSystem.LoadScene();

        // The spinner is hidden half a second later rather than at once; any exception while
        // hiding it is caught and dropped, so the delayed callback never throws.
        if(UIManager.inst.publicHUD.KingdomSpin.activeSelf)
            Utils.ExecuteInSecs(0.5f, () =>
            {
                try
                {
                    UIManager.inst.publicHUD.KingdomSpin.SetActive(false);
                }
                catch
                {
                }
            });
        
        // Set after the march scene load call, so IsReady goes true only once a block has actually
        // been entered since the last Show.
        m_Ready = true;

        // The kingdom info popup appears once per device: only when no tutorial is running and the
        // key has never been written; writing 1 afterwards stops it from showing on later entries.
        if (!TutorialManager.Instance.IsRunning && !PlayerPrefs.HasKey(SHOW_KINGDOM_INFO))
        {
            UIManager.inst.OpenPopup("InfoKingdom", new InfoKingdom.Parameter());
            PlayerPrefs.SetInt(SHOW_KINGDOM_INFO, 1);
        }
    }

	/// <summary>
	/// Plays the attack click sound and opens the march allocation dialog for the target; isAcMarch
	/// is forwarded so the dialog knows which march pool it belongs to.
	/// </summary>
	public void Attack(Coordinate target, MarchAllocDlg.MarchType inMarchType, bool isAcMarch = false)
    {
    	AudioManager.Instance.PlaySound("sfx_kingdom_click_player_attack", false);
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
            	location = target,
                marchType = inMarchType,
                isAcMarch = isAcMarch
            },
            true, true, true);
    }
    /// <summary>
    /// Starts an alliance-war rally on the selected tile by calling RallyCurTile with isAcMarch set
    /// to true.
    /// </summary>
    public void RobRallyAllianceWarOre()
    {
        RallyCurTile(true);
    }
    /// <summary>
    /// Alliance-war attack on ore buildings: checks the alliance-war march slots (argument true),
    /// then the existing march/rally guard for the same pool, and opens the attack dialog only for
    /// fortress or temple tiles; every other tile type does nothing.
    /// </summary>
    public void RobAllianceWarOre()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount(true) >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        if (HasMarchOrRallyToTargetAlliance(true))
            return;

       switch(Map.SelectedTile.TileType)
       {
           case TileType.AllianceFortress:
               Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.fortressAttack, true);
               break;
           case TileType.AllianceTemple:
               Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.templeAttack, true);
               break;
           default:
               break;
       }
    }

    /// <summary>
    /// Normal attack on the selected tile. The slot check and the existing-march guard run first;
    /// the attack itself is wrapped in an action so it can be deferred through the relocation
    /// repent alert.
    /// </summary>
    public void AttackCurTile()
    {
        // Uses the default slot count (no alliance-war flag); when the used count reaches the
        // city's slot limit, for example 5 used of 5, the max-slot message is shown and nothing
        // opens.
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        if (HasMarchOrRallyToTargetAlliance())
            return;

		// Maps the selected tile type to a march type; all four resource tile types and PitMine
		// share the gather attack, and tile types not listed fall through without opening any
		// dialog.
		System.Action attackAction = () =>
		{
			switch (Map.SelectedTile.TileType)
			{
				case TileType.City:
					Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.cityAttack);
					break;
				case TileType.Camp:
					Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.encampAttack);
					break;
				case TileType.Digsite:
					Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.digAttack);
					break;
				case TileType.Resource1:
				case TileType.Resource2:
				case TileType.Resource3:
				case TileType.Resource4:
				case TileType.PitMine:
					Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.gatherAttack);
					break;
				case TileType.AllianceFortress:
					Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.fortressAttack);
					break;
				case TileType.AllianceTemple:
					Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.templeAttack);
					break;
				case TileType.Wonder:
				case TileType.WonderTower:
					// The return here only leaves the action: with a march already heading to a
					// wonder, a toast is shown and no wonder attack dialog opens.
					if (GameEngine.Instance.marchSystem.HasMarchToWonder())
					{
						var descri = "throne_invasion_existing_garrison_march";
						descri = I2.Loc.ScriptLocalization.Get(descri);
						UIManager.inst.toast.Show(descri, null);
						return;
					}
					Attack(Map.SelectedTile.Location, MarchAllocDlg.MarchType.wonderAttack);
					break;
			}

		};

        // While the player is in the relocation repent state, the action is handed to
        // ShowRepentAlert instead of being run directly.
        if(ServerRelocationManager.Instance.CheckInRepent())
        {
            ServerRelocationManager.Instance.ShowRepentAlert(attackAction);
        }
        else
        {
            attackAction();
        }
    }

    /// <summary>
    /// Returns true and shows a toast when the player already has a march or rally involving a
    /// building of the same alliance as the selected tile; only the seven alliance building tile
    /// types are checked, and every other tile returns false at once.
    /// </summary>
    public bool HasMarchOrRallyToTargetAlliance(bool isAcMarch = false)
    {
        //判断是否已经有联盟建筑的行军或者集结 
        if (Map.SelectedTile.TileType == TileType.AllianceFortress ||
            Map.SelectedTile.TileType == TileType.AllianceTemple ||
            Map.SelectedTile.TileType == TileType.AllianceHospital ||
            Map.SelectedTile.TileType == TileType.AlliancePortal ||
            Map.SelectedTile.TileType == TileType.AllianceSuperMine ||
            Map.SelectedTile.TileType == TileType.AllianceWarehouse ||
            Map.SelectedTile.TileType == TileType.AllianceValhalla)
        {
            //行军是否已有相关联盟建筑的目标
            List<MarchData> marchData = DBManager.inst.DB_March.GetMarchListByUserId(PlayerData.inst.uid, isAcMarch);
            // Pass one walks the player's own marches from the pool chosen by isAcMarch, checking
            // both each march's target and the rally it belongs to.
            for (int i = 0; i < marchData.Count; ++i)
            {
                var dataItem = marchData[i];
                var itemX = 0L;
                var itemY = 0L;
                // A returning march is read from its start location, an outgoing one from its
                // target; only the outgoing case is used below, because the building check sits
                // inside the not-returning branch.
                if (dataItem.IsReturn)
                {
                    itemX = dataItem.startLocation.X;
                    itemY = dataItem.startLocation.Y;
                }
                else
                {
                    itemX = dataItem.targetLocation.X;
                    itemY = dataItem.targetLocation.Y;
                }
                // Only outgoing fortress or temple attacks, fortress or temple reinforcements and
                // alliance city builds count; their target coordinates are checked against every
                // alliance building type by HasMarchToAllianceBuilding.
                if (!dataItem.IsReturn)
                {
                    if (dataItem.type == MarchData.MarchType.fortress_attack  ||
                    dataItem.type == MarchData.MarchType.temple_attack ||
                    dataItem.type == MarchData.MarchType.fortress_reinforce ||
                    dataItem.type == MarchData.MarchType.temple_reinforce ||
                    dataItem.type == MarchData.MarchType.alliance_city_build)
                    { 
                        if(HasMarchToAllianceBuilding(itemX, itemY, isAcMarch))
                        {
                            return true;
                        }
                    }
                }
                //行军是否已有相关联盟建筑的集结
                var rallyInfo = DBManager.inst.DB_Rally.Get(marchData[i].rallyId);
                // The march's rally id is looked up even for returning marches; a rally whose
                // location holds a fortress or temple of the selected tile's alliance blocks the
                // action. The toast text depends on whether that alliance is the player's own and
                // on isAcMarch.
                if (rallyInfo != null)
                {
                    var fortData = DBManager.inst.DB_AllianceFortress.Get(rallyInfo.location.X, rallyInfo.location.Y);
                    if (fortData != null && fortData.allianceId == this.Map.SelectedTile.BuildingAllianceID)
                    {
                        if (fortData.allianceId == PlayerData.inst.allianceId)
                        {
                            if (isAcMarch)
                            {
                                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_building_related_already_sent"), null, 2.5f);
                            }
                            else {
                                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_building_sent_no_march"), null, 2.5f);
                            }
                        }
                        else
                        {
                            if (isAcMarch)
                            {
                                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_building_already_sent"), null, 2.5f);
                            }
                            else { 
                              UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_building_already_sent"), null, 2.5f);
                            }
                        }
                        return true;
                    }
                    // Same test as for the fortress but against a temple at the rally location;
                    // the fortress check runs first, so when both records match it decides the
                    // toast.
                    var temData = DBManager.inst.DB_AllianceTemple.Get(rallyInfo.location.X, rallyInfo.location.Y);
                    if (temData != null  && temData.allianceId == this.Map.SelectedTile.BuildingAllianceID)
                    {
                        if (temData.allianceId == PlayerData.inst.allianceId)
                        {
                            if (isAcMarch)
                            {
                                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_building_related_already_sent"), null, 2.5f);
                            }
                            else { 
                                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_building_sent_no_march"), null, 2.5f);
                            }
                        }
                        else
                        {
                            if (isAcMarch)
                            {
                                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_building_already_sent"), null, 2.5f);
                            }
                            else
                            {
                                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_building_already_sent"), null, 2.5f);
                            }
                        }
                        return true;
                    }
                }
            }

            //判断当前联盟建筑是否已有其他的行军或者集结
            var rallyList = DBManager.inst.DB_Rally.GetAllRallyes(isAcMarch);
            // Pass two checks every rally in the chosen pool, including ones the player did not
            // join; a rally blocks when the tile at its location belongs to the same alliance as
            // the selected tile, matched by alliance id rather than by coordinates.
            for (int i = 0; i < rallyList.Count; ++i)
            {
                var tileData = PVPMapData.MapData.GetReferenceAt(rallyList[i].location);
                if (tileData != null && Map.SelectedTile.BuildingAllianceID == tileData.BuildingAllianceID)
                {
                    // The toast wording depends on whether the selected building belongs to the
                    // player's own alliance; for example a player in alliance 12 selecting
                    // alliance 12's temple gets the "sent_no_march" text, while another alliance's
                    // building gets the "already_sent" text.
                    if (Map.SelectedTile.BuildingAllianceID == PlayerData.inst.allianceId)
                    {
                        if (isAcMarch)
                        {
                            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_building_related_already_sent"), null, 2.5f);
                        }
                        else
                        {
                            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_building_sent_no_march"), null, 2.5f);
                        }
                    }
                    else
                    {
                        if (isAcMarch)
                        {
                            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_building_already_sent"), null, 2.5f);
                        }
                        else
                        {
                            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_building_already_sent"), null, 2.5f);
                        }
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Toast for a building owned by the player's own alliance, picking the alliance-war text when
    /// isAcMarch is set; shown for 2.5 seconds.
    /// </summary>
    private void ShowSelfAllianceToast(bool isAcMarch)
    {
        if (isAcMarch)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_building_related_already_sent"), null, 2.5f);
        }
        else
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_building_sent_no_march"), null, 2.5f);
        }
    }

    /// <summary>
    /// Toast for a building owned by another alliance; the alliance-war text stays up for 3
    /// seconds, the normal text for 2.5.
    /// </summary>
    private void ShowOtherAllianceToast(bool isAcMarch)
    {
        if (isAcMarch)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_building_already_sent"), null, 3f);
        }
        else
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_building_already_sent"), null, 2.5f);
        }
    }

    /// <summary>
    /// Checks the target coordinates against each alliance building table in turn (fortress,
    /// temple, warehouse, super mine, hospital, valhalla, portal) and stops at the first record
    /// whose alliance equals the selected tile's building alliance, showing a toast and returning
    /// true.
    /// </summary>
    private bool HasMarchToAllianceBuilding(long targetX, long targetY, bool isAcMarch)
    {
        //要塞
        var fortData = DBManager.inst.DB_AllianceFortress.Get(targetX, targetY);
        // Worked case: a march targets (120, 340) where a fortress of alliance 7 stands, and the
        // selected tile's building alliance is also 7; if the player is in alliance 7 the
        // own-alliance toast shows, otherwise the other-alliance toast, and either way true is
        // returned.
        if (fortData != null && fortData.allianceId == this.Map.SelectedTile.BuildingAllianceID)
        {
            if (fortData.allianceId == PlayerData.inst.allianceId)
            {
                ShowSelfAllianceToast(isAcMarch);
            }
            else
            {
                ShowOtherAllianceToast(isAcMarch);
            }
            return true;
        }
        //圣殿
        var temData = DBManager.inst.DB_AllianceTemple.Get(targetX, targetY);
        if (temData != null && temData.allianceId == this.Map.SelectedTile.BuildingAllianceID)
        {
            if (temData.allianceId == PlayerData.inst.allianceId)
            {
                ShowSelfAllianceToast(isAcMarch);
            }
            else
            {
                ShowOtherAllianceToast(isAcMarch);
            }
            return true;
        }
        //联盟城市
        var wareData = DBManager.inst.DB_AllianceWarehouse.Get(targetX, targetY);
        if (wareData != null && wareData.AllianceId == this.Map.SelectedTile.BuildingAllianceID)
        {
            if (wareData.AllianceId == PlayerData.inst.allianceId)
            {
                ShowSelfAllianceToast(isAcMarch);
            }
            else
            {
                ShowOtherAllianceToast(isAcMarch);
            }
            return true;
        }
        //联盟超级矿
        var mineData = DBManager.inst.DB_AllianceSuperMine.Get(targetX, targetY);
        if (mineData != null && mineData.AllianceId == this.Map.SelectedTile.BuildingAllianceID)
        {
            if (mineData.AllianceId == PlayerData.inst.allianceId)
            {
                ShowSelfAllianceToast(isAcMarch);
            }
            else
            {
                ShowOtherAllianceToast(isAcMarch);
            }
            return true;
        }
        //联盟医院
        var hosData = DBManager.inst.DB_AllianceHospital.Get(targetX, targetY);
        if (hosData != null && hosData.AllianceID == this.Map.SelectedTile.BuildingAllianceID)
        {
            if (hosData.AllianceID == PlayerData.inst.allianceId)
            {
                ShowSelfAllianceToast(isAcMarch);
            }
            else
            {
                ShowOtherAllianceToast(isAcMarch);
            }
            return true;
        }
        //英灵殿
        var valhallaData = DBManager.inst.DB_AllianceValhalla.Get(targetX, targetY);
        if (valhallaData != null && valhallaData.AllianceID == this.Map.SelectedTile.BuildingAllianceID)
        {
            if (valhallaData.AllianceID == PlayerData.inst.allianceId)
            {
                ShowSelfAllianceToast(isAcMarch);
            }
            else
            {
                ShowOtherAllianceToast(isAcMarch);
            }
            return true;
        }
        //泰坦魔像
        var portalData = DBManager.inst.DB_AlliancePortal.Get(targetX, targetY);
        if (portalData != null && portalData.AllianceId == this.Map.SelectedTile.BuildingAllianceID)
        {
            if (portalData.AllianceId == PlayerData.inst.allianceId)
            {
                ShowSelfAllianceToast(isAcMarch);
            }
            else
            {
                ShowOtherAllianceToast(isAcMarch);
            }
            return true;
        }

        // No table has a matching building at the coordinates, so the march does not block the
        // action.
        return false;
    }

    /// <summary>
    /// Opens the march dialog in plain gather mode; GatherCurTile does the checks before calling
    /// it.
    /// </summary>
    public void Gather(Coordinate target)
    {
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = target,
                marchType = MarchAllocDlg.MarchType.gather
            },
            true, true, true);
    }

    /// <summary>
    /// Gathering on the selected tile is gated first by a super mine's stronghold unlock level,
    /// then by free march slots.
    /// </summary>
    public void GatherCurTile()
    {
        AllianceSuperMineData superMineData = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(Map.SelectedTile.Location);
        if(superMineData != null)
        {
            AllianceBuildingStaticInfo allianceBuildingStaticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(superMineData.ConfigId);
            // The unlock level is read from game config under a key built from the super mine's
            // resource type; when no such entry exists, the level check is skipped.
            GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("stronghold_level_unlock_" + allianceBuildingStaticInfo.ResourceType);

            // Blocks gathering when the required level exceeds the player's stronghold level, for
            // example a required 15 against a stronghold at 12; a stronghold at 15 or higher
            // passes.
            if (gameConfigInfo != null && gameConfigInfo.ValueInt > PlayerData.inst.CityData.mStronghold.mLevel)
            {                
                Dictionary<string, string> valueDict = new Dictionary<string, string>();

                // The config's string form of the required level fills placeholder "1" of the
                // localized toast text.
                valueDict["1"] = gameConfigInfo.ValueString;

                var confirm_descri = I2.Loc.ScriptLocalization.GetWithPara("toast_resource_not_available_gather_description", valueDict, true);
                UIManager.inst.toast.Show(confirm_descri,null, 3f,true);
                return;
            }
        }
        
        // Checked only after the unlock test, so a locked super mine shows the level toast even
        // when all march slots are also used.
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        Gather(Map.SelectedTile.Location);
    }

    /// <summary>
    /// Opens the dig dialog for the selected tile without any slot or guard checks.
    /// </summary>
    public void DigCurTile()
    {
        Dig(this.Map.SelectedTile.Location);
    }

    /// <summary>
    /// Opens the march dialog in dig mode for the location.
    /// </summary>
    public void Dig(Coordinate location)
    { 
        UIManager.inst.OpenDlg("MarchAllocDlg",
        new MarchAllocDlg.Parameter()
        {
            location = location,
            marchType = MarchAllocDlg.MarchType.dig
        },
         true, true, true);
    }

    /// <summary>
    /// Opens the march dialog in encamp mode; no slot check is done here or in EncampCurTile.
    /// </summary>
    public void Encamp(Coordinate target)
    {
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = target,
                marchType = MarchAllocDlg.MarchType.encamp
            },
            true, true, true);
    }

    public void EncampCurTile()
    {
        Encamp(Map.SelectedTile.Location);
    }
    /// <summary>
    /// Opens the alliance dialog on tab index 1 for the teleport invitation flow.
    /// </summary>
    public void OnInviteTeleport()
    {
        AllianceDlg.Parameter tmpP = new AllianceDlg.Parameter();
        tmpP.selectedIndex = 1;
        UIManager.inst.OpenDlg("Alliance/AllianceDlg", tmpP, true, true, true);
    }
    /// <summary>
    /// Opens the march dialog for a monster attack on the target, with no slot check.
    /// </summary>
    public void AttackMonster(Coordinate target)
    {
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = target,
                marchType = MarchAllocDlg.MarchType.monsterAttack
            },
            true, true, true);
    }

    /// <summary>
    /// Opens the march dialog for a mini wonder attack on the target, with no slot check.
    /// </summary>
    public void AttackMiniWonder(Coordinate target)
    {
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = target,
                marchType = MarchAllocDlg.MarchType.miniWonderAttack
            },
            true, true, true);
    }

    /// <summary>
    /// Enters map teleport mode at the target, choosing the pit variant while the player is inside
    /// a pit and the normal advanced teleport otherwise.
    /// </summary>
    public void Teleport(Coordinate target)
    {
        if (PlayerData.inst.IsInPit)
        {
            Map.EnterTeleportMode(target, TeleportMode.ADVANCE_PIT_TELEPORT);
        }
        else
        {
            Map.EnterTeleportMode(target, TeleportMode.ADVANCE_TELEPORT);
        }
    }

    public void Teleport2CurTile()
    {
        Teleport(Map.SelectedTile.Location);
    }

    /// <summary>
    /// Cross-kingdom teleport: packs the selected tile's kingdom and map coordinates into the
    /// request table that the force-teleport popup sends, and restarts the game when that popup
    /// reports success.
    /// </summary>
    public void KingdomTeleport()
    {
        Coordinate loc = Map.SelectedTile.Location;
        Hashtable ht = new Hashtable();
        ht["kingdom_id"] = loc.K;
        ht["map_x"] = loc.X;
        ht["map_y"] = loc.Y;
        ForceTeleportPopup.Parameter p = new ForceTeleportPopup.Parameter();
        p.request = ht;
        // Runs after the popup's confirmation with its result; only a true result has any effect.
        p.onConfirm = UseKingdomTeleportCallBack;
        UIManager.inst.OpenPopup("Teleport/ForceTeleportPopup", p);
    }

    /// <summary>
    /// Opens the server relocation confirmation popup in its normal mode, with IsRepent set to
    /// false.
    /// </summary>
    public void RelocationTeleport()
    {
        UIManager.inst.OpenPopup("Activity/Relocation/ServerRelocationConfirmPopup", new ServerRelocationConfirmPopup.Parameter
        {
            IsRepent = false
        });
    }

    /// <summary>
    /// A successful kingdom teleport marks a Deep restart, which reloads the game so the player's
    /// city is read in the new kingdom.
    /// </summary>
    void UseKingdomTeleportCallBack(bool ret, object orgData)
    {
        if (ret)
        {
            GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Deep);
        }
    }
    /// <summary>
    /// Enters teleport mode at the selected tile using the kingdom teleport-back mode.
    /// </summary>
    public void KingdomTeleportBack()
    {
        Map.EnterTeleportMode(Map.SelectedTile.Location, TeleportMode.KINGDOM_TELEPORT_BACK);
    }

    /// <summary>
    /// Moves the camera to the target, then half a second later picks a free city spot near it and
    /// enters alliance-war entry teleport mode there.
    /// </summary>
    public void AllianceWarTeleport(Coordinate targetLocation)
    {
        PVPSystem.Instance.Map.GotoLocation(targetLocation, false);
        Utils.ExecuteInSecs(0.5f, () =>
        {
            // The delayed callback can fire after this component is destroyed; Unity's overloaded
            // null check makes the callback do nothing in that case.
            if (this != null)
            {
                // Prefers an empty tile near the target that can hold a city; when there is none,
                // it falls back to the tile at the target itself, and nothing happens if neither
                // exists.
                var available = PVPMapData.MapData.GetNearEmptyTileForCity(targetLocation, false);
                if (available == null)
                    available = PVPMapData.MapData.GetReferenceAt(targetLocation);

                if (available != null)
                {
                    Map.EnterTeleportMode(available.Location, TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT);
                    var gotoLoc = available.Location;
                    // When the chosen tile lies in a kingdom other than the player's city kingdom,
                    // the camera centres one row lower (Y plus 1) than the teleport spot; the
                    // location passed to teleport mode is unchanged.
                    if (available.Location.K != PlayerData.inst.playerCityData.cityLocation.K)
                        gotoLoc.Y += 1;
                    PVPSystem.Instance.Map.GotoLocation(gotoLoc, false);
                }
            }
        });
    }

    /// <summary>
    /// Asks the alliance-war payload to send the player back and marks a Lite restart only when
    /// that call reports success.
    /// </summary>
    public void AllianceWarBackTeleport()
    {
        AllianceWarPayload.Instance.Back((ret, data) =>
        {
            if (ret)
            {
                GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
            }
        });
    }

    /// <summary>
    /// A tile allows teleport when it has a reference, neither coordinate is zero, and its type is
    /// Terrain, None, or WonderTree unless ignoreWonderArea is set; for example a Terrain tile at
    /// (0, 55) fails because X is zero.
    /// </summary>
    bool CanTeleport(Coordinate location, bool ignoreWonderArea = false)
    {
        TileData tileData = m_MapData.GetReferenceAt(location);
        if (tileData != null && location.X != 0 && location.Y != 0 &&
            (tileData.TileType == TileType.Terrain ||
            (!ignoreWonderArea && tileData.TileType == TileType.WonderTree) ||
            tileData.TileType == TileType.None))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false without map data. Otherwise the target must pass CanTeleport together with
    /// three neighbours found in world coordinates, since a city covers four tiles.
    /// </summary>
    bool CanTeleport2Location(Coordinate targetLocation)
    {
        if (m_MapData == null)
        {
            return false;
        }

        //检查繁荣度传送点位置是否和城市位置足够接近
        //因为坐标是等距的，所以里左上，右上，下方都是坐标差1
        WorldCoordinate tlocation = m_MapData.ConvertTileKXYToWorldCoordinate(targetLocation);
        // Worked example: a target at world (10, 20) also needs (9, 21), (11, 21) and (10, 22) to
        // be free; each is converted back to kingdom coordinates before being checked.
        WorldCoordinate ltlocation = new WorldCoordinate(tlocation.X - 1, tlocation.Y + 1);
        WorldCoordinate rtlocation = new WorldCoordinate(tlocation.X + 1, tlocation.Y + 1);
        WorldCoordinate dlocation = new WorldCoordinate(tlocation.X, tlocation.Y + 2);
        Coordinate k1 = m_MapData.ConvertWorldCoordinateToKXY(tlocation);
        Coordinate k2 = m_MapData.ConvertWorldCoordinateToKXY(ltlocation);
        Coordinate k3 = m_MapData.ConvertWorldCoordinateToKXY(rtlocation);
        Coordinate k4 = m_MapData.ConvertWorldCoordinateToKXY(dlocation);
        return this.CanTeleport(k1) && this.CanTeleport(k2) && this.CanTeleport(k3) && this.CanTeleport(k4);
    }

    /// <summary>
    /// Beginner teleport asks for confirmation first through a yes/no message box; only the yes
    /// button has a callback, which performs the teleport.
    /// </summary>
    public void BeginnerTeleport()
    {
        Coordinate loc = Map.SelectedTile.Location;
        MessageBoxWith2Buttons.Parameter p = new MessageBoxWith2Buttons.Parameter();
        p.title = I2.Loc.ScriptLocalization.Get("id_uppercase_warning");
        p.content = I2.Loc.ScriptLocalization.Get("teleport_beginner_change_kingdom_description");
        p.yes = I2.Loc.ScriptLocalization.Get("id_uppercase_yes");
        p.no = I2.Loc.ScriptLocalization.Get("id_uppercase_no");
        p.yesCallback = OnYesCallBack;
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", p);
    }

    private void OnYesCallBack()
    {
        // The location is read again from the selected tile at confirmation time, so the teleport
        // targets whichever tile is selected when the player presses yes.
        Coordinate loc = Map.SelectedTile.Location;
        Hashtable ht = new Hashtable();
        ht["kingdom_id"] = loc.K;
        ht["map_x"] = loc.X;
        ht["map_y"] = loc.Y;
        // Uses the beginner teleport item with the kingdom and map coordinates; on success the
        // game restarts in Lite mode so the new location is loaded.
        ItemBag.Instance.UseItem("item_beginnertele", ht, (_ret, orgData) =>
        {
            if (_ret)
            {
                GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
            }
            else
            {
                Hashtable tmpdata = orgData as Hashtable;
                if (null != tmpdata && tmpdata.ContainsKey("errno"))
                {
                    int tmpErrCode = 0;
                    // An errno that does not parse leaves the code at 0, which falls to the
                    // default branch and shows nothing.
                    int.TryParse(tmpdata["errno"].ToString(), out tmpErrCode);
                    // Only one error code gets a blocking confirmation dialog; every other failure
                    // is silent here.
                    switch (tmpErrCode)
                    {
                      case 1400081:
                          UIManager.inst.ShowSystemBlocker("CommonBlocker", new CommonBlocker.Parameter()
                          {
                            type = CommonBlocker.CommonBlockerType.confirmation,
                            displayType = CommonBlocker.StandardBlocker_TextDisplayType.EXPIRE,
                            title = Utils.XLAT("exception_title"),
                            buttonEventText = Utils.XLAT("exception_button"),
                            descriptionText = string.Format(Utils.XLAT("exception_1400080"), 5),
                            buttonEvent = null
                          });
                          break;
                      default:
                          break;
                    }

                }
            }
        }, 1);
    }

    /// <summary>
    /// Opens the march dialog in start-rally mode, carrying isAcMarch so the rally uses the
    /// matching march pool.
    /// </summary>
    public void Rally(Coordinate target, bool isAcMarch = false)
    {
        UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter()
        {
            location = target,
            marchType = MarchAllocDlg.MarchType.startRally,
            isAcMarch = isAcMarch
        }, true, true, true);
    }

    /// <summary>
    /// Rally on the selected tile: the existing-march guard and the wonder-march check run at once,
    /// while the rally itself is wrapped in an action so the repent alert can defer it.
    /// </summary>
    public void RallyCurTile(bool isAcMarch = false)
    {
        if (HasMarchOrRallyToTargetAlliance(isAcMarch))
            return;

        //如果存在王座行军
        if (GameEngine.Instance.marchSystem.HasMarchToWonder())
        {
            // The wonder-march restriction applies only when the selected location is a wonder or
            // a wonder tower; rallies on other tiles ignore existing wonder marches.
            if (WonderUtils.IsWonder(Map.SelectedTile.Location) || WonderUtils.IsWonderTower(Map.SelectedTile.Location))
            {
                string descri = "throne_invasion_existing_garrison_march";
                descri = I2.Loc.ScriptLocalization.Get(descri);
                UIManager.inst.toast.Show(descri, null);
                return;
            }
        }

        System.Action rallyAction = () =>
        {
            // A rally needs a war rally building above level 0, an alliance (id not 0) and a free
            // slot in the chosen pool; when any of these fails, the march system works out the
            // reason and shows it in a single-button popup.
            if (CityManager.inst.GetHighestBuildingLevelFor("war_rally") > 0
                && PlayerData.inst.allianceId != 0
                && DBManager.inst.DB_March.GetUsedMarchSlotCount(isAcMarch) < PlayerData.inst.playerCityData.marchSlot)
            {
                Rally(Map.SelectedTile.Location, isAcMarch);
            }
            else
            {
                //使用本地锁逻辑
                March.MarchSystem.LocalMarchCheckType localLockType = new March.MarchSystem.LocalMarchCheckType();
                localLockType = GameEngine.Instance.marchSystem.CanRally(Map.SelectedTile.Location);
                UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                {
                    title = Utils.XLAT("id_uppercase_warning"),
                    description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(localLockType)
                });
            }
        };

        if(ServerRelocationManager.Instance.CheckInRepent())
        {
            ServerRelocationManager.Instance.ShowRepentAlert(rallyAction);
        }
        else
        {
            rallyAction();
        }
    }

    /// <summary>
    /// Static so it can be called without a controller instance; returns at once when the alliance
    /// has no portal data.
    /// </summary>
    public static void RallyAllianceBoss()
    {
        var portalData = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        if (portalData == null)
            return;

        // Unlike RallyCurTile there is no march slot check here, only the war rally building and
        // alliance membership.
        if (CityManager.inst.GetHighestBuildingLevelFor("war_rally") > 0
                && PlayerData.inst.allianceId != 0)
        {
            // Boss rallies always target the portal's location and pass a fixed energy cost of 20
            // to the dialog.
            UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter()
            {
                location = portalData.Location,
                marchType = MarchAllocDlg.MarchType.startRabRally,
                energyCost = 20
            }, true, true, true);
        }
        else
        {
            //使用本地锁逻辑
            March.MarchSystem.LocalMarchCheckType localLockType = new March.MarchSystem.LocalMarchCheckType();
            localLockType = GameEngine.Instance.marchSystem.CanRally(portalData.Location);
            UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
            {
                title = Utils.XLAT("id_uppercase_warning"),
                description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(localLockType)
            });
        }
    }

    public void RallyToAllianceBoss()
    {
        RallyAllianceBoss();
    }

    /// <summary>
    /// Routes reinforcement through the repent alert when needed; the checks themselves run inside
    /// DoReinforce, after any alert.
    /// </summary>
    public void Reinforce(Coordinate target, bool isAcMarch = false)
    {
        if(ServerRelocationManager.Instance.CheckInRepent())
        {
            ServerRelocationManager.Instance.ShowRepentAlert(() => {
                DoReinforce(target, isAcMarch);
            });
        }
        else
        {
            DoReinforce(target, isAcMarch);
        }
    }

    /// <summary>
    /// Chooses a reinforce dialog by the selected tile's type, using the target coordinate to fetch
    /// that building's data; tile types not listed do nothing.
    /// </summary>
    void DoReinforce(Coordinate target, bool isAcMarch)
    {
        // Slot checks run here too, because reinforcement can arrive after a repent alert and the
        // slot count may have changed since ReinforceCurTile checked it.
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount(isAcMarch) >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }

        switch (Map.SelectedTile.TileType)
        {
            case TileType.City:
                UIManager.inst.OpenDlg("MarchAllocDlg",
                    new MarchAllocDlg.Parameter()
                    {
                        location = target,
                        marchType = MarchAllocDlg.MarchType.reinforce
                    },
                    true, true, true);
                break;
            case TileType.AllianceFortress:
                // The fortress branch passes isAcMarch both to the troop count loader and to the
                // dialog, so its remaining capacity is computed for the chosen march pool.
                AllianceFortressData afd = DBManager.inst.DB_AllianceFortress.GetDataByCoordinate(target);
                // The maximum troop count is loaded first and the dialog opens in the callback, so
                // desTroopCount is computed from the fresh value: a maximum of 0 gives -1,
                // otherwise for example 600000 minus 450000 non-leader troops gives 150000.
                AllianceBuildUtils.LoadMaxTroopCount(afd, isAcMarch, () =>
                {
                    UIManager.inst.OpenDlg("MarchAllocDlg",
                    new MarchAllocDlg.Parameter()
                    {
                        location = target,
                        desTroopCount = (afd.MaxTroopsCount == 0) ? -1 : afd.MaxTroopsCount - AllianceBuildUtils.GetCurrentTroopCountExcludeLeader(afd, isAcMarch),
                        marchType = MarchAllocDlg.MarchType.fortressReinforce,
                        isAcMarch = isAcMarch
                    },
                    true, true, true);
                });
                break;
            case TileType.AllianceWarehouse:
                // Warehouse data is checked for null before loading; with no record the case
                // breaks without opening anything.
                AllianceWareHouseData warehouesData = DBManager.inst.DB_AllianceWarehouse.GetWarehouseDataByCoordinate(target);
                if (null != warehouesData)
                {
                    // Capacity is read from the warehouse record inside the callback, after the
                    // load has run; the warehouse dialog uses the alliance city build march type.
                    AllianceBuildUtils.LoadAllianceBuildingMaxTroopCount(target, TileType.AllianceWarehouse, isAcMarch, () =>
                    {
                        UIManager.inst.OpenDlg("MarchAllocDlg",
                        new MarchAllocDlg.Parameter()
                        {
                            location = target,
                            desTroopCount = ((warehouesData.MaxTroopsCount == 0) ? -1 : warehouesData.MaxTroopsCount - warehouesData.CurrentTroopsCountExcludeLeader),
                            marchType = MarchAllocDlg.MarchType.allianceCityBuild
                        },
                        true, true, true);
                    });
                }
                break;
            case TileType.AllianceSuperMine:
				AllianceSuperMineData superMineData = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(target);
                if (null != superMineData)
                {
                    // Super mine, portal, hospital and valhalla follow one pattern: load capacity,
                    // then choose the build-reinforce march type when the building's state is
                    // COMPLETE and the statue-reinforce type otherwise.
                    AllianceBuildUtils.LoadAllianceBuildingMaxTroopCount(target, TileType.AllianceSuperMine, isAcMarch, () =>
                    {
                        UIManager.inst.OpenDlg("MarchAllocDlg",
                        new MarchAllocDlg.Parameter()
                        {
							location = target,
                            desTroopCount = ((superMineData.MaxTroopsCount == 0) ? -1 : superMineData.MaxTroopsCount - superMineData.CurrentTroopsCountExcludeLeader),
                            marchType = (superMineData.CurrentState == AllianceSuperMineData.State.COMPLETE ? MarchAllocDlg.MarchType.alliancePortalReinforceBuild : MarchAllocDlg.MarchType.alliancePortalReinforceStatue)
                        },
                        true, true, true);
                    });
                }
                break;
            case TileType.AlliancePortal:
                var portalData = DBManager.inst.DB_AlliancePortal.GetDataByCoordinate(target);
                if (null != portalData)
                {
                    AllianceBuildUtils.LoadAllianceBuildingMaxTroopCount(target, TileType.AlliancePortal, isAcMarch, () =>
                    {
                        UIManager.inst.OpenDlg("MarchAllocDlg",
                        new MarchAllocDlg.Parameter()
                        {
                            location = target,
                            desTroopCount = ((portalData.MaxTroopsCount == 0) ? -1 : portalData.MaxTroopsCount - portalData.CurrentTroopsCountExcludeLeader),
                            marchType = (portalData.CurrentState == AlliancePortalData.State.COMPLETE ? MarchAllocDlg.MarchType.alliancePortalReinforceBuild : MarchAllocDlg.MarchType.alliancePortalReinforceStatue)
                        },
                        true, true, true);
                    });
                }
                break;
            case TileType.AllianceHospital:
                AllianceHospitalData hospitalData = DBManager.inst.DB_AllianceHospital.GetDataByCoordinate(target);
                if (null != hospitalData)
                {
                    AllianceBuildUtils.LoadAllianceBuildingMaxTroopCount(target, TileType.AllianceHospital, isAcMarch, () =>
                    {
                        UIManager.inst.OpenDlg("MarchAllocDlg",
                        new MarchAllocDlg.Parameter()
                        {
                            location = target,
                            desTroopCount = ((hospitalData.MaxTroopsCount == 0) ? -1 : hospitalData.MaxTroopsCount - hospitalData.CurrentTroopsCountExcludeLeader),
                            marchType =(hospitalData.CurrentState == AllianceHospitalData.State.COMPLETE ? MarchAllocDlg.MarchType.alliancePortalReinforceBuild : MarchAllocDlg.MarchType.alliancePortalReinforceStatue)
                        },
                        true, true, true);
                    });
                }
                break;
            case TileType.AllianceValhalla:
                AllianceValhallaData valhalla = DBManager.inst.DB_AllianceValhalla.GetDataByCoordinate(target);
                if (null != valhalla)
                {
                    AllianceBuildUtils.LoadAllianceBuildingMaxTroopCount(target, TileType.AllianceValhalla, isAcMarch, () =>
                    {
                        // The valhalla's troop arithmetic is cast to int before being stored as
                        // desTroopCount; -1 still means a maximum of 0.
                        UIManager.inst.OpenDlg("MarchAllocDlg",
                        new MarchAllocDlg.Parameter()
                        {
                            location = target,
                            desTroopCount = (int)((valhalla.MaxTroopsCount == 0) ? -1 : valhalla.MaxTroopsCount - valhalla.CurrentTroopsCountExcludeLeader),
                            marchType = (valhalla.CurrentState == AllianceValhallaData.State.COMPLETE ? MarchAllocDlg.MarchType.alliancePortalReinforceBuild : MarchAllocDlg.MarchType.alliancePortalReinforceStatue)
                        },
                        true, true, true);
                    });
                }
                break;
            case TileType.AllianceTemple:
                var templeData = DBManager.inst.DB_AllianceTemple.GetDataByCoordinate(target);
                if (null != templeData)
                {
                    // Like the fortress, the temple computes its current troop count through
                    // AllianceBuildUtils for the chosen pool and passes isAcMarch to the dialog.
                    AllianceBuildUtils.LoadAllianceBuildingMaxTroopCount(target, TileType.AllianceTemple, isAcMarch, () =>
                    {
                        UIManager.inst.OpenDlg("MarchAllocDlg",
                        new MarchAllocDlg.Parameter()
                        {
                            location = target,
                            desTroopCount = ((templeData.MaxTroopsCount == 0) ? -1 : templeData.MaxTroopsCount - AllianceBuildUtils.GetCurrentTroopCountExcludeLeader(templeData,isAcMarch)),
                            marchType = MarchAllocDlg.MarchType.templeReinforce,
                            isAcMarch = isAcMarch
                        },
                        true, true, true);
                    });
                }
                break;
            // Wonder reinforcement is refused while any march to a wonder exists; otherwise the
            // current capacity is fetched from the server before the dialog opens.
            case TileType.Wonder:
                if (GameEngine.Instance.marchSystem.HasMarchToWonder())
                {
                    string descri = "throne_invasion_existing_garrison_march";
                    descri = I2.Loc.ScriptLocalization.Get(descri);
                    UIManager.inst.toast.Show(descri, null);
                    return;
                }
                // The wonder's world id from the tile data is the only value sent in the capacity
                // request.
                TileData wonderTileDataTmp = m_MapData.GetReferenceAt(target);
                Hashtable wonderPostData = new Hashtable();
                wonderPostData.Add("world_id", wonderTileDataTmp.WonderData.WORLD_ID);
                RequestManager.inst.SendRequest("wonder:getWonderCapacity", wonderPostData, (ret, orgData) =>
                {
                    if (ret)
                    {
                        Hashtable data = orgData as Hashtable;
                        string capacityValue = string.Empty;
                        if (data != null && data.ContainsKey("capacity"))
                        {
                            capacityValue = data["capacity"].ToString();
                        }
                        // Capacity is written only when the response holds a parseable value; a
                        // negative one is clamped to 0, so for example "-5" becomes 0 and the
                        // dialog then receives -1 as desTroopCount.
                        if (wonderTileDataTmp.WonderData != null && !string.IsNullOrEmpty(capacityValue))
                        {
                            long tmpCapacity;
                            if (long.TryParse(capacityValue, out tmpCapacity))
                            {
                                wonderTileDataTmp.WonderData.MaxTroopsCount = tmpCapacity;
                            }
                            if (wonderTileDataTmp.WonderData.MaxTroopsCount < 0)
                            {
                                wonderTileDataTmp.WonderData.MaxTroopsCount = 0;
                            }
                        }

                        // The owner (leader) capacity is handled the same way: an unparseable
                        // value keeps the previous number and a negative one becomes 0.
                        string ownerCapacityValue = string.Empty;
                        if (data != null && data.ContainsKey("ownerCapacity"))
                        {
                            ownerCapacityValue = data["ownerCapacity"].ToString();
                        }
                        if (wonderTileDataTmp.WonderData != null && !string.IsNullOrEmpty(ownerCapacityValue))
                        {
                            long tmpLeaderCapacity = 0;
                            if (long.TryParse(ownerCapacityValue, out tmpLeaderCapacity))
                            {
                                wonderTileDataTmp.WonderData.LeaderTroopsCount = tmpLeaderCapacity;
                            }
                            if (wonderTileDataTmp.WonderData.LeaderTroopsCount < 0)
                            {
                                wonderTileDataTmp.WonderData.LeaderTroopsCount = 0;
                            }
                        }
                    }

                    // The dialog opens even when the capacity request fails (ret false). In that
                    // case it uses whatever capacity values were already cached on the wonder
                    // data.
                    UIManager.inst.OpenDlg("MarchAllocDlg",
                    new MarchAllocDlg.Parameter()
                    {
                        location = target,
                        desTroopCount = (wonderTileDataTmp.WonderData.MaxTroopsCount == 0) ? -1 : wonderTileDataTmp.WonderData.MaxTroopsCount - wonderTileDataTmp.WonderData.CurrentTroopsCountExcludeLeader,
                        marchType = MarchAllocDlg.MarchType.wonderReinforce
                    },
                    true, true, true);

                });
                break;
            // Same flow as the wonder case, but the request carries both the world id and the
            // tower id, and the results are stored on the tower's data.
            case TileType.WonderTower:
                if (GameEngine.Instance.marchSystem.HasMarchToWonder())
                {
                    string descri = "throne_invasion_existing_garrison_march";
                    descri = I2.Loc.ScriptLocalization.Get(descri);
                    UIManager.inst.toast.Show(descri, null);
                    return;
                }
                TileData towerWonderTileDataTmp = m_MapData.GetReferenceAt(target);
                Hashtable towerPostData = new Hashtable();
                towerPostData.Add("world_id", towerWonderTileDataTmp.WonderTowerData.WORLD_ID);
                towerPostData.Add("tower_id", towerWonderTileDataTmp.WonderTowerData.TOWER_ID);
                RequestManager.inst.SendRequest("wonder:getWonderCapacity", towerPostData, (ret, orgData) =>
                {
                    if (ret)
                    {
                        Hashtable data = orgData as Hashtable;
                        string capacityValue = string.Empty;
                        if (data != null && data.ContainsKey("capacity"))
                        {
                            capacityValue = data["capacity"].ToString();
                        }
                        if (towerWonderTileDataTmp.WonderTowerData != null && !string.IsNullOrEmpty(capacityValue))
                        {
                            long tmpCapacity;
                            if (long.TryParse(capacityValue, out tmpCapacity))
                            {
                                towerWonderTileDataTmp.WonderTowerData.MaxTroopsCount = tmpCapacity;
                            }
                            if (towerWonderTileDataTmp.WonderTowerData.MaxTroopsCount < 0)
                            {
                                towerWonderTileDataTmp.WonderTowerData.MaxTroopsCount = 0;
                            }
                        }

                        string ownerCapacityValue = string.Empty;
                        if (data != null && data.ContainsKey("ownerCapacity"))
                        {
                            ownerCapacityValue = data["ownerCapacity"].ToString();
                        }
                        if (towerWonderTileDataTmp.WonderTowerData != null && !string.IsNullOrEmpty(ownerCapacityValue))
                        {
                            long tmpLeaderCapacity = 0;
                            if (long.TryParse(ownerCapacityValue, out tmpLeaderCapacity))
                            {
                                towerWonderTileDataTmp.WonderTowerData.LeaderTroopsCount = tmpLeaderCapacity;
                            }
                            if (towerWonderTileDataTmp.WonderTowerData.LeaderTroopsCount < 0)
                            {
                                towerWonderTileDataTmp.WonderTowerData.LeaderTroopsCount = 0;
                            }
                        }
                    }

                    UIManager.inst.OpenDlg("MarchAllocDlg",
                    new MarchAllocDlg.Parameter()
                    {
                        location = target,
                        desTroopCount = (towerWonderTileDataTmp.WonderTowerData.MaxTroopsCount == 0) ? -1 : towerWonderTileDataTmp.WonderTowerData.MaxTroopsCount - towerWonderTileDataTmp.WonderTowerData.CurrentTroopsCountExcludeLeader,
                        marchType = MarchAllocDlg.MarchType.wonderReinforce
                    },
                    true, true, true);
                });
                break;
        }
    }

    /// <summary>
    /// Construct, Guard and Repair share this path: the alliance-war tutorial check followed by a
    /// normal (not alliance-war) reinforcement of the selected tile.
    /// </summary>
    public void ConstructCurTile()
    {
        CheckAllianceWarTutorial();
        ReinforceCurTile(false);
    }

    /// <summary>
    /// Same steps as ConstructCurTile; the tutorial popup does not stop the reinforcement call that
    /// follows it.
    /// </summary>
    public void GuardCurTile()
    {
        CheckAllianceWarTutorial();
        ReinforceCurTile(false);
    }

    /// <summary>
    /// Same steps as ConstructCurTile, with the same normal march pool.
    /// </summary>
    public void RepairCurTile()
    {
        CheckAllianceWarTutorial();
        ReinforceCurTile(false);
    }

    /// <summary>
    /// Shows the alliance-war building tutorial popup only when the user belongs to an alliance-war
    /// group, has alliance data, the fight is under way and the selected tile belongs to the
    /// player's alliance.
    /// </summary>
    protected void CheckAllianceWarTutorial()
    {
        UserData self = PlayerData.inst.userData;
        if (self == null || self.AcGroupId == 0)
            return;
        AllianceData player = PlayerData.inst.allianceData;
        if (player == null)
            return;
        // The fight window is half-open: a server time equal to FightStartTime is inside it, a
        // time equal to FightEndTime is outside.
        if (NetServerTime.inst.ServerTimestamp < ActivityManager.Intance.allianceWar.FightStartTime)
            return;
        if (NetServerTime.inst.ServerTimestamp >= ActivityManager.Intance.allianceWar.FightEndTime)
            return;
        var tile = Map.SelectedTile;
        // The payload decides whether the tutorial should still be shown; choosing "no remind"
        // tells it to stop.
        if ( tile != null && tile.BuildingAllianceID == player.allianceId && AllianceWarPayload.Instance.IsShowAllianceWarTutorial())
        {
            UIManager.inst.OpenPopup("AllianceWar/AllianceWarBuildingConfirmPopup", new AllianceWarBuildingConfirmPopup.Parameter
            {
                tileData = tile,
                DescriptionText = I2.Loc.ScriptLocalization.Get("alliance_warfare_mines_space_hint"),
                ConfirmText = I2.Loc.ScriptLocalization.Get("event_warfare_mines_go_protect_ore"),
                TexturePath = "Texture/GUI_Textures/tutorial_alliance_war2",
                OnNoRemindCallback = () =>
                {
                    AllianceWarPayload.Instance.IgnoreAllianceWarTutorial();
                },
                OnConfirmCallback = () =>
                {
                    // Confirming clears all dialogs and popups, reopens the touch circle on the
                    // building and points a hint at the guard button when that button exists in
                    // the circle.
                    UIManager.inst.CloseDlg(null);
                    UIManager.inst.CloseAllPopup();
                    PVPSystem.Instance.Map.ShowCircleAt(tile.Location);
                    KingdomTouchCircleBtn guardBtn = KingdomTouchCircle.Instance.GetCircleBtn("icon_guardores");
                    // Unity's bool conversion on the component is false for a missing or destroyed
                    // button, so no hint is shown in that case.
                    if(guardBtn)
                        PVPSystem.Instance.ShowHintObject(guardBtn.transform);
                }
            });
        }
    }

    /// <summary>
    /// Checks slots in the chosen pool and the existing-march guard before reinforcing; either
    /// failure shows its own message and stops.
    /// </summary>
    public void ReinforceCurTile(bool isAcMarch = false)
    {
        if(DBManager.inst.DB_March.GetUsedMarchSlotCount(isAcMarch) >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        if (HasMarchOrRallyToTargetAlliance(isAcMarch))
            return;

        Reinforce(Map.SelectedTile.Location, isAcMarch);
    }

    /// <summary>
    /// Wonder and wonder tower troop additions check the normal march slots and open the dialog
    /// with the matching add-troop type for the selected tile.
    /// </summary>
    public void AddWonderTroop()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
                marchType = MarchAllocDlg.MarchType.wonderAddTroop
            },
            true, true, true);
    }

    public void AddWonderTowerTroop()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
                marchType = MarchAllocDlg.MarchType.wonderTowerAddTroop
            },
            true, true, true);
    }

    /// <summary>
    /// Alliance-war wrapper that adds troops to a fortress using the alliance-war march pool.
    /// </summary>
    public void AddAcAllianceFortressTroop()
    {
        AddAllianceFortressTroop(true);
    }

    /// <summary>
    /// Fortress and temple add-troop paths check slots and pass isAcMarch to the dialog; the
    /// hospital, portal, warehouse, super mine and valhalla variants below use only the normal
    /// pool.
    /// </summary>
    public void AddAllianceFortressTroop(bool isAcMarch = false)
    {
        
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount(isAcMarch) >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
                marchType = MarchAllocDlg.MarchType.allianceFortressAddTroop,
                isAcMarch = isAcMarch
            },
            true, true, true);
    }

    public void AddAcAllianceTempleTroop()
    {
        AddAllianceTempleTroop(true);
    }

    public void AddAllianceTempleTroop(bool isAcMarch = false)
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount(isAcMarch) >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
                marchType = MarchAllocDlg.MarchType.allianceTempleAddTroop,
                isAcMarch = isAcMarch
            },
            true, true, true);
    }

    public void AddAllianceHospitalTroop()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
                marchType = MarchAllocDlg.MarchType.allianceHospitalAddTroop
            },
            true, true, true);
    }

    public void AddAlliancePortalTroop()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
                marchType = MarchAllocDlg.MarchType.alliancePortalAddTroop
            },
            true, true, true);
    }

    public void AddAllianceWareHouseTroop()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
                marchType = MarchAllocDlg.MarchType.allianceWareHouseAddTroop
            },
            true, true, true);
    }

    public void AddAllianceSuperMineTroop()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
				marchType = MarchAllocDlg.MarchType.allianceSuperMineAddTroop
            },
            true, true, true);
    }

    public void AddAllianceValhallaTroop()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                location = Map.SelectedTile.Location,
                marchType = MarchAllocDlg.MarchType.allianceValhallaAddTroop
            },
            true, true, true);
    }
    /// <summary>
    /// Wonder occupation follows the repent gate; the checks run in DoOccupyWonder so they see the
    /// state at the time the action runs.
    /// </summary>
    public void OccupyWonder()
    {
        if(ServerRelocationManager.Instance.CheckInRepent())
        {
            ServerRelocationManager.Instance.ShowRepentAlert(DoOccupyWonder);
        }
        else
        {
            DoOccupyWonder();
        }
    }

    /// <summary>
    /// The slot check comes before the wonder-march check, so with full slots the max-slot message
    /// shows even if a wonder march also exists.
    /// </summary>
    void DoOccupyWonder()
    {
        if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        //如果自己已经有个王座在行军了
        if (GameEngine.Instance.marchSystem.HasMarchToWonder())
        {
            string descri = "throne_invasion_existing_garrison_march";
            descri = I2.Loc.ScriptLocalization.Get(descri);
            UIManager.inst.toast.Show(descri, null);
            return;
        }
        UIManager.inst.OpenDlg("MarchAllocDlg",
        new MarchAllocDlg.Parameter()
        {
            location = Map.SelectedTile.Location,
            marchType = MarchAllocDlg.MarchType.wonderOccupy
        },
        true, true, true);
    }

    /// <summary>
    /// Recalls the march recorded on the selected tile.
    /// </summary>
    public void RecallFromCurTile()
    {
        long marchID = Map.SelectedTile.MarchID;
        GameEngine.Instance.marchSystem.Recall(marchID);
    }

    /// <summary>
    /// Recalls the player's own troop from the selected alliance building or wonder; each type
    /// reads its own troop id, and tile types not listed do nothing.
    /// </summary>
    public void RecallFromCurFortress()
    {
        switch (Map.SelectedTile.TileType)
        {
            //要塞召回
            case TileType.AllianceFortress:
                AllianceFortressData fortData = DBManager.inst.DB_AllianceFortress.GetDataByCoordinate(Map.SelectedTile.Location);
                if (null != fortData)
                {
                    // The fortress's own troop id comes from AllianceBuildUtils rather than a
                    // field on the record.
                    var marchId = AllianceBuildUtils.GetMyTroopId(fortData);
                    GameEngine.Instance.marchSystem.Recall(marchId);
                }
                break;
            //联盟城市召回
            case TileType.AllianceWarehouse:
                AllianceWareHouseData wareData = DBManager.inst.DB_AllianceWarehouse.GetWarehouseDataByCoordinate(Map.SelectedTile.Location);
                if (null != wareData)
                {
                    var marchId = wareData.MyTroopId;
                    GameEngine.Instance.marchSystem.Recall(marchId);
                }
                break;
            //联盟超级矿召回
            case TileType.AllianceSuperMine:
                AllianceSuperMineData mineData = DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(Map.SelectedTile.Location);
                if (null != mineData)
                {
                    // The super mine supplies CurrentTroopId, while the other building records
                    // supply MyTroopId.
                    var marchId = mineData.CurrentTroopId;
                    GameEngine.Instance.marchSystem.Recall(marchId);
                }
                break;
            //联盟医院召回
            case TileType.AllianceHospital:
                AllianceHospitalData hosData = DBManager.inst.DB_AllianceHospital.GetDataByCoordinate(Map.SelectedTile.Location);
                if (null != hosData)
                {
                    var marchId = hosData.MyTroopId;
                    GameEngine.Instance.marchSystem.Recall(marchId);
                }
                break;
            //英灵殿召回
            case TileType.AllianceValhalla:
                AllianceValhallaData valhallaData = DBManager.inst.DB_AllianceValhalla.GetDataByCoordinate(Map.SelectedTile.Location);
                if (null != valhallaData)
                {
                    var marchId = valhallaData.MyTroopId;
                    GameEngine.Instance.marchSystem.Recall(marchId);
                }
                break;
            //圣殿召回
            case TileType.AllianceTemple:
                var temData = DBManager.inst.DB_AllianceTemple.Get(Map.SelectedTile.Location.X, Map.SelectedTile.Location.Y);
                if (null != temData)
                {
                    var marchId = temData.MyTroopId;
                    GameEngine.Instance.marchSystem.Recall(marchId);
                }
                break;
            //王座召回
            case TileType.Wonder:
                // Wonder and wonder tower data come straight from the selected tile instead of a
                // database table.
                var wonderData = Map.SelectedTile.WonderData;
                if (null != wonderData)
                {
                    var marchId = wonderData.MyTroopId;
                    GameEngine.Instance.marchSystem.Recall(marchId);
                }
                break;
            case TileType.WonderTower:
                var wonderTowerData = Map.SelectedTile.WonderTowerData;
                if (null != wonderTowerData)
                {
                    var marchId = wonderTowerData.MyTroopId;
                    GameEngine.Instance.marchSystem.Recall(marchId);
                }
                break;
        }
    }
    /// <summary>
    /// Closes the current dialog before starting the scout march toward the target.
    /// </summary>
    public void Scout(Coordinate target)
    {
        UIManager.inst.CloseDlg();
        GameEngine.Instance.marchSystem.StartScout(target);
    }
    /// <summary>
    /// Opens the scout confirmation dialog with the target and the current map data.
    /// </summary>
    public void OpenScoutDlg(Coordinate target)
    {
        UIManager.inst.OpenDlg("scoutConfirmDlg",
            new ScoutConfirmDlg.Parameter()
            {
                targetLocation = target,
                mapData = m_MapData
            },
            true, true, true);
    }
    /// <summary>
    /// Opens the scout dialog for the selected tile, deferred through the repent alert when the
    /// player is in that state.
    /// </summary>
    public void ScoutCurTile()
    {

        System.Action action = () =>
        {
            OpenScoutDlg(Map.SelectedTile.Location);
        };

        if(ServerRelocationManager.Instance.CheckInRepent())
        {
            ServerRelocationManager.Instance.ShowRepentAlert(action);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Opens the march detail popup for the march on the selected tile.
    /// </summary>
    public void ViewMyEncamp()
    {
        UIManager.inst.OpenPopup("MarchDetailPopUp", new MarchDetailPopUp.Parameter()
        {
            marchId = Map.SelectedTile.MarchID
        });

    }

    /// <summary>
    /// Recalls the march recorded on the selected tile, the same call as RecallFromCurTile.
    /// </summary>
    public void RecallMyEncamp()
    {
        GameEngine.Instance.marchSystem.Recall(Map.SelectedTile.MarchID);
    }

    /// <summary>
    /// Uses the touch circle's tile rather than Map.SelectedTile; only the player's own march that
    /// is currently gathering there opens the resource dialog, and every other case opens the
    /// general kingdom info popup.
    /// </summary>
    public void OnShowTileInfo()
    {
        TileData tmp = this.m_MapData.GetTileAt(KingdomTouchCircle.Instance.Para.tData.Location);
        var data = DBManager.inst.DB_March.Get(tmp.MarchID);

        // Worked case: a march owned by another player, or one of the player's own marches in any
        // state other than gathering, opens InfoKingdom; a missing march record does the same.
        if (data == null || data.ownerUid != PlayerData.inst.uid || (data != null && data.state != MarchData.MarchState.gathering))
        {
            UIManager.inst.OpenPopup("InfoKingdom", new InfoKingdom.Parameter());
        }
        else
        {
            UIManager.inst.OpenDlg("ResourceInfoDlg", new ResourceTileDlg.Parameter
            {
                location = KingdomTouchCircle.Instance.Para.tData.Location
            },
            true, true, true);
        }
    }

    /// <summary>
    /// Opens the help popup for the treasure map topic.
    /// </summary>
    public void OnDigsiteInfo()
    {
        UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter()
        {
            id = "help_treasure_map"
        });
    }

    /// <summary>
    /// Switches to city mode inside the cloud cover callback, so the mode changes only after the
    /// cloud transition has covered the screen.
    /// </summary>
    private void ShowCity()
    {
        UIManager.inst.Cloud.CoverCloud(() =>
        {
            GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
        });
    }
#endregion
}
