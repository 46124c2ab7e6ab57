// The roulette: spin and reward, the stake multiplier, the spin refill and the out-of-spins
// popup, the wheel upgrade; and the rules they rest on (the weighted pick, the refill waves).
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RouletteTests : GameTest
{
    // ---- Scene --------------------------------------------------------------------------------------

    /// <summary>
    /// The wheel's parts that a spin, its result and the upgrade touch, beyond MainSceneData, wired as the scene
    /// wires them: the controller's view, a stop preset, the result effects, icons and texts, the shield effects,
    /// the upgrade button's click (TryToUpgradeRoulette) and the out-of-spins popup. Waves of 3600 s and a
    /// stake of up to x3.
    /// </summary>
    internal static void Wheel(MainSceneData s)
    {
        RouletteModel model = s.Model.RouletteModel;
        model.maxMultiplier = 3;
        model.secondsToFillSpin = 3600;
        model.rouletteReference.rouletteSpinPresets.Add(new RouletteSpinPreset
        {
            name = "Sudden Stop", accelerationCurve = new AnimationCurve(), accelerationSpins = 1, accelerationTimeToFullSpeed = 0.5f,
            decelerationCurve = new AnimationCurve(), decelerationSpins = 1, decelerationTimeToComplete = 1f
        });
        s.Controller.rouletteController.rouletteView = s.View.rouletteView;

        RouletteView view = s.View.rouletteView;
        foreach (string fx in new[] { "SpinWheel", "EarnCoins_1", "EarnCoins_2", "EarnCoins_3", "EarnCoins_4", "EarnCoins_5", "EarnCoins_6", "EarnAttack", "EarnSteal", "EarnShield", "EarnSpins" })
            MainSceneData.AddFx(view.rouletteFX, fx);
        // The spin particles are stopped on the effect's own object when the wheel slows down.
        view.rouletteFX.GetFXByName("SpinWheel").particleOnScene.AddComponent<ParticleSystem>();
        view.IconsSpine = MainSceneData.Add<SkeletonGraphic>(view.gameObject, "Icons");
        view.multiplierAnimator = MainSceneData.Add<Animator>(view.gameObject, "Multiplier");
        view.sliceMultipliedValue_bot = MainSceneData.Add<TextMeshProUGUI>(view.multiplierAnimator.gameObject, "ValueBot");
        view.sliceMultipliedValue_top = MainSceneData.Add<TextMeshProUGUI>(view.multiplierAnimator.gameObject, "ValueTop");
        view.sliceMultiplier_bot = MainSceneData.Add<TextMeshProUGUI>(view.multiplierAnimator.gameObject, "MultiplierBot");
        view.sliceMultiplier_top = MainSceneData.Add<TextMeshProUGUI>(view.multiplierAnimator.gameObject, "MultiplierTop");
        view.multiplierAnimator.gameObject.SetActive(false);
        view.earnSpinsImage = MainSceneData.Add<Image>(view.gameObject, "EarnSpins");
        MainSceneData.Add<TextMeshProUGUI>(view.earnSpinsImage.gameObject, "Text");
        s.View.deckView.deckFX = MainSceneData.Add<FXManager>(s.View.deckView.gameObject, "DeckFX");
        MainSceneData.AddFx(s.View.deckView.deckFX, "SpinButtonPress");

        foreach (string fx in new[] { "GainShield1", "GainShield2", "GainShield3", "ShieldFull" })
            MainSceneData.AddFx(s.Hud.sceneFXManager, fx);
        s.Hud.upperHUDHandler.sliceUpgradeButton.onClick.AddListener(s.Controller.rouletteController.TryToUpgradeRoulette);

        OutOfSpinsContextualHUD outOfSpins = s.Popups.outOfSpinsContextualHUD = MainSceneData.Add<OutOfSpinsContextualHUD>(s.Popups.gameObject, "OutOfSpins");
        outOfSpins.m_shopItems = new ShopItemHUD[0];
        outOfSpins.m_facebookInvite = MainSceneData.Child(outOfSpins.gameObject, "Invite");
        outOfSpins.m_facebookInvite.AddComponent<Button>();
        outOfSpins.m_facebookJoin = MainSceneData.Child(outOfSpins.gameObject, "Join");
        outOfSpins.m_inviteButtonText = MainSceneData.Add<TextMeshProUGUI>(outOfSpins.m_facebookInvite, "Text");
        outOfSpins.gameObject.SetActive(false);
        // The upgrade offer is hidden until the start offers it.
        s.Navigation.rouletteHUDHandler.upgradeButtonContainer.SetActive(false);
    }

    /// <summary>
    /// What building the raid's islands touches before the wheel stops: the copy of the first attack target
    /// (IslandsModel.FirstAttackIsland), the info panels of the steal islands and of the attack target, and the
    /// damage smoke's particles. Both attack islands stay untagged: Island.Start hides an island tagged
    /// "AttackIsland", and the copy into a hidden island finds no "Destruction FX" child (IslandUtils.CopyBuildingLevels).
    /// </summary>
    static void RaidIslands(MainSceneData s)
    {
        IslandsModel islands = s.Model.IslandsModel;
        islands.AttackIsland.gameObject.tag = "Untagged";
        islands.FirstAttackIsland.island = MainSceneData.BuildIsland(islands.AttackIsland.transform.parent.gameObject, "FirstAttackIsland");
        foreach (Island island in islands.StealIslands)
            island.GetComponentInChildren<CashKingIsland>(true).socialInfoHUD = MainSceneData.SocialHud<SocialHUDHandler>(island.gameObject, "SocialInfo");
        s.Popups.attackTargetSocialHUD = MainSceneData.SocialHud<SocialHUDHandler>(s.Popups.gameObject, "AttackTargetSocial");
        GameObject smoke = Resources.Load<GameObject>("FX/Island/DamageSmoke");
        if (!smoke.GetComponent<ParticleSystem>()) { smoke.AddComponent<ParticleSystem>(); smoke.AddComponent<Renderer>(); }
    }

    /// <summary>Starts MainScene for a player whose record starts with these resources.</summary>
    static MainSceneData Start(int spins = 50, int cash = 1000, int shields = 0, Action<JObject> player = null)
    {
        JObject template = GameSparksServer.NewPlayerTemplate;
        template["UserResources"]["Spins"] = spins;
        template["UserResources"]["Cash"] = cash;
        template["UserResources"]["Shields"] = shields;
        if (player != null) player(template);
        return StartMainScene(Wheel);
    }

    /// <summary>
    /// The wheel lands on sliceName the game's own way: the chance table the slice chances are filled from
    /// (RouletteModel.FillRouletteSliceChances, refilled after every grant) gives every other slice 0.
    /// </summary>
    static void LandOn(string sliceName)
    {
        RouletteModel model = App.model.RouletteModel;
        foreach (string key in model.wheelSliceChances.Keys.ToList())
        {
            string slice = key.StartsWith("Slice") ? "Gold" + key.Substring(5) : key == "Spins" ? "MoreSpins" : key;
            model.wheelSliceChances[key] = Enumerable.Repeat(slice == sliceName ? 1 : 0, 5).ToList();
        }
        model.FillRouletteSliceChances(App.model.UserModel.RouletteType);
    }

    static void Press() { App.hudManager.SpinRoulette(); }

    static void ChooseStake(int multiplier)
    {
        while (App.model.RouletteModel.currentMultiplier != multiplier) { App.hudManager.ToggleMultiplier(); Frames(1); }
    }

    /// <summary>Spins and runs frames until the wheel has stopped and the result has played out.</summary>
    static void SpinToTheEnd()
    {
        Roulette roulette = App.model.RouletteModel.rouletteReference;
        Press();
        Until(() => roulette.isSpinning);
        Until(() => !roulette.isSpinning);
        Seconds(8);
    }

    static JToken Held(string name) { return Record["UserResources"][name]; }

    // ---- Spin the wheel and apply the slice's reward ---------------------------------------------------

    [Fact]
    public void AGoldSliceGrantsItsValueTimesTheStake()
    {
        Start();
        LandOn("Gold4");
        ChooseStake(3);

        SpinToTheEnd();

        // "500 x 3 = 1500", and the three spins of the stake are spent.
        Assert.Equal(2500, (double)Held("Cash"));
        Assert.Equal(47, (double)Held("Spins"));
        Assert.Equal("2,500", Text(App.hudManager.upperHUDHandler.money));
        Assert.Equal("47/50", Text(App.hudManager.upperHUDHandler.spins));
        Assert.True(App.model.RouletteModel.spinRouletteButton.interactable);
        Assert.Equal("Gold4", App.model.RouletteModel.rouletteReference.currentSliceComponent.sliceData.sliceName);
    }

    [Fact]
    public void TheMoreSpinsSliceGrantsWheelSpinsGainedTimesTheStake()
    {
        Start(spins: 10);
        LandOn("MoreSpins");
        ChooseStake(2);

        SpinToTheEnd();

        // "5 x 2 = 10" with Wheel_SpinsGained 10 here: 10 - 2 + 20.
        Assert.Equal(28, (double)Held("Spins"));
        Assert.Equal("28/50", Text(App.hudManager.upperHUDHandler.spins));
        Assert.Equal(28, App.model.RouletteModel.SpinsLeft);
    }

    // "Shields are capped at 3: with 2 shields and x3, only 1 is granted. At the cap nothing is granted, but the
    // wheel still slows down." The stake's spins that bought no shield are not charged.
    [Theory]
    [InlineData(2, 19)]
    [InlineData(3, 20)]
    public void TheShieldSliceGrantsShieldsUpToThree(int shieldsHeld, int spinsAfter)
    {
        Start(spins: 20, shields: shieldsHeld);
        LandOn("Shield");
        ChooseStake(3);

        SpinToTheEnd();

        Assert.Equal(3, (double)Held("Shields"));
        Assert.Equal(spinsAfter, (double)Held("Spins"));
        Assert.Equal(spinsAfter, App.model.RouletteModel.SpinsLeft);
        Assert.Equal(spinsAfter + "/50", Text(App.hudManager.upperHUDHandler.spins));
        Assert.All(App.hudManager.upperHUDHandler.shieldsImage, i => Assert.Equal(App.hudManager.upperHUDHandler.shieldFilledImage, i.sprite));
        Assert.False(App.model.RouletteModel.rouletteReference.isSpinning);
    }

    // "Multiplier 2 picks the level-2 raid. Any other value, 3 included, falls to the base raid." The stake is
    // spent on the server, the raid status is stored with the target request, and the wheel stops once the
    // raid's islands are built (what the raid does next is in RaidTests).
    [Theory]
    [InlineData("Attack", 2, GameStatus.GAMEPLAY_ATTACK2, "AttackIsland")]
    [InlineData("Steal", 3, GameStatus.GAMEPLAY_STEAL, "StealIsland")]
    public void AttackAndStealSpendTheStakeSetTheRaidStatusAndStartTheRaid(string slice, int stake, GameStatus status, string screen)
    {
        StartMainScene(s => { Wheel(s); RaidIslands(s); });
        LandOn(slice);
        ChooseStake(stake);

        SpinToTheEnd();

        Assert.Equal(50 - stake, (double)Held("Spins"));
        Assert.Equal(status, App.gameStatus);
        Assert.Equal((int)status, (int)Record["PlayerStatus"]["GameStatus"]);
        Assert.Equal(screen, FlowManager.CurrentScreen);
        Assert.Equal(slice, App.model.RouletteModel.rouletteReference.currentSliceComponent.sliceData.sliceName);
    }

    [Fact]
    public void WhileTheWheelTurnsOrTouchesAreBlockedPressesAndStakeChangesAreRefused()
    {
        Start();
        LandOn("Gold1");
        App.hudManager.interactionManager.DisableAllTouches();
        Press();
        Frames(30);
        Assert.False(App.model.RouletteModel.rouletteReference.isSpinning);

        App.hudManager.interactionManager.EnableAllTouches();
        Press();
        Until(() => App.model.RouletteModel.rouletteReference.isSpinning);
        Press();
        App.hudManager.ToggleMultiplier();
        Assert.Equal("press_x1 fail", App.view.deckView.multiplierSpine.AnimationState.GetCurrent(0).animation.Name);
        SpinToTheEnd();

        Assert.Equal(1, App.model.RouletteModel.currentMultiplier);
        Assert.Equal(49, (double)Held("Spins"));
        Assert.Equal(1100, (double)Held("Cash"));
    }

    // ---- Choose the stake multiplier ------------------------------------------------------------------------

    [Fact]
    public void TheStakeStepsUpToTheMaximumAndWrapsToOne()
    {
        Start();
        List<int> stakes = new List<int>();
        for (int i = 0; i < 3; i++)
        {
            App.hudManager.ToggleMultiplier();
            stakes.Add(App.model.RouletteModel.currentMultiplier);
        }

        // "With a max of 3: 1->2->3->1", and the multiplier button plays the step.
        Assert.Equal(new[] { 2, 3, 1 }, stakes);
        Assert.Equal("press_x3 to x1", App.view.deckView.multiplierSpine.AnimationState.GetCurrent(0).animation.Name);
    }

    [Fact]
    public void TheStakeIsClampedToTheSpinsHeldAndSpendingTheLastSpinsOpensTheOutOfSpinsPopup()
    {
        Start(spins: 2);
        LandOn("Gold4");
        ChooseStake(3);

        SpinToTheEnd();

        // "With x3 chosen and 2 spins, the multiplier becomes 2": 500 x 2.
        Assert.Equal(2, App.model.RouletteModel.currentMultiplier);
        Assert.Equal(2000, (double)Held("Cash"));
        Assert.Equal(0, (double)Held("Spins"));
        Assert.True(App.hudManager.popUpsHandler.outOfSpinsContextualHUD.gameObject.activeSelf);
        Assert.Equal("OutOfSpins", FlowManager.CurrentScreen);
    }

    // ---- Spins refill over time, and the out-of-spins popup ------------------------------------------------

    static double Ms(DateTime date) { return (date - new DateTime(1970, 1, 1)).TotalMilliseconds; }

    /// <summary>A player whose running wave ends secondsFromNow from now (null: no wave runs).</summary>
    static Action<JObject> WaveEndsIn(int? secondsFromNow)
    {
        return p => p["NextSpinEarned"] = secondsFromNow.HasValue ? Math.Floor(Ms(DateTime.UtcNow.AddSeconds(secondsFromNow.Value))) : 0;
    }

    [Fact]
    public void AtTheStartTheWavesEndedAddTheirSpinsUpToTheMaximum()
    {
        // "40 of 50 spins, a wave of 6 per 3600 s that ended 4000 s ago gives 2 waves, 12 spins capped to 10".
        Start(spins: 40, player: WaveEndsIn(-4000));

        Assert.Equal(50, (double)Held("Spins"));
        Assert.Equal("50/50", Text(App.hudManager.upperHUDHandler.spins));
        Assert.Equal("+10", Text(App.view.rouletteView.earnSpinsImage.GetComponentInChildren<TextMeshProUGUI>()));
    }

    // One wave ended: its spins, and the next wave follows on. A wave still running: nothing is sent. No wave
    // running below the maximum: one starts now, with no spins.
    [Theory]
    [InlineData(-100, 36, 3500)]
    [InlineData(600, 30, 600)]
    [InlineData(null, 30, 3600)]
    public void TheRefillSendsTheSpinsOfTheWavesEndedAndWhenTheNextOneEnds(int? waveEndsIn, int spinsAfter, int nextWaveEndsIn)
    {
        Start(spins: 30, player: WaveEndsIn(waveEndsIn));

        Assert.Equal(spinsAfter, (double)Held("Spins"));
        Assert.InRange((double)Record["NextSpinEarned"], Ms(DateTime.UtcNow.AddSeconds(nextWaveEndsIn - 30)), Ms(DateTime.UtcNow.AddSeconds(nextWaveEndsIn)));
        Assert.Equal(spinsAfter + "/50", Text(App.hudManager.upperHUDHandler.spins));
    }

    [Fact]
    public void TheSecondTimerRefillsTheSpinsWhenTheRunningWaveEnds()
    {
        // The wave ends 5 s (of the server's clock, which is the real one) after the start.
        Start(spins: 30, player: WaveEndsIn(5));
        Assert.Equal(30, (double)Held("Spins"));
        Assert.Equal("+6", Text(App.view.rouletteView.rouletteSpinToEarnOnTimer));

        Until(() => { System.Threading.Thread.Sleep(10); return (double)Held("Spins") == 36; }, 1500);

        Frames(5);
        Assert.Equal("36/50", Text(App.hudManager.upperHUDHandler.spins));
        Assert.Equal(36, App.model.RouletteModel.SpinsLeft);
    }

    [Fact]
    public void APressWithNoSpinsOpensTheOutOfSpinsPopupInsteadOfSpinning()
    {
        Start(spins: 0);
        OutOfSpinsContextualHUD popup = App.hudManager.popUpsHandler.outOfSpinsContextualHUD;

        Press();
        Frames(5);

        Assert.True(popup.gameObject.activeSelf);
        Assert.False(App.model.RouletteModel.rouletteReference.isSpinning);
        Assert.Equal(0, (double)Held("Spins"));
    }

    // "The spins label is capped at the maximum (e.g. 7 stored, max 5 shows "5/5")"; the timer shows the surplus.
    [Fact]
    public void TheSpinsLabelIsCappedAtTheMaximum()
    {
        GameSparksServer.NewPlayerTemplate["UserResources"]["Spins"] = 7;
        StartMainScene(s => { Wheel(s); s.Model.RouletteModel.rouletteMaxSpins = 5; });

        Assert.Equal("5/5", Text(App.hudManager.upperHUDHandler.spins));
        Assert.Equal(7, App.model.RouletteModel.SpinsLeft);
        Assert.Equal("2", Text(App.view.rouletteView.rouletteSpinToEarnOnTimer));
        Assert.False(App.view.rouletteView.rouletteSpinTimer.gameObject.activeSelf);
    }

    [Fact]
    public void TheTimerShowsAllTheMinutes()
    {
        Start(spins: 30);

        App.view.rouletteView.UpdateRouletteTimer(3725);

        Assert.Equal("62:05", Text(App.view.rouletteView.rouletteSpinTimer));
    }

    // ---- Upgrade a wheel slice ----------------------------------------------------------------------------

    [Fact]
    public void TheUpgradeCardRaisesTheNextSliceAndTheWheelShowsItsNewValue()
    {
        // With a card the start ends on the upgrade offer, touches held off for it (StartMainScene waits for them).
        GameSparksServer.NewPlayerTemplate["UserResources"]["CRouletteUpgrade"] = 1;
        PlayerPrefs.SetString("NewsLastInteraction", DateTime.UtcNow.ToString());
        Boot();
        MainSceneData scene = MainSceneData.Build();
        Wheel(scene);
        scene.Activate();
        GameObject button = App.hudManager.screenNavigationHandler.rouletteHUDHandler.upgradeButtonContainer;
        Until(() => App.StartCompleted && button.activeSelf);
        Assert.True(App.hudManager.upperHUDHandler.sliceUpgradeButton.interactable);
        SliceComponent gold1 = App.model.RouletteModel.rouletteReference.GetSliceByName("Gold1");
        Assert.Equal("100", Text(gold1.sliceTextComponent));

        App.hudManager.upperHUDHandler.sliceUpgradeButton.onClick.Invoke();
        Assert.False(App.hudManager.upperHUDHandler.sliceUpgradeButton.interactable);
        Seconds(5);

        // Wheel_UpgradeOrder [1, 1, ...]: level 1 upgrades Gold1, whose Wheel_SliceValues go 100 -> 200.
        Assert.Equal(1, (int)Record["RouletteInfo"]["RouletteUpgradeNumber"]);
        Assert.Equal(0, (double)Held("CRouletteUpgrade"));
        Assert.Equal(1, App.model.RouletteModel.rouletteUpgradeLevel);
        Assert.Equal("200", Text(gold1.sliceTextComponent));
        Assert.False(button.activeSelf);
        // The bunny, sent off for the upgrade, offers its video again, and the wheel is free to spin.
        Until(() => App.view.rewardVideoView.bunnySpine.gameObject.activeSelf, 300);
        SpinPressTurnsTheWheel();
    }

    // The offer needs a card and a next level in Wheel_UpgradeOrder (7 entries: level 6 is the last).
    [Theory]
    [InlineData(0, 0)]
    [InlineData(1, 6)]
    public void NoUpgradeIsOfferedWithoutACardOrPastTheLastLevel(int cards, int level)
    {
        Start(player: p => { p["UserResources"]["CRouletteUpgrade"] = cards; p["RouletteInfo"]["RouletteUpgradeNumber"] = level; });
        Seconds(2);

        Assert.False(App.hudManager.screenNavigationHandler.rouletteHUDHandler.upgradeButtonContainer.activeSelf);
    }

    // ---- The weighted pick (Roulette) ------------------------------------------------------------------

    // "With Gold1 = 3 and Attack = 1 (total 4), draws 0 to 2 give Gold1 and 3 gives Attack"; chance 0 is never drawn.
    [Fact]
    public void TheWheelLandsOnTheSliceWhoseChanceRangeCoversTheDraw()
    {
        Start();
        Roulette roulette = App.model.RouletteModel.rouletteReference;
        foreach (SliceComponent slice in roulette.rouletteSlicesList)
            roulette.ChangeSliceChance(slice.sliceData.sliceName, slice.sliceData.sliceName == "Gold1" ? 3 : slice.sliceData.sliceName == "Attack" ? 1 : 0);

        HashSet<int> draws = new HashSet<int>();
        for (int seed = 0; seed < 40; seed++)
        {
            UnityEngine.Random.InitState(seed);
            int draw = UnityEngine.Random.Range(0, 4);
            draws.Add(draw);
            UnityEngine.Random.InitState(seed);
            roulette.Spin();
            Assert.Equal(draw < 3 ? "Gold1" : "Attack", roulette.currentSliceComponent.sliceData.sliceName);
        }
        Assert.Contains(2, draws);
        Assert.Contains(3, draws);
    }
}
