/*
 * When playTest is ticked, the next Update fills the assigned PopupMessage with fixed title and
 * body text, subscribes OnClosed, enqueues the popup and clears the flag, so each tick runs the
 * test once.
 */
using UnityEngine;

public class PopupSceneTest : MonoBehaviour
{
	public bool playTest = false;
	public PopupMessage popup;

	void Awake()
	{
	}

	private void Update()
	{
		if (playTest)
		{
			SSString title = SSString.GetSSStringTemp(0);
			title.Text = "TITLE";
			SSString body = SSString.GetSSStringTemp(1);
			body.Text = "Body";
			this.popup.SetupMessage(title, body);
			this.popup.onClosed += OnClosed;
			
			InstanceManager.PopupManager.EnqueuePopup(this.popup);
			playTest = false;
		}
	}

	private void OnClosed(Popup _popup)
	{
		Debug.Log("OnClosed");
		_popup.onClosed -= OnClosed;
	}
}
