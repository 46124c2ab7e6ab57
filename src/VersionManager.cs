using UnityEngine;

/// <summary>
/// The build's version and the server it talks to.
/// </summary>
public static class VersionManager
{
    /// <summary>
    /// Review and Preview are the two servers MVCApplication labels on screen; Live is the one it
    /// shows nothing for.
    /// </summary>
    public enum ServerType
    {
        Review,
        Preview,
        Live
    }

    /// <summary>
    /// The build version as a number, its digits read in order: "1.2.3" gives 123. It goes to the
    /// server with the player's record (UpdateUser's GameVersion).
    /// </summary>
    public static int CurrentVersion
    {
        get { return int.Parse(Application.version.Replace(".", string.Empty)); }
    }

    /// <summary>
    /// The same choice of server as LocalizationDB's: a preview build talks to the preview (dev)
    /// server, any other to live. Nothing in the build selects the review server.
    /// </summary>
    public static ServerType CurrentServerType
    {
        get { return GameSparksSettings.PreviewBuild ? ServerType.Preview : ServerType.Live; }
    }

    /// <summary>
    /// A promotion belongs to one version of the game config: its OfferID names a bundle of that
    /// config, and news are asked for by the same version (NewsDB). It is kept when its version is
    /// the one the game config was loaded for (MetaDB.CurVersion).
    /// </summary>
    public static bool StringVersionCheck(string version)
    {
        return version == MetaDB.CurVersion;
    }
}
