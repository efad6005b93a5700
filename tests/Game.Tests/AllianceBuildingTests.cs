// Tests of the alliance jobs: placing an alliance building (a super mine) through
// the world map's placement mode, building it and taking it back from its tile, taking the fortress back,
// placing, building and guarding it again and moving the buildings it closed, casting a dragon-altar (alliance temple) spell,
// signing the alliance up for the alliance war (and taking the sign-up back).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using DB;
using GameServerStandIn;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The alliance-building and alliance-war jobs, started where the program starts them, against the
    /// seed's alliance 501 "STG" of uid 1002, its fortress 7201 with its territory and its dragon altar
    /// (temple 7101), and the seed's alliance war whose registration is open.
    /// </summary>
    [Collection("Game")]
    public class AllianceBuildingTests : IDisposable
    {
        private const long Stg = 501;
        private readonly GameFixture game;

        public AllianceBuildingTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        private int Count(string action) => game.Received(action).Count;

        private static long Num(JsonNode node) => long.Parse(node.ToJsonString().Trim('"'));

        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);

        private GameState State => game.Server.Handlers.State;

        /// <summary>Joins STG (the join list's Join) unless in it; its leader gives the player a title.</summary>
        private void JoinWithTitle(int title) => AllianceTests.GrantTitle(game, title);

        /// <summary>
        /// The finger drags the map's placement marker onto the tile: the drag gesture the gesture
        /// library hands the map, started on the marker and moved until the marker stands on the tile.
        /// </summary>
        internal static void DragMarker(TeleportHighlight marker, Coordinate to)
        {
            PVPMap map = PVPSystem.Instance.Map;
            Camera camera = Field<TileCamera>(map, "m_TileCamera").GetComponent<Camera>();
            Vector3 target = PVPMapData.MapData.ConvertWorldCoordinateToWorldPosition(PVPMapData.MapData.ConvertTileKXYToWorldCoordinate(to));
            Vector2 finger = camera.WorldToScreenPoint(marker.Response.transform.position);
            map.SendMessage("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Started, Position = finger });
            for (int i = 0; i < 20; i++)
            {
                Vector2 step = camera.WorldToScreenPoint(target) - camera.WorldToScreenPoint(marker.transform.position);
                if (step.magnitude < 0.5f)
                {
                    break;
                }
                finger += step;
                map.SendMessage("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Updated, Position = finger, DeltaMove = step });
            }
            map.SendMessage("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Ended, Position = finger });
        }

        /// <summary>The map moves away and back each second, asking the server for the tile's blocks anew, until done holds.</summary>
        internal static void RevisitUntil(GameFixture game, Coordinate tile, Func<bool> done)
        {
            for (int i = 0; i < 10 && !done(); i++)
            {
                game.Until(() => false, 1);
                foreach (Coordinate place in new[] { new Coordinate(1, 600, 1200), tile })
                {
                    int before = game.Received("Map:enterKingdomBlock").Count;
                    PVPSystem.Instance.Map.GotoLocation(place);
                    game.Sent("Map:enterKingdomBlock", before);
                }
            }
            Assert.True(done());
        }

        /// <summary>
        /// The tile's circle button of the sprite opens the march screen once the action loading the
        /// garrison's room is answered (its arguments returned); its march button sends the troops.
        /// </summary>
        internal static JsonObject MarchToBuilding(GameFixture game, Coordinate tile, string sprite, string capacityAction)
        {
            PVPSystem.Instance.Map.OnTileClicked(tile);
            int before = game.Received(capacityAction).Count;
            UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn(sprite).gameObject);
            JsonObject args = game.Sent(capacityAction, before);
            UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
            Assert.True(game.Until(() => DBManager.inst.DB_March.marchOwner.Count > 0));
            return args;
        }

        /// <summary>The alliance home's buildings, the tab of the button: the placement marker of the building's build button, once on the map.</summary>
        internal static TeleportHighlight PlacementMarker(GameFixture game, int tabButton, long configId)
        {
            AllianceTests.OpenHome(game).OnCityPressed();
            AllianceCityDlg city = UIManager.inst.GetDlg<AllianceCityDlg>("Alliance/AllianceCityDlg");
            game.Frames(2);
            city.buttonBar.OnClickHandler(city.buttonBar.buttons[tabButton]);
            AllianceBuildingItem item = city.gridTab2.GetComponentsInChildren<AllianceBuildingItem>().Single(i => i.BuildingConfigId == configId);
            Assert.True(item.button.gameObject.activeSelf);
            item.OnBuildBtPressHandler();
            TeleportHighlight marker = null;
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady
                && (marker = UnityEngine.Object.FindObjectsOfType<TeleportHighlight>().FirstOrDefault()) != null, 30));
            game.Frames(2);
            return marker;
        }

        /// <summary>The marker dragged onto the tile, confirmed and its confirmation's OK pressed; the action's arguments.</summary>
        internal static JsonObject PlaceAt(GameFixture game, TeleportHighlight marker, Coordinate tile, string action)
        {
            DragMarker(marker, tile);
            game.Frames(2);
            Assert.True(marker.PlaceFortress.isEnabled);
            marker.OnConfirmPressed();
            int before = game.Received(action).Count;
            Top<MessageBoxWith1Button>().OnOkayPressed();
            JsonObject args = game.Sent(action, before);
            Assert.Equal(new[] { tile.K, tile.X, tile.Y }, new[] { "k", "x", "y" }.Select(key => Num(args[key])));
            return args;
        }

        /// <summary>
        /// As high lord the player takes STG's fortress back from its tile: its territory goes and the
        /// hospital and hall of valor in it close. The buildings screen places the fortress again on its
        /// tile, the fortress's construct button sends troops that build it and stay as its garrison
        /// (called back home), and the closed hospital and hall of valor are moved back onto their tiles.
        /// </summary>
        [Fact]
        public void TakesTheFortressBackPlacesAndBuildsItAgainAndMovesTheClosedBuildingsBack()
        {
            Coordinate fortress = new Coordinate(1, 112, 204), hospital = new Coordinate(1, 114, 202), valhalla = new Coordinate(1, 116, 204);
            JoinWithTitle(AllianceTitle.Highlord);
            try
            {
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady
                    && PVPMapData.MapData.GetTileAt(fortress)?.TileType == TileType.AllianceFortress, 30));
                PVPSystem.Instance.Map.OnTileClicked(fortress);
                int before = Count("Map:takeBackAllianceFortress");
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_dragon_stats").gameObject);
                Assert.Equal(7201, Num(game.Sent("Map:takeBackAllianceFortress", before)["fortress_id"]));
                Assert.False(AllianceBuildUtils.CheckBuildIsPlace(15300));
                Assert.Empty(State.Table("zone_border").OfType<JsonObject>().Where(z => Num(z["alliance_id"]) == Stg));
                Assert.Equal(1, DBManager.inst.DB_AllianceHospital.GetMyHospitalData().ClearAway);
                Assert.Equal(1, DBManager.inst.DB_AllianceValhalla.GetMyValhallaData().ClearAway);
                Assert.NotEqual(TileType.AllianceHospital, PVPMapData.MapData.GetTileAt(hospital)?.TileType);
                UIManager.inst.CloseKingdomTouchCircle();

                // The fortress tab's fortress, placed again on its tile, stands unbuilt.
                PlaceAt(game, PlacementMarker(game, 0, 15300), fortress, "Map:placeAllianceFortress");
                Assert.True(game.Until(() => AllianceBuildUtils.CheckBuildIsPlace(15300)));
                AllianceFortressData placed = DBManager.inst.DB_AllianceFortress.GetMyFortressDataByBuildingConfigId(15300);
                Assert.False(placed.IsComplete);
                Assert.Contains(State.Table("zone_border").OfType<JsonObject>(), z => Num(z["alliance_id"]) == Stg && Num(z["radius"]) == 5);

                // Its construct button: the garrison's room (the player's war rally's 1,000), the troops' march.
                JsonObject args = MarchToBuilding(game, fortress, "icon_fort_construct", "Alliance:getFortressCapacity");
                Assert.Equal(placed.fortressId, Num(args["fortress_id"]));
                Assert.Equal(1000, placed.MaxTroopsCount);
                Assert.Equal("PVP:startJoinFortress", game.Server.Handlers.Received().Last(r => r.Key.StartsWith("PVP:")).Key);
                long march = DBManager.inst.DB_March.marchOwner.Last();
                RevisitUntil(game, fortress, () => DBManager.inst.DB_March.Get(march).state == MarchData.MarchState.defending);
                Assert.True(DBManager.inst.DB_AllianceFortress.Get(placed.fortressId).IsComplete);
                Assert.Equal(march, DBManager.inst.DB_AllianceFortress.Get(placed.fortressId).Troops[PlayerData.inst.uid]);
                WorldTests.CallMarchesHome(game);
                Assert.Empty(DBManager.inst.DB_AllianceFortress.Get(placed.fortressId).Troops);

                // The closed hospital and hall of valor go back onto their tiles inside the territory.
                UIManager.inst.CloseKingdomTouchCircle();
                PlaceAt(game, PlacementMarker(game, 4, 15308), hospital, "map:replaceAllianceBuilding");
                Assert.True(game.Until(() => DBManager.inst.DB_AllianceHospital.GetMyHospitalData().ClearAway == 0));
                PlaceAt(game, PlacementMarker(game, 6, 15310), valhalla, "map:replaceAllianceBuilding");
                Assert.True(game.Until(() => DBManager.inst.DB_AllianceValhalla.GetMyValhallaData().ClearAway == 0));
                Assert.Equal(TileType.AllianceHospital, PVPMapData.MapData.GetTileAt(hospital)?.TileType);
                Assert.Equal(TileType.AllianceValhalla, PVPMapData.MapData.GetTileAt(valhalla)?.TileType);
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseKingdomTouchCircle();
                WorldTests.CallMarchesHome(game);
                if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
                {
                    UIManager.inst.publicHUD.OnWorldBtnPressed();
                    Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                    game.Frames(5);
                }
                JoinWithTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void CastsADragonAltarSpellFromTheTempleDialog()
        {
            JoinWithTitle(AllianceTitle.Duke);
            try
            {
                // The stronghold's boosts: the alliance's spells among them; a spell opens the altar.
                UICamera.Click(CitadelSystem.inst.GetBuildingByType("stronghold").gameObject);
                UICamera.Click(CityTouchCircle.Instance.GetComponentsInChildren<CityTouchCircleBtn>()
                    .First(b => b.mPara == CityCircleBtnCollection.Instance.CircleBtnPair["cityBoost"]).gameObject);
                int before = Count("AllianceTemple:loadTempleInfo");
                BoostMenuDlg boosts = UIManager.inst.GetDlg<BoostMenuDlg>("Boost/BoostMenu");
                BoostMenuItem spell = null;
                Assert.True(game.Until(() => (spell = boosts.container.GetComponentsInChildren<BoostMenuItem>().FirstOrDefault(i => i.boostName.text == "boost_type_spell_gather")) != null));
                UICamera.Click(spell.gameObject);
                AllianceTempleSkillDlg altar = UIManager.inst.GetDlg<AllianceTempleSkillDlg>("Alliance/AllianceTempleSkillDlg");
                Assert.Equal(Stg, Num(game.Sent("AllianceTemple:loadTempleInfo", before)["alliance_id"]));
                Assert.Equal("200/1000", Field<UILabel>(altar, "m_labelManaPoint").text);
                Assert.StartsWith("0/100 ", Field<UILabel>(altar, "m_labelExp").text);
                AllianceTempleSkillItem gather = altar.GetComponentsInChildren<AllianceTempleSkillItem>(true)
                    .Single(i => Field<TempleSkillInfo>(i, "m_templeSkillInfo")?.internalId == 15401);
                Assert.False(Field<GameObject>(gather, "m_lockRoot").activeSelf);
                gather.OnClicked();
                SkillInfoPopup info = Top<SkillInfoPopup>();
                Assert.Equal("alliance_altar_cast_spell_button", info.btnHintText.text);
                before = Count("AllianceTemple:castSpell");
                info.OnSkillBtnPressed();
                Assert.Equal(15401, Num(game.Sent("AllianceTemple:castSpell", before)["config_id"]));
                Assert.Equal(150, PlayerData.inst.allianceData.manaPoint);
                Assert.True(DBManager.inst.DB_AllianceMagic.GetSkillCdTime(Stg, 15401) > 0);
                Assert.Null(UIManager.inst.GetDlg<AllianceTempleSkillDlg>("Alliance/AllianceTempleSkillDlg"));
            }
            finally
            {
                // The mana stays spent, the spell cooling down.
                JoinWithTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void SignsTheAllianceUpForTheAllianceWarAsItsHighLord()
        {
            // The kingdom's throne war is over (the server's schedule) and STG's other members have
            // logged in this week (their clients' logins): with the player, the three active members a
            // sign-up needs.
            JsonObject war = State.Section("alliance_war");
            long[] round = AllianceWarTests.SeededRound(game);
            game.Server.Handlers.ThroneWar(1, "protected", 0);
            Array.ForEach(new long[] { 1002, 1010 }, uid => game.Server.Handlers.HandleFromOtherClient("call:init", new JsonObject(), uid));
            try
            {
                JoinWithTitle(AllianceTitle.Highlord);
                int before = Count("AC:getActivityInfo");
                AllianceTests.OpenHome(game).OnMainWarRallyBtnPressed();
                game.Sent("AC:getActivityInfo", before);
                AllianceWarMainDlg dlg = UIManager.inst.GetDlg<AllianceWarMainDlg>("Alliance/AllianceWarMainDlg");
                Assert.Equal(AllianceWarActivityData.AllianceWarState.Registering, ActivityManager.Intance.allianceWar.GetAllianceWarState());
                Assert.Equal(1, ActivityManager.Intance.allianceWar.AllianceRank);
                AllianceWarSignUpState signUp = (AllianceWarSignUpState)dlg.stateManager.registeringState;
                Assert.True(signUp.signUpButton.gameObject.activeSelf);
                Assert.False(signUp.unRegisterButton.gameObject.activeSelf);

                before = Count("AC:register");
                signUp.OnSignUpButtonPressed();
                game.Sent("AC:register", before);
                Assert.Contains(war["registered"].AsArray(), a => Num(a) == Stg);
                Assert.True(game.Until(() => ActivityManager.Intance.allianceWar.IsRegistered));
                Assert.Equal("toast_alliance_warfare_registration_success", UIManager.inst.toast.label.text);
                Assert.True(signUp.unRegisterButton.gameObject.activeSelf);
                Assert.False(signUp.signUpButton.gameObject.activeSelf);

                before = Count("AC:cancelRegister");
                signUp.OnUnregisterBtnClicked();
                game.Sent("AC:cancelRegister", before);
                Assert.Empty(war["registered"].AsArray());
                Assert.True(game.Until(() => !ActivityManager.Intance.allianceWar.IsRegistered && ActivityManager.Intance.allianceWar.RegisterCDTime > 0));
                Assert.True(signUp.signUpButton.gameObject.activeSelf);
                Assert.True(game.Until(() => signUp.signUpLabel.text.StartsWith("alliance_warfare_register(")));
                Assert.False(signUp.signUpButton.isEnabled);
            }
            finally
            {
                // The server's schedule opens the round again, without the sign-up's cool-down.
                AllianceWarTests.OpenTheSeededRound(game, round);
                game.Server.Handlers.ThroneWar(1, "fighting", 0);
                JoinWithTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void PlacesAnAllianceFarmOnTheMapAndTakesItBack()
        {
            JoinWithTitle(AllianceTitle.Duke);
            Coordinate spot = new Coordinate(1, 109, 207);
            try
            {
                // The alliance home's buildings, their resource tab: the farm's build button takes the map's
                // placement marker to the alliance's fortress, whence the finger drags it onto a free spot.
                AllianceTests.OpenHome(game).OnCityPressed();
                AllianceCityDlg city = UIManager.inst.GetDlg<AllianceCityDlg>("Alliance/AllianceCityDlg");
                game.Frames(2);
                city.buttonBar.OnClickHandler(city.buttonBar.buttons[2]);
                AllianceBuildingItem farm = city.gridTab2.GetComponentsInChildren<AllianceBuildingItem>().Single(i => i.BuildingConfigId == 15303);
                Assert.True(farm.button.gameObject.activeSelf);
                farm.OnBuildBtPressHandler();
                TeleportHighlight marker = null;
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady
                    && (marker = UnityEngine.Object.FindObjectsOfType<TeleportHighlight>().FirstOrDefault()) != null, 30));
                Assert.Equal(TeleportMode.PLACE_FARM, marker.GetTeleportMode());
                game.Frames(2);
                DragMarker(marker, spot);
                game.Frames(2);
                Assert.True(marker.PlaceFortress.isEnabled);
                marker.OnConfirmPressed();
                int before = Count("map:placeAllianceBuilding");
                Top<MessageBoxWith1Button>().OnOkayPressed();
                JsonObject args = game.Sent("map:placeAllianceBuilding", before);
                Assert.Equal(new long[] { 1, 109, 207, 15303 }, new[] { "k", "x", "y", "config_id" }.Select(key => Num(args[key])));
                Assert.True(AllianceBuildUtils.CheckBuildIsPlace(15303));
                Assert.Equal(spot.X, AllianceBuildUtils.GetBuildCoordinate(15303).X);

                // The unbuilt farm's construct button: its garrison's room, then troops that build it on
                // their arrival and turn home.
                Assert.Equal(AllianceSuperMineData.State.UNCOMPLETE, DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(spot).CurrentState);
                args = MarchToBuilding(game, spot, "icon_fort_construct", "Alliance:getAllianceBuildingCapacity");
                Assert.Equal((long)TileType.AllianceSuperMine, Num(args["building_type"]));
                Assert.Equal(1000, DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(spot).MaxTroopsCount);
                Assert.Equal("alliance_city_build", game.Received("PVP:startMarch").Last()["march_type"].ToString());
                long march = DBManager.inst.DB_March.marchOwner.Last();
                RevisitUntil(game, spot, () => DBManager.inst.DB_AllianceSuperMine.GetDataByCoordinate(spot).CurrentState == AllianceSuperMineData.State.COMPLETE);
                Assert.Equal(MarchData.MarchState.returning, DBManager.inst.DB_March.Get(march).state);
                WorldTests.CallMarchesHome(game);

                PVPSystem.Instance.Map.OnTileClicked(spot);
                KingdomTouchCircleBtn takeBack = KingdomTouchCircle.Instance.GetCircleBtn("icon_dragon_stats");
                Assert.NotNull(takeBack);
                before = Count("Map:takeBackAllianceBuilding");
                UICamera.Click(takeBack.gameObject);
                args = game.Sent("Map:takeBackAllianceBuilding", before);
                Assert.Equal((long)TileType.AllianceSuperMine, Num(args["building_type"]));
                Assert.False(AllianceBuildUtils.CheckBuildIsPlace(15303));
                Assert.Empty(State.Table("alliance_super_ore"));
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseKingdomTouchCircle();
                WorldTests.CallMarchesHome(game);
                if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
                {
                    UIManager.inst.publicHUD.OnWorldBtnPressed();
                    Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                    game.Frames(5);
                }
                JoinWithTitle(AllianceTitle.Vassal);
            }
        }
    }
}
