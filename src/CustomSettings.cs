/*
 * Owns device graphics settings. The first instance stores the starting screen size in static
 * fields, and each construction applies default frame rate, resolution and a never-sleep screen,
 * then builds a per-scene shadow table. LoadSettings only stores a JSON config; the next Update
 * resets to defaults, overlays the keys it finds and applies them. ApplyCoolGraphics picks the
 * loaded scene's entry, toggles effect components on a camera and clamps shadow distance, while
 * MinimumQualityCheck reads QualityThreshold.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System.Globalization;

public class CustomSettings
{
    /// <summary>
    /// Key names looked up in the settings JSON handed to LoadSettings.
    /// </summary>
    public const string SETTING_TEXTURE_QUALITY = "textureQuality";
    public const string SETTING_ANTIALIASING = "antiAliasing";
    public const string SETTING_SHADOWS = "shadows";
    public const string SETTING_SHADOWS_RESOLUTION = "shadowResolution";
    public const string SETTING_SHADOWS_DISTANCE = "shadowDistance";
    public const string SETTING_GYROSCOPE = "gyroscope";
    public const string SETTING_COLOR_CORRECTION = "colorCorrection";
    public const string SETTING_SCREEN_RESOLUTION = "screenResolutionFactor";
    public const string SETTING_DEVICE_QUALITY = "deviceQuality"; // This describe what's the minimum quality in order to activate certain qualities.
    public const string SETTING_SHARING_ENABLED = "sharing";

    /// <summary>
    /// Static so the starting size is captured once per process. A later instance, built after
    /// ApplyGeneralSettings has resized the screen, still scales from the first size. Example:
    /// 1920x1080 at factor 0.5 stays 960x540 instead of dropping toward 480x270.
    /// </summary>
    private static bool originalResolutionAdquired = false;

    private Dictionary<string, SceneGraphicSettings> sceneSettings = new Dictionary<string, SceneGraphicSettings>();
    private SceneGraphicSettings defaultSceneSettings = new SceneGraphicSettings();
    /// <summary>
    /// Scene entry set by SelectSettingsLevel and null before that, so UseBloom, UseColorCorrection
    /// and UseDoF need SelectSettingsLevel to have run.
    /// </summary>
    private SceneGraphicSettings currentLevel;

    private static int originalResolutionX;
    private static int originalResolutionY;

    private int fps = 30;
    private int resolutionX;
    private int resolutionY;
    private int maxShadowDistance = 100;
    private int antialiasingFactor = 0;
    private int qualityThreshold = int.MaxValue;
    /// <summary>
    /// Scales the original screen size. SetDefaultSettings never resets it, so a factor from an
    /// earlier config stays in effect until a later config replaces it.
    /// </summary>
    private float resolutionFactor = 1f;
    private bool sharingEnabled = true;

    public bool SharingEnabled
    {
        get
        {
            return sharingEnabled;
        }
    }

    public int AntialiasingFactor
    {
        get
        {
            return antialiasingFactor;
        }
    }


    /// <summary>
    /// Maps a server string to QualitySettings.masterTextureLimit, where each step halves texture
    /// resolution. "eighth" gives 3, while "full" or any unknown string gives 0, which is full
    /// size.
    /// </summary>
    static int TextureQualityToLevel(string q)
    {
        switch (q)
        {
            case "half":
                return 1;
            case "quarter":
                return 2;
            case "eighth":
                return 3;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Only "2x", "4x" and "8x" map to a sample count. Anything else, including a bare "0", yields
    /// 0.
    /// </summary>
    static int AntialiasingToLevel(string q)
    {
        switch (q)
        {
            case "2x":
                return 2;
            case "4x":
                return 4;
            case "8x":
                return 8;
            default:
                return 0;
        }
    }



    /// <summary>
    /// Screen is read only on the first construction. Every instance then resets its resolution to
    /// that size before SetDefaultSettings scales and applies it.
    /// </summary>
    public CustomSettings()
    {
        if (!originalResolutionAdquired)
        {
            originalResolutionX = Screen.width;
            originalResolutionY = Screen.height;
            originalResolutionAdquired = true;
        }
        resolutionX = originalResolutionX;
        resolutionY = originalResolutionY;

        SetDefaultSettings();
        Debug.Log("[Device] Model : " + SystemInfo.deviceModel
                    + "\nName : " + SystemInfo.deviceName
                    + "\nGraphics Vendor : " + SystemInfo.graphicsDeviceVendor
                    + "\nGraphics Model : " + SystemInfo.graphicsDeviceID);
    }

    /// <summary>
    /// Resets frame rate, resolution and threshold, refills the scene table and applies the general
    /// settings. sceneSettings must be empty first, because LoadDefaultSceneSettings uses
    /// Dictionary.Add, which throws on a scene name already present; Update clears it before
    /// calling this.
    /// </summary>
    public void SetDefaultSettings()
    {
        SetDefaultFrameRate();
        SetDefaultScreenResolution();
        SetDefaultQuality();
        LoadDefaultSceneSettings();
        ApplyGeneralSettings();
    }

    /// <summary>
    /// Sets the default frame rate.
    /// </summary>
    private void SetDefaultFrameRate()
    {
        fps = 30;
    }

    /// <summary>
    /// Sets the default screen resolution.
    /// </summary>
    private void SetDefaultScreenResolution()
    {
        // Example: 1920x1080 at factor 0.75 gives 1440x810, and the int cast drops any fraction.
        resolutionX = (int)(originalResolutionX * resolutionFactor);
        resolutionY = (int)(originalResolutionY * resolutionFactor);
    }

    /// <summary>
    /// Sets the default quality.
    /// </summary>
    private void SetDefaultQuality()
    {
        // 100 is the local default, and a deviceQuality value from a loaded config replaces it in
        // Update.
        qualityThreshold = 100;
    }

    /// <summary>
    /// Sets the shadow distance for each level.
    /// </summary>
    private void LoadDefaultSceneSettings()
    {
        // Only these scenes get their own entry. Every other scene falls back to
        // defaultSceneSettings and whatever shadow distance SceneGraphicSettings starts with.
        SceneGraphicSettings levelHigh = null;

        //
        // Shadow distance for level list.
        //
        levelHigh = new SceneGraphicSettings();
        levelHigh.shadowDistance = 10;
        sceneSettings.Add("Tavern_scavenger", levelHigh);

        levelHigh = new SceneGraphicSettings();
        levelHigh.shadowDistance = 10;
        sceneSettings.Add("Tavern_butcher", levelHigh);

        levelHigh = new SceneGraphicSettings();
        levelHigh.shadowDistance = 20;
        sceneSettings.Add("Butchers_01", levelHigh);

        levelHigh = new SceneGraphicSettings();
        levelHigh.shadowDistance = 40;
        sceneSettings.Add("Scavengers_01", levelHigh);

        levelHigh = new SceneGraphicSettings();
        levelHigh.shadowDistance = 60;
        sceneSettings.Add("Butchers_City_Var_02", levelHigh);

        levelHigh = new SceneGraphicSettings();
        levelHigh.shadowDistance = 40;
        sceneSettings.Add("Butchers_City_Var_03", levelHigh);
    }

    /// <summary>
    /// Applies the general settings.
    /// </summary>
    private void ApplyGeneralSettings()
    {
        // Runs on every SetDefaultSettings call and again at the end of Update. A loaded config is
        // therefore applied twice: first as plain defaults, then with its overrides.
        Application.targetFrameRate = fps;
        Debug.Log("Setting resolution at " + resolutionX + "," + resolutionY);
        Screen.SetResolution(resolutionX, resolutionY, true);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
    }
   
    /// <summary>
    /// Config waiting to be applied. LoadSettings only stores it, so if several calls come before
    /// the next Update, only the last one is applied.
    /// </summary>
    JSONNode _mustApplyGeneralSettingsNextFrame = null;

    /// <summary>
    /// Loads a custom device settings.
    /// </summary>
    /// <param name="config">Config.</param>
    public void LoadSettings(JSONNode config)
    {
        _mustApplyGeneralSettingsNextFrame = config;
    }

    bool isCheckingPeriodically = false;
    /// <summary>
    /// CustomSettings is not a MonoBehaviour, so this runs only when an owner calls it. A stored
    /// config is applied on the first such call after LoadSettings.
    /// </summary>
    public void Update()
    {
        if(_mustApplyGeneralSettingsNextFrame != null)
        {
            var config = _mustApplyGeneralSettingsNextFrame;
            _mustApplyGeneralSettingsNextFrame = null;

            sceneSettings.Clear();
            // Because this starts from defaults, keys missing from the new config revert fps,
            // resolution and threshold. The shadow cap, antialiasing, sharing, resolution factor
            // and texture limit keep their earlier values.
            SetDefaultSettings();

            string param = string.Empty;
            int intParam = 0;
            float floatParam = 1f;
            bool boolParam = false;

            // A missing key or an empty string keeps the default, and a value that fails to parse
            // is ignored the same way.
            param = (string)config["FPS"];
            if (!string.IsNullOrEmpty(param))
            {
                if(int.TryParse(param, out intParam))
                {
                    fps = intParam;
                }
            }

            // resX and resY are set here, but the screenResolutionFactor block below overwrites
            // both when present and valid. Example: resX 1280 plus factor 0.5 on a 1920-wide
            // screen gives 960.
            param = (string)config["resX"];
            if (!string.IsNullOrEmpty(param))
            {
                if(int.TryParse(param, out intParam))
                {
                    resolutionX = intParam;
                }
            }

            param = (string)config["resY"];
            if (!string.IsNullOrEmpty(param))
            {
                if(int.TryParse(param, out intParam))
                {
                    resolutionY = intParam;
                }
            }

            param = (string)config[SETTING_SHADOWS];
            if (!string.IsNullOrEmpty(param))
            {
                if(bool.TryParse(param, out boolParam))
                {
                }
            }

            param = (string)config[SETTING_GYROSCOPE];
            if (!string.IsNullOrEmpty(param))
            {
                if(bool.TryParse(param, out boolParam))
                {
                }
            }

            // Becomes the cap in ApplyShadowDistance; testLow's "0" therefore drops the shadow
            // distance to 0, because the smaller value wins.
            param = (string)config[SETTING_SHADOWS_DISTANCE];
            if (!string.IsNullOrEmpty(param))
            {
                if(int.TryParse(param, out intParam))
                {
                    maxShadowDistance = intParam;
                }
            }

            param = (string)config[SETTING_ANTIALIASING];
            if (!string.IsNullOrEmpty(param))
            {
                antialiasingFactor = AntialiasingToLevel(param);
            }

            param = (string)config[SETTING_TEXTURE_QUALITY];
            if (!string.IsNullOrEmpty(param))
            {
                // Written straight to QualitySettings rather than through ApplyGeneralSettings, so
                // SetDefaultSettings never resets it.
                QualitySettings.masterTextureLimit = TextureQualityToLevel(param);
            }

            param = (string)config[SETTING_SCREEN_RESOLUTION];
            if (!string.IsNullOrEmpty(param))
            {
                // Parsed with the invariant culture so "0.75" reads the same on devices whose
                // locale uses a decimal comma.
                if(float.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out floatParam))
                {
                    resolutionFactor = floatParam;
                    resolutionX = (int)(originalResolutionX * resolutionFactor);
                    resolutionY = (int)(originalResolutionY * resolutionFactor);
                }
            }

            param = (string)config[SETTING_DEVICE_QUALITY];
            if (!string.IsNullOrEmpty(param))
            {
                if(int.TryParse(param, out intParam))
                {
                    // MinimumQualityCheck objects compare against this only when their own check
                    // runs again.
                    qualityThreshold = intParam;
                }
            }


            param = (string)config[SETTING_SHARING_ENABLED];
            if (!string.IsNullOrEmpty(param))
            {
                if(bool.TryParse(param, out boolParam))
                {
                    sharingEnabled = boolParam;
                }
            }

            ApplyGeneralSettings();
        }
    }

    /// <summary>
    /// Selects the settings for the level.
    /// </summary>
    public void SelectSettingsLevel()
    {
        // Looks up the active scene by name. An unlisted scene gets defaultSceneSettings, one
        // instance shared by all such scenes.
        if (sceneSettings.ContainsKey(Application.loadedLevelName))
        {
            currentLevel = sceneSettings[Application.loadedLevelName];
        }
        else
        {
            currentLevel = defaultSceneSettings;
        }
    }

    /// <summary>
    /// Applies the shadow distance for each level
    /// </summary>
    public void ApplyShadowDistance()
    {
        // Takes the smaller of the cap and the scene value: cap 100 with Butchers_City_Var_02 at
        // 60 gives 60, and a config cap of 20 gives 20. Does nothing before SelectSettingsLevel.
        if (currentLevel != null)
            QualitySettings.shadowDistance = (maxShadowDistance < currentLevel.shadowDistance) ? maxShadowDistance : currentLevel.shadowDistance;
    }

    /// <summary>
    /// Applies the cool graphics to the camera.
    /// </summary>
    /// <param name="cam">Cam.</param>
    public void ApplyCoolGraphics(Camera cam)
    {
        // Must come first because the Use getters and the settings passed below read currentLevel.
        SelectSettingsLevel();

        //
        // Apply bloom.
        //
        FastBloom fs = cam.GetComponent<FastBloom>();
        // Each effect component is added to the camera at most once, with its shaders found by
        // name, and later calls reuse it. When an effect is off, an existing component is
        // disabled, not removed.
        if (UseBloom)
        {
            if (fs == null)
            {
                fs = cam.gameObject.AddComponent<FastBloom>();
                fs.fastBloomShader = Shader.Find("Hidden/FastBloom");
            }

            fs.enabled = true;
            ApplyBloomSettings(fs, currentLevel.bloomSettings);
        }
        else
        {
            if (fs != null)
                fs.enabled = false;
        }

        //
        // Apply tiltshift.
        //
        TiltShiftHdr ts = cam.GetComponent<TiltShiftHdr>();
        // UseTiltShift returns false, so this branch only disables a TiltShiftHdr already on the
        // camera.
        if (UseTiltShift)
        {
            if (ts == null)
            {
                ts = cam.gameObject.AddComponent<TiltShiftHdr>();
                ts.tiltShiftShader = Shader.Find("Hidden/Dof/TiltShiftHdrLensBlur");
            }

            ts.enabled = true;
            ApplyTiltShiftSettings(ts, currentLevel.tiltShiftSettings);
        }
        else
        {
            if (ts != null)
                ts.enabled = false;
        }

        //
        // Apply DoF.
        //
        DepthOfField34 dof = cam.GetComponent<DepthOfField34>();
        if (UseDoF)
        {
            if (dof == null)
            {
                dof = cam.gameObject.AddComponent<DepthOfField34>();
                dof.dofBlurShader = Shader.Find("Hidden/SeparableWeightedBlurDof34");
                dof.dofShader = Shader.Find("Hidden/Dof/DepthOfField34");
                dof.bokehShader = Shader.Find("Hidden/Dof/Bokeh34");
            }

            dof.enabled = true;
            ApplyDoF(dof, currentLevel.dofSettings);
        }
        else
        {
            if (dof != null)
                dof.enabled = false;
        }

        ApplyShadowDistance();
    }

    public void ApplyColorCorrection()
    {
        if (UseColorCorrection)
        {
        }
    }

    /// <summary>
    /// Gets a value indicating whether to use bloom.
    /// </summary>
    /// <value><c>true</c> if use bloom; otherwise, <c>false</c>.</value>
    public bool UseBloom
    {
        get
        {
            return currentLevel.bloomCapable;
        }
    }

    /// <summary>
    /// Applies the bloom settings.
    /// </summary>
    /// <param name="fs">Fs.</param>
    /// <param name="_settings">Settings.</param>
    public void ApplyBloomSettings(FastBloom fs, SceneGraphicSettings.BloomSettings _settings)
    {
        fs.threshhold = _settings.threshold;
        fs.intensity = _settings.intensity;
        fs.blurSize = _settings.blurSize;
        fs.blurIterations = _settings.blurIterations;
        fs.resolution = _settings.resolution;
        fs.blurType = _settings.type;
    }

    /// <summary>
    /// Gets a value indicating whether to use tilt shift.
    /// </summary>
    /// <value><c>true</c> if use tilt shift; otherwise, <c>false</c>.</value>
    public bool UseTiltShift
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Applies the tilt shift settings.
    /// </summary>
    /// <param name="ts">Ts.</param>
    /// <param name="_settings">Settings.</param>
    public void ApplyTiltShiftSettings(TiltShiftHdr ts, SceneGraphicSettings.TiltShiftSettings _settings)
    {
        ts.mode = _settings.mode;
        ts.quality = _settings.quality;
        ts.blurArea = _settings.blurArea;
        ts.maxBlurSize = _settings.maxBlurSize;
        ts.downsample = _settings.downsample;
    }

    /// <summary>
    /// Gets a value indicating whether to use color correction.
    /// </summary>
    /// <value><c>true</c> if use color correction; otherwise, <c>false</c>.</value>
    public bool UseColorCorrection
    {
        get
        {
            return currentLevel.useColorCorrection;
        }
    }

    /// <summary>
    /// Applies the color correction.
    /// </summary>
    /// <param name="correction">Correction.</param>
    public void ApplyColorCorrection(ColorCorrectionCurves correction)
    {
    }

    /// <summary>
    /// Gets a value indicating whether to use DoF.
    /// </summary>
    /// <value><c>true</c> if use DoF; otherwise, <c>false</c>.</value>
    public bool UseDoF
    {
        get
        {
            return currentLevel.dofCapable;
        }
    }

    /// <summary>
    /// Applies the DoF settings.
    /// </summary>
    /// <param name="dof">Dof.</param>
    /// <param name="_settings">Settings.</param>
    public void ApplyDoF(DepthOfField34 dof, SceneGraphicSettings.DofSettings _settings)
    {
    }

    /// <summary>
    /// Gets the quality threshold.
    /// </summary>
    public int QualityThreshold
    {
        // MinimumQualityCheck keeps its object active only while this is at least its
        // minimumQuality. With the default 100, an object needing 120 is hidden.
        get
        {
            return qualityThreshold;
        }
    }

    //
    // Test Methods.
    //

    public bool HasLowMemory()
    {
        return false;
    }

    /// <summary>
    /// Goes through LoadSettings, so nothing changes until the next Update. Then the texture limit
    /// becomes 3 and the shadow cap 0.
    /// </summary>
    public void testLow()
    {
        string json = "{\"textureQuality\":\"eighth\", \"antiAliasing\":\"0\", \"shadowDistance\":\"0\"}";
        var parsed = JSON.Parse(json);

        LoadSettings(parsed);
    }

    public void testHigh()
    {
        string json = "{\"textureQuality\":\"full\", \"antiAliasing\":\"4\", \"shadowDistance\":\"100\"}";
        var parsed = JSON.Parse(json);

        LoadSettings(parsed);
    }

    private void AskForServerSettingsPerDevice()
    {
        InstanceManager.RequestNetwork.RequestDeviceSettings();
    }

    /// <summary>
    /// Sets isCheckingPeriodically, then requests device settings every 60 seconds for as long as
    /// the coroutine runs. As an iterator it does nothing until something steps it, such as
    /// StartCoroutine.
    /// </summary>
    private IEnumerator CheckPeriodic()
    {
        isCheckingPeriodically = true;
        while (true)
        {
            AskForServerSettingsPerDevice();
            yield return new WaitForSeconds(60f);
        }
    }

    /// <summary>
    /// Sends a single request unless the periodic loop has begun, since that loop already requests
    /// every minute.
    /// </summary>
    public void CheckForSettings()
    {
        if (isCheckingPeriodically)
        {
            return;
        }
        AskForServerSettingsPerDevice();
    }
}
