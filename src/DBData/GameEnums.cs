using DBData;
using UnityEngine;

public enum Scenes
{
    Loading,
    MainScene,
    IntroScene
}
public enum GameStates
{
    Menu,
    Gameplay,
    Paused
}
public enum BottomGameScreens
{
    Roulette,
    Construction,
    Attack,
    Steal
}
public enum UpperGameScreens
{
    Map,
    Workers
}
public enum PopupTypes
{
    Info,
    IAP,
    IAI,
    Bundle
}
public enum BuildingType
{
    Scenery,
    Vehicle,
    Mascot,
    Statue,
    House
}
public enum CardRarity
{
    Common,
    Rare,
    Epic,
    Legendary,
    PetChestCard
}
public enum TokenType
{
    Bronze,
    Silver,
    Gold
}
public enum CurrencyType
{
    Standard,
    Premium
}
/// <summary>
/// The zero value is attack, not empty, so an unset field reads as attack.
/// </summary>
public enum ConditionType
{
    attack,
    buildingHouse,
    buildingMascot,
    buildingScenery,
    buildingStatue,
    buildingVehicle,
    cashKingHit,
    cashKingMiss,
    easySteal,
    facebook,
    powerAttack,
    repair,
    shield,
    steal,
    upgrade,
    wheel,
    worker,
    treasure,
    empty
}
/// <summary>
/// As with ConditionType, an unset value reads as attack, not empty.
/// </summary>
public enum ObjectiveType
{
    attack,
    build,
    coin,
    defend,
    key,
    social,
    spin,
    steal,
    treasure,
    wheel,
    worker,
    empty
}
public enum RouletteBehavior
{
    StopsOnInteraction,
    StopsOnSlice,
    StopsWithDeceleration,
}
public enum RouletteSizeSettings
{
    FixedSize
}
public enum RouletteRotation
{
    Clockwise,
    CounterClockwise
}
public enum RouletteSlicesSettings
{
    FixedSliceAmount,
    RandomRangedSliceAmount,
}
public enum RouletteState
{
    WaitingForSpin,
    Spinnig,
    FinishedSpinning
}
public enum RouletteType
{
    Default,
    PostTutorial,
    ShieldPref,
    CashPref,
    FunPlus
}
public enum CountType
{
    Instant,
    Progressive
}
public enum SliceTypes
{
    SingleColor,
    Image
}
/// <summary>
/// Codes are spaced by thousands: tutorial steps run 10000–18000 and gameplay starts at 20000. Each
/// "2" variant is its base code plus 1, e.g. GAMEPLAY_STEAL 22000 and GAMEPLAY_STEAL2 22001. New
/// members can go in the gaps without renumbering existing codes.
/// </summary>
public enum GameStatus
{
    NOT_STARTED = 0,
    TUTORIAL_START = 10000,
    // Roulette, deck and upper HUD stay hidden up to here (MVCMainScene), so it comes before the step-3 raid.
    FIRST_WORKER = 10500,
    TUTORIAL_STEP1 = 11000,
    TUTORIAL_STEP2 = 12000,
    TUTORIAL_STEP3 = 13000,
    TUTORIAL_STEP4 = 14000,
    TUTORIAL_STEP5 = 15000,
    TUTORIAL_STEP6 = 16000,
    TUTORIAL_STEP7 = 17000,
    TUTORIAL_STEP8 = 18000,
    // 19000-19500: past every tutorial step (whose touches and spins the tutorial drives) and below DEFAULT.
    GAMEPLAY_APPSTART = 19000,
    GAMEPLAY_SPLASH = 19100,
    PLAYER_ON_ISLAND = 19200,
    // The tutorial runs below it (MVCMainScene), so it sits last before DEFAULT.
    PERMANENT_UPGRADES_01 = 19500,
    GAMEPLAY_DEFAULT = 20000,
    // Swipes need DEFAULT <= status <= QUEST and the upper screens QUEST <= status, both in DEFAULT play
    // (ScreenNavigationHandler), so only DEFAULT's own value fits.
    GAMEPLAY_QUEST = GAMEPLAY_DEFAULT,
    GAMEPLAY_ATTACK = 21000,
    GAMEPLAY_ATTACK2 = 21001,
    GAMEPLAY_ATTACK_POWER = 21100,
    GAMEPLAY_ATTACK_POWER2 = 21101,
    GAMEPLAY_STEAL = 22000,
    GAMEPLAY_STEAL2 = 22001,
    GAMEPLAY_STEAL_ONEOFF = 22100,
    GAMEPLAY_STEAL_ONEOFF2 = 22101,
    GAMEPLAY_STEAL_TWOOFF = 22200,
    GAMEPLAY_STEAL_TWOOFF2 = 22201,
    // Upper bound of the steal range (RouletteController.MVCStart), so above STEAL_TWOOFF2 and below ISLAND_COMPLETE.
    GAMEPLAY_BONUS = 22500,
    ISLAND_COMPLETE = 23000,
    // Older names, each the same threshold as the member it is set to:
    InGame = PLAYER_ON_ISLAND, // the same chest-by-spending gate as ShopController.CheckIfWillWinChests
    Roulette = PLAYER_ON_ISLAND, // the same slice-chance refill gate as ShopController (SwitchToSpecialRoulette)
    OnIsland = PLAYER_ON_ISLAND, // the same name
    MapMode = TUTORIAL_STEP8, // the tutorial's steal uses the dummy cash king, later ones the real one
    AttackMode = TUTORIAL_STEP8, // touches come back after the shield effect only past the tutorial, which drives them
    AttackState = GAMEPLAY_ATTACK, // the name only: nothing calls PlayPetSound
    TutorialComplete = PERMANENT_UPGRADES_01 // the end of the tutorial, as in MVCMainScene
}
internal enum WorkersIdleAnimations
{
    lunch_left,
    sleep_right,
    phone,
    lunch_right,
    sleep_left
}
public enum QuestSources
{
    Any,
    Friend,
    Revenge,
    Roulette,
    Attack,
    Steal,
    Facebook,
    Chest,
    Build,
    Repair,
    Statue,
    Vehicle,
    Scenery,
    Mascot,
    House,
    Mystery,
    Treasure,
    Idle,
    Pet,
    PetSelf,
    Shield,
    x2,
    CashKingHit,
    CashKingMiss,
    Purchase,
}
public enum QuestStates
{
    Empty,
    Progress,
    Completed,
    Locked
}
public enum QuestType
{
    EarnResource,
    SpendResource,
    OpenAction,
    EvolveAction,
    DiscardAction,
    SpinAction,
    AttackAction,
    StealAction,
    BuildAction,
    RepairAction,
    InviteAction,
    ClickAction,
    BuyWorkerAction,
}
public enum PetSounds
{
    Giggle,
    StartSteal,
    StartAttack,
    SmallWin,
    BigWin,
    Alert,
    Rope,
    Sleep,
    Unlock,
    LevelUp
}
/// <summary>
/// Empty is 100, outside the 0–4 run. So default(Chest) is Wood, and a loop over 0..4 never yields
/// Empty.
/// </summary>
public enum Chest
{
    Empty = 100,
    Wood = 0,
    Silver = 1,
    Gold = 2,
    Royal = 3,
    Pet = 4
}
namespace DBData
{
    /// <summary>
    /// Base resources take 0–5. Pet tokens start at 100, three per pet in PetType order, with
    /// Bronze/Silver/Gold in TokenType order: 100 + 3 × pet + token. For example, Fox (4) and
    /// Silver (1) give 113, which is PFoxSilver. Card items start at 200.
    /// </summary>
    public enum UserResources
    {
        Exp,
        Cash,
        Spins,
        Shields,
        Keys,
        Gems,

