using UnityEngine;

/// <summary>
/// Controller for the top UI.
/// </summary>
public class TopUI : MonoBehaviour, EventListener
{
    // The UI label that displays the value of the soft currency
	public UILabel softCurrencyLabel;							

    // The UI label that displays the value of the premium currency
	public UILabel premiumCurrencyLabel;						

	// Cached UserData to avoid singleton for each currency modification
	private UserData userdata;									

    // The GameObject that holds the Settings UI
	public GameObject settingsBtn;							

    // The GameObject that holds the Shop UI
	public GameObject shopBtn;									

    public GameObject starterPackAnchor;
    
    // The button to open the pause menu.
    public GameObject pauseBtn;

	/// <summary>
	/// The shop type (defining the categories available).
	/// </summary>
	public ShopUI.ShopType shopType = ShopUI.ShopType.Whole;      

    // The GameObject that holds the softCurrency
	public GameObject softCurrency;						

    // The GameObject that holds the premium Currency
	public GameObject pCurrency;								

    // The GameObject that holds the soft currency add button
    public GameObject softCurrencyAddButton;							

    // The GameObject that holds the premium currency add button
    public GameObject pCurrencyAddButton;							

    // The GameObject that holds the profile button
	public GameObject profileButton;

    public GameObject dangerLevel;

    /// <summary>
    /// Holds the danger level's visibility from before the shop opened, restored when the shop
    /// closes.
    /// </summary>
    private bool dangerLevelVisible = false;

	/// <summary>
	/// Controls whether the top is enabled / disabled.
	/// </summary>
	public bool topIsEnabled = false;
	
	/// <summary>
	/// Controls whether top is enabled/disabled during a speech event.
	/// </summary>
	public bool topIsEnabledBack = false;
	
	/// <summary>
	/// Controls whether top is enabled/disabled because of the navigation 
	/// (ex: we don't want the shop to be enabled when the ship is flying to point B)
	/// </summary>
	private bool topIsEnabledInNavigation = true;	

    // (UI) Shop sprite for isenabled / not enabled
    public UISprite shopIcon;

    private ShopUI shop;
    private DangerLevelController dangerLevelController;

    //--------------------------------------------------------
    // Starter Pack Mode:
    //--------------------------------------------------------
    public string starterPackButtonName;
    /// <summary>
    /// Null until the starter pack button is created; every use checks for null.
    /// </summary>
    private GameObject starterPackButtonGO;

    //--------------------------------------------------------
    // Tutorial:
    //--------------------------------------------------------
    enum ETutorialStep 
    { 
        None,
        Init,
        ClickOnShopBtn,
        WaitingForShopUISteps,
        Finish
    }
    private ETutorialStep tutorialStep = ETutorialStep.None;
    private float tutorialTimer = 0.0f;
    
    /// <summary>
    /// Starts at -1 and is set when the Init step begins.
    /// </summary>
    private int popupsOpenAmount = -1;          // Used in tutorial to detect a new shop opening
    
    private SettingsUI.EMode pausePopupMode = SettingsUI.EMode.Map;

    private void Awake()
    {
        // Hide button at starup
        SetPauseIsVisible(false);
        
        if (dangerLevel != null)
        {
            dangerLevelController = dangerLevel.GetComponent<DangerLevelController>();
        }
    }

    void AddStarterPackButton()
    {
        if (InstanceManager.Config.UseStarterPack())
        {
            // The loaded prefab is only a template; the second assignment replaces it with the
            // instance added under starterPackAnchor.
            starterPackButtonGO = Resources.Load("Prefabs/UI/StarterPackButton") as GameObject;
            starterPackButtonGO = NGUITools.AddChild(starterPackAnchor, starterPackButtonGO);
        }        
    }

