/*
 * Drives the social popup, which holds a friend gift tab and an invite tab under m_root. Opening
 * goes through a Facebook login check. On success it shows the root, resets the lateral menus,
 * disables gestures and shows one tab; on failure it opens the Facebook associate popup. The
 * _showing field tracks the active tab, so asking for the tab already shown does nothing. Each tab
 * swaps the FlowManager screen, list visibility, action buttons and tab animations. Close restores
 * gestures, goes back in FlowManager and runs a one-shot callback set by ShowInviteList.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialPopup : MVCElement
{
    enum showing
    {
        CLOSED, NO_FB, GIFT, INVITE
    }

    /// <summary>
    /// Every open sets this back to CLOSED, so the first tab call after opening is not skipped by
    /// the same-tab check.
    /// </summary>
    private showing _showing = showing.CLOSED;

    public GameObject m_root;

    public FriendGiftList m_giftFriendList;
    public InviteFriendList m_inviteFriendList;

    public GameObject m_buttonsAction;

    public GameObject m_inviteActions;
    public GameObject m_giftActions;

    public Toggle m_checkBox;

    public Button m_friendToggleButton;
    public Button m_inviteToggleButton;

    public GameObject m_spinEffectPrefab;
    public Transform m_spinAnchor;

    private System.Action m_onClose;

    /// <summary>
    /// Enabling adds BackButton as a back-button priority and switches the audio snapshot;
    /// OnDisable undoes both, so the two handlers must stay paired.
    /// </summary>
    public void OnEnable()
    {
        SoundManager.instance.TransitionAudioSnapshots("Generic Overlay", SoundManager.instance.shortSnapshotTransitionTime);
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);

        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
    }

    public void OnDisable()
    {
        SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);

        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
    }

    public void BackButton()
    {
        // Back closes the popup only while the root is active in the hierarchy.
        if (m_root.activeInHierarchy)
        {
            Close();
        }
    }

    void ToggleTabs(bool isFriends)
    {
        m_friendToggleButton.GetComponent<Animator>().SetTrigger(isFriends ? "Pressed" : "Normal");
        m_inviteToggleButton.GetComponent<Animator>().SetTrigger(!isFriends ? "Pressed" : "Normal");
    }

    public void OpenSocial()
    {
        FacebookPlugin.Instance.CheckLogin(() =>
        {
            _showing = showing.CLOSED;

            m_root.SetActive(true);
            app.hudManager.screenNavigationHandler.ResetLateralMenus(false);

            app.hudManager.interactionManager.DisableGestures();

            ToggleTabs(true);
            ShowFriendGiftList();
        },
        (code) =>
        {
            // On login failure the FriendList screen is set and then removed straight away, before
            // the associate popup opens.
            FlowManager.SetScreen(FlowManager.screen.FriendList);
            FlowManager.RemoveScreen(FlowManager.screen.FriendList);
            app.hudManager.popUpsHandler.facebookPopup.OpenAssociate();
        });        
    }

    public void OpenOnInviteSocial()
    {
        FacebookPlugin.Instance.CheckLogin(() =>
        {
            _showing = showing.CLOSED;

            SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

            m_root.SetActive(true);
            app.hudManager.screenNavigationHandler.ResetLateralMenus(false);

            app.hudManager.interactionManager.DisableGestures();

            ToggleTabs(false);
            ShowInviteList();
        },
        (code) =>
        {
            app.hudManager.popUpsHandler.facebookPopup.OpenAssociate();
        });
    }

    public void Close()
    {
        FlowManager.BackPreviousScreen();

        _showing = showing.CLOSED;
        m_root.SetActive(false);

        app.hudManager.interactionManager.EnableGestures();

        if(m_onClose != null)
        {
            // The callback is cleared after it runs, so it fires once for each ShowInviteList call
            // that supplied it.
            m_onClose.Invoke();
            m_onClose = null;
        }
    }

    public void ShowFriendGiftList()
    {
        if (_showing == showing.GIFT)
        {
            return;
        }

        FlowManager.RemoveScreen(FlowManager.screen.InviteList);
        FlowManager.SetScreen(FlowManager.screen.FriendList);

        _showing = showing.GIFT;

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

        m_buttonsAction.SetActive(true);
        m_giftFriendList.gameObject.SetActive(true);
        m_inviteFriendList.gameObject.SetActive(false);
        m_giftFriendList.Open();

        ToggleTabs(true);

        m_checkBox.gameObject.SetActive(false);
        m_giftActions.Activate();
        m_inviteActions.Deactivate();
    }

    public void ShowInviteList()
    {
        // Passing null replaces any stored close callback, unless the invite tab is already
        // showing and the call returns early.
        ShowInviteList(null);
    }

    public void ShowInviteList(System.Action onClose = null)
    {
        if (_showing == showing.INVITE)
        {
            return;
        }

        FlowManager.RemoveScreen(FlowManager.screen.FriendList);
        FlowManager.SetScreen(FlowManager.screen.InviteList);

        // The callback is stored only when the tab actually changes; an early return keeps the one
        // stored before.
        m_onClose = onClose;

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        _showing = showing.INVITE;

        m_buttonsAction.SetActive(true);
        m_inviteFriendList.gameObject.SetActive(true);
        m_giftFriendList.gameObject.SetActive(false);
        m_inviteFriendList.Open();

        ToggleTabs(false);

        m_checkBox.gameObject.SetActive(true);
        // The checkbox starts unchecked each time the invite tab opens, and SelectRandom passes
        // its state to the invite list.
        m_checkBox.isOn = false;

        m_giftActions.Deactivate();
        m_inviteActions.Activate();
    }

    public void SelectRandom()
    {
        m_inviteFriendList.SelectRandom(m_checkBox.isOn);
    }

    public void ShowAndInvite(System.Action onClose = null)
    {
        _showing = showing.CLOSED;

        m_root.SetActive(true);
        app.hudManager.screenNavigationHandler.ResetLateralMenus(false);

        app.hudManager.interactionManager.DisableGestures();

        app.scenesManager.loadingOverlay.ShowOverlay();

        // The handler sets the whole event to null when it runs, so it fires only once and also
        // removes any other subscribers.
        m_inviteFriendList.OnLoadingFinishedEvent += delegate
        {
            m_inviteFriendList.OnLoadingFinishedEvent = null;
            app.scenesManager.loadingOverlay.DismissOverlay();

            // Once loading ends, the overlay is dismissed, the checkbox is ticked, and random
            // friends are selected and invited with no further input.
            m_checkBox.isOn = true;
            m_inviteFriendList.SelectRandom(true);
            m_inviteFriendList.SendInvite();
        };

        // _showing was set to CLOSED above, so the same-tab check never skips this call.
        ShowInviteList(onClose);
    }
}
