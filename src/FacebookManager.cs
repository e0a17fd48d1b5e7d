/*
 * Wraps the Facebook Unity SDK for startup, login with read permissions, profile fetch, link
 * sharing, friend invites and profile picture loading. Two public state fields track init and
 * login. Login defers to Init while the SDK is not ready, and OnInitCallBack resumes it. A
 * successful login callback registers the token with the network layer and then requests the
 * profile. Only the profile callback moves LOGGING to LOGGED and fires OnLogin. PostToFeed stores
 * a feed while logged out, and OnLoginDone, hooked to OnLogin in Init, sends it once login
 * completes.
 */
using System;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

//------------------------------------------------------------------------
// FACEBOOK MANAGER
//------------------------------------------------------------------------
public class FacebookManager
{
	//----------------------------------------
	// Const
	//----------------------------------------
	private const bool DEBUG_ENABLED = true;	// Allow debug log
	private const string DEBUG_TAG = "[FACEBOOK] ";

	
	/// <summary>
	/// Checked by OnLogInPublishCallback before it sends a pending feed.
	/// </summary>
	private const string FACEBOOK_PERMISSION_PUBLISH_ACTIONS = "publish_actions";

	//----------------------------------------
	// Enum
	//----------------------------------------
	public enum EInitState
	{
		NOT_INITIALIZED,
		INITIALIZING,
		INITIALIZED
	}

	public enum ELoginState
	{
		NOT_LOGGED,
		LOGGING,
		LOGGED
	}

	//----------------------------------------
	// Delegates et al
	//----------------------------------------
	public delegate void VoidCallback();
	public delegate void LoadPictureCallback(Texture texture);

	//----------------------------------------
	// Attributes
	//----------------------------------------
	private bool useFacebookApp = true;
	/// <summary>
	/// Set by Login when the SDK is not initialized yet; OnInitCallBack reads it to continue the
	/// login once init finishes.
	/// </summary>
	private bool loginAfterInit = false;
	public EInitState initState = EInitState.NOT_INITIALIZED;
	public ELoginState loginState = ELoginState.NOT_LOGGED;
	public JSONNode userProfile;
	private string _userName;	// DOn't use directly, use the userName getter!!
	private bool needsToAskForPermissionToPost = false;

	public VoidCallback OnLogin;
	public VoidCallback OnLoginError;

	//Pending facebook news feed to send after login
	private NewsFeed pendingNewsFeed = null;

	/// <summary>
	/// Read permissions requested by Login through FB.LogInWithReadPermissions.
	/// </summary>
	private IEnumerable<string> FACEBOOK_PERMISSIONS_READ = new List<string> { "public_profile", "user_friends", "email" };

	//----------------------------------------
	// Properties
	//----------------------------------------
	public string userName
	{
		get
		{
			// Stays empty until OnProfileCallback reads "name" from a successful profile response.
			return _userName != null ? _userName : string.Empty;
		}
	}

	//----------------------------------------
	// Public methods
	//----------------------------------------
	// Check if SDK is loaded
	public bool IsAvailable()
	{
		if (!useFacebookApp)
		{
			return false;
		}

		// True only when an app id was configured and the SDK init callback has run.
		return FB.IsInitialized;
	}

	public void Init()
	{
		string appId = InstanceManager.Config.GetFacebookAppId();

		// A null or empty app id turns Facebook off, and nothing here sets useFacebookApp back to
		// true, so several public methods return early from then on.
		if (string.IsNullOrEmpty(appId))
		{
			useFacebookApp = false;
		}

		if (!useFacebookApp)
		{
			return;
		}

		// Subscribing here lets every completed login, including an already-logged one, send a
		// pending feed through OnLoginDone.
		OnLogin += OnLoginDone;

		// Initialize the Facebook SDK
		initState = EInitState.INITIALIZING;

		Debug.Log(DEBUG_TAG + "FB.Init() for server appId = " + appId + " settings appId = " + FacebookSettings.AppId);
		FB.Init(OnInitCallBack);
	}

	// Init callback
	private void OnInitCallBack()
	{
		Debug.Log(DEBUG_TAG + "OnInitCallBack()");
		initState = EInitState.INITIALIZED;

		// Check if already logged in
		if (FB.IsLoggedIn)
		{
			// A session from an earlier run is found at init: LOGGING lets OnProfileCallback
			// promote it to LOGGED and fire OnLogin.
			PrintAccessTokenInfo();
			loginState = ELoginState.LOGGING;
			RequestProfile();
		}
		else
		{
			// Login if required
			if (loginAfterInit)
			{
				Login();
			}
		}

		// Sent on every init callback, whether or not a user is logged in.
		InstanceManager.MetricsManager.SendFacebookGameLaunchedEvent();
	}

