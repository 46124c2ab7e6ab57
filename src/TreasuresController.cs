/*
 * Handles the treasure side of gameplay: key crafting, chests earned by spending, and opening
 * chests into cards and resources. OnInGamePlayNotification routes action strings to the handlers
 * below. "start.one" loads the drop cycle and loot tables into TreasuresModel. "remove.funds" adds
 * to the spend total and, once it passes a threshold that grows per island, builds RegularChests
 * from the drop cycle, saves them and raises "win.chest". "open.chest" picks cards, may swap in a
 * one-time card, turns the cards into resource totals and saves them through UserDB or
 * InventoryManager; OpenChestCallback then refreshes local resources and the HUD.
 */
#region Using

using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using Firebase.Analytics;
using UnityEngine;

#endregion

public partial class TreasuresController : InGamePlayNotifiable
{
    #region Properties
    /// <summary>
    /// Backing field for keyCounter; it stays null until keyCounter is first read.
    /// </summary>
    private TimerRoutine _keycounter;
	public int controllerPriorityOrder;
	public List<InGamePlayNotifiable> inGameplayControllers = new List<InGamePlayNotifiable>();
    /// <summary>
    /// Coroutines for key animations and delayed key spawns, kept so DestroyKeysRoutines can stop
    /// them all at once.
    /// </summary>
    public List<Coroutine> keysRoutine = new List<Coroutine>();
    #endregion

    #region Helpers

    /// <summary>
    /// Adds a TimerRoutine component to this GameObject on first read, so every later read reuses
    /// that one component instead of stacking new ones.
    /// </summary>
    private TimerRoutine keyCounter
    {
        get
        {
            if (_keycounter == null)
            {
                _keycounter = gameObject.AddComponent<TimerRoutine>();
            }
            return _keycounter; 
        }
    }
    #endregion

    #region MVCS

    public override void MVCStart()
    {
    }

    /// <summary>
    /// The payload in data depends on the action, and the casts below throw if a caller sends the
    /// wrong boxed types; for example "open.chest" needs an IChest and two boxed ints.
    /// </summary>
    public override void OnInGamePlayNotification(string action, UnityEngine.Object target, params object[] data)
    {
        switch (action)
        {
            case "start.one":
                // Fills ChestDropCycle and ChestIndexValue, which CheckFunds reads, so this has to
                // arrive before any "remove.funds" can win chests.
                ConfigJsonReady(app.serverJsonManager);
                break;
            case "start.two":
                SetupKeyTimer();
                break;
            case "collect.key":
                CollectKey();
                break;
            case "remove.funds":
                CheckFunds(data);
                break;
            case "open.chest":
                //data[0] == IChest 
                //data[1] == keys to open chest
                //data[2] == gem price only used if keysprice=0;
                IChest chest = (IChest)data[0];
                // Unboxing needs exactly a boxed int here; a boxed long or double would throw.
                int keyPrice = (int)data[1]; 
                int gemPrice = (int)data[2];
                // The Open event is logged only for paid openings made outside the treasure
                // screen; free openings still get their contents below.
                if (keyPrice > 0 || gemPrice > 0) {
                    if (!app.hudManager.popUpsHandler.chestPopUp.isTreasureScreen) {
                        FirebaseAnalytics.LogEvent("Find_Chest_" + chest.chestType, new[]{ 
                            new Parameter("Action", "Open")
                        });
                    }
                }
                // A positive key or gem price sends the chest down the paid path inside
                // GetChestContent.
                GetChestContent(chest, keyPrice, gemPrice);
                if (app.hudManager.treasureHUDHandler.isActiveAndEnabled) app.hudManager.treasureHUDHandler.UpdateAllTexts();
                break;
            case "open.chest.later":
                //data[0] == IChest
                IChest chestForLater = (IChest)data[0];
                // Only analytics happens here: a stored count for this chest type above the
                // maximum is logged as Discard, any other count as Store.
                if (app.model.TreasuresModel.ChestsWallet[(int)chestForLater.chestType] > GetChestUtils.GetMaxAmountChest()) {
                    FirebaseAnalytics.LogEvent("Find_Chest_" + chestForLater.chestType, new[]{ 
                        new Parameter("Action", "Discard")
                    });
                }else
                {
                    FirebaseAnalytics.LogEvent("Find_Chest_" + chestForLater.chestType, new[]{ 
                        new Parameter("Action", "Store")
                    });
                }
                break;
            case "open.chest.later.treasure.screen":
                break;
            case "win.chest":
                List<IChest> chestsWon = (List<IChest>)data[0];
                // Touches and gestures are turned back on before the popup opens, so the player
                // can interact with it.
                app.hudManager.interactionManager.EnableAllTouches();
                app.hudManager.interactionManager.EnableGestures();
                app.hudManager.popUpsHandler.chestPopUp.ActivatePopUp(chestsWon, null);
                break;
            case "win.chest.from.treasure.screen":
                WinChestFromTreasureScreen(data);
                break;
            case "check.island.complete":
                CheckForIslandComplete();
                break;
            case "get.chest.content":
                // This is the notification GetChestContent raises once it has finished, carrying
                // the final card set.
                app.hudManager.popUpsHandler.chestPopUp.SetCardsToReceive((Dictionary<CardRarity, List<Card>>)data[0]);
                app.hudManager.popUpsHandler.chestPopUp.SetCardsToReceive((Dictionary<CardRarity, List<Card>>)data[0]);
                break;
            case "win.card":
                break;

            #region Timer

            //Key
            case "start.key.counter":
            // Each of these actions falls through to re-arm the key timer.
            case "back.attack":
            case "back.steal":
            case "move.roulette.in":
                SetupKeyTimer();
                break;
            #endregion

            #region Idle

            case "end.one":
                break;
            case "end.two":
                break;

            #endregion

            #region Default

            default:
                break;

            #endregion
        }
    }

