using System;
using System.IO;
using System.Text.Json.Nodes;
using GamePlayer;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The player's boot (the shared fixture runs it), in this process, against the game server
    /// stand-in started on a free port of 127.0.0.1, with the game's files in the test run's
    /// temporary folder.
    /// </summary>
    [Collection("Game")]
    public class BootTests
    {
        private readonly GameFixture game;

        public BootTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void BootRunsTheLoadingStepsIntoCityMode()
        {
            BootResult result = game.BootResult;
            Assert.True(result.ReachedCity, game.Log.ToString());
            Assert.Equal(GameEngine.GameMode.CityMode, result.Mode);
            Assert.Equal(game.Server.ApiUrl, result.ServerUrl);
            Assert.StartsWith("http://127.0.0.1:", result.ServerUrl);
            Assert.Equal(new[]
            {
                SplashDataConfig.Phase.Init,
                SplashDataConfig.Phase.ClientVersion,
                SplashDataConfig.Phase.SetupSDK,
                SplashDataConfig.Phase.ConfigFileVersion,
                SplashDataConfig.Phase.BunldeInfoVersion,
                SplashDataConfig.Phase.LoadBundles,
                SplashDataConfig.Phase.LoadConfigFiles,
                SplashDataConfig.Phase.Prelogin,
                SplashDataConfig.Phase.LoadUserData,
                SplashDataConfig.Phase.ConnectRTM,
                SplashDataConfig.Phase.LoadExtraData,
                SplashDataConfig.Phase.LoadPreUI,
                SplashDataConfig.Phase.PreOpenUpdate,
            }, result.Phases);
            // The manifest came from the stand-in, and so did the translations the login synced.
            Assert.StartsWith(game.Server.BaseUrl, NetApi.inst.Manifest["translate"] is System.Collections.Hashtable translate ? translate["base_url"].ToString() : string.Empty);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "GameAssets/Languages/InGame/language_en.json")));
            // Nothing the city starts (the lair's egg, the trading post's board) runs on an object still hidden.
            Assert.Empty(game.BootErrors);
        }

        /// <summary>The extra-data step starts the payloads that wait for the server's news (those the
        /// engine disposes on a restart): a pushed world_boss_end reaches the kingdom boss's listeners.</summary>
        [Fact]
        public void LoadingStartsThePayloadsThatWaitForServerNews()
        {
            bool finished = false;
            Action onFinish = () => finished = true;
            KingdomBossPayload.Instance.OnKingdomBossFinish += onFinish;
            try
            {
                // The news rides on the reply to the player's next request (the profile's, from the HUD's portrait).
                game.Server.Handlers.QueuePush("world_boss_end", new JsonObject());
                int before = game.Received("player:getLordTitles").Count;
                UIManager.inst.publicHUD.OnAvatarBtnPressed();
                game.Sent("player:getLordTitles", before);
                Assert.True(finished);
            }
            finally
            {
                KingdomBossPayload.Instance.OnKingdomBossFinish -= onFinish;
                UIManager.inst.CloseDlg();
            }
        }
    }
}
