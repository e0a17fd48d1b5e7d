using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An on/off switch: a click flips it, onChange runs on every change. Until its Start the value is
/// startsActive, which Start shows without running onChange.
/// </summary>
public class UISwitch : MonoBehaviour
{
	public bool startsActive;
	/// <summary>
	/// Shown while on / while off.
	/// </summary>
	public GameObject onObject;
	public GameObject offObject;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private bool mValue;
	private bool started;

	public bool value
	{
		get
		{
			return started ? mValue : startsActive;
		}
		set
		{
			Set(value);
		}
	}

	void Start()
	{
		started = true;
		mValue = startsActive;
		ShowState(mValue);
	}

	/// <summary>
	/// True while the switch is in an active hierarchy and its Start has not run yet, so setting
	/// startsActive is enough.
	/// </summary>
	public bool IsActive()
	{
		return !started && gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Before Start this only sets startsActive; afterwards a change is shown and onChange runs.
	/// </summary>
	public void Set(bool _state)
	{
		if(!started)
		{
			startsActive = _state;
			ShowState(_state);
			return;
		}
		if(mValue == _state)
		{
			return;
		}
		mValue = _state;
		ShowState(mValue);
		EventDelegate.Execute(onChange);
	}

	void OnClick()
	{
		if(enabled)
		{
			Set(!value);
		}
	}

	private void ShowState(bool _state)
	{
		if(onObject != null)
		{
			onObject.SetActive(_state);
		}
		if(offObject != null)
		{
			offObject.SetActive(!_state);
		}
	}
}
