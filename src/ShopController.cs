/*
 * Runs the in-game store. BuyProduct branches on the item kind: purchases through InAppPlugin
 * (IAP), items paid with an in-game resource (IAI), or bundles of either. Each path turns the item
 * into a resource-delta dictionary through a GetResources overload and passes it to AddResource,
 * which applies it through InventoryManager and only then calls the caller's callback. Firebase
 * and AnalyticsPlugin events are logged along the way, several from separate wallet reads that run
 * beside the grant. The controller also animates the HUD coin and gem counters, caches promotions
 * and purchase info on the app model, steps tiered items and accumulates spend toward a chest
 * threshold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Analytics;
using TMPro;

public class ShopController : MVCElement
{
    /// <summary>
    /// Holds the running gem count-up so that a later CountUpGemsCoins can stop it before starting
    /// another one; it is null until the first call.
    /// </summary>
    Coroutine m_textUpgradeRoutineGems = null;
    Coroutine m_textUpgradeRoutineCash = null;

    /// <summary>
    /// CountUpGemsCoins reads each counter's starting value from element 0 of these arrays, so
    /// neither array may be empty.
    /// </summary>
    public TextMeshProUGUI[] m_coinsText;
    public TextMeshProUGUI[] m_gemsText;

    /// <summary>
    /// Reports the outcome through purchasedCB. For IAP items and IAP bundles, the loading popup
    /// stays up until the store answers and, on success, until the grant finishes; a store failure
    /// dismisses it and reports false. IAI items and IAI bundles never call the store and report
    /// true after the grant. An itemKind, or a bundle Kind, that matches no branch never calls
    /// purchasedCB.
    /// </summary>
    public void BuyProduct(ShopData.ItemKind itemKind, string itemId, Action<bool> purchasedCB)
    {
        FirebaseAnalytics.LogEvent("OpenPurchase_" + itemId);

        if (itemKind == ShopData.ItemKind.IAP)
        {
            // The item is loaded before the store call so that the success callback can build the
            // grant from it.
            ShopData.ShopItem shopData = ShopData.ShopItem.LoadItem(itemId);

            app.hudManager.popUpsHandler.storePopup.ShowLoading();

            InAppPlugin.Instance.BuyProduct(itemId, (purchasedId, success) =>
            {
                if (success)
                {
                    FirebaseAnalytics.SetUserProperty("HasMadePurchases", "True");
                    InventoryManager.instance.GetResources(usrResources =>
                    {
                        List<Parameter> eventParams = new List<Parameter>();

                        // Only positive wallet balances become parameters, each named after its
                        // resource enum value.
                        foreach (DBData.UserResources key in usrResources.Keys)
                        {
                            if (usrResources[key] > 0)
                            {
                                eventParams.Add(new Parameter(key.ToString(), usrResources[key]));
                            }
                        }

                        FirebaseAnalytics.LogEvent("SuccessPurchase_" + itemId, eventParams.ToArray());


                    }, true, true);

                    // Sends a PurchasesTotal entry of 1 with an empty country map. The analytics
                    // object returned replaces the cached copy on the user model, and Premium_Buy
                    // is built from that returned object.
                    Dictionary<string, double> analyticsCountry = new Dictionary<string, double>();
                    Dictionary<string, double> analyticsTotal = new Dictionary<string, double>();
                    analyticsTotal.Add("PurchasesTotal", 1);
                    UserDB.SetAnalytics(analyticsCountry, analyticsTotal, (analytics) =>
                    {
                        app.model.UserModel.Analytics = analytics;

                        string eventName = "Premium_Buy";
                        Dictionary<string, string> eventValues = new Dictionary<string, string>();
                        // The completion fraction is scaled to a percentage, e.g. 0.35 is logged
                        // as 35.
                        eventValues.Add("Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100f).ToString());
                        eventValues.Add("Purchases_Total", analytics.PurchasesTotal.ToString());
                        eventValues.Add("Days_Played", analytics.DaysPlayed.ToString());
                        eventValues.Add("Days_Played_Consecutive", analytics.DaysPlayedConsecutive.ToString());
                        eventValues.Add("Sessions_Played", analytics.Session.ToString());
                        eventValues.Add("Item", itemId);
                        AnalyticsPlugin.LogEvent(eventName, eventValues);
                    });
                    // The popup is dismissed and success is reported only after AddResource
                    // finishes applying the grant, not when the store confirms.
                    AddResource(itemId, itemKind, GetResources(shopData), () =>
                    {
                        app.hudManager.popUpsHandler.storePopup.DismissLoading();
                        purchasedCB(true);
                    });
                }
                else
                {
                    app.hudManager.popUpsHandler.storePopup.DismissLoading();
                    purchasedCB(false);
                }
            });
        }
        else if (itemKind == ShopData.ItemKind.IAI)
        {
            // There is no store step: GetResources(ShopItem) enters the price as a negative delta,
            // and it is applied in the same AddResource call as the reward.
            ShopData.ShopItem shopData = ShopData.ShopItem.LoadItem(itemId);

            InventoryManager.instance.GetResources(usrResources =>
            {
                List<Parameter> eventParams = new List<Parameter>();

                foreach (DBData.UserResources key in usrResources.Keys)
                {
                    if (usrResources[key] > 0)
                    {
                        eventParams.Add(new Parameter(key.ToString(), usrResources[key]));
                    }
                }

                FirebaseAnalytics.LogEvent("SuccessPurchase_" + itemId, eventParams.ToArray());

                string eventName = "Resource_Spend";
                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                // Reads the cached analytics on the user model, so they must already be loaded; it
                // also indexes Shields directly, so the wallet must hold that key.
                eventValues.Add("Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString());
                eventValues.Add("Wallet_Shields", usrResources[DBData.UserResources.Shields].ToString());
                eventValues.Add("Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100f).ToString());
                eventValues.Add("Resource", shopData.PriceResource.ToString());
                eventValues.Add("Resource_Value", shopData.Price.ToString());
                eventValues.Add("Item", itemId);
                eventValues.Add("Resource_Purchased", shopData.ValueResource.ToString());
                eventValues.Add("Resource_Purchased_Value", shopData.Value.ToString());
                AnalyticsPlugin.LogEvent(eventName, eventValues);

            }, true, false);

            AddResource(itemId, itemKind, GetResources(shopData), () =>
            {
                purchasedCB(true);
            });

        }
        else if (itemKind == ShopData.ItemKind.BUNDLE)
        {
            ShopData.BundleItem bundleItem = ShopData.BundleItem.Load(itemId);
            // The bundle's own Kind, not itemKind, decides whether it goes through the store or is
            // paid in gems.
            if (bundleItem.Kind == ShopData.ItemKind.IAP)
            {
                app.hudManager.popUpsHandler.storePopup.ShowLoading();
                InAppPlugin.Instance.BuyProduct(bundleItem.Id, (id, success) =>
                {
                    if (success)
                    {
                        // Unlike the single-item IAP path, the grant starts before the analytics
                        // update here; each finishes on its own callback.
                        AddResource(bundleItem.Id, bundleItem.Kind, GetResources(bundleItem), () =>
                        {
                            app.hudManager.popUpsHandler.storePopup.DismissLoading();
                            purchasedCB(true);
                        });

                        Dictionary<string, double> analyticsCountry = new Dictionary<string, double>();
                        Dictionary<string, double> analyticsTotal = new Dictionary<string, double>();
                        analyticsTotal.Add("PurchasesTotal", 1);
                        UserDB.SetAnalytics(analyticsCountry, analyticsTotal, (analytics) =>
                        {
                            app.model.UserModel.Analytics = analytics;

                            string eventName = "Premium_Buy";
                            Dictionary<string, string> eventValues = new Dictionary<string, string>();
                            eventValues.Add("Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100f).ToString());
                            eventValues.Add("Purchases_Total", analytics.PurchasesTotal.ToString());
                            eventValues.Add("Days_Played", analytics.DaysPlayed.ToString());
                            eventValues.Add("Days_Played_Consecutive", analytics.DaysPlayedConsecutive.ToString());
                            eventValues.Add("Sessions_Played", analytics.Session.ToString());
                            eventValues.Add("Item", bundleItem.Id);
                            AnalyticsPlugin.LogEvent(eventName, eventValues);
                        });
                    }
                    else
                    {
                        app.hudManager.popUpsHandler.storePopup.DismissLoading();
                        purchasedCB(false);
                    }
                });
            }
            else if (bundleItem.Kind == ShopData.ItemKind.IAI)
            {
                // Builds underscore-joined lists of reward resources and amounts for the event.
                // For example, items giving Cash 500 and Spins 10 produce "Cash_Spins" and
                // "500_10". Items[0] is read unconditionally, so an IAI bundle needs at least one
                // item.
                ShopData.ShopItem shopData = ShopData.ShopItem.LoadItem(bundleItem.Items[0]);
                string valueItemId = shopData.ValueResource.ToString();
                string valueItemValue = shopData.Value.ToString();
                for (int i = 1; i < bundleItem.Items.Count; i++)
                {
                    shopData = ShopData.ShopItem.LoadItem(bundleItem.Items[i]);
                    valueItemId = valueItemId + "_" + shopData.ValueResource;
                    valueItemValue = valueItemValue + "_" + shopData.Value;
                }

                InventoryManager.instance.GetResource(DBData.UserResources.Shields, (shields) =>
                {
                    string eventName = "Resource_Spend";
                    Dictionary<string, string> eventValues = new Dictionary<string, string>();
                    eventValues.Add("Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString());
                    eventValues.Add("Wallet_Shields", shields.ToString());
                    eventValues.Add("Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100f).ToString());
                    // Always logged as a gem spend, matching GetResources(BundleItem), which
                    // charges IAI bundle prices against Gems.
                    eventValues.Add("Resource", DBData.UserResources.Gems.ToString());
                    eventValues.Add("Resource_Value", bundleItem.Price.ToString());
                    eventValues.Add("Item", bundleItem.Id);
                    eventValues.Add("Resource_Purchased", valueItemId);
                    eventValues.Add("Resource_Purchased_Value", valueItemValue);
                    AnalyticsPlugin.LogEvent(eventName, eventValues);
                }, true);

                AddResource(bundleItem.Id, bundleItem.Kind, GetResources(bundleItem), () =>
                {
                    purchasedCB(true);
                });
            }
        }
    }

    /// <summary>
    /// Merges every item of the bundle into one delta map. For IAI bundles, the Gems entry is then
    /// set to minus the price, replacing any gem reward from the items. Dictionary.Add throws if
    /// two items grant the same resource. Example: items giving Cash 1000, with an IAI price of 50,
    /// give {Cash: 1000, Gems: -50}. SuccessSpecialOffer is logged on every call, even though the
    /// gem events depend on a separate wallet read.
    /// </summary>
    Dictionary<DBData.UserResources, double> GetResources(ShopData.BundleItem bundleItem)
    {
        Dictionary<DBData.UserResources, double> resources = new Dictionary<DBData.UserResources, double>();
        for (int i = 0; i < bundleItem.Items.Count; i++)
        {
            ShopData.ShopItem shopItem = ShopData.ShopItem.LoadItem(bundleItem.Items[i]);
            resources.Add(shopItem.ValueResource, shopItem.Value);
        }

        if (bundleItem.Kind == ShopData.ItemKind.IAI)
        {
            resources[DBData.UserResources.Gems] = -bundleItem.Price;
        }

        if (resources.ContainsKey(DBData.UserResources.Gems))
        {
            InventoryManager.instance.GetResources(usrResources =>
            {
                List<Parameter> eventParams = new List<Parameter>();

                eventParams.Add(new Parameter("item", bundleItem.Id));
                foreach (DBData.UserResources key in usrResources.Keys)
                {
                    if (usrResources[key] > 0)
                    {
                        eventParams.Add(new Parameter("wallet_" + key.ToString(), usrResources[key]));
                    }
                }

                // A gem delta of exactly zero logs neither the earn event nor the spend event.
                if (resources[DBData.UserResources.Gems] > 0)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency, new Parameter[]{
                        new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "Gems"),
                        new Parameter(FirebaseAnalytics.ParameterValue, resources[DBData.UserResources.Gems]),
                        new Parameter(FirebaseAnalytics.ParameterItemName, "SpecialOffer_" + bundleItem.Id)
                    });

                    eventParams.Add(new Parameter("buy_amount", resources[DBData.UserResources.Gems]));
                    FirebaseAnalytics.LogEvent("PremiumBuy", eventParams.ToArray());
                }
                else if (resources[DBData.UserResources.Gems] < 0)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new Parameter[]{
                        new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "Gems"),
                        new Parameter(FirebaseAnalytics.ParameterValue, -resources[DBData.UserResources.Gems]),
                        new Parameter(FirebaseAnalytics.ParameterItemName, "SpecialOffer_" + bundleItem.Id)
                    });

                }

            }, true, true);
        }

        FirebaseAnalytics.LogEvent("SuccessSpecialOffer_" + bundleItem.Id);
        return resources;
    }

    /// <summary>
    /// Puts the item's reward in the map and, for IAI items, its cost as a negative entry. When the
    /// price resource is the reward resource, the indexer replaces the reward with the negative
    /// price. Example: 100 Spins for 20 Gems gives {Spins: 100, Gems: -20}, with a spend event of
    /// 20 and no earn event. Earn events fire only for positive Gems or Cash deltas, so an item's
    /// own cost is never logged as earnings.
    /// </summary>
    Dictionary<DBData.UserResources, double> GetResources(ShopData.ShopItem shopItem)
    {
        Dictionary<DBData.UserResources, double> resources = new Dictionary<DBData.UserResources, double>();

        resources.Add(shopItem.ValueResource, shopItem.Value);

        if (shopItem.Type == ShopData.ItemKind.IAI)
        {
            resources[shopItem.PriceResource] = -shopItem.Price;

            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new Parameter[]{
                new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, shopItem.PriceResource == DBData.UserResources.Gems ? "Gems" : "Coins"),
                new Parameter(FirebaseAnalytics.ParameterValue, shopItem.Price),
                new Parameter(FirebaseAnalytics.ParameterItemName, shopItem.ValueResource.ToString())
            });
        }

        if (resources.ContainsKey(DBData.UserResources.Gems) && resources[DBData.UserResources.Gems] > 0)
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency, new Parameter[]{
                new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "Gems"),
                new Parameter(FirebaseAnalytics.ParameterValue, resources[DBData.UserResources.Gems]),
                new Parameter(FirebaseAnalytics.ParameterItemName, "Purchase")
            });
        }

        if (resources.ContainsKey(DBData.UserResources.Cash) && resources[DBData.UserResources.Cash] > 0)
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency, new Parameter[]{
                new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
                new Parameter(FirebaseAnalytics.ParameterValue, resources[DBData.UserResources.Cash]),
                new Parameter(FirebaseAnalytics.ParameterItemName, "Purchase")
            });
        }

        return resources;
    }

    /// <summary>
    /// Animates the HUD gem and coin labels from the number they currently show to the wallet
    /// balances. Any running count-up for a counter is stopped first, so that repeated calls do not
    /// leave two coroutines on the same labels.
    /// </summary>
    public void CountUpGemsCoins()
    {
        InventoryManager.instance.GetResources(this.addAction<Dictionary<DBData.UserResources, double>>(usrResources =>
        {
            if (m_textUpgradeRoutineGems != null)
            {
                StopCoroutine(m_textUpgradeRoutineGems);
            }
            m_textUpgradeRoutineGems = StartCoroutine(InventoryManager.instance.ValueIncreaser(m_gemsText, GetAmountOnHud(m_gemsText[0]), usrResources[DBData.UserResources.Gems]));

            if (m_textUpgradeRoutineCash != null)
            {
                StopCoroutine(m_textUpgradeRoutineCash);
            }
            m_textUpgradeRoutineCash = StartCoroutine(InventoryManager.instance.ValueIncreaser(m_coinsText, GetAmountOnHud(m_coinsText[0]), usrResources[DBData.UserResources.Cash]));
        }), true, true);
    }

    /// <summary>
    /// Removes both commas and periods before parsing, so "1,250" and "1.250" both read as 1250.
    /// Text that cannot be parsed yields 0, because TryParse sets its out value to 0 on failure.
    /// </summary>
    double GetAmountOnHud(TextMeshProUGUI text)
    {
        string amount = text.text.Replace(",",string.Empty);
        amount = amount.Replace(".",string.Empty);

        double amountOnHud = 0;
        double.TryParse(amount, out amountOnHud);

        return amountOnHud;
    }

    /// <summary>
    /// First logs PremiumBuy or PremiumSpend from a wallet snapshot according to the sign of the
    /// Gems delta, then applies the whole map through InventoryManager. Once the inventory
    /// confirms, a positive Cash delta requests steal immunity and advances quests, and a positive
    /// Spins delta switches the roulette. A Resource_Earn event is logged for every entry, and
    /// resourcesAddedCB runs last.
    /// </summary>
    void AddResource(string itemId, ShopData.ItemKind kind, Dictionary<DBData.UserResources, double> resources, Action resourcesAddedCB)
    {
        MVCApplication app = MVCApplication.instance;
        InventoryManager.instance.GetResources(usrResources =>
        {
            List<Parameter> eventParams = new List<Parameter>();

            eventParams.Add(new Parameter("item", itemId));
            foreach (DBData.UserResources key in usrResources.Keys)
            {
                if (usrResources[key] > 0)
                {
                    eventParams.Add(new Parameter("wallet_" + key.ToString(), usrResources[key]));
                }
            }

            // A map with no Gems key, or a Gems delta of zero, logs neither event.
            if(resources.ContainsKey(DBData.UserResources.Gems))
            {
                if (resources[DBData.UserResources.Gems] > 0)
                {
                    eventParams.Add(new Parameter("buy_amount", resources[DBData.UserResources.Gems]));
                    FirebaseAnalytics.LogEvent("PremiumBuy", eventParams.ToArray());
                }
                else if (resources[DBData.UserResources.Gems] < 0)
                {
                    eventParams.Add(new Parameter("spend_amount", -resources[DBData.UserResources.Gems]));
                    FirebaseAnalytics.LogEvent("PremiumSpend", eventParams.ToArray());
                }
            }
        }, true, true);

        InventoryManager.instance.AddResources(resources, false, (usrResources) =>
        {
            if (resources.ContainsKey(DBData.UserResources.Cash) && resources[DBData.UserResources.Cash] > 0)
            {
                UserDB.SetImmunity("StealImmunityOnPurchase", (playerStatus) =>
                {
                    app.model.UserModel.PlayerStatus = playerStatus;
                });
                // The Cash amount is cast to int for quest progress, so any fractional part is
                // dropped.
                app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Purchase, DBData.UserResources.Cash.ToString(), (int)resources[DBData.UserResources.Cash]);
            }


            if (resources.ContainsKey(DBData.UserResources.Spins) && resources[DBData.UserResources.Spins] > 0)
            {
                UserDB.SwitchToSpecialRoulette((rouletteInfo) =>
                {
                    app.model.UserModel.RouletteType = rouletteInfo.RouletteType;

                    // Slice chances are refilled only once the player is on an island; before
                    // that, only the new roulette type is recorded.
                    if (app.gameStatus >= GameStatus.PLAYER_ON_ISLAND)
                    {
                        app.model.RouletteModel.FillRouletteSliceChances(app.model.UserModel.RouletteType);
                    }
                });
            }

            // Every entry is logged, costs included, so an IAI purchase logs, for example, Gems
            // with a value of -20 as a Resource_Earn.
            foreach (DBData.UserResources key in resources.Keys)
            {
                string eventName = "Resource_Earn";
                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                eventValues.Add("Resource", key.ToString());
                eventValues.Add("Resource_Value", resources[key].ToString());
                eventValues.Add("Source", itemId);
                AnalyticsPlugin.LogEvent(eventName, eventValues);
            }

            // Runs without waiting for the immunity or roulette requests above to call back.
            resourcesAddedCB();
        });
    }

    /// <summary>
    /// The first call fetches from PromotionDB and caches the result on the shop model; later calls
    /// answer from the cache. A null result is stored as is, so the next call fetches again.
    /// </summary>
    public void GetPromotions(Action<List<DBData.Promotion>> promotionsCB)
    {
        if (app.model.ShopModel.promotions != null)
        {
            promotionsCB(app.model.ShopModel.promotions);
        }
        else
        {
            PromotionDB.GetPromotions((promotions) =>
            {
                app.model.ShopModel.promotions = promotions;
                promotionsCB(app.model.ShopModel.promotions);
            });
        }
    }

    /// <summary>
    /// Passing cashed as false forces a fetch from UserDB. In both cases, the value handed to
    /// purchaseInfoCB is the one cached on the user model.
    /// </summary>
    public void GetUserPurchases(Action<DBData.PurchasesInfo> purchaseInfoCB, bool cashed = true)
    {
        if (cashed == true && app.model.UserModel.PurchasesInfo != null)
        {
            purchaseInfoCB(app.model.UserModel.PurchasesInfo);
        }
        else
        {
            UserDB.GetPurcahseInfo((purchaseInfo) =>
            {
                app.model.UserModel.PurchasesInfo = purchaseInfo;
                purchaseInfoCB(app.model.UserModel.PurchasesInfo);
            });
        }
    }

    /// <summary>
    /// Returns the tier at the stored CurrentIndex, or the first tier for an item never bought; the
    /// stored index must lie within Items.
    /// </summary>
    public void GetCurrentTierItem(string id, Action<string> tierItemIdCB)
    {
        ShopData.TieredItem tierItem = ShopData.TieredItem.Load(id);
        GetUserPurchases(purchases =>
        {
            if (purchases.ItemsPurchased.ContainsKey(id))
            {
                tierItemIdCB(tierItem.Items[purchases.ItemsPurchased[id].CurrentIndex]);
            }
            else
            {
                tierItemIdCB(tierItem.Items[0]);
            }
        });
    }

    /// <summary>
    /// Computes the next tier state and passes it to the callback without storing it. An item never
    /// bought starts at index 0 with amount 1. If the amount has reached the current tier's limit,
    /// the amount resets to 0 and the index stays. Otherwise the index advances unless it is
    /// already on the last tier. Example: with Amount [2, 5], stored index 0 and amount 2 give
    /// index 0 and amount 0, while index 0 and amount 1 give index 1 and amount 1.
    /// </summary>
    public void MoveIndex(string id, Action<DBData.ItemPurchased> tierItemPurchasedCB)
    {
        GetUserPurchases(purchases =>
        {
            int amount = 1;
            int index = 0;
            if (purchases.ItemsPurchased.ContainsKey(id))
            {
                index = purchases.ItemsPurchased[id].CurrentIndex;
                amount = purchases.ItemsPurchased[id].AmountPurchased;
            }

            ShopData.TieredItem tierItem = ShopData.TieredItem.Load(id);
            if (amount >= tierItem.Amount[index])
            {
                amount = 0;
            }
            else if (index < tierItem.Items.Count - 1)
            {
                index += 1;
            }

            DBData.ItemPurchased newItem = new DBData.ItemPurchased();
            newItem.CurrentIndex = index;
            newItem.AmountPurchased = amount;
            tierItemPurchasedCB(newItem);
        });
    }

    /// <summary>
    /// Returns early before the player is on an island, so spending in that state is not added to
    /// the cache at all.
    /// </summary>
    public static void CheckIfWillWinChests(double _price)
    {
        if (MVCApplication.instance.gameStatus < GameStatus.PLAYER_ON_ISLAND)
        {
            return;
        }

        // The threshold grows with island number. Example: a base of 10, an increase of 2 and
        // island 3 give 16.
        double moneySpentThreshold = MVCApplication.instance.model.TreasuresModel.ChestIndexValue + (MVCApplication.instance.model.TreasuresModel.IndexIncreasePerIsland * MVCApplication.instance.model.IslandsModel.PlayerIsland.IslandNumber);

        MVCApplication.instance.model.TreasuresModel.MoneySpentCache += _price;
        // Once the accumulated spend reaches the threshold, all touches are disabled; the cache is
        // not reset here.
        if (MVCApplication.instance.model.TreasuresModel.MoneySpentCache >= moneySpentThreshold)
        {
            MVCApplication.instance.hudManager.interactionManager.DisableAllTouches();
        }
    }
}