    private void WinChestFromTreasureScreen(object[] data)
    {
        // The delegate handed to the popup turns the treasure HUD back on and refreshes its texts.
        app.hudManager.popUpsHandler.chestPopUp.ActivatePopupOnTreasureScreen((List<IChest>)data[0], delegate{
            app.hudManager.treasureHUDHandler.gameObject.Activate();
            app.hudManager.treasureHUDHandler.UpdateAllTexts();
        });
    }

    #endregion

    #region Chest Handler

    /// <summary>
    /// Works in a fixed order: pick cards, count them, apply one-time swaps, total the resources,
    /// log analytics, then persist. The card set sent on at the end is the one after the swaps.
    /// </summary>
    private void GetChestContent(IChest chest, int keysPrice, int gemPrice)
    {
        Dictionary<CardRarity, List<Card>> cards = CardUtils.PickupCards(chest);
        
        int totalCardsInChest = 0;
        // Counted before the one-time swaps. For example, {Common: 3 cards, Rare: 1 card} gives 4.
        foreach (CardRarity key in cards.Keys)
            totalCardsInChest += cards[key].Count;
        
        // The first-wooden grant needs a paid Wood chest; the first-secret grant needs the mystery
        // screen. Each is applied at most once per user.
        CheckSingleTimeChest(DBData.SingleTimeChest.FirstWooden, (keysPrice > 0 || gemPrice > 0) && chest.chestType == Chest.Wood, ref cards);
        CheckSingleTimeChest(DBData.SingleTimeChest.FirstSecret, app.hudManager.popUpsHandler.chestPopUp.isMysteryScreen, ref cards);

        var chestCurrencyDict = GetResourcesFromCards(cards);

        if (chestCurrencyDict.ContainsKey(DBData.UserResources.CPowerShot))
        {
            FirebaseAnalytics.LogEvent("Powerup_Found_PowerShot", new Parameter("Source", chest.chestType.ToString()));
        }
        if (chestCurrencyDict.ContainsKey(DBData.UserResources.CEasySteal))
        {
            FirebaseAnalytics.LogEvent("Powerup_Found_EasySteal", new Parameter("Source", chest.chestType.ToString()));
        }
        if (chestCurrencyDict.ContainsKey(DBData.UserResources.CRouletteUpgrade))
        {
            FirebaseAnalytics.LogEvent("Powerup_Found_Upgrade", new Parameter("Source", chest.chestType.ToString()));
        }
        if (chestCurrencyDict.ContainsKey(DBData.UserResources.Cash)){
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency, new[]{ 
                new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
                new Parameter(FirebaseAnalytics.ParameterValue, chestCurrencyDict[DBData.UserResources.Cash]),
                new Parameter(FirebaseAnalytics.ParameterItemName, chest.chestType.ToString() + "Chest")
            });
        }

