// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): as on a device, a listener added to TokenReceived is handed the app's registration token on the next frame; the token is a new random one for each run.
using System;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        static readonly string s_token = Guid.NewGuid().ToString("N");

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { UnityEngine.EngineLoop.NextFrame(() => value(null, new TokenReceivedEventArgs(s_token))); }
            // The game never removes a listener.
            remove { }
        }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        internal TokenReceivedEventArgs(string token) { Token = token; }

        public string Token { get; private set; }
    }
}
