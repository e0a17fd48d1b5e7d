using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;


/// <summary>
/// GENERIC. All project based config scripts inherit from this base class.
/// </summary>
public abstract class Config
{
  /// <summary>
  /// This prefix is written before every line printed by PrintRewritableParams, so that output can
  /// be filtered.
  /// </summary>
  private const string DEBUG_CHANNEL = "[CONFIG_PARAMS] ";

  //CONSTANTS CHEATS
  protected const string PARAM_CHEATS = "cheats";

  //CONSTANTS VIP
  protected const string PARAM_IS_VIP = "isVip";

  //CONSTANTS ARENA
  protected const string PARAM_ARENA_ENABLED = "arenaEnabled";

  //CONSTANTS DEBUG VERBOSE
  protected const string PARAM_DEBUG_VERBOSE_ENABLED = "debugVerboseEnabled";

  //CONSTANTS DEBUG JUNKYARD VERBOSE
  protected const string PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED = "debugJunkyardVerboseEnabled";

  //CONSTANTS DEBUG USERDATA
  protected const string PARAM_DEBUG_USERDATA_ENABLED = "debugUserDataEnabled";

  //CONSTANTS OMNIATA CUSTOMIZER
  protected const string PARAM_USE_OMNIATA_CUSTOMIZER = "useOmniataCustomizer";

  //CONSTANTS OMNIATA KEY
  protected const string PARAM_OMNIATA_API_KEY = "omniataApiKey";

  //GAMEPLAY ACTIONS ENCRYPTION
  protected const string PARAM_GAMEPLAY_ACTIONS_ENCRYPTED = "gameplayActionsEncrypted";

  //CONSTANTS FACEBOOK APP ID
  protected const string PARAM_FACEBOOK_APP_ID = "facebookAppId";

  //CONSTANTS FLURRY API KEY
  protected const string PARAM_FLURRY_API_KEY = "flurryApiKey";

  // CONSTANTS PLATFORM STORE URL
  protected const string PARAM_PLATFORM_STORE_URL = "platformStoreUrl";

  //CONSTANTS MOBILE APP TRACKING
  protected const string PARAM_MOBILE_APP_TRACKING = "mobileAppTracking";

  //CONSTANTS INTRO ENABLED
  protected const string PARAM_INTRO_ENABLED = "introEnabled";
  
  //CONSTANTS HAPPY MOMENTS ENABLED
  protected const string PARAM_HAPPY_MOMENTS_ENABLED = "happyMomentsEnabled";
  
  //CONSTANTS FACTIONS
  protected const string PARAM_FACTIONS_ENABLED = "factionsEnabled";
  
  // CONSTANTS USE MESSAGING TRACKING
  protected const string PARAM_USE_MESSAGING_TRACKING = "useMessagingTracking";

  //CONSTANTS NUMBER OF RETRIES ON SERVER RESPONSE ERROR
  protected const string PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR = "numberOfRetriesOnServerResponseError";

  // CONSTANTS OUTOFSYNC_POST
  protected const string PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS = "allowSendDebugActionsInOutOfSyncReports";

  //CONSTANTS WARNING_POST
  protected const string PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS = "allowSendDebugActionsInWarningReports";

  // CONSTANTS USE DYNAMIC MAP EVENTS
  protected const string PARAM_DYNAMIC_MAP_EVENTS_ENABLED = "dynamicMapEventsEnabled";

  // CONSTANTS USE DAILY MISSIONS
  protected const string PARAM_DAILY_MISSIONS_ENABLED = "dailyMissionsEnabled";

  //CONSTANTS METRICS
  protected const string PARAM_METRICS_ENABLED = "metricsEnabled";
  protected const string PARAM_METRICS_USE_FLURRY = "useFlurry";
  protected const string PARAM_METRICS_USE_OMNIATA = "useOmniata";
  protected const string PARAM_METRICS_USE_RAZOLYTICS = "useRazolytics";
  protected const string PARAM_METRICS_USE_CYLARIO = "useCylario";
  protected const string PARAM_METRICS_USE_MOBILE_APP_TRACKER = "useMobileAppTracker";
  protected const string PARAM_METRICS_USE_FACEBOOK_TRACKING = "useFacebookTracking";

  //CONSTANTS ADS
  protected const string PARAM_ADS_ENABLED = "adsEnabled";
  protected const string PARAM_SHOW_ADS_ENABLED = "showAdsEnabled";
  protected const string PARAM_ADS_USE_CHART_BOOST = "useChartBoost";

  protected const string PARAM_SHOW_PENDING_TRANSACTIONS_VIA_WELCOME_POPUP = "showPendingTransactionsViaWelcomePopup";
  protected const string PARAM_SHOW_PROFILE_BUTTON = "showProfileButton";

  protected const string PARAM_USE_HAZARDS = "useHazards";
  protected const string PARAM_USE_ERROR_METRICS = "useErrorMetrics";
  protected const string PARAM_USE_LEAGUES = "useLeagues";
  protected const string PARAM_USE_RESUME_END_BATTLE = "useResumeEndBattle";

  protected const string PARAM_USE_CUSTOMIZER_REQUEST_AFTER_AUTH = "useCustomizerRequestAfterAuth";

  // ADCOLONY
  protected const string PARAM_USE_ADCOLONY = "useAdColony";
  protected const string PARAM_ADCOLONY_API_KEY = "adColonyApiKey";
  protected const string PARAM_ADCOLONY_API_ZONES = "adColonyApiZones";
  protected const string PARAM_ADCOLONY_API_ZONE_NAMES = "adColonyApiZoneNames";

  // PARAM_USE_DAILY_MISSIONS_SYNC_AFTER_BATTLE
  protected const string PARAM_USE_DAILY_MISSIONS_SYNC_AFTER_BATTLE = "useDailyMissionsSyncAfterBattle";

  // PARAM_USE_LIMIT_SIDE_MISSIONS
  protected const string PARAM_USE_LIMIT_SIDE_MISSIONS = "useLimitSideMissions";

