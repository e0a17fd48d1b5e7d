using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The places a speech player shows its views at, and the views themselves: one is made from
/// Prefabs/Speech/&lt;sku&gt; when an anchor needs it and kept for later when it is given back.
/// </summary>
public class SpeechViewAnchors : MonoBehaviour
{
	private const string PREFABS_PATH = "Prefabs/Speech/";

	public Transform anchorBottomLeft;
	public Transform anchorTopLeft;

	private Dictionary<string, Stack<SpeechView>> viewsReady = new Dictionary<string, Stack<SpeechView>>();
	private float speechZ;

	private Transform GetAnchor(SpeechStep.EAnchor _anchor)
	{
		Transform anchor = (_anchor == SpeechStep.EAnchor.TopLeft) ? anchorTopLeft : anchorBottomLeft;
		return (anchor != null) ? anchor : transform;
	}

	/// <summary>
	/// A view of that sku under the anchor, active.
	/// </summary>
	public SpeechView GetSpeechView(string _sku, SpeechStep.EAnchor _anchor)
	{
		Transform anchor = GetAnchor(_anchor);
		SpeechView view = null;
		Stack<SpeechView> ready;
		if(viewsReady.TryGetValue(_sku, out ready))
		{
			while(view == null && ready.Count > 0)
			{
				view = ready.Pop();
			}
		}

		if(view != null)
		{
			NGUITools.SetParentToChild(anchor.gameObject, view.gameObject);
		}
		else
		{
			GameObject prefab = Resources.Load(PREFABS_PATH + _sku) as GameObject;
			GameObject go;
			if(prefab != null)
			{
				go = NGUITools.AddChild(anchor.gameObject, prefab);
			}
			else
			{
				go = new GameObject();
				NGUITools.SetParentToChild(anchor.gameObject, go);
			}
			go.name = _sku;
			view = go.GetComponent<SpeechView>();
			if(view == null)
			{
				view = go.AddComponent<SpeechView>();
			}
			view.Sku = _sku;
		}

		Vector3 position = view.transform.localPosition;
		position.z = 0f;
		view.transform.localPosition = position;
		view.gameObject.SetActive(true);
		return view;
	}

	/// <summary>
	/// Takes the view back, hidden, to be handed out again.
	/// </summary>
	public void ReturnSpeechView(SpeechView _view)
	{
		if(_view == null)
		{
			return;
		}

		_view.ResetView();
		_view.gameObject.SetActive(false);

		string sku = _view.Sku ?? string.Empty;
		Stack<SpeechView> ready;
		if(!viewsReady.TryGetValue(sku, out ready))
		{
			ready = new Stack<SpeechView>();
			viewsReady.Add(sku, ready);
		}
		if(!ready.Contains(_view))
		{
			ready.Push(_view);
		}
	}

	/// <summary>
	/// Puts the anchors at that depth, so the speech stands in front of the scene.
	/// </summary>
	public void SetSpeechZ(float _z)
	{
		speechZ = _z;
		SetAnchorZ(anchorBottomLeft);
		SetAnchorZ(anchorTopLeft);
	}

	private void SetAnchorZ(Transform _anchor)
	{
		if(_anchor != null)
		{
			Vector3 position = _anchor.localPosition;
			position.z = speechZ;
			_anchor.localPosition = position;
		}
	}

	public void SetDepthPanel(int _depth)
	{
		UIPanel panel = GetComponent<UIPanel>();
		if(panel != null)
		{
			panel.depth = _depth;
		}
	}
}
