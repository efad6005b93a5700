using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The tavern roulette wheel, the Merlin tower, buying and selling in the
    /// trading hall, opening Valhalla, the hall of valor, and its sacrifice ceremony,
    /// against the server stand-in's event actions.
    /// </summary>
    [Collection("Game")]
    public class HallTowerRouletteTests : IDisposable
    {
        private readonly GameFixture game;

        public HallTowerRouletteTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        private bool joinedHere;

        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            if (joinedHere)
            {
                LeaveAlliance();
            }
            game.Frames(2);
        }

        /// <summary>Makes the player a member of the seed's open alliance through its join list (left again after the test).</summary>
        private void JoinAlliance()
        {
            if (PlayerData.inst.allianceId != 0)
            {
                return;
            }
            AllianceTests.JoinStg(game);
            UIManager.inst.CloseDlg();
            joinedHere = true;
        }

        /// <summary>Leaves it through the alliance home.</summary>
        private void LeaveAlliance()
        {
            AllianceTests.LeaveThroughHome(game);
            joinedHere = false;
        }

        private int Count(string action)
        {
            return game.Received(action).Count;
        }

        /// <summary>The popup of that type last opened and still shown.</summary>
        private static T Shown<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().Last(p => p.gameObject.activeInHierarchy);
        }

        [Fact]
        public void MerlinTowerGuardianMinesAndStore()
        {
            // The tower building asks for the run; the tower is open from stronghold 3: its screen shows no
            // floor reached yet and no coins.
            int infos = Count("magicTower:getInfo");
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("merlin_tower").gameObject);
            game.Sent("magicTower:getInfo", infos);
            Assert.True(MerlinTowerPayload.Instance.IsActivityOn);
            MerlinTowerDlg tower = UIManager.inst.GetDlg<MerlinTowerDlg>("MerlinTower/MerlinTowerDlg");
            Assert.NotNull(tower);
            Assert.Equal("-", tower.labelCurrentLevel.text);
            Assert.Equal("-", tower.labelMaxLevel.text);
            Assert.Equal("tower_enter_button", tower.enterTower.text);
            Assert.Equal("0", tower.currencyCount.text);

            // Entering climbs to floor 1, then the tower's own mode loads on its floor; the run's troops are
            // the city's march capacity.
            int climbs = Count("magicTower:climbTower");
            tower.OnEnterTowerBtnClicked();
            Assert.Equal("97001", game.Sent("magicTower:climbTower", climbs)["towerId"].ToString());
            Assert.Equal(1, MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo.Level);
            Assert.Equal(1, MerlinTowerPayload.Instance.MaxHistoryLevel);
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.MerlinTowerMode, 30), game.Log.ToString());
            MerlinFloorHud floor = UnityEngine.Object.FindObjectOfType<MerlinFloorHud>();
            Assert.True(game.Until(() => floor.gameObject.activeInHierarchy));
            Assert.Equal("100/100", Field<UILabel>(floor, "_totalTroop").text);

            // Floor 1 guards no monster: going upstairs climbs to floor 2, whose guardian stands before its door,
            // its model animated.
            List<string> errors = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text + "\n" + stack); };
            Application.logMessageReceived += onLog;
            floor.OnButtonGoUpstairClicked();
            Assert.Equal("97002", game.Sent("magicTower:climbTower", climbs + 1)["towerId"].ToString());
            Assert.True(game.Until(() => Field<UIButton>(floor, "_buttonAttack").gameObject.activeSelf));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<MerlinMonsterAnimation>().GetComponentInChildren<Animation>());

            // The attack marches the run's 100 as the floor's infantry: they beat the guardian's 20 with 4 lost,
            // and its 20 mana is the run's; the report closes onto the floor's buff store.
            floor.OnButtonAttackClicked();
            int challenges = Count("magicTower:challengeTower");
            UIManager.inst.GetDlg<MerlinTowerMarchAllocDlg>("MerlinTower/MerlinTowerMarchAllocDlg").OnMarchButtonClick();
            game.Sent("magicTower:challengeTower", challenges);
            Assert.Equal((20, 96, 1), (MerlinTowerPayload.Instance.UserData.magic, MerlinTowerPayload.Instance.UserData.capacity, MerlinTowerPayload.Instance.UserData.cleared));
            // The fight's show: the run's 100 infantry march on the guardian; it closes by itself after its battle
            // time, back on the floor.
            Assert.True(game.Until(() => UnityEngine.Object.FindObjectsOfType<MerlinTowerAttackShowPopup>().Any(p => p.gameObject.activeInHierarchy)));
            Assert.True(game.Until(() => MerlinTowerAttachShowManager.Instance.board?.GetComponentInChildren<ArmyView>()?.ModelName == "Basic_Walk"));
            Assert.Equal("100", MerlinTowerAttachShowManager.Instance.board.GetComponentInChildren<AttackShowTargetMonster>().troopCount.text);
            Assert.True(game.Until(() => !MerlinTowerAttachShowManager.Instance.IsRunning, 30));
            Application.logMessageReceived -= onLog;
            Assert.True(errors.Count == 0, string.Join("\n----\n", errors));
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<MerlinTowerAttackShowPopup>(), p => p.gameObject.activeInHierarchy);
            Assert.True(floor.gameObject.activeInHierarchy);
            Shown<MerlinTowerWarReportPopup>().OnCloseClicked();
            MerlinTowerBuffStorePopup buffs = Shown<MerlinTowerBuffStorePopup>();
            MerlinTowerBenefitItemRender[] items = buffs.grid.GetComponentsInChildren<MerlinTowerBenefitItemRender>();
            Assert.Equal(new[] { 2, 1 }, items.Select(i => i.Data.type));

            // Half the run's troops back for 10 mana: one buy a floor.
            items[0].OnItemClicked();
            int buys = Count("magicTower:buyItem");
            Shown<MerlinTowerBuyBuffConfirmPopup>().OnConfirmBtnClicked();
            Assert.Equal("99001", game.Sent("magicTower:buyItem", buys)["shopId"].ToString());
            Assert.Equal((10, 100), (MerlinTowerPayload.Instance.UserData.magic, MerlinTowerPayload.Instance.UserData.capacity));
            Assert.False(items[1].GetComponent<BoxCollider>().enabled);
            buffs.OnCloseBtnClicked();

            // The door leads to the mine field: page 1 holds the Lone Wanderer's mine among eight free ones.
            Assert.True(Field<GameObject>(floor, "_rootEnterKingdom").activeSelf);
            floor.OnButtonEnterKingdomClicked();
            int enters = Count("magicTower:enterMineField");
            UnityEngine.Object.FindObjectOfType<MessageBoxWith2Buttons>().OnYesPressed();
            Assert.Equal("1", game.Sent("magicTower:enterMineField", enters)["page"].ToString());
            MerlinKingdomHud field = UnityEngine.Object.FindObjectOfType<MerlinKingdomHud>();
            Assert.True(field.gameObject.activeInHierarchy);
            List<MerlinTileItem> tiles = Field<List<MerlinTileItem>>(field, "_allTileItem");
            Func<long[]> holders = () => tiles.Select(t => t.MineData == null ? 0 : t.MineData.uid).ToArray();
            Assert.True(game.Until(() => holders().SequenceEqual(new long[] { 0, 0, 0, 0, 1012, 0, 0, 0, 0 })));

            // Attacking it with the run's troops beats its 20 and takes it: the player's gather of 15 seconds
            // begins there, and brings the floor's 15 tower coins when it ends.
            tiles[4].OnButtonAttackClicked();
            int fights = Count("magicTower:pvpBattle");
            UIManager.inst.GetDlg<MerlinTowerOreMarchAllocDlg>("MerlinTower/MerlinTowerOreMarchAllocDlg").OnMarchButtonClick();
            Assert.Equal("1012", game.Sent("magicTower:pvpBattle", fights)["target_uid"].ToString());
            Assert.True(game.Until(() => holders()[4] == PlayerData.inst.uid));
            Shown<MerlinTowerWarReportPopup>().OnCloseClicked();
            Assert.Equal(96, MerlinTowerPayload.Instance.UserData.capacity);
            long coins = DB.DBManager.inst.DB_Item.GetQuantity(MagicTowerCoin);
            Assert.True(game.Until(() => DB.DBManager.inst.DB_Item.GetQuantity(MagicTowerCoin) == coins + 15, 30));
            Assert.True(game.Until(() => holders().All(h => h == 0)));
            Assert.Equal(0, MerlinTowerPayload.Instance.UserData.mineJobId);

            // The coins buy in the tower's store: a 5-minute speed-up for 5.
            field.OnButtonExchangeShopClick();
            DungeonAncientStoreDialog store = UIManager.inst.GetDlg<DungeonAncientStoreDialog>("DragonKnight/DungeonAncientStoreDialog");
            store._categoryTable.GetComponentsInChildren<DungeonStoreCategoryToggle>().First(t => t.gameObject.activeSelf && t.Selected).OnToggleChanged();
            store._itemGrid.GetComponentsInChildren<DungeonStoreRenderer>().Single(r => r.gameObject.activeSelf).OnBuy();
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
            int purchases = Count("CommonShop:buy");
            DungeonStorePurchasePopup purchase = UnityEngine.Object.FindObjectOfType<DungeonStorePurchasePopup>();
            // The slider's first count, as its onChange reports it.
            purchase.OnSliderValueChanged();
            purchase.OnExchangePressed();
            Assert.Equal(53202, (long)game.Sent("CommonShop:buy", purchases)["shop_id"]);
            Assert.Equal(coins + 10, DB.DBManager.inst.DB_Item.GetQuantity(MagicTowerCoin));
            Assert.Equal(speedups + 1, DB.DBManager.inst.DB_Item.GetQuantity(20002));
            UIManager.inst.BackToPreDlg();

            // Occupying a free mine with 10 of the troops answers the page with the player's mine on it.
            tiles[0].OnButtonOccupyClicked();
            MerlinTowerOreMarchAllocDlg march = UIManager.inst.GetDlg<MerlinTowerOreMarchAllocDlg>("MerlinTower/MerlinTowerOreMarchAllocDlg");
            march.OnQuickQueueClick();
            TroopSlider slider = Field<List<TroopSlider>>(Field<object>(march, "panel"), "list").First(t => t.troopMaxCount > 0);
            slider.SLD_troopSlider.value = 10f / slider.troopMaxCount;
            slider.OnSliderValueChanged(slider.SLD_troopSlider.value);
            int gathers = Count("magicTower:gather");
            march.OnMarchButtonClick();
            Shown<IgnorableMessageBoxPopup>().OnLeftBtnClick();
            Assert.Equal("0", game.Sent("magicTower:gather", gathers)["index"].ToString());
            Assert.True(game.Until(() => holders()[0] == PlayerData.inst.uid));
            Assert.Equal(1, MerlinTowerPayload.Instance.KingdomData.page);

            // The Lone Wanderer takes it from his client with 280 of his troops; it reaches the player with
            // their next exchange, the war log's: the field shows his mine, the log both fights, its revenge tab
            // him, in the mine.
            game.Server.Handlers.HandleFromOtherClient("magicTower:pvpBattle", new System.Text.Json.Nodes.JsonObject
            {
                ["troops"] = new System.Text.Json.Nodes.JsonObject { ["infantry_t1"] = 280 }, ["page"] = 1, ["index"] = 0, ["target_uid"] = PlayerData.inst.uid,
            }, 1012);
            MerlinTowerWarLogPop log = OpenWarLog(field);
            Assert.True(game.Until(() => holders()[0] == 1012));
            Assert.Equal(86, MerlinTowerPayload.Instance.UserData.capacity);
            Assert.Equal(new[] { "alliance_war_log_you_were_attacked", "alliance_war_log_you_attacked" }, log.normalTable.GetComponentsInChildren<AllianceWarLogSlot>().Select(l => l.description.text));
            Assert.True(log.enemyList.tabel.GetComponentsInChildren<MerlinTowerWarRevengeItem>().Single().strikeBackbt.gameObject.activeSelf);
            log.OnCloseHandler();

            // His gather over, the revenge tab offers to strike back at him: the run's 86 lose 56 to his 278
            // left, and the troops rest for an hour.
            Assert.True(game.Until(() => holders()[0] == 0, 30));
            OpenWarLog(field).enemyList.tabel.GetComponentsInChildren<MerlinTowerWarRevengeItem>().Single().OnRevengeBtPress();
            int revenges = Count("magicTower:revenge");
            UIManager.inst.GetDlg<MerlinTowerOreMarchAllocDlg>("MerlinTower/MerlinTowerOreMarchAllocDlg").OnMarchButtonClick();
            Assert.Equal("1012", game.Sent("magicTower:revenge", revenges)["opp_uid"].ToString());
            Assert.Equal(30, MerlinTowerPayload.Instance.UserData.capacity);
            Assert.True(MerlinTowerPayload.Instance.UserData.IsInCd);
            Assert.True(game.Until(() => UnityEngine.Object.FindObjectsOfType<MerlinTowerWarReportPopup>().Any(p => p.gameObject.activeInHierarchy)));
            Shown<MerlinTowerWarReportPopup>().OnCloseClicked();

            // Striking back while they rest offers to end the rest for a gold a 100 seconds: 36.
            OpenWarLog(field).enemyList.tabel.GetComponentsInChildren<MerlinTowerWarRevengeItem>().Single().OnRevengeBtPress();
            long gold = PlayerData.inst.userData.currency.gold;
            int clears = Count("magicTower:clearCdTime");
            Shown<GoldConsumePopup>().OnConfirmPressed();
            game.Sent("magicTower:clearCdTime", clears);
            Assert.Equal(gold - 36, PlayerData.inst.userData.currency.gold);
            Assert.False(MerlinTowerPayload.Instance.UserData.IsInCd);

            // The revenge tab's delete strikes him off the list.
            log = OpenWarLog(field);
            log.enemyList.tabel.GetComponentsInChildren<MerlinTowerWarRevengeItem>().Single().OnToggleClick();
            log.OnDelete();
            int deletes = Count("magicTower:deleteLogByIndex");
            int logs = Count("magicTower:getBattleLog");
            Shown<DoubleButtonPopup>().OnRightButtonPressed();
            game.Sent("magicTower:deleteLogByIndex", deletes);
            game.Sent("magicTower:getBattleLog", logs);
            Assert.Empty(MerlinTowerPayload.Instance.RevengesData);
            log.OnCloseHandler();

            // The settings' reset starts the run over and goes back to the city; the tower's ranking holds the
            // Lone Wanderer and the player by the coins the tower gave them.
            field.OnButtonSettingClicked();
            Shown<MerlinTowerSettingPopup>().OnButtonResetClicked();
            int resets = Count("magicTower:reset");
            Shown<MessageBoxWith2Buttons>().OnYesPressed();
            game.Sent("magicTower:reset", resets);
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady()
                && CitadelSystem.inst?.GetBuildingByType("merlin_tower")?.gameObject.activeInHierarchy == true, 30));
            infos = Count("magicTower:getInfo");
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("merlin_tower").gameObject);
            game.Sent("magicTower:getInfo", infos);
            tower = UIManager.inst.GetDlg<MerlinTowerDlg>("MerlinTower/MerlinTowerDlg");
            Assert.Equal(("-", "2"), (tower.labelCurrentLevel.text, tower.labelMaxLevel.text));
            int ranks = Count("magicTower:getLeaderboard");
            tower.OnViewRankBtnClicked();
            game.Sent("magicTower:getLeaderboard", ranks);
            MerlinTrialsRankSlot[] rows = UIManager.inst.GetDlg<MerlinTowerRankDlg>("MerlinTower/MerlinTowerRankDlg").GetComponentsInChildren<MerlinTrialsRankSlot>();
            Assert.Equal(new[] { "Lone Wanderer.K1", "Stand-in Lord.K1" }, rows.Select(r => Field<UILabel>(r, "_labelPlayerName").text));
            Assert.Equal("15", Field<UILabel>(rows[1], "_labelCompleteNumber").text);
        }

        /// <summary>The mine field's battle log button: the log, once its fights have loaded.</summary>
        private MerlinTowerWarLogPop OpenWarLog(MerlinKingdomHud field)
        {
            int logs = Count("magicTower:getBattleLog");
            field.OnButtonBattleHistoryClicked();
            game.Sent("magicTower:getBattleLog", logs);
            game.Frames(2);
            return Shown<MerlinTowerWarLogPop>();
        }

        private const long MagicTowerCoin = 20094;

        /// <summary>The HUD's alliance button as a member of the seed's open alliance, then the alliance home's
        /// Valhalla button: the alliance's finished hall opens after the member list has loaded.</summary>
        private ValhallaMainDlg OpenHall()
        {
            JoinAlliance();
            int details = Count("Alliance:getAllianceDetailInfo");
            UIManager.inst.publicHUD.OnAllianceBtnPressed();
            game.Sent("Alliance:getAllianceDetailInfo", details);
            AllianceDlg home = UIManager.inst.GetDlg<AllianceDlg>("Alliance/AllianceDlg");
            Assert.NotNull(home);
            int members = Count("Alliance:getAllianceMemberInfo");
            home.OnValhallaBtnPressed();
            Assert.Equal("501", game.Sent("Alliance:getAllianceMemberInfo", members)["alliance_id"].ToString());
            ValhallaMainDlg hall = UIManager.inst.GetDlg<ValhallaMainDlg>("Valhalla/ValhallaMainDlg");
            Assert.NotNull(hall);
            return hall;
        }

        /// <summary>The player's (or another player's) valor coins as the server keeps them.</summary>
        private long ServerValorCoins(long uid = 0)
        {
            return long.Parse(game.Server.Handlers.State.Table("user_info").OfType<System.Text.Json.Nodes.JsonObject>()
                .First(u => u["uid"].ToString() == (uid != 0 ? uid : PlayerData.inst.uid).ToString())["valor_coin"]?.ToString() ?? "0");
        }

        [Fact]
        public void ValhallaOpensFromTheAllianceHomeWithTheAlliancesHonour()
        {
            ValhallaMainDlg hall = OpenHall();

            // Honour 1200 has passed the first banner (1000): the track shows the next one (2000) as unfinished.
            Assert.Equal("icon_alliance_banner_2", hall.allianceIcon.spriteName);
            Assert.StartsWith("[ff0000]", hall.state.text);
            Assert.Equal(ServerValorCoins().ToString(), hall.currentCoin.text);
        }

        [Fact]
        public void ValhallaCeremonyIsStartedWithValorCoinsAndListedForTheAlliance()
        {
            // The hall's offering button (switched on by the hall's load at start): no ceremony runs yet.
            OpenHall().OnOfferingBtnClicked();
            ValhallaCeremonyDlg ceremonies = UIManager.inst.GetDlg<ValhallaCeremonyDlg>("Valhalla/ValhallaCeremonyDlg");
            Assert.NotNull(ceremonies);
            Assert.True(game.Until(() => ceremonies.NoneData.gameObject.activeSelf));
            long coins = ServerValorCoins();
            Assert.Equal(coins.ToString(), ceremonies.CurrencyValue.text);

            // Organizing the first ceremony pays its 100 valor coins; it then runs for the alliance.
            EventDelegate.Execute(ceremonies.ReadyBtn.onClick);
            ValhallaCeremonyReadyDlg ready = UIManager.inst.GetDlg<ValhallaCeremonyReadyDlg>("Valhalla/PreparationCeremonyDlg");
            Assert.NotNull(ready);
            int rewards = ready.GridRoot.GetComponentsInChildren<GoodsSimpleItem>().Length;
            Assert.True(rewards > 0);
            int starts = Count("AllianceHallvalor:startSacrifice");
            EventDelegate.Execute(ready.CeremonyBtn.onClick);
            Assert.Equal("19001", game.Sent("AllianceHallvalor:startSacrifice", starts)["sacrifice_id"].ToString());
            Assert.Equal(coins - 100, PlayerData.inst.userData.ValorCoin);
            Assert.Equal(coins - 100, ServerValorCoins());
            Assert.Same(ceremonies, UIManager.inst.GetDlg<ValhallaCeremonyDlg>("Valhalla/ValhallaCeremonyDlg"));
            Assert.False(ceremonies.NoneData.gameObject.activeSelf);
            ValhallaCeremonyItem ceremony = ceremonies.ItemRoot.GetComponentsInChildren<ValhallaCeremonyItem>().Single();
            Assert.Equal("0/10", ceremony.ProgressText.text);

            // The Guild Leader, a member for more than a day, offers a food item of his bag to it from his
            // client, for the ceremony's 10 valor coins an offering; the player's log button then brings the
            // ceremony counting it, and the alliance's log (newest first: the offering, then the start).
            long leaderCoins = ServerValorCoins(1002);
            System.Text.Json.Nodes.JsonObject offered = game.Server.Handlers.HandleFromOtherClient("AllianceHallvalor:sacrificeDonate",
                new System.Text.Json.Nodes.JsonObject { ["uid"] = 1002, ["opp_uid"] = PlayerData.inst.uid, ["sacrifice_id"] = 19001 }, 1002);
            Assert.Equal(1, (int)offered["ok"]);
            Assert.Equal(leaderCoins + 10, ServerValorCoins(1002));
            int logs = Count("AllianceHallvalor:getSacrificeLog");
            EventDelegate.Execute(ceremonies.RecordBtn.onClick);
            game.Sent("AllianceHallvalor:getSacrificeLog", logs);
            Assert.Equal("1/10", ceremony.ProgressText.text);
            CeremonyHistoryPopup log = UnityEngine.Object.FindObjectsOfType<CeremonyHistoryPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.False(log.NoContent.gameObject.activeSelf);
            Assert.Equal(new[] { "donate Guild Leader", "start " + PlayerData.inst.userData.userName },
                Field<List<CeremonyHistoryPopup.LogData>>(log, "LogContentList").Select(l => l.action + " " + l.parameters[0]));

            // Opened again, the organizing screen lists each ceremony's reward once.
            UIManager.inst.CloseAllPopup();
            EventDelegate.Execute(ceremonies.ReadyBtn.onClick);
            Assert.Same(ready, UIManager.inst.GetDlg<ValhallaCeremonyReadyDlg>("Valhalla/PreparationCeremonyDlg"));
            Assert.Equal(rewards, ready.GridRoot.GetComponentsInChildren<GoodsSimpleItem>().Length);
            EventDelegate.Execute(ready.GoBackBtn.onClick);
        }

        [Fact]
        public void TradingHallBuysAnothersGoodsAndSellsAtThePickedAmountAndPriceUntilTakenBack()
        {
            // The trading post's trading hall circle button opens the hall on its buy tab, with the
            // table's catalog: the hero experience on sale by other lords (4 at 90 gold, 2 at 120; 100
            // on average).
            TapAndPress("trading_post", "id_exchange_hall");
            TradingHallDlg hall = UIManager.inst.GetDlg<TradingHallDlg>("TradingHall/TradingHallDlg");
            Assert.NotNull(hall);
            Assert.NotEmpty(hall.GetComponentsInChildren<TradingHallCatalog>());
            TradingHallBuySlot goods = null;
            Assert.True(game.Until(() => (goods = hall.GetComponentsInChildren<TradingHallBuySlot>().SingleOrDefault()) != null));
            Assert.Equal("6", goods.countLabel.text);
            Assert.Equal("100", goods.priceLabel.text);

            // Picked, it is bought at its lowest price, one at a time.
            long exp = DB.DBManager.inst.DB_Item.GetQuantity(41201);
            long gold = PlayerData.inst.userData.currency.gold;
            int lists = Count("exchange:getList");
            goods.OnClick();
            game.Sent("exchange:getList", lists);
            TradingHallBuyGoodView picked = Field<TradingHallBuyGoodView>(hall, "_buyGoodView");
            Assert.True(picked.gameObject.activeSelf);
            Assert.Equal("90", picked.priceLabel.text);
            int buys = Count("exchange:buy");
            picked.OnBuyClicked();
            var bought = game.Sent("exchange:buy", buys);
            Assert.Equal(new[] { "23001", "90", "1" }, new[] { bought["exchange_id"].ToString(), bought["price"].ToString(), bought["amount"].ToString() });
            Assert.Equal(exp + 1, DB.DBManager.inst.DB_Item.GetQuantity(41201));
            Assert.Equal(gold - 90, PlayerData.inst.userData.currency.gold);
            Assert.Equal(5, TradingHallPayload.Instance.GetBuyGoodDataById(23001).ItemTotalCount);

            // The sell tab: the shelf offers the bag's hero experience, nothing is on sale yet.
            exp = DB.DBManager.inst.DB_Item.GetQuantity(41201);
            int loads = Count("exchange:getSellGoods");
            UIToggle sellTab = Field<UIToggle[]>(hall, "_tabCategories")[1];
            UICamera.Click(sellTab.gameObject);
            hall.OnTabToggleUpdate();
            game.Sent("exchange:getSellGoods", loads);
            TradingHallShelfGoodSlot slot = null;
            Assert.True(game.Until(() => (slot = hall.GetComponentsInChildren<TradingHallShelfGoodSlot>().FirstOrDefault(g => Field<TradingHallData.SellGoodData>(g, "_sellGoodData") != null)) != null));
            Assert.Empty(TradingHallPayload.Instance.TradingData.SellGoodDataList);

            // The sale popup starts at the whole stack and the table's price: the amount's minus takes
            // one off, the price's plus goes up to the table's next price (200).
            slot.OnShelfGoodPressed();
            TradingHallSellPopup popup = null;
            Assert.True(game.Until(() => (popup = UnityEngine.Object.FindObjectsOfType<TradingHallSellPopup>().LastOrDefault(p => p.gameObject.activeInHierarchy)) != null));
            popup.OnAmountSliderSubtractBtnDown();
            popup.OnAmountSliderValueChanged();
            popup.OnAmountSliderSubtractBtnUp();
            popup.OnPriceSliderPlusBtnDown();
            popup.OnPriceSliderValueChanged();
            popup.OnPriceSliderPlusBtnUp();
            Assert.Equal((exp - 1).ToString(), Field<UIInput>(popup, "_pickAmountInput").label.text);
            Assert.Equal("200", Field<UIInput>(popup, "_pickPriceInput").label.text);
            Assert.Equal(((exp - 1) * 200).ToString(), Field<UILabel>(popup, "_labelTotalPrice").text);
            int sells = Count("exchange:sell");
            popup.OnSellBtnPressed();
            var sent = game.Sent("exchange:sell", sells);
            Assert.Equal(new[] { "23001", "200", (exp - 1).ToString() }, new[] { sent["exchange_id"].ToString(), sent["price"].ToString(), sent["amount"].ToString() });
            Assert.Equal(1, DB.DBManager.inst.DB_Item.GetQuantity(41201));
            TradingHallData.SellGoodData listed = TradingHallPayload.Instance.TradingData.SellGoodDataList.Single();
            Assert.Equal(exp - 1, listed.Amount);
            Assert.True(listed.IsValid);

            // Its row on the shelf takes it back to the bag.
            TradingHallSellGoodSlot onSale = null;
            Assert.True(game.Until(() => (onSale = hall.GetComponentsInChildren<TradingHallSellGoodSlot>().SingleOrDefault()) != null));
            int retrieves = Count("exchange:retrieveGoods");
            onSale.OnRetrieveBtnPressed();
            Assert.Equal("200", game.Sent("exchange:retrieveGoods", retrieves)["price"].ToString());
            Assert.Equal(exp, DB.DBManager.inst.DB_Item.GetQuantity(41201));
            Assert.Empty(TradingHallPayload.Instance.TradingData.SellGoodDataList);
        }

        [Fact]
        public void RouletteOpensFromItsHudAndDrawsFromThePoolForACoin()
        {
            // The wheel (group 24001) is open since the login: the HUD entrance shows and opens it, which
            // loads the pool of three rewards and the 3 coins.
            Assert.True(RoulettePayload.Instance.IsOpen);
            RouletteHUD hud = HudEntry<RouletteHUD>();
            Assert.True(hud.rootNode.activeSelf);
            int loads = Count("tavernWheel:getUserData");
            hud.OnRouletteButtonClicked();
            game.Sent("tavernWheel:getUserData", loads);
            RoulettePlayDlg wheel = UIManager.inst.GetDlg<RoulettePlayDlg>("Roulette/TurnableDlg");
            Assert.NotNull(wheel);
            Assert.Equal(new long[] { 20002, 20012, 20003 }, wheel.RewardPoolItems.Select(r => r.Data.itemId));
            Assert.Equal("3", wheel.coinCount.text);

            // One spin takes a coin and lands on the first reward (two 5-minute speed-ups); the buttons come back after the wheel stops.
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
            int draws = Count("tavernWheel:draw");
            wheel.SpinOneTime();
            Assert.Equal("1", game.Sent("tavernWheel:draw", draws)["times"].ToString());
            Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20002));
            Assert.Equal("2", wheel.coinCount.text);
            Assert.True(game.Until(() => wheel.spin1Btn.isEnabled, 15));

            // The get-more coins: none for gold (nothing bought), today's free coin once.
            wheel.GetMoreCoin();
            RouletteFreeRewardPopup free = UnityEngine.Object.FindObjectsOfType<RouletteFreeRewardPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.True(free.topGetMoreBtn.gameObject.activeSelf);
            Assert.True(free.bottomCliamBtn.gameObject.activeSelf && free.bottomCliamBtn.isEnabled);
            int claims = Count("tavernWheel:claimTokenItem");
            free.OnCollectBtnClicked();
            Assert.Equal("2", game.Sent("tavernWheel:claimTokenItem", claims)["type"].ToString());
            Assert.Equal("3", wheel.coinCount.text);
            Assert.False(free.bottomCliamBtn.isEnabled);
            free.OnCloseBtnClicked();

            // The pool's adjust button opens the picker on the saved picks (two of the first grade, one of the
            // second); the ward's booth gives its place to three 1-minute speed-ups, and the saved pool leads the
            // wheel's next draw to its first reward (two 5-minute speed-ups).
            wheel.AdjustRewardsPool();
            SelectRewardsPopup picker = UnityEngine.Object.FindObjectsOfType<SelectRewardsPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.True(game.Until(() => picker.confirmButton.isEnabled));
            RewardSelectionRender first = picker.gradeRenders[0];
            first.GetComponentsInChildren<BoothItemRender>().First(b => b.IsOccupied && b.Data.itemId == 20012).OnItemClicked();
            first.GetComponentsInChildren<RewardItemRender>().Single(r => r.Data.mainId == 24204).OnItemClicked();
            int saves = Count("tavernWheel:setRewards");
            picker.OnConfirmClick();
            Assert.Equal(new long[] { 24201, 24204, 24203 }, game.Sent("tavernWheel:setRewards", saves)["rewards"].AsArray().Select(r => (long)r));
            Assert.Equal(new long[] { 20002, 20001, 20003 }, wheel.RewardPoolItems.Select(r => r.Data.itemId));
            speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
            wheel.SpinOneTime();
            game.Sent("tavernWheel:draw", draws + 1);
            Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20002));
            Assert.True(game.Until(() => wheel.spin1Btn.isEnabled, 15));

            // Closed while the wheel turns and opened again, its spin buttons are back on.
            wheel.SpinOneTime();
            game.Sent("tavernWheel:draw", draws + 2);
            Assert.False(wheel.spin1Btn.isEnabled);
            wheel.OnCloseButtonPress();
            hud.OnRouletteButtonClicked();
            Assert.Same(wheel, UIManager.inst.GetDlg<RoulettePlayDlg>("Roulette/TurnableDlg"));
            Assert.True(wheel.spin1Btn.isEnabled);
        }
    }
}
