// Tests of the alliance jobs: the alliance war after sign-up, its match,
// prepare and fight phases as the war dialog's state manager shows them from the server's activity
// info and its grouping push, and the fight's scores.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The alliance war of the seed, which the seed's alliances 501 "STG" (the player's) and 502 "RVH"
    /// sign up for through their high lords, and whose phases the server's schedule moves on.
    /// </summary>
    [Collection("Game")]
    public class AllianceWarTests : IDisposable
    {
        private const long Stg = 501;
        private readonly GameFixture game;

        public AllianceWarTests(GameFixture game)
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

        /// <summary>Joins STG from the HUD unless in it.</summary>
        private void JoinStg()
        {
            if (PlayerData.inst.allianceId != Stg)
            {
                AllianceTests.JoinStg(game);
            }
        }

        /// <summary>The seed's round: its registration's start and end and its close.</summary>
        internal static long[] SeededRound(GameFixture game)
        {
            JsonObject war = game.Server.Handlers.State.Section("alliance_war");
            return new[] { "register_start_time", "register_end_time", "close_time" }.Select(key => Num(war[key])).ToArray();
        }

        /// <summary>STG's and RVH's high lords (Guild Leader 1002, Host Captain 1011) sign their alliances up from their clients.</summary>
        internal static void SignUpStgAndRvh(GameFixture game)
        {
            foreach (long leader in new long[] { 1002, 1011 })
            {
                Assert.Equal(1, Num(game.Server.Handlers.HandleFromOtherClient("AC:register", new JsonObject(), leader)["ok"]));
            }
        }

        /// <summary>
        /// The server's schedule opens the seed's round again; the game's copy of the war is reloaded
        /// by the alliance home's war button, which opens the war.
        /// </summary>
        internal static void OpenTheSeededRound(GameFixture game, long[] round)
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
            game.Server.Handlers.OpenAllianceWar(round[0], round[1], round[2]);
            Assert.NotNull(OpenTheWar(game));
            Assert.Equal(round[1], ActivityManager.Intance.allianceWar.RegisterEndTime);
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        /// <summary>The alliance home's war button: the war dialog, once the war's info is loaded.</summary>
        internal static AllianceWarMainDlg OpenTheWar(GameFixture game)
        {
            int before = game.Received("AC:getActivityInfo").Count;
            AllianceTests.OpenHome(game).OnMainWarRallyBtnPressed();
            game.Sent("AC:getActivityInfo", before);
            return UIManager.inst.GetDlg<AllianceWarMainDlg>("Alliance/AllianceWarMainDlg");
        }

        [Fact]
        public void TheWarDialogFollowsTheWarFromMatchingThroughPreparingToTheFightAndItsScores()
        {
            JoinStg();
            GameHandlers server = game.Server.Handlers;
            long[] round = SeededRound(game);
            try
            {
                // Both alliances signed up, the server's schedule closes the registration: matching.
                SignUpStgAndRvh(game);
                server.CloseAllianceWarRegistration();
                AllianceWarMainDlg dlg = OpenTheWar(game);
                Assert.Equal("alliance_warfare_matching_status", dlg.stateManager.matchingState.state.text);

                long now = NetServerTime.inst.ServerTimestamp;
                server.GroupAllianceWar(now + 3, now + 3600);
                // The grouping's push rides on the reply to the player's next request: the score rewards' button.
                int before = Count("AC:getActivityInfo");
                dlg.OnScoreRewardClicked();
                game.Sent("AC:getActivityInfo", before);
                UIManager.inst.CloseAllPopup();
                AllianceWarPrepareState prepare = (AllianceWarPrepareState)dlg.stateManager.PreparingState;
                Assert.True(game.Until(() => prepare.gameObject.activeSelf && prepare.state.text?.StartsWith("alliance_warfare_preparing_status") == true));
                Assert.False(dlg.stateManager.matchingState.gameObject.activeSelf);
                Assert.Equal(new[] { Stg, 502L }, prepare.table.GetComponentsInChildren<GroupItemRender>().Select(r => r.GroupData.alliance_id));

                AllianceWarFightStartState fight = (AllianceWarFightStartState)dlg.stateManager.openedState;
                Assert.True(game.Until(() => fight.gameObject.activeSelf && fight.state.text?.StartsWith("alliance_warfare_opened_status") == true));
                Assert.False(prepare.gameObject.activeSelf);
                Assert.Equal(new[] { Stg, 502L }, fight.table.GetComponentsInChildren<GroupItemRender>().Select(r => r.GroupData.alliance_id));

                // Once the server's own clock is in the fight too, RVH's captain robs STG's fortress (the
                // server's battle): the war opened again ranks RVH first by the ore it robbed, held now.
                Assert.True(game.Until(() => DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= now + 3));
                Assert.Equal(200, server.AllianceWarRob(1011, 1, 112, 204));
                UIManager.inst.CloseDlg();
                fight = (AllianceWarFightStartState)OpenTheWar(game).stateManager.openedState;
                Assert.True(game.Until(() => fight.gameObject.activeSelf));
                AllianceGroupData[] rows = fight.table.GetComponentsInChildren<GroupItemRender>().Select(r => r.GroupData).ToArray();
                Assert.Equal(new[] { 502L, Stg }, rows.Select(r => r.alliance_id));
                Assert.Equal(new[] { 200L, 0L }, rows.Select(r => r.score));
                Assert.Equal(new[] { 2200L, 2800L }, rows.Select(r => r.ore));
            }
            finally
            {
                OpenTheSeededRound(game, round);
            }
        }
    }
}