    void Start()
    {
        // The top starts enabled, while the field's declared default is false.
        topIsEnabled = true;

        userdata = InstanceManager.MyUserData;

        // Add event listeners
        EventManager.Instance.AddEventListener(EventManager.EventName.UpdateCurrencies, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIHideTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIShowTop, this);

        EventManager.Instance.AddEventListener(EventManager.EventName.UIHideShopButton, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIShowShopButton, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIHideProfileButton, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIShowProfileButton, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIUpdateTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIEnableTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIDisableTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.TutorialEvent, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.SpeechMissionStarted, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequenceDone, this);

        // Event listeners for the UI
        UIEventListener.Get(shopBtn.gameObject).onClick += OnOpenShop;

        UpdateUI();
        UpdateResources();

        // Slides the settings button and currencies to their on-screen positions at startup;
        // MoveOut uses the same X values with only Y changed for the currencies.
        MoveIn();

        // Hide profile button if the config does not allow it
        if (!InstanceManager.Config.ShowProfileButton())
        {
            // Hidden at start when config disallows it; SetProfileIsVisible also checks config, so
            // later calls cannot show it either.
            SetProfileIsVisible(false);
        }
    }

    void OnDestroy()
    {
        // Leaving any tutorial step runs its exit steps, such as hiding the tutorial arrow, before
        // the object is gone.
        SetTutorialStep(ETutorialStep.None);

        // EventManager may already be destroyed during scene or app teardown, so removal is
        // skipped then.
        if(EventManager.Instance != null)
        {
            // Remove event listeners
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UpdateCurrencies, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideShopButton, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowShopButton, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideProfileButton, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowProfileButton, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIUpdateTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIEnableTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIDisableTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.TutorialEvent, this);            
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechMissionStarted, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
        }


        // Remove event listeners from the UI
        UIEventListener.Get(shopBtn.gameObject).onClick -= OnOpenShop;

