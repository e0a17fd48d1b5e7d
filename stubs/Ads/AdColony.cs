// Stand-in for the AdColony SDK's AdColony (AdColony video ads for Unity): no videos are available.
using System;
using UnityEngine;

/// <summary>
/// Video ads. Nothing is ever available; a show call anyway reports "not shown" on a later frame
/// through OnVideoFinished(false) or OnV4VCResult(false, "", 0).
/// </summary>
public static class AdColony
{
	private const string LOG_TAG = "[AdColony stand-in] ";

	public static event Action<bool> OnVideoFinished;
	public static event Action<bool, string, int> OnV4VCResult;

	public static void Configure(string appVersion, string appId, string[] zoneIds)
	{
		Debug.Log(LOG_TAG + "Configure " + appVersion + " app " + appId + " zones " + (zoneIds == null ? string.Empty : string.Join(",", zoneIds)));
	}

	public static void SetCustomID(string customId)
	{
		Debug.Log(LOG_TAG + "SetCustomID " + customId);
	}

	public static bool IsVideoAvailable(string zoneId)
	{
		return false;
	}

	public static bool IsV4VCAvailable(string zoneId)
	{
		return false;
	}

	public static void ShowVideoAd(string zoneId)
	{
		Debug.Log(LOG_TAG + "ShowVideoAd " + zoneId + ": no video");
		AdsDispatcher.Post(delegate()
		{
			if (OnVideoFinished != null)
			{
				OnVideoFinished(false);
			}
		});
	}

	public static void ShowV4VC(bool postPopup, string zoneId)
	{
		Debug.Log(LOG_TAG + "ShowV4VC " + zoneId + ": no video");
		ReportNoReward();
	}

	public static void OfferV4VC(bool postPopup, string zoneId)
	{
		Debug.Log(LOG_TAG + "OfferV4VC " + zoneId + ": no video");
		ReportNoReward();
	}

	private static void ReportNoReward()
	{
		AdsDispatcher.Post(delegate()
		{
			if (OnV4VCResult != null)
			{
				OnV4VCResult(false, string.Empty, 0);
			}
		});
	}
}
