// Stand-in for the Unity Standard Assets image effects (Unity engine add-on, in the global namespace as
// the callers use them): FastBloom, TiltShiftHdr, DepthOfField34, AntialiasingAsPostEffect,
// ColorCorrectionCurves and their enums. Nothing is rendered; they keep the fields callers set.
using UnityEngine;

public class FastBloom : MonoBehaviour
{
	public enum Resolution
	{
		Low = 0,
		High = 1
	}

	public enum BlurType
	{
		Standard = 0
	}

	public float threshhold;
	public float intensity;
	public float blurSize;
	public Resolution resolution;
	public int blurIterations;
	public BlurType blurType;
	public Shader fastBloomShader;
}

public class TiltShiftHdr : MonoBehaviour
{
	public enum TiltShiftMode
	{
		TiltShiftMode = 0
	}

	public enum TiltShiftQuality
	{
		Normal = 0
	}

	public TiltShiftMode mode;
	public TiltShiftQuality quality;
	public float blurArea;
	public float maxBlurSize;
	public int downsample;
	public Shader tiltShiftShader;
}

public enum DofResolution
{
	Low = 0
}

public enum Dof34QualitySetting
{
	OnlyBackground = 0
}

public enum DofBlurriness
{
	High = 0
}

public class DepthOfField34 : MonoBehaviour
{
	public Shader dofBlurShader;
	public Shader dofShader;
	public Shader bokehShader;
}

public enum AAMode
{
	FXAA3Console = 0
}

public class AntialiasingAsPostEffect : MonoBehaviour
{
	public AAMode mode;
}

public class ColorCorrectionCurves : MonoBehaviour
{
}
