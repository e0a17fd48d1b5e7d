// Stand-in for the Omniata SDK's Omniata (Omniata analytics for Unity, namespace OmniataSDK): logs each
// call instead of sending it.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace OmniataSDK
{
	/// <summary>
	/// Each tracking call is written to the log with Debug.Log; nothing is sent.
	/// </summary>
	public class Omniata
	{
		public enum LogLevel
		{
			NONE,
			TEST
		}

		private const string LOG_TAG = "[Omniata stand-in] ";

		private static Omniata instance;

		public static Omniata Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Omniata();
				}
				return instance;
			}
		}

		private Omniata()
		{
		}

		public void appDidLaunch(string apiKey, string userId, string appName, LogLevel logLevel)
		{
			Debug.Log(LOG_TAG + "appDidLaunch user " + userId + " app " + appName + " log " + logLevel);
		}

		public void EnableOmPushNotifications(string deviceToken)
		{
			Debug.Log(LOG_TAG + "EnableOmPushNotifications " + deviceToken);
		}

		public void TrackOmLoad()
		{
			Debug.Log(LOG_TAG + "TrackOmLoad");
		}

		public void TrackOmRevenue(double total, string currencyCode)
		{
			Debug.Log(LOG_TAG + "TrackOmRevenue " + total + " " + currencyCode);
		}

		public void TrackOm(string eventType, Dictionary<string, string> parameters)
		{
			StringBuilder sb = new StringBuilder(LOG_TAG + "TrackOm " + eventType);
			if (parameters != null)
			{
				foreach (KeyValuePair<string, string> pair in parameters)
				{
					sb.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
				}
			}
			Debug.Log(sb.ToString());
		}
	}
}
