using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;

#if UNITY_WP8
using GoKit.Utils;
#endif

/// <summary>
/// Notifications manager.
/// </summary>
public sealed class NotificationsManager : MonoBehaviour
{
	private const string DEBUG_TAG = "[NOTIFICATIONS] ";

	#region NODES SKUS IN XML ========================================================================
	public const string NOTIFICATION_TYPE_INACTIVITY 						= "NOTIFICATION_TYPE_INACTIVITY";
	public const string NOTIFICATION_TYPE_SHIP_REPAIR 						= "NOTIFICATION_TYPE_SHIP_REPAIR";
	public const string NOTIFICATION_TYPE_SHIP_UPGRADE 						= "NOTIFICATION_TYPE_SHIP_UPGRADE";
	public const string NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE 			= "NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE";
	public const string NOTIFICATION_TYPE_DAILY_MISSIONS_REWARD_AVAILABLE 	= "NOTIFICATION_TYPE_DAILY_MISSIONS_REWARD_AVAILABLE";
	public const string NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED 	= "NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED";
	public const string NOTIFICATION_TYPE_LEAGUE_ALMOST_EXPIRED 			= "NOTIFICATION_TYPE_LEAGUE_ALMOST_EXPIRED";
	public const string NOTIFICATION_TYPE_LEAGUE_ALMOST_PROMOTED 			= "NOTIFICATION_TYPE_LEAGUE_ALMOST_PROMOTED";
	public const string NOTIFICATION_TYPE_LEAGUE_FINISH_ON_TOP 				= "NOTIFICATION_TYPE_LEAGUE_ON_TOP";
	public const string NOTIFICATION_TYPE_LEAGUE_FINISH_ON_REGULAR 			= "NOTIFICATION_TYPE_LEAGUE_ON_REGULAR";
	public const string NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE 			= "NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE";
	
	#endregion
	private static NotificationsManager instance = null;
	
	private bool debug = true;
	
	private const string KEY_NOTIFICATIONS_TOKEN 		= "NOTIFICATIONS_TOKEN";
	private const string KEY_NOTIFICATIONS_REGISTERED 	= "NOTIFICATIONS_REGISTERED";

	private Dictionary<string, NotificationData> m_notifications = null;
	private string m_remoteNotificationsToken = null;
	private const float NOTIFICATION_REMOTE_WAIT_FOR_TOKEN_TIMEOUT = 20.0f;
	private Coroutine m_registerForNotificationCoroutine = null;
	
	public bool mGameStartedWithNotifications;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="NotificationsManager"/> class.
	/// </summary>
	private NotificationsManager() 
	{
	}

