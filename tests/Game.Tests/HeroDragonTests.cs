/*
 * Drives the hero, legend, dragon and dragon knight screens through their own UI handlers inside
 * one shared running game. Each test checks four things: the request the handler sends, its
 * arguments, the row the fixture's server keeps, and the client state once the reply is handled.
 * Each request is awaited with the same pattern: the test snapshots the request count with Count,
 * acts, then calls Sent, which waits until the count rises. The constructor attaches a Unity log
 * handler so that NoErrors fails on any error or exception logged during the frames, and Dispose
 * detaches it and closes whatever the test left open. The dragon and knight tests build on Hatch,
 * SummonKnight and LevelKnight, which return at once when their state already exists, so these
 * tests run in any order against the one game.
 */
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
    /// The hero and dragon jobs, started where the program starts them: legend
    /// recruit (a further tavern slot), the hero chamber (skill, experience, devour, dismiss), hero
    /// card summon and its share, the hero roster (level-up, fragments, star-up), the hero council,
    /// dragon hatch, name and rename, dragon skills and stars, dragon temperament, dragon
    /// emblem inlay, dragon knight summon, level-up and rename, dragon knight
    /// talents (the active talent played, battle skills) and the dragon knight arena (comparison,
    /// matches, title rewards).
    /// </summary>
    [Collection("Game")]
    public class HeroDragonTests : IDisposable
    {
        /// <summary>
        /// The fixture shared by the "Game" collection; xunit runs the tests of one collection one
        /// after another, so no two tests drive this game at once.
        /// </summary>
        private readonly GameFixture game;

        /// <summary>
        /// Messages of errors and exceptions logged since this test's constructor, each followed by
        /// its stack trace; NoErrors fails with all of them joined by separator lines.
        /// </summary>
        private readonly List<string> errors = new List<string>();

        /// <summary>
        /// xunit builds a new instance for every test, so this runs before each one; game.Fresh is
        /// called before the log handler is attached, so nothing it logs is counted against the
        /// test.
        /// </summary>
        public HeroDragonTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Receives every Unity log message while attached; only the Error and Exception types are
        /// kept, so warnings and plain logs never fail a test.
        /// </summary>
        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                errors.Add(condition + "\n" + stackTrace);
            }
        }

        /// <summary>No error or exception was logged (a callback that threw inside the frame loop).</summary>
        private void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n----\n", errors));

        /// <summary>
        /// Detaches the log handler first, so nothing logged during teardown is collected; then
        /// closes every popup, then the dialog, unselects any selected building and advances two
        /// frames before the next test starts.
        /// </summary>
        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            BuildingController.UnselectBuilding();
            game.Frames(2);
        }

        /// <summary>
        /// The number of requests of this action the fixture has received so far; tests take it
        /// before an action, so earlier requests of the same action are never mistaken for the new
        /// one.
        /// </summary>
        private int Count(string action) => game.Received(action).Count;

        /// <summary>game.Sent, telling the errors logged meanwhile when the request does not come.</summary>
        private JsonObject Sent(string action, int before)
        {
            // Waits until a request beyond the snapshot has arrived; when it never does, NoErrors
            // fails first with whatever was logged, and only when nothing was logged does the call
            // fall through to game.Sent.
            if (!game.Until(() => Count(action) > before))
            {
                NoErrors();
            }
            return game.Sent(action, before);
        }

        /// <summary>
        /// Looks the open dialog up by the prefab path it was opened with; the path must match
        /// exactly.
        /// </summary>
        private static T Dlg<T>(string path) where T : Dialog => UIManager.inst.GetDlg<T>(path);

        /// <summary>
        /// The last active instance that FindObjectsOfType returns, skipping inactive ones; null
        /// when none is active, which is how the tests prove a popup has closed.
        /// </summary>
        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);

        /// <summary>
        /// The city's current silver, read as a long so the tests can compare it with simple sums
        /// such as silver - 1000.
        /// </summary>
        private static long Silver => (long)PlayerData.inst.playerCityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER);

        /// <summary>
        /// Matches the card by the config id in its private _data field; Single throws when the
        /// card is missing or shown twice, so a wrong card list fails at this lookup.
        /// </summary>
        private static LegendCard RecruitCard(LegendRecruitment dlg, long legendId) => dlg.wc.GetComponentsInChildren<LegendCard>().Single(c => Field<LegendCard.Data>(c, "_data").configId == legendId);

        [Fact]
        public void TavernRecruitsALegendForItsSilver()
        {
            // Opens the recruit dialog from the lair's circle; LairButton asserts that the button
            // is active.
            LairButton("recruitLegend");
            LegendRecruitment dlg = Dlg<LegendRecruitment>("Legend/LegendRecruitmentDlg");
            long silver = Silver;
            int before = Count("Legend:recruit");
            // Recruits legend 5001, which the city can afford.
            RecruitCard(dlg, 5001).OnCardClicked();
            JsonObject args = Sent("Legend:recruit", before);
            // The request names the legend, the tavern building and the city; all three must match
            // the client's own ids.
            Assert.Equal(5001, (long)args["legend_config_id"]);
            Assert.Equal(CityManager.inst.mTavern.mID, (long)args["building_id"]);
            Assert.Equal(PlayerData.inst.cityId, (long)args["city_id"]);
            // Recruiting 5001 costs 1000 silver, and the city's silver has dropped by that amount
            // once the reply is handled.
            Assert.Equal(silver - 1000, Silver);
            // A freshly recruited legend starts at level 1 in the client's legend table.
            Assert.Equal(1, DBManager.inst.DB_Legend.GetLegend(5001).Level);

            // Percival costs more silver than the city has: the silver view opens instead.
            CityManager.ResourceTypes? shown = null;
            // Records which resource view the click asked for; it stays null when the event is not
            // raised.
            Action<CityManager.ResourceTypes> onShown = type => shown = type;
            GameEngine.Instance.events.onCityHUDResourceClicked += onShown;
            // Clicks the card of legend 5003.
            RecruitCard(dlg, 5003).OnCardClicked();
            // Detached right after the click, so only an event raised during the click itself is
            // captured.
            GameEngine.Instance.events.onCityHUDResourceClicked -= onShown;
            game.Frames(5);
            Assert.Equal(CityManager.ResourceTypes.SILVER, shown);
            // The count is still one above the snapshot: the unaffordable card sent no recruit
            // request.
            Assert.Equal(before + 1, Count("Legend:recruit"));
            NoErrors();
        }

        /// <summary>
        /// The client's cached legend; null once the legend has been dismissed or devoured.
        /// </summary>
        private static LegendData Legend(long legendId) => DBManager.inst.DB_Legend.GetLegend(legendId);

        /// <summary>The legend's row the server keeps.</summary>
        private JsonObject KeptLegend(long legendId) => ((JsonArray)game.Server.Handlers.State.Tables["user_legend"]["legends"]).OfType<JsonObject>().SingleOrDefault(l => (long)l["legend_id"] == legendId);

        /// <summary>The hero chamber (the lair's circle), and there the legend's detail.</summary>
        private LegendDetailDlg LegendDetail(long legendId)
        {
            // Opening the chamber loads the legends, so the list is only read after the
            // Legend:loadLegends request has arrived.
            int before = Count("Legend:loadLegends");
            LairButton("ownedLegend");
            Sent("Legend:loadLegends", before);
            LegendListDlg list = Dlg<LegendListDlg>("Legend/LegendListDlg");
            // Only slots whose content is active count here, so empty slots never match; the icon
            // click opens the detail of that legend.
            list.grid.GetComponentsInChildren<LegendItem>().Single(i => i.content.activeSelf && i.legendID == legendId).LegendIconClick();
            return Dlg<LegendDetailDlg>("Legend/LegendDetailDlg");
        }

        [Fact]
        public void HeroChamberListsTheLegendsAndDismissesOne()
        {
            // Opens legend 5002's detail; the list dialog stays open beneath it.
            LegendDetailDlg detail = LegendDetail(5002);
            LegendListDlg list = Dlg<LegendListDlg>("Legend/LegendListDlg");
            // Before any purchase the chamber offers four slots.
            Assert.Equal("4", list.totalLegend.text);
            // The owned count label equals the number of legends in the client's table.
            Assert.Equal(DBManager.inst.DB_Legend.Datas.Count.ToString(), list.ownLegend.text);

            // The disband button only opens a confirmation; the request is sent by its right
            // button, so the snapshot is taken in between.
            detail.OnDisbandBtnPress();
            int before = Count("Legend:disband");
            Top<DoubleButtonPopup>().OnRightButtonPressed();
            JsonObject args = Sent("Legend:disband", before);
            Assert.Equal(5002, (long)args["legend_id"]);
            // The disband names the lair's building id, not the tavern's.
            Assert.Equal(Lair.mBuildingID, (long)args["building_id"]);
            // After the dismissal the list is the current dialog again, so the detail has closed.
            Assert.True(UIManager.inst.IsTheCurrentDialog("Legend/LegendListDlg"));
            Assert.Null(KeptLegend(5002));
            Assert.Null(Legend(5002));
            // The dismissed legend no longer fills a slot in the list's grid.
            Assert.DoesNotContain(list.grid.GetComponentsInChildren<LegendItem>(), i => i.content.activeSelf && i.legendID == 5002);
            // The owned count label follows the client's table, which now holds one legend less.
            Assert.Equal(DBManager.inst.DB_Legend.Datas.Count.ToString(), list.ownLegend.text);

            // The add button offers the fifth slot for the slot table's 500 gold: bought, the chamber has five.
            long gold = PlayerData.inst.userData.currency.gold;
            // The add button opens the popup that sells a further slot.
            list.OnAddBtnPressed();
            GetMoreLegendDlg more = Top<GetMoreLegendDlg>();
            Assert.Equal("500", more.m_Price.text);
            before = Count("Legend:unlockTavernSlot");
            more.OnGetButtonPressed();
            // The unlock request is awaited before the gold and slot checks, because both change
            // only once the reply arrives.
            Sent("Legend:unlockTavernSlot", before);
            Assert.Equal(gold - 500, PlayerData.inst.userData.currency.gold);
            // The client's legend table now reports five slots, and the label and the grid below
            // follow it.
            Assert.Equal(5, DBManager.inst.DB_Legend.GetSlotNum());
            Assert.Equal("5", list.totalLegend.text);
            Assert.Equal(5, list.grid.GetComponentsInChildren<LegendItem>().Length);
            // The purchase popup closes itself after a successful buy.
            Assert.Null(Top<GetMoreLegendDlg>());
            NoErrors();
        }

        [Fact]
        public void LegendSkillIsRaisedForSilverAndSkillPoints()
        {
            LegendDetailDlg detail = LegendDetail(5004);
            // The first skill item of the detail, named charge here.
            LegendSkillItem charge = detail.skills[0];
            // Precondition: the upgrade button is enabled before the raise.
            Assert.True(charge.upgradeButton.isEnabled);
            long silver = Silver;
            // The remaining skill points are read from their label, so the test compares label
            // against label.
            int points = int.Parse(detail.remainSkillPoint.text);
            int before = Count("Legend:upgradeSkill");
            charge.OnUpdateSkillBtPress();
            // Raising the skill sends skill id 6101.
            Assert.Equal(6101, (long)Sent("Legend:upgradeSkill", before)["skill_id"]);
            // The server stores the raised skill's id as the first entry of the legend's skills.
            Assert.Equal(6101, (long)KeptLegend(5004)["skills"][0]);
            // The client's legend carries exactly that one skill id.
            Assert.Equal(new[] { 6101 }, Legend(5004).Skills);
            // The level label now ends with 2.
            Assert.EndsWith("2", charge.skillLevel.text);
            // After this raise the skill's upgrade part is hidden.
            Assert.False(charge.upgradeContent.activeSelf);
            // This raise takes 200 silver and 2 skill points.
            Assert.Equal(silver - 200, Silver);
            Assert.Equal((points - 2).ToString(), detail.remainSkillPoint.text);
            NoErrors();
        }

        /// <summary>The legend's detail, its experience button, and the experience and devour screen on that tab.</summary>
        private LegendAddExpAndDevourDialog LegendExp(long legendId, int tab)
        {
            // AddExp on the detail opens the experience and devour dialog; in these tests tab 0
            // shows the experience page and tab 1 the devour page.
            LegendDetail(legendId).AddExp();
            LegendAddExpAndDevourDialog dlg = Dlg<LegendAddExpAndDevourDialog>("Legend/LegendAddExpAndDevourDialog");
            dlg.m_Tabs.SetCurrentTab(tab);
            return dlg;
        }

        [Fact]
        public void LegendDrinksExperiencePotionsFromTheBag()
        {
            // Opens legend 5004's experience page.
            LegendExpDialog page = LegendExp(5004, 0).m_ExpPage;
            long xp = Legend(5004).Xp;
            // Item 20056 is the potion shown in the first slot.
            long potions = ItemCount(20056);
            // The slot shows its count as "x " followed by the number in the bag, read from its
            // private m_Count label.
            Assert.Equal("x " + potions, Field<UILabel>(page.m_Slots[0], "m_Count").text);
            // Selecting the slot is what enables the add button.
            page.m_Slots[0].OnSlotPressed();
            Assert.True(page.m_AddExpButton.isEnabled);
            int before = Count("Item:useMultiConsumableItem");
            page.OnAddExpPressed();
            // Potions go through the generic multi-item use, together with the legend's id.
            JsonObject args = Sent("Item:useMultiConsumableItem", before);
            Assert.Equal(5004, (long)args["legend_id"]);
            // The items object is keyed by the item id as a string and holds the count used, here
            // 1.
            Assert.Equal(1, (long)args["items"]["20056"]);
            // One potion 20056 gives 100 experience, on the server and in the client alike.
            Assert.Equal(xp + 100, (long)KeptLegend(5004)["xp"]);
            Assert.Equal(xp + 100, Legend(5004).Xp);
            // The bag and the slot's label both drop by the one potion used.
            Assert.Equal(potions - 1, ItemCount(20056));
            Assert.Equal("x " + (potions - 1), Field<UILabel>(page.m_Slots[0], "m_Count").text);

            // None of the medium potion in the bag: its slot offers it from the shop.
            page.m_Slots[1].OnSlotPressed();
            // The store dialog opens for item 20057, read from its private info field.
            Assert.Equal(20057, Field<ShopStaticInfo>(Top<StoreBuyAndUseDialog>(), "info").Item_InternalId);
            NoErrors();
        }

        [Fact]
        public void LegendDevoursAnotherForItsExperience()
        {
            // Opens legend 5004's devour page.
            LegendDevourDialog page = LegendExp(5004, 1).m_DevourPage;
            // The experience of both legends is taken before the devour.
            long xp = Legend(5004).Xp;
            long eaten = Legend(5005).Xp;
            // Tapping legend 5005 in the grid moves it into the first devour slot; Single fails
            // when it is not listed exactly once.
            page.m_Grid.GetComponentsInChildren<LegendDevourSlot>().Single(s => s.GetLegendData().LegendID == 5005).OnClicked();
            // Same instance: the devour slot holds the client's cached legend object itself, not a
            // copy of it.
            Assert.Same(Legend(5005), page.m_DevourSlots[0].GetLegendData());
            Assert.True(page.m_DevourButton.isEnabled);
            // The devour button only opens a confirmation; the request follows its okay button, so
            // the snapshot is taken in between.
            page.OnDevourLegend();
            int before = Count("Legend:devour");
            Top<DevourLegendPopup>().OnOkayPressed();
            JsonObject args = Sent("Legend:devour", before);
            // The devoured legends are sent as an array; 5005 is its first entry.
            Assert.Equal(5005, (long)args["devoured_legends"][0]);
            Assert.Null(KeptLegend(5005));
            // The eater gains all of the eaten legend's experience: for example 300 plus 120 gives
            // 420.
            Assert.Equal(xp + eaten, (long)KeptLegend(5004)["xp"]);
            Assert.Null(Legend(5005));
            Assert.Equal(xp + eaten, Legend(5004).Xp);
            // The devoured legend leaves the grid, and its devour slot is emptied.
            Assert.DoesNotContain(page.m_Grid.GetComponentsInChildren<LegendDevourSlot>(), s => s.GetLegendData().LegendID == 5005);
            Assert.Null(page.m_DevourSlots[0].GetLegendData());
            NoErrors();
        }

        /// <summary>
        /// The hero id a roster slot shows, read from its private _parliamentHeroInfo field.
        /// </summary>
        private static long HeroOf(HeroInventorySlot slot) => Field<ParliamentHeroInfo>(slot, "_parliamentHeroInfo").internalId;

        /// <summary>
        /// The player's hero card for that legend id; null until the hero has been summoned.
        /// </summary>
        private static LegendCardData Card(long legendId) => DBManager.inst.DB_LegendCard.Get(PlayerData.inst.uid, legendId);

        /// <summary>
        /// The bag's count of an item.
        /// </summary>
        private static long ItemCount(long itemId) => ItemBag.Instance.GetItemCount(itemId);

        [Fact]
        public void HeroCouncilRecruitSummonsAHeroWithSummonItems()
        {
            int before = Count("Legend:getTempleInfo");
            // Taps the hero council and its recruit button; the dialog first loads the temple
            // info.
            TapAndPress("hero_council", "id_hero_recruit");
            Sent("Legend:getTempleInfo", before);
            HeroRecruitDlg dlg = Dlg<HeroRecruitDlg>("HeroCard/HeroRecruitDlg");
            // The temple data for this player is in the client's table once that reply is handled.
            Assert.NotNull(DBManager.inst.DB_LegendTemple.Get(PlayerData.inst.uid));
            long items = ItemCount(41101);
            // The gold slot asks 1 item for one summon and 9 for ten.
            Assert.Equal("1", dlg.goldSlot.m_OncePrice.text);
            Assert.Equal("9", dlg.goldSlot.m_TenTimesPrice.text);

            before = Count("Legend:templeSummon");
            // One paid summon with the gold slot.
            dlg.goldSlot.OnRecruitOnce();
            JsonObject args = Sent("Legend:templeSummon", before);
            // The request carries type 1 and free 0.
            Assert.Equal(1, (int)args["type"]);
            Assert.Equal(0, (int)args["free"]);
            // The seeded draw gives hero 1003, whose card now exists, and one summon item has been
            // used.
            Assert.NotNull(Card(1003));
            Assert.Equal(items - 1, ItemCount(41101));
            // The lucky draw dialog shows the result.
            Assert.NotNull(Dlg<HeroRecruitLuckyDrawDialog>("HeroCard/HeroRecruitLuckyDrawDialog"));
            // Checked modulo ten, so the assertion holds for any summon count that ends in one
            // after this summon.
            Assert.Equal(1, DBManager.inst.DB_LegendTemple.Get(PlayerData.inst.uid).SpecialSummonCount % 10);

            // Morgana is of the announced quality: once her card has turned, the share is offered for
            // a small chest; agreed, the kingdom's chat tells of her and the chest is in the bag.
            Assert.True(game.Until(() => Top<HeroCardAnnouncePopup>() != null));
            long chests = ItemCount(20041);
            before = Count("legend:showoffLegend");
            // Clicked through UICamera, so the button's own click handling runs.
            UICamera.Click(Top<HeroCardAnnouncePopup>().buttonAgree.gameObject);
            // The share request carries the ids of the shared heroes, here only 1003.
            Assert.Equal(new long[] { 1003 }, Sent("legend:showoffLegend", before)["legend_ids"].AsArray().Select(id => (long)id));
            // The small chest is item 20041, and one has been added to the bag.
            Assert.Equal(chests + 1, ItemCount(20041));
            Chat.ChatManager chat = GameEngine.Instance.ChatManager;
            // The kingdom channel's messages must include the broadcast key, with the hero's name
            // key as parameter "0" and the player as sender.
            Assert.Contains(chat.GetChatChannel(chat.kingdomChannelId).Messages, m => m.localizationKey == "tavern_lucky_star_hero_broadcast_description"
                && (string)m.localizationParam["0"] == "hero_name_morgana" && m.senderName == PlayerData.inst.userData.userName);
            // The share popup closes after agreeing.
            Assert.Null(Top<HeroCardAnnouncePopup>());

            // Ten summons cost nine items; with fewer the slot sends nothing.
            UIManager.inst.BackToPreDlg();
            // Precondition: fewer than nine summon items remain after the earlier summon.
            Assert.True(ItemCount(41101) < 9);
            before = Count("Legend:templeSummon");
            dlg.goldSlot.OnRecruitTenTimes();
            // Gives a wrongly sent request five frames to arrive before the count is compared with
            // the snapshot.
            game.Frames(5);
            Assert.Equal(before, Count("Legend:templeSummon"));
            NoErrors();
        }

        /// <summary>Uses an item of the bag (the HUD's bag button, its first tab): the item is selected and its use pressed.</summary>
        internal static void UseFromBag(long itemId)
        {
            // Requires the item to be in the bag: First throws when no renderer shows that id, and
            // First rather than Single allows the same item to be shown more than once.
            UIManager.inst.publicHUD.OnBagBtnPressed();
            ItemStoreAndShopDlg bag = Dlg<ItemStoreAndShopDlg>("ItemStore/ItemStoreDlg");
            bag.buttonBar.OnClickHandler(bag.buttonBar.buttons[0]);
            ItemRenderer item = bag.itemStore.GetComponentsInChildren<ItemRenderer>().First(r => r.ItemID == itemId);
            // Selecting the item before pressing use, because the use goes through the item's
            // group renderer.
            item.OnItemClickHandler();
            item.GetComponentInParent<ItemGroupRenderer>().OnUseItem();
        }

        [Fact]
        public void HeroCardFromTheBagSummonsItsHero()
        {
            int before = Count("Legend:openHeroCard");
            UseFromBag(41102);
            // Using the bag's hero card sends Legend:openHeroCard with the card's item id.
            Assert.Equal(41102, (long)Sent("Legend:openHeroCard", before)["item_id"]);
            Assert.NotNull(Card(1003));
            // The bag held one card item 41102, so none is left.
            Assert.Equal(0, ItemCount(41102));
            // The summoned hero is shown in the same lucky draw dialog that the temple summon
            // uses.
            Assert.NotNull(Dlg<HeroRecruitLuckyDrawDialog>("HeroCard/HeroRecruitLuckyDrawDialog"));
            NoErrors();
        }

        [Fact]
        public void HeroInventorySummonsFromFragmentsAndStarsUpByLevel()
        {
            int before = Count("legend:getHeroList");
            // The roster opens through the council's inventory button and loads the hero list
            // first.
            TapAndPress("hero_council", "id_hero_inventory");
            Sent("legend:getHeroList", before);
            HeroInventoryDlg dlg = Dlg<HeroInventoryDlg>("HeroCard/HeroInventoryDlg");
            // Checked right away, so an error while the roster is being built fails here rather
            // than at a later step.
            NoErrors();
            // The roster's slots, read from its private _heroTable.
            HeroInventorySlot[] slots = Field<UITable>(dlg, "_heroTable").GetComponentsInChildren<HeroInventorySlot>();
            // Hero 1001 is already on the roster.
            Assert.Contains(slots, s => HeroOf(s) == 1001);

            // Ten chips of Merlin summon him.
            HeroInventorySlot merlin = slots.Single(s => HeroOf(s) == 1002);
            before = Count("Legend:chipSummon");
            merlin.OnSummonButtonClicked();
            // The summon from chips sends the legend id 1002.
            Assert.Equal(1002, (int)Sent("Legend:chipSummon", before)["legend_id"]);
            Assert.NotNull(Card(1002));
            // All of hero 1002's chips were used, so item 41002 is gone from the bag.
            Assert.Equal(0, ItemCount(41002));
            // Back from the summon result to the roster.
            UIManager.inst.BackToPreDlg();

            // Arthur (level 6, 12 chips) goes to two stars; Gawain (level 2) is refused below level 5.
            slots.Single(s => HeroOf(s) == 1001).OnHeroCardClicked();
            before = Count("Legend:upgradeStar");
            // The star-up is pressed in the hero's info popup, which the card click opened.
            Top<HeroInventoryInfoPopup>().OnStarUpgradeClicked();
            Assert.Equal(1001, (int)Sent("Legend:upgradeStar", before)["legend_id"]);
            // The star-up takes hero 1001 to two stars.
            Assert.Equal(2, Card(1001).Star);
            // Star-up costs ten chips: 12 less 10 leaves 2 of item 41001.
            Assert.Equal(2, ItemCount(41001));
            UIManager.inst.CloseAllPopup();

            // Hero 1004's popup; its star-up is refused below level 5.
            slots.Single(s => HeroOf(s) == 1004).OnHeroCardClicked();
            Top<HeroInventoryInfoPopup>().OnStarUpgradeClicked();
            // The refusal shows a confirm popup and no request is made.
            Assert.NotNull(Top<CommonConfirmPopup>());
            game.Frames(5);
            // The count is still one above the snapshot taken before Arthur's star-up, so hero
            // 1004 sent nothing.
            Assert.Equal(before + 1, Count("Legend:upgradeStar"));
            // Hero 1004 stays at one star.
            Assert.Equal(1, Card(1004).Star);
            NoErrors();
        }

        [Fact]
        public void HeroCardDrinksExperienceItemsToItsNextLevel()
        {
            int before = Count("legend:getHeroList");
            TapAndPress("hero_council", "id_hero_inventory");
            Sent("legend:getHeroList", before);
            // Hero 1001's slot in the roster, found through the private _heroTable.
            HeroInventorySlot arthur = Field<UITable>(Dlg<HeroInventoryDlg>("HeroCard/HeroInventoryDlg"), "_heroTable").GetComponentsInChildren<HeroInventorySlot>().Single(s => HeroOf(s) == 1001);
            arthur.OnHeroCardClicked();
            // The info popup's level button opens the level-up popup.
            Top<HeroInventoryInfoPopup>().OnLevelUpgradeClicked();

            // One thousand-experience item, typed into its count, takes him a level up (each level asks 100 more).
            HeroCardLevelUpPopup popup = Top<HeroCardLevelUpPopup>();
            // The component of item 41201; components without item info are skipped.
            HeroUseExpItemComponent item = popup.GetComponentsInChildren<HeroUseExpItemComponent>().Single(i => i.ItemInfo != null && i.ItemInfo.internalId == 41201);
            // The card object read here is checked again below, so the client updates it in place.
            LegendCardData card = Card(1001);
            (long level, long xp, long levelXp, long items) = (card.Level, card.XP, card.CurrentLevelXP, ItemCount(41201));
            // Precondition: one 1000-experience item covers this level's requirement, and the rest
            // stays below the next level's requirement, so exactly one level is gained.
            long needed = HeroCardUtils.GetRequiredExpToNextLevel(1001, level);
            Assert.True(needed <= 1000 && 1000 - needed < HeroCardUtils.GetRequiredExpToNextLevel(1001, level + 1));
            StandardProgressBar bar = Field<StandardProgressBar>(item, "_ProcessBar");
            // The count is typed into the bar's input: it is focused by a click, "1" is inserted,
            // and OnInputChange applies the value.
            UICamera.Click(bar.input.gameObject);
            bar.input.Insert("1");
            bar.OnInputChange();
            // With one item chosen, the confirm button is enabled.
            Assert.True(Field<UIButton>(popup, "_ConfirmButton").isEnabled);
            before = Count("Item:useMultiConsumableItem");
            popup.OnConfirmButtonClicked();
            JsonObject args = Sent("Item:useMultiConsumableItem", before);
            // The same multi-item use as for legends, keyed by the hero's legend id.
            Assert.Equal(1001, (long)args["legend_id"]);
            Assert.Equal(1, (long)args["items"]["41201"]);
            // The server's legend row for this player and hero 1001.
            JsonObject kept = game.Server.Handlers.State.Table("legend").OfType<JsonObject>().Single(r => (long)r["uid"] == PlayerData.inst.uid && (long)r["legend_id"] == 1001);
            // The level goes up by one, the total experience by 1000, and the current-level
            // experience by 1000 less the requirement; for example with 50 kept and 600 needed it
            // becomes 450.
            Assert.Equal((level + 1, xp + 1000, levelXp + 1000 - needed), ((long)kept["level"], (long)kept["xp"], (long)kept["current_level_xp"]));
            Assert.Equal((level + 1, xp + 1000, levelXp + 1000 - needed), (card.Level, card.XP, card.CurrentLevelXP));
            Assert.Equal(items - 1, ItemCount(41201));
            // The popup's level label is updated some frames later, so the test waits for it.
            Assert.True(game.Until(() => Field<UILabel>(Field<HeroLevelUpInfoComponent>(popup, "_HeroLevelUpInfo"), "_CurLevelLabel").text == (level + 1).ToString()));
            NoErrors();
        }

        [Fact]
        public void HeroInventoryFragmentTabShowsTheTappedFragment()
        {
            int before = Count("legend:getHeroList");
            TapAndPress("hero_council", "id_hero_inventory");
            Sent("legend:getHeroList", before);
            HeroInventoryDlg dlg = Dlg<HeroInventoryDlg>("HeroCard/HeroInventoryDlg");

            // The last tab lists the heroes whose fragments are held; Gawain's shows his fragments' detail beside it.
            UIButtonBar tabs = Field<EquipmentForgeTabBar>(dlg, "_tabBar").bar;
            // Button 18 of the private tab bar is the last tab, the fragment tab.
            tabs.OnClickHandler(tabs.buttons[18]);
            // The roster dialog stays open on this tab.
            Assert.True(dlg.gameObject.activeInHierarchy);
            // The fragment slots, read from the private _heroFragmentTable.
            HeroInventoryFragmentSlot[] slots = Field<UITable>(dlg, "_heroFragmentTable").GetComponentsInChildren<HeroInventoryFragmentSlot>();
            HeroInventoryFragmentSlot gawain = slots.Single(s => Field<ParliamentHeroInfo>(s, "_parliamentHeroInfo").internalId == 1004);
            // Tapping hero 1004's fragment slot shows its detail.
            gawain.OnFragmentClicked();
            Assert.True(Field<GameObject>(dlg, "_leftHeroFragmentRoot").activeInHierarchy);
            // The side panel shows the localized name of item 41004.
            Assert.Equal(ConfigManager.inst.DB_Items.GetItem(41004).LocName, Field<UILabel>(dlg, "_leftHeroFragmentName").text);
            // Only the tapped slot is highlighted.
            Assert.Equal(new[] { gawain }, slots.Where(s => Field<GameObject>(s, "_highlightNode").activeSelf));
            // Back to all heroes: the roster opens again on the tab it was left on.
            tabs.OnClickHandler(tabs.buttons[0]);
            NoErrors();
        }

        [Fact]
        public void HeroCouncilAppointsAndDismissesAHero()
        {
            int before = Count("legend:getHeroList");
            // The council opens through the parliament button and loads the hero list first.
            TapAndPress("hero_council", "id_hero_parliament");
            Sent("legend:getHeroList", before);
            HeroParliamentDialog council = Dlg<HeroParliamentDialog>("HeroCard/HeroParliamentDlg");
            // The seat whose title position is 2, from the council's private list.
            HeroParliamentTitleItem seat = Field<List<HeroParliamentTitleItem>>(council, "parliamentItemList").Single(t => t.GetTitlePosition() == 2);
            seat.OnItemClicked();
            HeroPositionAssignDlg assign = Dlg<HeroPositionAssignDlg>("HeroCard/HeroPositionAssignDlg");
            // The assign dialog lists at least one hero to appoint.
            Assert.NotEmpty(assign.GetComponentsInChildren<HeroPositionAssignSlot>());

            before = Count("Legend:appointLegend");
            // The dialog chooses the hero itself, so the test reads the appointed id back from the
            // request.
            assign.OnAssignButtonClicked();
            JsonObject args = Sent("Legend:appointLegend", before);
            Assert.Equal(2, (int)args["position"]);
            long seated = (long)args["legend_id"];
            // Once appointed, the card is marked as assigned and position 2 counts as taken.
            Assert.True(Card(seated).PositionAssigned);
            Assert.True(HeroCardUtils.IsPositionAssigned(2));

            before = Count("Legend:resignLegend");
            // Dismissing sends the position, not the hero.
            assign.OnDismissButtonClicked();
            Assert.Equal(2, (int)Sent("Legend:resignLegend", before)["position"]);
            // The same card is marked as no longer assigned.
            Assert.False(Card(seated).PositionAssigned);

            // Backing out before the appointment's reply comes: the reply still lands without an error.
            before = Count("Legend:appointLegend");
            assign.OnAssignButtonClicked();
            // Backed out right after the appointment was sent, before its reply.
            assign.OnBackButtonPress();
            Sent("Legend:appointLegend", before);
            // The reply still marks the card as assigned after the dialog has gone.
            Assert.True(game.Until(() => Card(seated).PositionAssigned));
            // Five more frames let any late callback log an error before NoErrors is checked.
            game.Frames(5);
            NoErrors();
            // Reopened from the seat, the dialog dismisses the hero again, and the wait confirms
            // that the card is free.
            seat.OnItemClicked();
            before = Count("Legend:resignLegend");
            Dlg<HeroPositionAssignDlg>("HeroCard/HeroPositionAssignDlg").OnDismissButtonClicked();
            Sent("Legend:resignLegend", before);
            Assert.True(game.Until(() => !Card(seated).PositionAssigned));
            NoErrors();
        }

        /// <summary>
        /// The player's dragon; null until it has been hatched, which Hatch checks.
        /// </summary>
        private static DragonData Dragon => PlayerData.inst.dragonData;

        /// <summary>
        /// The lair found by building type; the cast throws when that building is of another
        /// controller type.
        /// </summary>
        private static BuildingControllerDragonLair Lair => (BuildingControllerDragonLair)CitadelSystem.inst.GetBuildingByType("dragon_lair");

        /// <summary>Taps the dragon lair, as its collider would, and taps its circle button of that id.</summary>
        internal static void LairButton(string id)
        {
            // TapAndPress taps the lair and presses the circle button of that id.
            TapAndPress("dragon_lair", id);
            // The dictionary indexer throws when the lair's circle has no button of that id, and
            // the assert fails when the button is not active.
            Assert.True(CityCircleBtnCollection.Instance.CircleBtnPair[id].isActive);
        }

        /// <summary>
        /// The new player's egg hatched where no dragon is yet: the lair's collect bubble
        /// (city:collectTroop), then the naming popup (dragon:rename). Every dragon job starts after it.
        /// </summary>
        internal static void Hatch(GameFixture game)
        {
            // Returns at once when a dragon exists, so only the first caller in the shared game
            // hatches it.
            if (Dragon != null)
            {
                return;
            }
            BuildingControllerDragonLair lair = Lair;
            // The lair's collect bubble, read from its private collectionUI field; it must exist
            // while no dragon does.
            CollectionUI collect = Field<CollectionUI>(lair, "collectionUI");
            Assert.NotNull(collect);
            // Uses the fixture directly, because this helper is static and has no Count.
            int before = game.Received("city:collectTroop").Count;
            // Clicks the bubble's private trigger through UICamera, so its own click handling
            // runs.
            UICamera.Click(Field<UIEventTrigger>(collect, "et").gameObject);
            Assert.Equal(lair.mBuildingID, (long)game.Sent("city:collectTroop", before)["building_id"]);
            // The naming popup opens after the collect reply, so the test waits for it.
            Assert.True(game.Until(() => Top<DragonNamePopup>() != null));
            // Compared with == instead of Assert.Null: Unity's overloaded == treats a destroyed
            // object as null, which Assert.Null does not.
            Assert.True(Field<CollectionUI>(lair, "collectionUI") == null);
            DragonNamePopup naming = Top<DragonNamePopup>();
            // Sets the input's value, then calls OnInputChanged as typing would, so the popup
            // checks the name before OK.
            naming.mCityNameInput.value = "Smaug";
            naming.OnInputChanged();
            before = game.Received("dragon:rename").Count;
            naming.OnOKBtnPressed();
            // The chosen name is sent with dragon:rename and becomes the dragon's name.
            Assert.Equal("Smaug", (string)game.Sent("dragon:rename", before)["name"]);
            Assert.Equal("Smaug", Dragon.Name);
        }

        [Fact]
        public void DragonHatchesInTheLairAndIsRenamedWithABoughtItem()
        {
            Hatch(game);
            LairButton("dragonSkill");
            // The skill dialog's rename opens the rename popup.
            Dlg<DragonSkillDlg>("Dragon/DragonSkillDlg").ChangeDragonName();
            DragonRenamePopup rename = Top<DragonRenamePopup>();
            rename.mCityNameInput.value = "Ember";
            rename.OnInputChanged();
            // The get-and-use button is shown, so the rename item is bought with gold and used in
            // one request.
            Assert.True(rename.mGetAndUseBtn.gameObject.activeSelf);
            long gold = PlayerData.inst.hostPlayer.Currency;
            int before = Count("Item:buyAndUseConsumableGoods");
            rename.OnGetAndUseBtnPressed();
            JsonObject args = Sent("Item:buyAndUseConsumableGoods", before);
            // The request buys goods 21601 and carries the new name.
            Assert.Equal(21601, (long)args["goods_id"]);
            Assert.Equal("Ember", (string)args["name"]);
            Assert.Equal("Ember", Dragon.Name);
            // The purchase costs 200 gold.
            Assert.Equal(gold - 200, PlayerData.inst.hostPlayer.Currency);
            // The rename popup closes after the purchase.
            Assert.Null(Top<DragonRenamePopup>());
            NoErrors();
        }

        [Fact]
        public void DragonSkillsAreLearnedByLevelAndEquipped()
        {
            Hatch(game);
            LairButton("dragonSkill");
            DragonSkillDlg dlg = Dlg<DragonSkillDlg>("Dragon/DragonSkillDlg");
            // The dialog shows the dragon's name.
            Assert.Equal(Dragon.Name, dlg.dragonName.text);

            // Fire breath (level 1, equipped for attack) goes to level 2 for 200 light points.
            long light = Dragon.LightPoint;
            // The first skill list's item whose private skill_id is 10101.
            dlg.container[0].skills.First(i => Field<long>(i, "skill_id") == 10101).OnDragonSkillClick();
            DragonSkillUpgradePopup upgrade = Top<DragonSkillUpgradePopup>();
            Assert.True(upgrade.upgradeBtn.isEnabled);
            int before = Count("dragon:upgradeSkill");
            // Clicked through UICamera, so the button's own enabled state is honoured.
            UICamera.Click(upgrade.upgradeBtn.gameObject);
            // Skill ids here read as group then level: group 101 at level 1 is 10101, and the
            // raise sends 10102.
            Assert.Equal(10102, (long)Sent("dragon:upgradeSkill", before)["skill_id"]);
            // Group 101's top learned level is now 2, and 200 light points are spent.
            Assert.Equal(2, PlayerData.inst.dragonController.GetTopLevelofGroup(101, false));
            Assert.Equal(light - 200, Dragon.LightPoint);
            // The attack bar now holds the raised id in place of 10101.
            Assert.Equal(new long[] { 10102 }, Dragon.Skills.GetSkillBar("attack"));

            // Level 3 needs a level 11 dragon: the button stays off and a click sends nothing.
            Assert.Equal("2", upgrade.levelLabel.text);
            // The popup shows level 2, and its button is off because the next level's dragon level
            // is not reached.
            Assert.False(upgrade.upgradeBtn.isEnabled);
            UICamera.Click(upgrade.upgradeBtn.gameObject);
            game.Frames(5);
            // Still one above the snapshot: the click on the disabled button sent nothing.
            Assert.Equal(before + 1, Count("dragon:upgradeSkill"));
            UIManager.inst.CloseAllPopup();

            // The war cry (a learned dark attack skill) goes onto the attack bar.
            dlg.DistributeSkill();
            // DistributeSkill opens the skill setting dialog.
            DragonSkillConfigDialog config = Dlg<DragonSkillConfigDialog>("Dragon/DragonSkillConfigDialog");
            // The dark panel lists exactly one slot, the war cry.
            DragonSkillConfigSlot warCry = config.m_DarkPanel.m_Grid.GetComponentsInChildren<DragonSkillConfigSlot>().Single();
            before = Count("dragon:updateSkillColumn");
            // A double click equips the skill on the attack bar.
            warCry.OnDoubleClicked();
            JsonObject column = (JsonObject)Sent("dragon:updateSkillColumn", before)["skill_column"];
            // The column has three attack slots, the empty third one sent as 0; the client's bar
            // holds only the two filled ones.
            Assert.Equal(new long[] { 10102, 10301, 0 }, column["attack"].AsArray().Select(id => (long)id));
            Assert.Equal(new long[] { 10102, 10301 }, Dragon.Skills.GetSkillBar("attack"));
            NoErrors();
        }

        [Fact]
        public void DragonSkillGetsAStarForEnhanceItems()
        {
            Hatch(game);
            LairButton("dragonSkillEnhance");
            DragonSkillEnhanceDlg dlg = Dlg<DragonSkillEnhanceDlg>("Dragon/DragonSkillEnhanceDlg");
            // It opens on the dark skills: stone scales, learned by the dragon at its level, is selected.
            game.Frames(2);
            Assert.True(Field<UIButton>(dlg, "_buttonEnhance").isEnabled);
            long items = ItemCount(46201);
            int before = Count("Dragon:upgradeSkillStar");
            dlg.OnButtonEnhanceSkillClicked();
            // Enhancing sends skill 10201, the skill of group 102 at level 1.
            Assert.Equal(10201, (long)Sent("Dragon:upgradeSkillStar", before)["skill_id"]);
            // Group 102's star level is now 1, and one item 46201 is used.
            Assert.Equal(1, Dragon.GetSkillGroupStarLevel(102));
            Assert.Equal(items - 1, ItemCount(46201));
            NoErrors();
        }

        [Fact]
        public void DragonTemperamentNeedsTheSpentPoints()
        {
            Hatch(game);
            LairButton("dragonSkill");
            // The power item's change-format button opens the temperament popup.
            Dlg<DragonSkillDlg>("Dragon/DragonSkillDlg").powerItem.OnButtonChangeFormatClicked();
            DragonTendencySkillsPopup popup = Top<DragonTendencySkillsPopup>();
            // The temperament rows, from the popup's private m_ItemList.
            List<DragonTendencySkillItemRenderer> items = Field<List<DragonTendencySkillItemRenderer>>(popup, "m_ItemList");

            // Swift (dark 1) needs 100 dark points spent on skills; none are.
            UICamera.Click(items[1].GetComponentInChildren<UIToggle>().gameObject);
            popup.OnToggleChanged();
            // Only the panel for a temperament that cannot be taken is shown.
            Assert.False(popup.m_rootCanActive.activeSelf);
            Assert.True(popup.m_rootCannotActive.activeSelf);

            // Pure (light 1) needs 100 light points: 150 are spent.
            UICamera.Click(items[3].GetComponentInChildren<UIToggle>().gameObject);
            popup.OnToggleChanged();
            // Now the panel for one that can be taken is shown.
            Assert.True(popup.m_rootCanActive.activeSelf);
            int before = Count("Dragon:changeTendency");
            popup.OnButtonActiveClicked();
            // The tendency is sent as its integer value.
            Assert.Equal((int)DragonData.Tendency.pure, (int)Sent("Dragon:changeTendency", before)["tendency"]);
            Assert.Equal(DragonData.Tendency.pure, Dragon.tendency);
            // After the change the popup shows its active panel.
            Assert.True(popup.m_ActivePanel.activeSelf);
            NoErrors();
        }

        [Fact]
        public void DragonEmblemIsInlaidIntoASkillSlot()
        {
            Hatch(game);
            LairButton("dragonSkill");
            DragonSkillDlg skills = Dlg<DragonSkillDlg>("Dragon/DragonSkillDlg");
            skills.DistributeSkill();
            // The attack bar's second slot takes a fire emblem (emblem slot 2, type 1).
            Func<DragonEmblemSlot> slot = () => Dlg<DragonSkillConfigDialog>("Dragon/DragonSkillConfigDialog").m_SkillBar.m_Slots[1].EmblemSlot;
            // Tapping the emblem slot's frame opens the inlay popup.
            UICamera.Click(slot().SpriteFrame.gameObject);
            DragonEmblemInsetPopup popup = Top<DragonEmblemInsetPopup>();
            Assert.True(popup.insetButton.isEnabled);
            // One emblem 46001 is available before the inlay.
            Assert.Equal(1, DragonEmblemManager.Instance.GetAvailableEmblemCount(46001));

            int before = Count("dragon:emblemEmbed");
            popup.OnInsetPressed();
            JsonObject args = Sent("dragon:emblemEmbed", before);
            Assert.Equal(46001, (long)args["item_id"]);
            // The bar's second slot, index 1, is sent as slot_id 1 together with item 46001.
            Assert.Equal(1, (int)args["slot_id"]);
            // The slot then holds emblem info 47001, and no 46001 remains available.
            Assert.Equal(47001, DragonEmblemManager.Instance.GetEmblemInfoBySlot(1).internalId);
            Assert.Equal(0, DragonEmblemManager.Instance.GetAvailableEmblemCount(46001));
            // The inlay popup closes after the inlay.
            Assert.Null(Top<DragonEmblemInsetPopup>());

            // Set up again, the slot holds it: a tap offers to take it out.
            UIManager.inst.BackToPreDlg();
            // Reopens the setting dialog, so slot() finds the new instance.
            skills.DistributeSkill();
            UICamera.Click(slot().SpriteFrame.gameObject);
            // Tapping a filled emblem slot opens the remove popup instead.
            Assert.NotNull(Top<DragonEmblemRemovePopup>());
            NoErrors();
        }

        [Fact]
        public void DragonKnightIsSummonedThenLevelledAndRenamedWithItems()
        {
            // Ensures the knight has been summoned and is at level 2.
            LevelKnight(game);
            DragonKnightData knight = PlayerData.inst.dragonKnightData;

            // The rename item asks for the name and is used with it.
            UseFromBag(20602);
            // Using rename item 20602 opens the rename popup instead of sending a request at once.
            DragonKnightProfileRenamePopup rename = Top<DragonKnightProfileRenamePopup>();
            rename.nameInput.value = "Lancelot";
            // Sets the input's value, then calls OnInputChanged, so the name is checked before
            // use.
            rename.OnInputChanged();
            int before = Count("Item:useConsumableItem");
            rename.OnUseClick();
            // The item use carries the new name.
            Assert.Equal("Lancelot", (string)Sent("Item:useConsumableItem", before)["name"]);
            Assert.Equal("Lancelot", knight.Name);
            // Closes the bag dialog, which UseFromBag left open.
            UIManager.inst.CloseDlg();

            DragonKnightProfileDlg profile = KnightProfile();
            // The profile shows the new name and "Lv. 2", the level LevelKnight reached.
            Assert.Equal("Lancelot", profile.nameLabel.text);
            Assert.Equal("Lv. 2", profile.levelLabel.text);
            NoErrors();
        }

        /// <summary>Taps the dragon knight chamber and its circle's detail button: the knight's profile.</summary>
        internal static DragonKnightProfileDlg KnightProfile()
        {
            // TapAndPress taps the knight chamber and presses its detail button.
            TapAndPress("dragon_knight_chamber", "dk_detail");
            return Dlg<DragonKnightProfileDlg>("DragonKnight/DragonKnightProfileDlg");
        }

        /// <summary>
        /// Summons the dragon knight through its profile, as a new player does once the dragon is
        /// hatched; the summon runs once a game, so a test finding the knight summoned goes on.
        /// </summary>
        internal static void SummonKnight(GameFixture game)
        {
            // Returns at once when a knight exists, so only the first caller in the shared game
            // summons one.
            if (PlayerData.inst.dragonKnightData != null)
            {
                return;
            }
            // Hatches the dragon first; the summon follows it.
            Hatch(game);
            DragonKnightProfileDlg dlg = KnightProfile();
            // An unsummoned profile shows its summon part and hides its profile part.
            Assert.True(dlg.summonRoot.activeSelf);
            Assert.False(dlg.profileRoot.activeSelf);

            // Chooses female before the summon.
            dlg.OnFemaleClick();
            int before = game.Received("DragonKnight:summon").Count;
            dlg.OnSummonClick();
            // Female is sent as gender 1.
            Assert.Equal(1, (int)game.Sent("DragonKnight:summon", before)["gender"]);
            DragonKnightData knight = PlayerData.inst.dragonKnightData;
            Assert.Equal(DragonKnightGender.Female, knight.Gender);
            Assert.Equal(1, knight.Level);
            // A new knight starts at level 1 with one talent point.
            Assert.Equal(1, knight.TalentPoint);
            Assert.True(dlg.profileRoot.activeSelf);
            Assert.False(dlg.summonRoot.activeSelf);
            Assert.Equal(knight.Name, dlg.nameLabel.text);
            // The power label shows the number with a thousands separator.
            Assert.Equal("1,000", dlg.powerLabel.text);
            // Closes the profile again.
            UIManager.inst.CloseDlg();
        }

        /// <summary>
        /// Levels the summoned knight with the bag's thousand experience, as a new player does: level 2
        /// (two more talent points), told when the bag closes. It runs once a game, so a test finding the
        /// knight levelled goes on.
        /// </summary>
        internal static void LevelKnight(GameFixture game)
        {
            SummonKnight(game);
            // Returns when the knight is already above level 1.
            if (PlayerData.inst.dragonKnightData.Level > 1)
            {
                return;
            }
            int before = game.Received("Item:useConsumableItem").Count;
            UseFromBag(20603);
            // Experience item 20603 is used with the generic single-item use.
            Assert.Equal(20603, (long)game.Sent("Item:useConsumableItem", before)["item_id"]);
            Assert.Equal(2, PlayerData.inst.dragonKnightData.Level);
            // The level-up popup appears after the bag dialog closes, so the test closes it first
            // and then waits.
            UIManager.inst.CloseDlg();
            Assert.True(game.Until(() => Top<DragonKnightLevelUpPopup>() != null));
            // Closes the level-up popup and any other popup left open.
            UIManager.inst.CloseAllPopup();
        }

        [Fact]
        public void DragonKnightLearnsATalentForItsPointAndTakesItsSkillIntoBattle()
        {
            LevelKnight(game);
            DragonKnightData knight = PlayerData.inst.dragonKnightData;

            // The profile's bar of active talents: the war cry, not learned yet, leads to its talent tree.
            DragonKnightProfileDlg profile = KnightProfile();
            // The mini slot named slot_100 holds the war cry.
            profile.talentMiniDlg.GetComponentsInChildren<DragonKnightTalentMiniSlot>().Single(s => s.name == "slot_100").OnSkillClick();
            // Its active button leads to the talent tree while the talent is not yet learned.
            profile.talentMiniDlg.GetComponentInChildren<DragonKnightTalentMiniDetailDlg>().OnActiveButtonClick();
            DragonKnightTalentTreeDlg tree = Dlg<DragonKnightTalentTreeDlg>("DragonKnight/DragonKnightTalentTreeDlg");
            // Talent 90001 is the war cry's prerequisite and shows "0/2" learned levels.
            DragonKnightTalentSlot slot = tree.slotsParent.GetComponentsInChildren<DragonKnightTalentSlot>().First(s => s.talentTreeId == 90001);
            Assert.Equal("0/2", slot.panel.talentLevel.text);
            slot.OnSlotClick();
            DragonKnightTalentEnhancePopup popup = Top<DragonKnightTalentEnhancePopup>();
            // Its popup shows the level-up part with an enabled add button.
            Assert.True(popup.lvluppart.activeSelf);
            Assert.True(popup.addPointBtn.GetComponent<UIButton>().isEnabled);

            long points = knight.TalentPoint;
            int before = Count("DragonKnight:activeTalent");
            popup.OnSpendPoint();
            JsonObject args = Sent("DragonKnight:activeTalent", before);
            // The request lists the learned talent 91001.
            Assert.Equal(new long[] { 91001 }, args["talent_list"].AsArray().Select(id => (long)id));
            Assert.True(DBManager.inst.DB_DragonKnightTalent.IsTalentOwned(91001));
            Assert.Equal(points - 1, knight.TalentPoint);
            // The client counts one owned talent in tree 1, and one talent point is spent.
            Assert.Equal(1, DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(1));
            // Level 2 is next, for a point if one is left; the tree shows the level learned.
            Assert.True(popup.lvluppart.activeSelf);
            // The add button is enabled exactly when points remain.
            Assert.Equal(knight.TalentPoint > 0, popup.addPointBtn.GetComponent<UIButton>().isEnabled);
            // The tree's slot now shows "1/2".
            Assert.Equal("1/2", slot.panel.talentLevel.text);
            UIManager.inst.CloseAllPopup();

            // The war cry, which needs it, is learned for the next point.
            tree.slotsParent.GetComponentsInChildren<DragonKnightTalentSlot>().First(s => s.talentTreeId == 90002).OnSlotClick();
            before = Count("DragonKnight:activeTalent");
            Top<DragonKnightTalentEnhancePopup>().OnSpendPoint();
            // Spending a point learns talent 91011, the first entry of the list.
            Assert.Equal(91011, (long)Sent("DragonKnight:activeTalent", before)["talent_list"][0]);
            // Closes the enhance popup, then the tree dialog.
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();

            // Learned, the war cry on the profile's bar is played: its hour's cool-down runs and holds the button.
            UIManager.inst.CloseDlg();
            // The profile is opened again after the earlier one was closed above.
            profile = KnightProfile();
            // The same mini slot now plays the learned war cry.
            profile.talentMiniDlg.GetComponentsInChildren<DragonKnightTalentMiniSlot>().Single(s => s.name == "slot_100").OnSkillClick();
            DragonKnightTalentMiniDetailDlg detail = profile.talentMiniDlg.GetComponentInChildren<DragonKnightTalentMiniDetailDlg>();
            before = Count("DragonKnight:playTalent");
            detail.OnActiveButtonClick();
            // Playing sends the talent id.
            Assert.Equal(91011, (long)Sent("DragonKnight:playTalent", before)["talent_id"]);
            // The cooldown end lies 3590 to 3600 seconds past the server's current time: one hour,
            // less the time the frames took.
            Assert.InRange(knight.activeTalents.GetTalent(91011).ActiveTime - NetServerTime.inst.ServerTimestamp, 3590, 3600);
            // FreshPanel redraws the detail panel before its button is read.
            detail.FreshPanel();
            // The active button, read through the private panel field and its BT_activeSkill
            // field, is off during the cooldown.
            Assert.False(Field<UIButton>(Field<object>(detail, "panel"), "BT_activeSkill").isEnabled);
            // Playing the talent leaves the profile as the current dialog.
            Assert.True(UIManager.inst.IsTheCurrentDialog("DragonKnight/DragonKnightProfileDlg"));
            UIManager.inst.CloseDlg();

            // The arena's skill setting: the war cry, tapped, goes into the first slot, and the server keeps it there.
            DKArenaMainDlg arena = Arena();
            before = Count("dragonKnight:getArenaDungeonInfo");
            // The skill setting first loads the arena's dungeon info.
            arena.OnSetPlayerSkill();
            Sent("dragonKnight:getArenaDungeonInfo", before);
            DragonKnightSkillSettingPopup setting = Top<DragonKnightSkillSettingPopup>();
            // The war cry's localized name, used to find its label in the list.
            string warCry = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(91011).LocName;
            // Selects the first slot before a skill is chosen.
            setting.OnSlot1Click();
            before = Count("dragonKnight:setSkill");
            // Clicks the label whose text is the war cry's name; Single fails when that name
            // appears twice.
            UICamera.Click(setting.grid.GetComponentsInChildren<UILabel>().Single(l => l.text == warCry).gameObject);
            // The skills object is keyed by slot number as a string.
            Assert.Equal(91011, (long)Sent("dragonKnight:setSkill", before)["skills"]["1"]);
            JsonObject kept = game.Server.Handlers.State.Table("dragon_knight_dungeon").OfType<JsonObject>().Single(r => (long)r["uid"] == PlayerData.inst.uid);
            // The server's row holds exactly that one slot; the null-conditional gives null when
            // skills is missing, which fails the comparison.
            Assert.Equal("{\"1\":91011}", kept["skills"]?.ToJsonString());
            Assert.Equal(warCry, setting.slot1Label.text);
            // The slot label and the client's dungeon data both hold the war cry in slot 1.
            Assert.Equal(91011, DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData().AssignedSkill.GetTalentSkill(1));
            NoErrors();
        }

        /// <summary>The HUD's events button and the arena's season among the events: the arena's screen.</summary>
        private DKArenaMainDlg Arena()
        {
            // Opens the events centre from the HUD.
            UIManager.inst.publicHUD.OnActivityBtPressed();
            ActivityMainDlg centre = Dlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            int before = Count("dragonKnight:getDkArenaInfo");
            ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == "dragon_knight_pvp_arena_name")).OnClickHandler();
            // The arena dialog is returned only after its info request has arrived.
            Sent("dragonKnight:getDkArenaInfo", before);
            return Dlg<DKArenaMainDlg>("DKArena/DKArenaMainDlg");
        }

        [Fact]
        public void DragonKnightArenaClosedBeforeItsInfoArrivesLeavesNoTimerBehind()
        {
            SummonKnight(game);
            UIManager.inst.publicHUD.OnActivityBtPressed();
            ActivityMainDlg centre = Dlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            int before = Count("dragonKnight:getDkArenaInfo");
            ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == "dragon_knight_pvp_arena_name")).OnClickHandler();
            DKArenaMainDlg arena = Dlg<DKArenaMainDlg>("DKArena/DKArenaMainDlg");
            // Closed at once: the info answer comes to a closed screen, which then ticks no more.
            arena.OnCloseButtonPress();
            // The info request is awaited only after the close, so its answer comes to a closed
            // screen.
            Sent("dragonKnight:getDkArenaInfo", before);
            // Builds a delegate to the arena's Process method by name; delegates compare equal by
            // target and method, so HasSecondEvent is asked about the same handler the screen
            // would register.
            Assert.False(Oscillator.Instance.HasSecondEvent((Action<int>)Delegate.CreateDelegate(typeof(Action<int>), arena, "Process")));
            NoErrors();
        }

        [Fact]
        public void DragonKnightArenaMatchIsFoughtAndScored()
        {
            SummonKnight(game);
            DKArenaMainDlg arena = Arena();
            // A new knight starts with 1000 points at rank 1.
            Assert.Equal("1000", arena.score.text);
            Assert.Equal("1", arena.rank.text);
            // The match button is enabled.
            Assert.True(arena.matchBt.isEnabled);
            // The list shows the player first, then the seeded rival.
            Assert.Equal(new[] { PlayerData.inst.userData.userName, "Lone Wanderer" }, arena.grid.GetComponentsInChildren<DKArenaPlayerItem>().Select(i => i.userName.text));

            // The rival's row compares the two knights, with the talent he has learned.
            int compares = Count("dragonKnight:getDkCompareInfo");
            arena.grid.GetComponentsInChildren<DKArenaPlayerItem>().Single(i => i.userName.text == "Lone Wanderer").OnClickHandler();
            // The rival's row asks the server to compare with opponent 1012.
            Assert.Equal(1012, (long)Sent("dragonKnight:getDkCompareInfo", compares)["opp_uid"]);
            DragonKnightPVPComparisonPopup compare = Top<DragonKnightPVPComparisonPopup>();
            DragonKnightPVPComparisonPopup.Parameter compared = Field<DragonKnightPVPComparisonPopup.Parameter>(compare, "m_Parameter");
            // The comparison parameter, from the popup's private m_Parameter, holds the rival's
            // knight name, talents 1 and 0, and a score of 980.
            Assert.Equal(("Wanderer's Knight", 1L, 0L, 980L), (compared.targetDK.Name, compared.targetTalent1, compared.targetTalent2, compared.targetScore));
            compare.OnClosePressed();

            // The match button: the server pairs the knight with the seeded rival, the game switches
            // into the arena and fights it out (two knights of one level: the player's, striking
            // first, wins), and the server scores the fight the client reports.
            int buildings = CitadelSystem.inst.BuildingRoot.GetComponentsInChildren<BuildingController>().Length;
            int matches = Count("dragonKnight:match");
            int fights = Count("dragonKnight:arenaBattle");
            arena.OnMatchPlayer();
            Sent("dragonKnight:match", matches);
            // Waits for the result popup, or stops early when an error is logged so that NoErrors
            // reports it.
            Assert.True(game.Until(() => Top<DragonKnightArenaResultPopup>() != null || errors.Count > 0, 120));
            NoErrors();
            // While the result popup is shown, the game is still in dragon knight mode.
            Assert.Equal(GameEngine.GameMode.DragonKnight, GameEngine.Instance.CurrentGameMode);
            // Exactly one battle report has come since the snapshot.
            JsonObject fight = game.Received("dragonKnight:arenaBattle").Skip(fights).Single();
            Assert.Equal(1, (int)fight["is_win"]);
            DragonKnightArenaResultPopup result = Top<DragonKnightArenaResultPopup>();
            // The rounds label shows the report's total_round.
            Assert.Equal(fight["result"]["total_round"].ToString(), result.roundsLabel.text);
            // A win adds 15 points: 1000 plus 15 gives 1015.
            Assert.Equal("1015 (+15)", result.scoreLabel.text);
            Assert.Equal("Wanderer's Knight", result.targetPanel.m_DKName.text);
            UserDKArenaData mine = DBManager.inst.DB_DKArenaDB.GetCurrentData();
            // One arena fight today, one join and one win in this stage, and the opponent id is
            // cleared to 0.
            Assert.Equal((1L, 1L, 1L, 0L), (mine.todayPvpTimes, mine.stageJoinTimes, mine.stageWinTimes, mine.oppUid));

            // Closing the result goes back to the city, built again, and on to the arena, whose record lists the fight.
            result.OnCloseBtnPressed();
            // Waits until the game is back in city mode, ready, and the arena dialog is open
            // again.
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady() && Dlg<DKArenaMainDlg>("DKArena/DKArenaMainDlg") != null, 30));
            // The city is rebuilt with as many buildings as before the fight.
            Assert.True(game.Until(() => CitadelSystem.inst.BuildingRoot.GetComponentsInChildren<BuildingController>().Length == buildings));
            // Fetched again, since the dialog held before the fight may not be the one now shown.
            arena = Dlg<DKArenaMainDlg>("DKArena/DKArenaMainDlg");
            // The score label catches up to 1015 some frames later.
            Assert.True(game.Until(() => arena.score.text == "1015"));
            Assert.Equal("1", arena.winTimes.text);
            arena.OnShowBattleHistory();
            // The battle record holds a single fight, against the rival.
            Assert.Equal("Lone Wanderer", Top<DKArenaRecodePopup>().grid.GetComponentsInChildren<DKArenaRecodeItem>().Single().userName.text);
            UIManager.inst.CloseAllPopup();

            // The best score, 1015, reaches the second title: its reward, two thousand-silver items, is
            // claimed; the third title is out of reach.
            arena.OnShowScoreRewads();
            // Finds a title's row by the minimum score its label shows.
            Func<string, DKArenaScoreRewardItem> title = min => Top<DKArenaScoreRewardsPopup>().grid.GetComponentsInChildren<DKArenaScoreRewardItem>().Single(r => r.targetScore.text == min);
            // The 1200 title shows no claim button.
            Assert.False(title("1200").claim.gameObject.activeSelf);
            // Item 20014 is the thousand-silver item the second title gives.
            long silver = ItemCount(20014);
            int claims = Count("dragonKnight:receiveTitleRewards");
            title("1000").ClaimHandler();
            // Claiming the 1000 row sends the step id dk_arena_title_2.
            Assert.Equal("dk_arena_title_2", (string)Sent("dragonKnight:receiveTitleRewards", claims)["step_id"]);
            Assert.Equal(silver + 2, ItemCount(20014));
            // The client's arena data marks that step as claimed, and the row hides its claim
            // button.
            Assert.True(DBManager.inst.DB_DKArenaDB.GetCurrentData().IsClaim("dk_arena_title_2"));
            Assert.False(title("1000").claim.gameObject.activeSelf);
            NoErrors();
        }
    }
}
