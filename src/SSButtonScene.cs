using UnityEngine;

/// <summary>
/// A button of a scene (map, tavern, hangar, arena, back...). It can be shown or hidden with a
/// fade, enabled or not, kept over a 3D anchor, and taught in tutorials. A click goes to its
/// delegate, or else to the scene controller that registered it.
/// </summary>
public class SSButtonScene : MonoBehaviour
{
	public delegate void OnClickDelegate(GameObject _go);

	private const float TRANSITION_DURATION = 0.25f;

	/// <summary>
	/// Where the tutorial arrow points from; the button itself when not set.
	/// </summary>
	public Transform arrowAnchor;

	private UIMonoBehaviour owner;
	private OnClickDelegate onClickDelegate;
	private bool isVisible = true;
	private bool isEnabled = true;

	public void SetOwner(UIMonoBehaviour _owner)
	{
		owner = _owner;
	}

	public bool IsActive
	{
		get { return gameObject.activeSelf; }
		set { NGUITools.SetActiveSelf(gameObject, value); }
	}

	public bool IsEnabled
	{
		get { return isEnabled; }
		set
		{
			isEnabled = value;
			UIButton button = GetComponent<UIButton>();
			if(button != null)
			{
				button.isEnabled = value;
			}
			RefreshCollider();
		}
	}

	public bool GetIsVisible()
	{
		return isVisible;
	}

	public void SetIsVisible(bool _value)
	{
		SetIsVisible(_value, false, null);
	}

	public void SetIsVisible(bool _value, bool _animated, EventDelegate.Callback _onDone)
	{
		isVisible = _value;
		RefreshCollider();

		TweenAlpha tween = TweenAlpha.Begin(gameObject, _animated ? TRANSITION_DURATION : 0f, _value ? 1f : 0f);
		if(_onDone != null)
		{
			if(_animated && tween.enabled)
			{
				EventDelegate.Add(tween.onFinished, _onDone, true);
			}
			else
			{
				_onDone();
			}
		}
	}

	public void PlayTransitionToVisible(float _duration)
	{
		isVisible = true;
		RefreshCollider();
		TweenAlpha.Begin(gameObject, _duration, 1f);
	}

	public void PlayTransitionToInvisible(float _duration)
	{
		isVisible = false;
		RefreshCollider();
		TweenAlpha.Begin(gameObject, _duration, 0f);
	}

	/// <summary>
	/// Keeps the button over a 3D anchor, placed through the given UI camera.
	/// </summary>
	public void SetFollow3D(Transform _anchor, Camera _camera)
	{
		Follow3D follow3D = GetComponent<Follow3D>();
		if(follow3D == null)
		{
			follow3D = gameObject.AddComponent<Follow3D>();
		}

		follow3D.follow = _anchor;
		follow3D.uiCam = _camera;
		follow3D.enabled = true;
	}

	public void SetOnClickDelegate(OnClickDelegate _onClick)
	{
		onClickDelegate = _onClick;
	}

	/// <summary>
	/// Only a visible and enabled button takes touches.
	/// </summary>
	private void RefreshCollider()
	{
		Collider buttonCollider = GetComponent<Collider>();
		if(buttonCollider != null)
		{
			buttonCollider.enabled = isVisible && isEnabled;
		}
	}

	void OnClick()
	{
		if(!isEnabled || !isVisible)
		{
			return;
		}

		if(onClickDelegate != null)
		{
			onClickDelegate(gameObject);
		}
		else if(owner != null)
		{
			owner.OnButtonSceneClick(this);
		}
	}
}
