using System.Collections.Generic;
using Firebase.Analytics;

/// <summary>
/// History of the screens the player has opened, used for the back button and as the "Screen"
/// field of analytics events. SetScreen pushes, BackPreviousScreen pops the top and RemoveScreen
/// takes a screen out wherever it is (e.g. the other store tabs). Every change of the top screen
/// is reported to Firebase.
/// </summary>
public static class FlowManager
{
    public enum screen
    {
        Roulette,
        Building,
        BuildingPopup,
        Idle,
        Menu,
        Settings,
        RateUs,
        Newsfeed,
        ChestPopup,
        PetList,
        PetMissions,
        FriendList,
        InviteList,
        Leaderboards,
        FacebookAssociate,
        FacebookAlreadyAssociate,
        FacebookRewards,
        StoreDaily,
        StoreItems,
        StoreGems,
        StoreConfirmation,
        OutOfGems,
        OutOfSpins,
        ContextualPopup,
        ContextualOffer,
        AttackIsland,
        StealIsland
    }

    private static List<screen> m_screens = new List<screen>();

    /// <summary>
    /// The top screen's name. With an empty history it is the home screen, Roulette: the game
    /// starts there, and MVCApplication checks the wheel upgrade (UpperHUDHandler.CheckIfUpgradable
    /// compares with Roulette) before it first sets the screen.
    /// </summary>
    public static string CurrentScreen
    {
        get { return (m_screens.Count > 0 ? m_screens[m_screens.Count - 1] : screen.Roulette).ToString(); }
    }

    /// <summary>
    /// A screen already on top is not pushed again: callers set the screen both when a panel
    /// opens and when its content loads (e.g. FacebookAssociate), and one back must leave it.
    /// </summary>
    public static void SetScreen(screen newScreen)
    {
        string previous = CurrentScreen;
        if (m_screens.Count == 0 || m_screens[m_screens.Count - 1] != newScreen)
        {
            m_screens.Add(newScreen);
        }
        ScreenChanged(previous);
    }

    /// <summary>
    /// Removes the latest entry of that screen; nothing happens if it is not in the history.
    /// </summary>
    public static void RemoveScreen(screen oldScreen)
    {
        string previous = CurrentScreen;
        int index = m_screens.LastIndexOf(oldScreen);
        if (index >= 0)
        {
            m_screens.RemoveAt(index);
        }
        ScreenChanged(previous);
    }

    public static void BackPreviousScreen()
    {
        string previous = CurrentScreen;
        if (m_screens.Count > 0)
        {
            m_screens.RemoveAt(m_screens.Count - 1);
        }
        ScreenChanged(previous);
    }

    private static void ScreenChanged(string previous)
    {
        if (previous != CurrentScreen)
        {
            FirebaseAnalytics.SetCurrentScreen(CurrentScreen, CurrentScreen);
        }
    }
}
