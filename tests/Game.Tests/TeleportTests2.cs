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
            Assert.Equal(0, PlayerData.inst.allianceId);
            bool joined = false;
            AllianceManager.Instance.JoinAlliance(Stg, (ret, data) => joined = true);
            Assert.True(game.Until(() => joined && PlayerData.inst.allianceId == Stg));
            JsonObject item = new JsonObject { ["uid"] = PlayerData.inst.uid, ["item_id"] = AllianceTeleport, ["quantity"] = 1 };
            game.Server.Handlers.State.Table("user_consumable").Add(item);
            Push(new JsonObject { ["user_consumable"] = new JsonArray(item.DeepClone()) });
            game.Frames(5);
            try
            {
                // The invite mail as the mail list opens it: a read alliance-teleport mail (type 205).
                WarMessage mail = new WarMessage();
                mail.ApplyData(new Hashtable
                {
                    ["mail_id"] = "9201", ["type"] = "205", ["status"] = "1", ["uid"] = PlayerData.inst.uid.ToString(),
                    ["body"] = new Hashtable { ["key"] = "alliance_teleport_invite", ["params"] = new ArrayList() },
                    ["data"] = new Hashtable { ["k"] = 1, ["x"] = 120, ["y"] = 220, ["portrait"] = 2, ["icon"] = "", ["lord_title"] = 0, ["name"] = "Guild Leader" },
                });
                mail.Display();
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
                TakeBack(AllianceTeleport);
            }
        }

        private JsonObject ServerCity()
        {
            return game.Server.Handlers.State.Table("user_city").OfType<JsonObject>().First(c => Number(c["uid"]) == PlayerData.inst.uid);
        }

        /// <summary>Takes an item the test gave and did not use out of the bag again (server row and client row).</summary>
        private void TakeBack(long itemId)
        {
            JsonArray rows = game.Server.Handlers.State.Table("user_consumable");
            foreach (JsonObject row in rows.OfType<JsonObject>().Where(r => Number(r["item_id"]) == itemId && Number(r["uid"]) == PlayerData.inst.uid).ToList())
            {
                rows.Remove(row);
            }
            if (ItemBag.Instance.GetItemCount(itemId) > 0)
            {
                Push(new JsonObject { ["user_consumable"] = new JsonArray(new JsonObject { ["uid"] = PlayerData.inst.uid, ["item_id"] = itemId, ["quantity"] = 0 }) });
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
