/*
 * Shows the post-battle plunder choice, either three boxes (free, soft-currency and
 * premium-currency items) or only the free one. The tapped choice goes to PlunderManager, and the
 * boxes open when its success callback fires. Start loads the header asynchronously, and
 * SetupPlunder must then be called to build and fill the boxes. OnOpenAnimationDone plays the
 * header and, during the tutorial, points an arrow at the premium box. Update waits for the header
 * load, watches the boxes' completed flags and, once enough are done, turns the popup itself into
 * a close button. Closing unhooks the click handlers and resets PlunderManager's plunder state.
 */
using UnityEngine;
using System.Collections;

/*
 name: Rewards popup
 parent: PopupManager prefab
 input params: n/a
 output params: n/a (PlunderManager updates user data)
*/

public class PopupPlunder : Popup {
	// Constants
	private const int NUM_BOXES = 3;

	// Data members
	public UIGrid boxesGrid;
	Animator victoryAnimator;	// From external prefab
	public GameObject title;
	public UILabel subtitle;
	public GameObject everyplayButton;
	public GameObject facebookButton;
	public GameObject shareButtons;
	public GameObject tapToContinue;
	public UISprite background;

	/// <summary>
	/// Delay between opening consecutive boxes in ShowRewards: box i opens after 0.2 * i seconds,
	/// so at 0, 0.2 and 0.4 s.
	/// </summary>
	float corutineTimer = 0.2f;

	ExternalViewUI externalViewUI = null;
	PlunderManager.RewardData rewardData;
	bool showExtraPlunder = false;
	bool showExtraPlunderTutorial = false;
	bool showShare = false;
	public AudioClip onCalaveraSound_1;
	public AudioClip onRewardSound;

	PlunderBox[] plunderBoxes = null;
	string shipLevelForNewsFeed = "";
	/// <summary>
	/// Set when LoadHeaderPrefab finishes, even if the prefab did not instantiate. Until then
	/// Update does nothing, not even base.Update.
	/// </summary>
	private bool headerAnimationLoaded = false;
	private bool showSkull = false;
	/// <summary>
	/// The instantiated header object, which PlaySkull activates only when victoryAnimator was
	/// found.
	/// </summary>
	private GameObject skull = null;
	/// <summary>
	/// Latch so the completion handling in Update runs only once.
	/// </summary>
	private bool boxesAreCompleted = false;

	#region Initialization
	// Use this for initialization
	protected override void Start () {
		base.Start();
		// Share buttons stay hidden until Update finds the required boxes completed.
		shareButtons.SetActive(false);
		// When one of the two share buttons is hidden, the other is moved to x = 0 so it sits
		// centred.
		if (!RecordingManager.Instance.IsRecordingEnabled) {
			everyplayButton.SetActive(false);
			Vector3 tmpPos = facebookButton.transform.localPosition;
			tmpPos.x = 0;
			facebookButton.transform.localPosition = tmpPos;
		}
		if (!InstanceManager.Config.UseFacebookPlatform()) {
			facebookButton.SetActive(false);
			Vector3 tmpPos = everyplayButton.transform.localPosition;
			tmpPos.x = 0;
			everyplayButton.transform.localPosition = tmpPos;
		}
		// Started on InstanceManager rather than on this component, so deactivating this popup
		// does not stop the load.
		InstanceManager.Instance.StartCoroutine(LoadHeaderPrefab());
		// The back button cannot close the popup until Update sees the required boxes completed.
		this.m_bCanBeClosedWIthBackButton = false;
	}

	/// <summary>
	/// Creates the boxes only on the first call and routes each box's click to
	/// OnPlunderButtonClickedEvent. If the prefab fails to load, plunderBoxes stays null.
	/// </summary>
	void CreatePlunderBoxes() {
		if(plunderBoxes == null) {
			GameObject boxPrefab = Resources.Load("Prefabs/Popups/PlunderBox") as GameObject;
			if (boxPrefab != null) {
				plunderBoxes = new PlunderBox[NUM_BOXES];
				for(int i = 0; i < NUM_BOXES; ++i) {
					GameObject plunderBoxObject = NGUITools.AddChild(boxesGrid.gameObject, boxPrefab);
					plunderBoxes[i] = plunderBoxObject.GetComponent<PlunderBox>();
					UIEventListener.Get(plunderBoxObject).onClick += OnPlunderButtonClickedEvent;
				}
			}
		}
	}
	