        PPigBronze = 100,
        PPigSilver = 101,
        PPigGold = 102,
        PWolfBronze = 103,
        PWolfSilver = 104,
        PWolfGold = 105,
        PDuckBronze = 106,
        PDuckSilver = 107,
        PDuckGold = 108,
        PElephantBronze = 109,
        PElephantSilver = 110,
        PElephantGold = 111,
        PFoxBronze = 112,
        PFoxSilver = 113,
        PFoxGold = 114,
        PParrotBronze = 115,
        PParrotSilver = 116,
        PParrotGold = 117,

        CRouletteUpgrade = 200,
        CPowerShot = 201,
        CEasySteal = 202,
    }
    public enum AdsResource
    {
        None,
        Spins,
        Keys,
        EasySteal,
        PowerShot,
    }
    /// <summary>
    /// Values follow declaration order from 0, so reordering changes the number behind each stat.
    /// </summary>
    public enum Stats
    {
        TotalAttacks,
        BuildingsDamaged,
        BuildingDestroyed,
        GoldAttacks,
        TotalSteal,
        CaughtCashking,
        MissedCashking,
        GoldSteal,
        AttackReceived,
        AttackDefended,
        BuildingsDamagedMine,
        BuildingDestroyedMine,
        TimesStolen,
        TotalSpins
    }
    public enum InGamePlayTutorial
    {
        IdleScreen,
        TreasureScreen,
        Missions,
        PetRoom,
    }
    public enum SingleTimeChest
    {
        FirstWooden,
        FirstSecret
    }
}

[System.Serializable]
public struct GameObjectArray
{
    public GameObject[] gameObjects;
}
[System.Serializable]
public struct ChestReference
{
    public Chest ChestType;
    public Spine.Unity.SkeletonDataAsset DataAsset;
    public Sprite ChestSprite;
}
[System.Serializable]
public struct RouletteSpinPreset
{
    public string name;
    public AnimationCurve accelerationCurve;
    public float accelerationSpins;
    public float accelerationTimeToFullSpeed;
    public AnimationCurve decelerationCurve;
    public float decelerationSpins;
    public float decelerationTimeToComplete;
}
[System.Serializable]
public struct MissionConditions
{
    public ConditionType ConditionType;
    public GameObject ConditionPrefab;
}
[System.Serializable]
public struct MissionObjectives
{
    public ObjectiveType ObjectiveType;
    public GameObject ObjectivePrefab;
    public string ribbonColorName;
}
[System.Serializable]
public struct CardRarityColor
{
    public CardRarity rarity;
    public Color color;
}
[System.Serializable]
public struct RockPaperScissor
{
    public int Rock;
    public int Paper;
    public int Scissor;
}
[System.Serializable]
public struct SliceAngles
{
    public float startAngle;
    public float endAngle;
    public float middleOfSliceAngle;
    public float totalAngle;
}
[System.Serializable]
public struct SocialIsland
{
    public Island island;
    public SocialInfo social;
    /// <summary>
    /// Skipped by Unity serialization, so a deserialized value holds 0 until it is set at runtime.
    /// </summary>
    [System.NonSerialized]
    public double stars;
}

[System.Serializable]
public struct BundlesImages
{
    public string bundleId;
    public Sprite image;
}
public enum GameplayScreenSection
{
    Upper,
    Lower,
    Treasure,
}
public enum PetType
{
    None = -1,
    Pig,
    Wolf,
    Duck,
    Elephant,
    Fox,
    Parrot
}
