/*
 * Sets the layer of a transform and all its descendants, walking the hierarchy with an explicit
 * stack rather than recursion; the string overload resolves the layer name first.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TransformExtension
{
	public static void MoveToLayer(this Transform root, int layer, bool onlyColliders = false)
	{
		Stack<Transform> children = new Stack<Transform>();
		children.Push(root);

		while (children.Count != 0)
		{
			Transform t = children.Pop();
			// With onlyColliders set, objects without a Collider keep their layer, but their
			// children are still visited.
			if ( !onlyColliders || ( onlyColliders && t.GetComponent<Collider>() != null ) )
			{
				t.gameObject.layer = layer;
			}
			foreach (Transform child in t)
			{
				children.Push(child);
			}
		}
	}

	public static void MoveToLayer(this Transform root, string layerName, bool onlyColliders = false)
	{
		MoveToLayer(root, LayerMask.NameToLayer(layerName), onlyColliders);
	}
}
