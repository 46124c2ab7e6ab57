// Chests earned by spending coins and stored, swapped, broken or migrated; a chest
// opened with keys (or gems for the missing keys) dealing its cards; keys crafted over time and collected.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Assets.SimpleAndroidNotifications;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TreasureTests : GameTest
{
    // ---- Scene: what the treasure jobs touch, wired as the scene holds it ------------------------------------------

    /// <summary>The new player's record, changed before the boot creates the player from it.</summary>
    static JObject Player { get { return GameSparksServer.NewPlayerTemplate; } }

    static MainSceneData Start(Action<JObject> player = null)
    {
        if (player != null) player(Player);
        return StartMainScene(Wire);
    }

    /// <summary>Chest art and resource icons, the chest popup, the treasure screen's slots and key, the menu icons.</summary>
    public static void Wire(MainSceneData s)
    {
        WireCommon(s);
        InGameObjectReferences refs = s.References;
        refs.chestReference = Enum.GetValues(typeof(Chest)).Cast<Chest>().Select(c => new ChestReference { ChestType = c, DataAsset = Resources.Load<SkeletonDataAsset>("chests/" + c), ChestSprite = Resources.Load<Sprite>("chests/" + c) }).ToArray();
        refs.EmptyChestSprite = Resources.Load<Sprite>("chests/EmptySlot");
        refs.resourcesReferences = Enum.GetValues(typeof(DBData.UserResources)).Cast<DBData.UserResources>().Select(r => new ResourceImgColor { resource = r, sprite = Resources.Load<Sprite>("icons/" + r) }).ToArray();
        refs.key = Resources.Load<KeyMovementBehaviour>("Prefabs/Key");
        if (!refs.key.GetComponent<RectTransform>()) refs.key.gameObject.AddComponent<RectTransform>();
        foreach (CardRarity r in Enum.GetValues(typeof(CardRarity)))
        {
            GameObject fx = Resources.Load<GameObject>("FX/Cards/Resources/FX_CardBack_" + r);
            while (fx.transform.childCount < 3) MainSceneData.Child(fx, "Layer");
        }
        TreasuresModel model = s.Model.TreasuresModel;
        for (int i = model.ChestMaterials_bot.Count; i <= (int)Chest.Pet; i++)
        {
            model.ChestMaterials_bot.Add(new Material());
            model.ChestMaterials_top.Add(new Material());
        }
        foreach (string fx in new[] { "KeyCollect", "BreakChestWood" }) MainSceneData.AddFx(s.Hud.sceneFXManager, fx, true);
        WireChestPopup(s.Popups.chestPopUp);

        TreasuresHUDHandler t = s.Hud.treasureHUDHandler;
        if (!t.keysReadyFX.GetComponent<RectTransform>()) t.keysReadyFX.AddComponent<RectTransform>();
        t.keyClaimButton.gameObject.tag = "claimButton";
        t.keyCountText.gameObject.tag = "keysHud";
        t.chestSlots = new List<ChestSlotView>();
        for (int i = 0; i < GetChestUtils.GetMaxAmountChest(); i++)
        {
            ChestSlotView slot = MainSceneData.Add<ChestSlotView>(t.gameObject, "ChestSlot" + i);
            MainSceneData.Set(slot, "m_chestSlot", MainSceneData.Child(slot.gameObject, "Chest"));
            MainSceneData.Set(slot, "m_emptySlot", MainSceneData.Child(slot.gameObject, "Empty"));
            SkeletonAnimation spine = MainSceneData.Add<SkeletonAnimation>(slot.gameObject, "Spine");
            MainSceneData.Child(spine.gameObject, "Openable");
            MainSceneData.Set(slot, "m_chestSpine", spine);
            slot.m_keysRequired = MainSceneData.Add<TextMeshProUGUI>(slot.gameObject, "KeysRequired");
            t.chestSlots.Add(slot);
        }
    }

    static void WireChestPopup(ChestPopupHandler p)
    {
        GameObject g = p.gameObject;
        Func<string, TextMeshProUGUI> text = name => MainSceneData.Add<TextMeshProUGUI>(g, name);
        Func<string, RectTransform> rect = name => MainSceneData.Add<RectTransform>(g, name);
        Func<string, GameObject> child = name => MainSceneData.Child(g, name);
        p.chestSlot = new List<ChestSpriteSlotView>();
        p.chestsOnQueueImages = new List<Image>();
        for (int i = 0; i < GetChestUtils.GetMaxAmountChest(); i++)
        {
            ChestSpriteSlotView slot = MainSceneData.Add<ChestSpriteSlotView>(g, "Slot" + i);
            MainSceneData.Set(slot, "m_chestimage", MainSceneData.Add<Image>(slot.gameObject, "Image"));
            MainSceneData.Set(slot, "m_button", MainSceneData.Add<Button>(slot.gameObject, "Button"));
            p.chestSlot.Add(slot);
        }
        for (int i = 0; i < 3; i++) p.chestsOnQueueImages.Add(MainSceneData.Add<Image>(g, "Queue" + i));
        p.panelAnimator = g.AddComponent<Animator>();
        p.chestFound = text("ChestFound"); p.chestName_bot = text("NameBot"); p.chestName_top = text("NameTop");
        p.keysAmount = text("Keys"); p.moneyAmount = text("Money"); p.starsAmount = text("Stars"); p.gemsAmount = text("Gems");
        p.cardsAmount = MainSceneData.Add<TextMeshProUGUI>(child("CardsCounter"), "Cards");
        p.chestDescription = text("Description"); p.chestDiscardText = text("DiscardText");
        p.keysToOpenChest = new[] { text("KeysToOpen") };
        p.chestFirstPosition = rect("FirstPosition"); p.centerOfScreen = rect("Center"); p.bottomOfScreen = rect("Bottom");
        p.chestsAndKeysHUD = rect("ChestsAndKeys"); p.resourcesHUD = rect("Resources");
        p.chestSpine = MainSceneData.Add<SkeletonAnimation>(g, "ChestSpine");
        p.cardView = MainSceneData.Add<CardView>(g, "CardView");
        foreach (string f in new[] { "m_titleBackground", "m_cardFront", "m_cardBack", "m_cardResourceImage", "m_imgDescImage" })
            MainSceneData.Wire<Image>(p.cardView, f, p.cardView.gameObject, f);
        foreach (string f in new[] { "m_titleText", "m_cardBottom", "m_cardDescription", "m_imageDescText" })
            MainSceneData.Wire<TextMeshProUGUI>(p.cardView, f, p.cardView.gameObject, f);
        foreach (string f in new[] { "m_textDescription", "m_imageDescription" })
            MainSceneData.Set(p.cardView, f, MainSceneData.Child(p.cardView.gameObject, f));
        p.cardAux = child("CardAux");
        p.openLaterButton = MainSceneData.Add<Button>(g, "OpenLater"); p.openNowButton = MainSceneData.Add<Button>(g, "OpenNow");
        p.swapButton = MainSceneData.Add<Button>(g, "Swap"); p.backButton = MainSceneData.Add<Button>(g, "Back");
        p.discardOption = child("Discard"); p.chestSlotsPanel = child("SlotsPanel"); p.chestSlotsFocus = child("SlotsFocus");
        p.chestSlotsText = child("SlotsText"); p.chestQueuePanel = child("Queue"); p.titleChest = child("Title");
        p.miniCardsHolder = child("MiniCards"); p.miniCardstext = child("MiniCardsText");
        for (int i = 0; i < 12; i++) MainSceneData.Child(p.miniCardsHolder, "MiniCard" + i);
        p.extraCardObj = child("ExtraCard"); p.popupFailAds = child("FailAds");
        p.extraCardObj.SetActive(false);
        p.popupFailAds.SetActive(false);
        p.earnImage = MainSceneData.Add<Image>(g, "Earn").gameObject;
    }

    /// <summary>
    /// Shared with IdleTests: the menu's key and idle icons, the
    /// gem offer's texts, and the missions' progress strip (hidden while the missions panel is closed).
    /// </summary>
    public static void WireCommon(MainSceneData s)
    {
        MainOptionsHUDHandler options = s.Navigation.mainOptionsHUDHandler;
        if (!options.m_keyNotificationIcon) options.m_keyNotificationIcon = MainSceneData.Child(options.gameObject, "KeyIcon");
        if (!options.m_idleNotificationIcon) options.m_idleNotificationIcon = MainSceneData.Child(options.gameObject, "IdleIcon");
        ContextualOfferHUD offer = s.Popups.contextualOfferPopup;
        if (!offer.m_titleText) offer.m_titleText = MainSceneData.Add<TextMeshProUGUI>(offer.gameObject, "Title");
        if (!offer.m_priceText) offer.m_priceText = MainSceneData.Add<TextMeshProUGUI>(offer.gameObject, "Price");
        QuestHUDManager quests = s.Navigation.questHUDManager;
        if (!Get<GameObject>(quests, "m_progressIndicatorContainer"))
            MainSceneData.Set(quests, "m_progressIndicatorContainer", MainSceneData.Child(quests.gameObject, "Progress"));
        Get<GameObject>(quests, "m_progressIndicatorContainer").SetActive(false);
    }

    static ChestPopupHandler Popup { get { return App.hudManager.popUpsHandler.chestPopUp; } }
    static TreasuresHUDHandler Screen { get { return App.hudManager.treasureHUDHandler; } }
    static JObject Treasures { get { return (JObject)Record["Treasures"]; } }
    static double Resource(string name) { return (double?)Record["UserResources"][name] ?? 0; }
    static string[] Slots() { return Treasures["ChestSlots"].Values<string>().ToArray(); }
    static string ChestName(Chest c) { return Localization.Instance.GetText("treasure_chest" + c); }

    /// <summary>Waits until the popup shows its chest in the centre with the choices up.</summary>
    static void UntilChestShown() { Until(() => Popup.openNowButton.gameObject.activeInHierarchy); }

    // ---- Earn chests by spending coins ------------------------------------------------------------------------------

    [Fact]
    public void SpendingCoinsEarnsChestsFromTheDropCycleAndShowsThem()
    {
        // Island 2: the threshold is 1000 + 200 x 2 = 1400, so 3500 earns 2 chests and keeps 700. The cursor stood on
        // entry 6 of [Wood, Wood, Silver, Wood, Gold, Wood, Silver, Royal]: it moves before each pick and wraps.
        Start(p => { p["ActiveIsland"]["Id"] = 2; p["Treasures"]["IndexProgress"] = 6; });

        App.InGamePlayNotify("remove.funds", null, 3500d);
        UntilChestShown();

        Assert.Equal(new[] { "Royal", "Wood" }, Slots());
        Assert.Equal(700, (double)Treasures["MoneySpent"]);
        Assert.Equal(0, (int)Treasures["IndexProgress"]);
        Assert.Equal(700, App.model.TreasuresModel.MoneySpent);
        Assert.Equal(ChestName(Chest.Royal), Popup.chestName_top.text);
        // Its loot row (level 0 of Chest_Loot_Royal): 10 cards for 5 keys.
        Assert.Equal("10", Popup.cardsAmount.text);
        Assert.Equal("5", Popup.keysToOpenChest[0].text);
        // The Wood chest waits in the queue; Open later is offered on this screen, Swap is not (2 slots of 4).
        Assert.True(Popup.chestsOnQueueImages[0].gameObject.activeSelf);
        Assert.Equal(GetChestUtils.GetChestSprite(Chest.Wood), Popup.chestsOnQueueImages[0].sprite);
        Assert.False(Popup.chestsOnQueueImages[1].gameObject.activeSelf);
        Assert.True(Popup.openLaterButton.gameObject.activeSelf);
        Assert.False(Popup.swapButton.gameObject.activeSelf);
    }

    [Fact]
    public void SpendingBelowTheThresholdOrBeforeTheIslandEarnsNothing()
    {
        Start();

        // Island 0: 999 is under the 1000 threshold; it is kept for the next spend.
        App.InGamePlayNotify("remove.funds", null, 999d);
        Frames(5);
        Assert.Equal(999, App.model.TreasuresModel.MoneySpent);

        // Before the player is on the island nothing counts.
        App.gameStatus = GameStatus.GAMEPLAY_SPLASH;
        App.InGamePlayNotify("remove.funds", null, 5000d);
        Frames(5);
        Assert.Equal(999, App.model.TreasuresModel.MoneySpent);
        Assert.Empty(Slots());
        Assert.False(Popup.gameObject.activeSelf);
    }

    [Fact]
    public void OpenLaterStoresTheChestInASlotOfTheTreasureScreen()
    {
        Start();
        App.InGamePlayNotify("remove.funds", null, 1000d);
        UntilChestShown();

        Popup.CheckDiscardChest();
        Until(() => !Popup.gameObject.activeSelf);

        Assert.Equal(new[] { "Wood" }, Slots());
        Screen.OpenTreasureScreen();
        Assert.True(Get<GameObject>(Screen.chestSlots[0], "m_chestSlot").activeSelf);
        Assert.Equal("1", Screen.chestSlots[0].m_keysRequired.text);
        Assert.True(Get<GameObject>(Screen.chestSlots[1], "m_emptySlot").activeSelf);
    }

    /// <summary>Four slots full, then 1000 spent on island 0 earns a Wood chest: a fifth, over the maximum.</summary>
    static void WinAChestWithFullSlots()
    {
        Start(p => p["Treasures"]["ChestSlots"] = new JArray("Silver", "Silver", "Silver", "Silver"));
        App.InGamePlayNotify("remove.funds", null, 1000d);
        UntilChestShown();
        Assert.True(Popup.swapButton.gameObject.activeSelf);
        // Open later now asks to swap or break.
        Popup.CheckDiscardChest();
        Assert.True(Popup.discardOption.activeSelf);
    }

    [Fact]
    public void SwappingPutsTheNewChestInTheChosenSlotAndShowsTheOldOne()
    {
        WinAChestWithFullSlots();

        Popup.ShowSlotsToSwap();
        Popup.chestSlot[1].OnClick();
        Until(() => Popup.chestName_top.text == ChestName(Chest.Silver));

        Assert.Equal(new[] { "Silver", "Wood", "Silver", "Silver", "Silver" }, Slots());
        Assert.Equal(Chest.Silver, Popup.GetCurrentChest().chestType);
    }

    [Fact]
    public void BreakingTheChestDiscardsIt()
    {
        WinAChestWithFullSlots();

        Popup.BreakChest();
        Until(() => !Popup.gameObject.activeSelf);

        Assert.Equal(new[] { "Silver", "Silver", "Silver", "Silver" }, Slots());
    }

    [Fact]
    public void StartupMovesOldChestsIntoTheFreeSlotsAndOpensTheRestForFree()
    {
        // Max 4 slots with 1 used leaves 3: of the old Wood, Wood, Gold, Gold the last three move, one Wood opens.
        Player["Treasures"]["ChestSlots"] = new JArray("Silver");
        Player["Treasures"]["Chests"] = new JArray(2, 0, 2, 0);
        // The chest popup holds the start queue, so the boot is run here; the news feed was seen (as StartMainScene).
        PlayerPrefs.SetString("NewsLastInteraction", DateTime.UtcNow.ToString());
        Boot();
        MainSceneData s = MainSceneData.Build();
        Wire(s);
        s.Activate();
        UntilChestShown();

        Assert.Equal(new[] { "Silver", "Wood", "Gold", "Gold" }, Slots());
        Assert.Equal(new[] { 1, 0, 0, 0 }, Treasures["Chests"].Values<int>());
        Assert.Equal(ChestName(Chest.Wood), Popup.chestName_top.text);
        Assert.False(Popup.keysToOpenChest[0].gameObject.activeSelf);

        // The old chest opens for no keys and leaves the old wallet.
        Popup.OpenChestAction();
        Until(() => Treasures["Chests"].Values<int>().Sum() == 0);
        Assert.Equal(0, Resource("Keys"));
    }

    [Fact]
    public void StartupMovesOldChestsThatFitIntoTheFreeSlots()
    {
        Start(p => p["Treasures"]["Chests"] = new JArray(1, 0, 1, 0));
        Until(() => Slots().Length == 2);

        Assert.Equal(new[] { "Wood", "Gold" }, Slots());
        Assert.Equal(new[] { 0, 0, 0, 0 }, Treasures["Chests"].Values<int>());
        Screen.OpenTreasureScreen();
        Assert.True(Get<GameObject>(Screen.chestSlots[1], "m_chestSlot").activeSelf);
    }

    // ---- Open a chest and receive its cards -------------------------------------------------------------------------

    /// <summary>The treasure screen's first slot holds chest; its button opens the chest popup on that screen.</summary>
    static void ShowStoredChest(string chest, int keys, int gems = 10)
    {
        Start(p =>
        {
            p["Treasures"]["ChestSlots"] = new JArray(chest);
            p["UserResources"]["Keys"] = keys;
            p["UserResources"]["Gems"] = gems;
        });
        Screen.OpenTreasureScreen();
        Screen.BuyChest(0);
        UntilChestShown();
    }

    /// <summary>Opens the player's first Wood chest with its 1 key and waits until every card is dealt.</summary>
    static void OpenFirstWoodChest()
    {
        ShowStoredChest("Wood", 3);
        Assert.Equal("1", Popup.keysToOpenChest[0].text);

        // The game seeds the draws from the clock; a fixed seed deals coin cards.
        UnityEngine.Random.InitState(1);
        Popup.OpenChestAction();
        // Three cards, dealt one at a time (about 7 s each), then the extra card is offered.
        Until(() => Popup.extraCardObj.activeSelf, 2000);
    }

    [Fact]
    public void OpeningAChestWithKeysDealsItsCardsAndPaysThemOut()
    {
        OpenFirstWoodChest();

        Assert.Equal(2, Resource("Keys"));
        Assert.Empty(Slots());
        Assert.Equal("0", Popup.cardsAmount.text);
        // The coin cards counted up on the header end at the coins the server holds.
        Assert.True(Resource("Cash") > 1000);
        Assert.Equal(NumberFormatter.ToFormattedString(Resource("Cash")), Popup.moneyAmount.text);
        // The first paid Wood chest holds the one-time Rare "Power shot" card.
        Assert.Contains(0, Record["PlayerStatus"]["SingleTimeChests"].Values<int>());
        Assert.True(Resource("CPowerShot") >= 1);
    }

    [Fact]
    public void AVideoAfterTheLastCardGivesAnExtraCard()
    {
        OpenFirstWoodChest();
        double cash = Resource("Cash"), spins = Resource("Spins");

        // The ad stand-in plays the video to the end. A Wood chest's extra card is Common: 500 coins or 5 spins.
        Popup.GetExtraCard();
        Until(() => !Popup.gameObject.activeSelf, 1000);

        bool coins = Get<TextMeshProUGUI>(Popup.cardView, "m_titleText").text == Localization.Instance.GetText("cards_Coins");
        Assert.Equal(coins ? 500 : 0, Resource("Cash") - cash);
        Assert.Equal(coins ? 0 : 5, Resource("Spins") - spins);
    }

    [Fact]
    public void MissingKeysAreBoughtWithGems()
    {
        // The Royal chest needs 5 keys and the player has 3, so 2 keys are offered for gems (5 keys for 10 gems: 4).
        ShowStoredChest("Royal", 3, 10);

        Popup.OpenChestAction();
        ContextualOfferHUD offer = App.hudManager.popUpsHandler.contextualOfferPopup;
        Until(() => offer.gameObject.activeSelf);
        Assert.Equal("4", offer.m_priceText.text);

        offer.Purchse();
        Until(() => Slots().Length == 0);

        Assert.Equal(6, Resource("Gems"));
        Assert.Equal(0, Resource("Keys"));
    }

    [Fact]
    public void APetChestShowsTheLootOfItsLevelAndOpensForFree()
    {
        Start(p => p["Pets"]["Pig"]["Level"] = 2);

        Popup.ActivatePopupPet(new PetChest(PetType.Pig, 2));

        // Level 2 is the third row of Chest_Loot_Pet: 5 cards.
        Assert.Equal("5", Popup.cardsAmount.text);
        Assert.Equal(5, Enumerable.Range(0, Popup.miniCardsHolder.transform.childCount).Count(i => Popup.miniCardsHolder.transform.GetChild(i).gameObject.activeSelf));
        Assert.False(Popup.keysToOpenChest[0].gameObject.activeSelf);

        // It opens by itself once in the centre; at least one card is the Pig's tokens.
        Until(() => Resource("PPigBronze") + Resource("PPigSilver") > 0);
        Assert.Equal(0, Resource("Keys"));
    }

    [Fact]
    public void AWeightedPickGivesEachCardItsShareOfTheDraws()
    {
        // Weights A=3, B=1 and total 4: draws 0-2 give A and 3 gives B.
        Dictionary<string, int> weights = new Dictionary<string, int> { { "A", 3 }, { "B", 1 } };
        HashSet<int> draws = new HashSet<int>();
        for (int seed = 0; draws.Count < 4; seed++)
        {
            UnityEngine.Random.InitState(seed);
            int draw = UnityEngine.Random.Range(0, 4);
            UnityEngine.Random.InitState(seed);
            Assert.Equal(draw < 3 ? "A" : "B", CardUtils.ChoseItem(weights, 4));
            draws.Add(draw);
        }
    }

    // ---- Craft and collect keys -------------------------------------------------------------------------------------

    [Fact]
    public void CollectingTheCraftedKeysPutsThemInTheWallet()
    {
        // 1500 s at 600 per key gives 2 keys, with 300 s of the third one done. The key timer keeps adding the
        // real time since the boot, which the checks allow for.
        Stopwatch clock = Stopwatch.StartNew();
        Start(p => p["Treasures"]["KeySeconds"] = 1500);
        Screen.OpenTreasureScreen();
        Assert.Equal("2", Screen.keyToClaimCountText.text);
        Assert.True(Screen.keyClaimButton.GetComponent<Button>().interactable);
        Assert.InRange(App.model.TreasuresModel.SecondsToNextKey, 300 - clock.Elapsed.TotalSeconds, 300);

        Screen.ClaimKeys();
        Until(() => Screen.keyCountText.text == "2");

        double elapsed = clock.Elapsed.TotalSeconds;
        Assert.Equal(2, Resource("Keys"));
        Assert.InRange((double)Treasures["KeySeconds"], 300, 300 + elapsed);
        Assert.Equal("0", Screen.keyToClaimCountText.text);
        // The keys-full notification comes when the 5 keys' 3000 s are reached.
        NotificationParams full = NotificationManager.Scheduled.Single(n => n.Id == 1);
        Assert.InRange(full.Delay.TotalSeconds, 2700 - elapsed, 2700);
    }

    [Fact]
    public void TheKeyTimerCraftsAKeyOverTime()
    {
        Start(p => p["Treasures"]["KeySeconds"] = 598);
        Screen.OpenTreasureScreen();

        // The timer counts real seconds.
        Until(() => { Thread.Sleep(20); return Screen.keyClaimButton.GetComponent<Button>().interactable; }, 500);

        Assert.Equal("1", Screen.keyToClaimCountText.text);
    }

    [Fact]
    public void StoredKeyTimeStopsAtFiveKeys()
    {
        // 5 keys at 600 s each gives a cap of 3000 s: 5000 s stored counts as 3000.
        Start(p => p["Treasures"]["KeySeconds"] = 5000);
        Screen.OpenTreasureScreen();

        Assert.Equal(3000, App.model.TreasuresModel.SecondsToKey);
        Assert.Equal("5", Screen.keyToClaimCountText.text);
        Assert.False(Screen.keyTimerText.gameObject.activeSelf);
        Assert.True(App.hudManager.screenNavigationHandler.mainOptionsHUDHandler.m_keyNotificationIcon.activeSelf);
        Assert.DoesNotContain(NotificationManager.Scheduled, n => n.Id == 1);
    }
}
