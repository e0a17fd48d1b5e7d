/*
 * Release build configuration: unlike ConfigDebug it reads no resource file, so each query
 * override returns a fixed value and the constructor goes straight to Init.
 * PopulateRewritableParamsByDefault writes the release defaults for the rewritable parameters.
 * These mostly mirror the debug set but turn cheats, VIP and verbose logging off, arena on and the
 * ad-network group off.
 */
using UnityEngine;

public class ConfigRelease : Config
{
    public ConfigRelease() : base()
    {
        Init();
    }

    public override BuildSettings.EBuildMode GetConfigMode()
    {
        return BuildSettings.EBuildMode.RELEASE;
    }


    /// <summary>
    /// Fixed to true, the same result ConfigDebug gives when its file has no "Use Local
    /// Definitions" entry.
    /// </summary>
    public override bool getDefinitionsFromAssetsLUT()
    {
        return true;
    }

    /// <summary>
    /// Fixed to true, matching ConfigDebug's fallback when "Use Universe Offline" is absent or
    /// unparsable.
    /// </summary>
    public override bool UsePersistenceInitialValuesOffline()
    {
        return true;
    }

    public override bool IsJumpEventTestEnabled()
    {
        return false;
    }
    
    public override bool UseNetworkManager()
    {
        return true;
    }

    /// <summary>
    /// Release defaults through the base setters. Each value is a literal, with no shared switch
    /// like the metricsEnabled local in ConfigDebug.
    /// </summary>
    protected override void PopulateRewritableParamsByDefault()
    {
        // Cheats Configuration
        SetParamAsBool(PARAM_CHEATS, false);
        // Cheats above and VIP here are false, where the debug build sets both true. Arena below
        // is on here but off in debug.
        SetParamAsBool(PARAM_IS_VIP, false);

        // Arena & Pvp
        SetParamAsBool(PARAM_ARENA_ENABLED, true);

        // Debug Configuration
        SetParamAsBool(PARAM_DEBUG_VERBOSE_ENABLED, false);
        // Both verbose flags are off here, but PARAM_DEBUG_USERDATA_ENABLED below stays true as in
        // the debug build.
        SetParamAsBool(PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED, false);
        SetParamAsBool(PARAM_DEBUG_USERDATA_ENABLED, true);

        //Omniata
        SetParamAsBool(PARAM_USE_OMNIATA_CUSTOMIZER, false);
        SetParamAsString(PARAM_OMNIATA_API_KEY, string.Empty);

        // Login Configuration
        SetParamAsBool(PARAM_GAMEPLAY_ACTIONS_ENCRYPTED, false);

        // Metrics Configuration
        SetParamAsString(PARAM_FACEBOOK_APP_ID, string.Empty);
        SetParamAsString(PARAM_FLURRY_API_KEY, string.Empty);
        SetParamAsString(PARAM_PLATFORM_STORE_URL, "https://play.google.com/store/apps/details?id=com.example.piratesgame");
        SetParamAsMobileAppTrackingIds(PARAM_MOBILE_APP_TRACKING, null);

        // New Features
        SetParamAsBool(PARAM_INTRO_ENABLED, false);
        SetParamAsBool(PARAM_HAPPY_MOMENTS_ENABLED, true);
        SetParamAsBool(PARAM_FACTIONS_ENABLED, false);
        SetParamAsBool(PARAM_USE_MESSAGING_TRACKING, true);
        // One retry after a server response error, the same as debug.
        SetParamAsInt(PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR, 1);

        // Debug Actions
        SetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS, true);
        SetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS, true);

        // Dynamic Map Events
        SetParamAsBool(PARAM_DYNAMIC_MAP_EVENTS_ENABLED, true);
        
        // Daily Missions
        SetParamAsBool(PARAM_DAILY_MISSIONS_ENABLED, true);

        // Metrics Enabled
        SetParamAsBool(PARAM_METRICS_ENABLED, true);
        // Like the master metrics flag above, each metrics backend flag is on, as in ConfigDebug.
        SetParamAsBool(PARAM_METRICS_USE_FLURRY, true);
        SetParamAsBool(PARAM_METRICS_USE_OMNIATA, true);
        SetParamAsBool(PARAM_METRICS_USE_RAZOLYTICS, true);
        SetParamAsBool(PARAM_METRICS_USE_CYLARIO, true);
        SetParamAsBool(PARAM_METRICS_USE_MOBILE_APP_TRACKER, true);
        SetParamAsBool(PARAM_METRICS_USE_FACEBOOK_TRACKING, true);

        // Ads
        SetParamAsBool(PARAM_ADS_ENABLED, true);
        // Ads are enabled as a feature but PARAM_SHOW_ADS_ENABLED is false, the same pairing
        // ConfigDebug uses.
        SetParamAsBool(PARAM_SHOW_ADS_ENABLED, false);
        SetParamAsBool(PARAM_ADS_USE_CHART_BOOST, true);
        SetParamAsBool(PARAM_SHOW_PENDING_TRANSACTIONS_VIA_WELCOME_POPUP, false);

        // Profile Button
        SetParamAsBool(PARAM_SHOW_PROFILE_BUTTON, true);

        // Hazards
        SetParamAsBool(PARAM_USE_HAZARDS, true);

        // Use ErrorMetrics
        SetParamAsBool(PARAM_USE_ERROR_METRICS, true);

        // Leagues
        SetParamAsBool(PARAM_USE_LEAGUES, true);

        // Resume End Battle
        SetParamAsBool(PARAM_USE_RESUME_END_BATTLE, true);

        // Customizer update when auth
        SetParamAsBool(PARAM_USE_CUSTOMIZER_REQUEST_AFTER_AUTH, true);
        SetParamAsBool(PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST, false);

        // Adcolony
        SetParamAsBool(PARAM_USE_ADCOLONY, false);
        // The ad-network flag above is false and its key, zones and zone names are empty, whereas
        // ConfigDebug enables it with filled strings.
        SetParamAsString(PARAM_ADCOLONY_API_KEY, string.Empty);
        SetParamAsString(PARAM_ADCOLONY_API_ZONES, string.Empty);
        SetParamAsString(PARAM_ADCOLONY_API_ZONE_NAMES, string.Empty);


        // Daily Missions
        SetParamAsBool(PARAM_USE_DAILY_MISSIONS_SYNC_AFTER_BATTLE, true);
        SetParamAsBool(PARAM_USE_LIMIT_SIDE_MISSIONS, true);
        SetParamAsBool(PARAM_USE_WHOLE_MAP_FOR_CANDIDATE_SIDE_MISSIONS, true);

        // Facebook Platform
        SetParamAsBool(PARAM_USE_FACEBOOK_PLATFORM, true);

        // Teaser Popup
        SetParamAsBool(PARAM_USE_TEASER_POPUP, true);

        // Edit Ship
        SetParamAsBool(PARAM_USE_DARK_BACKGROUND_IN_EDITSHIP, false);

        // Feats
        SetParamAsBool(PARAM_USE_FEAT_LOG_SYNC, true);

        // Fleets
        SetParamAsBool(PARAM_USE_FLEET_MANAGEMENT, true);

        // Starter pack
        SetParamAsBool(PARAM_USE_STARTER_PACK, false);

        // Tunning
        SetParamAsBool(PARAM_USE_TUNNING, true);
    }
}
