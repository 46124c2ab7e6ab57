// Stand-in for the game's GameSparks back end (its cloud scripts and player database): an in-process server that keeps player records as JSON documents and answers every request on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Api.Messages;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    /// <summary>
    /// The server side of the GameSparks stand-in (GameSparks.Core.GameSparksServer).
    ///
    /// Records: data/players.json, read at first use: {"NewPlayer": {...}, "Players": [{...}, ...]}.
    /// A record holds the ScriptData objects under their protocol names (UserResources, ActiveIsland,
    /// Treasures, WorkersBank, CompletedIsland, PlayerStatus, RouletteInfo, AdsInfo, InviteInfo,
    /// Friends, Pets, Stats, DailyOffers, UserQuests, Analytics, PurchasesInfo, SocialInfo, News,
    /// Revenges) plus "Id", "DeviceId", "CreationDate", "NextSpinEarned" (ms) and "PushRegistration" ({deviceOS, pushId}).
    /// A device id seen for the first time gets a copy of "NewPlayer" with a new id; within a process
    /// the same device id gives the same player. The authenticated player is the session's player;
    /// a LogEventRequest acts on the record named by its "id" attribute, or on the session's player
    /// when it has none (the GetRawFromDB forms).
    ///
    /// Each event key applies what the request says in the plainest way (set, increment, append,
    /// take off the price sent) and answers the ScriptData keys the client reads, always with a
    /// scriptData object. Nothing the client does not send is made up: pet costs come from the game config, no rewards
    /// for invites or gifts, no stats. SetImmunity's duration is the game config's number under the
    /// type sent; SwitchToSpecialRoulette sends no roulette type, so it answers the stored RouletteInfo
    /// as it is. Where the client asks the server to choose, the answer comes from the other records:
    /// the cash king is the richest other player (within min..max for GetCashKing, else the king named
    /// last), kept on the caller's record as CashKing; the steal targets are that cash king and the other players, a
    /// random attack target is one of the other players with a building (seeded random).
    /// GetMetaJson answers data/config.json and
    /// GetLanguages data/languages.json. An unknown event key answers {"eventKey": "INVALID"}.
    ///
    /// Test hooks: Reset() (also run by EngineLoop.OnReset), LocalPlayerId, Record(id) (the live
    /// record), NewPlayerTemplate (the live template for players created afterwards),
    /// FailNext(key, error) and Push(playerId, data).
    /// </summary>
    public static class GameSparksServer
    {
        static JObject s_template;
        static List<JObject> s_players;
        static string s_session;
        static int s_newPlayers;
        static Random s_random = new Random(0);
        static readonly Dictionary<string, Queue<string>> s_failures = new Dictionary<string, Queue<string>>();

        static GameSparksServer()
        {
            UnityEngine.EngineLoop.OnReset += Reset;
        }

        /// <summary>Forgets every record, the session and pending failures; the data file is read again at next use.</summary>
        public static void Reset()
        {
            s_template = null;
            s_players = null;
            s_session = null;
            s_newPlayers = 0;
            // Re-seeding with 0 makes the choice of random attack target in GetAttackTarget repeat
            // the same way after each Reset. The service gives no such repeatable order.
            s_random = new Random(0);
            s_failures.Clear();
            s_promotions = null;
            s_config = null;
        }

        static JArray s_promotions;

        /// <summary>The live list of promotions that GetPromotions answers, read from data/promotions.json.</summary>
        public static JArray Promotions
        {
            get { return s_promotions ?? (s_promotions = (JArray)ReadData("promotions.json")); }
        }

        static JObject s_config;

        /// <summary>The live game config that GetMetaJson answers, read from data/config.json.</summary>
        public static JObject Config
        {
            get { return s_config ?? (s_config = (JObject)ReadData("config.json")); }
        }

        /// <summary>The id of the player the last device authentication gave; null before it or after GS.Reset.</summary>
        public static string LocalPlayerId { get { return s_session; } }

        /// <summary>The player's live record (changes show in later answers), or null.</summary>
        public static JObject Record(string playerId)
        {
            Load();
            return Find(playerId);
        }

        /// <summary>The live "NewPlayer" template; changes apply to players created afterwards.</summary>
        public static JObject NewPlayerTemplate
        {
            get
            {
                Load();
                return s_template;
            }
        }

        /// <summary>
        /// The next request with this event key (LogEventRequest) or request type
        /// ("DeviceAuthenticationRequest", "LeaderboardDataRequest", ...) answers {"error": error}.
        /// </summary>
        public static void FailNext(string eventKeyOrRequestType, string error)
        {
            if (!s_failures.ContainsKey(eventKeyOrRequestType))
                s_failures[eventKeyOrRequestType] = new Queue<string>();
            s_failures[eventKeyOrRequestType].Enqueue(error);
        }

        /// <summary>
        /// Sends a ScriptMessage whose Data is data (the game reads Data.data.{kind, buildingId, name,
        /// amount}) to ScriptMessage.Listener on the next frame, if playerId is the session's player.
        /// </summary>
        public static void Push(string playerId, JObject data)
        {
            JObject copy = (JObject)data.DeepClone();
            UnityEngine.EngineLoop.NextFrame(() =>
            {
                // Only the session's player is connected here. A push for any other player id is
                // dropped when the frame comes, not delivered to that player's device as the
                // service would do.
                if (playerId == s_session && ScriptMessage.Listener != null)
                    ScriptMessage.Listener(new ScriptMessage(new GSData(copy)));
            });
        }

        internal static void EndSession()
        {
            s_session = null;
        }

        internal static void Receive(GSData request, Action<GSData> answer)
        {
            // Unlike the GameSparks SDK, which sends each request over the network to the
            // GameSparks service, this stub deep-copies the request and answers it in-process on
            // the next frame. Because of the copy, changes the caller makes to the request after
            // Send do not reach the answer.
            JObject copy = (JObject)request.m_data.DeepClone();
            UnityEngine.EngineLoop.NextFrame(() => answer(new GSData(Answer(copy))));
        }

        static JObject Answer(JObject request)
        {
            string type = ((string)request["@class"]).TrimStart('.');
            string key = type == "LogEventRequest" ? (string)request["eventKey"] : type;
            string responseType = type == "LogEventRequest" ? "LogEventResponse" : type == "LeaderboardDataRequest" ? "LeaderboardDataResponse" : type == "PushRegistrationRequest" ? "PushRegistrationResponse" : "AuthenticationResponse";
            Queue<string> failures;
            if (key != null && s_failures.TryGetValue(key, out failures) && failures.Count > 0)
                return Error(responseType, "error", failures.Dequeue());

            JObject response;
            Load();
            try
            {
                switch (type)
                {
                    case "DeviceAuthenticationRequest":
                        response = DeviceAuthentication(request);
                        break;
                    // The GameSparks service checks the access token with Facebook and signs the
                    // player in. This stub ignores the token and fails every
                    // FacebookConnectRequest, so a player can only be signed in through
                    // DeviceAuthenticationRequest.
                    case "FacebookConnectRequest":
                        // There is no Facebook here to check a token against.
                        response = Error(responseType, "accessToken", "NOTAUTHORIZED");
                        break;
                    case "PushRegistrationRequest":
                        // The signed-in player's record keeps the device's registration.
                        Find(s_session)["PushRegistration"] = new JObject { ["deviceOS"] = request["deviceOS"], ["pushId"] = request["pushId"] };
                        response = Response(responseType, new JObject());
                        break;
                    case "LeaderboardDataRequest":
                        response = Leaderboard(request);
                        break;
                    case "LogEventRequest":
                        response = LogEvent(key, request);
                        break;
                    default:
                        response = Error(responseType, "@class", "INVALID");
                        break;
                }
            }
            catch (Exception e)
            {
                // As a failing cloud script does.
                response = Error(responseType, "error", e.Message);
            }

            UnityEngine.Debug.Log("Server: " + key + (response["error"] != null ? " answers an error " + response["error"] : ""));

            // The player is known before the answer arrives.
            if (type == "DeviceAuthenticationRequest" && response["error"] == null)
            {
                if (GS.GameSparksAuthenticated != null) GS.GameSparksAuthenticated(s_session);
            }
            return response;
        }

        static JObject DeviceAuthentication(JObject request)
        {
            string deviceId = (string)request["deviceId"];
            if (string.IsNullOrEmpty(deviceId))
                return Error("AuthenticationResponse", "deviceId", "REQUIRED");

            JObject player = s_players.FirstOrDefault(p => (string)p["DeviceId"] == deviceId);
            bool newPlayer = player == null;
            if (newPlayer)
            {
                player = (JObject)s_template.DeepClone();
                player.AddFirst(new JProperty("CreationDate", GSJson.Number(Now())));
                player.AddFirst(new JProperty("DeviceId", deviceId));
                // Ids come from a per-process counter printed as 22 hex digits after the prefix,
                // giving 24 characters. For example, the first new player after a Reset gets "5c"
                // followed by 21 zeros and a 1. Unlike the service's ids, these repeat after
                // Reset, because s_newPlayers goes back to 0.
                player.AddFirst(new JProperty("Id", "5c" + (++s_newPlayers).ToString("x22")));
                s_players.Add(player);
            }
            string id = (string)player["Id"];
            // The server keeps a single session. Authenticating another device switches every
            // later request that carries no "id" to that player, whereas the service keeps one
            // session per connection.
            s_session = id;
            UnityEngine.Debug.Log("Server: device " + deviceId + (newPlayer ? ", a new player's record: " : " signs in as ") + id);

            JObject social = player["SocialInfo"] as JObject ?? new JObject();
            JObject response = Response("AuthenticationResponse", new JObject { ["FacebookId"] = (string)social["FacebookId"] ?? string.Empty });
            response["userId"] = id;
            response["displayName"] = (string)social["DisplayName"] ?? string.Empty;
            response["newPlayer"] = newPlayer;
            return response;
        }

        // "stars" is the players' Exp, highest first.
        static JObject Leaderboard(JObject request)
        {
            if ((string)request["leaderboardShortCode"] != "stars")
                return Error("LeaderboardDataResponse", "leaderboardShortCode", "INVALID");

            JArray data = new JArray();
            int rank = 0;
            foreach (JObject player in s_players.OrderByDescending(p => Num(Obj(p, "UserResources")["Exp"])).Take((int)Num(request["entryCount"])))
            {
                JObject social = player["SocialInfo"] as JObject ?? new JObject();
                data.Add(new JObject
                {
                    ["rank"] = ++rank,
                    ["userId"] = player["Id"],
                    ["userName"] = (string)social["DisplayName"] ?? string.Empty,
                    ["externalIds"] = new JObject { ["FB"] = (string)social["FacebookId"] ?? string.Empty },
                    ["value"] = GSJson.Number(Num(Obj(player, "UserResources")["Exp"]))
                });
            }
            JObject response = Response("LeaderboardDataResponse", new JObject());
            response["leaderboardShortCode"] = "stars";
            response["data"] = data;
            return response;
        }

        static JObject LogEvent(string key, JObject request)
        {
            JObject json = request["json"] as JObject ?? new JObject();
            JObject sd = new JObject();

            // Answers that need no player.
            switch (key)
            {
                case "GetMetaJson":
                    sd["json"] = Config.DeepClone();
                    UnityEngine.Debug.Log("Server: game config with " + ((JObject)sd["json"]).Count + " keys");
                    return Response("LogEventResponse", sd);
                case "GetLanguages":
                    sd["result"] = ReadData("languages.json");
                    return Response("LogEventResponse", sd);
                case "GetBundlesVersion":
                    // There are no asset bundles.
                    sd["json"] = new JObject();
                    return Response("LogEventResponse", sd);
                case "GetNewsFeed":
                    // No feed articles in data/.
                    sd["result"] = new JArray();
                    return Response("LogEventResponse", sd);
                case "GetPromotions":
                    sd["Promotions"] = Promotions.DeepClone();
                    return Response("LogEventResponse", sd);
            }

            string id = (string)request["id"];
            JObject me = Find(string.IsNullOrEmpty(id) ? s_session : id);
            if (me == null)
                return Error("LogEventResponse", "id", "UNKNOWN_PLAYER");
            string myId = (string)me["Id"];
            JObject resources = Obj(me, "UserResources");
            JObject status = Obj(me, "PlayerStatus");
            JObject treasures = Obj(me, "Treasures");
            JObject island = Obj(me, "ActiveIsland");
            double now = Now();

            switch (key)
            {
                case "UpdateUser":
                {
                    // The doc comment: "if it doesn't exist, sets the first most important info".
                    JObject social = me["SocialInfo"] as JObject;
                    if (json["SocialInfo"] is JObject && (social == null || string.IsNullOrEmpty((string)social["DisplayName"])))
                        me["SocialInfo"] = json["SocialInfo"].DeepClone();
                    status["GameVersion"] = json["GameVersion"];
                    status["Language"] = json["Language"];
                    status["LastLogin"] = GSJson.Number(now);
                    me["Root"] = json["Root"];
                    Put(sd, me, "UserResources", "ActiveIsland", "Treasures", "WorkersBank", "CompletedIsland", "PlayerStatus", "RouletteInfo",
                        "AdsInfo", "InviteInfo", "Friends", "Pets", "Stats", "DailyOffers", "UserQuests", "CreationDate", "Analytics");
                    JObject king = CashKing(me, double.MinValue, double.MaxValue);
                    if (king != null) me["CashKing"] = king["Id"];
                    if (king != null)
                        sd["CashKing"] = CashKingInfo(king);
                    break;
                }
                case "SetUserJsonData":
                    foreach (JProperty property in json.Properties())
                        SetPath(me, property.Name, property.Value.DeepClone());
                    break;
                case "SetUserNumberData":
                    SetPath(me, (string)request["key"], GSJson.Number(Num(request["value"])));
                    sd["result"] = resources.DeepClone();
                    break;
                case "SetUserStringData":
                    SetPath(me, (string)request["key"], (string)request["value"]);
                    break;
                case "IncrementUserData":
                    IncPath(me, (string)request["key"], Num(request["value"]));
                    Put(sd, me, "UserResources", "PlayerStatus", "RouletteInfo");
                    break;
                case "IncrementUserDataWithSpin":
                    // The multiplier is the number of spins the wheel turn used.
                    IncPath(me, (string)json["resource"], Num(json["value"]));
                    Inc(resources, "Spins", -Num(json["multiplier"]));
                    Put(sd, me, "UserResources", "PlayerStatus", "RouletteInfo");
                    break;
                case "GetSpins":
                    sd["CurrentTime"] = GSJson.Number(now);
                    sd["NextSpinEarned"] = GSJson.Number(Num(me["NextSpinEarned"]));
                    sd["Spins"] = GSJson.Number(Num(resources["Spins"]));
                    sd["GameStatus"] = GSJson.Number(Num(status["GameStatus"]));
                    break;
                case "AddSpins":
                    Inc(resources, "Spins", Num(json["Spins"]));
                    me["NextSpinEarned"] = GSJson.Number(Num(json["NextSpinEarned"]));
                    Put(sd, me, "UserResources");
                    break;
                case "GetUserData":
                    Put(sd, me, (string)request["key"]);
                    break;
                case "GetUserDataArray":
                    Put(sd, me, json["keys"].Values<string>().ToArray());
                    break;
                case "GetCashWithTreasure":
                    sd["result"] = new JObject
                    {
                        ["UserResources"] = new JObject { ["Cash"] = GSJson.Number(Num(resources["Cash"])) },
                        ["Treasures"] = Out(me, "Treasures")
                    };
                    break;
                case "UpdateRegularChests":
                    // The chests won are added to the slots.
                    foreach (JToken chest in (JArray)json["ChestSlots"])
                        Arr(treasures, "ChestSlots").Add(chest.DeepClone());
                    treasures["MoneySpent"] = GSJson.Number(Num(json["MoneySpent"]));
                    treasures["IndexProgress"] = GSJson.Number(Num(json["IndexProgress"]));
                    Put(sd, me, "Treasures");
                    break;
                case "MoveOldChestsToRegularChest":
                    AddToList(Arr(treasures, "Chests"), (JArray)json["OldChests"]);
                    foreach (JToken chest in (JArray)json["RegularChests"])
                        Arr(treasures, "ChestSlots").Add(chest.DeepClone());
                    Put(sd, me, "Treasures");
                    break;
                case "SwapRegularChest":
                {
                    JArray slots = Arr(treasures, "ChestSlots");
                    int a = (int)Num(json["OldChest"]), b = (int)Num(json["NewChest"]);
                    if (a < slots.Count && b < slots.Count)
                    {
                        JToken chest = slots[a];
                        slots[a] = slots[b].DeepClone();
                        slots[b] = chest.DeepClone();
                    }
                    Put(sd, me, "Treasures");
                    break;
                }
                case "DiscardRegularChest":
                    RemoveLast(Arr(treasures, "ChestSlots"), (string)json["Chest"]);
                    Put(sd, me, "Treasures");
                    break;
                case "OpenChest":
                    AddResources(resources, json["UserResources"] as JObject);
                    Inc(resources, "Keys", -Num(json["Keys"]));
                    AddToList(Arr(treasures, "Chests"), (JArray)json["Chests"]);
                    sd["result"] = resources.DeepClone();
                    break;
                case "OpenRegularChest":
                    AddResources(resources, json["UserResources"] as JObject);
                    RemoveLast(Arr(treasures, "ChestSlots"), (string)json["Chest"]);
                    Put(sd, me, "UserResources", "Treasures");
                    break;
                case "PurchaseIslandBuilding":
                {
                    // The same call builds, upgrades and repairs: a damaged building is repaired.
                    int building = (int)Num(json["BuildingId"]);
                    Inc(resources, "Cash", -Num(json["Price"]));
                    JArray damaged = Arr(island, "Damaged");
                    if (building < damaged.Count && (bool)damaged[building])
                        damaged[building] = false;
                    else
                        Arr(island, "Buildings")[building] = GSJson.Number(Num(Arr(island, "Buildings")[building]) + 1);
                    Put(sd, me, "UserResources", "Treasures", "ActiveIsland");
                    break;
                }
                case "PurchaseWorker":
                    Inc(resources, "Cash", -Num(json["Price"]));
                    Inc(CompletedIsland(me, (int)Num(json["IslandId"])), "Workers", 1);
                    Put(sd, me, "UserResources", "CompletedIsland", "Treasures", "Analytics");
                    break;
                case "GuessSecret":
                    Arr(island, "Secret").Add(GSJson.Number(Num(json["buildingId"])));
                    Put(sd, me, "ActiveIsland");
                    break;
                case "CompleteActiveIsland":
                {
                    // The island goes to the completed ones and the next one starts empty, as the client does.
                    int completed = (int)Num(request["intValue"]);
                    CompletedIsland(me, completed);
                    int slots = Arr(island, "Buildings").Count;
                    me["ActiveIsland"] = new JObject
                    {
                        ["Id"] = completed + 1,
                        ["Buildings"] = new JArray(Enumerable.Repeat(-1, slots)),
                        ["Damaged"] = new JArray(Enumerable.Repeat(false, slots)),
                        ["Secret"] = new JArray()
                    };
                    Put(sd, me, "Analytics");
                    break;
                }
                case "UpdateWorkersBank":
                    Obj(me, "WorkersBank")[(string)request["key"]] = GSJson.Number(Num(request["value"]));
                    Obj(me, "WorkersBank")["LastInteraction"] = GSJson.Number(now);
                    break;
                case "GetWorkersBank":
                    Put(sd, me, "WorkersBank", "CompletedIsland");
                    break;
                case "GetAttackTarget":
                {
                    SetStatus(status, json["gameStatus"]);
                    string target = (string)json["target"];
                    JObject other;
                    if (!string.IsNullOrEmpty(target))
                        other = Find(target);
                    else
                    {
                        List<JObject> others = Others(me).Where(p => Arr(Obj(p, "ActiveIsland"), "Buildings").Any(b => Num(b) > -1)).ToList();
                        if (others.Count == 0) others = Others(me).ToList();
                        other = others.Count > 0 ? others[s_random.Next(others.Count)] : null;
                    }
                    // No target: the client makes a bot island.
                    if (other != null)
                    {
                        sd["Id"] = other["Id"];
                        Put(sd, other, "UserResources", "ActiveIsland", "SocialInfo");
                    }
                    break;
                }
                case "AttackTarget":
                case "PowerShot":
                {
                    // Destroyed: 1 the building fell below its first stage, 0 it was hit (a hit marks it damaged, a hit
                    // on a damaged one lowers its level; a power shot is two hits), -1 a shield took the hit.
                    Inc(resources, "Cash", Num(json["Cash"]));
                    SetStatus(status, json["GameStatus"]);
                    JObject target = Find((string)json["Target"]);
                    if (target != null)
                    {
                        int building = (int)Num(json["BuildingId"]);
                        int destroyed = (int)Num(json["Destroyed"]);
                        JObject targetIsland = Obj(target, "ActiveIsland");
                        if (destroyed < 0)
                            Obj(target, "UserResources")["Shields"] = GSJson.Number(Math.Max(0, Num(Obj(target, "UserResources")["Shields"]) - 1));
                        else if (destroyed == 1)
                        {
                            Arr(targetIsland, "Buildings")[building] = -1;
                            Arr(targetIsland, "Damaged")[building] = false;
                        }
                        else
                            for (int hit = key == "PowerShot" ? 2 : 1; hit > 0; hit--)
                                if ((bool)Arr(targetIsland, "Damaged")[building])
                                    Arr(targetIsland, "Buildings")[building] = (int)Num(Arr(targetIsland, "Buildings")[building]) - 1;
                                else
                                    Arr(targetIsland, "Damaged")[building] = true;
                    }
                    break;
                }
                case "GetCashKing":
                {
                    JObject king = CashKing(me, Num(request["intValue1"]), Num(request["intValue2"])) ?? Find((string)me["CashKing"]);
                    if (king != null) me["CashKing"] = king["Id"];
                    sd["CashKing"] = king != null ? CashKingInfo(king) : new JObject();
                    break;
                }
                case "GetStealTargets":
                {
                    SetStatus(status, json["gameStatus"]);
                    JObject king = Find((string)me["CashKing"]);
                    if (king != null)
                    {
                        sd["CashKing"] = CashKingInfo(king);
                        sd["CashKingIsland"] = Out(king, "ActiveIsland");
                        JArray others = new JArray();
                        foreach (JObject other in Others(me).Where(p => p != king))
                        {
                            JObject entry = new JObject
                            {
                                ["_id"] = new JObject { ["$oid"] = other["Id"] },
                                ["UserResources"] = new JObject { ["Cash"] = GSJson.Number(Num(Obj(other, "UserResources")["Cash"])) }
                            };
                            Put(entry, other, "SocialInfo", "ActiveIsland");
                            others.Add(entry);
                        }
                        sd["Others"] = others;
                    }
                    break;
                }
                case "StealTarget":
                {
                    // Takes the cash sent, as far as the target has it.
                    double taken = Num(json["Cash"]);
                    JObject target = Find((string)json["Target"]);
                    if (target != null)
                    {
                        JObject targetResources = Obj(target, "UserResources");
                        taken = Math.Max(0, Math.Min(taken, Num(targetResources["Cash"])));
                        Inc(targetResources, "Cash", -taken);
                    }
                    Inc(resources, "Cash", taken);
                    SetStatus(status, json["GameStatus"]);
                    sd["result"] = GSJson.Number(taken);
                    break;
                }
                case "UpdateKeys":
                    resources["Keys"] = GSJson.Number(Num(request["intValue1"]));
                    treasures["KeySeconds"] = GSJson.Number(Num(request["intValue2"]));
                    treasures["LastInteraction"] = GSJson.Number(now);
                    break;
                case "SwitchToSpecialRoulette":
                    // No roulette type is sent: the stored one is answered.
                    Put(sd, me, "RouletteInfo");
                    break;
                case "SetImmunity":
                    // The immunity ends as many seconds from now as the game config gives the type sent.
                    status["Immunity"] = GSJson.Number(now + 1000 * Num(Config[(string)json["Type"]]));
                    Put(sd, me, "PlayerStatus");
                    break;
                case "WatchAd":
                {
                    // The client's own pairing of ad and resource (AdsUtils.GetResourceByAdsResource).
                    string ad = (string)json["adsResource"];
                    JObject ads = Obj(me, "AdsInfo");
                    JObject info = Obj(ads, ad);
                    info["Resource"] = ad;
                    info["WatchedTimes"] = GSJson.Number(Num(json["watchedTimes"]));
                    if ((bool)json["canUpdateTime"])
                        info["LastInteractionDate"] = DateTime.UtcNow.Day;
                    else if (info["LastInteractionDate"] == null)
                        info["LastInteractionDate"] = 0;
                    string resource = ad == "EasySteal" ? "CEasySteal" : ad == "PowerShot" ? "CPowerShot" : ad;
                    if (ad != "None")
                        Inc(resources, resource, Num(json["resourceAmount"]));
                    Put(sd, me, "AdsInfo", "UserResources");
                    break;
                }
                case "UpdateInvites":
                    Inc(Obj(me, "InviteInfo"), "AmountInvited", Num(json["amountInvited"]));
                    Put(sd, me, "InviteInfo");
                    sd["ServerTime"] = GSJson.Number(now);
                    break;
                case "ReceivedInviteReward":
                    Inc(Obj(me, "InviteInfo"), "PendingRewards", -Num(json["Invites"]));
                    Put(sd, me, "UserResources", "InviteInfo");
                    break;
                case "SendUserJsonArrayData":
                    ArrPath(me, (string)json["Field"]).Add(json["Value"].DeepClone());
                    break;
                case "UpgradeRoulette":
                {
                    string resource = (string)json["Resource"];
                    if (Num(resources[resource]) >= 1)
                    {
                        Inc(resources, resource, -1);
                        Inc(Obj(me, "RouletteInfo"), "RouletteUpgradeNumber", 1);
                    }
                    Put(sd, me, "UserResources", "PlayerStatus", "RouletteInfo");
                    break;
                }
                case "ConsumeResourcesSetStatus":
                {
                    string resource = (string)json["Resource"];
                    bool consumed = Num(resources[resource]) >= 1;
                    if (consumed)
                    {
                        Inc(resources, resource, -1);
                        SetStatus(status, json["GameStatus"]);
                    }
                    Put(sd, me, "UserResources");
                    sd["result"] = consumed;
                    break;
                }
                case "LevelUpPet":
                {
                    string pet = (string)json["PetType"];
                    JObject entry = Obj(Obj(me, "Pets"), pet);
                    entry["PetType"] = pet;
                    Inc(entry, "Level", 1);
                    // The tokens of the game config's Price for the new level, as the client's level-up check counts them.
                    JToken price = Config["Pets"][pet]["Price"][(int)Num(entry["Level"])];
                    string[] tiers = { "Bronze", "Silver", "Gold" };
                    for (int i = 0; i < tiers.Length; i++)
                        Inc(resources, "P" + pet + tiers[i], -Num(price[i]));
                    Put(sd, me, "Pets", "UserResources");
                    break;
                }
                case "SelectPet":
                    status["ActivePet"] = (string)json["PetType"];
                    Put(sd, me, "PlayerStatus");
                    break;
                case "IncrementUserResources":
                {
                    AddResources(resources, json["UserResources"] as JObject);
                    string offer = (string)json["DailyOfferId"];
                    if (offer == "StarterPack")
                        Obj(me, "DailyOffers")["StarterPack"] = true;
                    else if (!string.IsNullOrEmpty(offer))
                        Obj(me, "DailyOffers")["LastTimeDailyRewardBought"] = GSJson.Number(now);
                    Put(sd, me, "UserResources");
                    sd["ServerTime"] = GSJson.Number(now);
                    break;
                }
                case "SetAnalytics":
                {
                    JObject analytics = Obj(me, "Analytics");
                    foreach (JProperty field in ((JObject)json["SetFields"] ?? new JObject()).Properties())
                        analytics[field.Name] = GSJson.Number(Num(field.Value));
                    foreach (JProperty field in ((JObject)json["IncFields"] ?? new JObject()).Properties())
                        Inc(analytics, field.Name, Num(field.Value));
                    Put(sd, me, "Analytics");
                    break;
                }
                case "SetPetQuest":
                {
                    JObject quests = Obj(me, "UserQuests");
                    JObject petQuest = (JObject)json["PetQuest"].DeepClone();
                    // ReloadTimer is sent as the cooldown in seconds and read back as the date it ends (ms).
                    petQuest["ReloadTimer"] = GSJson.Number(now + Num(petQuest["ReloadTimer"]) * 1000);
                    Obj(quests, "PetQuestList")[(string)json["PetType"]] = petQuest;
                    if (json["AdsSkipped"] != null && (bool)json["AdsSkipped"])
                    {
                        Inc(quests, "AdsAmountWatched", 1);
                        quests["AdsLastTimeWatched"] = GSJson.Number(now);
                    }
                    Put(sd, me, "UserQuests");
                    break;
                }
                case "SetItemPurchased":
                    Obj(Obj(me, "PurchasesInfo"), "ItemsPurchased")[(string)json["ItemId"]] = json["ItemPurchased"].DeepClone();
                    Put(sd, me, "PurchasesInfo");
                    break;
                case "GetRevenges":
                    sd["result"] = new JObject { ["Revenges"] = Out(me, "Revenges") ?? new JObject() };
                    break;
                case "SendEnergy":
                    foreach (string target in json["targets"].Values<string>())
                    {
                        JObject other = Find(target);
                        if (other == null) continue;
                        JObject theirs = Obj(Obj(other, "Friends"), myId);
                        theirs["Id"] = myId;
                        theirs["SocialInfo"] = Out(me, "SocialInfo") ?? new JObject();
                        theirs["HasEnergy"] = true;
                        JObject mine = Obj(Obj(me, "Friends"), target);
                        mine["Id"] = target;
                        mine["SocialInfo"] = Out(other, "SocialInfo") ?? new JObject();
                        mine["LastTimeSent"] = GSJson.Number(now);
                    }
                    break;
                case "CollectEnergy":
                    foreach (string target in json["targets"].Values<string>())
                    {
                        JObject friend = Obj(me, "Friends")[target] as JObject;
                        if (friend != null) friend["HasEnergy"] = false;
                    }
                    Put(sd, me, "UserResources");
                    break;
                case "GetNews":
                    sd["result"] = Out(me, "News") ?? new JArray();
                    break;
                default:
                    return Error("LogEventResponse", "eventKey", "INVALID");
            }
            return Response("LogEventResponse", sd);
        }

        static void Load()
        {
            if (s_players != null) return;
            // Records are only read from data/players.json and are never written back. Every
            // change lives in memory until Reset or the end of the process, unlike the GameSparks
            // player database, which keeps it.
            JObject file = (JObject)ReadData("players.json");
            s_template = (JObject)file["NewPlayer"];
            s_players = file["Players"].Children<JObject>().ToList();
        }

        static JToken ReadData(string name)
        {
            return GSJson.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", name)));
        }

        static JObject Find(string playerId)
        {
            return playerId == null ? null : s_players.FirstOrDefault(p => (string)p["Id"] == playerId);
        }

        static IEnumerable<JObject> Others(JObject me)
        {
            return s_players.Where(p => p != me);
        }

        // The richest other player with min <= Cash <= max; the first in the file on a tie.
        static JObject CashKing(JObject me, double min, double max)
        {
            JObject king = null;
            foreach (JObject other in Others(me))
            {
                double cash = Num(Obj(other, "UserResources")["Cash"]);
                if (cash >= min && cash <= max && (king == null || cash > Num(Obj(king, "UserResources")["Cash"])))
                    king = other;
            }
            return king;
        }

        static JObject CashKingInfo(JObject king)
        {
            JObject info = new JObject
            {
                ["Id"] = king["Id"],
                ["Cash"] = GSJson.Number(Num(Obj(king, "UserResources")["Cash"]))
            };
            Put(info, king, "SocialInfo");
            return info;
        }

        static JObject CompletedIsland(JObject me, int islandId)
        {
            JObject completed = Obj(me, "CompletedIsland");
            string key = islandId.ToString();
            if (completed[key] == null)
                completed[key] = new JObject { ["Id"] = islandId, ["Workers"] = 0, ["FriendsWorkers"] = new JArray() };
            return (JObject)completed[key];
        }

        // A status of 0 (NOT_STARTED) is not stored: "we don't need it for this calls" (UserDB.GetAttackTarget).
        static void SetStatus(JObject status, JToken gameStatus)
        {
            if (Num(gameStatus) != 0)
                status["GameStatus"] = GSJson.Number(Num(gameStatus));
        }

        static void AddResources(JObject resources, JObject added)
        {
            if (added == null) return;
            foreach (JProperty resource in added.Properties())
                Inc(resources, resource.Name, Num(resource.Value));
        }

        static void AddToList(JArray list, JArray added)
        {
            for (int i = 0; i < added.Count; i++)
            {
                while (list.Count <= i) list.Add(0);
                list[i] = GSJson.Number(Num(list[i]) + Num(added[i]));
            }
        }

        static void RemoveLast(JArray list, string value)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if ((string)list[i] == value)
                {
                    list.RemoveAt(i);
                    return;
                }
            }
        }

        // Copies the record's objects under their names; the server's "now" goes into the date fields the client reads as such.
        static void Put(JObject target, JObject record, params string[] keys)
        {
            foreach (string key in keys)
            {
                JToken value = Out(record, key);
                if (value != null) target[key] = value;
            }
        }

        static JToken Out(JObject record, string key)
        {
            JToken value = record[key];
            if (value == null) return null;
            value = value.DeepClone();
            JValue now = GSJson.Number(Now());
            if (key == "Treasures") value["CurDate"] = now;
            if (key == "WorkersBank") value["CurrentDate"] = now;
            if (key == "DailyOffers") value["ServerTime"] = now;
            return value;
        }

        static JObject Obj(JObject parent, string key)
        {
            JObject child = parent[key] as JObject;
            if (child == null)
            {
                child = new JObject();
                parent[key] = child;
            }
            return child;
        }

        static JArray Arr(JObject parent, string key)
        {
            JArray child = parent[key] as JArray;
            if (child == null)
            {
                child = new JArray();
                parent[key] = child;
            }
            return child;
        }

        // "A.B.C": the objects on the way are made when missing.
        static JObject Parent(JObject record, string path, out string last)
        {
            string[] parts = path.Split('.');
            JObject parent = record;
            for (int i = 0; i < parts.Length - 1; i++)
                parent = Obj(parent, parts[i]);
            last = parts[parts.Length - 1];
            return parent;
        }

        static void SetPath(JObject record, string path, JToken value)
        {
            string last;
            Parent(record, path, out last)[last] = value;
        }

        static void IncPath(JObject record, string path, double by)
        {
            string last;
            Inc(Parent(record, path, out last), last, by);
        }

        static JArray ArrPath(JObject record, string path)
        {
            string last;
            return Arr(Parent(record, path, out last), last);
        }

        static void Inc(JObject parent, string key, double by)
        {
            parent[key] = GSJson.Number(Num(parent[key]) + by);
        }

        static double Num(JToken token)
        {
            return token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) ? (double)token : 0;
        }

        static double Now()
        {
            return Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
        }

        static JObject Response(string responseType, JObject scriptData)
        {
            return new JObject { ["@class"] = "." + responseType, ["scriptData"] = scriptData };
        }

        static JObject Error(string responseType, string field, string message)
        {
            return new JObject { ["@class"] = "." + responseType, ["error"] = new JObject { [field] = message }, ["scriptData"] = new JObject() };
        }
    }
}
