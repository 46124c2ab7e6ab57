// Stand-in for the Unity Logs Viewer (Reporter): the game only keeps a reference to it, so it is an empty component.
using UnityEngine;

public class Reporter : MonoBehaviour
{
}
