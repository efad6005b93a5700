/*
 * Drives the running game through its UI to test kingdom features against the fixture's scripted
 * server. Covers kingdom titles, king's gifts, king skills, the king's chamber and its settings,
 * the treasury, the kingdom task, and moving to another kingdom and back. Each test starts from a
 * fresh game and usually crowns the player through the server's throne war first. It then clicks
 * dialogs and checks three things: the request the client sent, the client's DB, and sometimes the
 * server's own state. Errors logged by Unity are collected and asserted empty, and each finally
 * block closes what the test opened, returns to city mode and removes the king, so the next test
 * in the shared fixture starts clean.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// World jobs: the kingdom task chain, the king's kingdom: from the king's chamber its
    /// treasury and tax log, settings and king skills (cast on a city the king taps on the map), and from a player's
    /// profile the titles and gifts the king gives him; and the move to another kingdom and back.
    /// </summary>
    [Collection("Game")]
    public class WorldKingdomTests : System.IDisposable
    {
        /// <summary>
        /// Shared fixture for the "Game" collection: it steps frames, waits on conditions and
        /// records the requests the scripted server receives.
        /// </summary>
        private readonly GameFixture game;
        /// <summary>
        /// Collects the text and stack of every error or exception Unity logs during one test.
        /// Tests assert it holds no "Exception" and use it as their failure message.
        /// </summary>
        private readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

        /// <summary>
        /// Each test gets a new instance, so the game is reset and the log handler hooked per test,
        /// and the handler is unhooked again in Dispose.
        /// </summary>
        public WorldKingdomTests(GameFixture game)
        {
            this.game = game;
            // Resets the game before anything is clicked, so no state from an earlier test leaks
            // in.
            game.Fresh();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
        }

        /// <summary>
        /// Warnings and plain logs are ignored; only the Error and Exception types feed the buffer.
        /// </summary>
        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                errors.AppendLine(condition).AppendLine(stackTrace);
            }
        }

        /// <summary>
        /// Reads a JSON value as a long through its text, so a number and a numeric string both
        /// parse. A missing key yields a null node, and ToString on it throws, which fails the
        /// test.
        /// </summary>
        private static long Number(JsonNode node)
        {
            return long.Parse(node.ToString());
        }

        /// <summary>The event centre, from its building (which loads the event list first).</summary>
        private ActivityMainDlg OpenEventCentre()
        {
            // The click alone only starts loading the list, so the dialog is polled for until it
            // appears.
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("event_center").gameObject);
            ActivityMainDlg centre = null;
            // The lambda assigns the dialog as it polls, so the value found is the one returned.
            // On timeout the collected errors become the failure message.
            Assert.True(game.Until(() => (centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg")) != null), errors.ToString());
            return centre;
        }

        /// <summary>The king's chamber, from the embassy's circle.</summary>
        private static HallOfKingDlg OpenKingsChamber()
        {
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("embassy").gameObject);
            // Searches inactive children too, then keeps only the active button whose parameters
            // carry the chamber title. First throws if the embassy's circle shows no such button.
            UICamera.Click(CityTouchCircle.Instance.GetComponentsInChildren<CityTouchCircleBtn>(true).First(b => b.mPara != null && b.mPara.titleid == "id_kings_chamber" && b.gameObject.activeInHierarchy).gameObject);
            return UIManager.inst.GetDlg<HallOfKingDlg>("HallOfKing/HallOfKingDlg");
        }

        /// <summary>The world map, from the HUD's world button.</summary>
        private void EnterMap()
        {
            // The world button toggles between modes, so the test must start in city mode to reach
            // the map.
            Assert.Equal(GameEngine.GameMode.CityMode, GameEngine.Instance.CurrentGameMode);
            game.Frames(5);
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            // Waits up to 30 for the PVP map to be both available and ready. On failure the
            // message lists the mode, the count of map block requests, whether map data loaded,
            // the last eight handler keys (most recent first) and the errors.
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady, 30),
                GameEngine.Instance.CurrentGameMode + " " + game.Received("Map:enterKingdomBlock").Count + " " + PVPMapData.MapData.IsLoaded + " " + string.Join(",", game.Server.Handlers.Received().Select(r => r.Key).Reverse().Take(8)) + errors);
        }

        private void LeaveMap()
        {
            // Popups and the kingdom circle are closed first so the HUD's world button is
            // reachable. Pressing it again leaves the map for the city.
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseKingdomTouchCircle();
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
            game.Frames(5);
        }

        /// <summary>The rival's profile, from the throne's tower he holds on the map.</summary>
        private PlayerProfileDlgDetail RivalsProfile()
        {
            EnterMap();
            // Taps the throne's tower tile in kingdom 1; its mini info popup opens the holder's
            // profile.
            PVPSystem.Instance.Map.OnTileClicked(new Coordinate(1, 110, 186));
            UIManager.inst.GetDlg<PopupTileInfoMiniWonder>("PopupTileInfoMiniWonder").OnProfile();
            return UIManager.inst.GetDlg<PlayerProfileDlgDetail>("PlayerProfile/PlayerProfileDlgDetail");
        }

        /// <summary>
        /// The throne's war of kingdom 1 ends with the player as its king (or starts again, with no king):
        /// the server's rows reach the game with its next reply (here the load of the alliance list the
        /// HUD's alliance button opens).
        /// </summary>
        private void Crown(bool king)
        {
            // With king set, the war is "protected" and held by the player's uid; otherwise it is
            // "fighting" with uid 0.
            game.Server.Handlers.ThroneWar(1, king ? "protected" : "fighting", king ? PlayerData.inst.uid : 0);
            // Any reply carries the new rows, so opening the alliance screen is only a way to
            // trigger one round trip.
            UIManager.inst.publicHUD.OnAllianceBtnPressed();
            // The condition is "the row's king is the player" equal to king. If row 1 is missing,
            // the null-conditional gives false, so uncrowning passes without a row while crowning
            // keeps waiting.
            Assert.True(game.Until(() => (DB.DBManager.inst.DB_Wonder.Get(1)?.KING_UID == PlayerData.inst.uid) == king), errors.ToString());
            UIManager.inst.CloseDlg();
        }

        [Fact]
        public void TheKingAppointsATitleToAPlayerOfTheKingdomAndTakesItBack()
        {
            Crown(true);
            try
            {
                // The player must be king for the profile to offer title appointment.
                RivalsProfile().OnAppointTitleClicked();
                KingdomTitleDlg dialog = UIManager.inst.GetDlg<KingdomTitleDlg>("Wonder/KingdomTitleDlg");
                // Single fails unless the title dialog offers exactly one title slot.
                KingdomTitleSlotRenderer slot = dialog.grid.GetComponentsInChildren<KingdomTitleSlotRenderer>().Single();
                slot.OnTitlePressed();
                KingdomTitleInfoPopup popup = Object.FindObjectOfType<KingdomTitleInfoPopup>();
                // The popup shows its appoint button only to a king; it must be active before it
                // is pressed.
                Assert.True(popup.appointTitleButton.gameObject.activeSelf);
                // The request count is taken before the press, so Sent looks only at the request
                // the press causes.
                int before = game.Received("wonder:appointTitle").Count;
                popup.OnNominatePressed();
                JsonObject appoint = game.Sent("wonder:appointTitle", before);
                // The press must name title 2 and the target uid 1003 in one request.
                Assert.Equal(new long[] { 2, 1003 }, new[] { Number(appoint["title_id"]), Number(appoint["target_uid"]) });
                WonderTitleInfo title = ConfigManager.inst.DB_WonderTitle.Get("2");
                // The client's title config records the nomination and the nominee's name from the
                // server's reply.
                Assert.True(title.IsNominated);
                Assert.Equal("Rival Lord", title.NominatedUser.UserName);

                // Tapped again, the title is taken back (after its confirmation) and stands vacant.
                slot.OnTitlePressed();
                before = game.Received("wonder:appointTitle").Count;
                // Tapping the held slot again opens a confirmation box; the last active one is the
                // newest, and its left button confirms the revoke.
                Object.FindObjectsOfType<ChooseConfirmationBox>().Last(b => b.gameObject.activeInHierarchy).OnLeftButtonPressed();
                // A revoke is the same appoint request with target uid 0, after which title 2 is
                // no longer nominated.
                Assert.Equal(0, Number(game.Sent("wonder:appointTitle", before)["target_uid"]));
                Assert.False(ConfigManager.inst.DB_WonderTitle.Get("2").IsNominated);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                // Runs even when an assertion fails: popups and the stacked dialogs are closed
                // before leaving the map and uncrowning.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                LeaveMap();
                Crown(false);
                game.Frames(2);
            }
        }

        [Fact]
        public void TheKingSendsAGiftPackageWithinItsQuotaAndTheLogListsIt()
        {
            Crown(true);
            // The quota request fires as the gift dialog opens, so its count is taken before the
            // profile button is pressed.
            int loads = game.Received("wonder:getKingGiftSentAmount").Count;
            try
            {
                RivalsProfile().OnSendKingsGiftClicked();
                WonderGiftDlg dialog = UIManager.inst.GetDlg<WonderGiftDlg>("Wonder/WonderGiftDlg");
                // The quota load is keyed by world 1, the kingdom the player rules.
                Assert.Equal(1, Number(game.Sent("wonder:getKingGiftSentAmount", loads)["world_id"]));
                WonderGiftItem gift = dialog.GetComponentsInChildren<WonderGiftItem>().Single();
                UILabel count = gift.GetComponentsInChildren<UILabel>(true).Single(l => l.name == "m_labelGiftCount");
                GameObject send = gift.GetComponentsInChildren<UIButton>(true).Single(b => b.name == "m_buttonSend").gameObject;
                // The label reads remaining over total; 2/2 means nothing sent yet and the send
                // button is shown.
                Assert.EndsWith("2/2", count.text);
                Assert.True(send.activeSelf);

                // Sent twice at once, the quota is used up.
                int before = game.Received("wonder:sendKingGiftPackage").Count;
                gift.onButtonSendClicked();
                gift.onButtonSendClicked();
                // Two presses make two requests. Reading at before + 1 checks the second one,
                // which must still carry target 1003 and package 1.
                JsonObject sent = game.Sent("wonder:sendKingGiftPackage", before + 1);
                Assert.Equal(new long[] { 1003, 1 }, new[] { Number(sent["target_uid"]), Number(sent["package_id"]) });
                // After both sends the remaining count is 0, giving "0/2".
                Assert.EndsWith("0/2", count.text);

                // The gift log lists each.
                int logs = game.Received("wonder:loadKingGiftLog").Count;
                dialog.OnButtonGiftLogClicked();
                // Waits for the log request so the popup has its rows before they are counted.
                game.Sent("wonder:loadKingGiftLog", logs);
                WonderGiftHistoryPopup log = Object.FindObjectOfType<WonderGiftHistoryPopup>();
                // One history row is expected for each of the two sends.
                Assert.Equal(2, log.GetComponentsInChildren<WonderGiftHistoryItem>().Length);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                LeaveMap();
                Crown(false);
                game.Frames(2);
            }
        }

        [Fact]
        public void TheKingsSkillBansAPlayersTroopsAndMarksHisCity()
        {
            Crown(true);
            // A few frames let the city settle after the crowning before the chamber is opened.
            game.Frames(5);
            try
            {
                // The king's chamber lists the king's skills; the one chosen is cast on the city the king
                // then taps on the map.
                KingSkillInfo skill = ConfigManager.inst.DB_KingSkill.GetByType(KingSkillType.SendTroopForbidden);
                HallOfKingDlg chamber = OpenKingsChamber();
                // Choosing a skill switches to the map, which must be ready before it can take a
                // target.
                UICamera.Click(chamber.GetComponentsInChildren<UIButton>(true).Single(b => b.name == skill.ID).gameObject);
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady));
                // SingleSpell mode means the map's next tile tap picks the skill's target instead
                // of opening the tile menu.
                Assert.Equal(PVPMap.Mode.SingleSpell, PVPSystem.Instance.Map.CurrentMode);
                PVPSystem.Instance.Map.GotoLocation(new Coordinate(1, 120, 220));
                // GotoLocation only starts loading that area; the tile is polled until its data
                // exists.
                Assert.True(game.Until(() => PVPMapData.MapData.GetTileAt(1, 120, 220) != null));
                TileData target = PVPMapData.MapData.GetTileAt(1, 120, 220);
                PVPSystem.Instance.Map.OnTileClicked(target.Location);
                SingleCastSpellSelection selection = Object.FindObjectOfType<SingleCastSpellSelection>();
                int before = game.Received("king:castKingSkill").Count;
                // Casting sends one request, checked for the skill's internal id and the target
                // uid 1002.
                selection.OnCastSpell();
                JsonObject cast = game.Sent("king:castKingSkill", before);
                Assert.Equal(new long[] { skill.internalId, 1002 }, new[] { Number(cast["skill_id"]), Number(cast["params"]["target_uid"]) });
                // The city's end time is stored per skill, indexed by the skill's internal id.
                // Subtracting the server's current timestamp gives what is left of the ban.
                long left = DB.DBManager.inst.DB_City.Get(target.CityID).KillSkillEndTime[(int)skill.internalId] - NetServerTime.inst.ServerTimestamp;
                // The range leaves room for time spent between the cast and this check. For
                // example, an end time 3600 after the cast read 4 later gives 3596, which passes.
                Assert.InRange(left, 3500, 3600);
                // After a cast the map leaves spell mode and returns to normal tile handling.
                Assert.Equal(PVPMap.Mode.Normal, PVPSystem.Instance.Map.CurrentMode);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                // Leaves the map by the same steps as LeaveMap, then uncrowns once back in the
                // city.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseKingdomTouchCircle();
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                game.Frames(5);
                Crown(false);
            }
        }

        [Fact]
        public void TheKingsChamberListsTheReigningKingAndItsSettingsRenameTheKingdom()
        {
            Crown(true);
            try
            {
                int halls = game.Received("king:loadHallOfKingData").Count;
                HallOfKingDlg chamber = OpenKingsChamber();
                // The chamber's load request is keyed by world 1.
                Assert.Equal(1, Number(game.Sent("king:loadHallOfKingData", halls)["world_id"]));
                // With a king reigning, the no-king tip stays hidden and the first row begins "1.
                // " with the player's name.
                Assert.False(chamber.noKingTip.activeSelf);
                Assert.Contains(chamber.grid.GetComponentsInChildren<UILabel>(), row => row.text.StartsWith("1. " + PlayerData.inst.userData.userName));

                // The chamber's kingdom settings show the king, who renames the kingdom there.
                int loads = game.Received("wonder:loadWonderData").Count;
                chamber.OnSettingBtnPressed();
                Assert.Equal(1, Number(game.Sent("wonder:loadWonderData", loads)["kingdom_id"]));
                WonderSettingDlg settings = UIManager.inst.GetDlg<WonderSettingDlg>("Wonder/WonderSettingDlg");
                // Scene.Field reads the dialog's inner panel by name; its labels, input, button
                // and slot lists are read from it the same way.
                object panel = Scene.Field<object>(settings, "panel");
                Assert.Equal(PlayerData.inst.userData.userName, Scene.Field<UILabel>(panel, "kingName").text);
                Scene.Field<UIInput>(panel, "input_changeName").value = "Northmark";
                // Typing alone does not enable the rename; OnNameChanged checks the input and
                // enables the button.
                settings.OnNameChanged();
                Assert.True(Scene.Field<UIButton>(panel, "BT_ChangeName").isEnabled);
                // SetName opens a confirmation popup; only its right button sends the rename.
                settings.SetName();
                int renames = game.Received("wonder:changeKingdomName").Count;
                Object.FindObjectOfType<DoubleButtonPopup>().OnRightButtonPressed();
                // The new name is checked in the request, in the client's wonder row and in the
                // server's world section, so each side must agree.
                Assert.Equal("Northmark", game.Sent("wonder:changeKingdomName", renames)["kingdom_name"].ToString());
                Assert.Equal("Northmark", DB.DBManager.inst.DB_Wonder.Get(1).Name);
                Assert.Equal("Northmark", game.Server.Handlers.State.Section("world")["wonder"][0]["name"].ToString());

                // The king gives the kingdom one of the flags offered there, and the throne one of its castles.
                int flags = game.Received("wonder:changeKingdomFlag").Count;
                // The flag slot is chosen by its server-stored id 2, not by list position. The
                // last active popup confirms it, and the flag sent and stored must both be 2.
                Scene.Field<System.Collections.Generic.List<WonderSettingFlagSlot>>(panel, "flags").Single(f => f.serverStoredId == 2).OnButtonClick();
                Object.FindObjectsOfType<DoubleButtonPopup>().Last(p => p.gameObject.activeInHierarchy).OnRightButtonPressed();
                Assert.Equal(2, Number(game.Sent("wonder:changeKingdomFlag", flags)["flag"]));
                Assert.Equal(2, DB.DBManager.inst.DB_Wonder.Get(1).FLAG);
                int castles = game.Received("wonder:changeKingdomPortrait").Count;
                // The third castle slot (index 2) must send and store portrait 3.
                Scene.Field<System.Collections.Generic.List<WonderSettingCitySlot>>(panel, "citys")[2].OnButtonClick();
                Object.FindObjectsOfType<DoubleButtonPopup>().Last(p => p.gameObject.activeInHierarchy).OnRightButtonPressed();
                Assert.Equal(3, Number(game.Sent("wonder:changeKingdomPortrait", castles)["portrait"]));
                Assert.Equal(3, DB.DBManager.inst.DB_Wonder.Get(1).PORTRAIT);
                // The settings and chamber are closed so the HUD's world button can take the test
                // to the map.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();

                // On the map, the throne's info lists the king in its hall of fame (its third tab).
                EnterMap();
                // Taps a throne tile of kingdom 1 to open the kingdom circle with its description
                // button.
                PVPSystem.Instance.Map.OnTileClicked(new Coordinate(1, 108, 190));
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_description").gameObject);
                WonderStatePopup state = Object.FindObjectOfType<WonderStatePopup>();
                // Waits until the state popup has selected its first tab, so the switch below is
                // not overridden by that initial selection.
                Assert.True(game.Until(() => state.bar.SelectedIndex == 0));
                int histories = game.Received("wonder:loadKingHistory").Count;
                // Selecting this tab loads the king history for world 1, which must list the
                // player.
                state.bar.OnClickHandler(state.bar.buttons[4]);
                Assert.Equal(1, Number(game.Sent("wonder:loadKingHistory", histories)["target_world_id"]));
                Assert.Contains(state.hallOfFame.grid.GetComponentsInChildren<WonderKingItem>(), k => k.userName.text == PlayerData.inst.userData.userName);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                // The test can fail before or after entering the map, so the map is left only when
                // the game is still in PVP mode.
                if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
                {
                    LeaveMap();
                }
                Crown(false);
                game.Frames(2);
            }
        }

        [Fact]
        public void TheKingdomTreasuryShowsItsCoinAndResources()
        {
            // No crowning here: the chamber and its treasury are opened without the player being
            // king.
            HallOfKingDlg chamber = OpenKingsChamber();
            int before = game.Received("king:loadTreasuryHouseData").Count;
            chamber.OnTreasuryBtnPressed();
            // The treasury load is keyed by kingdom 1.
            Assert.Equal(1, Number(game.Sent("king:loadTreasuryHouseData", before)["kingdom_id"]));
            try
            {
                KingdomTreasuryPopup popup = Object.FindObjectOfType<KingdomTreasuryPopup>();
                Assert.NotNull(popup);
                // The silver amount is shown with a thousands separator; 1200 is shown as "1,200".
                Assert.Equal("1,200", popup.kingdomSilverAmount.text);
                KingdomTreasuryItemRenderer food = popup.grid.GetComponentsInChildren<KingdomTreasuryItemRenderer>().Single(r => r.resSprite.spriteName == "food_icon");
                // Resource amounts are wrapped in NGUI colour markup, so the full marked-up text
                // is compared.
                Assert.Equal("[3FC526]50,000[-]", food.resAmount.text);
                // The grid holds five resource rows, food among them.
                Assert.Equal(5, popup.grid.GetComponentsInChildren<KingdomTreasuryItemRenderer>().Length);

                // The tax log shows what came in, with its resources.
                popup.OnViewTollageBtnPressed();
                KingdomTreasuryRecordPopup taxes = Object.FindObjectOfType<KingdomTreasuryRecordPopup>();
                // Single requires exactly one record in the tax log, and that record exactly one
                // resource, of 5,000.
                KingdomTreasuryRecordItemRenderer tax = taxes.table.GetComponentsInChildren<KingdomTreasuryRecordItemRenderer>().Single();
                Assert.Equal("[3FC526]5,000[-]", tax.grid.GetComponentsInChildren<KingdomTreasuryItemRenderer>().Single().resAmount.text);
                // With a record present, the empty-log node is hidden.
                Assert.False(taxes.noRecordNode.activeSelf);
                // The condition never holds, so this just steps the game for the 0.2 timeout,
                // letting errors from later frames reach the buffer before it is checked.
                game.Until(() => false, 0.2);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                game.Frames(2);
            }
        }

        [Fact]
        public void TheKingdomTaskShowsItsPhasesAndAReachedPhaseIsClaimedOnce()
        {
            // The server's scheduler runs the kingdom task from an hour ago for a day; the event centre
            // (its building loads the event list) lists its festival, whose row opens its screen.
            long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // A window starting an hour back and ending a day ahead means the task is running when
            // the list loads.
            game.Server.Handlers.ScheduleKingdomTask(now - 3600, now + 86400);
            // The item count is taken before the claim so the reward can be checked as a
            // difference.
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20002);
            ActivityMainDlg centre = OpenEventCentre();
            // The festival's display title is found through the activity id in the server's state.
            // The event centre row whose first content matches it is then clicked.
            string title = ConfigManager.inst.DB_FestivalActives.GetData(Number(game.Server.Handlers.State.Section("world")["kingdom_task"]["activity_id"])).Loc_outTitle;
            ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == title)).OnClickHandler();
            KingdomTaskDlg dialog = UIManager.inst.GetDlg<KingdomTaskDlg>("KingdomTask/KingdomTaskDlg");
            try
            {
                game.Frames(2);
                // Only rows with reward info are phases; others in the dialog are skipped.
                KingdomTaskTargetItem[] phases = dialog.GetComponentsInChildren<KingdomTaskTargetItem>().Where(p => p.RewardInfo != null).ToArray();
                // Phases are in order of score required: 100, then 300.
                Assert.Equal(new long[] { 100, 300 }, phases.Select(p => (long)p.RewardInfo.kingdomScoreReq).ToArray());
                // The first phase is reached and shows its notify mark; the second is not
                // completed.
                Assert.True(phases[0].HasNotify);
                Assert.False(phases[1].HasCompleted);

                // Phase 1 is reached (150 of 100): its claim pays its reward once.
                int claims = game.Received("activity:receiveKingdomTaskReward").Count;
                // Single requires exactly one claim button in the dialog, inactive ones included.
                UICamera.Click(dialog.GetComponentsInChildren<UIButton>(true).Single(b => b.name == "ButtonClaim").gameObject);
                // The claim names phase id 1. Afterwards the task records it as claimed, the
                // notify mark clears and the item count rises by 2.
                Assert.Equal(1, Number(game.Sent("activity:receiveKingdomTaskReward", claims)["id"]));
                Assert.True(ActivityManager.Intance.kingdomTask.CheckHasClaimed(1));
                Assert.False(phases[0].HasNotify);
                Assert.Equal(speedups + 2, DB.DBManager.inst.DB_Item.GetQuantity(20002));

                // Closed and opened again, it shows its two phases once, both visible.
                UIManager.inst.CloseDlg();
                centre = OpenEventCentre();
                ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == title)).OnClickHandler();
                dialog = UIManager.inst.GetDlg<KingdomTaskDlg>("KingdomTask/KingdomTaskDlg");
                game.Frames(2);
                // Inactive rows are included so that a hidden duplicate would still be counted.
                // The phases must still be exactly 100 and 300, each visible.
                phases = dialog.GetComponentsInChildren<KingdomTaskTargetItem>(true).Where(p => p.RewardInfo != null).ToArray();
                Assert.Equal(new long[] { 100, 300 }, phases.Select(p => (long)p.RewardInfo.kingdomScoreReq).ToArray());
                Assert.All(phases, p => Assert.True(p.gameObject.activeInHierarchy));
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                // A zero window takes the task off the schedule. Reopening the event centre
                // reloads the list, and the festival must be gone from it.
                game.Server.Handlers.ScheduleKingdomTask(0, 0);
                OpenEventCentre();
                Assert.DoesNotContain(ActivityManager.Intance.festivals, f => f.activityId == Number(game.Server.Handlers.State.Section("world")["kingdom_task"]["activity_id"]));
                UIManager.inst.CloseDlg();
                game.Frames(2);
            }
        }

        /// <summary>Steps the game until a new engine (of a restart) has the city up and ready.</summary>
        private void AwaitRestart(GameEngine engine)
        {
            // A restart makes a new engine, so the test waits for an instance other than the one
            // given, in city mode and ready, for up to 180. The fixture's log is the failure
            // message.
            Assert.True(game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine
                && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady(), 180), game.Log.ToString());
            game.Frames(5);
        }

        [Fact]
        public void TheRelocationMovesTheCityToAFreeTileOfAnotherKingdomAndItsReturnBringsItBack()
        {
            // The engine is kept so AwaitRestart can tell when a new one replaces it.
            GameEngine engine = GameEngine.Instance;
            // The home location is kept to check the way back and to spot, in finally, a lord left
            // in another kingdom.
            Coordinate home = PlayerData.inst.playerCityData.cityLocation;
            // The player's city row in the server's state; First throws if none exists.
            JsonObject city = game.Server.Handlers.State.Table("user_city").OfType<JsonObject>().First(c => Number(c["uid"]) == PlayerData.inst.uid);
            try
            {
                // The event centre's relocation (out of the kingdom): its button shows the world's kingdoms that take lords.
                ((ActivityItemRenderer)OpenEventCentre().group.TotalIcons.First(i => ((IconData)i.data).Data is OutRelocationUIData)).OnClickHandler();
                UICamera.Click(Object.FindObjectOfType<ServerRelocationActivityPopup>().ButtonRelocation.gameObject);
                WonderTileRender kingdom = null;
                // The world map loads after the button. WorldSystem may not exist yet, hence the
                // null-conditional, and SingleOrDefault fails if two tiles claim kingdom 2.
                Assert.True(game.Until(() => (kingdom = WorldSystem.Instance?.WMap.GetComponentsInChildren<WonderTileRender>(true).SingleOrDefault(t => t.data.kid == 2)) != null), errors.ToString());
                // Kingdom 2's tile takes the lord onto its map, at its middle.
                kingdom.OnClicked();
                // Entering kingdom 2 is done when the map is ready and holds the tile at its
                // middle, 640 by 1280.
                Assert.True(game.Until(() => PVPSystem.Instance.IsReady && PVPMapData.MapData.GetReferenceAt(new Coordinate(2, 640, 1280)) != null, 30), errors.ToString());
                // The HUD's kingdom label ends in the current kingdom's number.
                Assert.EndsWith("#2", UIManager.inst.publicHUD.kingdomLabel.text);

                // The free tile's join button, its confirmation: the relocation item moves the city and the game restarts in kingdom 2.
                PVPSystem.Instance.Map.OnTileClicked(new Coordinate(2, 640, 1280));
                int lists = game.Received("kingdomMigrate:getQuickItemIds").Count;
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_teleport").gameObject);
                // The teleport button first loads the list of relocation items; waiting for it
                // ensures the confirm popup is filled.
                game.Sent("kingdomMigrate:getQuickItemIds", lists);
                int used = game.Received("Item:useConsumableItem").Count;
                UICamera.Click(Object.FindObjectOfType<ServerRelocationConfirmPopup>().ButtonConfirm.gameObject);
                JsonObject sent = game.Sent("Item:useConsumableItem", used);
                // The confirmation uses item 20034 with kingdom 2 and tile 640, 1280, all in one
                // request.
                Assert.Equal(new long[] { 20034, 2, 640, 1280 }, new[] { "item_id", "kingdom_id", "map_x", "map_y" }.Select(k => Number(sent[k])).ToArray());
                AwaitRestart(engine);
                // After the restart the server's city row, the player's world and the client's
                // city location must all agree on kingdom 2 at 640, 1280.
                Assert.Equal(new long[] { 2, 640, 1280 }, new[] { "k", "x", "y" }.Select(k => Number(city["location"][k])).ToArray());
                Assert.Equal(2, PlayerData.inst.userData.world_id);
                Assert.Equal(new Coordinate(2, 640, 1280), PlayerData.inst.playerCityData.cityLocation);
                // The map is entered and left again to check the HUD label in the new kingdom.
                EnterMap();
                Assert.EndsWith("#2", UIManager.inst.publicHUD.kingdomLabel.text);
                LeaveMap();

                // The HUD's return badge: the way back restarts the game with the city home in kingdom 1.
                engine = GameEngine.Instance;
                // The return badge is a HUD entry. Its popup loads the item list, then its
                // confirmation sends the go-back request.
                Scene.HudEntry<ServerRelocationHUD>().OnClicked();
                lists = game.Received("kingdomMigrate:getQuickItemIds").Count;
                UICamera.Click(Object.FindObjectOfType<ServerRelocationRepentPopup>().ButtonConfirm.gameObject);
                game.Sent("kingdomMigrate:getQuickItemIds", lists);
                int back = game.Received("kingdomMigrate:goBack").Count;
                UICamera.Click(Object.FindObjectOfType<ServerRelocationConfirmPopup>().ButtonConfirm.gameObject);
                game.Sent("kingdomMigrate:goBack", back);
                AwaitRestart(engine);
                Assert.Equal(1, PlayerData.inst.userData.world_id);
                // Back home, the world is 1 and the city stands where it was before the move.
                Assert.Equal(home, PlayerData.inst.playerCityData.cityLocation);
            }
            finally
            {
                // A test stopped on the way puts the lord back through the server's own way back.
                if (game.Server.Handlers.State.Table("user_info").OfType<JsonObject>().Any(u => Number(u["uid"]) == PlayerData.inst.uid && Number(u["world_id"]) != home.K))
                {
                    UIManager.inst.CloseAllPopup();
                    // Calls the server's go-back handler directly instead of through the UI. A
                    // Lite restart then reloads the client so it sees the city at home.
                    game.Server.Handlers.Handle(new JsonObject { ["class"] = "kingdomMigrate", ["method"] = "goBack" });
                    engine = GameEngine.Instance;
                    engine.MarkRestartGame(GameEngine.LoadMode.Lite);
                    AwaitRestart(engine);
                }
            }
        }
    }
}
