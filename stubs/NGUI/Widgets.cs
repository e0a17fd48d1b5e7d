// Stand-in for NGUI's widgets (NGUI UI toolkit): UIWidget, UISprite, UITexture, UI2DSprite,
// UIAtlas, UIDrawCall, BetterList and the particle render-queue helper. Widgets keep the state the code sets and reads (colour,
// alpha, depth, size, pivot, sprite, texture, fill); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// Base of every widget: a rectangle of width x height around its pivot, with colour and depth.
public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public bool autoResizeBoxCollider;

	[SerializeField]
	protected Color mColor = Color.white;
	[SerializeField]
	protected Pivot mPivot = Pivot.Center;
	[SerializeField]
	protected int mWidth = 100;
	[SerializeField]
	protected int mHeight = 100;
	[SerializeField]
	protected int mDepth = 0;

	protected bool mChanged = true;

	public Color color
	{
		get { return mColor; }
		set
		{
			mColor = value;
			mChanged = true;
		}
	}

	public float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			color = c;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			mDepth = value;
			mChanged = true;
		}
	}

	public virtual int width
	{
		get { return mWidth; }
		set
		{
			mWidth = Mathf.Max(0, value);
			mChanged = true;
		}
	}

	public virtual int height
	{
		get { return mHeight; }
		set
		{
			mHeight = Mathf.Max(0, value);
			mChanged = true;
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			mPivot = value;
			mChanged = true;
		}
	}

	public Vector2 localSize
	{
		get { return new Vector2(width, height); }
	}

	/// Fraction of the size left (x) and below (y) of the pivot: TopLeft is (0, 1), Center (0.5, 0.5).
	public Vector2 pivotOffset
	{
		get
		{
			float x = 0.5f;
			float y = 0.5f;
			if(mPivot == Pivot.TopLeft || mPivot == Pivot.Left || mPivot == Pivot.BottomLeft)
			{
				x = 0f;
			}
			else if(mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight)
			{
				x = 1f;
			}
			if(mPivot == Pivot.TopLeft || mPivot == Pivot.Top || mPivot == Pivot.TopRight)
			{
				y = 1f;
			}
			else if(mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight)
			{
				y = 0f;
			}
			return new Vector2(x, y);
		}
	}

	/// The four corners in the widget's local space: bottom-left, top-left, top-right, bottom-right.
	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * width;
			float y0 = -po.y * height;
			float x1 = x0 + width;
			float y1 = y0 + height;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	/// Nothing is batched into draw calls here, so this stays null.
	public UIDrawCall drawCall
	{
		get { return null; }
	}

	public virtual Material material
	{
		get { return null; }
		set { }
	}

	public virtual Texture mainTexture
	{
		get { return null; }
		set { }
	}

	public virtual bool hasVertices
	{
		get { return false; }
	}

	public void SetDimensions(int _width, int _height)
	{
		width = _width;
		height = _height;
	}

	/// Anchors the widget to a target (null removes the anchor). Nothing is laid out; the widget is
	/// only marked changed.
	public void SetAnchor(GameObject _target)
	{
		mChanged = true;
	}

	public virtual void MarkAsChanged()
	{
		mChanged = true;
	}

	public void ParentHasChanged()
	{
		mChanged = true;
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		transform.localPosition = pos;
	}

	/// Geometry is never built; kept for widgets that override it.
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
	}

	protected virtual void Start()
	{
		OnStart();
	}

	protected virtual void Update()
	{
		OnUpdate();
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnUpdate()
	{
	}
}

/// A sprite from an atlas, by name, with a fill amount for bars.
public class UISprite : UIWidget
{
	[SerializeField]
	private string mSpriteName;
	[SerializeField]
	private float mFillAmount = 1f;
	private UIAtlas mAtlas;

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			mSpriteName = value;
			mChanged = true;
		}
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			mFillAmount = Mathf.Clamp01(value);
			mChanged = true;
		}
	}

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			mAtlas = value;
			mChanged = true;
		}
	}
}

/// A widget showing a whole texture.
public class UITexture : UIWidget
{
	[SerializeField]
	private float mFillAmount = 1f;
	private Texture mTexture;
	private Material mMaterial;

	public override Texture mainTexture
	{
		get { return mTexture; }
		set
		{
			mTexture = value;
			mChanged = true;
		}
	}

	public override Material material
	{
		get { return mMaterial; }
		set { mMaterial = value; }
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			mFillAmount = Mathf.Clamp01(value);
			mChanged = true;
		}
	}

	/// Takes the texture's own size.
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if(mTexture != null)
		{
			width = mTexture.width;
			height = mTexture.height;
		}
	}
}

/// A widget showing a Unity sprite.
public class UI2DSprite : UIWidget
{
	private Sprite mSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set
		{
			mSprite = value;
			mChanged = true;
		}
	}
}

/// A sprite atlas; a reference atlas points at the one that replaces it.
public class UIAtlas : MonoBehaviour
{
	private UIAtlas mReplacement;

	public UIAtlas replacement
	{
		get { return mReplacement; }
		set { mReplacement = (value == this) ? null : value; }
	}
}

/// A batch of widgets drawn together. Nothing is drawn here, so none is ever made.
public class UIDrawCall
{
	public Material dynamicMaterial;

	public static void ReleaseInactive()
	{
	}
}

/// A growable list, as NGUI's geometry code fills.
public class BetterList<T>
{
	private readonly List<T> mItems = new List<T>();

	public void Add(T item)
	{
		mItems.Add(item);
	}
}

/// Render-queue helper for particles drawn among widgets.
public static class NGUIParticleExtensions
{
	/// Puts the particle system's material in that render queue.
	public static void SetRenderQueue(this ParticleSystem ps, int renderQueue)
	{
		Renderer renderer = ps.GetComponent<Renderer>();
		if(renderer != null && renderer.material != null)
		{
			renderer.material.renderQueue = renderQueue;
		}
	}
}
