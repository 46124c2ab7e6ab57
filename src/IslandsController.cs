/*
 * Runs the island side of gameplay from one notification switch: action strings sent to
 * OnInGamePlayNotification lead to building purchase and repair, island completion with its
 * mystery-chest guess, and the attack and steal rounds against other islands. A purchase checks
 * cash, offers gems for any shortfall, deducts cash locally, then asks the server; the server
 * callback syncs resources and calls CheckBuildingProgression, which sends either
 * "building.max.level.reached" or "remove.funds". The former leads through CheckIslandProgression
 * to a delayed "island.is.complete". Attack and steal rounds are ordered with MethodSequencer, and
 * a hit or a steal from a player moves app.gameStatus from a status ending in 2 to GAMEPLAY_ATTACK
 * or GAMEPLAY_STEAL, or otherwise to GAMEPLAY_DEFAULT, which CheckIfAttackEnds and
 * CheckIfStealEnds read to choose another round or the way back. State is shared through
 * app.model.IslandsModel and app.gameStatus, and "start.one" loads the tables that later cases
 * read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DBData;
using FyberPlugin;
using System;
using TMPro;

public partial class IslandsController : InGamePlayNotifiable
{
    public int controllerPriorityOrder;
    public InGamePlayModel inGamePlayModel;
    /// <summary>
    /// Gate between GenerateIslandToAttack and ExecuteNextAttackIsland: cleared when a target
    /// response arrives and set again once that island has been copied, while the coroutine polls
    /// it every frame before touching FirstAttackIsland.
    /// </summary>
    bool canExecute = true;

    public IslandsController() : base() { }
    /// <summary>
    /// Restores the island-complete state on start: if every building base is at top level and
    /// undamaged and the island is not the last one, app.gameStatus becomes ISLAND_COMPLETE. Then,
    /// whether set here or already restored, that status opens the construction HUD, reruns the
    /// progression check and blocks touches, so the delayed "island.is.complete" notification from
    /// CheckIslandProgression drives what follows.
    /// </summary>
    public override void MVCStart()
    {
        // TotalIslands - 1 is the last island index: with TotalIslands 10, islands 0 to 8 can
        // enter ISLAND_COMPLETE here, while a completed island 9 keeps its current status.
        if (IsIslandComplete(app.model.IslandsModel.PlayerIsland) && app.model.IslandsModel.PlayerIsland.IslandNumber <
            app.serverJsonManager.GetIntField("TotalIslands") - 1)
        {
            app.gameStatus = GameStatus.ISLAND_COMPLETE;
        }

        if (app.gameStatus == GameStatus.ISLAND_COMPLETE)
        {
            app.hudManager.screenNavigationHandler.GoToConstructHUD();
            // Zero is passed as the amount spent because no purchase happened on start; it is
            // carried on unchanged into the "island.is.complete" data.
            CheckIslandProgression(app.model.IslandsModel.PlayerIsland, 0);
            app.hudManager.interactionManager.DisableAllTouches();
        }

        IslandUtils.UpdatePlayerPropertiesFirebase();
    }

    /// <summary>
    /// Dispatches every in-game notification by action string. Arguments arrive positionally in
    /// data, or in target, and each case casts them directly, so a sender must supply the types and
    /// order that case reads; a missing element throws IndexOutOfRangeException and a wrong type
    /// throws InvalidCastException. An action not listed here does nothing in this controller.
    /// </summary>
    public override void OnInGamePlayNotification(string action, UnityEngine.Object target, params object[] data)
    {
        switch (action)
        {
            // Setup step: IslandUtils receives the app reference first, then cash-king tiers,
            // building prices and chest rewards are copied into the model, where
            // GenerateRandomByChance and EnableChestFromIsland read them.
            case "start.one": //NOTIFY ENTRY POINT FOR CONTROLLER
                IslandUtils.app = app;
                ConfigJSONReady(app.serverJsonManager);
                LocalJsonDataReady();
                // Six notification flags, all cleared at start; CheckIfHaveEnoughFunds owns the
                // BuildFunds slot.
                app.model.InGameplayModel.canNotify = new List<bool> { false, false, false, false, false, false };
                break;

            // Compares enum values, so any status declared at or after GAMEPLAY_DEFAULT gets the
            // fund check and earlier ones skip it.
            case "start.two":
                if (app.gameStatus >= GameStatus.GAMEPLAY_DEFAULT)
                    CheckIfHaveEnoughFunds();
                break;

            // One element means the request came with only a building base; a second element, a
            // BuildPopUpItem, makes the purchase close the build popup and animate from that item
            // instead of from the island.
            case "try.to.upgrade.building":
                if (data.Length == 1)
                    TryToUpgradeBuilding((BuildingBase)data[0]);
                else
                    TryToUpgradeBuilding((BuildingBase)data[0], (BuildPopUpItem)data[1]);
                break;

            // data holds the island, the building base and the amount spent as a boxed double, as
            // CheckBuildingProgression sends them. Progression runs first. For an incomplete
            // island BuildingCompleteAction sends "remove.funds" after 4.5; for a completed last
            // island CheckIslandProgression sends it at once; for any other completed island
            // neither does, and the amount travels in the "island.is.complete" data instead.
            case "building.max.level.reached":
                CheckIslandProgression((Island)data[0], (double)data[2]);
                BuildingCompleteAction(data[0], data[1], (double)data[2]);
                break;

            // Applies the landed cannonball to the base stored earlier by DamageBuilding, then
            // refreshes the gold display.
            case "cannon.ball.hit.builing":
                CannonBallHitBuilding();
                app.hudManager.upperHUDHandler.UpdateGold(0);
                break;

            // Blocks touches and turns off the attack island's buttons and the power-shot button
            // before the hit is resolved, so no second target can be picked during the shot.
            case "choose.target":
                app.hudManager.interactionManager.EnableTouchBlocker();
                DisableAttackButtons(app.model.IslandsModel.AttackIsland);
                TryToDamageTarget((BuildingBase)data[0]);
                break;

            case "hit.shield":
                SubtractIslandShield((Island)target);
                break;

            // Shows the attack island's shield object when a cannonball reaches a shielded island.
            case "cannon.ball.hit.shield":
                app.model.IslandsModel.AttackIsland.ShieldGO.SetActive(true);
                break;

            case "damage.building":
                DamageBuilding((BuildingBase)target);
                break;

            case "destroy.building":
                DestroyBuilding((BuildingBase)target);
                break;

            case "start.attack.process":
                AttackStartProcess();
                break;

            case "check.attack.process":
                CheckIfAttackEnds();
                break;

            case "back.attack":
                BackFromAttackProcess();
                break;

            case ("start.steal.process"):
                StartStealProcess();
                break;

            case ("check.steal.process"):
                CheckIfStealEnds();
                break;

            case "end.steal":
                EndStealProcess();
                break;

            case "end.attack.process":
                break;

            // Sent by CheckIslandProgression with the island and the amount spent; the island is
            // flagged complete before the completion sequence runs.
            case "island.is.complete":
                CompletedIsland((Island)data[0]);
                IslandCompleteSequence((double)data[1]);
                app.hudManager.popUpsHandler.petQuestsPopup.LockPanel(); //avoid changing the pet on island complete
                break;

            case ("remove.island.buildings.attack"):
                IslandUtils.RemoveIslandBuildings(app.model.IslandsModel.AttackIsland);
                break;

            // Leaves the steal screen, then after a delay resumes either the startup queue or the
            // startup tutorials, depending on NeedStartup, and refreshes the cash king before the
            // steal islands are cleared.
            case "back.steal":
                BackFromSteal();
                if (app.NeedStartup())
                {
                    this.ExecuteDelayed(() => app.StartStartupQueue(), 1f);
                }
                else
                {
                    this.ExecuteDelayed(() => app.hudManager.CheckStartupTutorials(), 1.5f);
                }
                app.view.rouletteView.GetCashKing();
                app.view.rouletteView.cashKingSocialHUD.ChangeCashKing();
                app.model.IslandsModel.ResetCashKingIslands();
                // One delayed call per island in StealIslands removes its buildings with a delay
                // of 2 after leaving.
                for (int i = 0; i < app.model.IslandsModel.StealIslands.Count; i++)
                {
                    this.ExecuteDelayed<Island>(IslandUtils.RemoveIslandBuildings, app.model.IslandsModel.StealIslands[i], 2);
                }

                break;

            // A guess on a real player's island: touches and the easy-steal button are disabled,
            // the guess is shown, and the stolen amount is sent to the server with the new status.
            case "cash.king.guess":
                app.hudManager.interactionManager.EnableTouchBlocker();
                app.hudManager.powerUpHud.DeactivateButton(UserResources.CEasySteal);
                CashKingIsland cashKingIsland = (CashKingIsland)data[0];
                app.hudManager.screenNavigationHandler.cashKingHUDHandler.SelectCashKingGuess(cashKingIsland);

                Island island = cashKingIsland.GetComponentInParent<Island>();
                // Status mapping for the next CheckIfStealEnds: any of the three steal statuses
                // ending in 2 becomes GAMEPLAY_STEAL, which asks for another steal round; every
                // other status becomes GAMEPLAY_DEFAULT, which ends stealing. Example:
                // GAMEPLAY_STEAL_ONEOFF2 gives GAMEPLAY_STEAL, and a guess made in GAMEPLAY_STEAL
                // gives GAMEPLAY_DEFAULT.
                GameStatus status = GameStatus.GAMEPLAY_DEFAULT;
                if (app.gameStatus == GameStatus.GAMEPLAY_STEAL2 ||
                    app.gameStatus == GameStatus.GAMEPLAY_STEAL_ONEOFF2 ||
                    app.gameStatus == GameStatus.GAMEPLAY_STEAL_TWOOFF2)
                {
                    status = GameStatus.GAMEPLAY_STEAL;
                }
                app.gameStatus = status;
                // The server call carries the owner, amount, cash-king flag and status; its
                // callback ignores the returned cash, and this case adds no cash locally, unlike
                // the dummy case.
                UserDB.StealTarget(island.OwnerId, cashKingIsland.money, cashKingIsland.isCashKing, status, cash => { });

                AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string>
                {
                    {"Resource", UserResources.Cash.ToString()},
                    {"Resource_Value", cashKingIsland.money.ToString()},
                    {"Source","Steal"}
                });
                Firebase.Analytics.FirebaseAnalytics.LogEvent("Steal",
                    new Firebase.Analytics.Parameter("TargetIs", "Player"),
                    new Firebase.Analytics.Parameter("Value", (long)cashKingIsland.money)
                    );
                Firebase.Analytics.FirebaseAnalytics.LogEvent(
                    Firebase.Analytics.FirebaseAnalytics.EventEarnVirtualCurrency,
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, (long)cashKingIsland.money),
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "Stolen")
                    );
                // Only when the guessed island held the cash king is the cash king fetched again
                // from SocialManager; the result is not used here.
                if (cashKingIsland.isCashKing)
                {
                    SocialManager.instance.GetCashKing(cashKing => { });
                }
                break;

            // A guess on a dummy island: nothing is sent to the server and app.gameStatus is left
            // unchanged; the amount is added to local cash through InventoryManager.
            case "cash.king.dummy.guess":
                app.hudManager.interactionManager.EnableTouchBlocker();

                CashKingIsland cashKingIslandDummy = (CashKingIsland)data[0];
                app.hudManager.screenNavigationHandler.cashKingHUDHandler.SelectCashKingGuess(cashKingIslandDummy);
                InventoryManager.instance.AddResource(UserResources.Cash, cashKingIslandDummy.money);

                AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string>
                {
                    {"Resource", UserResources.Cash.ToString()},
                    {"Resource_Value", cashKingIslandDummy.money.ToString()},
                    {"Source","Steal"}
                });
                Firebase.Analytics.FirebaseAnalytics.LogEvent("Steal",
                    new Firebase.Analytics.Parameter("TargetIs", "Dummy"),
                    new Firebase.Analytics.Parameter("Value", (long)cashKingIslandDummy.money)
                    );
                Firebase.Analytics.FirebaseAnalytics.LogEvent(
                    Firebase.Analytics.FirebaseAnalytics.EventEarnVirtualCurrency,
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, (long)cashKingIslandDummy.money),
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "Stolen")
                    );
                break;

            case "enable.mystery":
                EnableMysteryButtons();
                break;

            case "disable.mystery":
                DisableMysteryButtons();
                break;

            // data[0] is true when the secret was found. The matching banner shows, then
            // EnableChestFromIsland runs after 2.5 on a find or 1 on a miss, receiving the same
            // flag so it can raise the chest by one tier.
            case "mystery.over":
                app.hudManager.mysteryGuessHUD.findMystery.gameObject.Deactivate();
                if ((bool)data[0] == false)
                {
                    app.hudManager.mysteryGuessHUD.mysteryNotFound.gameObject.Activate();
                    this.ExecuteDelayed<bool>(EnableChestFromIsland, (bool)data[0], 1f);
                }
                else
                {
                    app.hudManager.mysteryGuessHUD.mysteryFound.gameObject.Activate();
                    this.ExecuteDelayed<bool>(EnableChestFromIsland, (bool)data[0], 2.5f);
                }

                break;

            case "proceed.Map":

                break;

            // Counts wrong guesses; the third one (count reaches 3) ends the mystery as not found,
            // disables the choose buttons and resets the counter to 0.
            case "mystery.wrong":
                app.model.IslandsModel.IslandCompleteGuessTries++;
                app.hudManager.mysteryGuessHUD.WrongGuess();
                if (app.model.IslandsModel.IslandCompleteGuessTries >= 3)
                {
                    app.Notify("mystery.over", null, false);
                    app.Notify("disable.mystery");
                    app.model.IslandsModel.IslandCompleteGuessTries = 0;
                }
                break;

            case "go.next.island":
                GoToNextIsland();
                break;

            case "defend.damage":
                app.hudManager.upperHUDHandler.UpdateShield(true);
                app.view.petView.SetPetAnimation("Panic");
                break;

            // Unlike "defend.damage", which only updates the shield display and the pet, a landed
            // hit also shakes the main panel, plays the attacked effect and sound, and pushes the
            // player properties to Firebase.
            case "take.damage":
                app.hudManager.screenNavigationHandler.pnlMain.SetTrigger("Shake");
                app.hudManager.screenNavigationHandler.constructionHUDManager.playerIslandFXManager.PlayFXOnce("Attacked", app.hudManager.screenNavigationHandler.constructionHUDManager.objectRect.position);
                SoundManager.instance.PlaySoundEffect(AudioNames.Attack_PlayerAttacked.ToString());
                app.view.petView.SetPetAnimation("Panic");
                IslandUtils.UpdatePlayerPropertiesFirebase();
                break;

            case "change.win.chest.skin":
                app.hudManager.mysteryGuessHUD.EvolveChestSkin();
                break;

            case "end.one":
                break;

            // Destroy(this) removes only this controller component, not its GameObject, at the end
            // of the current frame.
            case "end.two": //NOTIFY ENTRY POINT FOR CONTROLLER END
                Destroy(this);
                break;
        }
    }

    /// <summary>
    /// Completes the active island on the server with AddSpinsAfterComplete as its callback and
    /// sends GAMEPLAY_DEFAULT as the status, then calls SetIslandCompletedSequence right after both
    /// calls are made; the spins arrive through the first call's callback.
    /// </summary>
    private void GoToNextIsland()
    {
        UserDB.CompleteActiveIsland(app.model.IslandsModel.PlayerIsland.IslandNumber, AddSpinsAfterComplete, null);
        UserDB.UpdateGameplayStatus(GameStatus.GAMEPLAY_DEFAULT, null, false);
        SetIslandCompletedSequence();
    }

    /// <summary>
    /// Opens the win chest on the building that holds it. The chest tier is the entry for the
    /// current island in IslandChestReward, plus one on a right guess, cast to Chest; with rewards
    /// [2, 3, 5] on island 1 and a right guess, the chest is (Chest)4. The list must have an entry
    /// at the island number or the indexer throws.
    /// </summary>
    private void EnableChestFromIsland(bool guessedRight)
    {
        app.hudManager.mysteryGuessHUD.mysteryNotFound.gameObject.Deactivate();
        app.hudManager.mysteryGuessHUD.mysteryFound.gameObject.Deactivate();
        RectTransform winChestTransform = app.model.IslandsModel.PlayerIsland.GetBuildingWithChestRect();
        List<IChest> chests = new List<IChest>();
        int chestValue = app.model.IslandsModel.IslandChestReward[app.model.IslandsModel.PlayerIsland.IslandNumber];
        if (guessedRight == true)
        {
            chestValue++;
        }
        RegularChest chest = new RegularChest((Chest)chestValue);
        chests.Add(chest);
        app.hudManager.mysteryGuessHUD.gameObject.Deactivate();
        app.hudManager.popUpsHandler.chestPopUp.ActivatePopUpFromIsland(winChestTransform, chests);
    }

    /// <summary>
    /// Stores the three-level building price list and the per-island chest reward list read from
    /// the server JSON; EnableChestFromIsland indexes the reward list by island number.
    /// </summary>
    private void LocalJsonDataReady()
    {
        List<List<List<double>>> _buildingPrices = app.serverJsonManager.GetListOfListOfListOfDouble("Island_BuildCosts");
        List<int> _chestRewards = app.serverJsonManager.GetIntList("Island_ChestRewards");
        app.model.IslandsModel.BuildingsPrices = _buildingPrices;
        app.model.IslandsModel.IslandChestReward = _chestRewards;
    }

    /// <summary>
    /// Picks a cash-king tier index at random, weighted by the chance row for the current number of
    /// islands. It sums the weights, draws a float between 0 and that sum, and returns the first
    /// index whose running total exceeds the draw. Example: weights [50, 30, 20] give sum 100; a
    /// draw of 65 passes 50, then meets 80, so 1 is returned.
    /// </summary>
    public int GenerateRandomByChance()
    {
        List<float> randomChance = app.model.IslandsModel.CashKingTiersChance[app.model.IslandsModel.NumberOfIslands];
        int listRandomChanceCount = randomChance.Count;

        float sum = 0;
        for (int i = 0; i < listRandomChanceCount; i++)
        {
            sum += randomChance[i];
        }
        float probabilityHit = UnityEngine.Random.Range(0f, sum);
        float cumulativeProbability = 0f;
        for (int i = 0; i < listRandomChanceCount; i++)
        {
            cumulativeProbability += randomChance[i];
            // Strict comparison: a draw equal to the full sum, which Random.Range can return
            // because its float maximum is inclusive, matches no index and falls through to 0, as
            // an empty row also does.
            if (probabilityHit < cumulativeProbability)
            {
                sum = 0;
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Builds CashKingTiers from the "CashKingTiers" list, one tier per dictionary with its min and
    /// max, replacing any earlier list, then stores the per-island tier chance rows that
    /// GenerateRandomByChance reads.
    /// </summary>
    private void ConfigJSONReady(JSONManager _jsonObject)
    {
        List<Dictionary<string, int>> _tiers = _jsonObject.GetListWithDictionary("CashKingTiers");
        app.model.IslandsModel.CashKingTiers = new List<IslandsModel.CashKingTier>();
        int _tierCount = _tiers.Count;
        for (int i = 0; i < _tierCount; i++)
        {
            IslandsModel.CashKingTier tier;
            tier = new IslandsModel.CashKingTier();

            int r = 0;
            // TryGetValue sets r to 0 when the key is missing, so an absent min or max becomes 0
            // rather than keeping the previous value.
            _tiers[i].TryGetValue("min", out r);
            tier.min = r;

            _tiers[i].TryGetValue("max", out r);
            tier.max = r;

            app.model.IslandsModel.CashKingTiers.Add(tier);
        }

        // GenerateRandomByChance indexes these rows by NumberOfIslands, so a row must exist for
        // every island count that can occur.
        app.model.IslandsModel.CashKingTiersChance = _jsonObject.GetListOfFloatList("CashKingTierChance");
    }

    /// <summary>
    /// Only for an island that is still incomplete: plays the building-complete animation after 1,
    /// the build-complete sound at once, and sends "remove.funds" with the amount after 4.5. A
    /// completed island takes the CheckIslandProgression path instead.
    /// </summary>
    private void BuildingCompleteAction(object island, object buildingBase, double amountSpent)
    {
        Island _island = (Island)island;
        BuildingBase _buildingBase = (BuildingBase)buildingBase;
        if (!IsIslandComplete(_island))
        {
            this.ExecuteDelayed(app.hudManager.screenNavigationHandler.constructionHUDManager.PlayBuildingCompleteAnimation, 1f);
            // The 4.5 delay is longer than the 1 delay of the animation, so "remove.funds" is sent
            // after the animation has started.
            this.ExecuteDelayed<double>(CallCheckFunds, amountSpent, 4.5f);
            SoundManager.instance.PlaySoundEffect("Build_BuildingComplete");
        }
    }

    /// <summary>
    /// Wrapper so ExecuteDelayed can pass the amount as a typed argument.
    /// </summary>
    private void CallCheckFunds(double amountSpent)
    {
        app.InGamePlayNotify("remove.funds", null, amountSpent);
    }

    public void BlockBackButton()
    {
        app.hudManager.interactionManager.BlockBackButton = true;
    }

    public void NullIslandCompletedMSReference()
    {
        app.model.IslandsModel.IslandCompletedMS = null;
    }

    /// <summary>
    /// Runs on the island-complete button: ends the completion animation, then either starts the
    /// mystery HUD, its sound and the "enable.mystery" notification, or, when the mystery is
    /// already over, calls Skip so the chest flow starts right away. Steps run in queued order
    /// through MethodSequencer.
    /// </summary>
    public void IslandCompleteSequenceOnPressButton()
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        SoundManager.instance.TransitionAudioSnapshots("My Islands Overlay", SoundManager.instance.shortSnapshotTransitionTime);

        MethodSequencer methodSequencer = new MethodSequencer();
        methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.constructionHUDManager.EndIslandCompleteAnimation);
        if (!app.model.IslandsModel.IslandMysteryOver())
        {
            methodSequencer.AddToQueue(app.hudManager.mysteryGuessHUD.StartMysteryHUD, 1);
            methodSequencer.AddToQueue(() => SoundManager.instance.PlaySoundEffect("Play_MysteryStart"));
            methodSequencer.AddNotificationToQueue("enable.mystery");
        }
        else
        {
            methodSequencer.AddToQueue(Skip);
        }
        methodSequencer.StartSequence(this);
    }

    /// <summary>
    /// Replays the stored outcome: "mystery.over" gets true when the secret was already found, else
    /// false, which decides the banner and the chest tier.
    /// </summary>
    void Skip()
    {
        if (app.model.IslandsModel.HasFoundSecret())
        {
            app.Notify("mystery.over", null, true);
        }
        else
        {
            app.Notify("mystery.over", null, false);
        }
    }

    /// <summary>
    /// Callback of CompleteActiveIsland: stores the returned analytics, logs the Pass_Island and
    /// spin-earn events from current resources and island totals, and grants 20 spins. The logged
    /// and granted spin amounts come from the same local, so they match.
    /// </summary>
    public void AddSpinsAfterComplete(Analytics analytics)
    {
        int spinsAmount = 20;
        app.model.UserModel.Analytics = analytics;
        InventoryManager.instance.GetResources((usrResources) =>
        {
            Firebase.Analytics.FirebaseAnalytics.LogEvent("Pass_Island",
                new Firebase.Analytics.Parameter(UserResources.Spins.ToString(), usrResources[UserResources.Spins]),
                new Firebase.Analytics.Parameter(UserResources.Cash.ToString(), usrResources[UserResources.Cash]),
                new Firebase.Analytics.Parameter("Keys", app.model.TreasuresModel.KeysAvailable));
            AnalyticsPlugin.LogEvent("Pass_Island", new Dictionary<string, string>
            {
                {"Days_Played",analytics.DaysPlayed.ToString()},
                {"Days_Played_Consecutive",analytics.DaysPlayedConsecutive.ToString()},
                {"Sessions_Played",analytics.Session.ToString()},
                {"Resource_Spent_Buildings_Coins",analytics.SpentBuildingsCoinsOnIsland.ToString()},
                {"Resource_Spent_Buildings_Gems",analytics.SpentBuildingsGemsOnIsland.ToString()},
                {"Resource_Earned_Coins",analytics.EarnedCoinsOnIsland.ToString()},
                {"Resource_Spent_Stolen",analytics.StolenGoldToLog.ToString()}


            });

            AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string>
            {
                {"Resource", UserResources.Spins.ToString()},
                {"Resource_Value", spinsAmount.ToString()},
                {"Source", "PassIsland"}
            });
        }, true, false);
        InventoryManager.instance.AddResource(UserResources.Spins, spinsAmount, () =>
        {
        }, true);
    }

    /// <summary>
    /// Shows a 20-spin gain with its own literal, the same number AddSpinsAfterComplete grants,
    /// then refreshes the spin counters.
    /// </summary>
    void UpdateHUD()
    {
        InventoryManager.instance.UpdateSpinsLeft();
        app.view.rouletteView.ShowEarnSpinsFromRoulette(20);
        app.view.rouletteView.UpdateSpinsValueHUD();
    }

    /// <summary>
    /// Turns the roulette to the MoreSpins slice and, once it arrives, plays the spins icon and
    /// earn effect through SpinFillAnimation.
    /// </summary>
    void SetRouletteToSpinSlice()
    {
        Roulette _myRoulette = app.model.RouletteModel.rouletteReference;
        _myRoulette.GoToSlice(_myRoulette.GetSliceByName("MoreSpins"), SpinFillAnimation);
    }

    void SpinFillAnimation()
    {
        Roulette _myRoulette = app.model.RouletteModel.rouletteReference;
        app.controller.rouletteController.PlayIconAnimation("spins", _myRoulette.GetSliceByName("MoreSpins"));
        app.view.rouletteView.rouletteFX.PlayFX("EarnSpins");
    }

    /// <summary>
    /// Advances the player island number in the model and asks the roulette view to refresh its
    /// per-world sprite.
    /// </summary>
    void UpgradeIsland()
    {
        app.model.IslandsModel.PlayerIsland.IslandNumber++;
        app.view.rouletteView.SetRouletteSpritePerWorld(null);
    }

    void ResetIsland()
    {
        IslandUtils.ResetIsland(app.model.IslandsModel.PlayerIsland.IslandNumber);
        app.hudManager.popUpsHandler.buildPopUp.ResetAllItems();
    }

    /// <summary>
    /// AddComponent adds a new instance on each call, so calling this twice can leave two
    /// BouncyObject components on each building base.
    /// </summary>
    public void AddBouceToBuildings()
    {
        Island _island = app.model.IslandsModel.PlayerIsland;
        for (int i = 0; i < _island.BuildingBases.Count; i++)
        {
            _island.BuildingBases[i].gameObject.AddComponent<BouncyObject>();
        }
    }

    /// <summary>
    /// Applies a landed shot to IslandsModel.BuildingBaseToBeHit, which DamageBuilding sets, so
    /// "damage.building" must run before this. The hit effect then plays and the attack island
    /// shakes.
    /// </summary>
    void CannonBallHitBuilding()
    {
        // A negative level means DamageBuilding has taken the last level away: the building is
        // hidden and its smoke removed; otherwise the base is downgraded and smoke moves to the
        // building now current.
        if (app.model.IslandsModel.BuildingBaseToBeHit.CurrentActiveBuildingNumber < 0)
        {
            app.InGamePlayNotify("destroy.building", app.model.IslandsModel.BuildingBaseToBeHit);
            IslandUtils.KillSmokeFX(app.model.IslandsModel.BuildingBaseToBeHit.gameObject);
        }
        else
        {
            IslandUtils.DowngradeBuilding(app.model.IslandsModel.BuildingBaseToBeHit);
            IslandUtils.KillSmokeFX(app.model.IslandsModel.BuildingBaseToBeHit.gameObject);

            IslandUtils.GenerateSmokeFX(app.model.IslandsModel.BuildingBaseToBeHit.Buildings[app.model.IslandsModel.BuildingBaseToBeHit.CurrentActiveBuildingNumber]);
        }
        // Buildings[0] gives the effect position whatever the level, so the effect lands at the
        // base's first building.
        Vector3 attackPosition = app.model.IslandsModel.BuildingBaseToBeHit.Buildings[0].transform.position;
        app.hudManager.screenNavigationHandler.attackHUDHandler.PlayAttackHitFX(attackPosition);
        AddShakeToIsland(app.model.IslandsModel.AttackIsland);
    }

    /// <summary>
    /// Sets the steal screen, asks the server for steal targets for the given status, builds them
    /// through IslandUtils, and calls islandReadyCB, if any, once they exist.
    /// </summary>
    public virtual void GenerateIslandsToSteal(GameStatus gameStatus, Action islandReadyCB = null)
    {
        FlowManager.SetScreen(FlowManager.screen.StealIsland);
        UserDB.GetStealTargets(gameStatus, (List<StealIsland> stealIslands) =>
        {
            IslandUtils.GenerateIslandsToSteal(stealIslands, () =>
            {
                if (islandReadyCB != null)
                {
                    islandReadyCB();
                }
            });
        });
    }

    /// <summary>
    /// Fills the attack island from the server's target. With no user id or no active island, a bot
    /// island is generated and its social info, active island and star count are derived from the
    /// generated AttackIsland; otherwise the owner's active island is copied with its buildings,
    /// damage and shield count. Both paths show the target's social panel and stars, then start
    /// ExecuteNextAttackIsland, whose callback is islandReadyCB.
    /// </summary>
    public virtual void GenerateIslandToAttack(GameStatus gameStatus, Action islandReadyCB)
    {
        FlowManager.SetScreen(FlowManager.screen.AttackIsland);
        UserDB.GetAttackTarget(gameStatus, (userId, resources, activeIsland, social) =>
        {
            // Cleared on every server reply, so a coroutine still waiting from an earlier call
            // stays paused until this call's island is copied.
            canExecute = false;
            if (String.IsNullOrEmpty(userId) || activeIsland == null)
            {
                IslandUtils.GenerateIslandToAttack(null, () =>
                {
                    SocialInfo _socialBot = SocialInfo.FromBot();
                    ActiveIsland _activeIslandBot = ActiveIsland.FromBuildingBase(app.model.IslandsModel.AttackIsland);
                    Dictionary<UserResources, double> _userResourcesBot = new Dictionary<UserResources, double>
                    {
                        { UserResources.Exp, IslandUtils.GetStarsFromIslands(app.model.IslandsModel.AttackIsland) }
                    };

                    app.hudManager.popUpsHandler.attackTargetSocialHUD.StartSocialPanel(_socialBot);
                    app.hudManager.popUpsHandler.attackTargetSocialHUD.userStars.text = _userResourcesBot[UserResources.Exp].ToString();
                    canExecute = true;
                    StartCoroutine(ExecuteNextAttackIsland(_activeIslandBot, _socialBot, _userResourcesBot, islandReadyCB));
                });
            }
            else
            {
                Island _island = new Island();
                _island.OwnerId = userId;
                _island.IslandNumber = activeIsland.Id;
                // Shields and Exp are read from resources by key, so the server reply must contain
                // both or the indexer throws KeyNotFoundException; Shields is truncated from
                // double to int.
                _island.Shields = (int)resources[UserResources.Shields];
                // A fresh Island carries the owner id, island number and shield count into
                // CopyIsland together with the server's buildings and damage lists.
                IslandUtils.CopyIsland(app.model.IslandsModel.AttackIsland.gameObject, _island, _island.IslandNumber, activeIsland.Buildings, activeIsland.Damaged, () =>
                {
                    app.hudManager.popUpsHandler.attackTargetSocialHUD.StartSocialPanel(social);
                    app.hudManager.popUpsHandler.attackTargetSocialHUD.userStars.text = resources[UserResources.Exp].ToString();
                    canExecute = true;
                    StartCoroutine(ExecuteNextAttackIsland(activeIsland, social, resources, islandReadyCB));

                });
            }
        });
    }

    /// <summary>
    /// Waits for canExecute, then calls CopyIsland with FirstAttackIsland's object, AttackIsland
    /// and the same buildings and damage lists, and records the target's social info and star count
    /// on FirstAttackIsland. callback runs only after that copy calls back, so islandReadyCB runs
    /// after both CopyIsland calls have finished.
    /// </summary>
    System.Collections.IEnumerator ExecuteNextAttackIsland(ActiveIsland activeIsland, SocialInfo social, Dictionary<UserResources, double> resources, Action callback = null)
    {
        //wait for the first attack island to start up and fill before using it again
        while (canExecute == false)
            yield return null;

        IslandUtils.CopyIsland(app.model.IslandsModel.FirstAttackIsland.island.gameObject, app.model.IslandsModel.AttackIsland, app.model.IslandsModel.AttackIsland.IslandNumber, activeIsland.Buildings, activeIsland.Damaged, () =>
        {
            app.model.IslandsModel.FirstAttackIsland.social = social;
            app.model.IslandsModel.FirstAttackIsland.stars = resources[UserResources.Exp];
            if (callback != null)
                callback();
        });
    }

    public void EnableAttackButtons(Island island)
    {
        for (int i = 0; i < app.model.IslandsModel.PlayerIsland.BuildingBases.Count; i++)
        {
            app.model.IslandsModel.AttackIsland.BuildingBases[i].EnableTargetButton();
        }
    }

    /// <summary>
    /// Offers the choose button only on bases whose current building type, cast to int, was not
    /// already picked in this mystery, so each type can be guessed once. CurrentActiveBuilding is
    /// read on every base, so none may be null here.
    /// </summary>
    public void EnableMysteryButtons()
    {
        for (int i = 0; i < app.model.IslandsModel.PlayerIsland.BuildingBases.Count; i++)
        {
            if (app.model.IslandsModel.WasBuildingWasSelectecOnMystery
                ((int)app.model.IslandsModel.PlayerIsland.BuildingBases[i].CurrentActiveBuilding.BuildingType) == false)
                app.model.IslandsModel.PlayerIsland.BuildingBases[i].EnableChooseMysteryButton();
        }
    }

    public void DisableMysteryButtons()
    {
        for (int i = 0; i < app.model.IslandsModel.PlayerIsland.BuildingBases.Count; i++)
        {
            app.model.IslandsModel.PlayerIsland.DisableActionButtons();
        }
    }

    /// <summary>
    /// Virtual, so a subclass may change which buttons an attack turns off.
    /// </summary>
    public virtual void DisableAttackButtons(Island island)
    {
        island.DisableActionButtons();
        app.hudManager.powerUpHud.DeactivateButton(UserResources.CPowerShot);
    }

    /// <summary>
    /// Routes a finished purchase: a base whose level equals MaxBuildingsPerBase sends
    /// "building.max.level.reached" with its island, itself and the amount; any other level sends
    /// "remove.funds" with the amount directly.
    /// </summary>
    protected void CheckBuildingProgression(BuildingBase buildingBase, double amountSpent)
    {
        // Equality test: a level above MaxBuildingsPerBase would also take the "remove.funds"
        // branch.
        if (buildingBase.CurrentActiveBuildingNumber == BuildingBase.MaxBuildingsPerBase)
        {
            app.InGamePlayNotify("building.max.level.reached", null, buildingBase.Island, buildingBase, amountSpent);
        }
        else
        {
            app.InGamePlayNotify("remove.funds", null, amountSpent);
        }
    }

    /// <summary>
    /// Does nothing for an incomplete island. For a completed last island (number at least
    /// TotalIslands - 1) it only sends "remove.funds"; for any other completed island it blocks
    /// touches and sends "island.is.complete" with the island and amount after a delay of 3.
    /// Example with TotalIslands 10: completing island 4 schedules completion, completing island 9
    /// just removes funds.
    /// </summary>
    void CheckIslandProgression(Island island, double amountSpent)
    {
        bool _islandComplete = IsIslandComplete(island);
        if (_islandComplete)
        {
            if (island.IslandNumber >= app.serverJsonManager.GetIntField("TotalIslands") - 1)
            {
                app.InGamePlayNotify("remove.funds", null, amountSpent);
                return;
            }
            app.hudManager.interactionManager.DisableAllTouches();
            // Touches are blocked before the delay starts, so no input is taken while completion
            // is pending.
            this.ExecuteDelayed(() => app.InGamePlayNotify("island.is.complete", null, island, amountSpent), 3);
        }
    }

    /// <summary>
    /// True only when every base is at MaxBuildingsPerBase and not damaged; one low or damaged base
    /// makes it false. An island with no bases counts as complete.
    /// </summary>
    public bool IsIslandComplete(Island island)
    {
        int amountOfBuildings = island.BuildingBases.Count;
        bool islandComplete = true;
        for (int i = 0; i < amountOfBuildings; i++)
        {
            // Every base is checked without stopping early; the result equals stopping at the
            // first failing base.
            if (island.BuildingBases[i].CurrentActiveBuildingNumber < BuildingBase.MaxBuildingsPerBase || island.BuildingBases[i].IsDamaged == true)
            {
                islandComplete = false;
            }
        }
        return islandComplete;
    }

    void CompletedIsland(Island island)
    {
        island.IsCompleted = true;
    }

    /// <summary>
    /// Applies one hit, or two with the power shot. A hit on an undamaged base only marks it
    /// damaged; a hit on a damaged base with level 0 or more sets CurrentActiveBuilding to the
    /// building at the current level and lowers the level by one. Example: an undamaged base at
    /// level 2 hit with the power shot becomes damaged, then drops to level 1; a damaged base at
    /// level 0 drops to -1, which CannonBallHitBuilding treats as destroyed.
    /// </summary>
    void DamageBuilding(BuildingBase buildingBase)
    {
        int _hits = 1;
        // isPowerShotEnabled is read here but cleared later by TryToDamageTarget, after the shot
        // has been credited.
        if (app.model.IslandsModel.isPowerShotEnabled)
        {
            _hits = 2;
        }
        for (int i = 0; i < _hits; i++)
        {
            // A damaged base already at -1 takes no further change from extra hits.
            if (buildingBase.IsDamaged)
            {
                if (buildingBase.CurrentActiveBuildingNumber >= 0)
                {
                    buildingBase.CurrentActiveBuilding = buildingBase.Buildings[buildingBase.CurrentActiveBuildingNumber];
                    buildingBase.CurrentActiveBuildingNumber--;
                }
            }
            else
            {
                buildingBase.IsDamaged = true;
            }
        }
        // Stored even when nothing changed, so CannonBallHitBuilding always works on the last
        // targeted base.
        app.model.IslandsModel.BuildingBaseToBeHit = buildingBase;
    }

    /// <summary>
    /// Hides the current building by scaling it to zero rather than destroying it, and clears the
    /// damage flag so the base is no longer treated as damaged.
    /// </summary>
    void DestroyBuilding(BuildingBase buildingBase)
    {
        // The building is picked by CurrentActiveBuilding.CurrentBuildingNumber, not by the base's
        // CurrentActiveBuildingNumber.
        buildingBase.Buildings[buildingBase.CurrentActiveBuilding.CurrentBuildingNumber].transform.localScale = Vector3.zero;
        buildingBase.IsDamaged = false;
    }

    /// <summary>
    /// Resolves one shot at a target base. A shielded island yields 100000 through "hit.shield"; an
    /// unshielded one yields 300000 through "damage.building"; the power shot doubles either,
    /// giving 200000 or 600000. The amount is logged to analytics and quests and credited: locally
    /// plus a server attack or power-shot call for a real owner, or through AddResource for a
    /// dummy. The resulting app.gameStatus is what CheckIfAttackEnds reads next.
    /// </summary>
    void TryToDamageTarget(BuildingBase buildingBase)
    {
        int collectAmount = 300000;
        string message = string.Empty;
        int flagForGetStar = -1;
        bool shieldFlag = false;

        app.hudManager.powerUpHud.Dismiss();

        app.controller.questController.EventProgress(QuestType.AttackAction, QuestSources.Any, "Any");
        QuestSources attackQuestSource = QuestSources.Any;
        // The quest source starts as Any. The friend-list lookup assigns Friend inside its
        // callback, and the delayed quest events read the same captured variable after a delay of
        // 3, so Friend is reported only if the list has returned by then. In revenge mode, Revenge
        // is used unless this is the first attack target.
        if (!SocialManager.instance.isRevengeActive)
        {
            SocialManager.instance.GetAttackFriendList((list) =>
            {
                int index = list.FindIndex(f => f.Id == buildingBase.Island.OwnerId);
                if (index >= 0)
                {
                    attackQuestSource = QuestSources.Friend;
                }
            }, true);
        }
        else if (!app.hudManager.popUpsHandler.attackSocialList.isFirstAttackTarget)
        {
            attackQuestSource = QuestSources.Revenge;
        }

        // The shield count is only read here; the shield hit itself goes through the "hit.shield"
        // notification.
        if (buildingBase.Island.Shields > 0)
        {
            collectAmount = 100000;
            if (app.model.IslandsModel.isPowerShotEnabled)
            {
                collectAmount *= 2;
            }
            this.ExecuteDelayed(() => app.controller.questController.EventProgress(QuestType.AttackAction, attackQuestSource, "Shield"), 3);
            app.InGamePlayNotify("hit.shield", buildingBase.Island, buildingBase);
            message = string.Format(Localization.Instance.GetText(Localization.Instance.keys.message_attack_hitDefense),
                app.hudManager.popUpsHandler.attackTargetSocialHUD.userName.text,
                NumberFormatter.ToFormattedString(collectAmount));
            this.ExecuteDelayed(PlayCannonShootSFX, 0.5f);

            shieldFlag = true;
        }
        else if (buildingBase.Island.Shields <= 0)
        {
            if (app.model.IslandsModel.isPowerShotEnabled)
            {
                collectAmount *= 2;
            }
            PlayCannonShootSFX();
            app.InGamePlayNotify("damage.building", buildingBase);
            string _buildingType = Localization.Instance.GetText("buildings_" + buildingBase.CurrentActiveBuilding.BuildingType.ToString().ToLower());
            message = string.Format(Localization.Instance.GetText(Localization.Instance.keys.message_attack_hitDamage),
                _buildingType,
                NumberFormatter.ToFormattedString(collectAmount));
            // Read after "damage.building" is sent: 1 when the base level is -1 or lower, else 0.
            // It stays -1 on a shield hit and is passed to the server attack call.
            flagForGetStar = (buildingBase.CurrentActiveBuildingNumber <= -1) ? 1 : 0;
            this.ExecuteDelayed(() =>
            {
                app.controller.questController.EventProgress(QuestType.AttackAction, attackQuestSource, "Building");
                app.controller.questController.EventProgress(QuestType.AttackAction, attackQuestSource, buildingBase.CurrentActiveBuilding.BuildingType.ToString());
            }, 3);

            shieldFlag = false;
        }
        // Adds the shot's amount to the island's earned-coins analytics for shield and building
        // hits alike; the returned analytics replace the user model's copy.
        UserDB.SetAnalytics(new Dictionary<string, double>(), new Dictionary<string, double>
        {
            {"EarnedCoinsOnIsland", collectAmount }
        }, analytics =>
        {
            app.model.UserModel.Analytics = analytics;
        });
        this.ExecuteDelayed<string>(app.hudManager.popUpsHandler.BottomMessageBox.SetToAttack, message, 3.5f);
        // An empty owner id marks a dummy target.
        if (!String.IsNullOrEmpty(buildingBase.Island.OwnerId))
        {
            InventoryManager.instance.UpdateLocalResource(UserResources.Cash, collectAmount, false, false);
            if (app.model.IslandsModel.isPowerShotEnabled)
            {
                // With the power shot only GAMEPLAY_ATTACK_POWER2 leads to GAMEPLAY_ATTACK and
                // another round; the flag is then cleared and the deck is told it is in power-shot
                // mode.
                GameStatus _status = GameStatus.GAMEPLAY_DEFAULT;
                if (app.gameStatus == GameStatus.GAMEPLAY_ATTACK_POWER2)
                {
                    _status = GameStatus.GAMEPLAY_ATTACK;
                }
                app.gameStatus = _status;
                UserDB.PowerShot(buildingBase.Island.OwnerId, buildingBase.Island.IslandNumber, (int)buildingBase.CurrentActiveBuilding.BuildingType, collectAmount, flagForGetStar, _status);
                app.model.IslandsModel.isPowerShotEnabled = false;
                app.view.deckView.isOnPowerShotMode = true;
            }
            else
            {
                // Without the power shot, either GAMEPLAY_ATTACK2 or GAMEPLAY_ATTACK_POWER2 leads
                // to GAMEPLAY_ATTACK and another round; the new status is set locally and sent
                // with the attack.
                GameStatus _status = GameStatus.GAMEPLAY_DEFAULT;
                if (app.gameStatus == GameStatus.GAMEPLAY_ATTACK2 ||
                    app.gameStatus == GameStatus.GAMEPLAY_ATTACK_POWER2)
                {
                    _status = GameStatus.GAMEPLAY_ATTACK;
                }
                app.gameStatus = _status;
                UserDB.AttackTarget(buildingBase.Island.OwnerId, buildingBase.Island.IslandNumber, (int)buildingBase.CurrentActiveBuilding.BuildingType, collectAmount, flagForGetStar, _status);
            }
        }
        else
        {
            if (app.gameStatus >= GameStatus.GAMEPLAY_DEFAULT)
            {
                GameStatus _status = GameStatus.GAMEPLAY_DEFAULT;
                if (app.gameStatus == GameStatus.GAMEPLAY_ATTACK2 ||
                    app.gameStatus == GameStatus.GAMEPLAY_ATTACK_POWER2)
                {
                    _status = GameStatus.GAMEPLAY_ATTACK;
                }
                // For a dummy target the server receives only the status change, which
                // UpdateGameplayStatus also sets locally.
                UserDB.UpdateGameplayStatus(_status, null, true);
            }

            // The dummy amount reaches local cash through AddResource, and the power-shot flag is
            // cleared here as well.
            InventoryManager.instance.AddResource(UserResources.Cash, collectAmount);
            app.model.IslandsModel.isPowerShotEnabled = false;
        }

        // Quest progress and the three analytics events run for every shot, dummy or real, shield
        // or building.
        app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Attack, UserResources.Cash.ToString(), collectAmount);
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Attack",
            new Firebase.Analytics.Parameter("TargetIs", String.IsNullOrEmpty(buildingBase.Island.OwnerId) ? "Dummy" : "Player"),
            new Firebase.Analytics.Parameter("Hit", shieldFlag ? "Shield" : "Building"),
            new Firebase.Analytics.Parameter("Value", (long)collectAmount)
            );

        Firebase.Analytics.FirebaseAnalytics.LogEvent(
            Firebase.Analytics.FirebaseAnalytics.EventEarnVirtualCurrency,
            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, collectAmount),
            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "Attack")
            );

        AnalyticsPlugin.LogEvent("Resource_Earn", new Dictionary<string, string>
        {
            {"Resource", UserResources.Cash.ToString()},
            {"Resource_Value", collectAmount.ToString()},
            {"Source", "Attack"}
        });
    }

    void PlayCannonShootSFX()
    {
        SoundManager.instance.PlaySoundEffect(AudioNames.Attack_CannonFire.ToString());
    }

    /// <summary>
    /// Reads the status TryToDamageTarget left: GAMEPLAY_ATTACK or GAMEPLAY_ATTACK2 asks for
    /// another attack round, anything else returns. Example: a hit from GAMEPLAY_ATTACK2 leaves
    /// GAMEPLAY_ATTACK, so the next round follows; a hit from GAMEPLAY_ATTACK leaves
    /// GAMEPLAY_DEFAULT, so the attack ends.
    /// </summary>
    void CheckIfAttackEnds()
    {
        if (app.gameStatus == GameStatus.GAMEPLAY_ATTACK ||
            app.gameStatus == GameStatus.GAMEPLAY_ATTACK2)
        {
            app.InGamePlayNotify("next.attack.process");
        }
        else
        {
            app.InGamePlayNotify("back.attack");
        }
    }

    /// <summary>
    /// Same rule for stealing; note that "cash.king.guess" only ever leaves GAMEPLAY_STEAL or
    /// GAMEPLAY_DEFAULT, so after a player steal only GAMEPLAY_STEAL continues.
    /// </summary>
    void CheckIfStealEnds()
    {
        if (app.gameStatus == GameStatus.GAMEPLAY_STEAL ||
            app.gameStatus == GameStatus.GAMEPLAY_STEAL_ONEOFF ||
            app.gameStatus == GameStatus.GAMEPLAY_STEAL_TWOOFF)
        {
            app.InGamePlayNotify("next.steal.process");
        }
        else
        {
            app.InGamePlayNotify("end.steal");
        }
    }

    /// <summary>
    /// Sets the BuildFunds notification flag when current cash covers at least one pending build or
    /// repair, then lets the HUD show or hide its notification icon. The flag is cleared first, so
    /// a stale true never survives a scan that finds nothing.
    /// </summary>
    public void CheckIfHaveEnoughFunds()
    {
        InventoryManager.instance.GetResource(UserResources.Cash, this.addAction<double>(cash =>
        {
            List<BuildingBase> _buildingBaseList = app.model.IslandsModel.PlayerIsland.BuildingBases;
            // BuildFunds indexes the list created at "start.one", so that list must exist before
            // this callback runs.
            app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.BuildFunds] = false;

            for (int i = 0; i < _buildingBaseList.Count; i++)
            {
                BuildingBase _buildingBase = _buildingBaseList[i];
                // Order of checks: a damaged base needs half its current price; a built base below
                // the top level needs the next level's price; an empty base needs the first level's
                // price. The first affordable base stops the scan.
                if (_buildingBase.CurrentActiveBuilding != null)
                {
                    if (_buildingBase.IsDamaged)
                    {
                        // Example: a damaged base whose current price is 1000 qualifies with 500
                        // cash or more. A base at the top level and undamaged matches neither
                        // check and is skipped.
                        double repairPrice = _buildingBase.Buildings[_buildingBase.CurrentActiveBuildingNumber].Price;
                        if ((repairPrice / 2) <= cash)
                        {
                            app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.BuildFunds] = true;
                            break;
                        }
                    }
                    else if (_buildingBase.CurrentActiveBuildingNumber < BuildingBase.MaxBuildingsPerBase)
                    {
                        double upgradePrice = _buildingBase.Buildings[_buildingBase.CurrentActiveBuildingNumber + 1].Price;
                        if (upgradePrice <= cash)
                        {
                            app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.BuildFunds] = true;
                            break;
                        }
                    }
                }
                else if (_buildingBase.Buildings[0] != null)
                {
                    if (_buildingBase.Buildings[0].Price <= cash)
                    {
                        app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.BuildFunds] = true;
                        break;
                    }
                }
            }
            // Called after every scan, whatever the result, so the HUD icon follows the flag.
            app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.TryToShowGenericNotificationIcon();
        }), true);
    }

    /// <summary>
    /// Damaged bases are repaired, all others upgraded; the popup item is passed through unchanged.
    /// </summary>
    private void TryToUpgradeBuilding(BuildingBase buildingBase, BuildPopUpItem buildPopUpItem = null)
    {
        if (!buildingBase.IsDamaged)
        {
            UpgradeBuilding(buildingBase, buildPopUpItem);
        }
        else if (buildingBase.IsDamaged)
        {
            RepairBuilding(buildingBase, buildPopUpItem);
        }
    }

    /// <summary>
    /// Repair costs half the current building's price, rounded down: 1001 gives 500. With enough
    /// cash the full price is paid in cash. Otherwise the shortfall against floored cash goes to
    /// the gem offer popup, and on purchase the repair runs spending the cash balance as fetched,
    /// with the repair price as fullPrice and the gem cost as gemsPrice. Example: price 500 and
    /// cash 320 give a 180 shortfall.
    /// </summary>
    private void RepairBuilding(BuildingBase buildingBase, BuildPopUpItem buildPopUpItem = null)
    {
        double price = Math.Floor(buildingBase.CurrentActiveBuilding.Price * 0.5);

        InventoryManager.instance.CanBuy(UserResources.Cash, price, this.addAction<bool>((canBuy) =>
        {
            if (canBuy)
            {
                ExecuteRepairBuilding(price, price, 0, buildingBase, buildPopUpItem);
                app.controller.questController.EventProgress(QuestType.RepairAction, QuestSources.Any, "Any");
            }
            else
            {
                InventoryManager.instance.GetResource(UserResources.Cash, cash =>
                {
                    double missingPrice = price - Math.Floor(cash);
                    // When the offer popup closes while the build popup is still open, gestures
                    // are turned off again.
                    app.hudManager.popUpsHandler.contextualOfferPopup.OnPopupClosedEvent += () =>
                    {
                        if (app.hudManager.popUpsHandler.buildPopUp.isActiveAndEnabled)
                        {
                            app.hudManager.interactionManager.DisableGestures();
                        }
                    };
                    app.hudManager.popUpsHandler.contextualOfferPopup.Open(missingPrice, UserResources.Cash, this.addAction<int>((gemsPrice) =>
                    {
                        ExecuteRepairBuilding(cash, price, gemsPrice, buildingBase, buildPopUpItem);
                    }));
                }, true);
            }
        }));
    }

    /// <summary>
    /// Applies a repair locally first, then confirms it with the server. price is the cash part
    /// actually deducted and fullPrice the whole repair cost; they differ when gems covered a
    /// shortfall. On the server reply, analytics are logged, resources and treasures are replaced
    /// with the server's values, and CheckBuildingProgression runs with fullPrice.
    /// </summary>
    private void ExecuteRepairBuilding(double price, double fullPrice, int gemsPrice, BuildingBase buildingBase, BuildPopUpItem buildPopUpItem = null)
    {
        // The chest check sees the full cost, including any part paid with gems.
        ShopController.CheckIfWillWinChests(fullPrice);

        buildingBase.IsDamaged = false;
        IslandUtils.SetBuildingSpriteAfterRepair(buildingBase);
        IslandUtils.KillSmokeFX(buildingBase.gameObject);
        SoundManager.instance.PlaySoundEffect("Build_Build");

        // A UnityEngine.Object converts to false when null or destroyed, so a missing or destroyed
        // popup item takes the island animation.
        if (buildPopUpItem)
        {
            buildingBase.DisableTargetButton();
            BuildingUpgradeAnimation(buildPopUpItem);
        }
        else
        {
            BuildingUpgradeAnimationFromIsland(buildingBase);
        }
        buildingBase.UpdateCurrentSprite();
        // Only the cash part is deducted locally before the server replies; the server's resource
        // values replace local ones in the callback.
        InventoryManager.instance.UpdateLocalResource(UserResources.Cash, -price, false, true);
        UserDB.PurchaseIslandBuilding(buildingBase.Island.IslandNumber, (int)buildingBase.CurrentActiveBuilding.BuildingType, price,
        (Dictionary<UserResources, double> userResources, Treasures treasures, ActiveIsland activeIsland) =>
        {
            UserDB.SetAnalytics(new Dictionary<string, double>(), new Dictionary<string, double>
            {
                {"SpentBuildingsCoinsOnIsland", price},
                {"SpentBuildingsGemsOnIsland", gemsPrice}
            }, analytics =>
            {
                app.model.UserModel.Analytics = analytics;
                // Example key: building type 3 at building number 2 gives RepairBuilding_3-2.
                string analyticsRepairKey = string.Format("RepairBuilding_{0}-{1}", (int)buildingBase.CurrentActiveBuilding.BuildingType, buildingBase.CurrentActiveBuilding.CurrentBuildingNumber);
                if (gemsPrice > 0)
                {
                    InventoryManager.instance.GetResources((usrResources) =>
                    {
                        List<Firebase.Analytics.Parameter> analyticsParams = new List<Firebase.Analytics.Parameter>();
                        analyticsParams.Add(new Firebase.Analytics.Parameter("item", analyticsRepairKey));
                        analyticsParams.Add(new Firebase.Analytics.Parameter("spend_amount", gemsPrice));
                        // Only positive balances are added as wallet parameters.
                        foreach (var key in usrResources.Keys)
                        {
                            if (usrResources[key] > 0)
                            {

                                analyticsParams.Add(new Firebase.Analytics.Parameter("wallet_" + key.ToString(), usrResources[key]));
                            }
                        }
                        Firebase.Analytics.FirebaseAnalytics.LogEvent("PremiumSpend",
                            analyticsParams.ToArray());
                    }, true, true);
                }
                if (price > 0)
                {
                    Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
                        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
                        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, (int)price),
                        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, analyticsRepairKey)
                    );
                }

                AnalyticsPlugin.LogEvent("Build", new Dictionary<string, string>
                {
                    {"Purchases_Total", analytics.PurchasesTotal.ToString()},
                    {"Resource", gemsPrice > 0 ? "Gems" : "Cash"},
                    {"Resource_Value", gemsPrice > 0 ? gemsPrice.ToString() : price.ToString()},
                    {"Resource_Value_Wallet", gemsPrice > 0 ? userResources[UserResources.Gems].ToString() : userResources[UserResources.Cash].ToString()},
                    {"Type", buildingBase.CurrentActiveBuilding.BuildingType.ToString()},
                    {"Status", buildingBase.CurrentActiveBuilding.CurrentBuildingNumber.ToString()},
                    {"Repair", "true"}
                });

                // Resource_Purchased_Value is the cash bought with gems: fullPrice 500 with 320
                // paid in cash gives 180.
                if (gemsPrice > 0)
                {
                    AnalyticsPlugin.LogEvent("Resource_Spend", new Dictionary<string, string>
                    {
                        {"Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString()},
                        {"Wallet_Shields", userResources[UserResources.Shields].ToString()},
                        {"Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString()},
                        {"Resource", UserResources.Gems.ToString()},
                        {"Resource_Value", gemsPrice.ToString()},
                        {"Item", analyticsRepairKey},
                        {"Resource_Purchased", UserResources.Cash.ToString()},
                        {"Resource_Purchased_Value", (fullPrice - price).ToString()}
                    });
                }
                else if (price > 0)
                {
                    AnalyticsPlugin.LogEvent("Resource_Spend", new Dictionary<string, string>
                    {
                        {"Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString()},
                        {"Wallet_Shields", userResources[UserResources.Shields].ToString()},
                        {"Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString()},
                        {"Resource", UserResources.Cash.ToString()},
                        {"Resource_Value", price.ToString()},
                        {"Item", "null"},
                        {"Resource_Purchased", analyticsRepairKey},
                        {"Resource_Purchased_Value", price.ToString()}
                    });
                }

            });
            // Quest progress counts only the cash part, truncated to int.
            app.controller.questController.EventProgress(QuestType.SpendResource, QuestSources.Repair, UserResources.Cash.ToString(), (int)price);
            InventoryManager.instance.UpdateAllLocalResources(userResources, true);
            InventoryManager.instance.UpdateLocalTreasure(treasures);
            // Runs after resources are synced, with fullPrice, so "remove.funds" and the
            // completion data carry the whole cost, gem part included.
            CheckBuildingProgression(buildingBase, fullPrice);
            IslandUtils.UpdatePlayerPropertiesFirebase();
        });
    }

    /// <summary>
    /// Price selection: an empty base costs the first building's price, a built base below the top
    /// level costs the next one's, and a base at the top level leaves the price at 0. When cash is
    /// short the gem offer opens for the difference against floored cash and, on purchase, the
    /// upgrade spends the cash balance as fetched, with the whole price as fullPrice. Example:
    /// price 1000 and cash 750 give a 250 shortfall for gems.
    /// </summary>
    protected virtual void UpgradeBuilding(BuildingBase buildingBase, BuildPopUpItem buildPopUpItem = null)
    {
        double _buildingPrice = 0;
        if (buildingBase.CurrentActiveBuilding == null)
        {
            _buildingPrice = buildingBase.Buildings[0].Price;
        }
        else if (buildingBase.CurrentActiveBuildingNumber < BuildingBase.MaxBuildingsPerBase)
        {
            // Next level price is read at index level + 1, only below the top level.
            _buildingPrice = buildingBase.Buildings[buildingBase.CurrentActiveBuildingNumber + 1].Price;
        }

        InventoryManager.instance.CanBuy(UserResources.Cash, _buildingPrice, this.addAction<bool>((canBuy) =>
        {
            // Upgrades stop at the top level; at or above it, or when cash is short, the flow goes
            // to the gem offer instead.
            if (canBuy && buildingBase.CurrentActiveBuildingNumber < BuildingBase.MaxBuildingsPerBase)
            {
                ExecuteUpgradeBuilding(_buildingPrice, _buildingPrice, 0, buildingBase, buildPopUpItem);
            }
            else
            {
                InventoryManager.instance.GetResource(UserResources.Cash, cash =>
                {
                    double price = _buildingPrice - Math.Floor(cash);

                    // Unlike the repair path, this handler disables gestures on every close,
                    // whether or not the build popup is open.
                    app.hudManager.popUpsHandler.contextualOfferPopup.OnPopupClosedEvent += () =>
                    {
                        app.hudManager.interactionManager.DisableGestures();
                    };
                    app.hudManager.popUpsHandler.contextualOfferPopup.Open(price, UserResources.Cash, this.addAction<int>((gemsPrice) =>
                    {
                        ExecuteUpgradeBuilding(cash, _buildingPrice, gemsPrice, buildingBase, buildPopUpItem);
                    }));
                }, true);
            }
        }));
    }

    /// <summary>
    /// Spawns the builders, plays the build sound, moves the base to its next building, deducts the
    /// cash part locally, then records the purchase on the server. CurrentActiveBuilding must be
    /// updated before UpdateCurrentSprite and before the server call, which sends the new
    /// building's type.
    /// </summary>
    void ExecuteUpgradeBuilding(double price, double fullPrice, int gemsPrice, BuildingBase buildingBase, BuildPopUpItem buildPopUpItem = null)
    {
        ShopController.CheckIfWillWinChests(fullPrice);

        GameObject myBuilder = Instantiate(app.inGameObjectReferences.builders, buildingBase.transform.position, Quaternion.identity);
        if (buildPopUpItem)
            BuildingUpgradeAnimation(buildPopUpItem);
        SoundManager.instance.PlaySoundEffect("Build_Build");

        // IsBuilt separates an upgrade of a standing building, where the old one scales down and
        // the next one scales up, from the first build on an empty base.
        if (buildingBase.IsBuilt) //IS UPGRADE
        {
            buildingBase.CurrentActiveBuilding.gameObject.AddComponent<ScaleDownBuilding>();
            buildingBase.UpdateCurrentActiveBuilding();
            buildingBase.CurrentActiveBuilding.gameObject.AddComponent<ScaleUpBuilding>();
        }
        else if (!buildingBase.IsBuilt) //IS FIRST BUILDING
        {
            // On a first build the flag is set before the level is advanced, and the current
            // building is then taken from Buildings at that new level.
            buildingBase.IsBuilt = true;
            buildingBase.UpdateCurrentActiveBuildingNumber();
            buildingBase.CurrentActiveBuilding = buildingBase.Buildings[buildingBase.CurrentActiveBuildingNumber];
            buildingBase.CurrentActiveBuilding.gameObject.AddComponent<ScaleUpBuilding>();
        }

        if (!buildPopUpItem)
            BuildingUpgradeAnimationFromIsland(buildingBase);

        buildingBase.UpdateCurrentSprite();
        InventoryManager.instance.UpdateLocalResource(UserResources.Cash, -price, false, true);
        // On the server reply: quest build events, analytics for the cash and gem parts, resources
        // and treasures replaced with the server's values, a star spawned at the new building, the
        // spend quest event, and finally CheckBuildingProgression with fullPrice, which may lead
        // to the max-level and island-complete notifications.
        UserDB.PurchaseIslandBuilding(buildingBase.Island.IslandNumber, (int)buildingBase.CurrentActiveBuilding.BuildingType, price,
        (Dictionary<UserResources, double> userResources, Treasures treasures, ActiveIsland activeIsland) =>
        {
            app.controller.questController.EventProgress(QuestType.BuildAction, QuestSources.Any, "Any");
            app.controller.questController.EventProgress(QuestType.BuildAction, QuestSources.Any, buildingBase.CurrentActiveBuilding.BuildingType.ToString());
            UserDB.SetAnalytics(new Dictionary<string, double>(), new Dictionary<string, double>
            {
                {"SpentBuildingsCoinsOnIsland", price},
                {"SpentBuildingsGemsOnIsland", gemsPrice}
            }, analytics =>
            {
                app.model.UserModel.Analytics = analytics;
                string analyticsUpgradeKey = string.Format("BuyBuilding_{0}-{1}", (int)buildingBase.CurrentActiveBuilding.BuildingType, buildingBase.CurrentActiveBuilding.CurrentBuildingNumber);
                if (gemsPrice > 0)
                {
                    InventoryManager.instance.GetResources((usrResources) =>
                    {
                        List<Firebase.Analytics.Parameter> analyticsParams = new List<Firebase.Analytics.Parameter>();
                        analyticsParams.Add(new Firebase.Analytics.Parameter("item", analyticsUpgradeKey));
                        analyticsParams.Add(new Firebase.Analytics.Parameter("spend_amount", gemsPrice));
                        foreach (var key in usrResources.Keys)
                        {
                            if (usrResources[key] > 0)
                            {
                                analyticsParams.Add(new Firebase.Analytics.Parameter("wallet_" + key.ToString(), usrResources[key]));
                            }
                        }
                        Firebase.Analytics.FirebaseAnalytics.LogEvent("PremiumSpend",
                            analyticsParams.ToArray());
                    }, true, true);
                }
                if (price > 0)
                {
                    Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
                        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
                        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, price),
                        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, analyticsUpgradeKey)
                    );
                }

                AnalyticsPlugin.LogEvent("Build", new Dictionary<string, string>
                {
                    {"Purchases_Total", analytics.PurchasesTotal.ToString()},
                    {"Resource", gemsPrice > 0 ? "Gems" : "Cash"},
                    {"Resource_Value", gemsPrice > 0 ? gemsPrice.ToString() : price.ToString()},
                    {"Resource_Value_Wallet", gemsPrice > 0 ? userResources[UserResources.Gems].ToString() : userResources[UserResources.Cash].ToString()},
                    {"Type", buildingBase.CurrentActiveBuilding.BuildingType.ToString()},
                    {"Status", buildingBase.CurrentActiveBuilding.CurrentBuildingNumber.ToString()},
                    {"Repair", "false"}
                });

                if (gemsPrice > 0)
                {
                    AnalyticsPlugin.LogEvent("Resource_Spend", new Dictionary<string, string>
                    {
                        {"Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString()},
                        {"Wallet_Shields", userResources[UserResources.Shields].ToString()},
                        {"Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString()},
                        {"Resource", UserResources.Gems.ToString()},
                        {"Resource_Value", gemsPrice.ToString()},
                        {"Item", analyticsUpgradeKey},
                        {"Resource_Purchased", UserResources.Cash.ToString()},
                        {"Resource_Purchased_Value", (fullPrice - price).ToString()}
                    });
                }
                else if (price > 0)
                {
                    AnalyticsPlugin.LogEvent("Resource_Spend", new Dictionary<string, string>
                    {
                        {"Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString()},
                        {"Wallet_Shields", userResources[UserResources.Shields].ToString()},
                        {"Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString()},
                        {"Resource", UserResources.Cash.ToString()},
                        {"Resource_Value", price.ToString()},
                        {"Item", "null"},
                        {"Resource_Purchased", analyticsUpgradeKey},
                        {"Resource_Purchased_Value", price.ToString()}
                    });
                }
            });

            InventoryManager.instance.UpdateAllLocalResources(userResources, true);
            InventoryManager.instance.UpdateLocalTreasure(treasures);
            SpawnStar(buildingBase.CurrentActiveBuilding.transform.position);
            app.controller.questController.EventProgress(QuestType.SpendResource, QuestSources.Build, UserResources.Cash.ToString(), (int)price);
            IslandUtils.UpdatePlayerPropertiesFirebase();
            CheckBuildingProgression(buildingBase, fullPrice);
        });
    }

    /// <summary>
    /// Clears the item's current-buy mark, plays the builder animation at the item's base, hides
    /// that base's button and closes the popup window.
    /// </summary>
    public void BuildingUpgradeAnimation(BuildPopUpItem buildPopUpItem)
    {
        buildPopUpItem.isCurrentBuy = false;
        app.hudManager.screenNavigationHandler.constructionHUDManager.PlayBuilderAnimation(buildPopUpItem.buildingBaseReference.transform.position);
        buildPopUpItem.buildingBaseReference.ButtonPosition.gameObject.Deactivate();
        app.hudManager.popUpsHandler.buildPopUp.CloseOnBuyWindow();
    }

    /// <summary>
    /// Island-side counterpart with no popup: the builder animation plays at the current building
    /// and the base's button is hidden.
    /// </summary>
    public void BuildingUpgradeAnimationFromIsland(BuildingBase buildingBase)
    {
        app.hudManager.screenNavigationHandler.constructionHUDManager.PlayBuilderAnimation(buildingBase.CurrentActiveBuilding.transform.position);
        buildingBase.ButtonPosition.gameObject.Deactivate();
    }

    /// <summary>
    /// Runs Co_SpawnStar on this component, so the star is lost if the component is destroyed or
    /// its GameObject deactivated during the wait.
    /// </summary>
    protected void SpawnStar(Vector3 initialPosition)
    {
        StartCoroutine(Co_SpawnStar(initialPosition));
    }

    void SubtractIslandShield(Island island)
    {
    }

    /// <summary>
    /// Queues the "back.steal" notification with a delay of 1 through MethodSequencer.
    /// </summary>
    void EndStealProcess()
    {
        MethodSequencer _methodSequencer = new MethodSequencer();
        _methodSequencer.AddNotificationToQueue("back.steal", 1);
        _methodSequencer.StartSequence(this);
    }

    /// <summary>
    /// Resets the status and hides the multiplier icon at once, then leaves the cash-king HUD
    /// through a one-step sequence.
    /// </summary>
    public virtual void BackFromSteal()
    {
        app.gameStatus = GameStatus.GAMEPLAY_DEFAULT;
        app.hudManager.multipleActionsIndicator.HideIcon();

        MethodSequencer _methodSequencer = new MethodSequencer();
        _methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.BackFromCashKingHUD);
        _methodSequencer.StartSequence(this);
    }

    /// <summary>
    /// Moves from the main screen to the cash-king steal HUD in queued order: bunny hidden,
    /// roulette and island moved out, stats and sky animated, deck set to steal mode, screen faded,
    /// HUD opened, deck hidden, touches back without gestures, easy steal checked. The multiplier
    /// icon is queued only when the roulette multiplier is above 1.
    /// </summary>
    protected virtual void StartStealProcess()
    {
        MethodSequencer _methodSequencer = new MethodSequencer();
        _methodSequencer.AddToQueue(app.view.rewardVideoView.HideBunny);
        _methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.rouletteHUDHandler.MoveObject);
        _methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.constructionHUDManager.MoveIslandOut, 1);
        _methodSequencer.AddToQueue(app.hudManager.upperHUDHandler.mainGameplayStats.StartUIMovement);
        _methodSequencer.AddToQueue(app.view.rouletteView.PlaySkyMovementAnimation);
        _methodSequencer.AddToQueue(app.view.deckView.SetDeckToStealMode, 0.2f);
        _methodSequencer.AddToQueue(app.hudManager.popUpsHandler.FadeScreen, 1.3f);
        _methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.GoToCashKingHUD);
        _methodSequencer.AddToQueue<bool>(app.view.deckView.EnableDeckRenderer, false, 1);
        _methodSequencer.AddToQueue(app.hudManager.interactionManager.EnableAllTouches, 0.25f);
        _methodSequencer.AddToQueue(app.hudManager.interactionManager.DisableGestures);
        _methodSequencer.AddToQueue<bool>(app.view.deckView.ShowDeck, false, 1f);
        _methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.cashKingHUDHandler.CheckForEasyStealUse);
        if (app.model.RouletteModel.currentMultiplier > 1)
        {
            _methodSequencer.AddToQueue<int, Sprite>(app.hudManager.multipleActionsIndicator.ShowIcon, app.model.RouletteModel.currentMultiplier, app.inGameObjectReferences.stealIcon);
        }
        _methodSequencer.StartSequence(this);
    }

    /// <summary>
    /// Moves to the attack HUD in queued order. The revenge flag is cleared first;
    /// TryToDamageTarget reads it for the quest source. In a power-shot status touches stay off
    /// while the power-shot visuals play; otherwise touches return without gestures and the
    /// power-shot button is offered. Attack buttons are enabled last in either case.
    /// </summary>
    public virtual void AttackStartProcess()
    {
        MethodSequencer _methodSequencer = new MethodSequencer();
        _methodSequencer.AddToQueue(() => { SocialManager.instance.isRevengeActive = false; });
        _methodSequencer.AddToQueue(app.view.rewardVideoView.HideBunny);
        _methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.rouletteHUDHandler.MoveObject, 0.25f);
        _methodSequencer.AddToQueue(app.view.deckView.SetDeckToAttackMode, 1f);
        _methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.constructionHUDManager.MoveIslandOut);
        _methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.GoToAttackHUD, 0.25f);
        _methodSequencer.AddToQueue(app.view.rouletteView.PlaySkyMovementAnimation);
        _methodSequencer.AddToQueue(app.hudManager.upperHUDHandler.MoveAttackHUD);
        if (app.model.RouletteModel.currentMultiplier > 1)
        {
            _methodSequencer.AddToQueue<int, Sprite>(app.hudManager.multipleActionsIndicator.ShowIcon, app.model.RouletteModel.currentMultiplier, app.inGameObjectReferences.attackIcon);
        }

        // Both power-shot statuses, with or without the extra round, take the power-shot branch.
        if (app.gameStatus == GameStatus.GAMEPLAY_ATTACK_POWER ||
            app.gameStatus == GameStatus.GAMEPLAY_ATTACK_POWER2)
        {
            _methodSequencer.AddToQueue(app.hudManager.interactionManager.DisableAllTouches);
            _methodSequencer.AddToQueue(PowerShotVisuals, 2);
        }
        else
        {
            _methodSequencer.AddToQueue(app.hudManager.interactionManager.EnableAllTouches, 2);
            _methodSequencer.AddToQueue(app.hudManager.interactionManager.DisableGestures);
            _methodSequencer.AddToQueue(CheckPowerShotButton);
        }
        _methodSequencer.AddToQueue<Island>(EnableAttackButtons, app.model.IslandsModel.AttackIsland, 0.5f);

        _methodSequencer.StartSequence(this);
    }

    /// <summary>
    /// Shows the power-shot button with its count; the flag passed is true only when at least one
    /// is owned and no power shot is already loaded.
    /// </summary>
    public void CheckPowerShotButton()
    {
        InventoryManager.instance.GetResource(UserResources.CPowerShot, powerShot =>
        {
            app.hudManager.powerUpHud.Show(UserResources.CPowerShot, powerShot > 0 && app.gameStatus != GameStatus.GAMEPLAY_ATTACK_POWER && app.gameStatus != GameStatus.GAMEPLAY_ATTACK_POWER2, powerShot);
        }, true);

    }

    public virtual void BackFromAttackProcess()
    {
        app.gameStatus = GameStatus.GAMEPLAY_DEFAULT;
        app.hudManager.multipleActionsIndicator.HideIcon();
        app.hudManager.screenNavigationHandler.BackFromAttackHUD();
        app.hudManager.popUpsHandler.attackSocialList.ClearAllLists();
    }

    void AddShakeToIsland(Island island)
    {
        List<BuildingBase> _buildingBases = island.BuildingBases;
        for (int i = 0; i < _buildingBases.Count; i++)
        {
            if (_buildingBases[i].IsBuilt)
            {
                Shaker _shaker = new Shaker(_buildingBases[i].gameObject, 1f, 0.5f);
            }
        }
        Shaker _shakerIsland = new Shaker(island.gameObject, 0.25f, 0.5f);
    }

    /// <summary>
    /// Loads a power shot while touches are blocked. On success the chosen status is set locally,
    /// the visuals play and usage is logged; on failure only touches come back. The HUD's Use flag
    /// is true only when the consume failed and at least one is still owned.
    /// </summary>
    public void LoadPowerShot()
    {
        GameStatus _gameStatus = GameStatus.GAMEPLAY_ATTACK_POWER;
        // Only GAMEPLAY_ATTACK2 maps to GAMEPLAY_ATTACK_POWER2, which keeps the extra round; every
        // other status, GAMEPLAY_ATTACK included, maps to GAMEPLAY_ATTACK_POWER.
        switch (app.gameStatus)
        {
            case GameStatus.GAMEPLAY_ATTACK2:
                _gameStatus = GameStatus.GAMEPLAY_ATTACK_POWER2;
                break;
        }
        app.hudManager.interactionManager.DisableAllTouches();
        // The status goes to the server with the consume call, and app.gameStatus changes only on
        // success, so a failed consume leaves the current status.
        InventoryManager.instance.ConsumeResourcesSetStatus(UserResources.CPowerShot, _gameStatus, (success, usrResources) =>
        {

            if (success)
            {
                AnalyticsPlugin.LogEvent("Resource_Spend", new Dictionary<string, string>
                {
                    {"Purchases_Total", app.model.UserModel.Analytics.PurchasesTotal.ToString()},
                    {"Wallet_Shields", usrResources[UserResources.Shields].ToString()},
                    {"Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString()},
                    {"Resource", UserResources.CPowerShot.ToString()},
                    {"Resource_Value", "1"},
                    {"Item", "null"},
                    {"Resource_Purchased", "null"},
                    {"Resource_Purchased_Value", "null"}
                });
                app.gameStatus = _gameStatus;
                Firebase.Analytics.FirebaseAnalytics.LogEvent("Powerup_Used_PowerShot");
                PowerShotVisuals();
                app.controller.questController.EventProgress(QuestType.SpendResource, QuestSources.Any, UserResources.CPowerShot.ToString(), 1);
            }
            else
                app.hudManager.interactionManager.EnableTouchesOnly();

            app.hudManager.powerUpHud.Use(UserResources.CPowerShot, usrResources[UserResources.CPowerShot] > 0 && !success, usrResources[UserResources.CPowerShot]);
        });
    }

    /// <summary>
    /// Turns off the cash-king buttons before one wrong island is removed from the choices.
    /// </summary>
    public void ConsumeEasySteal()
    {
        app.hudManager.screenNavigationHandler.cashKingHUDHandler.SetInteractiveCashKingButtons(false);
        app.hudManager.screenNavigationHandler.cashKingHUDHandler.EliminateWrongIsland();
    }

    IEnumerator Co_ChangeBuildingSequence()
    {
        yield return null;
    }

    /// <summary>
    /// Spawns the experience star after a one-second wait, plays its sound and notifies
    /// "earned.Star".
    /// </summary>
    IEnumerator Co_SpawnStar(Vector3 initialPosition)
    {
        yield return new WaitForSeconds(1);
        Instantiate(app.inGameObjectReferences.expStar, initialPosition, Quaternion.identity);
        SoundManager.instance.PlaySoundEffect("Build_SpawnStar");
        app.Notify("earned.Star");
    }

    /// <summary>
    /// Sets up the popups for the island just reached, then opens them one after another. Feature,
    /// pet and card unlocks are queued on the feature-unlock popup first, Firebase gets the island
    /// number as a user property, and status returns to GAMEPLAY_DEFAULT. Each later step runs from
    /// the previous step's callback, so a step that never calls back stops the chain.
    /// </summary>
    void IslandCompleteSequence()
    {
        // Feature-unlock popups are keyed to the island just reached: island 1 unlocks missions,
        // island 2 unlocks workers and the second spin.
        if (app.model.IslandsModel.PlayerIsland.IslandNumber == Constants.UnlockIslandRequirement.IdleWorkers)
            app.hudManager.popUpsHandler.featureUnlockPopup.SetupGenericImageUnlocked(GenericImageUnlockedContent.type.workers);
        if (app.model.IslandsModel.PlayerIsland.IslandNumber == Constants.UnlockIslandRequirement.Multiplier2)
            app.hudManager.popUpsHandler.featureUnlockPopup.SetupGenericImageUnlocked(GenericImageUnlockedContent.type.spin2);
        if (app.model.IslandsModel.PlayerIsland.IslandNumber == Constants.UnlockIslandRequirement.Missions)
            app.hudManager.popUpsHandler.featureUnlockPopup.SetupGenericImageUnlocked(GenericImageUnlockedContent.type.missions);
        // Pets and cards are queued for every island, unlike the three island-number checks above.
        app.hudManager.popUpsHandler.featureUnlockPopup.SetupPetUnlocked(app.controller.petController.GetUnlockablesPets());
        app.hudManager.popUpsHandler.featureUnlockPopup.SetupToShowCards(CardUtils.GetUnlockedCards(app.model.IslandsModel.PlayerIsland.IslandNumber));

        // The island number is stored as a string user property before the other player properties
        // are pushed.
        Firebase.Analytics.FirebaseAnalytics.SetUserProperty("Island", app.model.IslandsModel.PlayerIsland.IslandNumber.ToString());
        IslandUtils.UpdatePlayerPropertiesFirebase();

        app.gameStatus = GameStatus.GAMEPLAY_DEFAULT;
        // Chain order: slice upgrade value, upgrade check, back button unblocked, rate-us popup,
        // feature-unlock popup, then the startup queue if needed or else the startup tutorials.
        // BlockBackButton, which BlockBackButton() sets true, is released at the third step.
        app.hudManager.upperHUDHandler.UpdateSliceUpgradeButtonValue(() =>
        {
            app.hudManager.upperHUDHandler.CheckIfUpgradable(false, () =>
            {
                app.hudManager.interactionManager.BlockBackButton = false;
                app.hudManager.popUpsHandler.rateUsPopup.Open(() =>
                {
                    app.hudManager.popUpsHandler.featureUnlockPopup.ShowPopup(() =>
                    {
                        if (app.NeedStartup())
                        {
                            this.app.StartStartupQueue();
                        }
                        else
                        {
                            app.hudManager.CheckStartupTutorials();
                        }
                    });
                });
            });
        });
    }
}
