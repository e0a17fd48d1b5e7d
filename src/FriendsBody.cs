/*
 * Runs a friends ranking tab. When the local social-platform user is authenticated, it collects
 * friend ids from that platform and, if logged in, from Facebook, and sends them for a social
 * mapping. On the mappings response it requests a friends leaderboard for the mapped ids plus the
 * player's own uid. Handlers are attached in Awake and removed in OnDestroy. beingShown makes
 * responses that arrive while the tab is hidden do nothing. Update watches for authentication
 * finishing while the login options are visible, then switches to the list and requests friends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using SimpleJSON;
using Facebook.Unity;

public class FriendsBody : RankingsPopupTabBody , EventListener
{

	public GameObject friendOptions;
	public GameObject facebookLoginBtn;
	public GameObject gameCenterOptions;
	public GameObject gameCenterLoginBtn;
	public UILabel gameCenterLoginBtnText;
	public UILabel gameCenterMessageText;
	public GameObject gamecenterMessage;
	/// <summary>
	/// Set when the Facebook button has to log in first. OnFacebookLogin then opens the invite
	/// dialog once and clears it.
	/// </summary>
	private bool hasToInvitFriends = false;

	public UITexture socialIcon;
	public Texture gameCenterIcon;
	public Texture googlePlayIcon;

    bool beingShown;

	public RankingsPopup rankingsPopup;

	void Awake()
	{
		RequestNetwork rn = InstanceManager.RequestNetwork;
		rn.onSocialResponse += OnSocialResponse;
		rn.onSocialResponseError += OnSocialResponseError;
		InstanceManager.FacebookManager.OnLogin += OnFacebookLogin;
		InstanceManager.FacebookManager.OnLoginError += OnFacebookLoginError;
		RefreshSocialLabel();
	}

	private void RefreshSocialLabel() {
		socialIcon.mainTexture = googlePlayIcon;
	}

	void Start()
	{
		// The platform text id fills both the button label and parameter 0 of the message.
		gameCenterLoginBtnText.Tid = MyUtils.GetSocialPlatformTid();
		gameCenterMessageText.Tid = "TID_PROFILE_FRIENDS_GC_MESSAGE";
		gameCenterMessageText.SetUParamTid(0, MyUtils.GetSocialPlatformTid(), true);
	}


    /// <summary>
    /// Removes the four handlers added in Awake; the null checks stop teardown from throwing when a
    /// manager is already gone.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

	    RequestNetwork rn = InstanceManager.RequestNetwork;
		if (rn != null) 
		{
			rn.onSocialResponse -= OnSocialResponse;
			rn.onSocialResponseError -= OnSocialResponseError;
		}
		if (InstanceManager.FacebookManager != null) 
		{
			InstanceManager.FacebookManager.OnLogin -= OnFacebookLogin;
			InstanceManager.FacebookManager.OnLoginError -= OnFacebookLoginError;
		}

	    friendOptions = null;
	    facebookLoginBtn = null;
	    gameCenterOptions = null;
	    gameCenterLoginBtn = null;
	    gameCenterLoginBtnText = null;
	    gameCenterMessageText = null;
	    gamecenterMessage = null;
	    socialIcon = null;
	    gameCenterIcon = null;
	    googlePlayIcon = null;
    }

    private void OnSocialResponse(string action, JSONNode result)
    {
		switch (action)
		{
			// Only the mappings action is handled, and only while the tab is shown.
			case "/api/social/mappings":
                if (beingShown) 
                {
				    RequestNetwork requestNetwork = InstanceManager.RequestNetwork;

                    JSONNode platforms = result;
                    
                    Debug.Log(platforms.ToString());
                    List<string> platformIds = new List<string>();

	                AddPlatformIds(platformIds, platforms["gamecenter"]);
	                AddPlatformIds(platformIds, platforms["facebook"]);
					AddPlatformIds(platformIds, platforms["googleplay"]);
						
                    // The player's own uid is added to the platform ids before the leaderboard
                    // request.
                    platformIds.Add(InstanceManager.RequestNetwork.i_uid.ToString());
                    requestNetwork.RequestFriendsLeadeboard(platformIds);
                }
				break;
		}
    }
    
    /// <summary>
    /// Appends each child's value. A null node adds nothing.
    /// </summary>
    private void AddPlatformIds(List<string> ids, JSONNode platformNode)
    {
	    if (platformNode != null)
	    {
		    foreach (JSONNode node in platformNode.Childs)
		    {
			    Debug.Log(node.ToString());
			    ids.Add(node.Value);
		    }
	    }
    }

	private void OnSocialResponseError(string action, JSONNode result)
	{
        // Hides the loading overlay only while shown.
        if (beingShown)
        {
            HideLoading();
        }
	}

	void Update()
	{
		// Ranking lines update their visibility only while the list background is active.
		if (rankingsPopup.roomsScrollPanelBack.activeSelf)
		{
			rankingsPopup.UpdateRankingLinesVisibility();
		}

        //Do we need to refresh the social network buttons?
        if(UnityEngine.Social.localUser.authenticated && gameCenterOptions.activeSelf)
        {
            gameCenterOptions.SetActive(false);
            gamecenterMessage.SetActive(false);
            rankingsPopup.roomsScrollPanelBack.SetActive(true);
            friendOptions.SetActive(InstanceManager.Config.UseFacebookPlatform());
            RequestFriends();                
        }
	}

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
    }

    public override void Show(int _panelDepth)
    {
        // Set before the checks below, because the login and mapping handlers test it.
        beingShown = true;

        base.Show(_panelDepth);
        CheckAuthenticated();
        if (UnityEngine.Social.localUser.authenticated)
        {
			friendOptions.SetActive(InstanceManager.Config.UseFacebookPlatform());
			rankingsPopup.roomsScrollPanelBack.SetActive(true);
        }
        else
        {
            gameCenterOptions.SetActive(true);
            rankingsPopup.roomsScrollPanelBack.SetActive(false);
        }
    }

    public override void Hide()
    {
        beingShown = false;

        base.Hide();
		friendOptions.SetActive(false);
		gameCenterOptions.SetActive(false);
		rankingsPopup.HideAllRankingLines();
		rankingsPopup.roomsScrollPanelBack.SetActive(false);
    }

    /// <summary>
    /// When authenticated it shows loading and requests friends; otherwise it hides loading and
    /// shows the sign-in message.
    /// </summary>
    private void CheckAuthenticated()
    {
        if (UnityEngine.Social.localUser.authenticated)
        {
            ShowLoading();
            gamecenterMessage.SetActive(false);
            RequestFriends();
        }
        else
        {
            HideLoading();
            gamecenterMessage.SetActive(true);
        }
    }

    /// <summary>
    /// Builds a JSON object keyed by requestNetwork.platform for the local user's friend ids and by
    /// "facebook" for ids from the stored profile's friends.data. When neither login is active, an
    /// empty object is sent.
    /// </summary>
    public void RequestFriends()
    {
        RequestNetwork requestNetwork = InstanceManager.RequestNetwork;
        if (requestNetwork != null)
		{
			JSONNode requestData = new JSONClass();
			if (UnityEngine.Social.localUser.authenticated)
			{
				JSONArray usersIds_gc = new JSONArray();
				foreach (IUserProfile user in UnityEngine.Social.localUser.friends)
				{
					usersIds_gc.Add(user.id);
				}
				requestData.Add(requestNetwork.platform, usersIds_gc);
			}
			if (FB.IsLoggedIn)
			{
				JSONArray usersIds_fb = new JSONArray();
				JSONArray facebookFriends = InstanceManager.FacebookManager.userProfile["friends"]["data"].AsArray;
				foreach (JSONNode facebookFriend in facebookFriends)
				{
					usersIds_fb.Add(facebookFriend["id"]);
				}
				requestData.Add("facebook", usersIds_fb);
			}
			
			requestNetwork.GetSocialMapping(requestData);
        }

    }

    public void OnFacebookButton()
    {
        if (FB.IsLoggedIn)
        {
            InviteFriends();
        }
        else
        {
            InstanceManager.FacebookManager.Login();
            this.hasToInvitFriends = true;
        }

    }

    private void InviteFriends()
    {
        InstanceManager.FacebookManager.InviteFriends(Localization.Get("TID_FB_INVITE_REQUEST_SEND_DESC"),
                                                      Localization.Get("TID_FB_INVITE_REQUEST_RECEIVED_DESC"));
    }


    /// <summary>
    /// Toggles the external platform. When it is not authenticated, initialization runs before
    /// authentication.
    /// </summary>
    public void OnSocialButton()
    {
		if (LoginManager.Instance.isExternalAuthenticated()) 
		{
			LoginManager.Instance.DeinitializeExternalPlatform();
		} 
		else 
		{
			LoginManager.Instance.InitializeExternalPlatform ();
			LoginManager.Instance.AuthenticateExternal();
		}
    }

    public void OnFacebookLogin()
    {
        // Ignored while hidden. In that case hasToInvitFriends stays set until a later login
        // happens while the tab is shown.
        if (this.beingShown)
        {
            CheckAuthenticated();
            if (hasToInvitFriends)
            {
                InviteFriends();
                hasToInvitFriends = false;
            }
        }
    }

    public void OnFacebookLoginError()
    {
        // Shows the login button again so the player can retry.
        facebookLoginBtn.SetActive(true);
    }
}
