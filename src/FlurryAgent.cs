/*
 * Forwards session start and event logging to the Flurry analytics singleton; session start sets
 * error-only logging, then starts with the key and records the user ID.
 */
using UnityEngine;
using System.Collections.Generic;
using Analytics;

public class FlurryAgent
{
	public static void StartSession(string apiKey, string uid)
	{
		IAnalytics analyticInstance = Flurry.Instance;

		analyticInstance.SetLogLevel(LogLevel.ERROR);
		analyticInstance.StartSession(string.Empty, apiKey);
		analyticInstance.LogUserID(uid);

	}
	public static void EndSession()
	{

	}
	public static void LogEvent(string eventId, Dictionary<string, string> parameters)
	{
		IAnalytics analyticInstance = Flurry.Instance;

		analyticInstance.LogEvent(eventId, parameters);
	}
}
