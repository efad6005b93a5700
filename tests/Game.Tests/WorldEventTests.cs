using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The world map's events: the festival's bosses summoned from the bag and its visit NPC (94), the
    /// world boss event of the event centre (95). A map test leaves the map through the HUD's world button.
    /// </summary>
    [Collection("Game")]
    public class WorldEventTests : System.IDisposable
    {
        private readonly GameFixture game;
        private readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

        public WorldEventTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                errors.AppendLine(condition).AppendLine(stackTrace);
            }
        }

        private bool InMap()
        {
            return GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady;
        }

        private void EnterMap()
        {
            Assert.Equal(GameEngine.GameMode.CityMode, GameEngine.Instance.CurrentGameMode);
            game.Frames(5);
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(InMap, 30), errors.ToString());
        }

        /// <summary>Closes what is open and leaves the map (if the test got there) through the HUD's world button.</summary>
        private void LeaveMap()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            UIManager.inst.CloseDlg();
            if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.CityMode)
            {
                UIManager.inst.CloseKingdomTouchCircle();
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
            }
            game.Frames(5);
        }

        /// <summary>The HUD's event centre, the entry of the event named so.</summary>
        private void OpenEvent(string name)
        {
            UIManager.inst.publicHUD.OnActivityBtPressed();
            ActivityMainDlg centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == name)).OnClickHandler();
        }

        [Fact]
        public void ABossSummonerFromTheBagPlacesAFestivalBossOnTheMap()
        {
            Coordinate spot = new Coordinate(1, 86, 208);
            // The HUD's bag, its items tab: the boss summoner's row, its use button takes the map's
            // placement marker to the city, whence the finger drags it onto a free spot.
            UIManager.inst.publicHUD.OnBagBtnPressed();
            ItemStoreAndShopDlg bag = UIManager.inst.GetDlg<ItemStoreAndShopDlg>("ItemStore/ItemStoreDlg");
            bag.buttonBar.OnClickHandler(bag.buttonBar.buttons[0]);
            ItemRenderer summoner = bag.itemStore.GetComponentsInChildren<ItemRenderer>().First(r => r.ItemID == 20098);
            summoner.OnItemClickHandler();
            summoner.GetComponentInParent<ItemGroupRenderer>().OnUseItem();
            try
            {
                TeleportHighlight marker = null;
                Assert.True(game.Until(() => InMap() && (marker = Object.FindObjectsOfType<TeleportHighlight>().FirstOrDefault()) != null, 30), errors.ToString());
                Assert.Equal(TeleportMode.PLACE_WORLD_BOSS, marker.GetTeleportMode());
                game.Frames(2);
                AllianceTests2.DragMarker(marker, spot);
                game.Frames(2);
                Assert.True(marker.PlaceFortress.isEnabled);
                marker.OnConfirmPressed();
                int before = game.Received("Map:placeFestivalBoss").Count;
                Object.FindObjectsOfType<MessageBoxWith1Button>().Last(p => p.gameObject.activeInHierarchy).OnOkayPressed();
                JsonObject sent = game.Sent("Map:placeFestivalBoss", before);
                Assert.Equal(new long[] { 1, 86, 208, 20098 }, new[] { "k", "x", "y", "item_id" }.Select(k => Number(sent[k])).ToArray());
                Assert.Equal(0, ItemBag.Instance.GetItemCount(20098));

                // The boss stands on the spot: its tile opens its dialog, a dragon at full health.
                Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(spot)?.TileType == TileType.WorldBoss), errors.ToString());
                PVPSystem.Instance.Map.OnTileClicked(spot);
                WorldBossDetaillDlg boss = UIManager.inst.GetDlg<WorldBossDetaillDlg>("WorldBossDetaillDlg");
                Assert.EndsWith(ConfigManager.inst.DB_WorldBoss.GetData("festival_boss_dragon_1").LocalName, boss.title.text);
                Assert.Equal("100%", boss.progressValue.text);
            }
            finally
            {
                LeaveMap();
            }
        }

        [Fact]
        public void TheFestivalsVisitNpcIsVisitedForATokenAndHasAVisitLess()
        {
            Coordinate npc = new Coordinate(1, 90, 196);
            EnterMap();
            try
            {
                // The NPC's tile opens its visit, which costs a festival token of the bag.
                PVPSystem.Instance.Map.GotoLocation(npc, false);
                Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(npc)?.TileType == TileType.EventVisitNPC), errors.ToString());
                PVPSystem.Instance.Map.OnTileClicked(npc);
                FestivalVisitDlg visit = UIManager.inst.GetDlg<FestivalVisitDlg>("FestivalVisitDlg");
                Assert.Equal("5", visit.leftCount.text);
                Assert.True(visit.attackBt.isEnabled);
                long tokens = ItemBag.Instance.GetItemCount(20071);
                int before = game.Received("PVP:startVisitNpc").Count;
                visit.AttackHandler();
                JsonObject sent = game.Sent("PVP:startVisitNpc", before);
                Assert.Equal(new long[] { 1, 90, 196 }, new[] { "k", "x", "y" }.Select(k => Number(sent[k])).ToArray());
                Assert.Equal(tokens - 1, ItemBag.Instance.GetItemCount(20071));
                Assert.Equal(4, PVPMapData.MapData.GetReferenceAt(npc).Value);
                Assert.Single(DB.DBManager.inst.DB_March.marchOwner);

                // Opened again, the NPC has a visit less; the visitors come home.
                PVPSystem.Instance.Map.OnTileClicked(npc);
                Assert.Equal("4", UIManager.inst.GetDlg<FestivalVisitDlg>("FestivalVisitDlg").leftCount.text);
                UIManager.inst.CloseDlg();
                for (int i = 0; i < 15 && DB.DBManager.inst.DB_March.marchOwner.Count > 0; i++)
                {
                    game.Until(() => false, 1);
                    int blocks = game.Received("Map:enterKingdomBlock").Count;
                    PVPSystem.Instance.Map.GotoLocation(i % 2 == 0 ? new Coordinate(1, 600, 1200) : npc, false);
                    game.Sent("Map:enterKingdomBlock", blocks);
                }
                Assert.Empty(DB.DBManager.inst.DB_March.marchOwner);
            }
            finally
            {
                LeaveMap();
            }
        }

        [Fact]
        public void TheWorldBossEventShowsTheKingdomsBossItsAttackersRankingAndLeadsToIt()
        {
            // The kingdom's boss stands on the map near the city.
            EnterMap();
            Assert.True(game.Until(() => DB.DBManager.inst.DB_KingdomBossDB.Get(1) != null), errors.ToString());
            LeaveMap();

            // The event list the game loads at its start holds the world boss event, running: its entry
            // loads the kingdom's boss, which its screen shows.
            int loads = game.Received("worldBoss:loadBossInfo").Count;
            OpenEvent("event_world_boss_name");
            Assert.Equal(1, Number(game.Sent("worldBoss:loadBossInfo", loads)["kingdom_id"]));
            try
            {
                WorldBossActivityDetailsDlg boss = UIManager.inst.GetDlg<WorldBossActivityDetailsDlg>("Activity/WorldBossActivityDetailsDlg");
                KingdomBossStaticInfo info = (KingdomBossStaticInfo)ConfigManager.inst.DB_KingdomBoss.GetItem(1);
                Assert.True(boss.bossInfo.activeSelf, errors.ToString());
                Assert.Equal(Utils.XLAT("id_lv") + 1 + " " + info.LocalName, boss.bossName.text);
                Assert.True(boss.attackBtn.isEnabled);
                // The player has not hit it yet.
                Assert.Equal(Utils.XLAT("leader_board_rank") + "--", boss.myRank.text);

                // Its damage ranking lists the one attacker, the Rival Lord, and not the player.
                int ranks = game.Received("WorldBoss:getRank").Count;
                boss.OnViewRankBtnClicked();
                Assert.Equal(1, Number(game.Sent("WorldBoss:getRank", ranks)["kingdom_id"]));
                LeaderBoardDetailDlg ranking = UIManager.inst.GetDlg<LeaderBoardDetailDlg>("LeaderBoard/WorldLeaderBoardDetailDlg");
                LeaderDetailItem row = ranking.tabel.GetComponentsInChildren<LeaderDetailItem>().Single();
                Assert.Equal(new[] { "Rival Lord", "52,000" }, new[] { row.Name.text, row.Fighting.text });
                UIManager.inst.BackToPreDlg();

                // Its attack button takes the player to the boss on the kingdom's map.
                boss.OnAttackBtnClicked();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady, 30), errors.ToString());
                Assert.Equal(new Coordinate(1, 94, 198), PVPSystem.Instance.Map.CurrentKXY);
                Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(new Coordinate(1, 94, 198))?.TileType == TileType.KingdomBoss), errors.ToString());
            }
            finally
            {
                LeaveMap();
            }
        }

        private static long Number(JsonNode node)
        {
            return node == null ? 0 : long.Parse(node.ToString());
        }
    }
}
