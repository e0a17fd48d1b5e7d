/*
 * Pairs a body type with a prefab sku and serves that prefab through a static cache shared by all
 * bodies, loaded from Resources under Prefabs/Speech once per sku. Subclasses fill in a view
 * through SetupView and may swap the sku.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class SpeechBody 
{
	//Fields
	private static Dictionary<string, GameObject> prefabs = null;

	public SpeechStep.EBody body;
	private string prefabSku;

	public SpeechBody(SpeechStep.EBody _body, string _prefabSku)
	{
		body = _body;
		prefabSku = _prefabSku;
	}

	public abstract void SetupView(SpeechBodyView _view);

	private static GameObject GetBodyViewPrefab(string _prefabSku)
	{
		GameObject prefab = null;

		if(prefabs == null)
		{
			prefabs = new Dictionary<string, GameObject>();
		}

		if(prefabs.ContainsKey(_prefabSku))
		{
			prefab = prefabs[_prefabSku];
		}
		else
		{
			// A missing prefab caches null, so it is not looked up again.
			prefab = Resources.Load("Prefabs/Speech/" + _prefabSku) as GameObject;
			prefabs.Add(_prefabSku, prefab);
		}

		return prefab;
	}

	public virtual void Clear(){}

	public GameObject GetBodyPrefab()
	{
		return GetBodyViewPrefab(prefabSku);
	}

	protected void SetPrefabSku(string _value)
	{
		prefabSku = _value;
	}
}
