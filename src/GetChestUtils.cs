using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chest looks, moves and loot numbers shared by the chest popup, the chest slots and the unlock
/// popups. Looks come from InGameObjectReferences.chestReference (per chest type) and loot
/// numbers from TreasuresModel.ChestLoot (per chest type and level).
/// </summary>
public static class GetChestUtils
{
	private static MVCApplication app { get { return MVCApplication.instance; } }

	/// <summary>
	/// The popup shows four chest slots; chests past the fourth wait to be opened, swapped or
	/// discarded (see MVCMainScene.CheckChests: "max 4 slots with 1 used leaves 3").
	/// </summary>
	public static int GetMaxAmountChest()
	{
		return 4;
	}

	/// <summary>
	/// Switches the skeleton to the chest type's data asset, then calls cb.
	/// </summary>
	public static void SetChestSkin(IChest chest, SkeletonAnimation chestSpine, Action cb = null)
	{
		// Every Spine skeleton has the "default" skin.
		chestSpine.SwitchDataAssetAndReset(GetChestReference(chest.chestType).DataAsset, "default");

		if (cb != null)
			cb();
	}

	public static Sprite GetChestSprite(Chest chestType)
	{
		if (chestType == Chest.Empty)
			return app.inGameObjectReferences.EmptyChestSprite;

		return GetChestReference(chestType).ChestSprite;
	}

	/// <summary>
	/// The name is the one treasure_chestsFull is written with ("treasure_chest" + type).
	/// </summary>
	public static void SetChestName(TextMeshProUGUI chestName_bot, TextMeshProUGUI chestName_top, IChest chest)
	{
		string chestName = Localization.Instance.GetText("treasure_chest" + chest.chestType);
		chestName_bot.text = chestName;
		chestName_top.text = chestName;
	}

	/// <summary>
	/// The two name layers take the chest type's materials, indexed by the Chest value.
	/// </summary>
	public static void SetChestNameVisual(TextMeshProUGUI chestName_bot, TextMeshProUGUI chestName_top, IChest chest)
	{
		chestName_bot.fontMaterial = app.model.TreasuresModel.ChestMaterials_bot[(int)chest.chestType];
		chestName_top.fontMaterial = app.model.TreasuresModel.ChestMaterials_top[(int)chest.chestType];
	}

	/// <summary>
	/// Shows the chest and moves it to the first position; onCompleteMethod is then called on host.
	/// </summary>
	public static void MoveChestToFirstPosition(SkeletonAnimation chestSpine, RectTransform chestFirstPosition, GameObject host, string onCompleteMethod)
	{
		chestSpine.gameObject.Activate();
		iTween.MoveTo(chestSpine.gameObject, iTween.Hash("position", chestFirstPosition.position, "time", 1f, "easeType", iTween.EaseType.easeOutSine, "oncomplete", onCompleteMethod, "oncompletetarget", host));
	}

	public static void MoveChestToCenter(SkeletonAnimation chestSpine, RectTransform centerOfScreen)
	{
		iTween.MoveTo(chestSpine.gameObject, iTween.Hash("position", centerOfScreen.position, "time", 1f, "easeType", iTween.EaseType.easeInOutSine));
	}

	/// <summary>
	/// The chest flies into the slot and shrinks away in 0.5 s (the popup resets its scale to 45
	/// for the next chest); onCompleteMethod is then called on host, with onCompleteParam when
	/// given.
	/// </summary>
	public static void MoveChestToInventory(GameObject chest, Vector3 target, GameObject host, string onCompleteMethod, Vector3? onCompleteParam = null)
	{
		Hashtable moveArgs = iTween.Hash("position", target, "time", 0.5f, "easeType", iTween.EaseType.easeInSine, "oncomplete", onCompleteMethod, "oncompletetarget", host);
		if (onCompleteParam.HasValue)
			moveArgs.Add("oncompleteparams", onCompleteParam.Value);

		iTween.MoveTo(chest, moveArgs);
		iTween.ScaleTo(chest, iTween.Hash("scale", Vector3.zero, "time", 0.5f, "easeType", iTween.EaseType.easeInSine));
	}

