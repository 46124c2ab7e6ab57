/*
 * Keeps each pet's quest in step between the server quest table, the user's saved pet quests and
 * the in-memory QuestList. PreloadQuests fills AllQuests and rebuilds QuestList. GetNewQuest reads
 * AllQuests, so every draw, tutorial or fill path needs that preload first. UserDB callbacks
 * replace UserModel.UserQuests and then patch QuestList, so the two are changed together only
 * inside those callbacks. Game events reach quests through EventProgress, which also refreshes the
 * quest popup. Claiming empties the pet's slot and then starts the reload-timer check that later
 * draws a replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuestController : MVCElement 
{
    /// <summary>
    /// False while a claim request is pending; further ClaimQuest calls are ignored, without
    /// calling back, until the server callback sets it true again.
    /// </summary>
    bool canClaim = true;

    void OnEnable()
    {
        app.mvcStart += MVCStart;
    }

    void OnDisable()
    {
        // Unsubscribing here stops a disabled controller from still being called by mvcStart.
        app.mvcStart -= MVCStart;
    }

    void MVCStart()
    {
        if (app.model.IslandsModel.PlayerIsland.IslandNumber >= 1)
            FillMissingQuests();
    }

    public void PreloadQuests(DBData.UserQuests _userQuestsObj)
    {
        // QuestList is replaced, not cleared, so anything held from an earlier preload is dropped.
        app.model.QuestsModel.QuestList = new List<IQuest>();
        var petQuests = _userQuestsObj.PetQuestList;

        app.model.QuestsModel.AllQuests = MVCApplication.instance.serverJsonManager.GetDicionaryOfJSONObject("Pet_Quests", null);

        foreach (var petType in petQuests.Keys)
        {
            // An empty id or an id missing from AllQuests yields an empty quest rather than
            // throwing.
            app.model.QuestsModel.QuestList.Add(GetNewQuest(petQuests[petType].Id));
        }
    }

    public void FillMissingQuests()
    {
        foreach (var pet in app.model.UserModel.pets)
        {
            // The predicate also matches any empty quest, so one empty quest anywhere in QuestList
            // skips every pet; pets at level 0 or of type None are skipped too.
            if (!app.model.QuestsModel.QuestList.Exists(q => q.GetPetType().Equals(pet.PetType) || q.IsEmptyQuest()) && pet.Level > 0 && pet.PetType != PetType.None )
            {
                SetNewPetQuest(pet.PetType, IQuest.GetEmptyQuest(), false);
            }
        }
    }

    public void SetTutorialQuest(Action tutorialCB)
    {
        // If Pig already has a quest with a non-empty id, the callback runs at once; otherwise it
        // runs only after the server saves the tutorial quest.
        if (app.model.UserModel.UserQuests.PetQuestList.ContainsKey(PetType.Pig) && !string.IsNullOrEmpty(app.model.UserModel.UserQuests.PetQuestList[PetType.Pig].Id))
        {
            tutorialCB();
        }
        else
        {
            SetNewPetQuest(PetType.Pig, GetNewQuest(app.serverJsonManager.GetStringField("TutorialMission", null)), false, tutorialCB);
        }
    }

    IQuest GetNewQuest(string questKey)
    {
        // The empty quest is returned for a null, empty or unknown key; only known keys get a
        // parsed quest set to Progress.
        IQuest quest = IQuest.GetEmptyQuest();

        if (!string.IsNullOrEmpty(questKey) && app.model.QuestsModel.AllQuests.ContainsKey(questKey))
        {
            quest = QuestFromJSONObject(app.model.QuestsModel.AllQuests[questKey]);
            quest.Id = questKey;
            quest.QuestState = QuestStates.Progress;
        }

        return quest;
    }

    IQuest QuestFromJSONObject(JSONObject jObj)
    {
        IQuest quest;
        // Enum.Parse throws if the CountType field names no CountType member; any value other than
        // Instant builds a ProgressiveQuest.
        CountType countType = (CountType)System.Enum.Parse(typeof(CountType), JMng._JMng.GetStringField("CountType", jObj));
        if (countType == CountType.Instant)
        {
            quest = new InstantQuest().FromJson(jObj);
        }
        else
        {
            quest = new ProgressiveQuest().FromJson(jObj);
        }

        return quest;
    }

    // Check the quests which have the cooldown pending
    public void CheckQuestsTimers()
    {
        TimeSpan missionCooldown = new TimeSpan(0, 0, app.serverJsonManager.GetIntField("MissionCooldown", null));

        // Each pet with a saved quest entry starts its own timer chain.
        foreach (var petType in app.model.UserModel.UserQuests.PetQuestList.Keys)
        {
            CheckQuestTimer(petType);
        }
    }

    void CheckQuestTimer(PetType petType)
    {
        DateTime petQuestReloadTimer = DBData.DBUtils.DateTimeFromMilliseconds(app.model.UserModel.UserQuests.PetQuestList[petType].ReloadTimer);
        // A positive difference reschedules this same check. For example, a reload time 90 seconds
        // ahead waits 90 seconds and checks again; zero or past draws a new quest now.
        TimeSpan difference = petQuestReloadTimer - DateTime.UtcNow;

        if (difference.TotalSeconds <= 0)
        {
            ShuffleNewPetQuest(petType, false);
        }
        else
        {
            this.ExecuteDelayed(CheckQuestTimer, petType, (float)difference.TotalSeconds);
        }
    }

    public void ShuffleNewPetQuest(PetType petType, bool adsSkipped, System.Action newPetQuestCB = null)
    {
        // Unity's integer Range excludes the max, so with 5 keys the index is 1 to 4; the first
        // key is never drawn, matching the Skip(1) below.
        int questIndex = UnityEngine.Random.Range(1, app.model.QuestsModel.AllQuests.Count);

        int indexFound = app.model.QuestsModel.QuestList.FindIndex(q => q.GetPetType() == petType);

        if (indexFound >= 0)
        {
            // The pet's current quest leaves QuestList before the draw, but its id is still in
            // UserQuests, so activeQuests below still excludes it.
            app.model.QuestsModel.QuestList.RemoveAt(indexFound);
        }

        IQuest newQuest = GetNewQuest(app.model.QuestsModel.AllQuests.Keys.ElementAt(questIndex));
        List<string> lastQuests = GetLastQuests();
        List<DBData.PetQuest> activeQuests = app.model.UserModel.UserQuests.PetQuestList.Values.ToList();

        Func<IQuest, bool> isEligible = quest => !lastQuests.Contains(quest.Id) && activeQuests.Find(q => q.Id == quest.Id) == null && quest.UnlockIsland <= app.model.IslandsModel.CurrentIslandNumber;
        // Every key after the first is parsed into a quest to test it; without this check, the
        // loop below could spin forever when nothing is eligible.
        bool hasEligibleQuest = app.model.QuestsModel.AllQuests.Keys.Skip(1).Any(k => isEligible(GetNewQuest(k)));

        // Redraws until the quest is not among the last three saved, not active on any pet and
        // unlocked on the current island; if no quest meets all three, the first draw is kept.
        while (hasEligibleQuest && !isEligible(newQuest))
        {
            questIndex = UnityEngine.Random.Range(1, app.model.QuestsModel.AllQuests.Count);
            newQuest = GetNewQuest(app.model.QuestsModel.AllQuests.Keys.ElementAt(questIndex));
        }

        SetNewPetQuest(petType, newQuest, adsSkipped, newPetQuestCB);
    }

    public void SetNewPetQuest(PetType petType, IQuest questItem, bool adsSkipped, System.Action newPetQuestCB = null)
    {
        DBData.PetQuest petQuest = new DBData.PetQuest();
        petQuest.Id = questItem.Id;
        // Difficulty comes from the pet's level now; progression and reload timer start at zero
        // for the new quest.
        petQuest.Difficulty = GetQuestDifficulty(petType);
        petQuest.Progression = 0;
        petQuest.ReloadTimer = 0;

        UserDB.SetPetQuest(petType, petQuest, adsSkipped, (userQuests) =>
        {
            // The pet's previous quest id is saved to the recent list before the server copy
            // replaces UserQuests, so the next shuffle avoids it, and the quest it names leaves
            // QuestList.
            if (app.model.UserModel.UserQuests.PetQuestList.ContainsKey(petType))
            {
                SaveLastQuest(app.model.UserModel.UserQuests.PetQuestList[petType].Id);
                app.model.QuestsModel.QuestList.Remove(app.model.QuestsModel.QuestList.Find(q => q.Id == app.model.UserModel.UserQuests.PetQuestList[petType].Id));
            }

            // questItem is added only after the server accepts the save, so QuestList never gains
            // a quest the server rejected.
            app.model.UserModel.UserQuests = userQuests;
            app.model.QuestsModel.QuestList.Add(questItem);

            if (newPetQuestCB != null)
            {
                newPetQuestCB();
            }
        },
        null);
    }

    QuestDifficulty GetQuestDifficulty(PetType petType)
    {
        // Throws if the server table has no entry for this pet type's name. The pet must also be
        // owned, since Find returns null otherwise and reading Level then fails.
        List<int> difficulties = app.serverJsonManager.GetDictionaryOfIntList("Pet_Mission_Levels", null)[petType.ToString()];

        int difficultyIndex = 0;

        DBData.Pet petOwned = app.model.UserModel.pets.Find(p => p.PetType == petType);

        // Keeps the last index whose threshold is at most the pet's level. For thresholds [0,5,10]
        // and level 7, index 1 is kept; a level below every threshold gives 0.
        for (int i = 0; i < difficulties.Count; i++)
        {
            if (difficulties[i] <= petOwned.Level)
                difficultyIndex = i;
        }

        return (QuestDifficulty)difficultyIndex;
    }

    public List<string> GetLastQuests()
    {
        List<string> lastQuests = new List<string>();

        // Reads slots 0 to 2 in order and skips any slot that was never written.
        for (int i = 0; i < 3; i++)
        {
            if (PlayerPrefs.HasKey("completed_quest_" + i))
            {
                lastQuests.Add(PlayerPrefs.GetString("completed_quest_" + i));
            }
        }

        return lastQuests;
    }

    public void SaveLastQuest(string questId)
    {
        List<string> lastQuests = GetLastQuests();

        // Holds at most three ids, oldest first: [a,b,c] plus d becomes [b,c,d], and the slots are
        // rewritten from 0.
        if (lastQuests.Count >= 3)
        {
            lastQuests.RemoveAt(0);
        }

        lastQuests.Add(questId);

        for (int i = 0; i < lastQuests.Count; i++)
        {
            PlayerPrefs.SetString("completed_quest_" + i, lastQuests[i]);
        }
    }

    public void CheckAllQuests()
    {
        for (int i = 0; i < app.model.QuestsModel.QuestList.Count; i++)
        {
            // Only quests still in Progress are checked; completed or empty ones are left alone.
            if (app.model.QuestsModel.QuestList[i].QuestState == QuestStates.Progress)
            {
                app.model.QuestsModel.QuestList[i].CheckProgress();
            }
        }
    }

    public void EventProgress(QuestType type, QuestSources source, string subType, int quantity = 1)
    {
        IQuest currentQuest;
        for (int i = 0; i < app.model.QuestsModel.QuestList.Count; i++)
        {
            currentQuest = app.model.QuestsModel.QuestList[i];
            if (currentQuest.QuestState == QuestStates.Progress && currentQuest.Type == type)
            {
                // The quest only progress if the user pet is above level 0
                if (app.model.UserModel.pets.Exists(p => p.PetType.Equals(currentQuest.GetPetType()) && p.Level > 0))
                {
                    if (currentQuest.IsGeneralQuest())
                    {
                        // General quests count only events reported with source Any and subtype
                        // "Any".
                        if (source == QuestSources.Any && subType == "Any")
                        {
                            currentQuest.IncrementProgress(quantity);
                        }
                    }
                    else if (source == QuestSources.PetSelf && (currentQuest.Subtype == subType || currentQuest.Subtype == "Any") && !currentQuest.IsGeneralQuest())
                    {
                        // PetSelf events count only for the quest of the pet that is active right
                        // now.
                        if (currentQuest.GetPetType() == MVCApplication.instance.model.UserModel.activePet)
                        {
                            // The quest pet self only progress if is from my pet
                            currentQuest.IncrementProgress(quantity);
                        }
                    }
                    else if ((currentQuest.Source == source || currentQuest.Source == QuestSources.Any) && (currentQuest.Subtype == subType || currentQuest.Subtype == "Any") && !currentQuest.IsGeneralQuest())
                    {
                        currentQuest.IncrementProgress(quantity);
                    }

                    // The popup is refreshed for every quest of the right type and state, even
                    // when no progress was added.
                    MVCApplication.instance.controller.questController.CheckQuestStatus();
                }
            }
        }
    }


    public virtual void SendProgress(IQuest quest, Action progressCB)
    {
        if(quest.QuestState == QuestStates.Completed)
        {
            string eventIdentifier = "Mission";

            Dictionary<string, string> eventAtributes = new Dictionary<string, string>();

            // The island completion fraction is scaled to a percentage, so 0.25 is logged as 25.
            eventAtributes.Add("Island_Progression", (IslandUtils.PlayerIslandCompletedPercentage() * 100).ToString());
            eventAtributes.Add("Level", ((int)quest.GetPetQuest().Difficulty).ToString());
            eventAtributes.Add("Objective", quest.Objective.ToString());
            eventAtributes.Add("ID", quest.Id);
            eventAtributes.Add("Status", "Completed");

            AnalyticsPlugin.LogEvent(eventIdentifier, eventAtributes);
        }

        // Progression is saved whether or not the quest is complete; progressCB waits for the
        // server reply.
        UserDB.SetPetQuestProgression(quest.GetPetType(), quest.GetPetQuest().Progression, () =>
        {
            progressCB();
        },
        null);
    }

    public virtual void ClaimQuest(PetType petType, System.Action claimedCB)
    {
        if (canClaim)
        {
            var petQuest = DBData.PetQuest.GetEmptyQuest();
            canClaim = false;

            // Looked up before the save because the callback swaps in new UserQuests that no
            // longer hold this id; throws if the pet has no quest entry.
            IQuest questToRemove = app.model.QuestsModel.QuestList.Find(q => q.Id.Equals(app.model.UserModel.UserQuests.PetQuestList[petType].Id));

            UserDB.SetPetQuest(petType, petQuest, false, (userQuests) =>
            {
                canClaim = true;

                app.model.UserModel.UserQuests = userQuests;
                app.model.QuestsModel.QuestList.Remove(questToRemove);
                claimedCB();

                // Starts the reload wait for this pet, which draws a new quest once its timer
                // passes.
                CheckQuestTimer(petType);
            },
            null);
        }
    }

    public void CheckQuestStatus()
    {
        // Both popup checks rerun after any progress or state change routed through here.
        app.hudManager.popUpsHandler.petQuestsPopup.CheckMissionsAvailability();
        app.hudManager.popUpsHandler.petQuestsPopup.CheckNotificationIcon();
    }
}
