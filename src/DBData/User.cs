/*
 * A plain data container for one user's record, grouping per-feature state such as the islands,
 * workers, treasures, pets, friends, quests and ads info. Resources and stats are dictionaries
 * keyed by enums. It holds no logic.
 */
using System.Collections.Generic;
using DBData;

using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace DBData
{
    public class User
    {
        public string Id;

        public Dictionary<UserResources, double> UserResources;
        public ActiveIsland ActiveIsland;
        public List<CompletedIsland> CompletedIsland;
        public WorkersBank WorkersBank;
        public Treasures Treasures;
        public CashKing CashKing;
        public PlayerStatus PlayerStatus;
        public List<AdsInfo> AdsInfo;
        public InviteInfo InviteInfo;
        public List<Friend> Friends;
        public List<Pet> Pets;
        public Dictionary<Stats, double> Stats;
        public DailyOffers DailyOffers;
        public UserQuests UserQuests;
        public Analytics Analytics;
        public RouletteInfo RouletteInfo;
    }
}
