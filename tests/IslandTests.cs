// Build or upgrade a building from the build popup (the popup's item states, the gem
// offer for a shortfall), repair a damaged building at half price, complete an island (the mystery guess, the island
// chest, the next island).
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

public class IslandTests : GameTest
{
    // ---- Scene: the build popup (5 categories of 5 items), the builder, the star, the island-complete HUD ------------

    static readonly string[] Categories = { "categoryOneItems", "categoryTwoItems", "categoryThreeItems", "categoryFourItems", "categoryFiveItems" };

    /// <summary>Boots a player on island with the bases at levels (-1 = empty) and cash, the island scene wired.</summary>
    static MainSceneData Start(int island, int[] levels, double cash, Action<JObject> player = null)
    {
        JObject p = GameSparksServer.NewPlayerTemplate;
        p["ActiveIsland"]["Id"] = island;
        p["ActiveIsland"]["Buildings"] = new JArray(levels);
        p["UserResources"]["Cash"] = cash;
        if (player != null) player(p);
        return StartMainScene(Wire);
    }

    static void Wire(MainSceneData s)
    {
        BuildPopUpHandler popup = s.Popups.buildPopUp;
        popup.popUpBody = MainSceneData.Child(popup.gameObject, "Body");
        popup.wrenchObject = MainSceneData.Child(s.Root, "Wrench");
        foreach (string list in Categories)
        {
            List<BuildPopUpItem> items = new List<BuildPopUpItem>();
            for (int i = 0; i < MainSceneData.BuildingsPerBase; i++)
            {
                GameObject go = MainSceneData.Child(popup.gameObject, list + i);
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                MainSceneData.Add<TextMeshProUGUI>(go, "Cost");
                MainSceneData.Add<Image>(go, "imgCheck");
                items.Add(go.AddComponent<BuildPopUpItem>());
            }
            MainSceneData.Set(popup, list, items);
        }
        ConstructionHUDHandler construction = s.Navigation.constructionHUDManager;
        construction.playerIslandFXManager = MainSceneData.Add<FXManager>(construction.gameObject, "IslandFX");
        foreach (string fx in new[] { "BuildOverlay", "Fireworks", "IslandComplete" }) MainSceneData.AddFx(construction.playerIslandFXManager, fx, true);
        construction.ribbonAndBuilderSpine.gameObject.AddComponent<Canvas>();
        construction.centerTransform = MainSceneData.Add<RectTransform>(construction.gameObject, "Center");
        construction.advanceButton = MainSceneData.Child(construction.gameObject, "Advance");
        construction.advanceButton.SetActive(false);
        construction.ribbonTextMessage = MainSceneData.Add<TextMeshProUGUI>(construction.gameObject, "Ribbon");
        s.References.builders = MainSceneData.Child(s.Root, "Builder");
        s.References.expStar = Resources.Load<GameObject>("Prefabs/ExpStar");
        s.References.expStar.tag = "expStar";
        // Island 0's art: each building's sprites; the secret is under base 4.
        Island prefab = Resources.Load<GameObject>("islands/island0").GetComponent<Island>();
        foreach (BuildingBase b in prefab.BuildingBases)
            foreach (Building building in b.Buildings)
            {
                building.buildingSprite = Resources.Load<Sprite>(b.name + building.name);
                building.buildingDamagedSprite = Resources.Load<Sprite>(b.name + building.name + "Damaged");
            }
        prefab.BuildingBases[4].HoldsMysteryTreasue = true;
        GameObject smoke = Resources.Load<GameObject>("FX/Island/DamageSmoke");
        if (!smoke.GetComponent<ParticleSystem>()) { smoke.AddComponent<ParticleSystem>(); smoke.AddComponent<Renderer>(); }
        for (int i = 0; i < 3; i++) s.Hud.mysteryGuessHUD.slots.Add(MainSceneData.Add<Image>(s.Hud.mysteryGuessHUD.gameObject, "Slot" + i));
        s.Hud.mysteryGuessHUD.wrongGuess = Resources.Load<Sprite>("mystery/wrong");
        s.Hud.mysteryGuessHUD.rightGuess = Resources.Load<Sprite>("mystery/right");
        RateUsHUDHandler rateUs = s.Popups.rateUsPopup = MainSceneData.Add<RateUsHUDHandler>(s.Popups.gameObject, "RateUs");
        rateUs.m_stars = MainSceneData.Child(rateUs.gameObject, "Stars");
        rateUs.gameObject.SetActive(false);
        TreasureTests.Wire(s);
        // The bases are UI objects (the chest flies from the secret's base); the unlocked-cards popup content.
        foreach (BuildingBase b in s.Model.IslandsModel.PlayerIsland.BuildingBases) b.gameObject.AddComponent<RectTransform>();
        FeatureUnlockedHUDHandler unlock = s.Popups.featureUnlockPopup;
        unlock.m_contentParent = MainSceneData.Child(unlock.gameObject, "Content").transform;
        unlock.m_unlockAnimator = unlock.gameObject.AddComponent<Animator>();
        unlock.m_lockSpine = MainSceneData.Add<SkeletonGraphic>(unlock.gameObject, "Lock");
        CardsUnlockedContent cards = unlock.m_cardsUnlockedPrefab = Resources.Load<CardsUnlockedContent>("Prefabs/CardsUnlocked");
        cards.m_title = MainSceneData.Add<TextMeshProUGUI>(cards.gameObject, "Title");
        cards.m_text = MainSceneData.Add<TextMeshProUGUI>(cards.gameObject, "Text");
        cards.m_cardsParent = cards.transform;
        cards.m_cardPrefab = s.Popups.chestPopUp.cardView;
        cards.m_cardPrefab.gameObject.AddComponent<LayoutElement>();
        GenericImageUnlockedContent generic = unlock.m_genericImageUnlockedPrefab = Resources.Load<GenericImageUnlockedContent>("Prefabs/GenericImageUnlocked");
        generic.m_title = MainSceneData.Add<TextMeshProUGUI>(generic.gameObject, "Title");
        generic.m_text = MainSceneData.Add<TextMeshProUGUI>(generic.gameObject, "Text");
        generic.m_image = MainSceneData.Add<Image>(generic.gameObject, "Image");
        PetUnlockedContent pet = unlock.m_petUnlockedPrefab = Resources.Load<PetUnlockedContent>("Prefabs/PetUnlocked");
        pet.m_title = MainSceneData.Add<TextMeshProUGUI>(pet.gameObject, "Title");
        pet.m_image = MainSceneData.Add<Image>(pet.gameObject, "Image");
        pet.m_lockedImage = MainSceneData.Add<Image>(pet.gameObject, "Locked");
        // The wheel as RouletteTests wires it: the next island's spins turn it to MoreSpins, "+20" shows; a spin press.
        RouletteTests.Wheel(s);
    }

