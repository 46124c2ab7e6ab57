/*
 * Turns player and game records, fetched as GameSparks GSData or as JSON strings, into plain C#
 * objects with typed fields. DBUtils converts between DateTime and milliseconds since 1970, and it
 * expands whole GSData objects into enum-keyed dictionaries or lists by passing each nested
 * entry's JSON to the matching class's FromJson. Every FromJson follows one pattern: it builds an
 * instance with constructor defaults and returns it unchanged when the string is null or empty.
 * Otherwise it parses the string and overwrites fields only for keys that JMng._JMng.HasField
 * reports as present. Nested objects such as SocialInfo, PetQuest and ItemPurchased are parsed by
 * sending their sub-JSON back through their own FromJson.
 */
using UnityEngine;
using System;
using System.Linq;
using GameSparks.Core;
using System.Collections.Generic;

namespace DBData
{
    /// <summary>
    /// Static conversion helpers shared by the data classes below; they hold no state, so call
    /// order does not matter.
    /// </summary>
    public class DBUtils
    {
        /// <summary>
        /// Returns the MillisecondsFrom1970 for a DateTime
        /// </summary>
        public static double MillisecondsFrom1970(DateTime dateTime)
        {
            DateTime epoch = new DateTime();
            epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            // The subtraction keeps fractional seconds, so one second after the 1970 epoch gives
            // 1000, half a second gives 500, and a moment before 1970 gives a negative value;
            // DateTimeFromMilliseconds reverses this.
            return (dateTime - epoch).TotalSeconds * 1000;
        }

        /// <summary>
        /// Adds the value to midnight of 1970-01-01, so 0 gives the epoch itself and 86400000 gives
        /// the epoch plus one day; no DateTimeKind is passed, so the result's Kind is unspecified.
        /// </summary>
        public static DateTime DateTimeFromMilliseconds(double milliseconds)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            return epoch.AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// Returns a dictionary with one entry for each UserResources member, preset to 0 so
        /// callers can index any member without a missing-key check, then overwrites entries whose
        /// member names appear as keys in data; a null data returns the all-zero dictionary.
        /// </summary>
        public static Dictionary<UserResources, double> UserResourcesFromGSData(GSData data)
        {
            Dictionary<UserResources, double> userResources = new Dictionary<UserResources, double>();
            // Enum.GetValues lists every member, so the dictionary's key set is fixed by the enum
            // rather than by the data.
            foreach (UserResources value in Enum.GetValues(typeof(UserResources)))
            {
                userResources.Add(value, 0);
            }

            if (data != null)
            {
                foreach (var key in data.BaseData.Keys)
                {
                    // Enum.IsDefined with a string matches member names exactly, so a key that
                    // differs only in letter case, or that names no member, is skipped.
                    if (Enum.IsDefined(typeof(UserResources), key))
                    {
                        UserResources resource = (UserResources)Enum.Parse(typeof(UserResources), key);
                        // GetDouble yields a nullable double, and .Value throws
                        // InvalidOperationException when it is null, so one unreadable value stops
                        // the whole conversion instead of leaving that entry at 0.
                        userResources[resource] = (data.GetDouble(key).Value);
                    }
                }
            }

            return userResources;
        }

        /// <summary>
        /// Uses the same preset-then-overwrite scheme as UserResourcesFromGSData, keyed by Stats:
        /// every Stats member is present, holding 0 unless data has a numeric value under that
        /// member's exact name.
        /// </summary>
        public static Dictionary<Stats, double> StatsFromGSData(GSData data)
        {
            Dictionary<Stats, double> stats = new Dictionary<Stats, double>();
            foreach (Stats value in Enum.GetValues(typeof(Stats)))
            {
                stats.Add(value, 0);
            }
            if (data != null)
            {
                foreach (var key in data.BaseData.Keys)
                {
                    if (Enum.IsDefined(typeof(Stats), key))
                    {
                        Stats stat = (Stats)Enum.Parse(typeof(Stats), key);
                        stats[stat] = data.GetDouble(key).Value;
                    }
                }
            }

            return stats;
        }

        /// <summary>
        /// Walks AdsResource in declaration order and adds an AdsInfo only for members whose name
        /// is a key in gsData, so the list can be shorter than the enum or empty; unlike the two
        /// dictionary builders, absent resources get no default entry.
        /// </summary>
        public static List<AdsInfo> AdsInfoFromGSData(GSData gsData)
        {
            List<AdsInfo> adsInfoList = new List<AdsInfo>();
            foreach (var adsResource in Enum.GetValues(typeof(AdsResource)).Cast<AdsResource>())
            {
                if (gsData.ContainsKey(adsResource.ToString()))
                {
                    string jsonData = gsData.GetGSData(adsResource.ToString()).JSON;
                    // The nested GSData is turned into JSON text and parsed again, and its
                    // Resource field comes from that JSON, not from the key it was found under; a
                    // nested object without Resource yields AdsResource.None.
                    adsInfoList.Add(AdsInfo.FromJson(jsonData));
                }
            }

            return adsInfoList;
        }

