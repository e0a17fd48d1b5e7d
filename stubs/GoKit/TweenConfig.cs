// Stand-in for GoKit's TweenConfig (GoKit tween library): what a tween animates and how it repeats.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builder of a tween: the end values of the Transform properties, and the iterations.
/// </summary>
public class TweenConfig
{
	internal enum EProperty
	{
		LOCAL_SCALE,
		LOCAL_POSITION,
		POSITION
	}

	internal struct PropertyTarget
	{
		public EProperty property;
		public Vector3 endValue;
	}

	internal List<PropertyTarget> properties = new List<PropertyTarget>();
	internal int iterations = 1;
	internal LoopType loopType = LoopType.RestartFromBeginning;

	/// <summary>Uniform local scale.</summary>
	public TweenConfig scale(float endValue)
	{
		return Set(EProperty.LOCAL_SCALE, new Vector3(endValue, endValue, endValue));
	}

	public TweenConfig localPosition(Vector3 endValue)
	{
		return Set(EProperty.LOCAL_POSITION, endValue);
	}

	internal TweenConfig position(Vector3 endValue)
	{
		return Set(EProperty.POSITION, endValue);
	}

	/// <summary>Runs the tween this many times (-1 for ever), restarting or going back and forth.</summary>
	public TweenConfig setIterations(int iterations, LoopType loopType)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}

	private TweenConfig Set(EProperty property, Vector3 endValue)
	{
		PropertyTarget target = new PropertyTarget();
		target.property = property;
		target.endValue = endValue;
		properties.Add(target);
		return this;
	}
}
