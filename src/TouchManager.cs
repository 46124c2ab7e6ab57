/*
 * Holds a static instance slot and an event that passes the touched GameObject.
 */
using UnityEngine;

public class TouchManager : MonoBehaviour
{
    public static TouchManager Instance;
    public delegate void OnTouch(GameObject gameObject);
    public event OnTouch OnTouchEvent;

    RaycastHit2D hit;
    Vector2 mainTouch;
    void Update()
    {
    }
}