  protected const string PARAM_USE_WHOLE_MAP_FOR_CANDIDATE_SIDE_MISSIONS = "useWholeMapForCandidateSideMissions";

  protected const string PARAM_USE_FACEBOOK_PLATFORM = "useFacebookPlatform";

  protected const string PARAM_USE_TEASER_POPUP = "useTeaserPopup";

  protected const string PARAM_USE_DARK_BACKGROUND_IN_EDITSHIP = "useDarBackgroundInEditShip";

  // PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST
  protected const string PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST = "useServerCallToPreventCustomizerRequest";

  // PARAM_USE_FEAT_LOG_SYNC
  protected const string PARAM_USE_FEAT_LOG_SYNC = "useFeatsLogSync";

  protected const string PARAM_USE_FLEET_MANAGEMENT = "useFleetManagement";

  protected const string PARAM_USE_STARTER_PACK = "useStarterPack";

  protected const string PARAM_USE_TUNNING = "useTunning";

  /// <summary>
  /// Set to false here and not read anywhere in the code shown.
  /// </summary>
  private const bool VERBOSE = false;

  /// <summary>
  /// This map is created lazily on the first accepted SetParamData call, so it stays null until a
  /// subclass assigns a default.
  /// </summary>
  private Dictionary<string, ParamData> mapParams;

  //Used to know when the params have been already retreived from XML
  private bool paramsAreReadyForAccess = false;

  // The keys list of the params that must be retrieved from the server XML
  private List<string> rewritableParamKeys;


  //The constructor as it is an abstract class
  protected Config() { }

  //PUBLIC STATIC FUNCTIONS

  /// <summary>
  /// Gets the config.
  /// </summary>
  /// <returns>The config.</returns>
  public static Config GetConfig()
  {
    return InstanceManager.Config;
  }

  /// <summary>
  /// Gets the mode.
  /// </summary>
  /// <returns>The mode.</returns>
  public static BuildSettings.EBuildMode GetMode()
  {
    return Config.GetConfig().GetConfigMode();
  }

  /// <summary>
  /// Gets the build mode of this config.
  /// </summary>
  /// <returns>The build mode.</returns>
  public abstract BuildSettings.EBuildMode GetConfigMode();

  //ABSTRACT FUNCTIONS

  /// <summary>
  /// Determines whether the definitions are taken from the assets LUT.
  /// </summary>
  /// <returns><c>true</c> if the definitions are taken from the assets LUT; otherwise, <c>false</c>.</returns>
  public abstract bool getDefinitionsFromAssetsLUT();

  public abstract bool UsePersistenceInitialValuesOffline();

  //IsJumpEventTestEnabled
  public abstract bool IsJumpEventTestEnabled();


  //PUBLIC FUNCTIONS

  /// <summary>
  /// Init this instance.
  /// </summary>
  protected void  Init()
  {
    //Defines the params that are overwritten by the server xml. It should be call before any call to CheckInitializedParamsByDefault
    DefineRewritableParams();

    //Give default values for all the values before receiving the xml param.
    PopulateRewritableParamsByDefault();
    
    CheckRewritableParamsByDefault();
  }
  public bool IsUnityProEnabled()
  {
    return true;
  }

  /// <summary>
  /// Determines whether the bundles are loaded from cache.
  /// </summary>
  /// <returns><c>true</c>, if bundles are loaded from cache, <c>false</c> otherwise.</returns>
  public virtual bool getBundlesFromCache()
  {
    //Bundles are always loaded from cache by default
    return true;
  }

  /// <summary>
  /// Uses the share in battle.
  /// </summary>
  /// <returns><c>true</c>, if share in battle was used, <c>false</c> otherwise.</returns>
  public bool UseShareInBattle()
  {
    // Sharing in battle needs both sharing enabled and a device not flagged as low on memory;
    // either one alone turns it off.
    return (!InstanceManager.CustomSettings.HasLowMemory() && InstanceManager.CustomSettings.SharingEnabled);
  }


//PARAMETERS BY DEFAULT

