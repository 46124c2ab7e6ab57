/*
 * Builds, copies and resets island views for the player, attack and steal screens, and keeps
 * building visuals, damage smoke and progress figures in step with them. A source island supplies
 * owner, shield and unlock data. The layout, base sprite and building bases come from an island
 * prefab that AssetsManager.instance.AssignIsland loads by number and hands to a callback. That
 * makes most copy paths asynchronous, so callers get an Action that runs once the copy finishes.
 * CopyIsland feeds LoadCopy or its own inline copy, then CopyBuildingBases and CopyBuildingLevels,
 * and ends with ScaleUpActiveBuildings. Building visibility is done by scaling: an active building
 * gets scale one and the others get scale zero. Every method reaches game state through the static
 * app field.
 */
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class IslandUtils
{

    /// <summary>
    /// Shared application handle used for models, object references and server config; it must be
    /// assigned before any method that reads app is called.
    /// </summary>
    public static MVCApplication app;

    private const string islandResourcesPath = "Islands/";

    /// <summary>
    /// Randomizes which buildings stand on an existing island object and then shows only the active
    /// ones, with no asset loading and no callback.
    /// </summary>
    public static void GenerateDummyIsland(GameObject islandGO)
    {
        Island islandGOComponent = islandGO.GetComponent<Island>();

        SetRandomBuildingsNumber(ref islandGOComponent);
        ScaleUpActiveBuildings(ref islandGOComponent);
    }

    /// <summary>
    /// Instantiates the island prefab held in app.inGameObjectReferences at the world origin with
    /// no rotation; nothing random is chosen here.
    /// </summary>
    public static GameObject GetRandomIsland()
    {
        return GameObject.Instantiate(app.inGameObjectReferences.island, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// A null island asks for a randomly numbered, randomly built island. Any other island is
    /// copied into the attack island view. Either way callback runs after the asynchronous copy.
    /// </summary>
    public static void GenerateIslandToAttack(Island island, Action callback)
    {
        if (island == null)
        {
            GenerteRandomIslandToAttack(() => { callback(); });
        }
        else if(island != null)
        {
            CopyIslandFromUser(island,
                () => { callback(); });
        }
    }

    /// <summary>
    /// Fills the steal slots from server entries, placing the entry flagged IsCashKing into a
    /// random slot, and expects exactly one such entry. Each slot's copy finishes on its own, so a
    /// shared counter calls callback once every slot has reported in.
    /// </summary>
    public static void GenerateIslandsToSteal(List<DBData.StealIsland> stealIslands, Action callback)
    {
        // Unity's integer Range excludes the upper bound, so the cash king lands in slot 0, 1 or
        // 2.
        int cashKingIndex = UnityEngine.Random.Range(0, 3);
        int cashKingEntryIndex = stealIslands.FindIndex(x => x.IsCashKing == true);
        // Non-king entries are pushed in list order and popped in reverse. For entries [A, K, B]
        // with K the king, the first free slot gets B and the next gets A.
        Stack<DBData.StealIsland> WrongStealIslands = new Stack<DBData.StealIsland>();
        Island topIsland = ConvertStealIslandToIsland(stealIslands[cashKingEntryIndex]);
        for (int i = 0; i < stealIslands.Count; i++)
        {
            if (i != cashKingEntryIndex)
            {
                Island auxIsland = ConvertStealIslandToIsland(stealIslands[i]);
                WrongStealIslands.Push(stealIslands[i]);
            }
        }
        // The slot count defaults to 3 but follows the number of steal island objects when there
        // are any.
        int totalIslandsToLoad = 3;
        int loadedCount = 0;
        if(app.model.IslandsModel.StealIslands.Count > 0)
        {
            totalIslandsToLoad = app.model.IslandsModel.StealIslands.Count;
        }

        for (int i = 0; i < totalIslandsToLoad; i++)
		{
            // The for variable i is a single variable shared by all iterations. This per-iteration
            // copy keeps each completion closure pointing at its own slot.
            int slotIndex = i; 
            if (i == cashKingIndex)
            {
                app.model.GameplayModel.CashKingIsland = topIsland;

                // Uses the six-argument CopyIsland. The entry's Buildings and Damaged lists are
                // indexed by building type, not by base order. Here slot i and cashKingIndex are
                // the same.
                CopyIsland(  app.model.IslandsModel.StealIslands[cashKingIndex].gameObject,
                             app.model.GameplayModel.CashKingIsland,
                             app.model.GameplayModel.CashKingIsland.IslandNumber,
                             stealIslands[cashKingEntryIndex].Island.Buildings,
                             stealIslands[cashKingEntryIndex].Island.Damaged,
                      () =>
                      {
                          CashKingIsland cashKingIsland = app.model.IslandsModel.StealIslands[slotIndex].GetComponentInChildren<CashKingIsland>();
                          cashKingIsland.isCashKing = true;
                          // The king slot shows the entry's real Cash, while bot slots derive
                          // their cash from this same value.
                          cashKingIsland.money = stealIslands[cashKingEntryIndex].Cash;
                          cashKingIsland.UpdateHUD(stealIslands[cashKingEntryIndex].SocialInfo);
                          loadedCount++;
                          if (loadedCount >= totalIslandsToLoad)
                          {
                              callback();
                          }

                      });
            }
            else if (WrongStealIslands.Count > 0)
            {
                DBData.StealIsland wrongStealIslands = WrongStealIslands.Pop();
                Island AuxIsland = ConvertStealIslandToIsland(wrongStealIslands);

                CopyIsland(app.model.IslandsModel.StealIslands[i].gameObject,
                           AuxIsland,
                           AuxIsland.IslandNumber,
                           wrongStealIslands.Island.Buildings,
                           wrongStealIslands.Island.Damaged,
                        () =>
                        {
                            CashKingIsland cashKingIsland = app.model.IslandsModel.StealIslands[slotIndex].GetComponentInChildren<CashKingIsland>();
                            cashKingIsland.isCashKing = false;
                            cashKingIsland.money = wrongStealIslands.Cash;
                            cashKingIsland.UpdateHUD(wrongStealIslands.SocialInfo);
                            loadedCount++;
                            if (loadedCount >= totalIslandsToLoad)
                            {
                                callback();
                            }
                        });
            }
            else if (WrongStealIslands.Count == 0)
            {
                // Once the real entries run out, a slot gets a bot island. Its data comes from
                // NewIsland, so the copied IslandNumber is 0 even though the layout is loaded for
                // a random number.
                Island randomIsland = NewIsland();

                List<int> islands = new List<int>();
                List<bool> damagedIslands = new List<bool>();
                // Five levels are drawn, one per building type index. A draw of -1 leaves that
                // type unbuilt; 0 to 3 builds it.
                for (int j = 0; j < 5; j++)
                {
                    int randomNumber = UnityEngine.Random.Range(-1, 4);
                    islands.Add(randomNumber);
                    if(randomNumber >= 0)
                        damagedIslands.Add(UnityEngine.Random.Range(0, 100) > 90 ? true : false);
                    else
                        damagedIslands.Add(false);
				}
				
                CopyIsland(app.model.IslandsModel.StealIslands[i].gameObject,
                   randomIsland,
                   UnityEngine.Random.Range(0, app.serverJsonManager.GetIntField("TotalIslands")),
                   islands,
                   damagedIslands,
                    () =>
                    {
                        CashKingIsland cashKingIsland = app.model.IslandsModel.StealIslands[slotIndex].GetComponentInChildren<CashKingIsland>();
                        cashKingIsland.isCashKing = false;
                        // A bot shows 40 to 60 percent of the cash king's cash. For example,
                        // 100000 becomes between 40000 and 60000.
                        cashKingIsland.money = Convert.ToInt32(stealIslands[cashKingEntryIndex].Cash * UnityEngine.Random.Range(0.4f, 0.6f));
                        cashKingIsland.UpdateHUD(DBData.SocialInfo.FromBot());
                        loadedCount++;
                        if (loadedCount >= totalIslandsToLoad)
                        {
                            callback();
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Fills each steal slot with a randomly built and damaged copy of a fixed layout for offline
    /// or test play, with bot social info and random cash. callback fires after every slot has
    /// loaded.
    /// </summary>
    public static void GenerateDummyIslandsToSteal(Action callback)
    {
        int cashKingIndex = UnityEngine.Random.Range(0, 2);

        // Slot i uses layout islandNumbers[i]: slot 0 gets 2, slot 1 gets 4 and slot 2 gets 7.
        int[] islandNumbers = new int[] { 2, 4, 7 };
        int islandCounter = 0;
        for(int i = 0; i < app.model.IslandsModel.StealIslands.Count; i++)
        {
            int slotIndex = i;
            AssetsManager.instance.AssignIsland(islandNumbers[slotIndex], _islandPrefab =>
               {
                   Island topIsland = _islandPrefab.GetComponent<Island>();
                   // An empty OwnerId marks the copy as having no real owner.
                   topIsland.OwnerId = string.Empty;

                   SetRandomBuildingsNumber(ref topIsland);
                   SetRandomBuildingsDamaged(ref topIsland);

                   // Passing null resolves to the GameObject-aux overload, so CopyIsland loads the
                   // prefab for this number again before copying.
                   CopyIsland(app.model.IslandsModel.StealIslands[slotIndex].gameObject,
                              topIsland,
                              topIsland.IslandNumber,
                              null,
                       () =>
                       {
                           CashKingIsland cashKingIsland = app.model.IslandsModel.StealIslands[slotIndex].GetComponentInChildren<CashKingIsland>();
                           cashKingIsland.isCashKing = false;
                           // Integer Range excludes the top, so cash is 300000 to 399999.
                           cashKingIsland.money = UnityEngine.Random.Range(300000, 400000);
                           cashKingIsland.UpdateHUD(DBData.SocialInfo.FromBot());
                           islandCounter++;
                           if (islandCounter >= app.model.IslandsModel.StealIslands.Count)
                           {
                               callback();
                           }
                       });
               });
        }
    }

    /// <summary>
    /// Rebuilds the player island from the layout for islandNumber and then empties it, leaving
    /// every base unbuilt and undamaged.
    /// </summary>
    public static void ResetIsland(int islandNumber)
    {
        AssetsManager.instance.AssignIsland(islandNumber, islandPrefab =>
        {
            Island copyIsland = islandPrefab.GetComponent<Island>();

            List<int> buildingsCurrentNumbers = new List<int>();
            List<bool> damagedBuildings = new List<bool>();
            // One zero level and one false damage flag for each building type index, from 0 to
            // MaxBuildingsPerBase. These lists are read by type in the six-argument CopyIsland.
            for (int i = 0; i < BuildingBase.MaxBuildingsPerBase + 1; i++)
            {
                buildingsCurrentNumbers.Add(0);
                damagedBuildings.Add(false);
            }

            // Clears the player's Secret collection before the copy starts.
            app.model.IslandsModel.Secret.Clear();

            CopyIsland(app.model.IslandsModel.PlayerIsland.gameObject,
                      copyIsland, copyIsland.IslandNumber,
                      buildingsCurrentNumbers,
                      damagedBuildings,
                      () =>
                      {
                          // The copy set every base to level 0, which also marks it built.
                          // Removing the buildings then resets each base to -1 and unbuilt.
                          IslandUtils.RemoveIslandBuildings(app.model.IslandsModel.PlayerIsland);
                      });
        });
    }

    /// <summary>
    /// Loads a random layout, randomizes its buildings and damage directly on the loaded prefab,
    /// then copies it into the attack island view.
    /// </summary>
    public static void GenerteRandomIslandToAttack(Action callback)
    {
        int randomIslandNumber = UnityEngine.Random.Range(0, app.serverJsonManager.GetIntField("TotalIslands"));
        AssetsManager.instance.AssignIsland(randomIslandNumber, _islandPrefab =>
         {
            Island copyIsland = _islandPrefab.GetComponent<Island>();

            SetRandomBuildingsNumber(ref copyIsland);
            SetRandomBuildingsDamaged(ref copyIsland);

            CopyIsland(app.model.IslandsModel.AttackIsland.gameObject,
                   copyIsland,
                   copyIsland.IslandNumber,
                   null,
                      () =>
                      {
                          callback();
                      });
         });
    }

    public static int GetRandomIslandNumber()
    {
        // Returns 0 to 4, since the upper bound is excluded.
        return UnityEngine.Random.Range(0, 5);
    }

    /// <summary>
    /// Each base is built with a 59 in 100 chance, because Range(0, 100) &gt; 40 is true for 41 to
    /// 99. The method calls itself again until at least one base is built.
    /// </summary>
    public static void SetRandomBuildingsNumber(ref Island island)
    {
        bool generateAgain = true;

        for (int i = 0; i < island.BuildingBases.Count; i++)
        {
            if (UnityEngine.Random.Range(0, 100) > 40)
            {
                // The modulo keeps the level from 0 to MaxBuildingsPerBase - 2. For a maximum of
                // 5, levels run 0 to 3.
                island.BuildingBases[i].CurrentActiveBuildingNumber = UnityEngine.Random.Range(0, BuildingBase.MaxBuildingsPerBase * 1000) % (BuildingBase.MaxBuildingsPerBase - 1);
                island.BuildingBases[i].CurrentActiveBuilding = island.BuildingBases[i].Buildings[island.BuildingBases[i].CurrentActiveBuildingNumber];
                island.BuildingBases[i].IsBuilt = true;

                generateAgain = false;
            }
            else
            {
                // An unbuilt base is marked with level -1 and no active building, which the copy
                // and scale code test for.
                island.BuildingBases[i].IsBuilt = false;
                island.BuildingBases[i].CurrentActiveBuildingNumber = -1;
                island.BuildingBases[i].CurrentActiveBuilding = null;
            }
        }
        if (generateAgain)
            SetRandomBuildingsNumber(ref island);
    }

    /// <summary>
    /// The first built base is damaged only when the first draw is over 90, which is 9 in 100.
    /// </summary>
    public static void SetRandomBuildingsDamaged(ref Island island)
    {
        bool generateAgain = true;
        int chance = UnityEngine.Random.Range(0, 100);
        for (int i = 0; i < island.BuildingBases.Count; i++)
        {
            if (island.BuildingBases[i].IsBuilt && chance > 90)
            {
                island.BuildingBases[i].IsDamaged = true;
                DowngradeBuilding(island.BuildingBases[i]);
                // After one base is damaged, chance is redrawn from 0 to 9, which can never exceed
                // 90, so at most one base per call is marked damaged.
                chance = UnityEngine.Random.Range(0, 10);
            }
            else
            {
                island.BuildingBases[i].IsDamaged = false;
            }
        }
        if (generateAgain)
            SetRandomBuildingsNumber(ref island);
    }

    /// <summary>
    /// A built base with a valid level shows that level's building. Any other base has all of its
    /// buildings hidden by zero scale.
    /// </summary>
    public static void ScaleUpActiveBuildings(ref Island island)
    {
        for (int i = 0; i < island.BuildingBases.Count; i++)
        {
            if (island.BuildingBases[i].CurrentActiveBuildingNumber > -1 && island.BuildingBases[i].IsBuilt)
            {
                island.BuildingBases[i].Buildings[island.BuildingBases[i].CurrentActiveBuildingNumber].gameObject.transform.localScale = Vector3.one;
            }
            else
            {
                for (int j = 0; j < island.BuildingBases[i].Buildings.Count; j++)
                {
                    island.BuildingBases[i].Buildings[j].gameObject.transform.localScale = Vector3.zero;
                }
            }
        }
    }

    /// <summary>
    /// Copies a user's island data into the attack view. The layout is loaded from the user's
    /// IslandNumber, because the aux argument is null.
    /// </summary>
    public static void CopyIslandFromUser(Island islandTocopy, Action callback)
    {
        CopyIsland(app.model.IslandsModel.AttackIsland.gameObject, islandTocopy, islandTocopy.IslandNumber, null,
                      () =>
                      {
                          callback();
                      });
    }

    /// <summary>
    /// When no aux prefab is given, the layout is loaded by islandNumber and the copy plus callback
    /// run later. With an aux prefab, both run right away.
    /// </summary>
    public static void CopyIsland(GameObject islandGO, Island islandPrefab, int islandNumber, GameObject islandPrefabAux, Action callback)
    {
        bool isUsingAux = false;
        if (islandPrefabAux == null)
        {
            AssetsManager.instance.AssignIsland(islandNumber, _islandPrefab =>
             {
                 islandPrefabAux = _islandPrefab;
                 LoadCopy(isUsingAux, islandGO, islandPrefab, islandNumber, islandPrefabAux);

                 if (callback != null) callback();
             });  
        }
        else
        {
            LoadCopy(isUsingAux, islandGO, islandPrefab, islandNumber, islandPrefabAux);
            if (callback != null) callback();
        }
    }

    /// <summary>
    /// Scalar data, the base sprite and the building bases come from islandPrefab. The aux prefab
    /// supplies only the ceiling and floor positions.
    /// </summary>
    private static void LoadCopy(bool isUsingAux, GameObject islandGO, Island islandPrefab, int islandNumber, GameObject islandPrefabAux)
    {
        Island islandPrefabComponent = islandPrefabAux.GetComponent<Island>();
        Island prefabIslandComponent = islandPrefab;
        Island islandGOComponent = islandGO.GetComponent<Island>();
        islandGOComponent.OwnerId = prefabIslandComponent.OwnerId;
        islandGOComponent.Shields = prefabIslandComponent.Shields;
        islandGOComponent.IslandNumber = prefabIslandComponent.IslandNumber;
        islandGOComponent.IsUnlocked = prefabIslandComponent.IsUnlocked;
        islandGOComponent.IsCompleted = prefabIslandComponent.IsCompleted;
        islandGOComponent.StartPostion = prefabIslandComponent.StartPostion;
        // The floor is moved only together with the ceiling, so an island object that has a
        // ceiling is expected to have a floor as well.
        if (islandGOComponent.IslandCeiling != null)
        {
            islandGOComponent.IslandCeiling.transform.localPosition = islandPrefabComponent.IslandCeiling.transform.localPosition;
            islandGOComponent.IslandFloor.transform.localPosition = islandPrefabComponent.IslandFloor.transform.localPosition;
        }

        if (!isUsingAux)
            ReplaceBaseSprite(prefabIslandComponent, islandGOComponent);
        else
            ReplaceBaseSprite(islandPrefabAux.GetComponent<Island>(), islandGOComponent);

        // The loop runs over the source's base count, so the destination must have at least as
        // many bases, in the same order.
        for (int i = prefabIslandComponent.BuildingBases.Count, j = 0; j < i; j++)
            CopyBuildingBases(islandGOComponent.BuildingBases[j], prefabIslandComponent.BuildingBases[j]);

        ScaleUpActiveBuildings(ref islandGOComponent);
    }

    /// <summary>
    /// Always loads the layout for islandNumber. Scalar data comes from islandPrefab, while the
    /// base sprite and base layout come from the loaded prefab. Each base's level and damage are
    /// taken from the lists, using the base's building type as the index.
    /// </summary>
    public static void CopyIsland(GameObject islandGO, Island islandPrefab, int islandNumber, List<int> activeBuildins, List<bool> damagedBuildings, Action callback)
    {
        AssetsManager.instance.AssignIsland(islandNumber, _islandPrefabAux =>
        {
            Island islandPrefabComponent = _islandPrefabAux.GetComponent<Island>();
            Island prefabIslandComponent = islandPrefab;
            Island islandGOComponent = islandGO.GetComponent<Island>();
            islandGOComponent.OwnerId = prefabIslandComponent.OwnerId;
            islandGOComponent.Shields = prefabIslandComponent.Shields;
            islandGOComponent.IslandNumber = prefabIslandComponent.IslandNumber;
            islandGOComponent.IsUnlocked = prefabIslandComponent.IsUnlocked;
            islandGOComponent.IsCompleted = prefabIslandComponent.IsCompleted;
            islandGOComponent.StartPostion = prefabIslandComponent.StartPostion;
            if (islandGOComponent.IslandCeiling != null)
            {
                islandGOComponent.IslandCeiling.transform.localPosition = islandPrefabComponent.IslandCeiling.transform.localPosition;
                islandGOComponent.IslandFloor.transform.localPosition = islandPrefabComponent.IslandFloor.transform.localPosition;
            }
            
            ReplaceBaseSprite(islandPrefabComponent, islandGOComponent);
            for (int i = islandPrefabComponent.BuildingBases.Count, j = 0; j < i; j++)
            {
                // The type of a base's first building picks the list entry. For example, a base
                // whose buildings are type 2 reads activeBuildins[2] and damagedBuildings[2].
                int currentIndex = (int)islandPrefabComponent.BuildingBases[j].Buildings[0].BuildingType;
                CopyBuildingBases(islandGOComponent.BuildingBases[j], islandPrefabComponent.BuildingBases[j], activeBuildins[currentIndex], damagedBuildings[currentIndex]);
            }

            ScaleUpActiveBuildings(ref islandGOComponent);

            if (callback != null) callback();
        });
    }

    /// <summary>
    /// Wraps a server steal entry as island data: owner from the entry Id, layout number from its
    /// island Id, unlocked, not completed and unshielded.
    /// </summary>
    public static Island ConvertStealIslandToIsland(DBData.StealIsland stealIsland)
    {
        return new Island
        {
            OwnerId = stealIsland.Id,
            Shields = 0,
            IslandNumber = stealIsland.Island.Id,
            IsUnlocked = true,
            IsCompleted = false,
            StartPostion = Vector3.zero
        };
    }
    /// <summary>
    /// Blank island data with no owner, layout 0, unlocked and not completed, used for bot slots.
    /// </summary>
    public static Island NewIsland()
    {
        return new Island
        {
            OwnerId = string.Empty,
            Shields = 0,
            IslandNumber = 0,
            IsUnlocked = true,
            IsCompleted = false,
            StartPostion = Vector3.zero
        };
    }

    /// <summary>
    /// Copies only the scalar fields from filledIsland into emptyIsland; bases and visuals are left
    /// untouched.
    /// </summary>
    public static void CopyIslandData(Island emptyIsland, Island filledIsland)
    {
        emptyIsland.OwnerId = filledIsland.OwnerId;
        emptyIsland.Shields = filledIsland.Shields;
        emptyIsland.IslandNumber = filledIsland.IslandNumber;
        emptyIsland.IsUnlocked = filledIsland.IsUnlocked;
        emptyIsland.IsCompleted = filledIsland.IsCompleted;
        emptyIsland.StartPostion = filledIsland.StartPostion;
    }

    /// <summary>
    /// Both islands must have an "IslandBase" child with an Image. The destination takes the
    /// source's sprite, size and anchored position.
    /// </summary>
    static void ReplaceBaseSprite(Island _islandPrefabComponent, Island _islandGOComponent)
    {
        Transform goImage = _islandGOComponent.transform.Find("IslandBase");
        Transform prefabImage = _islandPrefabComponent.transform.Find("IslandBase");
        Image goImageComp = goImage.GetComponent<Image>();
        Image prefabImageComp = prefabImage.GetComponent<Image>();
        goImageComp.sprite = prefabImageComp.sprite;

        RectTransform goRect = goImage.GetComponent<RectTransform>();
        RectTransform prefabRect = prefabImage.GetComponent<RectTransform>();

        goRect.sizeDelta = new Vector2(prefabRect.sizeDelta.x, prefabRect.sizeDelta.y);
        goRect.anchoredPosition = new Vector2(prefabRect.anchoredPosition.x, prefabRect.anchoredPosition.y);
    }
    /// <summary>
    /// Swaps the spine graphic on the destination's "IslandBase" child for one built from the
    /// source's skeleton data, running over two frames as a coroutine.
    /// </summary>
    static IEnumerator ReplaceSkeletonGraphic(Island _islandPrefabComponent, Island _islandGOComponent)
    {
        GameObject islandbaseGo = _islandGOComponent.transform.Find("IslandBase").gameObject;
        GameObject.Destroy(islandbaseGo.gameObject.GetComponent<SkeletonGraphic>());

        // Destroy takes effect only at the end of the frame, so waiting lets the old component go
        // before a new one is added to the same object.
        yield return new WaitForEndOfFrame();

        _islandGOComponent.IslandSpine = islandbaseGo.AddComponent<SkeletonGraphic>();
        _islandPrefabComponent.IslandSpine = _islandPrefabComponent.GetComponentInChildren<SkeletonGraphic>(true);

        _islandGOComponent.IslandSpine.skeletonDataAsset = _islandPrefabComponent.IslandSpine.SkeletonDataAsset;
        _islandGOComponent.IslandSpine.initialSkinName = "default";
        _islandGOComponent.IslandSpine.startingAnimation = "idle";

        // Clearing the atlas assets and the data asset drops their cached data, so
        // Initialize(true) rebuilds the skeleton from the assets.
        if (_islandGOComponent.IslandSpine.skeletonDataAsset != null)
        {
            foreach (var atlasAsset in _islandGOComponent.IslandSpine.skeletonDataAsset.atlasAssets)
            {
                if (atlasAsset != null)
                {
                    atlasAsset.Clear();
                }
            }
            _islandGOComponent.IslandSpine.skeletonDataAsset.Clear();
        }

        _islandGOComponent.IslandSpine.Initialize(true);

        RectTransform goRect = islandbaseGo.GetComponent<RectTransform>();
        RectTransform prefabRect = _islandPrefabComponent.IslandSpine.GetComponent<RectTransform>();

        goRect.sizeDelta = new Vector2(prefabRect.sizeDelta.x, prefabRect.sizeDelta.y);
        goRect.anchoredPosition = new Vector2(prefabRect.anchoredPosition.x, prefabRect.anchoredPosition.y);
    }

    /// <summary>
    /// Copies one base's level, damage, position, sorting and treasure flag from the source, then
    /// refreshes building visuals and smoke.
    /// </summary>
    public static void CopyBuildingBases(BuildingBase buildingBaseGO, BuildingBase buildingBasePrefab)
    {
        // Smoke is removed from the currently active building first, because its index is
        // overwritten below.
        if (buildingBaseGO.CurrentActiveBuildingNumber > -1)
        {
            KillSmokeFX(buildingBaseGO.Buildings[buildingBaseGO.CurrentActiveBuildingNumber].gameObject);
        }

        buildingBaseGO.ButtonPosition.transform.localPosition = buildingBasePrefab.ButtonPosition.transform.localPosition;


        buildingBaseGO.CurrentActiveBuildingNumber = buildingBasePrefab.CurrentActiveBuildingNumber;

        if (buildingBaseGO.CurrentActiveBuildingNumber == -1)
        {
            buildingBaseGO.IsBuilt = false;
            buildingBaseGO.CurrentActiveBuilding = null;
        }
        else
        {
            buildingBaseGO.CurrentActiveBuilding = buildingBaseGO.Buildings[buildingBaseGO.CurrentActiveBuildingNumber];
            buildingBaseGO.IsBuilt = true;
        }

        buildingBaseGO.IsDamaged = buildingBasePrefab.IsDamaged;

        buildingBaseGO.transform.localPosition = buildingBasePrefab.transform.localPosition;
        // The source canvas is searched including inactive children, so prefab bases whose
        // canvases are disabled still give their order.
        buildingBaseGO.GetComponent<Canvas>().sortingOrder = buildingBasePrefab.GetComponentInChildren<Canvas>(true).sortingOrder;
        buildingBaseGO.HoldsMysteryTreasue = buildingBasePrefab.HoldsMysteryTreasue;
       

        // Copying each building's settings leaves it at zero scale. Only the building whose
        // CurrentBuildingNumber matches the base level is then shown.
        for (int i = buildingBasePrefab.Buildings.Count, j = 0; j < i; j++)
        {
            CopyBuildingLevels(buildingBaseGO.Buildings[j], buildingBasePrefab.Buildings[j]);
            if (buildingBaseGO.Buildings[j].CurrentBuildingNumber != buildingBaseGO.CurrentActiveBuildingNumber)
            {
                buildingBaseGO.Buildings[j].gameObject.transform.localScale = Vector3.zero;
            }
            else
            {
                buildingBaseGO.Buildings[j].gameObject.transform.localScale = Vector3.one;
            }
        }

        // Only a base that is both built and damaged gets the damaged sprite and new smoke. The
        // smoke is placed through app.ExecuteAfterActive on the base's object, and its sort order
        // comes from the prefab.
        if (buildingBaseGO.IsDamaged && buildingBaseGO.IsBuilt)
        {
            DowngradeBuilding(buildingBaseGO);
            app.ExecuteAfterActive(buildingBaseGO.gameObject, () => {
                GenerateSmokeFX(buildingBaseGO.Buildings[buildingBaseGO.CurrentActiveBuildingNumber], buildingBasePrefab.Buildings[buildingBaseGO.CurrentActiveBuildingNumber].gameObject);
            });
        }
        
        buildingBaseGO.UpdateCurrentSprite();
    }

    /// <summary>
    /// Writes the given level and damage flag into the source base itself before copying. The
    /// loaded prefab keeps these values afterwards.
    /// </summary>
    public static void CopyBuildingBases(BuildingBase buildingBaseGO, BuildingBase buildingBasePrefab, int activeBuildingNumber, bool isDamaged)
    {
        buildingBasePrefab.CurrentActiveBuildingNumber = activeBuildingNumber;
        buildingBasePrefab.IsDamaged = isDamaged;
        CopyBuildingBases(buildingBaseGO, buildingBasePrefab);
    }

    /// <summary>
    /// Copies a building's type, number, sprites and rect layout, and leaves it hidden at zero
    /// scale for the caller to show. Both buildings must have a "Destruction FX" child.
    /// </summary>
    public static void CopyBuildingLevels(Building buildingGO, Building buildingPrefab)
    {
        buildingGO.BasePosition = buildingPrefab.BasePosition;
        buildingGO.BuildingType = buildingPrefab.BuildingType;
        buildingGO.CurrentBuildingNumber = buildingPrefab.CurrentBuildingNumber;
        buildingGO.BuildingImage.sprite = buildingPrefab.BuildingImage.sprite;
        buildingGO.buildingSprite = buildingPrefab.buildingSprite;
        buildingGO.buildingDamagedSprite = buildingPrefab.buildingDamagedSprite;
        RectTransform goRect = buildingGO.GetComponent<RectTransform>();
        RectTransform prefabRect = buildingPrefab.GetComponent<RectTransform>();

        goRect.localScale = Vector3.one;
        goRect.pivot = prefabRect.pivot;
        goRect.localScale = Vector3.zero;
        goRect.sizeDelta = new Vector2(prefabRect.sizeDelta.x, prefabRect.sizeDelta.y);
        goRect.anchoredPosition = new Vector2(prefabRect.anchoredPosition.x, prefabRect.anchoredPosition.y);
        RectTransform goDestructionRect = buildingGO.transform.GetChildrenWithName("Destruction FX")[0].GetComponent<RectTransform>();
        RectTransform prefabDestructRect = buildingPrefab.transform.GetChildrenWithName("Destruction FX")[0].GetComponent<RectTransform>();
        goDestructionRect.sizeDelta = new Vector2(prefabDestructRect.sizeDelta.x, prefabDestructRect.sizeDelta.y);
        goDestructionRect.anchoredPosition = new Vector2(prefabDestructRect.anchoredPosition.x, prefabDestructRect.anchoredPosition.y);
    }

    /// <summary>
    /// Needs a level of 0 or more. It puts the damaged sprite on the active building and shows only
    /// the building matching that level.
    /// </summary>
    public static void DowngradeBuilding(BuildingBase buildingBase)
    {
        Building building = buildingBase.Buildings[buildingBase.CurrentActiveBuildingNumber];
        building.buildingImage.sprite = building.buildingDamagedSprite;
        for (int i = 0; i < buildingBase.Buildings.Count; i++)
        {
            if (buildingBase.Buildings[i].CurrentBuildingNumber != buildingBase.CurrentActiveBuildingNumber)
            {
                buildingBase.Buildings[i].transform.localScale = Vector3.zero;
            }
            else
            {
                buildingBase.Buildings[i].transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Puts the normal sprite back on the active building, reversing the sprite change made by
    /// DowngradeBuilding.
    /// </summary>
    public static void SetBuildingSpriteAfterRepair(BuildingBase buildingBase)
    {
        int buildNumber = buildingBase.CurrentActiveBuildingNumber + 1;
        Building building = buildingBase.Buildings[buildingBase.CurrentActiveBuildingNumber];
        building.buildingImage.sprite = building.buildingSprite;
    }

    /// <summary>
    /// Resets only the built bases, so unbuilt bases are left as they are.
    /// </summary>
    public static void RemoveIslandBuildings( Island island)
    {
        for (int i = island.BuildingBases.Count, j = 0; j < i; j++)
        {
            if (island.BuildingBases[j].IsBuilt)
            {
                RestartBuildingToZero(island.BuildingBases[j]);

            }
        }
    }

    /// <summary>
    /// Removes smoke, hides the active building and marks the base as unbuilt, undamaged and at
    /// level -1.
    /// </summary>
    public static void RestartBuildingToZero(BuildingBase buildingBase)
    {
        //SmokeFX
        if (buildingBase.CurrentActiveBuilding != null)
        {
            KillSmokeFX(buildingBase.CurrentActiveBuilding.gameObject);
        }

        buildingBase.CurrentActiveBuilding.gameObject.transform.localScale = Vector3.zero;
        buildingBase.IsBuilt = false;
        buildingBase.IsDamaged = false;
        buildingBase.CurrentActiveBuilding = null;
        buildingBase.CurrentActiveBuildingNumber = -1;
    }

    /// <summary>
    /// Spawns the damage smoke under the building's first child and sorts it on the building
    /// canvas's layer.
    /// </summary>
    public static void GenerateSmokeFX(Building building, GameObject buildingPrefab = null)
    {
        GameObject buildDamage = Asset.Load<GameObject>("FX/Island/DamageSmoke");
        Transform spawnPos = building.transform.GetChild(0);
        GameObject buildDamageGo = GameObject.Instantiate(buildDamage, spawnPos);
        buildDamageGo.transform.localPosition = Vector3.zero;
        ParticleSystem buildDamageParticle = buildDamageGo.GetComponent<ParticleSystem>();
        Renderer buildDamageRenderer = buildDamageParticle.GetComponent<Renderer>();
        Canvas buildingCanvas = building.GetComponentInParent<Canvas>();
        buildDamageRenderer.sortingLayerID = buildingCanvas.sortingLayerID;
        // The order is set one below the prefab base's canvas order when a prefab is given,
        // otherwise one below the building's own canvas, so the smoke draws behind that canvas.
        buildDamageRenderer.sortingOrder = buildingPrefab != null ? buildingPrefab.transform.parent.GetComponentInChildren<Canvas>(true).sortingOrder - 1 : buildingCanvas.sortingOrder - 1;
        buildDamageParticle.Play();
    }

    /// <summary>
    /// Looks for the "(Clone)" name that Instantiate gives the smoke from GenerateSmokeFX.
    /// DestroyImmediate removes it at once, so smoke added in the same frame is not found twice.
    /// </summary>
    public static void KillSmokeFX(GameObject buildingGO)
    {
        List<Transform> fxList = buildingGO.transform.GetChildrenWithName("DamageSmoke(Clone)");
        for (int i = 0; i < fxList.Count; i++)
        {
            GameObject auxGo = fxList[i].gameObject;
            fxList[i] = null;
            GameObject.DestroyImmediate(auxGo, true);
        }
    }

    /// <summary>
    /// Reports each player base's level as a Firebase user property named building_0, building_1
    /// and so on.
    /// </summary>
    public static void UpdatePlayerPropertiesFirebase()
    {
        for (int i = 0; i < app.model.IslandsModel.PlayerIsland.BuildingBases.Count; i++)
        {
            float buildingIndex = app.model.IslandsModel.PlayerIsland.BuildingBases[i].CurrentActiveBuildingNumber;
            // A damaged built base reports half a level lower. For example, level 2 damaged sends
            // "1.5", and an unbuilt base sends "-1".
            if (app.model.IslandsModel.PlayerIsland.BuildingBases[i].IsDamaged && buildingIndex > -1)
                buildingIndex -= 0.5f;

            Firebase.Analytics.FirebaseAnalytics.SetUserProperty("building_" + i, buildingIndex.ToString());
        }
    }

    /// <summary>
    /// Island n &gt; 0 gives (n - 1) * 25 + 25, which is 25n stars, and each building entry adds
    /// its level plus one. For example, island 3 with levels [0, 2, -1] gives 75 + 1 + 3 + 0 = 79.
    /// </summary>
    public static int GetStarsFromIslands(Island island)
    {
        int stars = island.IslandNumber > 0 ? (island.IslandNumber - 1) * 25 + 25 : 0 ;
        for(int i = 0; i < island.buildingsCurrentNumbers.Count; i ++)
        {
            stars += island.buildingsCurrentNumbers[i] + 1;
        }
        return stars;
    }
    /// <summary>
    /// Adds level plus one for each player base and divides by 25, so unbuilt bases add 0. For
    /// example, five bases at level 4 give 25 / 25 = 1.0.
    /// </summary>
    public static float PlayerIslandCompletedPercentage()
    {
        int stars = 0;
        foreach (var item in app.model.IslandsModel.PlayerIsland.BuildingBases)
        {
            stars += (item.CurrentActiveBuildingNumber + 1);
        }
        return stars / ((float)25);
    }
}

/// <summary>
/// Puts the MeshRenderer on this object into a chosen sorting layer and order, set from the
/// inspector, so a mesh can be ordered against other sorted renderers. The object must have a
/// MeshRenderer.
/// </summary>
public class MeshSorting : MonoBehaviour
{
    public string sortingLayerName = "Gamespace"; // Name of the sorting layer
    public int sortingOrder; // Sorting order in the layer
    private MeshRenderer tr; // Mesh Renderer

    private void Awake()
    {
        tr = GetComponent<MeshRenderer>(); // Assign renderer

        tr.sortingLayerName = sortingLayerName; // Set sorting layer
        tr.sortingOrder = sortingOrder; // Set sorting order
    }
}
