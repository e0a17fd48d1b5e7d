// Stand-in for org.valdemex.localnotifications.UbiNotification (the local notifications plug-in's
// Java class, reached through AndroidJavaClass): a device's schedule of local notifications, kept,
// listed and cancelled by type and sku. Nothing is shown and the game is never started from one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace org.valdemex.localnotifications
{
	public static class UbiNotification
	{
		public static bool startedFromNotification = false;
		public static string startedFromNotification_type = null;
		public static string startedFromNotification_sku = null;

		/// <summary>The kept notifications in the order they were scheduled: type, sku, when due, text.</summary>
		private static readonly List<(string type, string sku, DateTime due, string text)> scheduled = new List<(string, string, DateTime, string)>();

		public static void Initialise(string senderId, AndroidJavaObject activity, AndroidJavaProxy listener)
		{
		}

		/// <summary>A notification of the same type and sku replaces the one kept.</summary>
		public static void ScheduleLocalNotification(long milliseconds, string type, string sku, string text)
		{
			CancelScheduledLocalNotification(type, sku);
			scheduled.Add((type, sku, DateTime.Now.AddMilliseconds(milliseconds), text));
		}

		public static void CancelScheduledLocalNotifications(string type)
		{
			scheduled.RemoveAll(n => n.type == type);
		}

		public static void CancelScheduledLocalNotification(string type, string sku)
		{
			scheduled.RemoveAll(n => n.type == type && n.sku == sku);
		}

		/// <summary>The skus of the kept notifications of the type.</summary>
		public static List<string> GetScheduledLocalNotifications(string type)
		{
			return scheduled.FindAll(n => n.type == type).ConvertAll(n => n.sku);
		}
	}
}
