using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;
using GamePlayer;
using GameServerStandIn;
using UnityEngine;
using Xunit;

// One engine and one set of game singletons per process: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    internal static class TestData
    {
        /// <summary>The game's files (PlayerPrefs, downloaded translations, mail store) go to a fresh
        /// temporary folder of this test run, never to the user's.</summary>
        [ModuleInitializer]
        internal static void UseTemporaryPersistentData()
        {
            string path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", path);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try { Directory.Delete(path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            };
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// The game booted once, as the player boots it, into city mode against the game server stand-in
    /// on a free port of 127.0.0.1; the tests of the "Game" collection share it.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public GameFixture()
        {
            EngineHost.Reset();
            Server = new GameServer();
            Server.Start(0);
            // The payment service tells the game's server of a purchase the store took (only a test's own
            // FunplusPayment.PurchasePaidForTest pays).
            Funplus.FunplusPayment.Paid += (product, cargo) => Server.Handlers.HandleFromOtherClient("Payment:notify",
                new JsonObject { ["product_id"] = product, ["through_cargo"] = cargo });
            Application.LogCallback onLog = (text, stackTrace, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    BootErrors.Add(text);
                }
            };
            Application.logMessageReceived += onLog;
            BootResult = Boot.Run(new BootOptions { ServerUrl = Server.ApiUrl, TimeLimit = TimeSpan.FromSeconds(180), Log = Log });
            Application.logMessageReceived -= onLog;
        }

        public BootResult BootResult { get; }

        /// <summary>The errors the game logged while it booted.</summary>
        public List<string> BootErrors { get; } = new List<string>();

        public GameServer Server { get; }

        public StringWriter Log { get; } = new StringWriter();

        /// <summary>Runs frames until done() holds (the network answers on other threads), one each frameMilliseconds at the
        /// most; false when the time passes first.</summary>
        public bool Until(Func<bool> done, double seconds = 10, int frameMilliseconds = 1)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                EngineHost.Step();
                Thread.Sleep(frameMilliseconds);
            }
            return true;
        }

        /// <summary>
        /// Each test class's constructor calls this. Where an earlier test left the game stalled (not
        /// back in the city, or a request that never finishes, as after an exception in a reply
        /// callback), the game restarts itself as it does after a fault, so one broken job does not
        /// take the later ones with it.
        /// </summary>
        public void Fresh()
        {
            FieldInfo queue = typeof(RequestManager).GetField("requestQueue", BindingFlags.NonPublic | BindingFlags.Instance);
            bool healthy = Until(() => GameEngine.IsAvailable && GameEngine.IsReady()
                && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode
                && RequestManager.inst != null && ((ICollection)queue.GetValue(RequestManager.inst)).Count == 0, 3);
            if (!healthy && GameEngine.IsAvailable)
            {
                Log.WriteLine("[tests] the game was left stalled: restarting it");
                GameEngine engine = GameEngine.Instance;
                engine.MarkRestartGame(GameEngine.LoadMode.Lite);
                Assert.True(Until(() => GameEngine.IsAvailable && GameEngine.Instance != engine && GameEngine.IsReady()
                    && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode, 90), Log.ToString());
                Frames(5);
            }
        }

        public void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                EngineHost.Step();
            }
        }

        /// <summary>The arguments of every request of that action the server received so far.</summary>
        public List<JsonObject> Received(string action)
        {
            return Server.Handlers.Received().Where(r => string.Equals(r.Key, action, StringComparison.OrdinalIgnoreCase)).Select(r => r.Value).ToList();
        }

        /// <summary>Runs frames until the server has received one more request of the action than
        /// before, and its answer has had a few frames to reach the client; returns its arguments.</summary>
        public JsonObject Sent(string action, int before, double seconds = 10)
        {
            Assert.True(Until(() => Received(action).Count > before, seconds), action + " was not sent");
            Frames(5);
            // A frame each 5 ms: each frame moves the client's clock on by its frame time, so faster
            // frames would set it seconds ahead of the server's by the time the test reads it.
            Until(() => false, 0.2, 5);
            return Received(action).Last();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Server.Dispose();
        }
    }
}