	private void PrintAccessTokenInfo()
	{
		string s = string.Empty;

		if(FB.IsLoggedIn)
		{
			AccessToken token = AccessToken.CurrentAccessToken;

			if(token != null)
			{
				s += "userId " + token.UserId + " permissions granted = ";

				foreach (string userPerm in token.Permissions)
				{
					s += userPerm + ",";
				}
			}
		}

		Debug.Log(DEBUG_TAG + s);
	}

	// Check if we have a valid logged account
	public bool IsLoggedIn()
	{
		if (!useFacebookApp)
		{
			return false;
		}
		
		return (loginState == ELoginState.LOGGED);
	}

	// Log in
	public void Login()
	{
		if (!useFacebookApp)
		{
			return;
		}

		// While LOGGING, nothing happens, so repeated calls during a login in progress are
		// ignored.
		if (loginState == ELoginState.NOT_LOGGED)
		{
			// Check if Facebook SDK is ready
			if (initState != EInitState.INITIALIZED)
			{
				loginAfterInit = true;

				// When INITIALIZING, only the flag is set; the pending init callback calls Login
				// again.
				if (initState == EInitState.NOT_INITIALIZED)
				{
					Init();
				}
			}
			else
			{
				// Log in
				loginState = ELoginState.LOGGING;
				FB.LogInWithReadPermissions(FACEBOOK_PERMISSIONS_READ, OnLoginCallback);
			}
		}
		else if (loginState == ELoginState.LOGGED)
		{
			if (OnLogin != null)
			{
				// Already logged: OnLogin fires at once, so callers waiting on it continue without
				// a new SDK login.
				OnLogin();
			}
		}
	}

	// Login callback
	void OnLoginCallback(ILoginResult result)
	{
		Debug.Log(DEBUG_TAG + "OnLoginCallBack()");

		if (result.Error != null)
		{
			Debug.Log(DEBUG_TAG + "ERROR: " + result.Error.ToString());
		}
		
		Debug.Log(DEBUG_TAG + "loginResponse: " + result.AccessToken);
					
		// Failure resets to NOT_LOGGED and raises OnLoginError; success leaves the state at
		// LOGGING until the profile arrives.
		if (result.Error != null || !FB.IsLoggedIn)
		{
			loginState = ELoginState.NOT_LOGGED;

			if (OnLoginError != null)
			{
				OnLoginError();
			}
		}
		else if (FB.IsLoggedIn)
		{
			AccessToken accessToken = AccessToken.CurrentAccessToken;

			if(accessToken != null)
			{
				string userId = accessToken.UserId;
				string tokenString = accessToken.TokenString;

				PrintAccessTokenInfo();
						
				// The token is registered with the network layer before the profile request.
				InstanceManager.RequestNetwork.AddSocialApi("facebook", userId, tokenString);
				
				RequestProfile();
			}
		}
	}
	
	// Login publish permissions callback
	private void OnLogInPublishCallback(ILoginResult result)
	{
		Debug.Log(DEBUG_TAG + "OnLogInPublishCallback()");

		if(result.Error != null)
		{
			Debug.Log(DEBUG_TAG + "ERROR: " + result.Error.ToString());
		}
		
		Debug.Log(DEBUG_TAG + "loginResponse: " + result.AccessToken);
		
		PrintAccessTokenInfo();

		// The pending feed is dropped whether or not publish permission was granted.
		if (pendingNewsFeed != null)
		{
			if (IsPermissionGranted(FACEBOOK_PERMISSION_PUBLISH_ACTIONS))
			{
				DoPostToFeed(pendingNewsFeed);
			}

			pendingNewsFeed = null;
		}
	}

	// Logout
	public void Logout()
	{
		if (!useFacebookApp)
		{
			return;
		}

		if (loginState == ELoginState.LOGGED)
		{
			// Only a LOGGED session calls the SDK logout; LOGGING and NOT_LOGGED are left as they
			// are.
			FB.LogOut();
			loginState = ELoginState.NOT_LOGGED;
		}
	}

