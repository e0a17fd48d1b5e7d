// Stand-in for the MobileAppTracking SDK's MATBinding (MobileAppTracking for Unity): logs each call
// instead of sending it.
using UnityEngine;

/// <summary>
/// Install and action tracking; each call is written to the log with Debug.Log.
/// </summary>
public static class MATBinding
{
	private const string LOG_TAG = "[MAT stand-in] ";

	public static void Init(string advertiserId, string conversionKey)
	{
		Debug.Log(LOG_TAG + "Init advertiser " + advertiserId);
	}

	public static void SetUserId(string userId)
	{
		Debug.Log(LOG_TAG + "SetUserId " + userId);
	}

	public static void SetExistingUser(bool isExistingUser)
	{
		Debug.Log(LOG_TAG + "SetExistingUser " + isExistingUser);
	}

	public static void MeasureSession()
	{
		Debug.Log(LOG_TAG + "MeasureSession");
	}

	public static void MeasureAction(string eventName)
	{
		Debug.Log(LOG_TAG + "MeasureAction " + eventName);
	}

	public static void MeasureActionWithRevenue(string eventName, double revenue, string currencyCode, string refId)
	{
		Debug.Log(LOG_TAG + "MeasureActionWithRevenue " + eventName + " " + revenue + " " + currencyCode + " " + refId);
	}
}