        /// <summary>
        /// Returns one Pet for every PetType member except None, in enum order, whether or not
        /// gsData has an entry for it, so the list length depends only on the enum.
        /// </summary>
        public static List<Pet> PetsFromGSData(GSData gsData)
        {
            List<Pet> petList = new List<Pet>();
            foreach (var petType in Enum.GetValues(typeof(PetType)).Cast<PetType>())
            {
                // None is skipped, so no Pet of that type comes from this loop even when gsData
                // holds a key with that name.
                if (petType == PetType.None) continue;
                string jsonData = string.Empty;
                if (gsData.ContainsKey(petType.ToString()))
                {
                    jsonData = gsData.GetGSData(petType.ToString()).JSON;
                }
                // A missing entry leaves jsonData empty, and Pet.FromJson then returns a Pet of
                // the loop's type with Level, Outfit and ChestLevel at 0; a PetType field inside
                // the JSON replaces the loop's type.
                petList.Add(Pet.FromJson(petType, jsonData));
            }

            return petList;
        }
    }

    /// <summary>
    /// A time-limited offer read from JSON; both dates are stored in the data as milliseconds since
    /// 1970.
    /// </summary>
    public class Promotion
    {
        public DateTime StartDate;
        public DateTime EndDate;
        public string Image;
        public string Title;
        public string Description;
        public string OfferID;
        public string Version;
        public bool ShowTimer;

        public Promotion()
        {
            this.StartDate = new DateTime();
            this.EndDate = new DateTime();
            this.Image = string.Empty;
            this.Title = string.Empty;
            this.Description = string.Empty;
            this.OfferID = string.Empty;
            this.ShowTimer = false;
        }

        public static Promotion FromJson(string json)
        {
            var promotion = new Promotion();
            // Null or empty input returns the defaults: empty strings, DateTime.MinValue (the
            // value of new DateTime()) for both dates, and ShowTimer false.
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("StartDate", obj))
                {
                    // The stored number goes through DateTimeFromMilliseconds, so a StartDate of
                    // 3600000 becomes one hour after the 1970 epoch.
                    promotion.StartDate = DBUtils.DateTimeFromMilliseconds(JMng._JMng.GetDoubleField("StartDate", obj));
                }
                if (JMng._JMng.HasField("EndDate", obj))
                {
                    promotion.EndDate = DBUtils.DateTimeFromMilliseconds(JMng._JMng.GetDoubleField("EndDate", obj));
                }
                if (JMng._JMng.HasField("Image", obj))
                {
                    promotion.Image = JMng._JMng.GetStringField("Image", obj);
                }
                if (JMng._JMng.HasField("Title", obj))
                {
                    promotion.Title = JMng._JMng.GetStringField("Title", obj);
                }
                if (JMng._JMng.HasField("OfferID", obj))
                {
                    promotion.OfferID = JMng._JMng.GetStringField("OfferID", obj);
                }
                if (JMng._JMng.HasField("Description", obj))
                {
                    promotion.Description = JMng._JMng.GetStringField("Description", obj);
                }

