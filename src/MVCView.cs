/*
 * Holds inspector-assigned references to the in-game views, among them the roulette, deck, pet and
 * reward-video views.
 */
using UnityEngine;

public class MVCView : MVCElement{

    #region "MEMBERS"
    public GameObject IngameplayView;
    public RouletteView rouletteView;
    public DeckView deckView;
    public RewardVideoView rewardVideoView;
    public Transform canvas;
    public PetView petView;
    #endregion
}
