/*
 * Defines the string keys that game code passes to app.InGamePlayNotify to signal gameplay events,
 * such as the spin and stop notifications sent by RouletteView. Nested structs group the keys by
 * feature, so callers write paths like MVCNotifications.Roulette.Spin. The class holds only
 * compile-time constants and no state. Senders and listeners are matched by the string value, not
 * by the field name, so changing a value changes which handlers react.
 */
using UnityEngine;

[System.Serializable]
public class MVCNotifications
{
    /// <summary>
    /// Keys for the island attack flow: choosing a target, cannon shots, hits on shields or
    /// buildings, and the start, check, next and end steps of the attack process.
    /// </summary>
    public struct AttackIsland
    {
        public const string chooseTarget = "choose.target";
        public const string hitShield = "hit.shield";
        public const string damageBuilding = "damage.building";
        public const string startAttackProcess = "start.attack.process";
        public const string changeAttackIsland = "change.attack.island";
        public const string backFirstAttackIsland = "back.first.attack.island";
        public const string CheckAttackProcess = "check.attack.process";
        public const string NextAttackProcess = "next.attack.process";
        public const string EndAttackProcess = "end.attack.process";
        public const string destroyBulding = "destroy.building";
        public const string CannonAttack = "cannon.attack";
        public const string BackFromAttack = "back.attack";
        public const string ShootToDamage = "shoot.to.damage";
        public const string ShootToDamageShield = "shoot.to.damage.shield";
        public const string CannonBallHitBuilding = "cannon.ball.hit.builing";
        public const string CannonBallHitShield = "cannon.ball.hit.shield";

        /// <summary>
        /// These three keys cover removing a building after an attack and applying or blocking
        /// damage.
        /// </summary>
        public const string removeIslandBuildings = "remove.island.buildings.attack";
        public const string takeDamage = "take.damage";
        public const string defendDamage = "defend.damage";
    }

    /// <summary>
    /// Top-level keys that sit outside every nested group and are referenced with no group prefix,
    /// for example MVCNotifications.startAction1.
    /// </summary>
    public const string startAction1 = "start.one";
    public const string startAction2 = "start.two";
    public const string endAction1 = "end.one";
    public const string endAction2 = "end.two";
    public const string resetValues = "reset.Values";

    /// <summary>
    /// Game-state keys for game over, continue, pause and unpause.
    /// </summary>
    public const string gameOver = "game.Over";
    public const string continueGame = "continue.Game";
    public const string unpauseGame = "unpause.Game";
    public const string pauseGame = "pause.Game";

    public const string EarnedStar = "earned.Star";

    //==ROULETTE
    public struct Roulette
    {
        /// <summary>
        /// RouletteView sends Spin from SpinRoulette and Toggle from ToggleMultiplier, passing
        /// itself as the argument.
        /// </summary>
        public const string Spin = "roulette.spin";
        public const string Toggle = "roulette.toggle";
        public const string RouletteStopped = "roulette.Stopped";
        /// <summary>
        /// RouletteView sends RouletteStopped, RouletteDecelerating and RouletteWaitingResponse
        /// from its wheel event handlers, each with the wheel's current slice.
        /// </summary>
        public const string RouletteDecelerating = "roulette.Decelerating";
        public const string RouletteWaitingResponse = "roulette.waiting";
        public const string EnableRouletteButton = "roulette.Enable.Button";
        public const string DisableRouletteButton = "roulette.Disable.Button";

        public const string DisableRoulette = "roulette.Disable";
        public const string EnableRoulette = "roulette.Enable";

        /// <summary>
        /// One result key for each possible slice outcome: six gold tiers plus shield, more spins,
        /// attack and steal.
        /// </summary>
        public const string GoldTier1Result = "Gold1.Result";
        public const string GoldTier2Result = "Gold2.Result";
        public const string GoldTier3Result = "Gold3.Result";
        public const string GoldTier4Result = "Gold4.Result";
        public const string GoldTier5Result = "Gold5.Result";
        public const string GoldTier6Result = "Gold6.Result";
        public const string ShieldResult = "Shield.Result";
        public const string MoreSpinsResult = "MoreSpins.Result";
        public const string AttackResult = "Attack.Result";
        public const string StealResult = "Steal.Result";
        public const string SpinsFill = "Spins.Fill";

        public const string OutOfSpins = "Out.Spins";

        /// <summary>
        /// Keys that slide the roulette HUD out of view or back into it.
        /// </summary>
        public const string MoveRouletteHUDOut = "move.roulette.out";
        public const string MoveRouletteHUDIn = "move.roulette.in";

