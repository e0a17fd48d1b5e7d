// Stand-in for Unity's Instantiate and its serialization rules (Unity engine): copies an object tree
// and its components. New components are made through their constructors, then their serialized
// fields are copied; references to objects inside the copied tree point at the copies.

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Runtime.CompilerServices;

	internal static class Cloning
	{
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// Nested plain objects are copied six levels deep here, and past that a class field
		/// becomes null, while Unity's serializer allows ten levels.
		/// </summary>
		const int MaxDepth = 6;

		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (ReferenceEquals(original, null) || original.EngineIsDead())
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceRoot = original as GameObject;
			if (ReferenceEquals(sourceRoot, null) && original is Component)
				sourceRoot = ((Component)original).engineOwner;
			if (ReferenceEquals(sourceRoot, null))
			{
				Object copy = original.EngineShallowClone();
				copy.engineDestroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(sourceRoot, null, map);
			root.name = sourceRoot.name + "(Clone)";
			CopyAllFields(map);
			if (placed)
			{
				root.transform.localPosition = position;
				root.transform.localRotation = rotation;
			}
			else
			{
				root.transform.localPosition = sourceRoot.transform.position;
				root.transform.localRotation = sourceRoot.transform.rotation;
			}
			if (parent != null)
				root.transform.SetParent(parent, placed);
			Engine.BringToLife(root, null);
			if (original is Component)
				return map[original];
			return root;
		}

		/// <summary>Copies the object and its children as asset objects; components are created, not yet filled.</summary>
		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, true);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.engineActiveSelf = source.engineActiveSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			if (parent != null)
			{
				copy.transform.engineParent = parent;
				parent.engineChildren.Add(copy.transform);
			}
			foreach (Component c in source.engineComponents)
			{
				if (c is Transform || c.engineDestroyed)
					continue;
				Component cc = Engine.CreateComponent(c.GetType(), copy);
				copy.engineComponents.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.engineChildren)
				CloneTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyAllFields(Dictionary<Object, Object> map)
		{
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
			{
				Component source = pair.Key as Component;
				if (source == null || source is Transform)
					continue;
				Component target = (Component)pair.Value;
				if (source is Behaviour)
					((Behaviour)target).engineEnabled = ((Behaviour)source).engineEnabled;
				CopyFields(source, target, map, 0);
			}
		}

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, const, readonly or [NonSerialized].</summary>
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (fieldCache.TryGetValue(type, out list))
				return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AnyInstance))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
						continue;
					if (f.GetCustomAttribute(typeof(CompilerGeneratedAttribute)) != null)
						continue;
					if (!IsSerializableType(f.FieldType))
						continue;
					list.Add(f);
				}
			}
			fieldCache[type] = list;
			return list;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsInterface || t.IsAbstract || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer)
				return false;
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
				return false;
			// Any struct outside System namespaces counts here, whereas Unity serializes a custom
			// struct only when it carries [Serializable].
			if (t.IsValueType)
				return true;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
		}

		static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			// A null field stays null here, whereas Unity's serializer gives a null field of a
			// plain serializable class a new instance.
			if (value == null)
				return null;
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				if (map.TryGetValue(o, out mapped))
					return mapped;
				return o.EngineIsDead() ? null : o;
			}
			Type vt = value.GetType();
			if (vt.IsPrimitive || vt.IsEnum || value is string || value is decimal)
				return value;
			if (vt.IsArray)
			{
				Array source = (Array)value;
				Type element = vt.GetElementType();
				Array copy = Array.CreateInstance(element, source.Length);
				for (int i = 0; i < source.Length; i++)
					copy.SetValue(CopyValue(source.GetValue(i), element, map, depth), i);
				return copy;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = vt.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)value)
					copy.Add(CopyValue(item, element, map, depth));
				return copy;
			}
			if (vt.IsValueType)
			{
				// A struct is copied by value; references to Unity objects inside it are remapped.
				if (depth >= MaxDepth || vt.Namespace == "UnityEngine")
					return value;
				object boxed = value;
				CopyFields(value, boxed, map, depth + 1);
				return boxed;
			}
			if (depth >= MaxDepth)
				return null;
			object instance = NewInstance(vt);
			CopyFields(value, instance, map, depth + 1);
			return instance;
		}

		internal static object NewInstance(Type t)
		{
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}
	}
}
