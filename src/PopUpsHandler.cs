/*
 * Holds references to the game's popups and shared overlays, so other code can reach them in one
 * place. It also owns the loading spinner, which is turned on and off through its parent object,
 * and the screen fader trigger.
 */
using Spine.Unity;
using UnityEngine;

public class PopUpsHandler : UnityEngine.MonoBehaviour {
	public BuildPopUpHandler buildPopUp;
	public LowerMessageBoxPopUp BottomMessageBox;
	public ChestPopupHandler chestPopUp;
	public SocialHUDHandler attackTargetSocialHUD;
	public AttackSocialList attackSocialList;
	public StoreHUDHandler storePopup;
	public GameObject rewardsPopUp;
	public Animator screenFader;
	public SocialPopup socialPopup;
	public NewsfeedList newsfeedPopup;
	public FacebookHudHandler facebookPopup;
	public SkeletonGraphic loadingSpine;
	public PetHUDHandler petPopup;
	public PetListHUDHandler petListPopup;
	public RateUsHUDHandler rateUsPopup;
	public ContextualOfferHUD contextualOfferPopup;
	public OutOfSpinsContextualHUD outOfSpinsContextualHUD;
	public FeatureUnlockedHUDHandler featureUnlockPopup;
	public QuestHUDManager petQuestsPopup;
	public ContextualPopupHUDHandler contextualPopup;

	public void OpenLoadingOnRequest() {
		// Reinitializing restarts the spinner from a clean state each time it opens, before the
		// loop animation is set.
		loadingSpine.Initialize(false);
		loadingSpine.AnimationState.SetAnimation (0, "loading_loop", true);
		loadingSpine.transform.parent.gameObject.Activate ();
	}
	public void CloseLoadingOnRequest() {
		loadingSpine.transform.parent.gameObject.Deactivate ();
	}

	/// <summary>
	/// Fades the screen while the raid islands swap in; the trigger name is the fader animator's, chosen here.
	/// </summary>
	public void FadeScreen() {
		screenFader.SetTrigger ("fade");
	}
}
