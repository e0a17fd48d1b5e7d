/*
 * Popup that shows its root and an input-blocking collider when it opens, and hides both when its
 * close animation ends, before running the base close handling.
 */
using UnityEngine;

public class LinkDevicesUI : Popup
{
	public Collider inputBloquer;

	protected override void ExtendedOpen ()
	{
		root.SetActive(true);
		inputBloquer.gameObject.SetActive (true);
	}

	protected override void OnCloseAnimationDone()
	{
		root.SetActive(false);
		inputBloquer.gameObject.SetActive (false);
		base.OnCloseAnimationDone ();
	}

	public void OnClosePopup()
	{
		Close(false);
	}
}
