/*
 * Drives the tutorial's animated hand: it shows or hides the Spine hand with its button and mask,
 * places the fingertip, and waits for the player to tap the button or swipe in a set direction. A
 * setup call (SetHandTapGesture, SetHandTapRouletteGesture or SetHandSwipe) wires the button or
 * swipe event to a handler. That handler hides the hand, runs the stored action delegate and asks
 * the TutorialManager for the next hand action. The TutorialManager reference is fetched in Start,
 * so the other methods rely on Start having run in a scene that has one.
 */
using System;
using Spine.Unity;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// This manager has all the methods to control all the touches and swipes which are seen in the tutorial flow.
/// </summary>
public partial class TutorialHandManager : MVCElement
{
	public SkeletonGraphic handSpine;
	public RectTransform handSpineFingerTip;
    public RectTransform handSpineMask;
    /// <summary>
    /// Invoked without a null check by PostClickActions, so it must be set before any tap or
    /// matching swipe can fire.
    /// </summary>
    public Action _currentHandAction = null;
    public Action _currentHandRouletteAction = null;
    public Button _button;
    private TutorialManager tutorialManager;
    /// <summary>
    /// Direction that SetHandSwipe waits for; Swipedhand ignores swipes in any other direction.
    /// </summary>
    private Direction swipeDirection;


    private void Start()
    {
        // The cast assumes app.scene is an MVCMainScene; with no tutorial manager in it, the field
        // stays null.
        MVCMainScene MainScene = (MVCMainScene)app.scene;
        if (MainScene.tutorialManager)
        {
           
            tutorialManager = MainScene.tutorialManager.GetComponent<TutorialManager>();
           
        }
    }

    public void InitiateActions()
    {
      tutorialManager.GetNextHandAction();
    }
    
    public void InitiateRouletteActions()
    {
    }

    void Touchedhand()
    {
      // SetHandSwipe also wires the button to this method, so dropping the swipe handler here
      // stops a later swipe from running the action again.
      app.hudManager.interactionManager.OnSwipeEvent -= Swipedhand;
      PostClickActions();
    }

    void TouchedRouletteHand()
    {
        PostRouletteClickActions();
    }

    bool HasTouchedhand(int layer)
    {

        // Returns true for every layer except UIBuyWorker.
        if (LayerMask.LayerToName(layer) != "UIBuyWorker")
            return true;
        return false;
    }

    void PostClickActions()
    {
        handSpine.gameObject.Deactivate();
      
        _currentHandAction();
        
        // Once gameStatus reaches TutorialComplete the action still runs, but the step counter no
        // longer advances and no next action is requested.
        if(app.gameStatus<GameStatus.TutorialComplete)
        {
            tutorialManager.tutorialSteps++;
            tutorialManager.GetNextHandAction();
        }
        
      
    }

    void PostRouletteClickActions()
    {
        handSpine.gameObject.Deactivate();

        _currentHandRouletteAction();
         // Unlike PostClickActions, the next action is requested without advancing tutorialSteps.
         tutorialManager.GetNextHandAction();
        app.view.rouletteView.SpinRoulette(false);
    }

    


    public  void SetHandSpineAnimation(string animation,float delay=0f)
    {
        // The skeleton is reset, then the animation loops on track 0; the hand is shown after the
        // delay, immediately when it is 0.
        handSpine.Initialize(false);
        handSpine.AnimationState.SetAnimation(0, animation, true);

        this.ExecuteDelayed(EnableHand, delay);
       
    }

    public void EnableHand()
    {
      
        // Applies the newly set animation state before the hand becomes visible.
        handSpine.Update(0);
        handSpine.gameObject.SetActive(true);
        _button.gameObject.SetActive(true);
        if (handSpineMask != null)
            handSpineMask.gameObject.Activate();

    }
    public void DisableHand()
    {

        handSpine.gameObject.SetActive(false);
        _button.gameObject.SetActive(false);
        if (handSpineMask != null)
            handSpineMask.gameObject.Deactivate();
    }


    public void SetHandTapGesture()
    {
        handSpine.raycastTarget = true;
        _button.onClick.RemoveAllListeners();
        _button.onClick.AddListener(Touchedhand);
    }

    public void SetHandTapRouletteGesture()
    {
        handSpine.raycastTarget = true;
        _button.onClick.RemoveAllListeners();
        _button.onClick.AddListener(TouchedRouletteHand);
    }


    public void SetHandSwipe(Direction direction)
    {
        // The hand graphic stops catching raycasts during a swipe, while the button still accepts
        // a tap that counts as done.
        handSpine.raycastTarget = false;
        _button.onClick.RemoveAllListeners();
        _button.onClick.AddListener(Touchedhand);
        swipeDirection = direction;
        // The handler is removed before it is added, so it is subscribed at most once.
        app.hudManager.interactionManager.OnSwipeEvent -= Swipedhand;
        app.hudManager.interactionManager.OnSwipeEvent += Swipedhand;
    }

    void Swipedhand(Direction direction)
    {
        // If the expected direction is Left, a Right swipe does nothing and the handler stays
        // subscribed.
        if (swipeDirection == direction)
        {
            app.hudManager.interactionManager.OnSwipeEvent -= Swipedhand;
            PostClickActions();
        }

    }

    public void StartBuySequence()
    {
        // With an empty buy sequence, the build sequence is ended instead of showing the hand.
        if (tutorialManager.buildingBuySequence.Count > 0)
        {
            SetHandTapGesture();
            _currentHandAction = BuyBuildingFromSequence;
           // After 0.01 seconds the fingertip and overlay mask move to the first building in the
           // sequence.
           this.ExecuteDelayed( () =>
            {
                handSpineFingerTip.transform.position = tutorialManager.buildingBuySequence[0].transform.position;
                tutorialManager.overlayMask.position = tutorialManager.buildingBuySequence[0].transform.position;
                tutorialManager.overlayWithMask.Activate();
                handSpine.gameObject.Activate();
            }, 0.01f);
        }
        else
        {

            tutorialManager.BuildSequenceEnded();
        }
    }

  void  BuyFromListHandAction()
    {
         
        _currentHandAction = BuyBuildingFromSequence;


        handSpine.gameObject.Deactivate();
        // The build popup opens while the hand is hidden; the hand reappears over the first
        // building 0.01 seconds later.
        app.hudManager.OpenBuildPopUp();

        this.ExecuteDelayed(() =>
        {

            handSpineFingerTip.transform.position = tutorialManager.buildingBuySequence[0].transform.position;
            tutorialManager.overlayMask.position = tutorialManager.buildingBuySequence[0].transform.position;
            tutorialManager.overlayWithMask.Activate();
            handSpine.gameObject.Activate();
        }, 0.01f);

    }


    public void SetHandPosition(Vector3 pos)
    {
        handSpineFingerTip.transform.position = pos;
    }

    public void SetHandLocalPosition(Vector3 pos)
    {
        handSpineFingerTip.transform.localPosition = pos;
    }

    public void SetHandRotation(Vector3 rot)
    {
        handSpineFingerTip.transform.localEulerAngles = rot;
    }

    public void DisableHandTapGesture()
    {
        handSpine.raycastTarget = false;
        // Only clears the button wiring; the hand stays visible until DisableHand is called.
        _button.onClick.RemoveAllListeners();
    }

}
