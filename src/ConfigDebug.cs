/*
 * Debug build configuration: it reads an optional debug_config text resource of "key:value" lines
 * into a dictionary, then answers the base Config queries, two of them from that dictionary and
 * the rest with fixed values. The constructor parses the file before calling Init.
 * PopulateRewritableParamsByDefault writes the debug defaults for the rewritable parameters, with
 * cheats, VIP and verbose logging on. PopulateRewritableParamsAfterServer has an empty body.
 */
using UnityEngine;

using System.Collections.Generic;

public class ConfigDebug : Config
{
    public const string USE_LOCAL_ASSETS_LUT = "Use Local Definitions";
    public const string USE_UNIVERSE_OFFLINE = "Use Universe Offline";

    /// <summary>
    /// Raw key and value strings from debug_config. Keys must match the constants above exactly,
    /// and values are parsed only when a query reads them.
    /// </summary>
    private Dictionary<string, string> m_ConfigStringValues = new Dictionary<string, string>();

    public ConfigDebug() : base()
    {
        // Parsing comes before Init so that, if Init calls them, the overrides reading
        // m_ConfigStringValues already see the file's entries.
        ParseValues();
        Init();
    }


    /// <summary>
    /// Rebuilds the dictionary from scratch. A missing resource leaves it empty, so both
    /// file-backed queries fall back to true.
    /// </summary>
    void ParseValues() 
    {
        m_ConfigStringValues.Clear();

        // get data
        TextAsset asset = (TextAsset)(Resources.Load("debug_config", typeof(TextAsset)));
        if (asset == null)
        {
            return;
        }

        // parse values from file
        string[] lines = asset.text.Split('\n');
        // Lines are split on newline only and neither part is trimmed, so a space before the colon
        // makes the key miss its constant.
        for(int i=0; i < lines.Length; i++){
            string[] components = lines[i].Split(':');
            // Only lines with exactly one colon count, so "A:B:C" and blank lines are skipped. A
            // key repeated in the file makes Dictionary.Add throw during construction.
            if (components.Length == 2)
            {
                m_ConfigStringValues.Add(components[0], components[1]);
            }
        }
    }

    public override BuildSettings.EBuildMode GetConfigMode()
    {
        return BuildSettings.EBuildMode.DEBUG;
    }


    /// <summary>
    /// Example: "Use Local Definitions:true" makes this return false and "Use Local
    /// Definitions:false" returns true. A missing key or an unparsable value also returns true.
    /// </summary>
    public override bool getDefinitionsFromAssetsLUT()
    {
        bool res = true;
        if (m_ConfigStringValues.ContainsKey(USE_LOCAL_ASSETS_LUT) && bool.TryParse(m_ConfigStringValues[USE_LOCAL_ASSETS_LUT], out res))
        {
            return !res; // if we have mentioned use a local asset LUT, then we're not using the data from the assetslut.
        }else{
            return true;
        }
    }

    public override bool getBundlesFromCache()
    {
        // Inside the Unity editor bundles are never taken from the cache.
        if (Application.isEditor)
            return false;
        else
            return true; // true on Device for testing cache displays
    }

    /// <summary>
    /// Same inversion as getDefinitionsFromAssetsLUT: "Use Universe Offline:true" returns false,
    /// while false, absent or unparsable values return true.
    /// </summary>
    public override bool UsePersistenceInitialValuesOffline()
    {
        bool res = true;
        if (m_ConfigStringValues.ContainsKey(USE_UNIVERSE_OFFLINE) && bool.TryParse(m_ConfigStringValues[USE_UNIVERSE_OFFLINE], out res))
        {
            return !res;
        }else{
            return true;
        }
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
    /// Writes the debug defaults through the base setters. Every value here is fixed, and none
    /// depends on the debug_config file.
    /// </summary>
    protected override void PopulateRewritableParamsByDefault()
    {
        // One local drives both PARAM_METRICS_ENABLED and PARAM_ADS_ENABLED, so changing it
        // switches metrics and ads together.
        bool metricsEnabled = true;

        // Cheats
        SetParamAsBool(PARAM_CHEATS, true);
        SetParamAsBool(PARAM_IS_VIP, true);

        // Arena & Pvp
        SetParamAsBool(PARAM_ARENA_ENABLED, false);

        // Debug
        SetParamAsBool(PARAM_DEBUG_VERBOSE_ENABLED, true);
        SetParamAsBool(PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED, true);
        SetParamAsBool(PARAM_DEBUG_USERDATA_ENABLED, true);

        //Omniata
        SetParamAsBool(PARAM_USE_OMNIATA_CUSTOMIZER, false);
        SetParamAsString(PARAM_OMNIATA_API_KEY, string.Empty);

        // Login
        SetParamAsBool(PARAM_GAMEPLAY_ACTIONS_ENCRYPTED, false);

        // Metrics
        SetParamAsString(PARAM_FACEBOOK_APP_ID, string.Empty);
        SetParamAsString(PARAM_FLURRY_API_KEY, string.Empty);
        SetParamAsString(PARAM_PLATFORM_STORE_URL, "https://play.google.com/store/apps/details?id=com.example.piratesgame");
        SetParamAsMobileAppTrackingIds(PARAM_MOBILE_APP_TRACKING, null);

        // New Features
        SetParamAsBool(PARAM_INTRO_ENABLED, false);
        SetParamAsBool(PARAM_HAPPY_MOMENTS_ENABLED, true);
        SetParamAsBool(PARAM_FACTIONS_ENABLED, false);
        SetParamAsBool(PARAM_USE_MESSAGING_TRACKING, true);
        // Both the debug and release builds allow one retry after a server response error.
        SetParamAsInt(PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR, 1);

        // Debug Actions
        SetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS, true);
        SetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS, true);

        // Dynamic Map Events
        SetParamAsBool(PARAM_DYNAMIC_MAP_EVENTS_ENABLED, true);

        // Daily Missions
        SetParamAsBool(PARAM_DAILY_MISSIONS_ENABLED, true);

        // Metrics Enabled
        SetParamAsBool(PARAM_METRICS_ENABLED, metricsEnabled);
        SetParamAsBool(PARAM_METRICS_USE_FLURRY, true);
        SetParamAsBool(PARAM_METRICS_USE_OMNIATA, true);
        SetParamAsBool(PARAM_METRICS_USE_RAZOLYTICS, true);
        SetParamAsBool(PARAM_METRICS_USE_CYLARIO, true);
        SetParamAsBool(PARAM_METRICS_USE_MOBILE_APP_TRACKER, true);
        SetParamAsBool(PARAM_METRICS_USE_FACEBOOK_TRACKING, true);

        // Ads
        SetParamAsBool(PARAM_ADS_ENABLED, metricsEnabled);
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
        SetParamAsBool(PARAM_USE_ADCOLONY, true);
        // The ad-network group is on in this build with its key, zone and zone name strings filled
        // in. ConfigRelease turns its flag off and empties all three strings.
        SetParamAsString(PARAM_ADCOLONY_API_KEY, "ADCOLONY_APP_ID");
        SetParamAsString(PARAM_ADCOLONY_API_ZONES, "ADCOLONY_ZONE_ID");
        SetParamAsString(PARAM_ADCOLONY_API_ZONE_NAMES, "EnterCity");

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

    /// <summary>
    /// The body is empty, so this class writes nothing at the after-server stage.
    /// </summary>
    protected override void PopulateRewritableParamsAfterServer()
    {
        // Nothing to do for now
    }
}
