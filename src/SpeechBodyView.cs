using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The view of a speech body (Prefabs/Speech/&lt;sku&gt;): the options to answer, one SpeechOption
/// each, or the reward of a mission with its currencies.
/// </summary>
public class SpeechBodyView : MonoBehaviour
{
	private const string OPTION_PREFAB = "Prefabs/Speech/SpeechOption";

	public Transform optionsRoot;
	public UILabel rewardSCLabel;
	public UILabel rewardPCLabel;
	public UILabel titleLabel;
	public GameObject chapterInfo;

	private SpeechStep.EBody body = SpeechStep.EBody.None;
	private List<SpeechOption> options = new List<SpeechOption>();
	private int depth;

	public void SetupOptions(List<SpeechTask.OptionData> _options, Transaction _outcomeTransaction)
	{
		body = SpeechStep.EBody.OptionsSet;
		ShowReward(_outcomeTransaction);

		Transform parent = (optionsRoot != null) ? optionsRoot : transform;
		GameObject prefab = Resources.Load(OPTION_PREFAB) as GameObject;
		for(int i = 0; i < _options.Count; i++)
		{
			GameObject go;
			if(prefab != null)
			{
				go = NGUITools.AddChild(parent.gameObject, prefab);
			}
			else
			{
				go = new GameObject();
				NGUITools.SetParentToChild(parent.gameObject, go);
			}
			go.name = "Option_" + i;

			SpeechOption option = go.GetComponent<SpeechOption>();
			if(option == null)
			{
				option = go.AddComponent<SpeechOption>();
			}
			if(option.label == null)
			{
				option.label = go.AddComponent<UILabel>();
			}
			option.label.depth = depth + 1;
			option.Setup(i, _options[i], gameObject);
			options.Add(option);
		}

		UIGrid grid = (optionsRoot != null) ? optionsRoot.GetComponent<UIGrid>() : null;
		if(grid != null)
		{
			grid.Reposition();
		}
	}

	public void SetupReward(SpeechStep.EBody _body, Transaction _outcomeTransaction, bool _showChapterInfo)
	{
		body = _body;
		ShowReward(_outcomeTransaction);
		if(titleLabel != null)
		{
			titleLabel.Tid = (_body == SpeechStep.EBody.ShowMissionReward) ? "TID_SPEECH_MISSION_REWARD" : "TID_SPEECH_MISSION_STEP_REWARD";
		}
		if(chapterInfo != null)
		{
			chapterInfo.SetActive(_showChapterInfo);
		}
	}

	private void ShowReward(Transaction _transaction)
	{
		long sc = (_transaction == null) ? 0 : _transaction.GetOriginalSoftCurrency();
		long pc = (_transaction == null) ? 0 : _transaction.GetOriginalPremiumCurrency();
		if(rewardSCLabel != null)
		{
			rewardSCLabel.text = sc.ToString();
			rewardSCLabel.gameObject.SetActive(sc != 0);
		}
		if(rewardPCLabel != null)
		{
			rewardPCLabel.text = pc.ToString();
			rewardPCLabel.gameObject.SetActive(pc != 0);
		}
	}

	/// <summary>
	/// A tap on a reward collects it.
	/// </summary>
	public void OnTap()
	{
		if(body == SpeechStep.EBody.ShowMissionReward || body == SpeechStep.EBody.ShowMissionStepReward)
		{
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickSpeechReward);
		}
	}

	/// <summary>
	/// A tap on the reward itself (the speech's tap collider is off while a body shows) is a tap on
	/// the speech that shows it.
	/// </summary>
	public void OnRewardTap()
	{
		GetComponentInParent<SpeechPlayer>().OnTap();
	}

	/// <summary>
	/// Back on the options answers as the speech's back behaviour (option -1).
	/// </summary>
	public void OnBack()
	{
		if(body == SpeechStep.EBody.OptionsSet)
		{
			SpeechClickOnOption click = new SpeechClickOnOption();
			click.optionId = -1;
			click.optionsContainer = gameObject;
			EventManager.Instance.DispatchEvent(click);
		}
	}

	public void SetDepth(int _depth)
	{
		depth = _depth;
		for(int i = 0; i < options.Count; i++)
		{
			if(options[i].label != null)
			{
				options[i].label.depth = _depth + 1;
			}
		}
	}
}
