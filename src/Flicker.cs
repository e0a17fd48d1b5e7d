using UnityEngine;

/// <summary>
/// Add the MonoBehaviour to an object with UIWidgets and this will make them flicker according to parameters.
/// </summary>
public class Flicker : MonoBehaviour
{
	public float timeOn = 1.0f;
	public float timeOff = 0.25f;
	
	float currentTime = 0;
	bool state = true;
	
	UIWidget[] widgets;
	
	void Start()
	{
		// Only widgets on this GameObject are collected, not those on its children.
		widgets = GetComponents<UIWidget>();
		ChangeState(true);
	}

	void Update()
	{
		// At most one toggle per frame, and leftover time is dropped. A timeOn or timeOff shorter
		// than a frame therefore lasts about one frame.
		currentTime -= Time.deltaTime;
		
		if (currentTime <= 0)
		{
			ChangeState(!state);
		}
	}
	
	private void ChangeState(bool newState)
	{
		state = newState;
		
		if (state) 
		{
			currentTime = timeOn;
		}
		else
		{
			currentTime = timeOff;
		}
		
		SwitchWidgets(state);
	}
	
	private void SwitchWidgets(bool value)
	{
		for (int i=0; i<widgets.Length; ++i)
		{
			widgets[i].enabled = value;
		}
	}
}
