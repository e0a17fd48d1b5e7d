using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps battle effects for reuse, by prefab: Get hands back an inactive copy of the prefab, or a
/// new one, active and linked to this pool.
/// </summary>
public class FightPool : MonoBehaviour
{
	private Dictionary<GameObject, List<GameObject>> free = new Dictionary<GameObject, List<GameObject>>();
	private Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

	public GameObject Get(GameObject prefab)
	{
		GameObject go = null;
		List<GameObject> list;
		if (free.TryGetValue(prefab, out list))
		{
			while (list.Count > 0 && go == null)
			{
				go = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
			}
		}
		if (go == null)
		{
			go = Instantiate(prefab) as GameObject;
			go.transform.parent = transform;
			prefabOf[go] = prefab;
		}
		go.SetActive(true);
		FightPoolObject[] objects = go.GetComponentsInChildren<FightPoolObject>(true);
		for (int i = 0; i < objects.Length; i++)
		{
			objects[i].pool = this;
		}
		return go;
	}

	/// <summary>
	/// Takes back an object made by Get; others are destroyed.
	/// </summary>
	public void Return(GameObject go)
	{
		GameObject prefab;
		if (go == null || !prefabOf.TryGetValue(go, out prefab))
		{
			if (go != null)
			{
				Destroy(go);
			}
			return;
		}
		go.SetActive(false);
		List<GameObject> list;
		if (!free.TryGetValue(prefab, out list))
		{
			list = new List<GameObject>();
			free.Add(prefab, list);
		}
		if (!list.Contains(go))
		{
			list.Add(go);
		}
	}
}
