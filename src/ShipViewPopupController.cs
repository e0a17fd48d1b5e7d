/*
 * Shares a screenshot of the ship view. It deactivates every object in objectsToHide, captures the
 * screen, and passes the file path to the share call. The objects stay hidden until the share call
 * invokes ShareDone, which reactivates them all.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipViewPopupController : MonoBehaviour {
	/// <summary>
	/// The objects to hide when making the screenshot.
	/// </summary>
	public List<Transform>			objectsToHide;

	public void OnShareButtonPressed()
	{
		foreach( Transform trans in objectsToHide )
		{
			// Hidden before the capture so they are left out of the screenshot.
			trans.gameObject.SetActive( false );
		}

		string screenshotPath = CameraUtils.CaptureScreenShot();
		CameraUtils.ShareScreenshot( screenshotPath, ShareDone );
	}

	private void ShareDone()
	{
		foreach( Transform trans in objectsToHide )
		{
			trans.gameObject.SetActive( true );
		}
	}
}
