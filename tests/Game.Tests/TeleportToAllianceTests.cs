using System.Collections;
using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The city teleport, its alliance part: the alliance teleport invite mail's teleport
    /// button takes the player to the alliance creator's city and places the city beside it with the
    /// alliance teleport from the bag. The test takes the city back to its home tile as the player
    /// would (the map's teleport button), leaves the map through the HUD's world button and leaves the
    /// alliance it joined through the alliance home's leave button.
    /// </summary>
    [Collection("Game")]
    public class TeleportToAllianceTests : System.IDisposable
    {
        private const long Stg = 501;
        private const long AllianceTeleport = 20033;
        private readonly GameFixture game;
        private readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

        public TeleportToAllianceTests(GameFixture game)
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

        private static Coordinate City
        {
            get { return PlayerData.inst.playerCityData.cityLocation; }
        }

        private bool InMap()
        {
            return GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady;
        }

        [Fact]
        public void TheAllianceInviteMailsTeleportPlacesTheCityBesideTheAllianceCreator()
        {
            Assert.Equal(GameEngine.GameMode.CityMode, GameEngine.Instance.CurrentGameMode);
            Coordinate home = City;
            AllianceTests.JoinStg(game);
            game.Frames(5);
            try
            {
                // The Guild Leader's invite in the mail screen's alliance tab (the HUD's mail button), its row tapped.
                UIManager.inst.publicHUD.OnMailBtnPressed();
                MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
                mails.toggles.First(t => t.name == MailCategory.Alliance.ToString()).SendMessage("OnClick");
                MailListRender row = null;
                Assert.True(game.Until(() => (row = mails.wc.GetComponentsInChildren<MailListRender>().FirstOrDefault(r => r.mail != null && r.mail.mailID == 9301)) != null), errors.ToString());
                row.OnClick();
                TeleportInvitePopup invite = Object.FindObjectsOfType<TeleportInvitePopup>().Last(p => p.gameObject.activeInHierarchy);
                int basic = game.Received("Player:loadUserBasicInfo").Count;
                int members = game.Received("Alliance:getAllianceMemberInfo").Count;
                invite.OnTeleportClicked();
                Assert.Equal(1002, Number(game.Sent("Player:loadUserBasicInfo", basic)["target_uid"]));
                Assert.Equal(Stg, Number(game.Sent("Alliance:getAllianceMemberInfo", members)["alliance_id"]));

                // The map opens at the creator's city with the marker on a free spot beside it.
                Assert.True(game.Until(() => InMap() && Object.FindObjectOfType<TeleportHighlight>() != null), errors.ToString());
                TeleportHighlight marker = Object.FindObjectOfType<TeleportHighlight>();
                Assert.True(marker.UseAllianceTeleport.gameObject.activeSelf && marker.UseAllianceTeleport.isEnabled);
                int used = game.Received("Item:useConsumableItem").Count;
                marker.OnConfirmPressed();
                JsonObject sent = game.Sent("Item:useConsumableItem", used);
                Assert.Equal(new long[] { AllianceTeleport, 1 }, new[] { "item_id", "kingdom_id" }.Select(k => Number(sent[k])).ToArray());
                Coordinate target = new Coordinate(1, (int)Number(sent["map_x"]), (int)Number(sent["map_y"]));
                Assert.True(System.Math.Abs(target.X - 120) <= 10 && System.Math.Abs(target.Y - 220) <= 10, target.ToString());
                Assert.True(game.Until(() => City.Equals(target)), target + errors.ToString());
                Assert.Equal(0, ItemBag.Instance.GetItemCount(AllianceTeleport));
            }
            finally
            {
                TeleportTests.GoHome(game, home, errors);
                AllianceTests.LeaveThroughHome(game);
                Assert.True(game.Until(() => PlayerData.inst.allianceId == 0));
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                game.Frames(2);
            }
        }

        private static long Number(JsonNode node)
        {
            return node == null ? 0 : long.Parse(node.ToString());
        }
    }
}