	private void Awake()
	{
		m_remoteNotificationsToken = PlayerPrefs.GetString(KEY_NOTIFICATIONS_TOKEN, string.Empty);
		if(debug)
		{
			Debug.Log(DEBUG_TAG + "---> m_remoteNotificationsToken: '" + m_remoteNotificationsToken + "'");
		}

		m_notifications = new Dictionary<string, NotificationsManager.NotificationData>(10);
		m_notifications.Add(	NOTIFICATION_TYPE_INACTIVITY, 					GetStaticNotification(NOTIFICATION_TYPE_INACTIVITY, true));
		m_notifications.Add(	NOTIFICATION_TYPE_SHIP_REPAIR, 					GetConfigurableNotification(NOTIFICATION_TYPE_SHIP_REPAIR, "TID_SETTINGS_NOTIFICATION_SHIP_REPAIRED"));
		m_notifications.Add(	NOTIFICATION_TYPE_SHIP_UPGRADE, 				GetConfigurableNotification(NOTIFICATION_TYPE_SHIP_UPGRADE, "TID_SETTINGS_NOTIFICATION_SHIP_UPGRADED"));
		m_notifications.Add(	NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE,		GetStaticNotification(NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE, true));
		m_notifications.Add(	NOTIFICATION_TYPE_DAILY_MISSIONS_REWARD_AVAILABLE, GetStaticNotification(NOTIFICATION_TYPE_DAILY_MISSIONS_REWARD_AVAILABLE, true));
		m_notifications.Add(	NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED,	GetStaticNotification(NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED, true));
		m_notifications.Add(	NOTIFICATION_TYPE_LEAGUE_ALMOST_EXPIRED,			GetStaticNotification(NOTIFICATION_TYPE_LEAGUE_ALMOST_EXPIRED, true));
		m_notifications.Add(	NOTIFICATION_TYPE_LEAGUE_ALMOST_PROMOTED,		GetStaticNotification(NOTIFICATION_TYPE_LEAGUE_ALMOST_PROMOTED, true));
		m_notifications.Add(	NOTIFICATION_TYPE_LEAGUE_FINISH_ON_TOP,			GetStaticNotification(NOTIFICATION_TYPE_LEAGUE_FINISH_ON_TOP, true));
		m_notifications.Add(	NOTIFICATION_TYPE_LEAGUE_FINISH_ON_REGULAR,		GetStaticNotification(NOTIFICATION_TYPE_LEAGUE_FINISH_ON_REGULAR, true));
		m_notifications.Add(	NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE,		GetStaticNotification(NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE, true));

		// Make sure all the static notifications are ok
		foreach (KeyValuePair<string, NotificationData> kvp in m_notifications)
		{
			if(!kvp.Value.IsConfigurable)
			{
				if(IsNotificationEnabled(kvp.Key) != kvp.Value.StaticValue)
				{
					SetNotificationEnabled(kvp.Key, kvp.Value.StaticValue);
				}
			}
		}

		mGameStartedWithNotifications = HasReceivedNotifications();

		#if (UNITY_ANDROID && !UNITY_EDITOR)
		AndroidJavaClass ubiNotificationClass 	= new AndroidJavaClass("org.valdemex.localnotifications.UbiNotification");
		AndroidJavaClass playerClass			= new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity 		= playerClass.GetStatic<AndroidJavaObject>("currentActivity");
		
		ubiNotificationClass.CallStatic("Initialise", string.Empty, currentActivity, m_androidRegistrationIDCallback);
		#endif
	}


	private static NotificationData GetConfigurableNotification(string key, string tid)
	{
		NotificationData notificationData = new NotificationData();
		notificationData.SetupConfigurable(key, tid);
		
		return notificationData;
	}
	
	private static NotificationData GetStaticNotification(string key, bool value)
	{
		NotificationData notificationData = new NotificationData();
		notificationData.SetupStatic(key, value);
		
		return notificationData;
	}


	/// <summary>
	/// Gets the instance of NotificationsManager.
	/// </summary>
	/// <value>The instance.</value>
	public static NotificationsManager Instance
	{							
		get
		{
			if(instance == null)
			{
				GameObject xGO 	= new GameObject("Singleton - NotificationsManager");
				instance 						= xGO.AddComponent<NotificationsManager>();
				GameObject.DontDestroyOnLoad(xGO);
			}
			return instance;
		}
	}

	/// <summary>
	/// Gets the notification by key.
	/// </summary>
	/// <returns>The notification by key.</returns>
	/// <param name="notificationKey">Notification key.</param>
	private NotificationData GetNotificationByKey(string notificationKey)
	{
		NotificationData returnValue = null;
		if(m_notifications != null && m_notifications.ContainsKey(notificationKey))
		{
			returnValue = m_notifications[notificationKey];
		}
		return returnValue;
	}

	/// <summary>
	/// Gets the notifications list.
	/// </summary>
	/// <returns>The notifications list.</returns>
	public Dictionary<string, NotificationData> GetNotificationsList()
	{
		return m_notifications;
	}
	
	/// <summary>
	/// Determines whether this instance is notification enabled the specified notificationKey.
	/// </summary>
	/// <returns><c>true</c> if this instance is notification enabled the specified notificationKey; otherwise, <c>false</c>.</returns>
	/// <param name="notificationKey">Notification key.</param>
	public bool IsNotificationEnabled(string notificationKey)
	{
		bool returnValue = false;

		NotificationData notification = GetNotificationByKey(notificationKey);
		if(notification != null)
		{
			int val = PlayerPrefs.GetInt(notificationKey, 1);
			returnValue = val == 0 ? false : true;
		}

		return returnValue;
	}

