using UnityEngine;

/// <summary>
/// A game object is about to be destroyed, so whatever follows or points at it can let go.
/// </summary>
public class GameObjectDestroyed : CustomEvent
{
	public GameObject go;

	public GameObjectDestroyed()
	{
		type = EventManager.EventName.GameObjectDestroyed;
		go = null;
	}
}
