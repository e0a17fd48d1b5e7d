using System.Collections.Generic;

/// <summary>
/// A character's speech played by the scene's SpeechPlayerMission: the character, the lines it
/// says, and a body (a set of options to answer, or a reward). It is done when the speech leaves
/// the screen; the answer picked stays readable afterwards.
/// </summary>
public class SpeechTask : Task, EventListener
{
	public enum EAnswer
	{
		None = 0,
		Yes,
		No,
		Info,
		Back
	}

	public enum EAnswersLayout
	{
		None = 0,
		Horizontal,
		Vertical
	}

	public delegate void OnOption(int _optionId, EAnswer _answer);

	/// <summary>
	/// One answer the player can pick: its text, the icon shown on it and what it means.
	/// </summary>
	public class OptionData
	{
		public SSString text;
		public SpeechOption.EIconType iconType;
		public EAnswer answer;
	}

	public event OnOption onOption;

	private string characterSku;
	private List<SSString> descriptions = new List<SSString>();
	private List<OptionData> options = new List<OptionData>();
	private EAnswersLayout answersLayout = EAnswersLayout.None;
	private EAnswer backBehaviour = EAnswer.Back;
	private SpeechStep.EBody speechBody;
	private SpeechPlayerMission.ECurtainType curtainType = SpeechPlayerMission.ECurtainType.BlurFrom3D;
	private Transaction outcomeTransaction;
	private bool showChapterInfo;
	private string sfxToPlay;
	private EAnswer answer = EAnswer.None;
	private int answerOptionId = -1;
	private OnOption onOptionOnce;

	public string CharacterSku { get { return characterSku; } set { characterSku = value; } }
	public List<SSString> Descriptions { get { return descriptions; } }
	public List<OptionData> Options { get { return options; } }
	public EAnswersLayout AnswersLayout { get { return answersLayout; } set { answersLayout = value; } }

	/// <summary>
	/// The answer taken when the player presses Back while the options are shown.
	/// </summary>
	public EAnswer BackBehaviour { get { return backBehaviour; } set { backBehaviour = value; } }

	public SpeechStep.EBody SpeechBody { get { return speechBody; } set { speechBody = value; } }
	public SpeechPlayerMission.ECurtainType CurtainType { get { return curtainType; } set { curtainType = value; } }
	public Transaction OutcomeTransaction { get { return outcomeTransaction; } set { outcomeTransaction = value; } }
	public bool ShowChapterInfo { get { return showChapterInfo; } set { showChapterInfo = value; } }
	public string SfxToPlay { get { return sfxToPlay; } set { sfxToPlay = value; } }
	public EAnswer Answer { get { return answer; } }

	public void AddDescription(SSString _text)
	{
		descriptions.Add(_text);
	}

	public void AddOption(SSString _text, SpeechOption.EIconType _iconType, EAnswer _answer)
	{
		OptionData option = new OptionData();
		option.text = _text;
		option.iconType = _iconType;
		option.answer = _answer;
		options.Add(option);
		speechBody = SpeechStep.EBody.OptionsSet;
	}

	/// <summary>
	/// Like Perform, with a callback for the option the player picks, called before the task is
	/// done.
	/// </summary>
	public void Perform(EventDelegate.Callback _onDone, OnOption _onOption)
	{
		onOptionOnce = _onOption;
		Perform(_onDone);
	}

	protected override void ExtendedPerform()
	{
		answer = EAnswer.None;
		answerOptionId = -1;

		UISceneController uiSceneController = UISceneController.Instance;
		if(uiSceneController != null && uiSceneController.speechPlayerMission != null)
		{
			// One-shot, so the listener leaves the event list after the click is dispatched,
			// never during it.
			EventManager.Instance.AddEventListener(EventManager.EventName.SpeechClickOnOption, this, true);
			uiSceneController.PlaySpeechMission(this, OnPlaySequenceDone);
		}
		else
		{
			NotifyDone();
		}
	}

	private void OnPlaySequenceDone()
	{
		onOptionOnce = null;
		NotifyDone();
	}

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.SpeechClickOnOption:
				SpeechClickOnOption click = _ev as SpeechClickOnOption;
				if(IsPerforming && click != null && answerOptionId == -1)
				{
					SelectOption(click.optionId);
				}
				break;
		}
	}

	/// <summary>
	/// Keeps the answer (an id of -1, sent by Back, takes BackBehaviour), tells the listeners and
	/// makes the speech leave the screen; the task is done when it has left.
	/// </summary>
	private void SelectOption(int _optionId)
	{
		answerOptionId = _optionId;
		answer = (_optionId >= 0 && _optionId < options.Count) ? options[_optionId].answer : backBehaviour;

		if(onOptionOnce != null)
		{
			onOptionOnce(_optionId, answer);
		}

		if(onOption != null)
		{
			onOption(_optionId, answer);
		}

		SpeechExitSequence exitSequence = new SpeechExitSequence();
		exitSequence.speechTask = this;
		exitSequence.onPlaySequenceDone = OnPlaySequenceDone;
		EventManager.Instance.DispatchEvent(exitSequence);
	}

	public override void Clear()
	{
		base.Clear();
		onOption = null;
		onOptionOnce = null;
	}
}
