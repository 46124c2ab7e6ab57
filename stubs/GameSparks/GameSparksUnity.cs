// Stand-in for the GameSparks SDK's Unity component (GameSparksUnity) and its settings (GameSparksSettings): the component marks the SDK instance as present (GS.Instance) and connects; the connection is the in-process GameSparksServer.
using GameSparks.Core;
using UnityEngine;

public class GameSparksUnity : MonoBehaviour
{
    void Awake()
    {
        GS.s_instance = this;
        GS.Connect();
    }

    void OnDestroy()
    {
        if (GS.s_instance == (object)this)
            GS.s_instance = null;
    }
}

public static class GameSparksSettings
{
    // A development build talks to the preview server; there is no network here either way.
    public static bool PreviewBuild = true;
}