	// Request profile
	public void RequestProfile()
	{
		if (!useFacebookApp)
		{
			return;
		}

		Debug.Log(DEBUG_TAG + "RequestProfile()");
		// Asks the Graph API for basic profile fields plus up to 100 friends, each with first name
		// and id.
		FB.API("/me?fields=id,name,first_name,last_name,gender,locale,age_range,friends.limit(100).fields(first_name,id)", HttpMethod.GET, OnProfileCallback);
	}
	
	// Profile callback
	private void OnProfileCallback(IGraphResult result)
	{
		Debug.Log(DEBUG_TAG + "OnRequestProfileCallBack()");
		
		if (result.Error != null)
		{
			// A profile error resets the login state and is reported only through metrics;
			// OnLoginError is not raised here.
			loginState = ELoginState.NOT_LOGGED;
			Debug.Log(DEBUG_TAG + "ERROR: " + result.Error);

			InstanceManager.MetricsManager.SocialPlatformAction("Authentication Failed", "Facebook", 0);
		}
		else
		{
			Debug.Log(DEBUG_TAG + "Profile returned: " + result.RawResult);
			userProfile = JSONNode.Parse(result.RawResult);
			_userName = (string)userProfile["name"];
			
			JSONArray friendsJSON = new JSONArray();
			
			// Any exception while reading friends/data is swallowed, leaving the empty array in
			// place.
			try
			{
				friendsJSON = (userProfile["friends"]["data"] as JSONArray);
			}
			catch
			{}
			
			// Gender and age range are joined with a colon, as "gender:age_range".
			InstanceManager.MetricsManager.parameters.SetGenderAndAge((string)userProfile["gender"] + ":" + (string)userProfile["age_range"]);
			InstanceManager.MetricsManager.SocialPlatformAction("Authentication Success", "Facebook", friendsJSON.Count);
			
			// Call loggedIn callback
			if (loginState == ELoginState.LOGGING)
			{
				loginState = ELoginState.LOGGED;
				
				if (OnLogin != null)
				{
					OnLogin();
				}
			}
		}
	}

	// Check if a permission has been granted
	private bool IsPermissionGranted(string permission)
	{
		// Stays false when not logged in or when there is no current token.
		bool isPermissionGranted = false;

		// Check that we have a valid logged account
		if (IsLoggedIn())
		{
			// Check that we have the needed permission granted
			AccessToken accessToken = AccessToken.CurrentAccessToken;

			if(accessToken != null)
			{
				foreach (string userPerm in accessToken.Permissions)
				{
					if (userPerm == permission)
					{
						isPermissionGranted = true;
						break;
					}
				}
			}
		}

		return isPermissionGranted;
	}

	// Post to Facebook wall
	public void PostToFeed(NewsFeed newsFeed)
	{
		if (!useFacebookApp)
		{
			return;
		}

		// Login if required
		if (!IsLoggedIn())
		{
			// Only one feed can wait for login; a later call replaces an earlier one. OnLoginDone
			// posts it once OnLogin fires.
			pendingNewsFeed = newsFeed;
			Login();
		}
		else
		{
			DoPostToFeed(newsFeed);
		}
	}

	private void DoPostToFeed(NewsFeed newsFeed)
	{
		Debug.Log(DEBUG_TAG + "FB.OnPostToFeed()");

		// Use default Facebook ID if it's empty
		if (newsFeed.toId == null || newsFeed.toId.Length == 0)
		{
			// An empty target id defaults to the logged user's own id.
			AccessToken accessToken = AccessToken.CurrentAccessToken;

			if(accessToken != null)
			{
				newsFeed.toId = accessToken.UserId; 
			}
		}
		
		string debugOutput = "id = " + newsFeed.toId +
							" link = " + newsFeed.link +
							" picture = " + newsFeed.picture +
							" linkName = " + newsFeed.linkName +
							" caption = " + newsFeed.linkCaption +
							" description = " + newsFeed.linkDescription +
							" mediasource = " + newsFeed.mediaSource;
		Debug.Log(DEBUG_TAG + debugOutput);

		// new Uri throws on a null or malformed link or picture, so both must be absolute URLs.
		Uri uriLink = new Uri(newsFeed.link);
		Uri uriPicture = new Uri(newsFeed.picture);

		Debug.Log(DEBUG_TAG + "uriLink = " + uriLink + " uriPicture = " + uriPicture);

		// The result reaches OnPostToFeedCallback, which shows a success or error toast.
		FB.ShareLink(uriLink, newsFeed.linkName, newsFeed.linkDescription, uriPicture, OnPostToFeedCallback);
	}

