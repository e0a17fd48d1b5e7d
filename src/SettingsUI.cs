/*
 * Runs the settings popup. It loads stored values into the audio, autofire and language controls,
 * passes the player's changes to SettingsManager and AudioManager, and opens the related
 * sub-popups. It also drives the external platform and social login buttons. RefreshAllValues
 * redraws everything on Start, after a language popup closes, and on SocialStatusUpdated events.
 * As a pause menu it skips the social rows and restores the time scale on close. Retreat asks for
 * confirmation and dispatches RetreatFight only after a confirm followed by the popup closing.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SettingsUI : Popup, EventListener
{
	public enum EMode
	{
		Pve,		
		Map
	}

	const string SUPPORT_EMAIL_ADDRESS = "support@studio.example";
	const string SUPPORT_EMAIL_SUBJECT = "Help me with Sandstorm";
	static string COUNTRY_CHINA_CODE = "CN";

	public Collider inputBloquer;
	public UISwitch musicSwitch;
	public UISwitch soundSwitch;
	public UISwitch autofireSwitch;
	public UISprite languageFlag;
	public UILabel languageLabel;
	public GameObject closeButton; 
	public GameObject surrenderButton;
	public GameObject gameCenterContainer;
	public UILabel gameCenterButtonLabel;
	public UILabel gameCenterLabel;
	public UILabel gameCenterDescriptionLabel;
	public UITexture gameCenterIcon_GameCenter;
	public UITexture gameCenterIcon_GooglePlay;
	public GameObject facebookContainer;
	public UILabel facebookButtonLabel;
	public UILabel facebookDescriptionLabel;	
	public DistributeArea bottomGrid;
	/// <summary>
	/// Stays false until Start has loaded the stored values, so switch callbacks raised during that
	/// loading are ignored and nothing is written back.
	/// </summary>
	private bool initialized = false;

	public UILabel version;
	public UILabel playerId;

	public bool isPauseMenu = false;

	/// <summary>
	/// Confirmation popup, created on the first OnSurrender and kept afterwards.
	/// </summary>
	PopupMessage retreatPopup = null;
	/// <summary>
	/// Set by the confirm callback and read when the confirmation popup closes.
	/// </summary>
	bool retreatAccepted = false;

	protected override void Awake()
	{
		base.Awake();
		// Raises the popup's minimum depth to 70 after the base setup.
		minDepth = 70;
	}

	protected override void ExtendedOpen()
	{
		root.SetActive(true);

		if(inputBloquer != null)
		{
			inputBloquer.gameObject.SetActive(true);
		}

        if(InstanceManager.FacebookManager != null)
        {
            // Subscribed on open and unsubscribed in OnCloseAnimationDone, so login results update
            // the texts only while the popup is shown.
            InstanceManager.FacebookManager.OnLogin += OnFacebookLogin;
        }             

		if(version != null) 
		{
			version.text = "v." + InstanceManager.RequestNetwork.ClientVersion;
		}

		if(playerId != null) 
		{
			playerId.text = "ID: " + InstanceManager.RequestNetwork.uid;
		}
	}

	protected override void OnCloseAnimationDone()
	{
		root.SetActive(false);

		if(inputBloquer != null)
		{
			inputBloquer.gameObject.SetActive(false);
		}

		if(InstanceManager.FacebookManager != null)
		{
			InstanceManager.FacebookManager.OnLogin -= OnFacebookLogin;
		}

		base.OnCloseAnimationDone();

		// Closing the pause menu restores normal time speed, except in the PVP flow site. The time
		// scale is also left unchanged when there is no user data.
		if(isPauseMenu)
		{
			if(InstanceManager.MyUserData != null && InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP) {
				Time.timeScale = 1;
			}
		}
	}

	public void OnClosePopup()
	{
		Close();
	}
	
	public void OnChangeMusic()
	{
		if(initialized)
		{
			// Stores the new value first, then mutes or unmutes music to match it.
			InstanceManager.SettingsManager.SetMusicEnabled(musicSwitch.value);
			if(musicSwitch.value)
			{
				InstanceManager.AudioManager.UnMuteMusic();
			}
			else
			{
				InstanceManager.AudioManager.MuteMusic();
			}
		}
	}
	
	public void OnChangeSound()
	{
		if(initialized)
		{
			InstanceManager.SettingsManager.SetSoundEnabled(soundSwitch.value);
			if(soundSwitch.value)
			{
				InstanceManager.AudioManager.UnMuteSfx();
			}
			else
			{
				InstanceManager.AudioManager.MuteSfx();
			}
		}
	}
	
	public void OnCreditsClicked()
	{
		InstanceManager.PopupManager.OpenPopupCredits();
	}
	
	public void OnChangeAutofire()
	{
		if(initialized)
		{
			InstanceManager.SettingsManager.SetAutofireEnabled(autofireSwitch.value);
		}
	}

	public void OnNotifications()
	{
		NotificationsUI notificationsUI = InstanceManager.PopupFactory.GetNotifications();		
		InstanceManager.PopupManager.EnqueuePopup(notificationsUI);		
	}
	
	public void OnLanguage()
	{
		LanguagesUI languagesUI = InstanceManager.PopupFactory.GetLanguages();
		InstanceManager.PopupManager.EnqueuePopup(languagesUI);
		// Subscribed after enqueueing; OnLanguageSelected removes itself, so it runs once per
		// opened language popup.
		languagesUI.onClosed += OnLanguageSelected;
	}
	
	void OnLanguageSelected(Popup popup)
	{
		popup.onClosed -= OnLanguageSelected;
		RefreshAllValues();
	}

	private bool IsInChina()
	{
		string country = InstanceManager.RequestNetwork.Country.ToUpper();
		// The country is upper-cased, so a lowercase code also matches.
		return country == COUNTRY_CHINA_CODE;
	}

	public void OnFAQ()
	{
		string tid = "TID_FAQ_LINK";
		string url = Localization.Get(tid);
		Debug.Log("[Settings] faq url = " + url);
		// A lookup that returns empty or the key itself means there is no localized link, so a
		// built-in one is used. The China check comes afterwards and overrides either.
		if(string.IsNullOrEmpty(url) || url == tid)
		{
			url = "https://support.studio.example/en-GB/FAQ/52/4649/sandstorm-pirate-wars---general-faq/kA030000000elqaCAA";
			Debug.Log("[Settings] default faq url " + url + " has been set");
		}
		if(IsInChina())
		{
			url = "http://www.studio-cn.example/home/support";
		}
		Application.OpenURL(url);
	}

	public void OnSupport()
	{
		string tid = "TID_SUPPORT_LINK";
		string url = Localization.Get(tid);
		Debug.Log("[Settings] support url = " + url);
		if(string.IsNullOrEmpty(url) || url == tid)
		{
			int platformId = 52;
			url = "https://support.studio.example/en-US/AskQuestion?platformid="+ platformId + "&productid=4649";		
			Debug.Log("[Settings] default support url " + url + " has been set");
		}
		if(IsInChina())
		{
			url = "http://www.studio-cn.example/home/support";
		}
		Application.OpenURL(url);
	}

	public void OnLinkDevices()
	{
        // Settings closes before the link-devices popup is queued.
        Close();
		LinkDevicesUI linkDevicesUI = InstanceManager.PopupFactory.GetLinkDevices();		
		InstanceManager.PopupManager.EnqueuePopup(linkDevicesUI);
	}
	
	public void OnGameCenter()
	{
		// Listens for SocialStatusUpdated so OnCustomEvent can refresh the labels once the
		// platform state changes.
		EventManager.Instance.AddEventListener(EventManager.EventName.SocialStatusUpdated, this);

		// When already authenticated, a cancelled flag of 1 is stored and the platform is shut
		// down. Otherwise the flag is set to 0, and the platform is initialized before
		// authentication is requested.
		if(LoginManager.Instance.isExternalAuthenticated())
		{
			PlayerPrefs.SetInt("cancelledExternalAuth", 1);
			LoginManager.Instance.DeinitializeExternalPlatform();			
        }
		else
		{			
			PlayerPrefs.SetInt("cancelledExternalAuth", 0);
			LoginManager.Instance.InitializeExternalPlatform();
			LoginManager.Instance.AuthenticateExternal();		
		}
	}

	public void OnFacebook()
	{
		if(!InstanceManager.FacebookManager.IsLoggedIn())
		{
			Debug.Log("OnFacebook -> FacebookManager.Login");
			InstanceManager.FacebookManager.Login();		
		}
		else
		{
			InstanceManager.FacebookManager.Logout();
		}	

		// Texts are updated at once for the state right after the call. A login that finishes
		// later updates them again through OnFacebookLogin or the SocialStatusUpdated event.
		UpdateFacebookTexts();
		EventManager.Instance.AddEventListener(EventManager.EventName.SocialStatusUpdated, this);
	}
    
	
	private void UpdateFacebookTexts()
	{
		if(InstanceManager.FacebookManager != null && InstanceManager.FacebookManager.IsLoggedIn())
		{
			if(facebookButtonLabel != null)
			{
				facebookButtonLabel.SetText(Localization.Get("TID_UI_CONNECTED"), true);
			}

			if(facebookDescriptionLabel != null)
			{
				facebookDescriptionLabel.SetText(Localization.Get("TID_FB_ACCOUNT_LOGGED", InstanceManager.FacebookManager.userName), true);
			}
		}
		else
		{
			if(facebookButtonLabel != null)
			{
				facebookButtonLabel.SetText(Localization.Get("TID_UI_DISCONNECTED"), true);
			}

			if(facebookDescriptionLabel != null)
			{
				facebookDescriptionLabel.SetText(Localization.Get("TID_FB_DESC_BENEFIT"), true);
			}
		}
	}

	private void OnFacebookLogin()
	{
		UpdateFacebookTexts();
	}

	protected override void OnOpenAnimationDone()
	{
		// Language switch impact turn on off opacity, so it can impact close button.
		// Forced close button when open popup !
		closeButton.SetActive(true);
		base.OnOpenAnimationDone();
	}
	
	public void OnCommuntyClicked()
	{
		PopupCommunity popupCommunity = InstanceManager.PopupFactory.GetPopupCommunity();
		InstanceManager.PopupManager.EnqueuePopup(popupCommunity);
	}

	protected override void Start()
	{
		base.Start();
		// Hidden until OnOpenAnimationDone shows it again.
		closeButton.SetActive(false);
		// Runs before initialized is set; see that field.
		RefreshAllValues();
		initialized = true;

		if(!isPauseMenu)
		{
			GetBottomGridCellSize();

			// Without the social platform, its row is hidden, and the external platform row moves
			// into its place.
			if (!InstanceManager.Config.UseFacebookPlatform())
			{
				facebookContainer.SetActive(false);
				gameCenterContainer.transform.localPosition = facebookContainer.transform.localPosition;	
			}
		}
	}

	override public void OnDestroy ()
	{
		base.OnDestroy ();
		inputBloquer = null;
		musicSwitch = null;
		soundSwitch = null;
		autofireSwitch = null;
		languageFlag = null;
		languageLabel = null;
		closeButton = null;
		surrenderButton = null;
		gameCenterContainer = null;
		gameCenterButtonLabel = null;
		gameCenterDescriptionLabel = null;
		facebookButtonLabel = null;
		facebookDescriptionLabel = null;
		version = null;
		playerId = null;
	}

	void RefreshAllValues()
	{
		SettingsManager settingsManager = InstanceManager.SettingsManager;
		if(settingsManager != null)
		{
			if(musicSwitch)
			{
				// As with the notification rows, an active switch takes the stored state via
				// startsActive, and an inactive one via Set.
				if(musicSwitch.IsActive()) 
					musicSwitch.startsActive = settingsManager.IsMusicEnabled();
				else
					musicSwitch.Set(settingsManager.IsMusicEnabled());
			}
			
			if(soundSwitch)
			{
				if(soundSwitch.IsActive())
					soundSwitch.startsActive = settingsManager.IsSoundEnabled();
				else
					soundSwitch.Set(settingsManager.IsSoundEnabled());
			}
			
			if(autofireSwitch)
			{
				if(autofireSwitch.IsActive())
					autofireSwitch.startsActive = settingsManager.IsAutofireEnabled();
				else
					autofireSwitch.Set(settingsManager.IsAutofireEnabled());
			}

			string language = settingsManager.GetCurrentLanguage();

			if(languageLabel != null)
			{
				// The label text and the flag sprite both come from the localization definition of
				// the resolved language.
				languageLabel.SetText(Localization.Get(Rules.GetLocalizationDef(language).tidName), true);
			}

			if(languageFlag != null)
			{
				languageFlag.spriteName = Rules.GetLocalizationDef(language).iconName;
			}

			// When the platform label is assigned, it shows the Google Play text and icon, with
			// the other icon hidden.
			if (gameCenterLabel != null)
			{
				if(gameCenterLabel != null)
				{
					gameCenterLabel.Tid = "TID_UI_GOOGLE_PLAY";
				}
				gameCenterIcon_GameCenter.gameObject.SetActive(false);
				gameCenterIcon_GooglePlay.gameObject.SetActive(true);
			}

			// Social rows are updated only outside the pause menu.
			if(!isPauseMenu)
			{
				UpdateFacebookTexts();

				if (LoginManager.Instance != null && LoginManager.Instance.isExternalAuthenticated())
				{
					if(gameCenterButtonLabel != null)
					{
						gameCenterButtonLabel.SetText(Localization.Get("TID_UI_CONNECTED"), true);
					}

					if(gameCenterDescriptionLabel != null)
					{
						gameCenterDescriptionLabel.SetText(Localization.Get("TID_GC_ACCOUNT_LOGGED", Social.localUser.userName), true);
					}
				}
				else
				{
					if(gameCenterButtonLabel != null)
					{
						gameCenterButtonLabel.SetText(Localization.Get("TID_UI_DISCONNECTED"), true);
					}
					
					if(gameCenterDescriptionLabel != null)
					{
						gameCenterDescriptionLabel.Tid = "TID_GC_DESC_BENEFIT";
						// The disconnected description takes the social platform's name as its
						// first parameter.
						gameCenterDescriptionLabel.SetUParamTid(0, MyUtils.GetSocialPlatformTid());
					}
				}
			}
			
			// The retreat button is only ever hidden here, never shown, so a later refresh does
			// not bring it back.
			if(surrenderButton != null && !InstanceManager.FlowManager.IsRetreatButtonEnabled())
			{
				surrenderButton.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Map hides the retreat button; Pve leaves it as it is.
	/// </summary>
	public void SetMode(EMode mode)
	{		
		switch(mode)
		{
		case EMode.Pve:
			break;
		case EMode.Map:
			surrenderButton.SetActive(false);
			break;
		}
	}

	public void OnSurrender()
	{
		if(retreatPopup == null)
		{
			string tid_title = "TID_UI_POPUP_RETREAT_TITLE";
			string tid_desc = "TID_UI_POPUP_RETREAT_DESC";
			
			string confirmText = Localization.Get("TID_BUTTON_CONFIRM");
			retreatPopup = InstanceManager.PopupFactory.ShowConfirmationPopupShort(Localization.Get(tid_title), Localization.Get(tid_desc), 
			                                                                       confirmText, string.Empty, OnAcceptRetreat, null, null, false);
			retreatPopup.onClosed += OnRetreatPopupClosed;
		}
		// Each tap clears the flag, so only a confirm given after this tap counts.
		retreatAccepted = false;
	}
	
	void OnRetreatPopupClosed(Popup _popup)
	{
		// Only a confirmed retreat unsubscribes, closes settings and dispatches RetreatFight, in
		// that order.
		if(retreatAccepted)
		{
			retreatPopup.onClosed -= OnRetreatPopupClosed;
			retreatAccepted = false;
			Close();
			EventManager.Instance.DispatchEvent(EventManager.EventName.RetreatFight);
		}
	}
	
	void OnAcceptRetreat()
	{
		retreatAccepted = true;
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
		// Only social status updates are handled, and they refresh every value.
		case EventManager.EventName.SocialStatusUpdated :
			RefreshAllValues();
			break;
		}
	}

	private void GetBottomGridCellSize()
	{	
		if (bottomGrid != null)
		{
			// Distributes the bottom grid's children with local positioning turned off.
			bottomGrid.useLocalPosition = false;
			bottomGrid.Distribute();
		}
	}
}
