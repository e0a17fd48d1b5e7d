// Stand-in for Unity's saved prefabs and scenes (Unity engine): builds an object tree from the short
// text form of Resources/*.prefab, then gives every unset saved reference a blank object, as a saved
// prefab's references would be set.
//
// Lines (blank lines and lines starting with # or // are skipped):
//   path: Comp1, Comp2          an object (empty path = the root; "A/B" makes B under A) and the
//                               components added to it, in order; a bare "path" makes the object
//   Comp.field = value          a field (or property) of the first Comp (or subclass of Comp) in the
//                               file, root first; "Comp.list[0].field" reaches into saved classes
//   path: Comp.field = value    the same on the object at path
// A value is read by the member's type: a number gives an array's or list's length (or is the
// number), "a, b" gives array items, true/false, an enum name, "x, y[, z[, w]]" for vectors and
// colours, text for strings (quotes optional), "null" leaves a reference unset (the filling skips
// it). For a Unity object reference it is the path of an object of this prefab ("." = the root) or
// a Resources path. For an EventDelegate list (the handlers the editor wires: UIButton.onClick,
// UIToggle.onChange, UIEventTrigger.onClick, a tween's onFinished) each item is
// "[path:] Comp.Method[(arg)]": the method of the first Comp of the file, root first (or of the one
// at path), called with the object at arg, e.g. "Yes: UIButton.onClick = PopupMessage.OnYes".
// "GameObject.active = false", "GameObject.tag = T" and "GameObject.layer = 8" set the object itself.
// The host's scene table uses the same lines; its field lines for a prefab it instantiates apply to
// the copy, where a handler's Comp that the copy lacks is the scene's first.
// Then the filling: every saved field (public or [SerializeField]; not [HideInInspector],
// [NonSerialized], static, const or readonly) that is still unset gets what a saved prefab holds: a
// GameObject or component field a blank child named after the field (array items "field0", …), an
// art field a blank asset, a string "", an array or list an empty one; [Serializable] classes are
// created and filled too. Blank children are filled in turn, three levels deep.

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Reflection;

	internal static class PrefabFile
	{
		const int FillDepth = 3;
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static Dictionary<string, Type> typesByName;
		// References a field line set to "null" while building (prefabs named by a field line are
		// built within): the filling leaves them unset.
		static HashSet<KeyValuePair<object, FieldInfo>> keptNull = new HashSet<KeyValuePair<object, FieldInfo>>();
		static int buildDepth;

		/// <summary>Builds the tree as asset objects (no lifecycle); onCreated sees the root before fields are set.</summary>
		internal static GameObject Build(string name, string text, Action<GameObject> onCreated)
		{
			GameObject root = new GameObject(name, true);
			if (onCreated != null)
				onCreated(root);
			List<string[]> fieldLines = new List<string[]>();
			List<GameObject> order = new List<GameObject>();
			order.Add(root);
			foreach ((int lineNumber, string line) in ContentLines(text))
			{
				int colon = line.IndexOf(':');
				if (line.IndexOf('=') >= 0)
				{
					string[] f = FieldLine(name, line, lineNumber);
					if (f != null)
						fieldLines.Add(f);
				}
				else if (colon >= 0)
				{
					string path = line.Substring(0, colon).Trim().Trim('/');
					GameObject go = MakePath(root, path, order);
					foreach (string part in line.Substring(colon + 1).Split(','))
					{
						string typeName = part.Trim();
						if (typeName.Length == 0)
							continue;
						Type t = FindComponentType(typeName);
						if (t == null)
						{
							Debug.LogWarning("Prefab " + name + " line " + lineNumber + ": no component type '" + typeName + "'");
							continue;
						}
						go.AddComponent(t);
					}
				}
				else
				{
					MakePath(root, line.Trim('/'), order);
				}
			}
			buildDepth++;
			foreach (string[] f in fieldLines)
				ApplyField(name, root, order, f[0], f[1], f[2], f[3], f[4]);
			buildDepth--;
			Fill(root);
			if (buildDepth == 0)
				keptNull.Clear();
			return root;
		}

		/// <summary>Applies the field lines of text to a tree in the scene (the scene table's changes to a prefab it instantiates).</summary>
		internal static void ApplyFields(string name, GameObject root, string text)
		{
			List<GameObject> order = Engine.Subtree(root);
			foreach ((int lineNumber, string line) in ContentLines(text))
			{
				string[] f = line.IndexOf('=') >= 0 ? FieldLine(name, line, lineNumber) : null;
				if (f != null)
					ApplyField(name, root, order, f[0], f[1], f[2], f[3], f[4]);
				else
					Debug.LogWarning("Prefab " + name + " line " + lineNumber + ": expected [path:] Component.field = value");
			}
		}

		/// <summary>The trimmed lines of a prefab text with their numbers, blank and comment lines left out.</summary>
		static IEnumerable<(int, string)> ContentLines(string text)
		{
			int lineNumber = 0;
			foreach (string raw in (text ?? "").Split('\n'))
			{
				lineNumber++;
				string line = raw.Trim();
				if (line.Length > 0 && !line.StartsWith("#") && !line.StartsWith("//"))
					yield return (lineNumber, line);
			}
		}

		/// <summary>"[path:] Comp.field = value" as { path or null, Comp, field, value, line number }.</summary>
		static string[] FieldLine(string name, string line, int lineNumber)
		{
			int eq = line.IndexOf('=');
			string left = line.Substring(0, eq).Trim();
			string value = line.Substring(eq + 1).Trim();
			string path = null;
			int c = left.IndexOf(':');
			if (c >= 0)
			{
				path = left.Substring(0, c).Trim();
				left = left.Substring(c + 1).Trim();
			}
			int dot = left.IndexOf('.');
			if (dot <= 0)
			{
				Debug.LogWarning("Prefab " + name + " line " + lineNumber + ": expected Component.field = value");
				return null;
			}
			return new string[] { path, left.Substring(0, dot).Trim(), left.Substring(dot + 1).Trim(), value, lineNumber.ToString() };
		}

		static GameObject MakePath(GameObject root, string path, List<GameObject> order)
		{
			GameObject current = root;
			if (path.Length == 0 || path == ".")
				return root;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform child = current.transform.Find(part);
				if (child == null)
				{
					GameObject go = new GameObject(part, true);
					go.transform.engineParent = current.transform;
					current.transform.engineChildren.Add(go.transform);
					order.Add(go);
					child = go.transform;
				}
				current = child.gameObject;
			}
			return current;
		}

		internal static Type FindComponentType(string name)
		{
			Type t = LookUp(name);
			if (t == null)
			{
				typesByName = null;
				t = LookUp(name);
			}
			return t;
		}

		static Type LookUp(string name)
		{
			if (typesByName == null)
			{
				typesByName = new Dictionary<string, Type>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try
					{
						types = a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericTypeDefinition)
							continue;
						Type existing;
						if (!typesByName.TryGetValue(t.Name, out existing) || (a.GetName().Name == "Game" && existing.Assembly.GetName().Name != "Game"))
							typesByName[t.Name] = t;
						if (t.FullName != t.Name)
							typesByName[t.FullName] = t;
					}
				}
			}
			Type found;
			return typesByName.TryGetValue(name, out found) ? found : null;
		}

		// ---- Field lines ----

		static void ApplyField(string prefab, GameObject root, List<GameObject> order, string path, string componentName, string member, string value, string line)
		{
			string where = "Prefab " + prefab + " line " + line + ": ";
			GameObject go = path == null ? null : PathObject(root, path);
			if (path != null && go == null)
			{
				Debug.LogWarning(where + "no object '" + path + "'");
				return;
			}
			if (componentName == "GameObject")
			{
				SetGameObjectValue(go ?? root, member, value, where);
				return;
			}
			object target = FindComponent(go == null ? order : new List<GameObject> { go }, componentName);
			if (target == null)
			{
				Debug.LogWarning(where + "no component '" + componentName + "'");
				return;
			}
			string[] steps = member.Split('.');
			for (int i = 0; i < steps.Length - 1 && target != null; i++)
				target = Step(target, steps[i]);
			member = steps[steps.Length - 1];
			if (target == null)
			{
				Debug.LogWarning(where + componentName + " has nothing at '" + string.Join(".", steps) + "'");
				return;
			}
			FieldInfo field = FindField(target.GetType(), member);
			PropertyInfo property = field == null ? target.GetType().GetProperty(member, AnyInstance) : null;
			Type memberType = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
			if (memberType == null)
			{
				Debug.LogWarning(where + componentName + " has no field '" + member + "'");
				return;
			}
			object parsed;
			try
			{
				parsed = ParseValue(value, memberType, order, where);
			}
			catch (Exception e)
			{
				Debug.LogWarning(where + "cannot read '" + value + "' as " + memberType.Name + ": " + e.Message);
				return;
			}
			if (field != null)
			{
				field.SetValue(target, parsed);
				if (parsed == null)
					keptNull.Add(new KeyValuePair<object, FieldInfo>(target, field));
			}
			else
				property.SetValue(target, parsed);
		}

		static GameObject PathObject(GameObject root, string path)
		{
			Transform t = path.Length == 0 || path == "." ? root.transform : root.transform.Find(path);
			return t == null ? null : t.gameObject;
		}

		/// <summary>The first component of that type name (or a subclass) on the objects, in order.</summary>
		static Component FindComponent(List<GameObject> objects, string componentName)
		{
			foreach (GameObject candidate in objects)
			{
				foreach (Component c in candidate.engineComponents)
				{
					if (IsOfTypeNamed(c.GetType(), componentName))
						return c;
				}
			}
			return null;
		}

		/// <summary>The value of a field ("name"), or an item of a list or array field ("name[2]").</summary>
		static object Step(object owner, string step)
		{
			int bracket = step.IndexOf('[');
			FieldInfo f = FindField(owner.GetType(), bracket < 0 ? step : step.Substring(0, bracket));
			object value = f == null ? null : f.GetValue(owner);
			IList list = value as IList;
			if (bracket >= 0)
			{
				int index = int.Parse(step.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
				value = list != null && index < list.Count ? list[index] : null;
			}
			return value;
		}

		static bool IsOfTypeNamed(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				if (t.Name == name || t.FullName == name)
					return true;
			}
			return false;
		}

		static void SetGameObjectValue(GameObject go, string member, string value, string where)
		{
			switch (member)
			{
				case "active":
				case "activeSelf":
					go.SetActive(bool.Parse(value));
					break;
				case "tag":
					go.tag = value;
					break;
				case "layer":
					int layer;
					go.layer = int.TryParse(value, out layer) ? layer : LayerMask.NameToLayer(value);
					break;
				case "name":
					go.name = value;
					break;
				default:
					Debug.LogWarning(where + "GameObject has no settable '" + member + "'");
					break;
			}
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
				if (f != null)
					return f;
			}
			return null;
		}

		static object ParseValue(string value, Type type, List<GameObject> order, string where)
		{
			GameObject root = order[0];
			if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
			{
				string inner = value.Substring(1, value.Length - 2);
				if (type == typeof(string))
					return inner;
				value = inner;
			}
			if (type == typeof(string))
				return value;
			if (value == "null")
				return null;
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				List<object> items = new List<object>();
				int length;
				if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out length) && element != typeof(int))
				{
					for (int i = 0; i < length; i++)
						items.Add(DefaultElement(element));
				}
				else
				{
					foreach (string part in value.Split(','))
						items.Add(ParseValue(part.Trim(), element, order, where));
				}
				if (type.IsArray)
				{
					Array a = Array.CreateInstance(element, items.Count);
					for (int i = 0; i < items.Count; i++)
						a.SetValue(items[i], i);
					return a;
				}
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in items)
					list.Add(item);
				return list;
			}
			if (type == typeof(bool))
				return bool.Parse(value);
			if (type.IsEnum)
				return Enum.Parse(type, value, true);
			if (type.IsPrimitive || type == typeof(decimal))
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Quaternion))
			{
				float[] f = new float[4];
				string[] parts = value.Trim('(', ')').Split(',');
				for (int i = 0; i < parts.Length && i < 4; i++)
					f[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
				if (type == typeof(Vector2))
					return new Vector2(f[0], f[1]);
				if (type == typeof(Vector3))
					return new Vector3(f[0], f[1], f[2]);
				if (type == typeof(Vector4))
					return new Vector4(f[0], f[1], f[2], f[3]);
				if (type == typeof(Quaternion))
					return Quaternion.Euler(f[0], f[1], f[2]);
				return new Color(f[0], f[1], f[2], parts.Length > 3 ? f[3] : 1f);
			}
			if (type == typeof(EventDelegate))
				return Delegate(value, order, where);
			if (typeof(Object).IsAssignableFrom(type))
				return Reference(value, type, root, where);
			throw new FormatException("no reading for type " + type.Name);
		}

		static object DefaultElement(Type element)
		{
			if (element.IsValueType)
				return Activator.CreateInstance(element);
			if (typeof(Object).IsAssignableFrom(element) || element == typeof(string) || element.IsInterface || element.IsAbstract)
				return null;
			if (Cloning.IsSerializableType(element))
				return Cloning.NewInstance(element);
			return null;
		}

		/// <summary>
		/// "[path:] Comp.Method[(arg)]": the method of the first Comp of the file (root first), or of
		/// the one at path, given the object of the file at arg; in the scene, a Comp that the tree
		/// lacks is the scene's first.
		/// </summary>
		static EventDelegate Delegate(string value, List<GameObject> order, string where)
		{
			GameObject root = order[0];
			string arg = null;
			int paren = value.IndexOf('(');
			if (paren >= 0)
			{
				arg = value.Substring(paren + 1).TrimEnd(')').Trim();
				value = value.Substring(0, paren).Trim();
			}
			List<GameObject> objects = order;
			int colon = value.IndexOf(':');
			if (colon >= 0)
			{
				GameObject go = PathObject(root, value.Substring(0, colon).Trim());
				objects = go == null ? new List<GameObject>() : new List<GameObject> { go };
				value = value.Substring(colon + 1).Trim();
			}
			int dot = value.LastIndexOf('.');
			string componentName = value.Substring(0, Math.Max(dot, 0));
			Component target = FindComponent(objects, componentName);
			Type type = FindComponentType(componentName);
			if (target == null && colon < 0 && !root.engineIsAsset && type != null)
				target = Object.FindObjectOfType(type) as Component;
			EventDelegate del = new EventDelegate(target as MonoBehaviour, value.Substring(dot + 1));
			if (!del.isValid)
				throw new FormatException("no " + componentName + " with that method");
			if (arg != null)
				del.parameters[0] = new EventDelegate.Parameter(Reference(arg, typeof(GameObject), root, where), null);
			return del;
		}

		/// <summary>An object of this prefab by path, else an asset loaded through Resources.</summary>
		static Object Reference(string value, Type type, GameObject root, string where)
		{
			Transform local = value == "." ? root.transform : root.transform.Find(value);
			Object found = null;
			if (local != null)
			{
				if (type == typeof(GameObject))
					found = local.gameObject;
				else if (typeof(Component).IsAssignableFrom(type))
					found = local.gameObject.GetComponent(type);
			}
			if (found == null)
			{
				Object asset = Resources.Load(value, type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type);
				GameObject prefab = asset as GameObject;
				if (prefab != null && typeof(Component).IsAssignableFrom(type))
				{
					found = prefab.GetComponent(type);
					if (found == null)
						found = prefab.GetComponentInChildren(type);
				}
				else if (asset != null && type.IsInstanceOfType(asset))
				{
					found = asset;
				}
			}
			if (found == null)
				Debug.LogWarning(where + "nothing of type " + type.Name + " at '" + value + "'");
			return found;
		}

		// ---- Blank filling ----

		/// <summary>Gives every unset saved reference in the tree a blank object, a few levels deep.</summary>
		internal static void Fill(GameObject root)
		{
			HashSet<object> visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
			foreach (GameObject go in Engine.Subtree(root))
			{
				foreach (Component c in go.engineComponents.ToArray())
					FillObject(c, go, 0, visited);
			}
		}

		static bool IsFilledField(FieldInfo f)
		{
			return f.GetCustomAttribute(typeof(HideInInspector)) == null;
		}

		static void FillObject(object target, GameObject engineOwner, int level, HashSet<object> visited)
		{
			if (target == null || !visited.Add(target))
				return;
			foreach (FieldInfo f in Cloning.SerializedFields(target.GetType()))
			{
				if (!IsFilledField(f) || keptNull.Contains(new KeyValuePair<object, FieldInfo>(target, f)))
					continue;
				Type t = f.FieldType;
				object value = f.GetValue(target);
				if (typeof(Object).IsAssignableFrom(t))
				{
					Object o = value as Object;
					if (ReferenceEquals(o, null))
					{
						Object blank = Blank(t, f.Name, engineOwner, level, visited);
						if (blank != null)
							f.SetValue(target, blank);
					}
				}
				else if (t == typeof(string))
				{
					// Saved strings are never null.
					if (value == null)
						f.SetValue(target, "");
				}
				else if (t.IsArray)
				{
					// Saved arrays and lists are never null: an unset one is empty.
					if (value == null)
					{
						value = Array.CreateInstance(t.GetElementType(), 0);
						f.SetValue(target, value);
					}
					Array a = (Array)value;
					Type element = t.GetElementType();
					for (int i = 0; i < a.Length; i++)
						a.SetValue(FillElement(a.GetValue(i), element, f.Name + i, engineOwner, level, visited), i);
				}
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				{
					if (value == null)
					{
						value = Activator.CreateInstance(t);
						f.SetValue(target, value);
					}
					IList list = (IList)value;
					Type element = t.GetGenericArguments()[0];
					for (int i = 0; i < list.Count; i++)
						list[i] = FillElement(list[i], element, f.Name + i, engineOwner, level, visited);
				}
				else if (!t.IsValueType)
				{
					if (value == null && level < FillDepth)
					{
						value = Cloning.NewInstance(t);
						f.SetValue(target, value);
					}
					FillObject(value, engineOwner, level, visited);
				}
			}
		}

		static object FillElement(object item, Type element, string name, GameObject engineOwner, int level, HashSet<object> visited)
		{
			if (typeof(Object).IsAssignableFrom(element))
			{
				if (ReferenceEquals(item as Object, null))
					return Blank(element, name, engineOwner, level, visited);
				return item;
			}
			if (!element.IsValueType && element != typeof(string))
			{
				if (item == null && level < FillDepth && Cloning.IsSerializableType(element))
					item = Cloning.NewInstance(element);
				FillObject(item, engineOwner, level, visited);
			}
			return item;
		}

		/// <summary>A blank child (GameObject or component) named after the field, or a placeholder asset.</summary>
		static Object Blank(Type type, string name, GameObject engineOwner, int level, HashSet<object> visited)
		{
			if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
			{
				if (level >= FillDepth)
					return null;
				GameObject child = new GameObject(name, true);
				child.transform.engineParent = engineOwner.transform;
				engineOwner.transform.engineChildren.Add(child.transform);
				Object result = child;
				if (typeof(Component).IsAssignableFrom(type))
					result = child.AddComponent(type);
				foreach (Component c in child.engineComponents.ToArray())
					FillObject(c, child, level + 1, visited);
				return result;
			}
			if (type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
				return null;
			return Resources.Placeholder(type, name);
		}
	}
}
