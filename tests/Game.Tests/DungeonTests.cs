using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DB;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The dragon knight dungeon of jobs.md, job 63: the dragon knight cave opens the dungeon's entry
    /// popup (whose store button opens the dungeon's store, job 45), the game switches into dragon knight
    /// mode on the maze the server answers, the knight steps into a monster's room and wins the fight,
    /// and stepping out brings the game back to a rebuilt city.
    /// </summary>
    [Collection("Game")]
    public class DungeonTests : IDisposable
    {
        private readonly GameFixture game;

        private readonly List<string> errors = new List<string>();

        public DungeonTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                errors.Add(condition + "\n" + stackTrace);
            }
        }

        private void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n----\n", errors));

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.DragonKnight)
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
            }
            game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady(), 30);
            game.Frames(2);
        }

        private int Count(string action) => game.Received(action).Count;

        private JsonObject Sent(string action, int before)
        {
            if (!game.Until(() => Count(action) > before))
            {
                NoErrors();
            }
            return game.Sent(action, before);
        }

        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);

        private static int CityBuildings => CitadelSystem.inst.BuildingRoot.GetComponentsInChildren<BuildingController>().Length;

        /// <summary>Taps the dragon knight cave, as its collider would: the dungeon's entry popup once its info is in.</summary>
        private DragonKnightDungeonEntryPopup EnterCave()
        {
            int before = Count("DragonKnight:getDungeonInfo");
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("dragon_knight_cave").gameObject);
            Sent("DragonKnight:getDungeonInfo", before);
            return Top<DragonKnightDungeonEntryPopup>();
        }

        [Fact]
        public void DungeonIsEnteredOnTheServersMazeAndLeftBackToTheCity()
        {
            HeroDragonTests.SummonKnight(game);
            int buildings = CityBuildings;
            Assert.True(buildings > 0);

            // The cave's entry popup, with the dungeon's ranking; its store button opens the dungeon's own store.
            DragonKnightDungeonEntryPopup entry = EnterCave();
            entry.OnForbiddenStoreClick();
            DungeonAncientStoreDialog store = UIManager.inst.GetDlg<DungeonAncientStoreDialog>("DragonKnight/DungeonAncientStoreDialog");
            Assert.Equal(ItemBag.Instance.GetItemCount(20052).ToString(), store._currencyCount.text);
            store._categoryTable.GetComponentsInChildren<DungeonStoreCategoryToggle>().First(t => t.gameObject.activeSelf && t.Selected).OnToggleChanged();
            Assert.Equal("dk_dungeon_shop_speedup_5m", Field<ShopCommonMain>(store._itemGrid.GetComponentsInChildren<DungeonStoreRenderer>().Single(r => r.gameObject.activeSelf), "_shopInfo").id);
            Assert.Null(Top<DragonKnightDungeonEntryPopup>());
            UIManager.inst.CloseDlg();

            entry = EnterCave();
            NoErrors();
            long stamina = ConfigManager.inst.DB_DragonKnightLevel.GetByLevel(PlayerData.inst.dragonKnightData.Level).dungeonStamina;
            Assert.Equal(stamina + "/" + stamina, entry.dungeonSpirit.text);

            int before = Count("DragonKnight:enterNewDungeon");
            entry.OnDungeonEnterBtnPressed();
            Assert.Equal(1, (int)Sent("DragonKnight:enterNewDungeon", before)["level"]);
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.DragonKnight && DragonKnightSystem.Instance.IsReady), string.Join("\n", errors));
            Assert.Null(Top<DragonKnightDungeonEntryPopup>());
            Assert.True(PlayerData.inst.dragonKnightData.IsInDungeon);
            Room room = DragonKnightSystem.Instance.RoomManager.CurrentRoom;
            Assert.Equal((1L, 0, 0), (room.Floor, room.RoomX, room.RoomY));
            Assert.NotNull(room.RightRoom);
            Assert.NotNull(room.ForwardRoom);
            Assert.True(DragonKnightSystem.Instance.RoomManager.GetRoomByPosition(1, 3, 3).IsExit);

            // The right door: the knight steps into the monster's room (a point of stamina), the splash
            // starts the fight, the knight (striking first) wins it, the server clears the room.
            int goes = Count("DragonKnight:dungeonGo");
            int fights = Count("dragonKnight:battle");
            DragonKnightMazeHud hud = DragonKnightSystem.Instance.Controller.RoomHud;
            Assert.True(game.Until(() => Field<UIButton>(hud, "_ButtonRight").gameObject.activeSelf));
            hud.OnButtonRightClicked();
            Assert.Equal((1, 0), ((int)Sent("DragonKnight:dungeonGo", goes)["x"], 0));
            Assert.True(game.Until(() => Top<DragonKnightBattleSplashPopup>() != null || errors.Count > 0));
            Assert.Equal(fights, Count("dragonKnight:battle"));
            Top<DragonKnightBattleSplashPopup>().OnStartGame();
            JsonObject fight = Sent("dragonKnight:battle", fights);
            Assert.Equal(1, (int)fight["is_win"]);
            Assert.True(game.Until(() => DragonKnightSystem.Instance.RoomManager.GetCurrentProcessingEventType() == RoomEventType.None));
            room = DragonKnightSystem.Instance.RoomManager.CurrentRoom;
            Assert.Equal((1, 0, false), (room.RoomX, room.RoomY, room.ContainsMonsters()));
            Assert.Equal("toast_dragon_knight_fight_success", UIManager.inst.toast.label.text);
            Assert.Equal(stamina - 1, PlayerData.inst.dragonKnightData.Spirit);
            JsonObject maze = (JsonObject)game.Server.Handlers.State.Table("dragon_knight_dungeon").OfType<JsonObject>().Single(r => (long)r["uid"] == PlayerData.inst.uid)["maze"];
            Assert.Equal("empty", (string)maze["floors"]["1"]["rooms"].AsArray().Single(r => (int)r["x"] == 1 && (int)r["y"] == 0)["type"]);
            Assert.Equal((int)fight["result"]["hp"], PlayerData.inst.dragonKnightData.GetAttibute(DragonKnightAttibute.Type.Health));
            NoErrors();

            // Stepping out (the HUD's settings) goes back to the city, built again.
            DragonKnightSystem.Instance.Controller.BattleHud.OnQuitBattle();
            Top<DragonKnightDungeonSettingPopup>().OnStepOutBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady(), 30));
            Assert.True(game.Until(() => CityBuildings == buildings));
            Assert.False(DragonKnightSystem.Instance.IsReady);
            Assert.Null(Top<DragonKnightDungeonSettingPopup>());
            NoErrors();
        }
    }
}
