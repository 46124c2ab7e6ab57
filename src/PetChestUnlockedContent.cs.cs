using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using TMPro;

public class PetChestUnlockedContent : FeatureUnlockedPopupContent {

	[SerializeField] GameObject m_cardsPrefab;
	[SerializeField] Transform m_cardsParent;
	[SerializeField] SkeletonAnimation m_chestSpine;
	[SerializeField] TextMeshProUGUI m_textMeshCardNumbers;
	[SerializeField] Animator m_cardNumbersAnimator;

	float m_prevCards;
	float m_curCards;
	float m_maxCards;

	List<GameObject> m_cards = new List<GameObject>();

	/// <summary>
	/// Card numbers come from the chest loot table. The previous count is taken from the row for
	/// the level below, or 0 at level 0. Both rows are clamped to the last row, so a level
	/// beyond the table uses the maximum. One card slot is created for every card at the maximum
	/// level.
	/// </summary>
	public void Setup(PetChest petChest) {
		GetChestUtils.SetChestSkin(petChest, m_chestSpine);
		Dictionary<string, float> prevLevelStats = null;
		if (petChest.level > 0) {
			prevLevelStats = app.model.TreasuresModel.ChestLoot[petChest.chestType][Mathf.Min(app.model.TreasuresModel.ChestLoot[petChest.chestType].Count - 1, petChest.level - 1)];
		}
		Dictionary<string, float> curStats = app.model.TreasuresModel.ChestLoot[petChest.chestType][Mathf.Min(app.model.TreasuresModel.ChestLoot[petChest.chestType].Count - 1, petChest.level)];

		m_prevCards = prevLevelStats == null ? 0f : prevLevelStats["TotalCards"];
		m_curCards = curStats["TotalCards"];
		m_maxCards = app.model.TreasuresModel.ChestLoot[petChest.chestType][app.model.TreasuresModel.ChestLoot[petChest.chestType].Count - 1]["TotalCards"];
		m_textMeshCardNumbers.text = m_prevCards.ToString();

		for (int i = 0; i < m_maxCards; i++) {
			GameObject card = Instantiate(m_cardsPrefab, m_cardsParent, false);
			card.Activate();
			m_cards.Add(card);
		}
	}

	/// <summary>
	/// The animations restart every time the popup activates this content, and the cards are
	/// destroyed again on disable.
	/// </summary>
	void OnEnable() {
		StartCoroutine(EnableEffects());
	}

	IEnumerator EnableEffects() {
		while (!this.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		for (int i = 0; i < m_cards.Count; i++) {
			Animator cardAnimator = m_cards[i].GetComponent<Animator>();
			// Slot i is either already owned (i < previous count) and shown instantly, newly
			// gained (i < current count) and animated in, or left hidden. For example, with
			// previous 3, current 5 and maximum 8, slots 0-2 are shown, 3-4 are animated and 5-7
			// stay hidden.
			if (i < m_prevCards) {
				cardAnimator.SetTrigger("onscreen");
			}

			else if (i < m_curCards) {
				cardAnimator.SetTrigger("show");
			}
		}
		m_cardNumbersAnimator.SetTrigger("show");
		// The label keeps the old count until the 7 s reveal has finished.
		yield return new WaitForSeconds(7f);
		m_textMeshCardNumbers.text = m_curCards.ToString();
	}


	void OnDisable() {
		for (int i = m_cards.Count - 1; i >= 0; i--) {
			GameObject card = m_cards[i];
			m_cards.RemoveAt(i);
			Destroy(card);
		}
	}
}
