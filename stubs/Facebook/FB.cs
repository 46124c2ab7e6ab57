// Stand-in for the Facebook SDK (Facebook.Unity): there is no Facebook session here. Init calls back, the player is never logged in, a login answers cancelled, and Graph API, app-request and share calls answer an error. Answers arrive on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// Only GET and DELETE are declared here; the SDK's HttpMethod also has POST, so no Graph API
    /// post can be written against this stub.
    /// </summary>
    public enum HttpMethod
    {
        GET,
        DELETE
    }

    public static class FB
    {
        const string NotLoggedIn = "{\"error\":{\"message\":\"not logged in\"}}";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete)
        {
            EngineLoop.NextFrame(() =>
            {
                IsInitialized = true;
                onInitComplete();
            });
        }

        /// <summary>
        /// An empty body: the SDK logs an app activation event to Facebook here, while this stub
        /// records nothing.
        /// </summary>
        public static void ActivateApp()
        {
        }

        // Nobody is logged in, so there is nothing to log out.
        public static void LogOut()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Answer(callback, new Result(null, true, "{\"cancelled\":true}"));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Answer(callback, new Result("not logged in", false, NotLoggedIn));
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            Answer(callback, new Result("not logged in", false, NotLoggedIn));
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
        {
            Answer(callback, new Result("not logged in", false, NotLoggedIn));
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
            {
                EngineLoop.NextFrame(() => callback(result));
            }
        }
    }

    // Only a logged-in session has a token, and there is none here.
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken
        {
            get { return null; }
        }

        public IEnumerable<string> Permissions { get; private set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }

    public interface IResult
    {
        string Error { get; }

        bool Cancelled { get; }

        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
    {
        public Result(string error, bool cancelled, string rawResult)
        {
            Error = error;
            Cancelled = cancelled;
            RawResult = rawResult;
        }

        public string Error { get; private set; }

        public bool Cancelled { get; private set; }

        public string RawResult { get; private set; }
    }
}
