/*
 * Plays mission speech tasks for a single character at the bottom-left anchor. Play compares the
 * shown character with the task's, then queues an enter, change-character or hide-body step, one
 * talk step per description, and an options or reward body, and starts the sequence. The blur
 * curtain is shown when a task plays and hidden when a normal exit step ends, which also sends
 * SpeechExitSequenceDone. Switching to a character of another context sets exitForced, so the old
 * view leaves without that teardown. A sequence that finishes on screen counts down five frames in
 * Update and then exits on its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeechPlayerMission : SpeechPlayer
{
	public enum ECurtainType
	{
		None = 0,
		BlurFrom3D,
		BlurFade
	}

	//Fields
	public GameObject raycastDetector;
	public GameObject tapCollider;
	/// <summary>
	/// Set from each task in Play; until then this default decides what the HideCurtain call in
	/// ExtendedAwake dispatches.
	/// </summary>
	private ECurtainType curtainType = ECurtainType.BlurFrom3D;

	/// <summary>
	/// Character currently shown; null once an Exit step starts or the queue is cleared.
	/// </summary>
	private string currentCharacterSku = null;

	/// <summary>
	/// Frames left before an automatic exit, or -1 when none is pending; set in OnSequenceDone and
	/// counted down in Update.
	/// </summary>
	private int ticksToAutomaticExit = -1;
	/// <summary>
	/// Set while an exit is a switch to another character; such an exit keeps the curtain up and
	/// sends no done event.
	/// </summary>
	private bool exitForced = false;
	private bool onScreen;
	private bool isExiting;

	protected override void ExtendedAwake()
	{
		base.ExtendedAwake();

		HideCurtain();

		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechAdvanceStep, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechClickOnOption, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechAdvanceStep, this, false);
	}

	protected override void ExtendedDestroy()
	{
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechAdvanceStep, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechClickOnOption, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechAdvanceStep, this);
		}
	}

	protected override void ExtendedClearSpeechStepSequence()
	{
		currentCharacterSku = null;
	}

	protected override void SetupDepth()
	{
		base.SetupDepth();
		
		// The character view takes the base depth unchanged.
		int characterDepth = depthBase;
		depthSpeechView = characterDepth;
	}

	public float GetMinZ()
	{
		float minZ = 0f;
		if(raycastDetector != null)
		{
			minZ = raycastDetector.transform.localPosition.z;
		}

		return minZ;
	}

	protected override void OnStartStep(SpeechStep _step)
	{
		if(_step.action == SpeechStep.EAction.Enter)
		{
			ShowCurtain();
			isExiting = false;
			ticksToAutomaticExit = -1;
			onScreen = true;
			exitForced = false;
		}
		else if(_step.action == SpeechStep.EAction.Exit)
		{
			currentCharacterSku = null;
			ticksToAutomaticExit = -1;
			if(!exitForced)
			{
				isExiting = true;
			}
		}

		// The tap collider is active only while the step carries no body.
		EnableTapCollider(_step.body == null);
	}

	protected override void OnEndStep(SpeechStep _step)
	{
		// Only a non-forced Exit ends the on-screen phase, disabling the collider and the raycast
		// detector as well as hiding the curtain.
		if(_step.action == SpeechStep.EAction.Exit && !exitForced)
		{
			onScreen = false;

			HideCurtain();
			EnableTapCollider(false);

			if(raycastDetector != null)
			{
				raycastDetector.SetActive(false);
			}

			// Dispatch the event to tell TaskManager that we're gone
			EventManager.Instance.DispatchEvent(EventManager.EventName.SpeechExitSequenceDone);
		}
	}

	public void Play(SpeechTask _speechTask, OnPlaySequenceDone _onPlaySequenceDone = null, float _depth = 0f, int panelDepth = 5)
	{
		// The raycast detector and the speech views are moved to the requested z before anything
		// plays; GetMinZ later reads that z back.
		if(raycastDetector != null)
		{
			Transform t = raycastDetector.transform;
			Vector3 pos = t.localPosition;
			pos.z = _depth;
			t.localPosition = pos;

			raycastDetector.SetActive(true);
		}

		if(speechViewAnchors != null)
		{
			speechViewAnchors.SetSpeechZ(_depth);

			speechViewAnchors.SetDepthPanel(panelDepth);
		}

		if(IsActive())
		{
			ticksToAutomaticExit = -1;

			SpeechStep.EBody body = _speechTask.SpeechBody;

			string currentSku = currentCharacterSku;
			string nextSku = _speechTask.CharacterSku;

			// contextsMatch needs equal, non-empty contexts, so a null current character never
			// matches, while two skus sharing a context change in place.
			string currentContext = null;
			string nextContext = null;
			DefinitionNode def = null;
			if(!string.IsNullOrEmpty(currentCharacterSku))
			{
				def = DefinitionsManager.Instance.GetDefinitionFromCategory("characters", currentCharacterSku);
				currentContext = RulesManager.Instance.GetCharacterContext(def);
			}

			if(!string.IsNullOrEmpty(nextSku))
			{
				def = DefinitionsManager.Instance.GetDefinitionFromCategory("characters", nextSku);
				nextContext = RulesManager.Instance.GetCharacterContext(def);
			}

			bool contextsMatch = currentContext == nextContext &&  !string.IsNullOrEmpty(currentContext);

			// A different character with another context forces the old view out through exit
			// steps; exitForced keeps that exit from hiding the curtain or sending the exit event.
			if(currentCharacterSku != null && nextSku != currentCharacterSku && !contextsMatch)
			{
				// Seamless transition, don't exit with animation
				exitForced = true;
				ticksToAutomaticExit = -1;

				SkipSequence(true, true);
			}
			else
			{
				// Otherwise the pending done callback fires now and the remaining steps are
				// dropped, so the new steps follow straight on in the current view.
				base.OnSequenceDone();
				ClearSpeechStepSequence();
			}

			curtainType = _speechTask.CurtainType;
			ShowCurtain();

			SpeechStep.EAnchor anchor = SpeechStep.EAnchor.BottomLeft;

			SpeechStep step;
			// For the same character, its current body is hidden and the talking goes on; a
			// matching context swaps the character in the same view; otherwise a fresh Enter plays
			// with the task's sound.
			if(currentSku != nextSku)
			{
				if(contextsMatch)
				{
					step = GetSpeechStep();
					step.SetupChangeCharacter(anchor, nextSku);
					EnqueueSpeechStep(step);
				}
				else
				{
					step = GetSpeechStep();
					step.SetupEnter(anchor, nextSku, null, _speechTask.SfxToPlay);
					EnqueueSpeechStep(step);
				}
			}
			else
			{
				step = GetSpeechStep();
				step.SetupHideBody(anchor);
				EnqueueSpeechStep(step);
			}

			List<SSString> characterTexts = _speechTask.Descriptions;
			if(characterTexts != null)
			{
				int length = characterTexts.Count;
				for(int i = 0; i < length; i++)
				{
					// From the second text on, each line first waits for input, so three
					// descriptions give talk, wait, talk, wait, talk.
					if(i > 0)
					{
						step = GetSpeechStep();
						step.SetupWait(anchor, true, -1f);
						EnqueueSpeechStep(step);
					}

					step = GetSpeechStep();
					step.SetupTalk(anchor, characterTexts[i], null);
					EnqueueSpeechStep(step);
				}
			}

			switch(body)
			{
				case SpeechStep.EBody.OptionsSet:
					step = GetSpeechStep();
					step.SetupBodyShowOptions(anchor, _speechTask.Options, _speechTask.OutcomeTransaction, _speechTask.BackBehaviour);
					EnqueueSpeechStep(step);
					break;

				// Reward bodies get a hide step queued after them, while an options body has none.
				case SpeechStep.EBody.ShowMissionReward:
				case SpeechStep.EBody.ShowMissionStepReward:
					step = GetSpeechStep();
					step.SetupBodyShowMissionReward(anchor, body, _speechTask.OutcomeTransaction, _speechTask.ShowChapterInfo);
					EnqueueSpeechStep(step);

					step = GetSpeechStep();
					step.SetupHideBody(anchor);
					EnqueueSpeechStep(step);
					break;
			}

			if(!IsSequenceDone())
			{
				PlaySequence(_onPlaySequenceDone);
			}

			// Recorded after queuing, so the next Play compares against this task's character.
			currentCharacterSku = nextSku;
		}
	}

	protected override void OnSequenceDone()
	{
		if(exitForced)
		{
			exitForced = false;
		}
		else
		{
			base.OnSequenceDone();

			// Only a normal finish with the character still on screen sets the five-frame
			// countdown.
			if(onScreen && !isExiting && !exitForced && IsSequenceDone())
			{
				ticksToAutomaticExit = 5;
			}
		}
	}

	protected override string GetSpeechViewSku()
	{
		return "SpeechViewCharacterOnLeft";
	}

	protected override void ProcessCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		base.ProcessCustomEvent(_type, _ev);

		switch(_type)
		{
			// SpeechAdvanceStep ends the current step at once, whatever it is waiting for.
			case  EventManager.EventName.SpeechAdvanceStep:
				OnSpeechStepDone();
				break;
		}
	}

	//------------------------------------------------------
	// GameObject's methods
	//------------------------------------------------------
	void Update()
	{
		if(ticksToAutomaticExit > -1)
		{
			ticksToAutomaticExit--;
			// Counting down from 5 reaches 0 on the fifth Update, when every open view is sent
			// through exit steps.
			if(ticksToAutomaticExit <= 0)
			{
				ticksToAutomaticExit = -1;

				SkipSequence(true, true);
			}
		}
	}

	//-----------------------------------------------
	// Methods
	//-----------------------------------------------
	private void ShowCurtain()
	{
		switch(curtainType)
		{
			// ECurtainType.None dispatches nothing, both here and in HideCurtain.
			case ECurtainType.BlurFrom3D:
				EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowBlurFrom3DCurtain);
				break;

			case ECurtainType.BlurFade:
				EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowBlurFadeCurtain);
				break;
		}
	}

	private void HideCurtain()
	{
		switch(curtainType)
		{
			case ECurtainType.BlurFrom3D:
				EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideBlurFrom3DCurtain);
				break;

			case ECurtainType.BlurFade:
				EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideBlurFadeCurtain);
				break;
		}
	}

	private void EnableTapCollider(bool _enable)
	{
		if(tapCollider != null)
		{
			tapCollider.SetActive(_enable);
		}
	}

	protected override void ExtendedOnTap()
	{
		// Taps on a shown body are forwarded to every open view.
		if(speechViews != null)
		{
			foreach(KeyValuePair<SpeechStep.EAnchor, SpeechView> pair in speechViews)
			{
				SpeechView view = pair.Value;
				if(view != null)
				{
					view.OnTap();
				}
			}
		}
	}

	/// <summary>
	/// Back presses are forwarded to every open view; the player itself keeps no back state.
	/// </summary>
	public void OnBack()
	{
		if(speechViews != null)
		{
			foreach(KeyValuePair<SpeechStep.EAnchor, SpeechView> pair in speechViews)
			{
				SpeechView view = pair.Value;
				if(view != null)
				{
					view.OnBack();
				}
			}
		}
	}
}
