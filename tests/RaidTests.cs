/*
 * Drives the wheel's Attack and Steal results against the fake server. Each test forces the wheel
 * onto one slice with Land, acts through the handlers the scene wires, and checks the local
 * record, the other players' server records and the HUD. StartRaidScene builds what the raid flow
 * touches before the boot: a spin preset, FX entries, spine graphics, the first-target island, the
 * target list, the power-up buttons and the steal islands. Other players come from
 * data/players.json through OtherPlayers; their live records can be edited before landing, and
 * OnlyPlayers removes them from the server. Tap, Guess and Confirm all wait on the bottom message
 * box, which paces every hit and guess.
 */
using System;
using System.IO;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RaidTests : GameTest
{
    // The Attack slice brings another player's island; a tapped building pays 300000, on the server too.
    [Fact]
    public void AttackSliceHitsABuildingOfAnotherPlayerAndPaysThreeHundredThousand()
    {
        // The boot runs with the raid scene pieces built.
        MainSceneData s = StartRaidScene();
        // With no shields on any other player, whichever target is drawn takes a building hit, not
        // a shield hit.
        foreach (JObject other in OtherPlayers()) other["UserResources"]["Shields"] = 0;
        // Cash is taken from the local record as the baseline for the payout.
        double cash = Cash();

        Island island = LandOnAttack();
        JObject target = GameSparksServer.Record(island.OwnerId);
        // The target panel shows the target's Exp as its stars.
        Assert.Equal((string)target["UserResources"]["Exp"], Text(s.Popups.attackTargetSocialHUD.userStars));
        // The building must have its target button up and not be damaged yet, so the hit damages
        // it rather than lowering a level.
        BuildingBase hit = island.BuildingBases.First(b => b.ButtonPosition.activeSelf && !b.IsDamaged);
        // The building type indexes the target's Damaged array on the server.
        int type = (int)hit.CurrentActiveBuilding.BuildingType;
        Tap(hit);

        Assert.Equal(Localization.Instance.keys.message_attack_hitDamage, Message(s));
        Assert.True(hit.IsDamaged);
        Assert.Equal(cash + 300000, Cash());
        // The server marks that building damaged on the target's own record.
        Assert.True((bool)target["ActiveIsland"]["Damaged"][type]);
        // The HUD money counter catches up with the record over several frames.
        Until(() => Money(s) == cash + 300000);
        // A single attack ends the raid, so the status goes back to default.
        Assert.Equal(GameStatus.GAMEPLAY_DEFAULT, App.gameStatus);
        Confirm(s);
        // The wait ends when the wheel screen is back and its spin button is usable again.
        Until(() => s.Navigation.currentBottomGameScreen == BottomGameScreens.Roulette && App.model.RouletteModel.spinRouletteButton.interactable);
        // Three seconds let the flow manager settle on the wheel screen.
        Seconds(3);
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
        SpinPressTurnsTheWheel();
    }

    // A shielded island takes the shot on its shield: 100000, one shield less on the server.
    [Fact]
    public void AShieldedIslandTakesTheHitOnItsShieldForOneHundredThousand()
    {
        MainSceneData s = StartRaidScene();
        // Two shields: one absorbs this hit and one is left.
        foreach (JObject other in OtherPlayers()) other["UserResources"]["Shields"] = 2;
        double cash = Cash();

        Island island = LandOnAttack();
        // Any building with its button up will do, because the shield takes the hit.
        BuildingBase hit = island.BuildingBases.First(b => b.ButtonPosition.activeSelf);
        int level = hit.CurrentActiveBuildingNumber;
        Tap(hit);

        Assert.Equal(Localization.Instance.keys.message_attack_hitDefense, Message(s));
        // A hit on a shield pays 100000.
        Assert.Equal(cash + 100000, Cash());
        // The target's shields on the server go from 2 to 1.
        Assert.Equal(1, (int)GameSparksServer.Record(island.OwnerId)["UserResources"]["Shields"]);
        Assert.True(island.ShieldGO.activeSelf);
        // The building keeps its level, because the shield took the shot.
        Assert.Equal(level, hit.CurrentActiveBuildingNumber);
    }

    // With no other player the server names no target: a bot island, paid locally (AddResource) and the status set back.
    // A power shot fired at a bot is spent on it: the second attack of an x2 pays single.
    [Fact]
    public void WithNoOtherPlayerABotIslandIsAttackedAndPaid()
    {
        // One power shot is in the template, so the button is usable after the boot.
        GameSparksServer.NewPlayerTemplate["UserResources"]["CPowerShot"] = 1;
        MainSceneData s = StartRaidScene();
        // With no ids passed, only the local player stays on the server.
        OnlyPlayers();
        // Turns on x2, so this spin gives two attacks.
        App.InGamePlayNotify("roulette.toggle");
        double cash = Cash();

        Island island = LandOnAttack();
        // A bot island has no owner id.
        Assert.Equal("", island.OwnerId);
        Button powerShot = Get<Button>(s.Hud.powerUpHud, "m_powerShot");
        Until(() => powerShot.interactable);
        powerShot.onClick.Invoke();
        // A power shot at x2 sets ATTACK_POWER2; the tap waits for the touch blocker to lift.
        Until(() => App.gameStatus == GameStatus.GAMEPLAY_ATTACK_POWER2 && !s.TouchBlocker.activeSelf);
        Tap(island.BuildingBases.First(b => b.ButtonPosition.activeSelf));
        // The power shot doubles the hit: 2 × 300000 = 600000.
        Assert.Equal(cash + 600000, Cash());
        Confirm(s);
        // The second attack is ready once the counter reads 1 and a target button is up again.
        Until(() => Text(s.Hud.multipleActionsIndicator.m_amount) == "1" && island.BuildingBases.Any(b => b.ButtonPosition.activeSelf));
        Tap(island.BuildingBases.First(b => b.ButtonPosition.activeSelf));

        // The second hit pays single: 600000 + 300000 = 900000.
        Assert.Equal(cash + 900000, Cash());
        Assert.Equal(GameStatus.GAMEPLAY_DEFAULT, App.gameStatus);
        // The status is stored back on the server as well.
        Assert.Equal((int)GameStatus.GAMEPLAY_DEFAULT, (int)Record["PlayerStatus"]["GameStatus"]);
    }

    // At x2 the first hit leaves one more attack (ATTACK2 -> ATTACK, "next.attack.process", badge -1), the second ends it.
    [Fact]
    public void AnAttackAtTimesTwoGivesASecondTargetThenTheWheel()
    {
        MainSceneData s = StartRaidScene();
        foreach (JObject other in OtherPlayers())
        {
            other["UserResources"]["Shields"] = 0;
            // Every building is at level 2 and already damaged, so a hit lowers its level.
            other["ActiveIsland"]["Buildings"] = new JArray(2, 2, 2, 2, 2);
            other["ActiveIsland"]["Damaged"] = new JArray(true, true, true, true, true);
        }
        App.InGamePlayNotify("roulette.toggle");
        double cash = Cash();

        Island island = LandOnAttack();
        // At x2 the counter shows two attacks.
        Assert.Equal("2", Text(s.Hud.multipleActionsIndicator.m_amount));
        // A hit on a damaged building lowers its level, on the target's record too.
        BuildingBase hit = island.BuildingBases.First(b => b.ButtonPosition.activeSelf);
        Tap(hit);
        // Level 2 drops to 1 on the island.
        Assert.Equal(1, hit.CurrentActiveBuildingNumber);
        // The target's record drops the same building to level 1.
        Assert.Equal(1, (int)GameSparksServer.Record(island.OwnerId)["ActiveIsland"]["Buildings"][(int)hit.CurrentActiveBuilding.BuildingType]);
        // One attack is left, so the status steps from ATTACK2 down to ATTACK, locally and on the
        // server.
        Assert.Equal(GameStatus.GAMEPLAY_ATTACK, App.gameStatus);
        Assert.Equal((int)GameStatus.GAMEPLAY_ATTACK, (int)Record["PlayerStatus"]["GameStatus"]);

        Confirm(s);
        Until(() => Text(s.Hud.multipleActionsIndicator.m_amount) == "1" && island.BuildingBases.Any(b => b.ButtonPosition.activeSelf));
        Tap(island.BuildingBases.First(b => b.ButtonPosition.activeSelf));
        Assert.Equal(GameStatus.GAMEPLAY_DEFAULT, App.gameStatus);
        // Two single hits pay 2 × 300000.
        Assert.Equal(cash + 600000, Cash());
        Confirm(s);
        Until(() => s.Navigation.currentBottomGameScreen == BottomGameScreens.Roulette);
    }

    // A status saved in the attack range brings the attack back at the next start.
    [Fact]
    public void AnAttackLeftOpenComesBackAtTheNextStart()
    {
        // The template starts the player in the middle of an attack.
        GameSparksServer.NewPlayerTemplate["PlayerStatus"]["GameStatus"] = (int)GameStatus.GAMEPLAY_ATTACK;
        MainSceneData s = StartRaidScene();

        // No spin is made; the boot itself must bring the attack island back.
        Island island = App.model.IslandsModel.AttackIsland;
        Until(() => island.BuildingBases.Any(b => b.ButtonPosition.activeSelf));
        Assert.Equal(BottomGameScreens.Attack, s.Navigation.currentBottomGameScreen);
        // The restored attack has a real player as its target.
        Assert.False(string.IsNullOrEmpty(island.OwnerId));
    }

    // The revenge list (newest first) swaps the target; the first target's row brings the first island back.
    [Fact]
    public void ARevengeRowSwapsTheTargetAndTheFirstTargetRowBringsItBack()
    {
        MainSceneData s = StartRaidScene();
        Island island = LandOnAttack();
        string first = island.OwnerId;
        // The two revenge players are chosen so that neither is the current target.
        JObject[] others = OtherPlayers().Where(p => (string)p["Id"] != first).ToArray();
        // Their last interactions are 1000 and 2000, so entry "b" is newer and is listed first.
        Record["Revenges"] = new JObject { ["a"] = Revenge(others[0], 2, 50000, 1000), ["b"] = Revenge(others[1], 1, 0, 2000) };
        AttackSocialList list = s.Popups.attackSocialList;

        list.StartRevengeList();
        // The revenge tab is disabled while the list loads.
        Assert.False(list.revengeButton.interactable);
        Until(() => list.revengeButton.interactable);
        AttackSocialHUDHandler[] rows = list.revengeScroll.content.GetComponentsInChildren<AttackSocialHUDHandler>();
        // Rows come newest first: others[1] and then others[0].
        Assert.Equal(new[] { (string)others[1]["Id"], (string)others[0]["Id"] }, rows.Select(r => r.UserId));
        // A revenge with no cash stolen shows "-".
        Assert.Equal("-", Text(rows[0].amountStolenText));
        Assert.Equal("2", Text(rows[1].numberOfAttacks));

        // Choosing a row replaces the attack target with that player.
        rows[0].btnChoose.onClick.Invoke();
        Until(() => island.OwnerId == (string)others[1]["Id"] && island.BuildingBases.Any(b => b.ButtonPosition.activeSelf));
        Assert.Equal((string)others[1]["UserResources"]["Exp"], Text(s.Popups.attackTargetSocialHUD.userStars));
        // The wait covers both the new owner id and the rebuilt target buttons; choosing a row
        // also empties the revenge list.
        Assert.Empty(list.revengeScroll.content.GetComponentsInChildren<AttackSocialHUDHandler>());

        list.StartRevengeList();
        Until(() => list.revengeButton.interactable);
        // The first target's own row brings the original island back.
        Get<AttackSocialHUDHandler>(list, "m_firstAttackTarget").btnChoose.onClick.Invoke();
        Until(() => island.OwnerId == first && island.BuildingBases.Any(b => b.ButtonPosition.activeSelf));
    }

    // A target without buildings shows the "empty" text instead of target buttons.
    [Fact]
    public void AnEmptyTargetIslandShowsTheEmptyText()
    {
        MainSceneData s = StartRaidScene();
        Island island = LandOnAttack();
        JObject empty = OtherPlayers().First(p => (string)p["Id"] != island.OwnerId);
        // -1 marks a slot with no building, so this island has none left.
        empty["ActiveIsland"]["Buildings"] = new JArray(-1, -1, -1, -1, -1);
        Record["Revenges"] = new JObject { ["a"] = Revenge(empty, 1, 0, 1000) };
        AttackSocialList list = s.Popups.attackSocialList;

        list.StartRevengeList();
        Until(() => list.revengeButton.interactable);
        list.revengeScroll.content.GetComponentInChildren<AttackSocialHUDHandler>().btnChoose.onClick.Invoke();
        // An island with no buildings shows the empty text in place of target buttons.
        Until(() => s.Navigation.attackHUDHandler.islandEmptyText.activeSelf);
        Assert.Equal((string)empty["Id"], island.OwnerId);
        // No building shows a target button.
        Assert.DoesNotContain(island.BuildingBases, b => b.ButtonPosition.activeSelf);
    }

    // Without a Facebook login the friends tab opens the associate popup; closing it falls back to revenges.
    [Fact]
    public void TheFriendsTabWithoutFacebookOpensTheAssociatePopup()
    {
        MainSceneData s = StartRaidScene();
        LandOnAttack();
        AttackSocialList list = s.Popups.attackSocialList;

        list.StartFriendAttackList();
        // activeInHierarchy holds only if the popup root, which starts hidden, was opened as well.
        Until(() => Get<GameObject>(s.Popups.facebookPopup, "m_associatePopup").activeInHierarchy);
        // The friends list stays hidden while the popup is up.
        Assert.False(list.friendsScoll.gameObject.activeSelf);

        s.Popups.facebookPopup.Close();
        // Closing the popup falls back to the revenge tab.
        Until(() => list.revengeScroll.gameObject.activeSelf);
    }

    // The Steal slice shows three islands; the picked one's money is paid, on the server too, right or wrong;
    // back on the wheel, its cash king panel shows the king asked after the steal.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheStealSlicePaysThePickedIslandsMoneyRightOrWrong(bool pickTheKing)
    {
        MainSceneData s = StartRaidScene();
        double cash = Cash();

        CashKingHUDHandler hud = LandOnSteal(s);
        // Picks either the cash king's island or a wrong one, depending on the case.
        CashKingIsland pick = hud.cashKingIslands.First(i => i.isCashKing == pickTheKing);
        // The picked island's owner is found through its parent Island.
        JObject owner = GameSparksServer.Record(pick.GetComponentInParent<Island>().OwnerId);
        double ownerCash = (double)owner["UserResources"]["Cash"];
        // The island shows its owner's full cash as the amount to steal.
        Assert.Equal(ownerCash, pick.money);
        UnityEngine.Random.InitState(0); // the king asked after the steal is Captain Morgan
        Guess(pick);

        // The message differs only by whether the king was hit.
        Assert.Equal(pickTheKing ? "message_steal_getCashKing" : "message_steal_missCashKing", Message(s));
        // The guess reveals the picked island's owner panel.
        Assert.True(pick.socialInfoAnimator.gameObject.activeSelf);
        // The stolen amount moves from the owner's record to the player's.
        Assert.Equal(cash + pick.money, Cash());
        Assert.Equal(ownerCash - pick.money, (double)owner["UserResources"]["Cash"]);
        Until(() => Money(s) == cash + pick.money);
        Confirm(s);
        Until(() => s.Navigation.currentBottomGameScreen == BottomGameScreens.Roulette);
        Assert.Equal(GameStatus.GAMEPLAY_DEFAULT, App.gameStatus);
        Seconds(3);
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
        CashKingSocialHUD panel = App.view.rouletteView.cashKingSocialHUD;
        // The wheel's cash king panel shows the name and cash of the king asked for after the
        // steal.
        Assert.Equal(pickTheKing ? "CAPTAIN 12K" : "OLD 35K", Text(panel.userName) + " " + Text(panel.userCash));
        SpinPressTurnsTheWheel();
    }

    // With the cash king the only other player, the two other slots get bot islands with 40% to 60% of his cash.
    [Fact]
    public void BotIslandsShowFortyToSixtyPercentOfTheCashKingsCash()
    {
        MainSceneData s = StartRaidScene();
        // The richest other player is expected to be the cash king.
        JObject king = OtherPlayers().OrderByDescending(p => (double)p["UserResources"]["Cash"]).First();
        // Every other player is removed, so the two remaining slots need bot islands.
        OnlyPlayers((string)king["Id"]);
        double kingCash = (double)king["UserResources"]["Cash"];

        CashKingHUDHandler hud = LandOnSteal(s);
        Assert.Equal(kingCash, hud.cashKingIslands.Single(i => i.isCashKing).money);
        CashKingIsland[] bots = hud.cashKingIslands.Where(i => !i.isCashKing).ToArray();
        // Exactly two islands are not the king's.
        Assert.Equal(2, bots.Length);
        foreach (CashKingIsland bot in bots)
        {
            // Bot islands have no owner.
            Assert.Equal("", bot.GetComponentInParent<Island>().OwnerId);
            // Each bot's money lies between 40% and 60% of the king's cash.
            Assert.InRange(bot.money, kingCash * 0.4, kingCash * 0.6);
        }
    }

    // At x2 the first guess leaves one more steal (STEAL2 -> STEAL, "next.steal.process"), the second ends it;
    // the panel's cash king is the one on the king island.
    [Fact]
    public void AStealAtTimesTwoGivesASecondRoundThenTheWheel()
    {
        MainSceneData s = StartRaidScene();
        UnityEngine.Random.InitState(0); // the second round draws a tier whose king is not the richest left
        // Turns on x2, so the spin gives two steal rounds.
        App.InGamePlayNotify("roulette.toggle");
        double cash = Cash();

        CashKingHUDHandler hud = LandOnSteal(s);
        CashKingIsland first = hud.cashKingIslands.Single(i => i.isCashKing);
        double stolen = first.money;
        Guess(first);
        // One round is left, so the status steps from STEAL2 to STEAL, locally and on the server.
        Assert.Equal(GameStatus.GAMEPLAY_STEAL, App.gameStatus);
        Assert.Equal((int)GameStatus.GAMEPLAY_STEAL, (int)Record["PlayerStatus"]["GameStatus"]);

        // The Easy Steal button is hidden so that its return marks the second round as ready.
        GameObject easySteal = Get<Button>(s.Hud.powerUpHud, "m_easySteal").gameObject;
        easySteal.SetActive(false);
        Confirm(s);
        Until(() => easySteal.activeSelf && Text(s.Hud.multipleActionsIndicator.m_amount) == "1");
        CashKingIsland second = hud.cashKingIslands.Single(i => i.isCashKing);
        // The panel's king is the owner of the king island in the second round.
        Assert.Equal(Text(hud.cashKingSocialHUD.userName), Text(second.socialInfoHUD.userName));
        Guess(second);
        Assert.Equal(GameStatus.GAMEPLAY_DEFAULT, App.gameStatus);
        // Both rounds' takes are added to the starting cash.
        Assert.Equal(cash + stolen + second.money, Cash());
        Confirm(s);
        Until(() => s.Navigation.currentBottomGameScreen == BottomGameScreens.Roulette);
    }

    // With no other player's cash in the tier drawn, the server answers the king named last: the steal panel's king,
    // the king GetCashKing answered and the king island's owner are one player.
    [Fact]
    public void WithNoOtherPlayerInTheTierDrawnTheKingNamedLastStaysTheKing()
    {
        MainSceneData s = StartRaidScene();
        App.InGamePlayNotify("roulette.toggle");
        CashKingHUDHandler hud = LandOnSteal(s);
        // Set after landing, so only the second round sees every other player below every tier.
        foreach (JObject other in OtherPlayers()) other["UserResources"]["Cash"] = 500; // under every tier
        Guess(hud.cashKingIslands.Single(i => i.isCashKing));

        GameObject easySteal = Get<Button>(s.Hud.powerUpHud, "m_easySteal").gameObject;
        easySteal.SetActive(false);
        Confirm(s);
        Until(() => easySteal.activeSelf && Text(s.Hud.multipleActionsIndicator.m_amount) == "1");
        CashKingIsland king = hud.cashKingIslands.Single(i => i.isCashKing);
        // The king island's owner is the king SocialManager last received.
        Assert.Equal(king.GetComponentInParent<Island>().OwnerId, SocialManager.instance.currentCashKing.Id);
        // The steal panel shows the same player as the king island.
        Assert.Equal(Text(king.socialInfoHUD.userName), Text(hud.cashKingSocialHUD.userName));
    }

    // Each Easy Steal rules out one wrong island (STEAL -> ONEOFF -> TWOOFF) and the islands take a guess again;
    // the next steal starts with all three islands in.
    [Fact]
    public void EachEasyStealRulesOutOneWrongIsland()
    {
        // Three Easy Steals: the test spends two, and the third must then be refused.
        GameSparksServer.NewPlayerTemplate["UserResources"]["CEasySteal"] = 3;
        MainSceneData s = StartRaidScene();
        UnityEngine.Random.InitState(0); // the second steal's king is in the first one's slot
        CashKingHUDHandler hud = LandOnSteal(s);
        Button easySteal = Get<Button>(s.Hud.powerUpHud, "m_easySteal");
        // The button is usable from the start of the steal.
        Assert.True(easySteal.interactable);

        easySteal.onClick.Invoke();
        Until(() => App.gameStatus == GameStatus.GAMEPLAY_STEAL_ONEOFF);
        // One Easy Steal hides exactly one island, and it is a wrong one.
        Assert.Single(hud.cashKingIslands, i => !i.islandButton.gameObject.activeSelf && !i.isCashKing);
        // The remaining islands still take a guess.
        Assert.All(hud.cashKingIslands, i => Assert.True(i.islandButton.interactable));
        Assert.True(easySteal.interactable);
        // One Easy Steal is spent on the server: 3 → 2.
        Assert.Equal(2, (int)Record["UserResources"]["CEasySteal"]);
        Assert.Equal((int)GameStatus.GAMEPLAY_STEAL_ONEOFF, (int)Record["PlayerStatus"]["GameStatus"]);

        easySteal.onClick.Invoke();
        Until(() => App.gameStatus == GameStatus.GAMEPLAY_STEAL_TWOOFF);
        // After two Easy Steals only one island is left, and it is the king's.
        CashKingIsland king = hud.cashKingIslands.Single(i => i.islandButton.gameObject.activeSelf);
        Assert.True(king.isCashKing);
        // TWOOFF leaves nothing to rule out, so the button is disabled.
        Assert.False(easySteal.interactable);
        Guess(king);
        Assert.Equal("message_steal_getCashKing", Message(s));

        Confirm(s);
        Until(() => s.Navigation.currentBottomGameScreen == BottomGameScreens.Roulette && !s.TouchBlocker.activeSelf);
        // The button is hidden again so that LandOnSteal can wait for it to show.
        easySteal.gameObject.SetActive(false);
        LandOnSteal(s);
        easySteal.onClick.Invoke();
        Until(() => App.gameStatus == GameStatus.GAMEPLAY_STEAL_ONEOFF);
        // The new steal starts with all three islands, so one use hides one again.
        Assert.Single(hud.cashKingIslands, i => !i.islandButton.gameObject.activeSelf && !i.isCashKing);
    }

    // A steal saved after one Easy Steal comes back at the next start with one wrong island already out.
    [Fact]
    public void AStealLeftOpenAfterAnEasyStealComesBackWithOneIslandOut()
    {
        // The template starts the player in a steal with one wrong island already out.
        GameSparksServer.NewPlayerTemplate["PlayerStatus"]["GameStatus"] = (int)GameStatus.GAMEPLAY_STEAL_ONEOFF;
        GameSparksServer.NewPlayerTemplate["UserResources"]["CEasySteal"] = 1;
        MainSceneData s = StartRaidScene();

        GameObject easySteal = Get<Button>(s.Hud.powerUpHud, "m_easySteal").gameObject;
        Until(() => easySteal.activeSelf);
        CashKingIsland[] islands = s.Navigation.cashKingHUDHandler.cashKingIslands.ToArray();
        // The one hidden island after the boot is not the king's.
        Assert.False(islands.Single(i => !i.islandButton.gameObject.activeSelf).isCashKing);
    }

    // A power shot (ConsumeResourcesSetStatus) makes the next hit two hits: a level-0 building falls, 600000.
    [Fact]
    public void APowerShotHitsTwiceAndPaysDouble()
    {
        // One power shot is in the template.
        GameSparksServer.NewPlayerTemplate["UserResources"]["CPowerShot"] = 1;
        MainSceneData s = StartRaidScene();
        foreach (JObject other in OtherPlayers())
        {
            other["UserResources"]["Shields"] = 0;
            // Every building is at level 0 and undamaged, so two hits take it from whole to
            // fallen.
            other["ActiveIsland"]["Buildings"] = new JArray(0, 0, 0, 0, 0);
            other["ActiveIsland"]["Damaged"] = new JArray(false, false, false, false, false);
        }
        double cash = Cash();
        Island island = LandOnAttack();
        JObject target = GameSparksServer.Record(island.OwnerId);
        Button powerShot = Get<Button>(s.Hud.powerUpHud, "m_powerShot");
        Until(() => powerShot.interactable);

        powerShot.onClick.Invoke();
        // Firing the power shot sets ATTACK_POWER; the tap waits for the touch blocker to lift.
        Until(() => App.gameStatus == GameStatus.GAMEPLAY_ATTACK_POWER && !s.TouchBlocker.activeSelf);
        // The shot is spent on the server.
        Assert.Equal(0, (int)Record["UserResources"]["CPowerShot"]);
        Assert.Equal((int)GameStatus.GAMEPLAY_ATTACK_POWER, (int)Record["PlayerStatus"]["GameStatus"]);

        BuildingBase hit = island.BuildingBases.First(b => b.ButtonPosition.activeSelf);
        int type = (int)hit.CurrentActiveBuilding.BuildingType;
        Tap(hit);
        // The double hit pays 2 × 300000.
        Assert.Equal(cash + 600000, Cash());
        // The first hit damages the level-0 building and the second knocks it down to -1 on the
        // target's record.
        Assert.Equal(-1, (int)target["ActiveIsland"]["Buildings"][type]);
        Assert.Equal(-1, hit.CurrentActiveBuildingNumber);
        // The fallen building's first model is scaled to zero.
        Assert.Equal(Vector3.zero, hit.Buildings[0].transform.localScale);
        Assert.Equal(GameStatus.GAMEPLAY_DEFAULT, App.gameStatus);
        // The power shot is used up and its flag is cleared.
        Assert.False(App.model.IslandsModel.isPowerShotEnabled);
    }

    // ---- Scene ---------------------------------------------------------------------------------

    static MainSceneData StartRaidScene()
    {
        // Each step below runs only if the scene does not already hold that piece, so the builder
        // can run over a scene that has some of them.
        return StartMainScene(s =>
        {
            Roulette wheel = s.Model.RouletteModel.rouletteReference;
            // A short preset is added if none exists, so a spin has a preset to use.
            if (wheel.rouletteSpinPresets.Count == 0)
                wheel.rouletteSpinPresets.Add(new RouletteSpinPreset { name = "Sudden Stop", accelerationCurve = new AnimationCurve(), accelerationSpins = 1, accelerationTimeToFullSpeed = 0.5f, decelerationCurve = new AnimationCurve(), decelerationSpins = 1, decelerationTimeToComplete = 1 });
            // Island.Start hides an island tagged "AttackIsland", and a hidden island cannot take a copy
            // (CopyBuildingLevels finds "Destruction FX" among active children only): the scene's attack
            // island stays shown.
            s.Model.IslandsModel.AttackIsland.gameObject.tag = "Untagged";
            // A hidden Shield child is set as the attack island's shield object, for shielded
            // targets to show.
            GameObject shield = MainSceneData.Child(s.Model.IslandsModel.AttackIsland.gameObject, "Shield");
            shield.SetActive(false);
            MainSceneData.Set(s.Model.IslandsModel.AttackIsland, "shieldGO", shield);
            DeckView deck = s.View.deckView;
            // The deck gets an FX manager if it has none, with the effects a spin and a shot play.
            if (deck.deckFX == null) deck.deckFX = MainSceneData.Add<FXManager>(deck.gameObject, "DeckFX");
            Fx(deck.deckFX, "SpinButtonPress", "CannonShoot", "PowerShotActive", "PowerShotReady");
            GameObject cannonShoot = deck.deckFX.GetFXByName("CannonShoot").particleOnScene;
            // The cannon shot effect gets a RectTransform if it lacks one.
            if (cannonShoot.GetComponent<RectTransform>() == null) cannonShoot.AddComponent<RectTransform>();
            Fx(s.View.rouletteView.rouletteFX, "SpinWheel", "EarnAttack", "EarnSteal");
            RouletteView view = s.View.rouletteView;
            // The wheel's icons and the deck's cannon ball get spine graphics if they are unset.
            if (view.IconsSpine == null) view.IconsSpine = MainSceneData.Add<SkeletonGraphic>(view.gameObject, "Icons");
            if (deck.cannonBallSpine == null) deck.cannonBallSpine = MainSceneData.Add<SkeletonGraphic>(deck.gameObject, "CannonBall");
            // The cannon bone is a bare Spine.Bone if it is unset.
            if (deck.cannonBone == null) deck.cannonBone = new Spine.Bone();
            WireAttack(s);
            WireSteal(s);
        });
    }

    /// <summary>
    /// Builds what the attack flow touches: smoke, the first-target island, the target list, the
    /// HUD panels, the hit FX and the power-up buttons.
    /// </summary>
    static void WireAttack(MainSceneData s)
    {
        // The damage smoke asset gets a ParticleSystem and a Renderer if it has none.
        GameObject smoke = Resources.Load<GameObject>("FX/Island/DamageSmoke");
        if (smoke.GetComponent<ParticleSystem>() == null) { smoke.AddComponent<ParticleSystem>(); smoke.AddComponent<Renderer>(); }
        GameObject p = s.Popups.gameObject;
        // The scene keeps the first target of an attack in an island of its own (back.first.attack.island).
        SocialIsland first = s.Model.IslandsModel.FirstAttackIsland;
        // The first-target island is built beside the attack island, under the same parent.
        first.island = MainSceneData.BuildIsland(s.Model.IslandsModel.AttackIsland.transform.parent.gameObject, "FirstAttackIsland");
        // The changed value is stored back on the model.
        s.Model.IslandsModel.FirstAttackIsland = first;
        if (s.Popups.attackTargetSocialHUD == null) s.Popups.attackTargetSocialHUD = MainSceneData.SocialHud<SocialHUDHandler>(p, "AttackTargetSocialHUD");
        if (s.Popups.attackSocialList == null) s.Popups.attackSocialList = SocialList(p);
        if (s.Popups.facebookPopup == null)
        {
            // The Facebook popup gets its three parts as child objects and starts hidden.
            s.Popups.facebookPopup = MainSceneData.Add<FacebookHudHandler>(p, "FacebookPopup");
            foreach (string part in new[] { "m_associatePopup", "m_alreadyAssociated", "m_rewardPopup" })
                MainSceneData.Set(s.Popups.facebookPopup, part, MainSceneData.Child(s.Popups.facebookPopup.gameObject, part));
            s.Popups.facebookPopup.gameObject.SetActive(false);
        }
        UpperHUDHandler upper = s.Hud.upperHUDHandler;
        // Both upper HUD panels slide in and out, so they are built with Slide.
        if (upper.mainGameplayStats == null) upper.mainGameplayStats = Slide(MainSceneData.Child(upper.gameObject, "MainStats"), s);
        if (upper.attackSelectionPanel == null) upper.attackSelectionPanel = Slide(MainSceneData.Child(upper.gameObject, "AttackSelection"), s).gameObject;
        if (s.Popups.loadingSpine == null) s.Popups.loadingSpine = MainSceneData.Add<SkeletonGraphic>(MainSceneData.Child(p, "Loading"), "Spine");
        AttackHUDHandler attack = s.Navigation.attackHUDHandler;
        if (attack.centerTransform == null) attack.centerTransform = MainSceneData.Add<Image>(attack.gameObject, "Center").rectTransform;
        // The hit FX manager gets both hit effects, as looping or flagged entries, if absent.
        if (attack.attackHitFX == null) attack.attackHitFX = MainSceneData.Add<FXManager>(attack.gameObject, "AttackHitFX");
        foreach (string fx in new[] { "AttackHit", "AttackPowerShotHit" })
            if (attack.attackHitFX.GetFXByName(fx) == null) MainSceneData.AddFx(attack.attackHitFX, fx, true);
        if (attack.islandEmptyText == null)
        {
            // The empty-island text starts hidden and shows only for an island with no buildings.
            attack.islandEmptyText = MainSceneData.Child(attack.gameObject, "Empty");
            attack.islandEmptyText.SetActive(false);
        }
        PowerUpHud power = s.Hud.powerUpHud;
        // The power-up HUD gets an Animator.
        MainSceneData.Set(power, "m_powerUpAnimator", power.gameObject.AddComponent<Animator>());
        // The power-up buttons call IslandsController, as the scene wires them.
        Button powerShot = MainSceneData.Add<Button>(power.gameObject, "PowerShot");
        // Each button goes through IslandController, the same path that a button press in the game
        // takes.
        powerShot.onClick.AddListener(() => App.controller.IslandController.LoadPowerShot());
        MainSceneData.Set(power, "m_powerShot", powerShot);
        Button easySteal = MainSceneData.Add<Button>(power.gameObject, "EasySteal");
        easySteal.onClick.AddListener(() => App.controller.IslandController.ConsumeEasySteal());
        MainSceneData.Set(power, "m_easySteal", easySteal);
        // Both power-up buttons start hidden; the flow shows them when they apply, and the tests
        // wait on that.
        powerShot.gameObject.SetActive(false);
        easySteal.gameObject.SetActive(false);
        MultipleActionsIndicator multiple = s.Hud.multipleActionsIndicator;
        // The action counter gets its amount text and icon if they are unset.
        if (multiple.m_amount == null) multiple.m_amount = MainSceneData.Add<TextMeshProUGUI>(multiple.gameObject, "Amount");
        if (multiple.m_icon == null) multiple.m_icon = MainSceneData.Add<Image>(multiple.gameObject, "Icon");
    }

    /// <summary>
    /// Builds what the steal flow touches: the fader, spine parts, steal FX, the cash king HUD and
    /// one pick per steal island.
    /// </summary>
    static void WireSteal(MainSceneData s)
    {
        if (s.Popups.screenFader == null) s.Popups.screenFader = MainSceneData.Add<Animator>(s.Popups.gameObject, "ScreenFader");
        // The deck spine gets a MeshRenderer and the pet spine a BoneFollower if they have none.
        if (s.View.deckView.deckSpine.GetComponent<MeshRenderer>() == null) s.View.deckView.deckSpine.gameObject.AddComponent<MeshRenderer>();
        if (s.View.petView.petSpine.GetComponent<BoneFollower>() == null) s.View.petView.petSpine.gameObject.AddComponent<BoneFollower>();
        // The scene FX manager gets the steal effects if absent.
        foreach (string fx in new[] { "StealCoins", "StealCoinsMissed" })
            if (s.Hud.sceneFXManager.GetFXByName(fx) == null) MainSceneData.AddFx(s.Hud.sceneFXManager, fx, true);
        CashKingHUDHandler hud = s.Navigation.cashKingHUDHandler;
        GameObject h = hud.gameObject;
        if (hud.centerTransform == null) hud.centerTransform = MainSceneData.Add<Image>(h, "Center").rectTransform;
        if (hud.cashKingSocialHUD == null) hud.cashKingSocialHUD = MainSceneData.SocialHud<SocialHUDHandler>(h, "CashKingSocialHUD");
        if (hud.cashKingExtraCashText == null) hud.cashKingExtraCashText = MainSceneData.Add<TextMeshProUGUI>(h, "ExtraCash");
        if (hud.cashKingPnl == null) hud.cashKingPnl = MainSceneData.Child(h, "Panel");
        if (hud.centerAnimator == null) hud.centerAnimator = MainSceneData.Add<Animator>(h, "CenterAnimator");
        if (hud.scopeAnimator == null) hud.scopeAnimator = MainSceneData.Add<Animator>(h, "ScopeAnimator");
        if (hud.infoAnimator == null) hud.infoAnimator = MainSceneData.Add<Animator>(h, "InfoAnimator");
        // Each steal island's pick: its button, and its owner's panel, hidden until the guess reveals it.
        if (hud.cashKingIslands.Count == 0)
            for (int i = 0; i < s.Model.IslandsModel.StealIslands.Count; i++)
            {
                // includeInactive finds the pick even when its island is hidden.
                CashKingIsland pick = s.Model.IslandsModel.StealIslands[i].GetComponentInChildren<CashKingIsland>(true);
                // The pick's number is its slot index among the steal islands.
                pick.number = i;
                pick.islandButton = MainSceneData.Add<Button>(pick.gameObject, "Button");
                pick.socialInfoAnimator = MainSceneData.Add<Animator>(pick.gameObject, "Info");
                pick.socialInfoHUD = MainSceneData.SocialHud<SocialHUDHandler>(pick.socialInfoAnimator.gameObject, "SocialHUD");
                // The owner panel stays hidden until a guess.
                pick.socialInfoAnimator.gameObject.SetActive(false);
                hud.cashKingIslands.Add(pick);
            }
    }

    /// <summary>The target list: revenge and friend tabs of rows cloned from a row prefab, and the first target's row.</summary>
    static AttackSocialList SocialList(GameObject parent)
    {
        AttackSocialList list = MainSceneData.Add<AttackSocialList>(parent, "AttackSocialList");
        GameObject go = list.gameObject;
        // Rows are cloned from a loaded asset that gets the row's fields first.
        list.listItemPrefab = Row(Resources.Load<GameObject>("UI/AttackSocialItem")).gameObject;
        list.revengeScroll = MainSceneData.Add<ScrollRect>(go, "RevengeScroll");
        list.revengeScroll.content = MainSceneData.Add<Image>(list.revengeScroll.gameObject, "Content").rectTransform;
        list.friendsScoll = MainSceneData.Add<ScrollRect>(go, "FriendsScroll");
        list.friendsScoll.content = MainSceneData.Add<Image>(list.friendsScoll.gameObject, "Content").rectTransform;
        list.userListPanel = MainSceneData.Child(go, "UserListPanel");
        // The panel and both scroll lists start hidden; a tab or the loaded list shows them.
        foreach (GameObject hidden in new[] { list.userListPanel, list.revengeScroll.gameObject, list.friendsScoll.gameObject }) hidden.SetActive(false);
        GameObject tabs = MainSceneData.Child(go, "Tabs");
        list.revengeButton = MainSceneData.Add<Button>(tabs, "RevengeTab");
        // Both tab buttons get an Animator.
        list.revengeButton.gameObject.AddComponent<Animator>();
        list.friendsButton = MainSceneData.Add<Button>(tabs, "FriendsTab");
        list.friendsButton.gameObject.AddComponent<Animator>();
        list.chooseTargeText = MainSceneData.Add<TextMeshProUGUI>(go, "ChooseTarget");
        list.loadingGroup = MainSceneData.Child(go, "Loading");
        // The first target's row is built the same way as the list rows.
        MainSceneData.Set(list, "m_firstAttackTarget", Row(MainSceneData.Child(go, "FirstTarget")));
        return list;
    }

    /// <summary>
    /// Gives a row its picture, texts, info objects and choose button.
    /// </summary>
    static AttackSocialHUDHandler Row(GameObject go)
    {
        go.AddComponent<RectTransform>();
        AttackSocialHUDHandler row = go.AddComponent<AttackSocialHUDHandler>();
        row.userPicture = MainSceneData.Add<UserPictureHUD>(go, "Picture");
        // The picture gets an Image to draw into.
        row.userPicture.userPicture = row.userPicture.gameObject.AddComponent<Image>();
        row.userName = MainSceneData.Add<TextMeshProUGUI>(go, "Name");
        row.userStars = MainSceneData.Add<TextMeshProUGUI>(go, "Stars");
        row.numberOfAttacks = MainSceneData.Add<TextMeshProUGUI>(go, "Attacks");
        row.descriptionText = MainSceneData.Add<TextMeshProUGUI>(go, "Description");
        row.amountStolenText = MainSceneData.Add<TextMeshProUGUI>(go, "Stolen");
        row.cannonObject = MainSceneData.Child(MainSceneData.Child(go, "AttackInfo"), "Cannon");
        row.islandObject = MainSceneData.Child(MainSceneData.Child(go, "IslandInfo"), "Island");
        row.btnChoose = MainSceneData.Add<Button>(go, "Choose");
        return row;
    }

    /// <summary>
    /// Makes a sliding panel on the HUD canvas that moves over half a second.
    /// </summary>
    static UIMovementAnimator Slide(GameObject go, MainSceneData s)
    {
        go.AddComponent<RectTransform>();
        UIMovementAnimator slide = go.AddComponent<UIMovementAnimator>();
        slide.canvas = s.Hud.canvas;
        slide.movementEasing = new AnimationCurve();
        slide.animationDuration = 0.5f;
        return slide;
    }

    static JObject Revenge(JObject player, int attacks, int stolen, double lastInteraction)
    {
        // SocialInfo is deep-cloned, so later edits to the player's record do not change the
        // revenge entry.
        return new JObject { ["Id"] = player["Id"], ["DisplayName"] = player["SocialInfo"]["DisplayName"], ["SocialInfo"] = player["SocialInfo"].DeepClone(), ["Exp"] = player["UserResources"]["Exp"], ["Attacks"] = attacks, ["CashStolen"] = stolen, ["LastInteraction"] = lastInteraction };
    }

    /// <summary>
    /// Reads the local player's cash from the live record.
    /// </summary>
    static double Cash() { return (double)Record["UserResources"]["Cash"]; }

    /// <summary>
    /// Parses the HUD's formatted money text back into a number.
    /// </summary>
    static double Money(MainSceneData s) { return NumberFormatter.FromFormattedString(Text(s.Hud.upperHUDHandler.money)); }

    /// <summary>The Attack slice, until the target's buttons are up.</summary>
    static Island LandOnAttack()
    {
        Land("Attack");
        Island island = App.model.IslandsModel.AttackIsland;
        // Landing is done once the target's building buttons are up.
        Until(() => island.BuildingBases.Any(b => b.ButtonPosition.activeSelf));
        return island;
    }

    /// <summary>The Steal slice, until the three islands take a guess (the Easy Steal button shows last).</summary>
    static CashKingHUDHandler LandOnSteal(MainSceneData s)
    {
        Land("Steal");
        GameObject easySteal = Get<Button>(s.Hud.powerUpHud, "m_easySteal").gameObject;
        // The Easy Steal button shows last, so its return means all three islands accept a guess.
        Until(() => easySteal.activeSelf);
        return s.Navigation.cashKingHUDHandler;
    }

    static void Guess(CashKingIsland pick)
    {
        LowerMessageBoxPopUp box = App.hudManager.popUpsHandler.BottomMessageBox;
        // The text is cleared first, so the wait cannot match the previous message.
        box.messageTxt.text = "";
        pick.islandButton.onClick.Invoke();
        // Waits until the box shows the guess result.
        Until(() => box.gameObject.activeSelf && Text(box.messageTxt) != "");
    }

    /// <summary>Taps a target building and runs until the message box shows what the hit earned.</summary>
    static void Tap(BuildingBase building)
    {
        LowerMessageBoxPopUp box = App.hudManager.popUpsHandler.BottomMessageBox;
        // Clearing the text keeps the wait from matching the message of the previous hit.
        box.messageTxt.text = "";
        building.ButtonPosition.GetComponent<Button>().onClick.Invoke();
        Until(() => box.gameObject.activeSelf && Text(box.messageTxt) != "");
    }

    static string Message(MainSceneData s) { return Text(s.Popups.BottomMessageBox.messageTxt); }

    /// <summary>The message box's OK, once its slide-in has armed it.</summary>
    static void Confirm(MainSceneData s)
    {
        // One second lets the box finish its slide-in before OK is pressed.
        Seconds(1);
        s.Popups.BottomMessageBox.confirmButton.onClick.Invoke();
    }

    /// <summary>Leaves on the server only the local player and the named players.</summary>
    static void OnlyPlayers(params string[] ids)
    {
        Record.ToString();
        // Reaches the server's private static player list by reflection.
        var players = (System.Collections.Generic.List<JObject>)typeof(GameSparksServer).GetField("s_players", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        // Keeps the local player and the named ids, and removes everyone else.
        players.RemoveAll(p => (string)p["Id"] != PlayerId && !ids.Contains((string)p["Id"]));
    }

    /// <summary>The live server records of the other players in data/players.json.</summary>
    static JObject[] OtherPlayers()
    {
        JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "players.json")));
        // Returns the server's live records, not the file's copies, so edits reach the server.
        return data["Players"].Select(p => GameSparksServer.Record((string)p["Id"])).ToArray();
    }

    static void Fx(FXManager manager, params string[] names)
    {
        // Adds only effects that the manager does not already have.
        foreach (string name in names)
            if (manager.GetFXByName(name) == null) MainSceneData.AddFx(manager, name);
    }

    /// <summary>The next spin lands on the named slice: the spin button's handler, with only that slice left to draw.</summary>
    static void Land(string slice)
    {
        // The named slice gets chance 1 and every other slice 0, so the draw can only land on it.
        foreach (SliceComponent c in App.model.RouletteModel.rouletteReference.rouletteSlicesList)
            c.sliceData.sliceChance = c.sliceData.sliceName == slice ? 1 : 0;
        // Spins through the same handler the spin button uses.
        App.view.rouletteView.SpinRoulette();
    }
}
