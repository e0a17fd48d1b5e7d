// Stand-in for NGUI's layout types (NGUI UI toolkit): UIPanel, UIRoot, UIAnchor, UIGrid,
// UIScrollView, UIDragScrollView and SpringPanel. Panels keep depth, alpha and clip region;
// grids place their children in cells; scroll views and springs move the panel transform plainly.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// A group of widgets drawn together, with a depth, an alpha and a clip region (x, y, width, height).
public class UIPanel : MonoBehaviour
{
	[SerializeField]
	private int mDepth;
	[SerializeField]
	private float mAlpha = 1f;
	[SerializeField]
	private Vector4 mClipRegion;

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public Vector4 baseClipRegion
	{
		get { return mClipRegion; }
		set { mClipRegion = value; }
	}

	/// The clip region's height, or the screen's when the panel does not clip.
	public float height
	{
		get { return (mClipRegion.w > 0f) ? mClipRegion.w : Screen.height; }
	}

	/// Orders panels by depth, lowest first.
	public static int CompareFunc(UIPanel a, UIPanel b)
	{
		if(a == b)
		{
			return 0;
		}
		if(a == null)
		{
			return 1;
		}
		if(b == null)
		{
			return -1;
		}
		return a.depth.CompareTo(b.depth);
	}
}

/// Root of a UI: its virtual height in pixels, whatever the screen.
public class UIRoot : MonoBehaviour
{
	public int manualHeight = 768;

	public int activeHeight
	{
		get { return manualHeight; }
	}

	/// Virtual pixels per screen pixel for a screen of that height.
	public float GetPixelSizeAdjustment(int height)
	{
		return (float)activeHeight / Mathf.Max(1, height);
	}
}

/// Places its object at a side of the screen (in its UIRoot's space), on Start and on Repostion.
public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Side side = Side.Center;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;

	private Camera mCamera;

	public Camera uiCamera
	{
		get { return mCamera; }
		set { mCamera = value; }
	}

	protected virtual void Start()
	{
		Repostion();
	}

	public void Repostion()
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		if(root == null)
		{
			return;
		}
		float h = root.activeHeight;
		float w = h * Screen.width / Mathf.Max(1, Screen.height);
		float x = 0f;
		float y = 0f;
		if(side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft)
		{
			x = -w * 0.5f;
		}
		else if(side == Side.BottomRight || side == Side.Right || side == Side.TopRight)
		{
			x = w * 0.5f;
		}
		if(side == Side.TopLeft || side == Side.Top || side == Side.TopRight)
		{
			y = h * 0.5f;
		}
		else if(side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight)
		{
			y = -h * 0.5f;
		}
		x += relativeOffset.x * w + pixelOffset.x;
		y += relativeOffset.y * h + pixelOffset.y;
		Vector3 pos = root.transform.TransformPoint(new Vector3(x, y, 0f));
		pos.z = transform.position.z;
		transform.position = pos;
	}
}

/// Lays its children out in cells of cellWidth x cellHeight, in child order (or onCustomSort),
/// maxPerLine to a line (0: one line), on Start, on Reposition and when repositionNow is set.
public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;
	public System.Comparison<Transform> onCustomSort;

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if(repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	private List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for(int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if(child.gameObject.activeSelf)
			{
				list.Add(child);
			}
		}
		if(onCustomSort != null)
		{
			// OrderBy keeps equal children in child order.
			list = list.OrderBy(c => c, Comparer<Transform>.Create(onCustomSort)).ToList();
		}
		return list;
	}

	public void Reposition()
	{
		List<Transform> list = GetChildList();
		for(int i = 0; i < list.Count; i++)
		{
			int along = (maxPerLine > 0) ? i % maxPerLine : i;
			int across = (maxPerLine > 0) ? i / maxPerLine : 0;
			Transform child = list[i];
			Vector3 pos = child.localPosition;
			if(arrangement == Arrangement.Horizontal)
			{
				pos.x = along * cellWidth;
				pos.y = -across * cellHeight;
			}
			else
			{
				pos.x = across * cellWidth;
				pos.y = -along * cellHeight;
			}
			child.localPosition = pos;
		}
	}
}

/// A draggable panel: a drag moves its transform along its movement, and the release calls
/// onDragFinished.
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public OnDragNotification onDragFinished;
	public Vector3 currentMomentum = Vector3.zero;

	private Vector3 mStartPosition;
	private bool mDragging;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	protected virtual void Awake()
	{
		mStartPosition = transform.localPosition;
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
	}

	/// Back to where the scroll view started.
	public void ResetPosition()
	{
		transform.localPosition = mStartPosition;
		currentMomentum = Vector3.zero;
	}

	/// Content is never measured against a drawn clip area here, so nothing is out of bounds.
	public bool RestrictWithinBounds(bool instant)
	{
		return false;
	}

	public void Press(bool pressed)
	{
		if(!enabled)
		{
			return;
		}
		if(pressed)
		{
			currentMomentum = Vector3.zero;
		}
		else if(mDragging)
		{
			mDragging = false;
			if(onDragFinished != null)
			{
				onDragFinished();
			}
		}
	}

	public void Drag(Vector2 delta)
	{
		if(!enabled)
		{
			return;
		}
		mDragging = true;
		Vector3 move = new Vector3(delta.x, delta.y, 0f);
		if(movement == Movement.Horizontal)
		{
			move.y = 0f;
		}
		else if(movement == Movement.Vertical)
		{
			move.x = 0f;
		}
		SpringPanel spring = GetComponent<SpringPanel>();
		if(spring != null)
		{
			spring.enabled = false;
		}
		MoveRelative(move);
		currentMomentum = move;
	}
}

/// Passes presses and drags on its object to the scroll view above it.
public class UIDragScrollView : MonoBehaviour
{
	private UIScrollView mScrollView;

	private UIScrollView FindScrollView()
	{
		if(mScrollView == null)
		{
			mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
		return mScrollView;
	}

	protected virtual void OnPress(bool pressed)
	{
		UIScrollView sv = FindScrollView();
		if(enabled && sv != null)
		{
			sv.Press(pressed);
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		UIScrollView sv = FindScrollView();
		if(enabled && sv != null)
		{
			sv.Drag(delta);
		}
	}
}

/// Moves a panel's local position toward a target, closing strength x delta time of the gap per
/// frame, and stops there.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if(sp == null)
		{
			sp = go.AddComponent<SpringPanel>();
		}
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	protected virtual void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.unscaledDeltaTime));
		if((after - target).sqrMagnitude < 0.01f)
		{
			after = target;
			enabled = false;
		}
		transform.localPosition = after;
	}
}
