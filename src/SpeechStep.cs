using System.Collections.Generic;

/// <summary>
/// One step of a speech sequence, played by the SpeechView of its anchor: a character enters or
/// leaves, says a text, waits, or shows a body (options to answer, or a reward).
/// </summary>
public class SpeechStep
{
	public enum EAction
	{
		None = 0,
		Enter,
		Exit,
		ChangeCharacter,
		Talk,
		Wait,
		ShutUp,
		ShowBody,
		HideBody
	}

	public enum EAnchor
	{
		BottomLeft = 0,
		TopLeft
	}

	public enum EBody
	{
		None = 0,
		OptionsSet,
		ShowMissionReward,
		ShowMissionStepReward
	}

	/// <summary>
	/// A body with the options the player can answer; Back answers backBehaviour.
	/// </summary>
	public class OptionsBody : SpeechBody
	{
		public const string PREFAB_SKU = "SpeechBodyOptions";

		public List<SpeechTask.OptionData> options = new List<SpeechTask.OptionData>();
		public Transaction outcomeTransaction;
		public SpeechTask.EAnswer backBehaviour;

		public OptionsBody() : base(EBody.OptionsSet, PREFAB_SKU)
		{
		}

		public override void SetupView(SpeechBodyView _view)
		{
			_view.SetupOptions(options, outcomeTransaction);
		}

		public override void Clear()
		{
			options.Clear();
			outcomeTransaction = null;
			backBehaviour = SpeechTask.EAnswer.Back;
		}
	}

	/// <summary>
	/// A body showing the reward of a mission or of a mission's step; a tap collects it.
	/// </summary>
	public class RewardBody : SpeechBody
	{
		public const string PREFAB_SKU = "SpeechBodyReward";

		public Transaction outcomeTransaction;
		public bool showChapterInfo;

		public RewardBody(EBody _body) : base(_body, PREFAB_SKU)
		{
		}

		public void SetBody(EBody _body)
		{
			body = _body;
		}

		public override void SetupView(SpeechBodyView _view)
		{
			_view.SetupReward(body, outcomeTransaction, showChapterInfo);
		}

		public override void Clear()
		{
			outcomeTransaction = null;
			showChapterInfo = false;
		}
	}

	public EAction action;
	public EAnchor anchor;
	/// <summary>
	/// The body a ShowBody step shows; null for every other step.
	/// </summary>
	public SpeechBody body;
	public string characterSku;
	public SSString text;
	public string sfxToPlay;
	public bool waitForInput;
	/// <summary>
	/// Seconds a Wait lasts; a negative time, or int.MaxValue, means until a tap.
	/// </summary>
	public float time;

	private OptionsBody optionsBody;
	private RewardBody rewardBody;

	public SpeechStep()
	{
		Clear();
	}

	public void Clear()
	{
		action = EAction.None;
		anchor = EAnchor.BottomLeft;
		body = null;
		characterSku = null;
		text = null;
		sfxToPlay = null;
		waitForInput = false;
		time = -1f;
		if(optionsBody != null)
		{
			optionsBody.Clear();
		}
		if(rewardBody != null)
		{
			rewardBody.Clear();
		}
	}

	private void Setup(EAction _action, EAnchor _anchor)
	{
		Clear();
		action = _action;
		anchor = _anchor;
	}

	/// <summary>
	/// The character comes on screen, saying _text when given.
	/// </summary>
	public void SetupEnter(EAnchor _anchor, string _characterSku, SSString _text, string _sfxToPlay)
	{
		Setup(EAction.Enter, _anchor);
		characterSku = _characterSku;
		text = _text;
		sfxToPlay = _sfxToPlay;
	}

	public void SetupExit(EAnchor _anchor)
	{
		Setup(EAction.Exit, _anchor);
	}

	/// <summary>
	/// Another character of the same context takes the place of the one on screen.
	/// </summary>
	public void SetupChangeCharacter(EAnchor _anchor, string _characterSku)
	{
		Setup(EAction.ChangeCharacter, _anchor);
		characterSku = _characterSku;
	}

	public void SetupTalk(EAnchor _anchor, SSString _text, string _sfxToPlay)
	{
		Setup(EAction.Talk, _anchor);
		text = _text;
		sfxToPlay = _sfxToPlay;
	}

	public void SetupWait(EAnchor _anchor, bool _waitForInput, float _time)
	{
		Setup(EAction.Wait, _anchor);
		waitForInput = _waitForInput;
		time = _time;
	}

	/// <summary>
	/// The character stops talking at once, so a new text can start.
	/// </summary>
	public void SetupShutUp(EAnchor _anchor)
	{
		Setup(EAction.ShutUp, _anchor);
	}

	public void SetupHideBody(EAnchor _anchor)
	{
		Setup(EAction.HideBody, _anchor);
	}

	public void SetupBodyShowOptions(EAnchor _anchor, List<SpeechTask.OptionData> _options, Transaction _outcomeTransaction, SpeechTask.EAnswer _backBehaviour)
	{
		Setup(EAction.ShowBody, _anchor);
		if(optionsBody == null)
		{
			optionsBody = new OptionsBody();
		}
		if(_options != null)
		{
			optionsBody.options.AddRange(_options);
		}
		optionsBody.outcomeTransaction = _outcomeTransaction;
		optionsBody.backBehaviour = _backBehaviour;
		body = optionsBody;
	}

	public void SetupBodyShowMissionReward(EAnchor _anchor, EBody _body, Transaction _outcomeTransaction, bool _showChapterInfo)
	{
		Setup(EAction.ShowBody, _anchor);
		if(rewardBody == null)
		{
			rewardBody = new RewardBody(_body);
		}
		rewardBody.SetBody(_body);
		rewardBody.outcomeTransaction = _outcomeTransaction;
		rewardBody.showChapterInfo = _showChapterInfo;
		// A reward stays until the player taps it.
		waitForInput = true;
		body = rewardBody;
	}

	/// <summary>
	/// The step ends with a tap: a Wait for input, or a reward shown.
	/// </summary>
	public bool IsWaitingForInput()
	{
		return (action == EAction.Wait && (waitForInput || time < 0f || time >= int.MaxValue)) || (action == EAction.ShowBody && waitForInput);
	}
}
