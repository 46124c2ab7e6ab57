/*
 * Drives the main scene through the pet list, the pet screen and the pet missions panel, and
 * checks each UI result against the fake server's stored player record (Record) and the client
 * model. Each test edits the shared new-player template and the server config through Pet, Quest
 * and AddQuest. It then boots with StartMainScene, passing PetRoom or Missions to build the scene
 * objects that feature touches. Those builders rely on Fill, which gives every empty serialized
 * field a child object or an engine component by reflection, and on Prefab, which fills a loaded
 * asset the same way. Assertions wait on asynchronous UI with Until and read private fields
 * through Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The pet room and pet missions. The player record starts from the server's new-player
// template (pets Pig..Parrot at level 0, island 0, 10 gems), changed per test before the boot.
public class PetTests : GameTest
{
    // ---- The pet room ----------------------------------------------------------------------------

    [Fact]
    public void ThePetListOpensThePigAndItsLevelUpButtonLevelsItUpOnTheServer()
    {
        // Pig and Wolf at level 1 are owned; the other four pets stay at level 0 and so are not
        // owned.
        Pet("Pig", 1);
        Pet("Wolf", 1);
        // Seven bronze tokens cover the level-2 price of 5 and leave 2, which the counter later
        // shows against the next price.
        Template["UserResources"]["PPigBronze"] = 7;
        MainSceneData s = StartMainScene(PetRoom);
        // The text table is patched after the boot but before list.Open builds the items, so a
        // locked item's unlock line formats as "Island N".
        Get<Dictionary<string, string>>(Localization.Instance, "m_texts")["pet_unlockedIsland"] = "Island {0}";
        PetListHUDHandler list = s.Popups.petListPopup;
        PetHUDHandler room = s.Popups.petPopup;

        list.Open();
        // Open fills the list over several frames, so the items are read only once the content
        // panel is active.
        Until(() => list.m_pnlContent.activeSelf);
        // Items keep the template's pet order, Pig..Parrot, so index 0 is the Pig and index 4 is
        // the Fox.
        PetListItem pig = Items(list)[0], fox = Items(list)[4];
        Assert.Equal("1", Text(pig.m_petLevel));
        // The Pig's notice is on because its 7 bronze meet the level-2 price of 5.
        Assert.True(pig.m_notificationIcon.activeSelf);
        Assert.Equal("Island 3", Text(fox.m_unlockInfo)); // Pet_Unlock 2, shown + 1
        // A locked pet hides the box that holds its level text, which is the LevelBox parent that
        // PetRoom builds.
        Assert.False(fox.m_petLevel.transform.parent.gameObject.activeSelf);

        pig.OpenPanel();
        Until(() => room.m_levelUpButton.gameObject.activeSelf);
        // The counter reads as tokens held over the bronze price of the next level: 7 against 5.
        Assert.Equal("7/5", Text(Get<TextMeshProUGUI>(room, "m_bronzeTokenText")));

        // Level 2 takes Price[2] = [5, 0, 0] of the 7 bronze tokens.
        room.LevelUpPet();
        // Both the pet screen and the list item must refresh from the server's answer before the
        // record is read.
        Until(() => Text(Get<TextMeshProUGUI>(room, "m_levelText")) == "2" && Text(pig.m_petLevel) == "2");
        Assert.Equal(2, (int)Record["Pets"]["Pig"]["Level"]);
        Assert.Equal(2, (int)Record["UserResources"]["PPigBronze"]);
        // After the level-up, 7 − 5 = 2 tokens are left against the level-3 bronze price of 10.
        Until(() => Text(Get<TextMeshProUGUI>(room, "m_bronzeTokenText")) == "2/10");
        // The client model's Pig agrees with the server record.
        Assert.Equal(2, App.model.UserModel.pets.Find(p => p.PetType == PetType.Pig).Level);
    }

    /// <summary>
    /// Picking another owned pet moves the active pet on the server, in the model and in the list's
    /// badges.
    /// </summary>
    [Fact]
    public void SelectingTheWolfMakesItTheActivePetOnTheServerAndInTheList()
    {
        Pet("Pig", 1);
        Pet("Wolf", 1);
        MainSceneData s = StartMainScene(PetRoom);
        PetListHUDHandler list = s.Popups.petListPopup;
        PetHUDHandler room = s.Popups.petPopup;
        list.Open();
        Until(() => list.m_pnlContent.activeSelf);
        PetListItem[] items = Items(list);
        // The template's active pet is the Pig, so its item starts with the badge.
        Assert.True(items[0].m_equippedBadge.activeSelf);

        // Index 1 is the Wolf, which is owned but not active.
        items[1].OpenPanel();
        Button select = Get<Button>(room, "m_selectButton");
        Until(() => select.gameObject.activeSelf);
        // An owned pet that is not active can be selected, and its button reads "pet_select".
        Assert.True(select.interactable);
        Assert.Equal(Localization.Instance.GetText("pet_select"), Text(Get<TextMeshProUGUI>(room, "m_selectedText")));

        room.SelectPet();
        // The wait covers both the server's stored ActivePet and the list badge, which update at
        // different times.
        Until(() => (string)Record["PlayerStatus"]["ActivePet"] == "Wolf" && items[1].m_equippedBadge.activeSelf);
        Assert.Equal(PetType.Wolf, App.model.UserModel.activePet);
        Assert.False(items[0].m_equippedBadge.activeSelf);
        // Once the Wolf is the active pet, its select button is disabled and its text switches to
        // the selected wording.
        Assert.False(select.interactable);
        Assert.Equal(Localization.Instance.GetText("pet_selected"), Text(Get<TextMeshProUGUI>(room, "m_selectedText")));
    }

    // Unlockable = level 0 and Pet_Unlock[pet] <= island (Pig, Wolf 0; Duck, Elephant 1; Fox, Parrot 2).
    [Fact]
    public void TheStartUnlocksTheLevel0PetsOfTheIslandsReached()
    {
        // Reaching island 1 makes the Duck and the Elephant (Pet_Unlock 1) unlockable, along with
        // the Pig and the Wolf.
        Template["ActiveIsland"]["Id"] = 1;
        // The Pig already owned at level 2 keeps its level; only level-0 pets get raised.
        Pet("Pig", 2);
        StartMainScene(PetRoom);

        // The Elephant is checked last because it is the last pet of island 1 in list order.
        Until(() => (int)Record["Pets"]["Elephant"]["Level"] == 1);
        JObject pets = (JObject)Record["Pets"];
        // Pets at level 0 whose island is reached go to 1; the Fox and the Parrot need island 2
        // and stay at 0.
        Assert.Equal(new[] { 2, 1, 1, 1, 0, 0 }, new[] { "Pig", "Wolf", "Duck", "Elephant", "Fox", "Parrot" }.Select(p => (int)pets[p]["Level"]));
        Assert.Equal(new[] { 2, 1, 1, 1, 0, 0 }, App.model.UserModel.pets.Select(p => p.Level));
    }

    // Upgradable = owned (level > 0), a next level in Price, and all three tokens >= Price[level + 1].
    [Theory]
    [InlineData(2, 10, 5, true)]   // Price[3] = [10, 5, 0], met exactly
    [InlineData(2, 10, 4, false)]  // one silver short
    [InlineData(4, 99, 99, false)] // level 4 is the last of Price's 5 entries
    public void TheUpgradeNoticeAndTheLevelUpButtonNeedEveryTokenOfTheNextPrice(int level, int bronze, int silver, bool upgradable)
    {
        // Only the Wolf's level and tokens vary between cases; the Pig is an owned pet with no
        // tokens set.
        Pet("Pig", 1);
        Pet("Wolf", level);
        Template["UserResources"]["PWolfBronze"] = bronze;
        Template["UserResources"]["PWolfSilver"] = silver;
        // Gold is set high so that only bronze and silver decide each case.
        Template["UserResources"]["PWolfGold"] = 99;
        Template["UserResources"]["PDuckBronze"] = 99; // the Duck (level 0, island 1) is not owned
        MainSceneData s = StartMainScene(PetRoom);
        // The boot raises this upgrade flag only if an owned pet can level up, so the Duck's 99
        // bronze must not count.
        Assert.Equal(upgradable, App.model.InGameplayModel.canNotify[5]);

        PetHUDHandler room = s.Popups.petPopup;
        room.OpenPanel(App.controller.petController.GetPetTypeUserPet(PetType.Wolf));
        // The screen fills in after its loading cover hides, and the button checks wait for that.
        Until(() => !Get<GameObject>(room, "m_topLoading").activeSelf);
        // The level-up and select buttons take turns: exactly one of them shows for an owned pet.
        Assert.Equal(upgradable, room.m_levelUpButton.gameObject.activeSelf);
        Assert.Equal(!upgradable, Get<Button>(room, "m_selectButton").gameObject.activeSelf);
        // The token panel shows only while a next level exists; at level 4 there is none.
        Assert.Equal(level < 4, Get<GameObject>(room, "m_pnlTokens").activeSelf);
    }

    [Fact]
    public void TappingThePetOnTheWheelScreenLaughsAndCountsOneClickPerLaugh()
    {
        Pet("Pig", 1);
        // The Pig's mission counts pet clicks with a target of 5 at every difficulty, as defined
        // just below.
        Quest("Pig", "q_pet_tap");
        AddQuest("q_pet_tap", "{\"Type\":\"ClickAction\",\"Source\":\"Pet\",\"Subtype\":\"Any\",\"CountType\":\"Progressive\",\"Values\":[5,5,5]}");
        MainSceneData s = StartMainScene(Missions);
        PetView pet = App.view.petView;
        // The Missions boot lands on the wheel screen, where the pet is shown.
        Assert.Equal(BottomGameScreens.Roulette, s.Navigation.currentBottomGameScreen);

        // The first tap starts the laugh animation.
        pet.PetReactionButton();
        Assert.Equal("Laugh", pet.petSpine.AnimationName);
        // A second tap during the laugh does not start a new one, so two taps count as one click.
        pet.PetReactionButton();
        Until(() => Progression("Pig") == 1);
        // Ten more frames confirm that no late second click arrives.
        Frames(10);
        Assert.Equal(1, Progression("Pig"));
    }

    // ---- Pet missions ----------------------------------------------------------------------------

    [Fact]
    public void ASpinAdvancesThePigsMissionOnTheServerAndTheMissionsPanelShowsIt()
    {
        // The missions panel button only shows from island 1 on.
        Template["ActiveIsland"]["Id"] = 1;
        Pet("Pig", 1);
        Quest("Pig", "q_spin");
        MainSceneData s = StartMainScene(Missions);

        // The reported amount 3 goes straight into q_spin's progress, because the event matches
        // its SpinAction, Any, "Any" filter.
        App.controller.questController.EventProgress(QuestType.SpinAction, QuestSources.Any, "Any", 3);
        Until(() => Progression("Pig") == 3);

        QuestHUDManager panel = s.Navigation.questHUDManager;
        Assert.True(panel.m_panelButton.activeSelf);
        panel.Open();
        Until(() => Get<Transform>(panel, "m_questItemContent").gameObject.activeSelf);
        PetQuestItem pig = QuestItem(panel, PetType.Pig);
        // The text shows progress over the mission's target: 3 of 10.
        Assert.Equal("3/10", Text(Get<TextMeshProUGUI>(pig, "m_progressText")));
        Assert.True(Get<GameObject>(pig, "m_missionObject").activeSelf);
        // The skip button appears a few frames later, while the mission is still in progress.
        Until(() => Get<Button>(pig, "m_buttonSkip").gameObject.activeSelf);
        // The Fox needs a later island, so its item shows the locked state.
        Assert.True(Get<GameObject>(QuestItem(panel, PetType.Fox), "m_lockedObject").activeSelf);
    }

    [Fact]
    public void ClaimingACompletedMissionEmptiesItAndOpensThePetChest()
    {
        Template["ActiveIsland"]["Id"] = 1;
        // At level 2 the Pig's chest level comes from Pet_Chest_Levels, as the assertion below
        // shows.
        Pet("Pig", 2);
        // A progress of 10 equals q_spin's target, so the mission is already complete at the boot.
        Quest("Pig", "q_spin", 10);
        MainSceneData s = StartMainScene(Missions);
        QuestHUDManager panel = s.Navigation.questHUDManager;
        // The panel's notice shows a claimable mission before the panel is opened.
        Assert.True(Get<GameObject>(panel, "m_notificationIcon").activeSelf);
        panel.Open();
        Until(() => Get<Transform>(panel, "m_questItemContent").gameObject.activeSelf);
        PetQuestItem pig = QuestItem(panel, PetType.Pig);
        Assert.True(Get<GameObject>(pig, "m_buttonClaim").activeSelf);

        // LogOf captures the log written while the claim runs until the chest popup opens.
        string log = LogOf(() => { pig.ClaimChest(); Until(() => s.Popups.chestPopUp.gameObject.activeSelf); });
        Assert.Matches(@"Flurry event Mission \{[^}]*Objective=spin, ID=q_spin, Status=Claim", log); // the claimed mission
        // The chest popup queues the chests it will open, and the first one is the pet chest.
        PetChest chest = (PetChest)Get<List<IChest>>(s.Popups.chestPopUp, "m_chestsToReceive")[0];
        Assert.Equal(PetType.Pig, chest.petType);
        Assert.Equal(1, chest.level); // Pet_Chest_Levels [1,2,3] at level 2
        Assert.False(Get<GameObject>(pig, "m_buttonClaim").activeSelf);
        // The empty mission's 4 h cooldown counts down; no new mission is drawn before it ends.
        Frames(30);
        // The emptied mission keeps an empty Id in the record while its cooldown runs.
        Assert.Equal("", (string)Record["UserQuests"]["PetQuestList"]["Pig"]["Id"]);
        // Four hours less the few seconds already passed formats as 3:59:xx.
        Assert.StartsWith("3:59:", Text(Get<TextMeshProUGUI>(pig, "m_timerText")));
    }

    [Fact]
    public void WithTheVideosUsedUpTheSkipCostsTenGemsAndDrawsAnotherMission()
    {
        Template["ActiveIsland"]["Id"] = 1;
        Template["UserQuests"]["AdsAmountWatched"] = 3; // PetQuestAdsMaxAmount
        Pet("Pig", 1);
        Quest("Pig", "q_spin");
        MainSceneData s = StartMainScene(Missions);
        // With no video skips left, the gem skip is shown in place of the video skip.
        PetQuestItem pig = OpenMissions(s, PetType.Pig);
        Frames(10);
        Assert.True(Get<GameObject>(pig, "m_buttonGems").activeSelf);
        Assert.False(Get<Button>(pig, "m_buttonSkip").gameObject.activeSelf);

        // The template's 10 gems exactly pay for the skip.
        pig.PurchaseNewQuest();
        Until(() => (string)Record["UserQuests"]["PetQuestList"]["Pig"]["Id"] != "q_spin");
        // 10 − 10 leaves no gems.
        Assert.Equal(0, (int)Record["UserResources"]["Gems"]);
        // A gem skip leaves the video count where it was.
        Assert.Equal(3, (int)Record["UserQuests"]["AdsAmountWatched"]);
        // The newly drawn mission starts from zero progress.
        Until(() => Text(Get<TextMeshProUGUI>(pig, "m_progressText")).StartsWith("0/"));
    }

    [Fact]
    public void SkippingWithoutTenGemsKeepsTheMissionAndOpensTheGemStore()
    {
        Template["ActiveIsland"]["Id"] = 1;
        // Nine gems are one short of the skip price.
        Template["UserResources"]["Gems"] = 9;
        Pet("Pig", 1);
        Quest("Pig", "q_spin");
        MainSceneData s = StartMainScene(Missions);
        PetQuestItem pig = OpenMissions(s, PetType.Pig);

        // The purchase is refused and the gem store opens in its place.
        pig.PurchaseNewQuest();
        Until(() => s.Popups.storePopup.gameObject.activeSelf);
        Frames(10);
        // Both the mission and the gem count are left unchanged on the server.
        Assert.Equal("q_spin", (string)Record["UserQuests"]["PetQuestList"]["Pig"]["Id"]);
        Assert.Equal(9, (int)Record["UserResources"]["Gems"]);
    }

    // The draw skips key 0 (the tutorial mission), the last three missions, the active ones and those of later islands.
    // The difficulty is the last Pet_Mission_Levels threshold at or below the level: [1,5,10] at level 5 (or 7) gives 1.
    [Fact]
    public void AVideoSkipDrawsTheOnlyMissionLeftAtThePetsDifficultyAndCountsTheVideo()
    {
        // Island 1 is reached, so missions of island 2 are out of the draw.
        Template["ActiveIsland"]["Id"] = 1;
        // Level 5 meets the second threshold of [1,5,10], so the draw uses difficulty 1.
        Pet("Pig", 5);
        Pet("Wolf", 1);
        Pet("Duck", 1);
        Pet("Elephant", 1);
        // Four active missions, one per owned pet, are all excluded from the draw.
        Quest("Pig", "q_spin");
        Quest("Wolf", "q_repair");
        Quest("Duck", "q_keys");
        Quest("Elephant", "q_open_chest");
        // These three keys hold the recent missions that GetLastQuests reads, oldest first.
        PlayerPrefs.SetString("completed_quest_0", "q_attack");
        PlayerPrefs.SetString("completed_quest_1", "q_steal");
        PlayerPrefs.SetString("completed_quest_2", "q_build");
        // The config edits run inside the scene builder after Missions, so they are in place
        // before the panel draws.
        MainSceneData s = StartMainScene(x =>
        {
            Missions(x);
            JSONObject quests = App.serverJsonManager.GetJSONObject("Pet_Quests");
            // Moving q_worker and q_wheel_coins to island 2 takes them out of an island-1 draw.
            quests.GetField("q_worker").GetField("UnlockIsland").n = 2;
            quests.GetField("q_wheel_coins").GetField("UnlockIsland").n = 2;
            List<JSONObject> levels = App.serverJsonManager.GetJSONObject("Pet_Mission_Levels").GetField("Pig").list;
            // The Pig's thresholds become [1,5,10].
            levels[1].n = 5;
            levels[2].n = 10;
        });
        PetQuestItem pig = OpenMissions(s, PetType.Pig);

        UnityEngine.Random.InitState(1); // its draws meet a recent, an active and a later island's mission first
        pig.VideoSkipQuest();
        Until(() => (string)Record["UserQuests"]["PetQuestList"]["Pig"]["Id"] != "q_spin");
        // After the key-0, recent, active and later-island exclusions, q_double_spins is the only
        // mission left.
        Assert.Equal("q_double_spins", (string)Record["UserQuests"]["PetQuestList"]["Pig"]["Id"]);
        // Difficulty 1 is stored with the mission.
        Assert.Equal(1, (int)Record["UserQuests"]["PetQuestList"]["Pig"]["Difficulty"]);
        // The video skip raises the count from 0 to 1.
        Assert.Equal(1, (int)Record["UserQuests"]["AdsAmountWatched"]);
        // [A,B,C] plus D becomes [B,C,D]
        Assert.Equal(new[] { "q_steal", "q_build", "q_spin" }, App.controller.questController.GetLastQuests());
        // The new mission starts at zero against its difficulty-1 target of 5.
        Until(() => Text(Get<TextMeshProUGUI>(pig, "m_progressText")) == "0/5");
    }

    [Fact]
    public void AnEmptyMissionCountsDownItsCooldownAndThenDrawsANewOne()
    {
        // The reload time is wall-clock time (frames here run faster than the clock), so the test waits for it.
        DateTimeOffset reload = DateTimeOffset.UtcNow.AddSeconds(3);
        Template["ActiveIsland"]["Id"] = 1;
        Pet("Pig", 1);
        // An empty id marks an emptied mission that is waiting out its cooldown.
        Quest("Pig", "");
        // This overrides the day-ahead reload time that Quest set, leaving a three-second wait.
        Template["UserQuests"]["PetQuestList"]["Pig"]["ReloadTimer"] = reload.ToUnixTimeMilliseconds();
        MainSceneData s = StartMainScene(Missions);
        PetQuestItem pig = OpenMissions(s, PetType.Pig);

        Assert.True(Get<GameObject>(pig, "m_coolDownObject").activeSelf);
        Until(() => Text(Get<TextMeshProUGUI>(pig, "m_timerText")) != "");
        // Less than three seconds are left, so the timer reads 0:00:00 to 0:00:02.
        Assert.Matches("^0:00:0[0-2]$", Text(Get<TextMeshProUGUI>(pig, "m_timerText")));
        // While the mission is empty, the title shows the cooldown wording.
        Assert.Equal(Localization.Instance.GetText("m_title_cooldown"), Text(Get<TextMeshProUGUI>(pig, "m_title")));
        Assert.Equal("", (string)Record["UserQuests"]["PetQuestList"]["Pig"]["Id"]);

        // The sleep lasts until the reload time plus 100 ms; Math.Max keeps it non-negative in
        // case the boot took longer than three seconds, because Thread.Sleep rejects negative
        // spans other than infinite.
        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(Math.Max(0, (reload - DateTimeOffset.UtcNow).TotalMilliseconds + 100)));
        // Once the time has passed, the client draws a new mission and stores its id on the
        // server.
        Until(() => (string)Record["UserQuests"]["PetQuestList"]["Pig"]["Id"] != "", 200);
        Until(() => Get<GameObject>(pig, "m_missionObject").activeSelf);
    }

    // Only quests in progress whose pet is owned advance (the Duck is level 0); general ones (Any/"Any") only on Any/"Any"
    // events; PetSelf only the active pet's.
    [Fact]
    public void AnEventAdvancesOnlyTheMissionsItMatches()
    {
        Pet("Pig", 1);
        Pet("Wolf", 1);
        Quest("Pig", "q_spin");
        Quest("Wolf", "q_wheel_coins");
        // The Duck stays at level 0, so its in-progress mission must not move.
        Quest("Duck", "q_double_spins");
        MainSceneData s = StartMainScene(Missions);
        QuestController quests = App.controller.questController;
        // On island 0 the panel button stays hidden, but progress still counts.
        Assert.False(s.Navigation.questHUDManager.m_panelButton.activeSelf); // the panel opens from island 1

        // Gold1 is not "Any", so the Pig's general spin mission ignores this report.
        quests.EventProgress(QuestType.SpinAction, QuestSources.Roulette, "Gold1");
        // A PetSelf report goes only to the active Pig, whose mission counts spins, not cash.
        quests.EventProgress(QuestType.EarnResource, QuestSources.PetSelf, "Cash", 100);
        // A x2 source is not Any, so this report is ignored as well.
        quests.EventProgress(QuestType.SpinAction, QuestSources.x2, "Any");
        // The Wolf's mission counts Roulette cash, so it gains 100.
        quests.EventProgress(QuestType.EarnResource, QuestSources.Roulette, "Cash", 100);
        // Only this Any/"Any" spin report advances the Pig, by one.
        quests.EventProgress(QuestType.SpinAction, QuestSources.Any, "Any");
        Until(() => Progression("Pig") == 1 && Progression("Wolf") == 100);
        // Ten more frames confirm that no report is counted late.
        Frames(10);
        Assert.Equal(new[] { 1, 100, 0 }, new[] { "Pig", "Wolf", "Duck" }.Select(Progression));
    }

    // "With a value of 50 for this difficulty, a report of 49 adds nothing and 50 adds one step."
    [Fact]
    public void AnInstantMissionStepsOnlyOnReportsReachingItsValue()
    {
        Pet("Pig", 1);
        Quest("Pig", "q_big_win");
        // Each step needs a single report of at least 50, and two steps complete the mission.
        AddQuest("q_big_win", "{\"Type\":\"EarnResource\",\"Source\":\"Roulette\",\"Subtype\":\"Cash\",\"CountType\":\"Instant\",\"Values\":[50,50,50],\"Steps\":[2,2,2]}");
        StartMainScene(Missions);
        QuestController quests = App.controller.questController;

        quests.EventProgress(QuestType.EarnResource, QuestSources.Roulette, "Cash", 49);
        Frames(10);
        Assert.Equal(0, Progression("Pig"));
        quests.EventProgress(QuestType.EarnResource, QuestSources.Roulette, "Cash", 50);
        Until(() => Progression("Pig") == 1);
        quests.EventProgress(QuestType.EarnResource, QuestSources.Roulette, "Cash", 50);
        Until(() => Progression("Pig") == 2);
        // The second step reaches Steps[0] = 2, and the mission's state turns to Completed.
        Until(() => App.model.QuestsModel.QuestList.Single().QuestState == QuestStates.Completed);
    }

    // "Clamp so overshooting, for example 120 against a target of 100, is stored as 100."
    [Fact]
    public void AProgressiveMissionIsClampedToItsTargetAndCompletes()
    {
        Pet("Pig", 1);
        // The Pig starts at 8 of q_spin's target of 10.
        Quest("Pig", "q_spin", 8);
        StartMainScene(Missions);

        // 8 + 5 = 13 would overshoot, so the progress stops at 10.
        App.controller.questController.EventProgress(QuestType.SpinAction, QuestSources.Any, "Any", 5);
        Until(() => App.model.QuestsModel.QuestList.Single().QuestState == QuestStates.Completed);
        Assert.Equal(10, Progression("Pig"));
        // Completion lights the notice on the pet quests popup.
        Assert.True(Get<GameObject>(App.hudManager.popUpsHandler.petQuestsPopup, "m_notificationIcon").activeSelf);
    }


    // ---- The record and the config ---------------------------------------------------------------

    static JObject Template { get { return GameSparksServer.NewPlayerTemplate; } }

    /// <summary>
    /// Sets the pet's level in the template; level 0 means the pet is not owned.
    /// </summary>
    static void Pet(string pet, int level) { Template["Pets"][pet]["Level"] = level; }

    /// <summary>
    /// Replaces the pet's mission entry as a whole at difficulty 0; an empty id stands for an
    /// emptied mission.
    /// </summary>
    static void Quest(string pet, string id, int progression = 0)
    {
        // A mission in progress gets a reload time a day ahead: the start shuffles every mission whose time has passed.
        Template["UserQuests"]["PetQuestList"][pet] = new JObject { ["Id"] = id, ["Difficulty"] = 0, ["Progression"] = progression, ["ReloadTimer"] = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds() };
    }

    /// <summary>
    /// Reads the live server record, not the template, so it reflects changes made after the boot.
    /// </summary>
    static int Progression(string pet) { return (int)Record["UserQuests"]["PetQuestList"][pet]["Progression"]; }

    /// <summary>A mission added to the Pet_Quests of the game config that the server hands out at the boot.</summary>
    static void AddQuest(string id, string json)
    {
        // A mission with the same id is overwritten.
        GameSparksServer.Config["Pet_Quests"][id] = JObject.Parse(json);
    }

    // ---- The scene's pet objects -----------------------------------------------------------------

    /// <summary>The pet list, the pet screen and the unlock popup as the scene holds them.</summary>
    static void PetRoom(MainSceneData s)
    {
        // The side menus come first, because the pet list slides them away.
        Navigation(s);
        // The list, the pet screen and the unlock popup are filled by reflection; game-type fields
        // are set by hand below.
        PetListHUDHandler list = Fill(s.Popups.petListPopup);
        PetListItem item = Prefab<PetListItem>("PetListItem");
        // The level text sits inside a LevelBox child, whose active state the Fox check reads.
        item.m_petLevel = MainSceneData.Add<TextMeshProUGUI>(Ui(item.gameObject, "LevelBox"), "Level");
        // The list clones its items from this prefab.
        list.m_petLisItemPrefab = item.gameObject;

        PetHUDHandler room = Fill(s.Popups.petPopup);
        // The pet screen gets two card slots, each with a text and an image.
        MainSceneData.Set(room, "m_cardSlotList", Enumerable.Range(0, 2).Select(i => new PetCardSlot
        {
            cardSlotText = MainSceneData.Add<TextMeshProUGUI>(room.gameObject, "Slot" + i),
            cardSlotImage = MainSceneData.Add<Image>(room.gameObject, "SlotImage" + i)
        }).ToArray());
        // The array has one entry per resource type, with only the resource set.
        s.References.resourcesReferences = Enum.GetValues(typeof(DBData.UserResources)).Cast<DBData.UserResources>().Select(r => new ResourceImgColor { resource = r }).ToArray();

        FeatureUnlockedHUDHandler unlock = Fill(s.Popups.featureUnlockPopup);
        // The unlock popup gets its three content prefabs, each filled like the others.
        unlock.m_petUnlockedPrefab = Prefab<PetUnlockedContent>("PetUnlocked");
        unlock.m_petCardsUnlockedPrefab = Prefab<PetCardsUnlockedContent>("PetCardsUnlocked");
        unlock.m_petChestUnlockedContent = Prefab<PetChestUnlockedContent>("PetChestUnlocked");
    }

    /// <summary>The missions panel with its pet mission item and progress emoji prefabs, and the chest popup.</summary>
    static void Missions(MainSceneData s)
    {
        // The missions panel, the chest popup and the store all slide the side menus, so those are
        // built first.
        Navigation(s);
        QuestHUDManager panel = Fill(s.Navigation.questHUDManager);
        PetQuestItem item = Prefab<PetQuestItem>("PetQuestItem");
        // The item gets an Animator and a TimerRoutine, which are not of the kinds Fill creates.
        item.gameObject.AddComponent<Animator>();
        MainSceneData.Set(item, "m_timer", item.gameObject.AddComponent<TimerRoutine>());
        // Fill gives the gems button only a plain child object, so its Button is added here.
        Get<GameObject>(item, "m_buttonGems").AddComponent<Button>();
        // The panel clones one item per pet from this prefab.
        MainSceneData.Set(panel, "m_questItemPrefab", item.gameObject);
        MissionProgressItem progress = Prefab<MissionProgressItem>("MissionProgressItem");
        progress.gameObject.AddComponent<Animator>();
        MainSceneData.Set(panel, "m_progressPrefab", progress.gameObject);
        Fill(s.Popups.chestPopUp);
        // The store opens when a gem skip cannot be paid.
        StoreHUDHandler store = Fill(s.Popups.storePopup);
        // Each of the store's toggle buttons gets an Animator on its object.
        foreach (string toggle in new[] { "m_dailyToggleButton", "m_itemsToggleButton", "m_gemsToggleButton" })
            Get<Component>(store, toggle).gameObject.AddComponent<Animator>();
        // The store's confirmation popup is a game component, so it is created by hand.
        store.m_confirmationPopup = MainSceneData.Add<StoreConfirmationHUDHandler>(store.gameObject, "Confirmation");
    }

    /// <summary>The side menus that the pet list, the claim and the store slide away.</summary>
    static void Navigation(MainSceneData s)
    {
        // Fill creates both the navigation object and its main options menu.
        Fill(s.Navigation);
        Fill(s.Navigation.mainOptionsHUDHandler);
    }

    /// <summary>
    /// Opens the missions panel, waits for its items, and returns the named pet's item.
    /// </summary>
    static PetQuestItem OpenMissions(MainSceneData s, PetType pet)
    {
        QuestHUDManager panel = s.Navigation.questHUDManager;
        panel.Open();
        Until(() => Get<Transform>(panel, "m_questItemContent").gameObject.activeSelf);
        return QuestItem(panel, pet);
    }

    static PetQuestItem QuestItem(QuestHUDManager panel, PetType pet)
    {
        // The panel keeps one item per pet in a private dictionary.
        return Get<Dictionary<PetType, PetQuestItem>>(panel, "m_questItems")[pet];
    }

    static PetListItem[] Items(PetListHUDHandler list)
    {
        // The items are copied to an array so the indexes stay fixed as the list changes.
        return Get<List<PetListItem>>(list, "m_petList").ToArray();
    }

    /// <summary>
    /// Sets every serialized reference of c that is still empty, as the scene data would: a GameObject field gets a
    /// child object, an engine or library component field a child holding that component (game components are made
    /// where they are needed).
    /// </summary>
    static T Fill<T>(T c) where T : Component
    {
        // The loop walks from the concrete type up to MVCElement or MonoBehaviour; DeclaredOnly
        // reads each level's own fields once, private ones included.
        for (Type t = c.GetType(); t != typeof(MVCElement) && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // A field counts only if Unity serializes it (public or [SerializeField]); the
                // cast uses Unity's == overload, so a destroyed object counts as empty and gets
                // replaced.
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) as UnityEngine.Object != null) continue;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(c, Ui(c.gameObject, f.Name));
                else if (f.FieldType == typeof(Transform) || f.FieldType == typeof(RectTransform))
                    f.SetValue(c, Ui(c.gameObject, f.Name).transform);
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly != typeof(MVCElement).Assembly)
                {
                    // AddComponent<T> is called by reflection because the field type is only known
                    // at run time.
                    object value = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(f.FieldType).Invoke(Ui(c.gameObject, f.Name), null);
                    // A ScrollRect needs a content RectTransform, so one is added as a child.
                    if (value is ScrollRect) ((ScrollRect)value).content = (RectTransform)Ui(((ScrollRect)value).gameObject, "Content").transform;
                    f.SetValue(c, value);
                }
            }
        return c;
    }

    /// <summary>
    /// Each created child gets a RectTransform so UI code can lay it out.
    /// </summary>
    static GameObject Ui(GameObject parent, string name)
    {
        GameObject go = MainSceneData.Child(parent, name);
        go.AddComponent<RectTransform>();
        return go;
    }

    /// <summary>A prefab (a loaded asset, outside the scene) holding a filled T.</summary>
    static T Prefab<T>(string name) where T : Component
    {
        // The components go on the loaded asset itself; clones made from it carry them.
        GameObject prefab = Resources.Load<GameObject>("tests/" + name);
        prefab.AddComponent<RectTransform>();
        return Fill(prefab.AddComponent<T>());
    }
}
