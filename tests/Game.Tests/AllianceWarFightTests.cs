// Tests of the alliance jobs: taking the alliance's dragon altar (temple) back
// from its map tile, placing it again through the map's placement mode and building it, claiming an
// alliance-war score reward from the war's score reward popup and the high lord handing the alliance's
// war rewards out to members, the ore distribution of the war group's alliances and the invasion of an
// enemy's kingdom from it.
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
    /// The alliance temple and alliance war's rewards against the seed's alliance 501 "STG" with its temple
    /// 7101 on tile (112, 200) inside its fortress's territory (built again on (110, 202) once taken back), and the seed's alliance war, which STG and
    /// 502 "RVH" (its fortress 7202 on (130, 180)) fight as the server's schedule moves it on
    /// (alliance_war_score_reward 801/802, alliance_war_rewards).
    /// </summary>
    [Collection("Game")]
    public class AllianceWarFightTests : IDisposable
    {
        private readonly GameFixture game;

        public AllianceWarFightTests(GameFixture game)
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

        private GameState State => game.Server.Handlers.State;

        private const long Stg = 501;

        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);


        /// <summary>Joins STG (the join list's Join) unless in it; its leader gives the player a title.</summary>
        private void JoinWithTitle(int title) => AllianceTests.GrantTitle(game, title);

        /// <summary>The alliance home's war button: the war dialog, once the war's info is loaded.</summary>
        private AllianceWarMainDlg OpenTheWar() => AllianceWarTests.OpenTheWar(game);

        /// <summary>
        /// STG and RVH signed up by their high lords, the registration closed and the two grouped by the
        /// server's schedule, fighting since half a minute.
        /// </summary>
        internal static void StartTheFight(GameFixture game)
        {
            AllianceWarTests.SignUpStgAndRvh(game);
            game.Server.Handlers.CloseAllianceWarRegistration();
            long now = NetServerTime.inst.ServerTimestamp;
            game.Server.Handlers.GroupAllianceWar(now - 30, now + 3600);
        }

        /// <summary>
        /// The player's troops march from the world map onto RVH's fortress (1, 130, 180) in the fight
        /// and rob it on their arrival (the server's battle); the map is left, the march dropped.
        /// </summary>
        internal static void RobRvhsFortress(GameFixture game)
        {
            Coordinate fortress = new Coordinate(1, 130, 180), away = new Coordinate(1, 600, 1200);
            // The fortress tile's view shows its alliance's tag and takes its sorting layer without throwing.
            string thrown = null;
            Application.LogCallback onLog = (text, trace, type) => thrown = type == LogType.Exception && trace.Contains("AllianceFortressController") ? text + trace : thrown;
            Application.logMessageReceived += onLog;
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            try
            {
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady, 30));
                PVPSystem.Instance.Map.GotoLocation(fortress);
                Assert.True(game.Until(() => PVPMapData.MapData.GetTileAt(fortress)?.TileType == TileType.AllianceFortress));
                Assert.True(game.Until(() => UnityEngine.Object.FindObjectsOfType<AllianceFortressController>().Any(c => c.m_AllianceName.text == "RVH")));
                game.Frames(2);
                Assert.Null(thrown);
                PVPSystem.Instance.Map.OnTileClicked(fortress);
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_attack").gameObject);
                int before = game.Received("PVP:startMarch").Count;
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                JsonObject args = game.Sent("PVP:startMarch", before);
                Assert.Equal(new[] { "fortress_attack", "130", "180" }, new[] { "march_type", "x", "y" }.Select(key => args[key].ToString().Trim('"')));
                long march = DBManager.inst.DB_March.marchOwner.Last();
                // The map asks for the fortress's blocks each second until the server's word that the march arrived.
                for (int i = 0; i < 10 && DBManager.inst.DB_March.Get(march).state != MarchData.MarchState.returning; i++)
                {
                    game.Until(() => false, 1);
                    foreach (Coordinate place in new[] { away, fortress })
                    {
                        before = game.Received("Map:enterKingdomBlock").Count;
                        PVPSystem.Instance.Map.GotoLocation(place);
                        game.Sent("Map:enterKingdomBlock", before);
                    }
                }
                Assert.Equal(MarchData.MarchState.returning, DBManager.inst.DB_March.Get(march).state);
                Assert.Equal(200, Num(game.Server.Handlers.State.Section("alliance_war")["user_scores"][PlayerData.inst.uid.ToString()]["score"]));
                Assert.Equal(1800, DBManager.inst.DB_AllianceFortress.Get(130, 180).AcOre);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseKingdomTouchCircle();
                WorldTests.CallMarchesHome(game);
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                game.Frames(5);
            }
        }

        [Fact]
        public void TheHighLordHandsAnAllianceRewardToAMemberWhoScored()
        {
            long[] round = AllianceWarTests.SeededRound(game);
            long me = PlayerData.inst.uid;
            long had = DBManager.inst.DB_Item.GetQuantity(20002);
            try
            {
                // The player fights for STG, the server's schedule ends the fight and STG, first, gets
                // its rank's rewards; its leader makes the player high lord.
                JoinWithTitle(AllianceTitle.Vassal);
                StartTheFight(game);
                RobRvhsFortress(game);
                game.Server.Handlers.EndAllianceWar();
                JoinWithTitle(AllianceTitle.Highlord);
                AllianceWarFightCompleteState complete = (AllianceWarFightCompleteState)OpenTheWar().stateManager.completedState;
                Assert.True(game.Until(() => complete.gameObject.activeSelf));
                Assert.Equal(Stg, complete.table.GetComponentsInChildren<GroupItemRender>().First().GroupData.alliance_id);
                int before = Count("AC:getAllianceReward");
                complete.OnDistributeBtnPressed();
                game.Sent("AC:getAllianceReward", before);
                AllianceRewardDistributionPopup popup = Top<AllianceRewardDistributionPopup>();
                AllianceRewardItemRender reward = null;
                Assert.True(game.Until(() => (reward = popup.rightGrid.GetComponentsInChildren<AllianceRewardItemRender>().FirstOrDefault()) != null));
                AllianceMemberItemRender first = popup.leftGrid.GetComponentsInChildren<AllianceMemberItemRender>().First();
                Assert.Equal(me, first.Data.uid);
                Assert.Equal(200, first.Data.score);
                first.OnClick();
                reward.OnClick();
                Assert.True(popup.distributeBtn.isEnabled);

                before = Count("AC:assignAllianceReward");
                popup.OnDistributeBtnClicked();
                JsonObject args = game.Sent("AC:assignAllianceReward", before);
                Assert.Equal("1:20002:0", args["idx"].ToString());
                Assert.Equal(me, Num(args["to_uid"]));
                Assert.Equal(me, Num(State.Section("alliance_war")["alliance_rewards"]["501"]["reward_list"][0]["uid"]));
                Assert.True(game.Until(() => popup.rightGrid.GetComponentsInChildren<AllianceRewardItemRender>().Any(r => r.Data.uid == me)));
                Assert.Equal(had + 1, DBManager.inst.DB_Item.GetQuantity(20002));
            }
            finally
            {
                // The speed-up handed out stays in the bag.
                AllianceWarTests.OpenTheSeededRound(game, round);
                JoinWithTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void TheOreDistributionListsTheGroupAndTheOreBuildingsOfTheRichestAlliance()
        {
            JoinWithTitle(AllianceTitle.Vassal);
            long[] round = AllianceWarTests.SeededRound(game);
            try
            {
                StartTheFight(game);
                AllianceWarFightStartState fight = (AllianceWarFightStartState)OpenTheWar().stateManager.openedState;
                Assert.True(game.Until(() => fight.gameObject.activeSelf));
                int before = Count("AC:loadGroupOreInfo");
                fight.OnViewMineBtnClicked();
                Assert.Equal(Stg, Num(game.Sent("AC:loadGroupOreInfo", before)["alliance_id"]));
                AllianceWarOreDistributionPopup popup = Top<AllianceWarOreDistributionPopup>();
                AllianceWarOreBuildingItem[] buildings = null;
                Assert.True(game.Until(() => (buildings = popup.GetComponentsInChildren<AllianceWarOreBuildingItem>()).Length == 3));
                // The grouping's starting ore: STG's fortress and altar, RVH's fortress.
                Assert.Equal(new[] { Stg, 502L }, popup.GetComponentsInChildren<AllianceWarOreAllianceItem>().Select(i => i.Data.AllianceId));
                Assert.Equal(new[] { 3000L, 2000L }, popup.GetComponentsInChildren<AllianceWarOreAllianceItem>().Select(i => i.Data.Ore));
                Assert.Equal(new[] { "alliance_fortress_name", "alliance_temple_name", "alliance_tower_name" }, buildings.Select(b => b.LabelName.text));
                Assert.Equal(new[] { true, true, false }, buildings.Select(b => b.LabelCoord.gameObject.activeSelf));
            }
            finally
            {
                AllianceWarTests.OpenTheSeededRound(game, round);
            }
        }

        /// <summary>The war dialog's fight state, its ore button: the ore list, and in it the alliance's buildings (the row tapped).</summary>
        private AllianceWarOreDistributionPopup OpenOreListOf(long allianceId)
        {
            AllianceWarFightStartState fight = (AllianceWarFightStartState)OpenTheWar().stateManager.openedState;
            Assert.True(game.Until(() => fight.gameObject.activeSelf));
            int before = Count("AC:loadGroupOreInfo");
            fight.OnViewMineBtnClicked();
            game.Sent("AC:loadGroupOreInfo", before);
            AllianceWarOreDistributionPopup popup = Top<AllianceWarOreDistributionPopup>();
            before = Count("AC:loadGroupOreInfo");
            UICamera.Click(popup.GetComponentsInChildren<AllianceWarOreAllianceItem>().Single(i => i.Data.AllianceId == allianceId).gameObject);
            Assert.Equal(allianceId, Num(game.Sent("AC:loadGroupOreInfo", before)["alliance_id"]));
            return popup;
        }

        /// <summary>The ore list's coordinate of the alliance's fortress, tapped, and the teleport's warning answered yes.</summary>
        private void TeleportToTheFortressOf(long allianceId)
        {
            AllianceWarOreDistributionPopup popup = OpenOreListOf(allianceId);
            UICamera.Click(popup.GetComponentsInChildren<AllianceWarOreBuildingItem>().First(b => b.LabelCoord.gameObject.activeSelf).LabelCoord.gameObject);
            Top<MessageBoxWith2Buttons>().OnYesPressed();
        }

        /// <summary>
        /// In the fight Far Legion (kingdom 2, signed up by its marshal) shares STG's group: the ore
        /// list's coordinate of its fortress asks the server where to invade, and the map there shows the
        /// war's marker on a free spot beside it, whose teleport enters: the game starts again with the
        /// city in kingdom 2. The ore list's coordinate of STG's own fortress takes it back: the game
        /// starts again on the map at home, which places the city on a free tile there.
        /// </summary>
        [Fact]
        public void InvadesAnEnemysKingdomFromTheOreListAndComesBack()
        {
            JoinWithTitle(AllianceTitle.Vassal);
            long[] round = AllianceWarTests.SeededRound(game);
            Coordinate home = PlayerData.inst.playerCityData.cityLocation;
            try
            {
                AllianceWarTests.SignUpStgAndRvh(game);
                Assert.Equal(1, Num(game.Server.Handlers.HandleFromOtherClient("AC:register", new JsonObject(), 1015)["ok"]));
                game.Server.Handlers.CloseAllianceWarRegistration();
                long now = NetServerTime.inst.ServerTimestamp;
                game.Server.Handlers.GroupAllianceWar(now - 30, now + 3600);

                int before = Count("AC:getPositionForInvade");
                TeleportToTheFortressOf(503);
                Assert.Equal(503, Num(game.Sent("AC:getPositionForInvade", before)["opp_alliance_id"]));
                TeleportHighlight marker = null;
                Assert.True(game.Until(() => (marker = UnityEngine.Object.FindObjectOfType<TeleportHighlight>()) != null
                    && marker.GetTeleportMode() == TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT && marker.AllianceWarTeleportButton.gameObject.activeInHierarchy, 30));
                GameEngine engine = GameEngine.Instance;
                before = Count("AC:enter");
                marker.OnAllianceWarTeleport();
                JsonObject entered = game.Sent("AC:enter", before);
                Assert.Equal(503, Num(entered["opp_alliance_id"]));
                Assert.True(game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine && GameEngine.IsReady()
                    && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode, 180));
                Assert.Equal(new Coordinate(2, (int)Num(entered["x"]), (int)Num(entered["y"])), PlayerData.inst.playerCityData.cityLocation);
                Assert.Equal(2, PlayerData.inst.userData.current_world_id);

                engine = GameEngine.Instance;
                before = Count("AC:back");
                int places = Count("AC:place");
                TeleportToTheFortressOf(Stg);
                game.Sent("AC:back", before);
                JsonObject placed = game.Sent("AC:place", places, 60);
                Assert.True(GameEngine.Instance != engine);
                Assert.True(game.Until(() => PlayerData.inst.playerCityData.cityLocation.K == 1 && PlayerData.inst.playerCityData.clearAway == 0));
                Assert.Equal(new Coordinate(1, (int)Num(placed["x"]), (int)Num(placed["y"])), PlayerData.inst.playerCityData.cityLocation);
                Assert.Equal(1, PlayerData.inst.userData.current_world_id);
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                if (PlayerData.inst.playerCityData.cityLocation.K == home.K)
                {
                    TeleportTests.GoHome(game, home, new System.Text.StringBuilder());
                }
                AllianceWarTests.OpenTheSeededRound(game, round);
            }
        }

        [Fact]
        public void TakesTheDragonAltarBackFromItsTileAndPlacesAndBuildsItAgain()
        {
            Coordinate home = new Coordinate(1, 112, 200), spot = new Coordinate(1, 110, 202);
            JsonArray temples = State.Table("alliance_temple");
            JoinWithTitle(AllianceTitle.Duke);
            try
            {
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady
                    && PVPMapData.MapData.GetTileAt(home)?.TileType == TileType.AllianceTemple, 30));
                long seeded = DBManager.inst.DB_AllianceTemple.GetMyAllianceTempleData().templeId;
                PVPSystem.Instance.Map.OnTileClicked(home);
                KingdomTouchCircleBtn takeBack = KingdomTouchCircle.Instance.GetCircleBtn("icon_dragon_stats");
                int before = Count("Map:takeBackAllianceTemple");
                UICamera.Click(takeBack.gameObject);
                Assert.Equal(seeded, Num(game.Sent("Map:takeBackAllianceTemple", before)["temple_id"]));
                Assert.True(game.Until(() => DBManager.inst.DB_AllianceTemple.Get(seeded) == null));
                Assert.False(AllianceBuildUtils.CheckBuildIsPlace(15309));
                Assert.DoesNotContain(temples.OfType<JsonObject>(), t => Num(t["alliance_id"]) == Stg);
                UIManager.inst.CloseKingdomTouchCircle();

                // The alliance home's buildings, their alliance tab: the altar's build button puts the map's
                // placement marker at the fortress, whence the finger drags it onto a free spot (the altar's
                // own tile has a mountain beside it).
                TeleportHighlight marker = AllianceBuildingTests.PlacementMarker(game, 6, 15309);
                Assert.Equal(TeleportMode.PLACE_DRAGON_ALTAR, marker.GetTeleportMode());
                JsonObject args = AllianceBuildingTests.PlaceAt(game, marker, spot, "map:placeAllianceTemple");
                Assert.Equal(15309, Num(args["config_id"]));
                Assert.True(game.Until(() => AllianceBuildUtils.CheckBuildIsPlace(15309)));
                AllianceTempleData placed = DBManager.inst.DB_AllianceTemple.GetMyAllianceTempleData();
                Assert.Equal(spot.Y, placed.Location.Y);
                Assert.Equal("unComplete", placed.State);
                Assert.Equal(TileType.AllianceTemple, PVPMapData.MapData.GetTileAt(spot)?.TileType);

                // The altar's construct button: its garrison's room, then the troops that build it and
                // stay as its garrison, called back home.
                args = AllianceBuildingTests.MarchToBuilding(game, spot, "icon_fort_construct", "Alliance:getAllianceBuildingCapacity");
                Assert.Equal((long)TileType.AllianceTemple, Num(args["building_type"]));
                Assert.Equal("PVP:startJoinTemple", game.Server.Handlers.Received().Last(r => r.Key.StartsWith("PVP:")).Key);
                long march = DBManager.inst.DB_March.marchOwner.Last();
                AllianceBuildingTests.RevisitUntil(game, spot, () => DBManager.inst.DB_March.Get(march).state == MarchData.MarchState.defending);
                Assert.Equal("defending", DBManager.inst.DB_AllianceTemple.Get(placed.templeId).State);
                Assert.Equal(march, DBManager.inst.DB_AllianceTemple.Get(placed.templeId).MyTroopId);
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseKingdomTouchCircle();
                UIManager.inst.CloseDlg();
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
        public void ClaimsAReachedScoreRewardFromTheScoreRewardPopup()
        {
            long[] round = AllianceWarTests.SeededRound(game);
            long had = DBManager.inst.DB_Item.GetQuantity(20001);
            JoinWithTitle(AllianceTitle.Vassal);
            try
            {
                StartTheFight(game);
                RobRvhsFortress(game);
                int before = Count("AC:getUserScoreRewardInfo");
                AllianceWarMainDlg dlg = OpenTheWar();
                game.Sent("AC:getUserScoreRewardInfo", before);
                Assert.True(game.Until(() => AllianceWarPayload.Instance.UserScore == 200));
                dlg.OnScoreRewardClicked();
                AllianceWarScoreRewardPopup popup = UnityEngine.Object.FindObjectsOfType<AllianceWarScoreRewardPopup>().Last(p => p.gameObject.activeInHierarchy);
                game.Frames(2);
                AllianceWarScoreRewardItem[] items = popup.GetComponentsInChildren<AllianceWarScoreRewardItem>();
                Assert.Equal(new[] { "100", "1000" }, items.Select(i => Field<UILabel>(i, "_labelScoreRequirement").text));
                Assert.True(Field<GameObject>(items[0], "_rootCompleted").activeSelf);
                Assert.True(Field<GameObject>(items[1], "_rootUncompleted").activeSelf);

                before = Count("AC:gainScoreReward");
                items[0].OnButtonCollectClicked();
                Assert.Equal("alliance_war_score_1", game.Sent("AC:gainScoreReward", before)["reward_id"].ToString());
                Assert.True(game.Until(() => Field<GameObject>(items[0], "_rootCollected").activeSelf));
                Assert.Equal(new[] { "alliance_war_score_1" }, AllianceWarPayload.Instance.CliamedRewardList);
                Assert.Equal(had + 1, DBManager.inst.DB_Item.GetQuantity(20001));
            }
            finally
            {
                // The war the round's reload opens asks for the player's score and rewards again; the
                // reward's speed-up stays in the bag.
                AllianceWarTests.OpenTheSeededRound(game, round);
                Assert.True(game.Until(() => AllianceWarPayload.Instance.UserScore == 0 && AllianceWarPayload.Instance.CliamedRewardList.Count == 0));
            }
        }

        [Fact]
        public void TheScoreRewardPopupTappedAsTheWarOpensShowsTheRewardsItsPointsReach()
        {
            long[] round = AllianceWarTests.SeededRound(game);
            JoinWithTitle(AllianceTitle.Vassal);
            try
            {
                // The war seen as the fight starts: no points yet. Then the player robs RVH's fortress.
                StartTheFight(game);
                int before = Count("AC:getUserScoreRewardInfo");
                OpenTheWar();
                game.Sent("AC:getUserScoreRewardInfo", before);
                Assert.Equal(0, AllianceWarPayload.Instance.UserScore);
                UIManager.inst.CloseDlg();
                game.Frames(2);
                RobRvhsFortress(game);

                // The war button again, and the score rewards tapped as soon as the war shows, before its
                // points come: once they come, the 100 points' reward is shown reached.
                AllianceTests.OpenHome(game).OnMainWarRallyBtnPressed();
                AllianceWarMainDlg dlg = null;
                Assert.True(game.Until(() => (dlg = UIManager.inst.GetDlg<AllianceWarMainDlg>("Alliance/AllianceWarMainDlg")) != null));
                dlg.OnScoreRewardClicked();
                AllianceWarScoreRewardPopup popup = Top<AllianceWarScoreRewardPopup>();
                Assert.True(game.Until(() => AllianceWarPayload.Instance.UserScore == 200));
                game.Frames(2);
                AllianceWarScoreRewardItem[] items = popup.GetComponentsInChildren<AllianceWarScoreRewardItem>();
                Assert.Equal(new[] { "100", "1000" }, items.Select(i => Field<UILabel>(i, "_labelScoreRequirement").text));
                Assert.True(Field<GameObject>(items[0], "_rootCompleted").activeSelf);
                Assert.True(Field<GameObject>(items[1], "_rootUncompleted").activeSelf);
            }
            finally
            {
                AllianceWarTests.OpenTheSeededRound(game, round);
                Assert.True(game.Until(() => AllianceWarPayload.Instance.UserScore == 0 && AllianceWarPayload.Instance.CliamedRewardList.Count == 0));
            }
        }
    }
}
