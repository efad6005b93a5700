// Stand-in for the channel SDK's callback receiver (RubyDLL.TorlaZoHelper, the object the Java
// channel-SDK facade sends its answers to). It keeps the handlers the game's TorlaZoSdkManager and
// TorlaZoIapAndroid set; the channel SDK does not exist here, so no login or payment answer ever
// arrives and nothing is paid.
using System;
using UnityEngine;

namespace RubyDLL
{
    public class TorlaZoHelper : MonoBehaviour
    {
        public Action LoginSuccessHandler { get; set; }

        public Action LoginFailureHandler { get; set; }

        public Action PaymentSuccessHandler { get; set; }

        public Action PaymentFailureHandler { get; set; }
    }
}
