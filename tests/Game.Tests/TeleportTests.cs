using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The city teleport: the random teleport used from the bag, and the map's teleport
    /// button that places the city with an advanced teleport from the bag, and the cross-kingdom teleport
    /// into kingdom 2 and its way back, and a city cleared off the map placed again. Each test takes the city back to its home tile as the player
    /// would (the map's teleport button, an advanced teleport of the bag's) and leaves the map through
    /// the HUD's world button.
    /// </summary>
    [Collection("Game")]
    public class TeleportTests : System.IDisposable
    {
        private readonly GameFixture game;
        private readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

        public TeleportTests(GameFixture game)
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

        private static Coordinate City
        {
            get { return PlayerData.inst.playerCityData.cityLocation; }
        }

        private bool InMap()
        {
            return GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady;
        }

        [Fact]
        public void ARandomTeleportFromTheBagMovesTheCityToAFreeSpotOnTheMap()
        {
            Assert.Equal(GameEngine.GameMode.CityMode, GameEngine.Instance.CurrentGameMode);
            Coordinate home = City;
            int used = game.Received("Item:useConsumableItem").Count;
            long held = ItemBag.Instance.GetItemCount(20031);
            try
            {
                // The HUD's bag, its items tab: the random teleport's row, its use button.
                UIManager.inst.publicHUD.OnBagBtnPressed();
                ItemStoreAndShopDlg bag = UIManager.inst.GetDlg<ItemStoreAndShopDlg>("ItemStore/ItemStoreDlg");
                bag.buttonBar.OnClickHandler(bag.buttonBar.buttons[0]);
                ItemRenderer teleport = bag.itemStore.GetComponentsInChildren<ItemRenderer>().First(r => r.ItemID == 20031);
                teleport.OnItemClickHandler();
                teleport.GetComponentInParent<ItemGroupRenderer>().OnUseItem();
                Object.FindObjectOfType<MessageBoxWith2Buttons>().OnYesPressed();
                Assert.Equal(20031, Number(game.Sent("Item:useConsumableItem", used)["item_id"]));
                // The moved city takes the view to the map, onto its new place.
                Assert.True(game.Until(() => InMap() && !City.Equals(home)), errors.ToString());
                JsonObject city = ServerCity();
                Assert.Equal(new long[] { 1, City.X, City.Y }, new[] { "k", "x", "y" }.Select(k => Number(city["location"][k])).ToArray());
                Assert.Equal(held - 1, ItemBag.Instance.GetItemCount(20031));
            }
            finally
            {
                GoHome(home);
            }
        }

        [Fact]
        public void TheMapsTeleportButtonPlacesTheCityWithAnAdvancedTeleportFromTheBag()
        {
            Assert.Equal(GameEngine.GameMode.CityMode, GameEngine.Instance.CurrentGameMode);
            Coordinate home = City;
            long held = ItemBag.Instance.GetItemCount(20032);
            game.Frames(5);
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            try
            {
                Assert.True(game.Until(InMap), errors.ToString());
                // The teleport button of a free tile puts the marker there; the marker offers the teleport held.
                PVPSystem.Instance.Map.OnTileClicked(new Coordinate(1, 110, 214));
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_teleport").gameObject);
                game.Frames(2);
                TeleportHighlight marker = Object.FindObjectOfType<TeleportHighlight>();
                Assert.True(marker.UseTeleport.gameObject.activeSelf);
                Assert.False(marker.BuyAndUseTeleport.gameObject.activeSelf);

                int used = game.Received("Item:useConsumableItem").Count;
                marker.OnConfirmPressed();
                Object.FindObjectOfType<MessageBoxWith1Button>().OnOkayPressed();
                JsonObject sent = game.Sent("Item:useConsumableItem", used);
                Assert.Equal(new long[] { 20032, 1, 110, 214 }, new[] { "item_id", "kingdom_id", "map_x", "map_y" }.Select(k => Number(sent[k])).ToArray());
                Assert.True(game.Until(() => City.Equals(new Coordinate(1, 110, 214))), errors.ToString());
                Assert.Equal(PVPMap.Mode.Normal, PVPSystem.Instance.Map.CurrentMode);
                Assert.Equal(held - 1, ItemBag.Instance.GetItemCount(20032));
            }
            finally
            {
                GoHome(home);
            }
        }

        [Fact]
        public void TheInvadeButtonMovesTheCityIntoAnotherKingdomAndTheReturnButtonBringsItHome()
        {
            GameEngine engine = GameEngine.Instance;
            Coordinate home = City;
            Coordinate target = new Coordinate(2, 640, 1280);
            try
            {
                // Kingdom 2's free tile (the HUD's world list, its kingdom tile): its invade button's popup
                // uses the crossing item, and the game restarts with the city there, the lord a foreigner.
                ToKingdom(2, target);
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_invade_other_kingdoms").gameObject);
                ForceTeleportPopup popup = Object.FindObjectOfType<ForceTeleportPopup>();
                Assert.True(popup.useButton.gameObject.activeSelf);
                int used = game.Received("Item:useConsumableItem").Count;
                popup.OnUseClicked();
                JsonObject sent = game.Sent("Item:useConsumableItem", used);
                Assert.Equal(new long[] { 20035, 2, 640, 1280 }, new[] { "item_id", "kingdom_id", "map_x", "map_y" }.Select(k => Number(sent[k])).ToArray());
                AwaitRestart(engine);
                Assert.Equal(target, City);
                Assert.True(PlayerData.inst.userData.IsForeigner);
                Assert.Equal(0, ItemBag.Instance.GetItemCount(20035));

                // Its home kingdom's tile it left offers the way back, which the return item takes.
                sent = ReturnHome(home);
                Assert.Equal(new long[] { 20036, 1, home.X, home.Y }, new[] { "item_id", "kingdom_id", "map_x", "map_y" }.Select(k => Number(sent[k])).ToArray());
                Assert.Equal(home, City);
                Assert.False(PlayerData.inst.userData.IsForeigner);
                Assert.Equal(0, ItemBag.Instance.GetItemCount(20036));
                Assert.False(errors.ToString().Contains("Exception"), errors.ToString());
            }
            finally
            {
                // A test stopped in kingdom 2 takes the city home the same way.
                if (City.K != home.K)
                {
                    UIManager.inst.CloseAllPopup();
                    UIManager.inst.CloseKingdomTouchCircle();
                    if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
                    {
                        UIManager.inst.publicHUD.OnWorldBtnPressed();
                        Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
                    }
                    ReturnHome(home);
                }
            }
        }

        /// <summary>
        /// The way back into the home kingdom: the home tile (the HUD's world list and search) offers
        /// the return, which the return item of the bag takes; the game restarts with the city there.
        /// Answers the item's use as sent.
        /// </summary>
        private JsonObject ReturnHome(Coordinate home)
        {
            GameEngine engine = GameEngine.Instance;
            ToKingdom(1, home);
            UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_return_self_kingdom").gameObject);
            game.Frames(2);
            TeleportHighlight marker = Object.FindObjectOfType<TeleportHighlight>();
            Assert.True(marker.UseTeleport.gameObject.activeSelf && marker.UseTeleport.isEnabled);
            int used = game.Received("Item:useConsumableItem").Count;
            marker.OnConfirmPressed();
            Object.FindObjectOfType<MessageBoxWith1Button>().OnOkayPressed();
            JsonObject sent = game.Sent("Item:useConsumableItem", used);
            AwaitRestart(engine);
            return sent;
        }

        /// <summary>The map of kingdom k (the HUD's world button, its kingdom list), at the tile tapped (the HUD's search).</summary>
        private void ToKingdom(int k, Coordinate tile)
        {
            game.Frames(5);
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(InMap, 30), errors.ToString());
            UIManager.inst.publicHUD.OnWorldListBtnPressed();
            WonderTileRender kingdom = null;
            Assert.True(game.Until(() => (kingdom = WorldSystem.Instance?.WMap.GetComponentsInChildren<WonderTileRender>(true).SingleOrDefault(t => t.data.kid == k)) != null), errors.ToString());
            kingdom.OnClicked();
            Assert.True(game.Until(() => InMap() && PVPSystem.Instance.Map.CurrentKXY.K == k, 30), errors.ToString());
            UIManager.inst.publicHUD.OnSearchBtnPressed();
            PopupSearchCoordinates search = UIManager.inst.GetDlg<PopupSearchCoordinates>("PopupSearchCoordinates");
            search.KInput.value = k.ToString();
            search.OnKInputChanged();
            search.XInput.value = tile.X.ToString();
            search.OnXInputChanged();
            search.YInput.value = tile.Y.ToString();
            search.OnYInputChanged();
            search.OnGotoButtonPressed();
            Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(tile) != null, 30), errors.ToString());
            PVPSystem.Instance.Map.OnTileClicked(tile);
        }

        /// <summary>Steps the game until a new engine (of a restart) has the city up and ready.</summary>
        private void AwaitRestart(GameEngine engine)
        {
            Assert.True(game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine
                && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode && GameEngine.IsReady(), 180), game.Log.ToString());
            game.Frames(5);
        }

        private JsonObject ServerCity()
        {
            return game.Server.Handlers.State.Table("user_city").OfType<JsonObject>().First(c => Number(c["uid"]) == PlayerData.inst.uid);
        }

        /// <summary>
        /// Takes the city back to its home tile as the player would (on the map, the home tile's teleport
        /// button and an advanced teleport of the bag's) and leaves the map.
        /// </summary>
        [Fact]
        public void ACityClearedOffTheMapIsPlacedAgainFromTheMarkerItsNextStartShows()
        {
            Coordinate home = City;
            // The administration clears the city off the map; the game's next start shows the map with the
            // city's marker, whose teleport button places it (on its old tile, free now).
            game.Server.Handlers.HandleFromOtherClient("Admin:clearAwayCity", new JsonObject());
            GameEngine engine = GameEngine.Instance;
            engine.MarkRestartGame(GameEngine.LoadMode.Lite);
            TeleportHighlight marker = null;
            Assert.True(game.Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine && InMap()
                && (marker = Object.FindObjectOfType<TeleportHighlight>()) != null && marker.KingdomTeleport.isEnabled, 180), game.Log.ToString() + errors);
            try
            {
                Assert.Equal(TeleportMode.WORLD_TELEPORT, marker.GetTeleportMode());
                Assert.True(PlayerData.inst.playerCityData.triggerClearAway);
                int placed = game.Received("city:placeInTargetKingdom").Count;
                marker.OnWarTeleport();
                Object.FindObjectsOfType<MessageBoxWith1Button>().Last(p => p.gameObject.activeInHierarchy).OnOkayPressed();
                JsonObject sent = game.Sent("city:placeInTargetKingdom", placed);
                Assert.Equal(new long[] { home.K, home.X, home.Y }, new[] { "k", "x", "y" }.Select(k => Number(sent[k])).ToArray());
                Assert.True(game.Until(() => !PlayerData.inst.playerCityData.triggerClearAway && PVPMapData.MapData.GetReferenceAt(home)?.TileType == TileType.City), errors.ToString());
                Assert.Equal(PVPMap.Mode.Normal, PVPSystem.Instance.Map.CurrentMode);
            }
            finally
            {
                GoHome(home);
            }
        }

        private void GoHome(Coordinate home) => GoHome(game, home, errors);

        internal static void GoHome(GameFixture game, Coordinate home, System.Text.StringBuilder errors)
        {
            if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.publicHUD.OnWorldBtnPressed();
            }
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode && PVPSystem.Instance.IsAvailable && PVPSystem.Instance.IsReady));
            if (!City.Equals(home))
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseKingdomTouchCircle();
                PVPSystem.Instance.Map.EnterNormalMode();
                PVPSystem.Instance.Map.GotoLocation(home, false);
                Assert.True(game.Until(() => PVPMapData.MapData.GetReferenceAt(home)?.TileType == TileType.Terrain), errors.ToString());
                PVPSystem.Instance.Map.OnTileClicked(home);
                UICamera.Click(KingdomTouchCircle.Instance.GetCircleBtn("icon_kingdom_teleport").gameObject);
                game.Frames(2);
                TeleportHighlight marker = Object.FindObjectOfType<TeleportHighlight>();
                Assert.True(marker.UseTeleport.gameObject.activeSelf && marker.UseTeleport.isEnabled, errors.ToString());
                int used = game.Received("Item:useConsumableItem").Count;
                marker.OnConfirmPressed();
                Object.FindObjectOfType<MessageBoxWith1Button>().OnOkayPressed();
                game.Sent("Item:useConsumableItem", used);
                Assert.True(game.Until(() => City.Equals(home)), errors.ToString());
                // The city's move plays for three seconds on the map.
                game.Until(() => false, 4);
            }
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseKingdomTouchCircle();
            PVPSystem.Instance.Map.EnterNormalMode();
            UIManager.inst.publicHUD.OnWorldBtnPressed();
            Assert.True(game.Until(() => GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode));
            game.Frames(5);
        }

        private static long Number(JsonNode node)
        {
            return node == null ? 0 : long.Parse(node.ToString());
        }
    }
}
