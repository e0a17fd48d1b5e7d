// Stand-in for UnityEngine's Rect, Bounds, Ray, RaycastHit, Plane and Physics (Unity engine): the
// plain geometry types; Physics casts rays against the colliders' boxes.

namespace UnityEngine
{
	using System;
	using System.Globalization;

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Rect(Vector2 position, Vector2 size)
		{
			x = position.x;
			y = position.y;
			width = size.x;
			height = size.y;
		}

		public float xMin { get { return x; } set { float oldMax = xMax; x = value; width = oldMax - x; } }
		public float yMin { get { return y; } set { float oldMax = yMax; y = value; height = oldMax - y; } }
		public float xMax { get { return x + width; } set { width = value - x; } }
		public float yMax { get { return y + height; } set { height = value - y; } }

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains(Vector3 point)
		{
			return Contains(new Vector2(point.x, point.y));
		}

		public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
		public static bool operator !=(Rect a, Rect b) { return !(a == b); }
		public override bool Equals(object other) { return other is Rect && this == (Rect)other; }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}

	public struct Bounds
	{
		Vector3 boundsCenter;
		Vector3 boundsExtents;

		public Bounds(Vector3 center, Vector3 size)
		{
			boundsCenter = center;
			boundsExtents = size * 0.5f;
		}

		public Vector3 center { get { return boundsCenter; } set { boundsCenter = value; } }
		public Vector3 size { get { return boundsExtents * 2f; } set { boundsExtents = value * 0.5f; } }
		public Vector3 min { get { return boundsCenter - boundsExtents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return boundsCenter + boundsExtents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			boundsExtents = (max - min) * 0.5f;
			boundsCenter = min + boundsExtents;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		public bool Intersects(Bounds other)
		{
			return min.x <= other.max.x && max.x >= other.min.x && min.y <= other.max.y && max.y >= other.min.y && min.z <= other.max.z && max.z >= other.min.z;
		}

		public override string ToString()
		{
			return "Center: " + boundsCenter + ", Extents: " + boundsExtents;
		}
	}

	public struct Ray
	{
		internal Vector3 rayOrigin;
		internal Vector3 rayDirection;

		public Ray(Vector3 origin, Vector3 direction)
		{
			rayOrigin = origin;
			rayDirection = direction.normalized;
		}

		public Vector3 GetPoint(float distance)
		{
			return rayOrigin + rayDirection * distance;
		}

		public override string ToString()
		{
			return "Origin: " + rayOrigin + ", Dir: " + rayDirection;
		}
	}

	public struct RaycastHit
	{
		/// <summary>
		/// Only the collider is recorded, while Unity's RaycastHit also reports the point, normal
		/// and distance of the hit.
		/// </summary>
		public Collider collider { get; set; }
	}

	public struct Plane
	{
		Vector3 planeNormal;
		float planeDistance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			planeNormal = inNormal.normalized;
			planeDistance = -Along(inPoint, planeNormal);
		}

		/// <summary>How far along the ray it crosses the plane; false when the ray runs beside or away from it.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Along(ray.rayDirection, planeNormal);
			if (along == 0f)
			{
				enter = 0f;
				return false;
			}
			enter = -(Along(ray.rayOrigin, planeNormal) + planeDistance) / along;
			return enter > 0f;
		}

		static float Along(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}
	}

	/// <summary>
	/// No physics world: a ray hits the nearest box (Collider.bounds) of an enabled collider on a
	/// live object of the mask's layers.
	/// </summary>
	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float nearest = maxDistance;
			foreach (Object o in Engine.FindLive(typeof(Collider), false))
			{
				Collider c = (Collider)o;
				float distance;
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && Enters(ray, c.bounds, out distance) && distance <= nearest)
				{
					nearest = distance;
					hitInfo.collider = c;
				}
			}
			return hitInfo.collider != null;
		}

		/// <summary>Where the ray enters the box, if it does (the slab test).</summary>
		static bool Enters(Ray ray, Bounds box, out float distance)
		{
			// Because near starts at 0, a ray that starts inside a box hits that box at distance
			// 0, unlike Unity, where a ray does not detect a collider it starts inside.
			float near = 0f;
			float far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float origin = ray.rayOrigin[i];
				float direction = ray.rayDirection[i];
				if (Math.Abs(direction) < 1e-6f)
				{
					if (origin < box.min[i] || origin > box.max[i])
						far = -1f;
					continue;
				}
				float t1 = (box.min[i] - origin) / direction;
				float t2 = (box.max[i] - origin) / direction;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			distance = near;
			return near <= far;
		}
	}
}
