using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DB;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The store: gold and packages, month card and monthly specials, subscription, daily
    /// recharge packs, recharge rebate. Purchases go to the payment stand-in, which never pays.</summary>
    [Collection("Game")]
    public class StoreTests
    {
        private readonly GameFixture game;

        public StoreTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        /// <summary>The HUD's store badge offers the recommended package with its contents; from
        /// there the store lists the packages on sale and the gold offers; buying gold and buying a package
        /// (after the server's order) end unpaid, with nothing granted.</summary>
        [Fact]
        public void StoreListsOffersAndPurchasesEndUnpaid()
        {
            long gold = PlayerData.inst.userData.currency.gold;
            long bag = DBManager.inst.DB_Item.GetQuantity(20003);
            // The HUD's offer badge opens the recommended package, which leads on to the store.
            IAPHUD badge = Scene.HudEntry<IAPHUD>();
            Assert.True(badge.m_RootNode.activeSelf);
            badge.OnIAPStoreClicked();
            IAPRecommendedPackageDialog offer = UIManager.inst.GetDlg<IAPRecommendedPackageDialog>("IAP/IAPRecommendedPackageDialog");
            Assert.True(offer.m_morebtn.activeSelf);
            Assert.Equal("package_gold_chest", IAPStorePackagePayload.Instance.RecommendedPackage.id);
            Assert.NotEmpty(offer.m_Grid.GetComponentsInChildren<IAPStoreContentRenderer>());
            offer.OnCheckOtherPackage();
            IAPStoreDialog store = UIManager.inst.GetDlg<IAPStoreDialog>(UIManager.DialogType.IAPStoreDialog);
            IAPStoreGoldRenderer[] golds = store.m_Table.GetComponentsInChildren<IAPStoreGoldRenderer>();
            IAPStorePackageRenderer[] packages = store.m_Table.GetComponentsInChildren<IAPStorePackageRenderer>();
            Assert.Equal(2, golds.Length);
            Assert.Equal(new[] { "package_gold_chest", "package_starter" }, packages.Select(p => p.Package.id).OrderBy(id => id));
            IAPStorePackageRenderer package = packages.Single(p => p.Package.id == "package_starter");
            Assert.Equal(Utils.FormatThousands(gold.ToString()), store.m_GoldCount.text);

            golds[0].OnBuy();
            game.Frames(5);
            Assert.Null(GameObject.Find("ManualBlocker"));
            Assert.Equal(gold, PlayerData.inst.userData.currency.gold);

            int before = game.Received("player:validateAndCreateOrder").Count;
            package.m_Panel.OnBuy();
            JsonObject order = game.Sent("player:validateAndCreateOrder", before);
            Assert.Equal("package_starter", (string)order["package_id"]);
            Assert.Equal("group_starter", (string)order["group_id"]);
            Assert.All(game.Server.Handlers.State.Section("orders").Select(o => o.Value), o => Assert.False((bool)o["paid"]));
            Assert.Null(GameObject.Find("ManualBlocker"));
            Assert.Equal(gold, PlayerData.inst.userData.currency.gold);
            Assert.Equal(bag, DBManager.inst.DB_Item.GetQuantity(20003));
            UIManager.inst.CloseDlg();
        }

        /// <summary>The month card runs: the dock's tap collects its award of the day, once (its
        /// item lands); the store's button opens the monthly specials, which list only this month's deal.</summary>
        [Fact]
        public void MonthCardAwardIsCollectedOnceAndTheStoreOpensTheMonthlySpecials()
        {
            // The dock's tap, then its circle's month card button.
            System.Action dock = () =>
            {
                UICamera.Click(CitadelSystem.inst.GetBuildingByType("dock").gameObject);
                UICamera.Click(CityTouchCircle.Instance.GetComponentsInChildren<CityTouchCircleBtn>(true).First(b => b.mPara != null && b.mPara.titleid == "id_daily_delivery" && b.gameObject.activeInHierarchy).gameObject);
            };
            long bag = DBManager.inst.DB_Item.GetQuantity(20003);
            int before = game.Received("Player:monthCardRewards").Count;
            dock();
            game.Sent("Player:monthCardRewards", before);
            Assert.True(NetServerTime.inst.IsToday(DBManager.inst.DB_MonthCard.Get(PlayerData.inst.uid).last_award_time));
            Assert.Equal(bag + 1, DBManager.inst.DB_Item.GetQuantity(20003));
            UIManager.inst.CloseAllPopup();
            dock();
            game.Frames(5);
            Assert.Equal(before + 1, game.Received("Player:monthCardRewards").Count);
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();

            // The store from the bag's get-more-gold button.
            UIManager.inst.publicHUD.OnBagBtnPressed();
            UIManager.inst.GetDlg<ItemStoreAndShopDlg>("ItemStore/ItemStoreDlg").OnAddGoldHandler();
            UIManager.inst.GetDlg<IAPStoreDialog>(UIManager.DialogType.IAPStoreDialog).OnMonthlySpecialClicked();
            IAPStoreMonthlySpecialDlg monthly = UIManager.inst.GetDlg<IAPStoreMonthlySpecialDlg>("IAP/IAPStoreMonthlySpecialDlg");
            Assert.Equal(new[] { "package_starter" }, monthly.m_Table.GetComponentsInChildren<IAPStorePackageRenderer>().Select(r => r.Package.id));
            Assert.False(monthly.noPackage.gameObject.activeSelf);
            UIManager.inst.CloseDlg();
        }

        /// <summary>The dock's month card board (its prefab's button) offers the subscription once
        /// the month card's award of the day is collected (a first tap collects it): the offer (daily rewards)
        /// and the state the server keeps; subscribing ends unpaid, and without a running subscription
        /// nothing is collected; a subscription the store takes paid runs and brings its rewards once a day.</summary>
        [Fact]
        public void SubscriptionEndsUnpaidUnlessTheStoreTakesItsPayment()
        {
            BuildingControllerDock dock = (BuildingControllerDock)CitadelSystem.inst.GetBuildingByType("dock");
            MonthCardData card = DBManager.inst.DB_MonthCard.Get(PlayerData.inst.uid);
            JsonObject kept = game.Server.Handlers.State.Table("user_card").OfType<JsonObject>().Single(c => (long)c["uid"] == PlayerData.inst.uid);
            long awarded = card.last_award_time, keptAwarded = (long)kept["last_award_time"];
            try
            {
                if (!NetServerTime.inst.IsToday(card.last_award_time))
                {
                    int awards = game.Received("Player:monthCardRewards").Count;
                    dock.OpenMonthCard();
                    game.Sent("Player:monthCardRewards", awards);
                }
                int states = game.Received("player:getSubscriptionState").Count;
                dock.OpenMonthCard();
                game.Sent("player:getSubscriptionState", states);
                SubscriptionPopup popup = Object.FindObjectOfType<SubscriptionPopup>();
                Assert.True(popup.inactiveGroup.activeSelf);
                Assert.False(popup.activeGroup.activeSelf);
                Assert.Equal(2, popup.itemTable.GetChildList().Count);

                popup.subscribeButton.SendMessage("OnClick");
                game.Frames(5);
                Assert.False(SubscriptionSystem.Instance.IsActive());
                Assert.Null(GameObject.Find("ManualBlocker"));

                int before = game.Received("player:subscriptionRewards").Count;
                popup.collectBtn.SendMessage("OnClick");
                game.Frames(5);
                Assert.Equal(before, game.Received("player:subscriptionRewards").Count);

                // The store, once it knows its products, takes the subscription paid (both the test's own
                // calls): the dock's tap opens it running, and its rewards of the day are collected once.
                Funplus.FunplusPayment store = Funplus.FunplusPayment.Instance;
                store.ProductsFetchedForTest(new List<Funplus.FunplusProduct> { new Funplus.FunplusProduct("pay_999", 4990000, "USD", "$4.99") });
                popup.subscribeButton.SendMessage("OnClick");
                game.Frames(5);
                Assert.Equal("pay_999", store.LastProductId);
                store.PurchasePaidForTest(store.LastProductId, store.LastThroughCargo);
                UIManager.inst.CloseAllPopup();
                states = game.Received("player:getSubscriptionState").Count;
                dock.OpenMonthCard();
                game.Sent("player:getSubscriptionState", states);
                popup = Object.FindObjectOfType<SubscriptionPopup>();
                Assert.True(popup.activeGroup.activeSelf);
                Assert.True(SubscriptionSystem.Instance.CanCollect());
                long bag = DBManager.inst.DB_Item.GetQuantity(20011);
                popup.collectBtn.SendMessage("OnClick");
                game.Sent("player:subscriptionRewards", before);
                Assert.Equal(bag + 2, DBManager.inst.DB_Item.GetQuantity(20011));
                Assert.False(SubscriptionSystem.Instance.CanCollect());
                Assert.False(popup.collectBtn.isEnabled);
            }
            finally
            {
                // The month card's award as it was (the month card's own test collects it).
                card.last_award_time = awarded;
                kept["last_award_time"] = keptAwarded;
                UIManager.inst.CloseAllPopup();
            }
        }

        /// <summary>The daily recharge packs from the HUD badge: their discounts and how many
        /// are left today (a pack bought out is shut); buying one ends unpaid and the count stays.</summary>
        [Fact]
        public void DailyRechargePacksShowWhatIsLeftAndBuyingEndsUnpaid()
        {
            IAPDailyRechargeHUD badge = Scene.HudEntry<IAPDailyRechargeHUD>();
            Assert.True(badge.m_RootNode.activeSelf);
            badge.OnIAPDailyRechargeBtnPressed();
            IAPDailyRechargePopup popup = Object.FindObjectOfType<IAPDailyRechargePopup>();
            Assert.True(game.Until(() => popup.discountArrary[0].text.Length > 0));
            Assert.Equal(new[] { "20%", "30%" }, popup.discountArrary.Select(l => l.text));
            Assert.True(popup.buyButtons[0].isEnabled);
            Assert.False(popup.buyButtons[1].isEnabled);
            Assert.True(popup.buyButtons[1].transform.FindChild("Complete").gameObject.activeSelf);

            int before = game.Received("DailyPackage:getStatusOfToday").Count;
            popup.OnPurchaseBtnClicked(popup.buyButtons[0].gameObject);
            game.Sent("DailyPackage:getStatusOfToday", before);
            Assert.Null(GameObject.Find("ManualBlocker"));
            Assert.False(IAPDailyRechargePackagePayload.Instance.PurchasedPackageState.BoughtPackagesDic.ContainsKey(776001));
            Assert.True(popup.buyButtons[0].isEnabled);
            UIManager.inst.CloseAllPopup();
        }

        /// <summary>The recharge rebate from its HUD badge: the tier the player's payments reach
        /// is collected once (its items land), a tier out of reach sends the player to the store.</summary>
        [Fact]
        public void RechargeRebateCollectsReachedTiersOnly()
        {
            Assert.True(RebateByRechargePayload.Instance.CanShowRebateHUD);
            Assert.Equal(1, RebateByRechargePayload.Instance.CanCollectTotalCount);
            RebateHUD badge = Scene.HudEntry<RebateHUD>();
            // The badge shows itself on the second's tick.
            Assert.True(game.Until(() => badge.rootNode.activeSelf, 2));
            badge.OnRebateBtnPressed();
            RebateByRechargeDlg dlg = UIManager.inst.GetDlg<RebateByRechargeDlg>("Rebate/RebateByRechargeDlg");
            RebateRewardsSlotItemRenderer[] tiers = dlg.table.GetComponentsInChildren<RebateRewardsSlotItemRenderer>().Where(r => r.gameObject.activeSelf).ToArray();
            Assert.Equal(2, tiers.Length);
            RebateRewardsSlotItemRenderer reached = tiers.Single(t => t.collectBtn.gameObject.activeSelf);
            RebateRewardsSlotItemRenderer far = tiers.Single(t => t.rechargeBtn.gameObject.activeSelf);

            long bag = DBManager.inst.DB_Item.GetQuantity(20001);
            int before = game.Received("PaymentReturn:gainPaymentReturnRewards").Count;
            reached.OnCollectBtnPressed();
            Assert.Equal(1, (long)game.Sent("PaymentReturn:gainPaymentReturnRewards", before)["step"]);
            Assert.True(reached.collectedBtn.gameObject.activeSelf);
            Assert.False(reached.collectBtn.gameObject.activeSelf);
            Assert.True(RebateByRechargePayload.Instance.RebateRewardsList.Single(r => r.Step == 1).Rebated);
            Assert.Equal(0, RebateByRechargePayload.Instance.CanCollectTotalCount);
            Assert.Equal(bag + 2, DBManager.inst.DB_Item.GetQuantity(20001));

            far.OnRechargeBtnPressed();
            Assert.True(UIManager.inst.IsTheCurrentDialog(UIManager.DialogType.IAPStoreDialog));
            UIManager.inst.CloseDlg();
        }
    }
}
