public partial class MainOptionsHUDHandler
{
    /// <summary>
    /// Opens or closes the profile (socialPanel) for MoveSocialMenuHUD, which toggles on
    /// isSocialEnabled. The main game panel behind the profile is switched off while it is open;
    /// MoveSocialMenuHUD and ScreenNavigationHandler.LeftSwipe switch it back on. Closing hides the
    /// profile, which MoveSocialMenuHUD switched on when opening.
    /// </summary>
    public void ShowSocialMenu(bool show)
    {
        isSocialEnabled = show;

        if (show)
            MVCApplication.instance.hudManager.screenNavigationHandler.pnlMain.gameObject.Deactivate();
        else
            socialPanel.gameObject.SetActive(false);
    }
}
