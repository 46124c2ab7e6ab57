/*
 * Queues unlock popups and shows them one at a time. Each Setup method instantiates a content
 * prefab under m_contentParent, hides it and appends it to m_contentsToShow; the card variants
 * skip empty lists. ShowPopup disables touches, plays the lock-break Spine animation, opens the
 * scroll when that animation completes and activates the head item. With an empty queue it calls
 * the stored callback instead. Close hides the popup and, after 0.5 s, destroys the head item,
 * re-enables touches and calls ShowPopup again. The queue therefore drains one item per Close
 * until the callback fires.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FeatureUnlockedHUDHandler : MVCElement {
	public Transform m_contentParent;
	public Animator m_unlockAnimator;
	public Spine.Unity.SkeletonGraphic m_lockSpine;
	public CardsUnlockedContent m_cardsUnlockedPrefab;
	public PetCardsUnlockedContent m_petCardsUnlockedPrefab;
	public PetUnlockedContent m_petUnlockedPrefab;
	public GenericImageUnlockedContent m_genericImageUnlockedPrefab;
	public PetChestUnlockedContent m_petChestUnlockedContent;

	List<FeatureUnlockedPopupContent> m_contentsToShow = new List<FeatureUnlockedPopupContent>();

	GameObject m_childShowing;
	/// <summary>
	/// Kept so that Close can re-enter ShowPopup with the same callback.
	/// </summary>
	Action m_nothingToShow;

	public void SetupToShowCards(List<Card> cards) {
		if (cards.Count > 0) {
			CardsUnlockedContent cl = Instantiate(m_cardsUnlockedPrefab, m_contentParent);
			cl.gameObject.Deactivate();
			cl.Setup(cards);
			m_contentsToShow.Add(cl);
		}
	}

	public void SetupToShowPetCards(DBData.Pet pet, List<Card> cards) {
		if (cards.Count > 0) {
			PetCardsUnlockedContent pcl = Instantiate(m_petCardsUnlockedPrefab, m_contentParent);
			pcl.gameObject.Deactivate();
			pcl.Setup(pet, cards);
			m_contentsToShow.Add(pcl);
		}
	}

	public void SetupPetUnlocked(List<PetType> petType) {
		// An empty list returns before any pet is levelled up.
		if (petType.Count <= 0) {
			return;
		}

		// Every listed pet is levelled up, but only the first one gets a popup.
		for (int i = 0; i < petType.Count; i++)
            app.controller.petController.LevelUpPet(petType[i]);

        PetUnlockedContent pul = Instantiate(m_petUnlockedPrefab, m_contentParent);
		pul.gameObject.Deactivate();
        pul.Setup(petType[0]);
		m_contentsToShow.Add(pul);
	}

	public void SetupGenericImageUnlocked(GenericImageUnlockedContent.type type) {
		GenericImageUnlockedContent gcpc = Instantiate(m_genericImageUnlockedPrefab, m_contentParent);
		gcpc.gameObject.Deactivate();
		gcpc.Setup(type);
		m_contentsToShow.Add(gcpc);
	}

	public void SetupPetChestUnlocked(PetChest petChest) {
		PetChestUnlockedContent pcucp = Instantiate(m_petChestUnlockedContent, m_contentParent);
		pcucp.gameObject.Deactivate();
		pcucp.Setup(petChest);
		m_contentsToShow.Add(pcucp);
	}

	public void ShowPopup(Action nothingToShow) {
		m_nothingToShow = nothingToShow;
		SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
		if (m_contentsToShow.Count > 0) {
			app.hudManager.interactionManager.DisableAllTouches();
			gameObject.SetActive(true);
			m_unlockAnimator.SetTrigger("show");
			m_lockSpine.Initialize(false);
			SoundManager.instance.PlaySoundEffect("Play_LockBreak");
			// SetAnimation returns a new track entry each time, so this Complete handler is
			// attached to this play only and does not pile up.
			m_lockSpine.AnimationState.SetAnimation(0, "Unlock", false).Complete += delegate (Spine.TrackEntry track) {
				m_unlockAnimator.SetTrigger("openScroll");
			};
			// Only the head of the queue is activated; the rest stay hidden until later Close
			// calls.
			m_contentsToShow[0].gameObject.Activate();
		} else {
			m_nothingToShow();
		}
	}

	public void Close() {
		m_unlockAnimator.SetTrigger("hide");
		SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
		// The content is destroyed only after 0.5 s, once the "hide" trigger has had time to play.
		this.ExecuteDelayed(delegate {
			if (m_contentsToShow.Count > 0) {
				Destroy(m_contentsToShow[0].gameObject);
				m_contentsToShow.RemoveAt(0);
			}
			gameObject.SetActive(false);
			app.hudManager.interactionManager.EnableAllTouches();
			// If items remain, this disables touches again straight after enabling them; otherwise
			// it runs the callback.
			ShowPopup(m_nothingToShow);
		}, 0.5f);
	}

}
