// Tests of the alliance jobs: find, found or join an alliance, the alliance home, members and titles
// (and the usurp for gold), invitations and applications, announcement, public message, banner and
// tag, leave and disband, help, board and block list, diplomacy, store, technology donations and
// research, chests, timer quests, portal boss energy donations, summons and rallies, mutual-aid
// marketplace, sending resources by the marketplace's caravan and asking for resource help, teleport
// invitations.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using DB;
using GameServerStandIn;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The alliance jobs, started where the program starts them (the HUD's alliance button, the
    /// alliance home's buttons, the embassy), against the seed's alliance 501 "STG" of uid 1002.
    /// </summary>
    [Collection("Game")]
    public class AllianceTests : IDisposable
    {
        /// <summary>
        /// The seed's alliance that the tests join and leave; ServerRow filters on it unless told
        /// otherwise.
        /// </summary>
        private const long Stg = 501;
        /// <summary>
        /// STG's high lord in the seed. Server calls made "from his client" pass this uid as the
        /// sender, and the usurp test checks that the title leaves him and comes back.
        /// </summary>
        private const long Leader = 1002;
        /// <summary>
        /// xUnit gives every test in the "Game" collection this same fixture and runs them one at a
        /// time, so server and client state carry from test to test. That is why the tests that
        /// raise the player's title put it back to Vassal in a finally.
        /// </summary>
        private readonly GameFixture game;

        /// <summary>
        /// xUnit builds a new instance for each test, so Fresh runs before every one. Membership is
        /// not taken for granted afterwards: each test reads allianceId itself and joins or leaves
        /// as it needs.
        /// </summary>
        public AllianceTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        /// <summary>
        /// Runs after each test, failed ones too: it closes whatever popup and dialog the test left
        /// open and steps two frames, so the next test starts from the HUD.
        /// </summary>
        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        /// <summary>
        /// Tests take this count just before a press and hand it to game.Sent, which returns the
        /// arguments of the request of that action made after that count. Comparing the count
        /// before and after a press shows that no request was made.
        /// </summary>
        private int Count(string action) => game.Received(action).Count;

        /// <summary>
        /// Accepts a number or a quoted string: 501 serialises as 501, the string "501" as "501"
        /// with quotes, which Trim strips, and both parse to 501. A null node throws
        /// NullReferenceException, and a fractional or non-numeric value throws FormatException.
        /// </summary>
        private static long Num(JsonNode node) => long.Parse(node.ToJsonString().Trim('"'));

        private static T Dlg<T>(string path) where T : Dialog => UIManager.inst.GetDlg<T>(path);

        /// <summary>
        /// Of all objects of T, the last one active in the hierarchy is taken as the popup just
        /// opened. With none active it gives null, which tests assert once a popup should have
        /// closed.
        /// </summary>
        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);

        private GameState State => game.Server.Handlers.State;

        /// <summary>
        /// The first row of the table whose key column equals value within the alliance. Null when
        /// no row matches, which tests read as "not a member". A row that lacks either column makes
        /// Num throw rather than being skipped.
        /// </summary>
        private JsonObject ServerRow(string table, string key, long value, long allianceId = Stg) => State.Table(table).OfType<JsonObject>().FirstOrDefault(r => Num(r[key]) == value && Num(r["alliance_id"]) == allianceId);

        /// <summary>STG's members as the server counts them.</summary>
        private int StgMembers => State.Table("alliance_roster").OfType<JsonObject>().Count(r => Num(r["alliance_id"]) == Stg && Num(r["status"]) == 0);

        /// <summary>
        /// The toast label's current text, read right after the action that should raise the toast.
        /// Where an earlier toast could still be showing, tests call toast.Hide first.
        /// </summary>
        private static string LastToast => UIManager.inst.toast.label.text;

        /// <summary>
        /// STG's leader (Guild Leader) gives the player a title through the server (the high lord's by
        /// handing his own over; a player who is high lord hands it back first, from the Guild Leader's
        /// member options); the changed rows reach the game with its next reply, here the alliance
        /// home's load (the HUD's alliance button).
        /// </summary>
        internal static void GrantTitle(GameFixture game, int title)
        {
            // Titles exist only inside STG, so a player outside it must be in no alliance at all
            // (asserted) and joins STG first.
            if (PlayerData.inst.allianceId != Stg)
            {
                Assert.Equal(0, PlayerData.inst.allianceId);
                JoinStg(game);
            }
            GameHandlers server = game.Server.Handlers;
            long me = PlayerData.inst.uid;
            // Reads the player's title from the server's roster row on each call, because the
            // transfer below changes it between the two checks. First throws if the player has no
            // STG row.
            Func<long> held = () => Num(server.State.Table("alliance_roster").OfType<JsonObject>().First(r => Num(r["uid"]) == me && Num(r["alliance_id"]) == Stg)["title"]);
            // While the player is high lord, the Guild Leader is not. The title therefore goes
            // back to him through the member tab before his own server call below can set the
            // player's title.
            if (held() == AllianceTitle.Highlord && title != AllianceTitle.Highlord)
            {
                AllianceDlg home = OpenHome(game);
                // The member tab loads its rows by getAllianceMemberInfo. Waiting on that request
                // makes the "Guild Leader" row exist before OpenMemberOptions looks for it.
                int members = game.Received("Alliance:getAllianceMemberInfo").Count;
                UICamera.Click(home.mTabs[1].gameObject);
                home.OnTabSelected();
                game.Sent("Alliance:getAllianceMemberInfo", members);
                AllianceMemberOptionPopup options = OpenMemberOptions(home, "Guild Leader");
                options.OnTransferLeadership();
                int before = game.Received("Alliance:transferHighlord").Count;
                // The transfer popup's Yes sends transferHighlord, and the uid sent must be the
                // Guild Leader's.
                Top<AllianceTransferPopup>().OnYes();
                Assert.Equal(Leader, Num(game.Sent("Alliance:transferHighlord", before)["uid"]));
                // The popups and the home are closed so that OpenHome below opens a fresh home and
                // triggers a fresh load.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
            }
            // Nothing is sent when the title is already held, as with Vassal right after a join,
            // so the server sees no needless rank change.
            if (held() != title)
            {
                // Runs the request as though from uid Leader's client. High lord takes the
                // transfer action, every other title setMemberRank; for example GrantTitle(Duke)
                // sends {uid: me, title: Duke} from 1002.
                server.HandleFromOtherClient(title == AllianceTitle.Highlord ? "Alliance:transferHighlord" : "Alliance:setMemberRank", new JsonObject { ["uid"] = me, ["title"] = title }, Leader);
            }
            // PlayerData keeps the old title until the client gets a reply, so the home is opened
            // only for the load that carries the new one.
            OpenHome(game);
            // Until keeps stepping while the condition is false and gives false if it never holds,
            // which fails the test here.
            Assert.True(game.Until(() => PlayerData.inst.allianceData.members.Get(me).title == title));
            // Leaves the HUD with no dialog, the state every caller expects to start from.
            UIManager.inst.CloseDlg();
        }

        private void GrantTitle(int title) => GrantTitle(game, title);

        /// <summary>A member's row on the home's member tab, tapped: the member's options.</summary>
        private static AllianceMemberOptionPopup OpenMemberOptions(AllianceDlg home, string name)
        {
            // Earlier popups are closed first so that Top returns this member's options and not a
            // popup left open before.
            UIManager.inst.CloseAllPopup();
            // Inactive rows are searched too. First throws InvalidOperationException when no row
            // has that name, for example if the member tab's load never came.
            home.mMemberRoot.GetComponentsInChildren<AllianceMemberItemRenderer>(true).First(r => r.m_MemberName.text == name).OnItemClick();
            return Top<AllianceMemberOptionPopup>();
        }

        /// <summary>The HUD's alliance button outside an alliance: the join list.</summary>
        internal static AllianceJoinDlg OpenJoinList(GameFixture game)
        {
            // The count is taken before the press so that game.Sent returns the recommend request
            // that this press made.
            int before = game.Received("Alliance:recommendAllianceList").Count;
            UIManager.inst.publicHUD.OnAllianceBtnPressed();
            AllianceJoinDlg dlg = Dlg<AllianceJoinDlg>("Alliance/AllianceJoinDlg");
            Assert.NotNull(dlg);
            game.Sent("Alliance:recommendAllianceList", before);
            return dlg;
        }

        private AllianceJoinDlg OpenJoinList() => OpenJoinList(game);

        /// <summary>The player's way into STG (the other alliance tests' too): the join list's STG row, Join.</summary>
        internal static void JoinStg(GameFixture game)
        {
            AllianceJoinDlg dlg = OpenJoinList(game);
            // Clicking the row whose label starts with [STG] selects it; Join only sends for a
            // selected row.
            UICamera.Click(dlg.grid.GetComponentsInChildren<UILabel>().First(l => l.text.StartsWith("[STG]")).gameObject);
            int before = game.Received("Alliance:joinAlliance").Count;
            dlg.OnJoinClick();
            game.Sent("Alliance:joinAlliance", before);
            // After the join's reply the client itself holds STG as the player's alliance.
            Assert.Equal(Stg, PlayerData.inst.allianceId);
        }

        /// <summary>
        /// Does nothing if the player is already in STG. In any other alliance the assert fails
        /// instead of joining, since only the alliance-less join list can reach STG.
        /// </summary>
        private void EnsureJoined()
        {
            if (PlayerData.inst.allianceId == Stg)
            {
                return;
            }
            Assert.Equal(0, PlayerData.inst.allianceId);
            JoinStg(game);
        }

        /// <summary>Leaves STG through the alliance home's Leave button (on its third tab) and the leave dialog's two steps (the other alliance tests' too).</summary>
        internal static void LeaveThroughHome(GameFixture game)
        {
            AllianceDlg home = OpenHome(game);
            // The Leave button sits on the third tab (index 2), so that tab is selected first.
            UICamera.Click(home.mTabs[2].gameObject);
            home.OnTabSelected();
            home.OnLeaveAllianceBtnPressed();
            // Unlike Top, this takes the last LeaveAllianceDlg found whether active or not.
            LeaveAllianceDlg leave = UnityEngine.Object.FindObjectsOfType<LeaveAllianceDlg>().Last();
            // The leave dialog has two steps: the first press must bring up step 2, and only its
            // Yes sends leaveAlliance.
            leave.OnLeaveAlliancePressed();
            Assert.True(leave.m_Step2.activeSelf);
            int before = game.Received("Alliance:leaveAlliance").Count;
            leave.AreYouSureYes();
            // The request names the alliance being left, which must be STG.
            Assert.Equal(Stg, Num(game.Sent("Alliance:leaveAlliance", before)["alliance_id"]));
        }

        private void LeaveThroughHome() => LeaveThroughHome(game);

        /// <summary>The HUD's alliance button in an alliance: its home (the other alliance tests' too).</summary>
        internal static AllianceDlg OpenHome(GameFixture game)
        {
            int before = game.Received("Alliance:getAllianceDetailInfo").Count;
            UIManager.inst.publicHUD.OnAllianceBtnPressed();
            AllianceDlg home = Dlg<AllianceDlg>("Alliance/AllianceDlg");
            Assert.NotNull(home);
            // Waiting on getAllianceDetailInfo means the home's rows and titles are loaded before
            // the caller reads them.
            game.Sent("Alliance:getAllianceDetailInfo", before);
            return home;
        }

        private AllianceDlg OpenHome(int tab = 0)
        {
            AllianceDlg home = OpenHome(game);
            // Tab 0, the overview, is open by default, so it takes no click.
            if (tab != 0)
            {
                int before = Count("Alliance:getAllianceMemberInfo");
                UICamera.Click(home.mTabs[tab].gameObject);
                home.OnTabSelected();
                // Only the member tab (index 1) loads by request, so only it is waited on. The
                // management tab (index 2) sends nothing that is waited on.
                if (tab == 1)
                {
                    game.Sent("Alliance:getAllianceMemberInfo", before);
                }
            }
            return home;
        }

        [Fact]
        public void FindsAndJoinsAnAllianceFromTheHud()
        {
            // The join list opens only outside an alliance, so a player still in STG from an
            // earlier test leaves it first.
            if (PlayerData.inst.allianceId == Stg)
            {
                LeaveThroughHome();
                UIManager.inst.CloseDlg();
            }
            AllianceJoinDlg dlg = OpenJoinList();
            Assert.Contains(dlg.grid.GetComponentsInChildren<UILabel>(), l => l.text == "[STG]Stand-in Guild  " + StgMembers + "/50");
            dlg.searchInput.value = "ST";
            dlg.OnSearchInputChanged();
            // A two-letter term keeps the search button disabled.
            Assert.False(dlg.searchButton.isEnabled);
            dlg.searchInput.value = "Guild";
            dlg.OnSearchInputChanged();
            int before = Count("Alliance:searchAllianceByUser");
            dlg.OnSearchClick();
            // The search term goes to the server in "context".
            Assert.Equal("Guild", game.Sent("Alliance:searchAllianceByUser", before)["context"].ToString());
            // The search must leave exactly one active row with text; Single throws on none or on
            // several.
            UILabel row = dlg.grid.GetComponentsInChildren<UILabel>().Single(l => l.gameObject.activeSelf && l.text.Length > 0);
            // Join stays disabled until a row is selected, and the click below enables it.
            Assert.False(dlg.joinButton.isEnabled);
            UICamera.Click(row.gameObject);
            Assert.True(dlg.joinButton.isEnabled);
            before = Count("Alliance:joinAlliance");
            dlg.OnJoinClick();
            Assert.Equal(Stg, Num(game.Sent("Alliance:joinAlliance", before)["alliance_id"]));
            // The joined player starts at Vassal, and the client's member count must match the
            // server's roster.
            Assert.Equal(Stg, PlayerData.inst.allianceId);
            Assert.Equal(AllianceTitle.Vassal, PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid).title);
            Assert.Equal(StgMembers, PlayerData.inst.allianceData.memberCount);
            // A successful join closes the join list and leaves no dialog open.
            Assert.True(UIManager.inst.IsDialogClear);
        }

        [Fact]
        public void OpensTheAllianceHomeWithItsOverviewAndNewsFeed()
        {
            EnsureJoined();
            AllianceDlg home = OpenHome();
            AllianceOverviewPage page = home.mOverviewRoot;
            // The home opens on its overview page.
            Assert.True(page.gameObject.activeSelf);
            Assert.Equal("[STG] Stand-in Guild", page.m_AllianceName.text);
            Assert.Equal(StgMembers + "/50", page.m_MemberCount.text);
            Assert.Equal("Guild Leader", page.m_HighlordName.text);
            Assert.Equal("Welcome, new lords!", page.m_AllianceNoticeLabel.text);
            // A Vassal, the title every test leaves the player at, cannot change the announcement.
            Assert.False(page.m_ChangeAnnouncementBtn.enabled);
            int before = Count("Alliance:loadAllianceDynamic");
            // Expanding the news feed loads the alliance's events, and the seed's feed includes a
            // "join_in" item.
            page.OnExpandNewsfeed();
            game.Sent("Alliance:loadAllianceDynamic", before);
            Assert.Contains(page.m_Newsfeed.m_Table.GetComponentsInChildren<AllianceFeedComponent>(), f => ((AllianceFeedComponentData)f.data).type == "join_in");
            // The right panel stays hidden.
            Assert.False(page.m_RightPanel.activeSelf);
            // Closing the home also hides its overview page.
            home.OnDlgClosePressed();
            Assert.False(page.gameObject.activeSelf);
        }

        [Fact]
        public void ManagesMembersAsTheirTitlesAllow()
        {
            // As Vassal, the knight's options show neither Promote nor Kick.
            GrantTitle(AllianceTitle.Vassal);
            AllianceDlg home = OpenHome(1);
            AllianceMemberOptionPopup options = OpenMemberOptions(home, "Guild Knight");
            Assert.False(options.m_Promote.gameObject.activeSelf);
            Assert.False(options.m_Kick.gameObject.activeSelf);
            // The home is closed because GrantTitle opens and closes its own.
            UIManager.inst.CloseDlg();
            GrantTitle(AllianceTitle.Duke);
            // Each step below changes the roster, and the finally restores it even if an assert
            // fails halfway.
            try
            {
                home = OpenHome(1);
                // A duke sees no Kick or Promote on the high lord.
                options = OpenMemberOptions(home, "Guild Leader");
                Assert.False(options.m_Kick.gameObject.activeSelf);
                Assert.False(options.m_Promote.gameObject.activeSelf);
                // On a Knight a duke gets Promote and Demote, but Transfer stays hidden.
                options = OpenMemberOptions(home, "Guild Knight");
                Assert.True(options.m_Promote.gameObject.activeSelf);
                Assert.True(options.m_Demote.gameObject.activeSelf);
                Assert.False(options.m_TransferLeadership.gameObject.activeSelf);
                // One count serves both rank changes: promote is the first setMemberRank after it,
                // demote the second (before + 1).
                int before = Count("Alliance:setMemberRank");
                options.OnPromote();
                Top<AlliancePromotePopup>().OnYes();
                JsonObject args = game.Sent("Alliance:setMemberRank", before);
                // 1010 is the uid sent for the Guild Knight's row, raised one title to Baron; the
                // client's roster shows the change at once.
                Assert.Equal(1010, Num(args["uid"]));
                Assert.Equal(AllianceTitle.Baron, Num(args["title"]));
                Assert.Equal(AllianceTitle.Baron, PlayerData.inst.allianceData.members.Get(1010).title);
                options.OnDemote();
                Top<AllianceDemotePopup>().OnYes();
                // Demoting takes him back to Knight, the title he had in the seed.
                Assert.Equal(AllianceTitle.Knight, Num(game.Sent("Alliance:setMemberRank", before + 1)["title"]));
                Assert.Equal(AllianceTitle.Knight, PlayerData.inst.allianceData.members.Get(1010).title);
                // Kick shows for the Knight once he is back at that title.
                Assert.True(options.m_Kick.gameObject.activeSelf);
                before = Count("Alliance:kickUserFromAlliance");
                options.OnKick();
                Top<AllianceKickPopup>().OnYes();
                Assert.Equal(1010, Num(game.Sent("Alliance:kickUserFromAlliance", before)["uid"]));
                // The kicked member drops from the client's roster, and his user row shows no
                // alliance (0).
                Assert.Null(PlayerData.inst.allianceData.members.Get(1010));
                Assert.Equal(0, DBManager.inst.DB_User.Get(1010).allianceId);
            }
            finally
            {
                // The kicked Guild Knight joins again from his client; the Guild Leader gives him his knight's title back.
                if (ServerRow("alliance_roster", "uid", 1010) == null)
                {
                    // Runs only when his roster row is gone, so a test that failed before the kick
                    // does not re-add him. First he joins as himself, then the leader restores his
                    // Knight title.
                    game.Server.Handlers.HandleFromOtherClient("Alliance:joinAlliance", new JsonObject { ["alliance_id"] = Stg }, 1010);
                    game.Server.Handlers.HandleFromOtherClient("Alliance:setMemberRank", new JsonObject { ["uid"] = 1010, ["title"] = AllianceTitle.Knight }, Leader);
                }
                // Puts the player back to Vassal for the tests that follow.
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void UsurpingTheHighLordTakesTheTitleForItsGold()
        {
            // The usurp button asks its 1000 gold, which the player has; the title is taken from the
            // Guild Leader (a duke now), the gold from the player.
            EnsureJoined();
            // The usurp button is on the management tab (index 2).
            AllianceDlg home = OpenHome(2);
            long gold = PlayerData.inst.hostPlayer.Currency;
            Assert.True(gold >= 1000);
            try
            {
                int before = Count("Alliance:applyForHighlord");
                home.OnUsurpBtnPressed();
                AllianceUsurpPopup usurp = Top<AllianceUsurpPopup>();
                // The price is shown with a thousands separator.
                Assert.Equal("1,000", usurp.goldLabel.text);
                usurp.OnYesPressed();
                game.Sent("Alliance:applyForHighlord", before);
                // Exactly 1000 gold is taken. The player becomes high lord, the Guild Leader drops
                // to Duke, and the server's alliance row now names the player as creator.
                Assert.Equal(gold - 1000, PlayerData.inst.hostPlayer.Currency);
                Assert.Equal(AllianceTitle.Highlord, PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid).title);
                Assert.Equal(AllianceTitle.Duke, PlayerData.inst.allianceData.members.Get(Leader).title);
                Assert.Equal(PlayerData.inst.uid, Num(ServerRow("alliance", "alliance_id", Stg)["creator_id"]));
            }
            finally
            {
                // The title handed back to the Guild Leader from his member options.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                // The player is high lord at this point, so GrantTitle goes through its hand-back
                // branch: the transfer from the Guild Leader's member options.
                GrantTitle(AllianceTitle.Vassal);
            }
            // The hand-back restored the Guild Leader's title, so the next test again finds 1002
            // as high lord.
            Assert.Equal(AllianceTitle.Highlord, PlayerData.inst.allianceData.members.Get(Leader).title);
        }

        [Fact]
        public void TheInviteSearchOpenedAgainListsTheFirstPageAgain()
        {
            GrantTitle(AllianceTitle.Duke);
            try
            {
                // The invite dialog is opened twice. The second opening must again ask for offset
                // 0 and list Lone Wanderer, rather than carrying on from the first opening's page.
                for (int opening = 0; opening < 2; opening++)
                {
                    AllianceDlg home = OpenHome(2);
                    int before = Count("Alliance:searchUserByAlliance");
                    home.OnInviteBtnPressed();
                    AllianceInviteDialog invite = Dlg<AllianceInviteDialog>("Alliance/AllianceInviteDialog");
                    Assert.Equal(0, Num(game.Sent("Alliance:searchUserByAlliance", before)["offset"]));
                    Assert.Contains(invite.GetComponentsInChildren<AllianceInviteItemRenderer>(), r => r.m_PlayerName.text == "Lone Wanderer");
                    // Closes the invite dialog; the next pass reopens the home itself.
                    UIManager.inst.CloseDlg();
                }
            }
            finally
            {
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void InvitesAPlayerAndLetsAnApplicantIn()
        {
            GrantTitle(AllianceTitle.Duke);
            try
            {
                AllianceDlg home = OpenHome(2);
                int before = Count("Alliance:searchUserByAlliance");
                home.OnInviteBtnPressed();
                AllianceInviteDialog invite = Dlg<AllianceInviteDialog>("Alliance/AllianceInviteDialog");
                game.Sent("Alliance:searchUserByAlliance", before);
                // Tapping Lone Wanderer's row (he must appear exactly once) brings up the invite
                // confirmation.
                invite.GetComponentsInChildren<AllianceInviteItemRenderer>().Single(r => r.m_PlayerName.text == "Lone Wanderer").OnItemClick();
                before = Count("Alliance:allianceSendInvite");
                Top<AllianceInviteConfirmPopup>().OnYes();
                JsonObject args = game.Sent("Alliance:allianceSendInvite", before);
                // 1012 is the uid sent for Lone Wanderer.
                Assert.Equal(1012, Num(args["uid"]));
                Assert.Equal(Stg, Num(args["alliance_id"]));
                // The client stores the invitation as an invite-apply row of STG and 1012 with
                // status "inviting".
                Assert.Equal(AllianceInvitedApplyData.Status.inviting, DBManager.inst.DB_AllianceInviteApply.Get(Stg, 1012).status);
                UIManager.inst.CloseDlg();

                home = OpenHome(1);
                // Hopeful Squire is an applicant: his row on the member tab offers Approve but not
                // Promote.
                AllianceMemberOptionPopup options = OpenMemberOptions(home, "Hopeful Squire");
                Assert.True(options.m_Approve.gameObject.activeSelf);
                Assert.False(options.m_Promote.gameObject.activeSelf);
                before = Count("Alliance:AcceptOrDenyApplyByAlliance");
                options.OnApprove();
                // Approving sends his uid 1013 with accept true.
                args = game.Sent("Alliance:AcceptOrDenyApplyByAlliance", before);
                Assert.Equal(1013, Num(args["uid"]));
                Assert.True((bool)args["accept"]);
                // His application row is gone, his user row shows STG, and he joins the roster as
                // Vassal.
                Assert.Null(DBManager.inst.DB_AllianceInviteApply.Get(Stg, 1013));
                Assert.Equal(Stg, DBManager.inst.DB_User.Get(1013).allianceId);
                Assert.Equal(AllianceTitle.Vassal, PlayerData.inst.allianceData.members.Get(1013).title);
            }
            finally
            {
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void ChangesTheAnnouncementAndPublicMessage()
        {
            GrantTitle(AllianceTitle.Duke);
            // The server's alliance row itself, not a copy, so reads of stg below see each change
            // as the server makes it.
            JsonObject stg = State.Table("alliance").OfType<JsonObject>().First(a => Num(a["alliance_id"]) == Stg);
            // The seeded announcement, public message, acronym and symbol, which the finally puts
            // back.
            string[] seeded = { stg["announcement"].ToString(), stg["public_message"].ToString(), stg["acronym"].ToString() };
            long seededSymbol = Num(stg["symbol_code"]);
            try
            {
                AllianceDlg home = OpenHome();
                // As Duke the announcement button is enabled, unlike as Vassal.
                Assert.True(home.mOverviewRoot.m_ChangeAnnouncementBtn.enabled);
                home.mOverviewRoot.OnChangeAnnoucementBtnClicked();
                AllianceChangePublicMessagePopup popup = Top<AllianceChangePublicMessagePopup>();
                popup.inputLabel.value = "Gather at the keep";
                int before = Count("Alliance:updateAnnouncement");
                popup.OnConfirmBtnClick();
                Assert.Equal("Gather at the keep", game.Sent("Alliance:updateAnnouncement", before)["content"].ToString());
                // The overview's label shows the new announcement without reopening.
                Assert.Equal("Gather at the keep", home.mOverviewRoot.m_AllianceNoticeLabel.text);

                home.OnEditNameBtnPressed();
                AllianceCustomizeDialog settings = Dlg<AllianceCustomizeDialog>("Alliance/AllianceCustomizeDialog");
                // As Duke the customize dialog hides the banner button and the tag header
                // (m_Headers[1]) but shows the slogan header (m_Headers[2]), seeded with "Open to
                // all.".
                Assert.False(settings.m_ChangeSymbol.gameObject.activeSelf);
                Assert.False(settings.m_Headers[1].gameObject.activeSelf);
                AllianceChangeSloganHeader slogan = Assert.IsType<AllianceChangeSloganHeader>(settings.m_Headers[2]);
                Assert.True(slogan.gameObject.activeSelf);
                Assert.Equal("Open to all.", Field<UIInput>(slogan, "m_MessageInput").value);
                Field<UIInput>(slogan, "m_MessageInput").value = "Veterans only";
                before = Count("Alliance:setupAllianceInfo");
                slogan.OnSave();
                // Saving the slogan sends it as public_message, and the client's alliance data
                // takes it.
                Assert.Equal("Veterans only", game.Sent("Alliance:setupAllianceInfo", before)["public_message"].ToString());
                Assert.Equal("Veterans only", PlayerData.inst.allianceData.publicMessage);

                // The high lord's banner: the flag strip dragged until its fourth flag (no prestige needed) sits in the middle, OK.
                UIManager.inst.CloseDlg();
                // The dialog is closed first because only a high lord's customize dialog shows the
                // banner button.
                GrantTitle(AllianceTitle.Highlord);
                OpenHome().OnEditNameBtnPressed();
                settings = Dlg<AllianceCustomizeDialog>("Alliance/AllianceCustomizeDialog");
                Assert.True(settings.m_ChangeSymbol.gameObject.activeSelf);
                // The symbol sent must be flag 3 with no other parts, and the client must hold the
                // same code.
                Assert.Equal(AllianceSymbol.GetSymbol(3, 0, 0), PickFlag(settings, 3));
                Assert.Equal(AllianceSymbol.GetSymbol(3, 0, 0), PlayerData.inst.allianceData.allianceSymbolCode);

                // The tag: RVH's is taken, IRO is free and the first change costs nothing; the next one is priced.
                AllianceChangeTagHeader tag = Assert.IsType<AllianceChangeTagHeader>(settings.m_Headers[1]);
                // The tag header's Free button stays disabled while the typed tag is taken.
                Assert.Equal("red_cross", TypeTag(tag, "RVH"));
                Assert.False(Field<UIButton>(tag, "m_TagChangeFree").isEnabled);
                // Typed with a space, the tag reaches the server as IRO: the acronym sent and
                // stored has none.
                Assert.Equal("green_tick", TypeTag(tag, "I RO"));
                Assert.True(Field<UIButton>(tag, "m_TagChangeFree").isEnabled);
                before = Count("Alliance:editAllianceAcronym");
                long gold = PlayerData.inst.hostPlayer.Currency;
                tag.OnChangeName();
                Assert.Equal("IRO", game.Sent("Alliance:editAllianceAcronym", before)["acronym"].ToString());
                // stg is the server's live row, so it already holds IRO.
                Assert.Equal("IRO", stg["acronym"].ToString());
                Assert.Equal("IRO", PlayerData.inst.allianceData.allianceAcronym);
                Assert.Equal("toast_alliance_tag_changed", LastToast);
                // The first change costs nothing: the gold is unchanged.
                Assert.Equal(gold, PlayerData.inst.hostPlayer.Currency);
                // One frame later the header shows the paid button in place of the free one,
                // priced at 100.
                game.Frames(1);
                Assert.True(Field<UIButton>(tag, "m_TagChangeGold").gameObject.activeSelf);
                Assert.Equal("100", Field<UILabel>(tag, "m_TagChangeGoldPrice").text);
            }
            finally
            {
                // What was changed is changed back as the player changed it, as high lord: the announcement
                // and the public message, the banner's flag, and the tag (its second change paid with 100
                // of the player's gold).
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                // The player may be any title here if the test failed early. GrantTitle makes him
                // high lord, and only a high lord sees every control used below.
                GrantTitle(AllianceTitle.Highlord);
                AllianceDlg home = OpenHome();
                // Each value is changed back only if it differs, so a test that failed before a
                // change sends nothing for it.
                if (stg["announcement"].ToString() != seeded[0])
                {
                    home.mOverviewRoot.OnChangeAnnoucementBtnClicked();
                    AllianceChangePublicMessagePopup popup = Top<AllianceChangePublicMessagePopup>();
                    popup.inputLabel.value = seeded[0];
                    int before = Count("Alliance:updateAnnouncement");
                    popup.OnConfirmBtnClick();
                    game.Sent("Alliance:updateAnnouncement", before);
                }
                home.OnEditNameBtnPressed();
                AllianceCustomizeDialog settings = Dlg<AllianceCustomizeDialog>("Alliance/AllianceCustomizeDialog");
                if (stg["public_message"].ToString() != seeded[1])
                {
                    AllianceChangeSloganHeader slogan = Assert.IsType<AllianceChangeSloganHeader>(settings.m_Headers[2]);
                    Field<UIInput>(slogan, "m_MessageInput").value = seeded[1];
                    int before = Count("Alliance:setupAllianceInfo");
                    slogan.OnSave();
                    game.Sent("Alliance:setupAllianceInfo", before);
                }
                if (Num(stg["symbol_code"]) != seededSymbol)
                {
                    // The low 8 bits of the seeded code are passed as the flag index PickFlag
                    // drags to.
                    PickFlag(settings, (int)(seededSymbol & 0xFF));
                }
                if (stg["acronym"].ToString() != seeded[2])
                {
                    AllianceChangeTagHeader tag = Assert.IsType<AllianceChangeTagHeader>(settings.m_Headers[1]);
                    // The seeded tag must be free again after the switch to IRO. This second
                    // change is the paid one, as the comment above says.
                    Assert.Equal("green_tick", TypeTag(tag, seeded[2]));
                    int before = Count("Alliance:editAllianceAcronym");
                    tag.OnChangeName();
                    game.Sent("Alliance:editAllianceAcronym", before);
                }
                // Every seeded value must be back on the server's row before the title returns to
                // Vassal.
                Assert.Equal(seeded, new[] { stg["announcement"].ToString(), stg["public_message"].ToString(), stg["acronym"].ToString() });
                Assert.Equal(seededSymbol, Num(stg["symbol_code"]));
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        /// <summary>
        /// As duke the player raises the city level and power a newcomer needs, which keeps out Lone
        /// Wanderer (a level-2 city) when he joins from his client, and puts them back to none.
        /// </summary>
        [Fact]
        public void SetsTheCityLevelAndPowerANewcomerNeeds()
        {
            GrantTitle(AllianceTitle.Duke);
            try
            {
                // The returned row is the one from before the save. Its level_limit of 0 shows the
                // seed had no limit.
                Assert.Equal(0, Num(SetJoinLimits("5", "10000")["level_limit"]));
                Assert.Equal(5, PlayerData.inst.allianceData.levelLimit);
                Assert.Equal(10000, PlayerData.inst.allianceData.powerLimit);
                // The client takes the new limits and shows the toast for a changed requirement.
                Assert.Equal("toast_alliance_recruitment_requirements_changed", LastToast);
                // Lone Wanderer's join from his own client comes back with ok 0, and no roster row
                // is made for him.
                Assert.Equal(0, Num(game.Server.Handlers.HandleFromOtherClient("Alliance:joinAlliance", new JsonObject { ["alliance_id"] = Stg }, 1012)["ok"]));
                Assert.Null(ServerRow("alliance_roster", "uid", 1012));
            }
            finally
            {
                // An empty level field means no limit; SetJoinLimits asserts it goes to the server
                // as "0".
                SetJoinLimits(string.Empty, "0");
                Assert.Equal(0, PlayerData.inst.allianceData.levelLimit);
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        /// <summary>The settings' requirement header: the level and power typed in and saved; the alliance row before the save.</summary>
        private JsonObject SetJoinLimits(string level, string power)
        {
            // Customize must be opened from the home, so any popup and dialog left open is closed
            // first.
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            OpenHome().OnEditNameBtnPressed();
            AllianceCustomizeDialog settings = Dlg<AllianceCustomizeDialog>("Alliance/AllianceCustomizeDialog");
            // The requirement header is m_Headers[4], and it must be showing for the player's
            // title.
            AllianceChangeRequirementHeader requirement = Assert.IsType<AllianceChangeRequirementHeader>(settings.m_Headers[4]);
            Assert.True(requirement.gameObject.activeSelf);
            // The row is live and the save changes it in place, so a deep copy is what keeps the
            // values from before the save.
            JsonObject old = (JsonObject)ServerRow("alliance", "alliance_id", Stg).DeepClone();
            requirement.m_CityLevelInput.value = level;
            // Only the level field's change handler is called; the power value is just set before
            // saving.
            requirement.OnLevelLimitChanged();
            requirement.m_PowerInput.value = power;
            int before = Count("Alliance:setAllianceJoinLimit");
            requirement.OnSave();
            JsonObject args = game.Sent("Alliance:setAllianceJoinLimit", before);
            // An empty level must still reach the server as "0".
            Assert.Equal(level == string.Empty ? "0" : level, args["level_limit"].ToString());
            UIManager.inst.CloseDlg();
            return old;
        }

        /// <summary>The settings' banner button: the flag strip dragged until that flag sits in the middle, OK; the symbol sent.</summary>
        private long PickFlag(AllianceCustomizeDialog settings, int flag)
        {
            settings.OnCustomizePressed();
            // Taken like Top: the last active banner popup.
            AllianceSymbolPopup banner = UnityEngine.Object.FindObjectsOfType<AllianceSymbolPopup>().Last(p => p.gameObject.activeInHierarchy);
            // Two frames are stepped before the strip's positions are read.
            game.Frames(2);
            AllianceSymbolPiecePanel flags = Field<AllianceSymbolPiecePanel>(banner, "m_FlagSymbolPanel");
            UIScrollView strip = Field<UIScrollView>(flags, "m_ScrollView");
            // The strip must hold one piece per flag sprite, and Single below throws unless
            // exactly one piece has the wanted index.
            Assert.Equal(AllianceSymbol.FLAG_SPRITES.Length, flags.GetComponentsInChildren<AllianceSymbolPiece>().Length);
            Transform piece = flags.GetComponentsInChildren<AllianceSymbolPiece>().Single(f => f.Index == flag).transform;
            UICamera.Press(strip.gameObject);
            // The drag moves the strip by the distance from its clip centre to the piece, bringing
            // that piece to the middle. With clipOffset.x 0 and the piece at x 300, for example,
            // the drag is -300.
            UICamera.Drag(new Vector2(strip.panel.clipOffset.x - piece.localPosition.x, 0));
            UICamera.Release();
            int before = Count("Alliance:setupAlliance");
            banner.OnOkay();
            // OK sends setupAlliance, and its symbol_code is returned for the caller to compare.
            return Num(game.Sent("Alliance:setupAlliance", before)["symbol_code"]);
        }

        /// <summary>A tag typed into the tag header's emptied input; the status of the server's check of it.</summary>
        private string TypeTag(AllianceChangeTagHeader tag, string typed)
        {
            UIInput input = Field<UIInput>(tag, "m_TagInput");
            // The input is emptied and the text then inserted as if typed, so the input's own
            // handling applies, as with the space in "I RO".
            input.value = string.Empty;
            input.Insert(typed);
            int before = Count("Alliance:checkAllianceAcronymAvailable");
            tag.OnTagInputChanged();
            // The header asks the server about the tag, and the answer sets the status sprite
            // whose name is returned, such as "green_tick" or "red_cross".
            game.Sent("Alliance:checkAllianceAcronymAvailable", before);
            return Field<UISprite>(tag, "m_TagStatus").spriteName;
        }

        [Fact]
        public void LeavesTheAllianceFromItsHome()
        {
            EnsureJoined();
            LeaveThroughHome();
            // After leaving, the client shows no alliance and STG's roster in the client no longer
            // lists the player.
            Assert.Equal(0, PlayerData.inst.allianceId);
            Assert.Null(DBManager.inst.DB_Alliance.Get(Stg).members.Get(PlayerData.inst.uid));
            Assert.True(UIManager.inst.IsDialogClear);
        }

        [Fact]
        public void FoundsAnAllianceWhoseHighLordCanOnlyDisbandIt()
        {
            // The create button is on the join list, which opens only outside an alliance.
            if (PlayerData.inst.allianceId == Stg)
            {
                LeaveThroughHome();
            }
            OpenJoinList().OnCreateClick();
            AllianceCreatePopup create = Top<AllianceCreatePopup>();
            int before = Count("Alliance:checkAllianceNameAvailable");
            // A name cut too short while its check is under way: the late answer doesn't clear it.
            create.m_NameInput.value = "Lone Keep";
            create.OnNameInputChanged();
            Assert.True(game.Until(() => Count("Alliance:checkAllianceNameAvailable") > before));
            // "Lo" is entered while the check for "Lone Keep" is still under way. The request
            // awaited just below is that earlier check, and its late answer must not turn the
            // status green.
            create.m_NameInput.value = "Lo";
            create.OnNameInputChanged();
            game.Sent("Alliance:checkAllianceNameAvailable", before);
            Assert.Equal("red_cross", create.m_NameStatus.spriteName);
            Assert.False(create.m_CreateGoldButton.isEnabled);
            before = Count("Alliance:checkAllianceNameAvailable");
            create.m_NameInput.value = "Stand-in Guild";
            create.OnNameInputChanged();
            game.Sent("Alliance:checkAllianceNameAvailable", before);
            Assert.Equal("red_cross", create.m_NameStatus.spriteName);
            Assert.False(create.m_CreateGoldButton.isEnabled);
            create.m_NameInput.value = "Lone Keep";
            create.OnNameInputChanged();
            // before + 1: the check for "Lone Keep" is the second one since the count was taken.
            game.Sent("Alliance:checkAllianceNameAvailable", before + 1);
            Assert.Equal("green_tick", create.m_NameStatus.spriteName);
            Assert.True(create.m_CreateGoldButton.isEnabled);
            before = Count("Alliance:createAlliance");
            create.OnCreateClick();
            Assert.Equal("Lone Keep", game.Sent("Alliance:createAlliance", before)["name"].ToString());
            // The founded alliance's id is kept, to check after the disband that the client
            // dropped it.
            long founded = PlayerData.inst.allianceId;
            Assert.NotEqual(0, founded);
            Assert.Equal("Lone Keep", PlayerData.inst.allianceData.allianceName);
            // The founder becomes its high lord.
            Assert.Equal(AllianceTitle.Highlord, PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid).title);

            AllianceDlg home = OpenHome(2);
            // A high lord's management tab shows his own page and the Disband button.
            Assert.True(home.mManageRoot.m_HighlordPage.activeSelf);
            Assert.True(home.mManageRoot.m_HighlordDisban.activeSelf);
            UIManager.inst.toast.Hide();
            before = Count("Alliance:leaveAlliance");
            home.OnLeaveAllianceBtnPressed();
            // A high lord cannot leave. Leave only shows a toast, and the test checks that toast,
            // not a request.
            Assert.Equal("toast_alliance_leader_cannot_leave", LastToast);
            before = Count("Alliance:disbandAlliance");
            home.OnDisbandBtnPressed();
            // Disband asks for confirmation; its Yes sends disbandAlliance.
            Top<MessageBoxWith2Buttons>().OnYesPressed();
            game.Sent("Alliance:disbandAlliance", before);
            // After the disband the player has no alliance, the client no longer knows the
            // alliance, and no dialog stays open.
            Assert.Equal(0, PlayerData.inst.allianceId);
            Assert.Null(DBManager.inst.DB_Alliance.Get(founded));
            Assert.True(UIManager.inst.IsDialogClear);
        }

        [Fact]
        public void HelpsTheMembersTimers()
        {
            EnsureJoined();
            OpenHome().OnMainHelpBtnPressed();
            AllianceHelpRequestDlg help = Dlg<AllianceHelpRequestDlg>("Alliance/AllianceHelpRequestsDlg");
            // The help list fills after the dialog opens, so the test waits for the Guild Knight's
            // row before reading it.
            game.Until(() => help.GetComponentsInChildren<AllianceHelpRequestItem>().Any(i => i.m_PlayerName.text == "Guild Knight"));
            AllianceHelpRequestItem item = help.GetComponentsInChildren<AllianceHelpRequestItem>().Single(i => i.m_PlayerName.text == "Guild Knight");
            // The Knight's request has had no helps yet, out of 5.
            Assert.Equal("0/5", item.m_HelpCountLabel.text);
            Assert.True(help.m_HelpAllButton.activeSelf);
            int before = Count("Alliance:helpMembers");
            help.OnHelpAllPressed();
            Assert.Equal(Stg, Num(game.Sent("Alliance:helpMembers", before)["alliance_id"]));
            // The client now logs the player's help on the Knight's request 9001.
            Assert.True(PlayerData.inst.allianceData.helps.Get(Stg, 1010, 9001).FindMyLog(PlayerData.inst.uid));
            // Once helped, his row leaves the list, Help All hides and the empty-list item shows.
            Assert.DoesNotContain(help.GetComponentsInChildren<AllianceHelpRequestItem>(), i => i.m_PlayerName.text == "Guild Knight");
            Assert.False(help.m_HelpAllButton.activeSelf);
            Assert.True(help.m_NoDataItem.activeSelf);
        }

        [Fact]
        public void PostsOnTheBoardAndBlocksAPlayer()
        {
            GrantTitle(AllianceTitle.Duke);
            try
            {
                AllianceDlg home = OpenHome();
                int before = Count("Alliance:loadComments");
                home.OnBoardPressed();
                AllianceBoardDialog board = Dlg<AllianceBoardDialog>("Alliance/AllianceBoardDialog");
                game.Sent("Alliance:loadComments", before);
                // The board first shows the seed's comment.
                Assert.Contains(board.GetComponentsInChildren<AllianceBoardItemRenderer>(), r => r.m_Text.text == "Rally at dawn.");
                board.m_Input.value = "Hold the line";
                before = Count("Alliance:addComment");
                board.OnSendMessage();
                Assert.Equal("Hold the line", game.Sent("Alliance:addComment", before)["content"].ToString());
                // The posted comment appears on the board and the input is cleared for the next
                // one.
                Assert.Contains(board.GetComponentsInChildren<AllianceBoardItemRenderer>(), r => r.m_Text.text == "Hold the line");
                Assert.Equal(string.Empty, board.m_Input.value);
                // Returns to the home, from which the block list is opened.
                UIManager.inst.BackToPreDlg();

                home.OnBlockListBtnPressed();
                AllianceBlockListDlg block = Dlg<AllianceBlockListDlg>("Alliance/AllianceBlockingDlg");
                block.mMembersSearchPage.mSearchInput.value = "Wanderer";
                block.OnSearchInputChanged();
                // "Wanderer" is long enough to enable the search button.
                Assert.True(block.mMembersSearchPage.mSearchButton.isEnabled);
                before = Count("Alliance:searchUserByAlliance");
                block.OnSearch();
                // The block list searches with type "banned".
                Assert.Equal("banned", game.Sent("Alliance:searchUserByAlliance", before)["type"].ToString());
                before = Count("Alliance:banByAdmin");
                block.GetComponentsInChildren<AllianceBlockUnblockItem>().Single(i => i.mName.text == "Lone Wanderer").OnBlockBtnPressed();
                JsonObject args = game.Sent("Alliance:banByAdmin", before);
                // Blocking sends his uid as banned_uid with operate "ban", and the client lists
                // him with status -1.
                Assert.Equal(1012, Num(args["banned_uid"]));
                Assert.Equal("ban", args["operate"].ToString());
                Assert.Equal(-1, PlayerData.inst.allianceData.members.Get(1012).status);
                block.OnBlockedMembersTabPressed();
                // The search row for the same name is still in the hierarchy, so the row with an
                // unblock handler is the one on the blocked tab.
                block.GetComponentsInChildren<AllianceBlockUnblockItem>().Single(i => i.mName.text == "Lone Wanderer" && i.onUnblockBtnPressed != null).OnUnblockBtnPressed();
                Assert.Equal("unban", game.Sent("Alliance:banByAdmin", before + 1)["operate"].ToString());
                // Unblocking sends "unban" (the second banByAdmin since the count) and removes him
                // from the client's members and the blocked tab.
                Assert.Null(PlayerData.inst.allianceData.members.Get(1012));
                Assert.DoesNotContain(block.GetComponentsInChildren<AllianceBlockUnblockItem>(), i => i.mName.text == "Lone Wanderer" && i.onUnblockBtnPressed != null);
            }
            finally
            {
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void DeclaresAndEndsAnEnmityAsHighLord()
        {
            GrantTitle(AllianceTitle.Duke);
            AllianceDlg home = OpenHome();
            home.OnDiplomacyBtnPressed();
            AllianceDiplomacyDlg diplomacy = Dlg<AllianceDiplomacyDlg>("Alliance/AllianceDiplomacyDlg");
            // A Duke's diplomacy dialog shows the two-tab bar; only a high lord's shows the
            // four-tab bar, as checked after the title changes.
            Assert.True(diplomacy.m_Tabs2.gameObject.activeSelf);
            Assert.False(diplomacy.m_Tabs4.gameObject.activeSelf);
            UIManager.inst.CloseDlg();
            GrantTitle(AllianceTitle.Highlord);
            try
            {
                OpenHome().OnDiplomacyBtnPressed();
                diplomacy = Dlg<AllianceDiplomacyDlg>("Alliance/AllianceDiplomacyDlg");
                Assert.True(diplomacy.m_Tabs4.gameObject.activeSelf);
                diplomacy.m_SearchInput.value = "Rival";
                diplomacy.onSearchInputChanged();
                int before = Count("Alliance:searchAllianceByUser");
                diplomacy.OnSearch();
                game.Sent("Alliance:searchAllianceByUser", before);
                before = Count("Alliance:setDiplomacyRelationship");
                // Marking "(RVH) Rival Host" as enemy sends relationship "enemy" for 502, and the
                // client records it.
                diplomacy.GetComponentsInChildren<AllianceDiplomacySearchItem>().Single(i => i.mAllianceName.text == "(RVH) Rival Host").OnEnemyBtnPressed();
                JsonObject args = game.Sent("Alliance:setDiplomacyRelationship", before);
                Assert.Equal("enemy", args["relationship"].ToString());
                Assert.Equal(502, Num(args["alliance_id"]));
                Assert.True(PlayerData.inst.allianceData.diplomacy.Get(502).isEnemy);

                // Tab index 3 is the enemies page, which now has a row instead of the no-enemies
                // item.
                diplomacy.m_Tabs4.SetCurrentTab(3, true);
                Assert.True(diplomacy.m_EnemiesPage.activeSelf);
                Assert.False(diplomacy.mNoEnemiesItem.activeSelf);
                // Last picks the enemies page's row, since the search page's row for the same
                // alliance is found too.
                AllianceDiplomacySearchItem enemy = diplomacy.GetComponentsInChildren<AllianceDiplomacySearchItem>().Last(i => i.mAllianceName.text == "(RVH) Rival Host");
                enemy.OnNeutralBtnPressed();
                Assert.Equal("neutral", game.Sent("Alliance:setDiplomacyRelationship", before + 1)["relationship"].ToString());
                // Setting neutral sends the second setDiplomacyRelationship, and the client drops
                // the relationship entirely.
                Assert.Null(PlayerData.inst.allianceData.diplomacy.Get(502));
                Assert.True(diplomacy.mNoEnemiesItem.activeSelf);
            }
            finally
            {
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        /// <summary>Taps the city's building of the type and presses its circle's button of that id.</summary>
        internal static void TapAndPress(string building, string button)
        {
            // Clicking the building opens its circle of buttons.
            UICamera.Click(CitadelSystem.inst.GetBuildingByType(building).gameObject);
            // The id leads to the button parameters, and the circle's button is found by those
            // parameters among its active buttons.
            CityCircleBtnPara para = CityCircleBtnCollection.Instance.CircleBtnPair[button];
            UICamera.Click(CityTouchCircle.Instance.GetComponentsInChildren<CityTouchCircleBtn>(true).First(b => b.mPara == para && b.gameObject.activeInHierarchy).gameObject);
        }

        [Fact]
        public void SendsFoodToAnAllyByTheMarketplacesCaravan()
        {
            GrantTitle(AllianceTitle.Vassal);
            // The first user_city row. Its food must drop by exactly what is sent.
            JsonObject city = (JsonObject)State.Table("user_city")[0];
            double food = double.Parse(city["resources"]["food"].ToJsonString());
            // The march slots used before the send; the finally checks that the caravan's slot is
            // free again.
            int slots = DBManager.inst.DB_March.GetUsedMarchSlotCount();
            try
            {
                AllianceMemberOptionPopup options = OpenMemberOptions(OpenHome(1), "Guild Knight");
                Assert.True(options.m_Trade.gameObject.activeSelf);
                options.OnTrade();
                AllianceSendResources send = Top<AllianceSendResources>();
                Field<UIInput[]>(send, "m_Inputs")[0].value = "1000";
                send.FoodInputChanged();
                // The label reads sent over held, both with thousands separators: "1,000/"
                // followed by the city's current food.
                Assert.Equal("1,000/" + Utils.FormatThousands(((long)PlayerData.inst.playerCityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD)).ToString()), Field<UILabel[]>(send, "m_Resources")[0].text);
                int before = Count("PVP:startMarch");
                send.OnSendBtnPressed();
                // The send starts a march of type "trade" to 1010 carrying 1000 food.
                JsonObject args = game.Sent("PVP:startMarch", before);
                Assert.Equal("trade", args["march_type"].ToString());
                Assert.Equal(1010, Num(args["target_uid"]));
                Assert.Equal(1000, Num(args["resources"]["food"]));
                // The send closes the popup.
                Assert.Null(Top<AllianceSendResources>());
                // The newest of the player's marches is the caravan.
                MarchData caravan = DBManager.inst.DB_March.Get(DBManager.inst.DB_March.marchOwner.Last());
                Assert.Equal(MarchData.MarchType.trade, caravan.type);
                Assert.Equal(1010, caravan.targetUid);
                // The server takes the food from the player's city at the send, not when the
                // caravan arrives.
                Assert.Equal(food - 1000, double.Parse(city["resources"]["food"].ToJsonString()));

                // Watched on the map, the caravan (which no button calls back) leaves the food in the Guild
                // Knight's city and comes home.
                JsonObject knight = State.Table("user_city").OfType<JsonObject>().First(c => Num(c["uid"]) == 1010);
                // The knight's food is read as 0 when his city has none recorded.
                double held = double.Parse(knight["resources"]?["food"]?.ToJsonString() ?? "0");
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                WorldTests.CallMarchesHome(game);
                Assert.Equal(held + 1000, double.Parse(knight["resources"]["food"].ToJsonString()));
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                // Calls every march home even after a failed assert, and checks that the used slot
                // count is back to where it was.
                WorldTests.CallMarchesHome(game);
                Assert.Equal(slots, DBManager.inst.DB_March.GetUsedMarchSlotCount());
            }
        }

        [Fact]
        public void InvitesAMemberToTeleportNearby()
        {
            GrantTitle(AllianceTitle.Vassal);
            AllianceDlg home = OpenHome(1);
            // As Vassal the Knight's options hide the teleport invite; as Baron they show it.
            Assert.False(OpenMemberOptions(home, "Guild Knight").m_InviteTeleport.gameObject.activeSelf);
            UIManager.inst.CloseDlg();
            GrantTitle(AllianceTitle.Baron);
            try
            {
                AllianceMemberOptionPopup options = OpenMemberOptions(OpenHome(1), "Guild Knight");
                Assert.True(options.m_InviteTeleport.gameObject.activeSelf);
                options.OnInviteTeleport();
                int before = Count("Alliance:inviteTeleport");
                // The toast is hidden first so that the text read after Yes is the invite's toast.
                UIManager.inst.toast.Hide();
                Top<AllianceInviteTeleportPopup>().OnYes();
                // The request names the invited member as invite_uid, 1010.
                Assert.Equal(1010, Num(game.Sent("Alliance:inviteTeleport", before)["invite_uid"]));
                Assert.Equal("toast_teleport_invite_sent", LastToast);

                // The invitation to the player's city waits in the alliance tab of his mail, from his client.
                JsonObject mails = game.Server.Handlers.HandleFromOtherClient("Mail:getList", new JsonObject { ["category"] = 2 }, 1010);
                // Single throws unless the Knight's list holds exactly one mail of type "205".
                JsonNode invite = mails["payload"]["list"].AsArray().Single(m => m["type"].ToString() == "205");
                Coordinate city = PlayerData.inst.playerCityData.cityLocation;
                // The mail carries the player's city's k, x and y and the player's name.
                Assert.Equal(new[] { city.K, city.X, city.Y }, new[] { "k", "x", "y" }.Select(key => Num(invite["data"][key])));
                Assert.Equal(PlayerData.inst.userData.userName, invite["data"]["name"].ToString());
            }
            finally
            {
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        [Fact]
        public void AsksSendsAndCancelsGoodsOnTheMutualAidMarketplace()
        {
            GrantTitle(AllianceTitle.Vassal);
            AllianceDlg home = OpenHome();
            int before = Count("Alliance:getAllianceMemberInfo");
            home.OnGoodsTradeBtnClicked();
            AllianceMutualAidDlg aid = Dlg<AllianceMutualAidDlg>("Alliance/AllianceMutualAidDlg");
            // The marketplace is built from the member info request.
            game.Sent("Alliance:getAllianceMemberInfo", before);
            MutualAidGroupRender[] groups = aid.table.GetComponentsInChildren<MutualAidGroupRender>(true);
            // Groups run from R5 down to R0. R5 opens expanded and R1 collapsed.
            Assert.Equal(new[] { "R5", "R4", "R3", "R2", "R1", "R0" }, groups.Select(g => g.m_RankLevel.text));
            Assert.True(groups[0].m_Grid.gameObject.activeSelf);
            Assert.False(groups[4].m_Grid.gameObject.activeSelf);
            // In R5 the Guild Leader is the only row with a name.
            MutualAidMemberRender leader = groups[0].GetComponentsInChildren<MutualAidMemberRender>(true).Single(m => m.playerName.text.Length > 0);
            Assert.Equal("Guild Leader", leader.playerName.text);
            UIManager.inst.toast.Hide();
            leader.OnItemClickedHandler();
            // A member with no requests gives only a toast.
            Assert.Equal("marketplace_item_trade_no_requests_description", LastToast);

            // The player's own row (R1, opened): a tab a category; three of the first one's goods asked for.
            groups[4].OnGroupHeaderClicked();
            MutualAidMemberRender mine = groups[4].GetComponentsInChildren<MutualAidMemberRender>().Single(m => m.playerName.text == PlayerData.inst.userData.userName);
            mine.OnItemClickedHandler();
            RequestPageRender page = Top<MutualAidRequestPopup>().requestPage;
            Assert.Equal(new[] { "marketplace_item_trade_category_equipment", "marketplace_item_trade_category_hero" },
                Top<MutualAidRequestPopup>().tabTable.GetComponentsInChildren<TabItemRender>().Select(t => t.unSelLable.text));
            // Selecting item 20084 shows its limit, /10.
            page.table.GetComponentsInChildren<GoodsItemRender>().Single(g => g.MainInfo.itemId == 20084).OnItemClicked();
            Assert.Equal("/10", page.totalCount.text);
            page.progressBar.input.value = "3";
            // Typing 3 and applying it sets the amount the request sends.
            page.progressBar.OnInputChange();
            before = Count("alliance:requestMarketplace");
            page.OnRequestBtnClicked();
            // The request sends the item and its count, 3. The page then offers Cancel, and the
            // player's own row shows 3.
            JsonObject args = game.Sent("alliance:requestMarketplace", before);
            Assert.Equal(20084, Num(args["item_id"]));
            Assert.Equal(3, Num(args["item_num"]));
            Assert.True(page.cancelBtn.gameObject.activeSelf);
            Assert.Equal("3", mine.grid.GetComponentsInChildren<MutualAidItemIconRender>().First().labelCount.text);
            Top<MutualAidRequestPopup>().OnCloseBtnClicked();

            // The Guild Knight (R2) asks for five of Gawain's chips: three sent from the bag.
            groups[3].OnGroupHeaderClicked();
            groups[3].GetComponentsInChildren<MutualAidMemberRender>().Single(m => m.playerName.text == "Guild Knight").OnItemClickedHandler();
            MutualAidSentPopup send = Top<MutualAidSentPopup>();
            // The Knight asks for 5.
            Assert.Equal("/5", send.totalLabel.text);
            long chips = ItemBag.Instance.GetItemCount(41004);
            send.progressBar.input.value = "3";
            send.progressBar.OnInputChange();
            before = Count("alliance:sendMarketplace");
            send.OnSendBtnClicked();
            args = game.Sent("alliance:sendMarketplace", before);
            // The send carries item 41004, count 3 and the Knight's uid 1010.
            Assert.Equal(new long[] { 41004, 3, 1010 }, new[] { Num(args["item_id"]), Num(args["item_num"]), Num(args["to_uid"]) });
            Assert.Equal("marketplace_item_trade_send_success_title", LastToast);
            // The bag loses the 3 chips and the server's marketplace entry for the Knight shows 3
            // received, leaving 5 - 3 = 2, shown as "/2".
            Assert.Equal(chips - 3, ItemBag.Instance.GetItemCount(41004));
            Assert.Equal(3, DBManager.inst.DB_MarketPlace.GetMarketPlaceData(1010, 18002).ReceiveNum);
            Assert.Equal("/2", send.totalLabel.text);
            send.OnCloseBtnClicked();

            // The player's own request taken back: its cancel button and the confirmation.
            mine.OnItemClickedHandler();
            page = Top<MutualAidRequestPopup>().requestPage;
            Assert.True(page.cancelBtn.gameObject.activeSelf);
            // Cancel asks for confirmation; its Yes sends cancelMarketplace for 20084.
            page.OnCancelBtnClicked();
            before = Count("alliance:cancelMarketplace");
            Top<MessageBoxWith2Buttons>().OnYesPressed();
            Assert.Equal(20084, Num(game.Sent("alliance:cancelMarketplace", before)["item_id"]));
            // The player's entry is no longer requesting, the page offers Send again, and his row
            // no longer shows the item.
            Assert.False(DBManager.inst.DB_MarketPlace.GetMarketPlaceData(PlayerData.inst.uid, 18001).IsRequesting);
            Assert.True(page.sendBtn.gameObject.activeSelf);
            Assert.DoesNotContain(mine.grid.GetComponentsInChildren<MutualAidItemIconRender>(), i => i.ItemId == 20084);
        }

        [Fact]
        public void AsksTheAllianceForFoodOnItsResourceHelpBoard()
        {
            EnsureJoined();
            TapAndPress("marketplace", "buildingtrade");
            AllianceTradeDlg board = Dlg<AllianceTradeDlg>("Alliance/AllianceTradeDlg");
            board.OnRequestFoodPressed();
            ResourceRequestPopup ask = Top<ResourceRequestPopup>();
            ask.progressBar.input.value = "5000";
            ask.progressBar.OnInputChange();
            int before = Count("Alliance:askForTradeHelp");
            ask.OnSendBtnClicked();
            JsonObject args = game.Sent("Alliance:askForTradeHelp", before);
            Assert.Equal("food", args["class"].ToString());
            Assert.Equal(5000, Num(args["amount"]));
            AllianceTradeRequestItem mine = null;
            // The board fills after the request, so the test waits for the single row, which is
            // the player's own.
            Assert.True(game.Until(() => (mine = board.grid.GetComponentsInChildren<AllianceTradeRequestItem>().SingleOrDefault()) != null));
            // The player's request for 5,000 has received nothing yet and offers Cancel.
            Assert.Equal("0/5,000", mine.mCount.text);
            Assert.True(mine.mCancelBtn.activeSelf);
            before = Count("Alliance:cancelTradeHelp");
            mine.OnCancelBtnPressed();
            game.Sent("Alliance:cancelTradeHelp", before);
            // After the cancel the board is waited on until it is empty.
            Assert.True(game.Until(() => board.grid.GetComponentsInChildren<AllianceTradeRequestItem>().Length == 0));
        }

        /// <summary>
        /// The server's live STG row.
        /// </summary>
        private JsonObject StgRow => State.Table("alliance").OfType<JsonObject>().First(a => Num(a["alliance_id"]) == Stg);

        [Fact]
        public void StocksTheStoreWithTheFundAndBuysWithHonor()
        {
            GrantTitle(AllianceTitle.Duke);
            // The alliance fund and the player's honor before buying.
            long fund = Num(StgRow["fund"]);
            long honor = PlayerData.inst.userData.currency.honor;
            try
            {
                AllianceDlg home = OpenHome();
                int before = Count("AllianceStore:getAllianceStoreItems");
                home.OnMainShopBtnPressed();
                AllianceStore store = Dlg<AllianceStore>("Alliance/AllianceStore");
                // The toggle handler is what loads the store's items. The honor tab opens empty,
                // showing the player's honor.
                store.OnToggleValueChanged();
                game.Sent("AllianceStore:getAllianceStoreItems", before);
                Assert.True(store.m_HonorPanel.m_EmptyTip.activeSelf);
                Assert.Equal(honor.ToString(), store.m_HonorPanel.m_Honor.text);

                UICamera.Click(store.m_Toggles[1].gameObject);
                store.OnToggleValueChanged();
                // The fund tab hides the honor panel, shows the fund and lists 4 items.
                Assert.False(store.m_HonorPanel.gameObject.activeSelf);
                Assert.Equal(fund.ToString(), store.m_FundPanel.m_Fund.text);
                AllianceStoreFundItem[] fundItems = store.m_FundPanel.m_Grid.GetComponentsInChildren<AllianceStoreFundItem>();
                Assert.Equal(4, fundItems.Length);
                fundItems.Single(i => i.ShopInfo.internalId == 15101).OnItemClick();
                AllianceFundBuyDialog fundBuy = Top<AllianceFundBuyDialog>();
                fundBuy.OnAdd();
                // One press of add takes the quantity to 1 at a price of 200 fund.
                Assert.Equal("1", fundBuy.m_Input.value);
                Assert.Equal("200", fundBuy.m_FundPrice.text);
                before = Count("AllianceStore:addItemToStore");
                fundBuy.OnBuy();
                JsonObject args = game.Sent("AllianceStore:addItemToStore", before);
                Assert.Equal(15101, Num(args["internalId"]));
                Assert.Equal(1, Num(args["quantity"]));
                // The fund label drops by 200 as soon as the stock is added.
                Assert.Equal((fund - 200).ToString(), store.m_FundPanel.m_Fund.text);
                UIManager.inst.toast.Hide();
                fundItems.Single(i => i.ShopInfo.internalId == 15100).OnItemClick();
                // Item 15100 costs more than the fund left after the purchase, so it only shows
                // the toast and opens no dialog.
                Assert.Equal("toast_alliance_store_insufficient_funds", LastToast);
                Assert.Null(Top<AllianceFundBuyDialog>());

                UICamera.Click(store.m_Toggles[0].gameObject);
                store.OnToggleValueChanged();
                // Count - 1 picks the newest getAllianceStoreItems request already recorded: the
                // reload the honor tab's click made.
                game.Sent("AllianceStore:getAllianceStoreItems", Count("AllianceStore:getAllianceStoreItems") - 1);
                AllianceStoreHonorItem honorItem = store.m_HonorPanel.m_Grid.GetComponentsInChildren<AllianceStoreHonorItem>().Single();
                // The stock just added is listed with quantity 1.
                Assert.Equal("1", honorItem.m_ItemQuantity.text);
                honorItem.OnItemClick();
                long bag = DBManager.inst.DB_Item.GetQuantity(20003);
                before = Count("AllianceStore:buyAllianceStoreItem");
                Top<AllianceHonorBuyDialog>().OnBuy();
                Assert.Equal(15101, Num(game.Sent("AllianceStore:buyAllianceStoreItem", before)["internalId"]));
                // Buying costs 100 honor and adds one 20003 to the bag. The stock is sold out, so
                // the grid empties and the empty tip shows.
                Assert.Equal(honor - 100, PlayerData.inst.userData.currency.honor);
                Assert.Equal(bag + 1, DBManager.inst.DB_Item.GetQuantity(20003));
                Assert.Empty(store.m_HonorPanel.m_Grid.GetComponentsInChildren<AllianceStoreHonorItem>());
                Assert.True(store.m_HonorPanel.m_EmptyTip.activeSelf);

                before = Count("allianceStore:getStoreHistory");
                store.m_HonorPanel.OnShowRecord();
                game.Sent("allianceStore:getStoreHistory", before);
                // The history shows the one purchase.
                Assert.Single(Top<AllianceStoreHistoryPopup>().m_Table.GetComponentsInChildren<AllianceStoreHistoryRenderer>());
            }
            finally
            {
                // The fund stays spent; the stock is bought out.
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        /// <summary>
        /// The other members' donations (the seed's 490 of 500 to the first march-capacity level) wait
        /// for the player's last one; as duke the player starts the research and speeds it up with the
        /// alliance's fund, and the tech moves on to its second level.
        /// </summary>
        [Fact]
        public void DonatesToAndResearchesAnAllianceTechnology()
        {
            GrantTitle(AllianceTitle.Duke);
            // The player's server resources object itself, so its food value follows the donation.
            JsonObject food = (JsonObject)State.Table("user_city").OfType<JsonObject>().First(c => Num(c["uid"]) == PlayerData.inst.uid)["resources"];
            long stock = Num(food["food"]);
            long honor = PlayerData.inst.userData.currency.honor;
            long fund = PlayerData.inst.allianceData.allianceFund;
            try
            {
                AllianceTechDlg tech = OpenTechnology();
                TurnToTier(tech, 1);
                // Rebuilt on each call because the slots are remade: after the level-up the same
                // lookup finds the march-capacity slot at 15202.
                Func<AllianceTechSlot> slot = () => tech.GetComponentsInChildren<AllianceTechSlot>().Single(s => ConfigManager.inst.DB_AllianceTech.GetItem(Field<long>(s, "_researchId")).ResearchType == "march_capacity");
                slot().OnSlotButtonClick();
                AllianceTechDonateDlg donate = Top<AllianceTechDonateDlg>();
                // The dialog shows 90/100 before the player's donation, and no Research button.
                Assert.Equal("90/100", donate.exp.text);
                Assert.False(donate.researchButton.gameObject.activeSelf);
                int before = Count("AllianceTech:donate");
                donate.donateItems[0].OnDonateHandler();
                JsonObject args = game.Sent("AllianceTech:donate", before);
                Assert.Equal(15201, Num(args["research_id"]));
                Assert.Equal(0, Num(args["index"]));
                // One donation of index 0 brings the tech's donation to 500. It gives 10 honor,
                // costs 1000 food, adds 10 to the alliance fund and starts a donation cool-down.
                Assert.Equal(500, DBManager.inst.DB_AllianceTech.Get(15201).donation);
                Assert.Equal(honor + 10, PlayerData.inst.userData.currency.honor);
                Assert.Equal(stock - 1000, Num(food["food"]));
                Assert.Equal(fund + 10, PlayerData.inst.allianceData.allianceFund);
                Assert.True(PlayerData.inst.allianceTechManager.codeDownTime > NetServerTime.inst.ServerTimestamp);
                // The donations are done: the donate items hide and Research shows.
                Assert.False(donate.donateContainer.activeSelf);
                Assert.True(donate.researchButton.gameObject.activeSelf);

                before = Count("AllianceTech:research");
                donate.Research();
                Assert.Equal(15201, Num(game.Sent("AllianceTech:research", before)["research_id"]));
                // Research closes the dialog and sets a job on the server's tech row. The client
                // records 15201 as researching, in a job of 600 seconds.
                Assert.Null(Top<AllianceTechDonateDlg>());
                JsonObject row = State.Table("alliance_tech").OfType<JsonObject>().Single(r => Num(r["alliance_id"]) == Stg);
                Assert.NotEqual(0, Num(row["job_id"]));
                Assert.Equal(15201, DBManager.inst.DB_AllianceTech.researchingId);
                Assert.Equal(600, JobManager.Instance.GetJob(DBManager.inst.DB_AllianceTech.researchingJobId).Duration());
                // The slot's Speed Up button appears once the client sees the job.
                Assert.True(game.Until(() => Field<UIButton>(Field<object>(slot(), "panel"), "BT_SpeedUp").gameObject.activeSelf));

                // An hour's speed-up takes the 10 of fund the donation brought.
                slot().OnSpeedUpButtonClick();
                AllianceTechSpeedUpPopup speedUp = Top<AllianceTechSpeedUpPopup>();
                // The price is 10 of a fund that now holds the original plus the donation's 10.
                Assert.Equal("10/" + (fund + 10), Field<UILabel>(speedUp, "_fundValue").text);
                before = Count("AllianceTech:speedUp");
                speedUp.OnSpeedUpConfirmClicked();
                // One hour is sent as amount 1. The server's row moves to the next level, 15202,
                // with no job, and the fund is back to what it was before the donation.
                Assert.Equal(1, Num(game.Sent("AllianceTech:speedUp", before)["amount"]));
                Assert.Equal(15202, Num(row["research_id"]));
                Assert.Equal(0, Num(row["job_id"]));
                Assert.Equal(fund, PlayerData.inst.allianceData.allianceFund);
                // The client no longer researches anything and has dropped 15201.
                Assert.Equal(0, DBManager.inst.DB_AllianceTech.researchingId);
                Assert.Null(DBManager.inst.DB_AllianceTech.Get(15201));
                Assert.Equal(15202, Field<long>(slot(), "_researchId"));
                // The speed-up popup closes by itself, which the test waits for.
                Assert.True(game.Until(() => Top<AllianceTechSpeedUpPopup>() == null));
            }
            finally
            {
                // The tech stays at its second level, the alliance's fund as it was.
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        /// <summary>The alliance home's donation button: the technology dialog, once the researches are loaded.</summary>
        private AllianceTechDlg OpenTechnology()
        {
            AllianceDlg home = OpenHome();
            int before = Count("AllianceTech:getResearches");
            home.OnDonationPressed();
            AllianceTechDlg tech = Dlg<AllianceTechDlg>("Alliance/AllianceTechDlg");
            // The dialog is returned only after the research list is loaded.
            game.Sent("AllianceTech:getResearches", before);
            return tech;
        }

        /// <summary>The technology dialog's arrow to the page of the tier, and the end of its slide.</summary>
        private static void TurnToTier(AllianceTechDlg tech, int tier)
        {
            // One arrow press at a time, toward the tier, until _curLevel equals it.
            // OnSwitchAnimEnd is called at once after each press instead of waiting for the slide.
            while (Field<int>(tech, "_curLevel") != tier)
            {
                if (Field<int>(tech, "_curLevel") < tier)
                {
                    tech.OnRightPageButtonClick();
                }
                else
                {
                    tech.OnLeftPageButtonClick();
                }
                tech.OnSwitchAnimEnd();
            }
        }

        /// <summary>
        /// STG (level 3) opens the technology's second page (its tier asks level 2); as duke the player
        /// marks its construction tech, whose donations bring the mark's boost (+10%), donates until the
        /// cool-down stops donating and clears the cool-down for the gold the prompt asks.
        /// </summary>
        [Fact]
        public void OpensTheSecondTechPageMarksATechAndClearsTheDonationCoolDown()
        {
            GrantTitle(AllianceTitle.Duke);
            try
            {
                AllianceTechDlg tech = OpenTechnology();
                TurnToTier(tech, 1);
                // On tier 1 the right arrow shows and its lock does not, because STG meets tier
                // 2's level.
                Assert.True(Field<UIButton>(Field<object>(tech, "panel"), "BT_rightLevel").gameObject.activeSelf);
                Assert.False(Field<Transform>(Field<object>(tech, "panel"), "rightLock").gameObject.activeSelf);
                TurnToTier(tech, 2);
                // Tier 2 has a single slot, which holds 15211.
                Func<AllianceTechSlot> slot = () => tech.GetComponentsInChildren<AllianceTechSlot>().Single();
                Assert.Equal(15211, Field<long>(slot(), "_researchId"));
                int before = Count("AllianceTech:mark");
                slot().OnMarkButtonClick();
                Assert.Equal(15211, Num(game.Sent("AllianceTech:mark", before)["research_id"]));
                Assert.Equal(15211, PlayerData.inst.allianceData.techMark);
                // The mark is sent, held in the client's alliance data and shown on the slot.
                Assert.True(Field<UISprite>(Field<object>(slot(), "panel"), "techMarkSprite").gameObject.activeSelf);

                // The marked tech's donations: tier 2's 2,000 food for its 20 honor and donation, boosted to 22.
                slot().OnSlotButtonClick();
                AllianceTechDonateDlg donate = Top<AllianceTechDonateDlg>();
                // The donate dialog shows the mark and its +10%.
                Assert.True(donate.mark.activeSelf);
                Assert.Equal("+10%", donate.rewardPlus.text);
                long honor = PlayerData.inst.userData.currency.honor;
                JsonObject stock = (JsonObject)State.Table("user_city").OfType<JsonObject>().First(c => Num(c["uid"]) == PlayerData.inst.uid)["resources"];
                long food = Num(stock["food"]);
                int donations = 0;
                // Donates until the cool-down blocks it. Each donation adds 20 boosted by 10%, so
                // 22: after 3 donations the tech holds 66.
                while (PlayerData.inst.allianceTechManager.canDonate)
                {
                    before = Count("AllianceTech:donate");
                    donate.donateItems[0].OnDonateHandler();
                    game.Sent("AllianceTech:donate", before);
                    Assert.Equal(22 * ++donations, DBManager.inst.DB_AllianceTech.Get(15211).donation);
                }
                // Each donation also gives 22 honor and costs 2000 food.
                Assert.Equal(honor + 22 * donations, PlayerData.inst.userData.currency.honor);
                Assert.Equal(food - 2000 * donations, Num(stock["food"]));

                // Donating again asks gold for the cool-down's time left; paid, donating is open again.
                long gold = PlayerData.inst.hostPlayer.Currency;
                donate.donateItems[0].OnDonateHandler();
                GoldConsumePopup prompt = Top<GoldConsumePopup>();
                // The prompt's gold price is read from its parameters.
                long price = Field<GoldConsumePopup.Parameter>(prompt, "_param").goldNum;
                Assert.True(price > 0);
                before = Count("AllianceTech:clearCdTime");
                // Confirming sends clearCdTime and opens donating again.
                prompt.OnConfirmPressed();
                game.Sent("AllianceTech:clearCdTime", before);
                // The charge may be the prompt's price or one gold less.
                Assert.InRange(gold - PlayerData.inst.hostPlayer.Currency, price - 1, price);
                Assert.True(PlayerData.inst.allianceTechManager.canDonate);
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();

                // The alliance's log tells of the mark among its events.
                AllianceDlg home = OpenHome();
                before = Count("Alliance:loadAllianceDynamicByCategory");
                home.OnViewLogBtnPressed();
                // The log opens on the member category, where the mark is not listed.
                Assert.Equal(AllianceLogPopup.CATEGORY_MEMBER, Num(game.Sent("Alliance:loadAllianceDynamicByCategory", before)["category"]));
                AllianceLogPopup log = Top<AllianceLogPopup>();
                Assert.All(log.table.GetComponentsInChildren<AllianceFeedComponent>(), f => Assert.NotEqual("research_mark", ((AllianceFeedComponentData)f.data).type));
                before = Count("Alliance:loadAllianceDynamicByCategory");
                log.OnEventTabClick();
                Assert.Equal(AllianceLogPopup.CATEGORY_EVENT, Num(game.Sent("Alliance:loadAllianceDynamicByCategory", before)["category"]));
                // The event tab lists the mark, and the empty tip stays hidden.
                Assert.Contains(log.table.GetComponentsInChildren<AllianceFeedComponent>(), f => ((AllianceFeedComponentData)f.data).type == "research_mark");
                Assert.False(log.emptyTip.gameObject.activeSelf);
            }
            finally
            {
                // The mark and the donations stay.
                GrantTitle(AllianceTitle.Vassal);
            }
        }

        /// <summary>
        /// The home's donation ranking of all time puts the Guild Leader's 300 first. The seed's donations
        /// before the week's settlement earn the player (third of the members) the donation reward: the
        /// technology dialog's reward button sends it, and it comes in the mail's alliance tab.
        /// </summary>
        [Fact]
        public void RanksTheDonationsAndSendsTheSettledWeeksDonationReward()
        {
            EnsureJoined();
            AllianceDlg home = OpenHome();
            int before = Count("Alliance:getRank");
            home.OnDonateRanking();
            // The ranking opens at index 0.
            Assert.Equal(0, Num(game.Sent("Alliance:getRank", before)["index"]));
            AllianceDonateRankPopUp ranking = Top<AllianceDonateRankPopUp>();
            before = Count("Alliance:getRank");
            ranking.bar.OnClickHandler(ranking.bar.buttons[4]);
            // The fifth button of the bar asks for index 2, the all-time ranking.
            Assert.Equal(2, Num(game.Sent("Alliance:getRank", before)["index"]));
            AllianceDonateRankItem first = ranking.tableContainer.GetComponentsInChildren<AllianceDonateRankItem>().First();
            // Rank 1 is the Guild Leader with 300.
            Assert.Equal(new[] { "1", "Guild Leader", "300" }, new[] { first.rank.text, first.playerName.text, first.donation.text });
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();

            AllianceTechDlg tech = OpenTechnology();
            UIButton reward = Field<UIButton>(Field<object>(tech, "panel"), "buttonCollectDevoteReward");
            // The reward button shows while a reward is due.
            Assert.True(reward.gameObject.activeSelf);
            before = Count("AllianceTech:devoteRewardCollect");
            // Pressing it sends devoteRewardCollect, shows the sent toast and hides the button.
            tech.OnDevoteRewardButtonClick();
            game.Sent("AllianceTech:devoteRewardCollect", before);
            Assert.Equal("toast_alliance_tech_rewards_sent", LastToast);
            Assert.False(reward.gameObject.activeSelf);
            UIManager.inst.CloseDlg();
            tech = OpenTechnology();
            // Reopened, the button stays hidden: the client keeps the reward as sent.
            Assert.False(Field<UIButton>(Field<object>(tech, "panel"), "buttonCollectDevoteReward").gameObject.activeSelf);
            UIManager.inst.CloseDlg();

            // The third place's three 1-minute speed-ups wait in the reward's mail.
            UIManager.inst.publicHUD.OnMailBtnPressed();
            MailMainDlg mails = Dlg<MailMainDlg>("Mail/MailMainDlg");
            // SendMessage calls OnClick on the alliance toggle's components, opening the alliance
            // tab.
            mails.toggles.First(t => t.name == MailCategory.Alliance.ToString()).SendMessage("OnClick");
            MailListRender row = null;
            // The test waits for the donation mail to be listed.
            Assert.True(game.Until(() => (row = mails.wc.GetComponentsInChildren<MailListRender>().FirstOrDefault(r => r.mail != null && r.mail.type == MailType.MAIL_TYPE_ALLIANCE_DONATION)) != null));
            row.OnClick();
            AllianceDonationPopup mail = Top<AllianceDonationPopup>();
            long bag = DBManager.inst.DB_Item.GetQuantity(20001);
            before = Count("Mail:gainAttachment");
            mail.OnCollectClicked();
            game.Sent("Mail:gainAttachment", before);
            // Collecting adds 3 of item 20001 and disables the collect button.
            Assert.Equal(bag + 3, DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.False(mail.collectButton.isEnabled);
        }

        /// <summary>
        /// The other members' energy (the seed's 70 of 100) waits for the player's items: two leave a
        /// cool-down that stops the next, cleared for gold; the full portal summons a boss from its
        /// trial list, and the boss is rallied on from the portal. The portal's ranking puts the Guild
        /// Leader's damage first.
        /// </summary>
        [Fact]
        public void DonatesEnergySummonsThePortalBossAndRalliesOnIt()
        {
            EnsureJoined();
            // The server's live portal row, read again after the summon.
            JsonObject portal = State.Table("alliance_portal").OfType<JsonObject>().Single(p => Num(p["alliance_id"]) == Stg);
            try
            {
                UIManager.inst.publicHUD.OnActivityBtPressed();
                ActivityMainDlg centre = Dlg<ActivityMainDlg>("Activity/ActivityMainDlg");
                ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == "alliance_portal_name")).OnClickHandler();
                AllianceBossDetailsDlg details = Dlg<AllianceBossDetailsDlg>("Alliance/AllianceBossDetailsDlg");
                int before = Count("alliance:loadBossDamageRank");
                details.OnRankingClick();
                Assert.Equal(Stg, Num(game.Sent("alliance:loadBossDamageRank", before)["alliance_id"]));
                AllianceBossRankingItemRenderer[] ranks = Top<AllianceBossRankingPopup>().table.GetComponentsInChildren<AllianceBossRankingItemRenderer>();
                // The damage ranking lists 1002 first, then 1010.
                Assert.Equal(new long[] { 1002, 1010 }, ranks.Select(r => r.Uid));
                UIManager.inst.CloseAllPopup();

                Assert.Equal(70, DBManager.inst.DB_AlliancePortal.GetAlliancePortalData().CurrentEnergy);
                long bag = DBManager.inst.DB_Item.GetQuantity(20093);
                long honor = PlayerData.inst.userData.currency.honor;
                before = Count("alliance:loadBossCdTime");
                details.OnRightButtonClick();
                AllianceBossDonatePopup donate = Top<AllianceBossDonatePopup>();
                game.Sent("alliance:loadBossCdTime", before);
                Assert.Equal("70/100", donate.progTextLabel.text);
                // Two donations, each adding 10 energy to the portal's building 7001: 70 goes to
                // 80, then to 90.
                for (int energy = 80; energy <= 90; energy += 10)
                {
                    before = Count("alliance:donateAllianceBoss");
                    donate.OnDonateBtnPressed();
                    Assert.Equal(7001, Num(game.Sent("alliance:donateAllianceBoss", before)["building_id"]));
                    Assert.Equal(energy, DBManager.inst.DB_AlliancePortal.GetAlliancePortalData().CurrentEnergy);
                }

                // The next donation waits on the cool-down, cleared for the gold its prompt asks.
                long gold = PlayerData.inst.hostPlayer.Currency;
                before = Count("alliance:donateAllianceBoss");
                // A third donation is blocked by the cool-down and brings up the gold prompt
                // instead.
                donate.OnDonateBtnPressed();
                GoldConsumePopup prompt = Top<GoldConsumePopup>();
                long price = Field<GoldConsumePopup.Parameter>(prompt, "_param").goldNum;
                Assert.True(price > 0);
                int clears = Count("alliance:clearDonateBossCdTime");
                int loads = Count("alliance:loadBossCdTime");
                prompt.OnConfirmPressed();
                // Confirming clears the cool-down and reloads it.
                game.Sent("alliance:clearDonateBossCdTime", clears);
                game.Sent("alliance:loadBossCdTime", loads);
                Assert.InRange(gold - PlayerData.inst.hostPlayer.Currency, price - 1, price);
                // The blocked press itself sent no donation.
                Assert.Equal(before, Count("alliance:donateAllianceBoss"));
                donate.OnDonateBtnPressed();
                game.Sent("alliance:donateAllianceBoss", before);
                // The next donation fills the portal to 100. Three donations used three items of
                // 20093 and gave 30 honor, 10 each.
                Assert.Equal(100, DBManager.inst.DB_AlliancePortal.GetAlliancePortalData().CurrentEnergy);
                Assert.Equal("100/100", donate.progTextLabel.text);
                Assert.Equal(bag - 3, DBManager.inst.DB_Item.GetQuantity(20093));
                Assert.Equal(honor + 30, PlayerData.inst.userData.currency.honor);
                donate.OnCloseBtnPressed();

                // The full portal opens on the bosses it can summon; the second one is summoned.
                before = Count("alliance:loadAllianceBossHistory");
                // On a full portal the right button opens the trial list of bosses it can summon.
                details.OnRightButtonClick();
                AllianceBossTrialListDlg trials = Dlg<AllianceBossTrialListDlg>("Alliance/AllianceBossTrialListDlg");
                game.Sent("alliance:loadAllianceBossHistory", before);
                UICamera.Click(trials.bossGrid.GetComponentsInChildren<UILabel>().Single(l => l.text == "Lv.2 alliance_boss_2_name").gameObject);
                // Clicking the level 2 boss selects it and enables Summon.
                Assert.Equal("Lv.2 alliance_boss_2_name", trials.selectedBossLabel.text);
                Assert.True(trials.summonButton.isEnabled);
                before = Count("Alliance:summonBoss");
                trials.OnSummonClick();
                Assert.Equal(15402, Num(game.Sent("Alliance:summonBoss", before)["boss_id"]));
                // The summon sends boss 15402. The server gives STG that boss and empties the
                // portal's energy.
                Assert.Equal(15402, Num(State.Table("alliance_boss").OfType<JsonObject>().Single(b => Num(b["alliance_id"]) == Stg)["boss_id"]));
                Assert.Equal(0, Num(portal["current_energy"]));
                // The same details dialog stays open, and its right button now reads as entering
                // the portal.
                Assert.Same(details, Dlg<AllianceBossDetailsDlg>("Alliance/AllianceBossDetailsDlg"));
                Assert.Equal("alliance_portal_uppercase_enter_portal", Field<UILabel>(Field<object>(details, "panel"), "BT_rightButtonText").text);

                // The open portal's boss is rallied on: its troops, the march screen, the rally.
                details.OnRightButtonClick();
                AllianceBossRallyPopup boss = Top<AllianceBossRallyPopup>();
                Assert.Equal("Lv.2 alliance_boss_2_name", boss.bossName.text);
                // The boss starts with all its troops.
                Assert.Equal("100.00%", boss.troopsLeft.text);
                Assert.True(boss.rallyButton.isEnabled);
                boss.OnRallyClick();
                before = Count("Rally:startAllianceBossRally");
                // The rally button opens the march screen, whose march button sends the rally to
                // the boss's x and y.
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                JsonObject args = game.Sent("Rally:startAllianceBossRally", before);
                Assert.Equal(new long[] { 110, 206 }, new[] { Num(args["x"]), Num(args["y"]) });
                MarchData march = DBManager.inst.DB_March.Get(DBManager.inst.DB_March.marchOwner.Last());
                RallyData rally = DBManager.inst.DB_Rally.Get(march.rallyId);
                // The newest march belongs to a boss rally on 15402, still waiting for members.
                Assert.Equal(RallyData.RallyType.TYPE_RALLY_RAB, rally.type);
                Assert.Equal(15402, rally.bossId);
                Assert.Equal(RallyData.RallyState.waitRallying, rally.state);
            }
            finally
            {
                // The rally called off by its leader, the troops home.
                WorldTests.CancelRallies(game);
                WorldTests.CallMarchesHome(game);
            }
        }

        [Fact]
        public void ClaimsAnAllianceChestAndHandsOutOneFromTheLibrary()
        {
            EnsureJoined();
            AllianceDlg home = OpenHome();
            int before = Count("TreasuryVault:getTreasuryVaultList");
            home.OnButtonAllianceChestClicked();
            AllianceChestDialog dialog = Dlg<AllianceChestDialog>("AllianceChest/AllianceChestDialog");
            // The chest dialog opens on the alliance tab, requested with type "alliance".
            Assert.Equal("alliance", game.Sent("TreasuryVault:getTreasuryVaultList", before)["type"].ToString());
            AllianceChestPage chests = Field<AllianceChestPage>(dialog, "_AllianceChestPage");
            // A chest row's text ends with two spaces and the sender's name; the Guild Leader's
            // must be the only one.
            UILabel row = chests.grid.GetComponentsInChildren<UILabel>().Single(l => l.text.EndsWith("  Guild Leader"));
            long gold = PlayerData.inst.hostPlayer.Currency;
            int lists = Count("TreasuryVault:getTreasuryVaultList");
            before = Count("TreasuryVault:claimTreasury");
            // Clicking an unclaimed row claims it: chest 8001 gives 300 gold and leaves no
            // unopened chests.
            UICamera.Click(row.gameObject);
            Assert.Equal(8001, Num(game.Sent("TreasuryVault:claimTreasury", before)["chest_id"]));
            Assert.Equal(gold + 300, PlayerData.inst.hostPlayer.Currency);
            Assert.Equal(0, AllianceTreasuryCountManager.Instance.UnOpenedChestCount);
            // After the claim the list is requested again.
            game.Sent("TreasuryVault:getTreasuryVaultList", lists);
            row = chests.grid.GetComponentsInChildren<UILabel>().Single(l => l.text.Contains("Guild Leader"));
            // The claimed row now starts with [888888].
            Assert.StartsWith("[888888]", row.text);
            before = Count("TreasuryVault:claimTreasury");
            UICamera.Click(row.gameObject);
            game.Frames(5);
            // Clicking a claimed row sends no claim, even after five frames.
            Assert.Equal(before, Count("TreasuryVault:claimTreasury"));

            lists = Count("TreasuryVault:getTreasuryVaultList");
            // The library tab hides the chest page and asks for the list with type "library".
            UICamera.Click(Field<UIToggle>(dialog, "_ToggleChestLibrary").gameObject);
            dialog.OnToggleValueChanged();
            Assert.False(chests.gameObject.activeSelf);
            ChestLibraryPage library = Field<ChestLibraryPage>(dialog, "_ChestLibraryPage");
            Assert.Equal("library", game.Sent("TreasuryVault:getTreasuryVaultList", lists)["type"].ToString());
            before = Count("TreasuryVault:sendAllianceTreasury");
            // The only row besides the template is sent to the alliance as chest 8101, which makes
            // one unopened chest.
            UICamera.Click(library.grid.GetComponentsInChildren<UILabel>().Single(l => l.gameObject != library.rowTemplate.gameObject).gameObject);
            Assert.Equal(8101, Num(game.Sent("TreasuryVault:sendAllianceTreasury", before)["chest_id"]));
            Assert.Equal(1, AllianceTreasuryCountManager.Instance.UnOpenedChestCount);
            // The library empties after the send, which the test waits for.
            Assert.True(game.Until(() => library.emptyTip.gameObject.activeSelf));
            lists = Count("TreasuryVault:getTreasuryVaultList");
            UICamera.Click(Field<UIToggle>(dialog, "_ToggleAllianceChest").gameObject);
            dialog.OnToggleValueChanged();
            game.Sent("TreasuryVault:getTreasuryVaultList", lists);
            // Back on the alliance tab, the sent chest is listed under the player's name.
            Assert.Contains(chests.grid.GetComponentsInChildren<UILabel>(), l => l.text.EndsWith("  " + PlayerData.inst.userData.userName));

            // The personal tab: the player's own chest (the seed's 400 gold) shared with the alliance,
            // whose members (the player too) each claim its gold.
            PersonalChestPage personal = Field<PersonalChestPage>(dialog, "_PersonalChestPage");
            before = Count("TreasuryVault:getUserTreasureChestInfo");
            UICamera.Click(Field<UIToggle>(dialog, "_TogglePersonalChest").gameObject);
            dialog.OnToggleValueChanged();
            game.Sent("TreasuryVault:getUserTreasureChestInfo", before);
            // The personal tab has one row besides the template, not yet sent.
            row = personal.grid.GetComponentsInChildren<UILabel>().Single(l => l.gameObject != personal.rowTemplate.gameObject);
            Assert.DoesNotContain("[888888]", row.text);
            before = Count("TreasuryVault:sendUserTreasury");
            UICamera.Click(row.gameObject);
            // Sending it marks chest 8201 as sent, and the test waits for its row to start with
            // [888888].
            Assert.Equal(8201, Num(game.Sent("TreasuryVault:sendUserTreasury", before)["chest_id"]));
            Assert.True(DBManager.inst.DB_UserTreasureChest.Get(8201).Sent);
            Assert.True(game.Until(() => personal.grid.GetComponentsInChildren<UILabel>().Any(l => l.text.StartsWith("[888888]"))));
            lists = Count("TreasuryVault:getTreasuryVaultList");
            UICamera.Click(Field<UIToggle>(dialog, "_ToggleAllianceChest").gameObject);
            dialog.OnToggleValueChanged();
            game.Sent("TreasuryVault:getTreasuryVaultList", lists);
            gold = PlayerData.inst.hostPlayer.Currency;
            before = Count("TreasuryVault:claimTreasury");
            // The shared chest is the player's unclaimed row containing "16001"; claiming it gives
            // the 400 gold.
            UICamera.Click(chests.grid.GetComponentsInChildren<UILabel>().Single(l => l.text.EndsWith("  " + PlayerData.inst.userData.userName) && !l.text.StartsWith("[888888]") && l.text.Contains("16001")).gameObject);
            game.Sent("TreasuryVault:claimTreasury", before);
            Assert.Equal(gold + 400, PlayerData.inst.hostPlayer.Currency);
        }

        [Fact]
        public void StartsOneAllianceTimerQuestAndCollectsACompletedOne()
        {
            EnsureJoined();
            UIManager.inst.publicHUD.OnQuestBtnPressed();
            QuestDlg quests = Dlg<QuestDlg>("QuestDlg");
            int before = Count("Quest:loadAllianceQuest");
            quests.SelectedAllainceQuest();
            game.Sent("Quest:loadAllianceQuest", before);
            // Loading the alliance quests shows their content.
            Assert.True(quests.allianceContent.activeSelf);
            // Finds a row by the quest's name from config; Single throws unless exactly one row
            // has it.
            Func<long, AllianceQuestItemRenderer> row = id => quests.allianceQuestDlg.container.GetComponentsInChildren<AllianceQuestItemRenderer>()
                .Single(r => r.questName.text == ConfigManager.inst.DB_AllianceQuest.Get(id).Name);
            // 17001 can be started, and 17002 is complete with Claim showing.
            Assert.True(row(17001).start.gameObject.activeSelf);
            Assert.False(row(17001).claim.gameObject.activeSelf);
            Assert.True(row(17002).claim.gameObject.activeSelf);

            before = Count("Quest:startTimerQuest");
            row(17001).StartQuest();
            // Starting 17001 makes it active, hides its Start and shows its progress bar.
            Assert.Equal(17001, Num(game.Sent("Quest:startTimerQuest", before)["quest_id"]));
            Assert.Equal(DB.TimerQuestData.QuestStatus.STATUS_ACTIVE, DBManager.inst.DB_Local_TimerQuest.Get(17001).status);
            Assert.False(row(17001).start.gameObject.activeSelf);
            Assert.True(row(17001).progressBar.gameObject.activeSelf);
            // With 17001 running, Start on 17003 is disabled.
            Assert.False(row(17003).start.isEnabled);

            long bag = DBManager.inst.DB_Item.GetQuantity(20011);
            long honor = PlayerData.inst.userData.currency.honor;
            before = Count("Quest:collectTimerQuestReward");
            row(17002).ClaimQuest();
            // Collecting 17002 marks it collected, adds 2 of item 20011 and 20 honor, and hides
            // its Claim.
            Assert.Equal(17002, Num(game.Sent("Quest:collectTimerQuestReward", before)["quest_id"]));
            Assert.Equal(DB.TimerQuestData.QuestStatus.STATUS_COLLECTED, DBManager.inst.DB_Local_TimerQuest.Get(17002).status);
            Assert.Equal(bag + 2, DBManager.inst.DB_Item.GetQuantity(20011));
            Assert.False(row(17002).claim.gameObject.activeSelf);
            Assert.Equal(honor + 20, PlayerData.inst.userData.currency.honor);
        }
    }
}
