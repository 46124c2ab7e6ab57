/// <summary>
/// Direction of a UIMovementAnimator movement; anything but EnterScreen moves out.
/// </summary>
public enum UIAnimationType
{
    EnterScreen,
    ExitScreen
}
