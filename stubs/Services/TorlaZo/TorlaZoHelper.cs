// Stand-in for the channel SDK's callback receiver (RubyDLL.TorlaZoHelper, the object the Java
// channel-SDK facade sends its answers to as engine messages). It keeps the handlers the game's
// TorlaZoSdkManager and TorlaZoIapAndroid set. A sign-in answer (OnLoginSuccess, with the account as
// JSON: token, gid, pid, refer) is kept in Token/GID/PID/Refer before LoginSuccessHandler runs. The
// Java side here is TorlaZoFacade, which answers no payment, so nothing is paid.
using System;
using System.Text.Json;
using UnityEngine;

namespace RubyDLL
{
    public class TorlaZoHelper : MonoBehaviour
    {
        public Action LoginSuccessHandler { get; set; }

        public Action LoginFailureHandler { get; set; }

        public Action PaymentSuccessHandler { get; set; }

        public Action PaymentFailureHandler { get; set; }

        /// <summary>The account of the last sign-in; empty before one.</summary>
        public string Token { get; private set; } = string.Empty;

        public string GID { get; private set; } = string.Empty;

        public string PID { get; private set; } = string.Empty;

        public string Refer { get; private set; } = string.Empty;

        /// <summary>The SDK signed in: the account as JSON {"token", "gid", "pid", "refer"}.</summary>
        public void OnLoginSuccess(string json)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    Token = Text(doc.RootElement, "token");
                    GID = Text(doc.RootElement, "gid");
                    PID = Text(doc.RootElement, "pid");
                    Refer = Text(doc.RootElement, "refer");
                }
            }
            catch (JsonException e)
            {
                Debug.LogError("TorlaZoHelper: sign-in answer is not JSON: " + e.Message);
                OnLoginFailure(json);
                return;
            }
            LoginSuccessHandler?.Invoke();
        }

        /// <summary>The SDK's sign-in failed or was cancelled.</summary>
        public void OnLoginFailure(string message)
        {
            LoginFailureHandler?.Invoke();
        }

        private static string Text(JsonElement root, string name)
        {
            JsonElement value;
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty(name, out value))
            {
                return string.Empty;
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }
    }
}
