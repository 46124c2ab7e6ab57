/*
 * Runs the main scene's social features end to end without a sign-in. Each test first seeds the
 * server's new-player Template before start, or the live Record after start. It then starts the
 * scene with the popups it needs, built by the Add* methods. Next it invokes a button or public
 * method and waits with Until for the asynchronous answer before checking UI text, PlayerPrefs and
 * the server records. Row, Loaded and OpenInviteTab fill lists directly with what a login would
 * otherwise supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBData;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

// Social. The sign-in service (Facebook) is never logged in here: each job runs up to its
// answer and takes the game's own branch for it; what needs no login (the server's part) runs in full. Other players
// come from data/players.json: Captain Morgan (83 stars), Lady Ann (40), Old Barnaby (120).
public class SocialTests : GameTest
{
    /// <summary>
    /// Server id of Captain Morgan's record. It serves as his key in Record["Friends"], as the Id
    /// of his friend record, as the SenderId of news items and to read his own record from
    /// GameSparksServer.
    /// </summary>
    const string Morgan = "5b1f0c2a9d3e4f0012a1b001";

    /// <summary>
    /// Edits here reach only players created afterwards. Tests that change it therefore do so
    /// before StartMainScene or Boot, and then find the values in Record.
    /// </summary>
    static JObject Template { get { return GameSparksServer.NewPlayerTemplate; } }

    /// <summary>
    /// The player's display name as the server record holds it, so profile and leaderboard checks
    /// compare against it rather than a fixed string.
    /// </summary>
    static string Name { get { return (string)Record["SocialInfo"]["DisplayName"]; } }

    // ---- Connect Facebook, log out --------------------------------------------------------------------------------

    [Fact]
    public void ConnectingFacebookWithoutALoginIsRefusedByTheServerAndClosesThePopupWithNoReward()
    {
        // Only the Facebook popup is added, and it starts inactive, so its showing or hiding is
        // what the test observes.
        MainSceneData s = StartMainScene(AddFacebookPopup);
        FacebookHudHandler fb = s.Popups.facebookPopup;
        // The overlay's private object is read to see it raised while the server request is
        // pending and lowered once the answer arrives.
        GameObject overlay = Get<GameObject>(App.scenesManager.loadingOverlay, "m_loadingOverlay");

        fb.OpenAssociate();
        Assert.True(Get<GameObject>(fb, "m_associatePopup").activeInHierarchy);
        Assert.Equal("FacebookAssociate", FlowManager.CurrentScreen);

        // The login answers cancelled; Associate still sends its (empty) token to the server, which refuses it.
        fb.Associate();
        // This is checked right after Associate with no wait, so the overlay must go up in the
        // same call.
        Assert.True(overlay.activeSelf);
        // The server's refusal closes the popup, and the screen falls back to Roulette.
        Until(() => !fb.gameObject.activeSelf);
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
        Assert.False(overlay.activeSelf);
        Assert.False(Get<GameObject>(fb, "m_rewardPopup").activeSelf);
        // No reward: the last-login key stays unset, the starting 50 spins and 1000 cash are
        // unchanged, and the HUD prints the cash with a thousands separator.
        Assert.False(PlayerPrefs.HasKey("AccountLogin_LastLogin"));
        Assert.Equal(50, (int)Record["UserResources"]["Spins"]);
        Assert.Equal(1000, (int)Record["UserResources"]["Cash"]);
        Assert.Equal("1,000", Text(s.Hud.upperHUDHandler.money));
    }

    [Fact]
    public void LoggingOutFromTheSettingsClosesTheConnectionAndItsPopupGoesBackToTheStart()
    {
        StartMainScene();
        SettingsHUDHandler settings = MainSceneData.Add<SettingsHUDHandler>(App.hudManager.popUpsHandler.gameObject, "Settings");
        // A remembered login is set so Logout can be seen resetting it to 0. With GetInt's default
        // of -1, a removed key would read -1 instead.
        PlayerPrefs.SetInt("AccountLogin_LastLogin", 1);
        LoadingOverlay overlay = App.scenesManager.loadingOverlay;

        // After logout the GameSparks plugin reports itself unavailable with an empty user id, and
        // the overlay shows its connection-failure panel.
        settings.Logout();
        Until(() => Get<GameObject>(overlay, "m_connectionFail").activeInHierarchy);
        Assert.Equal(0, PlayerPrefs.GetInt("AccountLogin_LastLogin", -1));
        Assert.False(GamesparksPlugin.Instance.Available);
        Assert.Equal(string.Empty, GamesparksPlugin.Instance.UserID);

        // The failure panel's button goes back to the Loading scene. Waiting for sceneCount 1 also
        // proves the main scene was unloaded, not only that the current scene changed.
        Get<Button>(overlay, "m_button").onClick.Invoke();
        Until(() => App.scenesManager.currentScene == Scenes.Loading && SceneManager.sceneCount == 1);
    }

    // Friend spin gifts and the leaderboards need a Facebook login: without one, their buttons open the Facebook popup instead.
    [Fact]
    public void WithoutALoginTheFriendsAndLeaderboardButtonsOpenTheFacebookPopup()
    {
        FriendsLeaderboard board = null;
        // All three objects are wired. The leaderboard builder's return value is kept for the
        // second half of the test.
        MainSceneData s = StartMainScene(x => { AddFacebookPopup(x); AddSocialPopup(x); board = AddLeaderboard(x); });
        FacebookHudHandler fb = s.Popups.facebookPopup;
        SocialPopup social = s.Popups.socialPopup;

        // Without a login, opening the social popup shows the association panel of the Facebook
        // popup and leaves the social root hidden.
        social.OpenSocial();
        Until(() => fb.gameObject.activeSelf);
        Assert.True(Get<GameObject>(fb, "m_associatePopup").activeSelf);
        Assert.False(social.m_root.activeSelf);
        // Closing returns to Roulette, so the leaderboard check starts from the same screen.
        fb.Close();
        Assert.Equal("Roulette", FlowManager.CurrentScreen);

        board.Open();
        Until(() => fb.gameObject.activeSelf);
        Assert.False(board.gameObject.activeSelf);
        fb.Close();
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
    }

    // ---- Friend spin gifts ----------------------------------------------------------------------------------------

    [Fact]
    public void AFriendsGiftIsCollectedAsTheServersSpinTotalAndASpinIsSentBack()
    {
        // Starting at 40 lets the collected gift be told apart from the default count.
        Template["UserResources"]["Spins"] = 40;
        MainSceneData s = StartMainScene(AddSocialPopup);
        SocialPopup social = s.Popups.socialPopup;
        // Captain Morgan has sent a spin, which the server's total of 41 spins holds.
        Record["Friends"][Morgan] = FriendRecord(0, true);
        // Server state after the gift: a friend record with HasEnergy set, and a spin total that
        // already includes it, 40 + 1 = 41.
        Record["UserResources"]["Spins"] = 41;
        // HasEnergy is true, so Row also raises notification flag 3 and the gift list's icon,
        // which collecting must clear.
        FriendGiftHUDHandler row = Row(social, Morgan);
        Assert.Equal("Captain Morgan", Text(row.userName));
        Assert.Equal(Localization.Instance.GetText("social_freeSpin"), Text(row.actionText));
        Assert.True(App.model.InGameplayModel.canNotify[3]);

        // The first click collects. The client's spins become the server's 41, the HUD shows 41
        // out of 50, the gift flag and icon clear and the row's text turns to sending.
        row.spinButton.onClick.Invoke();
        Until(() => App.model.RouletteModel.SpinsLeft == 41);
        Assert.Equal("41/50", Text(s.Hud.upperHUDHandler.spins));
        Assert.False((bool)Record["Friends"][Morgan]["HasEnergy"]);
        Assert.False(App.model.InGameplayModel.canNotify[3]);
        Assert.False(social.m_giftFriendList.m_notificationIcon.activeSelf);
        Assert.Equal(Localization.Instance.GetText("social_sendSpin"), Text(row.actionText));

        // The second click sends a spin back. It lands in Morgan's own record under this player's
        // id, so the wait is for his Friends entry to appear.
        row.spinButton.onClick.Invoke();
        Until(() => GameSparksServer.Record(Morgan)["Friends"] != null);
        Assert.True((bool)GameSparksServer.Record(Morgan)["Friends"][PlayerId]["HasEnergy"]);
        Assert.Equal(Localization.Instance.GetText("social_spinClaimed"), Text(row.actionText));
    }

    // "Sent at 08:00 UTC, sendable after 04:00 UTC next day."
    [Theory]
    [InlineData(20 * 60 + 1, true)]
    [InlineData(20 * 60 - 1, false)]
    public void ASpinCanBeSentAgain20HoursAfterTheLastOne(int minutesAgo, bool sendable)
    {
        MainSceneData s = StartMainScene(AddSocialPopup);
        // LastTimeSent is in milliseconds since 1970 UTC. With 1201 minutes the last spin is 20 h
        // 1 min old, so the row can send and shows the send text. With 1199 it is 19 h 59 min old,
        // so canSendEnergy is false and the action text is empty.
        Record["Friends"][Morgan] = FriendRecord(DBUtils.MillisecondsFrom1970(DateTime.UtcNow.AddMinutes(-minutesAgo)), false);

        // The row is built after the record is set, since it reads the friend's times when filled.
        FriendGiftHUDHandler row = Row(s.Popups.socialPopup, Morgan);

        Assert.Equal(sendable, row.canSendEnergy);
        Assert.Equal(sendable ? Localization.Instance.GetText("social_sendSpin") : string.Empty, Text(row.actionText));
    }

    [Fact]
    public void WithoutALoginTheGiftListEndsItsLoadingWithNobodyListed()
    {
        MainSceneData s = StartMainScene(AddSocialPopup);
        FriendGiftList list = s.Popups.socialPopup.m_giftFriendList;

        // Without a login the load ends with nobody listed. Neither the no-friends panel nor the
        // scroll list is shown, no rows are made and the record's Friends stays an empty object.
        s.Popups.socialPopup.ShowFriendGiftList();
        Until(() => !list.m_loading.activeSelf);
        Assert.False(list.m_noFriendsPanel.activeSelf);
        Assert.False(list.friendsScoll.gameObject.activeSelf);
        Assert.Equal(0, list.friendsScoll.content.childCount);
        Assert.Empty((JObject)Record["Friends"]);
    }

    // ---- Invite friends -------------------------------------------------------------------------------------------

    // "With 32 sent and 50 listed, the first 8 are selected." The random-select box selects only as many friends
    // as the day's goal still needs.
    [Fact]
    public void TickingRandomSelectWith32SentAnd50ListedSelectsTheFirst8AndUntickingSelectsNone()
    {
        MainSceneData s = StartMainScene(AddSocialPopup);
        SocialPopup social = s.Popups.socialPopup;
        InviteFriendList invites = social.m_inviteFriendList;
        // Presets 32 invites sent today and 50 invitable friends, as an earlier logged-in load
        // would leave them.
        Loaded(invites, 32, 50);
        OpenInviteTab(social);
        // The pool must hold one item per friend before the selection can be checked row by row.
        Until(() => invites.scrollPool.GetItems().Count == 50);
        Assert.Equal("32/40", Text(invites.m_inviteAmountText));

        // Setting isOn fires the listener that AddSocialPopup attached, which calls SelectRandom.
        // Since 40 - 32 = 8, only indices 0 to 7 are selected, both in the data and in the pooled
        // rows' toggles.
        social.m_checkBox.isOn = true;
        Assert.Equal(Enumerable.Range(0, 50).Select(i => i < 8), invites.GetInviteListData.Select(d => d.IsSelected));
        Assert.Equal(Enumerable.Range(0, 50).Select(i => i < 8), invites.scrollPool.GetItems().Select(r => r.GetComponent<InviteFriendHUDHandler>().m_toggle.isOn));
        // The counter previews 32 + 8 = 40 in blue, and the preview slider is full at 40/40 = 1.
        Assert.Equal("<color=blue>40</color>/40", Text(invites.m_inviteAmountText));
        Assert.Equal(1f, invites.m_previewInviteSlider.value);

        // Unticking clears every selection. The counter drops back to 32 and the preview slider to
        // 32/40 = 0.8.
        social.m_checkBox.isOn = false;
        Assert.DoesNotContain(invites.GetInviteListData, d => d.IsSelected);
        Assert.Equal("32/40", Text(invites.m_inviteAmountText));
        Assert.Equal(0.8f, invites.m_previewInviteSlider.value);
    }

    [Fact]
    public void WithTheDailyGoalOf40ReachedTheInviteTabCountsDownToMidnight()
    {
        MainSceneData s = StartMainScene(AddSocialPopup);
        SocialPopup social = s.Popups.socialPopup;
        InviteFriendList invites = social.m_inviteFriendList;
        // 40 already sent against the goal of 40, so nothing is left to select.
        Loaded(invites, 40, 50);

        // The hours left are read on both sides of the wall-clock countdown, which may pass an hour meanwhile.
        int hoursBefore = (int)(DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalHours;
        OpenInviteTab(social);
        // Waits for the countdown's first write; before it the text is empty.
        Until(() => Text(invites.m_timer.m_text) != string.Empty);
        // With the goal reached the sent slider is full, the countdown panel replaces the list,
        // Send is disabled and no friends are listed.
        Assert.Equal("40/40", Text(invites.m_inviteAmountText));
        Assert.Equal(1f, invites.m_inviteSlider.value);
        Assert.True(invites.m_pnlNoInvites.activeSelf);
        Assert.False(invites.m_pnlInvites.activeSelf);
        Assert.False(invites.m_button.interactable);
        Assert.Empty(invites.GetInviteListData);
        // Either hour count is accepted. For example, a first reading at 21:59:59.9 UTC gives 2
        // hours left, while a second at 22:00:00.1 gives 1. The text must be hours, then two-digit
        // minutes and seconds.
        TimeSpan left = DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow;
        Assert.Matches("^(" + (int)left.TotalHours + "|" + hoursBefore + "):[0-5][0-9]:[0-5][0-9]$", Text(invites.m_timer.m_text));
    }

    [Fact]
    public void SentInvitesAddUpOnTheServerWhichAnswersTheCountAndItsTime()
    {
        // The server count starts at 32 so the sum after the update can be checked.
        Template["InviteInfo"]["AmountInvited"] = 32;
        StartMainScene();
        InviteInfo info = null;
        DateTime time = default(DateTime);

        // UpdateInvites adds 8 on the server and calls back with the new InviteInfo and a time.
        // The answer and the stored record both hold 32 + 8 = 40.
        SocialManager.instance.UpdateInvites(8, (i, t) => { info = i; time = t; });
        Until(() => info != null);

        Assert.Equal(40, info.AmountInvited);
        Assert.Equal(40, (int)Record["InviteInfo"]["AmountInvited"]);
        // Only the date is compared, since the time of day would race with the clock.
        Assert.Equal(DateTime.UtcNow.Date, time.Date);
    }

    // Friends who accepted the player's invitations: the start takes their rewards on the server. Their names
    // need Facebook, so with no login the news gets no "friends joined" card.
    [Fact]
    public void AtTheStartPendingInviteRewardsAreTakenOnTheServer()
    {
        // Two accepted friends with two rewards pending. Their FriendsAccepted entries are
        // Facebook ids, whose names need a login.
        Template["InviteInfo"]["PendingRewards"] = 2;
        Template["InviteInfo"]["TotalAcceptedInvites"] = 2;
        Template["InviteInfo"]["FriendsAccepted"] = new JArray("fb-ann", "fb-morgan");

        MainSceneData s = StartMainScene();

        // Start-up has already taken the rewards by the time StartMainScene returns, so the
        // pending count is 0.
        Assert.Equal(0, (int)Record["InviteInfo"]["PendingRewards"]);
        // The feed's private list of joined friends stays empty, so no joined-friends card can be
        // built.
        Assert.Empty(Get<List<SocialInfo>>(s.Popups.newsfeedPopup, "m_facebookInvites"));
    }

    // ---- Leaderboards ---------------------------------------------------------------------------------------------

    // The friends tab (no Facebook friends without a login) ranks the player alone; the global tab ranks the
    // server's players by stars ("stars" leaderboard), reusing the rows.
    [Fact]
    public void TheFriendsLeaderboardRanksThePlayerAloneAndTheGlobalOneEveryPlayerByStars()
    {
        // Exp is what the leaderboard prints as stars. A value of 50 places the player between
        // Captain Morgan's 83 and Lady Ann's 40.
        Template["UserResources"]["Exp"] = 50;
        FriendsLeaderboard board = null;
        StartMainScene(x => board = AddLeaderboard(x));
        // The board's private row list, reused across tabs. Shown skips inactive rows, so the
        // count of shown rows is what the tabs change.
        List<FriendLeadeboardItem> rows = Get<List<FriendLeadeboardItem>>(board, "m_items");
        // The builder leaves the board inactive, so it is turned on before filling.
        board.gameObject.SetActive(true);

        board.FillLeaderboard();
        // Waits for the star text as well as the count, since the row can exist before it is
        // filled.
        Until(() => rows.Count == 1 && Text(Get<TextMeshProUGUI>(rows[0], "m_starText")) == "50");
        Assert.Equal(new[] { "1 " + Name + " 50" }, Shown(rows));
        Assert.True(board.m_friendToggle.isOn);

        // Waits on shown rows, not on rows.Count, because the friends tab's row is reused.
        board.FillLeaderboardGlobal();
        Until(() => Shown(rows).Length == 4);
        // Sorted by stars, highest first: 120, 83, 50 and 40 give ranks 1 to 4.
        Assert.Equal(new[] { "1 Old Barnaby 120", "2 Captain Morgan 83", "3 " + Name + " 50", "4 Lady Ann 40" }, Shown(rows));
        // The top rank shows the first crown, and the fourth row shows none of the three.
        Assert.True(Get<GameObject[]>(rows[0], "m_crowns")[0].activeSelf);
        Assert.DoesNotContain(Get<GameObject[]>(rows[3], "m_crowns"), c => c.activeSelf);
        Assert.True(Get<GameObject>(board, "m_connectedGo").activeSelf);
        Assert.False(Get<GameObject>(board, "m_loading").activeSelf);
    }

    // ---- Profile and stats ----------------------------------------------------------------------------------------

    [Fact]
    public void TheProfileShowsTheNameIdResourcesAndOneRowPerStatAndTheSameButtonClosesIt()
    {
        Template["UserResources"]["Exp"] = 83;
        Template["UserResources"]["Cash"] = 5000;
        // TotalSpins is given as 70.9 to show that the value is cut to 70, not rounded. Stats
        // missing from the record show 0.
        Template["Stats"] = new JObject { ["TotalAttacks"] = 12, ["TotalSpins"] = 70.9 };
        MainSceneData s = StartMainScene(AddProfile);
        MainOptionsHUDHandler options = s.Navigation.mainOptionsHUDHandler;
        SocialMenuHUDManager profile = options.socialPanel;

        // The same call opens and closes the profile, and it hides the main panel while the
        // profile is open.
        options.MoveSocialMenuHUD();
        List<StatsHudHandler> stats = Get<List<StatsHudHandler>>(profile, "m_statsList");
        // Waits until the stats rows exist and the first holds TotalAttacks' 12.
        Until(() => stats.Count > 0 && Text(stats[0].m_statsValue) == "12");
        Assert.True(profile.gameObject.activeSelf);
        Assert.False(s.Navigation.pnlMain.gameObject.activeSelf);
        Assert.Equal(Name, Text(profile.m_displayName));
        Assert.Equal("ID: " + PlayerId, Text(profile.m_uid));
        Assert.Equal("83", Text(profile.m_stars));
        Assert.Equal("5,000", Text(profile.m_coins));
        Assert.Equal(((int)Record["UserResources"]["Spins"]).ToString(), Text(profile.m_spins));
        // One row per Stats enum name, in declaration order, each named by its localized "stats_"
        // text.
        Assert.Equal(Enum.GetNames(typeof(Stats)).Select(n => Localization.Instance.GetText("stats_" + n)), stats.Select(r => Text(r.m_statsName)));
        Assert.Equal(Enum.GetNames(typeof(Stats)).Select(n => n == "TotalAttacks" ? "12" : n == "TotalSpins" ? "70" : "0"), stats.Select(r => Text(r.m_statsValue)));

        options.MoveSocialMenuHUD();
        Assert.False(profile.gameObject.activeSelf);
        Assert.True(s.Navigation.pnlMain.gameObject.activeSelf);
    }

    // ---- The news feed --------------------------------------------------------------------------------------------

    // "90 minutes gives 1 H ago and 59 minutes gives 59 min ago." Unseen news opens the feed at the start, which
    // waits for it to close.
    [Fact]
    public void AtTheStartTheNewsOpensWithItsAttackAndTheftRowsNewestFirst()
    {
        // Two news items: an undefended attack on the mascot 90 minutes ago, and a theft of 1500.7
        // coins 59 minutes ago.
        Template["News"] = new JArray(
            News("AttackNews", 90, "Captain Morgan", new JObject { ["BuildingId"] = (int)BuildingType.Mascot, ["Defense"] = false }),
            News("StealNews", 59, "Lady Ann", new JObject { ["Cash"] = 1500.7 }));
        PlayerPrefs.SetString("NewsLastInteraction", DateTime.UtcNow.ToString());
        // The scene starts in steps (Boot, Build, Activate) so the texts and the news popup are in
        // place before start-up reads the news.
        Boot();
        Dictionary<string, string> texts = Get<Dictionary<string, string>>(Localization.Instance, "m_texts");
        // Fixed format strings make the rows predictable: {0} is the sender and {1} the building
        // name or the coin amount.
        texts["news_gotAttacked"] = "{0} attacked your {1}";
        texts["news_gotStolen"] = "{0} stole {1} coins";
        texts["buildings_mascot"] = "mascot";
        MainSceneData s = MainSceneData.Build();
        NewsfeedList news = AddNewsfeed(s);
        s.Activate();

        List<GameObject> rows = Get<List<GameObject>>(news, "m_newsList");
        // Waits until both rows exist and are visible.
        Until(() => rows.Count == 2 && rows.TrueForAll(r => r.activeInHierarchy));
        Assert.True(Get<GameObject>(news, "m_root").activeSelf);
        // Newest first, so 59 minutes comes before 90. 90 minutes shows as whole hours, "1 H", and
        // 1500.7 coins as "1,500", cut and with a separator.
        Assert.Equal(new[] { "59 min ago|Lady Ann stole 1,500 coins", "1 H ago|Captain Morgan attacked your mascot" },
            rows.Select(r => Text(Get<TextMeshProUGUI>(r.GetComponent<NewsHUDHandler>(), "m_timeMsg")) + "|" + Text(Get<TextMeshProUGUI>(r.GetComponent<NewsHUDHandler>(), "m_msg"))));
        // Start-up stays running while the feed is open. Closing it lets start-up finish and
        // clears the touch blocker.
        Assert.True(App.StartupRunning);

        news.Close();
        Until(() => App.StartCompleted && !App.StartupRunning && !s.TouchBlocker.activeSelf);
        Assert.False(Get<GameObject>(news, "m_root").activeSelf);
    }

    // ---- The scene's social objects, wired as the scene wires them --------------------------------------------------

    static void AddFacebookPopup(MainSceneData s)
    {
        // Wire also sets the popups' facebookPopup field, which the tests read through s.Popups.
        FacebookHudHandler fb = MainSceneData.Wire<FacebookHudHandler>(s.Popups, "facebookPopup", s.Popups.gameObject, "FacebookPopup");
        // The three panels are private fields, set by name to child objects of the same names.
        foreach (string panel in new[] { "m_associatePopup", "m_alreadyAssociated", "m_rewardPopup" })
            MainSceneData.Set(fb, panel, MainSceneData.Child(fb.gameObject, panel));
        MainSceneData.Set(fb, "m_picture", Picture(fb.gameObject));
        MainSceneData.Set(fb, "m_stars", Tmp(fb.gameObject, "Stars"));
        // Starts hidden so tests can wait for a button to show it.
        fb.gameObject.SetActive(false);
    }

    // The social popup (its object stays on, m_root shows it) with the gift and invite tabs.
    static void AddSocialPopup(MainSceneData s)
    {
        SocialPopup social = MainSceneData.Wire<SocialPopup>(s.Popups, "socialPopup", s.Popups.gameObject, "SocialPopup");
        // m_root, not the popup's own object, is what shows and hides the popup.
        GameObject root = social.m_root = MainSceneData.Child(social.gameObject, "Root");
        social.m_buttonsAction = MainSceneData.Child(root, "Buttons");
        social.m_giftActions = MainSceneData.Child(root, "GiftActions");
        social.m_inviteActions = MainSceneData.Child(root, "InviteActions");
        social.m_friendToggleButton = Tab<Button>(root, "FriendsTab");
        social.m_inviteToggleButton = Tab<Button>(root, "InviteTab");
        social.m_checkBox = MainSceneData.Add<Toggle>(root, "SelectRandom");
        // Any change of the box calls SelectRandom, which the invite test uses by setting isOn.
        social.m_checkBox.onValueChanged.AddListener(on => social.SelectRandom());
        social.m_spinAnchor = MainSceneData.Child(social.gameObject, "SpinAnchor").transform;
        GameObject effect = social.m_spinEffectPrefab = Prefab("social/SpinEffect");
        ResourceEffect fx = effect.AddComponent<ResourceEffect>();
        fx.m_icon = MainSceneData.Add<Image>(effect, "Icon");
        fx.m_amountText = Tmp(effect, "Amount");
        // One reference for each UserResources value, so the spin effect finds an entry for
        // whatever resource it shows.
        s.References.resourcesReferences = Enum.GetValues(typeof(UserResources)).Cast<UserResources>().Select(r => new ResourceImgColor { resource = r }).ToArray();

        FriendGiftList gifts = social.m_giftFriendList = MainSceneData.Add<FriendGiftList>(root, "Gifts");
        gifts.m_notificationIcon = MainSceneData.Child(gifts.gameObject, "NotificationIcon");
        gifts.m_loading = MainSceneData.Child(gifts.gameObject, "Loading");
        gifts.m_noFriendsPanel = MainSceneData.Child(gifts.gameObject, "NoFriends");
        gifts.friendsScoll = Scroll(gifts.gameObject, "Friends");
        GameObject row = gifts.listItemPrefab = Prefab("social/FriendRow");
        FriendGiftHUDHandler friend = row.AddComponent<FriendGiftHUDHandler>();
        friend.userPicture = Picture(row);
        friend.userName = Tmp(row, "Name");
        friend.actionText = Tmp(row, "Action");
        // The Button sits on the same object as the Image, which serves as its graphic.
        friend.spinButton = MainSceneData.Add<Image>(row, "SpinButton").gameObject.AddComponent<Button>();
        friend.spinEffectAnchor = MainSceneData.Child(row, "SpinAnchor").transform;
        friend.sendSpin = Resources.Load<Sprite>("social/sendSpin");
        friend.receiveSpin = Resources.Load<Sprite>("social/receiveSpin");
        friend.noSpin = Resources.Load<Sprite>("social/noSpin");

        InviteFriendList invites = social.m_inviteFriendList = MainSceneData.Add<InviteFriendList>(root, "Invites");
        GameObject i = invites.gameObject;
        invites.m_loading = MainSceneData.Child(i, "Loading");
        invites.m_pnlInvites = MainSceneData.Child(i, "Invites");
        invites.m_pnlNoInvites = MainSceneData.Child(i, "NoInvites");
        invites.m_inputSearch = MainSceneData.Add<TMP_InputField>(i, "Search");
        invites.friendsScoll = Scroll(invites.m_pnlInvites, "Friends");
        invites.m_inviteAmountText = Tmp(i, "Amount");
        invites.m_inviteSlider = MainSceneData.Add<Slider>(i, "Sent");
        invites.m_previewInviteSlider = MainSceneData.Add<Slider>(i, "Preview");
        invites.m_button = MainSceneData.Add<Button>(i, "Send");
        invites.m_timer = MainSceneData.Add<CountdownTimerRoutineText>(invites.m_pnlNoInvites, "Countdown");
        invites.m_timer.m_text = Tmp(invites.m_timer.gameObject, "Text");
        invites.scrollPool = MainSceneData.Add<UI_VerticalPoolScroll>(invites.m_pnlInvites, "Pool");
        // The pool fills the invite scroll's own content, so pooled rows and the scroll share one
        // parent.
        invites.scrollPool.content = invites.friendsScoll.content;
        GameObject inviteRow = invites.scrollPool.itemPrefab = Prefab("social/InviteRow");
        InviteFriendHUDHandler invite = inviteRow.AddComponent<InviteFriendHUDHandler>();
        invite.m_text = Tmp(inviteRow, "Name");
        invite.m_toggle = MainSceneData.Add<Toggle>(inviteRow, "Toggle");
        // Hidden until OpenInviteTab, or the game's own open, turns it on.
        root.SetActive(false);
    }

    static FriendsLeaderboard AddLeaderboard(MainSceneData s)
    {
        FriendsLeaderboard board = MainSceneData.Add<FriendsLeaderboard>(s.Popups.gameObject, "Leaderboard");
        GameObject g = board.gameObject;
        MainSceneData.Set(board, "m_loading", MainSceneData.Child(g, "Loading"));
        MainSceneData.Set(board, "m_connectedGo", MainSceneData.Child(g, "Connected"));
        MainSceneData.Set(board, "m_itemParent", MainSceneData.Child(g, "Rows").transform);
        board.m_friendToggle = Tab<Toggle>(g, "FriendsTab");
        board.m_globalToggle = Tab<Toggle>(g, "GlobalTab");
        // Each tab toggle carries the component that sets its graphic state, as in the scene.
        board.m_friendToggle.gameObject.AddComponent<SetToggleGraphicState>();
        board.m_globalToggle.gameObject.AddComponent<SetToggleGraphicState>();
        GameObject row = Prefab("leaderboard/Row");
        FriendLeadeboardItem item = row.AddComponent<FriendLeadeboardItem>();
        // Three crowns for the top three ranks; the leaderboard test checks the first and last
        // rows.
        MainSceneData.Set(item, "m_crowns", new[] { MainSceneData.Child(row, "Crown1"), MainSceneData.Child(row, "Crown2"), MainSceneData.Child(row, "Crown3") });
        MainSceneData.Set(item, "m_picture", Picture(row));
        MainSceneData.Set(item, "m_displayName", Tmp(row, "Name"));
        MainSceneData.Set(item, "m_starText", Tmp(row, "Stars"));
        MainSceneData.Set(item, "m_rankNumber", Tmp(row, "Rank"));
        MainSceneData.Set(board, "m_leaderboardItem", row);
        // Starts inactive, as both leaderboard tests assume before opening or filling it.
        g.SetActive(false);
        return board;
    }

    // The side menu's profile panel (hidden until opened) and the main panel it covers.
    static void AddProfile(MainSceneData s)
    {
        MainOptionsHUDHandler options = s.Navigation.mainOptionsHUDHandler;
        SocialMenuHUDManager profile = options.socialPanel = MainSceneData.Add<SocialMenuHUDManager>(options.gameObject, "SocialMenu");
        GameObject p = profile.gameObject;
        profile.m_pictureHud = Picture(p);
        profile.m_displayName = Tmp(p, "Name");
        profile.m_uid = Tmp(p, "Id");
        profile.m_stars = Tmp(p, "Stars");
        profile.m_spins = Tmp(p, "Spins");
        profile.m_coins = Tmp(p, "Coins");
        profile.m_statsScroll = MainSceneData.Child(p, "Stats").transform;
        GameObject row = profile.statsPrefab = Prefab("profile/StatsRow");
        StatsHudHandler stats = row.AddComponent<StatsHudHandler>();
        stats.m_statsName = Tmp(row, "Name");
        stats.m_statsValue = Tmp(row, "Value");
        p.SetActive(false);
    }

    // The news popup: its object stays on and m_root shows it.
    static NewsfeedList AddNewsfeed(MainSceneData s)
    {
        // Uses the scene's existing news popup. Its object is switched on so only m_root shows or
        // hides it.
        NewsfeedList news = s.Popups.newsfeedPopup;
        news.gameObject.SetActive(true);
        GameObject root = MainSceneData.Child(news.gameObject, "Root");
        MainSceneData.Set(news, "m_root", root);
        MainSceneData.Set(news, "m_loading", MainSceneData.Child(root, "Loading"));
        MainSceneData.Set(news, "m_newsScroll", Scroll(root, "News"));
        MainSceneData.Set(news, "m_feedScroll", Scroll(root, "Feed"));
        MainSceneData.Set(news, "m_inviteCard", MainSceneData.Add<NewsInviteItem>(root, "InviteCard"));
        MainSceneData.Set(news, "m_spinsCard", MainSceneData.Child(root, "SpinsCard"));
        MainSceneData.Set(news, "m_newsToggleButton", Tab<Button>(root, "NewsTab"));
        MainSceneData.Set(news, "m_feedToggleButton", Tab<Button>(root, "FeedTab"));
        GameObject row = Prefab("news/NewsRow");
        NewsHUDHandler item = row.AddComponent<NewsHUDHandler>();
        MainSceneData.Set(item, "m_userPicutre", Picture(row));
        MainSceneData.Set(item, "m_msg", Tmp(row, "Message"));
        MainSceneData.Set(item, "m_timeMsg", Tmp(row, "Time"));
        MainSceneData.Set(item, "m_imageIcon", MainSceneData.Add<Image>(row, "Icon"));
        MainSceneData.Set(news, "m_listItemPrefab", row);
        GameObject feed = Prefab("news/FeedRow");
        FeedHUDHandler feedItem = feed.AddComponent<FeedHUDHandler>();
        feedItem.txTitle = Tmp(feed, "Title");
        feedItem.txDate = Tmp(feed, "Date");
        feedItem.txDescription = Tmp(feed, "Description");
        feedItem.imgDescription = MainSceneData.Add<Image>(feed, "Image");
        MainSceneData.Set(news, "m_feedItemPrefab", feed);
        // Hidden until start-up opens the feed for unseen news.
        root.SetActive(false);
        return news;
    }

    // ---- Helpers ----------------------------------------------------------------------------------------------------

    static JObject FriendRecord(double lastTimeSent, bool hasEnergy)
    {
        // A friend record as the server stores it. LastTimeSent is milliseconds since 1970 UTC,
        // and HasEnergy marks a spin waiting to be collected.
        return new JObject
        {
            ["Id"] = Morgan,
            ["LastTimeSent"] = lastTimeSent,
            ["HasEnergy"] = hasEnergy,
            ["SocialInfo"] = new JObject { ["FacebookId"] = "fb-morgan", ["DisplayName"] = "Captain Morgan" }
        };
    }

    // The row FriendGiftList.Open makes for a friend of the server's UpdateFriends answer (whose Facebook ids come
    // from a login): a copy of the row prefab in the list, filled from the friend's record; a gift raises the flag.
    static FriendGiftHUDHandler Row(SocialPopup social, string friendId)
    {
        FriendGiftList list = social.m_giftFriendList;
        // A copy, parented under the scroll content so it sits where the list's own rows go.
        GameObject go = UnityEngine.Object.Instantiate(list.listItemPrefab);
        go.GetComponent<RectTransform>().SetParent(list.friendsScoll.content.transform);
        FriendGiftHUDHandler row = go.GetComponent<FriendGiftHUDHandler>();
        // The friend is parsed from the record's JSON, so later Record edits do not reach a row
        // already built.
        Friend friend = Friend.FromJson(Record["Friends"][friendId].ToString());
        if (friend.HasEnergy)
        {
            // Flag 3 is the one the gift test sees cleared after collecting.
            App.model.InGameplayModel.canNotify[3] = true;
            list.m_notificationIcon.SetActive(true);
        }
        row.FillSocialData(friend);
        // Registered in the list's private friendsHUDList so the list treats it as one of its
        // rows.
        Get<List<FriendGiftHUDHandler>>(list, "friendsHUDList").Add(row);
        return row;
    }

    // The invite tab, opened as SocialPopup.OpenOnInviteSocial does once logged in.
    static void OpenInviteTab(SocialPopup social)
    {
        // The root must be on before ShowInviteList, or the tab's objects would stay hidden.
        social.m_root.SetActive(true);
        social.ShowInviteList();
    }

    // What the invite list keeps from an earlier load with a login (CheckInvitableFriends): today's count, the
    // countdown's end (the server's next midnight) and the invitable friends.
    static void Loaded(InviteFriendList invites, int sent, int friends)
    {
        MainSceneData.Set(invites, "sent", sent);
        // The countdown ends at the next UTC midnight, which the daily-goal test compares its
        // timer against.
        MainSceneData.Set(invites, "m_endTime", DateTime.UtcNow.Date.AddDays(1));
        // Friends fb1 to fbN with display names "Friend 1" to "Friend N", listed in that order, so
        // selection by index can be checked.
        MainSceneData.Set(invites, "m_facebokFriends", Enumerable.Range(1, friends).Select(n => new FacebookPlugin.UserInfo { facebookId = "fb" + n, displayName = "Friend " + n }).ToList());
    }

    static JObject News(string type, int minutesAgo, string sender, JObject fields)
    {
        fields["type"] = type;
        // An empty UserId and FacebookId leave nothing to resolve through a login.
        fields["UserId"] = string.Empty;
        fields["SenderId"] = Morgan;
        fields["SenderSocialInfo"] = new JObject { ["FacebookId"] = string.Empty, ["DisplayName"] = sender };
        // The date is in milliseconds since 1970, minutesAgo before now, so the row's age text
        // follows from minutesAgo.
        fields["Date"] = DBUtils.MillisecondsFrom1970(DateTime.UtcNow.AddMinutes(-minutesAgo));
        return fields;
    }

    // "rank name stars" of each row shown.
    static string[] Shown(List<FriendLeadeboardItem> rows)
    {
        // Only active rows count, since rows reused from an earlier fill may remain hidden.
        return rows.Where(r => r.gameObject.activeSelf).Select(r => Text(Get<TextMeshProUGUI>(r, "m_rankNumber")) + " " + Text(Get<TextMeshProUGUI>(r, "m_displayName")) + " " + Text(Get<TextMeshProUGUI>(r, "m_starText"))).ToArray();
    }

    // A prefab (outside the scene) with a RectTransform, as the list code places its copies.
    static GameObject Prefab(string path)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        // A RectTransform is added because Row and the lists place copies through
        // GetComponent<RectTransform>.
        prefab.AddComponent<RectTransform>();
        return prefab;
    }

    static UserPictureHUD Picture(GameObject parent)
    {
        UserPictureHUD picture = MainSceneData.Add<UserPictureHUD>(parent, "Picture");
        // The picture's Image sits on the same object as the UserPictureHUD.
        picture.userPicture = picture.gameObject.AddComponent<Image>();
        return picture;
    }

    static TextMeshProUGUI Tmp(GameObject parent, string name)
    {
        return MainSceneData.Add<TextMeshProUGUI>(parent, name);
    }

    static T Tab<T>(GameObject parent, string name) where T : Selectable
    {
        T tab = MainSceneData.Add<T>(parent, name);
        // Each tab also gets an Animator, as the scene's tabs have one.
        tab.gameObject.AddComponent<Animator>();
        return tab;
    }

    static ScrollRect Scroll(GameObject parent, string name)
    {
        ScrollRect scroll = MainSceneData.Add<ScrollRect>(parent, name);
        // ScrollRect.content must be a RectTransform; rows added to the list are parented to this
        // child.
        scroll.content = MainSceneData.Child(scroll.gameObject, "Content").AddComponent<RectTransform>();
        return scroll;
    }
}
