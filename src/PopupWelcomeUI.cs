using System.Collections;
using UnityEngine;

/// <summary>
/// The welcome popup: a title, a message, an icon loaded from a URL, and an accept button (plus a
/// cancel one when it does something else). A button does its action, then the popup closes.
/// </summary>
public class PopupWelcomeUI : Popup
{
	public UILabel titleLabel;
	public UILabel messageLabel;
	public UILabel acceptLabel;
	public UILabel cancelLabel;
	public GameObject cancelButton;
	public UITexture icon;

	private WelcomePopupsManager.ButtonAction acceptAction;
	private WelcomePopupsManager.ButtonAction cancelAction;

	public void Setup(string _title, string _message, WelcomePopupsManager.ButtonAction _accept, WelcomePopupsManager.ButtonAction _cancel, string _iconURL)
	{
		acceptAction = _accept;
		cancelAction = _cancel;

		SetLabel(titleLabel, _title);
		SetLabel(messageLabel, _message);
		SetLabel(acceptLabel, (_accept != null) ? _accept.label : null);
		SetLabel(cancelLabel, (_cancel != null) ? _cancel.label : null);

		// A popup with a single button uses it for both answers.
		if(cancelButton != null)
		{
			cancelButton.SetActive(_cancel != null && _cancel != _accept);
		}

		if(icon != null)
		{
			icon.gameObject.SetActive(!string.IsNullOrEmpty(_iconURL));
			if(!string.IsNullOrEmpty(_iconURL))
			{
				StartCoroutine(LoadIcon(_iconURL));
			}
		}
	}

	private static void SetLabel(UILabel _label, string _text)
	{
		if(_label != null)
		{
			_label.text = (_text != null) ? _text : string.Empty;
		}
	}

	private IEnumerator LoadIcon(string _url)
	{
		WWW www = new WWW(_url);
		yield return www;
		if(string.IsNullOrEmpty(www.error) && icon != null)
		{
			icon.mainTexture = www.texture;
		}
	}

	public void OnAcceptButton()
	{
		OnButton(acceptAction);
	}

	public void OnCancelButton()
	{
		OnButton(cancelAction);
	}

	public override void OnBackPressed()
	{
		OnButton(cancelAction);
	}

	private void OnButton(WelcomePopupsManager.ButtonAction _action)
	{
		if(!IsClosed())
		{
			Close();
			WelcomePopupsManager.PerformButtonAction(_action);
		}
	}
}
