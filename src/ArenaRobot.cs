/*
 * Shrinks a set of light objects to nothing when the hangar starts and grows them back to their
 * starting scales when it ends. Awake stores each light's scale at the same index as in
 * fakeLights, so both lists must keep the same order and length after Awake.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class ArenaRobot : MonoBehaviour, EventListener
{
    public List<GameObject> fakeLights = new List<GameObject>();

	/// <summary>
	/// Holds the scales read in Awake, one per entry of fakeLights, at the same index.
	/// </summary>
	List<Vector3> scales = new List<Vector3>();
	
	private void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarStart, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarEnd, this);
		
		for(int i = 0; i < fakeLights.Count; i++)
		{
			scales.Add(fakeLights[i].transform.localScale);
		}
	}
	
	void OnDestroy()
	{
		if (EventManager.Instance != null)
        {
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarStart, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarEnd, this);
        }
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
			case EventManager.EventName.HangarStart:
				for(int i = 0; i < fakeLights.Count; i++)
				{
					// Each light reaches zero scale over a quarter second.
					TweenScale.Begin(fakeLights[i], 0.25f, Vector3.zero);
				}
				break;
			case EventManager.EventName.HangarEnd:
				for(int i = 0; i < fakeLights.Count; i++)
				{
					TweenScale.Begin(fakeLights[i], 0.25f, scales[i]);
				}
				break;
		}
	}
}
