/*
 * Drives one pet's card in the missions panel and chooses between four views: locked, cooldown,
 * active quest, or a fresh shuffle when the stored quest id has no entry in QuestList. Setup loads
 * the pet's emoji skeleton first and only then calls FillQuestData, which sets m_petType for every
 * later handler. Gem purchase, video skip and cooldown expiry all end in GetNewQuest, which hides
 * the quest, asks the quest controller to shuffle, then refills the card with animation.
 * SetupButton stores the last state in buttonQuestState so the popup can rebuild buttons later
 * through UpdateButton.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using DBData;
using TMPro;

public class PetQuestItem : MVCElement
{
	[SerializeField] private SkeletonAnimation m_skeletonAnimation;
	[SerializeField] private TextMeshProUGUI m_title;
    [SerializeField] private Animator m_topAnimator;

    [SerializeField] private GameObject m_missionObject;
	[SerializeField] private TextMeshProUGUI m_description;
    															
	[SerializeField] private Slider m_progressBar;
	[SerializeField] private TextMeshProUGUI m_progressText;

    [SerializeField] private GameObject m_coolDownObject;
    [SerializeField] private TextMeshProUGUI m_timerText;
    [SerializeField] private Slider m_cooldownBar;
    [SerializeField] private TimerRoutine m_timer;

    [SerializeField] private GameObject m_lockImage;

    [SerializeField] private GameObject m_lockedObject;
    [SerializeField] private TextMeshProUGUI m_lockedText;

    [SerializeField] private GameObject m_pnlRight;
    [SerializeField] private GameObject m_buttonClaim;
    [SerializeField] private Button m_buttonSkip;
    [SerializeField] private GameObject m_buttonGems;

    [SerializeField] private GameObject m_condition_container;
    [SerializeField] private GameObject m_objective_container;
    /// <summary>
    /// Holds the condition icon spawned for the current quest, so SetQuestConditionObjective can
    /// destroy it before spawning the next one.
    /// </summary>
    private GameObject m_condition_object;
    private GameObject m_objective_object;

    private TimeSpan AdsResetFromJson
    {
        get
        {
            return new TimeSpan(0, 1, 0);
        }
    }

    /// <summary>
    /// Set in FillQuestData; the timer, skip, purchase and claim handlers all look up this pet's
    /// PetQuest through it, so they need Setup to have run first.
    /// </summary>
    private PetType m_petType;
    /// <summary>
    /// Read by ShowHideQuest and GetNewQuest, so the card must have been enabled once before either
    /// runs.
    /// </summary>
    private Animator m_animator;

    private void OnEnable()
    {
        m_animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Loads pet detail view in HUD
    /// </summary>
    public void Setup(PetType petType, Action setupCB = null)
    {
        // Quest data is filled only inside the emoji callback, so setupCB fires after both steps;
        // QuestHUDManager counts these callbacks to know when loading ends.
        AssetsManager.instance.AssignEmoji(petType, m_skeletonAnimation, "Normal", () =>
        {
            FillQuestData(petType, false, false, () =>
            {
                setupCB?.Invoke();
            });
        });
    }


    /// <summary>
    /// Fills data on a pet card, decides what kind of state pet is in
    /// </summary>
    /// <param name="petType"> Type of pet </param>
    private void FillQuestData(PetType petType, bool animateQuest, bool adsSkipped,Action fillCB = null)
    {
        // FIND CORRESPONDING QUEST
        PetQuest petQuest = null;
        // A pet with no entry keeps petQuest null and falls through to the locked view below.
        if (MVCApplication.instance.model.UserModel.UserQuests.PetQuestList.ContainsKey(petType))
        {
            petQuest = MVCApplication.instance.model.UserModel.UserQuests.PetQuestList[petType];
        }

        m_petType = petType;

        // Check if quest is for Pet that is unlocked
        if (petQuest != null && MVCApplication.instance.model.UserModel.pets.Exists((p) => p.PetType.Equals(petType) && p.Level > 0))
        {
            // IF QUEST ID IS NOT EMPTY SETUP QUEST
            if (!String.IsNullOrEmpty(petQuest.Id))
            {
                // An id stored for the user but missing from QuestList is not shown; a new quest
                // is shuffled instead.
                if (MVCApplication.instance.model.QuestsModel.QuestList.Exists(q => q.Id.Equals(petQuest.Id)))
                {
                    IQuest quest = MVCApplication.instance.model.QuestsModel.QuestList.Find(q => q.Id.Equals(petQuest.Id));
                    SetupQuest(petQuest, quest, adsSkipped);
                    // After a swap or a claim, animateQuest is true and the ShowQuest trigger
                    // plays; on a plain open the ribbon jumps straight to its colour state by
                    // name.
                    if(animateQuest)
                    {
                        ShowHideQuest(true, quest.Objective);
                    }
                    else
                    {

                        // A completed quest picks "itemMissionColor_anim_complete"; otherwise the
                        // objective's ribbonColorName is appended, so a ribbonColorName of "Blue"
                        // gives "itemMissionColor_anim_Blue".
                        string name = quest.QuestState == QuestStates.Completed ? "itemMissionColor_anim_complete" : string.Format("itemMissionColor_anim_{0}",
                                                                    Array.Find(MVCApplication.instance.inGameObjectReferences.missionObjectives, (MissionObjectives obj) =>
                                                                        obj.ObjectiveType == quest.Objective).ribbonColorName);

                        // Plays the state only once the ribbon's GameObject is active.
                        MVCApplication.instance.controller.questController.ExecuteAfterActive(m_topAnimator.gameObject,
                                () => m_topAnimator.Play(name));
                    }
					
                }
                else
                {
                    GetNewQuest(false);
                }
                

            }
            else
            {
                // An empty id means the pet is between quests, so the card shows the cooldown view
                // with a grey ribbon.
                EmptyQuest(petQuest);
                m_topAnimator.SetTrigger("ColorGrey");
            }
        }
        else
        {
            SetLockedSlot();
        }
        // Runs after every branch. fillCB then runs at once, even when GetNewQuest is still
        // waiting for its shuffle.
        MVCApplication.instance.controller.questController.CheckQuestStatus();

        fillCB?.Invoke();
    }

    /// <summary>
    /// Hide or show quest ribbon
    /// </summary>
    /// <param name="isOn"> Whether the ribbon is shown </param>
    /// <param name="objectiveType"> Objective that picks the ribbon color </param>
    private void ShowHideQuest(bool isOn, ObjectiveType objectiveType = ObjectiveType.attack)
    {
        // The trigger name is built even when hiding, with the attack default, so
        // missionObjectives needs an entry for that objective or Array.Find yields null here.
        string animationName = string.Format("Color{0}",
                                   Array.Find(MVCApplication.instance.inGameObjectReferences.missionObjectives, (MissionObjectives obj) =>
                                        obj.ObjectiveType == objectiveType).ribbonColorName);

        if (isOn)
        {
            m_topAnimator.SetTrigger(animationName);
            m_animator.SetTrigger("ShowQuest");
        }
        else
        {
            m_animator.SetTrigger("HideQuest");
        }
        
    }


    public void SetLockedSlot()
    {
        m_lockedObject.SetActive(true);
        
        m_missionObject.SetActive(false);
        m_coolDownObject.SetActive(false);
        m_topAnimator.SetTrigger("ColorGrey");
        m_pnlRight.SetActive(false);
        m_lockImage.SetActive(true);

        m_title.text = Localization.Instance.GetText("m_title_locked");

        // GetPetUnlockIsland is shifted by one before display, so an island index of 2 is shown as
        // 3.
        m_lockedText.text = string.Format(Localization.Instance.GetText("m_description_locked"),
                                            MVCApplication.instance.controller.petController.GetPetUnlockIsland(m_petType) + 1);

        SetupEmoji(QuestStates.Locked);
        // For Locked, SetupButton only records the state; the right panel was already hidden
        // above.
        SetupButton(QuestStates.Locked);
    }


    /// <summary>
    /// Reset quest of a pet
    /// </summary>
    /// <param name="petQuest"> Pet quest to reset </param>
    public void EmptyQuest(PetQuest petQuest)
    {        
        m_lockImage.SetActive(false);

        m_missionObject.SetActive(false);

        m_coolDownObject.SetActive(true);
        m_lockedText.gameObject.Deactivate();

        // Applies the skeleton's current state immediately rather than on the next frame.
        m_skeletonAnimation.Update(0f);
        // The countdown starts only once this card's GameObject is active.
        MVCApplication.instance.controller.questController.ExecuteAfterActive(gameObject, StartTimer );

        SetupEmoji(QuestStates.Empty);
        SetupButton(QuestStates.Empty);
    }


    /// <summary>
    /// If quest is empty sets countdown to reset quest and shuffle new quest
    /// </summary>
    public void StartTimer()
    {
        // The cooldown length comes from the server field "MissionCooldown" in seconds.
        // ReloadTimer holds milliseconds and gives the moment the cooldown ends.
        TimeSpan questResetLenght = new TimeSpan(0, 0, MVCApplication.instance.serverJsonManager.GetIntField("MissionCooldown"));

        DateTime wakeTime = DBUtils.DateTimeFromMilliseconds(MVCApplication.instance.model.
                                                                        UserModel.UserQuests.PetQuestList[m_petType].ReloadTimer);
        TimeSpan timeRemaining = wakeTime - DateTime.UtcNow;

        // With a 3600 s cooldown and 1800 s left, the bar shows 0.5 and the text "0:30:00".
        m_cooldownBar.value = (float)(timeRemaining.TotalSeconds/questResetLenght.TotalSeconds);
        m_timerText.text = string.Format("{0:D1}:{1:D2}:{2:D2}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);

        m_title.text = Localization.Instance.GetText("m_title_cooldown");

        float totalElapsed = 0;

        // Each tick subtracts the elapsed time from the local timeRemaining instead of re-reading
        // ReloadTimer. At zero or below it shuffles a new quest and stops the timer.
        m_timer.StartTimer(1f, (elapsed) => {

            totalElapsed += elapsed;
            timeRemaining -= new TimeSpan(0, 0, 0, 0, (int)(elapsed * 1000));

            m_cooldownBar.value = (float) (timeRemaining.TotalSeconds / questResetLenght.TotalSeconds);
            m_timerText.text = string.Format("{0:D1}:{1:D2}:{2:D2}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
            if(timeRemaining.TotalSeconds <= 0)
            {
                GetNewQuest(false);
                m_timer.StopTimer();
            }

        });
    }

    /// <summary>
    /// Setup view for quest
    /// </summary>
    /// <param name="petQuest"> Pet quest connected with pet </param>
    /// <param name="quest"> Quest to setup </param>
    public void SetupQuest(PetQuest petQuest, IQuest quest, bool adsSkipped)
    {
		m_lockImage.SetActive(false);
        m_missionObject.SetActive(true);
        m_coolDownObject.SetActive(false);
        m_lockedText.gameObject.Deactivate();

		Localization localization = Localization.Instance;

        // Progressive quests measure progress against Values and instant quests against Steps,
        // both indexed by the pet quest's difficulty.
        if (quest is ProgressiveQuest)
        {
            SetProgressiveView(petQuest, quest as ProgressiveQuest);
        }
        else if (quest is InstantQuest)
        {
            SetInstantView(petQuest, quest as InstantQuest);
        }
		// Descriptions with a "{0}" placeholder get a value. Subtypes containing "Gold" use the
		// text of the roulette slice named by the subtype; every other subtype uses
		// Values[difficulty].
		if (localization.GetText(petQuest.Id).Contains("{0}"))
		{
            if (quest.Subtype.Contains("Gold"))
			m_description.text = string.Format(localization.GetText(petQuest.Id), MVCApplication.instance.model.RouletteModel.rouletteReference.GetSliceByName(quest.Subtype).sliceData.sliceTextValue);
            else
            m_description.text = string.Format(localization.GetText(petQuest.Id), quest.Values[(int)petQuest.Difficulty]);
        }
		else {
            m_description.text = localization.GetText(petQuest.Id);
        }
		
        m_title.text = localization.GetText(quest.Title);
        SetQuestConditionObjective(quest);
        SetupEmoji(quest.QuestState);
        // After an ad skip the buttons are not rebuilt here. The popup's QuestSkippedByAdsCB
        // disables skips, requests the next video and rebuilds every card's buttons.
        if(!adsSkipped)
        {
            SetupButton(quest.QuestState);
        }
        else
        {
            MVCApplication.instance.hudManager.popUpsHandler.petQuestsPopup.QuestSkippedByAdsCB();
        }
    }

    private void SetQuestConditionObjective(IQuest quest)
    {
        // Old icons are removed first, so refilling a card does not stack icons in the containers.
        if (m_condition_object != null) Destroy(m_condition_object);
        if (m_objective_object != null) Destroy(m_objective_object);

        if(quest.Condition != ConditionType.empty)
        {
            // Array.Find returns null when no MissionConditions entry matches, and the next line
            // then throws, so every condition in use needs an entry.
            MissionConditions mConditions = Array.Find(MVCApplication.instance.inGameObjectReferences.missionConditions, 
                                                                   (MissionConditions obj) =>
                                                                        obj.ConditionType == quest.Condition);

            if(mConditions.ConditionPrefab != null)
            {
                GameObject conditionObject = null;
                conditionObject = Instantiate(mConditions.ConditionPrefab);
                conditionObject.transform.SetParent(m_condition_container.transform, false);
                m_condition_object = conditionObject;
            }
        }

        if (quest.Objective != ObjectiveType.empty)
        {
            MissionObjectives mObjectives = Array.Find(MVCApplication.instance.inGameObjectReferences.missionObjectives,
                                                                   (MissionObjectives obj) =>
                                                                        obj.ObjectiveType == quest.Objective);
            if (mObjectives.ObjectivePrefab != null )
            {
                GameObject objectiveObject = null;
                objectiveObject = Instantiate(mObjectives.ObjectivePrefab);
                objectiveObject.transform.SetParent(m_objective_container.transform, false);
                m_objective_object = objectiveObject;
                // Only the objective container is activated here; the condition container's active
                // state is left as it is.
                m_objective_container.Activate();
            }
        }
    }

    /// <summary>
    /// If quest is progressive, setups progress bar text and value
    /// </summary>
    /// <param name="petQuest"> Pet quest related with pet </param>
    /// <param name="progressiveQuest"> Progressive quest connected with pet quest </param>
    public void SetProgressiveView(PetQuest petQuest, ProgressiveQuest progressiveQuest)
    {
        // A progression of 3 against a target of 10 gives a bar value of 0.3 and the text "3/10".
        m_progressBar.value = (float)petQuest.Progression / (float)progressiveQuest.Values[(int)petQuest.Difficulty];
        m_progressText.text = petQuest.Progression + "/" + (float)progressiveQuest.Values[(int)petQuest.Difficulty];
    }

    /// <summary>
    /// If quest is instant, setups progress bar text and value
    /// </summary>
    /// <param name="petQuest"> Pet quest related with pet </param>
	/// <param name="instantQuest"> Instant quest connected with pet quest </param>
    public void SetInstantView(PetQuest petQuest, InstantQuest instantQuest)
    {
        m_progressBar.value = (float)petQuest.Progression / (float)instantQuest.Steps[(int)petQuest.Difficulty];
        m_progressText.text = petQuest.Progression + "/" + (float)instantQuest.Steps[(int)petQuest.Difficulty];
    }

    /// <summary>
    /// Reapplies the last state recorded by SetupButton, for example after the video availability
    /// or the watched-ad count changes.
    /// </summary>
    public void UpdateButton()
    {
        SetupButton(buttonQuestState);
    }

    QuestStates buttonQuestState;
    private void SetupButton(QuestStates state)
    {
        buttonQuestState = state;
        // Outside GAMEPLAY_DEFAULT the right panel is hidden whatever the quest state is.
        if(MVCApplication.instance.gameStatus != GameStatus.GAMEPLAY_DEFAULT)
        {
            m_pnlRight.SetActive(false);
        }
        else if (state == QuestStates.Completed)
        {
            m_pnlRight.SetActive(true);
            m_title.text = Localization.Instance.GetText("m_title_completed");
            m_skeletonAnimation.Initialize(false);
            m_skeletonAnimation.Update(0f);
            ShowClaimButton();
            
        }
        else if (state == QuestStates.Locked)
        {
            // DO NOTHING
        }
        else
        {
            m_pnlRight.SetActive(true);
            // Skip by video is offered only while the watched count is below the server cap
            // "PetQuestAdsMaxAmount" and a video is loaded; otherwise the gem button shows.
            if (MVCApplication.instance.model.UserModel.UserQuests.AdsAmountWatched < MVCApplication.instance.serverJsonManager.GetIntField("PetQuestAdsMaxAmount")
                && AdsPlugin.Instance.VideoLoaded())
            {
                ShowSkipButton();
            }
            else
            {
                ShowGemsButton();
            }
        }
    }
    private void SetupEmoji(QuestStates state)
    {
		// Each card starts its emoji animation after its own random 0.1–1 s delay.
		float randomTimer = UnityEngine.Random.Range(0.1f, 1f);
        if (state == QuestStates.Completed)
        {
			MVCApplication.instance.controller.questController.ExecuteDelayed(()=>
			{
				m_skeletonAnimation.AnimationState.SetAnimation(0, "mission_complete", true);
			}, randomTimer);

        }
        else if(state == QuestStates.Empty)
        {
			MVCApplication.instance.controller.questController.ExecuteDelayed(()=>
			{
				m_skeletonAnimation.AnimationState.SetAnimation(0, "mission_cooldown", true);
			}, randomTimer);
        }
		else if (state == QuestStates.Locked)
		{
			MVCApplication.instance.controller.questController.ExecuteDelayed(()=>
			{
				m_skeletonAnimation.AnimationState.SetAnimation(0, "locked", true);
			}, randomTimer);
		}
		else
		{
			MVCApplication.instance.controller.questController.ExecuteDelayed(()=>
			{
				// Other states queue "mission_go" after the current track entry instead of
				// replacing it, as the branches above do.
				m_skeletonAnimation.AnimationState.AddAnimation(0, "mission_go", true, 0);
			}, randomTimer);
		}
    }

    private void VideoFailed(int code)
    {
        // All card buttons are rebuilt first. Only the three listed codes then override this
        // card's button: gems when no ad is available or the error is unknown, or the error
        // display and skip again when the ad was not finished.
        MVCApplication.instance.hudManager.popUpsHandler.petQuestsPopup.SetupAllButtons();
        if (code == ErrorCode.FYBER_AD_NOT_AVAILABLE || code == ErrorCode.FYBER_UNKNOWN_ERROR)
        {
            ShowGemsButton();
        }
        else if (code == ErrorCode.FYBER_AD_NOT_FINISHED)
        {
            MVCApplication.instance.view.rewardVideoView.ShowError(code);
            ShowSkipButton();
        }
    }
    /// <summary>
    /// Used while a quest swaps, so no button can be pressed during the shuffle.
    /// </summary>
    private void DisableButtons()
    {
        m_buttonSkip.gameObject.SetActive(false);
        m_buttonClaim.SetActive(false);
        m_buttonGems.SetActive(false);
    }
    private void ShowSkipButton()
    {
        m_buttonSkip.gameObject.SetActive(true);
        SetSkipButtonInteractable(true);
       
        m_buttonClaim.SetActive(false);
        m_buttonGems.SetActive(false);
    }
    private void ShowGemsButton()
    {
        // Re-enables the gem button that PurchaseNewQuest made non-interactable.
        m_buttonGems.GetComponent<Button>().interactable = true;
        m_buttonSkip.gameObject.SetActive(false);
        m_buttonGems.SetActive(true);

        m_buttonClaim.SetActive(false);
    }
    private void ShowClaimButton()
    {
        m_buttonSkip.gameObject.SetActive(false);
        m_buttonGems.SetActive(false);

        m_buttonClaim.SetActive(true);
    }

    public void SetSkipButtonInteractable(bool interactable)
    {
        m_buttonSkip.interactable = interactable;
    }

    /// <summary>
    /// Skips a quest by paying in gems and
    /// gets a new quest
    /// </summary>
    public void PurchaseNewQuest()
    {
        float price = 10f;
        // The gem button stays non-interactable until ShowGemsButton runs again.
        m_buttonGems.GetComponent<Button>().interactable = false;
        // The chain runs CanBuy, then RemoveResource, then the analytics events, then
        // GetNewQuest(false). Without enough gems it opens the out-of-gems store instead.
        InventoryManager.instance.CanBuy(UserResources.Gems, price,
            this.addAction<bool>((canBuy) =>
            {
                if (canBuy)
                {
                    InventoryManager.instance.RemoveResource(UserResources.Gems, price,
                            this.addAction<Dictionary<UserResources, double>>((usrResources) =>
                            {
                                PetQuest petQuest = app.model.UserModel.UserQuests.PetQuestList[m_petType];
                                if (petQuest != null)
                                {
                                    IQuest quest = app.model.QuestsModel.QuestList.Find(q => q.Id.Equals(petQuest.Id));
                                    
									// The island completion fraction is multiplied by 100, so 0.42
									// is logged as "42".
									AnalyticsPlugin.LogEvent("Mission", new Dictionary<string, string>{
												{"Island_Progression",(IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString()},
												{"Level",((int)petQuest.Difficulty).ToString()},
												{"Objective",quest != null ? quest.Objective.ToString() : "empty"},
												{"ID",petQuest.Id},
                                                {"Status","Skipped_Gems"}});            
                                }
								AnalyticsPlugin.LogEvent("Resource_Spend", new Dictionary<string, string> {
												{"Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString()},
												{"Wallet_Shields",usrResources[UserResources.Shields].ToString()},
												{"Island_Progression",(IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString()},
												{"Resource",UserResources.Gems.ToString()},
												{"Resource_Value",price.ToString()},
												{"Item","null"},
												{"Resource_Purchased", "SkipQuest"},
												{"Resource_Purchased_Value", m_petType.ToString()}
								});
                                GetNewQuest(false);            
                            })
                        );
                    
                    
                }
                else
                {
                    // OPEN GEMS STORE
                    MVCApplication.instance.hudManager.popUpsHandler.storePopup.OpenOutOfGems(() => 
                    {

                        
                    });
                }

            }));


    }

    public void VideoSkipQuest()
    {
        // Every card's skip button is made non-interactable before the video starts.
        MVCApplication.instance.hudManager.popUpsHandler.petQuestsPopup.DisableAllSkips();
        // On a rewarded finish the skip is logged and the quest swapped with adsSkipped set.
        // Failures go to VideoFailed.
        AdsPlugin.Instance.VideoReward(true, ()=>
        {
            
            PetQuest petQuest = app.model.UserModel.UserQuests.PetQuestList[m_petType];
            if (petQuest != null)
            {
                IQuest quest = app.model.QuestsModel.QuestList.Find(q => q.Id.Equals(petQuest.Id));
                AnalyticsPlugin.LogEvent("Mission", new Dictionary<string, string>
                                                            {
                                                                {"Island_Progression",(IslandUtils.PlayerIslandCompletedPercentage() *100).ToString()},
                                                                {"Level",((int)petQuest.Difficulty).ToString()},
                                                                {"Objective",quest != null ? quest.Objective.ToString() : "empty" },
                                                                {"ID",petQuest.Id},
                                                                {"Status","Skipped_Video"}
                                                            });
            }
            GetNewQuest(true);
        }, VideoFailed, null);
    }

    public void GetNewQuest(bool adsSkipped)
    {
        DisableButtons();
        ShowHideQuest(false);
        // The swap animation is applied right away by Initialize and Update(0) so it shows during
        // the shuffle.
        m_skeletonAnimation.AnimationState.SetAnimation(0, "mission_swap", true);
        m_skeletonAnimation.Initialize(false);
        m_skeletonAnimation.AnimationState.Update(0f);
        // After the shuffle returns, the refill waits for the length of the card animator's
        // current state (the HideQuest transition just triggered), then fills the card with
        // animation.
        MVCApplication.instance.controller.questController.ShuffleNewPetQuest(m_petType, adsSkipped,()=> {
            MVCApplication.instance.controller.questController.ExecuteDelayed(() =>
            {
                FillQuestData(m_petType, true, adsSkipped);
            }, m_animator.GetCurrentAnimatorStateInfo(0).length);
            
        });
    }

    public void ClaimChest()
    {
        MVCApplication.instance.hudManager.screenNavigationHandler.ResetLateralMenus(false);
        ShowHideQuest(false);
        m_skeletonAnimation.Initialize(false);
        m_skeletonAnimation.Update(0f);

        // The quest is looked up before ClaimQuest, so the log in the callback uses the claimed
        // quest's data.
        PetQuest petQuest = app.model.UserModel.UserQuests.PetQuestList[m_petType];
        IQuest quest = app.model.QuestsModel.QuestList.Find(q => q.Id.Equals(petQuest.Id));
        MVCApplication.instance.controller.questController.ClaimQuest(m_petType,
        () =>
            {
                if (petQuest != null)
                {
                    AnalyticsPlugin.LogEvent("Mission", new Dictionary<string, string>{
                        {"Island_Progression",(IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString()},
                        {"Level",((int)petQuest.Difficulty).ToString()},
                        {"Objective",quest != null ? quest.Objective.ToString() : "empty"},
                        {"ID",petQuest.Id},
                        {"Status","Claim"}});
                }

                int petLevel = MVCApplication.instance.model.UserModel.pets.Find(p => p.PetType.Equals(m_petType)).Level;

                // The chosen index is the last threshold the pet's level reaches. With thresholds
                // [1, 5, 10] and level 7, levelID ends at 1.
                List<JSONObject> levelList = MVCApplication.instance.serverJsonManager.GetJSONObject("Pet_Chest_Levels").GetField(m_petType.ToString()).list;
                int levelID = 0;
                for (int i = 0; i < levelList.Count; i++)
                {
                    if (petLevel >= levelList[i].n)
                    {
                        levelID = i;
                    }
                }
                PetChest petChest = new PetChest(m_petType, levelID);
                // Sets a static value on PetCard before the chest popup opens.
                PetCard.PetType = m_petType;

                // The card shows its next state before the chest popup opens; CheckQuestStatus
                // runs again when the popup's callback fires.
                FillQuestData(m_petType, true, false);

                MVCApplication.instance.hudManager.popUpsHandler.chestPopUp.ActivatePopupPet(petChest, () =>
                {
                    MVCApplication.instance.controller.questController.CheckQuestStatus();
                });

                
        });
    }
}
