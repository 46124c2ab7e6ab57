/*
 * Holds per-match battle state: game-over and special-time flags, combo level and bar, enemy,
 * object pool and battlefield positions. ResetModel clears these, except enemy, pool, canNotify
 * and the index and count settings, which keep their values.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGamePlayModel : MVCElement, ResetableModel
{
	public bool isGameOver = false;

	public int comboLevel = 0;
	public int comboBarValue = 0;

	public GameObject enemy;

	public bool isSpecialTime = false;

	public ObjectPool objectPool;

	public List<bool> canNotify;

	public List<Transform> battleFieldPositions = new List<Transform>();

	public int lastIndexInsideBattleField = 6;
	public int firstIndexInsideBattleField = 1;
	public int standardAttackDistance = 2;
	public int numberOfPreCachedRewardedVideos = 1;

	public void ResetModel()
	{
		comboLevel = 0;
		comboBarValue = 0;
		isGameOver = false;
		battleFieldPositions.Clear();
		isSpecialTime = false;
	}
}