	/// <summary>
	/// Loads the victory header without blocking and parents it under the popup root at a fixed
	/// offset and scale. It stays inactive until PlaySkull shows it.
	/// </summary>
	IEnumerator LoadHeaderPrefab() {
		string _prefabName = "Prefabs/victory_defeat_headers/victory_header";
		ResourceRequest request = Resources.LoadAsync (_prefabName);
		yield return request;
		GameObject _go = GameObject.Instantiate (request.asset) as GameObject;
		if (_go != null) {
			if (root != null) {
				_go.transform.parent = root.transform;
			}
			_go.transform.localPosition = new Vector3 (0, 188, 0);
			_go.transform.localScale = new Vector3 (60, 60, 1);
			victoryAnimator = _go.GetComponentInChildren<Animator> ();
			_go.SetActive (false);
			skull = _go;
		}
		headerAnimationLoaded = true;
		yield return null;
	}
	
	// -----------------------------------------------
	// Public methods
	// -----------------------------------------------

	public void SetupPlunder(bool _showExtraPlunder, bool _showExtraPlunderTutorial, string shipLevel, bool _showSkull = true, bool _shareIsAllowed = true) {
		// Call after creation and before the open animation ends: OnOpenAnimationDone and the
		// click handler read the boxes built here and the flags stored at the end of this method.
		CreatePlunderBoxes();

		PlunderManager pm = InstanceManager.PlunderManager;
		plunderBoxes[0].SetInfo(DefinitionsManager.Instance.GetDefinitionFromCategory("items", pm.GetItemPlunderFreeSku()));
		plunderBoxes[1].SetInfo(DefinitionsManager.Instance.GetDefinitionFromCategory("items", pm.GetItemPlunderSCSku()));
		plunderBoxes[2].SetInfo(DefinitionsManager.Instance.GetDefinitionFromCategory("items", pm.GetItemPlunderPCSku()));

		string subtitleTid = "TID_PLUNDER_EXTRA_DESC";

		// Sharing is offered only when the caller and config allow it and at least one channel,
		// Facebook or recording, is available.
		showShare = _shareIsAllowed && InstanceManager.Config.UseShareInBattle() && ((InstanceManager.Config.UseFacebookPlatform() ||
		                                                                             RecordingManager.Instance.IsRecordingEnabled));
		
		// If we can't see the extra plunder, the only plunder available is the free one
		if(!_showExtraPlunder) {
			subtitleTid = "TID_PLUNDER_ONE_DESC";
			plunderBoxes[1].SetActive(false);
			plunderBoxes[2].SetActive(false);
			// With a single box, a tap anywhere on the popup chooses the free box, and the
			// background shrinks to two box widths.
			UIEventListener.Get(gameObject).onClick += OnPlunderButtonClickedEvent;
			background.width = plunderBoxes[0].background.width *2;
		}
		
		if (_showExtraPlunderTutorial) {
			// Boxes 0 and 1 are enabled only when the user cannot afford the premium box. With a
			// price of 50, a balance of 30 enables them, while a balance of 80 leaves them
			// disabled and only box 2 stays usable. Without a premium item definition they stay
			// disabled.
			bool boxesAreEnabled = false;
			string pcSKU = InstanceManager.PlunderManager.GetItemPlunderPCSku();
			DefinitionNode itemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", pcSKU);
			if (itemDef != null)
			{
				int amount = RulesManager.Instance.GetPricePC(itemDef);
				if (InstanceManager.MyUserData.premiumCurrency < amount)
				{
					boxesAreEnabled = true;
				}
			}
			plunderBoxes[0].SetIsEnabled(boxesAreEnabled);
			plunderBoxes[1].SetIsEnabled(boxesAreEnabled);
		}
		
		// Set text
		if (subtitle != null) {
			subtitle.Tid = subtitleTid;
		}
		
		// Re-lays out the grid after boxes may have been hidden.
		boxesGrid.Reposition();
		
		showExtraPlunder = _showExtraPlunder;
		showExtraPlunderTutorial = _showExtraPlunderTutorial;
		shipLevelForNewsFeed = shipLevel;
		showSkull = _showSkull;
	}

	public override void OnDestroy()
	{
		if(InstanceManager.PlunderManager != null) {
			// Clears the success callback so PlunderManager does not call ShowRewards on a
			// destroyed popup.
			InstanceManager.PlunderManager.OnSuccess = null;
		}
		boxesGrid = null;
		victoryAnimator = null;
		title = null;
		subtitle = null;
		shareButtons = null;
		tapToContinue = null;
		externalViewUI = null;
		plunderBoxes = null;
		skull = null;
		onCalaveraSound_1 = null;
		onRewardSound = null;
		base.OnDestroy();
	}