    static List<BuildPopUpItem> Items(int category)
    {
        return Get<List<BuildPopUpItem>>(App.hudManager.popUpsHandler.buildPopUp, Categories[category]);
    }

    static BuildingBase Base(int i) { return App.model.IslandsModel.PlayerIsland.BuildingBases[i]; }
    static int ServerLevel(int i) { return (int)Record["ActiveIsland"]["Buildings"][i]; }
    static double Resource(string name) { return (double)Record["UserResources"][name]; }

    // ---- Build or upgrade a building -----------------------------------------------------------------------------

    [Fact]
    public void BuyingFromThePopupBuildsTakesTheCoinsAndSpawnsAStar()
    {
        Start(0, new[] { -1, -1, -1, -1, -1 }, 1000);

        App.hudManager.OpenBuildPopUp();
        BuildPopUpItem item = Items(0)[0];
        Assert.Equal("100", item.itemCostText.text);
        item.GetComponent<Button>().onClick.Invoke();
        Until(() => ServerLevel(0) == 0 && GameObject.FindWithTag("expStar") != null);

        Assert.Equal(0, Base(0).CurrentActiveBuildingNumber);
        Assert.True(Base(0).IsBuilt);
        Assert.Equal(900, Resource("Cash"));
        Until(() => App.hudManager.upperHUDHandler.money.text == "900");
        Assert.False(App.hudManager.popUpsHandler.buildPopUp.gameObject.activeSelf);
    }

    [Fact]
    public void ThePopupShowsOwnedItemsTheNextBuyAndGreyItems()
    {
        // Base 0 at n=2: owned 0-2, buyable 3 (800, affordable: green), grey 4. Base 1 at 3: 1600 is short (yellow).
        Start(0, new[] { 2, 3, -1, -1, -1 }, 1000);

        App.hudManager.OpenBuildPopUp();

        List<BuildPopUpItem> items = Items(0);
        for (int i = 0; i <= 2; i++)
        {
            Assert.True(items[i].checkImage.gameObject.activeSelf);
            Assert.False(items[i].itemCostText.gameObject.activeSelf);
            Assert.False(items[i].itemButtom.interactable);
        }
        Assert.Equal("800", items[3].itemCostText.text);
        Assert.Equal(Color.green, items[3].itemCostText.color);
        Assert.True(items[3].itemButtom.interactable);
        Assert.Equal("1,600", items[4].itemCostText.text);
        Assert.Equal(Color.gray, items[4].itemCostText.color);
        Assert.False(items[4].itemButtom.interactable);
        Assert.Equal(Color.yellow, Items(1)[4].itemCostText.color);
        Assert.True(Items(1)[4].itemButtom.interactable);
    }

