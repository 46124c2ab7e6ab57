/*
 * Turns pointer input into taps and four-way swipes and routes the back key. Each frame it reads
 * one pointer, either mouse button 0 in the editor or the first touch on mobile, records the start
 * position and compares it with the release position in viewport space. A swipe always raises
 * OnSwipeEvent, and it drives screen navigation only if gestures on its axis are enabled, which
 * they are not until an Enable method runs. The back key runs the most recently added priority
 * action, or raises OnBackButtonEvent when there is none. The remaining methods switch the two
 * touch blockers and the pet quests panel button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public enum Direction
{
    Left,
    Right,
    Up,
    Down
}

public class InteractionManager : MVCElement
{
    public GameObject touchBlocker;
    public GameObject touchBlockerButButtons;
    /// <summary>
    /// Both hold screen pixels while tracking and are overwritten with viewport coordinates when
    /// the touch ends.
    /// </summary>
    Vector3 fp;   //First finger position
    Vector3 lp;   //Last finger position

    public delegate void OnTouch();
    public delegate void OnSwipe(Direction direction);
    public delegate void OnBackButton();

    public OnTouch OnTouchEvent;
    public OnSwipe OnSwipeEvent;
    public OnBackButton OnBackButtonEvent;

    /// <summary>
    /// When true, the Escape key is ignored entirely, priority actions included.
    /// </summary>
    public bool BlockBackButton;

    protected bool verticalGesturesDisabled = true;
    protected bool horizontalGesturesDisabled = true;

    /// <summary>
    /// Measured in viewport units, so on a 1080-pixel-wide screen a horizontal swipe needs more
    /// than 108 pixels.
    /// </summary>
    float dragDistance = 0.1f;  //minimum distance for a swipe to be registered
    IMTouchPhase _touchPhase;
    enum IMTouchPhase
    {
        NONE,
        Start,
        Move,
        End
    }

    /// <summary>
    /// Used as a stack: BackButton always takes the last entry added.
    /// </summary>
    private List<System.Action> m_backButtonPriorityAction = new List<System.Action>();

    bool IsEditor()
    {
        return Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.LinuxEditor;
    }

    public void AddBackButtonPriority(System.Action action)
    {
        m_backButtonPriorityAction.Add(action);
    }

    /// <summary>
    /// List.Remove drops the first equal delegate and ignores one that is not in the list.
    /// </summary>
    public void RemoveBackButtonPriority(System.Action action)
    {
        m_backButtonPriorityAction.Remove(action);
    }

    private void ResetSwipe()
    {
        // Collapses start and end to the current pointer, so a press already in progress is
        // measured from here.
        fp = GetPosition();
        lp = GetPosition();
    }

    IMTouchPhase GetTouchPhase()
    {
 
        if (Application.isEditor)
        {
            // In the editor only the press and release frames register and held frames fall back
            // to NONE, so a swipe is measured from the press position to the release position.
            if (Input.GetMouseButtonDown(0))
            {
                if (_touchPhase == IMTouchPhase.NONE)
                {
                    _touchPhase = IMTouchPhase.Start;
                }
                else
                {
                    _touchPhase = IMTouchPhase.Move;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                _touchPhase = IMTouchPhase.End;
            }
            else
            {
                _touchPhase = IMTouchPhase.NONE;
            }
        }
        else if (Application.isMobilePlatform)
        {
            // Reset every frame; Stationary and Canceled touches leave NONE, so a canceled touch
            // yields neither a swipe nor a tap.
            _touchPhase = IMTouchPhase.NONE;

            if (Input.touchCount >= 1)
            {
                switch (Input.GetTouch(0).phase)
                {
                    case TouchPhase.Began:
                        _touchPhase = IMTouchPhase.Start;
                        break;
                    case TouchPhase.Moved:
                        _touchPhase = IMTouchPhase.Move;
                        break;
                    case TouchPhase.Ended:
                        _touchPhase = IMTouchPhase.End;
                        break;
                }
            }
        }
        return _touchPhase;
    }

    Vector3 GetPosition()
    {
        if (Application.isEditor)
        {
            return Input.mousePosition;
        }
        else if (Application.isMobilePlatform)   //mobile test, for apparently mouse Input on device, don't work at all, so back to (0,0,0)
        {
            if (Input.touchCount > 0)
            {
                return Input.GetTouch(0).position;
            }
            else
            {
                return Vector3.zero;
            }
        }
        return Input.mousePosition;
    }

    void Update()
    {
        // On Android the system back button arrives as KeyCode.Escape.
        if (Input.GetKeyUp(KeyCode.Escape) && !BlockBackButton)
        {
            BackButton();
        }

        if (GetTouchPhase() == IMTouchPhase.Start)
        {
            fp = GetPosition();
            lp = GetPosition();
        }
        else if (GetTouchPhase() == IMTouchPhase.Move)
        {
            lp = GetPosition();
        }
        else if (GetTouchPhase() == IMTouchPhase.End)
        {
            lp = GetPosition();

            // Converting to viewport units makes the swipe threshold independent of resolution.
            fp = Camera.main.ScreenToViewportPoint(fp);
            lp = Camera.main.ScreenToViewportPoint(lp);

            // E.g. fp (0.2, 0.5) and lp (0.6, 0.55): dx 0.4 exceeds 0.1 and exceeds dy 0.05, so
            // this is a right swipe. Equal dx and dy count as vertical.
            if (Mathf.Abs(lp.x - fp.x) > dragDistance || Mathf.Abs(lp.y - fp.y) > dragDistance)
            {//If the movement was Horizontal
                if (Mathf.Abs(lp.x - fp.x) > Mathf.Abs(lp.y - fp.y))
                {   //If the movement was to the right)
                    if (lp.x > fp.x)
                    {
                        Swipe(Direction.Right);
                    }
                    else
                    {   //Else going left
                        Swipe(Direction.Left);
                    }
                }
                else
                {   //the movement was Vertical
                    if (lp.y > fp.y)
                    {   //If the movement was up
                        Swipe(Direction.Up);
                    }
                    else
                    {   //Else going down
                        Swipe(Direction.Down);
                    }
                }
            }
            else if (OnTouchEvent != null)
            {
                OnTouchEvent();
            }
        }
    }

    void Swipe(Direction direction)
    {
        // Listeners hear every swipe, even when the navigation below is disabled for that axis.
        if (OnSwipeEvent != null)
        {
            OnSwipeEvent(direction);
        }

        switch (direction)
        {
            case Direction.Up:
                // Swiping up moves to the lower screens, and swiping down moves to the upper ones.
                if (!verticalGesturesDisabled)
                    app.hudManager.screenNavigationHandler.GoToLowerScreens(true);
                break;
            case Direction.Down:
                if (!verticalGesturesDisabled)
                    app.hudManager.screenNavigationHandler.GoToUpperScreens();
                break;
            case Direction.Left:
                if (!horizontalGesturesDisabled)
                    app.hudManager.screenNavigationHandler.LeftSwipe();
                break;
            case Direction.Right:
                if (!horizontalGesturesDisabled)
                    app.hudManager.screenNavigationHandler.RightSwipe();
                break;
        }
    }

    public virtual void DisableGestures()
    {
        horizontalGesturesDisabled = true;
        verticalGesturesDisabled = true;
    }

    public void EnableOnlyVerticalGesture()
    {
        ResetSwipe();
        horizontalGesturesDisabled = true;
        verticalGesturesDisabled = false;
    }

    public void EnableOnlyHorizontalGesture()
    {
        ResetSwipe();
        horizontalGesturesDisabled = false;
        verticalGesturesDisabled = true;
    }

    public virtual void EnableGestures()
    {
        ResetSwipe();
        horizontalGesturesDisabled = false;
        verticalGesturesDisabled = false;
    }

    /// <summary>
    /// Hides both blockers but leaves the gesture flags as they are.
    /// </summary>
    public virtual void EnableTouchesOnly()
    {
        touchBlocker.Deactivate();
        touchBlockerButButtons.Deactivate();
        app.hudManager.popUpsHandler.petQuestsPopup.CheckMissionsAvailability();
    }

    public virtual void EnableAllTouches()
    {
        EnableGestures();

        touchBlocker.Deactivate();
        touchBlockerButButtons.Deactivate();
        app.hudManager.popUpsHandler.petQuestsPopup.CheckMissionsAvailability();
    }

    /// <summary>
    /// The panel button is made non-interactable directly; the enable paths call
    /// CheckMissionsAvailability rather than restoring it here.
    /// </summary>
    public virtual void DisableAllTouches()
    {
        DisableGestures();

        touchBlocker.Activate();
        touchBlockerButButtons.Deactivate();
        app.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.GetComponent<Button>().interactable = false;
    }

    public virtual void DisableTouchesButButtons()
    {
        DisableGestures();
        touchBlockerButButtons.Activate();
    }
    public virtual void EnableTouchBlocker()
    {
        app.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.GetComponent<Button>().interactable = false;
        touchBlocker.Activate();
    }
    public virtual void DisableTouchBlocker()
    {
        touchBlocker.Deactivate();
        touchBlockerButButtons.Deactivate();
        app.hudManager.popUpsHandler.petQuestsPopup.CheckMissionsAvailability();
    }
    public virtual void BackButton()
    {
        if (m_backButtonPriorityAction.Count > 0)
        {
            // E.g. after adding A and then B, the first back press runs B, the next runs A, and
            // the third raises OnBackButtonEvent.
            var action = m_backButtonPriorityAction[m_backButtonPriorityAction.Count - 1];
            action();
            // Removed after the call, so an action that removes itself leaves nothing for this
            // line to remove.
            RemoveBackButtonPriority(action);
        }
        else if (OnBackButtonEvent != null)
        {
            OnBackButtonEvent();
        }
    }
}

//The information that will be passed as parameter by the notifications when changes in the HUD Display
public class NotifiableHUD
{
    public EnumHelper.HUDIndex hudIndex;
    public string hudName;
    /// <summary>
    /// Untyped, so receivers must cast it to the handler type they expect.
    /// </summary>
    public object refHUD;
}
