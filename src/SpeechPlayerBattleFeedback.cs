/// <summary>
/// Speech player for short battle texts, in two modes picked by type: Feedback uses the
/// SpeechViewOnlyText view at the bottom left, and Tutorial uses the SpeechViewCharacterTvOnLeft
/// view at the top left. Play does nothing while the object is inactive. If a sequence is running,
/// Feedback queues exit steps for the open views ahead of the new text. Tutorial instead drops the
/// queued steps and, when the current view allows it, shuts that view up rather than entering
/// again. Play then queues talk and wait steps. A negative time becomes int.MaxValue and queues no
/// exit; any other time adds an exit step. Exit plays exit steps for every open view.
/// </summary>
public class SpeechPlayerBattleFeedback : SpeechPlayer
{
	public enum EType
	{
		Feedback = 0,
		Tutorial
	}

	// Fields
	public EType type = EType.Tutorial;

	//---------------------------------------------------------------------
	// Methods
	//---------------------------------------------------------------------
	public void Play(SSString _text, float _timeShowingText = -1f, OnPlaySequenceDone _onPlaySequenceDone = null)
	{
		if(IsActive())
		{
			SpeechStep.EAnchor anchor = GetAnchor();

			// Decide ha we want to skip any ongoing sequence or allow interactuation
			SpeechStep.EAction action = SpeechStep.EAction.Enter;
			if(!IsSequenceDone())
			{
				if(type == EType.Feedback)
				{
					// Feedback events have priority, skip everything ongoing
					SkipSequence(true);
				}
				else
				{
					SpeechView currentView = GetCurrentSpeechView();
					if(currentView != null && currentView.CanShutUp())
					{
						action = SpeechStep.EAction.ShutUp;
					}

					ClearSpeechStepSequence();
				}
			}

			switch(action)
			{
				case SpeechStep.EAction.Enter:
					{
						SpeechStep alphaStep = GetSpeechStep();
						alphaStep.SetupEnter(anchor, "npc_mm_crew_tamiko", _text, null);
						EnqueueSpeechStep(alphaStep);
					}
					break;

				case SpeechStep.EAction.ShutUp:
					{
						SpeechStep alphaStep = GetSpeechStep();
						alphaStep.SetupShutUp(anchor);
						EnqueueSpeechStep(alphaStep);
					}
					break;
			}

			SpeechStep step = GetSpeechStep();
			step.SetupTalk(anchor, _text, null);
			EnqueueSpeechStep(step);

			step = GetSpeechStep();
			if(_timeShowingText < 0)
			{
				_timeShowingText = int.MaxValue;
			}
			
			step.SetupWait(anchor, false, _timeShowingText);
			EnqueueSpeechStep(step);

			if(_timeShowingText < int.MaxValue)
			{
				step = GetSpeechStep();
				step.SetupExit(anchor);
				EnqueueSpeechStep(step);
			}

			PlaySequence(_onPlaySequenceDone);
		}
	}

	public void Exit()
	{
		SkipSequence(true);
	}

	private SpeechStep.EAnchor GetAnchor()
	{
		SpeechStep.EAnchor anchor = SpeechStep.EAnchor.BottomLeft;

		switch(type)
		{
			case EType.Tutorial:
				anchor = SpeechStep.EAnchor.TopLeft;
				break;
		}

		return anchor;
	}

	protected override string GetSpeechViewSku()
	{
		string sku = "SpeechViewOnlyText";
		switch(type)
		{
			case EType.Tutorial:
				sku = "SpeechViewCharacterTvOnLeft";
				break;
		}

		return sku;
	}
}
