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
    /// Dragon emblems (enhance and smelt; the inlay is in
    /// HeroDragonTests) and Valhalla (the servant summon and the alliance celebration chests;
    /// opening the hall is in HallTowerRouletteTests; with it the Valhalla smelter and valor store, which go with
    /// its sacrifice ceremony),
    /// against the server stand-in.
    /// </summary>
    [Collection("Game")]
    public class DragonValhallaTests : IDisposable
    {
        private readonly GameFixture game;

        private readonly List<string> errors = new List<string>();

        public DragonValhallaTests(GameFixture game)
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

        /// <summary>No error or exception was logged (a callback that threw inside the frame loop).</summary>
        private void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n----\n", errors));

        private bool joinedHere;

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            BuildingController.UnselectBuilding();
            if (joinedHere)
            {
                AllianceTests.LeaveThroughHome(game);
                Assert.True(game.Until(() => PlayerData.inst.allianceId == 0));
                UIManager.inst.CloseDlg();
            }
            game.Frames(2);
        }

        /// <summary>Makes the player a member of the seed's open alliance through its join list (left again
        /// after the test through the alliance home).</summary>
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

        /// <summary>The hall of the player's alliance from the HUD's alliance button and the alliance home's Valhalla button.</summary>
        private ValhallaMainDlg OpenHall()
        {
            JoinAlliance();
            UIManager.inst.publicHUD.OnAllianceBtnPressed();
            int members = Count("Alliance:getAllianceMemberInfo");
            UIManager.inst.GetDlg<AllianceDlg>("Alliance/AllianceDlg").OnValhallaBtnPressed();
            game.Sent("Alliance:getAllianceMemberInfo", members);
            return UIManager.inst.GetDlg<ValhallaMainDlg>("Valhalla/ValhallaMainDlg");
        }

        /// <summary>The hall's celebration screen.</summary>
        private ValhallaAllianceCelebrationDlg OpenCelebration()
        {
            OpenHall().OnChestBtnClicked();
            return UIManager.inst.GetDlg<ValhallaAllianceCelebrationDlg>("Valhalla/ValhallaAllianceCelebrationDlg");
        }

        private int Count(string action) => game.Received(action).Count;

        private static string[] Rows(CelebrationRankPageContainer page) =>
            page.table.GetComponentsInChildren<CelebrationRankItemRender>().Select(r => r.playerName.text + " " + r.playerPoints.text).ToArray();

        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);

        private static long Essence => PlayerData.inst.userData.EmblemEssence;

        private static long Items(long itemId) => ItemBag.Instance.GetItemCount(itemId);

        /// <summary>The emblem screen as the dragon's skill setup opens it (first tab: the ice emblems of slot 0).</summary>
        private DragonEmblemComposeDialog OpenEmblems()
        {
            HeroDragonTests.Hatch(game);
            HeroDragonTests.LairButton("dragonSkill");
            UIManager.inst.GetDlg<DragonSkillDlg>("Dragon/DragonSkillDlg").DistributeSkill();
            UICamera.Click(UIManager.inst.GetDlg<DragonSkillConfigDialog>("Dragon/DragonSkillConfigDialog").ButtonGoToEmblem.gameObject);
            return UIManager.inst.GetDlg<DragonEmblemComposeDialog>("DragonEmblem/DragonEmblemComposeDialog");
        }

        [Fact]
        public void DragonEmblemIsEnhancedWithEssence()
        {
            DragonEmblemComposeDialog dlg = OpenEmblems();
            Assert.Equal(47011, dlg.content.current.componentData.EmblemID);
            Assert.True(dlg.content.buttonEnhance.gameObject.activeSelf);
            long essence = Essence;
            long ice1 = Items(46011);
            long ice2 = Items(46012);
            Assert.Equal(essence.ToString(), dlg.labelEssense.text);

            int before = Count("dragon:emblemStrengthen");
            UICamera.Click(dlg.content.buttonEnhance.gameObject);
            JsonObject args = game.Sent("dragon:emblemStrengthen", before);
            Assert.Equal(46011, (long)args["item_id"]);
            Assert.Equal(-1, (int)args["slot_id"]);
            Assert.Equal(essence - 10, Essence);
            Assert.Equal((essence - 10).ToString(), dlg.labelEssense.text);
            Assert.Equal(ice1 - 1, Items(46011));
            Assert.Equal(ice2 + 1, Items(46012));
            // The enhanced emblem stays selected; it is at the top level now.
            Assert.Equal(47012, dlg.content.current.componentData.EmblemID);
            Assert.True(dlg.content.labelEnhanceMax.gameObject.activeSelf);
            Assert.NotNull(Top<DragonEmblemEnhanceSuccessPopup>());
            NoErrors();
        }

        [Fact]
        public void DragonEmblemsAreSmeltedIntoEssence()
        {
            OpenEmblems().OnSmeltClick();
            DragonEmblemSmeltDialog dlg = UIManager.inst.GetDlg<DragonEmblemSmeltDialog>("DragonEmblem/DragonEmblemSmeltDlg");
            Assert.NotNull(dlg);
            Assert.False(Field<UIButton>(dlg, "_buttonSmelter").isEnabled);

            // One free ice emblem (5 essence) is picked.
            DragonEmblemSmeltPickSlot slot = dlg.GetComponentsInChildren<DragonEmblemSmeltPickSlot>().Single(s => Field<DragonEmblemInfo>(s, "_emblemInfo")?.itemID == 46011);
            slot.OnSlotClick();
            DragonEmblemSmeltPickPopup pick = Top<DragonEmblemSmeltPickPopup>();
            UIInput count = Field<UIInput>(pick, "_inputUseCount");
            UICamera.Click(count.gameObject);
            count.Insert("1");
            pick.OnInputChange();
            pick.OnItemUsePressed();
            Assert.Equal("x5", Field<UILabel>(dlg, "_labelSmelterValor").text);
            Assert.True(Field<UIButton>(dlg, "_buttonSmelter").isEnabled);

            long essence = Essence;
            long ice1 = Items(46011);
            int before = Count("dragon:emblemMelting");
            dlg.OnSmelterButtonClick();
            Top<MessageBoxWith2Buttons>().OnYesPressed();
            JsonObject args = game.Sent("dragon:emblemMelting", before);
            Assert.Equal(1, (long)args["items"]["46011"]);
            Assert.Equal(essence + 5, Essence);
            Assert.Equal(ice1 - 1, Items(46011));
            Assert.Empty(DragonEmblemManager.Instance.SmelterItemDict);
            Assert.False(Field<UIButton>(dlg, "_buttonSmelter").isEnabled);
            NoErrors();
        }

        [Fact]
        public void ValhallaSmelterTurnsGoodsIntoValorCoins()
        {
            // The hall's valor store; its get-more button on the valor coin tab opens the smelter.
            OpenHall().OpenHeroStore();
            ValhallaStoreDlg store = UIManager.inst.GetDlg<ValhallaStoreDlg>("Valhalla/ValhallaStoreDlg");
            Assert.NotNull(store);
            store.OnItemGetClick();
            ValhallaStoreSmelterDlg dlg = UIManager.inst.GetDlg<ValhallaStoreSmelterDlg>("Valhalla/ValhallaStoreSmelterDlg");
            Assert.False(Field<UIButton>(dlg, "_buttonSmelter").isEnabled);

            // Two of the three relics (10 valor coins each) are picked.
            dlg.GetComponentsInChildren<ValhallaStoreSmelterPickSlot>().Single().OnSlotClick();
            ValhallaStoreSmelterPickPopup pick = Top<ValhallaStoreSmelterPickPopup>();
            UIInput count = Field<UIInput>(pick, "_inputUseCount");
            UICamera.Click(count.gameObject);
            count.Insert("2");
            pick.OnInputChange();
            pick.OnItemUsePressed();
            Assert.Equal("x20", Field<UILabel>(dlg, "_labelSmelterValor").text);

            long coins = PlayerData.inst.userData.ValorCoin;
            long relics = Items(46101);
            int before = Count("AllianceStore:smeltingGoods");
            dlg.OnSmelterButtonClick();
            Assert.Equal(2, (long)game.Sent("AllianceStore:smeltingGoods", before)["goods"]["46101"]);
            Assert.Equal(coins + 20, PlayerData.inst.userData.ValorCoin);
            Assert.Equal(relics - 2, Items(46101));
            Assert.Empty(ValhallaPayload.Instance.SmelterItemDict);
            Assert.False(Field<UIButton>(dlg, "_buttonSmelter").isEnabled);
            NoErrors();
        }

        [Fact]
        public void ValorStoreIsStockedWithCrystalsByADukeAndItsStockBoughtWithValorCoins()
        {
            // The high lord has made the player a duke, who may stock the hall's valor store; nothing is
            // stocked yet.
            JoinAlliance();
            AllianceTests.GrantTitle(game, AllianceTitle.Duke);
            OpenHall().OpenHeroStore();
            ValhallaStoreDlg store = UIManager.inst.GetDlg<ValhallaStoreDlg>("Valhalla/ValhallaStoreDlg");
            UIButtonBar tabs = Field<UIButtonBar>(store, "_buttonBar");
            Assert.True(game.Until(() => Field<GameObject>(store, "_objNoShopItem").activeSelf));

            // The crystal tab offers the store's goods: a 5-minute speed-up for 100 of the alliance's 300
            // crystals. Its count starts at one; the plus button makes it two, which are stocked.
            tabs.OnClickHandler(tabs.buttons[2]);
            Assert.Equal(1, tabs.SelectedIndex);
            Assert.Equal("300", Field<UILabel>(store, "_labelItemCount").text);
            store.GetComponentsInChildren<ValhallaStorePickSlot>().Single().OnPickItemClick();
            ValhallaStorePurchasePopup stock = Top<ValhallaStorePurchasePopup>();
            // The slider starts at the count of one, as the input does (three are affordable).
            stock.OnSliderValueChanged();
            Assert.Equal("100", Field<UILabel>(stock, "_labelCoinCount").text);
            stock.OnInputChange();
            stock.OnSliderPlusBtnDown();
            game.Frames(1);
            stock.OnSliderPlusBtnUp();
            stock.OnSliderValueChanged();
            Assert.Equal("200", Field<UILabel>(stock, "_labelCoinCount").text);
            int adds = Count("AllianceStore:addItemToStore");
            stock.OnItemBuyPressed();
            JsonObject args = game.Sent("AllianceStore:addItemToStore", adds);
            Assert.Equal("hallvalor", args["store_type"].ToString());
            Assert.Equal(2, (long)args["quantity"]);
            Assert.Equal(100, PlayerData.inst.allianceData.SacrificeCrystal);
            Assert.Equal("100", Field<UILabel>(store, "_labelItemCount").text);
            Assert.Null(Top<ValhallaStorePurchasePopup>());

            // The coin tab lists the stocked speed-ups; one is bought for 50 valor coins.
            tabs.OnClickHandler(tabs.buttons[0]);
            ValhallaStoreBuySlot goods = null;
            Assert.True(game.Until(() => (goods = store.GetComponentsInChildren<ValhallaStoreBuySlot>().SingleOrDefault()) != null));
            long coins = PlayerData.inst.userData.ValorCoin;
            long speedups = Items(20002);
            goods.OnBuyItemClick();
            ValhallaStorePurchasePopup buy = Top<ValhallaStorePurchasePopup>();
            buy.OnInputChange();
            int buys = Count("AllianceStore:buyAllianceStoreItem");
            buy.OnItemBuyPressed();
            Assert.Equal(1, (long)game.Sent("AllianceStore:buyAllianceStoreItem", buys)["quantity"]);
            Assert.Equal(coins - 50, PlayerData.inst.userData.ValorCoin);
            Assert.Equal(speedups + 1, Items(20002));
            Assert.Equal(1, DBManager.inst.DB_AllianceStore.GetMyAllianceStoreDataListByType("hallvalor").Single().quantity);
            NoErrors();

            // The duke's title is handed back, for a player who stays in the alliance.
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            AllianceTests.GrantTitle(game, AllianceTitle.Vassal);
        }

        [Fact]
        public void ValhallaServantIsSummonedByAnR4MemberAndItsChestClaimedByAContributor()
        {
            JoinAlliance();
            // The high lord has made the player an R4; no servant is summoned this week yet.
            AllianceTests.GrantTitle(game, AllianceTitle.Duke);
            ValhallaAllianceCelebrationDlg dlg = OpenCelebration();
            Assert.True(PlayerData.inst.isAllianceR4Member);
            Assert.True(Field<GameObject>(dlg, "_objNoValhalla").activeSelf);

            dlg.OnValhallaSummonClick();
            ValhallaHeroSummonPopup popup = Top<ValhallaHeroSummonPopup>();
            ValhallaHeroSlotRender odin = popup.table.GetComponentsInChildren<ValhallaHeroSlotRender>().Single();
            Assert.Equal(2, odin.table.GetComponentsInChildren<ValhallaHeroSummonRewardItemRender>().Length);
            odin.OnHeroItemCliced();
            popup.OnSummonBtnClicked();
            int before = Count("AllianceHallvalor:summonServant");
            Top<MessageBoxWith2Buttons>().OnYesPressed();
            Assert.Equal(19501, (long)game.Sent("AllianceHallvalor:summonServant", before)["servant_id"]);
            Assert.Equal(19501, PlayerData.inst.allianceData.servantId);
            Assert.True(Field<GameObject>(dlg, "_objValhalla").activeSelf);
            Assert.Equal("alliance_servant_odin_name", Field<UILabel>(dlg, "_labelSummonedHero").text);
            Assert.Equal(2, dlg.GetComponentsInChildren<ValhallaCelebrationRewardSlot>().Length);
            Assert.Null(Top<ValhallaHeroSummonPopup>());

            // Its chests (150 celebration points; the player gave 15): step 1 (100 points, 10 of the
            // player's) is open, step 2 (200) is not.
            ValhallaCelebrationProgressSlot[] steps = dlg.GetComponentsInChildren<ValhallaCelebrationProgressSlot>();
            Assert.Equal(6, steps.Length);
            steps[1].OnRewardBoxClick();
            Assert.False(Field<UIButton>(Top<ValhallaAllianceCelebrationRewardPopup>(), "_buttonCollect").isEnabled);
            UIManager.inst.CloseAllPopup();
            steps[0].OnRewardBoxClick();
            ValhallaAllianceCelebrationRewardPopup chest = Top<ValhallaAllianceCelebrationRewardPopup>();
            Assert.True(Field<UIButton>(chest, "_buttonCollect").isEnabled);
            long items = Items(20002);
            before = Count("AllianceHallvalor:claimAllianceChest");
            chest.OnCollectRewardClick();
            Assert.Equal(1, (int)game.Sent("AllianceHallvalor:claimAllianceChest", before)["step_id"]);
            Assert.Equal(items + 2, Items(20002));
            Assert.True(ValhallaPayload.Instance.IsCelebrationRewardCollected(1));
            Assert.Null(Top<ValhallaAllianceCelebrationRewardPopup>());

            // The ranking button lists the members by the points they gave: this week's, then (its second
            // tab) all time's.
            before = Count("AllianceHallvalor:getCelebrationRank");
            dlg.OnValhallaCelebrationRankClick();
            ValhallaAllianceCelebrationRankPopup rank = Top<ValhallaAllianceCelebrationRankPopup>();
            Assert.Equal(1, (int)game.Sent("AllianceHallvalor:getCelebrationRank", before)["type"]);
            string me = PlayerData.inst.userData.userName;
            Assert.Equal(new[] { "Guild Leader 95", "Guild Knight 40", me + " 15" }, Rows(rank.weekRank));
            rank.buttonBar.OnClickHandler(rank.buttonBar.buttons[2]);
            Assert.Equal(2, (int)game.Sent("AllianceHallvalor:getCelebrationRank", before + 1)["type"]);
            Assert.Equal(new[] { "Guild Knight 520", "Guild Leader 300", me + " 15" }, Rows(rank.historyRank));
            Assert.False(rank.weekRank.gameObject.activeSelf);
            NoErrors();
        }
    }
}
