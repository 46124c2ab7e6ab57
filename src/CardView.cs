/*
 * Builds a card's visuals from a Card model. AssembleCard starts four sprite loads through
 * CardImage, then yields once per frame until every load has reported back through its callback.
 * After that it fills in the localized title and rarity text. It then picks one of two description
 * layouts and calls the caller's callback last. The two layouts are an icon plus an amount for pet
 * and resource cards, and plain text for all other cards.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;

public class CardView : MonoBehaviour 
{
	[SerializeField] private Image m_titleBackground;
	[SerializeField] private TextMeshProUGUI m_titleText;
	[SerializeField] private Image m_cardFront;
	[SerializeField] private Image m_cardBack;
	[SerializeField] private Image m_cardResourceImage;
	[SerializeField] private TextMeshProUGUI m_cardBottom;
	[SerializeField] private GameObject m_textDescription;
	[SerializeField] private TextMeshProUGUI m_cardDescription;
	[SerializeField] private GameObject m_imageDescription;
	[SerializeField] private Image m_imgDescImage;
	[SerializeField] private TextMeshProUGUI m_imageDescText;

	/// <summary>
	/// Must be run as a coroutine. Because assembleCB is called only at the end, callers can keep
	/// the view hidden until it is complete.
	/// </summary>
	public System.Collections.IEnumerator AssembleCard(Card card, Action assembleCB)
	{
		MVCApplication app = MVCApplication.instance;

		string rarity = card.rarity.ToString();

		// One per CardImage call below. Each load's callback decrements this counter, so the wait
		// loop ends only once all four have fired.
		int countImages = 4;

		CardImage("Card_Front_"+ rarity,m_cardFront,() => countImages--);
		CardImage("Card_Back",m_cardBack, () => countImages--);
		CardImage("Card_TitleBox_"+ rarity,m_titleBackground,() => countImages--);
		CardImage(card.GetResourceString(),m_cardResourceImage,() => countImages--);

		while (countImages > 0)
		{
			yield return null;
		}

		m_titleText.text = Localization.Instance.GetText ("cards_"+card.title);
		m_cardBottom.text = Localization.Instance.GetText("cardsRarity_"+rarity.ToLower());

		var titleColor = app.inGameObjectReferences.GetRarityColor(card.rarity);

		// Pet and resource cards show a resource icon and a "+amount" label. Every other card type
		// shows its description text.
		if (card is PetCard || card is ResourceCard) {
			ShowImageDescription(card);
		}else{
			ShowTextDescription(card);
		}

		assembleCB();
	}

	/// <summary>
	/// Exactly one of the two description panels stays active.
	/// </summary>
	private void ShowTextDescription(Card card) {
		this.m_imageDescription.Deactivate();
		this.m_textDescription.Activate();
		this.m_cardDescription.text = card.GetDescription();
	}

	private void ShowImageDescription(Card card) {
		this.m_textDescription.Deactivate();
		this.m_imageDescription.Activate();
		var resFeedbacks = MVCApplication.instance.inGameObjectReferences.GetResourceImageColor(card.GetResource());
		m_imgDescImage.sprite = resFeedbacks.sprite;
		m_imageDescText.color = resFeedbacks.textColor;
		// For example, a value of 250 is shown as "+" followed by the formatted number.
		m_imageDescText.text = "+"+NumberFormatter.ToFormattedString(card.value,false);
	}

	/// <summary>
	/// When no Image is assigned, the callback still runs at once, so AssembleCard's counter still
	/// reaches zero.
	/// </summary>
	public void CardImage(string name, Image cardComponent, System.Action imageCB)
	{
		if(cardComponent)
		{
			AssetsManager.instance.AssignImage(cardComponent, "cardimages", name, imageCB);
		}
		else
		{
			imageCB();
		}
	}
}
