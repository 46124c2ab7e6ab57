/*
 * Fills the player profile panel. Awake creates one stats row per Stats enum value under the
 * scroll. FillData fills the name and picture, the id, and the star, coin and spin counts, each
 * from its own asynchronous source. It then updates every row whose stat appears in the stats that
 * UserDB returns. Invite resets the lateral menus and opens the social invite popup.
 */
using System.Collections.Generic;
using DBData;
using TMPro;
using UnityEngine;

public class SocialMenuHUDManager : MVCElement
{
    public UserPictureHUD m_pictureHud;
    public TextMeshProUGUI m_displayName;
    public TextMeshProUGUI m_uid;
    public TextMeshProUGUI m_stars;
    public TextMeshProUGUI m_spins;
    public TextMeshProUGUI m_coins;
    List<StatsHudHandler> m_statsList = new List<StatsHudHandler>();
    public GameObject statsPrefab;
    public Transform m_statsScroll;

    void Awake()
    {
        // Rows are created once, in enum declaration order, and reused by every FillStats.
        foreach (Stats stats in System.Enum.GetValues(typeof(Stats)))
        {
            GameObject statsGO = Instantiate(statsPrefab, m_statsScroll, false);
            StatsHudHandler statsHandler = statsGO.GetComponent<StatsHudHandler>();
            statsHandler.SetupStats(stats);
            m_statsList.Add(statsHandler);
        }
    }



    public void FillData()
    {
        FillSocial();
        FillStats();
    }

    void FillSocial()
    {
        SocialManager.instance.GetSocialInfo(this.addAction<SocialInfo>(
            (socialInfo) =>
            {
                m_displayName.text = (socialInfo.DisplayName).EncodeGS();
                m_pictureHud.GetUserPicture(socialInfo);
            }));

        m_uid.text = "ID: " + GamesparksPlugin.Instance.UserID;
        
        InventoryManager.instance.GetResources(this.addAction<Dictionary<UserResources, double>>(
            (resources) =>
            {
                // The cast to int truncates: 12.9 shows as 12. The Exp resource fills the stars
                // field.
                m_stars.text = ((int)resources[UserResources.Exp]).ToString();
                m_coins.text = ((int)(resources[UserResources.Cash]) ).ToFormattedString();
                m_spins.text = ((int)resources[UserResources.Spins]).ToString();
            }), true, true);
    }

    void FillStats()
    {       
        UserDB.GetStats(
            (stats) =>
            {
                foreach(StatsHudHandler statsHud in m_statsList)
                {
                    // Rows whose stat is missing from the result keep whatever they showed before.
                    if(stats.ContainsKey(statsHud.Stats))
                    {
                        statsHud.UpdateStats(stats[statsHud.Stats]);
                    }
                }
            });
    }

    public void Invite()
    {
        app.hudManager.screenNavigationHandler.ResetLateralMenus(false);
        app.hudManager.popUpsHandler.socialPopup.OpenOnInviteSocial();
    }
}
