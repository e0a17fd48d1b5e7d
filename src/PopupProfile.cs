/*
 * Shows the player's profile: name, current ship and level, social platform, and Facebook picture.
 * A flip animation switches between the profile and details panels. Start fills the fields and
 * registers for user-name events and Facebook login. OnDestroy removes both. Achievements and
 * leaderboards open only after the external platform has signed in.
 */
using UnityEngine;

public class PopupProfile : Popup, EventListener
{
    public UILabel playerName;
	public UILabel ridingShipName;
    public UILabel ridingShipLevel;
    public UILabel socialPlatformLabel;
    public UILabel detailsLabel;

    public UITexture socialPlatformIcon_GooglePlay;
    public UITexture socialPlatformIcon_GameCenter;
    public UITexture leaderboardsIcon;
    public UITexture achievementsIcon;
    public Texture gameCenterLeaderboards;
    public Texture googlePlayLeaderboards;
    public Texture gameCenterAchievements;
    public Texture googlePlayAchievements;

	public GameObject infoPanel;
	public GameObject profilePanel;
	public GameObject detailsPanel;

    public UITexture playerFace;
    
    /// <summary>
    /// Registers for SocialStatusUpdated and UserNameChanged; OnDestroy removes the same two.
    /// </summary>
    protected override void Start()
    {
        base.Start();
         
        EventManager.Instance.AddEventListener(EventManager.EventName.SocialStatusUpdated, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UserNameChanged, this);

        SetupUserInfo();
        leaderboardsIcon.mainTexture = googlePlayLeaderboards;
        achievementsIcon.mainTexture = googlePlayAchievements;


        if (InstanceManager.Config.UseFacebookPlatform())
        {
            // Loads a 64x64 picture of the current user into playerFace when already logged in.
            if (InstanceManager.FacebookManager.IsLoggedIn())
            {
                InstanceManager.FacebookManager.LoadPictureAPI(FacebookManager.GetPictureURL("me", 64, 64), MyPictureCallback);
            }

            if (InstanceManager.FacebookManager != null)
            {
                // Also reloads the picture after a later login, such as one started from
                // OnPictureClicked.
                InstanceManager.FacebookManager.OnLogin += OnFacebookLogin;
            }
        }
    }

    /// <summary>
    /// Also called halfway through OnLessInfo, so the profile side shows fresh data each time it
    /// turns back.
    /// </summary>
    private void SetupUserInfo()
    {
        playerName.text = InstanceManager.MyUserData.userName;
		ridingShipName.Tid = InstanceManager.MyUserData.currentShip.shipDefinition.Get("tidName");
		ridingShipLevel.Tid = "TID_HANGAR_SHIP_LEVEL";
		// The level goes in as plain text into the localized "TID_HANGAR_SHIP_LEVEL" string's
		// first parameter.
		ridingShipLevel.SetUParamText(0, "" + InstanceManager.MyUserData.currentShip.level);
        socialPlatformLabel.text = MyUtils.GetSocialPlatformName();
        socialPlatformIcon_GameCenter.gameObject.SetActive(false);
        socialPlatformIcon_GooglePlay.gameObject.SetActive(false);
        socialPlatformIcon_GooglePlay.gameObject.SetActive(true);
        detailsLabel.Tid = "TID_PROFILE_EDIT_DATA_DESC";
        detailsLabel.SetUParamTid(0, MyUtils.GetSocialPlatformTid());
    }

    private void MyPictureCallback(Texture texture)
    {
        playerFace.mainTexture = texture;
    }

    public override void OnDestroy()
    {
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SocialStatusUpdated, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UserNameChanged, this);
        }

        if (InstanceManager.FacebookManager != null)
        {
            InstanceManager.FacebookManager.OnLogin -= OnFacebookLogin;
        }
        base.OnDestroy();
    }

    private void OnFacebookLogin()
    {
        InstanceManager.FacebookManager.LoadPictureAPI(FacebookManager.GetPictureURL("me", 64, 64), MyPictureCallback);
    }

    /// <summary>
    /// Only starts a Facebook login; the picture arrives through OnFacebookLogin.
    /// </summary>
    public void OnPictureClicked()
    {
        if (InstanceManager.Config.UseFacebookPlatform() && !InstanceManager.FacebookManager.IsLoggedIn())
        {
            InstanceManager.FacebookManager.Login();
        }
    }

	/// <summary>
	/// When not signed in, this only starts sign-in, and the player must press again to see the
	/// achievements.
	/// </summary>
	public void onAchievementsButtonClicked()
    {
        if(LoginManager.Instance.isExternalAuthenticated())
        {
            InstanceManager.ScoreManager.ShowAchievementsUI();
        }
        else
        {
            LoginExternal();
        }
	}

	public void onLeaderboardsButtonClicked()
    {
        if(LoginManager.Instance.isExternalAuthenticated())
        {
            InstanceManager.ScoreManager.ShowLeaderboardUI();
        }
        else
        {
            LoginExternal();
        }
    }

    /// <summary>
    /// Initializes the external platform and then authenticates, in that order, only when not yet
    /// signed in.
    /// </summary>
    private void LoginExternal()
    {
        if(LoginManager.Instance.isExternalAuthenticated() == false)
        {
            LoginManager.Instance.InitializeExternalPlatform();
            LoginManager.Instance.AuthenticateExternal();
        }
    }

	/// <summary>
	/// Turns the info panel from 0 to 180 degrees in 0.4 s. Past half way, when the panel is
	/// edge-on, profile is swapped for details, so the swap is not seen. The check runs on every
	/// update after 0.5, so the panels are set again each frame.
	/// </summary>
	public void OnMoreInfo()
	{
		TweenRotation tween = infoPanel.GetComponent <TweenRotation>();
		tween.from = Vector3.zero;
		tween.to = new Vector3(0, 180, 0);
		tween.duration = 0.4f;
		tween.ResetToBeginning();
        tween.SetOnFinished(()=>
				{
					Debug.Log("tween OnMoreInfo finished");
				});

		tween.OnUpdateDelegate = (float value)=> 
			{
				Debug.Log("Updating tween with value = " + value);
				if (value > 0.5f) 
				{
					profilePanel.SetActive(false);
                    detailsPanel.SetActive(true);
				}
			};

		tween.PlayForward();
	}

	/// <summary>
	/// Reverse flip from 180 to 360 degrees. It brings back the profile panel and refreshes its
	/// data past the half-way point.
	/// </summary>
	public void OnLessInfo()
	{
		TweenRotation tween = infoPanel.GetComponent <TweenRotation>();
		tween.from = new Vector3(0, 180, 0);
		tween.to = new Vector3(0, 360, 0);
		tween.duration = 0.4f;
		tween.ResetToBeginning();
		tween.SetOnFinished(()=>
				{
					Debug.Log("tween OnLessInfo finished");
				});

		tween.OnUpdateDelegate = (float value) => 
			{

				Debug.Log("Updating tween with value = " + value);
				if (value > 0.5f)
				{
					profilePanel.SetActive(true);
					detailsPanel.SetActive(false);
					SetupUserInfo();
				}
			};

		tween.PlayForward();
	}

    public void OnCustomEvent(EventManager.EventName eventName, CustomEvent ev)
    {
        switch(eventName)
        {
            // Registered for, but nothing is updated.
            case EventManager.EventName.SocialStatusUpdated:
            {
                break;
            }
            case EventManager.EventName.UserNameChanged:
            {
                playerName.text = InstanceManager.MyUserData.userName;
                break;
            }
        }
    }

    public void OnClose()
    {
        Close();
    }
}