	#endregion

	protected override void OnOpenAnimationDone() {
		base.OnOpenAnimationDone();
		// PlaySkull waits half a second before showing the header.
		InstanceManager.Instance.StartCoroutine (PlaySkull ());
		// (if needed) start special arrow on PC plunder box
		if(showExtraPlunder && showExtraPlunderTutorial) {
			// The tutorial starts only when no other tutorial is running, but the arrow is shown
			// either way.
			if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.None) {
				InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ExtraPlunderAppears);
				InstanceManager.FlowManager.StartTutorial(FlowManager.ETutorialType.ExtraPlunder);
			}
		
			UIWidget _tutorialBox = plunderBoxes[2].background;
			
			if (_tutorialBox != null) {
				int _tmp_height = _tutorialBox.height;
				// Temporary transform used as the arrow's offset: half the box height below its
				// centre and rotated 180 degrees, so a 200-pixel box gives y = -100.
				Transform _t = new GameObject().transform;
				Vector3 _tmp_euler = Vector3.zero;
				Vector3 _tmp_pos = Vector3.zero;
				_tmp_pos.y = -_tmp_height/2.0f;
				_t.localPosition = _tmp_pos;
				_tmp_euler.z = 180.0f;
				_t.localEulerAngles = _tmp_euler;
				
				UISceneController.Instance.ShowTutorialArrow(-1);
				UISceneController.Instance.SetTutorialArrowAtWorldPosition(_tutorialBox.transform.position,_t,true);
			}
		}
	}

	/// <summary>
	/// After 0.5 s, shows the header. With showSkull it plays the enter animation and sound;
	/// otherwise it jumps straight to the Loop state with no sound.
	/// </summary>
	IEnumerator PlaySkull(){
		yield return new WaitForSeconds(0.5f);
		// Play reward animation
		if(victoryAnimator != null) {
			skull.SetActive(true);
			if(showSkull){
			victoryAnimator.SetBool("PlayEnter", true);
			InstanceManager.AudioManager.PlayClip(onCalaveraSound_1);
			}else{
				victoryAnimator.Play("Loop");
			}
		}
	}
	
	#region Buttons
	public void OnPlunderButtonClickedEvent(GameObject button) {
		PlunderManager pm = InstanceManager.PlunderManager;

		// Blocks repeated taps from starting a second purchase; this class only ever sets the
		// flag.
		if (pm.plunderInUse)
			return;

		pm.plunderInUse = true;
		// ShowRewards runs only when PlunderManager reports a successful purchase.
		pm.OnSuccess = ShowRewards;

		// A tap on the popup background counts as choosing the free box. The popup's collider is
		// then disabled, ignoring further background taps until Update re-enables it.
		if(button == plunderBoxes[0].gameObject || button == gameObject) {
			pm.plunderChoosen = 0;
			pm.BuyJunkyard(pm.GetItemPlunderFreeSku());
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickPlunder);
			gameObject.GetComponent<Collider>().enabled = false;
		} else if(button == plunderBoxes[1].gameObject) {
			pm.plunderChoosen = 1;
			pm.BuyJunkyard(pm.GetItemPlunderSCSku());
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickPlunder);
		} else {
			pm.plunderChoosen = 2;
			pm.BuyJunkyard(pm.GetItemPlunderPCSku());
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickPlunder);
			FinishTutorial();
		}
		
		if(showExtraPlunderTutorial) {
			UISceneController.Instance.HideTutorialArrow();
		}		
	}

	/// <summary>
	/// Opens every box, not only the chosen one, each staggered by corutineTimer, so with extra
	/// plunder shown all three can report completed.
	/// </summary>
	void ShowRewards() {
		if(externalViewUI != null) {
			externalViewUI.OnPlunderClicked();
		}
		for(int i = 0; i < plunderBoxes.Length; i++){
			StartCoroutine (OpenPlunderBox (i));	
		}
		InstanceManager.AudioManager.PlayClip(onRewardSound);
	}
	
	IEnumerator OpenPlunderBox(int index) {
		// Box 0 opens at once and box 2 after 0.4 s; the index is also passed to SetCompleted.
		yield return new WaitForSeconds (corutineTimer*index);
		plunderBoxes [index].SetCompleted (index);
	}

	/// <summary>
	/// Does nothing unless the tutorial is active and clears the flag, so calls from both the click
	/// handler and ExtendedClose end the tutorial once.
	/// </summary>
	void FinishTutorial() {
		if(showExtraPlunderTutorial) {
			InstanceManager.FlowManager.FinishTutorial(FlowManager.ETutorialType.ExtraPlunder);
			UISceneController.Instance.HideTutorialArrow();
			showExtraPlunderTutorial = false;
		}
	}
	
	protected override void Update() {
		if (!headerAnimationLoaded) {
			return;
		}
		base.Update();

		// One completed box is enough with only the free plunder; all three are needed when extra
		// plunder is shown.
		int boxesNeededToBeCompleted = 1;

		if(showExtraPlunder) {
			boxesNeededToBeCompleted = NUM_BOXES;
		}
		
		int numBoxesCompleted = 0;
		if(plunderBoxes != null) {
			for( int i = 0; i < plunderBoxes.Length; ++i) {
				if(plunderBoxes[i].isCompleted) { 
					numBoxesCompleted++;
				}
			}
		}
		
		if(numBoxesCompleted >= boxesNeededToBeCompleted && !boxesAreCompleted) {
			boxesAreCompleted = true;

			if(showExtraPlunder && showShare) {
				shareButtons.SetActive(true);
			} else {
				// Without share buttons, tap-to-continue takes their vertical position.
				Vector3 tmpPos = tapToContinue.transform.localPosition;
				tmpPos.y = shareButtons.transform.localPosition.y;
				tapToContinue.transform.localPosition = tmpPos;
			}
			subtitle.gameObject.SetActive(false);
			tapToContinue.SetActive(true);
			

			// Swaps the popup's own click from choosing plunder to closing and re-enables the
			// collider that a free-box tap turned off.
			UIEventListener.Get(this.gameObject).onClick -= OnPlunderButtonClickedEvent;
			UIEventListener.Get(this.gameObject).onClick += OnCloseClicked;
			
			gameObject.GetComponent<Collider>().enabled = true;

			this.m_bCanBeClosedWIthBackButton = true;
		}
	}

	public void OnCloseClicked(GameObject go) {
		Close();
	}

	protected override void ExtendedClose () {
		// Currency displays are told to refresh after the purchase, and listeners learn the popup
		// closed.
		EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateCurrencies);
		EventManager.Instance.DispatchEvent(EventManager.EventName.PopupPlunderClosed);

		// Unhooks the close and plunder handlers from the popup and each box, so taps during the
		// close animation do nothing.
		gameObject.GetComponent<Collider>().enabled = false;
		UIEventListener.Get(this.gameObject).onClick -= OnCloseClicked;

		FinishTutorial();
		
		UIEventListener.Get(this.gameObject).onClick -= OnPlunderButtonClickedEvent;
		
		// Disable all plunderBoxes
		for(int i = 0; i < NUM_BOXES; ++i) {
			UIEventListener.Get(plunderBoxes[i].gameObject).onClick -= OnPlunderButtonClickedEvent;
		}
	}

	protected override void OnCloseAnimationDone() {
		if(externalViewUI != null) {
			// The battle ends in the external view first; then the plunder state is reset, and
			// only afterwards does the base close finish.
			externalViewUI.EndBattle();
		}

		// Reset the PlunderManager's state machine
		if(InstanceManager.PlunderManager != null) {
			InstanceManager.PlunderManager.ResetPlundersUsed();
		}

		base.OnCloseAnimationDone();
	}
	#endregion

	#region Getters/Setters
	public ExternalViewUI ExternalViewUI {
		get { return externalViewUI; }
		set { externalViewUI = value; }
	}
	#endregion

	#region Buttons
	public void PlayRecording() {
		RecordingManager.Instance.PlayLastRecording();
	}
	
	public void ShareFacebook(){
		// Shares the localized name of the current ship together with the level string stored by
		// SetupPlunder.
		string shipName = Localization.Get(InstanceManager.MyUserData.currentShip.shipDefinition.Get("tidName"));
		InstanceManager.NewsFeedManager.ShareBattleNewsFeed(shipName, shipLevelForNewsFeed);
	}
	#endregion

	#region backButtonHandling
	public override void OnBackPressed() {
		// Before completion, back never closes the popup. With the extra boxes shown it asks for a
		// choice through ShowActionNeededPopup; with only the free box it picks that box as if it
		// were tapped.
		if(m_bCanBeClosedWIthBackButton) {
			Close();
		} else {
			if(plunderBoxes[1].gameObject.activeInHierarchy){
				InstanceManager.PopupFactory.ShowActionNeededPopup();
			}else if(plunderBoxes[0].gameObject.activeInHierarchy){
				OnPlunderButtonClickedEvent( plunderBoxes[0].gameObject);
			}
		}

	}
	#endregion
}
