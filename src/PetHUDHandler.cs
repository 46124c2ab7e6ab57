/*
 * Drives the detail popup for one pet. Opening it hides the pet list and parks the pet and chest
 * skeletons at an off-screen anchor behind loading covers. It then swaps in the pet's skeleton
 * data and fills name, level, chest slot levels and token requirements before putting the
 * skeletons back. m_activePet is the state every step reads: OpenPanel sets it, and a level-up
 * replaces it with the returned copy. A level-up goes through the pet controller, pushes the
 * returned pets and resources into the model and inventory, refreshes the list, re-runs FillData
 * and finally shows the feature unlock popup, holding the touch blocker until that popup closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;
using Spine;

public class PetHUDHandler : MVCElement
{
    [SerializeField] private TextMeshProUGUI m_nameText;
    [SerializeField] private TextMeshProUGUI m_levelText;
    // The panel that changes image and color depending on the state
    [SerializeField] private GameObject m_chestPanel;
    /// <summary>
    /// Shown instead of the chest panel while the island condition in CheckPanelsAvailability is
    /// not met.
    /// </summary>
    [SerializeField] private GameObject m_chestPanelLocked;
    // The panel that contains the level
    [SerializeField] private GameObject m_levelPanel;
    // The panel that changes image and color depending on the state of being reached
    [SerializeField] private GameObject m_tokenPanel;
    /// <summary>
    /// Shown instead of the token panel under the same island condition as the locked chest panel.
    /// </summary>
    [SerializeField] private GameObject m_tokenPanelLocked;
    // A touch blocker to block user input while upgrade animation is ongoing
    [SerializeField] private GameObject m_petRoomTouchBlocker;
    [SerializeField] private GameObject m_bronzeTokenContainer;
    [SerializeField] private GameObject m_silverTokenContainer;
    [SerializeField] private GameObject m_goldenTokenContainer;
    [SerializeField] private TextMeshProUGUI m_bronzeTokenText;
    [SerializeField] private TextMeshProUGUI m_silverTokenText;
    [SerializeField] private TextMeshProUGUI m_goldenTokenText;
    [SerializeField] private Image m_bronzeTokenImage;
    [SerializeField] private Image m_silverTokenImage;
    [SerializeField] private Image m_goldenTokenImage;
    [SerializeField] private Color m_tokenCompletedColor;
    [SerializeField] private Color m_tokenNormalColor;
    [SerializeField] private SkeletonAnimation m_chestSpine;
    [SerializeField] private PetCardSlot[] m_cardSlotList;
    // Color to paint the chest cell when its available
    [SerializeField] private Color m_availableChestColor;
    // Color to paint the chest cell when is locked
    [SerializeField] private Color m_lockedChestColor;
    /// <summary>
    /// Hidden by FillData when the pet has no next-level entry in its Price list.
    /// </summary>
    [SerializeField] private GameObject m_pnlTokens;
    [SerializeField] private SkeletonAnimation m_petSpine;
    [SerializeField] private Button m_selectButton;
    [SerializeField] private TextMeshProUGUI m_selectedText;
    [SerializeField] private GameObject m_starPrefab;
    [SerializeField] private GameObject m_starFX;
    [SerializeField] private TextMeshProUGUI m_starText;
    [SerializeField] private GameObject m_topLoading;
    [SerializeField] private GameObject m_bottomLoading;
    [SerializeField] private GameObject m_offscreenAnchor;
    /// <summary>
    /// Shown instead of the select button only when every token requirement for the next level is
    /// met.
    /// </summary>
    public Button m_levelUpButton;
    public GameObject m_starTarget;
    /// <summary>
    /// Local positions captured in LoadingPanel before both skeletons are moved to the off-screen
    /// anchor; they are written back once FillData completes.
    /// </summary>
    Vector3 petOriginalPos;
    Vector3 chestOriginalPos;
    /// <summary>
    /// The pet this panel shows. Fill, selection and level-up steps read its PetType and Level, so
    /// OpenPanel must set it before any of them runs.
    /// </summary>
    DBData.Pet m_activePet;
    /// <summary>
    /// True from the level-up response until FillData completes. While it is set, SetPetAnimation
    /// queues Idle after a one-shot even when this pet is not the user's active pet.
    /// </summary>
    bool isLevelingUp;
    /// <summary>
    /// Parsed from the server JSON string "Pets" on first read and cached in _petsJson, so a later
    /// change to that string is not picked up here.
    /// </summary>
    JSONObject petsJson
    {
        get
        {
            if (_petsJson == null)
            {
                _petsJson = JSONObject.Create(app.serverJsonManager.GetJSONString("Pets"));
            }
            return _petsJson;
        }
    }
    JSONObject _petsJson;
    /// <summary>
    /// Gates both tutorial checks at the end. CheckAndSetupLevelUpTutorial clears it on the
    /// petPopup handler reached through popUpsHandler and sets it again when the Pig is not
    /// upgradable.
    /// </summary>
    [HideInInspector] public bool isFirstTime;


    // ################################################################
    /// <summary>
    ///  ENABLE DISABLE
    /// </summary>
    public void OnEnable()
    {
        // Registers BackButton while the panel is enabled. OnDisable removes the same method
        // group, so the handler does not stay registered after the panel hides.
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
    }
    public void OnDisable()
    {
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
    }
    public void BackButton()
    {
        // Closes only when the panel is visible in the hierarchy, so a back press routed here
        // while it is hidden does nothing.
        if (gameObject.activeInHierarchy)
        {
            Close();
        }
    }


    // ##############################################################
    /// <summary>
    /// LOAD PET
    /// </summary>
    public void OpenPanel(DBData.Pet pet)
    {
        // Stored first because LoadingPanel and every callback it starts read m_activePet.
        m_activePet = pet;
        LoadingPanel();
        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
        SoundManager.instance.TransitionAudioSnapshots("Pet Pop Up", SoundManager.instance.shortSnapshotTransitionTime);
    }

    /// <summary>
    /// Shows the loading covers, hides the pet list and moves both skeletons off screen while the
    /// pet skeleton data is swapped. Panel availability is checked, the covers are hidden and the
    /// saved positions are restored only after both the swap callback and FillData's callback
    /// complete. The Exp fetch runs alongside and only sets the star count.
    /// </summary>
    void LoadingPanel()
    {
        m_topLoading.Activate();
        m_bottomLoading.Activate();

        // The list popup stays hidden while this panel is open; Close activates it again.
        app.hudManager.popUpsHandler.petListPopup.gameObject.Deactivate();
        app.hudManager.interactionManager.DisableGestures();
        // Saved as local positions, while the move below uses world position. Restoring through
        // localPosition puts the skeletons back relative to their parents.
        petOriginalPos = m_petSpine.transform.localPosition;
        chestOriginalPos = m_chestSpine.transform.localPosition;
        m_chestSpine.transform.position = m_offscreenAnchor.transform.position;
        m_petSpine.transform.position = m_offscreenAnchor.transform.position;

        // Both action buttons stay hidden until FillData's resource callback decides which one
        // applies.
        m_levelUpButton.gameObject.Deactivate();
        m_selectButton.gameObject.Deactivate();
        // Reset here; CheckSelectionState sets interactable again to match the pet's state.
        m_selectButton.interactable = true;
        gameObject.Activate();
        // CheckSelectionState runs inside the swap callback, so the animations it sets land on the
        // newly loaded pet data.
        ExtensionMethods.SwitchDataAssetAndReset(m_activePet.PetType, m_petSpine, "Normal", () => {
            CheckSelectionState();
            FillData(()=> {
                CheckPanelsAvailability();
                m_topLoading.Deactivate();
                m_bottomLoading.Deactivate();
                m_petSpine.transform.localPosition = petOriginalPos;
                m_chestSpine.transform.localPosition = chestOriginalPos;
            });
        });

        InventoryManager.instance.GetResource(DBData.UserResources.Exp, 
            stars => {
                m_starText.text = stars.ToString();
            });
    }

    void CheckPanelsAvailability()
    {
        // Chest and token panels appear only once the player's island number is at least 1. For
        // example, island 0 shows the locked variants of both.
        bool avaiable = app.model.IslandsModel.PlayerIsland.IslandNumber >= 1;

        m_chestPanel.SetActive(avaiable);
        m_chestPanelLocked.SetActive(!avaiable);
        m_tokenPanel.SetActive(avaiable);
        m_tokenPanelLocked.SetActive(!avaiable);
    }


    // ##############################################################
    /// <summary>
    /// CLOSE PET
    /// </summary>
    public void Close()
    {
        // While the interaction manager blocks the back button, closing is refused and nothing
        // below runs.
        if (app.hudManager.interactionManager.BlockBackButton)
        {
            return;
        }

        app.hudManager.popUpsHandler.petListPopup.gameObject.Activate();
        gameObject.Deactivate();
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
        SoundManager.instance.TransitionAudioSnapshots("Menu", SoundManager.instance.shortSnapshotTransitionTime);
        SoundManager.instance.KillSFXs();
    }


    // ################################################################
    /// <summary>
    /// CHEK PET STATE AND SHOW VIEW
    /// </summary>
    void CheckSelectionState()
    {
        // Check if the pet is the active one
        if (app.model.UserModel.activePet == m_activePet.PetType)
        {
            // If it's not leveled yet
            if (m_activePet.Level <= 0)
            {
                // If the user's active pet is opened while its level is 0 or below, a level-up
                // starts immediately instead of the selected state being shown.
                LevelUpPet();
            }
            else
            {
                SetPetSelected();
            }
        }
        else
        {
            // Check if the pet if level can be 0
            // The pig should start at 1 but you should have the chance of selecting
            if (m_activePet.Level > 0)
            {
                SetPetDeselected();
            }
            else
            {
                // A non-active pet at level 0 or below is shown locked and a level-up is requested
                // at once. ExecuteLevelUp calls CheckSelectionState again with the returned pet,
                // and if that level is above 0 the second pass shows it selected or deselected.
                SetPetLocked();
                LevelUpPet();
            }
        }

        // Reached on every branch, so upgradable pets are re-checked each time the state is
        // evaluated, including the nested call from ExecuteLevelUp.
        app.controller.petController.CheckUpgradablePets();
    }

    /// <summary>
    /// Sets texts and slot colors synchronously. It then loads the chest skeleton and, inside that
    /// callback, the user resources. fillCB fires only at the end of the resource callback, so a
    /// caller's follow-up work waits for both loads.
    /// </summary>
    void FillData(Action fillCB = null)
    {
        // The pet's entry in the Pets JSON, keyed by the pet type name; its Price list drives the
        // token section.
        var petJObject = petsJson.GetField(m_activePet.PetType.ToString());

        m_nameText.text = Localization.Instance.GetText("pet_"+ m_activePet.PetType.ToString());
        m_levelText.text = $"{m_activePet.Level.ToString()}";

        // Slot i shows petSlots[i+1], so the list must hold at least m_cardSlotList.Length + 1
        // entries. For example, levels [a, 3, 6, 9] give three slots labelled LVL 3, 6 and 9, each
        // switching to the available color once the pet level reaches that number.
        var petSlots = app.controller.petController.GetPetChestLevels(m_activePet.PetType);
        for (int i = 0; i < m_cardSlotList.Length; i++)
        {
            m_cardSlotList[i].cardSlotText.text = "LVL " + petSlots[i+1];

            if (m_activePet.Level >= petSlots[i+1])
            {
                m_cardSlotList[i].cardSlotImage.color = m_availableChestColor;
            }
            else
            {
                m_cardSlotList[i].cardSlotImage.color = m_lockedChestColor;
            }
        }
        
        app.view.petView.ActivatePet();

        AssetsManager.instance.AssignChest(m_activePet.PetType, m_chestSpine, "Normal", () =>
        {
            // Clearing all tracks and then updating with zero time leaves the chest posed with no
            // animation playing.
            m_chestSpine.AnimationState.ClearTracks();
            m_chestSpine.AnimationState.Update(0);

            InventoryManager.instance.GetResources(DActionExtension.addAction<Dictionary<DBData.UserResources, double>>(this, (usrResources) =>
            {
                // Each Price entry holds three values read as bronze, silver and gold, and the
                // next level's cost sits at Level + 1. For example, a level 2 pet reads Price[3].
                // When Level + 1 reaches the list's count there is no next level and the else
                // branch runs.
                var requeriments = JMng._JMng.GetListOfIntList("Price", petJObject);
                var index = m_activePet.Level + 1;

                if (index < requeriments.Count)
                {
                    // This is not the last one
                    m_pnlTokens.Activate();

                    m_bronzeTokenImage.sprite = app.inGameObjectReferences.GetResourceImageColor(m_activePet.PetType.GetToken(TokenType.Bronze)).sprite;
                    m_silverTokenImage.sprite = app.inGameObjectReferences.GetResourceImageColor(m_activePet.PetType.GetToken(TokenType.Silver)).sprite;
                    m_goldenTokenImage.sprite = app.inGameObjectReferences.GetResourceImageColor(m_activePet.PetType.GetToken(TokenType.Gold)).sprite;

                    m_bronzeTokenText.text = usrResources[m_activePet.PetType.GetToken(TokenType.Bronze)] + "/" + requeriments[index][0];
                    m_silverTokenText.text = usrResources[m_activePet.PetType.GetToken(TokenType.Silver)] + "/" + requeriments[index][1];
                    m_goldenTokenText.text = usrResources[m_activePet.PetType.GetToken(TokenType.Gold)] + "/" + requeriments[index][2];

                    // A token whose requirement is 0 or less has its container hidden, so only
                    // costs that apply are shown.
                    m_bronzeTokenContainer.gameObject.SetActive(requeriments[index][0] <= 0 ? false : true);
                    m_silverTokenContainer.gameObject.SetActive(requeriments[index][1] <= 0 ? false : true);
                    m_goldenTokenContainer.gameObject.SetActive(requeriments[index][2] <= 0 ? false : true);
                    // Rebuilds the layout immediately so the panel reflows after containers were
                    // toggled in the same frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(m_pnlTokens.GetComponent<RectTransform>());

                    // A count switches to the completed color when the owned amount meets or
                    // exceeds the requirement; for example, 5 owned of 5 required counts as
                    // complete.
                    m_bronzeTokenText.color  = usrResources[m_activePet.PetType.GetToken(TokenType.Bronze)] >=
                                                requeriments[index][0] ? m_tokenCompletedColor : m_tokenNormalColor;

                    m_silverTokenText.color  = usrResources[m_activePet.PetType.GetToken(TokenType.Silver)] >=
                                                requeriments[index][1] ? m_tokenCompletedColor : m_tokenNormalColor;

                    m_goldenTokenText.color = usrResources[m_activePet.PetType.GetToken(TokenType.Gold)] >=
                                                requeriments[index][2] ? m_tokenCompletedColor : m_tokenNormalColor;

                    // Level up replaces Select only when all three requirements are met. For
                    // example, bronze 10/8 and silver 4/4 with gold 1/2 still shows Select.
                    if (usrResources[m_activePet.PetType.GetToken(TokenType.Bronze)] >= requeriments[index][0] &&
                    usrResources[m_activePet.PetType.GetToken(TokenType.Silver)] >= requeriments[index][1] &&
                    usrResources[m_activePet.PetType.GetToken(TokenType.Gold)] >= requeriments[index][2])
                    {
                        // You have all the tokens
                        m_selectButton.gameObject.Deactivate();
                        m_levelUpButton.gameObject.Activate();
                    }
                    else
                    {
                        m_selectButton.gameObject.Activate();
                        m_levelUpButton.gameObject.Deactivate();
                    }
                }
                else
                {
                    // Past the last priced level there is nothing to buy, so only Select is
                    // offered.
                    m_pnlTokens.Deactivate();
                    m_selectButton.gameObject.Activate();
                    m_levelUpButton.gameObject.Deactivate();
                }
                
                if (fillCB != null)
                {
                    fillCB();
                }
            }), true, true);
        });
    }

    // Called from the tutorial
    public void TutorialLevelUp(Action levelCB)
    {
        // Runs the same sequence as LevelUpPet, but levelCB is called once the feature unlock
        // popup is dismissed.
        ExecuteLevelUp(levelCB);
    }

    public void LevelUpPet()
    {
        ExecuteLevelUp();
    }

    /// <summary>
    /// Keeps the pet room blocked until the whole chain finishes. The touch blocker is released
    /// only in the feature unlock popup's close callback, after the model, inventory, animation and
    /// FillData updates have run.
    /// </summary>
    void ExecuteLevelUp(Action levelCB = null)
    {
        m_petRoomTouchBlocker.Activate();

        // Populate the data from llittle to the big one
        app.controller.petController.LevelUpPet(m_activePet.PetType, (pets, usrResources) =>
        {
            // Set before CheckSelectionState and SetPetAnimation below, so the one-shot Level_Up
            // animation is followed by Idle even for a pet that is not the user's active one.
            isLevelingUp = true;
            m_levelUpButton.interactable = false;
           
            // The response replaces the model's pet list and the local resource totals before the
            // panel is refilled below.
            app.model.UserModel.pets = pets;
            app.hudManager.interactionManager.DisableAllTouches();

            InventoryManager.instance.UpdateAllLocalResources(usrResources);
            
            for (int i = 0; i < pets.Count; i++)
            {
                var pet = pets[i];

                // Only the entry matching the shown pet is used. It replaces m_activePet, so the
                // new level drives the state check, the animation and FillData; if no entry
                // matches, m_activePet keeps its old value.
                if (pet.PetType == m_activePet.PetType)
                {
                    // Push to model the pet
                    m_activePet = pet;

                    CheckSelectionState();
                    SoundManager.instance.PlaySoundEffect("Pet_LevelUp");
                    SetPetAnimation("Level_Up");

                    InventoryManager.instance.GetResource(DBData.UserResources.Exp,
                        stars => 
                        {
                            // Each Exp callback spawns a star effect under the pet skeleton's
                            // parent and updates the star count.
                            Instantiate(m_starPrefab, m_petSpine.transform.parent, false);
                            m_starText.text = stars.ToString();
                        }, true);

                    break;
                }
            }
            
            // The list popup is refreshed in the background with no completion callback, so this
            // chain does not wait for it.
            StartCoroutine(app.hudManager.popUpsHandler.petListPopup.UpdatePets(pets, null));

            FillData(()=> 
            {
                // Card unlocks for the new level are always queued; a chest unlock is queued only
                // when the controller reports one for this pet.
                app.hudManager.popUpsHandler.featureUnlockPopup.SetupToShowPetCards(m_activePet, CardUtils.GetUnlockedPetCard(m_activePet.PetType, m_activePet.Level));

                if (app.controller.petController.UnlockedChestLevel(m_activePet.PetType))
                {
                    app.hudManager.popUpsHandler.featureUnlockPopup.SetupPetChestUnlocked(new PetChest(m_activePet.PetType, app.controller.petController.GetPetChestLevel(m_activePet.PetType)));
                }
                
                // Cleared before the popup shows, so later one-shots fall back to the active-pet
                // rule in SetPetAnimation.
                isLevelingUp = false;
                app.hudManager.popUpsHandler.featureUnlockPopup.ShowPopup(()=> 
                {
                    // Runs only when the feature unlock popup is dismissed. Gestures stay
                    // disabled, then the blocker is lifted, the level-up button is re-enabled and
                    // levelCB is called.
                    app.hudManager.interactionManager.DisableGestures();
                    m_petRoomTouchBlocker.Deactivate();
                    m_levelUpButton.interactable = true;
                    if(levelCB != null)
                    {
                        levelCB();
                    }
                });
            });
        });
    }

    /// <summary>
    /// Updates the model and view at once, then sends the selection to the database. The callback
    /// refills the panel and overwrites activePet with the server's ActivePet, so the server's
    /// value wins if the two differ.
    /// </summary>
    public void SelectPet()
    {
        app.model.UserModel.activePet = m_activePet.PetType;
        SetPetSelected();
        SetPetAnimation("Greet");

        UserDB.SelectPet(m_activePet.PetType, 
            (DBData.PlayerStatus playerStatus) => {
                FillData();
                // Push to model the pet
                app.model.UserModel.activePet = playerStatus.ActivePet;
                app.hudManager.popUpsHandler.petListPopup.UpdateBadge();
                app.controller.petController.SwitchPet(app.model.UserModel.activePet);
            });
    }

    public void SetPetSelected()
    {
        m_selectButton.interactable = false;
        m_selectedText.text = Localization.Instance.GetText("pet_selected");
        SetPetLoopAnimation("Idle");
    }

    public void SetPetDeselected()
    {
        m_selectButton.interactable = true;
        m_selectedText.text = Localization.Instance.GetText("pet_select");
        SetPetLoopAnimation("Unselected");
    }

    public void SetPetLocked()
    {
        m_selectButton.interactable = false;
        m_selectedText.text = Localization.Instance.GetText("pet_selected");
        SetPetLoopAnimation("Locked");
    }

    /// <summary>
    /// Initializes the skeleton without overwriting an existing setup, sets the looping animation
    /// on track 0 and applies it with a zero-time update so the pose shows at once.
    /// </summary>
    public void SetPetLoopAnimation(string animationName)
    {
        m_petSpine.Initialize(false);
        m_petSpine.AnimationState.SetAnimation(0, animationName, true);
        m_petSpine.AnimationState.Update(0);
    }

    /// <summary>
    /// Plays a one-shot on track 0 and queues the loop that follows it: Idle for the user's active
    /// pet or during a level-up, Unselected otherwise. With a delay of 0, Spine starts the queued
    /// loop when the one-shot ends.
    /// </summary>
    public void SetPetAnimation(string animationName)
    {
        m_petSpine.Initialize(false);
        m_petSpine.AnimationState.SetAnimation(0, animationName, false);

        if (app.model.UserModel.activePet == m_activePet.PetType || isLevelingUp)
        {
            m_petSpine.AnimationState.AddAnimation(0, "Idle", true, 0);
        }
        else
        {
            m_petSpine.AnimationState.AddAnimation(0, "Unselected", true, 0);
        }

        m_petSpine.AnimationState.Update(0);
    }

    /// <summary>
    /// Reports through needsCB whether the pet level tutorial would start, without changing screens
    /// or flags. It needs the Missions tutorial done, pet notifications allowed, isFirstTime set,
    /// the Pig upgradable and the bottom screen on Roulette or Construction. Each shown branch ends
    /// in a single needsCB call.
    /// </summary>
    public void StartupCheckLevelUpTutorial(Action<bool> needsCB)
    {
        // In order to do the popup tutorials, the player have to be out of the first tutorial
        if (app.model.UserModel.PlayerStatus.InGamePlayTutorials.Contains(DBData.InGamePlayTutorial.Missions) && app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.Pets] && isFirstTime)
        {
            app.controller.petController.GetUpgradablePets(unlockablePets =>
            {
                if (unlockablePets.Contains(PetType.Pig))
                {
                    if (app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Roulette ||
                    app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Construction)
                    {
                        needsCB(true);
                    }
                    else
                    {
                        needsCB(false);
                    }
                }
                else
                {
                    needsCB(false);
                }
            });
        }
        else
        {
            needsCB(false);
        }
    }

    /// <summary>
    /// Clears isFirstTime on petPopup up front and restores it when the Pig is not upgradable, so
    /// the tutorial can be offered later. When the Pig is upgradable, it moves from the upper
    /// section to the lower screens. The tutorial starts only on Roulette or Construction, and in
    /// that case tutorialCB is not called.
    /// </summary>
    public void CheckAndSetupLevelUpTutorial(Action tutorialCB = null)
    {
        // In order to do the popup tutorials, the player have to be out of the first tutorial
        if (app.model.UserModel.PlayerStatus.InGamePlayTutorials.Contains(DBData.InGamePlayTutorial.Missions) && app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.Pets] && isFirstTime)
        {
            app.hudManager.popUpsHandler.petPopup.isFirstTime = false;
            app.controller.petController.GetUpgradablePets(unlockablePets => 
            {
                if (unlockablePets.Contains(PetType.Pig))
                {
                    if (app.hudManager.screenNavigationHandler.currentGameplayScreenSection == GameplayScreenSection.Upper)
                    {
                        app.hudManager.screenNavigationHandler.GoToLowerScreensByButton();
                    }
                    if (app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Roulette ||
                    app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Construction)
                    {
                        var petTutorial = Instantiate(Asset.Load<PetLevelTutorialManager>("Tutorial/pnlPetLevelTutorial"), app.hudManager.tutorialContainer.transform, false);
                        petTutorial.StartPetLevelTutorial();
                    }
                    else
                    {
                        if(tutorialCB != null)
                        {
                            tutorialCB();
                        }
                    }
                }
                else
                {
                    app.hudManager.popUpsHandler.petPopup.isFirstTime = true;
                    if(tutorialCB != null)
                    {
                        tutorialCB();
                    }
                }
            });
        }
        else if(tutorialCB != null)
        {
            tutorialCB();
        }
    }
}
