using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that keeps a local copy of the user's resources. Every server callback replaces that
/// copy with the dictionary the server returns.
/// </summary>
public class InventoryManager : MVCElement
{
    public static InventoryManager instance;
    public double spinsUsed;

    //User local data
    private Dictionary<DBData.UserResources, double> m_userResources;
    private DBData.Treasures m_treasures;

    void Awake()
    {
        // Only the first instance becomes the singleton and survives scene loads. A destroyed
        // instance also tests false here, so a new one can take over.
        if (!instance){
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Retrieves the data from the DB and save it locally
    /// </summary>
    /// <param name="userResources"></param>
    /// <param name="treasures"></param>
    public void PreloadInventory(Dictionary<DBData.UserResources, double> userResources, DBData.Treasures treasures)
    {
        // Keeps the passed dictionary itself, not a copy, so local edits in UpdateLocalResource
        // change the caller's dictionary too.
        m_userResources = userResources;
        m_treasures = treasures;
    }

    /// <summary>
    /// Add a resource with a DisposableAction callback
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="amount"></param>
    /// <param name="resourcesCB"></param>
    /// <param name="ignoreSpinsLeft"></param>
    public void AddResource(DBData.UserResources resource, double amount, DisposableAction resourcesCB, bool ignoreSpinsLeft = false)
    {
        // Wraps the DisposableAction into a System.Action so both overloads share one server path.
        AddResource(resource, amount, () => resourcesCB.Run(), ignoreSpinsLeft);
    }

    /// <summary>
    /// Add a mount to a specific resource
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="amount"></param>
    /// <param name="resourcesCB"></param>
    /// <param name="ignoreSpinsLeft"></param>
    public void AddResource(DBData.UserResources resource, double amount, System.Action resourcesCB = null, bool ignoreSpinsLeft = false)
    {
        // The server applies the delta. The cache is then replaced with the server's dictionary
        // rather than adjusted locally.
        UserDB.UpdateResources(resource, amount, (resources, playerStatus, rouletteInfo) => {
			app.model.UserModel.PlayerStatus = playerStatus;
			app.model.UserModel.RouletteType = rouletteInfo.RouletteType;
            // The int cast truncates the double spin count. Callers pass ignoreSpinsLeft to keep
            // the roulette's own counter.
            if (!ignoreSpinsLeft) {
                app.model.RouletteModel.SpinsLeft = (int)resources[DBData.UserResources.Spins];
            }
            m_userResources = resources;
            // Must run after the cache is replaced, because it reads Cash from m_userResources.
            SetImmunityCashNotification();
            if (resourcesCB != null) { resourcesCB(); }
        });
    }

    /// <summary>
    /// Updates spins left on the roulette
    /// </summary>
    public void UpdateSpinsLeft()
    {
        // Requires m_userResources to be set by PreloadInventory or a fetch first. A missing Spins
        // key leaves SpinsLeft unchanged.
        if (m_userResources.ContainsKey(DBData.UserResources.Spins))
        {
            app.model.RouletteModel.SpinsLeft = (int)m_userResources[DBData.UserResources.Spins];
        }
    }

    /// <summary>
    /// Set a resource with a DispobsableAction callback
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="amount"></param>
    /// <param name="resourcesCB"></param>
    public void SetResource(DBData.UserResources resource, double amount, DisposableAction resourcesCB = null)
    {
        UserDB.SetResource(resource, amount, (resources) => {
            // Unlike AddResource, this always overwrites SpinsLeft. The indexer throws if the
            // returned dictionary has no Spins key.
            app.model.RouletteModel.SpinsLeft = (int)resources[DBData.UserResources.Spins];
            m_userResources = resources;
            SetImmunityCashNotification();
            if (resourcesCB != null) { resourcesCB.Run(); }
        });
    }

    /// <summary>
    /// Remove a resource with a DisposableAction callback
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="amount"></param>
    /// <param name="resourcesCB"></param>
    /// <param name="errorCB"></param>
    /// <param name="updateUI"></param>
    public void RemoveResource(DBData.UserResources resource, double amount, DisposableAction<Dictionary<DBData.UserResources, double>> resourcesCB = null, System.Action<string> errorCB = null, bool updateUI = false)
    {
        // Removal is an UpdateResources call with the negated amount. Server failures go to
        // errorCB.
        UserDB.UpdateResources(resource, -amount, (resources, playerStatus, rouletteInfo) => {
			app.model.UserModel.PlayerStatus = playerStatus;
			app.model.UserModel.RouletteType = rouletteInfo.RouletteType;
            // The roulette type returned may change, so slice chances are refilled once the game
            // status has reached Roulette.
            if (app.gameStatus >= GameStatus.Roulette) {
                app.model.RouletteModel.FillRouletteSliceChances(app.model.UserModel.RouletteType);
            }
			m_userResources = resources;
            SetImmunityCashNotification();
            if (resourcesCB != null) { resourcesCB.Run(resources); }
            if (updateUI) { app.hudManager.upperHUDHandler.UpdateMainTexts(); }
        }, errorCB);
    }

    /// <summary>
    /// Get user resources with an system Action
    /// </summary>
    /// <param name="resourcesCB"></param>
    /// <param name="cashed"></param>
    /// <param name="updateUI"></param>
    public void GetResources(System.Action<Dictionary<DBData.UserResources, double>> resourcesCB, bool cashed = false, bool updateUI = true)
    {
        // The cached path hands back the same dictionary instance synchronously and skips the HUD
        // refresh whatever updateUI says. A null cache falls through to a server fetch.
        if (cashed && m_userResources != null) { resourcesCB(m_userResources); }
        else
        {
            UserDB.GetResources((userResources) => {
                m_userResources = userResources;
                SetImmunityCashNotification();
                resourcesCB(m_userResources);
                if (updateUI) { app.hudManager.upperHUDHandler.UpdateMainTexts(); }
            });
        }
    }

    /// <summary>
    /// Get user resources with a DisposableAction
    /// </summary>
    /// <param name="resourcesCB"></param>
    /// <param name="cashed"></param>
    /// <param name="updateUI"></param>
    public void GetResources(DisposableAction<Dictionary<DBData.UserResources, double>> resourcesCB, bool cashed = false, bool updateUI = true)
    {
        GetResources((usrResources) => resourcesCB.Run(usrResources), cashed, updateUI);
    }

    /// <summary>
    /// Get a single resource with a system Action
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="resourcesCB"></param>
    /// <param name="cashed"></param>
    public void GetResource(DBData.UserResources resource, System.Action<double> resourcesCB, bool cashed = false) {
        GetResource(resource, this.addAction<double>((rsr) => resourcesCB(rsr)), cashed);
    }

    /// <summary>
    /// Get a single resource with a DisposableAction
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="resourcesCB"></param>
    /// <param name="cashed"></param>
    public void GetResource(DBData.UserResources resource, DisposableAction<double> resourcesCB, bool cashed = false)
    {
        // Reading the cache throws if the resource key is absent. The server path always refreshes
        // the HUD, unlike GetResources.
        if (cashed && m_userResources != null) { resourcesCB.Run(m_userResources[resource]); }
        else
        {
            UserDB.GetResources((userResources) => {
                m_userResources = userResources;
                SetImmunityCashNotification();
                resourcesCB.Run(m_userResources[resource]);
                app.hudManager.upperHUDHandler.UpdateMainTexts();
            });
        }
    }

    /// <summary>
    /// Add spins to the user
    /// </summary>
    /// <param name="spins"></param>
    /// <param name="nextSpinEarned"></param>
    /// <param name="spinsCB"></param>
    public void AddSpins(int spins, System.DateTime nextSpinEarned, System.Action<int> spinsCB)
    {
        UserDB.AddSpins(spins, nextSpinEarned, (userResources) => {
            m_userResources = userResources;
            SetImmunityCashNotification();
            // The double spin count is truncated to int for the callback.
            spinsCB((int)m_userResources[DBData.UserResources.Spins]);
        });
    }

    /// <summary>
    /// Update the resource times some amount (multiplier) on server
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="value"></param>
    /// <param name="multiplier"></param>
    /// <param name="successCB"></param>
    /// <param name="error"></param>
    public void UpdateResourceWithSpins(DBData.UserResources resource, double value, int multiplier, DisposableAction<Dictionary<DBData.UserResources, double>> successCB, System.Action<string> error = null)
    {
        UserDB.UpdateResourcesWithSpins(resource, value, multiplier, (userResources, playerStatus, rouletteInfo) => {
			app.model.UserModel.PlayerStatus = playerStatus;
			app.model.UserModel.RouletteType = rouletteInfo.RouletteType;
            if (app.gameStatus >= GameStatus.Roulette)
            {
                app.model.RouletteModel.FillRouletteSliceChances(app.model.UserModel.RouletteType);
            }
            m_userResources = userResources;
            SetImmunityCashNotification();
            // Quest progress fires 2.3 seconds later, while successCB runs at once. It reports the
            // unmultiplied value, truncated to int.
            this.ExecuteDelayed(() => {
                app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Roulette, resource.ToString(), (int)value);
            }, 2.3f);
            successCB.Run(m_userResources);
        }, error);
    }

    /// <summary>
    /// Update local DBData Treasures
    /// </summary>
    /// <param name="treasures"></param>
    public void UpdateLocalTreasure(DBData.Treasures treasures)
    {
        m_treasures = treasures;
    }

    /// <summary>
    /// Update all local resources with a dictionary of resources
    /// </summary>
    /// <param name="userResrouces"></param>
    /// <param name="updateUI"></param>
    public void UpdateAllLocalResources(Dictionary<DBData.UserResources, double> userResrouces, bool updateUI = true)
    {
        m_userResources = userResrouces;
        SetImmunityCashNotification();
        if (updateUI) {
            app.hudManager.upperHUDHandler.UpdateMainTexts();
        }
    }

    /// <summary>
    /// Update a single local resource with an amount (can override or add)
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="amount"></param>
    /// <param name="canOverride"></param>
    /// <param name="updateUI"></param>
    public void UpdateLocalResource(DBData.UserResources resource, double amount, bool canOverride = true, bool updateUI = true)
    {
        // canOverride replaces the value. Otherwise the amount is added, which throws if the key
        // does not exist yet.
        if (canOverride) {
            m_userResources[resource] = amount;
        } else {
            m_userResources[resource] += amount;
        }
        SetImmunityCashNotification();
        if (updateUI) {
            // Refreshes only the gold and shield displays, not the main texts.
            app.hudManager.upperHUDHandler.UpdateGold(0);
            app.hudManager.upperHUDHandler.UpdateShield(false);
        }
    }

    /// <summary>
    /// Check if you can buy a specific resource and price
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="price"></param>
    /// <param name="canBuyCB"></param>
    public void CanBuy(DBData.UserResources resource, double price, DisposableAction<bool> canBuyCB)
    {
        // Uses the cached value when there is one. An amount equal to the price counts as
        // affordable: 100 against a price of 100 gives true.
        GetResource(resource, this.addAction<double>((amount) => {
            if (amount < price) { canBuyCB.Run(false); }
            else { canBuyCB.Run(true); }
        }), true);
    }

    /// <summary>
    /// Consume a single resource and set the user status to a game status type
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="gameStatus"></param>
    /// <param name="consumedCB"></param>
    public void ConsumeResourcesSetStatus(DBData.UserResources resource, GameStatus gameStatus, System.Action<bool, Dictionary<DBData.UserResources, double>> consumedCB)
    {
        UserDB.ConsumeResourcesSetStatus(resource, gameStatus, (success, usrResources) => {
            // The cache is replaced even when success is false.
            m_userResources = usrResources;
            SetImmunityCashNotification();
            consumedCB(success, m_userResources);
        });
    }

    /// <summary>
    /// Given the daily offers menu, buy and add local resources
    /// </summary>
    /// <param name="offerId"></param>
    /// <param name="boughtRsr"></param>
    /// <param name="updateUI"></param>
    /// <param name="userResourcesCB"></param>
    public void BuyDailyOffer(string offerId, Dictionary<DBData.UserResources, double> boughtRsr, bool updateUI, System.Action userResourcesCB)
    {
        UserDB.BuyDailyOffer(offerId, boughtRsr, (usrResources, serverTime) => {
            m_userResources = usrResources;
            SetImmunityCashNotification();
            if (updateUI) {
                app.hudManager.upperHUDHandler.UpdateGold(0);
                app.hudManager.upperHUDHandler.UpdateMainTexts(0);
            }
            // Uses the server's time, not the device clock, as the time of the last purchase.
            app.model.UserModel.DailyOffers.LastTimeDailyRewardBought = serverTime;
            userResourcesCB();
        });
    }

    /// <summary>
    /// Add multiple resources and set them into the user resources
    /// </summary>
    /// <param name="userResrouces"></param>
    /// <param name="updateUI"></param>
    /// <param name="userResourcesCB"></param>
    public void AddResources(Dictionary<DBData.UserResources, double> userResrouces, bool updateUI, System.Action<Dictionary<DBData.UserResources, double>> userResourcesCB)
    {
        UserDB.IncrementUserResources(userResrouces, (usrResources) => {
            m_userResources = usrResources;
            SetImmunityCashNotification();
            if (updateUI) {
                app.hudManager.upperHUDHandler.UpdateGold(0);
                app.hudManager.upperHUDHandler.UpdateMainTexts(0);
            }
            userResourcesCB(usrResources);
        });
    }

    public void CheckSpinsEvent()
    {
        // Incremented before the check, so the first spin counts as 1. Events fire at 20, 35, 50
        // and every multiple of 100 (100, 200, ...).
        spinsUsed++;
        if (spinsUsed > 0)
        {
            if (spinsUsed == 20 || spinsUsed == 35 || spinsUsed == 50 || spinsUsed % 100 == 0)
            {
                // Firebase Event
                Firebase.Analytics.FirebaseAnalytics.LogEvent("SpinsUsed", new Firebase.Analytics.Parameter[] {
                        new Firebase.Analytics.Parameter("Tier", spinsUsed)
                    });
            }
        }
    }

    /// <summary>
    /// Increase the value on some time
    /// </summary>
    /// <param name="textsToUpdate"></param>
    /// <param name="initialValue"></param>
    /// <param name="endValue"></param>
    /// <returns></returns>
    public System.Collections.IEnumerator ValueIncreaser(TMPro.TextMeshProUGUI[] textsToUpdate, double initialValue, double endValue)
    {
        double _intervalValue = endValue - initialValue;
        // Equal start and end values skip the animation and leave the texts as they are.
        if (_intervalValue == 0) { yield break; }

        float _timer = 0;
        // Mathf.Lerp clamps t. A difference of 500 gives 1.5 s, 1000 or more gives 2.5 s, and a
        // negative difference gives 0.5 s.
        double _timeLimit = Mathf.Lerp(0.5f, 2.5f, (float)(_intervalValue / 1000));
        float _increasingValuePerFrame = Mathf.Floor((float)(_intervalValue / (1 / Time.deltaTime)));

        while (_timer < _timeLimit)
        {
            _timer += Time.deltaTime;
            for(int i = 0; i < textsToUpdate.Length; i++) {
                // Mathf.Lerp clamps _timer to 1, so the shown value reaches endValue after one
                // second even when _timeLimit is longer.
                textsToUpdate[i].text = NumberFormatter.ToFormattedString(Mathf.FloorToInt(Mathf.Lerp((float)initialValue, (float)endValue, _timer)));
            }
            yield return null;
        }

        // The final write shows the exact endValue, whatever the last frame displayed.
        for (int i = 0; i < textsToUpdate.Length; i++) {
            textsToUpdate[i].text = NumberFormatter.ToFormattedString(endValue);
        }
    }

    /// <summary>
    /// Set the notification for immunity cash
    /// </summary>
    private void SetImmunityCashNotification()
    {
        // Notification id 2 here and 1 for keys in TreasuresUtils; the ids must stay distinct.
        int id = 2;
        var title = Localization.Instance.GetText("ImmunityCashNotificationTitle");
        var text = Localization.Instance.GetText("ImmunityCashNotificationText");

        // Below the configured minimum cash, any pending reminder is cancelled. Otherwise one is
        // scheduled only if the remaining immunity exceeds the configured minimum time. This needs
        // a Cash key and a set PlayerStatus.
        if (m_userResources[DBData.UserResources.Cash] < app.serverJsonManager.GetIntField("StealImmunityNotifyMinCoins")) {
            LocalNotificationPlugin.CancelNotification(id, text);
        } else {
            var remainingSeconds = (DBData.DBUtils.DateTimeFromMilliseconds(app.model.UserModel.PlayerStatus.Immunity) - System.DateTime.UtcNow).TotalSeconds;
            if (remainingSeconds > app.serverJsonManager.GetIntField("StealImmunityNotifyMinTime")) {
                LocalNotificationPlugin.SetupNotification(id, app.serverJsonManager.GetIntField("StealImmunityNotifyTime"), title, text);
            }
        }
    }
}
