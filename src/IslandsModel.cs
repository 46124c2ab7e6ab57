/*
 * Holds island state for play: the player's island, the attack target, steal islands, the building
 * base to hit, cash king tiers and chances, chest rewards, building prices and the mystery Secret
 * list. The mystery methods work together: GetCurrentIslandWithMystery finds the flagged building
 * type, HasFoundSecret checks it against Secret, and IslandMysteryOver ends the mystery after
 * three entries in Secret or a match. ResetCashKingIslands clears the cash king state on each
 * steal island. NumberOfIslands and CurrentIslandNumber both read the player island's number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IslandsModel : MVCElement, ResetableModel
{
	[SerializeField]
	private BuildingBase buildingBaseToBeHit;
	[SerializeField]
	private Island playerIsland;
	[SerializeField]
	private Island attackIsland;
	[SerializeField]
	private List<Island> stealIslands;
	[SerializeField]
	private int numberOfIslands;
	[SerializeField]
	private int currentIslandNumber;
	[SerializeField]
	private int lastUnlockedIslandNumber;
	[SerializeField]
	private List<CashKingTier> cashKingTiers;
	[SerializeField]
	private List<List<float>> cashKingTiersChance;
	public struct CashKingTier
	{
		public int min;
		public int max;
	}

	private List<int> islandChestReward;
	private List<List<List<double>>> buildingsPrices;
	private MethodSequencer islandCompletedMS;
	[SerializeField]
	private int islandCompleteGuessTries = 0;
	public bool isPowerShotEnabled = false;
	public List<int> Secret = new List<int>();
	public SocialIsland FirstAttackIsland;

	public BuildingBase BuildingBaseToBeHit
	{
		get { return buildingBaseToBeHit; }
		set { buildingBaseToBeHit = value; }
	}

	public Island PlayerIsland
	{
		get { return playerIsland; }
		set { playerIsland = value; }
	}

	public Island AttackIsland
	{
		get { return attackIsland; }
		set { attackIsland = value; }
	}

	public List<Island> StealIslands
	{
		get { return stealIslands; }
		set { stealIslands = value; }
	}

	public int NumberOfIslands
	{
		get { return playerIsland.IslandNumber; }
		set { numberOfIslands = value; }
	}

	public int CurrentIslandNumber
	{
		get { return playerIsland.IslandNumber; }
		set { currentIslandNumber = value; }
	}

	public int LastUnlockedIslandNumber
	{
		get { return lastUnlockedIslandNumber; }
		set { lastUnlockedIslandNumber = value; }
	}

	public List<CashKingTier> CashKingTiers
	{
		get { return cashKingTiers; }
		set { cashKingTiers = value; }
	}

	public List<List<float>> CashKingTiersChance
	{
		get { return cashKingTiersChance; }
		set { cashKingTiersChance = value; }
	}

	public List<int> IslandChestReward
	{
		get { return islandChestReward; }
		set { islandChestReward = value; }
	}

	public List<List<List<double>>> BuildingsPrices
	{
		get { return buildingsPrices; }
		set { buildingsPrices = value; }
	}

	public MethodSequencer IslandCompletedMS
	{
		get { return islandCompletedMS; }
		set { islandCompletedMS = value; }
	}

	public int IslandCompleteGuessTries
	{
		// Recomputes the field from Secret on each read, giving 0 when Secret is null and its
		// count otherwise, so a value given to the setter lasts only until the next read.
		get {
			if (Secret == null)
			{
				islandCompleteGuessTries = 0;
			}
			else
			{
				islandCompleteGuessTries = Secret.Count;
			}

			return islandCompleteGuessTries;
		}
		set { islandCompleteGuessTries = value; }
	}


	/// <summary>
	/// Needs stealIslands set and a CashKingIsland under each one; it clears money and the three
	/// flags on every steal island.
	/// </summary>
	public void ResetCashKingIslands()
	{
		for (int i = 0; i < stealIslands.Count; i++)
		{
			var cashKing = stealIslands[i].GetComponentInChildren<CashKingIsland>();
			cashKing.money = 0;
			cashKing.isCashKing = false;
			cashKing.wasNotSelected = false;
			cashKing.wasCaughtOnEasySteal = false;
		}
	}

	public void ResetModel()
	{
	}

	/// <summary>
	/// Reads the try count through app.model.IslandsModel, whose getter recounts Secret; three or
	/// more entries end the mystery whether or not the secret was found.
	/// </summary>
	public bool IslandMysteryOver()
	{
		if (app.model.IslandsModel.IslandCompleteGuessTries >= 3)
			return true;

		return HasFoundSecret();
	}

	public bool HasFoundSecret()
	{
		return Secret.Contains(GetCurrentIslandWithMystery());
	}

	/// <summary>
	/// Returns the building type, as an int, of the first building base flagged as holding the
	/// mystery treasure. It also returns 0 when none is flagged, so a Secret holding 0 then counts
	/// as found in HasFoundSecret.
	/// </summary>
	public int GetCurrentIslandWithMystery()
	{
		for (int i = 0; i < playerIsland.BuildingBases.Count; i++)
		{
			if (playerIsland.BuildingBases[i].HoldsMysteryTreasue)
			{
				return (int)(playerIsland.BuildingBases[i].CurrentActiveBuilding.BuildingType);
			}
		}
		return 0;
	}

	public bool WasBuildingWasSelectecOnMystery(int buildingNumber)
	{
		if (Secret.Contains(buildingNumber))
			return true;

		return false;
	}
}
