using System;
using System.Collections.Generic;

/// <summary>
/// Builds the tasks the flow performs: speeches read from the "speeches" definitions, mission
/// presentations, tutorials, popups, event dispatches and batches of them.
/// </summary>
public class TaskManager
{
	private const string SPEECHES_CATEGORY = "speeches";
	private const string SPEECH_ATT_CHARACTER = "character";
	private const string SPEECH_ATT_CURTAIN = "curtain";
	private const string SPEECH_ATT_SFX = "sfx";
	private const string SPEECH_ATT_TEXTS = "texts";
	private const string SPEECH_ATT_OPTIONS = "options";

	private const string SPEECH_TUTORIAL_GO_TO_TAVERN = "speech_tutorial_go_to_tavern";
	private const string SPEECH_GO_TO_LATEST_HANGAR = "speech_go_to_latest_hangar_";

	/// <summary>
	/// Dispatches an event, then is done.
	/// </summary>
	private class DispatchEventTask : Task
	{
		public EventManager.EventName eventName;

		protected override void ExtendedPerform()
		{
			EventManager.Instance.DispatchEvent(eventName);
			NotifyDone();
		}
	}

	/// <summary>
	/// Starts a tutorial and is done once the flow manager no longer runs it.
	/// </summary>
	private class PlayTutorialTask : Task
	{
		public FlowManager.ETutorialType tutorialType;

		protected override void ExtendedPerform()
		{
			FlowManager flowManager = InstanceManager.FlowManager;
			if(flowManager.CurrentTutorialType == FlowManager.ETutorialType.None)
			{
				flowManager.StartTutorial(tutorialType);
			}
			Update();
		}

		public override void Update()
		{
			if(IsPerforming && InstanceManager.FlowManager.CurrentTutorialType != tutorialType)
			{
				NotifyDone();
			}
		}
	}

	/// <summary>
	/// Shows a popup and is done when it closes.
	/// </summary>
	private class OpenPopupTask : Task
	{
		public Popup popup;

		protected override void ExtendedPerform()
		{
			if(popup != null)
			{
				popup.onClosed += OnPopupClosed;
				InstanceManager.PopupManager.EnqueuePopup(popup);
			}
			else
			{
				NotifyDone();
			}
		}

		private void OnPopupClosed(Popup _popup)
		{
			_popup.onClosed -= OnPopupClosed;
			NotifyDone();
		}

		public override void Clear()
		{
			base.Clear();
			if(popup != null)
			{
				popup.onClosed -= OnPopupClosed;
				popup = null;
			}
		}
	}

	public TasksBatch GetTasksBatch()
	{
		return new TasksBatch();
	}

	public Task GetDispatchEventTask(EventManager.EventName _eventName)
	{
		DispatchEventTask task = new DispatchEventTask();
		task.eventName = _eventName;
		return task;
	}

	public Task GetPlayTutorialTask(FlowManager.ETutorialType _tutorialType)
	{
		PlayTutorialTask task = new PlayTutorialTask();
		task.tutorialType = _tutorialType;
		return task;
	}

	public Task GetOpenPopupTask(Popup _popup)
	{
		OpenPopupTask task = new OpenPopupTask();
		task.popup = _popup;
		return task;
	}

	public PresentMissionTask GetPresentMissionTask(Mission _mission, bool _isInTavern)
	{
		return new PresentMissionTask(_mission, _isInTavern);
	}

	/// <summary>
	/// The speech with the given sku, on the given page: its character, its lines and its options.
	/// Null when the speech is not defined or has nothing to say on that page.
	/// </summary>
	public SpeechTask GetSpeechTaskOptionsSetFromContent(string _speechSku, RulesManager.ESpeechPage _page)
	{
		DefinitionNode speechDef = DefinitionsManager.Instance.GetDefinitionFromCategory(SPEECHES_CATEGORY, _speechSku);
		if(speechDef == null)
		{
			return null;
		}

		string page = _page.ToString();
		string texts = speechDef.Get(SPEECH_ATT_TEXTS + page);
		string options = speechDef.Get(SPEECH_ATT_OPTIONS + page);
		if(string.IsNullOrEmpty(texts) && string.IsNullOrEmpty(options))
		{
			return null;
		}

		SpeechTask task = new SpeechTask();
		task.CharacterSku = speechDef.Get(SPEECH_ATT_CHARACTER);
		task.SfxToPlay = speechDef.Get(SPEECH_ATT_SFX);

		SpeechPlayerMission.ECurtainType curtainType;
		if(Enum.TryParse<SpeechPlayerMission.ECurtainType>(speechDef.Get(SPEECH_ATT_CURTAIN), out curtainType))
		{
			task.CurtainType = curtainType;
		}

		if(!string.IsNullOrEmpty(texts))
		{
			foreach(string tid in texts.Split(','))
			{
				SSString text = new SSString();
				text.Tid = tid.Trim();
				task.AddDescription(text);
			}
		}

		// Each option is "TID:Answer:Icon"; the icon defaults to Ok.
		if(!string.IsNullOrEmpty(options))
		{
			foreach(string option in options.Split(','))
			{
				string[] parts = option.Split(':');
				SSString text = new SSString();
				text.Tid = parts[0].Trim();

				SpeechTask.EAnswer answer = SpeechTask.EAnswer.None;
				if(parts.Length > 1)
				{
					Enum.TryParse<SpeechTask.EAnswer>(parts[1].Trim(), out answer);
				}

				SpeechOption.EIconType iconType = SpeechOption.EIconType.Ok;
				if(parts.Length > 2)
				{
					Enum.TryParse<SpeechOption.EIconType>(parts[2].Trim(), out iconType);
				}

				task.AddOption(text, iconType, answer);
			}
		}

		return task;
	}

