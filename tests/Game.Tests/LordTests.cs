/*
 * Drives the lord, item and shop screens through their own button handlers, then checks what each
 * action caused: the request the client sent, the client's local tables and, where it matters, the
 * state the test server stores. Before each action a test counts the requests of that kind already
 * received and passes that count to game.Sent, so the arguments it reads belong to the request the
 * action caused. A later request of the same kind in the same test passes that count plus the
 * number already made. xUnit builds a new instance for each test, so the constructor's Fresh call
 * runs before every one, and the tests in the "Game" collection share one GameFixture and run one
 * at a time. Most tests end with CloseAll, so the next test finds no dialog, popup or selected
 * building left open.
 */
using System.Collections.Generic;
using System.Linq;
using DB;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Lord development, items and shops: research, talents (the HUD bar's active talent), profile,
    /// lord titles, achievements, boosts, VIP, bag, gold shop,
    /// common-config stores, magic store, resource items, treasure maps; and the shipped config data.
    /// </summary>
    [Collection("Game")]
    public class LordTests
    {
        /// <summary>
        /// The shared fixture. It sends taps and frames, waits on conditions, and reads both the
        /// recorded requests and the server's stored tables.
        /// </summary>
        private readonly GameFixture game;

        /// <summary>
        /// xUnit passes the collection's single fixture to every test instance, so state the server
        /// keeps carries over from one test to the next unless Fresh resets it.
        /// </summary>
        public LordTests(GameFixture game)
        {
            this.game = game;
            // Runs once per test because a new instance is built for each test method.
            game.Fresh();
        }

        /// <summary>
        /// Reads the owned quantity of an item from the client's item table, not from the server.
        /// The result changes only after the client has applied the server's reply.
        /// </summary>
        private static long Count(long itemId)
        {
            return DBManager.inst.DB_Item.GetQuantity(itemId);
        }

        /// <summary>The HUD's bag button.</summary>
        private static ItemStoreAndShopDlg OpenBag()
        {
            UIManager.inst.publicHUD.OnBagBtnPressed();
            // The bag and the shop are two tabs of the same dialog, found under this path. Callers
            // choose the tab through buttonBar.
            return UIManager.inst.GetDlg<ItemStoreAndShopDlg>("ItemStore/ItemStoreDlg");
        }

        /// <summary>The bag's use button for an owned item: its first tab, the item selected.</summary>
        private static void UseFromBag(long itemId)
        {
            var bag = OpenBag();
            // The first tab lists the owned items. Changing tabs through the handler refreshes the
            // item list before any renderer is searched.
            bag.buttonBar.OnClickHandler(bag.buttonBar.buttons[0]);
            // Only active renderers count, because pooled or hidden rows can keep an old ItemID.
            // First throws if the item is not listed, so a missing item fails the test right here.
            ItemRenderer item = bag.itemStore.GetComponentsInChildren<ItemRenderer>().First(r => r.gameObject.activeSelf && r.ItemID == itemId);
            // Selecting the item first is needed: the group's use button acts on whichever item in
            // its row is selected.
            item.OnItemClickHandler();
            item.GetComponentInParent<ItemGroupRenderer>().OnUseItem();
        }

        /// <summary>The trading post's magic store: the common store on its magic group.</summary>
        private static DungeonAncientStoreDialog OpenMagicShop()
        {
            // Taps the building, then presses the named button on its circle menu.
            Scene.TapAndPress("trading_post", "id_magic_store");
            return UIManager.inst.GetDlg<DungeonAncientStoreDialog>("DragonKnight/DungeonAncientStoreDialog");
        }

        private void CloseAll()
        {
            // Popups are closed before the dialog beneath them. Unselecting the building then
            // removes its circle menu, which a later TapAndPress would otherwise meet.
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            BuildingController.UnselectBuilding();
            // Two frames let the UI finish closing before the next step searches for components.
            game.Frames(2);
        }

        [Fact]
        public void ShippedConfigRowsReadBackThroughTheirTables()
        {
            // Reads config rows back by string id and by internal id, so a change to the shipped
            // item or shop tables breaks this test before any screen test does.
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem("item_speedup_1h");
            Assert.Equal(20003, item.internalId);
            Assert.Equal(ItemBag.ItemType.speedup, item.Type);
            Assert.Equal(3600f, item.Value);
            Assert.Equal(2, item.Quality);
            // Looking up by internal id 20011 must return the same row that the food tests below
            // refer to by that number.
            Assert.Equal("item_food_1k", ConfigManager.inst.DB_Items.GetItem(20011).ID);

            ShopStaticInfo shop = ConfigManager.inst.DB_Shop.GetShopData("shop_20003");
            Assert.Equal(21002, shop.internalId);
            Assert.Equal(20003, shop.Item_InternalId);
            Assert.Equal(150, shop.Price);
            Assert.Equal("combat", shop.Category);
            // Assert.Same requires the lookup by item id to return the exact row object fetched by
            // shop id, not an equal copy.
            Assert.Same(shop, ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(20003));
            // Ten gold per 1-hour speed-up. The shop test below builds its expected price of 30
            // from this figure.
            Assert.Equal(10, ConfigManager.inst.DB_Shop.GetOneItemPrice(20001));
        }

        [Fact]
        public void BagUsesItemsAndTheReplyChangesTheCount()
        {
            var bag = OpenBag();
            bag.buttonBar.OnClickHandler(bag.buttonBar.buttons[0]);
            // The bag tab lists the owned items in groups of four, by priority.
            var groups = bag.itemStore.GetComponentsInChildren<ItemGroupRenderer>().Where(g => g.gameObject.activeSelf && g.itemRenderers[0].ItemID > 0).ToList();
            // Counts the owned item ids whose config marks them as shown in the store. The ?.
            // turns an owned id with no config row into null, so that id is not counted.
            int inStore = DBManager.inst.DB_Item.Datas.Keys.Count(id => ConfigManager.inst.DB_Items.GetItem(id)?.InStore == true);
            // Every such item fills exactly one active renderer, however many groups of four the
            // list needs. Example: nine listed items use three groups, with one renderer active in
            // the last group.
            Assert.Equal(inStore, groups.Sum(g => g.itemRenderers.Count(r => r.gameObject.activeSelf)));
            // The food renderer is taken from the groups collected above. The same renderer is
            // used again after the list changes, so this relies on the list not being rebuilt in
            // between.
            ItemRenderer food = groups.SelectMany(g => g.itemRenderers).First(r => r.ItemID == 20011);

            long before = Count(20011);
            // More than one food must be owned, because with one the use button skips the count
            // popup this step needs.
            Assert.True(before > 1);
            int sent = game.Received("Item:useConsumableItem").Count;
            // Select food and press use: more than one owned opens the count popup.
            food.OnItemClickHandler();
            food.GetComponentInParent<ItemGroupRenderer>().OnUseItem();
            ItemUseOrBuyPopup popup = Object.FindObjectOfType<ItemUseOrBuyPopup>();
            Assert.NotNull(popup);
            // The count starts at one, so a single plus click raises it to two, the amount the
            // request must carry.
            UICamera.Click(popup.plusButton.gameObject);
            popup.OnActionPressed();
            var args = game.Sent("Item:useConsumableItem", sent);
            Assert.Equal(20011, (long)args["item_id"]);
            Assert.Equal(2, (long)args["amount"]);
            // The local count drops by exactly the amount sent, which shows that the reply was
            // applied and not only that the request was sent.
            Assert.Equal(before - 2, Count(20011));

            // Combine: the chip's compose button; five chips make one 5-minute speedup.
            ItemRenderer chip = groups.SelectMany(g => g.itemRenderers).First(r => r.ItemID == 20042);
            chip.OnItemClickHandler();
            // The compose button is on the row group and acts on the chip selected just before it.
            chip.GetComponentInParent<ItemGroupRenderer>().OnComposeItem();
            ItemComposePopup compose = Object.FindObjectOfType<ItemComposePopup>();
            long chips = Count(20042), speedups = Count(20002);
            // The count typed into its box.
            compose.spb.input.value = chips.ToString();
            // OnInputChange is called by hand because setting input.value does not run the
            // handler. The target label shows the whole speed-ups the typed chips make, for
            // example 12 chips giving 12 / 5 = 2.
            compose.spb.OnInputChange();
            Assert.Equal((chips / 5).ToString(), compose.tarNum.text);
            compose.spb.input.value = "2";
            compose.spb.OnInputChange();
            sent = game.Received("Item:compose").Count;
            // The request count is taken after the amount is typed but before the press, so only
            // the compose request itself is read back.
            compose.OnComposeBtnPressed();
            args = game.Sent("Item:compose", sent);
            // The request names the recipe id, not the chip's item id.
            Assert.Equal(24001, (long)args["compose_id"]);
            Assert.Equal(2, (long)args["amount"]);
            // Two speed-ups at five chips each use 10 chips, and the target item rises by the
            // amount asked for.
            Assert.Equal(chips - 10, Count(20042));
            Assert.Equal(speedups + 2, Count(20002));
            CloseAll();
        }

        [Fact]
        public void ShopTabBuysItemsWithGold()
        {
            var bag = OpenBag();
            // Index 2 is the shop tab. Rows with a Shop_ID of zero or less are placeholders and
            // are left out.
            bag.buttonBar.OnClickHandler(bag.buttonBar.buttons[2]);
            var rows = bag.shop.GetComponentsInChildren<ShopItemRenderer>().Where(r => r.Shop_ID > 0).ToList();
            // The shop shows, in priority order, the first ten goods on sale in the "shop"
            // category. The test compares the row ids in order against those ids.
            Assert.Equal(ItemBag.Instance.GetCurrentSaleShopItems("shop", "").OrderBy(i => i.Priority).Take(10).Select(i => i.internalId), rows.Select(r => r.Shop_ID));
            ShopItemRenderer speedup = rows.First(r => r.Shop_ID == 21001);
            // The detail panel opens from the same row before buying, and buying must still work
            // with it open.
            speedup.OnViewDetailHandler();
            Assert.True(bag.shop.shopItemDetail.gameObject.activeSelf);

            long gold = PlayerData.inst.hostPlayer.Currency, owned = Count(20001);
            int sent = game.Received("Item:buyConsumableGoods").Count;
            speedup.OnBuyHandler();
            ItemUseOrBuyPopup popup = Object.FindObjectOfType<ItemUseOrBuyPopup>();
            UICamera.Click(popup.plusButton.gameObject);
            // From the starting count of one, two clicks make three. At 10 gold each, as the
            // config test shows for the 1-hour speed-up, the label reads 30.
            UICamera.Click(popup.plusButton.gameObject);
            Assert.Equal("30", popup.priceLabel.text);
            popup.OnActionPressed();
            var args = game.Sent("Item:buyConsumableGoods", sent);
            Assert.Equal(21001, (long)args["goods_id"]);
            Assert.Equal(3, (long)args["amount"]);
            Assert.Equal(owned + 3, Count(20001));
            // Gold is read from the client's player data, which must be updated by the buy reply.
            // The next line checks that the bag's gold label was redrawn as well, with thousands
            // separators.
            Assert.Equal(gold - 30, PlayerData.inst.hostPlayer.Currency);
            Assert.Equal(Utils.FormatThousands((gold - 30).ToString()), bag.gold.text);

            // More of an item than the gold left pays for is refused before anything is sent.
            ShopItemRenderer dearest = rows.OrderBy(r => ItemBag.Instance.GetShopItemPrice(r.Shop_ID)).Last();
            dearest.OnBuyHandler();
            popup = Object.FindObjectOfType<ItemUseOrBuyPopup>();
            // Clicks floor(gold / price) times on top of the starting one, which asks for one more
            // piece than the gold pays for. Example: 95 gold at 30 each gives 3 clicks and 4
            // pieces, costing 120.
            for (long i = PlayerData.inst.hostPlayer.Currency / ItemBag.Instance.GetShopItemPrice(dearest.Shop_ID); i > 0; i--)
            {
                UICamera.Click(popup.plusButton.gameObject);
            }
            popup.OnActionPressed();
            // Several confirmation boxes can exist, so the last active one is the refusal just
            // raised. Its text must be the translated not-enough-gold message.
            Assert.Equal(Utils.XLAT("toast_not_enough_gold"), Object.FindObjectsOfType<ChooseConfirmationBox>().Last(b => b.gameObject.activeInHierarchy).messageLabel.text);
            game.Frames(5);
            // Sent + 1 counts only the earlier purchase in this test, which shows that the refused
            // buy sent nothing even after five more frames.
            Assert.Equal(sent + 1, game.Received("Item:buyConsumableGoods").Count);
            // The count popup stays open after the refusal, so the player can lower the amount.
            Assert.NotNull(Object.FindObjectOfType<ItemUseOrBuyPopup>());
            CloseAll();
        }

        /// <summary>The food the server keeps for the city (the client adds its growth since then).</summary>
        private double StoredFood()
        {
            // Reads the first row of the server's user_city table. Tests compare this value before
            // and after an action, so food that grows meanwhile on the client does not affect the
            // check.
            return (double)game.Server.Handlers.State.Table("user_city")[0]["resources"]["food"];
        }

        /// <summary>The university's research button: the research screen, an entry per tree.</summary>
        private static ResearchDlg OpenResearch()
        {
            Scene.TapAndPress("university", "research");
            return UIManager.inst.GetDlg<ResearchDlg>("Research/ResearchDlg");
        }

        private static UILabel TreeEntry(ResearchDlg list, int tree)
        {
            // Tree numbers start at 1 while the prefix array starts at 0. Single throws unless
            // exactly one active label carries that tree's name key, which also catches a tree
            // listed twice.
            return list.treeGrid.GetComponentsInChildren<UILabel>().Single(l => l.gameObject.activeSelf && l.text == ResearchConst.RESEARCH_TREE_KEY_PREFIXS[tree - 1] + "name");
        }

        /// <summary>The research screen's entry of the tech's tree, and the tech's slot there.</summary>
        private static TechSlot OpenResearchTree(string techId)
        {
            // Finds the tree that holds the tech in config, then opens it from the research list
            // by clicking the tree's label.
            UICamera.Click(TreeEntry(OpenResearch(), ConfigManager.inst.DB_Techs.Techs.Values.Single(t => t.ID == techId).tree).gameObject);
            var tree = UIManager.inst.GetDlg<ResearchTreeDlg>("Research/ResearchTreeDlg");
            // The slot is matched on the tech id. Inactive slots are skipped because the tree
            // dialog's slots can stay in the hierarchy while hidden.
            return tree.GetComponentsInChildren<TechSlot>().First(s => s.gameObject.activeSelf && s.techID == techId);
        }

        [Fact]
        public void ResearchScreenListsTheTreesAndEachTreeGoesBackToIt()
        {
            var list = OpenResearch();
            // Exactly five tree labels are active. The loop below relies on that count as well.
            Assert.Equal(5, list.treeGrid.GetComponentsInChildren<UILabel>().Count(l => l.gameObject.activeSelf));
            for (int tree = 1; tree <= 5; tree++)
            {
                UICamera.Click(TreeEntry(list, tree).gameObject);
                // One frame lets the tree dialog finish opening before its title and slots are
                // read.
                game.Frames(1);
                var dlg = UIManager.inst.GetDlg<ResearchTreeDlg>("Research/ResearchTreeDlg");
                Assert.Equal(ResearchConst.RESEARCH_TREE_KEY_PREFIXS[tree - 1] + "name", dlg.Title.text);
                // Both sides are sorted, so only the set of tech ids must match, not their order
                // on screen. Slots with no tech id are ignored.
                Assert.Equal(ResearchManager.inst.TechsOfTree(tree).Values.Select(t => t.ID).OrderBy(t => t), dlg.GetComponentsInChildren<TechSlot>().Where(s => s.gameObject.activeSelf && !string.IsNullOrEmpty(s.techID)).Select(s => s.techID).OrderBy(t => t));
                dlg.OnBackBrnPressed();
                // The back button must return to the research list, not close it, so the next loop
                // round can click the next tree.
                Assert.True(UIManager.inst.IsTheCurrentDialog("Research/ResearchDlg"));
            }
            CloseAll();
        }

        [Fact]
        public void ResearchStartsFromTheTreeIsCancelledAndEndsBySpeedUpOrAtOnce()
        {
            OpenResearchTree("research_resource_food").OnButtonPressed();
            var detail = UIManager.inst.GetDlg<ResearchDetailDlg>("Research/ResearchDetailDlg");
            // The slot's button opens the detail dialog only while the tech is not running. The
            // later presses on the same slot open the progress popup instead.
            Assert.True(UIManager.inst.IsTheCurrentDialog("Research/ResearchDetailDlg"));
            double food = StoredFood();
            int sent = game.Received("Research:startResearch").Count;
            detail.OnBuildPressed();
            var args = game.Sent("Research:startResearch", sent);
            Assert.Equal(12101, (long)args["research_id"]);
            // A normal start sends instant as false. The server then takes only the resources, not
            // gold.
            Assert.False((bool)args["instant"]);
            Assert.Equal(12101, ResearchManager.inst.CurrentResearch.InternalID);
            Assert.Equal(TechLevel.ResearchState.InProgress, ResearchManager.inst.GetTechLevel(12101).State);
            // 200 food is taken from the server's stored food, with no further growth added
            // between the two reads.
            Assert.Equal(food - 200, StoredFood());
            // Starting research closes every dialog on the way back to the city.
            Assert.True(UIManager.inst.IsDialogClear);

            // The slot of the running research opens its progress popup; cancel and confirm there.
            OpenResearchTree("research_resource_food").OnButtonPressed();
            var state = Object.FindObjectOfType<ResearchingStatePopup>();
            // EventDelegate.Execute runs the button's onClick list directly, without a simulated
            // touch.
            EventDelegate.Execute(state.cancelResearchBtn.onClick);
            // The count is taken after the cancel button but before the yes, so the request read
            // back comes from confirming, not from pressing cancel.
            sent = game.Received("Research:cancelResearch").Count;
            Object.FindObjectOfType<MessageBoxWith2Buttons>().OnYesPressed();
            args = game.Sent("Research:cancelResearch", sent);
            Assert.Equal(12101, (long)args["research_id"]);
            Assert.Null(ResearchManager.inst.CurrentResearch);
            Assert.Equal(TechLevel.ResearchState.Available, ResearchManager.inst.GetTechLevel(12101).State);
            // A cancelled research leaves no popup behind, and its tech returns to Available so it
            // can be started again.
            Assert.True(UIManager.inst.IsPopupClear);
            CloseAll();

            // Started again, its progress popup's gold speed-up ends it: the gold shown is taken.
            OpenResearchTree("research_resource_food").OnButtonPressed();
            sent = game.Received("Research:startResearch").Count;
            UIManager.inst.GetDlg<ResearchDetailDlg>("Research/ResearchDetailDlg").OnBuildPressed();
            // Waits for the start request only. Its arguments are already covered by the first
            // start above.
            game.Sent("Research:startResearch", sent);
            OpenResearchTree("research_resource_food").OnButtonPressed();
            EventDelegate.Execute(Object.FindObjectOfType<ResearchingStatePopup>().speedupBtn.onClick);
            // The last active gold popup is the one the speed-up button opened.
            var confirm = Object.FindObjectsOfType<GoldConsumePopup>().Last(p => p.gameObject.activeInHierarchy);
            long gold = PlayerData.inst.hostPlayer.Currency;
            sent = game.Received("City:speedUpByGold").Count;
            confirm.OnConfirmPressed();
            game.Sent("City:speedUpByGold", sent);
            // The gold taken must equal the number the popup showed. Parsing the label makes the
            // check independent of the time left.
            Assert.Equal(gold - long.Parse(confirm.goldLabel.text), PlayerData.inst.hostPlayer.Currency);
            Assert.Null(ResearchManager.inst.CurrentResearch);
            Assert.Equal(TechLevel.ResearchState.Completed, ResearchManager.inst.GetTechLevel(12101).State);
            // The finished food research writes a 0.05 research share into the local food
            // generation benefit, compared to three decimal places.
            Assert.Equal(0.05f, DBManager.inst.DB_Local_Benefit.Get("prop_food_generation_percent").research.value, 3);
            CloseAll();

            // Done at once, from the second tree: the confirm asks the gold of its 30 seconds (1 at
            // 60 seconds a gold), which the server takes with the resources.
            OpenResearchTree("research_infantry_attack").OnButtonPressed();
            // Build at once skips the timer. It asks for gold for the whole research time on top
            // of the resources.
            UIManager.inst.GetDlg<ResearchDetailDlg>("Research/ResearchDetailDlg").OnInstBuildPressed();
            confirm = Object.FindObjectsOfType<GoldConsumePopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.Equal("1", confirm.goldLabel.text);
            gold = PlayerData.inst.hostPlayer.Currency;
            food = StoredFood();
            sent = game.Received("Research:startResearch").Count;
            confirm.OnConfirmPressed();
            // The instant flag marks the start that the server both completes and charges for at
            // once.
            Assert.True((bool)game.Sent("Research:startResearch", sent)["instant"]);
            Assert.Equal(gold - 1, PlayerData.inst.hostPlayer.Currency);
            Assert.Equal(food - 200, StoredFood());
            // An instant research never becomes current, so nothing is left in progress after it.
            Assert.Null(ResearchManager.inst.CurrentResearch);
            Assert.Equal(TechLevel.ResearchState.Completed, ResearchManager.inst.GetTechLevel(12121).State);
            CloseAll();

            // Short of food and of wood by 1600 each (1000 a gold), each asks 2 gold: a part of a
            // gold counts as one whole, and no more.
            CityResourceInfo stock = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid).resources;
            // Each need is the current stock rounded up plus 1600, so the shortfall lies between
            // 1600 and 1601 whatever fraction the stock holds. At 1000 per gold that rounds up to
            // 2 for each resource.
            var need = new System.Collections.Hashtable
            {
                { (int)ItemBag.ItemType.food, (long)System.Math.Ceiling(stock.GetCurrentResource(CityResourceInfo.ResourceType.FOOD)) + 1600 },
                { (int)ItemBag.ItemType.wood, (long)System.Math.Ceiling(stock.GetCurrentResource(CityResourceInfo.ResourceType.WOOD)) + 1600 },
            };
            // CalculateCost reads the needs from a "resources" table inside the argument. Two
            // resources at 2 gold each give 4.
            Assert.Equal(4, ItemBag.CalculateCost(new System.Collections.Hashtable { { "resources", need } }));
        }

        [Fact]
        public void ResearchEndsWhenItsTimeRunsOutAndItsBoostIsListed()
        {
            // The city defense research (third tree) takes 5 seconds; once they have passed, the
            // castle's boost list (its load the next action) shows it done and its 5 % defense.
            OpenResearchTree("research_city_defense").OnButtonPressed();
            int sent = game.Received("Research:startResearch").Count;
            UIManager.inst.GetDlg<ResearchDetailDlg>("Research/ResearchDetailDlg").OnBuildPressed();
            game.Sent("Research:startResearch", sent);
            Assert.Equal(TechLevel.ResearchState.InProgress, ResearchManager.inst.GetTechLevel(12131).State);
            // A condition that never holds turns Until into a plain wait for its whole limit. 6.5
            // seconds outlasts the 5-second research with room to spare.
            game.Until(() => false, 6.5);
            // The count is taken before the castle's boost button, which must load the benefits
            // again so the list shows the finished research.
            int loads = game.Received("player:loadUserBenefits").Count;
            Scene.TapAndPress("stronghold", "cityinfo");
            game.Sent("player:loadUserBenefits", loads);
            Assert.Equal(TechLevel.ResearchState.Completed, ResearchManager.inst.GetTechLevel(12131).State);
            Assert.Null(ResearchManager.inst.CurrentResearch);
            var dlg = UIManager.inst.GetDlg<BoostsDlg>("Boost/BoostsDlg");
            // City defense is shown on the General tab, which is not the tab the boost list opens
            // on.
            dlg.tabs.SetCurrentTab((int)BoostsConst.BoostTabType.General);
            BoostCellItem defense = dlg.cellsList.GetComponentsInChildren<BoostCellItem>().First(c => c.gameObject.activeSelf && c.titleLb.text == BoostsConst.Key2Title["prop_city_defense_percent"]);
            Assert.Equal(0.05f, DBManager.inst.DB_Local_Benefit.Get("prop_city_defense_percent").research.value, 3);
            // The cell shows the formatted total of the benefit, which includes more than the 0.05
            // research share checked just above.
            Assert.Equal(BoostsConst.EffectString(DBManager.inst.DB_Local_Benefit.Get("prop_city_defense_percent").total), defense.basicEffectLb.text);
            CloseAll();
        }

        [Fact]
        public void ResearchNeedsItsUniversityLevel()
        {
            // Its first level needs the university at level 2; the seeded one is at 1.
            OpenResearchTree("research_construction_speed").OnButtonPressed();
            int sent = game.Received("Research:startResearch").Count;
            UIManager.inst.GetDlg<ResearchDetailDlg>("Research/ResearchDetailDlg").OnBuildPressed();
            // Five frames give a request time to appear. The count check below then shows that
            // none was sent.
            game.Frames(5);
            // The toast label holds the text key itself, so the check compares against the key
            // string.
            Assert.Equal("research_require_level_tip", UIManager.inst.toast.label.text);
            Assert.Equal(sent, game.Received("Research:startResearch").Count);
            CloseAll();
        }

        [Fact]
        public void ProfileRenamesTheLordWithARenameItemAndChangesTheMotto()
        {
            string oldName = PlayerData.inst.userData.userName;
            long renames = Count(20044);
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            var profile = UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg");
            // The first show fills the info from the achievement reply, later shows at once.
            game.Until(() => profile.info.nameValue.text == PlayerData.inst.userData.userName);
            Assert.Equal(PlayerData.inst.userData.userName, profile.info.nameValue.text);

            profile.OnRenameBtnClick();
            var rename = Object.FindObjectOfType<PlayerProfileRenamePopup>();
            // A short wait so the rename popup is set up before its input is changed by hand.
            game.Until(() => false, 0.2);
            // A name another city has is refused by the check, and use stays off.
            int checks = game.Received("City:checkCityNameAvailable").Count;
            // Uses the player's own city name as a name that is already taken, so the server's
            // check must refuse it.
            rename.mPlayerNameInput.value = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid).cityName;
            rename.OnInputChanged();
            game.Sent("City:checkCityNameAvailable", checks, 3);
            // A refused name shows the error message and leaves use disabled, so no item can be
            // spent on it.
            Assert.True(rename.mErrorMsg.gameObject.activeSelf);
            Assert.False(rename.mUseBtn.isEnabled);

            string name = "Renamed Lord";
            rename.mPlayerNameInput.value = name;
            rename.OnInputChanged();
            // The second check carries the new name. Use becomes enabled only after this check is
            // accepted.
            Assert.Equal(name, (string)game.Sent("City:checkCityNameAvailable", checks + 1, 3)["name"]);
            Assert.True(rename.mUseBtn.isEnabled);
            int uses = game.Received("Item:useConsumableItem").Count;
            rename.OnUseBtnPressed();
            var args = game.Sent("Item:useConsumableItem", uses);
            Assert.Equal(20044, (long)args["item_id"]);
            Assert.Equal(name, (string)args["name"]);
            // The reply must update both the player data and the open profile's label, without
            // reopening the profile.
            Assert.Equal(name, PlayerData.inst.userData.userName);
            Assert.Equal(name, profile.info.nameValue.text);
            // Each rename uses one rename item. The restore at the end of the test uses one more.
            Assert.Equal(renames - 1, Count(20044));

            profile.OnChangeMottoBtnClick();
            var motto = Object.FindObjectOfType<PlayerProfileChangeMottoPopup>();
            motto.inputLabel.value = "Hold the keep";
            int sent = game.Received("player:updateSignature").Count;
            motto.OnConfirmBtnClick();
            // The motto goes out as "signature". The confirm both sends it and closes the popup.
            Assert.Equal("Hold the keep", (string)game.Sent("player:updateSignature", sent)["signature"]);
            Assert.Equal("Hold the keep", profile.info.mottoValue.text);
            Assert.True(UIManager.inst.IsPopupClear);

            // The later tests know the lord by its first name: the second rename item gives it back.
            profile.OnRenameBtnClick();
            rename = Object.FindObjectOfType<PlayerProfileRenamePopup>();
            game.Until(() => false, 0.2);
            rename.mPlayerNameInput.value = oldName;
            rename.OnInputChanged();
            // This is the third name check of the test, after the taken name and the new name.
            game.Sent("City:checkCityNameAvailable", checks + 2, 3);
            uses = game.Received("Item:useConsumableItem").Count;
            rename.OnUseBtnPressed();
            Assert.Equal(oldName, (string)game.Sent("Item:useConsumableItem", uses)["name"]);
            Assert.Equal(oldName, PlayerData.inst.userData.userName);
            // Its toast is let go by, as the later tests read theirs.
            Assert.Equal("toast_player_profile_name_change", UIManager.inst.toast.label.text);
            // Until returns whether the condition held within its limit. Eight seconds allows the
            // toast to fade before the next test reads its own toast.
            Assert.True(game.Until(() => !UIManager.inst.toast.background.gameObject.activeSelf, 8));
            CloseAll();
        }

        [Fact]
        public void ProfileLeftBeforeItsAchievementsCameRefreshesOnlyWhileShown()
        {
            // A device coming back to the game starts it anew, so its profile is shown for the first time.
            GameEngine engine = GameEngine.Instance;
            // A lite restart builds the profile anew, so its first show has to wait for the
            // achievement reply again.
            engine.MarkRestartGame(GameEngine.LoadMode.Lite);
            PlatformTests.AwaitRestart(game, engine);
            // The count is taken before the avatar press, because opening the profile sends the
            // achievement load.
            int loads = game.Received("Player:loadUserAchievement").Count;
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            var profile = UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg");
            // Builds a delegate over the profile's OnSecond method, which is looked up by name. It
            // compares equal to the one the profile registers, so the oscillator can be asked
            // whether the profile is subscribed.
            var onSecond = (System.Action<int>)System.Delegate.CreateDelegate(typeof(System.Action<int>), profile, "OnSecond");

            // Its talent button is pressed before the achievements come: once they come, the hidden
            // profile takes no per-second refresh.
            profile.OnSkillBtnClick();
            game.Sent("Player:loadUserAchievement", loads);
            // Half a second lets the reply be handled before the subscription is checked.
            game.Until(() => false, 0.5);
            Assert.False(profile.IsShown);
            Assert.False(Oscillator.Instance.HasSecondEvent(onSecond));

            // Back on the profile, it is filled and refreshed each second; closed, the refresh stops.
            UIManager.inst.GetDlg<TalentTreeDlg>("Talent/TalentTreeDlg").OnBackButtonPress();
            Assert.True(profile.IsShown);
            Assert.Equal(PlayerData.inst.userData.userName, profile.info.nameValue.text);
            Assert.True(Oscillator.Instance.HasSecondEvent(onSecond));
            CloseAll();
            // Closing the profile must remove the per-second handler, or a closed dialog would
            // keep being refreshed.
            Assert.False(Oscillator.Instance.HasSecondEvent(onSecond));
        }

        [Fact]
        public void ProfileChangesThePortraitChosenInTheGalleryForGold()
        {
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            var profile = UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg");
            game.Until(() => profile.info.nameValue.text == PlayerData.inst.userData.userName);
            profile.OnChangePortraitClick();
            var changer = UIManager.inst.GetDlg<PlayerProfileChangePortraitDlg>("PlayerProfile/PlayerProfileChangePortraitDlg");
            // Picks a portrait other than the current one, so the change can be seen: 3 if the
            // lord has 2, otherwise 2.
            int chosen = PlayerData.inst.userData.portrait == 2 ? 3 : 2;
            Transform pick = changer.galleryGrid.transform.Find(chosen.ToString());

            // The gallery dragged until the portrait sits in the middle; it is chosen once centred.
            Transform panel = changer.scrollView.panel.cachedTransform;
            // NGUI lists a panel's world corners from the bottom left and going clockwise. The
            // midpoint of corners 0 and 2 is therefore the centre of the panel.
            Vector3[] corners = changer.scrollView.panel.worldCorners;
            UICamera.Press(changer.scrollView.gameObject);
            // Drags by the horizontal distance, in panel space, from the portrait to the panel's
            // centre. The centring component then settles on that portrait.
            UICamera.Drag(new Vector2(panel.InverseTransformPoint((corners[0] + corners[2]) * 0.5f).x - panel.InverseTransformPoint(pick.position).x, 0));
            UICamera.Release();
            // Waits until the centred portrait enables get-and-use, which happens only after the
            // scroll has settled.
            Assert.True(game.Until(() => changer.mGetAndUseBtn.gameObject.activeSelf && changer.mGetAndUseBtn.isEnabled));
            Assert.Equal(pick.gameObject, changer.uiCenterOnChild.centeredObject);

            long gold = PlayerData.inst.userData.currency.gold;
            changer.OnGetAndUseBtnPressed();
            // The count is taken after the get-and-use press but before the gold confirm, so the
            // request comes from confirming.
            int sent = game.Received("Item:buyAndUseConsumableGoods").Count;
            Object.FindObjectsOfType<GoldConsumePopup>().Last(p => p.gameObject.activeInHierarchy).OnConfirmPressed();
            Assert.Equal(chosen, (long)game.Sent("Item:buyAndUseConsumableGoods", sent)["portrait"]);
            Assert.Equal(chosen, PlayerData.inst.userData.portrait);
            // Gold drops by the price of the profile-change shop item, read from the shop config
            // and not written as a number.
            Assert.Equal(gold - ItemBag.Instance.GetShopItemPrice("shopitem_player_profile_change"), PlayerData.inst.userData.currency.gold);
            // Assert.Same requires the same profile dialog object afterwards, not a new one. Its
            // image must show the new portrait's texture.
            Assert.Same(profile, UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg"));
            Assert.EndsWith("player_portrait_" + chosen, profile.image.mainTexture.name);

            // The fourth portrait is locked: its unlock button takes the two speed-ups it costs.
            profile.OnChangePortraitClick();
            changer = UIManager.inst.GetDlg<PlayerProfileChangePortraitDlg>("PlayerProfile/PlayerProfileChangePortraitDlg");
            pick = changer.galleryGrid.transform.Find("4");
            corners = changer.scrollView.panel.worldCorners;
            UICamera.Press(changer.scrollView.gameObject);
            UICamera.Drag(new Vector2(panel.InverseTransformPoint((corners[0] + corners[2]) * 0.5f).x - panel.InverseTransformPoint(pick.position).x, 0));
            UICamera.Release();
            // Waits until portrait 4 is centred and shows its unlock button instead of
            // get-and-use.
            Assert.True(game.Until(() => changer.mButtonUnlockPortrait.gameObject.activeSelf && changer.uiCenterOnChild.centeredObject == pick.gameObject));
            long speedups = Count(20001);
            changer.OnUnlockPortraitBtnPressed();
            sent = game.Received("Player:unlockPortrait").Count;
            Object.FindObjectsOfType<CommonConfirmPopup>().Last(p => p.gameObject.activeInHierarchy).OnOkayButtonClicked();
            Assert.Equal(4, (long)game.Sent("Player:unlockPortrait", sent)["portrait"]);
            Assert.True(PlayerData.inst.userData.IsPortraitUnlocked(4));
            // Unlocking takes two 1-minute speed-up items from the bag, and the unlocked portrait
            // then offers get-and-use.
            Assert.Equal(speedups - 2, Count(20001));
            Assert.True(changer.mGetAndUseBtn.gameObject.activeSelf);
            CloseAll();
        }

        [Fact]
        public void MagicShopOfTheTradingPostSellsGoodsForItsTokens()
        {
            // The trading post's magic store button: the magic group shows the tokens the lord holds.
            int status = game.Received("item:getCommonShopStatus").Count;
            DungeonAncientStoreDialog dlg = OpenMagicShop();
            // Opening the magic store loads the common shop status before its lists are filled.
            game.Sent("item:getCommonShopStatus", status);
            long tokens = Count(20053);
            MagicStoreCostItem held = dlg._magicStoreCostItemList[0];
            // The first cost item shows the owned count of item 20053, the token the goods are
            // priced in.
            Assert.Equal(tokens.ToString(), held.count.text);
            // The "all" tab, selected first, lists the group's goods.
            dlg._categoryTable.GetComponentsInChildren<DungeonStoreCategoryToggle>().First(t => t.gameObject.activeSelf && t.Selected).OnToggleChanged();
            // Single throws unless exactly one goods row is active, which pins the magic group to
            // a single offer.
            DungeonStoreRenderer goods = dlg._itemGrid.GetComponentsInChildren<DungeonStoreRenderer>().Single(r => r.gameObject.activeSelf);
            Assert.True(goods._buy.gameObject.activeSelf);

            long speedups = Count(20002);
            int sent = game.Received("CommonShop:buy").Count;
            goods.OnBuy();
            var purchase = Object.FindObjectOfType<DungeonStorePurchasePopup>();
            // The count slider at its start: one piece.
            purchase.OnSliderValueChanged();
            purchase.OnExchangePressed();
            var args = game.Sent("CommonShop:buy", sent);
            Assert.Equal(53204, (long)args["shop_id"]);
            Assert.Equal(1, (long)args["amount"]);
            // One piece costs five tokens. The held-tokens label is redrawn from the reply without
            // reopening the store.
            Assert.Equal(tokens - 5, Count(20053));
            Assert.Equal(speedups + 1, Count(20002));
            Assert.Equal((tokens - 5).ToString(), held.count.text);
            Assert.True(UIManager.inst.IsPopupClear);
            CloseAll();
        }

        [Fact]
        public void NpcStoreOfTheTradingPostSellsItsGoodsForResources()
        {
            // The trading post's market button: the NPC store loads the day's goods, a row a slot.
            int loads = game.Received("npcstore:loadGoods").Count;
            Scene.TapAndPress("trading_post", "id_marketplace");
            var store = UIManager.inst.GetDlg<NpcStoreDialog>("NpcStoreDialog");
            // Opening the market must load the goods. The rows are read only after that request.
            game.Sent("npcstore:loadGoods", loads);
            UILabel[] rows = store.goodsGrid.GetComponentsInChildren<UILabel>().Where(r => r.gameObject.activeSelf).ToArray();
            // Four active labels, one per store slot.
            Assert.Equal(4, rows.Length);
            NpcStoreData goods = DBManager.inst.DB_Local_NpcStore.Get(1);
            Assert.False(goods.Bought);
            NpcStoreInfo info = ConfigManager.inst.DB_NpcStore.GetData(goods.ItemId);
            Assert.Equal("Food", info.costType);
            // The row text is the item's localised name, the count, two spaces, then the cost and
            // the resource type.
            Assert.Equal(ConfigManager.inst.DB_Items.GetItem(info.itemId).LocName + " x2  1500 Food", rows[0].text);

            // A tap on the row buys it: the food goes, the silver packs join the bag, the slot is sold out.
            long packs = Count(info.itemId);
            double food = StoredFood();
            int buys = game.Received("npcstore:buyGoods").Count;
            UICamera.Click(rows[0].gameObject);
            // The buy request names the slot, not the item or the goods id.
            Assert.Equal(1, (long)game.Sent("npcstore:buyGoods", buys)["slot_id"]);
            Assert.Equal(food - 1500, StoredFood());
            Assert.Equal(packs + 2, Count(info.itemId));
            Assert.True(DBManager.inst.DB_Local_NpcStore.Get(1).Bought);
            // After buying, the first row's text ends with the translated sold-out mark.
            Assert.EndsWith(Utils.XLAT("id_sold_out"), store.goodsGrid.GetComponentsInChildren<UILabel>().First(r => r.gameObject.activeSelf).text);
            CloseAll();
        }

        [Fact]
        public void SmelterOfTheMagicShopTurnsItemsIntoTokens()
        {
            // The trading post's magic store shows the smelter's button.
            DungeonAncientStoreDialog store = OpenMagicShop();
            // The smelter's button must be shown in the magic store. Its click opens the smelter
            // dialog.
            Assert.True(store._buttonMagicSelter.gameObject.activeSelf);
            store.OnMagicSelterClick();
            var smelter = UIManager.inst.GetDlg<FurnaceItemsDlg>("MagicSelterDlg");
            // The smeltable items owned are listed; two 1-minute speedups are chosen and smelted.
            FurnaceItem speedups = smelter.contents[0].GetComponentsInChildren<FurnaceItem>().Single(i => i.gameObject.activeSelf);
            speedups.OnClickHandler();
            var count = Object.FindObjectOfType<ItemUseOrBuyPopup>();
            // One click on top of the starting one chooses two.
            UICamera.Click(count.plusButton.gameObject);
            count.OnActionPressed();
            long owned = Count(20001), tokens = Count(20053);
            int sent = game.Received("magicStore:smeltingGoods").Count;
            smelter.rewards.OnSelter();
            // The left button of the last active confirmation box confirms the smelting.
            Object.FindObjectsOfType<ChooseConfirmationBox>().Last(b => b.gameObject.activeInHierarchy).OnLeftButtonPressed();
            // The smelting request keys the goods by item id written as a string, with the count
            // as the value.
            Assert.Equal(2, (long)game.Sent("magicStore:smeltingGoods", sent)["goods"]["20001"]);
            Assert.Equal(owned - 2, Count(20001));
            // Each speed-up smelted gives one token here, so two in make two out.
            Assert.Equal(tokens + 2, Count(20053));
            CloseAll();
        }

        [Fact]
        public void TalentPointIsSpentOnTheNextLevelOfATalent()
        {
            HeroData hero = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
            long points = hero.skill_points;
            // The profile's talent button opens the tree; on the first tab, the talent's slot opens its enhance popup.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnSkillBtnClick();
            var tree = UIManager.inst.GetDlg<TalentTreeDlg>("Talent/TalentTreeDlg");
            tree.OnTreeTag1Click();
            // Slot 51001 is a tree slot id. The request it leads to names talent 52001, its first
            // level.
            tree.GetComponentsInChildren<TalentSlot>().Single(t => t.gameObject.activeSelf && t.talentTreeId == 51001).OnSlotClick();
            var dlg = Object.FindObjectOfType<TalentEnhanceDlg>();
            Assert.True(dlg.lvluppart.activeSelf);
            // The next-level label moves from level 1 to level 2 once the point is spent, without
            // reopening the popup.
            Assert.Equal("id_lv1", dlg.nextLevel.text);
            int sent = game.Received("Hero:activeSkill").Count;
            dlg.OnSpendPoint();
            Assert.Equal(52001, (long)game.Sent("Hero:activeSkill", sent)["skill_list"][0]);
            Assert.True(DBManager.inst.DB_Talent.IsTalentOwned(52001));
            // Spending a point takes exactly one skill point from the hero row.
            Assert.Equal(points - 1, DBManager.inst.DB_hero.Get(PlayerData.inst.uid).skill_points);
            Assert.Equal("id_lv2", dlg.nextLevel.text);

            // VIP level 2, while VIP runs, opens two more talent pages. Where it does not run at that
            // level, the third page's lock asks to activate VIP and opens the VIP screen on level 2:
            // its VIP items start VIP time, and VIP points from the bag raise the level.
            UIManager.inst.CloseAllPopup();
            // The block runs only when VIP is off or below level 2. Otherwise the third page is
            // already open and the test goes straight to the switch.
            if (!PlayerData.inst.hostPlayer.VIPActive || PlayerData.inst.hostPlayer.VIPLevel < 2)
            {
                // The bar button at index 4 is the third page's, as group id 3 in the switch
                // request below shows. While it is locked, the button asks for VIP instead of
                // switching.
                tree._bar.OnClickHandler(tree._bar.buttons[4]);
                Object.FindObjectOfType<MessageBoxWith1Button>().OnOkayPressed();
                var vip = UIManager.inst.GetDlg<VIPBacePopup>("VIP/VipBaseDlg");
                Assert.Equal("VIP 2", vip.levelsPanel.selectedLevelLabel.text);
                if (!PlayerData.inst.hostPlayer.VIPActive)
                {
                    vip.OnGetPointsClicked();
                    // Single requires the VIP items dialog to list exactly one usable row.
                    var row = UIManager.inst.GetDlg<VIPItemsDlg>("VIP/VIPItemsDlg").GetComponentsInChildren<VIPListItem>().Single(r => r.gameObject.activeSelf);
                    EventDelegate.Execute(row.useBtn.onClick);
                    int uses = game.Received("Item:useConsumableItem").Count;
                    Object.FindObjectOfType<ItemUseOrBuyPopup>().OnActionPressed();
                    game.Sent("Item:useConsumableItem", uses);
                    Assert.True(PlayerData.inst.hostPlayer.VIPActive);
                }
                CloseAll();
                // VIP time alone does not reach level 2. The VIP points item from the bag raises
                // the level.
                if (PlayerData.inst.hostPlayer.VIPLevel < 2)
                {
                    UseFromBag(20047);
                    int uses = game.Received("Item:useConsumableItem").Count;
                    Object.FindObjectOfType<ItemUseOrBuyPopup>().OnActionPressed();
                    game.Sent("Item:useConsumableItem", uses);
                    Assert.Equal(2, PlayerData.inst.hostPlayer.VIPLevel);
                    CloseAll();
                }
                // The profile and the tree are reopened after VIP changes, so the bar is redrawn
                // with the pages unlocked.
                UIManager.inst.publicHUD.OnAvatarBtnPressed();
                UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnSkillBtnClick();
                tree = UIManager.inst.GetDlg<TalentTreeDlg>("Talent/TalentTreeDlg");
                // Two frames let the rebuilt bar take its new state before it is pressed.
                game.Frames(2);
            }

            // The bar's third page switches to it, where the talent learned on the first is not in
            // use, and its first page back.
            int switches = game.Received("Hero:changeSkillGroup").Count;
            tree._bar.OnClickHandler(tree._bar.buttons[4]);
            Assert.Equal(3, (long)game.Sent("Hero:changeSkillGroup", switches)["group_id"]);
            Assert.Equal(3, PlayerData.inst.heroData.skillGroupId);
            // Checks the server's stored hero row too, matched on the player's uid, so the switch
            // is saved and not only shown.
            Assert.Equal(3, (long)game.Server.Handlers.State.Table("user_hero").OfType<System.Text.Json.Nodes.JsonObject>().Single(h => (long)h["uid"] == PlayerData.inst.uid)["skill_group_id"]);
            // A talent learned on page 1 is not in use on page 3, since each page keeps its own
            // set.
            Assert.False(DBManager.inst.DB_Talent.Get(52001).InCurrentGroup(3));
            tree._bar.OnClickHandler(tree._bar.buttons[0]);
            // Switching back is the second switch request of the test, so it is read at switches +
            // 1.
            Assert.Equal(1, (long)game.Sent("Hero:changeSkillGroup", switches + 1)["group_id"]);
            Assert.Equal(1, PlayerData.inst.heroData.skillGroupId);
            CloseAll();
        }

        [Fact]
        public void ActiveTalentLearnedOnTheTreeIsPlayedFromTheHudsTalentBar()
        {
            // The harvest, the first tree's active talent, is learned from its slot's enhance popup.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnSkillBtnClick();
            var tree = UIManager.inst.GetDlg<TalentTreeDlg>("Talent/TalentTreeDlg");
            tree.OnTreeTag1Click();
            // Slot 51002 leads to talent 52011, which the bar plays below.
            tree.GetComponentsInChildren<TalentSlot>().Single(t => t.gameObject.activeSelf && t.talentTreeId == 51002).OnSlotClick();
            int learns = game.Received("Hero:activeSkill").Count;
            Object.FindObjectOfType<TalentEnhanceDlg>().OnSpendPoint();
            game.Sent("Hero:activeSkill", learns);
            Assert.True(DBManager.inst.DB_Talent.IsTalentOwned(52011));
            CloseAll();

            // The HUD's talent button shows the bar; the harvest's slot opens its detail, whose activate
            // plays it: the city gains its 5,000 food, and its day's cool-down holds the button.
            TalentMiniDlg bar = UIManager.inst.publicHUD.talentMiniDlg;
            // The HUD button toggles the talent bar. The second press at the end of the test hides
            // it again.
            UIManager.inst.publicHUD.OnTalentBtnPressed();
            Assert.True(bar.gameObject.activeSelf);
            // The slot is matched by its object name, not by talent id.
            bar.GetComponentsInChildren<TalentMiniSlot>().Single(s => s.name == "slot_100").OnSkillClick();
            TalentMiniDetailDlg detail = bar.GetComponentInChildren<TalentMiniDetailDlg>();
            double food = PlayerData.inst.playerCityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD);
            int sent = game.Received("Hero:playSkill").Count;
            detail.OnActiveButtonClick();
            Assert.Equal(52011, (long)game.Sent("Hero:playSkill", sent)["skill_id"]);
            // The gain is at least the 5,000 food the talent gives. Up to 10 more is allowed for
            // the food that grows between the two reads.
            Assert.InRange(PlayerData.inst.playerCityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD) - food, 5000, 5010);
            // The cool-down end lies a day (86,400 seconds) after the server time. The 10-second
            // range allows for time passing during the test.
            Assert.InRange(PlayerData.inst.heroData.skills.GetSkill(52011).activeTime - NetServerTime.inst.ServerTimestamp, 86390, 86400);
            // FreshPanel redraws the detail so the button reflects the cool-down before it is
            // read.
            detail.FreshPanel();
            // Scene.Field reaches the detail's panel, and then its activate button, by field name.
            Assert.False(Scene.Field<UIButton>(Scene.Field<object>(detail, "panel"), "BT_activeSkill").isEnabled);
            UIManager.inst.publicHUD.OnTalentBtnPressed();
            Assert.False(bar.gameObject.activeSelf);
        }

        [Fact]
        public void LordTitleItemUnlocksATitleThatItsDetailPopupActivates()
        {
            // The profile's lord titles: the catalog opens its first group, whose first title is picked;
            // the owned title item unlocks it there.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnLordTitleClick();
            LordTitleDlg dlg = null;
            // The dialog is fetched inside the condition because it appears only after the catalog
            // loads. The wait lasts until title 19601 is listed at catalog level 2, for up to 3.
            Assert.True(game.Until(() => (dlg = UIManager.inst.GetDlg<LordTitleDlg>("LordTitle/LordTitleDlg")) != null && dlg.GetComponentsInChildren<LordTitleCatalog>().Any(c => c.CatalogLevel == 2 && c.CatalogId == 19601), 3));
            int uses = game.Received("Item:useConsumableItem").Count;
            dlg.OnUnlockAvatorClick();
            Assert.Equal(20050, (long)game.Sent("Item:useConsumableItem", uses)["item_id"]);
            // None of the title item is left after the unlock, and the title's lock state clears
            // in the payload.
            Assert.Equal(0, Count(20050));
            Assert.False(LordTitlePayload.Instance.IsAvatorLocked(19601));
            var popup = Object.FindObjectOfType<LordTitleDetailPopup>();
            int sent = game.Received("player:activeLordTitle").Count;
            popup.OnActivateAvatorClick();
            Assert.Equal(19601, (long)game.Sent("player:activeLordTitle", sent)["lord_title"]);
            Assert.Equal(19601, PlayerData.inst.userData.LordTitle);
            // Activating the title closes the detail popup. The active title is stored in the
            // player data.
            Assert.True(UIManager.inst.IsPopupClear);
            CloseAll();
        }

        [Fact]
        public void LordExperienceRaisesTheLevelThatTheCityAnnounces()
        {
            HeroData hero = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
            long level = hero.level, points = hero.skill_points;
            // The bag's use button on the lord's experience item: its 1000 xp pass the next level.
            int uses = game.Received("Item:useConsumableItem").Count;
            UseFromBag(20054);
            Assert.Equal(20054, (long)game.Sent("Item:useConsumableItem", uses)["item_id"]);
            CloseAll();
            hero = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
            Assert.Equal(level + 1, hero.level);
            // Level-up skill points come from the config row of the new level, level + 1, added to
            // those held before.
            Assert.Equal(points + ConfigManager.inst.DB_Hero_Point[(int)level + 1].SkillPoints, hero.skill_points);

            // The city, entered again from the world map, announces the new level; the notice records it.
            int notified = game.Received("Hero:notifyLastLevel").Count;
            // The first press goes to the world map. The wait lets the kingdom load before the
            // second press returns to the city, where the level-up notice is raised.
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady, 30));
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            LordLevelUp notice = null;
            // The notice appears on returning to the city, which can take a while, hence the
            // 30-unit limit.
            Assert.True(game.Until(() => (notice = Object.FindObjectOfType<LordLevelUp>()) != null, 30));
            Assert.Equal(level + 1, notice.curLevel);
            // The notify request carries the new level. The last_notify_level stat must record it,
            // so the notice is not shown again.
            Assert.Equal(level + 1, (long)game.Sent("Hero:notifyLastLevel", notified)["level"]);
            notice.OnCloseButtonClick();
            game.Frames(5);
            // Closing the notice removes it within five frames.
            Assert.Null(Object.FindObjectOfType<LordLevelUp>());
            Assert.Equal(level + 1, DBManager.inst.DB_Stats.Get("last_notify_level").count);
            CloseAll();
        }

        [Fact]
        public void AchievementRewardIsClaimedFromTheProfile()
        {
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnAchievementBtPress();
            var dlg = UIManager.inst.GetDlg<AchievementDlg>("Achievement/AchievementDlg");
            AchievementItemRenderer row = dlg.container.GetComponentsInChildren<AchievementItemRenderer>().Single(r => r.gameObject.activeSelf && r.AchievementId == 742001);
            // The reward panel is active only before the reward is claimed. Its count label shows
            // the reward's count of 2.
            Assert.True(row.rewards.activeSelf);
            Assert.Equal("2", row.rewardCount.text);

            long owned = Count(20001);
            int sent = game.Received("Achievement:collectReward").Count;
            row.OnClaimHandler();
            Assert.Equal(742001, (long)game.Sent("Achievement:collectReward", sent)["achievement_id"]);
            // Claiming marks the achievement claimed, shows its finished mark and adds the two
            // speed-up items to the bag.
            Assert.True(DBManager.inst.DB_Achievements.Get(742001).IsClaim);
            Assert.True(row.finishGo.activeSelf);
            Assert.Equal(owned + 2, Count(20001));
            CloseAll();
        }

        [Fact]
        public void TreasureMapFromTheBagOpensItsDigSitesOneIsDiscardedAndOneDug()
        {
            int opened = game.Received("TreasureMap:openTreasureMap").Count;
            UseFromBag(20045);
            // Using a treasure map from the bag opens it on the server instead of consuming it at
            // once.
            Assert.Equal(20045, (long)game.Sent("TreasureMap:openTreasureMap", opened)["item_id"]);
            var popup = Object.FindObjectOfType<TreasureMapPopup>();
            // The item's properties list the map ids it holds. The first is shown on page 1.
            var maps = DBManager.inst.DB_Item.Get(20045).properties;
            TreasureMapData map = DBManager.inst.DB_Treasure.Get(maps[0]);
            // The location line is built from the map's stored coordinates.
            Assert.Equal("X:" + map.MapX + " Y:" + map.MapY, popup.m_Location.text);
            Assert.EndsWith("(1/2)", popup.m_Title.text);
            Assert.Equal(2, popup.m_Grid.GetComponentsInChildren<TreasureItemRenderer>().Count(r => r.gameObject.activeSelf));

            // The second page opens the second map.
            popup.OnNextPressed();
            // Turning to the next page opens the second map with a second request.
            game.Sent("TreasureMap:openTreasureMap", opened + 1);
            // Two map ids, which is why the title reads 2/2 and the right arrow is hidden on the
            // last page.
            Assert.Equal(2, maps.Count);
            Assert.EndsWith("(2/2)", popup.m_Title.text);
            Assert.False(popup.m_ArrowRight.gameObject.activeSelf);

            int sent = game.Received("TreasureMap:discardTreasureMap").Count;
            popup.OnDiscardPressed();
            Object.FindObjectOfType<MessageBoxWith2Buttons>().OnYesPressed();
            // The discarded map's id is expected to be one past the first map's id, since the
            // second page's map is the one discarded.
            Assert.Equal(maps[0] + 1, (long)game.Sent("TreasureMap:discardTreasureMap", sent)["map_id"]);
            // One map item remains after the discard, the deleted map is gone from the treasure
            // table, and the title counts one page.
            Assert.Equal(1, Count(20045));
            Assert.Null(DBManager.inst.DB_Treasure.Get(maps[0] + 1));
            Assert.EndsWith("(1/1)", popup.m_Title.text);

            // The map's go opens the world map on its dig site's circle, whose dig sends a march
            // that digs for the map's dig time and comes home.
            long mapId = maps[0];
            Coordinate site = new Coordinate(1, map.MapX, map.MapY);
            popup.OnGotoPressed();
            try
            {
                KingdomTouchCircleBtn dig = null;
                // Waits until the world map is ready, the tile at the site is a dig site and the
                // circle shows its occupy button, which is the dig action here.
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsReady
                    && PVPMapData.MapData.GetTileAt(site)?.TileType == TileType.Digsite && (dig = KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_occupy")) != null, 30));
                UICamera.Click(dig.gameObject);
                int marches = game.Received("PVP:startMarch").Count;
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                game.Sent("PVP:startMarch", marches);
                // The newest entry in the march owner list is taken as the march just sent.
                long march = DBManager.inst.DB_March.marchOwner.Last();
                // The counts are taken before the march returns. The drop is added to them when
                // the report is checked.
                long food = Count(20011), speedups = Count(20003);
                // RevisitUntil is called twice: first until the march is gathering, then until it
                // is gone, which covers both the dig and the return home.
                AllianceBuildingTests.RevisitUntil(game, site, () => DBManager.inst.DB_March.Get(march).state == MarchData.MarchState.gathering);
                MarchData digging = DBManager.inst.DB_March.Get(march);
                // The gathering window equals the dig time set for the map's config id.
                Assert.Equal(ConfigManager.inst.DB_TreasureMap.Get(map.ConfigId).dig_time, digging.endTime - digging.startTime);
                AllianceBuildingTests.RevisitUntil(game, site, () => DBManager.inst.DB_March.Get(march) == null);

                // The dig report (the mail's report tab) shows the map's drop, now in the bag; the site and the map are gone.
                UIManager.inst.publicHUD.OnMailBtnPressed();
                MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
                // The report toggle is found by its name, the Report category. SendMessage runs
                // its OnClick the way a tap would.
                mails.toggles.First(t => t.name == MailCategory.Report.ToString()).SendMessage("OnClick");
                MailListRender row = null;
                // Waits for the report list to show a dig-complete mail, since reports arrive
                // after the march ends.
                Assert.True(game.Until(() => (row = mails.wc.GetComponentsInChildren<MailListRender>().FirstOrDefault(r => r.mail != null && r.mail.type == MailType.MAIL_TYPE_DIG_TREASURE_COMPLETE)) != null));
                row.OnClick();
                var drop = Object.FindObjectOfType<TreasureMapReportPopup>().GetComponentsInChildren<TreasureItemRenderer>().Where(r => r.ItemInfo != null)
                    .ToDictionary(r => r.ItemInfo.internalId, r => long.Parse(r.m_ItemCount.text.Substring(2)));
                // The drop always holds 1 to 3 food. The speed-up item may be missing from the
                // drop, so GetValueOrDefault counts it as zero.
                Assert.InRange(drop[20011], 1, 3);
                Assert.Equal(food + drop[20011], Count(20011));
                Assert.Equal(speedups + drop.GetValueOrDefault(20003), Count(20003));
                Assert.Equal(0, Count(20045));
                Assert.Null(DBManager.inst.DB_Treasure.Get(mapId));
                // Once dug, the map, its dig site record and the dig-site tile are all gone.
                Assert.Null(DBManager.inst.DB_DigSite.Get(mapId));
                Assert.NotEqual(TileType.Digsite, PVPMapData.MapData.GetTileAt(site).TileType);
            }
            finally
            {
                CloseAll();
                // The kingdom touch circle is closed separately, since CloseAll does not reach it.
                UIManager.inst.CloseKingdomTouchCircle();
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                game.Frames(5);
            }
        }

        [Fact]
        public void VipScreenShowsTheLevelAndVipItemsStartVipTimeAndRaiseTheLevel()
        {
            // The lord's VIP ran out while away: its level's construction speed went with it, and
            // the castle's boost list shows none.
            Assert.False(PlayerData.inst.hostPlayer.VIPActive);
            int loads = game.Received("player:loadUserBenefits").Count;
            Scene.TapAndPress("stronghold", "cityinfo");
            game.Sent("player:loadUserBenefits", loads);
            BoostCellItem construction = UIManager.inst.GetDlg<BoostsDlg>("Boost/BoostsDlg").cellsList.GetComponentsInChildren<BoostCellItem>()
                .First(c => c.gameObject.activeSelf && c.titleLb.text == BoostsConst.Key2Title["prop_construction_time_percent"]);
            // The construction cell shows "0" because the level's bonus is gone with VIP.
            Assert.Equal("0", construction.basicEffectLb.text);
            CloseAll();

            // The profile's second gear set is locked: its slot asks to activate VIP, and OK opens the
            // VIP screen on the level that unlocks it.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            var profile = UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg");
            // Waits until the profile fills the second gear slot's index, so its click handler is
            // set up.
            game.Until(() => profile.equipmentSwitchSlots[1].sortIndexText.text == "2");
            profile.equipmentSwitchSlots[1].OnItemSlotClicked();
            Object.FindObjectOfType<MessageBoxWith1Button>().OnOkayPressed();
            var dlg = UIManager.inst.GetDlg<VIPBacePopup>("VIP/VipBaseDlg");
            Assert.Equal("VIP 1", dlg.levelLabel.text);
            Assert.Equal("VIP 2", dlg.levelsPanel.selectedLevelLabel.text);
            // The levels panel shows one active entry per VIP level in config.
            Assert.Equal(ConfigManager.inst.DB_VIP_Level.Values.Count(), dlg.levelsPanel.levelGrid.GetComponentsInChildren<VIPLevelUIEntry>().Count(e => e.gameObject.activeSelf));
            Assert.False(PlayerData.inst.hostPlayer.VIPActive);

            // Get points: the VIP items; the owned VIP day is used from its row.
            dlg.OnGetPointsClicked();
            var row = UIManager.inst.GetDlg<VIPItemsDlg>("VIP/VIPItemsDlg").GetComponentsInChildren<VIPListItem>().Single(r => r.gameObject.activeSelf);
            // One VIP day item owned, so its row shows x1 and offers use.
            Assert.Equal("x1", row.ownNum.text);
            Assert.True(row.useBtn.gameObject.activeSelf);
            int sent = game.Received("Item:useConsumableItem").Count;
            EventDelegate.Execute(row.useBtn.onClick);
            Object.FindObjectOfType<ItemUseOrBuyPopup>().OnActionPressed();
            Assert.Equal(20046, (long)game.Sent("Item:useConsumableItem", sent)["item_id"]);
            Assert.True(PlayerData.inst.hostPlayer.VIPActive);
            Assert.Equal(0, Count(20046));
            // The VIP job sends the list back to the VIP screen, now active.
            Assert.True(UIManager.inst.IsTheCurrentDialog("VIP/VipBaseDlg"));
            Assert.Equal("vip_status_active", dlg.stateLabel.text);

            // VIP points from the bag: 200 reach level 2.
            CloseAll();
            UseFromBag(20047);
            Object.FindObjectOfType<ItemUseOrBuyPopup>().OnActionPressed();
            // This is the second item use of the test, after the VIP day, so it is read at sent +
            // 1.
            game.Sent("Item:useConsumableItem", sent + 1);
            // The 200 points of this item bring the lord from no points to level 2.
            Assert.Equal(200, PlayerData.inst.userData.vipPoint);
            Assert.Equal(2, PlayerData.inst.hostPlayer.VIPLevel);
            CloseAll();

            // VIP 2 opens the profile's second gear set: the lord wears its gear (none yet), and the
            // first set's gear again when switched back.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            profile = UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg");
            game.Until(() => profile.equipmentSwitchSlots[1].sortIndexText.text == "2");
            // The worn item ids are sorted before the switch, so switching back can be compared
            // regardless of order.
            long[] worn = Utils.GetAllEquipedItemData(BagType.Hero).Select(i => i.itemId).OrderBy(i => i).ToArray();
            sent = game.Received("Hero:changeOutfit").Count;
            profile.equipmentSwitchSlots[1].OnItemSlotClicked();
            // The second slot sends outfit index 2 and empties the worn gear. The first slot sends
            // 1 and restores the same items.
            Assert.Equal(2, (long)game.Sent("Hero:changeOutfit", sent)["outfit_index"]);
            Assert.Equal(2, PlayerData.inst.heroData.EquipSwitchIndex);
            Assert.Empty(Utils.GetAllEquipedItemData(BagType.Hero));
            profile.equipmentSwitchSlots[0].OnItemSlotClicked();
            Assert.Equal(1, (long)game.Sent("Hero:changeOutfit", sent + 1)["outfit_index"]);
            Assert.Equal(1, PlayerData.inst.heroData.EquipSwitchIndex);
            Assert.Equal(worn, Utils.GetAllEquipedItemData(BagType.Hero).Select(i => i.itemId).OrderBy(i => i).ToArray());
            CloseAll();
        }

        [Fact]
        public void BoostMenuRaisesAPeaceShieldAndAsksBeforeReplacingIt()
        {
            // The castle's city boost button.
            Scene.TapAndPress("stronghold", "cityBoost");
            var menu = UIManager.inst.GetDlg<BoostMenuDlg>("Boost/BoostMenu");
            var entries = menu.container.GetComponentsInChildren<BoostMenuItem>().Where(e => e.gameObject.activeInHierarchy).ToList();
            // Only the attack and peace shield boosts are listed, compared in sorted order.
            Assert.Equal(new[] { "boost_type_attack", "boost_type_peaceshield" }, entries.Select(e => e.boostName.text).OrderBy(n => n));
            BoostMenuItem shield = entries.Single(e => e.boostName.text == "boost_type_peaceshield");
            // The progress bar is hidden while no shield runs. It is shown again only after the
            // menu redraws.
            Assert.False(shield.progressBar.gameObject.activeSelf);
            EventDelegate.Execute(shield.GetComponent<UIButton>().onClick);
            var row = UIManager.inst.GetDlg<BoostsItemsDlg>("Boost/Boosts_Items").GetComponentsInChildren<BoostsListItem>().Single(r => r.gameObject.activeSelf);
            int sent = game.Received("Item:useConsumableItem").Count;
            EventDelegate.Execute(row.useBtn.onClick);
            // The single row uses the owned shield item 20048 straight away, without a count
            // popup, and returns to the boost menu.
            Assert.Equal(20048, (long)game.Sent("Item:useConsumableItem", sent)["item_id"]);
            Assert.True(Utils.CheckBoostIsStart(BoostType.peaceshield));
            Assert.True(UIManager.inst.IsTheCurrentDialog("Boost/BoostMenu"));
            // Forty frames let the menu refresh its entries. The shield entry is found again
            // because the old reference can be stale.
            game.Frames(40);
            shield = menu.container.GetComponentsInChildren<BoostMenuItem>().Single(e => e.gameObject.activeInHierarchy && e.boostName.text == "boost_type_peaceshield");
            Assert.True(shield.progressBar.gameObject.activeSelf);

            // A second shield while one runs asks before it replaces it.
            EventDelegate.Execute(shield.GetComponent<UIButton>().onClick);
            row = UIManager.inst.GetDlg<BoostsItemsDlg>("Boost/Boosts_Items").GetComponentsInChildren<BoostsListItem>().Single(r => r.gameObject.activeSelf);
            EventDelegate.Execute(row.useBtn.onClick);
            // With a shield running, use opens a two-button question instead of sending.
            var ask = Object.FindObjectOfType<DoubleButtonPopup>();
            Assert.NotNull(ask);
            game.Frames(5);
            // Five frames later the request count is unchanged, so nothing was sent before the
            // answer.
            Assert.Equal(sent + 1, game.Received("Item:useConsumableItem").Count);
            CloseAll();
        }

        [Fact]
        public void BoostListShowsTheBoostsOfEachTab()
        {
            // The castle's boost list button loads the boosts; the economy tab lists its kinds with their totals.
            int loads = game.Received("player:loadUserBenefits").Count;
            Scene.TapAndPress("stronghold", "cityinfo");
            var dlg = UIManager.inst.GetDlg<BoostsDlg>("Boost/BoostsDlg");
            game.Sent("player:loadUserBenefits", loads);
            // A local function re-reads the active titles sorted, so each tab is compared after it
            // redraws.
            string[] Titles() => dlg.cellsList.GetComponentsInChildren<BoostCellItem>().Where(c => c.gameObject.activeSelf).Select(c => c.titleLb.text).OrderBy(t => t).ToArray();
            // Each tab shows exactly the titles of the boost keys set for it, in any order.
            Assert.Equal(BoostsConst.BoostTypeDict[BoostsConst.BoostTabType.Economy].Select(k => BoostsConst.Key2Title[k]).OrderBy(t => t), Titles());
            BoostCellItem food = dlg.cellsList.GetComponentsInChildren<BoostCellItem>().First(c => c.titleLb.text == BoostsConst.Key2Title["prop_food_generation_percent"]);
            // The food cell shows the formatted total of the food generation benefit.
            Assert.Equal(BoostsConst.EffectString(DBManager.inst.DB_Local_Benefit.Get("prop_food_generation_percent").total), food.basicEffectLb.text);

            // The combat tab.
            dlg.tabs.SetCurrentTab((int)BoostsConst.BoostTabType.Combat);
            Assert.Equal(BoostsConst.BoostTypeDict[BoostsConst.BoostTabType.Combat].Select(k => BoostsConst.Key2Title[k]).OrderBy(t => t), Titles());
            CloseAll();
        }

        [Fact]
        public void ResourceItemsScreenBuysAndUsesAMissingResourceItem()
        {
            // A building's upgrade screen (its circle's upgrade button): "get more" wood opens the
            // resource items on the wood tab; no wood item owned, so its row offers the shop's.
            Scene.TapAndPress("university", "buildingupgrade");
            // Pressing "get more" wood on the upgrade screen opens the resource items filtered to
            // wood.
            UIManager.inst.GetDlg<BuildingConstruction>("BuildingConstruction").OnGetMoreWoodBtnPressed();
            var dlg = UIManager.inst.GetDlg<UserOrBuyResourceItemsDlg>("UserOrBuyResourceItemsDlg");
            var row = dlg.grid.GetComponentsInChildren<ShortCutItemRenderer>().Single(r => r.gameObject.activeSelf);
            // With no wood item owned, the row shows its buy content at the shop price of 20 gold.
            Assert.True(row.buyContent.activeSelf);
            Assert.Equal("20", row.price.text);
            string wood = dlg.wood.text;
            long gold = PlayerData.inst.hostPlayer.Currency;
            double stored = (double)game.Server.Handlers.State.Table("user_city")[0]["resources"]["wood"];
            int sent = game.Received("Item:buyAndUseConsumableGoods").Count;
            // Buy-and-use goes through the count popup and one request, which both charges gold
            // and adds the wood.
            row.OnBuyAndUseItem();
            Object.FindObjectOfType<ItemUseOrBuyPopup>().OnActionPressed();
            Assert.Equal(21004, (long)game.Sent("Item:buyAndUseConsumableGoods", sent)["goods_id"]);
            Assert.Equal(gold - 20, PlayerData.inst.hostPlayer.Currency);
            // The item is used on arrival, so none is left in the bag.
            Assert.Equal(0, Count(20012));
            // The server's stored wood rises by 1000, compared with no decimal places.
            Assert.Equal(stored + 1000, (double)game.Server.Handlers.State.Table("user_city")[0]["resources"]["wood"], 0);
            // The dialog's wood label is redrawn after the item is used.
            Assert.NotEqual(wood, dlg.wood.text);
            CloseAll();
        }

        [Fact]
        public void BagOffersUseOnlyForItemsUsedThereAndAtTheirCastleLevel()
        {
            // The bag's first tab: a speed-up and a shield are used where their screens use them (a
            // running job's speed-up, the boost menu), so they offer no use button; the 8-hour speed-up
            // also tells the castle level it needs, which the lord's castle has not reached. Nor do the
            // other kinds held that their screens use: the teleports of the map's marker and invade
            // button, the city's rename, the plot key, the dungeon's finish.
            var bag = OpenBag();
            bag.buttonBar.OnClickHandler(bag.buttonBar.buttons[0]);
            // A local function selects the item and returns its row group, whose buttons reflect
            // the selection.
            ItemGroupRenderer Select(long itemId)
            {
                ItemRenderer item = bag.itemStore.GetComponentsInChildren<ItemRenderer>().First(r => r.gameObject.activeSelf && r.ItemID == itemId);
                item.OnItemClickHandler();
                return item.GetComponentInParent<ItemGroupRenderer>();
            }
            // Food is used from the bag, so its use button shows. The speed-up and shield do not
            // show it.
            Assert.True(Select(20011).useBt.gameObject.activeSelf);
            Assert.False(Select(20002).useBt.gameObject.activeSelf);
            Assert.False(Select(20021).useBt.gameObject.activeSelf);
            long[] usedElsewhere = { 20022, 20032, 20035, 20036, 20051, 20055, 20061, 20082, 20083, 20085, 20604 };
            // Only ids actually held are checked, since an item not owned has no renderer to
            // select.
            foreach (long held in usedElsewhere.Where(id => Count(id) > 0))
            {
                Assert.False(Select(held).useBt.gameObject.activeSelf);
            }
            ItemGroupRenderer eightHours = Select(20043);
            Assert.False(eightHours.useBt.gameObject.activeSelf);
            // The 8-hour speed-up shows its requirement line in place of use, with the requirement
            // text key.
            Assert.True(eightHours.require.gameObject.activeSelf);
            Assert.Equal("item_requirement_description", eightHours.require.text);
            CloseAll();
        }
    }
}