  /// <summary>
  /// Defines the rewritable parameters. This method should contain
  /// the list of keys: the xml params from server
  /// </summary>
  private void DefineRewritableParams()
  {
    // Recreated on each call, so calling Init twice replaces the key list.
    // paramsThatMushBePopulatedByServer is not cleared, and its entries would then appear twice.
    rewritableParamKeys = new List<string>();

    // The order here is the order in which server values are applied and printed. A key added
    // twice is processed twice but stored once, since mapParams is keyed by name.
    AddParameter(PARAM_CHEATS);
    AddParameter(PARAM_IS_VIP);
    AddParameter(PARAM_ARENA_ENABLED);
    AddParameter(PARAM_DEBUG_VERBOSE_ENABLED);
    AddParameter(PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED);
    AddParameter(PARAM_DEBUG_USERDATA_ENABLED);
    AddParameter(PARAM_USE_OMNIATA_CUSTOMIZER);
    AddParameter(PARAM_OMNIATA_API_KEY);
    AddParameter(PARAM_GAMEPLAY_ACTIONS_ENCRYPTED);
    AddParameter(PARAM_FACEBOOK_APP_ID);
    AddParameter(PARAM_FLURRY_API_KEY);
    AddParameter(PARAM_PLATFORM_STORE_URL);
    AddParameter(PARAM_MOBILE_APP_TRACKING);
    AddParameter(PARAM_INTRO_ENABLED);
    AddParameter(PARAM_HAPPY_MOMENTS_ENABLED);
    AddParameter(PARAM_FACTIONS_ENABLED);
    AddParameter(PARAM_USE_MESSAGING_TRACKING);
    // Passing false marks the key as one that may be read before the server response without
    // raising the early-access error in GetParam; its local default is treated as good enough.
    AddParameter(PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR, false);
    AddParameter(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS);
    AddParameter(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS, false);
    AddParameter(PARAM_DYNAMIC_MAP_EVENTS_ENABLED);
    AddParameter(PARAM_DAILY_MISSIONS_ENABLED);
    AddParameter(PARAM_METRICS_ENABLED);
    AddParameter(PARAM_METRICS_USE_FLURRY);
    AddParameter(PARAM_METRICS_USE_OMNIATA);
    AddParameter(PARAM_METRICS_USE_RAZOLYTICS);
    AddParameter(PARAM_METRICS_USE_CYLARIO);
    AddParameter(PARAM_METRICS_USE_MOBILE_APP_TRACKER);
    AddParameter(PARAM_METRICS_USE_FACEBOOK_TRACKING);
    AddParameter(PARAM_ADS_ENABLED);
    AddParameter(PARAM_SHOW_ADS_ENABLED);
    AddParameter(PARAM_ADS_USE_CHART_BOOST);
    AddParameter(PARAM_SHOW_PENDING_TRANSACTIONS_VIA_WELCOME_POPUP);
    AddParameter(PARAM_SHOW_PROFILE_BUTTON);
    AddParameter(PARAM_USE_HAZARDS);
    AddParameter(PARAM_USE_ERROR_METRICS);
    AddParameter(PARAM_USE_LEAGUES);
    AddParameter(PARAM_USE_RESUME_END_BATTLE);
    AddParameter(PARAM_USE_CUSTOMIZER_REQUEST_AFTER_AUTH);
    AddParameter(PARAM_USE_ADCOLONY);
    AddParameter(PARAM_ADCOLONY_API_KEY);
    AddParameter(PARAM_ADCOLONY_API_ZONES);
    AddParameter(PARAM_ADCOLONY_API_ZONE_NAMES);
    AddParameter(PARAM_USE_DAILY_MISSIONS_SYNC_AFTER_BATTLE);
    AddParameter(PARAM_USE_LIMIT_SIDE_MISSIONS);
    AddParameter(PARAM_USE_WHOLE_MAP_FOR_CANDIDATE_SIDE_MISSIONS);
    AddParameter(PARAM_USE_FACEBOOK_PLATFORM);
    AddParameter(PARAM_USE_TEASER_POPUP);
    AddParameter(PARAM_USE_DARK_BACKGROUND_IN_EDITSHIP, false);
    AddParameter(PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST);
    AddParameter(PARAM_USE_FEAT_LOG_SYNC);
    AddParameter(PARAM_USE_FLEET_MANAGEMENT);
    AddParameter(PARAM_USE_STARTER_PACK);
    AddParameter(PARAM_USE_TUNNING);
  }

  /// <summary>
  /// Filled by AddParameter. It lists the keys that GetParam treats as not safe to read before the
  /// server response.
  /// </summary>
  private List<string> paramsThatMushBePopulatedByServer = new List<string>();

  /// <summary>
  /// Add a parameter that will posiible get a value from the server XML
  /// </summary>
  /// <param name="param"></param>
  private void AddParameter(string param, bool mushBePopulatedByServer = true)
  {
    if(mushBePopulatedByServer)
    { 
      paramsThatMushBePopulatedByServer.Add(param); 
    }

    rewritableParamKeys.Add(param);
  }

  /// <summary>
  /// Gives the default values for all the rewritable parameters
  /// This method is mandatory
  /// </summary>
  protected abstract void PopulateRewritableParamsByDefault();


  //PUBLIC METRICS PARAMS FUNCTIONS

  /// <summary>
  /// Determines whether this metric is enable.
  /// </summary>
  /// <returns><c>true</c> if this instance is metrics enabled; otherwise, <c>false</c>.</returns>
  public bool IsMetricsEnabled()
  {
    return GetParamAsBool(PARAM_METRICS_ENABLED);
  }

  /// <summary>
  /// Determines if use flurry is enabled.
  /// </summary>
  /// <returns><c>true</c> if this instance is use flurry enabled; otherwise, <c>false</c>.</returns>
  public bool Metrics_UseFlurry()
  {
    return GetParamAsBool(PARAM_METRICS_USE_FLURRY);
  }

  /// <summary>
  /// Determines if Use omniata is enabled.
  /// </summary>
  /// <returns><c>true</c> if use omniata is enabled; otherwise, <c>false</c>.</returns>
  public bool Metrics_UseOmniata()
  {
    return GetParamAsBool(PARAM_METRICS_USE_OMNIATA);
  }

  /// <summary>
  /// Determines if Use Razolytics is enabled.
  /// </summary>
  /// <returns><c>true</c> if use razolytics is enabled; otherwise, <c>false</c>.</returns>
  public bool Metrics_UseRazolytics()
  {
    return GetParamAsBool(PARAM_METRICS_USE_RAZOLYTICS);
  }

  /// <summary>
  /// Determines if Use Cylario is enabled.
  /// </summary>
  /// <returns><c>true</c> if use cylario is enabled; otherwise, <c>false</c>.</returns>
  public bool Metrics_UseCylario()
  {
    return GetParamAsBool(PARAM_METRICS_USE_CYLARIO);
  }

  /// <summary>
  /// Determines if Use Mobile App Tracker is enabled.
  /// </summary>
  /// <returns><c>true</c> if use mobile app tracker is enabled; otherwise, <c>false</c>.</returns>
  public bool Metrics_UseMobileAppTracker()
  {
    return GetParamAsBool(PARAM_METRICS_USE_MOBILE_APP_TRACKER);
  }

  /// <summary>
  /// Determines if Use Facebook Tracking is enabled.
  /// </summary>
  /// <returns><c>true</c> if use facebook tracking is enabled; otherwise, <c>false</c>.</returns>
  public bool Metrics_UseFacebookTracking()
  {
    return GetParamAsBool(PARAM_METRICS_USE_FACEBOOK_TRACKING);
  }

  /// <summary>
  /// Determines whether initialization Ads is enabled.
  /// </summary>
  /// <returns><c>true</c> if is ads enabled; otherwise, <c>false</c>.</returns>
  public bool IsAdsEnabled()
  {
    return GetParamAsBool(PARAM_ADS_ENABLED);
  }

