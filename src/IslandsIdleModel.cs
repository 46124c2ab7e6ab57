/*
 * Holds idle-economy state and tuning: last interaction and current dates, the piggy bank amount,
 * and per-worker and per-island lists for worker rates, cost multipliers, wallet sizes, worker
 * counts and prices. The lists are serialized or assigned from outside, and each is indexed by a
 * worker or island number, so every index used must be in range. GetWorkerPrice combines the rate
 * lists with the island's multiplier. GetTotalPiggyBankLimit reads the wallet size for the
 * player's island through app.model.IslandsModel. ResetModel keeps every value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IslandsIdleModel : MVCElement, ResetableModel
{
	[SerializeField]
	private DateTime lastInteraction;
	[SerializeField]
	private DateTime currentDate;
	[SerializeField]
	private double piggyBankAmount;
    [SerializeField]
    private double teste;
    [SerializeField]
	private List<int> initialWorkerRates;
	[SerializeField]
	private List<int> increaseWorkerRates;
	[SerializeField]
	private int updatedIsland = -1;
	[SerializeField]
	private List<float> rateToCostMultipliers;
	[SerializeField]
	private List<int> walletSizes;
	[SerializeField]
	private List<int> workersPerIslands;
	[SerializeField]
	private List<int> workersPrices;
	[SerializeField]
	private int minimumAmmountToCollect = 5000;

	public struct jsonFieldNames
	{
		public const string initialWorkerRates = "Idle_InitialWorkerRate";
		public const string increaseWorkerRates = "Idle_IncreaseWorkerRate";
		public const string rateToCostMultipliers = "Idle_RateToCostMultiplier";
		public const string walletSizes = "Idle_WalletSize";
	}

	public DateTime LastInteraction
	{
		get { return lastInteraction; }
		set { lastInteraction = value; }
	}

	public DateTime CurrentDate
	{
		get { return currentDate; }
		set { currentDate = value; }
	}

	public double PiggyBankAmount
	{
		get { return piggyBankAmount; }
		set { piggyBankAmount = value; }
	}

	/// <summary>
	/// Shares the piggyBankAmount field with PiggyBankAmount; use this setter when the workers HUD
	/// must show the new value, and the plain one when it must not.
	/// </summary>
	public double PiggyBankAmountUpdateHUD
	{
		get { return piggyBankAmount; }
		set { 
            piggyBankAmount = value;
            app.hudManager.screenNavigationHandler.workersHUDHandler.UpdateIdlePiggyValue(piggyBankAmount);
        }
	}

	public List<int> InitialWorkerRates
	{
		get { return initialWorkerRates; }
		set { initialWorkerRates = value; }
	}

	public List<int> IncreaseWorkerRates
	{
		get { return increaseWorkerRates; }
		set { increaseWorkerRates = value; }
	}

	public int UpdatedIsland
	{
		get { return updatedIsland; }
		set { updatedIsland = value; }
	}

	public List<float> RateToCostMultipliers
	{
		get { return rateToCostMultipliers; }
		set { rateToCostMultipliers = value; }
	}

	public List<int> WalletSizes
	{
		get { return walletSizes; }
		set { walletSizes = value; }
	}

	public List<int> WorkersPerIslands
	{
		get { return workersPerIslands; }
		set { workersPerIslands = value; }
	}
	public List<int> WorkersPrices
	{
		get { return workersPrices; }
		set { workersPrices = value; }
	}

	public int MinimumAmmountToCollect
	{
		get { return minimumAmmountToCollect; }
		set { minimumAmmountToCollect = value; }
	}

	/// <summary>
	/// Returns the multiplier times the rate gained over the previous worker: (init[w] +
	/// inc[w]*island) - (init[w-1] + inc[w-1]*island). Worker 0 has no previous worker, so lastTax
	/// stays 0. Example: init [10,30], inc [2,5], island 1, multiplier 1.5, worker 1: lastTax 12,
	/// step 18, stack 5, price 1.5*23 = 34.5. workerNumber must index both rate lists and
	/// islandNumber the multiplier list.
	/// </summary>
	public float GetWorkerPrice(int islandNumber, int workerNumber)
	{
		float lastTax = 0;
		if (workerNumber > 0)
		{
			lastTax = initialWorkerRates[workerNumber - 1] + increaseWorkerRates[workerNumber - 1] * islandNumber;
		}

		float taxByStep = (initialWorkerRates[workerNumber] - lastTax);
		float taxBySteck = increaseWorkerRates[workerNumber] * islandNumber;
		float ratio = rateToCostMultipliers[islandNumber];

		return ratio * (taxByStep + taxBySteck);
	}

	public void ResetModel()
	{
	}

	/// <summary>
	/// Reads the wallet size at the player's island number, widened from int; that island number
	/// must index walletSizes.
	/// </summary>
	public long GetTotalPiggyBankLimit()
	{
		return walletSizes[app.model.IslandsModel.PlayerIsland.IslandNumber];
	}
}
