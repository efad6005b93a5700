using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The world map's events: the festival's bosses summoned from the bag and its visit NPC, the
    /// world boss event of the event centre, and the abyss: its past rounds' rankings, entering the
    /// round signed up for and going home (and the game's switch into the abyss and out). A map
    /// test leaves the map through the HUD's world button.
    /// </summary>
    [Collection("Game")]
    public class WorldEventTests : System.IDisposable
    {
        private readonly GameFixture game;
        private readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

        public WorldEventTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                errors.AppendLine(condition).AppendLine(stackTrace);
            }
        }

        private bool InMap()
        {
            return GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady;
        }

        private void EnterMap()
        {
            Assert.Equal(GameEngine.GameMode.CityMode, GameEngine.Instance.CurrentGameMode);
            game.Frames(5);
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(InMap, 30), errors.ToString());
        }

        /// <summary>Closes what is open and leaves the map (if the test got there) through the HUD's world button.</summary>
        private void LeaveMap()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            UIManager.inst.CloseDlg();
            if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.CityMode)
            {
                UIManager.inst.CloseKingdomTouchCircle();
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
            }
            game.Frames(5);
        }

        /// <summary>The HUD's event centre, the entry of the event named so.</summary>
        private void OpenEvent(string name)
        {
            UIManager.inst.publicHUD.OnActivityBtPressed();
            ActivityMainDlg centre = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
            ((ActivityItemRenderer)centre.group.TotalIcons.First(i => ((IconData)i.data).contents[0] == name)).OnClickHandler();
        }

        [Fact]
        public void ABossSummonerFromTheBagPlacesAFestivalBossOnTheMap()
        {
            Coordinate spot = new Coordinate(1, 86, 208);
            // The HUD's bag, its items tab: the boss summoner's row, its use button takes the map's
            // placement marker to the city, whence the finger drags it onto a free spot.
            UIManager.inst.publicHUD.OnBagBtnPressed();
            ItemStoreAndShopDlg bag = UIManager.inst.GetDlg<ItemStoreAndShopDlg>("ItemStore/ItemStoreDlg");
            bag.buttonBar.OnClickHandler(bag.buttonBar.buttons[0]);
            ItemRenderer summoner = bag.itemStore.GetComponentsInChildren<ItemRenderer>().First(r => r.ItemID == 20098);
            summoner.OnItemClickHandler();
            summoner.GetComponentInParent<ItemGroupRenderer>().OnUseItem();
            try
            {
                TeleportHighlight marker = null;
                Assert.True(game.Until(() => InMap() && (marker = Object.FindObjectsOfType<TeleportHighlight>().FirstOrDefault()) != null, 30), errors.ToString());
                Assert.Equal(TeleportMode.PLACE_WORLD_BOSS, marker.GetTeleportMode());
                game.Frames(2);
                AllianceBuildingTests.DragMarker(marker, spot);
                game.Frames(2);
                Assert.True(marker.PlaceFortress.isEnabled);
                marker.OnConfirmPressed();
                int before = game.Received("Map:placeFestivalBoss").Count;
                Object.FindObjectsOfType<MessageBoxWith1Button>().Last(p => p.gameObject.activeInHierarchy).OnOkayPressed();
                JsonObject sent = game.Sent("Map:placeFestivalBoss", before);
                Assert.Equal(new long[] { 1, 86, 208, 20098 }, new[] { "k", "x", "y", "item_id" }.Select(k => Number(sent[k])).ToArray());
                Assert.Equal(0, ItemBag.Instance.GetItemCount(20098));

                // The boss stands on the spot: its tile opens its dialog, a dragon at full health.
                Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(spot)?.TileType == TileType.WorldBoss), errors.ToString());
                PVPSystem.Instance.Map.OnTileClicked(spot);
                WorldBossDetaillDlg boss = UIManager.inst.GetDlg<WorldBossDetaillDlg>("WorldBossDetaillDlg");
                Assert.EndsWith(ConfigManager.inst.DB_WorldBoss.GetData("festival_boss_dragon_1").LocalName, boss.title.text);
                Assert.Equal("100%", boss.progressValue.text);
            }
            finally
            {
                LeaveMap();
            }
        }

        [Fact]
        public void TheFestivalsVisitNpcIsVisitedForATokenAndHasAVisitLess()
        {
            Coordinate npc = new Coordinate(1, 90, 196);
            EnterMap();
            try
            {
                // The NPC's tile near the city opens its visit, which costs a festival token of the bag.
                Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(npc)?.TileType == TileType.EventVisitNPC), errors.ToString());
                PVPSystem.Instance.Map.OnTileClicked(npc);
                FestivalVisitDlg visit = UIManager.inst.GetDlg<FestivalVisitDlg>("FestivalVisitDlg");
                Assert.Equal("5", visit.leftCount.text);
                Assert.True(visit.attackBt.isEnabled);
                long tokens = ItemBag.Instance.GetItemCount(20071);
                int before = game.Received("PVP:startVisitNpc").Count;
                visit.AttackHandler();
                JsonObject sent = game.Sent("PVP:startVisitNpc", before);
                Assert.Equal(new long[] { 1, 90, 196 }, new[] { "k", "x", "y" }.Select(k => Number(sent[k])).ToArray());
                Assert.Equal(tokens - 1, ItemBag.Instance.GetItemCount(20071));
                Assert.Equal(4, PVPMapData.MapData.GetReferenceAt(npc).Value);
                Assert.Single(DB.DBManager.inst.DB_March.marchOwner);

                // Opened again, the NPC has a visit less; the visitors come home.
                PVPSystem.Instance.Map.OnTileClicked(npc);
                Assert.Equal("4", UIManager.inst.GetDlg<FestivalVisitDlg>("FestivalVisitDlg").leftCount.text);
                UIManager.inst.CloseDlg();
                for (int i = 0; i < 15 && DB.DBManager.inst.DB_March.marchOwner.Count > 0; i++)
                {
                    game.Until(() => false, 1);
                    int blocks = game.Received("Map:enterKingdomBlock").Count;
                    PVPSystem.Instance.Map.GotoLocation(i % 2 == 0 ? new Coordinate(1, 600, 1200) : npc, false);
                    game.Sent("Map:enterKingdomBlock", blocks);
                }
                Assert.Empty(DB.DBManager.inst.DB_March.marchOwner);

                // The visit's report (the mail's report tab) holds the drop the visitors found (drop_main's
                // group of the visit, its token and speed-up sure), which its claim button collects.
                UIManager.inst.publicHUD.OnMailBtnPressed();
                MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
                mails.toggles.First(t => t.name == MailCategory.Report.ToString()).SendMessage("OnClick");
                MailListRender row = null;
                Assert.True(game.Until(() => (row = mails.wc.GetComponentsInChildren<MailListRender>().FirstOrDefault(r => r.mail != null && r.mail.type == MailType.MAIL_TYPE_VISIT_NPC_REPORT)) != null), errors.ToString());
                System.Collections.Hashtable drop = (System.Collections.Hashtable)((System.Collections.Hashtable)row.mail.data["attachment"])["item"];
                long speedups = ItemBag.Instance.GetItemCount(20001);
                tokens = ItemBag.Instance.GetItemCount(20071);
                row.OnClick();
                int claims = game.Received("Mail:gainAttachment").Count;
                Object.FindObjectOfType<ActivityRewardsPopup>().OnClaimRewardClicked();
                game.Sent("Mail:gainAttachment", claims);
                Assert.Equal(tokens + System.Convert.ToInt64(drop["20071"]), ItemBag.Instance.GetItemCount(20071));
                Assert.InRange(ItemBag.Instance.GetItemCount(20001) - speedups, 1, 2);
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                LeaveMap();
            }
        }

        [Fact]
        public void TheWorldBossEventShowsTheKingdomsBossItsAttackersRankingAndLeadsToIt()
        {
            // The kingdom's boss stands on the map near the city.
            EnterMap();
            Assert.True(game.Until(() => DB.DBManager.inst.DB_KingdomBossDB.Get(1) != null), errors.ToString());
            LeaveMap();

            // The event list the game loads at its start holds the world boss event, running: its entry
            // loads the kingdom's boss, which its screen shows.
            int loads = game.Received("worldBoss:loadBossInfo").Count;
            OpenEvent("event_world_boss_name");
            Assert.Equal(1, Number(game.Sent("worldBoss:loadBossInfo", loads)["kingdom_id"]));
            try
            {
                WorldBossActivityDetailsDlg boss = UIManager.inst.GetDlg<WorldBossActivityDetailsDlg>("Activity/WorldBossActivityDetailsDlg");
                KingdomBossStaticInfo info = ConfigManager.inst.DB_KingdomBoss.GetItem(1);
                Assert.True(boss.bossInfo.activeSelf, errors.ToString());
                Assert.Equal(Utils.XLAT("id_lv") + 1 + " " + info.LocalName, boss.bossName.text);
                Assert.True(boss.attackBtn.isEnabled);
                // The player has not hit it yet.
                Assert.Equal(Utils.XLAT("leader_board_rank") + "--", boss.myRank.text);

                // Its damage ranking lists the one attacker, the Rival Lord, and not the player.
                int ranks = game.Received("WorldBoss:getRank").Count;
                boss.OnViewRankBtnClicked();
                Assert.Equal(1, Number(game.Sent("WorldBoss:getRank", ranks)["kingdom_id"]));
                LeaderBoardDetailDlg ranking = UIManager.inst.GetDlg<LeaderBoardDetailDlg>("LeaderBoard/WorldLeaderBoardDetailDlg");
                LeaderDetailItem row = ranking.tabel.GetComponentsInChildren<LeaderDetailItem>().Single();
                Assert.Equal(new[] { "Rival Lord", "52,000" }, new[] { row.Name.text, row.Fighting.text });
                UIManager.inst.BackToPreDlg();

                // Its attack button takes the player to the boss on the kingdom's map.
                boss.OnAttackBtnClicked();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady, 30), errors.ToString());
                Assert.Equal(new Coordinate(1, 94, 198), PVPSystem.Instance.Map.CurrentKXY);
                Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(new Coordinate(1, 94, 198))?.TileType == TileType.KingdomBoss), errors.ToString());
            }
            finally
            {
                LeaveMap();
            }
        }

        [Fact]
        public void TheAbyssRoundSignedUpForIsEnteredAndItsWayHomeBringsTheCityBack()
        {
            Coordinate home = PlayerData.inst.playerCityData.cityLocation;
            // The administration tool schedules a new abyss event, its first round a minute away.
            long start = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 68;
            game.Server.Handlers.HandleFromOtherClient("Admin:scheduleAbyss", new JsonObject { ["start_time"] = start });
            GameEngine engine = GameEngine.Instance;
            try
            {
                // (The waits here hold on what the replies bring: the frames run the game's clock ahead
                // of the server's between replies, and the sign-up closes a minute before the round.)
                OpenEvent("event_fire_kingdom_name");
                Assert.True(game.Until(() => UIManager.inst.IsDlgExist("Pit/PitExploreDetailsDlg")), errors.ToString());
                game.Frames(2);
                PitExploreDetailsDlg details = UIManager.inst.GetDlg<PitExploreDetailsDlg>("Pit/PitExploreDetailsDlg");
                UILabel label = Scene.Field<UILabel>(details, "_buttonLabelPitSignUp");
                UIButton button = label.GetComponentInParent<UIButton>();
                Assert.Equal(Utils.XLAT("event_fire_kingdom_register_button"), label.text);
                Assert.True(button.isEnabled);

                // Signed up for the first round, the button enters it once it runs.
                details.OnPitSignUpBtnPressed();
                PitExploreSignUpPopup signUp = null;
                Assert.True(game.Until(() => (signUp = Object.FindObjectOfType<PitExploreSignUpPopup>()) != null));
                Assert.True(signUp.signupBtn.isEnabled);
                int before = game.Received("Abyss:register").Count;
                signUp.OnSignupBtnClicked();
                Assert.True(game.Until(() => PitExplorePayload.Instance.CurrentActivitySigned));
                Assert.Equal(before + 1, game.Received("Abyss:register").Count);
                Assert.Equal(1, PitExplorePayload.Instance.ActivityData.CurSignupData.SignupRound);
                game.Frames(2);
                Assert.Equal(Utils.XLAT("event_fire_kingdom_enter_button"), label.text);
                Assert.False(button.isEnabled);

                // Its rankings of the past rounds list the round's alliances.
                int histories = game.Received("Abyss:getRankHistory").Count;
                details.OnViewRankBtnPressed();
                game.Sent("Abyss:getRankHistory", histories);
                PitExploreViewRankPopup ranks = Object.FindObjectOfType<PitExploreViewRankPopup>();
                Assert.Equal(new[] { "1. (STG)Stand-in Guild  K1  5,200", "2. (RVH)Rival Host  K1  3,100" },
                    ranks.table.GetComponentsInChildren<UILabel>().Where(l => l.gameObject != ranks.rankTemplate.gameObject && l.text.Contains(". (")).Select(l => l.text));
                ranks.OnCloseBtnClicked();

                // The round starts.
                System.Threading.Thread.Sleep((int)System.Math.Max(0, (start + 1) * 1000 - System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
                Assert.True(game.Until(() => button.isEnabled), errors.ToString());
                before = game.Received("Abyss:enter").Count;
                details.OnPitSignUpBtnPressed();
                game.Sent("Abyss:enter", before);

                // The game starts anew in the abyss: its map, the city on it.
                Assert.True(game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode
                    && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady && PlayerData.inst.playerCityData.cityLocation.K == 901, 180), game.Log.ToString() + errors);
                Coordinate abyss = PlayerData.inst.playerCityData.cityLocation;
                Assert.True(game.Until(() => PitMapData.MapData.GetReferenceAt(abyss)?.TileType == TileType.City), errors.ToString());
                Assert.Equal(new long[] { 901, abyss.X, abyss.Y }, new[] { "k", "x", "y" }.Select(k => Number(ServerCity()["location"][k])).ToArray());

                // The city's tile enters the city; from there the HUD's world button goes back to the abyss's map.
                game.Frames(5);
                bool shown = false;
                System.Action onShown = () => shown = true;
                GameEngine.Instance.OnGameModeReady += onShown;
                PVPSystem.Instance.Map.OnTileClicked(abyss);
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_enter_city").gameObject);
                Assert.True(game.Until(() => shown && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode, 30), errors.ToString());
                GameEngine.Instance.OnGameModeReady -= onShown;
                game.Frames(5);
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady
                    && PitMapData.MapData.GetReferenceAt(abyss)?.TileType == TileType.City, 30), errors.ToString());

                // A free tile's teleport button puts the marker there, whose teleport moves the city near the
                // abyss's mine for the gold of the abyss's first teleport (abyss_teleport).
                Coordinate near = new Coordinate(901, 120, 300), mine = new Coordinate(901, 120, 200);
                PVPSystem.Instance.Map.GotoLocation(near, false);
                Assert.True(game.Until(() => PitMapData.MapData.GetReferenceAt(near) != null), errors.ToString());
                PVPSystem.Instance.Map.OnTileClicked(near);
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_teleport").gameObject);
                game.Frames(2);
                TeleportHighlight marker = Object.FindObjectOfType<TeleportHighlight>();
                Assert.True(marker.BuyAndUseTeleport.gameObject.activeSelf && marker.BuyAndUseTeleport.isEnabled, errors.ToString());
                Assert.Equal("50", marker.Price.text);
                long gold = PlayerData.inst.hostPlayer.Currency;
                before = game.Received("Abyss:teleport").Count;
                marker.OnConfirmPressed();
                Assert.Equal(new long[] { 120, 300 }, new[] { "x", "y" }.Select(k => Number(game.Sent("Abyss:teleport", before)[k])).ToArray());
                Assert.True(game.Until(() => PlayerData.inst.playerCityData.cityLocation.Equals(near)), errors.ToString());
                Assert.Equal(gold - 50, PlayerData.inst.hostPlayer.Currency);

                // The mine's gather button sends troops there; their row in the timers speeds them up for the
                // gold of the abyss's first speed-up (abyss_speed_up).
                PVPSystem.Instance.Map.GotoLocation(mine, false);
                Assert.True(game.Until(() => PitMapData.MapData.GetReferenceAt(mine)?.TileType == TileType.PitMine), errors.ToString());
                PVPSystem.Instance.Map.OnTileClicked(mine);
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_occupy").gameObject);
                before = game.Received("PVP:startMarch").Count;
                UIManager.inst.GetDlg<MarchAllocDlg>("MarchAllocDlg").OnMarchButtonClick();
                game.Sent("PVP:startMarch", before);
                long id = DB.DBManager.inst.DB_March.marchOwner.Last();
                long end = DB.DBManager.inst.DB_March.Get(id).endTime;
                Timer(id).OnSpeedup();
                before = game.Received("Abyss:marchSpeedUp").Count;
                Object.FindObjectOfType<MarchSpeedUpPopup>().m_PitItems.Single().OnBuyAndUse();
                Assert.Equal(id, Number(game.Sent("Abyss:marchSpeedUp", before)["march_id"]));
                Assert.True(game.Until(() => DB.DBManager.inst.DB_March.Get(id).endTime < end), errors.ToString());
                Assert.Equal(gold - 70, PlayerData.inst.hostPlayer.Currency);
                UIManager.inst.CloseAllPopup();

                // Called back after gathering a while, the troops bring the mine's dragon fossils home: the lord's score.
                RevisitUntil(mine, () => DB.DBManager.inst.DB_March.Get(id).state == DB.MarchData.MarchState.gathering);
                game.Until(() => false, 2);
                Timer(id).OnReturn();
                RevisitUntil(mine, () => DB.DBManager.inst.DB_March.Get(id) == null);
                Assert.Null(DB.DBManager.inst.DB_March.Get(id));

                // Its world button offers the way home, a free return of ten.
                engine = GameEngine.Instance;
                game.Frames(5);
                UIManager.inst.publicHUD.OnWorldBtnPressed();
                PitGoHomePopup goHome = Object.FindObjectOfType<PitGoHomePopup>();
                Assert.Equal("10/10", goHome.freeCountLabel.text);
                Assert.False(goHome.costRoot.activeSelf);
                gold = PlayerData.inst.hostPlayer.Currency;
                before = game.Received("Abyss:leave").Count;
                goHome.OnConfirmBtnClicked();
                game.Sent("Abyss:leave", before);

                // The game starts anew on the kingdom's map, where the city takes its old place.
                Assert.True(game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine && InMap() && PlayerData.inst.playerCityData.cityLocation.Equals(home)
                    && !PlayerData.inst.playerCityData.triggerClearAway, 180), game.Log.ToString() + errors);
                Assert.Equal(new long[] { home.K, home.X, home.Y }, new[] { "k", "x", "y" }.Select(k => Number(ServerCity()["location"][k])).ToArray());
                Assert.Equal(gold, PlayerData.inst.hostPlayer.Currency);

                // The event's score rewards (its details' reward button) offer the first, which the fossils reached.
                OpenEvent("event_fire_kingdom_name");
                Assert.True(game.Until(() => UIManager.inst.IsDlgExist("Pit/PitExploreDetailsDlg")), errors.ToString());
                UIManager.inst.GetDlg<PitExploreDetailsDlg>("Pit/PitExploreDetailsDlg").OnButtonViewRewardClicked();
                PitScoreRewardPopup rewards = Object.FindObjectOfType<PitScoreRewardPopup>();
                Assert.True(PitExplorePayload.Instance.ActivityData.CurrentScore > 0);
                Assert.True(rewards.claimBtn.isEnabled);
                long speedups = ItemBag.Instance.GetItemCount(20001);
                before = game.Received("Abyss:claimRewards").Count;
                rewards.OnClaimBtnClicked();
                Assert.Equal(1, Number(game.Sent("Abyss:claimRewards", before)["id"]));
                Assert.True(game.Until(() => ItemBag.Instance.GetItemCount(20001) == speedups + 2), errors.ToString());
                Assert.True(game.Until(() => PitExplorePayload.Instance.ActivityData.AllClaimedScoreReward.Contains(1) && !rewards.claimBtn.isEnabled), errors.ToString());
            }
            finally
            {
                // A test stopped in the abyss goes home the same way (from its map); the administration
                // tool puts the event back as the game started with it, nobody signed up.
                if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && PlayerData.inst.IsInPit)
                {
                    UIManager.inst.CloseAllPopup();
                    UIManager.inst.publicHUD.OnWorldBtnPressed();
                    game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode && PVPSystem.Instance.IsReady, 30);
                }
                if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode)
                {
                    engine = GameEngine.Instance;
                    UIManager.inst.CloseAllPopup();
                    UIManager.inst.publicHUD.OnWorldBtnPressed();
                    Object.FindObjectOfType<PitGoHomePopup>().OnConfirmBtnClicked();
                    game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine && InMap() && !PlayerData.inst.playerCityData.triggerClearAway, 180);
                }
                LeaveMap();
                game.Server.Handlers.HandleFromOtherClient("Admin:scheduleAbyss", new JsonObject { ["start_time"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60 });
            }
        }

        /// <summary>The row of the march's job in the map's timer list.</summary>
        private static TimerRenderer Timer(long marchId)
        {
            return UIManager.inst.timerHUD.GetComponentsInChildren<TimerRenderer>(true).SingleOrDefault(t => t.Job != null && t.Job.MarchID == marchId);
        }

        /// <summary>Moves the map away and back to the tile each second (a fresh load of its blocks) until the server's word on it holds.</summary>
        private void RevisitUntil(Coordinate place, System.Func<bool> done)
        {
            for (int i = 0; i < 30 && !done(); i++)
            {
                game.Until(() => false, 1);
                int blocks = game.Received("Map:enterKingdomBlock").Count;
                PVPSystem.Instance.Map.GotoLocation(i % 2 == 0 ? new Coordinate(place.K, 200, 40) : place, false);
                game.Sent("Map:enterKingdomBlock", blocks);
            }
        }

        private JsonObject ServerCity()
        {
            return game.Server.Handlers.State.Table("user_city").OfType<JsonObject>().First(c => Number(c["uid"]) == PlayerData.inst.uid);
        }

        private static long Number(JsonNode node)
        {
            return node == null ? 0 : long.Parse(node.ToString());
        }
    }
}
