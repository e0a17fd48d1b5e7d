using UnityEngine;

/// <summary>
/// The view of one speech anchor: the character's name and text, typed out as it talks, and the
/// body (options or reward) below them. It plays the steps its SpeechPlayer hands it and calls
/// back when each one is over.
/// </summary>
public class SpeechView : MonoBehaviour
{
	private const string CHARACTERS_CATEGORY = "characters";

	public UILabel nameLabel;
	public UILabel textLabel;
	public Transform bodyRoot;
	public float charactersPerSecond = 60f;
	public float transitionTime = 0.25f;

	private SpeechStep step;
	private SpeechStep.EAction action = SpeechStep.EAction.None;
	private bool waitsForInput;
	private float waitTime;
	private float timer;
	private EventDelegate.Callback onStepDone;

	private string fullText;
	private float charactersShown;
	private bool isTalking;
	private GameObject bodyObject;
	private SpeechBodyView bodyView;
	private int depth;

	/// <summary>
	/// The sku of the prefab the view was made from; its anchors pool views by it.
	/// </summary>
	public string Sku { get; set; }

	public void SetupStep(SpeechStep _step, EventDelegate.Callback _onStepDone)
	{
		// What the step asks is copied: the step goes back to its pool as soon as it is done.
		step = _step;
		action = _step.action;
		waitsForInput = _step.IsWaitingForInput();
		waitTime = _step.time;
		onStepDone = _onStepDone;
		timer = 0f;

		switch(action)
		{
			case SpeechStep.EAction.Enter:
				gameObject.SetActive(true);
				SetCharacter(_step.characterSku);
				SetText((_step.text == null) ? string.Empty : _step.text.Text, false);
				if(!string.IsNullOrEmpty(_step.sfxToPlay) && InstanceManager.AudioManager != null)
				{
					InstanceManager.AudioManager.PlayClip(_step.sfxToPlay);
				}
				break;

			case SpeechStep.EAction.ChangeCharacter:
				SetCharacter(_step.characterSku);
				break;

			case SpeechStep.EAction.Talk:
				SetText((_step.text == null) ? string.Empty : _step.text.Text, true);
				if(!string.IsNullOrEmpty(_step.sfxToPlay) && InstanceManager.AudioManager != null)
				{
					InstanceManager.AudioManager.PlayClip(_step.sfxToPlay);
				}
				break;

			case SpeechStep.EAction.ShutUp:
				isTalking = false;
				break;

			case SpeechStep.EAction.ShowBody:
				ShowBody(_step.body);
				break;

			case SpeechStep.EAction.HideBody:
				HideBody();
				break;

			case SpeechStep.EAction.Exit:
				isTalking = false;
				HideBody();
				break;
		}
	}

	void Update()
	{
		if(onStepDone == null)
		{
			return;
		}

		timer += Time.deltaTime;
		switch(action)
		{
			case SpeechStep.EAction.Enter:
				if(timer >= transitionTime)
				{
					StepDone();
				}
				break;

			case SpeechStep.EAction.Exit:
				if(timer >= transitionTime)
				{
					SetText(string.Empty, false);
					StepDone();
				}
				break;

			case SpeechStep.EAction.Talk:
				if(isTalking)
				{
					charactersShown += charactersPerSecond * Time.deltaTime;
					if(charactersShown >= fullText.Length)
					{
						isTalking = false;
					}
					RefreshText();
				}
				if(!isTalking)
				{
					StepDone();
				}
				break;

			case SpeechStep.EAction.Wait:
				if(!waitsForInput && timer >= waitTime)
				{
					StepDone();
				}
				break;

			case SpeechStep.EAction.ShowBody:
				// Options end when one is picked, a reward with a tap: the player moves on.
				break;

			default:
				StepDone();
				break;
		}
	}

