using UnityEngine;

/// <summary>
/// Puts the renderer of its object on a sorting layer and order, and keeps them applied when
/// changed (a 2D box drawn above the popup raises orderInLayer).
/// </summary>
public class SortingLayer2D : MonoBehaviour
{
	public string sortingLayerName = "Default";
	public int orderInLayer = 0;

	private Renderer cachedRenderer;

	void Awake()
	{
		cachedRenderer = GetComponent<Renderer>();
		Apply();
	}

	void LateUpdate()
	{
		if(cachedRenderer != null && (cachedRenderer.sortingOrder != orderInLayer || cachedRenderer.sortingLayerName != sortingLayerName))
		{
			Apply();
		}
	}

	private void Apply()
	{
		if(cachedRenderer != null)
		{
			cachedRenderer.sortingLayerName = sortingLayerName;
			cachedRenderer.sortingOrder = orderInLayer;
		}
	}
}