  /// <summary>
  /// Determines whether Show Ads is enabled.
  /// </summary>
  /// <returns><c>true</c> if is show ads enabled; otherwise, <c>false</c>.</returns>
  public bool IsShowAdsEnabled()
  {
    return GetParamAsBool(PARAM_SHOW_ADS_ENABLED);
  }

  /// <summary>
  /// Determines if Use Chart Boost is enabled.
  /// </summary>
  /// <returns><c>true</c> if use chart boost is enabled; otherwise, <c>false</c>.</returns>
  public bool Ads_UseChartBoost()
  {
    return GetParamAsBool(PARAM_ADS_USE_CHART_BOOST);
  }



//PUBLIC GETTERS

  /// <summary>
  /// Determines whether Cheats are enabled
  /// </summary>
  /// <returns><c>true</c> if Cheats are enabled; otherwise, <c>false</c>.</returns>
  public bool AreCheatsEnabled()
  {
    return GetParamAsBool(PARAM_CHEATS);
  }

  /// <summary>
  /// Determines whether Vip is enabled
  /// </summary>
  /// <returns><c>true</c> if Vip is enabled; otherwise, <c>false</c>.</returns>
  public bool IsVipEnabled()
  {
    return GetParamAsBool(PARAM_IS_VIP);
  }

  /// <summary>
  /// Determines whether Arena is enabled.
  /// </summary>
  /// <returns><c>true</c> if is arena enabled; otherwise, <c>false</c>.</returns>
  public bool IsArenaEnabled()
  {
    return GetParamAsBool(PARAM_ARENA_ENABLED);
  }

  /// <summary>
  /// Determines if Debug Verbose is enabled
  /// </summary>
  /// <returns><c>true</c> if Debug Verbose is enabled; otherwise, <c>false</c>.</returns>
  public bool UseDebugVerbose()
  {
    return GetParamAsBool(PARAM_DEBUG_VERBOSE_ENABLED);
  }

  /// <summary>
  /// Determines if Debug Junkyard Verbose is enabled
  /// </summary>
  /// <returns><c>true</c> if Debug Junkyard Verbose is enabled; otherwise, <c>false</c>.</returns>
  public bool UseDebugJunkyardVerbose()
  {
    return GetParamAsBool(PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED);
  }

  /// <summary>
  /// Determines if Debug UserData is enabled
  /// </summary>
  /// <returns><c>true</c> if Debug UserData is enabled; otherwise, <c>false</c>.</returns>
  public bool UseDebugUserData()
  {
    return GetParamAsBool(PARAM_DEBUG_USERDATA_ENABLED);
  }

  /// <summary>
  /// Determines if omniata customizer is enabled
  /// </summary>
  /// <returns><c>true</c> if omniata customizer is enabled; otherwise, <c>false</c>.</returns>
  public bool UseOmniataCustomizer()
  {
    return GetParamAsBool(PARAM_USE_OMNIATA_CUSTOMIZER);
  }

  /// <summary>
  /// Gets the omniata API Key
  /// </summary>
  /// <returns></returns>
  public string GetOmniataApiKey()
  {
    return GetParamAsString(PARAM_OMNIATA_API_KEY);
  }

  public bool IsGameplayEncryptedEnabled()
  {
    return GetParamAsBool(PARAM_GAMEPLAY_ACTIONS_ENCRYPTED);
  }

  /// <summary>
  /// Gets the Flurry API Key
  /// </summary>
  /// <returns></returns>
  public string GetFlurryApiKey()
  {
    return GetParamAsString(PARAM_FLURRY_API_KEY);
  }
  
  /// <summary>
  /// Gets the facebook App Id
  /// </summary>
  /// <returns></returns>
  public string GetFacebookAppId()
  {
    return GetParamAsString(PARAM_FACEBOOK_APP_ID);
  }

  /// <summary>
  /// Gets the platform store URL
  /// </summary>
  /// <returns></returns>
  public string GetPlatformStoreUrl()
  {
    return GetParamAsString(PARAM_PLATFORM_STORE_URL);
  }

  /// <summary>
  /// Gets the mobile app tracking ids
  /// </summary>
  /// <returns></returns>
  public MobileAppTrackingIds GetMobileAppTrackingIds()
  {
    return GetParamAsMobileAppTrackingIds(PARAM_MOBILE_APP_TRACKING);
  }
  
  /// <summary>
  /// Determines whether the Intro is enabled.
  /// </summary>
  /// <returns><c>true</c> if is intro enabled; otherwise, <c>false</c>.</returns>
  public bool IsIntroEnabled()
  {
    return GetParamAsBool(PARAM_INTRO_ENABLED);
  }

  /// <summary>
  /// Determines whether the HappyMoments are enabled.
  /// </summary>
  /// <returns><c>true</c> if are HappyMoments enabled; otherwise, <c>false</c>.</returns>
  public bool UseHappyMoments()
  {
    return GetParamAsBool(PARAM_HAPPY_MOMENTS_ENABLED);
  }

  /// <summary>
  /// Determines whether Factions are enabled
  /// </summary>
  /// <returns><c>true</c> if Faction are enabled; otherwise, <c>false</c>.</returns>
  public bool IsFactionsEnabled()
  {
    return GetParamAsBool(PARAM_FACTIONS_ENABLED);
  }

  /// <summary>
  /// Determines whether the in-app messaging tracking is enabled.
  /// </summary>
  /// <returns><c>true</c> if message tracking is enabled; otherwise, <c>false</c>.</returns>
  public bool UseMessagingTracking()
  {
    return GetParamAsBool(PARAM_USE_MESSAGING_TRACKING);
  }

  /// <summary>
  /// Gets the max number of retries for server responding with error
  /// </summary>
  /// <returns>The number of retries.</returns>
  public int GetNumberOfRetriesOnServerResponseError()
  {
    return GetParamAsInt(PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR);
  }

