/*
 * Serializable integer range whose property returns a random value from it.
 */
using System;
using UnityEngine;

[Serializable]
public struct MinMax
{
    public int min;
    public int max;

    public int RandomBetweenMinAndMax
    {
        get
        {
            // Unity's integer Random.Range excludes max, so min=1 and max=4 yields 1 to 3.
            return UnityEngine.Random.Range(min, max);
        }
    }
}
