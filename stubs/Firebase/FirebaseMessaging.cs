// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): there is no device to register, so no token is ever received.
using System;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }
    }
}