	/// <summary>
	/// One mini card per card in the chest: the first TotalCards children show, the rest hide.
	/// </summary>
	public static void SortMiniCards(Transform miniCardsHolder, IChest chest, TextMeshProUGUI cardsAmount)
	{
		int totalCards = (int)app.model.TreasuresModel.ChestLoot[chest.chestType][chest.level]["TotalCards"];

		for (int i = 0; i < miniCardsHolder.childCount; i++)
			miniCardsHolder.GetChild(i).gameObject.SetActive(i < totalCards);

		cardsAmount.text = totalCards.ToString();
	}

	/// <summary>
	/// Takes the next card to deal, lowest rarity first, or null when none is left.
	/// </summary>
	public static Card GetNextCard(Dictionary<CardRarity, List<Card>> cardsToReceive)
	{
		foreach (CardRarity rarity in Enum.GetValues(typeof(CardRarity)))
		{
			List<Card> cards;
			if (cardsToReceive.TryGetValue(rarity, out cards) && cards.Count > 0)
			{
				Card card = cards[0];
				cards.RemoveAt(0);
				return card;
			}
		}
		return null;
	}

	/// <summary>
	/// Shows earnImage with the icon of the card's resource, offset from the host.
	/// </summary>
	public static void ShowEarnIcon(Card card, Vector3 offset, GameObject earnImage, GameObject host)
	{
		ResourceImgColor resourceReference = app.inGameObjectReferences.GetResourceImageColor(card.GetResource());
		if (resourceReference != null)
			earnImage.GetComponent<Image>().sprite = resourceReference.sprite;

		earnImage.transform.position = host.transform.position + offset;
		earnImage.SetActive(true);
	}

	/// <summary>
	/// Cubic ease-out from b by c over d: fast start, slow finish.
	/// </summary>
	public static float OutCubic(float t, float b, float c, float d)
	{
		return c * ((t = t / d - 1) * t * t + 1) + b;
	}

	/// <summary>
	/// Cubic ease-out that overshoots the end by about 10% and settles back on it.
	/// </summary>
	public static float OutBackCubic(float t, float b, float c, float d)
	{
		float s = 1.70158f;
		return c * ((t = t / d - 1) * t * ((s + 1) * t + s) + 1) + b;
	}

	public static void SetChestIdleAnimation(SkeletonAnimation chestSpine)
	{
		chestSpine.AnimationState.SetAnimation(0, "idle_closed", true);
	}

	/// <summary>
	/// The first card's opening; later cards play "give_card", and both settle on "idle_open".
	/// </summary>
	public static void SetOpenChestAnimation(SkeletonAnimation chestSpine)
	{
		chestSpine.Initialize(false);
		chestSpine.AnimationState.SetAnimation(0, "open", false);
		chestSpine.AnimationState.AddAnimation(0, "idle_open", true, 0f);
	}

	/// <summary>
	/// Loot keys per rarity are the rarity name plus "Min", "Max" or "Chance", e.g. "RareMin".
	/// Every level of a chest's loot needs them for every CardRarity.
	/// </summary>
	public static float GetMinCardsValueInChest(IChest chest, CardRarity rarity)
	{
		return app.model.TreasuresModel.ChestLoot[chest.chestType][chest.level][rarity + "Min"];
	}

	public static float GetMaxCardsValueInChest(IChest chest, CardRarity rarity)
	{
		return app.model.TreasuresModel.ChestLoot[chest.chestType][chest.level][rarity + "Max"];
	}

	public static float GetChanceCardsValueInChest(IChest chest, CardRarity rarity)
	{
		return app.model.TreasuresModel.ChestLoot[chest.chestType][chest.level][rarity + "Chance"];
	}

	private static ChestReference GetChestReference(Chest chestType)
	{
		ChestReference[] references = app.inGameObjectReferences.chestReference;
		for (int i = 0; i < references.Length; i++)
		{
			if (references[i].ChestType == chestType)
				return references[i];
		}
		return default(ChestReference);
	}
}
