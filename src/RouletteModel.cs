/*
 * Holds the roulette's spin timing, multipliers, upgrade tables and references to the wheel, its
 * button and text. The fill methods push per-slice values and chances from the wheelSliceValues
 * and wheelSliceChances dictionaries into the Roulette, looked up by string keys "Slice1" to
 * "Slice6" plus "Attack", "Steal", "Shield" and "Spins". Values are indexed by
 * rouletteUpgradeLevel and chances by the RouletteType. The timing helpers derive whole seconds
 * from secondsToFillSpin and secondsPassed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RouletteModel : MVCElement, ResetableModel
{

	public enum SliceNames
	{
		Gold1,
		Gold2,
		Gold3,
		Gold4,
		Gold5,
		Wish,
		Guardians,
		MoreSpins
	}

	public int spinsLeft;
	public float secondsToFillSpin;
	public Roulette rouletteReference;
	public Button spinRouletteButton;
	public Text spinsLeftText;
	public DateTime nextWaveCompletionDate;
	public double timeToCompleteWave;
	public double secondsPassed;

	public List<DateTime> rouletteFutureSpins;
	public bool isRouletteAcelerating;

	public int spinsPerSession;

	// UPGRADES
	public Dictionary<string, List<int>> wheelSliceChances;
	public Dictionary<string, List<int>> wheelSliceValues;
	public List<int> wheelUpgradeOrder;

	public TimeSpan ServerTimeDifference;

	public float rouletteHeight;

	public int currentMultiplier = 1;
	public int maxMultiplier = 2;

	public int rouletteUpgradeLevel;
	public int rouletteMaxSpins = 50;
	public int rouletteWinsPerSlice = 6;
	public int spinsPerWave = 6;

	public int SpinsLeft
	{
		get { return spinsLeft; }
		set { spinsLeft = value; }
	}

	public void ResetModel()
	{
	}

	/// <summary>
	/// Remaining seconds, truncated toward zero: secondsToFillSpin 60 and secondsPassed 42.7 give
	/// 17.
	/// </summary>
	public int GetTimeUntilSpinFill()
	{
		return (int)(secondsToFillSpin - secondsPassed);
	}

	/// <summary>
	/// The expression reduces to secondsPassed, so this returns elapsed seconds truncated: 60 and
	/// 42.7 give 42.
	/// </summary>
	public int GetTimeUntilSpinFillReversed()
	{
		return (int)(secondsToFillSpin - (secondsToFillSpin - secondsPassed));
	}

	/// <summary>
	/// Values are written before chances; both read rouletteUpgradeLevel or the type as list
	/// indices.
	/// </summary>
	public void FillRouletteData(RouletteType type = RouletteType.Default)
	{
		FillRouletteSliceValue();
		FillRouletteSliceChances(type);
	}

	/// <summary>
	/// Each "SliceN" list needs more entries than rouletteUpgradeLevel; a missing key throws
	/// KeyNotFoundException.
	/// </summary>
	public void FillRouletteSliceValue()
	{
		for (int i = 0; i < 6; i++)
		{
			string goldName = "Gold" + (i + 1);
			string sliceName = "Slice" + (i + 1);
			rouletteReference.ChangeSliceValue(goldName, wheelSliceValues[sliceName][rouletteUpgradeLevel]);
		}
	}

	/// <summary>
	/// Shows the wheel unless the bottom screen is Attack, Steal or Construction, or the chest
	/// popup is active and enabled.
	/// </summary>
	public void SetRouletteVisibility()
	{
		BottomGameScreens screen = app.hudManager.screenNavigationHandler.currentBottomGameScreen;

		if (screen != BottomGameScreens.Attack
			&& screen != BottomGameScreens.Steal
			&& screen != BottomGameScreens.Attack
			&& screen != BottomGameScreens.Construction
			&& !app.hudManager.popUpsHandler.chestPopUp.isActiveAndEnabled
		)
		{
			rouletteReference.gameObject.Activate();
		}
		else
		{
			rouletteReference.gameObject.Deactivate();
		}
	}

	/// <summary>
	/// Returns how much the slice grew at the current upgrade level: Slice3 values [100,150,220] at
	/// level 2 give 220-150 = 70. Level 0 would index -1 and throw.
	/// </summary>
	public int GetGoldSliceUpgradeValue(int goldSliceNumber)
	{
		string sliceName = "Slice" + goldSliceNumber;
		int currValue = wheelSliceValues[sliceName][rouletteUpgradeLevel];
		int prevValue = wheelSliceValues[sliceName][rouletteUpgradeLevel - 1];
		return currValue - prevValue;
	}

	/// <summary>
	/// Six gold slices use "SliceN" keys, Attack, Steal and Shield use their own names as keys, and
	/// the MoreSpins slice reads the "Spins" key; each list is indexed by the enum value of type.
	/// </summary>
	public void FillRouletteSliceChances(RouletteType type)
	{
		string goldName;
		string sliceName;

		for (int i = 0; i < 6; i++)
		{
			goldName = "Gold" + (i + 1);
			sliceName = "Slice" + (i + 1);
			rouletteReference.ChangeSliceChance(goldName, wheelSliceChances[sliceName][(int)type]);
		}
		//Attack
		goldName = "Attack";
		sliceName = goldName;
		rouletteReference.ChangeSliceChance(goldName, wheelSliceChances[sliceName][(int)type]);
		//Steal
		goldName = "Steal";
		sliceName = goldName;
		rouletteReference.ChangeSliceChance(goldName, wheelSliceChances[sliceName][(int)type]);
		//Shield
		goldName = "Shield";
		sliceName = goldName;
		rouletteReference.ChangeSliceChance(goldName, wheelSliceChances[sliceName][(int)type]);
		//Spins
		goldName = "MoreSpins";
		sliceName = "Spins";
		rouletteReference.ChangeSliceChance(goldName, wheelSliceChances[sliceName][(int)type]);
	}

	/// <summary>
	/// wheelUpgradeOrder maps the upgrade level to a gold slice number: order [3,1,...] at level 0
	/// yields slice "Gold3".
	/// </summary>
	public SliceComponent GetNextSliceToUpgrade()
	{
		return rouletteReference.GetSliceByName("Gold" + wheelUpgradeOrder[rouletteUpgradeLevel]);
	}
}
