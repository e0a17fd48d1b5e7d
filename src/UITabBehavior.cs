using UnityEngine;

/// <summary>
/// Gives a tab button's back and text widgets one depth while the tab's toggle is on and another
/// while it is off, so the selected tab is drawn over its neighbours.
/// </summary>
public class UITabBehavior : MonoBehaviour
{
	[System.Serializable]
	public class WidgetSettings
	{
		public UIWidget widget;
		public int depthOn;
		public int depthOff;
	}

	private UIToggle toggle;
	public WidgetSettings backSettings = new WidgetSettings();
	public WidgetSettings textSettings = new WidgetSettings();

	void Awake()
	{
		toggle = GetComponentInChildren<UIToggle>();
		if(toggle != null)
		{
			EventDelegate.Add(toggle.onChange, ApplyBehavior);
		}
	}

	public void ApplyBehavior()
	{
		bool isOn = (toggle != null) && toggle.value;
		Apply(backSettings, isOn);
		Apply(textSettings, isOn);
	}

	private void Apply(WidgetSettings _settings, bool _isOn)
	{
		if(_settings != null && _settings.widget != null)
		{
			_settings.widget.depth = _isOn ? _settings.depthOn : _settings.depthOff;
		}
	}
}
