/*
 * xUnit tests that drive the city screen of the Unity client through its own singletons, the way a
 * player's taps would, and check both what the client shows and what reaches the server. Each test
 * taps a building, presses a button of its touch circle and drives the dialog or popup that opens.
 * It then checks the request the game fixture recorded, the client's building, job and item state,
 * and the server's user_city table. All tests share one fixture in the "Game" collection: Fresh
 * runs before each test and Dispose closes the UI after it. Tests that start builds, trainings or
 * moves undo them before they end, so the queues, slots and names are as expected for the next
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using UI;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    /// <summary>
    /// The city's jobs: the city and its building taps, construct and upgrade, building information,
    /// move and deconstruct, builder queues, speed-ups, resource collection and boost, glory,
    /// decoration, city rename, advanced plot unlock and the post's timed gift and the reception's big
    /// timer chest, against the server stand-in.
    /// </summary>
    [Collection("Game")]
    public class CityTests : IDisposable
    {
        /// <summary>
        /// Shared by every test of the "Game" collection; its Received and Sent calls give the
        /// requests that reached the server, and its Server state gives what the server keeps.
        /// </summary>
        private readonly GameFixture game;
        private readonly ITestOutputHelper output;

        /// <summary>
        /// xUnit builds a new instance for every test, so this constructor runs once per test and
        /// calls Fresh on the shared fixture before the test body starts.
        /// </summary>
        public CityTests(GameFixture game, ITestOutputHelper output)
        {
            this.game = game;
            game.Fresh();
            this.output = output;
        }

        /// <summary>
        /// xUnit calls this after every test, pass or fail, so a popup, dialog or selection left
        /// open cannot catch the next test's taps.
        /// </summary>
        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            BuildingController.UnselectBuilding();
            // Two frames let the closing and unselecting take effect before the next test's
            // constructor runs.
            game.Frames(2);
        }

        /// <summary>
        /// Each building type has one controller in the city, so a type such as "barracks" finds
        /// the same building the tests tap and cancel.
        /// </summary>
        private static BuildingController Building(string type)
        {
            return CitadelSystem.inst.GetBuildingByType(type);
        }

        /// <summary>Taps the building, as its collider would, and returns the ids of the circle's buttons.</summary>
        private static List<string> Tap(string type)
        {
            // The click goes through UICamera, so the building's own click handler opens and fills
            // the touch circle.
            UICamera.Click(Building(type).gameObject);
            Dictionary<string, CityCircleBtnPara> pairs = CityCircleBtnCollection.Instance.CircleBtnPair;
            // Each button parameter in the circle's order is mapped back to its key in
            // CircleBtnPair by reference. When none matches, FirstOrDefault gives a default pair
            // with a null Key, so the trace event name and then the title id stand in for it. The
            // list keeps the circle's order and its repeats, which lets the farm test count two
            // boost buttons.
            return CityTouchCircle.Instance.TypeList.Select(p => pairs.FirstOrDefault(kv => kv.Value == p).Key ?? p.traceEventName ?? p.titleid).ToList();
        }

        /// <summary>Taps the circle button of that id (or its title or trace id).</summary>
        private static void Press(string id)
        {
            CityCircleBtnPara para;
            // When the id is not a key, para stays null; the check on b.mPara != null keeps it
            // from matching, so only the title or trace id can then match.
            CityCircleBtnCollection.Instance.CircleBtnPair.TryGetValue(id, out para);
            // Inactive children are searched too, but only an active button is pressed; First
            // throws if none matches, which fails the test at the press.
            CityTouchCircleBtn button = CityTouchCircle.Instance.GetComponentsInChildren<CityTouchCircleBtn>(true)
                .First(b => b.mPara != null && (b.mPara == para || b.mPara.titleid == id || b.mPara.traceEventName == id) && b.gameObject.activeInHierarchy);
            UICamera.Click(button.gameObject);
        }

        private static CityMapData Row(long buildingId)
        {
            // Gives null when the current city has no row for that building id, for example after
            // a new building has been cancelled.
            return DBManager.inst.DB_CityMap.GetByUid_CityId(PlayerData.inst.uid, CityManager.inst.GetCityID()).FirstOrDefault(r => r.buildingId == buildingId);
        }

        /// <summary>What the server keeps of the city's stock of a resource (food, wood, ore, silver).</summary>
        private double Stock(string resource)
        {
            // Reads the first row of the server's user_city table, so the checks see the server's
            // amounts and not the client's shown stock.
            return (double)game.Server.Handlers.State.Table("user_city")[0]["resources"][resource];
        }

        private static T Popup<T>() where T : Component
        {
            // Unity's FindObjectOfType returns null when no active object of the type exists,
            // which the tests use to assert that a popup has closed.
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>Cancels the building's build job through the city's own request, so the build queue is free again.</summary>
        private void CancelBuild(long buildingId)
        {
            CityManager.inst.CancelBuild(buildingId);
            // A cancelled new building disappears, while a cancelled upgrade or demolition keeps
            // the building with its job id reset to 0; the wait accepts either outcome.
            Assert.True(game.Until(() => CityManager.inst.GetBuildingFromID(buildingId) == null || CityManager.inst.GetBuildingFromID(buildingId).mBuildingJobID == 0));
        }

        /// <summary>Upgrades the building through its circle's upgrade button and the construction screen; returns the new job.</summary>
        private JobHandle StartUpgrade(string type)
        {
            Tap(type);
            Press("buildingupgrade");
            // The count is taken before the build press, so the following Sent check refers to the
            // request made by this press and not to earlier ones.
            int before = game.Received("City:upgradeObject").Count;
            UIManager.inst.GetDlg<BuildingConstruction>("BuildingConstruction").OnBuildPressed();
            game.Sent("City:upgradeObject", before);
            // The job comes from the building item's job id; it is null when the press did not
            // start a job, which callers assert against.
            return JobManager.Instance.GetUnfinishedJob(CityManager.inst.GetBuildingFromType(type).mBuildingJobID);
        }

        [Fact]
        public void CityShowsEveryBuildingOnItsPlotAndATapOpensItsCircle()
        {
            // Every building item must have a controller on the same slot. If a plot exists on
            // that slot, it sits at the building's x and is hidden under it.
            foreach (CityManager.BuildingItem item in CityManager.inst.Buildings.Values)
            {
                BuildingController controller = CitadelSystem.inst.GetBuildControllerFromBuildingItem(item);
                Assert.Equal(item.mSlotId, controller.SlotID);
                CityPlotController plot = CityPlotController.Get(item.mSlotId);
                Assert.True(plot == null || (plot.transform.position.x == controller.transform.position.x && !plot.IsVisible), item.mType);
            }

            List<string> ids = Tap("barracks");
            // The barracks' circle lists its buttons in exactly this order: information, upgrade,
            // training, glory and move.
            Assert.Equal(new[] { "buildinginfo", "buildingupgrade", "trainTroops", "id_prestige_level", "id_move" }, ids);
            Assert.Same(Building("barracks"), BuildingController.mSelectedBuildingController);
            Assert.Equal("barracks", CityTouchCircle.Instance.lblTitle.text);
            Assert.Contains("cityinfo", Tap("stronghold"));
            // The storehouse has only the three buttons shared by all buildings, and no training
            // or glory.
            Assert.Equal(new[] { "buildinginfo", "buildingupgrade", "id_move" }, Tap("storehouse"));

            // A tap on the map closes the circle and ends the selection.
            CitadelSystem.inst.OnCityMapClicked();
            // OnCityMapClicked clears the static selection as well as hiding the circle.
            Assert.Null(BuildingController.mSelectedBuildingItem);
            Assert.False(CityTouchCircle.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void UpgradeSendsTheBuildActionAndTheJobLandsOnTheBuilding()
        {
            // The level is read before the upgrade so the dialog's labels and the later cancel can
            // be checked against it.
            long level = CityManager.inst.GetBuildingFromType("barracks").mLevel;
            Tap("barracks");
            Press("buildingupgrade");
            BuildingConstruction dlg = UIManager.inst.GetDlg<BuildingConstruction>("BuildingConstruction");
            Assert.Equal((level + 1).ToString(), dlg.mTargetLevel.text);
            Assert.Equal(level.ToString(), dlg.mCurLevel.text);

            int before = game.Received("City:upgradeObject").Count;
            double food = Stock("food"), wood = Stock("wood");
            dlg.OnBuildPressed();
            var args = game.Sent("City:upgradeObject", before);
            // Building id 3 is the barracks in the fresh city; Row(3) and the cancel below use the
            // same id.
            Assert.Equal(3, (long)args["building_id"]);
            // The next level's resources are taken.
            BuildingInfo next = ConfigManager.inst.DB_Building.GetData("barracks", (int)level + 1);
            // The server's stock drops by exactly the next level's Food and Wood.
            Assert.Equal(food - next.Food, Stock("food"));
            Assert.Equal(wood - next.Wood, Stock("wood"));
            Assert.Equal(level + 1, (long)args["level"]);
            Assert.False((bool)args["instant"]);
            // The first build goes into the "free" queue; a build through a rented second builder
            // is sent with "charge" instead.
            Assert.Equal("free", (string)args["queue"]);
            Assert.False(UIManager.inst.IsDlgExist("BuildingConstruction"));

            CityManager.BuildingItem barracks = CityManager.inst.GetBuildingFromType("barracks");
            JobHandle job = JobManager.Instance.GetUnfinishedJob(barracks.mBuildingJobID);
            Assert.NotNull(job);
            Assert.Equal(JobEvent.JOB_BUILDING_CONSTRUCTION, job.GetJobEvent());
            Assert.Equal(barracks.mBuildingJobID, Row(3).jobId);
            Assert.True(barracks.IsInFlux);
            // Only this upgrade occupies the normal builder queue.
            Assert.Equal(1, CityManager.inst.GetBuildingsInNormalFlux());
            // The busy building offers a speed-up in place of the upgrade.
            List<string> ids = Tap("barracks");
            Assert.Contains("actionSpeedup", ids);
            Assert.DoesNotContain("buildingupgrade", ids);

            // The cancel frees the queue for later tests, and the unchanged level shows that the
            // upgrade never completed.
            CancelBuild(3);
            Assert.Equal(level, CityManager.inst.GetBuildingFromID(3).mLevel);
        }

        [Fact]
        public void AnEmptyPlotOffersTheBuildingsOfItsZoneAndBuildsTheChosenOne()
        {
            // Plot 10 is empty and visible in the fresh city.
            CityPlotController plot = CityPlotController.Get(10);
            Assert.True(plot.IsVisible);
            UICamera.Click(plot.gameObject);
            ConstructionSelectDlg select = UIManager.inst.GetDlg<ConstructionSelectDlg>("Construction/ConstructionSelectDlg");
            Assert.NotNull(select);
            // The label holds the building's "<type>_name" key, so removing "_name" gives the
            // type; for example, "farm_name" gives "farm".
            string type = select.buildingName.text.Replace("_name", string.Empty);
            Assert.Equal(BuildingInfo.CITY_ZONE_URBAN, ConfigManager.inst.DB_Building.GetData(type, 1).City_Zone);
            // Each pick of the list shows its building once the list has centred the one before.
            ConstructionBuildingRender[] renders = select.grid.GetComponentsInChildren<ConstructionBuildingRender>();
            // The picks are the second, the third and then the first render. Ending on the first
            // render brings back the building shown at opening, so the type read above is the one
            // that is built.
            foreach (ConstructionBuildingRender render in new[] { renders[1], renders[2], renders[0] })
            {
                // The next click waits until the bottom scroll view is enabled again, after the
                // previous pick has been centred.
                Assert.True(game.Until(() => select.bottomScrollView.enabled));
                UICamera.Click(render.gameObject);
                Assert.Equal(render.BuildingType + "_name", select.buildingName.text);
            }

            select.OnChooseClick();
            BuildingConstruction dlg = UIManager.inst.GetDlg<BuildingConstruction>("BuildingConstruction");
            // A new building starts at level 0, so its construction screen targets level 1.
            Assert.Equal("1", dlg.mTargetLevel.text);
            int before = game.Received("City:addObject").Count;
            double food = Stock("food"), wood = Stock("wood");
            dlg.OnBuildPressed();
            var args = game.Sent("City:addObject", before);
            Assert.Equal(type, (string)args["type"]);
            // The new building is placed on the plot that was tapped.
            Assert.Equal(10, (long)args["slot_id"]);
            // Its first level's resources are taken.
            BuildingInfo first = ConfigManager.inst.DB_Building.GetData(type, 1);
            Assert.Equal(food - first.Food, Stock("food"));
            Assert.Equal(wood - first.Wood, Stock("wood"));

            // Single requires exactly one building on slot 10; it stays at level 0 while its
            // construction job runs.
            CityManager.BuildingItem built = CityManager.inst.Buildings.Values.Single(b => b.mSlotId == 10);
            Assert.Equal(0, built.mLevel);
            Assert.NotNull(JobManager.Instance.GetUnfinishedJob(built.mBuildingJobID));
            Assert.Equal(10, CitadelSystem.inst.GetBuildControllerFromBuildingItem(built).SlotID);
            // The building now covers the plot, so the plot is hidden.
            Assert.False(plot.IsVisible);

            // Cancelled, the unfinished building goes and the plot is free again.
            CancelBuild(built.mID);
            Assert.Null(CityManager.inst.GetBuildingFromID(built.mID));
            Assert.True(plot.IsVisible);

            // A mine on a rural plot, built by its time, stands at level 0 under its bar; finished
            // free from the bar (the next request, which goes out), it comes in at level 1 and produces.
            List<string> errors = new List<string>();
            // Collects every error and exception Unity logs while the mine is built and finished,
            // so a failure in the client's handling fails the test even if the asserts pass.
            Application.LogCallback onLog = (text, stackTrace, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(text + "\n" + stackTrace);
                }
            };
            Application.logMessageReceived += onLog;
            try
            {
                // Builds a mine on a rural plot and returns its building item while the build job
                // is still running.
                built = PlatformTests.Build(game, "mine");
                Assert.Equal(0, built.mLevel);
                BuildingControllerResource mine = (BuildingControllerResource)CitadelSystem.inst.GetBuildControllerFromBuildingItem(built);
                CityTimerbar bar = mine.GetComponentInChildren<CityTimerbar>();
                Assert.NotNull(bar);
                // The bar's free button appears only after some frames, so the test waits for it
                // and does not check it at once.
                Assert.True(game.Until(() => bar.mFreeBtn.activeSelf));
                before = game.Received("City:freeSpeedup").Count;
                bar.OnFreeBtnPressed();
                game.Sent("City:freeSpeedup", before);
                // After the free speed-up the client's item reaches level 1 without a further
                // build request.
                Assert.Equal(1, CityManager.inst.GetBuildingFromID(built.mID).mLevel);
                Assert.True(mine.GenerateSpeed > 0);
                Assert.True(errors.Count == 0, string.Join("\n----\n", errors));
            }
            finally
            {
                // Removed in finally so the handler does not outlive this test even when an assert
                // throws.
                Application.logMessageReceived -= onLog;
            }
        }

        [Fact]
        public void ASecondBuildWithTheQueueBusyOffersTheExtraBuilderInstead()
        {
            // The walls' upgrade takes the only normal builder, so the queue is full.
            JobHandle first = StartUpgrade("walls");
            Assert.NotNull(first);
            Assert.True(BuildQueueManager.Instance.IsNormalQueueFull());

            Tap("storehouse");
            Press("buildingupgrade");
            int before = game.Received("City:upgradeObject").Count;
            // With the normal queue full, the build press opens the builder popup and does not
            // send an upgrade.
            UIManager.inst.GetDlg<BuildingConstruction>("BuildingConstruction").OnBuildPressed();
            BuildQueuePopup recruit = Popup<BuildQueuePopup>();
            Assert.NotNull(recruit);
            Assert.True(recruit.buildLimit.activeSelf);
            // Five frames give a late request time to arrive, so the unchanged count shows that
            // none was sent.
            game.Frames(5);
            Assert.Equal(before, game.Received("City:upgradeObject").Count);
            UIManager.inst.CloseAllPopup();

            // The HUD's second-builder icon offers the extra builder as well; rented there for its
            // gold, the second builder takes the same build in its own queue.
            UICamera.Click(UIManager.inst.publicHUD.buildQueueUI.addition.gameObject);
            recruit = Popup<BuildQueuePopup>();
            Assert.NotNull(recruit);
            long gold = PlayerData.inst.hostPlayer.Currency;
            int bought = game.Received("Item:buyAndUseConsumableGoods").Count;
            recruit.OnBuyQueueBtnClick();
            game.Sent("Item:buyAndUseConsumableGoods", bought);
            // Gold drops by exactly the shop price of the middle builder queue item.
            Assert.Equal(gold - ItemBag.Instance.GetShopItemPrice("shopitem_build_queue_middle"), PlayerData.inst.hostPlayer.Currency);
            Assert.True(BuildQueueManager.Instance.HasAdditionQueue());
            Tap("storehouse");
            Press("buildingupgrade");
            UIManager.inst.GetDlg<BuildingConstruction>("BuildingConstruction").OnBuildPressed();
            // The same storehouse upgrade now goes into the rented "charge" queue; the count from
            // before the refused press still applies, because that press sent nothing.
            Assert.Equal("charge", (string)game.Sent("City:upgradeObject", before)["queue"]);
            // Both builders are busy: the walls in the free queue and the storehouse in the
            // charged one.
            Assert.Equal(2, CityManager.inst.GetBuildingsInFlux());

            // Both builds are cancelled so later tests find both queues free.
            CancelBuild(8);
            CancelBuild(2);
        }

        [Fact]
        public void SpeedUpItemsTakeTheirTimeOffARunningJob()
        {
            // Sixty troops train for 720 s, more than the free minutes of a build.
            TrainInfantry(60);
            // The training's job id is kept on the barracks, separate from its building job id.
            long jobId = CityManager.inst.GetBuildingFromID(3).mTrainingJobID;
            long left = JobManager.Instance.GetJob(jobId).LeftTime();
            Tap("barracks");
            Press("actionSpeedup");
            SpeedUpPopUp popup = Popup<SpeedUpPopUp>();
            // The bag count before use is compared afterwards to get the number of items actually
            // used.
            long items = ItemBag.Instance.GetItemCount(20001);
            // The count typed into the field is the count used.
            popup.inputLabel.value = "2";
            // The change handler is called directly, as the input's change event would call it, so
            // the popup takes the typed count.
            popup.OnTextInputChange();
            int before = game.Received("Item:useConsumableItem").Count;
            popup.UseItem();
            var args = game.Sent("Item:useConsumableItem", before);
            Assert.Equal(20001, (long)args["item_id"]);
            Assert.Equal(2, (long)args["amount"]);
            long used = items - ItemBag.Instance.GetItemCount(20001);
            Assert.True(used > 0);
            // Each used item should take 60 s off, with a small margin for time passing during the
            // test. For example, with 720 s left and 2 items used, 600 s is expected and 595 to
            // 602 is accepted.
            Assert.InRange(JobManager.Instance.GetJob(jobId).LeftTime(), left - used * 60 - 5, left - used * 60 + 2);
            // The training is cancelled again from its screen.
            UIManager.inst.CloseAllPopup();
            Tap("barracks");
            Press("trainTroops");
            // The cancel button of the training screen opens a confirmation, and only its yes
            // sends cancelTrain.
            UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg").OnCancelTimerBtnPressed();
            int cancel = game.Received("City:cancelTrain").Count;
            Popup<CancelTrainPopup>().OnYesPressed();
            game.Sent("City:cancelTrain", cancel);
        }

        [Fact]
        public void TheWornTimeHammerIsCastOnARunningJob()
        {
            // The speed-up's artifact view casts the worn time hammer on the job; it takes
            // its config's seconds off and cools down.
            TrainInfantry(60);
            long jobId = CityManager.inst.GetBuildingFromID(3).mTrainingJobID;
            long left = JobManager.Instance.GetJob(jobId).LeftTime();
            Tap("barracks");
            Press("actionSpeedup");
            SpeedUpPopUp popup = Popup<SpeedUpPopUp>();
            // The artifact button is shown only when the player wears an artifact that can speed
            // up jobs.
            Assert.True(popup.artifactChangeButton.gameObject.activeSelf);
            popup.OnArtifactSpeedupBtnPressed();
            Assert.True(popup.artifactUsedButton.isEnabled);
            int before = game.Received("Artifact:castSkill").Count;
            popup.OnArtifactActiveBtnPressed();
            var args = game.Sent("Artifact:castSkill", before);
            // The cast names artifact 3 and the running training job.
            Assert.Equal(new[] { 3, jobId }, new[] { (long)args["artifact_id"], (long)args["job_id"] });
            // The job loses about 600 s; the range allows a few seconds of drift around that
            // value.
            Assert.InRange(JobManager.Instance.GetJob(jobId).LeftTime(), left - 605, left - 598);
            // The artifact's cooldown restarts at close to 86400 s, a full day.
            Assert.InRange(DBManager.inst.DB_Artifact.Get(PlayerData.inst.userData.world_id, 3).CooldownLeftTime, 86395, 86400);
            // While it cools down, the cast button is disabled.
            Assert.False(popup.artifactUsedButton.isEnabled);
            UIManager.inst.CloseAllPopup();
            Tap("barracks");
            Press("trainTroops");
            UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg").OnCancelTimerBtnPressed();
            int cancel = game.Received("City:cancelTrain").Count;
            Popup<CancelTrainPopup>().OnYesPressed();
            game.Sent("City:cancelTrain", cancel);
        }

        /// <summary>Trains infantry in the barracks through its circle's training screen.</summary>
        private void TrainInfantry(long count)
        {
            Tap("barracks");
            Press("trainTroops");
            TrainTroopDlg dlg = UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg");
            // Ten frames let the training screen set up its troop list and input before the count
            // is typed.
            game.Frames(10);
            dlg.trainNumInput.value = count.ToString();
            // Calls the input's change handler so the dialog takes the new count before the train
            // press.
            dlg.OnTroopCountInputChange();
            int before = game.Received("City:trainTroop").Count;
            dlg.OnTrainBtnPressed();
            game.Sent("City:trainTroop", before);
        }

        [Fact]
        public void ARunningBuildIsSpedUpFromItsCircleAndFinishedFreeInItsLastMinutes()
        {
            long level = CityManager.inst.GetBuildingFromType("storehouse").mLevel;
            long jobId = StartUpgrade("storehouse").GetJobID();
            // The running upgrade puts a timer bar over the storehouse.
            CityTimerbar bar = Building("storehouse").GetComponentInChildren<CityTimerbar>();
            Assert.NotNull(bar);
            Assert.Equal(TimerType.TIMER_UPGRADE, bar.timerType);

            // The circle's speed-up opens the speed-up items for the job; a build shorter than the
            // free time is offered free, and finishing it free goes through its bar.
            Tap("storehouse");
            Press("actionSpeedup");
            SpeedUpPopUp popup = Popup<SpeedUpPopUp>();
            // The popup opened from the circle's speed-up is bound to the storehouse's build job.
            Assert.Equal(jobId, popup.JobId);
            // The job is shorter than the free speed-up time, so the button shows the localised
            // free label and not a price.
            Assert.Equal(I2.Loc.ScriptLocalization.Get("id_upcase_free", true), popup.buttonLabel.text);
            int before = game.Received("City:freeSpeedup").Count;
            // UseFree sends freeSpeedup for the job, and the reply closes the popup and completes
            // the upgrade.
            popup.UseFree();
            var args = game.Sent("City:freeSpeedup", before);
            Assert.Equal(jobId, (long)args["job_id"]);
            Assert.Null(Popup<SpeedUpPopUp>());
            CityManager.BuildingItem storehouse = CityManager.inst.GetBuildingFromType("storehouse");
            Assert.Equal(level + 1, storehouse.mLevel);
            // A finished upgrade clears the building's job id.
            Assert.Equal(0, storehouse.mBuildingJobID);
            // What the storehouse protects is now its new level's.
            Assert.Equal(ConfigManager.inst.DB_Building.GetData("storehouse", (int)level + 1).Benefit_Value_1, DBManager.inst.DB_Local_Benefit.Get("prop_storage_protect_base_value").total);
            // With the job gone, its timer bar is removed as well.
            Assert.Null(Building("storehouse").GetComponentInChildren<CityTimerbar>());
            Assert.Null(JobManager.Instance.GetJob(jobId));
        }

        [Fact]
        public void TheInfoButtonShowsTheBuildingsInformationOfItsKind()
        {
            Tap("barracks");
            Press("buildinginfo");
            // The barracks opens the troop building version of the information dialog.
            TroopBuildingInfoDlg info = UIManager.inst.GetDlg<TroopBuildingInfoDlg>("BuildingInfo/TroopBuildingInfoDlg");
            long level = CityManager.inst.GetBuildingFromType("barracks").mLevel;
            // The level label ends with a space followed by the building's level.
            Assert.EndsWith(" " + level, info.m_Level.text);
            // The next unit the barracks unlocks, with the level it needs.
            Assert.Equal(string.Format("Level {0} unlocks {1}.", level + 1, Utils.XLAT("infantry_t" + (level + 1) + "_name")), info.contentLabel.text);

            // A resource building shows what it makes in an hour and what it stores.
            Tap("farm");
            Press("buildinginfo");
            ResourceBuildingInfoDlg farm = UIManager.inst.GetDlg<ResourceBuildingInfoDlg>("BuildingInfo/ResourceBuildingInfoDlg");
            // The second row of the farm's dialog is named after the food storage property.
            Assert.Equal(ConfigManager.inst.DB_Properties["prop_food_storage_value"].Name, farm.nameLabel2.text);
            // The farm's storage value of 2000 is shown in grey NGUI colour tags, and it is the
            // first thing in the label.
            Assert.StartsWith("[B4B4B4]" + Utils.ConvertNumberToNormalString(2000) + "[-]", farm.valueLabel2.text);

            // The hospital's total capacity is what its level holds (the server keeps the buildings' benefits).
            Tap("hospital");
            Press("buildinginfo");
            HospitalBuildingInfoDlg hospital = UIManager.inst.GetDlg<HospitalBuildingInfoDlg>("BuildingInfo/HospitalBuildingInfoDlg");
            // The capacity is read from the hospital's level in the building config.
            double capacity = ConfigManager.inst.DB_Building.GetData("hospital", CityManager.inst.GetBuildingFromType("hospital").mLevel).Benefit_Value_1;
            Assert.Equal(100, capacity);
            // The total shows the level's 100 in grey and a bonus of +0 in green, so no other
            // source adds capacity in the fresh city.
            Assert.Equal("[B4B4B4]" + Utils.ConvertNumberToNormalString((long)capacity) + "[-][54AE07]+0[-]", hospital.valueLabel2.text);
        }

        [Fact]
        public void AMovedBuildingSwapsPlotsAndADemolitionRunsAsAJob()
        {
            BuildingController barracks = Building("barracks");
            BuildingController range = Building("range");
            // The slots are saved before the move so the swap and the move back can be checked.
            long barracksSlot = barracks.SlotID;
            long rangeSlot = range.SlotID;
            // The move button, then the building of the same zone to trade plots with.
            Tap("barracks");
            Press("id_move");
            int before = game.Received("City:moveObject").Count;
            // While the building is being moved, a tap on another building of the same zone sends
            // the move to that building's slot.
            UICamera.Click(range.gameObject);
            var args = game.Sent("City:moveObject", before);
            Assert.Equal(3, (long)args["building_id"]);
            Assert.Equal(rangeSlot, (long)args["slot_id"]);
            // Both controllers change slots, and the barracks moves to the range's plot position.
            Assert.Equal(rangeSlot, barracks.SlotID);
            Assert.Equal(barracksSlot, range.SlotID);
            Assert.Equal(CityPlotController.GetPlotPos(rangeSlot).x, barracks.transform.position.x);
            Assert.Equal(rangeSlot, Row(3).slotId);
            // Building id 4 is the range; the client's rows hold the swapped slots.
            Assert.Equal(barracksSlot, Row(4).slotId);
            Assert.False(CityTouchCircle.Instance.gameObject.activeSelf);
            Tap("barracks");
            Press("id_move");
            UICamera.Click(range.gameObject);
            // Moving back is the second moveObject request after the count, and it puts the
            // barracks on its old slot again for later tests.
            game.Sent("City:moveObject", before + 1);
            Assert.Equal(barracksSlot, Row(3).slotId);

            // Demolition (rural buildings): half the build time, torches owned or bought; the
            // normal way runs a job once the power lost is confirmed.
            Assert.DoesNotContain("id_uppercase_deconstruct", Tap("barracks"));
            Assert.Contains("id_uppercase_deconstruct", Tap("lumber_mill"));
            Press("id_uppercase_deconstruct");
            // Building id 102 is the lumber mill; its current level's config gives the demolition
            // time.
            BuildingInfo info = ConfigManager.inst.DB_Building.GetData("lumber_mill", CityManager.inst.GetBuildingFromID(102).mLevel);
            DestroyConfirmPopup popup = Popup<DestroyConfirmPopup>();
            // The demolition takes half of that level's build time.
            Assert.Equal(Utils.ConvertSecsToString(info.Build_Time / 2), popup.mDestroyTime.text);
            Assert.True(popup.mInstBuyAndUseBtn.activeSelf);
            Assert.True(popup.normalUseBtn.isEnabled);
            // SendMessage calls the button's OnClick handler, as an NGUI click on it would.
            popup.normalUseBtn.SendMessage("OnClick");
            FinalDeconstructConfirmPopup final = Popup<FinalDeconstructConfirmPopup>();
            // The final confirmation shows the lumber mill's level.
            Assert.Equal(string.Format("LV. {0}[aaaaaa]/3", info.Building_Lvl), final.mLevelValue.text);
            before = game.Received("City:deconstructObject").Count;
            final.yesBtn.SendMessage("OnClick");
            args = game.Sent("City:deconstructObject", before);
            Assert.Equal(102, (long)args["building_id"]);
            // Through the normal button the demolition is not instant and runs as a job.
            Assert.False((bool)args["instant"]);
            JobHandle job = JobManager.Instance.GetJob(CityManager.inst.GetBuildingFromID(102).mBuildingJobID);
            // The job is a deconstruction job, held in the same building job slot as a build.
            Assert.Equal(JobEvent.JOB_BUILDING_DECONSTRUCTION, job.GetJobEvent());
            // The same cancel stops the demolition and keeps the lumber mill for later tests.
            CancelBuild(102);
        }

        [Fact]
        public void AResourceBuildingIsCollectedIntoTheCityAndBoostedForGold()
        {
            CityData city = PlayerData.inst.playerCityData;
            // Food is read from the client's city data before collecting.
            double food = city.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD);
            Tap("farm");
            Press("resource_collect");
            int before = game.Received("City:collectResource").Count;
            var args = game.Sent("City:collectResource", before);
            // The request names only the farm, building id 101, as a JSON array.
            Assert.Equal("[101]", args["building_ids"].ToJsonString());
            // A farm left long enough holds what it stores (2000 at level 2).
            Assert.InRange(city.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD) - food, 2000, 2100);
            // After collecting, the farm's update_time is within 5 s of the server's current time,
            // which marks the start of its next production.
            Assert.InRange(long.Parse(Row(101).inBuildingData.Single(d => d.type == "update_time").value), NetServerTime.inst.ServerTimestamp - 5, NetServerTime.inst.ServerTimestamp + 5);
            // Just collected, the farm holds nothing: no bubble, and its circle's collect sends nothing.
            Assert.Null(Building("farm").GetComponentInChildren<CollectionUI>());
            Tap("farm");
            Press("resource_collect");
            game.Frames(30);
            // Thirty frames pass, but the count still holds only the first collect, so an empty
            // farm sends nothing.
            Assert.Equal(before + 1, game.Received("City:collectResource").Count);
            // The lumber mill, full since long ago, gives what it stores (1000 at level 1).
            double wood = Stock("wood");
            Tap("lumber_mill");
            Press("resource_collect");
            // The lumber mill, building id 102, is the second collect after the count.
            Assert.Equal("[102]", game.Sent("City:collectResource", before + 1)["building_ids"].ToJsonString());
            // The server's wood rises by exactly 1000, because the full mill gives its capped
            // amount.
            Assert.Equal(wood + 1000, Stock("wood"));

            // The farm's circle offers its boost item (held) before the gold boost: used, it boosts the
            // farm as the gold does, and the bag holds one less.
            long items = ItemBag.Instance.GetItemCount("item_boost_foodboost_24h");
            long income = CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.FOOD);
            // The farm's circle holds two boost buttons: the held item and the gold boost.
            Assert.Equal(2, Tap("farm").Count(id => id == "id_resource_boost"));
            before = game.Received("Item:useConsumableItem").Count;
            // Press takes the first active button with that id, which is the item boost.
            Press("id_resource_boost");
            args = game.Sent("Item:useConsumableItem", before);
            Assert.Equal(101, (long)args["building_id"]);
            // The boost runs as a job in the farm's training job slot.
            Assert.NotNull(JobManager.Instance.GetUnfinishedJob(CityManager.inst.GetBuildingFromID(101).mTrainingJobID));
            Assert.Equal(items - 1, ItemBag.Instance.GetItemCount("item_boost_foodboost_24h"));
            // While the boost runs, the circle shows the remaining boost time.
            Assert.Contains("item_resource_boost_remaining", Tap("farm"));

            // Boosted, the farm makes twice as much, and its collect counts the boosted seconds twice
            // (in whole units: 1 food for its 10 seconds, where unboosted it is none).
            Assert.InRange(CityManager.inst.GetTotalIncomeForResourceOfType(CityManager.ResourceTypes.FOOD), 2 * income - 1, 2 * income + 1);
            long since = long.Parse(Row(101).inBuildingData.Single(d => d.type == "update_time").value);
            // The condition never holds, so the wait only lets time pass, and the boosted farm
            // produces for those seconds.
            game.Until(() => false, 10);
            food = Stock("food");
            before = game.Received("City:collectResource").Count;
            Tap("farm");
            Press("resource_collect");
            game.Sent("City:collectResource", before);
            // The seconds come from the two update_time values, so they are the span the server
            // actually counted.
            long seconds = long.Parse(Row(101).inBuildingData.Single(d => d.type == "update_time").value) - since;
            // The amounts are in whole units through long division. With 10 seconds, the range is
            // 19·200/3600 = 1 to 20·200/3600 = 1, so exactly 1 food, while 10 unboosted seconds
            // give 2000/3600 = 0.
            Assert.InRange(Stock("food") - food, (2 * seconds - 1) * 200 / 3600, 2 * seconds * 200 / 3600);

            // The gold boost, on the house (the farm's boost runs), for its level's gold.
            long gold = PlayerData.inst.hostPlayer.Currency;
            CityManager.BuildingItem house = CityManager.inst.GetBuildingFromType("house");
            Tap("house");
            // The house has no boost item in the bag, so its boost button opens the gold
            // confirmation.
            Press("id_resource_boost");
            before = game.Received("City:boostResourceBuilding").Count;
            Popup<GoldConsumePopup>().OnConfirmPressed();
            args = game.Sent("City:boostResourceBuilding", before);
            Assert.Equal(house.mID, (long)args["building_id"]);
            Assert.NotNull(JobManager.Instance.GetUnfinishedJob(CityManager.inst.GetBuildingFromID(house.mID).mTrainingJobID));
            // Gold drops by SpeedupGold of the house's current level.
            Assert.Equal(gold - ConfigManager.inst.DB_Building.GetData("house", house.mLevel).SpeedupGold, PlayerData.inst.hostPlayer.Currency);
            Assert.Contains("item_resource_boost_remaining", Tap("house"));
        }

        [Fact]
        public void GloryRisesForItsItemsUpToWhatTheBuildingsLevelAllows()
        {
            // The bag count is kept to check that one glory item is used.
            long items = ItemBag.Instance.GetItemCount(20084);
            Tap("barracks");
            Press("id_prestige_level");
            BuildingGloryUpgradeDlg dlg = UIManager.inst.GetDlg<BuildingGloryUpgradeDlg>("BuildingGlory/BuildingGloryUpgradeDlg");
            int before = game.Received("City:upgradeGlory").Count;
            dlg.UpgradeBuildingGloryPressed();
            // The reply opens the level-up popup, which closes itself 3 s (game time) later.
            Assert.True(game.Until(() => Popup<BuildingGloryLevelUpPopup>() != null));
            Assert.Equal(before + 1, game.Received("City:upgradeGlory").Count);
            // The glory request names the barracks, building id 3.
            Assert.Equal(3, (long)game.Received("City:upgradeGlory").Last()["building_id"]);
            Assert.Equal(1, CityManager.inst.GetBuildingFromID(3).mGloryLevel);
            // Both the client's building item and its city map row hold glory level 1.
            Assert.Equal(1, Row(3).gloryLevel);
            Assert.Equal(items - 1, ItemBag.Instance.GetItemCount(20084));

            // The next level needs a higher barracks and more items: nothing is sent.
            dlg.UpgradeBuildingGloryPressed();
            game.Frames(5);
            // The second press sends nothing, so the count is still one above the starting count.
            Assert.Equal(before + 1, game.Received("City:upgradeGlory").Count);
        }

        [Fact]
        public void TheCastleTakesItsOwnLookAgainAfterAConfirmation()
        {
            Tap("stronghold");
            Press("decoration");
            BuildingDecorationDlg dlg = UIManager.inst.GetDlg<BuildingDecorationDlg>("Decoration/BuildingDecorationDlg");
            // The fresh city starts with a decoration, so restoring the default look needs a
            // confirmation.
            Assert.NotEqual(string.Empty, PlayerData.inst.playerCityData.decoration);
            int before = game.Received("city:restoreDecoration").Count;
            dlg.OnViewDefault();
            MessageBoxWith2Buttons confirm = Popup<MessageBoxWith2Buttons>();
            game.Frames(3);
            // The confirmation is open, but nothing is sent until yes is pressed.
            Assert.Equal(before, game.Received("city:restoreDecoration").Count);
            confirm.OnYesPressed();
            game.Sent("city:restoreDecoration", before);
            // Restoring clears the decoration to an empty string.
            Assert.Equal(string.Empty, PlayerData.inst.playerCityData.decoration);
            // Without a decoration it is restored without asking.
            UIManager.inst.CloseAllPopup();
            dlg.OnViewDefault();
            // With no decoration left, the default view sends the restore at once, as the second
            // request after the count.
            game.Sent("city:restoreDecoration", before + 1);
            Assert.Null(Popup<MessageBoxWith2Buttons>());

            // A look of the shop is bought and put on at once; one of the warehouse is put on.
            ShopItemRenderer garden = dlg.itemsShop.content.GetComponentsInChildren<ShopItemRenderer>().Single();
            long gold = PlayerData.inst.hostPlayer.Currency;
            garden.OnBuyHandler();
            int bought = game.Received("Item:buyAndUseConsumableGoods").Count;
            // The buy press opens a confirmation, and its yes sends the buy-and-use request.
            Popup<MessageBoxWith2Buttons>().OnYesPressed();
            game.Sent("Item:buyAndUseConsumableGoods", bought);
            Assert.Equal("castle_garden", PlayerData.inst.playerCityData.decoration);
            // The garden costs 50 gold and is worn at once.
            Assert.Equal(gold - 50, PlayerData.inst.hostPlayer.Currency);
            // The bar's third button switches to the tab of looks held in the bag.
            dlg.bar.OnClickHandler(dlg.bar.buttons[2]);
            ItemRenderer fountain = dlg.itemsHouse.GetComponentsInChildren<ItemRenderer>().Single(r => r.ItemID == 20087);
            fountain.OnItemClickHandler();
            int used = game.Received("Item:useConsumableItem").Count;
            // The use press of the fountain's group opens a confirmation, and its yes sends the
            // item use.
            fountain.GetComponentInParent<ItemGroupRenderer>().OnUseItem();
            Popup<MessageBoxWith2Buttons>().OnYesPressed();
            Assert.Equal(20087, (long)game.Sent("Item:useConsumableItem", used)["item_id"]);
            Assert.Equal("castle_fountain", PlayerData.inst.playerCityData.decoration);
            // The last fountain item is used, so the bag holds none.
            Assert.Equal(0, ItemBag.Instance.GetItemCount(20087));
        }

        [Fact]
        public void TheCityIsRenamedWithAFreeNameAndItsItem()
        {
            Tap("stronghold");
            Press("buildinginfo");
            StrongholdInfoDlg info = UIManager.inst.GetDlg<StrongholdInfoDlg>("BuildingInfo/StrongholdInfoDlg");
            info.OnRenameCityBtnPressed();
            // The rename popup is a child of the stronghold's information dialog, and the popup
            // reopened later is the same one.
            RenameCity rename = info.mRenameCityPopup.GetComponent<RenameCity>();
            // Five frames let the popup finish opening before its buttons are checked.
            game.Frames(5);
            Assert.True(rename.mUseBtn.gameObject.activeSelf);

            int before = game.Received("City:checkCityNameAvailable").Count;
            // Each typed name is sent to the server for an availability check.
            Type(rename, "Dragonstone");
            game.Sent("City:checkCityNameAvailable", before);
            // The server rejects this name, so the use button is disabled and the error message is
            // shown.
            Assert.False(rename.mUseBtn.isEnabled);
            Assert.True(rename.mErrorMsg.gameObject.activeSelf);

            Type(rename, "Riverhold");
            // The second check carries the typed name, and its success enables the use button.
            Assert.Equal("Riverhold", (string)game.Sent("City:checkCityNameAvailable", before + 1)["name"]);
            Assert.True(rename.mUseBtn.isEnabled);
            int used = game.Received("Item:useConsumableItem").Count;
            long items = ItemBag.Instance.GetItemCount(20083);
            // The name goes with the rename item's use request; one item is spent and both client
            // and server take the new name.
            rename.OnUseBtnPressed();
            var args = game.Sent("Item:useConsumableItem", used);
            Assert.Equal("Riverhold", (string)args["name"]);
            Assert.Equal(items - 1, ItemBag.Instance.GetItemCount(20083));
            Assert.Equal("Riverhold", CityManager.inst.GetName());
            // The row is kept, so the second rename can be checked on the same server object.
            var city = (System.Text.Json.Nodes.JsonObject)game.Server.Handlers.State.Table("user_city")[0];
            Assert.Equal("Riverhold", (string)city["name"]);
            // The second rename item gives the city its old name back for the later tests, the same way.
            info.OnRenameCityBtnPressed();
            rename = info.mRenameCityPopup.GetComponent<RenameCity>();
            game.Frames(5);
            Type(rename, "Stand-in Keep");
            // This is the third name check since the count, and the next use is the second rename
            // item.
            game.Sent("City:checkCityNameAvailable", before + 2);
            rename.OnUseBtnPressed();
            game.Sent("Item:useConsumableItem", used + 1);
            Assert.Equal("Stand-in Keep", (string)city["name"]);
            Assert.Equal("Stand-in Keep", CityManager.inst.GetName());
        }

        private void Type(RenameCity rename, string name)
        {
            // The change handler is called directly after the value is set, as the input's change
            // event would call it, so each name sends its check.
            rename.mCityNameInput.value = name;
            rename.OnInputChanged();
        }

        [Fact]
        public void ALockedAdvancedPlotAsksForItsItemToUnlock()
        {
            // Sorting by name makes the test pick the same advanced plot on every run.
            SuperPlotController superPlot = UnityEngine.Object.FindObjectsOfType<SuperPlotController>().OrderBy(p => p.name).First();
            Assert.True(superPlot.Locked);
            // While the advanced plot is locked, its plot controller is hidden.
            Assert.False(superPlot.cpc.IsVisible);
            superPlot.OnLockClicked();
            UseItemCannotGoldPopup popup = Popup<UseItemCannotGoldPopup>();
            int before = game.Received("Item:useConsumableItem").Count;
            long keys = ItemBag.Instance.GetItemCount(20085);
            // The popup uses a held key item; one is spent and the request names the plot by its
            // slot id.
            popup.OnUseBtnPressed();
            var args = game.Sent("Item:useConsumableItem", before);
            Assert.Equal(20085, (long)args["item_id"]);
            Assert.Equal(keys - 1, ItemBag.Instance.GetItemCount(20085));
            Assert.Equal(superPlot.cpc.SlotId, (long)args["plot_id"]);
            // The key unlocks the plot: the city's plots_info holds it as "1".
            Assert.Equal("1", (string)game.Server.Handlers.State.Table("user_city")[0]["plots_info"][superPlot.cpc.SlotId.ToString()]);
            // The client also sees the plot as unlocked after the reply.
            Assert.False(superPlot.Locked);
        }

        [Fact]
        public void ThePostsTimedGiftAndTheReceptionsBigChestAreCollected()
        {
            BuildingControllerPost post = (BuildingControllerPost)Building("post");
            // The post's chest becomes ready only after its timer runs out, so the test waits for
            // it.
            Assert.True(game.Until(() => post.timerChestManager.isPrepare));
            // The chest over the post (its prefab's button) opens the gift.
            post.OnBuildingClick();
            TimerChestPopup popup = Popup<TimerChestPopup>();
            // The gift holds 2 of item 20011, and the bag grows by that much.
            Assert.Equal("X 2", popup.giftCount.text);
            long count = ItemBag.Instance.GetItemCount(20011);
            int before = game.Received("Gift:openTimerChest").Count;
            popup.OnRewardCollectButtonClick();
            game.Sent("Gift:openTimerChest", before);
            Assert.Equal(count + 2, ItemBag.Instance.GetItemCount(20011));
            Assert.False(post.timerChestManager.isPrepare);
            // After opening, the chest is no longer ready, and its timer restarts at about an hour
            // (3590 to 3600 s).
            Assert.InRange(post.timerChestManager.leftTime, 3590, 3600);

            // The big timer chest over the reception: its bubble shows the chest, which is opened once.
            UICamera.Click(Building("reception").GetComponentInChildren<CollectionUI>().gameObject);
            BigTimerChestCollectPopup chest = Popup<BigTimerChestCollectPopup>();
            // The big chest holds 5 of the same item.
            Assert.Equal("X 5", chest.itemCount.text);
            count = ItemBag.Instance.GetItemCount(20011);
            before = game.Received("gift:openBigTimerChest").Count;
            chest.OnOpenChestClicked();
            game.Sent("gift:openBigTimerChest", before);
            Assert.Equal(count + 5, ItemBag.Instance.GetItemCount(20011));
            // Once opened, the reception's bubble is removed, so the big chest cannot be collected
            // twice in a row.
            Assert.Null(Building("reception").GetComponentInChildren<CollectionUI>());
        }
    }
}
