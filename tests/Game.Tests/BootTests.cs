using System;
using System.IO;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The player's boot, in this process, against the game server stand-in started on a free port of
    /// 127.0.0.1, with the game's files (PlayerPrefs, downloaded translations) in a temporary folder.
    /// </summary>
    [Collection("Engine")]
    public class BootTests
    {
        private const string DataPathVariable = "GAME_PERSISTENT_DATA_PATH";

        [Fact]
        public void BootRunsTheLoadingStepsIntoCityMode()
        {
            string data = Path.Combine(Path.GetTempPath(), "boot-test-" + Guid.NewGuid().ToString("N"));
            string previous = Environment.GetEnvironmentVariable(DataPathVariable);
            Environment.SetEnvironmentVariable(DataPathVariable, data);
            try
            {
                EngineHost.Reset();
                StringWriter log = new StringWriter();

                BootResult result = Boot.Run(new BootOptions { TimeLimit = TimeSpan.FromSeconds(60), Log = log });

                Assert.True(result.ReachedCity, log.ToString());
                Assert.Equal(GameEngine.GameMode.CityMode, result.Mode);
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
                Assert.StartsWith(result.ServerUrl.Replace("/api/", string.Empty), NetApi.inst.Manifest["translate"] is System.Collections.Hashtable translate ? translate["base_url"].ToString() : string.Empty);
                Assert.True(File.Exists(Path.Combine(data, "GameAssets/Languages/InGame/language_en.json")));
            }
            finally
            {
                EngineHost.Reset();
                Environment.SetEnvironmentVariable(DataPathVariable, previous);
                try
                {
                    Directory.Delete(data, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