	/// <summary>
	/// Determines whether this instance is all notifications enabled.
	/// </summary>
	/// <returns><c>true</c> if this instance is all notifications enabled; otherwise, <c>false</c>.</returns>
	public bool AreAllNotificationsEnabled()
	{
		int counter = 0;
		int size = m_notifications.Count;
		foreach (KeyValuePair<string, NotificationData> kvp in m_notifications)
		{
			if(IsNotificationEnabled(kvp.Key)) 
			{
				counter++;
			}

		}
		return size == counter;
	}

	/// <summary>
	/// Sets the notification enabled.
	/// </summary>
	/// <param name="notificationKey">Notification key.</param>
	/// <param name="enabled">If set to <c>true</c> enabled.</param>
	public void SetNotificationEnabled(string notificationKey, bool enabled)
	{
		NotificationData notification = GetNotificationByKey(notificationKey);
		if(notification != null)
		{
			if(!notification.IsConfigurable)
			{
				enabled = notification.StaticValue;
			}
			PlayerPrefs.SetInt(notificationKey, enabled ? 1 : 0);
			if(enabled)
			{
				if(notification.IsConfigurable)
				{
					RegisterForRemoteNotifications();
				}
			}
			else
			{
				ClearNotifications(notificationKey);
			}
		}
	}

	/// <summary>
	/// Sets the all notifications.
	/// </summary>
	/// <param name="enabled">If set to <c>true</c> enabled.</param>
	public void SetAllNotifications(bool enabled)
	{
		foreach (KeyValuePair<string, NotificationData> kvp in m_notifications) 
		{
			SetNotificationEnabled(kvp.Key, enabled);	
		}
	}

	/// <summary>
	/// Cancels all notifications of a type.
	/// </summary>
	public void ClearNotifications(string type)
	{
		#if (UNITY_ANDROID && !UNITY_EDITOR)
		AndroidJavaClass ubiNotificationClass 	= new AndroidJavaClass("org.valdemex.localnotifications.UbiNotification");
		ubiNotificationClass.CallStatic("CancelScheduledLocalNotifications", type);
		#endif
	}
	
	/// <summary>
	/// Cancels a notification.
	/// </summary>
	public void ClearNotification(string type, string sku)
	{
		#if (UNITY_ANDROID && !UNITY_EDITOR)
		AndroidJavaClass ubiNotificationClass 	= new AndroidJavaClass("org.valdemex.localnotifications.UbiNotification");
		ubiNotificationClass.CallStatic("CancelScheduledLocalNotification", type, sku);
		#endif
	}
	
	
	private bool IsNotificationScheduled(string type, string sku)
	{
		bool returnValue = false;

		return returnValue;
	}

