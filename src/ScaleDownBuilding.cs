using UnityEngine;

/// <summary>
/// Added to the building an upgrade replaces: it shrinks to nothing, which hides it as IslandUtils
/// does, and then removes itself.
/// </summary>
public class ScaleDownBuilding : MonoBehaviour
{
    void Start()
    {
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.zero, "time", 0.5f, "easeType", iTween.EaseType.easeInSine));
        Destroy(this, 0.5f);
    }
}
