/*
 * Wraps one ad request and its callbacks. The requester reports through OnAdAvailable,
 * OnAdNotAvailable or OnRequestError. A ready ad starts at once if autoStart was set or ShowAd was
 * called; otherwise the preload callback fires. Every instance listens to the static AdFinished
 * event. Any outcome ends in Dispose, which clears the callbacks, unsubscribes and raises
 * OnFinished so the owner can drop the request.
 */
using System;
using UnityEngine;
using FyberPlugin;


public class AdRequest : RequestCallback
{
    private Ad m_ad;

    private Action m_successCB;

    private Action<int> m_failCB;
    private Action m_preloadedCB;

    public Action OnFinished;

    private bool m_autoStart;

    /// <summary>
    /// Every live request hears the shared AdFinished event, so this flag is what ties a finished
    /// ad to the request that started it.
    /// </summary>
    private bool m_started = false;

    public bool Loaded = false;

    public AdRequest(bool autoStart, Action successCB, Action<int> failCB, Action preloadCB)
    {
        m_successCB = successCB;
        m_failCB = failCB;
        m_preloadedCB = preloadCB;
        m_autoStart = autoStart;
        Loaded = false;
        // This static subscription is removed only in Dispose.
        FyberCallback.AdFinished += OnAdFinished;
    }

    public void OverloadCB(System.Action successCB, System.Action<int> failCB)
    {
        // A null argument keeps the callback already stored.
        if (successCB != null)
        {
            m_successCB = successCB;
        }

        if (failCB != null)
        {
            m_failCB = failCB;
        }
    }

    public void ShowAd()
    {
        // Setting the flag even when no ad has arrived yet means OnAdAvailable starts the ad as
        // soon as it comes.
        m_autoStart = true;
        if (m_ad != null)
        {
            m_started = true;
            m_ad.Start();
        }
    }

    public void OnAdAvailable(Ad ad)
    {
        Loaded = true;
        m_ad = ad;

        if (m_autoStart)
        {
            m_started = true;
            m_ad.Start();
        }
        else if (m_preloadedCB != null)
        {
            m_preloadedCB();
            // After a preload the success callback is cleared, so a later success reaches the
            // caller only if OverloadCB supplies a new one.
            m_successCB = null;
        }
    }

    public void OnAdNotAvailable(AdFormat adFormat)
    {
        Loaded = false;

        if (m_failCB != null)
        {
            m_failCB(ErrorCode.FYBER_AD_NOT_AVAILABLE);
        }
        Dispose(this);
    }

    public void OnRequestError(RequestError error)
    {
        Loaded = false;

        Debug.Log("OnRequestError : " + error.Description);

        if (m_failCB != null)
        {
            m_failCB(ErrorCode.FYBER_UNKNOWN_ERROR);
        }
        Dispose(this);
    }
	
    public void OnAdFinished(AdResult result)
    {
        // A request whose own ad was never started ignores ads finished by other requests.
        if (!m_started)
        {
            return;
        }
        // Success needs both an OK status and this exact message; any other result goes to the
        // fail callback.
        if (result.Status == AdStatus.OK && result.Message == "CLOSE_FINISHED")
        {
            if (m_successCB != null)
            {
                m_successCB();
            }
        }
        else if (m_failCB != null)
        {
            m_failCB(ErrorCode.FYBER_AD_NOT_FINISHED);
        }
        Dispose(this);
    }

    public static void Dispose(AdRequest request)
    {
        request.m_ad = null;

        request.m_successCB = null;
        request.m_failCB = null;
        request.m_preloadedCB = null;

        FyberCallback.AdFinished -= request.OnAdFinished;

        // OnFinished is raised last, after the request is fully cleared and unsubscribed.
        if (request.OnFinished != null)
        {
            request.OnFinished();
        }
    }
}
