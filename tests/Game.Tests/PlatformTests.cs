using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DB;
using I2.Loc;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The session and platform jobs: the blocked-account login, network, game
    /// modes and restart, timers, notifications, payment, accounts, account move,
    /// verification (its request check), localization, platform switches, common UI
    /// and sound (the dialog and popup check), settings, support, gift codes,
    /// the opening cinematic, the tutorial and quest links (the loading and the plain login are the
    /// fixture's boot and BootTests).
    /// </summary>
    [Collection("Game")]
    public class PlatformTests
    {
        private readonly GameFixture game;

        public PlatformTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
            // Each test starts on the bare city, whatever an earlier class left open.
            CloseAll();
            game.Frames(2);
        }

        private static T Open<T>() where T : Component
        {
            T screen = Object.FindObjectsOfType<T>().LastOrDefault(c => c.gameObject.activeInHierarchy);
            Assert.NotNull(screen);
            return screen;
        }

        /// <summary>The settings, from the HUD's avatar button and the profile's settings button.</summary>
        private SettingDlg OpenSettings()
        {
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnSettingBtPress();
            game.Frames(2);
            SettingDlg settings = UIManager.inst.GetDlg<SettingDlg>("SystemSettingDlg");
            Assert.NotNull(settings);
            return settings;
        }

        /// <summary>The administration's tool, another client of the server, does the action.</summary>
        private void Administer(string action, JsonObject args)
        {
            game.Server.Handlers.HandleFromOtherClient("Admin:" + action, args);
        }

        private static void CloseAll()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }

        private void AwaitRestart(GameEngine engine) => AwaitRestart(game, engine);

        /// <summary>Steps the game until a new engine (of a restart) has the city up and ready.</summary>
        internal static void AwaitRestart(GameFixture game, GameEngine engine)
        {
            // As long as the fixture's first boot may take on a loaded machine.
            Assert.True(game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine
                && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady(), 180), game.Log.ToString());
            game.Frames(5);
        }

        /// <summary>A restart of the game as the code marks one (a device coming back to it starts it so).</summary>
        private void Restart()
        {
            GameEngine engine = GameEngine.Instance;
            engine.MarkRestartGame(GameEngine.LoadMode.Lite);
            AwaitRestart(engine);
        }

        /// <summary>
        /// A new building of the (rural) type on a free plot, as a tap on the plot, the type in the
        /// construction list (once the list has settled) and the build button start it; returns it
        /// with its build job.
        /// </summary>
        internal static CityManager.BuildingItem Build(GameFixture game, string type)
        {
            CityPlotController plot = CityPlotController.All.Where(p => p.mPlotType == CityPlotController.PLOT_TYPE.RURAL && p.IsVisible
                && p.GetComponentInParent<SuperPlotController>() == null).OrderBy(p => p.SlotId).First();
            UICamera.Click(plot.gameObject);
            ConstructionSelectDlg select = UIManager.inst.GetDlg<ConstructionSelectDlg>("Construction/ConstructionSelectDlg");
            Assert.True(game.Until(() => select.bottomScrollView.enabled));
            UICamera.Click(select.GetComponentsInChildren<ConstructionBuildingRender>().Single(r => r.BuildingType == type).gameObject);
            select.OnChooseClick();
            int before = game.Received("City:addObject").Count;
            UIManager.inst.GetDlg<BuildingConstruction>("BuildingConstruction").OnBuildPressed();
            Assert.Equal(type, (string)game.Sent("City:addObject", before)["type"]);
            return CityManager.inst.Buildings.Values.Single(b => b.mSlotId == plot.SlotId);
        }

        [Fact]
        public void WorldButtonGoesToTheWorldAndBackAndARestartBootsIntoTheCityAgain()
        {
            // The HUD's world button, there and back.
            GameEngine engine = GameEngine.Instance;
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(() => engine.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsReady, 30), game.Log.ToString());
            Assert.True(UIManager.inst.timerHUD.Display);
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(() => engine.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady()));
            game.Frames(5);

            // A restart, as the code marks one (e.g. after leaving the abyss): everything is torn
            // down and the boot scene runs the loading steps again, into the city.
            UIManager before = UIManager.inst;
            engine.MarkRestartGame(GameEngine.LoadMode.Lite);
            AwaitRestart(engine);
            Assert.NotSame(before, UIManager.inst);
            Assert.Equal(game.Server.Handlers.State.Uid, PlayerData.inst.uid);
            Assert.False(UIManager.inst.splashScreen.gameObject.activeSelf);
            // The login's A/B cases are read again.
            Assert.True(ABTestManager.Instance.IsTestRunning(ABTestCase.NLP_SERVER));
        }

        /// <summary>
        /// A blocked account's login stops at the blocked-account screen, which names the player and
        /// the end of the block; once the block is over, leaving the account there starts the game
        /// again, into the city.
        /// </summary>
        [Fact]
        public void ABlockedAccountsLoginShowsWhyAndLeavingItStartsAgain()
        {
            string name = PlayerData.inst.userData.userName;
            try
            {
                int end = NetServerTime.inst.ServerTimestamp + 86400;
                Administer("banPlayer", new JsonObject { ["reason"] = LoginErrDialog.BAN_REASON_NORMAL, ["timestamp"] = end });
                GameEngine engine = GameEngine.Instance;
                engine.MarkRestartGame(GameEngine.LoadMode.Lite);
                Assert.True(game.Until(() => Object.FindObjectOfType<LoginErrDialog>() != null, 60), game.Log.ToString());
                LoginErrDialog dialog = Open<LoginErrDialog>();
                System.DateTime date = Utils.ServerTime2DateTime(end);
                Assert.Equal(Utils.XLAT("account_banned_temporary_activity_description", "0", name, "1", date.Year.ToString(), "2", date.Month.ToString(),
                    "3", date.Day.ToString(), "4", string.Format("{0:00}:{1:00}", date.Hour, date.Minute)), dialog._description.text);
                game.Frames(30);
                Assert.False(GameEngine.IsReady());

                Administer("unbanPlayer", new JsonObject());
                engine = GameEngine.Instance;
                dialog.OnSwitchAccountPressed();
                AwaitRestart(engine);
                Assert.Equal(name, PlayerData.inst.userData.userName);
            }
            finally
            {
                Administer("unbanPlayer", new JsonObject());
            }
        }

        /// <summary>
        /// A dialog and a popup of the code open with their openers' parameters, show them and
        /// close. The login's policy notice holds the start until it is accepted, which the server keeps.
        /// </summary>
        [Fact]
        public void DialogAndPopupOpenWithTheirParametersShowThemAndClose()
        {
            int dialogs = UIManager.inst.dialogStackCount;
            SettingDlg settings = OpenSettings();
            // Over the profile it was opened from.
            Assert.Equal(dialogs + 2, UIManager.inst.dialogStackCount);
            settings.OnTermsOfService();
            TermsOfServiceDialog terms = UIManager.inst.GetDlg<TermsOfServiceDialog>(TermsOfServiceDialog.Dialog_Type);
            Assert.True(UIManager.inst.IsTheCurrentDialog(TermsOfServiceDialog.Dialog_Type));
            Assert.Equal(Utils.XLAT("settings_uppercase_terms_of_service"), terms.titleLabel.text);
            Assert.Contains(terms.table.GetComponentsInChildren<UILabel>(), l => l.text.StartsWith(Utils.XLAT("settings_terms_of_service_description")));
            UIManager.inst.BackToPreDlg();
            Assert.True(UIManager.inst.IsTheCurrentDialog("SystemSettingDlg"));
            Assert.True(settings.gameObject.activeSelf);
            Assert.False(terms.gameObject.activeSelf);
            UIManager.inst.BackToPreDlg();
            Assert.True(UIManager.inst.IsTheCurrentDialog("PlayerProfile/PlayerProfileDlg"));
            Assert.Equal(dialogs + 1, UIManager.inst.dialogStackCount);
            CloseAll();

            // The policy notice the administration published, which the login brings, and its terms page.
            JsonObject login = game.Server.Handlers.State.Section("init_payload");
            try
            {
                Administer("publishPolicy", new JsonObject { ["id"] = "euro", ["title"] = "policy_euro_title", ["body"] = "policy_euro_body" });
                GameEngine engine = GameEngine.Instance;
                engine.MarkRestartGame(GameEngine.LoadMode.Lite);
                Assert.True(game.Until(() => Object.FindObjectOfType<NoticePopup>() != null, 60), game.Log.ToString());
                NoticePopup notice = Open<NoticePopup>();
                Assert.Equal("policy_euro_title", notice.title.text);
                Assert.Equal("policy_euro_body", notice.content.text);
                notice.OnFuwuHandler();
                HelpPopup help = Open<HelpPopup>();
                Assert.True(UIManager.inst.IsTopPopup(help.ID));
                Assert.Contains(help.GetComponentsInChildren<UILabel>(), l => l.text == Utils.XLAT("help_service_announcement_title"));
                help.OnCloseClick();
                Assert.True(UIManager.inst.IsTopPopup(notice.ID));
                game.Frames(30);
                Assert.False(GameEngine.IsReady());

                int stats = game.Received("player:setPolicyStats").Count;
                notice.OnYesHandler();
                JsonObject args = game.Sent("player:setPolicyStats", stats);
                Assert.Equal("euro", args["id"].ToString());
                Assert.Equal("1", args["stat"].ToString());
                AwaitRestart(engine);
                Assert.True(UIManager.inst.IsPopupClear);
                Assert.Null(login["policies"]);
            }
            finally
            {
                login.Remove("policies");
            }
        }

        /// <summary>
        /// The verification: the administration holds the player suspect (the server's
        /// "suspect" row, which the login brings); once the loading screen is gone the phone verification opens;
        /// the texted code's request goes through RequestManager and its reply's "set" row lands in
        /// DBManager; a wrong code is refused, the right one clears the row.
        /// </summary>
        [Fact]
        public void PhoneVerificationSendsTheCodeAndTheRepliesLandInTheDatabase()
        {
            long uid = PlayerData.inst.uid;
            Administer("holdSuspect", new JsonObject { ["csc"] = "49" });
            Restart();
            PhoneVerificationPopup popup = Open<PhoneVerificationPopup>();
            try
            {
                UIInput country = Field<UIInput>(popup, "_inputCountryCode");
                UIInput phone = Field<UIInput>(popup, "_inputPhoneNumber");
                UIInput code = Field<UIInput>(popup, "_inputVerificationCode");
                Assert.Equal("+49", country.value);

                int sent = game.Received("suspect:sentCertCode").Count;
                phone.value = string.Empty;
                popup.OnButtonGetVerificationCodeClicked();
                Assert.True(Field<UILabel>(popup, "_lablePhoneNumberError").gameObject.activeSelf);
                phone.value = "301234567";
                popup.OnButtonGetVerificationCodeClicked();
                JsonObject args = game.Sent("suspect:sentCertCode", sent);
                Assert.Equal(sent + 1, game.Received("suspect:sentCertCode").Count);
                Assert.Equal("301234567", args["tel"].ToString());
                Assert.Equal("49", args["csc"].ToString());
                Assert.Equal("301234567", DBManager.inst.DB_OfflineVerification.Get(uid).phone);
                Assert.False(Field<UIButton>(popup, "_buttonGetCode").isEnabled);

                int checks = game.Received("suspect:checkOfflineAnswer").Count;
                code.value = "000";
                popup.OnButtonVerificationClicked(0);
                game.Sent("suspect:checkOfflineAnswer", checks);
                Assert.True(Field<UILabel>(popup, "_labelCodeError").gameObject.activeSelf);
                Assert.Equal(string.Empty, code.value);

                code.value = game.Server.Handlers.State.Section("suspect_codes")["301234567"].ToString();
                popup.OnButtonVerificationClicked(0);
                game.Sent("suspect:checkOfflineAnswer", checks + 1);
                Assert.Null(DBManager.inst.DB_OfflineVerification.Get(uid));
                Assert.Null(Object.FindObjectOfType<PhoneVerificationPopup>());
                Assert.Equal(Utils.XLAT("toast_verification_success"), UIManager.inst.toast.label.text);
            }
            finally
            {
                // Not suspect any more, whatever step failed, so later starts open no verification.
                game.Server.Handlers.State.Table("suspect").Clear();
                UIManager.inst.CloseAllPopup();
            }
        }

        /// <summary>
        /// The identity check the server asks of the player (the login's is_certifying_required): the
        /// settings offer it; the code goes to the phone, another code is refused, the one sent passes,
        /// which the server keeps: the next start asks no more.
        /// </summary>
        [Fact]
        public void TheIdentityCheckPassesOnlyWithTheCodeSentToThePhone()
        {
            try
            {
                SettingDlg settings = OpenSettings();
                Assert.True(settings.verificationBt.activeSelf);
                settings.OnVerication();
                VerificationDlg dlg = UIManager.inst.GetDlg<VerificationDlg>("VerificationDlg");
                dlg.nameInput.value = "Jane Roe";
                dlg.idNumberInput.value = "X1234567";
                dlg.phoneInput.value = "301234567";
                int sent = game.Received("UserIdentity:sentCertCode").Count;
                dlg.OnGetCodeBtnClicked();
                Assert.Equal("301234567", game.Sent("UserIdentity:sentCertCode", sent)["tel"].ToString());
                Assert.False(dlg.getCodeBtn.isEnabled);

                int checks = game.Received("UserIdentity:identify").Count;
                dlg.codeInput.value = "000000";
                dlg.OnVerifyBtnClicked();
                game.Sent("UserIdentity:identify", checks);
                Assert.True(game.Until(() => UIManager.inst.GetBlocker("CommonBlocker") != null));
                UIManager.inst.GetBlocker("CommonBlocker").GetComponent<CommonBlocker>().OnButtonPressed();
                Assert.False(AccountManager.Instance.IsVerification());
                Assert.True(dlg.verifyBtn.isEnabled);

                dlg.codeInput.value = game.Server.Handlers.State.Section("identity_codes")["301234567"].ToString();
                dlg.OnVerifyBtnClicked();
                game.Sent("UserIdentity:identify", checks + 1);
                Assert.True(AccountManager.Instance.IsVerification());
                Assert.Equal(Utils.XLAT("toast_verification_success"), UIManager.inst.toast.label.text);
                Assert.True(UIManager.inst.IsTheCurrentDialog("SystemSettingDlg"));
                Assert.Equal("X1234567", game.Server.Handlers.State.Section("identity")["id_number"].ToString());
                // The next start asks no more.
                CloseAll();
                Restart();
                Assert.False(OpenSettings().verificationBt.activeSelf);
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>Settings and the login's feature switches: the menu shows what the switches allow; the equipment switch goes to the server and its row comes back.</summary>
        [Fact]
        public void SettingsMenuFollowsTheSwitchesAndTheEquipmentSwitchIsStored()
        {
            SettingDlg settings = OpenSettings();
            try
            {
                Assert.Equal(2, settings.SelectedIndex);
                Assert.True(settings.tabSettingMenuContent.activeSelf);
                Assert.True(settings.moreGameBt.activeSelf);
                Assert.False(settings.recommandBt.activeSelf);

                settings.OnViewSettingHandler();
                Assert.True(settings.tabSettingContent.activeSelf);
                Assert.False(settings.tabSettingMenuContent.activeSelf);
                bool on = PlayerData.inst.userData.IsSettingOn(1);
                Assert.Equal(on, settings.equipmentOn.value);
                int before = game.Received("Player:setSetting").Count;
                Tap(settings.equipmentOn, settings.OnShowEquipment);
                JsonObject args = game.Sent("Player:setSetting", before);
                Assert.Equal(on ? "0" : "1", args["setting"]["1"].ToString());
                Assert.Equal(!on, PlayerData.inst.userData.IsSettingOn(1));

                // Back in step with the stored value, the handler sends nothing.
                settings.OnShowEquipment();
                game.Frames(5);
                Assert.Equal(before + 1, game.Received("Player:setSetting").Count);
                Tap(settings.equipmentOn, settings.OnShowEquipment);
                game.Sent("Player:setSetting", before + 1);
                settings.OnViewSettingMenu();
                Assert.True(settings.tabSettingMenuContent.activeSelf);
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>A gift code pays once; unknown codes count towards the lockout, which refuses without asking the server.</summary>
        [Fact]
        public void GiftCodeRedeemsOnceAndRepeatedFailuresLockTheExchange()
        {
            SettingDlg settings = OpenSettings();
            try
            {
                settings.OnGiftExchange();
                GiftExchangePopup popup = Open<GiftExchangePopup>();
                long gold = PlayerData.inst.userData.currency.gold;
                int before = game.Received("player:exchangeCode").Count;
                popup.inputExchangeCode.value = "WELCOME7";
                popup.OnExchangeBtnPressed();
                JsonObject args = game.Sent("player:exchangeCode", before);
                Assert.Equal("WELCOME7", args["code"].ToString());
                Assert.Equal(PlayerData.inst.uid.ToString(), args["uid"].ToString());
                Assert.Equal(gold + 100, PlayerData.inst.userData.currency.gold);
                Assert.Equal(Utils.XLAT("toast_gift_codes_success"), UIManager.inst.toast.label.text);
                Assert.Null(Object.FindObjectOfType<GiftExchangePopup>());

                settings.OnGiftExchange();
                popup = Open<GiftExchangePopup>();
                for (int i = 1; i <= 5; i++)
                {
                    popup.inputExchangeCode.value = "NOSUCH" + i;
                    popup.OnExchangeBtnPressed();
                    game.Sent("player:exchangeCode", before + i);
                    // The error box's button.
                    Assert.True(game.Until(() => UIManager.inst.GetBlocker("CommonBlocker") != null));
                    UIManager.inst.GetBlocker("CommonBlocker").GetComponent<CommonBlocker>().OnButtonPressed();
                }
                Assert.NotNull(Object.FindObjectOfType<GiftExchangePopup>());
                popup.inputExchangeCode.value = "WELCOME7";
                popup.OnExchangeBtnPressed();
                game.Frames(10);
                Assert.Equal(before + 6, game.Received("player:exchangeCode").Count);
                Assert.Equal(Utils.XLAT("toast_gift_codes_too_many_attempts"), UIManager.inst.toast.label.text);
                Assert.Equal(gold + 100, PlayerData.inst.userData.currency.gold);
            }
            finally
            {
                PlayerPrefsEx.SetInt("code_exchange_error_times", 0);
                PlayerPrefsEx.DeleteKey("code_exchange_cooldown_time");
                CloseAll();
            }
        }

        /// <summary>
        /// The bag's get-more-gold button opens the store; a package's buy button asks the server for an
        /// order, then the store, which never takes payment here: the unpaid branch ends the purchase.
        /// </summary>
        [Fact]
        public void PurchaseCreatesAnOrderAndEndsUnpaid()
        {
            long gold = PlayerData.inst.userData.currency.gold;
            UIManager.inst.publicHUD.OnBagBtnPressed();
            UIManager.inst.GetDlg<ItemStoreAndShopDlg>("ItemStore/ItemStoreDlg").OnAddGoldHandler();
            IAPStoreDialog store = UIManager.inst.GetDlg<IAPStoreDialog>(UIManager.DialogType.IAPStoreDialog);
            IAPStorePackageRenderer package = store.m_Table.GetComponentsInChildren<IAPStorePackageRenderer>().Single(p => p.Package.id == "package_gold_chest");
            int orders = game.Received("player:validateAndCreateOrder").Count;
            int refetches = game.Received("Player:getIapPackage").Count;
            package.m_Panel.OnBuy();
            JsonObject args = game.Sent("player:validateAndCreateOrder", orders);
            Assert.Equal("package_gold_chest", args["package_id"].ToString());
            Assert.Equal("group_gold_chest", args["group_id"].ToString());
            Assert.Null(GameObject.Find("ManualBlocker"));
            Assert.All(game.Server.Handlers.State.Section("orders").Select(o => o.Value), o => Assert.False((bool)o["paid"]));
            // A second later the store's offers are fetched again, still unpaid.
            game.Sent("Player:getIapPackage", refetches);
            Assert.Equal(gold, PlayerData.inst.userData.currency.gold);
            Assert.False(PaymentManager.Instance.IsPaidUser);
            CloseAll();
        }

        /// <summary>
        /// Requests go out one at a time in the order the screens send them (the equipment switch, and at
        /// once an unknown gift code); an action's error reaches the screen's callback with its number
        /// (the gift code counts it towards the lockout) and shows the error box.
        /// </summary>
        [Fact]
        public void RequestsGoOutInOrderAndAnActionErrorReachesItsCallback()
        {
            SettingDlg settings = OpenSettings();
            try
            {
                settings.OnViewSettingHandler();
                bool on = PlayerData.inst.userData.IsSettingOn(1);
                int sent = game.Server.Handlers.Received().Count;
                int codes = game.Received("player:exchangeCode").Count;
                int errors = PlayerPrefsEx.GetInt("code_exchange_error_times");
                Tap(settings.equipmentOn, settings.OnShowEquipment);
                settings.OnViewSettingMenu();
                settings.OnGiftExchange();
                GiftExchangePopup popup = Open<GiftExchangePopup>();
                popup.inputExchangeCode.value = "NOPE";
                popup.OnExchangeBtnPressed();
                game.Sent("player:exchangeCode", codes);
                string[] actions = game.Server.Handlers.Received().Skip(sent).Select(r => r.Key).ToArray();
                Assert.Equal(new[] { "Player:setSetting", "player:exchangeCode" }, actions.Where(k => k == "Player:setSetting" || k == "player:exchangeCode").ToArray());
                Assert.Equal(!on, PlayerData.inst.userData.IsSettingOn(1));
                Assert.Equal(errors + 1, PlayerPrefsEx.GetInt("code_exchange_error_times"));
                Assert.True(UIManager.inst.GetBlocker("CommonBlocker").activeSelf);
                UIManager.inst.GetBlocker("CommonBlocker").GetComponent<CommonBlocker>().OnButtonPressed();
                Assert.Null(UIManager.inst.GetBlocker("CommonBlocker"));

                // The switch back.
                UIManager.inst.CloseAllPopup();
                settings.OnViewSettingHandler();
                int settingsSent = game.Received("Player:setSetting").Count;
                Tap(settings.equipmentOn, settings.OnShowEquipment);
                game.Sent("Player:setSetting", settingsSent);
                Assert.Equal(on, PlayerData.inst.userData.IsSettingOn(1));
            }
            finally
            {
                // The one failed code is left counted: far from the lockout, and the next code that passes clears it.
                CloseAll();
            }
        }

        /// <summary>
        /// A build counts down, also in a game restarted meanwhile, and reports its finish once; the
        /// server ends it when its time has run out, so the next exchange (the profile's titles)
        /// brings the finished building and takes the job away. Jobs that are not on the map stay
        /// out of the timer list.
        /// </summary>
        [Fact]
        public void ABuildCountsDownAcrossARestartAndTheNextExchangeBringsItsEnd()
        {
            CityManager.BuildingItem house = Build(game, "house");
            long jobId = house.mBuildingJobID;
            Assert.DoesNotContain(UIManager.inst.timerHUD.GetComponentsInChildren<TimerRenderer>(true), r => r.Job != null && r.Job.GetJobID() == jobId);
            Restart();

            JobHandle job = JobManager.Instance.GetUnfinishedJob(jobId);
            Assert.Equal(JobEvent.JOB_BUILDING_CONSTRUCTION, job.GetJobEvent());
            int finished = 0;
            job.OnFinished = () => finished++;
            Assert.True(game.Until(() => finished > 0, 20));
            // The frames here outrun the wall clock the server keeps: its end comes a little later.
            Assert.True(game.Until(() => System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() > job.EndTime(), 20));
            Assert.Equal(1, finished);
            Assert.Equal(0, CityManager.inst.GetBuildingFromID(house.mID).mLevel);

            int titles = game.Received("player:getLordTitles").Count;
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            game.Sent("player:getLordTitles", titles);
            CloseAll();
            house = CityManager.inst.GetBuildingFromID(house.mID);
            Assert.Equal(1, house.mLevel);
            Assert.Equal(0, house.mBuildingJobID);
            Assert.Null(JobManager.Instance.GetJob(jobId));
        }

        /// <summary>
        /// Going to the background hands the device a notification for the end of a running build,
        /// which coming back takes away. The notification settings switch a kind off for this player
        /// (the list shows it so next time); then nothing of that kind is handed over.
        /// </summary>
        [Fact]
        public void ABuildsEndIsNotifiedInTheBackgroundUnlessItsKindIsSwitchedOff()
        {
            CityManager.BuildingItem tent = Build(game, "military_tent");
            SettingDlg settings = null;
            try
            {
                // The notification is due when the build ends: at most the time left before the pause.
                long left = JobManager.Instance.GetJob(tent.mBuildingJobID).LeftTime();
                EngineHost.Pause(true);
                LocalNotification.Scheduled note = LocalNotification.Pending.Single(n => n.Id == tent.mBuildingJobID);
                Assert.Equal(ScriptLocalization.Get("notification_build_finish"), note.Message);
                Assert.InRange(note.DelaySeconds, 1, left);
                EngineHost.Pause(false);
                Assert.Empty(LocalNotification.Pending);

                settings = OpenSettings();
                settings.OnViewNotificationHandler();
                NotificationSettingPopup popup = Open<NotificationSettingPopup>();
                NotificationSettingItem[] rows = popup.grid.GetComponentsInChildren<NotificationSettingItem>().Where(r => r.gameObject.activeSelf).ToArray();
                Assert.Equal(10, rows.Length);
                NotificationSettingItem training = rows[1];
                Assert.Equal(ScriptLocalization.Get("notification_train_title", true), training.title.text);
                Assert.True(training.Selected);
                training.OnClickHandler();
                Assert.False(NotificationManager.Instance.IsOpen((int)NotificationType.ETraining));
                Assert.True(NotificationManager.Instance.IsOpen((int)NotificationType.EMail));
                popup.OnCloseHandler();
                EngineHost.Pause(true);
                Assert.DoesNotContain(LocalNotification.Pending, n => n.Id == tent.mBuildingJobID);
                EngineHost.Pause(false);

                settings.OnViewNotificationHandler();
                popup = Open<NotificationSettingPopup>();
                training = popup.grid.GetComponentsInChildren<NotificationSettingItem>().Where(r => r.gameObject.activeSelf).ElementAt(1);
                Assert.False(training.Selected);
                training.OnClickHandler();
                Assert.True(NotificationManager.Instance.IsOpen((int)NotificationType.ETraining));
            }
            finally
            {
                EngineHost.Pause(false);
                CloseAll();
                // The player has no way to cancel a build: the city's own request frees the plot again.
                CityManager.inst.CancelBuild(tent.mID);
                Assert.True(game.Until(() => CityManager.inst.GetBuildingFromID(tent.mID) == null));
            }
        }

        /// <summary>The account screen lists the accounts the server has bound; the last one may not be unbound, and binding another goes to the platform, which refuses here.</summary>
        [Fact]
        public void AccountScreenListsTheBoundAccountsAndBindingGoesToThePlatform()
        {
            SettingDlg settings = OpenSettings();
            try
            {
                int before = game.Received("call:account").Count;
                settings.OnViewAccountHandler();
                AccountDialog dlg = UIManager.inst.GetDlg<AccountDialog>("Account/AccountDialog");
                game.Sent("call:account", before);
                Assert.Equal(PlayerData.inst.userData.userName, dlg.m_PlayerName.text);
                AccountBindInfoRenderer row = dlg.m_BindingGrid.GetComponentsInChildren<AccountBindInfoRenderer>().Single();
                Assert.Equal(ScriptLocalization.Get("account_facebook", true), row.m_AccountType.text);
                Assert.Equal("lord.facebook", row.m_AccountId.text);

                dlg.OnAccountManagement();
                AccountBindItem facebook = Open<AccountManagementPopup>().grid.GetComponentsInChildren<AccountBindItem>().Single();
                Assert.Equal(ScriptLocalization.Get("account_bound_status"), facebook.typeName.text);
                Assert.True(facebook.unbind.gameObject.activeSelf);
                facebook.OnUnBind();
                ChooseConfirmationBox box = Open<ChooseConfirmationBox>();
                Assert.Equal(ScriptLocalization.Get("account_cannot_unbind_status"), box.messageLabel.text);
                UIManager.inst.CloseTopPopup();

                facebook.OnBindOrReplace();
                box = Open<ChooseConfirmationBox>();
                Assert.Equal(ScriptLocalization.Get("account_switch_binding_notice"), box.messageLabel.text);
                box.OnRightButtonPressed();
                Assert.Contains("not available", UIManager.inst.toast.label.text);
                Assert.True(AccountManager.Instance.IsBind(Funplus.FunplusAccountType.FPAccountTypeFacebook));
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>The migrate mail (in the system tab of the mail screen, from the HUD's mail button): its start button puts the player's code on the clipboard; returns the code.</summary>
        internal static string TakeMigrateCode(GameFixture game)
        {
            UIManager.inst.publicHUD.OnMailBtnPressed();
            MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
            mails.toggles.First(t => t.name == MailCategory.System.ToString()).SendMessage("OnClick");
            Assert.True(game.Until(() => PlayerData.inst.mail.GetMailListOfType(MailCategory.System).LoadedCount > 0));
            game.Frames(2);
            mails.wc.GetComponentsInChildren<MailListRender>().Single(r => r.mail != null && r.mail.type == MailType.MAIL_TYPE_ACCOUNT_MIGRATE).OnClick();
            AccountMoveMailPopup mail = Open<AccountMoveMailPopup>();
            Assert.True(Field<UIButton>(mail, "_buttonStartMove").isEnabled);
            int codes = game.Received("Player:generateMigrateCode").Count;
            mail.OnAccountMoveStart();
            game.Sent("Player:generateMigrateCode", codes);
            CloseAll();
            Assert.StartsWith("CODE_", UniCopipe.Value);
            string code = UniCopipe.Value.Substring("CODE_".Length);
            Assert.Equal(PlayerData.inst.uid, (long)game.Server.Handlers.State.Section("migrate")["codes"][code]);
            return code;
        }

        /// <summary>
        /// The migrate mail's start button puts this account's code on the clipboard; a device that
        /// starts with it shows whose account it is, and the move restarts the game into it. An
        /// unknown code shows no account and may not be moved; closing the offer drops the code.
        /// </summary>
        [Fact]
        public void MigrateCodeShowsTheAccountAndTheMoveRestartsIntoIt()
        {
            try
            {
                UniCopipe.Value = "CODE_NOSUCH";
                int infos = game.Received("Player:getMigrateAccountInfo").Count;
                Restart();
                Assert.True(game.Until(() => Object.FindObjectOfType<AccountMovePopup>() != null));
                AccountMovePopup popup = Open<AccountMovePopup>();
                Assert.Equal("NOSUCH", game.Sent("Player:getMigrateAccountInfo", infos)["code"].ToString());
                Assert.Equal(string.Empty, Field<UILabel>(popup, "_labelPlayerName").text);
                Assert.False(Field<UIButton>(popup, "_buttonMove").isEnabled);
                popup.OnCloseClick();
                Assert.Equal(string.Empty, UniCopipe.Value);
                UIManager.inst.CloseAllPopup();

                string code = TakeMigrateCode(game);

                Restart();
                Assert.True(game.Until(() => Object.FindObjectOfType<AccountMovePopup>() != null));
                popup = Open<AccountMovePopup>();
                Assert.Equal(code, game.Sent("Player:getMigrateAccountInfo", infos + 1)["code"].ToString());
                Assert.Equal(PlayerData.inst.userData.userName + ".K" + PlayerData.inst.userData.world_id, Field<UILabel>(popup, "_labelPlayerName").text);
                Assert.True(Field<UIButton>(popup, "_buttonMove").isEnabled);

                GameEngine engine = GameEngine.Instance;
                int moves = game.Received("Player:migrate").Count;
                popup.OnAccountMove();
                Assert.True(game.Until(() => game.Received("Player:migrate").Count > moves));
                Assert.Equal(code, game.Received("Player:migrate").Last()["code"].ToString());
                AwaitRestart(engine);
                Assert.Equal(string.Empty, UniCopipe.Value);
                Assert.Null(game.Server.Handlers.State.Section("migrate")["codes"][code]);
            }
            finally
            {
                UniCopipe.Value = string.Empty;
                UIManager.inst.CloseAllPopup();
            }
        }

        /// <summary>
        /// A new game (the account screen's new game, confirmed) signs a new guest in, for whom the
        /// server starts a new player: another lord in a new city with a level-1 stronghold and walls.
        /// The old player comes back the way a player keeps one: its migrate code, taken before, moves
        /// it to this device.
        /// </summary>
        [Fact]
        public void ANewGameStartsANewPlayerAndTheOldOneComesBackByItsMigrateCode()
        {
            long uid = PlayerData.inst.uid;
            string name = PlayerData.inst.userData.userName;
            string account = AccountManager.Instance.IxnelixID;
            try
            {
                string code = TakeMigrateCode(game);
                int infos = game.Received("Player:getMigrateAccountInfo").Count;
                SettingDlg settings = OpenSettings();
                int accounts = game.Received("call:account").Count;
                settings.OnViewAccountHandler();
                AccountDialog dlg = UIManager.inst.GetDlg<AccountDialog>("Account/AccountDialog");
                game.Sent("call:account", accounts);
                GameEngine engine = GameEngine.Instance;
                dlg.OnStartNewGame();
                ChooseConfirmationBox box = Open<ChooseConfirmationBox>();
                Assert.Equal(ScriptLocalization.Get("account_warning_bound_new_game_description", true), box.messageLabel.text);
                box.OnLeftButtonPressed();
                AwaitRestart(engine);

                Assert.NotEqual(account, AccountManager.Instance.IxnelixID);
                long player = PlayerData.inst.uid;
                Assert.NotEqual(uid, player);
                Assert.Equal(player, game.Server.Handlers.State.Uid);
                Assert.Equal("Lord " + player, PlayerData.inst.userData.userName);
                Assert.Equal(new[] { "stronghold:1", "walls:1" }, CityManager.inst.Buildings.Values.Select(b => b.mType + ":" + b.mLevel).OrderBy(b => b));
                Assert.Equal(0, ItemBag.Instance.GetItemCount(20083));
                // Nothing of the old player's is the new one's: no contacts, daily points, mails or bound accounts.
                Assert.Empty(DBManager.inst.DB_Contacts.invited);
                Assert.Equal(0, DBManager.inst.DB_DailyActives.CurrentPoint);
                Assert.True(game.Until(() => Object.FindObjectOfType<AccountMovePopup>() != null));
                UIManager.inst.publicHUD.OnMailBtnPressed();
                MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
                int lists = game.Received("Mail:getList").Count;
                mails.toggles.First(t => t.name == MailCategory.System.ToString()).SendMessage("OnClick");
                game.Sent("Mail:getList", lists);
                Assert.Equal(0, PlayerData.inst.mail.GetMailListOfType(MailCategory.System).LoadedCount);
                Assert.Equal(Utils.XLAT("mail_no_mail_system"), mails.noItem.tipLabel.text);
                UIManager.inst.CloseDlg();
                settings = OpenSettings();
                accounts = game.Received("call:account").Count;
                settings.OnViewAccountHandler();
                game.Sent("call:account", accounts);
                game.Frames(2);
                Assert.True(AccountManager.Instance.IsNotBindAccount);
                UIManager.inst.CloseDlg();

                // The move offered at the start brings the old player back.
                AccountMovePopup popup = Open<AccountMovePopup>();
                Assert.Equal(code, game.Sent("Player:getMigrateAccountInfo", infos)["code"].ToString());
                Assert.Equal(name + ".K" + PlayerData.inst.userData.world_id, Field<UILabel>(popup, "_labelPlayerName").text);
                engine = GameEngine.Instance;
                int moves = game.Received("Player:migrate").Count;
                popup.OnAccountMove();
                Assert.Equal(code, game.Sent("Player:migrate", moves)["code"].ToString());
                AwaitRestart(engine);
                Assert.Equal(uid, PlayerData.inst.uid);
                Assert.Equal(name, PlayerData.inst.userData.userName);
                Assert.Contains(CityManager.inst.Buildings.Values, b => b.mType == "barracks");
            }
            finally
            {
                UniCopipe.Value = string.Empty;
                UIManager.inst.CloseAllPopup();
            }
        }

        /// <summary>Picks a language in the settings' language tab and answers the restart prompt; yes waits for the restarted game.</summary>
        private void ChooseLanguage(string locale, bool yes)
        {
            SettingDlg settings = OpenSettings();
            settings.OnViewLanguageHandler();
            Assert.True(settings.tabLanguageContent.activeSelf);
            List<UIToggle> toggles = Field<List<UIToggle>>(settings, "languageToggles");
            UIToggle current = toggles.Single(t => t.value);
            UIToggle chosen = toggles.Single(t => t.GetComponent<AllianceLanguageRenderer>().m_Locale == locale);
            UICamera.Click(chosen.gameObject);
            Assert.False(current.value);
            settings.OnToggleChanged();
            MessageBoxWith2Buttons box = Open<MessageBoxWith2Buttons>();
            Assert.Equal(ScriptLocalization.Get("settings_changed_restart_game_prompt", true), box.contentLabel.text);
            if (!yes)
            {
                UICamera.Click(box.noButton.gameObject);
                Assert.True(current.value);
                CloseAll();
                return;
            }
            GameEngine engine = GameEngine.Instance;
            int before = game.Received("Player:setLanguage").Count;
            UICamera.Click(box.yesButton.gameObject);
            Assert.True(game.Until(() => game.Received("Player:setLanguage").Count > before));
            Assert.Equal(locale, game.Received("Player:setLanguage").Last()["lang"].ToString());
            AwaitRestart(engine);
        }

        /// <summary>The chosen language is stored on the server, and the restarted game syncs its translations and speaks it.</summary>
        [Fact]
        public void ChosenLanguageIsStoredAndTheRestartedGameSpeaksIt()
        {
            Assert.Equal("CANCEL", ScriptLocalization.Get("id_uppercase_cancel", true));
            int before = game.Received("Player:setLanguage").Count;
            ChooseLanguage("de", false);
            Assert.Equal(before, game.Received("Player:setLanguage").Count);
            try
            {
                ChooseLanguage("de", true);
                Assert.Equal("de", QuadaNo.Localization.Instance.CurrentLanguage);
                Assert.Equal("de", PlayerData.inst.userData.language);
                Assert.Equal("ABBRECHEN", ScriptLocalization.Get("id_uppercase_cancel", true));
            }
            finally
            {
                ChooseLanguage("en", true);
            }
            Assert.Equal("en", PlayerData.inst.userData.language);
            Assert.Equal("CANCEL", ScriptLocalization.Get("id_uppercase_cancel", true));
        }

        /// <summary>Taps the translation language of that locale in the settings' language tab; returns the one on before.</summary>
        private UIToggle ChooseTranslator(SettingDlg settings, string locale)
        {
            List<UIToggle> toggles = Field<List<UIToggle>>(settings, "translatorToggles");
            UIToggle current = toggles.Single(t => t.value);
            UICamera.Click(toggles.Single(t => t.GetComponent<AllianceLanguageRenderer>().m_Locale == locale).gameObject);
            settings.OnTranslatorChanged();
            return current;
        }

        /// <summary>One tap on a translation language switches the one before off and makes it the translations' target, which the settings show next time.</summary>
        [Fact]
        public void ATappedTranslationLanguageIsTheTargetOfTranslations()
        {
            SettingDlg settings = OpenSettings();
            try
            {
                settings.OnViewLanguageHandler();
                UIToggle english = ChooseTranslator(settings, "de");
                Assert.Equal("en", english.GetComponent<AllianceLanguageRenderer>().m_Locale);
                Assert.False(english.value);
                Assert.Equal("de", Language.TranslateTarget);
                CloseAll();

                settings = OpenSettings();
                settings.OnViewLanguageHandler();
                Assert.Equal("de", Field<List<UIToggle>>(settings, "translatorToggles").Single(t => t.value).GetComponent<AllianceLanguageRenderer>().m_Locale);
            }
            finally
            {
                ChooseTranslator(settings, "en");
                CloseAll();
            }
            Assert.Equal("en", Language.TranslateTarget);
        }

        /// <summary>Taps a switch of the settings and runs its handler, as the switch's change does.</summary>
        private void Tap(UIToggle toggle, System.Action handler)
        {
            UICamera.Click(toggle.gameObject);
            handler();
        }

        /// <summary>
        /// Common prompts and sound: the sound switch silences the effects (the dock's tap sounds only
        /// while it is on); a setting that needs a restart asks first, and "no" puts the switch back;
        /// the music switch stops and resumes the music.
        /// </summary>
        [Fact]
        public void RestartPromptCanBeDeclinedAndTheSoundSwitchesSilenceTheGame()
        {
            AudioSource music = AudioManager.Instance.GetComponent<AudioSource>();
            BuildingController dock = CitadelSystem.inst.GetBuildingByType("dock");
            GameEngine engine = GameEngine.Instance;
            try
            {
                SettingDlg settings = OpenSettings();
                settings.OnViewSettingHandler();
                Assert.True(settings.sfxOff.value);
                Tap(settings.sfxOff, settings.OnSFXOffHandler);
                Assert.True(SettingManager.Instance.IsSFXOff);
                CloseAll();
                int sources = AudioManager.Instance.GetComponents<AudioSource>().Length;
                UICamera.Click(dock.gameObject);
                Assert.Equal(sources, AudioManager.Instance.GetComponents<AudioSource>().Length);
                BuildingController.UnselectBuilding();
                settings = OpenSettings();
                settings.OnViewSettingHandler();
                Tap(settings.sfxOff, settings.OnSFXOffHandler);
                Assert.False(SettingManager.Instance.IsSFXOff);
                CloseAll();
                UICamera.Click(dock.gameObject);
                Assert.Equal(sources + 1, AudioManager.Instance.GetComponents<AudioSource>().Length);
                BuildingController.UnselectBuilding();

                // The world map (the HUD's world button) plays its music; the track loads in the background.
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => engine.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsReady, 30), game.Log.ToString());
                Assert.True(game.Until(() => music.isPlaying && music.clip != null && music.clip.name == AudioNameConst.BGM_KINGDOM));
                settings = OpenSettings();
                settings.OnViewSettingHandler();
                bool environment = SettingManager.Instance.IsEnvironmentOff;
                Assert.Equal(!environment, settings.environmentOff.value);
                Tap(settings.environmentOff, settings.OnEnvironmentDetails);
                MessageBoxWith2Buttons box = Open<MessageBoxWith2Buttons>();
                Assert.Equal(ScriptLocalization.Get("alliance_confirm_title", true), box.titleLabel.text);
                UICamera.Click(box.noButton.gameObject);
                Assert.Equal(!environment, settings.environmentOff.value);
                Assert.Equal(environment, SettingManager.Instance.IsEnvironmentOff);
                Assert.Null(Object.FindObjectOfType<MessageBoxWith2Buttons>());

                Assert.True(settings.musicOff.value);
                Tap(settings.musicOff, settings.OnMusicOffHandler);
                Assert.True(SettingManager.Instance.IsMusicOff);
                Assert.False(music.isPlaying);
                Tap(settings.musicOff, settings.OnMusicOffHandler);
                Assert.True(music.isPlaying);
            }
            finally
            {
                SettingManager.Instance.IsMusicOff = false;
                SettingManager.Instance.IsSFXOff = false;
                CloseAll();
                BuildingController.UnselectBuilding();
                if (engine.CurrentGameMode == GameEngine.GameMode.PVPMode)
                {
                    UIManager.inst.publicHUD.OnWorldBtnPressed();
                }
                Assert.True(game.Until(() => engine.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady()));
                game.Frames(5);
            }
        }

        /// <summary>
        /// Support: the contact page and the other games open; the community page's button opens its
        /// web page for this player; the city's help board opens the FAQs. The rating entry shows once
        /// the administration switches it on (in the game started after that), and the rating asks the
        /// server for its reward and closes.
        /// </summary>
        [Fact]
        public void SupportPagesOpenAndTheRatingAsksForItsReward()
        {
            JsonObject switches = (JsonObject)game.Server.Handlers.State.Section("init_payload")["func_switch"];
            SettingDlg settings = OpenSettings();
            try
            {
                settings.OnOpenHelpShift();
                SettingContactUsPopup contact = Open<SettingContactUsPopup>();
                contact.OnCloseHandler();
                Assert.Null(Object.FindObjectOfType<SettingContactUsPopup>());

                // The other games: the current channel's row names the games it advertises, one row each.
                settings.OnViewMoreGame();
                MoreGamePopup games = Open<MoreGamePopup>();
                Assert.Equal(new[] { "more_game_puzzle_name", "more_game_farm_name" }, games.grid.GetComponentsInChildren<GameItemRenderer>().Where(r => r.gameObject.activeSelf).Select(r => r.nameLabel.text));
                games.OnCloseButtonClick();

                settings.OnViewCommunity();
                UI.Dialog community = UIManager.inst.GetDlg<UI.Dialog>("Community/CommunityDialog");
                UICamera.Click(community.gameObject);
                WebviewPopup page = Open<WebviewPopup>();
                Assert.True(game.Until(() => !page.loadingtips.gameObject.activeSelf));
                Assert.Equal("https://community.example/?user=" + AccountManager.Instance.IxnelixID, community.GetComponent<WebviewBtnComponent>().urlOther);
                UICamera.Click(page.close.gameObject);
                Assert.Null(Object.FindObjectOfType<WebviewPopup>());

                Assert.False(settings.recommandBt.activeSelf);
                CloseAll();
                // The city's help board opens the help desk's FAQs.
                int faqs = Ixnelix.IxnelixHelpshift.Instance.FAQsShown;
                UICamera.Click(CitadelSystem.inst.GetBuildingByType("help_board").gameObject);
                Assert.Equal(faqs + 1, Ixnelix.IxnelixHelpshift.Instance.FAQsShown);
                Administer("setSwitch", new JsonObject { ["key"] = "show_review_game", ["value"] = "1" });
                Restart();
                settings = OpenSettings();
                Assert.True(settings.recommandBt.activeSelf);
                int before = game.Received("gift:commentReward").Count;
                long speedups = ItemBag.Instance.GetItemCount(20003);
                settings.OnViewRecommand();
                RecommendV2PopUp rate = Open<RecommendV2PopUp>();
                rate.OnDisplay();
                game.Sent("gift:commentReward", before);
                Assert.Null(Object.FindObjectOfType<RecommendV2PopUp>());
                // The rating's reward, an hour's speed-up, joins the bag.
                Assert.Equal(speedups + 1, ItemBag.Instance.GetItemCount(20003));
            }
            finally
            {
                CloseAll();
                if (switches["show_review_game"].ToString() == "1")
                {
                    Administer("setSwitch", new JsonObject { ["key"] = "show_review_game", ["value"] = "0" });
                    Restart();
                }
            }
        }

        /// <summary>
        /// A new player's start: the server chose the opening cinematic for the player, so a device
        /// that has not shown it plays it over the hidden loading screen, with its music and skip
        /// button, and the loading waits; skipped, it is marked seen and the loading goes on into the
        /// city. There the new-player tutorial points at the buildings to tap one after another and
        /// tells the server each point reached. A later start goes straight on, without either.
        /// </summary>
        [Fact]
        public void ANewPlayersStartPlaysTheOpeningCinematicAndGuidesTheFirstTaps()
        {
            JsonObject login = game.Server.Handlers.State.Section("init_payload");
            JsonObject tutorials = (JsonObject)login["tutorial"];
            try
            {
                login["open_gambit"] = 1;
                tutorials.Remove(TutorialManager.MAIN_TUTORIAL);
                // A device that has not shown the cinematic.
                PlayerPrefsEx.DeleteKey(OpeningCinematicManager.ockey);
                GameEngine engine = GameEngine.Instance;
                engine.MarkRestartGame(GameEngine.LoadMode.Lite);
                Assert.True(game.Until(() => Object.FindObjectOfType<OpeningSkip>() != null && !UIManager.inst.splashScreen.gameObject.activeSelf, 60), game.Log.ToString());
                OpeningCinematicManager cinematic = OpeningCinematicManager.Instance;
                Assert.True(cinematic.IsRunning);
                Assert.NotNull(cinematic.board);
                Assert.Equal(AudioNameConst.BGM_LOADING, AudioManager.Instance.GetComponent<AudioSource>().clip.name);
                game.Frames(30);
                Assert.False(GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady());

                int points = game.Received("Player:setTutorial").Count;
                UICamera.Click(Object.FindObjectOfType<OpeningSkip>().gameObject);
                AwaitRestart(engine);
                // The skip took the cinematic's panel away, not the loading screen.
                Assert.True(UIManager.inst.splashScreen != null);
                Assert.False(cinematic.IsRunning);
                Assert.Equal(1, PlayerPrefsEx.GetInt(OpeningCinematicManager.ockey));
                Assert.Null(Object.FindObjectOfType<OpeningCinematicController>());

                Assert.True(TutorialManager.Instance.IsRunning);
                foreach (string type in new[] { "stronghold", "barracks" })
                {
                    BuildingController building = CitadelSystem.inst.GetBuildingByType(type);
                    Assert.True(game.Until(() => building.transform.Find("LinkerHint") != null), type);
                    UICamera.Click(building.gameObject);
                }
                Assert.True(game.Until(() => game.Received("Player:setTutorial").Count == points + 3));
                Assert.Equal(new[] { "tap_stronghold", "tap_barracks", NewTutorial.FINISHED }, game.Received("Player:setTutorial").Skip(points).Select(a => a["point"].ToString()));
                Assert.False(TutorialManager.Instance.IsRunning);

                Restart();
                Assert.Null(Object.FindObjectOfType<OpeningCinematicController>());
                Assert.False(TutorialManager.Instance.IsRunning);
            }
            finally
            {
                login["open_gambit"] = 0;
                tutorials[TutorialManager.MAIN_TUTORIAL] = NewTutorial.FINISHED;
                BuildingController.UnselectBuilding();
                CloseAll();
            }
        }

        /// <summary>The go-to of a quest in the quest screen points at the building the quest is about.</summary>
        [Fact]
        public void AQuestsGoToPointsAtItsBuilding()
        {
            // After ten idle seconds (as a test before may leave) the HUD's group quest button points
            // at itself for three; the go-to starts once that pointer is gone.
            Assert.True(game.Until(() => !LinkerHub.Instance.IsRunning()));
            UIManager.inst.publicHUD.OnQuestBtnPressed();
            QuestDlg quests = UIManager.inst.GetDlg<QuestDlg>("QuestDlg");
            try
            {
                QuestItemRenderer barracksQuest = quests.commonQuests.First(r => r.questName.text == ScriptLocalization.Get("quest_barracks_2_name", true));
                barracksQuest.OnGoToButtonPress();
                Assert.False(UIManager.inst.IsDlgExist("QuestDlg"));
                BuildingController barracks = CitadelSystem.inst.GetBuildingByType("barracks");
                Assert.NotNull(barracks.transform.Find("LinkerHint"));
                UICamera.Click(barracks.gameObject);
                Assert.False(LinkerHub.Instance.IsRunning());
            }
            finally
            {
                BuildingController.UnselectBuilding();
                CloseAll();
            }
        }
    }
}
