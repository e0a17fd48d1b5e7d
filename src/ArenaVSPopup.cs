/*
 * Runs the PvP matchmaking popup: door panels slide together while the game searches, a timer
 * counts the seeking time, and then the enemy's data fills the right side while a VS animation
 * plays. Start registers the battle-disabled and cannot-connect listeners, fills the local
 * player's side and applies the starting mode. Update reads the cached PvPFlowManager's state
 * every frame while in SEARCHING. In TEST mode nothing goes online: after 6 seconds of searching
 * it switches to LOADING and shows the local ship as the enemy. The three listened events close
 * the popup, and closing before ENEMY_FOUND cancels the match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArenaVSPopup : Popup, EventListener 
{
	public PlayerInfoView player1;
	public PlayerInfoView player2;

	public GameObject timerRoot;
	public UILabel timerLabel;
	public UILabel searchingLabel;
	public UILabel vsLabel;
	
	private PvPFlowManager pvpFlowManager;

	public GameObject closeButton;
	public GameObject tvNoise;
	public UILabel loadingTipLabel;
	/// <summary>
	/// Holds the result of PopupLeagues.EnableConditions in Start; Update shows the conditions
	/// anchor only while seeking an enemy, and only if this is true.
	/// </summary>
	private bool conditionsPresent = false;

	public enum EMode
	{
		NONE,
		SEARCHING,
		LOADING,
		TEST
	}
	public EMode mode;

	public GameObject leftSide;
	public GameObject rightSide;
	public GameObject topLight;
	public GameObject bottomLight;
	public GameObject vsRoot;

	private bool isTesting = false;
	/// <summary>
	/// Adds up Update's deltaTime while searching in test mode; once it passes 6 seconds the popup
	/// switches to LOADING.
	/// </summary>
	private float testintTime = 0f;
	public GameObject rotatingCircle;

	public AudioClip doorsSound;
	public AudioSource searchingSound;
	public AudioClip enemyFoundSound;

	/// <summary>
	/// Makes the searching sound get scheduled once, on the first frame in SEEKING_ENEMY.
	/// </summary>
	private bool searchingStarted = false;

	public GameObject conditionsAnchorGO;

	protected override void Awake()
	{
		base.Awake();
		// In TEST mode the popup opens itself at Awake, before Start runs.
		if(mode == EMode.TEST)
			Open();
	}
    
	protected override void Start()
	{
		base.Start();
		EventManager.Instance.AddEventListener(EventManager.EventName.PvPBattleDisabled, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.PvPCannotConnect, this);

		FacebookManager fbManager = InstanceManager.FacebookManager;
        
		// Set to "me" only when logged in to Facebook, otherwise left empty; it is passed as the
		// Facebook id argument for the local player.
		string fbMeString = string.Empty;
		if(fbManager.IsLoggedIn())
			fbMeString = "me";

		// my data
		UserData md = InstanceManager.MyUserData;

		// if it's only a test
		if(mode == EMode.TEST)
		{
			isTesting = true;
			// fill the ship
			ShipData data = md.currentShip;
			// TEST mode fills the local ship with test content before it is shown.
			data.FillTest();
		}

		// set my data
		player1.SetPlayerInfo(md.userName, fbMeString);
		player1.SetShipInfo(md.currentShip);
		player1.LoadRooms(md.currentShip);

		// TEST starts in SEARCHING and lets isTesting drive the later switch to LOADING. Other
		// modes are applied as set; NONE matches no case, so nothing is set up and pvpFlowManager
		// stays null.
		if(mode == EMode.TEST)
			SetMode(EMode.SEARCHING);
		else
			SetMode(mode);
		loadingTipLabel.Tid = InstanceManager.LoadingTipsManager.GetTip();
		// ChangeTip shows a new tip every 5 seconds for as long as this object lives.
		StartCoroutine(ChangeTip());

		conditionsPresent = PopupLeagues.EnableConditions(conditionsAnchorGO, true);
		// Stays hidden until Update sees the SEEKING_ENEMY state.
		conditionsAnchorGO.SetActive(false);
	}

	/// <summary>
	/// Waits 5 seconds, sets a new tip, then starts a fresh copy of itself instead of looping, so a
	/// single chain keeps running.
	/// </summary>
	private IEnumerator ChangeTip()
	{
		yield return new WaitForSeconds(5f);
		loadingTipLabel.Tid = InstanceManager.LoadingTipsManager.GetTip();
		StartCoroutine(ChangeTip());
	}

	private void SetMode(EMode _mode)
	{
		mode = _mode;

		UserData md = InstanceManager.MyUserData;

		switch(mode)
		{
			case EMode.LOADING:
				tvNoise.SetActive(false);
				timerRoot.SetActive(false);
				closeButton.SetActive(false);
				vsLabel.enabled = true;

				// if it's just a test show my ship to be the enemy
				if(isTesting)
				{
					FacebookManager fbManager = InstanceManager.FacebookManager;
					string fbMeString = string.Empty;
					if(fbManager.IsLoggedIn())
						fbMeString = "me";
					player2.SetPlayerInfo(md.userName, fbMeString);
					player2.SetShipInfo(md.currentShip);
					player2.LoadRooms(md.currentShip);
				}
				else	// if it's a real enemy set his data
				{
					// Real mode reads the enemy from PvPFlowManager.enemyPlayerConfig, which must
					// already be filled when LOADING is entered.
					PvPFlowManager.EnemyPlayerConfig eData = InstanceManager.PvPFlowManager.enemyPlayerConfig;
					string FbIdString = InstanceManager.PvPFlowManager.enemyPlayerConfig.facebookId;
					player2.SetPlayerInfo(eData.name, FbIdString);
					player2.SetShipInfo(eData.ship);
					// An enemy without a ship gets no rooms.
					player2.LoadRooms(eData.ship, false);
				}

				// Stops the random cycling started in IntroFinished and restores the full colour
				// that replaced the gray set in SEARCHING.
				player2.StopRandom();
				player2.shipIcon.color = Color.white;
				player2.HidePlayerComponents();
				player2.StartShowing(false);
				// animate VS
				TweenScale ts = TweenScale.Begin(vsLabel.gameObject, 0.5f, Vector3.one * 7f);
				ts.AddOnFinished(ScaleDown);
				TweenScale.Begin(rotatingCircle, 0.5f, Vector3.one * 7f);

				//audio
				InstanceManager.AudioManager.PlayClip(enemyFoundSound);
				break;

			case EMode.SEARCHING:
				tvNoise.SetActive(true);

				// caching pvp controller
				pvpFlowManager = InstanceManager.PvPFlowManager;

				// RealTimeNetFailure is listened for only from SEARCHING on; OnDestroy removes it
				// whether or not it was added.
				EventManager.Instance.AddEventListener(EventManager.EventName.RealTimeNetFailure, this);

				// hide the words
				vsLabel.enabled = false;

				// open doors
				float time = 1f;
				// The door sound starts 0.5 s into the 1-second slide.
				StartCoroutine(WaitOpenSound());

				// Each half starts 1.5 screen widths away along the down or up axis and tweens to
				// zero in 1 s. Only the left tween calls IntroFinished, so it runs once. The local
				// positions are also set directly so that both halves start off screen.
				TweenPosition tp1 = TweenPosition.Begin(leftSide, time, Vector3.zero);
				tp1.from = Vector3.down * Screen.width * 1.5f;
				tp1.AddOnFinished(IntroFinished);
				leftSide.transform.localPosition = Vector3.down * Screen.width * 1.5f;
				TweenPosition tp2 = TweenPosition.Begin(rightSide, time, Vector3.zero);
				tp2.from = Vector3.up * Screen.width * 1.5f;
				rightSide.transform.localPosition = Vector3.up * Screen.width * 1.5f;
				// The lights are placed a full screen width to either side; IntroFinished later
				// slides them to ±75.
				topLight.transform.localPosition = new Vector3(Screen.width, 0, 0f);
				bottomLight.transform.localPosition = new Vector3(-Screen.width, 0, 0f);

				player1.HidePlayerComponents();
				player2.HidePlayerComponents();
				player2.shipIcon.color = Color.gray;
				timerRoot.SetActive(false);
				vsRoot.SetActive(false);

				// Music is muted only if it is enabled; OnDestroy checks the same setting before
				// unmuting.
				if(InstanceManager.SettingsManager.IsMusicEnabled())
				{
					InstanceManager.AudioManager.MuteMusic();
				}
				break;
		}
	}

	private IEnumerator WaitOpenSound()
	{
		yield return new WaitForSeconds(0.5f);
		InstanceManager.AudioManager.PlayClip(doorsSound);
		yield return null;
	}

	private void ScaleDown()
	{
		TweenScale.Begin(vsLabel.gameObject, 0.25f, Vector3.one * 1.5f);
		TweenScale ts = TweenScale.Begin(rotatingCircle, 0.25f, Vector3.one);
		ts.AddOnFinished(StopRotating);
	}

	private void StopRotating()
	{
		TweenRotation trot = rotatingCircle.GetComponent<TweenRotation>();
		if(trot != null)
			trot.enabled = false;
	}

	/// <summary>
	/// Runs once the doors have met: shows the VS and timer roots, reveals player1, and starts
	/// player2 cycling at random until LOADING stops it.
	/// </summary>
	private void IntroFinished()
	{
		vsRoot.SetActive(true);
		timerRoot.SetActive(true);
		player1.StartShowing(true);
		player2.StartRandom();

		TweenPosition.Begin(topLight, 0.5f, new Vector3(75f, 0, 0f));
		TweenPosition.Begin(bottomLight, 0.5f, new Vector3(-75f, 0, 0f));
	}

	public override void OnDestroy()
	{
		// Music is restored in every case except one: the popup is still in SEARCHING and the flow
		// manager is either null or in ENEMY_FOUND.
		if(InstanceManager.SettingsManager != null && InstanceManager.SettingsManager.IsMusicEnabled()
			&& (mode != EMode.SEARCHING || (InstanceManager.PvPFlowManager != null && InstanceManager.PvPFlowManager.State != PvPFlowManager.PvPFlowState.ENEMY_FOUND)))
		{
			InstanceManager.AudioManager.UnMuteMusic();
		}
		base.OnDestroy();
		doorsSound = null;
		searchingSound = null;
		enemyFoundSound = null;
		// EventManager may already be destroyed during teardown, so the listener removal is
		// guarded.
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PvPBattleDisabled, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PvPCannotConnect, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RealTimeNetFailure, this);
		}

	}

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.PvPBattleDisabled:
				Close(false);
				break;
			case EventManager.EventName.PvPCannotConnect:
				Close(false);
				break;
			// A network failure also shows the cannot-connect message before closing; the other
			// two events just close.
			case EventManager.EventName.RealTimeNetFailure:
				UISceneController.Instance.ShowCannotConnectToPvPServer();
				Close(false);
				break;
		}
	}

	protected override void Update()
	{
		base.Update();

		// Only SEARCHING has per-frame work, and SetMode(SEARCHING) has already cached
		// pvpFlowManager whenever this branch runs.
		switch(mode)
		{
			case EMode.SEARCHING:
				switch(pvpFlowManager.State)
				{
					case PvPFlowManager.PvPFlowState.CONNECTING:
						timerLabel.text = string.Empty;
						searchingLabel.Tid = string.Empty;
						break;

					case PvPFlowManager.PvPFlowState.SEEKING_ENEMY:
						if(!searchingStarted)
						{
							float fsearchTime = pvpFlowManager.GetSeekingTime();
							int isearchTime = (int)fsearchTime;
							searchingStarted = true;
							// The delay is the fractional part of the seeking time minus 0.5,
							// wrapped into 0..1. For example, 3.2 gives -0.3, which becomes 0.7;
							// 3.8 gives 0.3.
							fsearchTime = fsearchTime - isearchTime - 0.5f;
							if(fsearchTime < 0) fsearchTime++;
							searchingSound.PlayDelayed(fsearchTime);
						}
						// The "0." format rounds to a whole number, so 12.6 shows as 13.
						timerLabel.text = pvpFlowManager.GetSeekingTime().ToString("0.");
						if(pvpFlowManager.IsExtendedSearch())
						{
							searchingLabel.Tid = "TID_PVP_SEARCHING_EXTENDED";
						}
						else
						{
							searchingLabel.Tid = "TID_PVP_SEARCHING";
						}
						conditionsAnchorGO.SetActive(conditionsPresent);

						break;

					case PvPFlowManager.PvPFlowState.ENEMY_FOUND:
						break;
				}
				// this test is for no online usage
				if(isTesting)
				{
					testintTime += Time.deltaTime;
					if(testintTime > 6f)
						SetMode(EMode.LOADING);
				}
				break;
		}
	}

	protected override void ExtendedClose()
	{
		// Cancels the match only when a flow manager exists and no enemy has been found yet.
		if(InstanceManager.PvPFlowManager != null && InstanceManager.PvPFlowManager.State != PvPFlowManager.PvPFlowState.ENEMY_FOUND)
		{
			InstanceManager.PvPFlowManager.CancelMatch();
		}
	}
}
