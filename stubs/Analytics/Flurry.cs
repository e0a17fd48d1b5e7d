// Stand-in for the Flurry SDK's Flurry (Flurry analytics for Unity, namespace Analytics): logs each
// call instead of sending it.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// The analytics calls the game makes through Flurry.Instance.
	/// </summary>
	public interface IAnalytics
	{
		void StartSession(string iosApiKey, string androidApiKey);

		void LogUserID(string userId);

		void LogEvent(string eventId, Dictionary<string, string> parameters);

		void SetLogLevel(LogLevel level);
	}

	/// <summary>
	/// Flurry's log level; only ERROR is used.
	/// </summary>
	public enum LogLevel
	{
		ERROR
	}

	/// <summary>
	/// Each call is written to the log with Debug.Log; nothing is sent.
	/// </summary>
	public class Flurry : IAnalytics
	{
		private const string LOG_TAG = "[Flurry stand-in] ";

		private static Flurry instance;

		public static IAnalytics Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Flurry();
				}
				return instance;
			}
		}

		private Flurry()
		{
		}

		public void StartSession(string iosApiKey, string androidApiKey)
		{
			Debug.Log(LOG_TAG + "StartSession");
		}

		public void LogUserID(string userId)
		{
			Debug.Log(LOG_TAG + "LogUserID " + userId);
		}

		public void LogEvent(string eventId, Dictionary<string, string> parameters)
		{
			StringBuilder sb = new StringBuilder(LOG_TAG + "LogEvent " + eventId);
			if (parameters != null)
			{
				foreach (KeyValuePair<string, string> pair in parameters)
				{
					sb.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
				}
			}
			Debug.Log(sb.ToString());
		}

		public void SetLogLevel(LogLevel level)
		{
			Debug.Log(LOG_TAG + "SetLogLevel " + level);
		}
	}
}