  /// <summary>
  /// Determines whether Out of sync reports will contain the debug actions history
  /// </summary>
  /// <returns><c>true</c> if out of sync reports debug actions array is enabled; otherwise, <c>false</c>.</returns>
  public bool AllowSendDebugActionsInOutOfSyncReports()
  {
    return GetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS);
  }

  /// <summary>
  /// Determines whether Warning reports will contain the debug actions history
  /// </summary>
  /// <returns><c>true</c> if warning reports debug actions array is enabled; otherwise, <c>false</c>.</returns>
  public bool AllowSendDebugActionsInWarningReports()
  {
    return GetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS);
  }

  /// <summary>
  /// Determines whether the dynamic map events are enabled.
  /// </summary>
  /// <returns><c>true</c> if the dynamic map events are enabled; otherwise, <c>false</c>.</returns>
  public bool UseDynamicMapEvents()
  {
    return GetParamAsBool(PARAM_DYNAMIC_MAP_EVENTS_ENABLED);
  }

  /// <summary>
  /// Determines whether the daily missions are enabled.
  /// </summary>
  /// <returns><c>true</c> if the daily missions are enabled; otherwise, <c>false</c>.</returns>
  public bool UseDailyMissions()
  {
    return GetParamAsBool(PARAM_DAILY_MISSIONS_ENABLED);
  }

  /// <summary>
  /// Determines whether to show the transactions queue via the welcome popup
  /// </summary>
  /// <returns><c>true</c> if the transactions queue must be shown; otherwise, <c>false</c>.</returns>
  public bool ShowPendingTransactionsViaWelcomePopup()
  {
    return GetParamAsBool(PARAM_SHOW_PENDING_TRANSACTIONS_VIA_WELCOME_POPUP);
  }
  
  /// <summary>
  /// Determines whether to show the profile button
  /// </summary>
  /// <returns><c>true</c> if the profile button must be shown; otherwise, <c>false</c>.</returns>
  public bool ShowProfileButton()
  {
    return GetParamAsBool(PARAM_SHOW_PROFILE_BUTTON);
  }
  
  /// <summary>
  /// Determines whether to show hazards
  /// </summary>
  /// <returns><c>true</c> if hazards must be shown; otherwise, <c>false</c>.</returns>
  public bool UseHazards()
  {
    return GetParamAsBool(PARAM_USE_HAZARDS);
  }

  /// <summary>
  /// Determines whether to use error metrics
  /// </summary>
  /// <returns><c>true</c> if error metrics must be used; otherwise, <c>false</c>.</returns>
  public bool UseErrorMetrics()
  {
    return GetParamAsBool(PARAM_USE_ERROR_METRICS);
  }
  /// <summary>
  /// Determines whether to show the season leaguess
  /// </summary>
  /// <returns><c>true</c> if the season leagues must be shown; otherwise, <c>false</c>.</returns>
  public bool UseLeagues()
  {
    return GetParamAsBool(PARAM_USE_LEAGUES);
  }

  /// <summary>
  /// Determines whether to resume end battle instead of syncronizing with fleetbattle or arena
  /// </summary>
  /// <returns><c>true</c> if the end battle must be resumed; otherwise, <c>false</c>.</returns>
  public bool UseResumeEndBattle()
  {
    return GetParamAsBool(PARAM_USE_RESUME_END_BATTLE);
  }


  /// <summary>
  /// Determines whether the customizer request is made after authentication.
  /// </summary>
  /// <returns><c>true</c> if useCustomizerRequestAfterAuth; otherwise, <c>false</c>.</returns>
  public bool UseCustomizerRequestAfterAuth()
  {
    return GetParamAsBool(PARAM_USE_CUSTOMIZER_REQUEST_AFTER_AUTH);
  }

  /// <summary>
  /// Determines whether the AdColony are enabled.
  /// </summary>
  /// <returns><c>true</c> if the usage of AdColony are enabled; otherwise, <c>false</c>.</returns>
  public bool UseAdColony()
  {
    return GetParamAsBool(PARAM_USE_ADCOLONY);
  }

  /// <summary>
  /// Gets the AdColony API Key
  /// </summary>
  /// <returns></returns>
  public string GetAdColonyApiKey()
  {
    return GetParamAsString(PARAM_ADCOLONY_API_KEY);
  }

  /// <summary>
  /// Gets the AdColony API zones
  /// </summary>
  /// <returns></returns>
  public string GetAdcolonyApiZones()
  {
    return GetParamAsString(PARAM_ADCOLONY_API_ZONES);
  }

  /// <summary>
  /// Gets the AdColony API zones names
  /// </summary>
  /// <returns></returns>
  public string GetAdcolonyApiZoneNames()
  {
    return GetParamAsString(PARAM_ADCOLONY_API_ZONE_NAMES);
  }

  /// <summary>
  /// Determines whether to show the daily missions synchronization after battle
  /// </summary>
  /// <returns><c>true</c> if the daily missions synchronization after battle must be shown; otherwise, <c>false</c>.</returns>
  public bool UseDailyMissionsSyncAfterBattle()
  {
    return GetParamAsBool(PARAM_USE_DAILY_MISSIONS_SYNC_AFTER_BATTLE);
  }

  /// <summary>
  /// Determines whether to use limit side missions
  /// </summary>
  /// <returns><c>true</c> if the usage of limit side missions is true; otherwise, <c>false</c>.</returns>
  public bool UseLimitSideMissions()
  {
    return GetParamAsBool(PARAM_USE_LIMIT_SIDE_MISSIONS);
  }

  /// <summary>
  /// Determines whether to use the whole map for the generation of missions
  /// </summary>
  /// <returns><c>true</c> if the usage of the whole map for generation of missions is true; otherwise, <c>false</c>.</returns>
  public bool UseWholeMapForCandidateSideMissions()
  {
    return GetParamAsBool(PARAM_USE_WHOLE_MAP_FOR_CANDIDATE_SIDE_MISSIONS);
  }

  /// <summary>
  /// Determines whether to show the Facebook publish feed window or resort to using the Mobile Trackers
  /// </summary>
  /// <returns><c>true</c> if the Facebook publish is meant to be used; otherwise, <c>false</c>.</returns>
  public bool UseFacebookPlatform()
  {
    return GetParamAsBool(PARAM_USE_FACEBOOK_PLATFORM);
  }

  /// <summary>
  /// Determines if the teaser popup must be shown.
  /// </summary>
  /// <returns><c>true</c> if usage of teaser popup is true; otherwise, <c>false</c>.</returns>
  public bool UseTeaserPopup()
  {
    return GetParamAsBool(PARAM_USE_TEASER_POPUP);
  }

  /// <summary>
  /// Determines wether the EditShip use the dark background.
  /// </summary>
  /// <returns><c>true</c> if darkBackground will be used; otherwise, <c>false</c>.</returns>
  public bool UseDarkBackgroundInEditShip()
  {
    return GetParamAsBool(PARAM_USE_DARK_BACKGROUND_IN_EDITSHIP);
  }

  /// <summary>
  /// Determines if it is used a call to the server to prevent making the customizer request.
  /// </summary>
  /// <returns><c>true</c> if it is not necessary to make customizer request due to sent info from server with enough time to get the params; otherwise, <c>false</c>.</returns>
  public bool useServerCallToPreventCustomizerRequest()
  {
    return GetParamAsBool(PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST);
  }

  /// <summary>
  /// Determines if FeatLog synchronization is enabled.
  /// </summary>
  /// <returns><c>true</c> if feat synchronization will be used; otherwise, <c>false</c>.</returns>
  public bool UseFeatLogSync()
  {
    return GetParamAsBool(PARAM_USE_FEAT_LOG_SYNC);
  }

  /// <summary>
  /// Determines if the fleet management
  /// </summary>
  /// <returns><c>true</c> if Fleet management is used; otherwise, <c>false</c>.</returns>
  public bool UseFleetManagement()
  {
    return GetParamAsBool(PARAM_USE_FLEET_MANAGEMENT);
  }

  /// <summary>
  /// Determines if Starter pack is used.
  /// </summary>
  public bool UseStarterPack()
  {
    return GetParamAsBool(PARAM_USE_STARTER_PACK);
  }

  /// <summary>
  /// Determines if Tunning is enabled.
  /// </summary>
  public bool UseTunning()
  {
    return GetParamAsBool(PARAM_USE_TUNNING);
  }


  /// <summary>
  /// Determines whether Keyboard is enabled
  /// </summary>
  /// <returns><c>true</c> if is use keyboard; otherwise, <c>false</c>.</returns>
  public bool UseKeyboard()
  {
    // Checks the ready flag first, so the keyboard stays off until server data has been applied,
    // whatever the local cheats default says.
    return IsReadyForAccess() && AreCheatsEnabled();
  }



