/*
 * Drives the world map end to end through the same handlers a player's taps reach (HUD buttons,
 * tile taps, touch-circle buttons, dialog buttons), then checks the requests the client sent, the
 * fixture server's state and the client's DB tables. Most checks follow one pattern: the count of
 * a request is taken before an action, and Sent waits for a newer one and returns it. Server-side
 * time moves on only while the map is moved away and back, so RevisitUntil and CallMarchesHome do
 * this once a second until the awaited state arrives. Errors and exceptions the game logs are
 * collected per test and added to failure messages. Tests that use an alliance or a march undo
 * them in their finally blocks, so later tests start from a city with no marches and no alliance.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The world map jobs: the kingdom map, search and mini map, bookmarks,
    /// marches, gathering, own marches and recall, scouting, rallies,
    /// monsters, event boss camps, the kingdom boss, the throne, the kingdom's
    /// buffs, the kingdom history, the abyss sign-up and artifacts. Each map test enters the map through the HUD's world button
    /// and leaves it the same way.
    /// </summary>
    [Collection("Game")]
    public class WorldTests : System.IDisposable
    {
        /// <summary>
        /// The fixture shared by every test in the "Game" collection; its Received(action) list
        /// counts the requests seen per action name, which every before/after check here depends
        /// on.
        /// </summary>
        private readonly GameFixture game;
        /// <summary>
        /// Gathers the message and stack trace of each Error or Exception the game logs during one
        /// test, for failure messages and for the checks that no "Exception" text was logged.
        /// </summary>
        private readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

        /// <summary>
        /// xUnit builds a new instance for each test, so errors starts empty for each test and
        /// game.Fresh() runs before each one. The log handler is added after Fresh, so anything
        /// logged while the fixture resets is not collected, and it is removed again in Dispose.
        /// </summary>
        public WorldTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
        }

        /// <summary>
        /// Warnings and plain logs are dropped; only Exception and Error entries are kept, each as
        /// its message line followed by its stack trace.
        /// </summary>
        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                errors.AppendLine(condition).AppendLine(stackTrace);
            }
        }

        /// <summary>
        /// Read from PVPSystem.Instance at every use rather than stored, so it refers to the map
        /// that is current when the line runs; callers use it between EnterMap and LeaveMap.
        /// </summary>
        private PVPMap Map
        {
            get { return PVPSystem.Instance.Map; }
        }

        /// <summary>
        /// Requires city mode, waits five frames, then presses the HUD's world button and waits up
        /// to 30 for PVP mode with the system both available and ready. On a timeout the message
        /// shows the game mode, how many block requests were seen, whether the map data loaded, the
        /// last eight server handler keys (newest first) and the logged errors.
        /// </summary>
        private void EnterMap()
        {
            Assert.Equal(GameEngine.GameMode.CityMode, GameEngine.Instance.CurrentGameMode);
            game.Frames(5);
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode
                && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady, 30), GameEngine.Instance.CurrentGameMode + " blocks " + game.Received("Map:enterKingdomBlock").Count + " loaded " + PVPMapData.MapData.IsLoaded + " last " + string.Join(",", game.Server.Handlers.Received().Select(r => r.Key).Reverse().Take(8)) + " " + errors);
        }

        /// <summary>
        /// Popups and the touch circle are closed before the same world button toggles the game
        /// back to city mode; the wait for city mode uses the fixture's default timeout, and five
        /// frames follow, matching the five frames EnterMap waits before it starts.
        /// </summary>
        private void LeaveMap()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseKingdomTouchCircle();
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
            game.Frames(5);
        }

        /// <summary>Taps the tile and presses the touch circle's button showing the sprite.</summary>
        private void Press(long x, long y, string sprite)
        {
            // The tap opens the kingdom touch circle for that tile of kingdom 1; GetCircleBtn
            // looks up a button by its sprite name, so a null here means the circle does not offer
            // that action on this tile and the test fails at this point rather than at the click.
            // Two frames let the click's dialog or request appear.
            Map.OnTileClicked(new Coordinate(1, x, y));
            KingdomTouchCircleBtn button = KingdomTouchCircle.Instance.GetCircleBtn(sprite);
            Assert.NotNull(button);
            UICamera.Click(button.gameObject);
            game.Frames(2);
        }

        /// <summary>Joins the alliance STG from the HUD's alliance button (the join screen's list).</summary>
        private void JoinStg()
        {
            // The join list fills after opening, so the wait is for a label that starts with
            // "[STG]"; clicking that label's object selects the alliance before OnJoinClick. The
            // join request count is taken after the selection and before the join, so only the
            // join's own request satisfies the wait.
            UIManager.inst.publicHUD.OnAllianceBtnPressed();
            AllianceJoinDlg join = UIManager.inst.GetDlg<AllianceJoinDlg>("Alliance/AllianceJoinDlg");
            Assert.True(game.Until(() => join.grid.GetComponentsInChildren<UILabel>().Any(l => l.text.StartsWith("[STG]"))));
            UICamera.Click(join.grid.GetComponentsInChildren<UILabel>().First(l => l.text.StartsWith("[STG]")).gameObject);
            int joins = game.Received("Alliance:joinAlliance").Count;
            join.OnJoinClick();
            Sent("Alliance:joinAlliance", joins);
            UIManager.inst.CloseDlg();
        }

        /// <summary>Leaves the alliance through its home's Leave button (the alliance tests' way).</summary>
        private void LeaveAlliance()
        {
            // Leaving goes through AllianceTests' helper; afterwards the loop closes dialogs until
            // no "Alliance/AllianceDlg" remains, however many are stacked, and two frames let the
            // closes settle.
            AllianceTests.LeaveThroughHome(game);
            UIManager.inst.CloseAllPopup();
            while (UIManager.inst.IsDlgExist("Alliance/AllianceDlg"))
            {
                UIManager.inst.CloseDlg();
            }
            game.Frames(2);
        }

        /// <summary>The row of the march's job in the map's timer list.</summary>
        private static TimerRenderer Timer(long marchId)
        {
            // Searches the timer HUD including inactive rows, skips rows with no job, and returns
            // null when no row carries the march; SingleOrDefault throws if two rows carry the
            // same march id.
            return UIManager.inst.timerHUD.GetComponentsInChildren<TimerRenderer>(true).SingleOrDefault(t => t.Job != null && t.Job.MarchID == marchId);
        }

        /// <summary>Moves the map away and back to the tile, which asks the server for its blocks anew.</summary>
        private void Revisit(long x, long y)
        {
            // Visits the far tile (600, 1200) and then the given tile; each GotoLocation must send
            // a new "Map:enterKingdomBlock" request before the next step, so one call waits for
            // two requests and the returned blocks carry the server's latest word on the tile.
            foreach (Coordinate place in new[] { new Coordinate(1, 600, 1200), new Coordinate(1, x, y) })
            {
                int blocks = game.Received("Map:enterKingdomBlock").Count;
                Map.GotoLocation(place);
                Sent("Map:enterKingdomBlock", blocks);
            }
        }

        /// <summary>Revisits the tile each second until the server's word on it holds (a march's time counts in whole seconds).</summary>
        private void RevisitUntil(long x, long y, System.Func<bool> done)
        {
            // Runs at most eight rounds and checks done before each, so an already true condition
            // costs nothing. Each round first lets the Until with an always-false condition run
            // out its one-unit timeout, then revisits. It asserts nothing itself; callers assert
            // the same condition afterwards. For example, a march due in three seconds ends after
            // about three rounds.
            for (int i = 0; i < 8 && !done(); i++)
            {
                game.Until(() => false, 1);
                Revisit(x, y);
            }
        }

        /// <summary>The newest report of the type, from its row in the mail screen's tab (the HUD's mail button).</summary>
        private T OpenReport<T>(MailCategory category, MailType type) where T : Object
        {
            // The tab is chosen by sending "OnClick" to the toggle whose name equals the
            // category's name. Among the loaded rows of the given type, the one with the highest
            // mailID is taken as the newest; its click opens the report, which is then found by
            // type. The check fails if no report object exists or any logged error contains
            // "Exception".
            UIManager.inst.publicHUD.OnMailBtnPressed();
            MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
            mails.toggles.First(t => t.name == category.ToString()).SendMessage("OnClick");
            MailListRender row = null;
            Assert.True(game.Until(() => (row = mails.wc.GetComponentsInChildren<MailListRender>().Where(r => r.mail != null && r.mail.type == type).OrderByDescending(r => r.mail.mailID).FirstOrDefault()) != null), errors.ToString());
            row.OnClick();
            T report = Object.FindObjectOfType<T>();
            Assert.True(report != null && !errors.ToString().Contains("Exception"), errors.ToString());
            return report;
        }

        private static void CloseReport()
        {
            // Closes the report popup first, then the mail dialog under it.
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }

        /// <summary>game.Sent, telling the errors the game logged when the action was not sent.</summary>
        private JsonObject Sent(string action, int before)
        {
            // Callers take game.Received(action).Count before the action and pass it here; with a
            // count of 3, this waits until a fourth request arrives and returns the request
            // game.Sent finds after those three. The failure message carries the errors this test
            // logged.
            Assert.True(game.Until(() => game.Received(action).Count > before), action + " was not sent\n" + errors);
            return game.Sent(action, before);
        }

        /// <summary>
        /// Brings the player's marches home as the player does, on the map (from the city it goes there
        /// and back through the HUD's world button): the map moves away and back each second until the
        /// server's word that all are home, and each march whose row in the map's timers offers its
        /// return (once it stays out) is called back there.
        /// </summary>
        private void CallMarchesHome() => CallMarchesHome(game);

        internal static void CallMarchesHome(GameFixture game)
        {
            // From the city, this branch enters the map, calls itself once in map mode (where the
            // city check fails and the loop below runs), and leaves the map again in finally, so a
            // failed assertion inside still returns the game to city mode. With no marches out in
            // the city, the branch is skipped and the loop does nothing.
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && DB.DBManager.inst.DB_March.marchOwner.Count > 0)
            {
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady, 30));
                try
                {
                    CallMarchesHome(game);
                }
                finally
                {
                    UIManager.inst.publicHUD.OnWorldBtnPressed();
                    Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                    game.Frames(5);
                }
                return;
            }
            // At most 40 rounds, stopping early once marchOwner is empty; the final Assert.Empty
            // fails if marches are still out after the last round.
            for (int i = 0; i < 40 && DB.DBManager.inst.DB_March.marchOwner.Count > 0; i++)
            {
                // ToList takes a copy first, so marchOwner can change while recalls are sent
                // without breaking the enumeration.
                foreach (long id in DB.DBManager.inst.DB_March.marchOwner.ToList())
                {
                    DB.MarchData march = DB.DBManager.inst.DB_March.Get(id);
                    TimerRenderer row = Timer(id);
                    // Marches already returning are skipped, and so are those whose timer row is
                    // missing or whose return button is hidden; these are retried in later rounds
                    // once the row offers its return.
                    if (march != null && march.state != DB.MarchData.MarchState.returning && row != null && row.m_Return.gameObject.activeSelf)
                    {
                        // The row's return may send either a march recall or a scout recall, so
                        // the two counts are summed before and after; any new one of either
                        // satisfies the wait.
                        int recalls = game.Received("PVP:recallMarch").Count + game.Received("PVP:recallScout").Count;
                        row.OnReturn();
                        Assert.True(game.Until(() => game.Received("PVP:recallMarch").Count + game.Received("PVP:recallScout").Count > recalls));
                        game.Frames(5);
                    }
                }
                // About one second passes, then the map goes to (600, 1200) and back to the
                // player's city location, each move waiting for a block request; this is how
                // marches that have arrived home are removed from marchOwner.
                game.Until(() => false, 1);
                foreach (Coordinate place in new[] { new Coordinate(1, 600, 1200), PlayerData.inst.playerCityData.cityLocation })
                {
                    int blocks = game.Received("Map:enterKingdomBlock").Count;
                    PVPSystem.Instance.Map.GotoLocation(place);
                    game.Sent("Map:enterKingdomBlock", blocks);
                }
            }
            Assert.Empty(DB.DBManager.inst.DB_March.marchOwner);
        }

        /// <summary>
        /// Calls off the player's rallies as their leader does: each from its march's row in the map's
        /// timers (the rally's detail), its disband button and the confirmation.
        /// </summary>
        private void CancelRallies() => CancelRallies(game);

        internal static void CancelRallies(GameFixture game)
        {
            // Picks the player's marches that are not returning and whose rallyId finds a row in
            // DB_Rally; ToList takes a copy before the dialogs change the tables.
            foreach (DB.MarchData march in DB.DBManager.inst.DB_March.marchOwner.Select(DB.DBManager.inst.DB_March.Get)
                .Where(m => m != null && m.state != DB.MarchData.MarchState.returning && DB.DBManager.inst.DB_Rally.Get(m.rallyId) != null).ToList())
            {
                Timer(march.marchId).OnView();
                AllianceRallyDetailPopUp detail = null;
                // AllianceRallyInfo's rally is read through its non-public instance property
                // "Data" by reflection, so the wait can tell when the detail shows this march's
                // rally rather than an older one.
                System.Reflection.PropertyInfo shown = typeof(AllianceRallyInfo).GetProperty("Data", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // Waits until the rally detail dialog exists and its info shows the rally whose
                // DataID equals the march's rallyId.
                Assert.True(game.Until(() => (detail = UIManager.inst.GetDlg<AllianceRallyDetailPopUp>("Alliance/AllianceRallyDetialDlg")) != null
                    && (shown.GetValue(detail.info) as RallyInfoData)?.DataID == march.rallyId));
                // The cancel takes two steps, the detail's cancel button and the right button of
                // the confirmation, and the request count is taken before both, so only this
                // cancel's request ends the wait.
                int cancels = game.Received("Rally:cancelRally").Count;
                detail.info.OnCancelRallyClick();
                Object.FindObjectOfType<DoubleButtonPopup>().OnRightButtonPressed();
                game.Sent("Rally:cancelRally", cancels);
                UIManager.inst.CloseAllPopup();
                // Popups go first, then detail dialogs until none is left, so the next rally's
                // detail opens fresh.
                while (UIManager.inst.IsDlgExist("Alliance/AllianceRallyDetialDlg"))
                {
                    UIManager.inst.CloseDlg();
                }
            }
        }

        private static long Number(JsonNode node)
        {
            // Goes through the node's text, so a JSON number such as 104 becomes 104L; text that
            // is not a whole number throws a FormatException.
            return long.Parse(node.ToString());
        }

        [Fact]
        public void WorldButtonLoadsTheKingdomTilesAndSearchAndMiniMapMoveTheView()
        {
            // The count is taken before entering, so the check below proves that entering the map
            // sent at least one new block request.
            int blocks = game.Received("Map:enterKingdomBlock").Count;
            EnterMap();
            try
            {
                // The newest block request after entering is expected at 1, 100, 200, where the
                // player's city view opens; the tiles checked next come from the blocks the server
                // returned.
                JsonObject block = game.Received("Map:enterKingdomBlock").Last();
                Assert.True(game.Received("Map:enterKingdomBlock").Count > blocks);
                Assert.Equal(new long[] { 1, 100, 200 }, new[] { Number(block["k"]), Number(block["x"]), Number(block["y"]) });
                DynamicMapData map = PVPMapData.MapData;
                Assert.Equal(TileType.Resource1, map.GetTileAt(1, 102, 204).TileType);
                Assert.Equal(TileType.Encounter, map.GetTileAt(1, 98, 206).TileType);
                TileData rival = map.GetTileAt(1, 104, 196);
                Assert.Equal(TileType.City, rival.TileType);
                Assert.Equal("Rival Lord", rival.OwnerName);

                // A tap on a foreign city opens the circle with the hostile actions.
                Map.OnTileClicked(new Coordinate(1, 104, 196));
                // A foreign city's circle offers scout and attack; it is closed directly before
                // the search so it does not cover the search popup.
                Assert.True(KingdomTouchCircle.Instance.IsOpen);
                Assert.NotNull(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_scout"));
                Assert.NotNull(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_attack"));
                UIManager.inst.CloseKingdomTouchCircle();

                // The HUD names the kingdom; its search button asks for a place far enough away to need new blocks.
                Assert.EndsWith("#1", UIManager.inst.publicHUD.kingdomLabel.text);
                blocks = game.Received("Map:enterKingdomBlock").Count;
                UIManager.inst.publicHUD.OnSearchBtnPressed();
                PopupSearchCoordinates search = UIManager.inst.GetDlg<PopupSearchCoordinates>("PopupSearchCoordinates");
                // The search popup starts at the current X of 100. A typed 5000 is clamped by
                // OnXInputChanged to the kingdom's width minus one, taken from TilesPerKingdom.x;
                // 200 and 400 are within range and kept.
                Assert.Equal("100", search.XInput.value);
                search.XInput.value = "5000";
                search.OnXInputChanged();
                Assert.Equal(((int)map.TilesPerKingdom.x - 1).ToString(), search.XInput.value);
                search.XInput.value = "200";
                search.OnXInputChanged();
                search.YInput.value = "400";
                search.OnYInputChanged();
                search.OnGotoButtonPressed();
                // Going to (200, 400) is far enough from (100, 200) to need a new block request,
                // and that request carries the new coordinates, which also become the map's
                // CurrentKXY.
                JsonObject far = Sent("Map:enterKingdomBlock", blocks);
                Assert.Equal(new long[] { 200, 400 }, new[] { Number(far["x"]), Number(far["y"]) });
                Assert.Equal(new Coordinate(1, 200, 400), Map.CurrentKXY);

                // The HUD's mini map loads the kingdom's wonder flags; a click on it takes the map there.
                int flags = game.Received("wonder:loadWonderMapData").Count;
                UIManager.inst.publicHUD.OnMiniMapBtnPressed();
                // The wonder flag request must include kingdom 1 among its world_ids; the arrow
                // and label to kingdom 2 are checked on the mini map's centre controller.
                JsonObject wonders = Sent("wonder:loadWonderMapData", flags);
                Assert.Contains(1L, wonders["world_ids"].AsArray().Select(Number));
                // The arrow to the neighbour kingdom 2 shows, named by its wonder.
                MiniMapController center = MiniMapSystem.Instance.TheCamera.Center;
                Assert.True(center.ArrowRight.activeSelf);
                Assert.Equal("#2 Brightvale", center.RightLabel.text);
                // A click on the mini map closes it, so its Instance becomes null, and moves the
                // main map to the clicked tile.
                MiniMapSystem.Instance.TheCamera.OnClicked(new Coordinate(1, 102, 204));
                Assert.Null(MiniMapSystem.Instance);
                Assert.Equal(new Coordinate(1, 102, 204), Map.CurrentKXY);
                // Its back button leaves it where the map was.
                UIManager.inst.publicHUD.OnMiniMapBtnPressed();
                // The second opening expects the count to reach flags + 2, one above the first
                // opening; the back button then closes the mini map and leaves CurrentKXY at (102,
                // 204).
                Sent("wonder:loadWonderMapData", flags + 1);
                UIManager.inst.publicHUD.OnMiniMapBackBtnPressed();
                Assert.Null(MiniMapSystem.Instance);
                Assert.Equal(new Coordinate(1, 102, 204), Map.CurrentKXY);

                // The HUD's world button lists the kingdoms (the world's "world_map" rows come with them); a
                // kingdom's tile takes the map into it.
                int worlds = game.Received("Map:loadWorldMap").Count;
                UIManager.inst.publicHUD.OnWorldListBtnPressed();
                Sent("Map:loadWorldMap", worlds);
                // Kingdom 1's row in DB_WorldMap comes from the world list reply and is checked as
                // "opened" before its tile is found among the world map's tile renderers, inactive
                // ones included, by kid 1.
                Assert.Equal("opened", DB.DBManager.inst.DB_WorldMap.Get(1).State);
                WonderTileRender kingdom = WorldSystem.Instance.WMap.GetComponentsInChildren<WonderTileRender>(true).Single(t => t.data.kid == 1);
                Assert.Equal("Kingdom 1 #1", kingdom.wonderName.text);
                // The kingdom tile's click closes the world view, so WorldSystem.Instance becomes
                // null, and the PVP map is available again for LeaveMap.
                kingdom.OnClicked();
                Assert.Null(WorldSystem.Instance);
                Assert.True(PVPSystem.Instance.IsAvailable);
            }
            finally
            {
                LeaveMap();
            }
        }

        [Fact]
        public void BookmarkATileListsItAndDeletingRemovesIt()
        {
            EnterMap();
            try
            {
                int added = game.Received("Player:addBookmark").Count;
                // The create popup takes its fields from the tapped tile; its Y label shows 204.
                // The request carries the typed name and the tile's location, and the client's
                // DB_Bookmark row is keyed by the coordinate.
                Press(102, 204, "bookmark_location");
                BookmarkCreatePopup create = Object.FindObjectOfType<BookmarkCreatePopup>();
                Assert.Equal("204", create.m_Y.text);
                create.m_Input.value = "Farm";
                create.OnCreatePressed();
                JsonObject bookmark = Sent("Player:addBookmark", added);
                Assert.Equal("Farm", bookmark["name"].ToString());
                Assert.Equal(102, Number(bookmark["location"]["x"]));
                Assert.Equal("Farm", DB.DBManager.inst.DB_Bookmark.Get(DB.Bookmark.GetKey(new Coordinate(1, 102, 204))).markName);

                UIManager.inst.publicHUD.OnBookmarkBtnPressed();
                BookmarkPopup list = Object.FindObjectOfType<BookmarkPopup>();
                // After OnToggleValueChanged the list shows the new bookmark, so its empty-list
                // tip is hidden.
                list.OnToggleValueChanged();
                Assert.False(list.m_Tip.activeSelf);
                // Its row's edit renames it, on the server too.
                list.GetComponentsInChildren<BookmarkItemRenderer>().Single(r => r.Bookmark != null).OnEditClick();
                BookmarkUpdatePopup rename = Object.FindObjectOfType<BookmarkUpdatePopup>();
                rename.m_Input.value = "Home farm";
                int renamed = game.Received("Player:modifyBookmark").Count;
                rename.OnUpdatePressed();
                Assert.Equal("Home farm", Sent("Player:modifyBookmark", renamed)["name"].ToString());
                Assert.Equal("Home farm", game.Server.Handlers.State.Table("user_bookmark").Single()["name"].ToString());
                // Ticking "all" selects every listed bookmark, so the count shows "1"; the delete
                // request lists the coordinate as [kingdom, x, y] arrays, the DB row goes and the
                // empty tip shows again.
                list.m_All.value = true;
                list.OnAllChanged();
                Assert.Equal("1", list.m_Count.text);
                int deleted = game.Received("Player:deleteMultiBookmarks").Count;
                list.OnDeleteClick();
                Assert.Equal("[[1,102,204]]", Sent("Player:deleteMultiBookmarks", deleted)["coords"].ToString());
                Assert.Null(DB.DBManager.inst.DB_Bookmark.Get(DB.Bookmark.GetKey(new Coordinate(1, 102, 204))));
                Assert.True(list.m_Tip.activeSelf);
            }
            finally
            {
                LeaveMap();
            }
        }

        [Fact]
        public void AttackOnAForeignCitySendsTheMarchAndFullSlotsRefuseTheNext()
        {
            EnterMap();
            try
            {
                // The city's first-tier infantry count is taken before the dialog, since the
                // slider's range and the troops left afterwards are both measured from it.
                long infantry = PlayerData.inst.playerCityData.cityTroops.GetTroopsCount("infantry_t1");
                int marches = game.Received("PVP:startMarch").Count;
                Press(104, 196, "icon_kingdom_attack");
                MarchAllocDlg dialog = UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg");
                Assert.NotNull(dialog);
                // The infantry's count is chosen on its slider: dragged to a quarter of the bar, then
                // raised while its increase button is held.
                TroopSlider slider = dialog.GetComponentsInChildren<TroopSlider>().Single(t => t.troopInfo != null && t.troopInfo.ID == "infantry_t1");
                // The first drag moves left by the full bar width, which pushes the slider to zero
                // whatever it started at; the second moves right by a quarter of the width. With
                // 1,000 infantry the count becomes 1000 / 4 = 250 (integer division).
                UICamera.Press(slider.SLD_troopSlider.gameObject);
                UICamera.Drag(new Vector2(-slider.SLD_troopSlider.backgroundWidget.width, 0));
                UICamera.Drag(new Vector2(slider.SLD_troopSlider.backgroundWidget.width / 4f, 0));
                UICamera.Release();
                Assert.Equal(infantry / 4, slider.troopCount);
                // Holding the increase button for three frames must raise the count above the
                // quarter; the exact step is not checked, but the request's infantry count must
                // equal the slider's final count.
                slider.OnIncreaseButtonDown();
                game.Frames(3);
                slider.OnIncreaseButtonUp();
                Assert.True(slider.troopCount > infantry / 4, errors.ToString());
                dialog.OnMarchButtonClick();
                JsonObject march = Sent("PVP:startMarch", marches);
                Assert.Equal("city_attack", march["march_type"].ToString());
                Assert.Equal(new long[] { 1, 104, 196 }, new[] { Number(march["k"]), Number(march["x"]), Number(march["y"]) });
                Assert.True(march["troops"]["infantry_t1"] != null, march.ToJsonString());
                long sent = Number(march["troops"]["infantry_t1"]);
                Assert.Equal(slider.troopCount, sent);
                // The newest owner march is the attack; its target uid 1003 is the rival city's
                // owner, and the city's infantry falls by the number sent.
                DB.MarchData row = DB.DBManager.inst.DB_March.Get(DB.DBManager.inst.DB_March.marchOwner.Last());
                Assert.Equal(DB.MarchData.MarchType.city_attack, row.type);
                Assert.Equal(1003, row.targetUid);
                Assert.Equal(infantry - sent, PlayerData.inst.playerCityData.cityTroops.GetTroopsCount("infantry_t1"));
                Assert.False(UIManager.inst.IsDlgExist("MarchAllocDlg"), errors.ToString());

                // Encamping fills the second and last slot: a further attack is refused on the map.
                Press(110, 210, "icon_kingdom_occupy");
                dialog = UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg");
                dialog.OnMarchButtonClick();
                Assert.Equal("encamp", Sent("PVP:startMarch", marches + 1)["march_type"].ToString());
                Assert.Equal(2, DB.DBManager.inst.DB_March.GetUsedMarchSlotCount());
                Press(104, 196, "icon_kingdom_attack");
                Assert.False(UIManager.inst.IsDlgExist("MarchAllocDlg"));
                Assert.Equal(marches + 2, game.Received("PVP:startMarch").Count);
            }
            finally
            {
                CallMarchesHome();
                LeaveMap();
            }
        }

        [Fact]
        public void GatherMarchTakesTheResourceTileAndItsInfoShowsTheGathering()
        {
            EnterMap();
            try
            {
                // A free resource tile: its info is the kingdom's help.
                Press(102, 204, "icon_kingdom_description");
                Assert.NotNull(Object.FindObjectOfType<InfoKingdom>());
                UIManager.inst.CloseAllPopup();

                int marches = game.Received("PVP:startMarch").Count;
                Press(102, 204, "icon_kingdom_occupy");
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                JsonObject march = Sent("PVP:startMarch", marches);
                Assert.Equal("gather", march["march_type"].ToString());
                long id = DB.DBManager.inst.DB_March.marchOwner.Last();
                Assert.Equal(DB.MarchData.MarchState.marching, DB.DBManager.inst.DB_March.Get(id).state);

                // Once there, the gatherers hold the tile and its info is theirs.
                RevisitUntil(102, 204, () => DB.DBManager.inst.DB_March.Get(id).state == DB.MarchData.MarchState.gathering);
                Assert.Equal(DB.MarchData.MarchState.gathering, DB.DBManager.inst.DB_March.Get(id).state);
                TileData tile = PVPMapData.MapData.GetTileAt(1, 102, 204);
                Assert.Equal(PlayerData.inst.uid, tile.OwnerID);
                Assert.Equal(id, tile.MarchID);
                Press(102, 204, "icon_kingdom_description");
                ResourceTileDlg info = UIManager.inst.GetDlg<ResourceTileDlg>("ResourceInfoDlg");
                Assert.NotNull(info);
                Assert.Equal("Lv.1", info.levelLabel.text);
                Assert.True(info.recallButton.isEnabled);

                // Called back from there after a while, the gatherers bring home what they gathered at the
                // tile's rate (tile_statistics): the tile holds that much less and the report tells it.
                double food = PlayerData.inst.playerCityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD);
                // Two units pass before the recall so some resource has been gathered. The
                // gathered amount is taken as 8000 minus the tile's value after the recall: a
                // value of 7,700 gives 300, inside the accepted 200 to 500.
                game.Until(() => false, 2);
                int recalls = game.Received("PVP:recallMarch").Count;
                info.OnRecallClicked();
                Assert.Equal(id, Number(Sent("PVP:recallMarch", recalls)["march_id"]));
                long gathered = 8000 - PVPMapData.MapData.GetReferenceAt(new Coordinate(1, 102, 204)).Value;
                Assert.InRange(gathered, 200, 500);
                RevisitUntil(102, 204, () => DB.DBManager.inst.DB_March.Get(id) == null);
                // Once the march is gone, the city's food must have grown by at least the gathered
                // amount and by no more than 100 above it.
                Assert.InRange(PlayerData.inst.playerCityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.FOOD) - food, gathered, gathered + 100);
                GatherReportPopup report = OpenReport<GatherReportPopup>(MailCategory.Report, MailType.MAIL_TYPE_GATHERING_REPORT);
                // The gathering report's food label must equal the gathered amount formatted with
                // thousands separators, as Utils.FormatThousands writes it.
                Assert.Equal(Utils.FormatThousands(gathered.ToString()), report.resourceComponent.food.GetComponentInChildren<UILabel>().text);
                CloseReport();
            }
            finally
            {
                CallMarchesHome();
                LeaveMap();
            }
        }

        [Fact]
        public void OwnCampShowsItsTroopsAndRecallBringsThemHome()
        {
            EnterMap();
            try
            {
                // The city's total troop count is taken before the camp leaves, so the final check
                // proves that every troop sent came back.
                long troopsBefore = PlayerData.inst.playerCityData.cityTroops.totalTroopsCount;
                int marches = game.Received("PVP:startMarch").Count;
                Press(112, 212, "icon_kingdom_occupy");
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                Assert.Equal("encamp", Sent("PVP:startMarch", marches)["march_type"].ToString());
                long id = DB.DBManager.inst.DB_March.marchOwner.Last();
                long sent = DB.DBManager.inst.DB_March.Get(id).troopsInfo.totalCount;
                // The tile becomes a Camp once the march reaches "encamping"; the camp's army view
                // then shows the march's total troop count as text.
                RevisitUntil(112, 212, () => DB.DBManager.inst.DB_March.Get(id).state == DB.MarchData.MarchState.encamping);
                Assert.Equal(TileType.Camp, PVPMapData.MapData.GetTileAt(1, 112, 212).TileType);
                Assert.Equal(DB.MarchData.MarchState.encamping, DB.DBManager.inst.DB_March.Get(id).state);

                // The camp's details list the troops in it.
                Press(112, 212, "icon_kingdom_view_army");
                MarchDetailPopUp detail = Object.FindObjectOfType<MarchDetailPopUp>();
                Assert.Equal(sent.ToString(), detail.troopsCount.text);
                UIManager.inst.CloseAllPopup();

                // Recalled, the camp goes and the troops come home after the way back.
                int recalls = game.Received("PVP:recallMarch").Count;
                // The back-to-city button recalls the camp; the march turns to returning and the
                // Camp tile is gone at once, before any revisit. The revisits then wait until the
                // march row itself is removed.
                Press(112, 212, "icon_kingdom_back_city");
                Assert.Equal(id, Number(Sent("PVP:recallMarch", recalls)["march_id"]));
                Assert.Equal(DB.MarchData.MarchState.returning, DB.DBManager.inst.DB_March.Get(id).state);
                Assert.NotEqual(TileType.Camp, PVPMapData.MapData.GetTileAt(1, 112, 212).TileType);
                RevisitUntil(112, 212, () => DB.DBManager.inst.DB_March.Get(id) == null);
                Assert.Null(DB.DBManager.inst.DB_March.Get(id));
                Assert.Equal(troopsBefore, PlayerData.inst.playerCityData.cityTroops.totalTroopsCount);
            }
            finally
            {
                CallMarchesHome();
                LeaveMap();
            }
        }

        [Fact]
        public void ScoutingAForeignCityConfirmsTheTargetAndSendsTheScouts()
        {
            EnterMap();
            try
            {
                int scouts = game.Received("PVP:startScout").Count;
                // The scout confirmation shows the target's alliance tag and name and its
                // coordinates as "K:1 X:120 Y:220"; confirming closes it and sends the three
                // values, and the new march is a scout aimed at uid 1002.
                Press(120, 220, "icon_kingdom_scout");
                ScoutConfirmDlg confirm = UIManager.inst.GetDlg<ScoutConfirmDlg>("scoutConfirmDlg");
                Assert.Equal("(STG)Guild Leader", confirm.targetNameLabel.text);
                Assert.Equal("K:1 X:120 Y:220", confirm.coordinateLabel.text);
                confirm.OnConfirmClicked();
                JsonObject scout = Sent("PVP:startScout", scouts);
                Assert.Equal(new long[] { 1, 120, 220 }, new[] { Number(scout["k"]), Number(scout["x"]), Number(scout["y"]) });
                Assert.False(UIManager.inst.IsDlgExist("scoutConfirmDlg"));
                DB.MarchData march = DB.DBManager.inst.DB_March.Get(DB.DBManager.inst.DB_March.marchOwner.Last());
                Assert.Equal(DB.MarchData.MarchType.scout, march.type);
                Assert.Equal(1002, march.targetUid);

                // Once there, the scouts' report on the guild's leader is in the mail screen's war tab
                // (the HUD's mail button); its row opens the report.
                RevisitUntil(120, 220, () => DB.DBManager.inst.DB_March.Get(march.marchId).state == DB.MarchData.MarchState.returning);
                UIManager.inst.publicHUD.OnMailBtnPressed();
                MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
                mails.toggles.First(t => t.name == MailCategory.BattleReport.ToString()).SendMessage("OnClick");
                MailListRender row = null;
                Assert.True(game.Until(() => (row = mails.wc.GetComponentsInChildren<MailListRender>().FirstOrDefault(r => r.mail != null && r.mail.type == MailType.MAIL_TYPE_PVP_SCOUT_REPORT)) != null));
                // The report's raw content sits under mail.data["data"]["default"] as Hashtables;
                // its user_name and level are compared as text before the popup is opened from the
                // row.
                System.Collections.Hashtable report = (System.Collections.Hashtable)((System.Collections.Hashtable)row.mail.data["data"])["default"];
                Assert.Equal(new[] { "Guild Leader", "5" }, new[] { report["user_name"], report["level"] }.Select(v => v.ToString()).ToArray());
                row.OnClick();
                ScoutReportPopup scoutReport = Object.FindObjectOfType<ScoutReportPopup>();
                Assert.Equal("Guild Leader", scoutReport.contentTable.GetComponentInChildren<DefaultPlayerComponent>().playerLabel.text);
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();

                // Scouts on a longer way are called back from their row in the map's timers.
                scouts = game.Received("PVP:startScout").Count;
                // A second scout is sent and recalled at once from its timer row; the recall
                // request names this march, which becomes returning with a returning job in its
                // row.
                Press(120, 220, "icon_kingdom_scout");
                UIManager.inst.GetDlg<ScoutConfirmDlg>("scoutConfirmDlg").OnConfirmClicked();
                Sent("PVP:startScout", scouts);
                long id = DB.DBManager.inst.DB_March.marchOwner.Last();
                int recalls = game.Received("PVP:recallScout").Count;
                Timer(id).OnReturn();
                Assert.Equal(id, Number(Sent("PVP:recallScout", recalls)["march_id"]));
                Assert.Equal(DB.MarchData.MarchState.returning, DB.DBManager.inst.DB_March.Get(id).state);
                Assert.Equal(JobEvent.JOB_PVP_RETURNING, Timer(id).Job.GetJobEvent());
            }
            finally
            {
                CallMarchesHome();
                LeaveMap();
            }
        }

        [Fact]
        public void TheProfileButtonOfAForeignCityOpensItsLordsProfile()
        {
            EnterMap();
            try
            {
                // The guild leader's profile opens, not the scouts' confirmation.
                int loads = game.Received("Player:loadUserBasicInfo").Count;
                // The profile button asks the server for uid 1002's basic info; the dialog's name
                // fills once the reply arrives, hence the wait, and a foreign player's profile
                // shows the buttons for other players.
                Press(120, 220, "icon_kingdom_profile");
                Assert.Equal(1002, Number(Sent("Player:loadUserBasicInfo", loads)["target_uid"]));
                Assert.False(UIManager.inst.IsDlgExist("scoutConfirmDlg"));
                PlayerProfileDlgDetail profile = UIManager.inst.GetDlg<PlayerProfileDlgDetail>("PlayerProfile/PlayerProfileDlgDetail");
                Assert.True(game.Until(() => profile.nameLabel.text == "Guild Leader"));
                Assert.True(profile.otherPlayerButtons.activeSelf);
            }
            finally
            {
                UIManager.inst.CloseDlg();
                LeaveMap();
            }
        }

        [Fact]
        public void AMarchShowsInTheTimersIsSpedUpThereAndAnAttackComesHome()
        {
            EnterMap();
            try
            {
                // A camp far away: its row in the map's timers speeds it up with a bought march speed-up.
                Map.GotoLocation(new Coordinate(1, 140, 240));
                int marches = game.Received("PVP:startMarch").Count;
                Press(140, 240, "icon_kingdom_occupy");
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                Sent("PVP:startMarch", marches);
                long camp = DB.DBManager.inst.DB_March.marchOwner.Last();
                long end = DB.DBManager.inst.DB_March.Get(camp).endTime;
                Assert.Equal(JobEvent.JOB_PVP_MARCHING, Timer(camp).Job.GetJobEvent());
                // The speed-up popup is expected to list a single item; buying and using it sends
                // the march's id, moves its endTime earlier, and takes 100 gold.
                Timer(camp).OnSpeedup();
                MarchSpeedUpPopup speedUp = Object.FindObjectOfType<MarchSpeedUpPopup>();
                long gold = PlayerData.inst.userData.currency.gold;
                int buys = game.Received("Item:buyAndUseConsumableGoods").Count;
                speedUp.m_Items.Single().OnBuyAndUse();
                Assert.Equal(camp, Number(Sent("Item:buyAndUseConsumableGoods", buys)["march_id"]));
                Assert.True(DB.DBManager.inst.DB_March.Get(camp).endTime < end);
                // Its price (the shop row's 100 gold) is paid.
                Assert.Equal(gold - 100, PlayerData.inst.userData.currency.gold);
                UIManager.inst.CloseAllPopup();

                // An attack is fought at the rival's city and comes home: its row goes, its survivors are back.
                long troops = PlayerData.inst.playerCityData.cityTroops.totalTroopsCount;
                // Sums every troop count of uid 1003's city rows in the server's "world" section,
                // read anew at each call, so it can be compared before and after the battle.
                System.Func<long> rivals = () => game.Server.Handlers.State.Section("world")["cities"].AsArray().Where(c => Number(c["uid"]) == 1003).Sum(c => c["troops"].AsObject().Sum(t => Number(t.Value)));
                long defenders = rivals();
                Press(104, 196, "icon_kingdom_attack");
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                Sent("PVP:startMarch", marches + 1);
                long attack = DB.DBManager.inst.DB_March.marchOwner.Last();
                long sent = DB.DBManager.inst.DB_March.Get(attack).troopsInfo.totalCount;
                Assert.NotNull(Timer(attack));
                // The attack's march is removed only after it fights at (104, 196) and comes back,
                // and its timer row disappears with it.
                RevisitUntil(104, 196, () => DB.DBManager.inst.DB_March.Get(attack) == null);
                Assert.Null(DB.DBManager.inst.DB_March.Get(attack));
                Assert.Null(Timer(attack));

                // Its battle report (the mail's war tab) shows both sides' losses; the city has lost as many.
                WarReportPopup report = OpenReport<WarReportPopup>(MailCategory.BattleReport, MailType.MAIL_TYPE_PVP_BATTLE_REPORT);
                // From the war report, lost is the player's killed count and killed is the rival's
                // killed count. With 500 sent and 120 lost, survived must read 380; the city must
                // hold 120 fewer troops and the rival's city killed fewer.
                long lost = long.Parse(report.mytroopoverview.killed.text), killed = long.Parse(report.othertroopoverview.killed.text);
                Assert.Contains("Rival Lord", report.otherwaroverview.playername.text);
                Assert.True(lost > 0 && killed > 0, lost + " " + killed);
                Assert.Equal(sent - lost, long.Parse(report.mytroopoverview.survived.text));
                Assert.Equal(killed.ToString(), report.mytroopoverview.kill.text);
                Assert.Equal(troops - lost, PlayerData.inst.playerCityData.cityTroops.totalTroopsCount);
                Assert.Equal(defenders - killed, rivals());
                CloseReport();
            }
            finally
            {
                CallMarchesHome();
                LeaveMap();
            }
        }

        /// <summary>The ally's city's reinforce button: the march screen's reinforcement popup, once the room in its embassy is known and its reinforce button is on.</summary>
        private ReinforceAllocPopup OpenReinforce(long x, long y)
        {
            // The request count is taken before the press, because the reinforce button itself
            // asks for the ally's reinforce list, sent for uid 1002. The popup is found among the
            // march dialog's children, inactive ones included.
            int lists = game.Received("PVP:getReinforceList").Count;
            Press(x, y, "icon_reinforce");
            ReinforceAllocPopup room = UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").GetComponentInChildren<ReinforceAllocPopup>(true);
            Assert.Equal(1002, Number(Sent("PVP:getReinforceList", lists)["opp_uid"]));
            // Scene.Field reads the popup's "panel" member and, from it, the "BT_reinforce"
            // button, which must be enabled once the reply has filled the popup.
            Assert.True(Scene.Field<UIButton>(Scene.Field<object>(room, "panel"), "BT_reinforce").isEnabled);
            return room;
        }

        [Fact]
        public void AnAllysCityIsReinforcedAndADigSiteDug()
        {
            // In the alliance, its leader's city takes reinforcements.
            JoinStg();
            EnterMap();
            try
            {
                // The march screen asks for the room in the ally's embassy (level 2: 2,000); its
                // reinforce button takes the room as the troops to send, and the march goes.
                int reinforcements = game.Received("PVP:startReinforce").Count;
                ReinforceAllocPopup room = OpenReinforce(120, 220);
                // Before any reinforcement the ally's embassy reads "0/2,000". Its reinforce
                // button fills the march screen with that room, and the march request carries the
                // city's x and y.
                Assert.Equal("0/2,000", Scene.Field<UILabel>(Scene.Field<object>(room, "panel"), "reinforceCount").text);
                room.OnReinforceButtonClick();
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                Assert.Equal(new long[] { 120, 220 }, new[] { "x", "y" }.Select(k => Number(Sent("PVP:startReinforce", reinforcements)[k])).ToArray());
                long id = DB.DBManager.inst.DB_March.marchOwner.Last();
                long sent = DB.DBManager.inst.DB_March.Get(id).troopsInfo.totalCount;
                Assert.Equal(DB.MarchData.MarchType.reinforce, DB.DBManager.inst.DB_March.Get(id).type);
                RevisitUntil(120, 220, () => DB.DBManager.inst.DB_March.Get(id).state == DB.MarchData.MarchState.reinforcing);
                Assert.Equal(JobEvent.JOB_PVP_REINFORCING, Timer(id).Job.GetJobEvent());
                // Asked again, the embassy holds them.
                room = OpenReinforce(120, 220);
                Assert.Equal(sent.ToString() + "/2,000", Scene.Field<UILabel>(Scene.Field<object>(room, "panel"), "reinforceCount").text);
                room.OnCancelReinforceButtonClick();

                // A dig site is dug by a march that stays on it.
                int marches = game.Received("PVP:startMarch").Count;
                // The dig site at (106, 208) is taken with the occupy button; its march shows the
                // gathering state, its timer row a digging job, and the tile holds the march's id.
                Press(106, 208, "icon_kingdom_occupy");
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                Sent("PVP:startMarch", marches);
                long dig = DB.DBManager.inst.DB_March.marchOwner.Last();
                RevisitUntil(106, 208, () => DB.DBManager.inst.DB_March.Get(dig).state == DB.MarchData.MarchState.gathering);
                Assert.Equal(JobEvent.JOB_PVP_DIGGING, Timer(dig).Job.GetJobEvent());
                Assert.Equal(dig, PVPMapData.MapData.GetTileAt(1, 106, 208).MarchID);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                CallMarchesHome();
                LeaveMap();
                LeaveAlliance();
            }
        }

        [Fact]
        public void MonsterSearchFindsTheNearbyMonsterAndItsDetailsSendTheAttack()
        {
            EnterMap();
            try
            {
                // The quick search lists the monsters near the city; its row takes the map there.
                int searches = game.Received("map:findNearbyMonster").Count;
                UIManager.inst.publicHUD.OnQuickSearchBtnPressed();
                QuickSearchPopup search = Object.FindObjectOfType<QuickSearchPopup>();
                Sent("map:findNearbyMonster", searches);
                QuickSearchItemRenderer row = search.m_Grid.GetComponentsInChildren<QuickSearchItemRenderer>().Single();
                Assert.Equal("206", row.m_Y.text);
                row.OnGotoClick();
                Assert.Equal(new Coordinate(1, 98, 206), Map.CurrentKXY);

                // Its second tab picked before the search answers lists that tab's camps (type 15), not the monster.
                game.Frames(2);
                searches = game.Received("map:findNearbyMonster").Count;
                UIManager.inst.publicHUD.OnQuickSearchBtnPressed();
                search = Object.FindObjectOfType<QuickSearchPopup>();
                search.m_Categories[0].value = false;
                search.m_Categories[1].value = true;
                search.OnToggleValueChanged();
                Sent("map:findNearbyMonster", searches);
                Assert.All(search.m_Grid.GetComponentsInChildren<QuickSearchItemRenderer>(), r => Assert.Equal(15, r.SearchedItem.resource_type));
                search.OnCloseButtonPressed();

                // A tap on the monster shows its details; its search finds the nearest monster the lord may fight, this one.
                Map.OnTileClicked(new Coordinate(1, 98, 206));
                PVEMonsterDetailDialog detail = UIManager.inst.GetDlg<PVEMonsterDetailDialog>("PVEMonsterDetailDialog");
                int finds = game.Received("map:findNearbyMaxLevelMonsterUserCanFight").Count;
                // The find button asks the server for the strongest monster the player may fight,
                // closes the detail, and leaves the map on the same tile, since that monster is
                // the one found.
                detail.OnFindMonsterHandler();
                Sent("map:findNearbyMaxLevelMonsterUserCanFight", finds);
                Assert.True(game.Until(() => !UIManager.inst.IsDlgExist("PVEMonsterDetailDialog")), errors.ToString());
                Assert.Equal(new Coordinate(1, 98, 206), Map.CurrentKXY);

                // The attack goes out as a monster march.
                Map.OnTileClicked(new Coordinate(1, 98, 206));
                detail = UIManager.inst.GetDlg<PVEMonsterDetailDialog>("PVEMonsterDetailDialog");
                Assert.Equal("98", detail.labelX.text);
                Assert.Equal("1000", detail.power.text);
                int marches = game.Received("PVP:startMarch").Count;
                // The hero's spirit is read before the attack, so its fall can be compared with
                // the cost shown on the detail dialog.
                long spirit = DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid).spirit;
                detail.AttackHandler();
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                JsonObject march = Sent("PVP:startMarch", marches);
                Assert.Equal(new long[] { 98, 206 }, new[] { Number(march["x"]), Number(march["y"]) });
                DB.MarchData hunt = DB.DBManager.inst.DB_March.Get(DB.DBManager.inst.DB_March.marchOwner.Last());
                Assert.Equal(DB.MarchData.MarchType.monster_attack, hunt.type);
                // The hunt costs the hero the spirit the details showed.
                Assert.Equal(spirit - long.Parse(detail.spirit.text), DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid).spirit);

                // The monster loses the share of its recommended power that the hunters' power makes; the report tells of the hunt.
                long power = hunt.troopsInfo.troops.Values.Sum(u => (long)u.Definition.Power * u.Count);
                // The city's troops plus the march's are taken before the hunt; afterwards the
                // city must hold exactly that many, so the hunt may cost no troops. The report's
                // survived count must equal the march's total.
                long troops = PlayerData.inst.playerCityData.cityTroops.totalTroopsCount + hunt.troopsInfo.totalCount;
                RevisitUntil(98, 206, () => DB.DBManager.inst.DB_March.Get(hunt.marchId) == null);
                Assert.Equal(100 - (power * 100 + 999) / 1000, PVPMapData.MapData.GetReferenceAt(new Coordinate(1, 98, 206)).Value);
                MonsterReportPopup report = OpenReport<MonsterReportPopup>(MailCategory.BattleReport, MailType.MAIL_TYPE_PVE_BATTLE_REPORT);
                Assert.Equal(hunt.troopsInfo.totalCount.ToString(), report.monsteroverview.survived.text);
                Assert.True(report.losstip.gameObject.activeSelf);
                Assert.Equal(troops, PlayerData.inst.playerCityData.cityTroops.totalTroopsCount);
                CloseReport();
            }
            finally
            {
                CallMarchesHome();
                // The march dialog or monster detail may still be open here, so one dialog is
                // closed before leaving the map.
                UIManager.inst.CloseDlg();
                LeaveMap();
            }
        }

        [Fact]
        public void KingdomBossShowsThePlayersAttacksAndAnAttackCountsAgainstThem()
        {
            EnterMap();
            try
            {
                int times = game.Received("WorldBoss:getTimes").Count;
                // Tapping the boss tile opens its detail directly and asks the server for the
                // player's attack count in kingdom 1; the label's "(0/10)" becomes "(1/10)" after
                // one attack.
                Map.OnTileClicked(new Coordinate(1, 94, 198));
                KingdomBossDetailDlg boss = UIManager.inst.GetDlg<KingdomBossDetailDlg>("KingdomBossDetailDlg");
                Assert.Equal(1, Number(Sent("WorldBoss:getTimes", times)["kingdom_id"]));
                Assert.EndsWith("(0/10)", boss.spirit.text);
                Assert.True(boss.attackBt.isEnabled);

                int marches = game.Received("PVP:startMarch").Count;
                boss.AttackHandler();
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                JsonObject march = Sent("PVP:startMarch", marches);
                Assert.Equal(new long[] { 94, 198 }, new[] { Number(march["x"]), Number(march["y"]) });

                // Opened again, the boss counts the attack.
                UIManager.inst.CloseDlg();
                times = game.Received("WorldBoss:getTimes").Count;
                Map.OnTileClicked(new Coordinate(1, 94, 198));
                boss = UIManager.inst.GetDlg<KingdomBossDetailDlg>("KingdomBossDetailDlg");
                Sent("WorldBoss:getTimes", times);
                Assert.EndsWith("(1/10)", boss.spirit.text);
            }
            finally
            {
                CallMarchesHome();
                UIManager.inst.CloseDlg();
                LeaveMap();
            }
        }

        [Fact]
        public void AnEventCampShowsItsBossesAndTheirRallyNeedsAnAlliance()
        {
            EnterMap();
            try
            {
                int loads = game.Received("Map:loadGveCampInfo").Count;
                // The camp's description button asks for the camp at (96, 210). Its detail is
                // expected to hold exactly one boss row, with 5,000 troops, and the no-boss notice
                // hidden.
                Press(96, 210, "icon_kingdom_description");
                Assert.Equal(new long[] { 96, 210 }, new[] { "x", "y" }.Select(k => Number(Sent("Map:loadGveCampInfo", loads)[k])).ToArray());
                GveBossDetailDialog camp = UIManager.inst.GetDlg<GveBossDetailDialog>("GveBossDetailDialog");
                GveBossItemRenderer boss = camp.m_Table.GetComponentsInChildren<GveBossItemRenderer>().Single();
                Assert.Equal("5,000", boss.m_TroopCount.text);
                Assert.False(camp.m_NoBoss.activeSelf);

                // Without an alliance the boss's rally is refused with the reason.
                boss.OnRally();
                Assert.False(UIManager.inst.IsDlgExist("MarchAllocDlg"));
                Assert.Equal(Utils.XLAT("march_rally_requirement_alliance"), Object.FindObjectOfType<SingleButtonPopup>().descriptionLabel.text);
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                LeaveMap();
            }
        }

        [Fact]
        public void AnArtifactHeldIsWornInItsSlotAndTakenOff()
        {
            // The lord's profile (the HUD's portrait) shows the artifact slots; a slot opens its artifacts.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            PlayerProfileDlg profile = UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg");
            try
            {
                // The first show fills the profile (its slots too) from the achievement reply.
                game.Until(() => profile.info.nameValue.text == PlayerData.inst.userData.userName);
                profile.allArtifactSlot.Single().OnClicked();
                PlayerArtifactDialog dialog = UIManager.inst.GetDlg<PlayerArtifactDialog>("PlayerProfile/PlayerArtifactDlg");
                // The held artifact is the one item whose OnClicked is set; its selection then use
                // sends world 1 and artifact 2, and the hero's slot with index 2 holds it.
                // Removing it sends the unequip and empties that slot.
                ArtifactItem held = dialog.GetComponentsInChildren<ArtifactItem>().Single(i => i.OnClicked != null);
                Assert.Equal(2, held.ArtifactData.ArtifactId);
                held.OnButtonClicked();
                int before = game.Received("Artifact:equip").Count;
                dialog.OnButtonUseClicked();
                JsonObject equip = game.Sent("Artifact:equip", before);
                Assert.Equal(new long[] { 1, 2 }, new[] { Number(equip["world_id"]), Number(equip["artifact_id"]) });
                Assert.Equal(2, PlayerData.inst.heroData.GetArtifactBySlotIndex(2).ArtifactId);

                before = game.Received("Artifact:unequip").Count;
                dialog.OnButtonRemoveClicked();
                game.Sent("Artifact:unequip", before);
                Assert.Null(PlayerData.inst.heroData.GetArtifactBySlotIndex(2));
            }
            finally
            {
                // Two dialogs are closed: the artifact dialog and the profile under it.
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                game.Frames(2);
            }
        }

        [Fact]
        public void ATimeLimitedArtifactIsBoughtFromTheProfilesSlot()
        {
            // The profile's time-limited artifact slot opens the artifact shop, its special sale loaded first.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            PlayerProfileDlg profile = UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg");
            try
            {
                game.Until(() => profile.info.nameValue.text == PlayerData.inst.userData.userName);
                int loads = game.Received("Artifact:loadArtifactSale").Count;
                // The time-limited slot loads the artifact sale before the store lists its single
                // offer at 50 gold; the purchase needs both the offer's buy button and the
                // confirmation's.
                profile.artifactTimeLimitedSlot.OnArtifactBtnPressed();
                game.Sent("Artifact:loadArtifactSale", loads);
                ArtifactNormalSaleItemRenderer offer = UIManager.inst.GetDlg<ArtifactSaleStoreDlg>("Artifact/ArtifactSaleStoreDlg").table.GetComponentsInChildren<ArtifactNormalSaleItemRenderer>().Single();
                Assert.Equal("50", offer.artifactSalePrice.text);
                long gold = PlayerData.inst.userData.currency.gold;
                offer.OnBuyBtnPressed();
                int before = game.Received("Artifact:buyArtifact").Count;
                Object.FindObjectOfType<ArtifactConfirmBuyPopup>().OnBuyBtnPressed();
                Assert.Equal(1, Number(game.Sent("Artifact:buyArtifact", before)["config_id"]));
                Assert.Equal(gold - 50, PlayerData.inst.userData.currency.gold);
                ArtifactLimitedData bought = PlayerData.inst.playerCityData.ArtifactsLimited.Values.Single();
                Assert.Equal(4, bought.ArtifactId);
                // The limited artifact's end is expected a day from now: EndTime minus the
                // server's timestamp must lie between 86,395 and 86,400, allowing up to five
                // seconds between the purchase and this check.
                Assert.InRange(bought.EndTime - NetServerTime.inst.ServerTimestamp, 24 * 3600 - 5, 24 * 3600);
                Assert.Null(Object.FindObjectOfType<ArtifactConfirmBuyPopup>());
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                game.Frames(2);
            }
        }

        [Fact]
        public void TheKingdomBuffBadgeListsTheBuffsTheKingGave()
        {
            // The badge shows only once its root becomes active, hence the wait. Its click asks
            // for the kingdom's buff list, and the one row with a non-empty value must start with
            // "+15".
            KingdomBuffHUD badge = Scene.HudEntry<KingdomBuffHUD>();
            try
            {
                Assert.True(game.Until(() => badge.rootNode.activeSelf));
                int before = game.Received("Wonder:getKingdomBuffList").Count;
                badge.OnBuffTextureClicked();
                game.Sent("Wonder:getKingdomBuffList", before);
                KingdomBuffPopup popup = Object.FindObjectOfType<KingdomBuffPopup>();
                KingdomBuffSubItemRenderer buff = popup.GetComponentsInChildren<KingdomBuffSubItemRenderer>().Single(r => r.buffValue.text.Length > 0);
                Assert.StartsWith("+15", buff.buffValue.text);
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                game.Frames(2);
            }
        }

        [Fact]
        public void TheAbyssEventSignsTheLordUpForTheNextRound()
        {
            // The event list the game loads at its start holds the abyss: the HUD's event centre lists its
            // entry, which opens its screen.
            PitExplorePayload abyss = PitExplorePayload.Instance;
            UIManager.inst.publicHUD.OnActivityBtPressed();
            ActivityMainDlg centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            int infos = game.Received("Abyss:getActivityInfo").Count;
            ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == "event_fire_kingdom_name")).OnClickHandler();
            game.Sent("Abyss:getActivityInfo", infos);
            try
            {
                PitExploreDetailsDlg details = UIManager.inst.GetDlg<PitExploreDetailsDlg>("Pit/PitExploreDetailsDlg");
                Assert.Equal(1, abyss.CurrentActivityRound);
                Assert.False(abyss.CurrentActivitySigned);
                Assert.True(abyss.CanSignup);

                int regs = game.Received("Abyss:getRegInfo").Count;
                // The sign-up button first asks for the registration info, which fills the popup
                // with its cost of 100. After the register request, the wait is for the payload to
                // turn signed, with round 2 as the sign-up round.
                details.OnPitSignUpBtnPressed();
                game.Sent("Abyss:getRegInfo", regs);
                int before = game.Received("Abyss:register").Count;
                PitExploreSignUpPopup signUp = Object.FindObjectOfType<PitExploreSignUpPopup>();
                long gold = PlayerData.inst.hostPlayer.Currency;
                Assert.Equal("100", signUp.costLabel.text);
                signUp.OnSignupBtnClicked();
                game.Sent("Abyss:register", before);
                Assert.True(game.Until(() => abyss.CurrentActivitySigned));
                Assert.Equal(2, abyss.ActivityData.CurSignupData.SignupRound);
                // The sign-up's price is paid.
                Assert.Equal(gold - 100, PlayerData.inst.hostPlayer.Currency);
            }
            finally
            {
                // The sign-up popup is closed first, then the details screen and the event centre.
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                game.Frames(2);
            }
        }

        [Fact]
        public void TheKingdomHistoryListsTheKingdomsTheLordLeft()
        {
            // The lord came from kingdom 7 (the seed's relocation history): the profile's kingdom history lists it before kingdom 1.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnViewKingdomHistory();
            KingdomHistoryDlg history = UIManager.inst.GetDlg<KingdomHistoryDlg>("KingdomHistoryDlg");
            try
            {
                // The kingdom history payload lists kingdom 7 before kingdom 1, and the dialog
                // shows one item per listed kingdom.
                Assert.Equal(new long[] { 7, 1 }, KingdomHistoryPayload.Instance.Data.Select(k => k.kingdomId).ToArray());
                Assert.Equal(2, history.container.GetComponentsInChildren<KingdomHistoryItem>().Length);
            }
            finally
            {
                UIManager.inst.CloseDlg();
                UIManager.inst.CloseDlg();
                game.Frames(2);
            }
        }

        [Fact]
        public void TheThroneTakenByAnAttackIsHeldByItsGarrisonWhoseSuperDefenseIsBought()
        {
            // Uid 1002 is STG's leader. leaderMarch stays 0 until his join is known, so the
            // finally block recalls his march only once it exists.
            const long Leader = 1002;
            long leaderMarch = 0;
            JoinStg();
            EnterMap();
            try
            {
                int loads = game.Received("wonder:loadWonderData").Count;
                // The throne's description button sends the wonder data request for kingdom 1; the
                // popup's title is the localized "throne_wonder_name" and its normal state is
                // shown.
                Press(108, 190, "icon_kingdom_description");
                WonderStatePopup state = Object.FindObjectOfType<WonderStatePopup>();
                Assert.Equal(1, Number(Sent("wonder:loadWonderData", loads)["kingdom_id"]));
                Assert.Equal(I2.Loc.ScriptLocalization.Get("throne_wonder_name", true), state.title.text);
                Assert.True(state.normal.activeSelf);
                UIManager.inst.CloseAllPopup();

                // An attack on the throne no alliance holds takes it: the march stays in it as its garrison.
                int marches = game.Received("PVP:startMarch").Count;
                Press(108, 190, "icon_kingdom_attack");
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                JsonObject march = Sent("PVP:startMarch", marches);
                Assert.Equal(new long[] { 108, 190 }, new[] { Number(march["x"]), Number(march["y"]) });
                long id = DB.DBManager.inst.DB_March.marchOwner.Last();
                Assert.Equal(DB.MarchData.MarchType.wonder_attack, DB.DBManager.inst.DB_March.Get(id).type);
                // The attack turns into the throne's garrison: the march goes to "defending" with
                // a holding-the-wonder job, and the wonder row's owner alliance becomes the
                // player's.
                RevisitUntil(108, 190, () => DB.DBManager.inst.DB_March.Get(id).state == DB.MarchData.MarchState.defending);
                Assert.Equal(DB.MarchData.MarchState.defending, DB.DBManager.inst.DB_March.Get(id).state);
                Assert.Equal(JobEvent.JOB_PVP_HODING_WONDER, Timer(id).Job.GetJobEvent());
                Assert.Equal(PlayerData.inst.allianceId, DB.DBManager.inst.DB_Wonder.Get(1).OWNER_ALLIANCE_ID);

                // The held throne's troops button lists the garrison, whose super defense is bought for its gold.
                Press(108, 190, "icon_kingdom_profile");
                KingdomWarMarchPopup garrison = Object.FindObjectOfType<KingdomWarMarchPopup>();
                // Scene.Field reads each garrison row's "marchId" member to find this march.
                // Buying the super defense takes 100 gold and sets the tile's SuperDefend end
                // between 3,500 and 3,600 seconds ahead.
                Assert.Contains(garrison.GetComponentsInChildren<MarchTroopContainer>(), row => Scene.Field<long>(row, "marchId") == id);
                Assert.True(garrison.defenseNotActive.activeSelf);
                long gold = PlayerData.inst.userData.currency.gold;
                int starts = game.Received("PVP:startSuperDefend").Count;
                garrison.StartSuperDefense();
                UICamera.Click(Object.FindObjectOfType<SuperDoubleButtonPopup>().yesButton.gameObject);
                Assert.Equal(new long[] { 108, 190 }, new[] { "x", "y" }.Select(k => Number(Sent("PVP:startSuperDefend", starts)[k])).ToArray());
                Assert.Equal(gold - 100, PlayerData.inst.userData.currency.gold);
                Assert.InRange(PVPMapData.MapData.GetTileAt(1, 108, 190).SuperDefend - NetServerTime.inst.ServerTimestamp, 3500, 3600);
                Assert.True(garrison.defenseActive.activeSelf);

                // Its time is lengthened for the gold its confirmation shows.
                gold = PlayerData.inst.userData.currency.gold;
                int adds = game.Received("PVP:increaseSuperDefendTime").Count;
                // The extension also takes 100 gold and moves the end to between 7,100 and 7,200
                // seconds ahead, about twice the first span.
                garrison.IncreaseDefenseTime();
                UICamera.Click(Object.FindObjectOfType<SuperDoubleButtonPopup>().yesButton.gameObject);
                Sent("PVP:increaseSuperDefendTime", adds);
                Assert.Equal(gold - 100, PlayerData.inst.userData.currency.gold);
                Assert.InRange(PVPMapData.MapData.GetTileAt(1, 108, 190).SuperDefend - NetServerTime.inst.ServerTimestamp, 7100, 7200);
                UIManager.inst.CloseAllPopup();

                // The guild's leader joins the garrison from his client and takes its lead for his gold; the
                // garrison's troops button offers the lead back, which the player takes for his.
                JsonObject join = game.Server.Handlers.HandleFromOtherClient("PVP:startJoinWonder", new JsonObject { ["k"] = 1, ["x"] = 108, ["y"] = 190, ["troops"] = new JsonObject { ["infantry_t1"] = 100 } }, Leader);
                leaderMarch = Number(join["data"]["set"]["march"][0]["march_id"]);
                RevisitUntil(108, 190, () => DB.DBManager.inst.DB_Wonder.Get(1).Troops.ContainsKey(Leader));
                Assert.True(DB.DBManager.inst.DB_Wonder.Get(1).Troops.ContainsKey(Leader));
                // The leader's exchange makes him the tile's owner, seen after one revisit. The
                // player's replace button then takes the lead back for 100 gold, and the tile's
                // owner is the player again.
                game.Server.Handlers.HandleFromOtherClient("PVP:exchangeSuperDefendOwner", new JsonObject { ["current_world_id"] = 1, ["x"] = 108, ["y"] = 190 }, Leader);
                Revisit(108, 190);
                Assert.Equal(Leader, PVPMapData.MapData.GetTileAt(1, 108, 190).OwnerID);
                Press(108, 190, "icon_kingdom_profile");
                garrison = Object.FindObjectOfType<KingdomWarMarchPopup>();
                Assert.True(garrison.replaceBtn.activeSelf);
                gold = PlayerData.inst.userData.currency.gold;
                int exchanges = game.Received("PVP:exchangeSuperDefendOwner").Count;
                garrison.ReplaceDefenseLeader();
                UICamera.Click(Object.FindObjectOfType<SuperDoubleButtonPopup>().yesButton.gameObject);
                Assert.Equal(new long[] { 108, 190 }, new[] { "x", "y" }.Select(k => Number(Sent("PVP:exchangeSuperDefendOwner", exchanges)[k])).ToArray());
                Assert.Equal(gold - 100, PlayerData.inst.userData.currency.gold);
                Assert.Equal(PlayerData.inst.uid, PVPMapData.MapData.GetTileAt(1, 108, 190).OwnerID);
                UIManager.inst.CloseAllPopup();

                // Called back, the player's troops come home; the throne's occupy button sends them to join its garrison again.
                Timer(id).OnReturn();
                RevisitUntil(108, 190, () => DB.DBManager.inst.DB_March.Get(id) == null);
                marches = game.Received("PVP:startJoinWonder").Count;
                Press(108, 190, "icon_reinforce");
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                Sent("PVP:startJoinWonder", marches);
                id = DB.DBManager.inst.DB_March.marchOwner.Last();
                Assert.Equal(DB.MarchData.MarchType.wonder_reinforce, DB.DBManager.inst.DB_March.Get(id).type);
                RevisitUntil(108, 190, () => DB.DBManager.inst.DB_March.Get(id).state == DB.MarchData.MarchState.defending);
                Assert.Equal(id, DB.DBManager.inst.DB_Wonder.Get(1).Troops[PlayerData.inst.uid]);

                // The throne's log (its info's second tab) tells it taken and joined twice.
                Press(108, 190, "icon_kingdom_description");
                state = Object.FindObjectOfType<WonderStatePopup>();
                // The log is on the bar's button with index 2; the wait for index 0 ensures the
                // popup has chosen its first tab before the click. Three records are expected.
                Assert.True(game.Until(() => state.bar.SelectedIndex == 0));
                int logs = game.Received("wonder:loadWonderLog").Count;
                state.bar.OnClickHandler(state.bar.buttons[2]);
                Assert.Equal(1, Number(Sent("wonder:loadWonderLog", logs)["kingdom_id"]));
                Assert.Equal(3, state.recoders.container.GetComponentsInChildren<WonderRecordItem>().Length);
                UIManager.inst.CloseAllPopup();

                // The leader sends the player's troops home from his client.
                game.Server.Handlers.HandleFromOtherClient("Wonder:sendWonderTroopsBack", new JsonObject { ["world_id"] = 0, ["back_uid"] = PlayerData.inst.uid }, Leader);
                Revisit(108, 190);
                Assert.Equal(DB.MarchData.MarchState.returning, DB.DBManager.inst.DB_March.Get(id).state);
                Assert.False(DB.DBManager.inst.DB_Wonder.Get(1).Troops.ContainsKey(PlayerData.inst.uid));
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                // The leader calls his troops back: the throne stands unheld again.
                if (leaderMarch != 0)
                {
                    // The leader's march is recalled through his client before the player's
                    // marches are brought home, so the throne is unheld for later tests.
                    game.Server.Handlers.HandleFromOtherClient("PVP:recallMarch", new JsonObject { ["march_id"] = leaderMarch }, Leader);
                }
                CallMarchesHome();
                LeaveMap();
                LeaveAlliance();
            }
        }

        [Fact]
        public void AnAttackOnAWonderTowerBeatsItsGarrisonAndHoldsTheTowerUntilRecalled()
        {
            Coordinate tower = new Coordinate(1, 106, 186);
            EnterMap();
            try
            {
                // The rival's tower opens its info, whose attack button opens the march screen.
                Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(tower)?.TileType == TileType.WonderTower), errors.ToString());
                Map.OnTileClicked(tower);
                PopupTileInfoMiniWonder info = UIManager.inst.GetDlg<PopupTileInfoMiniWonder>("PopupTileInfoMiniWonder");
                Assert.Equal("Rival Lord", info.m_UserName.text);
                info.OnAttack();
                // The count is taken after OnAttack because that only opens the march screen; the
                // march request is sent by its march button.
                int marches = game.Received("PVP:startMarch").Count;
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                Assert.Equal(new long[] { 106, 186 }, new[] { "x", "y" }.Select(k => Number(Sent("PVP:startMarch", marches)[k])).ToArray());
                long id = DB.DBManager.inst.DB_March.marchOwner.Last();

                // The garrison falls: the march holds the tower, and the report tells the fight won.
                RevisitUntil(106, 186, () => DB.DBManager.inst.DB_March.Get(id).state == DB.MarchData.MarchState.defending);
                Assert.Equal(DB.MarchData.MarchState.defending, DB.DBManager.inst.DB_March.Get(id).state);
                Assert.Equal(PlayerData.inst.uid, PVPMapData.MapData.GetReferenceAt(tower).OwnerID);
                WarReportPopup report = OpenReport<WarReportPopup>(MailCategory.BattleReport, MailType.MAIL_TYPE_PVP_BATTLE_REPORT);
                // The rival's side reads 15 killed and 0 survived, and the player's side 15
                // killed, so the whole garrison fell; the march then holds the tower as its owner.
                Assert.Equal(new[] { "15", "0" }, new[] { report.othertroopoverview.killed.text, report.othertroopoverview.survived.text });
                Assert.Equal("15", report.mytroopoverview.kill.text);
                CloseReport();

                // Its info now offers the recall, which leaves the tower unheld.
                Map.OnTileClicked(tower);
                info = UIManager.inst.GetDlg<PopupTileInfoMiniWonder>("PopupTileInfoMiniWonder");
                Assert.True(info.m_RecallButton.gameObject.activeSelf);
                int recalls = game.Received("PVP:recallMarch").Count;
                // The recall sends this march's id and clears the tower's owner to 0 at once,
                // without a revisit.
                info.OnRecall();
                Assert.Equal(id, Number(Sent("PVP:recallMarch", recalls)["march_id"]));
                Assert.Equal(0, PVPMapData.MapData.GetReferenceAt(tower).OwnerID);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                CallMarchesHome();
                LeaveMap();
            }
        }

        [Fact]
        public void RallyNeedsAnAllianceAndAWarRallyThenGathersTheLeadersTroops()
        {
            EnterMap();
            try
            {
                // Without an alliance the rally is refused with the reason.
                Press(104, 196, "icon_rally");
                Assert.False(UIManager.inst.IsDlgExist("MarchAllocDlg"));
                Assert.Equal(Utils.XLAT("march_rally_requirement_alliance"), Object.FindObjectOfType<SingleButtonPopup>().descriptionLabel.text);
                // The map is left inside the try so JoinStg runs in the city; from here the
                // finally block's LeaveMap applies to the second entry below.
                LeaveMap();

                // In the alliance, the city's war rally's circle opens the alliance's war with its state.
                JoinStg();
                int infos = game.Received("AC:getActivityInfo").Count;
                // The city's war rally building is tapped and its "buildingrally" button pressed;
                // the alliance war dialog opens in its registering state after the activity info
                // reply.
                AllianceTests.TapAndPress("war_rally", "buildingrally");
                Sent("AC:getActivityInfo", infos);
                AllianceWarMainDlg war = UIManager.inst.GetDlg<AllianceWarMainDlg>("Alliance/AllianceWarMainDlg");
                Assert.True(war.stateManager.registeringState.gameObject.activeSelf);
                UIManager.inst.CloseDlg();
                EnterMap();
                int rallies = game.Received("Rally:startRally").Count;
                Press(104, 196, "icon_rally");
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                JsonObject start = Sent("Rally:startRally", rallies);
                // The rally request carries the first of MarchAllocDlg.setTimeSecond as its wait
                // time and 0 for super_rally; the new march leads a waiting rally on uid 1003's
                // city.
                Assert.Equal(MarchAllocDlg.setTimeSecond[0], Number(start["wait_time"]));
                Assert.Equal(0, Number(start["super_rally"]));
                Assert.True(DB.DBManager.inst.DB_March.marchOwner.Count > 0, start.ToJsonString() + errors);
                DB.MarchData march = DB.DBManager.inst.DB_March.Get(DB.DBManager.inst.DB_March.marchOwner.Last());
                DB.RallyData rally = DB.DBManager.inst.DB_Rally.Get(march.rallyId);
                Assert.Equal(DB.RallyData.RallyState.waitRallying, rally.state);
                Assert.Equal(1003, rally.targetUid);
                Assert.Equal(march.marchId, rally.rallyMarchId);
                // With this rally waiting, a second rally on the same tile is refused by CanRally
                // as already in a rally.
                Assert.Equal(March.MarchSystem.LocalMarchCheckType.already_in_rally, GameEngine.Instance.marchSystem.CanRally(new Coordinate(1, 104, 196)));
                // The alliance's chat tells the members of it.
                Assert.True(game.Until(() => GameEngine.Instance.ChatManager.allianceChannel.Messages.Any(m => m.chatText == rally.rallyId.ToString())), errors.ToString());

                // The rally's row in the map's timers shows the rally.
                TimerRenderer timer = Timer(march.marchId);
                Assert.Equal(JobEvent.JOB_PVP_WAIT_RALLY, timer.Job.GetJobEvent());
                int lists = game.Received("Alliance:loadWarList").Count;
                // The timer row's view loads the alliance war list and opens the rally detail,
                // which is closed again before the leader joins.
                timer.OnView();
                Sent("Alliance:loadWarList", lists);
                Assert.NotNull(UIManager.inst.GetDlg<AllianceRallyDetailPopUp>("Alliance/AllianceRallyDetialDlg"));
                UIManager.inst.CloseDlg();

                // The guild's leader joins from his client; the rally's detail lists his march, whose recall
                // (the leader's repatriation) sends him home.
                game.Server.Handlers.HandleFromOtherClient("Rally:joinRally", new JsonObject { ["rally_id"] = rally.rallyId, ["troops"] = new JsonObject { ["infantry_t1"] = 50 } }, 1002);
                timer.OnView();
                AllianceRallyDetailPopUp detail = null;
                AllianceRallyJoinedSlotItem member = null;
                // The leader's joined slot is the one whose MarchID is neither 0 nor the player's
                // own march; its joinItem offers the recall.
                Assert.True(game.Until(() => (detail = UIManager.inst.GetDlg<AllianceRallyDetailPopUp>("Alliance/AllianceRallyDetialDlg")) != null
                    && (member = detail.container.GetComponentsInChildren<AllianceRallySlotItem>().Where(i => i.MarchID != march.marchId && i.MarchID != 0).Select(i => i.joinItem).FirstOrDefault()) != null), errors.ToString());
                int repatriations = game.Received("rally:repatriate").Count;
                member.RecallMarch();
                // Several confirmation popups may exist, so the right button is pressed on the
                // last one active in the hierarchy; the repatriation names the rally and uid 1002,
                // after which the rally's joined slots count 1 again.
                Object.FindObjectsOfType<DoubleButtonPopup>().Last(p => p.gameObject.activeInHierarchy).OnRightButtonPressed();
                JsonObject repatriate = Sent("rally:repatriate", repatriations);
                Assert.Equal(new long[] { rally.rallyId, 1002 }, new[] { Number(repatriate["rally_id"]), Number(repatriate["cancel_uid"]) });
                Assert.True(game.Until(() => DB.DBManager.inst.DB_Rally.Get(rally.rallyId).slotsInfo_joined.Count == 1), errors.ToString());
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();

                // The festival boss on the map is fought by an event rally.
                Map.OnTileClicked(new Coordinate(1, 92, 202));
                // The festival boss detail's attack button opens the march screen; the march sends
                // a GVE rally at (92, 202) with boss_index 1, and its march is a gve_rally.
                UIManager.inst.GetDlg<WorldBossDetaillDlg>("WorldBossDetaillDlg").AttackHandler();
                int gve = game.Received("Rally:startGveRally").Count;
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                JsonObject boss = Sent("Rally:startGveRally", gve);
                Assert.Equal(new long[] { 92, 202, 1 }, new[] { Number(boss["x"]), Number(boss["y"]), Number(boss["boss_index"]) });
                Assert.Equal(DB.MarchData.MarchType.gve_rally, DB.DBManager.inst.DB_March.Get(DB.DBManager.inst.DB_March.marchOwner.Last()).type);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                // Rallies are called off through their detail first; CallMarchesHome then waits
                // until every march, the called-off rallies' included, is home.
                CancelRallies();
                CallMarchesHome();
                LeaveMap();
                LeaveAlliance();
            }
        }

        /// <summary>
        /// Rallies, joining: the guild's leader (another client) rallies on the rival's city and posts
        /// the rally in the alliance chat; the player, in the guild, taps the message, joins through the
        /// rally's empty slot and the march screen, and sees the march in the rally; the leader then
        /// calls the rally off and the player's troops turn home.
        /// </summary>
        [Fact]
        public void AnAllysRallyIsJoinedFromItsChatMessageAndComesHomeWhenCalledOff()
        {
            const long leader = 1002;
            GameServerStandIn.GameState state = game.Server.Handlers.State;
            // The leader's rally is started on the server as if from his own client before the
            // player joins STG; its id is taken from the last row of the server's "rally" table.
            game.Server.Handlers.HandleFromOtherClient("Rally:startRally", new JsonObject
            {
                ["k"] = 1, ["x"] = 104, ["y"] = 196, ["troops"] = new JsonObject { ["infantry_t1"] = 300 }, ["wait_time"] = 300,
            }, leader);
            long rallyId = Number(state.Table("rally").Last()["rally_id"]);
            JoinStg();
            try
            {
                // The rally's message in the alliance chat (from the HUD's chat bar) opens the rally.
                Chat.ChatManager chat = GameEngine.Instance.ChatManager;
                // Opens the chat from the HUD's bar and switches to the alliance tab, asserts the
                // rally message from the leader is there, then clicks the last chat bar carrying
                // the localized join-rally text. That click loads the war detail, and the rally
                // detail dialog is returned.
                System.Func<AllianceRallyDetailPopUp> openRally = () =>
                {
                    UIManager.inst.publicHUD.chatMiniDlg.OnClick();
                    UIManager.inst.CloseAllPopup();
                    Chat.ChatDlg dlg = UIManager.inst.GetDlg<Chat.ChatDlg>("Chat/ChatDlg");
                    dlg.OnTagAllianceButtonClick();
                    Assert.Contains(chat.allianceChannel.Messages, m => m.chatText == rallyId.ToString() && m.senderUid == leader);
                    game.Frames(2);
                    int details = game.Received("Alliance:loadWarDetail").Count;
                    // The newest rally message (an earlier rally of the player's may be listed above it).
                    dlg.GetComponentsInChildren<ChatBar>().Last(b => b.GetComponentsInChildren<UILabel>().Any(l => l.text == Utils.XLAT("chat_alliance_join_rally"))).OnBarClick();
                    Sent("Alliance:loadWarDetail", details);
                    game.Frames(2);
                    return UIManager.inst.GetDlg<AllianceRallyDetailPopUp>("Alliance/AllianceRallyDetialDlg");
                };
                AllianceRallyDetailPopUp detail = openRally();
                // Finds the first empty slot whose unlock content is active and whose join button
                // shows; null means the rally offers no more joining.
                System.Func<AllianceRallyEmptySlotItem> openSlot = () => detail.container.GetComponentsInChildren<AllianceRallyEmptySlotItem>().FirstOrDefault(e => e.unlockContent.activeInHierarchy && e.joinBt.gameObject.activeSelf);
                // One march, the leader's, is in the rally before the player joins.
                Assert.Equal("1", detail.info.number.text);

                // The empty slot's join button opens the march screen for the rally.
                long troopsBefore = PlayerData.inst.playerCityData.cityTroops.troops.Values.Sum();
                openSlot().Join();
                int joins = game.Received("Rally:joinRally").Count;
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                Assert.Equal(rallyId, Number(Sent("Rally:joinRally", joins)["rally_id"]));
                // The join request's reply marks the rally as joined in DB_Rally; the newest owner
                // march is then a rally march tied to this rally.
                Assert.True(game.Until(() => DB.DBManager.inst.DB_Rally.Get(rallyId).isJoined), errors.ToString());
                DB.MarchData march = DB.DBManager.inst.DB_March.Get(DB.DBManager.inst.DB_March.marchOwner.Last());
                Assert.Equal(DB.MarchData.MarchType.rally, march.type);
                Assert.Equal(rallyId, march.rallyId);
                Assert.Equal(troopsBefore - march.troopsInfo.totalCount, PlayerData.inst.playerCityData.cityTroops.troops.Values.Sum());

                // Opened again, the rally holds the player's march and offers no more joining.
                detail = openRally();
                Assert.Contains(detail.container.GetComponentsInChildren<AllianceRallySlotItem>(), i => i.MarchID == march.marchId);
                Assert.Equal("2", detail.info.number.text);
                Assert.Null(openSlot());
                UIManager.inst.BackToPreDlg();
                UIManager.inst.GetDlg<Chat.ChatDlg>("Chat/ChatDlg").OnTagKingdomButtonClick();

                // The leader calls the rally off: the player's troops turn home and the rally is gone.
                game.Server.Handlers.HandleFromOtherClient("Rally:cancelRally", new JsonObject { ["rally_id"] = rallyId }, leader);
                UIManager.inst.CloseDlg();
                LeaveAlliance();
                Assert.Null(DB.DBManager.inst.DB_Rally.Get(rallyId));
                Assert.Equal(DB.MarchData.MarchState.returning, DB.DBManager.inst.DB_March.Get(march.marchId).state);
                Assert.True(state.Table("rally").Count == 0, state.Table("rally").ToJsonString());
            }
            finally
            {
                // These steps undo whatever the try left: the alliance is left only if still
                // joined, and the rally is cancelled only if its row is still on the server.
                if (PlayerData.inst.allianceId != 0)
                {
                    LeaveAlliance();
                }
                if (state.Table("rally").Any(r => Number(r["rally_id"]) == rallyId))
                {
                    game.Server.Handlers.HandleFromOtherClient("Rally:cancelRally", new JsonObject { ["rally_id"] = rallyId }, leader);
                }
                // This test never enters the map, so CallMarchesHome finds the city mode and
                // enters and leaves the map itself while calling the marches home.
                CallMarchesHome();
            }
        }
    }
}
