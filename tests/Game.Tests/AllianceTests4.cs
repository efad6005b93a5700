// Tests of the alliance jobs (shared/gaps/jobs.md): 78 taking the alliance's dragon altar (temple) back
// from its map tile and placing it again through the map's placement mode, 84 claiming an
// alliance-war score reward from the war's score reward popup and the high lord handing the alliance's
// war rewards out to members, and the ore distribution of the war group's alliances.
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
    /// 7101 on tile (112, 200) inside its fortress's territory, and the seed's alliance war
    /// (alliance_war_score_reward 801/802).
    /// </summary>
    [Collection("Game")]
    public class AllianceTests4 : IDisposable
    {
        private readonly GameFixture game;

        public AllianceTests4(GameFixture game)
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

        private JsonObject StgRow => State.Table("alliance").OfType<JsonObject>().First(a => Num(a["alliance_id"]) == Stg);

        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);

        private static System.Collections.Hashtable Rows(JsonObject rows) => (System.Collections.Hashtable)Utils.Json2Object(rows.ToJsonString(), true);

        /// <summary>Joins STG (the join list's Join) unless in it; its leader gives the player a title.</summary>
        private void JoinWithTitle(int title) => AllianceTests.GrantTitle(game, title);

        /// <summary>The alliance home's war button: the war dialog, once the war's info is loaded.</summary>
        private AllianceWarMainDlg OpenTheWar()
        {
            int before = Count("AC:getActivityInfo");
            AllianceTests.OpenHome(game).OnMainWarRallyBtnPressed();
            game.Sent("AC:getActivityInfo", before);
            return UIManager.inst.GetDlg<AllianceWarMainDlg>("Alliance/AllianceWarMainDlg");
        }

        /// <summary>STG and RVH signed up, grouped by the server and fighting; the war dialog shows the fight.</summary>
        private AllianceWarFightStartState OpenTheWarInItsFight()
        {
            JsonObject war = State.Section("alliance_war");
            long now = NetServerTime.inst.ServerTimestamp;
            war["register_end_time"] = now - 60;
            war["registered"] = new JsonArray(Stg, 502);
            game.Server.Handlers.GroupAllianceWar(now - 30, now + 3600);
            AllianceWarFightStartState fight = (AllianceWarFightStartState)OpenTheWar().stateManager.openedState;
            Assert.True(game.Until(() => fight.gameObject.activeSelf));
            return fight;
        }

        /// <summary>The war as it was, and the client's copy of it reloaded.</summary>
        private void RestoreTheWar(JsonObject saved)
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
            JsonObject war = State.Section("alliance_war");
            war.Select(entry => entry.Key).Except(saved.Select(entry => entry.Key)).ToList().ForEach(key => war.Remove(key));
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

        [Fact]
        public void TheHighLordHandsAnAllianceRewardToAMemberWhoScored()
        {
            JsonObject war = State.Section("alliance_war");
            JsonObject saved = (JsonObject)war.DeepClone();
            long me = PlayerData.inst.uid;
            war["alliance_rewards"] = new JsonObject
            {
                ["501"] = new JsonObject
                {
                    ["rank"] = "1",
                    ["reward_list"] = new JsonArray(new JsonObject { ["item_id"] = 20002, ["index"] = 0, ["uid"] = 0 }),
                    ["member_scores"] = new JsonObject { [me.ToString()] = "300" },
                    ["leave_users"] = new JsonArray(),
                },
            };
            long had = DBManager.inst.DB_Item.GetQuantity(20002);
            try
            {
                JoinWithTitle(AllianceTitle.Highlord);
                AllianceWarFightStartState fight = OpenTheWarInItsFight();
                int before = Count("AC:getAllianceReward");
                fight.OnViewScoreBtnClicked();
                game.Sent("AC:getAllianceReward", before);
                AllianceRewardDistributionPopup popup = Top<AllianceRewardDistributionPopup>();
                AllianceRewardItemRender reward = null;
                Assert.True(game.Until(() => (reward = popup.rightGrid.GetComponentsInChildren<AllianceRewardItemRender>().FirstOrDefault()) != null));
                AllianceMemberItemRender first = popup.leftGrid.GetComponentsInChildren<AllianceMemberItemRender>().First();
                Assert.Equal(me, first.Data.uid);
                Assert.Equal(300, first.Data.score);
                first.OnClick();
                reward.OnClick();
                Assert.True(popup.distributeBtn.isEnabled);

                before = Count("AC:assignAllianceReward");
                popup.OnDistributeBtnClicked();
                JsonObject args = game.Sent("AC:assignAllianceReward", before);
                Assert.Equal("1:20002:0", args["idx"].ToString());
                Assert.Equal(me, Num(args["to_uid"]));
                Assert.Equal(me, Num(war["alliance_rewards"]["501"]["reward_list"][0]["uid"]));
                Assert.True(game.Until(() => popup.rightGrid.GetComponentsInChildren<AllianceRewardItemRender>().Any(r => r.Data.uid == me)));
                Assert.Equal(had + 1, DBManager.inst.DB_Item.GetQuantity(20002));
            }
            finally
            {
                RestoreTheWar(saved);
                JsonObject row = State.Table("user_consumable").OfType<JsonObject>().FirstOrDefault(r => Num(r["item_id"]) == 20002);
                if (row != null)
                {
                    row["quantity"] = had;
                    DBManager.inst.UpdateDatas(Rows(new JsonObject { ["user_consumable"] = new JsonArray(row.DeepClone()) }), System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                }
                JoinWithTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void TheOreDistributionListsTheGroupAndTheOreBuildingsOfTheRichestAlliance()
        {
            JoinWithTitle(AllianceTitle.Vassal);
            JsonObject saved = (JsonObject)State.Section("alliance_war").DeepClone();
            JsonObject fortress = State.Table("alliance_fortress").OfType<JsonObject>().First(f => Num(f["fortress_id"]) == 7201);
            fortress["ore"] = 500;
            try
            {
                AllianceWarFightStartState fight = OpenTheWarInItsFight();
                int before = Count("AC:loadGroupOreInfo");
                fight.OnViewMineBtnClicked();
                Assert.Equal(Stg, Num(game.Sent("AC:loadGroupOreInfo", before)["alliance_id"]));
                AllianceWarOreDistributionPopup popup = Top<AllianceWarOreDistributionPopup>();
                AllianceWarOreBuildingItem[] buildings = null;
                Assert.True(game.Until(() => (buildings = popup.GetComponentsInChildren<AllianceWarOreBuildingItem>()).Length == 3));
                Assert.Equal(new[] { Stg, 502L }, popup.GetComponentsInChildren<AllianceWarOreAllianceItem>().Select(i => i.Data.AllianceId));
                Assert.Equal(new[] { "alliance_fortress_name", "alliance_temple_name", "alliance_tower_name" }, buildings.Select(b => b.LabelName.text));
                Assert.Equal(new[] { true, true, false }, buildings.Select(b => b.LabelCoord.gameObject.activeSelf));
            }
            finally
            {
                fortress.Remove("ore");
                RestoreTheWar(saved);
                DBManager.inst.UpdateDatas(Rows(new JsonObject { ["alliance_fortress"] = new JsonArray(fortress.DeepClone()) }), System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            }
        }

        [Fact]
        public void TakesTheDragonAltarBackFromItsTileAndPlacesItAgain()
        {
            Coordinate home = new Coordinate(1, 112, 200), spot = new Coordinate(1, 109, 207);
            JsonArray temples = State.Table("alliance_temple");
            JsonObject seeded = (JsonObject)temples.OfType<JsonObject>().First(t => Num(t["temple_id"]) == 7101).DeepClone();
            JsonArray tiles = (JsonArray)State.Section("world")["tiles"];
            JsonObject seededTile = (JsonObject)tiles.OfType<JsonObject>().First(t => Num(t["x"]) == 112 && Num(t["y"]) == 200).DeepClone();
            JoinWithTitle(AllianceTitle.Duke);
            try
            {
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady
                    && PVPMapData.MapData.GetTileAt(home)?.TileType == TileType.AllianceTemple, 30));
                PVPSystem.Instance.Map.OnTileClicked(home);
                KingdomTouchCircleBtn takeBack = KingdomTouchCircle.Instance.GetCircleBtn("icon_dragon_stats");
                int before = Count("Map:takeBackAllianceTemple");
                UICamera.Click(takeBack.gameObject);
                Assert.Equal(7101, Num(game.Sent("Map:takeBackAllianceTemple", before)["temple_id"]));
                Assert.True(game.Until(() => DBManager.inst.DB_AllianceTemple.Get(7101) == null));
                Assert.False(AllianceBuildUtils.CheckBuildIsPlace(15309));
                Assert.DoesNotContain(temples.OfType<JsonObject>(), t => Num(t["alliance_id"]) == Stg);
                UIManager.inst.CloseKingdomTouchCircle();

                // The alliance home's buildings, their alliance tab: the altar's build button puts the map's
                // placement marker at the fortress, whence the finger drags it onto a free spot.
                AllianceTests.OpenHome(game).OnCityPressed();
                AllianceCityDlg city = UIManager.inst.GetDlg<AllianceCityDlg>("Alliance/AllianceCityDlg");
                game.Frames(2);
                city.buttonBar.OnClickHandler(city.buttonBar.buttons[6]);
                city.gridTab2.GetComponentsInChildren<AllianceBuildingItem>().Single(i => i.BuildingConfigId == 15309).OnBuildBtPressHandler();
                TeleportHighlight marker = null;
                Assert.True(game.Until(() => (marker = UnityEngine.Object.FindObjectsOfType<TeleportHighlight>().FirstOrDefault()) != null));
                Assert.Equal(TeleportMode.PLACE_DRAGON_ALTAR, marker.GetTeleportMode());
                game.Frames(2);
                AllianceTests2.DragMarker(marker, spot);
                game.Frames(2);
                marker.OnConfirmPressed();
                before = Count("map:placeAllianceTemple");
                Top<MessageBoxWith1Button>().OnOkayPressed();
                JsonObject args = game.Sent("map:placeAllianceTemple", before);
                Assert.Equal(new long[] { 1, 109, 207, 15309 }, new[] { "k", "x", "y", "config_id" }.Select(key => Num(args[key])));
                Assert.True(game.Until(() => AllianceBuildUtils.CheckBuildIsPlace(15309)));
                Assert.Equal(spot.Y, DBManager.inst.DB_AllianceTemple.GetMyAllianceTempleData().Location.Y);
                Assert.Equal(TileType.AllianceTemple, PVPMapData.MapData.GetTileAt(spot)?.TileType);
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseKingdomTouchCircle();
                UIManager.inst.CloseDlg();
                JsonArray placed = new JsonArray(temples.OfType<JsonObject>().Where(t => Num(t["alliance_id"]) == Stg).Select(t => t.DeepClone()).ToArray());
                temples.OfType<JsonObject>().Where(t => Num(t["alliance_id"]) == Stg).ToList().ForEach(t => temples.Remove(t));
                temples.Add(seeded.DeepClone());
                tiles.OfType<JsonObject>().Where(t => t["resource_type"]?.ToString() == "22").ToList().ForEach(t => tiles.Remove(t));
                tiles.Add(seededTile.DeepClone());
                DBManager.inst.RemoveDatas(Rows(new JsonObject { ["alliance_temple"] = placed, ["kingdom_map"] = new JsonArray(new JsonObject { ["k"] = 1, ["x"] = 109, ["y"] = 207 }) }), long.MaxValue / 2);
                DBManager.inst.UpdateDatas(Rows(new JsonObject { ["alliance_temple"] = new JsonArray(seeded.DeepClone()), ["kingdom_map"] = new JsonArray(seededTile.DeepClone()) }), System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
                {
                    UIManager.inst.publicHUD.OnWorldBtnPressed();
                    Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                    game.Frames(5);
                }
                JoinWithTitle(AllianceTitle.Vassal);
                Assert.Equal(112, DBManager.inst.DB_AllianceTemple.Get(7101).Location.X);
            }
        }

        [Fact]
        public void ClaimsAReachedScoreRewardFromTheScoreRewardPopup()
        {
            JsonObject scores = (JsonObject)State.Section("alliance_war")["user_scores"];
            JsonObject bagRow = State.Table("user_consumable").OfType<JsonObject>().FirstOrDefault(r => Num(r["item_id"]) == 20001);
            long had = DBManager.inst.DB_Item.GetQuantity(20001);
            scores[PlayerData.inst.uid.ToString()] = new JsonObject { ["score"] = 150, ["received"] = new JsonArray() };
            JoinWithTitle(AllianceTitle.Vassal);
            try
            {
                int before = Count("AC:getUserScoreRewardInfo");
                AllianceWarMainDlg dlg = OpenTheWar();
                game.Sent("AC:getUserScoreRewardInfo", before);
                Assert.True(game.Until(() => AllianceWarPayload.Instance.UserScore == 150));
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
                UIManager.inst.CloseAllPopup();
                game.Frames(2);
                scores.Remove(PlayerData.inst.uid.ToString());
                AllianceWarPayload.Instance.LoadUserScoreRewardInfo();
                Assert.True(game.Until(() => AllianceWarPayload.Instance.UserScore == 0 && AllianceWarPayload.Instance.CliamedRewardList.Count == 0));
                JsonObject row = State.Table("user_consumable").OfType<JsonObject>().First(r => Num(r["item_id"]) == 20001);
                row["quantity"] = had;
                DBManager.inst.UpdateDatas(Utils.Json2Object(new JsonObject { ["user_consumable"] = new JsonArray(row.DeepClone()) }.ToJsonString(), true), System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                if (bagRow == null)
                {
                    State.Table("user_consumable").Remove(row);
                }
            }
        }
    }
}
