// The piggy bank filled by the workers and its claim, hiring a worker on a finished
// island (with gems for the missing coins), and browsing the idle island map with its one-time tutorial.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class IdleTests : GameTest
{
    // ---- Scene: the workers screen, wired as the scene holds it -----------------------------------------------------

    static JObject Player { get { return GameSparksServer.NewPlayerTemplate; } }

    /// <summary>The player is on island; the finished islands 0, 1, ... hold these workers.</summary>
    static void Islands(int island, params int[] workers)
    {
        Player["ActiveIsland"]["Id"] = island;
        JObject completed = new JObject();
        for (int i = 0; i < workers.Length; i++)
            completed[i.ToString()] = new JObject { ["Id"] = i, ["Workers"] = workers[i], ["FriendsWorkers"] = new JArray() };
        Player["CompletedIsland"] = completed;
    }

    /// <summary>The bank as the server keeps it: its coins, last emptied that many seconds ago.</summary>
    static void Bank(double amount, double secondsAgo)
    {
        double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        Player["WorkersBank"] = new JObject { ["Amount"] = amount, ["LastInteraction"] = Math.Floor(now - secondsAgo * 1000) };
    }

    static MainSceneData Start()
    {
        return StartMainScene(Wire);
    }

    static void Wire(MainSceneData s)
    {
        TreasureTests.WireCommon(s);
        ScreenNavigationHandler n = s.Navigation;
        if (!n.WorkersAndMapCanvas) n.WorkersAndMapCanvas = MainSceneData.Child(n.gameObject, "WorkersAndMapCanvas");
        n.WorkersAndMapCanvas.SetActive(false);
        if (!n.transitionAnimator) n.transitionAnimator = MainSceneData.Add<Animator>(n.gameObject, "Transition");
        if (!s.View.rewardVideoView.anchor) s.View.rewardVideoView.anchor = MainSceneData.Add<RectTransform>(s.View.rewardVideoView.gameObject, "Anchor");

        WorkersHUDHandler w = n.workersHUDHandler;
        w.transform.SetParent(n.WorkersAndMapCanvas.transform);
        GameObject g = w.gameObject;
        w.piggyText = MainSceneData.Add<TextMeshProUGUI>(MainSceneData.Child(g, "Piggy"), "PiggyText");
        w.piggyValueSlider = MainSceneData.Add<Slider>(g, "PiggySlider");
        w.workersPanel = MainSceneData.Child(g, "WorkersPanel");
        w.bottomHUDs = MainSceneData.Child(g, "BottomHUDs");
        w.lockerImage = MainSceneData.Add<Image>(g, "Locker");
        w.claimButton = MainSceneData.Add<Button>(g, "Claim");
        w.piggyMaxValueText = MainSceneData.Add<TextMeshProUGUI>(g, "PiggyMax");
        w.piggyDailyTotalValueText = MainSceneData.Add<TextMeshProUGUI>(g, "PiggyDaily");
        w.moneyCatSpine = MainSceneData.Add<SkeletonGraphic>(g, "MoneyCat");
        w.goldImage = MainSceneData.Add<RectTransform>(MainSceneData.Child(g, "Gold"), "GoldImage");
        w.goldScale = MainSceneData.Child(g, "GoldScale");
        w.coinParticles = MainSceneData.Add<ParticleSystem>(g, "Coins");
        w.workersPanelAnimator = MainSceneData.Add<Animator>(g, "WorkersPanelAnimator");

        // The map: one page per island, the player's island as a live copy on the pivot, "coming soon" last.
        IdleScrollManager m = w.idleScrollManager = MainSceneData.Add<IdleScrollManager>(g, "IdleScroll");
        m.horizontalScroll = w.horizontalScroll = MainSceneData.Add<HorizontalScrollSnap>(m.gameObject, "Scroll");
        RectTransform pages = m.horizontalScroll._screensContainer = MainSceneData.Add<RectTransform>(m.horizontalScroll.gameObject, "Pages");
        m.idleScrollItemPrefab = Resources.Load<GameObject>("Prefabs/IdleScrollItem");
        if (!m.idleScrollItemPrefab.GetComponent<IdleIsland>()) Page(m.idleScrollItemPrefab);
        m.islandPivot = Page(MainSceneData.Child(pages.gameObject, "IslandPivot")).transform;
        m.islandPivot.GetComponent<IdleIsland>().isCurrentIsland = true;
        m.currentIsland = MainSceneData.BuildIsland(m.islandPivot.gameObject, "CurrentIsland");
        m.comingSoonIsland = Page(MainSceneData.Child(pages.gameObject, "ComingSoonIsland")).transform;
        m.comingSoonIsland.GetComponent<IdleIsland>().isComingSoon = true;
        m.disabledMaterial = new Material();

        IdleWorkersHUDHandler h = w.idleWorkersHandler = MainSceneData.Add<IdleWorkersHUDHandler>(g, "IdleWorkers");
        h.islandNameText = MainSceneData.Add<TextMeshProUGUI>(h.gameObject, "IslandName");
        h.dailyValueText = MainSceneData.Add<TextMeshProUGUI>(h.gameObject, "Daily");
        h.openButton = MainSceneData.Add<Button>(h.gameObject, "Open");
        h.populatedSlotImage = Resources.Load<Sprite>("idle/slotWorker");
        h.emptySlotImage = Resources.Load<Sprite>("idle/slotEmpty");
        h.amountHUD = MainSceneData.Child(h.gameObject, "Amount");
        h.workersPanel = MainSceneData.Child(h.gameObject, "Workers");
        h.slotsImages = new List<Image>();
        h.workers = new List<IdleWorker>();
        for (int i = 0; i < 5; i++)
        {
            h.slotsImages.Add(MainSceneData.Add<Image>(h.amountHUD, "Slot" + i));
            IdleWorker worker = MainSceneData.Add<IdleWorker>(h.workersPanel, "Worker" + i);
            worker.workerSpine = MainSceneData.Add<SkeletonGraphic>(worker.gameObject, "Spine");
            worker.animationName = "work";
            worker.coinFxObj = MainSceneData.Add<ParticleSystem>(worker.gameObject, "Coins");
            MainSceneData.Add<ParticleSystem>(worker.gameObject, "Fx_WorkerSpawn");
            h.workers.Add(worker);
        }
        BuyWorkerHUDHandler b = h.buyWorkersHUDHandler = MainSceneData.Add<BuyWorkerHUDHandler>(g, "BuyWorker");
        b.priceText = MainSceneData.Add<TextMeshProUGUI>(b.gameObject, "Price");
        b.buyButton = MainSceneData.Add<Button>(b.gameObject, "Buy");
        b.star = MainSceneData.Child(g, "Star");
        b.gameObject.SetActive(false);

        // The idle tutorial's prefab: a message box.
        IdleTutorialManager tutorial = Resources.Load<IdleTutorialManager>("Tutorial/pnlIdleTutorialMessages");
        if (!tutorial.idleTutorialMessageHUD)
        {
            tutorial.idleTutorialMessageHUD = MainSceneData.Add<TutorialMessageHUD>(tutorial.gameObject, "Message");
            tutorial.idleTutorialMessageHUD.gameObject.AddComponent<Button>();
            tutorial.idleTutorialMessageHUD.messageTextCompoment = MainSceneData.Add<TextMeshProUGUI>(tutorial.idleTutorialMessageHUD.gameObject, "Text");
        }
    }

    static GameObject Page(GameObject page)
    {
        RectTransform rect = page.GetComponent<RectTransform>() ?? page.AddComponent<RectTransform>();
        IdleIsland island = page.AddComponent<IdleIsland>();
        island.islandImage = page.AddComponent<Image>();
        island.idleIslandRect = rect;
        island.workersAnchor = MainSceneData.Add<RectTransform>(page, "WorkersAnchor");
        return page;
    }

    static WorkersHUDHandler Workers { get { return App.hudManager.screenNavigationHandler.workersHUDHandler; } }
    static IdleWorkersHUDHandler IslandPanel { get { return Workers.idleWorkersHandler; } }
    static IslandsIdleModel Idle { get { return App.model.IslandsIdleModel; } }
    static double Resource(string name) { return (double)Record["UserResources"][name]; }
    static int WorkersOnServer(int island) { return (int)Record["CompletedIsland"][island.ToString()]["Workers"]; }
    static int WorkersShown() { return IslandPanel.slotsImages.Count(i => i.sprite == IslandPanel.populatedSlotImage); }
    static string IslandName(int island) { return Localization.Instance.GetText("islandNames_" + island); }

    /// <summary>A swipe down: the workers screen comes in and shows the player's island.</summary>
    static void OpenWorkersScreen()
    {
        App.hudManager.screenNavigationHandler.GoToUpperScreens();
        Until(() => App.hudManager.screenNavigationHandler.WorkersAndMapCanvas.activeSelf);
        // The map pages are laid out 0.2 s later.
        Seconds(0.5f);
    }

    /// <summary>A swipe right: the page of the island before, whose workers show half a second later.</summary>
    static void ShowPreviousIsland()
    {
        Workers.MovePrevious();
        Until(() => IslandPanel.amountHUD.activeSelf);
    }

    // ---- Collect the piggy bank ------------------------------------------------------------------------------------

    [Fact]
    public void ClaimingTheFullPiggyBankAddsItsCoins()
    {
        // Island 2 with 2 workers on island 0 (3/s) and 1 on island 1 (1 + 1 = 2/s): a day away fills far past the
        // island's 90000 cap.
        Islands(2, 2, 1);
        Bank(1000, 86400);
        Start();

        Assert.Equal(90000, Idle.PiggyBankAmount);
        // The full bank stops its timer and lights the idle icon.
        Assert.True(App.hudManager.screenNavigationHandler.mainOptionsHUDHandler.m_idleNotificationIcon.activeSelf);

        OpenWorkersScreen();
        Assert.Equal("90K", Workers.piggyText.text);
        Assert.True(Workers.claimButton.interactable);

        Workers.RescuePiggyBank();
        Until(() => (double)Record["WorkersBank"]["Amount"] == 0 && Resource("Cash") == 91000);
        Until(() => App.hudManager.upperHUDHandler.money.text == "91K" && !Workers.isRescuing);

        Assert.InRange(Idle.PiggyBankAmount, 0, 9000);
        Frames(10);
        Assert.False(Workers.claimButton.interactable);
        // Fetching the bank keeps one worker count per finished island.
        Assert.Equal(new[] { 2, 1 }, Idle.WorkersPerIslands);
    }

    [Fact]
    public void OfflineIncomeIsAddedToTheBankAtBoot()
    {
        // 5 coins a second for 1000 s away gives 5000 more; the bank timer adds the real seconds since.
        Stopwatch clock = Stopwatch.StartNew();
        Islands(2, 2, 1);
        Bank(1000, 1000);
        Start();

        Assert.InRange(Idle.PiggyBankAmount, 5999, 6000 + 5 * (clock.Elapsed.TotalSeconds + 1));
    }

    [Fact]
    public void TheBankFillsWhileTheWorkersScreenIsShown()
    {
        Islands(2, 2, 1);
        Bank(1000, 0);
        Start();
        OpenWorkersScreen();
        double start = Idle.PiggyBankAmount;

        // The bank timer counts real seconds: 5 coins a second, in whole coins.
        Until(() => { Thread.Sleep(50); return Idle.PiggyBankAmount >= start + 2; }, 200);

        double added = Idle.PiggyBankAmount - start;
        Assert.Equal(Math.Round(added), added, 6);
        Assert.Equal(NumberFormatter.ToFormattedString(Idle.PiggyBankAmount), Workers.piggyText.text);
    }

    [Theory]
    [InlineData(8999, false)]
    [InlineData(9000, true)]
    public void AClaimNeedsTheBankAtLeastTenPercentFull(double coins, bool claimable)
    {
        // Island 2's bank holds 90000; with no workers it does not fill.
        Islands(2);
        Bank(coins, 0);
        Start();

        OpenWorkersScreen();

        Assert.Equal(claimable, Workers.claimButton.interactable);
    }

    // ---- Hire a worker ----------------------------------------------------------------------------------------------

    [Fact]
    public void HiringAWorkerOnAFinishedIslandShowsItAndItsIncome()
    {
        Islands(2, 0, 1);
        Start();
        // The price tables of the worked example: initial rates 10, 30; increases 2, 5; island 1 at 1.5 per coin.
        Idle.InitialWorkerRates = new List<int> { 10, 30 };
        Idle.IncreaseWorkerRates = new List<int> { 2, 5 };
        Idle.RateToCostMultipliers = new List<float> { 1f, 1.5f, 2f };
        OpenWorkersScreen();
        ShowPreviousIsland();
        Assert.Equal(IslandName(1), IslandPanel.islandNameText.text);
        Assert.Equal(1, WorkersShown());

        IslandPanel.GoToBuyWorkerHUD();
        // 1.5 x (30 - (10 + 2) + 5) = 1.5 x 23 = 34.5, shown without the fraction.
        Assert.Equal("34", IslandPanel.buyWorkersHUDHandler.priceText.text);
        IslandPanel.buyWorkersHUDHandler.BuyWorker();
        Until(() => WorkersOnServer(1) == 2);

        Assert.Equal(965.5, Resource("Cash"));
        Assert.Equal(2, WorkersShown());
        // Island 1 with 2 workers earns 30 + 5 = 35 a second.
        Assert.Equal(NumberFormatter.ToFormattedString(35 * 86400, false) + "/" + Localization.Instance.GetText("dia"), IslandPanel.dailyValueText.text);
        Assert.Equal(new[] { 0, 2 }, Idle.WorkersPerIslands);
    }

    [Fact]
    public void AWorkerShortOfCoinsIsPaidWithGemsForTheRest()
    {
        // Island 0's fifth worker costs 100 x (15 - 10) = 500; with 320 coins the offer is for 180 coins, 2 gems.
        Islands(1, 4);
        Player["UserResources"]["Cash"] = 320;
        Start();
        OpenWorkersScreen();
        ShowPreviousIsland();

        IslandPanel.GoToBuyWorkerHUD();
        Assert.Equal("500", IslandPanel.buyWorkersHUDHandler.priceText.text);
        IslandPanel.buyWorkersHUDHandler.BuyWorker();
        ContextualOfferHUD offer = App.hudManager.popUpsHandler.contextualOfferPopup;
        Until(() => offer.gameObject.activeSelf);
        Assert.Equal("2", offer.m_priceText.text);

        offer.Purchse();
        Until(() => WorkersOnServer(0) == 5);

        Assert.Equal(0, Resource("Cash"));
        Assert.Equal(8, Resource("Gems"));
        Assert.Equal(5, WorkersShown());
    }

    // ---- Browse the idle map ----------------------------------------------------------------------------------------

    [Fact]
    public void TheMapOpensFromTheGameAndPagesThroughTheIslandsWithTheTutorialOnce()
    {
        Islands(2, 0, 0);
        Player["PlayerStatus"]["InGamePlayTutorials"] = new JArray(1, 2, 3);
        Start();
        ScreenNavigationHandler navigation = App.hudManager.screenNavigationHandler;

        // Only from the default gameplay on.
        App.gameStatus = GameStatus.PERMANENT_UPGRADES_01;
        navigation.GoToUpperScreens();
        Seconds(1);
        Assert.False(navigation.WorkersAndMapCanvas.activeSelf);
        App.gameStatus = GameStatus.GAMEPLAY_DEFAULT;

        OpenWorkersScreen();
        Assert.Equal(IslandName(2), IslandPanel.islandNameText.text);
        ShowPreviousIsland();
        Assert.Equal(IslandName(1), IslandPanel.islandNameText.text);
        Seconds(1);
        Workers.MoveNext();
        Until(() => IslandPanel.islandNameText.text == IslandName(2));

        // Island 2 without income: the idle tutorial shows the first time only.
        navigation.GoToLowerScreensByButton();
        Assert.False(navigation.WorkersAndMapCanvas.activeSelf);
        OpenWorkersScreen();
        Assert.Single(Workers.GetComponentsInChildren<IdleTutorialManager>());
        Assert.Equal(new[] { 1, 2, 3, 0 }, Record["PlayerStatus"]["InGamePlayTutorials"].Values<int>());
    }
}
