// Tests of the alliance jobs (shared/gaps/jobs.md): 78 placing an alliance building (a super mine) through
// the world map's placement mode and taking it back from its tile, 79 casting a dragon-altar (alliance temple) spell,
// 84 signing the alliance up for the alliance war (and taking the sign-up back).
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
    public class AllianceTests2 : IDisposable
    {
        private const long Stg = 501;
        private readonly GameFixture game;

        public AllianceTests2(GameFixture game)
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
            long[] round = AllianceTests3.SeededRound(game);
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
                AllianceTests3.OpenTheSeededRound(game, round);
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
