/*
 * Activates its GameObject only while CustomSettings.QualityThreshold is at least minimumQuality.
 * It checks on Awake and on each CheckMinimumQuality event, and OnDestroy unregisters the
 * listener.
 */
using UnityEngine;

public class MinimumQualityCheck : MonoBehaviour, EventListener {
	public int minimumQuality;

	// Use this for initialization
	void Awake () {
		EventManager.Instance.AddEventListener(EventManager.EventName.CheckMinimumQuality, this, false);
		CheckQuality();
	}
	
	void OnDestroy() {
		if (EventManager.Instance != null) {
			EventManager.Instance.RemoveEventListener (EventManager.EventName.CheckMinimumQuality, this);	
		}
	}

	void CheckQuality()
	{
		if (InstanceManager.CustomSettings != null) {
            // Example: threshold 100 with minimumQuality 120 deactivates the object. With no
            // CustomSettings the active state is left alone.
            gameObject.SetActive(InstanceManager.CustomSettings.QualityThreshold >= minimumQuality);
		}
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
		switch (type) {
		case EventManager.EventName.CheckMinimumQuality:
			CheckQuality();
			break;
		default:
			break;
		}
	}
}