    [Fact]
    public void ShortOfCoinsTheGemOfferPaysTheShortfall()
    {
        // Island 1: 1200 needed with 900.4 cash leaves 300 short, 3 gems at 10 gems per 1000 coins. The coins held
        // are all spent and the gems pay the rest.
        Start(1, new[] { 1, -1, -1, -1, -1 }, 900.4);

        App.hudManager.OpenBuildPopUp();
        Items(0)[2].GetComponent<Button>().onClick.Invoke();
        ContextualOfferHUD offer = App.hudManager.popUpsHandler.contextualOfferPopup;
        Until(() => offer.gameObject.activeSelf);
        Assert.Equal("3", offer.m_priceText.text);

        offer.Purchse();
        Until(() => ServerLevel(0) == 2);

        Assert.Equal(2, Base(0).CurrentActiveBuildingNumber);
        Assert.Equal(0, Resource("Cash"));
        Assert.Equal(7, Resource("Gems"));
        Until(() => Text(App.hudManager.upperHUDHandler.gems) == "7");
    }

    [Fact]
    public void AtTheTopLevelAnUpgradeBuysNothing()
    {
        // The next price was read before the level check: at level 4 that was past the last building.
        Start(0, new[] { 4, -1, -1, -1, -1 }, 1000);

        App.hudManager.OpenBuildPopUp();
        Items(0)[4].TryToUpgrade();
        Frames(10);

        Assert.Equal(4, Base(0).CurrentActiveBuildingNumber);
        Assert.Equal(4, ServerLevel(0));
        Assert.Equal(1000, Resource("Cash"));
    }

    // ---- Repair a damaged building -------------------------------------------------------------------------------

