// Stand-in for NGUI's tweens (NGUI UI toolkit): UITweener and TweenAlpha, TweenPosition,
// TweenScale, TweenRotation, TweenTransform. A tween moves a factor from 0 to 1 (or back) over
// duration seconds after delay, applies from -> to through its method, and, when a Once tween
// ends, disables itself and runs onFinished.
using System;
using System.Collections.Generic;
using UnityEngine;

/// Base of the tweens: timing, direction, style, easing and the onFinished list.
public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	/// Called with the factor (0 to 1) each time the tween applies its value.
	public Action<float> OnUpdateDelegate;

	private float mFactor = 0f;
	private int mDirection = 1;
	private bool mStarted = false;
	private float mDelayLeft = 0f;

	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	protected virtual void OnEnable()
	{
		mStarted = false;
	}

	protected virtual void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if(!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
		}
		if(mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if(mDelayLeft > 0f)
			{
				return;
			}
			delta = -mDelayLeft;
			mDelayLeft = 0f;
		}

		mFactor += mDirection * ((duration > 0f) ? delta / duration : 1f);

		if(style == Style.Loop)
		{
			if(mFactor > 1f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
			else if(mFactor < 0f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
		}
		else if(style == Style.PingPong)
		{
			if(mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mDirection = -1;
			}
			else if(mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mDirection = 1;
			}
		}

		if(style == Style.Once && ((mDirection > 0 && mFactor >= 1f) || (mDirection < 0 && mFactor <= 0f)))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	/// Applies the value at that factor (before easing).
	public void Sample(float factor, bool isFinished)
	{
		float f = Mathf.Clamp01(factor);
		float val;
		switch(method)
		{
			case Method.EaseIn:
				val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
				break;
			case Method.EaseOut:
				val = Mathf.Sin(0.5f * Mathf.PI * f);
				break;
			case Method.EaseInOut:
				val = f - Mathf.Sin(2f * Mathf.PI * f) / (2f * Mathf.PI);
				break;
			default:
				val = f;
				break;
		}
		OnUpdate(val, isFinished);
		if(OnUpdateDelegate != null)
		{
			OnUpdateDelegate(f);
		}
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// Runs toward 1 (forward) or 0 from the current factor.
	public void Play(bool forward)
	{
		mDirection = forward ? 1 : -1;
		mStarted = false;
		enabled = true;
	}

	/// Back to the start of the current direction (0 forward, 1 reversed), value applied.
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = (mDirection < 0) ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Set(onFinished, del);
	}

	public void AddOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Add(onFinished, del);
	}

	/// Gets or adds the tween on the object and starts it forward from 0 as a Once tween, with no
	/// finish callbacks (callers add theirs after Begin). A duration of 0 or less is applied at
	/// once, without running onFinished.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if(comp == null)
		{
			comp = go.AddComponent<T>();
		}
		UITweener tween = comp;
		tween.onFinished.Clear();
		tween.style = Style.Once;
		tween.duration = duration;
		tween.mFactor = 0f;
		tween.mDirection = 1;
		tween.mStarted = false;
		tween.enabled = true;
		return comp;
	}

	protected static void FinishIfInstant(UITweener comp)
	{
		if(comp.duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.mFactor = 1f;
			comp.enabled = false;
		}
	}
}

/// Tweens the alpha of the widget or panel on its object (or its own value when there is none).
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private float mAlpha = 1f;

	public float value
	{
		get
		{
			UIWidget widget = GetComponent<UIWidget>();
			if(widget != null)
			{
				return widget.alpha;
			}
			UIPanel panel = GetComponent<UIPanel>();
			if(panel != null)
			{
				return panel.alpha;
			}
			return mAlpha;
		}
		set
		{
			UIWidget widget = GetComponent<UIWidget>();
			UIPanel panel = GetComponent<UIPanel>();
			if(widget != null)
			{
				widget.alpha = value;
			}
			else if(panel != null)
			{
				panel.alpha = value;
			}
			mAlpha = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		FinishIfInstant(comp);
		return comp;
	}
}

/// Tweens the local position (or the world position with worldSpace).
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace = false;

	public Vector3 value
	{
		get { return worldSpace ? transform.position : transform.localPosition; }
		set
		{
			if(worldSpace)
			{
				transform.position = value;
			}
			else
			{
				transform.localPosition = value;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		FinishIfInstant(comp);
		return comp;
	}
}

/// Tweens the local scale.
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		FinishIfInstant(comp);
		return comp;
	}
}

/// Tweens the local rotation through Euler angles, so 0 -> 360 turns all the way round.
public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Quaternion value
	{
		get { return transform.localRotation; }
		set { transform.localRotation = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		FinishIfInstant(comp);
		return comp;
	}
}

/// Tweens position, rotation and scale from one transform to another; with no from, from where
/// the object was when the tween started.
public class TweenTransform : UITweener
{
	private Transform mFrom;
	private Transform mTo;
	private bool mHasStart;
	private Vector3 mStartPos;
	private Quaternion mStartRot;
	private Vector3 mStartScale;

	public Transform from
	{
		get { return mFrom; }
		set { mFrom = value; }
	}

	public Transform to
	{
		get { return mTo; }
		set { mTo = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if(mTo == null)
		{
			return;
		}
		Vector3 fromPos;
		Quaternion fromRot;
		Vector3 fromScale;
		if(mFrom != null)
		{
			fromPos = mFrom.position;
			fromRot = mFrom.rotation;
			fromScale = mFrom.localScale;
		}
		else
		{
			if(!mHasStart)
			{
				KeepStart();
			}
			fromPos = mStartPos;
			fromRot = mStartRot;
			fromScale = mStartScale;
		}
		transform.position = fromPos * (1f - factor) + mTo.position * factor;
		transform.rotation = Quaternion.Slerp(fromRot, mTo.rotation, factor);
		transform.localScale = fromScale * (1f - factor) + mTo.localScale * factor;
	}

	private void KeepStart()
	{
		mHasStart = true;
		mStartPos = transform.position;
		mStartRot = transform.rotation;
		mStartScale = transform.localScale;
	}

	public static TweenTransform Begin(GameObject go, float duration, Transform to)
	{
		TweenTransform comp = Begin<TweenTransform>(go, duration);
		comp.from = null;
		comp.to = to;
		comp.KeepStart();
		FinishIfInstant(comp);
		return comp;
	}
}
