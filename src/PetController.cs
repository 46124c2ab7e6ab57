/*
 * Handles pets: which can be unlocked, which can be upgraded with tokens, which chest level each
 * has reached, and levelling up through UserDB. Unlock islands and chest-level thresholds come
 * from the server JSON "Pet_Unlock" and "Pet_Chest_Levels". They are cached in static
 * dictionaries, filled on first access through the PetChestLevels and PetAvailability properties
 * and shared by all instances. Upgrade checks fetch resources, the "Pets" price table and the
 * server's pet list, then set the Pets notification flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DG.Tweening;

public class PetController : InGamePlayNotifiable
{
    /// <summary>
    /// Per pet type, the pet levels at which chest levels unlock; GetPetChestLevel stops at the
    /// first threshold above the pet level, so the list is read in ascending order.
    /// </summary>
    private static Dictionary<PetType, List<int>> m_petChestLevel = new Dictionary<PetType, List<int>>();
    /// <summary>
    /// Per pet type, the island number from which that pet can be unlocked.
    /// </summary>
    private static Dictionary<PetType, int> m_petAvailability = new Dictionary<PetType, int>();
    
    private Dictionary <PetType, List<int>> PetChestLevels {

        get {
            if (m_petChestLevel.Count <= 0){
                InitializePetChance();
            }
            return m_petChestLevel;
        }
    }

    private Dictionary <PetType, int> PetAvailability {

        get {
            if (m_petAvailability.Count <= 0){
                InitializePetChance();
            }
            return m_petAvailability;
        }
    }

    public override void MVCStart()
    {
        
    }

    void InitializePetChance()
    {
        // Skips loading once both caches hold entries; pet types missing from the JSON simply get
        // no key.
        if(m_petAvailability.Count > 0 && m_petChestLevel.Count > 0)
            return;

        var _app = MVCApplication.instance;
        var petUnlockJson = _app.serverJsonManager.GetJSONObject("Pet_Unlock");
        var petChestLevelJson = _app.serverJsonManager.GetJSONObject("Pet_Chest_Levels");

        foreach (PetType _type in Enum.GetValues(typeof(PetType)))
        {
            if (petUnlockJson.HasField(_type.ToString())) {
                m_petAvailability.Add(_type, (int)petUnlockJson.GetField(_type.ToString()).n);                
            }
            
            if (petChestLevelJson.HasField(_type.ToString())) {
                m_petChestLevel.Add(_type, _app.serverJsonManager.GetIntList(_type.ToString(), petChestLevelJson));
            }
        }

        // Also refreshes the upgrade notification, with isPreloading set so that no startup
        // tutorial check runs.
        CheckUpgradablePets(true);
    }
    
    public override void OnInGamePlayNotification (string action, UnityEngine.Object target, params object[] data)
    {
        switch (action) {

        // Called by the application load
        case "start.one":
        break;

        // Called when the enter game button is pressed
        case "start.two":
                // Shows the active pet only if the user owns it at level 1 or higher; otherwise
                // the pet view is hidden.
                if (app.model.UserModel.pets.Exists(p => p.PetType.Equals(app.model.UserModel.activePet) && p.Level > 0))
                {
                    SwitchPet(app.model.UserModel.activePet);
                }
                else
                {
                    app.view.petView.DeactivatePet();
                }

        break;
        } // End of switch
    } // End of method

    public void SwitchPet(PetType petType, Action switchCB = null)
    {
        AssetsManager.instance.AssignPet(petType, app.view.petView.petSpine, "Normal", switchCB);
    }

    /// <summary>
    /// After the server levels the pet, the user's pets and resources are replaced. Once the pet
    /// list popup has updated, stars and upgrade notifications are refreshed. From island 1 on,
    /// quests are topped up, and a pet now at level 1 gets a new pet quest. levelCB runs last.
    /// </summary>
    public void LevelUpPet(PetType petType, Action<List<DBData.Pet>, Dictionary<DBData.UserResources, double>> levelCB = null)
    {
        UserDB.LevelUpPet(petType, (pets, usrResources) =>
        {
            app.model.UserModel.pets = pets;
            InventoryManager.instance.UpdateAllLocalResources(usrResources);

            StartCoroutine(app.hudManager.popUpsHandler.petListPopup.UpdatePets(pets,() =>{
                app.hudManager.upperHUDHandler.UpdateStars();     
                CheckUpgradablePets();

               if(app.model.IslandsModel.PlayerIsland.IslandNumber >= 1) {
                   app.controller.questController.FillMissingQuests();

                   for (int i = 0; i < pets.Count; i++)
                   {
                       if(pets[i].PetType == petType && pets[i].Level == 1)
                       {
                           app.controller.questController.ShuffleNewPetQuest(petType, false);
                       } 
                   }
               }
                if (levelCB != null)
                {
                    levelCB(pets, usrResources);
                }
             }));
        });
    }

    public void GetUpgradablePets(Action<List<PetType>> upgradeCB)
    {
        var upgradablePets = new List<PetType>();

        InventoryManager.instance.GetResources(this.addAction<Dictionary<DBData.UserResources, double>>((usrResources) =>
        {
            var petsJson = JSONObject.Create(app.serverJsonManager.GetJSONString("Pets"), -2, false, false);
            JSONObject petJObject;
            List<List<int>> price;      
            int nextLevel;
            
            UserDB.GetPets((pets) =>
            {
                foreach (var _pet in pets)
                {
                    petJObject = petsJson.GetField(_pet.PetType.ToString());
                    price = JMng._JMng.GetListOfIntList("Price", petJObject);
                    nextLevel = _pet.Level + 1;
                    
                    // Price rows are indexed by level and hold bronze, silver and gold token
                    // costs. For example, a level 2 pet reads price[3] and needs each token count
                    // at or above its entry. Pets at level 0 are excluded and are handled by
                    // CheckUnlockPet.
                    if (nextLevel < price.Count && usrResources[_pet.PetType.GetToken(TokenType.Bronze)] >= price[nextLevel][0] &&
                        usrResources[_pet.PetType.GetToken(TokenType.Silver)] >= price[nextLevel][1] &&
                        usrResources[_pet.PetType.GetToken(TokenType.Gold)] >= price[nextLevel][2] && _pet.Level > 0)
                    {
                        upgradablePets.Add(_pet.PetType);
                    }
                }
                
                // Called from inside the UserDB.GetPets callback, after every pet has been
                // checked.
                upgradeCB(upgradablePets);
            });

        }), true, true);
    }

    public List<PetType> GetUnlockablesPets()
    {
        var unlockablePets = new List<PetType>();

        foreach (PetType petType in Enum.GetValues(typeof(PetType)))
        {
            if (CheckUnlockPet(petType))
                unlockablePets.Add(petType);
        }
            
            
        return unlockablePets;
    }

    public bool CheckUnlockPet(PetType pet)
    {
        // True only for a pet the user holds at level 0 whose unlock island is defined and not
        // above the player's island; for example, unlock island 3 while on island 3.
        if (app.model.UserModel.pets.Exists((p) => p.PetType.Equals(pet) && !(p.Level > 0)) && PetAvailability.ContainsKey(pet) &&
            PetAvailability[pet] <= app.model.IslandsModel.PlayerIsland.IslandNumber)
            return true;

        return false;
    }

    public int GetPetUnlockIsland(PetType pet) {
        // The indexer throws KeyNotFoundException for a pet type absent from "Pet_Unlock".
        return PetAvailability[pet];
    }

    public List<int> GetPetChestLevels(PetType pet)
    {
        // The indexer throws KeyNotFoundException for a pet type absent from "Pet_Chest_Levels".
        return PetChestLevels[pet];
    }

    /// <summary>
    /// Returns the index of the last threshold at or below the pet's level; for example, thresholds
    /// [1, 5, 10] and level 7 give 1. Level 0 also gives 0, the same as levels 1 to 4.
    /// </summary>
    public int GetPetChestLevel(PetType petType)
    {
        int petLevel = 0;
        DBData.Pet _pet = GetPetTypeUserPet(petType);

        for(int i = 0; i < PetChestLevels[petType].Count; i++)
        {
            if (PetChestLevels[petType][i] <= _pet.Level)
            {
                petLevel = i;
            }
            else
            {
                break;
            }
        }

        return petLevel;
    }

    /// <summary>
    /// True only when the level equals a threshold exactly; for example, with [1, 5, 10], level 5
    /// gives true and level 6 gives false.
    /// </summary>
    public bool UnlockedChestLevel(PetType petType)
    {
        DBData.Pet _pet = GetPetTypeUserPet(petType);

        for(int i = 0; i < PetChestLevels[petType].Count; i++)
        {
            if (PetChestLevels[petType][i] == _pet.Level)
            {
                return true;
            }
        }

        return false;
    }

    public DBData.Pet GetPetTypeUserPet(PetType pet)
    {
        // List.Find returns the type's default value when the user has no pet of this type.
        return app.model.UserModel.pets.Find(userPet => userPet.PetType == pet);
    }

    /// <summary>
    /// isPreloading suppresses the startup tutorial check that a found upgrade would otherwise
    /// trigger; checkCB runs after the flag and icon are updated.
    /// </summary>
    public void CheckUpgradablePets(bool isPreloading = false, Action checkCB = null)
    {
        GetUpgradablePets(pets =>
        {
            if (pets.Count > 0)
            {
                app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.Pets] = true;
                app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.TryToShowGenericNotificationIcon();

                if (!app.NeedStartup() && !isPreloading) {
                    app.hudManager.CheckStartupTutorials(isStartup: false);
                }
            }
            else
            {
                app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.Pets] = false;
            }
            app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.TryToShowGenericNotificationIcon();

            if (checkCB != null)
            {
                checkCB();
            }
        });
    }



    // End of functional methods
}
