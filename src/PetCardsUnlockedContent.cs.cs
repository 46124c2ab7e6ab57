/*
 * Cards-unlocked popup for a pet. The title and text keys combine the pet type and level, the
 * chest skin comes from a level-0 chest of that type, and the base class fills in the cards.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;

public class PetCardsUnlockedContent : CardsUnlockedContent {

	[SerializeField] SkeletonAnimation m_chestSpine;

	public void Setup(DBData.Pet pet, List<Card> cards) {
		m_title.text = Localization.Instance.GetText("unlocked_title_newCards_" + pet.PetType + "_" + pet.Level);
		m_text.text = Localization.Instance.GetText("unlocked_desc_newPetCards_" + pet.PetType + "_" + pet.Level);
		GetChestUtils.SetChestSkin(new PetChest(pet.PetType, 0), m_chestSpine);
		FillCards(cards);
	}
}
