/*
 * Runs the scene's UI layer as one lazily found singleton: it reparents popups under a curtain,
 * turns event-bus messages into UI reactions, drives screen fades and the scene change that
 * follows them, and steps through flow tasks. It also plays speech sequences, switches all input
 * on or off, and shows tutorial aids: an arrow, a shader curtain with a focus hole, highlighted or
 * unlocked objects and a guiding finger. A scene change takes this path: FlowStartGoingToScene
 * records the target and dispatches a StartOut fade event that names this controller as
 * dispatcher; OnCustomEvent hands it to OnCustomFadeEvent, which disables input and starts the
 * fade; OnEndFadeOut then calls FlowGoToScene and re-dispatches the event as FinishOut. Flow tasks
 * come one at a time from FlowManager for the scene set by SetupFlowTask, and Update picks the
 * next one a frame after the previous one reports done. Popup count is shared state read by the
 * curtain, back handling, speech and the tutorial arrow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISceneController : MonoBehaviour, EventListener
{
#region CONSTANTS
	/// <summary>
	/// Vertical bounce of the tutorial arrow in UI units: its tween runs from the anchor offset to
	/// the offset plus this, so offset y 50 bounces between 50 and 80.
	/// </summary>
	private const float TUTORIAL_MOVE_AMPLITUDE = 30.0f;
	/// <summary>
	/// Default focus-curtain opacity, sent to the curtain material as _MaxAlpha.
	/// </summary>
	public const float TUTORIAL_FOCUS_MAX_ALPHA = 0.7f;
	public const float TUTORIAL_FOCUS_OPEN_ANIM = 1.5f;
#endregion

#region EXPORTED_VARIABLES
	public GameObject popupsParent;
	public List<UICamera> uiCameras;
	public GameObject popupsCurtainTop;
	public GameObject popupsCurtainTopCollider;
	public GameObject popupsCurtainBottom;
	public FadeController popupsCurtainBottomFade;
	public TopUI topUI;
	public BlurFrom3DCurtain blurFrom3DCurtain;
	public GameObject blurFadeCurtain;
	public FadeController fadeController;
	public Transform speechPlayerMissionRoot;
	public SpeechPlayerMission speechPlayerMission;
	public SpeechPlayerBattleFeedback speechPlayerBattleFeedback;
	public GameObject tutorialArrowPrefab;
	public GameObject tutorialHighlightedParent;
	public GameObject tutorialCurtain;
	public GameObject lockParent;
	public GameObject fingerPrefab;
	public GameObject fastNotificationPrefab;
	public GameObject fastNotificationsPanel;
	public SceneTouchController sceneTouchController;
#endregion

#region PRIVATE_MEMBER_VARIABLES
	/// <summary>
	/// Backing field for Instance; OnDestroy nulls it so the next access searches the scene again
	/// instead of returning a destroyed object.
	/// </summary>
	private static UISceneController uiSceneController;

	private Transform popupsParentTransform;
	/// <summary>
	/// Z of the popups parent from before a popup opened during a speech mission;
	/// popupsParentOrigZSaved marks it as held until the last popup closes.
	/// </summary>
	private float popupsParentOrigZ;
	private bool popupsParentOrigZSaved;
	/// <summary>
	/// Callback passed to HidePopupsCurtainBottom, held until the fade finishes because the fade
	/// itself is given OnHidePopupsCurtainBottom.
	/// </summary>
	private EventDelegate.Callback onPopupsCurtainBottomFadeFinished;
	private GameObject popupsCurtainsParent;
	
	/// <summary>
	/// Set when a network-error popup closes; the next Update clears it and calls GoToLoading once.
	/// </summary>
	private bool needsToReload;
	private float timeSinceStarted;

	/// <summary>
	/// Popup count when the current speech started; OnBackPressed sends back to the popups only
	/// while more than this many are open.
	/// </summary>
	private int popupsOpenWhenOpeningSpeech;
	/// <summary>
	/// Cameras switched off by SwitchCameras(false), kept so SwitchCameras(true) can switch exactly
	/// those back on.
	/// </summary>
	private List<Camera> disabledCams;
	private Popup waitingPopup;

	private UIFadeEvent fadeEvent;

	/// <summary>
	/// Scene a pending transition goes to; None means no transition, and any other value also keeps
	/// flow tasks from being enabled.
	/// </summary>
	private FlowManager.EScene flowSceneTo;
	private FlowManager.EScene flowCurrentScene;
	private Task flowTask;
	private bool flowTaskIsEnabled;
	/// <summary>
	/// Raised by OnFlowTaskDone and SetFlowTaskIsEnabled, consumed by
	/// CalculateNextFlowTaskToPerform so the next task is fetched once.
	/// </summary>
	private bool needsToCalculateNextFlowTask;
	private EventDelegate.Callback onFlowTasksDone;
	/// <summary>
	/// Set when a transition starts while a fade-out is already playing, so that fade's end still
	/// triggers the scene change.
	/// </summary>
	private bool forceFlowGoToScene;
	private bool flowSceneToInHangar;

	private SpeechTask speechTask;
	private SpeechPlayer.OnPlaySequenceDone onPlaySequenceDone;
	private bool isSpeechPlayerMissionPlayed;
	private SSString speechSSString;

	/// <summary>
	/// Touch-controller state captured by DisableAllInputs and restored by EnableAllInputs.
	/// </summary>
	private bool sceneTouchControllerWasEnabled;
	private GameObject tutorialArrow;
	private bool tutorialArrowIsActive;
	/// <summary>
	/// Popup count the tutorial arrow belongs to; the arrow is only shown while the popup count
	/// equals it.
	/// </summary>
	private int tutorialArrowPopupsOpen;
	private Material tutorialCurtainMaterial;
	private UITexture tutorialTexture;
	private bool isTutorialCurtainOn;
	/// <summary>
	/// How fast tutorialFocusScale shrinks toward 1, in scale units per second; 0 means no open
	/// animation is running.
	/// </summary>
	private float tutorialFocusAnimSpeed;
	private float tutorialFocusCenterX;
	private float tutorialFocusCenterY;
	private float tutorialFocusRadiusX;
	private float tutorialFocusRadiusY;
	private float tutorialFocusScale;
	private float tutorialFocusMaxAlpha;
	private bool tutorialFocusNeedsToRender;
	private ClipboardGOs gosHighlighted;
	private ClipboardGOs unlockGOs;
	private GameObject finger;
	/// <summary>
	/// TweenPosition duration from the finger prefab, captured on first use; 0 means not captured
	/// yet.
	/// </summary>
	private float tweenPositionOrigDuration;
	private bool tutorialFingerIsActive;

	private UIRoot uiRoot;
	private float screenWidth;
	private float screenHeight;

	private GameObject currenciesParticlesControllerPrefab;
#endregion

#region STATIC_METHODS
	public static UIFadeEvent GetUIFadeEvent()
	{
		return new UIFadeEvent();
	}

	public static UIButtonSceneEvent GetUIButtonSceneEvent()
	{
		return new UIButtonSceneEvent();
	}

	public static TutorialEvent GetTutorialEvent()
	{
		return new TutorialEvent();
	}
#endregion

#region EXPORTED_VARIABLES
	/// <summary>
	/// Returns the cached controller, searching the scene for one only when the cache is null.
	/// </summary>
	public static UISceneController Instance 
	{
		get 
		{
            if (uiSceneController == null)
            {
                uiSceneController = FindObjectOfType(typeof(UISceneController)) as UISceneController;
            }

			return uiSceneController;
		}
	}
	
	public float TimeSinceStarted { get { return timeSinceStarted; } }
#endregion

#region UNITY_METHODS
	/// <summary>
	/// Depth of the top UI's Currencies panel, default 1 until GetTopUI reads the real value; the
	/// blur-hide events restore currencies to it.
	/// </summary>
	private int originalTopUIDepth = 1;
	/// <summary>
	/// Alpha of the top curtain as authored, read in Awake and used when one popup or none is open.
	/// </summary>
	private float originalAlpha = 0.5f;
	
	/// <summary>
	/// ScreenInit runs first so screen sizes exist before anything uses them. Event listeners and
	/// popupsCurtainsParent are only set when a PopupManager exists, but popupsCurtainTop is read
	/// unconditionally below, so it must be assigned in every scene that has this component.
	/// </summary>
	void Awake()
	{
		ScreenInit();

		// Puts the whole UI layer 20 units toward the camera in its parent's local space.
		transform.localPosition = new Vector3(0.0f, 0.0f, -20.0f);

		if(popupsParent != null)
		{
			popupsParentTransform = popupsParent.transform;
			popupsParentTransform.localPosition = Vector3.zero;
		}

		PopupManager popupManager = InstanceManager.PopupManager;
		if(popupManager != null)
		{
			EventManager.Instance.AddEventListener(EventManager.EventName.PopupOpen, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.PopupClosed, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIShowBlurFadeCurtain, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIHideBlurFadeCurtain, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIFadeEvent, this);
			
			EventManager.Instance.AddEventListener(EventManager.EventName.UIRegisterCamera, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIUnregisterCamera, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.NetError, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.PvPBattleDisabled, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.PvPCannotConnect, this);

			// The curtain's starting parent, where RefreshPopupsCurtainTop puts the curtain back
			// once no popups remain.
			popupsCurtainsParent = popupsCurtainTop.transform.parent.gameObject;
		}

		FastNotifications_Awake();
		TutorialAwake();

		UIWidget popupsCurtainTopWidget = popupsCurtainTop.GetComponent<UIWidget>();
		if(popupsCurtainTopWidget != null)
		{
			originalAlpha = popupsCurtainTopWidget.alpha;
		}

		if(popupsCurtainBottomFade != null)
		{
			// The bottom curtain starts without a fade-in; it is shown only through
			// ShowPopupsCurtainBottom.
			popupsCurtainBottomFade.NeedsToStartWithFadeIn = false;
		}

		InstanceManager.CustomSettings.SelectSettingsLevel();
		InstanceManager.CustomSettings.ApplyShadowDistance();
	}

	/// <summary>
	/// Resets the timer reported by TimeSinceStarted and reads the currency panel depth.
	/// </summary>
	void Start()
	{
		timeSinceStarted = 0.0f;
		GetTopUI();
	}
	
	/// <summary>
	/// Finds the TopUI if none was assigned, then records the depth of its "Currencies" child
	/// panel; missing objects or components leave the previous value. PlayCurrencies calls this
	/// again before every animation.
	/// </summary>
	private void GetTopUI()
	{
		if(topUI == null)
		{
			topUI = FindObjectOfType<TopUI>();
		}
		
		if(topUI != null)
		{
			Transform topUICurrenciesTransform = topUI.transform.FindChild("Currencies");
			if(topUICurrenciesTransform != null)
			{
				UIPanel currenciesPanel = topUICurrenciesTransform.GetComponent<UIPanel>();
				if(currenciesPanel != null)
				{
					originalTopUIDepth = currenciesPanel.depth;
				}
			}
		}
	}

	/// <summary>
	/// Creates the list on demand, because OnDestroy sets it to null. Duplicates are ignored, and
	/// each newly registered camera has multitouch switched off.
	/// </summary>
	private void RegisterUICamera(UICamera _camera)
	{
		if(uiCameras == null)
		{
			uiCameras = new List<UICamera>();
		}

		if(!uiCameras.Contains(_camera))
		{
			_camera.allowMultiTouch = false;
			uiCameras.Add(_camera);
		}
	}

	private void UnregisterUICamera(UICamera _camera)
	{
		if(uiCameras != null)
		{
			if(uiCameras.Contains(_camera))
			{
				uiCameras.Remove(_camera);
			}
		}
	}

	public int GetOriginalCurrenciesPanelDepth() { return originalTopUIDepth; }

	public void SetDangerLevelsVisible(bool value)
    {
        if (topUI != null)
        {
            topUI.SetDangerLevelIsVisible(value);
        }
    }


	
	/// <summary>
	/// Resets blur, pending fade event, scene target, speech mission, flow state and
	/// battle-feedback string, then zeroes the timer; scene objects are left in place.
	/// </summary>
	public void Clear()
	{
		ClearBlurFrom3DCurtain();
		ClearFade();
		ClearFlowGoToScene();
		ClearSpeechMission();
		ClearFlow();
		ClearSpeechBattleFeedback();

		timeSinceStarted = 0.0f;
	}
	
	/// <summary>
	/// The static reference is cleared first so Instance does not hand out this object during
	/// teardown. Listener removal is skipped when the EventManager is already gone.
	/// </summary>
	void OnDestroy() 
	{
		uiSceneController = null;
		Clear();

		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PopupOpen, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PopupClosed, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowBlurFadeCurtain, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideBlurFadeCurtain, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIFadeEvent, this);

			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIRegisterCamera, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIUnregisterCamera, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.NetError, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PvPBattleDisabled, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PvPCannotConnect, this);
		}

		popupsParent = null;
		popupsParentTransform = null;
		uiCameras = null;
		popupsCurtainTop = null;
		popupsCurtainTopCollider = null;
		popupsCurtainBottom = null;
		popupsCurtainBottomFade = null;
		onPopupsCurtainBottomFadeFinished = null;
		popupsCurtainsParent = null;
		
		topUI = null;
		blurFrom3DCurtain = null;
		blurFadeCurtain = null;
		fadeController = null;
		speechPlayerMissionRoot = null;
		speechPlayerMission = null;
		speechTask = null;
		onPlaySequenceDone = null;
		speechPlayerBattleFeedback = null;
		
		tutorialArrowPrefab = null;
		tutorialArrow = null;
		tutorialHighlightedParent = null;
		tutorialCurtain = null;
		tutorialCurtainMaterial = null;
		tutorialTexture = null;
		gosHighlighted = null;
		lockParent = null;
		unlockGOs = null;
		fingerPrefab = null;
		finger = null;
		
		fastNotificationPrefab = null;
		fastNotificationsPanel = null;
		uiRoot = null;
		sceneTouchController = null;
	}

	void OnLevelWasLoaded()
	{
		InstanceManager.FlowManager.OnLevelWasLoaded();
	}
	
	/// <summary>
	/// Order each frame: timer, speech delay countdown, current flow task and the choice of the
	/// next one, metrics delta, deferred reload, notifications, then the tutorial focus animation.
	/// </summary>
	void Update()
	{
		timeSinceStarted += Time.deltaTime;

		// Counts down the delay used by PlaySpeechMission; if the first speech starts 1.5 s after
		// load, only 0.5 s of the 2 s default is left.
		if(delayBeforeSpeech > 0.0f)
		{
			delayBeforeSpeech -= Time.deltaTime;
		}

		if(flowTaskIsEnabled)
		{
			if(flowTask != null)
			{
				flowTask.Update();
			}

			// The next flow task is picked here, one frame after OnFlowTaskDone raised the flag,
			// not inside that callback.
			if(needsToCalculateNextFlowTask)
			{
				CalculateNextFlowTaskToPerform();
			}
		}

		if(InstanceManager.MetricsManager != null)
		{
			InstanceManager.MetricsManager.parameters.SetCurrentDeltaTime(Time.deltaTime);
		}

		// The reload runs here, not in the popup-closed callback, so the popup finishes closing
		// first.
		if(needsToReload)
		{ 
			needsToReload = false;
			InstanceManager.FlowManager.GoToLoading(); 
		}

		FastNotifications_Update();
		TutorialFocusUpdate();

		if(InstanceManager.Config.UseKeyboard())
		{
			if(Input.GetKeyDown(KeyCode.O))
			{
				InstanceManager.RequestNetwork.ForceOutOfSync();
			}
			else if(Input.GetKeyDown(KeyCode.F))
			{
				InstanceManager.Instance.FreeMemory();
			}
			else if(Input.GetKeyDown(KeyCode.I))
			{
                if (AreAllInputsEnabled)
                {
                    DisableAllInputs();
                }
                else
                {
                    EnableAllInputs();
                }
			}
		}
	}
#endregion

#region INHERITEDS
	/// <summary>
	/// Back is taken while any popup is open or a speech mission is playing.
	/// </summary>
	public bool NeedsToProcessBack() { return InstanceManager.PopupManager.GetPopupsCount() > 0 || IsASpeechMissionBeingPlayed(); }
	public void OnBackPressed()
	{
		// Example: a speech started with 1 popup open; with 2 open, back goes to the popup
		// manager; with 1, it goes to the speech.
		if(InstanceManager.PopupManager.GetPopupsCount() > popupsOpenWhenOpeningSpeech)
		{
			InstanceManager.PopupManager.OnBackPressed();
		}
		else if(IsASpeechMissionBeingPlayed())
		{
			OnSpeechPlayerMissionBack();
		}
	}
	

	
	/// <summary>
	/// If the curtain is missing or already on, the callback runs at once and the color is not
	/// changed. Otherwise it is activated, tinted, and brought up to _maxAlpha by the fade
	/// controller's fade-out over _duration.
	/// </summary>
	public void ShowPopupsCurtainBottom(Color _color, float _duration, float _maxAlpha, EventDelegate.Callback _onTransitionFinished = null)
	{
		if(popupsCurtainBottom != null && !IsPopupsCurtainBottomOn())
		{
			popupsCurtainBottom.SetActive(true);

			UITexture curtainTexture = popupsCurtainBottom.GetComponent<UITexture>();
			if(curtainTexture != null)
			{
				curtainTexture.color = _color;
			}

			popupsCurtainBottomFade.StartFadeOut(_onTransitionFinished, false, _duration, _maxAlpha);
		}
		else if(_onTransitionFinished != null)
		{
			_onTransitionFinished();
		}
	}
	
	/// <summary>
	/// If the curtain is missing or already off, the callback runs at once; otherwise it runs after
	/// the fade-in ends, through OnHidePopupsCurtainBottom.
	/// </summary>
	public void HidePopupsCurtainBottom(float _duration, EventDelegate.Callback _onTransitionFinished = null)
	{
		if(popupsCurtainBottom != null && IsPopupsCurtainBottomOn())
		{
			onPopupsCurtainBottomFadeFinished = _onTransitionFinished;
			popupsCurtainBottomFade.StartFadeIn(new EventDelegate.Callback(OnHidePopupsCurtainBottom), _duration);
		}
		else if(_onTransitionFinished != null)
		{
			_onTransitionFinished();
		}
	}
	/// <summary>
	/// Runs the stored callback once and clears it, then deactivates the curtain, so the callback
	/// still sees it active.
	/// </summary>
	private void OnHidePopupsCurtainBottom()
	{
		if(onPopupsCurtainBottomFadeFinished != null)
		{
			onPopupsCurtainBottomFadeFinished();
			onPopupsCurtainBottomFadeFinished = null;
		}
		
		if(popupsCurtainBottom != null)
		{
			popupsCurtainBottom.SetActive(false);
		}
	}
	
	public bool IsPopupsCurtainBottomOn()
	{
		return popupsCurtainBottom != null? popupsCurtainBottom.activeSelf : false;
	}
	

	
	/// <summary>
	/// Moves the top curtain under the given object at local z 1, and puts its collider at the same
	/// world point without reparenting it. Depth -1000 keeps it under the parent panel's widgets.
	/// With more than one popup open its alpha is 0.85; otherwise it uses the authored alpha. It
	/// ends active only if value is true.
	/// </summary>
	private void ChangePopupsCurtainTop(GameObject parent, bool value)
	{
		NGUITools.SetParentToChild(parent, popupsCurtainTop);
		popupsCurtainTop.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);
		Vector3 newColliderPos = parent.transform.TransformPoint(popupsCurtainTop.transform.localPosition);
		popupsCurtainTopCollider.transform.position = newColliderPos;
		popupsCurtainTop.SetActive(false);
		popupsCurtainTopCollider.SetActive(false);
		
		UIWidget popupsCurtainTopWidget = popupsCurtainTop.GetComponent<UIWidget>();
		popupsCurtainTopWidget.depth = -1000;
		popupsCurtainTopWidget.enabled = true;
		
		if(InstanceManager.PopupManager.GetPopupsCount() > 1)
		{
			popupsCurtainTopWidget.alpha = 0.85f;
		}
		else
		{
			popupsCurtainTopWidget.alpha = originalAlpha;
		}
		
		popupsCurtainTop.SetActive(value);
		popupsCurtainTopCollider.SetActive(value);
	}
	
	/// <summary>
	/// With no popups the curtain goes back to its home parent hidden; otherwise it follows the top
	/// popup and is shown when that popup uses a back curtain.
	/// </summary>
	public void RefreshPopupsCurtainTop()
	{
		if(InstanceManager.PopupManager.GetPopupsCount() == 0)
		{
            ChangePopupsCurtainTop(popupsCurtainsParent, false);
		}
		else
		{
			Popup popup = InstanceManager.PopupManager.GetLastPopup();
			if(popup != null)
			{
                ChangePopupsCurtainTop(popup.gameObject, popup.UsesBackCurtain());
			}
		}
	}

	public void SetPauseButtonEnabled(bool value)
    {
        if (topUI != null)
        {
            topUI.SetPauseIsEnabled(value);
        }
    }

	
	/// <summary>
	/// Single entry point for every event registered in Awake; each case casts the payload to its
	/// own event type.
	/// </summary>
	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.PopupOpen:
			{
				PopupEvent ev = _ev as PopupEvent;
				Popup popup = ev.popup;

				if(popupsParent != null)
				{
					// Popups are reparented and the curtain shown only when a popups parent
					// exists; the curtain move below happens either way.
					ev.popup.SetParent(popupsParent);

					popupsCurtainTop.SetActive(true);
					popupsCurtainTopCollider.SetActive(true);
					
					// Top-of-everything popups go 100 above the fade panel so they show over a
					// fade, or at 1500 when there is no fade controller; other popups are
					// re-sorted and the speech depth follows the top one.
					if(popup.ShowOnTheTopOfEverything)
					{
						UIPanel popupPanel = popup.GetComponent<UIPanel>();
						if(popupPanel != null)
						{
							if(fadeController != null)
							{
								popupPanel.depth = fadeController.GetPanelDepth() + 100;
							}
							else
							{
								popupPanel.depth = 1500;
							}
						}
					}
					else
					{
						InstanceManager.PopupManager.SortPopupsByDepth();
						UpdateSpeechDepth();
					}
                }

                ChangePopupsCurtainTop(popup.gameObject, popup.UsesBackCurtain());
                popup.Open();
				// Tutorial arrow and finger are hidden while a popup is up; PopupClosed shows them
				// again only if their active flags are still set.
				SetTutorialArrowIsVisible(false);
				SetFingerIsVisible(false);

				if(topUI != null)
				{
					topUI.SetCurrencyButtonsVisible(false);
				}
					
				// Si es una speech mission y nos abren un popup durante la speech le cambiamos el Z al popup para no que no se muevan ni las palabras, ni la spine. Cuando se cierre el popup le volvemos a poner la Z correspondiente a la speech para que se mueva cuando corresponda.
                if (speechPlayerMission != null && IsASpeechMissionBeingPlayed() && popupsParentTransform != null)
                {
                    Vector3 tmpvector3 = popupsParentTransform.localPosition;
                    // Only the Z from before the first popup is saved. A second popup opened
                    // during the same speech keeps that value.
                    if(!popupsParentOrigZSaved)
                    {
                        popupsParentOrigZ = tmpvector3.z;
                        popupsParentOrigZSaved = true;
                    }

                    // Moves popups in front of the speech: with GetMinZ() at -50, the popups
                    // parent goes to z -60.
                    tmpvector3.z = speechPlayerMission.GetMinZ() - 10;
                    popupsParentTransform.localPosition = tmpvector3;
                }
			}
			break;
			
			case EventManager.EventName.PopupClosed:
			{
				// Currency buttons come back only when the last popup has closed.
				if(InstanceManager.PopupManager.GetPopupsCount() == 0 && topUI != null)
				{
					topUI.SetCurrencyButtonsVisible(true);
				}
					
				if(tutorialArrowIsActive)
				{
					SetTutorialArrowIsVisible(true);
				}

				if(tutorialFingerIsActive)
				{
					SetFingerIsVisible(true);
				}

				InstanceManager.PopupManager.SortPopupsByDepth();
				UpdateSpeechDepth();

				// Si es una speech mission y nos han cerrado un popup durante la speech le volvemos a poner la Z correspondiente a la speech para que se mueva cuando corresponda.
                if ((InstanceManager.PopupManager.GetPopupsCount() <= 0) && (speechPlayerMission != null) && IsASpeechMissionBeingPlayed() && (popupsParentTransform != null))
                {
                    // Restores the Z only once the last popup closes, and clears the saved flag so
                    // the next speech popup stores a fresh value.
                    Vector3 tmpvector = popupsParentTransform.localPosition;
                    tmpvector.z = popupsParentOrigZ;
                    popupsParentTransform.localPosition = tmpvector;
                    popupsParentOrigZSaved = false;
                }
			}
			break;
			
			case EventManager.EventName.UIShowBlurFrom3DCurtain:
				ShowBlurFrom3DCurtain();
				break;
				
			case EventManager.EventName.UIHideBlurFrom3DCurtain:
				// Hiding either blur curtain puts the currencies back at their original depth,
				// undoing the raise made by DoPlaySpeechMission.
				HideBlurFrom3DCurtain();

				if(topUI != null)
				{
					topUI.SetCurrencyDepth(originalTopUIDepth);
				}

				break;

			case EventManager.EventName.UIShowBlurFadeCurtain:
				ShowBlurFadeCurtain();
				break;
				
			case EventManager.EventName.UIHideBlurFadeCurtain:
				HideBlurFadeCurtain();
				
				if(topUI != null)
				{
					topUI.SetCurrencyDepth(originalTopUIDepth);
				}
				
				break;
				
			case EventManager.EventName.UIFadeEvent:
			{
				UIFadeEvent ev = _ev as UIFadeEvent;
				if(ev!=null)
				{
					OnCustomFadeEvent(ev);
				}
			}
			break;
			
			// Builds one message popup for the error. Closing it runs NetErrorClosed, which
			// schedules a reload. Title and text use temporary strings from slots 0 and 1, and
			// every branch hides the close button.
			case EventManager.EventName.NetError:
				NetError ev2 = _ev as NetError;
				if(ev2 != null)
				{
					PopupMessage popupMessage = InstanceManager.PopupFactory.GetPopupMessage();
					popupMessage.onClosed += NetErrorClosed;

					SSString title = SSString.GetSSStringTemp(0);
					SSString text = SSString.GetSSStringTemp(1);
					title.Text = "NetError";
					text.Text = ev2.error_msg;

					Debug.Log("NetError msg:" + ev2.error_msg );

					// Out-of-sync errors get a localized title and body chosen by response code;
					// every case adds a center button.
					if(ev2.isOutOfSync)
					{
						switch(ev2.response_code)
						{
						case 1337: //Banned user
							popupMessage.closeButton.SetActive(false);
							title.Text = Localization.Get("TID_POPUP_WARNING_BANNED_NAME");
							text.Text = Localization.Get("TID_POPUP_WARNING_BANNED_DESC");
							SSString centerButtonText = new SSString();
							centerButtonText.Tid = Localization.Get("TID_UI_SUPPORT");
							popupMessage.EnableCenterButton(centerButtonText);
							popupMessage.onResponseYes += OpenCustomerSupport;
							break;
						case 60: //player logged in another device
						case 61:
							popupMessage.closeButton.SetActive(false);
							title.Text = Localization.Get("TID_POPUP_WARNING_ACCOUNT_OPEN_IN_OTHER_DEVICE_TITLE");
							text.Text = Localization.Get("TID_POPUP_WARNING_ACCOUNT_OPEN_IN_OTHER_DEVICE_BODY");
							SSString reloadText = new SSString();
							reloadText.Tid = Localization.Get("TID_BUTTON_RELOAD");
							popupMessage.EnableCenterButton(reloadText);
							break;
						case 90: //Rules version changed. Player needs to reload.
							popupMessage.closeButton.SetActive(false);
							title.Text = Localization.Get("TID_POPUP_WARNING_LOAD_NEW_RULES_NAME");
							text.Text = Localization.Get("TID_POPUP_WARNING_LOAD_NEW_RULES_DESC");
							SSString centerButtonReload = new SSString();
							centerButtonReload.Tid = Localization.Get("TID_BUTTON_RELOAD");
							popupMessage.EnableCenterButton(centerButtonReload);
							break;
						default:
							popupMessage.closeButton.SetActive(false);
							title.Text = Localization.Get("TID_POPUP_WARNING_OOS_GENERAL_NAME");

							// With verbose debug on, the raw error message from above stays as the
							// text; otherwise the localized body carries "[code:uid]".
							if(!InstanceManager.Config.UseDebugVerbose())
							{
								text.Text = Localization.Get("TID_POPUP_WARNING_OOS_GENERAL_DESC", "[" + ev2.response_code + ":" + InstanceManager.RequestNetwork.uid + "]");
							}
							SSString centerButtonText2 = new SSString();
							centerButtonText2.Tid = Localization.Get("TID_BUTTON_RELOAD");
							popupMessage.EnableCenterButton(centerButtonText2);							
							break;
						}

						popupMessage.SetupMessage(title, text);
					}
					else if(ev2.response_code == 426)
					{
						popupMessage.closeButton.SetActive(false);
						popupMessage.title.gameObject.SetActive(false);
						text.Text = Localization.Get("TID_NOTIFICATION_NEW_VERSION");

						string iapReward = RulesManager.Instance.settings.Get("updateVersionReward");
						popupMessage.onResponseYes += OpenAppStore;
						SSString textOk = new SSString();
						textOk.Tid = Localization.Get("TID_BUTTON_UPDATE_TO_NEW_VERSION");
						popupMessage.SetupNewVersionMessage(text, iapReward, textOk);
					}
					//Error seen when trying to hack customizer vars.
					else if(ev2.response_code == -1001)
					{
						popupMessage.closeButton.SetActive(false);
						title.Text = "Customizer validation error";
						text.Text = ev2.error_msg;
						SSString centerButtonText = new SSString();
						centerButtonText.Tid = Localization.Get("TID_GENERAL_ACCEPT");
						popupMessage.EnableCenterButton(centerButtonText);
						
						popupMessage.SetupMessage(title, text);
					}
					else
					{
						// Any other code is treated as lost connection, with "[code:uid]" appended
						// to the body, e.g. "... [503:<uid>]".
						popupMessage.closeButton.SetActive(false);
						title.Text = Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_NAME");
						text.Text = Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_DESC") + " [" + ev2.response_code + ":" + InstanceManager.RequestNetwork.uid + "]";
						SSString centerButtonText = new SSString();
						centerButtonText.Tid = Localization.Get("TID_GENERAL_ACCEPT");
						popupMessage.EnableCenterButton(centerButtonText);
						
						popupMessage.SetupMessage(title, text);
					}
					
					// Error popups draw above everything, and cameras named Over2D stay off until
					// NetErrorClosed turns them back on.
					popupMessage.ShowOnTheTopOfEverything = true;
					SwitchCameras(false);
					InstanceManager.PopupManager.EnqueuePopup(popupMessage);
				}
				break;

			case EventManager.EventName.PvPBattleDisabled:
				ShowPvPDisabled();
				break;
			case EventManager.EventName.PvPCannotConnect:
				ShowCannotConnectToPvPServer();
				break;
				
			// End of a speech sequence: the touch controller is re-enabled and the speech state
			// reset, so the next PlaySpeechMission dispatches SpeechMissionStarted again.
			case EventManager.EventName.SpeechExitSequenceDone:
				SetSceneTouchControllerIsEnabled(true);
				isSpeechPlayerMissionPlayed = false;
				popupsOpenWhenOpeningSpeech = 0;
				break;
			
			case EventManager.EventName.UIRegisterCamera:
			case EventManager.EventName.UIUnregisterCamera:
				// Register and unregister share one payload type; its own type field chooses the
				// action.
				UICameraEvent ev5 = _ev as UICameraEvent;
				if(ev5 != null)
				{
					if(ev5.type == EventManager.EventName.UIRegisterCamera)
					{
						RegisterUICamera(ev5.UICamera);
					}
					else
					{
						UnregisterUICamera(ev5.UICamera);
					}
				}
				break;
		}
	}
	

	
	/// <summary>
	/// Queues a message popup with fixed title and body text ids; ShowCannotConnectToPvPServer and
	/// ShowPvPMatchLost differ only in those ids.
	/// </summary>
	public void ShowPvPDisabled()
	{
		PopupMessage popupMessage = InstanceManager.PopupFactory.GetPopupMessage();
		
		SSString textTitle = SSString.GetSSStringTemp(0);
		SSString textBody = SSString.GetSSStringTemp(1);
		
		textTitle.Tid = "TID_PVP_SERVER_MAINTENANCE_TITLE";
		textBody.Tid = "TID_PVP_SERVER_MAINTENANCE_BODY";
		
		popupMessage.SetupMessage(textTitle, textBody);
		
		InstanceManager.PopupManager.EnqueuePopup(popupMessage);
	} 
	
	public void ShowCannotConnectToPvPServer()
	{
		PopupMessage popupMessage = InstanceManager.PopupFactory.GetPopupMessage();
		
		SSString textTitle = SSString.GetSSStringTemp(0);
		SSString textBody = SSString.GetSSStringTemp(1);
		
		textTitle.Tid = "TID_PVP_NO_CONNECTION_TITLE";
		textBody.Tid = "TID_PVP_NO_CONNECTION_BODY";
		
		popupMessage.SetupMessage(textTitle, textBody);
		
		InstanceManager.PopupManager.EnqueuePopup(popupMessage);
	}
	
	public void ShowPvPMatchLost()
	{
		PopupMessage popupMessage = InstanceManager.PopupFactory.GetPopupMessage();
		
		SSString textTitle = SSString.GetSSStringTemp(0);
		SSString textBody = SSString.GetSSStringTemp(1);
		
		textTitle.Tid = "TID_PVP_WARNING_MATCH_LOST_TITLE";
		textBody.Tid = "TID_PVP_WARNING_MATCH_LOST_BODY";
		
		popupMessage.SetupMessage(textTitle, textBody);
		
		InstanceManager.PopupManager.EnqueuePopup(popupMessage);
	}
	
	/// <summary>
	/// Removes the handlers added for the network-error popup, schedules the reload for the next
	/// Update and restores the cameras switched off when the popup was queued.
	/// </summary>
	private void NetErrorClosed(Popup p)
	{
		PopupMessage ev = p as PopupMessage;
		ev.onClosed -= NetErrorClosed;
		ev.onResponseYes -= OpenAppStore;

		needsToReload = true;
		SwitchCameras(true);
	}
	
	public void OpenAppStore()
	{
		Application.OpenURL(InstanceManager.Config.GetPlatformStoreUrl());
	}
	
	public void OpenCustomerSupport()
	{
		Application.OpenURL("http://support.example");
	}

	/// <summary>
	/// false switches off every camera whose name contains "Over2D" and remembers it; true switches
	/// the remembered ones back on, skipping destroyed ones, and empties the list.
	/// </summary>
	public void SwitchCameras(bool value)
	{
		if(disabledCams == null)
		{
			disabledCams = new List<Camera>();
		}
		
		if(!value)
		{
			Camera[] camsInScreen = GameObject.FindObjectsOfType<Camera>();
			
			foreach(Camera go in camsInScreen)
			{
				if(go.name.Contains("Over2D"))
				{
					go.gameObject.SetActive(false);
					disabledCams.Add(go);
				}
			}
		}
		else
		{
			foreach(Camera go in disabledCams)
			{
				if(go != null)
				{
					go.gameObject.SetActive(true);
				}
			}
			
			disabledCams.Clear();
		}
	}
	
	/// <summary>
	/// Only one waiting popup is requested while the field holds one; a null from the factory
	/// leaves nothing queued.
	/// </summary>
	public void OpenWaitingPopup()
	{
		if(waitingPopup == null)
		{
			waitingPopup = InstanceManager.PopupFactory.GetWaitingPopup();
			if(waitingPopup != null)
			{
				InstanceManager.PopupManager.EnqueuePopup(waitingPopup);
			}
		}
	}
	
	/// <summary>
	/// Besides closing the waiting popup, this calls the shop's purchase-finished callback with
	/// null when one is set.
	/// </summary>
	public void CloseWaitingPopup()
	{
		if(waitingPopup != null)
		{
			waitingPopup.Close(false);
		}

		if(InstanceManager.ShopManager.OnFinishBuyProcess != null)
		{
			InstanceManager.ShopManager.OnFinishBuyProcess(null);
		}
	}
#endregion

#region BLUR_FROM_3D
	public void ClearBlurFrom3DCurtain()
	{
		if(blurFrom3DCurtain != null)
		{
			blurFrom3DCurtain.Clear();
		}
	}
	private void ShowBlurFrom3DCurtain()
	{
		if(blurFrom3DCurtain != null)
		{
			blurFrom3DCurtain.Show();
		}
	}
	private void HideBlurFrom3DCurtain()
	{
		if(blurFrom3DCurtain != null)
		{
			blurFrom3DCurtain.Hide();
		}
	}

	public bool BlurFrom3DCurtainIsOn { get { return blurFrom3DCurtain!=null? blurFrom3DCurtain.IsOn : false; } }
#endregion

#region BLUR_FADE
	private void ShowBlurFadeCurtain()
	{
		if(blurFadeCurtain != null)
		{
			NGUITools.SetActiveSelf(blurFadeCurtain, true);
		}
	}
	private void HideBlurFadeCurtain()
	{
		if(blurFadeCurtain != null)
		{
			NGUITools.SetActiveSelf(blurFadeCurtain, false);
		}
	}
#endregion

#region FADE
	/// <summary>
	/// Seconds used for the screen fade that StartOut events trigger.
	/// </summary>
	public float fadeDuration = 0.5f;

	private void ClearFade()
	{
		fadeEvent = null;
	}
	
	/// <summary>
	/// The event is kept for OnEndFadeOut. Only StartOut acts here; a FinishOut event coming back
	/// from OnEndFadeOut is stored and then cleared. Input is disabled before the fade starts.
	/// </summary>
	private void OnCustomFadeEvent(UIFadeEvent _fadeEvent)
	{
		fadeEvent = _fadeEvent;
		
		switch(fadeEvent.action)
		{
			case UIFadeEvent.EAction.StartOut:
			{
				if(fadeController != null)
				{
					DisableAllInputs();
					fadeController.StartFadeOut(OnEndFadeOut, fadeEvent.showLoading, fadeDuration);
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Runs when the fade-out ends. The scene change comes before FinishOut is dispatched, and the
	/// field is cleared after the dispatch, because the dispatch passes back through
	/// OnCustomFadeEvent and stores the event again.
	/// </summary>
	private void OnEndFadeOut()
	{
		if(fadeEvent != null)
		{
			if(forceFlowGoToScene)
			{
				//hack. dispatcher is forced to be us and goes to scene
				fadeEvent.dispatcher = this;
			}

			// Only fades this controller started, or a forced one, change the scene; fades started
			// by others just finish.
			if(fadeEvent.dispatcher == this)
			{
				FlowGoToScene();
			}
			
			fadeEvent.action = UIFadeEvent.EAction.FinishOut;
			EventManager.Instance.DispatchEvent(fadeEvent);
			ClearFade();
		}
	}

	/// <summary>
	/// Stops the main fade from opening with a fade-in.
	/// </summary>
	public void ShowFadeStill(){
		if(fadeController != null){
			fadeController.NeedsToStartWithFadeIn = false;
		}
	}

	public void HideFade() {
		if(fadeController != null){
			fadeController.Hide();
		}
	}

#endregion

#region FLOW
	/// <summary>
	/// Resets flow to idle, with no scene and no pending work; the hangar flag goes back to its
	/// default, true.
	/// </summary>
	private void ClearFlow()
	{
		ClearFlowTask();
		flowTaskIsEnabled = false;
		flowCurrentScene = FlowManager.EScene.None;
		needsToCalculateNextFlowTask = false;
		forceFlowGoToScene = false;
		flowSceneToInHangar = true;
	}
	
	/// <summary>
	/// The task goes back to the TaskManager pool; without a TaskManager the field is kept.
	/// </summary>
	private void ClearFlowTask()
	{
		if( flowTask != null )
		{
			if(InstanceManager.TaskManager != null)
			{
				InstanceManager.TaskManager.ReturnTask(flowTask);
				flowTask = null;
			}
		}	
	}
	
	/// <summary>
	/// Only records the scene and completion callback; nothing runs until
	/// SetFlowTaskIsEnabled(true).
	/// </summary>
	public void SetupFlowTask(FlowManager.EScene _scene, EventDelegate.Callback _onFlowTasksDone = null)
	{
		flowCurrentScene = _scene;
		onFlowTasksDone = _onFlowTasksDone;
	}
	
	public void SetFlowTaskIsEnabled(bool _value)
	{
		// Once the scene is being left (FlowStartGoingToScene) they stay stopped, whoever asks.
		flowTaskIsEnabled = _value && flowSceneTo == FlowManager.EScene.None;
		
		// With a task in hand it resumes that one (Perform is skipped if it is already running);
		// otherwise it fetches the next task for the scene at once.
		if(flowTaskIsEnabled)
		{
			if(flowTask != null)
			{
				PerformCurrentFlowTask();
			}		
			else
			{
				needsToCalculateNextFlowTask = true;
				CalculateNextFlowTaskToPerform();
			}
		}
	}
	
	public bool GetFlowTaskIsEnabled() { return flowTaskIsEnabled; }

	/// <summary>
	/// Has a side effect: with no current task it fetches the next one from FlowManager and caches
	/// it, so a later enable performs that same task.
	/// </summary>
	public bool IsThereFlowTasksPending()
	{
		bool isThereFlowTasksPending = flowTask != null;
		if(!isThereFlowTasksPending)
		{
			flowTask = InstanceManager.FlowManager.GetCurrentFlowTask(flowCurrentScene);
			if(flowTask != null)
			{
				isThereFlowTasksPending = true;
			}
		}

		return isThereFlowTasksPending;
	}
	
	public Task GetFlowTaskPending()
	{
		Task task = null;
		
		if(IsThereFlowTasksPending())
		{
			task = flowTask;
		}
		
		return task; 
	}
	
	/// <summary>
	/// Returns the previous task to the pool before fetching the next, and performs it or fires the
	/// completion callback when none is left.
	/// </summary>
	private void CalculateNextFlowTaskToPerform()
	{
		if(flowTaskIsEnabled && needsToCalculateNextFlowTask)
		{
			needsToCalculateNextFlowTask = false;
			ClearFlowTask();
			
			flowTask = InstanceManager.FlowManager.GetCurrentFlowTask(flowCurrentScene);
			PerformCurrentFlowTask();
		}
	}
	
	/// <summary>
	/// An empty queue fires onFlowTasksDone once and clears it, so a repeated call does not fire it
	/// again.
	/// </summary>
	private void PerformCurrentFlowTask()
	{
		if(flowTask != null)
		{
			if(!flowTask.IsPerforming)
			{
				flowTask.Perform(OnFlowTaskDone);
			}
		}
		else
		{
			if(onFlowTasksDone != null)
			{
				onFlowTasksDone();
				onFlowTasksDone = null;
			}
		}
	}
	
	/// <summary>
	/// Only asks for the next task while flow is still enabled; a transition started in between
	/// leaves it stopped.
	/// </summary>
	private void OnFlowTaskDone()
	{
		ClearFlowTask();
		
		if(flowTaskIsEnabled)
		{
			needsToCalculateNextFlowTask = true;
		}
	}
#endregion

#region FLOW_GO_TO_SCENE
	private void ClearFlowGoToScene()
	{
		flowSceneTo = FlowManager.EScene.None;
	}
	
	/// <summary>
	/// Needs a fade controller; without one only the target is recorded and no fade or scene change
	/// happens. A fade-out already playing is reused through forceFlowGoToScene; otherwise a
	/// StartOut event naming this controller is dispatched, with the loading display off only for
	/// OutOfSyncScene.
	/// </summary>
	public void FlowStartGoingToScene(FlowManager.EScene _flowSceneTo, bool _needsToWrapDotsInLoading = true)
	{
		flowSceneTo = _flowSceneTo;
		if(fadeController != null)
		{
			if(flowSceneTo == FlowManager.EScene.City)
			{
				// City defaults to the hangar view; FlowStartGoingToCity overrides this right
				// after the call returns.
				flowSceneToInHangar = true;
			}
			
			if(fadeController.IsPlayingFadeOut())
			{
				forceFlowGoToScene = true;
			}
			else
			{
				UIFadeEvent fadeEvent = GetUIFadeEvent();
				fadeEvent.SetupStartOut(this, (_flowSceneTo != FlowManager.EScene.OutOfSyncScene));
				
				EventManager.Instance.DispatchEvent(fadeEvent);
			}
			
			// Flow tasks stop here and cannot be re-enabled until ClearFlowGoToScene resets the
			// target.
			SetFlowTaskIsEnabled(false);
		}
	}
	
	public void FlowStartGoingToCity(bool _startInHangarView, bool _needsToWrapDotsInLoading = true)
	{
		FlowStartGoingToScene(FlowManager.EScene.City, _needsToWrapDotsInLoading);
		flowSceneToInHangar = _startInHangarView;
	}
	
	/// <summary>
	/// Scenes without a case are cleared without any navigation.
	/// </summary>
	private void FlowGoToScene()
	{
		if(flowSceneTo != FlowManager.EScene.None)
		{
			FlowManager flowManager = InstanceManager.FlowManager;
			switch(flowSceneTo)
			{
				case FlowManager.EScene.Tavern:
					flowManager.GoToCurrentTavern();
					break;
					
				case FlowManager.EScene.City:
					flowManager.GoToCurrentCity(flowSceneToInHangar);
					break;
					
				case FlowManager.EScene.WorldMapAndNavigation:
					flowManager.GoToWorldMapAndNavigation();
					break;
					
				case FlowManager.EScene.PvPLoading:
					flowManager.GoToPvPLoading();
					break;
					
				case FlowManager.EScene.PvPBattle:
					flowManager.GoToPvPBattle();
					break;
					
				case FlowManager.EScene.OutOfSyncScene:
					flowManager.GoToOutOfSyncScene();
					break;
			}

			ClearFlowGoToScene();
		}
	}
#endregion

#region SPEECH
	private void ClearSpeechMission()
	{
		speechTask = null;
		onPlaySequenceDone = null;
	}

	/// <summary>
	/// Delay before the first speech; PlaySpeechMission zeroes it after using it, so later speeches
	/// start at once.
	/// </summary>
	[HideInInspector] public float delayBeforeSpeech = 2.0f;

	/// <summary>
	/// The speech goes one above the top popup, or one above the 3D blur curtain while that is on;
	/// e.g. last popup depth 20 gives 21.
	/// </summary>
	private void UpdateSpeechDepth()
	{
		int newSpeechDepth = InstanceManager.PopupManager.GetLastPopupDepth();

        if(blurFrom3DCurtain != null && blurFrom3DCurtain.IsOn)
		{
			newSpeechDepth = blurFrom3DCurtain.Depth;
		}

        SetSpeechDepth(newSpeechDepth + 1);
	}

    private void SetSpeechDepth(int depth)
    {
        if (speechPlayerMission != null)
        {
            UIPanel speechPanel = speechPlayerMissionRoot.GetComponent<UIPanel>();
            if (speechPanel != null)
            {
                speechPanel.depth = depth;
            }
        }
    }
	
	/// <summary>
	/// SpeechMissionStarted is dispatched only for the first speech of a run, until
	/// SpeechExitSequenceDone resets the flag. With a delay pending, input is disabled and
	/// DoPlaySpeechMission runs later and enables it again.
	/// </summary>
	public void PlaySpeechMission(SpeechTask _speechTask, SpeechPlayer.OnPlaySequenceDone _onPlaySequenceDone = null)
	{
		ClearSpeechMission();
		SetSceneTouchControllerIsEnabled(false);
		
		if(!isSpeechPlayerMissionPlayed)
		{
			isSpeechPlayerMissionPlayed = true;
			EventManager.Instance.DispatchEvent(EventManager.EventName.SpeechMissionStarted);
		}
		
		speechTask = _speechTask;
		onPlaySequenceDone = _onPlaySequenceDone;
		
		if(delayBeforeSpeech > 0.0f)
		{
			DisableAllInputs();
			// Invoke reads the delay before the next line zeroes it.
			Invoke("DoPlaySpeechMission", delayBeforeSpeech);
			delayBeforeSpeech = 0.0f;
		}
		else
		{
			DoPlaySpeechMission();
		}
	}

	public bool IsASpeechMissionBeingPlayed()
	{
		return isSpeechPlayerMissionPlayed;
	}
	
	private void OnSpeechPlayerMissionBack()
	{
		if(speechPlayerMission != null)
		{
			speechPlayerMission.OnBack();
		}
	}
	/// <summary>
	/// Does nothing once the task has been cleared. The chosen curtain's panel goes one above the
	/// last popup, and speech plus currencies one above that: last popup depth 10 gives curtain 11
	/// and speech 12; with no curtain the speech gets 11.
	/// </summary>
	private void DoPlaySpeechMission()
	{
		if(speechTask != null)
		{
			EnableAllInputs();
			GameObject curtain = null;
			switch(speechTask.CurtainType)
			{
				case SpeechPlayerMission.ECurtainType.BlurFrom3D:
					if(blurFrom3DCurtain != null)
					{
						curtain = blurFrom3DCurtain.gameObject;
					}
					break;
						
				case SpeechPlayerMission.ECurtainType.BlurFade:
					if(blurFadeCurtain != null)
					{
						curtain = blurFadeCurtain;
					}
					break;
			}
			
			int depth = InstanceManager.PopupManager.GetLastPopupDepth() + 1;
			if(curtain != null)
			{
				UIPanel curtainPanel = curtain.GetComponentInParent<UIPanel>();
				if(curtainPanel != null)
				{
					curtainPanel.depth = InstanceManager.PopupManager.GetLastPopupDepth() + 1;
					depth = curtainPanel.depth + 1;
				}
			}
			
			if(topUI != null)
			{
				topUI.SetCurrencyDepth(depth);
			}
			
			speechPlayerMission.Play(speechTask, onPlaySequenceDone, -500, depth);
			// Recorded after Play so back handling can tell popups opened later from those already
			// open.
			popupsOpenWhenOpeningSpeech = InstanceManager.PopupManager.GetPopupsCount();
			
			// Clearing the task makes a second delayed call do nothing.
			ClearSpeechMission();
		}
	}
	
	public void ResetDelayBeforeSpeech()
	{
		delayBeforeSpeech = 0;
	}

	/// <summary>
	/// Changes only the z of the speech root's local position.
	/// </summary>
	public void SetPlayerMissionRootZ(float _value)
	{
		Transform speechPlayerRootTranform = speechPlayerMissionRoot.transform;
		if(speechPlayerRootTranform != null)
		{
			Vector3 localPosition = speechPlayerRootTranform.localPosition;
			localPosition.z = _value;
			speechPlayerRootTranform.localPosition = localPosition;
		}
	}
#endregion

#region SPEECH_BATTLE_FEEDBACK
	/// <summary>
	/// Returns the pooled string used for battle-feedback text.
	/// </summary>
	private void ClearSpeechBattleFeedback()
	{
		if(speechSSString != null)
		{
			SSString.ReturnSSString(speechSSString);
			speechSSString = null;
		}
	}
	
	/// <summary>
	/// The text and tid variants share one pooled string, so each call overwrites what the previous
	/// call set.
	/// </summary>
	public void PlaySpeechBattleFeedbackText(string _text, float _timeShowingText = -1, SpeechPlayer.OnPlaySequenceDone _onPlaySequenceDone = null)
	{
		if(speechSSString == null)
		{
			speechSSString = SSString.GetSSString();
		}
		
		speechSSString.Text = _text;
		PlaySpeechBattleFeedback(speechSSString, _timeShowingText, _onPlaySequenceDone);
	}
	
	public void PlaySpeechBattleFeedbackTid(string _tid, float _timeShowingText = -1, SpeechPlayer.OnPlaySequenceDone _onPlaySequenceDone = null)
	{
		if(speechSSString == null)
		{
			speechSSString = SSString.GetSSString();
		}
		
		speechSSString.Tid = _tid;
		PlaySpeechBattleFeedback(speechSSString, _timeShowingText, _onPlaySequenceDone);
	}
	
	public void PlaySpeechBattleFeedback(SSString _text, float _timeShowingText = -1, SpeechPlayer.OnPlaySequenceDone _onPlaySequenceDone = null)
	{
		if(speechPlayerBattleFeedback != null)
		{
			speechPlayerBattleFeedback.Play(_text, _timeShowingText, _onPlaySequenceDone);
		}
	}
	
	public void ExitSpeechBattleFeedback()
	{
		if(speechPlayerBattleFeedback != null)
		{
			speechPlayerBattleFeedback.Exit();
		}
	}
#endregion

#region INPUT
	private bool allInputsEnabled = true;

	/// <summary>
	/// The touch controller goes back to the state captured by the last DisableAllInputs, not
	/// simply on.
	/// </summary>
	public void EnableAllInputs()
	{
		if(uiCameras != null)
		{
			int uiCamerasCount = uiCameras.Count;
			for(int i=0;i<uiCamerasCount;i++)
			{
				uiCameras[i].EnableAllInput();
			}
		}
		
		allInputsEnabled = true;
		SetSceneTouchControllerIsEnabled(sceneTouchControllerWasEnabled);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UIEnableAllInput);
	}
	
	/// <summary>
	/// The touch-controller state is captured before it is switched off, then UIDisableAllInput is
	/// broadcast.
	/// </summary>
	public void DisableAllInputs()
	{
		if(uiCameras != null)
		{
			int uiCamerasCount = uiCameras.Count;
			for(int i=0;i<uiCamerasCount;i++)
			{
				uiCameras[i].DisableAllInput();
			}
		}
		
		allInputsEnabled = false;
		sceneTouchControllerWasEnabled = IsSceneTouchControllerEnabled();
		SetSceneTouchControllerIsEnabled(false);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UIDisableAllInput);
	}
	
	public bool AreAllInputsEnabled { get { return allInputsEnabled; } }
#endregion
	
#region TUTORIAL
	/// <summary>
	/// Created from the prefab on first access, parented to this controller at unit scale; null
	/// when there is no prefab.
	/// </summary>
	private GameObject TutorialArrow
	{
		get
		{
			if(tutorialArrow == null && tutorialArrowPrefab != null)
			{
				tutorialArrow = Instantiate(tutorialArrowPrefab) as GameObject;
				tutorialArrow.transform.parent = transform;
				tutorialArrow.transform.localScale = Vector3.one;
			}
			
			return tutorialArrow;
		}
	}
	
	/// <summary>
	/// -1 ties the arrow to the current popup count.
	/// </summary>
	public void ShowTutorialArrow(int _popupsOpen = -1)
	{
		if(_popupsOpen == -1)
		{
			tutorialArrowPopupsOpen = InstanceManager.PopupManager.popupCount;
		}
		else
		{
			tutorialArrowPopupsOpen = _popupsOpen;
		}
		
		SetTutorialArrowIsActive(true);
		SetTutorialArrowIsVisible(true);
	}
	
	public void HideTutorialArrow()
	{
		SetTutorialArrowIsActive(false);
		SetTutorialArrowIsVisible(false);
	}
	
	public bool TutorialArrowIsActive { get { return tutorialArrowIsActive; } }
	public bool TutorialArrowIsVisible { get { return TutorialArrow != null? TutorialArrow.activeSelf : false; } }
	/// <summary>
	/// The flag only changes when an arrow exists, so with no prefab it stays false.
	/// </summary>
	private void SetTutorialArrowIsActive(bool _value)
	{
		if(TutorialArrow != null)
		{
			tutorialArrowIsActive = _value;
		}
	}
	/// <summary>
	/// Showing is refused unless the popup count matches the recorded one: an arrow shown with 0
	/// popups hides when one opens and shows again when the count is back to 0. Hiding always
	/// applies.
	/// </summary>
	private void SetTutorialArrowIsVisible(bool _value)
	{
		if(TutorialArrow != null)
		{
			if(_value && tutorialArrowPopupsOpen != InstanceManager.PopupManager.popupCount)
			{
				return;
			}
			
			NGUITools.SetActive(TutorialArrow, _value);
		}
	}
	
	public void SetTutorialArrowAtTransform(Transform _where, Transform _anchor)
	{
		if(TutorialArrow != null)
		{
			Follow3D follow3d = TutorialArrow.GetComponent<Follow3D>();
			if(follow3d != null)
			{
				follow3d.enabled = true;
				follow3d.follow = _where;
			}
			
			SetTutorialArrowAnchor(_anchor);
		}
	}
	
	/// <summary>
	/// Turns off 3D following so the position stays fixed; with _resetBounce false the rotation and
	/// bounce offset are kept.
	/// </summary>
	public void SetTutorialArrowAtWorldPosition(Vector3 _worldPos, Transform _anchor, bool _resetBounce = true)
	{
		if(TutorialArrow != null)
		{
			Follow3D follow3d = TutorialArrow.GetComponent<Follow3D>();
			if(follow3d != null)
			{
				follow3d.enabled = false;
			}
			
			TutorialArrow.transform.position = _worldPos;
			
			if(_resetBounce)
			{
				SetTutorialArrowAnchor(_anchor);
			}
		}
	}
	
	/// <summary>
	/// Copies the anchor's rotation and uses its local position as the bounce offset, flipping y
	/// when the anchor is turned about 180 degrees on z: local (0, 40) becomes (0, -40). No anchor
	/// means no rotation and zero offset.
	/// </summary>
	private void SetTutorialArrowAnchor(Transform _anchor)
	{
		if(_anchor != null)
		{
			TutorialArrow.transform.localRotation = _anchor.localRotation;
			Vector3 arrowScreenOffset = _anchor != null? _anchor.localPosition : Vector3.zero;
			if(Mathf.Abs(180 - Mathf.Abs(_anchor.localEulerAngles.z)) <= 0.1f)
			{
				arrowScreenOffset.y *= -1;
			}
			
			SetTutorialArrowScreenOffset(arrowScreenOffset);
		}
		else
		{
			TutorialArrow.transform.localRotation = Quaternion.identity;
			SetTutorialArrowScreenOffset(Vector3.zero);
		}
	}
	
	/// <summary>
	/// Sets the bounce range, places the tween object at the upper end, then resets the tween to
	/// its start.
	/// </summary>
	private void SetTutorialArrowScreenOffset(Vector3 _screenOffset)
	{
		if(TutorialArrow != null)
		{
			TweenPosition tweenPosition = TutorialArrow.GetComponentInChildren<TweenPosition>();
			if(tweenPosition != null)
			{
				Vector3 from = _screenOffset;
				Vector3 to = _screenOffset;
				to.y += TUTORIAL_MOVE_AMPLITUDE;
				
				tweenPosition.from = from;
				tweenPosition.to = to;
				tweenPosition.transform.localPosition = to;
				tweenPosition.ResetToBeginning();
			}
		}
	}

#region TUTORIAL_CURTAIN
	/// <summary>
	/// Sizes the highlight parent and the lock parent, and their box colliders, to the curtain
	/// widget; the lock starts hidden and the curtain starts off.
	/// </summary>
	private void TutorialAwake()
	{
		if(tutorialCurtain != null)
		{
			tutorialTexture = tutorialCurtain.GetComponent<UITexture>();
			
			UIWidget curtainWidget = tutorialCurtain.GetComponent<UIWidget>();
			if(curtainWidget != null)
			{
				if(tutorialHighlightedParent != null)
				{
					UIWidget tutorialHighlightedWidget = tutorialHighlightedParent.GetComponent<UIWidget>();
					if(tutorialHighlightedWidget != null)
					{
						tutorialHighlightedWidget.SetDimensions(curtainWidget.width, curtainWidget.height);
						BoxCollider collider = tutorialHighlightedParent.GetComponent<BoxCollider>();
						if(collider != null)
						{
							collider.center = new Vector3(0.0f, 0.0f, 1.0f);
							collider.size = new Vector3(curtainWidget.width, curtainWidget.height, 1.0f);
						}
					}
				}

				if(lockParent != null)
				{
					UIWidget lockWidget = lockParent.GetComponent<UIWidget>();
					if(lockWidget != null)
					{
						lockWidget.SetDimensions(curtainWidget.width, curtainWidget.height);
						lockWidget.autoResizeBoxCollider = false;
						BoxCollider collider = lockParent.GetComponent<BoxCollider>();
						if(collider != null)
						{
							collider.center = new Vector3(0.0f, 0.0f, 1.0f);
							collider.size = new Vector3(curtainWidget.width, curtainWidget.height, 1.0f);
						}
					}

					NGUITools.SetActiveSelf(lockParent, false);
				}
			}
			
			HideTutorialCurtain();
		}
	}
	
	/// <summary>
	/// Turns the curtain on with a zero-radius focus, so nothing is cut out.
	/// </summary>
	public void ShowTutorialCurtain()
	{
		if(tutorialCurtain != null)
		{
			NGUITools.SetActiveSelf(tutorialCurtain, true);
			isTutorialCurtainOn = true;
			
			ShowTutorialFocusInWorldPos(Vector3.zero, 0.0f, 0.0f, 0.0f, TUTORIAL_FOCUS_MAX_ALPHA);
		}
	}
	
	public void HideTutorialCurtain()
	{
		NGUITools.SetActiveSelf(tutorialCurtain, false);
		isTutorialCurtainOn = false;
		tutorialFocusNeedsToRender = false;
	}
	
	public bool IsTutorialCurtainOn	{ get { return isTutorialCurtainOn; } }
	
	/// <summary>
	/// Radii are divided by the UI-space screen width. With an open animation the scale starts at
	/// 10 and shrinks to 1 over _timeOpenAnim: 1.5 s gives a speed of 6 per second.
	/// </summary>
	public void ShowTutorialFocusInWorldPos(Vector3 _centerPos, float _radiusX, float _radiusY, float _timeOpenAnim = 0.0f, float _maxAlpha = TUTORIAL_FOCUS_MAX_ALPHA)
	{
		if(tutorialTexture != null)
		{
            UpdateTutorialFocusWorldPosition(_centerPos);

			tutorialFocusRadiusX = _radiusX / screenWidth;
			tutorialFocusRadiusY = _radiusY / screenWidth;
			tutorialFocusMaxAlpha = _maxAlpha;
			
			if(_timeOpenAnim > 0.0f)
			{
				tutorialFocusScale = 10.0f;
				tutorialFocusAnimSpeed = (tutorialFocusScale - 1.0f) / _timeOpenAnim;
			}
			else
			{
				tutorialFocusAnimSpeed = 0.0f;
				tutorialFocusScale = 1.0f;
			}
			
			PaintTutorialFocus();
		}
	}

    /// <summary>
    /// Converts the world point to screen pixels through the current UI camera, then to a fraction
    /// of UI-space size. With manualHeight equal to activeHeight, pixel y 540 on a 1080-high screen
    /// gives 0.5. Without a current camera nothing changes.
    /// </summary>
    public void UpdateTutorialFocusWorldPosition(Vector3 _centerPos)
    {
        ScreenInit();

        if (UICamera.currentCamera != null)
        {
            Vector3 viewportPoint = UICamera.currentCamera.WorldToViewportPoint(_centerPos);
            Vector3 screenPoint = UICamera.currentCamera.ViewportToScreenPoint(viewportPoint);
            tutorialFocusCenterX = screenPoint.x * screenMultiplier / screenWidth;
            tutorialFocusCenterY = screenPoint.y * screenMultiplier / screenHeight;
            tutorialFocusCenterX = screenPoint.x * screenMultiplier / screenWidth;
            tutorialFocusCenterY = screenPoint.y * screenMultiplier / screenHeight;
            tutorialFocusNeedsToRender = true;
        }
    }
	
	public void RefreshTutorialFocus()
	{
		tutorialFocusNeedsToRender = true;
	}
	
	/// <summary>
	/// Shrinks the open-animation scale until it clamps at 1, then repaints whenever something
	/// changed.
	/// </summary>
	private void TutorialFocusUpdate()
	{
		if(tutorialFocusAnimSpeed > 0.0f)
		{
			tutorialFocusScale -= tutorialFocusAnimSpeed * Time.deltaTime;
			if(tutorialFocusScale < 1.0f)
			{
				tutorialFocusScale = 1.0f;
				tutorialFocusAnimSpeed = 0.0f;
			}
			
			tutorialFocusNeedsToRender = true;
		}
		
		PaintTutorialFocus();
	}
	
	/// <summary>
	/// The material is taken from the texture's draw call once one exists; until then the curtain's
	/// parent is scaled to zero so it stays invisible, and the render flag stays set so the next
	/// frame tries again.
	/// </summary>
	private void PaintTutorialFocus()
	{
		if(tutorialFocusNeedsToRender)
		{
			//Init mat stuff
			if(tutorialCurtainMaterial == null)
			{
				if(tutorialTexture.drawCall != null)
				{
					tutorialCurtainMaterial = tutorialTexture.drawCall.dynamicMaterial;
				}
				
				if(tutorialCurtainMaterial == null)
				{
					tutorialCurtain.transform.parent.localScale = Vector3.zero;
				}
				else
				{
					tutorialCurtain.transform.parent.localScale = Vector3.one;
				}
			}
			
			if(tutorialCurtainMaterial != null)
			{
				tutorialCurtainMaterial.SetFloat("_CenterX", tutorialFocusCenterX);
				tutorialCurtainMaterial.SetFloat("_CenterY", tutorialFocusCenterY);
				tutorialCurtainMaterial.SetFloat("_RadiusX", tutorialFocusRadiusX * tutorialFocusScale);
				tutorialCurtainMaterial.SetFloat("_RadiusY", tutorialFocusRadiusY * tutorialFocusScale);
				tutorialCurtainMaterial.SetFloat("_MaxAlpha", tutorialFocusMaxAlpha);
				
				tutorialFocusNeedsToRender = false;
			}
		}
	}

	/// <summary>
	/// The highlight clipboard is created on first use and bound to the highlight parent; null
	/// objects are ignored.
	/// </summary>
	public void TutorialHighlightGameObject(GameObject _value)
	{
		if(_value == null || tutorialHighlightedParent == null)
		{
			return;
		}
		
		if(gosHighlighted == null)
		{
			gosHighlighted = new ClipboardGOs();
			gosHighlighted.Setup(tutorialHighlightedParent);
		}
		
		gosHighlighted.AddGO(_value);
	}

	public void TutorialUnhighlightGameObject(GameObject _value)
	{
		if(gosHighlighted != null)
		{
			gosHighlighted.RemoveGO(_value);
		}
	}
	
	public void TutorialUnhighlightAllGameObjects()
	{
		if(gosHighlighted != null)
		{
			gosHighlighted.RemoveAllGOs();
		}
	}
#endregion

#region TUTORIAL_LOCK
	public void LockUI()
	{		
		if(lockParent != null)
		{
			NGUITools.SetActiveSelf(lockParent, true);
		}
	}
	
	public void UnlockUI()
	{
		if(lockParent != null)
		{
			NGUITools.SetActiveSelf(lockParent, false);
		}
	}
	
	/// <summary>
	/// The unlock clipboard is created on first use and bound to the lock parent; unlocked objects
	/// go there.
	/// </summary>
	public void UnlockGO(GameObject _value, bool _markParentAsChanged = true)
	{
		if(unlockGOs == null)
		{
			unlockGOs = new ClipboardGOs();
			unlockGOs.Setup(lockParent);
		}
		
		unlockGOs.AddGO(_value, _markParentAsChanged);
	}
	
	public void UndoUnlockGO(GameObject _value)
	{
		if(unlockGOs != null)
		{
			unlockGOs.RemoveGO(_value);
		}
	}
	
	public void UndoUnlockAllGOs()
	{
		if(unlockGOs != null)
		{
			unlockGOs.RemoveAllGOs();
		}
	}
#endregion

#region TUTORIAL_FINGER
	/// <summary>
	/// Created from the prefab on first access, parented to this controller at unit scale.
	/// </summary>
	private GameObject Finger
	{
		get
		{
			if(finger == null && fingerPrefab != null)
			{
				finger = Instantiate(fingerPrefab) as GameObject;
				finger.transform.parent = transform;
				finger.transform.localScale = Vector3.one;
			}
			
			return finger;
		}
	}

	// Show/hide
	public void ShowFinger()
	{
		SetFingerIsActive(true);
		SetFingerIsVisible(true);
	}
	public void HideFinger()
	{
		SetFingerIsActive(false);
		SetFingerIsVisible(false);
	}
	
	/// <summary>
	/// The active flag lets PopupClosed bring the finger back after a popup hides it.
	/// </summary>
	private void SetFingerIsActive(bool _value)
	{
		GameObject go = Finger;
		if(go != null)
		{
			tutorialFingerIsActive = _value;
		}
	}
	
	private void SetFingerIsVisible(bool _value)
	{
		GameObject go = Finger;
		if(go != null)
		{
			NGUITools.SetActive(go, _value);
		}
	}
	
	// Position
	public void SetFingerFromCurrentPositionToWorldPosition(Vector3 _worldPosTo, float _duration)
	{
		GameObject go = Finger;
		if(go != null)
		{
			SetFingerAtWorldPositions(go.transform.position, _worldPosTo, UITweener.Style.Once, _duration);
		}
	}
	
	/// <summary>
	/// Turns off the transform tween so it doesn't fight the position tween. A duration of 0 means
	/// the prefab's own duration, captured the first time this runs.
	/// </summary>
	public void SetFingerAtWorldPositions(Vector3 _worldPosFrom, Vector3 _worldPosTo, UITweener.Style _style = UITweener.Style.PingPong, float _duration = 0.0f)
	{
		GameObject go = Finger;
		if(go != null)
		{
			//Deactivate tween transform
			TweenTransform tweenTransform = go.GetComponentInChildren<TweenTransform>();
			if(tweenTransform != null)
			{
				tweenTransform.enabled = false;
			}
			
			//Activate tween position
			TweenPosition tweenPosition = go.GetComponentInChildren<TweenPosition>();
			if(tweenPosition != null)
			{
				if(tweenPositionOrigDuration == 0.0f)
				{
					tweenPositionOrigDuration = tweenPosition.duration;
				}
				
				if(_duration == 0.0f)
				{
					_duration = tweenPositionOrigDuration;
				}
				
				tweenPosition.enabled = true;
				tweenPosition.worldSpace = true;
				tweenPosition.style = _style;
				tweenPosition.duration = _duration;
				
				Vector3 to = _worldPosTo;
				Vector3 from = _worldPosFrom;
				
				tweenPosition.from = from;
				tweenPosition.to = to;
				tweenPosition.ResetToBeginning();
			}
		}
	}
	
	/// <summary>
	/// Places the finger at _from and switches from the position tween to the transform tween,
	/// restarting it from factor 0 after _delay.
	/// </summary>
	public void SetFingerAtTransform(Transform _from, Transform _to, float _delay = 0.0f)
	{
		GameObject go = Finger;
		if(go != null)
		{
			go.transform.position = _from.position;
			
			//Deactivate tween position
			TweenPosition tweenPosition = go.GetComponentInChildren<TweenPosition>();
			if(tweenPosition != null)
			{
				tweenPosition.enabled = false;
			}
			
			//Activate tween transform
			TweenTransform tweenTransform = go.GetComponentInChildren<TweenTransform>();
			if(tweenTransform != null)
			{
				tweenTransform.enabled = true;
				tweenTransform.from = _from;
				tweenTransform.to = _to;
				tweenTransform.tweenFactor = 0.0f;
				tweenTransform.delay = _delay;
			}
		}
	}

	public TweenTransform GetFingerTweenTransform()
	{
		GameObject go = Finger;
		return go == null ? null : go.GetComponentInChildren<TweenTransform>();
	}

	// Fade
	public void StartFingerFade(EventDelegate.Callback _onDone, float _delay = 0.0f)
	{		
		TweenAlpha tweenAlpha = GetFingerTweenAlpha();
		if(tweenAlpha != null)
		{
			tweenAlpha.delay = _delay;
			
			if(_onDone != null)
			{
				EventDelegate.Add(tweenAlpha.onFinished, _onDone, true);
			}
			
			tweenAlpha.PlayForward();
		}
	}
	
	private TweenAlpha GetFingerTweenAlpha()
	{
		TweenAlpha tweenAlpha = null;
		GameObject go = Finger;
		if(go != null)
		{
			tweenAlpha = go.GetComponentInChildren<TweenAlpha>();
		}
		return tweenAlpha;
	}

	/// <summary>
	/// Disables the alpha tween and puts it back at its start so the next fade starts from the
	/// beginning.
	/// </summary>
	public void ResetFingerFade()
	{		
		TweenAlpha tweenAlpha = GetFingerTweenAlpha();
		if(tweenAlpha != null)
		{
			tweenAlpha.enabled = false;
			tweenAlpha.ResetToBeginning();
		}
	}
#endregion
#endregion
	
#region FAST_NOTIFICATIONS
	/// <summary>
	/// Notifications are parented to the given panel, or to this object when no panel is set.
	/// </summary>
	private void FastNotifications_Awake()
	{
		if(fastNotificationsPanel != null)
		{
			InstanceManager.FastNotificationsManager.Awake(fastNotificationPrefab, fastNotificationsPanel);
		}
		else
		{
			InstanceManager.FastNotificationsManager.Awake(fastNotificationPrefab, gameObject);
		}
	}
	
	private void FastNotifications_Update()
	{
		InstanceManager.FastNotificationsManager.Update();
	}
#endregion

#region SCREEN_SIZE
	private float screenMultiplier = 1.0f;

	/// <summary>
	/// Computed once, when a UIRoot is found. Example: activeHeight 1536 on a 1920x1080 screen
	/// gives a multiplier of 1.4222, width ceil(2730.67) = 2731 and height 1536. Without a UIRoot
	/// the sizes stay 0 and each call searches again.
	/// </summary>
	private void ScreenInit()
	{
		if(uiRoot == null)
		{
			uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
			if(uiRoot != null)
			{
				float multiplier = (float)uiRoot.activeHeight / Screen.height;
				screenWidth = Mathf.Ceil(Screen.width * multiplier);
				screenHeight = Mathf.Ceil(Screen.height * multiplier);
				screenMultiplier = (float)uiRoot.manualHeight / (float)Screen.height;
			}
		}
	}
	
	public float ScreenWidth 	{ get { ScreenInit(); return screenWidth; } }
	public float ScreenHeight	{ get { ScreenInit(); return screenHeight; } }	
#endregion
	
#region SCENE_TOUCH_CONTROLLER
	/// <summary>
	/// Uses SetActiveSelf on the touch controller's object; a missing controller is ignored and
	/// reads as disabled.
	/// </summary>
	public void SetSceneTouchControllerIsEnabled(bool _value)
	{
		if(sceneTouchController != null)
		{
			NGUITools.SetActiveSelf(sceneTouchController.gameObject, _value);
		}
	}
	
	public bool IsSceneTouchControllerEnabled()
	{
		return sceneTouchController == null? false : sceneTouchController.gameObject.activeSelf;
	}
#endregion

#region PARTICLES
	/// <summary>
	/// The prefab is loaded from Resources once and cached; each call creates a new controller tied
	/// to the top UI. The layer is only overridden when one is given, and null is returned if the
	/// prefab or its component is missing.
	/// </summary>
	public CurrencyParticlesController PlayCurrencies(string _type, long _amount, Vector3 _origin, bool _substractAmount = true, string layer = null, int depth = 6)
	{
		if(currenciesParticlesControllerPrefab == null)
		{
			currenciesParticlesControllerPrefab = Resources.Load("Prefabs/Particles/CurrenciesParticlesController") as GameObject;
		}

		if(currenciesParticlesControllerPrefab != null)
		{
			GameObject go = Instantiate(currenciesParticlesControllerPrefab) as GameObject;

			CurrencyParticlesController controller = go.GetComponent<CurrencyParticlesController>();
			if(controller != null)
			{
				GetTopUI();
				controller.Init(topUI, transform);

				if(!String.IsNullOrEmpty(layer))
				{
					controller.layerName = layer;
				}

				controller.PlayAnimation(_type, _amount, _origin, _substractAmount, depth);

				return controller;
			}
		}

		return null;
	}

    /// <summary>
    /// Loads the prefab on every call and plays the new particle system under the popups parent.
    /// </summary>
    public void ShowExplosionParticle()
    {
        GameObject go = Resources.Load<GameObject>("Prefabs/Particles/Shop_explosion");
        GameObject o = NGUITools.AddChild(popupsParent, go);
        ParticleSystem particle = o.GetComponent<ParticleSystem>();
        particle.Play();
    }
#endregion
	
	/// <summary>
	/// Runs as a coroutine: ShowPackRewards is called at once, then one frame is yielded.
	/// </summary>
	public void OpenPopupPackRewards()
	{
		StartCoroutine(OpenPackRewards());
	}

	System.Collections.IEnumerator OpenPackRewards()
	{
		InstanceManager.ShopManager.ShowPackRewards();
		yield return null;
	}
}