                if (JMng._JMng.HasField("ShowTimer", obj))
                {
                    promotion.ShowTimer = JMng._JMng.GetBoolField("ShowTimer", obj);
                }
            }
            return promotion;
        }
    }

    /// <summary>
    /// A finished island with a worker count and a list of strings; FriendsWorkers starts as an
    /// empty list rather than null, so callers can iterate it without a check.
    /// </summary>
    public class CompletedIsland
    {
        public int Id;
        public int Workers;
        public List<string> FriendsWorkers;
        public CompletedIsland()
        {
            this.Id = 0;
            this.Workers = 0;
            this.FriendsWorkers = new List<string>();
        }

        public static CompletedIsland FromJson(string json)
        {
            var island = new CompletedIsland();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json);
                if (JMng._JMng.HasField("Id", obj))
                {
                    island.Id = JMng._JMng.GetIntField("Id", obj);
                }
                if (JMng._JMng.HasField("Workers", obj))
                {
                    island.Workers = JMng._JMng.GetIntField("Workers", obj);
                }
                if (JMng._JMng.HasField("FriendsWorkers", obj))
                {
                    // The JSON list replaces the empty default wholesale rather than being
                    // appended to it.
                    island.FriendsWorkers = JMng._JMng.GetStringList("FriendsWorkers", obj);
                }
            }
            return island;
        }
    }

    /// <summary>
    /// An island in progress, stored as parallel lists in which Buildings[i] and Damaged[i]
    /// describe the same slot. A new instance has five slots, each -1 and undamaged, and Secret is
    /// empty.
    /// </summary>
    public class ActiveIsland
    {
        public int Id;
        public List<int> Buildings;
        public List<bool> Damaged;
        public List<int> Secret;
        public ActiveIsland()
        {
            this.Id = 0;
            this.Buildings = new List<int>() { -1, -1, -1, -1, -1 };
            this.Damaged = new List<bool>() { false, false, false, false, false };
            this.Secret = new List<int>() { };
        }

        /// <summary>
        /// Copies slot i of island.BuildingBases into slot i of the five preset lists by index, and
        /// slots beyond BuildingBases.Count keep -1 and false; because the lists are indexed rather
        /// than appended to, a sixth building base throws ArgumentOutOfRangeException.
        /// </summary>
        public static ActiveIsland FromBuildingBase(Island island)
        {
            ActiveIsland activeIsland = new ActiveIsland();
            activeIsland.Id = island.IslandNumber;
            for (int i = 0; i < island.BuildingBases.Count; i++)
            {
                activeIsland.Buildings[i] = island.BuildingBases[i].CurrentActiveBuildingNumber;
                activeIsland.Damaged[i] = island.BuildingBases[i].IsDamaged;
            }

            return activeIsland;
        }

        public static ActiveIsland FromJson(string json)
        {
            var island = new ActiveIsland();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = new JSONObject(json);
                if (JMng._JMng.HasField("Id", obj))
                {
                    island.Id = JMng._JMng.GetIntField("Id", obj);
                }
                if (JMng._JMng.HasField("Buildings", obj))
                {
                    // A JSON list replaces the five-slot default wholesale, so after parsing,
                    // Buildings and Damaged have whatever lengths the JSON gave, not necessarily
                    // five.
                    island.Buildings = JMng._JMng.GetIntList("Buildings", obj);
                }
                if (JMng._JMng.HasField("Damaged", obj))
                {
                    island.Damaged = JMng._JMng.GetBoolList("Damaged", obj);
                }
                if (JMng._JMng.HasField("Secret", obj))
                {
                    island.Secret = JMng._JMng.GetIntList("Secret", obj);
                }
            }
            return island;
        }

        /// <summary>
        /// True as soon as any slot holds a number above -1, so {-1, 3, -1, -1, -1} gives true,
        /// while all -1 or an empty list gives false; Damaged is not looked at.
        /// </summary>
        public bool HasBuildings
        {
            get
            {
                bool hasBuildings = false;
                foreach (var buildingNumber in Buildings)
                {
                    if(buildingNumber > -1)
                    {
                        hasBuildings = true;
                        break;
                    }
                }

                return hasBuildings;
            }
        }
    }

    /// <summary>
    /// A friend entry whose LastTimeSent stays a raw double from the JSON, with no DateTime
    /// conversion in this class.
    /// </summary>
    public class Friend
    {
        public string Id;
        public double LastTimeSent;
        public bool HasEnergy;

        public SocialInfo SocialInfo;
        public Friend()
        {
            this.Id = string.Empty;
            this.LastTimeSent = 0;
            this.HasEnergy = false;
            // SocialInfo starts with empty strings rather than null, so code can read it for
            // friends whose JSON lacks that field.
            this.SocialInfo = new SocialInfo();
        }

        public static Friend FromJson(string json)
        {
            var friend = new Friend();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = new JSONObject(json);
                if (JMng._JMng.HasField("Id", obj))
                {
                    friend.Id = JMng._JMng.GetStringField("Id", obj);
                }
                if (JMng._JMng.HasField("LastTimeSent", obj))
                {
                    friend.LastTimeSent = JMng._JMng.GetDoubleField("LastTimeSent", obj);
                }
                if (JMng._JMng.HasField("HasEnergy", obj))
                {
                    friend.HasEnergy = JMng._JMng.GetBoolField("HasEnergy", obj);
                }
                if (JMng._JMng.HasField("SocialInfo", obj))
                {
                    // The nested value goes as a string to SocialInfo.FromJson, which parses it
                    // separately and gives empty strings for null or empty input.
                    friend.SocialInfo = SocialInfo.FromJson(JMng._JMng.GetJSONString("SocialInfo", obj));
                }
            }
            return friend;
        }
    }

    /// <summary>
    /// Holds an amount and two timestamps as raw doubles from the JSON; it does no time arithmetic
    /// itself.
    /// </summary>
    public class WorkersBank
    {
        public double Amount;
        public double LastInteraction;
        public double CurrentDate;
        public WorkersBank()
        {
            this.Amount = 0;
            this.LastInteraction = 0;
            this.CurrentDate = 0;
        }

        public static WorkersBank FromJson(string json)
        {
            var workersBank = new WorkersBank();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("Amount", obj))
                {
                    workersBank.Amount = JMng._JMng.GetDoubleField("Amount", obj);
                }
                if (JMng._JMng.HasField("LastInteraction", obj))
                {
                    workersBank.LastInteraction = JMng._JMng.GetDoubleField("LastInteraction", obj);
                }
                if (JMng._JMng.HasField("CurrentDate", obj))
                {
                    workersBank.CurrentDate = JMng._JMng.GetDoubleField("CurrentDate", obj);
                }
            }
            return workersBank;
        }
    }

    public class CashKing
    {
        public string Id;
        public SocialInfo SocialInfo;
        public int Cash;
        public CashKing()
        {
            this.Id = string.Empty;
            this.Cash = 0;
            // SocialInfo.FromJson with an empty string skips parsing and returns a SocialInfo
            // whose fields are both empty, the same as new SocialInfo().
            this.SocialInfo = SocialInfo.FromJson(string.Empty);
        }

        public static CashKing FromJson(string json)
        {
            var cashKing = new CashKing();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("Id", obj))
                {
                    cashKing.Id = JMng._JMng.GetStringField("Id", obj);
                }
                if (JMng._JMng.HasField("Cash", obj))
                {
                    // Cash is read as an int here, while UserResources amounts elsewhere in this
                    // file are doubles.
                    cashKing.Cash = JMng._JMng.GetIntField("Cash", obj);
                }
                if (JMng._JMng.HasField("SocialInfo", obj))
                {
                    cashKing.SocialInfo = SocialInfo.FromJson(JMng._JMng.GetJSONString("SocialInfo", obj));
                }
            }
            return cashKing;
        }
    }

    public class Revenge
    {
        public string Id = string.Empty;
        public SocialInfo SocialInfo;
        public int Exp;
        public int Attacks;
        public int CashStolen;
        public bool MayAttack;
        public bool HasBuildings;
        public double LastInteraction;

        public Revenge()
        {
            this.Id = string.Empty;
            this.Attacks = 0;
            this.CashStolen = 0;
            this.MayAttack = false;
            // Starting from an empty SocialInfo lets the DisplayName block below write into it
            // without a null check.
            this.SocialInfo = SocialInfo.FromJson(string.Empty);
            this.Exp = 0;
            this.HasBuildings = false;
            this.LastInteraction = 0;
        }

        public static Revenge FromJson(string json)
        {
            var revenge = new Revenge();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("Id", obj))
                {
                    revenge.Id = JMng._JMng.GetStringField("Id", obj);
                }
                // FacebookId overwrites Id when present, and DisplayName is stored in SocialInfo.
                // Reordering these blocks changes which value wins.
                if (JMng._JMng.HasField("FacebookId", obj))
                {
                    revenge.Id = JMng._JMng.GetStringField("FacebookId", obj);
                }
                if (JMng._JMng.HasField("DisplayName", obj))
                {
                    revenge.SocialInfo.DisplayName = JMng._JMng.GetStringField("DisplayName", obj);
                }
                if (JMng._JMng.HasField("Attacks", obj))
                {
                    revenge.Attacks = JMng._JMng.GetIntField("Attacks", obj);
                }
                if (JMng._JMng.HasField("CashStolen", obj))
                {
                    revenge.CashStolen = JMng._JMng.GetIntField("CashStolen", obj);
                }
                if (JMng._JMng.HasField("MayAttack", obj))
                {
                    revenge.MayAttack = JMng._JMng.GetBoolField("MayAttack", obj);
                }
                // A nested SocialInfo object replaces the whole SocialInfo instance, so when both
                // are present, the top-level DisplayName read above is discarded.
                if (JMng._JMng.HasField("SocialInfo", obj))
                {
                    revenge.SocialInfo = SocialInfo.FromJson(JMng._JMng.GetJSONString("SocialInfo", obj));
                }
                if (JMng._JMng.HasField("Exp", obj))
                {
                    revenge.Exp = JMng._JMng.GetIntField("Exp", obj);
                }
                if (JMng._JMng.HasField("HasBuildings", obj))
                {
                    revenge.HasBuildings = JMng._JMng.GetBoolField("HasBuildings", obj);
                }
                if (JMng._JMng.HasField("LastInteraction", obj))
                {
                    revenge.LastInteraction = JMng._JMng.GetDoubleField("LastInteraction", obj);
                }
            }
            return revenge;
        }
    }

    /// <summary>
    /// Chests defaults to four zero counts and ChestSlots to an empty list; the field initializers
    /// and the constructor set the same values.
    /// </summary>
    public class Treasures
    {
        public double KeySeconds;
        public List<int> Chests = new List<int> { 0, 0, 0, 0 };
        public int MoneySpent;
        public int IndexProgress;
        public double CurDate;
        public double LastInteraction;
        public List<Chest> ChestSlots = new List<Chest>();

        public Treasures()
        {
            this.KeySeconds = 0;
            this.Chests = new List<int> { 0, 0, 0, 0 };
            this.MoneySpent = 0;
            this.IndexProgress = 0;
            this.CurDate = 0;
            this.LastInteraction = 0;
            this.ChestSlots = new List<Chest>();
        }

        public static Treasures FromJson(string json)
        {
            var treasures = new Treasures();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("KeySeconds", obj))
                {
                    treasures.KeySeconds = JMng._JMng.GetDoubleField("KeySeconds", obj);
                }
                if (JMng._JMng.HasField("Chests", obj))
                {
                    // The JSON list replaces the four-entry default, so Chests can have any length
                    // afterwards.
                    treasures.Chests = JMng._JMng.GetIntList("Chests", obj);
                }
                if (JMng._JMng.HasField("MoneySpent", obj))
                {
                    treasures.MoneySpent = JMng._JMng.GetIntField("MoneySpent", obj);
                }
                if (JMng._JMng.HasField("IndexProgress", obj))
                {
                    treasures.IndexProgress = JMng._JMng.GetIntField("IndexProgress", obj);
                }
                if (JMng._JMng.HasField("CurDate", obj))
                {
                    treasures.CurDate = JMng._JMng.GetDoubleField("CurDate", obj);
                }
                if (JMng._JMng.HasField("LastInteraction", obj))
                {
                    treasures.LastInteraction = JMng._JMng.GetDoubleField("LastInteraction", obj);
                }
                if (JMng._JMng.HasField("ChestSlots", obj))
                {
                    treasures.ChestSlots = JMng._JMng.GetStringEnumList<Chest>("ChestSlots", obj);
                }
            }
            return treasures;
        }
    }

    /// <summary>
    /// Language holds a SystemLanguage value cast to int and defaults to the device's system
    /// language, so a player with no stored Language keeps the device setting; Language._id uses
    /// the same int form.
    /// </summary>
    public class PlayerStatus
    {
        public double LastLogin;
        public GameStatus GameStatus;
        public int GameVersion;
        public double Immunity;
        public int Language = (int)Application.systemLanguage;
        public PetType ActivePet;
        public List<InGamePlayTutorial> InGamePlayTutorials = new List<InGamePlayTutorial>();
        public List<SingleTimeChest> SingleTimeChests = new List<SingleTimeChest>();

        public PlayerStatus()
        {
            this.LastLogin = 0;
            // A player with no stored GameStatus or ActivePet starts as NOT_STARTED with Pig as
            // the active pet.
            this.GameStatus = GameStatus.NOT_STARTED;
            this.InGamePlayTutorials = new List<InGamePlayTutorial>();
            this.GameVersion = 0;
            this.Immunity = 0;
            this.Language = (int)Application.systemLanguage;
            this.ActivePet = PetType.Pig;
        }

        public static PlayerStatus FromJson(string json)
        {
            var playerStatus = new PlayerStatus();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("LastLogin", obj))
                {
                    playerStatus.LastLogin = JMng._JMng.GetDoubleField("LastLogin", obj);
                }
                if (JMng._JMng.HasField("GameStatus", obj))
                {
                    // GameStatus is stored as an int and goes through ConvertGameStatus instead of
                    // a direct cast, so small stored numbers are rescaled.
                    playerStatus.GameStatus = ConvertGameStatus(JMng._JMng.GetIntField("GameStatus", obj));
                }
                if (JMng._JMng.HasField("InGamePlayTutorials", obj))
                {
                    playerStatus.InGamePlayTutorials = JMng._JMng.GetEnumList<InGamePlayTutorial>("InGamePlayTutorials", obj);
                }
                if (JMng._JMng.HasField("GameVersion", obj))
                {
                    playerStatus.GameVersion = JMng._JMng.GetIntField("GameVersion", obj);
                }
                if (JMng._JMng.HasField("Immunity", obj))
                {
                    playerStatus.Immunity = JMng._JMng.GetDoubleField("Immunity", obj);
                }
                if (JMng._JMng.HasField("Language", obj))
                {
                    playerStatus.Language = JMng._JMng.GetIntField("Language", obj);
                }
                if (JMng._JMng.HasField("ActivePet", obj))
                {
                    // ActivePet is stored by member name; Enum.Parse throws ArgumentException for
                    // a name that is not a PetType member, and it also accepts a numeric string.
                    playerStatus.ActivePet = (PetType)Enum.Parse(typeof(PetType), JMng._JMng.GetStringField("ActivePet", obj));
                }
                if (JMng._JMng.HasField("SingleTimeChests", obj))
                {
                    playerStatus.SingleTimeChests = JMng._JMng.GetEnumList<SingleTimeChest>("SingleTimeChests", obj);
                }
            }
            return playerStatus;
        }

        /// <summary>
        /// Values below 10000 are multiplied by 100 before the cast, while values from 10000 up are
        /// cast unchanged: 5 gives (GameStatus)500, 123 gives (GameStatus)12300, and 10000 and
        /// 20000 stay as they are. Zero and negative numbers take the first branch, so -2 becomes
        /// (GameStatus)(-200).
        /// </summary>
        public static GameStatus ConvertGameStatus(int intStatus)
        {
            return intStatus / 10000f < 1 ? (GameStatus)(intStatus * 100) : (GameStatus) intStatus;
        }
    }

    public class RouletteInfo
    {
        public int RouletteUpgradeNumber;
        public RouletteType RouletteType;
        public int ConsecutiveSpins;
        public double AmountGoldEarn;

        public RouletteInfo()
        {
            this.RouletteUpgradeNumber = 0;
            // A record without RouletteType keeps RouletteType.Default.
            this.RouletteType = RouletteType.Default;
            this.ConsecutiveSpins = 0;
        }

        public static RouletteInfo FromJson(string json)
        {
            var rouletteInfo = new RouletteInfo();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("RouletteUpgradeNumber", obj))
                {
                    rouletteInfo.RouletteUpgradeNumber = JMng._JMng.GetIntField("RouletteUpgradeNumber", obj);
                }
                if (JMng._JMng.HasField("RouletteType", obj))
                {
                    // RouletteType is stored by name and parsed with Enum.Parse, which throws
                    // ArgumentException for a name that is not a member.
                    rouletteInfo.RouletteType = (RouletteType)Enum.Parse(typeof(RouletteType), JMng._JMng.GetStringField("RouletteType", obj));
                }
                if (JMng._JMng.HasField("ConsecutiveSpins", obj))
                {
                    rouletteInfo.ConsecutiveSpins = JMng._JMng.GetIntField("ConsecutiveSpins", obj);
                }
            }
            return rouletteInfo;
        }
    }

    /// <summary>
    /// Both fields default to empty strings through the optional constructor parameters, so new
    /// SocialInfo() and FromJson with null or empty input give equal results.
    /// </summary>
    public class SocialInfo
    {
        public string FacebookId = string.Empty;
        public string DisplayName = string.Empty;
        public SocialInfo(string facebookId = "", string displayName = "")
        {
            this.FacebookId = facebookId;
            this.DisplayName = displayName;
        }

        public static SocialInfo FromJson(string json)
        {
            var socialInfo = new SocialInfo();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("FacebookId", obj))
                {
                    socialInfo.FacebookId = JMng._JMng.GetStringField("FacebookId", obj);
                }
                if (JMng._JMng.HasField("DisplayName", obj))
                {
                    socialInfo.DisplayName = JMng._JMng.GetStringField("DisplayName", obj);
                }
            }
            return socialInfo;
        }

        /// <summary>
        /// Makes a SocialInfo with an empty FacebookId and a DisplayName of "Guest" followed by a
        /// random integer. The int overload of UnityEngine.Random.Range excludes its upper bound,
        /// so the number runs from 0 to 31220982, giving names such as "Guest4071".
        /// </summary>
        public static SocialInfo FromBot()
        {
            return new SocialInfo
            {
                DisplayName = "Guest" + UnityEngine.Random.Range(0, 31220983)
            };
        }
    }

    /// <summary>
    /// LastInteractionDate is an int read with GetIntField, unlike the double timestamps used by
    /// the other classes in this file.
    /// </summary>
    public class AdsInfo
    {
        public AdsResource Resource;
        public int LastInteractionDate;
        public int WatchedTimes;
        public AdsInfo()
        {
            this.Resource = AdsResource.None;
            this.LastInteractionDate = 0;
            this.WatchedTimes = 0;
        }

        public static AdsInfo FromJson(string json)
        {
            var adsInfo = new AdsInfo();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("Resource", obj))
                {
                    // Resource is stored by name; Enum.Parse throws for an unknown name, and a
                    // record without Resource stays AdsResource.None.
                    adsInfo.Resource = (AdsResource)Enum.Parse(typeof(AdsResource), JMng._JMng.GetStringField("Resource", obj));
                }
                if (JMng._JMng.HasField("LastInteractionDate", obj))
                {
                    adsInfo.LastInteractionDate = JMng._JMng.GetIntField("LastInteractionDate", obj);
                }
                if (JMng._JMng.HasField("WatchedTimes", obj))
                {
                    adsInfo.WatchedTimes = JMng._JMng.GetIntField("WatchedTimes", obj);
                }
            }
            return adsInfo;
        }
    }

    /// <summary>
    /// Invite counters plus a list of accepted entries; FriendsAccepted starts empty and is
    /// replaced wholesale by the JSON list.
    /// </summary>
    public class InviteInfo
    {
        public int AmountInvited;
        public int LastTimeInvited;
        public int TotalAcceptedInvites;
        public int PendingRewards;
        public List<string> FriendsAccepted;

        public InviteInfo()
        {
            this.LastTimeInvited = 0;
            this.AmountInvited = 0;
            this.TotalAcceptedInvites = 0;
            this.PendingRewards = 0;
            this.FriendsAccepted = new List<string>();
        }

        public static InviteInfo FromJson(string json)
        {
            var inviteFriend = new InviteInfo();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("LastTimeInvited", obj))
                {
                    inviteFriend.LastTimeInvited = JMng._JMng.GetIntField("LastTimeInvited", obj);
                }
                if (JMng._JMng.HasField("AmountInvited", obj))
                {
                    inviteFriend.AmountInvited = JMng._JMng.GetIntField("AmountInvited", obj);
                }
                if (JMng._JMng.HasField("TotalAcceptedInvites", obj))
                {
                    inviteFriend.TotalAcceptedInvites = JMng._JMng.GetIntField("TotalAcceptedInvites", obj);
                }
                if (JMng._JMng.HasField("PendingRewards", obj))
                {
                    inviteFriend.PendingRewards = JMng._JMng.GetIntField("PendingRewards", obj);
                }
                if (JMng._JMng.HasField("FriendsAccepted", obj))
                {
                    inviteFriend.FriendsAccepted = JMng._JMng.GetStringList("FriendsAccepted", obj);
                }
            }
            return inviteFriend;
        }
    }

    /// <summary>
    /// Serializable lets Unity and .NET serializers include Pet's public fields; there is no
    /// parameterless constructor, so every Pet is created with a PetType.
    /// </summary>
    [Serializable]
    public class Pet
    {
        public PetType PetType;
        public int Level;
        public int Outfit;
        public int ChestLevel;

        public Pet(PetType petType)
        {
            this.PetType = petType;
            this.Level = 0;
            this.Outfit = 0;
            this.ChestLevel = 0;
        }

        public static Pet FromJson(PetType petType, string json)
        {
            var pet = new Pet(petType);

            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("PetType", obj))
                {
                    pet.PetType = (PetType)Enum.Parse(typeof(PetType), JMng._JMng.GetStringField("PetType", obj));
                }
                if (JMng._JMng.HasField("Level", obj))
                {
                    pet.Level = JMng._JMng.GetIntField("Level", obj);
                }
                if (JMng._JMng.HasField("Outfit", obj))
                {
                    pet.Outfit = JMng._JMng.GetIntField("Outfit", obj);
                }
                if (JMng._JMng.HasField("ChestLevel", obj))
                {
                    pet.ChestLevel = JMng._JMng.GetIntField("ChestLevel", obj);
                }
            }
            return pet;
        }
    }

    /// <summary>
    /// PetQuestList holds a key only for pet types that appear in the JSON, so callers must check
    /// with ContainsKey or TryGetValue before indexing.
    /// </summary>
    public class UserQuests
    {
        public double AdsLastTimeWatched;
        public int AdsAmountWatched;
        public Dictionary<PetType, PetQuest> PetQuestList = new Dictionary<PetType, PetQuest>();

        public UserQuests()
        {
        }

        public static UserQuests FromJson(string json)
        {
            var userQuest = new UserQuests();
            if (!String.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                // Starting with an empty dictionary means the loop below runs zero times when
                // PetQuestList is absent.
                var petQuestList = new Dictionary<string, JSONObject>();
                if (JMng._JMng.HasField("PetQuestList", obj))
                {
                    petQuestList = JMng._JMng.GetDicionaryOfJSONObject("PetQuestList", obj);
                }

                // Only keys that are exact PetType member names are kept, and other keys are
                // dropped; the keys come from a dictionary and each names at most one member, so
                // Add cannot meet a duplicate.
                foreach (var key in petQuestList.Keys)
                {
                    if (Enum.IsDefined(typeof(PetType), key))
                    {
                        // Each nested JSONObject is turned back into text and parsed again by
                        // PetQuest.FromJson.
                        var petQuest = PetQuest.FromJson(petQuestList[key].ToString());
                        userQuest.PetQuestList.Add((PetType)Enum.Parse(typeof(PetType), key), petQuest);
                    }
                }

                if (JMng._JMng.HasField("AdsLastTimeWatched", obj))
                {
                    userQuest.AdsLastTimeWatched = JMng._JMng.GetDoubleField("AdsLastTimeWatched", obj);
                }

                if (JMng._JMng.HasField("AdsAmountWatched", obj))
                {
                    userQuest.AdsAmountWatched = JMng._JMng.GetIntField("AdsAmountWatched", obj);
                }
            }
            return userQuest;
        }
    }

    /// <summary>
    /// The constructor sets nothing, so a quest parsed without Id keeps a null Id and Difficulty
    /// keeps the enum's zero value, unlike GetEmptyQuest, which sets Id to an empty string.
    /// </summary>
    public class PetQuest
    {
        public string Id;
        public QuestDifficulty Difficulty;
        public int Progression;
        public double ReloadTimer;

        public PetQuest()
        {
        }

        public static PetQuest FromJson(string json)
        {
            var petQuest = new PetQuest();
            if (!String.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("Id", obj))
                {
                    petQuest.Id = JMng._JMng.GetStringField("Id", obj);
                }

                if (JMng._JMng.HasField("Difficulty", obj))
                {
                    // Difficulty is stored as an int and cast without a range check, so a number
                    // that matches no QuestDifficulty member stays as that raw value.
                    petQuest.Difficulty = (QuestDifficulty)JMng._JMng.GetIntField("Difficulty", obj);
                }

                if (JMng._JMng.HasField("Progression", obj))
                {
                    petQuest.Progression = JMng._JMng.GetIntField("Progression", obj);
                }
                if (JMng._JMng.HasField("ReloadTimer", obj))
                {
                    petQuest.ReloadTimer = JMng._JMng.GetDoubleField("ReloadTimer", obj);
                }
            }
            return petQuest;
        }

        /// <summary>
        /// Builds a blank quest at Easy difficulty with zero progress and a ReloadTimer of four
        /// hours in seconds: 4 × 3600 = 14400.
        /// </summary>
        public static PetQuest GetEmptyQuest()
        {
            return new PetQuest
            {
                Id = string.Empty,
                Difficulty = QuestDifficulty.Easy,
                Progression = 0,
                ReloadTimer = new TimeSpan(4, 0, 0).TotalSeconds
            };
        }
    }

    /// <summary>
    /// Purchases are keyed by the JSON's own key strings, with no filtering against any enum.
    /// </summary>
    public class PurchasesInfo
    {
        public Dictionary<string, ItemPurchased> ItemsPurchased = new Dictionary<string, ItemPurchased>();
        public PurchasesInfo()
        {
        }

        public static PurchasesInfo FromJson(string json)
        {
            var purchaseInfo = new PurchasesInfo();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);

                // A fresh dictionary replaces the initializer's dictionary whenever JSON is given;
                // when ItemsPurchased is absent, it stays empty.
                purchaseInfo.ItemsPurchased = new Dictionary<string, ItemPurchased>();
                var itemsPurchased = new Dictionary<string, JSONObject>();
                if (JMng._JMng.HasField("ItemsPurchased", obj))
                {
                    itemsPurchased = JMng._JMng.GetDicionaryOfJSONObject("ItemsPurchased", obj);
                }

                foreach (var item in itemsPurchased.Keys)
                {
                    // Each nested object is turned back into text and parsed by
                    // ItemPurchased.FromJson, which leaves absent fields at 0.
                    var itemPurchased = ItemPurchased.FromJson(itemsPurchased[item].ToString());
                    purchaseInfo.ItemsPurchased.Add(item, itemPurchased);
                }
            }
            return purchaseInfo;
        }
    }

    public class ItemPurchased
    {
        public int CurrentIndex;
        public int AmountPurchased;
        public double TimePurchased;

        public ItemPurchased()
        {
        }

        public static ItemPurchased FromJson(string json)
        {
            var itemPurchased = new ItemPurchased();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("CurrentIndex", obj))
                {
                    itemPurchased.CurrentIndex = JMng._JMng.GetIntField("CurrentIndex", obj);
                }

                if (JMng._JMng.HasField("AmountPurchased", obj))
                {
                    itemPurchased.AmountPurchased = JMng._JMng.GetIntField("AmountPurchased", obj);
                }

                if (JMng._JMng.HasField("TimePurchased", obj))
                {
                    itemPurchased.TimePurchased = JMng._JMng.GetDoubleField("TimePurchased", obj);
                }
            }

            return itemPurchased;
        }

        /// <summary>
        /// Records a first purchase with CurrentIndex 0 and AmountPurchased 1, leaving
        /// TimePurchased at 0.
        /// </summary>
        public static ItemPurchased FromBundle(ShopData.BundleItem bundleItem)
        {
            return new ItemPurchased
            {
                CurrentIndex = 0,
                AmountPurchased = 1,
            };
        }
    }

    /// <summary>
    /// Groups a target's id, cash, island and social details; the constructor stores the
    /// ActiveIsland and SocialInfo references as given, so later changes through those references
    /// show up here.
    /// </summary>
    public class StealIsland
    {
        public string Id = string.Empty;
        public bool i;
        public bool IsCashKing = false;
        public int Cash;
        public ActiveIsland Island;
        public SocialInfo SocialInfo;
        public StealIsland(string id, bool isCashKing, int cash, ActiveIsland island, SocialInfo socialInfo)
        {
            this.Id = id;
            this.IsCashKing = isCashKing;
            this.Cash = cash;
            this.Island = island;
            this.SocialInfo = socialInfo;
        }
    }

    /// <summary>
    /// The resources dictionary is stored by reference, so the caller's later changes show up here;
    /// a dictionary built by UserResourcesFromGSData has a key for every UserResources member.
    /// </summary>
    public class AttackFriend
    {
        public string Id = string.Empty;
        public Dictionary<UserResources, double> UserResources;
        public ActiveIsland Island;
        public SocialInfo SocialInfo;

        public AttackFriend(string id, Dictionary<UserResources, double> resources, ActiveIsland island, SocialInfo socialInfo)
        {
            this.Id = id;
            this.UserResources = resources;
            this.Island = island;
            this.SocialInfo = socialInfo;
        }
    }

    /// <summary>
    /// _id uses the same int form of SystemLanguage as PlayerStatus.Language and defaults to
    /// SystemLanguage.Unknown; Texts starts empty and is replaced by the parsed string dictionary.
    /// </summary>
    public class Language
    {
        public int _id;
        public string Name;
        public bool IsAvailable;
        public Dictionary<string, string> Texts;

        public Language()
        {
            _id = (int)SystemLanguage.Unknown;
            Name = string.Empty;
            IsAvailable = false;
            Texts = new Dictionary<string, string>();
        }

        public static Language FromJson(string json)
        {
            var language = new Language();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("_id", obj))
                {
                    language._id = JMng._JMng.GetIntField("_id", obj);
                }
                if (JMng._JMng.HasField("Name", obj))
                {
                    language.Name = JMng._JMng.GetStringField("Name", obj);
                }
                if (JMng._JMng.HasField("IsAvailable", obj))
                {
                    language.IsAvailable = JMng._JMng.GetBoolField("IsAvailable", obj);
                }
                if (JMng._JMng.HasField("Texts", obj))
                {
                    language.Texts = JMng._JMng.GetDictionaryOfString("Texts", obj);
                }
            }
            return language;
        }
    }

    /// <summary>
    /// A StarterPack flag plus two raw double timestamps; ServerTime is copied from the JSON as is
    /// and not compared with anything in this class.
    /// </summary>
    public class DailyOffers
    {
        public bool StarterPack;
        public double LastTimeDailyRewardBought;
        public double ServerTime;

        public DailyOffers()
        {
            this.StarterPack = false;
            this.LastTimeDailyRewardBought = 0;
            this.ServerTime = 0;
        }

        public static DailyOffers FromJson(string json)
        {
            var dailyOffers = new DailyOffers();
            if (!string.IsNullOrEmpty(json))
            {
                var obj = JSONObject.Create(json, -2, false, false);
                if (JMng._JMng.HasField("StarterPack", obj))
                {
                    dailyOffers.StarterPack = JMng._JMng.GetBoolField("StarterPack", obj);
                }
                if (JMng._JMng.HasField("LastTimeDailyRewardBought", obj))
                {
                    dailyOffers.LastTimeDailyRewardBought = JMng._JMng.GetDoubleField("LastTimeDailyRewardBought", obj);
                }
                if (JMng._JMng.HasField("ServerTime", obj))
                {
                    dailyOffers.ServerTime = JMng._JMng.GetDoubleField("ServerTime", obj);
                }
            }
            return dailyOffers;
        }
    }
}
