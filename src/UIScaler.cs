using UnityEngine;

/// <summary>
/// Scene component referenced by BuildPopUpHandler.uiScaler; nothing in the game calls it, so it
/// has no members.
/// </summary>
public class UIScaler : MonoBehaviour
{
}
