using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes a GameObject in place with random offsets around its local position, then puts it back.
/// It runs on MVCApplication by itself, so callers may drop the instance.
/// </summary>
public class Shaker
{
    /// <summary>
    /// The first number is taken as the strength (local units) and the second as the time in
    /// seconds: an island (0.25) then shakes less than its buildings (1) for the same 0.5 s
    /// (IslandsController.AddShakeToIsland).
    /// </summary>
    public Shaker(GameObject target, float strength, float time)
    {
        MVCApplication.instance.StartCoroutine(Shake(target.transform, strength, time));
    }

    IEnumerator Shake(Transform target, float strength, float time)
    {
        Vector3 origin = target.localPosition;
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            // The target can be destroyed mid-shake, e.g. when a raid's islands are cleared.
            if (!target)
                yield break;
            target.localPosition = origin + new Vector3(Random.Range(-strength, strength), Random.Range(-strength, strength), 0f);
            yield return null;
        }

        if (target)
            target.localPosition = origin;
    }
}
