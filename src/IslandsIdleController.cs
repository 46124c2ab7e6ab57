/*
 * Runs the idle economy of finished islands: workers hired per island generate coins into a capped
 * piggy bank that the player collects as cash. Game events arrive as string actions in
 * OnInGamePlayNotification. Several handlers re-notify the app so that work chains across them;
 * collecting runs CollectPiggyBank, GetValueServer, UpdateValueFromServer,
 * UpdateValueFromServerIsReady, then SetValueServer. Shared state lives in
 * app.model.IslandsIdleModel, which is refreshed from UserDB, while a TimerRoutine tops up the
 * bank locally between fetches. Hiring a worker updates the model and HUD first and then confirms
 * through UserDB.PurchaseWorker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IslandsIdleController : InGamePlayNotifiable
{
	// Used to set the order of execution of this controller between the InGamePlayController's controllers
	public int controllerPriorityOrder;
	public List<InGamePlayNotifiable> inGameplayControllers = new List<InGamePlayNotifiable>();
    private TimerRoutine _AddCoinToPiggyBankVar;

    /*****************************
     * Functional methods
     *****************************/    

    private TimerRoutine AddCoinToPiggyBankVar {

        // Creates the TimerRoutine component on this GameObject on first access and returns that
        // same one afterwards, so every SetupBankTimer call works on one component instead of
        // adding another.
        get {

            if (_AddCoinToPiggyBankVar == null) {

                _AddCoinToPiggyBankVar = gameObject.AddComponent<TimerRoutine>();

            }

            // Return
            return _AddCoinToPiggyBankVar;

        }

    } // End of property

    

    /*****************************
     * Controller methods
     *****************************/

    // When the instance of the controller is instantiated
    public override void MVCStart()
    {
		// Sets structures going to be used during lifetime.
		IslandsIdleUtils.app = app;
    }

    /// <summary>
    /// Dispatches on action strings; data carries optional arguments whose meaning depends on the
    /// action, such as a boxed island index for "try.to.buy.worker" or the "collectingPiggyBank"
    /// tag that travels along the collection chain.
    /// </summary>
    public override void OnInGamePlayNotification (string action, UnityEngine.Object target, params object[] data)
    {
        switch (action) {

        // Called by the application load
        case "start.one":
            // Only zeroes the bank and loads the rate, cost and wallet tables; the amount from the
            // server is filled in by the "get.value.server.island.idle" handler.
            JSONDataReadyFillModel();
        break;

        // Is Called after ready for gameplay
        case "start.two":
            

        break;
        
        // Updates values of the islands idle needed for buy workers, see to the piggy values and update hud
        case "get.value.server.island.idle":
            // A non-empty data array marks a collection; GetValueServer forwards it unchanged to
            // the next two handlers.
            GetValueServer(data);
        break;

        // Updates values of the islands idle needed for buy workers, see to the piggy values and update hud
        case "update.value.from.server.island.idle":
            UpdateValueFromServer(data);
        break;

        case "update.value.from.server.island.idle.is.ready":
            UpdateValueFromServerIsReady(data);
        break;

        // Sets values of the islands idle needed for buy workers, see to the piggy values and update hud
        case "set.value.server.island.idle":
            SetValueServer();
        break;

        case "try.to.buy.worker":
            // data[0] must be a boxed int island index; any other type throws InvalidCastException
            // on unboxing.
            TryToBuyWorker((int)data[0]);
        break;

        case "worker.bought":
            // Updates sidebar texts
            app.hudManager.screenNavigationHandler.workersHUDHandler.WorkerBought();
            app.hudManager.screenNavigationHandler.workersHUDHandler.SetPiggyDailyTotalValueText();
        break;
        
        // Should be called directly from the feather bonus to avoid the loading of the idle feather 
        // before the app and islands controller are finished loading
        case "collect.piggy.bank":
            CollectPiggyBank();
        break;

        // Should be called when the coins on the bank rich the maximum value
        case "create.idle.notification":
            // Activates the icon and raises the IdleBank flag before asking the HUD to refresh the
            // generic notification icon; CollectPiggyBank and SetupBankTimer lower both again.
            app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.m_idleNotificationIcon.Activate();
            app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.IdleBank] = true;
            app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.TryToShowGenericNotificationIcon();
        break;

		case "end.one":

		break;
        
		case "end.two":

		break;

		default:

		break;

        } // End of switch
    } // End of method

    /// <summary>
    /// Last link of the collection chain: only the "collectingPiggyBank" tag credits the bank,
    /// while a plain refresh with empty data leaves the updated amount in the model. SetValueServer
    /// reads PiggyBankAmount, so the amount is zeroed only after the set notification is sent.
    /// </summary>
    private void UpdateValueFromServerIsReady(object[] data) {

        if(data.Length > 0) {

            String command = (String)data[0];

            if(command == "collectingPiggyBank") {
                app.InGamePlayNotify("set.value.server.island.idle", null);

                // Reset the variable from the Idle model
                app.model.IslandsIdleModel.PiggyBankAmount = 0;
            }
        }
    }

    /// <summary>
    /// Starts collection by refetching the bank with the "collectingPiggyBank" tag. The credited
    /// amount is therefore the server value plus gold generated since the last interaction, capped
    /// by wallet size, not the locally ticked figure. The idle notification is cleared right away.
    /// </summary>
    private void CollectPiggyBank() {

        // Fills the coin needed for buying worker
        app.InGamePlayNotify("get.value.server.island.idle", null, "collectingPiggyBank");

        // Previous Idle : Stops the notification of the main idle button
        app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.IdleBank] = false;        
        app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.m_idleNotificationIcon.Deactivate();
        app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.TryToShowGenericNotificationIcon();

    }

    /// <summary>
    /// Buys the next worker on the given island with cash, falling back to a contextual offer that
    /// covers the shortfall with gems. The price comes from the current worker count; for example,
    /// 3 workers gives GetWorkerPrice(island, 3). Both values are captured before the asynchronous
    /// callbacks, so the purchase uses them as they were at the start.
    /// </summary>
    private void TryToBuyWorker(int islandNumber) {

        app.hudManager.screenNavigationHandler.workersHUDHandler.idleWorkersHandler.buyWorkersHUDHandler.CloseBuyWorkersPanel();

        var _islandCurrentNumberOfWorkers = app.model.IslandsIdleModel.WorkersPerIslands [islandNumber];
        var _nextWorkerPrice = app.model.IslandsIdleModel.GetWorkerPrice(islandNumber, _islandCurrentNumberOfWorkers);

        ShopController.CheckIfWillWinChests(_nextWorkerPrice);

        InventoryManager.instance.CanBuy(DBData.UserResources.Cash, _nextWorkerPrice, this.addAction((bool canBuy) =>
        {
            if (canBuy)
            {
                // With enough cash the full price is paid in cash, so price and fullPrice are
                // equal and gemsPrice is 0.
                ExecuteBuyWorker(_islandCurrentNumberOfWorkers, islandNumber, _nextWorkerPrice, _nextWorkerPrice, 0);
                app.controller.questController.EventProgress(QuestType.BuyWorkerAction, QuestSources.Any, "Any", 1);
            }
            else
            {
                InventoryManager.instance.GetResource(DBData.UserResources.Cash, (cash) =>
                {
                    // The shortfall is what the offer covers; for example, a 500 price with 320
                    // cash gives 180. If the offer is accepted, all 320 cash is spent as price and
                    // gemsPrice pays the rest.
                    var _coins = _nextWorkerPrice - cash;
                    // When the offer popup closes, gestures are disabled through the interaction
                    // manager.
                    app.hudManager.popUpsHandler.contextualOfferPopup.OnPopupClosedEvent += () =>
                    {
                        app.hudManager.interactionManager.DisableGestures();
                    };
                    app.hudManager.popUpsHandler.contextualOfferPopup.Open(_coins, DBData.UserResources.Cash, this.addAction<int>((gemsPrice) =>
                    {
                        ExecuteBuyWorker(_islandCurrentNumberOfWorkers, islandNumber, cash, _nextWorkerPrice, gemsPrice);
                    }));
                }, true);
            }
        }));
    }

    /// <summary>
    /// Applies the purchase locally before the server answers: worker count, UpdatedIsland, a new
    /// bank timer, sound, cash deduction and HUD refresh. price is the cash spent and fullPrice the
    /// worker's cost; they differ only on the gem path. The UserDB.PurchaseWorker callback then
    /// replaces local resources and treasures with the server's, advances quests and logs
    /// analytics.
    /// </summary>
    private void ExecuteBuyWorker(int islandCurrentNumberOfWorkers, int islandNumber, double price, double fullPrice, int gemsPrice)
    {
        app.model.IslandsIdleModel.WorkersPerIslands[islandNumber] = islandCurrentNumberOfWorkers + 1;
        app.model.IslandsIdleModel.UpdatedIsland = islandNumber;
        // Called after the count is raised, so the new timer uses the rate computed with the added
        // worker.
        SetupBankTimer();

        SoundManager.instance.PlaySoundEffect("Play_HireWorker");

        // Deducts price, the cash part only, from the local cash balance.
        InventoryManager.instance.UpdateLocalResource(DBData.UserResources.Cash, -price, false, true);

        app.InGamePlayNotify("worker.bought", null);

        UserDB.PurchaseWorker(
            islandNumber, price,
            (userResources, completedIslands, treasures, analytics) =>
            {
                InventoryManager.instance.UpdateAllLocalResources(userResources);
                InventoryManager.instance.UpdateLocalTreasure(treasures);

                app.controller.questController.EventProgress(QuestType.SpendResource, QuestSources.Idle, DBData.UserResources.Cash.ToString(), (int)price);
                app.controller.questController.EventProgress(QuestType.SpendResource, QuestSources.Any, "Any", (int)price);

                // "remove.funds" receives the full cost, including any part bought with gems. A
                // LastInteraction earlier than the year 2000 is treated as never set, and in that
                // case the server bank is zeroed.
                app.InGamePlayNotify("remove.funds", null, fullPrice);

                // If timer is empty, update server
                if (app.model.IslandsIdleModel.LastInteraction < new DateTime(2000, 1, 1))
                    SetWorkersServer();

                // Sets UpdatedIsland back to -1 once the server has answered the purchase.
                UpdateCompletedIslandsWorkers();

                // Fills the UserModel Analytics
                app.model.UserModel.Analytics = analytics;

                #region Analytics
                {
                    // The key names the island and the new count; for example, island 2 going from
                    // 3 to 4 workers gives "BuyWorker_2-4". Worker_Number below logs the count
                    // before purchase, which is 3.
                    var analyticsWorkerKey = string.Format("BuyWorker_{0}-{1}", islandNumber, app.model.IslandsIdleModel.WorkersPerIslands[islandNumber]);
                    // Gem-assisted purchases also log a PremiumSpend event that lists every wallet
                    // resource above zero.
                    if (gemsPrice > 0)
                    {
                        InventoryManager.instance.GetResources(
                            (usrResources) =>
                            {
                                var parameters = new List<Firebase.Analytics.Parameter>();
                                parameters.Add(new Firebase.Analytics.Parameter("item", analyticsWorkerKey));
                                parameters.Add(new Firebase.Analytics.Parameter("spend_amount", gemsPrice));
                                foreach (var key in usrResources.Keys)
                                    if (usrResources[key] > 0)
                                        parameters.Add(new Firebase.Analytics.Parameter("wallet_" + key.ToString(), usrResources[key]));

                                Firebase.Analytics.FirebaseAnalytics.LogEvent("PremiumSpend", parameters.ToArray());
                            }, true, true);
                    }

                    if (price > 0)
                    {
                        Firebase.Analytics.FirebaseAnalytics.LogEvent(
                            Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
                            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
                            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, price),
                            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, analyticsWorkerKey));
                    }

                    // Custom Firebase Event
                    var eventName = "Buy_Worker";
                    var parametersStrings = new Dictionary<string, string>();
                    parametersStrings.Add("Purchases_Total", analytics.PurchasesTotal.ToString());
                    parametersStrings.Add("Resource", gemsPrice > 0 ? "Gems" : "Cash");
                    parametersStrings.Add("Resource_Value", (gemsPrice > 0 ? gemsPrice : price).ToString());
                    // The wallet value comes from the resources the server returned with the
                    // purchase, gems or cash to match the resource spent.
                    parametersStrings.Add("Resource_Value_Wallet", (gemsPrice > 0 ? userResources[DBData.UserResources.Gems] : userResources[DBData.UserResources.Cash]).ToString());
                    parametersStrings.Add("Worker_Island", islandNumber.ToString());
                    parametersStrings.Add("Worker_Number", islandCurrentNumberOfWorkers.ToString());
                    parametersStrings.Add("Worker_Total", TotalWorkersBought().ToString());
                    AnalyticsPlugin.LogEvent(eventName, parametersStrings);

                    // Resource_Spend is logged once; the gem branch is taken over the cash branch
                    // when both prices are positive.
                    if (gemsPrice > 0)
                    {
                        eventName = "Resource_Spend";
                        parametersStrings = new Dictionary<string, string>();
                        parametersStrings.Add("Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString());
                        parametersStrings.Add("Wallet_Shields", userResources[DBData.UserResources.Shields].ToString());
                        parametersStrings.Add("Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString());
                        parametersStrings.Add("Resource", DBData.UserResources.Gems.ToString());
                        parametersStrings.Add("Resource_Value", gemsPrice.ToString());
                        parametersStrings.Add("Item", analyticsWorkerKey);
                        parametersStrings.Add("Resource_Purchased", DBData.UserResources.Cash.ToString());
                        // The cash covered by gems; for example, 500 - 320 = 180.
                        parametersStrings.Add("Resource_Purchased_Value", (fullPrice - price).ToString());
                        AnalyticsPlugin.LogEvent(eventName, parametersStrings);
                    }
                    else if (price > 0)
                    {
                        eventName = "Resource_Spend";
                        parametersStrings = new Dictionary<string, string>();
                        parametersStrings.Add("Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString());
                        parametersStrings.Add("Wallet_Shields", userResources[DBData.UserResources.Shields].ToString());
                        parametersStrings.Add("Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString());
                        parametersStrings.Add("Resource", DBData.UserResources.Keys.ToString());
                        parametersStrings.Add("Resource_Value", price.ToString());
                        parametersStrings.Add("Item", "null");
                        parametersStrings.Add("Resource_Purchased", analyticsWorkerKey);
                        parametersStrings.Add("Resource_Purchased_Value", price.ToString());
                        AnalyticsPlugin.LogEvent(eventName, parametersStrings);
                    }
                }
                #endregion

            }, 
            null);
    }

    /// <summary>
    /// Credits the current PiggyBankAmount as cash and reports it to quests, to server analytics
    /// and to both analytics services. It then zeroes the bank on the server; the local amount is
    /// zeroed by UpdateValueFromServerIsReady.
    /// </summary>
    private void SetValueServer() {

        // Get the rounded piggy bank amount
        long roundedPiggyBankValue = (long) app.model.IslandsIdleModel.PiggyBankAmount;

        //Quests
        app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Idle, DBData.UserResources.Cash.ToString(), (int)roundedPiggyBankValue);

        //Add funds.
        InventoryManager.instance.AddResource(DBData.UserResources.Cash, roundedPiggyBankValue,
             this.addAction(() =>
             {
                 // Once the cash is added, the upper HUD texts are refreshed through
                 // ExecuteDelayed, with 1f as its delay argument.
                 this.ExecuteDelayed<double, double>(app.hudManager.upperHUDHandler.UpdateMainTexts, 0, 0, 1f);
             }), false);

        // Fills the UserModel Analytics
        var parameters = new Dictionary<string, double>();
        // Carries the earned amount as a double for UserDB.SetAnalytics; parameters is sent empty.
        var parametersStrings = new Dictionary<string, double>();

        parametersStrings.Add("EarnedCoinsOnIslandFromBank", (double)roundedPiggyBankValue);
        UserDB.SetAnalytics(
            parameters,
            parametersStrings,
            (analytics) =>
            {
                app.model.UserModel.Analytics = analytics;
            }, null);

        Firebase.Analytics.FirebaseAnalytics.LogEvent(
            Firebase.Analytics.FirebaseAnalytics.EventEarnVirtualCurrency,
            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, roundedPiggyBankValue),
            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, String.Format("Bank")));

        // Custom Firebase Event
        var eventName = "Resource_Earn";
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Resource", DBData.UserResources.Cash.ToString());
        eventParameters.Add("Resource_Value", roundedPiggyBankValue.ToString());
        eventParameters.Add("Source", "Idle");
        AnalyticsPlugin.LogEvent(eventName, eventParameters);

        // Update server
        // Reset the variable from the Idle model
        UserDB.UpdateWorkersBank(0, null);
    }

    /// <summary>
    /// Zeroes only the server-side bank amount and leaves the local model untouched.
    /// </summary>
    private void SetWorkersServer() {
        // Reset the variable from the Idle model
        UserDB.UpdateWorkersBank(0, null);
    }

    /// <summary>
    /// ExecuteBuyWorker sets UpdatedIsland before the server call, and this clears it in the server
    /// callback.
    /// </summary>
    private void UpdateCompletedIslandsWorkers() {
        // Reset the variable from the Idle model
        app.model.IslandsIdleModel.UpdatedIsland = -1;
    }

    /// <summary>
    /// Adds the gold generated since LastInteraction to the fetched amount and caps it at the
    /// wallet size of the player's current island. For example, 900 fetched plus 300 generated with
    /// a 1000 wallet gives 1000. The collection tag is passed on if present, and the timer is set
    /// up last.
    /// </summary>
    private void UpdateValueFromServer(object[] data) {

        // Update with the gold generated
        app.model.IslandsIdleModel.PiggyBankAmount += IslandsIdleUtils.TotalGoldGeneratedSinceLastInteraction(app.model.IslandsIdleModel.LastInteraction);

        if(app.hudManager.screenNavigationHandler.workersHUDHandler.isRescuing)
            app.hudManager.screenNavigationHandler.workersHUDHandler.ResetAfterRescue();

        long piggyBankMax = app.model.IslandsIdleModel.WalletSizes[app.model.IslandsModel.PlayerIsland.IslandNumber];

        if(app.model.IslandsIdleModel.PiggyBankAmount > piggyBankMax) {
            app.model.IslandsIdleModel.PiggyBankAmount = piggyBankMax;
        }

        // Both branches send the same action and differ only in whether the tag is passed; data[0]
        // must be a string here.
        if(data.Length > 0) {
            app.InGamePlayNotify("update.value.from.server.island.idle.is.ready", null, (String) data[0]);
        } else if (data.Length == 0) {
            app.InGamePlayNotify("update.value.from.server.island.idle.is.ready", null);
        }
        
        SetupBankTimer();
    }

    /// <summary>
    /// Non-empty data means a collection, so the HUD piggy value shows 0 at once, before the server
    /// answers. The callback replaces the bank amount, timestamps and worker counts with the
    /// server's and forwards data unchanged.
    /// </summary>
    private void GetValueServer(object[] data) {
        if(data.Length > 0)
            app.hudManager.screenNavigationHandler.workersHUDHandler.UpdateIdlePiggyValue(0);
        
        UserDB.GetWorkersBank(
            (bank, completedIslands)=>{
                app.model.IslandsIdleModel.PiggyBankAmount = bank.Amount;

                // Convert from milliseconds
                app.model.IslandsIdleModel.LastInteraction = DBData.DBUtils.DateTimeFromMilliseconds(bank.LastInteraction);
                app.model.IslandsIdleModel.CurrentDate = DBData.DBUtils.DateTimeFromMilliseconds(bank.CurrentDate);

                // The list is rebuilt from the fetched islands, as at boot, so it keeps one entry
                // per finished island.
                app.model.IslandsIdleModel.WorkersPerIslands.Clear();
                foreach (var island in completedIslands)
                {
                    // Insert needs each island.Id to be at most the number of entries already
                    // inserted, otherwise it throws ArgumentOutOfRangeException.
                    app.model.IslandsIdleModel.WorkersPerIslands.Insert(island.Id, island.Workers);
                }

                app.InGamePlayNotify("update.value.from.server.island.idle", null, data);
            }, 
            null);
    }

    /// <summary>
    /// Runs on "start.one"; WalletSizes, loaded here, is indexed by island number in every cap
    /// check.
    /// </summary>
    private void JSONDataReadyFillModel() {

        app.model.IslandsIdleModel.PiggyBankAmount = 0;

        app.model.IslandsIdleModel.InitialWorkerRates = app.serverJsonManager.GetIntList("Idle_InitialWorkerRate");
        app.model.IslandsIdleModel.IncreaseWorkerRates = app.serverJsonManager.GetIntList("Idle_IncreaseWorkerRate");
        app.model.IslandsIdleModel.RateToCostMultipliers = app.serverJsonManager.GetFloatList("Idle_RateToCostMultiplier");
        app.model.IslandsIdleModel.WalletSizes = app.serverJsonManager.GetIntList("Idle_WalletSize");
    }

    /// <summary>
    /// Restarts bank filling and clears the IdleBank notification. It passes 1/rate to StartTimer;
    /// for example, 4 coins per second gives 0.25. Each tick adds floor(rate × elapsed) to
    /// PiggyBankAmountUpdateHUD, so 4 × 0.25 adds 1 while 4 × 0.2 = 0.8 adds 0, and the result is
    /// clamped to the wallet size. At or over the cap, the idle notification is raised if the bank
    /// holds anything and the timer stops.
    /// </summary>
    private void SetupBankTimer() {
        float _ratePerSecond = Convert.ToSingle(IslandsIdleUtils.GetTotalGoldGeneratedPerSecond());
        // Captured by the callback and recomputed on each tick, not accumulated.
        float _coinsEarned = 0;

        app.model.InGameplayModel.canNotify [(int)EGameplayNotifications.IdleBank] = false;
        app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.m_idleNotificationIcon.Deactivate();

        AddCoinToPiggyBankVar.StartTimer(1f/_ratePerSecond, (elapsedTime) => {

            if(app.model.IslandsIdleModel.PiggyBankAmount < app.model.IslandsIdleModel.WalletSizes[app.model.IslandsModel.PlayerIsland.IslandNumber]) {

                _coinsEarned = _ratePerSecond * elapsedTime;
                app.model.IslandsIdleModel.PiggyBankAmountUpdateHUD += Mathf.FloorToInt(_coinsEarned);

                if(app.model.IslandsIdleModel.PiggyBankAmount > app.model.IslandsIdleModel.WalletSizes[app.model.IslandsModel.PlayerIsland.IslandNumber]) {
                    app.model.IslandsIdleModel.PiggyBankAmountUpdateHUD = app.model.IslandsIdleModel.WalletSizes[app.model.IslandsModel.PlayerIsland.IslandNumber];
                }

            } else {

                if(app.model.IslandsIdleModel.PiggyBankAmount > 0) {
                    app.InGamePlayNotify("create.idle.notification", null);
                }
                
                AddCoinToPiggyBankVar.StopTimer();
            }
        });
    }

    /// <summary>
    /// Sums the worker counts across all islands; used as Worker_Total in the Buy_Worker event.
    /// </summary>
    private int TotalWorkersBought() {
        var totalWorkers = 0;
        for (int i = 0; i < app.model.IslandsIdleModel.WorkersPerIslands.Count; i++)
            totalWorkers += app.model.IslandsIdleModel.WorkersPerIslands[i];
        return totalWorkers;
    }
}
