/*
 * Tests the main scene's shop through xUnit by pressing the real UI handlers and polling with
 * Until until the on-screen texts or the player's JSON record (Record) reach the expected values.
 * Each test first calls StartShop, which writes the starting gems into
 * GameSparksServer.NewPlayerTemplate and then, inside the StartMainScene setup callback, builds
 * and wires the store, the store confirmation, the promo popup and the rewarded-video objects. The
 * fields m_store, m_confirm, m_promo and m_video are assigned only by the Build methods, so they
 * are usable only after StartShop. Card finds store cards by item id, and Promo and PromoJson
 * build promotion JSON whose end time is relative to the current UTC time.
 */
using System;
using System.Collections.Generic;
using DBData;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static MainSceneData;

// The shop (gems and money), promotional and tiered bundles with the startup
// promo popup, covering a shortfall with gems, and the rewarded video (the bunny).
public class ShopTests : GameTest
{
    /// <summary>
    /// Assigned by BuildStore, BuildPromoPopup and BuildVideo during StartShop, and null until
    /// then.
    /// </summary>
    StoreHUDHandler m_store;
    StoreConfirmationHUDHandler m_confirm;
    ContextualPopupHUDHandler m_promo;
    RewardVideoView m_video;

    // ---- 25. The shop ----------------------------------------------------------------------------------------

    [Fact]
    public void BuyingCoinsWithGemsInTheItemsTabTakesTheGemsAndAddsTheCoinsOnTheServer()
    {
        // 100 gems pays for the 10-gem coin card checked below.
        StartShop(gems: 100);

        m_store.OpenItems();
        ShopItemHUD card = Card("kingboom_g_coins_1");
        Assert.Equal("10", Text(card.m_priceText));
        Assert.Equal("<size=-8>x</size>1,000", Text(card.m_quantityText));

        // Opening the confirmation hides the store, so the purchase is made with the
        // confirmation's Buy button and not with the card.
        card.OpenConfirmation();
        Until(() => Text(m_confirm.m_priceText) == "10");
        Assert.False(m_store.gameObject.activeSelf);
        m_confirm.m_Button.onClick.Invoke();

        // The reward effect text is the sign that the purchase finished, and only after it are the
        // record values checked: 100 - 10 leaves 90 gems.
        Until(() => Text(m_confirm.m_resourceEffect.m_amountText) == "+1,000");
        Assert.Equal(90, (int)Record["UserResources"]["Gems"]);
        Assert.Equal(2000, (int)Record["UserResources"]["Cash"]);
        // The shop controller's gem label updates on its own schedule, so it is polled rather than
        // asserted.
        Until(() => Text(App.controller.shopController.m_gemsText[0]) == "90");
        // Bought coins buy the config's StealImmunityOnPurchase hour of steal immunity.
        Until(() => App.model.UserModel.PlayerStatus.Immunity > 0);
        // Immunity holds milliseconds since the Unix epoch; the remaining time must fall between
        // 59 minutes and one hour to allow for the time spent since the grant.
        Assert.InRange(DBUtils.DateTimeFromMilliseconds(App.model.UserModel.PlayerStatus.Immunity) - DateTime.UtcNow, TimeSpan.FromMinutes(59), TimeSpan.FromHours(1));
    }

