/*
 * Collects gameplay, economy and lifecycle events and sends them as named metric events to the
 * analytics SDKs that config switches on. Flurry and Omniata receive every generic event when
 * their flags are on, while MobileAppTracker and Facebook get only a few dedicated calls. Init
 * must run first: it reads the config switches, starts each SDK, and turns a switch off when that
 * SDK fails to start. Start then sends the session-start event and any legal event that was
 * deferred. Each reporting method builds a map of Parameters.Param keys, leaving some values null,
 * turns it into a string map through the shared Parameters object, and hands it to SendMetric. The
 * enabled flag gates almost everything, and Destroy clears it so later calls do nothing until Init
 * runs again.
 */
using UnityEngine;
using Metrics;
using System.Collections.Generic;

// ################################################################
// ################################################################
// ################################################################ - START - METRICS PUBLIC API - START
// ################################################################
// ################################################################
// ################################################################
public class MetricsManager
{
	/// <summary>
	/// Values sent as Ship_Part_Get by ShipPartObtained; the achievement value is its default
	/// getMode.
	/// </summary>
	public const string METRIC_SHIP_PART_OBTAINED_PURCHASE = "purchase";
	public const string METRIC_SHIP_PART_OBTAINED_ACHIEVEMENT = "achievement";
    
	/// <summary>
	/// Member names are sent as text (SStore_ID in BuyItem), so renaming a member changes the
	/// reported value.
	/// </summary>
	public enum StoreId
	{
		unknown,
		currency,
		plunder,
		rooms,
		ships,
		premium,
		expansion
	}

    /// <summary>
    /// Member names become the Group_Spent value in the spent and not-enough-resources events, so
    /// renaming one changes what analytics receives.
    /// </summary>
    public enum ESpentCurrency
    {
        attack_rooms,
        support_rooms,
        ships,
        sc_pack,
        pc_plunder,
        sc_plunder,
        ship_repair,
        ship_upgrade,
        ship_premium_upgrade,
        nec_popup,
        other,
        pack,
		systems_pack,
		craft,
		ship_part
    }

    /// <summary>
    /// Sent by name as Reward_Type through ToString in RewardReceived.
    /// </summary>
    public enum ERewardType
    {
        map_event,
        battle_map,
        battle_pvp,
        main_mission,
        side_mission,
		dailyMission,
        other
    }

    /// <summary>
    /// States are reported by name in SAND_GAME_STATE. The none member is never reported, and its
    /// name equals the initial previousStateStr, so the first real state is sent with Origin_State
    /// "none".
    /// </summary>
    public enum EGameState
    {
    	none,
        city,
        tavern,
        navigation,
        PvE_Battle,
        PvP_Battle,
        PvE_Menu,
        PvP_Menu
    }

    /// <summary>
    /// Member names become Group_Earn in SAND_ECO_EARN.
    /// </summary>
    public enum EGainCurrency
    {
		mm_reward,
		sm_reward,
		map_event,
		battle_reward,
		pvp_reward,
		dailyMission,
		league_reward,
        purchased,
		unbolt,
		plunder,
		fleet_exploration,
        other
    }

    /// <summary>
    /// NONE tells the spent and gain helpers that a currency, not a resource, was moved, so they
    /// fall back to the PC/SC flag; any other member is sent by its own name.
    /// </summary>
    public enum EResource
    {
		NONE,
		R1,
		R2,
		R3
    }

    /// <summary>
    /// Sent by name as TeaserAction; only the first action reported while enabled counts for the
    /// whole instance.
    /// </summary>
    public enum ETeaserPopupAction
    {
        notOpennedByLock,
        notOpennedByNoInfo,
        notOpennedByNoNewThings,
		closed,
		openSystemPack,
		openPirateArena,
		openTavern,
		openFleet
    }
    
    /// <summary>
    /// Serves both as the key of loadingFunnelTimes and as the selector of the numbered step
    /// strings in LoadingFunnel; a new member without a case there is sent as "unknown".
    /// </summary>
    public enum ELoadingFunnelStep
    {
        START,
        PREPROCESS,
        ASSETS_LUT,
        AUTH,
        LOGIN,
        LOGIN_OK,
        END
    }
    
	/// <summary>
	/// SideMissionStart chooses only easy_balance, mid_balance or hard_balance, based on the
	/// mission difficulty.
	/// </summary>
	public enum ESideMissionRewardType
	{
		easy_balance,
		easy_reputation,
		mid_balance,
		hard_balance,
		hard_reward
	}

	/// <summary>
	/// Sent by name as Action in SAND_START_PACK_STATUS.
	/// </summary>
	public enum EStarterPackAction
	{
		unlocked,
		opened,
		purchased,
		expired
	}

	/// <summary>
	/// Sent by name as Result in SAND_FLEET_END.
	/// </summary>
	public enum EFleetMngResult
	{
		done,
		canceled
	}

	/// <summary>
	/// Sent by name as ItemAction in SAND_ECO_ITEM.
	/// </summary>
	public enum EItemAction
	{
		buy,
		sell,
		pc_plunder,
		sc_plunder,
		free_plunder,
		unbolt,
		crafted,
		systems_pack
	}

    /// <summary>
    /// Selects which backend SendMetric writes to. ALL means both Flurry and Omniata, and each
    /// backend still needs its own use flag.
    /// </summary>
    private enum ETargets
    {
        ALL,
        FLURRY,
        OMNIATA
    }

    // ################################################################
    // ################################################################ - START - METRICS TEST - START
    // ################################################################

    // debug config (for QA testing)
    private bool enabled         = false;
    /// <summary>
    /// Tells LegalAccepted whether Init has run yet. Init sets it true even when metrics are
    /// disabled, and Destroy sets it back to false.
    /// </summary>
    private bool initialized     = false;
    /// <summary>
    /// Set by LegalAccepted when it is called before Init; Start replays the event and clears the
    /// flag.
    /// </summary>
    private bool sendLegalEvent  = false;
    private bool useFlurry       = false;
    /// <summary>
    /// Overwritten by Init from config; only LoadingFunnel reads it.
    /// </summary>
    private bool useCylario   = true;
    private bool useOmniata      = false;
    private bool useMobileAppTracker = false;
    private bool useFacebookTracking = false;
    /// <summary>
    /// debug is private and never assigned after its initializer, so every log line guarded by it
    /// stays silent unless this value is changed.
    /// </summary>
    private bool debug           = false;
    
