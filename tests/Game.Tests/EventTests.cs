using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The event centre and calendar, time-limited, alliance
    /// and fallen knight events, the festival shop, the reception's and the anniversary sign-in,
    /// king arena, champion contest and store, the tournament sign-up, recall
    /// friends, the card casino wheel and its card chest, the crystal-ball jackpot, the lucky archer,
    /// the wishing well, the Merlin trials week and the auction bidding history, against
    /// the server stand-in's event actions.
    /// </summary>
    [Collection("Game")]
    public class EventTests : IDisposable
    {
        private readonly GameFixture game;

        public EventTests(GameFixture game)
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

        private static List<string> IconNames(IconGroup group)
        {
            return group.TotalIcons.Select(i => ((IconData)i.data).contents[0]).ToList();
        }

        private static T Child<T>(Component owner, string name) where T : Component
        {
            return owner.GetComponentsInChildren<T>(true).First(c => c.name == name);
        }

        private int Count(string action)
        {
            return game.Received(action).Count;
        }

        /// <summary>An arena's challenge history opened by its button: its rows once laid out, with no
        /// error logged meanwhile.</summary>
        private AllianceMagicHistoryItem[] History(Action open, string action)
        {
            List<string> errors = new List<string>();
            Application.LogCallback onLog = (text, stack, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                {
                    errors.Add(text);
                }
            };
            Application.logMessageReceived += onLog;
            int loads = Count(action);
            open();
            game.Sent(action, loads);
            AllianceMagicHistoryPopup popup = UnityEngine.Object.FindObjectsOfType<AllianceMagicHistoryPopup>().Last(p => p.gameObject.activeInHierarchy);
            game.Frames(3);
            Application.logMessageReceived -= onLog;
            Assert.Empty(errors);
            Assert.False(popup.emptyLabel.gameObject.activeSelf);
            return popup.container.GetComponentsInChildren<AllianceMagicHistoryItem>();
        }

        /// <summary>The HUD's event button; the centre's row of the event with that name.</summary>
        private ActivityItemRenderer OpenCentreRow(string name)
        {
            UIManager.inst.publicHUD.OnActivityBtPressed();
            return CentreRow(name);
        }

        /// <summary>The open centre's row of the event with that name.</summary>
        private static ActivityItemRenderer CentreRow(string name)
        {
            ActivityMainDlg centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            Assert.NotNull(centre);
            return (ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == name);
        }

        /// <summary>The calendar's columns count the days of a season that runs into the next year too.</summary>
        [Fact]
        public void ASeasonOverTheYearsEndCountsItsDays()
        {
            long start = new DateTimeOffset(2026, 12, 30, 8, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
            long end = new DateTimeOffset(2027, 1, 2, 20, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
            Assert.Equal(4, AnniversaryEntrancePayload.Instance.GetDaySpan(start, end));
        }

        [Fact]
        public void EventCentreListsTheLoadedEventsAndTheCalendarShowsTheSeason()
        {
            // The HUD's event button opens the centre with a row per running event.
            UIManager.inst.publicHUD.OnActivityBtPressed();
            ActivityMainDlg centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            Assert.NotNull(centre);
            // The abyss joins the list once its round has been loaded (the world tests sign up for it).
            Assert.Equal(new[] { "event_kingdom_relocation_name", "event_gather_name", "festival_1_title", "event_fallen_knight_name", "event_world_boss_name", "dragon_knight_pvp_arena_name", "event_kingdom_conquest_name" },
                IconNames(centre.group).Where(name => name != "event_fire_kingdom_name"));
            Assert.Equal("event_finishes_num", ((ActivityItemRenderer)centre.group.TotalIcons[0]).timeLabel.text.Split(' ')[0]);

            // Seen: the event building reloads the same events before it opens the centre, and marks none new.
            Assert.False(ActivityManager.Intance.HasNewActivty);
            UIManager.inst.CloseDlg();
            int loads = Count("activity:getIntegralActivityState");
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("event_center").gameObject);
            game.Sent("activity:getIntegralActivityState", loads);
            Assert.True(UIManager.inst.IsDlgExist("Activity/ActivityMainDlg"));
            Assert.False(ActivityManager.Intance.HasNewActivty);
            UIManager.inst.CloseDlg();

            // The HUD's anniversary calendar: one column per day of the season and a bar for its community event (among others).
            AnniversaryCalendarHUD entrance = HudEntry<AnniversaryCalendarHUD>();
            Assert.True(entrance.rootNode.activeSelf);
            entrance.OnViewCalendarBtnClicked();
            ActivityCalendarDlg calendar = UIManager.inst.GetDlg<ActivityCalendarDlg>("Anniversary/ActivityCalendarDlg");
            Assert.NotNull(calendar);
            Assert.Equal(22, calendar.columnGrid.GetComponentsInChildren<ColumnRender>().Length);
            Assert.Contains(calendar.grid.GetComponentsInChildren<ActivityCalendarItemRender>(), b => b.activityName.text.StartsWith("event_celebration_community_event_name"));
        }

        [Fact]
        public void FestivalShopExchangesTokensForRewardsAndRefreshes()
        {
            ActivityMainDlg centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            OpenCentreRow("festival_1_title").OnClickHandler();
            centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            Assert.True(centre.festivalEntrance.gameObject.activeSelf);
            Assert.False(centre.group.gameObject.activeSelf);
            Assert.Equal("festival_1_background", Child<UILabel>(centre.festivalEntrance, "description").text);

            int loads = Count("activity:loadItems");
            centre.festivalEntrance.OpenShop();
            game.Sent("activity:loadItems", loads);
            ActivityFestivalShopSlot[] slots = centre.festivalShop.GetComponentsInChildren<ActivityFestivalShopSlot>().Where(s => s.name.StartsWith("10")).ToArray();
            Assert.Equal(new[] { "10", "20", "30" }, slots.Select(s => Child<UILabel>(s, "itemCostCount").text));

            // Buying the first slot pays 10 tokens for 2 speed-ups; the slot turns to the next reward.
            long tokens = DB.DBManager.inst.DB_Item.GetQuantity(20071);
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20001);
            int buys = Count("activity:exchange");
            slots[0].OnBuyClick();
            Assert.Equal("1", game.Sent("activity:exchange", buys)["slot_id"].ToString());
            Assert.Equal(tokens - 10, DB.DBManager.inst.DB_Item.GetQuantity(20071));
            Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.True(game.Until(() => Child<UILabel>(slots[0], "itemCostCount").text == "20"));

            // The buttons follow the token count: with fewer tokens than a price, that slot can't be bought.
            Assert.Equal(tokens - 10 >= 30, Child<UIButton>(slots[2], "BT_Buy").isEnabled);
            Assert.True(Child<UIButton>(slots[1], "BT_Buy").isEnabled == (tokens - 10 >= 20));

            // Back goes to the entrance, and back again to the list.
            centre.festivalShop.OnBackClick();
            centre.festivalEntrance.OnBackClick();
            Assert.True(centre.group.gameObject.activeSelf);
        }

        [Fact]
        public void TimeLimitedEventShowsTheStageTargetsAndRanks()
        {
            OpenCentreRow("event_gather_name").OnClickHandler();
            ActivityDetailDlg detail = UIManager.inst.GetDlg<ActivityDetailDlg>("Activity/ActivityDetailDlg");
            Assert.NotNull(detail);
            Assert.EndsWith("event_gather_stage_1_name", detail.subTitleLabel.text);
            Assert.Equal("event_my_points 120", detail.tabLabels[0].text);
            Assert.Equal("event_stage_rankings_name 2", detail.tabLabels[2].text);
            Assert.Equal("event_overall_ranking_name 2", detail.tabLabels[4].text);

            // Stage targets 100/300/600: 120 points fill a third of the bar and a tenth of the next third.
            Assert.Equal(0.3667f, detail.stepReward.progressSlider.value, 3);
            Assert.Equal("100", ((IconData)detail.stepReward.stepReward1.data).contents[1]);
            Assert.Equal("300", ((IconData)detail.stepReward.stepReward2.data).contents[1]);

            // The stage rank tab shows the first place's rewards.
            UICamera.Click(detail.GetComponentsInChildren<UIToggle>().First(t => t.name == "Tab_1").gameObject);
            detail.SwitchType();
            Assert.True(detail.tab2.activeSelf);
            Assert.Equal(2, detail.stageRank.grid.transform.childCount);

            // Stage and overall rankings load for the current stage and the whole event.
            int stage = Count("activity:getStepRank");
            detail.OnViewRankHistoryBtClick();
            var args = game.Sent("activity:getStepRank", stage);
            Assert.Equal("11", args["round_id"].ToString());
            Assert.Equal("1", args["activity_id"].ToString());
            TimeLimitActivityRankPopup ranks = UnityEngine.Object.FindObjectsOfType<TimeLimitActivityRankPopup>().Last();
            Assert.Equal("event_my_ranking 2", ranks.myRank.text);
            Assert.Equal(2, ranks.grid.transform.childCount);
            ranks.OnCloseHandler();
            int total = Count("activity:getTotalRank");
            detail.OnTotalRankHistoryBtClick();
            Assert.Null(game.Sent("activity:getTotalRank", total)["round_id"]);
        }

        [Fact]
        public void AllianceEventIsListedToMembersWithTiersMemberScoresAndRanks()
        {
            // A member: the event building reloads the events, and the centre it opens lists the alliance's.
            JoinAlliance();
            int loads = Count("activity:getIntegralActivityState");
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("event_center").gameObject);
            game.Sent("activity:getIntegralActivityState", loads);
            CentreRow("event_alliance_hunt_name").OnClickHandler();
            AllianceActivityDetailDlg detail = UIManager.inst.GetDlg<AllianceActivityDetailDlg>("Activity/AllianceActivityDetailDlg");
            Assert.NotNull(detail);
            Assert.EndsWith("event_alliance_hunt_stage_1_name", detail.subTitleLabel.text);
            Assert.Equal("event_stage_rankings_name 2", detail.tabLabels[2].text);

            // Tiers at 1000/3000/6000 points: 1500 reaches the first only.
            Assert.Equal(0.4167f, detail.stepReward.progressSlider.value, 3);
            AllianceActivityStepStatus[] tiers = detail.stepReward.containter.table.GetComponentsInChildren<AllianceActivityStepStatus>();
            Assert.Equal(new[] { true, false, false }, tiers.Select(t => t.achieved.activeSelf));
            Assert.Equal(7, detail.stepReward.containter.table.GetComponentsInChildren<Icon>().Length);

            // Member scores, highest first; the ways to earn points; the alliance rankings.
            int scores = Count("activity:getAllianceMemberScore");
            detail.OnViewPlayerScore();
            game.Sent("activity:getAllianceMemberScore", scores);
            AlliancMemeberScoreItem[] rows = UnityEngine.Object.FindObjectsOfType<AlliancMemeberScorePopup>().Last().grid.GetComponentsInChildren<AlliancMemeberScoreItem>();
            Assert.Equal("Stand-in Lord", rows.Last().userName.text);
            Assert.Equal(rows.Length.ToString(), rows.Last().index.text);
            Assert.Equal("1,200", rows[0].score.text);
            UIManager.inst.CloseAllPopup();
            detail.OnViewRequirements();
            Assert.Equal("event_alliance_hunt_kill_monster\nevent_alliance_hunt_gather", UnityEngine.Object.FindObjectsOfType<AllianceEventHowToPopup>().Last().content.text);
            UIManager.inst.CloseAllPopup();
            int ranks = Count("activity:getAllianceStepRank");
            detail.OnViewRankHistoryBtClick();
            Assert.Equal("21", game.Sent("activity:getAllianceStepRank", ranks)["round_id"].ToString());
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();

            // Out of the alliance, the event leaves the list.
            LeaveAlliance();
            Assert.False(ActivityManager.Intance.HadAllianceActivity());
            Assert.DoesNotContain("event_alliance_hunt_name", IconNames(OpenCentreRow("event_gather_name").GetComponentInParent<IconGroup>()));
        }

        [Fact]
        public void FallenKnightShowsTheTiersThePointsReached()
        {
            JoinAlliance();
            OpenCentreRow("event_fallen_knight_name").OnClickHandler();
            ActivityFallenKnightRewardDlg rewards = UIManager.inst.GetDlg<ActivityFallenKnightRewardDlg>("Activity/ActivityFallenKnightRewardDlg");
            Assert.NotNull(rewards);
            Assert.StartsWith("event_finishes_num", rewards.startedOrGoingTimeLabel.text);

            // Tiers 50/500, 100/1000, 500/5000 with 150 and 2500 points: the list starts at the last tier reached.
            rewards.OnTabToggleUpdate();
            FallenKnightScoreReqItemRenderer[] tiers = rewards.table1.GetComponentsInChildren<FallenKnightScoreReqItemRenderer>();
            Assert.Equal(2, tiers.Length);
            Assert.True(tiers[0].tickIcon1.gameObject.activeSelf);
            Assert.True(tiers[1].crossIcon1.activeSelf);
            Assert.Equal("300", tiers[1].itemIconInfos[0].itemNumber.text);

            // Closed and opened again with the score-tier tab still on: the tiers are there again.
            UIManager.inst.CloseDlg();
            OpenCentreRow("event_fallen_knight_name").OnClickHandler();
            rewards = UIManager.inst.GetDlg<ActivityFallenKnightRewardDlg>("Activity/ActivityFallenKnightRewardDlg");
            Assert.Equal(2, rewards.table1.GetComponentsInChildren<FallenKnightScoreReqItemRenderer>().Length);
        }

        [Fact]
        public void AnniversarySignInClaimsTodaysRewardOnce()
        {
            // The sign-in days load once the city shows.
            Assert.True(game.Until(() => SuperLoginPayload.Instance.SuperLoginDataDict.Count > 0));
            Assert.Equal(2, SuperLoginPayload.Instance.Current2AnniDay);
            Assert.False(SuperLoginPayload.Instance.HasClaimedRewardToday());

            // The anniversary building opens the sign-in while today's reward is unclaimed: day 1 claimed, day 2 open.
            GameObject building = CitadelSystem.inst.GetBuildingByType("gao_gang").gameObject;
            UICamera.Click(building);
            SecondAnniversarySignPopup sign = UnityEngine.Object.FindObjectsOfType<SecondAnniversarySignPopup>().Last();
            FirstAnniversaryItemSlot[] days = sign.GetComponentsInChildren<FirstAnniversaryItemSlot>();
            Assert.True(Field<GameObject>(days[0], "_dailyCardClaimed").activeSelf);
            Assert.True(Field<GameObject>(days[1], "_dailyCardActived").activeSelf);

            // Day 2's card opens its gift; claiming it gives 2 food packs and marks the day claimed.
            long food = DB.DBManager.inst.DB_Item.GetQuantity(20011);
            days[1].OnDailyCardPressed();
            FirstAnniversaryRewardPopup gift = UnityEngine.Object.FindObjectsOfType<FirstAnniversaryRewardPopup>().Last();
            Assert.True(Field<UIButton>(gift, "_receiveGiftButton").isEnabled);
            int claims = Count("Activity:receiveSuperLoginReward");
            gift.OnClaimBtnPressed();
            var args = game.Sent("Activity:receiveSuperLoginReward", claims);
            Assert.Equal("2", args["day"].ToString());
            Assert.Equal("super_log_in_anniversary_2", args["activity_id"].ToString());
            Assert.Equal(food + 2, DB.DBManager.inst.DB_Item.GetQuantity(20011));
            Assert.True(Field<GameObject>(days[1], "_dailyCardClaimed").activeSelf);
            Assert.True(SuperLoginPayload.Instance.HasClaimedRewardToday());

            // Claimed today: the building goes on to the anniversary calendar.
            UIManager.inst.CloseAllPopup();
            UICamera.Click(building);
            Assert.True(UIManager.inst.IsDlgExist("Anniversary/ActivityCalendarDlg"));
        }

        [Fact]
        public void FestiveAndFirstAnniversarySignInsOpenFromTheHudAndPayTodaysGift()
        {
            // The festive sign-in's HUD entrance shows while it runs and opens its days: day 1 claimed, day 2 to claim.
            SuperLoginEntranceUI festive = HudEntry<SuperLoginEntranceUI>();
            Assert.True(game.Until(() => festive.gameObject.activeSelf));
            festive.OnEntranceClicked();
            SuperLoginChristmasEvePopup calendar = UnityEngine.Object.FindObjectsOfType<SuperLoginChristmasEvePopup>().Last();
            ChristmasEveItemSlotRenderer[] cards = calendar.itemRoot.GetComponentsInChildren<ChristmasEveItemSlotRenderer>();
            Assert.True(cards[0].dailyCardClaimed.activeSelf);
            Assert.True(cards[1].dailyCardActived.activeSelf);

            // Day 2's gift (a 5-minute speed-up) is claimed from its card.
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
            cards[1].OnDailyCardPressed();
            SuperLoginChristmasEveGiftPopup gift = UnityEngine.Object.FindObjectsOfType<SuperLoginChristmasEveGiftPopup>().Last();
            int claims = Count("Activity:receiveSuperLoginReward");
            gift.OnClaimBtnPressed();
            var args = game.Sent("Activity:receiveSuperLoginReward", claims);
            Assert.Equal(new[] { "super_log_in_christmas", "2" }, new[] { args["activity_id"].ToString(), args["day"].ToString() });
            Assert.Equal(speedups + 1, DB.DBManager.inst.DB_Item.GetQuantity(20002));
            Assert.True(cards[1].dailyCardClaimed.activeSelf);
            UIManager.inst.CloseAllPopup();

            // The first anniversary's entrance opens its own days; day 2's gift brings 3 food packs, once.
            HudEntry<FirstAnniversaryEntranceUI>().OnEntranceClicked();
            FirstAnniversaryPopup sign = UnityEngine.Object.FindObjectsOfType<FirstAnniversaryPopup>().Last();
            FirstAnniversaryItemSlot[] days = sign.GetComponentsInChildren<FirstAnniversaryItemSlot>();
            Assert.True(Field<GameObject>(days[0], "_dailyCardClaimed").activeSelf);
            long food = DB.DBManager.inst.DB_Item.GetQuantity(20011);
            days[1].OnDailyCardPressed();
            FirstAnniversaryRewardPopup reward = UnityEngine.Object.FindObjectsOfType<FirstAnniversaryRewardPopup>().Last();
            reward.OnClaimBtnPressed();
            args = game.Sent("Activity:receiveSuperLoginReward", claims + 1);
            Assert.Equal(new[] { "super_log_in_1_year_celebration", "2" }, new[] { args["activity_id"].ToString(), args["day"].ToString() });
            Assert.Equal(food + 3, DB.DBManager.inst.DB_Item.GetQuantity(20011));
            Assert.True(Field<GameObject>(days[1], "_dailyCardClaimed").activeSelf);
            days[1].OnDailyCardPressed();
            Assert.False(Field<UIButton>(UnityEngine.Object.FindObjectsOfType<FirstAnniversaryRewardPopup>().Last(), "_receiveGiftButton").isEnabled);
        }

        [Fact]
        public void ReceptionSignInCountsTheDayAndGivesItsRewardOnceADay()
        {
            // Tapping the reception opens the sign-in; signing in counts the first day and gives its
            // reward (the server's first day: two 1-minute speed-ups).
            GameObject reception = CitadelSystem.inst.GetBuildingByType("reception").gameObject;
            UICamera.Click(reception);
            SignPopup sign = UnityEngine.Object.FindObjectsOfType<SignPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.True(sign.signBtn.isEnabled);
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20001);
            int signs = Count("Player:signIn");
            sign.OnSignBtnClicked();
            game.Sent("Player:signIn", signs);
            Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.Equal(1, (long)game.Server.Handlers.State.Section("reception_sign_in")["times"]);
            Assert.Equal("sign_in_days", sign.timesLabel.text);
            Assert.False(sign.signBtn.isEnabled);
            UIManager.inst.CloseAllPopup();

            // Signing in again the same day is refused: no day counted, no reward.
            UICamera.Click(reception);
            sign = UnityEngine.Object.FindObjectsOfType<SignPopup>().Last(p => p.gameObject.activeInHierarchy);
            sign.OnSignBtnClicked();
            game.Sent("Player:signIn", signs + 1);
            Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.Equal(1, (long)game.Server.Handlers.State.Section("reception_sign_in")["times"]);
            Assert.Equal(string.Empty, sign.timesLabel.text);
            BuildingController.UnselectBuilding();
        }

        [Fact]
        public void AnniversaryArenaShowsTheKingsAndTakesOneWorshipADay()
        {
            // The HUD's tournament entrance opens the anniversary dialog.
            HudEntry<AnniversaryHUD>("AnniversaryTournament").OnEntranceClicked();
            AnniversaryMainDlg main = UIManager.inst.GetDlg<AnniversaryMainDlg>("Anniversary/AnniversaryMainDlg");
            Assert.NotNull(main);

            // The tournament's catalog entry shows the arena, which loads the seats.
            int loads = Count("anniversary:getKingsConflictList");
            main.GetComponentsInChildren<AnniversaryCatalog>().Single(c => c.CurrentCatalogType == AnniversaryCatalog.CatalogType.TOURNAMENT).OnCatalogClicked();
            game.Sent("anniversary:getKingsConflictList", loads);
            AnniversaryKingItem[] seats = Field<AnniversaryKingArena>(main, "_kingArena").kings;
            Assert.Equal("(STG)Guild Leader.K1", seats[0].userName.text);
            Assert.Equal("id_mysterious_troops_name", seats[1].userName.text);
            Assert.True(seats[0].worshipBt.activeSelf);

            // Worshipping the king: his count goes up and the button goes until tomorrow.
            string count = seats[0].worshipCount.text;
            int worships = Count("anniversary:worshipKing");
            seats[0].OnWorkship();
            Assert.Equal("1", game.Sent("anniversary:worshipKing", worships)["slot"].ToString());
            Assert.Equal((long.Parse(count) + 1).ToString(), seats[0].worshipCount.text);
            Assert.False(seats[0].worshipBt.activeSelf);

            // Challenging takes a city of level 5: at level 3 the seat's detail does not open.
            seats[0].OnChallenge();
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<AnniversaryKingDetailPopup>().Where(p => p.gameObject.activeInHierarchy));

            // The history lists the player's challenges: one lost at the king's seat.
            AllianceMagicHistoryItem row = History(main.OnOpenHistroy, "anniversary:getChallengeHistory").Single();
            Assert.EndsWith(" event_1_year_tournament_tournament_defeat_result_description", row.content.text);
        }

        /// <summary>The contest's start mail in the system tab of the mail screen (the HUD's mail button): while
        /// a round runs, its button opens the contest with the round's seats.</summary>
        private Anniversary2YearKingsDlg OpenContest()
        {
            UIManager.inst.publicHUD.OnMailBtnPressed();
            MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
            UICamera.Click(mails.toggles.First(t => t.name == MailCategory.System.ToString()).gameObject);
            Assert.True(game.Until(() => PlayerData.inst.mail.GetMailListOfType(MailCategory.System).LoadedCount > 0));
            game.Frames(2);
            mails.wc.GetComponentsInChildren<MailListRender>().Single(r => r.mail != null && r.mail.type == MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_KINGS_START).OnClick();
            AnnKingArenaOpenCloseMailPopup mail = UnityEngine.Object.FindObjectsOfType<AnnKingArenaOpenCloseMailPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.True(mail.actionButton.isEnabled);
            int loads = Count("AnniversaryActivity:getKingsConflictList");
            EventDelegate.Execute(mail.actionButton.onClick);
            Assert.Equal("1", game.Sent("AnniversaryActivity:getKingsConflictList", loads)["id"].ToString());
            return UIManager.inst.GetDlg<Anniversary2YearKingsDlg>("Anniversary/2ndAnniversaryMainDlg");
        }

        /// <summary>
        /// The stronghold raised to level 5 the player's way where it is lower: the walls to 3 first (the
        /// stronghold's levels 4 and 5 take them), each from its circle's upgrade and finished free from its
        /// circle's speed-up. It stays raised, so the tests that need it are named to run after those of
        /// this class that see the stronghold at 3 (a class's tests run in the order of their ids).
        /// </summary>
        private void RaiseStrongholdToFive()
        {
            foreach (var step in new[] { ("walls", 3), ("stronghold", 4), ("stronghold", 5) })
            {
                if (CityManager.inst.GetBuildingFromType(step.Item1).mLevel >= step.Item2)
                {
                    continue;
                }
                TapAndPress(step.Item1, "buildingupgrade");
                int builds = Count("City:upgradeObject");
                UIManager.inst.GetDlg<BuildingConstruction>("BuildingConstruction").OnBuildPressed();
                game.Sent("City:upgradeObject", builds);
                TapAndPress(step.Item1, "actionSpeedup");
                int frees = Count("City:freeSpeedup");
                UnityEngine.Object.FindObjectOfType<SpeedUpPopUp>().UseFree();
                game.Sent("City:freeSpeedup", frees);
                Assert.Equal(step.Item2, CityManager.inst.GetBuildingFromType(step.Item1).mLevel);
            }
            BuildingController.UnselectBuilding();
            Assert.Equal(5, PlayerData.inst.CityData.mStronghold.mLevel);
        }

        /// <summary>A seat's detail (its challenge button's popup) sends the march its screen fills to the seat;
        /// the battle's show closed by its button, the result.</summary>
        private AnniversaryBattleResultPopup MarchOnSeat(string action, string troops, string power)
        {
            AnniversaryKingDetailPopup detail = UnityEngine.Object.FindObjectsOfType<AnniversaryKingDetailPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.Equal(new[] { troops, power }, new[] { detail.troopCount.text, detail.troopPower.text });
            detail.OnChallenge();
            AnniversarySendMarchDlg march = UIManager.inst.GetDlg<AnniversarySendMarchDlg>("Anniversary/AnniversarySendMarchDlg");
            Assert.True(march.sendBt.isEnabled);
            int sends = Count(action);
            march.SendMarch();
            game.Sent(action, sends);
            AnniversaryAttackShowPopup show = null;
            Assert.True(game.Until(() => (show = UnityEngine.Object.FindObjectsOfType<AnniversaryAttackShowPopup>().LastOrDefault(p => p.gameObject.activeInHierarchy)) != null));
            show.OnCloseButtonClicked();
            AnniversaryBattleResultPopup result = null;
            Assert.True(game.Until(() => (result = UnityEngine.Object.FindObjectsOfType<AnniversaryBattleResultPopup>().LastOrDefault(p => p.gameObject.activeInHierarchy)) != null));
            return result;
        }

        /// <summary>A ranking opened by an arena's button: the player's rank on it.</summary>
        private string MyRank(Action open, string action)
        {
            int loads = Count(action);
            open();
            game.Sent(action, loads);
            LeaderBoardDetailDlg board = UIManager.inst.GetDlg<LeaderBoardDetailDlg>("LeaderBoard/WorldLeaderBoardDetailDlg");
            game.Until(() => board.myRank.text != string.Empty, 3);
            return board.myRank.text;
        }

        [Fact]
        public void AnniversaryArenaChallengeIsWonByTheStrongerMarchAndIsLostToAStrongerGuard()
        {
            RaiseStrongholdToFive();
            HudEntry<AnniversaryHUD>("AnniversaryTournament").OnEntranceClicked();
            AnniversaryMainDlg main = UIManager.inst.GetDlg<AnniversaryMainDlg>("Anniversary/AnniversaryMainDlg");
            main.GetComponentsInChildren<AnniversaryCatalog>().Single(c => c.CurrentCatalogType == AnniversaryCatalog.CatalogType.TOURNAMENT).OnCatalogClicked();
            AnniversaryKingArena arena = Field<AnniversaryKingArena>(main, "_kingArena");
            AnniversaryKingItem[] seats = arena.kings;
            Assert.True(game.Until(() => seats[2].userName.text == "id_mysterious_troops_name"));

            // At stronghold 5 the earl's seat opens its detail: guarded by the config's troops (5,000 and 1,000,
            // power 14,000), it beats the march the screen fills; the loss is logged.
            Assert.True(seats[2].challengeBt.activeSelf);
            seats[2].OnChallenge();
            Assert.Equal("dragon_knight_pvp_fail", MarchOnSeat("anniversary:challengeKing", "6000", "14,000").subTitle.text);
            Assert.Equal("3", game.Received("anniversary:challengeKing").Last()["slot"].ToString());
            UIManager.inst.CloseAllPopup();

            // The duke's seat, guarded by 20 troops, falls to the 100 the march holds: the seat is the player's.
            seats[1].OnChallenge();
            Assert.Equal("dragon_knight_pvp_success", MarchOnSeat("anniversary:challengeKing", "20", "40").subTitle.text);
            UIManager.inst.CloseAllPopup();
            Assert.True(AnniversaryManager.Instance.IsKing());
            Assert.Equal(2, AnniversaryManager.Instance.GetKingSlot(PlayerData.inst.uid));
            Assert.True(game.Until(() => seats[1].userName.text.StartsWith("Stand-in Lord")));
            Assert.EndsWith(" event_1_year_tournament_tournament_victory_description", History(main.OnOpenHistroy, "anniversary:getChallengeHistory").Last().content.text);

            // The arena's challenge ranking lists the player first.
            UIManager.inst.CloseAllPopup();
            Assert.Equal("1", MyRank(arena.OnShowChallengeLeaderBorad, "anniversary:getLeaderboard"));
        }

        [Fact]
        public void ChampionContestChallengeIsWonByTheStrongerMarchAndTheRankingListsItsHolder()
        {
            // At stronghold 5 the contest's second seat, guarded by the config's 20 troops, falls to the
            // march the screen fills: the seat is the player's.
            RaiseStrongholdToFive();
            Anniversary2YearKingArena arena = Field<Dictionary<long, Anniversary2YearKingArena>>(OpenContest(), "_totalContents")[1];
            Anniversary2YearKingItem[] seats = arena.kings2Year;
            Assert.True(seats[1].challengeBt.GetComponent<UIButton>().isEnabled);
            seats[1].OnChallenge();
            Assert.Equal("dragon_knight_pvp_success", MarchOnSeat("AnniversaryActivity:challengeKing", "20", "40").subTitle.text);
            var args = game.Received("AnniversaryActivity:challengeKing").Last();
            Assert.Equal(new[] { "1", "2" }, new[] { args["id"].ToString(), args["slot"].ToString() });
            UIManager.inst.CloseAllPopup();
            Assert.Equal(PlayerData.inst.uid, Anniversary2YearKingsPayload.Instance.GetSlotData(2, 1).Uid);

            // The contest's challenge ranking lists the player first.
            Assert.Equal("1", MyRank(arena.OnShowChallengeLeaderBorad, "AnniversaryActivity:getLeaderboard"));
        }

        [Fact]
        public void ChampionContestShowsTheRunningRoundsSeatsAndTakesAWorship()
        {
            // The contest's start mail opens the running round's seats.
            Assert.Equal(1, Anniversary2YearKingsPayload.Instance.CurrentActivity.round);
            Anniversary2YearKingsDlg dlg = OpenContest();
            Anniversary2YearKingItem[] seats = Field<Dictionary<long, Anniversary2YearKingArena>>(dlg, "_totalContents")[1].kings2Year;
            Assert.Equal("(STG)Guild Leader.K1", seats[0].userName.text);
            Assert.Equal("id_mysterious_troops_name", seats[1].userName.text);

            // At the city level the worship takes, the button is lit (not greyed) until the worship is done.
            Assert.Equal(Color.white, seats[0].worshipBt.GetComponent<UISprite>().color);
            int worships = Count("AnniversaryActivity:worshipKing");
            seats[0].OnWorkship();
            var args = game.Sent("AnniversaryActivity:worshipKing", worships);
            Assert.Equal("1", args["slot"].ToString());
            Assert.Equal("1", args["id"].ToString());
            Assert.Equal("31", seats[0].worshipCount.text);
            Assert.False(seats[0].worshipBt.activeSelf);

            // The history lists the player's challenges: one lost at the first seat.
            AllianceMagicHistoryItem row = History(dlg.OnOpenHistroy, "AnniversaryActivity:getChallengeHistory").Single();
            Assert.EndsWith(" event_1_year_tournament_tournament_defeat_result_description", row.content.text);
        }

        [Fact]
        public void AnniversaryStoreShowsTheTokensAndClaimsTheTopUpOnes()
        {
            // The HUD's anniversary entrance opens the store page, which loads the token state.
            int loads = Count("anniversary:getPackageInfo");
            HudEntry<AnniversaryHUD>("AnniversaryIap").OnEntranceClicked();
            game.Sent("anniversary:getPackageInfo", loads);
            AnniversaryIapView view = Field<AnniversaryIapView>(UIManager.inst.GetDlg<AnniversaryMainDlg>("Anniversary/AnniversaryMainDlg"), "_iapView");
            Assert.True(view.gameObject.activeSelf);
            long tokens = DB.DBManager.inst.DB_Item.GetQuantity(20041);
            Assert.Equal(Utils.FormatThousands(tokens.ToString()), Field<UILabel>(view, "_labelPropsAmount").text);
            Assert.True(Field<GameObject>(view, "_objHasFreeProps").activeSelf);

            // The token popup claims the 3 tokens the top-ups earned; then only the top-up button is left.
            view.OnPropsClicked();
            game.Sent("anniversary:getPackageInfo", loads + 1);
            AnniversaryIapPropsPopup props = UnityEngine.Object.FindObjectsOfType<AnniversaryIapPropsPopup>().Last();
            Assert.True(props.topupClaimButton.gameObject.activeSelf);
            int claims = Count("anniversary:claim");
            props.OnTopupClaimBtnPressed();
            game.Sent("anniversary:claim", claims);
            Assert.Equal(tokens + 3, DB.DBManager.inst.DB_Item.GetQuantity(20041));
            Assert.False(props.topupClaimButton.gameObject.activeSelf);
            Assert.True(props.topupButton.gameObject.activeSelf);
            Assert.False(Field<GameObject>(view, "_objHasFreeProps").activeSelf);
        }

        [Fact]
        public void TournamentSignUpIsTheHighLordsAndWaitsAfterATakeBack()
        {
            // A member of an alliance sees the sign-up, but only the high lord may sign up.
            JoinAlliance();
            OpenCentreRow("event_kingdom_conquest_name").OnClickHandler();
            Assert.True(game.Until(() => UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleSignUpDlg")));
            PeakednessBattleSignUpDlg signUp = UIManager.inst.GetDlg<PeakednessBattleSignUpDlg>("PeakednessBattle/PeakednessBattleSignUpDlg");
            int registers = Count("anniversary2:register");
            signUp.OnButtonSignUpClicked();
            game.Frames(10);
            Assert.Equal(registers, Count("anniversary2:register"));
            UIManager.inst.CloseDlg();

            // Made high lord by the alliance's leader, the player signs it up and takes it back; signing up again waits for the cool-down.
            AllianceTests.GrantTitle(game, DB.AllianceTitle.Highlord);
            OpenCentreRow("event_kingdom_conquest_name").OnClickHandler();
            Assert.True(game.Until(() => UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleSignUpDlg")));
            PeakednessBattleActivityData tournament = ActivityManager.Intance.PeakednessBattle;
            long kingdoms = tournament.SignUpInformation.KingdomCount;
            signUp.OnButtonSignUpClicked();
            game.Sent("anniversary2:register", registers);
            Assert.True(tournament.SignUpInformation.AlreadySignUp);
            Assert.Equal(kingdoms + 1, tournament.SignUpInformation.KingdomCount);
            int cancels = Count("anniversary2:unregister");
            signUp.OnButtonCancelClicked();
            game.Sent("anniversary2:unregister", cancels);
            Assert.False(tournament.SignUpInformation.AlreadySignUp);
            Assert.True(tournament.SignUpInformation.SignUpCd > 0);
            signUp.OnButtonSignUpClicked();
            game.Frames(10);
            Assert.Equal(registers + 1, Count("anniversary2:register"));
            UIManager.inst.CloseDlg();
            AllianceTests.GrantTitle(game, DB.AllianceTitle.Vassal);
        }

        /// <summary>The tournament's row in the event centre: the sign-up while the registration runs, the
        /// tournament's main dialog after it, each once the tournament's info is loaded.</summary>
        private void OpenTournament()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            int loads = Count("anniversary2:getInfo");
            OpenCentreRow("event_kingdom_conquest_name").OnClickHandler();
            game.Sent("anniversary2:getInfo", loads);
        }

        private static T Dlg<T>(string path) where T : UI.Dialog => UIManager.inst.GetDlg<T>(path);

        private static string[] AllianceNames(Component dlg)
        {
            return dlg.GetComponentsInChildren<PeakednessBattleGroupSlot>().Select(r => Field<UILabel>(r, "_labelAllianceName").text).ToArray();
        }

        /// <summary>An empty cheer-up slot's add button: the round's group 1 (its alliances as listed, when
        /// given), the alliance of that name picked and confirmed; what was sent.</summary>
        private System.Text.Json.Nodes.JsonObject PickToCheer(PeakednessBattleCheerupSlot slot, string name, string[] listed = null)
        {
            int infos = Count("anniversary2:getPhaseInfo");
            slot.OnAddButtonClick();
            game.Sent("anniversary2:getPhaseInfo", infos);
            PeakednessBattleGroupResultDlg pick = Dlg<PeakednessBattleGroupResultDlg>("PeakednessBattle/PeakednessBattleGroupResultDlg");
            if (listed != null)
            {
                Assert.Equal(listed, AllianceNames(pick));
            }
            pick.GetComponentsInChildren<PeakednessBattleGroupSlot>()[Array.IndexOf(AllianceNames(pick), name)].OnSlotClick();
            int picks = Count("anniversary2:selectSupportAlliance");
            pick.OnGroupingConfirmClick();
            return game.Sent("anniversary2:selectSupportAlliance", picks);
        }

        /// <summary>A first bet on a slot's alliance, the least the confirm offers: the slot's cheer button,
        /// the confirm and the warning's yes; what was sent.</summary>
        private System.Text.Json.Nodes.JsonObject Bet(PeakednessBattleCheerupSlot slot)
        {
            slot.OnCheerupButtonClick();
            PeakednessBattleCheerupConfirmPopup confirm = UnityEngine.Object.FindObjectsOfType<PeakednessBattleCheerupConfirmPopup>().Last(p => p.gameObject.activeInHierarchy);
            int bets = Count("anniversary2:betAllianceByIndex");
            confirm.OnConfirmButtonClick();
            UnityEngine.Object.FindObjectsOfType<MessageBoxWith2Buttons>().Last(p => p.gameObject.activeInHierarchy).OnYesPressed();
            return game.Sent("anniversary2:betAllianceByIndex", bets);
        }

        [Fact]
        public void TournamentGroupsItsRoundsAfterTheRegistrationTakesCheerUpPicksAndCrownsTheFinalsWinner()
        {
            GameServerStandIn.GameHandlers server = game.Server.Handlers;
            var phases = server.State.Section("tournament")["conf"]["phases"];
            long[] season = { (long)phases["all"]["start_date"], (long)phases["register"]["end_date"], (long)phases["all"]["end_date"] };
            PeakednessBattleActivityData tournament = ActivityManager.Intance.PeakednessBattle;
            try
            {
                // The scheduler closes the registration: the centre's row opens the tournament's dialog, a
                // card a round, while the preliminaries are matched.
                server.CloseTournamentRegistration();
                OpenTournament();
                PeakednessBattleMainDlg main = Dlg<PeakednessBattleMainDlg>("PeakednessBattle/PeakednessMainDlg");
                Assert.NotNull(main);
                Assert.Equal(PeakednessBattleActivityData.State.PreliminariesMatch, tournament.CurrentState);
                Assert.True(game.Until(() => main.GetComponentsInChildren<BattleItem>().Length == 4));
                BattleItem preliminaries = main.GetComponentsInChildren<BattleItem>()[0];
                Assert.False(Field<UIButton>(preliminaries, "_buttonViewResult").gameObject.activeSelf);

                // The preliminaries grouped (the four kingdoms' alliances, strongest first, into two groups),
                // they prepare: the card shows the groups, group 1 first and group 2 from its tab.
                long now = NetServerTime.inst.ServerTimestamp;
                server.GroupTournamentRound("preliminaries", now + 3600, now + 7200, now + 7200);
                OpenTournament();
                main = Dlg<PeakednessBattleMainDlg>("PeakednessBattle/PeakednessMainDlg");
                Assert.Equal(PeakednessBattleActivityData.State.PreliminariesPrepare, tournament.CurrentState);
                Assert.True(game.Until(() => main.GetComponentsInChildren<BattleItem>().Length == 4));
                preliminaries = main.GetComponentsInChildren<BattleItem>()[0];
                Assert.True(Field<UIButton>(preliminaries, "_buttonViewResult").gameObject.activeSelf);
                int infos = Count("anniversary2:getPhaseInfo");
                preliminaries.OnButtonViewResultClicked();
                game.Sent("anniversary2:getPhaseInfo", infos);
                PeakednessBattleGroupResultDlg groups = Dlg<PeakednessBattleGroupResultDlg>("PeakednessBattle/PeakednessBattleGroupResultDlg");
                Assert.Equal(new[] { "(NWO)Northern Wolves", "(SUG)Sun Guard" }, AllianceNames(groups));
                Category[] tabs = groups.GetComponentsInChildren<Category>();
                Assert.Equal(2, tabs.Length);
                tabs[1].OnCategoryClick();
                Assert.Equal("2", game.Sent("anniversary2:getPhaseInfo", infos + 1)["group_id"].ToString());
                Assert.Equal(new[] { "(IRT)Iron Tide", "(STC)Storm Crows" }, AllianceNames(groups));
                groups.OnBackButtonPress();

                // The cheer-ups (preliminaries' tab): two slots to fill; the add button picks an alliance of
                // group 1 (the strongest first) to cheer for.
                main.OnButtonSupportClicked();
                PeakednessBattleCheerupDlg cheerup = Dlg<PeakednessBattleCheerupDlg>("PeakednessBattle/PeakednessBattleCheerupDlg");
                PeakednessBattleCheerupSlot[] slots = null;
                Assert.True(game.Until(() => (slots = cheerup.GetComponentsInChildren<PeakednessBattleCheerupSlot>()).Length == 2));
                Assert.True(Field<GameObject>(slots[0], "_rootEmpty").activeSelf);
                var picked = PickToCheer(slots[0], "(SUG)Sun Guard", new[] { "(NWO)Northern Wolves", "(SUG)Sun Guard" });
                Assert.Equal(new[] { "0", "7003" }, new[] { picked["type"].ToString(), picked["alliance_id"].ToString() });
                Assert.Same(cheerup, Dlg<PeakednessBattleCheerupDlg>("PeakednessBattle/PeakednessBattleCheerupDlg"));
                Assert.True(game.Until(() => (slots = cheerup.GetComponentsInChildren<PeakednessBattleCheerupSlot>()).Length == 2 && !Field<GameObject>(slots[0], "_rootEmpty").activeSelf));
                Assert.Equal("(SUG)Sun Guard", Field<UILabel>(slots[0], "_labelAllianceName").text);
                Assert.True(Field<GameObject>(slots[1], "_rootEmpty").activeSelf);

                // A bet on it while the round prepares (the slot's cheer button, its confirm and the
                // warning's yes): the preliminaries' least, 10 of the cheer-up currency (the tournament
                // store's coin), taken from the lord and shown on the slot.
                long coins = DB.DBManager.inst.DB_Item.GetQuantity(20059);
                var bet = Bet(slots[0]);
                Assert.Equal(new[] { "0", "0", "10" }, new[] { bet["type"].ToString(), bet["index"].ToString(), bet["bet_number"].ToString() });
                Assert.Equal(coins - 10, DB.DBManager.inst.DB_Item.GetQuantity(20059));
                Assert.Equal(coins - 10, (long)game.Server.Handlers.State.Table("user_consumable").OfType<System.Text.Json.Nodes.JsonObject>().Single(r => (long)r["item_id"] == 20059)["quantity"]);
                Assert.True(game.Until(() => (slots = cheerup.GetComponentsInChildren<PeakednessBattleCheerupSlot>()).Length == 2 && Field<UILabel>(slots[0], "_labelPropsCount").text == "10"));
                Assert.Equal((coins - 10).ToString(), Field<UILabel>(cheerup, "_labelPropCount").text);

                // The second slot cheers for the Northern Wolves with 10 more.
                PickToCheer(slots[1], "(NWO)Northern Wolves");
                Assert.True(game.Until(() => (slots = cheerup.GetComponentsInChildren<PeakednessBattleCheerupSlot>()).Length == 2 && !Field<GameObject>(slots[1], "_rootEmpty").activeSelf));
                Assert.Equal("1", Bet(slots[1])["index"].ToString());

                // The preliminaries fought (each group's strongest wins): the won bet on the Northern Wolves
                // is paid at the preliminaries' rate the cheer-up screen shows, the one on the Sun Guard is
                // lost. The finals grouped, they prepare (the semi-finals skipped): the won slot shows its
                // alliance through, and the finals' tab takes a cheer-up, 1 on the Northern Wolves.
                server.EndTournamentRound("preliminaries");
                now = NetServerTime.inst.ServerTimestamp;
                server.GroupTournamentRound("finals", now + 3600, now + 7200, now + 7200);
                OpenTournament();
                Assert.Equal(PeakednessBattleActivityData.State.FinalsPrepare, tournament.CurrentState);
                long paid = 10 * PeakednessBattlePayload.Instance.GetBetRateByType(0);
                Assert.Equal(20, paid);
                Assert.Equal(coins - 20 + paid, DB.DBManager.inst.DB_Item.GetQuantity(20059));
                Dlg<PeakednessBattleMainDlg>("PeakednessBattle/PeakednessMainDlg").OnButtonSupportClicked();
                cheerup = Dlg<PeakednessBattleCheerupDlg>("PeakednessBattle/PeakednessBattleCheerupDlg");
                UIButtonBar bar = Field<UIButtonBar>(cheerup, "_buttonBar");
                bar.OnClickHandler(bar.buttons[0]);
                Assert.True(game.Until(() => (slots = cheerup.GetComponentsInChildren<PeakednessBattleCheerupSlot>()).Length == 2 && Field<UILabel>(slots[1], "_labelAllianceName").text == "(NWO)Northern Wolves"));
                Assert.Contains("event_kingdom_quest_final_name", Field<UILabel>(slots[1], "_labelState").text);
                bar.OnClickHandler(bar.buttons[2]);
                Assert.True(game.Until(() => (slots = cheerup.GetComponentsInChildren<PeakednessBattleCheerupSlot>()).Length == 1));
                picked = PickToCheer(slots[0], "(NWO)Northern Wolves", new[] { "(NWO)Northern Wolves", "(IRT)Iron Tide" });
                Assert.Equal("1", picked["type"].ToString());
                Assert.True(game.Until(() => (slots = cheerup.GetComponentsInChildren<PeakednessBattleCheerupSlot>()).Length == 1 && !Field<GameObject>(slots[0], "_rootEmpty").activeSelf));
                bet = Bet(slots[0]);
                Assert.Equal(new[] { "1", "0", "1" }, new[] { bet["type"].ToString(), bet["index"].ToString(), bet["bet_number"].ToString() });

                // The finals fought: the champion's cheer-up is paid at the finals' rate.
                server.EndTournamentRound("finals");
                // The finals are over once the clock is past their reward time (the server's second of
                // their end), which the next reply brings the client's clock to.
                long reward = (long)server.State.Section("tournament")["conf"]["phases"]["finals"]["reward_date"];
                Assert.True(game.Until(() => DateTimeOffset.UtcNow.ToUnixTimeSeconds() > reward, 3));
                OpenTournament();
                main = Dlg<PeakednessBattleMainDlg>("PeakednessBattle/PeakednessMainDlg");
                Assert.Equal(PeakednessBattleActivityData.State.Finished, tournament.CurrentState);
                Assert.Equal(coins - 20 + paid - 1 + PeakednessBattlePayload.Instance.GetBetRateByType(1), DB.DBManager.inst.DB_Item.GetQuantity(20059));
                Assert.True(game.Until(() => main.GetComponentsInChildren<BattleItem>().Length == 4));
                BattleItem finals = main.GetComponentsInChildren<BattleItem>()[3];
                Assert.True(Field<UIButton>(finals, "_buttonViewResult").gameObject.activeSelf);
                infos = Count("anniversary2:getPhaseInfo");
                finals.OnButtonViewResultClicked();
                Assert.Equal("finals", game.Sent("anniversary2:getPhaseInfo", infos)["phase"].ToString());
                PeakednessBattleFinalsResultDlg result = Dlg<PeakednessBattleFinalsResultDlg>("PeakednessBattle/PeakednessBattleFinalsResultDlg");
                Assert.Equal("(NWO)Northern Wolves", Field<UILabel>(Field<PeakednessBattleGroupSlot>(result, "_finialBattleChampion"), "_labelAllianceName").text);
                Assert.Equal(new[] { "(NWO)Northern Wolves", "(IRT)Iron Tide" }, AllianceNames(result));
            }
            finally
            {
                // The scheduler opens the season again.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                server.OpenTournament(season[0], season[1], season[2]);
            }

            // Its registration runs again: the centre's row opens the sign-up.
            OpenTournament();
            Assert.True(game.Until(() => UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleSignUpDlg")));
            Assert.Equal(PeakednessBattleActivityData.State.Register, tournament.CurrentState);
        }

        [Fact]
        public void TournamentRoundIsScoredInTheWarAndItsRewardsHandedOutClaimedAndRanked()
        {
            GameServerStandIn.GameHandlers server = game.Server.Handlers;
            var phases = server.State.Section("tournament")["conf"]["phases"];
            long[] season = { (long)phases["all"]["start_date"], (long)phases["register"]["end_date"], (long)phases["all"]["end_date"] };
            long[] war = AllianceWarTests.SeededRound(game);
            try
            {
                // The schedule opens a new season (a sign-up taken back earlier waits no more). The round's
                // battles are the alliance war's: the player, a member of STG, robs RVH's fortress in the war
                // (200 points). Made high lord, he signs STG up for the tournament.
                server.OpenTournament(season[0], season[1], season[2]);
                JoinAlliance();
                AllianceWarFightTests.StartTheFight(game);
                AllianceWarFightTests.RobRvhsFortress(game);
                AllianceTests.GrantTitle(game, DB.AllianceTitle.Highlord);
                OpenCentreRow("event_kingdom_conquest_name").OnClickHandler();
                Assert.True(game.Until(() => UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleSignUpDlg")));
                int registers = Count("anniversary2:register");
                Dlg<PeakednessBattleSignUpDlg>("PeakednessBattle/PeakednessBattleSignUpDlg").OnButtonSignUpClicked();
                game.Sent("anniversary2:register", registers);

                // The preliminaries grouped (STG with the Iron Tide) and ended: STG's 200 points win its group.
                server.CloseTournamentRegistration();
                long now = NetServerTime.inst.ServerTimestamp;
                server.GroupTournamentRound("preliminaries", now - 30, now + 3600, now + 3600);
                server.EndTournamentRound("preliminaries");
                OpenTournament();
                PeakednessBattleMainDlg main = Dlg<PeakednessBattleMainDlg>("PeakednessBattle/PeakednessMainDlg");
                Assert.True(game.Until(() => main.GetComponentsInChildren<BattleItem>().Length == 4));
                BattleItem preliminaries = main.GetComponentsInChildren<BattleItem>()[0];

                // The search of the round's results finds the player's kingdom in group 2.
                preliminaries.OnButtonViewResultClicked();
                PeakednessBattleGroupResultDlg groups = null;
                Assert.True(game.Until(() => (groups = Dlg<PeakednessBattleGroupResultDlg>("PeakednessBattle/PeakednessBattleGroupResultDlg")) != null));
                Field<UIInput>(groups, "_inputField").Insert("1");
                int searches = Count("anniversary2:searchWorldAlliance");
                groups.OnKingdomSearchClick();
                Assert.Equal("1", game.Sent("anniversary2:searchWorldAlliance", searches)["search_world_id"].ToString());
                Assert.Equal(new[] { "(STG)Stand-in Guild", "(IRT)Iron Tide" }, AllianceNames(groups));
                groups.OnBackButtonPress();

                // The kingdoms' ranking: the group winners first, the strongest first (the Northern Wolves' kingdom 2, then the player's 1).
                main.OnButtonRankClicked();
                Assert.True(game.Until(() => PeakednessBattlePayload.Instance.RankData.AllKingdomData.Count == 5));
                Assert.Equal(new long[] { 2, 1, 3 }, PeakednessBattlePayload.Instance.RankData.AllKingdomData.Take(3).Select(k => k.KingdomId));
                Dlg<PeakednessBattleKingdomRankDlg>("PeakednessBattle/PeakednessBattleKingdomRankDlg").OnBackButtonPress();

                // The round's reward screen (its card's claim button) shows the player's 200 points; the high
                // lord hands one of STG's rank rewards (two 5-minute speed-ups) to himself.
                main = Dlg<PeakednessBattleMainDlg>("PeakednessBattle/PeakednessMainDlg");
                Assert.True(game.Until(() => main.GetComponentsInChildren<BattleItem>().Length == 4));
                preliminaries = main.GetComponentsInChildren<BattleItem>()[0];
                Assert.True(Field<UIButton>(preliminaries, "_buttonClaimReward").gameObject.activeSelf);
                preliminaries.OnButtonClaimRewardClicked();
                PeakednessBattleRewardDlg rewards = Dlg<PeakednessBattleRewardDlg>("PeakednessBattle/PeakednessBattleRewardDlg");
                Assert.True(game.Until(() => Field<UILabel>(rewards, "_labelUserScore").text == "200"));
                long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
                int infos = Count("anniversary2:getPhaseAllianceRewardInfo");
                rewards.OnAwardButtonClicked();
                game.Sent("anniversary2:getPhaseAllianceRewardInfo", infos);
                AllianceRewardDistributionPopup popup = UnityEngine.Object.FindObjectsOfType<AllianceRewardDistributionPopup>().Last(p => p.gameObject.activeInHierarchy);
                AllianceRewardItemRender reward = null;
                Assert.True(game.Until(() => (reward = popup.rightGrid.GetComponentsInChildren<AllianceRewardItemRender>().FirstOrDefault()) != null));
                AllianceMemberItemRender me = popup.leftGrid.GetComponentsInChildren<AllianceMemberItemRender>().Single(m => m.Data.uid == PlayerData.inst.uid);
                me.OnClick();
                reward.OnClick();
                int assigns = Count("anniversary2:assignPhaseAllianceReward");
                popup.OnDistributeBtnClicked();
                var args = game.Sent("anniversary2:assignPhaseAllianceReward", assigns);
                Assert.Equal(new[] { "preliminaries", "1:20002:0" }, new[] { args["phase"].ToString(), args["item_idx"].ToString() });
                Assert.Equal(speedups + 1, DB.DBManager.inst.DB_Item.GetQuantity(20002));
                UIManager.inst.CloseAllPopup();

                // The round's score rewards: the 100 points' one (two 1-minute speed-ups) is claimed, the 1,000 points' not reached.
                long minutes = DB.DBManager.inst.DB_Item.GetQuantity(20001);
                int loads = Count("anniversary2:getPhaseUserRewardInfo");
                rewards.OnScoreRewardClicked();
                game.Sent("anniversary2:getPhaseUserRewardInfo", loads);
                game.Frames(3);
                AllianceWarScoreRewardPopup scores = UnityEngine.Object.FindObjectsOfType<AllianceWarScoreRewardPopup>().Last(p => p.gameObject.activeInHierarchy);
                AllianceWarScoreRewardItem[] items = null;
                Assert.True(game.Until(() => (items = scores.GetComponentsInChildren<AllianceWarScoreRewardItem>()).Length == 2 && Field<GameObject>(items[0], "_rootCompleted").activeSelf));
                Assert.True(Field<GameObject>(items[1], "_rootUncompleted").activeSelf);
                // The popup's own score line shows the round's points too.
                Assert.Equal(Utils.XLAT("event_royal_battle_personal_score", "0", 200L), Field<UILabel>(scores, "_labelCurrentScore").text);
                int claims = Count("anniversary2:receivePhaseScoreReward");
                items[0].OnButtonCollectClicked();
                Assert.Equal("anniversary2_preliminaries_score_1", game.Sent("anniversary2:receivePhaseScoreReward", claims)["reward_id"].ToString());
                Assert.Equal(minutes + 2, DB.DBManager.inst.DB_Item.GetQuantity(20001));
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();

                // Once the finals are grouped, the personal rankings open: the player leads the points' ranking.
                now = NetServerTime.inst.ServerTimestamp;
                server.GroupTournamentRound("finals", now + 3600, now + 7200, now + 7200);
                OpenTournament();
                Assert.True(game.Until(() => ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare));
                Dlg<PeakednessBattleMainDlg>("PeakednessBattle/PeakednessMainDlg").OnPersonalRankClicked();
                Assert.True(game.Until(() => AllianceWarPersonalRankManager.Instance.LeaderDataDic.ContainsKey(AllianceWarPersonalRankManager.TYPE_SCORE)));
                Assert.Equal(PlayerData.inst.uid, AllianceWarPersonalRankManager.Instance.LeaderDataDic[AllianceWarPersonalRankManager.TYPE_SCORE].uid);
                Assert.Equal(200, AllianceWarPersonalRankManager.Instance.LeaderDataDic[AllianceWarPersonalRankManager.TYPE_SCORE].value);
            }
            finally
            {
                // The schedules open the tournament's season (the game's copy reloaded by the centre's row) and
                // the war's round again; the rewards stay in the bag.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                server.OpenTournament(season[0], season[1], season[2]);
                OpenTournament();
                Assert.True(game.Until(() => ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Register));
                AllianceWarTests.OpenTheSeededRound(game, war);
                AllianceTests.GrantTitle(game, DB.AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void TournamentStoreListsItsGoodsForItsCoins()
        {
            // The sign-up screen's store button opens the tournament's store: its goods priced in the
            // tournament's coins, the lord's shown (what it sells when is the tournament's phases' matter).
            JoinAlliance();
            OpenCentreRow("event_kingdom_conquest_name").OnClickHandler();
            Assert.True(game.Until(() => UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleSignUpDlg")));
            UIManager.inst.GetDlg<PeakednessBattleSignUpDlg>("PeakednessBattle/PeakednessBattleSignUpDlg").OnButtonShopClicked();
            DungeonAncientStoreDialog store = UIManager.inst.GetDlg<DungeonAncientStoreDialog>("DragonKnight/DungeonAncientStoreDialog");
            Assert.Equal(DB.DBManager.inst.DB_Item.GetQuantity(20059).ToString(), store._currencyCount.text);
            store._categoryTable.GetComponentsInChildren<DungeonStoreCategoryToggle>().First(t => t.gameObject.activeSelf && t.Selected).OnToggleChanged();
            DungeonStoreRenderer goods = store._itemGrid.GetComponentsInChildren<DungeonStoreRenderer>().Single(r => r.gameObject.activeSelf);
            Assert.Equal("event_kingdom_conquest_shop_speedup_5m", Field<ShopCommonMain>(goods, "_shopInfo").id);
            Assert.Equal("5", goods._currencyCount.text);
        }

        [Fact]
        public void RecallFriendsClaimsTheRewardOfARecallCountReached()
        {
            // The event runs since the game start; the HUD's recall entrance refreshes the player's own
            // data and opens the recaller's screen, which counts down the event's end.
            Assert.True(GloryCallbackActivityPayload.Instance.CanOpen());
            int loads = Count("CB:getMyInfo");
            UIManager.inst.publicHUD.OnGloryCallbackBtnPressed();
            game.Sent("CB:getMyInfo", loads);
            GloryCallbackMainDlg main = UIManager.inst.GetDlg<GloryCallbackMainDlg>("GloryCallback/GloryCallbackMainDlg");
            Assert.StartsWith("event_begins_in_status", main.remainLabel.text);

            // The packages tab: with 2 friends recalled (3 once the returning lord is back by the player's
            // code), the 2-recall package can be claimed, the 5-recall one not.
            main.buttonBar.OnClickHandler(main.buttonBar.buttons[2]);
            GloryCallbackPackageItemRenderer[] packages = main.packageContent.grid.GetComponentsInChildren<GloryCallbackPackageItemRenderer>();
            Assert.Equal(new[] { "2/2", GloryCallbackActivityPayload.Instance.OnlineUser.CallNumber + "/5" }, packages.Select(p => p.progressValue.text));
            Assert.True(packages[0].uibutton.isEnabled);
            Assert.False(packages[1].uibutton.isEnabled);
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20001);
            int claims = Count("CB:claimCallNumberReward");
            packages[0].OnClaimHandler();
            Assert.Equal("2", game.Sent("CB:claimCallNumberReward", claims)["call_number"].ToString());
            Assert.Equal(speedups + 3, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.True(GloryCallbackActivityPayload.Instance.OnlineUser.HasClaim(801));
            Assert.False(GloryCallbackActivityPayload.Instance.OnlineUser.NeedShowCallNumTip());

            // The list tab: the player's code, and the players away when the event was set up who are
            // not back (the friends back by the player's code are not).
            main.buttonBar.OnClickHandler(main.buttonBar.buttons[6]);
            Func<string[]> away = () => main.needCallbackList.grid.GetComponentsInChildren<GloryCallbackUserRenderer>().Select(r => r.m_MemberName.text).ToArray();
            Assert.True(game.Until(() => away().Contains("Lone Wanderer")));
            Assert.Equal("STAND1", main.needCallbackList.code.text);
            Assert.DoesNotContain("Hopeful Squire", away());

            // The activity tab: the friends back by the player's code and their points of today (25 and
            // 15), which reach the first chest (30), claimed once; the second (100) stays shut.
            main.buttonBar.OnClickHandler(main.buttonBar.buttons[4]);
            Assert.True(game.Until(() => main.activeContent.grid.GetComponentsInChildren<GloryCallbackActivityFeedbackItemRenderer>().Any(r => r.palyerName.text == "Hopeful Squire")));
            Assert.Equal("40", main.activeContent.progressValue.text);
            NormalChestItem[] chests = main.activeContent.chestContainer.GetComponentsInChildren<NormalChestItem>();
            chests[0].OnClickHandler();
            NormalChestRewardManifestPopup chest = UnityEngine.Object.FindObjectOfType<NormalChestRewardManifestPopup>();
            Assert.True(chest.claimBt.isEnabled);
            speedups = DB.DBManager.inst.DB_Item.GetQuantity(20001);
            claims = Count("CB:claimCallActiveReward");
            chest.OnClaimClickHandler();
            Assert.Equal("811", game.Sent("CB:claimCallActiveReward", claims)["step_value"].ToString());
            Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.True(GloryCallbackActivityPayload.Instance.OnlineUser.HasClaim(811));
            chests[1].OnClickHandler();
            Assert.False(UnityEngine.Object.FindObjectOfType<NormalChestRewardManifestPopup>().claimBt.isEnabled);
        }

        /// <summary>A restart with a migrate code on the clipboard (a device coming back to the game with a
        /// code its player kept): the account move it offers brings that player onto this device.</summary>
        private void MoveAccount(string code)
        {
            UniCopipe.Value = "CODE_" + code;
            GameEngine engine = GameEngine.Instance;
            engine.MarkRestartGame(GameEngine.LoadMode.Lite);
            PlatformTests.AwaitRestart(game, engine);
            Assert.True(game.Until(() => UnityEngine.Object.FindObjectOfType<AccountMovePopup>() != null));
            engine = GameEngine.Instance;
            int moves = Count("Player:migrate");
            UnityEngine.Object.FindObjectOfType<AccountMovePopup>().OnAccountMove();
            Assert.Equal(code, game.Sent("Player:migrate", moves)["code"].ToString());
            PlatformTests.AwaitRestart(game, engine);
        }

        /// <summary>
        /// Recall friends and the recharge rebate for a returning player: the Returning Lord, away since before the recall event,
        /// comes back on this device with the migrate code he kept. The HUD's recall entrance opens the
        /// returning player's screen, where the code the player (the recaller) shows on its own recall
        /// screen activates him; he claims the returning king's title and the first day's login reward,
        /// and today's activity chest his points reach, once (the next stays shut). The rebate's HUD entry, shown to
        /// him alone, opens his rebate: the tier his payments reach is collected once, the next sends him to
        /// the store. The player comes back by its own migrate code.
        /// </summary>
        [Fact]
        public void AReturningLordIsActivatedByARecallersCodeAndClaimsHisRewards()
        {
            long uid = PlayerData.inst.uid;
            int infos = Count("CB:getMyInfo");
            UIManager.inst.publicHUD.OnGloryCallbackBtnPressed();
            game.Sent("CB:getMyInfo", infos);
            GloryCallbackMainDlg main = UIManager.inst.GetDlg<GloryCallbackMainDlg>("GloryCallback/GloryCallbackMainDlg");
            main.buttonBar.OnClickHandler(main.buttonBar.buttons[6]);
            Assert.True(game.Until(() => main.needCallbackList.grid.GetComponentsInChildren<GloryCallbackUserRenderer>().Any(r => r.m_MemberName.text == "Returning Lord")));
            string recallCode = main.needCallbackList.code.text;
            Assert.False(Scene.HudEntry<IAPCallbackHUD>().rootNode.activeSelf);
            UIManager.inst.CloseDlg();
            string own = PlatformTests.TakeMigrateCode(game);
            try
            {
                MoveAccount("OLDFRIEND14");
                Assert.Equal("Returning Lord", PlayerData.inst.userData.userName);
                Assert.Equal(1, GloryCallbackActivityPayload.Instance.Activity.UserType);

                // The activation tab: the recaller's code typed in and given.
                int loads = Count("CB:getMyInfo");
                UIManager.inst.publicHUD.OnGloryCallbackBtnPressed();
                game.Sent("CB:getMyInfo", loads);
                PrestigeReturnDlg back = UIManager.inst.GetDlg<PrestigeReturnDlg>("GloryCallback/PrestigeReturnDlg");
                PrestigeActiveView activation = Field<PrestigeActiveView>(back, "_prestigeActiveView");
                Assert.True(activation.gameObject.activeSelf);
                Assert.False(GloryCallbackActivityPayload.Instance.CallbackUser.HaveActived());
                Field<UIInput>(activation, "_inputCode").Insert(recallCode);
                activation.OnInputChagned();
                int actives = Count("CB:active");
                activation.OnButtonActiveClicked();
                Assert.Equal(recallCode, game.Sent("CB:active", actives)["code"].ToString());
                Assert.True(GloryCallbackActivityPayload.Instance.CallbackUser.HaveActived());

                // The title tab: the returning king's title.
                UIToggle[] tabs = Field<UIToggle[]>(back, "_allToggle");
                UICamera.Click(tabs[1].gameObject);
                back.OnToggleChanged();
                PrestigeReturnView title = Field<PrestigeReturnView>(back, "_prestigeReturnView");
                int titles = Count("CB:claimLordTitle");
                title.OnButtonClaimClicked();
                game.Sent("CB:claimLordTitle", titles);
                Assert.True(GloryCallbackActivityPayload.Instance.CallbackUser.HaveClaimedLordTitle());
                Assert.Equal(I2.Loc.ScriptLocalization.Get("id_uppercase_collected"), Field<UILabel>(title, "_labelClaimCaption").text);
                Assert.Equal("-1", game.Server.Handlers.State.Section("lord_titles_1014")["19603"].ToString());

                // The gifts tab: the first day's login reward from its preview; today's activity chest is shut.
                UICamera.Click(tabs[2].gameObject);
                back.OnToggleChanged();
                PrestigeReturnGiftView gifts = Field<PrestigeReturnGiftView>(back, "_prestigeReturnGiftView");
                PrestigeLoginRewardItem day1 = Field<UIGrid>(gifts, "_loginRewrdItemContainer").GetComponentsInChildren<PrestigeLoginRewardItem>().First();
                day1.OnClicked();
                RewardPreviewPopup preview = UnityEngine.Object.FindObjectOfType<RewardPreviewPopup>();
                long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
                int logins = Count("CB:claimCumulativeLoginReward");
                preview.OnButtonClaimClicked();
                Assert.Equal("821", game.Sent("CB:claimCumulativeLoginReward", logins)["reward_id"].ToString());
                Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20002));
                Assert.True(GloryCallbackActivityPayload.Instance.CallbackUser.HaveClaimedLoginReward(ConfigManager.inst.DB_ReturnLoginRewards.GetData(821)));

                // Today's activity chests: his 20 points of today reach the first (20), claimed once; the second (60) stays shut.
                Func<long, PrestigeScoreRewardItem> chest = id => Field<UIGrid>(gifts, "_scoreRewardItemContainer").GetComponentsInChildren<PrestigeScoreRewardItem>()
                    .Single(c => Field<ReturnDailyActiveRewardInfo>(c, "_rewardInfo").internalId == id);
                Assert.True(Field<UIButton>(chest(831), "_buttonClaim").isEnabled);
                Assert.False(Field<UIButton>(chest(832), "_buttonClaim").isEnabled);
                long chestItems = DB.DBManager.inst.DB_Item.GetQuantity(20001);
                int opens = Count("CB:claimActiveReward");
                chest(831).OnButtonClaimClicked();
                Assert.Equal("831", game.Sent("CB:claimActiveReward", opens)["chest_id"].ToString());
                Assert.Equal(chestItems + 1, DB.DBManager.inst.DB_Item.GetQuantity(20001));
                Assert.True(game.Until(() => Field<GameObject>(chest(831), "_rootClaimed").activeSelf));
                Assert.False(Field<UIButton>(chest(832), "_buttonClaim").isEnabled);
                UIManager.inst.CloseDlg();

                // The rebate: 600 paid reaches the first tier (500), collected once; the second sends him to the store.
                IAPCallbackHUD rebate = Scene.HudEntry<IAPCallbackHUD>();
                Assert.True(game.Until(() => rebate.rootNode.activeSelf, 2));
                rebate.OnIAPCallbackBtnClicked();
                CallbackRebateByRechargeDlg rebates = UIManager.inst.GetDlg<CallbackRebateByRechargeDlg>("Rebate/CallbackRebateByRechargeDlg");
                CallbackRebateRewardsSlotItemRenderer[] tiers = rebates.table.GetComponentsInChildren<CallbackRebateRewardsSlotItemRenderer>().Where(t => t.gameObject.activeSelf).ToArray();
                Assert.Equal(2, tiers.Length);
                CallbackRebateRewardsSlotItemRenderer reached = tiers.Single(t => t.collectBtn.gameObject.activeSelf);
                speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
                int gains = Count("CB:gainPaymentReturnRewards");
                reached.OnCollectBtnPressed();
                Assert.Equal("1", game.Sent("CB:gainPaymentReturnRewards", gains)["step"].ToString());
                Assert.Equal(speedups + 3, DB.DBManager.inst.DB_Item.GetQuantity(20002));
                Assert.True(reached.collectedBtn.gameObject.activeSelf);
                Assert.Equal(0, GloryCallbackActivityPayload.Instance.RechargeCallbackData.CanCollectTotalCount);
                tiers.Single(t => t.rechargeBtn.gameObject.activeSelf).OnRechargeBtnPressed();
                Assert.True(UIManager.inst.IsTheCurrentDialog(UIManager.DialogType.IAPStoreDialog));
                UIManager.inst.CloseDlg();
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                MoveAccount(own);
                UniCopipe.Value = string.Empty;
            }
            Assert.Equal(uid, PlayerData.inst.uid);
            Assert.Equal(0, GloryCallbackActivityPayload.Instance.Activity.UserType);
        }

        [Fact]
        public void WishingWellWishesForAResourceWithTheDaysFreeGems()
        {
            // The wishing well's circle button opens the well, which loads the day's wishes: at stronghold 3 food, wood and silver are open.
            int loads = Count("Wishing:loadData");
            TapAndPress("wish_well", "id_wish");
            game.Sent("Wishing:loadData", loads);
            WishWellPopup well = UnityEngine.Object.FindObjectsOfType<WishWellPopup>().Last();
            WishWellItemRenderer[] items = well.m_WishWellItems;
            Assert.Equal(new[] { true, true, false, true, false }, items.Select(i => i.gameObject.activeSelf));
            Assert.Equal("id_uppercase_free : 3", well.m_GemCount.text);
            Assert.Equal("1,000", items[0].m_Count.text);

            // A food wish takes a free gem and brings 1000 food; the next food wish is boosted by a tenth.
            DB.CityData city = PlayerData.inst.playerCityData;
            double food = city.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD);
            int wishes = Count("Wishing:wish");
            items[0].OnItemClicked();
            Assert.Equal("food", game.Sent("Wishing:wish", wishes)["type"].ToString());
            // (The city's own food income and upkeep go on meanwhile: a few units either way.)
            Assert.InRange(city.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD) - food, 990, 1010);
            Assert.Equal("id_uppercase_free : 2", well.m_GemCount.text);
            Assert.Equal("1,100", items[0].m_Count.text);
            Assert.Equal("1,000", well.m_RootNode.GetComponentsInChildren<WishWellAnimController>().Last().m_Quantity.text);
        }

        [Fact]
        public void MerlinTrialsShowTheWeekAndYesterdaysChestIsClaimedOnce()
        {
            // The trials building takes stronghold 5: at 3 its tap does not open them, but the marker of
            // yesterday's chest over it opens the week.
            BuildingControllerMerlinTrials building = (BuildingControllerMerlinTrials)CitadelSystem.inst.GetBuildingByType("merlin_trials");
            UICamera.Click(building.gameObject);
            game.Frames(5);
            Assert.False(UIManager.inst.IsDlgExist("MerlinTrials/MelinTrialDlg"));
            GameObject marker = Field<GameObject>(building, "_objHasDailyReward");
            Assert.True(game.Until(() => marker.activeSelf));
            int loads = Count("Merlin:getStatus");
            building.OnDailyRewardClicked();
            game.Sent("Merlin:getStatus", loads);
            MerlinTrialsDialog trials = UIManager.inst.GetDlg<MerlinTrialsDialog>("MerlinTrials/MelinTrialDlg");
            Assert.NotNull(trials);

            // Seven day cards: only today's is unmasked, yesterday's holds its chest; the info shows today's trial.
            int today = (int)DateTime.UtcNow.DayOfWeek;
            int yesterday = (today + 6) % 7;
            MerlinTrialElement[] days = trials._grid.GetComponentsInChildren<MerlinTrialElement>();
            Assert.Equal(7, days.Length);
            Assert.Equal(Enumerable.Range(0, 7).Select(d => d != today), days.Select(d => d._maskGO.activeSelf));
            Assert.Equal(Enumerable.Range(0, 7).Select(d => d == yesterday), days.Select(d => d._dailyChest.activeSelf));
            Assert.Equal("trial_" + DateTime.UtcNow.DayOfWeek.ToString().ToLowerInvariant() + "_name", trials._eventName.text);

            // Yesterday's chest (2 battles cleared) opens its reward popup; collecting it brings 2 food packs
            // and hides the chest and the building's marker.
            days[yesterday].OnDailyChestClick();
            MerlinTrialsRewardPopup popup = UnityEngine.Object.FindObjectsOfType<MerlinTrialsRewardPopup>().Last(p => p.gameObject.activeInHierarchy);
            long food = DB.DBManager.inst.DB_Item.GetQuantity(20011);
            int claims = Count("Merlin:claimDailyReward");
            popup.OnCollectPressed();
            var args = game.Sent("Merlin:claimDailyReward", claims);
            Assert.Equal(yesterday.ToString(), args["day"].ToString());
            Assert.Equal((9011 + 10 * yesterday).ToString(), args["battleId"].ToString());
            Assert.Equal(food + 2, DB.DBManager.inst.DB_Item.GetQuantity(20011));
            Assert.False(days[yesterday]._dailyChest.activeSelf);
            Assert.False(MerlinTrialsHelper.inst.HasDailyReward);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<MerlinTrialsRewardPopup>(), p => p.gameObject.activeInHierarchy);
            Assert.True(game.Until(() => !marker.activeSelf));

            // Today's card sets off to its trial's level: two battles, each over its chest, the second locked
            // behind the first.
            int statuses = Count("Merlin:getBattleStatus");
            days[today].OnChallengeClick();
            Assert.True(game.Until(() => UIManager.inst.IsDlgExist("MerlinTrials/MelinTrialLevelDlg")));
            game.Sent("Merlin:getBattleStatus", statuses);
            MerlinTrialsLevelDialog level = UIManager.inst.GetDlg<MerlinTrialsLevelDialog>("MerlinTrials/MelinTrialLevelDlg");
            Func<MerlinTrialCityItem[]> battles = () => level.mapRoot.GetComponentsInChildren<MerlinTrialCityItem>();
            Assert.Equal(new[] { false, true }, battles().Select(b => b._lockGo.activeSelf));

            // The first battle's challenge lends the trial's 100 infantry; they beat the monster's 20 with 4
            // lost, the battle falls and the second opens.
            battles()[0].OnCityClick();
            int capacities = Count("Merlin:getCapacity");
            battles()[0].OnAttackClick();
            game.Sent("Merlin:getCapacity", capacities);
            MerlinTrialsMarchAllocDialog march = UIManager.inst.GetDlg<MerlinTrialsMarchAllocDialog>("MerlinTrials/MerlinTrialsMarchAllocDlg");
            Assert.Equal("100", march.capacity.text);
            int fights = Count("Merlin:combat");
            march.OnFightClick();
            Assert.Equal((9010 + 10 * today).ToString(), game.Sent("Merlin:combat", fights)["battleId"].ToString());
            MerlinTrialsWarReportPopup report = UnityEngine.Object.FindObjectsOfType<MerlinTrialsWarReportPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.Equal(new[] { "id_victory", "100", "4", "20", "20" }, new[] { report.resultLabel, report.attackerTroops, report.attackerLost, report.defenderTroops, report.defenderLost }.Select(l => l.text));
            report.OnCloseClick();
            game.Frames(2);
            Assert.Equal(1, MerlinTrialsHelper.inst.GetCompleteNumbers(today));
            Assert.Equal(new[] { true, false }, battles().Select(b => b._monsterKilled.activeSelf));
            Assert.Equal(new[] { false, false }, battles().Select(b => b._lockGo.activeSelf));

            // The won battle's chest gives its speed-up once.
            MerlinTrialChestItem chest = level.mapRoot.GetComponentsInChildren<MerlinTrialChestItem>()[0];
            Assert.True(chest._chestCanClaim.activeSelf);
            long minutes = DB.DBManager.inst.DB_Item.GetQuantity(20001);
            chest.OnChestClick();
            int chests = Count("Merlin:claimBattleReward");
            UnityEngine.Object.FindObjectsOfType<MerlinTrialsChestPopup>().Last(p => p.gameObject.activeInHierarchy).OnCollectPressed();
            game.Sent("Merlin:claimBattleReward", chests);
            Assert.Equal(minutes + 1, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.True(chest._chestClaimed.activeSelf);
            level.OnBackBtnClicked();

            // Sunday's trial draws on the buildings: its details list the city's building benefits.
            int benefits = Count("Merlin:getBenefit");
            days[0].OnDetailClick();
            game.Sent("Merlin:getBenefit", benefits);
            MerlinTrialsDetailPopup details = UnityEngine.Object.FindObjectsOfType<MerlinTrialsDetailPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.False(details._noBenefits.activeSelf);
            Assert.Contains(("prop_march_capacity_base_value_name", "+100"), details._table.GetComponentsInChildren<Transform>().Where(t => t.name == "nameLabel")
                .Select(t => (t.GetComponent<UILabel>().text, t.parent.Find("valueLabel").GetComponent<UILabel>().text)));
            details.OnCloseClick();

            // Today's ranking holds the player with the battle cleared.
            int ranks = Count("Merlin:getLeaderBoard");
            days[today].OnRankClick();
            Assert.Equal((901 + today).ToString(), game.Sent("Merlin:getLeaderBoard", ranks)["groupId"].ToString());
            MerlinTrialsRankSlot row = UIManager.inst.GetDlg<MerlinTrialsRankDlg>("MerlinTrials/MerlinTrialsRankDlg").GetComponentsInChildren<MerlinTrialsRankSlot>().Single();
            Assert.Equal("1", Field<UILabel>(row, "_labelCompleteNumber").text);
            UIManager.inst.BackToPreDlg();

            // The trials' redeem button opens their store, priced in the lord's merlin coins; holding the
            // purchase's plus button counts up to as many pieces as the coins buy.
            trials.OnRedeemClick();
            DungeonAncientStoreDialog store = UIManager.inst.GetDlg<DungeonAncientStoreDialog>("DragonKnight/DungeonAncientStoreDialog");
            long coins = PlayerData.inst.userData.MerlinCoin;
            Assert.Equal(coins.ToString(), store._currencyCount.text);
            store._categoryTable.GetComponentsInChildren<DungeonStoreCategoryToggle>().First(t => t.gameObject.activeSelf && t.Selected).OnToggleChanged();
            DungeonStoreRenderer goods = store._itemGrid.GetComponentsInChildren<DungeonStoreRenderer>().Single(r => r.gameObject.activeSelf);
            Assert.Equal("merlin_trials_shop_speedup_5m", Field<ShopCommonMain>(goods, "_shopInfo").id);
            goods.OnBuy();
            var purchase = UnityEngine.Object.FindObjectOfType<DungeonStorePurchasePopup>();
            UIProgressBar bar = Field<UIProgressBar>(purchase, "_progressBar");
            purchase.OnSliderPlusBtnDown();
            Assert.True(game.Until(() => bar.value >= 1f, 10));
            purchase.OnSliderPlusBtnUp();
            // The slider's change, as its onChange reports it.
            purchase.OnSliderValueChanged();
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
            int buys = Count("CommonShop:buy");
            purchase.OnExchangePressed();
            args = game.Sent("CommonShop:buy", buys);
            Assert.Equal(53203, (long)args["shop_id"]);
            Assert.Equal(coins / 5, (long)args["amount"]);
            Assert.Equal(coins % 5, PlayerData.inst.userData.MerlinCoin);
            Assert.Equal(speedups + coins / 5, DB.DBManager.inst.DB_Item.GetQuantity(20002));
        }

        [Fact]
        public void AuctionHistoryListsTheBidsOfTheAuctionTypeNewestFirst()
        {
            // The trading post's auction button opens the public auctions; the hall's history button their bids.
            int loads = Count("auction:getHistory");
            TapAndPress("trading_post", "id_auction");
            UIManager.inst.GetDlg<AuctionHallDlg>(AuctionHelper.AUCTION_HALL_DLG).OnHistoryBtnPressed();
            Assert.Equal("1", game.Sent("auction:getHistory", loads)["type"].ToString());
            AuctionHallHistoryPopup history = UnityEngine.Object.FindObjectsOfType<AuctionHallHistoryPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.Equal(new[] { "auction_history_outbid", "auction_history_bid" }, history.table.GetComponentsInChildren<AuctionHallHistoryItemRenderer>().Select(r => r.contentLabel.text));
            Assert.False(history.noAuctionHistoryTip.gameObject.activeSelf);
            history.OnCloseBtnPressed();

            UIManager.inst.CloseDlg();

            // The black market button's private auctions: no bids, the empty-history tip shows.
            TapAndPress("trading_post", "id_black_market");
            UIManager.inst.GetDlg<AuctionHallDlg>(AuctionHelper.AUCTION_HALL_DLG).OnHistoryBtnPressed();
            Assert.Equal("2", game.Sent("auction:getHistory", loads + 1)["type"].ToString());
            history = UnityEngine.Object.FindObjectsOfType<AuctionHallHistoryPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.Empty(history.table.GetComponentsInChildren<AuctionHallHistoryItemRenderer>());
            Assert.True(history.noAuctionHistoryTip.gameObject.activeSelf);
        }

        [Fact]
        public void LuckyArcherShootsFramesForEachStepsArrowsUntilTheyRunOutThenStartsANewRound()
        {
            // The tavern's lucky archer circle button loads the round; a started round opens the shooting screen with 3 arrows.
            int loads = Count("casino:getLuckyInfo");
            TapAndPress("tavern", "id_lucky_archer");
            game.Sent("casino:getLuckyInfo", loads);
            MarksmanPlayDlg play = UIManager.inst.GetDlg<MarksmanPlayDlg>("Marksman/MarksmanPlayDlg");
            Assert.NotNull(play);
            Assert.Equal("3", play.propsText.text);
            MarksmanRewardItemRenderer[] frames = play.itemParents.Select(p => p.GetComponentInChildren<MarksmanRewardItemRenderer>()).ToArray();
            MarksmanRewardItemRenderer.PlayPanel first = Field<MarksmanRewardItemRenderer.PlayPanel>(frames[0], "playPanel");
            Assert.Equal("x5", first.itemCountText.text);
            Assert.Equal("1", first.propsNeedCountText.text);

            // The first shot takes 1 arrow and brings frame 1's 5 speed-ups; the second takes 2.
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20001);
            int shots = Count("casino:luckyOpen");
            frames[0].OnMarkFrameClicked();
            Assert.Equal("1", game.Sent("casino:luckyOpen", shots)["index"].ToString());
            Assert.Equal(speedups + 5, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.Equal("2", play.propsText.text);
            Assert.Equal(2, MarksmanPayload.Instance.NeedPropsCount2Shot);

            // The volley shoots the closed frames in turn while the arrows last: frame 2 for the last 2 arrows
            // brings its 2 food items; frame 3's 3 arrows are left wanting.
            long food = DB.DBManager.inst.DB_Item.GetQuantity(20011);
            int volleys = Count("casino:luckyBatchOpen");
            play.OnPlayBatchClicked();
            UnityEngine.Object.FindObjectsOfType<MessageBoxWith1Button>().Last(b => b.gameObject.activeInHierarchy).OnOkayPressed();
            game.Sent("casino:luckyBatchOpen", volleys);
            Assert.Equal("0", play.propsText.text);
            Assert.Equal(food + 2, DB.DBManager.inst.DB_Item.GetQuantity(20011));
            Assert.Equal(new long[] { 1, 2, 0, 0 }, MarksmanPayload.Instance.TempMarksmanData.RewardDataList.Select(r => r.RewardOpenedStep));

            // Out of arrows, the third frame offers more arrows instead of shooting.
            frames[2].OnMarkFrameClicked();
            game.Frames(5);
            Assert.Equal(shots + 1, Count("casino:luckyOpen"));
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<GetMorePropsPopup>());
            UIManager.inst.CloseAllPopup();

            // Giving up the round (free: the first of its free refreshes) leads to the picking screen with a
            // new layout; its refresh lays out another, and the start button starts the round on it.
            int refreshes = Count("casino:luckyRefresh");
            play.OnGiveUpButtonClicked();
            UnityEngine.Object.FindObjectsOfType<ChooseConfirmationBox>().Last(b => b.gameObject.activeInHierarchy).OnLeftButtonPressed();
            game.Sent("casino:luckyRefresh", refreshes);
            MarksmanPickDlg pick = UIManager.inst.GetDlg<MarksmanPickDlg>("Marksman/MarksmanPickDlg");
            Assert.NotNull(pick);
            Assert.Equal(1, MarksmanPayload.Instance.TempMarksmanData.RewardRefreshTimes);
            Assert.True(pick.freeRefreshButton.gameObject.activeSelf);
            pick.OnRefreshButtonClicked();
            Assert.Equal("1", game.Sent("casino:luckyRefresh", refreshes + 1)["group_id"].ToString());
            Assert.Equal(2, MarksmanPayload.Instance.TempMarksmanData.RewardRefreshTimes);
            Assert.Equal(new long[] { 101, 102, 103, 104 }, MarksmanPayload.Instance.TempMarksmanData.RewardDataList.Select(r => r.RewardConfigId).OrderBy(id => id));
            int starts = Count("casino:luckyStart");
            pick.OnStartButtonClicked();
            game.Sent("casino:luckyStart", starts);
            Assert.True(game.Until(() => UIManager.inst.IsTheCurrentDialog("Marksman/MarksmanPlayDlg")));
            Assert.False(MarksmanPayload.Instance.TempMarksmanData.OncePlayFinished);
            Assert.All(MarksmanPayload.Instance.TempMarksmanData.RewardDataList, r => Assert.Equal(0, r.RewardOpenedStep));
            Assert.Equal(1, MarksmanPayload.Instance.NeedPropsCount2Shot);
        }

        /// <summary>A round the server sends with one frame shot and the open step of the others left
        /// out: those frames stay closed, so the round is not shot through and the volley is still offered.
        /// Twice, with the first and then the second frame shot, since the frames come in no set order.</summary>
        [Fact]
        public void LuckyArcherFramesSentWithoutAnOpenStepStayClosed()
        {
            JsonObject archer = game.Server.Handlers.State.Section("lucky_archer");
            JsonObject kept = (JsonObject)archer.DeepClone();
            try
            {
                archer["coin_config_id"] = 1;
                archer["is_pay"] = 1;
                archer["is_start"] = 1;
                archer["refresh_number"] = 0;
                for (int shot = 1; shot <= 2; shot++)
                {
                    JsonObject rewards = new JsonObject();
                    for (int frame = 1; frame <= 4; frame++)
                    {
                        rewards[frame.ToString()] = frame == shot
                            ? new JsonObject { ["config_id"] = 100 + frame, ["open_index"] = 1 }
                            : new JsonObject { ["config_id"] = 100 + frame };
                    }
                    archer["rewards"] = rewards;
                    int loads = Count("casino:getLuckyInfo");
                    TapAndPress("tavern", "id_lucky_archer");
                    game.Sent("casino:getLuckyInfo", loads);
                    MarksmanPlayDlg play = UIManager.inst.GetDlg<MarksmanPlayDlg>("Marksman/MarksmanPlayDlg");
                    Assert.NotNull(play);
                    Assert.Equal(Enumerable.Range(1, 4).Select(frame => frame == shot ? 1L : 0L),
                        MarksmanPayload.Instance.TempMarksmanData.RewardDataList.Select(r => r.RewardOpenedStep));
                    Assert.False(MarksmanPayload.Instance.TempMarksmanData.ShootDone);
                    Assert.True(play.continuousShootingButton.gameObject.activeSelf);
                    Assert.False(play.restartShootingButton.gameObject.activeSelf);
                    UIManager.inst.CloseDlg();
                }
            }
            finally
            {
                archer.Clear();
                foreach (KeyValuePair<string, JsonNode> entry in kept)
                {
                    archer[entry.Key] = entry.Value?.DeepClone();
                }
            }
        }

        [Fact]
        public void CasinoWheelSpinsFreeOnceADayThenForKnucklebonesIntoACardChest()
        {
            // The tavern's fortune teller circle button: no card chest pending, so the wheel opens with today's free spin.
            int chests = Count("casino:getChest");
            TapAndPress("tavern", "id_fortune_teller");
            game.Sent("casino:getChest", chests);
            CasinoDlg wheel = UIManager.inst.GetDlg<CasinoDlg>("Casino/CasinoDlg");
            Assert.NotNull(wheel);
            Assert.Equal("id_uppercase_free", wheel.spinCostLabel.text);

            // The spin hits the speed-up slot (2 of them); once the wheel stops, the next spin costs 100 knucklebones.
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20001);
            int spins = Count("casino:play");
            wheel.SpinButtonPressed();
            game.Sent("casino:play", spins);
            Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.True(game.Until(() => wheel.spinButton.enabled));
            Assert.Equal("100", wheel.spinCostLabel.text);

            // The next spin, for the 100 knucklebones held, hits the card chest: its nine cards open, to be shuffled.
            chests = Count("casino:getChest");
            wheel.SpinButtonPressed();
            game.Sent("casino:play", spins + 1);
            Assert.Equal(0, PlayerData.inst.userData.copper_coin);
            game.Sent("casino:getChest", chests, 15);
            Assert.True(UIManager.inst.IsTheCurrentDialog("Casino/CasinoPickCardDlg"));
            CasinoPickCardDlg cards = UIManager.inst.GetDlg<CasinoPickCardDlg>("Casino/CasinoPickCardDlg");
            Assert.True(cards.shuffleButton.gameObject.activeSelf);
            int shuffles = Count("casino:shuffle");
            cards.OnShuffleBtnPressed();
            game.Sent("casino:shuffle", shuffles);
            Assert.True(cards.shareButton.gameObject.activeSelf);

            // Shuffled, the heaviest card (the doubler) lies first and the hour's speed-up second: the first card
            // is free, the second costs the rune stone held and brings two of the speed-ups.
            long hours = DB.DBManager.inst.DB_Item.GetQuantity(20003);
            int turns = Count("casino:openCell");
            cards.OnCardRewardItemPressed(0);
            Assert.Equal(1, (long)game.Sent("casino:openCell", turns)["cellIndex"]);
            Assert.Equal(hours, DB.DBManager.inst.DB_Item.GetQuantity(20003));
            cards.OnCardRewardItemPressed(1);
            Assert.Equal(2, (long)game.Sent("casino:openCell", turns + 1)["cellIndex"]);
            Assert.Equal(hours + 2, DB.DBManager.inst.DB_Item.GetQuantity(20003));
            Assert.Equal(0, PlayerData.inst.userData.dragon_coin);

            // The third card would cost 2 rune stones: more are offered instead.
            cards.OnCardRewardItemPressed(2);
            game.Frames(5);
            Assert.Equal(turns + 2, Count("casino:openCell"));
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<CasinoGetMorePopup>());
            UIManager.inst.CloseAllPopup();

            // Shared in the kingdom's chat, the chest's link shows its two turned cards.
            cards.OnShareBtnPressed();
            int shares = Count("casino:share");
            UnityEngine.Object.FindObjectsOfType<CasinoConfirmationPopup>().Last(p => p.gameObject.activeInHierarchy).OnShareKingdomClick();
            game.Sent("casino:share", shares);
            Chat.ChatManager chat = GameEngine.Instance.ChatManager;
            ChatMessage shared = chat.GetChatChannel(chat.kingdomChannelId).Messages.Last(m => m.traceData.type == ChatTraceData.TraceType.CasinoCard);
            chests = Count("casino:getChest");
            Assert.True(ChatMessageManager.OnCasinoCardHistoryPopupOpen(shared.traceData));
            game.Sent("casino:getChest", chests);
            CasinoCardHistoryPopup history = UnityEngine.Object.FindObjectsOfType<CasinoCardHistoryPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.Equal(2, history.grid.GetComponentsInChildren<UILabel>().Count(l => l.color == Color.green));
            UIManager.inst.CloseAllPopup();

            // Given up, the chest ends: the fortune teller opens the wheel again, where no spin is left to play.
            cards.OnGiveupBtnPressed();
            int closes = Count("casino:closeChest");
            UnityEngine.Object.FindObjectsOfType<CasinoConfirmationPopup>().Last(p => p.gameObject.activeInHierarchy).OnGiveUpClick();
            game.Sent("casino:closeChest", closes);
            UIManager.inst.CloseDlg();
            UIManager.inst.CloseDlg();
            chests = Count("casino:getChest");
            TapAndPress("tavern", "id_fortune_teller");
            game.Sent("casino:getChest", chests);
            Assert.True(UIManager.inst.IsTheCurrentDialog("Casino/CasinoDlg"));
            Assert.Equal(Color.red, wheel.spinCostLabel.color);
            wheel.SpinButtonPressed();
            game.Frames(5);
            Assert.Equal(spins + 2, Count("casino:play"));
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<CasinoGetMorePopup>());
        }

        [Fact]
        public void JackpotBetsACoinForTheBaseRewardAndTheReelsWin()
        {
            // The tavern's crystal ball circle button loads the pool and its last winner; one coin lets the props bet play.
            int loads = Count("jackpot:getJackpotInfo");
            TapAndPress("tavern", "id_crystal_ball");
            game.Sent("jackpot:getJackpotInfo", loads);
            JackpotDlg jackpot = UIManager.inst.GetDlg<JackpotDlg>("Jackpot/JackpotDlg");
            Assert.NotNull(jackpot);
            Assert.Equal("52000", jackpot.jackpot.text);
            Assert.Equal("K1 (STG)Guild Leader", jackpot.grid.GetComponentsInChildren<JackpotRankSlotRenderer>().Single().player.text);
            Assert.True(jackpot.propsBetButton.isEnabled);
            Assert.Equal("100", jackpot.costGoldCount.text);

            // The bet takes the coin, gives the base chest and five 5-minute speed-ups; the reels stop on them.
            long chests = DB.DBManager.inst.DB_Item.GetQuantity(20041);
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
            int bets = Count("jackpot:gamble");
            jackpot.OnPropsBetBtnPressed();
            Assert.Equal("other", game.Sent("jackpot:gamble", bets)["gamble_type"].ToString());
            Assert.Equal(0, DB.DBManager.inst.DB_Item.GetQuantity(20092));
            Assert.Equal(chests + 1, DB.DBManager.inst.DB_Item.GetQuantity(20041));
            Assert.Equal(speedups + 5, DB.DBManager.inst.DB_Item.GetQuantity(20002));
            Assert.True(game.Until(() => UnityEngine.Object.FindObjectsOfType<JackpotRewardPopup>().Any(p => p.gameObject.activeInHierarchy)));
            Assert.True(jackpot.itemFiveMultiEffect.All(e => e.activeSelf));
            game.Frames(5);
            Assert.False(jackpot.propsBetButton.isEnabled);
        }
    }
}
