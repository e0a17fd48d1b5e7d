using UnityEngine;

/// <summary>
/// One answer of a speech's options body: its text and icon. A click tells the speech which option
/// was picked.
/// </summary>
public class SpeechOption : MonoBehaviour
{
	public enum EIconType
	{
		Ok = 0,
		No,
		Info,
		Back
	}

	public UILabel label;
	public UISprite icon;

	private int optionId = -1;
	private GameObject optionsContainer;

	public int OptionId
	{
		get { return optionId; }
	}

	public void Setup(int _optionId, SpeechTask.OptionData _option, GameObject _optionsContainer)
	{
		optionId = _optionId;
		optionsContainer = _optionsContainer;
		if(label != null && _option.text != null)
		{
			label.text = _option.text.Text;
		}
		if(icon != null)
		{
			icon.spriteName = "icon_" + _option.iconType.ToString().ToLowerInvariant();
		}
	}

	void OnClick()
	{
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickSpeechOption);

		SpeechClickOnOption click = new SpeechClickOnOption();
		click.optionId = optionId;
		click.optionsContainer = optionsContainer;
		EventManager.Instance.DispatchEvent(click);
	}
}