    // private vars
    private long startSearchingAt                 = 0;
    /// <summary>
    /// Last state sent by GameStageChanged. It is used both as Origin_State and to drop repeated
    /// states.
    /// </summary>
    private string previousStateStr               = "none";
    /// <summary>
    /// One-shot guards: once set they are never cleared, so each teaser event is sent at most once
    /// per MetricsManager instance.
    /// </summary>
    private bool teaserPopupActionSent            = false;
    private bool teaserPopupCrashSent             = false;
    /// <summary>
    /// Time.time in milliseconds at the previous LoadingFunnel step, first set when the object is
    /// constructed.
    /// </summary>
    private long lastEvent                        = (long) (Time.time * 1000d);
    /// <summary>
    /// Delta recorded per loading step, so that an undo call can resend the same value.
    /// </summary>
    private Dictionary<ELoadingFunnelStep, int> loadingFunnelTimes = new Dictionary<ELoadingFunnelStep, int>();
    /// <summary>
    /// Single slot for the pending customizer callback; a second request made before the first
    /// response arrives overwrites it.
    /// </summary>
    private OnOmniataCustomizerResponse responseDelegate = null;
    private static Dictionary<string, int> qr;
    private string OMNIATA_CHANNEL_URL            = "https://api.omniata.com/channel";
    private string OMNIATA_CHANNEL_ID             = "1";
    
    // parameters
    public Parameters parameters   = new Parameters();
    /// <summary>
    /// Read by MainMissionOver to report the next tutorial step being waited for.
    /// </summary>
    public TutorialFunnel tutorialFunnel = new TutorialFunnel();

    // ################################################################
    // ################################################################ - END - METRICS TEST - END



