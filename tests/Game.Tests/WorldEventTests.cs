using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The world map's events: the world boss event of the event centre (95).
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

        /// <summary>The HUD's event centre, the entry of the event named so.</summary>
        private void OpenEvent(string name)
        {
            UIManager.inst.publicHUD.OnActivityBtPressed();
            ActivityMainDlg centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == name)).OnClickHandler();
        }

        [Fact]
        public void TheWorldBossEventShowsTheKingdomsBossItsAttackersRankingAndLeadsToIt()
        {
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
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.CityMode)
                {
                    UIManager.inst.CloseKingdomTouchCircle();
                    UIManager.inst.publicHUD.OnWorldBtnPressed();
                    Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                }
                game.Frames(2);
            }
        }

        private static long Number(JsonNode node)
        {
            return node == null ? 0 : long.Parse(node.ToString());
        }
    }
}
