/*
 * Stores the player's shield and star counts as doubles and a serialized cash king island
 * reference; ResetModel leaves all three unchanged.
 */
using Spine;
using UnityEngine;

public class GameplayModel : MVCElement, ResetableModel
{
	private double shields;
	private double stars;
	[SerializeField]
	private Island cashKingIsland;

	public double Shields
	{
		get { return shields; }
		set { shields = value; }
	}

	public double Stars
	{
		get { return stars; }
		set { stars = value; }
	}

	public Island CashKingIsland
	{
		get { return cashKingIsland; }
		set { cashKingIsland = value; }
	}

	public void ResetModel()
	{
	}
}
