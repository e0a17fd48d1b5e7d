// Stand-in for NGUI's helpers (NGUI UI toolkit): NGUITools (children, activation, layers, lookups)
// with the game's SetParentToChild and layer variants, and NGUIMath's widget bounds.
using System.Collections.Generic;
using UnityEngine;

/// Object helpers used by the UI code.
public static class NGUITools
{
	/// Instantiates the prefab under the parent, at local zero with unit scale, on the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		if(go != null && parent != null)
		{
			Attach(parent, go);
		}
		return go;
	}

	/// Moves an existing object under the parent the way AddChild places a new one; with
	/// _setLayerRecursively its whole tree takes the parent's layer, else only the object.
	public static void SetParentToChild(GameObject parent, GameObject child, bool _setLayerRecursively = false)
	{
		if(parent == null || child == null)
		{
			return;
		}
		Attach(parent, child);
		if(_setLayerRecursively)
		{
			SetLayer(child, parent.layer, true);
		}
	}

	private static void Attach(GameObject parent, GameObject go)
	{
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if(go != null)
		{
			go.SetActive(state);
		}
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		if(go != null && go.activeSelf != state)
		{
			go.SetActive(state);
		}
	}

	public static void Destroy(Object obj)
	{
		if(obj != null)
		{
			Object.Destroy(obj);
		}
	}

	/// Destroys every child: at once with _immediate, else at the end of the frame.
	public static void DestroyAllChildren(Transform t, bool _immediate = false)
	{
		if(t == null)
		{
			return;
		}
		for(int i = t.childCount - 1; i >= 0; i--)
		{
			GameObject child = t.GetChild(i).gameObject;
			if(_immediate)
			{
				Object.DestroyImmediate(child);
			}
			else
			{
				Object.Destroy(child);
			}
		}
	}

	/// The first T on the object or one of its parents.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return (go != null) ? FindInParents<T>(go.transform) : null;
	}

	public static T FindInParents<T>(Transform t) where T : Component
	{
		for(; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if(comp != null)
			{
				return comp;
			}
		}
		return null;
	}

	/// Every T on an active object.
	public static T[] FindActive<T>() where T : Component
	{
		return Object.FindObjectsOfType<T>();
	}

	/// The first enabled camera that draws the layer, or null.
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		Camera[] cameras = Object.FindObjectsOfType<Camera>();
		for(int i = 0; i < cameras.Length; i++)
		{
			if(cameras[i].enabled && (cameras[i].cullingMask & mask) != 0)
			{
				return cameras[i];
			}
		}
		return null;
	}

	public static void SetLayer(GameObject go, int layer, bool _recursive = true)
	{
		if(go == null)
		{
			return;
		}
		go.layer = layer;
		if(_recursive)
		{
			SetChildLayer(go.transform, layer, false);
		}
	}

	/// Puts all the descendants (and the object itself with _includeSelf) on the layer.
	public static void SetChildLayer(Transform t, int layer, bool _includeSelf = false)
	{
		if(t == null)
		{
			return;
		}
		if(_includeSelf)
		{
			t.gameObject.layer = layer;
		}
		for(int i = 0; i < t.childCount; i++)
		{
			SetChildLayer(t.GetChild(i), layer, true);
		}
	}
}

/// Bounds of the widgets under a transform.
public static class NGUIMath
{
	/// Bounds in world space of the active widgets under the transform (itself included).
	public static Bounds CalculateAbsoluteWidgetBounds(Transform t)
	{
		return CalculateBounds(t, null);
	}

	/// The same bounds in the transform's local space.
	public static Bounds CalculateRelativeWidgetBounds(Transform t)
	{
		return CalculateBounds(t, t);
	}

	private static Bounds CalculateBounds(Transform t, Transform relativeTo)
	{
		if(t == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		UIWidget[] widgets = t.GetComponentsInChildren<UIWidget>();
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		for(int i = 0; i < widgets.Length; i++)
		{
			UIWidget w = widgets[i];
			if(!w.enabled)
			{
				continue;
			}
			Vector3[] corners = w.localCorners;
			for(int j = 0; j < corners.Length; j++)
			{
				Vector3 p = w.transform.TransformPoint(corners[j]);
				if(relativeTo != null)
				{
					p = relativeTo.InverseTransformPoint(p);
				}
				if(!any)
				{
					b = new Bounds(p, Vector3.zero);
					any = true;
				}
				else
				{
					b.Encapsulate(p);
				}
			}
		}
		return b;
	}
}
