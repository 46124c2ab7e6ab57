/*
 * Inspector-set references and state flags for one island view; it has no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class IdleIsland : MonoBehaviour
{
	public Image islandImage;
    public bool isCurrentIsland;
    public bool isLocked;
    public RectTransform idleIslandRect;
    public bool isComingSoon;
    public RectTransform workersAnchor;
}
