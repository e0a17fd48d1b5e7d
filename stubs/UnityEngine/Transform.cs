// Stand-in for UnityEngine's Transform (Unity engine): the parent/child hierarchy with local position,
// rotation and scale that compose into world values.

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class Transform : Component, IEnumerable
	{
		[NonSerialized]
		internal Transform engineParent;
		[NonSerialized]
		internal readonly List<Transform> engineChildren = new List<Transform>();
		[NonSerialized]
		Vector3 localPositionValue = Vector3.zero;
		[NonSerialized]
		Quaternion localRotationValue = Quaternion.identity;
		[NonSerialized]
		Vector3 localScaleValue = Vector3.one;

		protected Transform()
		{
		}

		// ---- Local values ----

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// ---- World values ----

		public Vector3 position
		{
			get { return engineParent == null ? localPositionValue : engineParent.TransformPoint(localPositionValue); }
			set { localPosition = engineParent == null ? value : engineParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return engineParent == null ? localRotationValue : engineParent.rotation * localRotationValue; }
			set { localRotation = engineParent == null ? value : Quaternion.Inverse(engineParent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			// The parents' local scales are multiplied axis by axis, ignoring their rotations.
			// Unity derives lossyScale from the world matrix, so under a rotated parent with
			// non-uniform scale the two can give different values.
			get { return engineParent == null ? localScaleValue : Vector3.Scale(engineParent.lossyScale, localScaleValue); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localRotationValue * Vector3.Scale(localScaleValue, point) + localPositionValue;
			return engineParent == null ? p : engineParent.TransformPoint(p);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = engineParent == null ? point : engineParent.InverseTransformPoint(point);
			p = Quaternion.Inverse(localRotationValue) * (p - localPositionValue);
			return new Vector3(SafeDivide(p.x, localScaleValue.x), SafeDivide(p.y, localScaleValue.y), SafeDivide(p.z, localScaleValue.z));
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		static float SafeDivide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		// ---- Movement ----

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
				position += translation;
			else
				position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
				localRotation = localRotationValue * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
				localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
			else
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			LookAt(target.position, worldUp);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1E-10f)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}

		// ---- Hierarchy ----

		public Transform parent
		{
			get { return engineParent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		/// <summary>Reparents; with worldPositionStays the world position, rotation and scale are kept.</summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, engineParent))
				return;
			for (Transform t = p; t != null; t = t.engineParent)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("SetParent: '" + name + "' cannot become a child of its own descendant");
					return;
				}
			}
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if (engineParent != null)
				engineParent.engineChildren.Remove(this);
			engineParent = p;
			if (p != null)
				p.engineChildren.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(SafeDivide(worldScale.x, ps.x), SafeDivide(worldScale.y, ps.y), SafeDivide(worldScale.z, ps.z));
			}
			if (!gameObject.engineIsAsset)
			{
				bool nowActive = gameObject.activeInHierarchy;
				if (!wasActive && nowActive)
					Lifecycle.Activate(gameObject);
				else if (wasActive && !nowActive)
					Lifecycle.Deactivate(gameObject);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.engineParent != null)
					t = t.engineParent;
				return t;
			}
		}

		public int childCount
		{
			get { return engineChildren.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException
			// here, while Unity throws a UnityException saying the transform child is out of
			// bounds.
			return engineChildren[index];
		}

		/// <summary>A descendant by name or by path ("A/B"), active or not.</summary>
		public Transform Find(string name)
		{
			if (name == null)
				return null;
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in current.engineChildren)
				{
					if (child.gameObject.engineName == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.engineParent)
			{
				if (ReferenceEquals(t, parent))
					return true;
			}
			return false;
		}

		public IEnumerator GetEnumerator()
		{
			// This enumerates a snapshot of the children, so reparenting or destroying children
			// inside a foreach does not affect the loop. Unity's enumerator reads the live child
			// list by index, so there the same loop can skip children.
			return engineChildren.ToArray().GetEnumerator();
		}
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}
}