    // ################################################################
    // ################################################################ - START - METRICS SDK - START

    
    public void Init()
    {
        // All switches are read before the enabled check. As a result, useFacebookTracking and
        // useCylario take their config values even when metrics are disabled, and
        // SendFacebookGameLaunchedEvent and LoadingFunnel do not look at enabled.
        enabled                     = InstanceManager.Config.IsMetricsEnabled();
        useFlurry                   = InstanceManager.Config.Metrics_UseFlurry();
        useOmniata                  = InstanceManager.Config.Metrics_UseOmniata();
        useCylario               = InstanceManager.Config.Metrics_UseCylario();
        useMobileAppTracker         = InstanceManager.Config.Metrics_UseMobileAppTracker();
        useFacebookTracking         = InstanceManager.Config.Metrics_UseFacebookTracking();

		if (enabled)
		{
	        // Parameters is initialized only when metrics are enabled, which is why
	        // GetDaysFromInstalation returns 0 instead of asking it when disabled.
	        parameters.Init();
            
	        if (useFlurry)
	        {
                if (debug) Debug.Log("[METRICS] Flurry init... in progress...");
                string apiKey = InstanceManager.Config.GetFlurryApiKey();
                // A null or empty key turns Flurry off for the whole run, so SendMetric later
                // skips it instead of logging into a session that never started.
                if (apiKey == null || apiKey.Length == 0)
                {
                    useFlurry = false;
                    if (debug) Debug.Log("[METRICS] Flurry init... FAILED! API-KEY not found in Configs");
                }
                else
                {
                    try
                    {
                        // The numeric user id is turned into a string by concatenating it with the
                        // empty string.
                        FlurryAgent.StartSession(apiKey, "" + InstanceManager.RequestNetwork.i_uid);
                    }catch (System.Exception e){
                        useFlurry = false;
                        if (debug) Debug.LogError("[METRICS] Flurry init... FAILED! try-catch exception: " + e);
                    }
                }

                if (debug && useFlurry) Debug.Log("[METRICS] Flurry init... SUCCESSFULL!");
	        }
            
	        if (useOmniata)
	        {
                if (debug) Debug.Log("[METRICS] Omniata init... in progress...");
                string apiKey = InstanceManager.Config.GetOmniataApiKey();
                string userID = "" + InstanceManager.RequestNetwork.i_uid;
                string appName = "valdemex";
                if (apiKey == null || apiKey.Length == 0)
                {
                    useOmniata = false;
                    if (debug) Debug.Log("[METRICS] Omniata init... FAILED! API-KEY not found in Configs");
                }
                else
                {
                    try
                    {
                        // Release builds start Omniata with logging off; every other build mode
                        // uses its test log level.
                        OmniataSDK.Omniata.Instance.appDidLaunch (apiKey, userID, appName, 
							( BuildSettings.BUILD_MODE==BuildSettings.EBuildMode.RELEASE ? OmniataSDK.Omniata.LogLevel.NONE : OmniataSDK.Omniata.LogLevel.TEST ) );
                        string deviceToken = NotificationsManager.Instance.getRemoteNotificationsToken();
                        // An empty or null push token only skips the push registration; load
                        // tracking still runs.
                        if (deviceToken != null && deviceToken.Length > 0)
                        {
                            // Hyphens are stripped from the push token before it is registered.
                            OmniataSDK.Omniata.Instance.EnableOmPushNotifications(deviceToken.Replace("-", string.Empty));
                        }
                        OmniataSDK.Omniata.Instance.TrackOmLoad();
                    }catch (System.Exception e){
                        // Any throw in this block disables Omniata entirely, including a throw
                        // from the push-token or load calls after a successful launch.
                        useOmniata = false;
                        if (debug) Debug.LogError("[METRICS] Omniata init... FAILED! try-catch exception: " + e);
                    }
                    
                }
	        }
            
	        if (useMobileAppTracker)
	        {
                if (debug) Debug.Log("[METRICS] MobileAppTracker init... in progress...");
                try
                {
                    // Missing ids and any exception both disable MobileAppTracker, so Purchase and
                    // TutorialCompleted skip it afterwards.
                    Config.MobileAppTrackingIds ids = InstanceManager.Config.GetMobileAppTrackingIds();
                    if (ids != null)
                    {
                        MATBinding.Init(ids.ADVERTISER_ID, ids.CONVERSION_KEY);
                        MATBinding.SetUserId(InstanceManager.RequestNetwork.uid);
                        // The user is marked as existing when IsNewUser is false, the inverse of
                        // that call.
                        MATBinding.SetExistingUser(!InstanceManager.RequestNetwork.IsNewUser());
                        MATBinding.MeasureSession();
                    }
                    else
                    {
                        useMobileAppTracker = false;
                        if (debug) Debug.Log("[METRICS] MobileAppTracker init... FAILED! ids not found in config");
                    }
                }catch (System.Exception e){
                    useMobileAppTracker = false;
                    if (debug) Debug.Log("[METRICS] MobileAppTracker init... FAILED! try-catch exception: " + e);
                }
            }
            
			if (debug) Debug.Log("[METRICS] Metrics Engine Init done");
		} else {
			if (debug) Debug.Log("[METRICS] Metrics Engine is disabled by Config. Init ignored.");
		}
        initialized = true;
    }
    public void Start()
    {
		// Expected after Init. It sends the session start, then the pending daily-battle report,
		// and then, if the game was opened from a notification, that notification's type and
		// sub-type.
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics Engine Started");
			GameStart ();
            NotifyDailyBattlesDone();
            if (NotificationsManager.Instance.HasReceivedNotifications())
            {
                string[] typeAndSku = NotificationsManager.Instance.GetReceivedNotificationTypeAndSku();
                // Null parts become empty strings, so the notification event carries empty values
                // rather than nulls.
                if (typeAndSku[0] == null) typeAndSku[0] = string.Empty;
                if (typeAndSku[1] == null) typeAndSku[1] = string.Empty;
                NotifyGameOpenByPushNotification(typeAndSku[0], typeAndSku[1]);
            }
        }
		// Checked outside the enabled gate. If Init found metrics disabled, LegalAccepted does
		// nothing because initialized is now true, and the flag is still cleared, so the deferred
		// legal event is dropped rather than kept.
		if (sendLegalEvent)
		{
			LegalAccepted();
			sendLegalEvent = false;
		}
    }
    /// <summary>
    /// Gated only by useFacebookTracking, so it fires even when metrics are disabled, provided Init
    /// has already read the config.
    /// </summary>
    public void SendFacebookGameLaunchedEvent()
    {
        if (useFacebookTracking) SendFacebookEvent("App Launches");
    }
    public void Destroy()
    {
		if (enabled)
		{
			// Clearing enabled first turns every reporting method into a no-op from here on.
			// Resetting initialized lets LegalAccepted queue an event again until the next Init.
			enabled = false;
			if (useFlurry)
			{
                try
                {
                    FlurryAgent.EndSession();
                } catch (System.Exception e) {
                    Debug.LogError("Flurry destroy Falied! " + e);
                }
			}
			if (debug) Debug.Log("[METRICS] Metrics Engine Destroyed");
		} else {
			if (debug) Debug.Log("[METRICS] Metrics Engine is disabled by Config. destroy ignored.");
		}
        initialized = false;
    }

    public void GameStart()
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.GameStart/getFocus");
            // Play-time tracking resumes before the map is populated, so the Global_Playtime in
            // this event is read after the resume.
            parameters.GlobalPlayTimeStartResume();
            // Keys added with null carry no value of their own. The map goes through
            // populateEmptyParameters, and its string-keyed result is what SendMetric sends.
            // Dictionary.Add throws if the same key is added twice.
            Dictionary<Parameters.Param, string> map = new Dictionary<Parameters.Param, string>();
            map.Add(Parameters.Param.Game_Language, null);
            map.Add(Parameters.Param.Player_Gains, null);
            map.Add(Parameters.Param.Push_Impact, null);
            map.Add(Parameters.Param.User_Country, null);
            map.Add(Parameters.Param.User_LocalTime, null);
            map.Add(Parameters.Param.Connection_Type, null);
            map.Add(Parameters.Param.Global_Playtime, null);
            map.Add(Parameters.Param.Operating_System, null);
            map.Add(Parameters.Param.Session_nb, null);
            map.Add(Parameters.Param.XP, null);
            SendMetric("01_START_SESSION", parameters.populateEmptyParameters(map));
            parameters.SetGameSessionReopened(); // setGameSessionReopened must be after reporting numberOfSessions (02_START_SESSION/Session_nb and Days_Played )
        }
    }

    public void GameClosed()
    {
        if (enabled)
        {
            // Pausing first means the Global_Playtime sent below, and the one in FirstSessionOver,
            // is read after the pause.
            parameters.GlobalPlayTimePause();
            
            // this is the only chance to catch FirstSessionOver. appLoseFocus will ALWAYIS be invoked, getFocus can aprear or not.
            if (parameters.gameSessionsCounter == 1)
            {
                FirstSessionOver();
            }


            if (debug) Debug.Log("[METRICS] Metrics.GameClosed/lostFocus");
            // Coins are refreshed only when user data exists; otherwise Player_Coins uses whatever
            // Parameters last stored.
            if (InstanceManager.MyUserData != null)
            {
                parameters.SetPlayerCoins(InstanceManager.MyUserData.premiumCurrency);
            }
            Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
            map.Add(Parameters.Param.Player_Coins, null);
            map.Add(Parameters.Param.Player_First_Connection, null);
            map.Add(Parameters.Param.Player_Last_Connection, null);
            map.Add(Parameters.Param.Pack_Collection, null);
            map.Add(Parameters.Param.Game_Completed, null);
            map.Add(Parameters.Param.Global_Playtime, null);
            map.Add(Parameters.Param.Max_Map, null);
            map.Add(Parameters.Param.Last_Map, null);
            map.Add(Parameters.Param.Session_nb, null);
            map.Add(Parameters.Param.XP, null);
            SendMetric("02_END_SESSION", parameters.populateEmptyParameters(map));
        }
    }

    /// <summary>
    /// shopTransactionId defaults to "unknown". The generic 03_IAP event goes to Flurry and Omniata
    /// through SendMetric, and the revenue is then also sent separately to Omniata,
    /// MobileAppTracker and Facebook, each according to its own flag.
    /// </summary>
    public void Purchase(string currencyCode, float currencyAmount, string packSku, string shopTransactionId = "unknown")
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.Purchase");
            // Runs before the map is populated, so whatever it changes is already in place when
            // populateEmptyParameters builds this event.
            parameters.PackCollectionBought();
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Money_Currency, currencyCode);
			// The amount is sent here as text made by string concatenation, while the SDK calls
			// below receive the numeric value.
			map.Add(Parameters.Param.Money_IAP, "" + currencyAmount);  // Unity Store Product Amount.
			map.Add(Parameters.Param.Object_ID, packSku);
			map.Add(Parameters.Param.Transaction_ID, shopTransactionId); // Unity Transaction ID.
			map.Add(Parameters.Param.PStore_Visits, null);
			map.Add(Parameters.Param.Connection_Type, null);
			map.Add(Parameters.Param.Last_Map, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("03_IAP", parameters.populateEmptyParameters(map));

            if (useOmniata)
            {
                try
                {
                    // Each SDK call has its own try/catch, so a failure in one still lets the next
                    // one report.
                    OmniataSDK.Omniata.Instance.TrackOmRevenue((double)currencyAmount, currencyCode);
                } catch (System.Exception e) {
                    Debug.LogError("Omniata revenue tracking Falied: " + e);
                }
            }
			
			if (useMobileAppTracker)
			{
                try
                {
                    MATBinding.MeasureActionWithRevenue("inapp_purchase", currencyAmount, currencyCode, packSku);
                } catch (System.Exception e) {
                    Debug.LogError("MobileAppTracker measure-action Falied: " + e);
                }
			}
            
			if (useFacebookTracking)
			{
				SendFacebookEventPurchase(currencyAmount, currencyCode);
			}
        }
    }

	/// <summary>
	/// friendsCount is sent as text next to the action and the platform; the other social keys come
	/// from populateEmptyParameters.
	/// </summary>
	public void SocialPlatformAction(string userAction, string socialPlatform, int friendsCount)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.SocialPlatformAction");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.User_Action, userAction);
			map.Add(Parameters.Param.User_Authentication, socialPlatform);
			map.Add(Parameters.Param.Friend_Count, "" + friendsCount);
			map.Add(Parameters.Param.Gender_Age, null);
			map.Add(Parameters.Param.Connection_Reward, null);
			map.Add(Parameters.Param.Successful_Invitation_Count, null);
			map.Add(Parameters.Param.Operating_System, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("04_SOCIAL", parameters.populateEmptyParameters(map));
        }
    }

    /// <summary>
    /// A small event with only session and XP context; adzone is sent as its decimal text.
    /// </summary>
    public void CrossPromoEvent(string campaignId, string format, int adzone)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.CrossPromoEvent");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			map.Add(Parameters.Param.CP2_Campaign, campaignId);
			map.Add(Parameters.Param.CP2_Format, format);
			map.Add(Parameters.Param.CP2_AdZone, adzone.ToString());
			SendMetric("04_CROSSPROMO", parameters.populateEmptyParameters(map));
        }
    }

    public void LegalAccepted()
    {
		// Three outcomes: when enabled, it sends 06_LEGAL; before Init, it stores the request for
		// Start; when disabled after Init, it ignores the call.
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.LegalAccepted");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Session_nb, null);
			SendMetric("06_LEGAL", parameters.populateEmptyParameters(map));
		} else if (!initialized) {
			sendLegalEvent = true;
		}
    }

    public void ShipPartUnlocked(string shipPartSku)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.ShipPartUnlocked");
            Dictionary<Parameters.Param, string> map = new Dictionary<Parameters.Param, string>();
            map.Add(Parameters.Param.Ship_part, shipPartSku);
            map.Add(Parameters.Param.Session_nb, null);
            map.Add(Parameters.Param.XP, null);
            map.Add(Parameters.Param.Current_MM, null);
            SendMetric("SAND_ECO_CUST_UNLCK", parameters.populateEmptyParameters(map));
        }
    }

    /// <summary>
    /// getMode is normally one of the two METRIC_SHIP_PART_OBTAINED constants and is sent
    /// unchanged.
    /// </summary>
    public void ShipPartObtained(string shipPartSku, string getMode = MetricsManager.METRIC_SHIP_PART_OBTAINED_ACHIEVEMENT)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.ShipPartObtained");
            Dictionary<Parameters.Param, string> map = new Dictionary<Parameters.Param, string>();
            map.Add(Parameters.Param.Ship_part, shipPartSku);
            map.Add(Parameters.Param.Ship_Part_Get, getMode);
            map.Add(Parameters.Param.Session_nb, null);
            map.Add(Parameters.Param.XP, null);
            map.Add(Parameters.Param.Current_MM, null);
            SendMetric("SAND_ECO_CUST_OBTAIN", parameters.populateEmptyParameters(map));
        }
    }
    
	public void StarterPackStatus(EStarterPackAction _action)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.StarterPackStatus");
			Dictionary<Parameters.Param, string> map = new Dictionary<Parameters.Param, string>();
			// The action is sent by its enum name; for example, EStarterPackAction.purchased
			// becomes "purchased".
			map.Add(Parameters.Param.Action, _action.ToString());
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			map.Add(Parameters.Param.Current_MM, null);
			SendMetric("SAND_START_PACK_STATUS", parameters.populateEmptyParameters(map));
		}
	}

	public void FleetManagementStart(float timer)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.FleetManagementStart");
			Dictionary<Parameters.Param, string> map = new Dictionary<Parameters.Param, string>();
			// The float timer is sent through float.ToString, so its text follows the current
			// culture's number format.
			map.Add(Parameters.Param.FleetMngTimer, timer.ToString());
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.Ship_Tier, null);
			map.Add(Parameters.Param.Ship_Power, null);
			SendMetric("SAND_FLEET_START", parameters.populateEmptyParameters(map));
		}
	}

	public void FleetManagementEnd(EFleetMngResult result, float timer, float timerLeft)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.FleetManagementEnd");
			Dictionary<Parameters.Param, string> map = new Dictionary<Parameters.Param, string>();
			// Carries the same keys as FleetManagementStart, plus the time left and the result
			// name, for example "canceled".
			map.Add(Parameters.Param.FleetMngTimer, timer.ToString());
			map.Add(Parameters.Param.FleetMngTimerLeft, timerLeft.ToString());
			map.Add(Parameters.Param.Result, result.ToString());
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.Ship_Tier, null);
			map.Add(Parameters.Param.Ship_Power, null);
			SendMetric("SAND_FLEET_END", parameters.populateEmptyParameters(map));
		}
	}

    /// <summary>
    /// Store entry event; the matching exit event comes from ShopClosed.
    /// </summary>
    public void ShopOpened()
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.ShopOpened");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Pack_Collection, null);
			map.Add(Parameters.Param.PStore_Visits, null);
			map.Add(Parameters.Param.Connection_Type, null);
			map.Add(Parameters.Param.Game_Completed, null);
			map.Add(Parameters.Param.Max_Map, null);
			map.Add(Parameters.Param.Last_Map, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("07_PRIMARY_STORE_ENTRY", parameters.populateEmptyParameters(map));
        }
    }

    public void ShopClosed()
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.ShopClosed");
            // Runs before the map is populated, so any state it changes is visible to
            // populateEmptyParameters for this exit event.
            parameters.PrimaryStoreClosed();
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Packs_displayed, null);
			map.Add(Parameters.Param.Pstore_Scroll, null);
			map.Add(Parameters.Param.PStore_Visit_Time, null);
			map.Add(Parameters.Param.PStore_Visits, null);
			map.Add(Parameters.Param.Store_Outcome, null);
			map.Add(Parameters.Param.Store_PrePath, null);
			map.Add(Parameters.Param.Last_Map, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("08_PRIMARY_STORE_EXIT", parameters.populateEmptyParameters(map));
        }
    }

    public void BuyItem(bool paidWithPC, string itemId, StoreId storeId)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.BuyItem");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			// Only PC or SC is reported here; resources are not bought through this method.
			map.Add(Parameters.Param.Currency, (paidWithPC ? "PC" : "SC"));
			map.Add(Parameters.Param.Item_ID, itemId);
			map.Add(Parameters.Param.SStore_ID, storeId.ToString());
			map.Add(Parameters.Param.SStore_Visits, null);
			map.Add(Parameters.Param.Game_Completed, null);
			map.Add(Parameters.Param.Last_Map, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("09_SECONDARY_STORE_PURCHASE", parameters.populateEmptyParameters(map));
        }
    }

    /// <summary>
    /// Reported under the objective-stop id; Pad_ID, playtime and progress come from Parameters.
    /// </summary>
    public void ObjectiveCompleted(string objectiveId)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.ObjectiveCompleted");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Objective_ID, objectiveId);
			map.Add(Parameters.Param.Pad_ID, null);
			map.Add(Parameters.Param.Global_Playtime, null);
			map.Add(Parameters.Param.Last_Map, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
            SendMetric("22_OBJECTIVE_STOP", parameters.populateEmptyParameters(map));
        }
    }

    public void RewardReceived(ERewardType rewardType)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.RewardReceived");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Reward_Type, rewardType.ToString());
			map.Add(Parameters.Param.Last_Map, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("25_REWARD", parameters.populateEmptyParameters(map));
        }
    }

    public void GameStageChanged(EGameState newState)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.GameStageChanged");
            string newStateStr = newState.ToString();
            // Repeats and none are dropped before any event is sent, so previousStateStr only
            // advances on a real change. Example: the sequence city, city, tavern sends none→city
            // and then city→tavern.
            if (newState == EGameState.none || newStateStr.Equals(previousStateStr)) return;

            Dictionary<Parameters.Param, string> map = new Dictionary<Parameters.Param, string>();
            map.Add(Parameters.Param.Origin_State, previousStateStr);
            map.Add(Parameters.Param.New_State, newStateStr);
			map.Add(Parameters.Param.Avg_FPS, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
            SendMetric("SAND_GAME_STATE", parameters.populateEmptyParameters(map));

            // Updated after the send, so Origin_State holds the state being left. The FPS reset
            // comes last, so Avg_FPS has already been read for this event.
            previousStateStr = newStateStr;
            parameters.ResetFPSCalculation();
        }
    }

    /// <summary>
    /// Called from GameClosed when gameSessionsCounter is 1, and also public for direct use.
    /// </summary>
    public void FirstSessionOver()
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.FirstSessionOver");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.High_Ship_Tier, null);
			map.Add(Parameters.Param.Global_Playtime, null);
			SendMetric("SAND_FIRST_SESSION_END", parameters.populateEmptyParameters(map));
        }
    }

	public void MainMissionOver(string missionSku)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.MainMissionOver");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			// Current_MM gets the finished mission passed in, not the value
			// populateEmptyParameters would supply.
			map.Add(Parameters.Param.Current_MM, missionSku);
			map.Add(Parameters.Param.Ship_Tier, null);
			map.Add(Parameters.Param.Jumps, null);
			map.Add(Parameters.Param.Battle_Won, null);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			map.Add(Parameters.Param.TutoFunnelNextStep, tutorialFunnel.GetWaittingForStep());
			SendMetric("SAND_MM_OVER", parameters.populateEmptyParameters(map));
		}
	}

	/// <summary>
	/// The resource and currency wrappers share one builder. The resource variant passes false for
	/// spentPC, which the builder ignores whenever the resource is not NONE.
	/// </summary>
	public void PlayerSpentResources(EResource resource, long amount, string earnedItemSku, ESpentCurrency spentCurrency)
	{
		PlayerSpentCurrencyOrResources(resource, false, amount, earnedItemSku, spentCurrency);
	}

	public void PlayerSpentCurrency(bool spentPC, long amount, string earnedItemSku, ESpentCurrency spentCurrency)
	{
		PlayerSpentCurrencyOrResources(EResource.NONE, spentPC, amount, earnedItemSku, spentCurrency);
	}

	private void PlayerSpentCurrencyOrResources(EResource resource, bool spentPC, long amount, string earnedItemSku, ESpentCurrency spentCurrency)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.PlayerSpentCurrency");
			// Example: resource R2 sends "R2"; resource NONE sends "PC" when spentPC is true and
			// "SC" when it is false.
			string currency = (resource==EResource.NONE) ? (spentPC ? "PC" : "SC") : resource.ToString();
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Currency, currency);
			map.Add(Parameters.Param.Amount_Spent, "" + amount);
			// Concatenating with the empty string turns a null SKU into an empty value instead of
			// null.
			map.Add(Parameters.Param.Item, "" + earnedItemSku);
			map.Add(Parameters.Param.Group_Spent, spentCurrency.ToString());
			map.Add(Parameters.Param.Ship_Tier, null);
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Session_nb, null);
			SendMetric("SAND_ECO_SPENT", parameters.populateEmptyParameters(map));
		}
	}

	public void PlayerGainResources(EResource resource, long amount, EGainCurrency gainCurrency)
	{
		PlayerGainCurrencyOrResources(resource, false, amount, gainCurrency);
	}

	public void PlayerGainCurrency(bool gainPC, long amount, EGainCurrency gainCurrency)
	{
		PlayerGainCurrencyOrResources(EResource.NONE, gainPC, amount, gainCurrency);
	}
    
	private void PlayerGainCurrencyOrResources(EResource resource, bool gainPC, long amount, EGainCurrency gainCurrency)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.PlayerGainCurrency");
			// Same currency rule as the spent helper: R1 to R3 are sent by name; otherwise the
			// flag chooses PC or SC.
			string currency = (resource==EResource.NONE) ? (gainPC ? "PC" : "SC") : resource.ToString();
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Currency, currency);
			map.Add(Parameters.Param.Amount_Earned, "" + amount);
			map.Add(Parameters.Param.Group_Earn, gainCurrency.ToString());
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Session_nb, null);
			SendMetric("SAND_ECO_EARN", parameters.populateEmptyParameters(map));
		}
	}

	public void PlayerGainOrLostItem(string itemSku, EItemAction itemAction)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.PlayerGainOrLostItem");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			// Sends only the item and the action; no context keys are requested.
			map.Add(Parameters.Param.ItemSku, itemSku);
			map.Add(Parameters.Param.ItemAction, itemAction.ToString());
			SendMetric("SAND_ECO_ITEM", parameters.populateEmptyParameters(map));
		}
	}

	/// <summary>
	/// Carries the ship type passed in; tier, mission and battle keys come from Parameters.
	/// </summary>
	public void ShipUpgradeDone(string shipTypeSku)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.ShipUpgradeDone");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Ship_Type, shipTypeSku);
			map.Add(Parameters.Param.Ship_Tier, null);
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.Battle_Won, null);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("SAND_SHIP_UPGRADE", parameters.populateEmptyParameters(map));
		}
	}

	public void SideMissionStart(string sideMissionSku, Mission.EDifficulty difficulty)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.SideMissionStart");
			// Any difficulty other than Easy or Hard falls back to mid_balance.
			ESideMissionRewardType reward = ESideMissionRewardType.mid_balance;
			if (difficulty==Mission.EDifficulty.Easy) {
				reward = ESideMissionRewardType.easy_balance;
			} else if (difficulty==Mission.EDifficulty.Hard) {
				reward = ESideMissionRewardType.hard_balance;
			}
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.SM_SKU, sideMissionSku);
            map.Add(Parameters.Param.Reward_Type, reward.ToString());
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.High_Ship_Tier, null);
			map.Add(Parameters.Param.Player_Score, null);
			// The definition's own difficulty text is reported next to the reward type derived
			// from the enum. The sku must resolve to a definition in the sideMissions category,
			// because Get is called directly on the lookup result.
			string difficultyStr = DefinitionsManager.Instance.GetDefinitionFromCategory("sideMissions", sideMissionSku).Get("difficulty");
			map.Add(Parameters.Param.Difficulty, difficultyStr);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("SAND_SM_START", parameters.populateEmptyParameters(map));
		}
	}
    
	public void SideMissionOver(string sideMissionSku, bool success)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.SideMissionOver");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.SM_SKU, sideMissionSku);
			map.Add(Parameters.Param.Results, success ? "win" : "lose");
			// Same definition lookup as SideMissionStart; success is mapped to "win" or "lose".
			string difficultyStr = DefinitionsManager.Instance.GetDefinitionFromCategory("sideMissions", sideMissionSku).Get("difficulty");
			map.Add(Parameters.Param.Difficulty, difficultyStr);
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.High_Ship_Tier, null);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
			SendMetric("SAND_SM_OVER", parameters.populateEmptyParameters(map));
		}
	}

    public void BattleIsOver(bool isPvP, bool youWin, string playerRooms, string enemyRoomsShipType, string shipTypeSku)
    {
        if (enabled)
        {
            if (debug) Debug.Log("[METRICS] Metrics.BattleIsOver");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Results, youWin ? "win" : "lose");
			map.Add(Parameters.Param.Player_Rooms, playerRooms);
			map.Add(Parameters.Param.Enemy_Rooms, enemyRoomsShipType);
			map.Add(Parameters.Param.Ship_Type, shipTypeSku);
			map.Add(Parameters.Param.Ship_Tier, null);
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.Battle_Won, null);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.XP, null);
            // The same map goes to one of two event ids, so PvP and PvE battles are counted
            // separately.
            if (isPvP)
            {
                SendMetric("SAND_PVP_BATTLE_OVER", parameters.populateEmptyParameters(map));
            }
            else
            {
                SendMetric("SAND_BATTLE_OVER", parameters.populateEmptyParameters(map));
            }
        }
    }
    
	public void BattleIsOverInfo(bool isPvP, bool youWin, int specialRoomTimesUsed, int ELO)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.BattleIsOverInfo");
			// Battle duration in whole seconds: the millisecond difference from
			// parameters.mBattleStartAt is cast to int, divided by 1000 and clamped at 0. Example:
			// 95500 ms gives 95. A difference beyond int range wraps before the division.
			int time = Mathf.Max(0, (int)(parameters.getCurrentTimeMillis() - parameters.mBattleStartAt) / 1000);
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Results, youWin ? "win" : "lose");
			map.Add(Parameters.Param.Type, isPvP ? "pvp" : "pve");
			map.Add(Parameters.Param.Special_Room, "" + specialRoomTimesUsed);
			map.Add(Parameters.Param.Time, "" + time);
			map.Add(Parameters.Param.Elo_player, "" + ELO);
			SendMetric("SAND_BATTLE_INFO", parameters.populateEmptyParameters(map));
		}
	}


	public void TutorialStepCompleted(TutorialFunnel.Step step, Dictionary<Parameters.Param,string> map = null)
	{
		// A null step is ignored entirely, including the completion check below.
		if (step!=null)
		{
			if (enabled)
			{
				if (debug) Debug.Log("[METRICS] Metrics.TutorialStepCompleted: " + step.key);
				// A caller's map is extended in place; if it already holds any key added here,
				// Dictionary.Add throws ArgumentException.
				if (map==null) map = new Dictionary<Parameters.Param,string>();
				map.Add(Parameters.Param.Duration, null);
				map.Add(Parameters.Param.Total_Duration, null);
				map.Add(Parameters.Param.Atempt, null);
				map.Add(Parameters.Param.Session_nb, null);
				map.Add(Parameters.Param.Current_MM, null);
				map.Add(Parameters.Param.Tuto_Step, step.key.ToString());
				SendMetric("SAND_TUTO", parameters.populateEmptyParameters(map));
			}
			// Reaching this step calls TutorialCompleted even when enabled is false;
			// TutorialCompleted checks enabled itself, so nothing is sent in that case.
			if ( "04.03_mm1_reward".Equals(step.key) )
			{
				TutorialCompleted();
			}
		}
	}

	public void DebugTutorialFunnelDelayed(TutorialFunnel.Step step, string flowChapter)
	{
		if (enabled && step!=null)
		{
			if (debug) Debug.Log("[METRICS] Metrics.DebugTutorialFunnelDelayed: waittingStep = " + step.key + " flowChapter = " + flowChapter);
			// Uses raw string keys and skips populateEmptyParameters, so only these two values are
			// sent.
			Dictionary<string, string> map = new Dictionary<string, string>();
			map.Add("waittingStep", step.key);
			map.Add("flowChapter", flowChapter);
			SendMetric("SAND_TECH_FUNNEL_DELAYED", map);
		}
	}

	public void DebugNotifyError(string _type, Dictionary<string, string> map=null)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.DebugNotifyError: type = " + _type);
			// Same in-place rule: a caller map that already contains "type" makes Add throw.
			if (map==null) map = new Dictionary<string, string>();
			map.Add("type", _type);
			SendMetric("SAND_TECH_ERROR", map);
		}
	}
    
	public void PVPBattleStartSearch()
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.PVPBattleStartSearch");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.XP, null);
			SendMetric("SAND_PVP_START", parameters.populateEmptyParameters(map));
			// The timestamp is taken after the start event is sent and is later read by
			// PVPBattleStartBattle.
			startSearchingAt = parameters.getCurrentTimeMillis();
		}
	}
    
	public void PVPBattleStartBattle(bool enemyIsBot)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.PVPBattleStartBattle");
			// Waiting time in milliseconds. Example: a search started at 10000 and a battle at
			// 14250 give 4250. Without a prior search, startSearchingAt is 0, so the raw current
			// time is sent.
			long time = (parameters.getCurrentTimeMillis() - startSearchingAt);  // return in millis
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Wating_Time, "" + time);
			map.Add(Parameters.Param.Bot, enemyIsBot ? "yes" : "no");
			SendMetric("SAND_PVP_ON_BATTLE", parameters.populateEmptyParameters(map));
		}
	}
    
	public void NotifyUserSourceMetricForHasOffers(string source)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.NotifyUserSourceMetricForHasOffers");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Usr_Src, source);
			SendMetric("SAND_USR_SRC", parameters.populateEmptyParameters(map));
			// Resets the daily battle counters after the user-source event, the same reset
			// NotifyDailyBattlesDone performs after its report.
			parameters.DailyBattles_reset();
		}
	}

	private void NotifyDailyBattlesDone()
	{
		// Runs only when Parameters says a report is due. Resetting afterwards keeps the same
		// counts from being sent again at the next Start.
		if (enabled && parameters.DailyBattles_isReportNeeded())
		{
			if (debug) Debug.Log("[METRICS] Metrics.NotifyDailyBattlesDone");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.DailyBattlesPvP, null);
			map.Add(Parameters.Param.DailyBattlesPvE, null);
            // The day is read from Parameters before the reset below and is passed explicitly.
            map.Add(Parameters.Param.DailyBattlesDay, "" + parameters.dailyBattlesLastDayReported);
			SendMetric("DAILY_BATTLES", parameters.populateEmptyParameters(map));
			parameters.DailyBattles_reset();
		}
	}
    
	private void NotifyGameOpenByPushNotification(string notificationType, string notificationSubType)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.NotifyGameOpenByPushNotification");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Current_MM, null);
			map.Add(Parameters.Param.Notif_Type, notificationType);
			map.Add(Parameters.Param.Notif_SubType, notificationSubType);
			// Type and sub-type are joined without a separator; for example, "a" and "b" give
			// "ab".
			map.Add(Parameters.Param.Notif_SKU, notificationType + notificationSubType);
			SendMetric("SAND_NOTIFICATION", parameters.populateEmptyParameters(map));
		}
	}

	public void DailyMissionCompleted(string dailyMissionSku, int numberOfMissionStillActive)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.DailyMissionCompleted");
			// The previous completion time must be read before DailyMissions_SetCompletedAt
			// overwrites it at the end; otherwise the gap would always be 0.
			long missionCompletedPrevious = parameters.DailyMissions_GetPreviousSkuCompletedAt(dailyMissionSku);
			long missionCompletedTimeAgo = parameters.getCurrentTimeMillis()-missionCompletedPrevious;
			// Integer division truncates: 9000000 ms is 2.5 hours and is sent as 2.
			long numberOfHoursFromLastMission = missionCompletedTimeAgo/(1000*60*60);  // convert millis to hours
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param,string>();
			map.Add(Parameters.Param.Mission_Title, dailyMissionSku);
			map.Add(Parameters.Param.Time_Since_Last, "" + numberOfHoursFromLastMission);
			map.Add(Parameters.Param.Other_Active, "" + numberOfMissionStillActive);
			SendMetric("SAND_PVP_MISSIONS", parameters.populateEmptyParameters(map));
			parameters.DailyMissions_SetCompletedAt(dailyMissionSku);
		}
	}

	public void NotifyNotEnoughtResources(bool spentPC, long amountTotal, long amountNeeded, ESpentCurrency spentCurrency, string earnedItemSku="")
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.NotifyNotEnoughtResources: ");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param, string>();
			string currency = spentPC ? "PC" : "SC";
			// A null SKU becomes empty, so the Item value is never null.
			if (earnedItemSku==null) earnedItemSku=string.Empty;
			map.Add(Parameters.Param.Currency, currency);
			// The player's total goes into Amount_Spent and the required amount into Amount_Need.
			map.Add(Parameters.Param.Amount_Spent, "" + amountTotal);
			map.Add(Parameters.Param.Amount_Need, "" + amountNeeded);
			map.Add(Parameters.Param.Group_Spent, spentCurrency.ToString());
			map.Add(Parameters.Param.Item, earnedItemSku);
			map.Add(Parameters.Param.Ship_Tier, null);
			map.Add(Parameters.Param.Session_nb, null);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Current_MM, null);
			SendMetric("SAND_NO_RESOURCES", parameters.populateEmptyParameters(map));
		}
	}

	private void TutorialCompleted()
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.TutorialCompleted");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param, string>();
			map.Add(Parameters.Param.Global_Playtime, null);
			map.Add(Parameters.Param.Days_Played, null);
			map.Add(Parameters.Param.Session_nb, null);
			SendMetric("TUTORIAL_COMPLETED", parameters.populateEmptyParameters(map));

            // Send Facebook event
            if (useFacebookTracking) SendFacebookEvent("TutorialCompleted");
			
            if (useMobileAppTracker)
            {
                try
                {
                    MATBinding.MeasureAction("tutorialCompleted");
                } catch (System.Exception e) {
                    Debug.LogError("MobileAppTracker measure-action Falied: " + e);
                }
            }
		}
	}
	
	public void RewardFromPendingTransaction(Transaction tr)
	{
		if (tr.GetFinalPremiumCurrency()>0)
		{
		}
	}
	
	public void LeaguesScoreChangedAfterBattle(string leagueSku, long totalScore, long deltaScore)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] Metrics.LeaguesScoreChangedAfterBattle");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param, string>();
			map.Add(Parameters.Param.League_Name, leagueSku);
			map.Add(Parameters.Param.Total_Score, "" + totalScore);
			map.Add(Parameters.Param.Delta_Score, "" + deltaScore);
			SendMetric("SAND_LEAGUE_SCORE", parameters.populateEmptyParameters(map));
		}
	}

	public void TeaserPopupAction(ETeaserPopupAction action)
	{
		if (enabled && !teaserPopupActionSent)
		{
			// The flag is set before sending and never cleared, so only the first call made while
			// enabled is reported; calls while disabled do not use up the slot.
			teaserPopupActionSent = true;
			if (debug) Debug.Log("[METRICS] Metrics.TeaserPopupAction");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param, string>();
			map.Add(Parameters.Param.TeaserAction, action.ToString());
			SendMetric("SAND_TEASER_POPUP", parameters.populateEmptyParameters(map));
		}
	}
    
	public void TeaserPopupCrash(string errorMessage)
	{
		if (enabled && !teaserPopupCrashSent)
		{
			teaserPopupCrashSent = true;
			// Messages over 32 characters are cut to their first 32. errorMessage must not be
			// null, because Length is read directly.
			if (errorMessage.Length>32)
			{
				errorMessage = errorMessage.Substring(0, 32);
			}
			if (debug) Debug.Log("[METRICS] Metrics.TeaserPopupCrash");
			Dictionary<Parameters.Param,string> map = new Dictionary<Parameters.Param, string>();
			map.Add(Parameters.Param.TeaserError, errorMessage);
			SendMetric("SAND_TECH_ERROR_TEASER", parameters.populateEmptyParameters(map));
		}
	}

    public void LoadingFunnel(ELoadingFunnelStep step, bool undo=false)
    {
        // This funnel is gated only by useCylario, not by enabled. It therefore reports even when
        // metrics are disabled by config, and also before Init runs, because useCylario starts as
        // true.
        if (useCylario)
        {
            // Each step maps to a fixed numbered string; a step without a case keeps "unknown".
            string stepStr = "unknown";
            switch (step)
            {
            case ELoadingFunnelStep.START:
                stepStr = "1_LOADING_START"; break;
            case ELoadingFunnelStep.PREPROCESS:
                stepStr = "2_LOADING_PREPROCESS_OK"; break;
            case ELoadingFunnelStep.ASSETS_LUT:
                stepStr = "3_LOADING_ASSETS_LUT_OK"; break;
            case ELoadingFunnelStep.AUTH:
                stepStr = "4_LOADING_AUTH"; break;
            case ELoadingFunnelStep.LOGIN:
                stepStr = "5_LOADING_LOGIN"; break;
            case ELoadingFunnelStep.LOGIN_OK:
                stepStr = "6_LOADING_LOGIN_OK"; break;
            case ELoadingFunnelStep.END:
                stepStr = "7_LOADING_END"; break;
            }

            // Delta in milliseconds since the previous funnel call. Example: previous at 1200 ms
            // and now at 3450 ms gives 2250. START is forced to 0 because it opens the funnel, and
            // lastEvent advances on undo calls too.
            int timeDelta = (int) ((long) (Time.time * 1000d) - lastEvent);
            lastEvent = (long) (Time.time * 1000d);
            if (step == ELoadingFunnelStep.START) timeDelta = 0;

            // A normal call records the delta for its step, and undo resends that recorded value
            // instead; undoing a step that was never recorded throws KeyNotFoundException.
            if (!undo)
            {
                loadingFunnelTimes[step] = timeDelta;
            }
            else
            {
                timeDelta = loadingFunnelTimes[step];
            }

            // The step string, delta and undo flag go to RTAnalyticsAgent rather than through
            // SendMetric, so Flurry and Omniata never receive the loading funnel.
            RTAnalyticsAgent.SendEvent_LoadingFunnel(stepStr, timeDelta, undo);

            if (debug) Debug.Log("################################:  " + stepStr + "  /  " + timeDelta);
        }
    }
    
	/// <summary>
	/// Checks enabled again, so private callers need no extra gate. Every call in this class uses
	/// the default ALL target, so each event is offered to both Flurry and Omniata. Each backend
	/// needs its use flag, and an exception in one is caught so the other still gets the event.
	/// </summary>
	private void SendMetric(string id, Dictionary<string,string> map, ETargets target=ETargets.ALL)
	{
		if (enabled)
		{
			if (debug) Debug.Log("[METRICS] id: " + id);
			if (debug)
			{
				foreach(KeyValuePair<string, string> entry in map)
				{
					Debug.Log("[METRICS] ****************  " + entry.Key + " : " + entry.Value);
				}
			}
			if (target==ETargets.FLURRY || target==ETargets.ALL)
			{
				if (useFlurry)
				{
                    try
                    {
						FlurryAgent.LogEvent(id, map);
                    } catch (System.Exception e) {
                        if (debug) Debug.Log("[METRICS] Metrics Engine for FLURRY try-catch error: " + e);
                    }
				} else {
					if (debug) Debug.Log("[METRICS] Metrics Engine for FLURRY is disabled. sendMetric '" + id + "' ignored.");
				}
			}
			if (target==ETargets.OMNIATA || target==ETargets.ALL)
			{
				if (useOmniata)
				{
                    try
                    {
                        OmniataSDK.Omniata.Instance.TrackOm(id, map);
                    }catch (System.Exception e){
                        if (debug) Debug.Log("[METRICS] Metrics Engine for OMNIATA try-catch error: " + e);
                    }
                } else {
					if (debug) Debug.Log("[METRICS] Metrics Engine for OMNIATA is disabled. sendMetric '" + id + "' ignored.");
				}
			}
		}
	}

    /// <summary>
    /// No enabled check here; callers gate on useFacebookTracking. amount defaults to 0 for plain
    /// count events.
    /// </summary>
    private void SendFacebookEvent(string eventName, float amount = 0)
    {
        if (debug) Debug.Log("[METRICS] Facebook Metrics... log event '" + eventName + "' with incrementation of '" + amount + "'");
        try
        {
            Facebook.Unity.FB.LogAppEvent(eventName, amount);
        }catch (System.Exception e) {
            if (debug) Debug.Log("[METRICS] Facebook Metrics... log event FAILED! try-catch exception: " + e);
        }
    }


	/// <summary>
	/// Logs the purchase through the Facebook purchase call; exceptions are caught and logged only
	/// in debug.
	/// </summary>
	private void SendFacebookEventPurchase(float amount, string currencyCode)
	{
		if (debug) Debug.Log("[METRICS] Facebook Metrics... log purchase of: " + amount + " " + currencyCode);
        try
        {
            Facebook.Unity.FB.LogPurchase(amount, currencyCode);
        }catch (System.Exception e) {
            if (debug) Debug.Log("[METRICS] Facebook Metrics... log purchase FAILED! try-catch exception: " + e);
        }
	}

    /// <summary>
    /// Receives the customizer body, or null when Omniata is off, the request fails, or the
    /// response is null.
    /// </summary>
    public delegate void OnOmniataCustomizerResponse(string response);

    public void Omniata_CustomizerRequest(OnOmniataCustomizerResponse responseDelegate)
    {
        // When Omniata is off, the delegate is called synchronously with null and no request is
        // made.
        if (!useOmniata)
        {
            responseDelegate(null);
            return;
        }
        // Stored in the field because the response handler has no other way to reach it; only the
        // latest delegate is kept.
        this.responseDelegate = responseDelegate;
        // The query string carries the user id, the Omniata api key from config and the fixed
        // channel id, appended without URL encoding.
        string url = OMNIATA_CHANNEL_URL + "?uid=" + InstanceManager.RequestNetwork.uid + "&api_key=" + InstanceManager.Config.GetOmniataApiKey() + "&channel_id=" + OMNIATA_CHANNEL_ID;
        InstanceManager.Instance.RequestWWW(url, Omniata_OnWWWResponse);
    }

    private void Omniata_OnWWWResponse(InstanceManager.WWWResponse wwwResponse)
    {
        string response = null;
        // The body is used only on success; a null or failed response yields null.
        if (wwwResponse != null && wwwResponse.success)
        {
            response = wwwResponse.body;
        }
        responseDelegate(response);
    }

    public void CheatEvent(string eventName)
    {
        // Console cheat names map to reporting calls with fixed test data. Each test is
        // independent, unknown names do nothing, and the calls still respect enabled.
        if ("metrics.open".Equals(eventName)) GameStart();
        if ("metrics.close".Equals(eventName)) GameClosed();
        if ("metrics.purchase".Equals(eventName)) Purchase("USD", 123.45f, "sku_0");
        if ("metrics.social".Equals(eventName)) SocialPlatformAction("consoleTest", "consolePlatform", 0);
        if ("metrics.shopopened".Equals(eventName)) ShopOpened();
        if ("metrics.shopclosed".Equals(eventName)) ShopClosed();
        if ("metrics.buy".Equals(eventName)) BuyItem(false, "testingConsole", MetricsManager.StoreId.unknown);
        if ("metrics.objective".Equals(eventName)) ObjectiveCompleted("objetiveX");
        if ("metrics.reward".Equals(eventName)) RewardReceived(MetricsManager.ERewardType.other);
        if ("metrics.newstage".Equals(eventName)) GameStageChanged(MetricsManager.EGameState.city);
    }

    public void Debug_resendDeviceTokenToOmniata()
    {
        // Unlike Init, this checks neither enabled nor useOmniata, passes the token unchanged with
        // hyphens included, and always logs it.
        string deviceToken = NotificationsManager.Instance.getRemoteNotificationsToken();
        Debug.Log("#### deviceToken: " + deviceToken);
        if (deviceToken != null && deviceToken.Length > 0)
        {
            OmniataSDK.Omniata.Instance.EnableOmPushNotifications(deviceToken);
            Debug.Log("#### deviceToken SENT to omniata!");
        }
    }

	public int GetDaysFromInstalation()
	{
		// Returns the days played from Parameters, truncated to int, when enabled, and 0
		// otherwise, because Parameters is only initialized when metrics are enabled.
		if (enabled)
		{
			return (int)parameters.getDaysPlayed();
		} else {
			if (debug) Debug.Log("[METRICS] GetDaysFromInstalation: parameters are not initilized!!! returning 0 ");
			return 0;
		}
	}
}
// ################################################################
// ################################################################
// ################################################################ - END - METRICS PUBLIC API - END
// ################################################################
// ################################################################
// ################################################################
