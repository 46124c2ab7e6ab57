/*
 * A lazily created singleton that starts the Fyber SDK on first access and keeps its object across
 * scene loads. It holds at most one interstitial and one rewarded-video request at a time. When a
 * request finishes, its OnFinished handler empties the slot, so the next call builds a fresh
 * request. Calling with autoStart while a request is still held reuses that request: its callbacks
 * are replaced and the ad is shown or queued to show on arrival.
 */
using System.Collections;
using System.Collections.Generic;
using FyberPlugin;
using UnityEngine;

public class AdsPlugin : MonoBehaviour
{
    public static AdsPlugin s_instance = null;

    public static AdsPlugin Instance
    {
        get
        {
            if(s_instance == null)
            {
                // The SDK is configured and started only here, so it starts once, on first access.
                GameObject go = new GameObject("AdsPlugin");
                s_instance = go.AddComponent<AdsPlugin>();

                FyberLogger.EnableLogging(true);
                Fyber.With("YOUR_FYBER_APP_ID")
                    .WithSecurityToken("YOUR_FYBER_SECURITY_TOKEN")
                    .Start();

                GameObject.DontDestroyOnLoad(go);
            }
            return s_instance;
        }
    }

    private AdRequest m_video;
    private AdRequest m_interstitial;

    private void OnEnable()
    {
        FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;		
    }

    private void OnDisable()
    {
        FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
    }

    public void OnNativeExceptionReceivedFromSDK(string message)
    {
        Debug.Log("ads OnNativeExceptionReceivedFromSDK : " + message);
    }

    private bool m_delayed;

    /// <summary>
    /// The 10-second wait applies only until one run has finished. Runs started before then each
    /// wait too. It must be driven by StartCoroutine.
    /// </summary>
    public IEnumerator DelayInitialization()
    {
        if (!m_delayed)
        {
            yield return new WaitForSeconds(10.0f);

            m_delayed = true;
        }
    }

    public void Interstitial(bool autoStart, System.Action successCB, System.Action<int> failCB, System.Action preloadCB = null)
    {
        if (autoStart && m_interstitial != null)
        {
            m_interstitial.OverloadCB(successCB, failCB);
            m_interstitial.ShowAd();
            return;
        }
        // A new interstitial is requested only while no video request is held; otherwise the call
        // does nothing.
        if(m_video == null)
        {
            AdRequest request = new AdRequest(autoStart, successCB, failCB, preloadCB);
            m_interstitial = request;
            // The handler clears the slot only if it still holds this request, so a newer request
            // stored there is kept.
            request.OnFinished += delegate
            {
                request.OnFinished = null;
                if (m_interstitial == request)
                {
                    m_interstitial = null;
                }
            };
            InterstitialRequester.Create().WithCallback(m_interstitial).Request();
        }
    }

    public void VideoReward(bool autoStart, System.Action successCB, System.Action<int> failCB, System.Action preloadCB = null)
    {
        // While a video request exists, no new one is made. Without autoStart, only preloadCB is
        // called, and only if the ad has already arrived.
        if (m_video != null)
        {
            if (autoStart)
            {
                m_video.OverloadCB(successCB, failCB);
                m_video.ShowAd();
            }
            else if (preloadCB != null && m_video.Loaded)
            {
                preloadCB();
            }
            return;
        }
        if(m_video == null)
        {
            m_video = new AdRequest(autoStart, successCB, failCB, preloadCB);
            // The handler reads the field at run time, not a captured local.
            m_video.OnFinished += delegate
            {
                m_video.OnFinished = null;
                m_video = null;
            };
            RewardedVideoRequester.Create().NotifyUserOnCompletion(false).WithCallback(m_video).Request();
        }
    }

    /// <summary>
    /// True only when a video request is held and its ad has arrived.
    /// </summary>
    public bool VideoLoaded()
    {
        if (m_video != null)
        {
            return m_video.Loaded;
        }
        return false;
    }
}
