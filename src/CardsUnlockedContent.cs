/*
 * Fills the "new cards unlocked" popup. It shows a title and text keyed by the player's island
 * number, then places up to five card views under a parent transform. Each card view becomes
 * visible only after its own assembly finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CardsUnlockedContent : FeatureUnlockedPopupContent
{
	public CardView m_cardPrefab;
	public Transform m_cardsParent;

	public void Setup(List<Card> cards)
	{
		m_title.text = Localization.Instance.GetText("unlocked_title_newCards_" + app.model.IslandsModel.PlayerIsland.IslandNumber);
		m_text.text = Localization.Instance.GetText("unlocked_desc_newCards_" + app.model.IslandsModel.PlayerIsland.IslandNumber);
		FillCards(cards);
	}

	protected void FillCards(List<Card> cards)
	{
		// Caps the display at five cards. For example, a list of eight shows the first five.
		var count = Mathf.Min(5,cards.Count);

		for (int i = 0; i < count; i++)
		{
			var cardView = Instantiate(m_cardPrefab, m_cardsParent);
			// Clearing ignoreLayout makes each spawned card take part in the parent's layout
			// group.
			cardView.GetComponent<LayoutElement>().ignoreLayout = false;

			// The coroutine is started on the application object rather than on the new view.
			// Activation happens in the callback, so a half-loaded card is never shown.
			app.StartCoroutine(cardView.AssembleCard(cards[i],()=>
			{
				cardView.gameObject.Activate();
			}));
		}
}
}
