using UnityEngine;

/// <summary>
/// One page dot under a paged scroll view: it lights up as the scroll view nears its page (offset is
/// the page's scroll offset). Disabled, it shows only what SetDelta gives it.
/// </summary>
public class PageDot : MonoBehaviour
{
	/// <summary>
	/// Scroll offset of this dot's page; the panel sits at -offset when the page is shown.
	/// </summary>
	public Vector3 offset;
	public float unselectedAlpha = 0.3f;

	private UIWidget ownWidget;
	/// <summary>
	/// The paged scroll view, found among the dot's ancestors' children.
	/// </summary>
	private UIScrollView scrollView;

	void Awake()
	{
		ownWidget = GetComponent<UIWidget>();
	}

	void Update()
	{
		if(scrollView == null)
		{
			scrollView = FindScrollView();
			if(scrollView == null)
			{
				return;
			}
		}

		// One page width (the panel's clip width) away, or more, is fully unlit.
		float pageDistance = (scrollView.panel != null) ? scrollView.panel.baseClipRegion.z : 0f;
		if(pageDistance <= 0f)
		{
			pageDistance = 1f;
		}
		Vector3 shown = -scrollView.transform.localPosition;
		float distance = Mathf.Abs(shown.x - offset.x) + Mathf.Abs(shown.y - offset.y);
		SetDelta(1f - Mathf.Clamp01(distance / pageDistance));
	}

	/// <summary>
	/// How selected the dot looks, 0 (other page) to 1 (its page).
	/// </summary>
	public void SetDelta(float _delta)
	{
		if(ownWidget == null)
		{
			ownWidget = GetComponent<UIWidget>();
		}
		if(ownWidget != null)
		{
			ownWidget.alpha = Mathf.Lerp(unselectedAlpha, 1f, Mathf.Clamp01(_delta));
		}
	}

	private UIScrollView FindScrollView()
	{
		Transform t = transform.parent;
		while(t != null)
		{
			UIScrollView found = t.GetComponentInChildren<UIScrollView>();
			if(found != null)
			{
				return found;
			}
			t = t.parent;
		}
		return null;
	}
}
