/*
 * Static helpers for the treasure system that read and write shared state on the application's
 * TreasuresModel and call InventoryManager.instance and UserDB. AddSecondsToKey feeds elapsed time
 * into SecondsToKey. TransferKeysFromCollectionToWallet turns the collected seconds into keys,
 * logs analytics and sends the new key count and leftover seconds to the server. GetCards splits a
 * chest's card total across rarities using chance rolls, and the FX methods load and place card
 * effect prefabs. Both key paths end by rescheduling the local notification for when keys are
 * ready.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TreasuresUtils
{
    private static System.Action<double> GetNowTime;
    private static System.Action<string> OnError;

    public static MVCApplication app { get { return MVCApplication.instance; } }

    /// <summary>
    /// Timestamps are in milliseconds, since their difference is divided by 1000. Example: last
    /// 10000 and current 70000 add 60 seconds to SecondsToKey.
    /// </summary>
    public static void AddSecondsToKey(double lastTimeInteraction, double currentTime)
    {
        // A zero last-interaction time means there is no earlier timestamp. The cached key count
        // and the seconds left over after whole keys are sent to the server, and the start time is
        // set to now, so this call adds no time.
        if (lastTimeInteraction == 0)
        {
            InventoryManager.instance.GetResource(DBData.UserResources.Keys, amount => {
                UserDB.UpdateKeys((int)amount, (int)(app.model.TreasuresModel.SecondsToKey % app.model.TreasuresModel.SecondsToCraftKey), response => {
                    return;
                });
                return; 
            }, true);
            lastTimeInteraction = currentTime;
        }

        double timePassed = 0;
        timePassed = (currentTime - lastTimeInteraction) / 1000;

        // Negative progress is reset to zero before elapsed time is added, so it cannot cancel
        // part of that time.
        if (app.model.TreasuresModel.SecondsToKey < 0) {
            app.model.TreasuresModel.SecondsToKey = 0;
        }

        app.model.TreasuresModel.SecondsToKey += timePassed;
        SetKeysNotification();
    }

    public static void TransferKeysFromCollectionToWallet()
    {
        int _keysGained = app.model.TreasuresModel.KeysAvailable;

        // Example: SecondsToKey 2500, SecondsToCraftKey 1000 and 2 keys available leave 500
        // seconds. A result above TotalSecondsLimit is reset to zero.
        app.model.TreasuresModel.SecondsToKey = app.model.TreasuresModel.SecondsToKey - (app.model.TreasuresModel.SecondsToCraftKey * _keysGained);

        if (app.model.TreasuresModel.SecondsToKey > app.model.TreasuresModel.TotalSecondsLimit) {
            app.model.TreasuresModel.SecondsToKey = 0;
        }

        // Firebase Event
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Claim_Key", new Firebase.Analytics.Parameter[] { new Firebase.Analytics.Parameter("Amount", (long)_keysGained) });

        //Analytics
        AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string> {
            { "Resource", DBData.UserResources.Keys.ToString() },
            { "Resource_Value", _keysGained.ToString() },
            { "Source", "Collect" }
        });

        // add to server
        InventoryManager.instance.GetResource(DBData.UserResources.Keys, amount => {
            // This GetResource call does not use the cache, so amount is a fresh server read. The
            // local total and the server total both become that read plus the gained keys.
            InventoryManager.instance.UpdateLocalResource(DBData.UserResources.Keys, (int)amount + _keysGained);

            app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Any, DBData.UserResources.Keys.ToString(), _keysGained);

            UserDB.UpdateKeys((int)amount + _keysGained, (int)app.model.TreasuresModel.SecondsToKey, null);
        });

        //update noti
        SetKeysNotification();
    }

    /// <summary>
    /// Starts at minimum and rolls once for each step from minimum up to tries, adding one on each
    /// success. Random.Range(0, 100) gives 0 to 99, so a chance of 0.5 passes on 51 of 100
    /// outcomes. Example: minimum 1 and tries 4 give three rolls and a result from 1 to 4, which is
    /// then capped at max.
    /// </summary>
    public static float CalculateSpecialCards(float tries, float chance, int minimum, int max)
    {
        int value = minimum;
        int randomNumber = 0;

        for (int i = value; i < tries; i++)
        {
            randomNumber = Random.Range(0, 100);
            if (randomNumber <= (chance * 100))
            {
                value = value + 1;
            }
        }

        if (value > max)
        {
            value = max;
        }

        return value;
    }

    public static Dictionary<CardRarity, int> GetCards(IChest iChest)
    {
        // ChestLoot is indexed by chest type, then level, then field name.
        var totalCards = app.model.TreasuresModel.ChestLoot[iChest.chestType][iChest.level]["TotalCards"];
        Dictionary<CardRarity, int> rarities = new Dictionary<CardRarity, int>();

        //get all possible rarities
        System.Array _possibleRarities = System.Enum.GetValues(typeof(CardRarity));
        // Every rarity, Common included, draws in enum order, and each draw is subtracted from the
        // remaining total. The cap passed in is the remaining total, so later rarities can get
        // fewer cards.
        foreach(CardRarity _rarity in _possibleRarities) {
            var min = GetChestUtils.GetMinCardsValueInChest(iChest, _rarity);
            var max = GetChestUtils.GetMaxCardsValueInChest(iChest, _rarity);
            var chance = GetChestUtils.GetChanceCardsValueInChest(iChest, _rarity);

            var cardsToSet = CalculateSpecialCards(max, chance, (int)min, (int)totalCards);

            rarities[_rarity] = (int)cardsToSet;
            totalCards -= cardsToSet;
        }

        //the remaining cards are left to common
        rarities[CardRarity.Common] += (int)totalCards;
        // Common also receives whatever the rarity draws left over.
        return rarities;
    }

    public static void PlayCardBackgroundFX(Card card)
    {
        // Any previous background effect is destroyed first, so only one is attached to the chest
        // popup's card view.
        if (app.inGameObjectReferences.cardBackgroundFXs != null) {
            GameObject.DestroyImmediate(app.inGameObjectReferences.cardBackgroundFXs.gameObject, true);
        }

        var _FXPath = "FX/Cards/Resources/FX_CardBack_";

        // The prefab path ends with the rarity name, for example FX_CardBack_Epic.
        GameObject _cardBackgroundFX = Asset.Load<GameObject>(_FXPath + card.rarity.ToString());

        app.inGameObjectReferences.cardBackgroundFXs = GameObject.Instantiate(_cardBackgroundFX, app.hudManager.popUpsHandler.chestPopUp.cardView.transform);

        // Scale and position are reset so the effect sits centred on the card view at unit scale.
        app.inGameObjectReferences.cardBackgroundFXs.transform.localScale = Vector3.one;
        app.inGameObjectReferences.cardBackgroundFXs.transform.localPosition = Vector3.zero;


        if (card.rarity == CardRarity.Common) {
            app.inGameObjectReferences.cardBackgroundFXs.transform.GetChild(2).gameObject.SetActive(true);
        }
        else if (card.rarity == CardRarity.Rare) {
            app.inGameObjectReferences.cardBackgroundFXs.transform.GetChild(2).gameObject.SetActive(true);
        }
        else if (card.rarity == CardRarity.Epic) {
            app.inGameObjectReferences.cardBackgroundFXs.transform.GetChild(2).gameObject.SetActive(true);
        }
        else if (card.rarity == CardRarity.Legendary) {
            app.inGameObjectReferences.cardBackgroundFXs.transform.GetChild(2).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the loaded prefab without instantiating it, so the caller has to place it.
    /// </summary>
    public static GameObject ConsumeCardFX(Card card)
    {
        return Asset.Load<GameObject>("FX/Cards/Resources/FX_Card_" + card.GetEffectName());
    }

    public static GameObject ConsumeCardGenericFX()
    {
        return Asset.Load<GameObject>("FX/Cards/Resources/Fx_CardConsume");
    }

    public static void TurnOffCardBackgroundFX(Card card)
    {
        app.inGameObjectReferences.cardBackgroundFXs.SetActive(false);
    }

    public static void SetKeysNotification()
    {
        // Id 1 keeps this notification separate from the immunity cash notification, which uses id
        // 2.
        int id = 1;
        var title = Localization.Instance.GetText("KeysTitleNotification");
        var text = Localization.Instance.GetText("KeysTextNotification");

        if(app.model.TreasuresModel.KeysAvailable >= app.model.TreasuresModel.MaxKeysToClaimBase) {
            LocalNotificationPlugin.CancelNotification(id, text);
        } else {
            // The notification fires when SecondsToKey reaches TotalSecondsLimit. For example, a
            // limit of 3600 with 1000 seconds collected schedules it in 2600 seconds. A result of
            // zero or less schedules nothing.
            var seconds = (int)app.model.TreasuresModel.TotalSecondsLimit - (int)app.model.TreasuresModel.SecondsToKey;
            if (seconds > 0) {
                LocalNotificationPlugin.SetupNotification(id, seconds, title, text);
            }
        }
    }
}
