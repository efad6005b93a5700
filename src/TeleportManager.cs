/*
 * Moves the player's city between map locations and plays the effects for any city that moves. The
 * public entry points store a teleport mode and a target coordinate in shared fields. They then
 * switch the game into PVP or pit mode, sometimes behind a cloud cover, and subscribe a one-shot
 * handler to the map's OnEnterKingdomBlock event. Once the target block is entered, that handler
 * either passes a free tile to the map's teleport mode or asks the server to place the city,
 * falling back to a City:replace request. Initialize hooks city data changes so that a moved city
 * gets source, target and smoke effects, and Dispose removes both hooks.
 */
using System.Collections;
using DB;
using UI;

public class TeleportManager
{
    /// <summary>
    /// Seconds between starting the arrival effects and the cleanup that deletes them, re-shows the
    /// hidden tiles and plays smoke and sound; both movie methods use it.
    /// </summary>
    public const float TELEPORT_DELAY = 3.0f;

    private const string TELEPORT_SOURCE_EFFECT = @"Prefab/VFX/fx_teleport_source";
    private const string TELEPORT_TARGET_EFFECT = @"Prefab/VFX/fx_teleport_target";
    private const string TELEPORT_SMOKE_EFFECT = @"Prefab/VFX/fx_teleport_smoke";

    /// <summary>
    /// Written by every entry point and by SetTeleportMode; read later by PlayTeleprotMovie and
    /// OnEnterKingdomBlock, so the last call made before those run decides their branch.
    /// </summary>
    private TeleportMode m_TeleportMode;
    /// <summary>
    /// Target read by the deferred block handlers after the map has moved, so a second entry call
    /// before the handler fires replaces the first target.
    /// </summary>
    private Coordinate m_TeleportLocation;
    /// <summary>
    /// Passed to GetNearEmptyTileForCity in OnEnterKingdomBlock; the pit paths, LeaveAC, and the
    /// no-alliance or no-fortress cases leave it at its previous value.
    /// </summary>
    private bool m_IgnoreWonderArea;

