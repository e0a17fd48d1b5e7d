// Stand-in for GoKit's Tween (GoKit tween library): a running animation of a Transform.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the target Transform's properties linearly from the values they had when the tween was
/// made to the config's end values, over duration seconds per iteration; calls the complete
/// handler after the last iteration.
/// </summary>
public class Tween
{
	internal Transform target;

	private float duration;
	private int iterations;
	private LoopType loopType;
	private List<TweenConfig.PropertyTarget> properties;
	private List<Vector3> startValues = new List<Vector3>();
	private float elapsed = 0f;
	private Action<Tween> onComplete;

	internal Tween(Transform target, float duration, TweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		iterations = config.iterations;
		loopType = config.loopType;
		properties = new List<TweenConfig.PropertyTarget>(config.properties);
		foreach (TweenConfig.PropertyTarget p in properties)
		{
			startValues.Add(target != null ? Read(p.property) : Vector3.zero);
		}
	}

	public Tween setOnCompleteHandler(Action<Tween> onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	/// <summary>Advances by deltaTime; returns true when the tween is over (finished or target gone).</summary>
	internal bool Advance(float deltaTime)
	{
		if (target == null)
		{
			return true;
		}
		elapsed += deltaTime;
		bool finished = duration <= 0f || (iterations >= 0 && elapsed >= duration * iterations);
		int iteration;
		float t;
		if (finished)
		{
			iteration = Math.Max(iterations, 1) - 1;
			t = 1f;
		}
		else
		{
			iteration = (int)(elapsed / duration);
			t = (elapsed - iteration * duration) / duration;
		}
		if (loopType == LoopType.PingPong && iteration % 2 == 1)
		{
			t = 1f - t;
		}
		for (int i = 0; i < properties.Count; i++)
		{
			Write(properties[i].property, Vector3.Lerp(startValues[i], properties[i].endValue, t));
		}
		if (finished && onComplete != null)
		{
			onComplete(this);
		}
		return finished;
	}

	private Vector3 Read(TweenConfig.EProperty property)
	{
		if (property == TweenConfig.EProperty.POSITION)
		{
			return target.position;
		}
		return property == TweenConfig.EProperty.LOCAL_SCALE ? target.localScale : target.localPosition;
	}

	private void Write(TweenConfig.EProperty property, Vector3 value)
	{
		if (property == TweenConfig.EProperty.LOCAL_SCALE)
		{
			target.localScale = value;
		}
		else if (property == TweenConfig.EProperty.POSITION)
		{
			target.position = value;
		}
		else
		{
			target.localPosition = value;
		}
	}
}
