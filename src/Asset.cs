/*
 * Wraps Unity's Resources loading and unloading in static helpers. LoadAsync starts a Resources
 * request and hands it to a Downloader component on a new GameObject, whose coroutine checks once
 * per frame until the request is done, then casts the loaded asset to T and passes it to the
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Asset
{
    public static void UnloadAsset(UnityEngine.Object obj)
    {
        Resources.UnloadAsset(obj);
    }

    public static T Load<T>(string path) where T : UnityEngine.Object
    {
        return Resources.Load<T>(path);
    }

    public static T[] LoadAll<T>(string path) where T : UnityEngine.Object
    {
        return Resources.LoadAll<T>(path);
    }

    public static void LoadAsync<T>(string path, Action<T> objCB) where T : UnityEngine.Object
    {
        ResourceRequest request = Resources.LoadAsync<T>(path);

        Asset.Downloader.Create(request, objCB);
    }

    private class Downloader : MonoBehaviour
    {
        public static void Create<T>(ResourceRequest request, Action<T> objCB) where T : UnityEngine.Object
        {
            // Coroutines need a live MonoBehaviour, so each async load creates its own GameObject
            // named RsrLoader to run the wait.
            Asset.Downloader downloader = new GameObject("RsrLoader").AddComponent<Asset.Downloader>();

            downloader.StartCoroutine(downloader.WaitRequest(request, objCB));
        }

        IEnumerator WaitRequest<T>(ResourceRequest request, Action<T> objCB) where T : UnityEngine.Object
        {
            while (!request.isDone)
            {
                yield return null;
            }

            // The cast yields null when nothing was loaded at the path, so the callback receives
            // null rather than failing.
            objCB((T)request.asset);
        }
    }
}