//OTHERS
  //It is used to check if all the params that will be overwritten by the xml have been set with a default value

  /// <summary>
  /// CRITICAL: Checks the rewritable parameters by default. It checks all the parameters defined in DefineRewritableParams()
  /// that have a corresponding value in PopulateRewritableParamsByDefault(). Otherwise prints a LogError to console.
  /// </summary>
  private void CheckRewritableParamsByDefault()
  {
    CheckMissingRewritableParams();
  }

  /// <summary>
  /// Determines whether this instance is rewritable ready for access
  /// </summary>
  /// <returns><c>true</c> if this instance is rewritable ready for access; otherwise, <c>false</c>.</returns>
  public bool IsReadyForAccess()
  {
    return paramsAreReadyForAccess;
  }

  /// <summary>
  /// Determines whether the parameter is a rewritable param or not
  /// </summary>
  /// <returns><c>true</c> if is a rewritable param key the specified _value; otherwise, <c>false</c>.</returns>
  /// <param name="_value">Key of the parameter.</param>
  private bool IsARewritableParamKey(string _value)
  {
    // Returns false while the key list is still null, which happens before Init runs.
    return rewritableParamKeys != null && rewritableParamKeys.Contains(_value);
  }

  /// <summary>
  /// Checks the missing rewritable parameters.
  /// </summary>
  private void CheckMissingRewritableParams()
  {
    if(IsLogErrorsEnabled())
    {
      if(rewritableParamKeys != null)
      {
        for(int i = 0, count = rewritableParamKeys.Count; i < count; ++i)
        {
          string paramKey = rewritableParamKeys[i];
          // Passing false keeps this lookup from raising the early-access error, because this
          // check runs before any server data exists.
          ParamData paramData = GetParam(paramKey, false);
          if(paramData == null)
          {
            LogError("Default value for parameter " + paramKey + " needs to be defined in " + this);
          }
        }
      }
    }
  }



  protected virtual void PopulateRewritableParamsAfterServer()
  {

  }

  /// <summary>
  /// Populates the rewritable parameters that can be overriden by the Server data
  /// </summary>
  /// <param name="_data">Server data.</param>
  public void PopulateRewritableParamsFromServer(JSONNode _data)
  {
    paramsAreReadyForAccess = true;

    // Builds a trace of the raw payload. It is assembled on every call but not written out
    // anywhere in this method.
    string msg =  "CONFIG: PopulateRewritableParamsFromServer: ";
    if (_data == null)
      msg += "null";
    else
    {
      msg += _data.ToString();

      if(rewritableParamKeys != null)
      {
        for(int i = 0, count = rewritableParamKeys.Count; i < count; ++i)
        {
          string paramKey = rewritableParamKeys[i];
          string paramValue;
          
          ParamData paramData = GetParam(paramKey, true);
          if(paramData != null)
          {
            // The switch uses the type of the local default, so the default fixes how the server
            // string is parsed. If a key has no default, its server value is skipped.
            paramValue = _data[paramKey];
            switch (paramData.Type)
            {
              case EParamType.Bool:
                {
                  // An empty or missing value leaves the default in place. bool.TryParse accepts
                  // "true" or "false" in any letter case and ignores surrounding spaces, so "1" or
                  // "yes" also leave the default unchanged.
                  if (paramValue != null && paramValue.Length > 0)
                  {
                    bool boolValue = false;
                    bool result = bool.TryParse(paramValue, out boolValue);
                    if (result)
                    {
                      paramData.SetupBool(boolValue);
                    }
                  }
              }
              break;

              case EParamType.String:
                {
                  if (paramValue != null && paramValue.Length > 0)
                  {
                    paramData.SetupString(paramValue);
                  }
                }
                break;

              case EParamType.Int:
                {
                  // Int32.TryParse fails on text that is not a number and on values outside the
                  // int range, such as "3000000000". In both cases the default retry count is
                  // kept, and no error is reported.
                  if(paramValue != null && paramValue.Length > 0)
                  {
                    int intValue = 0;
                    bool result = Int32.TryParse(paramValue, out intValue);
                    if(result)
                    {
                      paramData.SetupInt(intValue);
                    }
                  }
                }
                break;

              case EParamType.MobileAppTrackingIds:
                {
                  // This value is read as a JSON object rather than a string. Both advertiserId
                  // and conversionKey must be present, otherwise the whole pair is dropped and the
                  // default pair is kept. A half-filled pair is never stored.
                  JSONNode mobileAppTracking = _data[paramKey].AsObject;
                  if (mobileAppTracking != null)
                  {
                    MobileAppTrackingIds mobileAppTrackingIds = new MobileAppTrackingIds();
                    mobileAppTrackingIds.ADVERTISER_ID = mobileAppTracking["advertiserId"];
                    mobileAppTrackingIds.CONVERSION_KEY = mobileAppTracking["conversionKey"];
                    if (mobileAppTrackingIds.ADVERTISER_ID != null && mobileAppTrackingIds.CONVERSION_KEY != null)
                    {
                      paramData.SetupMobileAppTrackingIds(mobileAppTrackingIds);
                    }
                  }
                }
                break;
            }
          }
        }
      }
    }
}

  /// <summary>
  /// Prints the default and the rewritable parameters
  /// </summary>
  private void PrintRewritableParams()
  {
    Debug.Log(DEBUG_CHANNEL + "------------------------------------------");
    Debug.Log(DEBUG_CHANNEL + "CONFIG VERBOSE: Rewritable parameters KEYs:");
    if(rewritableParamKeys != null)
    {
      for(int i = 0, count = rewritableParamKeys.Count; i < count; ++i)
      {
        string paramKey = rewritableParamKeys[i];
        ParamData paramData = GetParam(paramKey, true);
        string message = "     key:  " + paramKey + " = ";
        if(paramData == null)
        {
          message += "null";
        }
        else
        {
          message += paramData.ToPrintString();
        }
        Debug.Log(DEBUG_CHANNEL + message);
      }
    }

    Debug.Log(DEBUG_CHANNEL + "------------------------------------------");
  }

  /// <summary>
  /// Returns null when the key has no stored value, and every typed getter then falls back to
  /// false, an empty string, 0 or null. The two error checks only run when _checkErrors is set and
  /// IsLogErrorsEnabled returns true.
  /// </summary>
  private ParamData GetParam(string _key, bool _checkErrors)
  {
    ParamData result = null;

    bool checkErrorBeforeRetrive = _checkErrors && IsLogErrorsEnabled();
    if(checkErrorBeforeRetrive)
    {
      // Reading a key that must come from the server before PopulateRewritableParamsFromServer has
      // run still returns the local default. This branch only reports the early read and does not
      // block it.
      if(!paramsAreReadyForAccess && paramsThatMushBePopulatedByServer.Contains(_key)) //if it is a param that should be populated by the server but it is not yet
      {
        LogError("Params from server haven't been received yet. You shouldn't use this param before the the xml the response from server with the params is received.");
      }
    }

    if(mapParams == null || !mapParams.ContainsKey(_key))
    {
      if(checkErrorBeforeRetrive)
      {
        LogError("No value assigned to param " + _key);
      }
    }
    else
    {
      // The stored ParamData object is returned itself, not a copy, so setup calls on it change
      // the stored value.
      result = mapParams[_key];
    }

    return result;
  }

  private bool GetParamAsBool(string _key)
  {
    bool result = false;
    ParamData paramData = GetParam(_key, true);
    if(paramData != null)
    {
      result = paramData.GetValueAsBool();
    }
    return result;
  }

  private string GetParamAsString(string _key)
  {
    string result = string.Empty;
    ParamData paramData = GetParam(_key, true);
    if(paramData != null)
    {
      result = paramData.GetValueAsString();
    }
    return result;
  }

  private int GetParamAsInt(string _key)
  {
    int result = 0;
    ParamData paramData = GetParam(_key, true);
    if(paramData != null)
    {
      result = paramData.GetValueAsInt();
    }
    return result;
  }

  /// <summary>
  /// Unlike the other getters, this falls back to null rather than an empty value, so callers must
  /// handle a missing tracking pair.
  /// </summary>
  private MobileAppTrackingIds GetParamAsMobileAppTrackingIds(string _key)
  {
    MobileAppTrackingIds result = null;
    ParamData paramData = GetParam(_key, true);
    if (paramData != null)
    {
      result = paramData.GetValueAsMobileAppTrackingIds();
    }
    return result;
  }

  /// <summary>
  /// Keys outside rewritableParamKeys are never stored, so a subclass default for an unlisted key
  /// is lost and the getter returns its fallback.
  /// </summary>
  private void SetParamData(string _key, ParamData _value)
  {
    if(IsARewritableParamKey(_key))
    {
      if(mapParams == null)
      {
        mapParams = new Dictionary<string, ParamData>();
      }

      if(mapParams.ContainsKey(_key))
      {
        mapParams[_key] = _value;
      }
      else // register new param data
      {
        mapParams.Add(_key, _value);
      }
    }
    else
    {
      LogError("You forgot to add the parameter " + _key + " in the list of valid rewritable parameters in DefineRewritableParams()");
    }
  }

  /// <summary>
  /// A key that already exists with another type is reported but is still overwritten, and its type
  /// changes to Bool. Later reads through a getter of the old type then return that getter's
  /// fallback. The same rule applies to the other SetParamAs methods below.
  /// </summary>
  protected void SetParamAsBool(string _key, bool _value)
  {
    // Passing false skips the early-access check here, because defaults are written before any
    // server data arrives.
    ParamData paramData = GetParam(_key, false);
    if(paramData == null)
    {
      paramData = new ParamData();
    }
    else if(paramData.Type != EParamType.Bool)
    {
      LogError("Param " + _key + " already exists with a different type: " + paramData.Type);
    }

    paramData.SetupBool(_value);
    SetParamData(_key, paramData);
  }

  protected void SetParamAsString(string _key, string _value)
  {
    ParamData paramData = GetParam(_key, false);
    if(paramData == null)
    {
      paramData = new ParamData();
    }
    else if(paramData.Type != EParamType.String)
    {
      LogError("Param " + _key + " already exists with a different type: " + paramData.Type);
    }

    paramData.SetupString(_value);
    SetParamData(_key, paramData);
  }

  protected void SetParamAsInt(string _key, int _value)
  {
    ParamData paramData = GetParam(_key, false);
    if (paramData == null)
    {
      paramData = new ParamData();
    }
    else if (paramData.Type != EParamType.Int)
    {
      LogError("Param " + _key + " already exists with a different type: " + paramData.Type);
    }

    paramData.SetupInt(_value);
    SetParamData(_key, paramData);
  }

  protected void SetParamAsMobileAppTrackingIds(string _key, MobileAppTrackingIds _value)
  {
    ParamData paramData = GetParam(_key, false);
    if (paramData == null)
    {
      paramData = new ParamData();
    }
    else if (paramData.Type != EParamType.MobileAppTrackingIds)
    {
      LogError("Param " + _key + " already exists with a different type: " + paramData.Type);
    }

    paramData.SetupMobileAppTrackingIds(_value);
    SetParamData(_key, paramData);
  }

  /// <summary>
  /// Determines whether errors should be logged. This is useful to check inconsistencies in parameters that come from the xml with default values, but we shouldn't log the errors in release.
  /// </summary>
  /// <returns><c>true</c> if this instance is log errors enabled; otherwise, <c>false</c>.</returns>
  private static bool IsLogErrorsEnabled()
  {
    bool result = false;
    
    if(!UnityEngine.Application.isPlaying)
    {
      result = false;
    }
    
    return result;
  }

  /// <summary>
  /// Logs a message as error if IsLogErrorsEnabled returns true
  /// </summary>
  /// <param name="_message">Message.</param>
  private static void LogError(string _message)
  {
    if(IsLogErrorsEnabled())
    {
      Debug.LogError("CONFIG ERROR: " + _message);
    }
  }


