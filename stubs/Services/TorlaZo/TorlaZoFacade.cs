// Stand-in for the channel SDK's Java facade (the Java class TorlaZoFacade), which the game's
// TorlaZoSdkManager calls through the engine's Android bridge (the host registers it there under its
// simple name, ClassName). Sign-in answers with a local guest account: its player id is made once and kept in
// PlayerPrefs, each sign-in gets a new token; the answer goes as the Java SDK's messages do, to the
// callback object the game named (init37sdk/registerContext; "TorlaZoHelper" before that). The other
// calls (role info, statistics, exit dialog, ...) are accepted and go nowhere; pay answers nothing.
using System;
using System.Text.Json.Nodes;
using UnityEngine;

namespace RubyDLL
{
    public static class TorlaZoFacade
    {
        public const string ClassName = "TorlaZoFacade";

        /// <summary>The game and channel ids of this package.</summary>
        public const string GameId = "1001";
        public const string GuestRefer = "guest";

        private const string GuestPidKey = "TorlaZoFacade.GuestPid";

        private static string _callbackTarget = "TorlaZoHelper";

        /// <summary>A static call of the Java class, as the engine's Android bridge hands it on.</summary>
        public static object CallStatic(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "init37sdk":
                case "registerContext":
                    string target = args != null && args.Length > 1 ? args[1] as string : null;
                    if (!string.IsNullOrEmpty(target))
                    {
                        _callbackTarget = target;
                    }
                    break;
                case "login":
                    Login();
                    break;
            }
            return null;
        }

        private static void Login()
        {
            string pid = PlayerPrefs.GetString(GuestPidKey, string.Empty);
            if (string.IsNullOrEmpty(pid))
            {
                pid = new System.Random().Next(100000000, int.MaxValue).ToString();
                PlayerPrefs.SetString(GuestPidKey, pid);
                PlayerPrefs.Save();
            }
            JsonObject account = new JsonObject
            {
                ["token"] = Guid.NewGuid().ToString("N"),
                ["gid"] = GameId,
                ["pid"] = pid,
                ["refer"] = GuestRefer,
            };
            GameObject callback = GameObject.Find(_callbackTarget);
            if (callback == null)
            {
                Debug.LogError("TorlaZoFacade: no callback object " + _callbackTarget);
                return;
            }
            callback.SendMessage("OnLoginSuccess", account.ToJsonString());
        }
    }
}
