/*
 * Drives the city's troop features through the live UI against the fixture's server. Each test
 * opens a building's dialog with Scene.TapAndPress or a click and calls the same handlers a button
 * would. It then reads the request the client produced with game.Sent and checks that the client's
 * player data and the server's tables moved as expected. Before every press the test stores
 * game.Received(...).Count, so game.Sent looks only at requests made after that press. xUnit
 * builds a new instance for each test, so the constructor and Dispose frame every test. Tests that
 * join an alliance leave it again in a finally block, so later tests find the player outside one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The troops' jobs in the city: training and its collection, traps built in the
    /// fortress, troop details and dismissal, the hospital, the chapel, the parade
    /// ground, the embassy and the walls, against the server stand-in.
    /// </summary>
    [Collection("Game")]
    public class TroopTests : IDisposable
    {
        /// <summary>
        /// Given by xUnit through the constructor. Tests in the "Game" collection never run in
        /// parallel, so they can share this fixture and the one scene it drives.
        /// </summary>
        private readonly GameFixture game;

        public TroopTests(GameFixture game)
        {
            this.game = game;
            // Runs before every test, because xUnit creates a fresh TroopTests instance for each
            // [Fact].
            game.Fresh();
        }

        /// <summary>
        /// xUnit calls this after each test even when an assertion failed. Whatever popup, dialog
        /// or building selection the test left open is therefore closed before the next test's
        /// constructor runs.
        /// </summary>
        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            BuildingController.UnselectBuilding();
            // Two frames of the game loop pass after the closes and the deselection, before the
            // next test starts.
            game.Frames(2);
        }

        /// <summary>
        /// Finds any live object of type T in the scene rather than asking UIManager. It returns
        /// null when no such popup is open, so a following call on the result throws and fails the
        /// test at that step.
        /// </summary>
        private static T Popup<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>What the server keeps of the city's stock of a resource (food, wood, ore, silver).</summary>
        private double Stock(string resource)
        {
            // Reads the first row of the server's user_city table, so the value shows what the
            // server charged, not what the client believes. The JSON value is cast straight to
            // double.
            return (double)game.Server.Handlers.State.Table("user_city")[0]["resources"][resource];
        }

        private static long Troops(string id)
        {
            // The client's own count for one troop class, as the server's responses have updated
            // it.
            return PlayerData.inst.playerCityData.cityTroops.GetTroopsCount(id);
        }

        [Fact]
        public void TrainedTroopsRunAsAJobSpedUpForGoldAndCollectedIntoTheCity()
        {
            // Recorded first so the final check is relative to whatever the seeded city and
            // earlier tests left in it.
            long infantry = Troops("infantry_t1");
            Scene.TapAndPress("barracks", "trainTroops");
            TrainTroopDlg dlg = UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg");
            // Ten frames pass before the count is set, so the newly opened dialog has run its
            // frame updates before its input is used.
            game.Frames(10);
            dlg.trainNumInput.value = "5";
            // The change handler is called directly after the value is set, so the dialog takes up
            // the count of 5 before the train button is pressed.
            dlg.OnTroopCountInputChange();
            // Sent(name, before) returns the arguments of a request received after this index. For
            // example, if two trainTroop requests had already arrived, only a third one counts.
            int before = game.Received("City:trainTroop").Count;
            double food = Stock("food");
            dlg.OnTrainBtnPressed();
            var args = game.Sent("City:trainTroop", before);
            // Building 3 is the barracks, as the later GetBuildingFromID(3) lookup shows; the
            // training request names the building it runs in.
            Assert.Equal(3, (long)args["building_id"]);
            Assert.Equal("infantry_t1", (string)args["class"]);
            Assert.Equal(5, (long)args["count"]);
            // The server's food falls by count times the unit's Food cost. For example, at 20 food
            // per infantry_t1, five troops take 100 food.
            Assert.Equal(food - 5 * ConfigManager.inst.DB_Unit_Statistics.GetData("infantry_t1").Food, Stock("food"));
            Assert.False(UIManager.inst.IsDlgExist("Barracks/TrainTroopDlg"));
            CityManager.BuildingItem barracks = CityManager.inst.GetBuildingFromID(3);
            // The barracks keeps the training job's id in mTrainingJobID; the job manager resolves
            // it to the job still running.
            JobHandle job = JobManager.Instance.GetUnfinishedJob(barracks.mTrainingJobID);
            Assert.Equal(JobEvent.JOB_TRAIN_TROOP, job.GetJobEvent());
            // The timer bar under the barracks object must be showing the training timer, not
            // another kind.
            Assert.Equal(TimerType.TIMER_TRAIN, CitadelSystem.inst.GetBuildingByType("barracks").GetComponentInChildren<CityTimerbar>().timerType);

            // Training has no free time: the gold speed-up asks first, then pays for the time left.
            long jobId = job.GetJobID();
            // Gold before the speed-up, compared below with the gold the request itself carried.
            long gold = PlayerData.inst.hostPlayer.Currency;
            Scene.TapAndPress("barracks", "id_gold_speedup");
            GoldConsumePopup confirm = Popup<GoldConsumePopup>();
            // Counted after the speed-up button and before the confirmation, so the request
            // checked below can only come from OnConfirmPressed.
            before = game.Received("City:speedUpByGold").Count;
            confirm.OnConfirmPressed();
            args = game.Sent("City:speedUpByGold", before);
            Assert.Equal(jobId, (long)args["job_id"]);
            // The client's currency must fall by exactly the gold named in the request, so the
            // charge shown and the charge sent agree.
            Assert.Equal(gold - (long)args["gold"], PlayerData.inst.hostPlayer.Currency);
            // The job is finished, yet the barracks still counts as busy until its troops are
            // collected.
            Assert.True(CityManager.inst.GetBuildingFromID(3).mInBuilding);

            // The finished troops wait in the barracks until their bubble is tapped; they fly to
            // the HUD's power value.
            CollectionUI bubble = CitadelSystem.inst.GetBuildingByType("barracks").GetComponentInChildren<CollectionUI>();
            before = game.Received("City:collectTroop").Count;
            UICamera.Click(bubble.gameObject);
            // The request is only required to have been sent; its arguments are not checked.
            game.Sent("City:collectTroop", before);
            // Only the collection adds the five troops to the city's count.
            Assert.Equal(infantry + 5, Troops("infantry_t1"));
            Assert.False(CityManager.inst.GetBuildingFromID(3).mInBuilding);
            // Once the troops are collected the bubble object is gone, so no CollectionUI is left
            // under the barracks.
            Assert.Null(CitadelSystem.inst.GetBuildingByType("barracks").GetComponentInChildren<CollectionUI>());
        }

        [Fact]
        public void TrapsAreBuiltInTheFortressAndCollectedIntoTheCity()
        {
            // The city's trap total before building; it must grow by the five built.
            long traps = PlayerData.inst.playerCityData.cityTroops.totalTrapsCount;
            Scene.TapAndPress("fortress", "buildTraps");
            TrainTroopDlg dlg = UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg");
            game.Frames(10);
            dlg.trainNumInput.value = "5";
            dlg.OnTroopCountInputChange();
            int before = game.Received("City:trainTroop").Count;
            double wood = Stock("wood"), ore = Stock("ore");
            dlg.OnTrainBtnPressed();
            var args = game.Sent("City:trainTroop", before);
            // The trap dialog reuses TrainTroopDlg and the trainTroop request. Building 40 and
            // class trap_t1 are what set the fortress's build apart from barracks training.
            Assert.Equal(40, (long)args["building_id"]);
            Assert.Equal("trap_t1", (string)args["class"]);
            Assert.Equal(5, (long)args["count"]);
            Unit_StatisticsInfo trap = ConfigManager.inst.DB_Unit_Statistics.GetData("trap_t1");
            // Traps cost wood and ore, not food. For example, at 10 wood per trap, five traps take
            // 50 wood.
            Assert.Equal(wood - 5 * trap.Wood, Stock("wood"));
            Assert.Equal(ore - 5 * trap.Ore, Stock("ore"));

            // The build job sped up for gold, the traps wait in the fortress until its bubble is tapped.
            Scene.TapAndPress("fortress", "id_gold_speedup");
            before = game.Received("City:speedUpByGold").Count;
            Popup<GoldConsumePopup>().OnConfirmPressed();
            game.Sent("City:speedUpByGold", before);
            // The bubble is looked up after the speed-up, since it only exists once the job is
            // finished.
            CollectionUI bubble = CitadelSystem.inst.GetBuildingByType("fortress").GetComponentInChildren<CollectionUI>();
            before = game.Received("City:collectTroop").Count;
            UICamera.Click(bubble.gameObject);
            game.Sent("City:collectTroop", before);
            // Traps are counted in totalTrapsCount, not through GetTroopsCount.
            Assert.Equal(traps + 5, PlayerData.inst.playerCityData.cityTroops.totalTrapsCount);
        }

        [Fact]
        public void TroopDetailsDismissTroopsAfterAConfirmation()
        {
            long ranged = Troops("ranged_t1");
            Scene.TapAndPress("range", "trainTroops");
            TrainTroopDlg dlg = UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg");
            game.Frames(10);
            // SendMessage calls OnMoreInfoBtnClick by name on every component of the dialog's
            // GameObject, the way a button's message would.
            dlg.SendMessage("OnMoreInfoBtnClick");
            BarracksMoreInfoPopup info = Popup<BarracksMoreInfoPopup>();
            info.dismissInputLabel.value = "20";
            // The handler is called by hand after the label's value is set, so the popup takes up
            // 20 before Dismiss is pressed.
            info.OndismissInputChange();
            info.OnDismissBtnClick();
            // Counted after the Dismiss button, which only opens the confirmation, so the request
            // must come from OnOkPressed.
            int before = game.Received("City:dismissTroops").Count;
            Popup<DismissTroopConfirmPopup>().OnOkPressed();
            var args = game.Sent("City:dismissTroops", before);
            // The troops argument is a JSON object mapping each class to its count, compared as
            // exact text.
            Assert.Equal("{\"ranged_t1\":20}", args["troops"].ToJsonString());
            Assert.Equal(ranged - 20, Troops("ranged_t1"));
        }

        [Fact]
        public void TroopDetailsShowTheUpkeepOfAllTheTroopsOfTheType()
        {
            long ranged = Troops("ranged_t1");
            float upkeep = ConfigManager.inst.DB_Unit_Statistics.GetData("ranged_t1").Upkeep;
            // A precondition: with one troop or no upkeep, the expected label below would say
            // nothing about multiplying by the count.
            Assert.True(ranged > 1 && upkeep > 0);
            Scene.TapAndPress("range", "trainTroops");
            TrainTroopDlg dlg = UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg");
            game.Frames(10);
            dlg.SendMessage("OnMoreInfoBtnClick");
            BarracksMoreInfoPopup info = Popup<BarracksMoreInfoPopup>();
            // The label is a minus sign before the truncated product of upkeep and troop count,
            // formatted with thousands separators. For example, 1.5 upkeep times 1001 troops gives
            // 1501.5, shown as 1501.
            Assert.Equal("-" + Utils.FormatThousands(((long)(upkeep * ranged)).ToString()), info.totalUpkeepLabel.text);
        }

        [Fact]
        public void TheHospitalRowsDismissSendsWoundedAway()
        {
            long total = PlayerData.inst.playerCityData.hospitalTroops.totalTroopsCount;
            Scene.TapAndPress("hospital", "hospital");
            HospitalHealDlg dlg = UIManager.inst.GetDlg<HospitalHealDlg>("Hospital/HospitalHealDlg");
            // The dialog's rows are read from its field named "renders"; the first row is used.
            Scene.Field<List<HealUnitRender>>(dlg, "renders")[0].OnDismissBtnClick();
            DissmissHealTroopPopup popup = Popup<DissmissHealTroopPopup>();
            // Setting the slider alone updates the count label; no handler is called by hand.
            popup.m_Slider.value = 0.25f;
            // The count is total / 4 in integer division, over the total. For example, 50 wounded
            // show "12/50".
            Assert.Equal(total / 4 + "/" + total, popup.m_Count.text);
            int before = game.Received("City:dismissHospitalTroops").Count;
            UICamera.Click(popup.m_DismissButton.gameObject);
            var args = game.Sent("City:dismissHospitalTroops", before);
            // The first row's share is sent under infantry_t1 alone, while the expected number
            // comes from the hospital's total. The test therefore relies on every seeded wounded
            // troop being infantry_t1.
            Assert.Equal("{\"infantry_t1\":" + total / 4 + "}", args["troops"].ToJsonString());
            Assert.Equal(total - total / 4, PlayerData.inst.playerCityData.hospitalTroops.totalTroopsCount);
            // The row's total label now ends with the count left, for example "/38" after 12 of 50
            // were sent away.
            Assert.Equal("/" + (total - total / 4), Scene.Field<List<HealUnitRender>>(dlg, "renders")[0].totalCountLabel.text);
        }

        [Fact]
        public void TheHospitalHealsTheQueuedWoundedByAJob()
        {
            CityHealingTroopsInfo wounded = PlayerData.inst.playerCityData.hospitalTroops;
            long total = wounded.totalTroopsCount;
            Scene.TapAndPress("hospital", "hospital");
            HospitalHealDlg dlg = UIManager.inst.GetDlg<HospitalHealDlg>("Hospital/HospitalHealDlg");
            // Queues every wounded troop, so the heal request carries the full total.
            dlg.OnQueueAllPressed();
            int before = game.Received("City:healTroops").Count;
            double food = Stock("food");
            dlg.actionPanel.OnHealPressed();
            var args = game.Sent("City:healTroops", before);
            Assert.Equal("{\"infantry_t1\":" + total + "}", args["troops"].ToJsonString());
            // A non-instant heal starts a timed job rather than finishing the healing at once.
            Assert.False((bool)args["instant"]);
            CityManager.BuildingItem hospital = CityManager.inst.GetBuildingFromType("hospital");
            Assert.Equal(JobEvent.JOB_HEALING_TROOPS, JobManager.Instance.GetUnfinishedJob(hospital.mTrainingJobID).GetJobEvent());
            // All queued troops count as healing while the job runs, and they are not yet added to
            // the city.
            Assert.Equal(total, PlayerData.inst.playerCityData.hospitalTroops.healingTroopsCount);

            // The server takes Heal_Food per healed troop. For example, 40 wounded at 5 food each
            // take 200 food.
            Assert.Equal(food - total * ConfigManager.inst.DB_Unit_Statistics.GetData("infantry_t1").Heal_Food, Stock("food"));

            // Cancelled (the busy panel's cancel, confirmed), the troops stay wounded and the hospital is free.
            dlg.actionPanel.busyPanel.OnCanelBtnClick();
            before = game.Received("City:cancelHealing").Count;
            Popup<CancelHealConfirmPopup>().OnYesPressed();
            game.Sent("City:cancelHealing", before);
            Assert.Equal(0, PlayerData.inst.playerCityData.hospitalTroops.healingTroopsCount);
            // A job id of 0 on the hospital means no job is attached to it any more.
            Assert.Equal(0, CityManager.inst.GetBuildingFromType("hospital").mTrainingJobID);

            // Ten healed at once (typed into their row; the rest stay wounded), they cost the gold the
            // button shows and join the city.
            long infantry = Troops("infantry_t1");
            long gold = PlayerData.inst.hostPlayer.Currency;
            // The dialog is closed and reopened so that its rows are built from the state after
            // the cancel.
            UIManager.inst.CloseDlg();
            Scene.TapAndPress("hospital", "hospital");
            dlg = UIManager.inst.GetDlg<HospitalHealDlg>("Hospital/HospitalHealDlg");
            StandardProgressBar row = Scene.Field<List<HealUnitRender>>(dlg, "renders")[0].progressBar;
            // The input is emptied and the count inserted, as typing would do, and then the row's
            // change handler reads it.
            row.input.value = string.Empty;
            row.input.Insert("10");
            row.OnInputChange();
            // The price is parsed from the instant-heal label, so the label must show plain
            // digits. It must be positive for the gold check to mean anything.
            long price = long.Parse(dlg.actionPanel.instantLabel.text);
            Assert.True(price > 0);
            // Instant heal first asks for confirmation; the request is only counted and sent after
            // OnConfirmPressed.
            dlg.actionPanel.OnInstantHealPressed();
            before = game.Received("City:healTroops").Count;
            Popup<GoldConsumePopup>().OnConfirmPressed();
            args = game.Sent("City:healTroops", before);
            Assert.True((bool)args["instant"]);
            Assert.Equal("{\"infantry_t1\":10}", args["troops"].ToJsonString());
            Assert.Equal(gold - price, PlayerData.inst.hostPlayer.Currency);
            Assert.Equal(infantry + 10, Troops("infantry_t1"));
            // Only the ten healed leave the hospital; the rest stay wounded.
            Assert.Equal(total - 10, PlayerData.inst.playerCityData.hospitalTroops.totalTroopsCount);
        }

        /// <summary>
        /// In an alliance, a healing job's bar asks the alliance for help: the request is kept (the bar
        /// offers it no more), a member finds it and helps, which takes the help time off the job.
        /// </summary>
        [Fact]
        public void AllianceHelpAskedFromAHealingJobsBarShortensTheJob()
        {
            // The seeded wounded: the other hospital tests send a quarter away and heal ten, which leaves
            // enough for a healing job longer than a member's help.
            Assert.True(PlayerData.inst.playerCityData.hospitalTroops.totalTroopsCount >= 20, "the seeded wounded are there to heal");
            // Joins the alliance the help request goes to; the finally block below leaves it
            // again.
            AllianceTests.JoinStg(game);
            UIManager.inst.CloseDlg();
            try
            {
                Scene.TapAndPress("hospital", "hospital");
                HospitalHealDlg dlg = UIManager.inst.GetDlg<HospitalHealDlg>("Hospital/HospitalHealDlg");
                dlg.OnQueueAllPressed();
                int heals = game.Received("City:healTroops").Count;
                dlg.actionPanel.OnHealPressed();
                game.Sent("City:healTroops", heals);
                UIManager.inst.CloseDlg();
                JobHandle job = JobManager.Instance.GetUnfinishedJob(CityManager.inst.GetBuildingFromType("hospital").mTrainingJobID);
                CityTimerbar bar = CitadelSystem.inst.GetBuildingByType("hospital").GetComponentInChildren<CityTimerbar>();
                // Until polls until the condition holds and returns false if it never does. Here
                // it waits for the timer bar to offer the help button for the new healing job.
                Assert.True(game.Until(() => bar.mHelpBtn.activeSelf));

                int asks = game.Received("Alliance:askForHelp").Count;
                bar.OnHelpBtnPressed();
                Assert.Equal(job.GetJobID(), (long)game.Sent("Alliance:askForHelp", asks)["job_id"]);
                // The stored help is looked up by alliance 501, the player's uid and the job id. A
                // null result would fail the next line.
                AllianceHelpData help = PlayerData.inst.allianceData.helps.Get(501, PlayerData.inst.uid, job.GetJobID());
                Assert.Equal(5, help.helpAvailable);
                // The bar, refreshed each second, does not offer it again.
                game.Until(() => false, 1.5);
                Assert.False(bar.mHelpBtn.activeSelf);

                // A member (whose own request is the alliance's other one) helps the alliance's requests; it
                // reaches the player with their next exchange (the profile's titles).
                long end = job.EndTime();
                // The server handles helpMembers for alliance 501 as if it came from client 1010.
                // The player's client only learns of the help through its next exchange.
                game.Server.Handlers.HandleFromOtherClient("Alliance:helpMembers", new System.Text.Json.Nodes.JsonObject { ["alliance_id"] = 501 }, 1010);
                int titles = game.Received("player:getLordTitles").Count;
                // Opening the profile makes the client send getLordTitles, and that exchange
                // brings the help to the player.
                UIManager.inst.publicHUD.OnAvatarBtnPressed();
                game.Sent("player:getLordTitles", titles);
                UIManager.inst.CloseDlg();
                // One help takes 60 off the job's end time.
                Assert.Equal(end - 60, job.EndTime());
                Assert.True(help.FindMyLog(1010));
                // One of the five available helps is used up, and member 1010 appears in the
                // help's log.
                Assert.Equal(4, help.helpAvailable);
            }
            finally
            {
                // The healing stopped (which takes its request away) and the alliance left, for the later tests.
                Scene.TapAndPress("hospital", "hospital");
                // The cancel runs only if a healing job is still going, so the cleanup also works
                // when the test failed before starting one.
                if (PlayerData.inst.playerCityData.hospitalTroops.healingTroopsCount > 0)
                {
                    UIManager.inst.GetDlg<HospitalHealDlg>("Hospital/HospitalHealDlg").actionPanel.busyPanel.OnCanelBtnClick();
                    int cancels = game.Received("City:cancelHealing").Count;
                    Popup<CancelHealConfirmPopup>().OnYesPressed();
                    game.Sent("City:cancelHealing", cancels);
                }
                UIManager.inst.CloseDlg();
                AllianceTests.LeaveThroughHome(game);
            }
            // Placed after the finally block, so it is checked only when the test body passed. No
            // help row for this player may remain on the server.
            Assert.Empty(game.Server.Handlers.State.Table("alliance_help").Where(h => (long)h["uid"] == PlayerData.inst.uid));
        }

        [Fact]
        public void TheKingdomHospitalHealsItsWoundedByAJobFinishedForGold()
        {
            long total = PlayerData.inst.playerCityData.kingdomTroops.totalTroopsCount;
            // The seeded city must have kingdom-hospital wounded, or the heal below would have
            // nothing to send.
            Assert.True(total > 0);
            Scene.TapAndPress("hospital", "kingdom_hospital");
            KingdomHospitalDlg dlg = UIManager.inst.GetDlg<KingdomHospitalDlg>("Hospital/KingdomHospitalDlg");
            int before = game.Received("city:healKingdomHospitalTroops").Count;
            dlg.OnHealButtonClicked();
            var args = game.Sent("city:healKingdomHospitalTroops", before);
            // The full kingdom total is sent as ranged_t1, so the seeded kingdom wounded are all
            // of that class.
            Assert.Equal("{\"ranged_t1\":" + total + "}", args["troops"].ToJsonString());
            Assert.False((bool)args["instant"]);
            Assert.Equal(total, PlayerData.inst.playerCityData.kingdomTroops.healingTroopsCount);
            // The kingdom heal job is found through the city data's kingdomHospitalHealJob, not
            // through a building's job id, and looked up with GetJob.
            Assert.Equal(JobEvent.JOB_KINGDOM_HEALING_TROOPS, JobManager.Instance.GetJob(PlayerData.inst.playerCityData.kingdomHospitalHealJob).GetJobEvent());

            // Reopened while healing, the rest of the time is bought for the gold it shows.
            long ranged = Troops("ranged_t1");
            long gold = PlayerData.inst.hostPlayer.Currency;
            Scene.TapAndPress("hospital", "kingdom_hospital");
            dlg = UIManager.inst.GetDlg<KingdomHospitalDlg>("Hospital/KingdomHospitalDlg");
            // The cost is read from the dialog's field m_instantFinishHealingCost, so it matches
            // what the player sees.
            long price = long.Parse(Scene.Field<UILabel>(dlg, "m_instantFinishHealingCost").text);
            Assert.True(price > 0);
            // The rest of the kingdom heal is bought through speedUpByGold after the gold
            // confirmation, not through another heal request.
            dlg.OnInstantFinishHealingButtonClicked();
            before = game.Received("City:speedUpByGold").Count;
            Popup<GoldConsumePopup>().OnConfirmPressed();
            game.Sent("City:speedUpByGold", before);
            Assert.Equal(gold - price, PlayerData.inst.hostPlayer.Currency);
            Assert.Equal(ranged + total, Troops("ranged_t1"));
            // Once the time is bought the healed troops join the city, and no kingdom wounded
            // remain.
            Assert.Equal(0, PlayerData.inst.playerCityData.kingdomTroops.totalTroopsCount);
        }

        [Fact]
        public void TheAllianceHospitalHealsTheMembersWoundedForHonor()
        {
            // True only when the player starts outside an alliance; in that case this test joins
            // one and later leaves it, and otherwise it keeps the player's alliance.
            bool joined = PlayerData.inst.allianceId == 0;
            if (joined)
            {
                AllianceTests.JoinStg(game);
            }
            try
            {
                // The player's own wounded in the alliance hospital, read from the client's
                // database.
                long total = DBManager.inst.DB_AllianceHospital.GetMyHospitalData().GetMyInjuredTroopCount();
                long honor = PlayerData.inst.userData.currency.honor;
                Scene.TapAndPress("hospital", "alliance_hospital");
                AllianceHospitalHealDlg dlg = UIManager.inst.GetDlg<AllianceHospitalHealDlg>("Hospital/AllianceHospitalHealDlg");
                int before = game.Received("Alliance:healTroops").Count;
                dlg.OnHealButtonClicked();
                var args = game.Sent("Alliance:healTroops", before);
                Assert.Equal("{\"infantry_t1\":" + total + "}", args["troops"].ToJsonString());
                Assert.False((bool)args["instant"]);
                // The player's honor falls by Heal_Honor_Benifit per troop. For example, 10 troops
                // at 2 honor each take 20 honor.
                Assert.Equal(honor - total * ConfigManager.inst.DB_Unit_Statistics.GetData("infantry_t1").Heal_Honor_Benifit, PlayerData.inst.userData.currency.honor);
                // A non-zero MyJobId means the alliance heal is running as a job.
                Assert.NotEqual(0, DBManager.inst.DB_AllianceHospital.GetMyHospitalData().MyJobId);

                // Cancelled, they stay wounded; healed at once, they cost the gold the button shows and join the city.
                Scene.TapAndPress("hospital", "alliance_hospital");
                dlg = UIManager.inst.GetDlg<AllianceHospitalHealDlg>("Hospital/AllianceHospitalHealDlg");
                dlg.OnCancelHealingButtonClicked();
                before = game.Received("Alliance:cancelHealing").Count;
                Popup<CancelHealConfirmPopup>().OnYesPressed();
                game.Sent("Alliance:cancelHealing", before);
                // After the cancel no alliance heal job is left, while the troops stay wounded.
                Assert.Equal(0, DBManager.inst.DB_AllianceHospital.GetMyHospitalData().MyJobId);
                UIManager.inst.CloseDlg();
                long infantry = Troops("infantry_t1");
                long gold = PlayerData.inst.hostPlayer.Currency;
                Scene.TapAndPress("hospital", "alliance_hospital");
                dlg = UIManager.inst.GetDlg<AllianceHospitalHealDlg>("Hospital/AllianceHospitalHealDlg");
                long price = long.Parse(Scene.Field<UILabel>(dlg, "m_instantHealCostLabel").text);
                Assert.True(price > 0);
                dlg.OnInstantHealButtonClicked();
                before = game.Received("Alliance:healTroops").Count;
                Popup<GoldConsumePopup>().OnConfirmPressed();
                // The instant heal reuses Alliance:healTroops with instant set to true.
                Assert.True((bool)game.Sent("Alliance:healTroops", before)["instant"]);
                Assert.Equal(gold - price, PlayerData.inst.hostPlayer.Currency);
                Assert.Equal(infantry + total, Troops("infantry_t1"));
                // All the player's wounded in the alliance hospital have now joined the city.
                Assert.Equal(0, DBManager.inst.DB_AllianceHospital.GetMyHospitalData().GetMyInjuredTroopCount());
            }
            finally
            {
                // Closes whatever is left open so that leaving through the home screen starts from
                // the city.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                if (joined)
                {
                    AllianceTests.LeaveThroughHome(game);
                }
            }
        }

        [Fact]
        public void TroopsAreUpgradedToTheNextTierForTheDifferenceOfTheirCosts()
        {
            long infantry = Troops("infantry_t1");
            Scene.TapAndPress("barracks", "trainTroops");
            game.Frames(10);
            UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg").OnUpgradeTroopsBtnPressed();
            TroopsLevelUpDialog dlg = UIManager.inst.GetDlg<TroopsLevelUpDialog>("Barracks/TrainTroopConvertDlg");
            // The count input is found by its name among the dialog's children, inactive ones
            // included. Single throws unless exactly one input has that name.
            dlg.GetComponentsInChildren<UIInput>(true).Single(i => i.name == "_inputSelectCount").value = "10";
            dlg.OnTroopCountInputChange();
            double food = Stock("food");
            int before = game.Received("City:upgradeTroop").Count;
            dlg.OnButtonTrainClicked();
            var args = game.Sent("City:upgradeTroop", before);
            Assert.Equal("infantry_t1", (string)args["class"]);
            Assert.Equal(10, (long)args["count"]);
            // The troops leave tier 1 as soon as the upgrade starts.
            Assert.Equal(infantry - 10, Troops("infantry_t1"));
            Unit_StatisticsInfo t1 = ConfigManager.inst.DB_Unit_Statistics.GetData("infantry_t1"), t2 = ConfigManager.inst.DB_Unit_Statistics.GetData("infantry_t2");
            // An upgrade costs the difference between the two tiers' food, per troop. For example,
            // tier 1 at 20 and tier 2 at 50 take 10 × 30 = 300 food.
            Assert.Equal(food - 10 * (t2.Food - t1.Food), Stock("food"));
            CityManager.BuildingItem barracks = CityManager.inst.GetBuildingFromID(3);
            // Looked up with GetJob on the barracks' training job id; the job must be an upgrade.
            Assert.Equal(JobEvent.JOB_UPGRADE_TROOPS, JobManager.Instance.GetJob(barracks.mTrainingJobID).GetJobEvent());

            // Cancelled from the training screen, the troops are back in their tier.
            Scene.TapAndPress("barracks", "trainTroops");
            // The cancel button of the training dialog only opens CancelTrainPopup; OnYesPressed
            // sends cancelTrain.
            UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg").OnCancelTimerBtnPressed();
            before = game.Received("City:cancelTrain").Count;
            Popup<CancelTrainPopup>().OnYesPressed();
            game.Sent("City:cancelTrain", before);
            // The troops are back at exactly their starting count in tier 1.
            Assert.Equal(infantry, Troops("infantry_t1"));
        }

        [Fact]
        public void TheChapelLetsFallenInfantryGoAndRevivesTheRestWithBlessing()
        {
            long ranged = Troops("ranged_t1"), infantry = Troops("infantry_t1");
            // Clicking the building's own object opens the chapel's main dialog.
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("chapel").gameObject);
            ChapelMainDlg main = UIManager.inst.GetDlg<ChapelMainDlg>("Chapel/ChapelMainDlg");
            main.OnResurgenceBtnClicked();
            ChapelHospitalHealDlg heal = UIManager.inst.GetDlg<ChapelHospitalHealDlg>("Chapel/ChapelHospitalHealDlg");
            // The fallen infantry's row: dismiss, and yes; they leave the chapel for good.
            heal.GetComponentsInChildren<ChapelUnitRender>(true).Single(r => r.Info?.ID == "infantry_t1").OnDismissBtnClick();
            int before = game.Received("city:chapelDismissSpirit").Count;
            Popup<DismissTroopConfirmPopup>().OnOkPressed();
            // All twenty fallen infantry are sent away.
            Assert.Equal("{\"infantry_t1\":20}", game.Sent("city:chapelDismissSpirit", before)["troops"].ToJsonString());
            // The thirty fallen that remain stay in the chapel.
            Assert.Equal(30, PlayerData.inst.playerCityData.chapelTroops.totalTroopsCount);
            // Dismissed fallen do not return to the city's infantry.
            Assert.Equal(infantry, Troops("infantry_t1"));

            heal.OnQueueAllBtnPressed();
            before = game.Received("city:chapelReliveSpirit").Count;
            // The city's blessing on the server before the revival.
            double blessing = (double)game.Server.Handlers.State.Table("user_city")[0]["blessing"];
            heal.OnReliveBtnClicked();
            var args = game.Sent("city:chapelReliveSpirit", before);
            Assert.Equal("{\"ranged_t1\":30}", args["troops"].ToJsonString());
            // Each revived troop takes its blessing.
            Assert.Equal(blessing - 30 * ConfigManager.inst.DB_Unit_Statistics.GetData("ranged_t1").Blessing, (double)game.Server.Handlers.State.Table("user_city")[0]["blessing"], 3);
            Assert.Equal(ranged + 30, Troops("ranged_t1"));
            // Reviving the whole queue empties the chapel.
            Assert.Equal(0, PlayerData.inst.playerCityData.chapelTroops.totalTroopsCount);
        }

        [Fact]
        public void TheParadeGroundSavesADefaultMarch()
        {
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("parade_ground").gameObject);
            ParadeGroundDlg dlg = UIManager.inst.GetDlg<ParadeGroundDlg>("ParadeGroundDlg");
            // Only the unlocked march slots can be set; a locked one tells how to unlock it.
            dlg.OnSlot2Click();
            // Pressing slot 2 shows a ChooseConfirmationBox and opens no march dialog, so slot 2
            // is locked in the seeded city.
            Assert.NotNull(Popup<ChooseConfirmationBox>());
            Assert.False(UIManager.inst.IsDlgExist("MarchResetDlg"));
            dlg.OnSlot1Click();
            MarchResetDlg reset = UIManager.inst.GetDlg<MarchResetDlg>("MarchResetDlg");
            // The infantry's slider dragged to 50.
            TroopSlider infantry = reset.list.First(t => t.troopInfo.ID == "infantry_t1");
            // The slider's value runs from 0 to 1 across the troop's maximum. For example, with
            // 200 infantry, 50/200 = 0.25 selects 50.
            infantry.SLD_troopSlider.value = 50f / infantry.troopMaxCount;
            Assert.Equal(50, infantry.troopCount);
            int before = game.Received("city:setTroopMarshalling").Count;
            reset.Save();
            var args = game.Sent("city:setTroopMarshalling", before);
            // The marshalling is sent nested by slot "1", then troops, then class.
            Assert.Equal(50, (long)args["troop_marshalling"]["1"]["troops"]["infantry_t1"]);
            // The client keeps the saved march for slot 1 too.
            Assert.Equal(50, PlayerData.inst.playerCityData.GetMarchSetData(1).troops["infantry_t1"]);
        }

        [Fact]
        public void TheEmbassyListsReinforcementsAndSendsThemHome()
        {
            // Tapped before the alliance check, because what opens depends on whether the player
            // is in an alliance.
            Scene.TapAndPress("embassy", "buildingreinforce");
            // True when the player has no alliance; only then does this test join one and leave it
            // at the end.
            bool joined = PlayerData.inst.allianceId <= 0;
            if (joined)
            {
                // Without an alliance the embassy opens the join list: the player joins the guild
                // whose members reinforce the city, and taps the embassy again.
                AllianceJoinDlg join = UIManager.inst.GetDlg<AllianceJoinDlg>("Alliance/AllianceJoinDlg");
                // Waits for the join list to load a row whose label starts with "[STG]".
                Assert.True(game.Until(() => join.grid.GetComponentsInChildren<UILabel>().Any(l => l.text.StartsWith("[STG]"))));
                UICamera.Click(join.grid.GetComponentsInChildren<UILabel>().First(l => l.text.StartsWith("[STG]")).gameObject);
                int joins = game.Received("Alliance:joinAlliance").Count;
                join.OnJoinClick();
                game.Sent("Alliance:joinAlliance", joins);
                UIManager.inst.CloseDlg();
                Scene.TapAndPress("embassy", "buildingreinforce");
            }
            try
            {
                // Both paths end with the embassy dialog open for SendReinforcementsBack.
                SendReinforcementsBack();
            }
            finally
            {
                if (joined)
                {
                    // The later tests find the player outside the alliance again.
                    UIManager.inst.CloseDlg();
                    AllianceTests.LeaveThroughHome(game);
                    // An alliance id of 0 confirms the player has left.
                    Assert.Equal(0, PlayerData.inst.allianceId);
                }
            }
        }

        private void SendReinforcementsBack()
        {
            EmbassyDlg dlg = UIManager.inst.GetDlg<EmbassyDlg>("EmbassyDlg");
            // Waits for the dialog's total to reach 420, the reinforcements the seeded city holds.
            Assert.True(game.Until(() => dlg.totalLabel.text == "420"));
            int before = game.Received("City:sendEmbassyTroopsBack").Count;
            dlg.OnSendBackClick();
            // With no row selected, the send-back button sends nothing.
            Assert.Equal(0, game.Received("City:sendEmbassyTroopsBack").Count - before);
            // Selects the row whose label starts with "Guild Leader" by sending it OnClick.
            dlg.grid.GetComponentsInChildren<UILabel>().First(l => l.text.StartsWith("Guild Leader")).SendMessage("OnClick");
            dlg.OnSendBackClick();
            var args = game.Sent("City:sendEmbassyTroopsBack", before);
            Assert.Equal(1002, (long)args["target_uid"]);
            // Sending that one member's troops home lowers the total from 420 to 120, so that row
            // held 300.
            Assert.Equal("120", dlg.totalLabel.text);
            before = game.Received("City:sendEmbassyAllTroopsBack").Count;
            dlg.OnSendAllBackClick();
            game.Sent("City:sendEmbassyAllTroopsBack", before);
            Assert.Equal("0", dlg.totalLabel.text);
            // Sending all home empties the list and shows the empty tip.
            Assert.True(dlg.emptyTip.gameObject.activeSelf);
        }

        [Fact]
        public void ABurningWallShowsItsFireAndItsCrackOpensTheWallsDefense()
        {
            // The seeded city burns (a fire job of the city) with its wall's defense below the limit.
            CityWallFireController wall = CitadelSystem.inst.GetBuildingByType("walls").GetComponent<CityWallFireController>();
            // Two frames pass so that the HUD and the wall's controller show the fire.
            game.Frames(2);
            Assert.True(UIManager.inst.publicHUD.mCityButtons.mBurningButton.activeSelf);
            Assert.True(wall.m_WallCrack.activeSelf);
            // Pressing the crack opens the wall's info dialog and selects the walls as the current
            // building.
            wall.OnWallCrackClick();
            WallBuildingInfoDlg info = UIManager.inst.GetDlg<WallBuildingInfoDlg>("BuildingInfo/WallBuildingInfoDlg");
            Assert.Equal("walls", BuildingController.mSelectedBuildingItem.mType);
            // The level label ends with a space followed by the walls' current level.
            Assert.EndsWith(" " + CityManager.inst.GetBuildingFromType("walls").mLevel, info.m_Level.text);
            // The defense its level gives (the server keeps the buildings' benefits).
            BuildingInfo walls = ConfigManager.inst.DB_Building.GetData("walls", CityManager.inst.GetBuildingFromType("walls").mLevel);
            // The config for this level gives a base defense of 200.
            Assert.Equal(200, walls.Benefit_Value_1);
            PropertyDefinition defense = ConfigManager.inst.DB_Properties["prop_city_defense_base_value"];
            // The value label shows the base of 200, then a plus sign, then the bonus of 0, each
            // formatted through the defense property.
            Assert.Equal(defense.ConvertToDisplayString(200) + "+" + defense.ConvertToDisplayString(0, true, true), info.valueLabel1.text);
        }

        [Fact]
        public void TheWatchtowerListsTheMarchesComingAtTheCityWithTheirDetails()
        {
            // The Rival Lord (1003) sends scouts at the player's city from his client; they reach the player
            // with their next exchange (the profile's titles).
            Coordinate city = PlayerData.inst.playerCityData.cityLocation;
            // The server handles the scout as sent by client 1003 at the player's own city
            // coordinates, and returns its response.
            System.Text.Json.Nodes.JsonObject sent = game.Server.Handlers.HandleFromOtherClient("PVP:startScout",
                new System.Text.Json.Nodes.JsonObject { ["k"] = city.K, ["x"] = city.X, ["y"] = city.Y }, 1003);
            // The new march's id is read from the response's first march entry and parsed from its
            // JSON text.
            long scout = long.Parse(sent["data"]["set"]["march"][0]["march_id"].ToJsonString());
            try
            {
                int titles = game.Received("player:getLordTitles").Count;
                UIManager.inst.publicHUD.OnAvatarBtnPressed();
                // Opening the profile makes the client exchange getLordTitles, which brings the
                // incoming march to the player.
                game.Sent("player:getLordTitles", titles);
                UIManager.inst.CloseDlg();
                Scene.TapAndPress("watchtower", "watchtower");
                WatchtowerDlg dlg = UIManager.inst.GetDlg<WatchtowerDlg>("Watchtower/WatchtowerDlg");
                // Single requires exactly one entry in the watchtower, the scouting march.
                PlayerWithMarchInfoComponent row = dlg.grid.GetComponentsInChildren<PlayerWithMarchInfoComponent>().Single();
                // Waits for the row's first label to show the scouting player's name.
                Assert.True(game.Until(() => row.icon.labels[0].text == "Rival Lord"));
                Assert.Equal(WatchEntity.EntityType.March, row.m_Entity.m_Type);
                int before = game.Received("PVP:getIncomingMarchDetail").Count;
                row.detailBtn.SendMessage("OnClick");
                // The detail request names the scout's march id.
                Assert.Equal(scout, (long)game.Sent("PVP:getIncomingMarchDetail", before)["march_id"]);
                WatchtowerDetailDlg detail = UIManager.inst.GetDlg<WatchtowerDetailDlg>("Watchtower/WatchtowerDetailDlg");
                Assert.Equal("Rival Lord", detail.tarname.text);
                // The detail dialog shows the sender's name and the power value "9000".
                Assert.Equal("9000", detail.tarpower.text);
            }
            finally
            {
                // The scouts reach the city and go home, as the map's loads see (the player looking at the
                // world): once they are home nothing comes at the city.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                // The world button switches from the city to the world map. The wait allows up to
                // 30 units of time for PVP mode to be ready.
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady, 30));
                // The city is revisited on the map until the scout march is gone from DB_March,
                // that is, until it has come home.
                AllianceBuildingTests.RevisitUntil(game, city, () => DBManager.inst.DB_March.Get(scout) == null);
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                // The world button pressed again brings the city mode back before the next test.
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                game.Frames(5);
            }
            // Placed after finally, so it is checked only when the test body passed: with the
            // scouts home, the watchtower lists nothing.
            Assert.Empty(WatchtowerUtilities.Entities);
        }
    }
}