    // The billing stand-in declines unless the test pays; a paid purchase meets the receipt validator, which refuses
    // every receipt, so the purchase ends as failed under the product's id and grants nothing, and so does a second.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BuyingGemsForMoneyGrantsNothingWhenTheStoreDeclinesOrTheReceiptIsRefused(bool paid)
    {
        StartShop(gems: 10);
        // Set after StartShop and before any buy, so it governs both attempts in the loop.
        StandInStore.PaysPurchases = paid;

        m_store.OpenGems();
        ShopItemHUD card = Card("kingboom_gems_2");
        // The money price text fills in later than the card itself, so it is polled.
        Until(() => Text(card.m_priceText) == "$0.99");
        Assert.Equal("<size=-8>x</size>110", Text(card.m_quantityNoBonusText));

        // Two rounds show that a failed purchase leaves the UI able to start another one, which
        // also grants nothing.
        for (int buy = 0; buy < 2; buy++)
        {
            card.OpenConfirmation();
            Until(() => m_confirm.gameObject.activeSelf);
            m_confirm.m_Button.onClick.Invoke();
            // The loading overlay is already up when the click handler returns.
            Assert.True(m_store.m_loading.activeSelf);

            // The second argument gives this wait a bound of 90 instead of the default, because
            // the purchase outcome arrives later than UI changes do.
            Until(() => !m_store.m_loading.activeSelf, 90);
            Assert.Equal(10, (int)Record["UserResources"]["Gems"]);
            // A null PurchasesTotal means no purchase was counted in the analytics part of the
            // record.
            Assert.Null(Record["Analytics"]["PurchasesTotal"]);
            Assert.False(m_confirm.m_resourceEffect.gameObject.activeSelf);

            // Closing the confirmation opens the store again on the card's tab.
            m_confirm.BackButton();
            Assert.True(m_store.gameObject.activeSelf);
            Assert.True(m_store.m_gemsGroup.gameObject.activeSelf);
        }
        // EngineLoop.Exceptions collects exceptions raised while the loop ran, and must stay empty
        // across both rounds.
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AnItemTheGemsCannotPayOpensOutOfGemsWhichSwallowsTheBackKeyAndCloseRunsTheStackedCallbacksLastFirst()
    {
        // 10 gems is less than the price of kingboom_g_coins_2, so opening its confirmation goes
        // to the out-of-gems popup.
        StartShop(gems: 10);
        m_store.OpenItems();
        Card("kingboom_g_coins_2").OpenConfirmation();
        // The main panel and the confirmation stay hidden, and the store switches to its gems tab.
        Until(() => m_store.m_outOfGemsPopup.activeSelf);
        Assert.False(m_store.m_mainStorePnl.activeSelf);
        Assert.False(m_confirm.gameObject.activeSelf);
        Assert.True(m_store.m_gemsGroup.gameObject.activeSelf);

        // Other screens open it with a close callback (ContextualOfferHUD, BundlePopup).
        List<string> ran = new List<string>();
        // Each call stacks its callback on top of the ones already stacked.
        m_store.OpenOutOfGems(() => ran.Add("first"));
        m_store.OpenOutOfGems(() => ran.Add("second"));

        // While out-of-gems is open, the back key is swallowed: the store stays open and no
        // callback runs.
        m_store.BackButton();
        Assert.True(m_store.gameObject.activeSelf);
        Assert.Empty(ran);

        // Once out-of-gems is closed, back closes the store and runs the stacked callbacks newest
        // first, so "second" runs before "first".
        m_store.CloseOutOfGems();
        m_store.BackButton();
        Assert.False(m_store.gameObject.activeSelf);
        Assert.Equal(new[] { "second", "first" }, ran);
        Assert.Equal(10, (int)Record["UserResources"]["Gems"]);
    }

    // ---- 26. Promotional bundles -----------------------------------------------------------------------------

    [Fact]
    public void TheStoreShowsEachUnboughtPromotionAsABundleWithItsPricesAndTimerAndBuysIt()
    {
        StartShop(gems: 40);
        // Marks kingboom_offer_gems_3 as bought once in the record, so that promotion must not
        // appear. The model's PurchasesInfo is then cleared, so the client does not keep a copy
        // made before this edit.
        Record["PurchasesInfo"]["ItemsPurchased"]["kingboom_offer_gems_3"] = new JObject { ["CurrentIndex"] = 0, ["AmountPurchased"] = 1 };
        App.model.UserModel.PurchasesInfo = null;
        // GetPromotions keeps only the promotions of this version (VersionManager.StringVersionCheck).
        GameSparksServer.Promotions.Add(PromoJson("kingboom_offer_starter1", false, TwoDays, "1.0.0"));
        GameSparksServer.Promotions.Add(PromoJson("offer_keys_spins", true, TwoDays, "1.0.0"));
        GameSparksServer.Promotions.Add(PromoJson("kingboom_offer_gems_3", false, TwoDays, "1.0.0"));
        // Version 0.9.0 is filtered out, as is the already bought gems_3, which leaves two
        // promotions.
        GameSparksServer.Promotions.Add(PromoJson("kingboom_offer_spinscoins_1", false, TwoDays, "0.9.0"));

        m_store.Open();
        // The two remaining promotions come first, in list order. The tiered bundle makes up the
        // third child; the tiered test sees a single child when there are no promotions.
        Until(() => m_store.m_bundleParent.childCount == 3);
        BundleItemView starter = m_store.m_bundleParent.GetChild(0).GetComponent<BundleItemView>();
        BundleItemView keys = m_store.m_bundleParent.GetChild(1).GetComponent<BundleItemView>();
        Assert.True(m_store.m_dailyOfferRibbon.activeSelf);

        // UR_ items are resource items: "UR_Gems_100" gives 100 Gems.
        Assert.Equal(new[] { "<size=-8>x</size>100", "<size=-8>x</size>20K", "<size=-8>x</size>100" }, Array.ConvertAll(starter.m_valueItems, Text));
        Until(() => Text(starter.m_priceText) == "$0.99");
        // For this money bundle the struck-through full price reads $1.98 against the $0.99 price.
        Assert.Equal("$1.98", Text(starter.m_fullPriceText));
        // kingboom_offer_starter1 was made with ShowTimer false, so its countdown stays hidden,
        // while offer_keys_spins shows its timer.
        Assert.False(starter.m_dailyOfferTime.gameObject.activeSelf);

        Assert.Equal("25", Text(keys.m_priceText));
        Assert.Equal("31", Text(keys.m_fullPriceText));
        // offer_keys_spins fills only two slots (keys and spins, checked below), so the third
        // slot's object is inactive.
        Assert.False(keys.m_items[2].gameObjects[0].activeSelf);
        Assert.StartsWith("2 Days, 00 Hours, 00 Minutes", Text(keys.m_dailyOfferTime));

        // A gem bundle is confirmed, shows each item it gives and the gems left; the 15 left cannot pay it again.
        keys.OpenConfirmation();
        Until(() => Text(m_confirm.m_priceText) == "25");
        m_confirm.m_Button.onClick.Invoke();
        // Gems go from 40 to 15, which is 25 less, and the record then holds the keys and spins
        // the bundle gives.
        Until(() => Text(m_confirm.m_resourceEffect.m_amountText) == "+50");
        Assert.Equal(15, (int)Record["UserResources"]["Gems"]);
        Assert.Equal(5, (int)Record["UserResources"]["Keys"]);
        Assert.Equal(100, (int)Record["UserResources"]["Spins"]);
        Until(() => Text(App.hudManager.upperHUDHandler.gems) == "15");
        // The back button appears only after the reward effect, so the test waits for it before
        // closing.
        Until(() => m_confirm.m_backButton.activeSelf);
        m_confirm.BackButton();

        // 15 gems cannot pay 25, so this time the out-of-gems popup opens and no gems are taken.
        keys.OpenConfirmation();
        Until(() => m_store.m_outOfGemsPopup.activeSelf);
        Assert.False(m_confirm.gameObject.activeSelf);
        Assert.Equal(15, (int)Record["UserResources"]["Gems"]);
    }

    [Fact]
    public void ABundleViewIsHiddenWhenItsTimerRunsOut()
    {
        StartShop(gems: 100);
        // Set directly in the model with an end one second in the past, so the promotion has
        // already expired when the view is built.
        App.model.ShopModel.promotions = new List<Promotion> { Promo("offer_keys_spins", true, -1) };

        m_store.Open();
        // The expired promotion's view plus the tiered bundle make two children. The view is built
        // and then hides itself once its timer is found to have run out.
        Until(() => m_store.m_bundleParent.childCount == 2);
        GameObject view = m_store.m_bundleParent.GetChild(0).gameObject;
        Until(() => !view.activeSelf);
    }

    // The store lists each tiered item with the bundle of its current tier. Each buy moves its index on the server
    // (SetItemPurchased), so the next buy takes the next tier.
    [Fact]
    public void BuyingATieredBundleTwiceBuysTheFirstTierThenTheSecond()
    {
        StartShop(gems: 100);
        m_store.Open();
        // With no promotions in the model, the tiered bundle is the only child.
        Until(() => m_store.m_bundleParent.childCount == 1);
        TieredBundleItemView view = m_store.m_bundleParent.GetChild(0).GetComponent<TieredBundleItemView>();
        Assert.Equal("25", Text(view.m_priceText));

        // The first tier costs 25 gems, so 100 becomes 75.
        view.BuyProduct();
        Until(() => Record["PurchasesInfo"]["ItemsPurchased"]["tier_spins"] != null);
        Assert.Equal(75, (int)Record["UserResources"]["Gems"]);
        Assert.Equal(1, (int)Record["PurchasesInfo"]["ItemsPurchased"]["tier_spins"]["CurrentIndex"]);
        // Waits until the client model also holds the tier_spins entry, so the second buy starts
        // after the moved index has reached the client.
        Until(() => App.model.UserModel.PurchasesInfo.ItemsPurchased.ContainsKey("tier_spins"));

        view.BuyProduct();
        // The second tier costs 50 gems, so 75 becomes 25.
        Until(() => (int)Record["UserResources"]["Gems"] != 75);
        Assert.Equal(25, (int)Record["UserResources"]["Gems"]);
        Assert.Equal(250, (int)Record["UserResources"]["Spins"]);
    }

    // The startup promo popup (the startup queue's ShowPopup(Bundle)) for a gem bundle: prices, confirmation, buy,
    // the bundle marked bought on the server, and the popup closing itself 2 s later.
    [Fact]
    public void TheStartupPromoPopupShowsAGemBundleAndBuysItThroughTheStoreConfirmation()
    {
        // 400 gems covers the 300 price written into the bundle config below.
        StartShop(gems: 400);
        // "300 at 0.25 off shows 400 as the original".
        JSONObject bundle = App.serverJsonManager.GetJSONObject("Bundles").GetField("offer_keys_spins");
        // Edits the config object that App.serverJsonManager hands out, before the popup loads it.
        // The worked case: 300 / (1 - 0.25) = 400 is shown as the original price.
        bundle.GetField("price").n = 300;
        bundle.GetField("discount").n = 0.25;
        BundlePopup popup = new BundlePopup();
        popup.LoadFromPromotion(Promo("offer_keys_spins", true, TwoDays));
        popup.ShowTimer = true;
        // What PreloadPromotions makes of a promotion at boot (the server stand-in holds none).
        App.model.ContextualPopupModel.PopupList.Add(popup);
        bool closed = false;

        App.controller.contextualPopupController.ShowPopup(PopupTypes.Bundle, () => closed = true);
        // m_content starts inactive (see BuildPromoPopup), so its activation shows that the popup
        // has been filled and shown.
        Until(() => Get<GameObject>(m_promo, "m_content").activeSelf);
        Assert.Equal("300", Text(Get<TextMeshProUGUI>(m_promo, "m_purchaseButtonText")));
        Assert.Equal("400", Text(Get<TextMeshProUGUI>(m_promo, "m_originalPriceText")));
        Assert.True(Get<GameObject>(m_promo, "m_normalParticles").activeSelf);
        BundleOfferView offer = Get<GameObject>(m_promo, "m_pnlShopBundle").transform.GetChild(0).GetComponent<BundleOfferView>();
        // The first offer slot reads x5, matching the 5 keys found in the record after the buy.
        Assert.Equal("x5", Text(offer.m_valueItems[0]));

        // The popup's action opens the same store confirmation used by the store's cards.
        m_promo.ExecutePopupEvent();
        Until(() => Text(m_confirm.m_priceText) == "300");
        m_confirm.m_Button.onClick.Invoke();

        // Paying 300 of 400 leaves 100 gems. The popup closes itself and runs the close callback.
        Until(() => closed);
        Assert.False(m_promo.gameObject.activeSelf);
        Assert.Equal(100, (int)Record["UserResources"]["Gems"]);
        Assert.Equal(5, (int)Record["UserResources"]["Keys"]);
        Assert.NotNull(Record["PurchasesInfo"]["ItemsPurchased"]["offer_keys_spins"]);
        Assert.True(App.model.UserModel.PurchasesInfo.ItemsPurchased.ContainsKey("offer_keys_spins"));
    }

    // ---- 27. Cover a shortfall with gems ---------------------------------------------------------------------

    [Fact]
    public void ACoinShortfallCostsCeilOfRateTimesMissingGemsWhichAreTakenBeforeTheCallback()
    {
        StartShop(gems: 10);
        // "100 gems for 1000 coins gives 0.1 gems per coin"; "a rate of 0.1 for 25 missing units gives 2.5, which
        // becomes 3 gems".
        App.serverJsonManager.GetJSONObject("IAI").GetField("kingboom_g_coins_1").GetField("price").n = 100;
        ContextualOfferHUD offer = App.hudManager.popUpsHandler.contextualOfferPopup;
        int paid = -1;

        // The callback is tied to a new "Caller" GameObject and receives the number of gems spent.
        offer.Open(25, UserResources.Cash, new DisposableAction<int>(new GameObject("Caller"), gems => paid = gems));
        Assert.True(offer.gameObject.activeSelf);
        Assert.Equal("3", Text(offer.m_priceText));

        offer.Purchse();
        // After the callback gets 3, the record holds 10 - 3 = 7 gems.
        Until(() => paid == 3);
        Assert.Equal(7, (int)Record["UserResources"]["Gems"]);
        Assert.False(offer.gameObject.activeSelf);
    }

    [Fact]
    public void AShortfallTheGemsCannotPayOpensOutOfGemsAndTheCloseEventWaitsForTheStore()
    {
        StartShop(gems: 10);
        ContextualOfferHUD offer = App.hudManager.popUpsHandler.contextualOfferPopup;
        bool paid = false, closed = false;

        // A 5-spin shortfall leaves the popup closed and nothing is paid; the next call, for keys,
        // does open it.
        offer.Open(5, UserResources.Spins, new DisposableAction<int>(new GameObject("Caller"), gems => paid = true));
        Assert.False(offer.gameObject.activeSelf);

        offer.Open(6, UserResources.Keys, new DisposableAction<int>(new GameObject("Caller"), gems => paid = true));
        offer.OnPopupClosedEvent += () => closed = true;
        // Six missing keys cost 12 gems, which is more than the 10 held, so the price turns red.
        Assert.Equal("12", Text(offer.m_priceText));
        Until(() => offer.m_priceText.color.Equals(Color.red));
        offer.Purchse();

        // Buying opens the store's out-of-gems popup and hides the offer, but OnPopupClosedEvent
        // has not fired yet.
        Until(() => m_store.m_outOfGemsPopup.activeSelf);
        Assert.False(offer.gameObject.activeSelf);
        Assert.False(closed);
        m_store.CloseOutOfGems();
        // The close event fires only when the store itself closes. Gems stay at 10 and the pay
        // callback never runs.
        m_store.Close();
        Assert.True(closed);
        Assert.False(paid);
        Assert.Equal(10, (int)Record["UserResources"]["Gems"]);
    }

    // ---- 28. Rewarded video ----------------------------------------------------------------------------------

    [Fact]
    public void WatchingTheBunnysVideoToTheEndAndClaimingAddsItsRewardOnTheServer()
    {
        StartShop(gems: 10);

        // The bunny appears only after the ad check has run, so this wait gets a larger bound of
        // 1500.
        Until(() => m_video.bunnySpine.gameObject.activeSelf, 1500);
        Assert.Equal("PowerShot", m_video.bunnySpine.initialSkinName);
        m_video.WatchVideoAction();
        // The reward text is filled only when the video has played to its end.
        Until(() => Text(m_video.rewardSpinsText) == "x<size=60>1</size>");

        // Claiming adds one PowerShot, counts one watch in AdsInfo, and releases the touch
        // blocker.
        m_video.btnClaim.onClick.Invoke();
        Until(() => !m_video.popUp.gameObject.activeSelf);
        Assert.Equal(1, (int)Record["UserResources"]["CPowerShot"]);
        Assert.Equal(1, (int)Record["AdsInfo"]["PowerShot"]["WatchedTimes"]);
        Assert.False(App.hudManager.interactionManager.touchBlocker.activeSelf);
        Until(() => !m_video.bunnySpine.gameObject.activeSelf);
    }

    // Keys are offered past the first island when nothing else qualifies.
    [Fact]
    public void AKeysVideoPlaysAndGivesItsKeys()
    {
        // The template is edited before StartShop because StartShop builds the new player from it.
        // With five of each of CEasySteal and CPowerShot, and the active island moved past the
        // first one, keys are what gets offered.
        JObject template = GameSparksServer.NewPlayerTemplate;
        template["ActiveIsland"]["Id"] = 1;
        template["UserResources"]["CEasySteal"] = 5;
        template["UserResources"]["CPowerShot"] = 5;
        StartShop(gems: 10);

        Until(() => m_video.bunnySpine.gameObject.activeSelf, 1500);
        Assert.Equal("Keys", m_video.bunnySpine.initialSkinName);
        m_video.WatchVideoAction();
        // The keys video's reward is 2 keys, and claiming it writes 2 to the record.
        Until(() => Text(m_video.rewardKeysText) == "x<size=60>2</size>");

        m_video.btnClaim.onClick.Invoke();
        Until(() => (int)Record["UserResources"]["Keys"] == 2);
    }

    // Offers rotate away from the current one (EasySteal is found first, then PowerShot is shown), unless PowerShot's
    // videos of today are all watched (the daily cap); yesterday's count is reset.
    [Theory]
    [InlineData(0, "EasySteal")]
    [InlineData(-1, "PowerShot")]
    public void AResourceAtItsDailyCapIsNotOfferedUntilTheDayChanges(int daysAgo, string offered)
    {
        // LastInteractionDate holds only the day of the month. With daysAgo 0 the two watches
        // count for today, so PowerShot is at its cap and EasySteal is offered; with -1 the day
        // differs and PowerShot is offered.
        GameSparksServer.NewPlayerTemplate["AdsInfo"] = new JObject
        {
            ["PowerShot"] = new JObject { ["Resource"] = "PowerShot", ["WatchedTimes"] = 2, ["LastInteractionDate"] = DateTime.UtcNow.AddDays(daysAgo).Day }
        };
        StartShop(gems: 10);

        Until(() => m_video.bunnySpine.gameObject.activeSelf, 1500);
        Assert.Equal(offered, m_video.bunnySpine.initialSkinName);
    }

    // ---- The scene's shop objects ----------------------------------------------------------------------------

    void StartShop(int gems)
    {
        // Written before the scene starts, since the player is created from the template.
        GameSparksServer.NewPlayerTemplate["UserResources"]["Gems"] = gems;
        StartMainScene(s =>
        {
            // One ResourceImgColor for each UserResources value, each with a sprite and the
            // store/title material.
            s.References.resourcesReferences = Array.ConvertAll((UserResources[])Enum.GetValues(typeof(UserResources)),
                r => new ResourceImgColor { resource = r, sprite = NewSprite(), titleMaterial = Resources.Load<Material>("store/title") });
            MainOptionsHUDHandler options = s.Navigation.mainOptionsHUDHandler;
            options.pnlMain = Child(options.gameObject, "PnlMain");
            ShopController shop = s.Controller.shopController;
            // Single-entry arrays; the coin-purchase test reads the label at index 0.
            shop.m_coinsText = new[] { Add<TextMeshProUGUI>(shop.gameObject, "Coins") };
            shop.m_gemsText = new[] { Add<TextMeshProUGUI>(shop.gameObject, "Gems") };
            // Runs on the MainSceneData handed to the StartMainScene callback, so every handler is
            // wired before any test step.
            BuildStore(s);
            BuildPromoPopup(s);
            BuildVideo(s);
            s.Popups.contextualOfferPopup.m_titleText = Add<TextMeshProUGUI>(s.Popups.contextualOfferPopup.gameObject, "Title");
            s.Popups.contextualOfferPopup.m_priceText = Add<TextMeshProUGUI>(s.Popups.contextualOfferPopup.gameObject, "Price");
        });
    }

    void BuildStore(MainSceneData s)
    {
        StoreHUDHandler store = m_store = s.Popups.storePopup;
        GameObject g = store.gameObject;
        store.m_spine = Add<SkeletonGraphic>(g, "Owl");
        store.m_coinsText = Add<TextMeshProUGUI>(g, "Coins");
        store.m_gemsText = Add<TextMeshProUGUI>(g, "Gems");
        store.m_mainStorePnl = Child(g, "MainPanel");
        // Daily, Items and Gems are each a ScrollRect with its own Content child.
        store.m_dailyGroup = Group(store.m_mainStorePnl, "Daily");
        store.m_itemsGroup = Group(store.m_mainStorePnl, "Items");
        store.m_gemsGroup = Group(store.m_mainStorePnl, "Gems");
        // Bundles are placed inside the daily tab's content, which is where the bundle tests count
        // children.
        store.m_bundleParent = Child(store.m_dailyGroup.content.gameObject, "Bundles").transform;
        store.m_dailyToggleButton = Toggle(g, "DailyToggle");
        store.m_itemsToggleButton = Toggle(g, "ItemsToggle");
        store.m_gemsToggleButton = Toggle(g, "GemsToggle");
        store.m_loading = Child(g, "Loading");
        store.m_outOfGemsPopup = Child(g, "OutOfGems");
        store.m_dailyOfferRibbon = Child(g, "DailyOfferRibbon");
        store.m_dailyRewardsRibbon = Child(g, "DailyRewardsRibbon");
        store.m_joinFacebook = Child(g, "JoinFacebook");
        store.m_inviteFacebook = Child(g, "InviteFacebook");
        store.IAIPrefab = ItemPrefab("IAIItem");
        store.IAPPrefab = ItemPrefab("IAPItem");
        store.IAIBundlePrefab = BundlePrefab<BundleItemView>("IAIBundle");
        store.IAPBundlePrefab = BundlePrefab<BundleItemView>("IAPBundle");
        store.IAITieredBundlePrefab = BundlePrefab<TieredBundleItemView>("IAITieredBundle");
        // The keys appear inside the card ids used here: kingboom_g_coins_1 contains g_coins, and
        // kingboom_gems_2 contains _gems_. Card searches these sub-groups in this order.
        store.m_itemsSubGroups = new[]
        {
            SubGroup(store.m_itemsGroup, "g_coins"), SubGroup(store.m_itemsGroup, "g_spins"), SubGroup(store.m_gemsGroup, "_gems_")
        };

        // The confirmation stays up while the store is hidden, so it sits beside the store.
        StoreConfirmationHUDHandler c = m_confirm = store.m_confirmationPopup = Add<StoreConfirmationHUDHandler>(s.Popups.gameObject, "StoreConfirmation");
        GameObject cg = c.gameObject;
        c.m_itemView = ItemView(Add<ShopItemView>(cg, "ItemView"));
        c.m_bundleItemView = BundleView(Add<BundleItemView>(cg, "BundleView"));
        c.m_priceText = Add<TextMeshProUGUI>(cg, "Price");
        c.m_coinsText = Add<TextMeshProUGUI>(cg, "Coins");
        c.m_gemsText = Add<TextMeshProUGUI>(cg, "Gems");
        c.m_Button = Add<Button>(cg, "Buy");
        c.m_lowerPopup = Child(cg, "LowerPopup");
        c.m_backButton = Child(cg, "Back");
        c.m_effectPivot = Child(cg, "EffectPivot").transform;
        c.m_fullPriceObject = Child(cg, "FullPrice");
        c.m_resourceEffect = Add<ResourceEffect>(cg, "Effect");
        c.m_resourceEffect.m_icon = Add<Image>(c.m_resourceEffect.gameObject, "Icon");
        c.m_resourceEffect.m_amountText = Add<TextMeshProUGUI>(c.m_resourceEffect.gameObject, "Amount");
        // Both the effect and the confirmation start inactive, and the tests wait for them to
        // become active.
        c.m_resourceEffect.gameObject.SetActive(false);
        cg.SetActive(false);
    }

    void BuildPromoPopup(MainSceneData s)
    {
        // Assigns m_promo along with the local, so the promo test can reach the handler.
        ContextualPopupHUDHandler p = m_promo = s.Popups.contextualPopup;
        GameObject g = p.gameObject;
        g.AddComponent<TimerRoutine>();
        // Each text is created under the name of the field it fills and set on the handler by that
        // same name.
        foreach (string text in new[] { "m_title", "m_title2", "m_subTitle", "m_description", "m_closeButtonText", "m_confirmationButtonText", "m_purchaseButtonText", "m_originalPriceText" })
            Set(p, text, Add<TextMeshProUGUI>(g, text));
        foreach (string child in new[] { "m_closeButton", "m_confirmationButton", "m_purchaseButton", "m_purchaseButtonImage", "m_pnlShopBundle", "m_normalParticles", "m_urgentParticles", "m_urgentText", "m_content" })
            Set(p, child, Child(g, child));
        // Starts hidden so that the promo test can read its activation as the popup having been
        // shown.
        Get<GameObject>(p, "m_content").SetActive(false);
        Set(p, "m_mainImage", Add<Image>(g, "m_mainImage"));
        // The offer prefabs for gem-priced (IAI) and money-priced (IAP) bundles.
        Set(p, "m_itemShopBundleIAI", OfferPrefab("IAIOffer"));
        Set(p, "m_itemShopBundleIAP", OfferPrefab("IAPOffer"));
    }

    void BuildVideo(MainSceneData s)
    {
        // The claim button, the error text and the reward texts sit under popUp, which starts
        // inactive, so they appear only with the popup.
        RewardVideoView v = m_video = s.View.rewardVideoView;
        v.popUp = Add<Animator>(v.gameObject, "PopUp");
        v.popUp.gameObject.SetActive(false);
        v.btnClaim = Add<Button>(v.popUp.gameObject, "Claim");
        v.rewardButton = Add<Button>(v.gameObject, "Reward");
        v.errorText = Add<TextMeshProUGUI>(v.popUp.gameObject, "Error");
        v.rewardKeysText = Add<TextMeshProUGUI>(v.popUp.gameObject, "RewardKeys");
        v.rewardSpinsText = Add<TextMeshProUGUI>(v.popUp.gameObject, "RewardSpins");
    }

    ShopItemHUD Card(string id)
    {
        // Waits only until some sub-group has a card, then scans every sub-group, and throws if no
        // card has the id.
        Until(() => Array.Exists(m_store.m_itemsSubGroups, g => g.transform.childCount > 0));
        foreach (ShopItemGroupHUD group in m_store.m_itemsSubGroups)
            for (int i = 0; i < group.transform.childCount; i++)
            {
                ShopItemHUD card = group.transform.GetChild(i).GetComponent<ShopItemHUD>();
                if (card.ShopItem.ID == id) return card;
            }
        throw new InvalidOperationException("no card " + id);
    }

    // Two days and half a minute, so the countdown reads "2 Days, 00 Hours, 00 Minutes".
    const double TwoDays = 2 * 86400 + 30;

    /// <summary>
    /// Uses version 1.0.0 and round-trips the JSON through Promotion.FromJson.
    /// </summary>
    static Promotion Promo(string offer, bool timer, double seconds)
    {
        return Promotion.FromJson(PromoJson(offer, timer, seconds, "1.0.0").ToString());
    }

    static JObject PromoJson(string offer, bool timer, double seconds, string version)
    {
        // End is now plus seconds, in milliseconds since the Unix epoch. Start is one day ago, so
        // the promotion has already begun; a negative seconds value makes it already expired.
        long end = (long)(DateTime.UtcNow.AddSeconds(seconds) - new DateTime(1970, 1, 1)).TotalMilliseconds;
        long start = (long)(DateTime.UtcNow.AddDays(-1) - new DateTime(1970, 1, 1)).TotalMilliseconds;
        return new JObject { ["OfferID"] = offer, ["ShowTimer"] = timer, ["StartDate"] = start, ["EndDate"] = end, ["Title"] = offer, ["Version"] = version };
    }

    static Sprite NewSprite()
    {
        // A 128 by 64 sprite from the store/texture asset, with a centred pivot.
        return Sprite.Create(Resources.Load<Texture2D>("store/texture"), new UnityEngine.Rect(0, 0, 128, 64), new Vector2(0.5f, 0.5f));
    }

    static ScrollRect Group(GameObject parent, string name)
    {
        ScrollRect group = Add<ScrollRect>(parent, name);
        // The Content child with a RectTransform becomes the scroll view's content, and the
        // sub-groups and bundles are parented to it.
        group.content = Child(group.gameObject, "Content").AddComponent<RectTransform>();
        return group;
    }

    static ShopItemGroupHUD SubGroup(ScrollRect group, string key)
    {
        // The sub-group is added under its tab's content, and its keyGroup holds the key.
        ShopItemGroupHUD sub = Add<ShopItemGroupHUD>(group.content.gameObject, key);
        sub.keyGroup = key;
        return sub;
    }

    static Button Toggle(GameObject parent, string name)
    {
        Button button = Add<Button>(parent, name);
        button.gameObject.AddComponent<Animator>();
        return button;
    }

    /// <summary>
    /// Being generic, it returns the concrete type passed in, so ItemPrefab gets its ShopItemHUD
    /// back.
    /// </summary>
    static T ItemView<T>(T view) where T : ShopItemView
    {
        GameObject g = view.gameObject;
        view.m_titleText = Add<TextMeshProUGUI>(g, "Title");
        view.m_quantityText = Add<TextMeshProUGUI>(g, "Quantity");
        view.m_quantityNoBonusText = Add<TextMeshProUGUI>(g, "QuantityNoBonus");
        view.m_itemImage = Add<Image>(g, "Image");
        view.m_bannerText = Add<TextMeshProUGUI>(g, "Banner");
        view.m_bannerObject = Child(g, "BannerObject");
        return view;
    }

    // Prefabs are assets outside the scene (Resources.Load gives one).
    static ShopItemHUD ItemPrefab(string name)
    {
        // Adds the item component to the loaded asset itself, and the store instantiates cards
        // from it.
        ShopItemHUD item = ItemView(Resources.Load<GameObject>("store/" + name).AddComponent<ShopItemHUD>());
        item.m_priceText = Add<TextMeshProUGUI>(item.gameObject, "Price");
        item.m_resourceImage = Add<Image>(item.gameObject, "ResourceImage");
        return item;
    }

    static T BundlePrefab<T>(string name) where T : BundleItemView
    {
        // Also used with TieredBundleItemView, through the type parameter.
        return BundleView(Resources.Load<GameObject>("store/" + name).AddComponent<T>());
    }

    static T BundleView<T>(T view) where T : BundleItemView
    {
        GameObject g = view.gameObject;
        view.m_titleText = Add<TextMeshProUGUI>(g, "Title");
        view.m_descriptionText = Add<TextMeshProUGUI>(g, "Description");
        view.m_dailyOfferTime = Add<TextMeshProUGUI>(g, "Time");
        view.m_priceText = Add<TextMeshProUGUI>(g, "Price");
        view.m_fullPriceText = Add<TextMeshProUGUI>(g, "FullPrice");
        // The out parameters write the slot titles, values and sprites straight into the view's
        // fields.
        view.m_items = Slots(g, out view.m_title, out view.m_valueItems, out view.m_spriteItems);
        return view;
    }

    static BundleOfferView OfferPrefab(string name)
    {
        BundleOfferView view = Resources.Load<GameObject>("store/" + name).AddComponent<BundleOfferView>();
        view.m_items = Slots(view.gameObject, out view.m_title, out view.m_valueItems, out view.m_spriteItems);
        return view;
    }

    // Three item slots, each a row with a title, a value and a sprite.
    static List<GameObjectArray> Slots(GameObject g, out TextMeshProUGUI[] titles, out TextMeshProUGUI[] values, out Image[] sprites)
    {
        // Exactly three slots. Each GameObjectArray holds one slot object, which is what
        // keys.m_items[2].gameObjects[0] reads.
        List<GameObjectArray> slots = new List<GameObjectArray>();
        titles = new TextMeshProUGUI[3];
        values = new TextMeshProUGUI[3];
        sprites = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject slot = Child(g, "Slot" + i);
            slots.Add(new GameObjectArray { gameObjects = new[] { slot } });
            titles[i] = Add<TextMeshProUGUI>(slot, "Title");
            values[i] = Add<TextMeshProUGUI>(slot, "Value");
            sprites[i] = Add<Image>(slot, "Sprite");
        }
        return slots;
    }
}
