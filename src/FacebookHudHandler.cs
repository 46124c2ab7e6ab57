/*
 * Controls a popup with three panels: associate, already-associated and reward. Each opener shows
 * one panel, hides the other two and swaps the matching FlowManager screen. Associate runs a
 * Facebook login, then GameSparks authentication. On success it grants a reward and opens the
 * reward panel. On an error with a switch-summary id it shows that user's stars and picture; on
 * any other error it closes. The stored m_onClose callback is run once by Close, and the back
 * button is registered only while the object is enabled.
 */
using System;
using UnityEngine;
using GameSparks.Api.Responses;
using GameSparks.Core;
using DBData;
using TMPro;
using Firebase.Analytics;
using System.Collections.Generic;

public class FacebookHudHandler : MVCElement
{
    [SerializeField]
    private GameObject m_associatePopup;
    [SerializeField]
    private GameObject m_alreadyAssociated;
    [SerializeField]
    private GameObject m_rewardPopup;
    [SerializeField]
    private UserPictureHUD m_picture;
    [SerializeField]
    private TextMeshProUGUI m_stars;

    /// <summary>
    /// OpenAssociate and OpenRewardPopup overwrite this even with null; Associate replaces it only
    /// with a non-null value; Close invokes it and then clears it.
    /// </summary>
    private Action m_onClose;

    public void OnEnable()
    {
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
    }

    public void OnDisable()
    {
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
    }

    public void BackButton()
    {
        // When the already-associated panel is visible, back logs out before closing; otherwise it
        // just closes if the popup is active.
        if(m_alreadyAssociated.activeInHierarchy)
        {
            CloseAlreadyAssociate();
        }
        else if (gameObject.activeInHierarchy)
        {
            Close();
        }
    }

    public void OpenAssociate()
    {
        OpenAssociate(null);
    }

    public void OpenAssociate(Action onClose)
    {
        m_onClose = onClose;

        app.hudManager.screenNavigationHandler.ResetLateralMenus(false);
        app.hudManager.interactionManager.DisableGestures();
        FlowManager.RemoveScreen(FlowManager.screen.FacebookAlreadyAssociate);
        FlowManager.RemoveScreen(FlowManager.screen.FacebookRewards);
        FlowManager.SetScreen(FlowManager.screen.FacebookAssociate);

        gameObject.Activate();
        m_associatePopup.Activate();
        m_alreadyAssociated.Deactivate();
        m_rewardPopup.Deactivate();

        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
    }

    public void Associate()
    {
        Associate(null);
    }

    public void Associate(Action onClose)
    {
        FlowManager.SetScreen(FlowManager.screen.FacebookAssociate);

        if (onClose != null)
        {
            m_onClose = onClose;
        }
        // This overlay is dismissed either by OpenRewardPopup after the reward is granted or in
        // the error callback.
        app.scenesManager.loadingOverlay.ShowOverlay();

        FacebookPlugin.Instance.Login((success, token) =>
        {
            GamesparksPlugin.Instance.AuthenticateFB(token, false, () =>
            {
                PlayerPrefs.SetInt("AccountLogin_LastLogin", 1);
                SocialManager.instance.UpdateSocialInfo();
                // The stored callback travels through GiveReward into OpenRewardPopup, which
                // stores it again so Close can run it.
                GiveReward(m_onClose);
            }, errorResponse =>
            {
                // The error carries a switch summary with an id, so that user's stars and social
                // info are fetched for the already-associated panel.
                if (errorResponse.SwitchSummary != null && !String.IsNullOrEmpty(errorResponse.SwitchSummary.Id))
                {
                    Social.GetUserStars(errorResponse.SwitchSummary.Id, (stars, socialInfo) =>
                    {
                        OpenAlreadyAsociated(stars, socialInfo);
                    });
                }
                else
                {
                    Close();
                }
                // Dismissed right away in both branches, without waiting for the GetUserStars
                // callback.
                app.scenesManager.loadingOverlay.DismissOverlay();
            });
        });
    }

