using System.Collections;
using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The city teleport (jobs.md 92), its alliance part: the alliance teleport invite mail's teleport
    /// button takes the player to the alliance creator's city and places the city beside it with the
    /// alliance teleport from the bag. The test puts the city back on its home tile (server and client
    /// rows), leaves the map through the HUD's world button and leaves the alliance it joined.
    /// </summary>
    [Collection("Game")]
    public class TeleportTests2 : System.IDisposable
    {
        private const long Stg = 501;
        private const long AllianceTeleport = 20033;
        private readonly GameFixture game;
        private readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

        public TeleportTests2(GameFixture game)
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
                GoHome(home);
                bool left = false;
                AllianceManager.Instance.LeaveAlliance(Stg, (ret, data) => left = true);
                Assert.True(game.Until(() => left && PlayerData.inst.allianceId == 0));
                GiveBack(AllianceTeleport);
            }
        }

        private JsonObject ServerCity()
        {
            return game.Server.Handlers.State.Table("user_city").OfType<JsonObject>().First(c => Number(c["uid"]) == PlayerData.inst.uid);
        }

        /// <summary>Gives the bag the item back when the test used it (server row and client row).</summary>
        private void GiveBack(long itemId)
        {
            JsonArray rows = game.Server.Handlers.State.Table("user_consumable");
            if (!rows.Any(r => Number(r["item_id"]) == itemId))
            {
                JsonObject row = new JsonObject { ["uid"] = PlayerData.inst.uid, ["item_id"] = itemId, ["quantity"] = 1 };
                rows.Add(row);
                Push(new JsonObject { ["user_consumable"] = new JsonArray(row.DeepClone()) });
            }
        }

        /// <summary>
        /// Puts the city back on its home tile on the server and in the client's row (on the map, where the
        /// city's move plays) and leaves the map.
        /// </summary>
        private void GoHome(Coordinate home)
        {
            if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.publicHUD.OnWorldBtnPressed();
            }
            Assert.True(game.Until(InMap));
            GameServerStandIn.GameState state = game.Server.Handlers.State;
            JsonObject city = ServerCity();
            JsonObject tile = ((JsonArray)state.Section("world")["tiles"]).OfType<JsonObject>().First(t => Number(t["city_id"]) == Number(city["city_id"]));
            tile["k"] = home.K;
            tile["x"] = home.X;
            tile["y"] = home.Y;
            city["location"] = new JsonObject { ["k"] = home.K, ["x"] = home.X, ["y"] = home.Y };
            Push(new JsonObject { ["user_city"] = new JsonArray(city.DeepClone()) });
            Assert.Equal(home, City);
            // The city's move plays for three seconds on the map.
            game.Until(() => false, 4);
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseKingdomTouchCircle();
            PVPSystem.Instance.Map.EnterNormalMode();
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
            game.Frames(5);
        }

        private static long Number(JsonNode node)
        {
            return node == null ? 0 : long.Parse(node.ToString());
        }

        /// <summary>Rows the server sends without a request (a push): "set" and "del" sections as DBManager routes them.</summary>
        private static void Push(JsonObject set)
        {
            JsonObject data = new JsonObject { ["set"] = set, ["del"] = new JsonObject() };
            DB.DBManager.inst.ReciveDatas(Utils.Json2Object(data.ToJsonString(), true), System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }
    }
}
