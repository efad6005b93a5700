// Tests of the alliance jobs (shared/gaps/jobs.md): 84 the alliance war after sign-up, its match,
// prepare and fight phases as the war dialog's state manager shows them from the server's activity
// info and its grouping push.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The alliance war of the seed, with the seed's alliances 501 "STG" (the player's) and 502 "RVH"
    /// signed up and their registration over.
    /// </summary>
    [Collection("Game")]
    public class AllianceTests3 : IDisposable
    {
        private const long Stg = 501;
        private readonly GameFixture game;

        public AllianceTests3(GameFixture game)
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

        private GameState State => game.Server.Handlers.State;

        /// <summary>Joins STG from the HUD unless in it.</summary>
        private void JoinStg()
        {
            if (PlayerData.inst.allianceId != Stg)
            {
                AllianceTests.JoinStg(game);
            }
        }

        [Fact]
        public void TheWarDialogFollowsTheWarFromMatchingThroughPreparingToTheFight()
        {
            JoinStg();
            JsonObject war = State.Section("alliance_war");
            JsonObject saved = (JsonObject)war.DeepClone();
            long now = NetServerTime.inst.ServerTimestamp;
            war["register_end_time"] = now - 60;
            war["registered"] = new JsonArray(Stg, 502);
            try
            {
                int before = Count("AC:getActivityInfo");
                AllianceTests.OpenHome(game).OnMainWarRallyBtnPressed();
                game.Sent("AC:getActivityInfo", before);
                AllianceWarMainDlg dlg = UIManager.inst.GetDlg<AllianceWarMainDlg>("Alliance/AllianceWarMainDlg");
                Assert.Equal("alliance_warfare_matching_status", dlg.stateManager.matchingState.state.text);

                game.Server.Handlers.GroupAllianceWar(now + 3, now + 3600);
                before = Count("AC:getActivityInfo");
                AllianceWarPayload.Instance.LoadUserScoreRewardInfo();
                game.Sent("AC:getActivityInfo", before);
                AllianceWarPrepareState prepare = (AllianceWarPrepareState)dlg.stateManager.PreparingState;
                Assert.True(game.Until(() => prepare.gameObject.activeSelf && prepare.state.text?.StartsWith("alliance_warfare_preparing_status") == true));
                Assert.False(dlg.stateManager.matchingState.gameObject.activeSelf);
                Assert.Equal(new[] { Stg, 502L }, prepare.table.GetComponentsInChildren<GroupItemRender>().Select(r => r.GroupData.alliance_id));

                AllianceWarFightStartState fight = (AllianceWarFightStartState)dlg.stateManager.openedState;
                Assert.True(game.Until(() => fight.gameObject.activeSelf && fight.state.text?.StartsWith("alliance_warfare_opened_status") == true));
                Assert.False(prepare.gameObject.activeSelf);
                Assert.Equal(new[] { Stg, 502L }, fight.table.GetComponentsInChildren<GroupItemRender>().Select(r => r.GroupData.alliance_id));
            }
            finally
            {
                UIManager.inst.CloseDlg();
                game.Frames(2);
                foreach (var entry in saved)
                {
                    war[entry.Key] = entry.Value?.DeepClone();
                }
                bool reloaded = false;
                MessageHub.inst.GetPortByAction("AC:getActivityInfo").SendRequest(null, (ret, data) =>
                {
                    ActivityManager.Intance.allianceWar.Decode(data as System.Collections.Hashtable);
                    reloaded = true;
                }, true);
                Assert.True(game.Until(() => reloaded));
            }
        }
    }
}
