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
    /// The dragon knight dungeon: the dragon knight cave opens the dungeon's entry
    /// popup (whose store button opens the dungeon's store), the game switches into dragon knight
    /// mode on the maze the server answers, the knight steps into a monster's room and wins the fight,
    /// takes a buff giver's buff and a chest's coins into its bag (throwing one away), goes down the
    /// stairs floor after floor, and stepping out brings the game back to a rebuilt city; a new run on a
    /// floor below the tens reached is mopped up, against a rival knight, by a timed raid below the
    /// instant mop-up's VIP level: called off, then run to its end, and the floor's coins are taken
    /// from the raid chest it leaves.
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
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.DragonKnight && DragonKnightSystem.Instance.IsReady)
            {
                DragonKnightSystem.Instance.Controller.BattleHud.OnQuitBattle();
                Top<DragonKnightDungeonSettingPopup>().OnStepOutBtnPressed();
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

            // Forward, a buff giver: tapped, his buff (an attack bonus while the run lasts) is the knight's.
            RoomManager rooms = DragonKnightSystem.Instance.RoomManager;
            DragonKnightData knight = PlayerData.inst.dragonKnightData;
            knight.Benefits.TryGetValue("hero_attack_percent", out float attack);
            Step(hud, 'F');
            Assert.Equal(RoomEventType.BuffEvent, rooms.GetCurrentProcessingEventType());
            int buffs = Count("DragonKnight:getDungeonBuff");
            GameObject giver = Field<GameObject>(Field<MazeRoomBuffItem>(hud, "_RoomBuffItem"), "_gameObjectNpc");
            UICamera.Click(giver);
            // A second tap while the first is answered asks for nothing more.
            UICamera.Click(giver);
            Sent("DragonKnight:getDungeonBuff", buffs);
            Assert.True(game.Until(() => rooms.GetCurrentProcessingEventType() == RoomEventType.None));
            Assert.Equal(buffs + 1, Count("DragonKnight:getDungeonBuff"));
            Assert.Equal(attack + 0.05f, knight.Benefits["hero_attack_percent"], 4);

            // Right, a chest: opened, its three dungeon coins go into the knight's bag.
            Step(hud, 'R');
            int opens = Count("dragonKnight:openDungeonChest");
            UICamera.Click(Field<GameObject>(Field<MazeRoomChestItem>(hud, "_RoomChestItem"), "_gameObjectChest"));
            Assert.True(game.Until(() => Top<DungeonOpenChestPopup>() != null));
            Top<DungeonOpenChestPopup>().OnOpenBtnClick();
            Sent("dragonKnight:openDungeonChest", opens);
            Assert.True(game.Until(() => rooms.GetCurrentProcessingEventType() == RoomEventType.None));
            Assert.Equal(3, DragonKnightUtils.GetDungeonData().BagData[20052].count);

            // The bag (the battle HUD's button) holds them, 15 of the knight's 50 weight: one is thrown away from their row.
            DragonKnightSystem.Instance.Controller.BattleHud.OnInventoryBtnClick();
            DragonKnightDungeonInventoryPopup bag = Top<DragonKnightDungeonInventoryPopup>();
            Assert.Equal(("1/4", "15/50"), (bag.bagCount.text, bag.capacityLabel.text));
            bag.div.GetComponentsInChildren<DungenItemRender>().First(r => r.renderData.bagInfo != null).OnItemClickHandler();
            bag.info.OnDiscardBtnClick();
            int discards = Count("dragonKnight:discardBagItem");
            Top<DungeonInventoryDiscardPopup>().OnBuyItem();
            JsonObject discard = Sent("dragonKnight:discardBagItem", discards);
            Assert.Equal((20052, 1), ((int)discard["item"], (int)discard["count"]));
            Assert.Equal(2, DragonKnightUtils.GetDungeonData().BagData[20052].count);
            Assert.Equal("10/50", bag.capacityLabel.text);
            UIManager.inst.CloseAllPopup();
            NoErrors();

            // On through the rooms to the stairs and down, floor after floor, to the eleventh.
            Walk(hud, "RFF");
            for (int floor = 2; floor <= 11; floor++)
            {
                GoDown(hud, floor);
                if (floor < 11)
                {
                    Walk(hud, "FFFRRR");
                }
            }
            Assert.Equal(11, PlayerData.inst.dragonKnightData.MaxDungeonLevel);
            Assert.False(DragonKnightSystem.Instance.Controller.BattleHud.MopupButton.gameObject.activeSelf);
            NoErrors();

            // Stepping out (the HUD's settings) goes back to the city, built again.
            StepOut(buildings);
            Assert.False(DragonKnightSystem.Instance.IsReady);
            Assert.Null(Top<DragonKnightDungeonSettingPopup>());
            NoErrors();

            // The cave's recall ends the run with its item; a new one starts on the first floor picked.
            entry = EnterCave();
            entry.OnDungeonFinishBtnPressed();
            int uses = Count("Item:useConsumableItem");
            Top<DragonKnightDungeonFinishPopup>().OnUseItemBtnPressed();
            Assert.Equal(20604, (long)Sent("Item:useConsumableItem", uses)["item_id"]);
            Assert.False(PlayerData.inst.dragonKnightData.IsInDungeon);
            Assert.Equal(entry, Top<DragonKnightDungeonEntryPopup>());
            entry.OnDungeonEnterBtnPressed();
            DragonKnightDungeonPickFloorPopup pick = Top<DragonKnightDungeonPickFloorPopup>();
            DungeonFloorPickItemRenderer[] floors = pick.table.GetComponentsInChildren<DungeonFloorPickItemRenderer>();
            Assert.Equal(2, floors.Length);
            UICamera.Click(floors[0].dungeonFloorPickToggle.gameObject);
            floors[0].OnFloorPickToggleChanged();
            before = Count("DragonKnight:enterNewDungeon");
            pick.OnEnterBtnPressed();
            Assert.Equal(1, (int)Sent("DragonKnight:enterNewDungeon", before)["level"]);
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.DragonKnight && DragonKnightSystem.Instance.IsReady), string.Join("\n", errors));

            // The floor is below the tens reached: the mop-up runs for the VIP of its first privilege,
            // whose time the player starts first where it has none running.
            DragonKnightBattleHud battleHud = DragonKnightSystem.Instance.Controller.BattleHud;
            Assert.True(game.Until(() => battleHud.MopupButton.gameObject.activeSelf));
            if (!PlayerData.inst.hostPlayer.VIPActive)
            {
                battleHud.OnMopupClick();
                Top<MessageBoxWith2Buttons>().OnYesPressed();
                VIPListItem row = UIManager.inst.GetDlg<VIPItemsDlg>("VIP/VIPItemsDlg").GetComponentsInChildren<VIPListItem>().Single(r => r.gameObject.activeSelf);
                EventDelegate.Execute(row.useBtn.onClick);
                int vip = Count("Item:useConsumableItem");
                Top<ItemUseOrBuyPopup>().OnActionPressed();
                Sent("Item:useConsumableItem", vip);
                Assert.True(PlayerData.inst.hostPlayer.VIPActive);
                UIManager.inst.CloseDlg();
            }

            // Below VIP 3 (the first with the instant privilege) the mop-up is a raid of 5 seconds a
            // floor: its popup counts the raid job down; called off, the job is gone, the maze stays and
            // the stamina it took is back.
            long spirit = PlayerData.inst.dragonKnightData.Spirit;
            DungeonCanelPopup raiding = Raid(battleHud, out string countdown);
            Assert.Matches("^Done in 00:0[3-5]$", countdown);
            Assert.Equal("VIP 3 clears floors at once.", raiding._content2.text);
            Assert.Equal(5, DragonKnightUtils.DungeonRaidJob.Duration());
            Assert.Equal(spirit - 15, PlayerData.inst.dragonKnightData.Spirit);
            Assert.False(DragonKnightSystem.Instance.RoomManager.CurrentRoom.IsExit);
            raiding.OnCancelClick();
            int cancels = Count("DragonKnight:cancelRaid");
            Top<MessageBoxWith2Buttons>().OnYesPressed();
            Sent("DragonKnight:cancelRaid", cancels);
            Assert.Null(Top<DungeonCanelPopup>());
            Assert.Null(DragonKnightUtils.DungeonRaidJob);
            Assert.Equal(spirit, PlayerData.inst.dragonKnightData.Spirit);
            Assert.Equal(1, DragonKnightSystem.Instance.RoomManager.GetSearchedRoomCount(1));
            NoErrors();

            // The mop-up again, and the player leaves it running (the popup's leave): the city's cave
            // shows its timer. Its time up, the next exchange (the cave tapped) ends it, and the run
            // entered again stands in the floor's exit room, every room searched, the duel and the
            // chest's three coins recorded as the floor's result.
            Raid(battleHud, out _).OnLeaveClick();
            JsonObject raid = game.Received("DragonKnight:dungeonRaid").Last();
            Assert.Equal((1, 1), ((int)raid["from_level"], (int)raid["to_level"]));
            Assert.Equal(1, (int)raid["pvp_info"]["1"]);
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady(), 30));
            Assert.True(game.Until(() => CityBuildings == buildings));
            BuildingController cave = CitadelSystem.inst.GetBuildingByType("dragon_knight_cave");
            Assert.NotNull(cave.GetComponentInChildren<DKMopupTimerBar>());
            long end = DragonKnightUtils.DungeonRaidJob.EndTime();
            Assert.True(game.Until(() => DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= end, 10));
            entry = EnterCave();
            Assert.Null(DragonKnightUtils.DungeonRaidJob);
            Assert.True(game.Until(() => cave.GetComponentInChildren<DKMopupTimerBar>() == null));
            entry.OnDungeonEnterBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.DragonKnight && DragonKnightSystem.Instance.IsReady), string.Join("\n", errors));
            Assert.Equal(spirit - 15, PlayerData.inst.dragonKnightData.Spirit);
            room = DragonKnightSystem.Instance.RoomManager.CurrentRoom;
            Assert.True(room.IsExit);
            Assert.Equal(16, DragonKnightSystem.Instance.RoomManager.GetSearchedRoomCount(1));
            JsonObject run = game.Server.Handlers.State.Table("dragon_knight_dungeon").OfType<JsonObject>().Single(r => (long)r["uid"] == PlayerData.inst.uid);
            Assert.DoesNotContain(run["maze"]["floors"]["1"]["rooms"].AsArray(), r => r["monsters"] != null || !(bool)r["searched"]);
            DragonKnightDungeonData.RaidInfo result = DragonKnightUtils.GetDungeonData().RaidInfoList.Single();
            Assert.Equal((1, 3), (result.level, result.reward[20052]));
            // The duel with the rival the server picked (the knight won it), kept under the result's name.
            Assert.Equal(PlayerData.inst.userData.userName_Alliance_Name, DragonKnightUtils.LoadMopupHistory(result.pvp_time).source.userName_Alliance_Name);
            NoErrors();

            // The floor's coins wait in the raid chest of the knight's room: tapped, it opens, and two go into the bag.
            GameObject raidChest = Field<GameObject>(Field<MazeRoomRaidChestItem>(DragonKnightSystem.Instance.Controller.RoomHud, "_RoomRaidChestItem"), "_chestInstance");
            UICamera.Click(raidChest);
            raidChest.GetComponent<AnimationEventReceiver>().OnAnimationEnd();
            DungeonMopupInventoryPopup loot = Top<DungeonMopupInventoryPopup>();
            DungeonMopupItemSlotRenderer coins = loot._grid.GetComponentsInChildren<DungeonMopupItemSlotRenderer>().Single();
            // The only slot is chosen as the popup opens (its toggle's change picks it).
            Assert.Equal(("3", true), (coins._quantity.text, coins.Selected));
            coins.OnToggleChanged();
            loot.OnPutIntoBagClick();
            DungeonMopupChooseAmountPopup amount = Top<DungeonMopupChooseAmountPopup>();
            Assert.Equal("/3", amount._maxCount.text);
            amount.OnPlusClick();
            amount.OnPlusClick();
            int takes = Count("DragonKnight:getRaidChestItem");
            amount.OnPlaceClick();
            JsonObject take = Sent("DragonKnight:getRaidChestItem", takes);
            Assert.Equal((20052, 2), ((int)take["item_id"], (int)take["num"]));
            Assert.Equal(2, DragonKnightUtils.GetDungeonData().BagData[20052].count);
            Assert.Equal(1, DragonKnightSystem.Instance.RoomManager.CurrentRoom.AllRaidChest.Single().reward[20052]);
            // The last coin taken too, the chest is empty: its slot goes, and the bag button with it.
            loot.OnPutIntoBagClick();
            Top<DungeonMopupChooseAmountPopup>().OnPlusClick();
            takes = Count("DragonKnight:getRaidChestItem");
            Top<DungeonMopupChooseAmountPopup>().OnPlaceClick();
            Assert.Equal(1, (int)Sent("DragonKnight:getRaidChestItem", takes)["num"]);
            Assert.Empty(loot._grid.GetComponentsInChildren<DungeonMopupItemSlotRenderer>());
            Assert.False(loot._putBagButton.activeSelf);
            NoErrors();
            StepOut(buildings);
        }

        /// <summary>
        /// The battle HUD's mop-up, confirmed: the floor's rival is fought and the raid starts, whose
        /// popup opens with its countdown (as it opens: the frames run the game's clock ahead of the server's).
        /// </summary>
        private DungeonCanelPopup Raid(DragonKnightBattleHud battleHud, out string countdown)
        {
            battleHud.OnMopupClick();
            int raids = Count("DragonKnight:dungeonRaid");
            Top<MessageBoxWith2Buttons>().OnYesPressed();
            Assert.True(game.Until(() => Top<DungeonCanelPopup>() != null || errors.Count > 0));
            NoErrors();
            countdown = Top<DungeonCanelPopup>()._content1.text;
            Assert.Equal(raids + 1, Count("DragonKnight:dungeonRaid"));
            return Top<DungeonCanelPopup>();
        }

        /// <summary>Presses the maze HUD's right (R) and forward (F) buttons one after another, each move done before the next.</summary>
        private void Walk(DragonKnightMazeHud hud, string moves)
        {
            foreach (char move in moves)
            {
                Step(hud, move);
                Assert.True(game.Until(() => DragonKnightSystem.Instance.RoomManager.GetCurrentProcessingEventType() == RoomEventType.None), moves);
            }
        }

        /// <summary>Presses the maze HUD's right (R) or forward (F) button: the knight enters that room, whose event starts.</summary>
        private void Step(DragonKnightMazeHud hud, char move)
        {
            RoomManager rooms = DragonKnightSystem.Instance.RoomManager;
            Room target = move == 'R' ? rooms.CurrentRoom.RightRoom : rooms.CurrentRoom.ForwardRoom;
            Assert.True(game.Until(() => Field<UIButton>(hud, move == 'R' ? "_ButtonRight" : "_ButtonForward").gameObject.activeSelf), move.ToString());
            int goes = Count("DragonKnight:dungeonGo");
            if (move == 'R')
            {
                hud.OnButtonRightClicked();
            }
            else
            {
                hud.OnButtonForwardClicked();
            }
            Assert.True(game.Until(() => Count("DragonKnight:dungeonGo") > goes && rooms.CurrentRoom == target), move.ToString());
        }

        /// <summary>The stairs of the exit room, confirmed: the knight starts the floor below in its first room.</summary>
        private void GoDown(DragonKnightMazeHud hud, int floor)
        {
            Assert.True(game.Until(() => Field<UIButton>(hud, "_ButtonDown").gameObject.activeSelf));
            hud.OnButtonDownClicked();
            int downs = Count("DragonKnight:toDungeonNextLevel");
            Top<EnterNextFloorConfirmPopup>().OnButtonConfirmClicked();
            Sent("DragonKnight:toDungeonNextLevel", downs);
            Room room = DragonKnightSystem.Instance.RoomManager.CurrentRoom;
            Assert.Equal(((long)floor, 0, 0), (room.Floor, room.RoomX, room.RoomY));
        }

        /// <summary>The battle HUD's settings and their step-out: back to the city, its buildings up again.</summary>
        private void StepOut(int buildings)
        {
            DragonKnightSystem.Instance.Controller.BattleHud.OnQuitBattle();
            Top<DragonKnightDungeonSettingPopup>().OnStepOutBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady(), 30));
            Assert.True(game.Until(() => CityBuildings == buildings));
        }
    }
}
