// Stand-in for UnityEngine's built-in components (Unity engine): Camera, Renderer, SpriteRenderer,
// LineRenderer, Light, Collider, BoxCollider, Animator, AudioSource and ParticleSystem. Nothing is drawn, simulated or heard; they keep the values callers set, and Camera
// maps between world and screen with a plain orthographic projection. An Animator fires the animation
// events its prefab declares for the states it is set to.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;

	public sealed class Camera : Behaviour
	{
		[SerializeField]
		float depthValue;
		[SerializeField]
		int cullingMaskValue = -1;
		[SerializeField]
		float fieldOfViewValue = 60f;
		[SerializeField]
		float nearClipPlaneValue = 0.3f;
		/// <summary>Half the view's height in world units (the mapping treats every camera as orthographic).</summary>
		const float orthographicSizeValue = 5f;
		[SerializeField]
		Rect rectValue = new Rect(0f, 0f, 1f, 1f);

		Camera()
		{
		}

		public float depth { get { return depthValue; } set { depthValue = value; } }
		public int cullingMask { get { return cullingMaskValue; } set { cullingMaskValue = value; } }
		public float fieldOfView { get { return fieldOfViewValue; } set { fieldOfViewValue = value; } }
		public float nearClipPlane { get { return nearClipPlaneValue; } set { nearClipPlaneValue = value; } }
		public Rect rect { get { return rectValue; } set { rectValue = value; } }

		public float aspect
		{
			get { return PixelWidth / PixelHeight; }
		}

		float PixelWidth
		{
			get { return Math.Max(1f, rectValue.width * Screen.width); }
		}

		float PixelHeight
		{
			get { return Math.Max(1f, rectValue.height * Screen.height); }
		}

		Rect pixelRect
		{
			get { return new Rect(rectValue.x * Screen.width, rectValue.y * Screen.height, PixelWidth, PixelHeight); }
		}

		/// <summary>The camera tagged MainCamera, else the first enabled camera on an active object.</summary>
		public static Camera main
		{
			get
			{
				// Unlike Unity, which gives null when no enabled camera is tagged MainCamera, this
				// falls back to the first enabled camera found.
				Camera first = null;
				foreach (Object o in Engine.FindLive(typeof(Camera), false))
				{
					Camera c = (Camera)o;
					if (!c.enabled)
						continue;
					if (c.gameObject.tag == "MainCamera")
						return c;
					if (first == null)
						first = c;
				}
				return first;
			}
		}

		// The view is a box of half height orthographicSize around the camera's axis, whatever the
		// projection; z is the distance along the camera's forward axis.

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			// fieldOfView and the camera's own projection settings are ignored: every camera maps
			// as orthographic with half height 5, where Unity uses a perspective projection for a
			// perspective camera.
			float halfHeight = orthographicSizeValue;
			float halfWidth = halfHeight * aspect;
			return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = orthographicSizeValue;
			float halfWidth = halfHeight * aspect;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			position.z = nearClipPlaneValue;
			return new Ray(ScreenToWorldPoint(position), transform.forward);
		}
	}

	public class Renderer : Component
	{
		[SerializeField]
		bool enabledValue = true;
		[SerializeField]
		Material[] materialsValue = new Material[0];
		[SerializeField]
		int sortingOrderValue;
		[SerializeField]
		string sortingLayerNameValue = "Default";

		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
		public int sortingOrder { get { return sortingOrderValue; } set { sortingOrderValue = value; } }
		public string sortingLayerName { get { return sortingLayerNameValue; } set { sortingLayerNameValue = value; } }

		public Material material
		{
			get
			{
				if (materialsValue.Length == 0 || materialsValue[0] == null)
					materialsValue = new Material[] { new Material() };
				return materialsValue[0];
			}
			set { materialsValue = new Material[] { value }; }
		}

		public Material sharedMaterial
		{
			// Gives the same material object as material, whereas in Unity the material getter
			// gives the renderer its own copy of the shared one.
			get { return material; }
			set { material = value; }
		}

		public Material[] sharedMaterials
		{
			get { return materialsValue; }
			set { materialsValue = value ?? new Material[0]; }
		}

		public Bounds bounds
		{
			// A box the size of the object's lossy scale at its position, not the extent of the
			// drawn mesh or sprite as in Unity.
			get { return new Bounds(transform.position, lossySize); }
		}

		Vector3 lossySize
		{
			get { return transform.lossyScale; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField]
		Color colorValue = Color.white;

		public Color color { get { return colorValue; } set { colorValue = value; } }
	}

	public sealed class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) { }
		public void SetWidth(float start, float end) { }
	}

	public sealed class Light : Behaviour
	{
	}

	public class Collider : Component
	{
		[SerializeField]
		bool enabledValue = true;
		[SerializeField]
		bool isTriggerValue;

		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
		public bool isTrigger { get { return isTriggerValue; } set { isTriggerValue = value; } }

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public sealed class BoxCollider : Collider
	{
		[SerializeField]
		Vector3 centerValue = Vector3.zero;
		[SerializeField]
		Vector3 sizeValue = Vector3.one;

		public Vector3 center { get { return centerValue; } set { centerValue = value; } }
		public Vector3 size { get { return sizeValue; } set { sizeValue = value; } }

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(centerValue), Vector3.Scale(sizeValue, transform.lossyScale)); }
		}
	}

	/// <summary>
	/// Plays no clip; a state played or a bool parameter set true fires the animation events its
	/// clip has, as the prefab declares them: entries "Name seconds: Function Function" (seconds,
	/// the clip's length, may be left out), whose functions are sent to this object's scripts
	/// (SendMessage) once the clip has played that long.
	/// </summary>
	public sealed class Animator : Behaviour
	{
		sealed class PendingEvent
		{
			internal Animator animator;
			internal string function;
			internal float dueTime;
		}

		static readonly List<PendingEvent> pending = new List<PendingEvent>();

		[SerializeField]
		string[] events = new string[0];

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { StartClip(stateName); }

		public void SetBool(string name, bool value)
		{
			if (value)
				StartClip(name);
		}

		void StartClip(string name)
		{
			foreach (string entry in events)
			{
				int colon = entry.IndexOf(':');
				string[] head = entry.Substring(0, Math.Max(0, colon)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (head.Length == 0 || head[0] != name)
					continue;
				float seconds = head.Length > 1 ? float.Parse(head[1], System.Globalization.CultureInfo.InvariantCulture) : 0f;
				foreach (string function in entry.Substring(colon + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					pending.Add(new PendingEvent { animator = this, function = function, dueTime = Time.time + seconds });
			}
		}

		/// <summary>The engine's animation pass: sends the events that are due, in order.</summary>
		internal static void RunEvents()
		{
			foreach (PendingEvent e in pending.ToArray())
			{
				if (e.animator.EngineIsDead())
					pending.Remove(e);
				else if (Time.time >= e.dueTime && e.animator.isActiveAndEnabled)
				{
					pending.Remove(e);
					e.animator.gameObject.SendMessage(e.function, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		internal static void Reset()
		{
			pending.Clear();
		}
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField]
		AudioClip clipValue;
		bool playing;

		public AudioClip clip { get { return clipValue; } set { clipValue = value; } }

		public bool isPlaying
		{
			get { return playing; }
		}

		/// <summary>
		/// isPlaying stays true until Stop, since no clip ever ends here; in Unity it turns false
		/// when playback finishes.
		/// </summary>
		public void Play() { playing = true; }
		public void PlayDelayed(float delay) { playing = true; }
		public void Stop() { playing = false; }
	}

	public sealed class ParticleSystem : Component
	{
		[SerializeField]
		bool loopValue = true;
		bool playing;

		public bool loop { get { return loopValue; } set { loopValue = value; } }
		public float time { get; set; }

		/// <summary>
		/// Always zero, and Clear does nothing, since no particles are ever emitted here.
		/// </summary>
		public int particleCount { get { return 0; } }
		public bool isPlaying { get { return playing; } }

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			playing = true;
			time = 0f;
			if (withChildren)
			{
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
				{
					if (!ReferenceEquals(p, this))
						p.Play(false);
				}
			}
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			playing = false;
			if (withChildren)
			{
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
				{
					if (!ReferenceEquals(p, this))
						p.Stop(false);
				}
			}
		}

		public void Clear() { }
		public void Clear(bool withChildren) { }
	}
}