        public const string sendSpinsToServer = "send.spins.to.server";

        public const string UpgradeRoulette = "upgrade.Roulette";
    }

    //==BUILDINGS
    public struct Buildings
    {
        public const string tryToUpgradeBuilding = "try.to.upgrade.building";
        public const string upgradeBuilding = "upgrade.building";
        public const string spawnStar = "spawn.star";
        public const string buildingMaxLevelReached = "building.max.level.reached";
    }

    //==WALLET
    public struct Wallet
    {
        /// <summary>
        /// The key string is remove.funds, which differs from the field name, so listeners must
        /// match on that text.
        /// </summary>
        public const string checkFunds = "remove.funds";
    }

    /// <summary>
    /// Keys for the steal flow, which has its own start, check, next and end steps, plus the cash
    /// king guess results.
    /// </summary>
    public struct StealIsland
    {
        public const string StartStealProcess = "start.steal.process";
        public const string BackFromSteal = "back.steal";
        public const string CashKingGuessSelected = "cash.king.guess";
        public const string CashKingDummyGuessSelected = "cash.king.dummy.guess";
        public const string CashKingGuessRight = "cash.king.guess.Right";
        public const string EndStealProcess = "end.steal";
        public const string FindCashKing = "find.cash.king";
        public const string CheckStealProcess = "check.steal.process";
        public const string NextStealProcess = "next.steal.process";
    }

    public struct Island
    {
        /// <summary>
        /// Keys for island completion, the mystery guess buttons and moving on to the next island
        /// or the map.
        /// </summary>
        public const string islandIsComplete = "island.is.complete";
        public const string enableMysteryButtons = "enable.mystery";
        public const string disableMysteryButtons = "disable.mystery";
        public const string mysteryGuessOver = "mystery.over";
        public const string mysteryGuessWrong = "mystery.wrong";
        public const string proceedToMapOnComplete = "proceed.Map";
        public const string GoToNextIsland = "go.next.island";
        public const string changeWinChestSkin = "change.win.chest.skin";
    }

    public struct IslandIdle
    {
        public const string trytoBuyWorker = "try.to.buy.worker";
        /// <summary>
        /// The get, set and update keys are the island-idle values exchanged with the server, and
        /// updateValueFromServerIsReady signals that an update can be read.
        /// </summary>
        public const string getValueServer = "get.value.server.island.idle";
        public const string setValueServer = "set.value.server.island.idle";
        public const string updateValueFromServer = "update.value.from.server.island.idle";
        public const string updateValueFromServerIsReady = "update.value.from.server.island.idle.is.ready";
        public const string cannotBuyWorker = "cannot.buy.worker";
        public const string workerBought = "worker.bought";
        public const string collectPiggyBank = "collect.piggy.bank";
        public const string createIdleNotification = "create.idle.notification";
    }

    public struct Treasures
    {
        public const string collectKey = "collect.key";

        /// <summary>
        /// Separate keys tell a chest won in play from one won on the treasure screen or on island
        /// completion. The open-later keys make the same split.
        /// </summary>
        public const string winChest = "win.chest";
        public const string winChestFromTreasureScreen = "win.chest.from.treasure.screen";
        public const string winIslandChest = "win.island.chest";
        public const string getChestContent = "get.chest.content";
        
        public const string openChest = "open.chest";
        public const string openChestLater = "open.chest.later";
        public const string openChestLaterTreasureScreen = "open.chest.later.treasure.screen";

        public const string winCard = "win.card";
        public const string endCardFlow = "end.card.flow";

        public const string keyCrafted = "key.crafted";
        public const string startKeyCounter = "start.key.counter";

        /// <summary>
        /// The key string is check.island.complete, which differs from the field name.
        /// </summary>
        public const string checkForIslandCompleteAfterChest = "check.island.complete";
    }

    public struct Deck
    {
        public const string Travel = "deck.travel";
    }

    /// <summary>
    /// Keys for the rewarded-video flow: a request, the availability signal, hiding the video and
    /// claiming its resource.
    /// </summary>
    public const string TryToWatchRewardedVideo = "try.to.watch.rewarded.video";
    public const string RewardVideoAvailable = "reward.video.available";
    public const string HideRewardedVideo = "hide.rewarded.video";
    public const string VideoHidden = "video.hidden";
    public const string claimRewardVideoResource = "claim.reward.video.resource";

    /// <summary>
    /// Switches the HUD back to the roulette.
    /// </summary>
    public const string goToRouletteHUD = "go.to.roulette.hud";
}