        // Logs one Resource_Earn event per resource with a positive total; zero totals are
        // skipped.
        foreach (DBData.UserResources key in chestCurrencyDict.Keys)
            if (chestCurrencyDict[key] > 0)
            {
                AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string>()
                {
                    { "Resource", key.ToString() },
                    { "Resource_Value", chestCurrencyDict[key].ToString() },
                    { "Source", ("Chest_" + chest.chestType.ToString())}
                });
            }
        
        if (keysPrice > 0 || gemPrice > 0)
        {
            // The key cost becomes a negative Keys entry next to the card rewards. For example,
            // keysPrice 3 gives Keys = -3, and a gem-only price gives 0. This assignment replaces
            // any Keys total the cards produced.
            chestCurrencyDict[DBData.UserResources.Keys] = keysPrice > 0 ? -keysPrice : 0;
            // On the paid path only a RegularChest is persisted. Its callback reloads the treasure
            // model before refreshing resources.
            if (chest is RegularChest)
                UserDB.OpenRegularChest(chestCurrencyDict, chest as RegularChest, (usrResources, treasures) =>
                {
                    app.model.TreasuresModel.LoadModel(treasures);
                    OpenChestCallback(usrResources);
                    
                    if (chestCurrencyDict.ContainsKey(DBData.UserResources.Cash))
                    {
                        Dictionary<string, double> integerUpdates = new Dictionary<string, double>();
                        Dictionary<string, double> floatUpdates = new Dictionary<string, double>();
                        // The chest's coin total is recorded as island treasure earnings;
                        // integerUpdates is sent empty.
                        floatUpdates.Add("EarnedCoinsOnIslandFromTreasure", chestCurrencyDict[DBData.UserResources.Cash]);
                        
                        UserDB.SetAnalytics(integerUpdates, floatUpdates, o =>
                        {
                            app.model.UserModel.Analytics = o;
                        });
                    }
                });
        }
        else if (chest is OldChest)
            UserDB.OpenChest(chestCurrencyDict, chest as OldChest, 0, OpenChestCallback);
        else
            InventoryManager.instance.AddResources(chestCurrencyDict, false, OpenChestCallback);
        
        app.hudManager.popUpsHandler.chestPopUp.SetTotalCardsToReceive(totalCardsInChest);
        app.hudManager.popUpsHandler.chestPopUp.SetTotalCardsToReceive(totalCardsInChest);
        
        // The "get.chest.content" case above hands these cards to the chest popup.
        app.InGamePlayNotify("get.chest.content", null, cards);

    }

    /// <summary>
    /// userResources must contain a Spins entry, or the lookup below throws KeyNotFoundException.
    /// </summary>
    private void OpenChestCallback(Dictionary<DBData.UserResources, double> userResources)
    {
        InventoryManager.instance.UpdateAllLocalResources(userResources, false);
        // The cast truncates the double, so 4.9 spins becomes 4.
        app.model.RouletteModel.spinsLeft = (int)userResources[DBData.UserResources.Spins];
        if (app.hudManager.treasureHUDHandler.isActiveAndEnabled) app.hudManager.treasureHUDHandler.UpdateAllTexts();
        app.view.rouletteView.UpdateSpinsValueHUD();
        app.hudManager.upperHUDHandler.UpdateMainTexts(0d, 0d);
        // When the chest was opened from the mystery screen, the player is moved on to the next
        // island after the refresh.
        if (app.hudManager.popUpsHandler.chestPopUp.isMysteryScreen) {
            app.InGamePlayNotify("go.next.island", null, new object[0]);
        }
    }

    #region Utils
    
    /// <summary>
    /// Returns false when the condition fails or this grant is already recorded. Otherwise it reads
    /// the configured rarity and card name, swaps the card if the rarity string names a CardRarity,
    /// and returns true. It still returns true when the name does not match, and then nothing
    /// changes.
    /// </summary>
    public bool CheckSingleTimeChest(DBData.SingleTimeChest singleChestKey, bool condition, ref Dictionary<CardRarity, List<Card>> _wonCards)
    {
        if (!condition || app.model.UserModel.SingleTimeChests.Contains(singleChestKey))
            return false;
        
        string strCardRarity = app.serverJsonManager.GetDicionaryOfJSONObject("Single_Time_Chest")[singleChestKey.ToString()].GetField("cardType").str;
        string cardName = app.serverJsonManager.GetDicionaryOfJSONObject("Single_Time_Chest")[singleChestKey.ToString()].GetField("cardKey").str;
        
        if (Enum.IsDefined(typeof(CardRarity), strCardRarity))
        {
            SwitchOneCardCardTo((CardRarity)Enum.Parse(typeof(CardRarity), strCardRarity), cardName, ref _wonCards);
            // The grant is added to the local SingleTimeChests set only inside the server update's
            // callback.
            UserDB.UpdateSingleTimeChest(singleChestKey, () =>
            {
                app.model.UserModel.SingleTimeChests.Add(singleChestKey);
            });
        }
        return true;
    }

    /// <summary>
    /// Removes the first card of the highest rarity present at or below the target, using the
    /// enum's numeric order, then adds the named card under the target rarity. For example, if the
    /// target has value 2 and only rarity 0 is present, the card taken comes from rarity 0. Any
    /// rarity present is expected to have a non-empty list.
    /// </summary>
    public void SwitchOneCardCardTo(CardRarity cardRarity, string cardName, ref Dictionary<CardRarity, List<Card>> _wonCards)
    {
        for (int i = (int)cardRarity; i >= 0; i--)
        {
            if (_wonCards.ContainsKey((CardRarity)i))
            {
                _wonCards[(CardRarity)i].RemoveAt(0);
                break;
            }
        }

        if (!_wonCards.ContainsKey(cardRarity)) _wonCards.Add(cardRarity, new List<Card>());
        _wonCards[cardRarity].Add(CardUtils.GetSingleCard(cardRarity, cardName));
    }

    /// <summary>
    /// Sums card.value for each resource across all rarities. For example, two Cash cards worth 100
    /// and 50 give Cash = 150.
    /// </summary>
    public Dictionary<DBData.UserResources, double> GetResourcesFromCards(Dictionary<CardRarity, List<Card>> cards)
    {
        Dictionary<DBData.UserResources, double> res = new Dictionary<DBData.UserResources, double>();
        foreach (CardRarity rarity in cards.Keys)
            for (int i = 0; i < cards[rarity].Count; i++)
            {
                var resource = cards[rarity][i].GetResource();
                if (!res.ContainsKey(resource)) res[resource] = 0;
                res[resource] += cards[rarity][i].value;
            }
        return res;
    }

    #endregion

    #endregion    

    #region FundsManagement

    /// <summary>
    /// Worked example: ChestIndexValue 1000, IndexIncreasePerIsland 200 and island 3 give a
    /// threshold of 1600. A MoneySpent of 3500 then wins 2 chests and keeps 300 for the next round.
    /// </summary>
    private void CheckFunds(object[] data)
    {
        // Spending is ignored while the game status is below InGame.
        if (app.gameStatus < GameStatus.InGame)
            return;
        
        // data[0] must be a boxed double.
        app.model.TreasuresModel.MoneySpent += (double)data[0];
        double moneySpentThreshold = app.model.TreasuresModel.ChestIndexValue + app.model.TreasuresModel.IndexIncreasePerIsland * app.model.IslandsModel.PlayerIsland.IslandNumber;
        if (app.model.TreasuresModel.MoneySpent >= moneySpentThreshold)
        {
            int chestsWonCount = Mathf.FloorToInt((float)app.model.TreasuresModel.MoneySpent / (float)moneySpentThreshold);
            double moneyKept = app.model.TreasuresModel.MoneySpent - chestsWonCount * moneySpentThreshold;

            List<IChest> _chestsWon = new List<IChest>();
            int cycleIndex = app.model.TreasuresModel.CurrentChestIndex;

            for (int i = 0; i < chestsWonCount; i++)
            {
                // The index is incremented before use, so the first chest is the entry after
                // CurrentChestIndex. With 5 entries and a current index of 4, the chests come from
                // 0 and then 1, and 1 is saved.
                cycleIndex++;
                if (cycleIndex >= app.model.TreasuresModel.ChestDropCycle.Count)
                    cycleIndex = 0;
                _chestsWon.Add(new RegularChest(app.model.TreasuresModel.ChestDropCycle[cycleIndex]));
            }

            // The model's spend and index update only in this callback, but "win.chest" is raised
            // right away without waiting for it.
            UserDB.UpdateRegularChests(moneyKept, _chestsWon, cycleIndex, (treasures =>
            {
                app.model.TreasuresModel.LoadModel(treasures);
                for (int i = 0; i < _chestsWon.Count; i++)
                {
                    app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Any, _chestsWon[i].chestType + "Chest");
                    app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Any, "Chest");
                }
            }));
            app.InGamePlayNotify("win.chest", null, _chestsWon);
        }else
        {
            // An optional second payload entry asks for the model's island-complete sequence to
            // start. This happens only when no chest was won.
            if (data.Length > 1 && (MethodSequencer)data[1] != null)
                app.model.IslandsModel.IslandCompletedMS.StartSequence(this);
        }
    }

    /// <summary>
    /// Does nothing when no island-complete sequence is set.
    /// </summary>
    public void CheckForIslandComplete()
    {
        if (app.model.IslandsModel.IslandCompletedMS != null)
            app.model.IslandsModel.IslandCompletedMS.StartSequence(this);
    }
    #endregion


    #region Config

    /// <summary>
    /// Replaces the drop cycle and loot tables on each call. Drop-cycle integers are cast straight
    /// to Chest values.
    /// </summary>
    private void ConfigJsonReady(JSONManager JSONManager)
    {
        List<int> dropCycle = JSONManager.GetIntList("Chest_DropCycle");
        app.model.TreasuresModel.ChestDropCycle = new List<Chest>();
        int n = dropCycle.Count;
        for(int i=0; i<n;i++)
        {
            app.model.TreasuresModel.ChestDropCycle.Add((Chest)dropCycle[i]);
        }
        app.model.TreasuresModel.MaxKeysToClaimBase = JSONManager.GetIntField("Key_MaxToClaim_Base");
        app.model.TreasuresModel.SecondsToCraftKey = JSONManager.GetDoubleField("Key_SecondsToCraft");
        app.model.TreasuresModel.ChestIndexValue = JSONManager.GetDoubleField("Chest_IndexValue");
        app.model.TreasuresModel.ChestLoot = new Dictionary<Chest, List<Dictionary<string, float>>>();
        foreach (Chest chest in Enum.GetValues(typeof(Chest))){
            string lootJsonTag = "Chest_Loot_" + chest ;
            // A chest type with no "Chest_Loot_<name>" field gets no ChestLoot entry. Each loot
            // entry maps a rarity name to its float weight.
            if (JSONManager.HasField(lootJsonTag))
            {
                List<JSONObject> chestlootJsonObjectsList = JSONManager.GetJSONObject(lootJsonTag).list;
                app.model.TreasuresModel.ChestLoot[chest] = new List<Dictionary<string, float>>();
                for (int i = 0; i < chestlootJsonObjectsList.Count; i++){
                    Dictionary<string, float> globalCardsDic = new Dictionary<string, float>();
                    for (int j = 0; j < chestlootJsonObjectsList[i].Count; j++){
                        string chestRarity = chestlootJsonObjectsList[i].keys[j];
                        globalCardsDic.Add(chestRarity, chestlootJsonObjectsList[i].GetField(chestRarity).f);
                    }
                    app.model.TreasuresModel.ChestLoot[chest].Add(globalCardsDic);
                }
            }
        };
        app.model.TreasuresModel.IndexIncreasePerIsland = JSONManager.GetDoubleField("Chest_IndexIncreasePerIsland");
    }

    #endregion
    
    #region Key FUNCTIONS

    /// <summary>
    /// Each key is parented to the claim button at local zero, and its movement coroutine is
    /// tracked in keysRoutine.
    /// </summary>
    private void InstantiateKey()
    {
        KeyMovementBehaviour key = (UnityEngine.Object.Instantiate(
            app.inGameObjectReferences.key, app.hudManager.treasureHUDHandler.keyClaimButton, false));
        key.transform.localPosition = Vector3.zero;
        keysRoutine.Add(key.StartCoroutine());
    }
    
    /// <summary>
    /// KeysAvailable is read before the keys move to the wallet. At most two keys are animated, the
    /// second one second later, whatever the count. The notification and the timer are refreshed
    /// even when no key was available.
    /// </summary>
    private void CollectKey(){
		if(app.model.TreasuresModel.KeysAvailable > 0)
        {
            this.ExecuteDelayed(InstantiateKey);
            InstantiateKeyCollectFX();
            SoundManager.instance.PlaySoundEffect("Play_Claim_Key");
            if (app.model.TreasuresModel.KeysAvailable > 1)
            {
                Action instantiate = () =>
                {
                    InstantiateKey();
                    SoundManager.instance.PlaySoundEffect("Play_Claim_Key");
                };
                keysRoutine.Add(this.ExecuteDelayed(instantiate, 1f));
            }
            app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.DismissKeyButton();
            TreasuresUtils.TransferKeysFromCollectionToWallet();
        }
        CheckIfCanShowNotification();
        Debug.LogWarning("Collectkey");
        SetupKeyTimer();
    }

    /// <summary>
    /// Stops every tracked coroutine, then empties the list.
    /// </summary>
    public void DestroyKeysRoutines(){
        for (int i = 0; i < keysRoutine.Count; i++)
        {
            StopCoroutine(keysRoutine[i]);
            keysRoutine[i] = null;
        }
        keysRoutine.Clear();
    }
    
    /// <summary>
    /// Re-arms the key timer each time the app regains focus.
    /// </summary>
    void OnApplicationFocus(bool focused) {
        if (focused) {
            SetupKeyTimer();
        }
    }

    /// <summary>
    /// Runs the timer only while SecondsToKey is below TotalSecondsLimit. Each tick adds
    /// elapsedTime to SecondsToKey. HUD work happens only while the treasure HUD is active, but the
    /// limit check at the end runs on every tick.
    /// </summary>
    void SetupKeyTimer()
    {
        var timeRemaining = app.model.TreasuresModel.TotalSecondsLimit - app.model.TreasuresModel.SecondsToKey;
        if (timeRemaining > 0d)
        {
            app.hudManager.treasureHUDHandler.ShowTimer();
            keyCounter.StartTimer(1, elapsedTime =>
             {
                 app.model.TreasuresModel.SecondsToKey += elapsedTime;
                 if (app.hudManager.treasureHUDHandler.isActiveAndEnabled)
                 {
                     app.hudManager.treasureHUDHandler.UpdateKeyTimerText();
                     app.hudManager.treasureHUDHandler.UpdateKeyToClaimCountText();
                     
                     if(app.model.TreasuresModel.SecondsToKey >= app.model.TreasuresModel.SecondsToCraftKey)
                        app.hudManager.treasureHUDHandler.ActivateClaimKeyButton();
                     else
                        app.hudManager.treasureHUDHandler.DeactivateClaimKeyButton();
                     
                     // Uses the whole seconds of SecondsToKey. With a TotalSecondsLimit of 7200,
                     // the last-key turtle plays at 7199 and the halfway one at 3599.
                     if(app.model.TreasuresModel.TotalSecondsLimit - 1d - (int)app.model.TreasuresModel.SecondsToKey == 0d && app.hudManager.treasureHUDHandler.isActiveAndEnabled)
                         this.ExecuteDelayed(() => app.hudManager.treasureHUDHandler.PlayTurtleLastKeyDone(), 0.3f);
                     else if(app.model.TreasuresModel.TotalSecondsLimit / 2d - 1d - (int)app.model.TreasuresModel.SecondsToKey == 0d && app.hudManager.treasureHUDHandler.isActiveAndEnabled)
                         this.ExecuteDelayed(() => app.hudManager.treasureHUDHandler.PlayTurtleKeyDone(), 0.3f);
                     CheckIfCanShowNotification();
                 }
                 
                 if (app.model.TreasuresModel.SecondsToKey >= app.model.TreasuresModel.TotalSecondsLimit)
                     app.model.TreasuresModel.isLimitTimePassed = true;
             });
        }else
        {
            // Already at or past the limit, so no timer is started and the limit is marked as
            // reached.
            CheckIfCanShowNotification();
            app.model.TreasuresModel.isLimitTimePassed = true;
        }
    }

    /// <summary>
    /// Shows the key button when at least one key is available, and always asks for the generic
    /// notification icon to be refreshed afterwards.
    /// </summary>
    void CheckIfCanShowNotification()
    {
        if (app.model.TreasuresModel.KeysAvailable >= 1)
        {
            app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.ShowKeyButton();
            // The Keys notification slot follows whether at least one key can be claimed.
            app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.Keys] = true;
        }
        else
        {
            app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.Keys] = false;
        }
        app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.TryToShowGenericNotificationIcon();
    }
    #endregion
}