    public void OpenAlreadyAsociated(int stars, SocialInfo socialInfo)
    {
        // Close re-enables touches via EnableAllTouches.
        app.hudManager.interactionManager.DisableAllTouches();
        FlowManager.RemoveScreen(FlowManager.screen.FacebookAssociate);
        FlowManager.RemoveScreen(FlowManager.screen.FacebookRewards);
        FlowManager.SetScreen(FlowManager.screen.FacebookAlreadyAssociate);

        gameObject.Activate();
        m_associatePopup.Deactivate();
        m_rewardPopup.Deactivate();
        m_alreadyAssociated.Activate();
        m_picture.GetUserPicture(socialInfo);
        m_stars.text = stars.ToString();

        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
    }

    /// <summary>
    /// Grants 50 spins and 500000 cash through InventoryManager. Only after that callback does it
    /// log analytics, refresh the HUD texts and open the reward panel.
    /// </summary>
    public void GiveReward(Action onClose = null)
    {
        FirebaseAnalytics.LogEvent("Facebook_Join");
        Dictionary<UserResources, double> resources = new Dictionary<UserResources, double>();
        resources[UserResources.Spins] = 50;
        resources[UserResources.Cash] = 500000;
        InventoryManager.instance.AddResources(resources, false, (usrResources) =>
        {
            // Logged values are read from the same dictionary, so they match what was granted.
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency, new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"), 
                                                                                   new Parameter(FirebaseAnalytics.ParameterValue, resources[UserResources.Cash]),
                                                                                   new Parameter(FirebaseAnalytics.ParameterItemName, "FacebookReward"));

            AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string>
            {
                {"Resource", UserResources.Spins.ToString()},
                {"Resource_Value", resources[UserResources.Spins].ToString()},
                {"Source", "JoinFacebook" }
            });
            
            AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string>
            {
                {"Resource", UserResources.Cash.ToString()},
                {"Resource_Value", resources[UserResources.Cash].ToString()},
                {"Source", "JoinFacebook" },
            });

            app.hudManager.upperHUDHandler.UpdateMainTexts(0, 0);
            app.view.rouletteView.UpdateSpinsValueHUD();
            OpenRewardPopup(onClose);
        });
    }

    public void OpenRewardPopup()
    {
        OpenRewardPopup(null);
    }

    public void OpenRewardPopup(Action onClose)
    {
        m_onClose = onClose;

        // Dismisses the overlay that Associate showed.
        app.scenesManager.loadingOverlay.DismissOverlay();
        app.hudManager.screenNavigationHandler.ResetLateralMenus(false);
        app.hudManager.interactionManager.DisableGestures();
        FlowManager.RemoveScreen(FlowManager.screen.FacebookAssociate);
        FlowManager.RemoveScreen(FlowManager.screen.FacebookAlreadyAssociate);
        FlowManager.SetScreen(FlowManager.screen.FacebookRewards);

        gameObject.Activate();
        m_associatePopup.Deactivate();
        m_alreadyAssociated.Deactivate();
        m_rewardPopup.Activate();

        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
    }

    public void Switch()
    {
        PlayerPrefs.SetInt("AccountLogin_LastLogin", 1);
        // Only sets the pref and closes the GameSparks connection; the popup panels are left as
        // they are.
        GamesparksPlugin.Instance.CloseConnection(true, GamesparksPlugin.CloseType.UNKNOWN);
    }

    public void CloseAlreadyAssociate()
    {
        // Close runs right away rather than waiting for logout to finish.
        FacebookPlugin.Instance.Logout(() => { });
        Close();
    }

    public void Close()
    {
        FlowManager.BackPreviousScreen();
        app.hudManager.interactionManager.EnableAllTouches();
        gameObject.Deactivate();

        // The callback runs after the popup is hidden and is cleared afterwards, so each stored
        // callback runs at most once.
        if (m_onClose != null)
        {
            m_onClose();
            m_onClose = null;
        }
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
    }
}
