/*
 * Extends the social panel handler with inspector references for an attack entry: attack count,
 * description, stolen amount, cannon, island and a choose button. Panel filling defers to the base
 * handler.
 */
using DBData;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AttackSocialHUDHandler : SocialHUDHandler 
{
	public string UserId;

	public TextMeshProUGUI numberOfAttacks;
	public TextMeshProUGUI descriptionText;
	public bool hasStoleFromYou;
	public TextMeshProUGUI amountStolenText;
	public bool isIslandEmpty;
	public GameObject cannonObject;
	public GameObject islandObject;
	public Button btnChoose;

	protected override void FillSocialPanelData(bool shortName)
	{
		base.FillSocialPanelData(shortName);
	}

	void SetNumberOfAttacks()
	{
	}

	void SetEmptyIsland()
	{
	}
}
