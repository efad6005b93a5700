using System.Linq;
using System.Text.Json.Nodes;
using DB;
using GameServerStandIn;
using UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Lord: equipment (forge and collect, instant forge, dismantle, enhance; the dragon knight's forge, collect and equip), the forge's steel items and gems (refine, destroy a set gem, the handbook).
    /// The tests use the seeded gear (the sword, a spare piece to dismantle, a piece with a set gem), steel
    /// and gems; the steel spent is got back with the forge's steel items.
    /// </summary>
    [Collection("Game")]
    public class LordForgingTests
    {
        private readonly GameFixture game;

        public LordForgingTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        private GameState State => game.Server.Handlers.State;

        private static long Num(JsonNode node) => node == null ? 0 : long.Parse(node.ToString());

        private void CloseAll()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            BuildingController.UnselectBuilding();
            game.Frames(2);
        }

        /// <summary>
        /// The forge's "get more steel" (the steel row of its forge screen): its steel items are used
        /// until the lord has the steel it had; each gives its 10, kept by the server.
        /// </summary>
        private void GetSteelBack(long steel)
        {
            CloseAll();
            while (PlayerData.inst.userData.currency.steel < steel)
            {
                long had = PlayerData.inst.userData.currency.steel, items = ItemBag.Instance.GetItemCount(20015);
                Scene.TapAndPress("forge", "forge");
                UICompnent.RequireComponent require = UIManager.inst.GetDlg<EquipmentForgeDlg>("Equipment/EquipmentForgeDlg").content.info.require;
                UICamera.Click(require.grid.GetComponentsInChildren<ConstructionRequirementBtn>().Single(b => b.mIcon.mainTexture.name == "steel_icon").mGetMoreBtn);
                ShortCutItemRenderer row = UIManager.inst.GetDlg<SteelItemsDlg>("Equipment/SteelItemsDlg").grid.GetComponentsInChildren<ShortCutItemRenderer>().Single(r => r.gameObject.activeSelf);
                int sent = game.Received("Item:useConsumableItem").Count;
                row.OnUseItem();
                UnityEngine.Object.FindObjectOfType<ItemUseOrBuyPopup>()?.OnActionPressed();
                Assert.Equal(20015, Num(game.Sent("Item:useConsumableItem", sent)["item_id"]));
                Assert.Equal(items - 1, ItemBag.Instance.GetItemCount(20015));
                Assert.Equal(had + 10, PlayerData.inst.userData.currency.steel);
                Assert.Equal(had + 10, Num(State.Table("user_info").OfType<JsonObject>().First(u => Num(u["uid"]) == 1001)["steel"]));
                CloseAll();
            }
        }

        [Fact]
        public void ForgingAScrollMakesItsGearToCollectWhenTheJobEnds()
        {
            long steel = PlayerData.inst.userData.currency.steel, scrolls = ItemBag.Instance.GetItemCount(47201);
            long bagMax = DBManager.inst.GetInventory(BagType.Hero).GetMyItemList().Select(i => i.itemId).DefaultIfEmpty(0).Max();
            try
            {
                // The forge's "forge" circle button; its first tab lists the owned scrolls, the first picked.
                Scene.TapAndPress("forge", "forge");
                var dlg = UIManager.inst.GetDlg<EquipmentForgeDlg>("Equipment/EquipmentForgeDlg");
                EquipmentForgeBottom bottom = dlg.content.info.bottom;
                Assert.True(bottom.normalBtn.gameObject.activeSelf);
                int sent = game.Received("Blacksmith:forge").Count;
                bottom.normalBtn.onClick.ForEach(d => d.Execute());
                var args = game.Sent("Blacksmith:forge", sent);
                Assert.Equal(120001, Num(args["scroll_id"]));
                Assert.Equal(9, Num(args["building_id"]));
                Assert.False(UIManager.inst.IsDlgExist("Equipment/EquipmentForgeDlg"));
                Assert.Equal(scrolls - 1, ItemBag.Instance.GetItemCount(47201));
                Assert.Equal(steel - 10, PlayerData.inst.userData.currency.steel);
                // The forge job runs on the forge; its gear can be collected once it is over.
                JobHandle job = JobManager.Instance.GetJob(CityManager.inst.GetBuildingFromID(9).mTrainingJobID);
                Assert.Equal(JobEvent.JOB_FORGE, job.GetJobEvent());
                long end = Num(State.Table("job").OfType<JsonObject>().Single(j => Num(j["job_id"]) == job.GetJobID())["time_end"]);
                Assert.True(game.Until(() => job.IsFinished() && System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= end, 5));

                // The next exchange (the profile's titles) brings the gear waiting in the forge: its bubble collects it.
                sent = game.Received("player:getLordTitles").Count;
                UIManager.inst.publicHUD.OnAvatarBtnPressed();
                game.Sent("player:getLordTitles", sent);
                CloseAll();
                CollectionUI bubble = CitadelSystem.inst.GetForge().GetComponentInChildren<CollectionUI>();
                sent = game.Received("Blacksmith:collect").Count;
                UICamera.Click(bubble.gameObject);
                Assert.Equal(9, Num(game.Sent("Blacksmith:collect", sent)["building_id"]));
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<EquipmentForgeSuccessfullyPopup>());
                Assert.Null(CitadelSystem.inst.GetForge().GetComponentInChildren<CollectionUI>());
                Assert.Null(JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_FORGE));
                InventoryItemData gear = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(bagMax + 1);
                Assert.Equal(130001, gear.internalId);

                // The forge's "get more steel" gives the steel spent back with a steel item.
                GetSteelBack(steel);
                Assert.Equal(steel, PlayerData.inst.userData.currency.steel);
            }
            finally
            {
                GetSteelBack(steel);
            }
        }

        [Fact]
        public void AnInstantForgeGivesTheGearAtOnceForGold()
        {
            long steel = PlayerData.inst.userData.currency.steel, gold = PlayerData.inst.hostPlayer.Currency, scrolls = ItemBag.Instance.GetItemCount(47201);
            long bagMax = DBManager.inst.GetInventory(BagType.Hero).GetMyItemList().Select(i => i.itemId).DefaultIfEmpty(0).Max();
            try
            {
                // The forge's "forge" circle button, the scroll picked: its instant button asks to confirm the gold.
                Scene.TapAndPress("forge", "forge");
                EquipmentForgeBottom bottom = UIManager.inst.GetDlg<EquipmentForgeDlg>("Equipment/EquipmentForgeDlg").content.info.bottom;
                Assert.True(bottom.instantBtn.gameObject.activeSelf);
                bottom.instantBtn.onClick.ForEach(d => d.Execute());
                int sent = game.Received("Blacksmith:forge").Count;
                UnityEngine.Object.FindObjectsOfType<GoldConsumePopup>().Last(p => p.gameObject.activeInHierarchy).OnConfirmPressed();
                var args = game.Sent("Blacksmith:forge", sent);
                Assert.Equal("true", args["instant"].ToString());
                // The forge's 1 second at 60 seconds a gold costs 1 gold, with the scroll and the steel.
                Assert.Equal(1, Num(args["gold"]));
                Assert.Equal(gold - 1, PlayerData.inst.hostPlayer.Currency);
                Assert.Equal(scrolls - 1, ItemBag.Instance.GetItemCount(47201));
                Assert.Equal(steel - 10, PlayerData.inst.userData.currency.steel);
                // No job: the gear is in the bag at once, shown by the success popup.
                Assert.Null(JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_FORGE));
                InventoryItemData gear = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(bagMax + 1);
                Assert.Equal(130001, gear.internalId);
                Assert.Equal(gear.itemId, UnityEngine.Object.FindObjectOfType<EquipmentForgeSuccessfullyPopup>().equipComponent.componentData.itemId);
            }
            finally
            {
                GetSteelBack(steel);
            }
        }

        [Fact]
        public void CombiningScrollChipsGivesTheirScroll()
        {
            long chips = ItemBag.Instance.GetItemCount(47401), scrolls = ItemBag.Instance.GetItemCount(47201);
            // Ten chips make a scroll: the forge floats its button, which opens the circle with the armory highlighted.
            UICamera.Click(CitadelSystem.inst.GetForge().GetComponentInChildren<CollectionForgeUI>().gameObject);
            CityTouchCircleBtn armory = CityTouchCircle.Instance.GetComponentsInChildren<CityTouchCircleBtn>()
                .First(b => b.mPara != null && b.mPara.titleid == "id_armory");
            Assert.True(armory.mPara.needEffect);
            UICamera.Click(armory.gameObject);
            // The armory opens on its chips tab, the chip picked: its combine button.
            ScrollChipContent content = UIManager.inst.GetDlg<EquipmentTreasuryDlg>("Equipment/EquipmentTreasuryDlg").scrollChipContent;
            Assert.True(content.synthesizeBtn.isEnabled);
            int sent = game.Received("Blacksmith:combineScroll").Count;
            content.OnSynthesizeClick();
            var args = game.Sent("Blacksmith:combineScroll", sent);
            Assert.Equal(140001, Num(args["chip_id"]));
            Assert.Equal(1, Num(args["amount"]));
            Assert.Equal(chips - 10, ItemBag.Instance.GetItemCount(47401));
            Assert.Equal(scrolls + 1, ItemBag.Instance.GetItemCount(47201));
            Assert.Equal(120001, UnityEngine.Object.FindObjectOfType<ScrollChipSynthesizeSuccessfullyPopup>().scrollComponent.scrollInfo.internalId);
            Assert.Null(CitadelSystem.inst.GetForge().GetComponentInChildren<CollectionForgeUI>());
            CloseAll();
        }

        [Fact]
        public void TheArmorySellsAScrollForItsWood()
        {
            long scrolls = ItemBag.Instance.GetItemCount(47201);
            double wood = (double)State.Table("user_city")[0]["resources"]["wood"];
            // The forge's armory button, its scrolls tab: the scroll picked, sell, and sell one.
            Scene.TapAndPress("forge", "armory");
            var armory = UIManager.inst.GetDlg<EquipmentTreasuryDlg>("Equipment/EquipmentTreasuryDlg");
            // Each tab is a pair of buttons: the scrolls tab's first.
            armory.tabBar.bar.OnClickHandler(armory.tabBar.bar.buttons[2]);
            armory.scrollContent.OnSellClick();
            SellScrollPopup sell = UnityEngine.Object.FindObjectOfType<SellScrollPopup>();
            Assert.Equal("100", sell.woodLabel.text);
            int sent = game.Received("Blacksmith:sellItem").Count;
            sell.OnSellClick();
            var args = game.Sent("Blacksmith:sellItem", sent);
            Assert.Equal(120001, Num(args["item_id"]));
            Assert.Equal(1, Num(args["amount"]));
            Assert.Equal(scrolls - 1, ItemBag.Instance.GetItemCount(47201));
            Assert.Equal(wood + 100, (double)State.Table("user_city")[0]["resources"]["wood"]);
            Assert.Null(UnityEngine.Object.FindObjectOfType<SellScrollPopup>());
            CloseAll();
        }

        [Fact]
        public void TheDragonKnightForgesCollectsAndWearsItsGear()
        {
            HeroDragonTests.SummonKnight(game);
            long steel = PlayerData.inst.userData.currency.steel;
            DragonKnightData knight = PlayerData.inst.dragonKnightData;
            try
            {
                // The knight's chamber's "dk_forge" circle button: its owned scroll is picked.
                Scene.TapAndPress("dragon_knight_chamber", "dk_forge");
                var dlg = UIManager.inst.GetDlg<EquipmentForgeDlg>("Equipment/DragonKnightEquipmentForgeDialog");
                int sent = game.Received("dragonKnight:forge").Count;
                dlg.content.info.bottom.normalBtn.onClick.ForEach(d => d.Execute());
                Assert.Equal(140201, Num(game.Sent("dragonKnight:forge", sent)["scroll_id"]));
                Assert.Equal(0, ItemBag.Instance.GetItemCount(48201));
                Assert.Equal(steel - 10, PlayerData.inst.userData.currency.steel);
                JobHandle job = JobManager.Instance.GetJob(knight.ForgeJobId);
                Assert.Equal(JobEvent.JOB_DK_FORGE, job.GetJobEvent());
                long end = Num(State.Table("job").OfType<JsonObject>().Single(j => Num(j["job_id"]) == job.GetJobID())["time_end"]);
                Assert.True(game.Until(() => job.IsFinished() && System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= end, 5));

                // The next exchange tells the forge job over: the chamber's bubble collects the gear, and its popup equips it.
                sent = game.Received("player:getLordTitles").Count;
                UIManager.inst.publicHUD.OnAvatarBtnPressed();
                game.Sent("player:getLordTitles", sent);
                CloseAll();
                BuildingController chamber = CitadelSystem.inst.GetBuildingByType("dragon_knight_chamber");
                sent = game.Received("dragonKnight:collectEquip").Count;
                UICamera.Click(chamber.GetComponentInChildren<CollectionUI>().gameObject);
                game.Sent("dragonKnight:collectEquip", sent);
                InventoryItemData gear = DBManager.inst.GetInventory(BagType.DragonKnight).GetMyItemList().Single();
                Assert.Equal(140001, gear.internalId);
                Assert.Empty(knight.UncollectedEquipments);
                Assert.Null(chamber.GetComponentInChildren<CollectionUI>());
                sent = game.Received("dragonKnight:equip").Count;
                UnityEngine.Object.FindObjectOfType<EquipmentForgeSuccessfullyPopup>().euipBtn.onClick.ForEach(d => d.Execute());
                Assert.Equal(gear.itemId, Num(game.Sent("dragonKnight:equip", sent)["item_id"]));
                Assert.True(gear.isEquipped);
                Assert.Equal(gear.itemId, knight.equipments.GetSlotEquipID(gear.equipment.type));
            }
            finally
            {
                GetSteelBack(steel);
            }
        }

        [Fact]
        public void DismantlingGearGivesItsSteelBack()
        {
            long steel = PlayerData.inst.userData.currency.steel;
            // The armory's equipment tab, the spare piece picked: its dismantle button.
            EquipmentContent content = LordEquipmentTests.OpenArmory(2).equipmentContent;
            UICamera.Click(content.grid.GetComponentsInChildren<EquipmentRender>().First(r => r.componentData.itemId == 2).gameObject);
            content.OnDecomposeBtnClick();
            var popup = UnityEngine.Object.FindObjectOfType<EquipmentDecomposePopup>();
            int sent = game.Received("Blacksmith:disassemble").Count;
            popup.OnDecomposeBtnClick();
            Assert.Equal(2, Num(game.Sent("Blacksmith:disassemble", sent)["item_id"]));
            Assert.Null(DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(2));
            Assert.DoesNotContain(2L, content.grid.GetComponentsInChildren<EquipmentRender>().Select(r => r.componentData.itemId));
            Assert.Equal(steel + 10, PlayerData.inst.userData.currency.steel);
            Assert.True(UIManager.inst.IsPopupClear);
            CloseAll();
        }

        [Fact]
        public void EnhancingGearBuysTheSteelItLacksWithGold()
        {
            long steel = PlayerData.inst.userData.currency.steel, gold = PlayerData.inst.hostPlayer.Currency;
            try
            {
                // The forge's "enhance" circle button picks the first gear, the sword; its level 1 costs
                // 20 steel, more than the lord has.
                Scene.TapAndPress("forge", "enhance");
                var dlg = UIManager.inst.GetDlg<EquipmentEnhanceDlg>("Equipment/EquipmentEnhanceDlg");
                Assert.True(dlg.enhanceBtn.gameObject.activeSelf);
                Assert.True(steel < 20);
                dlg.enhanceBtn.onClick.ForEach(d => d.Execute());
                // The lack is offered for gold; buying it enhances with the steel there is.
                int sent = game.Received("Blacksmith:enhance").Count;
                UnityEngine.Object.FindObjectsOfType<BuildingResPopUp>().Last(p => p.gameObject.activeInHierarchy).OnBuyPressed();
                var args = game.Sent("Blacksmith:enhance", sent);
                Assert.Equal(1, Num(args["item_id"]));
                long price = Num(args["gold"]);
                Assert.True(price > 0);
                Assert.Equal(1, DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(1).enhanced);
                Assert.Equal(0, PlayerData.inst.userData.currency.steel);
                Assert.Equal(gold - price, PlayerData.inst.hostPlayer.Currency);
                // Level 1 is the sword's last: the dialog says so instead of offering another.
                Assert.True(dlg.maxEnhanceLabel.gameObject.activeSelf);
            }
            finally
            {
                // The other tests find the seeded steel again.
                GetSteelBack(steel);
            }
        }

        [Fact]
        public void RefiningAGemFeedsAnotherToIt()
        {
            // The armory's gem tab: the gem picked first is refined, and another free gem is fed to it.
            LordEquipmentTests.OpenArmory(3).gemContent.OnEatGemsClicked();
            var dlg = UIManager.inst.GetDlg<EquipmentGemRefineDlg>("Gem/EquipmentGemRefineDlg");
            GemEnhanceComponent food = dlg._Grid.GetComponentsInChildren<GemEnhanceComponent>(true).First(c => c.gameObject.activeSelf);
            long foodId = food.gemData.ID;
            food.Select = true;
            food.OnToggleChanged();
            dlg.OnEnhanceConfirmClick();
            var confirm = UnityEngine.Object.FindObjectsOfType<GemEnhanceConfirmPopup>().Last(p => p.gameObject.activeInHierarchy);
            int sent = game.Received("UserGem:upgradeMainGem").Count;
            confirm.OnConfirmBtnClick();
            var args = game.Sent("UserGem:upgradeMainGem", sent);
            long mainId = Num(args["id"]);
            Assert.NotEqual(foodId, mainId);
            Assert.Equal(1, Num(args["ate_ids"][foodId.ToString()]));
            // The eaten gem is gone; its exp_contain (10) went to the refined one.
            Assert.Null(DBManager.inst.DB_Gems.Get(foodId));
            Assert.Equal(10, DBManager.inst.DB_Gems.Get(mainId).Exp);
            Assert.True(UIManager.inst.IsPopupClear);
            CloseAll();
        }

        [Fact]
        public void TheGemHandbookListsTheGemsByCategoryAtTheirHighestLevel()
        {
            // The armory's gem tab shows the handbook button; the handbook groups the lord's gems by
            // category, each kind at its highest level, and shows the first one picked.
            EquipmentTreasuryDlg armory = LordEquipmentTests.OpenArmory(3);
            Assert.True(armory.gemHandbookBtn.gameObject.activeSelf);
            armory.OnGemHandbookBtnClicked();
            var popup = UnityEngine.Object.FindObjectOfType<EquipmentGemHandbookPopup>();
            GemCategoryGroupRender group = popup.gemhandbookContent.table.GetComponentsInChildren<GemCategoryGroupRender>().Single();
            Assert.Equal(ConfigManager.inst.DB_GemHandbookSort.GetDatas(GemConstant.SlotType.lord).Single().LocName, group.groupName.text);
            Assert.Equal(150002, group.GetCompnents().Single().gemConfigInfo.internalId);
            Assert.True(group.detailedInfoRender.gameObject.activeSelf);
            Assert.Equal(ConfigManager.inst.DB_Items.GetItem(47102).LocName, group.detailedInfoRender.gemName.text);
            CloseAll();
        }

        [Fact]
        public void DestroyingASetGemEmptiesItsSlot()
        {
            InventoryItemData gear = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(4);
            Assert.Contains(2L, gear.inlaidGems.gemIds);
            // The armory's equipment tab, the piece with the set gem picked: its gem's slot shows the gem.
            EquipmentContent content = LordEquipmentTests.OpenArmory(2).equipmentContent;
            UICamera.Click(content.grid.GetComponentsInChildren<EquipmentRender>().First(r => r.componentData.itemId == 4).gameObject);
            game.Frames(2);
            UICamera.Click(content.info.GetComponentsInChildren<EquipmentGemItem>().Last().GetComponentsInChildren<UIEventListener>()[0].gameObject);
            var popup = UnityEngine.Object.FindObjectOfType<EquipmentGemRemovePopup>();
            popup.OnDestroyPressed();
            int sent = game.Received("UserGem:destroyGem").Count;
            // The confirmation box's "confirm" (its left button).
            UnityEngine.Object.FindObjectsOfType<ChooseConfirmationBox>().Last(b => b.gameObject.activeInHierarchy).OnLeftButtonPressed();
            var args = game.Sent("UserGem:destroyGem", sent);
            Assert.Equal(4, Num(args["inventory_id"]));
            Assert.Equal(0, Num(args["slot_id"]));
            Assert.Null(DBManager.inst.DB_Gems.Get(2));
            Assert.DoesNotContain(2L, gear.inlaidGems.gemIds);
            Assert.True(UIManager.inst.IsPopupClear);
            CloseAll();
        }
    }
}