//INTERNAL CLASSES

  private enum EParamType
  {
    Bool,
    String,
    Int,
    MobileAppTrackingIds
  }

  public class MobileAppTrackingIds
  {
    public string ADVERTISER_ID;
    public string CONVERSION_KEY;
  }

  /// <summary>
  /// Wrapper for param values of different types
  /// </summary>
  private class ParamData
  {
    private EParamType type;
    private object value;

    public ParamData()
    {
    }

    private void Setup(EParamType _type, object _value)
    {
      this.type = _type;
      this.value = _value;
    }

    public void SetupBool(bool _value)
    {
      this.type = EParamType.Bool;
      this.value = _value;
    }

    public void SetupString(string _value)
    {
      this.type = EParamType.String;
      this.value = _value;
    }

    public void SetupInt(int _value)
    {
      this.type = EParamType.Int;
      this.value = _value;
    }

    public void SetupMobileAppTrackingIds(MobileAppTrackingIds _value)
    {
      this.type = EParamType.MobileAppTrackingIds;
      this.value = _value;
    }


    public EParamType Type
    {
      get { return type; }
    }

    public object GetValue()
    {
      return value;
    }

    /// <summary>
    /// Reading a value as the wrong type does not throw. It logs through LogInvalidAccess and
    /// returns false. The other typed readers behave the same way, returning an empty string, 0 or
    /// null.
    /// </summary>
    public bool GetValueAsBool()
    {
      bool result = false;
      EParamType myParamType = EParamType.Bool;
      if(type == myParamType)
      {
        result = (bool)value;
      }
      else
      {
        LogInvalidAccess(myParamType);
      }
      return result;
    }

    public string GetValueAsString()
    {
      string result = string.Empty;
      EParamType myParamType = EParamType.String;
      if(type == myParamType)
      {
        // A string default or server value can still be null if a subclass stored null, so callers
        // of GetParamAsString are not always given an empty string.
        result = (string)value;
      }
      else
      {
        LogInvalidAccess(myParamType);
      }
      return result;
    }

    public int GetValueAsInt()
    {
      int result = 0;
      EParamType myParamType = EParamType.Int;
      if (type == myParamType)
      {
        result = (int)value;
      }
      else
      {
        LogInvalidAccess(myParamType);
      }
      return result;
    }

    public MobileAppTrackingIds GetValueAsMobileAppTrackingIds()
    {
      MobileAppTrackingIds result = null;
      EParamType myParamType = EParamType.MobileAppTrackingIds;
      if (type == myParamType)
      {
        result = (MobileAppTrackingIds)value;
      }
      else
      {
        LogInvalidAccess(myParamType);
      }
      return result;
    }

    /// <summary>
    /// Tracking ids print as their two fields. Any other type is turned into a string, so a null
    /// value prints as an empty string rather than as "null".
    /// </summary>
    public string ToPrintString()
    {
      string result = string.Empty;
      switch(Type)
      {
        case EParamType.MobileAppTrackingIds:
          {
            MobileAppTrackingIds value = GetValueAsMobileAppTrackingIds();
            if (value != null)
            {
              result += "ADVERTISER_ID: " + value.ADVERTISER_ID + " CONVERSION_KEY:" + value.CONVERSION_KEY;
            }
            else
            {
              result += "null";
            }
          }
          break;

        default:
          result += GetValue();
          break;

      }
      return result;
    }

    private void LogInvalidAccess(EParamType _paramType)
    {
      Config.LogError("You can't access a parameter of type " + this.Type + " as " + _paramType);
    }


  }

  public abstract bool UseNetworkManager();

}
