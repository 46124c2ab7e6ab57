/*
 * Runs the missions panel: opening and closing it, loading one PetQuestItem card per pet type,
 * sliding the panel, the skip-button state for ads, and the first-time tutorial. Open registers
 * the back button and calls LoadContent. LoadContent hides the content off-screen while FillQuests
 * sets up every card, then shows it once all cards have reported back. MovePanel moves the panel
 * by tween through MoveMissionGuiElement, or instantly, and calls Close when sliding shut. The
 * card map persists, so later opens reuse existing cards.
 */
using DBData;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestHUDManager : MVCElement
{
	/// <summary>
	/// When true and the player is on island 1 or later, the missions tutorial is spawned.
	/// </summary>
	[SerializeField] public bool isFirstTime = false;

    [SerializeField] private GameObject m_questItemPrefab;
    [SerializeField] private GameObject m_notificationIcon;
    [SerializeField] private Transform m_questItemContent;
    [SerializeField] private GameObject m_questPanel;

    [SerializeField] private GameObject m_loadingObject;

    [SerializeField] private GameObject m_progressIndicatorContainer;
    [SerializeField] private GameObject m_progressPrefab;

    /// <summary>
    /// While true, CheckMissionsAvailability keeps the panel button hidden whatever the island
    /// number is.
    /// </summary>
    private bool isPanelLocked = false;

    private Vector3 contentOriginalPos;

    /// <summary>
    /// Cards are created once per pet type and kept, so each later open refills the same cards.
    /// </summary>
    private Dictionary<PetType, PetQuestItem> m_questItems = new Dictionary<PetType, PetQuestItem>();
	
	public GameObject m_panelButton;


	public void BackButton()
    {
        if (gameObject.activeInHierarchy)
        {
            app.hudManager.screenNavigationHandler.MoveMissionsMenuByButton();
        }
    }

    private void Awake()
    {
        m_questPanel.SetActive(false);
    }

    /// <summary>
    /// Switch screen to quest panel
    /// </summary>
    public void Open()
    {
        FlowManager.SetScreen(FlowManager.screen.PetMissions);

		m_questPanel.SetActive(true);
		SoundManager.instance.TransitionAudioSnapshots("Generic Overlay",
				SoundManager.instance.shortSnapshotTransitionTime, false, null);

        // Close and MovePanel remove this entry again.
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
        
        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");

        LoadContent();
    }

    /// <summary>
    /// Checks and sets if panel is interactable or not
    /// </summary>
    public void CheckMissionsAvailability()
    {
        // The button shows only from island number 1 onward and while the panel is not locked.
        if (MVCApplication.instance.model.IslandsModel.PlayerIsland.IslandNumber >= 1 && isPanelLocked == false)
        {
            m_panelButton.GetComponent<Button>().interactable = true;
            m_panelButton.Activate();
        }
        else
        {
            m_panelButton.Deactivate();
        }
    }

    public void LockPanel()
    {
        isPanelLocked = true;
        m_panelButton.Deactivate();
    }

    public void UnlockPanel()
    {
        isPanelLocked = false;
        CheckMissionsAvailability();
    }

    /// <summary>
    /// Check if pets notification icon needs to be active or not
    /// </summary>
    public void CheckNotificationIcon()
    {
        // The icon is cleared first and turned on again if any quest with a non-empty id is
        // completed, so it goes out when none are.
        m_notificationIcon.Deactivate();
        for (int i = 0; i < app.model.QuestsModel.QuestList.Count; i++)
        {
            if (app.model.QuestsModel.QuestList[i].QuestState == QuestStates.Completed && !String.IsNullOrEmpty(app.model.QuestsModel.QuestList[i].Id))
            {
                m_notificationIcon.Activate();
            }
        }
    }

    public void LoadContent()
    {
        m_loadingObject.Activate();
        m_questItemContent.gameObject.Deactivate();
        // The local position is saved before the content is moved two panel-widths to the right;
        // EndLoad puts it back.
        contentOriginalPos = m_questItemContent.localPosition;
        m_questItemContent.position = new Vector3(m_questItemContent.position.x + GetComponent<RectTransform>().rect.width * 2,
                                                  m_questItemContent.position.y);
        FillQuests(() =>
        {
            QuestSkippedByAdsCB();
            EndLoad();
        });
    }

    private void EndLoad()
    {
        
        m_loadingObject.Deactivate();
        m_questItemContent.gameObject.Activate();
        m_questItemContent.localPosition = contentOriginalPos;
    }

    /// <summary>
    /// Instantiate pet cards and fills data for them
    /// </summary>
    private void FillQuests(Action fillCB = null)
    {
        // INSTANTITATE NEW QUEST SLOTS
        int petCount = Enum.GetValues(typeof(PetType)).Length - 1; // PetType.None gets no slot
        int loadCount = 0;

        foreach (PetType petType in Enum.GetValues(typeof(PetType)))
        {
            if (petType == PetType.None) continue;
            if (!m_questItems.ContainsKey(petType))
            {
                GameObject questItem = Instantiate(m_questItemPrefab, m_questItemContent, false);
                m_questItems.Add(petType, questItem.GetComponent<PetQuestItem>());
            }

            // loadCount is local to this call. Once petCount cards have called back, fillCB runs
            // after a 1 s delay, and only when one was given.
            m_questItems[petType].Setup(petType, () => { loadCount++;
                if (loadCount >= petCount && fillCB != null)
                {
                    this.ExecuteDelayed(fillCB, 1f);
                }
            });
        }
    }

    /// <summary>
    /// Switch screen to core screen
    /// </summary>
    public void Close()
    {
		// Steps back a screen only while the panel is open, so a second Close does not go back
		// again.
		if (m_questPanel.activeSelf)
		{
			FlowManager.BackPreviousScreen();
		}

        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
        m_questPanel.SetActive(false);
    }


    /// <summary>
    /// Records the last goHide value. While hidden, sliding shut plays no back sound and does not
    /// call Close.
    /// </summary>
    bool isHidden = false;
    public void MovePanel(bool goOpen, bool goHide, bool instant)
    {
        m_panelButton.GetComponent<Button>().interactable = false;

        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);

        RectTransform rT = GetComponent<RectTransform>();

        // With a rect width of 800, opening targets x = 0, closing targets (800 + 25) × 1 = 825,
        // and hiding targets 1600.
        int open = goOpen ? 0 : 1;
        float toPos = goHide ? rT.rect.width * 2 : (rT.rect.width + 25) * open;

        if (!goOpen && !goHide && !isHidden)
        {
            SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
        }

        if (instant)
        {
            rT.anchoredPosition = new Vector2(toPos, 0);

            if (!goOpen && !goHide && !isHidden)
            {
                Close();
            }
            m_panelButton.GetComponent<Button>().interactable = true;

            if (goOpen)
            {
                app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
            }
        }
        else
        {
            // The tween sends each value by name to MoveMissionGuiElement, so renaming that method
            // or changing its Vector2 parameter breaks the slide.
            iTween.ValueTo(rT.gameObject, iTween.Hash(
                                "from", rT.anchoredPosition,
                                "to", new Vector2(toPos, 0),
                                "time", .5f,
                                "easeType", "EaseInSine",
                                "onupdatetarget", this.gameObject,
                                "onupdate", "MoveMissionGuiElement"
                ));

			// Runs 0.6 s later, just after the 0.5 s tween ends, and restores the button and the
			// back entry then.
			this.ExecuteDelayed(()=>
					{
					if (!goOpen && !goHide && !isHidden)
						{
							Close();
						}
						m_panelButton.GetComponent<Button>().interactable = true;

                        if (goOpen)
                        {
                            app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
                        }
					}, .6f);
        }
        // Updated at once, before an animated move has finished.
        isHidden = goHide;
    }

    public void ProgressIndicator(PetType petType, bool isCompleted)
    {
        // Indicators are spawned only while their container is active in the hierarchy.
        if (m_progressIndicatorContainer.activeInHierarchy)
        {
            GameObject progressItem = Instantiate(m_progressPrefab, m_progressIndicatorContainer.transform);
            progressItem.GetComponent<MissionProgressItem>().Setup(petType, isCompleted);
        }
    }

    public void MoveMissionGuiElement(Vector2 position)
    {
        RectTransform rT = GetComponent<RectTransform>();
        rT.anchoredPosition = position;
    }

    public void QuestSkippedByAdsCB()
    {
        DisableAllSkips();
        // Below the ad cap a video is requested; both its failure callback and its last callback
        // rebuild every card's buttons, re-enabling the skips.
        if (MVCApplication.instance.model.UserModel.UserQuests.AdsAmountWatched < MVCApplication.instance.serverJsonManager.GetIntField("PetQuestAdsMaxAmount"))
        {
            AdsPlugin.Instance.VideoReward(false, () => { }, (int code) =>
            {
                SetupAllButtons();
            }, SetupAllButtons);
        }
    }

    public void DisableAllSkips()
    {
        // Each card first rebuilds its buttons from its saved state; below the ad cap its skip
        // button is then made non-interactable.
        foreach (PetType petType in m_questItems.Keys)
        {
            m_questItems[petType].UpdateButton();
            if (MVCApplication.instance.model.UserModel.UserQuests.AdsAmountWatched < MVCApplication.instance.serverJsonManager.GetIntField("PetQuestAdsMaxAmount"))
            {
                m_questItems[petType].SetSkipButtonInteractable(false);
            }
        }
    }

    public void SetupAllButtons()
    {
        foreach (PetType petType in m_questItems.Keys)
        {
            m_questItems[petType].UpdateButton();
        }
    }

    public bool StartupCheckMissionsTutorial()
    {
        // Uses the same condition that CheckAndSetupMissionsTutorial checks.
        if (isFirstTime && MVCApplication.instance.model.IslandsModel.PlayerIsland.IslandNumber >= 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void CheckAndSetupMissionsTutorial(Action tutorialCB = null)
    {
        if (isFirstTime && MVCApplication.instance.model.IslandsModel.PlayerIsland.IslandNumber >= 1)
        {
            // When the tutorial is spawned, tutorialCB is not invoked.
            MissionsTutorialManager tutorialObj = Instantiate(Asset.Load<MissionsTutorialManager>("Tutorial/pnlMissionsTutorial"), MVCApplication.instance.hudManager.tutorialContainer.transform, false);
            tutorialObj.StartMissionsTutorial();
        }
        else if (tutorialCB != null)
        {
            tutorialCB();
        }
    }
}
