using UnityEngine;

/// <summary>
/// Added to a building that has just been built or upgraded: it grows from nothing to full size
/// (buildings are shown and hidden by their scale, as in IslandUtils) and then removes itself.
/// </summary>
public class ScaleUpBuilding : MonoBehaviour
{
    void Start()
    {
        transform.localScale = Vector3.zero;
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easeType", iTween.EaseType.easeOutBounce));
        Destroy(this, 0.5f);
    }
}
