using UnityEngine;

/// <summary>
/// Scene component referenced by InGamePlayModel.objectPool; nothing in the game calls it, so it
/// has no members.
/// </summary>
public class ObjectPool : MonoBehaviour
{
}
