using UnityEngine;
using System;

/// <summary>
/// Screenshots of the game view and sharing them. No share service is available here, so sharing
/// logs the file and finishes at once.
/// </summary>
public static class CameraUtils
{
	private const string SCREENSHOT_NAME = "screenshot.png";

	/// <summary>
	/// Captures the screen to a file in persistentDataPath and returns its path.
	/// </summary>
	public static string CaptureScreenShot()
	{
		string path = Application.persistentDataPath + "/" + SCREENSHOT_NAME;
		Application.CaptureScreenshot(path);
		return path;
	}

	public static void ShareScreenshot(string _path, Action _onDone)
	{
		Debug.Log("[CameraUtils] no share service; screenshot left at " + _path);
		if(_onDone != null)
		{
			_onDone();
		}
	}
}
