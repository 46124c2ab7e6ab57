// Stand-in for the Fyber ads SDK (FyberPlugin): a requested ad is always available on the next frame, and starting it ends at once as watched to the end (AdFinished with OK / "CLOSE_FINISHED").
using System;
using UnityEngine;

namespace FyberPlugin
{
    public static class FyberLogger
    {
        internal static bool s_Enabled;

        public static void EnableLogging(bool shouldLog)
        {
            s_Enabled = shouldLog;
        }

        internal static void Log(string message)
        {
            if (s_Enabled)
            {
                Debug.Log("Fyber: " + message);
            }
        }
    }

    public class Fyber
    {
        readonly string m_AppId;

        Fyber(string appId)
        {
            m_AppId = appId;
        }

        public static Fyber With(string appId)
        {
            return new Fyber(appId);
        }

        // The stand-in checks no credentials.
        public Fyber WithSecurityToken(string securityToken)
        {
            return this;
        }

        public void Start()
        {
            FyberLogger.Log("started for app " + m_AppId);
        }
    }

    public static class FyberCallback
    {
        /// <summary>
        /// This stub never raises this event, while the plugin raises it when the native Fyber SDK
        /// reports an error, so a handler added here never runs.
        /// </summary>
        public static event Action<string> NativeError;
        public static event Action<AdResult> AdFinished;

        internal static void RaiseAdFinished(AdResult result)
        {
            if (AdFinished != null)
            {
                AdFinished(result);
            }
        }
    }

    public interface RequestCallback
    {
        void OnAdAvailable(Ad ad);
        void OnAdNotAvailable(AdFormat adFormat);
        void OnRequestError(RequestError error);
    }

    public enum AdFormat
    {
        INTERSTITIAL,
        REWARDED_VIDEO
    }

    public enum AdStatus
    {
        OK
    }

    public class RequestError
    {
        public string Description { get; private set; }
    }

    public class AdResult
    {
        internal AdResult(AdStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public AdStatus Status { get; private set; }

        public string Message { get; private set; }
    }

    public class Ad
    {
        readonly AdFormat m_Format;

        internal Ad(AdFormat format)
        {
            m_Format = format;
        }

        public void Start()
        {
            FyberLogger.Log(m_Format + " shown and watched to the end");
            FyberCallback.RaiseAdFinished(new AdResult(AdStatus.OK, "CLOSE_FINISHED"));
        }
    }

    public class InterstitialRequester
    {
        RequestCallback m_Callback;

        public static InterstitialRequester Create()
        {
            return new InterstitialRequester();
        }

        public InterstitialRequester WithCallback(RequestCallback callback)
        {
            m_Callback = callback;
            return this;
        }

        public void Request()
        {
            RequestCallback callback = m_Callback;
            EngineLoop.NextFrame(() => callback.OnAdAvailable(new Ad(AdFormat.INTERSTITIAL)));
        }
    }

    public class RewardedVideoRequester
    {
        RequestCallback m_Callback;

        public static RewardedVideoRequester Create()
        {
            return new RewardedVideoRequester();
        }

        // Only a real ad shows the completion message; the stand-in shows nothing either way.
        public RewardedVideoRequester NotifyUserOnCompletion(bool notifyUserOnCompletion)
        {
            return this;
        }

        public RewardedVideoRequester WithCallback(RequestCallback callback)
        {
            m_Callback = callback;
            return this;
        }

        public void Request()
        {
            RequestCallback callback = m_Callback;
            EngineLoop.NextFrame(() => callback.OnAdAvailable(new Ad(AdFormat.REWARDED_VIDEO)));
        }
    }
}
