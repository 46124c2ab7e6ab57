/*
 * Runs the popup that presents reward chests one at a time and deals out their cards. Each of the
 * four entry methods sets the screen mode and whether the chest is free, then InitPopup loads the
 * first chest of the queue into the Spine skeleton, shows the HUD and moves the chest on screen.
 * From there the player can open the chest, store it in a slot, swap it with a slotted chest, or
 * break it when the slots are full. Opening drives a loop: ShowCard, the move and turn coroutines,
 * then Co_DismissCard, which calls ShowCard again until cardsLeftToDeal reaches zero. That leads
 * to the extra card offer and then to the next chest. The dealing reads cardsToReceive and
 * cardsLeftToDeal, which are filled from outside through SetCardsToReceive and
 * SetTotalCardsToReceive.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System;
using System.Collections;
using UnityEngine.UI;
using Firebase.Analytics;
using Spine.Unity;

public partial class ChestPopupHandler : MVCElement
{
    //================================================================
    //  Chests reference variables
    //================================================================
    
    public List<ChestSpriteSlotView> chestSlot;
    /// <summary>
    /// One image per chest waiting behind the current one. ActivateChestsOnQueue puts the sprite of
    /// queue entry i + 1 into image i.
    /// </summary>
    public List<Image> chestsOnQueueImages;

    public Animator panelAnimator;
    public TextMeshProUGUI chestFound;
    public TextMeshProUGUI chestName_bot, chestName_top, keysAmount, moneyAmount, starsAmount, gemsAmount, cardsAmount, chestDescription, chestDiscardText;
    
    /// <summary>
    /// Each of these texts shows the same key cost for the current chest. They are hidden for free
    /// chests and turn red when the player holds fewer keys than the cost.
    /// </summary>
    public TextMeshProUGUI[] keysToOpenChest;
    /// <summary>
    /// chestFirstPosition is where chestSpine is reset between chests, centerOfScreen is where it
    /// goes after arriving, and bottomOfScreen is the target it drops toward, 5 units lower, when
    /// opened.
    /// </summary>
    public RectTransform chestFirstPosition, centerOfScreen, bottomOfScreen;
    public RectTransform chestsAndKeysHUD, resourcesHUD;

    public SkeletonAnimation chestSpine;
    public CardView cardView;


    public GameObject cardAux;
    public Button openLaterButton, openNowButton, swapButton;
    public GameObject discardOption, chestSlotsPanel, chestSlotsFocus, chestSlotsText, chestQueuePanel;
    public Button backButton;
    public GameObject titleChest;
    public GameObject miniCardsHolder, miniCardstext;
    
    public GameObject extraCardObj;
    public GameObject earnImage;

    public GameObject popupFailAds;

    /// <summary>
    /// The mode chosen by the entry methods. It decides which buttons may appear, whether the back
    /// button is prioritised or blocked, and whether gestures stay disabled after closing.
    /// </summary>
    enum screen
    {
        TREASURE,
        GENERAL,
        MYSTERY,
        PET,
        OLDINVENTORY
    }

    /// <summary>
    /// Queue of chests to present. Entry 0 is always the current chest, and SwapMovement overwrites
    /// that entry in place.
    /// </summary>
    private List<IChest> m_chestsToReceive;

    private List<Card> cardsList;

    /// <summary>
    /// Invoked by Close and then set to null, so a callback runs at most once for the popup it was
    /// registered with.
    /// </summary>
    private Action OnClose;
    private screen currentScreen;
    /// <summary>
    /// Number of cards still to deal for the current chest. ShowCard decrements it and
    /// ExtraCardCallBack raises it by one.
    /// </summary>
    int cardsLeftToDeal;
    /// <summary>
    /// True for the pet, island and old inventory entries. It makes the key cost zero and hides the
    /// key cost labels.
    /// </summary>
    bool freeChest;
    /// <summary>
    /// Lets OfferExtraCard show the offer only on the first time the deck runs out. The second time
    /// it leads to ExtraCardEnded, which clears the flag for the next chest.
    /// </summary>
    bool gotExtraCard = false;
    /// <summary>
    /// Once set after the first chest decision, ActivateChestsOnQueue hides every queue image.
    /// InitPopup and InitPopupSwap reset it.
    /// </summary>
    bool hasAlreadyOpened = false;
    private Dictionary<CardRarity, List<Card>> cardsToReceive;

    /// <summary>
    /// Acts only in TREASURE mode, where Open registers this method as the back button priority
    /// handler.
    /// </summary>
    public void BackButton()
    {
        if(currentScreen == screen.TREASURE)
            BackToTreasureScreen();
    }

    /// <summary>
    /// Seconds Co_DismissCard waits before consuming a card. A touch sets it to zero to skip the
    /// wait, and it is restored to the default after each card.
    /// </summary>
    private float dismissCardTimer = 6f;
    readonly private float defaultDismissCardTimer = 6f;
    readonly private float timeToClosePopUp = 1f;
    /// <summary>
    /// When true, the next card plays the chest opening animation and waits 1.6 seconds. Later
    /// cards play give_card and wait only 0.3 seconds.
    /// </summary>
    private bool isChestFirstOpen = true;

    public bool isTreasureScreen {
        get{ return currentScreen == screen.TREASURE; }
    }


    public bool isMysteryScreen{
        get{ return currentScreen == screen.MYSTERY; }
    }

    //================================================================
    //  Chest Initializers and initial visual sequence
    //================================================================

    public void ActivatePopUp(List<IChest> chestsToReceive, Action chestsCB = null)
    {
        // The mode must be set before InitPopup, because Open reads currentScreen to decide the
        // back button handling.
        currentScreen = screen.GENERAL;
        freeChest = false;

        InitPopup(chestsToReceive);
        chestSlotsPanel.gameObject.Activate();
        chestFound.gameObject.Activate();
        backButton.gameObject.Deactivate();
        chestQueuePanel.Activate();

        // A null callback leaves OnClose as it was rather than clearing it.
        if (chestsCB != null)
            OnClose = chestsCB;
    }

    public void ActivatePopupPet(PetChest petChest, Action petCB = null)
    {
        // Pet chests are wrapped in a one-item list. In PET mode OpenNowButton and OpenLaterButton
        // always hide their buttons, and the slot and queue panels stay hidden.
        currentScreen = screen.PET;
        freeChest = true;

        InitPopup(new List<IChest>(){ petChest });
        chestSlotsPanel.gameObject.Deactivate();
        chestFound.gameObject.Deactivate();
        backButton.gameObject.Deactivate();
        chestQueuePanel.Deactivate();

        if (petCB != null)
            OnClose = petCB;
    }

    public void ActivatePopUpFromIsland(RectTransform originRect, List<IChest> chestsToReceive)
    {
        // Island chests take no close callback. The skeleton is placed at the origin rect's local
        // position after InitPopup has started its setup.
        currentScreen = screen.MYSTERY;
        freeChest = true;

        InitPopup(chestsToReceive);

        chestSpine.transform.localPosition = originRect.localPosition;

        chestSlotsPanel.gameObject.Deactivate();
        chestFound.gameObject.Activate();
        backButton.gameObject.Deactivate();
        chestQueuePanel.Deactivate();
    }

    public void ActivatePopupFromPreviousInventory(List<IChest> chestsToReceive, Action treasuresCB = null)
    {
        currentScreen = screen.OLDINVENTORY;
        freeChest = true;

        InitPopup(chestsToReceive);
        chestSlotsPanel.gameObject.Deactivate();
        chestFound.gameObject.Activate();
        backButton.gameObject.Deactivate();
        chestQueuePanel.Deactivate();

        if(treasuresCB != null)
            OnClose = treasuresCB;
    }

    /// <summary>
    /// Shared setup for every entry. It opens the popup and disables touches, which
    /// DeactivatePopUpEnableGestures later restores. It stores the queue, hides the controls, and
    /// once the chest skin is set it shows the panel and starts the chest's arrival. The arrival
    /// callback is passed by method name as a string, so renaming OnChestArriveToFirstPosition
    /// means changing that string too.
    /// </summary>
    private void InitPopup(List<IChest> chestsToReceive)
    {
        Open();

        FlowManager.SetScreen(FlowManager.screen.ChestPopup);
            
        for(int i = 0; i < chestsOnQueueImages.Count; i++)
            chestsOnQueueImages[i].gameObject.Deactivate();

		app.hudManager.interactionManager.DisableAllTouches();

        hasAlreadyOpened = false;
        m_chestsToReceive = chestsToReceive;
        DeactivateObjectsOnStart();

        // Setting cardsAmount to "0" here is only a reset. SetHUDTextsAndInfos then writes the
        // chest's TotalCards into it, and the card moves count it down.
        GetChestUtils.SetChestSkin(GetCurrentChest(), chestSpine, () => {
            cardsAmount.text = "0";
            gameObject.SetActive(true);
            panelAnimator.SetTrigger("show");
            UpdateStarsAndMoneyHeaders();
            miniCardsHolder.Activate();
            miniCardstext.Activate();
            SetHUDTextsAndInfos();
            ActivateRemaingPopUpItems();
            SoundManager.instance.PlaySoundEffect("Treasure_MoveChest");
            SoundManager.instance.PlaySoundEffect("Treasure_WinChest");
            StartCurrentChestMovement("OnChestArriveToFirstPosition");   
        });
    }

    /// <summary>
    /// Runs by name after SwapMovement flies the old chest into its slot, with the slot position as
    /// its argument. It skips Open and touch handling because the popup is already open, puts the
    /// chest keys headers back, and restarts the arrival from the slot, ending in
    /// OnArriveAfterSwap.
    /// </summary>
    private void InitPopupSwap(Vector3 slotPosition)
    {
         BringChestsAndKeysHeaders();
        chestSpine.gameObject.Deactivate();
        chestSpine.transform.localScale = Vector3.one * 45;
        chestSpine.transform.position = chestFirstPosition.position;
        for(int i = 0; i < chestsOnQueueImages.Count; i++)
            chestsOnQueueImages[i].gameObject.Deactivate();

        hasAlreadyOpened = false;
        chestSpine.transform.position = slotPosition;
        cardsAmount.text = "0";
        DeactivateObjectsOnStart();
        miniCardsHolder.Deactivate();
        miniCardstext.Deactivate();


        GetChestUtils.SetChestSkin(GetCurrentChest(), chestSpine, () => {
            UpdateStarsAndMoneyHeaders();
            SetHUDTextsAndInfos();
            ActivateRemaingPopUpItems();
            StartCurrentChestMovement("OnArriveAfterSwap");   
        });
    }

    /// <summary>
    /// Snaps the chests and keys HUD to local y 0 at once and moves the resources HUD to y 200 in
    /// 0.1 seconds. The x and z values are kept.
    /// </summary>
    public void SetHeadersInitialPosition()
    {
        chestsAndKeysHUD.localPosition = new Vector3(chestsAndKeysHUD.localPosition.x, 0f, chestsAndKeysHUD.localPosition.z);
         iTween.MoveTo(resourcesHUD.gameObject, iTween.Hash("position", new Vector3(resourcesHUD.localPosition.x, 200f, resourcesHUD.localPosition.z), "time", .1f, "islocal", true));
    }

    /// <summary>
    /// Moves both headers over one second: the chests and keys HUD goes to y 150 and the resources
    /// HUD to y 50. BringChestsAndKeysHeaders reverses this, to 0 and 200. Opening uses this one
    /// and moving to the next chest uses the other.
    /// </summary>
    public void BringStarAndMoneyHeaders(){
         iTween.MoveTo(chestsAndKeysHUD.gameObject, iTween.Hash("position", new Vector3(chestsAndKeysHUD.localPosition.x, 150f, chestsAndKeysHUD.localPosition.z), "time", 1f, "easeType", iTween.EaseType.easeOutSine, "islocal", true));
         iTween.MoveTo(resourcesHUD.gameObject, iTween.Hash("position", new Vector3(resourcesHUD.localPosition.x, 50f, resourcesHUD.localPosition.z), "time", 1f, "islocal", true));
    }

    public void BringChestsAndKeysHeaders()
    {
         iTween.MoveTo(chestsAndKeysHUD.gameObject, iTween.Hash("position", new Vector3(chestsAndKeysHUD.localPosition.x, 0, chestsAndKeysHUD.localPosition.z), "time", 1f, "easeType", iTween.EaseType.easeOutSine, "islocal", true));
         iTween.MoveTo(resourcesHUD.gameObject, iTween.Hash("position", new Vector3(resourcesHUD.localPosition.x, 200f, resourcesHUD.localPosition.z), "time", 1f, "islocal", true));
    }
 
    /// <summary>
    /// Writes and styles both name texts for the current chest before moving it. The onComplete
    /// string names the method to call when the move ends.
    /// </summary>
    private void StartCurrentChestMovement(string onComplete)
    {
        var chest = GetCurrentChest();

        GetChestUtils.SetChestName(chestName_bot, chestName_top, chest);
        GetChestUtils.SetChestNameVisual(chestName_bot, chestName_top, chest);
        GetChestUtils.MoveChestToFirstPosition(chestSpine, chestFirstPosition, gameObject, onComplete);
    }

    /// <summary>
    /// Called by name when the arrival move ends. It sends the chest on to the screen centre and
    /// continues the popup setup.
    /// </summary>
    private void OnChestArriveToFirstPosition()
    {
        GetChestUtils.MoveChestToCenter(chestSpine, centerOfScreen);
        InitiatePopUp();
    }

    internal void SetCardsToReceive(Dictionary<CardRarity, List<Card>> cardsToReceive)
    {
        this.cardsToReceive = cardsToReceive;
    }

    /// <summary>
    /// The button helpers apply the mode rules, so passing false here hides every one of them in
    /// every mode.
    /// </summary>
    private void DeactivateObjectsOnStart()
    {
        SetHeaderActive(false);

        OpenLaterButton(false);
        OpenNowButton(false);
        SwapButton(false);
        ChestSlots(false);
        
        titleChest.Deactivate();
        chestSpine.gameObject.Deactivate();
        discardOption.Deactivate();
        chestSlotsFocus.Deactivate();
        cardsAmount.transform.parent.gameObject.Deactivate();
    }

    /// <summary>
    /// The description key is built from the chest type; for example, a Gold chest reads
    /// "treasure_GoldChestText".
    /// </summary>
    private void ActivateRemaingPopUpItems()
    {
        SetHeadersInitialPosition();
        SetHeaderActive(true);
        miniCardsHolder.Activate();
        miniCardstext.Activate();
        chestDescription.text = Localization.Instance.GetText("treasure_" + GetCurrentChest().chestType + "ChestText");
        GetChestUtils.SortMiniCards(miniCardsHolder.transform, GetCurrentChest(), cardsAmount);
    }

    #region ButtonFunctions
    /// <summary>
    /// Free chests cost zero keys. With enough keys, the chest opens paying the full key cost and
    /// no gems. Otherwise the current key count is read and a contextual offer is made for the
    /// missing keys. For example, a 5-key chest with 3 keys held asks for 2 keys, and on purchase
    /// calls ExecuteOpenChest(3, gemsPrice).
    /// </summary>
    public void OpenChestAction()
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        int keysToOpen = freeChest ? 0 : app.model.TreasuresModel.GetKeysPerChest(GetCurrentChest());
        InventoryManager.instance.CanBuy(DBData.UserResources.Keys, keysToOpen,  DActionExtension.addAction(this, (bool canbuy)=>{
            if(canbuy)
                ExecuteOpenChest(keysToOpen, 0);
            else
                InventoryManager.instance.GetResource(DBData.UserResources.Keys, (double keys)=> {
                    int keysMissing = keysToOpen - (int)keys;
                    // When the offer popup closes, gestures are disabled again so the world stays
                    // locked behind this popup.
                    app.hudManager.popUpsHandler.contextualOfferPopup.OnPopupClosedEvent += () => { app.hudManager.interactionManager.DisableGestures();} ;
                    app.hudManager.popUpsHandler.contextualOfferPopup.Open( keysMissing, DBData.UserResources.Keys, DActionExtension.addAction(this,(int gemsPrice)=>{
                        ExecuteOpenChest((int)keys, gemsPrice);
                    })); 
                }, true);    
        }));
        
    }

    /// <summary>
    /// Carries out the opening once payment is settled. keysPrice is the keys actually spent and
    /// gemsPrice the gems paid for the missing ones. It logs analytics and quest progress, empties
    /// the matching slot, drops the chest and, 0.35 seconds later, starts dealing cards.
    /// </summary>
    private void ExecuteOpenChest(int keysPrice, int gemsPrice)
    {
        // A value of zero animates the gems header from its shown value to the inventory value, so
        // gems spent on keys show up.
        UpdateGemAmount(0);
        SoundManager.instance.TransitionAudioSnapshots("Open Chest Overlay", SoundManager.instance.shortSnapshotTransitionTime, false, null);
        AdsPlugin.Instance.VideoReward(false, ()=>{
            
        },(code)=>{
            
        }, ()=>{
            
        });

        // Paying with gems logs the non-zero wallet balances and a purchased key count of cost
        // minus keys paid, such as 5 - 3 = 2. Paying only with keys logs a key spend. A free chest
        // with zero cost logs neither.
        InventoryManager.instance.GetResources((Dictionary<DBData.UserResources, double> usrResources) => {
            if (gemsPrice > 0) {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("item", GetCurrentChest().chestType.ToString()));
                parameters.Add(new Parameter("spend_amount", (long)gemsPrice));
                foreach(DBData.UserResources rsc in usrResources.Keys)
                    if(usrResources[rsc] > 0)
                        parameters.Add(new Parameter("wallet_" + rsc.ToString(), usrResources[rsc]));
                FirebaseAnalytics.LogEvent("PremiumSpend", parameters.ToArray());
                AnalyticsPlugin.LogEvent("Resource_Spend", new Dictionary<string, string>{
                    { "Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString() },
                    { "Wallet_Shields", usrResources[DBData.UserResources.Shields].ToString() },
                    { "Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100f).ToString()  },
                    { "Resource", DBData.UserResources.Gems.ToString() },
                    { "Resource_Value", gemsPrice.ToString() },
                    { "Item", "Chest_" + GetCurrentChest().chestType.ToString() },
                    { "Resource_Purchased", DBData.UserResources.Keys.ToString() },
                    { "Resource_Purchased_Value", (app.model.TreasuresModel.GetKeysPerChest(GetCurrentChest()) - keysPrice).ToString() },
                });
            } else if (keysPrice > 0) {
                AnalyticsPlugin.LogEvent("Resource_Spend", new Dictionary<string, string>{
                    { "Screen", FlowManager.CurrentScreen },
                    { "Wallet_Shields", usrResources[DBData.UserResources.Shields].ToString() },
                    { "Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100f).ToString()  },
                    { "Resource", DBData.UserResources.Keys.ToString() },
                    { "Resource_Value", keysPrice.ToString() },
                    { "Item", "null" },
                    { "Resource_Purchased", "Chest" },
                    { "Resource_Purchased_Value", GetCurrentChest().chestType.ToString() }
                });
            }
        }, true, true);
        
        // The event name uses the chest object's own string form, not its chestType.
        FirebaseAnalytics.LogEvent("Open_Chest_" + GetCurrentChest());
        // Progress is reported three times: once for any opening, once for this chest type, for
        // example "GoldChest", and once for the keys spent.
        app.controller.questController.EventProgress(QuestType.OpenAction, QuestSources.Any, "Any", 1);
        app.controller.questController.EventProgress(QuestType.OpenAction, QuestSources.Any, GetCurrentChest().chestType.ToString()+"Chest", 1);
        app.controller.questController.EventProgress(QuestType.SpendResource, QuestSources.Chest, DBData.UserResources.Keys.ToString(), keysPrice);
        
        
        ChestSlots(false);

        // The back button is blocked except in the mystery and old inventory modes. A slot is
        // emptied only outside PET mode and only while the slot count is within the maximum. The
        // slot emptied is the first view whose type matches the current chest.
        if (currentScreen != screen.MYSTERY && currentScreen != screen.OLDINVENTORY) {
            app.hudManager.interactionManager.BlockBackButton = true;
            if (currentScreen != screen.PET && app.model.TreasuresModel.ChestSlots.Count <= GetChestUtils.GetMaxAmountChest()) {
                var slot = chestSlot.Find((ChestSpriteSlotView cv)=>{return cv.ChestType.Equals(GetCurrentChest().chestType);});
                slot.EmptySlot();
            }
        }
        
        //Move chest down
        iTween.MoveTo(chestSpine.gameObject, iTween.Hash("position", new Vector3(bottomOfScreen.position.x, bottomOfScreen.position.y - 5f, bottomOfScreen.position.z), "time", .4f, "easeType", iTween.EaseType.easeInSine));
        
        // Triggers the panel's opening animation state.
        panelAnimator.SetTrigger("openChest");

        //Deactivate Open items
        OpenLaterButton(false);
        OpenNowButton(false);
        discardOption.Deactivate();
        titleChest.Deactivate();
        miniCardsHolder.Deactivate();
        miniCardstext.Deactivate();
        
        
        // Broadcasts the opening with the chest and both prices, so other listeners can apply the
        // change.
        app.Notify("open.chest", null, GetCurrentChest(), keysPrice, gemsPrice);
                

        //Waits for chest to move and then call function to move after movement
        this.ExecuteDelayed(OpenChestPostMovement, 0.35f);
        BringStarAndMoneyHeaders();
        SoundManager.instance.PlaySoundEffect("Treasure_openChestIdle");
        SoundManager.instance.PlaySoundEffect("Treasure_openChest");
    }

    /// <summary>
    /// Fills the three resource labels from the inventory. Exp is shown as stars.
    /// </summary>
    private void UpdateStarsAndMoneyHeaders()
    {        
        InventoryManager.instance.GetResources(DActionExtension.addAction(this, (Dictionary<DBData.UserResources, double> usrResources) => {
            moneyAmount.text = NumberFormatter.ToFormattedString(usrResources[DBData.UserResources.Cash], false);            
            starsAmount.text = NumberFormatter.ToFormattedString(usrResources[DBData.UserResources.Exp], false);
            gemsAmount.text = NumberFormatter.ToFormattedString(usrResources[DBData.UserResources.Gems], false);
        }), true, true);         
    }

    private void SetHeaderActive(bool state)
    {
        chestsAndKeysHUD.gameObject.SetActive(state);
        resourcesHUD.gameObject.SetActive(state);
    }

    public void OpenNowButton(bool state)
    {
        // PET mode always hides Open Now, whatever state is passed.
        if (currentScreen != screen.PET) {
            openNowButton.gameObject.SetActive(state);
        }
        else {
            openNowButton.gameObject.SetActive(false);
        }
    }

    public void OpenLaterButton(bool state)
    {
        // Open Later exists only in GENERAL mode. Every other mode hides it.
        if (currentScreen == screen.GENERAL) {
            openLaterButton.gameObject.SetActive(state);
        }
        else {
            openLaterButton.gameObject.SetActive(false);
        }
    }

    public void SwapButton(bool state)
    {
        // The swap button can appear only when the stored chests exceed the maximum. Otherwise it
        // is always hidden.
        if (app.model.TreasuresModel.ChestSlots.Count <= GetChestUtils.GetMaxAmountChest()) {
            swapButton.gameObject.SetActive(false);
        }
        else {
            swapButton.gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// Redraws every slot view from the model and sets its button state. For example, with 4 views
    /// and 2 stored chests, views 0 and 1 are filled and views 2 and 3 are emptied.
    /// </summary>
    public void ChestSlots(bool enabled)
    {
        for (int i = 0; i < chestSlot.Count; i++) {
            chestSlotsText.SetActive(enabled);
            chestSlot[i].EnableButton(enabled);
            if (i < app.model.TreasuresModel.ChestSlots.Count) {
                chestSlot[i].FillSlot(app.model.TreasuresModel.ChestSlots[i], i);
            }
            else {
                chestSlot[i].EmptySlot();
            }
        }
    }
    #endregion

    #region Chest Setup
    

    /// <summary>
    /// Maps each of the four chest types to a gain key. Any other type gives an empty string.
    /// </summary>
    private string GetChestKey(IChest chest)
    {
        switch (chest.chestType) {
            case (Chest.Wood):
				return "gainChest_woodChest";
            case (Chest.Silver):
                return "gainChest_silverChest";
            case (Chest.Gold):
                return "gainChest_goldChest";
            case (Chest.Royal):
                return "gainChest_royalChest";
            default:
                return string.Empty;
        }
    }

    private void SetKeyAmountRequiredToOpen()
    {
        var chest = GetCurrentChest();

        // Paid chests show their key cost on every label, then recolour the labels once the key
        // count arrives: the keys text colour when there are enough keys, red otherwise. Free
        // chests hide the labels.
        if (!freeChest) {
            var _keysAmount = app.model.TreasuresModel.GetKeysPerChest(chest);
            for (int i = 0; i < keysToOpenChest.Length; i++) {
                keysToOpenChest[i].gameObject.Activate();
                keysToOpenChest[i].text = _keysAmount.ToString();                
            }
            InventoryManager.instance.GetResource(DBData.UserResources.Keys, (double keys) => {
                for(int i = 0; i < keysToOpenChest.Length; i++){
                    if (keys >= _keysAmount)
                        keysToOpenChest[i].color = app.inGameObjectReferences.GetResourceImageColor(DBData.UserResources.Keys).textColor;
                    else
                        keysToOpenChest[i].color = Color.red;
                }
                
            }, true);
        } else {
            for (int i = 0; i < keysToOpenChest.Length; i++) {
                keysToOpenChest[i].gameObject.Deactivate();
            }
        }
        // The card total comes from the loot table, indexed by chest type and then by chest level.
        cardsAmount.text = app.model.TreasuresModel.ChestLoot[chest.chestType][chest.level]["TotalCards"].ToString();
    }

    private void SetHUDTextsAndInfos()
    {
        SetKeyAmountRequiredToOpen();        

        InventoryManager.instance.GetResource(DBData.UserResources.Keys, (double amount) => {
            // Prefixes a smaller "x" through a rich text size tag; for example, 12 keys show as
            // "<size=30>x</size>12". The cast drops any fraction.
            keysAmount.text = "<size=30>x</size>" + (int)amount;
        }, true);
    }

    /// <summary>
    /// The current chest is always the head of the queue. The queue must not be empty.
    /// </summary>
    public IChest GetCurrentChest()
    {
        return m_chestsToReceive[0];
    }

    /// <summary>
    /// Shows the chests waiting behind the current one. For example, with 3 chests the last index
    /// is 2, so images 0 and 1 show chests 1 and 2 and any later images are hidden. After the first
    /// decision every image is hidden.
    /// </summary>
    private void ActivateChestsOnQueue()
    {
        var chestsLastIndex = m_chestsToReceive.Count - 1;

        for (int i = 0; i < chestsOnQueueImages.Count; i++) {
            if (chestsLastIndex > i && !hasAlreadyOpened) {
                chestsOnQueueImages[i].sprite = GetChestUtils.GetChestSprite(m_chestsToReceive[i + 1].chestType);
                chestsOnQueueImages[i].gameObject.Activate();
            }
            else {
                chestsOnQueueImages[i].gameObject.Deactivate();
            }
        }
    }
    #endregion

    #region Cards Feedback

    /// <summary>
    /// Deals the first card. The dismiss coroutine starts only after the card has been assembled.
    /// </summary>
    private void OpenChestPostMovement()
    {
        var nextCard = GetChestUtils.GetNextCard(cardsToReceive);
        ShowCard(nextCard, () => StartCoroutine(Co_DismissCard(nextCard)));
    }
    /// <summary>
    /// Plays the disappear animation, re-arms the first-open flag for the next chest and swings the
    /// headers back. After 0.7 seconds it runs OnChestDecisionMade.
    /// </summary>
    private void ProceedToNextChest()
    {        
        cardsAmount.transform.parent.gameObject.Deactivate();
        chestSpine.Initialize(false);
        
        chestSpine.AnimationState.SetAnimation(0, "desapear", false);
        isChestFirstOpen = true;
        this.ExecuteDelayed(OnChestDecisionMade, 0.7f);
        BringChestsAndKeysHeaders();

    }

    /// <summary>
    /// Reached after a chest is fully dealt, broken or stored. It resets the skeleton to its start
    /// scale and position, hidden, refreshes the key texts and hands over to CheckIfChestsOver.
    /// </summary>
    private void OnChestDecisionMade()
    {
        hasAlreadyOpened = true;
        chestSpine.gameObject.Deactivate();
        chestSpine.transform.localScale = Vector3.one * 45;
        chestSpine.transform.position = chestFirstPosition.position;
        
        SetHUDTextsAndInfos();
        CheckIfChestsOver();
    }

    /// <summary>
    /// Closes the popup for good. The helper it calls already runs Close, which fires OnClose, so
    /// the Close at the end finds OnClose null.
    /// </summary>
    private void DeactivatePopUp()
    {
        if (currentScreen != screen.MYSTERY) {
            app.hudManager.interactionManager.BlockBackButton = false;
            app.hudManager.upperHUDHandler.UpdateMainTexts(0,0);
        }
        DeactivatePopUpEnableGestures();
        app.controller.petController.CheckUpgradablePets(false);
        cardsAmount.transform.parent.gameObject.Deactivate();

        app.InGamePlayNotify("check.island.complete", null);
        Close();
    }

    /// <summary>
    /// Restores the previous flow screen and all touches. Outside GENERAL and PET modes, gestures
    /// stay disabled afterwards.
    /// </summary>
    public void DeactivatePopUpEnableGestures()
    {
        FlowManager.BackPreviousScreen();
        panelAnimator.SetTrigger("hide");
        gameObject.Deactivate();
        app.hudManager.interactionManager.EnableAllTouches();
        if (currentScreen != screen.GENERAL && currentScreen != screen.PET)
            app.hudManager.interactionManager.DisableGestures();

        Close();
    }

    /// <summary>
    /// Hides the pet view and upper screen while the popup is up. Close mirrors each step: the back
    /// button priority in TREASURE mode, or the back button block in modes other than MYSTERY.
    /// </summary>
    private void Open()
    {
        app.view.petView.gameObject.Deactivate();
        app.model.RouletteModel.SetRouletteVisibility();
        SoundManager.instance.TransitionAudioSnapshots("Chest Pop Up", SoundManager.instance.shortSnapshotTransitionTime, true, null);
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        if (currentScreen == screen.TREASURE)
            app.hudManager.interactionManager.AddBackButtonPriority(this.BackButton);
        else if (currentScreen != screen.MYSTERY)
            app.hudManager.interactionManager.BlockBackButton = true;
        if (app.hudManager.screenNavigationHandler.currentGameplayScreenSection == GameplayScreenSection.Upper)
            app.hudManager.screenNavigationHandler.SetActivateUpperScreen(false);
    }
    private void Close()
    {
        app.view.petView.gameObject.Activate();
        app.model.RouletteModel.SetRouletteVisibility();
        SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        if (currentScreen == screen.TREASURE)
            app.hudManager.interactionManager.RemoveBackButtonPriority(this.BackButton);
        else if (currentScreen != screen.MYSTERY)
            app.hudManager.interactionManager.BlockBackButton = false;

        if (app.hudManager.screenNavigationHandler.currentGameplayScreenSection == GameplayScreenSection.Upper) {
            app.hudManager.screenNavigationHandler.workersHUDHandler.gameObject.Activate();
            app.hudManager.screenNavigationHandler.SetActivateUpperScreen(true);
        }

        if(OnClose != null)
            OnClose();
        OnClose = null;
    }

    
    /// <summary>
    /// Leaves the chest unopened and tells the treasure screen to take over.
    /// </summary>
    public void BackToTreasureScreen()
    {
        cardsAmount.transform.parent.gameObject.Deactivate();
        DeactivatePopUpEnableGestures();
        app.InGamePlayNotify("open.chest.later.treasure.screen", null);
    }

    #endregion

    #region Cards Management

    /// <summary>
    /// Waits one frame at a time until dismissCardTimer runs out; a touch sets it to zero, so the
    /// loop ends on the next frame. It then plays the consume effects and, after 0.7 seconds,
    /// credits the card's cash or gems to the headers and deals the next card. Because ShowCard
    /// starts this coroutine again, the cycle repeats until the deck runs out.
    /// </summary>
    private IEnumerator Co_DismissCard(Card _card)
    {
        earnImage.gameObject.SetActive(false);
        while (dismissCardTimer > 0f) {
            dismissCardTimer -= Time.deltaTime;
            yield return null;
        }
        TreasuresUtils.TurnOffCardBackgroundFX(_card);
        var _fx = TreasuresUtils.ConsumeCardFX(_card);
        cardAux.transform.position = cardView.transform.position;
        var _fxGO = Instantiate(_fx, cardAux.transform);
        _fxGO.transform.localPosition = Vector3.zero;
        _fxGO.transform.localScale = Vector3.one;

        var _fxGenericGO = Instantiate(TreasuresUtils.ConsumeCardGenericFX(), cardAux.transform);
        _fxGenericGO.transform.localPosition = new Vector3(0, 0, -35f);
        _fxGenericGO.transform.localScale = Vector3.one;
        
        
        GetChestUtils.ShowEarnIcon(_card, new Vector3(0, 40, -300), earnImage, gameObject);
        SoundManager.instance.PlaySoundEffect("Treasure_ConsumeCard");
        yield return new WaitForSeconds(0.7f);

        // Cash counts up from the value shown in the header rather than the inventory; for
        // example, from 500 to 700 for a card worth 200.
        if (_card.GetResource() == DBData.UserResources.Cash)
        {
            double _cashEarned = 0;
            _cashEarned = _card.value;
            var _previousMoney = NumberFormatter.FromFormattedString(moneyAmount.text);
            var _currentMoney = _previousMoney + _cashEarned;

            app.controller.IslandController.CheckIfHaveEnoughFunds();

            app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Chest, DBData.UserResources.Cash.ToString(), _card.value);
            StartCoroutine(InventoryManager.instance.ValueIncreaser(new TextMeshProUGUI[]{ moneyAmount }, _previousMoney, _currentMoney));
        }
        else if (_card.GetResource() == DBData.UserResources.Gems)
        {
            UpdateGemAmount(_card.value);
        }

        _card.PlayDismissSound();
        // Reset before the next card so that its wait is the full default again.
        dismissCardTimer = defaultDismissCardTimer;

        //Re enable touch
        DisableDismissTouch();

        var nextCard = GetChestUtils.GetNextCard(cardsToReceive);
        ShowCard(nextCard, () => StartCoroutine(Co_DismissCard(nextCard)));
        // The finished card is hidden by scale. Co_MoveCardToCenter grows it back from zero for
        // the next card.
        cardView.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// With zero, it animates the gems header from its shown value to the inventory value. With a
    /// positive amount, it animates from the shown value to the shown value plus that amount.
    /// </summary>
    private void UpdateGemAmount(double valueToAdd = 0){
        InventoryManager.instance.GetResource(DBData.UserResources.Gems, (double gems) => { 
            var _previousGems = NumberFormatter.FromFormattedString(gemsAmount.text);
            double _currentGems = gems;
            if(valueToAdd > 0)
                _currentGems = _previousGems + valueToAdd;
            app.controller.IslandController.CheckIfHaveEnoughFunds();
            StartCoroutine(InventoryManager.instance.ValueIncreaser(new TextMeshProUGUI[]{ gemsAmount },  _previousGems, _currentGems)); 
        }, true);  
    }

    #endregion

    #region Cards Extra Card
    /// <summary>
    /// The first time the deck runs out, this logs the offer and shows the extra card object. On a
    /// second call, it ends the chest.
    /// </summary>
    private void OfferExtraCard()
    {
        if (!gotExtraCard){
            FirebaseAnalytics.LogEvent("Ads_VideoOffered",
                            new Parameter("ResourceOffered", "ExtraCard"),
                            new Parameter("Placement", "PostChest_" + GetCurrentChest().chestType)
            ); 
            InventoryManager.instance.GetResource(DBData.UserResources.Shields, (double shields) => {
                AnalyticsPlugin.LogEvent("Ads", new Dictionary<string, string> {
                    { "Island_Progress", ((int)(IslandUtils.PlayerIslandCompletedPercentage() * 100)).ToString() },
                    { "Screen", FlowManager.CurrentScreen },
                    { "Wallet_Shields", shields.ToString() },
                    { "Resource", "Card" },
                    { "Resource_Value", CardUtils.GetCardRarityFromchest(GetCurrentChest()).ToString() },
                    { "Resource_Value_Wallet", GetCurrentChest().chestType.ToString() },
                    { "Status", "Offered" }
                });
            }, true);
            earnImage.gameObject.SetActive(false);
            gotExtraCard = true;
            AdsPlugin.Instance.VideoReward(false, ()=>{
                
            },(code)=>{
                
            }, null);
            extraCardObj.Activate();
        }else
            ExtraCardEnded();
    }

    /// <summary>
    /// Starts a rewarded video for the extra card behind a loading overlay. A completed video
    /// grants the card. A video that was not finished also grants it. Any other error dismisses the
    /// overlay and shows the failed ads popup. Each outcome is logged with its own status.
    /// </summary>
    public void GetExtraCard()
    {
        FirebaseAnalytics.LogEvent("Ads_VideoClicked",
                            new Parameter("ResourceOffered", "ExtraCard"),
                            new Parameter("Placement", "PostChest_" + GetCurrentChest().chestType)
        ); 
        InventoryManager.instance.GetResource(DBData.UserResources.Shields, (double shields) => {
           AnalyticsPlugin.LogEvent("Ads", new Dictionary<string, string> {
                { "Island_Progress", ((int)(IslandUtils.PlayerIslandCompletedPercentage() * 100)).ToString() },
                { "Screen", FlowManager.CurrentScreen },
                { "Wallet_Shields", shields.ToString() },
                { "Resource", "Card" },
                { "Resource_Value", CardUtils.GetCardRarityFromchest(GetCurrentChest()).ToString() },                    
                { "Resource_Value_Wallet", GetCurrentChest().chestType.ToString() },
                { "Status", "Clicked" }
            }); 
        }, true);
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        extraCardObj.Deactivate();
        app.scenesManager.loadingOverlay.ShowOverlay();
        AdsPlugin.Instance.VideoReward(true,()=>{
            var card = ExtraCardCallBack();
            FirebaseAnalytics.LogEvent("Ads_VideoWatched",
                            new Parameter("ResourceOffered", "ExtraCard"),
                            new Parameter("Placement", "PostChest_" + GetCurrentChest().chestType),
                            new Parameter("ResourceAwarded", card.title)
            ); 
                    InventoryManager.instance.GetResource(DBData.UserResources.Shields, (double shields) => {
                        AnalyticsPlugin.LogEvent("Ads", new Dictionary<string, string> {
                            { "Island_Progress", ((int)(IslandUtils.PlayerIslandCompletedPercentage() * 100)).ToString() },
                            { "Screen", FlowManager.CurrentScreen },
                            { "Wallet_Shields", shields.ToString() },
                            { "Resource", "Card" },
                            { "Resource_Value", CardUtils.GetCardRarityFromchest(GetCurrentChest()).ToString() },                        
                            { "Resource_Value_Wallet", GetCurrentChest().chestType.ToString() },
                            { "Status", "Completed" }
                        }); 
                    }, true);
        },(code)=>{
            string Event = string.Empty, status = string.Empty;
            switch(code){
                case ErrorCode.FYBER_AD_NOT_FINISHED:
                    status = "NotCompleted";
                    Event = "Ads_VideoWatchedNotFinished";
                    break;
                case ErrorCode.FYBER_AD_NOT_AVAILABLE:
                    Event = "Ads_VideoNotAvailable";
                    status = "NotAvailable";
                    break;
                default:
                    Event = "Ads_VideoErrorUnknown";
                    status = "Error";
                    break;
            }

            InventoryManager.instance.GetResource(DBData.UserResources.Shields, (double shields) => {
                AnalyticsPlugin.LogEvent("Ads", new Dictionary<string, string> {
                    { "Island_Progress", ((int)(IslandUtils.PlayerIslandCompletedPercentage() * 100)).ToString() },
                    { "Screen", FlowManager.CurrentScreen },
                    { "Wallet_Shields", shields.ToString() },
                    { "Resource", "Card" },
                    { "Resource_Value", CardUtils.GetCardRarityFromchest(GetCurrentChest()).ToString() },                        
                    { "Resource_Value_Wallet", GetCurrentChest().chestType.ToString() },
                    { "Status", status }
                }); 
            }, true);
            FirebaseAnalytics.LogEvent(Event, 
                            new Parameter("ResourceOffered", "ExtraCard"),
                            new Parameter("Placement", "PostChest_" + GetCurrentChest().chestType)
            );
            if(code == ErrorCode.FYBER_AD_NOT_FINISHED){
                ExtraCardCallBack();
            }
            else{
                app.scenesManager.loadingOverlay.DismissOverlay();
                popupFailAds.SetActive(true);
            }
        },null);
    }

    /// <summary>
    /// Builds the extra card for the current chest and feeds it back into the dealing loop. In
    /// TREASURE mode it first resets the treasure HUD animation sound.
    /// </summary>
    Card ExtraCardCallBack()
    {
        if(isTreasureScreen){
            app.hudManager.treasureHUDHandler.ResetAnimationSound();
        }
        var extraCard = CardUtils.GetExtraCard(GetCurrentChest());
        // Raises the count by one so that the ShowCard call below passes its cardsLeftToDeal > 0 check and
        // deals the extra card.
        cardsLeftToDeal++;
        // Whatever list was stored for this rarity is replaced by a one-item list holding the
        // extra card, so GetNextCard deals it next.
        cardsToReceive[extraCard.rarity] = new List<Card>(){ extraCard };
        // Resources are computed from cardsToReceive after the extra card is added. Each positive
        // amount is added to the inventory and logged, and the spins HUD is refreshed.
        Dictionary<DBData.UserResources, double> usrRsc = app.controller.treasureController.GetResourcesFromCards(cardsToReceive);
        foreach(KeyValuePair<DBData.UserResources,double> rsc in usrRsc){
            if(rsc.Value > 0)
            {
                InventoryManager.instance.AddResource(rsc.Key, rsc.Value, DActionExtension.addAction(this, () => {
                    AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string> {
                        { "Resource", rsc.Key.ToString() },
                        { "Resource_Value", rsc.Value.ToString() },
                        { "Source", "ExtraCard" }
                    });
                    app.view.rouletteView.UpdateSpinsValueHUD();
                }));
            }                    
        }
        var nextCard = GetChestUtils.GetNextCard(cardsToReceive);
        ShowCard(nextCard, () => StartCoroutine(Co_DismissCard(nextCard)));
        return extraCard;
    }
    /// <summary>
    /// Clears the offer flag for the next chest, stops the idle loop sound started at opening and
    /// moves on.
    /// </summary>
    public void ExtraCardEnded()
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        extraCardObj.Deactivate();
        gotExtraCard = false;
        SoundManager.instance.StopLoopingFX("Treasure_openChestIdle");
        ProceedToNextChest();
    }


    #endregion

    #region  Card Local Movements
    private void ShowCard(Card card, Action showCB)
    {
        // cardsLeftToDeal counts the cards still to deal. When it reaches zero, no card is shown and the
        // extra card offer is made instead, which is how the dealing loop ends.
        if (cardsLeftToDeal > 0) {
            app.InGamePlayNotify("win.card", null, card);
            // The first card triggers the chest's opening animation and a 1.6 second wait. Later
            // cards play give_card and return to idle_open with a 0.3 second wait. showCB starts
            // the dismiss countdown straight away, while the card is still moving and turning.
            StartCoroutine(cardView.AssembleCard(card, () => {
                if (isChestFirstOpen) {
                    
                    SetOpenChestAnimation();
                    isChestFirstOpen = false;
                    StartCoroutine(Co_MoveCardToCenter(1.6f, card));

                }
                else {
                    
                    chestSpine.Initialize(false);
                    chestSpine.AnimationState.SetAnimation(0, "give_card", false);
                    chestSpine.AnimationState.AddAnimation(0, "idle_open", true, 0f);
                    StartCoroutine(Co_MoveCardToCenter(0.3f, card));
                }
                cardsLeftToDeal--;
                showCB();
            }));
        }
        else {
            OfferExtraCard();
        }
    }

    /// <summary>
    /// Progress rises at twice the frame time, so the move takes about half a second. The card
    /// scales from 0 to 1 while both coordinates ease with OutCubic from the chest's position to 10
    /// units above the screen centre, then the turn begins.
    /// </summary>
    private IEnumerator Co_MoveCardToCenter(float waitToStarTimer, Card card = null)
    {
        yield return new WaitForSeconds(waitToStarTimer);
        if(card != null)
            SoundManager.instance.PlaySoundEffect("Treasure_ReceiveCard");
        // Counts the remaining cards label down without going below zero: "3" becomes "2" and "0"
        // stays "0".
        cardsAmount.text = Math.Max(int.Parse(cardsAmount.text) - 1, 0).ToString();
        
        cardView.gameObject.SetActive(true);
        cardView.transform.localEulerAngles = new Vector3(0, -180f, 0);

        float _oneSecondTimer = 0f;
        Vector3 _currentPosition = new Vector3(chestSpine.transform.position.x, chestSpine.transform.position.y, chestSpine.transform.position.z);
        
        float _yOffset = 10f;
        // The target is the main camera's world point at the middle pixel of the screen.
        Vector3 _finalPosition = Camera.main.ScreenToWorldPoint(new Vector2(Camera.main.pixelWidth / 2f, Camera.main.pixelHeight / 2f)); ;
        _finalPosition = new Vector3(_finalPosition.x, _finalPosition.y + _yOffset, _finalPosition.z);

        float _xPos = chestSpine.transform.position.x;

        cardView.transform.localScale = Vector3.zero;
        while (_oneSecondTimer < 1f) {
            _oneSecondTimer += Time.deltaTime * 2;
            if (_oneSecondTimer > 1f) {
                _oneSecondTimer = 1f;
            }

            cardView.transform.localScale = Vector3.one * _oneSecondTimer;

            float _yPos = GetChestUtils.OutCubic(_oneSecondTimer, _currentPosition.y, _finalPosition.y - _currentPosition.y, 1f);
            _xPos = GetChestUtils.OutCubic(_oneSecondTimer, _currentPosition.x, _finalPosition.x - _currentPosition.x, 1f);

            cardView.transform.position = new Vector3(_xPos, _yPos, cardView.transform.position.z);

            yield return new WaitForEndOfFrame();
        }
        

        StartCoroutine(Co_TurnCard(card));
    }

    /// <summary>
    /// Turns the card from -180 to 0 degrees with an overshooting ease, at 1.5 times frame time, so
    /// about two thirds of a second. The background effect plays once when progress passes 0.75.
    /// The angle snaps to zero at the end, and only then does a touch become able to dismiss the
    /// card.
    /// </summary>
    private IEnumerator Co_TurnCard(Card card = null)
    {
        float _oneSecondTimer = 0f;
        float startRotation = -180;
        float endRotation = 0;
        bool playedFX = false;
        SoundManager.instance.PlaySoundEffect("Treasure_CardReveal" + card.rarity.ToString());
        while (_oneSecondTimer < 1f) {
            yield return new WaitForEndOfFrame();

            _oneSecondTimer += Time.deltaTime * 1.5f;
            if (_oneSecondTimer > 1f) {
                _oneSecondTimer = 1f;
            } else if (_oneSecondTimer > 0.75f && !playedFX) {
                TreasuresUtils.PlayCardBackgroundFX(card);
                playedFX = true;
            }

            float _yRotation = GetChestUtils.OutBackCubic(_oneSecondTimer, startRotation, endRotation - startRotation, 1f);

            cardView.transform.localEulerAngles = new Vector3(0, _yRotation, 0);

            
        }
        cardView.transform.localEulerAngles = Vector3.zero;

        //Enable touch
        EnableDismissTouch();
    }
    #endregion
    #region Polish

    /// <summary>
    /// Sets how many cards ShowCard will deal for the chest being opened.
    /// </summary>
    public void SetTotalCardsToReceive(int totalCards)
    {
        cardsLeftToDeal = totalCards;
    }

    void EnableDismissTouch()
    {
        app.hudManager.interactionManager.OnTouchEvent += OnTouchAction;
    }

    void DisableDismissTouch()
    {
        app.hudManager.interactionManager.OnTouchEvent -= OnTouchAction;
    }

    /// <summary>
    /// Zeroes the timer so the wait loop in Co_DismissCard exits on its next frame.
    /// </summary>
    void OnTouchAction()
    {
        dismissCardTimer = 0f;
    }

    #endregion

    #region Chest Animations
    public void SetChestIdleAnimation()
    {
        var chest = GetCurrentChest();
        GetChestUtils.SetChestIdleAnimation(chestSpine);
    }

    private void SetOpenChestAnimation()
    {
        var chest = GetCurrentChest();
        GetChestUtils.SetOpenChestAnimation(chestSpine);
    }
    #endregion

    #region Swap

    /// <summary>
    /// Shows the slot views with their buttons enabled so the player can pick a chest to swap with.
    /// Open Now, swap and discard are hidden meanwhile.
    /// </summary>
    public void ShowSlotsToSwap(){
        cardsAmount.transform.parent.gameObject.Deactivate();
        chestSlotsFocus.SetActive(true);
        OpenNowButton(false);
        SwapButton(false);
        ChestSlots(true);
        discardOption.Deactivate();
    }

    /// <summary>
    /// Locks every slot button first. When the chosen slot holds a different chest type, the swap
    /// is stored and the model reloaded before the chest moves. When the type is the same, it only
    /// moves.
    /// </summary>
    public void Swap(ChestSpriteSlotView chosenSlot){
        Array values = System.Enum.GetValues(typeof(Chest));
        for(int i = 0; i < chestSlot.Count; i++)
            chestSlot[i].EnableButton(false);
        if(!app.model.TreasuresModel.ChestSlots[chosenSlot.SlotIndex].Equals(GetCurrentChest().chestType)){
            UserDB.SwapRegularChest(chosenSlot.SlotIndex, GetChestUtils.GetMaxAmountChest(), (DBData.Treasures treasure)=>{
                app.model.TreasuresModel.LoadModel(treasure);
                SwapMovement(chosenSlot);
            }); 
        }else{
            SwapMovement(chosenSlot);
        }
    }
    /// <summary>
    /// Flies the current chest into the chosen slot and calls InitPopupSwap by name with that
    /// slot's position. The queue head becomes a regular chest of the slot view's type, so that
    /// chest is presented next.
    /// </summary>
    private void SwapMovement(ChestSpriteSlotView chosenSlot){
        var positionTarget = chestSlot[chosenSlot.SlotIndex].transform.position;
        GetChestUtils.MoveChestToInventory(chestSpine.gameObject, positionTarget, gameObject, "InitPopupSwap", positionTarget); 
        
        m_chestsToReceive[0] = new RegularChest(chosenSlot.ChestType);
    }
    #endregion
    #region Discard
    /// <summary>
    /// When the stored chests exceed the maximum, it offers to swap or break the chest and fills
    /// the full-slots text with the chest's localized name. Otherwise it stores the chest.
    /// </summary>
    public void CheckDiscardChest(){
        if(app.model.TreasuresModel.ChestSlots.Count > GetChestUtils.GetMaxAmountChest()){
            miniCardsHolder.Deactivate();
            miniCardstext.Deactivate();
            panelAnimator.SetTrigger("breakChestConfirm");            
            OpenNowButton(false);
            OpenLaterButton(false);
            SwapButton(true);
            ChestSlots(false);
            discardOption.Activate();                    
            SoundManager.instance.PlaySoundEffect("Play_DiscardChest");
            chestDiscardText.text = string.Format(Localization.Instance.GetText("treasure_chestsFull"),Localization.Instance.GetText("treasure_chest"+GetCurrentChest()));
        }
        else
            MoveChestToInventory();
    }
    /// <summary>
    /// Restores the choice buttons. Each helper still applies its mode and slot count rules.
    /// </summary>
    public void BackFromDiscard(){
        panelAnimator.SetTrigger("breakChestBack");
        OpenNowButton(true);
        OpenLaterButton(true);
        SwapButton(true);
        discardOption.Deactivate();
    }
    
    /// <summary>
    /// Plays the destroy animation; EndBreakChest runs when it completes.
    /// </summary>
    public void BreakChest(){
        
        panelAnimator.SetTrigger("breakChest");
        SoundManager.instance.PlaySoundEffect("Play_ChestBreak");
        
        chestSpine.AnimationState.SetAnimation(0, "destroy", false).Complete += EndBreakChest; 
        discardOption.Deactivate();
    }

    /// <summary>
    /// Hides the skeleton and plays a break effect named after the type, for example
    /// "BreakChestWood", for 3 seconds. It then discards the chest in storage, reloads the model
    /// and, 2 seconds later, moves to the next chest.
    /// </summary>
    private void EndBreakChest(Spine.TrackEntry track){
        chestSpine.gameObject.Deactivate();
        app.hudManager.sceneFXManager.PlayFXOnce("BreakChest" + GetCurrentChest().chestType, chestSpine.transform.position, 3f);
        chestSpine.AnimationState.End -= EndBreakChest; 
        UserDB.DiscardRegularChest(GetCurrentChest().chestType, (DBData.Treasures t)=>{
            app.model.TreasuresModel.LoadModel(t);
            this.ExecuteDelayed(ProceedToNextChest, 2);
        });
        
    }
    #endregion
    #region  chestSlot Animations
    /// <summary>
    /// Stores the current chest in the last model slot, index Count - 1; for example, with 3 stored
    /// chests it goes to slot 2. That slot is emptied first so the chest lands on an empty slot.
    /// The move starts after 0.1 seconds and ends in OnChestDecisionMade. At 0.7 seconds the slots
    /// are redrawn from the model with their buttons disabled.
    /// </summary>
    public void MoveChestToInventory()
    {
        var slotIndex = app.model.TreasuresModel.ChestSlots.Count - 1;
        panelAnimator.SetTrigger("storeChest");

        //Deactivate Open items
        OpenLaterButton(false);
        OpenNowButton(false);
        ChestSlots(false);

        chestSlot[slotIndex].EmptySlot();

        miniCardstext.Deactivate();
        miniCardsHolder.SetActive(false);
 
        titleChest.SetActive(false);
        cardsAmount.transform.parent.gameObject.Deactivate();
        app.InGamePlayNotify("open.chest.later", null, GetCurrentChest());

        //Waits for chestSlot overlay to appear and then move chest
        this.ExecuteDelayed(() => GetChestUtils.MoveChestToInventory(chestSpine.gameObject, chestSlot[slotIndex].transform.position, gameObject, "OnChestDecisionMade"), 0.1f);
        this.ExecuteDelayed(ChestSlots, false, 0.7f);
    }
    #endregion
}
