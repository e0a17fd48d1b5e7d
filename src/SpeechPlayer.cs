/*
 * Plays speech as a queue of steps, each bound to a screen anchor. Callers enqueue steps, and
 * PlaySequence starts the first one. Every finished step calls OnSpeechStepDone, which dequeues
 * it, returns its view if it was an Exit, recycles it and starts the next, until the queue empties
 * and the done callback fires. Steps come from a static pool shared by all players. Views are
 * created per anchor on demand from the anchors component, using the sku a subclass supplies. A
 * SpeechExitSequence event forces every open view through exit steps, and subclasses hook in
 * through the step, tap, clear and destroy callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(SpeechViewAnchors))]
public abstract class SpeechPlayer : MonoBehaviour, EventListener
{
	//Delegates
	public delegate void OnPlaySequenceDone();

	protected SpeechViewAnchors speechViewAnchors = null;

	//Fields
	public int depthBase;
	/// <summary>
	/// Depth of a UIPanel on the same object, or 0 without one; applied to each view when its Enter
	/// step starts.
	/// </summary>
	private int panelDepth;
	/// <summary>
	/// Depth given to each newly created view; subclasses set it in SetupDepth.
	/// </summary>
	protected int depthSpeechView;

	/// <summary>
	/// Static pool of cleared steps shared by every player; steps come back when they are dequeued
	/// or the sequence is cleared.
	/// </summary>
	private static Queue<SpeechStep> speechStepsReady = null;
	/// <summary>
	/// Steps waiting to play; the head is the step currently running.
	/// </summary>
	private Queue<SpeechStep> speechStepSequence = null;
	/// <summary>
	/// At most one view per anchor; a view leaves when an Exit step for its anchor ends or when all
	/// views are cleared.
	/// </summary>
	protected Dictionary<SpeechStep.EAnchor, SpeechView> speechViews = null;

	//Events
	protected event OnPlaySequenceDone onPlaySequenceDone;

	public SpeechPlayer()
	{
		Clear();
	}

	//---------------------------------------------------------------------
	// GameObject's methods
	//---------------------------------------------------------------------
	void Awake()
	{
		speechViewAnchors = GetComponent<SpeechViewAnchors>();

		// Runs before the panel depth is read and before ExtendedAwake, so subclass awake code
		// sees depthSpeechView already set.
		SetupDepth();

		//Take a look at the panel depth
		UIPanel panel = GetComponent<UIPanel>();
		if(panel != null)
		{
			panelDepth = panel.depth;
		}
		else
		{
			panelDepth = 0;
		}

		ExtendedAwake();
	}

	void OnDestroy()
	{
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequence, this);
		}

		ExtendedDestroy();
	}

	protected virtual void ExtendedDestroy(){}

	protected virtual void ExtendedAwake()
	{
		// Overrides must call the base so the exit event stays registered; OnDestroy removes it.
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequence, this, false);
	}

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		ProcessCustomEvent(_type, _ev);
	}

	protected virtual void ProcessCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.SpeechExitSequence:
				SpeechExitSequence exitSequence = _ev as SpeechExitSequence;
				// A callback carried by the event replaces the current one; without one, the
				// current callback stays.
				if(exitSequence != null && exitSequence.onPlaySequenceDone != null)
				{
					SetOnPlaySequenceDone(exitSequence.onPlaySequenceDone);
				}

				// We need to skip even the loading ones
				SkipSequence(true, true);
				break;
		}
	}

	//------------------------------------------------------------------------------------
	// Mehotds
	//------------------------------------------------------------------------------------
	protected virtual void SetupDepth()
	{
		depthSpeechView = depthBase;
	}

	public void Clear()
	{
		ClearSpeechStepSequence();
		ClearSpeechViews();
	}

	protected bool IsActive()
	{
		GameObject go = gameObject;
		return go != null && go.activeSelf == true;
	}

	protected virtual void SkipSequence(bool _playExit = false, bool _forced = false)
	{
		// Unless forced, nothing happens when the queue is already empty.
		if(!IsSequenceDone() || _forced)
		{
			ClearSpeechStepSequence();

			if(speechViews != null)
			{
				// With exit, one Exit step per open view is queued and played, so each view is
				// returned as its step ends; without exit, all views are returned at once.
				if(_playExit)
				{
					foreach(KeyValuePair<SpeechStep.EAnchor, SpeechView> pair in speechViews)
					{
						SpeechView view = pair.Value;
						if(view != null)
						{
							SpeechStep.EAnchor anchor = pair.Key;
							SpeechStep step = GetSpeechStep();
							step.SetupExit(anchor);
							EnqueueSpeechStep(step);
						}
					}

					// The current done callback is passed back in, so it fires after the exits
					// finish.
					PlaySequence(onPlaySequenceDone);
				}
				else
				{
					ClearSpeechViews();
				}
			}
		}
	}

	private void SetOnPlaySequenceDone(OnPlaySequenceDone _onPlaySequenceDone = null)
	{
		// Nulling first makes this replace the previous callback rather than add to it; passing
		// null leaves none.
		onPlaySequenceDone = null;
		onPlaySequenceDone += _onPlaySequenceDone;
	}

	protected void PlaySequence(OnPlaySequenceDone _onPlaySequenceDone = null)
	{
		SetOnPlaySequenceDone(_onPlaySequenceDone);
		// Passing false starts the head step without dequeuing it.
		DoSpeechStepDone(false);
	}

	public static SpeechStep GetSpeechStep()
	{
		if(speechStepsReady == null)
		{
			speechStepsReady = new Queue<SpeechStep>();
		}

		SpeechStep speechStep = null;
		if(speechStepsReady.Count > 0)
		{
			speechStep = speechStepsReady.Dequeue();
		}
		else
		{
			speechStep = new SpeechStep();
		}

		return speechStep;
	}

	protected static void ReturnSpeechStep(SpeechStep _value)
	{
		// A step already in the pool is not added twice, and steps returned before the pool exists
		// are dropped.
		if(speechStepsReady != null && !speechStepsReady.Contains(_value))
		{
			_value.Clear();
			speechStepsReady.Enqueue(_value);
		}
	}

	protected void ClearSpeechStepSequence()
	{
		if(speechStepSequence != null)
		{
			while(speechStepSequence.Count > 0)
			{
				SpeechStep step = speechStepSequence.Dequeue();
				ReturnSpeechStep(step);
			}
		}

		ExtendedClearSpeechStepSequence();
	}

	protected virtual void ExtendedClearSpeechStepSequence(){}

	public void EnqueueSpeechStep(SpeechStep _step)
	{
		if(speechStepSequence == null)
		{
			speechStepSequence = new Queue<SpeechStep>();
		}

		speechStepSequence.Enqueue(_step);
	}

	protected bool IsSequenceDone()
	{
		return speechStepSequence == null || speechStepSequence.Count == 0;
	}

	public void OnSpeechStepDone()
	{
		DoSpeechStepDone(true);
	}

	private void DoSpeechStepDone(bool _dequeue)
	{
		// An empty queue does nothing, so PlaySequence on an empty queue never fires the callback.
		if(speechStepSequence != null && speechStepSequence.Count > 0)
		{
			SpeechStep step;

			if(_dequeue)
			{
				step = speechStepSequence.Dequeue();
				OnEndStep(step);

				// An Exit step gives its anchor's view back before the step itself is recycled.
				if(step.action == SpeechStep.EAction.Exit)
				{
					SpeechStep.EAnchor anchor = step.anchor;
					ReturnSpeechView(anchor);
				}

				ReturnSpeechStep(step);
			}

			if(IsSequenceDone())
			{
				OnSequenceDone();
			}
			else
			{
				step = GetCurrentStep();
				SpeechStep.EAnchor anchor = step.anchor;
				OnStartStep(step);

				SpeechView speechView = GetSpeechView(anchor);
				// The view reports back through OnSpeechStepDone, which continues the chain.
				speechView.SetupStep(step, OnSpeechStepDone);
				if(step.action == SpeechStep.EAction.Enter)
				{
					// Only Enter steps apply the panel depth to the view.
					speechView.SetPanelDepth(panelDepth);
				}
			}
		}
	}

	public SpeechStep GetCurrentStep()
	{
		return speechStepSequence != null && speechStepSequence.Count > 0 ? speechStepSequence.Peek() : null;
	}

	protected virtual void OnStartStep(SpeechStep _step){}

	protected virtual void OnEndStep(SpeechStep _step){}

	protected virtual void OnSequenceDone()
	{
		if(onPlaySequenceDone != null)
		{
			onPlaySequenceDone();
		}
	}

	public virtual void OnTap()
	{
		SpeechStep step = GetCurrentStep();

		bool forceStepDone = true;

		SpeechView view = GetCurrentSpeechView();
		if(view != null)
		{
			// A tap while text is still appearing skips the text, and a tap on a shown body goes
			// to the subclass; in either case the step ends only if it is waiting for input.
			if(view.IsTalking())
			{
				view.SkipTalking();
				forceStepDone = true;
			}
			else if(view.IsShowingBody())
			{
				ExtendedOnTap();
			}
		}

		if(forceStepDone && step != null && step.IsWaitingForInput())
		{
			OnSpeechStepDone();
		}
	}

	protected virtual void ExtendedOnTap(){}

	private void ClearSpeechViews()
	{
		if(speechViews != null)
		{
			// Return the anchors
			foreach(KeyValuePair<SpeechStep.EAnchor, SpeechView> pair in speechViews)
			{
				SpeechView view = pair.Value;
				speechViewAnchors.ReturnSpeechView(view);
			}

			speechViews.Clear();
		}
	}

	protected SpeechView GetSpeechView(SpeechStep.EAnchor _anchor)
	{
		SpeechView speechView = null;

		if(speechViews == null)
		{
			speechViews = new Dictionary<SpeechStep.EAnchor, SpeechView>();
		}

		// The first use of an anchor asks the anchors component for a view of the subclass's sku,
		// sets its depth and caches it; a null sku yields null.
		if(speechViews.ContainsKey(_anchor))
		{
			speechView = speechViews[_anchor];
		}
		else
		{
			string sku = GetSpeechViewSku();
			if(sku != null)
			{
				// Parented in the proper anchors
				speechView = speechViewAnchors.GetSpeechView(sku, _anchor);

				speechView.SetDepth(depthSpeechView);

				speechViews.Add(_anchor, speechView);
			}
		}

		return speechView;
	}

	protected SpeechView GetCurrentSpeechView()
	{
		SpeechView speechView = null;

		SpeechStep step = GetCurrentStep();
		if(step != null)
		{
			SpeechStep.EAnchor anchor = step.anchor;
			speechView = GetSpeechView(anchor);
		}

		return speechView;
	}

	/// <summary>
	/// Called after an Exit step ends; an anchor with no view is ignored.
	/// </summary>
	private void ReturnSpeechView(SpeechStep.EAnchor _anchor)
	{
		if(speechViews != null)
		{
			if(speechViews.ContainsKey(_anchor))
			{
				SpeechView speechView = speechViews[_anchor];
				speechViewAnchors.ReturnSpeechView(speechView);
				speechViews.Remove(_anchor);
			}
		}
	}

	protected abstract string GetSpeechViewSku();
}