        shop = null;
    }

    void Update()
    {
        TutorialUpdate();

        StarterPackUpdate();
    }

    private void StarterPackUpdate()
    {
        // This is checked every frame so the starter pack button appears as soon as the user
        // qualifies. Once it is created the null check stops it from being added again.
        if (starterPackButtonGO == null && InstanceManager.Config.UseStarterPack() && userdata.ShouldSeeStarterPack())
        {
            AddStarterPackButton();
        }
    }

    void OnApplicationPause(bool pausedState)
    {
        if (pausedState == true)
        {
            // When the app goes to the background, the pause menu opens only if the pause button
            // is showing, no popup is open and no speech mission is playing, so it does not stack
            // on other popups.
            if (GetPauseIsVisible() && InstanceManager.PopupManager.GetPopupsCount() == 0 && UISceneController.Instance.IsASpeechMissionBeingPlayed() == false)
            {
                OpenPause();
            }
        }
    }

    /// <summary>
    /// Handles events.
    /// </summary>	
    /// <param name="type"></param>
    /// <param name="ev"></param>
    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            case EventManager.EventName.UpdateCurrencies:
                // Update User's Currencies
                UpdateResources();
                break;

            case EventManager.EventName.UIHideTop:
                // Move the UI objects out of the screen
                MoveOut();
                break;

            case EventManager.EventName.UIShowTop:
                // Move all the UI objects to their original position
                MoveIn();
                break;

            case EventManager.EventName.UIHideShopButton:
                // Hide and show move the shop button and starter pack button to the same points,
                // so both slide together; the X values differ by 300 units.
                TweenPosition.Begin(shopBtn, 0.25f, new Vector3(242f, -54f, 0f));
                if (starterPackButtonGO != null)
                {
                    TweenPosition.Begin(starterPackButtonGO, 0.25f, new Vector3(242f, -54f, 0f));
                }
                break;

            case EventManager.EventName.UIShowShopButton:
                TweenPosition.Begin(shopBtn, 0.25f, new Vector3(-58f, -54f, 0f));
                if(starterPackButtonGO != null)
                {
                   TweenPosition.Begin(starterPackButtonGO, 0.25f, new Vector3(-58f, -54f, 0f));
                }
                break;

            case EventManager.EventName.UIHideProfileButton:
                if (profileButton != null)
                {
                    TweenPosition.Begin(profileButton, 0.25f, new Vector3(119f, -39f, 0f));
                }
                break;
            case EventManager.EventName.UIShowProfileButton:
                if (profileButton != null)
                {
                    TweenPosition.Begin(profileButton, 0.25f, new Vector3(-181f, -39f, 0f));
                }
                break;

            case EventManager.EventName.UIUpdateTop:
                UpdateUI();
                break;
            case EventManager.EventName.UIEnableTop:
                topIsEnabled = true;
                // The saved value is kept in step with explicit enable/disable, so a speech that
                // ends later restores this choice and not an older one.
                topIsEnabledBack = topIsEnabled;
                UpdateUI();
                break;
            case EventManager.EventName.UIDisableTop:
                topIsEnabled = false;
                topIsEnabledBack = topIsEnabled;
                UpdateUI();
                break;
            case EventManager.EventName.TutorialEvent:
                {
                    // This assumes TutorialEvent events always carry a TutorialEvent; with any
                    // other type the cast gives null and the next line throws.
                    TutorialEvent tutorialEvent = ev as TutorialEvent;
                    FlowManager.ETutorialType tutorialType = tutorialEvent.tutorialType;

                    switch (tutorialEvent.action)
                    {
                        case TutorialEvent.EAction.Start:
                            OnTutorialStarted(tutorialType);
                            break;
                        case TutorialEvent.EAction.Finish:
                            OnTutorialFinished(tutorialType);
                            break;
                        default:
                            break;
                    }
                }
                break;
            case EventManager.EventName.SpeechMissionStarted:
                // The state before the speech is saved so SpeechExitSequenceDone can restore it. A
                // second SpeechMissionStarted before the exit would overwrite the saved value with
                // false.
                topIsEnabledBack = topIsEnabled;
                topIsEnabled     = false;
                UpdateUI();
                break;
            case EventManager.EventName.SpeechExitSequenceDone:
                topIsEnabled = topIsEnabledBack;
                UpdateUI();
                break;
        }
    }

    /// <summary>
    /// Sets if the top is enabled (considering the navigation).
    /// </summary>
    /// <param name="value"></param>
    public void SetTopEnabled(bool value)
    {
        topIsEnabledInNavigation = value;
        UpdateUI();
    }

    /// <summary>
    /// Controls the activation/deactivation of UI elements based on the current flag values.
    /// </summary>
    private void UpdateUI()
    {
        // During the tutorial every top button is disabled, and only the shop (plus the starter
        // pack button) is turned back on once the step is past Init.
        if(IsTutorialPlaying())
        {
            SetIsEnabled(false);

            if (tutorialStep != ETutorialStep.Init)              // The shop stays disabled until the tutorial asks to open it
            {
                SetShopIsEnabled(true);
            }
        }
        else
        {
            // Outside the tutorial all three conditions must hold: the shop is unlocked, the top
            // is enabled by events, and navigation allows it.
            bool shopIsEnabled = InstanceManager.FlowManager.IsShopUnlocked() && topIsEnabled && topIsEnabledInNavigation;
        
            SetIsEnabled(shopIsEnabled);
        }
    }

    /// <summary>
    /// Updates the in-game resources.
    /// </summary>
    private void UpdateResources()
    {
        //Update the labels with the currencies amount
        softCurrencyLabel.text = userdata.softCurrency.ToString();
        premiumCurrencyLabel.text = userdata.premiumCurrency.ToString();
    }

    /// <summary>
    /// Adds more soft currency.
    /// </summary>	
    private void OnMoreSoftCurrencyBtn()
    {
        // Opens category 1 at page 1; the premium button opens the same category at its default
        // page (-1).
        OpenShop("shop_category_1", 1);
        InstanceManager.AudioManager.PlayClip("sfx/Click_A");
    }

    /// <summary>
    /// Adds more premium currency.
    /// </summary>
    private void OnMorePremiumCurrencyBtn()
    {
        OpenShop("shop_category_1", -1);
        InstanceManager.AudioManager.PlayClip("sfx/Click_A");
    }

    /// <summary>
    /// Opens the Settings UI screen.
    /// </summary>
    public void OnSettingsButton()
    {
        OpenSettings();
    }

    /// <summary>
    /// Opens the Profile UI screen.
    /// </summary>
    public void OnProfileButton()
    {
        InstanceManager.PopupManager.OpenPopupProfile();
    }

    /// <summary>
    /// Loads the shop (opens the popup).
    /// </summary>
    public void OpenShop(string category = null, int page = -1)
    {
		// While the tutorial points at the shop button, any call here opens the category the
		// tutorial needs, whatever category the caller asked for.
		if (tutorialStep == ETutorialStep.ClickOnShopBtn)
        {
			if (RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.RoomsPackages)
			{
				category = "shop_category_6";
			}
			else
			{
				category = "shop_category_3";
			}
			
            // The step moves on before the popup opens, so the tutorial counts as progressed even
            // if the user closes the shop right away.
            SetTutorialStep(ETutorialStep.WaitingForShopUISteps);           // To avoid editing the tutorial (now the user can press the back button to close the shsop, making the tutorial fail)
        }

        ShopUI.ShopType shopType = this.shopType;

        // Previously the only shop type that used the "Only_Currencies" was the "tavern shop" (currently called the "temporary shop")
        // Now the IdleIncomeMeter calls this method and needs to have a specific shop type depending on the place the ship is in the moment of the call
        // Especially because IdleIncomeMeter is not aware of if the ship is in a tavern scene or not
        string currentNodeSku = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
        // In a tavern scene with the ship on a town node the shop shows currencies only. The check
        // is made here because callers cannot tell which scene the ship is in.
        if(InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.Tavern && InstanceManager.WorldMapManager.IsATown(currentNodeSku))
        {
            shopType = ShopUI.ShopType.Only_Currencies;
        }

        // The shop reference is kept so OnPopupClosed can tell the shop apart from other popups.
        shop = InstanceManager.PopupManager.OpenShop(category, shopType, IsTutorialPlaying());
		
        // Add the closed listener
        if (shop != null)
        {
            InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.OpenShop);
            shop.onClosed += OnPopupClosed;

            // Page -1 (the default) keeps the shop's own starting page; any value from 0 up jumps
            // to that page.
            if (page > -1)
            {
                // Set to page
                shop.SetPage(page, true);   // lastPageToStay = true as this option is only used in bubbles
            }
        }

        if (dangerLevel != null)
        {
            // The danger level's visibility from before the shop opened is saved so closing the
            // shop can restore it instead of always showing it.
            dangerLevelVisible = dangerLevel.activeInHierarchy;
        }
        SetDangerLevelIsVisible(false);
    }
	
    public void OnOpenShop(GameObject o)
    {
        OpenShop();
    }

    /// <summary>
    /// Called when the popup is closed.
    /// </summary>
    /// <param name="popup"></param>
    private void OnPopupClosed(Popup popup = null)
    {
        if (popup != null)
        { 
            popup.onClosed -= OnPopupClosed;
        }

        // Only for the shop
        if (popup == shop)
        {
			if (tutorialStep == ETutorialStep.WaitingForShopUISteps)		
			{	
                SetTutorialStep(ETutorialStep.Finish);
			}

            // Forget UI refs
            shop = null;
            // Restores the visibility saved in OpenShop. If dangerLevel is null the saved value
            // stays false and nothing is shown.
            SetDangerLevelIsVisible(dangerLevelVisible);
        }
    }

    /// <summary>
    /// Loads the settings (opens the popup).
    /// </summary>
    private void OpenSettings()
    {
        SettingsUI settings = InstanceManager.PopupFactory.GetSettings();
        InstanceManager.PopupManager.EnqueuePopup(settings);
    }

    public void OpenPause()
    {
        SettingsUI pauseMenu = InstanceManager.PopupFactory.GetPopupPause();
        pauseMenu.SetMode(pausePopupMode);
        InstanceManager.PopupManager.EnqueuePopup(pauseMenu);

        // Freeze the game while in pause menu.
        // Classic game can be easily paused, character is not moving, minigames need to be stopped... 
        // In PVP mode time cannot be freezed (network callback has to be done)
        if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP)
        {
            // timeScale stays 0 until something elsewhere resets it. Anything driven by scaled
            // time, including this class's tutorial timer, stops meanwhile.
            Time.timeScale = 0.0f;
        }
    }

    public void SetPauseMenuMode(SettingsUI.EMode mode)
    {
        pausePopupMode = mode;
    }

    /// <summary>
    /// Manually sets all the UI components to the position to show them offscreen.
    /// </summary>
    public void MoveOut()
    {
        float tweenDuration = 0.25f;

        TweenPosition.Begin(settingsBtn, tweenDuration, new Vector3(-54f, -48f, 0f));
        TweenPosition.Begin(softCurrency, tweenDuration, new Vector3(130f, 30f, 0f));
        TweenPosition.Begin(pCurrency, tweenDuration, new Vector3(-121f, 30f, 0f));
    }

    /// <summary>
    /// Manually sets all the UI components to the position to show them onscreen.
    /// </summary>
    public void MoveIn()
    {
        float tweenDuration = 0.25f;

        TweenPosition.Begin(settingsBtn, tweenDuration, new Vector3(28f, -28f, 0f));
        TweenPosition.Begin(softCurrency, tweenDuration, new Vector3(130f, -25f, 0f));
        TweenPosition.Begin(pCurrency, tweenDuration, new Vector3(-121f, -25f, 0f));
    }

	/// <summary>
	/// Sets the top to an enabled or disabled state (the UI buttons can be pushed or not).
	/// </summary>
	public void SetIsEnabled(bool value)
	{
		SetShopIsEnabled(value);
		SetSoftCurrencyIsEnabled(value);
		SetPremiumCurrencyIsEnabled(value);
        SetProfileIsEnabled(value);
	}

    /// <summary>
    /// Sets the danger level display is visible.
    /// </summary>
    /// <param name="value"></param>
    public void SetDangerLevelIsVisible(bool value)
    {
        if (dangerLevel != null)
        {
            dangerLevel.SetActive(value);
        }        
    }

    /// <summary>
    /// Starts the blink.
    /// </summary>
    public void StartDangerLevelBlink(Mission.EDifficulty difficulty)
    {
        if (dangerLevelController != null)
        {
            dangerLevelController.StartBlinking(difficulty);
        }
    }

    /// <summary>
    /// Stops the blink.
    /// </summary>
    public void StopDangerLevelBlink()
    {
        // Unity's object bool conversion also treats a destroyed controller as absent.
        if(dangerLevelController)
        {
            dangerLevelController.StopBlinking();
        }
    }

	/// <summary>
	/// Sets the visibilty state rof the settings buttons.
	/// </summary>
	/// <param name="value"></param>
	public void SetSettingsIsVisible(bool value)
	{
		if (settingsBtn != null)
		{
			settingsBtn.SetActive(value);
		}
	}

    /// <summary>
    /// Sets the visibilty state rof the pause buttons.
    /// </summary>
    /// <param name="value"></param>
    public void SetPauseIsVisible(bool value)
    {
        if (pauseBtn != null)
        {
            pauseBtn.SetActive(value);
        }
    }

    public bool GetPauseIsVisible()
    {
        // Unlike the other pause methods this has no null check, so pauseBtn must be assigned.
        return pauseBtn.activeInHierarchy;
    }

    public void SetPauseIsEnabled(bool value)
    {
        if (pauseBtn != null)
        {
            VALLARAButton pauseButton = pauseBtn.GetComponent<VALLARAButton>();
            if (pauseButton != null)
            {
                pauseButton.isEnabled = value;
            }
        }
    }

    public void SetProfileIsVisible(bool value)
    {
        if (profileButton != null)
        {
            // Config can veto showing the button: passing true has no effect when
            // ShowProfileButton is false.
            profileButton.SetActive(value && InstanceManager.Config.ShowProfileButton() == true);
        }
    }

    public void SetProfileIsEnabled(bool value)
    {
        SetVallaraButtonInGoIsEnabled(profileButton, value);	
    }

	/// <summary>
	/// Controls the visibility state of the shop.
	/// </summary>
	public void SetShopIsVisible(bool value)
	{
		if (shopBtn != null)
		{
			shopBtn.SetActive(value);
		}
	}

	/// <summary>
	/// Sets the button active or not (whether it can be pushed or not).
	/// </summary>
	public void SetShopIsEnabled(bool value)
	{
		SetVallaraButtonInGoIsEnabled(shopBtn, value);        
        
        if(starterPackButtonGO != null)
        {
            SetVallaraButtonInGoIsEnabled(starterPackButtonGO, value);
        }
	}

	/// <summary>
	/// Sets soft currency button active or not (whether it can be pushed or not).
	/// </summary>
	public void SetSoftCurrencyIsEnabled(bool value)
	{
		SetVallaraButtonInGoIsEnabled(softCurrency, value);
	}
	/// <summary>
	/// Sets premium currency button active or not (whether it can be pushed or not).
	/// </summary>
	public void SetPremiumCurrencyIsEnabled(bool value)
	{
		SetVallaraButtonInGoIsEnabled(pCurrency, value);
	}

	private void SetVallaraButtonInGoIsEnabled(GameObject go, bool value)
	{
		if (go != null)
		{
			// Searches children as well, because the button component may sit below the given root
			// object.
			VALLARAButton button = go.GetComponentInChildren<VALLARAButton>();
			if (button != null)
			{
				button.isEnabled = value;
			}
		}
	}
	
	
    /// <summary>
    /// Set whether the currency buttons are visible
    /// </summary>
    /// <param name="value"></param>
	public void SetCurrencyButtonsVisible(bool value)
    {
        softCurrencyAddButton.SetActive(value);
		pCurrencyAddButton.SetActive(value);
    }

    /// <summary>
    /// Sets the currency depth.
    /// </summary>
    /// <param name="depth">Depth.</param>
    public void SetCurrencyDepth(int depth)
    {
        // The depth is only changed while the soft currency is active in the hierarchy; calls made
        // while it is hidden are dropped and not applied later.
        if(this.softCurrency.activeInHierarchy == true)
        {
            UIPanel panel = this.softCurrency.GetComponentInParent<UIPanel>();

            if(panel != null)
            {
                panel.depth = depth;
            }
        }
    }

    //////////////////////////////////////////////////////////
    // TUTORIAL STEPS
    //////////////////////////////////////////////////////////
    private void OnTutorialStarted(FlowManager.ETutorialType tutorialType)
    {
        switch (tutorialType)
        {
            case FlowManager.ETutorialType.TeachShop:
                {
                    SetTutorialStep(ETutorialStep.Init);
                    break;
                }

            default:
                break;
        }
    }

    private void OnTutorialFinished(FlowManager.ETutorialType tutorialType)
    {
    }

    private bool IsTutorialPlaying()
    {
        return (tutorialStep != ETutorialStep.None);
    }

    /// <summary>
    /// Leaving ClickOnShopBtn always hides the tutorial arrow first, so every exit from that step
    /// (shop opened, object destroyed) clears it before the new step runs.
    /// </summary>
    private void SetTutorialStep(ETutorialStep value)
    {
        switch(tutorialStep)
        {
            case ETutorialStep.ClickOnShopBtn:
                {
                    UISceneController.Instance.HideTutorialArrow();
                }
                break;        
        }

        tutorialStep = value;
        // Every step change resets the timer; only Init gives it a nonzero value, so only Init
        // times out in TutorialUpdate.
        tutorialTimer = 0.0f;

        switch (tutorialStep)
        {
            case ETutorialStep.Init:
                {
                    // Init waits one second (counted in TutorialUpdate with Time.deltaTime) before
                    // pointing at the shop button. Time.deltaTime is scaled, so a zero timeScale
                    // from the pause menu stalls this wait.
                    tutorialTimer = 1.0f;

                    // The popup count at tutorial start is kept and passed to the tutorial arrow
                    // when the ClickOnShopBtn step shows it.
                    popupsOpenAmount = InstanceManager.PopupManager.popupCount;
                }
                break;

            case ETutorialStep.ClickOnShopBtn:
                {
                    // UpdateUI is called after tutorialStep has already changed, so the shop
                    // button becomes pushable now that the step is no longer Init.
                    UpdateUI();

                    string itemSku = RulesManager.Instance.GetSettingsShopTutorialItemSku();
                    string roomSku = RulesManager.Instance.GetSkuFromItemUseAction(itemSku);
                    
                    DefinitionNode tRoomDefinitionNode = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomSku);

                    if (tRoomDefinitionNode != null && RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.Rooms)
                    {
                        InstanceManager.ShopManager.exclamationMark.AddedNewItem(RulesManager.Instance.GetSkuFromItemUseAction(itemSku), tRoomDefinitionNode.Get("category"));
                    }

                    if (shopBtn != null)
                    {
                        VALLARAButton shopVallaraBtn = shopBtn.GetComponentInChildren<VALLARAButton>();
                        if (shopVallaraBtn != null)
                        {
                            UISceneController.Instance.ShowTutorialArrow(popupsOpenAmount);
                            UISceneController.Instance.SetTutorialArrowAtWorldPosition(shopBtn.transform.position, shopVallaraBtn.arrowAnchor, true);
                        }
                    }
                }
                break;

            case ETutorialStep.Finish:
                {
                    // Finish is passed through at once: the nested call sets the step to None, so
                    // IsTutorialPlaying is false by the time the lines below run.
                    SetTutorialStep(ETutorialStep.None);

                    // The Finish event is dispatched only for the Rooms tutorial type; with other
                    // types this class ends its part without telling other listeners.
                    if (RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.Rooms)
                    {
                        TutorialEvent tutorialEvent = UISceneController.GetTutorialEvent();
                        tutorialEvent.Setup(TutorialEvent.EAction.Finish, InstanceManager.FlowManager.CurrentTutorialType);
                        EventManager.Instance.DispatchEvent(tutorialEvent);
                    }
                    // Re-enables every top button that UpdateUI disabled for the tutorial, without
                    // checking shop unlock or the enabled flags; the next UpdateUI call applies
                    // those again.
                    SetIsEnabled(true);
                    
                }
                break;

            default:
                break;
        }
    }

    private void TutorialUpdate()
    {
        if (IsTutorialPlaying() == true)
        {
            bool tutorialTimeOut = false;
            if (tutorialTimer > 0.0f)
            {
                tutorialTimer -= Time.deltaTime;
                if (tutorialTimer <= 0.0f)
                {
                    tutorialTimer = 0.0f;
                    tutorialTimeOut = true;
                }
            }

            switch (tutorialStep)
            {
                case ETutorialStep.Init:
                    {
                        if (tutorialTimeOut == true)
                        {
                            SetTutorialStep(ETutorialStep.ClickOnShopBtn);
                        }
                    }
                    break;
                   
            }
        }
    }
}