	/// <summary>
	/// Sets the inactivity notifications.
	/// </summary>
	public void SetInactivityNotifications()
	{
		ClearInactivityNotifications();
		
		if(IsNotificationEnabled(NOTIFICATION_TYPE_INACTIVITY))
		{
			if(InstanceManager.MyUserData != null && InstanceManager.MyUserData.missionData != null && !InstanceManager.MyUserData.missionData.IsAnySideMissionNotificationScheduled())
			{
				SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"0.16", 	DateTime.Now.AddHours(4.0), 	Localization.Get("TID_NOTIFICATION_INACTIVITY_1"));
				SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"0.50", 	DateTime.Now.AddHours(12.0), 	Localization.Get("TID_NOTIFICATION_INACTIVITY_2"));
				SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"1", 		DateTime.Now.AddDays(1.0), 		Localization.Get("TID_NOTIFICATION_INACTIVITY_3"));
			}

			if (RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.RoomsPackages) 
			{
				double lastFreeRoomPackTime = InstanceManager.ShopManager.LastFreeRoomPackBoughtAtTimeStamp;
				double serverNow = InstanceManager.RequestNetwork.GetServerTime();
				double timeUntilNextPack = RulesManager.Instance.GetFreeRoomPackTime() - (serverNow - lastFreeRoomPackTime);
				if(timeUntilNextPack > 10)
				{
					SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"shopFreePack", 	DateTime.Now.AddSeconds((double)timeUntilNextPack),  	Localization.Get("TID_NOTIFICATION_ROOM_PACK_AVAILABLE"));
				}
			}


			SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"2", 		DateTime.Now.AddDays(2.0), 		Localization.Get("TID_NOTIFICATION_INACTIVITY_4"));
			SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"3", 		DateTime.Now.AddDays(3.0), 		Localization.Get("TID_NOTIFICATION_INACTIVITY_5"));
			SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"7", 		DateTime.Now.AddDays(7.0), 		Localization.Get("TID_NOTIFICATION_INACTIVITY_1"));
			SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"14", 		DateTime.Now.AddDays(14.0), 	Localization.Get("TID_NOTIFICATION_INACTIVITY_2"));
			SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"30", 		DateTime.Now.AddDays(30.0), 	Localization.Get("TID_NOTIFICATION_INACTIVITY_3"));

			SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"60", 		DateTime.Now.AddDays(60.0), 	Localization.Get("TID_NOTIFICATION_INACTIVITY_3"));
			SendLocalNotification(	NOTIFICATION_TYPE_INACTIVITY, 	"90", 		DateTime.Now.AddDays(90.0), 	Localization.Get("TID_NOTIFICATION_INACTIVITY_3"));

			// Cmpute time for expedition and send notification if needed.
			if(InstanceManager.Config.UseFleetManagement())
			{
				FleetManager.ExplorationData[] data = InstanceManager.FleetManager.GetAllExplorationsDatas();
				float minTime = -1;
				float maxTime = -1;
				for(int i =0; data!=null && i<data.Length; i++)
				{
					if(data[i].state == FleetManager.EExplorationState.RUNNING)
					{
						float timeLeft = InstanceManager.FleetManager.GetExplorationTimeLeft(i);
						if(minTime<0 || minTime>timeLeft)
						{
							minTime = timeLeft;
						}
						if(maxTime<0 || maxTime<timeLeft)
						{
							maxTime = timeLeft;
						}
					}
				}

				// Check to avoid adding 2 notifications if both finish almost the same time
				if(Mathf.Abs(maxTime-minTime)<5)
				{
					minTime = -1;
				}

				if(minTime>5)
				{
					SendLocalNotification(NOTIFICATION_TYPE_INACTIVITY, "fleetExplorationMinTime", DateTime.Now.AddSeconds(minTime), Localization.Get("TID_UI_NOTIFICATION_FLEET_FIRST"));
				}
				if(maxTime>5)
				{
					SendLocalNotification(NOTIFICATION_TYPE_INACTIVITY, "fleetExplorationMaxTime", DateTime.Now.AddSeconds(maxTime), Localization.Get("TID_UI_NOTIFICATION_FLEET_ALL"));
				}
			}

		}
	}


	/// <summary>
	/// Add a debug notification for test
	/// </summary>
	/// <param name="seconds"> seconds to wait</param>
	public void Debug_SendDebugNotification(double seconds)
	{
		SendLocalNotification("NOTIFICATION_DEBUG", 	(seconds + "secs"), 	DateTime.Now.AddSeconds(seconds), 	Localization.Get("DEBUG NOTIFICATION"));
	}
	
	/// <summary>
	/// Clears the inactivity notifications.
	/// </summary>
	public void ClearInactivityNotifications()
	{
		if(debug)
		{
			Debug.Log(DEBUG_TAG + "---> NotificationsManager:ClearInactivityNotifications");
		}
		
		ClearNotifications(NOTIFICATION_TYPE_INACTIVITY);
	}
	
	/// <summary>
	/// Sets the ship repair notification.
	/// </summary>
	/// <param name="shipSku">Ship sku.</param>
	/// <param name="seconds">Seconds until notification appears.</param>
	public void SetShipRepairNotification(string shipSku, double seconds)
	{
		if(IsNotificationEnabled(NOTIFICATION_TYPE_SHIP_REPAIR) && !IsNotificationScheduled(NOTIFICATION_TYPE_SHIP_REPAIR, shipSku))
		{
			if(debug)
			{
				Debug.Log(DEBUG_TAG + "---> NotificationsManager:SetShipRepairNotification: sku '" + shipSku + ", seconds: " + seconds);
			}

			SendLocalNotification(NOTIFICATION_TYPE_SHIP_REPAIR, shipSku, 	DateTime.Now.AddSeconds((double)seconds), 	Localization.Get("TID_NOTIFICATION_SHIP_REPAIRED"));
		}
	}

	/// <summary>
	/// Sets the ship upgrade notification.
	/// </summary>
	/// <param name="shipSku">Ship sku.</param>
	/// <param name="seconds">Seconds until notification appears.</param>
	public void SetShipUpgradeNotification(string shipSku, double seconds)
	{
		if(IsNotificationEnabled(NOTIFICATION_TYPE_SHIP_UPGRADE) && !IsNotificationScheduled(NOTIFICATION_TYPE_SHIP_UPGRADE, shipSku))
		{
			if(debug)
			{
				Debug.Log(DEBUG_TAG + "---> SetShipUpgradeNotification: sku '" + shipSku + ", seconds: " + seconds);
			}

			SendLocalNotification(NOTIFICATION_TYPE_SHIP_UPGRADE, shipSku, 	DateTime.Now.AddSeconds((double)seconds), 	Localization.Get("TID_NOTIFICATION_SHIP_UPGRADED"));
		}
	}

	/// <summary>
	/// Sets the daily missions available notification.
	/// </summary>
	/// <param name="seconds">Seconds until notification appears.</param>
	public void SetDailyMissionsAvailableNotification(double seconds)
	{
		if(IsNotificationEnabled(NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE) && !IsNotificationScheduled(NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE, null))
		{
			if(debug)
			{
				Debug.Log(DEBUG_TAG + "---> SetDailyMissionsAvailableNotification: seconds: " + seconds);
			}
			
			SendLocalNotification(NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE, null, 	DateTime.Now.AddSeconds((double)seconds), 	Localization.Get("TID_NOTIFICATION_DM_NEW"));
		}
	}
	
	/// <summary>
	/// Sets the daily missions reward available notification.
	/// </summary>
	/// <param name="seconds">Seconds until notification appears.</param>
	public void SetDailyMissionsRewardAvailableNotification(double seconds)
	{
		if(IsNotificationEnabled(NOTIFICATION_TYPE_DAILY_MISSIONS_REWARD_AVAILABLE) && !IsNotificationScheduled(NOTIFICATION_TYPE_DAILY_MISSIONS_REWARD_AVAILABLE, null))
		{
			if(debug)
			{
				Debug.Log(DEBUG_TAG + "---> SetDailyMissionsRewardAvailableNotification: , seconds");
			}

			SendLocalNotification(NOTIFICATION_TYPE_DAILY_MISSIONS_REWARD_AVAILABLE, null, 	DateTime.Now.AddSeconds((double)seconds), 	Localization.Get("TID_NOTIFICATION_DM_COLLECT"));
		}
	}

	
	/// <summary>
	/// Sets the daily missions almost expired notification.
	/// </summary>
	/// <param name="seconds">Seconds until notification appears.</param>
	/// <param name="hoursLeftWhenNotificationAppears">Amount of hours until mission expires.</param>
	public void SetDailyMissionsAlmostExpiredNotification(double seconds, int hoursLeftWhenNotificationAppears)
	{
		if(IsNotificationEnabled(NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED) && !IsNotificationScheduled(NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED, null))
		{
			if(debug)
			{
				Debug.Log(DEBUG_TAG + "---> SetDailyMissionsAlmostExpiredNotification: seconds: " + seconds);
			}
			
			SendLocalNotification(NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED, null, 	DateTime.Now.AddSeconds((double)seconds), 	Localization.Get("TID_NOTIFICATION_DM_ALMOST_EXPIRED", ""+hoursLeftWhenNotificationAppears));
		}
	}

	/// <summary>
	/// Sets the side missions available notification.
	/// </summary>
	/// <param name="seconds">Seconds.</param>
	public void SetSideMissionsAvailableNotification(double seconds)
	{
		if(IsNotificationEnabled(NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE) && !IsNotificationScheduled(NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE, null))
		{
			if(debug)
			{
				Debug.Log(DEBUG_TAG + "---> SetSideMissionsAvailableNotification: seconds: " + seconds);
			}
			
			SendLocalNotification(NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE, null, 	DateTime.Now.AddSeconds((double)seconds), 	Localization.Get("TID_NOTIFICATION_SM_AVAILABLE"));
		}
	}

	/// <summary>
	/// Sets the delayed notification.
	/// </summary>
	public void SetDelayedNotification( string type, string bodyText, double delay)
	{
		if(IsNotificationEnabled(type) && !IsNotificationScheduled(type, null))
		{
			if(debug)
			{
				Debug.Log(DEBUG_TAG + "---> " + type + ": seconds: " + delay);
			}
			
			SendLocalNotification(type, null, 	DateTime.Now.AddSeconds((double)delay), 	bodyText);
		}
	}




	
	/// <summary>
	/// Sends a local notification.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="sku">Sku.</param>
	/// <param name="dateTime">Date time.</param>
	private void SendLocalNotification(string type, string sku, DateTime dateTime, string bodyText)
	{
		if(debug)
		{
			Debug.Log(DEBUG_TAG + ": " + type + " / " + sku + " / " + (int)((dateTime.Subtract(DateTime.Now) ).TotalMilliseconds / 1000) + "secs" + " / " + bodyText);
		}
		
		#if (UNITY_ANDROID && !UNITY_EDITOR)
		AndroidJavaClass ubiNotificationClass 	= new AndroidJavaClass("org.valdemex.localnotifications.UbiNotification");
		DateTime date1							= dateTime;
		long timeUntilNotification				= (long)date1.Subtract(DateTime.Now).TotalMilliseconds;
		Debug.Log("Schedule notification for " + dateTime.ToString() + " which means in " + timeUntilNotification + "ms");
		ubiNotificationClass.CallStatic("ScheduleLocalNotification", timeUntilNotification, type, sku, bodyText);
		#endif
	}

	/// <summary>
	/// Registers for remote notifications.
	/// </summary>
	public void RegisterForRemoteNotifications()
	{
		#if UNITY_IOS
		NotificationServices.RegisterForRemoteNotificationTypes(	RemoteNotificationType.Alert 	| 
		                                                        RemoteNotificationType.Badge 	|
		                                                        RemoteNotificationType.Sound);
		#endif
	}


	/// <summary>
	/// Resend resgister for remote notifications (Only if we havent send it before)
	/// </summary>
	public void ResendRegisterForRemoteNotifications(bool forceResend = false)
	{
		bool registeredNotifications = (PlayerPrefs.GetInt(KEY_NOTIFICATIONS_REGISTERED, 0) == 0) ? false : true;
		if(forceResend || !registeredNotifications)
		{			
			RegisterForRemoteNotifications();
		}
	}


	
	/// <summary>
	/// Waits for remote notifications token.
	/// </summary>
	private IEnumerator WaitForRemoteNotificationsToken()
	{
		yield return new WaitForSeconds(1.0f);
	}
	
	public string getRemoteNotificationsToken()
	{
		return m_remoteNotificationsToken;
	}


	/// <summary>
	/// Returns if the app was started with a notification that was registred
	/// </summary>
	public bool HasReceivedNotifications()
	{

		int num = 0;
		#if UNITY_IOS
		// Check for local notification
		if (NotificationServices.localNotificationCount > 0) {
			num++;
		}

		if (NotificationServices.remoteNotificationCount > 0) {
			if (NotificationServices.remoteNotifications[0] != null) {
				num = num + NotificationServices.remoteNotifications[0].loadedLocalNotifications.Length;
			}
		}
		Debug.Log("HasReceivedNotifications() will return " + num);
		#elif UNITY_ANDROID
		AndroidJavaClass ubiNotificationClass 	= new AndroidJavaClass("org.valdemex.localnotifications.UbiNotification");
		bool startedFromNotification = ubiNotificationClass.GetStatic<bool>("startedFromNotification");
		if(startedFromNotification)
		{
			num ++;
		}
		Debug.Log("HasReceivedNotifications() will return " + num);
		#endif
		return (num > 0);
	}
	
	/// <summary>
	/// Returns the type (index 0) and sku (index 1) in a string array.
	/// The array is empty if the app was not started from a notification
	/// </summary>
	/// <returns>The received notification type and sku.</returns>
	public string[] GetReceivedNotificationTypeAndSku()
	{
		#if UNITY_IOS
		FixedLocalNotification []  	lNotification 	= LocalNotificationUtils.GetLoadedLocalNotifications();
		if(lNotification != null && lNotification.Length > 0)
		{
			var wrapper = new Utils(lNotification);
			string[] typeAndSku = { wrapper.GetType(0), wrapper.GetSku(0)};
			return typeAndSku;
		}
		#elif UNITY_ANDROID
		AndroidJavaClass ubiNotificationClass 	= new AndroidJavaClass("org.valdemex.localnotifications.UbiNotification");
		bool startedFromNotification = ubiNotificationClass.GetStatic<bool>("startedFromNotification");
		if(startedFromNotification)
		{
			string type = ubiNotificationClass.GetStatic<string>("startedFromNotification_type");
			string sku = ubiNotificationClass.GetStatic<string>("startedFromNotification_sku");
			string[] typeAndSku = {type, sku};
			return typeAndSku;
		}
		#endif
		return new string[]{"unknow", string.Empty};
	}

	
	public class NotificationData
	{
		private string	key;
		private bool 	isConfigurable;
		private bool 	staticValue;
		private string	tid;

		public NotificationData()
		{}

		private void Setup(string key, bool isConfigurable)
		{
			this.key 			= key;
			this.isConfigurable = isConfigurable;
		}

		public void SetupConfigurable(string key, string tid)
		{
			Setup(key, true);
			this.tid = tid;
		}

		public void SetupStatic(string key, bool value)
		{
			Setup(key, false);
			staticValue = value;
		}

		/// <summary>
		/// Gets the key.
		/// </summary>
		/// <value>The key.</value>
		public string Key { get { return key; } }
		
		/// <summary>
		/// Gets a value indicating whether this instance is configurable.
		/// </summary>
		/// <value><c>true</c> if this instance is configurable; otherwise, <c>false</c>.</value>
		public bool IsConfigurable { get { return isConfigurable; } }
		
		/// <summary>
		/// Gets the state of the plain.
		/// </summary>
		/// <value>The state of the plain.</value>
		public bool StaticValue { get { return staticValue; } }
		
		/// <summary>
		/// Gets the tid.
		/// </summary>
		/// <value>The tid.</value>
		public string Tid { get { return tid; } }
	}



#if UNITY_ANDROID
	private AndroidRegistrationIDCallback m_androidRegistrationIDCallback = new AndroidRegistrationIDCallback();
	private class AndroidRegistrationIDCallback : AndroidJavaProxy {
		public AndroidRegistrationIDCallback() : base("org.valdemex.localnotifications.UbiNotification$OnRegistrationIDListener") {}
		
		public void OnRegitrationIDReceived(string registrationToken)
		{
			NotificationsManager.Instance.StartCoroutine(SendNotificationToken(registrationToken));
		}
		
		private IEnumerator SendNotificationToken(string registrationToken)
		{
			// Wait until we are logged to send the token
			while(!InstanceManager.RequestNetwork.IsLogged())
			{
				yield return new WaitForSeconds(1.0f);
			}
			
			InstanceManager.RequestNetwork.SendDeviceTokenForRemoteNotifications(registrationToken);
			yield return null;
		}
	}
#endif
}