	// Private feed callback
	private void OnPostToFeedCallback(IShareResult result)
	{
		Debug.Log(DEBUG_TAG + "OnPostToFeedCallback()");
		
		// Check result
		if (result.Error == null)
		{
			PlatformUtils.Instance.MakeToast("Posted Successfully", false);

			Debug.Log(DEBUG_TAG + "PostToFeed response: " + result.RawResult);
		}
		else
		{
			PlatformUtils.Instance.MakeToast("Error posting to facebook", false);
			Debug.Log(DEBUG_TAG + "ERROR: " + result.Error);
		}
	}

	//------------------------------------------------------------------------
	// OnLoginDone()
	//------------------------------------------------------------------------
	void OnLoginDone()
	{
		// If we are pending to post a news feed, now is the time to complete
		if (pendingNewsFeed != null)
		{
			NewsFeed newsFeed = pendingNewsFeed;
			// Cleared before reposting, so the logged-in PostToFeed call posts directly and the
			// same feed is not kept for the next login.
			pendingNewsFeed = null;
			PostToFeed(newsFeed);
		}
	}

	//------------------------------------------------------------------------
	// CheatEvent()
	//------------------------------------------------------------------------
	public void CheatEvent(string eventName)
	{
		// Debug event names mapped to calls; unknown names are ignored.
		switch (eventName)
		{
		case "fb.init":
			Init();
			break;
			
		case "fb.login":
			Login();
			break;
			
		case "fb.profile":
			RequestProfile();
			break;
			
		case "fb.feed":
			InstanceManager.NewsFeedManager.CheatEvent("nf.share");
			break;
		}
	}

	public void InviteFriends(string title, string desc)
	{
		// Opens the app request dialog with no recipient filters; with a null callback the result
		// is never observed.
		FB.AppRequest(message:	desc,
		              to:		null, 
		              filters:	null,
		              excludeIds: null, 
		              maxRecipients: null,
		              data:		string.Empty, 
		              title:	title,
		              callback: null);
	}

	public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
	{
		// Example: ("123", 50, null, "large") gives
		// "/123/picture?g&width=50&type=large&redirect=false"; with no options it gives
		// "/123/picture?g&redirect=false".
		string url = string.Format("/{0}/picture", facebookID);
		string query = width != null ? "&width=" + width.ToString() : String.Empty;
		query += height != null ? "&height=" + height.ToString() : String.Empty;
		query += type != null ? "&type=" + type : String.Empty;
		query += "&redirect=false";

		// The query always holds "&redirect=false", so this branch always runs.
		if (query != String.Empty)
		{
			url += ("?g" + query);
		}

		return url;
	}

	/// <summary>
	/// Expects the JSON shape returned with redirect=false, {"data":{"url":...}}, and returns the
	/// url string.
	/// </summary>
	public static string DeserializePictureURLString(string response)
	{
		JSONNode userProfile = JSONNode.Parse(response);
		return (string)userProfile["data"]["url"];
	}

	/// <summary>
	/// Runs as a coroutine: the WWW download is yielded until done, then its texture goes to the
	/// callback.
	/// </summary>
	private IEnumerator LoadPictureEnumerator(string url, LoadPictureCallback callback)
	{
		//Start a download of the given URL
		WWW www = new WWW(url);

		//Wait for download to complete
		yield return www;

		//assign texture
		callback(www.texture);
	}

	public void LoadPictureAPI(string url, LoadPictureCallback callback)
	{
		// The url is a Graph path such as GetPictureURL builds; on error the error is logged and
		// the callback is never called.
		FB.API(url, HttpMethod.GET, delegate(IGraphResult result)
		   {
		       if (result.Error != null)
		       {
		           Debug.LogError(result.Error);
		           return;
		       }
			
		       String pictureUrl = DeserializePictureURLString(result.RawResult);
			
		       // Second step: the image URL from the Graph response is downloaded as a texture.
		       InstanceManager.Instance.StartChildCoroutine(LoadPictureEnumerator(pictureUrl, callback));

		       return;
		   });
	}

	public void LoadPictureURL(string url, LoadPictureCallback callback)
	{
		// Skips the Graph lookup and downloads the given image URL directly.
		InstanceManager.Instance.StartChildCoroutine(LoadPictureEnumerator(url, callback));
	}
}