    private static TeleportManager m_Instance = null;
    /// <summary>
    /// Lazily creates the single instance on first read; the private constructor keeps other code
    /// from making more.
    /// </summary>
    public static TeleportManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new TeleportManager();
            }
            return m_Instance;
        }
    }

    private TeleportManager()
    {
    }

    /// <summary>
    /// Returns true whenever the player's city has triggerClearAway set, whatever the code, and
    /// false otherwise; OnCityDataChanged stops processing on true. Codes 1 and 11 queue the
    /// rebuild popup, 2 the send-back popup and 3 the force-back popup, all through the priority
    /// queue. Code 8 opens a one-button box, and any other code shows nothing but still returns
    /// true.
    /// </summary>
    public bool CheckCityState()
    {
        var cityData = PlayerData.inst.playerCityData;
        if (cityData.triggerClearAway == true)
        {
            var code = cityData.clearAway;
            switch(code) 
            {
                case 1:
                case 11:
                    UIManager.inst.priorityPopupQueue.OpenPopup("Teleport/RebuildPopup");
                    break;
                case 2://send back
                    UIManager.inst.priorityPopupQueue.OpenPopup("Teleport/SendBackPopup");
                    break;
                case 3:
                    UIManager.inst.priorityPopupQueue.OpenPopup("Teleport/ForceBackPopup");
                    break;
                case 8:
                    MessageBoxWith1Button.Parameter parameter7 = new MessageBoxWith1Button.Parameter();
                    parameter7.Title = Utils.XLAT("account_banned_midgame_title");
                    parameter7.Content = Utils.XLAT("account_banned_midgame_description");
                    parameter7.Okay = Utils.XLAT("id_uppercase_okay");
                    // Both the Okay and the close callbacks mark a deep restart, so dismissing the
                    // box either way restarts the game.
                    parameter7.OkayCallback = () =>
                    {
                        GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Deep);
                    };

                    parameter7.OnCloseCallback = () =>
                    {
                        GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Deep);
                    };
                    UIManager.inst.OpenPopup("MessageBoxWith1Button", parameter7);
                    break;
                default:
                    break;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Must be paired with Dispose, which removes the same two handlers; until this runs, city
    /// moves play no effects.
    /// </summary>
    public void Initialize()
    {
        MessageHub.inst.GetPortByAction("teleport").AddEvent(OnPushTeleport);
        DBManager.inst.DB_City.onDataChanged += OnCityDataChanged;
    }

    public void Dispose()
    {
        MessageHub.inst.GetPortByAction("teleport").RemoveEvent(OnPushTeleport);
        DBManager.inst.DB_City.onDataChanged -= OnCityDataChanged;
    }

    /// <summary>
    /// The teleport push only refreshes the watchtower; its payload is ignored.
    /// </summary>
    private void OnPushTeleport(object data)
    {
        WatchtowerUtilities.Update();
    }

    /// <summary>
    /// For the player's own city, a pending clear-away state from CheckCityState takes priority and
    /// ends processing. Otherwise the record is looked up, and its isLocationChanged flag decides
    /// whether anything plays. The player's own city gets its popups and dialog closed, the right
    /// mode, the camera and the movie. Other cities only get the movie, and only while in PVP mode.
    /// </summary>
    private void OnCityDataChanged(long cityid)
    {
        if (cityid == PlayerData.inst.playerCityData.cityId)
        {
            if (CheckCityState())
            {
                return;
            }
        }
        var cityData = DBManager.inst.DB_City.Get(cityid);
        if (cityData != null && cityData.isLocationChanged)
        {
            // Cleared before any effect starts, so later change notifications for the same record
            // do not replay the movie.
            cityData.isLocationChanged = false;
            if (cityData.cityId == PlayerData.inst.cityId)
            {
                //Clear all the popup window when the city is replaced
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();

                // Example: the player is in the pit while the engine is in PVPMode; the cloud
                // covers, the mode becomes PitMode, and the map centres on the new location before
                // the movie plays.
                var targetMode = PlayerData.inst.IsInPit ? GameEngine.GameMode.PitMode : GameEngine.GameMode.PVPMode;
                if (GameEngine.Instance.CurrentGameMode != targetMode) {
                    UIManager.inst.Cloud.CoverCloud(()=>{
                        GameEngine.Instance.CurrentGameMode = targetMode;
                        PVPSystem.Instance.Map.CurrentKXY = cityData.cityLocation;
                        PVPSystem.Instance.Map.GotoLocation(cityData.cityLocation, false);
                        PlayTeleprotMovie(cityData);
                    });
                }
                else 
                {
                    PVPSystem.Instance.Map.CurrentKXY = cityData.cityLocation;
                    PVPSystem.Instance.Map.GotoLocation(cityData.cityLocation, false);
                    PlayTeleprotMovie(cityData);
                }
            }
            else if(GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
            {
                PlayTeleprotMovie(cityData);
            }
        }
    }

    /// <summary>
    /// Picks the pit map data when kingdom K is a pit world and the PVP map otherwise; every tile
    /// lookup and pixel conversion here goes through it.
    /// </summary>
    private static DynamicMapData GetMapData(long K)
    {
        if (MapUtils.IsPitWorld(K))
        {
            return PitMapData.MapData;
        }
        else
        {
            return PVPMapData.MapData;
        }
    }

    /// <summary>
    /// A variant of PlayTeleprotMovie with no source effect, no teleporting flag and no mode check;
    /// AllianceWarTeleport calls it before the server confirms placement.
    /// </summary>
    public void PlayAllianceWarTeleportMovie(Coordinate location)
    {
        long targetId = PlayVisualEffectAtLocation(TELEPORT_TARGET_EFFECT, location);
        PVPTile tile = GetMapData(location.K).GetPVPTile(location);
        if (tile != null)
        {
            tile.Hide();
        }
        Utils.ExecuteInSecs(TELEPORT_DELAY, () =>
        {
            VfxManager.Instance.Delete(targetId);
            var originCityLoc = location;
            // The city covers four tiles: the origin plus left, right and top edges. Example:
            // origin (K,10,20) gives (9,21), (11,21) and (10,22), all of which are reset and shown
            // again.
            var leftEdgeLoc = new Coordinate(originCityLoc.K, originCityLoc.X - 1, originCityLoc.Y + 1);
            var rightEdgeLoc = new Coordinate(originCityLoc.K, originCityLoc.X + 1, originCityLoc.Y + 1);
            var topEdgeLoc = new Coordinate(originCityLoc.K, originCityLoc.X, originCityLoc.Y + 2);

            ClearWasCityFlag(originCityLoc);
            ClearWasCityFlag(leftEdgeLoc);
            ClearWasCityFlag(rightEdgeLoc);
            ClearWasCityFlag(topEdgeLoc);

            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
            {
                PlayVisualEffectAtLocation(TELEPORT_SMOKE_EFFECT, location);
                PlaySoundEffectAtLocation("sfx_teleport", location);
            }
        });
    }

    /// <summary>
    /// Sets teleporting for the length of the effect. For the three alliance war modes it clears
    /// the flag at once and returns with no effects, because AllianceWarTeleport plays its own
    /// movie.
    /// </summary>
    private void PlayTeleprotMovie(DB.CityData cityData)
    {
        cityData.teleporting = true;
        if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT || m_TeleportMode == TeleportMode.ALLIANCE_WAR_TELEPORT || m_TeleportMode == TeleportMode.ALLIANCE_WAR_BACK_TELEPORT)
        {
            cityData.teleporting = false;
            return;
        }
        // Stays 0 when triggerAntiClearAway is set; PlayVisualEffectAtLocation also returns 0 for
        // an off-screen location, meaning no effect was created.
        long sourceId = 0;
        if (!cityData.triggerAntiClearAway)
        {
            sourceId = PlayVisualEffectAtLocation(TELEPORT_SOURCE_EFFECT, cityData.lastCityLocation);
        }
        long targetId = PlayVisualEffectAtLocation(TELEPORT_TARGET_EFFECT, cityData.cityLocation);

        // Hides the tile at the new location while the target effect plays; the delayed cleanup
        // shows it again through ClearWasCityFlag.
        PVPTile tile = GetMapData(cityData.cityLocation.K).GetPVPTile(cityData.cityLocation);
        if (tile != null)
        {
            tile.Hide();
        }
        // The lambda reads cityData.cityLocation again after the delay, so if the record moves
        // again in those 3 seconds, the cleanup and smoke use the newer location.
        Utils.ExecuteInSecs(TELEPORT_DELAY, () =>
        {
            VfxManager.Instance.Delete(sourceId);
            VfxManager.Instance.Delete(targetId);

            cityData.teleporting = false;

            var originCityLoc = cityData.cityLocation;
            var leftEdgeLoc = new Coordinate(originCityLoc.K, originCityLoc.X - 1, originCityLoc.Y + 1);
            var rightEdgeLoc = new Coordinate(originCityLoc.K, originCityLoc.X + 1, originCityLoc.Y + 1);
            var topEdgeLoc = new Coordinate(originCityLoc.K, originCityLoc.X, originCityLoc.Y + 2);

            ClearWasCityFlag(originCityLoc);
            ClearWasCityFlag(leftEdgeLoc);
            ClearWasCityFlag(rightEdgeLoc);
            ClearWasCityFlag(topEdgeLoc);

            // Smoke and sound are only added in PVP mode; in pit mode the cleanup still runs.
            if (GameEngine. Instance.CurrentGameMode == GameEngine. GameMode. PVPMode)
            {
                PlayVisualEffectAtLocation(TELEPORT_SMOKE_EFFECT, cityData.cityLocation);
                PlaySoundEffectAtLocation("sfx_teleport", cityData.cityLocation);
            }
        });
    }

    /// <summary>
    /// Resets WasCity and shows the tile again; a null tile, such as a coordinate off the map, is
    /// skipped.
    /// </summary>
    private void ClearWasCityFlag(Coordinate location)
    {
        TileData tile = GetMapData(location.K).GetTileAt(location);
        if (tile != null)
        {
            tile.WasCity = false;
            tile.Show();
        }
    }

    /// <summary>
    /// Plays the sound only when the tile's pixel position falls inside the map's clip viewport, so
    /// off-screen teleports are silent.
    /// </summary>
    static private void PlaySoundEffectAtLocation(string sfxName, Coordinate location)
    {
        var viewport = PVPSystem.Instance.Map.GetClipViewport();
        var position = GetMapData(location.K).ConvertTileKXYToPixelPosition(location);
        if (viewport.Contains(position, true))
        {
            {
                AudioManager.Instance.PlaySound(sfxName, false);
            }
        }
    }
    /// <summary>
    /// Returns 0 when the location is outside the viewport. Otherwise it creates the effect under
    /// the map transform and sets its local position to the tile's pixel position, returning the id
    /// that the delayed cleanup deletes.
    /// </summary>
    private long PlayVisualEffectAtLocation(string vfxName, Coordinate location)
    {
        long vfxId = 0;

        var viewport = PVPSystem.Instance.Map.GetClipViewport();
        var position = GetMapData(location.K).ConvertTileKXYToPixelPosition(location);
        if (viewport.Contains(position, true))
        {
            vfxId = VfxManager.Instance.CreateAndPlay(vfxName, (PVPSystem.Instance.Map.transform));
            IVfx vfx = VfxManager.Instance.Get(vfxId);
            vfx.gameObject.transform.localPosition = position;
        }

        return vfxId;
    }

    /// <summary>
    /// Requires alliance membership; the wonder area is ignored only for ALLIANCE_TELEPORT. The
    /// member-info request fills DB_City, and the alliance creator's city becomes the target.
    /// Without an alliance, only a warning box opens and the mode stays set.
    /// </summary>
    public void OnInviteTeleport(TeleportMode teleportMode)
    {
        m_TeleportMode = teleportMode;
        var alliance = PlayerData.inst.allianceData;
        if (alliance != null)
        {
            m_IgnoreWonderArea = teleportMode == TeleportMode.ALLIANCE_TELEPORT;
            Hashtable postData = new Hashtable();
            postData["alliance_id"] = PlayerData.inst.allianceId;
            MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(postData, (_ret, _data) => 
            {
                // The result flag is not checked; the flow continues only if the creator's city
                // record exists after the request.
                var playerData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.allianceData.creatorId);
                if (playerData == null)
                {
                    return;
                }
                m_TeleportLocation = playerData.cityLocation;
                SwitchPvPUI();
            }, true);
        }
        else
        {
            MessageBoxWith1Button.Parameter parameter = new MessageBoxWith1Button.Parameter();
            parameter.Title = Utils.XLAT("id_uppercase_warning");
            parameter.Content = Utils.XLAT("alliance_teleport_not_in_alliance_warning");
            parameter.Okay = Utils.XLAT("id_uppercase_okay");
            parameter.OkayCallback = null;
            UIManager.inst.OpenPopup("MessageBoxWith1Button", parameter);
        }
    }

    /// <summary>
    /// Finds the player's fortress through the alliance_fortress config id. When no fortress data
    /// exists, only the mode changes and nothing is shown.
    /// </summary>
    public void OnFortressTeleport(TeleportMode teleportMode)
    {
        m_TeleportMode = teleportMode;
        string allianceBuildingId = "alliance_fortress";
        AllianceBuildingStaticInfo fortressInfo = ConfigManager.inst.DB_AllianceBuildings.Get(allianceBuildingId);
        AllianceFortressData fortressData = DBManager.inst.DB_AllianceFortress.GetMyFortressDataByBuildingConfigId(fortressInfo.internalId);

        if (fortressData != null)
        {
            m_IgnoreWonderArea = true;
            m_TeleportLocation = fortressData.Location;
            SwitchPvPUI();
        }
    }

    /// <summary>
    /// Asks the server to place the city first with City:replace. Only on success does it take the
    /// new location and enter the pit with firstTime set, so the block handler just zooms.
    /// </summary>
    public void RequestTeleport_FirstEnterPit(TeleportMode teleportMode, bool cloud=true)
    {
        m_TeleportMode = teleportMode;
        MessageHub.inst.GetPortByAction("City:replace").SendRequest(null, (_ret, _data) =>
        {
            if (_ret)
            {
                m_TeleportLocation = PlayerData.inst.playerCityData.cityLocation;
                SwitchUI_EnterPit(true, cloud);
            }
        }, true);
    }

    /// <summary>
    /// Uses the city's current location, and the later block handler searches for a free tile near
    /// it.
    /// </summary>
    public void EnterPit(TeleportMode teleportMode, bool cloud=true)
    {
        m_TeleportMode = teleportMode;
        m_TeleportLocation = PlayerData.inst.playerCityData.cityLocation;
        SwitchUI_EnterPit(false, cloud);
    }

    /// <summary>
    /// Target is the current city location; OnEnterKingdomBlockOutFromPit later finds a free PVP
    /// tile near it.
    /// </summary>
    public void LeavePit(TeleportMode teleportMode, bool cloud=true)
    {
        m_TeleportMode = teleportMode;
        m_TeleportLocation = PlayerData.inst.playerCityData.cityLocation;
        SwitchUI_LeavePit(cloud);
    }

    /// <summary>
    /// Each branch subscribes the handler before GotoLocation so the block-entered event is caught,
    /// and shows the manual blocker that the handler hides. When already in the pit and the block
    /// needs no request, the handler runs directly without the blocker. Example: outside the pit
    /// with cloud true, the cloud covers, the mode becomes PitMode, and the map moves. The dialog
    /// is closed on every path.
    /// </summary>
    private void SwitchUI_EnterPit(bool firstTime, bool cloud=true)
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PitMode)
        {
            if (cloud)
            {
                UIManager.inst.Cloud.CoverCloud(() =>
                { 
                    UIManager.inst.ShowManualBlocker();
                    GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PitMode;
                    if (firstTime) {
                        PitMapData.MapData.OnEnterKingdomBlock += OnFirstEnterPitBlock;
                    } else {
                        PitMapData.MapData.OnEnterKingdomBlock += OnEnterPitBlock;
                    }
                    PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
                });
            }
            else
            {
                UIManager.inst.ShowManualBlocker(); 
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PitMode;
                if (firstTime) {
                    PitMapData.MapData.OnEnterKingdomBlock += OnFirstEnterPitBlock;
                } else {
                    PitMapData.MapData.OnEnterKingdomBlock += OnEnterPitBlock;
                }
                PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
            }
        }
        else
        {
            if (PitMapData.MapData.NeedRequestEnterKingdom(m_TeleportLocation))
            {
                UIManager.inst.ShowManualBlocker();
                if (firstTime) {
                    PitMapData.MapData.OnEnterKingdomBlock += OnFirstEnterPitBlock;
                } else {
                    PitMapData.MapData.OnEnterKingdomBlock += OnEnterPitBlock;
                }
                PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
            }
            else
            { 
                if (firstTime) {
                    OnFirstEnterPitBlock();
                } else {
                    OnEnterPitBlock();
                }
            }
        }
        UIManager.inst.CloseDlg();
    }

    /// <summary>
    /// Sets PVPMode before calling SwitchPvPUI, so SwitchPvPUI always takes its already-in-PVP
    /// branch and the cloud argument has no effect there.
    /// </summary>
    public void EnterAC(TeleportMode teleportMode, bool cloud=true) {
        AllianceWarPayload.Instance.IsInAllianceWarTeleport = true;
        GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
        m_TeleportMode = teleportMode;
        m_TeleportLocation = PlayerData.inst.playerCityData.cityLocation;
        m_IgnoreWonderArea = false;
        SwitchPvPUI(cloud);
    }

    /// <summary>
    /// Leaves m_IgnoreWonderArea at whatever an earlier call set.
    /// </summary>
    public void LeaveAC(TeleportMode teleportMode, bool cloud=true)
    {
        m_TeleportMode = teleportMode;
        m_TeleportLocation = PlayerData.inst.playerCityData.cityLocation;
        SwitchPvPUI(cloud);
    }

    /// <summary>
    /// Unsubscribes itself so it runs once; the city was already placed by City:replace, so it only
    /// hides the blocker and zooms.
    /// </summary>
    private void OnFirstEnterPitBlock()
    {
        UIManager.inst.HideManualBlocker();
        PitMapData.MapData.OnEnterKingdomBlock -= OnFirstEnterPitBlock;
        UIManager.inst.tileCamera.StartAutoZoom();
    }
    /// <summary>
    /// Unsubscribes itself, then looks for a free tile near the target with the ignore argument set
    /// to true, and asks city:placeForAbyss to put the city there, sending only x and y. If no tile
    /// is found, City:replace is used instead.
    /// </summary>
    private void OnEnterPitBlock()
    {
        UIManager.inst.HideManualBlocker();
        PitMapData.MapData.OnEnterKingdomBlock -= OnEnterPitBlock;

        UIManager.inst.tileCamera.StartAutoZoom();
        var targetTile = PitMapData.MapData.GetNearEmptyTileForCity(m_TeleportLocation, true);

        if (targetTile != null) 
        {
            MessageHub.inst.GetPortByAction("city:placeForAbyss").SendRequest(Utils.Hash(
                "x", targetTile.Location.X, 
                "y", targetTile.Location.Y), (bSuccess, dataResult) =>
            {
                var result = dataResult as System.Collections.Hashtable;
                // Any reply carrying errno ends here; only errno 1400040 triggers the City:replace
                // fallback, and other errno values do nothing more.
                if (result != null && result.ContainsKey("errno")) 
                {
                    int errno = 0;
                    int.TryParse(result["errno"].ToString(), out errno);
                    if(errno == 1400040) 
                    {
                        HanldeTileNotFoundInPitMap();
                    }
                    return ;
                }
                if (bSuccess) {
                    var loc = PlayerData.inst.playerCityData.cityLocation;
                    // Centres one row above the city. Example: city at (K,10,20) centres on
                    // (K,10,21). OnEnterKingdomBlock and the replace callbacks do the same.
                    loc.Y += 1;
                    PVPSystem.Instance.Map.GotoLocation(loc, false);
                }
            }, true);
        } 
        else
        {
            HanldeTileNotFoundInPitMap();
        }
    }

    /// <summary>
    /// Clears the wonder-area flag so the free-tile search near targetLocation uses the normal
    /// rules.
    /// </summary>
    public void OnKingdomTeleport(TeleportMode teleportMode, Coordinate targetLocation, bool cloud=true)
    {       
        m_TeleportMode = teleportMode;
        m_TeleportLocation = targetLocation;
        m_IgnoreWonderArea = false;
        SwitchPvPUI(cloud);
    }

    /// <summary>
    /// Sends force_kid only when forceK is positive. The result is ignored, and the map recentres
    /// on whatever city location the player data holds afterwards.
    /// </summary>
    public void CityReplace(long forceK = 0)
    {
        System.Collections.Hashtable hash = new System.Collections.Hashtable();
        if(forceK > 0) hash.Add("force_kid", forceK);
        MessageHub.inst.GetPortByAction("City:replace").SendRequest(hash, (bSuccess, dataResult) =>
        {
            var loc = PlayerData.inst.playerCityData.cityLocation;
            loc.Y += 1;
            PVPSystem.Instance.Map.GotoLocation(loc, false);
        }, true);
    }

    /// <summary>
    /// Searches near the current city for a free tile, falling back to the reference tile there.
    /// The movie plays before the server answers, so it also plays when placement fails. The
    /// callback runs only on success, after IsInAllianceWarTeleport is cleared. Errno 1400040
    /// retries with CityReplace on the target's kingdom. If no tile is found, nothing happens and
    /// the callback never runs.
    /// </summary>
    public void AllianceWarTeleport(System.Action<bool, object> callback = null)
    {
        var targetTile = PVPMapData.MapData.GetNearEmptyTileForCity(PlayerData.inst.playerCityData.cityLocation, false);
        if(targetTile == null) {
            targetTile = PVPMapData.MapData.GetReferenceAt(PlayerData.inst.playerCityData.cityLocation);
        }
        if (targetTile != null) 
        {
            Instance.PlayAllianceWarTeleportMovie(targetTile.Location);
            AllianceWarPayload.Instance.PlaceCity(PlayerData.inst.uid, targetTile.Location.X, targetTile.Location.Y, (bSuccess, dataResult) => {
                if(bSuccess) {  
                    AllianceWarPayload.Instance.IsInAllianceWarTeleport = false;
                    if(callback != null) {
                        callback(bSuccess, dataResult);
                    }
                }
                else {
                    var result = dataResult as System.Collections.Hashtable;
                    if (result != null && result.ContainsKey("errno")) 
                    {
                        int errno = 0;
                        int.TryParse(result["errno"].ToString(), out errno);
                        if(errno == 1400040) 
                        {
                            Instance.CityReplace(targetTile.Location.K);
                            return ;
                        }
                    }
                }
            });
        } 
    }

    /// <summary>
    /// Changes only the mode, which affects the next PlayTeleprotMovie and OnEnterKingdomBlock.
    /// </summary>
    public void SetTeleportMode(TeleportMode teleportMode) {
        m_TeleportMode = teleportMode;
    }

    /// <summary>
    /// Same three-way structure as SwitchUI_EnterPit for the PVP map. The already-in-PVP request
    /// branch also sets CurrentKXY before moving, which the mode-switch branches leave to
    /// GotoLocation.
    /// </summary>
    private void SwitchPvPUI(bool cloud=true)
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            if (cloud)
            {
                UIManager.inst.Cloud.CoverCloud(() =>
                { 
                    UIManager.inst.ShowManualBlocker(); 
                    GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                    PVPMapData.MapData.OnEnterKingdomBlock += OnEnterKingdomBlock;
                    PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
                });
            }
            else
            {
                UIManager.inst.ShowManualBlocker(); 
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPMapData.MapData.OnEnterKingdomBlock += OnEnterKingdomBlock;
                PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
            }
        }
        else
        {
            if (PVPMapData.MapData.NeedRequestEnterKingdom(m_TeleportLocation))
            {
                UIManager.inst.ShowManualBlocker(); 
                PVPMapData.MapData.OnEnterKingdomBlock += OnEnterKingdomBlock;
                PVPSystem.Instance.Map.CurrentKXY = m_TeleportLocation;
                PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
            }
            else
            {
                OnEnterKingdomBlock();
            }
        }
        UIManager.inst.CloseDlg();
    }
    /// <summary>
    /// Unsubscribes itself so it runs once. For ALLIANCE_WAR_BACK_TELEPORT it places the city
    /// directly through AllianceWarTeleport. Other modes pick a free tile near the target,
    /// honouring m_IgnoreWonderArea, or fall back to the reference tile. That tile is then handed
    /// to the map's teleport mode for the player to confirm, and no server request is made here.
    /// </summary>
    private void OnEnterKingdomBlock()
    {
        UIManager.inst.HideManualBlocker();
        PVPMapData.MapData.OnEnterKingdomBlock -= OnEnterKingdomBlock;

        UIManager.inst.tileCamera.StartAutoZoom();
        if(m_TeleportMode == TeleportMode.ALLIANCE_WAR_BACK_TELEPORT) {
            Instance.AllianceWarTeleport();
        }
        else {
            var targetTile = PVPMapData.MapData.GetNearEmptyTileForCity(m_TeleportLocation, m_IgnoreWonderArea);
            if(targetTile == null) {
                targetTile = PVPMapData.MapData.GetReferenceAt(m_TeleportLocation);
            }
            if (targetTile != null)
            {
                PVPSystem.Instance.Map.EnterTeleportMode(targetTile.Location, m_TeleportMode);
                var loc = targetTile.Location;
                loc.Y += 1;
                PVPSystem.Instance.Map.GotoLocation(loc, false);
            }
        }
    }

    /// <summary>
    /// Mirrors OnEnterPitBlock on the PVP map, with the wonder area not ignored and no
    /// reference-tile fallback. Errno 1400040 or a missing tile leads to City:replace, and any
    /// other errno stops quietly.
    /// </summary>
    private void OnEnterKingdomBlockOutFromPit()
    {
        UIManager.inst.HideManualBlocker();
        PVPMapData.MapData.OnEnterKingdomBlock -= OnEnterKingdomBlockOutFromPit;

        UIManager.inst.tileCamera.StartAutoZoom();
        var targetTile = PVPMapData.MapData.GetNearEmptyTileForCity(m_TeleportLocation, false);
        if (targetTile != null) 
        {
            MessageHub.inst.GetPortByAction("city:placeForAbyss").SendRequest(Utils.Hash(
                "x", targetTile.Location.X, 
                "y", targetTile.Location.Y), (bSuccess, dataResult) =>
            {
                var result = dataResult as System.Collections.Hashtable;
                if (result != null && result.ContainsKey("errno")) 
                {
                    int errno = 0;
                    int.TryParse(result["errno"].ToString(), out errno);
                    if(errno == 1400040) 
                    {
                        HandleTileNotFoundInPVPMap();
                    }
                    return ;
                }
                if (bSuccess) {
                    var loc = PlayerData.inst.playerCityData.cityLocation;
                    loc.Y += 1;
                    PVPSystem.Instance.Map.GotoLocation(loc, false);
                }
            }, true);
        } 
        else
        {
            HandleTileNotFoundInPVPMap();
        }
    }

    /// <summary>
    /// Sends City:replace with no payload, ignores the result flag, and recentres on the resulting
    /// city location; the pit version below does the same.
    /// </summary>
    private void HandleTileNotFoundInPVPMap() 
    {
        MessageHub.inst.GetPortByAction("City:replace").SendRequest(null, (bSuccess, dataResult) =>
        {
            var loc = PlayerData.inst.playerCityData.cityLocation;
            loc.Y += 1;
            PVPSystem.Instance.Map.GotoLocation(loc, false);
        }, true);
    }

    private void HanldeTileNotFoundInPitMap() 
    {
        MessageHub.inst.GetPortByAction("City:replace").SendRequest(null, (bSuccess, dataResult) =>
        {
            var loc = PlayerData.inst.playerCityData.cityLocation;
            loc.Y += 1;
            PVPSystem.Instance.Map.GotoLocation(loc, false);
        }, true);
    }

    /// <summary>
    /// Uses the same branching as SwitchPvPUI but subscribes OnEnterKingdomBlockOutFromPit, so
    /// leaving the pit ends in a city:placeForAbyss request instead of the map's teleport mode.
    /// </summary>
    private void SwitchUI_LeavePit(bool cloud)
    {
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            if (cloud)
            {
                UIManager.inst.Cloud.CoverCloud(() =>
                { 
                    UIManager.inst.ShowManualBlocker(); 
                    GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;

                    PVPMapData.MapData.OnEnterKingdomBlock += OnEnterKingdomBlockOutFromPit;
                    PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
                });
            }
            else
            {
                UIManager.inst.ShowManualBlocker(); 
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPMapData.MapData.OnEnterKingdomBlock += OnEnterKingdomBlockOutFromPit;
                PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
            }
        }
        else
        {
            if (PVPMapData.MapData.NeedRequestEnterKingdom(m_TeleportLocation))
            {
                UIManager.inst.ShowManualBlocker(); 
                PVPMapData.MapData.OnEnterKingdomBlock += OnEnterKingdomBlockOutFromPit;
                PVPSystem.Instance.Map.CurrentKXY = m_TeleportLocation;
                PVPSystem.Instance.Map.GotoLocation(m_TeleportLocation, false);
            }
            else
            {
                OnEnterKingdomBlockOutFromPit();
            }
        }
        UIManager.inst.CloseDlg();
    }
}
