/*
 * Runs a panel where the player picks an attack target from two tabs, a revenge list and a friends
 * list, plus a fixed first-target row. StartRevengeList and StartFriendAttackList lock both tab
 * buttons and show a loading group. They fetch through SocialManager only while the matching
 * filled flag is false, build rows from listItemPrefab, then reveal one scroll view and unlock the
 * tabs. A row's button closes the panel and sends an in-game notification carrying the chosen id.
 * ClosePanel destroys the built rows and clears the filled flags, so the next opening fetches
 * again. A tutorial path builds the revenge rows with hand-guided actions instead of click
 * listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DBData;
using UnityEngine.UI;
using TMPro;

public class AttackSocialList : MVCElement
{
    public GameObject listItemPrefab;
    public ScrollRect revengeScroll;
    public ScrollRect friendsScoll;
    public GameObject userListPanel;
    public Button revengeButton;
    public Button friendsButton;
    public TextMeshProUGUI chooseTargeText;
    public GameObject loadingGroup;

    [SerializeField]
    private AttackSocialHUDHandler m_firstAttackTarget;
    /// <summary>
    /// The filled flags mean rows were built since the last ClearAllLists; the Start methods skip
    /// fetching while they are true. isClosing is true only while ClosePanel runs.
    /// </summary>
    private bool isRevengeFilled = false, isFriendsFilled = false, isClosing = false;
    /// <summary>
    /// Set to false after a listed target is chosen and to true after returning to the first
    /// target.
    /// </summary>
    public bool isFirstAttackTarget = false;
    /// <summary>
    /// Rows this class instantiated, destroyed by ClearAllLists. m_firstAttackTarget is never added
    /// here, so it survives clearing even when a revenge row reuses it.
    /// </summary>
    private List<AttackSocialHUDHandler> friendsHUDList = new List<AttackSocialHUDHandler>();
    private List<AttackSocialHUDHandler> revengesHUDList = new List<AttackSocialHUDHandler>();

    public void OnEnable()
    {
    }

    public void StartRevengeList()
    {
        // isClosing is only true during ClosePanel, so this skips calls made from inside it.
        if (isClosing)
            return;

        // Both tabs stay locked until ShowRevengeList unlocks them, so the tab can't be switched
        // while the fetch is pending.
        revengeButton.interactable = friendsButton.interactable = false;
        // A true argument puts the revenge tab in its Pressed state and the friends tab in Normal.
        ToggleTabs(true);
        loadingGroup.SetActive(true);
        userListPanel.Activate();
        // Runs before the fetch so the first-target row already has its UserId when
        // SetupRevengeList compares revenge ids against it.
        SetupFirstTarget();

        if (!isRevengeFilled)
        {
            SocialManager.instance.GetRevengeList((revenges) =>
            {
                SetupRevengeList(revenges);
                ShowRevengeList();
            }, false);
        }
        else
            ShowRevengeList();
    }

    private void ShowRevengeList()
    {
        revengeButton.interactable = friendsButton.interactable = true;
        loadingGroup.Deactivate();
        revengeScroll.gameObject.Activate();
        friendsScoll.gameObject.Deactivate();
    }

    public void StartFriendAttackList()
    {
        if (isClosing)
            return;

        revengeButton.interactable = friendsButton.interactable = false;
        // A false argument presses the friends tab and resets the revenge tab.
        ToggleTabs(false);

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

        // The second callback runs when the Facebook login check fails. It opens the associate
        // popup, and once that closes the panel falls back to the revenge tab, which also unlocks
        // the buttons locked above.
        FacebookPlugin.Instance.CheckLogin(() =>
        {
            loadingGroup.SetActive(true);
            userListPanel.Activate();

            if (!isFriendsFilled)
            {
                SocialManager.instance.GetAttackFriendList((friends) =>
                {
                    SetupAttackList(friends);
                    ShowFriendList();
                }, false);
            }
            else
                ShowFriendList();
        },
        (code) =>
        {
            app.hudManager.popUpsHandler.facebookPopup.OpenAssociate(() =>
            {
                StartRevengeList();
                // FacebookHudHandler.Close invokes this callback after EnableAllTouches, so
                // gestures are turned off again here while the list stays up.
                app.hudManager.interactionManager.DisableGestures();
            });
        });
    }

    private void ShowFriendList()
    {
        revengeButton.interactable = friendsButton.interactable = true;
        loadingGroup.Deactivate();
        friendsScoll.gameObject.Activate();
        revengeScroll.gameObject.Deactivate();
    }

    private void ToggleTabs(bool isFriends)
    {
        friendsButton.GetComponent<Animator>().SetTrigger(isFriends ? "Normal" : "Pressed");
        revengeButton.GetComponent<Animator>().SetTrigger(!isFriends ? "Normal" : "Pressed");
    }

    /// <summary>
    /// Puts both tab animators back to Normal when the panel closes.
    /// </summary>
    private void DisableToggles()
    {
        friendsButton.GetComponent<Animator>().SetTrigger("Normal");
        revengeButton.GetComponent<Animator>().SetTrigger("Normal");
    }

    /// <summary>
    /// Fills the pinned row from the model's first attack island: stars cast to int, zero attacks,
    /// island icon hidden, and "-" for the stolen amount. Its button leads back to that island
    /// instead of starting a new attack.
    /// </summary>
    public void SetupFirstTarget()
    {
        m_firstAttackTarget.gameObject.SetActive(true);

        FillSocialData(m_firstAttackTarget, app.model.IslandsModel.FirstAttackIsland.island.OwnerId, app.model.IslandsModel.FirstAttackIsland.social,
                       (int)app.model.IslandsModel.FirstAttackIsland.stars);
        SetAttacksAmount(m_firstAttackTarget, 0);
        SetIslandEmpty(m_firstAttackTarget, true);
        SetStolenAmountText(m_firstAttackTarget, 0);

        // The row was activated just above, which matters because this lookup skips inactive
        // objects.
        Button btn = m_firstAttackTarget.GetComponentInChildren<Button>();
        // Listeners are cleared first so repeated setups don't stack handlers on the same button.
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            SetButtonBackFirstTarget();
        });
    }

    private void DisableFirstTarget()
    {
        m_firstAttackTarget.gameObject.Deactivate();
    }

    /// <summary>
    /// A revenge whose Id equals the first target's UserId overwrites that pinned row instead of
    /// getting a new one, and its button becomes a revenge attack. For example, with revenges A and
    /// B where B is the first target, only A gets a new row and revengesHUDList grows by one.
    /// </summary>
    public void SetupRevengeList(List<Revenge> revenges)
    {
        int revengesCounts = revenges.Count;

        for (int i = 0; i < revengesCounts; i++)
        {
            AttackSocialHUDHandler attackSocialHUD = null;

            if (revenges[i].Id.Equals(m_firstAttackTarget.UserId))
                attackSocialHUD = m_firstAttackTarget;
            else
                attackSocialHUD = InstantiateRevengesHUD();

            // The revenge's Exp is what fills the star display.
            FillSocialData(attackSocialHUD, revenges[i].Id, revenges[i].SocialInfo, revenges[i].Exp);
            SetAttacksAmount(attackSocialHUD, revenges[i].Attacks);
            // False shows the cannon group and hides the island group.
            SetupAttackInfoSpecifics(attackSocialHUD, false);
            SetStolenAmountText(attackSocialHUD, revenges[i].CashStolen);
            SetButtonAction(attackSocialHUD, revenges[i].Id, true);
        }

        // Set even for an empty list, so an empty result is not refetched until ClearAllLists.
        isRevengeFilled = true;
    }

    /// <summary>
    /// New rows are appended to friendsHUDList and then matched to attackFriends by index, so the
    /// list must be empty on entry. The Start method calls this only while isFriendsFilled is
    /// false, which holds at first and after ClearAllLists empties the list.
    /// </summary>
    public void SetupAttackList(List<AttackFriend> attackFriends)
    {
        InstantiateFriendsAttackHUD(attackFriends.Count);

        for (int i = 0; i < friendsHUDList.Count; i++)
        {
            FillSocialData(friendsHUDList[i], attackFriends[i].Id, attackFriends[i].SocialInfo, (int)attackFriends[i].UserResources[UserResources.Exp]);
            SetupAttackInfoSpecifics(friendsHUDList[i], true);
            // With buildings, this hides the island group that SetupAttackInfoSpecifics just
            // showed. Without buildings, it shows the localized no-buildings text.
            SetIslandDescription(friendsHUDList[i], attackFriends[i].Island.HasBuildings);
            SetButtonAction(friendsHUDList[i], attackFriends[i].Id, false);
        }

        isFriendsFilled = true;
    }

    private void InstantiateFriendsAttackHUD(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            GameObject go = GameObject.Instantiate(listItemPrefab);
            // SetParent keeps the world transform by default, so the rect transform's scale and
            // position are reset right after.
            go.transform.SetParent(friendsScoll.content.transform);
            go.GetComponent<RectTransform>().ResetScale();
            go.GetComponent<RectTransform>().ResetPosition();

            friendsHUDList.Add(go.GetComponent<AttackSocialHUDHandler>());
        }
    }

    private void SetButtonAction(AttackSocialHUDHandler attackSocialHUD, string id, bool isRevenge)
    {
        // Rows are filled before their tab is shown (ClosePanel hides it), so inactive ones count.
        Button btn = attackSocialHUD.GetComponentInChildren<Button>(true);
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
            SetButtonAttackAction(id);
            // This flag is set after SetButtonAttackAction returns, so after the
            // change.attack.island notification has already gone out.
            SocialManager.instance.isRevengeActive = isRevenge;
        });
    }

    void SetButtonAttackAction(string targetId)
    {
        // ClosePanel destroys the clicked row too. Unity's Destroy takes effect after the current
        // frame, so the rest of the handler still runs.
        ClosePanel();
        isFirstAttackTarget = false;

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        // The target id is the only argument passed with the notification.
        app.InGamePlayNotify("change.attack.island", null, new object[] { targetId });
    }

    void SetButtonBackFirstTarget()
    {
        ClosePanel();
        isFirstAttackTarget = true;

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        app.InGamePlayNotify("back.first.attack.island", null, new object[0]);
    }

    private AttackSocialHUDHandler InstantiateRevengesHUD()
    {
        GameObject go = GameObject.Instantiate(listItemPrefab);
        go.transform.SetParent(revengeScroll.content.transform);
        go.GetComponent<RectTransform>().ResetScale();
        go.GetComponent<RectTransform>().ResetPosition();

        AttackSocialHUDHandler handler = go.GetComponent<AttackSocialHUDHandler>();
        revengesHUDList.Add(handler);

        return handler;
    }

    /// <summary>
    /// UserId is stored on the row because SetupRevengeList later matches revenge ids against the
    /// pinned row's UserId.
    /// </summary>
    private void FillSocialData(AttackSocialHUDHandler attackSocialHUD, string userId, SocialInfo socialInfo, int stars)
    {
        attackSocialHUD.StartSocialPanel(socialInfo, false);
        attackSocialHUD.SetUserStars(stars);
        attackSocialHUD.UserId = userId;
    }

    private void SetAttacksAmount(AttackSocialHUDHandler attackSocialHUD, int attacks)
    {
        attackSocialHUD.cannonObject.Activate();
        attackSocialHUD.numberOfAttacks.text = attacks.ToString();
    }

    /// <summary>
    /// Hides both scroll views and the user list and destroys every instantiated row. The
    /// first-target row is neither destroyed nor hidden here.
    /// </summary>
    public void ClosePanel()
    {
        isClosing = true;

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        ClearAllLists();
        userListPanel.gameObject.SetActive(false);
        revengeScroll.gameObject.Deactivate();
        friendsScoll.gameObject.Deactivate();
        DisableToggles();

        // The tutorial hand is only touched when a TutorialManager exists in the scene.
        if (GameObject.FindObjectOfType<TutorialManager>())
        {
            GameObject.FindObjectOfType<TutorialManager>().tutorialHandManager.DisableHand();
        }

        isClosing = false;
    }

    /// <summary>
    /// islandObject is shown only when hasBuildings is false; the first-target setup passes true,
    /// which hides it.
    /// </summary>
    private void SetIslandEmpty(AttackSocialHUDHandler attackSocialHUD, bool hasBuildings)
    {
        attackSocialHUD.islandObject.SetActive(!hasBuildings);
    }

    private void SetIslandDescription(AttackSocialHUDHandler attackSocialHUD, bool hasBuildings)
    {
        if (!hasBuildings)
            attackSocialHUD.descriptionText.text = Localization.Instance.GetText("attack_noBuildings");
        else
            attackSocialHUD.islandObject.transform.parent.gameObject.Deactivate();
    }

    /// <summary>
    /// Friend rows pass true and get the island group; revenge rows pass false and get the cannon
    /// group.
    /// </summary>
    private void SetupAttackInfoSpecifics(AttackSocialHUDHandler attackSocialHUD, bool isAttack)
    {
        if (isAttack)
        {
            attackSocialHUD.islandObject.transform.parent.gameObject.Activate();
            attackSocialHUD.cannonObject.transform.parent.gameObject.Deactivate();
        }
        else
        {
            attackSocialHUD.cannonObject.transform.parent.gameObject.Activate();
            attackSocialHUD.islandObject.transform.parent.gameObject.Deactivate();
        }
    }

    private void SetStolenAmountText(AttackSocialHUDHandler attackSocialHUD, float stolenAmount)
    {
        // Only a positive amount is formatted into the localized template; 0 or a negative amount
        // shows "-".
        if (stolenAmount > 0)
            attackSocialHUD.amountStolenText.text = string.Format(Localization.Instance.GetText("attack_friends_stoleAmmount"), NumberFormatter.ToFormattedString(stolenAmount, false));
        else
            attackSocialHUD.amountStolenText.text = "-";
    }

    /// <summary>
    /// Rows are destroyed only for lists whose flag is set, but both lists and both flags are reset
    /// every time.
    /// </summary>
    public void ClearAllLists()
    {
        if (isFriendsFilled)
        {
            for (int i = 0; i < friendsHUDList.Count; i++)
            {
                GameObject.Destroy(friendsHUDList[i].gameObject);
            }
        }

        if (isRevengeFilled)
        {
            for (int i = 0; i < revengesHUDList.Count; i++)
            {
                GameObject.Destroy(revengesHUDList[i].gameObject);
            }
        }

        friendsHUDList.Clear();
        revengesHUDList.Clear();
        isRevengeFilled = false;
        isFriendsFilled = false;
    }

    /// <summary>
    /// Calling this without an argument disables the button.
    /// </summary>
    public void EnableFriendsButton(bool canEnable = false)
    {
        friendsButton.interactable = canEnable;
    }

    public void EnableRevengeButton(bool canEnable = false)
    {
        revengeButton.interactable = canEnable;
    }

    /// <summary>
    /// Shows the choose-target text and hides the friends button's parent;
    /// ResetPanelInformationAfterTutorial reverses both.
    /// </summary>
    public void PrepareForTutorial()
    {
        chooseTargeText.gameObject.Activate();
        friendsButton.transform.parent.gameObject.Deactivate();
    }

    public void ResetPanelInformationAfterTutorial()
    {
        chooseTargeText.gameObject.Deactivate();
        friendsButton.transform.parent.gameObject.Activate();
    }

    public void ActivateFriendsButton()
    {
        friendsButton.interactable = true;
    }

    private void SetPanelForTutorial()
    {
        friendsButton.interactable = true;
        friendsButton.gameObject.Activate();
        revengeButton.gameObject.Activate();
        chooseTargeText.gameObject.Deactivate();
    }

    /// <summary>
    /// Builds the revenge rows like SetupRevengeList but hides the first-target row and shows
    /// island state from HasBuildings. Each row gets a tutorial hand action instead of a click
    /// listener, and the friends tab stays non-interactable.
    /// </summary>
    public void OverrideForTutorial(List<Revenge> revenges)
    {
        friendsButton.interactable = false;
        DisableFirstTarget();
        TutorialManager manager = GameObject.FindObjectOfType<TutorialManager>();
        manager.tutorialHandManager.DisableHand();
        manager.overlayWithMask.Deactivate();
        userListPanel.gameObject.Activate();
        if (!isRevengeFilled)
        {
            int revengesCounts = revenges.Count;
            // Declared outside the loop, so after the loop it holds the last row built, which the
            // hand is sent to.
            AttackSocialHUDHandler attackSocialHUD = null;

            for (int i = 0; i < revengesCounts; i++)
            {
                if (revenges[i].Id.Equals(m_firstAttackTarget.UserId))
                    attackSocialHUD = m_firstAttackTarget;
                else
                    attackSocialHUD = InstantiateRevengesHUD();

                FillSocialData(attackSocialHUD, revenges[i].Id, revenges[i].SocialInfo, revenges[i].Exp);
                SetAttacksAmount(attackSocialHUD, revenges[i].Attacks);
                SetIslandEmpty(attackSocialHUD, revenges[i].HasBuildings);
                SetStolenAmountText(attackSocialHUD, revenges[i].CashStolen);
                SetTutorialButtonAction(attackSocialHUD);
            }

            var revengeButtonTransform = attackSocialHUD.btnChoose.transform;
            // The tutorial hand moves to that row's choose button after a .5f delay.
            this.ExecuteDelayed(manager.SendHandToRevengeButton, revengeButtonTransform, .5f);

            isRevengeFilled = true;
        }

        revengeScroll.gameObject.Activate();
        friendsScoll.gameObject.Deactivate();
    }

    private void SetTutorialButtonAction(AttackSocialHUDHandler attackSocialHUD)
    {
        // The sound plays when the action is registered, once per row, not when the hand action
        // fires.
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        TutorialManager manager = GameObject.FindObjectOfType<TutorialManager>();
        manager.SetHandAction(() =>
        {
            // The row's socialInfo is read when the action runs, not when it is registered.
            SetTutorialButtonAttackAction(attackSocialHUD.socialInfo);
        });
    }

    /// <summary>
    /// Hides the hand and overlay and hands the row's social info to the tutorial's simulated
    /// revenge before closing the panel.
    /// </summary>
    private void SetTutorialButtonAttackAction(SocialInfo socialInfo)
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

        TutorialManager manager = GameObject.FindObjectOfType<TutorialManager>();
        manager.tutorialHandManager.DisableHand();
        manager.overlayWithMask.Deactivate();

        manager.SimulateRevenge(socialInfo);
        ClosePanel();
    }
}
