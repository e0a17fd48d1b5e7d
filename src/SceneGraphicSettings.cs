/*
 * Holds per-scene graphics options: a shadow distance plus bloom, tilt-shift, depth-of-field and
 * color-correction settings, each paired with an on/off flag. The constructor calls
 * SetDefaultSettings, which sets shadowDistance to 50, clears all four flags and resets each
 * settings struct to fixed values. The settings are mutable struct fields. Calling
 * SetDefaultSettings on a field changes the stored value in place, but copying a struct into a
 * local variable and editing the copy leaves this object unchanged.
 */
using UnityEngine;
using UnityEngine.Rendering;
using SimpleJSON;

public class SceneGraphicSettings {
    //-------------------------------------------
    // CONFIGURATION FIELDS
    //-------------------------------------------
    public int shadowDistance = 0;

    public bool bloomCapable;
    public BloomSettings bloomSettings = new BloomSettings();

    //Depth of field
    public bool dofCapable;
    /// <summary>
    /// This field has no initializer, unlike its neighbours, but as a struct it still starts
    /// zeroed, and the constructor fills it.
    /// </summary>
    public DofSettings dofSettings;

    public bool tiltShiftCapable;
    public TiltShiftSettings tiltShiftSettings = new TiltShiftSettings();

    public bool useColorCorrection;
    ColorCorrectionSettings colorCorrectionSettings;

    public struct BloomSettings {

        public float threshold;
        public float intensity;
        public float blurSize;
        public int blurIterations;

        public FastBloom.Resolution resolution;
        public FastBloom.BlurType type;

        public void SetDefaultSettings() {
            threshold = 0.409f;
            intensity = 0.51f;
            blurSize = 0.68f;
            blurIterations = 1;

            resolution = FastBloom.Resolution.Low;
            type = FastBloom.BlurType.Standard;
        }
    }

    public struct TiltShiftSettings {

        public TiltShiftHdr.TiltShiftMode mode;
        public TiltShiftHdr.TiltShiftQuality quality;
        public float blurArea;
        public float maxBlurSize;
        public int downsample;

        public void SetDefaultSettings() {
            mode = TiltShiftHdr.TiltShiftMode.TiltShiftMode;
            quality = TiltShiftHdr.TiltShiftQuality.Normal;

            blurArea = 1f;
            maxBlurSize = 5f;
            downsample = 1;
            
        }
    }

    public struct DofSettings {
        public DofResolution resolution;
        public Dof34QualitySetting quality;
        public bool visualizeFocus;
        public DofBlurriness bluriness;
        public float maxBlurSpread;
        public float foregroundBlurExtrude;

        //bokeh effect
        public bool enableBokeh;
        
        public void SetDefaultSettings() {
            resolution = DofResolution.Low;
            quality = Dof34QualitySetting.OnlyBackground;
            visualizeFocus = false;
            bluriness = DofBlurriness.High;
            maxBlurSpread = 1.75f;
            foregroundBlurExtrude = 1.75f;

            //bokeh effect
            enableBokeh = false;
        }
        
    }

    public struct ColorCorrectionSettings {

        public void SetDefaultSettings() {
            
        }
    }
    
    public SceneGraphicSettings() {
        // Runs after the field initializers, so shadowDistance ends at 50 rather than its
        // initializer value of 0.
        SetDefaultSettings();
    }

    public void SetDefaultSettings() {
        shadowDistance = 50;

        // Each helper both clears its effect's flag and resets its settings, so calling
        // SetDefaultSettings again turns all effects off.
        SetDefaultBloom();
        SetDefaultTiltShift();
        SetDefaultDoF();
        SetDefaultColorCorrection();
    }

    void SetDefaultBloom() {
        bloomCapable = false;
        bloomSettings.SetDefaultSettings();
    }
    void SetDefaultTiltShift() {
        tiltShiftCapable = false;
        tiltShiftSettings.SetDefaultSettings();
    }

    void SetDefaultDoF() {
        dofCapable = false;
        dofSettings.SetDefaultSettings();
    }
    void SetDefaultColorCorrection() {
        useColorCorrection = false;
        colorCorrectionSettings.SetDefaultSettings();
    }
    //-------------------------------------------
    // JSON methods
    //-------------------------------------------
    public void LoadSettings(JSONNode config) {
    }
}