	/// <summary>
	/// A speech built from its parts: the character, its lines and one option per answer text with
	/// its icon. An Ok icon answers Yes and a No icon answers No.
	/// </summary>
	public SpeechTask GetSpeechTaskOptionsSetFromParams(string _characterSku, List<SSString> _texts, List<SSString> _answers, List<SpeechOption.EIconType> _iconTypes, SpeechTask.EAnswersLayout _answersLayout)
	{
		SpeechTask task = new SpeechTask();
		task.CharacterSku = _characterSku;
		task.AnswersLayout = _answersLayout;

		if(_texts != null)
		{
			foreach(SSString text in _texts)
			{
				task.AddDescription(text);
			}
		}

		if(_answers != null)
		{
			for(int i = 0; i < _answers.Count; i++)
			{
				SpeechOption.EIconType iconType = (_iconTypes != null && i < _iconTypes.Count) ? _iconTypes[i] : SpeechOption.EIconType.Ok;
				SpeechTask.EAnswer answer = SpeechTask.EAnswer.None;
				if(iconType == SpeechOption.EIconType.Ok)
				{
					answer = SpeechTask.EAnswer.Yes;
				}
				else if(iconType == SpeechOption.EIconType.No)
				{
					answer = SpeechTask.EAnswer.No;
				}
				task.AddOption(_answers[i], iconType, answer);
			}
		}

		return task;
	}

	/// <summary>
	/// A speech whose body shows a reward (a mission or a jump event reward) instead of options.
	/// A character sku replaces the speech's own; a sfx is played when the character enters.
	/// </summary>
	public SpeechTask GetSpeechTaskEventRewardFromContent(SpeechStep.EBody _body, string _speechSku, RulesManager.ESpeechPage _page, Transaction _outcomeTransaction, bool _showChapterInfo, string _characterSku, bool _useBlurFade, string _sfxToPlay)
	{
		SpeechTask task = GetSpeechTaskOptionsSetFromContent(_speechSku, _page);
		if(task != null)
		{
			task.Options.Clear();
			task.SpeechBody = _body;
			task.OutcomeTransaction = _outcomeTransaction;
			task.ShowChapterInfo = _showChapterInfo;

			if(!string.IsNullOrEmpty(_characterSku))
			{
				task.CharacterSku = _characterSku;
			}

			if(_useBlurFade)
			{
				task.CurtainType = SpeechPlayerMission.ECurtainType.BlurFade;
			}

			if(!string.IsNullOrEmpty(_sfxToPlay))
			{
				task.SfxToPlay = _sfxToPlay;
			}
		}

		return task;
	}

	public SpeechTask GetSpeechTutorialGoToTavernTask()
	{
		return GetSpeechTaskOptionsSetFromContent(SPEECH_TUTORIAL_GO_TO_TAVERN, RulesManager.ESpeechPage.P1);
	}

	/// <summary>
	/// The speech telling why the ship goes back to its latest hangar, e.g.
	/// "speech_go_to_latest_hangar_defeat".
	/// </summary>
	public SpeechTask GetSpeechGoToLatestHangarTask(FlowManager.EGoToLatestHangarReason _reason)
	{
		return GetSpeechTaskOptionsSetFromContent(SPEECH_GO_TO_LATEST_HANGAR + _reason.ToString().ToLowerInvariant(), RulesManager.ESpeechPage.P1);
	}

	/// <summary>
	/// Takes a task back: whatever it still had pending is dropped without calling back.
	/// </summary>
	public void ReturnTask(Task _task)
	{
		if(_task != null)
		{
			_task.Clear();
		}
	}
}
