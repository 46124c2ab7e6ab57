// Stand-in for the GameSparks SDK's server push (GameSparks.Api.Messages.ScriptMessage): GameSparksServer.Push delivers one to the assignable Listener on the next frame.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public class ScriptMessage
    {
        // A field, not an event: the game assigns null to it from outside.
        public static Action<ScriptMessage> Listener;

        private readonly GSData m_data;

        internal ScriptMessage(GSData data)
        {
            m_data = data;
        }

        public GSData Data { get { return m_data; } }
    }
}
