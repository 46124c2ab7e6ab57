/*
 * Holds the key timer and chest state loaded from the server treasures record. SecondsToKey is
 * clamped to MaxKeysToClaimBase times SecondsToCraftKey, and the available keys and the time to
 * the next key are derived from it. The chest slots and per-type wallet are read by the startup
 * chest checks.
 */
using System.Collections.Generic;
using DBData;
using UnityEngine;
using TMPro;

public class TreasuresModel : MVCElement
{
    #region Fields
    
    private double secondsToKey;
    private double chestIndexValue;
    private double moneySpent;
    private double moneySpentCache;
    private int currentChestIndex;
    private double indexIncreasePerIsland;
    public int MaxKeysToClaimBase;
    public double SecondsToCraftKey;

    public List<Chest> ChestDropCycle = new List<Chest>();

    public List<Material> ChestMaterials_bot = new List<Material>();
    public List<Material> ChestMaterials_top = new List<Material>();

    public Dictionary<Chest, List<Dictionary<string, float>>> ChestLoot = new Dictionary<Chest, List<Dictionary<string, float>>>();

    #endregion

    #region Getters and Setters

    public double SecondsToKey
    {
        get
        {
            return secondsToKey;
        }
        set
        {
            // Clamps to the range 0 to TotalSecondsLimit, so with 3 keys at 600 seconds each the
            // limit is 1800, 2000 is stored as 1800 and -5 as 0.
            if (value > TotalSecondsLimit)
            {
                value = TotalSecondsLimit;
            }
            else if (value < 0)
            {
                value = 0;
            }

            secondsToKey = value;
        }
    }

    public double SecondsToNextKey
    {
        get
        {
            // Time left in the current key: 1300 seconds at 600 per key gives 600 - 100 = 500, and
            // an exact multiple gives a full 600.
            return SecondsToCraftKey - (secondsToKey % SecondsToCraftKey);
        }
    }

    public double IndexIncreasePerIsland
    {
        get
        {
            return indexIncreasePerIsland;
        }
        set
        {
            indexIncreasePerIsland = value;
        }
    }


    public double LimitOfSeconds
    {
        get
        {
            return app.model.TreasuresModel.MaxKeysToClaimBase * app.model.TreasuresModel.MaxKeysToClaimBase;
        }
        set
        {
            ;
        }
    }

    public bool isLimitTimePassed
    {
        get
        {
            return SecondsToKey > TotalSecondsLimit;
        }
        set
        {
            ;
        }
    }

    public double TotalSecondsLimit
    {
        get
        {
            return this.MaxKeysToClaimBase * this.SecondsToCraftKey;
        }
    }

    public int KeysAvailable
    {
        get
        {
            // Whole keys earned, rounded down, so 1800 / 600 gives 3.
            return Mathf.FloorToInt((float)(app.model.TreasuresModel.SecondsToKey / app.model.TreasuresModel.SecondsToCraftKey));
        }
    }

    public double ChestIndexValue
    {
        get
        {
            return chestIndexValue;
        }
        set
        {
            chestIndexValue = value;
        }
    }

    public double MoneySpent
    {
        get
        {
            return moneySpent;
        }
        set
        {
            // Setting MoneySpent also resets the cache to the same value.
            moneySpent = moneySpentCache = value;
        }
    }

    public double MoneySpentCache
    {
        get
        {
            return moneySpentCache;
        }
        set
        {
            moneySpentCache = value;
        }
    }

    public int CurrentChestIndex
    {
        get
        {
            return currentChestIndex;
        }
        private set
        {
            currentChestIndex = value;
        }
    }

    public List<int> ChestsWallet
    {
        get;
        private set;
    }

    public List<Chest> ChestSlots
    {
        get;
        private set;
    }
    #endregion

    #region Public Methods

    public void LoadModel(Treasures treasures)
    {
        // The clamp reads MaxKeysToClaimBase and SecondsToCraftKey, so those must be set before
        // loading; the lists are assigned by reference, so the model shares them with the
        // treasures record.
        this.SecondsToKey = treasures.KeySeconds;
        this.CurrentChestIndex = treasures.IndexProgress;
        this.ChestsWallet = treasures.Chests;
        this.MoneySpent = treasures.MoneySpent;
        this.MoneySpentCache = treasures.MoneySpent;
        this.ChestSlots = treasures.ChestSlots;
        // Called last, after every field has been assigned from the record.
        TreasuresUtils.AddSecondsToKey(treasures.LastInteraction, treasures.CurDate);
    }

    public int GetKeysPerChest(IChest iChest)
    {
        // The lookup throws if the chest type is missing or its level falls outside the list.
        return (int)this.ChestLoot[iChest.chestType][iChest.level]["Keys"];
    }

    #endregion
}