	/// <summary>
	/// Calls back for the step, unless its player has already left it (a tap or a skip).
	/// </summary>
	private void StepDone()
	{
		SpeechStep doneStep = step;
		EventDelegate.Callback callback = onStepDone;
		step = null;
		onStepDone = null;
		action = SpeechStep.EAction.None;

		SpeechPlayer player = GetComponentInParent<SpeechPlayer>();
		if(callback != null && (player == null || player.GetCurrentStep() == doneStep))
		{
			callback();
		}
	}

	private void SetCharacter(string _characterSku)
	{
		if(nameLabel != null)
		{
			DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(CHARACTERS_CATEGORY, _characterSku);
			string tidName = (def == null) ? null : def.Get("tidName");
			if(string.IsNullOrEmpty(tidName))
			{
				nameLabel.text = string.Empty;
			}
			else
			{
				nameLabel.Tid = tidName;
			}
		}
	}

	private void SetText(string _text, bool _typed)
	{
		fullText = _text ?? string.Empty;
		isTalking = _typed && fullText.Length > 0;
		charactersShown = isTalking ? 0f : fullText.Length;
		RefreshText();
	}

	private void RefreshText()
	{
		if(textLabel != null)
		{
			int count = Mathf.Min(fullText.Length, Mathf.FloorToInt(charactersShown));
			textLabel.text = fullText.Substring(0, count);
		}
	}

	public bool IsTalking()
	{
		return isTalking;
	}

	/// <summary>
	/// Shows the whole text at once; the Talk step ends on the next frame.
	/// </summary>
	public void SkipTalking()
	{
		if(isTalking)
		{
			isTalking = false;
			charactersShown = fullText.Length;
			RefreshText();
		}
	}

	/// <summary>
	/// A feedback view can be told to stop while it talks or waits, not while it comes or goes.
	/// </summary>
	public bool CanShutUp()
	{
		return gameObject.activeSelf && action != SpeechStep.EAction.Enter && action != SpeechStep.EAction.Exit;
	}

	public bool IsShowingBody()
	{
		return bodyView != null;
	}

	private void ShowBody(SpeechBody _body)
	{
		HideBody();
		if(_body == null)
		{
			return;
		}

		GameObject prefab = _body.GetBodyPrefab();
		Transform parent = (bodyRoot != null) ? bodyRoot : transform;
		if(prefab != null)
		{
			bodyObject = NGUITools.AddChild(parent.gameObject, prefab);
		}
		else
		{
			bodyObject = new GameObject("SpeechBody");
			NGUITools.SetParentToChild(parent.gameObject, bodyObject);
		}
		bodyView = bodyObject.GetComponent<SpeechBodyView>();
		if(bodyView == null)
		{
			bodyView = bodyObject.AddComponent<SpeechBodyView>();
		}
		bodyView.SetDepth(depth + 1);
		_body.SetupView(bodyView);
	}

	private void HideBody()
	{
		if(bodyObject != null)
		{
			Destroy(bodyObject);
		}
		bodyObject = null;
		bodyView = null;
	}

	public void OnTap()
	{
		if(bodyView != null)
		{
			bodyView.OnTap();
		}
	}

	public void OnBack()
	{
		if(bodyView != null)
		{
			bodyView.OnBack();
		}
	}

	/// <summary>
	/// Draw order of the view's widgets; the body goes above them.
	/// </summary>
	public void SetDepth(int _depth)
	{
		depth = _depth;
		if(nameLabel != null)
		{
			nameLabel.depth = _depth + 1;
		}
		if(textLabel != null)
		{
			textLabel.depth = _depth + 1;
		}
		if(bodyView != null)
		{
			bodyView.SetDepth(_depth + 1);
		}
	}

	public void SetPanelDepth(int _depth)
	{
		UIPanel panel = GetComponent<UIPanel>();
		if(panel != null)
		{
			panel.depth = _depth;
		}
	}

	/// <summary>
	/// Back to how a new view starts, before its anchors keep it for later.
	/// </summary>
	public void ResetView()
	{
		step = null;
		onStepDone = null;
		action = SpeechStep.EAction.None;
		isTalking = false;
		SetText(string.Empty, false);
		HideBody();
	}
}
