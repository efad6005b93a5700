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
    /// The session and platform jobs of jobs.md: 3 network, 4 game modes and restart, 5 timers,
    /// 6 notifications, 7 payment, 8 accounts, 9 account move, 10 verification (issue 10's request
    /// check), 11 localization, 12 platform switches, 13 common UI and sound (issue 7's dialog and
    /// popup check), 143 settings, 144 support, 145 gift codes, 146 the opening cinematic (jobs 1
    /// and 2, boot and login, are the fixture's boot and BootTests).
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

        /// <summary>The settings, as the profile's settings button opens them.</summary>
        private SettingDlg OpenSettings()
        {
            UIManager.inst.OpenDlg("SystemSettingDlg", new SettingDlg.Parameter { iOSExchangeSwitch = false });
            game.Frames(2);
            SettingDlg settings = UIManager.inst.GetDlg<SettingDlg>("SystemSettingDlg");
            Assert.NotNull(settings);
            return settings;
        }

        private static void CloseAll()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }

        /// <summary>Steps the game until a new engine (of a restart) has the city up and ready.</summary>
        private void AwaitRestart(GameEngine engine)
        {
            // As long as the fixture's first boot may take on a loaded machine.
            Assert.True(game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine
                && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady(), 180), game.Log.ToString());
            game.Frames(5);
        }

        [Fact]
        public void ModeSetterGoesToTheWorldAndBackAndARestartBootsIntoTheCityAgain()
        {
            GameEngine engine = GameEngine.Instance;
            engine.CurrentGameMode = GameEngine.GameMode.PVPMode;
            Assert.True(game.Until(() => engine.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsReady), game.Log.ToString());
            Assert.True(UIManager.inst.timerHUD.Display);
            engine.CurrentGameMode = GameEngine.GameMode.CityMode;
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

            // The job timers tick in the restarted game too.
            DBManager.inst.ReciveDatas(new Hashtable { { "set", new Hashtable { { "job", new ArrayList { JobRow(990101, NetServerTime.inst.ServerTimestamp + 1) } } } } }, 0);
            bool finished = false;
            JobManager.Instance.GetJob(990101).OnFinished = () => finished = true;
            Assert.True(game.Until(() => finished, 5));
            DBManager.inst.ReciveDatas(new Hashtable { { "del", new Hashtable { { "job", new ArrayList { JobRemoval(990101) } } } } }, 0);
        }

        /// <summary>Issue 7: a dialog and a popup of the code open with their openers' parameters, show them and close.</summary>
        [Fact]
        public void DialogAndPopupOpenWithTheirParametersShowThemAndClose()
        {
            bool popupsClear = UIManager.inst.IsPopupClear;
            int dialogs = UIManager.inst.dialogStackCount;
            SettingDlg settings = OpenSettings();
            Assert.Equal(dialogs + 1, UIManager.inst.dialogStackCount);
            settings.OnTermsOfService();
            TermsOfServiceDialog terms = UIManager.inst.GetDlg<TermsOfServiceDialog>(TermsOfServiceDialog.Dialog_Type);
            Assert.True(UIManager.inst.IsTheCurrentDialog(TermsOfServiceDialog.Dialog_Type));
            Assert.Equal(Utils.XLAT("settings_uppercase_terms_of_service"), terms.titleLabel.text);
            Assert.Contains(terms.table.GetComponentsInChildren<UILabel>(), l => l.text.StartsWith(Utils.XLAT("settings_terms_of_service_description")));
            UIManager.inst.BackToPreDlg();
            Assert.True(UIManager.inst.IsTheCurrentDialog("SystemSettingDlg"));
            Assert.True(settings.gameObject.activeSelf);
            Assert.False(terms.gameObject.activeSelf);

            // The login's policy notice, as the login opens it, and its terms page.
            Hashtable policies = new Hashtable { { "euro", new Hashtable { { "title", "policy_euro_title" }, { "body", "policy_euro_body" } } } };
            NoticePopup notice = (NoticePopup)UIManager.inst.OpenPopup("NoticePopup", new NoticePopup.Parameter { ht = policies });
            Assert.Equal("policy_euro_title", notice.title.text);
            Assert.Equal("policy_euro_body", notice.content.text);
            notice.OnFuwuHandler();
            HelpPopup help = Open<HelpPopup>();
            Assert.True(UIManager.inst.IsTopPopup(help.ID));
            Assert.Contains(help.GetComponentsInChildren<UILabel>(), l => l.text == Utils.XLAT("help_service_announcement_title"));
            help.OnCloseClick();
            Assert.True(UIManager.inst.IsTopPopup(notice.ID));
            UIManager.inst.ClosePopup(notice.ID);
            UIManager.inst.BackToPreDlg();
            Assert.Equal(popupsClear, UIManager.inst.IsPopupClear);
            Assert.Equal(dialogs, UIManager.inst.dialogStackCount);
        }

        /// <summary>
        /// Issue 10 and the verification job: the server holds the player suspect (its "suspect" row,
        /// as a server message brings it); once the loading screen is gone the phone verification
        /// opens; the texted code's request goes through RequestManager and its reply's "set" row
        /// lands in DBManager; a wrong code is refused, the right one clears the row.
        /// </summary>
        [Fact]
        public void PhoneVerificationSendsTheCodeAndTheRepliesLandInTheDatabase()
        {
            long uid = PlayerData.inst.uid;
            DBManager.inst.ReciveDatas(new Hashtable { { "set", new Hashtable { { "suspect", new ArrayList { new Hashtable { { "uid", uid }, { "csc", "49" } } } } } } }, 0);
            OfflineVerificationPayload.Instance.Dispose();
            OfflineVerificationPayload.Instance.ShowVerification();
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
                DBManager.inst.ReciveDatas(new Hashtable { { "del", new Hashtable { { "suspect", new ArrayList { new Hashtable { { "uid", uid } } } } } } }, 0);
                UIManager.inst.CloseAllPopup();
            }
        }

        /// <summary>A research job of the player as the server's "job" rows carry it, started 10 s ago.</summary>
        private static Hashtable JobRow(long id, int end)
        {
            return new Hashtable { { "job_id", id }, { "uid", PlayerData.inst.uid }, { "event_type", (int)JobEvent.JOB_RESEARCH }, { "time_start", NetServerTime.inst.ServerTimestamp - 10 }, { "time_end", end }, { "trace", new Hashtable() } };
        }

        private static Hashtable JobRemoval(long id)
        {
            return new Hashtable { { "job_id", id.ToString() }, { "uid", PlayerData.inst.uid.ToString() } };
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
                settings.equipmentOn.value = !on;
                settings.OnShowEquipment();
                JsonObject args = game.Sent("Player:setSetting", before);
                Assert.Equal(on ? "0" : "1", args["setting"]["1"].ToString());
                Assert.Equal(!on, PlayerData.inst.userData.IsSettingOn(1));

                // Back in step with the stored value, the handler sends nothing.
                settings.OnShowEquipment();
                game.Frames(5);
                Assert.Equal(before + 1, game.Received("Player:setSetting").Count);
                settings.equipmentOn.value = on;
                settings.OnShowEquipment();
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
                    UIManager.inst.HideSystemBlocker("CommonBlocker");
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

        /// <summary>A store purchase asks the server for an order, then the store, which never takes payment here: the unpaid branch ends the purchase.</summary>
        [Fact]
        public void PurchaseCreatesAnOrderAndEndsUnpaid()
        {
            long gold = PlayerData.inst.userData.currency.gold;
            int orders = game.Received("player:validateAndCreateOrder").Count;
            int refetches = game.Received("Player:getIapPackage").Count;
            bool finished = false;
            IAPStorePackagePayload.Instance.BuyProduct("com.game.gold.499", "301", "7", () => finished = true);
            JsonObject args = game.Sent("player:validateAndCreateOrder", orders);
            Assert.Equal("301", args["package_id"].ToString());
            Assert.Equal("7", args["group_id"].ToString());
            Assert.True(finished);
            Assert.Null(GameObject.Find("ManualBlocker"));
            Assert.All(game.Server.Handlers.State.Section("orders").Select(o => o.Value), o => Assert.False((bool)o["paid"]));
            // A second later the store's offers are fetched again, still unpaid.
            game.Sent("Player:getIapPackage", refetches);
            Assert.Equal(gold, PlayerData.inst.userData.currency.gold);
            Assert.False(PaymentManager.Instance.IsPaidUser);
        }

        /// <summary>Requests go out one at a time in order; an action error reaches its callback with its number and shows the error box; a malformed action is not sent.</summary>
        [Fact]
        public void RequestsGoOutInOrderAndAnActionErrorReachesItsCallback()
        {
            List<string> replies = new List<string>();
            bool on = PlayerData.inst.userData.IsSettingOn(1);
            int sent = game.Server.Handlers.Received().Count;
            RequestManager.inst.SendRequest("Player:setSetting", new Hashtable { { "setting", new Hashtable { { "1", on ? 0 : 1 } } } }, (ret, data) => replies.Add("setting " + ret));
            RequestManager.inst.SendRequest("player:exchangeCode", new Hashtable { { "code", "NOPE" } }, (ret, data) => replies.Add("code " + ret + " " + ((Hashtable)data)["errno"]));
            RequestManager.inst.SendRequest("notAnAction", null, (ret, data) => replies.Add("malformed"));
            Assert.True(game.Until(() => replies.Count >= 2));
            game.Frames(5);
            Assert.Equal(new[] { "setting True", "code False 1100030" }, replies);
            string[] actions = game.Server.Handlers.Received().Skip(sent).Select(r => r.Key).ToArray();
            Assert.Equal(new[] { "Player:setSetting", "player:exchangeCode" }, actions.Where(k => k == "Player:setSetting" || k == "player:exchangeCode").ToArray());
            Assert.DoesNotContain("notAnAction", actions);
            Assert.Equal(!on, PlayerData.inst.userData.IsSettingOn(1));
            Assert.True(UIManager.inst.GetBlocker("CommonBlocker").activeSelf);
            UIManager.inst.HideSystemBlocker("CommonBlocker");
            RequestManager.inst.SendRequest("Player:setSetting", new Hashtable { { "setting", new Hashtable { { "1", on ? 1 : 0 } } } }, (ret, data) => replies.Add("restored " + ret));
            Assert.True(game.Until(() => replies.Count == 3));
            Assert.Equal(on, PlayerData.inst.userData.IsSettingOn(1));
        }

        /// <summary>
        /// A job the server reports counts down to its end and reports its finish once; a later
        /// report of the same job resets its timer; the server's removal takes it away, and the
        /// removal of a job of this player the client never had is reported as an error. Jobs
        /// that are not on the map stay out of the timer list.
        /// </summary>
        [Fact]
        public void ServerJobsCountDownFinishOnceAndGoWhenTheServerRemovesThem()
        {
            int now = NetServerTime.inst.ServerTimestamp;
            List<long> errors = new List<long>();
            System.Action<long, JobError> onError = (id, error) => errors.Add(id);
            JobManager.Instance.OnJobError += onError;
            DBManager.inst.ReciveDatas(new Hashtable { { "set", new Hashtable { { "job", new ArrayList { JobRow(990001, now + 2) } } } } }, 0);
            try
            {
                JobHandle job = JobManager.Instance.GetJob(990001);
                Assert.Equal(JobEvent.JOB_RESEARCH, job.GetJobEvent());
                Assert.InRange(job.LeftTime(), 1, 2);
                Assert.DoesNotContain(UIManager.inst.timerHUD.GetComponentsInChildren<TimerRenderer>(true), r => r.Job != null && r.Job.GetJobID() == 990001);
                int finished = 0;
                job.OnFinished = () => finished++;
                Assert.True(game.Until(() => finished > 0, 5));
                Assert.True(job.IsFinished());
                game.Frames(60);
                Assert.Equal(1, finished);

                DBManager.inst.ReciveDatas(new Hashtable { { "set", new Hashtable { { "job", new ArrayList { JobRow(990001, now + 100) } } } } }, 0);
                Assert.Same(job.weakPtr, JobManager.Instance.GetJob(990001).weakPtr);
                Assert.False(job.IsFinished());
                long left = now + 100 - NetServerTime.inst.ServerTimestamp;
                Assert.InRange(job.LeftTime(), left - 1, left);
            }
            finally
            {
                DBManager.inst.ReciveDatas(new Hashtable { { "del", new Hashtable { { "job", new ArrayList { JobRemoval(990001) } } } } }, 0);
            }
            Assert.Null(JobManager.Instance.GetJob(990001));
            DBManager.inst.ReciveDatas(new Hashtable { { "del", new Hashtable { { "job", new ArrayList { JobRemoval(990001), JobRemoval(990002) } } } } }, 0);
            JobManager.Instance.OnJobError -= onError;
            Assert.Equal(new long[] { 990002 }, errors);
        }

        /// <summary>The notification settings list every kind; a tap switches one off for this player, and the list shows it so next time.</summary>
        [Fact]
        public void NotificationSettingsSwitchAKindOffAndKeepIt()
        {
            SettingDlg settings = OpenSettings();
            try
            {
                settings.OnViewNotificationHandler();
                NotificationSettingPopup popup = Open<NotificationSettingPopup>();
                NotificationSettingItem[] rows = popup.grid.GetComponentsInChildren<NotificationSettingItem>().Where(r => r.gameObject.activeSelf).ToArray();
                Assert.Equal(10, rows.Length);
                NotificationSettingItem war = rows[0];
                Assert.Equal(ScriptLocalization.Get("notification_war_title", true), war.title.text);
                Assert.True(war.Selected);
                war.OnClickHandler();
                Assert.False(NotificationManager.Instance.IsOpen((int)NotificationType.EWar));
                Assert.True(NotificationManager.Instance.IsOpen((int)NotificationType.EMail));
                popup.OnCloseHandler();

                settings.OnViewNotificationHandler();
                popup = Open<NotificationSettingPopup>();
                war = popup.grid.GetComponentsInChildren<NotificationSettingItem>().First(r => r.gameObject.activeSelf);
                Assert.False(war.Selected);
                war.OnClickHandler();
                Assert.True(NotificationManager.Instance.IsOpen((int)NotificationType.EWar));
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>The account screen lists the accounts the server has bound; the last one may not be unbound, and binding another goes to the platform, which refuses here.</summary>
        [Fact]
        public void AccountScreenListsTheBoundAccountsAndBindingGoesToThePlatform()
        {
            JsonObject accounts = game.Server.Handlers.State.Section("accounts");
            accounts["list"] = new JsonArray(new JsonObject { ["name"] = "lord.facebook", ["type"] = "facebook", ["mtime"] = "1700000000" });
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
                accounts["list"] = new JsonArray();
                AccountManager.Instance.ClearAccounts();
                CloseAll();
            }
        }

        /// <summary>
        /// The migrate mail's start button puts this account's code on the clipboard; a device that
        /// starts with it shows whose account it is, and the move restarts the game into it. An
        /// unknown code shows no account and may not be moved.
        /// </summary>
        [Fact]
        public void MigrateCodeShowsTheAccountAndTheMoveRestartsIntoIt()
        {
            try
            {
                UniCopipe.Value = "CODE_NOSUCH";
                int infos = game.Received("Player:getMigrateAccountInfo").Count;
                AccountMovePayload.Instance.ShowAccountMove();
                AccountMovePopup popup = Open<AccountMovePopup>();
                Assert.Equal("NOSUCH", game.Sent("Player:getMigrateAccountInfo", infos)["code"].ToString());
                Assert.Equal(string.Empty, Field<UILabel>(popup, "_labelPlayerName").text);
                Assert.False(Field<UIButton>(popup, "_buttonMove").isEnabled);
                UIManager.inst.ClosePopup(popup.ID);

                bool? generated = null;
                int codes = game.Received("Player:generateMigrateCode").Count;
                AccountMovePayload.Instance.SyncAccountMigrateCode((ret, data) => generated = ret);
                game.Sent("Player:generateMigrateCode", codes);
                Assert.True(generated);
                string code = game.Server.Handlers.State.Section("migrate")["code"].ToString();
                Assert.Equal("CODE_" + code, UniCopipe.Value);

                AccountMovePayload.Instance.ShowAccountMove();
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
                Assert.Null(game.Server.Handlers.State.Section("migrate")["code"]);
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
            current.Set(false);
            chosen.Set(true);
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

        /// <summary>
        /// Common prompts and sound: a setting that needs a restart asks first, and "no" puts the
        /// switch back; the music switch stops and resumes the music, the sound switch silences
        /// the effects.
        /// </summary>
        [Fact]
        public void RestartPromptCanBeDeclinedAndTheSoundSwitchesSilenceTheGame()
        {
            AudioSource music = AudioManager.Instance.GetComponent<AudioSource>();
            // The track loads in the background; until then the one playing before goes on.
            SettingManager.Instance.IsMusicOff = false;
            SettingManager.Instance.IsSFXOff = false;
            AudioManager.Instance.PlayBGM(AudioNameConst.BGM_KINGDOM);
            Assert.True(game.Until(() => music.isPlaying && music.clip != null && music.clip.name == AudioNameConst.BGM_KINGDOM));
            SettingDlg settings = OpenSettings();
            try
            {
                settings.OnViewSettingHandler();
                bool environment = SettingManager.Instance.IsEnvironmentOff;
                settings.environmentOff.value = environment;
                settings.OnEnvironmentDetails();
                MessageBoxWith2Buttons box = Open<MessageBoxWith2Buttons>();
                Assert.Equal(ScriptLocalization.Get("alliance_confirm_title", true), box.titleLabel.text);
                UICamera.Click(box.noButton.gameObject);
                Assert.Equal(!environment, settings.environmentOff.value);
                Assert.Equal(environment, SettingManager.Instance.IsEnvironmentOff);
                Assert.Null(Object.FindObjectOfType<MessageBoxWith2Buttons>());

                settings.musicOff.value = false;
                settings.OnMusicOffHandler();
                Assert.True(SettingManager.Instance.IsMusicOff);
                Assert.False(music.isPlaying);
                settings.musicOff.value = true;
                settings.OnMusicOffHandler();
                Assert.True(music.isPlaying);

                int sources = AudioManager.Instance.GetComponents<AudioSource>().Length;
                settings.sfxOff.value = false;
                settings.OnSFXOffHandler();
                AudioManager.Instance.PlaySound(AudioNameConst.SFX_UI_CLICK);
                Assert.Equal(sources, AudioManager.Instance.GetComponents<AudioSource>().Length);
                settings.sfxOff.value = true;
                settings.OnSFXOffHandler();
                AudioManager.Instance.PlaySound(AudioNameConst.SFX_UI_CLICK);
                Assert.Equal(sources + 1, AudioManager.Instance.GetComponents<AudioSource>().Length);
            }
            finally
            {
                SettingManager.Instance.IsMusicOff = false;
                SettingManager.Instance.IsSFXOff = false;
                CloseAll();
            }
        }

        /// <summary>Support: the contact page opens; the rating prompt, once accepted, asks the server for the review reward and closes.</summary>
        [Fact]
        public void SupportPagesOpenAndTheRatingAsksForItsReward()
        {
            SettingDlg settings = OpenSettings();
            try
            {
                settings.OnOpenHelpShift();
                SettingContactUsPopup contact = Open<SettingContactUsPopup>();
                contact.OnCloseHandler();
                Assert.Null(Object.FindObjectOfType<SettingContactUsPopup>());

                settings.OnViewMoreGame();
                Open<MoreGamePopup>().OnCloseButtonClick();

                int before = game.Received("gift:commentReward").Count;
                settings.OnViewRecommand();
                RecommendV2PopUp rate = Open<RecommendV2PopUp>();
                rate.OnDisplay();
                game.Sent("gift:commentReward", before);
                Assert.Null(Object.FindObjectOfType<RecommendV2PopUp>());
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>
        /// The opening cinematic plays once: a first start shows it over the hidden loading screen
        /// with its music and skip button; its end marks it seen and hands back to the loading
        /// screen, so a later start goes straight on.
        /// </summary>
        [Fact]
        public void OpeningCinematicPlaysOnceAndHandsBackToTheLoadingScreen()
        {
            GameObject splash = UIManager.inst.splashScreen.gameObject;
            AudioClip music = AudioManager.Instance.GetComponent<AudioSource>().clip;
            OpeningCinematicManager cinematic = new GameObject("OpeningCinematicManager").AddComponent<OpeningCinematicManager>();
            int ended = 0;
            cinematic.onOpeningCinematicTerminate = () => ended++;
            try
            {
                PlayerPrefsEx.DeleteKey(OpeningCinematicManager.ockey);
                splash.SetActive(true);
                cinematic.Startup();
                Assert.True(game.Until(() => cinematic.board != null && !splash.activeSelf && Object.FindObjectOfType<OpeningSkip>() != null));
                Assert.True(cinematic.IsRunning);
                Assert.Equal(AudioNameConst.BGM_LOADING, AudioManager.Instance.GetComponent<AudioSource>().clip.name);

                cinematic.Terminate();
                game.Frames(2);
                Assert.Equal(1, ended);
                Assert.False(cinematic.IsRunning);
                Assert.True(splash.activeSelf);
                Assert.Null(Object.FindObjectOfType<OpeningCinematicController>());
                Assert.Equal(1, PlayerPrefsEx.GetInt(OpeningCinematicManager.ockey));

                cinematic.Startup();
                Assert.Equal(2, ended);
                game.Frames(2);
                Assert.Null(Object.FindObjectOfType<OpeningCinematicController>());
            }
            finally
            {
                splash.SetActive(false);
                Transform introduce = UIManager.inst.ui2DCamera.transform.Find("Introduce");
                if (introduce != null)
                {
                    Object.Destroy(introduce.gameObject);
                }
                Object.Destroy(cinematic.gameObject);
                if (music != null)
                {
                    // The music of before, in place of the cinematic's.
                    AudioManager.Instance.PlayBGM(music.name);
                }
                game.Frames(1);
            }
        }
    }
}