    [Fact]
    public void RepairingCostsHalfThePriceRoundedDown()
    {
        Start(0, new[] { 2, -1, -1, -1, -1 }, 1000, p => p["ActiveIsland"]["Damaged"][0] = true);
        // The level-2 building costs 1001: the repair is 500.
        App.model.IslandsModel.BuildingsPrices[0][0][2] = 1001;
        App.hudManager.OpenBuildPopUp();
        Assert.Equal("500", Items(0)[2].itemCostText.text);
        App.hudManager.popUpsHandler.buildPopUp.CloseWindow();
        Assert.Single(Base(0).transform.GetChildrenWithName("DamageSmoke(Clone)"));

        // The construction HUD arms the repair button on the damaged base.
        Base(0).EnableRepairButton();
        Base(0).ButtonPosition.GetComponent<Button>().onClick.Invoke();
        Until(() => !(bool)Record["ActiveIsland"]["Damaged"][0]);

        Assert.Equal(500, Resource("Cash"));
        Assert.False(Base(0).IsDamaged);
        Assert.Empty(Base(0).transform.GetChildrenWithName("DamageSmoke(Clone)"));
        Assert.Equal(Base(0).Buildings[2].buildingSprite, Base(0).Buildings[2].buildingImage.sprite);
        Assert.Equal(2, Base(0).CurrentActiveBuildingNumber);
        Assert.Equal(2, ServerLevel(0));
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void TheBuildNotificationCountsADamagedBuildingAtHalfPrice(bool damaged, bool shown)
    {
        // Level 3 of island 0 costs 800 (repair 400), the next level 1600; the other bases are at the top.
        Start(0, new[] { 3, 4, 4, 4, 4 }, 500, p => p["ActiveIsland"]["Damaged"][0] = damaged);

        Assert.Equal(shown, App.model.InGameplayModel.canNotify[1]);
        Assert.Equal(shown, App.hudManager.screenNavigationHandler.mainOptionsHUDHandler.genericNotificationIcons[1].activeSelf);
    }

    // ---- Complete an island ------------------------------------------------------------------------------------

    static ChestPopupHandler Chests { get { return App.hudManager.popUpsHandler.chestPopUp; } }
    static MysteryGuessHUD Mystery { get { return App.hudManager.mysteryGuessHUD; } }
    static int Guesses { get { return ((JArray)Record["ActiveIsland"]["Secret"]).Count; } }

    static GameObject Advance { get { return App.hudManager.screenNavigationHandler.constructionHUDManager.advanceButton; } }

    /// <summary>Island 0 at the top but base 4 (level 3): buying its level 4 (1600) from the construction screen
    /// completes the island. The spend counts for chests (1000 on island 0, 600 kept): the chest won is stored, and
    /// when its popup closes the island-complete ribbon shows its advance button, the back button blocked. 10 spins,
    /// so the +20 for the next island stays under the HUD's 50. The game seeds Random from the clock at boot, and the
    /// chest's loot is drawn from it (some draws give spins, pushing the HUD past 50): a fixed seed keeps it out.</summary>
    static void CompleteIsland()
    {
        Start(0, new[] { 4, 4, 4, 4, 3 }, 1600, p => p["UserResources"]["Spins"] = 10);
        UnityEngine.Random.InitState(0);
        App.hudManager.screenNavigationHandler.GoToConstructHUD();
        App.hudManager.OpenBuildPopUp();
        Items(4)[4].GetComponent<Button>().onClick.Invoke();
        Until(() => Chests.openNowButton.gameObject.activeInHierarchy);
        Assert.True(App.model.IslandsModel.PlayerIsland.IsCompleted);
        Assert.Equal(0, Resource("Cash"));
        Assert.Equal(600, (double)Record["Treasures"]["MoneySpent"]);
        Chests.CheckDiscardChest();
        Until(() => Advance.activeSelf);
        Assert.True(App.hudManager.interactionManager.BlockBackButton);
    }

    /// <summary>The ribbon's advance button, then a guess on each base given, each answered by the server.</summary>
    static void Guess(params int[] bases)
    {
        App.controller.IslandController.IslandCompleteSequenceOnPressButton();
        Until(() => Base(0).ButtonPosition.activeSelf);
        foreach (int b in bases)
        {
            int guesses = Guesses;
            Base(b).ButtonPosition.GetComponent<Button>().onClick.Invoke();
            Until(() => Guesses == guesses + 1);
        }
        Until(() => Chests.openNowButton.gameObject.activeInHierarchy);
    }

    [Fact]
    public void CompletingTheIslandLeadsThroughTheMysteryAndItsChestToTheNextIsland()
    {
        CompleteIsland();

        // A wrong guess, then the secret under base 4: island 0's Wood chest goes up to Silver.
        Guess(0, 4);
        Assert.Equal(Mystery.wrongGuess, Mystery.slots[0].sprite);
        Assert.Equal(Mystery.rightGuess, Mystery.slots[1].sprite);
        Assert.Equal(Chest.Silver, Chests.GetCurrentChest().chestType);

        Chests.OpenChestAction();
        Until(() => (int)Record["ActiveIsland"]["Id"] == 1);
        double spins = Resource("Spins");
        Until(() => Resource("Spins") == spins + 20);
        Assert.Equal(new[] { -1, -1, -1, -1, -1 }, Record["ActiveIsland"]["Buildings"].Values<int>());
        Assert.Contains("0", ((JObject)Record["CompletedIsland"]).Properties().Select(p => p.Name));

        // No extra card: the popup closes and the player island becomes island 1, emptied, with the +20 spins shown;
        // then island 1's unlocks (the missions) wait behind the rate-us popup, and the pet panel is back.
        Until(() => Chests.extraCardObj.activeSelf, 2000);
        Chests.ExtraCardEnded();
        Until(() => App.view.rouletteView.earnSpinsImage.GetComponentInChildren<TextMeshProUGUI>().text == "+20");
        Assert.Equal((spins + 20) + "/50", App.hudManager.upperHUDHandler.spins.text);
        Assert.Equal(1, App.model.IslandsModel.PlayerIsland.IslandNumber);
        Assert.All(App.model.IslandsModel.PlayerIsland.BuildingBases, b => Assert.Equal(-1, b.CurrentActiveBuildingNumber));
        Assert.True(App.hudManager.popUpsHandler.rateUsPopup.gameObject.activeSelf);
        Transform unlocks = App.hudManager.popUpsHandler.featureUnlockPopup.m_contentParent;
        Assert.Equal(Localization.Instance.GetText("unlocked_title_missions"), unlocks.GetComponentInChildren<GenericImageUnlockedContent>(true).m_title.text);
        Assert.True(App.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.activeSelf);
    }

    // Island 1 unlocks the Duck and the Elephant together: each mission in progress is the one its pet holds
    // on the server, and a spin at x2 plays on. Seed 8 draws the Duck a q_double_spins first.
    [Fact]
    public void TheTwoPetsOfTheNextIslandKeepOnlyTheMissionsTheServerHolds()
    {
        CompleteIsland();
        Guess(4);
        Chests.OpenChestAction();
        Until(() => Chests.extraCardObj.activeSelf, 2000);
        UnityEngine.Random.InitState(8);
        Chests.ExtraCardEnded();
        Until(() => (int)Record["Pets"]["Elephant"]["Level"] == 1);
        Frames(60);
        Assert.All(App.model.QuestsModel.QuestList.Where(q => q.QuestState == QuestStates.Progress), q => Assert.Equal(q.Id, (string)Record["UserQuests"]["PetQuestList"][q.GetPetType().ToString()]["Id"]));

        App.hudManager.popUpsHandler.rateUsPopup.Cancel();
        for (int i = 0; i < 5 && App.hudManager.popUpsHandler.featureUnlockPopup.gameObject.activeSelf; i++) { App.hudManager.popUpsHandler.featureUnlockPopup.Close(); Seconds(1); }
        App.hudManager.screenNavigationHandler.GoToRouletteHUD();
        Until(() => !App.model.RouletteModel.rouletteReference.isSpinning && !App.hudManager.interactionManager.touchBlocker.activeSelf);
        App.hudManager.ToggleMultiplier();
        SpinPressTurnsTheWheel();
    }

    [Fact]
    public void ThreeWrongGuessesEndTheMysteryWithTheIslandsOwnChest()
    {
        CompleteIsland();

        Guess(0, 1, 2);

        Assert.All(Mystery.slots, slot => Assert.Equal(Mystery.wrongGuess, slot.sprite));
        Assert.Equal(Chest.Wood, Chests.GetCurrentChest().chestType);
        Assert.False(Base(3).ButtonPosition.activeSelf);
    }

    // With no chest won by the last building's spend, the presentation starts at once and gives the touches back
    // that CheckIslandProgression took, so the advance button can be pressed.
    [Fact]
    public void WithNoChestWonTheAdvanceButtonComesAtOnceWithTouches()
    {
        Start(0, new[] { 4, 4, 4, 4, 3 }, 1600);
        App.model.TreasuresModel.ChestIndexValue = 100000;
        App.hudManager.screenNavigationHandler.GoToConstructHUD();
        App.hudManager.OpenBuildPopUp();
        Items(4)[4].GetComponent<Button>().onClick.Invoke();
        Until(() => Advance.activeSelf);

        Assert.False(App.hudManager.interactionManager.touchBlocker.activeSelf);
        Assert.Equal(1600, App.model.TreasuresModel.MoneySpent);
    }

    [Fact]
    public void AResumedIslandWhoseGuessesAreUsedUpGoesStraightToTheChest()
    {
        // The server holds three guesses on the complete island: on load the island-complete flow resumes and the
        // advance button skips the mystery.
        Start(0, new[] { 4, 4, 4, 4, 4 }, 0, p => p["ActiveIsland"]["Secret"] = new JArray(0, 1, 2));
        Until(() => Advance.activeSelf);
        Assert.False(App.hudManager.interactionManager.touchBlocker.activeSelf);

        App.controller.IslandController.IslandCompleteSequenceOnPressButton();
        Until(() => Chests.openNowButton.gameObject.activeInHierarchy);

        Assert.Equal(Chest.Wood, Chests.GetCurrentChest().chestType);
        Assert.All(App.model.IslandsModel.PlayerIsland.BuildingBases, b => Assert.False(b.ButtonPosition.activeSelf));
        Assert.Equal(3, Guesses);
    }

    [Fact]
    public void TheLastIslandIsNeverCompleted()
    {
        // Island 2 of 3: its last building is bought, but no island-complete flow starts.
        Start(2, new[] { 4, 4, 4, 4, 3 }, 16000);
        App.hudManager.OpenBuildPopUp();
        Items(4)[4].GetComponent<Button>().onClick.Invoke();
        Until(() => ServerLevel(4) == 4);
        Seconds(5);

        Assert.False(App.model.IslandsModel.PlayerIsland.IsCompleted);
        Assert.False(App.hudManager.popUpsHandler.rateUsPopup.gameObject.activeSelf);
        Assert.Equal(2, (int)Record["ActiveIsland"]["Id"]);
    }
}
