using System;
using System.Collections;
using System.Linq;
using DB;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The troops' jobs in the city (jobs.md 26-32): training and its collection (26), troop details
    /// and dismissal (27), the hospital (28), the chapel (29), the parade ground (30), the embassy
    /// (31) and the walls (32), against the server stand-in.
    /// </summary>
    [Collection("Game")]
    public class TroopTests : IDisposable
    {
        private readonly GameFixture game;

        public TroopTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            BuildingController.UnselectBuilding();
            game.Frames(2);
        }

        private static T Popup<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        private static long Troops(string id)
        {
            return PlayerData.inst.playerCityData.cityTroops.GetTroopsCount(id);
        }

        /// <summary>Taps the building and the circle button of that id (or title id).</summary>
        private static void TapAndPress(string type, string id)
        {
            UICamera.Click(CitadelSystem.inst.GetBuildingByType(type).gameObject);
            CityCircleBtnPara para;
            CityCircleBtnCollection.Instance.CircleBtnPair.TryGetValue(id, out para);
            CityTouchCircleBtn button = CityTouchCircle.Instance.GetComponentsInChildren<CityTouchCircleBtn>(true)
                .First(b => b.mPara != null && (b.mPara == para || b.mPara.titleid == id) && b.gameObject.activeInHierarchy);
            UICamera.Click(button.gameObject);
        }

        [Fact]
        public void TrainedTroopsRunAsAJobSpedUpForGoldAndCollectedIntoTheCity()
        {
            long infantry = Troops("infantry_t1");
            TapAndPress("barracks", "trainTroops");
            TrainTroopDlg dlg = UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg");
            game.Frames(10);
            dlg.trainNumInput.value = "5";
            dlg.OnTroopCountInputChange();
            int before = game.Received("City:trainTroop").Count;
            dlg.OnTrainBtnPressed();
            var args = game.Sent("City:trainTroop", before);
            Assert.Equal(3, (long)args["building_id"]);
            Assert.Equal("infantry_t1", (string)args["class"]);
            Assert.Equal(5, (long)args["count"]);
            Assert.False(UIManager.inst.IsDlgExist("Barracks/TrainTroopDlg"));
            CityManager.BuildingItem barracks = CityManager.inst.GetBuildingFromID(3);
            JobHandle job = JobManager.Instance.GetUnfinishedJob(barracks.mTrainingJobID);
            Assert.Equal(JobEvent.JOB_TRAIN_TROOP, job.GetJobEvent());
            Assert.Equal(TimerType.TIMER_TRAIN, CitadelSystem.inst.GetBuildingByType("barracks").GetComponentInChildren<CityTimerbar>().timerType);

            // Training has no free time: the gold speed-up asks first, then pays for the time left.
            long jobId = job.GetJobID();
            long gold = PlayerData.inst.hostPlayer.Currency;
            TapAndPress("barracks", "id_gold_speedup");
            GoldConsumePopup confirm = Popup<GoldConsumePopup>();
            before = game.Received("City:speedUpByGold").Count;
            confirm.OnConfirmPressed();
            args = game.Sent("City:speedUpByGold", before);
            Assert.Equal(jobId, (long)args["job_id"]);
            Assert.Equal(gold - (long)args["gold"], PlayerData.inst.hostPlayer.Currency);
            Assert.True(CityManager.inst.GetBuildingFromID(3).mInBuilding);

            // The finished troops wait in the barracks until their bubble is tapped; they fly to
            // the HUD's power value (a part of the HUD prefab the placeholder lacks).
            GameObject power = new GameObject("CityPower_VIP");
            power.transform.parent = UIManager.inst.publicHUD.transform;
            new GameObject("Value").transform.parent = power.transform;
            CollectionUI bubble = CitadelSystem.inst.GetBuildingByType("barracks").GetComponentInChildren<CollectionUI>();
            before = game.Received("City:collectTroop").Count;
            UICamera.Click(bubble.gameObject);
            game.Sent("City:collectTroop", before);
            UnityEngine.Object.Destroy(power);
            Assert.Equal(infantry + 5, Troops("infantry_t1"));
            Assert.False(CityManager.inst.GetBuildingFromID(3).mInBuilding);
            Assert.Null(CitadelSystem.inst.GetBuildingByType("barracks").GetComponentInChildren<CollectionUI>());
        }

        [Fact]
        public void TroopDetailsDismissTroopsAfterAConfirmation()
        {
            long ranged = Troops("ranged_t1");
            TapAndPress("range", "trainTroops");
            TrainTroopDlg dlg = UIManager.inst.GetDlg<TrainTroopDlg>("Barracks/TrainTroopDlg");
            game.Frames(10);
            dlg.SendMessage("OnMoreInfoBtnClick");
            BarracksMoreInfoPopup info = Popup<BarracksMoreInfoPopup>();
            info.dismissInputLabel.value = "20";
            info.OndismissInputChange();
            info.OnDismissBtnClick();
            int before = game.Received("City:dismissTroops").Count;
            Popup<DismissTroopConfirmPopup>().OnOkPressed();
            var args = game.Sent("City:dismissTroops", before);
            Assert.Equal("{\"ranged_t1\":20}", args["troops"].ToJsonString());
            Assert.Equal(ranged - 20, Troops("ranged_t1"));
        }

        [Fact]
        public void TheHospitalHealsTheQueuedWoundedByAJob()
        {
            CityHealingTroopsInfo wounded = PlayerData.inst.playerCityData.hospitalTroops;
            long total = wounded.totalTroopsCount;
            TapAndPress("hospital", "hospital");
            HospitalHealDlg dlg = UIManager.inst.GetDlg<HospitalHealDlg>("Hospital/HospitalHealDlg");
            dlg.OnQueueAllPressed();
            int before = game.Received("City:healTroops").Count;
            dlg.actionPanel.OnHealPressed();
            var args = game.Sent("City:healTroops", before);
            Assert.Equal("{\"infantry_t1\":" + total + "}", args["troops"].ToJsonString());
            Assert.False((bool)args["instant"]);
            CityManager.BuildingItem hospital = CityManager.inst.GetBuildingFromType("hospital");
            Assert.Equal(JobEvent.JOB_HEALING_TROOPS, JobManager.Instance.GetUnfinishedJob(hospital.mTrainingJobID).GetJobEvent());
            Assert.Equal(total, PlayerData.inst.playerCityData.hospitalTroops.healingTroopsCount);

            // Cancelled, the troops stay wounded and the hospital is free.
            before = game.Received("City:cancelHealing").Count;
            dlg.actionPanel.busyPanel.OnCancelHealConfirmed();
            game.Sent("City:cancelHealing", before);
            Assert.Equal(0, PlayerData.inst.playerCityData.hospitalTroops.healingTroopsCount);
            Assert.Equal(0, CityManager.inst.GetBuildingFromType("hospital").mTrainingJobID);
        }

        [Fact]
        public void TheChapelRevivesFallenTroopsWithBlessing()
        {
            long ranged = Troops("ranged_t1");
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("chapel").gameObject);
            ChapelMainDlg main = UIManager.inst.GetDlg<ChapelMainDlg>("Chapel/ChapelMainDlg");
            main.OnResurgenceBtnClicked();
            ChapelHospitalHealDlg heal = UIManager.inst.GetDlg<ChapelHospitalHealDlg>("Chapel/ChapelHospitalHealDlg");
            heal.OnQueueAllBtnPressed();
            int before = game.Received("city:chapelReliveSpirit").Count;
            heal.OnReliveBtnClicked();
            var args = game.Sent("city:chapelReliveSpirit", before);
            Assert.Equal("{\"ranged_t1\":30}", args["troops"].ToJsonString());
            Assert.Equal(ranged + 30, Troops("ranged_t1"));
            Assert.Equal(0, PlayerData.inst.playerCityData.chapelTroops.totalTroopsCount);
        }

        [Fact]
        public void TheParadeGroundSavesADefaultMarch()
        {
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("parade_ground").gameObject);
            ParadeGroundDlg dlg = UIManager.inst.GetDlg<ParadeGroundDlg>("ParadeGroundDlg");
            // Only the unlocked march slots can be set; a locked one tells how to unlock it.
            dlg.OnSlot2Click();
            Assert.NotNull(Popup<ChooseConfirmationBox>());
            Assert.False(UIManager.inst.IsDlgExist("MarchResetDlg"));
            dlg.OnSlot1Click();
            MarchResetDlg reset = UIManager.inst.GetDlg<MarchResetDlg>("MarchResetDlg");
            TroopSlider infantry = reset.list.First(t => t.troopInfo.ID == "infantry_t1");
            infantry.troopCount = 50;
            reset.OnTroopCountChanged("infantry_t1", 50);
            int before = game.Received("city:setTroopMarshalling").Count;
            reset.Save();
            var args = game.Sent("city:setTroopMarshalling", before);
            Assert.Equal(50, (long)args["troop_marshalling"]["1"]["troops"]["infantry_t1"]);
            Assert.Equal(50, PlayerData.inst.playerCityData.GetMarchSetData(1).troops["infantry_t1"]);
        }

        [Fact]
        public void TheEmbassyListsReinforcementsAndSendsThemHome()
        {
            TapAndPress("embassy", "buildingreinforce");
            if (PlayerData.inst.allianceId <= 0)
            {
                // Without an alliance the embassy asks the player to join one first.
                Assert.True(UIManager.inst.IsDlgExist("Alliance/AllianceJoinDlg"));
                UIManager.inst.CloseDlg();
                UIManager.inst.OpenDlg("EmbassyDlg", null, true, true, true);
            }
            EmbassyDlg dlg = UIManager.inst.GetDlg<EmbassyDlg>("EmbassyDlg");
            Assert.True(game.Until(() => dlg.totalLabel.text == "420"));
            int before = game.Received("City:sendEmbassyTroopsBack").Count;
            dlg.OnSendBackClick();
            Assert.Equal(0, game.Received("City:sendEmbassyTroopsBack").Count - before);
            dlg.grid.GetComponentsInChildren<UILabel>().First(l => l.text.StartsWith("Guild Leader")).SendMessage("OnClick");
            dlg.OnSendBackClick();
            var args = game.Sent("City:sendEmbassyTroopsBack", before);
            Assert.Equal(1002, (long)args["target_uid"]);
            Assert.Equal("120", dlg.totalLabel.text);
            before = game.Received("City:sendEmbassyAllTroopsBack").Count;
            dlg.OnSendAllBackClick();
            game.Sent("City:sendEmbassyAllTroopsBack", before);
            Assert.Equal("0", dlg.totalLabel.text);
            Assert.True(dlg.emptyTip.gameObject.activeSelf);
        }

        [Fact]
        public void TheWatchtowerListsTheMarchComingAtTheCity()
        {
            TapAndPress("watchtower", "watchtower");
            WatchtowerDlg dlg = UIManager.inst.GetDlg<WatchtowerDlg>("Watchtower/WatchtowerDlg");
            PlayerWithMarchInfoComponent row = dlg.grid.GetComponentsInChildren<PlayerWithMarchInfoComponent>().Single();
            Assert.Equal("Rival Lord", row.icon.labels[0].text);
            Assert.Equal(Utils.XLAT("watchtower_march_attack"), row.icon.labels[2].text);
            // A watchtower below level 3 does not tell when the march arrives.
            Assert.Equal(Utils.XLAT("watchtower_march_unlock_level3_requirement"), row.m_LeftTimeLabel.text);
            Assert.False(dlg.emptyTip.gameObject.activeSelf);
        }

        [Fact]
        public void ABurningWallShowsItsFireAndItsCrackOpensTheWallsDefense()
        {
            CityWallFireController wall = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("CityWallFireController")).GetComponent<CityWallFireController>();
            try
            {
                // The server's word that the wall burns: a fire job of the city.
                long now = NetServerTime.inst.ServerTimestamp;
                Hashtable fire = Utils.Hash("job_id", 9901L, "uid", PlayerData.inst.uid, "event_type", (long)JobEvent.JOB_WALL_ONFIRE, "time_start", now, "time_end", now + 600);
                DBManager.inst.ReciveDatas(Utils.Hash("set", Utils.Hash("job", new ArrayList { fire })), now * 1000);
                game.Frames(2);
                Assert.True(UIManager.inst.publicHUD.mCityButtons.mBurningButton.activeSelf);
                wall.OnWallCrackClick();
                WallBuildingInfoDlg info = UIManager.inst.GetDlg<WallBuildingInfoDlg>("BuildingInfo/WallBuildingInfoDlg");
                Assert.Equal("walls", BuildingController.mSelectedBuildingItem.mType);
                Assert.EndsWith(" " + CityManager.inst.GetBuildingFromType("walls").mLevel, info.m_Level.text);
            }
            finally
            {
                JobManager.Instance.RemoveJob(9901);
                game.Frames(2);
                UnityEngine.Object.Destroy(wall.gameObject);
            }
        }
    }
}
