/*
 * Wraps the Facebook Unity SDK behind one lazily created, scene-persistent component. Every public
 * call first runs CheckInit, which initializes the SDK once. Most calls then pass through
 * CheckLogin, and several go on to GetUserInfo("me") to learn the user's id before making a Graph
 * API request. Results come back through callbacks. Not-logged-in failures report
 * FACEBOOK_NOT_LOGGED, while Graph and dialog failures report UNKNOWN_FB_ERROR. Profile pictures
 * are downloaded by coroutine and cached as sprites by Facebook id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Facebook.Unity;
using Facebook.MiniJSON;
using Firebase.Analytics;

public class FacebookPlugin : MonoBehaviour
{
    public static FacebookPlugin s_instance = null;
    /// <summary>
    /// The first access creates a GameObject that is kept across scene loads. OnDestroy clears
    /// s_instance, so a later access builds a fresh instance.
    /// </summary>
    public static FacebookPlugin Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("FacebookPlugin");
                s_instance = go.AddComponent<FacebookPlugin>();
                DontDestroyOnLoad(go);
            }
            return s_instance;
        }
    }
    
    /// <summary>
    /// Maps a Facebook id to its downloaded sprite. A null entry counts as missing and triggers a
    /// new download.
    /// </summary>
    Dictionary<string, Sprite> pictureCache = new Dictionary<string,Sprite>();
    //=========================================================================
    // PUBLIC INTERFACE
    //=========================================================================
    
    private void CheckInit(System.Action success)
    {
        // When the SDK is not yet initialized, success runs inside the Init callback after
        // ActivateApp. When it is already initialized, success runs immediately and synchronously.
        if(!FB.IsInitialized)
        {
            FB.Init(() =>
            {
                FB.ActivateApp();
                success();
            });
        }
        else
        {
            success();
        }
    }
    
    /// <summary>
    /// Check if  the facebook token is still valid
    /// </summary>
    /// <param name="loginSuccessCB">login success callback</param>
    /// <param name="error">login error callback</param>
    public void CheckLogin(System.Action loginSuccessCB, System.Action<int> error)
    {
        CheckInit(()=>
        {
            if (FB.IsLoggedIn)
            {
                loginSuccessCB();
            }
            else
            {
                // When no session exists, LogOut runs before the error callback, which receives
                // FACEBOOK_NOT_LOGGED.
                FB.LogOut();
                error(ErrorCode.FACEBOOK_NOT_LOGGED);
            }
        });
    }

	/// <summary>
	/// Login into facebook
	/// </summary>
	/// <param name="loginSuccessCB">login success callback</param>
    public void Login(System.Action<bool, string> loginSuccessCB)
    {
        CheckInit(()=>
        {
            // The || short-circuits, so the current access token is only read when a user is
            // logged in. A logged-in user who already has user_friends gets the token back without
            // a login prompt.
            if (FB.IsLoggedIn == false || !AccessToken.CurrentAccessToken.Permissions.Contains("user_friends"))
            {
                FB.LogInWithReadPermissions(new List<string>() {"user_friends", "public_profile"}, delegate(ILoginResult result)
                {
                    // Both an error and a user cancel report false with an empty token.
                    if (string.IsNullOrEmpty(result.Error) && result.Cancelled != true)
                    {
                        loginSuccessCB(true, AccessToken.CurrentAccessToken.TokenString);
                    }
                    else
                    {
                        loginSuccessCB(false, string.Empty);
                    }
                });
            }
            else
            {
                loginSuccessCB(true, AccessToken.CurrentAccessToken.TokenString);
            }
        });
	}
	
	/// <summary>
	/// Logout from facebook
	/// </summary>
	/// <param name="loggout">logout callback</param>
	public void Logout(System.Action loggout)
	{
        // The success path and the not-logged-in path both log out and call loggout, so the
        // callback fires in either case once initialization completes.
        CheckLogin(() =>
            {
			    FB.LogOut();
			    loggout();
            }, 
            (int error)=>
            {
                FB.LogOut();
			    loggout();
            });
    }
    
    public struct UserInfo
    {
        public string facebookId;
        public string displayName;
    }
    
    /// <summary>
    /// get the current logged user info
    /// </summary>
    public void GetUserInfo(System.Action<UserInfo> userInfoCB, System.Action<int> errorCB = null)
    {
       GetUserInfo("me", userInfoCB, errorCB);
    }
    
    public void GetUserInfo(string id, System.Action<UserInfo> userInfoCB, System.Action<int> errorCB = null)
    {
        CheckLogin(() =>
        {
            // The Graph request asks for name, gender and locale.
            FB.API("/" + id + "?fields=name,gender,locale", HttpMethod.GET, delegate(IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    if(errorCB != null)
                        errorCB(ErrorCode.UNKNOWN_FB_ERROR);
                    return;
                }
                UserInfo user = new UserInfo();
               IDictionary<string, object> jsonmap = (IDictionary<string,object>)Json.Deserialize(result.RawResult);
               
                // For "me", the id comes from the current access token rather than from the
                // response. For any other id, the caller's id is echoed back.
                user.facebookId = id == "me" ? AccessToken.CurrentAccessToken.UserId : id;
                user.displayName = (string)jsonmap["name"];

                // As a side effect of each successful call, locale and gender are copied into
                // Firebase user properties when the response includes them.
                if(jsonmap.ContainsKey("locale"))
                    FirebaseAnalytics.SetUserProperty("locale", (string)jsonmap["locale"]);
                if(jsonmap.ContainsKey("gender"))
                    FirebaseAnalytics.SetUserProperty("gender", (string)jsonmap["gender"]);
                

                userInfoCB(user);
            });
        }, (int code) =>{
            if(errorCB != null)
                errorCB(code);
        });
    }
    
    public void GetAccessToken(System.Action<string> accessTokenCB, System.Action<int> errorCB = null)
    {
        CheckLogin(() =>
        {
            accessTokenCB(AccessToken.CurrentAccessToken.TokenString);
        }, (int code) =>{
            if(errorCB != null)
                errorCB(code);});
    }
   
    /// <summary>
    /// Gets the friends.
    /// </summary>
    /// <param name="friendsCB">a callback with the user friends ids</param>
    /// <param name="errorCB">request friends error</param>
    public void GetFriends(System.Action<IList<UserInfo>> friendsCB, System.Action<int> errorCB = null)
    {
        // The call chains CheckInit, then CheckLogin, then GetUserInfo("me"), then the /friends
        // request. errorCB receives FACEBOOK_NOT_LOGGED from the login stage and UNKNOWN_FB_ERROR
        // from either Graph request.
        GetUserInfo((UserInfo userInfo)=>
        {
            FB.API(userInfo.facebookId +"/friends", HttpMethod.GET, delegate(IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    if(errorCB != null)
                        errorCB(ErrorCode.UNKNOWN_FB_ERROR);
                    return;
                }
                IDictionary<string, object> jsonmap = (IDictionary<string,object>)Json.Deserialize(result.RawResult);
                
                IList<object> data = (IList<object>)jsonmap["data"];
                List<UserInfo> users = new List<UserInfo>();
                // Each entry in "data" is cast to a dictionary and must contain both "name" and
                // "id".
                foreach(Dictionary<string, object> element in data)
                {
                    UserInfo user = new UserInfo();
                    user.displayName = (string)element["name"]; 
                    user.facebookId = (string)element["id"]; 
                    
                    users.Add(user);
                }
                
                friendsCB(users);
            });
        }, errorCB);
    }
    
    public void GetInvitableFriends(System.Action<IList<UserInfo>> friendsCB, System.Action<int> error = null)
    {
        GetUserInfo((UserInfo userInfo) =>
        {
            FB.API(userInfo.facebookId + "/invitable_friends?limit=5000", HttpMethod.GET, delegate(IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    if(error != null)
                        error(ErrorCode.UNKNOWN_FB_ERROR);
                    return;
                }
                IDictionary<string, object> jsonmap = (IDictionary<string,object>)Json.Deserialize(result.RawResult);
                
                IList<object> data = (IList<object>)jsonmap["data"];
                List<UserInfo> users = new List<UserInfo>();
                foreach(Dictionary<string, object> element in data)
                {
                    UserInfo user = new UserInfo();
                    user.displayName = (string)element["name"]; 
                    user.facebookId = (string)element["id"]; 

                    users.Add(user);
                }

                // randomize users
                System.Random rnd = new System.Random();
                // Ordering by a fresh random number per element shuffles the list. For example,
                // three friends given keys 7, 2 and 5 come out in the order second, third, first.
                users = users.OrderBy((UserInfo a) => rnd.Next()).ToList();
                
                friendsCB(users);
            });
        }, error);
    }
    
	/// <summary>
	/// Sends the request.
	/// </summary>
	/// <param name="ids">list of ids to send request to</param>
	/// <param name="data">the data that will be encoded in the request</param>
	/// <param name="successCB">success performing this</param>
	/// <param name="errorCB">error performing this</param>
    public void SendRequest(IEnumerable<string> ids, string data, System.Action successCB, System.Action<int> errorCB = null)
    {
        // GetUserInfo is used only to confirm login before the request dialog opens. The user info
        // it returns is not passed to AppRequest.
        GetUserInfo((UserInfo userInfo)=>
        {
            FB.AppRequest( 
                "request", 
                ids, 
                null, //filters 
                null, //excludeIds 
                null, //maxRecipients 
                data, 
                string.Empty, //request title
                delegate(IAppRequestResult result) 
                { 
                    Debug.Log("FB SEND REQUEST : " + result.RawResult); 
    
                    // A cancelled dialog is treated like an error, so errorCB receives
                    // UNKNOWN_FB_ERROR in both cases.
                    if (string.IsNullOrEmpty(result.Error) && result.Cancelled != true)
                    {
    				    successCB();
                    }
                    else if(errorCB != null)
                    {
    				    errorCB(ErrorCode.UNKNOWN_FB_ERROR); //cancel
                    }
                }); 
        }, errorCB);
    }

	/// <summary>
	/// Gets the picture.
	/// </summary>
	/// <param name="facebookId">FB id to get picture from.</param>
	/// <param name="pictureCB">picture callback.</param>
    public void GetPicture(string facebookId, DisposableAction<Sprite> pictureCB)
    {
        // A cached sprite is delivered synchronously. Because the callback is a DisposableAction,
        // it does nothing if its GameObject has been destroyed or deactivated.
        if(pictureCache.ContainsKey(facebookId) && pictureCache[facebookId] != null)
        {
            pictureCB.Run(pictureCache[facebookId]);
        }
        else
        {
            StartCoroutine(DownloadPicture(facebookId, pictureCB));
        }
    }

    IEnumerator DownloadPicture(string facebookId, DisposableAction<Sprite> picture)
    {
        // Waits one frame before the download starts, so even a cache miss returns before any
        // network work begins.
        yield return null;
        
        const int PICTURE_SIZE = 100;
        // Requests a 100 by 100 picture from the public Graph picture endpoint, which needs no
        // access token.
        WWW www = new WWW("http://graph.facebook.com/" + facebookId + "/picture?width=" + PICTURE_SIZE + "&height=" + PICTURE_SIZE);
        yield return www;
        
        if(string.IsNullOrEmpty(www.error))
        {
            Texture2D tex = www.texture;
            // The sprite covers the whole texture, with its pivot at the bottom-left corner
            // (Vector2.zero).
            Sprite tmpSprite = Sprite.Create (tex, new Rect (0.0f, 0.0f, tex.width, tex.height), Vector2.zero);
            pictureCache[facebookId] = tmpSprite;
            picture.Run(tmpSprite);
        }
        else
        {
            // On a download error only a warning is logged. Nothing is cached, and the callback
            // does not run.
            Debug.LogWarning(www.error);
        }
    }
    
    public void DeleteRequests(string requestId, System.Action<bool> onDeleteCB = null)
    {
        // Passing null as the error callback means a login failure ends silently, without calling
        // onDeleteCB.
        GetUserInfo((UserInfo userInfo) =>
        {
            FB.API(requestId, HttpMethod.DELETE, delegate(IGraphResult result)
            {
                bool deleted = false;
                if (string.IsNullOrEmpty(result.Error) && result.Cancelled != true)
                {
                    deleted = true;
                }

                if (onDeleteCB != null)
                {
                    onDeleteCB(deleted);
                }
            });
        }, null);
    }
    
    public struct Request
    {
        public string id;
        public string data;
        public UserInfo from;
    }

    public void GetAppRequests(System.Action<List<Request>> requestCB, System.Action<int> error = null)
    {
        GetUserInfo((UserInfo userInfo) =>
        {
            FB.API(userInfo.facebookId + "/apprequests", HttpMethod.GET, delegate(IGraphResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    if(error != null)
                        error(ErrorCode.UNKNOWN_FB_ERROR);
                    return;
                }
                IDictionary<string, object> jsonmap = (IDictionary<string,object>)Json.Deserialize(result.RawResult);
                
                IList<object> data = (IList<object>)jsonmap["data"];
                List<Request> requests = new List<Request>();
                // Each request's sender comes from the nested "from" object, which must contain
                // "name" and "id". Each request also needs "id" and "data" keys.
                foreach(Dictionary<string, object> element in data)
                {
                    Request request = new Request();
                    request.id = (string)element["id"];
                    request.data = (string)element["data"];
                    request.from = new UserInfo();
                    request.from.displayName = (string)((IDictionary<string, object>)element["from"])["name"];
                    request.from.facebookId = (string)((IDictionary<string, object>)element["from"])["id"];
                    
                    requests.Add(request);
                }
                
                requestCB(requests);
            });
        }, error);
    }

    public void PostFacebook(string url, string linkName, string linkCaption, string linkDescription, string pictureUrl, string urlAudioVideo, System.Action response, System.Action<int> error = null)
    {
        // Only initialization is checked here, not login. url and pictureUrl must be valid
        // absolute URIs, because System.Uri is constructed from them inside the callback.
        CheckInit(() =>
        {
            FB.FeedShare(string.Empty, new System.Uri(url), linkName ,  linkCaption ,  linkDescription , new System.Uri(pictureUrl) , urlAudioVideo, delegate(IShareResult result) {
            
                if (string.IsNullOrEmpty(result.Error) && result.Cancelled != true)
                {    
                    response();
                }
                else if(error != null)
                {
                    error(ErrorCode.UNKNOWN_FB_ERROR);
                }
            });
        });
    }

    void OnDestroy()
    {
        // Clearing the static reference lets Instance create a new plugin after this one is
        // destroyed.
        s_instance = null;
    }
}
