/*
 * Base class for scene elements that get in-game notifications and an MVC start signal. Once
 * enabled, it waits for the application reference, then registers itself with the controller's
 * scene list and subscribes MVCStart to the start event. Disabling undoes both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class InGamePlayNotifiable : MVCElement
{
    public abstract void OnInGamePlayNotification(string action, Object target, params object[] data);
    public abstract void MVCStart();

    void OnEnable()
    {
        StartCoroutine(WaitForMVCApplication());
    }

    IEnumerator WaitForMVCApplication()
    {
        // Polls once per frame until the application reference is available, so registration can
        // happen later than OnEnable.
        while (app == null)
        {
            yield return new WaitForEndOfFrame();
        }

        app.controller.sceneControllers.Add(this);
        app.mvcStart += MVCStart;
    }

    void OnDisable()
    {
        // The null checks let disable run during teardown, when the application or its controller
        // may already be gone.
        if(app != null)
        {
            app.mvcStart -= MVCStart;
            if (app.controller != null && app.controller.sceneControllers != null)
            {
                app.controller.sceneControllers.Remove(this);
            }
        }
    }
}
