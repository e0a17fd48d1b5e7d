using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues the welcome popups the server's customizer sends (a title, a message, an icon and one
/// or two buttons) and shows them one by one, as flow tasks of the city and the tavern.
/// </summary>
public class WelcomePopupsManager
{
	public enum EButtonAction
	{
		Close,
		OpenShop,
		OpenURL,
		Reward
	}

	/// <summary>
	/// What a button of a welcome popup says and does.
	/// </summary>
	public class ButtonAction
	{
		public EButtonAction action;
		public string label;
		public string url;
		/// <summary>
		/// The reward, as a raw transaction ("pc:10").
		/// </summary>
		public string paramValue;
		public long customizationCode;
		public string popupType;
	}

	private class WelcomePopupData
	{
		public string title;
		public string message;
		public ButtonAction accept;
		public ButtonAction cancel;
		public string iconURL;
	}

	private Queue<WelcomePopupData> pendingPopups = new Queue<WelcomePopupData>();

	public void Init()
	{
		pendingPopups.Clear();
	}

	public void AddWelcomePopup(string _title, string _message, ButtonAction _accept, ButtonAction _cancel, string _iconURL)
	{
		WelcomePopupData data = new WelcomePopupData();
		data.title = _title;
		data.message = _message;
		data.accept = _accept;
		data.cancel = _cancel;
		data.iconURL = _iconURL;
		pendingPopups.Enqueue(data);
	}

	public bool HasWelcomePopupsPending()
	{
		return pendingPopups.Count > 0;
	}

	/// <summary>
	/// The next queued popup as a task that is done when it closes, or null when none is queued.
	/// </summary>
	public Task GetWelcomePopupTask()
	{
		Task task = null;
		if(pendingPopups.Count > 0)
		{
			WelcomePopupData data = pendingPopups.Dequeue();
			PopupWelcomeUI popup = InstanceManager.PopupFactory.GetWelcome();
			if(popup != null)
			{
				popup.Setup(data.title, data.message, data.accept, data.cancel, data.iconURL);
				task = InstanceManager.TaskManager.GetOpenPopupTask(popup);
			}
		}

		return task;
	}

	public static ButtonAction GetButtonAction_Close(string _label)
	{
		return CreateButtonAction(EButtonAction.Close, _label);
	}

	public static ButtonAction GetButtonAction_OpenShop(string _label)
	{
		return CreateButtonAction(EButtonAction.OpenShop, _label);
	}

	public static ButtonAction GetButtonAction_OpenURL(string _label, string _url)
	{
		ButtonAction buttonAction = CreateButtonAction(EButtonAction.OpenURL, _label);
		buttonAction.url = _url;
		return buttonAction;
	}

	public static ButtonAction GetButtonAction_Reward(string _label, string _paramValue, long _customizationCode, string _popupType)
	{
		ButtonAction buttonAction = CreateButtonAction(EButtonAction.Reward, _label);
		buttonAction.paramValue = _paramValue;
		buttonAction.customizationCode = _customizationCode;
		buttonAction.popupType = _popupType;
		return buttonAction;
	}

	private static ButtonAction CreateButtonAction(EButtonAction _action, string _label)
	{
		ButtonAction buttonAction = new ButtonAction();
		buttonAction.action = _action;
		buttonAction.label = _label;
		return buttonAction;
	}

	/// <summary>
	/// Does what the pressed button says: open the shop or a page, or give the reward and tell the
	/// server.
	/// </summary>
	public static void PerformButtonAction(ButtonAction _buttonAction)
	{
		if(_buttonAction == null)
		{
			return;
		}

		switch(_buttonAction.action)
		{
			case EButtonAction.OpenShop:
				InstanceManager.PopupManager.OpenShop();
				break;

			case EButtonAction.OpenURL:
				if(!string.IsNullOrEmpty(_buttonAction.url))
				{
					Application.OpenURL(_buttonAction.url);
				}
				break;

			case EButtonAction.Reward:
				if(!string.IsNullOrEmpty(_buttonAction.paramValue))
				{
					Transaction transaction = Transaction.GetTransaction();
					transaction.JoinRaw(_buttonAction.paramValue, false);
					transaction.Perform();
					InstanceManager.RequestNetwork.CustomizerReward(_buttonAction.customizationCode, _buttonAction.popupType, transaction);
				}
				break;
		}
	}
}
