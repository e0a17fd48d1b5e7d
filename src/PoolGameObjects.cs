using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of game objects made on demand by a create callback; returned objects are kept for the
/// next request.
/// </summary>
public class PoolGameObjects : MonoBehaviour
{
	public delegate GameObject CreateCallback();

	private CreateCallback createCallback;
	private Stack<GameObject> pool = new Stack<GameObject>();

	public void SetCreateCallback(CreateCallback _callback)
	{
		createCallback = _callback;
	}

	/// <summary>
	/// A pooled object, or a new one from the create callback when the pool is empty (null without
	/// a callback). The caller activates it.
	/// </summary>
	public GameObject GetFromPool()
	{
		while(pool.Count > 0)
		{
			GameObject go = pool.Pop();
			// Objects destroyed while pooled are skipped.
			if(go != null)
			{
				return go;
			}
		}
		return (createCallback != null) ? createCallback() : null;
	}

	public void ReturnToPool(GameObject _go)
	{
		if(_go != null && !pool.Contains(_go))
		{
			pool.Push(_go);
		}
	}

	void OnDestroy()
	{
		pool.Clear();
		createCallback = null;
	}
}
