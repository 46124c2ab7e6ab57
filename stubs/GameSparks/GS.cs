// Stand-in for the GameSparks SDK's connection (GameSparks.Core.GS): the connection is in-process (GameSparksServer); the two delegates are plain assignable fields: GameSparksAvailable(true) is raised on the frame after the SDK's component wakes or GS.Reset reconnects, GameSparksAuthenticated by the server on device authentication.
using System;

namespace GameSparks.Core
{
    public static class GS
    {
        // Fields, not events: the game assigns null to them from outside.
        public static Action<bool> GameSparksAvailable;
        public static Action<string> GameSparksAuthenticated;

        internal static object s_instance;

        // Set while a GameSparksUnity component is alive.
        public static object Instance { get { return s_instance; } }

        public static bool Authenticated { get { return GameSparksServer.LocalPlayerId != null; } }

        // Ends the session and reconnects; the next device authentication opens a new session.
        public static void Reset()
        {
            GameSparksServer.EndSession();
            Connect();
        }

        // The connection is up on the next frame, before any sign-in.
        internal static void Connect()
        {
            UnityEngine.EngineLoop.NextFrame(() => { if (GameSparksAvailable != null) GameSparksAvailable(true); });
        }
    }
}
