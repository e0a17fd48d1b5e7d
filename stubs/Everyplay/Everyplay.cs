// Stand-in for the Everyplay SDK's Everyplay (Everyplay gameplay recording for Unity): recording is not
// supported here.
using UnityEngine;

/// <summary>
/// Recording is unsupported: the checks answer false, the calls only log, and ReadyForRecording is
/// never raised.
/// </summary>
public static class Everyplay
{
	public delegate void ReadyForRecordingDelegate(bool enabled);

	private const string LOG_TAG = "[Everyplay stand-in] ";

	// Recording is never ready, so this is never raised.
	#pragma warning disable CS0067
	public static event ReadyForRecordingDelegate ReadyForRecording;
	#pragma warning restore CS0067

	public static bool IsSupported()
	{
		return false;
	}

	public static bool IsRecordingSupported()
	{
		return false;
	}

	public static bool IsRecording()
	{
		return false;
	}

	public static void StartRecording()
	{
		Debug.Log(LOG_TAG + "StartRecording: recording is not supported");
	}

	public static void StopRecording()
	{
		Debug.Log(LOG_TAG + "StopRecording: recording is not supported");
	}

	public static void TakeThumbnail()
	{
		Debug.Log(LOG_TAG + "TakeThumbnail: recording is not supported");
	}

	public static void ShowSharingModal()
	{
		Debug.Log(LOG_TAG + "ShowSharingModal: recording is not supported");
	}

	public static void SetThumbnailTargetTexture(Texture2D texture)
	{
		Debug.Log(LOG_TAG + "SetThumbnailTargetTexture: recording is not supported");
	}
}
