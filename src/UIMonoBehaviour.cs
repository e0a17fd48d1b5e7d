using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of a scene's UI controller (city, tavern, hangar): keeps the scene's buttons by id, sends
/// their clicks to On&lt;Id&gt;Btn, teaches them in tutorials, runs the scene's flow tasks through
/// UISceneController, and passes tutorial, speech and other events to the Extended* hooks.
/// </summary>
public class UIMonoBehaviour : MonoBehaviour, EventListener
{
	public enum EButtonSceneId
	{
		None = 0,
		Map,
		Tavern,
		Hangar,
		Arena,
		Back,
		Exit,
		RunningLogMissions
	}

	// A button may be registered under several ids; the first one names it.
	private List<EButtonSceneId> buttonSceneIds = new List<EButtonSceneId>();
	private List<SSButtonScene> buttonsScene = new List<SSButtonScene>();

	private SSButtonScene buttonBeingTaught;
	private EventDelegate.Callback onButtonTaught;

	//------------------------------------------------------------------------------------
	// Unity
	//------------------------------------------------------------------------------------
	void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.TutorialEvent, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.UIButtonSceneEvent, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechMissionStarted, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequenceDone, this);

		ExtendedAwake();
	}

	void Start()
	{
		ExtendedStart();
	}

	void Update()
	{
		ExtendedUpdate();
	}

	void OnDestroy()
	{
		if(EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.TutorialEvent, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIButtonSceneEvent, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechMissionStarted, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
		}

		ExtendedOnDestroy();

		buttonSceneIds.Clear();
		buttonsScene.Clear();
		buttonBeingTaught = null;
		onButtonTaught = null;
	}

	protected virtual void ExtendedAwake() {}
	protected virtual void ExtendedStart() {}
	protected virtual void ExtendedUpdate() {}
	protected virtual void ExtendedOnDestroy() {}
	protected virtual void ExtendedOnCustomEvent(EventManager.EventName _type, CustomEvent _ev) {}
	protected virtual void OnSpeechOn() {}
	protected virtual void OnSpeechOff() {}
	protected virtual void OnTutorialStarted(FlowManager.ETutorialType _tutorialType) {}
	protected virtual void OnTutorialFinished(FlowManager.ETutorialType _tutorialType) {}
	protected virtual void OnFlowTasksDone() {}
	protected virtual void ExtendedSetAllButtonsSceneAreActive(bool _value) {}
	protected virtual void ExtendedSetAllButtonsSceneAreEnabled(bool _value) {}

	//------------------------------------------------------------------------------------
	// Events
	//------------------------------------------------------------------------------------
	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.TutorialEvent:
			{
				TutorialEvent tutorialEvent = _ev as TutorialEvent;
				if(tutorialEvent != null)
				{
					switch(tutorialEvent.action)
					{
						case TutorialEvent.EAction.Start:
							OnTutorialStarted(tutorialEvent.tutorialType);
							break;

						case TutorialEvent.EAction.Finish:
							StopTeachingButton(false);
							OnTutorialFinished(tutorialEvent.tutorialType);
							break;
					}
				}
			}
			break;

			case EventManager.EventName.UIButtonSceneEvent:
			{
				UIButtonSceneEvent buttonSceneEvent = _ev as UIButtonSceneEvent;
				if(buttonSceneEvent != null)
				{
					OnButtonSceneEvent(buttonSceneEvent);
				}
			}
			break;

			case EventManager.EventName.SpeechMissionStarted:
				OnSpeechOn();
				break;

			case EventManager.EventName.SpeechExitSequenceDone:
				OnSpeechOff();
				break;
		}

		ExtendedOnCustomEvent(_type, _ev);
	}

	private void OnButtonSceneEvent(UIButtonSceneEvent _ev)
	{
		SSButtonScene button = GetButtonScene(_ev.buttonId);
		switch(_ev.action)
		{
			case UIButtonSceneEvent.EAction.Teach:
				TeachButton(_ev.buttonId, _ev.onDone);
				break;

			case UIButtonSceneEvent.EAction.Unlock:
				if(button != null)
				{
					button.IsEnabled = true;
				}
				break;

			case UIButtonSceneEvent.EAction.SetActive:
			case UIButtonSceneEvent.EAction.SetInactive:
				if(button != null)
				{
					button.IsActive = _ev.action == UIButtonSceneEvent.EAction.SetActive;
				}
				break;

			case UIButtonSceneEvent.EAction.SetVisible:
			case UIButtonSceneEvent.EAction.SetInvisible:
				if(button != null)
				{
					button.SetIsVisible(_ev.action == UIButtonSceneEvent.EAction.SetVisible);
				}
				break;

			case UIButtonSceneEvent.EAction.SetVisibleAll:
			case UIButtonSceneEvent.EAction.SetInvisibleAll:
				for(int i = 0; i < buttonsScene.Count; i++)
				{
					buttonsScene[i].SetIsVisible(_ev.action == UIButtonSceneEvent.EAction.SetVisibleAll);
				}
				break;
		}
	}

	//------------------------------------------------------------------------------------
	// Buttons of the scene
	//------------------------------------------------------------------------------------
	protected void RegisterButtonScene(EButtonSceneId _id, SSButtonScene _button)
	{
		if(_button != null)
		{
			buttonSceneIds.Add(_id);
			buttonsScene.Add(_button);
			_button.SetOwner(this);
		}
	}

	protected SSButtonScene GetButtonScene(EButtonSceneId _id)
	{
		int index = buttonSceneIds.IndexOf(_id);
		return (index > -1) ? buttonsScene[index] : null;
	}

	protected EButtonSceneId GetButtonSceneId(SSButtonScene _button)
	{
		int index = buttonsScene.IndexOf(_button);
		return (index > -1) ? buttonSceneIds[index] : EButtonSceneId.None;
	}

	/// <summary>
	/// A click on a registered button that has no click delegate of its own calls this scene's
	/// On&lt;Id&gt;Btn method (OnMapBtn, OnArenaBtn, ...), if it has one.
	/// </summary>
	public void OnButtonSceneClick(SSButtonScene _button)
	{
		EButtonSceneId id = GetButtonSceneId(_button);
		if(id != EButtonSceneId.None)
		{
			MethodInfo method = GetType().GetMethod("On" + id + "Btn", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if(method != null)
			{
				method.Invoke(this, null);
			}
		}
	}

	/// <summary>
	/// Called by the button handlers; a click on the button being taught ends the teaching.
	/// </summary>
	protected void NotifyButtonSceneClicked(SSButtonScene _button)
	{
		if(_button != null && _button == buttonBeingTaught)
		{
			StopTeachingButton(true);
		}
	}

	protected void SetAllButtonsSceneAreActive(bool _value)
	{
		for(int i = 0; i < buttonsScene.Count; i++)
		{
			buttonsScene[i].IsActive = _value;
		}

		ExtendedSetAllButtonsSceneAreActive(_value);
	}

	protected void SetAllButtonsSceneAreEnabled(bool _value)
	{
		for(int i = 0; i < buttonsScene.Count; i++)
		{
			buttonsScene[i].IsEnabled = _value;
		}

		ExtendedSetAllButtonsSceneAreEnabled(_value);
	}

	/// <summary>
	/// Points the tutorial arrow at the button and locks the rest of the UI until it is clicked;
	/// then the callback runs.
	/// </summary>
	protected void TeachButton(EButtonSceneId _id, EventDelegate.Callback _onDone)
	{
		SSButtonScene button = GetButtonScene(_id);
		if(button == null)
		{
			return;
		}

		StopTeachingButton(false);

		buttonBeingTaught = button;
		onButtonTaught = _onDone;

		button.IsActive = true;
		button.SetIsVisible(true);
		button.IsEnabled = true;

		UISceneController uiSceneController = UISceneController.Instance;
		if(uiSceneController != null)
		{
			uiSceneController.LockUI();
			uiSceneController.UnlockGO(button.gameObject);
			uiSceneController.ShowTutorialArrow();
			uiSceneController.SetTutorialArrowAtTransform(button.transform, button.arrowAnchor);
		}
	}

	private void StopTeachingButton(bool _callBack)
	{
		if(buttonBeingTaught == null)
		{
			return;
		}

		GameObject buttonGO = buttonBeingTaught.gameObject;
		EventDelegate.Callback onDone = onButtonTaught;
		buttonBeingTaught = null;
		onButtonTaught = null;

		UISceneController uiSceneController = UISceneController.Instance;
		if(uiSceneController != null)
		{
			uiSceneController.HideTutorialArrow();
			uiSceneController.UndoUnlockGO(buttonGO);
			uiSceneController.UnlockUI();
		}

		if(_callBack && onDone != null)
		{
			onDone();
		}
	}

	protected void FinishTutorial(FlowManager.ETutorialType _tutorialType)
	{
		InstanceManager.FlowManager.FinishTutorial(_tutorialType);
	}

	//------------------------------------------------------------------------------------
	// Flow tasks and scene
	//------------------------------------------------------------------------------------
	protected void SetupFlowTask(FlowManager.EScene _scene)
	{
		UISceneController uiSceneController = UISceneController.Instance;
		if(uiSceneController != null)
		{
			uiSceneController.SetupFlowTask(_scene, OnFlowTasksDone);
		}
	}

	protected void SetFlowTaskIsEnabled(bool _value)
	{
		UISceneController uiSceneController = UISceneController.Instance;
		if(uiSceneController != null)
		{
			uiSceneController.SetFlowTaskIsEnabled(_value);
		}
	}

	/// <summary>
	/// Brings the top HUD up to date with the player's data.
	/// </summary>
	protected void SetupDefaultUserDataUI()
	{
		EventManager.Instance.DispatchEvent(EventManager.EventName.UIUpdateTop);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateCurrencies);
	}

	protected void ResetDelayBeforeSpeech()
	{
		UISceneController uiSceneController = UISceneController.Instance;
		if(uiSceneController != null)
		{
			uiSceneController.ResetDelayBeforeSpeech();
		}
	}

	/// <summary>
	/// A UI root left inactive in the scene is switched on before anything is added under it.
	/// </summary>
	protected void ForceUIRootActive(UIRoot _uiRoot)
	{
		if(_uiRoot != null && !_uiRoot.gameObject.activeSelf)
		{
			_uiRoot.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Editor mode: the scene was opened in the editor without going through the game's flow,
	/// so every button works and content constraints are not checked.
	/// </summary>
	protected bool IsEditorModeEnabled()
	{
		return Application.isEditor && InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.None;
	}
}
