using UnityEngine;

/// <summary>
/// Controls the movement of each ui object
/// </summary>
public class UIMovementAnimator : MonoBehaviour
{
    /// <summary>
    /// The canvas that contains this UI object
    /// </summary>
    public Canvas canvas;

    /// <summary>
    /// Original position of this object
    /// </summary>
    private Vector3 positionToComeBack;

    /// <summary>
    /// Default position of this object
    /// </summary>
    private Vector3 defaultPosition;

    /// <summary>
    /// The direction where the ui object will lerp into
    /// </summary>
    public Direction direction;

    /// <summary>
    /// Set the animation type of the movement
    /// </summary>
    public UIAnimationType animationType;

    /// <summary>
    /// Correspoding easing function
    /// </summary>
    public AnimationCurve movementEasing;

    /// <summary>
    /// Durantion of the movement animation
    /// </summary>
    public float animationDuration;

    /// <summary>
    /// True if the ui is still animating
    /// </summary>
    private bool isAnimating;

    /// <summary>
    /// Captured once. Interrupts, disabling and finished exits all restore this position.
    /// </summary>
    private void Awake()
    {
        defaultPosition = GetComponent<RectTransform>().localPosition;
    }

    /// <summary>
    /// Disabling mid-animation stops the coroutines and snaps back, so the next enable starts from
    /// rest.
    /// </summary>
    private void OnDisable()
    {
        OnInterruptOrDisableActions();
    }

    private void OnInterruptOrDisableActions()
    {
        RectTransform objRect = GetComponent<RectTransform>();
        StopAllCoroutines();
        objRect.localPosition = defaultPosition;
        isAnimating = false;
    }

    /// <summary>
    /// Starts the UI movement
    /// </summary>
    [ContextMenu("StartUIMovement")]
    public void StartUIMovement()
    {
        StartUIMovement(animationType);
    }

    /// <summary>
    /// Starts the movement of each UI object
    /// </summary>
    /// <param name="type">Type of animation</param>
    /// <param name="finished">Callback function that will be called when this object has finised its movement</param>
    public void StartUIMovement(UIAnimationType type, System.Action finished = null)
    {
        // Starting while animating cancels the current move and resets to the default position
        // first.
        if (isAnimating)
            OnInterruptOrDisableActions();

        switch (type)
        {
            case UIAnimationType.EnterScreen:
                StartEnterMovement(finished);
                break;
            // Any type other than EnterScreen runs the exit movement.
            default:
                StartExitMovement(finished);
                break;
        }
    }

    /// <summary>
    /// Starts an animation to enter the screen
    /// </summary>
    private void StartEnterMovement(System.Action finished = null)
    {
        // Activated first, because Unity cannot start a coroutine on an inactive GameObject.
        gameObject.SetActive(true);
        StartCoroutine(MoveHUDIn(finished));
    }

    private void StartExitMovement(System.Action finished = null)
    {
        StartCoroutine(MoveHUDOut(finished));
    }

    /// <summary>
    /// Returns the value in pixels where this object should be, depending on the ui animatioon type
    /// </summary>
    /// <returns></returns>
    private Vector2 GetOutOfScreenPosition()
    {
        RectTransform objRect = GetComponent<RectTransform>();

        float dist;
        Vector2 pos = Vector2.zero;
        float canvasWidth = canvas.GetComponent<RectTransform>().rect.width;
        // Requires a camera tagged MainCamera.
        Vector3 screenPos = Camera.main.WorldToScreenPoint(objRect.position);

        switch (direction)
        {
            case Direction.Right:
                // Horizontal offsets use the object's width and screen x. Vertical offsets use the
                // canvas width plus 1.2 times the object's height.
                dist = objRect.rect.width;
                pos = new Vector2(screenPos.x + dist, objRect.localPosition.y);
                break;
            case Direction.Left:
                dist = objRect.rect.width;
                pos = new Vector2(-screenPos.x - dist, objRect.localPosition.y);
                break;
            case Direction.Up:
                dist = canvasWidth + (objRect.rect.height * 1.2f);
                pos = new Vector2(objRect.localPosition.x, dist);
                break;
            case Direction.Down:
                dist = canvasWidth + (objRect.rect.height * 1.2f);
                pos = new Vector2(objRect.localPosition.x, -dist);
                break;
        }
        // A direction not listed returns Vector2.zero.
        return pos;
    }

    /// <summary>
    /// Lerps thw object from out of screen position into the screen position
    /// </summary>
    /// <param name="finished">Callback function that is being called when the animation has finished</param>
    /// <returns></returns>
    private System.Collections.IEnumerator MoveHUDIn(System.Action finished = null)
    {
        RectTransform objRect = GetComponent<RectTransform>();

        float _timer = 0;
        float _duration = animationDuration;
        float acceleration = movementEasing.Evaluate(_timer / _duration);

        // The current position becomes the target. The object jumps off screen and moves back to
        // it.
        positionToComeBack = objRect.localPosition;
        objRect.localPosition = GetOutOfScreenPosition();

        isAnimating = true;
        while (_timer < _duration)
        {
            _timer += Time.deltaTime;
            acceleration = movementEasing.Evaluate(_timer / _duration);

            // Lerps from the current position each frame. The position is never snapped
            // afterwards, so exact arrival needs the curve to reach 1 at the end.
            objRect.localPosition = Vector2.Lerp(objRect.localPosition, positionToComeBack, acceleration);

            yield return null;
        }

        isAnimating = false;
        // Flips the type so the parameterless StartUIMovement toggles between enter and exit.
        animationType = UIAnimationType.ExitScreen;
        if (finished != null)
            finished();
    }

    /// <summary>
    /// Lerps the object out of the screen
    /// </summary>
    /// <param name="finished">Callback function that is being called when the animation has finished</param>
    /// <returns></returns>
    private System.Collections.IEnumerator MoveHUDOut(System.Action finished = null)
    {
        RectTransform objRect = GetComponent<RectTransform>();

        float _timer = 0;
        float _duration = animationDuration;
        float acceleration = movementEasing.Evaluate(_timer / _duration);

        positionToComeBack = GetOutOfScreenPosition();

        isAnimating = true;
        while (_timer < _duration)
        {
            _timer += Time.deltaTime;
            acceleration = movementEasing.Evaluate(_timer / _duration);

            objRect.localPosition = Vector2.Lerp(objRect.localPosition, positionToComeBack, acceleration);

            yield return null;
        }

        // The object is hidden and returned to its default position, and the next EnterScreen
        // activates it again.
        gameObject.SetActive(false);
        objRect.localPosition = defaultPosition;
        isAnimating = false;
        animationType = UIAnimationType.EnterScreen;
        if (finished != null)
            finished();
    }

    /// <summary>
    /// Moves the object off screen instantly, without animating or changing isAnimating.
    /// </summary>
    public void PlaceOutOfScreen()
    {
        RectTransform objRect = GetComponent<RectTransform>();

        objRect.localPosition = GetOutOfScreenPosition();
    }
}
